/*
 * Tests the menu flow: the warning screen, start and option controls that read and write
 * PlayerPrefs, menu navigation through the EventSystem, hover effects, exit, score texts, the end
 * screens and the AntiCheat check. Each test spawns the component with its fields filled through
 * Set or directly. It then drives input with Host.Tap and Host.Press and time with Host.Frame and
 * Host.Run. Results are read from SceneManager's active scene, PlayerPrefs, Screen,
 * QualitySettings, AudioListener, Cursor and Host.Log. The tests expect the active scene name to
 * be empty until something loads a scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

public class MenuTests : HostTest
{
    [Fact]
    public void M1_WarningScreenShowsWarningThenLoadsBootUp()
    {
        var agreement = new GameObject("Agreement");
        var warning = new GameObject("Warning");
        Spawn<WarningScreenScript>("WarningScreen", w =>
        {
            w.SourceAgreement = agreement;
            w.WarningThingTime = warning;
            w.BootUp = "BootUp";
        });
        // The first frame shows the agreement and hides the warning.
        Host.Frame();
        Assert.True(agreement.activeSelf);
        Assert.False(warning.activeSelf);

        // Space swaps the agreement for the warning. The empty scene name shows no load has
        // happened yet.
        Host.Tap(KeyCode.Space);
        Host.Frame();
        Assert.False(agreement.activeSelf);
        Assert.True(warning.activeSelf);
        Assert.Equal("", SceneManager.GetActiveScene().name);

        // A left click on the warning loads the scene whose name is in BootUp.
        Host.Tap(KeyCode.Mouse0);
        Host.Frame();
        Assert.Equal("BootUp", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(0, "story")]
    [InlineData(1, "endless")]
    [InlineData(2, "act2")]
    public void M2_StartButtonSavesModeAndLoadsGame(int mode, string saved)
    {
        var start = Spawn<StartButton>("Start", s =>
        {
            // currentMode is a private enum field. Its type is read from the field so
            // Enum.ToObject can turn the InlineData int into it: 0, 1 and 2 are saved as story,
            // endless and act2.
            var field = typeof(StartButton).GetField("currentMode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            field.SetValue(s, System.Enum.ToObject(field.FieldType, mode));
        }, typeof(Button));
        // The listener is wired by hand, and Invoke then fires it the way a click would.
        start.GetComponent<Button>().onClick.AddListener(start.StartGame);

        start.GetComponent<Button>().onClick.Invoke();
        // The scene load shows up after a frame, so the scene is checked after Host.Frame.
        Host.Frame();

        Assert.Equal(saved, PlayerPrefs.GetString("CurrentMode"));
        Assert.Equal("GameArea", SceneManager.GetActiveScene().name);
    }

    static string Scene => SceneManager.GetActiveScene().name;
    /// <summary>
    /// A silent mono clip at 1000 samples per second. For example, Clip(2f) has 2000 samples.
    /// </summary>
    static AudioClip Clip(float seconds) => AudioClip.Create("clip", (int)(seconds * 1000), 1, 1000, false);

    /// <summary>
    /// Builds an OptionIndex whose OptionName is the object's own name, so the name is also the
    /// PlayerPrefs key. The control T and any extra components are added, and setup runs on T
    /// inside the spawn callback.
    /// </summary>
    static T Option<T>(string name, System.Action<T> setup, params System.Type[] extra) where T : Component
    {
        var types = new System.Collections.Generic.List<System.Type>(extra) { typeof(T) };
        return Spawn<OptionIndex>(name, o => { Set(o, "OptionName", name); setup?.Invoke(o.GetComponent<T>()); }, types.ToArray()).GetComponent<T>();
    }

    [Fact]
    public void M3_OptionsLoadSavedValuesSaveChangesAndApplyThem()
    {
        // The saved values are written before the options spawn, so loading has something to read.
        // vSyncCount is reset to show that loading does not apply a value.
        PlayerPrefs.SetInt("VSync", 1);
        PlayerPrefs.SetInt("Fullscreen", 1);
        PlayerPrefs.SetFloat("Volume", 3f);
        PlayerPrefs.SetInt("Resolution", 1);
        QualitySettings.vSyncCount = 0;
        var vsync = Option<Toggle>("VSync", null);
        var full = Option<Toggle>("Fullscreen", null);
        var background = Option<Toggle>("RunInBackground", null);
        var volume = Option<Slider>("Volume", s => s.maxValue = 9);
        // Sensitivity has no saved value, so the slider's own 0.7 is expected to be written into
        // prefs.
        Option<Slider>("Sensitivity", s => s.value = 0.7f);
        // The resolution option also needs ResolutionHandling, with its dropdown field pointing at
        // this same control.
        var res = Option<TMP_Dropdown>("Resolution", d => Set(d.GetComponent<ResolutionHandling>(), "resolutionDropdown", d), typeof(ResolutionHandling));
        Host.Frame();

        Assert.True(vsync.isOn && full.isOn && !background.isOn);
        Assert.Equal(3f, volume.value);
        Assert.Equal(0.7f, PlayerPrefs.GetFloat("Sensitivity"));
        Assert.Equal(1, res.value);
        Assert.Equal((0, 1f, 1920), (QualitySettings.vSyncCount, AudioListener.volume, Screen.width)); // loading applies nothing

        // Each change is applied and saved at once. VSync off gives count 0, volume 4.5 on a
        // maximum of 9 gives listener volume 0.5, and index 0 is 1280 × 720.
        vsync.isOn = false;
        full.isOn = false;
        background.isOn = true;
        volume.value = 4.5f;
        res.value = 0;
        Assert.Equal((0, false, true), (QualitySettings.vSyncCount, Screen.fullScreen, Application.runInBackground));
        // The last argument is precision, 4 decimal places, because 4.5 / 9 goes through float
        // arithmetic.
        Assert.Equal(0.5f, AudioListener.volume, 4);
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        Assert.Equal((0, 0, 1), (PlayerPrefs.GetInt("VSync"), PlayerPrefs.GetInt("Fullscreen"), PlayerPrefs.GetInt("RunInBackground")));
        Assert.Equal((4.5f, 0), (PlayerPrefs.GetFloat("Volume"), PlayerPrefs.GetInt("Resolution")));
    }

    /// <summary>
    /// The dropdown starts with a placeholder option so the test can show it being replaced. One
    /// frame runs ResolutionHandling's start-up.
    /// </summary>
    static TMP_Dropdown ResolutionDropdown()
    {
        var dropdown = new GameObject("Dropdown").AddComponent<TMP_Dropdown>();
        dropdown.options.Add(new TMP_Dropdown.OptionData("placeholder"));
        Spawn<ResolutionHandling>("Resolutions", r => Set(r, "resolutionDropdown", dropdown));
        Host.Frame();
        return dropdown;
    }

    [Fact]
    public void M4_ResolutionDropdownListsResolutionsAndSelectsSavedOrCurrent()
    {
        // current has no saved Resolution, so it selects the entry for the current 1920 width,
        // index 2. saved reads index 1.
        var current = ResolutionDropdown();
        PlayerPrefs.SetInt("Resolution", 1);
        var saved = ResolutionDropdown();

        Assert.Equal(new[] { "1280 × 720", "1600 × 900", "1920 × 1080" }, current.options.ConvertAll(o => o.text));
        Assert.Equal(2, current.value);
        Assert.Equal(1, saved.value);
    }

    /// <summary>
    /// The object stays inactive while Set fills uc, firstButton and back. Activating it afterwards
    /// runs the menu's enable logic with those fields already in place.
    /// </summary>
    static GameObject Menu(string name, UIController uc, Selectable first, GameObject back, bool active)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var menu = go.AddComponent<MenuController>();
        Set(menu, "uc", uc);
        Set(menu, "firstButton", first);
        Set(menu, "back", back);
        go.SetActive(active);
        return go;
    }

    [Fact]
    public void M5_OpeningMenuSelectsFirstButtonAndCancelGoesBack()
    {
        var events = new GameObject("EventSystem").AddComponent<EventSystem>();
        var uc = new GameObject("UI").AddComponent<UIController>();
        var play = new GameObject("Play").AddComponent<Button>();
        var volume = new GameObject("Volume").AddComponent<Slider>();
        // Main has no back target (null). Options goes back to main.
        var main = Menu("Main", uc, play, null, true);
        var options = Menu("Options", uc, volume, main, false);
        Host.Frame();
        Assert.Same(play.gameObject, events.currentSelectedGameObject);

        // Enabling options selects its first control, the volume slider.
        options.SetActive(true);
        main.SetActive(false);
        Host.Frame();
        Assert.Same(volume.gameObject, events.currentSelectedGameObject);

        // Escape on options reactivates main and deactivates options. Main's enable then selects
        // Play again.
        Host.Tap(KeyCode.Escape);
        Host.Frame();
        Assert.True(main.activeSelf);
        Assert.False(options.activeSelf);
        Assert.Same(play.gameObject, events.currentSelectedGameObject);

        Host.Tap(KeyCode.Escape); // the main menu has nowhere to go back to
        Host.Frame();
        Assert.True(main.activeSelf);
    }

    [Fact]
    public void M6_HoverAndSelectUnderlineSwapSpriteAndKnobFollowsSlider()
    {
        // The underliner's text field points at its own TMP_Text. Bold is set to show that only
        // the Underline flag is added and removed.
        var label = Spawn<TextUnderliner>("Label", u => Set(u, "text", u.GetComponent<TMP_Text>())).GetComponent<TMP_Text>();
        label.fontStyle = FontStyles.Bold;
        var play = Spawn<MouseoverScript>("Play", m =>
        {
            // MouseoverScript's private events are fetched with Get and wired to the underliner.
            // The Button lets Select raise them as well as pointer enter and exit.
            Get<UnityEvent>(m, "mouseOver").AddListener(() => label.GetComponent<TextUnderliner>().Underline(true));
            Get<UnityEvent>(m, "mouseLeave").AddListener(() => label.GetComponent<TextUnderliner>().Underline(false));
        }, typeof(Button));
        var pointer = new PointerEventData(null);

        // Selecting adds Underline and keeps Bold. Selecting another button removes only
        // Underline.
        play.GetComponent<Button>().Select();
        Assert.Equal(FontStyles.Bold | FontStyles.Underline, label.fontStyle);
        new GameObject("Quit").AddComponent<Button>().Select();
        Assert.Equal(FontStyles.Bold, label.fontStyle);
        play.OnPointerEnter(pointer);
        Assert.Equal(FontStyles.Bold | FontStyles.Underline, label.fontStyle);
        play.OnPointerExit(pointer);
        Assert.Equal(FontStyles.Bold, label.fontStyle);

        var image = new GameObject("Act2").AddComponent<Image>();
        var sprite = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0.5f));
        var soon = new GameObject("ComingSoon");
        soon.SetActive(false);
        // isPlaceholderImage makes hovering also activate the placeholderText object, as well as
        // swapping the sprite.
        Spawn<ImageChangeMouseHover>("Act2Button", h => { h.actImage = image; h.hoverSprite = sprite; h.isPlaceholderImage = true; h.placeholderText = soon; })
            .OnPointerEnter(pointer);
        Assert.Same(sprite, image.sprite);
        Assert.True(soon.activeSelf);

        var slider = new GameObject("Slider").AddComponent<Slider>();
        slider.maxValue = 9;
        slider.value = 4.5f;
        var knob = new GameObject("Knob").AddComponent<RectTransform>();
        // A half-full slider (4.5 of 9) puts the knob at 180.5°. That gives x = 42·cos 180.5° ≈
        // -42, y = 42·sin 180.5° ≈ -0.37, and rotation 180.5 - 90 = 90.5.
        Spawn<SliderKnob>("Circle", k => { Set(k, "knob", knob); Set(k, "slider", slider); });
        Host.Frame();
        Assert.Equal(-42f, knob.localPosition.x, 2); // 180.5 degrees on a radius of 42
        Assert.Equal(-0.37f, knob.localPosition.y, 2);
        Assert.Equal(90.5f, knob.localRotation.eulerAngles.z, 2);
    }

    [Fact]
    public void M7_BootSetsSavedVolume()
    {
        AudioListener.volume = 0f;
        // With no saved Volume, boot sets the listener to 1. With 4.5 saved, it applies the same
        // 0..9 mapping as the slider, giving 0.5.
        Host.Boot();
        Assert.Equal(1f, AudioListener.volume);

        PlayerPrefs.SetFloat("Volume", 4.5f);
        Host.Boot();
        Assert.Equal(0.5f, AudioListener.volume, 4);
    }

    [Fact]
    public void M8_ExitPlaysThanksThenQuitsAndShowCursorFreesTheCursor()
    {
        // The button's own AudioSource serves as the BaldiSource field and is already playing a 10
        // s clip. aud_Thanks is a 2 s clip.
        var exit = Spawn<ExitButtonScript>("Exit", e => Set(e, "aud_Thanks", Clip(2f)), typeof(Button), typeof(AudioSource));
        var baldi = exit.GetComponent<AudioSource>();
        Set(exit, "BaldiSource", baldi);
        baldi.clip = Clip(10f);
        baldi.Play();
        exit.GetComponent<Button>().onClick.AddListener(exit.ExitGame);

        exit.GetComponent<Button>().onClick.Invoke();
        // Quitting waits for the 2 s thanks clip: it has not happened at 1.9 s and has by 2.1 s.
        // Until then the cursor stays locked and hidden.
        Host.Run(1.9f);
        Assert.False(Host.Quitted);
        Assert.Equal((CursorLockMode.Locked, false), (Cursor.lockState, Cursor.visible));
        Host.Run(0.2f);
        Assert.True(Host.Quitted);

        // ShowCursor unlocks and shows the cursor on its first frame.
        Spawn<ShowCursor>("Cursor");
        Host.Frame();
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
    }

    [Fact]
    public void M9_ScoreTextsComeFromSavedPrefs()
    {
        PlayerPrefs.SetInt("HighBooks", 12);
        PlayerPrefs.SetString("CurrentMode", "endless");
        PlayerPrefs.SetInt("CurrentBooks", 7);
        var high = new GameObject("High").AddComponent<TextMeshProUGUI>();
        high.text = "Endless";
        // EndlessTextScript keeps the label's existing text and adds the saved HighBooks on a new
        // line.
        Spawn<EndlessTextScript>("EndlessText", e => Set(e, "text", high));
        var panel = new GameObject("ScorePanel");
        panel.SetActive(false);
        var score = new GameObject("Score").AddComponent<TextMeshProUGUI>();
        // ScoreScript activates the panel and writes the saved CurrentBooks into the score text.
        Spawn<ScoreScript>("ScoreScript", s => { Set(s, "scoreText", panel); Set(s, "text", score); });
        Host.Frame();

        Assert.Equal("Endless\nHigh Score: 12 Notebooks", high.text);
        Assert.True(panel.activeSelf);
        Assert.Equal("Score:\n7 Notebooks", score.text);
    }

    /// <summary>
    /// When player is false, the VideoPlayer field stays null. skip may also be null, which the
    /// last test uses.
    /// </summary>
    static GameOverScript GameOver(string next, Button skip, bool player, params VideoClip[] videos) =>
        Spawn<GameOverScript>("GameOver", g =>
        {
            g.videos = videos;
            g.gameOverVideo = player ? g.GetComponent<VideoPlayer>() : null;
            g.overScene = next;
            g.skipButton = skip;
        }, typeof(RawImage), typeof(VideoPlayer));

    [Fact]
    public void M10_GameOverVideoLoadsSceneAfterItsEndAndDelayOrOnSkip()
    {
        // Audio is paused first to show that the game-over screen unpauses it on start.
        AudioListener.pause = true;
        var skip = new GameObject("Skip").AddComponent<Button>();
        GameOver("MainMenu", skip, true, new VideoClip("A", 3), new VideoClip("B", 3));
        Host.Frame();
        Assert.False(AudioListener.pause);
        // Skip loads overScene right away, before any video has ended.
        skip.onClick.Invoke();
        Host.Frame();
        Assert.Equal("MainMenu", Scene);

        // Two clips of 2 and 4 s. The length is read back from the chosen clip, so the timing
        // holds whichever one plays: the scene loads about 5 s after the clip's length.
        var over = GameOver("Results", new GameObject("Skip").AddComponent<Button>(), true, new VideoClip("A", 2), new VideoClip("B", 4));
        Host.Frame();
        Assert.NotNull(over.rawImage);
        Assert.True(over.gameOverVideo.isPlaying);
        float length = (float)over.gameOverVideo.clip.length;
        // Running to one frame short of length + 4.9 s keeps the check before the load. The next
        // 0.2 s crosses it.
        Host.Run(length + 4.9f - Host.FrameTime);
        Assert.Equal("MainMenu", Scene);
        Host.Run(0.2f);
        Assert.Equal("Results", Scene);
    }

    [Fact]
    public void M11_YouWonAfterItsClipAndSceneChanger2AfterItsAnimationLoadTheirScenes()
    {
        AudioListener.pause = true; // the game's pause holds other sources
        var won = Spawn<YouWonScript>("YouWon", null, typeof(AudioSource)).GetComponent<AudioSource>();
        won.clip = Clip(3f);
        won.Play();
        // The 3 s clip: no load at 2.9 s, MainMenu by 3.1 s, and by then the listener pause has
        // been released.
        Host.Run(2.9f);
        Assert.Equal("", Scene);
        Host.Run(0.2f);
        Assert.Equal("MainMenu", Scene);
        Assert.False(AudioListener.pause);

        var animator = Spawn<SceneChanger2>("Credits", c => { c.sceneToLoad = "WarningScreen"; c.animationStateName = "Roll"; }, typeof(Animator))
            .GetComponent<Animator>();
        // SetStateLength gives the Roll state a 2 s length in the harness. The scene loads after
        // that state ends: not at 1.9 s, done by 2.1 s.
        animator.SetStateLength("Roll", 2f);
        animator.Play("Roll");
        Host.Run(1.9f);
        Assert.Equal("MainMenu", Scene);
        Host.Run(0.2f);
        Assert.Equal("WarningScreen", Scene);
    }

    [Fact]
    public void M12_AntiCheatDestroysExplorerWarnsAndQuitsOnlyWhenItIsThere()
    {
        // The log is cleared so that only this test's messages are checked.
        Host.Log.Clear();
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        // With no object named ExplorerBehaviour, nothing happens: no quit, no log line, and the
        // cursor is left as set.
        Spawn<AntiCheat>("AntiCheat");
        Host.Frame();
        Assert.False(Host.Quitted);
        Assert.Empty(Host.Log);

        // With such an object present, AntiCheat destroys it, logs one warning, quits and frees
        // the cursor.
        var explorer = new GameObject("ExplorerBehaviour");
        Spawn<AntiCheat>("AntiCheat");
        Host.Frame();
        Assert.True(explorer == null);
        Assert.Equal(new[] { "Warning: Yeah, Nice Try." }, Host.Log);
        Assert.True(Host.Quitted);
        Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
    }

    [Fact]
    public void MenuMistakes_MissingSkipButtonOrPlayerAndTooHighSavedResolution()
    {
        Host.Log.Clear();
        // With no skip button and no VideoPlayer, two warnings are logged. The scene still loads
        // after about 5 s: not at 4.9 s, done by 5.1 s.
        GameOver("Results", null, false);
        Host.Frame();
        Assert.Equal(2, Host.Log.FindAll(l => l.StartsWith("Warning: ")).Count);
        Host.Run(4.9f);
        Assert.Equal("", Scene);
        Host.Run(0.2f);
        Assert.Equal("Results", Scene);

        // Saved index 7 is past the three entries, so the dropdown falls back to the current
        // resolution, index 2.
        PlayerPrefs.SetInt("Resolution", 7);
        Assert.Equal(2, ResolutionDropdown().value);
    }
}
