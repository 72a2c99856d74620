using UnityEngine;

/// <summary>
/// Applies the settings chosen in the options menu.
/// </summary>
public class Options : Singleton<Options>
{
    /// <summary>
    /// The screen's resolutions; the resolution dropdown lists them in this order.
    /// </summary>
    public Resolution[] resolutions;

    private void Awake()
    {
        resolutions = Screen.resolutions;
    }

    public void SetVSync(int count)
    {
        QualitySettings.vSyncCount = count;
    }

    public void SetFullscreen(bool fullscreen)
    {
        Screen.fullScreen = fullscreen;
    }

    public void SetRunInBackground(bool runInBackground)
    {
        Application.runInBackground = runInBackground;
    }

    public void SetVolume(float volume)
    {
        AudioListener.volume = volume;
    }

    public void SetResolution(int index)
    {
        // An index outside the list (for instance with no resolutions known) changes nothing.
        if (resolutions == null || index < 0 || index >= resolutions.Length)
            return;

        Resolution resolution = resolutions[index];
        Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
    }
}
