using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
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
        Host.Frame();
        Assert.True(agreement.activeSelf);
        Assert.False(warning.activeSelf);

        Host.Tap(KeyCode.Space);
        Host.Frame();
        Assert.False(agreement.activeSelf);
        Assert.True(warning.activeSelf);
        Assert.Equal("", SceneManager.GetActiveScene().name);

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
            var field = typeof(StartButton).GetField("currentMode", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            field.SetValue(s, System.Enum.ToObject(field.FieldType, mode));
        }, typeof(Button));
        start.GetComponent<Button>().onClick.AddListener(start.StartGame);

        start.GetComponent<Button>().onClick.Invoke();
        Host.Frame();

        Assert.Equal(saved, PlayerPrefs.GetString("CurrentMode"));
        Assert.Equal("GameArea", SceneManager.GetActiveScene().name);
    }
}
