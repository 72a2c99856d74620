/*
 * Fills the resolution dropdown with "width × height" labels from the Options list. It then
 * selects the saved index, or by default the entry matching the current screen resolution.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System.Linq;

public class ResolutionHandling : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown resolutionDropdown;

    void Start()
    {

        Resolution[] resolutions = Singleton<Options>.Instance.resolutions;

        List<string> resolutionOptions = resolutions
            .Select(r => $"{r.width} × {r.height}")
            .ToList();

        resolutionDropdown.ClearOptions();
        resolutionDropdown.AddOptions(resolutionOptions);

        int currentResolutionIndex = System.Array.FindIndex(resolutions, r =>
            r.width == Screen.currentResolution.width &&
            r.height == Screen.currentResolution.height);

        int savedIndex = PlayerPrefs.GetInt("Resolution", currentResolutionIndex);

        // FindIndex gives -1 when no entry matches the screen. The clamp turns that, or a saved
        // index past the end, into a valid position such as 0.
        resolutionDropdown.value = Mathf.Clamp(savedIndex, 0, resolutionOptions.Count - 1);
        resolutionDropdown.RefreshShownValue();

       
    }
}
