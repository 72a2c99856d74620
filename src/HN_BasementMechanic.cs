/*
 * Loads targetSceneName when the player is inside this trigger, both lock and plank are enabled
 * and unlocked, and the counter reads exactly "7/7". Each entry starts a delayed check. Exit
 * clears isPlayerInside, so a player who leaves before activationDelay elapses does not trigger
 * the load.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class HN_BasementMechanic : MonoBehaviour
{
    [Header("Player & Trigger Settings")]
    public bool isPlayerInside = false;
    public bool sequenceTriggered = false;
    public float activationDelay = 0.5f;

    [Header("References")]
    public HN_LockMechanic lockScript;
    public HN_PlankMechanic plankScript;
    public TextMeshProUGUI oldCounter;
    public Collider basementRequirementTrigger;
    public GameObject playerGameObject;

    [Header("Teleportation Settings")]
    public string targetSceneName = "ResultsScreen";

    private void Start()
    {
        // Falls back to this object's own collider when none is assigned in the inspector.
        if (basementRequirementTrigger == null)
        {
            basementRequirementTrigger = GetComponent<Collider>();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Match the specific game object reference directly
        if (other.gameObject == playerGameObject)
        {
            isPlayerInside = true;

            // Start background observation routine
            StartCoroutine(CheckRequirementsRoutine());
        }
    }

    private void OnTriggerExit(Collider other)
    {
        // Match the specific game object reference directly
        if (other.gameObject == playerGameObject)
        {
            isPlayerInside = false;
        }
    }

    private IEnumerator CheckRequirementsRoutine()
    {
        // The check runs once per entry, after the delay. Staying inside longer does not check
        // again, so requirements completed later need the player to exit and re-enter.
        yield return new WaitForSeconds(activationDelay);

        // Execute only if sequence is armed
        if (isPlayerInside &&
            !sequenceTriggered &&
            lockScript != null && lockScript.enabled && lockScript.isUnlocked &&
            plankScript != null && plankScript.enabled && plankScript.isUnlocked &&
            oldCounter != null && oldCounter.text == "7/7")
        {
            sequenceTriggered = true;
            TeleportToResults();
        }
    }

    private void TeleportToResults()
    {
        SceneManager.LoadScene(targetSceneName);
    }
}
