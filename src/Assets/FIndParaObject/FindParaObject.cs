/*
 * Runs a two-player networked memory game on Mirror. The server holds a shuffled deck of twenty
 * cards, two player seats, the scores and the synced nickname of whoever moves next. Each client
 * rebuilds its grid of buttons from a text snapshot of the deck. A client joins through the panel
 * button wired in Start, which reaches CmdInteractive; when a second, different player arrives,
 * the server deals a new deck and broadcasts it. Card clicks pass from OnCardClicked to
 * CmdCardClicked, and the server opens up to two cards, marks a pair found or hides a miss a
 * second later, then passes the turn; after ten pairs it shows the result and clears the seats.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class FindParaObject : NetworkBehaviour
{
    /// <summary>
    /// Root of the game UI. On clients, Start replaces it with the panel taken from the
    /// ManagerNaznacheniya object. Its children are reached by index: 2 holds the card buttons, 3
    /// the headline text, 4 the join button, 5 the turn text, 6 and 7 the avatar frames, and 8 and
    /// 9 the scores.
    /// </summary>
    [SerializeField] public GameObject panel_find_para_game;
    
    /// <summary>
    /// Deck in deck order. A card's position equals its index field, which is the only card
    /// identifier sent over the network. Server copies carry no button; clients rebuild theirs with
    /// buttons.
    /// </summary>
    private List<Card> cards = new List<Card>();
    private int totalPlayers = 2;
    /// <summary>
    /// Server-side picks for the current turn: the first card opened, then the second.
    /// ResetOtkritieCards clears both together.
    /// </summary>
    private Card firstRevealed;
    private Card secondRevealed;
    /// <summary>
    /// Pairs found in the current deck. The game ends when it reaches half the deck size.
    /// </summary>
    private int matchCount;
    public GameObject cardButtonPrefab; 
    
    [SerializeField] 
    public GameObject player1;
    [SerializeField] 
    public GameObject player2;
    /// <summary>
    /// Scores live only on the server and reach clients as RPC arguments.
    /// </summary>
    public int score_player_1 = 0;
    public int score_player_2 = 0;

    /// <summary>
    /// Turn checks on both sides compare this nickname, not player objects. Every change runs
    /// OnChangeKtoHodit on clients.
    /// </summary>
    [SyncVar(hook = nameof(OnChangeKtoHodit))] public string kto_hodit_nick;
    
    void Start()
    {
        // The server deals a deck at once. Clients get no cards until a deck RPC arrives.
        if (isServer)
        {
            InitializeCardsOnServer();
        }
        if (isClient)
        {
            panel_find_para_game = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().panel_find_para_game;
            // The join button sends the local player's netId, which the server checks against the
            // sending connection.
            panel_find_para_game.transform.GetChild(4).GetComponent<Button>().onClick.AddListener(() =>
            {
                CmdInteractive(NetworkClient.localPlayer.gameObject.GetComponent<NetworkIdentity>().netId);
            });
        }
    }
    
    [Server]
    private void InitializeCardsOnServer()
    {
        // Builds 20 cards holding values 1 to 10 twice each, in the order left after Shuffle, with
        // indices 0 to 19. Server cards get a null button because the server keeps only values and
        // flags.
        matchCount = 0;
        List<int> allCards = new List<int> { 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10};
        allCards.Shuffle();

        cards.Clear();

        for (int id = 0; id < allCards.Count; id++)
        {
            Card newCard = new Card(allCards[id], null, this, id);
            cards.Add(newCard);
        }
    }
    
    /// <summary>
    /// Sends the lobby or match view only to the calling connection, without changing any seat.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdMethod(uint targetNetId, NetworkConnectionToClient sender = null)
    {
        Debug.Log("sdfgsdfg + " + cards.Count);
        // The request is handled only when the netId names the sender's own player object.
        if (NetworkServer.spawned.TryGetValue(targetNetId, out NetworkIdentity targetIdentity) && targetIdentity != null && targetIdentity == sender.identity)
        {
            if (targetIdentity.connectionToClient != null)
            {
                NetworkConnectionToClient conn = targetIdentity.connectionToClient;


                if (player1 == null && player2 == null)
                {
                    RpcTargetUpdateText(conn, 0, "Список оджидания пуст", "", "", 0, 0);
                    return;
                }
                else if (player1 != null && player2 == null)
                {
                    RpcTargetUpdateText(conn, 0, player1.GetComponent<PlayerNick>().nick + " ожидает соперника","", "", 0, 0);
                    return;
                }
                else if (player2 != null && player1 == null)
                {
                    // A lone player in seat 2 moves to seat 1, so a waiting player always sits in
                    // seat 1.
                    player1 = player2;
                    player2 = null;
                    RpcTargetUpdateText(conn, 0, player1.GetComponent<PlayerNick>().nick + " ожидает соперника","", "", 0, 0);
                    return;
                }
                else if(player1 != null && player2 != null)
                {
                    string avatarka_player1 = player1.GetComponent<SkinHR>().GetStringAvatarSkin();
                    string avatarka_player2 = player2.GetComponent<SkinHR>().GetStringAvatarSkin();
                    
                    RpcTargetUpdateText(conn, 1, player1.GetComponent<PlayerNick>().nick + " vs " + player2.GetComponent<PlayerNick>().nick, 
                        avatarka_player1, 
                        avatarka_player2,
                        score_player_1, 
                        score_player_2
                        );
                    
                    // The snapshot lets this caller rebuild the grid with the pairs already found
                    // shown.
                    RpcInitializeCards(conn, GetStringCardState());
                }
            }
        }
    }   
   
    [TargetRpc]
    public void RpcTargetUpdateText(NetworkConnection targetConnection, int state, string text, string avatarka_player1, string avatarka_player2, int param_score_player1, int param_score_player2) {
        panel_find_para_game.SetActive(true);
        if (state == 0)
        {
            panel_find_para_game.transform.GetChild(2).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(4).gameObject.SetActive(true);
            panel_find_para_game.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = text;
            panel_find_para_game.transform.GetChild(5).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(6).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(7).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(8).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(9).gameObject.SetActive(false);
            // Clearing the flag makes the next state-1 call load avatars again, for example for a
            // new pair of players.
            est_avatarki = false;
        }
        else if (state == 1)
        {
            panel_find_para_game.transform.GetChild(2).gameObject.SetActive(true);
            panel_find_para_game.transform.GetChild(4).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = text;
            
            panel_find_para_game.transform.GetChild(5).gameObject.SetActive(true);
            // Compares the synced turn nickname with the local player's nick. A match shows the
            // your-turn label; otherwise it shows the other player's name.
            string hodit_nick = kto_hodit_nick == NetworkClient.localPlayer.gameObject.GetComponent<PlayerNick>().nick
                ? "ВАШ ХОД"
                : "Ход игрока " + kto_hodit_nick;
            panel_find_para_game.transform.GetChild(5).GetComponent<TextMeshProUGUI>().text = hodit_nick;
            
            
            panel_find_para_game.transform.GetChild(8).gameObject.SetActive(true);
            panel_find_para_game.transform.GetChild(9).gameObject.SetActive(true);
            
            panel_find_para_game.transform.GetChild(8).GetComponent<TextMeshProUGUI>().text = param_score_player1.ToString();
            panel_find_para_game.transform.GetChild(9).GetComponent<TextMeshProUGUI>().text = param_score_player2.ToString();

            // Avatar coroutines start only on the first state-1 call after a state-0 call, so
            // score updates during a game do not reload the images. Each path gets the "1/"
            // prefix.
            if (!est_avatarki)
            {
                panel_find_para_game.transform.GetChild(6).gameObject.SetActive(true);
                StartCoroutine(NetworkClient.localPlayer.gameObject.GetComponent<SkinHR>().CreateAvatarkaCoroutine(panel_find_para_game.transform.GetChild(6).GetChild(0).GetComponent<RawImage>(), "1/" + avatarka_player1));
                panel_find_para_game.transform.GetChild(7).gameObject.SetActive(true);
                StartCoroutine(NetworkClient.localPlayer.gameObject.GetComponent<SkinHR>().CreateAvatarkaCoroutine(panel_find_para_game.transform.GetChild(7).GetChild(0).GetComponent<RawImage>(), "1/" + avatarka_player2));

                est_avatarki = true;
            }

        }
    }
    
    [ClientRpc]
    public void RpcVsemUpdateText(int state, string text, string avatarka_player1, string avatarka_player2, int param_score_player1, int param_score_player2) {
        if (state == 0)
        {
            panel_find_para_game.transform.GetChild(2).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(4).gameObject.SetActive(true);
            panel_find_para_game.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = text;
            panel_find_para_game.transform.GetChild(5).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(6).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(7).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(8).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(9).gameObject.SetActive(false);
            est_avatarki = false;
        }
        else if (state == 1)
        {
            panel_find_para_game.transform.GetChild(2).gameObject.SetActive(true);
            panel_find_para_game.transform.GetChild(4).gameObject.SetActive(false);
            panel_find_para_game.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = text;
            
            panel_find_para_game.transform.GetChild(5).gameObject.SetActive(true);
            string hodit_nick = kto_hodit_nick == NetworkClient.localPlayer.gameObject.GetComponent<PlayerNick>().nick
                ? "ВАШ ХОД"
                : "Ход игрока " + kto_hodit_nick;
            panel_find_para_game.transform.GetChild(5).GetComponent<TextMeshProUGUI>().text = hodit_nick;
            
            
            panel_find_para_game.transform.GetChild(8).gameObject.SetActive(true);
            panel_find_para_game.transform.GetChild(9).gameObject.SetActive(true);
            
            panel_find_para_game.transform.GetChild(8).GetComponent<TextMeshProUGUI>().text = param_score_player1.ToString();
            panel_find_para_game.transform.GetChild(9).GetComponent<TextMeshProUGUI>().text = param_score_player2.ToString();

            if (!est_avatarki)
            {
                panel_find_para_game.transform.GetChild(6).gameObject.SetActive(true);
                StartCoroutine(NetworkClient.localPlayer.gameObject.GetComponent<SkinHR>().CreateAvatarkaCoroutine(panel_find_para_game.transform.GetChild(6).GetChild(0).GetComponent<RawImage>(), "1/" + avatarka_player1));
                panel_find_para_game.transform.GetChild(7).gameObject.SetActive(true);
                StartCoroutine(NetworkClient.localPlayer.gameObject.GetComponent<SkinHR>().CreateAvatarkaCoroutine(panel_find_para_game.transform.GetChild(7).GetChild(0).GetComponent<RawImage>(), "1/" + avatarka_player2));

                est_avatarki = true;
            }

        }
    }

    /// <summary>
    /// Serialises the deck as value:found entries joined by slashes. A deck starting with an
    /// unfound 3 and a found 7 gives "3:0/7:1/...". The index of each entry is its position.
    /// </summary>
    public string GetStringCardState()
    {
        List<string> cardStates = new List<string>();

        foreach (Card card in cards)
        {
            cardStates.Add($"{card.cardValue}:{(card.isNaidena ? 1 : 0)}");
        }

        return string.Join("/", cardStates);
    }
    
    [ClientRpc]
    public void RpcRestartInitializeCards(string cardStatesString) {
        cards.Clear();
        foreach (Transform card in panel_find_para_game.transform.GetChild(2))
        {
            Destroy(card.gameObject);
        }
        
        Debug.Log(cardStatesString);
        string[] cardStates = cardStatesString.Split('/');
        for (int i = 0; i < cardStates.Length; i++)
        {
            string[] cardData = cardStates[i].Split(':');
            // Trace: "7:1" gives value 7 and found true, so the button is tinted light green and
            // shows 7. "3:0" gives a white, blank button.
            int value = int.Parse(cardData[0]);
            bool isNaidena = cardData[1] == "1";
            
            var newButton = Instantiate(cardButtonPrefab, panel_find_para_game.transform.GetChild(2)).GetComponent<Button>();
            Card newCard = new Card(value, newButton, this, i);
            newCard.isNaidena = isNaidena;
            
            cards.Add(newCard);
            // newCard is declared inside the loop, so each closure captures its own card.
            newButton.onClick.AddListener(() => OnCardClicked(newCard));
            
            newButton.GetComponent<Image>().color = isNaidena ? new Color(158/255f, 238/255f, 158/255f, 255/255f) : Color.white;
            newButton.GetComponentInChildren<TextMeshProUGUI>().text = isNaidena ? cardData[0] : "";
        }
    }
    
    [TargetRpc]
    void RpcInitializeCards(NetworkConnection targetConnection, string cardStatesString)
    {
        cards.Clear();
        foreach (Transform card in panel_find_para_game.transform.GetChild(2))
        {
            Destroy(card.gameObject);
        }
        
        Debug.Log(cardStatesString);
        string[] cardStates = cardStatesString.Split('/');
        for (int i = 0; i < cardStates.Length; i++)
        {
            string[] cardData = cardStates[i].Split(':');
            int value = int.Parse(cardData[0]);
            bool isNaidena = cardData[1] == "1";
    
            var newButton = Instantiate(cardButtonPrefab, panel_find_para_game.transform.GetChild(2)).GetComponent<Button>();
            Card newCard = new Card(value, newButton, this, i);
            newCard.isNaidena = isNaidena;
            
            cards.Add(newCard);
            newButton.onClick.AddListener(() => OnCardClicked(newCard));
            
            newButton.GetComponent<Image>().color = isNaidena ? new Color(158/255f, 238/255f, 158/255f, 255/255f) : Color.white;
            newButton.GetComponentInChildren<TextMeshProUGUI>().text = isNaidena ? cardData[0] : "";
        }
    }

    /// <summary>
    /// Client-side filter that ignores found or open cards and any click outside this player's
    /// turn. The server repeats the turn check.
    /// </summary>
    public void OnCardClicked(Card card)
    {
        if (!card.isNaidena && !card.isOtkrita)
        {
            if (kto_hodit_nick == NetworkClient.localPlayer.gameObject.GetComponent<PlayerNick>().nick)
            {
                CmdCardClicked(card.index);
            }
        }
    }
    
    [Command(requiresAuthority = false)]
    void CmdCardClicked(int cardIndex, NetworkConnectionToClient sender = null)
    {
        // ходит только тот игрок, чей сейчас ход, и только картой из колоды
        if (sender.identity == null || (sender.identity.gameObject != player1 && sender.identity.gameObject != player2)
            || sender.identity.GetComponent<PlayerNick>().nick != kto_hodit_nick || cardIndex < 0 || cardIndex >= cards.Count) return;
        OnServerCardClicked(cardIndex);
    }
    
    [Server]
    void OnServerCardClicked(int cardIndex)
    {
        Card clickedCard = cards[cardIndex]; // Получаем карту по индексу

        if (firstRevealed == null)
        {
            firstRevealed = clickedCard;
            RpcOtkritCard(cardIndex);
        }
        else if (secondRevealed == null && clickedCard != firstRevealed)
        {
            secondRevealed = clickedCard;
            RpcOtkritCard(cardIndex);

            // On a match, both cards are marked found on the server and tinted green on clients.
            // The picks are cleared at once, so the next turn needs no delay.
            if (firstRevealed.cardValue == secondRevealed.cardValue)
            {
                firstRevealed.SetNaideno();
                secondRevealed.SetNaideno();

                RpcSetNaideno(firstRevealed.index, secondRevealed.index);

                matchCount++;

                ResetOtkritieCards();

                // If a seat emptied mid-game, both seats are cleared, everyone gets the waiting
                // view and no point is awarded.
                if (player1 == null || player2 == null)
                {
                    player1 = null;
                    player2 = null;
                    RpcVsemUpdateText(0, "Список оджидания пуст","","",0,0);
                    return;
                }
                
                // Определяем, кто заработал очко
                if (kto_hodit_nick == player1.GetComponent<PlayerNick>().nick)
                {
                    score_player_1++; // Очко для игрока 1
                }
                else if (kto_hodit_nick == player2.GetComponent<PlayerNick>().nick)
                {
                    score_player_2++; // Очко для игрока 2
                }

                string avatarka_player1 = player1.GetComponent<SkinHR>().GetStringAvatarSkin();
                string avatarka_player2 = player2.GetComponent<SkinHR>().GetStringAvatarSkin();
                
                // Обновляем отображение счетa
                RpcVsemUpdateText(1, 
                    player1.GetComponent<PlayerNick>().nick + " vs " + player2.GetComponent<PlayerNick>().nick,
                    avatarka_player1, 
                    avatarka_player2,
                    score_player_1, 
                    score_player_2);
                
                // The turn passes after a found pair as well as after a miss. If player1's nick is
                // on turn, it becomes player2's.
                kto_hodit_nick = kto_hodit_nick == player1.GetComponent<PlayerNick>().nick
                    ? player2.GetComponent<PlayerNick>().nick
                    : player1.GetComponent<PlayerNick>().nick;
                
                
                // With 20 cards the game ends when matchCount reaches 10. The result text replaces
                // the "vs" headline, and the turn change above has already happened.
                if (matchCount == cards.Count / 2)
                {
                    string itog = "";
                    if (score_player_1 > score_player_2)
                    {
                        itog = "Игра окончена! Побеждает " + player1.GetComponent<PlayerNick>().nick + "!";
                    }
                    else if (score_player_2 > score_player_1)
                    {
                        itog = "Игра окончена! Побеждает " + player2.GetComponent<PlayerNick>().nick + "!";
                    }
                    else if (score_player_1 == score_player_2)
                    {
                        itog = "Игра окончена! Ничья!";
                    }
                    
                    RpcVsemUpdateText(1, itog,
                        avatarka_player1, 
                        avatarka_player2,
                        score_player_1, 
                        score_player_2);

                    // The seats are cleared after two seconds; a new deck is dealt only when a new
                    // second player joins.
                    StartCoroutine(RestartGameAfterDelay());
                }
            }
            else
            {
                // Both picks stay set during the one-second wait, which blocks further clicks
                // until the coroutine clears them.
                StartCoroutine(HideCardsAfterDelay()); // Закрываем обе карты

                if (player1 == null || player2 == null)
                {
                    player1 = null;
                    player2 = null;
                    // Clearing the picks here makes the pending HideCardsAfterDelay exit without
                    // sending RpcHideCards.
                    ResetOtkritieCards();
                    RpcVsemUpdateText(0, "Список оджидания пуст","","",0,0);
                    return;
                }

                kto_hodit_nick = kto_hodit_nick == player1.GetComponent<PlayerNick>().nick
                    ? player2.GetComponent<PlayerNick>().nick
                    : player1.GetComponent<PlayerNick>().nick;
            }
        }
    }

    /// <summary>
    /// SyncVar hook on clients. It updates only the turn text, with the same wording as the update
    /// RPCs.
    /// </summary>
    public void OnChangeKtoHodit(string old, string nick)
    {
        string hodit_nick = nick == NetworkClient.localPlayer.gameObject.GetComponent<PlayerNick>().nick
            ? "ВАШ ХОД"
            : "Ход игрока " + nick;
        panel_find_para_game.transform.GetChild(5).GetComponent<TextMeshProUGUI>().text = hodit_nick;
        
    }

    [ClientRpc]
    void RpcOtkritCard(int cardIndex)
    {
        if (cards == null || cards.Count == 0)
        {
            Debug.Log(1);
            return;
        }

        if (cardIndex < 0 || cardIndex >= cards.Count)
        {
            Debug.Log(2);
            return;
        }

        Card card = cards[cardIndex];
        if (card == null)
        {
            Debug.Log(3);
            return;
        }

        Debug.Log(5);
        card.Otkrit();       
    }
    
    [ClientRpc]
    void RpcSetNaideno(int firstCardIndex, int secondCardIndex)
    {
        if (cards == null || cards.Count == 0) return;

        if (firstCardIndex < 0 || firstCardIndex >= cards.Count || 
            secondCardIndex < 0 || secondCardIndex >= cards.Count) return;

        Card firstCard = cards[firstCardIndex];
        if (firstCard == null) return;
        
        firstCard.button.GetComponent<Image>().color = new Color(158/255f, 238/255f, 158/255f, 255/255f);

        firstCard.isNaidena = true;
        
        Card secondCard = cards[secondCardIndex];
        if (secondCard == null) return;
        
        secondCard.button.GetComponent<Image>().color = new Color(158/255f, 238/255f, 158/255f, 255/255f);

        secondCard.isNaidena = true;
    }

    [Server]
    IEnumerator HideCardsAfterDelay()
    {
        // The delay keeps both mismatched values visible to every client before they are hidden.
        yield return new WaitForSeconds(1);
        if (firstRevealed == null || secondRevealed == null) yield break;   // игра уже закрыта, карты сброшены

        // Скрываем карты через RPC для всех клиентов
        RpcHideCards(firstRevealed.index, secondRevealed.index);

        // Сбрасываем состояние
        ResetOtkritieCards();
    }
    
    [ClientRpc]
    void RpcHideCards(int firstCardIndex, int secondCardIndex)
    {
        if (cards == null || cards.Count == 0) return;

        if (firstCardIndex < 0 || firstCardIndex >= cards.Count || 
            secondCardIndex < 0 || secondCardIndex >= cards.Count) return;

        Card firstCard = cards[firstCardIndex];
        if (firstCard == null) return;

        Card secondCard = cards[secondCardIndex];
        if (secondCard == null) return;

        // Сбрасываем состояние карт
        firstCard.Hide();
        secondCard.Hide();
    }

    /// <summary>
    /// Only the server branch acts after the two-second pause, returning everyone to the waiting
    /// view.
    /// </summary>
    IEnumerator RestartGameAfterDelay()
    {
        yield return new WaitForSeconds(2f);

        if (isServer)
        {
            player1 = null;
            player2 = null;
            RpcVsemUpdateText(0, "Список оджидания пуст","","",0,0);
        }
    }

    /// <summary>
    /// Called after a match, after a delayed hide and when a seat empties.
    /// </summary>
    private void ResetOtkritieCards()
    {
        firstRevealed = null;
        secondRevealed = null;
    }

    [Command(requiresAuthority = false)]
    public void CmdInteractive(uint targetNetId, NetworkConnectionToClient sender = null)
    {
        Debug.Log("sdfgsdfg + " + cards.Count);
        if (NetworkServer.spawned.TryGetValue(targetNetId, out NetworkIdentity targetIdentity) && targetIdentity != null && targetIdentity == sender.identity)
        {
            if (targetIdentity.connectionToClient != null)
            {
                NetworkConnectionToClient conn = targetIdentity.connectionToClient;
                GameObject player_object = targetIdentity.gameObject;

                if (player1 == null && player2 == null)
                {
                    player1 = player_object;
                }
                else if (player2 != null && player1 == null)
                {
                    // Seat 2 is promoted before the code decides whether the caller takes seat 2.
                    player1 = player2;
                    player2 = null;
                }
                if (player1 != null && player2 == null)
                {
                    // The same player pressing again does not take both seats.
                    if (player_object != player1)
                    {
                        player2 = player_object;
                        score_player_1 = 0;
                        score_player_2 = 0;
                        kto_hodit_nick = player1.GetComponent<PlayerNick>().nick;
                        // The deal runs before the snapshot is built, so clients receive the new
                        // order with every found flag at 0.
                        InitializeCardsOnServer();
                        RpcRestartInitializeCards(GetStringCardState());
                    }
                }

                if (player1 == null && player2 == null)
                {
                    RpcVsemUpdateText(0, "Список оджидания пуст","","",0,0);
                    return;
                }
                else if (player1 != null && player2 == null)
                {
                    RpcVsemUpdateText(0, player1.GetComponent<PlayerNick>().nick + " ожидает соперника","","",0,0);
                    return;
                }
                else if (player1 != null && player2 != null)
                {
                    string avatarka_player1 = player1.GetComponent<SkinHR>().GetStringAvatarSkin();
                    string avatarka_player2 = player2.GetComponent<SkinHR>().GetStringAvatarSkin();
                    
                    RpcVsemUpdateText(1, player1.GetComponent<PlayerNick>().nick + " vs " + player2.GetComponent<PlayerNick>().nick, 
                        avatarka_player1, 
                        avatarka_player2,
                        score_player_1, 
                        score_player_2
                        );
                }
            }
        }
    }
    
    /// <summary>
    /// State of one card. Server copies have no button; client copies hold their grid button.
    /// </summary>
    public class Card
    {
        public int cardValue;
        public Button button;
        private FindParaObject cardGame;
        /// <summary>
        /// Changed only by Otkrit and Hide; OnCardClicked reads it on the client.
        /// </summary>
        public bool isOtkrita;
        public bool isNaidena;
        public int index;  // Индекс карты в колоде

        public Card(int value, Button btn, FindParaObject game, int idx)
        {
            cardValue = value;
            button = btn;
            cardGame = game;
            index = idx;  // Инициализируем индекс
        }

        /// <summary>
        /// Shows the value and marks the card open, unless it is already found.
        /// </summary>
        public void Otkrit()
        {
            if (!isNaidena)
            {
                button.GetComponentInChildren<TextMeshProUGUI>().text = cardValue.ToString();
                isOtkrita = true;
                Debug.Log("открыли");
            }
            
        }

        /// <summary>
        /// Clears the shown value and the open flag unless the card is found, so found pairs stay
        /// visible.
        /// </summary>
        public void Hide()
        {
            if (!isNaidena) 
            {
                button.GetComponentInChildren<TextMeshProUGUI>().text = " ";
                isOtkrita = false;
            }
         
        }

        /// <summary>
        /// Called by the server on both cards of a matched pair.
        /// </summary>
        public void SetNaideno()
        {
            isNaidena = true; // карта найдена
            Otkrit();
        }
        
    }

    /// <summary>
    /// Per-client flag set after the avatar coroutines start and cleared by any state-0 update.
    /// </summary>
    public bool est_avatarki = false;

}
