using UnityEngine;
using UnityEngine.UI;

public class UIController : MonoBehaviour
{
    /// <summary>
    /// The button selected when a menu is switched to; each menu sets it before switching.
    /// </summary>
    public Selectable firstButton;

    public void SwitchMenu()
    {
        if (firstButton != null)
        {
            firstButton.Select();
        }
    }
}
