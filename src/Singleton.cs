using UnityEngine;

/// <summary>
/// Base for components that live once in the scene. Instance is the live one, or a new GameObject
/// carrying T when the scene has none.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    public static T Instance
    {
        get
        {
            // Searched on every access, so a destroyed instance is never handed out.
            T instance = FindObjectOfType<T>();
            if (instance == null)
            {
                instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instance;
        }
    }
}
