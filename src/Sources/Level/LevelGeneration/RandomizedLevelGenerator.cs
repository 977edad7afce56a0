/*
 * At Awake, fills each configured Level that has a parent transform. It places five collectables
 * from a prefab, then adds randomly chosen enemy types until the summed difficulty reaches the
 * level's target. Each element claims a free cell of the level's 10×7 occupancy grid, and that
 * cell maps to a world position. Level owns the grid and element list that LevelElement writes
 * into as it places itself. After all levels are built, Player.instance.Die() is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class RandomizedLevelGenerator : MonoBehaviour
{
    public static RandomizedLevelGenerator instance;

    public Level[] randomLevels;
    public GameObject randomLevel;
    public Resources resources;

    void Awake()
    {
        instance = this;

        foreach (Level level in randomLevels)
        {
            // Levels without a parent are skipped and never set up.
            if (level.parent == null)
            {
                continue;
            }

            // Setup must come first so the element list and occupancy grid exist before anything
            // is placed.
            level.Setup();

            Debug.Log("Generate level " + level.parent);
            GenerateLevel(level);
        }

        Player.instance.Die();
    }

    void GenerateLevel(Level level)
    {
        GameObject collectablesHolder = Instantiate(resources.collectablesPrefab) as GameObject;
        collectablesHolder.transform.parent = level.parent;

        // The collectables prefab must have children named Collectable1 to Collectable5. Each
        // becomes a "Collectable" element and adds that type's difficulty.
        for (int i = 0; i < 5; i++)
        {
            new LevelElement(level, "Collectable", collectablesHolder.transform.FindChild("Collectable" + (i + 1)).gameObject);
        }

        // Each element adds its type's difficulty, and the loop stops at the first total at or
        // above the target. For example, with target 15, collectables at 1 and enemies at 2, five
        // enemies bring the total to 15. Enemy types need positive difficulty for this loop to
        // end.
        while (level.actualDifficulty < level.targetDifficulty)
        {
            new LevelElement(level, GetRandomEnemyType());
        }
    }

    public static LevelElementType GetRandomEnemyType()
    {
        // Filtered on every call; at least one type with enemy set is required.
        List<LevelElementType> enemies = instance.resources.elements.Where(let => let.enemy).ToList();
        return enemies[Random.Range(0, enemies.Count)];
    }

    [System.Serializable]
    public class Level
    {
        public const int gridWidth = 10;
        public const int gridHeight = 7;

        public Transform parent;

        Vector2 _gridSize = new Vector2(gridWidth, gridHeight);
        /// <summary>
        /// Generation adds enemies until actualDifficulty reaches this value.
        /// </summary>
        public float targetDifficulty = 15;

        public List<LevelElement> elements;
        public bool[,] occupiedGrid;

        [HideInInspector]
        public float actualDifficulty;

        public Vector2 GridSize
        {
            get
            {
                return _gridSize;
            }
        }

        public void Setup()
        {
            elements = new List<LevelElement>();
            // Every cell starts unoccupied.
            occupiedGrid = new bool[(int)GridSize.x, (int)GridSize.y];
        }
    }

    [System.Serializable]
    public class Resources
    {
        public GameObject collectablesPrefab;
        public GameObject gatePrefab;
        public LevelElementType[] elements;
    }

    [System.Serializable]
    public class LevelElementType
    {
        public string name;
        public GameObject prefab;
        public float difficulty = 1;
        public bool enemy = true;

        public static LevelElementType GetByName(string typeName)
        {
            // Linear search by name; returns null when nothing matches.
            foreach (LevelElementType let in instance.resources.elements)
            {
                if (typeName == let.name)
                {
                    return let;
                }
            }
            return null;
        }
    }

    public class LevelElement
    {
        LevelElementType type;
        Level level;
        GameObject gameObject;

        Vector2 gridPosition;

        /// <summary>
        /// Instantiates the type's prefab under the level parent; patrol enemies get
        /// manualPathCreation set to false before placement.
        /// </summary>
        public LevelElement(Level level, LevelElementType type)
        {
            Debug.Log("Creating object of type " + type.name, gameObject);

            this.level = level;
            this.type = type;

            gameObject = Instantiate(type.prefab) as GameObject;
            gameObject.transform.parent = level.parent;

            if (gameObject.GetComponent<PatrolEnemy>() != null)
            {
                gameObject.GetComponent<PatrolEnemy>().manualPathCreation = false;
            }

            PlaceObject();
        }

        /// <summary>
        /// Wraps an object that already exists, such as a collectable child, and looks up its type
        /// by name.
        /// </summary>
        public LevelElement(Level level, string typeName, GameObject existingObject)
        {
            this.level = level;
            type = LevelElementType.GetByName(typeName);
            gameObject = existingObject;


            Debug.Log("Creating object of type " + typeName, gameObject);

            PlaceObject();
        }

        /// <summary>
        /// Registers the element and adds its difficulty before choosing a cell.
        /// </summary>
        void PlaceObject()
        {
            level.elements.Add(this);

            Debug.Log("Add difficulty " + type.difficulty);
            level.actualDifficulty += type.difficulty;

            PlaceRandomly();
        }

        /// <summary>
        /// Walks cells 1, 2, … cyclically over 0–69 (70 is the 10×7 cell count) for a random 1–349
        /// steps, skipping occupied cells, so it ends on a free cell. Cell c maps to x = c % 10 and
        /// y = floor(c / 10); for example 23 gives (3, 2). At least one free cell must remain, or
        /// the inner loop never ends.
        /// </summary>
        void PlaceRandomly()
        {
            const int attempts = 70;

            //Picking random position to start looking
            int randomPick = Random.Range(1, attempts * 5);

            int currentPick = 0;

            for (int i = 0; i < randomPick; i++)
            {
                currentPick = (currentPick + 1) % attempts;

                while (level.occupiedGrid[currentPick % (int)level.GridSize.x, Mathf.FloorToInt(currentPick / (float)level.GridSize.x)])
                {
                    currentPick = (currentPick + 1) % attempts;
                }
            }

            gridPosition = new Vector2(
                (currentPick % level.GridSize.x),
                Mathf.FloorToInt(currentPick / (float)level.GridSize.x)
                );

            // Marks the cell so later elements skip it.
            level.occupiedGrid[(int)gridPosition.x, (int)gridPosition.y] = true;

            ApplyGridPosition();
        }

        void ApplyGridPosition()
        {
            // World position is (x - 5, y - 3.5) * 4, so cell (3, 2) goes to (-8, -6). x spans -20
            // to 16 and y spans -14 to 10.
            gameObject.transform.position = new Vector2(gridPosition.x - 5, gridPosition.y - 3.5f) * 4;
        }
    }
}
