/*
 * Unlocks and shows the system cursor when the object starts.
 */
using UnityEngine;

public class ShowCursor : MonoBehaviour
{

    private void Start()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

   
}
