/*
 * Tests the HUD pieces inside the host harness: captions spawned by CaptionManager, a
 * CaptionControllerImproved following its source, the gauge manager with its CircleSlider gauges,
 * and the act intro fade. Each test builds its scene objects by hand, then moves simulated time
 * forward with Host.Frame and Host.Run and checks placement, scale, alpha, sprites and lifetimes
 * at chosen moments. The static helpers build the object shapes these components look for.
 * Renaming a child such as CaptionText, or dropping a sibling component, changes what the
 * components and the assertions find.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HudTests : HostTest
{
    /// <summary>
    /// Caption scale at full size. The tests multiply it by the expected distance factor, such as
    /// 0.7 or 0.4, instead of checking raw numbers.
    /// </summary>
    static readonly Vector3 FullScale = new Vector3(2.179296f, 0.8004618f, 1f);

    // The caption prefab as the scene holds it: a RectTransform with the controller, a CanvasGroup
    // and a "CaptionText" child with TMP text.
    static GameObject CaptionTemplate<T>() where T : Component
    {
        var caption = new GameObject("Caption", typeof(RectTransform), typeof(T));
        // The child has to be named CaptionText because the tests look the text up with
        // Find("CaptionText"). The template is not parented to anything, so it never counts as a
        // canvas child.
        new GameObject("CaptionText", typeof(TextMeshProUGUI)).transform.SetParent(caption.transform);
        return caption;
    }

    /// <summary>
    /// An empty object at a world position, used as a caption source. It has no AudioSource unless
    /// the test adds one, as the door case does and the bell case does not.
    /// </summary>
    static Transform Source(string name, Vector3 at)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        return go.transform;
    }

    /// <summary>
    /// The MainCamera tag is what lets code reach this camera through Camera.main. C2 passes the
    /// camera to Setup directly instead.
    /// </summary>
    static Camera MainCamera() => new GameObject("Camera", typeof(Camera)) { tag = "MainCamera" }.GetComponent<Camera>();

    /// <summary>
    /// Float check with a default window of ±0.01. For example, Near(0.15f, 0.1502f) passes and
    /// Near(0.15f, 0.162f) fails.
    /// </summary>
    static void Near(float expected, float actual, float tolerance = 0.01f) => Assert.InRange(actual, expected - tolerance, expected + tolerance);

    [Fact]
    public void C1_CaptionManagerSpawnsPlacedScaledTimedCaptions()
    {
        Camera cam = MainCamera();
        Transform canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).transform;
        GameObject template = CaptionTemplate<CaptionController>();
        var manager = Spawn<CaptionManager>("Captions", m => { m.captionTemplate = template; m.canvasTransform = canvas; m.obfuscationRadius = 0f; });
        // Spawning the manager leaves the template inactive, so only clones show up. Because the
        // template sits outside the canvas, canvas.childCount equals the number of live captions.
        Assert.False(template.activeSelf);

        // A 3D sound 20 to the left: its own range 2..38 replaces the global 5..60, so scale 0.7.
        Transform left = Source("Door", new Vector3(-20f, 0f, 0f));
        var door = left.gameObject.AddComponent<AudioSource>();
        // 20 lies halfway through 2..38, since (20 - 2) / 36 = 0.5. The test expects that position
        // to map to scale factor 0.7.
        door.spatialBlend = 1f; door.minDistance = 2f; door.maxDistance = 38f;
        manager.SpawnCaption(left, "*Door creaks*", Color.red, 1f);
        manager.SpawnCaption(null, "nobody", Color.white); // no source: nothing spawns
        // Only the door caption is counted, because the call with a null source added nothing.
        Assert.Equal(1, canvas.childCount);
        var rect = (RectTransform)canvas.GetChild(0);
        var text = rect.Find("CaptionText").GetComponent<TextMeshProUGUI>();
        Assert.Equal("*Door creaks*", text.text);
        Assert.Equal(Color.red, text.color);
        // The camera's default forward is +z, so a source on -x is on the left. Ring anchors sit
        // 0.35 from the centre, so left gives x 0.15 and vertically centred gives y 0.5.
        Near(0.15f, rect.anchorMin.x); Near(0.5f, rect.anchorMin.y);
        Near(FullScale.x * 0.7f, rect.localScale.x); Near(FullScale.y * 0.7f, rect.localScale.y);

        // Facing the source moves the caption to the top of the ring.
        cam.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
        // Yaw -90 turns the forward direction from +z to -x, straight at the door. Placement is
        // only recomputed during a frame, so the anchors change to (0.5, 0.85) after Host.Frame
        // and not when the rotation is set.
        Host.Frame();
        Near(0.5f, rect.anchorMin.x); Near(0.85f, rect.anchorMin.y);

        // A 2D audio source (spatialBlend 0): fixed below centre at full size; permanent (time 0).
        var radio = new GameObject("Radio", typeof(AudioSource)).GetComponent<AudioSource>();
        // Placing the source 100 units away shows that distance does not matter for a 2D source.
        // Scale stays at FullScale and the offset stays a fixed 120 below centre.
        radio.transform.position = new Vector3(100f, 0f, 0f);
        manager.SpawnCaption(radio.transform, "*Music*", Color.yellow, 0f);
        var flat = (RectTransform)canvas.GetChild(1);
        Assert.Equal(new Vector2(0.5f, 0.5f), flat.anchorMin);
        Assert.Equal(new Vector2(0f, -120f), flat.anchoredPosition);
        Assert.Equal(FullScale, flat.localScale);
        Assert.Equal(1f, flat.GetComponent<CanvasGroup>().alpha);

        Host.Run(1.05f); // the door's second is up; the music stays with its source
        // Unity's overloaded == reports a destroyed object as null, and that is how destruction is
        // checked here and below.
        Assert.True(rect == null);
        Assert.True(flat != null);
        Object.Destroy(radio.gameObject);
        // Object.Destroy takes effect at the end of a frame, so frames are run before the
        // permanent caption is expected to be gone with its source.
        Host.Frame(2);
        Assert.True(flat == null);
    }

    [Fact]
    public void C2_CaptionControllerImprovedTracksItsSource()
    {
        Camera cam = MainCamera();
        var caption = CaptionTemplate<CaptionControllerImproved>();
        var controller = caption.GetComponent<CaptionControllerImproved>();
        var rect = (RectTransform)caption.transform;
        Transform bell = Source("Bell", new Vector3(4f, 0f, 0f)); // inside minDistance: full size

        // Arguments passed: source, text, colour, a 2 s lifetime, camera, 5 and 60 as the distance
        // range, 0.4 as the smallest scale, then 5 and 0. The bell at x 4 is inside 5, so it gets
        // full scale, and it is to the right, so anchor x is 0.85.
        controller.Setup(bell, "*Bell*", Color.cyan, 2f, cam, 5f, 60f, 0.4f, 5f, 0f);
        Assert.Equal("*Bell*", caption.transform.Find("CaptionText").GetComponent<TMP_Text>().text);
        Near(0.85f, rect.anchorMin.x); Near(0.5f, rect.anchorMin.y);
        Near(FullScale.x, rect.localScale.x);

        // Behind the camera and beyond maxDistance: bottom of the ring, fading out to minScale.
        bell.position = new Vector3(0f, 0f, -80f);
        // z -80 is straight behind the camera at the origin and 20 past the 60 maximum. After 0.5
        // s the caption is at the bottom of the ring, alpha is near 0 and scale is at the 0.4
        // floor.
        Host.Run(0.5f);
        Near(0.5f, rect.anchorMin.x); Near(0.15f, rect.anchorMin.y);
        Near(0f, caption.GetComponent<CanvasGroup>().alpha);
        Near(FullScale.x * 0.4f, rect.localScale.x);
        Assert.True(caption != null); // out of range, but alive until its time

        // Total elapsed is 0.5 + 1.55 = 2.05 s, just past the 2 s lifetime, so the caption has
        // destroyed itself.
        Host.Run(1.55f);
        Assert.True(caption == null);
    }

    /// <summary>
    /// A blank 4x4 sprite. Only its identity matters, because the tests compare sprites with
    /// Assert.Same.
    /// </summary>
    static Sprite NewSprite() => Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));

    // The gauge prefab: a CircleSlider with its ring and icon images, five ring sprites and an Animator.
    static CircleSlider GaugePrefab()
    {
        var prefab = new GameObject("GaugePrefab", typeof(RectTransform), typeof(Animator)).AddComponent<CircleSlider>();
        prefab.sliderImage = new GameObject("Ring", typeof(Image)).GetComponent<Image>();
        prefab.icon = new GameObject("Icon", typeof(Image)).GetComponent<Image>();
        prefab.sliderImage.transform.SetParent(prefab.transform);
        prefab.icon.transform.SetParent(prefab.transform);
        // Five ring sprites, indexed 0 to 4. The test expects index 0 when full and 4 when empty;
        // for example, fill 0.4 gives (1 - 0.4) * 4 = 2.4, which selects index 2.
        prefab.sliderSprites = Enumerable.Range(0, 5).Select(_ => NewSprite()).ToArray();
        return prefab;
    }

    [Fact]
    public void C3_GaugeManagerTicksRenamesRefusesAndRemoves()
    {
        CircleSlider prefab = GaugePrefab();
        // Set writes the named fields: the gauge prefab and a cap of two gauges at once.
        var manager = Spawn<GaugeManager>("Gauges", m => { Set(m, "sliderPref", prefab); Set(m, "maxSlidersAmount", 2); });
        Sprite dash = NewSprite();
        int ended = 0;
        CircleSlider removed = null;
        // The hook is static, so it outlives the test. It is assigned with = here so that a
        // handler left by another test does not also run.
        GaugeManager.OnGaugeDeactivated = s => removed = s;

        // The first Tick for a name creates a gauge named after it, with the given icon, and
        // starts the activate animation. The returned CircleSlider is expected to be a Gauge.
        var gauge = Assert.IsType<Gauge>(manager.Tick(2f, "Dash", dash, null, () => ended++));
        Assert.Equal("Dash", gauge.name);
        Assert.Same(dash, gauge.icon.sprite);
        Assert.True(gauge.GaugeAnimator.GetCurrentAnimatorStateInfo(0).IsName(Gauge.activateAnim));

        Host.Run(1.2f); // 0.8 s of 2 left: fill 0.4, sprite (1 - 0.4) * 4 -> 2
        Assert.Same(prefab.sliderSprites[2], gauge.sliderImage.sprite);

        // Ticking a name that is already active restarts that gauge with the new 1 s time and
        // returns the same instance.
        Assert.Same(gauge, manager.Tick(1f, "Dash", dash, null, () => ended++)); // restarts, no new gauge
        // CreateGaugeInstance skips the name lookup and adds a " (1)" suffix because the key is
        // taken. It uses the second slot, which is why the next Tick is refused.
        Assert.Equal("Dash (1)", manager.CreateGaugeInstance(dash, 5f, "Dash").name);
        Assert.Null(manager.Tick(1f, "Jump", dash)); // past the maximum of 2
        // activeSliders is keyed by gauge name. Ordering the keys makes the comparison independent
        // of dictionary order.
        Assert.Equal(new[] { "Dash", "Dash (1)" }, manager.activeSliders.Keys.OrderBy(k => k));

        // 1.05 s after the restart, the 1 s time has run out. The end callback has run exactly
        // once, because the first timer was replaced rather than fired. Fill is 0, so the sprite
        // is index 4, and the deactivate animation plays.
        Host.Run(1.05f);
        Assert.Equal(1, ended);
        Assert.False(gauge.Activated);
        Assert.Same(prefab.sliderSprites[4], gauge.sliderImage.sprite);
        Assert.True(gauge.GaugeAnimator.GetCurrentAnimatorStateInfo(0).IsName(Gauge.deactivateAnim));

        Host.Run(1.25f); // after the hide animation: removed and destroyed
        // The deactivation hook received the same gauge before it was destroyed, and its key has
        // left activeSliders.
        Assert.Same(gauge, removed);
        Assert.True(gauge == null);
        Assert.Equal(new[] { "Dash (1)" }, manager.activeSliders.Keys);
    }

    [Fact]
    public void GaugeTick_OptionOffNegativeOrZeroTimeAndInactiveManager()
    {
        // With the Gauges option off, Tick still times out and runs callbacks, but it leaves the
        // slider unchanged.
        PlayerPrefsExtension.SetBool("Gauges", false);
        var manager = Spawn<GaugeManager>("Gauges", m => Set(m, "sliderPref", GaugePrefab()));
        int ended = 0;
        // The gauge is kept so the test can check at the end that it was never hidden.
        CircleSlider gauge = manager.Tick(-1f, "Slow", null, null, () => ended++);
        manager.Tick(0f, "Now", null, null, () => ended += 10);
        Assert.Equal(10, ended); // zero time: the callback runs inside Tick
        // 0.95 s is before the 1 s wait and adds nothing. The next 0.1 s crosses it, so ended goes
        // from 10 to 11.
        Host.Run(0.95f);
        Assert.Equal(10, ended);
        Host.Run(0.1f);
        Assert.Equal(11, ended); // -1 waits 1 s
        Assert.True(gauge.Activated); // gauges off: the slider is neither updated nor hidden

        // With the manager's object inactive, Tick creates nothing and returns null.
        manager.gameObject.SetActive(false);
        Assert.Null(manager.Tick(1f, "Late", null));
    }

    [Fact]
    public void C4_IntroEffectShowsTipThenFades()
    {
        Image screen = new GameObject("ActScreen", typeof(Image)).GetComponent<Image>();
        TextMeshProUGUI Text(string name) => new GameObject(name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        string[] tips = { "Run!", "Hide.", "Read the notebooks." };
        // Random is seeded the same way before computing expected and before the intro runs, so
        // the intro's Random.Range picks the same tip. Any other Random call in between would
        // break this.
        Random.InitState(7);
        string expected = tips[Random.Range(0, tips.Length)];
        Random.InitState(7);
        var intro = Spawn<IntroEffect_Script>("Intro", i =>
        {
            i.actScreen = screen; i.actText = Text("Act"); i.actDescription = Text("Desc"); i.actTips = Text("Tips");
            i.tipList = tips;
        });
        // A second intro with no tipList shows what happens with an empty list. Its editor text is
        // expected to be cleared.
        var noTips = Spawn<IntroEffect_Script>("Intro2", i =>
        {
            i.actScreen = new GameObject("Screen2", typeof(Image)).GetComponent<Image>();
            i.actText = Text("Act2"); i.actDescription = Text("Desc2"); i.actTips = Text("Tips2");
            i.actTips.text = "editor text";
        });
        // One frame runs both intros' start-up, which is where the tip is chosen.
        Host.Frame();
        Assert.Equal(expected, intro.actTips.text);
        Assert.Equal("", noTips.actTips.text); // an empty tip list clears the text

        // 2.5 s of holding plus 0.75 s, half of the 1.5 s fade, gives alpha (250 / 255) / 2 ≈ 0.49
        // for every graphic. The wider 0.03 window allows for frame steps.
        Host.Run(2.5f + 0.75f); // halfway through the 1.5 s fade from 250/255
        foreach (Graphic g in new Graphic[] { screen, intro.actText, intro.actDescription, intro.actTips })
            Near(250f / 255f / 2f, g.color.a, 0.03f);
        Assert.True(screen.gameObject.activeSelf);

        // 3.25 + 0.8 = 4.05 s is past the fade's end at 4.0 s. Alpha is 0 and the screen object
        // has been deactivated.
        Host.Run(0.8f);
        Assert.Equal(0f, intro.actTips.color.a);
        Assert.False(screen.gameObject.activeSelf);
    }
}
