/*
 * Draws a stretched quad between two GameObjects, a and b. Whenever either end moves, LateUpdate
 * moves the quad to their midpoint, turns it toward b, and sets its x scale and texture tiling
 * from the distance. Its alpha comes from one of several sources: a fade-in timer, the game's
 * transparency (chosen by dependOnGameSpeed), the parent sprite, or a fade-out begun by
 * FadeOutAndDestroy. The object destroys itself when that fade-out ends or when either end is
 * gone. The texture offset scrolls to show flow, and ApplySharedMaterial can swap in a common
 * material, optionally cross-fading to it. ScaleLine multiplies width, end insets and tiling
 * length by one zoom factor.
 */
using UnityEngine;
using System;
using System.Linq;

public class ConnectionLine : MonoBehaviour {
	/// <summary>
	/// Seconds the cross-fade to the shared material lasts when ApplySharedMaterial is not
	/// immediate.
	/// </summary>
	private const float transitionToSharedMaterialDuration = 3;
	/// <summary>
	/// Texture offset units scrolled per second; offsets wrap modulo 1, so 0.5 gives one full cycle
	/// every two seconds.
	/// </summary>
	public const float flowSpeed = 0.5f;

	/// <summary>
	/// Added to the midpoint after it is flattened to a Vector2, so the line's z comes only from
	/// this offset.
	/// </summary>
	public Vector3 zOffset = new Vector3(0, 0, 2);
	public Material sharedMaterial;
	public Material interpolationMaterial;
	private static Material staticSharedMaterial;
	public GameObject a;
	public GameObject b;
	/// <summary>
	/// True once the renderer shows sharedMaterial. LateUpdate clears it whenever it writes a new
	/// alpha through the per-renderer material, and Update only scrolls while it is false.
	/// </summary>
	private bool usesSharedMaterial;

	private GameObject pathBuildingEffect;
	public GameObject pathBuildingEffectPrefab;

	/// <summary>
	/// Seconds accumulated in LateUpdate on the clock chosen by dependOnGameSpeed; divided by
	/// fadeInDuration to give the fade-in alpha.
	/// </summary>
	private float timeAlive;
	public float fadeInDuration = 1;

	/// <summary>
	/// Only the value -1 is tested: it makes the line opaque from the start. Any other value keeps
	/// the fade-in, which is measured from creation.
	/// </summary>
	public float fadeInAfterSeconds;
	public DependOnGameSpeed dependOnGameSpeed;
	private float transparencyLastFrame = 1;
	public bool applyParentTransparency;

	/// <summary>
	/// Starts at -1 so the first SetLength call is not skipped as unchanged.
	/// </summary>
	private float currentTiling = -1;
	
	public float initialWidth = 0.3f;
	public float lengthMultiplicator = 4;
	/// <summary>
	/// Unscaled tiling length captured in Awake; ScaleLine multiplies it by the zoom factor into
	/// lengthMultiplicator.
	/// </summary>
	private float initialLengthMultiplicator = 4;
	
	public float fadeOutDuration = 0.5f;
	
	private float currentLength;
	
	/// <summary>
	/// Endpoints from the last re-layout; geometry is rebuilt only when one of them differs.
	/// </summary>
	private Vector3 posALastFrame;
	private Vector3 posBLastFrame;

	public bool useInstanceMaterial;
	private bool customMaterialCreated;

	private Vector3 currentPosB;
	/// <summary>
	/// Orthographic width recorded on the first zoom-dependent LateUpdate; later widths are divided
	/// by it to get the scale factor.
	/// </summary>
	private float initialScale;
	public bool lineWidthDependingOnCameraZoom;

	/// <summary>
	/// Saves the inspector length multiplier before any scaling and applies the initial width at
	/// factor 1. It also copies the shared material's offset so that a later switch to it does not
	/// jump.
	/// </summary>
	void Awake() {
		initialLengthMultiplicator = lengthMultiplicator;
		SetWidth(initialWidth);
		ScaleLine(1);

		if(sharedMaterial)
			GetComponent<Renderer>().material.mainTextureOffset = sharedMaterial.mainTextureOffset;
	}

	/// <summary>
	/// Does nothing without a shared material. If the line is not sharing yet, it refreshes the
	/// length and then either swaps the material at once or installs interpolationMaterial. In the
	/// second case, the progress callback writes _Interpolate and keeps both texture offsets on the
	/// shared material's offset, and the completion callback installs sharedMaterial.
	/// </summary>
	public void ApplySharedMaterial(bool immediately = true) {
		if (!sharedMaterial)
			return;
		if (!usesSharedMaterial) {
			SetLength(currentLength, true);

			if (!immediately) {
				GetComponent<Renderer>().material = interpolationMaterial;
				StartCoroutine(Utility.ProgressOverTime(delegate(float progress) {
					GetComponent<Renderer>().material.SetFloat("_Interpolate", progress);
					GetComponent<Renderer>().material.mainTextureOffset = sharedMaterial.mainTextureOffset;
					GetComponent<Renderer>().material.SetTextureOffset("_SecondTex", sharedMaterial.mainTextureOffset);
				}, transitionToSharedMaterialDuration, 0, delegate {
					GetComponent<Renderer>().material = sharedMaterial;
				}));
			} else {
				GetComponent<Renderer>().material = sharedMaterial;
			}
		}
		usesSharedMaterial = true;
		// Resetting this to 1 means the next LateUpdate writes a colour, and so ends sharing, only
		// if it computes an alpha other than opaque.
		this.transparencyLastFrame = 1;
	}

	/// <summary>
	/// Stores the ends, fade mode and insets, then rescales at factor 1 so the insets take effect.
	/// It runs LateUpdate directly to lay the line out at once. Without a shared material, the
	/// line's own material becomes the shared one, renamed and forced to alpha 1.
	/// </summary>
	public void Initialize(GameObject a, GameObject b, float fadeInAfterSeconds = -1, float distanceA = 0, float distanceB = 0) {
		this.a = a;
		this.b = b;
		this.fadeInAfterSeconds = fadeInAfterSeconds;
		this.targetDistanceA = distanceA;
		this.targetDistanceB = distanceB;
		ScaleLine(1);

		LateUpdate();
		if (!sharedMaterial) {
			sharedMaterial = GetComponent<Renderer>().material;
			sharedMaterial.name = sharedMaterial.name.ConvertToSharedMaterialName();
			sharedMaterial.color = new Color(sharedMaterial.color.r, sharedMaterial.color.g, sharedMaterial.color.b, 1);
		}
	}

	/// <summary>
	/// Recomputed from the current transforms and insets rather than read from the cached
	/// currentLength.
	/// </summary>
	public float Length {
		get {
			Vector3 posA, posB;
			CalculatePosition(out posA, out posB);
			return Vector3.Distance(posA, posB);
		}
	}

	/// <summary>
	/// Unless sharing, reveals the line through the shader's _CutOff as 1 - progress. It also moves
	/// a particle effect, created and parented on first use, to posA + (posB - posA)·progress; for
	/// example, 0.25 puts it a quarter of the way from a. At progress 1 or more, emission is set to
	/// 0 and the effect is destroyed 5 seconds later, so existing particles stay visible until
	/// then.
	/// </summary>
	public void SetPathProgress(float progress) {
		if(!usesSharedMaterial)
			GetComponent<Renderer>().material.SetFloat("_CutOff", 1 - progress);
		if (!pathBuildingEffect && pathBuildingEffectPrefab) {
			pathBuildingEffect = (GameObject) GameObject.Instantiate(pathBuildingEffectPrefab.gameObject);
			pathBuildingEffect.transform.parent = this.transform;
		}
		if (pathBuildingEffect) {
			Vector3 posA, posB;
			CalculatePosition(out posA, out posB);
			Vector3 position = posA + (posB - posA) * progress;
			pathBuildingEffect.transform.position = position;

			if (progress >= 1) {
				Destroy(pathBuildingEffect.gameObject, 5);
				pathBuildingEffect.GetComponentsInChildren<ParticleSystem>().ToList().ForEach(p => p.SetEmissionRate(0));
			}
		}
	}

	/// <summary>
	/// Width is the y scale. An initialWidth of 0 adopts the first width passed in.
	/// </summary>
	public void SetWidth(float width) {
		if (initialWidth == 0) {
			initialWidth = width;
		}
		transform.localScale = new Vector2(transform.localScale.x, width);
	}
	
	void OnDrawGizmos() {
		if(a && b) {
			Vector3 posA, posB;
			CalculatePosition(out posA, out posB);
			Gizmos.DrawLine(posA, posB);
		}
	}
	
	/// <summary>
	/// Runs once per frame, in this order: optional instance-material scroll, fade-in, game
	/// transparency, parent transparency, fade-out, colour write, re-layout, then zoom scaling.
	/// Each later alpha source can override the earlier ones.
	/// </summary>
	void LateUpdate() {
		if (useInstanceMaterial) {
			if (!customMaterialCreated) {
				customMaterialCreated = true;
				// The instance copy is made once, from sharedMaterial, and its current alpha is
				// taken as last frame's so no colour is written needlessly.
				GetComponent<Renderer>().material = new Material(sharedMaterial);
				transparencyLastFrame = GetComponent<Renderer>().material.color.a;
			}

			float deltaTime = Time.deltaTime;
			if (dependOnGameSpeed == DependOnGameSpeed.Depend)
				deltaTime = MainScript.instance.CurrentDeltaTime;
			if (dependOnGameSpeed == DependOnGameSpeed.Reverse)
				deltaTime = Time.deltaTime - MainScript.instance.CurrentDeltaTime;
			
			GetComponent<Renderer>().material.mainTextureOffset = new Vector2((GetComponent<Renderer>().material.mainTextureOffset.x + ConnectionLine.flowSpeed * deltaTime) % 1, 0);
		}

		if(dependOnGameSpeed == DependOnGameSpeed.Depend)
			timeAlive += MainScript.instance.CurrentDeltaTime;
		else if (dependOnGameSpeed == DependOnGameSpeed.Reverse)
			timeAlive += (Time.deltaTime - MainScript.instance.CurrentDeltaTime);
		else if (dependOnGameSpeed == DependOnGameSpeed.None)
			timeAlive += Time.deltaTime;

		// For example, fadeInDuration 1 and timeAlive 0.4 give alpha 0.4.
		float transparency = Mathf.Clamp(timeAlive / fadeInDuration, 0, 1);
		if(fadeInAfterSeconds == -1)
			transparency = 1;
		
		// Under None the fade-in result is discarded and the line is fully opaque.
		if(dependOnGameSpeed == DependOnGameSpeed.Depend)
			transparency = Mathf.Min(transparency, MainScript.instance.GameTransparency);
		else if(dependOnGameSpeed == DependOnGameSpeed.Reverse)
			transparency = Mathf.Min(transparency, 1 - MainScript.instance.GameTransparency);
		else if (dependOnGameSpeed == DependOnGameSpeed.None)
			transparency = 1;
		
		// Replaces everything above with the parent sprite's alpha, or 0 when that sprite is
		// disabled; a parent with a SpriteRenderer is required.
		if(applyParentTransparency) {
			if(!transform.parent.GetComponent<SpriteRenderer>().enabled){
				transparency = 0;
			} else {
				transparency = transform.parent.GetComponent<SpriteRenderer>().material.color.a;
			}
		}
		
		// A zero fadeOutStart means no fade-out. Otherwise alpha falls linearly: 0.25 s into a 0.5
		// s fade gives 0.5, and the object is destroyed once alpha reaches 0.
		if(fadeOutStart != 0) {
			float timeSinceFadeOutStarted = Time.time - fadeOutStart;
			float progress = timeSinceFadeOutStarted / fadeOutDuration;
			transparency = Mathf.Max(1 - progress, 0);
			if(transparency == 0) {
				Destroy(gameObject);
			}
		}

		// The colour is written only on change. Going through .material gives this renderer its
		// own material, so sharing ends here.
		if(transparencyLastFrame != transparency) {
			if(usesSharedMaterial)
				Utility.Log("Transparency change after sharing. Old: "+transparencyLastFrame+", new: "+transparency);
			GetComponent<Renderer>().material.color = new Color(
				GetComponent<Renderer>().material.color.r,
				GetComponent<Renderer>().material.color.g,
				GetComponent<Renderer>().material.color.b,
				transparency
			);
			transparencyLastFrame = transparency;
			usesSharedMaterial = false;
		}
		
		if(a && b) {
			Vector3 posA, posB;
			CalculatePosition(out posA, out posB);
			if(posALastFrame != posA || posBLastFrame != posB) {
				// The midpoint is taken as a Vector2, which drops z before zOffset is added.
				Vector2 center = (posB + posA) * 0.5f;
				transform.position = (Vector3)center + zOffset;

				// After LookAt2D toward posB, a -90° turn about z is applied; SetLength then
				// stretches local x to the distance.
				transform.LookAt2D(posB);
				transform.Rotate(new Vector3(0, 0, -90));
				
				currentLength = (posA - posB).magnitude;
				// UVs are rewritten only for instance-material lines.
				SetLength(currentLength, useInstanceMaterial ? true : false);
				
				posALastFrame = posA;
				posBLastFrame = posB;
			}
		} else {
			// Unity's null check is also true for destroyed objects, so the line removes itself
			// when either end is destroyed.
			Destroy(gameObject);
		}
		// The factor is current width over first width; for example, 10 then 20 gives 2, which
		// doubles the width, the insets and the tiling length.
		if (lineWidthDependingOnCameraZoom) {
			if (initialScale == 0) {
				initialScale = MainScript.instance.CurrentOrthographicWidth;
			}
			if (initialWidth != 0) {
				ScaleLine(MainScript.instance.CurrentOrthographicWidth / initialScale);
			}
		}
	}

	/// <summary>
	/// Scrolls this renderer's own material by real time whenever it is not using the shared one.
	/// </summary>
	void Update() {
		if(!usesSharedMaterial) {
			GetComponent<Renderer>().material.mainTextureOffset = new Vector2((GetComponent<Renderer>().material.mainTextureOffset.x + ConnectionLine.flowSpeed * Time.deltaTime) % 1, 0);
		}
	}
	
	/// <summary>
	/// Tiling is length / lengthMultiplicator; for example, 8 / 4 gives 2 repeats, and an unchanged
	/// tiling returns early. The x scale is divided by the parent's x scale so the world length
	/// matches. With updateUVs, every UV whose u is non-zero is set to the tiling, and the others
	/// keep 0.
	/// </summary>
	private void SetLength(float length, bool updateUVs) {
		float newTiling = length / lengthMultiplicator;
		if(currentTiling == newTiling) {
			return;
		}

		float actualLength = length;
		if(transform.parent) {
			actualLength /= transform.parent.localScale.x;	
		}
		
		transform.localScale = new Vector2(actualLength, transform.localScale.y) ;
		
		currentTiling = newTiling;
		if(updateUVs) {
			Mesh mesh = GetComponent<MeshFilter>().mesh;
			Vector2[] uv = new Vector2[mesh.vertices.Length];
			for(int i=0; i<uv.Length; i++){
				Vector2 uv1 = mesh.uv[i];
				if(uv1.x != 0)
					uv[i] = new Vector2(newTiling, mesh.uv[i].y);
				else
					uv[i] = mesh.uv[i];
			}
			mesh.uv = uv;
		}
	}
	/// <summary>
	/// World-space insets by which each end is pulled toward the other; ScaleLine scales them into
	/// the current values.
	/// </summary>
	public float targetDistanceA = 0, targetDistanceB = 0;
	private float currentTargetDistanceA = 0, currentTargetDistanceB = 0;
	
	private void ScaleLine(float factor) {
		SetWidth(initialWidth * factor);
		currentTargetDistanceA = factor * targetDistanceA;
		currentTargetDistanceB = factor * targetDistanceB;
		lengthMultiplicator = factor * initialLengthMultiplicator;
	}
	
	/// <summary>
	/// Time.time when FadeOutAndDestroy was called; 0 means no fade-out.
	/// </summary>
	private float fadeOutStart;
	
	public void FadeOutAndDestroy() {
		fadeOutStart = Time.time;
	}
	
	/// <summary>
	/// Requires both a and b. For example, a at x=0, b at x=10 and insets 1 and 2 give 1 and 8. If
	/// the ends coincide, the normalized difference is zero, so no inset is applied.
	/// </summary>
	public void CalculatePosition(out Vector3 posA, out Vector3 posB) {
		posA = a.transform.position;
		posB = b.transform.position;
		
		Vector3 difference = (b.transform.position - a.transform.position);
		posA = posA + difference.normalized * currentTargetDistanceA;
		posB = posB - difference.normalized * currentTargetDistanceB;
	}
}
