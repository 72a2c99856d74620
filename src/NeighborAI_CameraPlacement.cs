/*
 * Places a camera prefab under the target at random delays between minSeconds and maxSeconds,
 * repeating for the object's lifetime. A failed attempt still reschedules, so assigning references
 * later lets placement resume.
 */
using UnityEngine;

public class NeighborAI_CameraPlacement : MonoBehaviour
{
    [Header("Placement Timing")]
    public float minSeconds;
    public float maxSeconds = 100f;

    [Header("Object Data")]
    public GameObject cameraNeighborPrefab;
    public Transform cameraPlacedNeighborParent;
    public Transform neighbor3DTarget;

    void Start()
    {
        PlanNextPlacement();
    }

    void PlanNextPlacement()
    {
        float randomWaitTime = Random.Range(minSeconds, maxSeconds);
        // The string must match CheckAndSpawnCamera exactly or no placement ever runs.
        Invoke("CheckAndSpawnCamera", randomWaitTime);
    }

    void CheckAndSpawnCamera()
    {
        if (cameraNeighborPrefab != null && neighbor3DTarget != null)
        {
            // Only x and z follow the target; y is taken from the prefab, so cameras appear at its
            // authored height.
            Vector3 neighborTargetAnchor = new Vector3(
                neighbor3DTarget.position.x,
                cameraNeighborPrefab.transform.position.y,
                neighbor3DTarget.position.z
            );

            GameObject spawnedCamera = Instantiate(cameraNeighborPrefab, neighborTargetAnchor, Quaternion.identity);

            if (cameraPlacedNeighborParent != null)
            {
                spawnedCamera.transform.SetParent(cameraPlacedNeighborParent);
            }
        }

        PlanNextPlacement();
    }
}
