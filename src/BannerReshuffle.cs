/*
 * Shows the reshuffle banner found at Canvas/Banner_Reshuffle for one second. isShowing and the
 * hide timer start in the same call as activation, while the base Show only runs a frame later.
 */
using System.Collections;
using UnityEngine;


public class BannerReshuffle : Menu
{
    public static bool isShowing = false;
    public static BannerReshuffle instance;

    public static BannerReshuffle GetInstance()
    {
        if (instance != null)
        {
            return instance;
        }

        GameObject gObj = GameObject.Find( "Canvas/Banner_Reshuffle" );
        if ( gObj == null )
        {
            Debug.LogError( "menu not found!" );
            return null;
        }

        instance = gObj.AddComponent<BannerReshuffle>();
        return instance;
    }

    public override void Show()
    {
        gameObject.SetActive( true );
        StartCoroutine(DoShow());
        isShowing = true;
        StartCoroutine(DelayAndHide(1));
    }

    public override void Hide()
    {

        base.Hide();
    }

    IEnumerator DoShow()
    {
        // Waits one frame after activation before the base Show runs.
        yield return true;
        base.Show();
    }

    public void HideDelay(float delay)
    {
        StartCoroutine(DelayAndHide(delay));
    }

    int serialHide = 0;
    /// <summary>
    /// Only the most recent DelayAndHide call hides, and earlier ones see a changed serial and
    /// stop. isShowing clears 0.2 s after the hide.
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
