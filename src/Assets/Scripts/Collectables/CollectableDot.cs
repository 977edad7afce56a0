/*
 * Holds only the static DotErupted event, which one handler list serves for every dot.
 */
using UnityEngine;

public class CollectableDot : MonoBehaviour
{
    public static event GameObjectCallback DotErupted;
}
