/*
 * On pointer enter, swaps actImage to hoverSprite and shows or hides placeholderText according to
 * isPlaceholderImage. Only the enter event is handled, so nothing is reverted when the pointer
 * leaves.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ImageChangeMouseHover : MonoBehaviour, IPointerEnterHandler
{
    public Image actImage;
    public Sprite hoverSprite;
    public bool isPlaceholderImage;
    public GameObject placeholderText;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (actImage != null && hoverSprite != null)
        {
            actImage.sprite = hoverSprite;
        }

        if (placeholderText != null)
        {
            placeholderText.SetActive(isPlaceholderImage);
        }
    }
}
