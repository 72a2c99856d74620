/*
 * Computes one light color per renderer on the CPU and hands it to a SpriteController's
 * externalLightColor or to a shared MaterialPropertyBlock. Awake collects renderers under
 * environment as static, NPC-tagged SpriteRenderers as dynamic, renderers under exclusion areas as
 * excluded, and the active LightSource objects. Each Update rediscovers lights when their count
 * changes. While lights are dirty, every static and dynamic renderer is relit; otherwise only
 * renderers whose position changed since last recorded are relit. A color is ambient plus each
 * in-range, unoccluded light scaled by linear falloff, then quantized to 15 levels and optionally
 * inverted.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages a simple screen-space lighting pass. 
/// This is a basic example which only brightens/dims sprites.
/// </summary>
public class LightingManager : MonoBehaviour
{
    /// <summary>
    /// Root whose child renderers, inactive ones included, become static renderers. When it is
    /// unset, a warning is logged and no renderers at all are collected, NPCs included.
    /// </summary>
    [SerializeField] private Transform environment;
    
    /// <summary>
    /// Starting color of every lit renderer before lights are added, so areas outside every light's
    /// radius stay at this color.
    /// </summary>
    public Color ambientColor = Color.black;
    /// <summary>
    /// Renderers under these transforms, inactive ones included, are never recolored by
    /// ApplyLightingToRenderer.
    /// </summary>
    [SerializeField] private List<Transform> exclusionAreas = new List<Transform>(); // Test rooms, etc.

    /// <summary>
    /// Layers the occlusion raycast in IsOccluded tests against.
    /// </summary>
    [SerializeField]
    private LayerMask shadowMask;

    /// <summary>
    /// When set, renderers that are neither SpriteRenderers nor below a Tile-tagged ancestor are
    /// skipped.
    /// </summary>
    [SerializeField]
    private bool onlyLightTiles;

    /// <summary>
    /// When set, each clamped and quantized channel is replaced by one minus its value.
    /// </summary>
    [SerializeField]
    private bool invertLighting;

    // All non-exempt sprites
    private HashSet<Renderer> staticRenderers = new HashSet<Renderer>();
    // NPCs / Merchants / Doggo
    private HashSet<Renderer> dynamicRenderers = new HashSet<Renderer>();
    // Sprites that do update but shouldn't get *influenced* by lights (like bushes, cashiers, or Arcade ItemSprites behind the glass)
    private HashSet<Renderer> excludedRenderers = new HashSet<Renderer>();

    /// <summary>
    /// Cached LightSource list iterated for every renderer in ApplyLightingToRenderer.
    /// </summary>
    private List<LightSource> lights = new List<LightSource>();
    /// <summary>
    /// Starts true so the first Update runs a full pass over both renderer sets.
    /// </summary>
    private bool lightsAreDirty = true;

    /// <summary>
    /// Update compares this with a fresh scene search each frame; only a change in count triggers
    /// DiscoverLights.
    /// </summary>
    private int lastLightCount;

    /// <summary>
    /// Position at which each renderer was recorded. CheckForMovement relights only renderers that
    /// have an entry here and whose position differs from it.
    /// </summary>
    private Dictionary<Renderer, Vector3> rendererLastPositions = new Dictionary<Renderer, Vector3>();

    /// <summary>
    /// One block is reused for every SetPropertyBlock call instead of allocating one per renderer.
    /// </summary>
    private MaterialPropertyBlock _sharedBlock;

    private void Awake()
    {
        _sharedBlock = new MaterialPropertyBlock();
        // Renderers are gathered before exclusions and lights. DiscoverLights also sets the dirty
        // flag, so everything is lit on the first Update.
        InitializeRenderers();
        InitializeExclusions();
        DiscoverLights();
    }

    public void MarkLightsDirty()
    {
        lightsAreDirty = true;
    }

    private void DiscoverLights()
    {
        lights.Clear();
        // The parameterless FindObjectsOfType returns only active objects, so inactive LightSource
        // objects are left out.
        lights.AddRange(FindObjectsOfType<LightSource>());
        lastLightCount = lights.Count;
        lightsAreDirty = true;
    }

    public void RegisterNPC(SpriteRenderer sr)
    {
        // Null and already-registered renderers are ignored. No lighting is applied here; the
        // renderer gets its color on the next full pass or once it moves.
        if (sr == null || dynamicRenderers.Contains(sr)) return;
        dynamicRenderers.Add(sr);
        rendererLastPositions[sr] = sr.transform.position;
    }

    private void InitializeRenderers()
    {
        staticRenderers.Clear();
        dynamicRenderers.Clear();
        rendererLastPositions.Clear();

        if (environment == null) {
            Debug.LogWarning("Hey Buddy, you forgot to add an Environment.");
            return;
        }

        // 1. Everything in the Environment is treated as static/sewer
        Renderer[] envRenderers = environment.GetComponentsInChildren<Renderer>(true);
        foreach (var r in envRenderers) {
            staticRenderers.Add(r);
            rendererLastPositions[r] = r.transform.position;
        }

        // 2. All NPCs are explicitly dynamic
        Transform[] allTransforms = Object.FindObjectsOfType<Transform>(true);
        foreach (Transform t in allTransforms) {
            if (t.CompareTag("NPC")) {
                SpriteRenderer sr = t.GetComponentInChildren<SpriteRenderer>(true);
                if (sr != null) {
                    RegisterNPC(sr);
                }
            }
        }
    }
    
    private void InitializeExclusions() {
        excludedRenderers.Clear();
        foreach (var area in exclusionAreas) {
            if (area != null) {
                // UnionWith ignores renderers already collected from an overlapping area.
                excludedRenderers.UnionWith(area.GetComponentsInChildren<Renderer>(true));
            }
        }
    }

    private void Update()
    {
        // Scans the scene for LightSource objects every frame so lights that are added or removed
        // are picked up.
        if (FindObjectsOfType<LightSource>().Length != lastLightCount)
        {
            DiscoverLights();
        }

        // A full relight and the movement check never run in the same frame. Movement is checked
        // again from the next frame on.
        if (lightsAreDirty)
        {
            UpdateLightingForList(staticRenderers);
            UpdateLightingForList(dynamicRenderers);
            lightsAreDirty = false;
        }
        else
        {
            UpdateMovingObjects();
        }
    }

    private void UpdateMovingObjects()
    {
        CheckForMovement(dynamicRenderers);
        // Static renderers are checked too, so a moving environment object is relit as well.
        CheckForMovement(staticRenderers);
    }

    private void CheckForMovement(HashSet<Renderer> listToCheck)
    {
        foreach (Renderer rend in listToCheck)
        {
            // Skip null/inactive.
            if (rend == null || !rend.gameObject.activeInHierarchy)
                continue;

            // Renderers without a recorded position are never relit by the movement check.
            if (rendererLastPositions.TryGetValue(rend, out Vector3 lastPos))
            {
                if (rend.transform.position != lastPos)
                {
                    rendererLastPositions[rend] = rend.transform.position;
                    ApplyLightingToRenderer(rend);
                }
            }
        }
    }

    /// <summary>
    /// Unlike RegisterNPC, this expects a non-null renderer, does not skip duplicates, and lights
    /// the renderer immediately.
    /// </summary>
    public void RegisterDynamicRenderer(Renderer rend)
    {
        dynamicRenderers.Add(rend);
        rendererLastPositions[rend] = rend.transform.position;

        ApplyLightingToRenderer(rend);
    }

    private void UpdateLightingForList(HashSet<Renderer> listToUpdate)
    {
        foreach (Renderer rend in listToUpdate)
            ApplyLightingToRenderer(rend);
    }

    /// <summary>
    /// Starts at the renderer's own transform, so a renderer that is itself tagged Tile counts.
    /// </summary>
    private bool HasTileAncestor(Renderer rend) {
        if (rend == null) return false;
        Transform t = rend.transform;
        while (t != null) {
            if (t.CompareTag("Tile")) return true;
            t = t.parent;
        }
        return false;
    }

    /// <summary>
    /// Calculates a point for the renderer's GameObject. 
    /// - If there's a "Tile"-tagged ancestor, use that rather than the renderer itself.
    /// - Otherwise, the renderer's bounds center is snapped to a 6-unit grid on X and Z.
    /// - A fixed upward offset is added so the sampling point is in the right place.
    /// </summary>
    private Vector3 GetLightingSamplePoint(Renderer rend) {
        // Default to our "eyes-of-the-sprite" or "global" offset constant
        Vector3 offsetConstant = Vector3.up * 0.7f;
        
        // When no Tile-tagged ancestor is found, the bounds center is the point that gets snapped.
        Vector3 originalPos = rend.bounds.center;
        Transform t = rend.transform;
        // Tile
        while (t != null) {
            if (t.CompareTag("Tile")) {
                return t.position + offsetConstant;
            }
            t = t.parent;
        }

        // A center at x = 8.9 gives 8.9 / 6 ≈ 1.48, which rounds to 1, so x snaps to 6; x = 9.1
        // snaps to 12. Y keeps the bounds center height.
        float snappedX = Mathf.Round(originalPos.x / 6f) * 6f;
        float snappedZ = Mathf.Round(originalPos.z / 6f) * 6f;
        return new Vector3(snappedX, originalPos.y, snappedZ) + offsetConstant;
    }

    private void ApplyLightingToRenderer(Renderer rend)
    {
        if (rend == null || !rend.gameObject.activeInHierarchy) return;
        if (excludedRenderers.Contains(rend)) return;

        if (onlyLightTiles && !(rend is SpriteRenderer) && !HasTileAncestor(rend)) return;

        // -------------------------------------------------------------------
        // 3) Compute lighting color for this single point
        // -------------------------------------------------------------------
        // Sample point for positional calculations, so light doesn't "bleed" across edges
        Vector3 samplePoint = GetLightingSamplePoint(rend);
        Color finalColor = ambientColor;
        foreach (LightSource ls in lights)
        {
            if (!ls.enabled || !ls.gameObject.activeInHierarchy) continue;
            Vector3 lightPos = ls.transform.position;

            float distanceSqr = (samplePoint - lightPos).sqrMagnitude;
            float radiusSqr = ls.radius * ls.radius;
            // Lights at or beyond their radius contribute nothing. Comparing squared values skips
            // the square root for them.
            if (distanceSqr >= radiusSqr) continue;

            float distance = Mathf.Sqrt(distanceSqr);
            // The falloff is linear: with radius 10 and distance 4 the factor is 0.6, and it falls
            // to 0 at the edge.
            float distanceFactor = 1f - (distance / ls.radius);

            // Normal shadow detection
            if (IsOccluded(lightPos, samplePoint, rend))
                continue;

            // Contributions add up, so a channel can exceed 1 before it is clamped below.
            finalColor += ls.color * ls.intensity * distanceFactor;
        }

        // Discrete light levels
        int stepCount = 15;
        // Each channel is quantized before clamping. Red 0.53 gives round(7.42) / 14 = 0.5, and a
        // sum of 1.3 gives 18 / 14, which is then clamped to 1.
        Color optimizedColor = new Color(
            Mathf.Clamp01(Quantize(finalColor.r, stepCount)),
            Mathf.Clamp01(Quantize(finalColor.g, stepCount)),
            Mathf.Clamp01(Quantize(finalColor.b, stepCount)),
            1f
        );

        if (invertLighting) {
            optimizedColor = new Color(1f - optimizedColor.r, 1f - optimizedColor.g, 1f - optimizedColor.b, optimizedColor.a);
        }

        // -------------------------------------------------------------------
        // 4) Set the sprite color
        // -------------------------------------------------------------------
        if (rend is SpriteRenderer)
        {
            // If NPC, just set the color directly
            SpriteController sc = rend.GetComponentInParent<SpriteController>();
            // A sprite with a SpriteController on it or above it gets the color through
            // externalLightColor and skips the property block. Other sprites fall through to the
            // block.
            if (sc != null)
            {
                sc.externalLightColor = optimizedColor;
                return;
            }
        }

        // The renderer's current block is read first so properties already set on it are kept. The
        // color is then written under three property names.
        rend.GetPropertyBlock(_sharedBlock);
        _sharedBlock.SetColor("_Color", optimizedColor);
        _sharedBlock.SetColor("_Color0", optimizedColor);
        _sharedBlock.SetColor("_Color1", optimizedColor);
        rend.SetPropertyBlock(_sharedBlock);
    }

    private bool IsOccluded(Vector3 lightPos, Vector3 targetPos, Renderer targetRenderer)
    {
        Vector3 dir = targetPos - lightPos;
        float dist = dir.magnitude;
        dir.Normalize();

        // 1. Normal Raycast
        if (Physics.Raycast(lightPos + dir * 0.07f, dir, out RaycastHit hit, dist, shadowMask))
        {
            // The ray starts 0.07 units from the light but keeps length dist, so it ends 0.07 past
            // the sample point. A hit on the target's own GameObject is not treated as a shadow.
            if (!IsSameRenderer(hit.collider, targetRenderer)) return true;
        }

        return false;
    }

    private bool IsSameRenderer(Collider hitCollider, Renderer targetRenderer)
    {
        // Compares the nearest Renderer on or above the hit collider with the target's GameObject.
        // A collider with no Renderer above it gives null and counts as a different object.
        return hitCollider.GetComponentInParent<Renderer>()?.gameObject == targetRenderer.gameObject;
    }

    private static float Quantize(float v, int stepCount)
    {
        // With stepCount 15 the divisor is 14, giving levels 0, 1/14, up to 1.
        return Mathf.Round(v * (stepCount - 1)) / (stepCount - 1);
    }
}
