using System.Collections;
using System.Reflection; // Required for direct variable access
using UnityEngine;

/// <summary>
/// Any collider with a PlayerScript springs the trap. Pressing Space or starting a touch
/// requiredPresses times frees the player.
/// </summary>
public class HN_BeartrapMechanic : MonoBehaviour
{
    [Header("Audio & Caption Settings")]
    public AudioSource Beartrap;
    public AudioClip Aud_TrapActive;
    public AudioClip Aud_TrapEscape;
    public Color captionColor = new Color(1f, 0.64f, 0f);

    [Header("Escape Parameters")]
    public int requiredPresses = 5;

    [Header("GUI Panels")]
    public GameObject SpaceSmash;

    // Runtime state variables
    public PlayerScript trappedPlayer;
    public bool isTrapped = false;
    public int escapeProgress = 0;

    private bool isOnCooldown = false;
    public float cooldownDuration = 3f;

    private void Start()
    {
        // Ensure the panel starts turned off
        if (SpaceSmash != null)
        {
            SpaceSmash.SetActive(false);
        }
    }

    private void Update()
    {
        if (!isTrapped) return;

        // Check for Spacebar press on PC or an active tap on Mobile
        if (Input.GetKeyDown(KeyCode.Space) || CheckMobileTap())
        {
            // Counts from zero on each trap, so with requiredPresses 5 the fifth press escapes; a
            // value of 0 or less escapes on the first press.
            escapeProgress++;

            if (escapeProgress >= requiredPresses)
            {
                EscapeTrap();
            }
        }
    }

    /// <summary>
    /// The cooldown blocks re-trapping for cooldownDuration seconds after an escape. A trigger
    /// fires only on entry, so a player still standing in it is not caught again after the cooldown
    /// ends.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // Only process collision if we aren't currently trapped or cooling down
        if (isTrapped || isOnCooldown) return;

        PlayerScript playerScript = other.GetComponent<PlayerScript>();
        if (playerScript != null)
        {
            TrapPlayer(playerScript);
        }
    }

    public void TrapPlayer(PlayerScript player)
    {
        // Speeds are written by field name; if PlayerScript has no such field, the player is not
        // slowed.
        isTrapped = true;
        trappedPlayer = player;
        escapeProgress = 0;

        // Reflection Injection: Zero out private protected speeds of the player
        SetPrivateSpeed(trappedPlayer, "walkSpeed", 0f);
        SetPrivateSpeed(trappedPlayer, "runSpeed", 0f);

        // Play collision snap sound and caption
        if (Beartrap != null && Aud_TrapActive != null)
        {
            Beartrap.PlayOneShot(Aud_TrapActive);
        }

        if (CaptionManager.Instance != null)
            CaptionManager.Instance.SpawnCaption(transform, "[CLANK]", captionColor, 0.45f);

        // Turn on the UI Panel
        if (SpaceSmash != null)
        {
            SpaceSmash.SetActive(true);
        }
    }

    public void EscapeTrap()
    {
        isTrapped = false;

        // Restore character's default movement parameters
        if (trappedPlayer != null)
        {
            // These fixed values are written back whatever speeds the player had before being
            // trapped.
            SetPrivateSpeed(trappedPlayer, "walkSpeed", 16.5f);
            SetPrivateSpeed(trappedPlayer, "runSpeed", 27.68f);
        }

        // Play release sound and caption
        if (Beartrap != null && Aud_TrapEscape != null)
        {
            Beartrap.PlayOneShot(Aud_TrapEscape);
        }

        if (CaptionManager.Instance != null)
            CaptionManager.Instance.SpawnCaption(transform, "[SNAP]", captionColor, 0.45f);

        // Turn off the UI Panel
        if (SpaceSmash != null)
        {
            SpaceSmash.SetActive(false);
        }

        trappedPlayer = null;
        StartCoroutine(CooldownRoutine());
    }

    // Helper to return true if a screen tap occurs on mobile platforms
    public bool CheckMobileTap()
    {
        // Only the first touch is read, and only on the frame it begins, so a held finger counts
        // as one press.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                return true;
            }
        }
        return false;
    }

    private void SetPrivateSpeed(PlayerScript target, string fieldName, float value)
    {
        // A missing field gives null and is skipped. The field must be a float, or SetValue
        // throws.
        FieldInfo field = typeof(PlayerScript).GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        if (field != null)
        {
            field.SetValue(target, value);
        }
    }

    private IEnumerator CooldownRoutine()
    {
        isOnCooldown = true;
        yield return new WaitForSeconds(cooldownDuration);
        isOnCooldown = false;
    }
}
