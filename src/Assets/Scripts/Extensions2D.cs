/*
 * Static extension helpers for 2D games: sprite alpha setters and fades, one cached material per
 * name, glow and colour tweens on material copies, z-angle rotation maths with up as the facing
 * axis, and map, screen, level-name and particle utilities. The IEnumerator methods are coroutines
 * that only run once a MonoBehaviour starts them. They advance one frame per yield by
 * Time.deltaTime, or by MainScript.instance.CurrentGameDeltaTime when dependOnGameSpeed is set.
 * They end quietly once their target is destroyed. Two static collections are shared by all
 * callers: sharedMaterials caches material copies, and glowingRenderers keeps glows from
 * overlapping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class Extensions2D
{
    /// <summary>
    /// Shader property names read and written by Glow and DoFadeGlowToColor; the suffix marks the
    /// cached shared-material names.
    /// </summary>
    private const string GlowStrength = "_GlowStrength";
    private const string GlowColor = "_GlowColor";
    private const string SharedSuffix = " (Shared)";

    // One material per name, shared by all renderers that applied it (see ApplySharedMaterial).
    public static Dictionary<string, Material> sharedMaterials = new Dictionary<string, Material>();

    // Renderers whose Glow is running.
    public static HashSet<SpriteRenderer> glowingRenderers = new HashSet<SpriteRenderer>();

    #region Transparency

    /// <summary>
    /// Color is a struct, so it is copied, its alpha edited and written back; RGB stay unchanged.
    /// </summary>
    public static void SetTransparency(this SpriteRenderer renderer, float transparency)
    {
        Color color = renderer.color;
        color.a = transparency;
        renderer.color = color;
    }

    // All sprite renderers of the object and its children.
    public static void SetTransparency(this GameObject obj, float transparency)
    {
        // GetComponentsInChildren includes the object's own renderer and, by default, only active
        // children.
        foreach (SpriteRenderer renderer in obj.GetComponentsInChildren<SpriteRenderer>())
            renderer.SetTransparency(transparency);
    }

    public static float GetTransparency(this SpriteRenderer renderer)
    {
        return renderer.color.a;
    }

    // The sprite renderers below the object (not its own).
    public static void SetRendererTransparencyOfChildren(this GameObject obj, float transparency)
    {
        foreach (SpriteRenderer renderer in obj.GetComponentsInChildren<SpriteRenderer>())
        {
            // GetComponentsInChildren also returns the object's own renderer, which is filtered
            // out here.
            if (renderer.gameObject != obj)
                renderer.SetTransparency(transparency);
        }
    }

    // Transparency of the nearest ancestor with a sprite renderer (1 if there is none).
    public static float GetParentTransparency(this GameObject obj)
    {
        // Starts at the parent, so the object's own renderer is ignored; the loop ends when t
        // becomes null above the root.
        for (Transform t = obj.transform.parent; t; t = t.parent)
        {
            SpriteRenderer renderer = t.GetComponent<SpriteRenderer>();
            if (renderer)
                return renderer.color.a;
        }
        return 1f;
    }

    // Takes the transparency of the ancestor hierarchy levels up, times multiplicator (reversed: 1 - it).
    public static void ApplyParentTransparency(this SpriteRenderer renderer, float multiplicator, int hierarchy, bool reverse)
    {
        // Climbs at most hierarchy levels and stops early at the root; hierarchy 0 reads the
        // renderer's own object, and hierarchy 3 on an object two levels deep reads the root.
        Transform ancestor = renderer.transform;
        for (int i = 0; i < hierarchy && ancestor.parent; i++)
            ancestor = ancestor.parent;

        SpriteRenderer source = ancestor.GetComponent<SpriteRenderer>();
        // An ancestor without a renderer counts as opaque. For example, ancestor alpha 0.8 with
        // reverse and multiplicator 0.5 gives (1 - 0.8) * 0.5 = 0.1.
        float transparency = source ? source.color.a : 1f;
        if (reverse)
            transparency = 1f - transparency;
        renderer.SetTransparency(transparency * multiplicator);
    }

    public static void ApplyParentTransparency(this SpriteRenderer renderer, bool reverse)
    {
        // Direct parent, no scaling.
        renderer.ApplyParentTransparency(1f, 1, reverse);
    }

    public static void ApplyTransparency(this SpriteRenderer renderer, Transform source)
    {
        // The renderer is left untouched when the source has no SpriteRenderer.
        SpriteRenderer sourceRenderer = source.GetComponent<SpriteRenderer>();
        if (sourceRenderer)
            renderer.SetTransparency(sourceRenderer.color.a);
    }

    // Transparency follows the game speed (objects fade out while the game is paused).
    public static float FadeOnPause(this SpriteRenderer renderer, float multiply = 1f)
    {
        // The applied value is returned so callers can reuse it.
        float transparency = MainScript.instance.GameTransparency * multiply;
        renderer.SetTransparency(transparency);
        return transparency;
    }

    public static void FadeOnPause(this GameObject obj)
    {
        // Unlike the renderer overload there is no multiplier, and the value reaches every child
        // renderer through SetTransparency.
        obj.SetTransparency(MainScript.instance.GameTransparency);
    }

    public static void SetAlpha(this Material material, float alpha)
    {
        // Same copy-edit-write pattern as the renderer overload, on the material's main colour.
        Color color = material.color;
        color.a = alpha;
        material.color = color;
    }

    #endregion

    #region Shared materials

    // Replaces the renderer's material by the shared copy of that material, created on first use.
    public static void ApplySharedMaterial(this SpriteRenderer renderer)
    {
        // sharedMaterial is read because renderer.material would create a per-renderer copy.
        Material current = renderer.sharedMaterial;
        // Normalising the name maps instanced and shared copies to one key; "Glow (Instance)" and
        // "Glow (Shared)" both become "Glow (Shared)".
        string name = current.name.ConvertToSharedMaterialName();
        Material shared;
        // A cached material that was destroyed compares false in Unity, so it is replaced rather
        // than reused.
        if (!sharedMaterials.TryGetValue(name, out shared) || !shared)
        {
            // The copy comes from the first renderer's material; later renderers whose materials
            // share the name get this same copy.
            shared = new Material(current);
            shared.name = name;
            sharedMaterials[name] = shared;
        }
        renderer.sharedMaterial = shared;
    }

    public static string ConvertToSharedMaterialName(this string name)
    {
        // Strips Unity's instance marker and adds the suffix only once, so applying the conversion
        // again changes nothing.
        name = name.Replace(" (Instance)", "");
        return name.EndsWith(SharedSuffix) ? name : name + SharedSuffix;
    }

    #endregion

    #region Fades and glows

    private static float DeltaTime(bool dependOnGameSpeed)
    {
        // Game-speed time comes from MainScript.instance, so fades using it scale with what that
        // reports; otherwise Unity's frame delta is used.
        return dependOnGameSpeed ? MainScript.instance.CurrentGameDeltaTime : Time.deltaTime;
    }

    private static float Evaluate(AnimationCurve curve, float progress)
    {
        // Without a curve the progress is used as is, giving a linear ramp.
        return curve != null ? curve.Evaluate(progress) : progress;
    }

    public static IEnumerator DoFadeIn(this SpriteRenderer renderer, float duration, bool dependOnGameSpeed = false, AnimationCurve curve = null)
    {
        // A duration of 0 or less skips the loop and applies the end value at once.
        for (float time = 0f; time < duration; time += DeltaTime(dependOnGameSpeed))
        {
            if (!renderer)
                yield break;
            // For example, duration 2 and time 0.5 without a curve give alpha 0.25.
            renderer.SetTransparency(Evaluate(curve, time / duration));
            yield return null;
        }
        // The last loop frame stops short of progress 1, so the end value is applied explicitly.
        if (renderer)
            renderer.SetTransparency(Evaluate(curve, 1f));
    }

    // Fades from the current transparency to 0, then destroys (or deactivates) the renderer's object.
    public static IEnumerator DoFadeOut(this SpriteRenderer renderer, float duration, bool destroyAfterwards = true, bool deactivateAfterwards = false, bool dependOnGameSpeed = false)
    {
        // Starts from the current alpha rather than 1, so a sprite at 0.5 fades from 0.5 over the
        // full duration.
        float start = renderer.color.a;
        for (float time = 0f; time < duration; time += DeltaTime(dependOnGameSpeed))
        {
            if (!renderer)
                yield break;
            renderer.SetTransparency(start * (1f - time / duration));
            yield return null;
        }
        if (!renderer)
            yield break;
        renderer.SetTransparency(0f);
        // Destroy wins when both flags are set; with neither set, the object stays, fully
        // transparent.
        if (destroyAfterwards)
            Object.Destroy(renderer.gameObject);
        else if (deactivateAfterwards)
            renderer.gameObject.SetActive(false);
    }

    // The adopter's own transparency is its multiplicator.
    public static IEnumerator DoFadeIn(this ParentTransparencyAdopter adopter, float duration)
    {
        // Drives the adopter's multiplicator instead of a renderer's alpha, always with
        // Time.deltaTime and no game-speed option.
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            if (!adopter)
                yield break;
            adopter.multiplicator = time / duration;
            yield return null;
        }
        if (adopter)
            adopter.multiplicator = 1f;
    }

    public static IEnumerator DoFadeOut(this ParentTransparencyAdopter adopter, float duration, bool destroyAfterwards = true)
    {
        // Like the renderer version it starts from the current value, and by default it destroys
        // the adopter's whole GameObject.
        float start = adopter.multiplicator;
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            if (!adopter)
                yield break;
            adopter.multiplicator = start * (1f - time / duration);
            yield return null;
        }
        if (!adopter)
            yield break;
        adopter.multiplicator = 0f;
        if (destroyAfterwards)
            Object.Destroy(adopter.gameObject);
    }

    // Raises the glow strength of the renderer's own material by the curve over duration, then restores the material.
    public static IEnumerator Glow(this SpriteRenderer renderer, float duration, AnimationCurve curve, bool dependOnGameSpeed = false)
    {
        // A renderer already glowing is ignored, so overlapping calls cannot stack glow or capture
        // the temporary copy as the material to restore.
        if (glowingRenderers.Contains(renderer))
            yield break;
        glowingRenderers.Add(renderer);

        // The shared material is captured before renderer.material is read, because that access
        // gives the renderer its own copy.
        Material original = renderer.sharedMaterial;
        // Glow is added on top of the starting strength; base 0.2 and curve value 1 give 1.2.
        float initialGlow = original.GetFloat(GlowStrength);
        Material material = renderer.material;
        for (float time = 0f; time < duration; time += DeltaTime(dependOnGameSpeed))
        {
            // A destroyed renderer is still removed so the set does not keep a stale entry.
            if (!renderer)
            {
                glowingRenderers.Remove(renderer);
                yield break;
            }
            material.SetFloat(GlowStrength, initialGlow + curve.Evaluate(time / duration));
            yield return null;
        }
        glowingRenderers.Remove(renderer);
        if (!renderer)
            yield break;
        // Restores the base strength, puts the original shared material back and destroys the
        // temporary copy.
        material.SetFloat(GlowStrength, initialGlow);
        renderer.sharedMaterial = original;
        if (material != original)
            Object.Destroy(material);
    }

    // Transparency follows the curve over duration.
    public static IEnumerator TransparencyGlow(this SpriteRenderer renderer, float duration, AnimationCurve curve)
    {
        // The curve value is used directly as alpha, so the curve's shape, such as a pulse, is the
        // whole animation.
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            if (!renderer)
                yield break;
            renderer.SetTransparency(curve.Evaluate(time / duration));
            yield return null;
        }
        if (renderer)
            renderer.SetTransparency(curve.Evaluate(1f));
    }

    public static IEnumerator SetColorOverTime(this SpriteRenderer renderer, string property, Color color, float duration)
    {
        // Works on the renderer's own material copy, so other renderers sharing the material are
        // unaffected; the copy stays on the renderer afterwards.
        Material material = renderer.material;
        Color start = material.GetColor(property);
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            if (!renderer)
                yield break;
            // Halfway through, the colour is the midpoint of the start and target colours.
            material.SetColor(property, Color.Lerp(start, color, time / duration));
            yield return null;
        }
        if (renderer)
            material.SetColor(property, color);
    }

    public static IEnumerator DoFadeGlowToColor(this SpriteRenderer renderer, Color color, float duration)
    {
        // Returns the inner coroutine rather than yielding it, so starting this starts the tween
        // on the glow colour property.
        return renderer.SetColorOverTime(GlowColor, color, duration);
    }

    // Tint between from and to; the transparency stays.
    public static void TurnToColor(this SpriteRenderer renderer, Color from, Color to, float t)
    {
        // Color.Lerp clamps t to 0..1.
        Color color = Color.Lerp(from, to, t);
        color.a = renderer.color.a;
        renderer.color = color;
    }

    // Scales up by the curve (1 + value) over duration and back.
    public static IEnumerator DoScalePing(this Transform transform, float duration, AnimationCurve curve, bool dependOnGameSpeed = false)
    {
        // Scale is relative to the start and reset to it at the end; a curve value of 0.3 gives
        // 1.3 times the start scale.
        Vector3 initialScale = transform.localScale;
        for (float time = 0f; time < duration; time += DeltaTime(dependOnGameSpeed))
        {
            if (!transform)
                yield break;
            transform.localScale = initialScale * (1f + curve.Evaluate(time / duration));
            yield return null;
        }
        if (transform)
            transform.localScale = initialScale;
    }

    // Moves (speed units/s) and turns (rotationSpeed degrees/s) the transform to the pivot's position and rotation.
    public static IEnumerator DoMoveToPivot(Transform transform, Transform pivot, float speed, float rotationSpeed)
    {
        // No duration: loops until both position and rotation match, or until either transform is
        // destroyed.
        while (transform && pivot)
        {
            Vector3 diff = pivot.position - transform.position;
            float step = speed * Time.deltaTime;
            // Snaps when the remaining distance fits in this frame's step, so the move never
            // overshoots.
            bool arrived = diff.magnitude <= step;
            transform.position = arrived ? pivot.position : transform.position + diff.normalized * step;

            float angle = transform.eulerAngles.z;
            // DeltaAngle picks the short way round; only z is kept, so x and y rotation become 0.
            float delta = DeltaAngle(angle, pivot.eulerAngles.z);
            float rotationStep = rotationSpeed * Time.deltaTime;
            bool turned = Mathf.Abs(delta) <= rotationStep;
            transform.rotation = Quaternion.Euler(0f, 0f, turned ? angle + delta : angle + Mathf.Sign(delta) * rotationStep);

            if (arrived && turned)
                yield break;
            yield return null;
        }
    }

    #endregion

    #region 2D transform maths (a 2D object faces along its local up axis)

    /// <summary>
    /// Shortest signed turn in degrees, within -180..180. For example, from 350 to 10 gives (10 -
    /// 350) % 360 = -340, then +360 = 20.
    /// </summary>
    private static float DeltaAngle(float from, float to)
    {
        float delta = (to - from) % 360f;
        if (delta > 180f)
            delta -= 360f;
        else if (delta < -180f)
            delta += 360f;
        return delta;
    }

    public static Vector2 Forward2D(this Transform transform)
    {
        return transform.up;
    }

    public static Vector2 Position2D(this Transform transform)
    {
        // Drops z through Unity's implicit Vector3-to-Vector2 conversion.
        return transform.position;
    }

    public static Vector2 ConvertTo2D(this Vector3 vector)
    {
        return new Vector2(vector.x, vector.y);
    }

    // z rotation (degrees) that makes the up axis point along direction.
    public static float LookRotationAngle2D(this Vector2 direction)
    {
        // Atan2 measures from +x; subtracting 90 makes up, not right, face the direction. For
        // example, (0, 1) gives 0 and (1, 0) gives -90.
        return Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f;
    }

    public static Quaternion LookRotation2D(Vector2 direction)
    {
        return Quaternion.Euler(0f, 0f, direction.LookRotationAngle2D());
    }

    public static void LookAt2D(this Transform transform, Vector3 target)
    {
        // The z difference is dropped when the direction becomes a Vector2.
        transform.rotation = LookRotation2D(target - transform.position);
    }

    // Turns smoothly towards the target (speed is the lerp rate per second).
    public static void LookAt2D(this Transform transform, Vector3 target, float speed)
    {
        // Each frame closes a fraction speed * deltaTime of the remaining turn, easing out; speed
        // 5 at 60 fps closes about 8 percent.
        transform.rotation = Quaternion.Lerp(transform.rotation, LookRotation2D(target - transform.position), speed * Time.deltaTime);
    }

    // Space.Self sets the local rotation instead of the world rotation.
    public static void LookAt2D(this Transform transform, Vector3 target, Space space)
    {
        // The direction is always taken in world space, even when the local rotation is written.
        Quaternion rotation = LookRotation2D(target - transform.position);
        if (space == Space.Self)
            transform.localRotation = rotation;
        else
            transform.rotation = rotation;
    }

    // Turns the local z angle towards angle by at most step degrees.
    public static void RotateTowards2D(this Transform transform, float angle, float step)
    {
        Vector3 euler = transform.localEulerAngles;
        float delta = DeltaAngle(euler.z, angle);
        // Lands on angle when within step, otherwise moves step degrees the short way; z 350,
        // target 10 and step 5 give 355.
        float z = Mathf.Abs(delta) <= step ? euler.z + delta : euler.z + Mathf.Sign(delta) * step;
        transform.localEulerAngles = new Vector3(euler.x, euler.y, z);
    }

    // Rotation whose up axis is from turned towards to by step radians: stopping at the target,
    // or, with fixedVelocity, always the full step (the caller then oscillates around the target).
    public static Quaternion RotateTowards(this Vector2 from, Vector2 to, float step, bool fixedVelocity = false)
    {
        float angle = from.LookRotationAngle2D();
        float delta = DeltaAngle(angle, to.LookRotationAngle2D());
        // step is in radians and converted to degrees here.
        float maxDegrees = step * Mathf.Rad2Deg;
        // With step 0.1 rad (about 5.7 degrees), delta 30 turns 5.7 either way, but delta 2 turns
        // 2 clamped and 5.7 with fixedVelocity, overshooting.
        float turn = fixedVelocity ? Mathf.Sign(delta) * maxDegrees : Mathf.Clamp(delta, -maxDegrees, maxDegrees);
        return Quaternion.Euler(0f, 0f, angle + turn);
    }

    // Fixed-velocity turn whose direction (sign) changes smoothly; returns the sign to pass in next time.
    public static float RotateTowardsLerped(this Transform transform, Vector2 direction, float step, float lastSign, float lerpSpeed)
    {
        // The new rotation is built from the current facing angle alone, discarding any x and y
        // tilt.
        float angle = transform.Forward2D().LookRotationAngle2D();
        float delta = DeltaAngle(angle, direction.LookRotationAngle2D());
        // Blending the previous sign towards the new one makes reversals gradual; lastSign 1, new
        // sign -1 and factor 0.25 give 0.5, half a step this frame.
        float sign = Mathf.Lerp(lastSign, Mathf.Sign(delta), lerpSpeed * Time.deltaTime);
        transform.rotation = Quaternion.Euler(0f, 0f, angle + sign * step * Mathf.Rad2Deg);
        return sign;
    }

    public static void CopyFrom(this Transform transform, Transform source)
    {
        // The parent is set first so the copied local values mean the same as on the source.
        transform.parent = source.parent;
        transform.localPosition = source.localPosition;
        transform.localRotation = source.localRotation;
        transform.localScale = source.localScale;
    }

    public static void SetParentAndLocalPosition(this Transform transform, Transform parent)
    {
        // Assigning parent keeps the world pose, so the local position is zeroed afterwards to sit
        // exactly on the parent.
        transform.parent = parent;
        transform.localPosition = Vector3.zero;
    }

    #endregion

    #region Map and screen

    // Position in the level selection menu's space (LevelSelectionCreator.menu).
    public static Vector3 GetMenuPosition(this Transform transform)
    {
        // Converts to the menu transform's local space, so the menu's scale and rotation are taken
        // out.
        return LevelSelectionCreator.Instance.menu.transform.InverseTransformPoint(transform.position);
    }

    public static Vector3 MenuToGlobalPosition(this Vector2 menuPosition)
    {
        return LevelSelectionCreator.Instance.menu.transform.TransformPoint(menuPosition);
    }

    // Screen pixels to 0..1.
    public static Vector3 NormalizeToScreenPosition(Vector3 screenPosition)
    {
        // z passes through unchanged; x 960 on a 1920-pixel-wide screen gives 0.5.
        return new Vector3(screenPosition.x / Screen.width, screenPosition.y / Screen.height, screenPosition.z);
    }

    public static bool IsVisible(this Vector3 position)
    {
        return Utility.IsVisible(position);
    }

    public static bool InViewport(GameObject obj)
    {
        return Utility.IsVisible(obj.transform.position);
    }

    // The point where the offset from the camera centre leaves the screen (world units).
    public static Vector2 GetScreenBorder(this Vector3 offset)
    {
        // The offset shrinks uniformly to the first edge it crosses. With half sizes 8 by 5,
        // offset (16, 4) gets scale 0.5, y 2 fits, and the result is camera + (8, 2).
        Camera camera = Camera.main;
        float halfHeight = camera.orthographicSize;
        float halfWidth = halfHeight * camera.aspect;
        float scale = 1f;
        if (Mathf.Abs(offset.x) > halfWidth)
            scale = halfWidth / Mathf.Abs(offset.x);
        if (Mathf.Abs(offset.y) * scale > halfHeight)
            scale = halfHeight / Mathf.Abs(offset.y);
        return (Vector2)camera.transform.position + (Vector2)offset * scale;
    }

    // True if moving from start by step reaches or passes target.
    public static bool ReachesTarget(Vector3 start, Vector3 step, Vector3 target)
    {
        Vector3 toTarget = target - start;
        // Dot product of the remaining distance with the step, compared to the step's squared
        // length. It is true when the target projects within one step or lies behind the start;
        // step (1,0,0) and target 0.5 ahead give 0.5 <= 1.
        float along = toTarget.x * step.x + toTarget.y * step.y + toTarget.z * step.z;
        return along <= step.sqrMagnitude;
    }

    // Full width of the orthographic view in world units.
    public static float GetCameraWidth(this Camera camera)
    {
        return camera.orthographicSize * 2f * camera.aspect;
    }

    public static float GetGlobalRadius(this CircleCollider2D collider)
    {
        // Uses the larger absolute axis scale, so flipped objects still get a positive radius;
        // radius 0.5 at scale (2, -3) gives 1.5.
        Vector3 scale = collider.transform.lossyScale;
        return collider.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
    }

    #endregion

    #region Levels and particles

    // Levels are named "<id>__<name>", e.g. "001__Start" has id 1.
    public static int GetLevelInstanceId(this GameObject level)
    {
        int id;
        // A name without the double underscore, or with a non-numeric prefix, falls back to
        // Unity's per-object instance id.
        string[] parts = level.name.Split(new string[] { "__" }, System.StringSplitOptions.None);
        if (parts.Length >= 2 && int.TryParse(parts[0], out id))
            return id;
        return level.GetInstanceID();
    }

    public static void SetEmissionRate(this ParticleSystem particleSystem, float rate)
    {
        // EmissionModule is a struct view onto the system, so assigning through the local copy
        // still changes the particle system.
        ParticleSystem.EmissionModule emission = particleSystem.emission;
        emission.rate = new ParticleSystem.MinMaxCurve(rate);
    }

    public static float GetEmissionRate(this ParticleSystem particleSystem)
    {
        // constantMax holds the value when the rate is a single constant, as SetEmissionRate sets
        // it.
        return particleSystem.emission.rate.constantMax;
    }

    #endregion
}
