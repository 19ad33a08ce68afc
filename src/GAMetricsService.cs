/*
 * Maps game notifications onto GameAnalytics progression, resource, business and design events.
 * Init stamps every build entry in the SDK settings with the server version, then calls SetData.
 * Nearly every notification calls SetData before its event, so gender, birth year and the custom
 * dimension are refreshed each time. SetData also sends the FBID design event at most once per 23
 * hours, using a tick count kept in Prefs, and sends resource stats once per instance. Gem, life
 * and booster flows are reported as source and sink resource events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameAnalyticsSDK;

public class GAMetricsService : MetricsServiceBase
{
    /// <summary>
    /// Design event ids; several get a ':' suffix appended at call time, and INSTALL_CROSSPROMOTE
    /// holds a _gameName placeholder that is replaced by the game name.
    /// </summary>
    static readonly string INVITE_SENT = "Design:Invite:InviteSent";
    static readonly string INVITE_RECEIVED = "Design:Invite:InviteRecevied";
    static readonly string LIFE_SENT = "Design:Life:LifeSent";
    static readonly string INSTALL_CROSSPROMOTE = "Design:CrossPromote:Install:_gameName";
    static readonly string FB_LOGIN = "Design:FBLogin";
    static readonly string RESOURCE_STATS = "Design:ResourceStats";
    static readonly string OUT_OF_LIVES = "Design:OutOfLives";
    static readonly string DEVICE_YEAR = "Design:DeviceYear";

    /// <summary>
    /// Set after the first resource stats event so NotifyResourceStats runs once per instance; it
    /// is not persisted, so a new instance sends the stats again.
    /// </summary>
    bool sentResourceStats;

    /// <summary>
    /// Persists the last FBID event time as a tick count under GA_LastFB. A missing key parses as
    /// tick 0, the smallest DateTime, so the first 23-hour check in SetData passes; a stored value
    /// that is not a valid long makes long.Parse throw.
    /// </summary>
    public DateTime lastFBSent
    {
        get { return new DateTime(long.Parse(Prefs.GetString("GA_LastFB", "0"))); }
        set { Prefs.SetString("GA_LastFB", value.Ticks.ToString()); }
    }

    public override void Init()
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA init - modify settings");
        }

        // Overwrites every entry of the build array, so each configured platform reports the
        // server-provided version string.
        for (int i = 0; i < GameAnalytics.SettingsGA.Build.Length; i++)
        {
            GameAnalytics.SettingsGA.Build[i] = ServerData.GetInstance().version;
        }

        SetData();
    }

    public override void NotifySessionStart()
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifySessionStart");
        }

        // After the first run, session start does nothing but log, because SendNewUserEvent
        // returns early once its Prefs flag exists.
        SendNewUserEvent();
    }

    public override void NotifySessionEnd()
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifySessionEnd - Skip");
        }
    }

    void SetData()
    {
        // Everything below reads the current user, so nothing is set, resource stats included,
        // until UserManager has one.
        if (UserManager.instance.me == null)
            return;

		if (ServerData.debugLog) {
			Debug.Log ("Set Data " + ServerData.instance.suffix);
		}

        User.Gender gender = UserManager.instance.me.gender;

        // Unknown leaves the SDK gender unset; Female maps to Female, and any other value falls
        // through to Male.
        switch (gender)
        {
            case User.Gender.Unknown:
                break;

            case User.Gender.Female:
                GameAnalytics.SetGender(GA_Setup.GAGender.Female);
                break;

            default:
                GameAnalytics.SetGender(GA_Setup.GAGender.Male);
                break;
        }

        if (!string.IsNullOrEmpty(UserManager.instance.me.fbUserId))
        {
            // Throttles the FBID event to once per 23 hours: last sent at 10:00, a call at 09:00
            // the next day is exactly 23 hours later and is skipped, while one at 09:30 (23.5
            // hours) sends. If the clock moves back before the stored time, the difference is
            // negative and nothing is sent.
            if ((DateTime.Now - lastFBSent).TotalHours > 23)
            {
                string fbid = UserManager.instance.me.fbUserId;
                GameAnalytics.NewDesignEvent("FBID:" + fbid);
                lastFBSent = DateTime.Now;
            }
        }

        int birthYear = UserManager.instance.me.birthYear;

        // Zero or negative birth years are treated as unknown and not sent.
        if (birthYear > 0)
        {
            GameAnalytics.SetBirthYear(birthYear);
        }

        // Runs after the null check above, which NotifyResourceStats relies on because it reads
        // the user without checking.
        if (!sentResourceStats)
        {
            NotifyResourceStats();
            sentResourceStats = true;
        }

		if (ServerData.instance.suffix != string.Empty) {
			GameAnalytics.SetCustomDimension01 (ServerData.instance.suffix);
		}
    }

    /// <summary>
    /// The body runs once per device: the Prefs key is written on the first pass, so later calls
    /// return immediately.
    /// </summary>
    void SendNewUserEvent()
    {
        if (Prefs.HasKey("SendNewUserEvent"))
            return;

        SetData();

        if (ServerData.debugLog)
        {
            Debug.Log("GA SendNewUserEvent");
        }

        Prefs.SetInt("SendNewUserEvent", 1);
    }

    public override void NotifyShowAd(string agency, string location)
    {
        SetData();
    }

    public override void NotifyClickAd(string agecy, string location)
    {
        SetData();
    }

    public override void NotifyLevelStart(string path, int level)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyLevelStart " + path + "/" + level);
        }

        SetData();
        // The level padded to four digits is progression01 and the path is progression02, e.g.
        // level 7 on path main gives 0007 under main.
        GameAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.GAProgressionStatusStart, level.ToString("0000"), path);
    }

    public override void NotifyLevelCompleted(string path, int level, int stars, Goal.GameType gameType)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyLevelCompleted " + level + "   " + gameType.ToString());
        }

        SetData();
        // Adds the game type as a third progression tier and passes stars as the score.
        GameAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.GAProgressionStatusComplete, level.ToString("0000"), path, gameType.ToString(), stars);
    }

    public override void NotifyLevelRestart(string path, int level)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyLevelRestart " + level);
        }

        SetData();
    }

    public override void NotifyLevelFail(string path, int level, Goal.GameType gameType)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyLevelFail " + level + "   " + gameType);
        }

        SetData();
        // Uses the same three tiers as completion but carries no score.
        GameAnalytics.NewProgressionEvent(GA_Progression.GAProgressionStatus.GAProgressionStatusFail, level.ToString("0000"), path, gameType.ToString());
    }

    public override void NotifyPurchaseGems(string packId, int amount, float packPrice, int purchaseNumber, Dictionary<string, string> data)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyPurchaseGems " + packId + "   " + amount);
        }

        SetData();
        // The price is sent in minor units, so 4.99 becomes 499 after RoundToInt. The data
        // dictionary must hold currencyCode, itemType, purchaseSource, originalJson and signature,
        // or the indexer throws KeyNotFoundException before either event is sent.
        GameAnalytics.NewBusinessEventGooglePlay(data["currencyCode"], Mathf.RoundToInt(packPrice * 100.0f), data["itemType"], packId, data["purchaseSource"], data["originalJson"], data["signature"]);
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gems", amount, "Purchase", packId);
    }

    public override void NotifyInviteMessageSent(int recepients, string version)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyInviteMessageSent " + version + "   recepients : " + recepients);
        }

        SetData();
        // The version is appended to the id and the recipient count becomes the event value, e.g.
        // version v2 with 3 recipients sends InviteSent:v2 with value 3.
        GameAnalytics.NewDesignEvent(INVITE_SENT + ":" + version, (float)recepients);
    }

    public override void NotifyInviteMessageReceieved(string version)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyInviteMessageReceieved " + version);
        }

        SetData();
        GameAnalytics.NewDesignEvent(INVITE_RECEIVED + ":" + version);
    }

    public override void NotifyLifeSent(int recepients)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyLifeSent    recepients : " + recepients);
        }

        SetData();
        GameAnalytics.NewDesignEvent(LIFE_SENT, (float)recepients);
    }

    public override void NotifyRequestLifeSent(int recepients)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyRequestLifeSent    recepients : " + recepients);
        }

        SetData();
        // Uses the same LIFE_SENT id as NotifyLifeSent, so both notifications land under one event
        // id.
        GameAnalytics.NewDesignEvent(LIFE_SENT, (float)recepients);
    }

    /// <summary>
    /// Sends a design event at most once per device; the Prefs flag is written before sending, so a
    /// repeat call with the same id only returns.
    /// </summary>
    void SendUniqueDesignEvent(string eventString)
    {
        if (Prefs.HasKey("GA:" + eventString))
            return;

        Prefs.SetInt("GA:" + eventString, 1);

        if (ServerData.debugLog)
        {
            Debug.Log("GA " + eventString);
        }


        GameAnalytics.NewDesignEvent(eventString);
    }

    public override void NotifyCrossPromoteInstall(string gameName)
    {
        SetData();
        GameAnalytics.NewDesignEvent(INSTALL_CROSSPROMOTE.Replace("_gameName", gameName));
    }

    public override void NotifyPlayOn(string path, int level, int price, int attempt)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyPlayOn level : " + level + "   attempt " + attempt);
        }

        SetData();
        // Gems spent to continue are recorded as a sink whose item id is level-path, e.g. 12-main.
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gems", price, "PlayOn", level.ToString() + "-" + path);
    }

    public override void NotifyBuyBooster(Booster.BoosterType boosterType, int boosterAmount, int gemsAmount)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyBuyBooster " + boosterType.ToString());
        }

        SetData();
        // Records both sides of the trade: gems leave as a sink with item id type-amount, and
        // boosters arrive as a source whose item id comes from the current Game level and
        // ServerData path, not from the arguments.
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gems", gemsAmount, "Booster", boosterType + "-" + boosterAmount.ToString());
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, boosterType.ToString(), boosterAmount, "Gems", Game.instance.level + "-" + ServerData.instance.path);
    }

    public override void NotifyUseBooster(Booster.BoosterType boosterType, int boosterAmount)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyUseBooster booster : " + boosterType + "   amount " + boosterAmount);
        }

        SetData();
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, boosterType.ToString(), boosterAmount, "Booster", Game.instance.level + "-" + ServerData.instance.path);
    }

    public override void NotifyGetBooster(Booster.BoosterType boosterType, int boosterAmount, string reason)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyGetBooster booster : " + boosterType + "   amount " + boosterAmount);
        }

        SetData();
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, boosterType.ToString(), boosterAmount, "User", reason);
    }

    public override void NotifyGetLives(int amount, string source)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotifyGetLives lives : " + amount);
        }

        SetData();
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Life", amount, "GetLives", source);
    }

    public override void NotifyBuyLives(int lives, int gems)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("GA NotiftBuyLives lives : " + lives + "    gems : " + gems);
        }

        SetData();
        // Mirrors the booster trade: lives arrive as a source and the gems paid leave as a sink,
        // each id carrying the other count, e.g. 5 lives for 10 gems give Buy-10 and Lives-5.
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Life", lives, "Gems", "Buy-" + gems.ToString());
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Gems", gems, "Life", "Lives-" + lives.ToString());
    }

    public override void NotifySpendLife()
    {
        if (ServerData.debugLog)
        {
            Debug.Log("SpendLife");
        }

        SetData();
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSink, "Life", 1.0f, "Game", "Start");
    }

    public override void NotifyGetGems(int amount, string itemType, string itemId)
    {
        if (ServerData.debugLog)
        {
            Debug.Log("NotifyGetGemsFromPormo " + amount);
        }

        SetData();
        GameAnalytics.NewResourceEvent(GA_Resource.GAResourceFlowType.GAResourceFlowTypeSource, "Gems", amount, itemType, itemId);
    }

    public override void NotifyFBLogin()
    {
        if (ServerData.debugLog)
        {
            Debug.Log("NotifyFBLogin ");
        }

        SetData();
        GameAnalytics.NewDesignEvent(FB_LOGIN);
    }

    public override void NotifyOutOfLives()
    {
        if (ServerData.debugLog)
        {
            Debug.Log("NotifyOutOfLives ");
        }

        SetData();
        GameAnalytics.NewDesignEvent(OUT_OF_LIVES);
    }

    public override void NotifyAttributionSource(Hashtable ht)
    {

    }

    void NotifyResourceStats()
    {
        User user = UserManager.instance.me;

        int gems = user.gems;
        int bombsCount = 0;
        int tnt = 0;

        // Requires at least two boosters; with fewer, both counts stay zero. Index 0 is read as
        // bombs and index 1 as TNT.
        if (user.boosters != null && user.boosters.Count >= 2)
        {
            bombsCount = user.boosters[0].amount;
            tnt = user.boosters[1].amount;
        }

        int lives = EnergySystem.instance.energyLeft;

        // Packs the stats into the id as gems_lives_bombs_tnt, e.g. 120 gems, 5 lives and boosters
        // 2 and 0 give ResourceStats:120_5_2_0.
        GameAnalytics.NewDesignEvent(RESOURCE_STATS + ":" + gems + "_" + lives + "_" + bombsCount + "_" + tnt);
    }

    public override void NotifyDeviceYear(int deviceYear)
    {
        // There is no SetData call here; MetricsManager sends the session start, which runs
        // SendNewUserEvent, first.
        GameAnalytics.NewDesignEvent(DEVICE_YEAR + ":" + deviceYear.ToString());
    }
}
