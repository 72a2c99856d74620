/*
 * Drops a beartrap prefab at the target's spot at random intervals, indefinitely. Each attempt
 * schedules the next through Invoke, so the loop continues even when the prefab or target is
 * unassigned.
 */
using UnityEngine;

public class NeighborAI_BeartrapPlacement : MonoBehaviour
{
    [Header("Placement Timing")]
    public float minSeconds;
    public float maxSeconds = 100f;

    [Header("Object Data")]
    public GameObject beartrapNeighborPrefab;
    public Transform beartrapPlacedNeighborParent;
    public Transform neighbor3DTarget;

    void Start()
    {
        PlanNextPlacement();
    }

    void PlanNextPlacement()
    {
        float randomWaitTime = Random.Range(minSeconds, maxSeconds);
        // Invoke finds the method by name, so renaming CheckAndSpawnTrap silently stops the loop.
        Invoke("CheckAndSpawnTrap", randomWaitTime);
    }

    void CheckAndSpawnTrap()
    {
        if (beartrapNeighborPrefab != null && neighbor3DTarget != null)
        {
            // Height comes from the prefab's own position, so traps keep their authored height
            // while following the target horizontally.
            Vector3 neighborTargetAnchor = new Vector3(
                neighbor3DTarget.position.x,
                beartrapNeighborPrefab.transform.position.y,
                neighbor3DTarget.position.z
            );

            GameObject spawnedTrap = Instantiate(beartrapNeighborPrefab, neighborTargetAnchor, Quaternion.identity);

            if (beartrapPlacedNeighborParent != null)
            {
                spawnedTrap.transform.SetParent(beartrapPlacedNeighborParent);
            }
        }

        PlanNextPlacement();
    }
}
