using UnityEngine;

// The graphics quality level; effects are reduced below High and mostly off at Low.
public class Quality : MonoBehaviour
{
    public enum Level
    {
        Low = 0,
        Medium = 1,
        High = 2
    }

    public static Quality instance;

    public Level level = Level.High;

    void Awake()
    {
        instance = this;
    }
}
