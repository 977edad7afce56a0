/*
 * Tag strings compared with GameObject.tag, for example CollectableDot in PurseDot and Level in
 * LevelList; "Untagged" is Unity's built-in default tag.
 */
using UnityEngine;

public static class Tags {

	public static string
		Default = "Untagged",
		Level = "Level",
		Collectable = "Collectable",
		TouchText = "TouchText",
		MapLevel = "MapLevel",
		StartArea = "StartArea",
		Waypoint = "Waypoint",
		CollectableDot = "CollectableDot",
		LevelInactive = "LevelInactive",
		Player = "Player",
		WorldIcon = "WorldIcon";

}
