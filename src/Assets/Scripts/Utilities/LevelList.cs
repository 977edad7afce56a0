/*
 * Holds the inspector-assigned level objects. On Awake it copies those tagged Level into
 * activeLevels for use during play, and the first instance to wake becomes the singleton.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelList : MonoBehaviour
{
    public static LevelList instance;
    public List<GameObject> levels = new List<GameObject>(); //inspector
    [HideInInspector] public List<GameObject> activeLevels = new List<GameObject>(); //hidden, used in the game

    void Awake()
    {
        if (!instance)
        {
            instance = this;
        }

        foreach (GameObject level in levels)
        {
            // Levels with any other tag, such as LevelInactive, are left out.
            if (level.tag == Tags.Level)
                activeLevels.Add(level);
        }

    }


}
