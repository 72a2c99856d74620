/*
 * Records the selected mode under "CurrentMode" in PlayerPrefs, then starts loading the configured
 * scene asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class StartButton : MonoBehaviour
{
    [SerializeField]
    private string LoadScene = "GameArea";

	[SerializeField]
	private Mode currentMode;

    public void StartGame()
    {
		// Any mode other than Story or Act2 is stored as "endless".
		if (currentMode == Mode.Story)
		    PlayerPrefs.SetString("CurrentMode", "story");
		else if (currentMode == Mode.Act2)
			PlayerPrefs.SetString("CurrentMode", "act2");
		else			
			PlayerPrefs.SetString("CurrentMode", "endless");
        SceneManager.LoadSceneAsync(LoadScene);
    }
	
	[SerializeField]
	private enum Mode
	{
		Story,
		Endless,
		Act2
	}
}
