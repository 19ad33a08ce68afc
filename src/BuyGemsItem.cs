/*
 * A Unity store entry that shows a product's gem count and price in two named text fields and
 * passes its product to the onClick subscriber when the buy click runs.
 */
using UnityEngine;
using System;

public class BuyGemsItem : MonoBehaviour {
	public Action <DorberiaProduct> onClick;
	private ObjectMapper mapper;
	public string identifier;
	public DorberiaProduct product;

	

	/// <summary>
	/// Setup writes into mapper.texts, so this mapping must run before any Setup call.
	/// </summary>
	void Awake() {
		mapper = new ObjectMapper();
		mapper.MapAll(this.gameObject);
		mapper.MapButtonsToScript(this);
	}
	
	public void Setup(DorberiaProduct product) {
		this.product = product;
		// The gem count is cast to int for display, dropping any fractional part.
		Setup((int) product.getGems(), product.getPrice(), product.getProductIdentifier());	
	}
	
	private void Setup(int amount, string price, string identfier) {
		this.identifier = identfier;
		mapper.texts["Number_Quantity"].text = amount.ToString();
		mapper.texts["Number_Price"].text = price;
	}
	
	public void Button_BuyClick() {
		// With no subscriber attached, a click does nothing.
		if (this.onClick != null)
		{
			this.onClick(this.product);
		}
	}
	
	public void Hide() {
		this.gameObject.SetActive(false);
	}
	
	public void Show() {
		this.gameObject.SetActive(true);
	}
}
