using UnityEngine;

// Marks the root object of a level (tag "Level").
public class LevelAttributes : MonoBehaviour
{
}
