/*
 * Picks a random destination for a NavMeshAgent from one of four Transform arrays assigned in the
 * inspector, chosen by LocationType, and sends the agent there. Each call first plays ambience
 * audio, if an AmbienceScript was found at Awake. The chosen position is returned to the caller as
 * well as being set on the agent.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class AILocationSelectorScript : MonoBehaviour
{
    [SerializeField] private Transform[] defaultLocations;
    [SerializeField] private Transform[] hallLocations;
    [SerializeField] private Transform[] roomLocations;
    [SerializeField] private Transform[] presentLocations;
    
    private AmbienceScript ambience;

    private void Awake()
    {
        // Looks up the first AmbienceScript in the scene. If none exists, the field stays null and
        // the null-conditional call in SetNewTargetForAgent skips the audio.
        if (ambience == null)
            ambience = FindObjectOfType<AmbienceScript>();
    }

    public Vector3 SetNewTargetForAgent(NavMeshAgent agent, LocationType locationType)
    {
        ambience?.PlayAudio();
        Transform[] targetLocations = GetLocationsByType(locationType);

        if (targetLocations == null || targetLocations.Length == 0)
        {
            Debug.LogWarning($"[AILocationSelector] No locations assigned for {locationType}!");
            // With nothing to pick from, the agent's destination is left unchanged. The method
            // returns the agent's current position, or the origin when no agent was passed.
            return agent != null ? agent.transform.position : Vector3.zero;
        }

        // The int overload of Random.Range excludes its upper bound, so with 4 entries the index
        // is 0 to 3.
        int randomIndex = UnityEngine.Random.Range(0, targetLocations.Length);
        Vector3 targetPosition = targetLocations[randomIndex].position;

        if (agent != null)
        {
            agent.SetDestination(targetPosition);
        }

        return targetPosition;
    }

    private Transform[] GetLocationsByType(LocationType locationType)
    {
        // Any value other than Hall, Room or Present falls through to defaultLocations.
        return locationType switch
        {
            LocationType.Hall => hallLocations,
            LocationType.Room => roomLocations,
            LocationType.Present => presentLocations,
            _ => defaultLocations
        };
    }
}
