/*
 * Records a path as positions, with game time packed into z, and round-trips it through
 * comma-separated text: the level id first, then x,y,t triples written with the invariant culture.
 * GetString ends every value with a comma, and GetRecordFromString stops at the first empty field,
 * which the trailing comma produces.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

public class XMLRecord : XMLSaveAndLoad<XMLRecord> {

    public XMLRecord() {
        // Needs MainScript.instance; GetRecordFromString uses this constructor and then overwrites
        // the level.
        level = MainScript.instance.CurrentLevelId;
    }

    public XMLRecord(int level) {
        this.level = level;
    }

    public int level;
    List<Vector3> positions = new List<Vector3>();
    public List<Vector3> Positions {
        get {
            return positions;
        }
    }
    public void AddPosition(Vector2 position, float gameTime) {

        var pos = (Vector3) position;
        // Game time is stored in z so one Vector3 holds a whole sample.
        pos.z = gameTime;

        positions.Add(pos);
    }
	public string GetString() {
		// Level 3 with one sample (1.5, 2, 0.25) gives "3,1.5,2,0.25," with a trailing comma.
		string str = string.Empty + level + ",";
		foreach (Vector3 pos in positions) {

			str += pos.x.ToString(CultureInfo.InvariantCulture) + ",";
			str += pos.y.ToString(CultureInfo.InvariantCulture) + ",";
			str += pos.z.ToString(CultureInfo.InvariantCulture) + ",";
		}
		return str;
	}
	public static XMLRecord GetRecordFromString(string s) {
		XMLRecord record = new XMLRecord();
		string[] results = s.Split(',');

		float x = 0.0f;
		float y = 0.0f;
		float t = 0.0f;
		record.level = int.Parse(results[0]);
		for (int i = 1; i < results.Length; ++i) {
			if (results[i] == null || results[i] == string.Empty) {
				break;
			}
			// Fields 1, 2 and 3 map through i%3 to x, y and t; a position is added only when t is
			// read, so an incomplete last triple is dropped.
			if (i%3 == 1) {
				x = float.Parse(results[i], CultureInfo.InvariantCulture);
			} else if (i%3 == 2) {
				y = float.Parse(results[i], CultureInfo.InvariantCulture);
			} else if (i%3 == 0) {
				t = float.Parse(results[i], CultureInfo.InvariantCulture);
				record.AddPosition(new Vector2(x, y), t);
			}
		}
		return record;
	}
}
