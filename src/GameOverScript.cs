/*
 * Plays a randomly chosen clip on a game-over screen, then loads the scene named by overScene.
 * Start subscribes to the player's end-of-clip event and to the skip button. The end event only
 * sets videoFinished, and Update then counts delay down and loads the scene once it reaches zero.
 * The skip button loads the scene at once. OnDestroy removes both subscriptions.
 */
using UnityEngine.Video;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameOverScript : MonoBehaviour
{

    public VideoClip[] videos = new VideoClip[5];
    public VideoPlayer gameOverVideo;  
    public string overScene;         
    public RawImage rawImage;        
    public Button skipButton;     
       

    public bool videoFinished = false;

    private void Start()
    {
        // Clears any global listener pause so the clip's audio can be heard.
        AudioListener.pause = false;

        if (rawImage == null)
        {
            rawImage = GetComponent<RawImage>();
        }
        
        if (skipButton != null)
        {
            skipButton.onClick.AddListener(SkipVideo);
        }
        else
        {
            Debug.LogWarning("nuh uh, you arent goin anywhere, assign the skipbutton to proceed on, but, for now, no change scene!");
        }

        
        if (gameOverVideo != null)
        {
            gameOverVideo.loopPointReached += OnVideoFinished;
        }

        if(videos != null && videos.Length > 0 && gameOverVideo != null)
        {
            // The int overload of Random.Range excludes the upper bound, so with five clips the
            // index is 0 to 4.
            int random = Random.Range(0, videos.Length);

            gameOverVideo.clip = videos[random];

            gameOverVideo.Play();
        }
        else
        {
            Debug.LogWarning("uhm, hello!, your missing a video player, thats why your video aint playing, please assign " + gameObject.name);
            // With no clip or no player the scene still moves on, after the delay countdown alone.
            videoFinished = true;
            
        }
       
    }

    public float delay = 5.0f;

    private void Update()
     {
     
        if (videoFinished)
        {
            // Counts down in seconds: with the default of 5, the next scene loads about five
            // seconds after the clip ends.
            delay -= 1.0f * Time.deltaTime;

            if (delay <= 0)
            {
                LoadNextScene();
            }
        }

    }

    
    private void OnVideoFinished(VideoPlayer vp)
    {
        videoFinished = true;
    }

    private void SkipVideo()
    {
        LoadNextScene();
    }

    private void LoadNextScene()
    {
        SceneManager.LoadScene(overScene);
        
    }

    private void OnDestroy()
    {
        if (gameOverVideo != null)
        {
            gameOverVideo.loopPointReached -= OnVideoFinished;
        }

        if (skipButton != null)
        {
            skipButton.onClick.RemoveListener(SkipVideo);
        }
    }
}
