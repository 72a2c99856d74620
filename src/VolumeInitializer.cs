/*
 * Before the splash screen, sets global volume from the saved "Volume" value divided by 9, with a
 * default of 9, which is full volume.
 */
using UnityEngine;
public static class VolumeInitializer
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    static void InitializeVolume()
    {
        AudioListener.volume = Mathf.Clamp01(PlayerPrefs.GetFloat("Volume", 9.0f) / 9);
    }
}
