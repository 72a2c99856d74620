/*
 * Turns underlining on or off by clearing the underline flag and setting it again only when asked.
 * Bold or italic styles stay as they are.
 */
using UnityEngine;
using TMPro;


[RequireComponent(typeof(TMP_Text))]
public class TextUnderliner : MonoBehaviour
{
    [SerializeField] private TMP_Text text;

    public void Underline(bool enableUnderline)
    {
        text.fontStyle = (text.fontStyle & ~FontStyles.Underline) | (enableUnderline ? FontStyles.Underline : FontStyles.Normal);
    }
}
