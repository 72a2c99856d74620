using UnityEngine;

public class HN_HideMechanic : MonoBehaviour
{
    // A public variable to assign your specific player object
    public GameObject playerTarget;

    /// <summary>
    /// Only logs entry and exit of the assigned object; it sets no state other code could read.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        // Check if the entering object matches your target exactly
        if (other.gameObject == playerTarget)
        {
            Debug.Log("Player entered the zone.");
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Check if the leaving object matches your target exactly
        if (other.gameObject == playerTarget)
        {
            Debug.Log("Player left the zone.");
        }
    }
}
