/*
 * Holds the sprite renderers for a character's skin parts. The arrays start sized for five jacket,
 * five trouser and ten eye renderers, and single fields hold the hat and the front and back hair.
 */
using UnityEngine;

public class SkinNaznachenie : MonoBehaviour
{
    public SpriteRenderer[] spriteRenderersJackets = new SpriteRenderer[5];
    public SpriteRenderer[] spriteRenderersTrousers = new SpriteRenderer[5];
    public SpriteRenderer hatSpriteRenderer;
    public SpriteRenderer hairFrontSpriteRenderer;
    public SpriteRenderer hairBackSpriteRenderer;
    public SpriteRenderer[] spriteRenderersEyes = new SpriteRenderer[10];
}
