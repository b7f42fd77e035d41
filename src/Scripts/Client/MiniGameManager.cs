/*
 * Stores two player objects and stavka, and relays server debug text to every client.
 */
using UnityEngine;
using Mirror;

public class MiniGameManager : NetworkBehaviour
{
    public GameObject player1;
    public GameObject player2;

    public int stavka;

    [ClientRpc]
    public void RpcDebugLog(string text)
    {
        Debug.Log(text);
    }

}
