/*
 * Holds one light's colour, intensity and radius, and notifies the scene's LightingManager only
 * when one of them, or the position, changes.
 */
using UnityEngine;

public class LightSource : MonoBehaviour
{
    [SerializeField] private bool flicker = false;
    public Color color = Color.white;
    public float intensity = 1f;
    public float radius = 32f;
    [SerializeField] private float flickerSpeed = 10f;
    public float flickerMin = 28f;
    public float flickerMax = 36f;
    private LightingManager manager;
    private Vector3 lastPosition;
    private Color lastColor;
    private float lastIntensity;
    private float lastRadius;

    void Start()
    {
        manager = FindObjectOfType<LightingManager>();
        lastPosition = transform.position;
        lastColor = color;
        lastIntensity = intensity;
        lastRadius = radius;
    }

    void LateUpdate()
    {
        if (flicker)
        {
            float noise = Mathf.PerlinNoise(Time.time * flickerSpeed, 0);
            // Perlin noise scrolled by time gives a smooth radius between flickerMin and
            // flickerMax; Lerp clamps its factor.
            radius = Mathf.Lerp(flickerMin, flickerMax, noise);
        }

        // Compares against values cached at the last notification, so a steady light causes no
        // manager work.
        bool changed = transform.position != lastPosition ||
                       color != lastColor ||
                       !Mathf.Approximately(intensity, lastIntensity) ||
                       !Mathf.Approximately(radius, lastRadius);

        if (changed)
        {
            // Does nothing when no manager was found at Start.
            manager?.MarkLightsDirty();

            lastPosition = transform.position;
            lastColor = color;
            lastIntensity = intensity;
            lastRadius = radius;
        }
    }
}
