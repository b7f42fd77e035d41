/*
 * Runs a server-driven word-translation quiz over Mirror. After each fetch and a 30-second wait,
 * the server asks a web endpoint for a word, its translation and a day marker, builds a masked
 * hint, and broadcasts the question to every client through NewInfoMiniGame. Clients wire two
 * panel buttons in Start: one sends an answer, the other asks for the rating. The server checks
 * the answer case-insensitively against otvet, counts points per nick in playerScores and replies
 * with targeted RPCs. A 25-second timer closes an unanswered word, and a change of day marker pays
 * the leader 100 coins through a second web request and clears the scores.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Mirror;
using System.Collections; 
using TMPro;  // Для TMP_Text
using System.Collections.Generic;
using System.Linq;
using NetManager;
using System;

public class EnglishObject : NetworkBehaviour
{

    /// <summary>
    /// Holds the third '/'-separated field of the quiz response. While empty, the first fetch only
    /// records it, so no payout happens before one full day has been seen.
    /// </summary>
    public string current_time = ""; // Для отслеживания текущего дня

    // Словарь для хранения очков игроков
    private Dictionary<string, int> playerScores = new Dictionary<string, int>();


    /// <summary>
    /// Children are used by index: 1 is the question text, 2 the answer input, 3 the send button, 4
    /// the rating button and 5 the rating window.
    /// </summary>
    public GameObject panel_english;  // Панель с таблицей
    /// <summary>
    /// vopros is the full text shown to players, and otvet is the expected answer. An empty otvet
    /// means no word is open, which both CmdSendOtvet and ResetOtvetAfterDelay rely on.
    /// </summary>
    public string vopros;
    public string otvet;
    


    public void Start()  // Вызывается у клиента ЕГО СПАВНЕ (игрока)
    {
        if (isClient)
        {
            panel_english = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().panel_english;

            panel_english.transform.GetChild(3).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {

                TMP_InputField input = panel_english.transform.GetChild(2).GetComponent<TMP_InputField>();
                string name_obj = input.gameObject.name;
                // Empty input is never sent, and the field is cleared after each send.
                if (!string.IsNullOrEmpty(input.text))
                {
                    // Sends the local player's netId; the server compares it with the sender's
                    // identity, so a client can only answer as itself.
                    CmdSendOtvet(NetworkClient.localPlayer.gameObject.GetComponent<NetworkIdentity>().netId, input.text);
                    input.text = string.Empty;
 
                }

                Debug.Log("Имя объекта: " + name_obj);

            });


            panel_english.transform.GetChild(4).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {


                // The nick is used on the server only to look up the requester's own score.
                CmdRequestTopPlayers(NetworkClient.localPlayer.gameObject.GetComponent<NetworkIdentity>().netId, NetworkClient.localPlayer.gameObject.GetComponent<PlayerNick>().nick);
            });


 
        }

        // Only the server runs the fetch loop; clients get everything through RPCs.
        if (isServer) StartCoroutine(PeriodicGetVopros());
    }


    // C L I E N T -> С Е Р В Е Р

    [Command(requiresAuthority = false)]
    public void CmdMethod(uint targetNetId, NetworkConnectionToClient sender = null)
    {
        Debug.Log("игрок нажал на казино");

        // With requiresAuthority false any client may call this, so the identity match ties the
        // request to the caller before the current question is sent to that caller alone.
        if (NetworkServer.spawned.TryGetValue(targetNetId, out NetworkIdentity identity) && identity == sender.identity)
        {
            Debug.Log("спавн есть");

            if (identity != null && identity.connectionToClient != null)
            {
                NetworkConnection connection = identity.connectionToClient;
                Debug.Log("клиент есть");
                RpcOtvetMiniGame(connection, vopros);
            }
        }
    }


    [Command(requiresAuthority = false)] 
    public void CmdSendOtvet(uint targetNetId, string param_otvet, NetworkConnectionToClient sender = null)  // кнопка нажалась -> отправляю ответ
    {

        if (NetworkServer.spawned.TryGetValue(targetNetId, out NetworkIdentity identity) && identity == sender.identity)
        {
            // Once a word is answered or timed out, otvet is empty, so every later answer falls
            // into the else branch and gets the "already translated" alert.
            if (!string.IsNullOrEmpty(param_otvet) && !string.IsNullOrEmpty(otvet))
            {
                // For example, with otvet "Apple" the answers "apple" and "APPLE" match, but
                // "apple " with a trailing space does not.
                if (string.Equals(param_otvet, otvet, System.StringComparison.OrdinalIgnoreCase))
                {

                    if (identity != null && identity.connectionToClient != null)
                    {

                        string name = identity.gameObject.GetComponent<PlayerNick>().nick;

                        // A first correct answer inserts 0 and the increment makes it 1.
                        if (!playerScores.ContainsKey(name)) 
                            playerScores[name] = 0;

                        playerScores[name]++;


                        // Appending the translation and clearing otvet closes the word, so further
                        // answers and the pending timeout do nothing.
                        vopros = $"{vopros}\n\nПеревод: {otvet} ({name})\n\n Ожидайте следующее слово :)";
                        otvet = "";

                        ShowAlert(identity.connectionToClient, "text:Правильно! +1 балл!" );

                        NewInfoMiniGame(vopros);
                    }

                }
                else
                {
                    ShowAlert(identity.connectionToClient, "text:Неправильно!");

                    // Wrong guesses are shown to everyone with the nick and guessed text. vopros
                    // itself is not changed, so each new attempt replaces the previous attempt
                    // line.
                    NewInfoMiniGame(vopros + "\n\n Попытка " + identity.gameObject.GetComponent<PlayerNick>().nick + " - '" + param_otvet + "'");

                    Debug.Log("Длина ответа: " + param_otvet.Length + " Длина правильного ответа: " + otvet.Length);

                    Debug.Log("Правильный ответ:");

                    foreach (char symbol in otvet)
                    {
                        Debug.Log(symbol);
                    }
                }
            }
            else
            {
                ShowAlert(identity.connectionToClient, "text:Слово уже переведено. Ожидайте следующее слово!");
            }
        }
          
    }



    // С Е Р В Е Р -> К Л И Е Н Т

    [TargetRpc]  // отправление ответа на клиент
    public void RpcOtvetMiniGame(NetworkConnection targetConnection, string otvet)
    {
        panel_english.SetActive(true);
        panel_english.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = otvet;
    }


    [Command(requiresAuthority = false)]
    public void CmdRequestTopPlayers(uint targetNetId, string playerNick, NetworkConnectionToClient sender = null)
    {
        if (NetworkServer.spawned.TryGetValue(targetNetId, out NetworkIdentity identity) && identity != null && identity == sender.identity && identity.connectionToClient != null)
        {
            Debug.Log("Rating request");

            // Получаем топ-5 игроков по очкам
            List<KeyValuePair<string, int>> sortedList = playerScores.OrderByDescending(pair => pair.Value).ToList();
            List<string> topPlayers = new List<string>();

            for (int i = 0; i < Math.Min(sortedList.Count, 5); i++)
            {
                string nickAndScore = $"{sortedList[i].Key} - {sortedList[i].Value}";
                topPlayers.Add(nickAndScore);
            }

            // Получаем ник и очки игрока, который запросил
            int playerIndex = sortedList.FindIndex(pair => pair.Key == playerNick);
            // A nick that has never scored gets 0.
            int playerScore = playerIndex >= 0 ? sortedList[playerIndex].Value : 0;

            if (playerIndex == -1 && playerScores.ContainsKey(playerNick))
            {
                playerScore = playerScores[playerNick];
            }

            // Отправляем топ-5 игроков и очки запросившего игрока
            TargetSendTopPlayers(identity.connectionToClient, topPlayers.ToArray(), playerScore);
        }
    }

    [TargetRpc]
    public void TargetSendTopPlayers(NetworkConnection target, string[] topPlayerInfo, int playerScore)
    {

        // Opens the rating window; the text goes to its child 3.
        panel_english.transform.GetChild(5).gameObject.SetActive(true);
        string message = "";

        // An empty array, meaning no scores since the last reset, shows the "nobody answered
        // today" line instead of a list.
        if (topPlayerInfo.Length > 0)
        {
            message = "TOП-5 ИГРОКОВ:\n";
            for (int i = 0; i < topPlayerInfo.Length; i++)
            {
                message += $"{i + 1}. {topPlayerInfo[i]}\n";
            }
        }
        else
        {
            message = "СЕГОДНЯ ЕЩЕ НИКТО НЕ ОТВЕТИЛ\n";
        }

        message += $"\nВАШ СЧЕТ - {playerScore}";

        panel_english.transform.GetChild(5).GetChild(3).GetComponent<TextMeshProUGUI>().text = message; // добавление в окошко 
    }


    [TargetRpc]
    public void ShowAlert(NetworkConnection targetConnection, string text)
    {
        // A TargetRpc runs on the target client, where the local player's PlayerAlert shows the
        // text.
        NetworkClient.localPlayer.gameObject.GetComponent<PlayerAlert>().ShowAlert(text);
    }



    [Command(requiresAuthority = false)]
    public void CmdInteractivCasino(uint player_netid, int param_stavka, string param_storona)
    {
    }





    // Г Л О Б А Л Ь Н Ы Е * К О Д 


    [ClientRpc]
    public void NewInfoMiniGame(string new_info)
    {
        // Runs on every client and overwrites the question text each time, so the latest server
        // message wins.
        panel_english.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = new_info;
    }



    private IEnumerator PeriodicGetVopros()
    {
        while (true)
        {
            // Waiting for the fetch before the 30-second delay makes the real period 30 seconds
            // plus the request time.
            yield return StartCoroutine(GetVopros());
            yield return new WaitForSeconds(30f); // Ждем 30 секунд
        }
    }



    private IEnumerator GetVopros()
    {
        // Sends a POST with an empty form; only the response body matters.
        string URL = CustomNetworkManager.singleton.domen + "/english.php";
        WWWForm form = new WWWForm();


        UnityWebRequest request = UnityWebRequest.Post(URL, form);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {

            // The response is read as word/translation/day marker, and index 2 is the day marker.
            string[] splitData = request.downloadHandler.text.Split('/');  // Разделяем данные

            if (current_time == "")
            {
                current_time = splitData[2];
            }


            else if (current_time != splitData[2])
            {

                current_time = splitData[2];


                // The first entry is the highest score; on a tie it is the nick that was inserted
                // first.
                List<KeyValuePair<string, int>> sortedPlayers = playerScores.OrderByDescending(pair => pair.Value).ToList();

                if (sortedPlayers.Count > 0)
                {
                    string topPlayer = sortedPlayers[0].Key;
                    int maxScore = sortedPlayers[0].Value;

                    // Найти объект топ-игрока
                    ConnectIgroka player = CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(r => r.nick == topPlayer);

                    if (player != null)
                    {
                        StartCoroutine(CrtPlusMoney(topPlayer, 100, player.player_object));  // Прибавление монеток
                    }
                    else
                    {
                        // An offline winner still gets the reward request, but there is no object
                        // to update locally.
                        StartCoroutine(CrtPlusMoney(topPlayer, 100, null));  // Прибавление монеток
                    }


                    // Очистка результатов
                    playerScores.Clear();
                }
            }



            Debug.Log("виуторина инфа: " + request.downloadHandler.text);

            // otvet is reset on every successful fetch, which reopens answering even if the
            // previous word was solved.
            otvet = splitData[1];

            // Masks each space-separated word. The first letter of each hyphen part and the last
            // letter of the whole word stay lowercase, other letters become '*' and non-letters
            // pass through. For example, "Hello" becomes "h***o" and "ice-cream" becomes
            // "i**-c***m".
            string[] words = otvet.Split(' ');
            string new_otvet = "";

            foreach (string word in words)
            {
                if (new_otvet != "")   // добавляем пробел для предыдущих слов
                {
                    new_otvet += " ";
                }

                string processedWord = "";

                bool flag_word = true;

                for (int i = 0; i < word.Length; i++)
                {
                    char symbol = word[i];

                    if (symbol == '-')
                    {
                        processedWord += "-";
                        flag_word = true;
                    }
                    else if (char.IsLetter(symbol))
                    {
                        if (flag_word)
                        {
                            processedWord += char.ToLower(symbol);
                            flag_word = false;
                        }
                        else
                        {
                            // Это последняя буква в слове?
                            if (i == word.Length - 1)
                            {
                                processedWord += char.ToLower(symbol);
                            }
                            else
                            {
                                processedWord += "*";
                            }
                       }
                    }
                    else
                    {
                        processedWord += symbol;
                    }
                }

                new_otvet += processedWord;
            }

            vopros = "Слово: " + splitData[0] + "\n\n Подсказка: " + new_otvet;

            NewInfoMiniGame(vopros);
            // Each successful fetch starts its own timer. Because the loop waits 30 seconds, this
            // 25-second timer normally fires before the next word arrives.
            StartCoroutine(ResetOtvetAfterDelay(25));


        }

        // Disposal runs on both success and failure.
        request.Dispose();
    }


    private IEnumerator ResetOtvetAfterDelay(float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);

        // Проверяем, что ответ не был угадан и otvet все еще содержит слово
        if (!string.IsNullOrEmpty(otvet))
        {
            vopros = $"{vopros}\n\nПеревод: {otvet} (Время вышло)\n\n Ожидайте следующее слово :)";
            otvet = ""; // Сбрасываем правильный ответ
   

            // Сообщаем игрокам, что время вышло
            NewInfoMiniGame(vopros);
        }
    }



    private IEnumerator CrtPlusMoney(string nick, int reward, GameObject winner)
    {
        string URL = CustomNetworkManager.singleton.domen + "/request.php";
        WWWForm form = new WWWForm();

        // The form carries the reward amount and the winner's nick alongside a fixed "nick" field.
        form.AddField("nick", 1);
        form.AddField("plus_money", reward);
        form.AddField("nickname", nick);

        UnityWebRequest request = UnityWebRequest.Post(URL, form);

        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.Success)
        {
            // A "1" in the first ':'-separated part is treated as success, and the third part as
            // the winner's new balance.
            string[] splitData = request.downloadHandler.text.Split(':');

            if (splitData[0] == "1")
            {
                if (winner != null)
                {
                    // Sets the balance on the server copy and then pushes it and a victory alert
                    // to the winner's clients.
                    winner.GetComponent<Money>().money = int.Parse(splitData[2]);
                    winner.GetComponent<Money>().RpcUpdateMoney(splitData[2]);
                    winner.GetComponent<PlayerAlert>().RpcAlert("text:Вы победили в англовикторине! (+100 <size=200%><sprite name=\"coin\"></SIZE>)");
                }

            }
        }

        request.Dispose();
    }


}
