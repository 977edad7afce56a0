using UnityEngine;

// Marks the root object of a level (tag "Level", named like "001__Name"): MainScript.FillLevelList collects the objects
// that carry it, and MainScript.CurrentLevelAttributes returns the current level's one.
public class LevelAttributes : MonoBehaviour
{
}
