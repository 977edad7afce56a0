/*
 * Leaves a level by zooming out to the map. It centres the menu camera on the current level's icon
 * and starts the zoom to the second zoom level. It then waits for the zoom callback before
 * unlocking following levels, refreshing the menu and destroying the gate. The menu stays
 * uncontrollable until win-point expulsion ends; the level is then hidden and control returned.
 */
using System.Collections;

public class ZoomOutToMapLevelTransition : LevelTransition
{ 

    public override IEnumerator DoLevelTransition(int nextLevelId = -1)
    {
        LevelSelectionCreator.Instance.levelSelection.menuCameraPosition = MainScript.instance.CurrentLevelIcon.transform.localPosition;
        LevelSelectionCreator.Instance.currentZoomLevel = LevelSelectionCreator.ZoomLevels.MapDrag;
        MainScript.instance.renderSettings.LensFlareScript.GeneralIntensityMultiplicator = 1;
        var fullyZoomedOut = false;
        // Stays zero unless the icon overrides its zoom-out position.
        var worldPos = UnityEngine.Vector3.zero;
        if (MainScript.instance.CurrentLevelIcon.overrideZoomOutPosition)
        {
            worldPos = MainScript.instance.CurrentLevelIcon.overrideZoomOutPosition.GetMenuPosition();
        }
        LevelSelectionCreator.Instance.ZoomOutToLevelSelection(LevelSelectionCreator.Instance.zoomLevels[1], worldPos, ()=> { MainScript.instance.MenuControllable = false; fullyZoomedOut = true;});
        // Raised before the waits; the second loop runs until other code clears it.
        LevelIcon.isExpellingWinPoints = true;
        while (!fullyZoomedOut)
        {
            yield return null;
        }

        if (MainScript.instance.CurrentLevelIcon.iconState == IconState.Finished)
        {
            MainScript.instance.SetLensFlareHalfIntensity();
        }

        MainScript.instance.UnlockAllLevelsOfCurrentLevel(false);
        LevelSelectionCreator.Instance.UpdateLevelSelectionMenu();
        Gate.currentInstance.Destroy();
        while (LevelIcon.isExpellingWinPoints)
        {
            MainScript.instance.MenuControllable = false;
            yield return null;
        }
        MainScript.instance.CurrentLevelObject.SetActive(false);
        MainScript.instance.MenuControllable = true;
    }
}
