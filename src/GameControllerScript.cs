using TMPro;
using UnityEngine;

/// <summary>
/// Holds the run's progress (notebooks, exits, finale) and pauses or resumes the game on
/// PauseOrCancel.
/// </summary>
public class GameControllerScript : MonoBehaviour
{
    [System.Serializable]
    public class PauseControl
    {
        public bool gamePaused;

        /// <summary>
        /// Optional; when assigned, it shows the pause menu on pause (pausing the playing audio,
        /// which resume unpauses) and its menu is hidden on resume.
        /// </summary>
        public PauseMenuAnimation_Controller pauseMenuController;

        public void PauseGame()
        {
            gamePaused = true;
            Time.timeScale = 0f;
            AudioListener.pause = true;
            if (pauseMenuController != null)
            {
                pauseMenuController.ShowPauseMenu();
            }
        }

        public void ResumeGame()
        {
            gamePaused = false;
            Time.timeScale = 1f;
            AudioListener.pause = false;
            foreach (AudioSource source in Object.FindObjectsOfType<AudioSource>())
            {
                source.UnPause();
            }
            if (pauseMenuController != null && pauseMenuController.pauseMenu != null)
            {
                pauseMenuController.pauseMenu.SetActive(false);
            }
        }
    }

    [System.Serializable]
    public class LearningState
    {
        public bool learningActive;
    }

    public int notebooks;
    public int maxNotebooks = 7;
    public int failedNotebooks;
    public int UnlockAmount = 2;
    public int exitsReached;
    public bool finaleMode;

    /// <summary>The notebook counter ("n/7") that the level's scripts read.</summary>
    public TextMeshProUGUI notebookCount;

    public BaldiScript baldiScrpt;
    public AudioClip aud_NeedMore;

    public PauseControl KF = new PauseControl();
    public LearningState Math = new LearningState();

    private void Update()
    {
        if (Singleton<InputManager>.Instance.GetActionKeyDown(InputAction.PauseOrCancel))
        {
            if (KF.gamePaused)
            {
                KF.ResumeGame();
            }
            else
            {
                KF.PauseGame();
            }
        }
    }

    public void ExitReached()
    {
        exitsReached++;
    }

    public void CollectNotebook()
    {
        notebooks++;
        notebookCount.text = notebooks + "/" + maxNotebooks;
        if (notebooks >= maxNotebooks)
        {
            finaleMode = true;
        }
    }
}
