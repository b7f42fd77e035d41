/*
 * Shows each networked player's skin image on clients, fetching missing images from the server and
 * caching them on disk. When a client spawns a player or its synced skin id changes, the local
 * player's Skin runs ShowSkin, which loads the cached file or sends CmdNeedImage and waits. The
 * server reads the image from its folder and answers with RpcSaveImage to the requesting client.
 * That client writes the file and adds its path to skinReceived, which lets the waiting coroutine
 * resume and set the sprite.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using System.IO;
using UnityEngine;

public class Skin : NetworkBehaviour {

    /// <summary>
    /// Changing it on the server through CmdChangeSkin syncs it to clients and runs OnIdSkinChanged
    /// there.
    /// </summary>
    [SyncVar(hook = nameof(OnIdSkinChanged))]
    public int id_skin = 1;
    /// <summary>
    /// Путь к картинкам на локальном устройстве.
    /// </summary>
    string localImagePath = @"c:\Skins\";

    /// <summary>
    /// Путь для сохранения файлов
    /// </summary>
    string destinationPath = "Assets/Images/";
    public string folder_for_skins_android = "skins";
    public SpriteRenderer skin;
    /// <summary>
    /// Only the local player's instance is used, because ShowSkin and RpcSaveImage both run on it.
    /// </summary>
    public HashSet<string> skinReceived = new HashSet<string>(); // пути скинов, на которые пришел ответ сервера

    void Start()
    {
        // The host counts as a server, so this branch runs only on pure clients, once for every
        // player object that spawns there, the local one included.
        if (!isServer)
        {
            GameObject local_player = Mirror.NetworkClient.localPlayer != null ? Mirror.NetworkClient.localPlayer.gameObject : null;
            // The coroutine comes from the local player's Skin because only that object can send
            // CmdNeedImage; with no local player yet, nothing is shown until the hook fires.
            if (local_player != null)
                StartCoroutine(local_player.GetComponent<Skin>().ShowSkin(this.gameObject, id_skin));
        }
    }

    IEnumerator ShowSkin(GameObject player_set_skin, int id_show_skin)
    {
        string filename = id_show_skin + ".png";
        

        // Путь к папке на устройстве Android
        string androidFolderPath = Path.Combine(Application.persistentDataPath, folder_for_skins_android);
        if (!Directory.Exists(androidFolderPath))
        {
            Directory.CreateDirectory(androidFolderPath);

        }

        // Путь для сохранения файла
        string destinationImagePath = Path.Combine(androidFolderPath, filename);

        // Если файла не существует, сохраняем его
        if (!File.Exists(destinationImagePath))
        {
            // Clears an earlier reply for this path so that the wait below holds until the answer
            // to this request arrives.
            skinReceived.Remove(destinationImagePath);
            CmdNeedImage(id_show_skin.ToString());

            // ждем нужный файл
            yield return new WaitUntil(() => skinReceived.Contains(destinationImagePath));

            // A reply also arrives when the server had no image, so the file has to be checked
            // again.
            if (!File.Exists(destinationImagePath))
                yield break;
           
            // Загружаем данные о изображении из файла
            byte[] imageData = File.ReadAllBytes(destinationImagePath);

            // Создаем новый объект текстуры
            Texture2D texture = new Texture2D(2, 2);

            // Загружаем изображение в текстуру
            bool isLoad = texture.LoadImage(imageData);

            if (!isLoad)
                yield break;

            if (player_set_skin != null)
                player_set_skin.GetComponent<Skin>().skin.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
        }
        else
        {
            byte[] imageData = File.ReadAllBytes(destinationImagePath);
            // The 2x2 size is only a starting size; LoadImage resizes the texture to the loaded
            // image.
            Texture2D texture = new Texture2D(2, 2);
            bool isLoad = texture.LoadImage(imageData);
            if (!isLoad)
                yield break;
            if (player_set_skin != null)
                player_set_skin.GetComponent<Skin>().skin.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
        }
    }

    [Command]
    public void CmdNeedImage(string id_image)
    {
        // Путь к исходному изображению
        string sourceImagePath = Path.Combine(localImagePath, id_image + ".png");

        byte[] imageData = null;
        // A path that resolves outside the folder, such as an id of "../x", fails the check, and
        // null is sent back instead of data.
        if (IsInsideFolder(localImagePath, sourceImagePath) && File.Exists(sourceImagePath))
        {
            // Загружаем данные о изображении из исходного файла
            imageData = File.ReadAllBytes(sourceImagePath);
        }

        // With no connection argument, the TargetRpc goes to the client that owns this object,
        // which is the one that sent the command.
        RpcSaveImage(imageData, id_image);
    }



    [TargetRpc]
    public void RpcSaveImage(byte[] fileData, string id_image)
    {
        string filename = id_image + ".png";
        // Путь к папке на устройстве Android
        string androidFolderPath = Path.Combine(Application.persistentDataPath, folder_for_skins_android);
        // An existing file is kept and never overwritten.
        if (!Directory.Exists(androidFolderPath))
            Directory.CreateDirectory(androidFolderPath);

        // Путь для сохранения файла
        string destinationImagePath = Path.Combine(androidFolderPath, filename);
        // Если файла не существует, сохраняем его
        if (IsInsideFolder(androidFolderPath, destinationImagePath) && !File.Exists(destinationImagePath) && fileData != null)
            File.WriteAllBytes(destinationImagePath, fileData);

        // The path is added even when nothing was written, so a waiting ShowSkin always resumes
        // and then rechecks the file.
        skinReceived.Add(destinationImagePath);
    }

    private static bool IsInsideFolder(string baseFolder, string path)
    {
        string fullBase = Path.GetFullPath(baseFolder);
        // The trailing separator stops sibling folders from matching; for example, a base of
        // /data/skins would otherwise accept /data/skins2/a.png.
        if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            fullBase += Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(fullBase, System.StringComparison.OrdinalIgnoreCase);
    }

    [Command]
    public void CmdChangeSkin(int new_skin) { id_skin = new_skin; }

    /// <summary>
    /// Shows the new skin through the local player's Skin, in the same way that Start does.
    /// </summary>
    private void OnIdSkinChanged(int oldValue, int newValue)
    {
        GameObject local_player = Mirror.NetworkClient.localPlayer != null ? Mirror.NetworkClient.localPlayer.gameObject : null;
        if (local_player != null)
            StartCoroutine(local_player.GetComponent<Skin>().ShowSkin(this.gameObject, id_skin));
    }
}
