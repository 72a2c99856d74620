/*
 * Plays a voice clip on start and, alongside it, spawns a timed series of captions one after
 * another. The audio and the caption coroutine start independently, so if either is missing the
 * code only logs an error and the other still runs; caption timing is not tied to the clip's
 * length.
 */
using UnityEngine;
using System.Collections;

public class NullBasementVoiceline : MonoBehaviour
{
    public AudioSource nullAudioSource;
    public Color captionColor = Color.white;
    [System.Serializable]
    public struct CaptionLine
    {
        public string text;
        public float duration;
    }

    /// <summary>
    /// Shown in array order; each entry's duration is both how long its caption is requested to
    /// last and how long to wait before the next one.
    /// </summary>
    public CaptionLine[] dialogueSequence;

    void Start() 
    {
        PlayVoiceline();
    }

    public void PlayVoiceline()
    {
        // 1. Play the Audio
        if (nullAudioSource != null)
        {
            nullAudioSource.Play();
        }
        else
        {
            Debug.LogError("NullBasementVoiceline: AudioSource is not assigned in the Inspector!");
        }

        // 2. Start the Caption Sequence
        if (CaptionManager.Instance != null)
        {
            StartCoroutine(PlayCaptionsSequentially());
        }
        else
        {
            Debug.LogError("NullBasementVoiceline: CaptionManager instance not found!");
        }
    }

    IEnumerator PlayCaptionsSequentially() 
    {
     if (dialogueSequence == null || dialogueSequence.Length == 0)
     {
        Debug.LogWarning($"NullBasementVoiceline on {gameObject.name}: Dialogue Sequence array is empty!");
        yield break; 
     }

    for (int i = 0; i < dialogueSequence.Length; i++)
    {
        CaptionLine currentLine = dialogueSequence[i];

        CaptionManager.Instance.SpawnCaption(
            transform,              // The NPC transform
            currentLine.text,       // The dynamic text string
            captionColor,           // The caption color
            currentLine.duration    // The dynamic time duration
        );

        yield return new WaitForSeconds(currentLine.duration);
    }
}
}
