/*
 * Runs the side panels for conversations between players: the owning client calls LoadSobesedniki,
 * OpenPerepiska or the send button, each Command runs on the server and posts a form to ls.php
 * under the network manager's domen, and the reply returns through a TargetRpc that rebuilds the
 * UI on that player's client. Partner entries that are currently connected get their avatar skin
 * from the live player object. otkrita_perepiska and s_kem_otkrita_perepiska are set when a dialog
 * opens and cleared by ClosePerepiska. UpdatePerepiska reads them to decide between redrawing the
 * open dialog and showing an alert.
 */
using UnityEngine;
using Mirror;
using System.Collections;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Networking;
using System.Linq;

public class PlayerLS : NetworkBehaviour
{
    /// <summary>
    /// Instantiated once per partner entry; the code expects a TextMeshProUGUI on child 0, a
    /// RawImage on child 2 and a Button on the root.
    /// </summary>
    public GameObject prefab_sobesednik;
    /// <summary>
    /// Instantiated once per text entry in a dialog; needs a TextMeshProUGUI on its root.
    /// </summary>
    public GameObject prefab_sms;

    /// <summary>
    /// Child 1 of this panel is the container that partner entries are added to and cleared from.
    /// </summary>
    public GameObject panel_sobesedniki;
    /// <summary>
    /// Child 1 is the text container, child 2 the TMP_InputField and child 3 the send Button.
    /// </summary>
    public GameObject panel_perepiska;

    /// <summary>
    /// Client-side state written by RpcLoadPerepiska and ClosePerepiska and read by
    /// UpdatePerepiska.
    /// </summary>
    public bool otkrita_perepiska;
    public string s_kem_otkrita_perepiska;

    public void LoadSobesedniki()
    {
        // The panel is shown at once, before the server reply, so it may show stale entries until
        // the RPC arrives.
        panel_sobesedniki.SetActive(true);
        CmdLoadSobesedniki();
    }
    [Command]
    public void CmdLoadSobesedniki()
    {
        StartCoroutine(CrtLoadSobesedniki());
    }
    /// <summary>
    /// Server-side. The reply is read as comma-separated "nick:value" entries and rebuilt as
    /// '='-joined "nick:1/skin" for connected players or "nick:0/value" otherwise; e.g. "A:x,B:y"
    /// with only A connected becomes "A:1/&lt;A's skin&gt;=B:0/y".
    /// </summary>
    public IEnumerator CrtLoadSobesedniki()
    {
        string url = NetManager.CustomNetworkManager.singleton.domen + "/ls.php";
        WWWForm form = new WWWForm();
        form.AddField("load_conversations", 1);
        form.AddField("user", GetComponent<PlayerNick>().nick);

        UnityWebRequest www = UnityWebRequest.Post(url, form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Failed to load room data. Error: " + www.error);
            www.Dispose();
            yield break;
        }
        else
        {
            if (www.downloadHandler.text != "")
            {
                Debug.Log(www.downloadHandler.text);

                string konechniy_skin = "";

                string[] spisok_sobesednikov = www.downloadHandler.text.Split(',');
                Debug.Log("собеседники: " + www.downloadHandler.text);
                foreach (string skinData in spisok_sobesednikov)
                {
                    string[] skinDataArray = skinData.Split(':');

                    // Matches on exact nick against the server's connection list; the second part
                    // of the entry is used only when no match is found.
                    NetManager.ConnectIgroka player = NetManager.CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(r => r.nick == skinDataArray[0]);
                    if (player != null)
                    {
                        konechniy_skin = konechniy_skin + player.nick + ":1/" + player.player_object.GetComponent<SkinHR>().GetStringAvatarSkin()+"=";
                    }
                    else
                    {
                        konechniy_skin = konechniy_skin + skinDataArray[0] + ":0/" + skinDataArray[1] + "=";
                    }
                }

                if (konechniy_skin.EndsWith("="))
                {
                    // Dropping the trailing '=' keeps the client's Split('=') from yielding an
                    // empty last entry.
                    konechniy_skin = konechniy_skin.Remove(konechniy_skin.Length - 1);
                }
                Debug.Log(konechniy_skin);
                RpcLoadSobesedniki(konechniy_skin);

            }
            else
            {
                // No RPC is sent on an empty reply, so the client keeps whatever entries it
                // already had.
                Debug.Log("пусто");
            }
        }

        // Очищение ресурсов
        www.Dispose();
    }
    /// <summary>
    /// Runs on the owning client only; old entries are destroyed and the list is rebuilt from the
    /// '='-separated string.
    /// </summary>
    [TargetRpc]
    public void RpcLoadSobesedniki(string sobesedniki)
    {

        Debug.Log(sobesedniki);

        foreach (Transform child in panel_sobesedniki.transform.GetChild(1))
        {
            // Destroy is deferred to the end of the frame, so old children still exist while the
            // new ones are added.
            Destroy(child.gameObject);
        }

        foreach (string info in sobesedniki.Split('='))
        {
            string[] parts = info.Split(':');
            string nick = parts[0];
            Debug.Log(nick);

            GameObject sobesednik = Instantiate(prefab_sobesednik, panel_sobesedniki.transform.GetChild(1));
            sobesednik.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = nick;
            // nick is a fresh local each iteration, so each button opens its own partner; false
            // records that the dialog was not opened from a profile.
            sobesednik.GetComponent<Button>().onClick.AddListener(() => OpenPerepiska(nick, false));
          
            // parts[1] keeps its "1/" or "0/" prefix; SkinHR decides how to use it.
            StartCoroutine(GetComponent<SkinHR>().CreateAvatarkaCoroutine(sobesednik.transform.GetChild(2).GetComponent<RawImage>(), parts[1]));
        }
    }

    public void OpenPerepiska(string s_kem_perepiska, bool dialog_open_from_profile)
    {
        // Set before the Command so it is in place when the dialog panel opens.
        GameObject.Find("ManagerBottomPanel").GetComponent<ManagerBottomPanel>().dialog_open_from_profile = dialog_open_from_profile;

        CmdOpenPerepiska(s_kem_perepiska);
    }
    [Command]
    public void CmdOpenPerepiska(string s_kem_perepiska)
    {
        StartCoroutine(CrtLoadPerepiska(s_kem_perepiska));
    }
    public IEnumerator CrtLoadPerepiska(string s_kem_perepiska)
    {
        string url = NetManager.CustomNetworkManager.singleton.domen + "/ls.php";
        WWWForm form = new WWWForm();
        form.AddField("load_sms", 1);
        form.AddField("user1", s_kem_perepiska);
        form.AddField("user2", GetComponent<PlayerNick>().nick);

        UnityWebRequest www = UnityWebRequest.Post(url, form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Failed to load room data. Error: " + www.error);
            www.Dispose();
            yield break;
        }
        else
        {
            // The raw reply text is forwarded unchanged, together with the partner nick.
            RpcLoadPerepiska(www.downloadHandler.text, s_kem_perepiska);
        }

        // Очищение ресурсов
        www.Dispose();
    }
    [TargetRpc]
    public void RpcLoadPerepiska(string smski, string s_kem_dialog)
    {
        // State is set first so later UpdatePerepiska calls for this partner redraw instead of
        // alerting.
        otkrita_perepiska = true;
        s_kem_otkrita_perepiska = s_kem_dialog;

        Debug.Log(smski);

        GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_ls.SetActive(true);

        panel_perepiska.SetActive(true);

        // Clearing listeners first stops a reopened dialog from also sending to an earlier
        // partner.
        panel_perepiska.transform.GetChild(3).GetComponent<Button>().onClick.RemoveAllListeners();
        panel_perepiska.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => { 

            TMP_InputField input_sms = panel_perepiska.transform.GetChild(2).GetComponent<TMP_InputField>();

            string sms = input_sms.text;
            // Empty input is ignored; the field is cleared right after the Command is sent,
            // without waiting for the server.
            if (!string.IsNullOrEmpty(sms))
            {
                CmdSendSms(sms, s_kem_dialog);
                input_sms.text = "";
            }

        });


        foreach (Transform child in panel_perepiska.transform.GetChild(1))
        {
            Destroy(child.gameObject);
        }
        // Entries are separated by ':' and blank ones skipped, so "hi: :ok" produces two items.
        foreach (string text_sms in smski.Split(':'))
        {
            if (!string.IsNullOrEmpty(text_sms.Trim()))
            {
                GameObject new_sms = Instantiate(prefab_sms, panel_perepiska.transform.GetChild(1));
                new_sms.GetComponent<TextMeshProUGUI>().text = text_sms;
            }

            // The container layout is recalculated after each entry so sizes are current at once.
            LayoutRebuilder.ForceRebuildLayoutImmediate(panel_perepiska.transform.GetChild(1).GetComponent<RectTransform>());
        }


    }

    /// <summary>
    /// Called on the server and executed on this player's client. It redraws only if the open
    /// dialog involves either party and the local nick is one of them; otherwise the receiver gets
    /// an alert.
    /// </summary>
    [TargetRpc]
    public void UpdatePerepiska(string smski, string ot_kogo_sms, string komu_sms, string skinString)
    {
        if (otkrita_perepiska)
        {
            if(s_kem_otkrita_perepiska == komu_sms || s_kem_otkrita_perepiska == ot_kogo_sms)
            {
                if(GetComponent<PlayerNick>().nick == komu_sms || GetComponent<PlayerNick>().nick == ot_kogo_sms)
                {
                    foreach (Transform child in panel_perepiska.transform.GetChild(1))
                    {
                        Destroy(child.gameObject);
                    }
                    // This path has no blank-entry filter, so every ':' piece, empty or not, gets
                    // an instance.
                    foreach (string text_sms in smski.Split(':'))
                    {
                        GameObject new_sms = Instantiate(prefab_sms, panel_perepiska.transform.GetChild(1));
                        new_sms.GetComponent<TextMeshProUGUI>().text = text_sms;
                    }
                    LayoutRebuilder.ForceRebuildLayoutImmediate(panel_perepiska.transform.GetChild(1).GetComponent<RectTransform>());
                    return;
                }
            }
        }


        // Reached only when no redraw happened; the alert string is "sms:" plus sender nick plus
        // skin string.
        if (komu_sms == GetComponent<PlayerNick>().nick)
        {
            GetComponent<PlayerAlert>().ShowAlert("sms:"+ot_kogo_sms+":"+skinString);
        }
    }

    public void ClosePerepiska()
    {
        panel_perepiska.SetActive(false);
        otkrita_perepiska = false;
        // Clearing the partner makes later updates from that player produce alerts.
        s_kem_otkrita_perepiska = "";
    }

    [Command]
    public void CmdSendSms(string sms, string komu_sms)
    {
        StartCoroutine(CrtSendSms(sms, komu_sms));
    }
    /// <summary>
    /// Server-side. A non-empty reply is taken as the updated dialog text and pushed to the
    /// sender's client and then, if connected, the receiver's.
    /// </summary>
    public IEnumerator CrtSendSms(string sms, string komu_sms)
    {
        string url = NetManager.CustomNetworkManager.singleton.domen + "/ls.php";
        WWWForm form = new WWWForm();
        form.AddField("send_sms", sms);
        form.AddField("sender", GetComponent<PlayerNick>().nick);
        form.AddField("receiver", komu_sms);

        UnityWebRequest www = UnityWebRequest.Post(url, form);
        yield return www.SendWebRequest();

        if (www.result != UnityWebRequest.Result.Success)
        {
            Debug.LogError("Failed to load room data. Error: " + www.error);
            www.Dispose();
            yield break;
        }
        else
        {
            if (www.downloadHandler.text != "")
            {
                // Called on this object, so the TargetRpc goes to the sender's own client.
                UpdatePerepiska(www.downloadHandler.text, GetComponent<PlayerNick>().nick, komu_sms, GetComponent<SkinHR>().GetStringAvatarSkin());
                NetManager.ConnectIgroka player = NetManager.CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(r => r.nick == komu_sms);
                if (player != null)
                {
                    // The "1/" prefix matches the format used for connected players in the partner
                    // list.
                    player.player_object.GetComponent<PlayerLS>().UpdatePerepiska(www.downloadHandler.text, GetComponent<PlayerNick>().nick, komu_sms, "1/" + GetComponent<SkinHR>().GetStringAvatarSkin());
                }
            }
        }

        // Очищение ресурсов
        www.Dispose();
    }
}
