/*
 * Opens the pause menu: it clears the global listener pause, pauses every other playing
 * AudioSource, shows the menu and its two animated figures, and plays a pause sound. Then each
 * figure plays its move-up clip before switching to its idle loop. The wait uses unscaled time, so
 * it still ends when timeScale is zero.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class PauseMenuAnimation_Controller : MonoBehaviour
{
    public GameObject pauseMenu;
    public Animator personPopUp;
    public Animator personPopUp_Neighbor;
    public AudioSource pauseSound;

    public float personMoveUpDuration = 1f;
    public float neighborMoveUpDuration = 1f;

    public void ShowPauseMenu()
    {
        // Clearing the listener pause keeps the pause sound audible; other audio is paused source
        // by source instead, and nothing here resumes them.
        AudioListener.pause = false; 
        
        MuteAllOtherGameAudio();
        
        if (pauseMenu != null) pauseMenu.SetActive(true);
        
        EnsureAnimatorsAreActive();
        
        if (pauseSound != null)
        {
            pauseSound.bypassEffects = true;
            pauseSound.bypassListenerEffects = true;
            pauseSound.ignoreListenerPause = true; 
            pauseSound.Play();
        }

        // Stopping first means a repeat call restarts the move-up, instead of an older wait
        // switching the figures to idle early.
        StopAllCoroutines();
        StartCoroutine(Play2DAnimations());
    }

    private void MuteAllOtherGameAudio()
    {
        AudioSource[] allAudioSources = (AudioSource[])FindObjectsOfType(typeof(AudioSource));
        foreach (AudioSource source in allAudioSources)
        {
            if (source != pauseSound && source.isPlaying)
            {
                source.Pause();
            }
        }
    }

    private void EnsureAnimatorsAreActive()
    {
        if (personPopUp != null && !personPopUp.gameObject.activeSelf)
        {
            personPopUp.gameObject.SetActive(true);
        }
        if (personPopUp_Neighbor != null && !personPopUp_Neighbor.gameObject.activeSelf)
        {
            personPopUp_Neighbor.gameObject.SetActive(true);
        }
    }

    IEnumerator Play2DAnimations()
    {
        if (personPopUp != null)
        {
            personPopUp.Play("StudentPauseMenu_MoveUp", 0, 0f);
        }
        
        if (personPopUp_Neighbor != null)
        {
            personPopUp_Neighbor.Play("NeighborPauseMenu_MoveUp", 0, 0f);
        }

        // Waits for the longer move-up; durations of 1 and 1.5 give 1.5 seconds before both
        // figures switch to idle.
        float waitTime = Mathf.Max(personMoveUpDuration, neighborMoveUpDuration);
        yield return new WaitForSecondsRealtime(waitTime);

        if (personPopUp != null)
        {
            personPopUp.Play("StudentPauseMenu_MoveIdle", 0, 0f);
        }
        
        if (personPopUp_Neighbor != null)
        {
            personPopUp_Neighbor.Play("NeighborPauseMenu_MoveIdle", 0, 0f);
        }
    }
}
