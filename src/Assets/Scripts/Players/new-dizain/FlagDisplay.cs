/*
 * Keeps one flag button highlighted at a time. Selecting a country returns the previous button to
 * the normal colour, tints the new button yellow-green and records the country string.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlagDisplay : MonoBehaviour
{
    public GameObject selectedFlagButton;
    public string selectedCountry = "";
    public Color colorSelected = new Color(173f / 255f, 255f / 255f, 47f / 255f);
    public Color colorNormal = new Color(1f, 1f, 1f);

    public void SelectCountry(GameObject flagButton, string country)
    {
        // On the first pick there is no earlier button, so only the new one is tinted.
        if (selectedFlagButton != null)
        {
            selectedFlagButton.GetComponent<Image>().color = colorNormal;
        }

        selectedFlagButton = flagButton;
        selectedCountry = country;
        flagButton.GetComponent<Image>().color = colorSelected;

        Debug.Log("выбрана страна: " + country);
    }
}
