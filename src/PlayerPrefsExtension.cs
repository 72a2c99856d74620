/*
 * Stores booleans as ints, 1 for true and 0 for false. Reading treats any stored value other than
 * 1 as false.
 */
using UnityEngine;

public static class PlayerPrefsExtension
{
    public static void SetBool(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
        PlayerPrefs.Save();
    }
    public static bool GetBool(string key, bool defaultValue = false)
    {
        return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
    }
}
