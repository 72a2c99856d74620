/*
 * Runs the boss-area scripts (balloon math machine, boss trigger, Null's chase and thrown
 * projectiles) through simulated frames and checks what they change. Each test builds its own
 * scene from the static helpers, where Player can add a MainCamera 0.5 above, then drives it with
 * taps and Host.Run. Until polls a condition for up to 600 frames and fails the test if it never
 * holds, so tests can wait for hits and scene loads without fixed timings. Arena and Throw set up
 * and replay the projectile fight shared by the B4 tests, and Vec3Near compares positions within a
 * tolerance.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;

public class BossTests : HostTest
{
    // As the game starts: BalloonScript.Init clears the shared "carrying a balloon" flag.
    public BossTests() => Host.Boot();

    static PlayerScript Player(Vector3 at, bool eye = false)
    {
        var p = Spawn<PlayerScript>("Player", s => { s.tag = "Player"; s.transform.position = at; }, typeof(CharacterController));
        if (eye)
        {
            var cam = new GameObject("Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            cam.transform.SetParent(p.transform);
            cam.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        }
        return p;
    }

    static BalloonScript Balloon(string name, Vector3 at, Transform player, Collider bounds = null, bool diff = false) =>
        Spawn<BalloonScript>(name, b => { b.transform.position = at; b.playerTransform = player; b.balloonBounds = bounds; b.differentBalloon = diff; }, typeof(SphereCollider));

    /// <summary>
    /// Returns the box's own T if it has one, as Box&lt;BoxCollider&gt; does; otherwise it adds a
    /// T, as Box&lt;Rigidbody&gt; does for the crate.
    /// </summary>
    static T Box<T>(string name, Vector3 at, Vector3 size, bool trigger = false) where T : Component
    {
        var box = new GameObject(name).AddComponent<BoxCollider>();
        box.transform.position = at;
        box.size = size;
        box.isTrigger = trigger;
        return box.GetComponent<T>() ?? box.gameObject.AddComponent<T>();
    }

    static TextMeshProUGUI Text(string s = "") { var t = new GameObject("Text").AddComponent<TextMeshProUGUI>(); t.text = s; return t; }
    /// <summary>
    /// seconds × 1000 samples at 1000 Hz, so the clip lasts exactly the seconds given: Clip(0.5f)
    /// is 500 samples.
    /// </summary>
    static AudioClip Clip(float seconds) => AudioClip.Create("clip", (int)(seconds * 1000), 1, 1000, false);
    /// <summary>
    /// Starts inactive, so a test can see a script switch it on.
    /// </summary>
    static GameObject Off(string name) { var g = new GameObject(name); g.SetActive(false); return g; }

    static void Until(Func<bool> done)
    {
        // At most 600 frames; the final assert fails the test instead of looping forever.
        for (int i = 0; i < 600 && !done(); i++) Host.Frame();
        Assert.True(done());
    }

    // A machine whose answer box is on it, the player 3 units away, the notebook hidden until answered.
    static MathMachineScript Machine(PlayerScript player, Action<MathMachineScript> setup = null) =>
        Spawn<MathMachineScript>("Machine", m =>
        {
            m.transform.position = player.transform.position + new Vector3(0f, 0f, -3f);
            // The machine's own BoxCollider serves as its answer box.
            m.answerCollider = m.GetComponent<BoxCollider>();
            m.playerGameObject = player.gameObject;
            m.machineNotebook = new GameObject("Notebook");
            m.numAnswerText = Text();
            setup?.Invoke(m);
        }, typeof(BoxCollider));

    [Fact]
    public void B1_RightBalloonAtMachineCountsCorrectPopsItsGroupAndShowsNotebook()
    {
        var player = Player(new Vector3(0f, 1f, 0f), eye: true);
        var m = Machine(player);
        Host.Frame();
        Assert.False(m.machineNotebook.activeSelf);
        // A wrong digit for the far balloon: with correctAnswer 9, (9 + 1) % 10 gives Balloon_0.
        var far = Balloon("Balloon_" + (m.correctAnswer + 1) % 10, new Vector3(0f, 1.5f, 9f), player.transform);
        var near = Balloon("Balloon_" + m.correctAnswer, new Vector3(0f, 1.5f, 4f), player.transform);
        var otherGroup = Balloon("DiffBalloon_0", new Vector3(0f, 1.5f, 30f), player.transform, diff: true);

        // The first click picks up the nearer, right balloon at z 4; after 0.5 s it is held at (0,
        // 1.5, 2.5), 2.5 ahead of the eye.
        Host.Tap(KeyCode.Mouse0);
        Host.Run(0.5f);
        Assert.True(near.isPickedUp);
        Assert.False(far.isPickedUp);
        Assert.Equal(new Vector3(0f, 1.5f, 2.5f), near.transform.position, new Vec3Near(0.05f));

        // The second click answers. Both balloons of the group are popped, including the wrong far
        // one, while the DiffBalloon group is untouched.
        Host.Tap(KeyCode.Mouse0);
        Host.Run(0.6f);
        Assert.True(m.correct);
        Assert.Equal(m.correctAnswer.ToString(), m.numAnswerText.text);
        Assert.True(near == null && far == null && otherGroup != null);
        // The notebook appears after a delay: not yet 0.6 s after the answer, but by 0.7 s.
        Assert.False(m.machineNotebook.activeSelf);
        Host.Run(0.1f);
        Assert.True(m.machineNotebook.activeSelf);
    }

    [Fact]
    public void B1_BalloonsWanderBounceOffAWallAndRespawnAtTheBounds()
    {
        var room = new GameObject("Room1");
        // Puts the box at x 4 on layer 8, named Wall; its face is at x 3.5.
        Host.NameLayer(8, "Wall");
        Box<BoxCollider>("Wall", new Vector3(4f, 2f, 0f), new Vector3(1f, 10f, 20f)).gameObject.layer = 8;
        var bounds = Box<BoxCollider>("Bounds", new Vector3(-4.5f, 2f, 0f), new Vector3(1f, 10f, 40f), trigger: true);
        var b = Balloon("Balloon_3", new Vector3(0f, 2f, 0f), null, bounds);
        Host.Frame();
        // Forces the wander direction to +x, so the balloon heads straight at the wall.
        Set(b, "targetDirection", Vector3.right);
        Set(b, "currentDirection", Vector3.right);

        Host.Run(0.5f);
        // 0.5 s of travel from x 0 reaches 2.3–2.6, roughly 4.9 units per second.
        Assert.InRange(b.transform.position.x, 2.3f, 2.6f);
        Host.Run(0.5f);
        // By 1 s the balloon has turned back at more than 3 units/s along −x, while its height
        // stays at 2.
        Assert.True(b.GetComponent<Rigidbody>().velocity.x < -3f);
        Assert.Equal(2f, b.transform.position.y, 2);

        // Moving left, it reaches the bounds trigger at x −4.5 and is destroyed. A clone with the
        // same name then appears at the starting point, parented under Room1.
        Until(() => b == null);
        var clone = UnityEngine.Object.FindObjectOfType<BalloonScript>();
        Assert.Equal("Balloon_3", clone.name);
        Assert.Equal(new Vector3(0f, 2f, 0f), clone.transform.position, new Vec3Near(0.01f));
        Assert.Same(room.transform, clone.transform.parent);
    }

    [Fact]
    public void B1_ImpossibleQuestionAtOneOfSevenMakesAnyBalloonWrong_AngersBaldi_BringsFog()
    {
        var player = Player(new Vector3(0f, 1f, 0f), eye: true);
        var baldi = Spawn<BaldiScript>("Baldi", null, typeof(NavMeshAgent));
        var counter = Text("1/7");
        var m = Machine(player, x => { x.impossibleQuestion = true; x.text = counter; x.baldiScript = baldi; });
        Spawn<Ambience_FogEffect>("Fog", f => { Set(f, "oldCounter", counter); f.mathMachine = m; });
        Balloon("Balloon_0", new Vector3(0f, 1.5f, 4f), player.transform);

        Host.Tap(KeyCode.Mouse0);
        Host.Frame(2);
        // After the pick-up the answer is −1, which no balloon digit matches, and there is no fog
        // yet.
        Assert.Equal(-1, m.correctAnswer);
        Assert.False(RenderSettings.fog);

        Host.Tap(KeyCode.Mouse0);
        Host.Frame(2);
        Assert.True(m.wrong);
        // Any answer is wrong here: the shown answer is one character, Baldi gets speed 4.5 and
        // heads for the machine, and exponential-squared fog comes on.
        Assert.Equal(1, m.numAnswerText.text.Trim().Length);
        Assert.Equal(4.5f, baldi.GetComponent<NavMeshAgent>().speed);
        Assert.Equal(m.transform.position, baldi.GetComponent<NavMeshAgent>().destination);
        Assert.True(RenderSettings.fog);
        Assert.Equal(FogMode.ExponentialSquared, RenderSettings.fogMode);
    }

    [Fact]
    public void B2_EnteringTheBossTriggerStartsTheFightOnce()
    {
        var player = Player(new Vector3(0f, 1f, -5f));
        GameObject nul = Off("Null"), extra = Off("Extra"), wall = Off("NoExit"), stamina = new GameObject("Stamina"), slots = new GameObject("Slots");
        var start = new GameObject("Music").AddComponent<AudioSource>();
        start.clip = Clip(10f);
        var trigger = Spawn<bossFightTrigger>("Trigger", t =>
        {
            t.GetComponent<BoxCollider>().isTrigger = true;
            t.player = player.gameObject;
            t.nullGameObject = nul;
            t.nullAudioSource = nul.AddComponent<AudioSource>();
            t.bossStartAudioSource = start;
            t.bossNullStart = Clip(3f);
            t.noExitForYou = wall;
            t.extraObjectsToEnable = new[] { extra };
            t.stamina = stamina;
            t.itemSlots = slots;
            t.targetAmbienceColor = Color.red;
        }, typeof(BoxCollider));
        // A kinematic crate at the trigger's centre does not start the fight, as the
        // still-inactive Null after two frames shows; only the player does.
        Box<Rigidbody>("Crate", Vector3.zero, Vector3.one).isKinematic = true;
        Host.Frame(2);
        Assert.False(nul.activeSelf);

        player.transform.position = new Vector3(0f, 1f, 0f);
        Host.Frame(2);
        Assert.True(nul.activeSelf && extra.activeSelf && wall.activeSelf);
        Assert.True(nul.GetComponent<AudioSource>().isPlaying && start.isPlaying);
        Assert.False(stamina.activeSelf || slots.activeSelf);
        Assert.Equal(Color.red, RenderSettings.ambientLight);
        // The trigger destroys itself, so it can fire only once.
        Assert.True(trigger == null);
    }

    [Fact]
    public void B3_NullChasesThePlayerAtItsSpeedWithHeightPinned()
    {
        Player(new Vector3(20f, 0f, 0f));
        var boss = Spawn<NullChaseBoss>("Null", n => { n.transform.position = new Vector3(0f, 3f, 0f); Set(n, "moveSpeed", 8f); });
        Host.Frame();
        // One frame plus 1 s at moveSpeed 8 covers 7.5–8 units toward the player at x 20, along x
        // only, with y held at 3 although the player stands at y 0.
        Host.Run(1f);
        Assert.InRange(boss.transform.position.x, 7.5f, 8f);
        Assert.Equal(0f, boss.transform.position.z, 3);
        Assert.Equal(3f, boss.transform.position.y);
        Assert.Equal(8f, boss.GetComponent<NavMeshAgent>().speed);
    }

    // The arena: the player at the origin facing null down +z, null's chase off until the fight, a
    // projectile under the player's feet and one aside, each with its health text.
    ProjectileManager[] Arena(float nullZ, bool intro, int health, out PlayerScript player, out NullChaseBoss boss)
    {
        var pl = player = Player(new Vector3(0f, 1f, 0f));
        var nul = new GameObject("Null");
        nul.transform.position = new Vector3(0f, 1f, nullZ);
        nul.AddComponent<BoxCollider>();
        var chase = boss = nul.AddComponent<NullChaseBoss>();
        // The chase stays off until a projectile hit turns it on.
        chase.enabled = false;
        AudioSource Source(float seconds) { var s = new GameObject("Audio").AddComponent<AudioSource>(); s.clip = Clip(seconds); return s; }
        // All projectiles share Null's voice source and the build-up (0.5 s) and loop (60 s)
        // sources.
        AudioSource voice = nul.AddComponent<AudioSource>(), buildUp = Source(0.5f), loop = Source(60f);
        ProjectileManager Projectile(Vector3 at) => Spawn<ProjectileManager>("Projectile", p =>
        {
            p.GetComponent<SphereCollider>().isTrigger = true;
            p.transform.position = p.originalWorldPosition = at;
            p.player = pl.gameObject;
            p.nullGameObject = nul;
            p.nullChaseBossScript = chase;
            p.playerMovementScript = pl;
            p.bossIntro = intro;
            p.nullHealthValue = health;
            p.nullAudioSource = voice;
            p.audStun = Clip(0.5f);
            p.bossAngered = Clip(1f);
            p.bossBuildUpAudioSource = buildUp;
            p.bossLoopAudioSource = loop;
            p.NullsHealth = Text();
            p.targetSceneName = "Win";
            p.playerCaughtSceneName = "Caught";
            p.Aud_Death = Clip(3f);
        }, typeof(SphereCollider), typeof(SpriteRenderer));
        // The first projectile overlaps the player and so gets picked up; the second, 5 to the
        // side, waits until a test moves it.
        return new[] { Projectile(new Vector3(0f, 1f, 0.5f)), Projectile(new Vector3(5f, 1f, 0f)) };
    }

    static void Throw(ProjectileManager p)
    {
        // Waits until the projectile is held (parented), throws with Mouse1, and checks it has
        // left the hand one frame later.
        Until(() => p.transform.parent != null);
        Host.Tap(KeyCode.Mouse1);
        Host.Frame();
        Assert.Null(p.transform.parent);
    }

    [Fact]
    public void B4_ThrownProjectileStartsTheFightThenStunsAndSpeedsUpNull_CatchLoadsCaughtScene()
    {
        var ps = Arena(30f, true, 100, out PlayerScript player, out NullChaseBoss boss);
        var p = ps[0];
        var agent = boss.GetComponent<NavMeshAgent>();
        Off("Spare").AddComponent<ProjectileManager>(); // never started: the intro hit still locks it
        Throw(p);
        Until(() => !p.GetComponent<SpriteRenderer>().enabled);
        // In intro mode the hit starts the fight after a pause: Null is still off at 0.9 s and
        // chasing at 1.1 s, with agent speed 17 and the player's walk at 19.
        Host.Run(0.9f);
        Assert.False(boss.enabled);
        Host.Run(0.2f);
        Assert.True(boss.enabled && p.bossLoopAudioSource.isPlaying);
        Assert.Equal(17f, agent.speed);
        Assert.Equal(19f, Get<float>(player, "walkSpeed"));
        // The projectile's sprite is back, so it can be picked up and thrown again.
        Assert.True(p.GetComponent<SpriteRenderer>().enabled);

        Throw(p);
        Until(() => !p.GetComponent<SpriteRenderer>().enabled);
        // Health went 100 → 99 only now, so the intro hit dealt no damage; every projectile's text
        // shows the same value.
        Assert.All(ps, x => Assert.Equal("Null's Health: 99", x.NullsHealth.text));
        Assert.Equal(23.5f, Get<float>(player, "walkSpeed"));
        Assert.Equal(23.5f, Get<float>(player, "runSpeed"));
        // The stun holds Null in place for more than 0.4 s but less than 0.6 s, and it adds 4.57
        // to Null's speed: 17 + 4.57 = 21.57.
        Vector3 stunnedAt = boss.transform.position;
        Host.Run(0.4f);
        Assert.False(boss.enabled);
        Assert.Equal(stunnedAt, boss.transform.position);
        Host.Run(0.2f);
        Assert.True(boss.enabled);
        Assert.Equal(17f + 4.57f, agent.speed, 3);

        // With nothing else in the way, Null reaches the standing player and Caught loads.
        Until(() => SceneManager.GetActiveScene().name == "Caught");
    }

    [Fact]
    public void B4_HitDuringTheStunKeepsNullStunnedUntilTheLastStunEnds()
    {
        // Null starts 6 ahead with a kinematic Rigidbody, whose kinematic flag must still be set
        // after the stuns.
        var ps = Arena(6f, false, 100, out PlayerScript player, out NullChaseBoss boss);
        var rb = boss.gameObject.AddComponent<Rigidbody>();
        rb.isKinematic = true;
        Throw(ps[0]);
        Until(() => !ps[0].GetComponent<SpriteRenderer>().enabled);
        // Moving the second projectile onto the player gets it picked up, for a second hit while
        // the first stun is still running.
        ps[1].transform.position = player.transform.position;
        Throw(ps[1]);
        Until(() => !ps[1].GetComponent<SpriteRenderer>().enabled);
        Host.Run(0.4f); // the first stun is over, the second is not
        Assert.False(boss.enabled);
        Assert.True(boss.GetComponent<NavMeshAgent>().isStopped);
        Host.Run(0.3f);
        Assert.True(boss.enabled);
        Assert.True(rb.isKinematic);
    }

    [Fact]
    public void B4_LastHitLoadsTheWinSceneWithTheDeathCry()
    {
        // Health 1, so a single hit wins.
        var ps = Arena(10f, false, 1, out _, out _);
        Throw(ps[0]);
        Until(() => SceneManager.GetActiveScene().name == "Win");
        // The death cry plays from an object found by name after the scene load.
        Assert.True(GameObject.Find("PersistentDeathAudio").GetComponent<AudioSource>().isPlaying);
    }

    class Vec3Near : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        readonly float tolerance;
        public Vec3Near(float tolerance) => this.tolerance = tolerance;
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) <= tolerance;
        /// <summary>
        /// Every vector hashes to 0, because vectors within the tolerance must hash alike; only
        /// Equals tells them apart.
        /// </summary>
        public int GetHashCode(Vector3 v) => 0;
    }
}
