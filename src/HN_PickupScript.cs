/*
 * Lets the player pick up this object by looking at it and left-clicking, carry it at a hand
 * anchor, throw it with a T-key charge, and use it with a right-click that depends on its type.
 * The static currentlyHeldItem stops every other instance from checking for a pickup while one
 * item is held, and nextAllowedPickupTime blocks all pickups for a short time after a throw. While
 * resting or held, the object is a kinematic trigger. During a throw it becomes a solid, simulated
 * body, and it is locked back into the resting state once it is nearly still and on the ground.
 */
using UnityEngine;

public class HN_PickupScript : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances: while it is non-null, no instance runs its aim and range check, so
    /// only one item can be held.
    /// </summary>
    public static HN_PickupScript currentlyHeldItem = null;
    /// <summary>
    /// Set by ExecuteThrow to Time.time plus interactionCooldown; until then no instance can be
    /// picked up.
    /// </summary>
    private static float nextAllowedPickupTime = 0f;

    public ObjectType objectType;
    /// <summary>
    /// In the shown code it only appears in log text.
    /// </summary>
    public TypeObject itemType;
    /// <summary>
    /// Public mirror of the held state, read by HN_PlankMechanic and HN_RifleMechanic to tell
    /// whether this item is in hand.
    /// </summary>
    public bool isItemHold = false;

    /// <summary>
    /// Limits both the player-to-object distance and the length of the camera ray.
    /// </summary>
    public float interactionRange = 5f;
    public float interactionCooldown = 0.6f;
    
    /// <summary>
    /// The final visual rotation the object becomes when picked up.
    /// </summary>
    public Vector3 pickupRotation = Vector3.zero; // Default to 0, 0, 0

    /// <summary>
    /// Optional extra positional offset if you need to fine-tune the hand location.
    /// </summary>
    public Vector3 offsetPosition = Vector3.zero; // Default to 0, 0, 0

    /// <summary>
    /// Impulse used when T is held for less than 1 second.
    /// </summary>
    public float dropForce = 3f;
    /// <summary>
    /// Impulse at exactly 1 second of charge, rising linearly to maxThrowForce at 5 seconds.
    /// </summary>
    public float lightThrowForce = 12f;
    public float maxThrowForce = 30f;

    public GameObject player; 
    public Camera mainCamera; 
    public GameObject hnItemLocation; 
    public GameObject helloNeighborItemsFolder; 

    public bool useOffsetPositioning = false; 

    /// <summary>
    /// Separate from isItemHold but always set together with it; Update branches on this one.
    /// </summary>
    private bool isPickedUp = false;
    private float tKeyPressTime = 0f;
    private bool isChargingThrow = false;
    private Rigidbody rb;
    private Collider itemCollider;
    /// <summary>
    /// True only between a throw and LockObjectInPlace, so resting objects are never checked for
    /// landing.
    /// </summary>
    private bool isFlying = false; 

    /// <summary>
    /// SubsystemRegistration runs before the first scene loads, which clears the statics when play
    /// starts again without a domain reload.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetStaticsOnPlay()
    {
        currentlyHeldItem = null;
        nextAllowedPickupTime = 0f;
    }

    public enum ObjectType { Interactable, Useable, Object }
    public enum TypeObject 
    { 
        Remote, 
        RedKey, 
        BlueKey, 
        RustyKey, 
        Crowbar, 
        KeyCard, 
        YOUR_ITEM_HERE_1, 
        YOUR_ITEM_HERE_2 
    }

    void Start()
    {
        if (mainCamera == null) mainCamera = Camera.main;
        if (player == null) player = GameObject.FindGameObjectWithTag("Player");

        rb = GetComponent<Rigidbody>();
        if (rb == null) rb = gameObject.AddComponent<Rigidbody>();
        
        itemCollider = GetComponent<Collider>();
        // The object starts kinematic with a trigger collider, so physics never moves it until it
        // is thrown.
        rb.interpolation = RigidbodyInterpolation.None;
        rb.isKinematic = true; 

        if (itemCollider != null) itemCollider.isTrigger = true;
    }

    void Update()
    {
        if (!isPickedUp)
        {
            // Items are only checked for pickup while nothing is held and the post-throw cooldown
            // has passed.
            if (currentlyHeldItem == null && Time.time >= nextAllowedPickupTime)
            {
                HandleCameraAimAndRangeCheck();
            }

            if (isFlying && rb != null && !rb.isKinematic)
            {
                // A squared speed below 0.01 means a speed under 0.1 units per second; the object
                // must also be grounded, so the top of an arc, where speed is small but it is not
                // on the ground, does not lock it in place.
                if (rb.velocity.sqrMagnitude < 0.01f && IsGrounded())
                {
                    LockObjectInPlace();
                }
            }
        }
        else
        {
            FollowHandSmoothly();
            HandleThrowInput();
            HandleItemUsageInput();
        }
    }

    /// <summary>
    /// Despite the name, it snaps to the anchor every frame with no smoothing.
    /// </summary>
    private void FollowHandSmoothly()
    {
        if (hnItemLocation == null) return;

        Vector3 targetPos = hnItemLocation.transform.position;
        if (useOffsetPositioning)
        {
            // TransformDirection turns the offset into the anchor's local axes, so the offset
            // turns with the hand.
            targetPos += hnItemLocation.transform.TransformDirection(offsetPosition);
        }
        
        transform.position = targetPos;

        // pickupRotation is applied after the anchor's rotation, so it is a fixed tilt relative to
        // the hand.
        transform.rotation = hnItemLocation.transform.rotation * Quaternion.Euler(pickupRotation);
    }

    private bool IsGrounded()
    {
        float detectionDistance = 0.1f;
        // Bounds extents are in world space, so the ray reaches 0.1 below the bottom of the
        // collider's box.
        if (itemCollider != null) detectionDistance = itemCollider.bounds.extents.y + 0.1f;
        return Physics.Raycast(transform.position, Vector3.down, detectionDistance);
    }

    private void HandleCameraAimAndRangeCheck()
    {
        if (mainCamera == null || player == null) return;

        float distanceToPlayer = Vector3.Distance(transform.position, player.transform.position);
        // The player must be within range of the object, and the camera must also be aimed at it.
        if (distanceToPlayer > interactionRange) return;

        Ray ray = new Ray(mainCamera.transform.position, mainCamera.transform.forward);
        RaycastHit hit;

        // Collide is required because the collider is a trigger while resting; without it the ray
        // would pass straight through. The first collider hit must be this object, so anything in
        // front of it blocks the pickup.
        if (Physics.Raycast(ray, out hit, interactionRange, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Collide))
        {
            if (hit.collider.gameObject == gameObject)
            {
                if (Input.GetMouseButtonDown(0)) 
                {
                    PickupItem();
                }
            }
        }
    }

    private void PickupItem()
    {
        isPickedUp = true;
        isItemHold = true;
        isFlying = false;
        // The transform is not reparented; FollowHandSmoothly places it each frame instead.
        currentlyHeldItem = this; 

        rb.isKinematic = true;
        if (itemCollider != null) itemCollider.isTrigger = true; 
    }

    private void HandleThrowInput()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            tKeyPressTime = Time.time;
            isChargingThrow = true;
        }

        // The release only counts if the press happened while this item was held, so a T press
        // from before the pickup does not throw.
        if (Input.GetKeyUp(KeyCode.T) && isChargingThrow)
        {
            isChargingThrow = false;
            float holdDuration = Time.time - tKeyPressTime;
            ExecuteThrow(holdDuration);
        }
    }

    private void ExecuteThrow(float holdTime)
    {
        // Held state and the static slot are cleared first, so another item can be aimed at once
        // the cooldown ends.
        isPickedUp = false;
        isItemHold = false;
        isFlying = true;
        currentlyHeldItem = null;

        // Apply the pickup cooldown
        nextAllowedPickupTime = Time.time + interactionCooldown;

        if (helloNeighborItemsFolder != null)
        {
            transform.SetParent(helloNeighborItemsFolder.transform);
        }

        Vector3 startOffset = (mainCamera.transform.forward * 0.4f) + (Vector3.up * 0.1f);
        // The throw starts 0.4 along the camera's forward and 0.1 up from the hand anchor, ahead
        // of the hand.
        transform.position = hnItemLocation.transform.position + startOffset;

        // The collider becomes solid and the body simulated only for the flight.
        if (itemCollider != null) itemCollider.isTrigger = false;

        rb.isKinematic = false; 
        rb.collisionDetectionMode = CollisionDetectionMode.Continuous;
        // Old velocities are cleared so the impulse alone sets the launch: a 21 impulse on a mass
        // of 1.2 gives about 17.5 units per second.
        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        rb.mass = 1.2f;
        rb.drag = 0.05f;
        rb.angularDrag = 0.05f;

        Vector3 throwDirection = mainCamera.transform.forward;
        // Adding 0.12 of camera up before normalizing tilts the throw slightly upward.
        throwDirection += mainCamera.transform.up * 0.12f;
        throwDirection.Normalize();

        float totalForce = dropForce;

        // Example: holding T for 3 seconds gives chargeAlpha 0.5 and Lerp(12, 30, 0.5) = 21. Under
        // 1 second gives 3, and 5 seconds or more gives 30.
        if (holdTime >= 5f)
        {
            totalForce = maxThrowForce;
        }
        else if (holdTime >= 1f)
        {
            float chargeAlpha = (holdTime - 1f) / 4f;
            totalForce = Mathf.Lerp(lightThrowForce, maxThrowForce, chargeAlpha);
        }

        rb.AddForce(throwDirection * totalForce, ForceMode.Impulse);

        Vector3 randomTorque = new Vector3(
            Random.Range(-1f, 1f), 
            Random.Range(-1f, 1f), 
            Random.Range(-1f, 1f)
        );
        // The spin scales with the throw: 21 force gives up to 3.15 on each axis.
        rb.AddTorque(randomTorque * (totalForce * 0.15f), ForceMode.Impulse);
    }

    private void LockObjectInPlace()
    {
        isFlying = false;
        // ContinuousSpeculative is the continuous mode Unity supports on kinematic bodies, so it
        // is set before the body becomes kinematic again.
        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
        
        rb.isKinematic = true; 
        if (itemCollider != null) itemCollider.isTrigger = true; 
    }

    /// <summary>
    /// Only called while held, so right-clicks on resting items do nothing.
    /// </summary>
    private void HandleItemUsageInput()
    {
        if (Input.GetMouseButtonDown(1)) 
        {
            if (objectType == ObjectType.Interactable)
            {
                UseInteractable();
            }
            else if (objectType == ObjectType.Useable)
            {
                UseUseable();
            }
            else if (objectType == ObjectType.Object)
            {
                UsePlainObject();
            }
        }
    }

    private void UseInteractable()
    {
        Debug.Log("You interacted a Flipped switch or used interaction behavior for: " + itemType.ToString());
    }

    private void UseUseable()
    {
        Debug.Log("Using item setup as: " + itemType.ToString() + " | Attempting the behavior type.");
        RaycastHit hit;
        // Only reports the first object within 3 units along the camera's view.
        if (Physics.Raycast(mainCamera.transform.position, mainCamera.transform.forward, out hit, 3f))
        {
            Debug.Log("Looking at: " + hit.collider.gameObject.name);
        }
    }

    private void UsePlainObject()
    {
        Debug.Log(itemType.ToString() + " why bother right clicking, lil bro, just throw it, its useless.");
    }
}
