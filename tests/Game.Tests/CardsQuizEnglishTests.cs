/*
 * Plays the casino room's three table games through the UI and through direct command calls: the
 * pairs game, the quiz and the English word game. Casino brings a local and a remote player into
 * the casino room. Tap, Press and Answer drive a table's panel, while Text, Cards and Alerted read
 * it back. The remote player's moves go through the table's server command with his netId and
 * connection. The pairs tests recover the hidden deal from the log line the client writes when it
 * lays out the cards.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Find the pairs, the quiz and the English game: the casino room's tables, tapped and played.</summary>
    public class CardsQuizEnglishTests
    {
        /// <summary>
        /// Indexes of the tables in room_casino.network_objectes; index 0 is not used in this file.
        /// </summary>
        const int FindPara = 1, Quiz = 2, English = 3;   // the casino room's network objects

        /// <summary>anna (this device) and bob (another device) sign in; anna presses the casino button, bob asks too.</summary>
        static GameObject Casino(World world, out GameObject bob)
        {
            var me = world.SignIn("anna");
            bob = world.SignInRemote("bob");
            // anna goes in by her button, while bob's StartCasino is called on his own object; one
            // second of run lets both moves finish.
            World.Press(World.Ui.button_start_casino);
            bob.GetComponent<NetManager.ToggleSpisokRoom>().StartCasino();
            Engine.Run(1f);
            return me;
        }

        /// <summary>A finger taps the table's picture on the screen (PlayerMovement's tap path).</summary>
        static void Tap(GameObject table) { World.Tap(table.transform.position + new Vector3(0f, 5f, 0f)); }

        /// <summary>
        /// Reads the TMP text of the panel child at that index. The pairs panel keeps its status in
        /// child 3, the turn in child 5 and the scores in children 8 and 9.
        /// </summary>
        static string Text(GameObject panel, int child) { return panel.transform.GetChild(child).GetComponent<TextMeshProUGUI>().text; }

        /// <summary>
        /// This Press takes the Transform overload of World.Press and then ticks once.
        /// </summary>
        static void Press(GameObject panel, int child) { World.Press(panel.transform.GetChild(child)); Engine.Tick(); }

        /// <summary>
        /// Child 2 of a quiz panel is the answer field and child 3 sends it.
        /// </summary>
        static void Answer(GameObject panel, string text) { panel.transform.GetChild(2).GetComponent<TMP_InputField>().text = text; Press(panel, 3); }

        /// <summary>
        /// True while any TMP text in the scene matches exactly, so an alert counts only as long as
        /// it exists.
        /// </summary>
        static bool Alerted(string text) { return UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == text); }

        static uint Id(GameObject player) { return player.GetComponent<NetworkIdentity>().netId; }

        /// <summary>The connection a remote player's commands come in on (Mirror's `sender`).</summary>
        static NetworkConnectionToClient Conn(GameObject player) { return player.GetComponent<NetworkIdentity>().connectionToClient; }

        /// <summary>
        /// Child 2 of the pairs panel holds one button per card, in deal order.
        /// </summary>
        static Button[] Cards(GameObject panel) { return panel.transform.GetChild(2).Cast<Transform>().Select(t => t.GetComponent<Button>()).ToArray(); }

        static string CardText(Button card) { return card.GetComponentInChildren<TextMeshProUGUI>().text; }

        /// <summary>The deal as the client logs it when it lays the cards out ("value:found/...").</summary>
        static int[] Deal()
        {
            // The pattern matches exactly 20 "value:found" entries, where found is 0 or 1; the
            // last such line is the current deal.
            string line = Debug.history.Last(l => Regex.IsMatch(l, @"^(\d+:[01]/){19}\d+:[01]$"));
            // Only each value is kept, so "3:0/7:0/..." gives 3, 7, ..., and index i matches card
            // i.
            return line.Split('/').Select(c => int.Parse(c.Split(':')[0])).ToArray();
        }

        /// <summary>anna taps the cards table, joins, and bob joins from his device: the cards are dealt.</summary>
        static int[] StartPairs(World world)
        {
            Casino(world, out GameObject bob);
            var panel = World.Ui.panel_find_para_game;
            Tap(world.manager.room_casino.network_objectes[FindPara]);
            Assert.True(panel.activeSelf);
            Assert.Equal("Список оджидания пуст", Text(panel, 3));
            // Child 4 puts anna on the waiting list.
            Press(panel, 4);
            Press(panel, 4);   // pressing again does not make anna her own rival
            Assert.Equal("anna ожидает соперника", Text(panel, 3));
            Assert.Empty(Cards(panel));
            // bob joins through the table's command with his netId and connection, and that second
            // player starts the deal.
            world.manager.room_casino.network_objectes[FindPara].GetComponent<FindParaObject>().CmdInteractive(Id(bob), Conn(bob));
            Engine.Tick();
            return Deal();
        }

        [Fact]
        public void FindPairs_SecondPlayerStartsTheDealAndAPairStaysFound()
        {
            using (var world = new World())
            {
                int[] deal = StartPairs(world);
                var panel = World.Ui.panel_find_para_game;
                Assert.Equal("anna vs bob", Text(panel, 3));
                Assert.Equal("ВАШ ХОД", Text(panel, 5));
                Button[] cards = Cards(panel);
                Assert.Equal(20, cards.Length);
                // A fresh deal shows every card face down with empty text.
                Assert.All(cards, c => Assert.Equal("", CardText(c)));
                // The deal holds each value from 1 to 10 exactly twice.
                Assert.Equal(Enumerable.Range(1, 10).SelectMany(v => new[] { v, v }), deal.OrderBy(v => v));

                // The search starts at index 1, so pair is the other card with card 0's value.
                int pair = Array.IndexOf(deal, deal[0], 1);
                cards[0].onClick.Invoke();
                cards[pair].onClick.Invoke();
                // Two seconds is longer than a miss stays shown (about 1.1 s), so what remains
                // open is a kept pair.
                Engine.Run(2f);
                Assert.Equal(deal[0].ToString(), CardText(cards[0]));
                Assert.Equal(deal[0].ToString(), CardText(cards[pair]));
                // A found card turns green (158, 238, 158).
                Assert.Equal(new Color(158 / 255f, 238 / 255f, 158 / 255f, 1f), cards[pair].GetComponent<Image>().color);
                // anna scores 1 and bob 0, and the turn passes to bob even after a found pair.
                Assert.Equal(("1", "0"), (Text(panel, 8), Text(panel, 9)));
                Assert.Equal("Ход игрока bob", Text(panel, 5));
                World.NoException();
            }
        }

        [Fact]
        public void FindPairs_MissTurnsBackAfterASecondAndOnlyThePlayerToMoveTurnsCards()
        {
            using (var world = new World())
            {
                int[] deal = StartPairs(world);
                var panel = World.Ui.panel_find_para_game;
                Button[] cards = Cards(panel);
                // The first card whose value differs from card 0, so this is a sure miss.
                int other = Array.FindIndex(deal, v => v != deal[0]);
                cards[0].onClick.Invoke();
                cards[other].onClick.Invoke();
                // After 0.5 s both cards are shown and the turn already belongs to bob.
                Engine.Run(0.5f);
                Assert.Equal((deal[0].ToString(), deal[other].ToString()), (CardText(cards[0]), CardText(cards[other])));
                Assert.Equal("Ход игрока bob", Text(panel, 5));
                Engine.Run(0.6f);
                // By 1.1 s they are turned back and show a single space, not the empty text of a
                // fresh deal.
                Assert.Equal((" ", " "), (CardText(cards[0]), CardText(cards[other])));
                Assert.Equal(("0", "0"), (Text(panel, 8), Text(panel, 9)));

                cards[0].onClick.Invoke();   // bob's turn: anna's tap turns nothing
                Engine.Run(1.5f);
                Assert.Equal(" ", CardText(cards[0]));
                World.NoException();
            }
        }

        [Fact]
        public void FindPairs_AllPairsFoundNamesTheWinnerAndTheTableResets()
        {
            using (var world = new World())
            {
                int[] deal = StartPairs(world);
                var panel = World.Ui.panel_find_para_game;
                Button[] cards = Cards(panel);
                var table = world.manager.room_casino.network_objectes[FindPara].GetComponent<FindParaObject>();
                var bob = world.manager.spisok_connectov.Single(c => c.nick == "bob").connection;
                // bob's card button on his own device calls the [Command] CmdCardClicked: his UI is not in this process
                var bobTaps = typeof(FindParaObject).GetMethod("CmdCardClicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                int[][] pairs = Enumerable.Range(1, 10).Select(v => Enumerable.Range(0, 20).Where(i => deal[i] == v).ToArray()).ToArray();
                // anna's cards are tapped through her buttons. bob's go through the non-public
                // CmdCardClicked, invoked by reflection with the card index and his connection.
                void Turn(bool anna, int first, int second)
                {
                    if (anna) { cards[first].onClick.Invoke(); cards[second].onClick.Invoke(); }
                    else { bobTaps.Invoke(table, new object[] { first, bob }); bobTaps.Invoke(table, new object[] { second, bob }); }
                    // Each turn runs 1.5 s, which covers the time a miss stays shown.
                    Engine.Run(1.5f);
                }
                Turn(true, pairs[0][0], pairs[0][1]);
                Turn(false, pairs[1][0], pairs[2][0]);   // bob misses
                bool annaMoves = true;
                // Turns alternate every time, found or not. anna takes pair 0 and pairs 1, 3, 5, 7
                // and 9, bob takes 2, 4, 6 and 8, which gives 6 to 4.
                for (int p = 1; p < 10; p++, annaMoves = !annaMoves) Turn(annaMoves, pairs[p][0], pairs[p][1]);
                Assert.Equal(("6", "4"), (Text(panel, 8), Text(panel, 9)));
                Assert.Equal("Игра окончена! Побеждает anna!", Text(panel, 3));
                // One second after the end, the table goes back to the empty waiting list.
                Engine.Run(1f);
                Assert.Equal("Список оджидания пуст", Text(panel, 3));
                World.NoException();
            }
        }

        [Fact]
        public void Quiz_TapShowsMaskedQuestionAndFirstRightAnswerScores()
        {
            using (var world = new World())
            {
                Casino(world, out _);
                var panel = World.Ui.panel_viktorina;
                Tap(world.manager.room_casino.network_objectes[Quiz]);
                Assert.True(panel.activeSelf);
                // The hint keeps the first and last letters and masks each letter between with one
                // *: six letters give М****а.
                Assert.Equal("Вопрос: Столица России\n\n Подсказка: М****а", Text(panel, 1));
                // The answer is accepted whatever its letter case.
                Answer(panel, "мОСКВА");
                Assert.True(Alerted("Правильно! +1 балл!"));
                Assert.EndsWith("Ответ: Москва (anna)\n\n Ожидайте следующий вопрос :)", Text(panel, 1));
                // Child 4 opens the top panel, which is child 5; its text sits in that panel's
                // child 3.
                Press(panel, 4);
                Assert.True(panel.transform.GetChild(5).gameObject.activeSelf);
                Assert.Equal("TOП-5 ИГРОКОВ:\n1. anna - 1\n\nВАШ СЧЕТ - 1", panel.transform.GetChild(5).GetChild(3).GetComponent<TextMeshProUGUI>().text);
                World.NoException();
            }
        }

        [Fact]
        public void English_HintKeepsFirstAndLastLetterAndRightAnswerScores()
        {
            using (var world = new World())
            {
                Casino(world, out _);
                var panel = World.Ui.panel_english;
                Tap(world.manager.room_casino.network_objectes[English]);
                Assert.True(panel.activeSelf);
                // Five letters give к***а, again keeping only the first and last.
                Assert.Equal("Слово: cat\n\n Подсказка: к***а", Text(panel, 1));
                Answer(panel, "КОШКА");
                Assert.True(Alerted("Правильно! +1 балл!"));
                Assert.EndsWith("Перевод: кошка (anna)\n\n Ожидайте следующее слово :)", Text(panel, 1));
                World.NoException();
            }
        }

        /// <summary>Question 1: a wrong try, the right answer, a late one refused; question 2 goes to bob; question 3
        /// runs out and is revealed; then the backend's day changes and the day's best (anna, first to score) gets 100 gold.</summary>
        [Theory]
        [InlineData(Quiz, "Москва", "семь", "Ответ: Юпитер (Время вышло)", "На вопрос уже ответили. Ожидайте следующий вопрос!", "викторине")]
        [InlineData(English, "кошка", "собака", "Перевод: дом (Время вышло)", "Слово уже переведено. Ожидайте следующее слово!", "англовикторине")]
        public void QuizAndEnglish_WrongLateTimeoutTopAndNewDay(int table, string first, string second, string revealed, string late, string game)
        {
            using (var world = new World())
            {
                var me = Casino(world, out GameObject bob);
                var obj = world.manager.room_casino.network_objectes[table];
                var panel = table == Quiz ? World.Ui.panel_viktorina : World.Ui.panel_english;
                Tap(obj);
                // A wrong answer raises an alert and appends the try, with the player's name, to
                // the question text.
                Answer(panel, "тверь");
                Assert.True(Alerted("Неправильно!"));
                Assert.EndsWith("\n\n Попытка anna - 'тверь'", Text(panel, 1));
                Answer(panel, first);
                // The repeated answer arrives after the question is taken, so it gets the late
                // message.
                Answer(panel, first);
                Assert.True(Alerted(late));

                Engine.Run(30f);   // the next question; bob answers it on his device
                if (table == Quiz) obj.GetComponent<VictorinaObject>().CmdSendOtvet(Id(bob), second, Conn(bob));
                else obj.GetComponent<EnglishObject>().CmdSendOtvet(Id(bob), second, Conn(bob));
                // Ticks until the text no longer says to wait, which means the third question is
                // up, with 1000 ticks as a cap.
                for (int i = 0; i < 1000 && Text(panel, 1).Contains("Ожидайте"); i++) Engine.Tick();   // the third question
                // At 24.9 s the limit has not run out; after 0.2 s more, 25.1 s in all, the answer
                // is revealed.
                Engine.Run(24.9f);   // nobody answers
                Assert.DoesNotContain("Ожидайте", Text(panel, 1));
                Engine.Run(0.2f);
                Assert.EndsWith(revealed + (table == Quiz ? "\n\n Ожидайте следующий вопрос :)" : "\n\n Ожидайте следующее слово :)"), Text(panel, 1));
                Press(panel, 4);
                var top = panel.transform.GetChild(5).GetChild(3).GetComponent<TextMeshProUGUI>();
                // With equal scores, anna, who scored first, is listed on top.
                Assert.Equal("TOП-5 ИГРОКОВ:\n1. anna - 1\n2. bob - 1\n\nВАШ СЧЕТ - 1", top.text);

                // Moving the world's date on by a day makes the game pay the day's best within 5.5
                // s: anna goes from 100 to 200, and bob stays at 100.
                world.today = world.today.AddDays(1);
                Engine.Run(5.5f);
                Assert.Equal(200, me.GetComponent<Money>().money);
                Assert.Equal("200", GameObject.Find("TextMoney").GetComponent<TextMeshProUGUI>().text);
                Assert.True(Alerted("Вы победили в " + game + "! (+100 <size=200%><sprite name=\"coin\"></SIZE>)"));
                Assert.Equal(100, bob.GetComponent<Money>().money);
                Press(panel, 4);
                // The new day's top list starts empty, and the player's own score is 0.
                Assert.Equal("СЕГОДНЯ ЕЩЕ НИКТО НЕ ОТВЕТИЛ\n\nВАШ СЧЕТ - 0", top.text);
                World.NoException();
            }
        }
    }
}
