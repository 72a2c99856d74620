using UnityEngine;

/// <summary>
/// Tints its sprite with the colour the lighting sets in externalLightColor.
/// </summary>
public class SpriteController : MonoBehaviour
{
    public Color externalLightColor = Color.white;

    private SpriteRenderer spriteRenderer;

    private void Start()
    {
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    private void LateUpdate()
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.color = externalLightColor;
        }
    }
}
