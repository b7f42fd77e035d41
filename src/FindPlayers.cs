/*
 * Drives the player search panel: Inicialize fills the country and hobby dropdowns and wires the
 * filter buttons, and typing in the nick field is debounced before a search command is sent. On
 * the server, CrtFindPlayers posts the nick fragment and filters to findplayers.php. The reply is
 * a comma-separated list of "nick:skin" entries, which is rebuilt as "nick:1/skin" for players
 * found in spisok_connectov and "nick:0/skin" for the rest, joined by "=". The result goes back to
 * the requesting client only, and that client rebuilds the list of entries.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class FindPlayers : NetworkBehaviour
{
    public GameObject player_v_spiske;
    public GameObject panel_find_players;
    public GameObject prefab_spisok_hibbies;
    public TMP_InputField inputField;
    private Coroutine requestCoroutine;
    /// <summary>
    /// Debounce time in seconds between the last keystroke and the search request.
    /// </summary>
    private float delay = 1f;


    /// <summary>
    /// Holds dropdown option texts; an empty value, "Любая" or "Любые" is sent to the server as no
    /// filter.
    /// </summary>
    public string filter_country = "";
    public string filter_hobbi = "";
    /// <summary>
    /// Last typed nick fragment. The filter apply button reuses it, so a name search and the
    /// filters combine.
    /// </summary>
    private string chast_nicka = "";
    public void Inicialize(ManagerNaznacheniya managerNaznacheniya)
    {
        panel_find_players = managerNaznacheniya.panel_find_players;
        inputField = managerNaznacheniya.input_findPlayers;
        inputField.onValueChanged.AddListener(OnInputValueChanged);

        // Child indices follow a fixed panel layout: child 5 is the filter subpanel, holding the
        // country dropdown at 3, the hobby dropdown at 5 and the apply button at 6. Child 4 opens
        // the filter subpanel, and child 3/0 holds the result list.
        TMP_Dropdown dropdownHobbi = panel_find_players.transform.GetChild(5).GetChild(5).GetComponent<TMP_Dropdown>();
        dropdownHobbi.AddOptions(prefab_spisok_hibbies.GetComponent<SelectHobbies>().all_hobbies);
        dropdownHobbi.RefreshShownValue();

        // Получаем ссылку на компонент TMP_Dropdown
        TMP_Dropdown dropdownCountry = panel_find_players.transform.GetChild(5).GetChild(3).GetComponent<TMP_Dropdown>();

        // Загружаем все спрайты из папки Resources
        Sprite[] allIcons = Resources.LoadAll<Sprite>("V");
        // Country options are the names of the sprites under Resources/V, so adding a sprite there
        // adds a country.
        List<string> names = new List<string>();
        foreach (Sprite sprite in allIcons)
        {
            names.Add(sprite.name) ; // Добавляем имя каждого спрайта в список
        }
        dropdownCountry.AddOptions(names);
        dropdownCountry.RefreshShownValue();

        panel_find_players.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() =>
        {
            panel_find_players.transform.GetChild(5).gameObject.SetActive(true);
        });

        panel_find_players.transform.GetChild(5).GetChild(6).GetComponent<Button>().onClick.AddListener(() =>
        {
            panel_find_players.transform.GetChild(5).gameObject.SetActive(false);
            int selectedIndex = dropdownCountry.value; // Получаем выбранный индекс в списке
            int selectedHobbyIndex = dropdownHobbi.value; // Получаем выбранный индекс в списке

            filter_country = dropdownCountry.options[selectedIndex].text;
            filter_hobbi = dropdownHobbi.options[selectedHobbyIndex].text;


            CmdFindPlayers(this.chast_nicka, this.filter_country, this.filter_hobbi);
            Debug.Log("ищем: "+ this.chast_nicka + this.filter_country + this.filter_hobbi);
        });
    }

    /// <summary>
    /// Opening the panel searches with an empty nick fragment but keeps the current filters.
    /// </summary>
    public void OpenPanelFind()
    {
        panel_find_players.SetActive(true);
        CmdFindPlayers("", filter_country, filter_hobbi);
    }
    /// <summary>
    /// Each change stops the pending coroutine and starts a new one. Only a value left unchanged
    /// for delay seconds is sent, so three quick keystrokes produce one request.
    /// </summary>
    void OnInputValueChanged(string chast_nicka_param)
    {

        chast_nicka = chast_nicka_param;
      
        Debug.Log("изменение");
        // Останавливаем ожидание, если оно уже было запущено
        if (requestCoroutine != null)
        {
            StopCoroutine(requestCoroutine);
        }

        // Запускаем новое ожидание
        requestCoroutine = StartCoroutine(WaitAndSendRequest(chast_nicka));
    }

    IEnumerator WaitAndSendRequest(string chast_nicka)
    {
        // Ждем указанное время
        yield return new WaitForSeconds(delay);

        // Trims the text and swaps Cyrillic letters that look like Latin ones for their Latin
        // forms. The result is also stored in the field for later filter searches.
        this.chast_nicka = chast_nicka = chast_nicka.Trim().Replace("а", "a").Replace("о", "o").Replace("е", "e")
            .Replace("с", "c").Replace("р", "p").Replace("у", "y").Replace("А", "A").Replace("В", "B")
        .Replace("Т", "T").Replace("В", "B").Replace("О", "O").Replace("Р", "P").Replace("М", "M")
        .Replace("Н", "H").Replace("К", "K").Replace("Е", "E").Replace("С", "C");

        CmdFindPlayers(chast_nicka, filter_country, filter_hobbi);
    }

    /// <summary>
    /// Executes on the server, so the web request below runs there, not on the client.
    /// </summary>
    [Command]
    public void CmdFindPlayers(string chast_nicka, string filter_country, string filter_hobbi)
    {
        StartCoroutine(CrtFindPlayers(chast_nicka, filter_country,  filter_hobbi));
    }
    public IEnumerator CrtFindPlayers(string chast_nicka, string filter_country, string filter_hobbi)
    {

        Debug.Log("пришел запрос на поиск" + chast_nicka + filter_country + filter_hobbi);
        string url = NetManager.CustomNetworkManager.singleton.domen + "/findplayers.php";
        WWWForm form = new WWWForm();

        form.AddField("findplayers", "");
        // The findplayers field is always sent; the nick and filter fields are added only when
        // they narrow the search.
        if (chast_nicka != "")
        {
            form.AddField("chast_nicka", chast_nicka);
            Debug.Log("добавили ник " + chast_nicka);
        }
        if (filter_country != "" && filter_country!="Любая")
        {
            form.AddField("country", filter_country );
            Debug.Log("добавили страну " + filter_country);
        }
        if (filter_hobbi != "" && filter_hobbi != "Любые")
        {
            form.AddField("hobbies", filter_hobbi);
            Debug.Log("добавили хобби  " + filter_hobbi);
        }
        else
        {
            Debug.Log("хобби любые или пустые: " + filter_hobbi);
        }
        UnityWebRequest www = UnityWebRequest.Post(url, form);

        // Отправляем запрос и ожидаем его выполнения
        yield return www.SendWebRequest();

        if (www.result == UnityWebRequest.Result.Success)
        {
            

            // An empty reply is forwarded as an empty string, which makes the client clear its
            // list.
            if (www.downloadHandler.text != "")
            {
                Debug.Log(www.downloadHandler.text);
                string decodeIgrok = "";
                string[] words = www.downloadHandler.text.Split(',');
                Debug.Log("собеседники: " + www.downloadHandler.text);
                foreach (string sobesednik in words)
                {
                    // skinDataArray[1] is used only for offline players; an online player's skin
                    // comes from its live player object instead.
                    string[] skinDataArray = sobesednik.Split(':');
                    NetManager.ConnectIgroka connectIgroka = NetManager.CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(r => r.nick == skinDataArray[0]);

                    if (connectIgroka != null)
                    {
                        // With the reply "anna:xyz,bob:qq" and bob online, the result becomes
                        // "anna:0/xyz=bob:1/" followed by bob's current avatar skin string.
                        decodeIgrok += connectIgroka.nick + ":1/" + connectIgroka.player_object.GetComponent<SkinHR>().GetStringAvatarSkin() + "=";
                    }
                    else
                    {

                        decodeIgrok += skinDataArray[0] + ":0/" + skinDataArray[1] + "=";
                    }
                }

                // Drops the trailing separator so the client's Split('=') yields no empty entry.
                if (decodeIgrok.EndsWith("="))
                {
                    decodeIgrok = decodeIgrok.Remove(decodeIgrok.Length - 1);
                }
                Debug.Log(decodeIgrok);
                RpcLoadFindPlayers(decodeIgrok);
            }
            else
            {
                RpcLoadFindPlayers("");
            }
            www.Dispose();
        }
        else
        {
            Debug.LogError("Failed to load room data. Error: " + www.error);
            www.Dispose();
        }

    }
    /// <summary>
    /// Runs only on the client that owns this player object, the one that sent the search.
    /// </summary>
    [TargetRpc]
    public void RpcLoadFindPlayers(string sobesedniki)
    {
        


        if (sobesedniki != "")
        {
            Debug.Log("собеседники: " + sobesedniki);
            // Old entries are destroyed before new ones are added, so results never pile up.
            foreach (Transform child in panel_find_players.transform.GetChild(3).GetChild(0))
            {
                Destroy(child.gameObject);
            }
            foreach (string player in sobesedniki.Split('='))
            {
                // words[1] keeps its "1/" or "0/" prefix and goes to the avatar coroutine as a
                // whole.
                string[] words = player.Split(':');
                string nick = words[0];

                GameObject obj = Instantiate(player_v_spiske, panel_find_players.transform.GetChild(3).GetChild(0));
                obj.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = nick;

                obj.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // The nick variable is declared inside the loop, so each button's lambda opens
                    // its own player's profile.
                    GetComponent<PanelPlayer>().OpenProfile(nick); 
                });
                StartCoroutine(GetComponent<SkinHR>().CreateAvatarkaCoroutine(obj.transform.GetChild(2).GetComponent<RawImage>(), words[1]));
            }
          

        }
        else
        {
            foreach (Transform child in panel_find_players.transform.GetChild(3).GetChild(0))
            {
                Destroy(child.gameObject);
            }
        }
    }
}
