using UnityEngine;

public class LoadingScreenRotation : MonoBehaviour {

    /// <summary>
    /// Static so the rotation phase carries over between loading screens. It is a fraction of one
    /// turn, kept in 0..1.
    /// </summary>
    public static float currentTime = 0;

    private Vector3 initialScale;

    private float fadeOutProgress;

    public float rotationDuration = 2f;

    public bool fadeOut;

    public AnimationCurve rotationCurve;

    public AnimationCurve scaleCurve;

    public static bool hasBeenLoaded;

    public float fadeOutDuration = 1.5f;

    private bool firstFrame = true;

    void Awake ()
    {
        initialScale = transform.localScale;
    }

	// Update is called once per frame
	void Update ()
    {
	    if(fadeOut)
        {
            if(!firstFrame)
            {
                // The first fade-out frame adds no progress, so the spinner shows full opacity at
                // least once.
                fadeOutProgress += Time.deltaTime / fadeOutDuration;
            }

            firstFrame = false;
            // negative values fade back in and get quite visible hence the max(0,..).
            float transparency = Mathf.Max(0f, 1f - fadeOutProgress);
            GetComponent<SpriteRenderer>().SetTransparency(transparency);

            // The Max clamp makes exactly 0 reachable, e.g. progress 1.02 gives 0.
            if(transparency == 0f)
            {
                Destroy(gameObject);
                hasBeenLoaded = true;
            }
        }
        else
        {
            currentTime += Time.deltaTime / rotationDuration;
            // With rotationDuration 2, one full curve cycle takes 2 seconds before wrapping to 0.
            currentTime %= 1f;
            hasBeenLoaded = true;
        }
            // rotation is independent of fade out animation:
            // the rotation speed would skip if fade out includes rotation function, because fade out has new rotation speed 
            transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, -rotationCurve.Evaluate(currentTime) * 360f));

            transform.localScale = initialScale * scaleCurve.Evaluate(currentTime);

            // A fading screen shown before any non-fading screen has set hasBeenLoaded is
            // destroyed here.
            if (!hasBeenLoaded)
            {
                Destroy(gameObject);
            }
        
	}
}
