/*
 * Builds the client's view of a room from two strings that the server holds. The local player's
 * Start sends the current room id to the server. The server looks the room up and sends its floor
 * and block strings back to the owning client. That client then replaces every child of ParentMap.
 * Each floor or block entry is matched to a prefab from BuildRezhim by id, placed on an isometric
 * grid, given an ObjectOnMap component and recorded in roomStructure or roomStructureBlocks, with
 * uniqueId values drawn from the shared lastUsedId counter.
 */
using Mirror;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UIElements;

namespace NetManager {
    public class IsoTileGenerator : NetworkBehaviour {
        public GameObject tileTravaPrefab;
        public GameObject tilePesokPrefab;
        public Transform parentRoom;
        public int numRows = 5;
        public int numColumns = 5;
        /// <summary>
        /// Full tile footprint in world units; each grid step below moves half of the width and
        /// half of the height.
        /// </summary>
        public Vector2 tileSize = new Vector2(11.27f, 5.37f);
        public List<RoomObject> roomStructure;
        public List<RoomObjectBlock> roomStructureBlocks;
        /// <summary>
        /// Next uniqueId to hand out; it is reset to 0 on every build and shared by floors and
        /// blocks, so with three floor tiles the first block gets 3.
        /// </summary>
        public int lastUsedId;

        void Start() {
            // Only the owning client asks, so each player requests its room once, when its player
            // object starts.
            if (isLocalPlayer) {
                Debug.Log("старт");
                LoadRoomData(GetComponent<ToggleSpisokRoom>().current_room_id);
            }

        } 


        [Command]
        public void LoadRoomData(int room_id) {
            Debug.Log("запросили комнату");
            // Takes the first room whose network_id matches; with no match nothing is sent back
            // and the client's map stays as it was.
            Room room = CustomNetworkManager.singleton.spisok_room.Find(room => room.network_id == room_id);
            if(room != null) {
                Debug.Log("ответ комнаты: "+room.structura+ " " + room.structura_blocks); 
                TileGenerator(room.structura, room.structura_blocks);
            }
            else {
                Debug.Log("комнаты нет");
            }
        }

        /// <summary>
        /// Without a connection argument this reaches only the client that owns this player object,
        /// which then builds the map locally.
        /// </summary>
        [TargetRpc]
        public void TileGenerator(string pol_structura, string structura_blocks) {
            LocalTileGenerator(pol_structura, structura_blocks);
        }

        /// <summary>
        /// Floor format is x:y:type entries joined by '/', block format is x:y:type:rotate entries
        /// joined by '/'; a non-integer field makes int.Parse throw and stops the build partway.
        /// </summary>
        public void LocalTileGenerator(string pol_structura, string structura_blocks)
        {

            lastUsedId = 0;
            // ParentMap must exist in the loaded scene; any inspector value of parentRoom is
            // replaced on each call.
            parentRoom = GameObject.Find("ParentMap").transform;
            // Разделение строки на подстроки
            string[] parts = pol_structura.Split('/');
            string[] partsblocks = structura_blocks.Split('/');

            // Destroy is deferred to the end of the frame, so the old children still exist while
            // the new ones are added during this call.
            foreach (Transform child in parentRoom) {
                Destroy(child.gameObject);
            }

            roomStructure.Clear();
            
            foreach (string part in parts) {
                // Разделение каждой части строки на компоненты
                string[] components = part.Split(':');

                // An empty string, or a trailing '/', gives a part with one component, which is
                // logged as malformed instead of parsed.
                if (components.Length == 3) {
                    // Извлечение значений
                    int x = int.Parse(components[0]);
                    int y = int.Parse(components[1]);
                    int type = int.Parse(components[2]);

                    // Создание префаба в соответствии с типом
                    GameObject prefab = null;
                    // Type ids are looked up in the BuildRezhim list on this same object; an
                    // unknown id skips the entry without using up a uniqueId.
                    ObjectForBuild object_for_build = GetComponent<BuildRezhim>().objects_for_build.FirstOrDefault(obj => obj.id_object == type);
                    if (object_for_build != null) {
                        prefab = object_for_build.prefab_object;
                    }
                    else {
                        Debug.Log("не найден с айди " + type);
                        continue;
                    }
                    // Определение позиции префаба в сетке
                    
                    float cellWidth = tileSize.x * 0.5f;
                    float cellHeight = tileSize.y * 0.5f;

                    // Рассчитаем смещение в декартовых координатах
                    float offsetX = x * cellWidth - y * cellWidth;
                    // x steps right and down, y steps left and down: with the default tileSize,
                    // x=2, y=1 gives cellWidth 5.635 and cellHeight 2.685, so offsetX =
                    // (2-1)*5.635 = 5.635 and offsetY = -(2+1)*2.685 = -8.055.
                    float offsetY = -x * cellHeight - y * cellHeight;

                    // Floor tiles sit at z 1 and blocks at z 0, so the two layers at the same grid
                    // cell use different depths.
                    Vector3 position = new Vector3(offsetX, offsetY, 1);




                    GameObject obj = null;
                    // Создание префаба на карте
                    obj = Instantiate(prefab, position, Quaternion.identity, parentRoom);
                    // Each spawned tile carries its grid cell, type id, the kind "pol" and its
                    // uniqueId, matching the RoomObject recorded below.
                    obj.AddComponent<ObjectOnMap>();
                    obj.GetComponent<ObjectOnMap>().id = type;
                    obj.GetComponent<ObjectOnMap>().type = "pol";
                    obj.GetComponent<ObjectOnMap>().uniqueId = lastUsedId;
                    obj.GetComponent<ObjectOnMap>().x = x;
                    obj.GetComponent<ObjectOnMap>().y = y;
                    obj.tag = "Clickable";

                    // Создание объекта RoomObject и добавление его в структуру
                    RoomObject roomObject = new RoomObject {
                        x = x,
                        y = y,
                        type = type,
                        object_in_room = obj, // Присваиваем сгенерированный объект
                        uniqueId = lastUsedId,
                    };
                    roomStructure.Add(roomObject);

                    // Увеличение идентификатора для следующего объекта
                    lastUsedId++;
                }
                else {
                    Debug.LogError("Некорректный формат элемента: " + part);
                }
            }

            roomStructureBlocks.Clear();
            foreach (string part in partsblocks)
            {
                // Разделение каждой части строки на компоненты
                string[] components = part.Split(':');

                if (components.Length == 4)
                {
                    // Извлечение значений
                    int x = int.Parse(components[0]);
                    int y = int.Parse(components[1]);
                    int type = int.Parse(components[2]);
                    int rotate = int.Parse(components[3]);

                    // Создание префаба в соответствии с типом
                    GameObject prefab = null;

                    // Blocks use the separate objects_for_build_blocks list; an unknown block id
                    // is skipped without the log message the floor pass writes.
                    ObjectForBuildBlock object_for_build = GetComponent<BuildRezhim>().objects_for_build_blocks.FirstOrDefault(obj => obj.id_object == type);
                    if (object_for_build != null) {

                        prefab = object_for_build.prefab_object;
                    }
                    else {
                        continue;
                    }
                    // Определение позиции префаба в сетке
                    float cellWidth = tileSize.x * 0.5f;
                    float cellHeight = tileSize.y * 0.5f;

                    // Рассчитаем смещение в декартовых координатах
                    float offsetX = x * cellWidth - y * cellWidth;
                    float offsetY = -x * cellHeight - y * cellHeight;

                    Vector3 position = new Vector3(offsetX, offsetY, 0f);
                    GameObject obj = null;
                    // Создание префаба на карте
                    obj = Instantiate(prefab, position, Quaternion.identity, parentRoom);

                    // rotate scales the x axis: -1 mirrors the block horizontally, 1 leaves it
                    // unchanged, and other values stretch it.
                    obj.transform.localScale = new Vector3(obj.transform.localScale.x * rotate, obj.transform.localScale.y, obj.transform.localScale.z );

                    obj.AddComponent<ObjectOnMap>();
                    obj.GetComponent<ObjectOnMap>().id = type;
                    obj.GetComponent<ObjectOnMap>().rotate = rotate;
                    obj.GetComponent<ObjectOnMap>().type = "object";
                    obj.tag = "Object";
                    obj.GetComponent<ObjectOnMap>().uniqueId = lastUsedId;
                    obj.GetComponent<ObjectOnMap>().x = x;
                    obj.GetComponent<ObjectOnMap>().y = y;

                    // Создание объекта RoomObject и добавление его в структуру
                    RoomObjectBlock roomObject = new RoomObjectBlock
                    {
                        x = x,
                        y = y,
                        type = type,
                        object_in_room = obj, // Присваиваем сгенерированный объект
                        uniqueId = lastUsedId,
                        rotate_object = rotate,
                    };
                    roomStructureBlocks.Add(roomObject);

                    // Увеличение идентификатора для следующего объекта
                    lastUsedId++;
                }
                else
                {
                    Debug.Log("Некорректный формат элемента: " + part);
                }
            }
          
        }
    }
}
