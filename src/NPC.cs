/*
 * Base behaviour for NavMeshAgent characters. They wander to locations picked by
 * AILocationSelectorScript, may chase the player when a ray reaches it, and can be pushed by
 * BSODA-tagged rigidbodies or SweepScript agents. Each Unity message runs the base logic, then
 * calls an empty virtual hook that subclasses override. FixedUpdate checks for the player first
 * and moves only while isInteracting is false; coolDown is set to 1 after each new destination.
 * While pushed, Update overwrites the agent's velocity each frame until the failSave countdown
 * call returns 0 or any trigger exits.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class NPC : MonoBehaviour
{
    public LocationType defaultWanderLocation;
    /// <summary>
    /// Gates CheckForPlayer in FixedUpdate.
    /// </summary>
    public bool canTargetPlayer = false;

    /// <summary>
    /// Set by CheckForPlayer; while true, FixedUpdate skips HandleMovement.
    /// </summary>
    public bool isInteracting;

    [SerializeField]
    private Color pathColor = Color.black;

    protected bool inBsoda = false;

    public bool affectedByBsoda = true;

    protected Transform player;
    protected NavMeshAgent agent;
    protected Vector3 otherVelocity;
    protected float coolDown = 0;
    /// <summary>
    /// Set to 1 on each push and reset to 0 on any trigger exit.
    /// </summary>
    protected float failSave = 0;

    protected AILocationSelectorScript wanderer;

    protected virtual void Awake()
    {
        agent = GetComponent<NavMeshAgent>();
        wanderer = FindObjectOfType<AILocationSelectorScript>();

        // Resolved once here; CheckForPlayer, TargetPlayer and Opposition read player without null
        // checks.
        player = Landevio.GetComponentByTag<PlayerScript>("Player").transform;

        // The hook runs after agent, wanderer and player are assigned, so overrides can use them.
        OnAwake();
    }

    protected virtual void Start()
    {
        OnStart();
    }

    protected virtual void Update()
    {
        if (inBsoda)
        {
            // Overwrites the agent's steering each frame with the stored push velocity.
            agent.velocity = otherVelocity;
        }
        if (Landevio.CountdownWithDeltaTime(ref failSave, 1) == 0) inBsoda = false;

        OnUpdate();
    }

    protected virtual void FixedUpdate()
    {
        if (canTargetPlayer)
        {
            CheckForPlayer();
        }

        if (!isInteracting)
        {
            HandleMovement();
        }

        OnFixedUpdate();
    }

    protected virtual void CheckForPlayer()
    {
        Vector3 direction = player.position - transform.position;

        if (Landevio.RaycastFromPosition(transform.position, direction, out RaycastHit hit, QueryTriggerInteraction.Ignore))
        {
            // When the ray hits something, isInteracting becomes whether that hit's transform is
            // tagged Player, so any object in between clears it.
            isInteracting = hit.transform.CompareTag("Player");

            if (isInteracting && canTargetPlayer)
            {
                TargetPlayer();
            }
        }
    }

    protected virtual void HandleMovement()
    {
        if (!Landevio.IsReadyToMove(agent) || Landevio.CountdownWithDeltaTime(ref coolDown, 1) > 0)
            return;

        // From the base FixedUpdate this is reached only while isInteracting is false, so the
        // condition holds and the NPC wanders.
        if ((canTargetPlayer && isInteracting) == false)
        {
            Wander(defaultWanderLocation);
        }
    }

    protected virtual void Wander(LocationType defaultWanderLocation)
    {
        // A new destination is picked only after arrival. Without a wanderer the NPC stays put,
        // but the cooldown still resets.
        if (HasReachedDestination())
        {
            wanderer?.SetNewTargetForAgent(agent, defaultWanderLocation);
            ResetCooldown();
        }
    }

    protected virtual bool HasReachedDestination()
    {
        // While a path is still being computed, remainingDistance may not reflect the new
        // destination, so arrival is reported as false.
        if (agent.pathPending)
            return false;

        return agent.remainingDistance <= agent.stoppingDistance;
    }

    protected virtual void TargetPlayer()
    {
        agent.SetDestination(player.position);
        ResetCooldown();
    }

    protected virtual void OnTriggerEnter(Collider other) {
        HandleBsodaCollision(other);

        SetTriggerEnter(other);
    }
    protected virtual void OnTriggerExit(Collider other)
    {
        // Any trigger exit, not only a BSODA one, ends the push.
        failSave = 0;
        inBsoda = false;

        SetTriggerExit(other);
    }
    protected virtual void OnTriggerStay(Collider other)
    {
        HandleBsodaCollision(other);

        SetTriggerStay(other);
    }

    private void HandleBsodaCollision(Collider other)
    {
        if (affectedByBsoda)
        {
            if (other.CompareTag("BSODA"))
            {
                if (other.TryGetComponent(out Rigidbody rb))
                {
                    // Only BSODA objects carrying a Rigidbody push the NPC, which takes on that
                    // rigidbody's velocity.
                    inBsoda = true;
                    otherVelocity = rb.velocity;
                    failSave = 1;
                }
            } 
            else if (other.TryGetComponent(out SweepScript swp) && swp.TryGetComponent(out NavMeshAgent navMeshAgent))
            {
                inBsoda = true;
                // With agent speed 5 facing +Z and sweeper velocity (2, 0, 0), the push velocity
                // is (2, 0, 0.5).
                otherVelocity = (0.1f * agent.speed * transform.forward) + navMeshAgent.velocity;
                failSave = 1;
            }
        }
    }

    public virtual void OnAwake()
    {

    }

    public virtual void OnStart()
    {

    }

    public virtual void OnUpdate()
    {

    }

    public virtual void OnFixedUpdate()
    {

    }

    protected virtual void SetTriggerEnter(Collider other)
    {

    }

    protected virtual void SetTriggerStay(Collider other)
    {

    }

    protected virtual void SetTriggerExit(Collider other)
    {

    }

    protected void ResetCooldown()
    {
        coolDown = 1;
    }

    protected void Opposition()
    {
        // Aims 500 units directly away from the player and takes the nearest NavMesh point within
        // 5 units of that spot. If none is found, the destination is left unchanged.
        if (NavMesh.SamplePosition(transform.position - 500 * (player.position - transform.position).normalized, out NavMeshHit hit, 5f, NavMesh.AllAreas))
        {
            if (agent != null && agent.isOnNavMesh) agent.SetDestination(hit.position);
        }
    }
}
