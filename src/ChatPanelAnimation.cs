using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Mirror;

/// <summary>
/// Slides panelTransform between topYPosition and bottomYPosition. Both toggle methods restart the
/// same coroutine.
/// </summary>
public class ChatPanelAnimation : MonoBehaviour
{
    public RectTransform panelTransform; // Трансформ панели, которую нужно анимировать
    public Button toggleButton; // Кнопка для выпадения и скрытия панели
    public float animationSpeed = 0.5f; // Скорость анимации (в секундах)
    public float topYPosition = 100f; // Верхняя позиция панели (выпадения )
    public float bottomYPosition; // Стандартная позиция панели (скрытия)
    private bool isPanelVisible = true; // Флаг, указывающий, видима ли панель
    private Coroutine currentAnimation; // Текущая корутина анимации
    public GameObject button_close_chat;
    public RectTransform panelChat;
    void Start()
    {
        // Добавляем обработчик события нажатия на кнопку
        toggleButton.onClick.AddListener(TogglePanel);
    }

    private void TogglePanel()
    {
        // Останавливаем текущую анимацию, если она есть
        if (currentAnimation != null)
        {
            // Stopping first keeps two coroutines from writing localPosition together. The new one
            // starts from wherever the stopped one left the panel.
            StopCoroutine(currentAnimation);
        }

        currentAnimation = StartCoroutine(AnimatePanel());
    }
    public void ToggleChat()
    {
        // Останавливаем текущую анимацию, если она есть
        if (currentAnimation != null)
        {
            StopCoroutine(currentAnimation);
        }

        currentAnimation = StartCoroutine(AnimatePanel());
    }



    private IEnumerator AnimatePanel()
    {
        float height = panelChat.rect.height;

        // Set the new y value of the anchoredPosition to move it off-screen
        panelChat.anchoredPosition = new Vector2(panelChat.anchoredPosition.x, height);
        // The flag is read before it flips: the close button shows while the panel moves to
        // topYPosition. The flag starts true, so the first toggle goes up.
        if (isPanelVisible)
        {
            button_close_chat.SetActive(true);
        }
        else
        {
            button_close_chat.SetActive(false);
        }

        float elapsedTime = 0f;
        Vector3 startPosition = panelTransform.localPosition;
        Vector3 targetPosition = isPanelVisible
            ? new Vector3(startPosition.x, topYPosition, startPosition.z)
            : new Vector3(startPosition.x, bottomYPosition, startPosition.z);
        // The flag flips before the loop, so an interrupted animation still reverses direction on
        // the next toggle.
        isPanelVisible = !isPanelVisible;

        // Анимация перемещения панели
        while (elapsedTime < animationSpeed)
        {
            panelTransform.localPosition = Vector3.Lerp(startPosition, targetPosition, elapsedTime / animationSpeed);
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // The last Lerp step has t below 1, so the exact target is set here.
        panelTransform.localPosition = targetPosition;
    }
    
}
