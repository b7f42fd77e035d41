/*
 * Keeps a player's money amount synced from the server and shows it in the shared on-screen text.
 * The server refreshes that text and shows gain pop-ups on the owning client through target RPCs.
 * Only the local player hooks the money button, which opens a page under the network manager's
 * domen.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Money : NetworkBehaviour
{
    [SyncVar]
    public int money;

    public GameObject prefabInfoPlusMoney;

    public AudioSource audioSource;

    public Transform parentPlusMoneyInfo;

    public void Start()
    {
        // Other players' copies skip this, so they never overwrite the shared UI.
        if (isLocalPlayer)
        {
            GameObject.Find("BgMoney").GetComponent<Button>().onClick.AddListener(OpenDonate);
            GameObject.Find("TextMoney").GetComponent<TextMeshProUGUI>().text = money + "";
        }
    }

    [TargetRpc]
    public void RpcUpdateMoney(string new_money)
    {
        TextMeshProUGUI textMoney = GameObject.Find("TextMoney").GetComponent<TextMeshProUGUI>();
        textMoney.text = new_money;
    }
    [TargetRpc]
    public void ShowAlertPlusMoney(int skolko_dobavit)
    {
        // Zero or negative amounts show nothing and play no sound.
        if(skolko_dobavit > 0)
        {
            if(parentPlusMoneyInfo.childCount > 0)
            {
                // Any earlier pop-up is removed so the new gain replaces it.
                foreach (Transform t in parentPlusMoneyInfo)
                {
                    Destroy(t.gameObject);
                }
            }
            GameObject obj = Instantiate(prefabInfoPlusMoney, parentPlusMoneyInfo);
            obj.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = "+" + skolko_dobavit;
            audioSource.Play();
            Destroy(obj, 4f);
        }
        
    }

    public void OpenDonate()
    {
        Application.OpenURL(NetManager.CustomNetworkManager.singleton.domen + "/index.php");
    }
}
