/*
 * Keeps one persistent manager that passes each game analytics event on to an array of
 * MetricsServiceBase components. GetInstance creates a manager on demand, Awake decides which
 * instance wins, and Start initializes the services, then sends the session-start and device-year
 * events for the surviving instance. Most public Notify methods follow the same path: return when
 * ServerData.MetricsOff() reports metrics disabled, return when no service array is set, then call
 * the matching method on each service whose android flag is set. That call sits inside a try/catch
 * that logs any exception instead of letting it reach the calling game code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

/// <summary>
/// Only the object held in the static instance field initializes services and persists across
/// scenes. Other copies either destroy themselves in Awake or stop early in Start.
/// </summary>
public class MetricsManager : MonoBehaviour {
    /// <summary>
    /// Registered by Awake. GetInstance creates a manager only while this is null, so every caller
    /// shares whichever manager Awake last registered.
    /// </summary>
    private static MetricsManager instance;
    /// <summary>
    /// Elements are dereferenced without a null check, so an empty slot throws in any loop over the
    /// array. In the Notify methods that exception is caught and logged, and the services after
    /// that slot are not reached.
    /// </summary>
    public MetricsServiceBase[] metricsServices;

    /// <summary>
    /// Unity runs Awake inside AddComponent on the new, active GameObject, so the component has
    /// already registered itself before this assignment, which sets the same value again.
    /// </summary>
    public static MetricsManager GetInstance() {
        if (instance == null)
        {
            GameObject go = new GameObject("MetricsManager");
            instance = go.AddComponent<MetricsManager>();
        }
        return instance;
    }
    /// <summary>
    /// Runs before Start on the same object, so the instance decision is made before any service is
    /// initialized.
    /// </summary>
    private void Awake() {
        // A configured manager placed in a scene replaces any lazily created one (which is not
        // destroyed); a second configured one, from its scene loaded again, is destroyed.
        if (instance != null && instance != this && instance.metricsServices != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
    }

    void Start()
    {
        // Stops a manager that is no longer the registered instance from initializing services or
        // sending a second session start. This covers a lazily created one that a configured scene
        // manager replaced in its Awake.
        if (instance != this) return;
        if (ServerData.debugLog) Debug.Log("Start MM");

        if (ServerData.instance != null) Debug.Log("Metrics Maanager " + ServerData.instance.suffix);
        // Applied only after the instance check, so only the winning manager survives scene
        // changes. A configured duplicate in a reloaded scene is destroyed by Awake instead.
        DontDestroyOnLoad(gameObject);
        if (metricsServices != null)
        {
            // Services are chosen by their android flag alone, whatever platform the game runs on;
            // the iOS, webGL and editor flags are not read in this class. Init is neither gated by
            // MetricsOff nor wrapped in try/catch, so an exception from one service's Init ends
            // Start before later services are initialized and before the session and device-year
            // events go out.
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.Init();
            }
        }
        // Both events are sent only after the Init loop has finished, so services receive
        // notifications only once initialized. The session start goes out first.
        NotifySessionStart();
        NotifyDeviceYear(UVUtil.DeviceYear());
    }

    /// <summary>
    /// Any manager still alive gets this call, including a lazily created one that was replaced but
    /// not destroyed. NotifySessionEnd returns at once for a manager whose service array is null.
    /// </summary>
    void OnApplicationQuit() { NotifySessionEnd(); }

    void ClearSessionId()
    {

    }

    /// <summary>
    /// Unlike the other Notify methods, this one logs a warning when metrics are off and checks the
    /// array inside the try. The catch sits outside the loop, so an exception from one service
    /// skips every service after it in the array. The same holds for the other forwarding methods
    /// below.
    /// </summary>
    public void NotifySessionStart()
    {
        if (ServerData.MetricsOff())
        {
            Debug.LogWarning("Metrics OFF");
            return;
        }
        if (ServerData.debugLog) Debug.Log("Metrics : SessionStart");
        try
        {
            if (metricsServices != null)
            {
                foreach (MetricsServiceBase ms in metricsServices)
                {
                    if (!ms.android)
                        continue;
                    ms.NotifySessionStart();
                }
            }

        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }

    }

    /// <summary>
    /// The session id is cleared only after every service has been notified. If a service throws,
    /// that step is skipped along with the remaining services.
    /// </summary>
    public void NotifySessionEnd()
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        if (ServerData.debugLog) Debug.Log("Metrics : SessionEnd");
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifySessionEnd();
            }
            ClearSessionId();
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }

    }

    /// <summary>
    /// Restarts the session by clearing the id and then going through NotifySessionStart, which
    /// repeats the MetricsOff check.
    /// </summary>
    void GenerateNewSession()
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (ServerData.debugLog) Debug.Log("Metrics : Generating new session");
        ClearSessionId();
        NotifySessionStart();
    }

    static Dictionary<string, int> hg;


    public void NotifyButtonClick(string buttonName)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        switch (buttonName)
        {
            case "MoreGames":
                break;
            case "LikeUs":
                break;
            case "Practice":
                break;
        }
    }

    /// <summary>
    /// Here the MetricsOff and null checks sit inside the try, so an exception from them is logged
    /// rather than propagated. The data dictionary is passed through unchanged. UAMetricsService
    /// reads its currencyCode, originalJson and signature entries, and a missing key raises
    /// KeyNotFoundException, which ends up in this catch.
    /// </summary>
    public void NotifyPurchaseGems(string packId, int amount, float packPrice, int purchaseNumber, Dictionary<string, string> data)
    {
        try
        {
            if (ServerData.MetricsOff())
            {
                return;
            }
            if (metricsServices == null)
                return;
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyPurchaseGems(packId, amount, packPrice, purchaseNumber, data);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    public void NotifyShowAd(string agency, string location)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyShowAd(agency, location);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    public void NotifyClickAd(string agency, string location)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyClickAd(agency, location);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    public void NotifyLevelStart(string path, int level)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyLevelStart(path, level);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Stars and game type are passed through untouched; UAMetricsService sends the game type as
    /// its enum name.
    /// </summary>
    public void NotifyLevelCompleted(string path, int level, int stars, Goal.GameType gameType)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyLevelCompleted(path, level, stars, gameType);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    public void NotifyLevelFail(string path, int level, Goal.GameType gameType)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyLevelFail(path, level, gameType);
            }
            // Reached only when every service took the fail event without throwing.
            // EnergySystem.instance is read without a null check, so a missing energy system
            // throws here and is logged by the catch. At zero or negative energy the out-of-lives
            // event follows, and it repeats its own MetricsOff, null and try/catch checks.
            if (EnergySystem.instance.energyLeft <= 0)
                NotifyOutOfLives();
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Forwarded as its own call, but UAMetricsService records a restart as another LevelStart
    /// event.
    /// </summary>
    public void NotifyLevelRestart(string path, int level)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyLevelRestart(path, level);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// The version argument reaches every service, though UAMetricsService leaves it out of its
    /// event.
    /// </summary>
    public void NotifyInviteMessageSent(int recepients, string version)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyInviteMessageSent(recepients, version);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    public void NotifyInviteMessageReceieved(string version)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyInviteMessageReceieved(version);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    public void NotifyLifeSent(int recepients)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyLifeSent(recepients);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
    public void NotifyRequestLifeSent(int recepients)
    {

        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyRequestLifeSent(recepients);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
    public void NotifyCrossPromoteInstall(string gameName)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyCrossPromoteInstall(gameName);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
    public void NotifyPlayOn(string path, int level, int price, int attempt)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyPlayOn(path, level, price, attempt);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
    public void NotifyBuyBooster(Booster.BoosterType boosterType, int boosterAmount, int gemsAmount)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyBuyBooster(boosterType, boosterAmount, gemsAmount);
            }

        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
    public void NotifyGetBooster(Booster.BoosterType boosterType, int boosterAmount, string reason)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyGetBooster(boosterType, boosterAmount, reason);
            }

        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
    public void NotifyUseBooster(Booster.BoosterType boosterType, int boosterAmount)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {

            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyUseBooster(boosterType, boosterAmount);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    public void NotifyGetLives(int amount, string source)
    {
         if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {

            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyGetLives(amount, source);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
    public void NotifyBuyLives(int lives, int gems){
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {

            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyBuyLives(lives, gems);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
    public void NotifySpendLife()
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {

            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifySpendLife();
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// UAMetricsService uses itemType as a parameter name. A null itemType, or one equal to "gems",
    /// therefore throws there, and the exception is logged by this catch.
    /// </summary>
    public void NotifyGetGems(int amount, string itemType, string itemId)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {

            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyGetGems(amount, itemType, itemId);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    public void NotifyFBLogin()
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {

            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyFBLogin();
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }


    /// <summary>
    /// Also called from NotifyLevelFail when energyLeft is zero or below.
    /// </summary>
    public void NotifyOutOfLives()
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {

            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyOutOfLives();
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }


    /// <summary>
    /// The same Hashtable object is handed to each service in turn, so a service that changed it
    /// would change what the later services receive.
    /// </summary>
    public void NotifyAttributionSource(Hashtable ht)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {

            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyAttributionSource(ht);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }

    /// <summary>
    /// Called from Start with UVUtil.DeviceYear(); the value is passed on without any range check.
    /// </summary>
    public void NotifyDeviceYear(int deviceYear)
    {
        if (ServerData.MetricsOff())
        {
            return;
        }
        if (metricsServices == null)
            return;
        try
        {
            foreach (MetricsServiceBase ms in metricsServices)
            {
                if (!ms.android)
                    continue;
                ms.NotifyDeviceYear(deviceYear);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }
    }
}
