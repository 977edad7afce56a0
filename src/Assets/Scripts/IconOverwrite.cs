/*
 * Holds an icon prefab and logs an error in Awake when none is set.
 */
using UnityEngine;

public class IconOverwrite : MonoBehaviour {

	public GameObject icon;

    void Awake () {
        if(!icon) {
            Utility.LogError("Icon prefab of " + name + " missing!");
        }
    }
}
