using Prime31;
using System;
using UnityEngine;

/// <summary>
/// Android store for Purchaser: buys a product through Google Play billing and reports the outcome
/// through onPurchaseSuceeded (with the store's purchase) or onPurchaseFailed. Gem packs are
/// consumed before they are reported, so they can be bought again; other products stay owned.
/// One purchase runs at a time.
/// </summary>
public class InAppPurchasesManagerAndroid : SingletonMonoBehaviour<InAppPurchasesManagerAndroid>
{

	public Action<DorberiaProduct, GooglePurchase> onPurchaseSuceeded;

	public Action onPurchaseFailed;

	private bool billingSupported;

	// The product being bought; null when no purchase is running.
	private DorberiaProduct product;

	protected override void Awake()
	{
		base.Awake();
		if (instance != this)
		{
			return;
		}
		GoogleIABManager.billingSupportedEvent += BillingSupported;
		GoogleIABManager.billingNotSupportedEvent += BillingNotSupported;
		GoogleIABManager.purchaseSucceededEvent += PurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent += PurchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent += ConsumeSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent += ConsumeFailed;
		GoogleIAB.init(ServerData.iabKey);
	}

	private void OnDestroy()
	{
		if (instance != this)
		{
			return;
		}
		GoogleIABManager.billingSupportedEvent -= BillingSupported;
		GoogleIABManager.billingNotSupportedEvent -= BillingNotSupported;
		GoogleIABManager.purchaseSucceededEvent -= PurchaseSucceeded;
		GoogleIABManager.purchaseFailedEvent -= PurchaseFailed;
		GoogleIABManager.consumePurchaseSucceededEvent -= ConsumeSucceeded;
		GoogleIABManager.consumePurchaseFailedEvent -= ConsumeFailed;
		instance = null;
	}

	public void PurchaseProduct(DorberiaProduct product)
	{
		if (this.product != null)
		{
			Debug.LogWarning("Purchase already running for " + this.product.getProductIdentifier());
			return;
		}
		if (!billingSupported)
		{
			Debug.Log("Billing not supported on this device");
			Failed();
			return;
		}
		this.product = product;
		GoogleIAB.purchaseProduct(product.getProductIdentifier());
	}

	private void BillingSupported()
	{
		billingSupported = true;
	}

	private void BillingNotSupported(string error)
	{
		Debug.Log("Billing not supported: " + error);
		billingSupported = false;
	}

	private void PurchaseSucceeded(GooglePurchase purchase)
	{
		// A purchase for another product than the one asked for is not credited.
		if (product == null || purchase.productId != product.getProductIdentifier())
		{
			Debug.LogWarning("Unexpected purchase " + purchase.productId);
			return;
		}
		if (product.getGems() > 0L)
		{
			GoogleIAB.consumeProduct(purchase.productId);
			return;
		}
		Succeeded(purchase);
	}

	private void ConsumeSucceeded(GooglePurchase purchase)
	{
		if (product != null && purchase.productId == product.getProductIdentifier())
		{
			Succeeded(purchase);
		}
	}

	private void ConsumeFailed(string error)
	{
		Debug.Log("Consume failed: " + error);
		Failed();
	}

	private void PurchaseFailed(string error, int response)
	{
		Debug.Log("Purchase failed (" + response + "): " + error);
		if (product != null)
		{
			Failed();
		}
	}

	private void Succeeded(GooglePurchase purchase)
	{
		DorberiaProduct bought = product;
		product = null;
		if (onPurchaseSuceeded != null)
		{
			onPurchaseSuceeded(bought, purchase);
		}
	}

	private void Failed()
	{
		product = null;
		if (onPurchaseFailed != null)
		{
			onPurchaseFailed();
		}
	}
}
