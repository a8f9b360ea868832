using UnityEngine;
using System.Collections.Generic;
using KHD;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Class for analyzing events and metrics within the game
/// </summary>
public class Analytics_Flurry : Singleton<Analytics_Flurry>
{
	/// <summary>
	/// Our flurry key
	/// </summary>
	private const string androidKey = "YOUR_FLURRY_ANDROID_KEY";
	private const string iosKey = "YOUR_FLURRY_IOS_KEY";

	#region Init

	/// <summary>
	/// Debug logging is switched on unconditionally, and data is also copied to Unity Analytics.
	/// </summary>
	public void Start () {

		// Start the session
		FlurryAnalytics.Instance.StartSession (iosKey, androidKey , true);

		// Set this to true to enable view log within flurry when developing
		FlurryAnalytics.Instance.SetDebugLogEnabled (true);

		// Unity analytics
		FlurryAnalytics.Instance.replicateDataToUnityAnalytics = true;

		// in order to track app version retention, send client version as a custom data, since not built in to SDK
		FlurryAnalytics.Instance.SetAppVersion(Application.version);
	}

	#endregion


	/// <summary>
	/// Sends the event to Flurry Analytics
	/// </summary>
	/// <param name="eventName">Event name.</param>
	/// <param name="data">Event data, combined with the attributes and metrics; only the first 8 entries are sent</param>
	public void sendEvent (string eventName, Dictionary<string, object> data, Dictionary<string, object> metrics, Dictionary<string, object> attributes)
	{
		// Local data
		Dictionary<string, object> combinedData = data;
		if (metrics.ContainsKey ("days_since_install"))
		{
			combinedData["days_since_install"] = metrics["days_since_install"];
		}

		// Add attributes
		combinedData = combinedData.Concat (attributes.Where (x => !combinedData.ContainsKey (x.Key))).ToDictionary (d => d.Key, d => d.Value);
		combinedData = combinedData.Concat (metrics.Where (x => !combinedData.ContainsKey (x.Key))).ToDictionary (d => d.Key, d => d.Value);

		// Set user ID
		if (BlitzHelper.currentUser != null)
		{
			// The user id is set again before every event whenever a current user exists.
			FlurryAnalytics.Instance.SetUserId (BlitzHelper.currentUser.ID.ToString ());
		}

		// Send event
		this.sendEvent8Max (
			eventName, 
			combinedData.Take (8).ToDictionary (x => x.Key, x => x.Value.ToString ()));
	}

	private void sendEvent8Max (string eventName, Dictionary<string, string> data)
	{
		FlurryAnalytics.Instance.LogEventWithParameters (eventName, data);

		Debug.Log ("<color=#800080FF>Sending Flurry Analytics event: " + eventName + "</color>" + '\n' + JsonConvert.SerializeObject (data, Formatting.Indented));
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
		Dictionary<string, object> metrics,
		Dictionary<string, object> commonData)
	{
		// The payment is logged first, then the normal event with the same data.
		FlurryAnalyticsAndroid.LogPayment (productName, productId, quantity, price, currency, transactionId, null);

		// Send base data
		this.sendEvent (eventName, data, metrics, commonData);
	}
}
