/*
 * Sends game events to Amazon Mobile Analytics. Awake attaches the AWS Unity initializer to this
 * object, then creates the analytics manager with Cognito credentials in the US East 1 region and
 * subscribes to its error event. sendEvent merges three dictionaries into one custom event, and
 * sendPaymentEvent records a monetization event before sending the same base event. Focus changes
 * pause and resume the analytics session.
 */
using System.Collections.Generic;
using System.Linq;
using Amazon;
using Amazon.CognitoIdentity;
using Amazon.MobileAnalytics.MobileAnalyticsManager;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Class for analyzing events and metrics within the game
/// </summary>
public class Analytics_AWS : Singleton<Analytics_AWS>
{
	private MobileAnalyticsManager analyticsManager;

	void Awake ()
	{
		UnityInitializer.AttachToGameObject (gameObject);
		Debug.Log ("aws app id YOUR_AWS_MOBILE_ANALYTICS_APP_ID");

		this.analyticsManager = MobileAnalyticsManager.GetOrCreateInstance ("YOUR_AWS_MOBILE_ANALYTICS_APP_ID", new CognitoAWSCredentials ("YOUR_COGNITO_IDENTITY_POOL_ID", RegionEndpoint.USEast1), RegionEndpoint.USEast1);
		this.analyticsManager.MobileAnalyticsErrorEvent += AnalyticsManager_MobileAnalyticsErrorEvent;
	}

	private void AnalyticsManager_MobileAnalyticsErrorEvent (object sender, MobileAnalyticsErrorEventArgs e)
	{
		// Logs one multi-line error; each undelivered event is serialized to JSON on its own line,
		// and a missing exception or event list shows as empty text.
		Debug.LogError ("Amazon analytics error: " + e.ErrorMessage + "\n" +
			"Class: " + e.ClassName + "\n" +
			"Exception: " + (e.Exception != null ? e.Exception.ToString () : string.Empty) + '\n' +
			"Undelivered Events: " + (e.UndeliveredEvents != null ? e.UndeliveredEvents.Aggregate (string.Empty, (s, ue) => s + '\n' + ue.MarshallToJson ()) : string.Empty));
	}

	/// <summary>
	/// Sends the event to Amazon Mobile Analytics
	/// </summary>
	/// <param name="eventName">Event name.</param>
	/// <param name="data">Event data, numbers are sent as metrics and everything else as attributes</param>
	public void sendEvent(string eventName, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> commonData)
	{
		// All three dictionaries must be non-null, since each one's Keys is enumerated. Common
		// data always becomes string attributes. Values in data and metrics for which IsNumber
		// holds become double metrics, and the rest become attributes: data {"level": 3, "mode":
		// "pvp"} gives metric level = 3.0 and attribute mode = "pvp".
		CustomEvent customEvent = new CustomEvent (eventName);

		foreach (string attribute in commonData.Keys) {
			customEvent.AddAttribute (attribute, commonData [attribute].ToString ());
		}

		// local data
		foreach (string key in data.Keys) {
			if (data [key].IsNumber ()) {
				customEvent.AddMetric (key, System.Convert.ToDouble (data [key]));
			} else {
				customEvent.AddAttribute (key, data [key].ToString ());
			}
		}

		// Add metrics
		foreach (string key in metrics.Keys) {
			if (metrics [key].IsNumber ()) {
				customEvent.AddMetric (key, System.Convert.ToDouble (metrics [key]));
			} else {
				customEvent.AddAttribute (key, metrics [key].ToString ());
			}
		}

		// Record the event.
		analyticsManager.RecordEvent (customEvent);

		// for testing
		Debug.Log ("<color=#800080FF>Sending Amazon Analytics event: " + eventName + "</color>" + '\n' + JsonConvert.SerializeObject (customEvent, Formatting.Indented));
	}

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
		Dictionary<string,object> commonData)
	{

		Debug.Log ("send aws payment... ");

		MonetizationEvent monetizationEvent = new MonetizationEvent ();
		monetizationEvent.Quantity = quantity;
		monetizationEvent.ItemPrice = price;
		monetizationEvent.ProductId = productId;
		// The formatted price is a dollar sign followed by the USD amount, so 4.99 becomes
		// "$4.99", while ItemPrice keeps the price in the given currency.
		monetizationEvent.ItemPriceFormatted = "$" + priceUSD;
		monetizationEvent.Store = "Google";
		monetizationEvent.TransactionId = transactionId;
		monetizationEvent.Currency = currency;

		// Record payment event if there is actually a payment
		if (priceUSD > 0) {
			analyticsManager.RecordEvent (monetizationEvent);
		}

		// for testing
		Debug.Log ("<color=#800080FF>Sending Amazon Analytics monitization event: " + eventName + "</color>" + '\n' + JsonConvert.SerializeObject (monetizationEvent, Formatting.Indented));

		// Record base event
		sendEvent (eventName, data, commonMetrics, commonData);
	}

	void OnApplicationFocus (bool focus)
	{
		// Guarded because the manager exists only after Awake has run.
		if (analyticsManager != null) {
			if (focus)
				analyticsManager.ResumeSession ();
			else
				analyticsManager.PauseSession ();
		}
	}
}
