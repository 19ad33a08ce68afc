/*
 * Exercises navigation from launch. Each test starts a fresh player, issues scripted clicks, keys
 * and waits, and asserts on the screen text those commands return and on the singletons behind it.
 * Some tests change live objects between commands, such as a throwing click handler, a null
 * profile, a moved map group or a scaled canvas, to check that the code run next copes with that
 * state.
 */
using System.Linq;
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
        // In the screen dump, each level button carries its state after its name: level 1 is
        // Current and the later ones are Future.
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
        // Lives are read with the popup open but before Play, so the one-life drop comes from
        // starting the level.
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
        // Escape alone closes the popup opened by Play.
        Assert.DoesNotContain("[Popup_WinLose]", PlayerKit.Run("key Escape", "wait 1"));
    }

    [Fact]
    public void SoundToggleMutesAndIsKeptAfterARestart()
    {
        PlayerKit.Launch();
        Assert.Contains("<Button_SFX off>", PlayerKit.Run("wait 2", "click Button_Settings", "click Button_SFX", "wait 1"));
        Assert.True(ServerData.GetInstance().IsMute());
        // Relaunching with the same data folder makes the saved sound setting load again.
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
        // No button still carries the Future state.
        Assert.DoesNotContain(" Future>", map);
    }

    [Fact]
    public void AHandlerThatThrowsOnAClickIsLoggedAndTheGameGoesOn()
    {
        PlayerKit.Launch();
        PlayerKit.Run("wait 2");
        // The throwing listener is added beside the button's existing handler.
        GameObject.Find("Button_Play").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => throw new System.InvalidOperationException("handler fault"));
        PlayerKit.Run("click Button_Play");
        // The exception is recorded in Engine.Errors and the button's own handler still loads the
        // map.
        Assert.Contains(Engine.Errors, e => e.Message == "handler fault");
        Assert.Contains("== scene LevelSelect", PlayerKit.Run("wait 4"));
    }

    [Fact]
    public void AWinWithNoUserProfileStillUnlocksAndTheNextLevelOpensOnAClick()
    {
        PlayerKit.Launch();
        PlayerKit.Run("wait 2", "click Button_Play");
        // The profile is cleared after Play is clicked but before the map has loaded.
        UserManager.instance.me = null;   // no profile: the map shows no avatar of the player
        PlayerKit.Run("wait 4", "click Button_X", "wait 1");
        // As Game.GoToMap leaves it after a first win of level 1.
        LevelPersistence.GetInstance().SetWin(1, 5000, 3);
        // Set on the static field so the map plays the unlock from level 1 to 2 when it opens.
        LevelSelect.unlockAnimation = new LevelSelect.UnlockAnimation { completedLevel = 1, toLevel = 2, win = true, toStars = 3 };
        string popup = PlayerKit.Run("open LevelSelect", "wait 6", "click Buttons_Levels_Lv2", "wait 1");
        Assert.Contains("Number_Level: Level 2", popup);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AMapGroupAwayFromTheOriginTakesTheLowestAndHighestMarkersOfItsWorlds()
    {
        PlayerKit.Launch();
        PlayerKit.Run("wait 2");
        // The group is moved far below the origin before the map opens, so its markers are found
        // with the group displaced.
        GameObject.Find("Map").transform.Find("CanvasMap/Panel_Map/Worlds/Levels1").position = new Vector3(0, -100, 0);
        PlayerKit.Run("click Button_Play", "wait 4");
        MapWorldGroup group = MapPanel.GetInstance().worldGroups[0];
        Assert.Equal("Bottom_World_01", group.bottom.name);
        Assert.Equal("Top_World_04", group.top.name);
    }

    [Fact]
    public void AWorldHiddenWhileItsShowWaitsLoadsNoArt()
    {
        PlayerKit.Launch();
        PlayerKit.Run("wait 2", "click Button_Play", "wait 4");
        // The first world of group 0 that is not live.
        MapWorld world = MapPanel.GetInstance().worldGroups[0].worlds.Find(w => !w.live);
        world.Show();
        // Hide comes in the same frame as Show, before any art has loaded.
        world.Hide();
        PlayerKit.Run("wait 1");
        // A second later the world has no children and no element list.
        Assert.Empty(world.transform);
        Assert.Null(world.elements);
    }

    [Fact]
    public void ItemsMadeUnderAScaledCanvasKeepTheirLayoutValues()
    {
        PlayerKit.Prepare();
        GameObject canvas = new GameObject("Canvas");
        canvas.transform.position = new Vector3(200, 100, 0);
        // Scale 0.5 and a non-zero position make any world-space placement show up in the local
        // values checked below.
        canvas.transform.localScale = Vector3.one * 0.5f;
        GameObject prefab = new GameObject("Item");
        prefab.AddComponent<UnityEngine.UI.Button>();
        prefab.transform.SetParent(canvas.transform, false);
        prefab.transform.localPosition = new Vector3(10, 0, 0);

        CreateButton creator = canvas.AddComponent<CreateButton>();
        creator.prefab = prefab;
        creator.target = canvas.transform;
        creator.Create();
        Scroller scroller = canvas.AddComponent<Scroller>();
        scroller.itemGO = prefab;
        scroller.offset = new Vector3(0, -30, 0);
        scroller.numberOfItems = 2;
        scroller.CreateItems();

        // Child 0 is the prefab, then the CreateButton copy, then the two Scroller items.
        Transform[] made = canvas.transform.Cast<Transform>().Skip(1).ToArray();   // after the prefab
        Assert.Equal(Vector3.one, made[0].localScale);
        Assert.Equal(Vector3.zero, made[0].localPosition);
        // The second Scroller item sits at the prefab's local x plus one offset step down (-30).
        Assert.Equal(new Vector3(10, -30, 0), made[2].localPosition);
        Assert.Equal(Vector3.one, made[2].localScale);
    }
}
