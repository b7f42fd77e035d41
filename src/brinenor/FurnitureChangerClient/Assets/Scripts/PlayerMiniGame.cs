/*
 * Runs a two-player bet over Mirror. A tap on the minigame object sends a command, and the server
 * answers only the tapping client with the waiting-list status. The panel's button then sends the
 * typed stake back to the server. On the server, CrtMinusMoney charges the stake through a POST to
 * request.php and, on success, records the player as the first or second seat in the shared
 * MiniGameManager. When a second player joins, one of the two is picked at random and paid double
 * the stake by CrtPlusMoney, the seats are cleared, and every client's panel text is refreshed.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayerMiniGame : NetworkBehaviour
{
    public MiniGameManager mini_game_manager;
    public GameObject panel_mini_game;
    public void ClickOnMiniGame()
    {
        CmdClickOnMiniGame();
    }
    [Command]
    public void CmdClickOnMiniGame()
    {
        // This is the server-side status check. When one player waits, the text names them, the
        // stored stake and the payout; a stake of 50 shows 100. When both seats are filled,
        // nothing is sent back.
        if(mini_game_manager.player1 == null)
        {
            RpcOtvetMiniGame("Список ожидания пуст");
        } else if (mini_game_manager.player1 != null && mini_game_manager.player2 == null)
        {
            RpcOtvetMiniGame($"{mini_game_manager.player1.GetComponent<PlayerNick>().nick} ожидает второго игрока | Ставка: {mini_game_manager.stavka} Победитель получит: {mini_game_manager.stavka * 2}");
        }
    }

    [TargetRpc]
    public void RpcOtvetMiniGame(string otvet)
    {
        panel_mini_game.SetActive(true);
        panel_mini_game.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = otvet;
        // The stake input (child 3) is shown only for the exact empty-list text. So a client can
        // set a stake only when opening a new game, and joins an existing one at its stored stake.
        if(otvet == "Список ожидания пуст")
        {
            panel_mini_game.transform.GetChild(3).gameObject.SetActive(true);
        } else
        {
            panel_mini_game.transform.GetChild(3).gameObject.SetActive(false);
        }
        // Listeners are cleared first so that reopening the panel does not stack handlers and send
        // several commands per click.
        panel_mini_game.transform.GetChild(2).GetComponent<Button>().onClick.RemoveAllListeners();
        panel_mini_game.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(InteractivMiniGame);
    }
    public void InteractivMiniGame()
    {
        // An empty or non-numeric entry leaves stavka at 0 and is still sent. The value only
        // matters when no one is waiting, because a joining player is charged the stored stake
        // instead.
        int.TryParse(panel_mini_game.transform.GetChild(3).GetChild(1).GetComponent<TMP_InputField>().text, out int stavka);
        CmdInteractiveMiniGame(stavka);
    }

    [Command]
    public void CmdInteractiveMiniGame(int stavka)
    {
        Debug.Log("вызван");
        // The first player's own stake opens the game, and a second, different player is charged
        // the stored stake. Anyone else is ignored, including the waiting player clicking again.
        if(mini_game_manager.player1 == null)
        {
            StartCoroutine(CrtMinusMoney(stavka, gameObject));
        } else if(mini_game_manager.player1 != null && mini_game_manager.player2 == null && mini_game_manager.player1 != gameObject)
        {
            StartCoroutine(CrtMinusMoney(mini_game_manager.stavka, gameObject));
        }
        
    }
    [ClientRpc]
    public void NewInfoMiniGame(int count_players, string new_info)
    {
        // This runs on every client, so it looks up the local player's own component and updates
        // that panel whichever player object carried the RPC.
        NetworkIdentity playerObjectIdentity = NetworkClient.localPlayer;
        if (playerObjectIdentity != null)
        {
            PlayerMiniGame scriptMiniGame = playerObjectIdentity.GetComponent<PlayerMiniGame>();
            // A count of 1 hides the stake input while a game waits, and 0 shows it again; other
            // counts leave it as is.
            if(count_players == 1)
            {
                scriptMiniGame.panel_mini_game.transform.GetChild(3).gameObject.SetActive(false);
            } else if(count_players == 0)
            {
                scriptMiniGame.panel_mini_game.transform.GetChild(3).gameObject.SetActive(true);
            }
            scriptMiniGame.panel_mini_game.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = new_info;

        }
    }

    IEnumerator CrtPlusMoney(string nick, int reward, GameObject winner)
    {
        WWWForm form = new WWWForm();
        string URL = $"{NetManager.CustomNetworkManager.singleton.domen}/request.php";
        form.AddField("nick", 1);
        form.AddField("plus_money", reward);
        form.AddField("nickname", nick);

        using (UnityWebRequest www = UnityWebRequest.Post(URL, form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                // The reply is split on colons. Only a first field of "1" is acted on, and the
                // third field is taken as the winner's new balance.
                string[] parts = www.downloadHandler.text.Split(':');
                if (parts[0] == "1")
                {
                    // The winner object may be gone by the time the request returns; then no
                    // balance is pushed to it.
                    if (winner != null)
                    {
                        winner.GetComponent<Money>().money = int.Parse(parts[2]);
                        winner.GetComponent<Money>().RpcUpdateMoney(parts[2]);
                    }
                }
            }
            else
            {
                Debug.LogError($"Выигрыш {reward} не выплачен игроку {nick}: {www.error}");
            }
        }

    }

    IEnumerator CrtMinusMoney(int stavka, GameObject player)
    {
        Debug.Log("вызвана корутина");
        Debug.Log($"нажал интерактив: {player.GetComponent<PlayerNick>().nick}");
        // The seats are checked again on the server. A waiting game forces its stored stake;
        // otherwise this player's stake becomes the stored one.
        if(mini_game_manager.player1 != null)
        {
            stavka = mini_game_manager.stavka;
        } else
        {
            mini_game_manager.stavka = stavka;
        }


        WWWForm form = new WWWForm();
        string URL = $"{NetManager.CustomNetworkManager.singleton.domen}/request.php";
        form.AddField("nick", 1);
        form.AddField("minus_money", stavka);
        form.AddField("nickname", player.GetComponent<PlayerNick>().nick);

        using (UnityWebRequest www = UnityWebRequest.Post(URL, form))
        {
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                string[] parts = www.downloadHandler.text.Split(':');
                if (parts[0] == "1")
                {
                    GetComponent<Money>().money = int.Parse(parts[2]);
                    GetComponent<Money>().RpcUpdateMoney(parts[2]);

                    // The seats are checked again after the request completes, because the state
                    // may have changed while it was pending.
                    if (mini_game_manager.player1 == null)
                    {

                        mini_game_manager.player1 = player;
                        NewInfoMiniGame(1,$"{player.GetComponent<PlayerNick>().nick} ожидает второго игрока | Ставка: {stavka} Победитель получит: {stavka * 2}");
                    }
                    else if (mini_game_manager.player1 != null && mini_game_manager.player2 == null && mini_game_manager.player1 != player)
                    {

                        mini_game_manager.player2 = gameObject;
                        // Random.Range with int bounds excludes the upper one, so this yields 0 or
                        // 1, an even chance for each seat.
                        int search_winner = Random.Range(0, 2);
                        if (search_winner == 0)
                        {
                            // The winner gets both stakes, so 50 each pays 100. The nick and
                            // object are passed as arguments, so clearing the seats right after
                            // does not affect the running payout.
                            StartCoroutine(CrtPlusMoney(mini_game_manager.player1.GetComponent<PlayerNick>().nick, mini_game_manager.stavka * 2, mini_game_manager.player1));
                        }
                        else
                        {
                            StartCoroutine(CrtPlusMoney(mini_game_manager.player2.GetComponent<PlayerNick>().nick, mini_game_manager.stavka * 2, mini_game_manager.player2));
                        }
                        mini_game_manager.player1 = null;
                        mini_game_manager.player2 = null;
                        NewInfoMiniGame(0, "Список ожидания пуст");
                    }
                }

            }
        }

    }
}
