/*
 * Shows the no-more-moves banner on demand and hides it again one second later. GetInstance finds
 * Canvas/Banner_NoMorePossibleMoves and attaches this component the first time. Show activates it
 * and starts DoShow, whose auto-hide sets isShowing back to false 0.2 s after hiding.
 */
using System.Collections;
using UnityEngine;


public class BannerNoMorePossibleMoves : Menu
{
    public static bool isShowing = false;
    public static BannerNoMorePossibleMoves instance;

    public static BannerNoMorePossibleMoves GetInstance()
    {
        if (instance != null)
        {
            return instance;
        }

        GameObject gObj = GameObject.Find( "Canvas/Banner_NoMorePossibleMoves" );
        if ( gObj == null )
        {
            Debug.LogError( "menu not found!" );
            return null;
        }

        instance = gObj.AddComponent<BannerNoMorePossibleMoves>();
        return instance;
    }

    public override void Show()
    {
        gameObject.SetActive( true );
        StartCoroutine(DoShow());
    }

    public override void Hide()
    {

        base.Hide();

    }

    public IEnumerator DoShow()
    {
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
    /// A later call bumps serialHide, so any earlier pending call exits after its wait without
    /// hiding.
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
