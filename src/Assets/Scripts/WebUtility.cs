/*
 * Builds form posts that Unity WWW coroutines send, running on MainScript.instance, and opens
 * mailto links for the log mail. Both server methods do nothing unless customDataCaptureEnabled is
 * true; the field starts false and this class never sets it. The request helper adds the https
 * prefix when asked, logs the response text or error, and disposes the request.
 */
using UnityEngine;
using System.Collections;

public static class WebUtility {
    const string prefix = "https://";
    static bool customDataCaptureEnabled = false;

    /// <summary>
    /// The url comes without a scheme because SendDataToServer adds the prefix. Stats are sent only
    /// when an entry is passed, and the user must also have sendAnonymousData turned on.
    /// </summary>
    public static void SendInformationToServer(string type, string url, XMLSaveEntry entry = null) {
        if (!customDataCaptureEnabled) {
            return;
        }
        if (!MainScript.instance.sendAnonymousData) {
            return;
        }

        Utility.Log("Sending " + type + " information to server");

        WWWForm form = new WWWForm();
        form.AddField("user_id", MainScript.instance.UserId);
        form.AddField("level_id", MainScript.instance.CurrentLevelId);
        form.AddField("type", type);
        form.AddField("device_model", SystemInfo.deviceModel);
        form.AddField("version_number", VersionNumber.Version);
        if (entry != null) {
            form.AddField("win_points", entry.winPoints);
            form.AddField("completion_time", entry.time.ToString());
        }
        MainScript.instance.StartCoroutine(SendDataToServer(form, url, true));

    }

    public static void SendInfo(string key, string value) {
        if (!customDataCaptureEnabled) {
            return;
        }

        WWWForm form = new WWWForm();
        form.AddField("key", key);
        form.AddField("value", value);
        form.AddField("device_model", SystemInfo.deviceModel);
        form.AddField("user_id", MainScript.instance.UserId);

        // This passes a full URL with includePrefix false, so the prefix is not added twice.
        MainScript.instance.StartCoroutine(SendDataToServer(form, prefix + "203.0.113.10/dotavoid/add_object.php", false));
        Utility.Log("Sending info. Key: " + key + ", value: " + value);
    }

    /// <summary>
    /// Subject and body are URL-escaped, so newlines and '&amp;' in a log body keep the query
    /// string intact. Nothing is sent from here; the OS mail handler gets the link.
    /// </summary>
    public static void SendMail(string subject, string text) {

        string address = "contact@studio.example";

        // Create the Mailto URL
        string mailto = "mailto:" + address +
                "?subject=" + WWW.EscapeURL(subject) +
                "&body=" + WWW.EscapeURL(text);

        // Open the URL
        Application.OpenURL(mailto);
    }

    public static IEnumerator SendDataToServer(WWWForm form, string url, bool includePrefix = true) {

        WWW request = new WWW((includePrefix ? prefix : string.Empty) + url, form);
        // Suspends the coroutine until the request finishes; an empty error string means success.
        yield return request;
        if (string.IsNullOrEmpty(request.error)) {
            Utility.Log("Web response: " + request.text);
        }
        else {
            Utility.Log("Web response: " + request.error);
        }
        request.Dispose();

    }
}
