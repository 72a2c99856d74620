/*
 * InputBinding pairs a primary key with an optional secondary key defaulting to None.
 * MenuController hands its first selectable to the UI controller each time it is enabled, and on
 * the pause or cancel action swaps itself for its back menu.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public struct InputBinding // для внутриигрового управления
{
    public KeyCode primaryKey;
    public KeyCode secondaryKey;
    public InputBinding(KeyCode primary, KeyCode secondary = KeyCode.None)
    {
        primaryKey = primary;
        secondaryKey = secondary;
    }
}
public class MenuController : MonoBehaviour
{
    public void OnEnable()
    {
        uc.firstButton = firstButton;
        uc.SwitchMenu();
    }
    private void Update()
    {
        // Without a back object the cancel key does nothing, so this menu stays open.
        if (inputMan.GetActionKeyDown(InputAction.PauseOrCancel) && back != null)
        {
            back.SetActive(true);
            gameObject.SetActive(false);
        }
    }
    private InputManager inputMan => Singleton<InputManager>.Instance;

    [SerializeField]
    private UIController uc;
    [SerializeField]
    private Selectable firstButton;
    [SerializeField]
    private GameObject back;
}
