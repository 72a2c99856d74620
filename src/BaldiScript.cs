using UnityEngine;

/// <summary>
/// Baldi: wanders like any NPC, goes after sounds (a louder one wins while he is on his way) and
/// gets faster as he gets angrier.
/// </summary>
public class BaldiScript : NPC
{
    /// <summary>
    /// Agent speed gained per unit of anger.
    /// </summary>
    [SerializeField]
    private float speedPerAnger = 1f;

    private float anger;

    private float currentPriority;

    public void Hear(Vector3 soundPosition, float priority)
    {
        // A quieter sound than the one he is heading to is ignored; an equal one redirects him.
        if (priority >= currentPriority)
        {
            agent.SetDestination(soundPosition);
            currentPriority = priority;
        }
    }

    public void GetAngry(float value)
    {
        anger += value;
        agent.speed += value * speedPerAnger;
    }

    protected override void Wander(LocationType defaultWanderLocation)
    {
        // Once he arrives, the sound he was after no longer outranks new ones.
        if (HasReachedDestination())
        {
            currentPriority = 0f;
        }

        base.Wander(defaultWanderLocation);
    }
}
