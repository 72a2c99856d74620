/*
 * Removes a board blocker once, when the player presses the interaction key within
 * interactionDistance while the assigned key object's HN_PickupScript reports that it is held.
 * After unlocking, isUnlocked stops every later check. The sound plays and the caption spawns only
 * when an UnlockSound is assigned.
 */
using UnityEngine;

public class HN_PlankMechanic : MonoBehaviour
{
    public GameObject keyObject; 
    public GameObject boardBlocker; 
    public AudioSource UnlockSound; 
    public Color captionColor = new Color(1f, 0.64f, 0f, 1f); 
    public Transform playerTransform; 
    public KeyCode interactionKey = KeyCode.E; 
    public float interactionDistance = 3f;
    public bool isUnlocked = false;

    void Start()
    {
        // Safety auto-assignment in case it got unassigned in the inspector
        if (playerTransform == null)
        {
            GameObject playerObj = GameObject.FindWithTag("Player");
            if (playerObj != null) 
            {
                playerTransform = playerObj.transform;
            }
        }
    }

    void Update()
    {
        if (isUnlocked) return; 

        if (Input.GetKeyDown(interactionKey))
        {
            if (playerTransform != null)
            {
                // Distance is measured from this object to the player, not to the key.
                float distance = Vector3.Distance(transform.position, playerTransform.position);

                if (distance <= interactionDistance)
                {
                    CheckAndUnlock();
                }
            }
        }
    }

    void CheckAndUnlock()
    {
        if (keyObject != null)
        {
            HN_PickupScript keyScript = keyObject.GetComponent<HN_PickupScript>();
            // Only this specific keyObject counts; any other held item does not unlock.
            if (keyScript != null && keyScript.isItemHold == true)
            {
                UnlockTheLock();
            }
        }
    }

    void UnlockTheLock()
    {
        isUnlocked = true;
        Debug.Log("Unlocked!");

        if (UnlockSound != null)
        {
            UnlockSound.Play();

            if (CaptionManager.Instance != null)
            {
                CaptionManager.Instance.SpawnCaption(transform, "[THUNK]", captionColor, 0.55f);
            }
        }

        if (boardBlocker != null)
        {
            Destroy(boardBlocker);
        }
        else
        {
            Debug.LogWarning("No boardBlocker assigned in the Inspector!");
        }
    }
}
