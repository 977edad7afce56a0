using UnityEngine;

// A collectable dot (tag "CollectableDot"). DotErupted is raised with the dot's object when a dot erupts into a level;
// the tutorial (Tutorial.OnDotErupted) then draws a guide line to it.
public class CollectableDot : MonoBehaviour
{
    public static event GameObjectCallback DotErupted;
}
