/*
 * Runs a one-time button sequence. While nullGameObject is active and the player is within
 * activationDistance, a left click swaps the button material and plays sounds with captions. It
 * also re-enables the tile lights, activates basementActivater and destroys nullGameObject.
 * Finally it turns the counter into a red message that jitters every frame and hides the item
 * slots and stamina. hasTriggered keeps Update from firing the sequence twice.
 */
using UnityEngine;
using TMPro; // Required for TextMeshPro
using System.Collections;

public class ButtonActivation : MonoBehaviour
{
    public GameObject player;
    public float shakeMagnitude = 5f;
    public float activationDistance = 2f;

    // References
    public TextMeshProUGUI oldCounterText;
    public GameObject nullGameObject;
    public TileLightingCustomizer[] tileLightingScripts;
    public GameObject basementActivater;
    public MeshRenderer buttonRenderer;
    public Material switchOnMaterial;
    public GameObject itemSlots;
    public GameObject stamina;

    // --- Audio ---
    public AudioSource buttonClickSound;
    public AudioSource buzzSound;

    /// <summary>
    /// This is set at the start of TriggerButtonEvent, so the sequence runs once. After
    /// nullGameObject is destroyed, the null check in Update also fails.
    /// </summary>
    private bool hasTriggered = false;
    private Vector3 originalTextPosition;

    void Update()
    {
        if (hasTriggered)
            return;

        // All three references are required. nullGameObject also acts as the arming condition,
        // because the click is only read while it is active.
        if (player != null && oldCounterText != null && nullGameObject != null)
        {
            if (nullGameObject.activeSelf)
            {
                // With activationDistance 2, a player exactly 2.0 units away can press, but one
                // 2.01 away cannot.
                float distance = Vector3.Distance(transform.position, player.transform.position);

                if (distance <= activationDistance && Input.GetMouseButtonDown(0))
                {
                    TriggerButtonEvent();
                }
            }
        }
    }

    void TriggerButtonEvent()
    {
        hasTriggered = true;

        // 1. Swap Texture
        if (buttonRenderer != null && switchOnMaterial != null)
            buttonRenderer.material = switchOnMaterial;

        // 2. Button Click Sound
        if (buttonClickSound != null)
            buttonClickSound.Play();

        // --- Caption 1: [Button Pressed] at the Button ---
        CaptionManager.Instance.SpawnCaption(transform, "[Button Pressed]", Color.white, 0.45f);

        // --- Caption 2: [Buzz Lights on] at the buzz sound's source ---
        if (buzzSound != null)
        {
            buzzSound.Play();
            CaptionManager.Instance.SpawnCaption(
                buzzSound.transform, "[Buzz Lights on]", Color.white, 1.23f);
        }
        else
        {
            // Fallback: no buzz clip assigned — anchor to the Button instead
            CaptionManager.Instance.SpawnCaption(
                transform, "[Buzz Lights on]", Color.white, 1.23f);
        }

        // 6. Enable the lights script
        if (tileLightingScripts != null)
        {
            // Clearing disableLight on each assigned TileLightingCustomizer lets those lights run.
            // Null entries in the array are skipped.
            foreach (TileLightingCustomizer script in tileLightingScripts)
            {
                if (script != null)
                    script.disableLight = false;
            }
        }

        // 7. Activate basement activater
        if (basementActivater != null)
            basementActivater.SetActive(true);

        // 8. Destroy the nullGameObject
        Destroy(nullGameObject);

        // 3. Swap UI Text
        oldCounterText.text = "Leave the basement now";
        oldCounterText.color = Color.red;

        // 9. Start the endless shaking for the text object
        originalTextPosition = oldCounterText.transform.localPosition;
        // The rest position is captured before the coroutine starts because each shake frame
        // offsets from it, not from the current position, so the text never drifts away.
        StartCoroutine(ShakeTextForever());

        // --- Turn off Item Slots and Stamina Visuals ---
        if (itemSlots != null)
        {
            itemSlots.SetActive(false);
        }

        if (stamina != null)
        {
            stamina.SetActive(false);
        }
    }

    IEnumerator ShakeTextForever()
    {
        while (true)
        {
            // Each frame picks a fresh offset on x and y. With magnitude 5, the text lands
            // anywhere within ±5 local units of its rest point, and z is untouched.
            float offsetX = Random.Range(-1f, 1f) * shakeMagnitude;
            float offsetY = Random.Range(-1f, 1f) * shakeMagnitude;

            oldCounterText.transform.localPosition = new Vector3(
                originalTextPosition.x + offsetX,
                originalTextPosition.y + offsetY,
                originalTextPosition.z
            );

            // Yielding null resumes on the next frame. The loop has no exit, so shaking lasts as
            // long as this object stays active.
            yield return null;
        }
    }
}
