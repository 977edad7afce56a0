using UnityEngine;
using System.Collections;

// The refusal of a level icon that cannot be entered yet (required levels unfinished or too few purse dots):
// the camera centres on the icon (outside the tutorial levels), then its glow flashes red twice. OnFlashRed(true)
// at the start brings the purse dots to the front, OnFlashRed(false) at the end puts them back.
public partial class LevelIcon
{
    private const float flashRedDuration = .3f;
    private const int numberOfRedFlashes = 2;
    private bool flashingRed;

    IEnumerator DoFlashRed()
    {
        if (flashingRed)
            yield break;
        flashingRed = true;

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

        flashingRed = false;
        Utility.Trigger(OnFlashRed, false);
    }
}
