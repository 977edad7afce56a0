/*
 * Checks a level map's unlock graph. CountPlayableLevels walks unlockLevels breadth-first from a
 * start icon to collect every reachable level. Traverse then explores every order of play as
 * separate Path objects; each path earns a fixed number of points per cleared level and spends
 * requiredWinPoints to enter one. It logs an error if any path gets stuck before clearing all
 * reachable levels, and reports results only through the log.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public static class PathTraversal
{
    private static List<Path> paths;
    private static int numberOfLevels;

    public static List<LevelIcon> CountPlayableLevels(LevelIcon start)
    {
        List<LevelIcon> allLevelIcons = new List<LevelIcon>();
        allLevelIcons.Add(start);
        List<LevelIcon> currentLevels = new List<LevelIcon>();
        currentLevels.AddRange(start.unlockLevels);
        while (currentLevels.Count > 0)
        {
            // Nulls in the frontier are dropped before processing, whether they came from
            // start.unlockLevels or from the previous round.
            currentLevels.RemoveAll(o => o == null);
            List<LevelIcon> newLevels = new List<LevelIcon>();
            foreach (LevelIcon li in currentLevels)
            {
                allLevelIcons.Add(li);
                newLevels.AddRange(li.unlockLevels);
            }
            // Dropping icons already collected keeps cycles from looping forever. An icon unlocked
            // by two icons in the same round can still be added twice, which Distinct removes
            // afterwards.
            newLevels.RemoveAll(o => allLevelIcons.Contains(o));
            currentLevels = newLevels;


        }
        allLevelIcons = allLevelIcons.Distinct().ToList();
        numberOfLevels = allLevelIcons.ToList().Count;

        Debug.Log("Total number of levels: " + numberOfLevels);
        return allLevelIcons;
    }

    public static void Traverse(LevelIcon start)
    {
        List<LevelIcon> levelIcons = CountPlayableLevels(start);
        var uniqueLevels = levelIcons.Distinct();
        int allLevels = uniqueLevels.ToList().Count;


        Path initialPath = new Path(null, start);
        paths = new List<Path>();
        paths.Add(initialPath);
        while (paths.Count > 0)
        {
            List<Path> newPaths = new List<Path>();
            foreach (Path p in paths)
            {
                // A path is stuck when no open level is affordable but it has cleared fewer levels
                // than are reachable. A path that has cleared them all yields no new paths and
                // drops out, so the loop ends once every branch is done.
                if (!p.AffordableOpenNodeExists() && p.closedNodes.Count < allLevels)
                {
                    string levelList = string.Empty;
                    foreach (LevelIcon li in p.closedNodes)
                    {
                        levelList += li + "\n";
                    }
                    Debug.LogError("Path could not finish! Showing path: \n" + levelList);

                    levelList = string.Empty;
                    foreach (LevelIcon li in levelIcons.Except(p.closedNodes))
                    {
                        levelList += li + "\n";
                    }
                    Debug.LogError("Missing levels: " + levelList);
                    return;
                }
                else {
                    // Each affordable choice branches into its own path, so the number of paths
                    // can grow combinatorially with the map's size.
                    newPaths.AddRange(p.Step());
                }
            }
            paths.Clear();
            paths = newPaths;
        }
        Debug.Log("All paths could finish all levels!");
    }

    private class Path
    {
        public List<LevelIcon> closedNodes = new List<LevelIcon>();
        public List<LevelIcon> openNodes = new List<LevelIcon>();
        public float currentPoints = 0;
        private const float maxAchievableWinPoints = 4;
        public bool pathFinished;

        /// <summary>
        /// Copies the parent's points and lists so sibling branches never share state, then clears
        /// newIcon on this copy.
        /// </summary>
        public Path(Path currentPath, LevelIcon newIcon)
        {
            if (currentPath != null)
            {
                currentPoints = currentPath.currentPoints;
                closedNodes.AddRange(currentPath.closedNodes);
                openNodes.AddRange(currentPath.openNodes);
            }
            AddUnlocks(newIcon);

        }

        public bool AffordableOpenNodeExists()
        {
            var levelIconsAvailableWithCurrentPoints = openNodes.Where(li => li != null && li.requiredWinPoints <= currentPoints);
            return openNodes.Count > 0 && levelIconsAvailableWithCurrentPoints != null && levelIconsAvailableWithCurrentPoints.ToList().Count > 0;
        }

        public void AddUnlocks(LevelIcon start)
        {
            // Example: a path holding 4 points that clears a level costing 3 ends with 4 - 3 + 4 =
            // 5 points; a start icon costing 0 yields 4.
            currentPoints -= start.requiredWinPoints;
            currentPoints += maxAchievableWinPoints;
            if (start.isFinalLevel)
            {
                pathFinished = true;
            }
            openNodes.Remove(start);
            closedNodes.Add(start);
            foreach (LevelIcon li in start.unlockLevels)
            {
                if (!openNodes.Contains(li) && !closedNodes.Contains(li))
                {
                    openNodes.Add(li);
                }
            }
        }

        public List<Path> Step()
        {
            List<Path> newPaths = new List<Path>();

            openNodes.RemoveAll(o => o == null);
            foreach (LevelIcon li in openNodes)
            {
                // Matches the affordability test in AffordableOpenNodeExists, so a path that
                // passed that check produces at least one branch here.
                if (currentPoints >= li.requiredWinPoints)
                {

                    Path p = new Path(this, li);
                    newPaths.Add(p);
                }
            }
            return newPaths;
        }
    }
}
