/*
 * Logs an analytics event, then uses the Java bridge to ask the package manager for the full
 * version's launch intent. If an intent is found it is started; otherwise the store URL is opened.
 */
using UnityEngine;

public static class LinkDemoAndFullVersion {
	private const string iosUrl = "http://fullgame.example/iosendofdemo";
	private const string androidUrl = "http://fullgame.example/androidendofdemo";

	public static void OpenFullVersionLink() {
		GoogleAnalyticsHandler.LinkedToFullVersion();
		OpenFullVersionOnAndroid();
	}

	private static void OpenFullVersionOnAndroid() {
		// Set when the lookup throws, which sends control to the URL fallback.
		bool started = false;
	    string packageName = "com.RaldeTor.Ellipsis";
		AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");

		AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
		AndroidJavaObject launchIntent = null;
		try {
		  // Android returns null here when the package is not installed, which also leads to the
		  // URL.
		  launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", packageName);
		} catch(System.Exception) {
			started = true;
		}

		try {
		    if(started || launchIntent == null) {
				Application.OpenURL(androidUrl);
			} else {
				currentActivity.Call("startActivity", launchIntent);
			}
		} finally {
			up.Dispose();
			currentActivity.Dispose();
			packageManager.Dispose();
			if (launchIntent != null) {
				launchIntent.Dispose();
			}
		}
	}
}
