/*
 * Gives each surface one material from the list for its first set flag, checked in the order
 * floor, wall, ceiling, window, door, chalkboard, poster. The chosen index per category is static:
 * the first object of a category draws it at random and every later one reuses it, so all surfaces
 * of a category match. A static sceneLoaded handler resets all indices to -1, so each loaded scene
 * draws anew.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RandomizedTextures : MonoBehaviour
{
    public bool isWindow;
    public bool isCeiling;
    public bool isWall;
    public bool isFloor;
    public bool isDoor;
    public bool isChalkboard;
    public bool isPoster;

    public Material[] windowMaterials;
    public Material[] ceilingMaterials;
    public Material[] wallMaterials;
    public Material[] floorMaterials;
    public Material[] doorMaterials;
    public Material[] chalkboardMaterials;
    public Material[] posterMaterials;

    private Renderer objectRenderer;

    private static int chosenWindowIdx = -1;
    private static int chosenCeilingIdx = -1;
    private static int chosenWallIdx = -1;
    private static int chosenFloorIdx = -1;
    private static int chosenDoorIdx = -1;
    private static int chosenChalkboardIdx = -1;
    private static int chosenPosterIdx = -1;

    private static bool isSubscribedToSceneLoad = false;

    void Awake()
    {
        objectRenderer = GetComponent<Renderer>();
        
        // The static flag keeps the shared handler from being added once per instance.
        if (!isSubscribedToSceneLoad)
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            isSubscribedToSceneLoad = true;
        }
    }

    void Start()
    {
        if (objectRenderer == null) return;
        ApplySharedMaterial();
    }

    void ApplySharedMaterial()
    {
        // A flag with an empty array falls through to the next category, so an object with isWall
        // and an empty floor list still gets a wall material.
        if (isFloor && floorMaterials.Length > 0)
        {
            // -1 means not yet drawn; the index comes from the first object's array length and
            // later objects use it on their own arrays.
            if (chosenFloorIdx == -1) chosenFloorIdx = Random.Range(0, floorMaterials.Length);
            objectRenderer.material = floorMaterials[chosenFloorIdx];
        }
        else if (isWall && wallMaterials.Length > 0)
        {
            if (chosenWallIdx == -1) chosenWallIdx = Random.Range(0, wallMaterials.Length);
            objectRenderer.material = wallMaterials[chosenWallIdx];
        }
        else if (isCeiling && ceilingMaterials.Length > 0)
        {
            if (chosenCeilingIdx == -1) chosenCeilingIdx = Random.Range(0, ceilingMaterials.Length);
            objectRenderer.material = ceilingMaterials[chosenCeilingIdx];
        }
        else if (isWindow && windowMaterials.Length > 0)
        {
            if (chosenWindowIdx == -1) chosenWindowIdx = Random.Range(0, windowMaterials.Length);
            objectRenderer.material = windowMaterials[chosenWindowIdx];
        }
        else if (isDoor && doorMaterials.Length > 0)
        {
            if (chosenDoorIdx == -1) chosenDoorIdx = Random.Range(0, doorMaterials.Length);
            objectRenderer.material = doorMaterials[chosenDoorIdx];
        }
        else if (isChalkboard && chalkboardMaterials.Length > 0)
        {
            if (chosenChalkboardIdx == -1) chosenChalkboardIdx = Random.Range(0, chalkboardMaterials.Length);
            objectRenderer.material = chalkboardMaterials[chosenChalkboardIdx];
        }
        else if (isPoster && posterMaterials.Length > 0)
        {
            if (chosenPosterIdx == -1) chosenPosterIdx = Random.Range(0, posterMaterials.Length);
            objectRenderer.material = posterMaterials[chosenPosterIdx];
        }
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        chosenWindowIdx = -1; 
        chosenCeilingIdx = -1; 
        chosenWallIdx = -1; 
        chosenFloorIdx = -1; 
        chosenDoorIdx = -1; 
        chosenChalkboardIdx = -1; 
        chosenPosterIdx = -1;
    }

    /// <summary>
    /// Destroying any one instance removes the shared handler; the next Awake to run adds it again.
    /// </summary>
    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        isSubscribedToSceneLoad = false;
    }
}
