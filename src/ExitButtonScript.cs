/*
 * Plays a thanks clip on the assigned source, locks the cursor, then quits the application once
 * that source is no longer playing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class ExitButtonScript : MonoBehaviour
{
    [SerializeField]
    private AudioSource BaldiSource;
    [SerializeField]
    private AudioClip aud_Thanks;

    public void ExitGame()
    {
        // Stopping first means the wait below tracks only the thanks clip.
        BaldiSource.Stop();
        BaldiSource.PlayOneShot(aud_Thanks);
        Sych.SetCursorLock(true);
        StartCoroutine(WaitForAudio());
    }

    IEnumerator WaitForAudio()
    {
        while (BaldiSource.isPlaying)
        {
            yield return null;
        }
        Application.Quit();
    }
}
