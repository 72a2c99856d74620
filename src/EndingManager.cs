/*
 * Switches scenes on request: LoadSecretEnding and LoadNormalResults each load the scene named in
 * their serialized field, a name the Inspector can override.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndingManager : MonoBehaviour
{
    [SerializeField] private string secretEndingScene = "SecretEnding";
    [SerializeField] private string normalResultsScene = "Results";

    public void LoadSecretEnding()
    {
        SceneManager.LoadScene(secretEndingScene);
    }

    public void LoadNormalResults()
    {
        SceneManager.LoadScene(normalResultsScene);
    }
}
