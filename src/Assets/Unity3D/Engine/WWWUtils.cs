/*
 * Downloads an image with Unity's WWW inside a coroutine and passes the texture to a callback.
 * Errors are logged, but the callback still runs with whatever texture WWW holds.
 */
using System;
using UnityEngine;
using System.Collections;

public class WWWUtils : Singleton<WWWUtils>
{
	public void GetImageAsync(string url, Action<Texture> completeCallback)
	{
		StartCoroutine(GetImageAsyncCoroutine(url, completeCallback));
	}

	private IEnumerator GetImageAsyncCoroutine(string url, Action<Texture> completeCallback)
	{
		WWW w = new WWW(url);

		yield return w;

		if (w.error != null) 
		{
			Debug.LogError("Failed to get image: \"" + url + "\": " + w.error);
		}

		if (completeCallback != null)
		{
			completeCallback(w.texture);
		}
	}
}
