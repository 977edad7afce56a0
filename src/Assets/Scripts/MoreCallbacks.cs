using UnityEngine;

public delegate void IntCallback(int value);
public delegate void GameObjectCallback(GameObject obj);
