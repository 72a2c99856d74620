/// <summary>
/// Four named actions, with pausing and cancelling folded into one value.
/// </summary>
public enum InputAction
{
    Jump,
    LookBehind,
    Interact,
    PauseOrCancel
}
