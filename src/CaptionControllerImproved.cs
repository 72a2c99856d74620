/*
 * Places a caption near the screen edge in the direction of a world target, scaled and faded by
 * distance. Setup stores the target, camera and distance limits, draws a fixed per-target random
 * offset, and sets the first placement. Update then re-aims the anchor every frame through
 * GetTargetAnchorPosition, which follows the first corner of a NavMesh route from the camera.
 * Update also eases alpha and scale, and destroys the caption when its timer runs out or the
 * target is gone.
 */
using UnityEngine;
using TMPro;
using UnityEngine.AI;

[RequireComponent(typeof(CanvasGroup))]
public class CaptionControllerImproved : MonoBehaviour
{
    private Transform targetTransform;
    private Camera cam;
    private TextMeshProUGUI textMesh;
    private RectTransform rectTransform;
    private CanvasGroup canvasGroup;
    private NavMeshPath path;
    private float timer;
    private bool isPermanent;

    /// <summary>
    /// Keeps 15% of the screen clear on each side, so anchors lie 0.35 from the centre.
    /// </summary>
    private readonly float edgePadding = 0.15f;

    public bool hudAbove;
    public bool hudBelow;

    private Vector3 originalPrefabScale;

    private float minDistance;
    private float maxDistance;
    private float minScale;
    private float trackingSpeed;

    private Vector2 currentAnchorPos;
    
    private Vector3 obfuscationOffset;

    /// <summary>
    /// Must run before the first Update, which reads cam, rectTransform and canvasGroup set only
    /// here. A time of zero or less makes the caption permanent.
    /// </summary>
    public void Setup(Transform target, string msg, Color col, float time, Camera c, float minD, float maxD, float minS, float tSpeed, float obfRadius)
    {
        targetTransform = target;
        cam = c;
        minDistance = minD;
        maxDistance = maxD;
        minScale = minS;
        trackingSpeed = tSpeed;

        Transform textChild = transform.Find("CaptionText");
        if (textChild != null) textMesh = textChild.GetComponent<TextMeshProUGUI>();

        rectTransform = GetComponent<RectTransform>();
        canvasGroup = GetComponent<CanvasGroup>();
        // Reused by every path query so none is allocated per frame.
        path = new NavMeshPath();

        if (textMesh != null)
        {
            textMesh.text = msg;
            textMesh.color = col;
        }

        timer = time;
        isPermanent = (time <= 0f);

        originalPrefabScale = new Vector3(2.179296f, 0.8004618f, 1f);
        
        // The target's instance ID seeds the offset, so each target always gets the same one.
        // Restoring Random.state leaves random values drawn elsewhere unaffected.
        Random.State oldState = Random.state;
        Random.InitState(target.gameObject.GetInstanceID());
        float offX = Random.Range(-obfRadius, obfRadius);
        float offZ = Random.Range(-obfRadius, obfRadius);
        obfuscationOffset = new Vector3(offX, 0, offZ);
        Random.state = oldState;

        currentAnchorPos = GetTargetAnchorPosition();
        rectTransform.anchorMin = currentAnchorPos;
        rectTransform.anchorMax = currentAnchorPos;
        rectTransform.anchoredPosition = Vector2.zero;

        float dist = Vector3.Distance(cam.transform.position, targetTransform.position);
        // With limits 5 and 60, a distance of 16 gives t = 44 / 55 = 0.8; with minScale 0.4 the
        // scale is 0.88. InverseLerp clamps, so nearer than 5 gives 1 and beyond 60 gives
        // minScale.
        float t = Mathf.InverseLerp(maxDistance, minDistance, dist);
        float initialScale = Mathf.Lerp(minScale, 1f, t);
        rectTransform.localScale = new Vector3(originalPrefabScale.x * initialScale, originalPrefabScale.y * initialScale, originalPrefabScale.z);
        canvasGroup.alpha = (dist > maxDistance) ? 0f : 1f;
    }

    private void Update()
    {
        // A destroyed target compares equal to null, so the caption goes with it.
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

        currentAnchorPos = GetTargetAnchorPosition();

        rectTransform.anchorMin = currentAnchorPos;
        rectTransform.anchorMax = currentAnchorPos;
        rectTransform.anchoredPosition = Vector2.zero;

        float dist = Vector3.Distance(cam.transform.position, targetTransform.position);

        float targetAlpha;
        float targetScaleMult;

        // Past maxDistance the caption fades out and shrinks to minScale; inside it the caption
        // stays opaque while its size follows distance.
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

        // Easing by Time.deltaTime * 15 closes about a quarter of the gap per frame at 60 fps, and
        // snaps once a frame lasts 1/15 s or more.
        canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, targetAlpha, Time.deltaTime * 15f);
        rectTransform.localScale = Vector3.Lerp(rectTransform.localScale, targetScale, Time.deltaTime * 15f);
    }

    private Vector2 GetTargetAnchorPosition()
    {
        if (targetTransform == null) return new Vector2(0.5f, 0.5f);

        Vector3 obfuscatedTarget = targetTransform.position + obfuscationOffset;
        
        Vector3 targetCalcPoint = obfuscatedTarget;

        // corners[1] is the first turn of the route from the camera, so the caption points along
        // the walkable way. Without a path it points at the offset target directly.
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

        // A target to the camera's left has a signed angle of -90, giving 180 degrees, direction
        // (-1, 0) and anchor (0.15, 0.5).
        float angle = -Vector3.SignedAngle(camForward, dirToCorner, Vector3.up) + 90f;
        float radAngle = angle * Mathf.Deg2Rad;

        Vector2 direction = new Vector2(Mathf.Cos(radAngle), Mathf.Sin(radAngle)).normalized;

        Vector2 center = new Vector2(0.5f, 0.5f);
        float xBound = 0.5f - edgePadding;
        float yBound = 0.5f - edgePadding;

        Vector2 offset = new Vector2(direction.x * xBound, direction.y * yBound);

        return center + offset;
    }
}
