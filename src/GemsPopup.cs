using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// The gems store: one item per gem pack on sale, built from a template item; buying goes
/// through the Purchaser, and the store's answer shows in the purchase confirm popup.
/// </summary>
public class GemsPopup : Menu {
	private static GemsPopup instance;

	private GameObject itemTemplate;
	private List<GameObject> items;
	private Text gemsText;
	private string source;
	private bool purchasing;
	private bool setup;

	public static GemsPopup GetInstance() {
		if (instance == null) {
			instance = MakeInstance();
		}
		return instance;
	}

	private static GemsPopup MakeInstance() {
		GameObject menuObject = GUILoader.FindView("Popup_Gems");
		if (menuObject == null) {
			Debug.LogError("menu not found!");
			return null;
		}
		return menuObject.AddComponent<GemsPopup>();
	}

	void Setup() {
		if (setup) {
			return;
		}
		setup = true;
		isPopup = true;
		itemTemplate = mapper.gameObjects["Item_GemPack"];
		gemsText = mapper.texts["Number_GemsIndicator"];
		items = new List<GameObject>();
		Purchaser.GetInstance().onPurchaseSuceeded += OnPurchaseSucceeded;
		Purchaser.GetInstance().onPurchaseFailed += OnPurchaseFailed;
	}

	/// <summary>
	/// source names the screen that opened the store, for the purchase metrics.
	/// </summary>
	public void Show(string source) {
		gameObject.SetActive(true);
		Setup();
		this.source = source;
		FillPacks();
		UpdateGems();
		base.Show();
	}

	/// <summary>
	/// The template is switched on only while cloning, so the clones start active and the
	/// template stays hidden.
	/// </summary>
	void FillPacks() {
		foreach (GameObject item in items) {
			if (item != null) {
				DestroyImmediate(item);
			}
		}
		items.Clear();
		DorberiaProduct[] packs = ServerData.instance != null ? ServerData.instance.GetGemPacksForSale() : null;
		if (packs != null) {
			itemTemplate.SetActive(true);
			foreach (DorberiaProduct pack in packs) {
				GameObject go = Instantiate(itemTemplate);
				go.transform.SetParent(itemTemplate.transform.parent, false);
				BuyGemsItem item = go.AddComponent<BuyGemsItem>();
				item.Setup(pack);
				item.onClick += Buy;
				items.Add(go);
			}
		}
		itemTemplate.SetActive(false);
	}

	void UpdateGems() {
		if (gemsText != null && UserManager.instance != null && UserManager.instance.me != null) {
			gemsText.text = UserManager.instance.me.gems.ToString();
		}
	}

	void Update() {
		if (isHidden) {
			return;
		}
		UpdateGems();
	}

	void Buy(DorberiaProduct product) {
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			PopupNoInternet.GetInstance().Show();
			return;
		}
		purchasing = true;
		PopupLoadingAppStore.GetInstance().Show();
		Purchaser.GetInstance().PurchaseProduct(product, true, source);
	}

	/// <summary>
	/// The store stays open under the confirmation, which shows the new gem total.
	/// </summary>
	void OnPurchaseSucceeded(DorberiaProduct product) {
		EndPurchase(true, product);
	}

	void OnPurchaseFailed(DorberiaProduct product) {
		EndPurchase(false, product);
	}

	void EndPurchase(bool success, DorberiaProduct product) {
		if (!purchasing) {
			return;
		}
		purchasing = false;
		PopupLoadingAppStore.GetInstance().Hide();
		UpdateGems();
		PopupPurchaseConfirm.GetInstance().Show(success, product);
	}

	public void Button_XClick() {
		Hide();
	}

	protected override void OnBack() {
		Button_XClick();
	}
}
