/*
 * Builds the rating of rich players on the server and shows it on one client. A client calls
 * CmdMethod, which the server runs without requiring authority. The coroutine posts a request to
 * the backend and merges each returned player with the live connection list. It packs the result
 * into one string and sends it through a TargetRpc, where the client rebuilds the panel's rows.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.Linq;

public class RatingRich : NetworkBehaviour
{
    /// <summary>
    /// Row instances go under the third child of panel_rating_rich; each row needs a label at child
    /// 0, a RawImage at child 2 and a Button on its root.
    /// </summary>
    public GameObject panel_rating_rich, prefab_sobesednik;

    [Command(requiresAuthority = false)]
    public void CmdMethod()
    {
        // Runs on the server instance, so the web request and the connection lookup happen there.
        StartCoroutine(CrtLoadRatingRich());
    }

    public IEnumerator CrtLoadRatingRich()
    {
        string uri = NetManager.CustomNetworkManager.singleton.domen + "/request.php";
        WWWForm form = new WWWForm();
        form.AddField("ratingrich", 1);

        UnityWebRequest www = UnityWebRequest.Post(uri, form);

        yield return www.SendWebRequest();

        // On failure nothing is sent, so the client's panel keeps its previous rows.
        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Failed to load room data. Error: " + www.error);
            www.Dispose();
            yield break;
        }

        // An empty body sends no RPC at all.
        if (www.downloadHandler.text != "")
        {
            Debug.Log(www.downloadHandler.text);

            string sobesedniki = ""; 

            var spisok_players = www.downloadHandler.text.Split(',');

            Debug.Log("собеседники: " + www.downloadHandler.text);

            foreach (string player_info in spisok_players)
            {
                // Each entry is read as nick:gold:avatar, using indices 0, 1 and 2.
                string[] skinDataArray = player_info.Split(':');

                NetManager.ConnectIgroka player = NetManager.CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(r => r.nick == skinDataArray[0]);

                if (player != null)
                {
                    // Connected players get the marker 1 and the avatar string from their live
                    // SkinHR instead of the one the backend returned.
                    sobesedniki += player.nick + ":" + skinDataArray[1] + ":1" + "/" + player.player_object.GetComponent<SkinHR>().GetStringAvatarSkin() + "=";
                }
                else
                {
                    sobesedniki += skinDataArray[0] + ":" + skinDataArray[1] + ":0" + "/" + skinDataArray[2] + "=";
                }
            }

            // Trims the trailing separator, so "Ann:50:1/a=Bob:20:0/b=" becomes
            // "Ann:50:1/a=Bob:20:0/b" and the client's split yields no empty last entry.
            if (sobesedniki.EndsWith("="))
            {
                sobesedniki = sobesedniki.Remove(sobesedniki.Length - 1);
            }

            Debug.Log(sobesedniki);

            // A TargetRpc with no connection argument goes to the client that owns this object.
            RpcLoadRatingRich(sobesedniki);
        }

        www.Dispose();
    }

    [TargetRpc]
    public void RpcLoadRatingRich(string sobesedniki)
    {
        Debug.Log(sobesedniki);

        // Clears the old rows before the new list is built.
        foreach (Transform child in panel_rating_rich.transform.GetChild(2))
        {
            Destroy(child.gameObject);
        }

        foreach (string player_info in sobesedniki.Split('='))
        {
            var parts = player_info.Split(':');
            string nick = parts[0];
            // parts[2] still carries the marker, for example "0/b", and is passed whole to the
            // avatar coroutine below.
            string zolotishki = parts[1];

            Debug.Log(nick);

            GameObject newObject = Instantiate(prefab_sobesednik, panel_rating_rich.transform.GetChild(2));

            newObject.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = nick + " | " + zolotishki + " золота";

            newObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                GetComponent<PanelPlayer>().OpenProfile(nick);
            });

            StartCoroutine(GetComponent<SkinHR>().CreateAvatarkaCoroutine(newObject.transform.GetChild(2).GetComponent<RawImage>(), parts[2]));
        }
    }
}
