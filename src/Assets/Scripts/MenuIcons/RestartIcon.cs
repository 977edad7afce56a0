/*
 * Restarts the current level: a click resets the lens flare and player transparency, then runs a
 * coroutine that plays a sound, handles the winning case and waits for the player to return to the
 * start area.
 */
using UnityEngine;
using System.Collections;

public class RestartIcon : MenuIcon {
    bool isRestarting;

    public override bool Condition() {
        return MainScript.instance.CurrentGameTime > 0 && !LevelSelectionCreator.Instance.InTutorialLevels;
    }

    public override void ButtonClicked() {
        MainScript.instance.renderSettings.LensFlareScript.Activate(0, false);
        MainScript.instance.renderSettings.LensFlareScript.dependOnGameSpeed = DependOnGameSpeed.Depend;

        Player.instance.PlayerTransparency = 1;

        // These resets run on every click, but isRestarting lets only one restart coroutine run at
        // a time, until DoMovePlayerToStartArea finishes.
        if (isRestarting) {
            return;
        }

        isRestarting = true;

        StartCoroutine(DoRestartLevelWithIcon());
    }

    IEnumerator DoRestartLevelWithIcon() {
        AudioManager.instance.PlaySound3D(SoundEvents.restartButton, Vector3.zero, false, false);
        if (Utility.State(GameState.Winning)) {
            IconHandler.showIcons = false;
            MainScript.instance.GameTransparency = 0;

            MainScript.instance.UnlockAllLevelsOfCurrentLevel(true);
        }

        yield return StartCoroutine(Player.instance.DoMovePlayerToStartArea());

        isRestarting = false;
    }
}
