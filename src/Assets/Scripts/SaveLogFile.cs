/*
 * Appends one semicolon-separated line per death or win to a text file in the persistent data
 * path. Each line holds the invariant-culture timestamp, user id, level id and type. When an entry
 * is given, it also adds the win points, time and death count.
 */
using UnityEngine;
using System;
using System.Globalization;
using System.IO;

// The offline twin of WebUtility.SendInformationToServer: one line per event in offline_log.txt.
public static class SaveLogFile
{
    public const string fileName = "offline_log.txt";

    public static string FilePath
    {
        get { return Application.persistentDataPath + "/" + fileName; }
    }

    public static void Save()
    {
        Append("DEATH", SaveAndLoad.GetSaveEntry(MainScript.instance.CurrentLevelId, true));
    }

    public static void Save(XMLSaveEntry entry)
    {
        Append("WIN", entry);
    }

    static void Append(string type, XMLSaveEntry entry)
    {
        string line = string.Join(";", DateTime.Now.ToString("s", CultureInfo.InvariantCulture), MainScript.instance.UserId.ToString(),
            MainScript.instance.CurrentLevelId.ToString(), type);
        // A null entry leaves only the four leading fields.
        if (entry != null)
            line += ";" + entry.winPoints + ";" + entry.time.ToString(CultureInfo.InvariantCulture) + ";" + entry.numberOfDeaths;
        File.AppendAllText(FilePath, line + "\n");
    }
}
