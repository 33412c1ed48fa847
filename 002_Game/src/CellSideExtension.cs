/*
 * Extension helpers that turn a four-valued CellSide into its opposite, a rotation, a world vector
 * or a grid vector, and turn a grid vector back into a side. Modulo-4 arithmetic treats the sides
 * as a cycle. The grid mapping puts Forward on +y and Right on +x.
 */
using UnityEngine;

namespace Game
{
    public static class CellSideExtension
    {
        /// <summary>
        /// Any value not matched, Forward included, falls to the default and yields Backward.
        /// </summary>
        public static CellSide ToOpposite(this CellSide side)
        {
            switch (side)
            {
                case CellSide.Right:   return CellSide.Left;
                case CellSide.Backward:   return CellSide.Forward;
                case CellSide.Left:    return CellSide.Right;
                default:        return CellSide.Backward;
            }
        }

        /// <summary>
        /// Each step of the enum's integer value adds 90 degrees about the world up axis, and
        /// ToVector turns Vector3.forward by that angle.
        /// </summary>
        public static Quaternion ToRotation(this CellSide side) => Quaternion.AngleAxis(((int)side) * 90, Vector3.up);
        public static Vector3 ToVector(this CellSide side) => (side.ToRotation() * Vector3.forward);
        public static Vector2Int ToVector2Int(this CellSide side)
        {
            switch (side)
            {
                case CellSide.Right:   return Vector2Int.right;
                case CellSide.Backward:   return Vector2Int.down;
                case CellSide.Left:    return Vector2Int.left;
                default:        return Vector2Int.up;
            }
        }

        /// <summary>
        /// Negative deltas are first folded into 1..4, so the final modulo never sees a negative
        /// sum. For example, value 3 with delta -1 gets delta 3 and gives (3+3)%4 = 2. Delta -4
        /// becomes 4 and leaves the side unchanged.
        /// </summary>
        public static CellSide Rotate(this CellSide side, int delta = 1)
        {
            int result = (int) side;
            
            if (delta < 0)
            {
                delta = delta % 4;
                delta = 4 + delta;
            }

            return (CellSide)((result + delta) % 4);
        }

        /// <summary>
        /// Returns the side's grid direction turned a quarter clockwise, so together with GetYOrth
        /// it forms a local frame. Forward gives x = right and y = up; Right gives x = down and y =
        /// right.
        /// </summary>
        public static Vector2Int GetXOrth(this CellSide side)
        {
            switch (side)
            {
                case CellSide.Right:   return Vector2Int.down;
                case CellSide.Backward:   return Vector2Int.left;
                case CellSide.Left:    return Vector2Int.up;
                default:        return Vector2Int.right;
            }
        }

        public static Vector2Int GetYOrth(this CellSide side) => side.ToVector2Int();

        public static CellSide Next(this CellSide side)
        {
            return (CellSide) (((int) side + 1) % 4);
        }

        /// <summary>
        /// The larger absolute component wins. On a tie with both components nonzero the vertical
        /// side wins, so (2,1) gives Right, (1,1) Forward and (-1,-1) Backward. The zero vector
        /// gives Forward.
        /// </summary>
        public static CellSide ToOrientation(this Vector2Int vector)
        {
            var signX = vector.x == 0 ? 0 : Mathf.Sign(vector.x);
            var signY = vector.y == 0 ? 0 : Mathf.Sign(vector.y);

            if (signX > 0)
            {
                if (signY == 0 || Mathf.Abs(vector.x) > Mathf.Abs(vector.y))
                {
                    return CellSide.Right;
                }
            }
            else
            {
                if (signX == 0)
                {
                    if (signY == 0)
                    {
                        return CellSide.Forward;
                    }
                }
                else
                {
                    if (signY == 0 || Mathf.Abs(vector.x) > Mathf.Abs(vector.y))
                    {
                        return CellSide.Left;
                    }
                }
            }

            return signY > 0 ? CellSide.Forward : CellSide.Backward;
        }
    }
}
