// Profile, edit profile, gifts and find players, as Alice uses them; the others sign in from other devices.
using System.Collections.Generic;
using System.Linq;
using Mirror;
using NetManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Tests profiles, subscriptions, profile editing, gifts and player search as Alice uses them.
    /// Each opened panel is added as a child of parent_profile_panel, which is why Top stands for
    /// the newest one.
    /// </summary>
    public class ProfileGiftsFindTests
    {
        static ManagerNaznacheniya Ui { get { return World.Ui; } }
        static Transform Panels { get { return Ui.parent_profile_panel.transform; } }
        /// <summary>
        /// Closing the top panel shows the one below it again, as the first test checks with
        /// Assert.Same.
        /// </summary>
        static Transform Top { get { return Panels.GetChild(Panels.childCount - 1); } }
        /// <summary>
        /// The content container of the search results, in which each row's child 0 holds a nick.
        /// </summary>
        static Transform Found { get { return Ui.panel_find_players.transform.GetChild(3).GetChild(0); } }

        static string Text(Component t) { return t.GetComponent<TextMeshProUGUI>().text; }
        // the texts of a panel's labels, or of its buttons' first child
        static string[] Texts(Transform t, params int[] at) { return at.Select(i => Text(t.GetChild(i).childCount > 0 ? t.GetChild(i).GetChild(0) : t.GetChild(i))).ToArray(); }
        /// <summary>
        /// Reads each row's nick in child order, so the array assertions also check list order.
        /// </summary>
        static string[] Nicks(Transform list) { return list.Cast<Transform>().Select(r => Text(r.GetChild(0))).ToArray(); }
        /// <summary>
        /// First throws if no row shows the nick, which fails the test.
        /// </summary>
        static Transform Row(Transform list, string nick) { return list.Cast<Transform>().First(r => Text(r.GetChild(0)) == nick); }

        /// <summary>
        /// Waits 0.3 s after each press so that commands and their replies are done before
        /// asserting.
        /// </summary>
        static void Press(Component c) { World.Press(c); Engine.Run(0.3f); }
        /// <summary>
        /// GameObject.Find returns only active objects, so the named button must be visible.
        /// </summary>
        static void Press(string name) { Press(GameObject.Find(name).transform); }

        /// <summary>
        /// Returns the world position of the map tile at column x on row 0, for tapping the floor.
        /// </summary>
        static Vector3 Floor(int x) { return UnityEngine.Object.FindObjectsOfType<ObjectOnMap>().First(t => t.x == x && t.y == 0).transform.position; }

        /// <summary>
        /// Takes the last "Alert(Clone)" on the canvas, so earlier alerts are ignored; Last throws
        /// if there is none.
        /// </summary>
        static string Alert() { return Text(Ui.gameCanvas.transform.Cast<Transform>().Last(t => t.name == "Alert(Clone)").GetChild(0)); }
        /// <summary>
        /// Log lines after index from that contain "Exception:"; each test notes
        /// Debug.history.Count before acting and checks this list stays empty.
        /// </summary>
        static List<string> Thrown(int from) { return Debug.history.Skip(from).Where(l => l.Contains("Exception:")).ToList(); }

        static void OpenFoundProfile(string nick)
        {
            // Opens the search list and presses the row with the given nick, which puts that
            // player's profile on top.
            Press(Ui.button_open_find_players);
            Press(Row(Found, nick));
        }

        [Fact]
        public void TapOpensPlayerPanelAndProfileWithSubscribeListsAndClosing()
        {
            using (var world = new World())
            {
                var a = world.SignIn("Alice");
                var b = world.SignInRemote("Bob");
                // Bob moves into Alice's room through her room_id and nick.
                b.GetComponent<ToggleSpisokRoom>().CmdChangeRoomVoid(world.manager.spisok_connectov.First(c => c.nick == "Alice").room_id, "Alice");
                Engine.Run(0.5f);
                int from = Debug.history.Count;
                World.Tap(Floor(4));   // Alice walks away from Bob, who stands where both came in
                Engine.Run(6f);

                // Children of the player panel that act on another player: they must be hidden for
                // Alice's own avatar and shown for Bob's.
                int[] sendParts = { 2, 3, 4, 5, 7, 9 };
                // Tapping 15 units above a player's position hits that player.
                World.Tap(a.transform.position + new Vector3(0f, 15f, 0f));
                Assert.True(Ui.panelPlayer.activeSelf);
                Assert.Equal("Alice", Ui.textNickPanelPlayer.text);
                Assert.All(sendParts, i => Assert.False(Ui.panelPlayer.transform.GetChild(i).gameObject.activeSelf));
                World.Tap(b.transform.position + new Vector3(0f, 15f, 0f));
                Assert.Equal("Bob", Ui.textNickPanelPlayer.text);
                Assert.All(sendParts, i => Assert.True(Ui.panelPlayer.transform.GetChild(i).gameObject.activeSelf));

                // Child 6 of the player panel opens the full profile.
                Press(Ui.panelPlayer.transform.GetChild(6));
                var bob = Top;
                // A new profile shows zero friends, subscriptions and subscribers, the subscribe
                // label, an empty status and the online text.
                Assert.Equal(new[] { "Bob", "0\nдрузья", "0\nподписки", "0\nподписчики", "ПОДПИСАТЬСЯ", "Статус: ", "Сейчас в игре" },
                    Texts(bob, 1, 2, 3, 4, 5, 7, 13));
                Assert.Equal("Не указаны", Text(bob.GetChild(15).GetChild(1)));
                // Subscribing turns the button into unsubscribe and raises Bob's subscriber count
                // from 0 to 1.
                Press(bob.GetChild(5));
                Assert.Equal(new[] { "ОТПИСАТЬСЯ", "1\nподписчики" }, Texts(Top, 5, 4));

                // Bob's subscribers -> Alice's profile; closing each shows the one before
                Press(Top.GetChild(4));
                var list = Top;
                Assert.Equal("Подписчики Bob", Text(list.GetChild(3)));
                Assert.Equal(new[] { "Alice" }, Nicks(list.GetChild(1).GetChild(0)));
                // Alice's row opens her own profile, with an edit button, one subscription and
                // child 11 hidden.
                Press(list.GetChild(1).GetChild(0).GetChild(0));
                Assert.Equal(new[] { "Alice", "РЕДАКТИРОВАТЬ", "1\nподписки" }, Texts(Top, 1, 5, 3));
                Assert.False(Top.GetChild(11).gameObject.activeSelf);
                Press(Top.GetChild(6));
                Assert.Same(list, Top);
                // Child 2 closes the list and brings Bob's profile back on top.
                Press(list.GetChild(2));
                Assert.Equal("Bob", Text(Top.GetChild(1)));
                Press(Top.GetChild(6));
                // Closing the last panel hides the parent as well.
                Assert.False(Ui.parent_profile_panel.activeSelf);

                // Bob leaves; the bottom button opens Alice's own profile, her subscriptions tell when Bob was here
                b.GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
                Engine.Run(0.5f);
                Press("ButtonProfile");
                // The bottom button opens a single panel, Alice's own profile.
                Assert.Equal("Alice", Text(Assert.Single(Panels.Cast<Transform>()).GetChild(1)));
                Press(Top.GetChild(3));
                Assert.Equal("Подписки Alice", Text(Top.GetChild(3)));
                Press(Row(Top.GetChild(1).GetChild(0), "Bob"));
                Assert.Equal("Bob", Text(Top.GetChild(1)));
                // The prefix "Был(-а) в игре " is 15 characters and the dd.MM.yyyy date is 10, so
                // Substring(0, 25) drops whatever follows the date.
                Assert.Equal("Был(-а) в игре " + world.today.ToString("dd.MM.yyyy"), Text(Top.GetChild(13)).Substring(0, 25));
                Press("ButtonMap");
                // The map button closes every profile panel.
                Assert.False(Ui.parent_profile_panel.activeSelf);
                Assert.Empty(Thrown(from));
            }
        }

        [Fact]
        public void EditedProfileIsSavedShownAndEndsTutorial()
        {
            using (var world = new World())
            {
                var a = world.SignIn("Alice");
                world.SignInRemote("Bob");
                foreach (int id in new[] { 2, 3, 4 }) World.SkinPicture("jackets", id);   // the shop's jackets on the game server
                int from = Debug.history.Count;
                // tutorial steps 0-4: walk, save a look, build, open the shop, visit Bob's room from his profile
                World.Tap(Floor(4));
                Press(Ui.button_toggle_my_skins);
                Press(Ui.save_skin);
                Press(Ui.button_toggle_rezhim_build.transform);
                // The build toggle is pressed twice, once to enter build mode and once to leave
                // it.
                Press(Ui.button_toggle_rezhim_build.transform);
                Press(Ui.button_toggle_shop_skins);
                OpenFoundProfile("Bob");
                Press(Top.GetChild(9));
                // The five actions move the tutorial to step index 5.
                Assert.Equal(5, a.GetComponent<PlayerTutorial>().id_step);

                Press("ButtonProfile");
                // On one's own profile child 5 is the edit button.
                Press(Top.GetChild(5));
                var edit = Top;
                edit.GetChild(2).GetComponent<TMP_InputField>().text = "Люблю играть";
                // Child 6 of the edit panel opens the country list.
                Press(edit.GetChild(6));
                var flags = Top.GetChild(2).GetChild(0);
                Assert.Equal(new[] { "Беларусь", "Казахстан", "Россия" }, flags.Cast<Transform>().Select(f => Text(f.GetChild(1))).ToArray());
                Press(flags.GetChild(0));
                Press(flags.GetChild(2));
                // Picking the third flag after the first leaves only the third one tinted, and the
                // first turns white again.
                Assert.Equal(Color.white, flags.GetChild(0).GetComponent<Image>().color);
                Assert.NotEqual(Color.white, flags.GetChild(2).GetComponent<Image>().color);
                // Child 3 confirms the country list and closes it.
                Press(Top.GetChild(3));
                Assert.Equal("Россия", Text(edit.GetChild(7).GetChild(2)));

                Press(edit.GetChild(8));
                var hobbies = Top;
                // Each press moves the first available hobby into the chosen list, so index 0 is a
                // new hobby every time.
                for (int i = 0; i < 3; i++) Press(hobbies.GetChild(2).GetChild(0).GetChild(0));
                Assert.Equal(new[] { "Игры", "Кино", "Книги" }, Nicks(hobbies.GetChild(1)));
                // Child 1 of the second chosen row removes that hobby.
                Press(hobbies.GetChild(1).GetChild(1).GetChild(1));
                Assert.Equal(new[] { "Игры", "Книги" }, Nicks(hobbies.GetChild(1)));
                Press(hobbies.GetChild(3));
                // Child 3 of the edit panel saves the profile and closes the editor.
                Press(edit.GetChild(3));

                var mine = Assert.Single(Panels.Cast<Transform>());
                // The saved fields show on the own profile, with hobbies joined by a comma and no
                // space.
                Assert.Equal(new[] { "Статус: Люблю играть", "Россия", "Игры,Книги" },
                    new[] { Text(mine.GetChild(7)), Text(mine.GetChild(14).GetChild(2)), Text(mine.GetChild(15).GetChild(1)) });
                Assert.Equal("Россия", mine.GetChild(14).GetChild(1).GetComponent<Image>().sprite.name);
                Engine.Run(1.5f);
                // 1.5 s later a tutorial-complete message appears on the canvas.
                Assert.Contains(Ui.gameCanvas.GetComponentsInChildren<TextMeshProUGUI>(), t => t.text.StartsWith("Обучение пройдено!"));
                Assert.Empty(Thrown(from));

                // the step was sent as done: Alice comes back without the tutorial
                a.GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
                Engine.Run(0.5f);
                // A new sign-in reads cmd_id_step as -1, showing that the finished step was stored
                // for the account.
                Assert.Equal(-1, world.SignInRemote("Alice").GetComponent<PlayerTutorial>().cmd_id_step);
            }
        }

        [Fact]
        public void GiftCostsGoldAlertsAndIsListed()
        {
            using (var world = new World())
            {
                var a = world.SignIn("Alice");
                world.SignInRemote("Bob");
                int from = Debug.history.Count;
                OpenFoundProfile("Bob");
                // On another player's profile child 11 opens the gift shop.
                Press(Top.GetChild(11));
                var shop = Top;
                Assert.Equal("ОТПРАВИТЬ ПОДАРОК ИГРОКУ Bob", Text(shop.GetChild(3)));
                Assert.Empty(Thrown(from));
                // The third gift costs 10 here: 100 - 10 = 90, both in Money and in the label.
                Press(shop.GetChild(1).GetChild(0).GetChild(2));

                Assert.Equal(90, a.GetComponent<Money>().money);
                Assert.Equal("90", Text(GameObject.Find("TextMoney").transform));
                Assert.Equal("Подарок игроку Bob успешно отправлен!", Alert());
                Assert.Empty(Thrown(from));   // Bob's alert goes to Bob's device

                Press(shop.GetChild(2));
                // Child 2 closes the shop, and profile child 12 opens Bob's gift list.
                Press(Top.GetChild(12));
                var gifts = Top;
                Assert.Equal("ПОДАРКИ ИГРОКА Bob", Text(gifts.GetChild(3)));
                var gift = Assert.Single(gifts.GetChild(1).GetChild(0).Cast<Transform>());
                // The listed gift uses the same sprites_podarki index as the gift bought.
                Assert.Same(a.GetComponent<PanelPlayer>().sprites_podarki[2], gift.GetChild(0).GetComponent<Image>().sprite);
                Assert.Equal("от Alice", Text(gift.GetChild(1)));
            }
        }

        [Fact]
        public void FindListsSearchesTypedNickAndFilters()
        {
            using (var world = new World())
            {
                var a = world.SignIn("Alice");
                world.SignInRemote("Petr");
                world.SignInRemote("Bob");
                int from = Debug.history.Count;
                // Alice takes the country Россия and the hobby Музыка
                Press("ButtonProfile");
                Press(Top.GetChild(5));
                var edit = Top;
                // Each pair gives the edit-panel button that opens a list and the option to pick
                // in it; child 3 then confirms the list.
                foreach (int[] choice in new[] { new[] { 6, 2 }, new[] { 8, 4 } })
                {
                    Press(edit.GetChild(choice[0]));
                    Press(Top.GetChild(2).GetChild(0).GetChild(choice[1]));
                    Press(Top.GetChild(3));
                }
                Press(edit.GetChild(3));
                // Child 0 closes the profile.
                Press(Top.GetChild(0));

                Press(Ui.button_open_find_players);
                // Before any search, the list shows every signed-in player in sign-in order.
                Assert.Equal(new[] { "Alice", "Petr", "Bob" }, Nicks(Found));
                Ui.input_findPlayers.text = "Р";
                Engine.Run(0.5f);
                Ui.input_findPlayers.text = "Ре";   // Cyrillic letters that look like the Latin "Pe"
                Engine.Run(0.9f);
                // Each change of the text restarts the wait, so 0.9 s after the second change the
                // list is still unfiltered.
                Assert.Equal(3, Found.childCount);
                Engine.Run(0.2f);
                // After 1.1 s in all the search has run.
                Assert.Equal(new[] { "Petr" }, Nicks(Found));
                Press(Found.GetChild(0));
                Assert.Equal("Petr", Text(Top.GetChild(1)));
                Press(Top.GetChild(0));

                Ui.input_findPlayers.text = "А";   // Cyrillic, as the Latin "A": the filters search for it too
                Engine.Run(1.1f);
                Transform filters = Ui.panel_find_players.transform.GetChild(5);
                // Child 4 opens the filter panel, whose country and hobby dropdowns each start
                // with an any-value option.
                Press(Ui.panel_find_players.transform.GetChild(4));
                TMP_Dropdown country = filters.GetChild(3).GetComponent<TMP_Dropdown>(), hobby = filters.GetChild(5).GetComponent<TMP_Dropdown>();
                Assert.Equal(new[] { "Любая", "Беларусь", "Казахстан", "Россия" }, country.options.Select(o => o.text).ToArray());
                var all = a.GetComponent<FindPlayers>().prefab_spisok_hibbies.GetComponent<SelectHobbies>().all_hobbies;
                Assert.Equal(new[] { "Любые" }.Concat(all).ToArray(), hobby.options.Select(o => o.text).ToArray());
                // Value 3 is Россия, the fourth option after the any-value option.
                country.value = 3;
                Press(filters.GetChild(6));
                Assert.Equal(new[] { "Alice" }, Nicks(Found));
                country.value = 0;
                hobby.value = hobby.options.FindIndex(o => o.text == "Музыка");
                // The filter panel is opened again before the hobby filter is applied.
                Press(Ui.panel_find_players.transform.GetChild(4));
                Press(filters.GetChild(6));
                Assert.Equal(new[] { "Alice" }, Nicks(Found));
                Assert.Empty(Thrown(from));
            }
        }

        [Fact]
        public void GiftWithoutGoldAndSeventhHobbyAreRefused()
        {
            using (var world = new World())
            {
                var a = world.SignIn("Alice");
                // Bob signs in and leaves, so his profile can still be found while he is offline.
                world.SignInRemote("Bob").GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
                Engine.Run(0.5f);
                int from = Debug.history.Count;
                OpenFoundProfile("Bob");
                Press(Top.GetChild(11));
                // Repeated purchases spend all 100 gold down to 0, and then a purchase is refused
                // with an alert.
                for (int i = 0; i < 11; i++) Press(Top.GetChild(1).GetChild(0).GetChild(0));
                Assert.Equal(0, a.GetComponent<Money>().money);
                Assert.Equal("Недостаточно золота для отправки подарка!", Alert());

                Press("ButtonProfile");
                Press(Top.GetChild(5));
                Press(Top.GetChild(8));
                var hobbies = Top;
                for (int i = 0; i < 7; i++) Press(hobbies.GetChild(2).GetChild(0).GetChild(0));
                // Six hobbies are added and the seventh is refused and logged, while four stay
                // available, so the list held ten.
                Assert.Equal(6, hobbies.GetChild(1).childCount);
                Assert.Equal(4, hobbies.GetChild(2).GetChild(0).childCount);
                Assert.True(World.Logged("Невозможно добавить больше 6 хобби."));
                Assert.Empty(Thrown(from));
            }
        }
    }
}
