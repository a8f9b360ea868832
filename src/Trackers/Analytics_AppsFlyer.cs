using System.Collections.Generic;
using UnityEngine;

public class Analytics_AppsFlyer : Singleton<Analytics_AppsFlyer> {

	// Use this for initialization
	void Start () {
		GameObject.DontDestroyOnLoad (this.gameObject);
	}

	/// <summary>
	/// Sends only price, product name, product id and currency, and only when priceUSD &gt; 0.
	/// </summary>
	public void sendPaymentEvent (
		string productName,
		string productId,
		int quantity,
		double price,
		string currency,
		string transactionId,
		string category,
		string eventName,
		float priceUSD,
		Dictionary<string, object> data,
		Dictionary<string, object> commonMetrics,
		Dictionary<string, object> commonData) 
	{
		Dictionary<string,string> eventValues = new Dictionary<string,string> ();
		// String concatenation formats the double with the current culture.
		eventValues.Add ("af_revenue", "" + price); //price of product
		eventValues.Add ("af_content_type", productName); // product type ex: name
		eventValues.Add ("af_content_id", productId); // product id ex sku number
		eventValues.Add ("af_currency", currency); // currency used

		// Record payment event if there is actually a payment
		if (priceUSD > 0) {
			AppsFlyer.trackRichEvent ("af_purchase", eventValues);
		}
	}
}
