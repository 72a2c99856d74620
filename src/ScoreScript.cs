/*
 * In endless mode only, shows the score object and fills it with the saved "CurrentBooks" notebook
 * count. Other modes leave it as set in the scene.
 */
using TMPro;
using UnityEngine;

public class ScoreScript : MonoBehaviour
{


    [SerializeField] private GameObject scoreText;
    [SerializeField] private TMP_Text text;
    
    void Start()
    {

        if(PlayerPrefs.GetString("CurrentMode") == "endless")
        {
            scoreText.SetActive(true);
            text.text = "Score:\n" + PlayerPrefs.GetInt("CurrentBooks").ToString() + " Notebooks";
        }

    }


}
