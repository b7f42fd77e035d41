/*
 * Lets the local player edit their room's 10×10 isometric grid. They pick a floor tile or a
 * multi-cell object from a panel, drag a green preview onto cells, and place, replace, move,
 * mirror or discard items. Placed items are recorded in the sibling IsoTileGenerator's
 * roomStructure (floors) and roomStructureBlocks (objects), while occupiedCoordinates tracks the
 * cells objects cover so their footprints cannot overlap. Start wires the UI, ToggleBuild enters
 * and leaves the mode, Update snaps the preview to the cell under the pointer, and Ustanovka
 * commits it. Leaving the mode serializes both lists and sends them to CmdChangeRoom, which
 * validates them on the server, saves them over HTTP and broadcasts them through RpcChangeRoom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mirror;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.Events;
using System.Linq;
using NetManager;

public class BuildRezhim : NetworkBehaviour
{
    /// <summary>
    /// Looked up from ManagerNaznacheniya in Start, and only on the local player's instance.
    /// </summary>
    public GameObject button_toggle_rezhim_build;
    public GameObject button_ustanovka_object;
    public GameObject button_toggle_brush;
    public GameObject button_delete_object;
    public GameObject button_rotate_object_build;

    /// <summary>
    /// While false, Update ignores input, and Ustanovka, ViborObjectForBuild and EditObjectBuild
    /// return without doing anything.
    /// </summary>
    public bool building = false; //режим строительства

    //ставит объекты на поле
    public GameObject prefab_object_building; //объект для установки    
    /// <summary>
    /// Tagged BuildObject and tinted green while it follows the pointer. Ustanovka either clones it
    /// as the next preview (brush) or drops the reference once placed.
    /// </summary>
    public GameObject object_for_building; //объект установлен, но его можно передвигать
    /// <summary>
    /// Grid cell under the pointer and the catalog id of the item being placed; Ustanovka reads all
    /// three.
    /// </summary>
    public int x, y, type; //координаты
    /// <summary>
    /// 1 means unmirrored and -1 mirrored; with -1 an object's width and height are swapped when
    /// its footprint is computed.
    /// </summary>
    public int rotate = 1;
    /// <summary>
    /// Only "pol" and "object" are handled; any other value makes Ustanovka skip both branches.
    /// </summary>
    public string type_build = "pol"; //тип структуры (просто пол или объект, или блок, который на пять клеток разместить можно)

    public GameObject prefab_button_object_for_build, prefab_button_change_type_build;
    public GameObject panel_spisok_objects;
    public List<ObjectForBuild> objects_for_build;
    public List<ObjectForBuildBlock> objects_for_build_blocks;

    /// <summary>
    /// Set when a press lands on the preview and cleared on release; while it is set, Update moves
    /// the preview every frame.
    /// </summary>
    public bool tanut; // ставить объекты
    /// <summary>
    /// True while an existing item picked up by EditObjectBuild is being moved. It stops brush
    /// placement during that drag, and ViborObjectForBuild commits the moved item before switching.
    /// </summary>
    public bool peremeshenie; //перемещение

    /// <summary>
    /// Stored as (x, y, 0); brush placement fires only when the snapped cell differs from it.
    /// </summary>
    public Vector3 old_coord; //старые координаты, чтобы при простом затаскивании пола не громоздить n-е количество активаций метода ставить объект

    /// <summary>
    /// One entry per cell covered by a placed object (floors are not tracked). It is rebuilt from
    /// roomStructureBlocks on entering the mode and cleared on leaving, so it only means something
    /// while building.
    /// </summary>
    public List<Vector2> occupiedCoordinates = new List<Vector2>();

    void Start()
    {
        // The buttons belong to the shared scene UI, so only the local player's instance adds
        // listeners.
        if (isLocalPlayer)
        {
            button_toggle_rezhim_build = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().button_toggle_rezhim_build;
            button_toggle_rezhim_build.GetComponent<Button>().onClick.AddListener(ToggleBuild);

            button_ustanovka_object = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().button_ustanovka_object;
            button_ustanovka_object.GetComponent<Button>().onClick.AddListener(() => Ustanovka(false));

            button_toggle_brush = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().button_toggle_brush;
            button_toggle_brush.GetComponent<Button>().onClick.AddListener(ToggleBrush);

            button_delete_object = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().button_delete_object;
            button_delete_object.GetComponent<Button>().onClick.AddListener(DeleteObject);

            button_rotate_object_build = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().button_rotate_object_build;
            button_rotate_object_build.GetComponent<Button>().onClick.AddListener(RotateObject);

            // Panel children 1 and 2 switch the catalog; child 0 is the container for item buttons
            // and starts with the floor catalog.
            panel_spisok_objects = GameObject.Find("ManagerNaznacheniya").GetComponent<ManagerNaznacheniya>().panel_spisok_objects;
            panel_spisok_objects.transform.GetChild(1).GetComponent<Button>().onClick.AddListener(() => ChangeTypeBuild("pol"));
            panel_spisok_objects.transform.GetChild(2).GetComponent<Button>().onClick.AddListener(() => ChangeTypeBuild("object"));

            // A prefab without a SpriteRenderer gets no button, since the button icon is the
            // prefab's sprite.
            foreach (ObjectForBuild obj in objects_for_build)
            {
                SpriteRenderer sr = obj.prefab_object.GetComponent<SpriteRenderer>();

                if (sr != null)
                {
                    Sprite sprite = sr.sprite;
                    GameObject button = Instantiate(prefab_button_change_type_build, panel_spisok_objects.transform.GetChild(0));
                    // The lambda captures the foreach variable, so each button keeps its own item
                    // id.
                    button.GetComponent<Button>().onClick.AddListener(() => ViborObjectForBuild("pol", obj.id_object));
                    button.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
                }
            }
        }
    }

    /// <summary>
    /// Only block previews can be mirrored. Negating the x scale while flipping rotate keeps the
    /// preview's look in step with the value Ustanovka stores on the item.
    /// </summary>
    public void RotateObject()
    {
        if(type_build == "object" && object_for_building != null)
        {
            rotate *= -1;
            object_for_building.transform.localScale = new Vector3(-object_for_building.transform.localScale.x, object_for_building.transform.localScale.y, object_for_building.transform.localScale.z);
        }
    }

    /// <summary>
    /// Rebuilds the item buttons for the chosen catalog. Unity defers Destroy to the end of the
    /// frame, so destroying the old buttons while iterating the children is allowed.
    /// </summary>
    public void ChangeTypeBuild(string new_type_build)
    {
        foreach (Transform child in panel_spisok_objects.transform.GetChild(0))
        {
            Debug.Log("удаление 78");
            Destroy(child.gameObject);
        }

        if (new_type_build == "pol")
        {
            foreach (ObjectForBuild obj in objects_for_build)
            {
                SpriteRenderer sr = obj.prefab_object.GetComponent<SpriteRenderer>();

                if (sr != null)
                {
                    Sprite sprite = sr.sprite;
                    GameObject button = Instantiate(prefab_button_change_type_build, panel_spisok_objects.transform.GetChild(0));
                    button.GetComponent<Button>().onClick.AddListener(() => ViborObjectForBuild("pol", obj.id_object));
                    button.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
                }
            }
        }
        else if (new_type_build == "object")
        {
            foreach (ObjectForBuildBlock obj in objects_for_build_blocks)
            {
                SpriteRenderer sr = obj.prefab_object.GetComponent<SpriteRenderer>();

                if (sr != null)
                {
                    Sprite sprite = sr.sprite;
                    GameObject button = Instantiate(prefab_button_change_type_build, panel_spisok_objects.transform.GetChild(0));
                    // Block buttons pass "object", so the picked item is spawned from the block
                    // catalog and placed with a footprint check.
                    button.GetComponent<Button>().onClick.AddListener(() => ViborObjectForBuild("object", obj.id_object));
                    button.transform.GetChild(0).GetComponent<Image>().sprite = sprite;
                }
            }
        }
    }

    public void ToggleBuild()
    {
        // Entering the mode turns the brush off, shows its button at half alpha, and refills
        // occupiedCoordinates from the room's existing blocks.
        if (!building)
        {
            brush = false;
            button_toggle_brush.GetComponent<Image>().color = new Color(0f, 1f, 0f, 0.5f);
            button_ustanovka_object.SetActive(true);
            button_toggle_brush.SetActive(true);
            button_delete_object.SetActive(true);
            button_rotate_object_build.SetActive(true);

            // Footprints grow toward smaller indices from the anchor. A block 2 wide and 3 high at
            // (5,5) with rotate_object 1 covers x 5..4 and y 5..3, six cells; with -1 it covers x
            // 5..3 and y 5..4.
            foreach (RoomObjectBlock current_object in GetComponent<IsoTileGenerator>().roomStructureBlocks)
            {
                // Every saved block's type must exist in objects_for_build_blocks, since its width
                // is read from the match right away.
                ObjectForBuildBlock search_object = objects_for_build_blocks.Find(x => x.id_object == current_object.type);
                int width, height;
                if (current_object.rotate_object == 1)
                {
                    width = search_object.width;
                    height = search_object.height;
                }
                else
                {
                    height = search_object.width;
                    width = search_object.height;
                }

                for (int x = current_object.x; x > current_object.x - width; x--)
                {
                    for (int y = current_object.y; y > current_object.y - height; y--)
                    {
                        occupiedCoordinates.Add(new Vector2(x, y));
                    }
                }
            }

            building = true;
            panel_spisok_objects.SetActive(true);
        }
        else
        {
            // Leaving commits the current preview first so it is included in the lists that are
            // serialized below.
            Ustanovka(false);
            button_ustanovka_object.SetActive(false);
            button_toggle_brush.SetActive(false);
            button_delete_object.SetActive(false);
            button_rotate_object_build.SetActive(false);
            Debug.Log("удаление 158");
            Destroy(object_for_building);
            building = false;

            // Each floor is written as x:y:type and each block as x:y:type:rotate, joined by '/'.
            // For example, floors at (0,0) type 1 and (1,0) type 2 give "0:0:1/1:0:2" once the
            // trailing slash is cut. IsValidStructure parses this same format.
            string str_change_room_pol = "";
            string str_change_room_blocks = "";

            foreach (RoomObject obj in GetComponent<IsoTileGenerator>().roomStructure)
            {
                str_change_room_pol += obj.x.ToString() + ":" + obj.y.ToString() + ":" + obj.type.ToString() + "/";
            }

            foreach (RoomObjectBlock obj in GetComponent<IsoTileGenerator>().roomStructureBlocks)
            {
                str_change_room_blocks += obj.x.ToString() + ":" + obj.y.ToString() + ":" + obj.type.ToString() + ":" + obj.rotate_object.ToString() + "/";
            }

            // Only non-empty strings are trimmed; an empty room sends "", which the server
            // accepts.
            if (!string.IsNullOrEmpty(str_change_room_pol))
                str_change_room_pol = str_change_room_pol.Substring(0, str_change_room_pol.Length - 1);

            if (!string.IsNullOrEmpty(str_change_room_blocks))
                str_change_room_blocks = str_change_room_blocks.Substring(0, str_change_room_blocks.Length - 1);

            // Sent on every exit, even with no edits; the server overwrites the stored room with
            // whatever arrives.
            CmdChangeRoom(str_change_room_pol, str_change_room_blocks);

            panel_spisok_objects.SetActive(false);

            // Cleared because the next entry adds every block's cells again; without this they
            // would be counted twice.
            occupiedCoordinates.Clear();

            // Tutorial step 2 ends when the player leaves build mode.
            if (GetComponent<PlayerTutorial>().id_step == 2)
                GetComponent<PlayerTutorial>().EndStep();

            GetComponent<PlayerAlert>().ShowAlert("text:Изменения в комнате сохранены!");
        }
    }

    /// <summary>
    /// When on, a successful placement leaves a fresh copy as the next preview, and dragging places
    /// once per newly entered cell.
    /// </summary>
    public bool brush;

    /// <summary>
    /// Full alpha marks the brush as on and half alpha as off; ToggleBuild resets it to off.
    /// </summary>
    public void ToggleBrush()
    {
        brush = !brush;

        if (brush)
        {
            button_toggle_brush.GetComponent<Image>().color = new Color(0f, 1f, 0f, 1f);
        }
        else
        {
            button_toggle_brush.GetComponent<Image>().color = new Color(0f, 1f, 0f, 0.5f);
        }
    }

    void Update()
    {   
        if (building)
        {
            // Touch is read only on mobile platforms; elsewhere only the left mouse button starts
            // a drag.
            if (Input.GetMouseButtonDown(0) || (Application.isMobilePlatform && Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
            {
                Vector2 pos;

                if (Application.isMobilePlatform)
                {
                    pos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
                }
                else
                {
                    pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                }

                // A raycast with a zero direction returns the collider lying under the point
                // itself.
                RaycastHit2D hit = Physics2D.Raycast(pos, Vector2.zero);

                if (hit.collider != null)
                {                    
                    // Dragging starts from the preview, or from a Clickable object that is itself
                    // the current preview.
                    if (hit.collider.CompareTag("BuildObject") || (hit.collider.CompareTag("Clickable") && object_for_building == hit.collider.gameObject))
                    {
                        tanut = true;                        
                    }
                }
                // With the brush on and a preview present, a press on any Clickable item such as a
                // placed floor also starts dragging, so painting can begin over existing tiles.
                if (hit.collider != null)
                {
                    if (hit.collider.CompareTag("BuildObject") || (hit.collider.CompareTag("Clickable") && brush && object_for_building != null))
                    {
                        tanut = true;
                    }
                }
            }

            if (Input.GetMouseButtonUp(0) || (Application.isMobilePlatform && Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended))
            {
                tanut = false;
            }

            if (building && tanut)
            {
                Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                // Вычисляем изометрические координаты
                int new_x = Mathf.FloorToInt(((mouseWorldPos.x / (GetComponent<IsoTileGenerator>().tileSize.x / 2)) + (-mouseWorldPos.y / (GetComponent<IsoTileGenerator>().tileSize.y / 2))) / 2);
                // Together with the line above, this inverts the cell-to-world mapping below.
                // Flooring snaps any point inside a tile to that tile's cell.
                int new_y = Mathf.FloorToInt(((-mouseWorldPos.y / (GetComponent<IsoTileGenerator>().tileSize.y / 2)) - (mouseWorldPos.x / (GetComponent<IsoTileGenerator>().tileSize.x / 2))) / 2);

                x = new_x;
                y = new_y;

                // Cell to world: rx = (x − y)·tileWidth/2 and ry = −(x + y)·tileHeight/2. With
                // tileSize (1, 0.5), cell (3,2) gives (0.5, −1.25). Going back, 0.5/0.5 = 1 and
                // 1.25/0.25 = 5, so x = (1+5)/2 = 3 and y = (5−1)/2 = 2.
                float rx = x * (GetComponent<IsoTileGenerator>().tileSize.x / 2) - (y * (GetComponent<IsoTileGenerator>().tileSize.x / 2));
                float ry = -x * (GetComponent<IsoTileGenerator>().tileSize.y / 2) - (y * (GetComponent<IsoTileGenerator>().tileSize.y / 2));

                // The preview jumps from cell to cell rather than following the pointer smoothly.
                object_for_building.transform.position = new Vector3(rx, ry, 0);

                // Holding still over one cell does not place repeatedly. Brush placement is also
                // skipped while an existing item is being moved.
                if (!peremeshenie && brush && old_coord != new Vector3(x, y))
                {
                    Ustanovka(false);
                    old_coord = new Vector3(x, y);
                }
            }
        }
    }

    /// <summary>
    /// Commits the preview at (x, y). ustanovka_s_zamenoy matters only when placement fails: the
    /// preview is then destroyed instead of staying on screen.
    /// </summary>
    public void Ustanovka(bool ustanovka_s_zamenoy)
    {
        if (building && object_for_building != null)
        {
            // Set when the cell or footprint is out of range or occupied; the cleanup at the end
            // depends on it.
            bool noUstanovka = false;

            IsoTileGenerator isoTileGenerator = GetComponent<IsoTileGenerator>();

            if (type_build == "pol")
            {
                // A floor covers one cell in 0..9 on both axes and ignores occupiedCoordinates, so
                // a floor can lie under an object.
                if (x >= 0 && x <= 9 && y >= 0 && y <= 9) //проверка доступна ли клетка
                {
                    // The preview becomes a real tile. It is tagged Clickable so a later press can
                    // start from it, drawn at sortingOrder −5 below objects and previews, and
                    // given an ObjectOnMap with its id, kind, unique id and cell.
                    object_for_building.tag = "Clickable";
                    object_for_building.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
                    object_for_building.GetComponent<SpriteRenderer>().sortingOrder = -5;

                    object_for_building.AddComponent<ObjectOnMap>();
                    object_for_building.GetComponent<ObjectOnMap>().id = type;
                    object_for_building.GetComponent<ObjectOnMap>().type = "pol";
                    object_for_building.GetComponent<ObjectOnMap>().uniqueId = GetComponent<IsoTileGenerator>().lastUsedId;
                    object_for_building.GetComponent<ObjectOnMap>().x = x;
                    object_for_building.GetComponent<ObjectOnMap>().y = y;

                    RoomObject elementWithSameXY = isoTileGenerator.roomStructure
                    .Find(roomObj => roomObj.x == x && roomObj.y == y);

                    // A floor already on this cell is replaced: its GameObject is destroyed and
                    // its record is reused with the new type and id, so no second record is added
                    // for the cell.
                    if (elementWithSameXY != null)
                    {                        
                        //предмет есть на координатах x и y, заменяем его

                        Debug.Log("удаление 305");
                        Destroy(elementWithSameXY.object_in_room);
                        elementWithSameXY.object_in_room = object_for_building;

                        // Создаем копию объекта object_in_room и задаем копии соответствующий префаб

                        Vector3 save_pos = object_for_building.transform.position;

                        // object_in_room is now the tile just placed, so this clones it as the
                        // next preview at the same spot. The clone loses its ObjectOnMap because
                        // it is not a room item yet.
                        object_for_building = Instantiate(elementWithSameXY.object_in_room, save_pos, Quaternion.identity, GetComponent<IsoTileGenerator>().parentRoom);

                        // Устанавливаем другой слой для копии объекта object_in_room
                        object_for_building.tag = "BuildObject";
                        object_for_building.name = "BuildObject";

                        Destroy(object_for_building.GetComponent<ObjectOnMap>());
                        object_for_building.GetComponent<SpriteRenderer>().color = new Color(0.5f, 1.0f, 0.5f);
                        object_for_building.GetComponent<SpriteRenderer>().sortingOrder = 1;

                        // Without the brush the clone is thrown away at once, and the end of the
                        // method clears the reference.
                        if (!brush)
                        {
                            Debug.Log("удаление 324");
                            Destroy(object_for_building);
                        }

                        building = true;

                        elementWithSameXY.type = type;
                        elementWithSameXY.uniqueId = GetComponent<IsoTileGenerator>().lastUsedId;
                        elementWithSameXY.x = x;
                        elementWithSameXY.y = y;
                    }
                    else
                    {
                        Debug.Log("элемент не найден у которого x " + x + " y: " + y);
                        //предмета нет на координатах x и y, создаем новый элемент

                        RoomObject newRoomObject = new RoomObject
                        {
                            x = x,
                            y = y,
                            type = type,
                            object_in_room = object_for_building,
                            uniqueId = GetComponent<IsoTileGenerator>().lastUsedId
                        };

                        // Создаем копию объекта object_in_room и задаем копии соответствующий префаб
                        Vector3 save_pos = object_for_building.transform.position;

                        // Same cloning as the replace branch. The new record was built before the
                        // clone, so it still points at the placed tile.
                        object_for_building = Instantiate(object_for_building, save_pos, Quaternion.identity, GetComponent<IsoTileGenerator>().parentRoom);

                        // Устанавливаем другой слой для копии объекта object_in_room

                        object_for_building.tag = "BuildObject";
                        object_for_building.name = "BuildObject";

                        Debug.Log("удаление 349");
                        Destroy(object_for_building.GetComponent<ObjectOnMap>());
                        object_for_building.GetComponent<SpriteRenderer>().color = new Color(0.5f, 1.0f, 0.5f);
                        object_for_building.GetComponent<SpriteRenderer>().sortingOrder = 1;

                        if (!brush)
                        {
                            Debug.Log("удаление 355");
                            Destroy(object_for_building);
                        }
                        building = true;

                        isoTileGenerator.roomStructure.Add(newRoomObject);
                    }

                }
                else
                {
                    noUstanovka = true;
                }

                // The id counter advances on every floor attempt, including out-of-range ones, so
                // ids can skip values but do not repeat.
                GetComponent<IsoTileGenerator>().lastUsedId += 1;
            }
            else if (type_build == "object")
            {
                Debug.Log("ставим блок");

                // Width and height come from the catalog entry for type and swap when rotate is
                // −1.
                var search_object = objects_for_build_blocks.Find(o => o.id_object == type);

                int width, height; //свойства зависят от того, как gameObject развернут (его прокручивают)
                if (rotate == 1) {
                    width = search_object.width;
                    height = search_object.height;
                }
                else
                {
                    height = search_object.width;
                    width = search_object.height;
                }

                // Every footprint cell must be inside 0..9 and free, and the first bad cell stops
                // both loops. For example, a 2×2 block anchored at (0,5) reaches x = −1 and is
                // refused.
                for (int checkX = x; checkX > x - width; checkX--)
                {
                    for (int checkY = y; checkY > y - height; checkY--)
                    {
                        if (occupiedCoordinates.Contains(new Vector2(checkX, checkY)) || checkX < 0 || checkX > 9 || checkY < 0 || checkY > 9)
                        {
                            Debug.Log("занятая клетка: " + checkX + " " + checkY);
                            noUstanovka = true;
                            break;
                        }
                    }

                    if (noUstanovka == true)
                        break;
                }

                if (noUstanovka == false)
                {
                    // Claiming the cells here makes a following brush placement over the same
                    // cells fail.
                    for (int startX = x; startX > x - width; startX--)
                    {
                        for (int startY = y; startY > y - height; startY--)
                        {
                            occupiedCoordinates.Add(new Vector2(startX, startY));
                        }
                    }

                    RoomObjectBlock elementWithSameXY = isoTileGenerator.roomStructureBlocks.Find(roomObj => roomObj.x == x && roomObj.y == y);

                    // Placed blocks are tagged Object, so a press on them does not start a drag.
                    // They draw at sortingOrder 0, above floors at −5.
                    object_for_building.tag = "Object";
                    Debug.Log("цвет вернули");
                    object_for_building.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 1f);
                    object_for_building.GetComponent<SpriteRenderer>().sortingOrder = 0;

                    object_for_building.AddComponent<ObjectOnMap>();
                    object_for_building.GetComponent<ObjectOnMap>().id = type;
                    object_for_building.GetComponent<ObjectOnMap>().type = "object";
                    object_for_building.GetComponent<ObjectOnMap>().uniqueId = GetComponent<IsoTileGenerator>().lastUsedId;
                    object_for_building.GetComponent<ObjectOnMap>().x = x;
                    object_for_building.GetComponent<ObjectOnMap>().y = y;
                    // rotate is kept on the item and in the record so the footprint can be
                    // recomputed when the block is moved or the mode is re-entered.
                    object_for_building.GetComponent<ObjectOnMap>().rotate = rotate;


                    if (elementWithSameXY != null)
                    {
                        //предмет есть на координатах x и y, заменяем его

                        Debug.Log("удаление 407");
                        Destroy(elementWithSameXY.object_in_room);
                        elementWithSameXY.object_in_room = object_for_building;
                        elementWithSameXY.uniqueId = GetComponent<IsoTileGenerator>().lastUsedId;

                        // Создаем копию объекта object_in_room и задаем копии соответствующий префаб

                        Vector3 save_pos = object_for_building.transform.position;

                        // Unlike floors, no clone is made without the brush; the placed block
                        // keeps its GameObject and only the reference is cleared at the end.
                        if (brush)
                        {
                            object_for_building = Instantiate(object_for_building, save_pos, Quaternion.identity, GetComponent<IsoTileGenerator>().parentRoom);

                            object_for_building.tag = "BuildObject";
                            object_for_building.GetComponent<SpriteRenderer>().color = new Color(0.5f, 1.0f, 0.5f);
                        }

                        building = true;
                    }
                    else
                    {
                        Debug.Log("элемент не найден у которого x " + x + " y: " + y);
                        //предмета нет на координатах x и y, создаем новый элемент

                        RoomObjectBlock newRoomObject = new RoomObjectBlock
                        {
                            x = x,
                            y = y,
                            type = type,
                            object_in_room = object_for_building,
                            uniqueId = GetComponent<IsoTileGenerator>().lastUsedId,
                            rotate_object = rotate
                        };

                        // Создаем копию объекта object_in_room и задаем копии соответствующий префаб
                        
                        Vector3 save_pos = object_for_building.transform.position;

                        if (brush)
                        {
                            object_for_building = Instantiate(object_for_building, save_pos, Quaternion.identity, GetComponent<IsoTileGenerator>().parentRoom);

                            object_for_building.tag = "BuildObject";
                            object_for_building.GetComponent<SpriteRenderer>().color = new Color(0.5f, 1.0f, 0.5f);
                        }

                        building = true;

                        isoTileGenerator.roomStructureBlocks.Add(newRoomObject);
                    }

                    // For blocks the id counter advances only on a successful placement.
                    GetComponent<IsoTileGenerator>().lastUsedId += 1;
                }
                else
                {
                    Debug.Log("занято" + x + " " + y);
                }
            }            

            // EditObjectBuild relies on this so that a preview that cannot be placed is discarded
            // before another item is picked up.
            if (ustanovka_s_zamenoy && noUstanovka)
            {
                Destroy(object_for_building);
            }

            // After a non-brush placement the reference is dropped, so Update and later calls no
            // longer move or re-commit the placed item. With the brush on, it already points at
            // the new clone.
            if(!brush && !noUstanovka)
            {
                object_for_building = null;
            }
        }
    }

    public void ViborObjectForBuild(string param_type, int id_object)
    {
        if (building)
        {
            // An item being moved is committed where its preview stands, so picking from the
            // catalog does not lose it.
            if (peremeshenie == true)
            {
                Ustanovka(false);
            }

            type_build = param_type;
            peremeshenie = false;
            // Every newly picked item starts unmirrored.
            rotate = 1;

            Vector3 position;
            // Чтобы поставить объект в точку, ставим куда посчитал юнити позицию x и y
            if (object_for_building != null)
            {
                // The new preview appears where the old one stood; x and y keep their last values
                // until the next drag.
                position = object_for_building.transform.position;
            }
            else
            {
                // With no preview, the item appears at cell (9,9); with tileSize (1, 0.5) that is
                // world (0, −4.5).
                x = 9;
                y = 9;

                float rx = x * (GetComponent<IsoTileGenerator>().tileSize.x / 2) - (y * (GetComponent<IsoTileGenerator>().tileSize.x / 2));
                float ry = -x * (GetComponent<IsoTileGenerator>().tileSize.y / 2) - (y * (GetComponent<IsoTileGenerator>().tileSize.y / 2));

                position = new Vector3(rx, ry, 0);
            }

            Debug.Log("удаление 475");
            // The old preview is replaced by a fresh one from the catalog.
            Destroy(object_for_building);
            SpawnObjectBuild(position, type_build, id_object);
        }
    }

    /// <summary>
    /// Discards the current preview. An item picked up by EditObjectBuild was already removed from
    /// the room lists, so it is gone after this.
    /// </summary>
    public void DeleteObject()
    {
        Destroy(object_for_building);
        peremeshenie = false;
    }

    /// <summary>
    /// uniqueId must belong to a record in roomStructure; its GameObject is destroyed and the
    /// record removed.
    /// </summary>
    public void RemovePolFromStruct(int uniqueId)
    {
        RoomObject elementToRemove = GetComponent<IsoTileGenerator>().roomStructure
            .Find(roomObj => roomObj.uniqueId == uniqueId);

        Debug.Log("удаление 487");
        Destroy(elementToRemove.object_in_room);
        GetComponent<IsoTileGenerator>().roomStructure.Remove(elementToRemove);
    }

    /// <summary>
    /// Same as above for blocks, but it also frees the footprint cells. id_object and param_rotate
    /// must match how the block was placed, or different cells are freed.
    /// </summary>
    public void RemoveObjectFromStruct(int uniqueId, int id_object, int param_rotate)
    {
        Debug.Log("удаляем со структуры");
        RoomObjectBlock elementToRemove = GetComponent<IsoTileGenerator>().roomStructureBlocks
            .Find(roomObj => roomObj.uniqueId == uniqueId);

        Debug.Log("удаление 495");
        Destroy(elementToRemove.object_in_room);
        GetComponent<IsoTileGenerator>().roomStructureBlocks.Remove(elementToRemove);

        var search_object = objects_for_build_blocks.FirstOrDefault(obj => obj.id_object == id_object);

        int width, height; //свойства зависят от того, как gameObject развернут (его прокручивают)
        if (param_rotate == 1)
        {
            width = search_object.width;
            height = search_object.height;
        }
        else
        {
            height = search_object.width;
            width = search_object.height;
        }

        for (int startX = elementToRemove.x; startX > elementToRemove.x - width; startX--)
        {
            for (int startY = elementToRemove.y; startY > elementToRemove.y - height; startY--)
            {
                // List.Remove drops one occurrence per cell, matching the single entry added per
                // cell.
                occupiedCoordinates.Remove(new Vector2(startX, startY));
            }
        }
    }

    public void SpawnObjectBuild(Vector3 param_position, string param_type_build, int param_id_object)
    {
        // The picked id becomes the current type. The id must exist in the catalog for
        // param_type_build, or no prefab is found.
        type = param_id_object;
        GameObject prefab_object = null;

        if (param_type_build == "pol")
        {
            ObjectForBuild obj = objects_for_build.FirstOrDefault(obj => obj.id_object == param_id_object);

            if (obj != null)
            {
                prefab_object = obj.prefab_object;
            }
        }
        else if (param_type_build == "object")
        {
            ObjectForBuildBlock obj = objects_for_build_blocks.FirstOrDefault(obj => obj.id_object == param_id_object);

            if (obj != null)
            {
                prefab_object = obj.prefab_object;
            }
        }
              
        object_for_building = Instantiate(prefab_object, param_position, Quaternion.identity, GetComponent<IsoTileGenerator>().parentRoom);
        object_for_building.tag = "BuildObject";
        object_for_building.GetComponent<SpriteRenderer>().color = new Color(0.5f, 1.0f, 0.5f);

        // Multiplying by rotate mirrors a preview spawned with rotate −1, as EditObjectBuild does
        // for a mirrored block.
        object_for_building.transform.localScale = new Vector3(object_for_building.transform.localScale.x * rotate, object_for_building.transform.localScale.y, object_for_building.transform.localScale.z);

        if(param_type_build == "pol")
        {
            // Floor previews draw at sortingOrder 1, above placed floors at −5.
            object_for_building.GetComponent<SpriteRenderer>().sortingOrder = 1;
        }
    }

    /// <summary>
    /// Picks up a placed item so it can be moved, using the item's unique id, catalog id, cell,
    /// kind and rotation.
    /// </summary>
    public void EditObjectBuild(int uniqueId, int id_object, int param_x, int param_y, string type_param, int param_rotate) //только для объектов поля
    {
        Debug.Log("эдит");
        if (building)
        {
            Debug.Log("замена: " + x + " " + y);

            if (object_for_building != null)
            {
                // A preview already in hand is committed first; passing true destroys it if it
                // cannot be placed.
                Ustanovka(true);
                Debug.Log("установка");
            }

            x = param_x;
            y = param_y;
            type_build = type_param;
            rotate = param_rotate;
            // This blocks brush placement while the picked-up item is dragged.
            peremeshenie = true;

            Vector3 position = new Vector3();
            
            if(type_build == "pol")
            {
                // The position is read before removal because RemovePolFromStruct destroys that
                // GameObject.
                position = GetComponent<IsoTileGenerator>().roomStructure.Find(roomObj => roomObj.uniqueId == uniqueId).object_in_room.transform.position;
                RemovePolFromStruct(uniqueId);
            }
            else if (type_build == "object")
            {
                position = GetComponent<IsoTileGenerator>().roomStructureBlocks.Find(roomObj => roomObj.uniqueId == uniqueId).object_in_room.transform.position;
                RemoveObjectFromStruct(uniqueId, id_object, param_rotate);
            }

            Debug.Log("устанавливаем координаты: " + x + " " + y);
            // The new preview takes the removed item's spot, cell and rotation, so committing it
            // without dragging puts the item back.
            SpawnObjectBuild(position, type_build, id_object);
        }
    }

    //синхрон

    [Command]
    public void CmdChangeRoom(string change_room_pol, string change_room_blocks)
    {        
        // Runs on the server. If either string is invalid, the whole update is dropped with
        // nothing saved or sent.
        if (!IsValidStructure(change_room_pol, false) || !IsValidStructure(change_room_blocks, true))
            return;

        // The room is found by matching its owner to this player's nick; with no match nothing
        // changes.
        Room change_room = NetManager.CustomNetworkManager.singleton.spisok_room.FirstOrDefault(r => r.owner == GetComponent<PlayerNick>().nick);

        if (change_room != null)
        {
            change_room.structura = change_room_pol;
            change_room.structura_blocks = change_room_blocks;
            // The save runs in the background, and the broadcast below does not wait for it.
            StartCoroutine(SaveChangeRoom(change_room.player_id_room, change_room_pol, change_room.structura_blocks));
            RpcChangeRoom(change_room_pol, change_room.structura_blocks);
        }        
    }

    /// <summary>
    /// Each '/'-separated entry must have exactly 3 fields for floors or 4 for blocks, all
    /// integers, with x and y in 0..9 and an id present in the matching catalog; blocks also need a
    /// rotation of 1 or −1. For example, "3:4:2:-1" passes as a block if block id 2 exists, while
    /// "3:10:2:1" fails on y.
    /// </summary>
    private bool IsValidStructure(string structure, bool blocks)
    {
        // An empty string stands for an empty list and is accepted.
        if (string.IsNullOrEmpty(structure))
            return true;

        int fieldCount = blocks ? 4 : 3;

        foreach (string entry in structure.Split('/'))
        {
            string[] parts = entry.Split(':');
            if (parts.Length != fieldCount)
                return false;

            int[] values = new int[fieldCount];
            for (int i = 0; i < fieldCount; i++)
            {
                if (!int.TryParse(parts[i], out values[i]))
                    return false;
            }

            if (values[0] < 0 || values[0] > 9 || values[1] < 0 || values[1] > 9)
                return false;

            int id = values[2];
            if (blocks)
            {
                if (!objects_for_build_blocks.Any(o => o.id_object == id) || (values[3] != 1 && values[3] != -1))
                    return false;
            }
            else if (!objects_for_build.Any(o => o.id_object == id))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Posts the room id and both strings as form fields to request.php on the network manager's
    /// domen; the response is not examined.
    /// </summary>
    IEnumerator SaveChangeRoom(int id_room, string change_room_pol, string change_room_blocks)
    {
        string url = CustomNetworkManager.singleton.domen + "/request.php";

        WWWForm form = new WWWForm();

        form.AddField("change_room_pol", change_room_pol);
        form.AddField("change_room_blocks", change_room_blocks);
        form.AddField("id_room", id_room);

        UnityWebRequest request = UnityWebRequest.Post(url, form);
        yield return request.SendWebRequest();
        // Called after the request completes to release the request's resources.
        request.Dispose();
    }

    /// <summary>
    /// Runs on every client and redraws through the local player's IsoTileGenerator, not this
    /// object's. The redraw is skipped when the floor string is empty, even if blocks are present.
    /// </summary>
    [ClientRpc]
    public void RpcChangeRoom(string change_room_pol, string change_room_blocks)
    {
        NetworkIdentity client = NetworkClient.localPlayer;

        if (client != null && change_room_pol != "")
        {  
            client.GetComponent<IsoTileGenerator>().LocalTileGenerator(change_room_pol, change_room_blocks);
        }
    }
}
