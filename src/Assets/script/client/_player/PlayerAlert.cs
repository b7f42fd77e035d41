/*
 * Shows one pop-up notification at a time on the owning client. The server calls RpcAlert, and
 * ShowAlert parses the colon-separated command, builds the alert from alertPrefab under canvas and
 * starts MoveAlert. MoveAlert plays the sound, slides the alert from above the screen down to
 * alertDistance, waits alertDuration, slides it back and destroys it. alertTransform,
 * isAlertShowing and moveAlertCoroutine track the current alert so that a new one can cancel and
 * remove it first.
 */
using Mirror;
using UnityEngine.UI;
using UnityEngine;
using System.Collections;

public class PlayerAlert : NetworkBehaviour
{
   public float alertSpeed = 100f;
    public float alertDuration = 2f;
    public GameObject alertPrefab;
    public float alertDistance;
    public float spawn_distance = 20;

    public Canvas canvas; 
    private RectTransform alertTransform;
    private float screenHeight;
    /// <summary>
    /// Set when an alert is created and cleared when MoveAlert destroys it. It is not cleared when
    /// the alert's own button destroys it; the next ShowAlert then finds alertTransform null and
    /// only stops the coroutine.
    /// </summary>
    private bool isAlertShowing = false;

    public AudioClip soundEffect;
    public AudioSource audioSource;

    private Coroutine moveAlertCoroutine;

    void Start()
    {
        // Read once here, and used for both the spawn position and the exit position.
        screenHeight = Screen.height;
    }

    /// <summary>
    /// Mirror runs this on the client that owns this player object, so only that player sees the
    /// alert.
    /// </summary>
    [TargetRpc]
    public void RpcAlert(string alert)
    {
        ShowAlert(alert);
    }

    public void ShowAlert(string alert)
    {
        // An "sms" alert is read as sms:sender:field, so "sms:Bob:abc" gives {"sms","Bob","abc"}.
        // A "text" alert takes everything after the first colon instead, so "text:a:b" shows
        // "a:b".
        string[] parts = alert.Split(":");

        string command = parts[0];

        if (command == "sms")
        {
            string ot_kogo_sms = parts[1];

            // The old slide is stopped and the old alert destroyed first. Otherwise its coroutine
            // would keep moving, and later destroy, whatever the shared alertTransform points to,
            // which would be the new alert.
            if (isAlertShowing)
            {
                if (moveAlertCoroutine != null)
                {
                    StopCoroutine(moveAlertCoroutine);
                }

                if (alertTransform != null && alertTransform.gameObject != null)
                {
                    Destroy(alertTransform.gameObject);
                }
            }

            GameObject alertObj = Instantiate(alertPrefab, canvas.transform);
            alertObj.transform.GetChild(1).gameObject.SetActive(true); // включаем аватарку
            // The third field and the RawImage on child 2 go to SkinHR.CreateAvatarkaCoroutine,
            // which runs on this component.
            StartCoroutine(GetComponent<SkinHR>().CreateAvatarkaCoroutine(alertObj.transform.GetChild(2).GetComponent<RawImage>(), parts[2]));

            alertTransform = alertObj.GetComponent<RectTransform>();


            TMPro.TextMeshProUGUI textAlert = alertObj.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>(); // Выставляем значение уведомления

            // Устанавливаем отправителя
            textAlert.text = "Новое сообщение от игрока " + ot_kogo_sms;

            // Назначение функционала кнопки в уведомлении
            Button button = alertObj.GetComponent<Button>();
            // A click opens the conversation with the sender through PlayerLS and destroys the
            // alert; MoveAlert's loops then see alertTransform as null and end.
            button.onClick.AddListener(()=>{ GetComponent<PlayerLS>().OpenPerepiska(ot_kogo_sms, false); Destroy(alertObj); });

            // The alert starts spawn_distance above half the screen height, e.g. 1080 / 2 + 20 =
            // 560, then slides to y = alertDistance.
            Vector2 position = new Vector2(0, screenHeight / 2 + spawn_distance); // Устанавливаем начальную позицию тревожного окна
            alertTransform.anchoredPosition = position;

            isAlertShowing = true;

            moveAlertCoroutine = StartCoroutine(MoveAlert(new Vector2(0, alertDistance)));
        }
        else if (command == "text")
        {
            string text_alert = alert.Substring(command.Length + 1);

            if (isAlertShowing)
            {
                if (moveAlertCoroutine != null)
                {
                    StopCoroutine(moveAlertCoroutine);
                }

                if (alertTransform != null && alertTransform.gameObject != null)
                {
                    Destroy(alertTransform.gameObject);
                }
            }
            // Создаем сообщение
            GameObject alertObj = Instantiate(alertPrefab, canvas.transform); // Создаем объект тревожного окна из префаба
            alertTransform = alertObj.GetComponent<RectTransform>();

            TMPro.TextMeshProUGUI textAlert = alertObj.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>(); // Выставляем значение уведомления

            textAlert.text = text_alert;

            Vector2 position = new Vector2(0, screenHeight / 2 + spawn_distance); // Устанавливаем начальную позицию тревожного окна
            alertTransform.anchoredPosition = position;

            isAlertShowing = true;

            // Запускаем корутину с новым местом окончания
            moveAlertCoroutine = StartCoroutine(MoveAlert(new Vector2(0, alertDistance)));

        }

    }

    IEnumerator MoveAlert(Vector2 targetPos)
    {
        
        // Включаем звук
        audioSource.Play();

        // Плавно перемещаем тревожное окно к своему месту
        while (alertTransform != null && alertTransform.anchoredPosition != targetPos)
        {
            // MoveTowards never overshoots, so the exact equality in the loop condition is
            // reached. At alertSpeed 100, a 500-unit slide takes about 5 seconds.
            alertTransform.anchoredPosition = Vector2.MoveTowards(alertTransform.anchoredPosition, targetPos, alertSpeed * Time.deltaTime);
            yield return null;
        }

        // Ждем время существования тревожного окна, а затем очищаем его
        yield return new WaitForSeconds(alertDuration);

        targetPos = new Vector2(0, screenHeight / 2 + spawn_distance);

        // Плавно перемещаем тревожное окно к своему месту
        while (alertTransform != null && alertTransform.anchoredPosition != targetPos)
        {
            alertTransform.anchoredPosition = Vector2.MoveTowards(alertTransform.anchoredPosition, targetPos, alertSpeed * Time.deltaTime);
            yield return null;
        }

        // Уничтожаем объект
        if (alertTransform != null && alertTransform.gameObject != null)
        {
            Destroy(alertTransform.gameObject);
            isAlertShowing = false;
        }
    }
}
