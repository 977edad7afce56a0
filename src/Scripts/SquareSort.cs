/*
 * Lays out the added objects in a centred square grid whose side is the smallest whole number
 * covering the item count, recomputing every position each time an object is added.
 */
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
        var itemCount = objects.Count();
        var rootNumber = Mathf.CeilToInt(Mathf.Sqrt(itemCount));



        float itemSize = standardItemSize;

        // With 5 items and itemSize 1, rootNumber is 3 and firstItemOffset is -1, so columns sit
        // at -1, 0 and 1, and item 4 lands at column 1, row 1.
        float firstItemOffset = -(rootNumber - 1) * 0.5f * itemSize;
        // A leftOffset of 1 moves the grid's left edge to x 0; 0 keeps it centred.
        float shiftX = -leftOffset * (firstItemOffset - itemSize * 0.5f);

        int row = 0, column = 0, i = 0;
        foreach (var f in objects)
        {
            column = i%rootNumber;
            row = i/rootNumber;
            f.transform.localPosition = new Vector2(shiftX + firstItemOffset + column * itemSize, -firstItemOffset - row * itemSize);

            i++;
        }

        // Half the grid's width; an empty list gives 0.
        BoundarySize = itemSize * rootNumber * 0.5f;
    }
}
