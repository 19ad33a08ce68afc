/*
 * Defines the contract every analytics back end implements, plus one back end built on Unity
 * Analytics. MetricsServiceBase is a MonoBehaviour, so services can be added as components and
 * listed in MetricsManager's array. Its boolean flags mark platforms, and the manager reads only
 * android. UAMetricsService turns each notification into a Unity Analytics call: first it pushes
 * the current user's gender, id and birth year through SetData, then it sends a named custom event
 * with a small parameter dictionary, or a transaction for purchases. Exceptions are not caught
 * here; they propagate to the manager's try/catch.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.Analytics;

/// <summary>
/// A concrete service must override every abstract member. Adding a notification therefore means
/// adding it here, in each subclass, and as a forwarding method in MetricsManager.
/// </summary>
public abstract class MetricsServiceBase : MonoBehaviour{
	/// <summary>
	/// Platform flags set on the component. MetricsManager uses only android to pick which services
	/// get Init and events.
	/// </summary>
	public bool iOS;
	public bool android;
	public bool webGL;
    public bool editor;
	
	public abstract void Init();
	
	public abstract void NotifySessionStart();
	
	public abstract void NotifySessionEnd();

	public abstract void NotifyPurchaseGems(string packId, int amount, float packPrice, int purchaseNumber, Dictionary<string, string> data);

	public abstract void NotifyShowAd(string agency, string location);

	public abstract void NotifyClickAd(string agecy, string location);

	public abstract void NotifyLevelStart(string path, int level);

	public abstract void NotifyLevelCompleted(string path, int level, int stars, Goal.GameType gameType);

	public abstract void NotifyLevelRestart(string path, int level);

	public abstract void NotifyLevelFail(string path, int level, Goal.GameType gameType);

	public abstract void NotifyInviteMessageSent(int recepients, string version);
	
	public abstract void NotifyInviteMessageReceieved(string version);

	public abstract void NotifyLifeSent(int recepients);

	public abstract void NotifyRequestLifeSent(int recepients);

	public abstract void NotifyCrossPromoteInstall(string gameName);

	public abstract void NotifyPlayOn(string path, int level, int price, int attempt);

	public abstract void NotifyBuyBooster(Booster.BoosterType boosterType, int boosterAmount, int gemsAmount);

	public abstract void NotifyGetBooster(Booster.BoosterType boosterType, int boosterAmount, string reason);

    public abstract void NotifyUseBooster(Booster.BoosterType boosterType, int boosterAmount);
    
    public abstract void NotifyGetLives(int amount, string source);

    public abstract void NotifyBuyLives(int lives, int gems);

    public abstract void NotifySpendLife();

    public abstract void NotifyGetGems(int amount, string itemType, string itemId);

    public abstract void NotifyFBLogin();

    public abstract void NotifyOutOfLives();
    public abstract void NotifyAttributionSource(Hashtable ht);

    public abstract void NotifyDeviceYear(int deviceYear);
    
}


/// <summary>
/// Several overrides have empty bodies, so session, ad, cross-promotion, out-of-lives and
/// device-year notifications produce nothing from this service.
/// </summary>
public class UAMetricsService : MetricsServiceBase{

    /// <summary>
    /// Returns early when UserManager.instance.me is null, so the event is still sent but without
    /// user attributes; UserManager.instance itself is read without a null check. The gender is
    /// converted by name: its ToString text must match a Gender member exactly, or Enum.Parse
    /// throws ArgumentException and the calling event is not sent. Unknown gender is not reported,
    /// the user id is set only for Facebook users, and a birth year of 0 or less is not set.
    /// </summary>
    void SetData()
    {
        if (UserManager.instance.me == null)
            return;

        Gender gender = (Gender)System.Enum.Parse(typeof(Gender), UserManager.instance.me.gender.ToString());
        if (gender != Gender.Unknown)
            Analytics.SetUserGender(gender);
        if (UserManager.instance.me.isFBUser)
            Analytics.SetUserId(UserManager.instance.me.fbUserId);
        int birthYear = UserManager.instance.me.birthYear;
        if (birthYear > 0)
            Analytics.SetUserBirthYear(birthYear);
    }

    public override void Init()
    {
        if (ServerData.debugLog) Debug.Log("UA Metrics init");
    }
    
    public override void NotifySessionStart()
    {

    }
    
    public override void NotifySessionEnd()
    {

    }

    /// <summary>
    /// packPrice is a float cast to decimal, which keeps about seven significant digits, so 4.99f
    /// becomes 4.99m. The data indexer throws KeyNotFoundException when currencyCode, originalJson
    /// or signature is missing, and the transaction is then not sent.
    /// </summary>
    public override void NotifyPurchaseGems(string packId, int amount, float packPrice, int purchaseNumber, Dictionary<string, string> data)
    {
        SetData();
        Analytics.Transaction(packId, (decimal)packPrice, data["currencyCode"], data["originalJson"], data["signature"]);
    }

    public override void NotifyShowAd(string agency, string location){

    }
    public override void NotifyClickAd(string agecy, string location){

    }

    /// <summary>
    /// The level is zero-padded to at least four digits: level 7 gives "L_0007" and, with path
    /// "w1", version "L_0007:w1", while level 12345 stays "L_12345". The complete, fail and play-on
    /// events use the same "level" format, so their values line up.
    /// </summary>
    public override void NotifyLevelStart(string path, int level)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyLevelStart " + path + "/" + level);
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  { "level", "L_" + level.ToString("0000")},
                  { "version", "L_" + level.ToString("0000") + ":" + path },
              };
        Analytics.CustomEvent("LevelStart", customData);
    }
    public override void NotifyLevelCompleted(string path, int level, int stars, Goal.GameType gameType)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyLevelCompleted " + level);
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  { "level", "L_" + level.ToString("0000")},
                  { "version", "L_" + level.ToString("0000") + ":" + path },
                  {"stars" ,stars},
                  {"gameType", gameType.ToString()}
              };
        Analytics.CustomEvent("LevelComplete", customData);
    }
    /// <summary>
    /// Delegates to NotifyLevelStart after logging, so a restart is sent as another LevelStart
    /// event with the same parameters. It cannot be told apart from a first start in the collected
    /// data.
    /// </summary>
    public override void NotifyLevelRestart(string path, int level)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyLevelRestart " + level);
        NotifyLevelStart(path, level);
    }

    public override void NotifyLevelFail(string path, int level, Goal.GameType gameType)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyLevelFail " + level);
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  { "level", "L_" + level.ToString("0000")},
                  { "version", "L_" + level.ToString("0000") + ":" + path},
                  {"gameType", gameType.ToString()}
              };
        Analytics.CustomEvent("LevelFail", customData);
    }

    /// <summary>
    /// The key string "recepients" is the parameter name the analytics service receives. LifeSent
    /// and RequestLifeSent use the same spelling, so the three events share one parameter name.
    /// </summary>
    public override void NotifyInviteMessageSent(int recepients, string version)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyInviteMessageSent");
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  { "recepients", recepients},
              };
        Analytics.CustomEvent("InviteSent", customData);
    }
    public override void NotifyInviteMessageReceieved(string version)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyInviteReceived ");
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
              };
        Analytics.CustomEvent("InviteReceived", customData);
    }
    public override void NotifyLifeSent(int recepients)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyLifeSent");
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  { "recepients", recepients},
              };
        Analytics.CustomEvent("LifeSent", customData);
    }
    public override void NotifyRequestLifeSent(int recepients)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyRequestLifeSent");
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  { "recepients", recepients},
              };
        Analytics.CustomEvent("RequestLifeSent", customData);
    }
    public override void NotifyCrossPromoteInstall(string gameName){
    }
    /// <summary>
    /// The price is sent under the key "gems", next to the zero-padded level and the raw path.
    /// </summary>
    public override void NotifyPlayOn(string path, int level, int price, int attempt)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyPlayOn level : " + level + "   attempt " + attempt);
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  {"level", "L_" + level.ToString("0000")},
                  {"path", path},
                  {"gems", price},
                  {"attempt", attempt},
              };
        Analytics.CustomEvent("PlayOn", customData);
    }
    public override void NotifyBuyBooster(Booster.BoosterType boosterType, int boosterAmount, int gemsAmount)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyBuyBooster " + boosterType.ToString());
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  {"booster", boosterType.ToString()},
                  {"boosterAmount", boosterAmount},
                  {"gems", gemsAmount}
              };
        Analytics.CustomEvent("BuyBooster", customData);
    }
    public override void NotifyGetBooster(Booster.BoosterType boosterType, int boosterAmount, string reason){
        if (ServerData.debugLog) Debug.Log("UA NotifyGetBooster " + boosterType.ToString());

        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  {"booster", boosterType.ToString()},
                  {"boosterAmount", boosterAmount},
                  {"reason", reason}
              };
        Analytics.CustomEvent("GetBooster", customData);
    }

    public override void NotifyUseBooster(Booster.BoosterType boosterType, int boosterAmount)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyUseBooster booster : " + boosterType + "   amount " + boosterAmount);
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  {"booster", boosterType.ToString()},
                  {"boosterAmount", boosterAmount},
              };
        Analytics.CustomEvent("UseBooster", customData);
    }

    public override void NotifyGetLives(int amount, string source)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyGetLives booster ");
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  {"lives", amount},
                  {"lifeSource", source}
              };
        Analytics.CustomEvent("GetLife", customData);
    }
    public override void NotifyBuyLives(int lives, int gems)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyBuyLives ");
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  {"lives", lives},
                  {"gems", gems},
              };
        Analytics.CustomEvent("BuyLives", customData);
    }
    public override void NotifySpendLife()
    {
        if (ServerData.debugLog) Debug.Log("UA NotifySpendLife ");
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
              };
        Analytics.CustomEvent("SpendLife", customData);
    }

    /// <summary>
    /// itemType becomes a parameter name with itemId as its value: itemType "shop" with itemId
    /// "pack1" sends {"gems": amount, "shop": "pack1"}. If itemType is "gems", the initializer's
    /// second Add throws ArgumentException for the duplicate key, and a null itemType throws
    /// ArgumentNullException. Either way the manager's catch logs it and no event is sent.
    /// </summary>
    public override void NotifyGetGems(int amount, string itemType, string itemId)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyGetGems ");
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
                  {"gems", amount},
                  {itemType, itemId}
              };
        Analytics.CustomEvent("GetGems", customData);
    }
    /// <summary>
    /// Unlike the other events, this one skips SetData and the debug log, so user attributes are
    /// not refreshed before FB_LOGIN is sent.
    /// </summary>
    public override void NotifyFBLogin()
    {
        var customData =
          new Dictionary<string, object>()
          {
           
          };
        Analytics.CustomEvent("FB_LOGIN", customData);
    }

    public override void NotifyOutOfLives()
    {
      
    }
    /// <summary>
    /// Each Hashtable entry is copied with its key and value converted to strings. A null value
    /// makes ToString throw NullReferenceException, and two keys with the same string form make Add
    /// throw ArgumentException. The manager logs either one, and the Attribution event is not sent.
    /// </summary>
    public override void NotifyAttributionSource(Hashtable ht)
    {
        if (ServerData.debugLog) Debug.Log("UA NotifyAttributionSource ");
        SetData();
        var customData =
              new Dictionary<string, object>()
              {
              };
        foreach (DictionaryEntry de in ht)
            customData.Add(de.Key.ToString(), de.Value.ToString());
        Analytics.CustomEvent("Attribution", customData);
    }

    public override void NotifyDeviceYear(int deviceYear)
    {
      
    }
}
