/*
 * Drives the match-three game through PlayerKit scripts of clicks and waits, then reads the
 * printed screen text for popup names and number fields, to check lives, gems, the gem store,
 * booster packs, the map HUD, settings, promo codes, the rate prompt, bonus gems and offline
 * popups. Each test starts with PlayerKit.Launch and usually enters the map through Map. Between
 * runs a test may change state directly through EnergySystem, the current user or Prefs. Each run
 * continues from the screen the last run left, so the order of runs within a test matters.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Issue 6: lives, gems, the store, boosters for sale and the prompts around them, as the player
/// runs them. The billing stand-in refuses; only SimulateSuccessForTest makes a purchase go through.
/// </summary>
public class StoreTests : BoardCase
{
    /// <summary>
    /// Read again on every use, so after CreateLocalUser it returns whichever user the manager then
    /// holds.
    /// </summary>
    static User Me { get { return UserManager.instance.me; } }

    /// <summary>Title, Play, the map (and its first level popup closed when asked).</summary>
    static string Map(bool closePopup, params string[] more)
    {
        // With closePopup, a click on Button_X and a one-second wait follow the map load. The
        // commands in more run after that, all in one run whose printed screen is returned.
        var start = new[] { "wait 2", "click Button_Play", "wait 4" }.Concat(closePopup ? new[] { "click Button_X", "wait 1" } : new string[0]);
        return PlayerKit.Run(start.Concat(more).ToArray());
    }

    /// <summary>The device clock moves on: the stored refill clock is set that far back.</summary>
    static void ClockForward(int seconds)
    {
        // Stores the UTC time that many seconds ago as a tick count. For 600, the refill logic
        // sees ten minutes gone without any real wait.
        Prefs.SetString("LastEnergy", DateTime.UtcNow.AddSeconds(-seconds).Ticks.ToString());
    }

    [Fact]
    public void OutOfLivesTheLivesPopupCountsDownRefillsForGemsOrSendsToTheStore()
    {
        PlayerKit.Launch();
        Map(true);
        EnergySystem lives = EnergySystem.instance;
        // Five uses empty the lives, as the popup below shows zero.
        for (int i = 0; i < 5; i++) lives.UseEnergy();
        string popup = PlayerKit.Run("click Buttons_Levels_Lv1", "wait 1");
        Assert.Contains("[Popup_GetLives]", popup);
        // A refill costs 10 gems here: the starting 150 drop to 140 after the refill below, and
        // lives return to 5.
        Assert.Matches("(?s)Number_Lives: 0.*Number_Time: 19:5\\d.*Number_Gems: 10", popup);
        Assert.Contains("[Panel_Map_Hud]", PlayerKit.Run("click Button_Refill", "wait 1"));
        Assert.Equal(5, lives.energyLeft);
        Assert.Equal(140, Me.gems);

        for (int i = 0; i < 5; i++) lives.UseEnergy();
        Me.gems = 5;
        // With 5 gems, below the refill cost of 10, Refill opens the gem store instead, and
        // nothing is spent.
        Assert.Contains("[Popup_Gems]", PlayerKit.Run("click Buttons_Levels_Lv1", "wait 1", "click Button_Refill", "wait 1"));
        Assert.Contains("[Popup_GetLives]", PlayerKit.Run("click Button_X", "wait 1"));
        Assert.Equal(0, lives.energyLeft);
        Assert.Equal(5, Me.gems);

        // Winding back 600 seconds brings the shown countdown down to about ten minutes. Winding
        // back a full secondsForEnergy then yields one life and a fresh countdown.
        ClockForward(600);
        Assert.Matches("(?s)Number_Lives: 0.*Number_Time: (10:00|09:5\\d)", PlayerKit.Run("wait 1"));
        ClockForward(lives.secondsForEnergy);
        Assert.Matches("(?s)Number_Lives: 1.*Number_Time: (20:00|19:5\\d)", PlayerKit.Run("wait 1"));
    }

    [Fact]
    public void TheStoreShowsThePacksBillingRefusesAndATestPurchaseAddsItsGemsOnce()
    {
        PlayerKit.Launch();
        string store = Map(true, "click Button_Gems", "wait 1");
        // Packs are listed in the order 50, 300 and 700, each with its price.
        Assert.Matches("(?s)Number_Quantity: 50.*Number_Price: 0.99.*Number_Quantity: 300.*Number_Price: 4.99.*Number_Quantity: 700.*Number_Price: 9.99", store);
        string refused = PlayerKit.Run("click Button_Buy", "wait 1");
        Assert.Contains("[Popup_PurchaseConfirm]", refused);
        // The refused purchase names the 700 pack, the same one the success below is primed for,
        // and leaves both gems and the purchase count untouched.
        Assert.Contains("Number_Gems_Failed: 700", refused);
        Assert.Equal(150, Me.gems);
        Assert.Equal(0, Purchaser.GetNumberOfPurchases());

        // Makes the next purchase of this pack succeed. Continue closes the failure popup and Buy
        // tries again, so 150 plus 700 gives 850, counted as one purchase.
        Prime31.GoogleIAB.SimulateSuccessForTest("gems_pack_03");
        Assert.Contains("Number_Gems_Confirmed: 700", PlayerKit.Run("click Button_Continue", "wait 1", "click Button_Buy", "wait 1"));
        Assert.Equal(850, Me.gems);
        Assert.True(Purchaser.GetInstance().HasPurchased("gems_pack_03"));
        Assert.Equal(1, Purchaser.GetNumberOfPurchases());
    }

    [Fact]
    public void ABoosterPackCostsGemsAndWithoutEnoughTheStoreOpens()
    {
        PlayerKit.Launch();
        Map(false);
        // Two uses leave no Cross boosters, as asserted after the failed buy.
        Me.UseBooster(Booster.BoosterType.Cross);
        Me.UseBooster(Booster.BoosterType.Cross);
        Me.gems = 5;
        string popup = PlayerKit.Run("click Button_Play", "wait 5", "click Button_Booster_01", "wait 1");
        Assert.Contains("[Popup_BuyBooster]", popup);
        // Pack 01 costs 15 gems. With 5 gems the store opens instead, and closing the store
        // returns to the booster popup.
        Assert.Contains("Button_Number_Gems: 15", popup);
        Assert.Contains("[Popup_Gems]", PlayerKit.Run("click Button_Buy_Pack01", "wait 1"));
        Assert.Equal(0, Me.GetBoosterCount(Booster.BoosterType.Cross));
        Assert.Contains("[Popup_BuyBooster]", PlayerKit.Run("click Button_X", "wait 1"));

        Me.gems = 150;
        PlayerKit.Run("click Button_Buy_Pack01", "wait 1");
        // With 150 gems the pack adds 3 Cross boosters for 15 gems, leaving 135.
        Assert.Equal(3, Me.GetBoosterCount(Booster.BoosterType.Cross));
        Assert.Equal(135, Me.gems);
    }

    [Fact]
    public void TheMapHudCountsAndItsButtonsOpenTheirPopups()
    {
        PlayerKit.Launch();
        // A fresh start shows 5 lives marked Full, 150 gems and no messages. After one use, the
        // Full text becomes a countdown.
        Assert.Matches("(?s)Number_Lives: 5.*Text_Full: Full.*Number_GemsIndicator: 150.*Number_Messages: 0", Map(true));
        EnergySystem.instance.UseEnergy();
        Me.gems = 42;
        Assert.Matches("(?s)Number_Lives: 4.*Text_Full: 19:5\\d.*Number_GemsIndicator: 42", PlayerKit.Run("wait 1"));
        Assert.Contains("[Popup_GetLives]", PlayerKit.Run("click Button_Lives", "wait 1"));
        Assert.Contains("[Popup_Gems]", PlayerKit.Run("click Button_X", "wait 1", "click Button_Gems", "wait 1"));
        Assert.Contains("[Popup_Messages]", PlayerKit.Run("click Button_X", "wait 1", "click Button_Messages", "wait 1"));
        // Five clicks on Button_NewGame turn on unlockAll, which lets level 2 open even though
        // only level 1 was reachable.
        PlayerKit.Run(new[] { "click Button_X", "wait 1" }.Concat(Enumerable.Repeat("click Button_NewGame", 5)).ToArray());
        Assert.True(LevelPersistence.GetInstance().unlockAll);
        Assert.Contains("Number_Level: Level 2", PlayerKit.Run("click Buttons_Levels_Lv2", "wait 1"));
    }

    [Fact]
    public void SettingsLockOrientationContactAndRedeemAPromoCodeOnce()
    {
        PlayerKit.Launch();
        Map(true, "click Button_Settings", "click Button_LockOrientation", "click Button_Contact", "click Button_Promo", "wait 1");
        // Clicking the lock button leaves rotation lock off.
        Assert.False(ServerData.GetInstance().IsRotateLock());
        Assert.StartsWith("mailto:support@example.com", Application.openedURLs.Last());
        PromoPrompt prompt = PromoManager.GetInstance().GetComponent<PromoPrompt>();
        Assert.NotNull(prompt);
        // The second entry, the same code in capitals, adds nothing: 150 plus 20 gives 170, and no
        // promo stays active.
        prompt.onPromptFinished("welcome");
        prompt.onPromptFinished("WELCOME");
        Assert.Equal(170, Me.gems);
        Assert.False(PromoManager.GetInstance().hasActivePromos);
    }

    [Fact]
    public void AfterEnoughSessionsAndLevelsDoYouLikeAsksNoLeadsToContactYesToTheStorePage()
    {
        PlayerKit.Launch();
        // Setting both counters to their minimums makes the question appear on entering the map.
        Prefs.SetInt("Sessions", RateUsManager.minSessions);
        Prefs.SetInt("LastUnlockedLevel", RateUsManager.minLevel);
        Assert.Contains("[Popup_DoYouLike]", Map(false));
        Assert.Contains("[Popup_DoYouLike_No]", PlayerKit.Run("click Button_No", "wait 1"));
        // Removing the last-ask record lets the question come back after No.
        Prefs.DeleteKey("RateUsLastAsk");
        Assert.Contains("[Popup_DoYouLike]", PlayerKit.Run("click Button_Contact", "wait 1"));
        Assert.StartsWith("mailto:", Application.openedURLs.Last());
        Assert.Contains("[Popup_Rate]", PlayerKit.Run("click Button_Yes", "wait 1"));
        PlayerKit.Run("click Button_Rate", "wait 1");
        // Rating opens the market page and stops the prompt from being shown again.
        Assert.Equal("market://details?id=com.example.match3", Application.openedURLs.Last());
        Assert.False(RateUsManager.GetInstance().ShouldShowRateUs());
    }

    [Fact]
    public void BonusCoinsAreAddedOnceAndTheRewardPopupShowsThem()
    {
        PlayerKit.Launch();
        Prefs.SetInt("BonusCoins", 25);
        string map = Map(false);
        Assert.Contains("[Popup_PushCoinBonus]", map);
        // The 25 bonus gems are added when the map loads: 150 plus 25 gives 175.
        Assert.Contains("Text_Description: You got 25 free gems!", map);
        Assert.Equal(175, Me.gems);
        PlayerKit.Run("click Button_Continue", "wait 1");
        // Creating the local user again does not add the bonus a second time.
        UserManager.instance.CreateLocalUser();
        Assert.Equal(175, Me.gems);
    }

    [Fact]
    public void OfflineTheNoInternetPopupShowsOnceAndPastTheLastLevelMoreLevelsSoon()
    {
        PlayerKit.Launch();
        // Level 31 is unlocked so that its button can be clicked once the game is back online.
        Prefs.SetInt("LastUnlockedLevel", 31);
        Map(false, "offline", "click Button_Lives", "wait 1");
        // Offline, both Refill and the gems button open the no-internet popup. OK returns to the
        // lives popup in the first case and to the map HUD in the second.
        Assert.Contains("[Popup_NoInternet]", PlayerKit.Run("click Button_Refill", "wait 1"));
        Assert.Contains("[Popup_GetLives]", PlayerKit.Run("click Button_OK", "wait 1"));
        Assert.Contains("[Popup_NoInternet]", PlayerKit.Run("click Button_X", "wait 1", "click Button_Gems", "wait 1"));
        string back = PlayerKit.Run("click Button_OK", "wait 1");
        Assert.DoesNotContain("[Popup_GetLives]", back);
        Assert.Contains("[Panel_Map_Hud]", back);
        // Past the last level, the game shows a coming-soon popup instead of the level.
        Assert.Contains("[Popup_LevelsComingSoon]", PlayerKit.Run("online", "click Buttons_Levels_Lv31", "wait 1"));
    }

    [Fact]
    public void APromoCodeTypedInTheSettingsAddsItsGemsOnce()
    {
        PlayerKit.Launch();
        Map(true);
        int gems = Me.gems;
        // "gui field: " in the output marks an open text prompt. An unknown code confirmed with OK
        // leaves gems unchanged.
        Assert.Contains("gui field: ", PlayerKit.Run("click Button_Settings", "click Button_Promo"));
        PlayerKit.Run("field NOPE", "gui OK");
        Assert.Equal(gems, Me.gems);
        // Cancel closes the prompt without a field left open.
        Assert.DoesNotContain("gui field: ", PlayerKit.Run("click Button_Promo", "gui Cancel"));
        // The known code adds 20 gems once. After that, Promo opens no prompt and gems stay put.
        PlayerKit.Run("click Button_Promo", "field welcome", "gui OK");
        Assert.Equal(gems + 20, Me.gems);
        Assert.DoesNotContain("gui field: ", PlayerKit.Run("click Button_Promo"));
        Assert.Equal(gems + 20, Me.gems);
    }
}
