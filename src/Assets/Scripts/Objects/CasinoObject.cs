/*
 * Runs a two-player coin-flip betting table over Mirror, with server-side seats and a client-side
 * panel and coin animation. A client's click reaches CmdMethod, which checks that the sender owns
 * the given netId and answers with RpcOtvetMiniGame. That call opens the panel and wires its bet
 * button to CmdInteractivCasino, which starts CrtMinusMoney to take a seat and charge the stake
 * through an HTTP request. When the second seat is paid, ServerTimerProkrut picks the result,
 * broadcasts the spin, waits, pays the winner through CrtPlusMoney and clears both seats. The
 * server fields player1, player2, stavka and player1_storona hold the table state that all of
 * these steps read and change.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

public class CasinoObject : NetworkBehaviour
{
    public GameObject panel_mini_game;

    /// <summary>
    /// Seat 1 is held on the server by the player who opened the table and set the stake; a null
    /// value means the seat is free.
    /// </summary>
    public GameObject player1;
    /// <summary>
    /// Seat 2 is held on the server by the player who joined the open table; that player takes
    /// whichever side seat 1 did not choose.
    /// </summary>
    public GameObject player2;

    public int df = 50;

    /// <summary>
    /// This is the table stake, set only by the seat-1 player in CrtMinusMoney; the joining player
    /// is charged this amount, not the amount they typed.
    /// </summary>
    public int stavka;
    /// <summary>
    /// This is the local client's chosen side, changed by ChangeStorona and sent with each bet; it
    /// starts as "blue" to match the highlight that Start sets.
    /// </summary>
    public string storona = "blue";
    /// <summary>
    /// This is seat 1's side, and it is empty while seat 1 is free; the result in
    /// ServerTimerProkrut and the name colours both depend on it.
    /// </summary>
    public string player1_storona = "";

    [Command(requiresAuthority = false)]
    public void CmdMethod(uint targetNetId, NetworkConnectionToClient sender = null)
    {
        Debug.Log("игрок нажал на казино");
        // The request counts only if the netId resolves to the sender's own player object, so a
        // client cannot open the panel on behalf of someone else.
        if (NetworkServer.spawned.TryGetValue(targetNetId, out NetworkIdentity networkIdentity) && networkIdentity == sender.identity)
        {
            Debug.Log("спавн есть");
            if (networkIdentity != null && networkIdentity.connectionToClient != null)
            {
                NetworkConnection connectionToClient = networkIdentity.connectionToClient;
                Debug.Log("клиент есть");

                // An empty table gets an empty reply, which the client reads as "show the stake
                // and side inputs". When both seats are taken, no branch matches and no reply is
                // sent.
                if (player1 == null && player2 == null)
                {
                    RpcOtvetMiniGame(connectionToClient, "");
                }
                else if (player1 != null && player2 == null)
                {
                    string player1name;
                    string player2name;

                    string colorBlue = "<color=blue>";
                    string colorGreen = "<color=green>";
                    string colorEnd = "</color>";

                    // Seat 1's name goes in the colour of the side it picked, and the waiting
                    // placeholder fills the other colour.
                    if (player1_storona == "blue")
                    {
                        player1name = colorBlue + player1.GetComponent<PlayerNick>().nick + colorEnd;
                        player2name = colorGreen + "[ОЖИДАНИЕ]" + colorEnd;
                    }
                    else
                    {
                        player1name = colorBlue + "[ОЖИДАНИЕ]" + colorEnd;
                        player2name = colorGreen + player1.GetComponent<PlayerNick>().nick + colorEnd;
                    }

                    string otvet = player1name + " vs " + player2name + "\n" +
                        "Ставка: " + stavka.ToString() + "  <size=200%><sprite name=\"coin\"></SIZE>\n" +
                        "Приз: " + (stavka * 2).ToString() + "  <size=200%><sprite name=\"coin\"></SIZE>";

                    RpcOtvetMiniGame(connectionToClient, otvet);
                }
                else if (player1 == null && player2 != null)
                {
                    // Seat 2 is moved into seat 1, so the rest of the code can assume that a lone
                    // player always sits in seat 1.
                    player1 = player2;
                    player2 = null;

                    string player1name;
                    string player2name;

                    string colorBlue = "<color=blue>";
                    string colorGreen = "<color=green>";
                    string colorEnd = "</color>";

                    if (player1_storona == "blue")
                    {
                        player1name = colorBlue + player1.GetComponent<PlayerNick>().nick + colorEnd;
                        player2name = colorGreen + "[ОЖИДАНИЕ]" + colorEnd;
                    }
                    else
                    {
                        player1name = colorBlue + "[ОЖИДАНИЕ]" + colorEnd;
                        player2name = colorGreen + player1.GetComponent<PlayerNick>().nick + colorEnd;
                    }

                    string otvet = player1name + " vs " + player2name + "\n" +
                        "Ставка: " + stavka.ToString() + "  <size=200%><sprite name=\"coin\"></SIZE>\n" +
                        "Приз: " + (stavka * 2).ToString() + "  <size=200%><sprite name=\"coin\"></SIZE>";

                    RpcOtvetMiniGame(connectionToClient, otvet);
                }
            }
        }
    }

    [TargetRpc]
    public void RpcOtvetMiniGame(NetworkConnection targetConnection, string otvet)
    {
        Debug.Log("пришел ответ нажатия казино");
        panel_mini_game.SetActive(true);
        // Child 0 is the status text. Child 3 (stake input) and child 6 (side selector) are shown
        // only when the reply is empty, meaning nobody has opened the table yet.
        panel_mini_game.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = otvet;

        if (otvet == "")
        {
            panel_mini_game.transform.GetChild(3).gameObject.SetActive(true);
            panel_mini_game.transform.GetChild(6).gameObject.SetActive(true);
        }
        else
        {
            panel_mini_game.transform.GetChild(3).gameObject.SetActive(false);
            panel_mini_game.transform.GetChild(6).gameObject.SetActive(false);
        }

        // The button is rewired on every reply, and clearing the old listeners first stops one
        // click from sending several commands.
        panel_mini_game.transform.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
        Debug.Log("ставка");
        // The stake is read when the button is clicked. Text that does not parse becomes 0, which
        // the server accepts only when someone already holds seat 1, since a joining player pays
        // the stored stake.
        panel_mini_game.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(()=> CmdInteractivCasino(
                NetworkClient.localPlayer.gameObject.GetComponent<NetworkIdentity>().netId,
                int.TryParse(panel_mini_game.transform.GetChild(3).GetChild(1).GetComponent<TMP_InputField>().text, out int param_stavka) ? param_stavka : 0,
                storona));
    }

    [TargetRpc]
    public void ShowAlert(NetworkConnection targetConnection, string text)
    {
        NetworkClient.localPlayer.gameObject.GetComponent<PlayerAlert>().ShowAlert(text);
    }

    [Command(requiresAuthority = false)]
    public void CmdInteractivCasino(uint player_netid, int param_stavka, string param_storona, NetworkConnectionToClient sender = null)
    {
        // A zero or negative stake is allowed only for joining an occupied table; opening a table
        // needs a positive stake.
        if (param_stavka > 0 || player1 != null)
        {
            // This is the same ownership check as in CmdMethod: the netId must be the sender's own
            // player.
            if (NetworkServer.spawned.TryGetValue(player_netid, out NetworkIdentity playerIdentity) && playerIdentity == sender.identity)
            {
                if (playerIdentity != null)
                {
                    if (player1 == null && player2 == null)
                    {
                        StartCoroutine(CrtMinusMoney(param_stavka, playerIdentity.gameObject, param_storona));
                    }
                    else if (player2 == null && player1 != playerIdentity.gameObject)
                    {
                        StartCoroutine(CrtMinusMoney(param_stavka, playerIdentity.gameObject, param_storona));
                    }
                    else if (player1 == null && player2 != playerIdentity.gameObject)
                    {
                        // This is the same promotion as in CmdMethod, so that the new player lands
                        // in seat 2 behind the remaining player.
                        player1 = player2;
                        player2 = null;
                        StartCoroutine(CrtMinusMoney(param_stavka, playerIdentity.gameObject, param_storona));
                    }
                }
            }
        }
    }

    public Image frontImage;
    public Image backImage;
    public float initialRotationSpeed = 360f; // Начальная скорость вращения в градусах в секунду
    public float rotationStopTime = 3f; // Время замедления вращения в секундах
    public float maxScaleFactor = 1.5f; // Максимальное увеличение во время замедления

    /// <summary>
    /// These are cached in Start; SpinCoin rotates and scales the two coin faces through them.
    /// </summary>
    private RectTransform frontRectTransform;
    private RectTransform backRectTransform;
    /// <summary>
    /// This flag is set during SpinCoin but is not read in the code shown here.
    /// </summary>
    private bool isSpinning = false;
    /// <summary>
    /// This records which face is currently visible. SpinCoin swaps it at each edge-on point and
    /// finally sets it from the result.
    /// </summary>
    private bool showingFront = true;

    public void Start()
    {
        // The panel and coin images come from the scene's ManagerNaznacheniya object, and only
        // clients need them; a server without a client never runs this setup.
        if (isClient)
        {
            panel_mini_game = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().panel_mini_game;
            frontImage = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().frontImage;
            backImage = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().backImage;

            frontRectTransform = frontImage.GetComponent<RectTransform>();
            backRectTransform = backImage.GetComponent<RectTransform>();
            panel_mini_game.transform.GetChild(6).GetChild(1).GetComponent<Button>().onClick.AddListener(() => ChangeStorona("blue"));
            panel_mini_game.transform.GetChild(6).GetChild(2).GetComponent<Button>().onClick.AddListener(() => ChangeStorona("green"));

            // Blue is highlighted at full alpha and green is dimmed to 0.3, matching the default
            // "blue" value of storona.
            panel_mini_game.transform.GetChild(6).GetChild(1).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            panel_mini_game.transform.GetChild(6).GetChild(2).GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
        }
    }

    public void ChangeStorona(string param_storona)
    {
        // Values other than "blue" and "green" are ignored, so neither storona nor the highlight
        // changes.
        if (param_storona == "blue")
        {
            panel_mini_game.transform.GetChild(6).GetChild(1).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            panel_mini_game.transform.GetChild(6).GetChild(2).GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
            storona = param_storona;
        }
        else if (param_storona == "green")
        {
            panel_mini_game.transform.GetChild(6).GetChild(2).GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
            panel_mini_game.transform.GetChild(6).GetChild(1).GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.3f);
            storona = param_storona;
        }
    }

    /// <summary>
    /// This call goes to every client, so everyone watching the table sees the same text. It also
    /// hides the coin left from a previous spin.
    /// </summary>
    [ClientRpc]
    public void NewInfoMiniGame(int count_players, string new_info)
    {
        frontImage.enabled = false;
        backImage.enabled = false;
        // A value of 1 means a game is open or running, so the inputs are hidden; 0 means the
        // table is free again, so they are shown. Any other count leaves the inputs as they are
        // and only replaces the text.
        if (count_players == 1)
        {
            panel_mini_game.transform.GetChild(3).gameObject.SetActive(false);
            panel_mini_game.transform.GetChild(6).gameObject.SetActive(false);
        }
        else if (count_players == 0)
        {
            panel_mini_game.transform.GetChild(3).gameObject.SetActive(true);
            panel_mini_game.transform.GetChild(6).gameObject.SetActive(true);
        }
        panel_mini_game.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = new_info;
    }

    [ClientRpc]
    public void StartRotate(int win)
    {
        StartCoroutine(SpinCoin(win));
    }

    private IEnumerator SpinCoin(int win)
    {
        // The bet button (child 2) stays hidden for the whole animation and comes back at the end.
        panel_mini_game.transform.GetChild(2).gameObject.SetActive(false);//отключаем кнопку spin
        frontImage.enabled = true;
        backImage.enabled = true;
        isSpinning = true;
        float rotationSpeed = initialRotationSpeed;
        float elapsedTime = 0f;
        // The coin grows during the first half and shrinks during the second; with the default 3 s
        // the peak comes at 1.5 s.
        float halfRotationStopTime = rotationStopTime / 2f;

        // The loop runs for rotationStopTime seconds of frame time. rotationSpeed keeps the
        // initialRotationSpeed value throughout, so the spin rate stays constant.
        while (elapsedTime < rotationStopTime)
        {
            float deltaTime = Time.deltaTime;
            float rotationAmount = rotationSpeed * deltaTime;

            // Изменяем размер монетки в течение анимации
            float scaleFactor = 1f;
            if (elapsedTime < halfRotationStopTime)
            {
                // Увеличиваем размер в первой половине анимации
                scaleFactor = Mathf.Lerp(1f, maxScaleFactor, elapsedTime / halfRotationStopTime);
            }
            else
            {
                // Уменьшаем размер во второй половине анимации
                scaleFactor = Mathf.Lerp(maxScaleFactor, 1f, (elapsedTime - halfRotationStopTime) / halfRotationStopTime);
            }

            frontRectTransform.localScale = Vector3.one * scaleFactor;
            backRectTransform.localScale = Vector3.one * scaleFactor;

            if (showingFront)
            {
                frontRectTransform.Rotate(Vector3.up, rotationAmount);
                // When the face turns past 90° it is edge-on and would show its reverse. The other
                // face is shown instead, starting at 270°, which is the mirrored edge-on angle, so
                // the coin keeps turning smoothly. At 360°/s each face is visible for 180°, or 0.5
                // s.
                if (frontRectTransform.localEulerAngles.y >= 90f && frontRectTransform.localEulerAngles.y < 270f)
                {
                    showingFront = false;
                    frontImage.enabled = false;
                    backImage.enabled = true;
                    backRectTransform.localEulerAngles = new Vector3(0f, 270f, 0f);
                }
            }
            else
            {
                backRectTransform.Rotate(Vector3.up, rotationAmount);
                if (backRectTransform.localEulerAngles.y >= 90f && backRectTransform.localEulerAngles.y < 270f)
                {
                    showingFront = true;
                    backImage.enabled = false;
                    frontImage.enabled = true;
                    frontRectTransform.localEulerAngles = new Vector3(0f, 270f, 0f);
                }
            }

            elapsedTime += deltaTime;

            yield return null;
        }

        // Both faces reset flat, and the resting face comes from the server's result: 1 leaves the
        // front face visible and 0 leaves the back face visible.
        frontRectTransform.localEulerAngles = Vector3.zero;
        backRectTransform.localEulerAngles = Vector3.zero;
        showingFront = (win == 1);

        frontImage.enabled = showingFront;
        backImage.enabled = !showingFront;

        frontRectTransform.localScale = Vector3.one;
        backRectTransform.localScale = Vector3.one;

        isSpinning = false;
        panel_mini_game.transform.GetChild(2).gameObject.SetActive(true);//включаем кнопку spin
    }

    private IEnumerator CrtPlusMoney(string nick, int reward, GameObject winner)
    {
        {
            // The winnings are credited by nick on the web backend, so the payout request goes out
            // even if the winner's object is gone.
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
                    // The reply is colon-separated. A first field of "1" means success, and the
                    // third field is the new balance, which is copied into Money and sent to the
                    // client.
                    string[] info = www.downloadHandler.text.Split(':');//delimitatr

                    // If the winner left, winner is null and only the local balance update is
                    // skipped.
                    if (info[0] == "1" && winner != null)
                    {
                        winner.GetComponent<Money>().money = int.Parse(info[2]);
                        winner.GetComponent<Money>().RpcUpdateMoney(info[2]);
                    }
                }
                else
                {
                    Debug.LogError("Выигрыш " + reward.ToString() + " не выплачен игроку " + nick + ": " + www.error);
                }
            }
        }
    }

    private IEnumerator CrtMinusMoney(int stavka_param, GameObject player, string param_storona)
    {
        Debug.Log("переданная ставка" + stavka_param.ToString());
        //если первая монета занята вторую нет, если вторая монета занят и первая, то выходим, если они пусты заправшиваем все подряд
        if (!(player1 != player && player2 != player && (player1 == null || player2 == null)))
        {
            Debug.Log("выходим");
            yield break;
        }
        {
            // The seat is taken before the request is awaited, so a second command arriving during
            // the request already sees the seat as occupied. The failure branches below release it
            // again.
            if (player1 == null)
            {
                // The first player sets the table's stake and side, and these stay fixed until the
                // round ends.
                player1 = player;
                stavka = stavka_param;
                player1_storona = param_storona;
            }
            else if (player1 != null && player2 == null)
            {
                if (player1 != player)
                {
                    player2 = player;
                }
            }

            // The debit uses the stavka field, so both players pay the same stake whatever the
            // joining player typed.
            string url = NetManager.CustomNetworkManager.singleton.domen + "/request.php";

            WWWForm form = new WWWForm();
            form.AddField("nick", 1);
            form.AddField("minus_money", stavka);
            form.AddField("nickname", player.GetComponent<PlayerNick>().nick);

            using (UnityWebRequest www = UnityWebRequest.Post(url, form))
            {
                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.Success)
                {
                    string[] info = www.downloadHandler.text.Split(':');//delimitatr
                    // On success the balance is refreshed from the third reply field, and the seat
                    // state then decides what happens next.
                    if (info[0] == "1")
                    {
                        player.GetComponent<Money>().money = int.Parse(info[2]);
                        player.GetComponent<Money>().RpcUpdateMoney(info[2]);
                        // The first player has paid, so every client is told that a game is
                        // waiting, along with the stake and the prize of twice the stake.
                        if (player1 == player && player2 == null)
                        {
                            string player1name;
                            string player2name;

                            string colorBlue = "<color=blue>";
                            string colorGreen = "<color=green>";
                            string colorEnd = "</color>";

                            if (player1_storona == "blue")
                            {
                                player1name = colorBlue + player1.GetComponent<PlayerNick>().nick + colorEnd;
                                player2name = colorGreen + "[ОЖИДАНИЕ]" + colorEnd;
                            }
                            else
                            {
                                player1name = colorBlue + "[ОЖИДАНИЕ]" + colorEnd;
                                player2name = colorGreen + player1.GetComponent<PlayerNick>().nick + colorEnd;
                            }

                            string otvet = player1name + " vs " + player2name + "\n" +
                                            "Ставка: " + stavka.ToString() + "  <size=200%><sprite name=\"coin\"></SIZE>\n" +
                                            "Приз: " + (stavka * 2).ToString() + "  <size=200%><sprite name=\"coin\"></SIZE>";

                            NewInfoMiniGame(1, otvet);
                        }
                        else if (player1 != null && player2 == player)//здесь уже начало работы
                        {
                            // The second player has paid, so the round starts.
                            StartCoroutine(ServerTimerProkrut());
                        }
                    }
                    else
                    {
                        Debug.Log("запрос не выполнился + " + www.downloadHandler.text);
                        // A rejected debit gives the seat back, and its side is cleared with it,
                        // so the table is free for someone else. If the first player is released,
                        // any stored stake is overwritten by the next opener.
                        if (player1 == player)
                        {
                            player1 = null;
                            player1_storona = "";
                        }
                        if (player2 == player)
                        {
                            player2 = null;
                        }
                    }
                }
                else
                {
                    Debug.Log("запрос не выполнился + " + www.error);
                    // A failed request releases the seat exactly as a rejected debit does.
                    if (player1 == player)
                    {
                        player1 = null;
                        player1_storona = "";
                    }
                    if (player2 == player)
                    {
                        player2 = null;
                    }
                }
            }
        }
    }

    IEnumerator ServerTimerProkrut()
    {
        // The result is 0 or 1, since the upper bound of Random.Range for int is exclusive;
        // ServerTimerProkrut reads 0 as a blue win and 1 as a green win.
        int randomNumber = Random.Range(0, 2);
        string nick_player1 = player1.GetComponent<PlayerNick>().nick;   // игрок может выйти во время вращения
        string nick_player2 = player2.GetComponent<PlayerNick>().nick;

        {
            string player1name;
            string player2name;

            string colorBlue = "<color=blue>";
            string colorGreen = "<color=green>";
            string colorEnd = "</color>";

            // Both nicks are placed by colour. If seat 1 chose green, seat 2's nick is shown in
            // blue and seat 1's nick in green.
            if (player1_storona == "blue")
            {
                player1name = colorBlue + player1.GetComponent<PlayerNick>().nick + colorEnd;
                player2name = colorGreen + ((player2 != null) ? player2.GetComponent<PlayerNick>().nick : "[ОЖИДАНИЕ]") + colorEnd;
            }
            else
            {
                player1name = colorBlue + ((player2 != null) ? player2.GetComponent<PlayerNick>().nick : "[ОЖИДАНИЕ]") + colorEnd;
                player2name = colorGreen + player1.GetComponent<PlayerNick>().nick + colorEnd;
            }

            // The stake line is left out here and only the prize is shown, because both players
            // have already paid.
            string otvet = player1name + " vs " + player2name + "\n" +
                "Приз: " + (stavka * 2).ToString() + "  <size=200%><sprite name=\"coin\"></SIZE>";

            NewInfoMiniGame(1, otvet);
            // Every client animates the same predetermined result; the coin does not decide
            // anything.
            StartRotate(randomNumber);
        }
        // This wait matches the default rotationStopTime, so the payout and alerts arrive as the
        // clients' animation finishes, as long as that value is unchanged.
        yield return new WaitForSeconds(3f);
        Debug.Log("это был второй игрок, подводим итоги");
        // Seat 1 wins when the result matches its side, as with 0 and "blue" or 1 and "green"; in
        // every other case seat 2 wins. The prize is twice the stake, so with a stake of 50 the
        // winner is credited 100.
        if ((randomNumber == 0 && player1_storona == "blue") || (randomNumber == 1 && player1_storona == "green"))
        {
            StartCoroutine(CrtPlusMoney(nick_player1, stavka * 2, player1));
            // Alerts go only to players whose objects still exist and are still spawned; a player
            // who left still gets paid by nick.
            if (player1 != null && NetworkServer.spawned.TryGetValue(player1.GetComponent<NetworkIdentity>().netId, out NetworkIdentity player1Identity) && player1Identity != null)
            {
                ShowAlert(player1Identity.connectionToClient, "text:Вы победили за игровым столом! (+" + stavka.ToString() + "  <size=200%><sprite name=\"coin\"></SIZE>");
            }
            if (player2 != null && NetworkServer.spawned.TryGetValue(player2.GetComponent<NetworkIdentity>().netId, out NetworkIdentity player2Identity) && player2Identity != null)
            {
                ShowAlert(player2Identity.connectionToClient, "text:Вы проиграли за игровым столом!");
            }
        }
        else
        {
            StartCoroutine(CrtPlusMoney(nick_player2, stavka * 2, player2));
            if (player2 != null && NetworkServer.spawned.TryGetValue(player2.GetComponent<NetworkIdentity>().netId, out NetworkIdentity player2Identity) && player2Identity != null)
            {
                ShowAlert(player2Identity.connectionToClient, "text:Вы победили за игровым столом! (+" + stavka.ToString() + "  <size=200%><sprite name=\"coin\"></SIZE>");
            }
            if (player1 != null && NetworkServer.spawned.TryGetValue(player1.GetComponent<NetworkIdentity>().netId, out NetworkIdentity player1Identity) && player1Identity != null)
            {
                ShowAlert(player1Identity.connectionToClient, "text:Вы проиграли за игровым столом!");
            }
        }
        // Both seats are cleared and every client's panel is reset to the empty-table state.
        // player1_storona is left as it is until the next opener sets it.
        player1 = null;
        player2 = null;
        NewInfoMiniGame(0, "");
    }
}
