/*
 * Shows the success banner at Canvas/Banner_Success, found and attached on the first GetInstance
 * call, and hides it one second later. isShowing stays true until 0.2 s after the hide.
 */
using System.Collections;
using UnityEngine;


public class BannerSuccess : Menu
{
    public static bool isShowing = false;
    public static BannerSuccess instance;

    public static BannerSuccess GetInstance()
    {
        if (instance != null)
        {
            return instance;
        }

        GameObject gObj = GameObject.Find( "Canvas/Banner_Success" );
        if ( gObj == null )
        {
            Debug.LogError( "menu not found!" );
            return null;
        }

        instance = gObj.AddComponent<BannerSuccess>();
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


    /// <summary>
    /// Schedules a hide after delay seconds, and because it takes a newer serial it overrides the
    /// one-second auto-hide still waiting.
    /// </summary>
    public void HideDelay(float delay)
    {
        StartCoroutine(DelayAndHide(delay));
    }
    int serialHide = 0;
    IEnumerator DelayAndHide(float delay)
    {
        // Example: Show takes serial 1, then a HideDelay(3) called within the first second takes
        // serial 2. Serial 1 wakes, finds 1 different from 2, and exits.
        int ser = ++serialHide;
        yield return new WaitForSeconds(delay);
        if ( ser != serialHide )
            yield break;
        Hide();
        yield return new WaitForSeconds(0.2f);
        isShowing = false;


    }
}
