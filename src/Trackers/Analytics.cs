using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Analytics with attributes common to every event (build, platform, environment...). It accepts
/// events and logs them; no analytics back-end is called.
/// </summary>
public class Analytics : Singleton<Analytics>
{
	private Dictionary<string, object> commonAttributes = new Dictionary<string, object>();

	/// <summary>
	/// Sets an attribute sent along with every later event.
	/// </summary>
	public void UpdateCommonAttribute(string attribute, object value)
	{
		commonAttributes[attribute] = value;
	}

	public void sendEvent(string eventName, Dictionary<string, object> data)
	{
		var combined = new Dictionary<string, object>(commonAttributes);
		foreach (var entry in data)
		{
			combined[entry.Key] = entry.Value;
		}
		Debug.Log("Analytics event: " + eventName + "\n" + JsonConvert.SerializeObject(combined, Formatting.Indented));
	}
}
