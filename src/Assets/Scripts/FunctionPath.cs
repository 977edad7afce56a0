/*
 * Serializable path with total length, duration and a list of sections.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class FunctionPath
{
  public float completeLength;
  public float pathDuration;
  public List<PathSection> sections;
}
