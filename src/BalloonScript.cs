using UnityEngine;
using System.Collections;

/// <summary>
/// Start reads the Rigidbody without a null check, so this attribute keeps that lookup from
/// failing.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class BalloonScript : MonoBehaviour
{
    /// <summary>
    /// Shared by every balloon, so at most one can be carried at a time. It is cleared on pop, on
    /// respawn, on answer and in OnDestroy.
    /// </summary>
    public static bool isPlayerCarryingABalloon;

    [Header("Audio")]
    public float popVolume = 1f;
    public bool playAs2DSound = true;
    public bool playSoundAtPlayerPosition = true;

    [Header("Movement")]
    public float speed = 5f;
    public float turnSmoothness = 12f;

    [Header("Player & Bounds")]
    public Transform playerTransform;
    public Collider balloonBounds;
    public Collider mainBalloonCollider;

    [Header("Respawn Settings")]
    public Transform respawnParent; // Where clones are placed

    [Header("Audio Settings")]
    public AudioClip Aud_Pop;

    [Header("Interaction")]
    public float pickupDistance = 7f;
    public float carryDistanceForward = 2.5f;
    public float carryDistanceSideways = 0f;
    public float carryHeight = 0.5f;
    public float carrySmoothTime = 0.05f;
    public bool isPickedUp;

    /// <summary>
    /// Both pop sequences destroy only balloons whose flag matches the caller's, so this splits
    /// balloons into two groups that are cleared separately.
    /// </summary>
    public bool differentBalloon; //IF TRUE, THEN IT'S A DIFFERENT BALLOON!!

    private Vector3 targetDirection;
    private Vector3 currentDirection;
    private Rigidbody rb;
    private CharacterController playerController;
    private Vector3 carryVelocity;

    // Stored on start so duplicates know exactly where to spawn
    private Vector3 originalSpawnPosition;
    private Quaternion originalSpawnRotation;

    // Ensures static tracking resets when the game launches or restarts a domain
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Init() { isPlayerCarryingABalloon = false; }

    // Called externally (e.g., by mini-game machine scripts) to clean up carried items on answer
    public void DestroyCarryResetBalloon()
    {
        // Cleared first so no balloon can be picked up while the staggered pops are still running.
        isPlayerCarryingABalloon = false;
        isPickedUp = false;

        // Run the pop routine on the player so it survives this balloon being destroyed
        if (playerTransform != null)
        {
            // A coroutine stops when its host is destroyed. Hosting it on the first MonoBehaviour
            // of the player lets it outlive this balloon.
            MonoBehaviour controllerMono = playerTransform.GetComponent<MonoBehaviour>();
            if (controllerMono != null)
            {
                controllerMono.StartCoroutine(GlobalPopSequence());
                return;
            }
        }

        // Fallback if no controller matches play directly on self
        StartCoroutine(PopAllBalloonsSequentially());
    }

    /// <summary>
    /// Pops every balloon in this balloon's group, this one included, 0.1 s apart in reverse find
    /// order. With 10 matching balloons the last pops 0.9 s after the first. The null check skips
    /// balloons already destroyed after the find.
    /// </summary>
    IEnumerator GlobalPopSequence()
    {
        BalloonScript[] allBalloons = FindObjectsOfType<BalloonScript>();
        for (int i = allBalloons.Length - 1; i >= 0; i--)
        {
            if (allBalloons[i] != null && allBalloons[i].differentBalloon == this.differentBalloon)
            {
                allBalloons[i].PopAndPermanentlyDestroy();
                yield return new WaitForSeconds(0.1f); // Stagger the pops
            }
        }
    }

    /// <summary>
    /// Same loop as GlobalPopSequence but hosted on this balloon, which pops last so its
    /// destruction does not stop the loop. It is only used when the player has no MonoBehaviour.
    /// </summary>
    IEnumerator PopAllBalloonsSequentially()
    {
        BalloonScript[] allBalloons = FindObjectsOfType<BalloonScript>();
        for (int i = allBalloons.Length - 1; i >= 0; i--)
        {
            if (allBalloons[i] != null && allBalloons[i] != this && allBalloons[i].differentBalloon == this.differentBalloon)
            {
                allBalloons[i].PopAndPermanentlyDestroy();
                yield return new WaitForSeconds(0.1f); // Stagger the pops
            }
        }
        PopAndPermanentlyDestroy();
    }

    /// <summary>
    /// Removes the balloon with no clone, unlike PopAndRespawn.
    /// </summary>
    public void PopAndPermanentlyDestroy()
    {
        float captionDuration = 1.2f;

        // Play pop sound on a temporary object so it continues after this balloon is destroyed
        if (Aud_Pop != null)
        {
            // The sound lives on its own object so Destroy(gameObject) below does not cut it off.
            // That object is removed after one clip length.
            GameObject tempPop = new GameObject("TempPopAudioPlayer_Debug");
            AudioSource popSource = tempPop.AddComponent<AudioSource>();
            popSource.clip = Aud_Pop;
            popSource.volume = popVolume;
            // 0 plays the clip as flat 2D and 1 as fully positional 3D.
            popSource.spatialBlend = playAs2DSound ? 0f : 1f;

            if (playSoundAtPlayerPosition && playerTransform != null)
            {
                tempPop.transform.position = playerTransform.position;
            }
            else
            {
                tempPop.transform.position = transform.position;
            }

            popSource.Play();
            Destroy(tempPop, Aud_Pop.length);
            // The caption lasts as long as the clip, and 1.2 s when there is no clip.
            captionDuration = Aud_Pop.length;
        }

        // Only a carried balloon frees the shared flag: one of the other group may be held.
        if (isPickedUp) isPlayerCarryingABalloon = false;
        isPickedUp = false;

        if (CaptionManager.Instance != null)
        {
            CaptionManager.Instance.SpawnCaption(transform, "[SFX_BALLOON_POP]", Color.red, captionDuration);
        }

        Destroy(gameObject);
    }

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Balloons hold a fixed height and never tip over. FixedUpdate also sets the vertical
        // velocity to 0.
        rb.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;

        // Save initial coordinates so respawned versions start cleanly at the exact spot
        originalSpawnPosition = transform.position;
        // Clones are created at this spot and save it again in their own Start, so every respawn
        // returns to the first balloon's spawn point.
        originalSpawnRotation = transform.rotation;

        if (mainBalloonCollider == null)
            mainBalloonCollider = GetComponent<Collider>();

        if (playerTransform != null)
            playerController = playerTransform.GetComponent<CharacterController>();

        // Only set respawnParent if it wasn't already assigned in the inspector
        if (respawnParent == null)
        {
            GameObject roomParent = GameObject.Find("Room1");
            if (roomParent != null)
            {
                respawnParent = roomParent.transform;
            }
        }

        ResetRandomDirection();
        // Starts already facing the target, so the first lerp does not begin from a zero vector.
        currentDirection = targetDirection;
    }

    void Update()
    {
        // Every balloon handles the same click. The first one to set the static flag wins, and the
        // rest return on the next line.
        if (Input.GetMouseButtonDown(0))
        {
            if (isPickedUp) return;

            if (isPlayerCarryingABalloon == true) return;

            if (playerTransform != null)
            {
                RaycastHit hit;
                // Ray from the screen centre of Camera.main, so a camera tagged MainCamera must
                // exist.
                if (Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0f)), out hit, pickupDistance))
                {
                    // IsChildOf also accepts hits on child colliders of the balloon.
                    if (hit.transform == transform || hit.transform.IsChildOf(transform))
                    {
                        ExecutePickup();
                        return;
                    }
                }

                // Any balloon within pickupDistance of the player is taken even when it is not
                // aimed at. Whichever Update runs first gets picked up.
                float distToPlayer = Vector3.Distance(transform.position, playerTransform.position);
                if (distToPlayer <= pickupDistance)
                {
                    ExecutePickup();
                }
            }
        }
    }

    void ExecutePickup()
    {
        isPlayerCarryingABalloon = true;
        isPickedUp = true;
        // Kinematic, so collisions cannot push the balloon out of the carry position set in
        // LateUpdate.
        rb.isKinematic = true;

        // Keeps the held balloon from blocking or shoving the player's CharacterController.
        if (mainBalloonCollider != null && playerController != null)
            Physics.IgnoreCollision(mainBalloonCollider, playerController, true);
    }

    // Post-movement calculation stage to stabilize hand skipping
    void LateUpdate()
    {
        // Runs after the player has moved this frame, so the hold point follows the player's final
        // position.
        if (isPickedUp && playerTransform != null)
        {
            Vector3 playerForward = playerTransform.forward;
            // Flattened so looking up or down does not move the balloon. Height comes only from
            // carryHeight.
            playerForward.y = 0;
            playerForward.Normalize();

            // 1. Calculate the flat vector pointing out to the player's right hand
            Vector3 playerRight = playerTransform.right;
            playerRight.y = 0;
            playerRight.Normalize();

            // 2. Add both forward pull and sideways offset together
            Vector3 holdPosition = playerTransform.position + (playerForward * carryDistanceForward) + (playerRight * carryDistanceSideways);
            // Example: with the player at y = 1 and the defaults, the balloon is held at y = 1.5,
            // 2.5 units ahead of the player.
            holdPosition.y = playerTransform.position.y + carryHeight;

            // Smoothly follow the hold position
            transform.position = Vector3.SmoothDamp(transform.position, holdPosition, ref carryVelocity, carrySmoothTime);

            // Face the same way as the player
            if (playerForward != Vector3.zero)
            {
                Quaternion targetRotation = Quaternion.LookRotation(playerForward, Vector3.up);
                // At 60 fps the factor is about 0.33 per frame, so the turn catches up within a
                // few frames.
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 20f);
            }
        }
    }

    void FixedUpdate()
    {
        if (!isPickedUp)
        {
            // Smooth track calculations
            currentDirection = Vector3.Lerp(currentDirection, targetDirection, Time.fixedDeltaTime * turnSmoothness).normalized;
            // Example: fixedDeltaTime 0.02 × 12 gives 0.24 of the turn per step. Vertical velocity
            // is always 0 while wandering.
            rb.velocity = new Vector3(currentDirection.x * speed, 0f, currentDirection.z * speed);

            // Anti-stuck
            if (rb.velocity.sqrMagnitude < 0.2f)
            {
                // Reads back the velocity just set, so this fires only below about 0.45 units/s,
                // for example when the lerp between opposite directions normalises to zero.
                ForceEscapeStuck();
            }
        }
    }

    void ForceEscapeStuck()
    {
        // Checks for walls within a 1.5-unit radius.
        Collider[] colliders = Physics.OverlapSphere(transform.position, 1.5f);
        foreach (Collider c in colliders)
        {
            // Its own collider gives no direction to push away from.
            if (c.gameObject == gameObject) continue;
            // NameToLayer returns -1 for a missing layer, so a missing layer name never matches.
            if (c.gameObject.layer == LayerMask.NameToLayer("Wall") || c.gameObject.layer == LayerMask.NameToLayer("Default"))
            {
                // Pushes away from the collider's pivot rather than its nearest point.
                Vector3 pushOutVector = transform.position - c.transform.position;
                pushOutVector.y = 0;
                targetDirection = pushOutVector.normalized;
                return;
            }
        }
        // With nothing nearby, the balloon picks a fresh random heading instead.
        ResetRandomDirection();
    }

    void OnTriggerEnter(Collider other)
    {
        // Touching the bounds collider pops the balloon and respawns it. OnCollisionEnter does the
        // same for a non-trigger bounds collider.
        if (balloonBounds != null && other == balloonBounds)
        {
            PopAndRespawn();
            return;
        }

        // The player can only herd a balloon that is not carried.
        if (playerController != null && other == playerController && !isPickedUp)
        {
            HandlePlayerPush(other);
        }
    }

    void OnTriggerStay(Collider other)
    {
        // Keep the balloon running away for as long as the player stays overlapping its path
        if (playerController != null && other == playerController && !isPickedUp)
        {
            HandlePlayerPush(other);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        if (balloonBounds != null && collision.collider == balloonBounds)
        {
            PopAndRespawn();
            return;
        }

        string layerName = LayerMask.LayerToName(collision.gameObject.layer);

        if (layerName == "Wall" || layerName == "Default")
        {
            // Only the first contact is used. The normal is flattened to keep the bounce on the XZ
            // plane.
            Vector3 normal = collision.contacts[0].normal;
            normal.y = 0;
            normal = normal.normalized;

            Vector3 reflectDir = Vector3.Reflect(targetDirection, normal);

            // A near head-on hit (dot below -0.99, within about 8°) would bounce straight back.
            // The jitter of up to ±0.4 per axis breaks that line.
            if (Vector3.Dot(reflectDir, targetDirection) < -0.99f || reflectDir == Vector3.zero)
            {
                reflectDir.x += Random.Range(-0.4f, 0.4f);
                reflectDir.z += Random.Range(-0.4f, 0.4f);
            }

            targetDirection = reflectDir.normalized;
        }
    }

    void HandlePlayerPush(Collider playerCollider)
    {
        Vector3 pushVector = transform.position - playerCollider.transform.position;
        pushVector.y = 0;
        Vector3 playerForward = playerCollider.transform.forward;
        playerForward.y = 0;
        // Averages "away from the player" with the player's facing, so the balloon runs ahead of
        // the player. When the two cancel out, the old heading is kept.
        Vector3 combinedDir = (pushVector.normalized + playerForward.normalized).normalized;
        if (combinedDir.sqrMagnitude > 0.01f)
        {
            targetDirection = combinedDir;
        }
    }

    void PopAndRespawn()
    {
        float captionDuration = 1.2f;

        // 1. Play sound out in world position
        if (Aud_Pop != null)
        {
            GameObject tempPop = new GameObject("TempPopAudioPlayer");
            AudioSource popSource = tempPop.AddComponent<AudioSource>();
            popSource.clip = Aud_Pop;
            popSource.volume = popVolume;
            popSource.spatialBlend = playAs2DSound ? 0f : 1f;

            if (playSoundAtPlayerPosition && playerTransform != null)
            {
                tempPop.transform.position = playerTransform.position;
            }
            else
            {
                tempPop.transform.position = transform.position;
            }

            popSource.Play();
            Destroy(tempPop, Aud_Pop.length);
            captionDuration = Aud_Pop.length;
        }

        // Clear static tracking flag out if this balloon was pop-destroyed while carried
        if (isPickedUp) { isPlayerCarryingABalloon = false; }

        // 2. Respawn safety anchor check
        if (respawnParent == null)
        {
            GameObject roomParent = GameObject.Find("Room1");
            if (roomParent != null) respawnParent = roomParent.transform;
        }

        // 3. Instantiate duplicate
        GameObject newBalloon = Instantiate(gameObject, originalSpawnPosition, originalSpawnRotation, respawnParent);
        // Instantiate appends "(Clone)". Stripping it keeps names like "Balloon_3" that the math
        // machine compares exactly.
        newBalloon.name = gameObject.name.Replace("(Clone)", "").Trim();

        // 4. Strip binding states off child duplicate
        BalloonScript newScript = newBalloon.GetComponent<BalloonScript>();
        if (newScript != null)
        {
            // Instantiate copies this balloon's current field values, so a carried balloon would
            // otherwise spawn already marked as picked up.
            newScript.isPickedUp = false;
            newScript.playerTransform = this.playerTransform;
            newScript.balloonBounds = this.balloonBounds;
            newScript.respawnParent = this.respawnParent;

            Rigidbody newRb = newBalloon.GetComponent<Rigidbody>();
            if (newRb != null)
            {
                // The copied Rigidbody may still be kinematic and moving from the carry state.
                newRb.isKinematic = false;
                newRb.velocity = Vector3.zero;
                newRb.angularVelocity = Vector3.zero;
                newRb.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
            }

            // Turns collision with the player back on for the clone's own collider.
            if (newScript.mainBalloonCollider != null && playerController != null)
                Physics.IgnoreCollision(newScript.mainBalloonCollider, playerController, false);
        }

        // 5. Spawn Caption attached directly to the fresh clone
        if (CaptionManager.Instance != null)
        {
            // Attached to the clone because this object is destroyed right after.
            CaptionManager.Instance.SpawnCaption(newBalloon.transform, "[SFX_BALLOON_POP]", Color.white, captionDuration);
        }

        Destroy(gameObject);
    }

    void ResetRandomDirection()
    {
        float randomX = Random.Range(-1f, 1f);
        float randomZ = Random.Range(-1f, 1f);
        // A zero vector would stay zero after normalising, which would leave the balloon without a
        // heading.
        if (randomX == 0f && randomZ == 0f) randomX = 1f;
        targetDirection = new Vector3(randomX, 0f, randomZ).normalized;
    }

    void OnDestroy()
    {
        // Releases the static lock if the object was destroyed unexpectedly (like scene transitions)
        if (isPickedUp)
        {
            // Also runs after every pop, so a carried balloon that is destroyed always releases
            // the shared flag.
            isPlayerCarryingABalloon = false;
        }
    }
}
