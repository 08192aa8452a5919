/*
 * Finds tiles around a center tile on a hex board held in a HexStore keyed by coordinate.
 * Neighbours tests every stored tile for membership in the ring of a given radius. Adjacents looks
 * up one coordinate for each HexDirections value. NeighbourDirection maps an adjacent tile back to
 * the direction that reaches it.
 */
using System;
using System.Collections.Generic;
using HexGridStandard;
using RulesLibrary.Contracts;

namespace RulesLibrary.Extensions
{
    public static class ITileExtensions
    {
        /// <summary>
        /// Cost grows with the size of the whole store, because every tile is tested with OnRing
        /// against the center.
        /// </summary>
        public static List<ITile> Neighbours(
            this ITile centerTile,
            HexStore<Vector3, ITile> store,
            int radius = 1)
        {
            var ret = new List<ITile>();
            var g = new HexGrid<CubeCoordinate>();
            foreach (var t in store.All())
            {
                if (g.OnRing(t.coordinate, radius, centerTile.coordinate))
                {
                    ret.Add(t);
                }
            }
            return ret;
        }

        public static List<ITile> Adjacents(
            this ITile centerTile,
            HexStore<Vector3, ITile> store,
            bool includeSelf = false)
        {
            var ret = new List<ITile>();
            var cb = new CubeCoordinate(centerTile.coordinate);

            // A direction whose neighbour coordinate is not in the store is skipped, so tiles at
            // the board edge return fewer entries.
            foreach (HexDirections direction in Enum.GetValues(typeof(HexDirections)))
            {
                var key = cb.Neighbour(direction).Position;
                if (store.ContainsKey(key))
                {
                    ret.Add(store[key]);
                }
            }

            // The center tile is appended last, after its neighbours.
            if (includeSelf) ret.Add(centerTile);

            return ret;
        }

        public static HexDirections NeighbourDirection(this ITile centerTile, ITile neighbour)
        {
            var cb0 = new CubeCoordinate(centerTile.coordinate);
            var cb1 = new CubeCoordinate(neighbour.coordinate);

            foreach (HexDirections direction in Enum.GetValues(typeof(HexDirections)))
            {
                var k = cb0.Neighbour(direction).Position;

                if (k == cb1.Position)
                {
                    return direction;
                }
            }
            // Reached when no single step from the center lands on the other tile, including when
            // both tiles share a coordinate.
            throw new InvalidOperationException($"Not neighbours. {centerTile.Name} and {neighbour.Name}");
        }
    }
}
