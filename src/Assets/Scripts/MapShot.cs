/*
 * Moves a sprite along its local up axis at speed units per second and starts a single fade-out
 * once its age passes lifeSpan.
 */
using UnityEngine;

public class MapShot : MonoBehaviour {

	float age = 0;
	public float speed = 20;

	public float fadeOutDuration = 0.5f;
	public float lifeSpan = 3.0f;

	#region Update
	void Update () {
		transform.Translate (new Vector3 (0, Time.deltaTime * speed), Space.Self);
		age += Time.deltaTime;
    // The second check makes this true only on the frame when age crosses lifeSpan.
    if (age > lifeSpan && age - Time.deltaTime <= lifeSpan) {
      StartCoroutine (GetComponent<SpriteRenderer> ().DoFadeOut (fadeOutDuration));
    }
	}
	#endregion
}
