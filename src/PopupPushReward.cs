/*
 * Reward popup that shows a coin amount in two texts. Update keeps it last among its siblings
 * every frame, and Continue, X and back all hide it and call onBack.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupPushReward : Menu
{
	static PopupPushReward instance = null;
	public System.Action onBack = null;
	
	Animator ainm;
	Text gemsText;
	
	public static PopupPushReward GetInstance(){
		if(instance == null){
			instance = MakeInstance();
		}
		return instance;
	}
	
	static PopupPushReward MakeInstance(){
		GameObject app = GameObject.Find("Popup_PushCoinBonus");
		if(app == null){
			Debug.LogError("menu not found!");
			return null;
		}
		return app.AddComponent<PopupPushReward>();
	}

	bool setup = false;
	string txt;

	public void Show(int coins){
		if (!setup) {
			// The description is saved once, so each Show replaces "10" in the original text; for
			// example, Show(25) then Show(40) both start from that text, not from the text holding
			// 25.
			txt = mapper.texts ["Text_Description"].text;
			setup = true;
		}
		gameObject.SetActive (true);
		isPopup = true;
		mapper.texts ["Number_Gems_Confirmed"].text = coins.ToString();
		mapper.texts ["Text_Description"].text = txt.Replace ("10", coins.ToString ());		
		base.Show ();
	}

	void Update(){
		transform.SetAsLastSibling ();
	}
	
	public void Button_ContinueClick(){
		Button_XClick ();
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
}
