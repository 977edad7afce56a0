/*
 * On Start, makes this sprite share the parent sprite's material instance.
 */
using UnityEngine;
using UnityEngine.UI;

public class SharedMaterialAdopter : MonoBehaviour
{
    void Start ()
    {
        GetComponent<SpriteRenderer>().sharedMaterial = transform.parent.GetComponent<SpriteRenderer>().material;
    }
}
