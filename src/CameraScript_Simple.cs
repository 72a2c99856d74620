/*
 * Keeps the camera at its starting offset from the Player-tagged object and matches that object's
 * rotation. The view turns 180° around Y while LookBehind is held. Update reads the input and
 * LateUpdate applies the pose.
 */
using UnityEngine;

public class CameraScript_Simple : MonoBehaviour
{
	private InputManager inputMan
    {
        get
        {
            return Singleton<InputManager>.Instance;
        }
    }
	
	private GameObject player;

	private int lookBehind;

	private Vector3 offset;

	private void Start()
	{
		player = GameObject.FindGameObjectWithTag("Player");
		offset = base.transform.position - player.transform.position;
	}

	private void Update()
	{
		if (inputMan.GetActionKey(InputAction.LookBehind))
		{
			lookBehind = 180;
		}
		else
		{
			lookBehind = 0;
		}
	}

	private void LateUpdate()
	{
		base.transform.position = player.transform.position + offset;
		base.transform.rotation = player.transform.rotation * Quaternion.Euler(0f, lookBehind, 0f);
	}
}
