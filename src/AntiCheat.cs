/*
 * At Start, if a GameObject named ExplorerBehaviour exists, this destroys it, unlocks the cursor
 * through Sych, shows a warning box and quits the application.
 */
using UnityEngine;

public class AntiCheat : MonoBehaviour
{
    private void Start()
    {
        if (GameObject.Find("ExplorerBehaviour") != null)
        {
            Destroy(GameObject.Find("ExplorerBehaviour"));
            
            Sych.SetCursorLock(false);
            
            Sych.ShowWindowsMessageBox("Yeah, Nice Try.", "Anti-Cheat Activation System",
                (uint)(Sych.MessageBoxType.MB_OK | Sych.MessageBoxType.MB_ICONWARNING));
            
            Application.Quit();
        }
    }
}
