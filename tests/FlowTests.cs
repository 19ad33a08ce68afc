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
}

public class FlowLevelTests : BoardCase
{
    static string Level1(GameType type)
    {
        PlayerKit.Launch(type);
        return PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_Play", "wait 6");
    }

    [Fact]
    public void ASwipeSwapsTwoPiecesAndTheMatchCountsAMoveAndScores()
    {
        Assert.Contains("moves left 20  score 0", Level1(GameType.Matching3));
        // Level 1's tutorial asks for this swap: the red piece at (5,4) down into row 3.
        string after = PlayerKit.Run("swipe 5 4 0 -1", "wait 3");
        Assert.Contains("moves left 19", after);
        Assert.True(Game.instance.board.state.goal.score > 0);
        Assert.Contains("Number_Steps: 19", after);
    }

    [Fact]
    public void AWonLevelIsSavedUnlocksTheNextAndClosingReturnsToTheMap()
    {
        Level1(GameType.PopSpinner);
        string won = PlayerKit.Run("click Button_Skip", "wait 1", "click Button_Continue", "wait 1", "tap 4 5", "wait 3", "click Button_Continue",
            "tap 0 0", "wait 3", "tap 2 0", "wait 3", "tap 0 4", "wait 3", "tap 0 3", "wait 25");
        Assert.Contains("[Popup_WinLose]", won);
        Assert.Equal(1, LevelPersistence.GetInstance().GetWins(1));
        Assert.False(LevelPersistence.GetInstance().IsLocked(2));
        string map = PlayerKit.Run("click Button_X", "wait 6");
        Assert.Contains("<Buttons_Levels_Lv2 Current>", map);
    }

    [Fact]
    public void OutOfMovesThenClosingLosesTheLevelAndCountsTheAttempt()
    {
        Level1(GameType.Matching3);
        Goal goal = Game.instance.board.state.goal;
        while (goal.stepsLeft > 1) goal.AdvanceStep();
        string outOfMoves = PlayerKit.Run("swipe 5 4 0 -1", "wait 6");
        Assert.Contains("[Popup_OutOfMoves]", outOfMoves);
        string lost = PlayerKit.Run("click Button_X", "wait 3");
        Assert.Contains("[Popup_WinLose]", lost);
        Assert.Equal(1, LevelPersistence.GetInstance().Attempts(1));
        Assert.True(LevelPersistence.GetInstance().IsLocked(2));
    }
}
