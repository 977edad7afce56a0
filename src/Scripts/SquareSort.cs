using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class SquareSort : MonoBehaviour
{
    public float BoundarySize { get; private set; }
    public bool containerSizeFixed;
    public float leftOffset = 0;
    public float standardItemSize;

    List<GameObject> objects = new List<GameObject>();

    public void AddObject(GameObject obj, bool insertAtBeginning = false)
    {
        if (!insertAtBeginning)
        {
            objects.Add(obj);
        }
        else {
            objects.Insert(0, obj);
        }
        ListUpdated();
    }

    public void ListUpdated()
    {
        var filtered = objects;

        var itemCount = filtered.Count();
        var rootNumber = Mathf.CeilToInt(Mathf.Sqrt(itemCount));



        int bessRaTe = rootNumber;
        float itemSize = standardItemSize;

        float v2 = -(bessRaTe - 1) * 0.5f * itemSize;
        float v1 = -leftOffset * (v2 - itemSize * 0.5f);

        int row = 0, column = 0, i = 0;
        foreach (var f in filtered)
        {
            column = i%bessRaTe;
            row = i/rootNumber;
            f.transform.localPosition = new Vector2(v1 + v2 + column * itemSize, -v2 - row * itemSize);

            i++;
        }

        BoundarySize = itemSize * bessRaTe * 0.5f;
    }
}
