/*
 * A throwable item the player picks up by touching it and throws with the right mouse button; when
 * it flies within hitDistance of Null it either makes the intro hit or a main-fight hit. The intro
 * hit locks and hides every projectile, plays stun and build-up audio, then starts the chase loop
 * and releases all projectiles to their start points. A main-fight hit lowers health on every
 * instance, raises boss, player and music speed, and freezes Null for the stun clip. Static fields
 * share across all instances whether a projectile is held, whether the chase and stun are active,
 * and the current speeds, which are pushed into other scripts' fields by reflection. During the
 * chase, coming within 1.8 units of Null loads the caught scene.
 */
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class ProjectileManager : MonoBehaviour
{
    public float respawnDelay = 2f;
    public float hitDistance = 2f;

    /// <summary>
    /// Added on each main-fight hit: after two hits the boss runs at 17 + 2 × 4.57 = 26.14 and the
    /// player walks and runs at 19 + 2 × 4.5 = 28.
    /// </summary>
    public float bossSpeedIncreasePerHit = 4.57f;
    public float playerSpeedIncreasePerHit = 4.5f;
    public float musicPitchIncreasePerHit = 0.1f;

    public GameObject player;
    public Camera playerCamera;
    public Vector3 offset = new Vector3(0, 1.5f, 1f);
    public float pickupTransparency = 0.5f;
    public float flySpeed = 20f;

    /// <summary>
    /// Each instance keeps its own count, but every hit decrements all instances by one, and the
    /// instance that made the hit decides death by its own value.
    /// </summary>
    public int nullHealthValue = 100;

    public GameObject nullGameObject;
    public MonoBehaviour nullChaseBossScript;
    public MonoBehaviour playerMovementScript;

    /// <summary>
    /// True makes this projectile's next hit the intro hit; TriggerGlobalIntroHit clears it on
    /// every instance, so all later hits go to the main fight.
    /// </summary>
    public bool bossIntro = false;
    /// <summary>
    /// This class only reads it; ResetToOriginalPosition returns the projectile here with identity
    /// rotation.
    /// </summary>
    public Vector3 originalWorldPosition;

    public AudioSource nullAudioSource;
    public AudioClip audStun;
    public AudioClip bossAngered;
    
    public AudioSource bossStartAudioSource;
    public AudioSource bossBuildUpAudioSource;
    public AudioSource bossLoopAudioSource;
    public AudioSource weaponAudioSource;
    public AudioClip[] throwSounds;
    
    public SpriteRenderer targetSpriteRenderer;
    public GameObject detector;
    public TextMeshProUGUI NullsHealth;
    public string targetSceneName;
    public string playerCaughtSceneName;
    
    public AudioClip Aud_Death;

    private bool isAttached = false;
    private bool isFlying = false;
    /// <summary>
    /// Set on every projectile while the intro audio plays; it blocks both pickup and throwing
    /// until BossIntroAudioSequence ends.
    /// </summary>
    private bool isLockedDown = false;
    private Vector3 flyDirection;
    private Collider myCollider;
    private Renderer[] myRenderers;

    private Collider nullCollider;

    /// <summary>
    /// Statics are shared by all instances and outlive scene loads, which is why Start writes them
    /// back to their starting values.
    /// </summary>
    private static float currentBossSpeed = 17f;
    private static float currentPlayerWalkSpeed = 19f;
    private static float currentPlayerRunSpeed = 19f;
    private static bool playerHasWeapon = false;
    private static bool bossLoopActive = false;
    private static bool isBossStunned = false;
    /// <summary>
    /// Only grows; each stun takes the next value so a stun can tell whether a newer one has
    /// started since.
    /// </summary>
    private static int lastStun = 0;

    void Start()
    {
        // Every instance's Start repeats this reset; the result is the same whichever runs first.
        playerHasWeapon = false;
        bossLoopActive = false;
        isBossStunned = false;
        
        currentBossSpeed = 17f;
        currentPlayerWalkSpeed = 19f;
        currentPlayerRunSpeed = 19f;

        myCollider = GetComponent<Collider>();
        myRenderers = GetComponentsInChildren<Renderer>();
        
        if (weaponAudioSource == null)
        {
            weaponAudioSource = GetComponent<AudioSource>();
        }
        
        if (nullGameObject == null)
        {
            // Found by object name, then its collider is cached so stuns can switch it off.
            nullGameObject = GameObject.Find("Null");
        }
        if (nullGameObject != null)
        {
            nullCollider = nullGameObject.GetComponent<Collider>();
        }
        UpdateHealthDisplay();
    }

    void Update()
    {
        // Mouse button 1 is the right button.
        if (isAttached && !isLockedDown && Input.GetMouseButtonDown(1))
        {
            ThrowProjectile();
        }

        if (isFlying)
        {
            // Moves in world space: at flySpeed 20 and 60 frames per second each step is about
            // 0.33 units.
            transform.Translate(flyDirection * flySpeed * Time.deltaTime, Space.World);
            
            // A hit is a distance test, not a collision; with hitDistance 2 a step of about 0.33
            // units cannot jump past the boss.
            if (nullGameObject != null && Vector3.Distance(transform.position, nullGameObject.transform.position) <= hitDistance)
            {
                isFlying = false;
                if (weaponAudioSource != null)
                {
                    weaponAudioSource.Stop();
                }
                
                if (bossIntro)
                {
                    TriggerGlobalIntroHit();
                }
                else
                {
                    StartCoroutine(MainFightHitSequence());
                }
            }
        }

        // Every instance runs this check each frame; it is skipped during a stun so a frozen boss
        // cannot catch the player.
        if (bossLoopActive && !isBossStunned && nullGameObject != null && player != null)
        {
            float catchDistance = 1.8f;
            if (Vector3.Distance(player.transform.position, nullGameObject.transform.position) <= catchDistance)
            {
                // An empty caught-scene name reloads the current scene instead.
                if (!string.IsNullOrEmpty(playerCaughtSceneName))
                {
                    SceneManager.LoadScene(playerCaughtSceneName);
                }
                else
                {
                    SceneManager.LoadScene(SceneManager.GetActiveScene().name);
                }
            }
        }
    }

    void OnTriggerStay(Collider other)
    {
        if (isLockedDown) return;

        // playerHasWeapon is static, so while any projectile is held no other can be picked up.
        if (!isAttached && !isFlying && other.gameObject == player && !playerHasWeapon)
        {
            AttachToPlayer();
        }
    }

    void AttachToPlayer()
    {
        isAttached = true;
        playerHasWeapon = true;
        
        // Pending respawn and reset calls are cancelled so a scheduled reset cannot pull the
        // projectile out of the player's hand.
        CancelInvoke("RespawnSequence");
        CancelInvoke("ResetToOriginalPosition");
        
        // The collider is switched off so this trigger stops firing while held.
        if (myCollider != null) myCollider.enabled = false;
        
        transform.SetParent(player.transform);
        // offset is in the player's local space, so the default sits 1.5 units up and 1 unit in
        // front.
        transform.localPosition = offset;
        transform.localRotation = Quaternion.identity;

        if (targetSpriteRenderer != null)
        {
            Color tempColor = targetSpriteRenderer.color;
            tempColor.a = pickupTransparency;
            targetSpriteRenderer.color = tempColor;
        }
    }

    void ThrowProjectile()
    {
        isAttached = false;
        playerHasWeapon = false;
        isFlying = true;
        // Unparented before the direction is set so the flight is no longer carried by the player.
        transform.SetParent(null);
        if (myCollider != null) myCollider.enabled = false;

        if (playerCamera != null)
        {
            // The camera's forward includes its pitch, so throws follow where the player looks, up
            // or down.
            flyDirection = playerCamera.transform.forward;
            transform.forward = flyDirection;
        }
        else
        {
            flyDirection = player.transform.forward;
            transform.forward = player.transform.forward;
        }

        if (targetSpriteRenderer != null)
        {
            Color tempColor = targetSpriteRenderer.color;
            tempColor.a = 1f;
            targetSpriteRenderer.color = tempColor;
        }

        PlayRandomThrowSound();

        CancelInvoke("RespawnSequence");
        // Ends a miss: with respawnDelay 2 and flySpeed 20 the projectile travels 40 units before
        // RespawnSequence resets it.
        Invoke("RespawnSequence", respawnDelay);
    }

    void PlayRandomThrowSound()
    {
        if (weaponAudioSource != null && throwSounds != null && throwSounds.Length > 0)
        {
            int randomIndex = Random.Range(0, throwSounds.Length);
            AudioClip selectedClip = throwSounds[randomIndex];
            if (selectedClip != null)
            {
                weaponAudioSource.clip = selectedClip;
                weaponAudioSource.Play();
            }
        }
    }

    void TriggerGlobalIntroHit()
    {
        // Passing true also finds projectiles on inactive objects.
        ProjectileManager[] allProjectiles = FindObjectsOfType<ProjectileManager>(true);
        
        foreach (ProjectileManager p in allProjectiles)
        {
            p.bossIntro = false;
            p.isFlying = false;
            p.isLockedDown = true;
            p.SetVisualsEnabled(false);
            // A pending miss reset is cancelled so no projectile reappears during the intro.
            p.CancelInvoke("RespawnSequence");
            
            if (p.weaponAudioSource != null)
            {
                p.weaponAudioSource.Stop();
            }
        }

        // The sequence runs on this instance and releases all the others when it finishes.
        StartCoroutine(BossIntroAudioSequence(allProjectiles));
    }

    /// <summary>
    /// Order: the stun clip is waited out, the start music stops, the angered clip starts without a
    /// wait, the build-up is waited for its clip length, then the loop starts the chase.
    /// </summary>
    IEnumerator BossIntroAudioSequence(ProjectileManager[] allProjectiles)
    {
        if (nullAudioSource != null && audStun != null)
        {
            nullAudioSource.clip = audStun;
            nullAudioSource.Play();
            yield return new WaitForSeconds(audStun.length);
        }
        
        if (bossStartAudioSource != null)
        {
            bossStartAudioSource.Stop();
        }

        if (nullAudioSource != null && bossAngered != null)
        {
            nullAudioSource.clip = bossAngered;
            nullAudioSource.Play();
        }

        if (bossBuildUpAudioSource != null)
        {
            bossBuildUpAudioSource.Play();
            yield return new WaitForSeconds(bossBuildUpAudioSource.clip.length);
        }

        if (bossLoopAudioSource != null)
        {
            bossLoopAudioSource.Play();
            // The catch check in Update is active only from here on, so without a loop source the
            // chase never becomes catchable.
            bossLoopActive = true;
            
            if (detector != null)
            {
                detector.SetActive(true);
            }
        }

        SetInitialChaseSpeeds();

        // Held projectiles are unparented before being sent home; playerHasWeapon is cleared
        // afterwards because pickups may have set it.
        foreach (ProjectileManager p in allProjectiles)
        {
            p.isLockedDown = false;
            if (p.isAttached) p.transform.SetParent(null);
            p.isAttached = false;
            p.ResetToOriginalPosition();
        }
        playerHasWeapon = false;
    }

    /// <summary>
    /// Speed reaches the boss three ways: its moveSpeed field, any NavMeshAgent field it holds, and
    /// the agent on the Null object itself.
    /// </summary>
    void SetInitialChaseSpeeds()
    {
        currentBossSpeed = 17f;
        currentPlayerWalkSpeed = 19f;
        currentPlayerRunSpeed = 19f;
        
        if (nullChaseBossScript != null)
        {
            nullChaseBossScript.enabled = true;
            SetPrivateFloatDeep(nullChaseBossScript, "moveSpeed", currentBossSpeed);
            UpdateAgentSpeedDirectly(nullChaseBossScript, currentBossSpeed);
        }
        
        if (playerMovementScript != null)
        {
            SetPrivateFloatDeep(playerMovementScript, "walkSpeed", currentPlayerWalkSpeed);
            SetPrivateFloatDeep(playerMovementScript, "runSpeed", currentPlayerRunSpeed);
        }
        
        if (nullGameObject != null)
        {
            NavMeshAgent agent = nullGameObject.GetComponent<NavMeshAgent>();
            if (agent != null)
            {
                agent.speed = currentBossSpeed;
                agent.isStopped = false;
            }
        }
    }

    IEnumerator MainFightHitSequence()
    {
        // All projectiles' throw sounds are stopped, not only this one's.
        ProjectileManager[] allProjectiles = FindObjectsOfType<ProjectileManager>(true);
        foreach (ProjectileManager p in allProjectiles)
        {
            if (p != null && p.weaponAudioSource != null)
            {
                p.weaponAudioSource.Stop();
            }
        }

        isFlying = false;
        CancelInvoke("RespawnSequence");
        // This projectile stays hidden until ResetToOriginalPosition runs at the end of the stun.
        SetVisualsEnabled(false);

        foreach (ProjectileManager p in allProjectiles)
        {
            if (p != null)
            {
                // Every instance is decremented so the health text shown by each one agrees.
                p.nullHealthValue -= 1;
                p.UpdateHealthDisplay();
            }
        }

        if (nullHealthValue <= 0)
        {
            if (Aud_Death != null)
            {
                // The death clip plays on a new object kept across the scene load and destroyed
                // after the clip's length, so it is not cut off by LoadScene.
                GameObject persistentObj = new GameObject("PersistentDeathAudio");
                AudioSource tempSource = persistentObj.AddComponent<AudioSource>();
                tempSource.clip = Aud_Death;
                
                if (nullGameObject != null)
                {
                    persistentObj.transform.position = nullGameObject.transform.position;
                }
                
                tempSource.Play();
                
                DontDestroyOnLoad(persistentObj);
                Destroy(persistentObj, Aud_Death.length);
            }

            if (!string.IsNullOrEmpty(targetSceneName))
            {
                SceneManager.LoadScene(targetSceneName);
            }
            else
            {
                Debug.LogWarning("Null's health hit 0, but no Target Scene Name is set in the Inspector!");
            }
            // On death the stun and reset are skipped, so this projectile stays hidden.
            yield break;
        }

        currentBossSpeed += bossSpeedIncreasePerHit;
        currentPlayerWalkSpeed += playerSpeedIncreasePerHit;
        currentPlayerRunSpeed += playerSpeedIncreasePerHit;

        if (playerMovementScript != null)
        {
            SetPrivateFloatDeep(playerMovementScript, "walkSpeed", currentPlayerWalkSpeed);
            SetPrivateFloatDeep(playerMovementScript, "runSpeed", currentPlayerRunSpeed);
        }

        if (bossLoopAudioSource != null)
        {
            // Pitch rises by a step per hit: 1.0, then 1.1, then 1.2.
            bossLoopAudioSource.pitch += musicPitchIncreasePerHit;
        }

        // Captured once so the stun loop can hold the boss at this spot.
        Vector3 lockedPosition = nullGameObject.transform.position;

        NavMeshAgent bossAgent = nullGameObject.GetComponent<NavMeshAgent>();
        if (bossAgent != null)
        {
            bossAgent.isStopped = true;
            bossAgent.velocity = Vector3.zero;
        }

        Rigidbody rb = nullGameObject.GetComponent<Rigidbody>();
        // The earlier kinematic flag is kept so it can be restored after the stun.
        bool wasKinematic = rb != null && rb.isKinematic;
        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.isKinematic = true;
        }

        List<MonoBehaviour> scriptsToRestore = new List<MonoBehaviour>();

        if (nullGameObject != null)
        {
            // Every enabled script on Null except this one is paused and listed; scripts that were
            // already disabled are not listed, so they stay off afterwards.
            MonoBehaviour[] allScripts = nullGameObject.GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour script in allScripts)
            {
                if (script == null || script == this) continue;

                if (script.enabled)
                {
                    scriptsToRestore.Add(script);
                    script.StopAllCoroutines();
                    script.CancelInvoke();
                    script.enabled = false;
                }
            }
        }

        isBossStunned = true;
        // This stun's id; the wait below compares it to lastStun.
        int stun = ++lastStun;

        if (nullCollider != null)
        {
            nullCollider.enabled = false;
        }

        // For the stun clip's length the boss is put back at lockedPosition every frame, through
        // Warp when it has an agent; without a stun clip there is no hold.
        if (nullAudioSource != null && audStun != null)
        {
            nullAudioSource.clip = audStun;
            nullAudioSource.Play();

            float elapsed = 0f;
            while (elapsed < audStun.length)
            {
                if (nullGameObject != null)
                {
                    if (bossAgent != null)
                    {
                        bossAgent.Warp(lockedPosition);
                    }
                    else
                    {
                        nullGameObject.transform.position = lockedPosition;
                    }
                }
                
                elapsed += Time.deltaTime;
                yield return null;
            }
        }
        
        // A later hit's stun holds the boss until it ends; the scripts paused here come back after it.
        while (stun != lastStun && isBossStunned) yield return null;
        // Cleared here so any older stun still waiting also ends.
        isBossStunned = false;

        if (nullCollider != null)
        {
            nullCollider.enabled = true;
        }

        if (rb != null)
        {
            rb.isKinematic = wasKinematic;
        }

        foreach (MonoBehaviour script in scriptsToRestore)
        {
            if (script != null)
            {
                script.enabled = true;
            }
        }

        if (nullChaseBossScript != null)
        {
            nullChaseBossScript.enabled = true;
            // The boss script gets the speed raised by this hit after being re-enabled.
            SetPrivateFloatDeep(nullChaseBossScript, "moveSpeed", currentBossSpeed);
            UpdateAgentSpeedDirectly(nullChaseBossScript, currentBossSpeed);
        }

        if (bossAgent != null)
        {
            bossAgent.speed = currentBossSpeed;
            bossAgent.isStopped = false;
        }

        // The projectile returns to its start point respawnDelay seconds after the stun ends.
        Invoke("ResetToOriginalPosition", respawnDelay);
    }

    void UpdateHealthDisplay()
    {
        if (NullsHealth != null)
        {
            NullsHealth.text = "Null's Health: " + nullHealthValue.ToString();
        }
    }

    /// <summary>
    /// Walks up the class chain because a private field declared in a base class is not returned
    /// when searching the derived type; the first match gets the value, and if none matches nothing
    /// changes.
    /// </summary>
    void SetPrivateFloatDeep(MonoBehaviour targetScript, string fieldName, float newValue)
    {
        System.Type type = targetScript.GetType();
        
        while (type != null)
        {
            FieldInfo field = type.GetField(fieldName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
            {
                field.SetValue(targetScript, newValue);
                return; 
            }
            type = type.BaseType;
        }
    }

    /// <summary>
    /// Every instance field, on the class and its bases, whose type name contains NavMeshAgent gets
    /// its speed property set, if the field is not null.
    /// </summary>
    void UpdateAgentSpeedDirectly(MonoBehaviour targetScript, float newSpeed)
    {
        if (targetScript == null) return;

        System.Type type = targetScript.GetType();
        while (type != null)
        {
            FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (FieldInfo field in fields)
            {
                if (field.FieldType != null && field.FieldType.FullName != null && field.FieldType.FullName.Contains("NavMeshAgent"))
                {
                    object agentObj = field.GetValue(targetScript);
                    if (agentObj != null)
                    {
                        PropertyInfo speedProp = agentObj.GetType().GetProperty("speed");
                        if (speedProp != null)
                        {
                            speedProp.SetValue(agentObj, newSpeed);
                        }
                    }
                }
            }
            type = type.BaseType;
        }
    }

    void RespawnSequence()
    {
        // A hit clears isFlying first, so this runs only for a throw that missed.
        if (!isFlying) return;
        isFlying = false;
        CancelInvoke("RespawnSequence");
        // Reappears 0.2 seconds after a miss.
        Invoke("ResetToOriginalPosition", 0.2f);
    }

    void ResetToOriginalPosition()
    {
        CancelInvoke("RespawnSequence");
        transform.position = originalWorldPosition;
        transform.rotation = Quaternion.identity;
        
        SetVisualsEnabled(true);
        if (myCollider != null) myCollider.enabled = true;

        if (targetSpriteRenderer != null)
        {
            Color tempColor = targetSpriteRenderer.color;
            tempColor.a = 1f;
            targetSpriteRenderer.color = tempColor;
        }
    }

    void SetVisualsEnabled(bool isEnabled)
    {
        // Renderers are cached in Start (looked up here when it has not run). Children added later are not toggled.
        foreach (Renderer r in myRenderers ?? GetComponentsInChildren<Renderer>(true))
        {
            if (r != null)
            {
                r.enabled = isEnabled;
            }
        }
    }
}
