/*
 * Starts the boss fight once, when the assigned player object enters this trigger. It enables
 * nullGameObject, noExitForYou and extraObjectsToEnable, starts the boss audio, hides the stamina,
 * notebook counter and item slot objects, sets the scene's ambient light, and destroys itself.
 * Unassigned fields are skipped.
 */
using UnityEngine;

public class bossFightTrigger : MonoBehaviour
{
    public GameObject player;
    public GameObject nullGameObject;
    public AudioSource nullAudioSource;
    public AudioSource bossStartAudioSource;
    public GameObject noExitForYou;
    public GameObject[] extraObjectsToEnable;
    public Color targetAmbienceColor = Color.white;
    public GameObject stamina;
    public GameObject notebookCounter;
    public GameObject itemSlots;
    public AudioClip bossNullStart;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject == player)
        {
            // The collider is disabled first because Destroy only takes effect at the end of the
            // frame, and until then another contact could run this again.
            Collider myCol = GetComponent<Collider>();
            if (myCol != null) myCol.enabled = false;

            if (nullGameObject != null) nullGameObject.SetActive(true);
            if (noExitForYou != null) noExitForYou.SetActive(true);

            if (extraObjectsToEnable != null)
            {
                foreach (GameObject extraObject in extraObjectsToEnable)
                {
                    if (extraObject != null) extraObject.SetActive(true);
                }
            }

            // The clip is assigned and played only when both nullAudioSource and bossNullStart are
            // set.
            if (nullAudioSource != null && bossNullStart != null)
            {
                nullAudioSource.clip = bossNullStart;
                nullAudioSource.Play();
            }
            
            if (bossStartAudioSource != null)
            {
                bossStartAudioSource.Play();
            }

            if (stamina != null) stamina.SetActive(false);
            if (notebookCounter != null) notebookCounter.SetActive(false);
            if (itemSlots != null) itemSlots.SetActive(false);

            RenderSettings.ambientLight = targetAmbienceColor;

            Destroy(gameObject);
        }
    }
}
