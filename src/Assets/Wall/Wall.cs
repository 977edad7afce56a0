/*
 * Builds a wall from tile prefabs sized to the object's x scale and keeps the tiles in step with
 * the root sprite's material and alpha. RecreateWall rounds the x scale to a whole multiple of y,
 * deletes old children and circle colliders, then spawns a centre tile, mirrored tile pairs,
 * optional end pieces and lens-flare placements, and sizes the colliders. OnDrawGizmos starts this
 * rebuild when the scale ratio is fractional. At runtime the tiles take the root's shared material
 * in Start and copy its alpha whenever it changes, and collisions trigger a sound and a glow.
 */
using UnityEngine;
using System.Collections.Generic;

public class Wall : MonoBehaviour{

	[System.Serializable]
	public class WallInternals{
		public Vector3 internalOffset;
		public GameObject middleSection;
		public GameObject leftSection;
		public GameObject rightSection;
		/// <summary>
		/// endsOffset is extra distance, in segments, between the last middle tile and each end
		/// piece.
		/// </summary>
		public float endsOffset = 1f;
		/// <summary>
		/// segmentSize is the local tile spacing before tileScale is applied.
		/// </summary>
		public float segmentSize = 2f;
	}

	[SerializeField]
	public WallInternals internals;

	public bool rotateLeftEnd = false;

	public bool hasEndings = true;

	[SerializeField]
	public bool snapToGrid = false;

	/// <summary>
	/// The number of tile steps on each side counting the centre, so RecreateWall places 2 *
	/// segments - 1 middle tiles.
	/// </summary>
	int segments = 3;


	int lastXScale;
	float lastXFloatScale;
	/// <summary>
	/// -1 makes the first LateUpdate push the alpha to all tiles.
	/// </summary>
	float transparencyLastFrame = -1;

	SpriteRenderer renderer2D;

	void OnDrawGizmos(){
		// A fractional part of x/y between 0.001 and 0.999 means a non-whole ratio. The rebuild
		// happens only when x matches the previous gizmo pass, i.e. once scaling has paused.
		if(transform.localScale.x / transform.localScale.y % 1 > 0.001f){
			if(transform.localScale.x / transform.localScale.y % 1 < 0.999f){
				if(lastXFloatScale == transform.localScale.x){
					RecreateWall();
				}
			}
		}
		lastXFloatScale = transform.localScale.x;
		if(GetComponent<BoxCollider2D>()){
			Gizmos.matrix =  transform.localToWorldMatrix;
			Gizmos.color = new Color(1,1,1,0);
			Gizmos.DrawCube(Vector3.zero, GetComponent<BoxCollider2D>().size);
		}
	}

	void Start(){
		renderer2D = GetComponent<SpriteRenderer>();
		renderer2D.ApplySharedMaterial();
		ApplySharedMaterial();
	}

	List<SpriteRenderer> _wallTiles;
	/// <summary>
	/// Filled on first use from the direct children only, so children added later are not included
	/// while the list exists. An entry is null for a child without a SpriteRenderer, hence the null
	/// checks in the users.
	/// </summary>
	List<SpriteRenderer> WallTiles{
		get{
			if(_wallTiles == null){
				_wallTiles = new List<SpriteRenderer>();
				foreach(Transform tf in transform){
					SpriteRenderer sr = tf.GetComponent<SpriteRenderer>();
					_wallTiles.Add(sr);
				}
			}
			return _wallTiles;
		}
	}

	public void ApplySharedMaterial(){
		SpriteRenderer sourceRenderer = GetComponent<SpriteRenderer>();
		foreach(SpriteRenderer renderer in WallTiles){
			if(renderer){
				// Children on layer 17 keep their own material and enabled state.
				if(renderer.gameObject.layer != 17){
					renderer.sharedMaterial = sourceRenderer.sharedMaterial;
					renderer.enabled = true;
				}
			}
		}
	}

	public void UpdateTransparency(float value){
		foreach(SpriteRenderer renderer in WallTiles)
			if(renderer){
				Color col = renderer.color;
				col.a = value;
				renderer.color = col;
			}
	}

	void LateUpdate(){
		float newValue = renderer2D.color.a;
		// Alpha goes to the tiles only in frames where the root sprite's alpha changed.
		if(newValue != transparencyLastFrame){
			UpdateTransparency(newValue);
			transparencyLastFrame = newValue;
		}
	}

	void OnCollisionEnter2D(Collision2D c){
		if(c.gameObject.tag == Tags.Player){
			// The sound is skipped while this renderer is listed in Extensions2D.glowingRenderers.
			// The glow below starts on a collision with any object, not only the player.
			if(!Extensions2D.glowingRenderers.Contains(GetComponent<SpriteRenderer>()))
				AudioManager.instance.PlaySound3D(SoundEvents.playerCollision, transform.position, false, false);
		}
		StartCoroutine(GetComponent<SpriteRenderer>().Glow(Globals.instance.genericPingDuration, Globals.instance.genericPingCurve));
	}

	public bool addCircularEdgeColliders = true;
	public float segmentColliderOffset = 0.43f;

	public bool hasColliders = true;


	public void DeleteWallObjects(){
		List<Transform> childrenToDelete = new List<Transform>();
		foreach(Transform tf in transform)
			if(tf.tag != "Waypoint")
			   childrenToDelete.Add(tf);

		childrenToDelete.ForEach(delegate(Transform obj) {
			// Destroy is used in play mode and DestroyImmediate in edit mode, where Unity does not
			// allow deferred Destroy.
			if(Application.isPlaying) Destroy(obj.gameObject); else DestroyImmediate(obj.gameObject);
		});
		CircleCollider2D[] circleColliders = GetComponents<CircleCollider2D>();
		foreach(CircleCollider2D ccollider2D in circleColliders){
			if(Application.isPlaying) Destroy(ccollider2D); else DestroyImmediate(ccollider2D);
		}
	}
	
	public void RecreateWall(){
		Utility.Log("Recreating wall!");
		// A scale of (7.3, 2) gives a ratio of 3.65, which rounds to 4, so x becomes 8 and
		// segments becomes 4.
		float roundedTransformScale = Mathf.Round(transform.localScale.x / transform.localScale.y) * transform.localScale.y;
		transform.localScale = new Vector3(roundedTransformScale, transform.localScale.y, transform.localScale.z);
		lastXScale = (int)(transform.localScale.x / transform.localScale.y);
		segments = lastXScale;

		Utility.Log("Recreating wall!");
		DeleteWallObjects();
		// Children scale x by y/x so each tile undoes the parent's stretch; x 8 and y 2 give 0.25.
		// An x scale below 1 truncates to 0 and falls back to 1.
		float tileScale = (1f / transform.localScale.x) * transform.localScale.y;
		if((int)transform.localScale.x == 0){
			tileScale = 1;
		}

		GameObject middleSection = (GameObject)Instantiate(internals.middleSection);
		middleSection.transform.parent = transform;
		middleSection.transform.localPosition = internals.internalOffset;
		middleSection.transform.localRotation = Quaternion.Euler(Vector3.zero);
		middleSection.transform.localScale = new Vector3(tileScale, 1, 1);
		// For i from 1 to segments-1, one tile goes at -i and one at +i segment sizes, so segments
		// 4 gives 7 middle tiles.
		for(int i = 1; i < segments; ++i){
			middleSection = (GameObject)Instantiate(internals.middleSection);
			middleSection.transform.parent = transform;
			middleSection.transform.localPosition = Vector3.zero - new Vector3(i * internals.segmentSize * tileScale, 0) + internals.internalOffset;
			middleSection.transform.localRotation = Quaternion.Euler(Vector3.zero);
			middleSection.transform.localScale = new Vector3(tileScale, 1, 1);

			middleSection = (GameObject)Instantiate(internals.middleSection);
			middleSection.transform.parent = transform;
			middleSection.transform.localPosition = Vector3.zero + new Vector3(i * internals.segmentSize * tileScale, 0) + internals.internalOffset;
			middleSection.transform.localRotation = Quaternion.Euler(Vector3.zero);
			middleSection.transform.localScale = new Vector3(tileScale, 1, 1);
		}

		if(internals.leftSection && hasEndings){
			middleSection = (GameObject)Instantiate(internals.leftSection);
			middleSection.transform.parent = transform;
			// End pieces sit (segments + endsOffset) segment sizes from the centre. Segments 4,
			// endsOffset 1, segmentSize 2 and tileScale 0.25 give x = -2.5 here and +2.5 for the
			// right end.
			middleSection.transform.localPosition = Vector3.zero - new Vector3((segments + internals.endsOffset) * internals.segmentSize * tileScale, 0) + internals.internalOffset;
			middleSection.transform.localRotation = Quaternion.Euler(Vector3.zero);
			if(rotateLeftEnd)
				middleSection.transform.Rotate(new Vector3(0, 0, 180));
			middleSection.transform.localScale = new Vector3(tileScale, 1, 1);
		}

		Transform lensFlare = transform.Find("wall-lens-flare");
		if(lensFlare){
			// The lens flares are existing children found by name, and only their transforms are
			// updated here.
			lensFlare.localScale = new Vector3(tileScale * (segments - 1) * 4 * internals.segmentSize + tileScale, lensFlare.localScale.y, 1);
		}

		Transform leftLensFlare = transform.Find("wall-end-lens-flare-left");
		if(leftLensFlare){
			leftLensFlare.localPosition = Vector3.zero - new Vector3((segments + internals.endsOffset) * internals.segmentSize * tileScale, 0);
			leftLensFlare.localRotation = Quaternion.Euler(Vector3.zero);
			leftLensFlare.localScale = new Vector3(tileScale, 1, 1);
		}

		if(internals.rightSection && hasEndings){
			middleSection = (GameObject)Instantiate(internals.rightSection);
			middleSection.transform.parent = transform;
			middleSection.transform.localPosition = Vector3.zero +  new Vector3((segments + internals.endsOffset) * internals.segmentSize * tileScale, 0) + internals.internalOffset;
			middleSection.transform.localRotation = Quaternion.Euler(Vector3.zero);
			middleSection.transform.localScale = new Vector3(tileScale, 1, 1);
		}

		Transform rightLensFlare = transform.Find("wall-end-lens-flare-right");
		if(rightLensFlare){
			rightLensFlare.localPosition = Vector3.zero +  new Vector3((segments + internals.endsOffset) * internals.segmentSize * tileScale, 0);
			rightLensFlare.localRotation = Quaternion.Euler(new Vector3(0, 0, 180)); // Weird.
			rightLensFlare.localScale = new Vector3(tileScale, 1, 1);
		}

		if(hasColliders){
			BoxCollider2D boxCollider2D = GetComponent<BoxCollider2D>();
			if(boxCollider2D){
				boxCollider2D.enabled = true;
				// Segments 4, offset 0.43, segmentSize 2 and tileScale 0.25 give (4.43 * 4 - 2) *
				// 0.25 = 3.93.
				boxCollider2D.size = new Vector2(((segments + segmentColliderOffset) * 2 * internals.segmentSize - internals.segmentSize) * tileScale, boxCollider2D.size.y);
			}

			// This equals half the box width (1.965 in the example above), so the two circles are
			// centred on the box's ends.
			float colliderOffset = ((segments + segmentColliderOffset) * internals.segmentSize - internals.segmentSize / 2) * tileScale;
			if(addCircularEdgeColliders){
				CircleCollider2D leftCircleCollider = gameObject.AddComponent<CircleCollider2D>();
				leftCircleCollider.radius = 0.786f * tileScale;
				leftCircleCollider.offset = new Vector2(colliderOffset, 0);
				
				CircleCollider2D rightCircleCollider = gameObject.AddComponent<CircleCollider2D>();
				rightCircleCollider.radius = 0.786f * tileScale;
				rightCircleCollider.offset = new Vector2(-colliderOffset, 0);
			}
		}
	}

	/// <summary>
	/// Returns four world-space corners at local x plus or minus a quarter of the x scale and y
	/// plus or minus 0.75, ordered (+x,+y), (-x,+y), (-x,-y), (+x,-y).
	/// </summary>
	public Vector2[] GetGlobalBorderPositions(){
		Vector2[] borderPositions = new Vector2[4];
		borderPositions[0] = transform.TransformPoint(new Vector3(transform.localScale.x * 0.25f, 0.75f, 0));
		borderPositions[1] = transform.TransformPoint(new Vector3(-transform.localScale.x * 0.25f, 0.75f, 0));
		borderPositions[2] = transform.TransformPoint(new Vector3(-transform.localScale.x * 0.25f, -0.75f, 0));
		borderPositions[3] = transform.TransformPoint(new Vector3(transform.localScale.x * 0.25f, -0.75f, 0));
		return borderPositions;
	}
}
