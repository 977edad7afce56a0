/*
 * Delegate types for callbacks that take nothing, a bool, float, int, GameObject or Collision2D.
 */
using UnityEngine;

public delegate void BoolCallback(bool value);
public delegate void Callback();
public delegate void Collision2DCallback(Collision2D collision);
public delegate void FloatCallback(float progress);
public delegate void GameObjectCallback(GameObject obj);
public delegate void IntCallback(int value);
