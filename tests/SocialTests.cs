/*
 * Runs social scenarios end to end. Each call to Device acts as a fresh process: it sets the
 * Facebook user and launches the game in its own data folder. Facebook and Firebase store files
 * under one shared temp folder carry state between those launches. The tests script logins, saves,
 * requests and invites as commands, then read back the game's objects, screenshots, or the raw
 * request file through RequestsTo. Dispose resets the static Facebook, cloud and reachability
 * switches the tests change, so the next test starts online with logins accepted.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;

/// <summary>
/// Facebook login, the cloud save, friends on the map and requests, run as the player does; two
/// users are two launches with their own data folders sharing the Facebook and Firebase files.
/// </summary>
public class SocialTests : BoardCase
{
    /// <summary>
    /// One temp folder per test instance; both store files and every device's data folder sit under
    /// it.
    /// </summary>
    readonly string store = Path.Combine(Path.GetTempPath(), "social-" + Path.GetRandomFileName());

    public SocialTests()
    {
        // The store paths are set per test, so every simulated device in that test reads and
        // writes the same Facebook and Firebase files.
        FB.StorePath = Path.Combine(store, "facebook.json");
        Frozen.Firebase.StorePath = Path.Combine(store, "firebase.json");
    }

    /// <summary>Starts the game on a device of the user.</summary>
    string Device(string id, string name, string folder, params string[] commands)
    {
        // NewProcess runs first, so the previous device's session and cached friend scores don't
        // carry into this launch. The user id and name are set before Launch, so the login sees
        // them.
        NewProcess();
        FB.LocalUserId = id;
        FB.LocalUserName = name;
        // The folder name picks the device: reusing one, as the tests do with ann2, reopens that
        // device's saved data, while a new name is a new device.
        PlayerKit.Launch(dataFolder: Path.Combine(store, folder));
        return PlayerKit.Run(commands);
    }

    /// <summary>The kinds (data) of the requests waiting in the Facebook file for the user.</summary>
    string[] RequestsTo(string id)
    {
        // Reads the store file straight from disk, keeps the requests whose to.id equals the given
        // id, and returns their data fields. Two requests to 7301 with data Invite and
        // RequestLife, for example, yield those two strings in the dictionary's order.
        var requests = (Dictionary<string, object>)((Dictionary<string, object>)FirebaseMiniJSON.Json.Deserialize(File.ReadAllText(FB.StorePath)))["requests"];
        return requests.Values.Cast<Dictionary<string, object>>().Where(r => ((Dictionary<string, object>)r["to"])["id"].ToString() == id)
            .Select(r => r["data"].ToString()).ToArray();
    }

    /// <summary>A new process starts with no Facebook session or cloud user in memory.</summary>
    void NewProcess()
    {
        // DataPath points at an unused folder, so nothing between launches writes into a device's
        // folder.
        Engine.DataPath = Path.Combine(store, "nowhere");
        FB.LogOut();
        CloudUser.LogOut();
        // Both LogOut and the isLoggedIn flag are reset, and the friend score requests are
        // dropped, so no cloud state reaches the next launch.
        CloudUser.isLoggedIn = false;
        FirebaseAgent.friendScoreRequests = null;
    }

    /// <summary>
    /// base.Dispose runs first, then NewProcess, then every static switch a test may have changed
    /// is reset.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        NewProcess();
        FB.StorePath = FB.LocalUserId = FB.LocalUserName = null;
        FB.RefuseLogin = false;
        Frozen.Firebase.StorePath = null;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    [Fact]
    public void LoginLoadsTheProfileRefusedOrOfflineItFailsAndLogoutEndsIt()
    {
        Device("7001", "Ann Alpha", "ann", "wait 2");
        // While offline, Connect must show the no-internet popup; the next step clicks its OK
        // button.
        Application.internetReachability = NetworkReachability.NotReachable;
        Assert.Contains("[Popup_NoInternet]", PlayerKit.Run("click Button_Connect", "wait 1"));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // RefuseLogin makes the Facebook layer cancel the login, and the popup must show that
        // reason.
        FB.RefuseLogin = true;
        Assert.Contains("Text_DescriptionFailed: Login canceled", PlayerKit.Run("click Button_OK", "click Button_Connect", "wait 0.5"));
        Assert.Equal(4, PopupFBConnect.GetInstance().transform.Find("Container").GetComponent<Animator>().GetInteger("State"));   // failed
        FB.RefuseLogin = false;
        // The user record, with gender and birthday, is written before the successful login, so
        // the profile fields can be checked afterwards.
        File.WriteAllText(FB.StorePath, "{\"users\":{\"7001\":{\"id\":\"7001\",\"name\":\"Ann Alpha\",\"gender\":\"female\",\"birthday\":\"02/14/1990\"}}}");
        PlayerKit.Run("wait 3", "click Button_Connect", "wait 3");
        UserManager users = UserManager.instance;
        Assert.True(users.fbLoggedIn && users.isFBLoggedIn);
        Assert.Equal(UserManager.FBConnectionState.Connected, users.GetFBState());
        Assert.False(GameObject.Find("Container_Buttons").GetComponent<Animator>().GetBool("ConnectDisconnect"));
        Assert.Equal("Ann Alpha", users.me.name);
        Assert.Equal(User.Gender.Female, users.me.gender);   // read back from the cloud record
        Assert.Equal(1990, users.me.birthYear);
        Assert.NotNull(users.me.profilePic);
        Assert.Empty(users.friends);
        // A level-1 win is stored before logout, so the next account on this device can be checked
        // against it.
        LevelPersistence.GetInstance().SetWin(1, 5000, 3);
        Assert.DoesNotContain("[Popup_FBConnect]", PlayerKit.Run("click Button_Disconnect", "wait 1"));
        Assert.False(users.isFBLoggedIn || users.fbLoggedIn);
        Assert.Null(users.friends);
        Assert.True(GameObject.Find("Container_Buttons").GetComponent<Animator>().GetBool("ConnectDisconnect"));
        Assert.Empty(Engine.Errors);
        // Another account logging in on this device starts from its own progress, not Ann's.
        Device("7002", "Bob Beta", "ann", "wait 2", "click Button_Connect", "wait 3");
        Assert.Equal("Bob Beta", UserManager.instance.me.name);
        Assert.Equal(1, LevelPersistence.GetInstance().lastUnlockedLevel);
    }

    [Fact]
    public void ProgressAndBoostersSavedAfterLoginComeBackOnASecondDeviceAndOfflineFromTheCache()
    {
        Device("7101", "Ann Alpha", "ann", "wait 2", "click Button_Connect", "wait 3");
        // As a won level and a fired booster do (Game.DoWin, Game.SpendBooster).
        LevelPersistence.GetInstance().SetWin(1, 5000, 3);
        UserManager.instance.me.UseBooster(Booster.BoosterType.Cross);
        // The save is forced here, and the wait lets it finish before the next device starts.
        UserManager.instance.SaveUserDataAndScoresOnCloud();
        PlayerKit.Run("wait 1");
        // A second folder, ann2, for the same user, so its progress and booster count can only
        // come from the cloud.
        Device("7101", "Ann Alpha", "ann2", "wait 2", "click Button_Connect", "wait 3");
        // Winning level 1 unlocks level 2, hence 2; the stored score of 5000 and the booster count
        // after one use come back too.
        Assert.Equal(2, LevelPersistence.GetInstance().lastUnlockedLevel);
        Assert.Equal(5000, LevelPersistence.GetInstance().GetScore(1));
        Assert.Equal(1, UserManager.instance.me.GetBoosterCount(Booster.BoosterType.Cross));
        // Relaunching ann2 without Connect and then going offline checks that the map, the name
        // and the boosters come from the device's cache.
        Device("7101", "Ann Alpha", "ann2", "wait 2");
        Application.internetReachability = NetworkReachability.NotReachable;
        string map = PlayerKit.Run("click Button_Play", "wait 4");
        Assert.Contains("<Buttons_Levels_Lv2 Current>", map);
        Assert.Contains("Text_Name: Ann Alpha", map);
        Assert.Equal(1, UserManager.instance.me.GetBoosterCount(Booster.BoosterType.Cross));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AFriendStandsAtTheirLevelOnTheMapAndInTheLevelsLeaderboard()
    {
        Device("7201", "Ann Alpha", "ann", "wait 2", "click Button_Connect", "wait 3");
        LevelPersistence.GetInstance().SetWin(1, 5000, 3);
        UserManager.instance.SaveUserDataAndScoresOnCloud();
        PlayerKit.Run("wait 1");
        // Bob connects after Ann's save, so the map loads Ann as a friend.
        string map = Device("7202", "Bob Beta", "bob", "wait 2", "click Button_Connect", "wait 3", "click Button_Play", "wait 4");
        MapAvatar ann = MapPanel.GetInstance().friendAvatars.Single();
        // Ann won level 1, so she stands at level 2, and her avatar must sit at that level's map
        // position.
        Assert.Equal(2, ann.level);
        Assert.Equal(new[] { "Ann Alpha" }, ann.names);
        Assert.Equal((Vector2)MapPanel.GetInstance().GetAvatarPosition(2), (Vector2)ann.transform.position);
        // The levels leaderboard in the screenshot shows Ann first, with her score for level 1.
        Assert.Contains("Number_Level: Level 1", map);
        Assert.Contains("Number_Rank: 1", map);
        Assert.Contains("Text_Name: Ann", map);
        Assert.Contains("Number_Score: 5000", map);
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void LifeRequestsAndInvitesReachTheFriendGroupedAndAnsweringOrAcceptingDeletesThem()
    {
        string bob = "\u05d3\u05df \u05dc\u05d5\u05d9";   // written right to left
        Device("7301", "Ann Alpha", "ann", "wait 2", "click Button_Connect", "wait 3");
        // Bob opens the ask-friends list while his lives are full, so the search and the send
        // below act on that list.
        Device("7302", bob, "bob", "wait 2", "click Button_Connect", "wait 3", "click Button_Play", "wait 4", "click Button_X", "wait 1",
            "click Button_Lives", "wait 1", "click Button_AskFriends_Full", "wait 1");
        // A search for ann lists her and one for zed doesn't; typing nothing resets the search
        // before the life request is sent, and level 1's invite follows.
        Assert.Contains("gui button: Ann Alpha", PlayerKit.Run("type InputField_Search ann", "wait 1"));
        Assert.DoesNotContain("gui button: Ann Alpha", PlayerKit.Run("type InputField_Search zed", "wait 1"));
        PlayerKit.Run("type InputField_Search", "wait 1", "click Button_Send", "wait 1", "click Button_X", "wait 1",
            "click Buttons_Levels_Lv1", "wait 1", "click Button_Invite", "wait 1", "click Button_Send", "wait 1");

        // OrderBy fixes the order, since the dictionary's order isn't defined.
        Assert.Equal(new[] { "Invite", "RequestLife" }, RequestsTo("7301").OrderBy(d => d));

        string messages = Device("7301", "Ann Alpha", "ann", "wait 2", "click Button_Connect", "wait 3", "click Button_Play", "wait 4",
            "click Button_X", "wait 1", "click Button_Messages", "wait 1");
        // n occurrences of Bob's name split the text into n + 1 pieces, so 2 means both of Bob's
        // requests are listed under his name.
        Assert.Equal(2, messages.Split("Text_Names: " + bob).Length - 1);
        // One life is used first, so the test can see Ann brought back to full.
        EnergySystem.instance.UseEnergy();
        PlayerKit.Run("click Button_Send", "wait 1", "click Button_Accept", "wait 1");
        Assert.Equal(EnergySystem.instance.energyFull, EnergySystem.instance.energyLeft);   // the invite counts as a gift
        // After answering and accepting, no request to Ann is left, and two Life requests wait for
        // Bob.
        Assert.Empty(RequestsTo("7301"));
        Assert.Equal(new[] { "Life", "Life" }, RequestsTo("7302"));
        PlayerKit.Run("click Button_X", "wait 1", "click Button_Lives", "wait 1", "click Button_AskFriends_Full", "wait 1");
        Assert.Contains("gui button: " + NBidi.NBidi.LogicalToVisual(bob), PlayerKit.Run("wait 1"));   // in display order

        // Bob spends two lives, so the message screen shows 2 before he accepts and returns to
        // full.
        Device("7302", bob, "bob", "wait 2", "click Button_Connect", "wait 3", "click Button_Play", "wait 4", "click Button_X", "wait 1");
        EnergySystem.instance.UseEnergy();
        EnergySystem.instance.UseEnergy();
        Assert.Contains("Number_Lives: 2", PlayerKit.Run("click Button_Messages", "wait 1"));
        PlayerKit.Run("click Button_Accept", "wait 2");
        Assert.Equal(EnergySystem.instance.energyFull, EnergySystem.instance.energyLeft);
        Assert.Empty(RequestsTo("7302"));
        Assert.Equal(new[] { "Life" }, RequestsTo("7301"));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void AReopenedFriendListKeepsItsGroupWithTheSearchAtItsPlaceholderWordAndStillSearches()
    {
        Device("7401", "Ann Alpha", "ann", "wait 2", "click Button_Connect", "wait 3");
        // Bob searches for ann, then types the placeholder word Search, closes the list and
        // reopens it; group selection must still be on afterwards.
        Device("7402", "Bob Beta", "bob", "wait 2", "click Button_Connect", "wait 3", "click Button_Play", "wait 4", "click Button_X", "wait 1",
            "click Button_Lives", "wait 1", "click Button_AskFriends_Full", "wait 1", "type InputField_Search ann", "wait 1",
            "type InputField_Search Search", "wait 1", "click Button_X", "wait 1", "click Button_Lives", "wait 1", "click Button_AskFriends_Full", "wait 1");
        Assert.True(GameObject.Find("Area_Friends").GetComponent<FriendListSelector>().InGroupSelection());
        // The reopened list still searches.
        Assert.DoesNotContain("gui button: Ann Alpha", PlayerKit.Run("type InputField_Search zed", "wait 1"));
    }

    [Fact]
    public void ACachedAccountWhoseCloudLoginFailsWritesNothingOverOtherRecords()
    {
        Device("7501", "Ann Alpha", "ann", "wait 2", "click Button_Connect", "wait 3");
        Device("7502", "Bob Beta", "bob", "wait 2");
        // A cached cloud user for Bob with an expired token is planted, then the game starts
        // offline and restores from that cache.
        Prefs.SetString("CachedCloudUser", "{\"fbid\":\"7502\",\"token\":\"expired\"}");
        Application.internetReachability = NetworkReachability.NotReachable;
        PlayerKit.Run("click Button_Play", "wait 4");
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Back online, a gem purchase follows; the Firebase file must still hold Ann's record
        // afterwards.
        Prime31.GoogleIAB.SimulateSuccessForTest("gems_pack_03");
        PlayerKit.Run("click Button_X", "wait 1", "click Button_Gems", "wait 1", "click Button_Buy", "wait 1");
        Assert.Contains("fb:7501", File.ReadAllText(Frozen.Firebase.StorePath));
    }

    [Fact]
    public void LoggingInAgainHearsEachCloudUpdateOnce()
    {
        // Connect, disconnect and connect again; a handler added after both logins must then run
        // once for one save.
        Device("7601", "Ann Alpha", "ann", "wait 2", "click Button_Connect", "wait 3", "click Button_Disconnect", "wait 1", "click Button_Connect", "wait 3");
        int heard = 0;
        CloudUser.onReceivedUserData += () => heard++;
        UserManager.instance.me.UseBooster(Booster.BoosterType.Cross);
        UserManager.instance.SaveUserDataAndScoresOnCloud();
        PlayerKit.Run("wait 1");
        Assert.Equal(1, heard);
    }

    [Fact]
    public void AUserWhoseCloudRecordWentCanStillBeSaved()
    {
        Device("7701", "Ann Alpha", "ann", "wait 2", "click Button_Connect", "wait 3");
        // Emptying the Firebase store removes Ann's record; after a wait her user data is null,
        // and saving must still not throw.
        File.WriteAllText(Frozen.Firebase.StorePath, "{}");
        PlayerKit.Run("wait 1");
        Assert.Null(CloudUser.currentUser.userData);
        Assert.Null(Record.Exception(() => CloudUser.currentUser.SaveUserToCloud()));
    }

    [Fact]
    public void ACachedAccountWithoutATokenIsRestoredOfflineWithoutAFault()
    {
        Device("7801", "Ann Alpha", "ann", "wait 2");
        // The cached user has an fbid and gems but no token; restored offline, it must load its
        // fbid without the log reporting it as not usable.
        Prefs.SetString("CachedCloudUser", "{\"fbid\":\"7801\",\"gems\":7}");
        Application.internetReachability = NetworkReachability.NotReachable;
        var log = new StringWriter();
        Engine.Log = log;
        PlayerKit.Run("click Button_Play", "wait 4");
        Assert.Equal("7801", CloudUser.currentUser.userData["fbid"]);
        Assert.DoesNotContain("not usable", log.ToString());
    }
}
