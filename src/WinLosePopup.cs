/*
 * Runs the end-of-level popup for win, lose, and pre-play (opened from the map) cases. Show stores
 * the level, result and board state, then drives animator parameters for state, stars, goal count
 * and score, and starts DoLateShow. DoLateShow spreads the leaderboard, hearts, goal indicators
 * and character reactions over several frames before calling the base Show. Buttons hide the popup
 * and then call the static callbacks that other code registers. When another popup (no internet,
 * lives, connect, push reward) covers this one, OnHideMenu re-shows it with the stored arguments
 * once that popup hides.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class WinLosePopup : Menu
{
    /// <summary>
    /// Win starts at 1, so the values are 1, 2 and 3 and are passed straight to the WinLosePlay
    /// animator integer.
    /// </summary>
    private enum PopupState { Win=1, Lose, Play };
    private readonly int girlWinHash = Animator.StringToHash("Win");
    private readonly int girlLoseHash = Animator.StringToHash("Lose");
    private static WinLosePopup instance;
	public static bool isShowing = false;

    public int level;
    /// <summary>
    /// These callbacks are static, so each SetOn call replaces the previous handler for every popup
    /// instance.
    /// </summary>
    private static Action<int> onAgain;
    private static Action<int> onNext;
    private static Action onBack;
    private static Action<int> onPlay;

    private PopupState popupState;

    private Animator animator;
    private Vector3 nextButtonPosition;
    private Vector3 againButtonPosition;
    private Vector3 rateButtonPosition;

    private Animator girlLoseAnimator;
    private Animator girlWinAnimator;

    /// <summary>
    /// Set when the Facebook user changes during a connect attempt; OnHideMenu then loads the title
    /// scene instead of re-showing.
    /// </summary>
    private bool switchedUser;

    private GoalIndicator[] goalIndicators;
    /// <summary>
    /// Guards Setup so the indicators and character models are built only once.
    /// </summary>
    private bool ready;

    private BoardState state;
    private bool solved;
    private bool fromMap;

    private int serial;

    static readonly int leaderboardActivateDisabledEmptyHash               = Animator.StringToHash("Leaderboard_ActiveDisabledEmpty");
    static readonly int numberOfGoalsHash               = Animator.StringToHash("NumberOfGoals");
    static readonly int winLosePlayHash                 = Animator.StringToHash("WinLosePlay");
    static readonly int heartsHash                      = Animator.StringToHash("Hearts");
    static readonly int heartsTrigHash                  = Animator.StringToHash("HeartsTrig");
    static readonly int staticAnimatedHash              = Animator.StringToHash("Stars_StaticAnimated");
    static readonly int starsHash                       = Animator.StringToHash("Stars");

    public static bool HasInstance(){
        return instance != null;
    }

    public static void SetOnAgain(Action<int> _onAgain){
        onAgain = _onAgain;
    }
    public static void SetOnNext(Action<int> _onNext){
        onNext = _onNext;
    }
    public static void SetOnBack(Action _onBack){
        onBack = _onBack;
    }
    public static void SetOnPlay(Action<int> _onPlay){
        onPlay = _onPlay;
    }

    /// <summary>
    /// Adds three GoalIndicator components to the Container_Goal_Item_01 to _03 objects. It also
    /// spawns two copies of the LevelData character prefab, one under Pivot_Win and one under
    /// Pivot_Lose. Each copy is pushed 3 units back on Z and scaled to 0.014. Its children are
    /// moved to layer 5, Unity's built-in UI layer.
    /// </summary>
    public void Setup(){
        if(ready){
            return;
        }

        isPopup = true;

        goalIndicators = new GoalIndicator[3];

        this.animator = mapper.animators["Container"];

        for(int i=0; i<3; i++){
            goalIndicators[i] = mapper.gameObjects["Container_Goal_Item_"+(i+1).ToString("00")]
                .AddComponent<GoalIndicator>();
        }

        GameObject girlWinPrefab = (GameObject)Instantiate(Resources.Load(LevelData.instance.girlWinLosePrefab));
        girlWinAnimator = girlWinPrefab.GetComponent<Animator>();
        girlWinPrefab.transform.SetParent( mapper.gameObjects["Pivot_Win"].transform );
        girlWinPrefab.transform.localPosition = Vector3.forward * -3;
        girlWinPrefab.transform.localScale = Vector3.one * 0.014F;
        foreach(Transform child in girlWinPrefab.transform){
            child.gameObject.layer = 5;
        }

        GameObject girlLosePrefab = (GameObject)Instantiate(Resources.Load(LevelData.instance.girlWinLosePrefab));
        girlLoseAnimator = girlLosePrefab.GetComponent<Animator>();
        girlLoseAnimator.SetTrigger( girlWinHash );
        girlLosePrefab.transform.SetParent( mapper.gameObjects["Pivot_Lose"].transform );
        girlLosePrefab.transform.localPosition = Vector3.forward * -3;
        girlLosePrefab.transform.localScale = Vector3.one * 0.014F;
        girlLosePrefab.layer = 5;
        foreach(Transform child in girlLosePrefab.transform){
            child.gameObject.layer = 5;
        }

        ready = true;
    }

    /// <summary>
    /// Lazily attaches the component to the scene object named Popup_WinLose. It returns null, with
    /// an error logged, when that object is missing, and does not cache the null, so later calls
    /// search again.
    /// </summary>
    public static WinLosePopup GetInstance() {
        if(instance == null){
            instance = MakeInstance();
        }
        return instance;
    }
    static WinLosePopup MakeInstance(){
        GameObject g = GameObject.Find( "Popup_WinLose");
        if (g == null) {
            UnityEngine.Debug.LogError("menu not found!");
            return null;
        }
        return g.AddComponent<WinLosePopup>();
    }
    /// <summary>
    /// The parameters are kept in fields so that the retry, energy refill and returning-popup paths
    /// can call Show again with the same arguments.
    /// </summary>
    public void Show(int level, bool solved, BoardState state, bool fromMap){
        if(ServerData.debugLog){
            UnityEngine.Debug.Log ("Show");
        }
        if(!this.gameObject.activeSelf){
            this.gameObject.SetActive(true);
        }
        Setup();

        if(!fromMap){
            if(solved){
                AudioManager.instance.Play(SoundEvent.LevelEndWin);
                AudioManager.instance.Play(SoundEvent.Applause);
            }
            else{
                AudioManager.instance.Play(SoundEvent.LevelEndFail);
            }
        }

        serialShow++;

        // Lets OnShowMenu notice a push reward popup appearing over this one; Hide removes the
        // handler again.
        MenuManager.GetInstance().onShowMenu += OnShowMenu;
        switchedUser = false;

        this.level = level;
        this.state = state;
        this.solved = solved;
        this.fromMap = fromMap;

         if(ServerData.debugLog){
            UnityEngine.Debug.Log ("1");
        }

        // Stars animate in only after a finished level; from the map the saved star count is shown
        // statically.
        animator.SetBool(staticAnimatedHash, !fromMap);
        if(fromMap){
            popupState = PopupState.Play;
            animator.SetInteger(starsHash, LevelPersistence.GetInstance().GetStars(level));
        }
        else if(solved){
            //WIN
            popupState = PopupState.Win;
            //stars+score
            animator.SetInteger(starsHash, state.goal.stars);
            // Only star counts of 1, 2 or 3 play a star sound; any other count plays none.
            if(state.goal.stars == 1){
                AudioManager.instance.PlayDelay(0.1F, SoundEvent.Star1AppearInEndGameMenu);
            }
            else if(state.goal.stars == 2){
                AudioManager.instance.PlayDelay(0.1F, SoundEvent.Star2AppearInEndGameMenu);
            }
            else if(state.goal.stars == 3){
                AudioManager.instance.PlayDelay(0.1F, SoundEvent.Star3AppearInEndGameMenu);
            }
            mapper.texts["Number_Score"].text = UVUtil.FormatInt(state.goal.score);
        }
        else {
            //LOSE
            popupState = PopupState.Lose;
            //no stars
            animator.SetInteger(starsHash, 0);
        }

        animator.SetInteger(winLosePlayHash, (int)popupState);

        mapper.texts["Number_Level"].text = "Level "+level;

        serial++;

        // Sets the goal count in the animator before DoLateShow fills the indicators, so the
        // animator knows how many goal slots to show.
        animator.SetInteger(numberOfGoalsHash, state.goal.goalCount);

        StartCoroutine(DoLateShow());
    }

    /// <summary>
    /// Yields between steps so the UI work is spread over several frames. The popup's local x is
    /// set to 7000 before the first wait.
    /// </summary>
    private IEnumerator DoLateShow(){

        transform.localPosition = new Vector3(7000,transform.localPosition.y, transform.localPosition.z);

        yield return new WaitForEndOfFrame();

        if(ServerData.debugLog){
            UnityEngine.Debug.Log ("2");
        }

        // Leaderboard state 1 means logged in and 2 means not logged in. It is also 2 when there
        // is no UserManager, which hides the button. ShowLeaderboard may later set 3 when there is
        // nothing to list.
        if(UserManager.instance != null){
            int leaderboardState;
            if(!UserManager.instance.isFBLoggedIn){
                leaderboardState = 2;
            }
            else{
                leaderboardState = 1;
            }
            animator.SetInteger(leaderboardActivateDisabledEmptyHash, leaderboardState);
        }
        else{
            //hide leaderboard button
            animator.SetInteger(leaderboardActivateDisabledEmptyHash, 2);
        }

        // Hearts are shown only after a failed level that was actually played, not when opened
        // from the map.
        if(!solved && !fromMap && EnergySystem.instance != null){
            animator.SetInteger(heartsHash, EnergySystem.instance.energyLeft);
            animator.SetTrigger(heartsTrigHash);
        }

        AudioManager.instance.PlayDelay(0.5F, SoundEvent.PanelIn);

        yield return true;

        if(ServerData.debugLog){
            UnityEngine.Debug.Log ("4");
        }
        // Uses the goal index into goalIndicators, so this relies on there being no more goal
        // elements than the three indicators Setup creates.
        for(int i=0; i<state.goal.goalElements.Length; i++){
            goalIndicators[i].Reset();
        }

        yield return true;

        if(ServerData.debugLog){
            UnityEngine.Debug.Log ("5");
        }
        // Empty goal elements keep the reset indicator from the previous pass and are not filled.
        for(int i=0; i<state.goal.goalElements.Length; i++){
            if(state.goal.goalElements[i].empty){
                continue;
            }
            goalIndicators[i].LoadFromGoalElement(state.goal.goalElements[i]);
            goalIndicators[i].ShowText(state.goal.goalElements[i]);
        }

        //leaderboard
        if(UserManager.instance != null && UserManager.instance.fbLoggedIn){
            StartCoroutine(ShowLeaderboard());
        }

        yield return true;

        if(ServerData.debugLog){
            UnityEngine.Debug.Log ("6");
        }

        // Play state, from the map, triggers neither character.
        if(popupState == PopupState.Lose){
            girlLoseAnimator.SetTrigger(girlLoseHash);
        }
        else if(popupState == PopupState.Win) {
            girlWinAnimator.SetTrigger(girlWinHash);
        }

        base.Show();
    }

    List<LeaderboardAvatar> leaderboardAvatars;

    /// <summary>
    /// Builds ranked avatars from the friends list for this level, inserting the player only when
    /// they have already reached a level beyond this one. The player goes ahead of the first friend
    /// whose score is not higher. For example, friends scoring 900 and 500 and an own score of 700
    /// give 900 rank 1, self rank 2, 500 rank 3.
    /// </summary>
    private IEnumerator ShowLeaderboard(){
        yield return true;

        if(UserManager.instance == null){
            yield break;
        }

        // Each entry pairs a score (Key) with the friend who made it.
        List<KeyValuePair<int, Friend>> leaderboard = UserManager.instance.GetLeaderboardForLevel(level);
        // ClearLeaderboard only hides the template; the avatars from an earlier showing are
        // removed separately just below.
        ClearLeaderboard();
        if(leaderboardAvatars != null){
            foreach(LeaderboardAvatar la in leaderboardAvatars){
                la.Remove();
            }
        }

        bool addSelf = UserManager.instance.me != null && UserManager.instance.me.levelReached > level;
        //none of my friends played yet
        if(leaderboard == null || leaderboard.Count == 0){
            if(!addSelf){
                animator.SetInteger(leaderboardActivateDisabledEmptyHash, 3);
                yield break;
            }
        }


        leaderboardAvatars = new List<LeaderboardAvatar>();
        int score = LevelPersistence.GetInstance().GetScore(level);

        int rank = 1;

        if(leaderboard != null){
            foreach(KeyValuePair<int, Friend> kvp in leaderboard){
                //self
                if(addSelf && score >= kvp.Key){
                    leaderboardAvatars.Add(
                        CreateLeaderboardAvatar(true, UserManager.instance.me.fbUserId, score, UserManager.instance.me.firstName, rank++)
                        );

                    addSelf = false;
                }

                //friend
                leaderboardAvatars.Add(
                    CreateLeaderboardAvatar(false, kvp.Value.fbId, kvp.Key, kvp.Value.firstName, rank++)
                );
            }
        }
        // The player's score is below every friend's, or there were no friends, so they go last
        // with the next rank.
        if(addSelf){
            //one of my friends is already playing the next level?
            leaderboardAvatars.Add(
                CreateLeaderboardAvatar(true, UserManager.instance.me.fbUserId, score, UserManager.instance.me.firstName, rank)
                );
        }

        if(leaderboardAvatars.Count == 0){
            animator.SetInteger(leaderboardActivateDisabledEmptyHash, 3);
        }

        StartCoroutine(Resposition());
    }

    private GameObject leaderboardItem;

    /// <summary>
    /// Waits a second, presumably for the new avatars to lay out, then scrolls the slider back to
    /// its left end.
    /// </summary>
    IEnumerator Resposition(){
        yield return new WaitForSeconds(1);
        ScrollRect scroll = mapper.gameObjects["Slider"].GetComponent<ScrollRect>();
        scroll.horizontalNormalizedPosition = 0;
    }

    void ClearLeaderboard(){
        if(leaderboardItem == null){
            leaderboardItem = mapper.gameObjects["Leaderboard_Avatar"];
        }
        leaderboardItem.SetActive(false);
    }

    /// <summary>
    /// The template is switched on only while it is cloned, so the clone starts active while the
    /// template stays hidden. The clone is parented with worldPositionStays false so it keeps the
    /// template's local layout.
    /// </summary>
    public LeaderboardAvatar CreateLeaderboardAvatar(bool me, string fbId, int score, string name, int rank){
        if(leaderboardItem == null){
            leaderboardItem = mapper.gameObjects["Leaderboard_Avatar"];
        }
        leaderboardItem.SetActive(true);

        GameObject inst = Instantiate(leaderboardItem) as GameObject;
        inst.transform.SetParent(leaderboardItem.transform.parent, false);
        LeaderboardAvatar la = inst.AddComponent<LeaderboardAvatar>() ;

        la.Show(me, name, fbId, score, rank);

        leaderboardItem.SetActive(false);

        return la;
    }

    /// <summary>
    /// The star reset runs only if the object is still active after base.Hide, since a coroutine
    /// cannot start on an inactive object.
    /// </summary>
    public override void Hide(){
        if(MenuManager.instance != null){
            MenuManager.instance.onShowMenu -= OnShowMenu;
        }

        base.Hide();
        if(gameObject.activeSelf){
            StartCoroutine(ZeroStars());
        }
    }
    /// <summary>
    /// Clears stars half a second after hiding, so the next showing starts its star animation from
    /// zero.
    /// </summary>
    private IEnumerator ZeroStars(){
        yield return new WaitForSeconds(0.5F);
        if(animator != null){
            animator.SetInteger(starsHash, 0);
        }
    }
    /// <summary>
    /// Moves the popup under noCanvas after a second, unless Show has bumped serial in the
    /// meantime.
    /// </summary>
    private IEnumerator Disable(){
        int ser = serial;
        yield return new WaitForSeconds(1);
        if(ser != serial){
            yield break;
        }
        transform.SetParent(noCanvas, false);
    }

    /// <summary>
    /// With no energy left, retry is replaced by the energy popup. A refill re-shows this popup
    /// with the same result, and backing out behaves like the close button. Otherwise onAgain gets
    /// the level. Without an EnergySystem, retry always goes straight to onAgain.
    /// </summary>
    public void Button_RetryClick(){
        UnityEngine.Debug.Log ("Retry");
        Hide();
        if(EnergySystem.instance != null){
            if(EnergySystem.instance.energyLeft <= 0){
                EnergyPopup.GetInstance().onRefill += OnRefillLives;
                EnergyPopup.GetInstance().onBack += OnEnergyBack;
                EnergyPopup.GetInstance().Show();
                UnityEngine.Debug.Log("EM "+EnergySystem.instance.energyLeft);
                return;
            }
            else{
                UnityEngine.Debug.Log("__EM2");
            }
        }
        if(onAgain != null){
            UnityEngine.Debug.Log("OnAgain");
            onAgain(level);
        }
        else{
            UnityEngine.Debug.Log("Null OnAgain");
        }

    }

    /// <summary>
    /// Both energy handlers are removed on either outcome so a later retry does not fire them
    /// twice.
    /// </summary>
    private void OnRefillLives(){
        UnityEngine.Debug.Log("On REFILL");
        EnergyPopup.GetInstance().onRefill -= OnRefillLives;
        EnergyPopup.GetInstance().onBack -= OnEnergyBack;
        this.Show(level, solved, state, fromMap);
    }
    private void OnEnergyBack(){
        EnergyPopup.GetInstance().onRefill -= OnRefillLives;
        EnergyPopup.GetInstance().onBack -= OnEnergyBack;
        this.Button_XClick();
    }

    public void Button_NextClick(){
        Hide();
        if(onNext != null){
            onNext(level);
        }

    }

    public void Button_PlayClick(){
        Hide();
        if(onPlay != null){
            onPlay(level);
        }
    }

    public void Button_XClick(){
        Hide();
        if(onBack != null){
            onBack();
        }

    }
    protected override void OnBack()
    {
        Button_XClick();
    }

    /// <summary>
    /// Calls the parameterless Show, not the four-argument one.
    /// </summary>
    private void OnHideNoInternet(){
        PopupNoInternet.GetInstance().onHide -= OnHideNoInternet;
        Show();
    }

    /// <summary>
    /// Offline, it shows the no-internet popup and re-shows this one when that hides. If Facebook
    /// is not connected and no login is in progress, it subscribes to login results and to menu
    /// hiding, then starts a Facebook login. OnHideMenu re-shows this popup when the connect popup
    /// closes.
    /// </summary>
    public void Button_ConnectClick(){
        if(Application.internetReachability == NetworkReachability.NotReachable){
            Hide();
            PopupNoInternet.GetInstance().onHide += OnHideNoInternet;
            PopupNoInternet.GetInstance().Show();
        }
        else if(!UserManager.instance.fbLoggedIn){
            Hide();
            if(ServerData.debugLog){
                UnityEngine.Debug.Log ("Connect");
            }
            if(UserManager.instance.isFBLoggedIn){
                return;
            }
            else{
                if(MenuManager.instance != null){
                    MenuManager.instance.onHideMenu += OnHideMenu;
                }
                UserManager.instance.onFBLogin += OnFBLogin;
                UserManager.instance.onFBLoginFail += OnFBLoginFail;
                UserManager.instance.onSwitchFBUser += OnSwitchUser;
                UserManager.instance.FBLogin();
            }
        }
    }

    private void OnSwitchUser(){
        Debug.LogWarning("Switched User!");
        switchedUser = true;
    }

    /// <summary>
    /// When a push reward popup appears over this one, hide and wait for it to close; OnHideMenu
    /// then brings this popup back.
    /// </summary>
    private void OnShowMenu(Menu menu){
        if(menu == PopupPushReward.GetInstance()){
            Hide();
            if(MenuManager.instance != null){
                MenuManager.instance.onHideMenu += OnHideMenu;
            }
        }
    }

    /// <summary>
    /// Hiding the map HUD is ignored and the handler stays subscribed. Any other hide unsubscribes
    /// it first, so each subscription triggers at most one re-show.
    /// </summary>
    private void OnHideMenu(Menu menu){
        if(ServerData.debugLog){
            UnityEngine.Debug.Log("On Hide "+menu.gameObject.name);
        }
        if(menu == MapHUD.GetInstance()){
            return;
        }
        if(MenuManager.instance != null){
            MenuManager.instance.onHideMenu -= OnHideMenu;
        }

        if(menu == PopupFBConnect.GetInstance()){
            if(!switchedUser){
                Show(level, solved, state, fromMap);
            }
            else{
                SceneManager.LoadScene("TitleScreen");
            }
        }
        else if(menu == PopupNoInternet.GetInstance()
                || menu == PopupLives.GetInstance()
                || menu == PopupFBNotAvailable.GetInstance()
                || menu == PopupPushReward.GetInstance()
            ){
            Show(level, solved, state, fromMap);
        }
    }

    /// <summary>
    /// Success and failure only undo the subscriptions made in Button_ConnectClick; re-showing is
    /// left to OnHideMenu.
    /// </summary>
    private void OnFBLoginFail(){
        UserManager.instance.onFBLogin -= OnFBLogin;
        UserManager.instance.onFBLoginFail -= OnFBLoginFail;
        UserManager.instance.onSwitchFBUser -= OnSwitchUser;
    }
    private void OnFBLogin(){
        UserManager.instance.onFBLogin -= OnFBLogin;
        UserManager.instance.onFBLoginFail -= OnFBLoginFail;
        UserManager.instance.onSwitchFBUser -= OnSwitchUser;
    }

    /// <summary>
    /// Both branches hide this popup and re-show it through OnHideMenu when the opened popup
    /// closes.
    /// </summary>
    public void Button_InviteClick(){
        if(Application.internetReachability == NetworkReachability.NotReachable){
            Hide();
            if(MenuManager.instance != null){
                MenuManager.instance.onHideMenu += OnHideMenu;
            }
            PopupNoInternet.GetInstance().Show();
        }
        else{
            Hide();
            if(MenuManager.instance != null){
                MenuManager.instance.onHideMenu += OnHideMenu;
            }
            PopupLives.GetInstance().Show(PopupLives.State.Invite);
        }
    }
}
