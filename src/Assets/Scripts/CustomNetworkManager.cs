/*
 * Runs a Mirror server that logs players in through an HTTP backend and places them in networked
 * rooms, and also holds the client side of that login. On server start it loads GameScene
 * additively and builds a permanent casino room. Each login posts credentials, builds a
 * ConnectIgroka from the colon-separated reply and spawns the player into a room keyed by its
 * database id. Connections, rooms and roulette pairings live in three shared lists. Every move
 * between rooms calls MinusPlayerInRoom on the old room before the player's current_room_id and
 * matchId are rewritten. Disconnects save skin data, leave any roulette and release the room.
 */
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace NetManager
{
    public class CustomNetworkManager : NetworkManager
    {
        /// <summary>
        /// Declared with the same name as NetworkManager.singleton, so it hides the base property.
        /// Other scripts can then reach this subclass's lists without a cast.
        /// </summary>
        public static CustomNetworkManager singleton { get; private set; }

        /// <summary>
        /// Holds every authenticated player. Nicks stay unique because RequestAuthOrReg refuses a
        /// nick that is already present.
        /// </summary>
        public List<ConnectIgroka> spisok_connectov = new List<ConnectIgroka>();
        /// <summary>
        /// Holds every live room. GetNextFreeNetworkIdRoom derives new ids from this list and
        /// reorders it in place.
        /// </summary>
        public List<Room> spisok_room = new List<Room>();
        /// <summary>
        /// Each pairing normally has a matching Room of type "ruletka" with the same network id.
        /// </summary>
        public List<Ruletka> spisok_ruletok = new List<Ruletka>();
         /// <summary>
         /// Set once by LoadSceneGame. AddPlayerForCasino moves players into this room.
         /// </summary>
         public Room room_casino;
         /// <summary>
         /// Every HTTP request posts to this base followed by "/request.php".
         /// </summary>
         public string domen = "https://game-server.example";
        public GameObject prefab_mini_game_manager;
        public GameObject casino_object_prefab;
        public GameObject find_para_object_prefab;
        public GameObject viktorina_prefab;
        public GameObject english_prefab;
        public float version=0;
        public int x_spawn=0;
        public int y_spawn=0;
        // переопределяем метод Awake чтобы задать синглтон при создании
        public override void Awake()
        {
            base.Awake();
            singleton = this;
        }

        public override void OnStartClient()
        {
            base.OnStartClient();

            // Registered when the client starts, so the reply handler exists before
            // SendAuthNaServer can send a login.
            NetworkClient.RegisterHandler<ResultAuth>(ObrabotkaResultAuth, true);

        }


        public override void OnStartServer()
        {
            base.OnStartServer();

            // Login messages are handled before the game scene finishes loading. The casino room
            // only appears once LoadSceneGame completes.
            NetworkServer.RegisterHandler<NickAndPass>(IgrokOtpravilAuth);

            StartCoroutine(LoadSceneGame());
            Debug.Log("запущен сервер");
        }


        /// <summary>
        /// Returns the smallest positive id not taken by any room. Ids 1, 2, 4 give 3. Ids 1, 2, 3
        /// give 4. An empty list gives 1.
        /// </summary>
        public int GetNextFreeNetworkIdRoom()
        {
            // The scan below relies on ascending order to spot the first gap, so the shared list
            // is sorted in place here.
            spisok_room.Sort((x, y) => x.network_id.CompareTo(y.network_id));

            int nextFreeId = 1;

            foreach (Room room in spisok_room)
            {
                if (room.network_id == nextFreeId)
                {
                    nextFreeId++;
                }
                else
                {
                    // The first id that does not match the counter is the gap. For ids 1, 2, 4 the
                    // counter reaches 3, meets 4 and returns 3.
                    return nextFreeId;
                }
            }

            return nextFreeId;
        }


        /// <summary>
        /// Waits for the Auth scene, adds GameScene with its own 2D physics, makes it active and
        /// builds the casino room with four spawned objects.
        /// </summary>
        IEnumerator LoadSceneGame()
        {

            while (!SceneManager.GetSceneByName("Auth").isLoaded)
            {
                yield return null;
            }

            LoadSceneParameters sceneParameters = new LoadSceneParameters(LoadSceneMode.Additive, LocalPhysicsMode.Physics2D);
            SceneManager.LoadScene("GameScene", sceneParameters);
            while (!SceneManager.GetSceneByName("GameScene").isLoaded)
            {
                yield return null;
            }

            // Unity places newly instantiated objects in the active scene, so this puts the casino
            // objects and later spawns into GameScene.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName("GameScene"));



            Room new_room_casino = new Room();
            new_room_casino.network_id = GetNextFreeNetworkIdRoom();
            // Set to -1 so that the database room id lookups in PlusPlayerInRoom and
            // TeleportOnGamePlayer do not select the casino.
            new_room_casino.player_id_room = -1;
            new_room_casino.owner = "CASINO";
            // The type "casino" makes MinusPlayerInRoom skip this room, so it is never torn down.
            new_room_casino.count_players = 1;
            new_room_casino.type = "casino";

            int network_id_room = new_room_casino.network_id;
            int i = 5;
            int j = 5;
            float x_iso = 7.07f;
            float y_iso = 3.52f;

            // Converts isometric grid cell (i, j) to world space. For i=5 and j=5, x = 35.35 -
            // 35.35 = 0 and y = -17.6 - 17.6 = -35.2.
            float x = (i * x_iso) - (j * x_iso);
            float y = -(i * y_iso) - (j * y_iso);
            var spawnPosition = new Vector3(x, y, 0f);
            GameObject casino_object = Instantiate(casino_object_prefab, spawnPosition, Quaternion.identity);
            // Guid(int, short, short, byte[8]) puts the room id in the first field and zeros in
            // the rest. Every object in one room therefore carries an identical matchId.
            casino_object.GetComponent<NetworkMatch>().matchId = new System.Guid(network_id_room, 0, 0, new byte[8]);
            NetworkServer.Spawn(casino_object);
            new_room_casino.network_objectes.Add(casino_object);


            i = 8;
            j = 5;
            x_iso = 7.07f;
            y_iso = 3.52f;

            // For i=8 and j=5, x = 3 × 7.07 = 21.21 and y = -13 × 3.52 = -45.76.
            x = (i * x_iso) - (j * x_iso);
            y = -(i * y_iso) - (j * y_iso);
            spawnPosition = new Vector3(x, y, 0f);
            GameObject find_para_object = Instantiate(find_para_object_prefab, spawnPosition, Quaternion.identity);
            find_para_object.GetComponent<NetworkMatch>().matchId = new System.Guid(network_id_room, 0, 0, new byte[8]);
            NetworkServer.Spawn(find_para_object);
            new_room_casino.network_objectes.Add(find_para_object);


            i = 2;
            j = 3;
            x_iso = 7.07f;
            y_iso = 3.52f;

            // For i=2 and j=3, x = -7.07 and y = -5 × 3.52 = -17.6.
            x = (i * x_iso) - (j * x_iso);
            y = -(i * y_iso) - (j * y_iso);
            spawnPosition = new Vector3(x, y, 0f);
            GameObject viktorina_object = Instantiate(viktorina_prefab, spawnPosition, Quaternion.identity);
            viktorina_object.GetComponent<NetworkMatch>().matchId = new System.Guid(network_id_room, 0, 0, new byte[8]);
            NetworkServer.Spawn(viktorina_object);
            new_room_casino.network_objectes.Add(viktorina_object);


            i = 2;
            j = 5;
            x_iso = 7.07f;
            y_iso = 3.52f;

            // For i=2 and j=5, x = -3 × 7.07 = -21.21 and y = -7 × 3.52 = -24.64.
            x = (i * x_iso) - (j * x_iso);
            y = -(i * y_iso) - (j * y_iso);
            spawnPosition = new Vector3(x, y, 0f);
            GameObject english_object = Instantiate(english_prefab, spawnPosition, Quaternion.identity);
            english_object.GetComponent<NetworkMatch>().matchId = new System.Guid(network_id_room, 0, 0, new byte[8]);
            NetworkServer.Spawn(english_object);
            new_room_casino.network_objectes.Add(english_object);

            spisok_room.Add(new_room_casino);
            room_casino = new_room_casino;
        }



        /// <summary>
        /// Client-side wait that only finishes once GameScene is loaded. The server's SceneMessage
        /// triggers that load.
        /// </summary>
        IEnumerator LoadSceneGamePlayer()
        {


            while (!SceneManager.GetSceneByName("GameScene").isLoaded)
            {
                yield return null;
            }
        }


        public void ObrabotkaResultAuth(ResultAuth response)
        {
            Debug.Log(response.code_result);
            // "0" and "oldversion" are passed to the SendNick UI. "1" and "2" mean the server
            // spawned the player. Any other code, such as "UNKNOWN", is only logged.
            if (response.code_result == "0")
            {
                SendNick.singleton.RpcOtvetResultAuth("0");

            }
            else if (response.code_result == "1")
            {

                StartCoroutine(LoadSceneGamePlayer());


            }
            else if (response.code_result == "2")
            {
                StartCoroutine(LoadSceneGamePlayer());
            }
            else if (response.code_result == "oldversion")
            {
                SendNick.singleton.RpcOtvetResultAuth(response.code_result);

            }
        }


         public override void OnServerDisconnect(NetworkConnectionToClient conn)
        {

             // Matched by connection. A client that never finished login has no record, and only
             // the base handling runs for it.
             ConnectIgroka playerToRemove = spisok_connectov.FirstOrDefault(igrok => igrok.connection == conn);

             if (playerToRemove != null)
             {
                 // A coroutine runs synchronously up to its first yield. The SkinHR values are
                 // therefore copied into the form now, before base.OnServerDisconnect destroys the
                 // player object.
                 StartCoroutine(SaveDataPlayer(playerToRemove));
                 // Leaving roulette first sends the player back to their own room and updates
                 // current_room_id. The next line then decrements that room instead of the removed
                 // roulette room.
                 RemovePlayerFromRoulette(playerToRemove.nick);
                 MinusPlayerInRoom(playerToRemove.player_object.GetComponent<ToggleSpisokRoom>().current_room_id);
                 spisok_connectov.Remove(playerToRemove);
             }
             base.OnServerDisconnect(conn);
        }
        /// <summary>
        /// Saves the skin ids from the live SkinHR component, not from the ConnectIgroka fields.
        /// Changes made during the session are included.
        /// </summary>
        IEnumerator SaveDataPlayer(ConnectIgroka connectedPlayer)
        {
            string url = domen + "/request.php";
            WWWForm form = new WWWForm();
            form.AddField("save_data_player", connectedPlayer.nick);
            form.AddField("id_jacket", connectedPlayer.player_object.GetComponent<SkinHR>().id_jacket);
            form.AddField("id_trousers", connectedPlayer.player_object.GetComponent<SkinHR>().id_trousers);
            form.AddField("id_hats", connectedPlayer.player_object.GetComponent<SkinHR>().id_hats);
            form.AddField("id_eyes", connectedPlayer.player_object.GetComponent<SkinHR>().id_eyes);
            form.AddField("id_hair", connectedPlayer.player_object.GetComponent<SkinHR>().id_hairs);

            UnityWebRequest request = UnityWebRequest.Post(url, form);

            // On failure the result is only logged. No retry is made.
            yield return request.SendWebRequest(); 

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("сохранили данные ИГРОКА "+ connectedPlayer.nick);


                Debug.Log(request.downloadHandler.text);
            }
            else
            {
                Debug.LogError("Ошибка при отправке данных: " + request.error);
            }

            request.Dispose();
        }
        public void SendAuthNaServer(string nick, string pass)
        {
            NickAndPass nap = new NickAndPass
            {
                nick = nick,
                pass = pass,
                version=version

            };
            // The nick, password and this client's version field go to IgrokOtpravilAuth on the
            // server.
            NetworkClient.Send(nap);
        }



        public void IgrokOtpravilAuth(NetworkConnectionToClient conn, NickAndPass message)
        {
            Debug.Log(message.version);
            // Exact float equality: any version difference rejects the login before any HTTP call.
            if (message.version == version)
            {
                StartCoroutine(RequestAuthOrReg(conn, message));

            }
            else
            {
                // The rejection carries only the code, with no nickname or money.
                ResultAuth resultAuth = new ResultAuth()
                {
                    code_result = "oldversion"
                };
                conn.Send(resultAuth);
            }

        }

        
        
     private IEnumerator RequestAuthOrReg(NetworkConnectionToClient conn, NickAndPass message)
    {
        // If the nick is already online, no request is made and nothing is sent back to the
        // client.
        if (!spisok_connectov.Any(player => player.nick == message.nick))
         {
        string url = domen + "/request.php";
        WWWForm form = new WWWForm();
        form.AddField("nickname", message.nick);
        form.AddField("password", message.pass);

        UnityWebRequest request = UnityWebRequest.Post(url, form);
        yield return request.SendWebRequest();
        Debug.Log("запрос");
        // The nick is checked again after the request. Another login with the same nick may have
        // completed while this one waited. In that case, and on HTTP failure, no reply is sent.
        if (request.result == UnityWebRequest.Result.Success && !spisok_connectov.Any(player => player.nick == message.nick))
        {
             

            Debug.Log("запрос успешен");
            // The reply is a code followed by nine fields. "1:12:500:3:1:2:4:1:5:2" gives room_id
            // 12, money 500, tutorial step 3, daily reward 1, jacket 2, trousers 4, hats 1, eyes 5
            // and hair 2.
            string[] words = request.downloadHandler.text.Split(':');
            Debug.Log(request.downloadHandler.text);

            ResultAuth resultAuth;

            // Code "0" creates no player record and spawns nothing. It only reports the code and
            // nick back.
            if (words[0] == "0")
            {
                resultAuth = new ResultAuth()
                {
                    code_result = words[0],
                    nickname = message.nick,
                };
            }

            else if (words[0] == "1")
            {
                

                    resultAuth = new ResultAuth()
                {
                    code_result = words[0],
                };


                // The record must be in spisok_connectov before TeleportOnGamePlayer runs, because
                // that method finds the player by connection.
                ConnectIgroka new_player = new ConnectIgroka();
                new_player.connection = conn;
                new_player.nick = message.nick;
                new_player.pass = message.pass;
                new_player.room_id = int.Parse(words[1]);
                new_player.money = int.Parse(words[2]);
                new_player.status_obuchenie = int.Parse(words[3]);
                new_player.daily_nagrada = int.Parse(words[4]);
                new_player.id_jacket = int.Parse(words[5]);
                new_player.id_trousers = int.Parse(words[6]);
                new_player.id_hats = int.Parse(words[7]);
                new_player.id_eyes = int.Parse(words[8]);
                new_player.id_hairs = int.Parse(words[9]);
                spisok_connectov.Add(new_player);

                    // The player is spawned and the scene message sent before resultAuth goes out
                    // at the end of this block.
                    TeleportOnGamePlayer(conn);


            }

            else if (words[0] == "2")
            {
                resultAuth = new ResultAuth()
                {
                    code_result = words[0],
                    nickname = message.nick,

                };





                    // Code "2" reads the same fields as "1" but ignores fields 3 and 4. The
                    // tutorial step and daily reward start at 0.
                    ConnectIgroka new_player = new ConnectIgroka();
                new_player.connection = conn;
                new_player.nick = message.nick;
                new_player.pass = message.pass;
                new_player.room_id = int.Parse(words[1]);
                new_player.money = int.Parse(words[2]);
                new_player.status_obuchenie = 0;
                new_player.daily_nagrada = 0;
                new_player.id_jacket= int.Parse(words[5]);
                new_player.id_trousers = int.Parse(words[6]);
                new_player.id_hats = int.Parse(words[7]);
                new_player.id_eyes = int.Parse(words[8]);
                new_player.id_hairs = int.Parse(words[9]);
                spisok_connectov.Add(new_player);

                    TeleportOnGamePlayer(conn);

            }

            else
            {
                        Debug.Log("хз");
                resultAuth = new ResultAuth()
                {
                    code_result = "UNKNOWN",
                    nickname = message.nick,
                    money = "0"
                   
                };
            }

                // One send covers every code. For "1" it carries neither nickname nor money.
                conn.Send(resultAuth);
                Debug.Log("перемещаем");
            }

              request.Dispose();
         }
        else
        {
            Debug.Log("игрок уже на сервере");
        }
     }
    
    
    

   

        /// <summary>
        /// Takes a network id, not a database id. For a room with 2 players the count becomes 1 and
        /// the room stays. At 1 the count becomes 0, and its mini game manager, spawned objects and
        /// list entry are removed. Unknown ids and the casino are left alone.
        /// </summary>
        public void MinusPlayerInRoom(int networkRoomId)
        {

            Room room_to_update = spisok_room.Find(room => room.network_id == networkRoomId);

            if (room_to_update != null)
            {
                if (room_to_update.type != "casino")
                {
                    room_to_update.count_players--;

                    if (room_to_update.count_players < 1)
                    {
                        NetworkServer.Destroy(room_to_update.mini_game_manager);

                       

                        foreach (GameObject build in room_to_update.network_objectes)
                        {
                            // Entries may already have been destroyed elsewhere, so null
                            // references are skipped.
                            if(build!=null)
                            NetworkServer.Destroy(build);
                        }
                        spisok_room.Remove(room_to_update);

                    }
                }






                Debug.Log("Комната обновлена успешно.");
            }
            
        }

        /// <summary>
        /// Joins or creates the room for a database room id, links the player to its mini game
        /// manager and its tile layout, and returns the room's network id. The caller must store
        /// that id in current_room_id.
        /// </summary>
        public int PlusPlayerInRoom(GameObject player,int player_id_room, string owner_room)
        {
            Room room_to_update = spisok_room.Find(r => r.player_id_room == player_id_room);
            Room new_room = null;
            int id_room =0;

            if (room_to_update != null)
            {
                new_room = room_to_update;
                // An existing room only gains a player. Its mini game manager and cached layout
                // are reused.
                new_room.count_players++;
                id_room = new_room.network_id;


            }
            else
            {

                new_room = new Room();
                new_room.network_id = GetNextFreeNetworkIdRoom();
                new_room.owner = owner_room;
                new_room.count_players = 1;
                new_room.player_id_room = player_id_room;
                new_room.type = "player";
                id_room = new_room.network_id;

                // Each new player room gets its own mini game manager, tagged with the room's
                // matchId.
                GameObject mini_game_manager = Instantiate(prefab_mini_game_manager, Vector3.zero, Quaternion.identity);
                mini_game_manager.GetComponent<NetworkMatch>().matchId = new System.Guid(id_room, 0, 0, new byte[8]);
                NetworkServer.Spawn(mini_game_manager);
                new_room.mini_game_manager = mini_game_manager;



                spisok_room.Add(new_room);

            }
            if (new_room.mini_game_manager != null)
            {
                player.GetComponent<PlayerMiniGame>().mini_game_manager = new_room.mini_game_manager.GetComponent<MiniGameManager>();
            }






            // A cached layout builds tiles immediately. Otherwise LoadRoomDataCrt fetches it,
            // caches it on the room and builds tiles if the player is still there.
            if (new_room.structura != "")
            {
                player.GetComponent<IsoTileGenerator>().TileGenerator(new_room.structura, new_room.structura_blocks);
            }
            else
            {
                StartCoroutine(LoadRoomDataCrt(new_room, player, player_id_room,id_room));

            }


            return id_room;

        }



        /// <summary>
        /// Precondition: a ConnectIgroka for this connection is already in spisok_connectov. It
        /// spawns the player into the room for its database room_id and hands the object to Mirror.
        /// </summary>
        public void TeleportOnGamePlayer(NetworkConnectionToClient conn_player)
        {
            Debug.Log("перемещаем в методе ");
            ConnectIgroka connectedPlayer = spisok_connectov.Find(player => player.connection == conn_player);

            Vector3 spawnPosition = Vector3.zero;


            
            int targetRoomId = connectedPlayer.room_id;
            int id_room_to_spawn;
            // The lookup uses the database id, so every player whose room_id matches shares one
            // network room.
            Room targetRoom = spisok_room.Find(room => room.player_id_room == targetRoomId);
           
            if (targetRoom != null)
            {

                targetRoom.count_players++;
                id_room_to_spawn = targetRoom.network_id;
            }
            else
            {

                targetRoom = new Room();
                targetRoom.network_id = GetNextFreeNetworkIdRoom();
                targetRoom.player_id_room = targetRoomId;
                targetRoom.owner = connectedPlayer.nick;
                targetRoom.count_players = 1;
                targetRoom.type = "player";
                id_room_to_spawn = targetRoom.network_id;

                GameObject mini_game_manager = Instantiate(prefab_mini_game_manager, Vector3.zero,Quaternion.identity);
               mini_game_manager.GetComponent<NetworkMatch>().matchId = new System.Guid(id_room_to_spawn, 0, 0, new byte[8]);
               NetworkServer.Spawn(mini_game_manager);

                targetRoom.mini_game_manager= mini_game_manager;


                spisok_room.Add(targetRoom);

            }

            Debug.Log("его айди комнаты: " + connectedPlayer.room_id);

           
            // spawnPosition stays at Vector3.zero, so every player starts at the origin.
            GameObject player_object = Instantiate(playerPrefab, spawnPosition, Quaternion.identity);
            player_object.GetComponent<NetworkMatch>().matchId = new System.Guid(id_room_to_spawn, 0, 0, new byte[8]);

            player_object.GetComponent<ToggleSpisokRoom>().current_room_id = id_room_to_spawn;
            player_object.GetComponent<ToggleSpisokRoom>().current_room_owner = connectedPlayer.nick;
            player_object.GetComponent<PlayerNick>().nick = connectedPlayer.nick;
            player_object.GetComponent<Money>().money = connectedPlayer.money;
            if (targetRoom.mini_game_manager != null)
            {
                player_object.GetComponent<PlayerMiniGame>().mini_game_manager = targetRoom.mini_game_manager.GetComponent<MiniGameManager>();
            }



            player_object.GetComponent<PlayerTutorial>().cmd_id_step = connectedPlayer.status_obuchenie;
            player_object.GetComponent<DailyNargada>().est_nagrada = connectedPlayer.daily_nagrada;

            player_object.GetComponent<SkinHR>().id_jacket = connectedPlayer.id_jacket;
            player_object.GetComponent<SkinHR>().id_trousers = connectedPlayer.id_trousers;
            player_object.GetComponent<SkinHR>().id_hats = connectedPlayer.id_hats;
            player_object.GetComponent<SkinHR>().id_eyes = connectedPlayer.id_eyes;
            player_object.GetComponent<SkinHR>().id_hairs = connectedPlayer.id_hairs;


            // Stored so that disconnects, roulette and casino moves can reach the player's
            // components.
            connectedPlayer.player_object = player_object;


            // A fetch happens only when the layout is not yet cached. A cached layout gets no tile
            // call here.
            if (targetRoom.structura == "")
            {
                StartCoroutine(LoadRoomDataCrt(targetRoom, connectedPlayer.player_object, targetRoom.player_id_room, targetRoom.network_id));

            }

            // The client is told to load GameScene additively before the player object is added
            // for its connection.
            SceneMessage sceneMessage = new SceneMessage
            {
                sceneName = "GameScene",
                sceneOperation = SceneOperation.LoadAdditive,
            };

            conn_player.Send(sceneMessage);

            NetworkServer.AddPlayerForConnection(conn_player, player_object);


            // Получаем сцену, к которой нужно добавить объект
            Scene scene = SceneManager.GetSceneByName("GameScene");
            // Moves the player object into GameScene explicitly, so it ends up there whichever
            // scene Instantiate used.
            if (scene.IsValid())
            {

                // Перемещаем объект на сцену
                SceneManager.MoveGameObjectToScene(player_object, scene);
                Debug.Log("переместили на сцену");
            }
        }


        /// <summary>
        /// Fetches a room layout by database id, caches it on the room and builds tiles for the
        /// player only if they are still in that network room.
        /// </summary>
        public IEnumerator LoadRoomDataCrt(Room room,GameObject player_object, int id_player_room, int id_network_room)
        {
            Debug.Log("начали грузить комнату");
            string url = domen + "/request.php";
            WWWForm form = new WWWForm();
            form.AddField("get_info_room", id_player_room);

            UnityWebRequest www = UnityWebRequest.Post(url, form);

            yield return www.SendWebRequest();

            // On failure structura stays empty, so the next player joining this room triggers a
            // new fetch.
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogError("Failed to load room data. Error: " + www.error);
                www.Dispose();
                yield break;
            }
            Debug.Log("ответ комнаты:" + www.downloadHandler.text);



            if (room != null)
            {
                // The reply is expected as the layout, a '?', then the blocks string.
                string[] parts = www.downloadHandler.text.Split('?');
                string structure = parts[0];
                string blocks = parts[1];
                room.structura = structure;
                room.structura_blocks = blocks;
            }
            // The player may have changed rooms while the request was running. Tiles are rebuilt
            // only if current_room_id still equals the network id the fetch was made for.
            if (player_object != null && player_object.GetComponent<ToggleSpisokRoom>().current_room_id == id_network_room)
            {
                player_object.GetComponent<IsoTileGenerator>().TileGenerator(room.structura, room.structura_blocks);
            }

            www.Dispose();
        }






        /// <summary>
        /// Builds 100 entries in x:y:value form separated by '/'. Next(1, 10) excludes 10, so
        /// values run from 1 to 9. An example start is "0:0:4/0:1:7/".
        /// </summary>
        private string GenerateRoomStructure()
        {
            System.Random random = new System.Random();
            string roomStructure = "";

            for (int x = 0; x < 10; x++)
            {
                for (int y = 0; y < 10; y++)
                {
                     int randomValue = random.Next(1, 10); 
                    roomStructure += $"{x}:{y}:{randomValue}/";
                }
            }

            // Удаляем лишний слеш в конце строки
            roomStructure = roomStructure.Remove(roomStructure.Length - 1);

            return roomStructure;
        }

        /// <summary>
        /// Works as a toggle. A player already in a pairing is removed. Otherwise the player joins
        /// an open pairing or a new one, leaves the current room and gets a flat 10×10 layout.
        /// </summary>
        public void AddPlayerToRoulette(string nick)
        {
            ConnectIgroka playerToAdd = null;
        
            // Находим игрока по нику в спискеconectovIgrokov
            foreach (ConnectIgroka player in spisok_connectov)
            {
                if (player.nick == nick)
                {
                    playerToAdd = player;
                    break;
                }
            }
        
            if (playerToAdd != null)
            {
                bool playerFound = false;
        
                // Проверяем, есть ли игрок уже в рулетке
                foreach (Ruletka ruletka in spisok_ruletok)
                {
                    // Contains compares by reference, which works because every list holds the
                    // same ConnectIgroka objects.
                    if (ruletka.spisok_connectov.Contains(playerToAdd))
                    {
                        playerFound = true;
                        Debug.Log("Игрок " + nick+ " уже находится в рулетке");
                        break;
                    }
                }
        
                if (!playerFound)
                {
                    int network_id_room = 0;
                    Ruletka existingRuletka = null;
        
                    // Находим рулетку для добавления игрока
                    foreach (Ruletka ruletka in spisok_ruletok)
                    {
                        // Takes the first pairing that is still searching and has fewer than two
                        // players. This fills existing pairings before new ones are made.
                        if (ruletka.status == "find" && ruletka.spisok_connectov.Count < 2)
                        {
                            existingRuletka = ruletka;
                            network_id_room = existingRuletka.network_id_room;
                            break;
                        }
                    }
        
                    if (existingRuletka == null)
                    {
                        // Создаем новую рулетку и добавляем игрока
                        existingRuletka = new Ruletka();
                        // The id comes from spisok_room. The matching room is added just below, so
                        // the next call cannot hand out the same id.
                        existingRuletka.network_id_room = GetNextFreeNetworkIdRoom();
                        network_id_room = existingRuletka.network_id_room;
                        spisok_ruletok.Add(existingRuletka);
                        Debug.Log("Создана новая рулетка и добавлен игрок " + nick);
                    }
        
                    existingRuletka.spisok_connectov.Add(playerToAdd);
                    playerToAdd.player_object.GetComponent<SkinHR>().visible = false;
        
                    Room ruletka_room = spisok_room.Where(room => room.network_id == network_id_room).FirstOrDefault();
        
                    if (ruletka_room == null)
                    {
                        ruletka_room = new Room();
                        ruletka_room.owner = "ruletka";
                        ruletka_room.type = "ruletka";
                        ruletka_room.network_id = network_id_room;
        
                        spisok_room.Add(ruletka_room);
                    }
        
                    ruletka_room.spisok_connectov.Add(playerToAdd);
                    // The room's count mirrors the pairing's size rather than being incremented.
                    ruletka_room.count_players = existingRuletka.spisok_connectov.Count;
                    // The player must leave the old room while current_room_id still holds it. The
                    // id is overwritten on the lines after this.
                    MinusPlayerInRoom(playerToAdd.player_object.GetComponent<ToggleSpisokRoom>().current_room_id);
        
                    playerToAdd.player_object.GetComponent<ToggleSpisokRoom>().current_room_id = network_id_room;
                    playerToAdd.player_object.GetComponent<ToggleSpisokRoom>().current_room_owner = "ruletka";
                    playerToAdd.player_object.GetComponent<SkinHR>().visible = false;
                    playerToAdd.player_object.GetComponent<ToggleSpisokRoom>().SuccessChangeRoom(network_id_room, "ruletka");
                    // The new matchId moves the player object into the roulette room's group.
                    playerToAdd.player_object.GetComponent<NetworkMatch>().matchId = new System.Guid(network_id_room, 0, 0, new byte[8]);
        
                    playerToAdd.player_object.GetComponent<ToggleSpisokRoom>().ChangeTextButtonRuletka("ОСТАНОВИТЬ");
        
                    // Fixed 10×10 layout in the same x:y:value format, with value 10 in every cell
                    // and an empty blocks string.
                    playerToAdd.player_object.GetComponent<IsoTileGenerator>().TileGenerator("0:0:10/0:1:10/0:2:10/0:3:10/0:4:10/0:5:10/0:6:10/0:7:10/0:8:10/0:9:10/1:0:10/1:1:10/1:2:10/1:3:10/1:4:10/1:5:10/1:6:10/1:7:10/1:8:10/1:9:10/2:0:10/2:1:10/2:2:10/2:3:10/2:4:10/2:5:10/2:6:10/2:7:10/2:8:10/2:9:10/3:0:10/3:1:10/3:2:10/3:3:10/3:4:10/3:5:10/3:6:10/3:7:10/3:8:10/3:9:10/4:0:10/4:1:10/4:2:10/4:3:10/4:4:10/4:5:10/4:6:10/4:7:10/4:8:10/4:9:10/5:0:10/5:1:10/5:2:10/5:3:10/5:4:10/5:5:10/5:6:10/5:7:10/5:8:10/5:9:10/6:0:10/6:1:10/6:2:10/6:3:10/6:4:10/6:5:10/6:6:10/6:7:10/6:8:10/6:9:10/7:0:10/7:1:10/7:2:10/7:3:10/7:4:10/7:5:10/7:6:10/7:7:10/7:8:10/7:9:10/8:0:10/8:1:10/8:2:10/8:3:10/8:4:10/8:5:10/8:6:10/8:7:10/8:8:10/8:9:10/9:0:10/9:1:10/9:2:10/9:3:10/9:4:10/9:5:10/9:6:10/9:7:10/9:8:10/9:9:10","");
        

                }
                else
                {
                    // Убираем игрока из рулетки
                    RemovePlayerFromRoulette(nick);
                    // The button is reset here because RemovePlayerFromRoulette only resets it for
                    // players it found in a roulette room.
                    playerToAdd.player_object.GetComponent<ToggleSpisokRoom>().ChangeTextButtonRuletka("РУЛЕТКА");
                }
            }
            else
            {
                Debug.Log("Игрок с ником " + nick+ " не найден");
            }
        }
        
        
        
        
        
        
        
        /// <summary>
        /// Dissolves the whole pairing containing the nick. Every member, not only the leaving one,
        /// goes back to the room for their database room_id.
        /// </summary>
        public void RemovePlayerFromRoulette(string nick)
        {
            ConnectIgroka playerToRemove = null;
            Ruletka existingRuletka = null;
        
            // Находим игрока и рулетку, в которой он находится
            foreach (Ruletka ruletka in spisok_ruletok)
            {
                foreach (ConnectIgroka player in ruletka.spisok_connectov)
                {
                    if (player.nick == nick)
                    {
                        playerToRemove = player;
                        existingRuletka = ruletka;
                        break;
                    }
                }
        
                if (playerToRemove != null)
                {
                    break;
                }
            }
        
            if (playerToRemove != null && existingRuletka != null)
            {
                Room ruletka_room = null;
        
                // Находим комнату рулетки
                foreach (Room room in spisok_room)
                {
                    // The roulette room is found by type and membership, not by the pairing's
                    // network id.
                    if (room.type == "ruletka" && room.spisok_connectov.Contains(playerToRemove))
                    {
                        ruletka_room = room;
                        break;
                    }
                }
        
                if (ruletka_room != null)
                {
                    foreach (ConnectIgroka player in existingRuletka.spisok_connectov)
                    {
                        if (player != null && player.player_object != null)
                        {
                            // Decrements the roulette room, then rejoins the player's database
                            // room through PlusPlayerInRoom. That may recreate the room and fetch
                            // its layout.
                            MinusPlayerInRoom(player.player_object.GetComponent<ToggleSpisokRoom>().current_room_id);
        
                            int current_room_id = PlusPlayerInRoom(player.player_object, player.room_id, player.nick);
        
                            player.player_object.GetComponent<ToggleSpisokRoom>().current_room_id = current_room_id;
                            player.player_object.GetComponent<ToggleSpisokRoom>().current_room_owner = player.nick;
                            player.player_object.GetComponent<SkinHR>().visible = true;
                            player.player_object.GetComponent<ToggleSpisokRoom>().SuccessChangeRoom(current_room_id, player.nick);
                            player.player_object.GetComponent<NetworkMatch>().matchId = new System.Guid(current_room_id, 0, 0, new byte[8]);
        
                            player.player_object.GetComponent<ToggleSpisokRoom>().ChangeTextButtonRuletka("РУЛЕТКА");
                        }
                    }
        
                    // Both entries are removed after every member has moved out.
                    spisok_room.Remove(ruletka_room);
                    spisok_ruletok.Remove(existingRuletka);
                    Debug.Log("Игрок " + nick+ " вышел из рулетки, рулетка удалена");
                }
                else
                {
                    // With no roulette room found, only the pairing is dropped, and the players'
                    // room state is left unchanged.
                    spisok_ruletok.Remove(existingRuletka);
                    Debug.Log("Игрок " + nick+ " находится не в комнате с owner == 'ruletka'");
                }
            }
            else
            {
                Debug.Log("Игрок с ником " + nick+ " не найден в рулетке");
            }
        }
        
        
        /// <summary>
        /// Moves a player by nick from their current room into the shared casino room. The casino's
        /// count is not changed because MinusPlayerInRoom skips casino rooms.
        /// </summary>
        public void AddPlayerToCasino(string nick)
        {
            ConnectIgroka playerToAdd = null;

            // Находим игрока по нику в спискеconectovIgrokov
            foreach (ConnectIgroka player in spisok_connectov)
            {
                if (player.nick == nick)
                {
                    playerToAdd = player;
                    break;
                }
            }

            if (playerToAdd != null)
            {
                // The player leaves the previous room while current_room_id still names it.
                MinusPlayerInRoom(playerToAdd.player_object.GetComponent<ToggleSpisokRoom>().current_room_id);


                playerToAdd.player_object.GetComponent<ToggleSpisokRoom>().current_room_id = room_casino.network_id;
                playerToAdd.player_object.GetComponent<ToggleSpisokRoom>().current_room_owner = "casino";
                playerToAdd.player_object.GetComponent<SkinHR>().visible = true;
                playerToAdd.player_object.GetComponent<ToggleSpisokRoom>().SuccessChangeRoom(room_casino.network_id, "casino");
                playerToAdd.player_object.GetComponent<NetworkMatch>().matchId = new System.Guid(room_casino.network_id, 0, 0, new byte[8]);
                              // The casino gets the same fixed 10×10 layout with value 10 in every
                              // cell and no blocks.
                              playerToAdd.player_object.GetComponent<IsoTileGenerator>().TileGenerator("0:0:10/0:1:10/0:2:10/0:3:10/0:4:10/0:5:10/0:6:10/0:7:10/0:8:10/0:9:10/1:0:10/1:1:10/1:2:10/1:3:10/1:4:10/1:5:10/1:6:10/1:7:10/1:8:10/1:9:10/2:0:10/2:1:10/2:2:10/2:3:10/2:4:10/2:5:10/2:6:10/2:7:10/2:8:10/2:9:10/3:0:10/3:1:10/3:2:10/3:3:10/3:4:10/3:5:10/3:6:10/3:7:10/3:8:10/3:9:10/4:0:10/4:1:10/4:2:10/4:3:10/4:4:10/4:5:10/4:6:10/4:7:10/4:8:10/4:9:10/5:0:10/5:1:10/5:2:10/5:3:10/5:4:10/5:5:10/5:6:10/5:7:10/5:8:10/5:9:10/6:0:10/6:1:10/6:2:10/6:3:10/6:4:10/6:5:10/6:6:10/6:7:10/6:8:10/6:9:10/7:0:10/7:1:10/7:2:10/7:3:10/7:4:10/7:5:10/7:6:10/7:7:10/7:8:10/7:9:10/8:0:10/8:1:10/8:2:10/8:3:10/8:4:10/8:5:10/8:6:10/8:7:10/8:8:10/8:9:10/9:0:10/9:1:10/9:2:10/9:3:10/9:4:10/9:5:10/9:6:10/9:7:10/9:8:10/9:9:10", "");


            }
        }

    }


}
