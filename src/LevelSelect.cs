/*
 * Drives the level map scene. Start hooks the MapPanel level-load and MapHUD clear-data events,
 * shows the map with the static unlockAnimation, waits for MapWorld to finish loading and hides
 * the loading screen, then plays the unlock animation on every entry but the first. Picking a
 * level stores it in LevelLoader.levelToLoad and loads a loader scene, and every exit path unhooks
 * the events first.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelSelect : MonoBehaviour
{
	//----- variables -----
	public static LevelSelect.UnlockAnimation unlockAnimation;
    /// <summary>
    /// Static, so it survives scene reloads: the first Start only sets it, which means no unlock
    /// animation plays on the first visit.
    /// </summary>
    static bool runAgain = false;
	
    private static readonly string levelLoaderSceneName      = "LevelLoader";
    private static readonly string levelPreloaderSceneName   = "PreloadLevel";

    public class UnlockAnimation
    {
        public int toLevel;
        public int completedLevel;
        public bool openNextLevel;

        public int fromStars;
        public int toStars;

        public bool win;


        /// <summary>
        /// True only when the saved last unlocked level equals toLevel.
        /// </summary>
        public bool unlockedLevel
        {
            get { return LevelPersistence.GetInstance().lastUnlockedLevel == toLevel; }
        }

        public override string ToString()
        {
            return "UnlockAnimation - ToLevel: "+toLevel+"   completedLevel: "+completedLevel+"   openNext: "+openNextLevel+"   fromStars: "+fromStars+"   ToStars: "+toStars;
        }
    }

    //----- Methods -----

    #region Start
    void Awake()
    {
        GUILoader.Load();
    }

    IEnumerator Start()
    {
        //register delegates
        MapPanel.GetInstance().onLevelLoad    += LoadLevel;
        MapHUD.GetInstance().onClearData      += ClearData;
        
        MapPanel.GetInstance().Show(unlockAnimation);
		
        // Only wins prepare the map state before loading ends, so the later animation starts from
        // the pre-win state.
        if(unlockAnimation != null &&unlockAnimation.win)
        {
            MapPanel.GetInstance().SetupBeforeAnimation(unlockAnimation);
        }

        // Yields once per frame until MapWorld reports loading is done.
        while(MapWorld.loading)
            yield return true;
        
        yield return StartCoroutine(Loading.GetInstance().DoHide());
		
        if(!runAgain)
        {
            runAgain = true;
        }
        else if(unlockAnimation != null)
        {
            MapPanel.GetInstance().AnimateLevelProgression(unlockAnimation);
        }
        else
        {
            Debug.Log("No Animation to Do");
        }

        // While level 2 is still locked, as for a new player, level 1 is opened automatically.
        if(LevelPersistence.GetInstance().IsLocked(2))
        {
            MapPanel.GetInstance().OnLevelClick(1);
        }
    }

    #endregion

    #region Events
    void UnregisterDelegates()
    {
        //if the gameobject is null, we don't need to worry about unregistering delegates
        if(gameObject == null) return;
        //same for the MapPanel instance
        if(MapPanel.GetInstance() == null) return;

        MapPanel.GetInstance().onLevelLoad    -= LoadLevel;
        MapHUD.GetInstance().onClearData      -= ClearData;
    }

    void LoadLevel(int level)
    {
        // Unhooks first so further events from MapPanel and MapHUD no longer reach this component
        // while the next scene loads.
        UnregisterDelegates();
        Debug.Log("Load Level! "+level);
        LevelLoader.levelToLoad = level;

        StartCoroutine(Go(level));
    }

    private IEnumerator Go(int level)
    {
        // Levels 1 to 20 of Matching3 or PopSpinner go through PreloadLevel behind the
        // LoadingLevel screen; level 21, or any other game type, uses the Loading screen and
        // LevelLoader. The show coroutine finishes before the scene switch.
        if (level <= 20 && (ServerData.gameType == GameType.Matching3 || ServerData.gameType == GameType.PopSpinner))
        {
            yield return StartCoroutine(LoadingLevel.GetInstance().DoShow());
            SceneManager.LoadScene(levelPreloaderSceneName);
        }
        else
        {
            yield return StartCoroutine(Loading.GetInstance().DoShow());
            SceneManager.LoadScene(levelLoaderSceneName);
        }
    }

    //called when the user wants to clear data
    void ClearData()
    {
        //unregister delegates since we're restarting
        UnregisterDelegates();

        LevelPersistence.GetInstance().Clear();
    }

    void OnDisable()
    {
        // Unhooking here too removes the handlers however the object goes away; removing a handler
        // that is already gone does nothing.
        UnregisterDelegates();
    }
    

    #endregion

    
}
