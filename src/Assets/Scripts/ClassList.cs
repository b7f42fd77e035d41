/*
 * Plain data types shared by the server code: a per-connection player record, inventory items,
 * rooms, roulette pairings, tile and block entries, and the two Mirror messages exchanged during
 * login. CustomNetworkManager creates and links them. A ConnectIgroka can sit in the global
 * connection list, a Room's list and a Ruletka's list at the same time. All three lists hold the
 * same object reference.
 */
using Mirror;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace NetManager
{
    /// <summary>
    /// Server-side record for one logged-in client. RequestAuthOrReg fills it from the login reply,
    /// and TeleportOnGamePlayer attaches the spawned player_object.
    /// </summary>
    public class ConnectIgroka
    {
        public NetworkConnectionToClient connection;
        public string nick;
        public string pass;
        public int damage;
        public string owner_lobby;
        public int poryadok_v_lobby;
        public int granata;
        public int raketa;
        public int time_jail;
        public int total_hits;
        public int money;
        public int id_gun = 1;
        public int id_skin = 1;
        public string name_clan = "Чушпан";
        public GameObject player_object;
        public string game_status = "";
        public int status_obuchenie = 0;
        public int daily_nagrada = 0;
        public List<ItemInventory> inventory = new List<ItemInventory>();
        /// <summary>
        /// Database room id. It is matched against Room.player_id_room, never against
        /// Room.network_id.
        /// </summary>
        public int room_id = 0;
        public int id_jacket;
        public int id_trousers;
        public int id_hats;
        public int id_eyes;
        public int id_hairs;

    }

    public class ItemInventory
    {
        public int id_predmet;
        public int count;


    }
    public class Room
    {
        public List<ConnectIgroka> spisok_connectov = new List<ConnectIgroka>();
        public string type;
        /// <summary>
        /// Database room id used to find an existing room when a player joins. The casino room uses
        /// -1.
        /// </summary>
        public int player_id_room;
        /// <summary>
        /// Id handed out by GetNextFreeNetworkIdRoom. It becomes the first field of the
        /// NetworkMatch matchId of every object in the room.
        /// </summary>
        public int network_id;
        public string owner;
        /// <summary>
        /// For non-casino rooms, MinusPlayerInRoom tears the room down once this drops below 1.
        /// </summary>
        public int count_players;

        public GameObject mini_game_manager;

        /// <summary>
        /// An empty string means the layout has not been fetched yet. LoadRoomDataCrt fills both
        /// strings from one reply.
        /// </summary>
        public string structura="";
        public string structura_blocks = "";

        public List<GameObject> network_objectes = new List<GameObject>();
    }
    public class Ruletka
    {
        public int network_id_room;
        public List<ConnectIgroka> spisok_connectov = new List<ConnectIgroka>();
        /// <summary>
        /// A pairing accepts new players only while this is "find" and it holds fewer than two.
        /// </summary>
        public string status = "find";
        public List<string> likes = new List<string>();
    }
    [Serializable]
    public class RoomObject
    {
        public int x;
        public int y;
        public int type;
        public GameObject object_in_room;
        public int uniqueId;
        public int rotate_object = 1;
    }
    [Serializable]
    public class RoomObjectBlock
    {
        public int x;
        public int y;
        public int type;
        public GameObject object_in_room;
        public int uniqueId;
        public int rotate_object = 0;

    }

    public struct NickAndPass : NetworkMessage
    {
        public string nick;
        public string pass;
        /// <summary>
        /// The server compares this float for exact equality with its own version.
        /// </summary>
        public float version;
    }

    public struct ResultAuth : NetworkMessage
    {
        /// <summary>
        /// The server sends "0", "1", "2", "oldversion" or "UNKNOWN".
        /// </summary>
        public string code_result;
        public string nickname;
        public string money;
    }
}
