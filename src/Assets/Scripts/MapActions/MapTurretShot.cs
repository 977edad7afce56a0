/*
 * Fires a turret shot: plays the shot sound here, spawns shotPrefab at shotStartPoint with the
 * turret's rotation, and parents it under the level selection menu.
 */
using System.Collections;
using UnityEngine;

public class MapTurretShot : MapAction
{

    public GameObject shotStartPoint;
    public GameObject shotPrefab;
    public GameObject turret;

    public override IEnumerator DoAction()
    {
        AudioManager.instance.PlaySound3D(SoundEvents.turretShoot, transform.position);

        var shot = (GameObject)GameObject.Instantiate(shotPrefab, shotStartPoint.transform.position, Quaternion.identity);
        shot.transform.rotation = turret.transform.rotation;
        shot.transform.parent = LevelSelectionCreator.Instance.menu.transform;

        yield return null;
    }

    protected override void OnDisable()
    {
        
    }
}
