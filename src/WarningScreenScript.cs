/*
 * Steps through two boot screens on key presses. The first press hides SourceAgreement and shows
 * WarningThingTime, and the second loads the scene named BootUp.
 */
using UnityEngine;
using UnityEngine.SceneManagement;



public class WarningScreenScript : MonoBehaviour
{
    public GameObject SourceAgreement;
    public GameObject WarningThingTime;
    public string BootUp;              
    private int current = 0;           

    void Start()
    {
       
        // The null checks let either screen object be left unassigned without errors.
        if (SourceAgreement != null)
            SourceAgreement.SetActive(true);

        if (WarningThingTime != null)
            WarningThingTime.SetActive(false);
    }

    void Update()
    {
      
        // anyKeyDown also counts mouse buttons, so a click advances too.
        if (Input.anyKeyDown)
        {
            Advance();
        }
    }

    private void Advance()
    {
        current++;

        if (current == 1)
        {
           
            if (SourceAgreement != null)
                SourceAgreement.SetActive(false);

            if (WarningThingTime != null)
                WarningThingTime.SetActive(true);
        }
        else if (current >= 2)
        {
            
            SceneManager.LoadScene(BootUp);
        }
    }
}
