/*
 * On Start, fades the CanvasGroup from invisible to opaque by setting alpha to the progress that
 * Utility.ProgressOverTime reports, passing it fadeInTime and waitTime.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UIFadeIn : MonoBehaviour 
{
    public float waitTime = 4f;
    public float fadeInTime = 1f;

    void Start() 
    {
        StartCoroutine(FadeIn());
    }

	IEnumerator FadeIn ()
    {
        GetComponent<CanvasGroup>().alpha = 0f;

        yield return StartCoroutine(Utility.ProgressOverTime((float progress) => 
        {
            GetComponent<CanvasGroup>().alpha = progress;
        },fadeInTime,waitTime));
    }
}
