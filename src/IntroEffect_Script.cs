/*
 * Shows an intro screen at start with a random tip, holds it for 2.5 seconds, then fades the
 * screen and its three texts together to transparent over fadeDuration and turns the screen off.
 * If any of the four UI references is missing, it logs an error and does nothing, and introEnabled
 * false just hides the screen. Only alpha changes; each color is copied once before the fade, so
 * its RGB stays as set.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class IntroEffect_Script : MonoBehaviour
{
    /// <summary>
    /// Keep the Bool checked if you want the intro screen to show; unchecked hides it.
    /// </summary>
    public bool introEnabled = true; 
    public float fadeDuration = 1.5f; 
    public Image actScreen; 
    public TextMeshProUGUI actText; 
    public TextMeshProUGUI actDescription; 
    public TextMeshProUGUI actTips;
    public string[] tipList; 

    void Start()
    {
        if (actScreen == null || actText == null || actDescription == null || actTips == null)
        {
            Debug.LogError("Chill, lil bro, you did not assign this, what were you thinking?", this);
            return;
        }

        if (introEnabled == true)
        {
            if (tipList != null && tipList.Length > 0)
            {
                // The integer Random.Range excludes its upper bound, so the index runs from 0 to
                // Length - 1.
                int randomTipNumber = Random.Range(0, tipList.Length);
                actTips.text = tipList[randomTipNumber];
            }
            else
            {
                actTips.text = "";
            }

            actScreen.gameObject.SetActive(true);
            StartCoroutine(FadeRoutine());
        }
        else
        {
            actScreen.gameObject.SetActive(false);
        }
    }

    private IEnumerator FadeRoutine()
    {
        yield return new WaitForSeconds(2.5f);

        float elapsedTime = 0f;
        
        Color screenColor = actScreen.color;
        Color textColor = actText.color;
        Color descColor = actDescription.color;
        Color tipColor = actTips.color;

        // The fade starts from 250/255 rather than from each element's current alpha.
        float startAlpha = 250f / 255f;
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            
            // Example: with fadeDuration 1.5, at 0.75 seconds the alpha is about 0.49.
            float currentAlpha = Mathf.Lerp(startAlpha, 0f, elapsedTime / fadeDuration);

            screenColor.a = currentAlpha;
            actScreen.color = screenColor;

            textColor.a = currentAlpha;
            actText.color = textColor;

            descColor.a = currentAlpha;
            actDescription.color = descColor;

            tipColor.a = currentAlpha;
            actTips.color = tipColor;

            yield return null; 
        }

        // Setting zero here also covers a fadeDuration of zero or less, where the loop never runs.
        screenColor.a = 0f;
        actScreen.color = screenColor;

        textColor.a = 0f;
        actText.color = textColor;

        descColor.a = 0f;
        actDescription.color = descColor;

        tipColor.a = 0f;
        actTips.color = tipColor;

        actScreen.gameObject.SetActive(false);
    }
}
