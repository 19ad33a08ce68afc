using UnityEngine;
using Xunit;

/// <summary>
/// The main flow as the player runs it: launch, title, map, a level and back, the back key and the
/// sound setting.
/// </summary>
public class FlowTests : BoardCase
{
    [Fact]
    public void LaunchShowsTheTitleAndPlayOpensTheMapWithOnlyLevelOneOpen()
    {
        PlayerKit.Launch();
        Assert.Contains("<Button_Play>", PlayerKit.Run("wait 2"));
        string map = PlayerKit.Run("click Button_Play", "wait 4");
        Assert.Contains("== scene LevelSelect", map);
        Assert.Contains("<Buttons_Levels_Lv1 Current>", map);
        Assert.Contains("<Buttons_Levels_Lv2 Future>", map);
        Assert.Contains("<Buttons_Levels_Lv11 Future>", map);
    }

    [Fact]
    public void ALevelButtonOpensItsGoalsAndPlayingCostsALife()
    {
        PlayerKit.Launch();
        string popup = PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_X", "wait 1", "click Buttons_Levels_Lv1", "wait 1");
        Assert.Contains("[Popup_WinLose]", popup);
        Assert.Contains("Number_Level: Level 1", popup);
        int lives = EnergySystem.instance.energyLeft;
        string level = PlayerKit.Run("click Button_Play", "wait 5");
        Assert.Contains("== scene LevelLoader", level);
        Assert.Contains("board ", level);
        Assert.Equal(lives - 1, EnergySystem.instance.energyLeft);
    }

    [Fact]
    public void BackKeyClosesTheTopPopup()
    {
        PlayerKit.Launch();
        Assert.Contains("[Popup_WinLose]", PlayerKit.Run("wait 2", "click Button_Play", "wait 4"));
        Assert.DoesNotContain("[Popup_WinLose]", PlayerKit.Run("key Escape", "wait 1"));
    }

    [Fact]
    public void SoundToggleMutesAndIsKeptAfterARestart()
    {
        PlayerKit.Launch();
        Assert.Contains("<Button_SFX off>", PlayerKit.Run("wait 2", "click Button_Settings", "click Button_SFX", "wait 1"));
        Assert.True(ServerData.GetInstance().IsMute());
        PlayerKit.Launch(dataFolder: PlayerKit.data);
        Assert.Contains("<Button_SFX off>", PlayerKit.Run("wait 2"));
        Assert.True(ServerData.GetInstance().IsMute());
    }

    [Fact]
    public void FivePressesOfNewGameOpenEveryLevelOnTheShownMap()
    {
        PlayerKit.Launch();
        PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_X", "wait 1");
        string map = PlayerKit.Run("click Button_NewGame", "click Button_NewGame", "click Button_NewGame", "click Button_NewGame", "click Button_NewGame", "wait 0.5");
        Assert.DoesNotContain(" Future>", map);
    }

    [Fact]
    public void AHandlerThatThrowsOnAClickIsLoggedAndTheGameGoesOn()
    {
        PlayerKit.Launch();
        PlayerKit.Run("wait 2");
        GameObject.Find("Button_Play").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => throw new System.InvalidOperationException("handler fault"));
        PlayerKit.Run("click Button_Play");
        Assert.Contains(Engine.Errors, e => e.Message == "handler fault");
        Assert.Contains("== scene LevelSelect", PlayerKit.Run("wait 4"));
    }
}
