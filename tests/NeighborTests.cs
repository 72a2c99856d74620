/*
 * Plays through the neighbor chase, the trap and camera placers, the basement story triggers and
 * the fog effect inside the host harness. Player builds the tagged player with a main camera one
 * unit above it. Captions builds a CaptionManager whose captions are found afterwards by their
 * text. Counter is the on-screen task text that several scripts read and rewrite. Tests move the
 * player by setting its position and then advance frames; triggers fire from those moves, so the
 * order of moves is the order of the story.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class NeighborTests : HostTest
{
    // The Player-tagged player (its capsule spans y 0..2 at y 1) and the main camera.
    static PlayerScript Player(Vector3 at)
    {
        var p = Spawn<PlayerScript>("Player", s => { s.gameObject.tag = "Player"; s.transform.position = at; }, typeof(CharacterController));
        var cam = new GameObject("Camera", typeof(Camera)) { tag = "MainCamera" };
        cam.transform.position = at + Vector3.up;
        return p;
    }

    // A CaptionManager with its template (CaptionController, CanvasGroup, a CaptionText child) on a canvas.
    static Transform Captions()
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        // Unlike in HudTests, the template is parented to the canvas. That is why captions are
        // searched by text instead of by child index.
        var template = new GameObject("Caption", typeof(RectTransform), typeof(CaptionController));
        template.transform.SetParent(canvas);
        new GameObject("CaptionText", typeof(RectTransform), typeof(TextMeshProUGUI)).transform.SetParent(template.transform);
        Spawn<CaptionManager>("CaptionManager", m => { m.captionTemplate = template; m.canvasTransform = canvas; });
        return canvas;
    }

    /// <summary>
    /// Returns the first TMP text under the canvas with exactly this text, or null.
    /// GetComponentsInChildren skips inactive children by default, so the inactive template is
    /// never returned.
    /// </summary>
    static TextMeshProUGUI Caption(Transform canvas, string text) =>
        canvas.GetComponentsInChildren<TextMeshProUGUI>().FirstOrDefault(t => t.text == text);

    static TextMeshProUGUI Counter(string text)
    {
        var counter = new GameObject("Counter", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        counter.text = text;
        return counter;
    }

    /// <summary>
    /// Adds an AudioSource with a silent clip of the given length at 1000 samples per second, so
    /// isPlaying can be watched.
    /// </summary>
    static AudioSource Source(GameObject on, float seconds = 1f)
    {
        var a = on.AddComponent<AudioSource>();
        a.clip = AudioClip.Create(on.name, (int)(seconds * 1000), 1, 1000, false);
        return a;
    }

    [Fact]
    public void H9_NeighborPatrolsHearsChasesLosesHiddenPlayerAndCatches()
    {
        // The player starts at z 40, well away from where the neighbor sees him.
        PlayerScript player = Player(new Vector3(0f, 1f, 40f));
        Transform canvas = Captions();
        // A wardrobe to hide at, between the neighbor's eyes and the player's spot at z 12.
        HN_Hide_Mechanic spot = Spawn<HN_Hide_Mechanic>("Wardrobe", h => { h.playerTarget = player.gameObject; h.transform.position = new Vector3(0f, 1f, 10.5f); }, typeof(BoxCollider));
        // The box is 4 wide, 4 tall and 1 deep, centred at z 10.5, where it blocks a ray to a
        // player at z 12.
        spot.GetComponent<BoxCollider>().size = new Vector3(4f, 4f, 1f);
        var catchScreen = new GameObject("HelloNeighborCatch", typeof(RectTransform), typeof(Image));
        // The catch screen starts fully transparent. The test later watches its alpha rise to 1.
        catchScreen.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
        var voice = new GameObject("Neighbor3D");
        voice.AddComponent<AudioSource>();
        AudioSource theme = null;
        Neighbor_AI n = Spawn<Neighbor_AI>("Neighbor", a =>
        {
            a.awarenessChance = 0f;
            a.animator = a.GetComponent<Animator>();
            a.neighbor3D = voice;
            a.spotsPlayerClip = AudioClip.Create("gasp", 500, 1, 1000, false);
            // The chase theme is a 60 s clip on the neighbor, long enough that it only stops when
            // the script stops it.
            a.chaseThemeSource = theme = Source(a.gameObject, 60f);
            a.HelloNeighborCatch = catchScreen;
            a.lookTarget = a.transform;
            a.hidingSpots = new[] { spot };
            a.GetComponent<BoxCollider>().isTrigger = true;
        }, typeof(Animator), typeof(BoxCollider));
        NavMeshAgent agent = n.GetComponent<NavMeshAgent>();

        // The first frame gives patrol speed and a path to a point within 30 of the origin.
        Host.Frame();
        Assert.False(catchScreen.activeSelf);
        Assert.Equal(n.patrolSpeed, agent.speed);
        Assert.True(agent.hasPath && Vector3.Distance(agent.destination, Vector3.zero) <= 30f);
        Assert.True(n.transform.position != Vector3.zero && n.transform.position.y == 0f);   // walks on the floor

        // Hearing a sound switches to awareness speed and sets the destination to exactly the
        // sound's position.
        n.Hear(new Vector3(10f, 0f, 0f));
        Host.Frame();
        Assert.Equal(n.awarenessSpeed, agent.speed);
        Assert.Equal(new Vector3(10f, 0f, 0f), agent.destination);

        // In range: the gasp (caption, voice, standing still), then the chase.
        player.transform.position = new Vector3(0f, 1f, 12f);
        // His position is recorded to show he does not move during the gasp. At 0.2 s he still has
        // not spotted the player; by 0.3 s the chase has started at chase speed, heading for the
        // player.
        Vector3 at = n.transform.position;
        Host.Frame();
        Assert.NotNull(Caption(canvas, "[Gasp]"));
        Assert.True(voice.GetComponent<AudioSource>().isPlaying);
        Host.Run(0.2f);
        Assert.Equal(at, n.transform.position);
        Assert.False(n.hasPlayerSpotted);
        Host.Run(0.1f);
        Assert.True(n.hasPlayerSpotted && theme.isPlaying);
        Assert.Equal(n.chaseSpeed, agent.speed);
        Assert.Equal(player.transform.position, agent.destination);

        // Crouching behind the wardrobe: the ray hits it, so the chase ends.
        Host.Press(KeyCode.LeftControl);
        // Two frames let the hiding take hold and the neighbor's sight check run against the
        // wardrobe.
        Host.Frame(2);
        Assert.True(spot.playerHiding);
        Assert.False(n.hasPlayerSpotted || theme.isPlaying);
        Assert.NotEqual(n.chaseSpeed, agent.speed);

        // Standing up: seen again, chased and caught on contact.
        Host.Release(KeyCode.LeftControl);
        // Up to 60 frames, stopping as soon as the catch screen shows. The number of frames needed
        // depends on chase speed.
        for (int i = 0; i < 60 && !catchScreen.activeSelf; i++) Host.Frame();
        Assert.True(catchScreen.activeSelf);
        Assert.False(theme.isPlaying);
        // Catching sets the private walkSpeed to 0, so holding W afterwards leaves the player
        // where he was caught.
        Assert.Equal(0f, Get<float>(player, "walkSpeed"));
        Vector3 caughtAt = player.transform.position;
        Host.Press(KeyCode.W);
        Host.Run(1f);
        // Alpha is 0.5 after 1 s and 1 after 2.05 s, a 2 s fade-in. The check is to 1 decimal
        // place.
        Assert.Equal(0.5f, catchScreen.GetComponent<Image>().color.a, 1);
        Host.Run(1.05f);
        Assert.Equal(caughtAt, player.transform.position);
        Assert.Equal(1f, catchScreen.GetComponent<Image>().color.a);
        Assert.True(n.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Neighbor_Catch"));
        Transform cam = Camera.main.transform;
        // A dot product above 0.99 means the camera faces within about 8° of the neighbor.
        Assert.True(Vector3.Dot(cam.forward, (n.transform.position - cam.position).normalized) > 0.99f);
        // The scene has not loaded at 2.05 s after the catch, and GameOver has loaded by 2.15 s.
        Assert.Equal("", SceneManager.GetActiveScene().name);
        Host.Run(0.1f);
        Assert.Equal("GameOver", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void H10_NeighborPlacesTrapsAndCamerasWhereHeStands()
    {
        var neighbor = new GameObject("Neighbor3D").transform;
        neighbor.position = new Vector3(3f, 2f, 4f);
        var trap = new GameObject("Beartrap");
        trap.transform.position = new Vector3(9f, 0.1f, 9f);
        var camera = new GameObject("NeighborCamera");
        camera.transform.position = new Vector3(9f, 2.5f, 9f);
        var traps = new GameObject("Traps").transform;
        var cameras = new GameObject("Cameras").transform;
        Spawn<NeighborAI_BeartrapPlacement>("TrapPlacer", p =>
        {
            // Intervals are drawn between 1.5 and 2 s. Nothing is placed by 1.45 s, and one of
            // each has been placed by 2.05 s.
            p.minSeconds = 1.5f; p.maxSeconds = 2f;
            p.beartrapNeighborPrefab = trap; p.beartrapPlacedNeighborParent = traps; p.neighbor3DTarget = neighbor;
        });
        Spawn<NeighborAI_CameraPlacement>("CameraPlacer", p =>
        {
            p.minSeconds = 1.5f; p.maxSeconds = 2f;
            p.cameraNeighborPrefab = camera; p.cameraPlacedNeighborParent = cameras; p.neighbor3DTarget = neighbor;
        });

        Host.Run(1.45f);
        Assert.Equal(0, traps.childCount + cameras.childCount);
        Host.Run(0.6f);
        // Each placement takes the neighbor's x and z but keeps the prefab's own height: 0.1 for
        // the trap and 2.5 for the camera. The clone is parented under the given object.
        Assert.Equal(new Vector3(3f, 0.1f, 4f), traps.GetChild(0).position);
        Assert.Equal(new Vector3(3f, 2.5f, 4f), cameras.GetChild(0).position);
        Assert.Equal("Beartrap(Clone)", traps.GetChild(0).name);

        // Placing goes on at random intervals wherever he walks.
        neighbor.position = new Vector3(-5f, 0f, 7f);
        // After 4.05 s total, a second placement, due between 3 and 4 s, has happened. A third
        // cannot come before 4.5 s, so there are exactly two.
        Host.Run(2f);
        Assert.Equal(2, traps.childCount);
        Assert.Equal(new Vector3(-5f, 0.1f, 7f), traps.GetChild(1).position);
        Assert.Equal(new Vector3(-5f, 2.5f, 7f), cameras.GetChild(1).position);
    }

    /// <summary>
    /// Spawns T with a BoxCollider at a position and makes the collider a trigger after setup has
    /// run.
    /// </summary>
    static T Trigger<T>(string name, Vector3 at, System.Action<T> setup) where T : Component
    {
        T t = Spawn<T>(name, c => { c.transform.position = at; setup(c); }, typeof(BoxCollider));
        t.GetComponent<BoxCollider>().isTrigger = true;
        return t;
    }

    /// <summary>
    /// Tints are read from the renderer's property block for material 0, not from its shared
    /// material.
    /// </summary>
    static Color Tint(Renderer r)
    {
        var block = new MaterialPropertyBlock();
        r.GetPropertyBlock(block, 0);
        return block.GetColor("_Color");
    }

    [Fact]
    public void H11_BasementStoryFromTheNeighborToLeavingTheBasement()
    {
        PlayerScript player = Player(new Vector3(0f, 1f, 0f));
        GameObject p = player.gameObject;
        Transform canvas = Captions();
        // The counter starts at 7/7. Null's appearance and the button later replace it with task
        // text.
        TextMeshProUGUI counter = Counter("7/7");
        var neighbor = new GameObject("Neighbor3D");
        // The neighbor starts inactive, and the chase trigger at z 5 activates it.
        neighbor.SetActive(false);
        Trigger<ChaseSequence>("ChaseTrigger", new Vector3(0f, 1f, 5f), c => { c.player = p; c.neighbor3D = neighbor; });
        var car = new GameObject("NeighborCar", typeof(Animator)).GetComponent<Animator>();
        // The car's animator is disabled until the window trigger enables it.
        car.enabled = false;
        var window = new GameObject("Window", typeof(MeshRenderer));
        AudioSource crash = Source(window);
        // The window has a crash clip and a material that the window trigger swaps for broken.
        window.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        var broken = new Material(Shader.Find("Standard"));
        Trigger<TheBeginingAnimation>("WindowTrigger", new Vector3(0f, 1f, 8f), b => { b.player = p; b.neighborCar = car; b.windowThatBreaks = window; b.newWindowMaterial = broken; });

        // Null (a sprite) speaks two caption lines when he appears; the button is beside him.
        var nul = new GameObject("Null", typeof(SpriteRenderer));
        nul.SetActive(false);
        var voice = nul.AddComponent<NullBasementVoiceline>();
        voice.nullAudioSource = Source(nul, 3f);
        // Two caption lines, 1 s and then 2 s. The second replaces the first once the first's
        // duration is over.
        voice.dialogueSequence = new[] { new NullBasementVoiceline.CaptionLine { text = "You again.", duration = 1f }, new NullBasementVoiceline.CaptionLine { text = "Fix the lights.", duration = 2f } };
        Spawn<NullAppearsAgain>("NullSpot", a => { a.transform.position = new Vector3(0f, 1f, 15f); a.player = p; a.nullGameObject = nul; a.oldCounterText = counter; });
        // The tile is on layer 8, which the tileLayer mask 1 << 8 = 256 matches.
        var tile = new GameObject("Tile", typeof(MeshRenderer)) { layer = 8 };
        tile.transform.position = new Vector3(0f, 0f, 16f);
        tile.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        // With mapDark and disableLight set, the tile is expected to start black, which is checked
        // after the first frame.
        TileLightingCustomizer light = Spawn<TileLightingCustomizer>("Light", l => { l.transform.position = tile.transform.position; l.disableLight = true; l.mapDark = true; l.tileLayer = 1 << 8; });
        var activater = new GameObject("BasementActivater");
        activater.SetActive(false);
        var slots = new GameObject("ItemSlots");
        Spawn<ButtonActivation>("Button", b =>
        {
            b.transform.position = new Vector3(0f, 1f, 17f);
            b.player = p; b.oldCounterText = counter; b.nullGameObject = nul; b.tileLightingScripts = new[] { light };
            b.basementActivater = activater; b.itemSlots = slots; b.buzzSound = Source(new GameObject("Buzz"));
        });
        Spawn<LeaveTheBasement>("WayOut", l => { l.transform.position = new Vector3(0f, 1f, 30f); l.player = p; });
        Host.Frame();
        Assert.Equal(Color.black, Tint(tile.GetComponent<MeshRenderer>()));

        // The neighbor is let loose; the car comes at once, the window crashes 2.5 s later.
        p.transform.position = new Vector3(0f, 1f, 5f);
        // Two frames after each move let the trigger contact register.
        Host.Frame(2);
        Assert.True(neighbor.activeSelf);
        p.transform.position = new Vector3(0f, 1f, 8f);
        Host.Frame(2);
        Assert.True(car.enabled);
        Assert.False(crash.isPlaying);
        // 2.5 s after the car, the crash plays, the material swaps and a [CRASH] caption appears
        // in orange (1, 0.64, 0).
        Host.Run(2.5f);
        Assert.True(crash.isPlaying);
        Assert.Same(broken, window.GetComponent<MeshRenderer>().sharedMaterial);
        Assert.Equal(new Color(1f, 0.64f, 0f), Caption(canvas, "[CRASH]").color);

        // Null appears, the task changes and his lines follow one another.
        p.transform.position = new Vector3(0f, 1f, 14f);
        Host.Frame();
        Assert.True(nul.activeSelf);
        // The counter changes to the new task in the same frame Null appears. His voice and first
        // caption follow on the next frame.
        Assert.Equal("Fix the lights", counter.text);
        Host.Frame();
        Assert.True(voice.nullAudioSource.isPlaying);
        Assert.Equal(Color.white, Caption(canvas, "You again.").color);
        Assert.Null(Caption(canvas, "Fix the lights."));
        // After 1.1 s the 1 s first line has gone and the second line is showing.
        Host.Run(1.1f);
        Assert.Null(Caption(canvas, "You again."));
        Assert.NotNull(Caption(canvas, "Fix the lights."));

        // A click out of the button's reach does nothing; within it the power comes on.
        Host.Tap(KeyCode.Mouse0);
        Host.Frame(2);
        Assert.Equal("Fix the lights", counter.text);
        // At z 16 the player is one unit from the button at z 17, close enough for the click to
        // count.
        p.transform.position = new Vector3(0f, 1f, 16f);
        Host.Tap(KeyCode.Mouse0);
        Host.Frame(2);
        Assert.Equal("Leave the basement now", counter.text);
        Assert.Equal(Color.red, counter.color);
        // Assert.False on a UnityEngine.Object uses its bool conversion, which is false here
        // because the Null object has been destroyed.
        Assert.False(nul);
        Assert.True(activater.activeSelf && !slots.activeSelf);
        Assert.NotNull(Caption(canvas, "[Button Pressed]"));
        Assert.NotNull(Caption(canvas, "[Buzz Lights on]"));
        // 0.6 s later the tile tint is white and the counter has moved away from its origin.
        Host.Run(0.6f);
        Assert.Equal(Color.white, Tint(tile.GetComponent<MeshRenderer>()));
        Assert.NotEqual(Vector3.zero, counter.transform.localPosition);

        // z 28 is two units short of the exit at z 30, so no scene loads there.
        p.transform.position = new Vector3(0f, 1f, 28f);
        Host.Frame();
        Assert.Equal("", SceneManager.GetActiveScene().name);
        p.transform.position = new Vector3(0f, 1f, 30f);
        Host.Frame();
        Assert.Equal("Act2Continuation", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void H12_FogComesOnAtTwoOfSevenOrAWrongAnswer()
    {
        TextMeshProUGUI counter = Counter("1/7");
        MathMachineScript machine = Spawn<MathMachineScript>("MathMachine");
        // oldCounter is private and filled with Set. The fog script watches its text and the
        // machine's wrong flag.
        Spawn<Ambience_FogEffect>("Fog", f => { Set(f, "oldCounter", counter); f.mathMachine = machine; });
        Host.Frame();
        Assert.False(RenderSettings.fog);

        // At 2/7 the fog turns on in exponential-squared mode, with density 0.05 and colour gray.
        counter.text = "2/7";
        Host.Frame();
        Assert.True(RenderSettings.fog);
        Assert.Equal(FogMode.ExponentialSquared, RenderSettings.fogMode);
        Assert.Equal(0.05f, RenderSettings.fogDensity);
        Assert.Equal(Color.gray, RenderSettings.fogColor);

        // Fog switched off by hand stays off at 3/7. A wrong answer on the machine turns it back
        // on.
        RenderSettings.fog = false;
        counter.text = "3/7";
        Host.Frame();
        Assert.False(RenderSettings.fog);
        machine.wrong = true;
        Host.Frame();
        Assert.True(RenderSettings.fog);
    }
}
