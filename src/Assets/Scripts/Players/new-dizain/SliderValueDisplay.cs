/*
 * Mirrors a slider's value, rounded to the nearest integer, into sum and a text label, once at
 * Start and again on every change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SliderValueDisplay : MonoBehaviour
{
    public Slider slider;
    public TMP_Text text;
    public int sum;

    void Start()
    {
        slider.onValueChanged.AddListener(UpdateValue);
        UpdateValue(slider.value);
    }

    public void UpdateValue(float value)
    {
        sum = Mathf.RoundToInt(value);
        text.text = sum.ToString();
    }
}
