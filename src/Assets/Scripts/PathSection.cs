/*
 * Serializable segment data holding a duration, a type, two points and two angles.
 */
using UnityEngine;
using System;

[Serializable]
public class PathSection
{
  public float duration;
  public PathType type;
  public Vector3 point1;
  public Vector3 point2;
  public float angle1;
  public float angle2;
}
