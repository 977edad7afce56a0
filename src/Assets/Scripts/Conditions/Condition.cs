using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes it easy to add Conditions to the @instances Dictionary, which some components read to check whether their assigned prerequesite is met
/// </summary>
public abstract class Condition : MonoBehaviour
{
    public static Dictionary<string, Condition> instances = new Dictionary<string, Condition>();

    /// <summary>
    /// Implementations decide how to read info; callers may leave it out, which passes an empty
    /// string.
    /// </summary>
    public abstract bool ConditionMet(string info = "");

}
