/*
 * Dims the scene around a transform in two stages and then lifts the darkness. DimScene fades in a
 * black background with a hole, and DimRestOfScene fades in a fully black one. Each is
 * instantiated as a child of center on the Fog sorting layer and starts transparent.
 * FadeOutBlackBackground fades both out together and destroys them.
 */
using UnityEngine;
using System.Collections;

// The darkness that falls over a won level.
public class FogEffect : MonoBehaviour
{
	GameObject backgroundWithHole;
	GameObject blackBackground;

	public IEnumerator DimScene(Transform center, float duration)
	{
		backgroundWithHole = CreateBackground(Globals.instance.blackBackgroundWithHole, center);
		yield return StartCoroutine(Fade(backgroundWithHole, 0, 1, duration));
	}

	public IEnumerator DimRestOfScene(Transform center, float duration)
	{
		blackBackground = CreateBackground(Globals.instance.completelyBlackBackground, center);
		yield return StartCoroutine(Fade(blackBackground, 0, 1, duration));
	}

	public IEnumerator FadeOutBlackBackground(float duration)
	{
		// This fade is started without waiting, so both fades run side by side; the wait is on the
		// black background's fade, which has the same duration.
		StartCoroutine(Fade(backgroundWithHole, 1, 0, duration));
		yield return StartCoroutine(Fade(blackBackground, 1, 0, duration));
		if (backgroundWithHole)
			Destroy(backgroundWithHole);
		if (blackBackground)
			Destroy(blackBackground);
	}

	GameObject CreateBackground(GameObject prefab, Transform center)
	{
		if (!prefab)
			return null;
		GameObject background = (GameObject)Instantiate(prefab, center.position, Quaternion.identity);
		background.transform.parent = center;
		SpriteRenderer renderer2D = background.GetComponent<SpriteRenderer>();
		if (renderer2D)
		{
			renderer2D.sortingLayerName = SortingLayers.Fog;
			renderer2D.SetTransparency(0);
		}
		return background;
	}

	IEnumerator Fade(GameObject background, float from, float to, float duration)
	{
		// A missing prefab leaves background null; the fade then still lasts duration but changes
		// nothing.
		SpriteRenderer renderer2D = background ? background.GetComponent<SpriteRenderer>() : null;
		yield return StartCoroutine(Utility.ProgressOverTime(delegate(float progress)
		{
			if (renderer2D)
				renderer2D.SetTransparency(Mathf.Lerp(from, to, progress));
		}, duration));
	}
}
