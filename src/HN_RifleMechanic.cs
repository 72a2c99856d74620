/*
 * Fires a hitscan rifle while the linked pickup item is held. Each shot spends ammo, plays a
 * sound, casts a ray from the camera up to range, and runs coroutines for a neighbor slow, a
 * muzzle flash light and a camera shake. An automatic reload starts when ammo reaches zero. The
 * coroutines share flags with Update: isReloading blocks firing until the refill,
 * isSlowingNeighbor stops slows from stacking, and cameraShake with originalCamLocalPos lets a new
 * shake put the camera back before restarting.
 */
using System.Collections;
using UnityEngine;

public class HN_RifleMechanic : MonoBehaviour
{
    public HN_PickupScript pickupScript;
    public Neighbor_AI neighborAI;
    public AudioSource RifleSound;
    public AudioClip Aud_Shoot;
    public Transform GunArray;
    public Camera cameraToShake;
    public KeyCode shootKey = KeyCode.Mouse0;
    public float range = 50f;
    public float shakeDuration = 0.1f;
    public float shakeMagnitude = 0.2f;
    public Color flashColor = Color.yellow;
    public float maxLightIntensity = 2f;
    public float lightRange = 5f;
    public float flashDuration = 0.1f;
    /// <summary>
    /// Read as a percent: 2 multiplies every neighbor speed by 0.98.
    /// </summary>
    public float slowPercentage = 2f;
    public float slowDuration = 0.55f;
    public int Ammo = 2;
    public int MaxAmmo = 2;
    public float reloadTime = 0.5f;

    private bool isSlowingNeighbor = false;
    private bool isReloading = false;

    private Vector3 originalCamLocalPos;
    private Coroutine cameraShake;

    public string[] Placeholder;

    public GameObject reloadIndicator; 

    void Awake()
    {
        if (cameraToShake == null && Camera.main != null)
        {
            cameraToShake = Camera.main;
        }

        // Any Ammo value set in the inspector is replaced by MaxAmmo at start.
        Ammo = MaxAmmo;
        if (reloadIndicator != null) reloadIndicator.SetActive(false);
    }

    void Update()
    {
        // Nothing happens, not even the debug ray, unless the item is in hand.
        if (pickupScript == null || pickupScript.isItemHold == false)
        {
            return;
        }

        if (cameraToShake != null)
        {
            Debug.DrawRay(cameraToShake.transform.position, cameraToShake.transform.forward * range, Color.red);
        }

        if (Input.GetKeyDown(shootKey) && !isReloading && Ammo > 0)
        {
            Shoot();
        }
    }

    private void Shoot()
    {
        Ammo--;

        if (RifleSound != null && Aud_Shoot != null)
        {
            RifleSound.clip = Aud_Shoot;
            RifleSound.Play();
        }

        RaycastHit hit;
        if (cameraToShake != null && Physics.Raycast(cameraToShake.transform.position, cameraToShake.transform.forward, out hit, range))
        {
            Debug.Log("Hit: " + hit.transform.name);
            // Only a hit on the neighbor's own GameObject counts, not on a child collider.
            if (neighborAI != null && hit.transform.gameObject == neighborAI.gameObject)
            {
                if (!isSlowingNeighbor)
                {
                    StartCoroutine(SlowNeighborRoutine());
                }
            }
        }

        if (GunArray != null)
        {
            StartCoroutine(MuzzleFlashRoutine());
        }

        if (cameraToShake != null)
        {
            // A shake still running is stopped and its rest position put back before the next one reads it.
            if (cameraShake != null) { StopCoroutine(cameraShake); cameraToShake.transform.localPosition = originalCamLocalPos; }
            cameraShake = StartCoroutine(CameraShakeRoutine());
        }

        // The reload starts on the shot that spends the last round; with MaxAmmo 2, every second
        // shot starts a reload of reloadTime.
        if (Ammo <= 0)
        {
            StartCoroutine(AutoReloadRoutine());
        }
    }

    private IEnumerator AutoReloadRoutine()
    {
        isReloading = true;

        if (reloadIndicator != null) reloadIndicator.SetActive(true);

        yield return new WaitForSeconds(reloadTime);

        Ammo = MaxAmmo;

        if (reloadIndicator != null) reloadIndicator.SetActive(false);

        isReloading = false;
    }

    private IEnumerator SlowNeighborRoutine()
    {
        isSlowingNeighbor = true;

        // The original speeds are read before scaling, so the restore returns them even though the
        // fields are changed.
        float origPatrol = neighborAI.patrolSpeed;
        float origAwareness = neighborAI.awarenessSpeed;
        float origChase = neighborAI.chaseSpeed;

        // Example: slowPercentage 2 gives 1 - 0.02 = 0.98, so a chase speed of 5 drops to 4.9 for
        // slowDuration seconds.
        float multiplier = 1f - (slowPercentage / 100f);

        neighborAI.patrolSpeed = origPatrol * multiplier;
        neighborAI.awarenessSpeed = origAwareness * multiplier;
        neighborAI.chaseSpeed = origChase * multiplier;

        yield return new WaitForSeconds(slowDuration);

        // The neighbor may be destroyed during the wait, so it is checked again before restoring.
        if (neighborAI != null)
        {
            neighborAI.patrolSpeed = origPatrol;
            neighborAI.awarenessSpeed = origAwareness;
            neighborAI.chaseSpeed = origChase;
        }

        isSlowingNeighbor = false;
    }

    private IEnumerator MuzzleFlashRoutine()
    {
        // A new light object is made for each shot and destroyed when its fade ends.
        GameObject lightGameObject = new GameObject("MuzzleFlashLight");
        
        lightGameObject.transform.parent = GunArray;
        lightGameObject.transform.localPosition = Vector3.zero;
        lightGameObject.transform.localRotation = Quaternion.identity;

        Light muzzleLight = lightGameObject.AddComponent<Light>();
        muzzleLight.type = LightType.Point;
        muzzleLight.color = flashColor;
        muzzleLight.range = lightRange;
        muzzleLight.intensity = maxLightIntensity;

        float elapsed = 0f;

        while (elapsed < flashDuration)
        {
            elapsed += Time.deltaTime;
            if (muzzleLight != null)
            {
                // Intensity falls linearly to zero; with flashDuration 0.1 at 60 frames per
                // second, that is about six frames.
                muzzleLight.intensity = Mathf.Lerp(maxLightIntensity, 0f, elapsed / flashDuration);
            }
            yield return null;
        }

        Destroy(lightGameObject);
    }

    private IEnumerator CameraShakeRoutine()
    {
        // Reads the rest position here, which is why Shoot must restore it before starting a new
        // shake.
        originalCamLocalPos = cameraToShake.transform.localPosition;

        float elapsed = 0f;

        while (elapsed < shakeDuration)
        {
            elapsed += Time.deltaTime;

            // Each frame jitters x and y by up to plus or minus shakeMagnitude around the rest
            // position; z is left unchanged.
            float x = Random.Range(-1f, 1f) * shakeMagnitude;
            float y = Random.Range(-1f, 1f) * shakeMagnitude;

            cameraToShake.transform.localPosition = new Vector3(
                originalCamLocalPos.x + x, 
                originalCamLocalPos.y + y, 
                originalCamLocalPos.z
            );

            yield return null;
        }

        cameraToShake.transform.localPosition = originalCamLocalPos;
        // Cleared so the next shot does not try to stop a finished coroutine.
        cameraShake = null;
    }
}
