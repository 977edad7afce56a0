using UnityEngine;

using EasyInput.Core;

/// <summary>
/// Both Unity message methods have empty bodies, so this component does nothing at runtime.
/// </summary>
public class NativeGameCenter : MonoBehaviour
{
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
    
}
