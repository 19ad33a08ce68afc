/*
 * Shows the level's goals banner. It fills up to three goal indicators from a BoardState a frame
 * after appearing, then hides itself after three seconds or on the first tap. Show, the LateShow
 * coroutine and DelayAndHide run in that order, and a serial counter lets only the latest hide
 * request take effect.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class BannerGoal : Menu
{
    public static bool isShowing = false;
    public static BannerGoal instance;
    Animator anim;


    public GoalIndicator[] goalIndicators;

    static readonly int numberOfGoalsHash = Animator.StringToHash( "NumberOfGoals" );

    /// <summary>
    /// Finds the scene object named Banner_Goals on first use and attaches this component to it. If
    /// the object is absent, it logs an error and returns null.
    /// </summary>
    public static BannerGoal GetInstance()
    {
        if (instance != null)
        {
            return instance;
        }

        GameObject gObj = GameObject.Find("Banner_Goals");
        if (gObj == null)
        {
            Debug.LogError("menu not found!");
            return null;
        }

        instance = gObj.AddComponent<BannerGoal>();
        return instance;
    }

    new public void Start()
    {
        anim = mapper.animators["Container"];

        goalIndicators = new GoalIndicator[3];
        for (int i = 0;i<3;i++)
        {
            // The number is formatted as two digits, so i = 0 looks up Container_Goal_Item_01.
            goalIndicators[i] = mapper.gameObjects["Container_Goal_Item_" + (i + 1).ToString("00")].AddComponent<GoalIndicator>();
        }
    }

    public void Show( BoardState state )
    {
		if (!gameObject.activeSelf) 
        {
			mapper.LoadDefaultState ();
			gameObject.SetActive (true);
        }

        isHiding = false;
        mapper.origin.SetActive(true);

        // Plays the entry sound only when coming from hidden, so calling Show again while the
        // banner is up stays silent.
        if (!isShowing)
        {
            AudioManager.instance.Play(SoundEvent.GoalsBannerIn);
        }
        isShowing = true;
        
        StartCoroutine(LateShow(state));

        base.Show();
    }

    IEnumerator LateShow(BoardState state)
    {
        // Yielding a plain value waits one frame before the animator is touched.
        yield return true;

        anim.SetInteger( numberOfGoalsHash, state.goal.goalCount );

        // The goal elements index the three-slot indicator array, so a goal must not have more
        // than three elements.
        for ( int index = 0; index < state.goal.goalElements.Length; index++ )
        {
            goalIndicators[index].Reset();
        }

        yield return true;

        for (int index = 0;index<state.goal.goalElements.Length;index++)
        {
            if (state.goal.goalElements[index].empty)
                continue;
            goalIndicators[index].LoadFromGoalElement( state.goal.goalElements[index] ); 
            goalIndicators[index].ShowNumber( state.goal.goalElements[index] );
        }

        StartCoroutine(DelayAndHide(3));
    }

    public override void Hide()
    {
        if (isShowing && !isShowing)
        {
            AudioManager.instance.Play(SoundEvent.GoalsBannerOut);
        }

        isShowing = false; 
        base.Hide();
    }

    public void HideDelay(float delay)
    {
        StartCoroutine(DelayAndHide(delay));
    }
    int serialHide = 0;
    /// <summary>
    /// Each call takes a new serial, and after the wait only the call whose serial is still the
    /// latest hides. Example: the 3 s auto-hide takes serial 1 and a tap at 1 s takes serial 2,
    /// which hides at once. Serial 1 then wakes, sees the mismatch and exits.
    /// </summary>
    IEnumerator DelayAndHide(float delay)
    {
        int ser = ++serialHide;
        yield return new WaitForSeconds(delay);
        isHiding = true;
        if (ser != serialHide)
            yield break;
        AudioManager.instance.Play(SoundEvent.GoalsBannerOut);
        Hide();
        yield return new WaitForSeconds(1);
        isHiding = false;
        isShowing = false;

    }

    void Update()
    {
        if (!isShowing)
            return;
        if (Input.GetMouseButtonDown(0))
        {
            StartCoroutine(DelayAndHide(0));
        }
    }
}
