/*
 * Shows a ring of dots around the player and removes one per secondsPerSpeedPoint of game time,
 * counting down CurrentNumberOfSpeedPoints. ResetSpeedPoints runs from Start and on each level
 * restart through MainScript's callback. It destroys the old dots, refills the count and lays new
 * dots evenly on a circle under a shared container. LateUpdate runs only while the player is
 * alive: it moves the container to the player and drops dots from the end of the list until the
 * count matches the elapsed time.
 */
using UnityEngine;
using System.Collections.Generic;

// The ring of dots around the player, lost one by one over game time; those left add to the stars.
public class SpeedPoints : MonoBehaviour
{
    public static SpeedPoints instance;

    public GameObject speedPointPrefab;
    public int maxNumberOfSpeedPoints = 5;
    public float secondsPerSpeedPoint = 10;
    public float circleRadius = 1;

    public GameObject SpeedPointsContainer;
    public List<GameObject> CurrentSpeedPoints = new List<GameObject>();
    public int CurrentMaxNumberOfSpeedPoints { get; private set; }
    public int CurrentNumberOfSpeedPoints { get; private set; }

    void Awake()
    {
        instance = this;
        if (!SpeedPointsContainer)
            SpeedPointsContainer = new GameObject("SpeedPointsContainer");
        // The counts are set here already, so they are valid before Start builds the dots.
        CurrentMaxNumberOfSpeedPoints = maxNumberOfSpeedPoints;
        CurrentNumberOfSpeedPoints = CurrentMaxNumberOfSpeedPoints;
    }

    void Start()
    {
        MainScript.instance.levelRestartedCallback.Add(ResetSpeedPoints);
        ResetSpeedPoints();
    }

    // Called on every level (re)start
    public void ResetSpeedPoints()
    {
        foreach (GameObject point in CurrentSpeedPoints)
        {
            if (point)
                Destroy(point);
        }
        CurrentSpeedPoints.Clear();

        CurrentMaxNumberOfSpeedPoints = maxNumberOfSpeedPoints;
        CurrentNumberOfSpeedPoints = CurrentMaxNumberOfSpeedPoints;
        // Without a prefab the count still resets but no dots exist, so LateUpdate then only
        // lowers the count.
        if (!speedPointPrefab)
            return;

        for (int i = 0; i < CurrentMaxNumberOfSpeedPoints; i++)
        {
            // Angle 0 is at the top (sin 0, cos 1), and the dots run clockwise; with 5 dots they
            // sit 72° apart.
            float angle = 2 * Mathf.PI * i / CurrentMaxNumberOfSpeedPoints;
            GameObject point = (GameObject)Instantiate(speedPointPrefab);
            point.transform.parent = SpeedPointsContainer.transform;
            point.transform.localPosition = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0) * circleRadius;

            // it flies to the stars only when the gate enables it
            GateEmissionDot dot = point.GetComponent<GateEmissionDot>();
            if (!dot)
                dot = point.AddComponent<GateEmissionDot>();
            dot.enabled = false;
            CurrentSpeedPoints.Add(point);
        }
    }

    void LateUpdate()
    {
        if (!Utility.State(GameState.Alive))
            return;

        SpeedPointsContainer.transform.position = Player.instance.transform.position;

        // For example, with a maximum of 5 dots, 10 s per dot and 23 s elapsed, 5 − 2 = 3 dots
        // remain; the count is clamped at zero after 50 s.
        int remaining = Mathf.Max(0, CurrentMaxNumberOfSpeedPoints - Mathf.FloorToInt(MainScript.instance.CurrentGameTime / secondsPerSpeedPoint));
        while (CurrentNumberOfSpeedPoints > remaining)
        {
            CurrentNumberOfSpeedPoints--;
            if (CurrentSpeedPoints.Count > 0)
            {
                GameObject lost = CurrentSpeedPoints[CurrentSpeedPoints.Count - 1];
                CurrentSpeedPoints.RemoveAt(CurrentSpeedPoints.Count - 1);
                AudioManager.instance.PlaySound3D(SoundEvents.speedDotDisappear, lost.transform.position);
                Destroy(lost);
            }
        }
    }
}
