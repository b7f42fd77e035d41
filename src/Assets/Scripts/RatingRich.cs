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
    public GameObject panel_rating_rich, prefab_sobesednik;

    [Command(requiresAuthority = false)]
    public void CmdMethod()
    {
        StartCoroutine(CrtLoadRatingRich());
    }

    public IEnumerator CrtLoadRatingRich()
    {
        string uri = NetManager.CustomNetworkManager.singleton.domen + "/request.php";
        WWWForm wee = new WWWForm();
        wee.AddField("ratingrich", 1);

        UnityWebRequest www = UnityWebRequest.Post(uri, wee);

        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Failed to load room data. Error: " + www.error);
            www.Dispose();
            yield break;
        }

        if (www.downloadHandler.text != "")
        {
            Debug.Log(www.downloadHandler.text);

            string sobesedniki = ""; 

            var splitPos = www.downloadHandler.text.Split(',');

            Debug.Log("собеседники: " + www.downloadHandler.text);

            foreach (string players in splitPos)
            {
                string[] skinDataArray = players.Split(':');

                NetManager.ConnectIgroka find = NetManager.CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(r => r.nick == skinDataArray[0]);

                if (find != null)
                {
                    sobesedniki += find.nick + ":" + skinDataArray[1] + ":1" + "/" + find.player_object.GetComponent<SkinHR>().GetStringAvatarSkin() + "=";
                }
                else
                {
                    sobesedniki += skinDataArray[0] + ":" + skinDataArray[1] + ":0" + "/" + skinDataArray[2] + "=";
                }
            }

            if (sobesedniki.EndsWith("="))
            {
                sobesedniki = sobesedniki.Remove(sobesedniki.Length - 1);
            }

            Debug.Log(sobesedniki);

            RpcLoadRatingRich(sobesedniki);
        }

        www.Dispose();
    }

    [TargetRpc]
    public void RpcLoadRatingRich(string sobesedniki)
    {
        Debug.Log(sobesedniki);

        foreach (Transform child in panel_rating_rich.transform.GetChild(2))
        {
            Destroy(child.gameObject);
        }

        foreach (string players in sobesedniki.Split('='))
        {
            var ace = players.Split(':');
            string nick = ace[0];
            string zolotishki = ace[1];

            Debug.Log(nick);

            GameObject newObject = Instantiate(prefab_sobesednik, panel_rating_rich.transform.GetChild(2));

            newObject.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = nick + " | " + zolotishki + " золота";

            newObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                GetComponent<PanelPlayer>().OpenProfile(nick);
            });

            StartCoroutine(GetComponent<SkinHR>().CreateAvatarkaCoroutine(newObject.transform.GetChild(2).GetComponent<RawImage>(), ace[2]));
        }
    }
}
