/*
 * Gives static access to one in-memory XMLSaveEntryContainer that holds level results and
 * settings. LoadXML fills it from the levels file, makes a backup when the stored version differs
 * and removes duplicate entries. Most properties read or write that container directly and throw
 * if LoadXML has not run yet; OffsetActivated, FlipJoysticks and the lookups fall back instead.
 * Setters change only memory, and the file is rewritten only by Save, DeleteSaves or LoadXML.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

public static class SaveAndLoad {

	/// <summary>
	/// The static constructor replaces this file name with a full path under the persistent data
	/// folder.
	/// </summary>
	public static string backupPath = "levels-backup.xml";

	private enum BackupMode {
		CreateBackup = 0,
		ReadFromBackup = 1
	}
	/// <summary>
	/// No code in this class reassigns it, so LoadXML always takes the create-backup branch and
	/// never restores from the backup.
	/// </summary>
	private static BackupMode backupMode = BackupMode.CreateBackup;

	static SaveAndLoad() {
		backupPath = Application.persistentDataPath + "/levels-backup.xml";
	}

    public static string levelPath {
        get {
            string path = Application.persistentDataPath;
            // Demo builds use a fixed Android app data folder, but only when a levels.xml already
            // exists there; otherwise the persistent data path is used.
            if (LevelIcon.IsDemoBuild)
            {

                string androidDataPath = "/data/data/com.MelreriaGmbH.Ellipsis/files";
                if (System.IO.File.Exists(androidDataPath + "/levels.xml"))
                {
                    path = androidDataPath;
                }
            }
            return path + "/levels.xml";
        }
    }


    static XMLSaveEntryContainer xml;
    public static void LoadXML() {
        if (backupMode == BackupMode.ReadFromBackup && File.Exists(backupPath)) {
            Debug.Log ("Read from backup");
            File.Copy (backupPath, levelPath, true);
        }
        xml = new XMLSaveEntryContainer();

        // Load returns a default container when the file is missing or fails to parse, so the
        // lines that follow work on either the stored data or the defaults.
        xml = XMLSaveEntryContainer.Load(levelPath);

        var version = VersionNumber.Version;
        // If the stored version is "1.2" and the current one is "1.3", the old content is first
        // written to the backup, then stamped "1.3" and written back to levelPath.
        if (xml.versionNumber != version && backupMode == BackupMode.CreateBackup) {

            Debug.Log(xml.versionNumber + " differs from current saves version number " + version + ". Creating backup.");
			xml.Save(backupPath);
			xml.versionNumber = version;
			xml.Save(levelPath);

        }
		int count = xml.saveEntries.Count;
		// Entries are grouped by GetHashCode, which is built from the main build number and the
		// level id, and the first entry in file order is kept. Two entries for level 7 under the
		// same main build therefore become one.
		xml.saveEntries = xml.saveEntries.GroupBy(save => save.GetHashCode()).Select(group => group.First()).ToList();
		int newCount = xml.saveEntries.Count;
		// The file is rewritten only when something was removed, and the whole XML goes to the
		// error log so the duplicates can be inspected.
		if (newCount < count) {
			Debug.LogError("There have been duplicate entries in the save: " + xml.Serialize());
			xml.Save(levelPath);
		}
        // Applies the loaded vibration setting to HapticFeedback at once.
        HapticFeedback.vibrationStrength = xml.vibrationStrength;
    }

    public static List<XMLSaveEntry> SaveEntries {
        get {
			if (xml != null && xml.saveEntries != null) {
				// Returns a new filtered list holding only finished levels whose version matches
				// the current main build, so adding to it does not change the save.
				return xml.saveEntries.Where( s => s != null && VersionNumber.EqualsMainBuildNumber(s.versionNumber) && s.LevelFinished ).ToList();
            }
            return new List<XMLSaveEntry>();
        }
    }

    public static VibrationStrength VibrationStrength {
        get {
            // Throws a NullReferenceException if read before LoadXML; SoundActivated,
            // PiracyChecked and both LastPlayed properties behave the same way.
            return xml.vibrationStrength;
        }
        set {
            xml.vibrationStrength = value;
        }
    }

    public static bool SoundActivated {
        get {
            return xml.soundActivated;
        }
        set {
            xml.soundActivated = value;
        }
    }

    public static bool OffsetActivated {
        get {
            // Reads false and drops writes until a container is loaded.
            if (xml != null) {
                return xml.offsetActivated;
            }
            return false;
        }
        set {
			if (xml != null) {
                xml.offsetActivated = value;
			}
        }
    }

    public static bool FlipJoysticks {
        get {
            if (xml != null) {
                return xml.flipJoysticks;
            }
            return false;
        }
        set {
            if (xml != null) {
                xml.flipJoysticks = value;
            }
        }
    }
    
    public static bool PiracyChecked {
        get {
            return xml.piracyChecked;
        }
        set {
            xml.piracyChecked = value;
        }
    }

	public static int LastPlayedLevelId {
		get {
			return xml.lastPlayedLevelId;
		}
		set {
			xml.lastPlayedLevelId = value;
		}
	}

	public static string LastPlayedLevelIdVersionNumber {
		get {
			return xml.lastPlayedLevelIdVersionNumber;
		}
		set {
			xml.lastPlayedLevelIdVersionNumber = value;
		}
	}



	public static void UnlockAllSavedLevels() {
		if (xml == null) {
			LoadXML();
		}
		if (xml == null || xml.saveEntries == null) {
			return;
		}

		// Only finished entries from the current main build are shown as Finished; ids with no
		// matching level icon are skipped.
		foreach (XMLSaveEntry entry in SaveEntries) {
			if (LevelSelectionCreator.Instance.levelIcons.ContainsKey(entry.id)) {
				LevelSelectionCreator.Instance.levelIcons[entry.id].SetIconState(IconState.Finished, true);
                LevelSelectionCreator.Instance.levelIcons[entry.id].SetAsFadedIn(false);
			}
		}
	}

	public static void UnlockAllWorlds() {
		if (xml == null) {
			LoadXML();
		}
		// The result is always an empty UnlockedWorlds list, either newly made or cleared.
		if (WorldIcon.UnlockedWorlds == null) {
			WorldIcon.UnlockedWorlds = new List<int>();
		} else {
			WorldIcon.UnlockedWorlds.Clear();
		}
	}

	public static void DeleteSaves() {
        // Replaces every entry and every setting with defaults and overwrites the file at once.
        xml = new XMLSaveEntryContainer();
		xml.Save(levelPath);

		SaveICloud();
	}

    public static void Save() {
        xml.Save(levelPath);


		SaveICloud();
    }

    public static XMLSaveEntry GetSaveEntry(int levelInstanceId, bool includeUnbeatenLevels = false) {
		if (xml == null || xml.saveEntries == null) {
			return null;
		}
		// Unfinished entries (winPoints -1) are found only when includeUnbeatenLevels is true;
		// entries from another main build are never returned.
		return xml.saveEntries.FirstOrDefault(save => VersionNumber.EqualsMainBuildNumber(save.versionNumber) && save.id == levelInstanceId && (save.LevelFinished || includeUnbeatenLevels));
    }

    public static XMLSaveEntry GetOrCreateSaveEntry(int levelInstanceId) {
        var result = GetSaveEntry(levelInstanceId, true);
        // A null result here also happens when xml is unloaded, and then xml.saveEntries throws. A
        // new entry stays in memory until Save.
        if (result == null) {
            result = new XMLSaveEntry(levelInstanceId);
            xml.saveEntries.Add(result);
        }
        return result;
    }

	private static void SaveICloud() {
	}

}
