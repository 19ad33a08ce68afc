/*
 * Drives the game through typed player commands and checks the event strings that the fake
 * GameAnalytics, Facebook and Unity Analytics layers record for sessions, lives, gems, invites,
 * levels and boosters. The constructor prepares a fresh engine and data folder and empties all
 * three event lists, and Dispose logs out and deletes that folder. The helpers build on each
 * other: Level calls Map, which starts the player and marks earlier levels won, and LastMove uses
 * Pair to find a tap that clears a group. Probe is spliced into MetricsManager's service array,
 * either to see which notifications reach a service flagged android or to plant a service that
 * throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using GameAnalyticsSDK;
using UnityEngine;
using UnityEngine.Analytics;
using Xunit;

/// <summary>
/// Issue 9: the game's events reach GameAnalytics, Facebook and Unity Analytics through
/// MetricsManager as Loader.prefab builds it, each test on a fresh data folder.
/// </summary>
public class MetricsTests : BoardCase
{
    /// <summary>A service that records what reaches it.</summary>
    class Probe : UAMetricsService
    {
        /// <summary>
        /// Each notification appends a fixed tag, so a test can compare the exact order of calls
        /// against a list.
        /// </summary>
        public List<string> got = new List<string>();
        public override void Init() { got.Add("init"); }
        public override void NotifySessionStart() { got.Add("start"); }
        public override void NotifySessionEnd() { got.Add("end"); }
        public override void NotifyDeviceYear(int year) { got.Add("year " + year); }
        /// <summary>
        /// Throws on spending a life, so a test can check that a fault in one service is logged
        /// while the energy spend still completes.
        /// </summary>
        public override void NotifySpendLife() { throw new InvalidOperationException("probe fault"); }
    }

    /// <summary>
    /// Order matters: Prepare resets the engine and picks a new data folder before Engine.DataPath
    /// points at it. Clear runs last, so events raised during setup don't reach the assertions.
    /// </summary>
    public MetricsTests()
    {
        PlayerKit.Prepare();
        Engine.DataPath = PlayerKit.data;
        FB.LogOut();
        Clear();
    }

    /// <summary>
    /// The sessions and the test's log writer are cleared before the base cleanup. The folder is
    /// checked first because Directory.Delete throws on a path that doesn't exist.
    /// </summary>
    public override void Dispose()
    {
        FB.LogOut();
        CloudUser.LogOut();
        Engine.Log = null;
        base.Dispose();
        if (Directory.Exists(Engine.DataPath)) Directory.Delete(Engine.DataPath, true);
    }

    /// <summary>
    /// Looked up on every access, so it follows whichever MetricsManager instance the current scene
    /// holds.
    /// </summary>
    static MetricsManager Manager { get { return MetricsManager.GetInstance(); } }

    /// <summary>
    /// Attaches a Probe to the manager's game object and splices it into metricsServices: at index
    /// 0 when first is true, otherwise at the end. With two existing services and first false, for
    /// example, it lands at index 2. The array is rebuilt through a list because an array can't
    /// grow in place.
    /// </summary>
    static Probe AddProbe(bool android, bool first = false)
    {
        Probe p = Manager.gameObject.AddComponent<Probe>();
        p.android = android;
        var list = Manager.metricsServices.ToList();
        list.Insert(first ? 0 : list.Count, p);
        Manager.metricsServices = list.ToArray();
        return p;
    }

    /// <summary>
    /// Empties the event lists of all three analytics layers, so later assertions see only the
    /// events from the steps that follow.
    /// </summary>
    static void Clear() { GameAnalytics.Events.Clear(); FB.LoggedEvents.Clear(); Analytics.events.Clear(); }

    static List<string> GA { get { return GameAnalytics.Events; } }
    static List<string> UA { get { return Analytics.events; } }

    /// <summary>Typed player commands, ';' between them.</summary>
    static void Play(string commands) { foreach (string c in commands.Split(';')) Player.Run(c.Trim()); }

    /// <summary>Launches the game and opens the map, the first levels won; with a friend, Facebook
    /// knows one more user, who has sent a life.</summary>
    static void Map(bool friend = false, int won = 0)
    {
        // The friend file is written before Player.Start, so the game finds the extra Facebook
        // user, and a pending life request addressed to the local id, when it loads.
        if (friend)
        {
            Directory.CreateDirectory(Engine.DataPath);
            File.WriteAllText(Path.Combine(Engine.DataPath, "facebook.json"), "{'users':{'200':{'id':'200','name':'Ann','friends':[]}},'requests':{'1_100001':{'id':'1_100001','created_time':'2026-01-01T00:00:00+0000','from':{'id':'200','name':'Ann'},'to':{'id':'100001','name':'Me'},'data':'Life'}}}".Replace('\'', '"'));
        }
        Player.Start(Engine.DataPath);
        // Records wins for levels 1 through won, each with score 100 and one star; won 2, for
        // example, writes levels 1 and 2, and won 0 writes none.
        for (int l = 1; l <= won; l++) LevelPersistence.GetInstance().SetWin(l, 100, 1);
        Play("wait 1; click Button_Play; wait 2");
    }

    /// <summary>A tap on a piece with a neighbour of its colour (a group the pop game takes).</summary>
    static string Pair()
    {
        // Scans the normal layer column by column and returns a tap on the left cell of the first
        // same-coloured horizontal pair. x stops one short of the width so that x + 1 stays inside
        // the board.
        BoardState s = Game.instance.board.state;
        for (int x = 0; x + 1 < s.width; x++)
            for (int y = 0; y < s.height; y++)
                if (s.GetCell(x, y, (int)GridLayers.Normal).color == s.GetCell(x + 1, y, (int)GridLayers.Normal).color) return "tap " + x + " " + y;
        // With no pair found it falls back to a zero wait, so the caller's command string still
        // runs.
        return "wait 0";
    }

    /// <summary>Opens the level from the map, the levels before it won, and skips its tutorial.</summary>
    static void Level(int level)
    {
        // Level(3), for example, opens the map with levels 1 and 2 already won, then enters level
        // 3 and skips its tutorial screens.
        Map(won: level - 1);
        Play("click Buttons_Levels_Lv" + level + "; wait 1; click Button_Play; wait 7; click Button_Skip; wait 1; click Button_Continue; wait 1");
    }

    /// <summary>Plays the last move of the level.</summary>
    static void LastMove()
    {
        // Advances the goal until one step remains, so the tap from Pair is the level's final
        // move; the eight-second wait gives the end-of-level flow time to run.
        Goal goal = Game.instance.board.state.goal;
        while (goal.stepsLeft > 1) goal.AdvanceStep();
        Play(Pair() + "; wait 8");
    }

    [Fact]
    public void SessionAndDeviceYearReachOnlyAndroidServices()
    {
        // The loader scene as the player builds it, with Facebook's flag cleared before Start.
        Player.BuildScene("Loader");
        // With FBMetricsService no longer flagged android, the Facebook layer should log nothing,
        // which the last assertion checks.
        Manager.GetComponent<FBMetricsService>().android = false;
        // One probe is flagged android and one is not, both appended after the prefab's services,
        // so the assertions show that session and device-year notifications are filtered by that
        // flag.
        Probe on = AddProbe(true), off = AddProbe(false);
        // The first step runs the components' startup and should yield init, start and the device
        // year; quitting and then stepping again delivers the session end.
        Engine.Step(0.1f);
        Application.Quit();
        Engine.Step(0.1f);
        // The expected year comes from the same utility the game uses, so the test holds on any
        // machine.
        string year = UVUtil.DeviceYear().ToString();
        Assert.Equal(new[] { "init", "start", "year " + year, "end" }, on.got);
        Assert.Empty(off.got);
        Assert.Equal(new[] { "design Design:DeviceYear:" + year }, GameAnalytics.Events);
        Assert.Empty(FB.LoggedEvents);
    }

    [Fact]
    public void ThrowingServiceIsLoggedAndGameGoesOn()
    {
        // Started without Map, so no player commands run. The probe goes first, so its throw
        // happens before any other service receives the event.
        Player.Start(Engine.DataPath);
        AddProbe(true, first: true);
        var log = new StringWriter();
        Engine.Log = log;
        // Cleared after start-up, so only events from the energy spend remain to be checked.
        Clear();
        int lives = EnergySystem.instance.energyLeft;
        Assert.True(EnergySystem.instance.UseEnergy());
        Assert.Equal(lives - 1, EnergySystem.instance.energyLeft);
        Assert.Contains("InvalidOperationException: probe fault", log.ToString());
        // As MetricsManager says, the services after the throwing one miss that event.
        Assert.Empty(GameAnalytics.Events.Concat(FB.LoggedEvents).Concat(Analytics.events));
    }

    [Fact]
    public void LivesBoughtAndGot()
    {
        Map();
        // The refill size and gem price are read from the running game rather than fixed, so the
        // expected strings follow the configured values.
        int full = EnergySystem.instance.energyFull, price = ServerData.instance.GEMS_FOR_REFILL;
        // With no lives left, the refill button buys a full set for gems.
        EnergySystem.instance.energyLeft = 0;
        Play("click Button_Lives; click Button_Refill");
        Assert.Contains("resource GAResourceFlowTypeSource | Life | " + full + " | Gems | Buy-" + price, GA);
        Assert.Contains("fb_mobile_spent_credits {item=lives, progression=0}", FB.LoggedEvents);
        Assert.Contains("CustomEvent BuyLives lives=" + full + " gems=" + price, UA);
        EnergySystem.instance.energyLeft = 1;
        // One life is left and the last energy time is moved 2.5 refill periods back. The expected
        // gain of 2 matches the two whole periods that have passed.
        EnergySystem.instance.lastEnergyTime = DateTime.UtcNow.AddSeconds(-2.5 * EnergySystem.instance.secondsForEnergy);
        Play("wait 1.1");
        Assert.Contains("resource GAResourceFlowTypeSource | Life | 2 | GetLives | Time", GA);
        Assert.Contains("CustomEvent GetLife lives=2 lifeSource=Time", UA);
    }

    [Fact]
    public void GemsBought()
    {
        Map();
        // Primes the billing layer to report success for gems_pack_03, so the buy click completes
        // a purchase.
        Prime31.GoogleIAB.SimulateSuccessForTest("gems_pack_03");
        Play("click Button_Gems; click Button_Buy; wait 1");
        // Only the prefix is matched because the business event carries more fields after the
        // product id.
        Assert.Contains(GA, e => e.StartsWith("business USD | 999 | Gem Pack | gems_pack_03"));
        Assert.Contains("resource GAResourceFlowTypeSource | Gems | 700 | Purchase | gems_pack_03", GA);
        Assert.Contains("purchase_gems 9.99 {packId=gems_pack_03, amount=700, purchaseNumber=1, progression=0}", FB.LoggedEvents);
        Assert.Contains("Transaction gems_pack_03 9.99 USD", UA);
    }

    [Fact]
    public void InvitesLifeRequestsAndFriendsLives()
    {
        // friend true puts a second Facebook user and a pending life request in place before
        // launch.
        Map(friend: true);
        Play("click Button_Invite; wait 2; click Button_Invite; wait 1; click Button_Send; wait 1");
        Assert.Contains("design Design:Invite:InviteSent:1 | 1", GA);
        Assert.Contains("CustomEvent InviteSent recepients=1", UA);
        // With one life left there is room for the friend's life to be accepted and counted.
        EnergySystem.instance.energyLeft = 1;
        Play("click Button_X; click Button_Messages; wait 1; click Button_Accept; wait 1");
        Assert.Contains("resource GAResourceFlowTypeSource | Life | 1 | GetLives | Group Request", GA);
        Assert.Contains("CustomEvent GetLife lives=1 lifeSource=Group Request", UA);
        Play("click Button_X; click Button_Lives; click Button_AskFriends_Empty; wait 1; click Button_Send; wait 1");
        Assert.Contains("CustomEvent RequestLifeSent recepients=1", UA);
    }

    [Fact]
    public void LevelStartPlayOnFailAndRestart()
    {
        Level(3);
        Assert.Contains("progression GAProgressionStatusStart | 0003 | L", GA);
        Assert.Contains("level_start {fb_level=L:L_0003, level_num=3, progression=2}", FB.LoggedEvents);
        Assert.Contains("CustomEvent LevelStart level=L_0003 version=L_0003:L", UA);
        // Starting a level spends one life, reported as a sink labelled Game and Start.
        Assert.Contains("resource GAResourceFlowTypeSink | Life | 1 | Game | Start", GA);
        Assert.Equal(new[] { "CustomEvent SpendLife" }, UA.Where(e => e.Contains("Life")));   // not a bought life
        LastMove();
        // The price and attempt count are read after the first time moves run out, so they match
        // what the play-on screen charges and reports.
        int price = ServerData.instance.GetGemsPriceExtraSteps(), attempt = LevelPersistence.GetInstance().Attempts(3);
        Play("click Button_PlayOn; wait 1");
        Assert.Contains("resource GAResourceFlowTypeSink | Gems | " + price + " | PlayOn | 3-L", GA);
        Assert.Contains("play_on {fb_level=L:L_0003, attempt=" + attempt + ", price=" + price + ", level_num=3, progression=2}", FB.LoggedEvents);
        // Moves run out a second time; closing that screen instead of paying counts as a fail.
        LastMove();
        string type = Game.instance.board.state.goal.GetGameType().ToString();
        Play("click Button_X; wait 3");
        Assert.Contains("progression GAProgressionStatusFail | 0003 | L | " + type, GA);
        Assert.Contains("level_fail {fb_level=L:L_0003, game_type=" + type + ", level_num=3, progression=2}", FB.LoggedEvents);
        Assert.Contains("CustomEvent LevelFail level=L_0003 version=L_0003:L gameType=" + type, UA);
        // Cleared here, so the count below sees only events raised by the retry.
        Clear();
        Play("click Button_Retry; wait 2");
        // Unity Analytics reports the restart as a level start, before the new start itself.
        Assert.Equal(2, UA.Count(e => e == "CustomEvent LevelStart level=L_0003 version=L_0003:L"));
        Assert.Contains("progression GAProgressionStatusStart | 0003 | L", GA);
    }

    [Fact]
    public void LevelCompleted()
    {
        Level(2);
        LastMove();
        Goal goal = Game.instance.board.state.goal;
        // The final pair tap has to complete level 2's goals. The three events then carry the
        // goal's stars and game type.
        Assert.True(goal.goalsCompleted);
        Assert.Contains("progression GAProgressionStatusComplete | 0002 | L | " + goal.GetGameType() + " | score " + goal.stars, GA);
        Assert.Contains("level_complete {fb_level=L:L_0002, stars=" + goal.stars + ", game_type=" + goal.GetGameType() + ", level_num=2, progression=2}", FB.LoggedEvents);
        Assert.Contains("CustomEvent LevelComplete level=L_0002 version=L_0002:L stars=" + goal.stars + " gameType=" + goal.GetGameType(), UA);
    }

    [Theory]
    [InlineData(GameType.PopSpinner)]
    [InlineData(GameType.Matching3)]
    public void BoostersGotUsedAndBought(GameType type)
    {
        // Set before Level, so the board comes from the theory's game type; both types must report
        // boosters the same way.
        ServerData.gameType = type;
        Level(3);
        Assert.Contains("resource GAResourceFlowTypeSource | Cross | 2 | User | New", GA);
        Assert.Contains("CustomEvent GetBooster booster=SuperBomb boosterAmount=2 reason=New", UA);
        // Each use selects the booster and then taps a cell, so two uses should give two separate
        // use events of amount 1.
        Play("click Button_Booster_01; tap 3 3; wait 2; click Button_Booster_01; tap 3 3; wait 2");
        // Button_Booster_01 holds the first booster type, Cross.
        Assert.Equal(2, UA.Count(e => e == "CustomEvent UseBooster booster=Cross boosterAmount=1"));
        Assert.Contains("use_booster {boosterType=Cross, amount=1, progression=2}", FB.LoggedEvents);
        // Clicking the booster again opens its purchase, and pack 01 is expected to add three for
        // 15 gems, labelled with the level's 3-L tag.
        Play("click Button_Booster_01; wait 1; click Button_Buy_Pack01; wait 1");
        Assert.Contains("resource GAResourceFlowTypeSource | Cross | 3 | Gems | 3-L", GA);
        Assert.Contains("fb_mobile_spent_credits {item=Cross, amount=3, price=15, progression=2}", FB.LoggedEvents);
        Assert.Contains("CustomEvent BuyBooster booster=Cross boosterAmount=3 gems=15", UA);
    }

    [Fact]
    public void SettingsThatDoNotDecodeKeepTheOnesInUse()
    {
        // Writes an HTML error page to a temporary file and points SettingsURL at its file URI, so
        // the settings fetch gets text that isn't settings.
        string bad = Path.Combine(Path.GetTempPath(), "bad-settings-" + Path.GetRandomFileName());
        File.WriteAllText(bad, "<html>502 Bad Gateway</html>");
        // The test relies on GetSettings returning the table the game reads; the finally block
        // puts the old URL back for other tests.
        Hashtable local = LocalSettings.GetSettings();
        object url = local["SettingsURL"];
        local["SettingsURL"] = new Uri(bad).AbsoluteUri;
        try
        {
            Map();
            Assert.NotNull(ServerData.settings);
            // The map still marks level 1 as current, showing that the game carried on with the
            // settings it already had.
            Assert.Contains("<Buttons_Levels_Lv1 Current>", Player.Screenshot());
        }
        finally
        {
            local["SettingsURL"] = url;
            File.Delete(bad);
        }
    }
}
