/*
 * When PlayAudio is called and nothing is playing, about one call in 49 moves this object to
 * aiLocation and plays one random clip from sounds.
 */
using UnityEngine;

public class AmbienceScript : MonoBehaviour
{
    [SerializeField] private AudioClip[] sounds;
    [SerializeField] private Transform aiLocation;
    
    private AudioSource audioDevice;
  
    void Awake()
    {
        audioDevice = GetComponent<AudioSource>();
    }

    public void PlayAudio()
    {
        // The float draw truncates to an int, so only draws below 1 give 0.
        int chance = (int) Random.Range(0f, 49f);
        
        if (!audioDevice.isPlaying & chance == 0)
        {
            transform.position = aiLocation.position;
            int soundIndex = Random.Range(0, sounds.Length);
            audioDevice.PlayOneShot(sounds[soundIndex]);
        }
    }
}
