/*
 * Each frame, once the player comes within activationDistance of this object and the target object
 * is inactive, activates it and replaces the counter text; the activeSelf check stops it from
 * repeating.
 */
using TMPro;
using UnityEngine;
public class NullAppearsAgain : MonoBehaviour
{
    public GameObject player;
    public GameObject nullGameObject;
    public float activationDistance = 2f;
    public TextMeshProUGUI oldCounterText;

    void Update()
    {
        if (player != null && nullGameObject != null)
        {
            if (Vector3.Distance(transform.position, player.transform.position) <= activationDistance && !nullGameObject.activeSelf)
            {
                nullGameObject.SetActive (true);
                if (oldCounterText != null)
                {
                    oldCounterText.text = "Fix the lights";
                }
            }
        }
    }
}
