using UnityEngine;

public class AppsFlyerManager : Singleton<AppsFlyerManager> {
	bool tokenSent = false;

	void Start () {
		// Keeps the app running while it is in the background.
		Application.runInBackground = true;

		GameObject.DontDestroyOnLoad(this);

		// Mark AppsFlyer to print debug message. Example: when conversion data received.
		AppsFlyer.setIsDebug (true);

		AppsFlyer.setAppsFlyerKey ("YOUR_APPSFLYER_DEV_KEY");

		// App-ID is IOS only
		AppsFlyer.setAppID ("YOUR_APP_ID");

		// Initialize SDK. Example: did the user launch the app.
		AppsFlyer.init ("YOUR_APPSFLYER_DEV_KEY");
		// Conversion callbacks are delivered by method name to the GameObject named here, so that
		// name and the method names below must stay in step.
		AppsFlyer.loadConversionData ("AppsFlyerManager");
	}

	public void back_button_pressed_send_to_background() {
		// Acts only in the frame Escape goes down, so it must be called every frame by something
		// else.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			AndroidJavaObject activity =  new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
			activity.Call<bool>("moveTaskToBack", true);
		}
	}

	void Update() {

	}

	// Delegate method to receive events callbacks
	public void didReceiveConversionData (string conversionData)
	{
		Debug.Log ("AppsFlyerTrackerCallbacks:: got conversion data = " + conversionData);
		// The install type is decided only by whether the raw string contains "Non".
		if (conversionData.Contains ("Non")) {
			Debug.Log ("Non-Organic Install");
		} else {
			Debug.Log ("Organic Install");
		}
	}

	// Delegate method to catch conversion callbacks errors
	public void didReceiveConversionDataWithError (string error)
	{
		Debug.Log ("AppsFlyerTrackerCallbacks:: got conversion data error = " + error);
	}

	// Delegate method to receive app open attribution callbacks
	public void onAppOpenAttribution (string validateResult)
	{
		Debug.Log ("AppsFlyerTrackerCallbacks:: got onAppOpenAttribution  = " + validateResult);
	}

	public void onAppOpenAttributionFailure (string error)
	{
		Debug.Log ("AppsFlyerTrackerCallbacks:: got onAppOpenAttributionFailure error = " + error);
	}
}
