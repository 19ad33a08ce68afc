/*
 * Shows a reward text banner and hides it one second later. The level passed to Show sets the
 * Container animator's TextNumber integer, which selects the variant. Requests made while the
 * banner is showing are dropped, and isShowing clears 0.2 s after the hide.
 */
using System.Collections;
using UnityEngine;


public class BannerReward : Menu
{
    public static bool isShowing = false;
    public static BannerReward instance;
    private int textNumberHash = Animator.StringToHash( "TextNumber" );
    public static BannerReward GetInstance()
    {
        if (instance != null)
        {
            return instance;
        }

        GameObject gObj = GameObject.Find( "Canvas/Banner_RewardTexts" );
        if ( gObj == null )
        {
            Debug.LogError( "menu not found!" );
            return null;
        }

        instance = gObj.AddComponent<BannerReward>();
        return instance;
    }

    public void Show(int level)
    {
        gameObject.SetActive( true );
        StartCoroutine(DoShow(level));
    }
    public override void Hide()
    {


        base.Hide();

    }
    public IEnumerator DoShow(int level)
    {
        // The object has already been activated by Show at this point. Only the animator value and
        // the base show are skipped.
        if ( isShowing )
            yield break;
        
        mapper.animators["Container"].SetInteger(textNumberHash, level);

        BaseShow();
        isShowing = true;
        yield return StartCoroutine(DelayAndHide(1));


    }


    public void HideDelay(float delay)
    {
        StartCoroutine(DelayAndHide(delay));
    }
    int serialHide = 0;

    /// <summary>
    /// A newer call changes serialHide, so earlier waits end without hiding.
    /// </summary>
    IEnumerator DelayAndHide(float delay)
    {
        int ser = ++serialHide;
        yield return new WaitForSeconds(delay);
        if ( ser != serialHide )
            yield break;
        Hide();
        yield return new WaitForSeconds(0.2f);
        isShowing = false;

    }
}
