/*
 * Trigger components that react to a collider tagged "Player". The exit trigger loads an ending
 * once enough notebooks are collected, the near-exit trigger counts finale exits, and the
 * rule-free zone refills stamina. Other triggers reset faculty guilt or play a hint line. Script
 * plays its clip once and crashes the build if playback ends early.
 */
using UnityEngine;
using UnityEngine.Diagnostics;
using UnityEngine.SceneManagement;
using UnityEngine.UI;



public class ExitTriggerScript : MonoBehaviour
{
    private EndingManager em;
    private GameControllerScript gc;
    private void Start()
    {
        gc = FindObjectOfType<GameControllerScript>();
        em = FindObjectOfType<EndingManager>();
    }
    private void OnTriggerEnter(Collider other)
    {
        if (gc.notebooks >= gc.maxNotebooks & other.gameObject.CompareTag("Player"))
        {
            // The secret ending wins when failed notebooks also reach the maximum or the NoYCTP
            // option is on; otherwise normal results load.
            if (gc.failedNotebooks >= gc.maxNotebooks || AdditionalGameCustomizer.Instance.NoYCTP)
            {
                em.LoadSecretEnding();
                return;
            }
            em.LoadNormalResults();
        }
    }
}
public class FacultyTriggerScript : MonoBehaviour
{
    private PlayerScript ps;
    private void Start()
    {
        ps = Sych.GetComponentByTag<PlayerScript>("Player");
    }
    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            // Runs on every physics step the player stays inside.
            ps.ResetGuilt("faculty", 1f);
        }
    }
}
public class NearExitTriggerScript : MonoBehaviour
{
    [SerializeField]
    private EntranceScript es;
    private GameControllerScript gc;
    private void Start()
    {
        gc = FindObjectOfType<GameControllerScript>();
    }
    private void OnTriggerEnter(Collider other)
    {
        // Counting stops after three exits, and deactivating the object below makes each trigger
        // count once.
        if (gc.exitsReached < 3 & gc.finaleMode & other.CompareTag("Player"))
        {
            gc.ExitReached();
            es.Enable();
            if (gc.baldiScrpt.isActiveAndEnabled)
            {
                // Baldi hears this trigger's position, passing the value 8, only if his script is
                // active.
                gc.baldiScrpt.Hear(transform.position, 8f);
            }
            gameObject.SetActive(false);
        }
    }
}
public class NeedMoreScript : MonoBehaviour
{
    private GameControllerScript gc;
    private AudioSource tutorDevice;
    private void Start()
    {
        gc = FindObjectOfType<GameControllerScript>();
        tutorDevice = GameObject.Find("TutorBaldi")?.GetComponent<AudioSource>();
    }
    private void OnTriggerEnter(Collider other)
    {
        // The hint plays only when fewer notebooks than the unlock amount are held and the device
        // is silent, so entries don't overlap.
        if (gc.notebooks < gc.UnlockAmount & other.CompareTag("Player") && !tutorDevice.isPlaying)
        {
            tutorDevice.PlayOneShot(gc.aud_NeedMore);
        }
    }
}
public class RuleFreeZone : MonoBehaviour
{
    private PlayerScript player;
    private bool outside = false;
    private void Start()
	{
        player = Sych.GetComponentByTag<PlayerScript>("Player");
    }
    private void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player")) outside = true;
    }
    private void Update()
    {
        // Being 180 or more units from the zone's origin clears the flag regardless of trigger
        // exits.
        if ((transform.position - player.transform.position).magnitude >= 180f) outside = false;
        // Stamina rises by staminaRise per second while at or below 100, so one frame can push it
        // slightly past 100.
        if (outside && player.stamina <= 100f) player.stamina += player.staminaRise * Time.deltaTime;
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player")) outside = false;
    }
}
public class Script : MonoBehaviour
{
    private AudioSource audioDevice;
    private bool played = false;
    private float playedTime = 0f;
    private void Start()
    {
        audioDevice = GetComponent<AudioSource>();
    }
    private void Update()
    {
        // A stopped source reads time 0, so the last position seen while playing is what counts.
        if (audioDevice.isPlaying) playedTime = audioDevice.time;
        // A 0.1 s margin allows for ending near the clip's end: for a 5 s clip, stopping at 4.95 s
        // is ignored, stopping at 3 s crashes; paused audio and the editor are exempt.
        if (played && !audioDevice.isPlaying && !AudioListener.pause && playedTime < (audioDevice.clip.length - 0.1f) && !Application.isEditor)
        {
            Utils.ForceCrash(ForcedCrashCategory.Abort);
        }
    }
    private void OnTriggerEnter(Collider other)
    {
        // The played flag makes the clip start only on the first entry.
        if (other.CompareTag("Player") & !played)
        {
            audioDevice.Play();
            played = true;
        }
    }
}
