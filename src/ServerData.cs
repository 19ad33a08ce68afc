/*
 * Keeps one persistent ServerData object that holds a remote settings Hashtable, local settings
 * and player values stored in Prefs, and exposes many of them as typed getters. Awake registers
 * the instance, counts the launch, and seeds settings from cached JSON (Prefs, or a bundled
 * resource on first run). It then starts coroutines that download the remote settings and the
 * invite texts. GetSettings replaces and caches settings on each decoded download, sets ready and
 * raises onReceiveSettings. Store getters build product collections from settings into static
 * caches on first success and keep them. Many getters index settings directly, so settings must be
 * loaded before they are read.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

[System.Serializable()]
public class ServerData : MonoBehaviour
{
    public string mockToken = "YOUR_FACEBOOK_ACCESS_TOKEN";
    public string mockFbid = "0000000000";

    /// <summary>
    /// Keys looked up in the settings Hashtable; the store, promo, first-install and no-ads keys
    /// carry an Android suffix.
    /// </summary>
    protected static readonly string ALTERNATE_KEY = "Alternate";
    protected static readonly string LEVEL_FOLDER_KEY = "LevelFolder";
    protected static readonly string SUFFIX_KEY = "Suffix";
    protected static readonly string BASE_SUFFIX_KEY = "BaseSuffix";
    protected static readonly string PERCENTAGE_KEY = "Percentage";
    protected static readonly string GEM_PACK_KEY = "GemPacksAndroid";
    protected static readonly string LEVEL_PACKS_PRODUCT_KEY = "LevelPacksAndroid";
    protected static readonly string SPECIAL_SALE_KEY = "SaleAndroid";
    protected static readonly string PROMO_KEY = "PromoAndroid";
    protected static readonly string FIRST_INSTALL_DATA_KEY = "FirstInstallAndroid";
    protected static readonly string NO_ADS_PRODUCT_KEY = "RemoveAdsAndroid";

    /// <summary>
    /// On first read this stores the current ticks under InstallTime and returns now, so later
    /// reads give that recorded moment.
    /// </summary>
    public System.DateTime installTime
    {
        get
        {
            if (Prefs.HasKey("InstallTime"))
                return new System.DateTime(UVUtil.ToLong(Prefs.GetString("InstallTime")));
            else
            {
                Prefs.SetString("InstallTime", System.DateTime.Now.Ticks.ToString());
                return System.DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Reads installTime, so the first access also records the install time.
    /// </summary>
    public System.TimeSpan timeSinceInstall { get { return System.DateTime.Now - installTime; } }

    /// <summary>
    /// Raised by GetSettings only after a non-maintenance file has been accepted and ready has been
    /// set.
    /// </summary>
    public static Action onReceiveSettings;
    public static ServerData instance;
    /// <summary>
    /// Decoded JSON object; Awake fills it from the cache, and it is replaced by each decoded
    /// download.
    /// </summary>
    public static Hashtable settings;

    public static GameType gameType = GameType.PopSpinner;
    public static string gameName = "Epic Dinner Pop";
    public static string firebaseURL = "https://settings-db.example/";

    public static string iabKey = "YOUR_IAB_PUBLIC_KEY";

    /// <summary>
    /// Read from LocalSettings on every access.
    /// </summary>
    public static string inviteTextsURL { get { return LocalSettings.GetSettings()["InviteTextsURL"].ToString(); } }

    public static readonly string facebookStoreURL = "https://games.example/store-page";

    public static readonly int RANDOM_ALTERNATIVE = 200;

    /// <summary>
    /// Set only by GetSettings; settings loaded from the cache in Awake leave it false.
    /// </summary>
    public static bool ready = false;
    public static bool isDownForMaintenance = false;
    /// <summary>
    /// Backed by Prefs, so each increment is a read followed by a write.
    /// </summary>
    public int launchCount { get { return Prefs.GetInt("LaunchCount", 0); } set { Prefs.SetInt("LaunchCount", value); } }

    public static readonly int levelsInTrial = 10;

    public static bool allRandom = false; //Set all letters to random at start. - OFF for release.

    public static readonly bool debugLog = false; //OFF FOR RELEASE.

    public static bool mitatraDev = false;

    public static bool allPacksUnlocked = false; //Set to 'true' to unlock all packs for testing only. - OFF for release.

    public static bool testInApp = false; //OFF FOR RELEASE.

    public static float timeScale = 0.75f;
    /// <summary>
    /// Computed once at static initialisation: 1 / 0.75 ≈ 1.333; later changes to timeScale do not
    /// update it.
    /// </summary>
    public static float timeM = 1.0f / timeScale;

    /// <summary>
    /// The getter writes the current ticks when the key is absent, then parses the stored text;
    /// Int64.Parse throws on a non-numeric stored value.
    /// </summary>
    public System.DateTime firstInstall
    {
        get
        {
            if (!Prefs.HasKey("FirstInstall"))
                Prefs.SetString("FirstInstall", System.DateTime.Now.Ticks.ToString());

            System.DateTime time = new System.DateTime(Int64.Parse(Prefs.GetString("FirstInstall", "0")));
            return time;
        }
        set
        {
            Prefs.SetString("FirstInstall", value.Ticks.ToString());
        }
    }

    public static void SetTesterName(string name)
    {
        Prefs.SetString("TesterName",name);
    }

    public static string GetTesterName()
    {
        return Prefs.GetString("TesterName",string.Empty);
    }

    /// <summary>
    /// Read-modify-write of the Sessions counter; it starts at 0 when the key is absent.
    /// </summary>
    public static void NewSession()
    {
        int sessions = GetSessions () + 1;
        Prefs.SetInt ("Sessions", sessions);
    }

    public static int GetSessions()
    {
        return Prefs.GetInt ("Sessions", 0);
    }


    /// <summary>
    /// Random.Range with ints excludes max, so min 10, max 20 and factor 5 give 50 to 95 in steps
    /// of 5. Returns 50 only when settings is null; otherwise a DailyReward table with min, max and
    /// factor is required.
    /// </summary>
    public static int GetDailyRewardAmount()
    {
        var defaultAmount = 50;
        if (settings == null)
            return defaultAmount;

        Hashtable drHT = settings ["DailyReward"] as Hashtable;
        int min = (int)UVUtil.ToLong (drHT ["min"]);
        int max = (int)UVUtil.ToLong (drHT ["max"]);
        int factor = (int)UVUtil.ToLong (drHT ["factor"]);

        return UnityEngine.Random.Range (min, max) * factor;
    }

    /// <summary>
    /// Logs an error but still returns null when Awake has not run yet.
    /// </summary>
    public static ServerData GetInstance()
	{
		if(instance == null)
		{
			Debug.LogError("Server Data not active");
		}
		return instance;
	}

    /// <summary>
    /// A second instance logs an error but still replaces instance, so the most recently awakened
    /// object becomes the singleton.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
            Debug.LogError("Server Data should be a singleton");

        // Keeps this object, and its running coroutines, alive across scene loads.
        DontDestroyOnLoad(this);

        launchCount++;
        if (debugLog)
            Debug.Log("Launch Count: " + launchCount);
        
        instance = this;

        // Load settings from cache if there's any
        if (!string.IsNullOrEmpty(cachedSettingsJson))
        {
            Debug.Log("Loading settings from cache");
            // The cast expects a JSON object at the top level of the cached text.
            settings = (Hashtable)MiniJSON.jsonDecode(cachedSettingsJson);
        }

        // Both downloads run side by side; neither waits for the other.
        StartCoroutine(GetSettings());
        StartCoroutine(GetInviteTexts());

        if (allPacksUnlocked) Debug.LogWarning("ALL PACKS UNLOCKED!");



        // The firstInstall getter would also create the key; this check keeps an existing value
        // from being overwritten.
        if (!Prefs.HasKey("FirstInstall"))
            firstInstall = System.DateTime.Now;

        // Applies the stored mute state only if an AudioManager already exists, then loads the
        // rotate lock, with true as its default.
        UpdateMute();
        LoadRotateLock();
        SetupConsts();
    }

    /// <summary>
    /// Empty hook for subclasses, called last in Awake so that settings from the cache are already
    /// in place.
    /// </summary>
    protected virtual void SetupConsts()
    {

    }

    #region GET SETTINGS SLIST    
    /// <summary>
    /// Returns the last downloaded JSON from Prefs, or on first run the bundled TextAsset at
    /// Settings/ plus LocalSettingsURL; the setter runs on each decoded download.
    /// </summary>
    private string cachedSettingsJson
    {
        get
        {
            if (Prefs.HasKey("cachedSettings"))
                return Prefs.GetString("cachedSettings", string.Empty);
            else
            {
                Debug.Log("Settings URL : " + preloadedSettingsURL);
                return Resources.Load<TextAsset>("Settings/" + preloadedSettingsURL).text;
            }
        }
        set
        {
            Prefs.SetString("cachedSettings", value);
        }
    }

    public Hashtable localSettings { get { return LocalSettings.GetSettings(); } }
    /// <summary>
    /// Level folder followed by BaseSuffix, e.g. "Levels/" and "A" give "Levels/A".
    /// </summary>
    public string basePath { get { return settings[LEVEL_FOLDER_KEY].ToString() + baseSuffix; } }
    /// <summary>
    /// Uses suffix, which falls back to empty, so without a Suffix value the path is just the level
    /// folder.
    /// </summary>
    public string path { get { if (settings == null) Debug.LogError("Null Settings"); if (!settings.ContainsKey(LEVEL_FOLDER_KEY)) Debug.LogError("Null Key"); return settings[LEVEL_FOLDER_KEY].ToString() + suffix; } }
    /// <summary>
    /// Empty when settings, the Suffix key or its value is missing.
    /// </summary>
    public string suffix { get { if (settings != null && settings.ContainsKey(SUFFIX_KEY) && settings[SUFFIX_KEY] != null) return settings[SUFFIX_KEY].ToString(); else { if (debugLog)Debug.LogWarning("Null Suffix Key"); return string.Empty; ; } } }

    /// <summary>
    /// Null when the Alternate key is absent; UpdateAlternatives reads this list.
    /// </summary>
    public ArrayList alternatives { get { return (ArrayList)settings[ALTERNATE_KEY]; } }

    public string baseSuffix { get { return settings[BASE_SUFFIX_KEY].ToString(); } }

    public ArrayList words { get { return (localSettings["Words"] as ArrayList); } }

    public string crossPromoteURL { get { return localSettings["CrossPromoteURL"].ToString(); } }

    public int GEMS_AT_START { get { return 150; } }

    /// <summary>
    /// Defaults to 10 gems when the Refill key is absent.
    /// </summary>
    public int GEMS_FOR_REFILL
    {
        get
        {
            if (!settings.ContainsKey("Refill"))
                return 10;

            return (int)UVUtil.ToLong(settings["Refill"]);
        }
    }
    public Hashtable metricsSettings { get { return (Hashtable)localSettings["Metrics"]; } }
    public string IN_APP_BILLING_PUBLIC_KEY { get { return localSettings["IABKey"].ToString(); } }
    public string supportEmail { get { return localSettings["SupportEmail"].ToString(); } }
    public string bundleId { get { return localSettings["BundleId"].ToString(); } }
    public string version { get { return localSettings["Version"].ToString(); } }
    public string preloadedSettingsURL { get { return localSettings["LocalSettingsURL"].ToString(); } }
    #endregion

    #region LabConfig Methods
    public string settingsURL { get { return localSettings["SettingsURL"].ToString(); } }

    // INVITES
    private string _inviteJSON;
    /// <summary>
    /// Falls back to the bundled Texts/inviteTexts whenever the field is empty; GetInviteTexts
    /// overwrites it with downloaded text.
    /// </summary>
    public string inviteJSON
    {
        get
        {
            if (string.IsNullOrEmpty(_inviteJSON))
            {
                var t = (TextAsset)Resources.Load("Texts/inviteTexts");
                _inviteJSON = t.text;
            }
            return _inviteJSON;
        }
        private set { _inviteJSON = value; }
    }

    /// <summary>
    /// Decodes the whole invite JSON again on every access; the two getters below do the same for
    /// their own sections.
    /// </summary>
    public Hashtable sendLivesHT
    {
        get
        {
            return (MiniJSON.jsonDecode(inviteJSON) as Hashtable)["sendLives"] as Hashtable;
        }
    }

    public Hashtable askForLivesHT
    {
        get
        {
            return (MiniJSON.jsonDecode(inviteJSON) as Hashtable)["askForLives"] as Hashtable;
        }
    }

    public Hashtable inviteRequestHT
    {
        get
        {
            return (MiniJSON.jsonDecode(inviteJSON) as Hashtable)["invite"] as Hashtable;
        }
    }

    /// <summary>
    /// Null when settings is not loaded or PromoAndroid is absent; the as-cast also gives null for
    /// a value that is not a list.
    /// </summary>
    public ArrayList promoData
    {
        get
        {
            if (settings == null)
            {
                Debug.Log("settings not loaded");
                return null;
            }

            if (!settings.ContainsKey(PROMO_KEY))
            {
                Debug.Log("Promo Key Missing");
                return null;
            }

            return settings[PROMO_KEY] as ArrayList;
        }
    }

    /// <summary>
    /// Requires settings to be loaded; null only when the key is absent.
    /// </summary>
    public System.Collections.Hashtable firstInstallData
    {
        get
        {
            if (!settings.ContainsKey(FIRST_INSTALL_DATA_KEY))
                return null;

            return (Hashtable)settings[FIRST_INSTALL_DATA_KEY];
        }
    }
    #endregion


    #region Store and Special Sale SLIST
    /// <summary>
    /// Static caches filled on first success and never cleared, so later settings downloads do not
    /// change the products already built.
    /// </summary>
    static DorberiaProduct[] gemsPacksForSale;
    static Dictionary<string, DorberiaProduct> levelPacksForSale;
    static Dictionary<string, Hashtable> salePacks;
    static DorberiaProduct noAdsProduct;

    // Gems
    public DorberiaProduct[] GetGemPacksForSale()
    {
        if (gemsPacksForSale != null) return gemsPacksForSale;
        if (settings == null) return null;

        if (settings.ContainsKey(GEM_PACK_KEY))
        {
            var arrayList = (ArrayList)settings[GEM_PACK_KEY];
            gemsPacksForSale = new DorberiaProduct[arrayList.Count];
            int i = 0;
            foreach (Hashtable obj in arrayList)
            {
                var gem = new DorberiaProduct(obj);
                gemsPacksForSale[i++] = gem;
                if (debugLog)
                    Debug.Log("Adding Product : " + gem.getProductIdentifier());
            }
            if (debugLog)
                Debug.Log(gemsPacksForSale.Length + " Gem Packs found");

            return gemsPacksForSale;
        }
        else
        {
            if (debugLog)
                Debug.LogWarning("NO Gem Packs found");
            return null;
        }
    }

    // Level Packs
    public Dictionary<string, DorberiaProduct> GetLevelPacksForSale()
    {
        if (debugLog)
            Debug.Log("GetLevelPacksForSale");

        if (levelPacksForSale != null) return levelPacksForSale;
        if (settings == null)
        {
            Debug.Log("Null settings");
            return null;
        }

        levelPacksForSale = new Dictionary<string, DorberiaProduct>();

        if (settings.ContainsKey(LEVEL_PACKS_PRODUCT_KEY))
        {
            var levelPacks = (ArrayList)settings[LEVEL_PACKS_PRODUCT_KEY];
            foreach (Hashtable obj in levelPacks)
            {
                var gem = new DorberiaProduct(obj);
                levelPacksForSale.Add(gem.getProductIdentifier(), gem);
                if (debugLog)
                    Debug.Log(gem.getProductIdentifier());
            }
            if (debugLog)
                Debug.Log(levelPacksForSale.Count + " Level Packs found");
        }

        if (settings.ContainsKey(SPECIAL_SALE_KEY))
        {
            var specialPacks = (ArrayList)settings[SPECIAL_SALE_KEY];
            foreach (Hashtable obj in specialPacks)
            {
                var gem = new DorberiaProduct(obj);
                levelPacksForSale.Add(gem.getProductIdentifier(), gem);
                if (debugLog)
                    Debug.Log(gem.getProductIdentifier());
            }
            if (debugLog)
                Debug.Log(levelPacksForSale.Count + " Level Packs found");
        }

        // An empty result is reset to null so the next call rebuilds it.
        if (levelPacksForSale.Count > 0)
            return levelPacksForSale;
        levelPacksForSale = null;
        return null;
    }

    /// <summary>
    /// Maps each sale entry's "id" to its raw Hashtable, unlike the product objects built above.
    /// </summary>
    public Dictionary<string, Hashtable> GetSalePacks()
    {
        if (salePacks != null) return salePacks;
        if (settings == null)
        {
            Debug.Log("Null settings");
            return null;
        }

        if (settings.ContainsKey(SPECIAL_SALE_KEY))
        {
            var specialPacks = (ArrayList)settings[SPECIAL_SALE_KEY];
            salePacks = new Dictionary<string, Hashtable>();
            foreach (Hashtable obj in specialPacks)
            {
                salePacks.Add(obj["id"].ToString(), obj);
            }
            if (debugLog)
                Debug.Log(salePacks.Count + " Special Sale Items found");

            return salePacks;
        }
        return null;
    }

    // NoAds
    public DorberiaProduct GetNoAdsForSale()
    {
        if (noAdsProduct != null) return noAdsProduct;
        if (settings == null)
        {
            Debug.Log("Null settings");
            return null;
        }

        if (settings.ContainsKey(NO_ADS_PRODUCT_KEY))
        {
            var specialPacks = (ArrayList)settings[NO_ADS_PRODUCT_KEY];
            foreach (Hashtable obj in specialPacks)
            {
                var gem = new DorberiaProduct(obj);
                if (debugLog) Debug.Log(gem.getProductIdentifier());
                noAdsProduct = gem;
                return noAdsProduct;
            }
        }
        return null;
    }
    #endregion
    /// <summary>
    /// Attempt counter for GetSettings; each attempt takes its own serial from it.
    /// </summary>
    int s = 0;
    
    /// <summary>
    /// Loops until a decoded non-maintenance file arrives, polling reachability each frame while
    /// offline and waiting 1 s after an error or an undecodable download.
    /// </summary>
    IEnumerator GetSettings()
    {
        while (true)
        {
            while (Application.internetReachability == NetworkReachability.NotReachable) yield return true;

            if (debugLog)
                Debug.Log(Time.time + "Getting settings file " + settingsURL + "       attempt : " + s);

            int serial = ++s;
            WWW www = new WWW(settingsURL);            
            yield return www;

            if (!String.IsNullOrEmpty(www.error))
            {
				if(debugLog)
					Debug.Log(Time.time + " Error getting settings file " + www.error);
            }
            else
            {
				if(debugLog)
				Debug.Log(www.text);
				// Only a decoded file replaces settings; a bad download keeps the ones in use.
				Hashtable decoded = (Hashtable)MiniJSON.jsonDecode(www.text);

				// An undecodable download leaves the settings already in use untouched.
				if(decoded == null) {
					if(debugLog)
						Debug.Log("Error getting settings");
				}
				else
				{
					// Settings are replaced and cached before the maintenance check, so a
					// maintenance file is also what the next launch loads from the cache.
					settings = decoded;
                    // Cache the settings to PlayerPrefs
                    cachedSettingsJson = www.text;
					// While DownForMaintenance is present, this waits 60 s and then fetches again,
					// skipping the 1 s wait; it stops instead if s has moved past this attempt's
					// serial.
					if(settings.ContainsKey("DownForMaintenance"))
					{
						isDownForMaintenance = true;
						yield return new WaitForSeconds(60);
						if(s != serial)
							break;
						continue;		// retry (will potentially fail)
					}
					
					isDownForMaintenance = false;
					ready = true;

					if(debugLog)
						Debug.Log("Settings loaded ");
                    // Listeners run only after ready is true and isDownForMaintenance is false.
                    if (onReceiveSettings != null) onReceiveSettings();
                    break;
				}
			}
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// At most 10 downloads, numbered 1 to 10 by the post-increment; time spent offline uses none
    /// of them.
    /// </summary>
    IEnumerator GetInviteTexts()
    {
        int getInvitesAttempts = 0;
        while (getInvitesAttempts++ < 10)
        {
            while (Application.internetReachability == NetworkReachability.NotReachable) yield return true;

            if (debugLog)
                Debug.Log(Time.time + "Getting invite texts file " + inviteTextsURL + "       attempt : " + getInvitesAttempts);

            WWW www = new WWW(inviteTextsURL);
            yield return www;

            if (!String.IsNullOrEmpty(www.error))
            {
                Debug.Log(Time.time + " Error getting invite texts file " + www.error);
            }
            else
            {
                // Any response without an error ends the loop, even empty text; the inviteJSON
                // getter then falls back to the bundled file.
                inviteJSON = www.text;

                if (string.IsNullOrEmpty(inviteJSON))
                {
                    Debug.Log("Error getting inviteJSON");
                }

                break;
            }
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// Walks alternatives, adding up their Percentage values, and picks the first entry whose
    /// running total exceeds aRandom. With 30, 50, 20 and aRandom 60, the totals are 30 and then
    /// 80, so index 1 is chosen. If no total exceeds aRandom (e.g. 150), the loop finishes and the
    /// last entry is used.
    /// </summary>
    public void UpdateAlternatives(int aRandom)
    {
        Hashtable alt = null;
        int p = 0;
        if (alternatives == null)
        {
            Debug.LogError("Null alternatives");
        }
        else
        {
            Debug.Log(alternatives.Count + " alternatives count " + aRandom);
        }
        int index = 0;
        for (int i = 0; i < alternatives.Count; i++)
        {
            index = i;
            alt = (Hashtable)alternatives[i];
            p += (int)UVUtil.ToLong(alt[PERCENTAGE_KEY]);

            if (aRandom < p)
                break;
        }

        alt = (Hashtable)alternatives[index];
        // Each key of the chosen alternative overwrites the same key in settings, so values such
        // as Suffix then drive path.
        foreach (System.Collections.DictionaryEntry entry in alt)
        {
            settings[entry.Key] = alt[entry.Key];
        }
        // The chosen entry must contain Suffix.
        Debug.LogWarning("Alte : " + alt[SUFFIX_KEY].ToString() + "   " + aRandom);
    }

    /// <summary>
    /// Stored as 1 or 0; an absent key means not muted.
    /// </summary>
    public bool IsMute()
    {
        return Prefs.GetInt("Mute", 0) == 1;
    }

    public void SetMute(bool mute)
    {
        Prefs.SetInt("Mute", mute ? 1 : 0);
        UpdateMute();


    }

    private void UpdateMute()
    {
        if (AudioManager.instance != null)
            AudioManager.instance.SetMute(IsMute());
    }

    /// <summary>
    /// Cached from Prefs by LoadRotateLock in Awake, and updated together with Prefs by
    /// SetRotateLock.
    /// </summary>
    bool rotateLock = false;

    public bool IsRotateLock()
    {
        return rotateLock;
    }

    private void LoadRotateLock()
    {
        rotateLock = Prefs.GetInt("RotateLock", 1) == 1;
    }

    public void SetRotateLock(bool rotateLock)
    {
        Prefs.SetInt("RotateLock", rotateLock ? 1 : 0);
        this.rotateLock = rotateLock;

    }

    /// <summary>
    /// Defaults to 5 minutes when settings or AdMinAndroid is missing.
    /// </summary>
    public float GetAdMinutes()
    {
        if (settings == null) return 5;
        if (!settings.ContainsKey("AdMinAndroid")) return 5;

        return (float)UVUtil.ToDouble(settings["AdMinAndroid"]);
    }

    /// <summary>
    /// Only the presence of P1UL matters; its value is ignored. The same holds for P2UL below.
    /// </summary>
    public bool GetPack1Unlock()
    {
        if (!settings.ContainsKey("P1UL"))
            return false;
        return true;
    }

    public bool GetPack2Unlock()
    {
        if (!settings.ContainsKey("P2UL"))
            return false;
        return true;
    }

    public static bool MetricsOff()
    {
        return false;
    }

    public string getPromo()
    {
        if (settings == null) return null;
        string key = "PromoAndroid";
        if (!settings.ContainsKey(key)) return null;
        return settings[key].ToString();
    }
    public string getPromoCode()
    {
        if (settings == null) return null;
        string key = "PromoCodeAndroid";
        if (!settings.ContainsKey(key)) return null;
        return settings[key].ToString();
    }

/// <summary>
/// True when settings or the key is missing; otherwise true only when the value is 1.
/// </summary>
public bool shouldShowAppGratisAds()
    {
        if (settings == null) return true;
        string key = "AppGratisAds";
        if (!settings.ContainsKey(key)) return true;
        
        if (debugLog)
            Debug.Log("settings[key] " + settings[key]);
        
        return UVUtil.ToLong(settings[key]) == 1;
    }

    public Hashtable GetFBPostHT()
    {
        string key = "AndroidPost";
        if (settings == null) return null;
        if (!settings.ContainsKey(key)) return null;
        Hashtable postHT = (Hashtable)settings[key];
        return postHT;
    }
    
    /// <summary>
    /// Mute is reapplied on both pause and resume; Prefs are saved only when pausing.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        UpdateMute();
        if (pauseStatus)
        {
            // Save PlayerPrefs before pausing
            Prefs.Save();
        }
    }

    /// <summary>
    /// Both step bounds come from the DailyReward table (stepsMin, stepsMax), which must be
    /// present.
    /// </summary>
    public int minStepsForLetter
    {
        get
        {
            Hashtable drawLetterHT = settings["DailyReward"] as Hashtable;
            return (int)UVUtil.ToLong(drawLetterHT["stepsMin"]);
        }
    }

    public int maxStepsForLetter
    {
        get
        {
            Hashtable drawLetterHT = settings["DailyReward"] as Hashtable;
            return (int)UVUtil.ToLong(drawLetterHT["stepsMax"]);
        }
    }

	/// <summary>
	/// Builds SuperBomb then Cross, each with its AtStart count; both booster entries must exist in
	/// settings.
	/// </summary>
	public List<Booster> boostersAtStart
	{
		get
		{
			if(settings == null)
			{
				Debug.LogError("No Settings Loaded");
				return null;
			}
            List<Booster> ret = new List<Booster>();
            Hashtable boosterData = GetBoosterData(Booster.BoosterType.SuperBomb);
            ret.Add(new Booster(Booster.BoosterType.SuperBomb, (int)UVUtil.ToLong(boosterData["AtStart"])));
            boosterData = GetBoosterData(Booster.BoosterType.Cross);
            ret.Add(new Booster(Booster.BoosterType.Cross, (int)UVUtil.ToLong(boosterData["AtStart"])));
            return ret;
		}
	}

	/// <summary>
	/// The lookup key is the enum name; returns null when Boosters or that booster is absent.
	/// </summary>
	public Hashtable GetBoosterData(Booster.BoosterType boosterType)
	{
		var boostersKey = "Boosters";
		if(!settings.ContainsKey(boostersKey))
		{
            return null;
		}
		var boostersHT = settings[boostersKey] as Hashtable;
        if (!boostersHT.ContainsKey(boosterType.ToString()))
		{
            return null;
		}
		
        return boostersHT[boosterType.ToString()] as Hashtable;
	}

	/// <summary>
	/// Uses only the first price in the PlayOn Price list.
	/// </summary>
	public int GetGemsPriceExtraSteps()
	{
		var purhcaseOpHT = settings["PlayOn"] as Hashtable;
        var prices = (ArrayList)purhcaseOpHT["Price"];
        return (int)UVUtil.ToLong(prices[0]);
	}

	/// <summary>
	/// Always false, so the normal Words array is used.
	/// </summary>
	public bool useWordOfTheDay
	{
		get
		{
			return false;// disable this, use normal Words array
		}
	}
}
