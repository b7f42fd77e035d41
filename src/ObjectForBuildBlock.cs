/*
 * Serializable id and prefab entry that also stores integer width and height.
 */
using UnityEngine;

[System.Serializable]
public class ObjectForBuildBlock
{
    public int id_object;
    public GameObject prefab_object;
    public int width;
    public int height;
}
