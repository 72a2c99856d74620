/*
 * Gauge is a circle slider that plays its animator's activate or deactivate state on show and
 * hide. On a successful hide it waits 1.2 seconds, unregisters itself from GaugeManager and
 * destroys its GameObject.
 */
using System.Collections;
using UnityEngine;

public class Gauge : CircleSlider
{
    GaugeManager Manager
    {
        get
        {
            return GaugeManager.Instance;
        }
    }
    Animator gaugeAnimator;
    public Animator GaugeAnimator
    {
        get
        {
            if (gaugeAnimator != null)
                return gaugeAnimator;

            // If no child Animator exists, the cache stays null and the search repeats on every
            // access.
            return gaugeAnimator = GetComponentInChildren<Animator>();
        }
    }

    public const string activateAnim = "GaugeActivate";
    public const string deactivateAnim = "GaugeDeactivate";
    protected override void OnShow(Sprite iconSprite, float showTime)
    {
        if (GaugeAnimator != null)
            GaugeAnimator.Play(activateAnim);
    }

    protected override bool OnHide()
    {
        if (GaugeAnimator != null)
            GaugeAnimator.Play(deactivateAnim);

        if (!gameObject.activeSelf)
            return false;

        // Returning false leaves the gauge alive when the manager's required object is disabled.
        if (Manager != null && Manager.requiredEnabledObject != null && !Manager.requiredEnabledObject.activeSelf)
            return false;

        StartCoroutine(Animation());
        return true;
    }

    IEnumerator Animation()
    {
        yield return new WaitForSeconds(1.2f);

        // Passing false stops ClearGauge from calling Hide on this gauge a second time.
        if (Manager != null)
            Manager.Remove(this, false);

        Destroy(gameObject);
    }
}
