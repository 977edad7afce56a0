/*
 * Flashes a level icon's glow red when unlocking fails. It plays the failure sound and raises
 * OnFlashRed with true, and centres the camera first unless it is a tutorial level. It then fades
 * _GlowColor from the death red back to its starting colour twice, and finally raises OnFlashRed
 * with false.
 */
using UnityEngine;
using System.Collections;

public partial class LevelIcon
{
	private const float flashRedDuration = .3f;
	private const int numberOfRedFlashes = 2;

	IEnumerator DoFlashRed()
	{
		AudioManager.instance.PlaySound(SoundEvents.unlockLevelFail);
		Utility.Trigger(OnFlashRed, true);

		if (!isTutorialLevel)
		{
			CenterCamera();
			yield return new WaitForSeconds(moveCameraOnFlashRedDuration);
		}

		SpriteRenderer target = _unfinishedLevelIcon ? _unfinishedLevelIcon.GetComponent<SpriteRenderer>() : renderer2D;
		Material material = target.material;
		Color initialColor = material.GetColor("_GlowColor");
		for (int i = 0; i < numberOfRedFlashes; i++)
		{
			yield return StartCoroutine(Utility.ProgressOverTime(delegate(float progress)
			{
				material.SetColor("_GlowColor", Color.Lerp(Globals.instance.deathRedColor, initialColor, progress));
			}, flashRedDuration));
			yield return new WaitForSeconds(waitTimeBetweenFlash);
		}

		Utility.Trigger(OnFlashRed, false);
	}
}
