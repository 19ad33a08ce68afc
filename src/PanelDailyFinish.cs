/*
 * Plays the daily-word reward sequence. It shows the panel, waits for a Continue tap, and counts
 * the displayed coins up toward the reward. It then credits the gems, saves, marks the reward as
 * received, waits for a second tap and hides. Button_ContinueClick, wired by ObjectMapper through
 * the name "Button_Continue", sets next to move the coroutine along. The static isShowing stops
 * sequences from overlapping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PanelDailyFinish : Menu {
	public static PanelDailyFinish instance;
    public static bool isShowing = false;

    Animator anim;

	/// <summary>
	/// Uses the scene object if one exists; otherwise it instantiates the prefab from Resources.
	/// </summary>
	public static PanelDailyFinish GetInstance() {
		if (instance != null)
			return instance;

		GameObject lvlUpGO = GameObject.Find("Panel_DailyFinish");
        if (lvlUpGO == null)
        {
            lvlUpGO = (GameObject)Instantiate(Resources.Load("Prefabs/GUI/Panel_DailyFinish"));
        }
		if(lvlUpGO == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		instance = lvlUpGO.AddComponent<PanelDailyFinish>();
		
		return instance;
	}


	/// <summary>
	/// The object is activated first because a coroutine can't start on an inactive object.
	/// </summary>
	public override void Show () {
		gameObject.SetActive(true);
        StartCoroutine(DoShow());
    }

    public override void Hide()
    {
        base.Hide();
    }

    bool next;

    public IEnumerator DoShow()
    {
        if (isShowing)
            yield break;
        isShowing = true;
        anim = mapper.animators["Container"];
        AudioManager.instance.Play(SoundEvent.DailyWordComplete, 1f);
        yield return true;
        anim.SetTrigger("Reset");
        yield return true;
        float bagAmount = 0f;
        // Without a signed-in user, 20 is shown as the starting balance.
        float currentGems = 20f;
        if (UserManager.instance != null && UserManager.instance.me != null)
        {
            currentGems = UserManager.instance.me.gems;
        }
        float amount = ServerData.GetDailyRewardAmount();
        float targetGems = currentGems + amount;
        
        isPopup = true;
        BaseShow();
        yield return new WaitForSeconds(0.2f);
        anim.SetTrigger("Start");
        mapper.texts["Text_Gems"].text = Mathf.RoundToInt(bagAmount) + " Coins";
        mapper.texts["Number_GemsIndicator"].text = Mathf.RoundToInt(currentGems).ToString();
        next = false;
        // Each wait on next checks once per frame until Continue is tapped.
        while (!next)
        {
            yield return true;
        }
        
        AudioManager.instance.Play(SoundEvent.DailyWordShakePot, 1f);
        yield return new WaitForSeconds(1.3f);
        int lastGems = -1;
        // Each frame closes a deltaTime*3 share of the remaining gap. At 60 fps that is 5%, so
        // counting from 20 toward 120 first shows 25. The loop ends when the rounded values match,
        // and a coin sound plays each time the rounded bag value changes.
        while (Mathf.RoundToInt(currentGems) < Mathf.RoundToInt(targetGems))
        {
            currentGems = Mathf.Lerp(currentGems, targetGems, Time.deltaTime * 3);
            bagAmount = Mathf.Lerp(bagAmount, amount, Time.deltaTime * 3);
            mapper.texts["Number_GemsIndicator"].text = Mathf.RoundToInt(currentGems).ToString();
            mapper.texts["Text_Gems"].text = Mathf.RoundToInt(bagAmount) + " Coins";
            if (lastGems != Mathf.RoundToInt(bagAmount))
            {
                AudioManager.instance.Play(SoundEvent.DailyRewardCoinsReceived, 1f);
                lastGems = Mathf.RoundToInt(bagAmount);
            }
            yield return true;
        }
        // Taps made during the count are discarded, so a fresh tap is needed to close the panel.
        next = false;
        if (UserManager.instance != null && UserManager.instance.me != null)
        {
            UserManager.instance.me.gems += Mathf.RoundToInt(amount);
            if (MetricsManager.GetInstance() != null)
            {
                MetricsManager.GetInstance().NotifyGetGems(Mathf.RoundToInt(amount), "DailyWord", "Daily");
            }
            UserManager.instance.SaveUserDataAndScoresOnCloud();
        }
        DailyWordManager.GetInstance().SetRewardReceived();
        while (!next)
        {
            yield return true;
        }
        Hide();
        yield return new WaitForSeconds(0.3f);
        // Cleared only after the hide delay, so a new Show during the close is ignored.
        isShowing = false;
    }

	public void Button_ContinueClick () {
        next = true;
	}

}
