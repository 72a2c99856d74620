/*
 * Binds one settings control to a saved preference named OptionName. Start works out whether the
 * object carries a Slider, Toggle or TMP_Dropdown, loads the stored value into it and subscribes
 * the matching ChangeOption overload. Each overload saves the change and, for a few known names,
 * applies it through the Options singleton.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;



public class OptionIndex : MonoBehaviour
{
    [SerializeField] private string OptionName;

    private OptionType OptionType;


    private void Start()
    {
        // The controls are checked in this order, so an object with both a Slider and a Toggle is
        // treated as a slider.
        if(GetComponent<Slider>() != null)
        {
            OptionType = OptionType.Slider;
        }
        else if(GetComponent<Toggle>() != null)
        {
            OptionType = OptionType.Toggle;
        }
        else if(GetComponent<TMP_Dropdown>() != null)
        {
            OptionType = OptionType.Dropdown;
        }

        switch (OptionType)
        {
            case OptionType.Toggle:

                var toggle = GetComponent<Toggle>();
                toggle.isOn = PlayerPrefsExtension.GetBool(OptionName);
                toggle.onValueChanged.AddListener(ChangeOption);
                break;
            case OptionType.Slider:

                var slider = GetComponent<Slider>();
                // -999 marks a missing key: on first run the slider's inspector value is saved as
                // the default before being read back.
                if(PlayerPrefs.GetFloat(OptionName, -999) == -999)
                {
                    PlayerPrefs.SetFloat(OptionName, slider.value);
                }
                slider.value = PlayerPrefs.GetFloat(OptionName);
                slider.onValueChanged.AddListener(ChangeOption);
                break;
            case OptionType.Dropdown:

                var dropdown = GetComponent<TMP_Dropdown>();
                // Falls back to the dropdown's current selection when no index is saved.
                dropdown.value = PlayerPrefs.GetInt(OptionName, dropdown.value);
                dropdown.RefreshShownValue();

                dropdown.onValueChanged.AddListener(ChangeOption);
                break;
        }
    }

    public void ChangeOption(bool value)
    {
        PlayerPrefsExtension.SetBool(OptionName, value);

        if (OptionName == "VSync")
        {
            OptionApplier.SetVSync(value ? 1 : 0);
        }
        else if (OptionName == "Fullscreen")
        {
            OptionApplier.SetFullscreen(value);
        }
        else if (OptionName == "RunInBackground")
        {
            OptionApplier.SetRunInBackground(value);
        }
    }

    public void ChangeOption(float value)
    {
        if (OptionName == "Volume")
        {
            // Divides by 9 and clamps, so a slider value of 4.5 gives 0.5 and anything from 9 up
            // gives 1. The raw slider value is what gets saved.
            float normalizedVolume = Mathf.Clamp01(value / 9);
            OptionApplier.SetVolume(normalizedVolume);
            PlayerPrefs.SetFloat(OptionName, value);
            PlayerPrefs.Save();
        }
        else
        {
            PlayerPrefs.SetFloat(OptionName, value);
            PlayerPrefs.Save();
        }
    }

    public void ChangeOption(int index)
    {
        if (OptionName == "Resolution")
        {
            OptionApplier.SetResolution(index);
        }

        PlayerPrefs.SetInt(OptionName, index);
        PlayerPrefs.Save();
    }

    private Options OptionApplier => Singleton<Options>.Instance;
}
