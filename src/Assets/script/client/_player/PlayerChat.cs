/*
 * Runs the shared text chat. The local player's send button calls SendMessage, which hands nick
 * and text to CmdSendMessage; the server checks them again and broadcasts RpcReceiveMessage with
 * the sender's avatar string. Each client adds a chat-log entry and a bubble that lasts 7 seconds,
 * and the bubbles are collected on the local player, whose Update pushes overlapping ones apart.
 * UI references are filled in after GameScene loads, and the load flag keeps RPCs from using them
 * earlier.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PlayerChat : NetworkBehaviour
{
    public float spacing = 10f;

    public GameObject message_prefab;
    public TMPro.TMP_InputField inputChat;
    public UnityEngine.UI.Button buttonSendChat;
    public GameObject panelChat;

    public GameObject prefab_message_nad_golovoy;
    public GameObject panelChatNadGolovoy;

    /// <summary>
    /// Filled only on the local player's instance, since every PlayerChat hands its bubbles to
    /// NetworkClient.localPlayer; destroyed entries are pruned in ArrangeChatBubbles.
    /// </summary>
    public List<RectTransform> chatBubbles;
    /// <summary>
    /// RpcReceiveMessage does nothing while this is false, so messages that arrive before the UI
    /// lookup finishes are not shown.
    /// </summary>
    private bool load = false;

    // Звуки от сервера уведомлений
    public AudioSource audioSource;
    public AudioClip newMessageSound;

    void Start()
    {
        // Only non-server instances look up the UI, so on a host load stays false and incoming
        // messages are not displayed there.
        if (!isServer)
        {
            StartCoroutine(WaitForSceneLoadAndFindObject());
        }
    }

    private void Update()
    {
        if (isLocalPlayer)
        {
            ArrangeChatBubbles(); // вроде как, это такой костыль, чтобы подтягивать сообщения под друг друга.
        }
    }

    private System.Collections.IEnumerator WaitForSceneLoadAndFindObject()
    {
        yield return new WaitUntil(() => SceneManager.GetSceneByName("GameScene").isLoaded);

        Scene scene = SceneManager.GetSceneByName("GameScene");
        if (scene.isLoaded)
        {
            GameObject obj = System.Array.Find(scene.GetRootGameObjects(), obj => obj.name == "ManagerNaznacheniya");
            if (obj != null)
            {
                ManagerNaznacheniya managerNaz = obj.GetComponent<ManagerNaznacheniya>();
                inputChat = managerNaz.inputChat;
                buttonSendChat = managerNaz.buttonSendChat;
                panelChat = managerNaz.panelChat;
                load = true;

                // Every PlayerChat on this client gets the UI references, but only the local one
                // attaches the send handler, so one click sends one message.
                if (isLocalPlayer)
                {
                    NaznachitMetod();
                }
            }
        }
    }

    public void NaznachitMetod()
    {
        // Назначем действия от кнопки
        buttonSendChat.onClick.AddListener(SendMessage);
        Debug.Log("назначили");
    }

    public void SendMessage()
    {
        if (isLocalPlayer && !string.IsNullOrEmpty(inputChat.text))
        {
            string message = inputChat.text;

            // Проверка на то, что там есть запрещенные команды <> типо у вас надпись отображается иногда в чате, значит заключена в скобки угловые, а он, че, защита
            if (!(message.Contains("<") || message.Contains(">")))
            {
                string nick = "";

                // When SkinHR.visible is false, the message goes out under the fixed name
                // "АНОНИМ".
                if(GetComponent<SkinHR>().visible == true)
                    nick = GetComponent<PlayerNick>().nick;
                else
                    nick = "АНОНИМ";

                CmdSendMessage(nick, message);
            }

            inputChat.text = "";
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
    }

    /// <summary>
    /// Repeats the client checks on the server and accepts only the anonymous name or the sender's
    /// own nick as the server sees it; anything else is dropped silently.
    /// </summary>
    [Command]
    // Метод для отправки сообщения на сервер
    private void CmdSendMessage(string nick, string message)
    {
        if (string.IsNullOrEmpty(message) || message.Contains("<") || message.Contains(">"))
            return;

        if (nick != "АНОНИМ" && nick != GetComponent<PlayerNick>().nick)
            return;

        // The avatar string is read from the sender's SkinHR on the server, not supplied by the
        // client.
        RpcReceiveMessage(nick, message, GetComponent<SkinHR>().GetStringAvatarSkin()); // Передача сообщения всем клиентам
    }

    [ClientRpc]
    // Метод для получения сообщения от сервера
    private void RpcReceiveMessage(string nick, string message, string string_avatar)
    {
        if (load)
        {
            GameObject obj = Instantiate(message_prefab, panelChat.transform); // Задаем префаб
            obj.GetComponent<TMPro.TextMeshProUGUI>().text = nick + ": " + message; // Назначаем сообщению текст

            if (nick != "АНОНИМ")
            {
                // назначаем кнопку перехода в профиль
                obj.transform.GetChild(3).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {NetworkClient.localPlayer.gameObject.GetComponent<PanelPlayer>().OpenProfile(nick); });

                // Устанавливаем аватарку
                StartCoroutine(GetComponent<SkinHR>().CreateAvatarkaCoroutine(obj.transform.GetChild(2).GetComponent<RawImage>(), "1/" + string_avatar));
            }

            GameObject obj_nad_golovoy = Instantiate(prefab_message_nad_golovoy, panelChatNadGolovoy.transform);
            // Wraps at 30 characters, and the <b></b> tags and the nick count toward that length.
            string formattedMessage = FormatMessage("<b>" + nick + "</b>: " + message, 30);
            obj_nad_golovoy.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().text = formattedMessage;

            // Bubbles whose nick matches the local player's nick are tinted #6860A4.
            if(nick == NetworkClient.localPlayer.gameObject.GetComponent<PlayerNick>().nick)
            {
                Color newColor;
                if (ColorUtility.TryParseHtmlString("#6860A4", out newColor))
                {
                    obj_nad_golovoy.GetComponent<Image>().color = newColor;
                }
            }

            // After 7 seconds the bubble is destroyed, and Unity's null check lets
            // ArrangeChatBubbles drop it from the list.
            Destroy(obj_nad_golovoy, 7);

            // Устанавливаем уникальный объект
            RectTransform rectTransform = obj_nad_golovoy.GetComponent<RectTransform>();
            // Registered on the local player's PlayerChat because only that instance runs
            // ArrangeChatBubbles in Update.
            NetworkClient.localPlayer.gameObject.GetComponent<PlayerChat>().NewRectTransform(rectTransform);

            // Обновляем всю панель чтобы все подняло
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(panelChatNadGolovoy.GetComponent<RectTransform>());
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(panelChat.GetComponent<RectTransform>());

            // Тут сразу на уведомление какое то должно быть
            audioSource.PlayOneShot(newMessageSound);
        }
    }


    // Добавляем пробелы к тексту
    private string FormatMessage(string message, int lineLength)
    {
        // Greedy word wrap: a word starts a new line when the current line plus the word would
        // exceed lineLength, not counting the trailing space. For example, "aaa bbb ccc" at 7
        // gives "aaa bbb" (exactly 7, kept) and then "ccc".
        string[] words = message.Split(' ');
        string formattedMessage = "";
        string currentLine = "";

        foreach (string word in words)
        {
            if ((currentLine + word).Length > lineLength)
            {
                formattedMessage += currentLine.TrimEnd() + "\n";
                currentLine = "";
            }
            currentLine += word + " ";
        }

        formattedMessage += currentLine.TrimEnd();
        return formattedMessage;
    }

    // Добавление уведомления в лист уведомлений
    public void NewRectTransform(RectTransform rectTransform)
    {
        chatBubbles.Add(rectTransform);
    }



    /// <summary>
    /// Sorts bubbles from highest to lowest world y, then checks each bubble against all the
    /// others. On overlap, the bubble is moved to the other bubble's y plus that bubble's height
    /// plus spacing. Because this runs every frame, any overlap left after one pass is handled on
    /// the next frame.
    /// </summary>
    private void ArrangeChatBubbles()
    {
        // Удаляем уничтоженные сообщения из списка
        chatBubbles.RemoveAll(rt => rt == null);

        // Сортируем сообщения по их текущей позиции, чтобы они могли правильно перемещаться
        chatBubbles.Sort((a, b) => b.position.y.CompareTo(a.position.y));

        for (int i = 0; i < chatBubbles.Count; i++)
        {
            RectTransform currentBubble = chatBubbles[i];

            if (currentBubble == null)
                continue;

            Vector3 targetPosition = currentBubble.position;

            for (int j = 0; j < chatBubbles.Count; j++)
            {
                // Исключаем сообщение само с собой
                if (i == j)
                    continue;

                RectTransform otherBubble = chatBubbles[j];

                // Проверяем, не уничтожено ли другое сообщение
                if (otherBubble == null)
                    continue;

                // Проверяем, пересекаются ли текущее сообщение и другое
                if (AreRectTransformsOverlapping(currentBubble, otherBubble))
                {
                    // Если перекрываются, передвигаем текущее сообщение вверх
                    targetPosition.y = otherBubble.position.y + otherBubble.rect.height + spacing;
                    currentBubble.position = targetPosition;
                }
            }
        }
    }

    private bool AreRectTransformsOverlapping(RectTransform rectA, RectTransform rectB)
    {
        Rect rectOfA = RectTransformToWorldRect(rectA);
        Rect rectOfB = RectTransformToWorldRect(rectB);

        return rectOfA.Overlaps(rectOfB);
    }

    private Rect RectTransformToWorldRect(RectTransform rectTransform)
    {
        Vector3[] corners = new Vector3[4];
        rectTransform.GetWorldCorners(corners);

        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 0 and 2
        // span the box; e.g. (10,20) and (110,60) give Rect(10, 20, 100, 40).
        return new Rect(corners[0].x, corners[0].y, corners[2].x - corners[0].x, corners[2].y - corners[0].y);
    }
}
