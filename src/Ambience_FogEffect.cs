/*
 * Switches scene fog on from the serialized settings once the counter text contains "2/7" or the
 * math machine reports a wrong answer. Nothing here ever switches the fog back off.
 */
using UnityEngine;
using TMPro;

public class Ambience_FogEffect : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI oldCounter;

    [SerializeField] private bool useFog = true;
    [SerializeField] private float fogDensity = 0.05f;
    [SerializeField] private Color fogColor = Color.gray;
    [SerializeField] private FogMode fogMode = FogMode.ExponentialSquared;

    public MathMachineScript mathMachine;

    private void Update()
    {
        // Without a counter, the math machine alone cannot trigger fog.
        if (oldCounter == null)
        {
            return;
        }

        if (oldCounter.text.Contains("2/7") ||
            (mathMachine != null && mathMachine.wrong))
        {
            EnableAndAdjustFog();
        }
    }

    private void EnableAndAdjustFog()
    {
        RenderSettings.fog = useFog;
        RenderSettings.fogMode = fogMode;
        RenderSettings.fogColor = fogColor;
        RenderSettings.fogDensity = fogDensity;
    }
}
