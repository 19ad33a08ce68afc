/*
 * Shows the quit banner at Canvas/Banner_Quit, attached on the first GetInstance call, through
 * DoShow. It hides automatically after one second, and isShowing is cleared 0.2 s after the hide.
 */
using System.Collections;
using UnityEngine;


public class BannerQuit : Menu
{
    public static bool isShowing = false;
    public static BannerQuit instance;

    public static BannerQuit GetInstance()
    {
        if (instance != null)
        {
            return instance;
        }

        GameObject gObj = GameObject.Find( "Canvas/Banner_Quit" );
        if ( gObj == null )
        {
            Debug.LogError( "menu not found!" );
            return null;
        }

        instance = gObj.AddComponent<BannerQuit>();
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
    /// Restarts the hide countdown, and the serial check in DelayAndHide makes this call override
    /// any pending auto-hide.
    /// </summary>
    public void HideDelay(float delay)
    {
        StartCoroutine(DelayAndHide(delay));
    }
    int serialHide = 0;
    IEnumerator DelayAndHide(float delay)
    {
        // Example: the auto-hide takes serial 1 and a HideDelay(5) made within the first second
        // takes serial 2, so the banner stays up five seconds.
        int ser = ++serialHide;
        yield return new WaitForSeconds(delay);
        if ( ser != serialHide )
            yield break;
        Hide();
        yield return new WaitForSeconds(0.2f);
        isShowing = false;

    }
}
