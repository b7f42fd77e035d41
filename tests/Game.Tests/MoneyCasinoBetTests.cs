/*
 * Drives the game UI through World and Engine to check how gold moves: a daily reward that can be
 * claimed once, a two-seat coin-flip casino table reached through EnterCasino, and a waiting-list
 * bet game in a player's room. The static helpers read the shared mini-game panel by child index:
 * child 0 is its text, child 2 the bet button, child 3 the stake group, and child 6 the color
 * choice. Each test builds a fresh World inside using and signs players in locally or from a
 * remote device. It then presses or taps, advances Engine time, checks Money components against
 * the shown texts, and ends with World.NoException.
 */
using System.Linq;
using Mirror;
using NetManager;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>Daily reward and gold, the casino table, the room bet game.</summary>
    public class MoneyCasinoBetTests
    {
        /// <summary>
        /// Reads the on-screen gold label found by name, so tests can check that what the local
        /// player sees follows the Money component.
        /// </summary>
        static string GoldText { get { return GameObject.Find("TextMoney").GetComponent<TextMeshProUGUI>().text; } }

        /// <summary>
        /// The casino and the room bet game share this panel, and every helper below reaches its
        /// parts by child position, so reordering its children breaks these tests.
        /// </summary>
        static Transform Panel { get { return World.Ui.panel_mini_game.transform; } }

        static string PanelText { get { return Panel.GetChild(0).GetComponent<TextMeshProUGUI>().text; } }

        /// <summary>
        /// True while the stake group (child 3) is active, which is when the local player may place
        /// a bet.
        /// </summary>
        static bool BetShown { get { return Panel.GetChild(3).gameObject.activeSelf; } }

        /// <summary>
        /// The 0.2 s of engine time after a press lets commands and their replies run before the
        /// test asserts.
        /// </summary>
        static void Press(Transform button) { World.Press(button); Engine.Run(0.2f); }

        /// <summary>
        /// The stake text goes in unchanged, so an empty or "0" stake reaches the game as typed;
        /// the refusal test relies on this.
        /// </summary>
        static void Bet(string stake) { Panel.GetChild(3).GetChild(1).GetComponent<TMP_InputField>().text = stake; Press(Panel.GetChild(2)); }

        static string AlertText
        {
            // Takes the canvas's last child as the newest alert and reads its first child's text,
            // so it only gives an alert text after an alert has been added.
            get { Transform canvas = World.Ui.gameCanvas.transform; return canvas.GetChild(canvas.childCount - 1).GetChild(0).GetComponent<TextMeshProUGUI>().text; }
        }

        /// <summary>The player's finger touches the object where it is drawn and lifts without moving.</summary>
        static void Tap(GameObject target) { World.Tap(target.transform.position + (Vector3)target.GetComponent<BoxCollider2D>().offset); }

        /// <summary>
        /// The local player presses the start button and each given remote starts the casino
        /// through its own ToggleSpisokRoom. One tick then sets up the room before the first
        /// networked object in it is tapped. Pass the remotes here so every player is in the casino
        /// room before the table is used.
        /// </summary>
        static CasinoObject EnterCasino(World world, params GameObject[] remotes)
        {
            Press(World.Ui.button_start_casino.transform);
            foreach (var remote in remotes) remote.GetComponent<ToggleSpisokRoom>().StartCasino();
            Engine.Tick();
            // Index 0 needs at least one networked object in the casino room after the tick.
            var table = world.manager.room_casino.network_objectes[0];
            Tap(table);
            return table.GetComponent<CasinoObject>();
        }

        [Fact]
        public void DailyRewardAddsFiveGoldOnceAndGoldTextFollows()
        {
            using (var world = new World())
            {
                // the account was made on another device earlier, so today's reward is waiting
                var earlier = world.SignInRemote("ivan");
                // Dropping the remote connection and ticking ends that session, so the following
                // SignIn with the same nick is a new local login.
                earlier.GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
                Engine.Tick();
                var player = world.SignIn("ivan");
                var button = World.Ui.button_get_daily_nagrada;
                Assert.True(button.activeSelf);
                // New accounts start with 100 gold.
                Assert.Equal("100", GoldText);

                // Claiming hides the button and adds 5: 100 + 5 = 105, both in Money and in the
                // label.
                Press(button.transform);
                Assert.False(button.activeSelf);
                var plusFive = World.Ui.parentPlusMoneyInfo.GetChild(0).gameObject;
                Assert.Equal("+5", plusFive.GetComponentInChildren<TextMeshProUGUI>().text);
                Assert.Equal(105, player.GetComponent<Money>().money);
                Assert.Equal("105", GoldText);

                // A second press on the hidden button must neither pay again nor spawn a second
                // "+5" item, so the child count stays 1.
                Press(button.transform);
                Assert.True(plusFive != null && World.Ui.parentPlusMoneyInfo.childCount == 1);
                Assert.Equal(105, player.GetComponent<Money>().money);

                // The gold background opens the URL built from manager.domen plus "/index.php".
                Press(GameObject.Find("BgMoney").transform);
                Assert.Contains(world.manager.domen + "/index.php", Application.openedUrls);
                World.NoException();
            }
        }

        [Fact]
        public void CasinoTableCoinFlipPaysTheWinnerTwiceTheStake()
        {
            using (var world = new World())
            {
                var anna = world.SignIn("anna");
                var boris = world.SignInRemote("boris");
                var casino = EnterCasino(world, boris);
                Assert.True(Panel.gameObject.activeSelf);
                // With no seated player the panel text is empty.
                Assert.Equal("", PanelText);
                // Before the first bet, the stake group and the color choice (child 6) are both
                // visible.
                Assert.True(BetShown && Panel.GetChild(6).gameObject.activeSelf);

                Press(Panel.GetChild(6).GetChild(2));   // green
                Bet("10");
                // A stake of 10 is taken at once: 100 - 10 = 90.
                Assert.Equal("90", GoldText);
                // The first bettor chose green and takes the green slot, while the blue slot shows
                // as waiting.
                Assert.StartsWith("<color=blue>[ОЖИДАНИЕ]</color> vs <color=green>anna</color>", PanelText);
                Assert.False(BetShown);

                Random.InitState(1);   // the draw falls on blue: boris wins
                // boris's bet goes straight to the server command with his netId, stake, color and
                // connection, as his device would send it.
                casino.CmdInteractivCasino(boris.GetComponent<NetworkIdentity>().netId, 10, "blue", boris.GetComponent<NetworkIdentity>().connectionToClient);
                Engine.Run(0.2f);
                // His stake is taken in the same way: 100 - 10 = 90.
                Assert.Equal(90, boris.GetComponent<Money>().money);
                Assert.StartsWith("<color=blue>boris</color> vs <color=green>anna</color>", PanelText);
                Assert.False(Panel.GetChild(2).gameObject.activeSelf);   // the coin spins

                // After three more seconds the spin is over and the winner gets twice the stake:
                // boris 90 + 20 = 110, while anna stays at 90.
                Engine.Run(3f);
                Assert.True(Panel.GetChild(2).gameObject.activeSelf);
                Assert.True(World.Ui.backImage.enabled && !World.Ui.frontImage.enabled);   // blue side up
                Assert.Equal((90, 110), (anna.GetComponent<Money>().money, boris.GetComponent<Money>().money));
                Assert.Equal("90", GoldText);
                Assert.Equal("Вы проиграли за игровым столом!", AlertText);   // anna's own alert (boris's goes to his device)
                // After the payout both seats are cleared, and the panel returns to its empty
                // state with the stake group shown.
                Assert.True(casino.player1 == null && casino.player2 == null);
                Assert.Equal("", PanelText);
                Assert.True(BetShown);
                World.NoException();
            }
        }

        [Fact]
        public void CasinoTableRefusesZeroAndRepeatedBetsAndFreesThePlaceOnFailedPayment()
        {
            using (var world = new World())
            {
                world.SignIn("anna");
                var casino = EnterCasino(world);

                // Empty and zero stakes seat nobody, so the text stays empty.
                Bet("");
                Bet("0");
                Assert.Equal("", PanelText);

                Bet("500");   // more than her gold: the backend refuses
                Assert.Equal("100", GoldText);
                // Tapping the table again refreshes the panel, which shows the seat still free
                // after the refused payment.
                Tap(casino.gameObject);
                Assert.Equal("", PanelText);
                Assert.True(BetShown);

                Bet("10");
                // The second press must not take gold again, so gold drops only once, from 100 to
                // 90.
                Press(Panel.GetChild(2));
                Assert.Equal("90", GoldText);
                Tap(casino.gameObject);
                // With no color chosen, the bet takes the blue slot.
                Assert.StartsWith("<color=blue>anna</color> vs <color=green>[ОЖИДАНИЕ]</color>", PanelText);
                World.NoException();
            }
        }

        /// <summary>anna bets 10 on green, boris (his device) 10: the coin spins.</summary>
        static CasinoObject TwoBets(World world, out NetworkIdentity boris)
        {
            world.SignIn("anna");
            boris = world.SignInRemote("boris").GetComponent<NetworkIdentity>();
            // boris is passed in so that he is in the casino room before the table is used.
            var casino = EnterCasino(world, boris.gameObject);
            Press(Panel.GetChild(6).GetChild(2));
            Bet("10");
            Random.InitState(1);   // the draw falls on blue: boris wins
            // This second bet starts the spin, and callers advance time themselves.
            casino.CmdInteractivCasino(boris.netId, 10, "blue", boris.connectionToClient);
            return casino;
        }

        [Fact]
        public void CasinoTablePaysAndFreesWhenTheWinnerLeavesDuringTheSpin()
        {
            using (var world = new World())
            {
                TwoBets(world, out NetworkIdentity boris);
                Engine.Run(1f);
                // boris drops out 1 s into the spin; the next 2.5 s let it finish.
                boris.connectionToClient.Disconnect();
                Engine.Run(2.5f);
                Assert.Equal("Вы проиграли за игровым столом!", AlertText);
                Assert.Equal("", PanelText);
                Assert.True(BetShown);
                // Signing boris in again shows the prize was still paid to his account: 100 - 10 +
                // 20 = 110.
                Assert.Equal(110, world.SignInRemote("boris").GetComponent<Money>().money);
                World.NoException();
            }
        }

        [Fact]
        public void CasinoTableWithTheMoneyServerDownLogsTheUnpaidPrizeAndSeatsNobody()
        {
            using (var world = new World())
            {
                var casino = TwoBets(world, out _);
                // The money server is stopped before the spin ends, so the prize of 20 (twice the
                // stake of 10) cannot be paid and is logged instead.
                world.backend.StopAsync().GetAwaiter().GetResult();
                Engine.Run(3.2f);
                Assert.True(World.Logged("Выигрыш 20 не выплачен игроку boris"));
                // With the money server down the new stake cannot be taken, so tapping the table
                // shows no one seated.
                Bet("10");
                Tap(casino.gameObject);
                Assert.Equal("", PanelText);
                World.NoException();
            }
        }

        /// <summary>The bet table of the owner's room, tapped where it stands.</summary>
        static void TapBetTable(World world, string owner)
        {
            // Single throws if the owner has no "player" room or has more than one, so a
            // duplicated room fails the test here.
            Tap(world.manager.spisok_room.Single(r => r.owner == owner && r.type == "player").mini_game_manager);
        }

        /// <summary>boris bets the same stake from his device: one game is played and the table is free again.</summary>
        static void SecondBetPlaysOneGame(World world, GameObject anna, GameObject boris)
        {
            // boris's bet goes straight to his PlayerMiniGame command with the same stake of 10.
            boris.GetComponent<PlayerMiniGame>().CmdInteractiveMiniGame(10);
            Engine.Run(0.5f);
            int a = anna.GetComponent<Money>().money, b = boris.GetComponent<Money>().money;
            // Exactly one game means one player at 100 - 10 + 20 = 110 and the other at 90; any
            // other pair fails.
            Assert.True((a, b) == (110, 90) || (a, b) == (90, 110));
            // The label belongs to anna's device, so it must show her amount.
            Assert.Equal(a.ToString(), GoldText);
            Assert.Equal("Список ожидания пуст", PanelText);
            Assert.True(BetShown);
            // Tapping again reads the waiting list afresh rather than trusting the panel left from
            // the game.
            TapBetTable(world, "anna");
            Assert.Equal("Список ожидания пуст", PanelText);
        }

        [Fact]
        public void RoomBetGamePaysOneOfTwoPlayersTwiceTheStake()
        {
            using (var world = new World())
            {
                var anna = world.SignIn("anna");
                var boris = world.SignInRemote("boris");
                // Before any bet the panel shows the empty waiting-list text together with the
                // stake group.
                TapBetTable(world, "anna");
                Assert.Equal("Список ожидания пуст", PanelText);
                Assert.True(BetShown);

                Bet("10");
                Assert.Equal("90", GoldText);
                Assert.False(BetShown);
                TapBetTable(world, "anna");
                // After anna's bet the waiting text shows the stake of 10 and the prize of 20.
                Assert.Equal("anna ожидает второго игрока | Ставка: 10 Победитель получит: 20", PanelText);

                // boris comes to anna's room (from her profile) and bets the same stake
                int annaRoom = world.manager.spisok_connectov.Single(c => c.nick == "anna").room_id;
                // boris moves using anna's room_id and nick; the tick applies the move before he
                // bets.
                boris.GetComponent<ToggleSpisokRoom>().CmdChangeRoomVoid(annaRoom, "anna");
                Engine.Tick();
                SecondBetPlaysOneGame(world, anna, boris);
                World.NoException();
            }
        }

        [Fact]
        public void RoomBetGameInARoomEmptiedAndEnteredAgainIsOneGame()
        {
            using (var world = new World())
            {
                var anna = world.SignIn("anna");
                var boris = world.SignInRemote("boris");
                // The room_id is looked up again on each call, because it changes when a room is
                // removed and made anew.
                int Room(string nick) => world.manager.spisok_connectov.Single(c => c.nick == nick).room_id;
                // anna visits boris, so her room is removed; both come to her room, which is made anew
                anna.GetComponent<ToggleSpisokRoom>().CmdChangeRoomVoid(Room("boris"), "boris");
                // The tick lets anna's room be removed before both players move back to her.
                Engine.Tick();
                anna.GetComponent<ToggleSpisokRoom>().CmdChangeRoomVoid(Room("anna"), "anna");
                boris.GetComponent<ToggleSpisokRoom>().CmdChangeRoomVoid(Room("anna"), "anna");
                Engine.Tick();

                TapBetTable(world, "anna");
                Bet("10");
                Assert.Equal("90", GoldText);
                // anna's stake of 10 in the remade room must pair with boris's bet into a single
                // game.
                SecondBetPlaysOneGame(world, anna, boris);
                World.NoException();
            }
        }
    }
}
