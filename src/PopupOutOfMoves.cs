/*
 * Popup shown when a board runs out of moves. Show(state) picks the wording from the goals and
 * shows the extra-moves price. Play On either spends gems and calls onPlayOn, or detours to the
 * no-internet or gem store popup; that popup's onHide handler reopens this one and then removes
 * itself. Update mirrors the player's gem count while the popup is visible.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class PopupOutOfMoves : Menu
{
	static PopupOutOfMoves instance = null;
	public System.Action onBack = null;
	public System.Action onPlayOn = null;
	private bool ready = false;
	
	public static PopupOutOfMoves GetInstance(){
		if(instance == null){
			instance = MakeInstance();
		}
		instance.Setup ();
		return instance;
	}
	
	static PopupOutOfMoves MakeInstance(){
		GameObject app = GameObject.Find("Popup_OutOfMoves");
		if(app == null){
			Debug.LogError("menu not found!");
			return null;
		}
		return app.AddComponent<PopupOutOfMoves>();
	}

	private void Setup(){
		if (ready) {
			return;	
		}
		ready = true;
	}

	Text titleText;
	Text bodyText;
	Text gemsText;
	Text gemsIndicator;

	public void Show(BoardState state){
		gameObject.SetActive (true);
		isPopup = true;
		titleText = mapper.texts ["Text_Title"];
		bodyText = mapper.texts ["Text_Body"];
		gemsText = mapper.texts ["Number_Gems"];
		gemsIndicator = mapper.texts ["Number_GemsIndicator"];

		bool loadLastOne = false;
		int goalsLeft = state.goal.numberOfGoalsLeft;
		// "So Close!" is used only when exactly one goal is left and an unfinished, non-empty
		// element has 3 or fewer remaining. For example, 2 remaining gives "Only <remainingText
		// lowercased> left!", while 4 remaining keeps the default text.
		if (goalsLeft == 1) {
			for (int i = 0; i < state.goal.goalElements.Length; ++i) {
				GoalElement elem = state.goal.goalElements [i];
				if (elem.empty) {
					continue;
				}
				if (elem.completed) {
					continue;
				}
				if (elem.remaining <= 3) {
					titleText.text = "So Close!";
					bodyText.text = "Only " + elem.remainingText.ToLower() + " left!";
					loadLastOne = true;
				}
			}
		}
		if (!loadLastOne) {
			titleText.text = "Out of moves!";
			bodyText.text = "You didn't complete all the goals";
		}
		// Without ServerData the gem text keeps its old value, while price below falls back to 3.
		if(ServerData.instance != null){
			gemsText.text = ServerData.instance.GetGemsPriceExtraSteps().ToString();
		}
		base.Show ();
	}

	int price{
		get{
			if(ServerData.instance == null){
				return 3;
			}
			return ServerData.instance.GetGemsPriceExtraSteps();
		}
	}
	
	public void Button_PlayOnClick(){
		if(Application.internetReachability == NetworkReachability.NotReachable){
			Hide();
			PopupNoInternet.GetInstance().onHide += OnHideNoInternet;
			PopupNoInternet.GetInstance().Show();
			return;
		}
		if(UserManager.instance != null){
			// Only a price strictly above the balance goes to the store; for example, a price of 3
			// with 3 gems plays on and leaves 0.
			if(price > UserManager.instance.me.gems){
				Button_GemsClick();
			}else{
				Hide();
				UserManager.instance.me.gems -= price;				
				UserManager.instance.SaveUserDataAndScoresOnCloud();
				MetricsManager.GetInstance().NotifyPlayOn(Game.instance.levelPath, Game.instance.level, price, LevelPersistence.GetInstance().Attempts(Game.instance.level));
				if(onPlayOn != null){
					onPlayOn();
				}
			}
		}else{
			// Without a UserManager, no gems are charged and play continues.
			Hide();
			if (onPlayOn != null) {
				onPlayOn ();
			}
		}
	}
	
	void OnHideStore(){
		GemsPopup.GetInstance().onHide -= OnHideStore;
		// Calls the parameterless Show, which does not reassign the title, body or price set by
		// the last Show(state).
		Show ();
	}
	
	public void Button_XClick(){
		Hide ();
		if (onBack != null) {
			onBack();
		}
	}

	protected override void OnBack(){
		Button_XClick ();
	}

	void Update(){
		if(isHidden){
			return;
		}
		if(UserManager.instance != null){
			gemsIndicator.text = UserManager.instance.me.gems.ToString();
		}
	}

	void OnHideNoInternet(){
		PopupNoInternet.GetInstance().onHide -= OnHideNoInternet;
		Show();
	}
	
	public void Button_GemsClick(){
		// Hides before the reachability check, so both branches leave this popup hidden until the
		// next popup's onHide reopens it.
		Hide();
		if(Application.internetReachability == NetworkReachability.NotReachable){
			PopupNoInternet.GetInstance().onHide += OnHideNoInternet;
			PopupNoInternet.GetInstance().Show();
			return;
		}
		GemsPopup.GetInstance().onHide += OnHideStore;
		GemsPopup.GetInstance().Show("Out Of Moves");
	}
}
