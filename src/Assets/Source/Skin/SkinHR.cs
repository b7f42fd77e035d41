/*
 * Keeps a player's clothing choices in sync over Mirror and draws them as sprites cut from
 * per-item PNG sheets. A client asks for a change with CmdChangeSkin, and the server stores it in
 * a SyncVar. On each client the change hook waits for the local player and runs that player's
 * ShowSkin against this object. ShowSkin reads the PNG from the persistent-data cache. If the file
 * is missing, it sends CmdNeedImage and waits until RpcSaveImage writes the bytes and flags the
 * shared skinReceivedDict entry. ShowReadySkin then slices the texture onto a SkinNaznachenie
 * component's renderers. Avatar thumbnails reuse the same path on one shared camera object, one
 * capture at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Networking;

public class SkinHR : NetworkBehaviour
{
    /// <summary>
    /// Every renderer here is tinted by ChangeColorSkin, so the visible flag drives the skin tone.
    /// </summary>
    public SpriteRenderer[] body;
    /// <summary>
    /// These objects are switched on and off together by ClothesSetActive.
    /// </summary>
    public GameObject[] clothes;
    /// <summary>
    /// CreateAvatarka reads this texture after rendering, and its width and height set the size of
    /// the thumbnail texture.
    /// </summary>
    public RenderTexture renderTextureAvatarka;
    public Sprite originalSprite; 
    /// <summary>
    /// Each offset and its matching size form a rectangle in texture pixels, measured from the
    /// bottom-left corner. Jackets and trousers read indices 0 to 2, and eyes read 0 to 3, so the
    /// arrays need at least that many entries.
    /// </summary>
    public Vector2[] sliceOffsetsJackets; 
    public Vector2[] sliceSizesJackets;
    public Vector2[] sliceOffsetsTrousers; 
    public Vector2[] sliceSizesTrousers; 
    public Vector2[] sliceOffsetsEyes; 
    public Vector2[] sliceSizesEyes;
    public GameObject objectTextNick;

    /// <summary>
    /// The server writes these fields through CmdChangeSkin. Mirror then runs the named hook on
    /// clients, and the hook starts loading the matching sheet.
    /// </summary>
    [SyncVar(hook = nameof(OnIdSkinChangedJackets))] public int id_jacket;
    [SyncVar(hook = nameof(OnIdSkinChangedTrousers))] public int id_trousers;
    [SyncVar(hook = nameof(OnIdSkinChangedHats))] public int id_hats;
    /// <summary>
    /// Hiding a player disables its clothes and tints its body black, through VisibleChanged.
    /// </summary>
    [SyncVar(hook = nameof(VisibleChanged))] public bool visible = true; 
    [SyncVar(hook = nameof(OnIdSkinChangedEyes))] public int id_eyes = 2; 

    [SyncVar(hook = nameof(OnIdSkinChangedHairs))] public int id_hairs = 21;



    /// <summary>
    /// This is the server-side root for skin files. CmdNeedImage looks for
    /// &lt;root&gt;\&lt;type&gt;\&lt;id&gt;.png.
    /// </summary>
    private string localImagePath = @"c:\Skins\";
    public string folder_for_skins_android = "skins";

    /// <summary>
    /// Keys look like "&lt;id&gt;_&lt;type&gt;", for example "5_jackets". The value is false while
    /// ShowSkin waits for the server and true once RpcSaveImage has answered. Removing the key also
    /// releases any waiter on that key.
    /// </summary>
    private Dictionary<string, bool> skinReceivedDict = new Dictionary<string, bool>();

    public bool skinReceived = false;

    /// <summary>
    /// This flag makes avatar captures run one at a time, because every capture shares
    /// PlayerAvatarCam and renderTextureAvatarka.
    /// </summary>
    private bool isCreatingAvatarka = false;

    
    

    private void Start() 
    {
        // Clients apply the current visible value once at start, so the nickname, clothes and tint
        // match it. A server, including a host, skips this step.
        if (!isServer)
        {
            
            Debug.Log("СТАРТ ВФЗОВА СКИНА");
            VisibleChanged(false, visible); 
        }

    }

    /// <summary>
    /// Every renderer in body gets the same opaque colour.
    /// </summary>
    public void ChangeColorSkin(string hexColor)
    {
        Color newColor = HexToColor(hexColor);
        foreach (var spriteRenderer in body)
        {
            spriteRenderer.color = newColor;
        }
    }

    /// <summary>
    /// The method strips any leading '#' and parses three two-digit hex pairs. For example,
    /// "#E5BEA7" gives E5=229/255≈0.898, BE=190/255≈0.745 and A7=167/255≈0.655, with alpha 1. Fewer
    /// than six hex digits make Substring throw. Characters after the sixth are ignored.
    /// </summary>
    private Color HexToColor(string hexColor)
    {
        hexColor = hexColor.TrimStart('#');
        float r = int.Parse(hexColor.Substring(0, 2), System.Globalization.NumberStyles.HexNumber) / 255f;
        float g = int.Parse(hexColor.Substring(2, 2), System.Globalization.NumberStyles.HexNumber) / 255f;
        float b = int.Parse(hexColor.Substring(4, 2), System.Globalization.NumberStyles.HexNumber) / 255f;
        return new Color(r, g, b);
    }

    public void ClothesSetActive(bool active)
    {
        foreach (var cloth in clothes)
        {
            cloth.SetActive(active);
        }
    }

    public void VisibleChanged(bool old, bool new_visible)
    {
        // The local player's own nickname is left alone. Only other players' nicknames follow
        // their visibility.
        if (!isLocalPlayer) 
        {
            objectTextNick.SetActive(new_visible);
        }
        ClothesSetActive(new_visible);
        ChangeColorSkin(new_visible ? "#E5BEA7" : "#000000");
    }

    /// <summary>
    /// The coroutine resolves sheet &lt;id&gt;.png for one item type and applies it to
    /// player_set_skin. It uses the local cache when it can and otherwise asks the server. If the
    /// image can't be found or decoded, it gives up and leaves the earlier sprites in place.
    /// </summary>
    public IEnumerator ShowSkin(GameObject player_set_skin, int id_show_skin, string type)
    {
        Debug.Log("ЗАПУСКАЕМ КОРУТИНУ : " + type);
        string nameSkin = id_show_skin.ToString() + ".png";

        string destinationSkinDirectoryPath = Path.Combine(Application.persistentDataPath, "skins", type);
        Debug.Log(Application.persistentDataPath + " skins " + type);

        if (!Directory.Exists(destinationSkinDirectoryPath))
        {
            Directory.CreateDirectory(destinationSkinDirectoryPath);
        }

        //путь к скину который должны получить
        string destinationImagePath = Path.Combine(destinationSkinDirectoryPath, nameSkin);
        Debug.Log("путь к файлу: " + destinationImagePath);

        // Concurrent requests for the same id and type share this key. Whichever request finishes
        // first removes the key, and that also ends the other request's wait.
        string key = id_show_skin.ToString() + "_" + type;
            

        // The key must exist before the request is sent, because RpcSaveImage only flags keys that
        // are already present.
        if (!skinReceivedDict.ContainsKey(key))
        {
            skinReceivedDict[key] = false;

            
        }
        

        if (!File.Exists(destinationImagePath))
        {
            skinReceivedDict[key] = false;

            
            // The server answers through RpcSaveImage on this same component, even when it has no
            // file to send.
            CmdNeedImage(id_show_skin.ToString(), type); 
            Debug.Log("есть " + skinReceivedDict[key].ToString());

            // The wait resumes when the answer sets the flag, or when another coroutine removes
            // the key.
            yield return new WaitUntil(() => (!skinReceivedDict.ContainsKey(key)) || skinReceivedDict[key]); 

            // The flag is also set when the server sent no data, so the file has to be checked
            // again here.
            if (!File.Exists(destinationImagePath))
            {
                skinReceivedDict.Remove(key);
                yield break;
            }

            byte[] fileData = File.ReadAllBytes(destinationImagePath);
            // The 2x2 size is only a placeholder, because LoadImage resizes the texture to the
            // decoded PNG.
            Texture2D texture = new Texture2D(2, 2);
            if (!texture.LoadImage(fileData))
            {
                skinReceivedDict.Remove(key);
                yield break;
            }

            ShowReadySkin(texture, player_set_skin, type);
        }
        else
        {
            byte[] fileData = File.ReadAllBytes(destinationImagePath);
            Texture2D texture = new Texture2D(2, 2);
            if (!texture.LoadImage(fileData))
            {
                skinReceivedDict.Remove(key);
                yield break;
            }

            ShowReadySkin(texture, player_set_skin, type);

        }
        skinReceivedDict.Remove(key);
    }

    /// <summary>
    /// The result has the form "jackets-5/trousers-0/hats-0/eyes-2/hairs-21". CreateAvatarka needs
    /// an extra leading online field, such as "1/jackets-5/...".
    /// </summary>
    public string GetStringAvatarSkin()
    {
        return string.Format("jackets-{0}/trousers-{1}/hats-{2}/eyes-{3}/hairs-{4}", id_jacket, id_trousers, id_hats, id_eyes, id_hairs);
    }

    /// <summary>
    /// The input is a list of "type-id" items separated by '/'. Items with a nonzero id start
    /// ShowSkin in parallel, and the method doesn't wait for them. An item without '-' or with a
    /// non-numeric id throws.
    /// </summary>
    public void CreateSkinPolniyRost(GameObject maneken_player, string string_avatarka)
    {
        string[] items = string_avatarka.Split('/');

        for (int i = 0; i < items.Length; i++)
        {
            string[] part = items[i].Split('-');
            string type = part[0];
            int id_show_skin = int.Parse(part[1]);

            if (id_show_skin != 0)
            {
                StartCoroutine(ShowSkin(maneken_player, id_show_skin, type));
            }
            else
            {
                HideSkin(maneken_player, type); 
            }
        }
    }

    /// <summary>
    /// The local null shadows the originalSprite field, so the matching renderers are cleared.
    /// "eyes" and unknown types change nothing, and so does a null target.
    /// </summary>
    public void HideSkin(GameObject player_set_skin, string type) 
    {
        Sprite originalSprite = null; 

        if (type == "jackets")
        {
            
            
            if (player_set_skin != null)
            {
                
                foreach (var spriteRenderer in player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersJackets)
                {
                    spriteRenderer.sprite = originalSprite;
                }
            }
        }
        else if (type == "trousers")
        {
            if (player_set_skin != null)
            {
                foreach (var spriteRenderer in player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersTrousers)
                {
                    spriteRenderer.sprite = originalSprite;
                }
            }
        }
        else if (type == "hats")
        {
            if (player_set_skin != null)
            {
                {
                    player_set_skin.GetComponent<SkinNaznachenie>().hatSpriteRenderer.sprite = originalSprite;
                }
            }
        }
        else if (type == "hairs")
        {
            if (player_set_skin != null)
            {
                player_set_skin.GetComponent<SkinNaznachenie>().hairFrontSpriteRenderer.sprite = originalSprite;
                player_set_skin.GetComponent<SkinNaznachenie>().hairBackSpriteRenderer.sprite = originalSprite;
            }
        }

    }

    /// <summary>
    /// The target is made transparent at once, so no stale image shows while this capture waits its
    /// turn.
    /// </summary>
    public IEnumerator CreateAvatarkaCoroutine(RawImage kuda_ustanovit_avatarku, string string_avatarka)
    {
        if (kuda_ustanovit_avatarku != null)
        {
            kuda_ustanovit_avatarku.color = new UnityEngine.Color(1f, 1f, 1f, 0f);
        }

        // Coroutines run on the main thread. The flag is set in the same frame the loop exits, so
        // two waiters can't both get through.
        while (isCreatingAvatarka)
        {
            //если зашло то корутина занята.
            yield return null;
        }

        isCreatingAvatarka = true;

        yield return StartCoroutine(CreateAvatarka(kuda_ustanovit_avatarku, string_avatarka));

        isCreatingAvatarka = false;
    }

    /// <summary>
    /// items[0] is an online flag, and each later "type-id" item is loaded onto PlayerAvatarCam.
    /// For example, "1/jackets-5/hats-0" loads jacket 5, clears the hat and shows the first child
    /// of the image.
    /// </summary>
    public IEnumerator CreateAvatarka(RawImage kuda_ustanovit_avatarku, string string_avatarka)
    {
        Debug.Log("отрисовка аватарки");

        GameObject playerAvatarCam = GameObject.Find("PlayerAvatarCam");

        Debug.Log(string_avatarka);

        string[] items = string_avatarka.Split('/');
        int online = int.Parse(items[0]);

        for (int i = 1; i < items.Length; i++)
        {
            string[] parts = items[i].Split('-');
            string type = parts[0];
            int id = int.Parse(parts[1]);

            if (id != 0)
            {
                // Each item is awaited in turn so that every sprite is in place before the camera
                // renders.
                yield return StartCoroutine(ShowSkin(playerAvatarCam, id, type));
            }
            else
            {
                HideSkin(playerAvatarCam, type);
            }
        }

        if (kuda_ustanovit_avatarku != null)
        {
            // The camera is rendered by hand, and the pixels are read back from
            // renderTextureAvatarka. ReadPixels copies from RenderTexture.active, which is why
            // active is set first. Apply then uploads the copied pixels.
            GameObject.Find("CameraAvatarka").GetComponent<Camera>().Render();
            Texture2D texture = new Texture2D(renderTextureAvatarka.width, renderTextureAvatarka.height, TextureFormat.RGBA32, false);
            RenderTexture.active = renderTextureAvatarka;
            texture.ReadPixels(new Rect(0, 0, renderTextureAvatarka.width, renderTextureAvatarka.height), 0, 0);
            texture.Apply();

            kuda_ustanovit_avatarku.texture = texture;
            kuda_ustanovit_avatarku.color = new UnityEngine.Color(1f, 1f, 1f, 1f);

            // Only the value 1 turns on the first child. Any other number turns it off.
            if (online == 1)
            {
                kuda_ustanovit_avatarku.transform.GetChild(0).gameObject.SetActive(true);
            }
            else
            {
                kuda_ustanovit_avatarku.transform.GetChild(0).gameObject.SetActive(false);
            }

            
        }
    }

    

    /// <summary>
    /// The method cuts the texture into sprites with a centred pivot at 100 pixels per unit and
    /// assigns them to SkinNaznachenie renderers, which the target must have. Unknown types do
    /// nothing.
    /// </summary>
    public void ShowReadySkin(Texture2D texture, GameObject player_set_skin, string type)
    {
        
        Debug.Log("показать готовый скин");
        List<Sprite> slicedSprites = new List<Sprite>();

        if(type == "jackets")
        {

            for (int i = 0; i < 3; i++)
            {
                Vector2 offset = sliceOffsetsJackets[i];
                Vector2 size = sliceSizesJackets[i];
                Rect sliceRect = new Rect(offset.x, offset.y, size.x, size.y);

                Sprite slicedSprite = Sprite.Create(texture, sliceRect, new Vector2(0.5f, 0.5f), 100f);
                slicedSprites.Add(slicedSprite);
            }

            if (player_set_skin != null)
            {
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersJackets[0].sprite = slicedSprites[0];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersJackets[1].sprite = slicedSprites[1];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersJackets[2].sprite = slicedSprites[2];
                // Jackets have five renderers but only three slices: renderers 3 and 4 reuse
                // slices 1 and 2.
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersJackets[3].sprite = slicedSprites[1];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersJackets[4].sprite = slicedSprites[2];
            }

        }
        else if (type == "trousers")
        {
            for (int i = 0; i < 3; i++)
            {
                Vector2 offset = sliceOffsetsTrousers[i];
                Vector2 size = sliceSizesTrousers[i];
                Rect sliceRect = new Rect(offset.x, offset.y, size.x, size.y);

                Sprite slicedSprite = Sprite.Create(texture, sliceRect, new Vector2(0.5f, 0.5f), 100f);
                slicedSprites.Add(slicedSprite);
            }
            if (player_set_skin != null)
            {
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersTrousers[0].sprite = slicedSprites[0];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersTrousers[1].sprite = slicedSprites[1];
                // Renderers 1 and 2 share slice 1, and renderers 3 and 4 share slice 2.
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersTrousers[2].sprite = slicedSprites[1];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersTrousers[3].sprite = slicedSprites[2];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersTrousers[4].sprite = slicedSprites[2];
            }
        }
        else if (type == "hats")
        {
            // The whole hat image becomes one sprite.
            Sprite hatSprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
            player_set_skin.GetComponent<SkinNaznachenie>().hatSpriteRenderer.sprite = hatSprite;
        }
        else if (type == "eyes") 
        {
            for (int i = 0; i < 4; i++)
            {
                Vector2 offset = sliceOffsetsEyes[i];
                Vector2 size = sliceSizesEyes[i];
                Rect sliceRect = new Rect(offset.x, offset.y, size.x, size.y);

                Sprite slicedSprite = Sprite.Create(texture, sliceRect, new Vector2(0.5f, 0.5f), 100f);

                // Slice 2 is split into top and bottom halves, so the list becomes slice0, slice1,
                // top, bottom, slice3. The halves use integer division. For a height of 11 at
                // y=20, each half is 5 rows high, with the top half at y=25 and the bottom at
                // y=20, and row 30 is left out.
                if (i == 2)
                {
                    int width = Mathf.RoundToInt(slicedSprite.rect.width);
                    int height = Mathf.RoundToInt(slicedSprite.rect.height);
                    Rect upperHalfRect = new Rect(slicedSprite.rect.x, slicedSprite.rect.y + height / 2, width, height / 2);
                    Rect lowerHalfRect = new Rect(slicedSprite.rect.x, slicedSprite.rect.y, width, height / 2);


                    Sprite upperHalfSprite = Sprite.Create(slicedSprite.texture, upperHalfRect, new Vector2(0.5f, 0.5f), 100f);
                    Sprite lowerHalfSprite = Sprite.Create(slicedSprite.texture, lowerHalfRect, new Vector2(0.5f, 0.5f), 100f);

                    slicedSprites.Add(upperHalfSprite);
                    slicedSprites.Add(lowerHalfSprite);
                }
                else
                {
                    slicedSprites.Add(slicedSprite);
                }

                
            }

            if (player_set_skin != null)
            {
                // The two groups 0–3+8 and 4–7+9 get the same mapping. [2] is the top half of
                // slice 2, [3] is the bottom half, and [4] is slice 3.
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersEyes[0].sprite = slicedSprites[0];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersEyes[1].sprite = slicedSprites[1];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersEyes[2].sprite = slicedSprites[2];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersEyes[3].sprite = slicedSprites[4];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersEyes[8].sprite = slicedSprites[3];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersEyes[4].sprite = slicedSprites[0];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersEyes[5].sprite = slicedSprites[1];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersEyes[6].sprite = slicedSprites[2];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersEyes[7].sprite = slicedSprites[4];
                player_set_skin.GetComponent<SkinNaznachenie>().spriteRenderersEyes[9].sprite = slicedSprites[3];
            }
        }
        else if (type == "hairs")
        {

            // The left half becomes the front hair and the right half the back hair. With an odd
            // width such as 9, halfWidth is 4, the right rect starts at x=4, and the last column
            // is dropped.
            int halfWidth = texture.width / 2;
            int height = texture.height;

            Rect leftHalfRect = new Rect(0, 0, halfWidth, height);
            Rect rightHalfRect = new Rect(halfWidth, 0, halfWidth, height);


            Sprite leftHalfSprite = Sprite.Create(texture, leftHalfRect, new Vector2(0.5f, 0.5f), 100f);
            Sprite rightHalfSprite = Sprite.Create(texture, rightHalfRect, new Vector2(0.5f, 0.5f), 100f);


            slicedSprites.Add(leftHalfSprite);
            slicedSprites.Add(rightHalfSprite);

            player_set_skin.GetComponent<SkinNaznachenie>().hairFrontSpriteRenderer.sprite = slicedSprites[0];
            player_set_skin.GetComponent<SkinNaznachenie>().hairBackSpriteRenderer.sprite = slicedSprites[1];

        }

        

    }

    void OnIdSkinChangedJackets(int oldValue, int newValue)
    {
        // Every hook passes the current field value to the shared loader, along with its own type
        // name.
        StartCoroutine(WaitForLocalPlayerAndShowSkin(id_jacket, "jackets"));
        
    }

    void OnIdSkinChangedTrousers(int oldValue, int newValue)
    {
        StartCoroutine(WaitForLocalPlayerAndShowSkin(id_trousers, "trousers"));

    }

    void OnIdSkinChangedHats(int oldValue, int newValue)
    {
        StartCoroutine(WaitForLocalPlayerAndShowSkin(id_hats, "hats"));

    }

    void OnIdSkinChangedEyes(int oldValue, int newValue)
    {
        StartCoroutine(WaitForLocalPlayerAndShowSkin(id_eyes, "eyes"));

    }

    void OnIdSkinChangedHairs(int oldValue, int newValue)
    {
        StartCoroutine(WaitForLocalPlayerAndShowSkin(id_hairs, "hairs"));

    }

    /// <summary>
    /// The coroutine loads on the local player's component, because CmdNeedImage is a Command that
    /// this client can send only from an object it owns. The TargetRpc answer then reaches that
    /// same component's dictionary. this.gameObject is the player whose id changed and is the one
    /// that gets drawn.
    /// </summary>
    IEnumerator WaitForLocalPlayerAndShowSkin(int id, string type)
    {
        // Ждем, пока не будет локальный игрок.
        while (NetworkClient.localPlayer == null)
        {
            yield return null;
        }

        GameObject manikin_player = NetworkClient.localPlayer.gameObject;

        if (manikin_player != null)
        {
            yield return StartCoroutine(manikin_player.GetComponent<SkinHR>().ShowSkin(this.gameObject, id, type));
            Debug.Log(id.ToString() + " " + type);
        }
    }


    /// <summary>
    /// This runs on the server. It sends back null when the file is missing or lies outside
    /// localImagePath, so the waiting client is still released.
    /// </summary>
    [Command]
    public void CmdNeedImage(string id_image, string type)
    {
        string fullFilePath = Path.Combine(localImagePath, type, id_image + ".png");
        byte[] fileData = null;


        if (IsInsideFolder(localImagePath, fullFilePath) && File.Exists(fullFilePath))
        {
            fileData = File.ReadAllBytes(fullFilePath);
        }

        RpcSaveImage(fileData, id_image, type);
    }

    /// <summary>
    /// Both paths are normalised first. The trailing separator stops a base of "c:\Skins" from also
    /// matching "c:\Skins2\x". The comparison is ordinal, so it is case-sensitive.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path)
    {
        string basePath = Path.GetFullPath(baseFolder);
        if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
        {
            basePath += Path.DirectorySeparatorChar;
        }
        return Path.GetFullPath(path).StartsWith(basePath, System.StringComparison.Ordinal);
    }

    /// <summary>
    /// Without a connection argument, this TargetRpc goes to the client that owns this object.
    /// </summary>
    [TargetRpc]
    public void RpcSaveImage(byte[] fileData, string id_image, string type)
    {
        if (fileData != null && fileData.Length > 0)
        {

            string nameImage = id_image + ".png";

            string destinationDirectoryPath = Path.Combine(Application.persistentDataPath, "skins", type);

            if (!Directory.Exists(destinationDirectoryPath))
            {
                Directory.CreateDirectory(destinationDirectoryPath);
            }

            string destinationImagePath = Path.Combine(destinationDirectoryPath, nameImage);

            // A file that is already cached is never overwritten.
            if (!File.Exists(destinationImagePath))
            {
                File.WriteAllBytes(destinationImagePath, fileData);
                
            }
        }

        string key = id_image + "_" + type;


        // The key is flagged whether or not a file was written, so ShowSkin always resumes and
        // checks for the file itself.
        if (skinReceivedDict.ContainsKey(key))
        {
            skinReceivedDict[key] = true;
        }
    }

    /// <summary>
    /// This runs on the server and writes the SyncVar that matches type, which triggers the hooks
    /// on clients. Unknown types are ignored.
    /// </summary>
    [Command]
    public void CmdChangeSkin(int new_skin, string type)
    {
        if (type == "jackets")
        {
            id_jacket = new_skin;
        }
        else if (type == "trousers")
        {
            id_trousers = new_skin;
        }
        else if (type == "hats")
        {
            id_hats = new_skin;
        }
        else if (type == "eyes")
        {
            id_eyes = new_skin;
        }
        else if (type == "hairs")
        {
            id_hairs = new_skin;
        }
    }

}
