/*
 * After each frame's updates, copies the model sprite's alpha onto this object's CanvasGroup.
 */
using UnityEngine;

public class CanvasTransparencyAdopter : MonoBehaviour {
	public SpriteRenderer model;
	CanvasGroup cg;
	
	void LateUpdate() {
		if (!cg)
		{
			cg = GetComponent<CanvasGroup>();
		}
		
		cg.alpha = model.color.a;
	}
}
