/*
 * A popup for the "Popup_LevelsComingSoon" scene object, created on first request. Every button,
 * and the Android back button, simply hides it.
 */
using UnityEngine;

public class MoreLevelsSoonPopup : Menu {
    private static MoreLevelsSoonPopup instance;


    /// <summary>
    /// MakeInstance returns null when the object isn't found, so the next call tries again.
    /// </summary>
    public static MoreLevelsSoonPopup GetInstance() {
        if (instance == null) {
            instance = MakeInstance();
        }
        return instance;
    }

    private static MoreLevelsSoonPopup MakeInstance() {
        GameObject menuGO = GameObject.Find("Popup_LevelsComingSoon");
        if (menuGO == null) {
            Debug.LogError("menu not found!");
            return null;
        }
        return menuGO.AddComponent<MoreLevelsSoonPopup>();
    }

    public override void Show() {
        base.Show();
    }

    public void Button_YesClick() {
        Hide();
    }
    public void Button_NoClick() {
        Hide();
    }

    public void Button_XClick() {
        Hide();
    }

    protected override void OnBack() {
        Button_XClick();
    }
}
