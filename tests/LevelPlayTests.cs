using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Everything around the board while a level is played, driven in the player as a user does.
/// </summary>
public class LevelPlayTests : BoardCase
{
    /// <summary>Launches, opens level 1 from the map and waits out the goals banner.</summary>
    static string Level1(GameType gameType)
    {
        PlayerKit.Launch(gameType);
        return PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_Play", "wait 9");
    }

    static BoardState State { get { return Game.instance.board.state; } }

    [Fact]
    public void PopTutorialAllowsOnlyItsGroupThenContinueEndsIt()
    {
        PlayerKit.Launch();
        string banner = PlayerKit.Run("wait 2", "click Button_Play", "wait 4", "click Button_Play", "wait 5");
        Assert.Contains("[Banner_Goals]", banner);
        Assert.IsType<TouchPopControls>(Object.FindObjectOfType<BoardControl>());
        Assert.NotNull(Object.FindObjectOfType<HintManagerPop>());
        Assert.NotNull(Object.FindObjectOfType<ReshufflerPop>());
        string step = PlayerKit.Run("wait 5");
        Assert.DoesNotContain("[Banner_Goals]", step);
        Assert.Contains("[Tutorial_L0001_Pop]", step);
        PlayerKit.Run("tap 0 0", "wait 1");
        Assert.Equal(0, State.goal.stepsMoved);
        string popped = PlayerKit.Run("tap 3 5", "wait 3");
        Assert.Equal(1, State.goal.stepsMoved);
        Assert.Contains("[Tutorial_L0001_Goal]", popped);
        Assert.DoesNotContain("[Tutorial_L0001_", PlayerKit.Run("click Button_Continue", "wait 1"));
        Assert.False(Game.instance.tutorializer.tutorialActive);
    }
}
