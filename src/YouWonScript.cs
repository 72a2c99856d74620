/*
 * Waits for the attached audio clip to stop, then loads MainArea and clears the global listener
 * pause. updateExecuted stops the load from repeating on later frames.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class YouWonScript : MonoBehaviour
{
    [SerializeField] private string MainArea = "MainMenu";
    private AudioSource greatJob;
    private bool updateExecuted = false;

    private void Start()
    {
        greatJob = GetComponent<AudioSource>();
        // Lets the clip play even while AudioListener.pause is set.
        greatJob.ignoreListenerPause = true;
    }

    private void Update()
    {
        if(!updateExecuted && !greatJob.isPlaying)
        {
            SceneManager.LoadScene(MainArea);
            updateExecuted = true;
            AudioListener.pause = false;
        }
    }
}
