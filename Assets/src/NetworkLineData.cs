/*
 * Plain value type that carries one line update: owner, colour, line ID, creation time, points as
 * strings and an update index.
 */
using System;
using UnityEngine;

public struct NetworkLineData
{
    public Guid playerId;


    public Color colour;
    public Guid lineId;
    public DateTime created;
    public string[] points;
    public int updateIndex;

    public NetworkLineData(Guid playerId, Color colour, Guid lineId, DateTime created, string[] points, int updateIndex)
    {
        this.playerId = playerId;
        this.colour = colour;
        this.lineId = lineId;
        this.created = created;
        this.points = points;
        this.updateIndex = updateIndex;
    }
}
