using UnityEngine;

public class EntranceScript : MonoBehaviour
{
    /// <summary>
    /// The wall that blocks this exit once it has been reached.
    /// </summary>
    [SerializeField]
    private GameObject wall;

    public void Enable()
    {
        if (wall != null)
        {
            wall.SetActive(true);
        }
    }
}
