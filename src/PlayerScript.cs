using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The player: walks with W/A/S/D through its CharacterController, runs with LeftShift while
/// stamina lasts, turns with the mouse and crouches with LeftControl. Baldi's touch ends the game.
/// </summary>
public class PlayerScript : MonoBehaviour
{
    public GameControllerScript gc;

    public bool gameOver;

    public bool jumpRope;

    public float stamina = 100f;

    /// <summary>
    /// Stamina regained per second while standing still.
    /// </summary>
    public float staminaRise = 10f;

    // The speeds and isCrouching are found by name through reflection (traps, the neighbor, the
    // boss fight), so their names and types must stay as they are.
    [SerializeField]
    private float walkSpeed = 16.5f;

    [SerializeField]
    private float runSpeed = 27.68f;

    private bool isCrouching;

    [SerializeField]
    private float staminaDrop = 10f;

    [SerializeField]
    private float mouseSensitivity = 2f;

    [SerializeField]
    private float gameOverDelay = 1f;

    private float guilt;

    private string guiltType;

    private CharacterController cc;

    private void Start()
    {
        cc = GetComponent<CharacterController>();
        if (gc == null)
        {
            gc = FindObjectOfType<GameControllerScript>();
        }
    }

    private void Update()
    {
        if (gameOver) return;

        isCrouching = Input.GetKey(KeyCode.LeftControl);
        Turn();
        Move();

        // Guilt wears off at one unit per second.
        if (guilt > 0f)
        {
            guilt = Mathf.Max(0f, guilt - Time.deltaTime);
        }
    }

    private void Turn()
    {
        // Scaled by timeScale so the player does not turn while the game is paused.
        float yaw = Input.GetAxis("Mouse X") * mouseSensitivity * Time.timeScale;
        transform.rotation = transform.rotation * Quaternion.Euler(0f, yaw, 0f);
    }

    private void Move()
    {
        Vector3 direction = Vector3.zero;
        if (Input.GetKey(KeyCode.W)) direction += transform.forward;
        if (Input.GetKey(KeyCode.S)) direction -= transform.forward;
        if (Input.GetKey(KeyCode.D)) direction += transform.right;
        if (Input.GetKey(KeyCode.A)) direction -= transform.right;

        // Opposite keys cancel out and count as standing still.
        bool moving = direction != Vector3.zero;
        bool running = moving && Input.GetKey(KeyCode.LeftShift) && stamina > 0f;
        float speed = running ? runSpeed : walkSpeed;

        if (moving)
        {
            cc.Move(direction.normalized * speed * Time.deltaTime);
        }

        // Running spends stamina and standing still restores it; walking does neither.
        if (running)
        {
            stamina = Mathf.Max(0f, stamina - staminaDrop * Time.deltaTime);
        }
        else if (!moving && stamina < 100f)
        {
            stamina = Mathf.Min(100f, stamina + staminaRise * Time.deltaTime);
        }
    }

    /// <summary>
    /// Keeps the stronger guilt: a weaker amount leaves the current guilt and its type alone.
    /// </summary>
    public void ResetGuilt(string type, float amount)
    {
        if (amount >= guilt)
        {
            guilt = amount;
            guiltType = type;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!gameOver && other.GetComponent<BaldiScript>() != null)
        {
            gameOver = true;
            Invoke("LoadGameOver", gameOverDelay);
        }
    }

    private void LoadGameOver()
    {
        SceneManager.LoadScene("GameOver");
    }
}
