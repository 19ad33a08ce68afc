/*
 * Keeps one persistent purchase front end over the Android purchase manager: PurchaseProduct
 * starts a purchase, and the manager's success or failure callback ends it by clearing
 * inActivePurchase, which blocks overlapping purchases. On success it records the product id and a
 * purchase count in Prefs, credits gems to the current user, raises onPurchaseSuceeded and reports
 * gem purchases to metrics. Failure raises onPurchaseFailed with the stored product.
 */
using Prime31;
using System;
using System.Collections.Generic;
using UnityEngine;

public class Purchaser : MonoBehaviour
{
	private static Purchaser instance;

	public Action<DorberiaProduct> onPurchaseSuceeded;

	public Action<DorberiaProduct> onPurchaseFailed;

	private InAppPurchasesManagerAndroid purchaseManager;

	private bool inActivePurchase;

	private bool showThanksMessage;

	private DorberiaProduct product;

	private string purchaseSource;

	public float lastRestoredTransactions = -10000f;

	public static Purchaser GetInstance()
	{
		// AddComponent runs Awake at once on the new active object, which sets instance, so the
		// return is not null after the first call.
		if (instance == null)
		{
			GameObject gameObject = new GameObject("Purchaser");
			gameObject.AddComponent<Purchaser>();
		}
		return instance;
	}

	private void Awake()
	{
		// A second instance logs an error and is left unregistered; it is not destroyed.
		if (instance != null)
		{
			Debug.LogError("Singleton violation");
			return;
		}
		instance = this;
		purchaseManager = InAppPurchasesManagerAndroid.GetInstance();
		purchaseManager.onPurchaseSuceeded += new Action<DorberiaProduct, GooglePurchase>(OnPurchaseSuceeded);
		purchaseManager.onPurchaseFailed += new Action(OnPurchaseFailed);
		UnityEngine.Object.DontDestroyOnLoad(this);
	}

	public void PurchaseProduct(DorberiaProduct product, bool showThanksMessage, string purchaseSource)
	{
		// product and showThanksMessage are overwritten before the checks, even when no purchase
		// starts because the device is offline or one is already running.
		this.product = product;
		this.showThanksMessage = showThanksMessage;
		if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
		{
			UVUtil.ShowAlert("No Internet", "Please connect to the internet and try again", "OK");
		}
		else if (!inActivePurchase)
		{
			Debug.Log("Purchase attempt " + product.getProductIdentifier());
			inActivePurchase = true;
			this.purchaseSource = purchaseSource;
			purchaseManager.PurchaseProduct(product);
		}
	}

	private void OnPurchaseSuceeded(DorberiaProduct product, GooglePurchase purchase)
	{
		SetPurchased(product.getProductIdentifier());
		Debug.Log(string.Concat(new object[]
		{
			"Purchase suceeded ",
			product.getProductIdentifier(),
			" gems ",
			product.getGems()
		}));
		this.PurchaseOver();
		AudioManager.instance.Play(SoundEvent.Purchase, 1f);
		// The count after the increment is also what metrics receives; the first success moves it
		// from 0 to 1, which HasPurchasedSomething then reports.
		SetNumberOfPurchases(GetNumberOfPurchases() + 1);
		UserManager.instance.me.gems += (int)product.getGems();
		UserManager.instance.me.UpdateCloudUserAndScores();
		if (onPurchaseSuceeded != null)
		{
			onPurchaseSuceeded(product);
		}
		if (showThanksMessage && ServerData.debugLog)
		{
			Debug.Log("thanks for purchase android");
		}
		// Only products with gems above zero are reported, with the source and the store's token,
		// signature and JSON attached.
		if (product.getGems() > 0L)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add("itemType", "Gem Pack");
			dictionary.Add("purchaseSource", this.purchaseSource);
			dictionary.Add("currencyCode", "USD");
			dictionary.Add("receipt", purchase.purchaseToken);
			dictionary.Add("signature", purchase.signature);
			dictionary.Add("originalJson", purchase.originalJson);
			MetricsManager.GetInstance().NotifyPurchaseGems(product.getProductIdentifier(), (int)product.getGems(), product.getFloatPrice(), GetNumberOfPurchases(), dictionary);
		}
		// Persists the purchase flag and count written above.
		Prefs.Save();
	}

	private void PurchaseOver()
	{
		inActivePurchase = false;
	}

	private void OnPurchaseFailed()
	{
		this.PurchaseOver();
		if (onPurchaseFailed != null)
		{
			onPurchaseFailed(product);
		}
	}

	public static bool HasPurchasedSomething()
	{
		return GetNumberOfPurchases() > 0;
	}

	public static int GetNumberOfPurchases()
	{
		return Prefs.GetInt("NumberOfPurchases", 0);
	}

	private static void SetNumberOfPurchases(int num)
	{
		Prefs.SetInt("NumberOfPurchases", num);
	}

	public void RestoreTransactions()
	{
		// The time is stamped even when a running purchase makes the call return early.
		lastRestoredTransactions = Time.time;
		Debug.Log("Purchaser Restoring Transactions");
		if (inActivePurchase)
		{
			return;
		}
		showThanksMessage = false;
	}

	private void FinishedRestoringTransactions()
	{
		lastRestoredTransactions = Time.time;
		UVUtil.ShowAlert("Store", "All purchases restored", "Ok");
		inActivePurchase = false;
	}

	private void RestoreTransactionFailed(string error)
	{
		Debug.Log("Error " + error);
		inActivePurchase = false;
		// Puts lastRestoredTransactions back to its initial value.
		lastRestoredTransactions = -10000f;
	}

	private void SetPurchased(string id)
	{
		Prefs.SetInt("Purchased" + id, 1);
	}

	public bool HasPurchased(string id)
	{
		// Only the key's presence is checked, so any stored value counts as purchased.
		return Prefs.HasKey("Purchased" + id);
	}
}
