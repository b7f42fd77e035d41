using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CoinRotation : MonoBehaviour
{
    public Image frontImage;   // Изображение лицевой стороны монеты
    public Image backImage;    // Изображение оборотной стороны монеты
    public float initialRotationSpeed = 360f; // Начальная скорость вращения (градусы в секунду)
    public float rotationStopTime = 3f;      // Время, за которое монета останавливается (в секундах)
    public float maxScaleFactor = 1.5f;     // Максимальное значение масштабирования

    private RectTransform frontRectTransform;
    private RectTransform backRectTransform;
    private bool showingFront = true;     // Флаг, отслеживающий, какая сторона монеты видна
    private bool isSpinning;             // Флаг, указывающий, находится ли монета в процессе вращения

    void Start()
    {
        frontRectTransform = frontImage.GetComponent<RectTransform>();
        backRectTransform = backImage.GetComponent<RectTransform>();

        // Инициализация начальных состояний монеты
        frontImage.enabled = true;
        backImage.enabled = false;
    }

    void Update()
    {
        // Проверяем нажатие пробела для начала вращения
        if (Input.GetKeyDown(KeyCode.Space) && !isSpinning)
        {
            StartCoroutine(SpinCoin());
        }
    }

    IEnumerator SpinCoin()
    {
        isSpinning = true;

        float rotationSpeed = initialRotationSpeed;
        float elapsedTime = 0f;
        float halfRotationStopTime = rotationStopTime / 2f;

        while (elapsedTime < rotationStopTime)
        {
            float deltaTime = Time.deltaTime;
            float rotationAmount = rotationSpeed * deltaTime;

            // Вычисляем текущее значение масштабирования в зависимости от времени
            float scaleFactor = 1f;
            if (elapsedTime < halfRotationStopTime)
            {
                // Увеличиваем монетку
                scaleFactor = Mathf.Lerp(1f, maxScaleFactor, elapsedTime / halfRotationStopTime);
            }
            else
            {
                // Возвращаем монетку в исходный размер
                scaleFactor = Mathf.Lerp(maxScaleFactor, 1f, (elapsedTime - halfRotationStopTime) / halfRotationStopTime);
            }

            // Применяем масштабирование к монетке
            frontRectTransform.localScale = Vector3.one * scaleFactor;
            backRectTransform.localScale = Vector3.one * scaleFactor;

            // Плавно вращаем монету в трехмерном пространстве
            if (showingFront)
            {
                frontRectTransform.Rotate(Vector3.up, rotationAmount);

                // Если монета повернулась больше, чем на середину своего вращения, меняем изображения
                if (frontRectTransform.localEulerAngles.y >= 90f && frontRectTransform.localEulerAngles.y < 270f)
                {
                    showingFront = false;
                    frontImage.enabled = false;
                    backImage.enabled = true;
                    backRectTransform.localEulerAngles = new Vector3(0f, 270f, 0f);
                }
            }
            else
            {
                backRectTransform.Rotate(Vector3.up, rotationAmount);

                // Если монета повернулась больше, чем на середину своего вращения, меняем изображения
                if (backRectTransform.localEulerAngles.y >= 90f && backRectTransform.localEulerAngles.y < 270f)
                {
                    showingFront = true;
                    backImage.enabled = false;
                    frontImage.enabled = true;
                    frontRectTransform.localEulerAngles = new Vector3(0f, 270f, 0f);
                }
            }

            elapsedTime += deltaTime;

            yield return null;
        }

        // Выравниваем монету в конечном положении
        frontRectTransform.localEulerAngles = Vector3.zero;
        backRectTransform.localEulerAngles = Vector3.zero;

        // Рандомно выбираем выпавший результат
        showingFront = Random.Range(0, 2) == 0;
        frontImage.enabled = showingFront;
        backImage.enabled = !showingFront;

        // Возвращаем монетку в исходный размер
        frontRectTransform.localScale = Vector3.one;
        backRectTransform.localScale = Vector3.one;

        isSpinning = false;
    }
}
