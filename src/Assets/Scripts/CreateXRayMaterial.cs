using UnityEngine;
using System.Collections.Generic;

public class CreateXRayMaterial : MonoBehaviour
{
    static List<CreateXRayMaterial> materials = new List<CreateXRayMaterial>();

	void Start ()
    {
        materials.Add(this);
	}

    void Enable()
    {
        foreach(SpriteRenderer renderer in GetComponentsInChildren<SpriteRenderer>())
        {
            renderer.material.shader = Shader.Find("Sprites/Main Glow XRay");
        }
    }

    public static void SetActive(bool value)
    {
        if(value)
        {
            materials.ForEach(m=>m.Enable());
        }
    }
}
