using UnityEngine;

public class FirstPrizeSpriteScript : MonoBehaviour
{
    [SerializeField] private Sprite[] sprites = new Sprite[16]; // Array to store sprites for different directions
    [SerializeField] private Transform cameraTransform;         // Transform representing the camera
    [SerializeField] private Transform bodyTransform;           // Transform representing the object this sprite belongs to

    private SpriteRenderer spriteRenderer;                      // Renderer to update the sprite

    private void Start()
    {
        InitializeComponents();
    }

    private void Update()
    {
        if (spriteRenderer == null)
        {
            // The lookup is retried every frame until a SpriteRenderer exists.
            InitializeComponents();
        }

        UpdateSprite();
    }

    /// <summary>
    /// Initializes the SpriteRenderer object.
    /// </summary>
    private void InitializeComponents()
    {
        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
    }

    /// <summary>
    /// Updates the sprite based on the relative angle of the camera to the body.
    /// </summary>
    private void UpdateSprite()
    {
        if (cameraTransform == null || bodyTransform == null || spriteRenderer == null)
            return;

        if (sprites == null || sprites.Length == 0)
            return; // Nothing to update if sprites are missing

        // Calculate vector from the body to the camera
        Vector3 directionToCamera = cameraTransform.position - bodyTransform.position;

        // Calculate angle (in degrees) between 0-360, in 22.5 degree steps
        float angleInSteps = 
            (Mathf.Repeat(Mathf.Atan2(directionToCamera.z, directionToCamera.x) * Mathf.Rad2Deg + bodyTransform.eulerAngles.y, 360f) / 22.5f);

        // The angle is wrapped to 0 to 360 and split into 22.5-degree sectors. For example, 350
        // gives 15.56, which rounds to 16 and wraps to 0 below.
        int spriteIndex = Mathf.RoundToInt(angleInSteps);
        spriteIndex %= 16;

        if (spriteIndex < 0)
        {
            spriteIndex += 16;
        }

        // Update sprite if index is valid
        if (spriteIndex < sprites.Length)
        {
            spriteRenderer.sprite = sprites[spriteIndex];
        }
    }
}
