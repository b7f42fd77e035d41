/*
 * Drives the local player's tap-to-walk movement and routes taps on scene objects to other player
 * components. Each frame, Update first advances any walk toward targetPosition, flips the body to
 * face it, plays footsteps on a fixed interval and handles arrival. It then reads the first touch.
 * A short tap that is not over UI is ray-cast into the 2D world and dispatched by the hit
 * collider's tag. Players open a panel, floor taps and objects with id 16 set a walk target, game
 * objects forward to their own commands, and in building mode map objects open the editor.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerMovement : NetworkBehaviour
{
    public float speed = 5f;
    /// <summary>
    /// Seconds between footstep sounds while walking.
    /// </summary>
    float interval = 0.3f;
    private Vector2 targetPosition; // Целевая позиция для движения игрока
    private Vector2 touchStartPos;
    private bool move;
    public AudioClip footstepSound; // Аудиоклип шага
    public AudioSource footstepSoundSource;
    float timer;
    public Transform body;
    public GameObject prefa_move_metka;
    public GameObject move_metka;
    private Vector2 mouseDownPosition;
    private bool isMouseDown;
    public Animator animator;
    /// <summary>
    /// Set to "sit" to make the player snap to the target and sit on arrival; empty for a plain
    /// walk.
    /// </summary>
    public string target = "";
    private void Update()
    {
        // Проверяем, является ли это локальным игроком
        if (isLocalPlayer)
        {
            // Only the local player's instance reads input and moves itself. The timer fires a
            // footstep every interval, 0.3 s by default, but only while moving.
            timer += Time.deltaTime;
            if(timer >= interval)
            {
                timer = 0;
                if (move)
                {
                    PlayFootstepSound();
                }
            }
            if (move)
            {
                // The body's x-scale is 1 when the target lies to the left and -1 otherwise,
                // mirroring it toward the walk direction.
                if (targetPosition.x < transform.position.x)
                {
                    body.localScale = new Vector3(1, 1, 1);
                }
                else
                {
                    body.localScale = new Vector3(-1, 1, 1);
                }
            }
            // Двигаем игрока к целевой позиции, если он достаточно далеко
            if (Vector2.Distance(transform.position, targetPosition) > 1.5f)
            {
                if (move)
                {
                    MoveToTarget(targetPosition);
                    animator.SetBool("move", true);
                }
            }
            else
            {
                // Arrival is anything within 1.5 units. A target 1.2 units away therefore ends the
                // walk at once without a step, and the marker is removed.
                animator.SetBool("move", false);
                move = false;
                if (move_metka != null)
                {
                    Destroy(move_metka);
                }

                // While target stays "sit", every frame in range snaps the player exactly onto the
                // target and keeps the sit flag on. A later floor tap clears both.
                if (target == "sit")
                {
                    transform.position = targetPosition;
                    animator.SetBool("sit", true);
                }
            }


            if (Input.touchCount > 0)
            {
                // If there is any UI under the pointer, any selected UI element, or any touch over
                // UI, tap handling is skipped for this frame. Movement above has already run.
                if (!AreAllTouchesNotOverUI())
                {
                    Debug.Log("на обьекте");
                    return;
                }
                else
                {
                    Debug.Log("не на обьекте");
                }

                // Only the first touch is used for taps.
                Touch touch = Input.GetTouch(0);

                if (touch.phase == TouchPhase.Began)
                {
                    touchStartPos = touch.position;
                }

                if (touch.phase == TouchPhase.Ended)
                {
                    // Check if the touch did not move (by 10 pixels) and the end position is near the start position
                    if (touch.deltaPosition.magnitude < 10 && Vector2.Distance(touchStartPos, touch.position) < 10)
                    {
                        // The touch's screen point is converted to world space, and a zero-length
                        // 2D ray picks the collider under it.
                        Vector2 worldPoint = Camera.main.ScreenToWorldPoint(touch.position);
                        RaycastHit2D hit = Physics2D.Raycast(worldPoint, Vector2.zero);
                        if (hit.collider != null)
                        {
                            if (hit.collider.CompareTag("Player"))
                            {
                                // Tapping your own object always opens the panel; another player's
                                // opens it only when its SkinHR reports visible.
                                if(hit.collider.gameObject == gameObject || hit.collider.gameObject.GetComponent<SkinHR>().visible)
                                {
                                    GetComponent<PanelPlayer>().OpenPanelPlayer(hit.collider.gameObject);
                                }

                            } else if (hit.collider.CompareTag("Clickable") && !GetComponent<BuildRezhim>().building)
                            {
                                // A floor tap cancels sitting and any pending sit target, then
                                // walks to the exact tapped point.
                                GetComponent<Animator>().SetBool("sit", false);
                                target = "";
                                targetPosition = worldPoint;
                                move = true;
                                timer = 0;
                                // The old marker is replaced, so at most one marker exists; it is
                                // removed again on arrival.
                                if (move_metka != null)
                                {
                                    Destroy(move_metka);
                                    move_metka = Instantiate(prefa_move_metka, targetPosition, Quaternion.identity);

                                }
                                else
                                {
                                    move_metka = Instantiate(prefa_move_metka, targetPosition, Quaternion.identity);
                                }
                                // move was just set, so a step plays immediately. The timer was
                                // reset, so the next step comes one interval later.
                                if (move)
                                {
                                    PlayFootstepSound();

                                }
                                

                                // Tutorial step 0 completes on the first floor tap that starts a
                                // walk.
                                if (GetComponent<PlayerTutorial>().id_step == 0)
                                {
                                    GetComponent<PlayerTutorial>().EndStep();
                                }
                            } else if(hit.collider.CompareTag("Object") && !GetComponent<BuildRezhim>().building)
                            {
                                // Only objects whose ObjectOnMap id is 16 react. The player walks
                                // to the position of the object's first child and sits there on
                                // arrival, and no marker is placed for this walk.
                                if(hit.collider.GetComponent<ObjectOnMap>().id == 16)
                                {
                                    GetComponent<Animator>().SetBool("sit", false);
                                    targetPosition = hit.transform.GetChild(0).position;
                                    move = true;
                                    timer = 0;
                                    if (move_metka != null)
                                    {
                                        Destroy(move_metka);
                                    }
                                    PlayFootstepSound();
                                    target = "sit";
                                }
                            } else if (hit.collider.CompareTag("Game"))
                            {
                                if (hit.collider != null)
                                {
                                    // Получаем объект, по которому был произведен клик
                                    CasinoObject casino = hit.collider.gameObject.GetComponent<CasinoObject>();
                                    FindParaObject find_para = hit.collider.gameObject.GetComponent<FindParaObject>();
                                    VictorinaObject victorina = hit.collider.gameObject.GetComponent<VictorinaObject>();
                                    EnglishObject english = hit.collider.gameObject.GetComponent<EnglishObject>();
                                    // Components are checked in this order, and only the first one
                                    // present receives a command with this player's netId. Each
                                    // return ends this frame's tap handling.
                                    if (casino != null)
                                    {

                                        casino.CmdMethod(GetComponent<NetworkIdentity>().netId);
                                        return;
                                    } else if(find_para != null)
                                    {
                                        find_para.CmdMethod(GetComponent<NetworkIdentity>().netId);
                                        Debug.Log("dfg");
                                        return;
                                    } else if (victorina != null)
                                    {
                                        Debug.Log("dfg");
                                        victorina.CmdMethod(GetComponent<NetworkIdentity>().netId);
                                        return;
                                    }
                                    else if (english != null)
                                    {
                                        Debug.Log("dfg");
                                        english.CmdMethod(GetComponent<NetworkIdentity>().netId);
                                        return;
                                    }
                                    else if (hit.collider.gameObject.GetComponent<MiniGameManager>() != null)
                                    {
                                        // The mini-game goes through PlayerMiniGame on this player
                                        // rather than through a command on the tapped object.
                                        GetComponent<PlayerMiniGame>().ClickOnMiniGame();
                                        return;
                                    }
                                }
                                else
                                {
                                    Debug.LogError("No collider found in the hit.");
                                }
                            }
                            else if ((hit.collider.CompareTag("Clickable") || hit.collider.CompareTag("Object")) && GetComponent<BuildRezhim>().building)
                            {
                                // This is reached only in building mode, since the walk and sit
                                // branches above require it off; game-tagged objects are still
                                // dispatched while building. The tapped object's ObjectOnMap data
                                // is handed to the editor.
                                GetComponent<BuildRezhim>().EditObjectBuild(hit.collider.gameObject.GetComponent<ObjectOnMap>().uniqueId, hit.collider.gameObject.GetComponent<ObjectOnMap>().id, hit.collider.gameObject.GetComponent<ObjectOnMap>().x, hit.collider.gameObject.GetComponent<ObjectOnMap>().y, hit.collider.gameObject.GetComponent<ObjectOnMap>().type, hit.collider.gameObject.GetComponent<ObjectOnMap>().rotate);
                                return;
                            }
                        } else
                        {
                            Debug.Log("не по чему не попали");
                        }
                    }

                }
            }
        }
    }
    /// <summary>
    /// Returns false as soon as any UI check hits. True means the tap is free for the world.
    /// </summary>
    private bool AreAllTouchesNotOverUI()
    {
        // Проверяем, не над объектом ли UI находится курсор или определенный участок экрана
        if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
        {
            return false;
        }

        // Проверяем, не выбран ли объект UI
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject != null)
        {
            return false;
        }

        // Проверяем все тачи на экране
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);

                // Проверяем, не над объектом UI находится текущий тач
                if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(touch.fingerId))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Each frame moves speed × deltaTime along the unit direction; at 5 units/s and 60 fps that is
    /// about 0.083 per frame. This is far below the 1.5 arrival radius, so the walk stops short of
    /// the target instead of overshooting.
    /// </summary>
    private void MoveToTarget(Vector2 target)
    {
        
        // Вычисляем направление к целевой позиции
        Vector2 direction = (target - (Vector2)transform.position).normalized;
        Debug.Log("speed");
        // Вычисляем новую позицию игрока
        Vector2 newPosition = (Vector2)transform.position + direction * speed * Time.deltaTime;

        // Обновляем позицию игрока
        transform.position = newPosition;
    }
    

    /// <summary>
    /// PlayOneShot lets successive steps overlap instead of cutting each other off.
    /// </summary>
    private void PlayFootstepSound()
    {
        Debug.Log("звук");
        // Проигрываем аудиоклип шага
        footstepSoundSource.PlayOneShot(footstepSound);
    }
}
