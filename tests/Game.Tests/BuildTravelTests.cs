/*
 * Drives the game in-process through World and Engine: it signs players in, presses UI buttons,
 * feeds mouse and touch input and advances frames, then checks build mode, the saved room data and
 * travel between rooms. Cell turns room coordinates into world points, and Drag and Press wrap
 * input in ticks. Post calls the backend's request.php directly, so what the server stored can be
 * compared with what the client shows. Each test builds a fresh World in a using block and ends by
 * asserting that Debug.history holds no line starting with "Exception".
 */
using System;
using System.Linq;
using Mirror;
using NetManager;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class BuildTravelTests
    {
        /// <summary>
        /// Half the width and half the height of one isometric tile; Cell steps by these halves.
        /// </summary>
        const float W = 11.27f / 2, H = 5.37f / 2;

        /// <summary>
        /// Maps a room cell to its tile's world point: x moves right and down, y moves left and
        /// down. For example Cell(9, 9) is (0, -48.33), and Cell(7, 9) is ((7-9)·5.635,
        /// -(7+9)·2.685) = (-11.27, -42.96).
        /// </summary>
        static Vector3 Cell(int x, int y) { return new Vector3((x - y) * W, -(x + y) * H, 0f); }

        /// <summary>
        /// World.Press alone advances no frame; the Tick lets what the button starts take effect
        /// before the test asserts.
        /// </summary>
        static void Press(GameObject button) { World.Press(button); Engine.Tick(); }

        /// <summary>Mouse down on a world point, moves through the cells (their middles), mouse up.</summary>
        static void Drag(Vector3 from, params (int x, int y)[] cells)
        {
            // The pointer goes down on from, and the button-down frame is ticked on its own before
            // any move.
            Input.mousePosition = Camera.main.WorldToScreenPoint(from);
            Input.mouseDown.Add(0);
            Engine.Tick();
            foreach (var c in cells)
            {
                // Each cell is aimed H below its Cell point: (8, 9) is at (-5.635, -45.645), so
                // the pointer goes to y -48.33. One tick per cell means every cell passed over is
                // seen, which the brush relies on.
                Input.mousePosition = Camera.main.WorldToScreenPoint(Cell(c.x, c.y) - new Vector3(0f, H, 0f));
                Engine.Tick();
            }
            // The release comes in its own frame, after the last move.
            Input.mouseUp.Add(0);
            Engine.Tick();
        }

        /// <summary>
        /// Sends fields as a form body to CustomNetworkManager.singleton.domen + "/request.php" and
        /// blocks on .Result until the reply text is read. The caller URL-encodes the fields
        /// itself.
        /// </summary>
        static string Post(string fields)
        {
            using (var http = new System.Net.Http.HttpClient())
            {
                var form = new System.Net.Http.StringContent(fields, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
                return http.PostAsync(CustomNetworkManager.singleton.domen + "/request.php", form).Result.Content.ReadAsStringAsync().Result;
            }
        }

        [Fact]
        public void BuildModePlacesMovesAndSavesTheRoom()
        {
            using (var world = new World())
            {
                GameObject me = world.SignIn("stroitel");
                var build = me.GetComponent<BuildRezhim>();
                var iso = me.GetComponent<IsoTileGenerator>();
                var ui = World.Ui;
                var tutorial = me.GetComponent<PlayerTutorial>();
                World.Tap(Cell(5, 5));                  // tutorial step 0: walk
                Press(ui.save_skin.gameObject);         // step 1: the wardrobe's save
                // Two finished tutorial steps leave id_step at 2; saving the room at the end moves
                // it to 3.
                Assert.Equal(2, tutorial.id_step);

                // Entering build mode shows the place button and the object list.
                Press(ui.button_toggle_rezhim_build);
                Assert.True(build.building);
                Assert.True(ui.button_ustanovka_object.activeSelf && ui.panel_spisok_objects.activeSelf);
                // Child 0 of the list panel holds the object entries. Children 1 and 2 are the
                // category buttons that fill it, here with 10 and 5 entries.
                Transform list = ui.panel_spisok_objects.transform.GetChild(0);
                Press(ui.panel_spisok_objects.transform.GetChild(2).gameObject);
                Assert.Equal(5, list.childCount);
                Press(ui.panel_spisok_objects.transform.GetChild(1).gameObject);
                Assert.Equal(10, list.childCount);

                Press(list.GetChild(1).gameObject);
                // A picked object starts on cell (9, 9), which is (0, -48.33), tinted green (0.5,
                // 1, 0.5).
                Assert.Equal(Cell(9, 9), build.object_for_building.transform.position);
                Assert.Equal(new Color(0.5f, 1f, 0.5f), build.object_for_building.GetComponent<SpriteRenderer>().color);
                // The drag grabs the object at its own cell and passes (8, 9) and then (7, 9); the
                // object is left on the last cell.
                Drag(Cell(9, 9), (8, 9), (7, 9));
                Assert.Equal(Cell(7, 9), build.object_for_building.transform.position);
                Press(ui.button_ustanovka_object);
                // This object goes into the floor list roomStructure as type 2 at (7, 9), not into
                // roomStructureBlocks. The save below shows it in the floor part as "7:9:2/".
                Assert.Equal(2, iso.roomStructure.Single(o => o.x == 7 && o.y == 9).type);

                // the brush places a floor on every cell it is dragged over
                Press(ui.button_toggle_brush);
                Press(list.GetChild(2).gameObject);
                Drag(Cell(9, 9), (9, 8), (9, 7));
                // Entry 2 of that category paints type 3, and each cell passed over has exactly
                // one entry.
                Assert.All(new[] { 9, 8, 7 }, y => Assert.Equal(3, iso.roomStructure.Single(o => o.x == 9 && o.y == y).type));
                Press(ui.button_toggle_brush);
                // With the brush off, the object still held is thrown away and object_for_building
                // becomes null.
                Press(ui.button_delete_object);
                Assert.True(build.object_for_building == null);

                // a 2x1 object turned: it stands on (9,9) and (9,8)
                Press(ui.panel_spisok_objects.transform.GetChild(2).gameObject);
                // Entry 1 of the category with 5 entries is the 2x1 object, which is placed as a
                // block.
                Press(list.GetChild(1).gameObject);
                Assert.Equal(Cell(9, 9), build.object_for_building.transform.position);
                Press(ui.button_rotate_object_build);
                // Turning mirrors the sprite so localScale.x is -1, and the same -1 is stored as
                // rotate_object.
                Assert.Equal(-1f, build.object_for_building.transform.localScale.x);
                Press(ui.button_ustanovka_object);
                RoomObjectBlock block = iso.roomStructureBlocks.Single();
                Assert.Equal((9, 9, 2, -1), (block.x, block.y, block.type, block.rotate_object));
                // Turned, the 2x1 covers its own cell and the cell with y one smaller, listed in
                // that order.
                Assert.Equal(new[] { new Vector2(9, 9), new Vector2(9, 8) }, build.occupiedCoordinates);

                // tapping it while building picks it up again
                World.Tap(block.object_in_room.transform.position + new Vector3(0f, 5f, 0f));
                Assert.Empty(iso.roomStructureBlocks);
                Assert.Empty(build.occupiedCoordinates);
                // on a phone a finger presses it and drags it (Unity moves the mouse position with the touch)
                Application.isMobilePlatform = true;
                // at is the object's cell; to aims H below Cell(5, 5), the same way Drag does.
                Vector2 at = Camera.main.WorldToScreenPoint(Cell(9, 9)), to = Camera.main.WorldToScreenPoint(Cell(5, 5) - new Vector3(0f, H, 0f));
                // Began, Moved and Ended each get their own frame, and Ended stays at the Moved
                // point.
                foreach (var (p, phase) in new[] { (at, TouchPhase.Began), (to, TouchPhase.Moved), (to, TouchPhase.Ended) })
                {
                    Input.touches.Add(new Touch { position = p, phase = phase });
                    Engine.Tick();
                }
                Assert.Equal(Cell(5, 5), build.object_for_building.transform.position);
                Press(ui.button_ustanovka_object);
                block = iso.roomStructureBlocks.Single();
                // Carrying the block keeps its turn: rotate_object is still -1 at (5, 5).
                Assert.Equal((5, 5, -1), (block.x, block.y, block.rotate_object));

                // the build button again saves: the backend keeps the room and the map is built anew from it
                GameObject oldTile = iso.roomStructure[0].object_in_room;
                // Leaving build mode saves the room and hides all the build UI.
                Press(ui.button_toggle_rezhim_build);
                Assert.False(build.building || ui.panel_spisok_objects.activeSelf || ui.button_ustanovka_object.activeSelf);
                // The backend reply is the floor part made of "x:y:type/" entries, then "?", then
                // the blocks as "x:y:type:rotate". The moved block (5, 5, type 2, -1) comes last.
                string saved = Post("get_info_room=" + world.manager.spisok_connectov.Single().room_id);
                Assert.Contains("7:9:2/", saved);
                Assert.Contains("9:8:3/", saved);
                Assert.EndsWith("?5:5:2:-1", saved);
                Assert.True(oldTile == null);
                // The rebuilt floor list has 100 entries.
                Assert.Equal(100, iso.roomStructure.Count);
                Assert.Equal(3, tutorial.id_step);
                // The save confirmation is looked for among every TMP text under gameCanvas.
                Assert.Contains(ui.gameCanvas.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == "Изменения в комнате сохранены!");
                Assert.DoesNotContain(Debug.history, l => l.StartsWith("Exception"));
            }
        }

        [Fact]
        public void BrushPaintsEmptyCells()
        {
            using (var world = new World())
            {
                // a room saved with one floor tile
                Post("change_room_pol=0:0:1&change_room_blocks=&id_room=" + Post("nickname=kist&password=secret").Split(':')[1]);
                var iso = world.SignIn("kist").GetComponent<IsoTileGenerator>();
                Press(World.Ui.button_toggle_rezhim_build);
                Press(World.Ui.button_toggle_brush);
                // Entry 2 of whichever category is listed now, picked without pressing a category
                // button first.
                Press(World.Ui.panel_spisok_objects.transform.GetChild(0).GetChild(2).gameObject);
                Drag(Cell(9, 9), (9, 8), (9, 7));
                // These cells had no entry before, so the brush adds new type 3 entries rather
                // than only changing existing ones.
                Assert.All(new[] { 9, 8, 7 }, y => Assert.Equal(3, iso.roomStructure.Single(o => o.x == 9 && o.y == y).type));
                Assert.DoesNotContain(Debug.history, l => l.StartsWith("Exception"));
            }
        }

        [Fact]
        public void PlacementRulesRefuseOccupiedOutsideAndBadStrings()
        {
            using (var world = new World())
            {
                GameObject me = world.SignIn("stroitel");
                var build = me.GetComponent<BuildRezhim>();
                var iso = me.GetComponent<IsoTileGenerator>();
                var ui = World.Ui;
                Transform list = ui.panel_spisok_objects.transform.GetChild(0);
                // a saved 2x2 object on (9,9): its cells count as occupied when building starts again
                Press(ui.button_toggle_rezhim_build);
                // Entry 2 of the category with 5 entries is a 2x2 object, placed at (9, 9).
                Press(ui.panel_spisok_objects.transform.GetChild(2).gameObject);
                Press(list.GetChild(2).gameObject);
                Press(ui.button_ustanovka_object);
                // Off saves and on starts building again; the occupied cells are then read from
                // the saved room, 4 of them for the 2x2.
                Press(ui.button_toggle_rezhim_build);
                Press(ui.button_toggle_rezhim_build);
                Assert.Equal(4, build.occupiedCoordinates.Count);

                Press(ui.panel_spisok_objects.transform.GetChild(2).gameObject);
                Press(list.GetChild(0).gameObject);
                Drag(Cell(9, 9), (8, 8));
                Press(ui.button_ustanovka_object);      // occupied
                Drag(Cell(8, 8), (10, 5));
                Press(ui.button_ustanovka_object);      // outside the room
                Press(ui.button_delete_object);
                Press(list.GetChild(1).gameObject);     // 2x1: at x 0 it would need the cell x -1
                // The unturned 2x1 reaches toward smaller x, so at x 0 it would need x -1. Like
                // the two tries before it, the place button leaves everything as it was.
                Drag(Cell(9, 9), (0, 5));
                Press(ui.button_ustanovka_object);
                // Only the 2x2 block remains, and the occupied count has not changed.
                Assert.Single(iso.roomStructureBlocks);
                Assert.Equal(4, build.occupiedCoordinates.Count);

                // the server refuses strings that are not a room
                Room room = world.manager.spisok_room.Single(r => r.owner == "stroitel");
                // pol is the server-side floor string of stroitel's room, taken before the bad
                // strings are sent.
                string pol = room.structura;
                // Each pair goes straight to the command: a floor type of 99, an x of 10, an entry
                // with two fields, a non-numeric x, a block whose fourth field is 2, and a block
                // whose third field is 7. None of them may change structura.
                foreach (var (p, b) in new[] { ("0:0:99", ""), ("10:0:1", ""), ("0:0", ""), ("x:0:1", ""), ("0:0:1", "3:3:3:2"), ("0:0:1", "3:3:7:1") })
                    build.CmdChangeRoom(p, b);
                Engine.Tick();
                Assert.Equal(pol, room.structura);
                int own = world.manager.spisok_connectov.Single().room_id;
                // The backend's copy still begins with the same floor part.
                Assert.StartsWith(pol + "?", Post("get_info_room=" + own));

                // visiting a room while his own is no longer loaded, he builds and saves: nothing is saved
                world.SignInRemote("gost");
                // Called directly as stroitel's command, this takes him to gost's room by its room
                // id.
                me.GetComponent<ToggleSpisokRoom>().CmdChangeRoomVoid(world.manager.spisok_connectov.Single(c => c.nick == "gost").room_id, "gost");
                Engine.Tick();
                Assert.DoesNotContain(world.manager.spisok_room, r => r.owner == "stroitel");
                // Turning build mode on and off in someone else's room goes through the save path,
                // yet the backend still holds stroitel's room unchanged.
                Press(ui.button_toggle_rezhim_build);
                Press(ui.button_toggle_rezhim_build);
                Assert.StartsWith(pol + "?", Post("get_info_room=" + own));
                Assert.DoesNotContain(Debug.history, l => l.StartsWith("Exception"));
            }
        }

        [Fact]
        public void TravelToRoomCasinoAndRoulette()
        {
            using (var world = new World())
            {
                // the guest built his room before: one floor tile of id 7
                Post("nickname=gost&password=secret");
                // Saves room id 1 with a single floor tile of type 7 at (5, 5). The travel below
                // shows exactly that tile as the guest's room.
                Post("change_room_pol=5:5:7&change_room_blocks=&id_room=1");
                GameObject guest = world.SignInRemote("gost");
                GameObject me = world.SignIn("hozyain");
                var ui = World.Ui;
                var travel = me.GetComponent<ToggleSpisokRoom>();
                var iso = me.GetComponent<IsoTileGenerator>();
                var voice = UnityEngine.Object.FindObjectOfType<Dissonance.VoiceBroadcastTrigger>();
                // Of finds the server-side Room a player is in by his current_room_id. Match reads
                // the Mirror NetworkMatch id, which is equal for players in the same room here.
                Room Of(GameObject p) => world.manager.spisok_room.Single(r => r.network_id == p.GetComponent<ToggleSpisokRoom>().current_room_id);
                Guid Match(GameObject p) => p.GetComponent<NetworkMatch>().matchId;

                // open the guest's profile from the rich rating (richest first, ties by nick) and go to his room
                Press(ui.button_open_rating);
                Engine.Run(1f);
                // Both players have 100 gold, so "gost" sorts before "hozyain" and is row 0.
                Press(ui.panel_rating_rich.transform.GetChild(2).GetChild(0).gameObject);
                Engine.Run(1f);
                // Child 9 of the opened profile is the button that travels to that player's room.
                Press(ui.parent_profile_panel.transform.GetChild(0).GetChild(9).gameObject);
                Engine.Run(0.5f);
                // Half a second later the profile panel has no children left.
                Assert.Equal(0, ui.parent_profile_panel.transform.childCount);
                Assert.Same(Of(guest), Of(me));
                // The room holds two players, and the owner shown for it is the guest.
                Assert.Equal((2, "gost"), (Of(me).count_players, travel.current_room_owner));
                Assert.Equal(Match(guest), Match(me));
                Assert.Equal(7, iso.roomStructure.Single().type);
                // The voice room name follows the room id; this is checked after every move.
                Assert.Equal(travel.current_room_id.ToString(), voice.RoomName);
                // After hozyain has left his own room, it is no longer kept in spisok_room.
                Assert.DoesNotContain(world.manager.spisok_room, r => r.owner == "hozyain");

                // the casino
                GameObject rooms = ui.button_start_casino.transform.parent.gameObject;
                // The rooms menu is opened by hand so the test can see the casino button close it.
                rooms.SetActive(true);
                Press(ui.button_start_casino);
                Assert.False(rooms.activeSelf);
                Assert.Same(world.manager.room_casino, Of(me));
                Assert.Equal(1, Of(guest).count_players);
                // Network object 0 of the casino room carries the match id that players in it
                // share.
                Assert.Equal(Match(world.manager.room_casino.network_objectes[0]), Match(me));
                // The casino floor has 100 tiles of type 10.
                Assert.Equal(100, iso.roomStructure.Count(o => o.type == 10));
                Assert.Equal(travel.current_room_id.ToString(), voice.RoomName);

                // the roulette: hidden, anonymous, then the guest joins and both like
                rooms.SetActive(true);
                Press(ui.button_start_ruletka);
                Assert.False(rooms.activeSelf);
                // With only him pressing, he sits alone in a room of type "ruletka", hidden. The
                // button is relabelled to stop, and the stop and like buttons appear.
                Assert.Equal("ruletka", Of(me).type);
                Assert.False(me.GetComponent<SkinHR>().visible);
                Assert.Equal("ОСТАНОВИТЬ", ui.button_start_ruletka.GetComponentInChildren<TMPro.TMP_Text>().text);
                Assert.True(ui.button_stop_ruletka.activeSelf && ui.button_like_ruletka.activeSelf);
                // The roulette uses the same 100 type-10 tiles as the casino.
                Assert.Equal(100, iso.roomStructure.Count(o => o.type == 10));
                Assert.Equal(travel.current_room_id.ToString(), voice.RoomName);
                ui.inputChat.text = "privet";
                Press(ui.buttonSendChat.gameObject);
                // A hidden player's chat line is signed with the anonymous name instead of his
                // nick.
                Assert.Equal("АНОНИМ: privet", ui.panelChat.transform.GetChild(ui.panelChat.transform.childCount - 1).GetComponent<TMPro.TMP_Text>().text);

                // The guest's StartRuletka is called directly and puts him into the waiting
                // roulette's room and match.
                guest.GetComponent<ToggleSpisokRoom>().StartRuletka();
                Engine.Tick();
                Assert.Same(Of(me), Of(guest));
                Assert.Equal(Match(me), Match(guest));
                // The partner is hidden as well: his nick label is off and his first body sprite
                // is tinted black.
                Assert.False(guest.GetComponent<SkinHR>().objectTextNick.activeSelf);
                Assert.Equal(new Color(0f, 0f, 0f), guest.GetComponent<SkinHR>().body[0].color);
                // One like alone changes nothing; both players are shown with their nicks only
                // after both have liked.
                Press(ui.button_like_ruletka);
                Assert.False(me.GetComponent<SkinHR>().visible);
                guest.GetComponent<ToggleSpisokRoom>().LikeRuletka();
                Engine.Tick();
                Assert.True(me.GetComponent<SkinHR>().visible && guest.GetComponent<SkinHR>().visible);
                Assert.True(guest.GetComponent<SkinHR>().objectTextNick.activeSelf);

                // stop: both go home
                Press(ui.button_stop_ruletka);
                // Stopping sends both players back to their own rooms, removes the roulette from
                // spisok_ruletok and restores the buttons.
                Engine.Run(0.5f);
                Assert.Equal(("hozyain", "gost"), (Of(me).owner, Of(guest).owner));
                Assert.Equal(("hozyain", "gost"), (travel.current_room_owner, guest.GetComponent<ToggleSpisokRoom>().current_room_owner));
                Assert.Empty(world.manager.spisok_ruletok);
                Assert.Equal("РУЛЕТКА", ui.button_start_ruletka.GetComponentInChildren<TMPro.TMP_Text>().text);
                Assert.False(ui.button_stop_ruletka.activeSelf || ui.button_like_ruletka.activeSelf);
                // hozyain's room, which was dropped when he left it, is loaded again with 100
                // tiles of type 1.
                Assert.Equal(100, iso.roomStructure.Count(o => o.type == 1));
                Assert.Equal(travel.current_room_id.ToString(), voice.RoomName);

                // the roulette button again also leaves it
                Press(ui.button_start_ruletka);
                Assert.Equal("ruletka", Of(me).type);
                // The second press, with the button now labelled to stop, also leaves the roulette
                // and makes him visible again.
                Press(ui.button_start_ruletka);
                Engine.Run(0.5f);
                Assert.Equal("hozyain", Of(me).owner);
                Assert.True(me.GetComponent<SkinHR>().visible);
                Assert.Equal("РУЛЕТКА", ui.button_start_ruletka.GetComponentInChildren<TMPro.TMP_Text>().text);
                Assert.DoesNotContain(Debug.history, l => l.StartsWith("Exception"));
            }
        }
    }
}
