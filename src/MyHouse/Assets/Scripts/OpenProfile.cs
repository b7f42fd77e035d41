/*
 * On a mouse click over this object, logs the nick from its PlayerNick component.
 */
using Mirror;
using UnityEngine;
using UnityEngine.Networking;

public class OpenProfile : MonoBehaviour
{
    private void OnMouseDown()
    {
        Debug.Log("Вы кликнули по объекту: " + GetComponent<PlayerNick>().nick);
    }
}
