using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Pans the camera with one finger and changes the orthographic size with two. Any touch over UI,
/// or any selected UI object, cancels the whole frame.
/// </summary>
public class CameraController : MonoBehaviour
{
   
    private Vector2 touchStartPos;
    private Vector2 previousTouchPos;
    /// <summary>
    /// Set on every two-finger frame and cleared only when the count is neither 1 nor 2. After a
    /// pinch, lifting one finger leaves panning blocked until all fingers are lifted.
    /// </summary>
    private bool isZooming;
    public GameObject player;
    public Camera cam;
    public float moveSpeed = 5f;
    public float zoomSpeed = 5f;
    public float zoomSpeedPhone = 10f;
    public float moveSpeedPhone = 0.1f;
    public float minMoveSpeedPhone = 1f;
    public float maxMoveSpeedPhone = 5f;

    public float leftBoundary = -105f;
    public float rightBoundary = 105f;
    public float topBoundary = 105f;
    public float bottomBoundary = -130f;
    void Update()
    {
     
        // Проверяем, есть ли одно или два прикосновения на экране
        if (Input.touchCount == 1 )
        {
            
            Touch touch = Input.GetTouch(0);


                // This returns before isZooming is updated, so a touch on UI also keeps the
                // previous zoom state.
                if (!AreAllTouchesNotOverUI())
            {

                Debug.Log("на обьекте");
                return; // Если есть хотя бы одно прикосновение на UI-элементе, не обрабатываем эти прикосновения
            }
            Debug.Log("не на обьекте");
            if (touch.phase == TouchPhase.Began)
            {
                // Запоминаем начальную позицию прикосновения для определения направления движения
                previousTouchPos = touch.position;
            }
            else if (touch.phase == TouchPhase.Moved && !isZooming)
            {
                if (player != null)
                {
                    if (!player.GetComponent<BuildRezhim>().tanut)
                    {
                        // Вычисляем скорость перемещения камеры в зависимости от ее размера
                        moveSpeedPhone = Mathf.Lerp(minMoveSpeedPhone, maxMoveSpeedPhone, (cam.orthographicSize - 30f) / (120f - 30f));
                        // Вычисляем разницу между текущей позицией и предыдущей позицией прикосновения
                        Vector2 currentTouchPos = touch.position;
                        Vector2 touchDelta = currentTouchPos - previousTouchPos;
                        // Перемещаем камеру в зависимости от разницы
                        Vector3 moveVector = new Vector3(-touchDelta.x, -touchDelta.y, 0f) * moveSpeedPhone * Time.deltaTime;
                        Vector3 newPosition = transform.position + moveVector;
                        // Ограничиваем координаты камеры по границам
                 
                        newPosition.x = Mathf.Clamp(newPosition.x, leftBoundary, rightBoundary);
                        newPosition.y = Mathf.Clamp(newPosition.y, bottomBoundary, topBoundary);
                        // Применяем новые координаты камеры
                        transform.position = newPosition;
                        // Обновляем предыдущую позицию прикосновения для следующего кадра
                        previousTouchPos = currentTouchPos;
                    }
                }
            }
        }
        else if (Input.touchCount == 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);


                if (!AreAllTouchesNotOverUI())
            {

                Debug.Log("на обьекте");
                return; // Если есть хотя бы одно прикосновение на UI-элементе, не обрабатываем эти прикосновения
            }
            Debug.Log("не на обьекте");
            isZooming = true;
            // Last frame's finger positions are rebuilt from deltaPosition. Fingers moving apart
            // make the difference negative, which shrinks the size (zoom in).
            Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
            float prevMagnitude = (touchZeroPrevPos - touchOnePrevPos).magnitude;
            float currentMagnitude = (touchZero.position - touchOne.position).magnitude;
            float difference = prevMagnitude - currentMagnitude;
            cam.orthographicSize += difference * zoomSpeedPhone * Time.deltaTime;
            // These limits must match the 30..120 range used for the pan-speed Lerp.
            cam.orthographicSize = Mathf.Clamp(cam.orthographicSize, 30f, 120f);
        }
        else
        {
            isZooming = false;
        }
    }
    bool AreAllTouchesNotOverUI()
    {
        EventSystem eventSystem = EventSystem.current;

        // Проверьте, находится ли указатель над UI-элементом
        if (eventSystem.IsPointerOverGameObject())
        {
            return false;
        }

        // Проверьте, нет ли выбранного UI-элемента
        if (eventSystem.currentSelectedGameObject != null)
        {
            return false;
        }

        // Проверьте, нет ли UI-элементов под каждым прикосновением
        if (Input.touchCount > 0)
        {
            for (int i = 0; i < Input.touchCount; i++)
            {
                Touch touch = Input.GetTouch(i);
                if (eventSystem.IsPointerOverGameObject(touch.fingerId))
                {
                    return false;
                }
            }
        }

        return true;
    }
  
}
