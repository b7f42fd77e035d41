// Stand-in for the Unity scene files "Auth" and "GameScene", which are not in the repository: the builders that
// SceneManager runs when a scene loads, creating the objects the scripts find by name, get handed through
// ManagerNaznacheniya, or reach with GetChild. Buttons that Unity wires in the inspector are wired here.
// Names shared by both scenes in Unity ("EventSystem", the camera) get a name of their own in GameScene.
using System.Collections.Generic;
using Dissonance;
using NetManager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Scenes
{
    public static partial class GameScenes
    {
        static Camera OrthoCamera(string name, Vector3 position, float size)
        {
            GameObject go = Node(name, null);
            go.transform.position = position;
            var cam = go.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = size;
            return cam;
        }

        // ---------------- Auth ----------------

        static void BuildAuth(Kit kit)
        {
            OrthoCamera("Main Camera", new Vector3(0f, 0f, -10f), 60f).gameObject.tag = "MainCamera";
            Node("EventSystem", null).AddComponent<EventSystem>();

            GameObject canvas = Node("AuthCanvas", null);
            canvas.AddComponent<Canvas>();
            GameObject panel = Img("PanelAuth", canvas);
            GameObject nick = Field("InputNick", panel);
            GameObject pass = Field("InputPass", panel);
            GameObject signIn = Btn("ButtonAuth", panel, "ВОЙТИ");
            GameObject answer = Label("OtvetAuthText", panel);
            GameObject update = Img("PanelDownloadUpdate", canvas, false);
            Label("Text", update, "Вышла новая версия игры. Скачайте её, чтобы играть дальше.");
            GameObject download = Btn("ButtonDownload", update, "СКАЧАТЬ");

            var sendNick = Node("SendNick", canvas).AddComponent<SendNick>();
            sendNick.inputNick = nick.GetComponent<TMP_InputField>();
            sendNick.inputPass = pass.GetComponent<TMP_InputField>();
            sendNick.panel_canvas = panel;
            sendNick.otvetAuthText = Tmp(answer);
            sendNick.panel_download_update = update;
            sendNick.urlToOpen = "https://downloads.example/game";
            B(signIn).onClick.AddListener(sendNick.SendAuthVoid);
            B(download).onClick.AddListener(sendNick.OpenURLInBrowser);

            // the game server / client; domen is left as it is: the host points it at the backend
            var manager = Node("NetworkManager", null).AddComponent<CustomNetworkManager>();
            manager.playerPrefab = kit.player;
            manager.prefab_mini_game_manager = kit.miniGameManager;
            manager.casino_object_prefab = kit.casino;
            manager.find_para_object_prefab = kit.findPara;
            manager.viktorina_prefab = kit.victorina;
            manager.english_prefab = kit.english;
            manager.version = 0f;
        }

        // ---------------- GameScene ----------------

        static void BuildGame(Kit kit)
        {
            var m = Node("ManagerNaznacheniya", null).AddComponent<ManagerNaznacheniya>();
            Node("ManagerBottomPanel", null).AddComponent<ManagerBottomPanel>();
            Node("GameEventSystem", null).AddComponent<EventSystem>();

            // the game camera (Camera.main once PlayerStartGame switched the Auth camera off)
            Camera cam = OrthoCamera("GameCamera", new Vector3(0f, -25f, -10f), 60f);
            cam.gameObject.tag = "MainCamera";
            cam.gameObject.AddComponent<CameraController>().cam = cam;
            m.gameCamera = cam.gameObject;

            Node("ParentMap", null);

            // the dressed body that avatars are drawn from, far from the map, and its camera
            GameObject avatarBody = Node("PlayerAvatarCam", null);
            avatarBody.transform.position = new Vector3(1000f, 0f, 0f);
            Mannequin(avatarBody, avatarBody);
            m.playerAvatarCam = avatarBody;
            OrthoCamera("CameraAvatarka", new Vector3(1000f, 10f, -10f), 15f).targetTexture = kit.avatarTexture;
            // the full-height body of the wardrobe, shop and profile (PanelPlayer.Start switches it on)
            GameObject fullBody = Node("PlayerTextureCam", null, false);
            fullBody.transform.position = new Vector3(2000f, 0f, 0f);
            Mannequin(fullBody, fullBody);
            m.playerTextureCam = fullBody;

            GameObject voice = Node("DissonanceSetup", null);
            voice.AddComponent<DissonanceComms>();
            Node("VoiceBroadcastTrigger", voice).AddComponent<VoiceBroadcastTrigger>();
            Node("VoiceReceiptTrigger", voice).AddComponent<VoiceReceiptTrigger>();

            GameObject clouds = Node("CloudManager", null);
            clouds.transform.position = new Vector3(-100f, 0f, 0f);
            var cloudManager = clouds.AddComponent<CloudManager>();
            cloudManager.cloudPrefab = kit.cloud;
            cloudManager.minY = -40f;
            cloudManager.maxY = 10f;

            GameObject ui = Node("Canvas", null);
            m.gameCanvas = ui.AddComponent<Canvas>();

            // bottom panel and money
            GameObject bottom = Node("BottomPanel", ui);
            Btn("ButtonProfile", bottom, "ПРОФИЛЬ");
            Btn("ButtonMap", bottom, "КАРТА");
            m.button_open_ls = Btn("ButtonLs", bottom, "СООБЩЕНИЯ");
            m.button_toggle_my_skins = B(Btn("ButtonMySkins", bottom, "ГАРДЕРОБ"));
            m.button_toggle_shop_skins = B(Btn("ButtonShopSkins", bottom, "МАГАЗИН"));
            m.button_toggle_rezhim_build = Btn("ButtonRezhimBuild", bottom, "СТРОИТЬ");
            m.button_open_rating = Btn("ButtonOpenRating", bottom, "БОГАЧИ");
            m.button_open_find_players = B(Btn("ButtonOpenFindPlayers", bottom, "ПОИСК"));
            m.button_get_daily_nagrada = Btn("ButtonDailyNagrada", bottom, "НАГРАДА", false);
            GameObject openRooms = Btn("ButtonSpisokRoom", bottom, "КУДА ПОЙТИ");
            GameObject openAnimations = Btn("ButtonAnimations", bottom, "ДЕЙСТВИЯ");
            Label("TextMoney", Btn("BgMoney", ui), "0");

            // where to go: ToggleSpisokRoom.CloseSpisokRoom closes the parent of the roulette button
            GameObject rooms = Img("PanelSpisokRoom", ui, false);
            CloseBtn(rooms);
            m.button_start_ruletka = Btn("ButtonStartRuletka", rooms, "РУЛЕТКА");
            m.button_start_casino = Btn("ButtonStartCasino", rooms, "КАЗИНО");
            B(openRooms).onClick.AddListener(() => rooms.SetActive(true));
            m.button_stop_ruletka = Btn("ButtonStopRuletka", ui, "ОСТАНОВИТЬ", false);
            m.button_like_ruletka = Btn("ButtonLikeRuletka", ui, "ЛАЙК", false);

            // animations: 0 hug, 1 dance
            GameObject animations = Img("ParentButtonsAnimations", ui, false);
            Btn("ButtonObnimanie", animations, "ОБНЯТЬ");
            Btn("ButtonDance", animations, "ТАНЦЕВАТЬ");
            m.parent_buttons_animations = animations.transform;
            B(openAnimations).onClick.AddListener(() => animations.SetActive(!animations.activeSelf));

            // build mode: its buttons (off) and the list of objects: 0 content, 1 floors, 2 objects
            m.button_ustanovka_object = Btn("ButtonUstanovkaObject", ui, "ПОСТАВИТЬ", false);
            m.button_toggle_brush = Btn("ButtonToggleBrush", ui, "КИСТЬ", false);
            m.button_delete_object = Btn("ButtonDeleteObject", ui, "УБРАТЬ", false);
            m.button_rotate_object_build = Btn("ButtonRotateObject", ui, "ПОВЕРНУТЬ", false);
            GameObject objects = Img("PanelSpisokObjects", ui, false);
            Node("Content", objects);
            Btn("ButtonPol", objects, "ПОЛ");
            Btn("ButtonObjects", objects, "ОБЪЕКТЫ");
            m.panel_spisok_objects = objects;

            // chat: 0 messages, 1 input, 2 send, 3 new-message mark (off), 4 open, 5 close (off)
            GameObject chat = Img("PanelChat", ui);
            GameObject chatContent = Node("ChatContent", chat);
            m.inputChat = Field("InputChat", chat).GetComponent<TMP_InputField>();
            m.buttonSendChat = B(Btn("ButtonSendChat", chat, ">"));
            m.alertChat = Img("AlertChat", chat, false);
            m.panelChat = chatContent;
            GameObject toggleChat = Btn("ButtonToggleChat", chat, "ЧАТ");
            GameObject closeChat = Btn("ButtonCloseChat", chat, "×", false);
            var chatAnimation = chat.AddComponent<ChatPanelAnimation>();
            chatAnimation.panelTransform = chat.GetComponent<RectTransform>();
            chatAnimation.toggleButton = B(toggleChat);
            chatAnimation.button_close_chat = closeChat;
            chatAnimation.panelChat = chatContent.GetComponent<RectTransform>();
            B(closeChat).onClick.AddListener(chatAnimation.ToggleChat);

            // wardrobe and shop: 0 close, 1 scroll (0 content), 2 the five type buttons, (wardrobe) 3 save
            GameObject SkinsPanel(string name, out GameObject content, out GameObject types)
            {
                GameObject panel = Img(name, ui, false);
                CloseBtn(panel);
                content = Scroll("Scroll", panel).transform.GetChild(0).gameObject;
                types = Node("ButtonsType", panel);
                foreach (string type in new[] { "КОФТЫ", "ШТАНЫ", "ШАПКИ", "ГЛАЗА", "ПРИЧЕСКИ" }) Btn("Button" + type, types, type);
                return panel;
            }
            m.panel_my_skins = SkinsPanel("PanelMySkins", out m.parent_spisok_my_skins, out m.buttonsChangeTypeMySkins);
            m.save_skin = B(Btn("ButtonSaveSkin", m.panel_my_skins, "СОХРАНИТЬ"));
            // 4-5 the eye buttons of the full-height body (SkinManager cycles its eyes)
            var glaza = fullBody.AddComponent<SkinManager>();
            glaza.glaza = fullBody.GetComponent<SkinNaznachenie>().spriteRenderersEyes[0];
            glaza.glazaList = new[] { Blank(), Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f)), Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f)) };
            B(Btn("ButtonGlazaLeft", m.panel_my_skins, "<")).onClick.AddListener(glaza.ChangeGlazaLeft);
            B(Btn("ButtonGlazaRight", m.panel_my_skins, ">")).onClick.AddListener(glaza.ChangeGlazaRight);
            m.panel_shop_skins = SkinsPanel("PanelShopSkins", out m.parent_spisok_shop_skins, out m.buttonsChangeTypeShopSkins);

            // the tapped player: 0 close, 1 nick, 2 caption, 3 gold slider (text child), 4 caption, 5 send gold,
            // 6 profile, 7 caption, 8 avatar, 9 like
            GameObject panelPlayer = Img("PanelPlayer", ui, false);
            CloseBtn(panelPlayer);
            m.textNickPanelPlayer = Tmp(Label("Nick", panelPlayer));
            Label("CaptionMoney", panelPlayer, "Передать золото");
            GameObject sliderGo = Node("SliderMoney", panelPlayer);
            var slider = sliderGo.AddComponent<Slider>();
            slider.minValue = 1f;
            slider.maxValue = 100f;
            slider.wholeNumbers = true;
            slider.value = 1f;
            m.sliderValueDisplay = sliderGo.AddComponent<SliderValueDisplay>();
            m.sliderValueDisplay.slider = slider;
            m.sliderValueDisplay.text = Tmp(Label("Sum", sliderGo, "1"));
            Label("CaptionSum", panelPlayer, "золота");
            Btn("ButtonSendMoney", panelPlayer, "ПЕРЕДАТЬ");
            Btn("ButtonOpenProfile", panelPlayer, "ПРОФИЛЬ");
            Label("CaptionLike", panelPlayer, "Нравится?");
            AvatarImg("Avatar", panelPlayer);
            Btn("ButtonLike", panelPlayer, "ЛАЙК");
            m.panelPlayer = panelPlayer;

            m.parent_profile_panel = Node("ParentProfilePanel", ui, false);

            // messages: 0 conversations (0 title, 1 content), 1 conversation (off: 0 close, 1 content, 2 input, 3 send)
            GameObject ls = Img("ParentLs", ui, false);
            GameObject sobesedniki = Img("PanelSobesedniki", ls);
            Label("Title", sobesedniki, "Сообщения");
            Node("Content", sobesedniki);
            GameObject perepiska = Img("PanelPerepiska", ls, false);
            Btn("ButtonClose", perepiska, "<");
            Node("Content", perepiska);
            Field("InputSms", perepiska);
            Btn("ButtonSendSms", perepiska, ">");
            m.parent_ls = ls;
            m.panel_sobesedniki = sobesedniki;
            m.panel_perepiska = perepiska;
            // the dialog's back button: CloseDialog, wired in the inspector (PlayerStartGame adds ClosePerepiska to it)
            B(perepiska.transform.GetChild(0).gameObject).onClick.AddListener(Object.FindObjectOfType<ManagerBottomPanel>().CloseDialog);

            // casino table and room bet game: 0 text, 1 close, 2 play, 3 bet (0 label, 1 input), 4 coin front,
            // 5 coin back, 6 side (0 label, 1 blue, 2 green)
            GameObject miniGame = Img("PanelMiniGame", ui, false);
            Label("Text", miniGame);
            CloseBtn(miniGame);
            Btn("ButtonSpin", miniGame, "ИГРАТЬ");
            GameObject stavka = Node("Stavka", miniGame);
            Label("Label", stavka, "Ставка");
            Field("InputStavka", stavka);
            m.frontImage = Img("CoinFront", miniGame).GetComponent<Image>();
            m.backImage = Img("CoinBack", miniGame).GetComponent<Image>();
            GameObject side = Node("Storona", miniGame);
            Label("Label", side, "Сторона");
            Btn("ButtonBlue", side);
            Btn("ButtonGreen", side);
            m.panel_mini_game = miniGame;

            // find the pairs: 0 close, 1 title, 2 cards, 3 text, 4 join, 5 whose turn, 6-7 players (0 avatar), 8-9 scores
            GameObject findPara = Img("PanelFindParaGame", ui, false);
            CloseBtn(findPara);
            Label("Title", findPara, "Найди пару");
            Node("Cards", findPara, false);
            Label("Text", findPara);
            Btn("ButtonInteractive", findPara, "ИГРАТЬ");
            Label("Hod", findPara, "", false);
            AvatarImg("Avatar", Node("Player1", findPara, false));
            AvatarImg("Avatar", Node("Player2", findPara, false));
            Label("Score1", findPara, "0", false);
            Label("Score2", findPara, "0", false);
            m.panel_find_para_game = findPara;

            // quiz and English game: 0 close, 1 text, 2 answer, 3 send, 4 top, 5 top panel (off: 0 close, 1 title, 2 frame, 3 text)
            GameObject QuizPanel(string name, string title)
            {
                GameObject panel = Img(name, ui, false);
                CloseBtn(panel);
                Label("Text", panel);
                Field("InputOtvet", panel);
                Btn("ButtonOtvet", panel, "ОТВЕТИТЬ");
                Btn("ButtonTop", panel, "ТОП");
                GameObject top = Img("PanelTop", panel, false);
                CloseBtn(top);
                Label("Title", top, title);
                Img("Frame", top);
                Label("Text", top);
                return panel;
            }
            m.panel_viktorina = QuizPanel("PanelViktorina", "Викторина");
            m.panel_english = QuizPanel("PanelEnglish", "Английский");

            m.parentPlusMoneyInfo = Node("ParentPlusMoneyInfo", ui).transform;

            // rich rating: 0 close, 1 title, 2 content
            GameObject rich = Img("PanelRatingRich", ui, false);
            CloseBtn(rich);
            Label("Title", rich, "Самые богатые");
            Node("Content", rich);
            m.panel_rating_rich = rich;

            // find players: 0 close, 1 nick input, 2 title, 3 scroll (0 content), 4 filters, 5 filter panel
            // (off: 0 close, 1 title, 2 caption, 3 country, 4 caption, 5 hobby, 6 apply)
            GameObject findPlayers = Img("PanelFindPlayers", ui, false);
            CloseBtn(findPlayers);
            m.input_findPlayers = Field("InputFindPlayers", findPlayers).GetComponent<TMP_InputField>();
            Label("Title", findPlayers, "Поиск игроков");
            Scroll("Scroll", findPlayers);
            Btn("ButtonFilters", findPlayers, "ФИЛЬТРЫ");
            GameObject filters = Img("PanelFilters", findPlayers, false);
            CloseBtn(filters);
            Label("Title", filters, "Фильтры");
            Label("CaptionCountry", filters, "Страна");
            Dropdown("DropdownCountry", filters, "Любая");
            Label("CaptionHobby", filters, "Интересы");
            Dropdown("DropdownHobby", filters, "Любые");
            Btn("ButtonApply", filters, "ПРИМЕНИТЬ");
            m.panel_find_players = findPlayers;

            // a coin that spins on the Space key (CoinRotation): 0 front, 1 back
            GameObject coin = Node("Coin", null);
            var coinRotation = coin.AddComponent<CoinRotation>();
            coinRotation.frontImage = Img("Front", coin).GetComponent<Image>();
            coinRotation.backImage = Img("Back", coin).GetComponent<Image>();
        }
    }
}
