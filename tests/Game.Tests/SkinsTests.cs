/*
 * Tests skins end to end: each test writes skin pictures for the game server with
 * World.SkinPicture, signs players in, and drives the my-skins and shop panels through their
 * buttons. Press clicks a Button and then runs the engine so that downloads and previews settle,
 * and World.Press is used where a click must be followed at once by another. Previews are read
 * from SkinNaznachenie on playerTextureCam, and the picture widths set per id show which skin is
 * drawn. Dispose deletes outside.png, which PictureRules writes to the working folder.
 */
using System;
using System.IO;
using System.Linq;
using Mirror;
using NetManager;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>My skins, the skin shop, skins shown on players; the game server reads c:\Skins\ under the working folder.</summary>
    public class SkinsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so the file is
        /// removed after every test; File.Delete does nothing when the file is absent.
        /// </summary>
        public void Dispose() { File.Delete("outside.png"); }

        /// <summary>
        /// Runs the engine for one second by default, so the click's downloads and UI updates
        /// finish before the next assert.
        /// </summary>
        static void Press(Button button, float seconds = 1f) { button.onClick.Invoke(); Engine.Run(seconds); }
        /// <summary>
        /// Yields null when the child has no Button, so a wrong index fails at the click.
        /// </summary>
        static Button Child(GameObject parent, int i) { return parent.transform.GetChild(i).GetComponent<Button>(); }
        /// <summary>
        /// Exact text match over every TextMeshProUGUI found in the scene.
        /// </summary>
        static bool Shown(string text) { return UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Any(t => t.text == text); }
        static SkinNaznachenie Clothes(GameObject go) { return go.GetComponent<SkinNaznachenie>(); }

        [Fact]
        public void MySkinsTryOnAndSave()
        {
            using (var world = new World())
            {
                // Every type gets a picture for id 1, the id a new player wears; jacket 3 is 48
                // wide so that its preview can be told apart by width.
                foreach (var t in World.SkinTypes) World.SkinPicture(t, 1);
                World.SkinPicture("jackets", 3, 48);
                var player = world.SignIn("anna");
                var ui = World.Ui;
                // Taps the floor tile at cell (9, 0); after this and the purchase of jacket 3, the
                // tutorial is at step 1.
                World.Tap(player.GetComponent<IsoTileGenerator>().roomStructure.First(r => r.x == 9 && r.y == 0).object_in_room.transform.position);
                player.GetComponent<ShopSkins>().CmdBuySkin(3);
                Engine.Run(0.5f);
                Assert.Equal(1, player.GetComponent<PlayerTutorial>().id_step);

                Press(ui.button_toggle_my_skins);
                Assert.True(ui.panel_my_skins.activeSelf);
                // Jackets 1 and 3 are listed, and opening the list has cached jacket 3's picture
                // under persistentDataPath/skins/jackets.
                Assert.Equal(2, ui.parent_spisok_my_skins.transform.childCount);
                Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "skins", "jackets", "3.png")));
                // Category button 1 shows trousers, where only id 1 is owned.
                Press(Child(ui.buttonsChangeTypeMySkins, 1));
                Assert.Equal(1, ui.parent_spisok_my_skins.transform.childCount);
                Assert.True(ui.parent_spisok_my_skins.transform.GetChild(0).GetChild(8).gameObject.activeSelf);   // trousers parts
                Press(Child(ui.buttonsChangeTypeMySkins, 0));
                // Tries jacket 3 on the preview (48 wide), while SkinHR keeps jacket 1 until the
                // outfit is saved.
                Press(Child(ui.parent_spisok_my_skins, 1));
                Assert.Equal(48, Clothes(ui.playerTextureCam).spriteRenderersJackets[0].sprite.texture.width);
                Assert.Equal(1, player.GetComponent<SkinHR>().id_jacket);

                // Saving waits 1.5 s, then wears jacket 3, shows the saved message, closes the
                // panel and moves the tutorial to step 2.
                Press(ui.save_skin, 1.5f);
                Assert.Equal(3, player.GetComponent<SkinHR>().id_jacket);
                Assert.True(Shown("Образ сохранен!"));
                Assert.False(ui.panel_my_skins.activeSelf);
                Assert.Equal(2, player.GetComponent<PlayerTutorial>().id_step);
                World.NoException();
            }
        }

        [Fact]
        public void ShopShowsPricesPreviewsAndSells()
        {
            using (var world = new World())
            {
                foreach (var t in World.SkinTypes) World.SkinPicture(t, 1);
                // Jackets 2, 3 and 4 get widths 34, 35 and 36, so the 35 checked below identifies
                // jacket 3.
                foreach (int id in new[] { 2, 3, 4 }) World.SkinPicture("jackets", id, 32 + id);
                foreach (int id in new[] { 5, 6, 7 }) World.SkinPicture("trousers", id);
                var player = world.SignIn("anna");
                var ui = World.Ui;
                var list = ui.parent_spisok_shop_skins.transform;
                var gold = GameObject.Find("TextMoney").GetComponent<TextMeshProUGUI>();

                Press(ui.button_toggle_shop_skins);
                Assert.True(ui.panel_shop_skins.activeSelf);
                // Shop rows are jackets 2, 3 and 4, and the first word of each price text gives
                // 20, 50 and 150.
                Assert.Equal(new[] { "20", "50", "150" }, list.Cast<Transform>().Select(s => s.GetChild(1).GetComponent<TextMeshProUGUI>().text.Split(' ')[0]));
                // Child 20 of a row is its preview button, and row 1 previews jacket 3.
                Press(Child(list.GetChild(1).gameObject, 20));
                Assert.Equal(35, Clothes(ui.playerTextureCam).spriteRenderersJackets[0].sprite.texture.width);

                Press(Child(list.GetChild(2).gameObject, 21));   // 150 gold: not enough
                Assert.Equal((100, "100"), (player.GetComponent<Money>().money, gold.text));
                // Child 21 of row 0 buys jacket 2 for 20: 100 - 20 leaves 80 on the player and in
                // TextMoney.
                Press(Child(list.GetChild(0).gameObject, 21));
                Assert.Equal((80, "80"), (player.GetComponent<Money>().money, gold.text));
                Press(Child(ui.buttonsChangeTypeShopSkins, 1));
                // Trousers 5, 6 and 7 fill the trousers category.
                Assert.Equal(3, list.childCount);
                Assert.True(list.GetChild(0).GetChild(8).gameObject.activeSelf);

                Press(ui.button_toggle_my_skins);
                Assert.Equal(2, ui.parent_spisok_my_skins.transform.childCount);   // jackets 1 and the bought 2
                World.NoException();
            }
        }

        [Fact]
        public void ClothesShownOnPlayersAvatarsAndPreviews()
        {
            using (var world = new World())
            {
                // Pictures with an empty type serve the Skin component: id 1 is 20 wide and id 2
                // is 24 wide.
                foreach (var t in World.SkinTypes) World.SkinPicture(t, 1);
                World.SkinPicture("jackets", 2, 40);
                World.SkinPicture("", 1, 20);
                World.SkinPicture("", 2, 24);
                var carl = world.SignInRemote("carl");
                carl.GetComponent<SkinHR>().CmdChangeSkin(3, "jackets");   // no picture on the server: his avatar is drawn all the same
                // Disconnected, carl stays in the rating as its offline row.
                carl.GetComponent<NetworkIdentity>().connectionToClient.Disconnect();
                var anna = world.SignIn("anna");
                // boris signs in after anna, so his clothes are built on anna's device.
                var boris = world.SignInRemote("boris");
                var ui = World.Ui;

                // boris's clothes on anna's device, cut as SkinHR's slices say
                var b = Clothes(boris);
                Assert.Equal(new Rect(0, 0, 16, 16), b.spriteRenderersJackets[0].sprite.rect);
                Assert.Equal(new Rect(16, 0, 8, 16), b.spriteRenderersJackets[3].sprite.rect);
                Assert.Equal(new Rect(24, 0, 8, 16), b.spriteRenderersTrousers[4].sprite.rect);
                Assert.Equal(new Rect(16, 4, 8, 4), b.spriteRenderersEyes[2].sprite.rect);
                Assert.Equal(new Rect(16, 0, 16, 16), b.hairBackSpriteRenderer.sprite.rect);
                boris.GetComponent<SkinHR>().CmdChangeSkin(2, "jackets");
                Engine.Run(0.5f);
                // Jacket 2 is 40 wide, and slice 2 of the jacket now uses that texture.
                Assert.Equal(40, b.spriteRenderersJackets[2].sprite.texture.width);
                Assert.Equal(20, boris.GetComponent<Skin>().skin.sprite.texture.width);
                boris.GetComponent<Skin>().CmdChangeSkin(2);
                Engine.Run(0.5f);
                Assert.Equal(24, boris.GetComponent<Skin>().skin.sprite.texture.width);

                // avatars of the rich rating: rendered by the avatar camera, online mark for anna and boris only
                var renders = GameObject.Find("CameraAvatarka").GetComponent<Camera>().renders;
                Press(ui.button_open_rating.GetComponent<Button>(), 2f);
                var rows = ui.panel_rating_rich.transform.GetChild(2).Cast<Transform>().ToList();
                Assert.Equal(3, rows.Count);
                // Each row's avatar is a 128-wide texture at full alpha.
                Assert.All(rows, r => Assert.Equal((128, 1f), (r.GetChild(2).GetComponent<RawImage>().texture.width, r.GetChild(2).GetComponent<RawImage>().color.a)));
                Assert.Equal(new[] { true, true, false }, rows.Select(r => r.GetChild(2).GetChild(0).gameObject.activeSelf));
                Assert.Equal(renders + 3, GameObject.Find("CameraAvatarka").GetComponent<Camera>().renders);

                // an id of 0 hides the hat on the full-height preview
                anna.GetComponent<SkinHR>().CmdChangeSkin(0, "hats");
                Press(ui.button_toggle_my_skins);
                Assert.Null(Clothes(ui.playerTextureCam).hatSpriteRenderer.sprite);
                Assert.NotNull(Clothes(ui.playerTextureCam).spriteRenderersJackets[0].sprite);
                var eyes = ui.playerTextureCam.GetComponent<SkinManager>();
                // Buttons 5 and 4 of the panel step the preview's eyes, and the sprites are
                // checked by reference against glazaList.
                Press(Child(ui.panel_my_skins, 5));
                Assert.Same(eyes.glazaList[1], eyes.glaza.sprite);
                Press(Child(ui.panel_my_skins, 4));
                Press(Child(ui.panel_my_skins, 4));
                Assert.Same(eyes.glazaList[2], eyes.glaza.sprite);

                // invisible in the roulette: black, without clothes; the nick is hidden for others only
                boris.GetComponent<ToggleSpisokRoom>().StartRuletka();
                // The local player enters the roulette with the button, and boris through
                // StartRuletka.
                Press(ui.button_start_ruletka.GetComponent<Button>());
                foreach (var p in new[] { anna, boris })
                {
                    Assert.All(p.GetComponent<SkinHR>().body, r => Assert.Equal(Color.black, r.color));
                    Assert.All(p.GetComponent<SkinHR>().clothes, c => Assert.False(c.activeSelf));
                }
                // anna's own nick stays visible on her device, while boris's is hidden.
                Assert.Equal((true, false), (anna.GetComponent<SkinHR>().objectTextNick.activeSelf, boris.GetComponent<SkinHR>().objectTextNick.activeSelf));
                World.NoException();
            }
        }

        [Fact]
        public void CategorySwitchedWhileLoading()
        {
            using (var world = new World())
            {
                foreach (var t in World.SkinTypes) World.SkinPicture(t, 1);
                // Jackets 2 to 4 are 34 to 36 wide and trousers 5 to 7 are 37 to 39 wide, so each
                // preview can be matched to its id.
                for (int id = 2; id <= 7; id++) World.SkinPicture(id < 5 ? "jackets" : "trousers", id, 32 + id);
                var player = world.SignIn("anna");
                var ui = World.Ui;
                player.GetComponent<ShopSkins>().CmdBuySkin(2);
                player.GetComponent<ShopSkins>().CmdBuySkin(5);

                // my skins opened on jackets and switched to trousers at once: the trousers only, each bound to its id
                World.Press(ui.button_toggle_my_skins);
                Press(Child(ui.buttonsChangeTypeMySkins, 1));
                // Trousers 1 and 5 only; no jacket entry is left from the first load.
                Assert.Equal(2, ui.parent_spisok_my_skins.transform.childCount);
                // Child 1 is trousers 5, so saving wears it.
                Press(Child(ui.parent_spisok_my_skins, 1));
                Press(ui.save_skin, 1.5f);
                Assert.Equal(5, player.GetComponent<SkinHR>().id_trousers);

                // the same in the shop: each Show button previews its own skin
                var cam = Clothes(ui.playerTextureCam);
                World.Press(ui.button_toggle_shop_skins);
                Press(Child(ui.buttonsChangeTypeShopSkins, 1));
                foreach (Transform s in ui.parent_spisok_shop_skins.transform)
                {
                    // Child 5 shows a jacket picture when it is active, and otherwise child 10
                    // holds the trousers picture; its width must match the first renderer of that
                    // kind on the preview.
                    Press(Child(s.gameObject, 20));
                    bool j = s.GetChild(5).gameObject.activeSelf;
                    Assert.Equal(s.GetChild(j ? 5 : 10).GetComponent<Image>().sprite.texture.width, (j ? cam.spriteRenderersJackets : cam.spriteRenderersTrousers)[0].sprite.texture.width);
                }
                World.NoException();
            }
        }

        [Fact]
        public void PictureRules()
        {
            using (var world = new World())
            {
                foreach (var t in World.SkinTypes) World.SkinPicture(t, 1);
                // Jacket 3 gets a file that is not a PNG.
                World.SkinPicture("jackets", 3, png: false);
                foreach (int id in new[] { 6, 7 }) World.SkinPicture("trousers", id);
                // A 32 by 16 PNG in the working folder, outside c:\Skins\, so it can be reached
                // only by a path that climbs out.
                File.WriteAllBytes("outside.png", World.Png(32, 16));
                var player = world.SignIn("anna");
                var ui = World.Ui;

                // a path outside c:\Skins\ is not read
                player.GetComponent<MySkins>().CmdNeedImage("../../outside", "jackets");
                // No outside.png anywhere under persistentDataPath shows the request was not
                // served.
                Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "outside.png", SearchOption.AllDirectories));

                // jacket 2 has no picture on the server, jacket 3 is no PNG: my skins shows jacket 1 only
                player.GetComponent<ShopSkins>().CmdBuySkin(2);
                player.GetComponent<ShopSkins>().CmdBuySkin(3);
                Press(ui.button_toggle_my_skins);
                // Only jacket 1 is listed, and jacket 2 left no cached file.
                Assert.Equal(1, ui.parent_spisok_my_skins.transform.childCount);
                Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "skins", "jackets", "2.png")));

                // worn, the non-PNG jacket is not shown: the jacket 1 stays
                var jacket = Clothes(player).spriteRenderersJackets[0].sprite;
                player.GetComponent<SkinHR>().CmdChangeSkin(3, "jackets");
                Engine.Run(0.5f);
                // The same sprite object is still there, so the worn jacket was not replaced.
                Assert.Same(jacket, Clothes(player).spriteRenderersJackets[0].sprite);

                // trousers 5 has no picture on the server: the shop lists 6 and 7
                Press(ui.button_toggle_shop_skins);
                Press(Child(ui.buttonsChangeTypeShopSkins, 1));
                // Trousers 6 and 7 only.
                Assert.Equal(2, ui.parent_spisok_shop_skins.transform.childCount);
                World.NoException();
            }
        }
    }
}
