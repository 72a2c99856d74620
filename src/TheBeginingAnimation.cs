/*
 * Plays an opening sequence once, when the assigned player enters this trigger. The neighborCar
 * animator is enabled right away. After delaySeconds, the window object plays its own AudioSource,
 * swaps to newWindowMaterial and shows a "[CRASH]" caption.
 */
using System.Collections;
using UnityEngine;

public class TheBeginingAnimation : MonoBehaviour
{
    public GameObject player;
    public Animator neighborCar;
    public GameObject windowThatBreaks;
    public Material newWindowMaterial;

    // --- Captions ---
    public float delaySeconds = 2.5f;
    [SerializeField] public Color captionColor = new Color(1f, 0.64f, 0f);

    private bool hasTriggered = false;

    private void OnTriggerEnter(Collider other)
    {
        if (!hasTriggered && other.gameObject == player)
        {
            hasTriggered = true;

            if (neighborCar != null)
                neighborCar.enabled = true;

            StartCoroutine(PlayWindowSequence());
        }
    }

    private IEnumerator PlayWindowSequence()
    {
        // With the default 2.5, the window effects fire 2.5 seconds after the player enters.
        yield return new WaitForSeconds(delaySeconds);

        if (windowThatBreaks != null)
        {
            // Audio and material are each optional on the window. The caption still appears when
            // either is missing.
            AudioSource windowAudio = windowThatBreaks.GetComponent<AudioSource>();
            if (windowAudio != null)
                windowAudio.Play();

            MeshRenderer renderer = windowThatBreaks.GetComponent<MeshRenderer>();
            if (renderer != null && newWindowMaterial != null)
                renderer.material = newWindowMaterial;

            // --- Caption ---
            if (CaptionManager.Instance != null)
                CaptionManager.Instance.SpawnCaption(windowThatBreaks.transform, "[CRASH]", captionColor, 1.65f);
        }
    }
}
