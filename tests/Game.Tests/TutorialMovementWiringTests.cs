// Tutorial, movement and camera, animations, the game start wiring, the small scene scripts.
using System.Collections.Generic;
using System.Linq;
using Dissonance;
using Mirror;
using NetManager;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static UnityEngine.Object;
using static UnityEngine.Engine;
using static UnityEngine.TouchPhase;
using static Game.Tests.World;

namespace Game.Tests;
/// <summary>
/// Each test builds a fresh World, which is disposed when the test ends. It drives input by queuing
/// touches, mouse presses, key presses and button clicks. It advances frames with Tick and Run,
/// then asserts on scene objects and on logged lines. Input, Engine and Debug.history are static,
/// so the assembly turns off test parallelization.
/// </summary>
public class TutorialMovementWiringTests
{
    /// <summary>
    /// World.Ui finds ManagerNaznacheniya on every read, so it only resolves once the game scene
    /// holding it is loaded after sign-in.
    /// </summary>
    static ManagerNaznacheniya Ui { get { return World.Ui; } }
    /// <summary>
    /// Uses the main camera as it is at call time, so a screen point taken before the camera moves
    /// no longer covers the same world point afterwards.
    /// </summary>
    static Vector2 Scr(Vector2 world) { return Camera.main.WorldToScreenPoint(world); }
    /// <summary>
    /// Only a horizontal delta is set. Finger 0 is the default, and the second finger of a pinch
    /// passes id 1.
    /// </summary>
    static Touch T(Vector2 at, TouchPhase phase, float dx = 0f, int id = 0) { return new Touch { position = at, phase = phase, deltaPosition = new Vector2(dx, 0f), fingerId = id }; }
    /// <summary>
    /// All touches given here are queued for one frame and exactly one Tick runs, so they are seen
    /// together; the two-finger pinch depends on that.
    /// </summary>
    static void Touches(params Touch[] touches) { Input.touches.AddRange(touches); Tick(); }
    // the centre of floor tile (x, y); the tiles tapped are clear of the casino tables
    static Vector2 Tile(int x, int y) { return new Vector2((x - y) * 5.635f, -(x + y) * 2.685f); }
    /// <summary>
    /// Returns the text of every PanelTutorial(Clone) directly under the Canvas, in child order,
    /// read from the TextMeshProUGUI on each panel's second child. Children are enumerated whether
    /// active or not.
    /// </summary>
    static string[] Tutorial()
    {
        return GameObject.Find("Canvas").transform.Cast<Transform>().Where(t => t.name == "PanelTutorial(Clone)")
            .Select(t => t.GetChild(1).GetComponent<TextMeshProUGUI>().text).ToArray();
    }

    /// <summary>
    /// Each tutorial panel appears between 0.9 s and 1.1 s after its step begins. A panel stays on
    /// screen when the next one is added, so the count grows by one per step.
    /// </summary>
    [Fact]
    public void TutorialStepShowsASecondAfterEnteringAndEachEndStepButNotPastTheTexts()
    {
        using (var world = new World())
        {
            // The sign-in button is pressed here instead of calling World.SignIn, so the loop
            // below can stop on the exact frame the local player appears.
            SendNick.singleton.inputNick.text = "anna";
            SendNick.singleton.inputPass.text = "secret";
            Press(GameObject.Find("ButtonAuth"));
            while (NetworkClient.localPlayer == null) Tick();
            // Together with the later 0.2 s, this brackets the roughly one-second delay before the
            // first panel.
            Run(0.9f);
            Assert.Empty(Tutorial());
            Run(0.2f);
            Assert.StartsWith("Добро пожаловать!\nКоснитесь", Tutorial().Single());
            // The floor tap ends step 0. The first panel stays, and the second is still pending
            // until the delay passes.
            Tap(Tile(3, 3));
            Run(0.9f);
            Assert.Single(Tutorial());
            Run(0.2f);
            var tutorial = NetworkClient.localPlayer.GetComponent<PlayerTutorial>();
            // Panels keep child order, so the second panel holds text_tutorial[1].
            Assert.Equal(tutorial.text_tutorial[1], Tutorial()[1]);
            // Step 1 is current, so Length - 1 calls follow. For 5 texts that is 4 calls: three
            // reach indexes 2, 3 and 4 and add panels, giving 5 in all, and the fourth goes past
            // the end.
            for (int i = 1; i < tutorial.text_tutorial.Length; i++) { tutorial.EndStep(); Run(1.1f); }   // as the steps' actions call it
            Assert.Equal(tutorial.text_tutorial.Length, Tutorial().Length);   // the step past the texts is only logged
            Assert.True(World.Logged("Warning: Tutorial step index out of bounds."));
            // The newest panel is the last child with that name. Its first child is the OK button,
            // which only appears after two seconds.
            Transform last = GameObject.Find("Canvas").transform.Cast<Transform>().Last(t => t.name == "PanelTutorial(Clone)");
            Run(2f);   // its OK shows
            // Pressing OK deactivates the panel that holds it.
            Press(last.GetChild(0));
            Assert.False(last.gameObject.activeSelf);
            // Fails if any "Exception:" line was logged during the test.
            NoException();
        }
    }

    /// <summary>
    /// The player starts at the origin, walks at move.speed units per second, faces the target and
    /// stops a little short of it.
    /// </summary>
    [Fact]
    public void TapOnFloorWalksThereAndStopsNearIt()
    {
        using (var world = new World())
        {
            GameObject p = world.SignIn("anna");
            var move = p.GetComponent<PlayerMovement>();
            var anim = p.GetComponent<Animator>();
            Tap(Tile(1, 4));
            Run(1f);
            // After one second the distance from the origin equals speed × 1, to three decimals.
            Assert.Equal(move.speed, Vector2.Distance(Vector2.zero, p.transform.position), 3);
            Assert.Equal(Tile(1, 4), (Vector2)move.move_metka.transform.position);
            // Tile(1, 4) is (-16.905, -13.425), left of the player, and gives body scale x = 1
            // while the move animation runs and a sound line is logged.
            Assert.Equal((1f, true, true), (move.body.localScale.x, anim.GetBool("move"), World.Logged("звук")));
            Tap(Tile(4, 2));
            Tick();
            // Tile(4, 2) is (11.27, -16.11), to the right, and flips scale x to -1 within one
            // frame.
            Assert.Equal(-1f, move.body.localScale.x);
            Run(6f);
            Assert.InRange(Vector2.Distance(Tile(4, 2), p.transform.position), 1.2f, 1.5f);
            // On arrival the marker is destroyed, move turns off, and the tutorial has reached
            // step 1.
            Assert.Equal((false, true, 1), (anim.GetBool("move"), move.move_metka == null, p.GetComponent<PlayerTutorial>().id_step));
            NoException();
        }
    }

    /// <summary>
    /// Taps over UI and drags must not move the player. Taps on visible players open the player
    /// panel with that player's nick.
    /// </summary>
    [Fact]
    public void TapsOnPlayersOpenPanelNotOnHiddenOneUiTouchesAndDragsDoNotWalk()
    {
        using (var world = new World())
        {
            GameObject anna = world.SignIn("anna"), boris = world.SignInRemote("boris");
            int Room(string nick) => world.manager.spisok_connectov.First(c => c.nick == nick).room_id;
            // anna visits boris and comes back: her room and its bet table are made anew, after boris, who then stands at the spawn point
            anna.GetComponent<ToggleSpisokRoom>().CmdChangeRoomVoid(Room("boris"), "boris");
            // Anna leaves and returns, and then boris joins her room.
            anna.GetComponent<ToggleSpisokRoom>().CmdChangeRoomVoid(Room("anna"), "anna");
            boris.GetComponent<ToggleSpisokRoom>().CmdChangeRoomVoid(Room("anna"), "anna");
            // With the pointer reported over UI, the tap is ignored.
            EventSystem.pointerOverUI = true;
            Tap(Tile(3, 3));
            EventSystem.pointerOverUI = false;
            Vector2 s = Scr(Tile(3, 3));
            Touches(T(s, Began));
            // This ending touch has moved 40 pixels with a 40-pixel delta, so it counts as a drag
            // and starts no walk.
            Touches(T(s + new Vector2(40f, 0f), Ended, 40f));   // a drag, not a tap
            Run(1f);
            Assert.Equal(Vector3.zero, anna.transform.position);
            // Anna walks off the spawn point, so a tap at (0, 8) lands on boris rather than on
            // her.
            Tap(Tile(3, 3));
            Run(4f);
            // Ten units above her position the tap hits her own collider.
            Vector2 onAnna = anna.transform.position + new Vector3(0f, 10f, 0f);
            Tap(onAnna);
            Assert.Equal((true, "anna"), (Ui.panelPlayer.activeSelf, Ui.textNickPanelPlayer.text));
            Tap(new Vector2(0f, 8f));
            Assert.Equal((true, "boris"), (Ui.panelPlayer.activeSelf, Ui.textNickPanelPlayer.text));
            // The first child closes the panel. The tap on the hidden boris below could not show
            // it closed otherwise.
            Press(Ui.panelPlayer.transform.GetChild(0).gameObject);
            boris.GetComponent<ToggleSpisokRoom>().StartRuletka();   // boris is hidden in the roulette
            Tap(new Vector2(0f, 8f));
            Assert.False(Ui.panelPlayer.activeSelf);
            // Mouse clicks take a separate path that only logs the nick of the clicked object.
            Input.mousePosition = Scr(onAnna);
            Input.mouseDown.Add(0);
            Tick();
            Assert.True(World.Logged("Вы кликнули по объекту: anna"));
            NoException();
        }
    }

    /// <summary>
    /// Covers sitting on a placed chair, picking objects up in build mode, and tapping casino game
    /// objects.
    /// </summary>
    [Fact]
    public void TapOnChairSitsBuildModeTapsPickUpAndGameObjectTapsCallCmdMethod()
    {
        using (var world = new World())
        {
            GameObject p = world.SignIn("anna");
            var build = p.GetComponent<BuildRezhim>();
            var iso = p.GetComponent<IsoTileGenerator>();
            Press(Ui.button_toggle_rezhim_build);
            // Selects the third list entry; the frame after it lets the list fill before its
            // contents are pressed.
            Press(Ui.panel_spisok_objects.transform.GetChild(2).gameObject);
            Tick();
            Press(Ui.panel_spisok_objects.transform.GetChild(0).GetChild(4).gameObject);   // object 16, the chair
            Press(Ui.button_ustanovka_object);
            Press(Ui.button_toggle_rezhim_build);
            GameObject chair = iso.roomStructureBlocks.Single().object_in_room;
            // The (4, 2) offset puts the tap on the chair's sprite rather than on its pivot.
            Vector2 onChair = chair.transform.position + new Vector3(4f, 2f, 0f);
            Tap(onChair);
            Run(10f);
            // After walking, the player stands on the chair's first child and the sit flag is on.
            Assert.Equal((chair.transform.GetChild(0).position, true), (p.transform.position, p.GetComponent<Animator>().GetBool("sit")));
            Press(Ui.button_toggle_rezhim_build);
            // In build mode, a tap on the placed chair removes it from roomStructureBlocks and
            // puts it in hand as a "BuildObject" of type "object".
            Tap(onChair);
            Assert.Equal((0, "BuildObject", "object"), (iso.roomStructureBlocks.Count, build.object_for_building.tag, build.type_build));
            // With the chair in hand, the floor tap leaves one block again and switches type_build
            // to "pol", and roomStructure then counts 99.
            Tap(Tile(3, 3));
            Assert.Equal((99, 1, "pol"), (iso.roomStructure.Count, iso.roomStructureBlocks.Count, build.type_build));
            Press(Ui.button_toggle_rezhim_build);
            Press(Ui.button_start_casino);
            // Panels are listed in the same order as room_casino.network_objectes 0 to 3.
            var panels = new[] { Ui.panel_mini_game, Ui.panel_find_para_game, Ui.panel_viktorina, Ui.panel_english };
            for (int i = 0; i < 4; i++)   // a tap on a game object calls its CmdMethod, which opens its panel
            {
                Tap(world.manager.room_casino.network_objectes[i].transform.position + new Vector3(4f, 5f, 0f));
                Assert.True(panels[i].activeSelf);
            }
            NoException();
        }
    }

    /// <summary>
    /// A single finger pans the camera opposite to its motion, within fixed bounds. A finger on a
    /// held build object does not pan. Two fingers zoom orthographicSize between 30 and 120.
    /// </summary>
    [Fact]
    public void OneFingerDragsCameraInBoundsUnlessBuildObjectHeldTwoZoom()
    {
        using (var world = new World())
        {
            world.SignIn("anna");
            Camera cam = Camera.main;
            Vector2 a = new Vector2(500f, 900f), far = new Vector2(-1e6f, 1e6f);
            Touches(T(a, Began));
            Touches(T(a + new Vector2(100f, 0f), Moved));
            // The starting size is 60, so speed = 1 + 4 × (60 − 30) / 90 = 7/3. A 100-pixel drag
            // right moves x by −100 × 7/3 × step.
            Assert.Equal(-100f * (1f + 4f / 3f) * step, cam.transform.position.x, 3);   // speed 1..5, size 30..120
            // A huge drag left and up would push the camera right and down. It clamps at x 105 and
            // y −130, and z stays at −10.
            Touches(T(far, Moved));
            Vector3 edge = new Vector3(105f, -130f, -10f);
            Assert.Equal(edge, cam.transform.position);
            Press(Ui.button_toggle_rezhim_build);
            Press(Ui.panel_spisok_objects.transform.GetChild(0).GetChild(0).gameObject);   // floor 1 in hand
            Input.mouseDown.Add(0);   // the finger presses the held floor: the mouse position follows the touch
            // The touch lands on the held floor tile, so the move that follows leaves the camera
            // where it was.
            Touches(T(Scr(Tile(9, 9)), Began));
            Touches(T(a, Moved));
            Assert.Equal(edge, cam.transform.position);
            // Both fingers move in one frame, with finger 0 at 450 − d and finger 1 at 650 + d. A
            // positive d spreads them apart and shrinks the size.
            void Fingers(float d) { Touches(T(new Vector2(450f - d, 960f), Moved, -d), T(new Vector2(650f + d, 960f), Moved, d, 1)); }
            Fingers(50f);   // apart: 60 - 50 is below 30
            Assert.Equal(30f, cam.orthographicSize);
            // Two inward pinches raise the size from 30 to its 120 ceiling.
            Fingers(-50f);
            Fingers(-50f);
            Assert.Equal(120f, cam.orthographicSize);
            NoException();
        }
    }

    /// <summary>
    /// Button 0 toggles hug and button 1 toggles dance. Either one switches the other animation off
    /// and closes the panel.
    /// </summary>
    [Fact]
    public void HugAndDanceButtonsToggleAnimationAndClosePanel()
    {
        using (var world = new World())
        {
            var anim = world.SignIn("anna").GetComponent<Animator>();
            GameObject panel = Ui.parent_buttons_animations.gameObject;
            string seen = "";   // after each press: h hug on, d dance on, p panel open
            // Trace: hug on; dance on with hug off; dance off; dance on; hug on with dance off;
            // hug off. No "p" ever shows, because every press closes the panel.
            foreach (int button in new[] { 0, 1, 1, 1, 0, 0 })
            {
                // The panel is reopened before each press, since the previous press closed it.
                Press(GameObject.Find("ButtonAnimations"));
                Press(panel.transform.GetChild(button).gameObject);
                seen += (anim.GetBool("obnimanie") ? "h" : "") + (anim.GetBool("dance") ? "d" : "") + (panel.activeSelf ? "p" : "") + ",";
            }
            Assert.Equal("h,d,,d,h,,", seen);
        }
    }

    /// <summary>
    /// After sign-in the player joins the voice channel "Room ID". Both voice triggers use the
    /// current room id as the room name. The Auth scene's objects are gone, and
    /// ManagerNaznacheniya's references are handed to the player's components.
    /// </summary>
    [Fact]
    public void GameStartOpensVoiceHidesAuthAndWiresPlayer()
    {
        using (var world = new World())
        {
            GameObject p = world.SignIn("anna");
            // Local shortcut for components on the signed-in player.
            T C<T>() { return p.GetComponent<T>(); }
            string room = C<ToggleSpisokRoom>().current_room_id.ToString();
            Assert.Contains(FindObjectOfType<DissonanceComms>().RoomChannels.open, c => c.Name == "Room ID");
            Assert.Equal((room, room), (FindObjectOfType<VoiceBroadcastTrigger>().RoomName, FindObjectOfType<VoiceReceiptTrigger>().RoomName));
            Assert.All(new[] { "AuthCanvas", "EventSystem", "Main Camera" }, name => Assert.Null(GameObject.Find(name)));
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
            ManagerNaznacheniya ui = Ui;
            // (the camera's player, player panel, profile and message panels: used in the tap, camera and bottom panel tests)
            Assert.Equal(new object[] { ui.panel_my_skins, ui.panel_shop_skins, ui.sliderValueDisplay, ui.panel_mini_game, ui.gameCanvas, ui.parentPlusMoneyInfo, ui.panel_rating_rich },
                new object[] { C<MySkins>().panel_my_skins, C<ShopSkins>().panel_shop_skins, C<PanelPlayer>().sliderValueDisplay, C<PlayerMiniGame>().panel_mini_game,
                C<PlayerAlert>().canvas, C<Money>().parentPlusMoneyInfo, C<RatingRich>().panel_rating_rich });
            Press(ui.button_open_rating);
            ui.button_open_find_players.onClick.Invoke();
            // Starting the roulette shows both its stop and like buttons.
            Press(ui.button_start_ruletka);
            Assert.Equal((true, true, true, true), (ui.panel_rating_rich.activeSelf, ui.panel_find_players.activeSelf, ui.button_stop_ruletka.activeSelf, ui.button_like_ruletka.activeSelf));
            Press(ui.button_like_ruletka);
            Press(ui.button_stop_ruletka);
            Assert.Equal((true, false), (World.Logged("Игрок anna поставил лайк в рулетке"), ui.button_stop_ruletka.activeSelf));
            NoException();
        }
    }

    /// <summary>
    /// Profile and private messages share the bottom panel, and opening one closes the other; the
    /// map button closes both.
    /// </summary>
    [Fact]
    public void BottomPanelButtonsOpenAndClosePanels()
    {
        using (var world = new World())
        {
            world.SignIn("anna");
            GameObject profile = Ui.parent_profile_panel, ls = Ui.parent_ls;
            Press(GameObject.Find("ButtonProfile"));
            // The nick text is filled in on the frame after the press.
            Tick();
            Assert.Equal((true, "anna"), (profile.activeSelf, profile.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>().text));
            Press(Ui.button_open_ls);
            Assert.Equal((false, true), (profile.activeSelf, ls.activeSelf));
            Press(GameObject.Find("ButtonProfile"));
            Tick();
            // Reopening the profile still leaves a single child under it.
            Assert.Equal((true, false, 1), (profile.activeSelf, ls.activeSelf, profile.transform.childCount));
            Press(GameObject.Find("ButtonMap"));
            Assert.Equal((false, false), (profile.activeSelf, ls.activeSelf));
            NoException();
        }
    }

    /// <summary>
    /// A cloud appears once per spawn interval with y and scale inside the manager's ranges. It
    /// moves right by speed × step each frame and is destroyed past x = 100.
    /// </summary>
    [Fact]
    public void CloudsSpawnDriftRightAndGoPastX100()
    {
        using (var world = new World())
        {
            var manager = FindObjectOfType<CloudManager>();
            // The clouds already present are recorded so that the single new one can be picked out
            // with Except.
            Cloud[] before = FindObjectsOfType<Cloud>();
            Run(manager.spawnInterval);
            Cloud c = FindObjectsOfType<Cloud>().Except(before).Single();
            Assert.InRange(c.transform.position.y, manager.minY, manager.maxY);
            Assert.InRange(c.transform.localScale.x, manager.minScale, manager.maxScale);
            float x = c.transform.position.x;
            Tick();
            Assert.Equal(x + c.speed * step, c.transform.position.x, 3);
            // This runs just long enough to carry the cloud from its spawn x to 100. A destroyed
            // object then compares equal to null.
            Run((100f - x) / c.speed);
            Assert.True(c == null);
        }
    }

    [Fact]
    public void ChatPanelSlidesAndShowsCloseButton()
    {
        using (var world = new World())
        {
            world.SignIn("anna");
            var chat = FindObjectOfType<ChatPanelAnimation>();
            Press(GameObject.Find("ButtonToggleChat"));
            // The extra 0.1 s lets the slide finish before the end position is checked.
            Run(chat.animationSpeed + 0.1f);
            Assert.Equal((true, chat.topYPosition), (chat.button_close_chat.activeSelf, chat.panelTransform.localPosition.y));
            Press(chat.button_close_chat);
            Run(chat.animationSpeed + 0.1f);
            Assert.Equal((false, chat.bottomYPosition), (chat.button_close_chat.activeSelf, chat.panelTransform.localPosition.y));
        }
    }

    [Fact]
    public void ClosePanelHidesItsPanel()
    {
        using (var world = new World())
        {
            world.SignIn("anna");
            // The list panel has to be opened first, since GameObject.Find only returns active
            // objects.
            Press(GameObject.Find("ButtonSpisokRoom"));
            GameObject rooms = GameObject.Find("PanelSpisokRoom");
            Press(rooms.transform.GetChild(0).gameObject);
            Assert.False(rooms.activeSelf);
        }
    }

    [Fact]
    public void SetActiveTrueShowsOkButtonAfter2s()
    {
        using (var world = new World())
        {
            world.SignIn("anna");
            while (Tutorial().Length == 0) Tick();
            // The OK button is the tutorial panel's first child and stays hidden for the first two
            // seconds.
            GameObject ok = GameObject.Find("PanelTutorial(Clone)").transform.GetChild(0).gameObject;
            Run(1.9f);
            Assert.False(ok.activeSelf);
            Run(0.2f);
            Assert.True(ok.activeSelf);
        }
    }

    /// <summary>
    /// Space starts a spin that grows the front image and ends within 3.1 s with rotation reset.
    /// Exactly one face is left enabled.
    /// </summary>
    [Fact]
    public void CoinSpinsOnSpaceAndEndsOnRandomSide()
    {
        using (var world = new World())
        {
            var coin = FindObjectOfType<CoinRotation>();
            Image front = coin.frontImage, back = coin.backImage;
            Run(1f);
            Assert.Equal(Vector3.one, front.transform.localScale);   // no spin without the key
            var sides = new HashSet<bool>();
            for (int i = 0; i < 20; i++)
            {
                // The key press is queued for a single frame.
                Input.keysDown.Add(KeyCode.Space);
                Run(1f);
                Assert.True(front.transform.localScale.x > 1f);
                Run(2.1f);
                Assert.Equal((Vector3.zero, Vector3.one, !front.enabled), (front.transform.localEulerAngles, back.transform.localScale, back.enabled));
                sides.Add(front.enabled);
            }
            // Over 20 spins both faces must come up at least once.
            Assert.Equal(2, sides.Count);
        }
    }

    [Fact]
    public void PlayerNickShowsNick()
    {
        using (var world = new World())
        {
            GameObject anna = world.SignIn("anna"), boris = world.SignInRemote("boris");
            Assert.Equal(("anna", "boris"), (anna.GetComponent<PlayerNick>().text_nick.text, boris.GetComponent<PlayerNick>().text_nick.text));
        }
    }

    /// <summary>
    /// The indicator follows only other players' speaking state: Anna's own mark stays hidden while
    /// she speaks.
    /// </summary>
    [Fact]
    public void SpeakerMarkShowsWhileOtherPlayerSpeaks()
    {
        using (var world = new World())
        {
            GameObject anna = world.SignIn("anna"), boris = world.SignInRemote("boris");
            // Looks up the player's voice state through the id of its IDissonancePlayer component.
            VoicePlayerState Voice(GameObject p) { return FindObjectOfType<DissonanceComms>().FindPlayer(p.GetComponent<IDissonancePlayer>().PlayerId); }
            GameObject annaMark = anna.GetComponent<MySpeakerIndicator>()._indicator, borisMark = boris.GetComponent<MySpeakerIndicator>()._indicator;
            Voice(anna).IsSpeaking = Voice(boris).IsSpeaking = true;
            Tick();
            Assert.Equal((false, true), (annaMark.activeSelf, borisMark.activeSelf));
            Voice(boris).IsSpeaking = false;
            Tick();
            Assert.False(borisMark.activeSelf);
        }
    }
}
