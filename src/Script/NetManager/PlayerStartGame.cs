/*
 * Finishes moving the local player into the game scene and connects that scene's UI to the
 * player's components. Start launches a coroutine only for the local player. The coroutine waits
 * until GameScene is loaded, points voice chat at the current room, hides the earlier scene's
 * canvas, event system and main camera, and makes GameScene the active scene. It then reads
 * references from the ManagerNaznacheniya object, hands them to components on this player object,
 * and adds button listeners that call back into those components.
 */
using Dissonance;
using Mirror;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace NetManager {
    public class PlayerStartGame : NetworkBehaviour {

        public void Start() {
            if (isLocalPlayer) {
                Debug.Log("опен сцена на игроке ");
                StartCoroutine(StartGameCoroutine());
            }
        }

        public IEnumerator StartGameCoroutine() {
            // Polls once per frame; if GameScene never loads, the coroutine keeps waiting and none
            // of the wiring below happens.
            while (!SceneManager.GetSceneByName("GameScene").isLoaded) {
                // Ждем, пока сцена не загрузится
                yield return null;
            }

            // Opens a room channel under a fixed name, while both voice triggers below get the
            // numeric current room id as their room name.
            FindObjectOfType<DissonanceComms>().RoomChannels.Open("Room ID", true, ChannelPriority.Default);
            FindObjectOfType<VoiceBroadcastTrigger>().RoomName = GetComponent<ToggleSpisokRoom>().current_room_id.ToString();
            FindObjectOfType<VoiceReceiptTrigger>().RoomName = GetComponent<ToggleSpisokRoom>().current_room_id.ToString();

            Canvas canvas = GameObject.Find("AuthCanvas").GetComponent<Canvas>();
            if (canvas != null) {
                canvas.gameObject.SetActive(false);
            }
            else {
                Debug.LogWarning("Canvas with name 'AuthCanvas' not found in the scene.");
            }

            GameObject.Find("EventSystem").SetActive(false);

            // Деактивируем основную камеру
            Camera mainCamera = Camera.main;
            if (mainCamera != null) {
                mainCamera.gameObject.SetActive(false);
            }
            else {
                Debug.LogWarning("Main camera not found in the loaded scene.");
            }
            // From here on, newly created GameObjects are placed in GameScene, since Unity adds
            // new objects to the active scene.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("GameScene"));

            // GameScene must contain an object of this name with a ManagerNaznacheniya component;
            // every assignment below reads from it.
            GameObject ManagerNaznacheniyaObj = GameObject.Find("ManagerNaznacheniya");
            ManagerNaznacheniya managerNaz = ManagerNaznacheniyaObj.GetComponent<ManagerNaznacheniya>();

            GetComponent<MySkins>().NaznachitToggleMySkins(managerNaz.button_toggle_my_skins, managerNaz.panel_my_skins, managerNaz.parent_spisok_my_skins, managerNaz.buttonsChangeTypeMySkins);
            managerNaz.save_skin.GetComponent<Button>().onClick.AddListener(GetComponent<MySkins>().SaveSkinIzPrimerki);
            GetComponent<ShopSkins>().NaznachitToggleShopSkins(managerNaz.button_toggle_shop_skins, managerNaz.panel_shop_skins, managerNaz.parent_spisok_shop_skins, managerNaz.buttonsChangeTypeShopSkins);



            // ИГРОКИ
            

            GetComponent<PanelPlayer>().panelPlayer = managerNaz.panelPlayer;
            GetComponent<PanelPlayer>().textNickPanelPlayer = managerNaz.textNickPanelPlayer;
            GetComponent<PanelPlayer>().sliderValueDisplay = managerNaz.sliderValueDisplay;
            // Buttons are picked by child index: 5 sends money, 9 sends a like and 6 opens a
            // profile, so reordering the children of panelPlayer changes which action each button
            // triggers.
            GetComponent<PanelPlayer>().panelPlayer.transform.GetChild(5).GetComponent<Button>().onClick.AddListener(GetComponent<PanelPlayer>().SendMoney);
            GetComponent<PanelPlayer>().panelPlayer.transform.GetChild(9).GetComponent<Button>().onClick.AddListener(GetComponent<PanelPlayer>().SendLike);
            GetComponent<PanelPlayer>().panelPlayer.transform.GetChild(6).GetComponent<Button>().onClick.AddListener(() => GetComponent<PanelPlayer>().OpenProfile(""));
            GetComponent<PanelPlayer>().parent_profile_panel = managerNaz.parent_profile_panel;


            // AddListener appends rather than replaces, so each run of this coroutine adds one
            // more handler to these scene buttons.
            managerNaz.button_start_ruletka.GetComponent<Button>().onClick.AddListener(() => {
                GetComponent<ToggleSpisokRoom>().StartRuletka();
                GetComponent<ToggleSpisokRoom>().CloseSpisokRoom();
            });

            GetComponent<ToggleSpisokRoom>().button_start_ruletka = managerNaz.button_start_ruletka;

            GetComponent<ToggleSpisokRoom>().button_stop_ruletka = managerNaz.button_stop_ruletka;
            GetComponent<ToggleSpisokRoom>().button_stop_ruletka.GetComponent<Button>().onClick.AddListener(() => {
                GetComponent<ToggleSpisokRoom>().StopRuletka();
            });

            managerNaz.button_like_ruletka.GetComponent<Button>().onClick.AddListener(() => {
                GetComponent<ToggleSpisokRoom>().LikeRuletka();
            });

            GetComponent<ToggleSpisokRoom>().button_like_ruletka = managerNaz.button_like_ruletka;

            managerNaz.button_start_casino.GetComponent<Button>().onClick.AddListener(() => {
                GetComponent<ToggleSpisokRoom>().StartCasino();
                GetComponent<ToggleSpisokRoom>().CloseSpisokRoom();
            });




            GetComponent<PlayerMiniGame>().panel_mini_game = managerNaz.panel_mini_game;

            GetComponent<PlayerLS>().panel_sobesedniki = managerNaz.panel_sobesedniki;
            GetComponent<PlayerLS>().panel_perepiska = managerNaz.panel_perepiska;
            // Child 0 of the conversation panel is wired as its close button.
            GetComponent<PlayerLS>().panel_perepiska.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(() => {
                GetComponent<PlayerLS>().ClosePerepiska();
            });


            GetComponent<PlayerAlert>().canvas = managerNaz.gameCanvas;

            GetComponent<Money>().parentPlusMoneyInfo = managerNaz.parentPlusMoneyInfo;

            // The scene camera's CameraController is given this local player object.
            managerNaz.gameCamera.GetComponent<CameraController>().player = gameObject;

            GameObject ManagerBottomPanelObj = GameObject.Find("ManagerBottomPanel");
            ManagerBottomPanel managerBottomPanel = ManagerBottomPanelObj.GetComponent<ManagerBottomPanel>();
            managerBottomPanel.Inicialization(gameObject);
            
            GetComponent<PlayerAnimations>().InicializationButtonsAnimations(managerNaz.parent_buttons_animations);

            GetComponent<RatingRich>().panel_rating_rich = managerNaz.panel_rating_rich;
            // Calls CmdMethod and shows the rating panel in the same click, without waiting for
            // any reply.
            managerNaz.button_open_rating.GetComponent<Button>().onClick.AddListener(() => {
                GetComponent<RatingRich>().CmdMethod();
                managerNaz.panel_rating_rich.SetActive(true);
            });



            // FindPlayers is initialised with the whole manager before its open button gets a
            // listener.
            GetComponent<FindPlayers>().Inicialize(managerNaz);
            managerNaz.button_open_find_players.onClick.AddListener(() => {
                GetComponent<FindPlayers>().OpenPanelFind();
            });
        }


    }
}
