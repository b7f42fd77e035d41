using System.Collections;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using System.IO;
using Random = UnityEngine.Random;
using System;
using System.Collections.Generic;

/// <summary>
/// Client side of the "my skins" panel. The server fetches the skin list and image files and sends
/// them back to the owning client, which caches images under persistentDataPath and builds one
/// preview item per skin.
/// </summary>
public class MySkins : NetworkBehaviour
{
    int currentSkinIndex = 0;  // Индекс текущего скина
    HashSet<string> skinReceived = new HashSet<string>();  // пути скинов, на которые пришел ответ сервера
    Coroutine loadAllSkinsCoroutine;



    public SpriteRenderer skin;
    public GameObject panel_my_skins;
    public GameObject parent_spisok_my_skins;
    public GameObject prefab_skin_in_shop;

    int vibor_jackets = 0;
    int vibor_trousers = 0;
    int vibor_hats = 0;
    int vibor_eyes = 0;
    int vibor_hairs = 0;


    string localImagePath = "c:\\Skins\\";
    string destinationPath = "Assets/Images/";

    public string folder_for_skins_android = "skins";

    void Start()
    {
    }


    //открываем панель "мои скины"
    public void NaznachitToggleMySkins(Button button_toggle_my_skins, GameObject param_panel_my_skins, GameObject param_parent_spisok_my_skins, GameObject buttonsChangeTypeMySkins)
    {
        // The open button always starts on the jackets list.
        button_toggle_my_skins.onClick.AddListener(() => ToggleMySkins("jackets"));
        panel_my_skins = param_panel_my_skins;
        parent_spisok_my_skins = param_parent_spisok_my_skins;

        //назначим кнопки для смены типа образов
        buttonsChangeTypeMySkins.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => CmdLoadSpisokMySkins("jackets"));
        // Type buttons are bound by child position: 0 jackets, 1 trousers, 2 hats, 3 eyes, 4
        // hairs. Reordering these children changes which list each button loads.
        buttonsChangeTypeMySkins.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => CmdLoadSpisokMySkins("trousers"));
        buttonsChangeTypeMySkins.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => CmdLoadSpisokMySkins("hats"));
        buttonsChangeTypeMySkins.transform.GetChild(3).GetComponent<Button>().onClick.AddListener(() => CmdLoadSpisokMySkins("eyes"));
        buttonsChangeTypeMySkins.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() => CmdLoadSpisokMySkins("hairs"));
    }

    //открыть панель с образами
    public void ToggleMySkins(string type)
    {
        Debug.Log("тагл мои скины");
        // Closing only hides the panel. Opening copies the current SkinHR ids into the selections,
        // so saving without trying anything on resends the current outfit.
        if (panel_my_skins.activeSelf)
        {
            panel_my_skins.SetActive(false);
        }
        else
        {
            //запомним образ из базы
            vibor_jackets = GetComponent<SkinHR>().id_jacket;
            vibor_trousers = GetComponent<SkinHR>().id_trousers;
            vibor_hats = GetComponent<SkinHR>().id_hats;
            vibor_eyes = GetComponent<SkinHR>().id_eyes;
            vibor_hairs = GetComponent<SkinHR>().id_hairs;


            //демонстрировать образ в полный рост в cam4Finish
            GetComponent<SkinHR>().CreateSkinPolniyRost(GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().playerTextureCam, GetComponent<SkinHR>().GetStringAvatarSkin());

            // The panel becomes visible only in RpcLoadSpisokMySkins, once the server has
            // answered.
            CmdLoadSpisokMySkins(type);
        }
    }

    /// <summary>
    /// Runs on the server, so the owner sent to request.php is read from the server's PlayerNick,
    /// not passed in by the client.
    /// </summary>
    [Command]

    public void CmdLoadSpisokMySkins(string type)
    {
        StartCoroutine(CrtLoadSpisokMySkins(type));
    }

    private IEnumerator CrtLoadSpisokMySkins(string type)
    {
        string url = NetManager.CustomNetworkManager.singleton.domen + "/request.php";
        WWWForm form = new WWWForm();
        form.AddField("spisok_my_skins", 1);
        form.AddField("type", type);
        form.AddField("owner", GetComponent<PlayerNick>().nick);

        UnityWebRequest request = UnityWebRequest.Post(url, form);
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            Debug.Log("ответ мои скины: " + request.downloadHandler.text);

            // A successful reply looks like "1:<list>". Any other first field sends nothing back,
            // so the panel is not opened or refreshed.
            string[] massiv_soobsheniy = request.downloadHandler.text.Split(':');
            if (massiv_soobsheniy[0] == "1")
            {
                RpcLoadSpisokMySkins(massiv_soobsheniy[1]);
            }


        }
        // Reached on both success and failure.
        request.Dispose();
    }

    /// <summary>
    /// Runs only on the client that owns this object.
    /// </summary>
    [TargetRpc]
    public void RpcLoadSpisokMySkins(string spisok_my_skins)
    {
        //удаляем предыдущие образы из панели
        foreach (Transform child in parent_spisok_my_skins.transform)
        {
            // Destroy takes effect at the end of the frame, so the children can be removed while
            // the loop is still walking them.
            Destroy(child.gameObject);
        }
        panel_my_skins.SetActive(true);
        if (loadAllSkinsCoroutine != null)
        {
            // Stops the previous load so that two loads never add items to the same list.
            StopCoroutine(loadAllSkinsCoroutine);
        }
        loadAllSkinsCoroutine = StartCoroutine(LoadAllSkins(spisok_my_skins));
    }

    /// <summary>
    /// Entries are "id-type" joined by '/', for example "12-jackets/7-hats". Each image is cached
    /// at persistentDataPath/&lt;folder_for_skins_android&gt;/&lt;type&gt;/&lt;id&gt;.png and
    /// fetched from the server only when it is missing.
    /// </summary>
    IEnumerator LoadAllSkins(string spisok_my_skins)
    {
        string[] skinIDs = spisok_my_skins.Split('/');

        // Splitting "" yields one empty entry, and int.Parse would throw on it, so an empty list
        // is handled here.
        if (spisok_my_skins != "")
        {
            foreach (string skinID in skinIDs)
            {
                // Обработка каждого скина
                string[] skin_cifra = skinID.Split('-');
                // Each entry needs an integer id and a '-' before the type.
                currentSkinIndex = int.Parse(skin_cifra[0]);
                string type = skin_cifra[1];
                string nameImage = currentSkinIndex.ToString() + ".png";

                // Проверяем, существует ли уже скин
                string folder_for_skins = Path.Combine(Application.persistentDataPath, folder_for_skins_android, type);

                // Создаем директорию, если она не существует
                if (!Directory.Exists(folder_for_skins))
                {
                    Directory.CreateDirectory(folder_for_skins);
                }

                string destinationImagePath = Path.Combine(folder_for_skins, nameImage);
                if (!File.Exists(destinationImagePath))
                {
                    //запросим у сервера скин
                    skinReceived.Remove(destinationImagePath);
                    // Clears any mark left by an earlier answer for this path, so the wait below
                    // cannot end before the new reply arrives.
                    CmdNeedImage(currentSkinIndex.ToString(), type);
                    // The wait ends only when RpcGetImage marks this path. It does so even when
                    // the server had no file.
                    yield return new WaitUntil(() => skinReceived.Contains(destinationImagePath));

                    // The server had no such image, so this entry is skipped.
                    if (!File.Exists(destinationImagePath))
                    {
                        continue;
                    }

                    // Load and process the image
                    byte[] fileData = File.ReadAllBytes(destinationImagePath);
                    // LoadImage resizes the texture to the decoded image and returns false on bad
                    // data.
                    Texture2D texture = new Texture2D(2, 2); // Create a temporary 2x2 texture
                    if (!texture.LoadImage(fileData))
                    {
                        continue;
                    }

                    GameObject galochka = UstanovkaTexture(texture, type);

                    // The field keeps changing as later entries are parsed. This copy fixes the id
                    // each button applies at click time.
                    int tempIndex = currentSkinIndex;
                    galochka.GetComponent<Button>().onClick.AddListener(() => Primerat(tempIndex, type));

                    currentSkinIndex++;

                }
                else
                {
                    // Load and process the image
                    byte[] fileData = File.ReadAllBytes(destinationImagePath);
                    Texture2D texture = new Texture2D(2, 2); // Create a temporary 2x2 texture
                    if (!texture.LoadImage(fileData))
                    {
                        continue;
                    }

                    GameObject galochka = UstanovkaTexture(texture, type);

                    int tempIndex = currentSkinIndex;
                    galochka.GetComponent<Button>().onClick.AddListener(() => Primerat(tempIndex, type));

                    currentSkinIndex++;
                }



            }
        }
        else
        {
            Debug.Log("Массив skinIDs пустой.");
            yield break;
        }

    }



    /// <summary>
    /// Records the chosen id for its type and previews it. Nothing is saved until
    /// SaveSkinIzPrimerki.
    /// </summary>
    public void Primerat(int id, string type)
    {
        if (type == "jackets")
        {
            vibor_jackets = id;
        }
        if (type == "trousers")
        {
            vibor_trousers = id;
        }
        if (type == "hats")
        {
            vibor_hats = id;
        }
        if (type == "eyes")
        {
            vibor_eyes = id;
        }
        if (type == "hairs")
        {
            vibor_hairs = id;
        }
        StartCoroutine(GetComponent<SkinHR>().ShowSkin(GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().playerTextureCam, id, type));
    }

    public void SaveSkinIzPrimerki()
    {
        // A selection of 0 is not sent. Each non-zero type goes to the server as a separate
        // command.
        if (vibor_jackets != 0)
        {
            GetComponent<SkinHR>().CmdChangeSkin(vibor_jackets, "jackets");
        }
        if (vibor_trousers != 0)
        {
            GetComponent<SkinHR>().CmdChangeSkin(vibor_trousers, "trousers");
        }
        if (vibor_hats != 0)
        {
            GetComponent<SkinHR>().CmdChangeSkin(vibor_hats, "hats");
        }
        if (vibor_eyes != 0)
        {
            GetComponent<SkinHR>().CmdChangeSkin(vibor_eyes, "eyes");
        }
        if (vibor_hairs != 0)
        {
            GetComponent<SkinHR>().CmdChangeSkin(vibor_hairs, "hairs");
        }


        GetComponent<PlayerAlert>().ShowAlert("text:Образ сохранен!");
        panel_my_skins.SetActive(false);

        // Saving an outfit finishes tutorial step 1.
        if (GetComponent<PlayerTutorial>().id_step == 1)
        {
            GetComponent<PlayerTutorial>().EndStep();
        }
    }

    /// <summary>
    /// Builds a preview item from the prefab. Child 1 is hidden. Jackets use children 3–7, trousers
    /// 8–12, hats 13, eyes 14–17 and hairs 18–19.
    /// </summary>
    public GameObject UstanovkaTexture(Texture2D texture, string type)
    {
        Debug.Log("тип майскинс: " + type);
        //для кофт (верхняя одежда)
        if (type == "jackets")
        {
            GameObject item_skin_new = Instantiate(prefab_skin_in_shop, parent_spisok_my_skins.transform);


            item_skin_new.transform.GetChild(1).gameObject.SetActive(false);


            // Склеиваем срезы, чтобы образовать полное изображение кофты

            List<Sprite> mySpriteJackets = new List<Sprite>();


            // SkinHR's jacket offset and size arrays need at least 3 entries. Their rects are in
            // texture pixels and must fit inside the texture.
            for (int i = 0; i < 3; i++)
            {

                Vector2 sliceOffsetJackets = GetComponent<SkinHR>().sliceOffsetsJackets[i];
                Vector2 sliceSizeJackets = GetComponent<SkinHR>().sliceSizesJackets[i];

                Rect sliceRectJackets = new Rect(sliceOffsetJackets.x, sliceOffsetJackets.y, sliceSizeJackets.x, sliceSizeJackets.y);
                Sprite slicedSpriteJackets = Sprite.Create(texture, sliceRectJackets, new Vector2(0.5f, 0.5f), 100f);


                // Добавляем срез в список
                mySpriteJackets.Add(slicedSpriteJackets);


            }



            item_skin_new.transform.GetChild(3).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(4).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(5).gameObject.SetActive(true);

            item_skin_new.transform.GetChild(6).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(7).gameObject.SetActive(true);


            // Slices 1 and 2 are shown twice: children 6 and 7 repeat 3 and 4.
            item_skin_new.transform.GetChild(3).GetComponent<Image>().sprite = mySpriteJackets[1];
            item_skin_new.transform.GetChild(4).GetComponent<Image>().sprite = mySpriteJackets[2];
            item_skin_new.transform.GetChild(5).GetComponent<Image>().sprite = mySpriteJackets[0];

            item_skin_new.transform.GetChild(6).GetComponent<Image>().sprite = mySpriteJackets[1];
            item_skin_new.transform.GetChild(7).GetComponent<Image>().sprite = mySpriteJackets[2];


            return item_skin_new;
        }

        //и штаны
        if (type == "trousers")
        {

            GameObject item_skin_new = Instantiate(prefab_skin_in_shop, parent_spisok_my_skins.transform);


            item_skin_new.transform.GetChild(1).gameObject.SetActive(false);


            // Склеиваем срезы, чтобы образовать полное изображение штанов

            List<Sprite> mySpriteTrousers = new List<Sprite>();


            for (int i = 0; i < 3; i++)
            {

                Vector2 sliceOffsetTrousers = GetComponent<SkinHR>().sliceOffsetsTrousers[i];
                Vector2 sliceSizeTrousers = GetComponent<SkinHR>().sliceSizesTrousers[i];

                Rect sliceRectTrousers = new Rect(sliceOffsetTrousers.x, sliceOffsetTrousers.y, sliceSizeTrousers.x, sliceSizeTrousers.y);
                Sprite slicedSpriteTrousers = Sprite.Create(texture, sliceRectTrousers, new Vector2(0.5f, 0.5f), 100f);


                // Добавляем срез в список
                mySpriteTrousers.Add(slicedSpriteTrousers);


            }



            item_skin_new.transform.GetChild(8).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(9).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(10).gameObject.SetActive(true);

            item_skin_new.transform.GetChild(11).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(12).gameObject.SetActive(true);


            item_skin_new.transform.GetChild(8).GetComponent<Image>().sprite = mySpriteTrousers[1];
            item_skin_new.transform.GetChild(9).GetComponent<Image>().sprite = mySpriteTrousers[2];
            item_skin_new.transform.GetChild(10).GetComponent<Image>().sprite = mySpriteTrousers[0];

            item_skin_new.transform.GetChild(11).GetComponent<Image>().sprite = mySpriteTrousers[1];
            item_skin_new.transform.GetChild(12).GetComponent<Image>().sprite = mySpriteTrousers[2];





            return item_skin_new;
        }

        if (type == "hats")
        {
            GameObject item_skin_new = Instantiate(prefab_skin_in_shop, parent_spisok_my_skins.transform);
            item_skin_new.transform.GetChild(1).gameObject.SetActive(false);


            // Hats use the whole texture as a single sprite.
            Rect fullTextureRectHats = new Rect(0, 0, texture.width, texture.height);
            Sprite fullTextureSpriteHats = Sprite.Create(texture, fullTextureRectHats, new Vector2(0.5f, 0.5f), 100f);


            item_skin_new.transform.GetChild(13).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(13).GetComponent<Image>().sprite = fullTextureSpriteHats;

            return item_skin_new;
        }

        //и глаз
        if (type == "eyes")
        {
            GameObject item_skin_new = Instantiate(prefab_skin_in_shop, parent_spisok_my_skins.transform);
            item_skin_new.transform.GetChild(1).gameObject.SetActive(false);


            List<Sprite> mySpriteEyes = new List<Sprite>();


            // SkinHR's eye arrays need at least 4 entries.
            for (int i = 0; i < 4; i++)
            {

                Vector2 sliceOffsetEyes = GetComponent<SkinHR>().sliceOffsetsEyes[i];
                Vector2 sliceSizeEyes = GetComponent<SkinHR>().sliceSizesEyes[i];

                Rect sliceRectEyes = new Rect(sliceOffsetEyes.x, sliceOffsetEyes.y, sliceSizeEyes.x, sliceSizeEyes.y);
                Sprite slicedSpriteEyes = Sprite.Create(texture, sliceRectEyes, new Vector2(0.5f, 0.5f), 100f);


                // Добавляем срез в список
                mySpriteEyes.Add(slicedSpriteEyes);


            }


            item_skin_new.transform.GetChild(14).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(15).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(16).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(17).gameObject.SetActive(true);

            item_skin_new.transform.GetChild(14).GetComponent<Image>().sprite = mySpriteEyes[0];
            item_skin_new.transform.GetChild(15).GetComponent<Image>().sprite = mySpriteEyes[2];


            //приопущеные глаза
            item_skin_new.transform.GetChild(16).GetComponent<Image>().sprite = mySpriteEyes[3];
            // Children 16 and 17 take slices 3 and 1, in that order.
            item_skin_new.transform.GetChild(17).GetComponent<Image>().sprite = mySpriteEyes[1];


            return item_skin_new;
        }

        //и волосы

        if (type == "hairs")
        {
            GameObject item_skin_new = Instantiate(prefab_skin_in_shop, parent_spisok_my_skins.transform);
            item_skin_new.transform.GetChild(1).gameObject.SetActive(false);


            int width = texture.width;
            int height = texture.height;
            // Integer halves: a width of 129 gives two 64-pixel halves starting at 0 and 64, and
            // the last column is unused.
            Rect leftHalfRect = new Rect(0, 0, width / 2, height);
            Rect rightHalfRect = new Rect(width / 2, 0, width / 2, height);


            //современные волосы
            Sprite fullTextureSpriteHairSovremen = Sprite.Create(texture, leftHalfRect, new Vector2(0.5f, 0.5f), 100f);


            item_skin_new.transform.GetChild(18).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(18).GetComponent<Image>().sprite = fullTextureSpriteHairSovremen;


            //и дореволюционные волосы
            Sprite fullTextureSpriteHairStrogie = Sprite.Create(texture, rightHalfRect, new Vector2(0.5f, 0.5f), 100f);


            item_skin_new.transform.GetChild(19).gameObject.SetActive(true);
            item_skin_new.transform.GetChild(19).GetComponent<Image>().sprite = fullTextureSpriteHairStrogie;


            return item_skin_new;
        }
        // Callers attach a click handler to the result, so only the five types above produce a
        // usable item.
        return null;
    }

    public void GetSkin(int id_skin)
    {
        Debug.Log("надели скин: " + id_skin);
    }


    //fileData - это данные файла
    [Command]
    public void CmdNeedImage(string id_image, string type)
    {
        //проверка наличия файла
        string fullFilePath = Path.Combine(localImagePath, type, id_image + ".png");
        byte[] fileData = null;
        // id_image and type arrive from the client. The file is read only if the combined path
        // resolves inside localImagePath.
        if (IsInsideFolder(localImagePath, fullFilePath) && File.Exists(fullFilePath))
        {
            fileData = File.ReadAllBytes(fullFilePath);

        }
        // Always replies, with null when no file was read, so the client's wait for this path can
        // finish.
        RpcGetImage(fileData, id_image, type);
    }

    /// <summary>
    /// Compares resolved full paths ordinally. With base "c:\Skins", "c:\Skins\hats\3.png" passes,
    /// while "c:\Skins\..\x.png" resolves to "c:\x.png" and fails.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path)
    {
        string basePath = Path.GetFullPath(baseFolder);
        // The trailing separator keeps a sibling such as "c:\Skins2\a.png" from matching the
        // prefix "c:\Skins".
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            basePath += Path.DirectorySeparatorChar;
        }
        return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
    }

    
    [TargetRpc]
    public void RpcGetImage(byte[] fileData, string id_image, string type)
    {
        string nameImage = id_image + ".png";
        

        // Проверяем, существует ли уже скин
        string folder_for_skins = Path.Combine(Application.persistentDataPath, folder_for_skins_android, type);
        Debug.Log("записывать будем в папку: " + folder_for_skins);
        // Создаем директорию, если она не существует
        if (!Directory.Exists(folder_for_skins))
        {
            Directory.CreateDirectory(folder_for_skins);
        }

        string destinationImagePath = Path.Combine(folder_for_skins, nameImage);
        // An existing cached file is never overwritten, and a null reply writes nothing.
        if (fileData != null && !File.Exists(destinationImagePath))
        {
            File.WriteAllBytes(destinationImagePath, fileData);

        }
        // Marked even when nothing was written, which releases the waiting load.
        skinReceived.Add(destinationImagePath);
    }
}
