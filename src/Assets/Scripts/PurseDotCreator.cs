/*
 * Singleton that instantiates purse-dot prefabs and tracks them in a list. CreateNewPoint raises
 * Score every time but creates a dot only when the static usePurseDots flag is on. RemoveDots
 * destroys dots from the front of the list, oldest first.
 */
using System.Collections.Generic;
using UnityEngine;

public class PurseDotCreator : MonoBehaviour
{
    public static bool usePurseDots;
    public static PurseDotCreator instance = null;

    void Awake()
    {
        instance = this;
    }

    public GameObject pursePrefab;

    public void RemoveDots(int amount)
    {
        if (PurseDots == null)
            PurseDots = new List<PurseDot>();

        // All or nothing: with fewer dots than requested, nothing is removed and only a warning is
        // logged.
        if (PurseDots.Count >= amount)
        {
            for (int i = 0; i < amount; i++)
                Destroy(PurseDots[i].gameObject);
            // The list is trimmed right away because Destroy takes effect only at the end of the
            // frame.
            PurseDots.RemoveRange(0, amount);
        }
        else Utility.LogWarning("Not enough money!");
    }

    List<PurseDot> _purseDots;
    public List<PurseDot> PurseDots { 
        get {
            if (_purseDots == null) PurseDots = new List<PurseDot>();
            // Every read prunes entries whose objects have been destroyed.
            _purseDots.RemoveAll(o => o == null);
            return _purseDots;
        }
        private set
        {
            _purseDots = value;
        }
    }
    public int Score { get; private set; }

    public GameObject CreateNewPoint(Vector3 pos, Vector3 direction)
    {
        // Counted even when no dot is created.
        Score++;
        if (!usePurseDots)
            return null;

        GameObject currPoint = (GameObject)Instantiate(pursePrefab, pos, Quaternion.identity);
        currPoint.GetComponent<PurseDot>().startDirection = direction;
        PurseDots.Add(currPoint.GetComponent<PurseDot>());
        return currPoint;
    }
}
