/*
 * Holds editor-only data per level icon and a call that shows the win point container.
 */
using UnityEngine;
using System;

public partial class LevelIcon : MonoBehaviour {

	public void ActivateWinPointsContainer () {
		winPointsContainer.SetActive(true);
	}

	[Serializable]
	public class EditorInfo {
		public float achievedWinPoints;

		public bool traverseBreakpoint;
	}

	public EditorInfo editorInfo;
}
