/*
 * Hides the assigned panel object when VoidClosePanel is called.
 */
using UnityEngine;

public class ClosePanel : MonoBehaviour
{
    public GameObject panel;
    public void VoidClosePanel()
    {
        panel.SetActive(false);
    }
}
