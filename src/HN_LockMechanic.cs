using UnityEngine;
using System.Collections; // Required for Coroutines

/// <summary>
/// Pressing interactionKey within interactionDistance while the key's HN_PickupScript reports it
/// held removes the door blocker and drops LockFront. HN_BasementMechanic reads isUnlocked.
/// </summary>
public class HN_LockMechanic : MonoBehaviour
{
    [Header("Settings")]
    public GameObject keyObject;
    public GameObject AntiPlayerDoorBlocker;
    public GameObject LockFront;
    public AudioSource UnlockSound;

    [Header("Caption Settings")]
    public Color captionColor = new Color(1f, 0.64f, 0f);

    [Header("Animation Settings")]
    public float shakeDuration = 0.5f;
    public float shakeMagnitude = 0.1f;
    public float fallDistance = 2f;
    public float fallSpeed = 3f;

    [Header("Interaction Settings")]
    public KeyCode interactionKey = KeyCode.E;
    public float interactionDistance = 3f;
    public bool isUnlocked = false;
    public Transform playerTransform;

    void Start()
    {
        // Automatically find the player based on tag if not assigned in inspector
        if (playerTransform == null)
        {
            GameObject playerObj = GameObject.FindWithTag("Player");
            if (playerObj != null)
                playerTransform = playerObj.transform;
        }
    }

    void Update()
    {
        // Once unlocked, input is ignored for good.
        if (isUnlocked) return;

        if (Input.GetKeyDown(interactionKey) && playerTransform != null)
        {
            float distanceToPlayer = Vector3.Distance(transform.position, playerTransform.position);

            if (distanceToPlayer <= interactionDistance)
            {
                CheckAndUnlock();
            }
        }
    }

    void CheckAndUnlock()
    {
        if (keyObject != null)
        {
            // Check if the HN_PickupScript flag is true for the assigned key
            HN_PickupScript pickupScript = keyObject.GetComponent<HN_PickupScript>();
            if (pickupScript != null && pickupScript.isItemHold == true)
            {
                UnlockTheLock();
            }
        }
    }

    void UnlockTheLock()
    {
        isUnlocked = true;
        Debug.Log("Unlocked!");

        // 1. Play unlock sound and caption
        if (UnlockSound != null)
        {
            UnlockSound.Play();

            if (CaptionManager.Instance != null)
                CaptionManager.Instance.SpawnCaption(transform, "[Ca-Clink]", captionColor, 0.45f);
        }

        // 3. Destroy the DoorBlocker completely and bruteforce off
        if (AntiPlayerDoorBlocker == null)
            AntiPlayerDoorBlocker = GameObject.Find("AntiPlayerDoorBlocker");

        // GameObject.Find above only finds active objects. This fallback searches only this
        // object's direct children by name, active or not.
        if (AntiPlayerDoorBlocker == null)
        {
            Transform blockerTransform = transform.Find("AntiPlayerDoorBlocker");
            if (blockerTransform != null)
                AntiPlayerDoorBlocker = blockerTransform.gameObject;
        }

        if (AntiPlayerDoorBlocker != null)
        {
            // Detach from the tree entirely first to prevent any parent hierarchy overrides
            AntiPlayerDoorBlocker.transform.SetParent(null);

            // Brutally disable every visual and physical collider component in the hierarchy
            Renderer[] allRenderers = AntiPlayerDoorBlocker.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in allRenderers)
            {
                r.enabled = false;
            }

            Collider[] allColliders = AntiPlayerDoorBlocker.GetComponentsInChildren<Collider>();
            foreach (Collider c in allColliders)
            {
                c.enabled = false;
            }

            // Deactivate the GameObject entirely as a backup, then delete the memory
            AntiPlayerDoorBlocker.SetActive(false);
            // Destroy takes effect at the end of the frame. That is why renderers and colliders
            // are switched off and the object deactivated first: it leaves view and physics at
            // once.
            Destroy(AntiPlayerDoorBlocker);
        }

        // 4. Start the lock physics drop simulation
        if (LockFront != null)
        {
            StartCoroutine(PhysicsLockDrop());
        }
    }

    /// <summary>
    /// LockFront is unparented so that destroying this object later does not take it along. The
    /// final Destroy removes this lock object, not LockFront, and stopping this object also ends
    /// the wait.
    /// </summary>
    IEnumerator PhysicsLockDrop()
    {
        // Step 1: Unparent the lock to keep it independent of its original head position
        LockFront.transform.SetParent(null);

        // Step 2: Configure Rigidbody to enable physical falling and rotation
        Rigidbody rb = LockFront.GetComponent<Rigidbody>();
        // An existing Rigidbody is reused, so its velocities are zeroed below.
        if (rb == null)
        {
            rb = LockFront.AddComponent<Rigidbody>();
        }

        // Step 3: Ensure the collider is physical (not just a trigger passthrough)
        Collider col = LockFront.GetComponent<Collider>();
        if (col != null)
        {
            col.isTrigger = false;
        }

        // Step 4: Hard reset Rigidbody state and setup physics parameters
        rb.isKinematic = false; // Allow physics engine processing
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous; // Prevents falling through world geometry

        // Clear out any residual inertia from the moment it was dropped
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        // Mass is set before the impulses, so the upward impulse of 1.5 gives about 1.25 m/s (1.5
        // / 1.2).
        rb.mass = 1.2f;
        rb.drag = 0.05f; // Low air resistance so it falls fast
        rb.angularDrag = 0.05f; // Low rotation friction so it spins naturally

        // Step 5: Apply an explosive snap forces to kickstart the falling tumble
        // We apply a random spin on the X and Z axes to simulate an accidental drop
        Vector3 randomTorque = new Vector3(
            UnityEngine.Random.Range(-1f, 1f),
            UnityEngine.Random.Range(-1f, 1f),
            UnityEngine.Random.Range(-1f, 1f)
        );

        // Each torque component lies in [-4, 4], up to about 6.9 in total magnitude.
        rb.AddTorque(randomTorque * 4f, ForceMode.Impulse); // Adds an initial spin
        rb.AddForce(Vector3.up * 1.5f, ForceMode.Impulse);  // A tiny pop upwards before gravity takes over

        // Step 6: Wait until the item falls out of the world bounds
        // We wait for 99 seconds (giving it plenty of time to hit the floor)
        yield return new WaitForSeconds(99f);

        // Step 7: Delete the entire GameObject
        Destroy(gameObject);
    }
}
