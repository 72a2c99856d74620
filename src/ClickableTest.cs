/*
 * Collects this notebook when the Interact key is pressed while time runs, the Player-tagged
 * object is within 10 units, and a screen raycast hits this object.
 */
using UnityEngine;

public class ClickableTest : MonoBehaviour
{
    private InputManager inputMan => Singleton<InputManager>.Instance;
    
    private Transform player;
    
    private void Start()
    {
        GameObject playerObject = GameObject.FindGameObjectWithTag("Player");
        
        if (playerObject != null)
        {
            player = playerObject.transform;
        }
    }
    
    void Update()
    {
        if (inputMan.GetActionKeyDown(InputAction.Interact) && Time.timeScale != 0 && Vector3.Distance(player.position, transform.position) < 10f)
        {
            // The ray's hit must be this very transform, so other notebooks in view do not react.
            if (Sych.ScreenRaycastMatchesTag("Notebook", out RaycastHit hit, 10f) && hit.transform == transform)
            {
                gameObject.SetActive(false);
                // The object is deactivated before the controller is told, so it cannot be
                // collected twice.
                FindObjectOfType<GameControllerScript>().CollectNotebook();
            }
        }
    }
}
