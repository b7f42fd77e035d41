/*
 * Drives sign-in, registration, room loading and disconnect through a World that hosts the server;
 * the local player signs in with SignIn and other devices with SignInRemote. Rooms are looked up
 * in the manager's spisok_room list, connection records in spisok_connectov, and Map reads what
 * was drawn under ParentMap. Several tests change backend state in one session, disconnect, and
 * sign in again, so the later checks see only what was saved. Engine.Run gives the server time to
 * handle each command or disconnect before the assertions, and most tests end by checking the log
 * for exception lines.
 */
using System;
using System.IO;
using System.Linq;
using Mirror;
using NetManager;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    // Sign-in and registration, the room map, disconnect
    public class SignInRoomTests
    {
        /// <summary>
        /// So W = 5.635 and H = 2.685, and a cell (x, y) is drawn at ((x - y) * W, -(x + y) * H).
        /// </summary>
        const float W = 11.27f * 0.5f, H = 5.37f * 0.5f;   // half a tile of IsoTileGenerator.tileSize

        /// <summary>
        /// Returns null when the nick has no room of type player, which is how the tests see that a
        /// room was removed; two matching rooms make it throw.
        /// </summary>
        static Room RoomOf(World world, string owner) { return world.manager.spisok_room.SingleOrDefault(r => r.owner == owner && r.type == "player"); }

        /// <summary>
        /// Lists the ObjectOnMap of each direct child of ParentMap in child order; a child without
        /// one gives a null entry.
        /// </summary>
        static ObjectOnMap[] Map() { return GameObject.Find("ParentMap").transform.Cast<Transform>().Select(t => t.GetComponent<ObjectOnMap>()).ToArray(); }

        /// <summary>
        /// Single throws unless exactly one connection record holds the nick; the half second of
        /// run time lets the server handle the disconnect before the caller asserts.
        /// </summary>
        static void Disconnect(World world, string nick)
        {
            world.manager.spisok_connectov.Single(c => c.nick == nick).connection.Disconnect();
            Engine.Run(0.5f);
        }

        /// <summary>
        /// Fails the test if any logged line starts with Exception:, so errors that were only
        /// logged still count.
        /// </summary>
        static void NoException() { Assert.DoesNotContain(Debug.history, line => line.StartsWith("Exception:")); }

        [Fact]
        public void NewNickRegistersInOwnRoomAndComesBackOnNextStart()
        {
            // A fresh folder gives both World instances below the same device storage, so the
            // second start sees what the first saved and nothing left by other runs.
            string device = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
            using (var world = new World(device))
            {
                // Cyrillic look-alike letters become Latin ones
                GameObject player = world.SignIn("Вера", "Роса123");
                Assert.NotNull(player);
                // Each look-alike letter of the nick and of the password is mapped: В to B, р to
                // p, а to a, Р to P, о to o, с to c.
                Assert.Equal("Bepa", player.GetComponent<PlayerNick>().text_nick.text);
                Room room = RoomOf(world, "Bepa");
                ConnectIgroka igrok = world.manager.spisok_connectov.Single();
                // The connection record and the room agree on the room id, and the record keeps
                // the converted password.
                Assert.Equal((igrok.room_id, "Poca123"), (room.player_id_room, igrok.pass));
                Assert.Equal(room.network_id, player.GetComponent<ToggleSpisokRoom>().current_room_id);
                Assert.Equal(new Guid(room.network_id, 0, 0, new byte[8]), player.GetComponent<NetworkMatch>().matchId);
                // A new account starts with 100 money and at tutorial step 0.
                Assert.Equal(100, player.GetComponent<Money>().money);
                Assert.Equal(0, player.GetComponent<PlayerTutorial>().cmd_id_step);
                Assert.Equal(0, player.GetComponent<DailyNargada>().est_nagrada);   // a new account ("2") gets no reward yet
                SkinHR skin = player.GetComponent<SkinHR>();
                // Slots in the order jacket, trousers, hats, eyes, hairs, all at id 1 for a new
                // account.
                Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { skin.id_jacket, skin.id_trousers, skin.id_hats, skin.id_eyes, skin.id_hairs });
                Assert.Equal("Ehsd>Srfd456", PlayerPrefs.GetString("Fg95g1g94A"));   // "Bepa;Poca123" shifted by 3
                NoException();
            }
            using (var world = new World(device))
            {
                // The second start fills the sign-in fields from the saved prefs, so pressing
                // ButtonAuth alone signs the same player in.
                Assert.Equal(("Bepa", "Poca123"), (SendNick.singleton.inputNick.text, SendNick.singleton.inputPass.text));
                World.Press(GameObject.Find("ButtonAuth"));
                Engine.Run(1f);
                Assert.Equal("Bepa", NetworkClient.localPlayer.GetComponent<PlayerNick>().nick);
            }
        }

        [Fact]
        public void SignInRefusesOldVersionShortFieldsWrongPasswordAndSecondCopy()
        {
            using (var world = new World())
            {
                // a client of another version sends its nick as SendNick does
                NetworkClient.Send(new NickAndPass { nick = "petya", pass = "secret", version = world.manager.version + 1 });
                Engine.Run(1f);
                // A nick sent with a higher version opens the update panel instead of signing in,
                // and its download button opens urlToOpen.
                Assert.True(SendNick.singleton.panel_download_update.activeSelf);
                World.Press(GameObject.Find("ButtonDownload"));
                Assert.Contains(SendNick.singleton.urlToOpen, Application.openedUrls);

                // three characters are not enough (after trimming)
                Assert.Null(world.SignIn("Пет", "secret"));
                // The three-letter nick and the password abc, left after trimming its spaces, both
                // fall short, so neither leaves a connection record.
                Assert.Null(world.SignIn("petya", " abc "));
                Assert.Empty(world.manager.spisok_connectov);

                // Registers the account from another device and disconnects it, so the next
                // sign-ins meet an existing account.
                world.SignInRemote("petya", "secret");
                Disconnect(world, "petya");
                Assert.Null(world.SignIn("petya", "wrong"));
                // The refusal is written into the answer text of the sign-in panel.
                Assert.Equal("Неверный пароль!", SendNick.singleton.otvetAuthText.text);

                // the player tries again: the existing account signs in ("1") with the backend's daily flag
                GameObject player = world.SignIn("petya", "secret");
                Assert.Equal("petya", player.GetComponent<PlayerNick>().nick);
                Assert.Equal(1, player.GetComponent<DailyNargada>().est_nagrada);

                // the same nick from another device is ignored
                Assert.Null(world.SignInRemote("petya", "secret"));
                Assert.True(World.Logged("игрок уже на сервере"));
                // The first session keeps its connection record and its player object, and the
                // second copy gets no player.
                Assert.Same(player, world.manager.spisok_connectov.Single().player_object);
                NoException();
            }
        }

        [Fact]
        public void RoomBuiltAndSavedComesFromBackendAsIsometricTiles()
        {
            using (var world = new World())
            {
                // Builds a full 10 by 10 floor of x:y:id entries where the id is y + 1; for
                // example, i = 47 gives 4:7:8, the tile checked below.
                string pol = string.Join("/", Enumerable.Range(0, 100).Select(i => i / 10 + ":" + i % 10 + ":" + (i % 10 + 1)));
                // Blocks are x:y:id:rotate: block 2 at (2, 3) turned by -1 and block 3 at (5, 5)
                // turned by 1.
                const string blocks = "2:3:2:-1/5:5:3:1";
                world.SignInRemote("vasya").GetComponent<BuildRezhim>().CmdChangeRoom(pol, blocks);
                Engine.Run(0.5f);
                Disconnect(world, "vasya");
                // The owner's disconnect removes the room, so the next sign-in has to rebuild it
                // from the backend.
                Assert.Null(RoomOf(world, "vasya"));

                world.SignIn("vasya");
                Room room = RoomOf(world, "vasya");
                Assert.Equal((pol, blocks), (room.structura, room.structura_blocks));
                ObjectOnMap[] map = Map();
                // 100 floor tiles plus 2 blocks, with unique ids numbered 0 to 101 and no gap or
                // repeat.
                Assert.Equal(102, map.Length);
                Assert.Equal(Enumerable.Range(0, 102), map.Select(o => o.uniqueId).OrderBy(i => i));
                ObjectOnMap tile = map.Single(o => o.type == "pol" && o.x == 4 && o.y == 7);
                Assert.Equal((8, "Clickable"), (tile.id, tile.tag));
                // (4 - 7) * W = -16.905 and -(4 + 7) * H = -29.535; floor tiles sit at z 1 and
                // blocks at z 0.
                Assert.Equal(new Vector3(4 * W - 7 * W, -4 * H - 7 * H, 1f), tile.transform.position);
                ObjectOnMap block = map.Single(o => o.type == "object" && o.x == 2 && o.y == 3);
                Assert.Equal((2, -1, "Object"), (block.id, block.rotate, block.tag));
                Assert.Equal(new Vector3(2 * W - 3 * W, -2 * H - 3 * H, 0f), block.transform.position);
                // A rotate of -1 mirrors the block through a negative x scale, while rotate 1
                // keeps the scale at 1.
                Assert.Equal(-1f, block.transform.localScale.x);
                Assert.Equal(1f, map.Single(o => o.type == "object" && o.x == 5).transform.localScale.x);
                NoException();
            }
        }

        [Fact]
        public void LoadedRoomIsAskedForByLocalStartAndMalformedEntriesAreSkipped()
        {
            using (var world = new World())
            {
                world.SignInRemote("vasya");
                // The room id is read before the disconnect, because the disconnect empties the
                // connection list.
                int roomId = world.manager.spisok_connectov.Single().room_id;
                Disconnect(world, "vasya");
                // the backend holds a room with a malformed floor entry and a malformed block, and ids that another version saved
                var form = new WWWForm();
                // Of the floor entries, 0:1 has too few parts and is logged, and 2:2:99 is
                // dropped, which leaves 0:0:1 and 1:1:2.
                form.AddField("change_room_pol", "0:0:1/0:1/2:2:99/1:1:2");
                // Blocks need four parts: 3:3:4 is logged as malformed and 2:2:99:1 is dropped,
                // which leaves only 1:1:2:1.
                form.AddField("change_room_blocks", "2:2:99:1/1:1:2:1/3:3:4");
                form.AddField("id_room", roomId);
                // Writes the room straight to the backend's request.php under that room id, not
                // through CmdChangeRoom.
                using (UnityWebRequest request = UnityWebRequest.Post(world.manager.domen + "/request.php", form)) request.SendWebRequest();

                // a guest visits the room, so it is loaded when its owner signs in
                world.SignInRemote("petya").GetComponent<ToggleSpisokRoom>().CmdChangeRoomVoid(roomId, "vasya");
                Engine.Run(0.5f);
                GameObject player = world.SignIn("vasya");
                // The guest and the owner make two players in the loaded room.
                Assert.Equal(2, RoomOf(world, "vasya").count_players);

                IsoTileGenerator iso = player.GetComponent<IsoTileGenerator>();
                Assert.Equal(new[] { "0:0:1", "1:1:2" }, iso.roomStructure.Select(o => o.x + ":" + o.y + ":" + o.type));
                Assert.Equal(new[] { "1:1:2" }, iso.roomStructureBlocks.Select(o => o.x + ":" + o.y + ":" + o.type));
                // Two floor tiles and one block reach the map.
                Assert.Equal(3, Map().Length);
                Assert.True(World.Logged("Некорректный формат элемента: 0:1"));
                Assert.True(World.Logged("Некорректный формат элемента: 3:3:4"));
                NoException();
            }
        }

        [Fact]
        public void RemotePlayersSignInTravelRouletteAndTableTapLeaveTheLocalScreenAlone()
        {
            using (var world = new World())
            {
                // petya built his room before: one floor tile of id 7
                world.SignInRemote("petya").GetComponent<BuildRezhim>().CmdChangeRoom("5:5:7", "");
                Engine.Run(0.5f);
                Disconnect(world, "petya");
                GameObject me = world.SignIn("vasya");
                var ui = World.Ui;
                var voice = UnityEngine.Object.FindObjectOfType<Dissonance.VoiceBroadcastTrigger>();
                string room = me.GetComponent<ToggleSpisokRoom>().current_room_id.ToString();
                // After one tick, checks that the local screen still shows its own new room of 100
                // tiles of id 1, its own room name on the voice trigger, the roulette button's
                // idle text and a hidden mini game panel.
                void OwnScreen()
                {
                    Engine.Tick();
                    ObjectOnMap[] map = Map();
                    Assert.True(map.Length == 100 && map.All(o => o.id == 1));
                    Assert.Equal(room, voice.RoomName);
                    Assert.Equal("РУЛЕТКА", ui.button_start_ruletka.GetComponentInChildren<TMPro.TMP_Text>().text);
                    Assert.False(ui.panel_mini_game.activeSelf);
                }
                OwnScreen();

                // Signing petya in again loads his saved room with tile id 7, which must not reach
                // the local map.
                GameObject petya = world.SignInRemote("petya");
                OwnScreen();
                // Rebuilding, going to the casino, playing the casino object and starting the
                // roulette are each done as petya, and the local screen is checked after every
                // step.
                petya.GetComponent<BuildRezhim>().CmdChangeRoom("5:5:8", "");
                OwnScreen();
                petya.GetComponent<ToggleSpisokRoom>().StartCasino();
                OwnScreen();
                // Calls the casino object's command as the server, passing petya's net id and his
                // connection.
                world.manager.room_casino.network_objectes[0].GetComponent<CasinoObject>().CmdMethod(petya.GetComponent<NetworkIdentity>().netId, petya.GetComponent<NetworkIdentity>().connectionToClient);
                OwnScreen();
                petya.GetComponent<ToggleSpisokRoom>().StartRuletka();
                OwnScreen();
                NoException();
            }
        }

        [Fact]
        public void DisconnectSavesSkinsAndRemovesEmptiedRoom()
        {
            using (var world = new World())
            {
                GameObject player = world.SignIn("vasya");
                Room room = RoomOf(world, "vasya");
                // Kept so that the check after the disconnect can see that the room's mini game
                // manager was destroyed.
                GameObject miniGames = room.mini_game_manager;
                player.GetComponent<SkinHR>().CmdChangeSkin(3, "jackets");
                player.GetComponent<SkinHR>().CmdChangeSkin(9, "hats");
                Engine.Run(0.5f);

                // localConnection is the host's own client, so this disconnects the local player.
                NetworkServer.localConnection.Disconnect();
                Engine.Run(0.5f);
                // Unity's == null is true for destroyed objects, so both the player and the room's
                // mini games are gone.
                Assert.True(player == null && miniGames == null);
                Assert.Same(world.manager.room_casino, world.manager.spisok_room.Single());
                Assert.Empty(world.manager.spisok_connectov);

                SkinHR skin = world.SignInRemote("vasya").GetComponent<SkinHR>();
                // Jacket 3 and hat 9 survived the disconnect, in the order jacket, trousers, hats,
                // eyes, hairs.
                Assert.Equal(new[] { 3, 1, 9, 1, 1 }, new[] { skin.id_jacket, skin.id_trousers, skin.id_hats, skin.id_eyes, skin.id_hairs });
                NoException();
            }
        }

        [Fact]
        public void DisconnectInCasinoKeepsCasinoRoom()
        {
            using (var world = new World())
            {
                world.SignIn("vasya");
                World.Press(World.Ui.button_start_casino);
                Engine.Run(0.5f);
                // Entering the casino removes the player's own room, so the casino is the only
                // room left.
                Assert.Null(RoomOf(world, "vasya"));

                NetworkServer.localConnection.Disconnect();
                Engine.Run(0.5f);
                Room casino = world.manager.spisok_room.Single();
                Assert.Same(world.manager.room_casino, casino);
                // Compared with != null so that a destroyed casino object fails the check.
                Assert.All(casino.network_objectes, o => Assert.True(o != null));
                // The log line shows the player's data was saved even though the player left from
                // the casino.
                Assert.True(World.Logged("сохранили данные ИГРОКА vasya"));
                NoException();
            }
        }
    }
}
