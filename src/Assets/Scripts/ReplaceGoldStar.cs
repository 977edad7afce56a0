/*
 * When WinPoint.useNewStars is at least 1, clears this sprite and adds a child copy of the prefab
 * at index useNewStars - 1, so 1 picks the first. The copy keeps the prefab's scale and starts
 * fully transparent.
 */
using UnityEngine;

public class ReplaceGoldStar : MonoBehaviour {
	public GameObject[] replacePrefab;

	void Awake () {
		if (WinPoint.useNewStars > 0) {
			GetComponent<SpriteRenderer>().sprite = null;
			GameObject newObj = (GameObject) Instantiate(replacePrefab[WinPoint.useNewStars - 1]);
			newObj.transform.SetParentAndLocalPosition(transform);
			newObj.transform.localScale = replacePrefab[WinPoint.useNewStars - 1].transform.localScale;
			newObj.GetComponent<SpriteRenderer>().SetTransparency(0);
		}
	} 

}
