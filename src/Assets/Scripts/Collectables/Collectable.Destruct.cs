/*
 * Pickup teardown for a collectable. A coroutine shrinks and fades the object over
 * sizeChangeDuration. It then wakes the units it triggers and destroys its own GameObject.
 */
using UnityEngine;
using System.Collections;

public partial class Collectable
{
    IEnumerator DoDestruct()
    {
        Vector3 initialScale = transform.localScale;
        yield return StartCoroutine(Utility.ProgressOverTime(delegate(float progress)
        {
            // A missing or keyless curve falls back to a linear drop. For example, progress 0.25
            // gives size and alpha 0.75.
            float size = sizeChangeOnPickup != null && sizeChangeOnPickup.length > 0 ? sizeChangeOnPickup.Evaluate(progress) : 1 - progress;
            float alpha = fadeCurveOnPickup != null && fadeCurveOnPickup.length > 0 ? fadeCurveOnPickup.Evaluate(progress) : 1 - progress;
            transform.localScale = initialScale * size;
            if (renderer2D)
                renderer2D.SetTransparency(alpha);
        }, sizeChangeDuration));

        if (triggeredUnits != null)
        {
            foreach (GameObject unit in triggeredUnits)
            {
                if (!unit)
                    continue;
                // A unit with a SpawnBehaviour spawns through it, other units are simply
                // activated, and destroyed entries are skipped.
                SpawnBehaviour spawn = unit.GetComponent<SpawnBehaviour>();
                if (spawn)
                    spawn.TriggerSpawn(true);
                else
                    unit.SetActive(true);
            }
        }

        Destroy(gameObject);
    }
}
