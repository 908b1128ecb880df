using System;

namespace Rendering.Mathe
{
    /// <summary>
    /// Stores values for vectors.
    /// The class also provides math functions for manipulating or comparing vectors.
    /// Vectors are used in 3d space to represent locations, directions, and distances.
    /// For example, locations can represent the vertex of a 3d shape.
    /// Directions can represent a ray or pick ray.
    /// Distances can represent the offset between two vertices.
    /// Vectors can be added to and subtracted from each other.
    /// They can also be multiplied or divided by scalars.
    /// MathVec3 maintains a static list of common vector values.
    /// </summary>
    public class MathVec3
    {
        /// <summary> Zero vector value (0, 0, 0). </summary>
        public static MathVec3 zero = new MathVec3( 0, 0, 0);

        /// <summary> One vector value (1, 1, 1). </summary>
        public static MathVec3 one = new MathVec3( 1, 1, 1);

        /// <summary> Negative x vector value (-1, 0, 0). </summary>
        public static MathVec3 negX = new MathVec3(-1, 0, 0);
        /// <summary> Postive x vector value (1, 0, 0).  </summary>
        public static MathVec3 posX = new MathVec3( 1, 0, 0);
        /// <summary> Negative y vector value (0, -1, 0). </summary>
        public static MathVec3 negY = new MathVec3( 0,-1, 0);
        /// <summary> Positive y vector value (0, 1, 0). </summary>
        public static MathVec3 posY = new MathVec3( 0, 1, 0);
        /// <summary> Negative z vector value (0, 0, -1). </summary>
        public static MathVec3 negZ = new MathVec3( 0, 0,-1);
        /// <summary> Positive z vector value (0, 0, 1). </summary>
        public static MathVec3 posZ = new MathVec3( 0, 0, 1);


        /// <summary> x vector coordinate. </summary>
        public double x;
        /// <summary> y vector coordinate. </summary>
        public double y;
        /// <summary> z vector coordinate. </summary>
        public double z;


        /// <summary> Default constructor for a zeroed vector values (0, 0, 0). </summary>
        public MathVec3 ()
        {
            // The float zeros widen exactly to 0.0 in the double fields.
            x = 0f;
            y = 0f;
            z = 0f;
        }


        /// <summary>
        /// Copy constructor for a vector.
        /// </summary>
        /// 
        /// <param name="source">          Vector values to copy from.  </param>
        public MathVec3 (MathVec3 source)
        {
            // A null source throws before any field changes.
            x = source.x;
            y = source.y;
            z = source.z;
        }


        /// <summary>
        /// Constructor for a vector with values.
        /// </summary>
        /// 
        /// <param name="x">          x vector coordinate. </param>
        /// <param name="y">          y vector coordinate. </param>
        /// <param name="z">          z vector coordinate. </param>
        public MathVec3 (double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }


        /// <summary>
        /// Resets the vector coordinates to zero.
        /// </summary>
        public void reset ()
        {
            // This sets all three components to 0 in place, so every reference sharing this
            // instance sees the change.
            x = 0;
            y = 0;
            z = 0;
        }


        /// <summary>
        /// Sets the vector coordinates.
        /// </summary>
        public void set (double x, double y, double z)
        {
            // The parameters shadow the fields, so this. is needed; without it the assignments
            // would do nothing.
            this.x = x;
            this.y = y;
            this.z = z;
        }


        /// <summary>
        /// Checks if a vector coordinates have no values.
        /// </summary>
        /// 
        /// <returns>       true if x, y, and z are zero, false otherwise. </returns>
        public bool isZero ()
        {
            // This uses exact comparison; tiny leftovers from rounding count as non-zero.
            return x == 0 && y == 0 && z == 0;
        }


        /// <summary>
        /// Checks if a the vector is in the same location in space as another.
        /// </summary>
        /// 
        /// <param name="target">     target vector being checked. </param>
        /// 
        /// <returns>       true if x, y, and z are the same, false otherwise. </returns>
        public bool isSameAs (MathVec3 target)
        {
            // This is exact double equality, so it is false whenever any component is NaN.
            return x == target.x && y == target.y && z == target.z;
        }


        /// <summary>
        /// Checks if a the vector is near in location in space as another.
        /// </summary>
        /// 
        /// <param name="target">     target vector being checked. </param>
        /// <param name="range">      range to check target. </param>
        /// 
        /// <returns>       true if x, y, and z are near, false otherwise. </returns>
        public bool isSameAs(MathVec3 target, double range)
        {
            // This is a per-axis box test with inclusive bounds, not a sphere. (0, 0, 0) and (1,
            // 1, 1) are near for range 1 although they are about 1.732 apart.
            double delta = target.x - x;

            if (delta > range || delta < -range) {
                return false;
            }

            // delta is reused for each later axis, and the test returns as soon as one axis falls
            // outside.
            if ((delta = target.y - y) > range || delta < -range) {
                return false;
            }

            if ((delta = target.z - z) > range || delta < -range) {
                return false;
            }

            return true;
        }


        /// <summary>
        /// Copy vector values from another.
        /// </summary>
        /// 
        /// <param name="target">     target vector to copy. </param>
        public void copy (MathVec3 target)
        {
            // The target may be this vector; the copy is then a no-op.
            x = target.x;
            y = target.y;
            z = target.z;
        }


        /// <summary>
        /// Get the length of the vector.
        /// </summary>
        /// 
        /// <returns>       vector length. </returns>
        public double length ()
        {
            // This can overflow to infinity for components larger than about 1e154.
            return Math.Sqrt (x * x + y * y + z * z);
        }


        /// <summary>
        /// Get the square length of the vector.
        /// </summary>
        /// 
        /// <returns>       vector square length. </returns>
        public double lengthSquared ()
        {
            // Use this when comparing against a squared threshold, which avoids Sqrt.
            return x * x + y * y + z * z;
        }


        /// <summary>
        /// Get the distrance between this vector and another.
        /// </summary>
        /// 
        /// <param name="toVector">     vector to calculate distance to. </param>
        /// 
        /// <returns>       vector distance between. </returns>
        public double distance (MathVec3 toVector)
        {
            // The result is the same whichever vector is this one.
            double distX = toVector.x - x;
            double distY = toVector.y - y;
            double distZ = toVector.z - z;

            return Math.Sqrt(distX * distX + distY * distY + distZ * distZ);
        }


        /// <summary>
        /// Get the distrance between this vector and another.
        /// </summary>
        /// 
        /// <param name="toX">     x location to calculate distance to. </param>
        /// <param name="toY">     y location to calculate distance to. </param>
        /// <param name="toZ">     z location to calculate distance to. </param>
        /// 
        /// <returns>       vector distance between. </returns>
        public double distance (double toX, double toY, double toZ)
        {
            // This matches the vector overload but takes the coordinates directly, so no temporary
            // vector is needed.
            double distX = toX - x;
            double distY = toY - y;
            double distZ = toZ - z;

            return Math.Sqrt(distX * distX + distY * distY + distZ * distZ);
        }


        /// <summary>
        /// Get the square distrance between this vector and another.
        /// </summary>
        /// 
        /// <param name="toVector">     vector to calculate distance to. </param>
        /// 
        /// <returns>       vector square distance between. </returns>
        public double distanceSquared (MathVec3 toVector)
        {
            // This preserves ordering, so it is enough for finding which of two points is nearer.
            double distX = toVector.x - x;
            double distY = toVector.y - y;
            double distZ = toVector.z - z;

            return distX * distX + distY * distY + distZ * distZ;
        }


        /// <summary>
        /// Get the square distrance between this vector and another.
        /// </summary>
        /// 
        /// <param name="toX">     x location to calculate distance to. </param>
        /// <param name="toY">     y location to calculate distance to. </param>
        /// <param name="toZ">     z location to calculate distance to. </param>
        /// 
        /// <returns>       vector square distance between. </returns>
        public double distanceSquared (double toX, double toY, double toZ)
        {
            // The result is the squared Euclidean distance; for (1, 2, 2) from the origin it is 9.
            double distX = toX - x;
            double distY = toY - y;
            double distZ = toZ - z;

            return distX * distX + distY * distY + distZ * distZ;
        }


        /// <summary>
        /// Clamp the vector to between the target maximum and minimum values.
        /// </summary>
        /// 
        /// <param name="min">     minimum value to check vector against. </param>
        /// <param name="max">     maximum value to check vector against. </param>
        public void clamp (double min, double max)
        {
            // If min is greater than max, min wins, because the else branch is skipped.
            if (x < min) {
                x = min;
            }
            else if (x > max) {
                x = max;
            }

            if (y < min) {
                y = min;
            }
            else if (y > max) {
                y = max;
            }

            if (z < min) {
                z = min;
            }
            else if (z > max) {
                z = max;
            }
        }


        /// <summary>
        /// Clamp the vector to the target maximum and minimum values between each axis.
        /// </summary>
        /// 
        /// <param name="min">     vector minimum values to check against. </param>
        /// <param name="max">     vector maximum values to check against. </param>
        public void clamp (MathVec3 min, MathVec3 max)
        {
            // Each axis has its own limits, so min and max are corners of an axis-aligned box.
            if (x < min.x) {
                x = min.x;
            }
            else if (x > max.x) {
                x = max.x;
            }

            if (y < min.y) {
                y = min.y;
            }
            else if (y > max.y) {
                y = max.y;
            }

            if (z < min.z) {
                z = min.z;
            }
            else if (z > max.z) {
                z = max.z;
            }
        }


        /// <summary>
        /// Check for the minimum values on each axis and reset them.
        /// </summary>
        /// 
        /// <param name="target">     vector minimum values to check against. </param>
        public void min(MathVec3 target)
        {
            // This accumulates component-wise minimums in place, as when growing bounds across
            // many points.
            if (target.x < x) {
                x = target.x;
            }
            if (target.y < y) {
                y = target.y;
            }
            if (target.z < z) {
                z = target.z;
            }
        }


        /// <summary>
        /// Get the minimum vector values between two vectors.
        /// </summary>
        /// 
        /// <param name="target1">     first vector. </param>
        /// <param name="target2">     second vector. </param>
        public void min(MathVec3 target1, MathVec3 target2)
        {
            // On equal values the target2 component is taken, but they are the same number either
            // way. Either argument may be this vector.
            x = target1.x < target2.x ? target1.x : target2.x;
            y = target1.y < target2.y ? target1.y : target2.y;
            z = target1.z < target2.z ? target1.z : target2.z;
        }


        /// <summary>
        /// Check for the maximum values on each axis and reset them.
        /// </summary>
        /// 
        /// <param name="target">     vector maximum values to check against. </param>
        public void max(MathVec3 target)
        {
            // This accumulates component-wise maximums in place; it pairs with min for bounds.
            if (target.x > x) {
                x = target.x;
            }
            if (target.y > y) {
                y = target.y;
            }
            if (target.z > z) {
                z = target.z;
            }
        }


        /// <summary>
        /// Get the maximum vector values between two vectors.
        /// </summary>
        /// 
        /// <param name="target1">     first vector. </param>
        /// <param name="target2">     second vector. </param>
        public void max(MathVec3 target1, MathVec3 target2)
        {
            // If a component is NaN, the comparison is false and the target2 component is chosen.
            x = target1.x > target2.x ? target1.x : target2.x;
            y = target1.y > target2.y ? target1.y : target2.y;
            z = target1.z > target2.z ? target1.z : target2.z;
        }


        /// <summary> Normalize the target vector </summary>
        /// 
        /// <param name="target">     vector to be normalized. </param>
        public void normalize (MathVec3 target)
        {
            // A zero-length target leaves this vector unchanged, including any earlier values,
            // rather than writing zero or NaN.
            double lengthSquared = target.x * target.x + target.y * target.y + target.z * target.z;

            if (lengthSquared != 0)
            {
                // For (0, 3, 4) the factor is 0.2, giving (0, 0.6, 0.8).
                double i = 1.0 / Math.Sqrt(lengthSquared);

                x = target.x * i;
                y = target.y * i;
                z = target.z * i;
            }
        }


        /// <summary> Normalize the vector </summary>
        public void normalize ()
        {
            // A zero vector is left as (0, 0, 0), so callers needing a unit vector must check
            // isZero first.
            double lengthSquared = x * x + y * y + z * z;

            if (lengthSquared != 0)
            {
                double i = 1.0 / Math.Sqrt (lengthSquared);

                x *= i;
                y *= i;
                z *= i;
            }
        }


        /// <summary> Inverse the values of the target vector. </summary>
        /// 
        /// <param name="target">     target vector to be inversed. </param>
        public void invert (MathVec3 target)
        {
            // The target may be this vector, since each axis reads its own field before writing
            // it.
            x = -target.x;
            y = -target.y;
            z = -target.z;
        }


        /// <summary> Inverse the values of this vector. </summary>
        public void invert ()
        {
            x = -x;
            y = -y;
            z = -z;
        }


        /// <summary>
        /// Get the dot scalar value between this vector and another.
        /// </summary>
        /// 
        /// <param name="target">     target vector to check against. </param>
        /// 
        /// <returns>       scalar dot value. </returns>
        public double dot (MathVec3 target)
        {
            // This equals the product of the lengths times the cosine of the angle between the
            // vectors; it is 0 for perpendicular vectors.
            return x * target.x + y * target.y + z * target.z;
        }


        /// <summary>
        /// Add two vectors together.
        /// </summary>
        /// 
        /// <param name="vec1">     first vector. </param>
        /// <param name="vec2">     second vector. </param>
        public void add (MathVec3 vec1, MathVec3 vec2)
        {
            // Either argument may be this vector.
            x = vec1.x + vec2.x;
            y = vec1.y + vec2.y;
            z = vec1.z + vec2.z;
        }


        /// <summary>
        /// Add another vectors to this one.
        /// </summary>
        /// 
        /// <param name="vec">     vector to add. </param>
        public void add (MathVec3 vec)
        {
            x = x + vec.x;
            y = y + vec.y;
            z = z + vec.z;
        }


        /// <summary>
        /// Add a vector to a value on all axis.
        /// </summary>
        /// 
        /// <param name="vec">     vector being added. </param>
        /// <param name="value">   value to add to vector. </param>
        public void add (MathVec3 vec, double value)
        {
            // This is a scalar added to every axis, unlike add(vec), which works per component.
            x = vec.x + value;
            y = vec.y + value;
            z = vec.z + value;
        }


        /// <summary>
        /// Add a value on all axis to this vector.
        /// </summary>
        /// 
        /// <param name="value">     value to add to vector. </param>
        public void add (double value)
        {
            // For (1, 2, 3) plus 1, the result is (2, 3, 4).
            x = x + value;
            y = y + value;
            z = z + value;
        }


        /// <summary>
        /// Subtract one vector from another.
        /// </summary>
        /// 
        /// <param name="thisVec">        first vector. </param>
        /// <param name="minusThisVec">   vector to subtract. </param>
        public void subtract (MathVec3 thisVec, MathVec3 minusThisVec)
        {
            // The order is thisVec minus minusThisVec.
            x = thisVec.x - minusThisVec.x;
            y = thisVec.y - minusThisVec.y;
            z = thisVec.z - minusThisVec.z;
        }


        /// <summary>
        /// Subtract another vector from this one.
        /// </summary>
        /// 
        /// <param name="vec">     vector to subtract. </param>
        public void subtract (MathVec3 vec)
        {
            x = x - vec.x;
            y = y - vec.y;
            z = z - vec.z;
        }


        /// <summary>
        /// Subtract a vector by a value on all axis.
        /// </summary>
        /// 
        /// <param name="vec">     vector being subtracted from. </param>
        /// <param name="value">   value to subtract from vector. </param>
        public void subtract (MathVec3 vec, double value)
        {
            // The same scalar is subtracted from every component of vec.
            x = vec.x - value;
            y = vec.y - value;
            z = vec.z - value;
        }


        /// <summary>
        /// Subtract a value on all axis from this vector.
        /// </summary>
        /// 
        /// <param name="value">     value to subtract from vector. </param>
        public void subtract (double value)
        {
            x = x - value;
            y = y - value;
            z = z - value;
        }


        /// <summary>
        /// Multiply two vectors together.
        /// </summary>
        /// 
        /// <param name="vec1">     first vector. </param>
        /// <param name="vec2">     second vector. </param>
        public void multiply (MathVec3 vec1, MathVec3 vec2)
        {
            // This is a component-wise product, not a dot or cross product.
            x = vec1.x * vec2.x;
            y = vec1.y * vec2.y;
            z = vec1.z * vec2.z;
        }


        /// <summary>
        /// Multiple the target vector by a factor.
        /// </summary>
        /// 
        /// <param name="target">     vector to be multiplied. </param>
        /// <param name="factor">     scalar factor to multiply vector by. </param>
        public void multiply (MathVec3 target, double factor) 
        {
            // The target may be this vector.
            x = target.x * factor;
            y = target.y * factor;
            z = target.z * factor;
        }


        /// <summary>
        /// Multiply another vector by this one.
        /// </summary>
        /// 
        /// <param name="withVec">     vector to be multiplied with. </param>
        public void multiply (MathVec3 withVec)
        {
            x = x * withVec.x;
            y = y * withVec.y;
            z = z * withVec.z;
        }


        /// <summary>
        /// Multiple this vector by a factor.
        /// </summary>
        /// 
        /// <param name="factor">     scalar factor to multiply vector by. </param>
        public void multiply (double factor)
        {
            x = x * factor;
            y = y * factor;
            z = z * factor;
        }


        /// <summary>
        /// Divide one vector by another.
        /// </summary>
        /// 
        /// <param name="thisVec">        first vector. </param>
        /// <param name="byThisVec">      vector to divide by. </param>
        public void divide (MathVec3 thisVec, MathVec3 byThisVec)
        {
            // A zero component in byThisVec gives infinity or NaN; this is not checked.
            x = thisVec.x / byThisVec.x;
            y = thisVec.y / byThisVec.y;
            z = thisVec.z / byThisVec.z;
        }


        /// <summary>
        /// Divide the target vector by a divisor.
        /// </summary>
        /// 
        /// <param name="target">     vector to be divided. </param>
        /// <param name="divisor">    scalar divisor to divide vector by. </param>
        public void divide (MathVec3 target, double divisor) 
        {
            // The reciprocal is computed once. A divisor of 0 turns the components into infinity,
            // or NaN for zero components.
            double i = 1.0f / divisor;

            x = target.x * i;
            y = target.y * i;
            z = target.z * i;
        }


        /// <summary>
        /// Divide this vector by another.
        /// </summary>
        /// 
        /// <param name="byThisVec">      vector to divide by. </param>
        public void divide (MathVec3 byThisVec) 
        {
            // Dividing by a zero component is not checked.
            x = x / byThisVec.x;
            y = y / byThisVec.y;
            z = z / byThisVec.z;
        }


        /// <summary>
        /// Divide this vector by a divisor.
        /// </summary>
        /// 
        /// <param name="divisor">    scalar divisor to divide vector by. </param>
        public void divide (double divisor) 
        {
            // For divisor 4, each component is multiplied by 0.25.
            double i = 1.0f / divisor;

            x = x * i;
            y = y * i;
            z = z * i;
        }


        /// <summary>
        /// Check the lerp vector between two vectors.
        /// </summary>
        /// 
        /// <param name="vec1">     first vector. </param>
        /// <param name="vec2">     second vector. </param>
        /// <param name="amount">         lerp amount between vectors. </param>
        public void lerp (MathVec3 vec1, MathVec3 vec2, double amount) 
        {
            // amount is not clamped, so values outside 0 to 1 extrapolate past vec1 or vec2.
            x = vec1.x + (vec2.x - vec1.x) * amount;
            y = vec1.y + (vec2.y - vec1.y) * amount;
            z = vec1.z + (vec2.z - vec1.z) * amount;
        }


        /// <summary>
        /// Lerp this vector towards another.
        /// </summary>
        /// 
        /// <param name="target">     vector to lerp towards. </param>
        /// <param name="amount">     lerp amount between vector. </param>
        public void lerp (MathVec3 target, double amount) 
        {
            // Repeated calls with a fixed amount approach the target without ever reaching it.
            x = x + (target.x - x) * amount;
            y = y + (target.y - y) * amount;
            z = z + (target.z - z) * amount;
        }


        /// <summary>
        /// Check the smooth step vector between two vectors.
        /// </summary>
        /// 
        /// <param name="vec1">     first vector. </param>
        /// <param name="vec2">     second vector. </param>
        /// <param name="amount">         smooth step amount between vectors. </param>
        public void smoothStep (MathVec3 vec1, MathVec3 vec2, double amount) 
        {
            // Each axis is eased on its own through MathUtils.hermiteZeroTangents with the same
            // amount.
            x = MathUtils.hermiteZeroTangents(vec1.x, vec2.x, amount);
            y = MathUtils.hermiteZeroTangents(vec1.y, vec2.y, amount);
            z = MathUtils.hermiteZeroTangents(vec1.z, vec2.z, amount);
        }


        /// <summary>
        /// Smooth step this vector towards another.
        /// </summary>
        /// 
        /// <param name="target">     vector to smooth step towards. </param>
        /// <param name="amount">     smooth step amount between vector. </param>
        public void smoothStep (MathVec3 target, double amount) 
        {
            // The current components serve as the start values.
            x = MathUtils.hermiteZeroTangents(x, target.x, amount);
            y = MathUtils.hermiteZeroTangents(y, target.y, amount);
            z = MathUtils.hermiteZeroTangents(z, target.z, amount);
        }


        /// <summary>
        /// Check the hermite vector between two vectors and their tangents.
        /// </summary>
        /// 
        /// <param name="vec1">         first vector. </param>
        /// <param name="tangent1">     first vector tangent. </param>
        /// <param name="vec2">         second vector. </param>
        /// <param name="tangent2">     second vector tangent. </param>
        /// <param name="amount">       smooth step amount between vectors. </param>
        public void hermite (MathVec3 vec1, MathVec3 tangent1, MathVec3 vec2, MathVec3 tangent2, double amount) 
        {
            // The arguments are passed per axis in the order value, tangent, value, tangent.
            x = MathUtils.hermiteValue (vec1.x, tangent1.x, vec2.x, tangent2.x, amount);
            y = MathUtils.hermiteValue (vec1.y, tangent1.y, vec2.y, tangent2.y, amount);
            z = MathUtils.hermiteValue (vec1.z, tangent1.z, vec2.z, tangent2.z, amount);
        }


        /// <summary>
        /// Cross the values of two vectors.
        /// </summary>
        /// 
        /// <param name="vec1">         first vector to cross. </param>
        /// <param name="vec2">         second vector to cross. </param>
        public void cross(MathVec3 vec1, MathVec3 vec2) 
        {
            // Both products are computed before any field is written, because vec1 or vec2 may be
            // this vector and z is overwritten first.
            double crossX = vec1.y * vec2.z - vec2.y * vec1.z;
            double crossY = vec1.z * vec2.x - vec2.z * vec1.x;

            // z is written before x and y are assigned from the saved values. The result follows
            // the right-hand rule: posX crossed with posY gives posZ.
            z = vec1.x * vec2.y - vec2.x * vec1.y;
            x = crossX;
            y = crossY;
        }


        /// <summary>
        /// Cross the values of another vector with this one.
        /// </summary>
        /// 
        /// <param name="withVec">         vector to cross with. </param>
        public void cross(MathVec3 withVec) 
        {
            // The saved crossX and crossY keep x and z from being read after they are overwritten.
            double crossX = y * withVec.z - withVec.y * z;
            double crossY = z * withVec.x - withVec.z * x;

            // This writes z while x and y still hold their old values, which is required for the
            // new z.
            z = x * withVec.y - withVec.x * y;
            x = crossX;
            y = crossY;
        }


        /// <summary>
        /// Get a vector that is perpendicular to this one.
        /// </summary>
        /// 
		/// <param name="perpendicular">    perpendicular vector to be set. </param>
		/// <param name="normalize">        flag to normalize result or not. </param>
		public void getPerpendicular (MathVec3 perpendicular, bool normalize)
        {
            // The axis crossed against is the one on which this vector has the smallest absolute
            // component, which keeps the cross product well away from zero. For this (1, 0, 0) the
            // choice is posZ, giving (0, -1, 0).
            double absX = x < 0 ? -x : x;
            double absY = y < 0 ? -y : y;
            double absZ = z < 0 ? -z : z;

            if (absX < absY) {
                // perpendicular must not be this vector, because cross writes its result while
                // still reading this. The static axis vectors are shared, so they must never be
                // modified.
                perpendicular.cross(this, absX < absZ ? posX : posZ);
            }
            else {
                perpendicular.cross(this, absY < absZ ? posY : posZ);
            }

            // When normalize is false, the length equals this vector's length times the sine of
            // the angle to the chosen axis. A zero input gives (0, 0, 0) either way.
            if (normalize) {
                perpendicular.normalize();
            }
        }


        /// <summary>
        /// Reflect vector across a normal.
        /// </summary>
        /// 
        /// <param name="vector">     vector to be reflected. </param>
        /// <param name="normal">     vector normal to be used as axis. </param>
        public void reflect (MathVec3 vector, MathVec3 normal) 
        {
            // The formula assumes normal has unit length; otherwise the reflected part is scaled
            // by the square of its length.
            double dot2 = (vector.x * normal.x + vector.y * normal.y + vector.z * normal.z) * 2;

            x = vector.x - dot2 * normal.x;
            y = vector.y - dot2 * normal.y;
            z = vector.z - dot2 * normal.z;
        }


        /// <summary>
        /// Reflect this vector across a normal.
        /// </summary>
        /// 
        /// <param name="normal">     vector normal to be used as axis. </param>
        public void reflect (MathVec3 normal) 
        {
            // dot2 is taken before any component changes, so updating in place is correct.
            double dot2 = (x * normal.x + y * normal.y + z * normal.z) * 2;

            x = x - dot2 * normal.x;
            y = y - dot2 * normal.y;
            z = z - dot2 * normal.z;
        }


        /// <summary>
        /// Angular difference in radians between this vector and another.
        /// </summary>
        /// 
        /// <param name="vectorX">    vector x location to check diff against. </param>
        /// <param name="vectorY">    vector y location to check diff against. </param>
        /// <param name="vectorZ">    vector z location to check diff against. </param>
        public double diffAngleRadians (double vectorX, double vectorY, double vectorZ) 
        {
            // A zero-length vector gives NaN, as does a ratio pushed just beyond ±1 by rounding.
            double dot = x * vectorX + y * vectorY + z * vectorZ;
            double len1 = Math.Sqrt (x * x + y * y + z * z);
            double len2 = Math.Sqrt (vectorX * vectorX + vectorY * vectorY + vectorZ * vectorZ);

            return Math.Acos (dot / (len1 * len2));
        }


        /// <summary>
        /// Angular difference in radians between this vector and another.
        /// </summary>
        /// 
        /// <param name="vector">    target vector to check against. </param>
        public double diffAngleRadians(MathVec3 vector) 
        {
            // The result lies between 0 and PI and carries no sign or rotation axis.
            double dot = x * vector.x + y * vector.y + z * vector.z;
            double len1 = Math.Sqrt (x * x + y * y + z * z);
            double len2 = Math.Sqrt (vector.x * vector.x + vector.y * vector.y + vector.z * vector.z);

            return Math.Acos (dot / (len1 * len2));
        }


        /// <summary>
        /// Angular difference in degrees between this vector and another.
        /// </summary>
        /// 
        /// <param name="vectorX">    vector x location to check diff against. </param>
        /// <param name="vectorY">    vector y location to check diff against. </param>
        /// <param name="vectorZ">    vector z location to check diff against. </param>
        public double diffAngleDegrees (double vectorX, double vectorY, double vectorZ) 
        {
            // The result is unsigned and lies between 0 and 180 degrees; it is NaN for zero-length
            // input.
            double dot = x * vectorX + y * vectorY + z * vectorZ;
            double len1 = Math.Sqrt (x * x + y * y + z * z);
            double len2 = Math.Sqrt (vectorX * vectorX + vectorY * vectorY + vectorZ * vectorZ);

            return Math.Acos (dot / (len1 * len2)) * (180.0 / Math.PI);
        }


        /// <summary>
        /// Angular difference in degrees between this vector and another.
        /// </summary>
        /// 
        /// <param name="vector">    target vector to check against. </param>
        public double diffAngleDegrees (MathVec3 vector) 
        {
            // For (1, 0, 0) and (0, 1, 0), the result is 90.
            double dot = x * vector.x + y * vector.y + z * vector.z;
            double len1 = Math.Sqrt (x * x + y * y + z * z);
            double len2 = Math.Sqrt (vector.x * vector.x + vector.y * vector.y + vector.z * vector.z);

            return Math.Acos (dot / (len1 * len2)) * (180.0 / Math.PI);
        }
    }
}
