using UnityEngine;

/// <summary>
/// Opens when the player interacts with it from within 15 units while aiming at it, and closes
/// again openTime seconds later.
/// </summary>
public class DoorScript : MonoBehaviour
{
    private InputManager inputMan => Singleton<InputManager>.Instance;

    /// <summary>
    /// Optional solid collider that blocks the way while the door is closed.
    /// </summary>
    [SerializeField]
    private Collider barrier;

    [SerializeField]
    private float openTime = 3f;

    private Transform player;

    private bool open;

    private float openTimer;

    private void Start()
    {
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        if (playerObject != null)
        {
            player = playerObject.transform;
        }
    }

    private void Update()
    {
        if (open)
        {
            openTimer -= Time.deltaTime;
            if (openTimer <= 0f)
            {
                SetOpen(false);
            }
        }
        // Ignored while paused, like other interactions.
        else if (player != null && Time.timeScale != 0 && inputMan.GetActionKeyDown(InputAction.Interact))
        {
            if (Sych.ScreenCenterRaycast(out RaycastHit hit) && hit.transform == transform
                && Sych.IsWithinDistanceFrom(transform, player, 15f))
            {
                SetOpen(true);
                openTimer = openTime;
            }
        }
    }

    public bool IsDoorOpen()
    {
        return open;
    }

    private void SetOpen(bool value)
    {
        open = value;
        if (barrier != null)
        {
            barrier.enabled = !value;
        }
    }
}
