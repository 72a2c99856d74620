/*
 * Drives the player, camera, light sway, input-type, pause, cursor and notebook behaviours through
 * simulated input and frames, then checks exact positions, angles and states. Each test builds its
 * scene from the small factories below, then alternates Host input calls with Host.Frame or
 * Host.Run steps. The expected numbers assume 60 frames a second, so one frame is 1/60 s. Keys and
 * axes stay applied until released or reset, so later steps in a test inherit earlier input.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests : HostTest
{
    /// <summary>
    /// Every player walks at 10 and runs at 16 units a second, the speeds the movement traces below
    /// use; setup runs after these defaults, so a test can override them.
    /// </summary>
    static PlayerScript Player(System.Action<PlayerScript> setup = null) =>
        Spawn<PlayerScript>("Player", p => { p.tag = "Player"; Set(p, "walkSpeed", 10f); Set(p, "runSpeed", 16f); setup?.Invoke(p); }, typeof(CharacterController));

    /// <summary>
    /// Places a MainCamera-tagged object carrying component T at pos; callers keep its transform to
    /// check following and looking.
    /// </summary>
    static T Cam<T>(Vector3 pos, System.Action<T> setup = null) where T : Component =>
        Spawn<T>("Camera", c => { c.tag = "MainCamera"; c.transform.position = pos; setup?.Invoke(c); }, typeof(Camera));

    /// <summary>
    /// A box collider of the given size, with the tag the interaction code checks (Door, Notebook),
    /// or Untagged for a plain wall.
    /// </summary>
    static GameObject Box(string name, string tag, Vector3 pos, Vector3 size)
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.position = pos;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>
    /// Compares by Euclidean distance, so the tolerance bounds the combined error over all three
    /// axes rather than each axis alone.
    /// </summary>
    static void Near(Vector3 want, Vector3 got, float tol = 1e-3f) => Assert.True((want - got).magnitude <= tol, $"want {want}, got {got}");

    /// <summary>
    /// Gives each caller a distinct sprite, so the cursor test can tell them apart by reference.
    /// </summary>
    static Sprite NewSprite() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

    [Fact]
    public void P1_PlayerWalksRunsAndTurns()
    {
        // Stamina starts at 2 so the rest phase can be checked: 30 frames is 0.5 s, which adds 5
        // and gives 7.
        var player = Player(p => p.stamina = 2f);
        // The wall's near face is at x 19.5, so a controller capsule of the default 0.5 radius
        // stops with its centre at 19.
        Box("Wall", "Untagged", new Vector3(20f, 0f, 0f), new Vector3(1f, 4f, 40f));

        Host.SetAxis("Mouse X", 1.5f);   // 3 degrees a frame
        Host.Frame(30);
        Host.SetAxis("Mouse X", 0f);
        // 30 frames of 3 degrees leave the player facing +x, so from here W moves along x.
        Assert.Equal(90f, player.transform.eulerAngles.y, 2);
        Assert.Equal(7f, player.stamina, 3);   // resting restores 10 a second

        Host.Press(KeyCode.W);
        Host.Press(KeyCode.LeftShift);
        Host.Frame(60);                        // runs 0.7 s at 16 until stamina is gone, then walks
        Assert.Equal(0f, player.stamina);
        // Trace: 7 stamina lasts 0.7 s of running at 16, which is 11.2 units, and the last 0.3 s
        // is walking at 10, which is 3 units, about 14.2 in all.
        Assert.InRange(player.transform.position.x, 14.1f, 14.4f);
        float x = player.transform.position.x;
        // 6 frames is 0.1 s at walking speed 10, exactly 1 unit.
        Host.Frame(6);
        Assert.Equal(x + 1f, player.transform.position.x, 3);

        Host.Press(KeyCode.D);                 // diagonally into the wall: slides along it
        Host.Frame(60);
        // Facing +x, D points toward -z, so the diagonal keeps x pinned at the wall and carries
        // the player down z.
        Near(new Vector3(19f, 0f, player.transform.position.z), player.transform.position);
        Assert.True(player.transform.position.z < -5f);
    }

    [Fact]
    public void P2_CameraFollowsBobsLooksJumpsAndWatchesBaldi()
    {
        PlayerPrefsExtension.SetBool("FreeRoamCamera", true);
        Spawn<GameControllerScript>("GameController");
        var player = Player();
        var baldi = new GameObject("Baldi");
        baldi.transform.position = new Vector3(30f, 0f, 0f);
        var cam = Cam<CameraScript>(new Vector3(0f, 1.5f, 0f), c => c.baldi = baldi.transform).transform;
        // Bob is the camera's offset from its rest point 1.5 above the player, so it is zero while
        // the camera is still.
        float Bob() => (cam.position - player.transform.position - new Vector3(0f, 1.5f, 0f)).magnitude;

        Host.Press(KeyCode.W);
        Host.SetAxis("Mouse Y", 0.25f);        // half a degree of pitch a frame
        float walkBob = 0f;
        // Keeps the largest bob over the walk rather than the last frame's value, because the bob
        // oscillates.
        for (int i = 0; i < 60; i++) { Host.Frame(); walkBob = Mathf.Max(walkBob, Bob()); }
        Near(new Vector3(0f, 0f, 10f), player.transform.position);
        Assert.InRange(walkBob, 0.025f, 0.04f);
        // 60 frames of half a degree pitch the camera 30 degrees; DeltaAngle turns an
        // eulerAngles.x of 330 into -30, which is looking up.
        Assert.Equal(-30f, Mathf.DeltaAngle(0f, cam.eulerAngles.x), 0);

        Host.Release(KeyCode.W);
        Host.SetAxis("Mouse Y", 0f);
        // One second of standing lets the walking bob die down before the idle bob is sampled.
        Host.Frame(60);
        float idleBob = 0f;
        for (int i = 0; i < 30; i++) { Host.Frame(); idleBob = Mathf.Max(idleBob, Bob()); }
        Assert.True(idleBob < 0.01f, "idle bob " + idleBob);

        player.jumpRope = true;
        Host.Press(KeyCode.Space);
        float top = 0f;
        // With jumpRope set, holding Space lifts the camera; the peak over 40 frames must be about
        // 3 units above rest.
        for (int i = 0; i < 40; i++) { Host.Frame(); top = Mathf.Max(top, cam.position.y - 1.5f); }
        Assert.InRange(top, 2.9f, 3.1f);
        Host.Release(KeyCode.Space);
        Host.Frame(90);
        // After the release and 1.5 s, the camera is back at its rest height within 0.01.
        Assert.InRange(cam.position.y - 1.5f, -0.01f, 0.01f);

        player.gameOver = true;
        Host.Frame();
        // With gameOver set, the camera sits 5 above and 2 along +z from Baldi at (30, 0, 0) and
        // looks along -z, back toward him.
        Near(new Vector3(30f, 5f, 2f), cam.position);
        Near(Vector3.back, cam.forward);
    }

    [Fact]
    public void P3_SimpleCameraFollowsAndLooksBehind()
    {
        var player = Player();
        var cam = Cam<CameraScript_Simple>(new Vector3(0f, 2f, -3f)).transform;
        Host.Press(KeyCode.W);
        Host.SetAxis("Mouse X", 1f);
        // A Mouse X of 1 gives 2 degrees a frame, so 30 frames reach 60.
        Host.Frame(30);
        // The offset stays (0, 2, -3) in world space even though the view has turned 60 degrees.
        Near(player.transform.position + new Vector3(0f, 2f, -3f), cam.position);
        Assert.Equal(60f, cam.eulerAngles.y, 2);

        Host.Press(KeyCode.Q);
        Host.Frame();
        // Holding Q adds 180 to the yaw while Mouse X still turns it: 60 + 2 + 180 = 242.
        Assert.Equal(242f, cam.eulerAngles.y, 2);
        Host.Release(KeyCode.Q);
        Host.Frame();
        // Releasing Q drops the 180, and one more turn frame gives 62 + 2 = 64.
        Assert.Equal(64f, cam.eulerAngles.y, 2);
    }

    [Fact]
    public void P4_LightEasesAfterCameraWithoutRoll()
    {
        // The camera starts at yaw 350, so the next ease has to cross 0 to reach 20.
        var cam = Cam<Camera>(new Vector3(0f, 1f, 0f), c => c.transform.rotation = Quaternion.Euler(0f, 350f, 0f)).transform;
        var light = Spawn<CameraLightSway>("Light");
        Host.Frame();
        Assert.Equal(350f, light.transform.eulerAngles.y, 2);
        // The light copies the camera's yaw at once and sits at the camera's height divided by
        // 1.2.
        Near(new Vector3(0f, 1f / 1.2f, 0f), light.transform.position);

        cam.rotation = Quaternion.Euler(10f, 20f, 30f);
        Host.Frame();                          // 5% of the way each frame, the short way round
        Vector3 e = light.transform.eulerAngles;
        Assert.Equal(351.5f, e.y, 2);
        // Pitch 10 eases 5% to 0.5, while the camera's roll of 30 is dropped entirely.
        Assert.Equal(0.5f, e.x, 2);
        Assert.Equal(0f, e.z, 2);
        Host.Frame(59);
        // After 60 frames the remaining gap is 30 * 0.95^60, about 1.4 degrees, so the light is
        // still just short of 20.
        Assert.Equal(20f - 30f * Mathf.Pow(0.95f, 60), Mathf.DeltaAngle(0f, light.transform.eulerAngles.y), 1);
    }

    [Fact]
    public void P5_TouchSwitchesToTouchInputAndAKeyBack()
    {
        // usingTouch is static, so it is reset here; otherwise an earlier test's value would carry
        // over.
        InputTypeManager.usingTouch = false;
        Spawn<InputTypeManager>("InputType");
        Host.Touch(TouchPhase.Began);
        Host.Frame();
        Assert.True(InputTypeManager.usingTouch);
        // Switching to touch also turns off mouse emulation from touches.
        Assert.False(Input.simulateMouseWithTouches);

        Host.EndTouch();
        // Once the touch has ended, a single key press switches the input type back.
        Host.Tap(KeyCode.Space);
        Host.Frame();
        Assert.False(InputTypeManager.usingTouch);
    }

    [Fact]
    public void P6_PauseShowsMenuThenResumes()
    {
        // A 10-second clip keeps both sources playing long enough for their states to be read.
        AudioClip clip = AudioClip.Create("c", 44100 * 10, 1, 44100, false);
        var music = new GameObject("Music").AddComponent<AudioSource>();
        music.clip = clip;
        music.Play();
        var student = new GameObject("Student").AddComponent<Animator>();
        student.gameObject.SetActive(false);
        var menu = Spawn<PauseMenuAnimation_Controller>("PauseMenu", m =>
        {
            m.pauseMenu = new GameObject("Menu");
            m.pauseMenu.SetActive(false);
            m.personPopUp = student;
            m.pauseSound = m.gameObject.AddComponent<AudioSource>();
            m.pauseSound.clip = clip;
        });
        // The game controller reaches the menu through KF.pauseMenuController; pausing is read
        // from gc and shown through menu.
        var gc = Spawn<GameControllerScript>("GameController", g => g.KF.pauseMenuController = menu);

        Host.Tap(KeyCode.Escape);
        Host.Frame();
        Assert.True(gc.KF.gamePaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(menu.pauseMenu.activeSelf && student.gameObject.activeSelf);
        Assert.False(music.isPlaying);
        Assert.True(menu.pauseSound.isPlaying);
        Assert.True(student.GetCurrentAnimatorStateInfo(0).IsName("StudentPauseMenu_MoveUp"));
        // The student animation reaches MoveIdle within 1.05 s even though timeScale is 0.
        Host.Run(1.05f);
        Assert.True(student.GetCurrentAnimatorStateInfo(0).IsName("StudentPauseMenu_MoveIdle"));

        Host.Tap(KeyCode.Escape);
        Host.Frame();
        Assert.False(gc.KF.gamePaused);
        // Resuming restores timeScale 1, hides the menu and restarts the music.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(menu.pauseMenu.activeSelf);
        Assert.True(music.isPlaying);
    }

    [Fact]
    public void P7_CursorOnClosedDoorInRange()
    {
        var player = Player();
        Cam<Camera>(new Vector3(0f, 1f, 0f));
        Sprite reticle = NewSprite(), use = NewSprite();
        var image = new GameObject("Cursor").AddComponent<Image>();
        Spawn<MouseAppearingScript>("Mouse", m =>
        {
            Set(m, "cursorImage", image);
            Set(m, "Reticle", reticle);
            Set(m, "Cursor", use);
            Set(m, "playerTransform", player.transform);
        });
        // The glass lies between the camera and the door but carries IgnoreInGameRaycast, so the
        // cursor check sees through it to the door.
        Box("Glass", "Untagged", new Vector3(0f, 1f, 3f), new Vector3(4f, 4f, 0.1f)).AddComponent<IgnoreInGameRaycast>();
        var door = Box("Door", "Door", new Vector3(0f, 1f, 12f), new Vector3(2f, 3f, 0.2f)).AddComponent<DoorScript>();

        Host.Frame();
        // A closed door 12 units ahead is in range, so the use cursor shows.
        Assert.Same(use, image.sprite);
        Host.Tap(KeyCode.E);
        Host.Frame(2);
        Assert.True(door.IsDoorOpen());
        // An open door shows the plain reticle.
        Assert.Same(reticle, image.sprite);
        Host.Run(3f);
        Host.Frame();
        // After 3 s the door has closed by itself, and the use cursor returns.
        Assert.False(door.IsDoorOpen());
        Assert.Same(use, image.sprite);

        door.tag = "Notebook";                 // a notebook needs 10
        Host.Frame();
        Assert.Same(reticle, image.sprite);
        door.tag = "Door";
        door.transform.position = new Vector3(0f, 1f, 16f);
        Host.Frame();
        // At z 16 the door is out of range, so the reticle stays.
        Assert.Same(reticle, image.sprite);
    }

    [Fact]
    public void P8_InteractDeactivatesNotebookInRange()
    {
        Player();
        Cam<Camera>(new Vector3(0f, 1f, 0f));
        var counter = new GameObject("Counter").AddComponent<TMPro.TextMeshProUGUI>();
        var gc = Spawn<GameControllerScript>("GameController", g => g.notebookCount = counter);
        // At z 11 the notebook is beyond the reach of 10, so the first click does nothing.
        var book = Box("Notebook", "Notebook", new Vector3(0f, 1f, 11f), new Vector3(1f, 1f, 0.2f));
        book.AddComponent<ClickableTest>();

        Host.Tap(KeyCode.Mouse0);
        Host.Frame(2);
        Assert.True(book.activeSelf);
        book.transform.position = new Vector3(0f, 1f, 6f);
        // At z 6 the notebook is in reach, so only the zero timeScale can stop this click.
        Time.timeScale = 0f;                   // ignored while paused
        Host.Tap(KeyCode.Mouse0);
        Host.Frame(2);
        Assert.True(book.activeSelf);
        Time.timeScale = 1f;
        Host.Tap(KeyCode.Mouse0);
        Host.Frame(2);
        Assert.False(book.activeSelf);
        // Collecting increments notebooks and writes count/maximum to the counter; the maximum
        // here is 7.
        Assert.Equal((1, "1/7", false), (gc.notebooks, counter.text, gc.finaleMode));

        // With the maximum lowered to 2, the second notebook completes the set and turns on
        // finaleMode.
        gc.maxNotebooks = 2;
        var second = Box("Notebook", "Notebook", new Vector3(0f, 1f, 6f), new Vector3(1f, 1f, 0.2f));
        second.AddComponent<ClickableTest>();
        Host.Tap(KeyCode.Mouse0);
        Host.Frame(2);
        Assert.False(second.activeSelf);
        Assert.Equal((2, "2/2", true), (gc.notebooks, counter.text, gc.finaleMode));
    }
}
