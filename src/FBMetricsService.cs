/*
 * Forwards game notifications to the Facebook SDK as app events, and does nothing while running in
 * the editor. Init starts a coroutine that waits for the SDK to finish initialising before calling
 * FB.ActivateApp. Each reporting method follows the same path: return in the editor, call SetData,
 * build a parameter dictionary, then call FB.LogAppEvent. Most of those dictionaries carry the
 * player's progression from LevelPersistence. Notifications with empty bodies send nothing to
 * Facebook.
 */
using UnityEngine;
using System.Collections;
using Facebook.Unity;
using System.Collections.Generic;

public class FBMetricsService : MetricsServiceBase
{
    /// <summary>
    /// Event names passed to FB.LogAppEvent; each constant is used by exactly one reporting method.
    /// </summary>
    static readonly string LEVEL_START = "level_start";
    static readonly string LEVEL_COMPLETE = "level_complete";
    static readonly string LEVEL_FAIL = "level_fail";
    static readonly string PLAY_ON = "play_on";
    static readonly string OUT_OF_LIVES = "out_of_lives";
    static readonly string FB_LOGIN = "fblogin";
    static readonly string DEVICE_YEAR = "device_year";
    static readonly string PURCHASE_GEMS = "purchase_gems";
    static readonly string USE_BOOSETR = "use_booster";

    public override void Init()
    {
        if (Application.isEditor)
            return;

        StartCoroutine(ActivateDelayed());
    }

    void OnInit()
    {

    }

    /// <summary>
    /// Waits five seconds, then yields once per frame until FB.IsInitialized is true, so
    /// ActivateApp is never called before the SDK is ready; if the SDK never initialises, the loop
    /// keeps yielding for as long as its host runs the coroutine.
    /// </summary>
    IEnumerator ActivateDelayed()
    {
        yield return new WaitForSeconds(5.0f);

        while (!FB.IsInitialized)
        {
            yield return true;
        }

        FB.ActivateApp();
        yield return new WaitForSeconds(5.0f);
    }

    /// <summary>
    /// Called first by each reporting method below, before its parameter dictionary is built.
    /// </summary>
    void SetData()
    {
        if (Application.isEditor)
            return;

        if (UserManager.instance.me == null)
            return;
    }

    /// <summary>
    /// Session, ad, restart, invite, life, cross-promote, gain, spend-life and attribution
    /// notifications have empty bodies in this class, so they produce no Facebook event.
    /// </summary>
    public override void NotifySessionStart()
    {

    }

    public override void NotifySessionEnd()
    {

    }

    public override void NotifyShowAd(string agency, string location)
    {

    }

    public override void NotifyClickAd(string agecy, string location)
    {
    }

    public override void NotifyLevelStart(string path, int level)
    {
        if (Application.isEditor)
            return;

        SetData();
        // fb_level joins the path and the level padded to at least four digits, e.g. path main and
        // level 7 give main:L_0007, while level 12345 keeps all five digits; level_num carries the
        // unpadded number.
        var eventParams = new Dictionary<string, object>
        {
            { "fb_level", path + ":L_" + level.ToString("0000")},
            { "level_num", level.ToString()},
            { "progression", LevelPersistence.GetInstance().progression},
        };
        FB.LogAppEvent(LEVEL_START, parameters: eventParams);
    }

    public override void NotifyLevelCompleted(string path, int level, int stars, Goal.GameType gameType)
    {
        if (Application.isEditor)
            return;

        SetData();
        // Uses the same fb_level key as level start, adding the star count and the game type's
        // enum name, all as strings.
        var eventParams = new Dictionary<string, object>
        {
            { "fb_level", path + ":L_" + level.ToString("0000")},
            { "stars", stars.ToString()},
			{ "game_type", gameType.ToString()},
            { "level_num", level.ToString()},
            { "progression", LevelPersistence.GetInstance().progression},
        };
        FB.LogAppEvent(LEVEL_COMPLETE, parameters: eventParams);
    }

    public override void NotifyLevelRestart(string path, int level)
    {

    }

    public override void NotifyLevelFail(string path, int level, Goal.GameType gameType)
    {
        if (Application.isEditor)
            return;

        SetData();
        var eventParams = new Dictionary<string, object>
        {
            { "fb_level", path + ":L_" + level.ToString("0000")},
            { "game_type", gameType.ToString()},
            { "level_num", level.ToString()},
            { "progression", LevelPersistence.GetInstance().progression},
        };
        FB.LogAppEvent(LEVEL_FAIL, parameters: eventParams);
    }

    public override void NotifyPurchaseGems(string packId, int amount, float packPrice, int purchaseNumber, Dictionary<string, string> dataImport)
    {
        if (Application.isEditor)
            return;

        SetData();
        var eventParams = new Dictionary<string, object>
        {
            { "packId", packId},
            { "amount", amount.ToString()},
            { "purchaseNumber", purchaseNumber.ToString()},
            { "progression", LevelPersistence.GetInstance().progression },
        };
        // valueToSum makes the pack price the event's summed value, while the pack id, gem amount
        // and purchase count go in as string parameters.
        FB.LogAppEvent(PURCHASE_GEMS, valueToSum: packPrice, parameters: eventParams);
    }

    public override void NotifyInviteMessageSent(int recepients, string version)
    {

    }

    public override void NotifyInviteMessageReceieved(string version)
    {

    }

    public override void NotifyLifeSent(int recepients)
    {

    }

    public override void NotifyRequestLifeSent(int recepients)
    {

    }

    public override void NotifyCrossPromoteInstall(string gameName)
    {

    }

    public override void NotifyPlayOn(string path, int level, int price, int attempt)
    {
        if (Application.isEditor)
            return;

        SetData();
        // Attempt and price are sent as strings alongside the same fb_level key the level events
        // use.
        var eventParams = new Dictionary<string, object>
        {
            { "fb_level", path + ":L_" + level.ToString("0000")},
            { "attempt", attempt.ToString()},
            { "price", price.ToString()},
            { "level_num", level.ToString()},
            { "progression", LevelPersistence.GetInstance().progression},
        };
        FB.LogAppEvent(PLAY_ON, parameters: eventParams);
    }

    public override void NotifyBuyBooster(Booster.BoosterType boosterType, int boosterAmount, int gemsAmount)
    {
        if (Application.isEditor)
            return;

        SetData();
        // Unlike most events here, amount and price are boxed ints rather than strings, and the
        // event name is a literal instead of one of the constants above.
        var eventParams = new Dictionary<string, object>
        {
            { "item", boosterType.ToString()},
            { "amount", boosterAmount },
            { "price", gemsAmount },
            { "progression", LevelPersistence.GetInstance().progression},
        };
        FB.LogAppEvent("fb_mobile_spent_credits", parameters: eventParams);
    }

    public override void NotifyUseBooster(Booster.BoosterType boosterType, int boosterAmount)
    {
        if (Application.isEditor)
            return;

        SetData();
        var eventParams = new Dictionary<string, object>
        {
            { "boosterType", boosterType.ToString()},
            { "amount", boosterAmount },
            { "progression", LevelPersistence.GetInstance().progression},
        };
        FB.LogAppEvent(USE_BOOSETR, parameters: eventParams);
    }

    public override void NotifyGetBooster(Booster.BoosterType boosterType, int boosterAmount, string reason)
    {

    }

    public override void NotifyGetLives(int amount, string source)
    {

    }

    public override void NotifyBuyLives(int lives, int gems)
    {
        if (Application.isEditor)
            return;

        SetData();
        // Logs under the same literal event name as NotifyBuyBooster; the item value lives tells
        // it apart from booster purchases.
        var eventParams = new Dictionary<string, object>
        {
            { "item", "lives"},
            { "progression", LevelPersistence.GetInstance().progression},
        };
        FB.LogAppEvent("fb_mobile_spent_credits", parameters: eventParams);
    }

    public override void NotifySpendLife()
    {

    }

    public override void NotifyGetGems(int amount, string itemType, string itemId)
    {

    }

    public override void NotifyFBLogin()
    {
        if (Application.isEditor)
            return;

        SetData();

        // Progression is the only parameter, as in NotifyOutOfLives.
        var eventParams = new Dictionary<string, object>
        {
            { "progression", LevelPersistence.GetInstance().progression},
        };
        FB.LogAppEvent(FB_LOGIN, parameters: eventParams);
    }

    public override void NotifyOutOfLives()
    {
        if (Application.isEditor)
            return;

        SetData();

        var eventParams = new Dictionary<string, object>
        {
            { "progression", LevelPersistence.GetInstance().progression},
        };
        FB.LogAppEvent(OUT_OF_LIVES, parameters: eventParams);
    }

    public override void NotifyAttributionSource(Hashtable ht)
    {
        
    }

    public override void NotifyDeviceYear(int deviceYear)
    {
        if (Application.isEditor)
            return;

        SetData();
        // The only event in this class without a progression parameter; the year goes in as a
        // string.
        var eventParams = new Dictionary<string, object>
        {
            { "deviceYear", deviceYear.ToString() },
        };
        FB.LogAppEvent(DEVICE_YEAR, parameters: eventParams);
    }

}
