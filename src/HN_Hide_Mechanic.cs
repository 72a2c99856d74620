using UnityEngine;
using System.Reflection;

public class HN_Hide_Mechanic : MonoBehaviour
{
    public float detectionRadius = 5f;
    public GameObject playerTarget;
    public bool playerHiding = false;

    private bool isInside = false;
    private MonoBehaviour playerScript;
    private FieldInfo crouchingField;

    void Update()
    {
        if (playerTarget == null)
            return;

        // Cache the script and field once to keep performance clean
        if (playerScript == null)
        {
            // Looked up by type name. If no PlayerScript is found, the lookup repeats every frame
            // until one is.
            playerScript = playerTarget.GetComponent("PlayerScript") as MonoBehaviour;
            if (playerScript != null)
            {
                // Only non-public fields match, and the cast below requires the field to be a
                // bool.
                crouchingField = playerScript.GetType().GetField("isCrouching",
                    BindingFlags.NonPublic | BindingFlags.Instance);
            }
        }

        float distance = Vector3.Distance(transform.position, playerTarget.transform.position);

        // Check if player is within radius
        if (distance <= detectionRadius)
        {
            // If the field was not found, playerHiding keeps its last value while in range.
            isInside = true;

            // Instantly read and mirror the raw bool variable
            if (crouchingField != null && playerScript != null)
            {
                bool rawCrouchState = (bool)crouchingField.GetValue(playerScript);

                if (rawCrouchState == true)
                {
                    playerHiding = true;
                    Debug.Log("Player is hidden");
                }
                else
                {
                    playerHiding = false;
                    Debug.Log("Player is unhidden");
                }
            }
        }
        else if (distance > detectionRadius && isInside)
        {
            // Leaving the radius resets playerHiding once, not every frame.
            isInside = false;
            playerHiding = false; // Safely reset when walking away
            Debug.Log("Player left the zone.");
        }
    }

    // Visualizes the detection range sphere in the Unity Editor
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, detectionRadius);
    }
}
