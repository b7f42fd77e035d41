/*
 * Offers the local player a once-claimable daily reward. When this object starts on the owning
 * client with est_nagrada equal to 1, the shared reward button is shown and wired to a command. On
 * the server the command clears the flag and shows a +5 alert, then tells the owning client to
 * hide the button. It then posts the claim to request.php and applies the money total from a reply
 * of the form "1:amount".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using UnityEngine.UI;
using UnityEngine.Networking;
public class DailyNargada : NetworkBehaviour
{
    /// <summary>
    /// SyncVar, so the server's value reaches clients; 1 means a reward is waiting to be claimed.
    /// </summary>
    [SyncVar]
    public int est_nagrada;
    public void Start()
    {
        if (isLocalPlayer && est_nagrada == 1)
        {
            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().button_get_daily_nagrada.SetActive(true);
            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().button_get_daily_nagrada.GetComponent<Button>().onClick.AddListener(GetDailyNagrada);
        }

    }
    /// <summary>
    /// Runs on the server. The flag is cleared before the web request starts, so a second press
    /// fails the check below and returns early.
    /// </summary>
    [Command]
    public void GetDailyNagrada()
    {
        if (est_nagrada != 1)
        {
            return;
        }
        est_nagrada = 0;
        GetComponent<Money>().ShowAlertPlusMoney(5);
        OtvetGetDailyNagrada();
        StartCoroutine(CrtGetDailyNagrada(GetComponent<PlayerNick>().nick, 5, gameObject));
    }
    IEnumerator CrtGetDailyNagrada(string nick, int reward, GameObject winner)
    {
        string url = NetManager.CustomNetworkManager.singleton.domen + "/request.php";
        WWWForm form = new WWWForm();
        form.AddField("get_daily_reward", nick);
        form.AddField("plus_money", reward);
        UnityWebRequest www = UnityWebRequest.Post(url, form);
        yield return www.SendWebRequest();
        Debug.Log(www.downloadHandler.text);
        if (www.result == UnityWebRequest.Result.Success)
        {
            // words[1] is taken as the player's new money total, stored on the server and pushed
            // to clients as a string.
            string[] words = www.downloadHandler.text.Split(':');
            if (words[0] == "1" && winner != null)
            {
                winner.GetComponent<Money>().money = int.Parse(words[1]);
                winner.GetComponent<Money>().RpcUpdateMoney(words[1]);
            }
        }
        www.Dispose();
    }
    [TargetRpc]
    public void OtvetGetDailyNagrada()
    {
        GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().button_get_daily_nagrada.SetActive(false);
    }

}
