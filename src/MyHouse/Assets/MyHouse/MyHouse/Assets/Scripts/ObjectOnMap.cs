/*
 * Public fields storing a map object's type, ids, integer grid coordinates and rotation.
 */
using UnityEngine;

public class ObjectOnMap : MonoBehaviour
{
    public string type;
    public int id;
    public int uniqueId;
    public int x;
    public int y;
    public int rotate = 1;
}
