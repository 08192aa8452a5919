// Stand-in for the HexGridStandard hex-grid library, which no package registry serves.
// A small working replacement holding only the members this project calls: cube coordinates,
// the six directions, neighbours, distance, rings, odd-column offsets and an ordered store.
using System;
using System.Collections.Generic;

namespace HexGridStandard
{
    /// <summary>A cube coordinate (x + y + z = 0) with value equality.</summary>
    public struct Vector3 : IEquatable<Vector3>
    {
        public Vector3(int x, int y, int z) { X = x; Y = y; Z = z; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
        public override bool Equals(object obj) => obj is Vector3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(X, Y, Z);
        public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
        public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    /// <summary>The six neighbour directions, in the order the river-site code documents.</summary>
    public enum HexDirections { Right, BottomRight, BottomLeft, Left, TopLeft, TopRight }

    public enum OffsetType { OddColumn }

    public static class Coordinate
    {
        private static readonly Vector3[] Steps =
        {
            new Vector3(1, -1, 0), new Vector3(1, 0, -1), new Vector3(0, 1, -1),
            new Vector3(-1, 1, 0), new Vector3(-1, 0, 1), new Vector3(0, -1, 1)
        };

        public static Vector3 Step(Vector3 from, HexDirections direction, int times = 1)
        {
            var s = Steps[(int)direction];
            return new Vector3(from.X + s.X * times, from.Y + s.Y * times, from.Z + s.Z * times);
        }

        public static int Distance(Vector3 a, Vector3 b) =>
            (Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y) + Math.Abs(a.Z - b.Z)) / 2;
    }

    public class CubeCoordinate
    {
        public CubeCoordinate(Vector3 position) { Position = position; }
        public Vector3 Position { get; }
        public CubeCoordinate Neighbour(HexDirections direction) => Neighbour(Position, direction);
        public static CubeCoordinate Neighbour(Vector3 position, HexDirections direction) =>
            new CubeCoordinate(Coordinate.Step(position, direction));
        public int Distance(CubeCoordinate other) => Coordinate.Distance(Position, other.Position);

        public OffsetCoordinate ConvertToOffset(OffsetType type)
        {
            var column = Position.X;
            return new OffsetCoordinate(type, column, Position.Z + (column - (column & 1)) / 2);
        }

        public override string ToString() => Position.ToString();
    }

    public class OffsetCoordinate
    {
        public OffsetCoordinate(OffsetType type, int column, int row) { Type = type; Column = column; Row = row; }
        public OffsetType Type { get; }
        public int Column { get; }
        public int Row { get; }

        public CubeCoordinate ConvertToCube()
        {
            var x = Column;
            var z = Row - (Column - (Column & 1)) / 2;
            return new CubeCoordinate(new Vector3(x, -x - z, z));
        }
    }

    public class HexGrid<T> where T : CubeCoordinate
    {
        /// <summary>The tiles exactly <paramref name="radius"/> steps from the centre.</summary>
        public List<CubeCoordinate> Ring(int radius, CubeCoordinate centre)
        {
            var ring = new List<CubeCoordinate>();
            if (radius <= 0) { ring.Add(new CubeCoordinate(centre.Position)); return ring; }
            var position = Coordinate.Step(centre.Position, HexDirections.Left, radius);
            for (var side = 0; side < 6; side++)
                for (var i = 0; i < radius; i++)
                {
                    ring.Add(new CubeCoordinate(position));
                    position = Coordinate.Step(position, (HexDirections)((side + 5) % 6));
                }
            return ring;
        }

        public bool OnRing(Vector3 position, int radius, Vector3 centre) => Coordinate.Distance(position, centre) == radius;
    }
}
