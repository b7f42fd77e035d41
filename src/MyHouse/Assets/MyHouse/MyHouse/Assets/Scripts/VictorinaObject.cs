/*
 * Runs a networked quiz in which the server polls a web endpoint every 30 s for a question, an
 * answer and a round key. It broadcasts the question with a masked hint and closes it after 25 s
 * if no one answers correctly. On clients, two panel buttons send answers and leaderboard requests
 * as commands. The server accepts a command only when the claimed netId belongs to the sending
 * connection, counts correct answers per nick in playerScores, and replies through targeted or
 * broadcast RPCs. When the round key changes, the top scorer is rewarded through a second web
 * request and the scores reset. The commands and coroutines share vopros and otvet, and an empty
 * otvet means the current question is closed.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public class VictorinaObject : NetworkBehaviour
{
    /// <summary>
    /// Round key taken from the third field of the quiz response; it is empty until the first
    /// successful poll, so that poll only records it and awards nothing.
    /// </summary>
    public string current_time = "";
    public GameObject panel_viktorina;
    public string vopros;
    public string otvet;
    /// <summary>
    /// Correct-answer counts keyed by player nick rather than by connection, so a player who
    /// reconnects keeps their score until the round key changes and the scores are cleared.
    /// </summary>
    private Dictionary<string, int> playerScores = new Dictionary<string, int>();
    public void Start()
    {
        if (isClient)
        {
            // Panel children are found by index: 1 is the question text, 2 the answer input, 3 the
            // send button, 4 the leaderboard button and 5 the leaderboard panel, so reordering the
            // hierarchy breaks these lookups.
            panel_viktorina = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().panel_viktorina;
            panel_viktorina.transform.GetChild(3).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                var input_field = panel_viktorina.transform.GetChild(2).GetComponent<TMP_InputField>();
                string inputFieldName = input_field.gameObject.name;
                if(string.IsNullOrEmpty(input_field.text) == false)
                { 
                    // The local player's own netId is sent so the server can compare it with the
                    // sending connection's identity; the field is cleared only after a non-empty
                    // send.
                    CmdSendOtvet(NetworkClient.localPlayer.gameObject.GetComponent<NetworkIdentity>().netId, input_field.text);
                    input_field.text = string.Empty;
                }
                Debug.Log("Имя объекта: " + inputFieldName);
            });
            panel_viktorina.transform.GetChild(4).GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                // The nick sent is the client's own PlayerNick, which the server uses to look up
                // the requester's score.
                CmdRequestTopPlayers(NetworkClient.localPlayer.gameObject.GetComponent<NetworkIdentity>().netId, NetworkClient.localPlayer.gameObject.GetComponent<PlayerNick>().nick);
            });
        }

        if (isServer)
        {
            // Only the server polls for questions; clients get them through the RPCs below.
            StartCoroutine(PeriodicGetVopros());
        }
    }
    /// <summary>
    /// Sends the current question text to the requesting client only and opens its panel; the
    /// target == sender.identity check rejects a netId that belongs to another player.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdMethod(uint targetNetId, NetworkConnectionToClient sender = null)
    {
        Debug.Log("игрок нажал на казино");
        // Проверяем, содержит ли словарь spawned объект с указанным targetNetId
        if (NetworkServer.spawned.TryGetValue(targetNetId, out NetworkIdentity target) && target == sender.identity)
        {
            Debug.Log("спавн есть");
            // Проверяем мы получили объект NetworkIdentity
            if (target != null && target.connectionToClient != null)
            {
                NetworkConnection connectionToClient = target.connectionToClient;
                Debug.Log("клиент есть");
                RpcOtvetMiniGame(connectionToClient, vopros);
            }
        }
    }
    /// <summary>
    /// A case-insensitive match closes the question, adds a point to the sender's nick and
    /// broadcasts the solved text; a wrong answer broadcasts the attempt, and any answer to a
    /// closed question gets an alert instead.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdSendOtvet(uint targetNetId, string param_otvet, NetworkConnectionToClient sender = null)
    {
        // Проверяем, содержит ли словарь spawned объект с указанным targetNetId
        if (NetworkServer.spawned.TryGetValue(targetNetId, out NetworkIdentity target) && target == sender.identity)
        {
            // An empty otvet marks a question closed by a correct answer or by the 25 s timeout,
            // so late answers land in the else alert; an empty param_otvet lands there too.
            if (!string.IsNullOrEmpty(param_otvet) && !string.IsNullOrEmpty(otvet))
            {
                // The comparison is ordinal and ignores case, so for example "paris" matches
                // "Paris", with no culture-specific folding.
                if (string.Equals(param_otvet, otvet, System.StringComparison.OrdinalIgnoreCase))
                {
                    Debug.Log("спавн есть");
                    // Проверяем мы получили объект NetworkIdentity
                    if (target != null && target.connectionToClient != null)
                    {
                        NetworkConnection connectionToClient = target.connectionToClient;

                        // Получаем или создаем запись для игрока в словаре
                        string playerKey = target.gameObject.GetComponent<PlayerNick>().nick;
                        // The first correct answer of the round creates the entry at 0, so the
                        // increment below gives 1.
                        if (!playerScores.ContainsKey(playerKey))
                        {
                            playerScores[playerKey] = 0;
                        }

                        // Увеличиваем счет игрока
                        playerScores[playerKey]++;

                        // Appending the answer and the solver's nick to vopros means later
                        // CmdMethod calls show the question in its solved state.
                        vopros = vopros + "\n\nОтвет: " + otvet + " (" + target.gameObject.GetComponent<PlayerNick>().nick + ")\n\n Ожидайте следующий вопрос :)";
                        // Clearing otvet closes the question, so a second correct answer arriving
                        // later gets the "already answered" alert and ResetOtvetAfterDelay skips
                        // its timeout message.
                        otvet = "";
                        ShowAlert(target.connectionToClient, "text:Правильно! +1 балл!");
                        NewInfoMiniGame(vopros);
                    }
                }
                else
                {
                    ShowAlert(target.connectionToClient, "text:Неправильно!");
                    // The attempt is added only to the broadcast text, not to vopros, so each
                    // wrong attempt replaces the previous one on screen.
                    NewInfoMiniGame(vopros + "\n\n Попытка " + target.gameObject.GetComponent<PlayerNick>().nick + " - '" + param_otvet+"'");
                }
            }
            else
            {
                ShowAlert(target.connectionToClient, "text:На вопрос уже ответили. Ожидайте следующий вопрос!");
            }
            
        }
    }
    /// <summary>
    /// Runs only on the client of targetConnection; the parameter named otvet carries the question
    /// text.
    /// </summary>
    [TargetRpc]
    public void RpcOtvetMiniGame(NetworkConnection targetConnection, string otvet)
    {
        panel_viktorina.SetActive(true);
        panel_viktorina.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = otvet;
    }
    /// <summary>
    /// Replies to the requester with at most five "nick - score" lines in descending score order,
    /// plus the requester's own score.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdRequestTopPlayers(uint targetNetId, string playerNick, NetworkConnectionToClient sender = null)
    {
        // Проверяем, содержит ли словарь spawned объект с указанным targetNetId
        if (NetworkServer.spawned.TryGetValue(targetNetId, out NetworkIdentity requestingPlayer) && requestingPlayer == sender.identity)
        {
            // Проверяем мы получили объект NetworkIdentity
            if (requestingPlayer != null && requestingPlayer.connectionToClient != null)
            {
                Debug.Log("Rating request");
                // OrderByDescending is a stable sort, so tied scores keep the dictionary's
                // enumeration order.
                List<KeyValuePair<string, int>> topPlayers = playerScores.OrderByDescending(pair => pair.Value).ToList();

                // Создайте массив строк для топ-игроков
                List<string> topPlayerInfo = new List<string>();

                // For example, 3 scored players give 3 lines and 8 give the first 5.
                for (int i = 0; i < Mathf.Min(topPlayers.Count, 5); i++)
                {
                    // Выбираем счет для текущего игрока из словаря
                    string score = string.Format("{0} - {1}", topPlayers[i].Key, topPlayers[i].Value);
                    topPlayerInfo.Add(score);
                }

                // Найдите индекс найденного игрока в отсортированном списке
                int playerIndex = topPlayers.FindIndex(pair => pair.Key == playerNick);

                // Если игрок найден в списке, используйте его счет из отсортированного списка
                int playerScore = (playerIndex >= 0) ? topPlayers[playerIndex].Value : 0;

                // Если игрок не найден в списке, вы можете использовать его счет из словаря playerScores
                if (playerIndex == -1 && playerScores.ContainsKey(playerNick))
                {
                    playerScore = playerScores[playerNick];
                }

                // Вызовите метод TargetSendTopPlayers для запрашивающего клиента
                TargetSendTopPlayers(requestingPlayer.connectionToClient, topPlayerInfo.ToArray(), playerScore);
            }
        }
    }

    /// <summary>
    /// Numbers the entries from 1, shows a placeholder when no one has scored yet, and in every
    /// case appends the requester's score.
    /// </summary>
    [TargetRpc]
    public void TargetSendTopPlayers(NetworkConnection target, string[] topPlayerInfo, int playerScore)
    {
        // Включите OБъект с данными топ-игроков на клиенте
        panel_viktorina.transform.GetChild(5).gameObject.SetActive(true);

        // Создайте строку данных для вывода в TextMeshPro
        string text = "";

        if (topPlayerInfo.Length > 0)
        {
            text = "TOП-5 ИГРОКОВ:\n";
            for (int i = 0; i < topPlayerInfo.Length; i++)
            {
                text += string.Format("{0}. {1}\n", (i + 1), topPlayerInfo[i]);
            }
        }
        else
        {
            text = "СЕГОДНЯ ЕЩЕ НИКТО НЕ ОТВЕТИЛ\n";
        }

        // Добавьте информацию о счете текущего игрока
        text += string.Format("\nВАШ СЧЕТ - {0}", playerScore);

        panel_viktorina.transform.GetChild(5).GetChild(3).GetComponent<TextMeshProUGUI>().text = text;
    }

    /// <summary>
    /// Targets one connection, and that client shows the alert on its own local player object.
    /// </summary>
    [TargetRpc]
    public void ShowAlert(NetworkConnection targetConnection, string text)
    {
        NetworkClient.localPlayer.gameObject.GetComponent<PlayerAlert>().ShowAlert(text);
    }
    [Command(requiresAuthority = false)]
    public void CmdInteractivCasino(uint player_netid, int param_stavka, string param_storona)
    {
    }
    /// <summary>
    /// Broadcast to every client, replacing the question text on each panel.
    /// </summary>
    [ClientRpc]
    public void NewInfoMiniGame(string new_info)
    {
        panel_viktorina.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = new_info;
    }

    /// <summary>
    /// Each poll waits for GetVopros to finish before the 30 s pause, so polls never overlap; the
    /// loop runs for as long as this object's coroutines run.
    /// </summary>
    private IEnumerator PeriodicGetVopros()
    {
        while (true)
        {
            yield return StartCoroutine(GetVopros());
            yield return new WaitForSeconds(30.0f); // Интервал в секундах
        }
    }

    private IEnumerator GetVopros()
    {
        string url = NetManager.CustomNetworkManager.singleton.domen + "/victorina2.php";

        WWWForm form = new WWWForm();

        using (UnityWebRequest request = UnityWebRequest.Post(url, form))
        {
            yield return request.SendWebRequest();
            if (request.result == UnityWebRequest.Result.Success)
            {
                // Expects slash-separated fields in the order question, answer, round key.
                string[] dataArray = request.downloadHandler.text.Split('/');
                // Записываем текущее время и вопрос
                
                if(current_time == "")
                {
                    current_time = dataArray[2];
                }
                else if(current_time != dataArray[2])
                {
                    // A changed round key ends the round: the highest scorer is sent 100 coins
                    // through CrtPlusMoney and all scores are cleared, and if no one scored
                    // nothing is awarded.
                    current_time = dataArray[2];
                    List<KeyValuePair<string, int>> topPlayers = playerScores.OrderByDescending(pair => pair.Value).ToList();
                    if (topPlayers.Count > 0)
                    {
                        // Выбираем первого игрока (с наибольшим счетом)
                        string topPlayer = topPlayers[0].Key;
                        int topScore = topPlayers[0].Value;
                        // The winner's player object is looked up by nick among the current
                        // connections; an offline winner still gets the web request, with a null
                        // object.
                        NetManager.ConnectIgroka player = NetManager.CustomNetworkManager.singleton.spisok_connectov.FirstOrDefault(r => r.nick == topPlayer);

                        if(player != null)
                        {
                            StartCoroutine(CrtPlusMoney(topPlayer, 100, player.player_object));
                        }
                        else
                        {
                            StartCoroutine(CrtPlusMoney(topPlayer, 100, null));
                        }
                        
                        playerScores.Clear();
                    }
                }
                
                //скрыть часть ответа
                otvet = dataArray[1].Trim();
                string maskedString;

                // Answers of up to 2 characters are fully starred, and longer ones keep their
                // first and last characters, for example "Paris" becomes "P***s".
                if (otvet.Length <= 2)
                {
                    maskedString = new string('*', otvet.Length);
                }
                else
                {
                    string firstChar = otvet[0].ToString();
                    string asteriskPart = new string('*', otvet.Length - 2);
                    string lastChar = otvet[otvet.Length - 1].ToString();
                    maskedString = firstChar + asteriskPart + lastChar;
                }
                

                vopros = "Вопрос: " + dataArray[0] + "\n\n Подсказка: " + maskedString;
                NewInfoMiniGame(vopros);
                // The 25 s timer is shorter than the 30 s poll pause, so it normally fires before
                // the next question replaces otvet.
                StartCoroutine(ResetOtvetAfterDelay(25.0f));
            }
        }
    }

    /// <summary>
    /// Closes an unanswered question by appending the answer with a time-out note and broadcasting
    /// it; if a correct answer already emptied otvet, it does nothing.
    /// </summary>
    private IEnumerator ResetOtvetAfterDelay(float delaySeconds)
    {
        yield return new WaitForSeconds(delaySeconds);

        // Проверяем, не был ли обнулен otvet раньше
        if (!string.IsNullOrEmpty(otvet))
        {
            // Возвращаем otvet в пустую строку
            vopros = vopros + "\n\nОтвет: "+ otvet + " (Время вышло)\n\n Ожидайте следующий вопрос :)";
            otvet = "";
            NewInfoMiniGame(vopros);
        }
    }
    /// <summary>
    /// Posts the reward for nick to the server script; a reply whose first ':'-separated field is
    /// "1" carries the new balance in its third field.
    /// </summary>
    IEnumerator CrtPlusMoney(string nick, int reward, GameObject winner)
    {
        string url = NetManager.CustomNetworkManager.singleton.domen + "/request.php";
        WWWForm form = new WWWForm();
        form.AddField("nick", 1);
        form.AddField("plus_money", reward);
        form.AddField("nickname", nick);
        using (UnityWebRequest www = UnityWebRequest.Post(url, form))
        {
            yield return www.SendWebRequest();
            if (www.result == UnityWebRequest.Result.Success)
            {
                string[] info = www.downloadHandler.text.Split(':');
                // When winner is null (the top scorer was offline), only the web-side reward
                // applies and no client is updated.
                if (info[0] == "1" && winner != null)
                {
                    //win;money
                    winner.GetComponent<Money>().money = int.Parse(info[2]);
                    winner.GetComponent<Money>().RpcUpdateMoney(info[2]);
                    winner.GetComponent<PlayerAlert>().RpcAlert("text:Вы победили в викторине! (+100 <size=200%><sprite name=\"coin\"></SIZE>)");

                }
            }
            www.Dispose();
        }
    }
}
