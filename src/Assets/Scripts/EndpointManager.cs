using System;
using System.Collections;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Fetches the endpoints reply at start. Its address is a setting: the command-line argument
/// --endpoints=&lt;url&gt;, else the environment variable BLITZ_ENDPOINTS_URL.
/// </summary>
public class EndpointManager : SingletonWithoutMonoBehaviour<EndpointManager>
{
	public const string ENDPOINTS_URL_VARIABLE = "BLITZ_ENDPOINTS_URL";
	public const string ENDPOINTS_URL_ARGUMENT = "--endpoints=";

	/// <summary>
	/// Downloads and parses the endpoints reply and hands it to onEndpoints with its address.
	/// On failure onEndpoints is not called, so Settings.serverAddress stays empty.
	/// </summary>
	public IEnumerator Initialize(Action<string, EndpointsObject> onEndpoints)
	{
		string url = EndpointsUrl();
		if (string.IsNullOrEmpty(url))
		{
			Debug.LogError("EndpointManager: no endpoints address; pass " + ENDPOINTS_URL_ARGUMENT + "<url> or set " + ENDPOINTS_URL_VARIABLE + ".");
			yield break;
		}

		UnityWebRequest www = UnityWebRequest.Get(url);
		yield return www.Send();

		if (www.error != null)
		{
			Debug.LogError("EndpointManager: error getting endpoints from " + url + ": " + www.error);
			yield break;
		}

		EndpointsObject endpoints = null;
		try
		{
			endpoints = JsonConvert.DeserializeObject<EndpointsObject>(www.downloadHandler.text ?? string.Empty);
		}
		catch (JsonException e)
		{
			Debug.LogError("EndpointManager: unreadable endpoints reply from " + url + ": " + e.Message);
		}

		if (endpoints == null || string.IsNullOrEmpty(endpoints.gameServer))
		{
			Debug.LogError("EndpointManager: the endpoints reply from " + url + " names no game server.");
			yield break;
		}

		onEndpoints(url, endpoints);
	}

	private static string EndpointsUrl()
	{
		foreach (string arg in Environment.GetCommandLineArgs())
		{
			if (arg.StartsWith(ENDPOINTS_URL_ARGUMENT))
			{
				return arg.Substring(ENDPOINTS_URL_ARGUMENT.Length);
			}
		}
		return Environment.GetEnvironmentVariable(ENDPOINTS_URL_VARIABLE);
	}
}
