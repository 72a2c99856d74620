/*
 * Each frame, if the assigned player is within activationDistance of this object, loads the scene
 * "Act2Continuation" by name. The player is never looked up, so with none assigned this never
 * triggers.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LeaveTheBasement : MonoBehaviour
{
    public GameObject player; 
    public float activationDistance = 1.5f; 

    void Update()
    {
        if (player != null)
        {
            float distance = Vector3.Distance(transform.position, player.transform.position);
            
            if (distance <= activationDistance)
            {
                SceneManager.LoadScene("Act2Continuation");
            }
        }
    }
}
