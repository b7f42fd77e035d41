/*
 * Runs a skin shop for the local player over Mirror, where the list, prices, purchases and image
 * files all come from the server side. Opening the panel sends a command, the server posts to the
 * web endpoint, and a "1:<list>" reply reaches the owning client through a target RPC that
 * rebuilds the item list. For each entry the client loads a cached PNG from persistent storage, or
 * asks the server for it and waits until RpcGetImage has added that path to skinReceived. It then
 * slices the texture into prefab images and wires Show and Buy buttons. Purchases follow the same
 * command, web request and target RPC path to update money.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NetManager;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Mirror;

/// <summary>
/// Needs SkinHR, PlayerTutorial, PlayerNick and Money on the same object, all fetched with
/// GetComponent at call time.
/// </summary>
public class ShopSkins : NetworkBehaviour
{
    /// <summary>
    /// Id of the entry LoadAllSkins is working on; it is reassigned from each parsed entry, so
    /// button callbacks copy it into tempIndex before capturing it.
    /// </summary>
    private int currentSkinIndex;
    private HashSet<string> skinReceived = new HashSet<string>(); // пути скинов, на которые пришел ответ сервера
    /// <summary>
    /// Handle to the running LoadAllSkins, so a newer list can stop it before starting its own.
    /// </summary>
    private Coroutine loadAllSkinsCoroutine;
    public SpriteRenderer skin;

    public GameObject panel_shop_skins;
    public GameObject parent_spisok_shop_skins;

    public GameObject prefab_skin_in_shop;


    void Start()
    {
    }

    

    /// <summary>
    /// Server-side folder holding the source PNGs, laid out as &lt;type&gt;/&lt;id&gt;.png, read by
    /// CmdNeedImage.
    /// </summary>
    private string localImagePath = @"c:\Skins\";
    private string destinationPath = @"Assets/Images/";
    /// <summary>
    /// Client cache subfolder under Application.persistentDataPath; LoadAllSkins and RpcGetImage
    /// build the same &lt;type&gt;/&lt;id&gt;.png path from it, which is what lets skinReceived
    /// entries match.
    /// </summary>
    public string folder_for_skins_android = "skins";

    /// <summary>
    /// Wires the shop UI once: the toggle opens on jackets, and the passed panels become the
    /// targets that RpcLoadSpisokShopSkins and UstanovkaTexture fill.
    /// </summary>
    public void NaznachitToggleShopSkins(Button button_toggle_shop_skins, GameObject param_panel_shop_skins, GameObject param_parent_spisok_shop_skins, GameObject buttonsChangeTypeShopSkins) {
        button_toggle_shop_skins.onClick.AddListener(() => ToggleShopSkins("jackets"));
        this.panel_shop_skins = param_panel_shop_skins;
        this.parent_spisok_shop_skins = param_parent_spisok_shop_skins;


        // Category buttons are matched by child order, so children 0 to 4 must be jackets,
        // trousers, hats, eyes and hairs; each one goes straight to the server with change_type
        // true.
        buttonsChangeTypeShopSkins.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => CmdLoadSpisokShopSkins("jackets", true));
        buttonsChangeTypeShopSkins.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => CmdLoadSpisokShopSkins("trousers", true));
        buttonsChangeTypeShopSkins.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => CmdLoadSpisokShopSkins("hats", true));
        buttonsChangeTypeShopSkins.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => CmdLoadSpisokShopSkins("eyes", true));
        buttonsChangeTypeShopSkins.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() => CmdLoadSpisokShopSkins("hairs", true));
    }

    public void ToggleShopSkins(string type) { // Метод, который будет вызываться при нажатии на кнопку
        Debug.Log("тагл магазин скины");
        // A second press only hides the panel; nothing is requested in that case.
        if (panel_shop_skins.activeSelf) {
            panel_shop_skins.SetActive(false);
        }
        else {
            // Renders the player's current full-height skin into the shared preview camera texture
            // before the list arrives.
            GetComponent<SkinHR>().CreateSkinPolniyRost(GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().playerTextureCam, GetComponent<SkinHR>().GetStringAvatarSkin());
            

            // The panel is not shown here; RpcLoadSpisokShopSkins activates it only after a
            // successful server reply.
            CmdLoadSpisokShopSkins(type, false);

            // Opening the shop completes tutorial step 3 and has no effect on any other step.
            if (GetComponent<PlayerTutorial>().id_step == 3)
            {
                GetComponent<PlayerTutorial>().EndStep();
            }
        }
    }

    //----------------------

    [Command]
    public void CmdLoadSpisokShopSkins(string type, bool change_type) {
        // Runs on the server, so the web request below is made by the server, not the client.
        StartCoroutine(CrtLoadSpisokShopSkins(type, change_type));
    }

    IEnumerator CrtLoadSpisokShopSkins(string type, bool change_type) {

        string url = CustomNetworkManager.singleton.domen + "/request.php";

        WWWForm form = new WWWForm();

        form.AddField("spisok_shop_skins", 1);
        form.AddField("type", type);

        var request = UnityWebRequest.Post(url, form);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success) {
            Debug.Log("ответ магазина: " + request.downloadHandler.text);

            // A reply of "1:12-jackets-150/13-hats-200" gives row[0] "1" and the list in row[1];
            // any other status, or a failed request, sends nothing to the client.
            string[] row = request.downloadHandler.text.Split(':'); // 0 - ответ сервера, 1 - список

            if (row[0] == "1") {
                // A TargetRpc without a connection argument goes to this object's owning client.
                RpcLoadSpisokShopSkins(row[1], change_type);
            }
        }
        // Releases the request on both the success and failure paths.
        request.Dispose();
    }


    [TargetRpc]
    public void RpcLoadSpisokShopSkins(string spisok_shop_skins, bool change_type) {

        Debug.Log(spisok_shop_skins);

            // очистка массива от прежних слотов
            foreach (Transform child in parent_spisok_shop_skins.transform) {
                // Destroy takes effect at the end of the frame, so the old slots vanish as the new
                // list starts filling the same parent.
                Destroy(child.gameObject);
            }


        panel_shop_skins.SetActive(true);
        // Stopping the previous loader keeps two lists from adding items into the same parent at
        // once.
        if (loadAllSkinsCoroutine != null) {
            StopCoroutine(loadAllSkinsCoroutine);
        }
        loadAllSkinsCoroutine = StartCoroutine(LoadAllSkins(spisok_shop_skins));
    }





    public UnityEngine.Vector2 originalResolution = new UnityEngine.Vector2(720, 1280);

    IEnumerator LoadAllSkins(string spisok_shop_skins) {
        // Entries are '/'-separated and fields within them are '-'-separated; for example
        // "12-jackets-150" gives id 12, type jackets and price 150, with the image at
        // skins/jackets/12.png.
        string[] skins = spisok_shop_skins.Split('/');
        foreach (string skin in skins) {

            string[] skin_id_split = skin.Split('-'); // 0 - id, 1 - type, 2 - цена
            currentSkinIndex = int.Parse(skin_id_split[0]);
            string type = skin_id_split[1];
            string price = skin_id_split[2];
            string imageLink = currentSkinIndex.ToString() + ".png";


            // Creating the type folder here lets RpcGetImage write into it directly.
            var directory = Path.Combine(Application.persistentDataPath, folder_for_skins_android, type);
            if (!Directory.Exists(directory)) {
                Directory.CreateDirectory(directory);
            }

            string destinationImagePath = Path.Combine(directory, imageLink);

            if(!File.Exists(destinationImagePath))
            {
                // Removing the path first means an entry left over from an earlier request cannot
                // end the wait before this reply arrives.
                skinReceived.Remove(destinationImagePath);
                CmdNeedImage(currentSkinIndex.ToString(), type);
                //ожитание получения скина
                yield return new WaitUntil(() => skinReceived.Contains(destinationImagePath));

                // RpcGetImage marks the path even when the server had no file, so the wait ends
                // and this entry is skipped without an item.
                if (!File.Exists(destinationImagePath))
                {
                    continue;
                }

                byte[] data = File.ReadAllBytes(destinationImagePath);

                Texture2D texture = new Texture2D(2, 2);
                // LoadImage resizes the 2x2 placeholder to the decoded PNG size; data that fails
                // to decode skips the entry.
                if (!texture.LoadImage(data)) {
                    continue;
                }

                var item_skin = UstanovkaTexture(texture, type);

                // A local copy gives each button's lambda its own id rather than the shared
                // field's later value.
                int tempIndex = currentSkinIndex;
                // Prefab children 20 and 21 are the Show and Buy buttons, hidden in the prefab
                // until an item is filled in.
                item_skin.transform.GetChild(20).gameObject.SetActive(true);
                item_skin.transform.GetChild(20).GetComponent<Button>().onClick.AddListener(() => Show(type, tempIndex));

                item_skin.transform.GetChild(21).gameObject.SetActive(true);
                item_skin.transform.GetChild(21).GetComponent<Button>().onClick.AddListener(() => Buy(type, tempIndex));

                // Child 1 holds the price, followed by a TextMeshPro sprite tag for the coin icon.
                item_skin.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = price + " <size=100%><voffset=0.3em><sprite name=\"coin\"></voffset></size>";
                
                currentSkinIndex += 1;

            }
            else
            {
                // Cached files take the same steps as freshly received ones, only without the
                // server round trip.
                byte[] data = File.ReadAllBytes(destinationImagePath);

                Texture2D texture = new Texture2D(2, 2);
                if (!texture.LoadImage(data)) {
                    continue;
                }

                var item_skin = UstanovkaTexture(texture, type);

                int tempIndex = currentSkinIndex;
                item_skin.transform.GetChild(20).gameObject.SetActive(true);
                item_skin.transform.GetChild(20).GetComponent<Button>().onClick.AddListener(() => Show(type, tempIndex));

                item_skin.transform.GetChild(21).gameObject.SetActive(true);
                item_skin.transform.GetChild(21).GetComponent<Button>().onClick.AddListener(() => Buy(type, tempIndex));

                item_skin.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = price + " <size=100%><voffset=0.3em><sprite name=\"coin\"></voffset></size>";
                
                currentSkinIndex += 1;
            }

        }
    }



    /// <summary>
    /// Instantiates one shop slot and fills only the prefab children for the given type: 3 to 7 for
    /// jackets, 8 to 12 for trousers, 13 for hats, 14 to 17 for eyes and 18 to 19 for hairs. Each
    /// sprite uses a centre pivot at 100 pixels per unit.
    /// </summary>
    public GameObject UstanovkaTexture(Texture2D texture, string type) {

        if (type == "jackets") {
            GameObject item_skin_new = Instantiate(prefab_skin_in_shop, parent_spisok_shop_skins.transform);

            List<Sprite> spriteList = new List<Sprite>();
            // Three regions are cut from the texture using SkinHR's jacket offset and size tables,
            // which must have at least three entries and lie within the texture.
            for (int i = 0; i < 3; i++) {
                UnityEngine.Vector2 offset = GetComponent<SkinHR>().sliceOffsetsJackets[i];
                UnityEngine.Vector2 size = GetComponent<SkinHR>().sliceSizesJackets[i];
                {
                    Rect sliceRect = new Rect(offset.x, offset.y, size.x, size.y);
                    Sprite slicedSprite = Sprite.Create(texture, sliceRect, new UnityEngine.Vector2(0.5f, 0.5f), 100);
                    spriteList.Add(slicedSprite);
                }
            }

            item_skin_new.transform.GetChild(3).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(4).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(5).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(6).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(7).gameObject.SetActive(true);

            // The five images reuse the three slices in the order 1, 2, 0, 1, 2.
            item_skin_new.transform.GetChild(3).GetComponent<Image>().sprite = spriteList[1];
            item_skin_new.transform.GetChild(4).GetComponent<Image>().sprite = spriteList[2];
            item_skin_new.transform.GetChild(5).GetComponent<Image>().sprite = spriteList[0];
            item_skin_new.transform.GetChild(6).GetComponent<Image>().sprite = spriteList[1];
            item_skin_new.transform.GetChild(7).GetComponent<Image>().sprite = spriteList[2];

            return item_skin_new;
        }
        else if (type == "trousers") {
            GameObject item_skin_new = Instantiate(prefab_skin_in_shop, parent_spisok_shop_skins.transform);

            List<Sprite> spriteList = new List<Sprite>();
            for (int i = 0; i < 3; i++) {
                UnityEngine.Vector2 offset = GetComponent<SkinHR>().sliceOffsetsTrousers[i];
                UnityEngine.Vector2 size = GetComponent<SkinHR>().sliceSizesTrousers[i];
                Rect sliceRect = new Rect(offset.x, offset.y, size.x, size.y);
                Sprite slicedSprite = Sprite.Create(texture, sliceRect, new UnityEngine.Vector2(0.5f, 0.5f), 100);
                spriteList.Add(slicedSprite);
            }

            item_skin_new.transform.GetChild(8).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(9).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(10).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(11).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(12).gameObject.SetActive(true);

            // Trousers use the same five-image mapping as jackets, built from SkinHR's trouser
            // tables.
            item_skin_new.transform.GetChild(8).GetComponent<Image>().sprite = spriteList[1];
            item_skin_new.transform.GetChild(9).GetComponent<Image>().sprite = spriteList[2];
            item_skin_new.transform.GetChild(10).GetComponent<Image>().sprite = spriteList[0];
            item_skin_new.transform.GetChild(11).GetComponent<Image>().sprite = spriteList[1];
            item_skin_new.transform.GetChild(12).GetComponent<Image>().sprite = spriteList[2];

            return item_skin_new;
        }
        else if (type == "hats") {
            GameObject item_skin_new = Instantiate(prefab_skin_in_shop, parent_spisok_shop_skins.transform);

                // Hats use the whole texture as one sprite.
                Rect sliceRect = new Rect(0, 0, texture.width, texture.height);
                Sprite slicedSprite = Sprite.Create(texture, sliceRect, new UnityEngine.Vector2(0.5f, 0.5f), 100);

                item_skin_new.transform.GetChild(13).gameObject.SetActive(true);
                item_skin_new.transform.GetChild(13).GetComponent<Image>().sprite = slicedSprite;

            return item_skin_new;
        }
        else if (type == "eyes") {
            GameObject item_skin_new = Instantiate(prefab_skin_in_shop, parent_spisok_shop_skins.transform);

            List<Sprite> spriteList = new List<Sprite>();
            // Four eye slices are placed on children 14 to 17 in slice order 0, 2, 3, 1.
            for (int i = 0; i < 4; i++) {
                UnityEngine.Vector2 offset = GetComponent<SkinHR>().sliceOffsetsEyes[i];
                UnityEngine.Vector2 size = GetComponent<SkinHR>().sliceSizesEyes[i];
                Rect sliceRect = new Rect(offset.x, offset.y, size.x, size.y);
                Sprite slicedSprite = Sprite.Create(texture, sliceRect, new UnityEngine.Vector2(0.5f, 0.5f), 100);
                spriteList.Add(slicedSprite);
            }

            item_skin_new.transform.GetChild(14).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(15).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(16).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(17).gameObject.SetActive(true);

            item_skin_new.transform.GetChild(14).GetComponent<Image>().sprite = spriteList[0];
            item_skin_new.transform.GetChild(15).GetComponent<Image>().sprite = spriteList[2];
            item_skin_new.transform.GetChild(16).GetComponent<Image>().sprite = spriteList[3];
            item_skin_new.transform.GetChild(17).GetComponent<Image>().sprite = spriteList[1];

            return item_skin_new;
        }
        else if (type == "hairs") {
            GameObject item_skin_new = Instantiate(prefab_skin_in_shop, parent_spisok_shop_skins.transform);

            // The texture is split into left and right halves; a width of 64 gives rects
            // (0,0,32,h) and (32,0,32,h), and an odd width such as 65 drops the last column.
            int halfWidth = texture.width / 2;
            int height = texture.height;

            Rect side_1_Rect = new Rect(0, 0, halfWidth, height);
            Rect side_2_Rect = new Rect(halfWidth, 0, halfWidth, height);


            Sprite side_1_Sprite = Sprite.Create(texture, side_1_Rect, new Vector2(0.5f, 0.5f), 100);
            Sprite side_2_Sprite = Sprite.Create(texture, side_2_Rect, new Vector2(0.5f, 0.5f), 100);

            item_skin_new.transform.GetChild(18).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(18).GetComponent<Image>().sprite = side_1_Sprite;

            item_skin_new.transform.GetChild(19).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(19).GetComponent<Image>().sprite = side_2_Sprite;

            return item_skin_new;
        }

        // Returns null for any type string other than the five handled above.
        return null;
    }


    /// <summary>
    /// Starts SkinHR's preview coroutine on this component, so it stops if this object is disabled.
    /// </summary>
    public void Show(string type, int id) {
        StartCoroutine(GetComponent<SkinHR>().ShowSkin(GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().playerTextureCam, id, type));
    }

    /// <summary>
    /// The purchase itself is decided on the server.
    /// </summary>
    public void Buy(string type, int id) {
        CmdBuySkin(id);
    }



    [Command]
    public void CmdBuySkin(int id_skin) {
        // Runs on the server, which posts the purchase using the nickname held in PlayerNick.
        StartCoroutine(CrtBuySkin(id_skin));
    }
    IEnumerator CrtBuySkin(int id_skin) {

        string url = CustomNetworkManager.singleton.domen + "/request.php";

        WWWForm form = new WWWForm();

        form.AddField("buy_skin", 1);
        form.AddField("id_skin", id_skin);
        form.AddField("nickname", GetComponent<PlayerNick>().nick);

        var request = UnityWebRequest.Post(url, form);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success) {
            Debug.Log("ответ покупки скина: " + request.downloadHandler.text);

            // On a reply such as "1:850", the server-side balance becomes 850 and the same string
            // is sent on to the client's display; any other reply leaves money unchanged.
            string[] row = request.downloadHandler.text.Split(':'); // 0 - ответ сервера, 1 - количество денег на аккаунте

            if (row[0] == "1") {
                GetComponent<Money>().money = int.Parse(row[1]);
                GetComponent<Money>().RpcUpdateMoney(row[1]);
            }
        }
        request.Dispose();
    }
    


    [Command]
    public void CmdNeedImage(string id_image, string type) {
        // Runs on the server and resolves to <localImagePath>/<type>/<id>.png.
        string filePath = Path.Combine(localImagePath, type, id_image + ".png");
        
        byte[] fileData = null;
        // Bytes are read only when the resolved path stays inside localImagePath and exists; a
        // type or id with ".." segments that lead outside the folder leaves fileData null.
        if (IsInsideFolder(localImagePath, filePath) && File.Exists(filePath)) {
            fileData = File.ReadAllBytes(filePath);
        }

        // A reply is sent even with null data, because the client's WaitUntil only ends once this
        // RPC marks the path.
        RpcGetImage(fileData, id_image, type);
    }

    /// <summary>
    /// Compares fully resolved paths. The base always gets a trailing separator, so a sibling
    /// folder whose name starts with the same text, such as a "SkinsOld" next to "Skins", does not
    /// pass the ordinal prefix check. An empty base resolves to the current directory.
    /// </summary>
    private static bool IsInsideFolder(string basePath, string path) {
        string fullBase = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
        if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullBase.EndsWith(Path.AltDirectorySeparatorChar.ToString())) {
            fullBase += Path.DirectorySeparatorChar;
        }
        return Path.GetFullPath(path).StartsWith(fullBase, System.StringComparison.Ordinal);
    }

    [TargetRpc]
    public void RpcGetImage(byte[] fileData, string id_image, string type) {
        string imageLink = id_image + ".png";

        var directory = Path.Combine(Application.persistentDataPath, folder_for_skins_android, type);

        Debug.Log($"записывать будем в папку: {directory}");

        if (!Directory.Exists(directory)) {
            Directory.CreateDirectory(directory);
        }

        string destinationImagePath = Path.Combine(directory, imageLink);

        // An existing cached file is never overwritten, and null data writes nothing.
        if(fileData != null && !File.Exists(destinationImagePath))
        {
            File.WriteAllBytes(destinationImagePath, fileData);  
        }
        // The path is always added, whether or not a file was written, and this is the signal that
        // releases LoadAllSkins.
        skinReceived.Add(destinationImagePath);
    }
}
