/*
 * Lets every live instance switch its child sprites between their own shaders and the x-ray glow
 * shader at once. Each instance joins a static list on Start and leaves it when destroyed, and the
 * static SetActive calls Enable or Disable on all of them.
 */
using UnityEngine;
using System.Collections.Generic;

public class CreateXRayMaterial : MonoBehaviour
{
    static List<CreateXRayMaterial> instances = new List<CreateXRayMaterial>();
    Dictionary<SpriteRenderer, Shader> shaders = new Dictionary<SpriteRenderer, Shader>();

	void Start ()
    {
        instances.Add(this);
	}

    void OnDestroy()
    {
        instances.Remove(this);
    }

    void Enable()
    {
        foreach(SpriteRenderer renderer in GetComponentsInChildren<SpriteRenderer>())
        {
            // Stores each renderer's previous shader so Disable can put it back.
            shaders[renderer] = renderer.material.shader;
            renderer.material.shader = Shader.Find("Sprites/Main Glow XRay");
        }
    }

    void Disable()
    {
        foreach(KeyValuePair<SpriteRenderer, Shader> pair in shaders)
        {
            pair.Key.material.shader = pair.Value;
        }
        shaders.Clear();
    }

    public static void SetActive(bool value)
    {
        if(value)
        {
            instances.ForEach(m=>m.Enable());
        }
        else
        {
            instances.ForEach(m=>m.Disable());
        }
    }
}
