/*
 * Adds a high-score line from the saved "HighBooks" count to the existing text at start.
 */
using TMPro;
using UnityEngine;

public class EndlessTextScript : MonoBehaviour
{
    
    [SerializeField] private TMP_Text text;
    

    void Start()
    {
        text.text += "\nHigh Score: " + PlayerPrefs.GetInt("HighBooks") + " Notebooks";
    }

}
