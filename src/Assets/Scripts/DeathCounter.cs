/*
 * Totals deaths over saved level entries and the entries of levels loaded now, and makes the two
 * death-count achievements test themselves again.
 */
using System.Collections.Generic;
using System.Linq;

public static class DeathCounter
{
    public static int TotalNumberOfDeaths
    {
        get
        {
            // finished levels of every world, plus the entries (finished or not) of the levels loaded now
            var entries = new HashSet<XMLSaveEntry>(SaveAndLoad.SaveEntries);
            if (MainScript.instance)
            {
                // The current level id is added as well, because it may not be among the loaded
                // levels' keys.
                foreach (int id in MainScript.instance.levels.Keys.Concat(new[] { MainScript.instance.CurrentLevelId }))
                {
                    XMLSaveEntry entry = SaveAndLoad.GetSaveEntry(id, true);
                    // The set counts an entry once only when it is the same object as, or equal
                    // to, one already added.
                    if (entry != null)
                        entries.Add(entry);
                }
            }
            return entries.Sum(entry => entry.numberOfDeaths);
        }
    }

    public static void UpdateGameCenterOnNumberOfDeaths()
    {
        foreach (string id in new[] { GameCenter.ACHIEVEMENT_DIED_HUNDRED_TIMES, GameCenter.ACHIEVEMENT_DIED_THOUSAND_TIMES })
        {
            // An achievement missing from the dictionary is skipped, not created.
            if (GameCenter.achievements.ContainsKey(id))
                GameCenter.achievements[id].Test();
        }
    }
}
