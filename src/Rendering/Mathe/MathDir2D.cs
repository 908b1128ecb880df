/*
 * Encodes 2D directions as 4-bit flags (down 1, up 2, left 4, right 8) and maps every flag value,
 * including opposing pairs, to offsets, angles and unit vectors through 16-entry tables indexed by
 * that value. Separate 4-entry tables number the single directions. The methods convert between
 * axis vectors and radian angles, and classify angles into flags. The classifiers compare in
 * degrees, so a radian angle from axisToAngle needs converting first.
 */
using System;

namespace Rendering.Mathe
{
    public static class MathDir2D
    {
        public const int kNumBits = 4;
        public const int kDirAllBits = 0xf;

        public const int kDirUndefined = -1;
        public const int kDirNone = 0;
        public const int kDirDown = 1;
        public const int kDirUp = 1 << 1;
        public const int kDirLeft = 1 << 2;
        public const int kDirRight = 1 << 3;

        public const int kDirDownLeft = kDirDown + kDirLeft;
        public const int kDirDownRight = kDirDown + kDirRight;
        public const int kDirUpLeft = kDirUp + kDirLeft;
        public const int kDirUpRight = kDirUp + kDirRight;

        public const int kDirVert = kDirDown + kDirUp;
        public const int kDirHorz = kDirLeft + kDirRight;

        public const int kDirNeg = kDirUp + kDirLeft;
        public const int kDirPos = kDirDown + kDirRight;

        /// <summary>
        /// In these tables y points up: down gives y -1 and angle -90, up gives +1 and +90. A flag
        /// with both bits of one axis set cancels that axis, e.g. index 7 (down+up+left) gives
        /// offset (-1, 0) and angle 180.
        /// </summary>
        public static int[] kDirOffsetX = { 0, 0, 0, 0, -1, -1, -1, -1, +1, +1, +1, +1, 0, 0, 0, 0, };
        public static int[] kDirOffsetY = { 0, -1, +1, 0, 0, -1, +1, 0, 0, -1, +1, 0, 0, -1, +1, 0, };
        public static double[] kDirAngle = { 0, -90, +90, 0, 180, -135, +135, 180, 0, -45, +45, 0, 0, -90, +90, 0, };
        public static double[] kDirRadian = { 0, -1.5707963267948966, +1.5707963267948966, 0, +3.141592653589793, -2.356194490192345, +2.356194490192345, +3.141592653589793, 0, -0.7853981633974483, +0.7853981633974483, 0, 0, -1.5707963267948966, +1.5707963267948966, 0, };
        /// <summary>
        /// The ratio tables hold unit vectors, so diagonals use about 0.7071 on each axis where the
        /// offset tables use 1.
        /// </summary>
        public static double[] kDirRatioX = { 0, 0, 0, 0, -1, -0.7071067811865475, -0.7071067811865475, -1, +1, +0.7071067811865475, +0.7071067811865475, +1, 0, 0, 0, 0, };
        public static double[] kDirRatioY = { 0, -1, +1, 0, 0, -0.7071067811865475, +0.7071067811865475, 0, 0, -0.7071067811865475, +0.7071067811865475, 0, 0, -1, +1, 0, };

        /// <summary>
        /// Numbers the single directions 0 to 3 as down, left, up, right, each 90 degrees further
        /// clockwise. kDirToIndex inverts this and gives -1 for empty or combined flags.
        /// </summary>
        public static int[] kIndexToDir = { 1, 4, 2, 8 };
        public static int[] kDirToIndex = { -1, 0, 2, -1, 1, -1, -1, -1, 3, -1, -1, -1, -1, -1, -1, -1 };
        public static int[] kIndexOffsetX = { 0, -1, 0, 1 };
        public static int[] kIndexOffsetY = { -1, 0, 1, 0 };

        //---------------------------------------------------------------------

        public static int reverseDirection(int direction)
        {
            // invert the vertical bits
            if (((direction & kDirVert) != 0))
            {
                // XOR with both vertical bits swaps down and up. The check stops a value with no
                // vertical bit from gaining both. E.g. kDirDownLeft 5 becomes 6 here and 10,
                // kDirUpRight, after the horizontal step.
                direction ^= kDirVert;
            }

            // invert the horizontal bits
            if ((direction & kDirHorz) != 0)
            {
                direction ^= kDirHorz;
            }

            return direction;
        }

        //---------------------------------------------------------------------

        public static double axisToAngle(double axisX, double axisY)
        {
            // Radians in -pi to pi, positive towards +y, matching kDirRadian.
            double angle = Math.Atan2(axisY, axisX);
            return angle;
        }

        //---------------------------------------------------------------------

        public static double axisToPressure(double axisX, double axisY)
        {
            double pressure = Math.Sqrt(axisX * axisX + axisY * axisY);
            return pressure;
        }

        //---------------------------------------------------------------------

        public static void angleToAxis(double angle, double pressure, MathVec2 axis)
        {
            // Inverse of the two methods above. The angle is in radians, and the result goes into
            // the passed vector's fields.
            axis.x = Math.Cos(angle) * pressure;
            axis.y = Math.Sin(angle) * pressure;
        }

        //---------------------------------------------------------------------

        public static int angleTo8WayDirection(double angle)
        {
            // Each axis bit covers a 135-degree window, and the windows overlap in 45-degree
            // diagonal sectors. Exact bounds fall to the single direction: 22.5 gives only
            // kDirRight, while 45 gives kDirUpRight (10).
            int dir = kDirNone;

            if ((angle > 22.5) && (angle < 157.5))
            {
                dir |= kDirUp;
            }
            else if ((angle < -22.5) && (angle > -157.5))
            {
                dir |= kDirDown;
            }

            if ((angle > -67.5) && (angle < 67.5))
            {
                dir |= kDirRight;
            }
            else if ((angle < -112.5) || (angle > 112.5))
            {
                dir |= kDirLeft;
            }

            return dir;
        }

        //---------------------------------------------------------------------

        public static int angleTo4WayDirection(double angle)
        {
            // Each lower bound belongs to the sector below: 45 gives kDirRight, 135 gives kDirUp,
            // and anything at or below -135 gives kDirLeft.
            if (angle > (90 + 45))
            {
                return kDirLeft;
            }

            if (angle > 45)
            {
                return kDirUp;
            }

            if (angle > -45)
            {
                return kDirRight;
            }

            if (angle > (-90 - 45))
            {
                return kDirDown;
            }

            return kDirLeft;
        }

        //---------------------------------------------------------------------

        public static int angleTo4WayDiagonal(double angle)
        {
            // Same bound rule by quadrant: 90 gives kDirUpRight, and 0 gives kDirDownRight.
            if (angle > 90)
            {
                return kDirUpLeft;
            }

            if (angle > 0)
            {
                return kDirUpRight;
            }

            if (angle > -90)
            {
                return kDirDownRight;
            }

            return kDirDownLeft;
        }
    }

}
