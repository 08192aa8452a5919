/*
 * Conversion helpers between the hex grid's Vector3 and the transport CoordinateStruct, and
 * between nullable HexDirections and int codes. Also maps a LocalHexDirection onto a HexDirections
 * value.
 */
using HexGridStandard;
using System;
using RulesLibrary.Contracts;
using RulesLibrary.Implementations;
using TransportTypes;
using TransportTypes.GameTypes;
using Vector3 = HexGridStandard.Vector3;

namespace Assets.Extensions
{
    /// <summary>
    /// General utility functions we use all the time
    /// </summary>
    public static class Utils
    {
        public static Vector3 ToVector3(this CoordinateStruct str)
        {
            return new Vector3((int)str.x, (int)str.y, (int)str.z);
        }

        public static CoordinateStruct ToCoordinateStruct(this Vector3 v)
        {
            return new CoordinateStruct(){x = v.X, y=v.Y, z=v.Z};
        }

        /// <summary>
        /// Negative codes become null, the reverse of Convert below, which turns null into -1: -1
        /// gives null and then -1 again, and 2 round-trips as 2. Non-negative codes are cast
        /// without any range check.
        /// </summary>
        public static HexDirections? ConvertHexDirections(int hexDirection)
        {
            if (hexDirection < 0)
                return null;
            else
                return (HexDirections?)hexDirection;
        }
        
        public static int Convert(this HexDirections? direction)
        {
                return direction.HasValue ? (int)direction : -1;
        }

        /// <summary>
        /// The names match for only two of the six cases. For example, Top maps to TopRight,
        /// BottomLeft to Left and TopRight to Right.
        /// </summary>
        public static HexDirections Convert(LocalHexDirection direction)
        {
            switch (direction)
            {
                case LocalHexDirection.Top:
                    return HexDirections.TopRight;
                case LocalHexDirection.TopLeft:
                    return HexDirections.TopLeft;
                case LocalHexDirection.BottomLeft:
                    return HexDirections.Left;
                case LocalHexDirection.Bottom:
                    return HexDirections.BottomLeft;
                case LocalHexDirection.BottomRight:
                    return HexDirections.BottomRight;
                case LocalHexDirection.TopRight:
                    return HexDirections.Right;
                // Any value outside the six named members, such as one cast from an int, throws.
                default:
                    throw new Exception("How did you get a 7th direction");
            }
        }
    }
}
