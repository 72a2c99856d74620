/*
 * Moves the camera each frame to the player's position plus a world-space offset captured at
 * Start. On top of that it adds the jump-rope height, optional free-look pitch, mouse sway,
 * movement lean and head bob. Update only refreshes these state fields, and LateUpdate combines
 * them into one position and rotation. At game over it frames the baldi transform instead and
 * skips all other effects. Update and LateUpdate assume Start found a PlayerScript. The rendered
 * image then goes through fogMaterial when one is assigned.
 */
using UnityEngine;

public class CameraScript : MonoBehaviour
{
	[SerializeField]
	private Material fogMaterial;
	private AdditionalGameCustomizer Customizer
	{
		get
		{
			return AdditionalGameCustomizer.Instance;
		}
	}

	private InputManager inputMan
	{
		get
		{
			return Singleton<InputManager>.Instance;
		}
	}
	
	public Vector3 offset;

	public float jumpHeight;

	public Transform baldi;

	private PlayerScript playerScript;

	private Transform playerTransform;

	private Vector3 jumpHeightOffset;

	private float freecamLookX;

	private readonly float initVelocity = 5f;

	private readonly float gravity = 10f;

	private float velocity;

	[SerializeField]
	private float mouseSensitivity = 2f;

	[SerializeField]
	private float gameOverOffset = 5f;

	private float bobTimer;

	private Vector3 bobOffset;

	private float bobRollOffset;

	[SerializeField]
	private bool useHNcameraBobbing = true;

	[SerializeField]
	private KeyCode helloNeighborWalkForwardKey = KeyCode.W;
	[SerializeField]
	private KeyCode helloNeighborWalkBackwardKey = KeyCode.S;
	[SerializeField]
	private KeyCode helloNeighborWalkLeftKey = KeyCode.A;
	[SerializeField]
	private KeyCode helloNeighborWalkRightKey = KeyCode.D;
	[SerializeField]
	private KeyCode helloNeighborRunBobKey = KeyCode.LeftShift;

	[SerializeField]
	private float walkBobSpeed = 11f;
	[SerializeField]
	private float walkBobAmount = 0.035f;
	[SerializeField]
	private float walkRollAmount = 0.5f;

	[SerializeField]
	private float runBobSpeed = 15f;
	[SerializeField]
	private float runBobAmount = 0.07f;
	[SerializeField]
	private float runRollAmount = 1.2f;

	[SerializeField]
	private float idleBobSpeed = 1.5f;
	[SerializeField]
	private float idleBobAmount = 0.006f;
	[SerializeField]
	private float idleRollAmount = 0.15f;

	[SerializeField]
	private float fadeSpeed = 5f;

	private float currentBobSpeed;
	private float currentBobAmount;
	private float currentBobRoll;

	[SerializeField]
	private float lookSwayAmount = 1.5f;
	[SerializeField]
	private float lookSwaySpeed = 8f;
	[SerializeField]
	private float leanAmount = 0.8f;
	[SerializeField]
	private float leanSpeed = 6f;

	private Vector3 currentLookSway;
	private Vector3 lookSwayVelocity;

	private Vector3 currentMovementLean;
	private Vector3 leanVelocity;

	private void OnEnable()
	{
		// The OR adds depth to whatever depth-texture modes the camera already has, rather than
		// replacing them.
		GetComponent<Camera>().depthTextureMode |= DepthTextureMode.Depth;
	}

	private void Start()
	{
		playerScript = Object.FindObjectOfType<PlayerScript>();
		if (playerScript != null)
		{
			playerTransform = playerScript.transform;
			// The offset is measured once in world space and never rotated, so turning the player
			// does not swing the camera around it.
			offset = base.transform.position - playerTransform.position;
		}
	}

	private void Update()
	{
		// These calls only update fields, and LateUpdate applies them afterwards, so the pose
		// always uses this frame's values.
		HandleJumpRopePhysics();
		HandleFreeRoamCamera();
		HandleCameraBob();
		HandleCameraSway();
	}

	private void LateUpdate()
	{
		if (playerScript.gameOver && baldi != null)
		{
			// Places the camera 2 units in front of baldi and gameOverOffset units up, looking at
			// a point 5 units above it.
			base.transform.position = baldi.position + baldi.forward * 2f + Vector3.up * gameOverOffset;
			base.transform.LookAt(baldi.position + Vector3.up * 5f);
			return;
		}
		
		Vector3 pos = playerTransform.position + offset;
		Quaternion rot = playerTransform.rotation;

		if (playerScript.jumpRope)
		{
			pos += jumpHeightOffset;
		}

		// freecamLookX keeps its value while paused or during learning, so the pitch resumes at
		// the same angle afterwards.
		if (Customizer?.FreeRoamCamera == true && !playerScript.gc.KF.gamePaused && !playerScript.gc.Math.learningActive)
		{
			rot *= Quaternion.Euler(freecamLookX, 0f, 0f);
		}

		// Sway and lean are multiplied after the pitch, so they act in the already pitched local
		// frame.
		rot *= Quaternion.Euler(currentLookSway);
		rot *= Quaternion.Euler(currentMovementLean);

		// The bob is rotated into the camera frame so it moves relative to the view, and roll is
		// applied last around the final forward axis.
		pos += rot * bobOffset;
		rot *= Quaternion.Euler(0f, 0f, bobRollOffset);

		base.transform.SetPositionAndRotation(pos, rot);
	}

	private void HandleJumpRopePhysics()
	{
		if (!playerScript.jumpRope) return;
		
		// Euler integration, for example: from velocity 5 with gravity 10 the hop peaks after 0.5
		// s at about 2.45 × 1.25 ≈ 3.06 units and lands after about 1 s.
		velocity -= gravity * Time.deltaTime;
		jumpHeight += 2.45f * velocity * Time.deltaTime;
		
		// velocity is not reset on landing and keeps falling, but the height is clamped here and
		// Jump sets velocity back to initVelocity.
		if (jumpHeight <= 0f)
		{
			jumpHeight = 0f;
			if (inputMan.GetActionKey(InputAction.Jump))
			{
				velocity = initVelocity;
			}
		}
		
		jumpHeightOffset = new Vector3(0f, jumpHeight, 0f);
	}

	private void HandleFreeRoamCamera()
	{
		if (Customizer?.FreeRoamCamera == true)
		{
			float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity;
			// Subtracting means moving the mouse up lowers the X angle, which tilts the view up,
			// and the ±90 clamp stops it flipping past vertical.
			freecamLookX = Mathf.Clamp(freecamLookX - mouseY, -90f, 90f);
		}
	}

	private void HandleCameraBob()
	{
		if (playerScript.gc.KF.gamePaused)
		{
			// While paused, bobTimer is frozen and the bob fades out at fadeSpeed units per second
			// instead of snapping to zero.
			bobOffset = Vector3.MoveTowards(bobOffset, Vector3.zero, Time.deltaTime * fadeSpeed);
			bobRollOffset = Mathf.MoveTowards(bobRollOffset, 0f, Time.deltaTime * fadeSpeed);
			return;
		}

		// Reads the serialized KeyCodes directly, not inputMan, so bob and lean follow these keys
		// only.
		bool isMoving = Input.GetKey(helloNeighborWalkForwardKey) ||
		                Input.GetKey(helloNeighborWalkBackwardKey) ||
		                Input.GetKey(helloNeighborWalkLeftKey) ||
		                Input.GetKey(helloNeighborWalkRightKey);

		bool isRunningBob = isMoving && Input.GetKey(helloNeighborRunBobKey);

		// With useHNcameraBobbing off, the idle values are used even while moving.
		float targetSpeed = (useHNcameraBobbing && isMoving) ? 
		                   (isRunningBob ? runBobSpeed : walkBobSpeed) : idleBobSpeed;

		float targetAmount = (useHNcameraBobbing && isMoving) ? 
		                    (isRunningBob ? runBobAmount : walkBobAmount) : idleBobAmount;

		float targetRoll   = (useHNcameraBobbing && isMoving) ? 
		                    (isRunningBob ? runRollAmount : walkRollAmount) : idleRollAmount;

		// At 60 fps, t ≈ 0.083, so each value closes about 8% of the remaining gap per frame, and
		// it snaps to the target once t reaches 1.
		currentBobSpeed  = Mathf.Lerp(currentBobSpeed,  targetSpeed,  Time.deltaTime * fadeSpeed);
		currentBobAmount = Mathf.Lerp(currentBobAmount, targetAmount, Time.deltaTime * fadeSpeed);
		currentBobRoll   = Mathf.Lerp(currentBobRoll,   targetRoll,   Time.deltaTime * fadeSpeed);

		// bobTimer is a phase in radians, so at walk speed 11 one sideways cycle takes 2π/11 ≈
		// 0.57 s.
		bobTimer += Time.deltaTime * currentBobSpeed;

		if (isMoving && useHNcameraBobbing)
		{
			float bobX = Mathf.Sin(bobTimer) * (currentBobAmount * 0.7f);
			// Vertical bob runs at twice the sideways frequency, giving two dips per side-to-side
			// swing.
			float bobY = Mathf.Sin(bobTimer * 2f) * currentBobAmount;
			bobOffset = new Vector3(bobX, bobY, 0f);
			bobRollOffset = Mathf.Cos(bobTimer) * currentBobRoll;
		}
		else
		{
			float idleBobX = Mathf.Cos(bobTimer * 0.5f) * (currentBobAmount * 0.3f);
			float idleBobY = Mathf.Sin(bobTimer) * currentBobAmount;
			bobOffset = new Vector3(idleBobX, idleBobY, 0f);
			bobRollOffset = Mathf.Sin(bobTimer * 0.5f) * currentBobRoll;
		}
	}

	private void HandleCameraSway()
	{
		if (playerScript.gc.KF.gamePaused)
		{
			// Eases sway and lean back to zero with a 0.2 s smooth time.
			currentLookSway = Vector3.SmoothDamp(currentLookSway, Vector3.zero, ref lookSwayVelocity, 0.2f);
			currentMovementLean = Vector3.SmoothDamp(currentMovementLean, Vector3.zero, ref leanVelocity, 0.2f);
			return;
		}

		float mouseX = Input.GetAxis("Mouse X");
		float mouseY = Input.GetAxis("Mouse Y");
		
		// Horizontal mouse mostly rolls the view: with mouseX = 1 and the default amount, yaw is
		// 0.45° and roll is −2.25°.
		Vector3 targetSway = new Vector3(-mouseY * lookSwayAmount * 0.3f,
		                                 mouseX * lookSwayAmount * 0.3f,
		                                 -mouseX * lookSwayAmount * 1.5f);

		currentLookSway = Vector3.SmoothDamp(currentLookSway, targetSway, ref lookSwayVelocity, 1f / lookSwaySpeed);

		float horizontalInput = 0f;
		float verticalInput   = 0f;

		// When opposing keys are both held, the later check wins, so right beats left and backward
		// beats forward.
		if (Input.GetKey(helloNeighborWalkLeftKey))  horizontalInput = -1f;
		if (Input.GetKey(helloNeighborWalkRightKey)) horizontalInput =  1f;
		if (Input.GetKey(helloNeighborWalkForwardKey))  verticalInput =  1f;
		if (Input.GetKey(helloNeighborWalkBackwardKey)) verticalInput = -1f;

		// With defaults, forward pitches the view by 0.48° and strafing right rolls it by −0.96°.
		Vector3 targetLean = new Vector3(verticalInput * leanAmount * 0.6f,
		                                 0f,
		                                 -horizontalInput * leanAmount * 1.2f);

		currentMovementLean = Vector3.SmoothDamp(currentMovementLean, targetLean, ref leanVelocity, 1f / leanSpeed);
	}

	private void OnRenderImage(RenderTexture src, RenderTexture dest)
	{
		// Without fogMaterial, the frame is copied through unchanged.
		if (fogMaterial != null)
		{
			Graphics.Blit(src, dest, fogMaterial);
			return;
		}
		Graphics.Blit(src, dest);
	}
}
