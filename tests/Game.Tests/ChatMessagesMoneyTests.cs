/*
 * Covers the social features with one local player and one or more remote ones: chat lines and
 * speech bubbles, private messages and their alerts, alert motion, sending gold, likes and the
 * rich rating. Remote players act by calling their server commands directly, and the assertions
 * read the UI by child index and TMP text. Online tells a row with no avatar picture apart from
 * one whose online mark is on or off. Flight follows a coin or heart projectile tick by tick until
 * it lands and disappears.
 */
using System.Linq;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Chat, private messages and alerts, gold transfer and like, the rich rating
    public class ChatMessagesMoneyTests
    {
        /// <summary>The game server's skin pictures (c:\Skins\type\1.png beside it): blank 32×16 PNGs.</summary>
        static void Skins() { foreach (string type in World.SkinTypes) World.SkinPicture(type, 1); }

        /// <summary>
        /// Reads one TMP text; Texts does the same for every child, in order.
        /// </summary>
        static string Text(Transform t) { return t.GetComponent<TextMeshProUGUI>().text; }

        static string[] Texts(Transform parent) { return parent.Cast<Transform>().Select(Text).ToArray(); }

        static void Say(string text)
        {
            // Invokes the send button's onClick with no World.Press and no tick, so callers run
            // the engine before they check.
            World.Ui.inputChat.text = text;
            World.Ui.buttonSendChat.onClick.Invoke();
        }

        /// <summary>null: no avatar drawn; else whether its online mark shows.</summary>
        static bool? Online(Transform avatar)
        {
            // A row with no texture gives null, so an anonymous line can be told apart from an
            // offline one.
            if (avatar.GetComponent<RawImage>().texture == null) return null;
            return avatar.GetChild(0).gameObject.activeSelf;
        }

        [Fact]
        public void ChatShowsLineWithAvatarAndProfileAndOwnBubblesThatGoAfterSevenSeconds()
        {
            Skins();
            using (var world = new World())
            {
                GameObject me = world.SignIn("Ivan");
                var ui = World.Ui;
                // This line is long enough to wrap inside its bubble.
                Say("Привет всем, сегодня мы строим большой дом у реки");
                Assert.Equal("", ui.inputChat.text);
                Say("второе");
                Engine.Run(1f);

                Assert.Equal(new[] { "Ivan: Привет всем, сегодня мы строим большой дом у реки", "Ivan: второе" }, Texts(ui.panelChat.transform));
                Transform line = ui.panelChat.transform.GetChild(0);
                // Child 2 of a chat line is its avatar, and the sender shows as online.
                Assert.True(Online(line.GetChild(2)));
                // Child 2 of the player object holds his bubbles, one per message.
                Transform bubbles = me.transform.GetChild(2);
                var b = bubbles.Cast<Transform>().Select(t => (RectTransform)t).ToArray();
                string[] rows = Text(b[0].GetChild(0)).Split('\n');
                // The bubble breaks its text into rows of at most 30 characters. Joined back with
                // spaces they give the line with the nick in bold, so the breaks fall where spaces
                // were.
                Assert.True(rows.Length > 1 && rows.All(r => r.Length <= 30));
                Assert.Equal("<b>Ivan</b>: Привет всем, сегодня мы строим большой дом у реки", string.Join(" ", rows));
                ColorUtility.TryParseHtmlString("#6860A4", out Color own);
                Assert.All(b, t => Assert.Equal(own, t.GetComponent<Image>().color));
                // The two bubbles stand at least one bubble height apart vertically.
                Assert.True(Mathf.Abs(b[0].position.y - b[1].position.y) >= b[0].rect.height);   // pushed apart

                // Child 3 of the line opens the sender's profile.
                World.Press(line.GetChild(3).gameObject);
                Engine.Run(1f);
                Assert.Equal("Ivan", Text(ui.parent_profile_panel.transform.GetChild(0).GetChild(1)));
                // The messages were sent at 0 s. At 6.5 s both bubbles are still there, and by 7.5
                // s they are gone.
                Engine.Run(4.5f);
                Assert.Equal(2, bubbles.childCount);
                Engine.Run(1f);
                Assert.Equal(0, bubbles.childCount);
                World.NoException();
            }
        }

        [Fact]
        public void ChatSendsNoEmptyOrAngleBracketTextAndAnInvisiblePlayerWritesAsAnonim()
        {
            Skins();
            using (var world = new World())
            {
                GameObject me = world.SignIn("Ivan");
                var ui = World.Ui;
                // Empty text and any text containing < or > are refused, and the field is still
                // cleared.
                foreach (string text in new[] { "", "<color=red>Всем</color>", "a > b" })
                {
                    Say(text);
                    Engine.Run(0.5f);
                    Assert.Equal("", ui.inputChat.text);
                }
                Assert.Equal(0, ui.panelChat.transform.childCount);
                Assert.Equal(0, me.transform.GetChild(2).childCount);

                // Entering the roulette hides the player, and from then on his lines are
                // anonymous.
                World.Press(ui.button_start_ruletka);   // in the roulette the player is not seen
                Engine.Run(1f);
                Say("кто я");
                Engine.Run(1f);
                Transform line = ui.panelChat.transform.Cast<Transform>().Single();
                Assert.Equal("АНОНИМ: кто я", Text(line));
                // No avatar is drawn for the line, and pressing the name opens no profile.
                Assert.Null(Online(line.GetChild(2)));
                World.Press(line.GetChild(3).gameObject);
                Engine.Run(1f);
                Assert.Equal(0, ui.parent_profile_panel.transform.childCount);
                Transform bubble = me.transform.GetChild(2).GetChild(0);
                Assert.Equal("<b>АНОНИМ</b>: кто я", Text(bubble.GetChild(0)));
                ColorUtility.TryParseHtmlString("#6860A4", out Color own);
                // The bubble does not have the player's own colour either.
                Assert.NotEqual(own, bubble.GetComponent<Image>().color);
                World.NoException();
            }
        }

        [Fact]
        public void PrivateMessageAlertsOpensDialogAndSendingRefreshesIt()
        {
            Skins();
            using (var world = new World())
            {
                world.SignIn("Ivan");
                GameObject petr = world.SignInRemote("Petr");
                var ui = World.Ui;
                Transform canvas = ui.gameCanvas.transform, dialog = ui.panel_perepiska.transform;
                // Petr's command sends to Ivan by nick.
                petr.GetComponent<PlayerLS>().CmdSendSms("Привет, Иван", "Ivan");
                Engine.Run(1f);

                // The alert is the newest child of the canvas.
                Transform alert = canvas.GetChild(canvas.childCount - 1);
                Assert.Equal("Новое сообщение от игрока Petr", Text(alert.GetChild(0)));
                Assert.True(alert.GetChild(1).gameObject.activeSelf);
                Assert.True(Online(alert.GetChild(2)));
                int shown = canvas.childCount;
                // Pressing the alert destroys it and opens the dialog with the sender.
                World.Press(alert.gameObject);
                Engine.Run(1f);
                Assert.True(alert == null && ui.parent_ls.activeSelf && dialog.gameObject.activeSelf);
                Assert.Equal(new[] { "Petr - Привет, Иван" }, Texts(dialog.GetChild(1)));

                petr.GetComponent<PlayerLS>().CmdSendSms("Ты тут?", "Ivan");   // the open dialog is refreshed
                Engine.Run(1f);
                Assert.Equal(new[] { "Petr - Привет, Иван", "Petr - Ты тут?" }, Texts(dialog.GetChild(1)));
                // No new alert appears while the dialog with him is open, and the pressed one is
                // gone, so the canvas has one child fewer.
                Assert.Equal(shown - 1, canvas.childCount);

                // Petr goes offline, yet a message to him is still added and shown in the dialog.
                petr.GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
                Engine.Run(1f);
                dialog.GetChild(2).GetComponent<TMP_InputField>().text = "Да, привет!";
                World.Press(dialog.GetChild(3).gameObject);
                Engine.Run(1f);
                string[] all = { "Petr - Привет, Иван", "Petr - Ты тут?", "Ivan - Да, привет!" };
                Assert.Equal(all, Texts(dialog.GetChild(1)));
                Assert.Equal("", dialog.GetChild(2).GetComponent<TMP_InputField>().text);

                // Child 0 closes the dialog but leaves the private messages window open.
                World.Press(dialog.GetChild(0).gameObject);
                Engine.Run(0.5f);
                Assert.True(ui.parent_ls.activeSelf && !dialog.gameObject.activeSelf);
                World.Press(ui.button_open_ls);
                Engine.Run(1f);
                Transform row = ui.panel_sobesedniki.transform.GetChild(1).Cast<Transform>().Single();
                Assert.Equal("Petr", Text(row.GetChild(0)));
                // The list row has an avatar, but its online mark is off.
                Assert.False(Online(row.GetChild(2)));
                World.Press(row.gameObject);
                Engine.Run(1f);
                Assert.Equal(all, Texts(dialog.GetChild(1)));
                World.NoException();
            }
        }

        [Fact]
        public void DialogFromProfileClosesBackToItAndTextAlertSlidesInStaysAndOut()
        {
            using (var world = new World())
            {
                GameObject me = world.SignIn("Ivan");
                world.SignInRemote("Petr");
                var ui = World.Ui;
                World.Press(ui.button_open_rating);
                Engine.Run(1f);
                // Both players have 100 gold, so Petr sorts after Ivan, at row 1.
                World.Press(ui.panel_rating_rich.transform.GetChild(2).GetChild(1).gameObject);
                Engine.Run(1f);
                Transform profile = ui.parent_profile_panel.transform.GetChild(0);
                Assert.Equal("Petr", Text(profile.GetChild(1)));
                World.Press(profile.GetChild(10).gameObject);   // НАПИСАТЬ
                Engine.Run(1f);
                Assert.True(ui.parent_ls.activeSelf && ui.panel_perepiska.activeSelf);
                World.Press(ui.panel_perepiska.transform.GetChild(0).gameObject);
                Engine.Run(0.5f);
                // Closing a dialog that was opened from a profile returns to the profile and
                // closes the messages window.
                Assert.True(ui.parent_profile_panel.activeSelf && !ui.parent_ls.activeSelf && !ui.panel_perepiska.activeSelf);

                var pa = me.GetComponent<PlayerAlert>();
                // The alert moves from top down to low at alertSpeed. With top 600, low 400 and
                // speed 200, for instance, inTime would be 1 s.
                float top = Screen.height / 2 + pa.spawn_distance, low = pa.alertDistance, inTime = (top - low) / pa.alertSpeed;
                World.Press(ui.save_skin.gameObject);   // "Образ сохранен!"
                var alert = (RectTransform)ui.gameCanvas.transform.GetChild(ui.gameCanvas.transform.childCount - 1);
                Assert.Equal("Образ сохранен!", Text(alert.GetChild(0)));
                // Right after the press, the alert is on its way down.
                Assert.True(alert.anchoredPosition.y < top && alert.anchoredPosition.y > low);
                Engine.Run(inTime + 0.1f);
                Assert.Equal(low, alert.anchoredPosition.y);
                // It holds at low for alertDuration, then slides back up and is destroyed about
                // inTime later.
                Engine.Run(pa.alertDuration - 0.2f);
                Assert.Equal(low, alert.anchoredPosition.y);
                Engine.Run(1f);
                Assert.True(alert.anchoredPosition.y > low);
                Engine.Run(inTime);
                Assert.True(alert == null);
                World.NoException();
            }
        }

        [Fact]
        public void GoldSentToPlayerShowsPlusSumAndCoinFliesAndLikeSendsHeart()
        {
            using (var world = new World())
            {
                GameObject me = world.SignIn("Ivan");
                GameObject petr = world.SignInRemote("Petr");
                // Petr moves into Ivan's room.
                petr.GetComponent<NetManager.ToggleSpisokRoom>().CmdChangeRoomVoid(world.manager.spisok_connectov.First(c => c.nick == "Ivan").room_id, "Ivan");
                var ui = World.Ui;
                // Ivan walks away from Petr, and 8 s lets him arrive.
                World.Tap(new Vector3(21f, -35f, 0f));   // Ivan walks away from Petr
                Engine.Run(8f);
                petr.GetComponent<PanelPlayer>().CmdSendMoney(me.GetComponent<NetworkIdentity>().netId, 30);
                Engine.Tick();

                // Both players start with 100, giving 100 + 30 and 100 - 30.
                Assert.Equal((130, 70), (me.GetComponent<Money>().money, petr.GetComponent<Money>().money));
                Assert.Equal("130", Text(GameObject.Find("TextMoney").transform));
                // One "+30" note appears under parentPlusMoneyInfo.
                Assert.Equal(new[] { "+30" }, ui.parentPlusMoneyInfo.Cast<Transform>().Select(t => Text(t.GetChild(0))));
                var coin = Object.FindObjectOfType<ProjectileMovement>();
                Assert.Equal("30", Text(coin.transform.GetChild(0).GetChild(0)));
                // Projectiles fly between points 23 units above the two players.
                Vector3 up = new Vector3(0f, 23f, 0f), end = me.transform.position + up;
                Assert.Equal((petr.transform.position + up, end), (coin.startPoint, coin.endPoint));
                Flight(coin, end);

                // A tap 10 units above Petr opens his player panel.
                World.Tap(petr.transform.position + new Vector3(0f, 10f, 0f));
                Assert.Equal("Petr", ui.textNickPanelPlayer.text);
                World.Press(ui.panelPlayer.transform.GetChild(9).gameObject);   // like
                var heart = Object.FindObjectOfType<ProjectileMovement>();
                Assert.Equal(me.transform.position + up, heart.startPoint);
                Flight(heart, petr.transform.position + up);

                // Ivan sends 7 gold from his own panel: his screen shows his own gold and his coin flying to Petr
                ui.sliderValueDisplay.slider.value = 7;
                // Child 5 of the panel sends the slider's sum: Ivan goes to 130 - 7 = 123 and Petr
                // to 70 + 7 = 77.
                World.Press(ui.panelPlayer.transform.GetChild(5).gameObject);
                Engine.Tick();
                Assert.Equal((123, 77), (me.GetComponent<Money>().money, petr.GetComponent<Money>().money));
                Assert.Equal("123", Text(GameObject.Find("TextMoney").transform));
                var sent = Object.FindObjectOfType<ProjectileMovement>();
                Assert.Equal("7", Text(sent.transform.GetChild(0).GetChild(0)));
                Flight(sent, petr.transform.position + up);
                World.NoException();
            }
        }

        /// <summary>The projectile rises above its ends, lands at the end and goes 3 s after landing.</summary>
        static void Flight(ProjectileMovement p, Vector3 end)
        {
            float highest = float.MinValue;
            // Ticks at most 200 times until the projectile is within 2 units of end, keeping the
            // highest y seen.
            for (int i = 0; i < 200 && Vector3.Distance(p.transform.position, end) >= 2f; i++)
            {
                Engine.Tick();
                highest = Mathf.Max(highest, p.transform.position.y);
            }
            // The arc must climb above the higher of its two ends.
            Assert.True(Vector3.Distance(p.transform.position, end) < 2f && highest > Mathf.Max(p.startPoint.y, end.y));
            Engine.Run(2.9f);
            Assert.True(p != null);
            Engine.Run(0.2f);
            Assert.True(p == null);
        }

        [Fact]
        public void GoldIsNotSentForZeroOrMoreThanTheSenderHas()
        {
            using (var world = new World())
            {
                GameObject me = world.SignIn("Ivan");
                GameObject petr = world.SignInRemote("Petr");
                // A sum of zero, and 101 against a balance of 100, are both refused.
                foreach (int sum in new[] { 0, 101 })
                    petr.GetComponent<PanelPlayer>().CmdSendMoney(me.GetComponent<NetworkIdentity>().netId, sum);
                Engine.Run(1f);
                Assert.Equal((100, 100), (me.GetComponent<Money>().money, petr.GetComponent<Money>().money));
                Assert.Equal(0, World.Ui.parentPlusMoneyInfo.childCount);
                Assert.Null(Object.FindObjectOfType<ProjectileMovement>());
                // The transfer's reply is never logged.
                Assert.False(World.Logged("ответ передачи денег"));
            }
        }

        [Fact]
        public void RichRatingListsRichestWithOnlineMarksAndOpensProfile()
        {
            Skins();
            using (var world = new World())
            {
                GameObject me = world.SignIn("Ivan");
                GameObject petr = world.SignInRemote("Petr");
                GameObject olga = world.SignInRemote("Olga");
                // Ivan ends with 130 and Petr with 70, while Olga keeps 100 but goes offline.
                petr.GetComponent<PanelPlayer>().CmdSendMoney(me.GetComponent<NetworkIdentity>().netId, 30);
                olga.GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
                Engine.Run(1f);
                var ui = World.Ui;
                World.Press(ui.button_open_rating);
                Engine.Run(2f);
                Assert.True(ui.panel_rating_rich.activeSelf);

                Transform list = ui.panel_rating_rich.transform.GetChild(2);
                // Rows go richest first, with the nick and gold in each row's child 0.
                Assert.Equal(new[] { "Ivan | 130 золота", "Olga | 100 золота", "Petr | 70 золота" },
                    list.Cast<Transform>().Select(t => Text(t.GetChild(0))));
                // Olga's avatar is drawn, but her online mark is off.
                Assert.Equal(new bool?[] { true, false, true }, list.Cast<Transform>().Select(t => Online(t.GetChild(2))));
                // Row 1 opens Olga's profile even though she is offline.
                World.Press(list.GetChild(1).gameObject);
                Engine.Run(1f);
                Assert.Equal("Olga", Text(ui.parent_profile_panel.transform.GetChild(0).GetChild(1)));
                World.NoException();
            }
        }
    }
}
