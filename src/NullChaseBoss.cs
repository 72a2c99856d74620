/*
 * Moves this object toward the player along the NavMesh while fixing its height at the starting Y.
 * The agent only computes positions; Update copies agent.nextPosition with Y replaced into the
 * transform, then writes that back to the agent, so the agent's simulated position follows the
 * clamped one.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(NavMeshAgent))]
public class NullChaseBoss : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 5f;
    [SerializeField] private GameObject playerTarget;
    private NavMeshAgent agent;
    private float lockedYPosition; 

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        lockedYPosition = transform.position.y; // Store initial height
        if (agent != null)
        {
            agent.speed = moveSpeed;
            agent.updatePosition = false; // Prevent double-movement
            agent.updateRotation = true;
        }

        if (playerTarget == null) playerTarget = GameObject.FindWithTag("Player");
    }

    void Update()
    {
        if (playerTarget != null && agent != null)
        {
            // Path to the absolute player position
            agent.SetDestination(playerTarget.transform.position);

            // Calculate new position while strictly enforcing 2D axes
            Vector3 desiredPos = agent.nextPosition;
            desiredPos.y = lockedYPosition;
            
            transform.position = desiredPos;
            agent.nextPosition = transform.position; // Sync agent's internal tracking
        }
    }

    /// <summary>
    /// The new speed reaches the agent at once if Start has already run; otherwise Start applies
    /// it.
    /// </summary>
    public void SetSpeed(float newSpeed)
    {
        moveSpeed = newSpeed;
        if (agent != null) agent.speed = moveSpeed;
    }
}
