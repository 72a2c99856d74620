/*
 * Drives a NavMesh enemy through patrol, investigation, a short spotting pause, a chase, and a
 * catch sequence that ends by loading a game-over scene. Each frame Update first applies any
 * active push, then decides whether the player is seen: in range and not hiding, or hiding but hit
 * directly by a raycast. It then starts the spotting pause, keeps chasing, drops the chase, or
 * walks toward an investigation or patrol target. The flags isSpotting, isChasing, isInvestigating
 * and isCatching hold the state, and isCatching stops Update for good once CatchSequence begins.
 * Physics callbacks feed in from outside: Player contact starts a catch, NPC contact turns
 * collision off, and other triggers can push the agent, while Hear sends it to a sound position.
 */
using UnityEngine;
using UnityEngine.AI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(NavMeshAgent))]
public class Neighbor_AI : MonoBehaviour
{
    public Transform player;
    /// <summary>
    /// Start overwrites this with the NavMeshAgent on this object, so an Inspector value here is
    /// replaced.
    /// </summary>
    public NavMeshAgent agent;
    public Animator animator;
    public GameObject neighbor3D;
    public AudioSource chaseThemeSource;
    public AudioClip[] gruntClips;

    public float maxDetectionRange = 15f;
    public float patrolSpeed = 20.75f;
    public float awarenessSpeed = 22.37f;
    public float chaseSpeed = 25.6f;
    /// <summary>
    /// Percentage compared against Random.Range(0, 100) in ChooseNextAction; at 40, about four in
    /// ten picks investigate the player's position instead of a patrol point.
    /// </summary>
    public float awarenessChance = 40f;
    /// <summary>
    /// Seconds an investigation lasts; the timer only counts down in frames where the player is
    /// unseen.
    /// </summary>
    public float awarenessDuration = 7f;
    public Color captionColor = new Color(1f, 0.64f, 0f, 1f);

    public bool affectedByBsoda = true;

    public AudioClip spotsPlayerClip;     
    public float spotDelay = 0.25f;      
    /// <summary>
    /// Set when a chase begins and cleared when it ends.
    /// </summary>
    public bool hasPlayerSpotted = false;
    private bool isSpotting = false;
    private Coroutine spotCoroutine;

    public bool CanKillPlayer = true;
    public GameObject HelloNeighborCatch;           
    public AudioSource neighborCatchSource;         
    public AudioClip Aud_Catch;                     
    public string gameOverSceneName = "GameOver";   
    public float fadeDuration = 2f;                 
    public Transform mainCamera;
    public Transform lookTarget;
    public float cameraTurnSpeed = 5f;              
    /// <summary>
    /// Euler angles in world space used as the camera's absolute target rotation during the catch,
    /// not an offset from the look-at rotation.
    /// </summary>
    public Vector3 rotationOffsetOverride = Vector3.zero; 
    /// <summary>
    /// If any entry reports playerHiding, detection in range needs a clear raycast instead of being
    /// automatic.
    /// </summary>
    public HN_Hide_Mechanic[] hidingSpots;

    private AudioSource neighbor3DSource;           
    private bool isChasing = false;
    private bool isInvestigating = false;
    private float awarenessTimer = 0f;
    private bool inBsoda = false;
    /// <summary>
    /// Velocity forced onto the agent every frame while inBsoda is set.
    /// </summary>
    private Vector3 otherVelocity = Vector3.zero;
    /// <summary>
    /// Seconds left on the push; each push contact resets it to 1, and reaching zero clears inBsoda
    /// even if no trigger exit arrives.
    /// </summary>
    private float failSave = 0f;
    private Collider myCollider;
    private Vector3 investigationTarget;
    /// <summary>
    /// Once set, Update, UpdateMovementState, Hear, TryCatchPlayer and HandleBsodaCollision all
    /// return early; nothing in this class clears it, since the sequence ends in a scene load.
    /// </summary>
    private bool isCatching = false; 

    // Safe Script References
    private Component playerScript;
    private Component cameraScript;

    public void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        // With avoidance off, the agent does not steer around other agents; physical contact with
        // NPC-tagged objects is switched off instead in IgnoreNPC.
        agent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
        myCollider = GetComponent<Collider>();

        if (neighbor3D != null)
        {
            neighbor3DSource = neighbor3D.GetComponent<AudioSource>();
        }

        if (player == null)
        {
            GameObject pObj = GameObject.FindGameObjectWithTag("Player");
            if (pObj != null) player = pObj.transform;
        }

        if (player != null)
        {
            // Looked up by type name string, so CatchSequence reaches its fields only by
            // reflection; renaming walkSpeed or runSpeed makes the freeze skip them without any
            // error.
            playerScript = player.GetComponent("PlayerScript");
        }

        if (mainCamera == null && Camera.main != null)
        {
            mainCamera = Camera.main.transform;
        }

        if (mainCamera != null)
        {
            cameraScript = mainCamera.GetComponent("CameraScript");
        }

        // The patrol arrival test in Update uses remainingDistance < 1.5, so a new action is
        // picked before the agent reaches this stopping distance.
        agent.stoppingDistance = 0.5f;

        // Ensure Hello NeighborCatch starts inactive
        if (HelloNeighborCatch != null) 
        {
            HelloNeighborCatch.SetActive(false);
        }

        // An investigate pick only stores investigationTarget here; Update then sets it as the
        // destination every frame.
        ChooseNextAction();
    }

    public void Update()
    {
        if (isCatching) return; 

        if (inBsoda)
        {
            // Overwriting velocity every frame makes the push win over pathfinding until inBsoda
            // is cleared.
            agent.velocity = otherVelocity;
        }

        if (failSave > 0f)
        {
            failSave -= Time.deltaTime;
            if (failSave <= 0f)
            {
                inBsoda = false;
            }
        }

        // Without a player there is no detection, but the push countdown above still runs.
        if (player == null) return;

        float distance = Vector3.Distance(transform.position, player.position);
        bool playerIsHiding = CheckIfPlayerIsHiding();
        bool playerSpotted = false;

        if (distance <= maxDetectionRange)
        {
            if (!playerIsHiding)
            {
                playerSpotted = true;
            }
            else
            {
                // Eyes sit 1.5 units above the pivot; any collider nearer than the player blocks
                // the ray, so a hiding player is spotted only with a clear line.
                Vector3 eyeOrigin = transform.position + Vector3.up * 1.5f;
                Vector3 directionToPlayer = (player.position - eyeOrigin).normalized;
                RaycastHit hit;
                
                if (Physics.Raycast(eyeOrigin, directionToPlayer, out hit, maxDetectionRange))
                {
                    if (hit.collider.CompareTag("Player"))
                    {
                        playerSpotted = true; 
                    }
                }
            }
        }

        if (playerSpotted)
        {
            if (!isChasing && !isSpotting) 
            {
                // The isSpotting guard keeps the coroutine from starting again each frame during
                // the pause.
                spotCoroutine = StartCoroutine(SpotDelaySequence());
            }

            if (isChasing)
            {
                isInvestigating = false; 
                // The path is refreshed to the player's current position every frame; clearing
                // isInvestigating lets UpdateMovementState pick chase speed.
                agent.SetDestination(player.position);
            }
        }
        else
        {
            if (isChasing)
            {
                // Losing sight for a single frame ends the chase at once; there is no grace
                // period.
                HandlePlayerSuccessfullyHid();
            }
            else
            {
                if (isSpotting)
                {
                    // Losing sight during the spotting pause cancels it before the chase starts,
                    // unfreezes the agent and picks a fresh action.
                    isSpotting = false;
                    if (spotCoroutine != null) StopCoroutine(spotCoroutine);
                    agent.isStopped = false;
                    ChooseNextAction(); 
                }

                if (isInvestigating)
                {
                    awarenessTimer -= Time.deltaTime;
                    // The destination is reissued each frame, so a Hear call during investigation
                    // simply replaces the target.
                    agent.SetDestination(investigationTarget);

                    if (awarenessTimer <= 0f)
                    {
                        isInvestigating = false;
                        MoveToRandomPatrolPoint();
                    }
                }
                else if (!agent.pathPending && agent.remainingDistance < 1.5f)
                {
                    // Arrival or an unreachable patrol sample both land here, so a new action is
                    // drawn on the next idle frame.
                    ChooseNextAction();
                }
            }
        }

        UpdateMovementState();
    }

    private bool CheckIfPlayerIsHiding()
    {
        // With no hiding spots set, only the range check decides detection.
        if (hidingSpots == null || hidingSpots.Length == 0) return false;

        foreach (var hideSpot in hidingSpots)
        {
            if (hideSpot != null && hideSpot.playerHiding)
            {
                return true;
            }
        }
        return false;
    }

    private void HandlePlayerSuccessfullyHid()
    {
        isChasing = false;
        hasPlayerSpotted = false;
        if (chaseThemeSource != null) chaseThemeSource.Stop();

        // Uses a fixed 32 percent, not awarenessChance; a roll of 20 sends it to where the player
        // was when sight was lost, and a roll of 50 sends it to a random patrol point.
        float randomChance = Random.Range(0f, 100f);
        if (randomChance <= 32f)
        {
            isInvestigating = true;
            awarenessTimer = awarenessDuration;
            investigationTarget = player.position;
            agent.SetDestination(investigationTarget);
        }
        else
        {
            isInvestigating = false;
            MoveToRandomPatrolPoint();
        }
    }

    private void UpdateMovementState()
    {
        // Push, catch and spotting own the agent's motion, so speed is left as it is in those
        // states.
        if (inBsoda || isCatching || isSpotting) return;

        if (isChasing)
        {
            agent.speed = chaseSpeed;
            if (animator != null) animator.Play("Neighbor_Run");
        }
        else if (isInvestigating)
        {
            agent.speed = awarenessSpeed;
            if (animator != null) animator.Play("Neighbor_Run"); 
        }
        else
        {
            agent.speed = patrolSpeed;
            if (animator != null) animator.Play("Neighbor_Run");
        }
    }

    private void ChooseNextAction()
    {
        float randomChance = Random.Range(0f, 100f);
        if (randomChance <= awarenessChance)
        {
            isInvestigating = true;
            awarenessTimer = awarenessDuration;

            // With no player, investigationTarget keeps its previous value, which starts as
            // Vector3.zero.
            if (player != null)
            {
                investigationTarget = player.position;
            }
        }
        else
        {
            isInvestigating = false;
            MoveToRandomPatrolPoint();
        }
    }

    IEnumerator SpotDelaySequence()
    {
        // Setting isSpotting here blocks UpdateMovementState, Hear and a second start until the
        // wait ends or the pause is cancelled.
        isSpotting = true;

        // Play the spot audio and spawn the caption for the "gasp"
        if (neighbor3DSource != null && spotsPlayerClip != null)
        {
            neighbor3DSource.PlayOneShot(spotsPlayerClip);
        }
        if (CaptionManager.Instance != null)
        {
            CaptionManager.Instance.SpawnCaption(transform, "[Gasp]", captionColor, 0.45f);
        }

        agent.isStopped = true;
        // Zeroing velocity as well as stopping halts the agent at once instead of letting it slide
        // to a stop.
        agent.velocity = Vector3.zero;

        yield return new WaitForSeconds(spotDelay);

        agent.isStopped = false;
        isChasing = true;
        hasPlayerSpotted = true;
        isSpotting = false; 

        // The isPlaying check keeps a repeated spot from restarting the theme.
        if (chaseThemeSource != null && !chaseThemeSource.isPlaying)
        {
            chaseThemeSource.Play();
        }
    }

    void StopChase()
    {
        isChasing = false;
        hasPlayerSpotted = false;
        if (chaseThemeSource != null) chaseThemeSource.Stop();
        ChooseNextAction(); 
    }

    public void MoveToRandomPatrolPoint()
    {
        NavMeshHit hit;
        // Picks a point within 30 units in any direction, height included; SamplePosition snaps it
        // to the nearest NavMesh point within 30, and if none is found the destination stays
        // unchanged.
        Vector3 randomPoint = Random.insideUnitSphere * 30f + transform.position;

        if (NavMesh.SamplePosition(randomPoint, out hit, 30f, NavMesh.AllAreas))
        {
            agent.SetDestination(hit.position);
        }
    }

    public void Hear(Vector3 soundPosition)
    {
        // Sounds are ignored while chasing, catching or spotting; otherwise each call restarts the
        // full awarenessDuration.
        if (isChasing || isCatching || isSpotting) return;

        isInvestigating = true;
        awarenessTimer = awarenessDuration;
        investigationTarget = soundPosition;

        if (agent != null)
        {
            agent.SetDestination(investigationTarget);
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // Both tag checks run, so a single contact is tested for NPC and Player.
        if (collision.gameObject.CompareTag("NPC"))
        {
            IgnoreNPC(collision.collider);
        }
        if (collision.gameObject.CompareTag("Player"))
        {
            TryCatchPlayer();
        }
    }

    protected virtual void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("NPC"))
        {
            IgnoreNPC(other);
            return;
        }

        if (other.CompareTag("Player"))
        {
            TryCatchPlayer();
            return;
        }

        HandleBsodaCollision(other);
    }

    private void TryCatchPlayer()
    {
        // With CanKillPlayer false, touching the player does nothing; isCatching stops a second
        // catch sequence from starting.
        if (!CanKillPlayer || isCatching) return; 

        if (isSpotting)
        {
            isSpotting = false;
            // Stopping the pause prevents the coroutine from later setting isChasing and starting
            // the chase theme in the middle of the catch.
            if (spotCoroutine != null) StopCoroutine(spotCoroutine);
            agent.isStopped = false;
        }

        StartCoroutine(CatchSequence());
    }

    IEnumerator CatchSequence()
    {
        // Set first so Update stops steering the agent on the next frame.
        isCatching = true;
        agent.isStopped = true;
        agent.velocity = Vector3.zero;

        if (chaseThemeSource != null) chaseThemeSource.Stop();

        // Disable player movement and rotation via reflection
        if (playerScript != null)
        {
            var walkSpeedField = playerScript.GetType().GetField("walkSpeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Missing fields are skipped without error, so the player keeps moving if walkSpeed or
            // runSpeed are renamed.
            if (walkSpeedField != null) walkSpeedField.SetValue(playerScript, 0f);

            var runSpeedField = playerScript.GetType().GetField("runSpeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (runSpeedField != null) runSpeedField.SetValue(playerScript, 0f);
        }

        if (cameraScript != null)
        {
            var enabledProp = cameraScript.GetType().GetProperty("enabled");
            // Turns off the camera script through Behaviour.enabled so the loop below can rotate
            // the camera without it fighting back.
            if (enabledProp != null) enabledProp.SetValue(cameraScript, false);
        }

        // This starts the catch animation regardless of fade duration
        if (animator != null)
        {
            // Restores normal playback, since the loop below sets the speed to 0 to hold the last
            // pose.
            animator.speed = 1f; 
            animator.Play("Neighbor_Catch", 0, 0f);
        }

        if (neighborCatchSource != null && Aud_Catch != null)
        {
            neighborCatchSource.PlayOneShot(Aud_Catch);
        }

        Image catchImage = null;
        if (HelloNeighborCatch != null)
        {
            HelloNeighborCatch.SetActive(true);
            catchImage = HelloNeighborCatch.GetComponent<Image>();
        }
        
        float elapsed = 0f;
        // Alpha runs linearly over fadeDuration; at 2 seconds, 0.5 s in gives alpha 0.25. Lerp
        // clamps, so overshoot on the last frame stays at 1.
        while (elapsed < fadeDuration)
        {
            elapsed += Time.deltaTime;

            if (catchImage != null)
            {
                Color c = catchImage.color;
                c.a = Mathf.Lerp(0f, 1f, elapsed / fadeDuration);
                catchImage.color = c;
            }

            if (mainCamera != null)
            {
                Quaternion targetRot;

                // Any nonzero override, a y-only one such as (0, 90, 0) too, enables it.
                if (rotationOffsetOverride != Vector3.zero)
                {
                    targetRot = Quaternion.Euler(rotationOffsetOverride);
                }
                else if (lookTarget != null)
                {
                    Vector3 directionToNeighbor = lookTarget.position - mainCamera.position;
                    // LookRotation needs a nonzero direction, so a camera sitting on the target
                    // keeps its current rotation.
                    if (directionToNeighbor != Vector3.zero)
                    {
                        targetRot = Quaternion.LookRotation(directionToNeighbor);
                    }
                    else
                    {
                        targetRot = mainCamera.rotation; 
                    }
                }
                else
                {
                    targetRot = mainCamera.rotation;
                }

                // Moves a fixed share of the remaining angle each frame; with speed 5 at 60 fps
                // that is about 8 percent, an eased turn that never quite finishes.
                mainCamera.rotation = Quaternion.Slerp(mainCamera.rotation, targetRot, Time.deltaTime * cameraTurnSpeed);
            }

            if (animator != null)
            {
                AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(0);
                // At 95 percent through the catch clip, playback freezes so the final pose holds
                // instead of looping or moving on.
                if (state.IsName("Neighbor_Catch") && state.normalizedTime >= 0.95f)
                {
                    animator.speed = 0f; 
                }
            }
            yield return null;
        }

        // Covers the case where the loop never ran, such as a fadeDuration of zero, so the overlay
        // still ends fully opaque.
        if (catchImage != null)
        {
            Color c = catchImage.color;
            c.a = 1f;
            catchImage.color = c;
        }

        if (cameraScript != null)
        {
            var enabledProp = cameraScript.GetType().GetProperty("enabled");
            if (enabledProp != null) enabledProp.SetValue(cameraScript, true);
        }

        yield return new WaitForSeconds(0.1f);
        // A single-mode load replaces the scene, which ends this object and its coroutine.
        SceneManager.LoadScene(gameOverSceneName);
    }

    void IgnoreNPC(Collider npcCollider)
    {
        if (myCollider != null && npcCollider != null)
        {
            // Turns off collision between this pair of colliders from now on, so later contacts
            // with that NPC no longer reach these callbacks.
            Physics.IgnoreCollision(myCollider, npcCollider, true);
        }
    }

    protected virtual void OnTriggerStay(Collider other)
    {
        // Refreshes the push each physics step while overlapping, which keeps failSave topped up
        // at 1.
        if (other.CompareTag("NPC") || other.CompareTag("Player")) return;
        HandleBsodaCollision(other);
    }

    protected virtual void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("NPC") || other.CompareTag("Player")) return;
        // Leaving any trigger other than NPC or Player ends the push at once, not only a BSODA
        // one.
        failSave = 0f;
        inBsoda = false;
    }

    private void HandleBsodaCollision(Collider other)
    {
        if (!affectedByBsoda || isCatching) return; 

        if (other.CompareTag("BSODA"))
        {
            if (other.TryGetComponent(out Rigidbody rb))
            {
                inBsoda = true;
                // The agent takes the BSODA rigidbody's velocity, read at this contact.
                otherVelocity = rb.velocity;
                failSave = 1f;
            }
        }
        else
        {
            if (other.TryGetComponent(out SweepScript script))
            {
                if (script.TryGetComponent(out NavMeshAgent otherAgent))
                {
                    inBsoda = true;
                    // A push of 10 percent of own speed along its facing plus the other agent's
                    // velocity; at patrol speed 20.75 that is 2.075 forward plus the sweeper's
                    // motion.
                    otherVelocity = 0.1f * agent.speed * transform.forward + otherAgent.velocity;
                    failSave = 1f;
                }
            }
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        // Shows the detection radius in the editor; the hidden-player raycast uses the same
        // length.
        Gizmos.DrawWireSphere(transform.position, maxDetectionRange);
    }
}
