/*
 * Serializable pairing of an integer id with a prefab, editable in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class ObjectForBuild
{
    public int id_object;
    public GameObject prefab_object;
}
