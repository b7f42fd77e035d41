/*
 * Writes the server-synced nick into the name label once, at Start.
 */
using Mirror;
using TMPro;
using UnityEngine;

public class PlayerNick : NetworkBehaviour
{
    [SyncVar]
    public string nick;

    public TextMeshProUGUI text_nick;

   void Start()
    {
        text_nick.text = nick;
    }
}
