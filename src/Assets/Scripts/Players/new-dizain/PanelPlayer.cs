/*
 * Runs a player's social UI over Mirror: a small panel for a clicked player, full profile panels,
 * editing one's own profile, player lists, podarki, likes and money transfers. Client button
 * handlers call [Command] methods, which run on the server and start coroutines that POST forms to
 * PHP endpoints under the network manager's domen. Each reply is split on ':' and field 0 equal to
 * "1" marks success. Successful results return to the owning client through [TargetRpc] methods,
 * which instantiate panels under parent_profile_panel, while like and money animations reach all
 * clients through [ClientRpc]. Open profile panels are tracked by nick in profilesDictionary and
 * in opening order in info_profiles, and DeleteAllChilds empties both along with the panels.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// Sits on a networked player object and reaches SkinHR, PlayerNick, Money, PlayerTutorial,
/// PlayerLS, PlayerAlert and NetManager.ToggleSpisokRoom on the same object through GetComponent.
/// Inside Commands and the coroutines they start, GetComponent reads the server's copy of those
/// components, so nicks and balances there come from the server side.
/// </summary>
public class PanelPlayer : NetworkBehaviour
{
    /// <summary>
    /// Children of this panel are addressed by index: child 8 holds the avatar RawImage, and
    /// children 2–5, 7 and 9 are toggled depending on whether the panel shows the local player.
    /// </summary>
    public GameObject panelPlayer;
    public TextMeshProUGUI textNickPanelPlayer;
    public SliderValueDisplay sliderValueDisplay;
    /// <summary>
    /// Set by OpenPanelPlayer. SendLike, SendMoney and OpenProfile with an empty nick act on this
    /// player and do nothing while it is null.
    /// </summary>
    public GameObject current_player;
    public string current_player_nick;
    public GameObject open_edit_profile_panel;
    public GameObject prefab_money;
    public GameObject prefab_like;


    /// <summary>
    /// Indexed by the first '-'-separated number of each entry in a podarki list reply, so those
    /// numbers have to fall inside this array's bounds.
    /// </summary>
    public Sprite[] sprites_podarki;
    public TextMeshProUGUI textNickProfile;

    /// <summary>
    /// Turns on the shared texture camera, found by object name. CreateSkinPolniyRost later
    /// receives this same camera whenever a profile is shown or a profile closes.
    /// </summary>
    private void Start()
    {
        GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().playerTextureCam.SetActive(true);
    }
    public void OpenPanelPlayer(GameObject player)
    {
        if (player != null)
        {
            // The avatar loads in a coroutine owned by this component, and the target's skin
            // string gets a "1/" prefix. Online players get the same prefix in the list entries
            // that CrtOpenSpisokPlayer builds.
            StartCoroutine(GetComponent<SkinHR>().CreateAvatarkaCoroutine(panelPlayer.transform.GetChild(8).GetComponent<RawImage>(), "1/"+ player.GetComponent<SkinHR>().GetStringAvatarSkin()));
            current_player = player;
            // Players are matched by nick rather than by object. Both branches set the same six
            // children because this one panel is reused, so opening another player after oneself
            // has to show them again.
            if (player.GetComponent<PlayerNick>().nick == GetComponent<PlayerNick>().nick)
            {
                panelPlayer.transform.GetChild(2).gameObject.SetActive(false);
                panelPlayer.transform.GetChild(3).gameObject.SetActive(false);
                panelPlayer.transform.GetChild(4).gameObject.SetActive(false);
                panelPlayer.transform.GetChild(5).gameObject.SetActive(false);
                panelPlayer.transform.GetChild(7).gameObject.SetActive(false);
                panelPlayer.transform.GetChild(9).gameObject.SetActive(false);
            }
            else
            {
                panelPlayer.transform.GetChild(2).gameObject.SetActive(true);
                panelPlayer.transform.GetChild(3).gameObject.SetActive(true);
                panelPlayer.transform.GetChild(4).gameObject.SetActive(true);
                panelPlayer.transform.GetChild(5).gameObject.SetActive(true);
                panelPlayer.transform.GetChild(7).gameObject.SetActive(true);
                panelPlayer.transform.GetChild(9).gameObject.SetActive(true);
            }
            panelPlayer.SetActive(true);
            textNickPanelPlayer.text = player.GetComponent<PlayerNick>().nick;
            current_player_nick = player.GetComponent<PlayerNick>().nick;
        }
    }

    /// <summary>
    /// Passes the target only by netId. CmdSendLike resolves the object again from
    /// NetworkServer.spawned on the server.
    /// </summary>
    public void SendLike()
    {
        if (current_player != null)
        {
            uint objNetId = current_player.GetComponent<NetworkIdentity>().netId;
            CmdSendLike(objNetId);
        }
    }

    public void SendMoney()
    {
        if (current_player != null)
        {
            // The amount comes from the slider display. This local balance check only avoids
            // sending a doomed Command; CmdSendMoney repeats it on the server and also rejects
            // zero or negative sums.
            int sum = sliderValueDisplay.sum;
            
            Debug.Log(sum);
            if (GetComponent<Money>().money >= sum)
            {
                uint objNetId = current_player.GetComponent<NetworkIdentity>().netId;
                CmdSendMoney(objNetId, sum);
            }

        }
    }
    
    /// <summary>
    /// An empty nick means the player shown in the small panel. Any other value is sent as given,
    /// whether or not that player is connected.
    /// </summary>
    public void OpenProfile(string nick)
    {
        if (nick == "")
        {
            if (current_player != null)
            {
                CmdOpenProfile(current_player.GetComponent<PlayerNick>().nick);
            }
        }
        else
        {
            CmdOpenProfile(nick);
            Debug.Log("работает");
        }
        
    }
    
    /// <summary>
    /// Runs on the server for the client that owns this object. The work is done in a coroutine
    /// because the web request has to be awaited across frames.
    /// </summary>
    [Command]
    public void CmdOpenProfile(string nick)
    {
        Debug.Log("открыл " + nick);
        StartCoroutine(CrtOpenProfile(nick));
    }
    private IEnumerator CrtOpenProfile(string nick)
    {
        // The reply fields are read by position: 1–3 become the three counters, 4 the follow flag,
        // 5 the status, 6 the room id, 7 the stored avatar, 8 the podarki count, 9 the text after
        // the offline label, 10 the country and 11 the hobbies.
        string postUrl = NetManager.CustomNetworkManager.singleton.domen+"/request_profile.php";

        WWWForm postForm = new WWWForm();
        postForm.AddField("info_profile", nick);
        // Sends both the viewed nick and this player's own nick. Field 4 of the reply is what
        // RpcOpenProfile uses to choose between its two follow-button labels.
        postForm.AddField("my_nickname", GetComponent<PlayerNick>().nick);

        UnityWebRequest request = UnityWebRequest.Post(postUrl, postForm);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("ответ открытия профиля: " + request.downloadHandler.text);
            
            string[] parts = request.downloadHandler.text.Split(':');
            if (parts[0] == "1")
            {
                // A connected player's live data wins over stored data: their current skin string
                // and the online status text are used, and fields 7 and 9 are read only for
                // players who are not connected. RpcOpenProfile compares against this exact online
                // text to colour the status green.
                NetManager.ConnectIgroka player = NetManager.CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(x => x.nick == nick);
                string string_avatarka = "";
                string status_online = "";
                if (player != null)
                {
                    string_avatarka = player.player_object.GetComponent<SkinHR>().GetStringAvatarSkin();
                    status_online = "Сейчас в игре";
                }
                else
                {
                    string_avatarka = parts[7];
                    status_online = "Был(-а) в игре " + parts[9];
                }

                // A TargetRpc without a connection argument goes to the client that owns this
                // object, which is the client that issued the Command.
                RpcOpenProfile(parts[1],parts[2],parts[3], nick, parts[4], parts[5], parts[6],string_avatarka,parts[8],status_online, parts[10], parts[11]);
            }
        }

        // Dispose sits outside the result check, so it runs after both successful and failed
        // requests.
        request.Dispose();
    }
    public GameObject prefab_panel_profile;
    public GameObject parent_profile_panel;
    /// <summary>
    /// my_country and my_hobbies hold the values last shown on this player's own profile.
    /// new_country and new_hobbies hold the picker choices until SaveEditProfile sends them.
    /// </summary>
    public string my_country = "";
    public string new_country = "";
    public string my_hobbies = "";

    public string new_hobbies = "";

    /// <summary>
    /// Maps each nick to its open profile panel. It is kept in step with info_profiles, so
    /// reopening a nick replaces its panel instead of adding a second one.
    /// </summary>
    public Dictionary<string, GameObject> profilesDictionary = new Dictionary<string, GameObject>();
    
    /// <summary>
    /// Open profiles in the order they were opened. After a panel closes, the last entry decides
    /// whose full-height skin is shown.
    /// </summary>
    public List<ProfileSkinInfo> info_profiles = new List<ProfileSkinInfo>();
    
    /// <summary>
    /// Runs on the owning client and builds a fresh profile panel from the prefab, addressing its
    /// children by index. Any old panel for the same nick is destroyed and unregistered first, so
    /// the new one is added at the end of info_profiles and counts as the most recent.
    /// </summary>
    [TargetRpc]
    public void RpcOpenProfile(string count_friends,string count_podpiski, string count_podpischiki, string nick, string podpisan_net, string status, string id_room, string param_string_avatarka, string count_podarki, string status_online, string country, string hobbies)
    {
        Debug.Log("открыли профиль, интересы: " + hobbies);
        
        GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_profile_panel.SetActive(true);
        if(profilesDictionary.ContainsKey(nick))
        {
            GameObject panel_profile = profilesDictionary[nick];
            Destroy(panel_profile);
            
            profilesDictionary.Remove(nick);
        }
        
        info_profiles.RemoveAll(info => info.nick == nick);
        
        GameObject newPanelProfile =
            Instantiate(prefab_panel_profile, parent_profile_panel.transform);
        // Children 10 and 11 appear only for other players. Child 10 opens a conversation through
        // PlayerLS, and child 11 opens the podarki shop for that nick.
        if(nick != GetComponent<PlayerNick>().nick)
        {
            
            newPanelProfile.transform.GetChild(10).gameObject.SetActive(true);
            newPanelProfile.transform.GetChild(10).GetComponent<Button>().onClick.AddListener(()=>
            {
                
                GetComponent<PlayerLS>().OpenPerepiska(nick, true);
            
            });
            
            newPanelProfile.transform.GetChild(11).gameObject.SetActive(true);
            newPanelProfile.transform.GetChild(11).GetComponent<Button>().onClick.AddListener(()=>
            {
                OpenSpisokShopPodarkov(nick);
            });
        }
        
            
        // Child 12 is shown on every profile, including one's own. Its click asks the server for
        // that nick's podarki list, and its label shows the count from field 8 above a caption
        // line.
        newPanelProfile.transform.GetChild(12).gameObject.SetActive(true);
        newPanelProfile.transform.GetChild(12).GetComponent<Button>().onClick.AddListener(()=>
        {
            CmdOpenSpisokPodarkov(nick);
            
        });
        newPanelProfile.transform.GetChild(12).GetChild(0).GetComponent<TextMeshProUGUI>().text = count_podarki +"\nподарки";
        
        ProfileSkinInfo newProfileSkinInfo = new ProfileSkinInfo();
        newProfileSkinInfo.nick = nick;
        newProfileSkinInfo.string_avatarka = param_string_avatarka;
        newProfileSkinInfo.panel_profile = newPanelProfile;
        info_profiles.Add(newProfileSkinInfo);
        profilesDictionary.Add(nick, newPanelProfile);
        
        // Draws the full-height skin onto the shared texture camera from the avatar string chosen
        // on the server, so the most recently opened profile is the one displayed.
        GetComponent<SkinHR>().CreateSkinPolniyRost(GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().playerTextureCam,param_string_avatarka);

        newPanelProfile.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = nick;
        
        // Each counter button shows its count with a caption on a second line and opens a player
        // list by type key. RpcOpenSpisokPlayer matches the same three keys to pick the list
        // title, and an unknown key leaves the title without a prefix.
        newPanelProfile.transform.GetChild(2).GetChild(0).GetComponent<TextMeshProUGUI>().text = count_friends + "\nдрузья";
        newPanelProfile.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(()=>{OpenSpisokPlayer(nick, "friends");});
        
        newPanelProfile.transform.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>().text = count_podpiski + "\nподписки";
        newPanelProfile.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(()=>{OpenSpisokPlayer(nick, "podpiski");});
        
        newPanelProfile.transform.GetChild(4).GetChild(0).GetComponent<TextMeshProUGUI>().text = count_podpischiki + "\nподписчики";
        newPanelProfile.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(()=>{OpenSpisokPlayer(nick, "podpischiki");});
        
        // Child 6 closes only this nick's panel, while child 0 further down clears every panel
        // under the profile parent.
        newPanelProfile.transform.GetChild(6).GetComponent<Button>().onClick.AddListener(()=>{CloseProfile(nick);});
        
        newPanelProfile.transform.GetChild(7).GetComponent<TextMeshProUGUI>().text = "Статус: " + status;

        // An empty hobbies field shows a placeholder text instead of a blank line.
        if (hobbies != "")
        {
            newPanelProfile.transform.GetChild(15).GetChild(1).GetComponent<TextMeshProUGUI>().text = hobbies;
        }
        else
        {
            newPanelProfile.transform.GetChild(15).GetChild(1).GetComponent<TextMeshProUGUI>().text = "Не указаны";
        }
        
        // Child 9 asks ToggleSpisokRoom to move this player to the room id from field 6, parsing
        // it only at click time. It then clears every profile panel and ends tutorial step 4 when
        // that is the current step.
        newPanelProfile.transform.GetChild(9).GetComponent<Button>().onClick.AddListener(()=>
        {
            GetComponent<NetManager.ToggleSpisokRoom>().CmdChangeRoomVoid(int.Parse(id_room), nick);
            DeleteAllChilds();
            if (GetComponent<PlayerTutorial>().id_step == 4)
            {
                GetComponent<PlayerTutorial>().EndStep();
            }
            
        });  
        
        
        // Child 0 clears all profile panels and both tracking collections at once through
        // DeleteAllChilds.
        newPanelProfile.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(()=>{DeleteAllChilds();});
            
            
        // On one's own profile, child 5 becomes the edit button, and the server's country and
        // hobbies are cached in my_country and my_hobbies as starting values for the edit and
        // picker panels. On another player's profile it calls Interactive instead; a follow flag
        // of "0" selects the first label and any other value selects the second.
        if (nick == GetComponent<PlayerNick>().nick)
        {
            newPanelProfile.transform.GetChild(5).GetChild(0).GetComponent<TextMeshProUGUI>().text = "РЕДАКТИРОВАТЬ";
            newPanelProfile.transform.GetChild(5).GetComponent<Button>().onClick.AddListener(OpenEditProfile);

            my_country = country;
            my_hobbies = hobbies;
        }
        else
        {
            newPanelProfile.transform.GetChild(5).GetComponent<Button>().onClick.AddListener(()=> { Interactive(nick);});
            if (podpisan_net == "0")
            {
                newPanelProfile.transform.GetChild(5).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ПОДПИСАТЬСЯ";
            }
            else
            {
                newPanelProfile.transform.GetChild(5).GetChild(0).GetComponent<TextMeshProUGUI>().text = "ОТПИСАТЬСЯ";
            }
        }
        
        // Получаем компонент TextMeshProUGUI
        TextMeshProUGUI textMeshPro = newPanelProfile.transform.GetChild(13).GetComponent<TextMeshProUGUI>();

        // Назначаем свойства текстового элемента
        textMeshPro.text = status_online;

        // Выставляем цвет текста в зависимости от статуса
        if (status_online == "Сейчас в игре")
        {
            // Only the exact online text set on the server turns green. Any last-seen text falls
            // through to yellow.
            textMeshPro.color = new Color(173f / 255f, 255f / 255f, 47f / 255f); // RGB для зеленого
        }
        else
        {
            textMeshPro.color = Color.yellow;
        }

        // The flag is looked up by sprite name among everything under Resources/V, so the country
        // string has to equal a sprite name. If no sprite matches, Array.Find returns null and the
        // image gets no sprite, but the country text is still set.
        if(country != "")
        {
        // Проверяем, есть ли такой спрайт
            Sprite foundSprite = System.Array.Find(Resources.LoadAll<Sprite>("V"), sprite => sprite.name == country);

            // Обновляем спрайт в соответствии с именем
            
            
           newPanelProfile.transform.GetChild(14).GetChild(2).GetComponent<TextMeshProUGUI>().text = country;
            
            // Изменяем спрайт у изображения
           newPanelProfile.transform.GetChild(14).GetChild(1).GetComponent<Image>().sprite = foundSprite;

        
        }
    }

    /// <summary>
    /// Removes one nick's panel from both collections. If other profiles remain open, the most
    /// recently opened one has its skin redrawn on the shared camera; otherwise the
    /// ManagerNaznacheniya profile parent is hidden.
    /// </summary>
    public void CloseProfile(string nick)
    {
        


        if (profilesDictionary.ContainsKey(nick))
        {
            GameObject panel_profile = profilesDictionary[nick];
            Destroy(panel_profile);
            profilesDictionary.Remove(nick);
        }
        info_profiles.RemoveAll(info => info.nick == nick);
        if (info_profiles.Count > 0)
        {
            ProfileSkinInfo info = info_profiles[info_profiles.Count - 1];
            GetComponent<SkinHR>().CreateSkinPolniyRost(GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().playerTextureCam, info.string_avatarka);
        }
        else
        {
            GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().parent_profile_panel.SetActive(false);
        }
    }

    /// <summary>
    /// Sends the follow toggle through the server. The reply uses the same layout as a profile
    /// request and reopens the profile, which replaces the old panel and refreshes the button label
    /// and the counts.
    /// </summary>
    public void Interactive(string nick)
    {
        Cmdinteractiv(nick);
    }
    
    [Command]
    public void Cmdinteractiv(string nick)
    {
        StartCoroutine(CrtInteractiv(nick));
    }
    
    private IEnumerator CrtInteractiv(string nick)
    {
        
        
        string postUrl = NetManager.CustomNetworkManager.singleton.domen+"/request_profile.php";
        WWWForm postForm = new WWWForm();
        // The sender's nick is read from this object on the server, not taken from a parameter;
        // only the target nick comes from the client.
        postForm.AddField("interactive", 1);
        postForm.AddField("interactive_from_nickname", GetComponent<PlayerNick>().nick);
        postForm.AddField("interactive_to_nickname", nick);

        UnityWebRequest request = UnityWebRequest.Post(postUrl, postForm);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("ответ открытия профиля: " + request.downloadHandler.text);
            
            string[] parts = request.downloadHandler.text.Split(':');
            // Parsed exactly as in CrtOpenProfile, so both kinds of reply have to keep fields 1–11
            // in the same order.
            if (parts[0] == "1")
            {
                NetManager.ConnectIgroka player = NetManager.CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(x => x.nick == nick);
                string string_avatarka = "";
                string status_online = "";
                if (player != null)
                {
                    string_avatarka = player.player_object.GetComponent<SkinHR>().GetStringAvatarSkin();
                    status_online = "Сейчас в игре";
                }
                else
                {
                    string_avatarka = parts[7];
                    status_online = "Был(-а) в игре " + parts[9];
                }

                RpcOpenProfile(parts[1],parts[2],parts[3], nick, parts[4], parts[5], parts[6],string_avatarka,parts[8],status_online,parts[10], parts[11]);
            }
        }

        request.Dispose();
    }

    [TargetRpc]
    public void RpcInteractive(string podpisan_net)
    {
    }

    /// <summary>
    /// Builds the edit panel and fills its country slot from my_country, which RpcOpenProfile sets
    /// only when the player views their own profile. The save button passes new_country and
    /// new_hobbies as they stand at click time.
    /// </summary>
    public void OpenEditProfile()
    {
        open_edit_profile_panel = Instantiate(prefab_panel_edit_profile, parent_profile_panel.transform);
        if(my_country != "")
        {
        // Проверяем, есть ли такой спрайт
            Sprite foundSprite = System.Array.Find(Resources.LoadAll<Sprite>("V"), sprite => sprite.name == my_country);

            // Обновляем спрайт в соответствии с именем
            
            
           open_edit_profile_panel.transform.GetChild(7).GetChild(2).GetComponent<TextMeshProUGUI>().text = my_country;
            
            // Изменяем спрайт у изображения
           open_edit_profile_panel.transform.GetChild(7).GetChild(1).GetComponent<Image>().sprite = foundSprite;

        
        }


        open_edit_profile_panel.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(()=>
        {
            Destroy(open_edit_profile_panel);
        }); // кнопка закрытия

        // Child 0 clears every panel under the profile parent, including this edit panel and all
        // open profiles.
        open_edit_profile_panel.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(DeleteAllChilds);
        
        
        open_edit_profile_panel.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(()=>
        {
            
            SaveEditProfile(open_edit_profile_panel.transform.GetChild(2).gameObject,new_country,new_hobbies);
        }); //кнопка сохранения
        
        open_edit_profile_panel.transform.GetChild(6).GetComponent<Button>().onClick.AddListener(()=>
        {
            OpenSelectCountry();
        }); // кнопка страны
        
        open_edit_profile_panel.transform.GetChild(8).GetComponent<Button>().onClick.AddListener(()=>
        {
            OpenSelectHobbies();
        }); // кнопка интересов
    }

    public GameObject prefab_panel_select_country;
    public GameObject open_select_country_panel;
    /// <summary>
    /// Opens a country picker with one button per sprite under Resources/V. Picking a flag only
    /// stores its name in new_country; the confirm button (child 3) copies it into the edit panel,
    /// and the close button (child 1) resets new_country to empty.
    /// </summary>
    public void OpenSelectCountry()
    {
        open_select_country_panel = Instantiate(prefab_panel_select_country, parent_profile_panel.transform);

        // Writes my_country into the edit panel, not into the picker, so open_edit_profile_panel
        // has to exist when this runs.
        if (my_country != "")
        {
            // Проверяем, есть ли такой спрайт
            Sprite foundSprite = System.Array.Find(Resources.LoadAll<Sprite>("V"),
                sprite => sprite.name == my_country);


            // Обновляем спрайт в соответствии с именем

            
            open_edit_profile_panel.transform.GetChild(7).GetChild(2).GetComponent<TextMeshProUGUI>().text =
                my_country;

            // Изменяем спрайт у изображения
            open_edit_profile_panel.transform.GetChild(7).GetChild(1).GetComponent<Image>().sprite = foundSprite;
        }
        open_select_country_panel.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(()=>
        {
            new_country = "";
            Destroy(open_select_country_panel);
        }); // кнопка закрытия
        
        open_select_country_panel.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(()=>
        {
            Destroy(open_select_country_panel);
            
            if (new_country != "")
            {
                // Проверяем, есть ли такой спрайт
                Sprite foundSprite = System.Array.Find(Resources.LoadAll<Sprite>("V"), sprite => sprite.name == new_country);

                // Обновляем спрайт в соответствии с именем
            
            
                open_edit_profile_panel.transform.GetChild(7).GetChild(2).GetComponent<TextMeshProUGUI>().text = new_country;
            
                // Изменяем спрайт у изображения
                open_edit_profile_panel.transform.GetChild(7).GetChild(1).GetComponent<Image>().sprite = foundSprite;
                
            }
            
        }); // кнопка подтверждения

        // Загрузка всех спрайтов из Resources/V
        Sprite[] flags = Resources.LoadAll<Sprite>("V");

        // With no flags, the picker stays open with its close and confirm buttons wired but no
        // entries.
        if (flags.Length == 0)
        {
            Debug.LogWarning("No flags found in Resources/V.");
            return;
        }

        // Each flag gets a button under the picker's child 2/0. The foreach variable is scoped per
        // iteration, so every lambda captures its own flag and button.
        foreach (Sprite flag in flags)
        {
            // Создаем кнопку внутри панели с ограничением
            GameObject flagButton = Instantiate(flagButtonPrefab, open_select_country_panel.transform.GetChild(2).GetChild(0));


            // Получаем компоненты кнопки
            Image buttonImage = flagButton.transform.GetChild(0).GetComponent<Image>();
            TextMeshProUGUI buttonText = flagButton.GetComponentInChildren<TextMeshProUGUI>();

            // If the prefab lacks either component, that flag is skipped and the loop continues.
            if (buttonImage == null || buttonText == null)
            {
                Debug.LogWarning("Missing Image or Text component on the flagButtonPrefab.");
                continue;
            }

            // Устанавливаем флаг и текст
            buttonImage.sprite = flag;
            buttonText.text = flag.name;

            // Добавляем обработчик для выбора страны
            flagButton.GetComponent<Button>().onClick.AddListener(() =>
            {
                // FlagDisplay on the picker handles the visual selection, and new_country records
                // the choice for the confirm button.
                open_select_country_panel.GetComponent<FlagDisplay>().SelectCountry(flagButton, flag.name);
                new_country = flag.name;

            });
        }
    }
    
    public GameObject prefab_panel_select_hobbies;
    public GameObject open_select_hobbies_panel;
    /// <summary>
    /// SelectHobbies is seeded with my_hobbies. Only the save button (child 3) copies its
    /// new_hobbies back into this component before destroying the picker.
    /// </summary>
    public void OpenSelectHobbies()
    {
        open_select_hobbies_panel = Instantiate(prefab_panel_select_hobbies, parent_profile_panel.transform);
        open_select_hobbies_panel.GetComponent<SelectHobbies>().Initialization(my_hobbies);
        open_select_hobbies_panel.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(()=>
        {
            new_hobbies = open_select_hobbies_panel.GetComponent<SelectHobbies>().new_hobbies;
            Destroy(open_select_hobbies_panel);
        }); // кнопка сохранения
    }
    
    /// <summary>
    /// input has to carry a TMP_InputField whose text becomes the new status. When tutorial step 5
    /// is current, that step is ended and the server gets status_obuchenie 1; otherwise it gets 0.
    /// </summary>
    public void SaveEditProfile(GameObject input,string new_country, string new_hobbies)
    {
        if (GetComponent<PlayerTutorial>().id_step == 5)
        {
            GetComponent<PlayerTutorial>().EndStep();
            CmdSaveEditProfile(input.GetComponent<TMP_InputField>().text,new_country, new_hobbies,1);
        }
        else
        {
            CmdSaveEditProfile(input.GetComponent<TMP_InputField>().text,new_country, new_hobbies, 0);

        }
    }
    [Command]
    public void CmdSaveEditProfile(string new_status, string new_country, string new_hobbies, int status_obuchenie)
    {
        StartCoroutine(CrtSaveEditProfile(new_status, new_country, new_hobbies, status_obuchenie));
    }

    /// <summary>
    /// On success, the owner's edit panel is destroyed and the owner's profile is reopened from the
    /// reply. The live skin and the online text are used because the sender is connected, so fields
    /// 7 and 9 of the reply are not read here.
    /// </summary>
    private IEnumerator CrtSaveEditProfile(string new_status, string new_country, string new_hobbies,int status_obuchenie)
    {
        string postUrl = NetManager.CustomNetworkManager.singleton.domen+"/request_profile.php";
        WWWForm postForm = new WWWForm();
        postForm.AddField("save_profile", 1);
        postForm.AddField("nickname", GetComponent<PlayerNick>().nick);
        postForm.AddField("new_status", new_status);
        postForm.AddField("status_obuchenie", status_obuchenie);
        
        postForm.AddField("new_country", new_country);
        postForm.AddField("new_hobbies", new_hobbies);

        UnityWebRequest request = UnityWebRequest.Post(postUrl, postForm);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("ответ редактирования: " + request.downloadHandler.text);

            string[] parts = request.downloadHandler.text.Split(':');
            if (parts[0] == "1")
            {
                RpcSaveEditProfile();
                RpcOpenProfile(parts[1],parts[2],parts[3], GetComponent<PlayerNick>().nick, parts[4], parts[5], parts[6],GetComponent<SkinHR>().GetStringAvatarSkin(),parts[8],"Сейчас в игре",parts[10], parts[11]);
            }
              
        }
        request.Dispose();
    }
    
    [TargetRpc]
    public void RpcSaveEditProfile()
    {
        if (open_edit_profile_panel != null)
        {
            Destroy(open_edit_profile_panel);
        }
    }

    public void OpenSpisokPlayer(string nick, string type_spisok_player)
    {
        CmdOpenSpisokPlayer(nick, type_spisok_player);

    }
    [Command]
    public void CmdOpenSpisokPlayer(string nick, string type_spisok_player)
    {
        StartCoroutine(CrtOpenSpisokPlayer(nick, type_spisok_player));
    }
    
    /// <summary>
    /// Field 1 of the reply lists players separated by '+', each written as nick&amp;avatar.
    /// Connected players get their live skin with a "1/" prefix and others get the stored avatar
    /// with "0/", and the result is rebuilt in the same form. Example: "1:ann&amp;x+bob&amp;y" with
    /// only bob online becomes "ann&amp;0/x+bob&amp;1/" followed by bob's skin string.
    /// </summary>
    private IEnumerator CrtOpenSpisokPlayer(string nick, string type_spisok_player)
    {
        string postUrl = NetManager.CustomNetworkManager.singleton.domen+"/request.php";
        WWWForm postForm = new WWWForm();
        postForm.AddField("spisok_player", type_spisok_player);
        postForm.AddField("nickname", nick);

        // Отправляем POST-запрос
        UnityWebRequest request = UnityWebRequest.Post(postUrl, postForm);

        // Ожидаем завершения запроса
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("ответ список: " + request.downloadHandler.text);

            string[] parts = request.downloadHandler.text.Split(':');
            if (parts[0] == "1")
            {
                string skinString = "";
                string[] skinParts = parts[1].Split('+');
                foreach (string skinData in skinParts)
                {
                    string[] skinDataArray = skinData.Split('&');
                    
                    NetManager.ConnectIgroka player = NetManager.CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(x => x.nick == skinDataArray[0]);
                    if (player != null)
                    {
                        skinString += player.nick + "&" + "1/" + player.player_object.GetComponent<SkinHR>().GetStringAvatarSkin() + "+";
                    }
                    else
                    {
                        skinString += skinDataArray[0] + "&" + "0/" + skinDataArray[1] + "+";
                    }
                }

                // Every entry adds a trailing '+', so the last one is removed before the list is
                // sent.
                if (skinString.EndsWith("+"))
                {
                    skinString = skinString.Remove(skinString.Length - 1);
                }
                Debug.Log(request.downloadHandler.text);
                RpcOpenSpisokPlayer(skinString ,nick, type_spisok_player);
            }

        }

        // Освобождаем ресурсы запроса
        request.Dispose();
    }
    public GameObject prefab_button_player_v_spiske;
    public GameObject prefab_panel_spisok_player;
    /// <summary>
    /// Builds a list panel on the owning client. Each nick&amp;avatar pair becomes a button that
    /// opens that profile through CmdOpenProfile, and the avatar string, including its "0/" or "1/"
    /// prefix, is passed to SkinHR unchanged.
    /// </summary>
    [TargetRpc]
    public void RpcOpenSpisokPlayer(string spisok_player, string nick, string type_spisok_player)
    {
        Debug.Log(spisok_player);
        GameObject new_spisok_player =
            Instantiate(prefab_panel_spisok_player, parent_profile_panel.transform);
        string prefix = "";
        if (type_spisok_player == "friends")
        {
            prefix = "Друзья";
        }else if (type_spisok_player == "podpiski")
        {
            prefix = "Подписки";
        }else if (type_spisok_player == "podpischiki")
        {
            prefix = "Подписчики";
        }

        new_spisok_player.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = prefix + " " + nick;
        
        new_spisok_player.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
        {
            Destroy(new_spisok_player);
        }); // Закрытие панели

        // Закрытие всех профилей
        new_spisok_player.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(DeleteAllChilds);
        
        // Очистка предыдущих дочерних объектов в панели
        foreach (Transform child in new_spisok_player.transform.GetChild(1).GetChild(0))
        {
            // Removes whatever children the prefab's content holder came with before the entries
            // are added.
            Destroy(child.gameObject);
        }

        // Создание новых кнопок на основе spisok_player
        if (!string.IsNullOrEmpty(spisok_player))
        {
            string[] playerInfo = spisok_player.Split('+');
            foreach (string player_s in playerInfo)
            {
                string[] player = player_s.Split('&');
                
                string nickname = player[0];
                string string_avat = player[1];
                // Создание новой кнопки из префаба
                GameObject newButton = Instantiate(prefab_button_player_v_spiske, new_spisok_player.transform.GetChild(1).GetChild(0));

                // Установка имени игрока на кнопке
                newButton.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = nickname;
                
                
                
                // Добавление обработчика событий для кнопки
                newButton.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // Открытие нового профиля по команде профиля
                    CmdOpenProfile(nickname);
                });
                StartCoroutine(GetComponent<SkinHR>().CreateAvatarkaCoroutine(newButton.transform.GetChild(2).GetComponent<RawImage>(), string_avat));
            }
        }
    }
    
    
    /// <summary>
    /// Asks the podarki endpoint for one nick's list. A reply other than "1" still opens the panel
    /// with no entries, while a failed request opens nothing.
    /// </summary>
    [Command]
    public void CmdOpenSpisokPodarkov( string komu_podarki)
    {
        StartCoroutine(CrtOpenSpisokPodarkov(komu_podarki));
    }
    private IEnumerator CrtOpenSpisokPodarkov(string komu_podarki)
    {
        string postUrl = NetManager.CustomNetworkManager.singleton.domen+"/podarki.php";
        WWWForm postForm = new WWWForm();
        postForm.AddField("podarki", komu_podarki);

        // Отправляем POST-запрос
        UnityWebRequest request = UnityWebRequest.Post(postUrl, postForm);

        // Ожидаем завершения запроса
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("ответ список: " + request.downloadHandler.text);

            string[] parts = request.downloadHandler.text.Split(':');
            if (parts[0] == "1")
            {
                RpcOpenSpisokPodarkov(komu_podarki,parts[1]);
            }
            else
            {
                RpcOpenSpisokPodarkov(komu_podarki,"");
            }

        }

        // Освобождаем ресурсы запроса
        request.Dispose();
    }
    public GameObject prefab_panel_spisok_shop_podarkov;
    public GameObject prefab_panel_spisok_podarkov;
    public GameObject prefab_podarok_v_spiske;
    /// <summary>
    /// Entries are separated by '/', each written as index-sender. The index picks a sprite from
    /// sprites_podarki, and the sender follows a prefix. Example: "2-ann/0-bob" gives two rows,
    /// sprite 2 from ann and sprite 0 from bob.
    /// </summary>
    [TargetRpc]
    public void RpcOpenSpisokPodarkov(string komu, string spisok_podarkov)
    {
        Debug.Log("ПОДАРКИ ИГРОКА " + komu + ": " + spisok_podarkov);
        GameObject new_spisok_podarkov =
            Instantiate(prefab_panel_spisok_podarkov, parent_profile_panel.transform);
        

        new_spisok_podarkov.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
        {
            Destroy(new_spisok_podarkov);
        }); // Закрытие панели

        new_spisok_podarkov.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = "ПОДАРКИ ИГРОКА " + komu;

        
        // Создание элементов на основе spisok_podarkov
        if (!string.IsNullOrEmpty(spisok_podarkov))
        {
            string[] podarkiInfo = spisok_podarkov.Split('/');
            foreach (string podarok_s in podarkiInfo)
            {
                Debug.Log(podarok_s);
                string[] podarki = podarok_s.Split('-');
                
                
                // Создание нового элемента из префаба
                GameObject newButton = Instantiate(prefab_podarok_v_spiske, new_spisok_podarkov.transform.GetChild(1).GetChild(0));

                // Установка картинки подарка
                newButton.transform.GetChild(0).GetComponent<Image>().sprite = sprites_podarki[int.Parse(podarki[0])];
                
                newButton.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = "от " + podarki[1];
            }
        }
    }
    
    public GameObject prefab_panel_edit_profile;
    public GameObject flagButtonPrefab;
    /// <summary>
    /// Items in the shop prefab are numbered by their order under child 1/0: the first child sends
    /// id 0, the next id 1, and so on. Reordering those children changes the id each one sends.
    /// </summary>
    public void OpenSpisokShopPodarkov(string komu_nick)
    {
        
        GameObject new_panel_spisok_shop_podarkov =
            Instantiate(prefab_panel_spisok_shop_podarkov, parent_profile_panel.transform);
        
        
        new_panel_spisok_shop_podarkov.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = "ОТПРАВИТЬ ПОДАРОК ИГРОКУ " + komu_nick;

        new_panel_spisok_shop_podarkov.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() =>
        {
            Destroy(new_panel_spisok_shop_podarkov);
        }); // Закрытие панели

        int id_podarka = 0;
        // Проходим по всем кнопкам подарков в списке
        foreach (Transform child in new_panel_spisok_shop_podarkov.transform.GetChild(1).GetChild(0))
        {
            // Для каждой кнопки добавляем обработчик события
            int _id_podarok = id_podarka;
            // The per-iteration copy _id_podarok is what the lambda captures. Capturing id_podarka
            // directly would make every button read its final value after the loop.
            child.GetComponent<Button>().onClick.AddListener(() =>
            {
                // При нажатии на кнопку отправляется соответствующий подарок
                CmdSendPodarok(_id_podarok, komu_nick);
            });

            id_podarka++;
        }
    }
    
    [Command]
    public void CmdSendPodarok(int id_podarok, string komu_nick)
    {
        StartCoroutine(CrtSendPodarok(id_podarok, komu_nick));
    }
    /// <summary>
    /// A "1" reply carries the sender's new balance in field 1; it is stored on the server and
    /// pushed to the owner, who gets an alert, and the receiver is alerted too if connected. A "2"
    /// reply only alerts the sender.
    /// </summary>
    private IEnumerator CrtSendPodarok(int id_podarok, string komu_nick)
    {
        string postUrl = NetManager.CustomNetworkManager.singleton.domen+"/podarki.php";
        WWWForm postForm = new WWWForm();
        postForm.AddField("sendpodarok", 1);
        postForm.AddField("ot_kogo", GetComponent<PlayerNick>().nick);
        postForm.AddField("komu", komu_nick);
        postForm.AddField("id_podarka", id_podarok);

        UnityWebRequest request = UnityWebRequest.Post(postUrl, postForm);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("ответ передачи денег: " + request.downloadHandler.text);

            string[] parts = request.downloadHandler.text.Split(':');
            if (parts[0] == "1")
            {
                Debug.Log("да");

                GetComponent<Money>().money = int.Parse(parts[1]);
                GetComponent<Money>().RpcUpdateMoney(parts[1]);
                GetComponent<PlayerAlert>().RpcAlert("text:Подарок игроку " + komu_nick + " успешно отправлен!");
                NetManager.ConnectIgroka komu = NetManager.CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(x => x.nick == komu_nick);
                if(komu != null)
                {
                    komu.player_object.GetComponent<PlayerAlert>().RpcAlert("text:Получен подарок от игрока " +
                                                                             GetComponent<PlayerNick>().nick + "!");
 
                }
            }else if (parts[0] == "2")
            {
                GetComponent<PlayerAlert>().RpcAlert("text:Недостаточно золота для отправки подарка!");
            }
              
        }
        request.Dispose();
    }
    
    /// <summary>
    /// The server checks against its own Money value and rejects sums of zero or less, or above the
    /// balance, before any request is made. An unknown netId only logs.
    /// </summary>
    [Command]
    public void CmdSendMoney(uint objNetId, int sum)
    {
        // Здесь у нас на сервере уже есть NetworkIdentity получателя, и мы у него можем отнять деньги, а также вызвать ClientRpc для отправки денег
        if (sum <= 0 || GetComponent<Money>().money < sum)
        {
            return;
        }
        
        NetworkServer.spawned.TryGetValue(objNetId, out NetworkIdentity identity);
        GameObject networkObject = identity != null ? identity.gameObject : null;
        if (networkObject != null)
        {
            Debug.Log("есть игрок");
            string sender = GetComponent<PlayerNick>().nick;
            string receiver = networkObject.GetComponent<PlayerNick>().nick;
            StartCoroutine(CrtSendMoney(sender, receiver,sum, objNetId, networkObject));
        }
        else
        {
            Debug.Log("нет игрок");
        }
    }
    
    /// <summary>
    /// Only checks that the target exists on the server before broadcasting; nothing is stored.
    /// </summary>
    [Command]
    public void CmdSendLike(uint objNetId)
    {
        Debug.Log("лайк");
        NetworkServer.spawned.TryGetValue(objNetId, out NetworkIdentity identity);
        GameObject networkObject = identity != null ? identity.gameObject : null;
        if (networkObject != null)
        {
            RpcSendLike(objNetId);
        }
    }
    
    /// <summary>
    /// Runs on every client. It spawns the like projectile above the sender (this object) and sends
    /// it to the target, with both points raised 23 units and an arc height of 15 handed to
    /// ProjectileMovement.
    /// </summary>
    [ClientRpc]
    public void RpcSendLike(uint objNetId)
    {
        NetworkClient.spawned.TryGetValue(objNetId, out NetworkIdentity identity);
        GameObject networkObject = identity != null ? identity.gameObject : null;
        if (networkObject != null)
        {
            Vector3 worldPosition = gameObject.transform.position + new Vector3(0f,23,0);
            Vector3 target = networkObject.transform.position + new Vector3(0f,23,0);
            float height = 15;
            GameObject projectile = Instantiate(prefab_like, worldPosition, Quaternion.identity);
            ProjectileMovement projectileMovement = projectile.GetComponent<ProjectileMovement>();
            projectileMovement.startPoint = worldPosition;
            projectileMovement.endPoint = target;
            projectileMovement.height = height;
        }
    }

    /// <summary>
    /// On a "1" reply, field 3 is the sender's new balance and field 4 the receiver's. Both are set
    /// on the server and pushed to their owners, the receiver is also shown the added sum, and all
    /// clients get the money animation. obj_receiver is checked again because Unity's null check
    /// also catches an object destroyed while the request ran.
    /// </summary>
    private IEnumerator CrtSendMoney(string sender, string receiver, int sum, uint objNetId, GameObject obj_receiver)
    {
        // Создаем данные для отправки в PHP-скрипт
        string postUrl = NetManager.CustomNetworkManager.singleton.domen+"/request.php";
        WWWForm postForm = new WWWForm();
        postForm.AddField("transfer_money", 1);
        postForm.AddField("sender_nickname", sender);
        postForm.AddField("receiver_nickname", receiver);
        postForm.AddField("amount", sum);

        // Отправляем POST-запрос
        UnityWebRequest request = UnityWebRequest.Post(postUrl, postForm);

        // Ожидаем завершения запроса
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("ответ передачи денег: " + request.downloadHandler.text);

            string[] parts = request.downloadHandler.text.Split(':');
            if (parts[0] == "1")
            {
                GetComponent<Money>().money = int.Parse(parts[3]);
                GetComponent<Money>().RpcUpdateMoney(parts[3]);
                if (obj_receiver != null)
                {
                    obj_receiver.GetComponent<Money>().money = int.Parse(parts[4]);
                    obj_receiver.GetComponent<Money>().RpcUpdateMoney(parts[4]);
                    obj_receiver.GetComponent<Money>().ShowAlertPlusMoney(sum);
                }
                RpcSendMoney(objNetId, sum);
            }
              
        }
        request.Dispose();
    }
    

    /// <summary>
    /// Same flight as a like, but with the money prefab, whose first child's first child shows the
    /// transferred sum.
    /// </summary>
    [ClientRpc]
    public void RpcSendMoney(uint objNetId, int sum)
    {
        NetworkClient.spawned.TryGetValue(objNetId, out NetworkIdentity identity);
        GameObject networkObject = identity != null ? identity.gameObject : null;
        if (networkObject != null)
        {
            Debug.Log("Передали деньги игроку: " + networkObject.GetComponent<PlayerNick>().nick);
            Vector3 worldPosition = gameObject.transform.position + new Vector3(0f,23,0);
            Vector3 target = networkObject.transform.position + new Vector3(0f,23,0);
        

            float height = 15;

            GameObject projectile = Instantiate(prefab_money, worldPosition, Quaternion.identity);
            // выводим переданную сумму
            GameObject alert_money_plus = projectile.transform.GetChild(0).gameObject;
            alert_money_plus.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = sum.ToString();
            ProjectileMovement projectileMovement = projectile.GetComponent<ProjectileMovement>();

            projectileMovement.startPoint = worldPosition;
            projectileMovement.endPoint = target;
            projectileMovement.height = height;
        }
    }
    /// <summary>
    /// Destroys every child of parent_profile_panel and empties both profile collections, so later
    /// opens start clean. Destroy is deferred to the end of the frame, so the children are still in
    /// place while the loop walks the transform. The parent itself is not hidden here.
    /// </summary>
    public void DeleteAllChilds()
    {
        // Перебираем дочерние объекты parent
        foreach (Transform child in parent_profile_panel.transform)
        {
            // Удаляем дочерний объект
            Destroy(child.gameObject);
        }

        info_profiles.Clear();
        profilesDictionary.Clear();
    }
}
