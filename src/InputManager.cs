using UnityEngine;

/// <summary>
/// Maps each in-game action to an InputBinding; an action answers to its primary or its secondary
/// key.
/// </summary>
public class InputManager : Singleton<InputManager>
{
    [SerializeField] private InputBinding jump = new InputBinding(KeyCode.Space);
    [SerializeField] private InputBinding lookBehind = new InputBinding(KeyCode.Q);
    [SerializeField] private InputBinding interact = new InputBinding(KeyCode.Mouse0, KeyCode.E);
    [SerializeField] private InputBinding pauseOrCancel = new InputBinding(KeyCode.Escape);

    /// <summary>
    /// True while either key of the action is held.
    /// </summary>
    public bool GetActionKey(InputAction action)
    {
        InputBinding binding = GetBinding(action);
        return Input.GetKey(binding.primaryKey)
            || (binding.secondaryKey != KeyCode.None && Input.GetKey(binding.secondaryKey));
    }

    /// <summary>
    /// True on the frame either key of the action went down.
    /// </summary>
    public bool GetActionKeyDown(InputAction action)
    {
        InputBinding binding = GetBinding(action);
        return Input.GetKeyDown(binding.primaryKey)
            || (binding.secondaryKey != KeyCode.None && Input.GetKeyDown(binding.secondaryKey));
    }

    private InputBinding GetBinding(InputAction action)
    {
        switch (action)
        {
            case InputAction.Jump:
                return jump;
            case InputAction.LookBehind:
                return lookBehind;
            case InputAction.Interact:
                return interact;
            default:
                return pauseOrCancel;
        }
    }
}
