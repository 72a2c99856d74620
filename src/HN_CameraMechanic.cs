/*
 * While the player is within detectionRange, beeps with a caption and alerts baldi and neighbor to
 * the player's position, each on its own cooldown timer. Any trigger or collision contact disables
 * it for disableDuration seconds, during which Update only counts down that timer. The cooldown
 * timers do not tick while disabled, so they resume where they stopped.
 */
using UnityEngine;

public class HN_CameraMechanic : MonoBehaviour
{
    [Header("Detection Settings")]
    public float detectionRange = 15f;
    public float beepCooldown = 1f;
    public float baldiHearCooldown = 5f;
    public float neighborHearCooldown = 5f;

    [Header("Audio & Caption Settings")]
    public AudioSource audDetectPlayer;
    public AudioClip Aud_Detect;
    public Color captionColor = new Color(1f, 0.64f, 0f);

    [Header("Cached References")]
    public BaldiScript baldi;
    public Neighbor_AI neighbor;
    public GameObject playerGameObject;
    private Transform player;

    [Header("Camera Disable Settings")]
    public float disableDuration = 6.5f;
    private bool isDisabled = false;
    private float disableTimer = 0f;

    private float beepTimer = 0f;
    private float baldiTimer = 0f;
    private float neighborTimer = 0f;

    private void Start()
    {
        if (playerGameObject != null)
        {
            player = playerGameObject.transform;
        }
    }

    void Update()
    {
        // Monitor cooldown ticking if the camera is disabled
        if (isDisabled)
        {
            // When the timer crosses zero, detection resumes on the next frame, because this frame
            // still returns.
            disableTimer -= Time.deltaTime;
            if (disableTimer <= 0f)
            {
                isDisabled = false;
            }
            return;
        }

        if (player == null) return;

        float distanceToPlayer = Vector3.Distance(transform.position, player.position);

        // All three actions fire on the first frame in range because the timers start at 0. With
        // the default cooldowns of 1, 5 and 5 seconds, a player standing in range hears a beep
        // every second, while baldi and neighbor are alerted every 5 seconds.
        if (distanceToPlayer <= detectionRange)
        {
            if (beepTimer <= 0f)
            {
                if (audDetectPlayer != null)
                {
                    if (Aud_Detect != null)
                    {
                        // The clip is replaced only when Aud_Detect is set. Otherwise the clip
                        // already on the source plays.
                        audDetectPlayer.clip = Aud_Detect;
                    }
                    audDetectPlayer.Play();
                }

                if (CaptionManager.Instance != null)
                    CaptionManager.Instance.SpawnCaption(transform, "[BEEP!]", captionColor, 0.45f);

                beepTimer = beepCooldown;
            }

            if (baldiTimer <= 0f)
            {
                if (baldi != null)
                {
                    baldi.Hear(player.position, 1f);
                }
                baldiTimer = baldiHearCooldown;
            }

            if (neighborTimer <= 0f)
            {
                if (neighbor != null)
                {
                    neighbor.Hear(player.position);
                }
                neighborTimer = neighborHearCooldown;
            }
        }

        // Timers keep ticking down out of range, so a player who re-enters after a cooldown has
        // elapsed triggers that action immediately.
        if (beepTimer > 0f) beepTimer -= Time.deltaTime;
        if (baldiTimer > 0f) baldiTimer -= Time.deltaTime;
        if (neighborTimer > 0f) neighborTimer -= Time.deltaTime;
    }

    // Trigger disable by touching any trigger collider
    private void OnTriggerEnter(Collider other)
    {
        TriggerDisable();
    }

    // Trigger disable by physically colliding with any non-trigger object
    private void OnCollisionEnter(Collision collision)
    {
        TriggerDisable();
    }

    // Shared core method to apply the lock state
    private void TriggerDisable()
    {
        isDisabled = true;
        disableTimer = disableDuration;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, detectionRange);
    }
}
