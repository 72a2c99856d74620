using UnityEngine;

public class CameraLightSway : MonoBehaviour
{
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private float positionSmoothSpeed = 50f;

    [SerializeField] private float horizontalSwaySpeed = 3f;
    [SerializeField] private float verticalSwaySpeed = 3f;

    // Memory for smooth rotation math
    private float currentYaw;
    private float currentPitch;

    private void Start()
    {
        // If you forgot to assign the camera, it tries to grab the main camera automatically
        if (cameraTransform == null && Camera.main != null)
        {
            cameraTransform = Camera.main.transform;
        }

        if (cameraTransform != null)
        {
            currentYaw = cameraTransform.eulerAngles.y;
            currentPitch = cameraTransform.eulerAngles.x;

            // Snap immediately to stop initialization trails
            transform.rotation = cameraTransform.rotation;
        }
    }

    /// <summary>
    /// LateUpdate runs after the camera has moved this frame, so the light follows the current
    /// pose. The position lerp factor is deltaTime × 50: about 0.83 at 60 fps, and clamped to 1 (an
    /// instant snap) below 50 fps.
    /// </summary>
    private void LateUpdate()
    {
        if (cameraTransform == null) return;

        // 1. Smoothly drag the light's position instead of locking it
        transform.position = Vector3.Lerp(transform.position, cameraTransform.position, Time.deltaTime * positionSmoothSpeed);

        // 2. Extract local Yaw and Pitch from the camera, ignoring its Roll entirely
        float targetYaw = cameraTransform.eulerAngles.y;
        float targetPitch = cameraTransform.eulerAngles.x;

        // 3. Set up independent interpolation for horizontal and vertical movement
        currentYaw = Mathf.LerpAngle(currentYaw, targetYaw, Time.deltaTime * horizontalSwaySpeed);
        // LerpAngle takes the short way round: from 350° to 10° it passes through 0°, not 180°. At
        // speed 3 and 60 fps each frame covers 5% of the remaining gap.
        currentPitch = Mathf.LerpAngle(currentPitch, targetPitch, Time.deltaTime * verticalSwaySpeed);

        // 4. Force Roll (Z) to exactly 0 to prevent the beam from twisting sideways
        transform.rotation = Quaternion.Euler(currentPitch, currentYaw, 0f);
    }
}
