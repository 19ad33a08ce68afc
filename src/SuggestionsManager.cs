/*
 * Keeps one instance alive across scenes that, when the map screen shows, offers either an invite
 * popup or a rate-us prompt. Setup must be called to hook the map and title screens. The install
 * time and last invite time are kept in Prefs as tick strings.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class SuggestionsManager : MonoBehaviour
{
    public static SuggestionsManager instance;

    DateTime firstInstall
    {
        get
        {
            // On the first read the current time is stored, so the install date is the first time
            // this property is asked for.
            if (!Prefs.HasKey("FirstInstallTicks"))
            {
                firstInstall = DateTime.Now;
            }
            return new DateTime(long.Parse(Prefs.GetString("FirstInstallTicks")));
        }
        set
        {
            Prefs.SetString("FirstInstallTicks", value.Ticks.ToString());
        }
    }

    DateTime inviteShowTime
    {
        get
        {
            if (!Prefs.HasKey("InviteShowTicks"))
            {
                // Returns tick 0 when the invite was never shown, so the 24-hour check passes the
                // first time.
                return new DateTime(0);
            }
            return new DateTime(long.Parse(Prefs.GetString("InviteShowTicks")));
        }
        set
        {
            Prefs.SetString("InviteShowTicks", value.Ticks.ToString());
        }
    }

    void Awake()
    {
        if (instance != null) {
            Debug.LogError("Singleton Violation");
            // Destroy(this) removes only this component from the duplicate's object.
            Destroy(this);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this.gameObject);
        SceneManager.sceneLoaded += OnSceneLoad;
    }

    public void Setup()
    {
        if (MapHUD.GetInstance() != null) {
            MapHUD.GetInstance().onShow += OnMapLoaded;
        }

        TitleScreen.GetInstance().onShow += OnTitleScreen;   
    }


    void OnMapLoaded() {
        if (UserManager.instance.isFBLoggedIn) {
            // The invite needs a logged-in user, more than two days since first install and more
            // than 24 hours since the last invite. Showing it records the time and skips the
            // rate-us check.
            if ((DateTime.Now - firstInstall).TotalDays > 2) {
                if ((DateTime.Now - inviteShowTime).TotalHours > 24) {
                    inviteShowTime = DateTime.Now;
                    MapHUD.GetInstance().Hide();
                    PopupLives.GetInstance().Show(PopupLives.State.Invite);
                    return;
                }  
            }
        }

        if (RateUsManager.GetInstance().ShouldShowRateUs()) {
            MapHUD.GetInstance().Hide();
            RateUsManager.GetInstance().AskForReview();
        }
    }

    void OnTitleScreen() {
    }

    void OnLevelStart() {
    }

    void OnSceneLoad(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "LevelLoader")
        {
            OnLevelStart();
        }
    }
}
