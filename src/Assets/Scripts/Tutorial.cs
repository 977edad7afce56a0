/*
 * Draws guide lines from this object to game elements while tutorial lines are enabled, during
 * play only. Lines are enabled either always or only in the first level. Update subscribes to the
 * collectable, dot and gate events once when that condition becomes true, and unsubscribes through
 * CleanUp when it becomes false or the object is destroyed. Each event either creates lines
 * through ConnectionLineCreator or removes them, and currentLine tracks the line to the newest
 * collectable.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


public class Tutorial : MonoBehaviour
{
    bool tutorialPlaying = false;
    List<ConnectionLine> gateLines = new List<ConnectionLine>();

    public float fadeInDelay = 4;
    public float distanceA;
    public float distanceB;
    public float distanceBDot = 0.3f;

    private ConnectionLine currentLine;

    void Update()
    {
        // && binds tighter than ||, so the first-level check applies only to the ShowInFirstLevel
        // setting.
        bool showLines = MainScript.instance.showTutorialLines == MainScript.TutorialLines.Show
                         || MainScript.instance.InFirstLevel && MainScript.instance.showTutorialLines == MainScript.TutorialLines.ShowInFirstLevel;
        if (showLines && MainScript.instance.InGame)
        {
            // The flag stops the handlers from being added again every frame, which would
            // otherwise fire each callback several times.
            if (tutorialPlaying == false)
            {
                tutorialPlaying = true;
                Collectable.NewCollectableInstantiated += NewCollectableInstantiated;
                Collectable.CollectablePickedUp += CollectablePickedUp;
                CollectableDot.DotErupted += OnDotErupted;
                Gate.GateOpened += OnGateOpened;
                Gate.GateTouched += OnGateTouched;
            }
        }
        else
        {
            if (tutorialPlaying)
            {
                tutorialPlaying = false;
                CleanUp();
            }
        }
    }

    void CleanUp()
    {
        Collectable.NewCollectableInstantiated -= NewCollectableInstantiated;
        Collectable.CollectablePickedUp -= CollectablePickedUp;
        CollectableDot.DotErupted -= OnDotErupted;
        Gate.GateOpened -= OnGateOpened;
        Gate.GateTouched -= OnGateTouched;

        if (currentLine)
        {
            Destroy(currentLine.gameObject);
        }
    }

    private void OnDestroy()
    {
        CleanUp();
    }

    public void OnGateTouched()
    {
        // Destroyed lines compare equal to null in Unity and are skipped here. The list itself
        // keeps those entries.
        gateLines.Where(o => o != null).ToList().ForEach(o => o.FadeOutAndDestroy());
    }

    public void OnGateOpened()
    {
        // Half of the left obstacle's collider radius is used as the offset for both obstacle
        // lines.
        float obstacleOffset = Gate.currentInstance.leftObstacle.GetComponent<CircleCollider2D>().GetGlobalRadius() * 0.5f;
        gateLines.Add(ConnectionLineCreator.instance.CreateLine(gameObject, Gate.currentInstance.gameObject, fadeInDelay, distanceA, 0, true));
        gateLines.Add(ConnectionLineCreator.instance.CreateLine(gameObject, Gate.currentInstance.leftObstacle, fadeInDelay, distanceA, obstacleOffset, true));
        gateLines.Add(ConnectionLineCreator.instance.CreateLine(gameObject, Gate.currentInstance.rightObstacle, fadeInDelay, distanceA, obstacleOffset, true));
    }

    public void CollectablePickedUp(int id)
    {
        if(currentLine)
        {
            Destroy(currentLine.gameObject);
        }
    }

    public void OnDotErupted(GameObject dot)
    {
        gateLines.Add(ConnectionLineCreator.instance.CreateLine(gameObject, dot, fadeInDelay, distanceA, distanceBDot));
    }

    public void NewCollectableInstantiated()
    {
        if (tutorialPlaying)
        {
            // Only the newest collectable's line is kept in currentLine. It is also added to
            // gateLines, so touching a gate fades it as well.
            currentLine = ConnectionLineCreator.instance.CreateLine(gameObject, Collectable.latestCollectable.gameObject, fadeInDelay, distanceA, distanceB);
            gateLines.Add(currentLine);
        }
    }
}
