/*
 * Activates neighbor3D the first time the assigned player enters this trigger. hasTriggered makes
 * it ignore every later entry.
 */
using UnityEngine;

public class ChaseSequence : MonoBehaviour
{
    public GameObject player;
    public GameObject neighbor3D;

    private bool hasTriggered = false;

    private void OnTriggerEnter(Collider other)
    {
        if (!hasTriggered && other.gameObject == player)
        {
            hasTriggered = true;

            if (neighbor3D != null)
                neighbor3D.SetActive(true);
        }
    }
}
