// Stand-in for the Unity prefabs of the game, which are not in the repository: the player with all its components
// and children, the casino-room game objects, the mini-game manager, the floor tiles and objects of the room builder,
// and the UI prefabs that the scripts instantiate. Data that Unity keeps in these assets (tutorial texts, hobby names,
// skin slice rectangles, tile ids) is set here in its plainest form.
using System.Collections.Generic;
using System.Linq;
using Mirror;
using NetManager;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes
{
    public static partial class GameScenes
    {
        /// <summary>Gift ids 0..5: the buttons of the gift shop panel and PanelPlayer.sprites_podarki.</summary>
        const int GiftCount = 6;
        const float TileW = 11.27f, TileH = 5.37f;   // IsoTileGenerator.tileSize

        static readonly string[] TutorialTexts =
        {
            "Добро пожаловать!\\nКоснитесь пола, чтобы пройти по комнате.",
            "Откройте гардероб, выберите образ и сохраните его.",
            "Включите режим строительства, поставьте пол и выключите режим, чтобы сохранить комнату.",
            "Откройте магазин образов: там продаются новые образы за золото.",
            "Откройте профиль игрока и зайдите к нему в комнату.",
            "Откройте свой профиль, отредактируйте его и сохраните.",
            "Обучение пройдено! Приятной игры!",
        };

        static readonly List<string> Hobbies = new List<string>
        {
            "Музыка", "Спорт", "Игры", "Кино", "Книги", "Путешествия", "Рисование", "Танцы", "Кулинария", "Фотография",
        };

        /// <summary>Room-builder objects (ObjectForBuildBlock): id, width, height. Id 16 is the chair the player sits on.</summary>
        static readonly (int id, int w, int h)[] Blocks = { (1, 1, 1), (2, 2, 1), (3, 2, 2), (4, 1, 2), (16, 1, 1) };

        static Kit BuildPrefabs()
        {
            var kit = new Kit { avatarTexture = new RenderTexture(128, 128, 24) };

            // ---- UI prefabs ----
            // chat line: text; 0 background, 1 frame, 2 avatar, 3 button to the profile
            GameObject chatLine = Prefab("ChatMessage", r =>
            {
                r.AddComponent<TextMeshProUGUI>();
                Img("Bg", r); Img("Frame", r); AvatarImg("Avatar", r); Btn("ButtonProfile", r);
            });
            // bubble over the head: image; 0 text
            GameObject bubble = Prefab("MessageNadGolovoy", r => { r.AddComponent<Image>(); Label("Text", r); });
            GameObject sms = Prefab("Sms", r => r.AddComponent<TextMeshProUGUI>());
            GameObject sobesednik = Prefab("Sobesednik", PlayerRow);
            GameObject richRow = Prefab("RatingRichRow", PlayerRow);
            GameObject foundRow = Prefab("PlayerVSpiskeFind", PlayerRow);
            GameObject listRow = Prefab("PlayerVSpiske", PlayerRow);
            // alert: button; 0 text, 1 avatar frame (off), 2 avatar
            GameObject alert = Prefab("Alert", r => { AsBtn(r); Label("Text", r); Img("AvatarFrame", r, false); AvatarImg("Avatar", r); });
            GameObject plusMoney = Prefab("InfoPlusMoney", r => { r.AddComponent<Image>(); Label("Text", r); });
            // flying coin: 0 the "+sum" sign with 0 its text; flying heart
            GameObject coin = Prefab("ProjectileMoney", r =>
            {
                r.AddComponent<SpriteRenderer>().sprite = Blank();
                r.AddComponent<ProjectileMovement>();
                Label("Text", Node("AlertMoneyPlus", r));
            });
            GameObject heart = Prefab("ProjectileLike", r => { r.AddComponent<SpriteRenderer>().sprite = Blank(); r.AddComponent<ProjectileMovement>(); });
            GameObject moveMetka = Prefab("MoveMetka", r => r.AddComponent<SpriteRenderer>().sprite = Blank());
            GameObject tutorial = Prefab("PanelTutorial", r => { r.AddComponent<Image>(); Btn("ButtonClose", r, "OK"); Label("Text", r); });
            // its OK button (child 0) shows 2 s after the panel (SetActiveTrue) and closes the panel
            GameObject tutorialOk = tutorial.transform.GetChild(0).gameObject;
            tutorialOk.SetActive(false);
            tutorial.AddComponent<SetActiveTrue>().objectt = tutorialOk;
            var tutorialClose = tutorialOk.AddComponent<ClosePanel>();
            tutorialClose.panel = tutorial;
            UnityEventTools.AddPersistentListener(B(tutorialOk).onClick, tutorialClose.VoidClosePanel);
            GameObject card = Prefab("CardButton", r => { AsBtn(r); Label("Text", r); });
            GameObject buildButton = Prefab("ButtonObjectForBuild", r => { AsBtn(r); Img("Icon", r); });
            kit.cloud = Prefab("Cloud", r => { r.AddComponent<SpriteRenderer>().sprite = Blank(); r.AddComponent<Cloud>(); });

            // skin slot of the wardrobe and the shop: button; 0 background, 1 price, 2 mark,
            // 3-7 jacket parts, 8-12 trousers parts, 13 hat, 14-17 eyes, 18-19 hair halves (all off), 20 try on, 21 buy (off)
            GameObject skinSlot = Prefab("SkinInShop", r =>
            {
                AsBtn(r);
                Img("Bg", r); Label("Price", r); Img("Galochka", r);
                for (int i = 3; i <= 19; i++) Img("Part" + i, r, false);
                Btn("ButtonShow", r, "ПРИМЕРИТЬ", false);
                Btn("ButtonBuy", r, "КУПИТЬ", false);
            });

            // profile: 0 close all, 1 nick, 2 friends, 3 subscriptions, 4 subscribers (buttons with text 0), 5 subscribe/edit,
            // 6 close, 7 status, 8 avatar, 9 to the room, 10 write (off), 11 gift (off), 12 gifts (off), 13 online,
            // 14 country (0 label, 1 flag, 2 name), 15 hobbies (0 label, 1 text)
            GameObject profile = Prefab("PanelProfile", r =>
            {
                r.AddComponent<Image>();
                Btn("ButtonCloseAll", r, "×"); Label("Nick", r);
                Btn("ButtonFriends", r, ""); Btn("ButtonPodpiski", r, ""); Btn("ButtonPodpischiki", r, "");
                Btn("ButtonInteractive", r, ""); Btn("ButtonClose", r, "<"); Label("Status", r); AvatarImg("Avatar", r);
                Btn("ButtonToRoom", r, "В КОМНАТУ"); Btn("ButtonWrite", r, "НАПИСАТЬ", false);
                Btn("ButtonGift", r, "ПОДАРИТЬ", false); Btn("ButtonPodarki", r, "", false); Label("Online", r);
                var country = Node("Country", r); Label("Label", country, "Страна"); Img("Flag", country); Label("Name", country, "Не указана");
                var hobbies = Node("Hobbies", r); Label("Label", hobbies, "Интересы"); Label("Text", hobbies);
            });
            GameObject spisokPlayer = Prefab("PanelSpisokPlayer", ListPanel);
            GameObject spisokPodarkov = Prefab("PanelSpisokPodarkov", ListPanel);
            GameObject podarok = Prefab("PodarokVSpiske", r => { Img("Picture", r); Label("Text", r); });
            Sprite[] giftSprites = Enumerable.Range(0, GiftCount).Select(i => Sprite.Create(new Texture2D(16, 16), new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f))).ToArray();
            // gift shop: a list panel whose content holds one button per gift (the button's index is the gift id)
            GameObject shopPodarkov = Prefab("PanelSpisokShopPodarkov", r =>
            {
                ListPanel(r);
                GameObject content = r.transform.GetChild(1).GetChild(0).gameObject;
                for (int i = 0; i < GiftCount; i++)
                    Img("Picture", Btn("Podarok" + i, content)).GetComponent<Image>().sprite = giftSprites[i];
            });
            // edit profile: 0 close all, 1 title, 2 status input, 3 save, 4 close, 5 caption, 6 country button,
            // 7 country (0 label, 1 flag, 2 name), 8 hobbies button
            GameObject editProfile = Prefab("PanelEditProfile", r =>
            {
                r.AddComponent<Image>();
                Btn("ButtonCloseAll", r, "×"); Label("Title", r, "РЕДАКТИРОВАНИЕ"); Field("InputStatus", r);
                Btn("ButtonSave", r, "СОХРАНИТЬ"); Btn("ButtonClose", r, "<"); Label("Caption", r, "Страна и интересы");
                Btn("ButtonCountry", r, "СТРАНА");
                var country = Node("Country", r); Label("Label", country, "Страна"); Img("Flag", country); Label("Name", country, "Не указана");
                Btn("ButtonHobbies", r, "ИНТЕРЕСЫ");
            });
            // country choice: FlagDisplay; 0 title, 1 close, 2 scroll (0 content), 3 confirm. Flag button: 0 flag, 1 name
            GameObject selectCountry = Prefab("PanelSelectCountry", r =>
            {
                r.AddComponent<Image>(); r.AddComponent<FlagDisplay>();
                Label("Title", r, "Выберите страну"); Btn("ButtonClose", r, "×"); Scroll("Scroll", r); Btn("ButtonOk", r, "ГОТОВО");
            });
            GameObject flagButton = Prefab("FlagButton", r => { AsBtn(r); Img("Flag", r); Label("Name", r); });
            // hobbies choice: SelectHobbies; 0 title, 1 chosen, 2 scroll (0 content), 3 save.
            // Chosen hobby: 0 text, 1 remove button. Hobby of the list: button; 0 text
            GameObject chosenHobby = Prefab("VibrannoeHobbi", r => { r.AddComponent<Image>(); Label("Text", r); Btn("ButtonRemove", r, "×"); });
            GameObject listHobby = Prefab("HobbiVSpiske", r => { AsBtn(r); Label("Text", r); });
            GameObject selectHobbies = Prefab("PanelSelectHobbies", r =>
            {
                r.AddComponent<Image>();
                var sh = r.AddComponent<SelectHobbies>();
                sh.prefab_vibrannoe_hobbi = chosenHobby;
                sh.prefab_hobbi_v_spiske = listHobby;
                sh.all_hobbies = new List<string>(Hobbies);
                sh.maxHobbies = 6;
                Label("Title", r, "Интересы"); Node("Chosen", r); Scroll("Scroll", r); Btn("ButtonSave", r, "СОХРАНИТЬ");
            });

            // ---- room builder: floor tiles (ids 1..10; 10 is the casino/roulette floor) and objects ----
            var floors = new List<ObjectForBuild>();
            for (int id = 1; id <= 10; id++)
                floors.Add(new ObjectForBuild { id_object = id, prefab_object = Prefab("Pol" + id, r =>
                {
                    Tile(r, new Vector2(TileW, TileH), Vector2.zero);
                    r.GetComponent<SpriteRenderer>().sortingOrder = -5;   // the floor is drawn under the room's objects (BuildRezhim puts a laid tile back to -5)
                }) });
            var blocks = new List<ObjectForBuildBlock>();
            foreach (var (id, w, h) in Blocks)
                blocks.Add(new ObjectForBuildBlock
                {
                    id_object = id, width = w, height = h,
                    prefab_object = Prefab("Object" + id, r =>
                    {
                        Tile(r, new Vector2(TileW * (w + h) / 2, 10f), new Vector2(0f, 5f));
                        if (id == 16) Node("SitPoint", r).transform.localPosition = new Vector3(0f, 3f, 0f);
                    }),
                });

            // ---- network objects ----
            GameObject GameTable(string name, System.Action<GameObject> add) => Prefab(name, r =>
            {
                r.tag = "Game";
                r.AddComponent<NetworkIdentity>(); r.AddComponent<NetworkMatch>();
                Tile(r, new Vector2(10f, 10f), new Vector2(0f, 5f));
                add(r);
            });
            // the room's bet table is placed at the origin, as the players are: its collider stands on the floor's cell (1, 7), clear of them
            kit.miniGameManager = GameTable("MiniGameManager", r => r.AddComponent<MiniGameManager>());
            kit.miniGameManager.GetComponent<BoxCollider2D>().offset = new Vector2(-3f * TileW, 5f - 4f * TileH);
            kit.casino = GameTable("CasinoObject", r => r.AddComponent<CasinoObject>());
            kit.findPara = GameTable("FindParaObject", r => r.AddComponent<FindParaObject>().cardButtonPrefab = card);
            kit.victorina = GameTable("VictorinaObject", r => r.AddComponent<VictorinaObject>());
            kit.english = GameTable("EnglishObject", r => r.AddComponent<EnglishObject>());

            // ---- the player: 0 body, 1 nick, 2 chat bubbles over the head, 3 speaking mark (off) ----
            kit.player = Prefab("Player", r =>
            {
                r.tag = "Player";
                r.AddComponent<NetworkIdentity>();
                r.AddComponent<NetworkMatch>();
                Animator animator = r.AddComponent<Animator>();
                var box = r.AddComponent<BoxCollider2D>();
                box.size = new Vector2(6f, 20f);
                box.offset = new Vector2(0f, 10f);
                AudioSource audio = r.AddComponent<AudioSource>();

                GameObject body = Node("Body", r);
                GameObject nick = Label("Nick", r);
                nick.transform.localPosition = new Vector3(0f, 22f, 0f);
                GameObject bubbles = Node("ChatNadGolovoy", r);
                bubbles.transform.localPosition = new Vector3(0f, 26f, 0f);
                GameObject speaking = Img("SpeakerIndicator", r, false);
                var (parts, clothes) = Mannequin(r, body);

                r.AddComponent<PlayerNick>().text_nick = Tmp(nick);

                var money = r.AddComponent<Money>();
                money.prefabInfoPlusMoney = plusMoney;
                money.audioSource = audio;

                var skin = r.AddComponent<SkinHR>();
                skin.body = parts;
                skin.clothes = clothes;
                skin.renderTextureAvatarka = kit.avatarTexture;
                skin.originalSprite = Blank();
                skin.objectTextNick = nick;
                // slices of a skin picture (at least 32×16): jackets and trousers 0 body, 1-2 sleeves/legs; eyes 4 parts
                skin.sliceOffsetsJackets = new[] { new Vector2(0, 0), new Vector2(16, 0), new Vector2(24, 0) };
                skin.sliceSizesJackets = new[] { new Vector2(16, 16), new Vector2(8, 16), new Vector2(8, 16) };
                skin.sliceOffsetsTrousers = new[] { new Vector2(0, 0), new Vector2(16, 0), new Vector2(24, 0) };
                skin.sliceSizesTrousers = new[] { new Vector2(16, 16), new Vector2(8, 16), new Vector2(8, 16) };
                skin.sliceOffsetsEyes = new[] { new Vector2(0, 0), new Vector2(8, 0), new Vector2(16, 0), new Vector2(24, 0) };
                skin.sliceSizesEyes = new[] { new Vector2(8, 8), new Vector2(8, 8), new Vector2(8, 8), new Vector2(8, 8) };

                r.AddComponent<ToggleSpisokRoom>();

                var iso = r.AddComponent<IsoTileGenerator>();
                iso.tileTravaPrefab = floors[0].prefab_object;
                iso.tilePesokPrefab = floors[1].prefab_object;
                iso.numRows = iso.numColumns = 10;
                iso.tileSize = new Vector2(TileW, TileH);
                iso.roomStructure = new List<RoomObject>();
                iso.roomStructureBlocks = new List<RoomObjectBlock>();

                r.AddComponent<PlayerStartGame>();

                var mySkins = r.AddComponent<MySkins>();
                mySkins.prefab_skin_in_shop = skinSlot;
                var shopSkins = r.AddComponent<ShopSkins>();
                shopSkins.prefab_skin_in_shop = skinSlot;
                r.AddComponent<Skin>().skin = parts[1];   // the single-sprite skin (c:\Skins\<id>.png)

                var pp = r.AddComponent<PanelPlayer>();
                pp.prefab_money = coin;
                pp.prefab_like = heart;
                pp.sprites_podarki = giftSprites;
                pp.prefab_panel_profile = profile;
                pp.prefab_button_player_v_spiske = listRow;
                pp.prefab_panel_spisok_player = spisokPlayer;
                pp.prefab_panel_spisok_shop_podarkov = shopPodarkov;
                pp.prefab_panel_spisok_podarkov = spisokPodarkov;
                pp.prefab_podarok_v_spiske = podarok;
                pp.prefab_panel_edit_profile = editProfile;
                pp.flagButtonPrefab = flagButton;
                pp.prefab_panel_select_country = selectCountry;
                pp.prefab_panel_select_hobbies = selectHobbies;

                r.AddComponent<PlayerMiniGame>();

                var ls = r.AddComponent<PlayerLS>();
                ls.prefab_sobesednik = sobesednik;
                ls.prefab_sms = sms;

                var playerAlert = r.AddComponent<PlayerAlert>();
                playerAlert.alertPrefab = alert;
                playerAlert.audioSource = audio;
                playerAlert.alertDistance = 500f;

                var chat = r.AddComponent<PlayerChat>();
                chat.message_prefab = chatLine;
                chat.prefab_message_nad_golovoy = bubble;
                chat.panelChatNadGolovoy = bubbles;
                chat.chatBubbles = new List<RectTransform>();
                chat.audioSource = audio;

                r.AddComponent<PlayerAnimations>();

                var movement = r.AddComponent<PlayerMovement>();
                movement.body = body.transform;
                movement.prefa_move_metka = moveMetka;
                movement.animator = animator;
                movement.footstepSoundSource = audio;

                var tutorialScript = r.AddComponent<PlayerTutorial>();
                tutorialScript.text_tutorial = (string[])TutorialTexts.Clone();
                tutorialScript.prefab_panel_tutorial = tutorial;

                r.AddComponent<DailyNargada>();
                r.AddComponent<RatingRich>().prefab_sobesednik = richRow;

                var find = r.AddComponent<FindPlayers>();
                find.player_v_spiske = foundRow;
                find.prefab_spisok_hibbies = selectHobbies;

                var build = r.AddComponent<BuildRezhim>();
                build.prefab_button_object_for_build = buildButton;
                build.prefab_button_change_type_build = buildButton;
                build.objects_for_build = floors;
                build.objects_for_build_blocks = blocks;

                r.AddComponent<PlayerGameObjectInteractive>();
                r.AddComponent<MySpeakerIndicator>()._indicator = speaking;
                r.AddComponent<OpenProfile>();
                r.AddComponent<Dissonance.Integrations.MirrorIgnorance.MirrorIgnorancePlayer>();   // its IDissonancePlayer
            });
            return kit;
        }
    }
}
