/*
 * Steps a SpriteRenderer through a sprite array in either direction, wrapping at both ends, with
 * the current index kept between calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkinManager : MonoBehaviour
{
    public Sprite[] glazaList;
    /// <summary>
    /// Starts at 0, so the first left step wraps to the last sprite.
    /// </summary>
    private int currentSpriteGlaza;
    public SpriteRenderer glaza;

    public void ChangeGlazaLeft()
    {
        currentSpriteGlaza--;
        if (currentSpriteGlaza < 0)
        {
            currentSpriteGlaza = glazaList.Length - 1; // Возвращаемся к последнему спрайту
        }
        glaza.sprite = glazaList[currentSpriteGlaza];
    }

    public void ChangeGlazaRight()
    {
        currentSpriteGlaza++;
        if (currentSpriteGlaza >= glazaList.Length)
        {
            currentSpriteGlaza = 0; // Возвращаемся к первому спрайту
        }
        glaza.sprite = glazaList[currentSpriteGlaza];
    }
}
