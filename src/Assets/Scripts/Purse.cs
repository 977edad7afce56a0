/*
 * Shows the player's win points when the purse icon is clicked. One dot per point spawns under the
 * purse and flies outward. After purseOpenTime the dots are called back at eight times their speed
 * and destroyed a second later. coroutineStarted ignores clicks until the sequence ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Purse : MonoBehaviour {

    public GateEmissionDot emissionDot;
    public Vector3 moneyOffset = new Vector2(5,0);
    public float winPointCircleRadius = 30;

    public float purseOpenTime = 2;

    bool coroutineStarted;

    void Start()
    {
        GetComponent<IconHandler>().OnClick = PurseClicked;
    }

    public void PurseClicked()
    {
        if (!coroutineStarted)
        {
            coroutineStarted = true;
            StartCoroutine(ShowPurseContent());   
        }
    }

    IEnumerator ShowPurseContent()
    {
        var total = LevelSelectionCreator.Instance.TotalNumberOfWinPoints;
        var dots = new List<GateEmissionDot>();

        if (total > 0)
        {
            for (int i = 0; i < total; i++)
            {
                // Dots form groups of five: i 0–4 target moneyOffset and i 5–9 target twice that,
                // while winPointFactor steps 0, 0.2 … 0.8 within a group. Example: i 7 gives stars
                // 2 and factor 0.4.
                int stars = (i / 5) + 1;

                var lWinPoint = (GameObject)Instantiate(emissionDot.gameObject, transform.position, Quaternion.identity);
                lWinPoint.transform.parent = transform;
                lWinPoint.transform.localPosition = Vector3.zero;
                var dot = lWinPoint.GetComponent<GateEmissionDot>();
                dot.calculationSpace = Space.Self;
                dot.targetPosition = moneyOffset * stars;
                dot.winPointFactor = (i / 5f) % 1f;
                dot.winPointCircleRadius = winPointCircleRadius;
                dots.Add(dot);
            }
        }

        yield return new WaitForSeconds(purseOpenTime);

        foreach (var dot in dots)
        {
            dot.targetPosition = Vector3.zero;
            dot.speed *= 8;
        }

        yield return new WaitForSeconds(1);

        foreach (var dot in dots)
        {
            Destroy(dot.gameObject);
        }

        coroutineStarted = false;
    }
}
