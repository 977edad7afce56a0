/*
 * Shows a loading screen while scene 1 loads in the background, then fades it out and waits
 * briefly on iCloud before letting the scene switch in. Start keeps the screen awake and, on any
 * branch other than master, logs a day count; a negative count would show the info screen instead
 * of starting the load. DoLevelLoading holds scene activation back until the progress bar has
 * filled and faded and the iCloud wait is over.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour
{
	private const int androidPlayLimitation = 45;

	public GameObject infoScreen, loadingScreen, progressBar;
	public AnimationCurve progressAdjustment;
	public float fadeOutTime = 0.3f, progressBarScale = 2000f, lerpSpeed = 2f;
	private float loadingProgress;
	public SpriteRenderer progressOverlay;

	private void Start()
	{
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		bool valid = true;
		if (Branch.gitBranch != GitBranch.Master)
		{
			int t = 0;
			int daysValid = androidPlayLimitation - t;
			
			Utility.Log("Development build is valid for " + daysValid + " more days");
			
			if (daysValid < 0)
			{
				valid = false;
				infoScreen.SetActive(true);
			}
		}
		if (valid)
			StartCoroutine(DoLevelLoading());
	}

	IEnumerator DoLevelLoading()
	{
		Utility.Log("Starting loading screen successful. Loading actual gameplay scene.");
		// While activation is held back, Unity's async load stops at progress 0.9, so the loop
		// below waits for 0.9 rather than 1.
		AsyncOperation async = SceneManager.LoadSceneAsync(1);
		async.allowSceneActivation = false;

		float standardAspectRatio = 4f / 3f;
		float actualAspectRatio = (float)Screen.width / (float)Screen.height;
		// The bar is laid out for 4:3. On 16:9, adapt is (16/9)/(4/3) = 1.33, so the bar's x
		// offset and width grow by a third.
		float adapt = actualAspectRatio / standardAspectRatio;
		progressBar.transform.localPosition = new Vector3(progressBar.transform.localPosition.x * adapt, progressBar.transform.localPosition.y, progressBar.transform.localPosition.z);

		while (async.progress < 0.9f)
		{
			if (progressOverlay)
				progressOverlay.SetTransparency(progressAdjustment.Evaluate(async.progress));
            float initialProgress = 0.35f;
            // The bar starts at 35% and the curve fills the remaining 65%. For example, a curve
            // value of 0.5 targets 0.35 + 0.65 × 0.5 = 0.675.
            float targetProgress = initialProgress + ((1f - initialProgress) * progressAdjustment.Evaluate(async.progress));
			loadingProgress = Mathf.Lerp(loadingProgress, targetProgress, Time.deltaTime * lerpSpeed);
		
			progressBar.transform.localScale = new Vector3(loadingProgress * progressBarScale * adapt, progressBar.transform.localScale.y, progressBar.transform.localScale.z);
			yield return null;
		}

        if (progressOverlay)
			progressOverlay.SetTransparency(progressAdjustment.Evaluate(async.progress));

		// Runs alongside the bar's fade, easing the bar toward full width at triple the lerp speed
		// for fadeOutTime seconds.
		StartCoroutine(Utility.ProgressOverTime(delegate(float progress) {
			loadingProgress = Mathf.Lerp(loadingProgress, 1f, Time.deltaTime * lerpSpeed * 3);
			
			progressBar.transform.localScale = new Vector3(loadingProgress * progressBarScale * adapt, progressBar.transform.localScale.y, progressBar.transform.localScale.z);
		}, fadeOutTime));

		yield return StartCoroutine(progressBar.GetComponent<SpriteRenderer>().DoFadeOut(fadeOutTime));
        if (progressOverlay) {
			StartCoroutine(progressOverlay.GetComponent<SpriteRenderer>().DoFadeOut(fadeOutTime));
		}
		yield return StartCoroutine(loadingScreen.GetComponent<SpriteRenderer>().DoFadeOut(fadeOutTime));

		if (iCloudHandler.instance.connectionState == iCloudHandler.State.Pending
            || iCloudHandler.instance.saveDataState == iCloudHandler.State.Pending
            || iCloudHandler.instance.playerIdDataState == iCloudHandler.State.Pending) {
			Debug.Log("Waiting for iCloud");
		}
		float timer = 0f;
		// Waits while any of the three iCloud states is still pending, giving up after 5 seconds
		// so that loading cannot hang.
		while (iCloudHandler.instance.connectionState == iCloudHandler.State.Pending 
            || iCloudHandler.instance.saveDataState == iCloudHandler.State.Pending
            || iCloudHandler.instance.playerIdDataState == iCloudHandler.State.Pending) {
			timer += Time.deltaTime;
			if (timer > 5f) {
				Debug.LogError("iCloud timed out! Skip.");
				break;
			}
			yield return null;
		}
		
		Debug.Log("Storage for uid exists: " + Storage.Exists(Utility.UidPath));

		GoogleAnalytics.StartTracking();

		Debug.Log("iCloud finished after " + timer + " seconds");
		async.allowSceneActivation = true;
		Utility.Log("Async loading complete. Switching to main scene");
	}
}
