using UnityEngine;
using UnityEngine.AI;

public static class Landevio
{
    public static T GetComponentByTag<T>(string tag) where T : Component
    {
        return Sych.GetComponentByTag<T>(tag);
    }

    /// <summary>
    /// Lowers value by deltaTime × speed, not below 0, and returns the new value.
    /// </summary>
    public static float CountdownWithDeltaTime(ref float value, float speed)
    {
        value = Mathf.Max(0f, value - Time.deltaTime * speed);
        return value;
    }

    public static bool RaycastFromPosition(Vector3 origin, Vector3 direction, out RaycastHit hit, QueryTriggerInteraction queryTriggerInteraction)
    {
        return Physics.Raycast(origin, direction, out hit, Mathf.Infinity, Physics.DefaultRaycastLayers, queryTriggerInteraction);
    }

    /// <summary>
    /// True for an active, enabled agent that stands on the NavMesh.
    /// </summary>
    public static bool IsReadyToMove(NavMeshAgent agent)
    {
        return agent != null && agent.isActiveAndEnabled && agent.isOnNavMesh;
    }
}
