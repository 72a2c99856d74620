using UnityEngine;
#if UNITY_STANDALONE_WIN
using System.Runtime.InteropServices;
#endif

public static class Sych
{
    [System.Flags]
    public enum MessageBoxType : uint
    {
        MB_OK = 0x00000000,
        MB_ICONWARNING = 0x00000030
    }

#if UNITY_STANDALONE_WIN
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBox(System.IntPtr hWnd, string text, string caption, uint type);
#endif

    /// <summary>
    /// Locked hides the cursor; unlocked frees and shows it.
    /// </summary>
    public static void SetCursorLock(bool locked)
    {
        Cursor.lockState = locked ? CursorLockMode.Locked : CursorLockMode.None;
        Cursor.visible = !locked;
    }

    /// <summary>
    /// A Windows message box; on other platforms the text goes to the log as a warning.
    /// </summary>
    public static void ShowWindowsMessageBox(string text, string caption, uint type)
    {
#if UNITY_STANDALONE_WIN
        MessageBox(System.IntPtr.Zero, text, caption, type);
#else
        Debug.LogWarning(text);
#endif
    }

    /// <summary>
    /// Casts from the main camera through the screen centre and returns the nearest hit whose
    /// object and parents carry no IgnoreInGameRaycast.
    /// </summary>
    public static bool ScreenCenterRaycast(out RaycastHit hit)
    {
        hit = default(RaycastHit);

        Camera camera = Camera.main;
        if (camera == null)
            return false;

        Ray ray = camera.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0f));
        RaycastHit[] hits = Physics.RaycastAll(ray);
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        foreach (RaycastHit candidate in hits)
        {
            if (candidate.collider.GetComponentInParent<IgnoreInGameRaycast>() == null)
            {
                hit = candidate;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when the screen-centre raycast hits an object with the tag within maxDistance.
    /// </summary>
    public static bool ScreenRaycastMatchesTag(string tag, out RaycastHit hit, float maxDistance)
    {
        return ScreenCenterRaycast(out hit) && hit.distance <= maxDistance && hit.transform.CompareTag(tag);
    }

    /// <summary>
    /// T on the first object with the tag, or null when there is no such object or component.
    /// </summary>
    public static T GetComponentByTag<T>(string tag) where T : Component
    {
        GameObject taggedObject = GameObject.FindWithTag(tag);
        return taggedObject != null ? taggedObject.GetComponent<T>() : null;
    }

    public static bool IsWithinDistanceFrom(Transform target, Transform from, float distance)
    {
        return Vector3.Distance(target.position, from.position) <= distance;
    }
}
