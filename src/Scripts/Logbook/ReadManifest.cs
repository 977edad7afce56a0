/*
 * Declares a static build number, initially empty, and a dictionary; Start does nothing.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReadManifest : MonoBehaviour
{

    public static string buildNumber = string.Empty;

    private Dictionary<string, object> manifestDict;

    void Start()
    {
    }
}
