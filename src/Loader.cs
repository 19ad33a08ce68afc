/*
 * Boot scene: picks a frame rate from the device year, sets the tester name and loads the GUI,
 * then calls GetInstance on each popup and panel so they exist up front. It then starts a server
 * session and the suggestions manager, waits until server settings arrive and loads TitleScreen.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;


public class Loader : MonoBehaviour
{
    string testerName
    {
        get { return ServerData.GetTesterName(); }
        set { ServerData.SetTesterName(value); }
    }

   

    IEnumerator Start()
    {
        // Devices dated 2012 or earlier run at 30 fps, newer ones at 60.
        if(UVUtil.DeviceYear() <= 2012)
        {
            Application.targetFrameRate = 30;
        }
        else
        {
            Application.targetFrameRate = 60;
        }

        testerName = "TestUser";
        GUILoader.Load();

        // Waits one frame after GUILoader.Load before creating the popup instances.
        yield return true;

        Loading.GetInstance();
        WinLosePopup.GetInstance().Setup();

        BannerGoal.GetInstance();

        EnergyPopup.GetInstance();
        BannerQuit.GetInstance();
        PopupOutOfMoves.GetInstance();
        GemsPopup.GetInstance();
        PopupNoInternet.GetInstance();
        PopupFBConnect.GetInstance();
        MessagesPopup.GetInstance();
        BuyBoosterPopup.GetInstance();
        RateUsPopup.GetInstance();
        PopupLoadingAppStore.GetInstance();
        PopupPurchaseConfirm.GetInstance();
        BannerNoMorePossibleMoves.GetInstance();
        DoYouLikePopup.GetInstance();
        DoYouLikeNoPopup.GetInstance();
        PanelMapLoading.GetInstance();
        PanelDev.GetInstance();
        PopupPushReward.GetInstance();
        WordOfTheDayBanner.GetInstance();
        DailyChallengePopup.GetInstance();
        PopupLives.GetInstance();
        PopupPushReward.GetInstance();
        MoreLevelsSoonPopup.GetInstance();

        ServerData.NewSession();

        yield return new WaitForSeconds(0.1f);

        SuggestionsManager.instance.Setup();

        // Polls every frame; the title screen loads only once settings are non-null, and never if
        // they don't arrive.
        while (ServerData.settings == null)
        {
            yield return true;
        }
  
		SceneManager.LoadScene("TitleScreen");
    }



    public void OnName()
    {

    }
}
