using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class GaugeManager : MonoBehaviour
{
    static GaugeManager instance;
    public static GaugeManager Instance
    {
        get
        {
            // Searches the scene on every access and overwrites the stored field, so this returns
            // null once no manager exists.
            instance = FindObjectOfType<GaugeManager>();
            return instance;
        }
    }
    AdditionalGameCustomizer Customizer
    {
        get
        {
            return AdditionalGameCustomizer.Instance;
        }
    }
    [SerializeField]
    int maxSlidersAmount = 7;
    [SerializeField]
    CircleSlider sliderPref;

    public Dictionary<string, CircleSlider> activeSliders = new();
    Dictionary<string, Coroutine> activeTickRoutines = new();
    public GameObject requiredEnabledObject;
    public static Action<CircleSlider> OnGaugeActivated;
    public static Action<CircleSlider> OnGaugeDeactivated;
    

    #region Gauge instance management 
    /// <summary>
    /// Creates and activates the gauge slider.
    /// </summary>
    public Gauge CreateGaugeInstance(Sprite icon, float totalTime, string gaugeName)
    {
        return CreateSlider<Gauge>(icon, totalTime, gaugeName);
    }
    /// <summary>
    /// [Obsolete] It is recommended to use CreateGaugeInstance(icon, totalTime, gaugeName) instead of this method.
    /// </summary>
    [Obsolete("It is recommended to use CreateGaugeInstance(icon, totalTime, gaugeName) instead of this method.")]
    public Gauge CreateGaugeInstance(Sprite icon, float totalTime)
    {
        return CreateSlider<Gauge>(icon, totalTime);
    }

    /// <summary>
    /// Can create an instance with custom script, which derives the CircleSlider class
    /// </summary>
    public T CreateSlider<T>(Sprite icon, float totalTime, string sliderName = "") where T : CircleSlider
    {
        if (sliderName == "")
            sliderName = "Unnamed Gauge";

        // When full, null is returned and no name is reserved; callers must handle null.
        if (activeSliders.Count >= maxSlidersAmount)
        {
            Debug.LogWarning("Can't create slider: " + sliderName + "Maximum capacity reached: " + maxSlidersAmount);
            return null;
        }

        string sliderNameFinal = HandleDuplicateName(sliderName);
        var prefabSlider = Instantiate(sliderPref, transform);
        // The prefab's component is swapped for T: references are copied over, then only the
        // original component is destroyed, not the GameObject.
        var slider = prefabSlider.gameObject.AddComponent<T>();
        slider.CopyReferencesFrom(prefabSlider);
        Destroy(prefabSlider);
        // The GameObject name must equal the dictionary key, because Remove looks sliders up by
        // that name.
        slider.name = sliderNameFinal;
        slider.Show(icon, totalTime);
        activeSliders.Add(sliderNameFinal, slider);

        OnGaugeActivated?.Invoke(slider);

        return slider;
    }

    /// <summary>
    /// Creates an instance of Gauge and ticks it down to 0 from the specified time. The input can be any number including negative.
    /// </summary>
    /// <param name="gaugeName">If this name matches a currently active Gauge, that Gauge will be updated instead of making a new one.</param>
    /// <param name="icon">Icon of the Gauge that is displayed to the player, typically of the ability the timer is for.</param>
    /// <param name="target">Target the initial Gauge, use null if you wish to create new Gauge by this Coroutine.</param>
    /// <param name="OnTimerEnd">Delegate that will fire once the timer ends and Gauge for it is destroyed.</param>
    public CircleSlider Tick(float time, string gaugeName, Sprite icon, CircleSlider target = null, Action OnTimerEnd = null)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogWarning("Can't activate the tick coroutine while the gauge manager isn't active!");
            return null;
        }

        // Negative input is mirrored, so -3 ticks for 3 seconds.
        time = Mathf.Abs(time);
        // Keyed by the name the slider gets, so a repeated call finds it.
        if (gaugeName == "")
            gaugeName = "Unnamed Gauge";

        try
        {
            // Stops any running tick for this name but keeps the slider, so a repeated call
            // restarts the existing gauge and the Add below finds no duplicate key.
            ClearGauge(gaugeName, false, false);

            if (!activeSliders.ContainsKey(gaugeName))
            {
                target = CreateGaugeInstance(icon, time, gaugeName);

                if (target == null)
                {
                    Debug.LogWarning("Cannot create gauge: " + gaugeName);
                    return null;
                }
            }
            else if (activeSliders[gaugeName] != null)
            {
                target = activeSliders[gaugeName];

                if (!target.Activated)
                    target.Show(icon, time);
            }

            activeTickRoutines.Add(gaugeName, StartCoroutine(TickCoroutine(time, gaugeName, target, OnTimerEnd)));
        }
        catch (Exception e)
        {
            Debug.LogWarning("Can't start tick coroutine: " + e.Message);
        }

        return target;
    }

    IEnumerator TickCoroutine(float time, string gaugeName, CircleSlider target, Action OnTimerEnd = null)
    {
        // With gauges switched off, the slider is neither updated nor hidden.
        if (Customizer.Gauges)
        {
            float totalTime = time;
            while (time > 0)
            {
                time -= Time.deltaTime;

                if (target != null)
                    target.Set(totalTime, time);

                yield return null; // wait for next frame.
            }

            if (target != null)
                target.Hide();
        }
        else
        {
            // Zero time skips every yield, so the callback runs inside StartCoroutine, before Tick
            // returns.
            if (time > 0)
                yield return new WaitForSeconds(time);
        }

        OnTimerEnd?.Invoke();
        // Only the tick entry is dropped; the slider stays in activeSliders until removed, which
        // Gauge does after its hide delay.
        ClearGauge(gaugeName, false, false);
    }

    /// <summary>
    /// Cancels the Gauge early and removes it.
    /// </summary>
    /// <param name="hide">Whether the gauge slider should instantly hide.</param>
    public void RemoveGauge(string gaugeName, bool hide = true)
    {
        if (!activeSliders.ContainsKey(gaugeName))
        {
            Debug.LogWarning("Can't find gauge for removal with following name: " + gaugeName);
            return;
        }

        var slider = activeSliders[gaugeName];
        // Listeners run while the slider is still registered.
        OnGaugeDeactivated?.Invoke(slider);
        ClearGauge(gaugeName, true, hide);
    }

    /// <summary>
    /// Cancels the Gauge early and removes it.
    /// </summary>
    /// <param name="hide">Whether the gauge slider should instantly hide.</param>
    public void Remove(CircleSlider slider, bool hide = true)
    {
        RemoveGauge(slider.gameObject.name, hide);
    }

    /// <summary>
    /// A taken name gets a counter suffix: "Dash" becomes "Dash (1)", then "Dash (2)".
    /// </summary>
    public string HandleDuplicateName(string baseName)
    {
        string newName = baseName;
        int counter = 1;

        while (activeSliders.ContainsKey(newName))
        {
            newName = $"{baseName} ({counter})";
            counter++;
        }

        return newName;
    }

    public bool AnyGaugeActive()
    {
        foreach (var gauge in activeSliders.Values)
        {
            // Null entries, including destroyed sliders, are skipped.
            if (gauge != null && gauge.Activated)
                return true;
        }
        return false;
    }

    public void ClearGauge(string gaugeName,  bool removeFromActive, bool hide)
    {
        if (removeFromActive && activeSliders.ContainsKey(gaugeName))
        {
            if (activeSliders[gaugeName] != null && hide)
                activeSliders[gaugeName].Hide();

            activeSliders.Remove(gaugeName);
        }

        // Runs whatever removeFromActive is, so any tick for the name stops.
        if (activeTickRoutines.ContainsKey(gaugeName))
        {
            StopCoroutine(activeTickRoutines[gaugeName]);
            activeTickRoutines.Remove(gaugeName);
        }
    }
    #endregion
}
