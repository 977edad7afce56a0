/*
 * The root XML document of the save file: settings plus the entry list, written as
 * SaveEntryContainer with entries under SaveEntries/SaveEntry. Save serializes and writes through
 * Storage. Load reads through Storage and returns defaults when the file is missing, and
 * LoadFromText does the same when parsing throws a SystemException, so callers cannot tell a
 * corrupt file from a missing one.
 */
using UnityEngine;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Text;
using System.Collections.Generic;

[XmlRoot("SaveEntryContainer")]
public class XMLSaveEntryContainer {
	public string lastPlayedLevelIdVersionNumber;
	/// <summary>
	/// Set to the current version on construction; loading replaces it with the stored value, which
	/// LoadXML compares.
	/// </summary>
	public string versionNumber;

	public bool soundActivated = true;
	public VibrationStrength vibrationStrength = VibrationStrength.Low;
	public bool offsetActivated = false;

	public int lastPlayedLevelId = -1;

	/// <summary>
	/// Set during Save in a demo build and kept from then on.
	/// </summary>
	public bool playedDemo = false;

    [XmlArray("SaveEntries")]
    [XmlArrayItem("SaveEntry")]
    public List<XMLSaveEntry> saveEntries = new List<XMLSaveEntry>();

    public bool piracyChecked = false;
    public bool flipJoysticks = false;
	public XMLSaveEntryContainer() {
		versionNumber = VersionNumber.Version;
	}

    public void AddEntry(XMLSaveEntry entry) {
        if (entry != null) {
            saveEntries.Add(entry);
        }
        else {
            Debug.LogWarning("Trying to add null entry");
        }
    }

    public string Serialize() {
        var serializer = new XmlSerializer(typeof(XMLSaveEntryContainer));
        // UTF8Encoding(false) leaves out the byte-order mark in the XML text.
        var xmlWriterSettings = new XmlWriterSettings() { Encoding = new UTF8Encoding(false) };
        using (var memoryStream = new MemoryStream()) {
        using (var writer = XmlWriter.Create(memoryStream, xmlWriterSettings)) {
            serializer.Serialize(writer, this);
            return System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
        }
        }
    }

    public void Save(string path) {
        if (LevelIcon.IsDemoBuild)
        {
            // Set before serializing so the flag is written into this save.
            playedDemo = true;
        }
        Storage.WriteAllText(path, Serialize());
    }

    public static XMLSaveEntryContainer Load(string path) {
        if (!Storage.Exists(path)) {
            return new XMLSaveEntryContainer();
        }
        string text = Storage.ReadAllText(path);
        return LoadFromText(text);
    }

    public static XMLSaveEntryContainer LoadFromText(string text) {
		try {
	        var serializer = new XmlSerializer(typeof(XMLSaveEntryContainer));
	        // With a null XmlResolver, external entity and DTD references are not resolved.
	        var readerSettings = new XmlReaderSettings() { XmlResolver = null };
	        return serializer.Deserialize(XmlReader.Create(new System.IO.StringReader(text), readerSettings)) as XMLSaveEntryContainer;
		}
		catch (System.SystemException e) {
			Debug.Log("Catching exception " + e + ": " + text);
			return new XMLSaveEntryContainer();
		}
    }
}
