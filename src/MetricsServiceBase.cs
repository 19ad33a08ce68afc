using System.Collections.Generic;
using System.Collections;
using GameAnalyticsSDK;
using Facebook.Unity;

/// <summary>
/// Every hook is a no-op here, so a service overrides only the events it reports and ignores the
/// rest. The singleton is typed on MetricsService, not on this base class.
/// </summary>
public class MetricsServiceBase : SingletonMonoBehaviour<MetricsService>
{
    public virtual void Init() { }

    public virtual void NotifySessionStart() { }

    public virtual void NotifySessionEnd() { }

    public virtual void NotifyShowAd(string agency, string location) { }

    public virtual void NotifyClickAd(string agecy, string location) { }

    public virtual void NotifyLevelStart(string path, int level) { }

    /// <summary>
    /// stars and gameType are reported only on completion; restart carries neither.
    /// </summary>
    public virtual void NotifyLevelCompleted(string path, int level, int stars, Goal.GameType gameType) { }

    public virtual void NotifyLevelRestart(string path, int level) { }

    public virtual void NotifyLevelFail(string path, int level, Goal.GameType gameType) { }

    /// <summary>
    /// data is a string map; GAMetricsService reads currencyCode, itemType, purchaseSource,
    /// originalJson and signature from it by indexer, so callers must supply all five keys.
    /// </summary>
    public virtual void NotifyPurchaseGems(string packId, int amount, float packPrice, int purchaseNumber, Dictionary<string, string> data) { }

    public virtual void NotifyInviteMessageSent(int recepients, string version) { }

    public virtual void NotifyInviteMessageReceieved(string version) { }

    public virtual void NotifyLifeSent(int recepients) { }

    public virtual void NotifyRequestLifeSent(int recepients) { }

    public virtual void NotifyCrossPromoteInstall(string gameName) { }

    public virtual void NotifyPlayOn(string path, int level, int price, int attempt) { }

    public virtual void NotifyBuyBooster(Booster.BoosterType boosterType, int boosterAmount, int gemsAmount) { }

    public virtual void NotifyUseBooster(Booster.BoosterType boosterType, int boosterAmount) { }

    public virtual void NotifyGetBooster(Booster.BoosterType boosterType, int boosterAmount, string reason) { }

    public virtual void NotifyGetLives(int amount, string source) { }

    public virtual void NotifyBuyLives(int lives, int gems) { }

    public virtual void NotifySpendLife() { }

    public virtual void NotifyGetGems(int amount, string itemType, string itemId) { }

    public virtual void NotifyFBLogin() { }

    public virtual void NotifyOutOfLives() { }

    public virtual void NotifyAttributionSource(Hashtable ht) { }

    public virtual void NotifyDeviceYear(int deviceYear) { }
}
