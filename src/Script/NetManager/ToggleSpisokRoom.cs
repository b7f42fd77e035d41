/*
 * A networked player component whose commands act for this player's nick on the
 * CustomNetworkManager singleton: joining or leaving the roulette, joining the casino, liking a
 * roulette partner and changing rooms. A room change leaves the old room, joins the new one,
 * stores the room id and owner in SyncVars, tells this player's client through a TargetRpc to
 * point voice broadcast and receipt at the room id, and sets the NetworkMatch id from that room
 * id.
 */
using Dissonance;
using Mirror;
using TMPro;
using UnityEngine;

namespace NetManager
{
    public class ToggleSpisokRoom : NetworkBehaviour
    {
        [SyncVar]
        public int current_room_id;
        [SyncVar]
        public string current_room_owner;

        public GameObject button_start_ruletka;
        public GameObject button_stop_ruletka;
        public GameObject button_like_ruletka;

        [Command]
        public void StartRuletka()
        {
            CustomNetworkManager.singleton.AddPlayerToRoulette(GetComponent<PlayerNick>().nick);
        }

        [Command]
        public void StopRuletka()
        {
            CustomNetworkManager.singleton.RemovePlayerFromRoulette(GetComponent<PlayerNick>().nick);
        }

        [Command]
        public void StartCasino()
        {
            CustomNetworkManager.singleton.AddPlayerToCasino(GetComponent<PlayerNick>().nick);
        }

        [Command]
        public void LikeRuletka()
        {
            string nick = GetComponent<PlayerNick>().nick;
            // Finds the first roulette whose connections include this nick; null means the player
            // is in no roulette.
            Ruletka ruletka_igroka = CustomNetworkManager.singleton.spisok_ruletok.Find(ruletka => ruletka.spisok_connectov.Exists(player => player.nick == nick));

            if (ruletka_igroka == null)
            {
                Debug.Log("Игрок " + nick + " не находится в рулетке");
                return;
            }

            if (!ruletka_igroka.likes.Contains(nick))
            {
                ruletka_igroka.likes.Add(nick);
                Debug.Log("Игрок " + nick + " поставил лайк в рулетке");
            }

            // Skins are revealed only when the roulette holds exactly two players and both nicks
            // are in likes; a like given alone stays stored until the partner likes too.
            if (ruletka_igroka.spisok_connectov.Count == 2 && ruletka_igroka.spisok_connectov.TrueForAll(player => ruletka_igroka.likes.Contains(player.nick)))
            {
                foreach (ConnectIgroka player in ruletka_igroka.spisok_connectov)
                {
                    player.player_object.GetComponent<SkinHR>().visible = true;
                }
                Debug.Log("Оба игрока рулетки поставили лайк, показываем их");
            }
        }

        [Command]
        public void CmdChangeRoomVoid(int id_room, string nick)
        {
            CustomNetworkManager manager = CustomNetworkManager.singleton;

            // The player leaves the old room before joining the new one, and the id stored next is
            // the one PlusPlayerInRoom returns, not id_room itself.
            manager.MinusPlayerInRoom(current_room_id);

            int new_room_id = manager.PlusPlayerInRoom(gameObject, id_room, nick);

            current_room_id = new_room_id;
            current_room_owner = nick;
            SuccessChangeRoom(new_room_id, nick);
            // The room id fills the first four bytes of the Guid and the rest is zero, so room 5
            // gives 00000005-0000-0000-0000-000000000000 and players in one room share one match
            // id.
            GetComponent<NetworkMatch>().matchId = new System.Guid(new_room_id, 0, 0, new byte[8]);

            Debug.Log("Игрок перешёл в комнату игрока " + nick);
        }

        [TargetRpc]
        public void SuccessChangeRoom(int id_room, string owner)
        {
            FindObjectOfType<VoiceBroadcastTrigger>().RoomName = id_room.ToString();
            FindObjectOfType<VoiceReceiptTrigger>().RoomName = id_room.ToString();

            Debug.Log("перешли в комнату " + id_room + " владелец " + owner);
        }

        [TargetRpc]
        public void ChangeTextButtonRuletka(string text)
        {
            button_start_ruletka.GetComponentInChildren<TMP_Text>().text = text;

            // The button state follows the label text: only the exact stop label shows the stop
            // and like buttons, and any other text hides them.
            bool v_ruletke = text == "ОСТАНОВИТЬ";
            button_stop_ruletka.SetActive(v_ruletke);
            button_like_ruletka.SetActive(v_ruletke);
        }

        public void CloseSpisokRoom()
        {
            button_start_ruletka.transform.parent.gameObject.SetActive(false);
        }
    }
}
