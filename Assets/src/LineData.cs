/*
 * Wraps a LineRenderer as one drawn line with an ID and creation time. AddPoints inserts point
 * batches at a given position index. A batch whose index lies beyond the current point count waits
 * in a sorted queue until earlier points arrive, so batches that arrive out of order still end up
 * in position order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LineData
{
    public Color Colour
    {
        get { return Renderer.startColor; }
    }

    public Guid ID { get; private set; }

    public DateTime Created { get; private set; }

    private LineRenderer Renderer;

    /// <summary>
    /// Keyed by target index, so the smallest pending index comes first. SortedList.Add throws if
    /// two batches wait on the same index.
    /// </summary>
    public SortedList<int, List<Vector3>> _queuedUpdates = new SortedList<int, List<Vector3>>();

    public LineData()
    {
    }

    public LineData(Guid id, LineRenderer renderer, DateTime created)
    {
        ID = id;
        Renderer = renderer;
        Created = created;
    }

    public void Delete()
    {
        UnityEngine.Object.Destroy(Renderer.gameObject);
    }

    public void SetVisibility(bool visible)
    {
        Renderer.gameObject.SetActive(visible);
    }

    public int Count()
    {
        return Renderer.positionCount;
    }

    /// <summary>
    /// Throws if the line has no points, since the index would be -1.
    /// </summary>
    public Vector3 Last()
    {
        return Renderer.GetPosition(Renderer.positionCount - 1);
    }

    public void AddPoints(int targetIndex, List<Vector3> points)
    {
        if (ProcessPoints(targetIndex, points))
        {
            HandleQueue();
        }
    }

    private void HandleQueue()
    {
        // The decrement and increment cancel, so i stays 0. Each pass reads the smallest queued
        // key, which works because a processed entry is removed. The loop stops at the first batch
        // that still cannot be placed.
        for (int i = 0; i < _queuedUpdates.Count; i--, i++)
        {
            int index = _queuedUpdates.Keys[i];
            if (!ProcessPoints(index, _queuedUpdates[index], false)) break;
            _queuedUpdates.Remove(index);
        }
    }

    private bool ProcessPoints(int targetIndex, List<Vector3> points, bool addMissToQueue = true)
    {
        // A batch fits when its index is at most the current count, so it can also append at the
        // end. With 3 points, a batch for index 5 waits. A batch of 2 at index 3 then brings the
        // count to 5, and the queued batch is placed.
        if (Renderer.positionCount >= targetIndex)
        {
            var vectorArray = new Vector3[Renderer.positionCount];
            Renderer.GetPositions(vectorArray);
            var thisPoints = vectorArray.ToList();
            thisPoints.InsertRange(targetIndex, points);
            // The count is raised before SetPositions so the renderer keeps every point of the
            // enlarged array.
            Renderer.positionCount += points.Count;
            Renderer.SetPositions(thisPoints.ToArray());
            return true;
        }

        //queue these points for processing when we get to them.
        if (addMissToQueue)
            _queuedUpdates.Add(targetIndex, points);
        return false;
    }
}
