/*
 * Tints scene renderers through MaterialPropertyBlocks so that each enabled instance lights nearby
 * tiles, in both edit and play mode. Any instance running UpdateTileLighting recomputes every
 * cached tile from all instances. Static fields shared by the instances therefore limit those
 * passes to one per frame in play mode and one per 0.02 s in the editor. Renderers on tileLayer
 * are tiles and get light colours, while the rest get white or the map-dark colour. Tile materials
 * whose shader has none of the seven colour properties are swapped for copies on a fallback
 * shader, and the originals are put back on recache or reset.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteAlways]
public class TileLightingCustomizer : MonoBehaviour
{
    /// <summary>
    /// A dark light sets tiles in range to black, or to the map-dark colour, replacing earlier
    /// lights; lights processed after it still add on top.
    /// </summary>
    public bool isDarkLight = false;
    public bool disableLight = false;
    public bool flickerLight = false;
    /// <summary>
    /// When any enabled instance has this set, unlit tiles and all non-tiles take mapDarkColor
    /// instead of white. If several have it, the last one found supplies the colour.
    /// </summary>
    public bool mapDark = false;
    public LayerMask tileLayer;
    
    /// <summary>
    /// Range in tiles by Manhattan distance. tileSize is one tile's world width and sets the grid
    /// cell for both the light and the tiles.
    /// </summary>
    public int tileRange = 4; 
    public float tileSize = 2f; 
    public Color lightColor = Color.white;
    
    public float flickerSpeed = 5f;
    public float flickerMinIntensity = 0.1f;
    public float flickerMaxIntensity = 1.0f;
    
    public Color mapDarkColor = Color.black;

    /// <summary>
    /// Acts as an inspector button: OnValidate runs the reset and clears the flag.
    /// </summary>
    public bool resetAllTexturesNow = false; 

    private List<Renderer> cachedTiles = new List<Renderer>();
    private List<Renderer> cachedNonTiles = new List<Renderer>();
    
    /// <summary>
    /// Original material arrays of tiles whose materials were swapped, keyed by renderer. The first
    /// recorded array is kept until restore.
    /// </summary>
    private Dictionary<Renderer, Material[]> originalMaterials = new Dictionary<Renderer, Material[]>();
    /// <summary>
    /// Every material copy this instance created, destroyed on restore.
    /// </summary>
    private List<Material> materialCopies = new List<Material>();
    
    /// <summary>
    /// Shared by all instances: the scene renderer count, the time of the last count, and the frame
    /// or editor time of the last lighting pass, so one pass serves every light.
    /// </summary>
    private static int globalSceneRendererCount = 0;
    private static float lastRendererCheckTime = 0f;
    private bool needsRecache = true;
    
    private Vector3 lastPosition;
    private static int lastUpdatedFrame = -1;
    private static float lastUpdatedTime = -1f;
    /// <summary>
    /// Set by any instance so the next Update of any instance runs a pass regardless of the
    /// throttle.
    /// </summary>
    private static bool forceFrameUpdate = false;

    private void OnValidate()
    {
        needsRecache = true;
        if (resetAllTexturesNow)
        {
            ResetAllTargetTextures();
            resetAllTexturesNow = false;
        }
        else
        {
            // Inspector edits force a recache and a full pass, so changed settings show at once in
            // the editor.
            UpdateTileLighting(true);
        }
    }
    
    private void OnEnable()
    {
        needsRecache = true;
        // Requests a pass on the next Update of any instance.
        forceFrameUpdate = true;
    }

    private void Update()
    {
        // Counts the scene's renderers at most every 0.5 s of real time. A changed count means
        // renderers were added or removed, so every controller's cache is rebuilt.
        if (Time.realtimeSinceStartup - lastRendererCheckTime > 0.5f)
        {
            lastRendererCheckTime = Time.realtimeSinceStartup;
            int currentCount = FindObjectsOfType<Renderer>().Length;
            if (currentCount != globalSceneRendererCount)
            {
                globalSceneRendererCount = currentCount;
                foreach (TileLightingCustomizer ctrl in FindObjectsOfType<TileLightingCustomizer>()) ctrl.needsRecache = true;
                forceFrameUpdate = true;
                UpdateTileLighting(true); 
            }
        }

        // lastPosition starts at zero, so a light placed anywhere else counts as moved on its
        // first Update.
        bool hasMoved = (transform.position != lastPosition);
        if (hasMoved)
        {
            forceFrameUpdate = true;
            lastPosition = transform.position;
        }

        // Any flickering light triggers a pass attempt every Update, as do moved or forced ones.
        if (hasMoved || flickerLight || forceFrameUpdate)
        {
            bool shouldUpdate = false;
            // A forced request always runs and stamps the frame or time, so other instances skip.
            // Otherwise, in play mode only the first instance to update in a frame runs the pass;
            // in the editor one pass runs per 0.02 s of real time.
            if (forceFrameUpdate)
            {
                shouldUpdate = true;
                forceFrameUpdate = false;
                
                if (Application.isPlaying)
                    lastUpdatedFrame = Time.frameCount;
                else
                    lastUpdatedTime = Time.realtimeSinceStartup;
            }
            else if (Application.isPlaying && Time.frameCount != lastUpdatedFrame) 
            {
                shouldUpdate = true;
                lastUpdatedFrame = Time.frameCount;
            }
            else if (!Application.isPlaying && (Time.realtimeSinceStartup - lastUpdatedTime > 0.02f)) 
            {
                shouldUpdate = true;
                lastUpdatedTime = Time.realtimeSinceStartup;
            }
            
            if (shouldUpdate)
            {
                UpdateTileLighting(false);
            }
        }
    }

    private void RecacheRenderers()
    {
        // Swapped materials are put back and copies destroyed first, so the scan sees each
        // renderer's own materials and copies don't pile up across recaches.
        RestoreAllOriginalMaterials(); 

        cachedTiles.Clear();
        cachedNonTiles.Clear();

        Renderer[] allRenderers = FindObjectsOfType<Renderer>();
        globalSceneRendererCount = allRenderers.Length;

        // Tries shaders that may or may not exist depending on the render pipeline; if none is
        // found, no materials are swapped.
        Shader targetShader = Shader.Find("Universal Render Pipeline/Lit");
        if (targetShader == null) targetShader = Shader.Find("Standard");
        if (targetShader == null) targetShader = Shader.Find("Legacy Shaders/Diffuse");

        foreach (Renderer r in allRenderers)
        {
            // Sprite renderers, and renderers on or under an object with a SpriteController
            // component, go in neither list and are never tinted. The latter also have their
            // property block cleared.
            if (r == null || r is SpriteRenderer) continue;

            if (r.GetComponent("SpriteController") != null || r.GetComponentInParent(System.Type.GetType("SpriteController")) != null)
            {
                r.SetPropertyBlock(null); 
                continue;
            }

            // A renderer is a tile if its own layer or its root's layer is in tileLayer; for
            // example, layer 8 tests bit 1 << 8 = 256 of the mask.
            bool isTileOnLayer = (((1 << r.gameObject.layer) & tileLayer) != 0) || (((1 << r.transform.root.gameObject.layer) & tileLayer) != 0);

            if (isTileOnLayer)
            {
                cachedTiles.Add(r);
                
                Material[] mats = r.sharedMaterials;
                bool needsShaderReplace = false;
                
                // One material lacking every colour property the block sets is enough to swap the
                // renderer's whole array, since the tint would not show on it.
                foreach (Material m in mats)
                {
                    if (m != null && !m.HasProperty("_Color") && !m.HasProperty("_BaseColor") && 
                        !m.HasProperty("_MainColor") && !m.HasProperty("_Tint") && 
                        !m.HasProperty("_TintColor") && !m.HasProperty("_Color0") && !m.HasProperty("_Color1"))
                    {
                        needsShaderReplace = true;
                        break;
                    }
                }
                
                if (needsShaderReplace && targetShader != null)
                {
                    if (!originalMaterials.ContainsKey(r))
                    {
                        originalMaterials[r] = mats;
                    }
                    
                    Material[] newMats = new Material[mats.Length];
                    for (int i = 0; i < mats.Length; i++)
                    {
                        if (mats[i] != null)
                        {
                            // Copies keep the original's properties. The main texture is also
                            // written to _BaseMap, the slot URP Lit reads, so the tile keeps its
                            // texture after the shader change.
                            newMats[i] = new Material(mats[i]);
                            newMats[i].shader = targetShader;
                            materialCopies.Add(newMats[i]);
                            
                            if (mats[i].HasProperty("_MainTex")) 
                            {
                                Texture mainTex = mats[i].GetTexture("_MainTex");
                                if (newMats[i].HasProperty("_MainTex")) newMats[i].SetTexture("_MainTex", mainTex);
                                if (newMats[i].HasProperty("_BaseMap")) newMats[i].SetTexture("_BaseMap", mainTex);
                            }
                        }
                    }
                    r.sharedMaterials = newMats;
                }
            }
            else
            {
                cachedNonTiles.Add(r);
            }
        }

        needsRecache = false;
    }

    public void UpdateTileLighting(bool forceRecache)
    {
        // An empty tile list also forces a rescan, so while no tiles exist every pass rescans the
        // scene.
        if (needsRecache || forceRecache || cachedTiles.Count == 0) 
        {
            RecacheRenderers();
        }

        TileLightingCustomizer[] allControllers = FindObjectsOfType<TileLightingCustomizer>();
        Dictionary<TileLightingCustomizer, float> precomputedIntensities = new Dictionary<TileLightingCustomizer, float>();

        bool activeMapDark = false;
        Color overrideMapColor = Color.black;
        
        foreach (TileLightingCustomizer ctrl in allControllers)
        {
            if (ctrl != null && ctrl.enabled)
            {
                if (ctrl.mapDark) 
                {
                    activeMapDark = true;
                    overrideMapColor = ctrl.mapDarkColor;
                }

                if (ctrl.flickerLight && !ctrl.disableLight)
                {
                    // Each light's phase is offset by its instance ID so lights don't flicker in
                    // step. Four sines at unrelated frequencies average to [-1, 1], which is
                    // mapped to [0, 1] and then to the intensity range; a wave of 0 with limits
                    // 0.1 and 1.0 gives 0.55. Real time keeps flicker running in the editor.
                    float offset = ctrl.GetInstanceID() * 7.13f;
                    float time = Time.realtimeSinceStartup * ctrl.flickerSpeed + offset;
                    float wave = (Mathf.Sin(time * 2.0f) + Mathf.Sin(time * 4.7f) + Mathf.Sin(time * 9.3f) + Mathf.Sin(time * 17.1f)) / 4.0f;
                    
                    float normalizedWave = (wave + 1f) * 0.5f; 
                    precomputedIntensities[ctrl] = Mathf.Lerp(ctrl.flickerMinIntensity, ctrl.flickerMaxIntensity, normalizedWave);
                }
            }
        }

        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        foreach (Renderer r in cachedTiles)
        {
            if (r == null) continue;

            // A tile with no light in range stays white, or takes the map-dark colour.
            Color computedColor = activeMapDark ? overrideMapColor : Color.white;
            bool hasTileLightInfluence = false;

            foreach (TileLightingCustomizer ctrl in allControllers)
            {
                if (ctrl == null || !ctrl.enabled || ctrl.disableLight) continue;

                // Positions round to the nearest grid cell. With tileSize 2, x = 3.2 gives
                // floor(1.6 + 0.5) = 2 and x = -1 gives floor(0) = 0, which is 2 cells apart.
                int tileX = Mathf.FloorToInt(r.bounds.center.x / ctrl.tileSize + 0.5f);
                int tileZ = Mathf.FloorToInt(r.bounds.center.z / ctrl.tileSize + 0.5f);

                int lightTileX = Mathf.FloorToInt(ctrl.transform.position.x / ctrl.tileSize + 0.5f);
                int lightTileZ = Mathf.FloorToInt(ctrl.transform.position.z / ctrl.tileSize + 0.5f);

                int distX = Mathf.Abs(lightTileX - tileX);
                int distZ = Mathf.Abs(lightTileZ - tileZ);
                
                int manhattanDist = distX + distZ;

                if (manhattanDist <= ctrl.tileRange)
                {
                    float currentFlickerMultiplier = 1f;
                    if (ctrl.flickerLight)
                    {
                        if (precomputedIntensities.ContainsKey(ctrl))
                            currentFlickerMultiplier = precomputedIntensities[ctrl];
                    }

                    if (ctrl.isDarkLight)
                    {
                        computedColor = activeMapDark ? overrideMapColor : Color.black;
                        hasTileLightInfluence = true;
                    }
                    else
                    {
                        // Falloff is 1 - d / (range + 1), so it stays above zero inside the range.
                        // With range 4, d = 0, 2 and 4 give 1, 0.6 and 0.2, before the flicker
                        // value scales it.
                        float falloff = 1f - ((float)manhattanDist / (ctrl.tileRange + 1));
                        falloff *= currentFlickerMultiplier;
                        
                        Color influence = new Color(
                            ctrl.lightColor.r * falloff, 
                            ctrl.lightColor.g * falloff, 
                            ctrl.lightColor.b * falloff, 
                            1f
                        );

                        if (activeMapDark)
                        {
                            // Under map dark, a light blends from the map colour toward its own by
                            // the falloff, for example 60% of the way at 0.6.
                            influence = Color.Lerp(overrideMapColor, influence, falloff);
                        }

                        // The first light replaces the base colour and later ones add to it; the
                        // sum is not clamped.
                        if (!hasTileLightInfluence)
                            computedColor = influence;
                        else
                            computedColor += influence;
                            
                        hasTileLightInfluence = true;
                    }
                }
            }

            // Each material slot has its own block, and reading it first keeps other values
            // already set there. All seven colour names are written because the shader may use any
            // of them.
            for (int i = 0; i < r.sharedMaterials.Length; i++)
            {
                r.GetPropertyBlock(propertyBlock, i);
                propertyBlock.SetColor("_Color", computedColor);
                propertyBlock.SetColor("_BaseColor", computedColor);
                propertyBlock.SetColor("_MainColor", computedColor);
                propertyBlock.SetColor("_Tint", computedColor);
                propertyBlock.SetColor("_TintColor", computedColor);
                propertyBlock.SetColor("_Color0", computedColor);
                propertyBlock.SetColor("_Color1", computedColor);
                r.SetPropertyBlock(propertyBlock, i);
            }
        }

        // Non-tiles are reset to white, or the map-dark colour, on every pass.
        foreach (Renderer r in cachedNonTiles)
        {
            if (r == null) continue;
            
            for (int i = 0; i < r.sharedMaterials.Length; i++)
            {
                r.GetPropertyBlock(propertyBlock, i);
                
                Color col = activeMapDark ? overrideMapColor : Color.white;
                
                propertyBlock.SetColor("_Color", col);
                propertyBlock.SetColor("_BaseColor", col);
                propertyBlock.SetColor("_MainColor", col);
                propertyBlock.SetColor("_Tint", col);
                propertyBlock.SetColor("_TintColor", col);
                propertyBlock.SetColor("_Color0", col);
                propertyBlock.SetColor("_Color1", col);
                r.SetPropertyBlock(propertyBlock, i);
            }
        }
    }

    private void RestoreAllOriginalMaterials()
    {
        foreach (KeyValuePair<Renderer, Material[]> kvp in originalMaterials)
        {
            if (kvp.Key != null && kvp.Value != null)
            {
                kvp.Key.sharedMaterials = kvp.Value;
            }
        }
        originalMaterials.Clear();
        // The copies are no longer on any renderer.
        foreach (Material m in materialCopies) DestroyImmediate(m);
        materialCopies.Clear();
    }

    /// <summary>
    /// Restores this instance's swapped materials, then clears the property block of every renderer
    /// in the scene, including tint written by other instances, and flags a recache.
    /// </summary>
    public void ResetAllTargetTextures()
    {
        RestoreAllOriginalMaterials();
        
        Renderer[] allRenderers = FindObjectsOfType<Renderer>();
        
        foreach (Renderer r in allRenderers)
        {
            if (r != null)
            {
                r.SetPropertyBlock(null);
            }
        }
        needsRecache = true;
    }

    /// <summary>
    /// Disabling any instance removes tint across the whole scene.
    /// </summary>
    private void OnDisable()
    {
        ResetAllTargetTextures();
    }
}
