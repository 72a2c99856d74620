/*
 * Shows on-screen captions for sound sources. CaptionManager clones a hidden template under a
 * canvas and calls CaptionController.Setup with the source, the text and the distance limits. From
 * then on the caption's Update runs each frame until its timer ends or the source is destroyed.
 * For a 3D source the caption is anchored on a ring around the screen centre, pointing toward the
 * first turn of a NavMesh route from the camera to the source, and it shrinks and fades with
 * distance. A 2D source instead gets a fixed spot below the centre at full size.
 */
using UnityEngine;
using TMPro;
using UnityEngine.AI;

[RequireComponent(typeof(CanvasGroup))]
public class CaptionController : MonoBehaviour
{
    private Transform targetTransform;
    private Camera cam;
    private TextMeshProUGUI textMesh;
    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Created once in Setup and reused by every GetTargetAnchorPosition call, so no path object is
    /// allocated per frame.
    /// </summary>
    private NavMeshPath path;
    private float timer;
    /// <summary>
    /// Set when Setup gets a time of zero or less; such a caption stays until its target is
    /// destroyed.
    /// </summary>
    private bool isPermanent;
    /// <summary>
    /// Fraction of the screen kept clear on each side, giving an anchor ring of radius 0.5 - 0.15 =
    /// 0.35.
    /// </summary>
    private readonly float edgePadding = 0.15f;

    /// <summary>
    /// Checked every frame. When true, the caption moves to the first sibling slot, so uGUI draws
    /// it before, and so under, its siblings. hudBelow is checked only when hudAbove is false and
    /// moves the caption last, which draws it on top.
    /// </summary>
    public bool hudAbove;
    public bool hudBelow;

    private Vector3 originalPrefabScale;
    private float minDistance;
    private float maxDistance;
    private float minScale;
    private float trackingSpeed;
    private Vector2 currentAnchorPos;
    /// <summary>
    /// Random horizontal offset added to the target position before pathing; Setup fixes it per
    /// target.
    /// </summary>
    private Vector3 obfuscationOffset;
    private bool is2DMode;

    /// <summary>
    /// Must run before the caption's first Update, which reads cam, rectTransform and canvasGroup
    /// that only this method assigns. It also sets the first anchor, scale and alpha directly, so
    /// Update's easing starts from these values instead of from the template's.
    /// </summary>
    public void Setup(Transform target, string msg, Color col, float time, Camera c, float minD, float maxD, float minS, float tSpeed, float obfRadius, bool is2D)
    {
        targetTransform = target;
        cam = c;
        minDistance = minD;
        maxDistance = maxD;
        minScale = minS;
        trackingSpeed = tSpeed;
        is2DMode = is2D;
        
        // The text child is optional; without it the caption still tracks and fades but keeps the
        // template's text and colour.
        Transform textChild = transform.Find("CaptionText");
        if (textChild != null) textMesh = textChild.GetComponent<TextMeshProUGUI>();
        
        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        path = new NavMeshPath();

        if (textMesh != null)
        {
            textMesh.text = msg;
            textMesh.color = col;
        }

        timer = time;
        isPermanent = (time <= 0f);

        originalPrefabScale = new Vector3(2.179296f, 0.8004618f, 1f);

        // Seeding with the target's instance ID gives the same offset every time a caption is made
        // for that target. Saving and restoring Random.state keeps this reseed from changing
        // random values drawn elsewhere. Each axis lies in [-obfRadius, obfRadius], so a radius of
        // 0 gives no offset.
        Random.State oldState = Random.state;
        Random.InitState(target.gameObject.GetInstanceID());
        float offX = Random.Range(-obfRadius, obfRadius);
        float offZ = Random.Range(-obfRadius, obfRadius);
        obfuscationOffset = new Vector3(offX, 0, offZ);
        Random.state = oldState;

        if (is2DMode)
        {
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.anchoredPosition = new Vector2(0f, -120f);
            rectTransform.localScale = originalPrefabScale;
            canvasGroup.alpha = 1f;
        }
        else
        {
            currentAnchorPos = GetTargetAnchorPosition();
            rectTransform.anchorMin = currentAnchorPos;
            rectTransform.anchorMax = currentAnchorPos;
            rectTransform.anchoredPosition = Vector2.zero;

            float dist = Vector3.Distance(cam.transform.position, targetTransform.position);
            // InverseLerp gets max before min, so t is 1 at or inside minDistance and 0 at or
            // beyond maxDistance. With limits 5 and 60 and minScale 0.4, a source 32.5 away gives
            // t = 0.5 and a scale of 0.7.
            float t = Mathf.InverseLerp(maxDistance, minDistance, dist);
            float initialScale = Mathf.Lerp(minScale, 1f, t);
            rectTransform.localScale = new Vector3(originalPrefabScale.x * initialScale, originalPrefabScale.y * initialScale, originalPrefabScale.z);
            canvasGroup.alpha = (dist > maxDistance) ? 0f : 1f;
        }
    }

    private void Update()
    {
        // A destroyed target compares equal to null in Unity, so the caption removes itself along
        // with its source.
        if (targetTransform == null)
        {
            Destroy(gameObject);
            return;
        }

        if (hudAbove) transform.SetAsFirstSibling();
        else if (hudBelow) transform.SetAsLastSibling();

        if (!isPermanent)
        {
            timer -= Time.deltaTime;
            if (timer <= 0f)
            {
                Destroy(gameObject);
                return;
            }
        }

        // 2D captions re-apply the fixed centre-bottom placement each frame and ease toward full
        // opacity and scale.
        if (is2DMode)
        {
            rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
            rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            rectTransform.anchoredPosition = new Vector2(0f, -120f);
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, 1f, Time.deltaTime * 15f);
            rectTransform.localScale = Vector3.Lerp(rectTransform.localScale, originalPrefabScale, Time.deltaTime * 15f);
            return;
        }

        // The anchor is set outright each frame; only alpha and scale are eased.
        currentAnchorPos = GetTargetAnchorPosition();

        rectTransform.anchorMin = currentAnchorPos;
        rectTransform.anchorMax = currentAnchorPos;
        rectTransform.anchoredPosition = Vector2.zero;

        float dist = Vector3.Distance(cam.transform.position, targetTransform.position);
        
        float targetAlpha;
        float targetScaleMult;

        if (dist > maxDistance)
        {
            targetAlpha = 0f;
            targetScaleMult = minScale; 
        }
        else
        {
            float t = Mathf.InverseLerp(maxDistance, minDistance, dist);
            targetAlpha = 1f;
            targetScaleMult = Mathf.Lerp(minScale, 1f, t);
        }

        Vector3 targetScale = new Vector3(originalPrefabScale.x * targetScaleMult, originalPrefabScale.y * targetScaleMult, originalPrefabScale.z);

        // Lerp with Time.deltaTime * 15 closes part of the gap each frame, about 25% at 60 fps. A
        // frame of 1/15 s or longer reaches the target at once, because Lerp clamps t to 1.
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, targetAlpha, Time.deltaTime * 15f);
        rectTransform.localScale = Vector3.Lerp(rectTransform.localScale, targetScale, Time.deltaTime * 15f);
    }

    /// <summary>
    /// Returns an anchor on a ring around the screen centre whose direction shows where the source
    /// lies relative to the camera's horizontal facing; a null target gives the centre.
    /// </summary>
    private Vector2 GetTargetAnchorPosition()
    {
        if (targetTransform == null) return new Vector2(0.5f, 0.5f);

        Vector3 obfuscatedTarget = targetTransform.position + obfuscationOffset;

        Vector3 targetCalcPoint = obfuscatedTarget;

        // When a path is found and has a corner after its start, corners[1] is the first point
        // along the route. A source behind a wall is then shown by the way to walk rather than the
        // straight line; otherwise the offset target itself is used.
        if (NavMesh.CalculatePath(cam.transform.position, obfuscatedTarget, NavMesh.AllAreas, path))
        {
            if (path.corners.Length > 1)
            {
                targetCalcPoint = path.corners[1];
            }
        }

        Vector3 camForward = cam.transform.forward;
        camForward.y = 0;
        camForward.Normalize();

        Vector3 dirToCorner = targetCalcPoint - cam.transform.position;
        dirToCorner.y = 0;
        dirToCorner.Normalize();

        // SignedAngle is positive for directions to the camera's right. Negating it and adding 90
        // maps straight ahead to 90 degrees (top), right to 0 (right edge) and behind to -90 or
        // 270 (bottom). For example, ahead gives direction (0, 1) and anchor (0.5, 0.85).
        float angle = -Vector3.SignedAngle(camForward, dirToCorner, Vector3.up) + 90f;
        float radAngle = angle * Mathf.Deg2Rad;

        Vector2 direction = new Vector2(Mathf.Cos(radAngle), Mathf.Sin(radAngle)).normalized;

        Vector2 center = new Vector2(0.5f, 0.5f);
        float xBound = 0.5f - edgePadding;
        float yBound = 0.5f - edgePadding;

        // Anchors are fractions of the parent's width and height, so the ring is a circle in
        // anchor space but an ellipse on a non-square screen.
        Vector2 offset = new Vector2(direction.x * xBound, direction.y * yBound);

        return center + offset;
    }
}

/// <summary>
/// Keeps one instance in Instance and builds captions from captionTemplate under canvasTransform.
/// </summary>
public class CaptionManager : MonoBehaviour
{
    public static CaptionManager Instance;
    public GameObject captionTemplate;
    public Transform canvasTransform;
    
    public float minDistance = 5f;
    public float maxDistance = 60f;
    public float minScale = 0.4f;
    
    public float obfuscationRadius = 2f;
    
    public float trackingSpeed = 5f; 

    private Camera mainCamera;

    /// <summary>
    /// The first instance to wake becomes Instance; any later one destroys its GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        
        // Deactivating the template stops its own CaptionController, which has no target, from
        // running Update and destroying it. Clones made from it start inactive too.
        if (captionTemplate != null)
        {
            captionTemplate.SetActive(false);
        }

        mainCamera = Camera.main;
    }

    /// <summary>
    /// Returns without spawning if the template, canvas or source is missing. A duration of zero or
    /// less makes the caption permanent in Setup.
    /// </summary>
    public void SpawnCaption(Transform source, string text, Color color, float duration = 2f)
    {
        if (captionTemplate == null || canvasTransform == null || source == null) return;

        // Camera.main is looked up again in case no main camera existed during Awake.
        if (mainCamera == null) mainCamera = Camera.main;

        GameObject newCaption = Instantiate(captionTemplate, canvasTransform);
        // The clone is activated before Setup, but its first Update only comes after this method
        // returns.
        newCaption.SetActive(true);

        CaptionController controller = newCaption.GetComponent<CaptionController>();
        if (controller != null)
        {
            // Audio Distance Logic
            AudioSource audioSrc = source.GetComponent<AudioSource>();
            float srcMinDist = minDistance; // Default global
            float srcMaxDist = maxDistance; // Default global
            bool is2D = false;

            // An AudioSource on the source supplies its own min and max distance, so the caption
            // shrinks and fades over the same range as the sound's rolloff.
            if (audioSrc != null)
            {
                srcMinDist = audioSrc.minDistance;
                srcMaxDist = audioSrc.maxDistance;
                // Spatial blend 0 = 2D. We check if it's roughly 0.
                is2D = Mathf.Approximately(audioSrc.spatialBlend, 0f);
            }

            controller.Setup(source, text, color, duration, mainCamera, srcMinDist, srcMaxDist, minScale, trackingSpeed, obfuscationRadius, is2D);
        }
    }
}
