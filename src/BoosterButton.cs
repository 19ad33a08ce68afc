using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Events;

/// <summary>
/// Booster button.
/// </summary>
public class BoosterButton : MonoBehaviour {
	
	/// <summary>
	/// The type of the booster.
	/// </summary>
	public Booster.BoosterType boosterType;
	
	/// <summary>
	/// The object mapper.
	/// </summary>
	private ObjectMapper mapper;
	
	/// <summary>
	/// The button.
	/// </summary>
	private Button button;
	
	/// <summary>
	/// The animator.
	/// </summary>
	private Animator anim;
	
	/// <summary>
	/// The on open store.
	/// </summary>
	public Action<Booster.BoosterType> onOpenStore;
	
	/// <summary>
	/// The on use booster.
	/// </summary>
	public Action<BoosterButton> onUseBooster;
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	private void Start () {
		
		// Text fields are looked up by child name through the mapper, so UpdateCounter must not
		// run before this point; it returns early while mapper is null.
		mapper = new ObjectMapper();
		mapper.MapAll(gameObject);
		
		button = gameObject.GetComponent<Button>();
		anim = gameObject.GetComponent<Animator>();
		
		button.onClick.AddListener(OnClick);
		
		UpdateCounter();
	}
	
	/// <summary>
	/// Gets the count.
	/// </summary>
	/// <value>The count.</value>
	int count {
		get {
			// Without a user manager the button shows a count of three, so it can be laid out in a
			// scene on its own.
			if (UserManager.instance == null) return 3;
			return UserManager.instance.me.GetBoosterCount(boosterType);
		}
	}
	
	/// <summary>
	/// Updates the counter.
	/// </summary>
	public void UpdateCounter() {
		
		if (mapper == null) return;
		if (!mapper.texts.ContainsKey("Text")) Debug.Log ("No Text?");
		// A count of zero or less shows "+" instead of a number, meaning a click opens the store
		// rather than using a booster.
		if (count > 0) {
			mapper.texts["Text"].text = count.ToString();
		}
		else {
			mapper.texts["Text"].text = "+";
		}
		
	}
	
	/// <summary>
	/// Raises the click event.
	/// </summary>
	public void OnClick() {
		
		// Both using and buying are blocked offline; the no-internet popup is shown instead.
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			PopupNoInternet.GetInstance().Show();
			return;
		}
		
		if (count > 0) {
			if (onUseBooster != null) onUseBooster(this);
			// The ripple stays on until CancelUseBooster or OnActivateBooster clears it.
			anim.SetBool("Ripple", true);
		}
		else {
			if (onOpenStore != null) onOpenStore(boosterType);
		}
		
	}
	
	/// <summary>
	/// Cancels the use booster.
	/// </summary>
	public void CancelUseBooster() {
		anim.SetBool("Ripple", false);
	}
	
	/// <summary>
	/// Ons the activate booster.
	/// </summary>
	public void OnActivateBooster() {
		
		// Called after the booster is spent, so the counter is refreshed here rather than on
		// click.
		anim.SetBool("Ripple", false);
		UpdateCounter();
		
	}
	
}
