/*
 * Represents a world on the map and loads its scene by build index. Static state tracks unlocked
 * world ids across scenes, with MaxWorld the highest. Start enables the icon's collider only when
 * its world is unlocked. LoadWorld saves the current camera zoom and position to
 * SceneIndependentSettings, unlocks the world, then loads its scene asynchronously.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldIcon : MonoBehaviour
{
    public bool IsCurrentWorld
    {
        get
        {
            return worldId == SceneManager.GetActiveScene().buildIndex;
        }
    }

    public int worldId = 1;

    void Start()
    {
        GetComponent<Collider2D>().enabled = UnlockedWorlds.Contains(worldId);
    }

    public void LoadWorld()
    {
        if (worldId != SceneManager.GetActiveScene().buildIndex)
        {
            SceneIndependentSettings.initialCameraZoomFactor = LevelSelectionCreator.Instance.CameraZoomFactor;
            SceneIndependentSettings.initialCameraPosition = LevelSelectionCreator.Instance.CurrentCameraPosition;
            LoadWorld(worldId);
        }
    }

    public static void ClearUnlockedWorlds()
    {
        if (_unlockedWorlds != null)
        {
            _unlockedWorlds.Clear();
            UpdateMaxWorld();
        }
    }

    public static void LoadWorld(int id)
    {
        AddUnlockedWorld(id);
        SceneManager.LoadSceneAsync(id);
    }

    public static int MaxWorld
    {
        get;
        private set;
    }

    static List<int> _unlockedWorlds = null;

    /// <summary>
    /// The list is created on first read; assigning one recomputes MaxWorld, which sorts it in
    /// place.
    /// </summary>
    public static List<int> UnlockedWorlds
    {
        get
        {
            if (_unlockedWorlds == null)
            {
                _unlockedWorlds = new List<int>();
                UpdateMaxWorld();
            }
            return _unlockedWorlds;
        }
        set
        {
            _unlockedWorlds = value;
            UpdateMaxWorld();
        }
    }

    public static void AddUnlockedWorld(int id)
    {
        if (!UnlockedWorlds.Contains(id))
        {
            UnlockedWorlds.Add(id);
            UpdateMaxWorld();
        }
    }

    /// <summary>
    /// MaxWorld is 1 when nothing is unlocked; otherwise the list is sorted and its last entry
    /// taken, so {3, 1, 2} becomes {1, 2, 3} and MaxWorld 3.
    /// </summary>
    public static void UpdateMaxWorld()
    {
        if (_unlockedWorlds == null || _unlockedWorlds.Count == 0)
        {
            MaxWorld = 1;
            return;
        }

        UnlockedWorlds.Sort();
        MaxWorld = UnlockedWorlds[UnlockedWorlds.Count - 1];
    }

    public static void Setup()
    {
        AddUnlockedWorld(SceneManager.GetActiveScene().buildIndex);
    }
}
