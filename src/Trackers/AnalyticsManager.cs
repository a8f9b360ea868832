using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The game's analytics events (install, session, battles, purchases, loading and server timings).
/// It accepts events and logs them; nothing is sent to the analytics server.
/// </summary>
public class AnalyticsManager : Singleton<AnalyticsManager>
{
	/// <summary>
	/// Where the player is (village, battle or the open menu), stamped on every event.
	/// </summary>
	public string area = string.Empty;

	private string url;

	/// <summary>
	/// The analytics server from the endpoints reply (kept for the log only).
	/// </summary>
	public void SetUrl(string url)
	{
		this.url = url;
	}

	/// <summary>
	/// Stamps the event with the session, version and area and logs it.
	/// </summary>
	public void AddEvent(TrackingEvent trackingEvent)
	{
		if (!trackingEvent.Validate())
		{
			Debug.LogWarning("AnalyticsManager: invalid event dropped: " + JsonConvert.SerializeObject(trackingEvent.Data));
			return;
		}
		trackingEvent.SetSession(BlitzPlayerPrefs.GetString("sessionID"), Application.version);
		trackingEvent.Payload["area"] = area;
		if (BlitzHelper.currentUser != null)
		{
			trackingEvent.Attr["userID"] = BlitzHelper.currentUser.ID;
		}
		Debug.Log("AnalyticsManager event (not sent" + (string.IsNullOrEmpty(url) ? string.Empty : " to " + url) + "): " + trackingEvent.EventName + "\n" + JsonConvert.SerializeObject(trackingEvent.Data));
	}

	public void DoEndpoints(string endpointsUrl, string assetBundleAddress, string gameServer, string jsonAddress, string environment)
	{
		AddEvent(new TrackingEvent("endpoints", "endpoints_url", endpointsUrl, "assetbundle", assetBundleAddress, "game_server", gameServer, "json", jsonAddress, "environment", environment));
	}

	public void DoInstall()
	{
		AddEvent(new TrackingEvent("install", "device", SystemInfo.deviceModel, "os", SystemInfo.operatingSystem));
	}

	public void DoSessionStart()
	{
		AddEvent(new TrackingEvent("session_start", "level", BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 0));
	}

	/// <summary>
	/// A finished battle (or quick loot): win, battle and what the server handed out.
	/// </summary>
	public void DoBattle(ServerObjects.ServerObj_Response resp, bool win = false, bool quick_battle = false, string method = "battle", int battleID = 0)
	{
		var battleEvent = new TrackingEvent("battle_end", "method", method, "win", win, "quick_battle", quick_battle,
			"battle_id", battleID != 0 ? battleID : BattleInitData.GetBattleID(), "pvp_id", BattleInitData.pvpID);
		if (resp != null)
		{
			battleEvent.Payload["success"] = resp.success;
			battleEvent.Payload["items_added"] = resp.itemsAdded != null ? resp.itemsAdded.Length : 0;
			battleEvent.Payload["currency_added"] = resp.curAdded != null ? resp.curAdded.Length : 0;
		}
		AddEvent(battleEvent);
	}

	public void DoTutorialWave(int battleID, int wave)
	{
		AddEvent(new TrackingEvent("tutorial_wave", "battle_id", battleID, "wave", wave));
	}

	public void PurchaseMade(string itemName, string productId, int quantity, double price, string currency, string transactionId, string category, float priceUSD)
	{
		AddEvent(new TrackingEvent("purchase_made", "item_name", itemName, "product_id", productId, "quantity", quantity, "price", price,
			"currency", currency, "transaction_id", transactionId, "category", category, "price_usd", priceUSD));
	}

	public void PurchaseFailed(string itemName, string productId, int quantity, double price, string currency, string transactionId, string category)
	{
		AddEvent(new TrackingEvent("purchase_failed", "item_name", itemName, "product_id", productId, "quantity", quantity, "price", price,
			"currency", currency, "transaction_id", transactionId, "category", category));
	}

	public void LoadScreen(float seconds, bool isFirstLoad)
	{
		AddEvent(new TrackingEvent("load_screen", "seconds", seconds, "first_load", isFirstLoad));
	}

	public void ServerCallDelay(string cmd, float seconds)
	{
		AddEvent(new TrackingEvent("server_call_delay", "cmd", cmd, "seconds", seconds));
	}

	public void ServerCallFailure(string cmd, float seconds, string error)
	{
		AddEvent(new TrackingEvent("server_call_failure", "cmd", cmd, "seconds", seconds, "error", error));
	}
}
