using System;

namespace Rendering.Mathe
{
    /// <summary>
    /// Stores values for vectors.
    /// The class also provides math functions for manipulating or comparing vectors.
    /// Vectors are used in 2d space to represent locations, directions, and distances.
    /// For example, locations can represent the vertex of a shape.
    /// Directions can represent a ray or pick ray.
    /// Distances can represent the offset between two vertices.
    /// Vectors can be added to and subtracted from each other.
    /// They can also be multiplied or divided by scalars.
    /// MathVec2 maintains a static list of common vector values.
    /// </summary>
    public class MathVec2
    {
        /// <summary> Zero vector value (0, 0). </summary>
        public static MathVec2 zero = new MathVec2( 0, 0);

        /// <summary> One vector value (1, 1). </summary>
        public static MathVec2 one = new MathVec2( 1, 1);

        /// <summary> Negative x vector value (-1, 0). </summary>
        public static MathVec2 negX = new MathVec2(-1, 0);
        /// <summary> Postive x vector value (1, 0).  </summary>
        public static MathVec2 posX = new MathVec2( 1, 0);
        /// <summary> Negative y vector value (0, -1). </summary>
        public static MathVec2 negY= new MathVec2(0, -1);
        /// <summary> Positive y vector value (0, 1). </summary>
        public static MathVec2 posY= new MathVec2(0,  1);


        /// <summary> x vector coordinate. </summary>
        public double x;
        /// <summary> y vector coordinate. </summary>
        public double y;


        /// <summary> Default constructor for a zeroed vector values (0, 0). </summary>
        public MathVec2 ()
        {
            // The float literals widen to exactly 0.0 in the double fields, so the vector starts
            // as (0, 0).
            x = 0.0f;
            y = 0.0f;
        }


        /// <summary>
        /// Copy constructor for a vector.
        /// </summary>
        /// 
        /// <param name="source">          Vector values to copy from.  </param>
        public MathVec2 (MathVec2 source)
        {
            // A null source throws a NullReferenceException here, before any field is written.
            x = source.x;
            y = source.y;
        }


        /// <summary>
        /// Constructor for a vector with values.
        /// </summary>
        /// 
        /// <param name="x">          x vector coordinate. </param>
        /// <param name="y">          y vector coordinate. </param>
        public MathVec2 (double x, double y)
        {
            this.x = x;
            this.y = y;
        }


        /// <summary>
        /// Get angle in degrees of vector values (-180, 180)
        /// </summary>
        /// 
        /// <param name="deltaX">          delta difference on x axis. </param>
        /// <param name="deltaY">          delta difference on y axis. </param>
        /// 
        /// <returns> vector angle in degrees. </returns>
        public static double getAngleDegrees (double deltaX, double deltaY)
        {
            // Atan2 takes y first; swapping the arguments mirrors the angle across the diagonal.
            // For (1, 1) the result is 45, and for (-1, 0) it is 180.
            return Math.Atan2 (deltaY, deltaX) * (180.0 / Math.PI);
        }


        /// <summary>
        /// Get angle in radians of vector values (-PI, PI)
        /// </summary>
        /// 
        /// <param name="deltaX">          delta difference on x axis. </param>
        /// <param name="deltaY">          delta difference on y axis. </param>
        /// 
        /// <returns> vector angle in radians. </returns>
        public static double getAngleRadians (double deltaX, double deltaY)
        {
            // The result stays within -PI to PI. For (0, -1) it is -PI/2, and (0, 0) gives 0
            // rather than failing.
            return Math.Atan2 (deltaY, deltaX);
        }


        /// <summary>
        /// Resets the vector coordinates to zero.
        /// </summary>
        public void reset ()
        {
            x = 0.0f;
            y = 0.0f;
        }


        /// <summary>
        /// Checks if a vector coordinates have no values.
        /// </summary>
        /// 
        /// <returns>       true if x and y are zero, false otherwise. </returns>
        public bool isZero ()
        {
            // This is exact comparison, so a value such as 1e-300 left over from arithmetic counts
            // as non-zero; use isSameAs with a range to get a tolerance.
            return x == 0 && y == 0;
        }


        /// <summary>
        /// Checks if a the vector is in the same location in space as another.
        /// </summary>
        /// 
        /// <param name="target">     target vector being checked. </param>
        /// 
        /// <returns>       true if x and y are the same, false otherwise. </returns>
        public bool isSameAs (MathVec2 target)
        {
            // This is exact double equality, so the result is false whenever either side holds
            // NaN, even when compared with itself.
            return x == target.x && y == target.y;
        }


        /// <summary>
        /// Checks if a the vector is near in location in space as another.
        /// </summary>
        /// 
        /// <param name="target">     target vector being checked. </param>
        /// <param name="range">      range to check target. </param>
        /// 
        /// <returns>       true if x and y are near, false otherwise. </returns>
        public bool isSameAs(MathVec2 target, double range)
        {
            // The check runs on each axis separately, giving a square box of half-width range
            // rather than a circle. For range 1, (0, 0) and (1, 1) count as near even though they
            // are about 1.414 apart.
            double delta = target.x - x;

            // The range is inclusive, so a delta of exactly range still passes. A negative range
            // rejects every input.
            if (delta > range || delta < -range)
                return false;

            // The assignment inside the condition reuses delta for the y axis; x has already
            // passed when this line runs.
            if ((delta = target.y - y) > range || delta < -range)
                return false;

            return true;
        }


        /// <summary>
        /// Copy vector values from another.
        /// </summary>
        /// 
        /// <param name="target">     target vector to copy. </param>
        public void copy (MathVec2 target)
        {
            x = target.x;
            y = target.y;
        }


        /// <summary>
        /// Get the length of the vector.
        /// </summary>
        /// 
        /// <returns>       vector length. </returns>
        public double length ()
        {
            // Squaring can overflow to infinity once a component is larger than about 1e154, even
            // when the true length would fit in a double.
            return Math.Sqrt (x * x + y * y);
        }


        /// <summary>
        /// Get the square length of the vector.
        /// </summary>
        /// 
        /// <returns>       vector square length. </returns>
        public double lengthSquared ()
        {
            // This skips the square root. Compare it against a squared threshold, since the
            // ordering of lengths is kept.
            return x * x + y * y;
        }


        /// <summary>
        /// Get the distrance between this vector and another.
        /// </summary>
        /// 
        /// <param name="toVector">     vector to calculate distance to. </param>
        /// 
        /// <returns>       vector distance between. </returns>
        public double distance(MathVec2 toVector)
        {
            // The result is symmetric, so swapping this vector and toVector gives the same
            // distance.
            double distX = toVector.x - x;
            double distY = toVector.y - y;

            return Math.Sqrt(distX * distX + distY * distY);
        }


        /// <summary>
        /// Get the square distrance between this vector and another.
        /// </summary>
        /// 
        /// <param name="toVector">     vector to calculate distance to. </param>
        /// 
        /// <returns>       vector square distance between. </returns>
        public double distanceSquared (MathVec2 toVector)
        {
            // Use this for comparing distances; the closest-point code in intersectLine relies on
            // it.
            double distX = toVector.x - x;
            double distY = toVector.y - y;

            return distX * distX + distY * distY;
        }


        /// <summary>
        /// Clamp the vector to between the target maximum and minimum values.
        /// </summary>
        /// 
        /// <param name="min">     minimum value to check vector against. </param>
        /// <param name="max">     maximum value to check vector against. </param>
        public void clamp (double min, double max)
        {
            // If min is greater than max, a value below min is set to min and never checked
            // against max, so min takes priority.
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
        }


        /// <summary>
        /// Clamp the vector to the target maximum and minimum values between each axis.
        /// </summary>
        /// 
        /// <param name="min">     vector minimum values to check against. </param>
        /// <param name="max">     vector maximum values to check against. </param>
        public void clamp (MathVec2 min, MathVec2 max)
        {
            // Each axis is clamped on its own, so min and max act as the corners of an
            // axis-aligned box.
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
        }


        /// <summary>
        /// Check for the minimum values on each axis and reset them.
        /// </summary>
        /// 
        /// <param name="target">     vector minimum values to check against. </param>
        public void min(MathVec2 target) 
        {
            // This accumulates a component-wise minimum, as when growing a bounds box. The x and y
            // axes may come from different targets.
            if (target.x < x) {
                x = target.x;
            }
            if (target.y < y) {
                y = target.y;
            }
        }


        /// <summary>
        /// Check for the maximum values on each axis and reset them.
        /// </summary>
        /// 
        /// <param name="target">     vector maximum values to check against. </param>
        public void max(MathVec2 target) 
        {
            // This accumulates a component-wise maximum; it pairs with min to build axis-aligned
            // bounds.
            if (target.x > x) {
                x = target.x;
            }
            if (target.y > y) {
                y = target.y;
            }
        }


        /// <summary> Normalize the target vector </summary>
        /// 
        /// <param name="target">     vector to be normalized. </param>
        public void normalize (MathVec2 target) 
        {
            // A zero-length target leaves this vector unchanged rather than copying zero or
            // producing NaN. Callers cannot tell that case apart from success.
            double lengthSquared = target.x * target.x + target.y * target.y;

            if (lengthSquared != 0)
            {
                // Multiplying by the reciprocal saves a division per component. For (3, 4) the
                // factor is 1/5, giving (0.6, 0.8).
                double i = 1.0 / Math.Sqrt(lengthSquared);

                x = target.x * i;
                y = target.y * i;
            }
        }


        /// <summary> Normalize the vector </summary>
        public void normalize() 
        {
            // A zero vector stays (0, 0), so the result is unit length only when the input was
            // non-zero.
            double lengthSquared = x * x + y * y;

            if (lengthSquared != 0)
            {
                double i = 1.0 / Math.Sqrt(lengthSquared);

                x *= i;
                y *= i;
            }
        }


        /// <summary> Inverse the values of the target vector. </summary>
        /// 
        /// <param name="target">     target vector to be inversed. </param>
        public void invert (MathVec2 target) 
        {
            // The target may be this vector, since each component reads only its own field before
            // writing it.
            x = -target.x;
            y = -target.y;
        }


        /// <summary> Inverse the values of this vector. </summary>
        public void invert() 
        {
            x = -x;
            y = -y;
        }


        /// <summary>
        /// Get the dot scalar value between this vector and another.
        /// </summary>
        /// 
        /// <param name="target">     target vector to check against. </param>
        /// 
        /// <returns>       scalar dot value. </returns>
        public double dot (MathVec2 target) 
        {
            // The result is positive when the vectors point the same way, zero when perpendicular,
            // and negative when opposed. reflect and intersectRay rely on this.
            return x * target.x + y * target.y;
        }


        /// <summary>
        /// Add two vectors together.
        /// </summary>
        /// 
        /// <param name="vec1">     first vector. </param>
        /// <param name="vec2">     second vector. </param>
        public void add (MathVec2 vec1, MathVec2 vec2) 
        {
            // Because each axis is read before it is written, vec1 or vec2 may be this same
            // vector.
            x = vec1.x + vec2.x;
            y = vec1.y + vec2.y;
        }


        /// <summary>
        /// Add another vectors to this one.
        /// </summary>
        /// 
        /// <param name="vec">     vector to add. </param>
        public void add (MathVec2 vec) 
        {
            x = x + vec.x;
            y = y + vec.y;
        }


        /// <summary>
        /// Subtract one vector from another.
        /// </summary>
        /// 
        /// <param name="thisVec">        first vector. </param>
        /// <param name="minusThisVec">   vector to subtract. </param>
        public void subtract (MathVec2 thisVec, MathVec2 minusThisVec) 
        {
            // The order is thisVec minus minusThisVec. For (5, 2) and (1, 1) the result is (4, 1).
            x = thisVec.x - minusThisVec.x;
            y = thisVec.y - minusThisVec.y;
        }


        /// <summary>
        /// Subtract another vector from this one.
        /// </summary>
        /// 
        /// <param name="vec">     vector to subtract. </param>
        public void subtract (MathVec2 vec) 
        {
            x = x - vec.x;
            y = y - vec.y;
        }


        /// <summary>
        /// Multiply two vectors together.
        /// </summary>
        /// 
        /// <param name="vec1">     first vector. </param>
        /// <param name="vec2">     second vector. </param>
        public void multiply (MathVec2 vec1, MathVec2 vec2) 
        {
            // This is a component-wise (Hadamard) product, not a dot or cross product.
            x = vec1.x * vec2.x;
            y = vec1.y * vec2.y;
        }


        /// <summary>
        /// Multiply another vector by this one.
        /// </summary>
        /// 
        /// <param name="withVec">     vector to be multiplied with. </param>
        public void multiply (MathVec2 withVec) 
        {
            x = x * withVec.x;
            y = y * withVec.y;
        }


        /// <summary>
        /// Multiple the target vector by a factor.
        /// </summary>
        /// 
        /// <param name="target">     vector to be multiplied. </param>
        /// <param name="factor">     scalar factor to multiply vector by. </param>
        public void multiply (MathVec2 target, double factor) 
        {
            // The target may be this vector; intersectRay passes other vectors here after storing
            // its intermediate result in this one.
            x = target.x * factor;
            y = target.y * factor;
        }


        /// <summary>
        /// Multiply this vector by a factor.
        /// </summary>
        /// 
        /// <param name="factor">     scalar factor to multiply vector by. </param>
        public void multiply (double factor) 
        {
            x = x * factor;
            y = y * factor;
        }


        /// <summary>
        /// Divide one vector by another.
        /// </summary>
        /// 
        /// <param name="thisVec">        first vector. </param>
        /// <param name="byThisVec">      vector to divide by. </param>
        public void divide (MathVec2 thisVec, MathVec2 byThisVec) 
        {
            // A zero component in byThisVec gives infinity, or NaN when 0 is divided by 0; this is
            // not checked.
            x = thisVec.x / byThisVec.x;
            y = thisVec.y / byThisVec.y;
        }


        /// <summary>
        /// Divide the target vector by a divisor.
        /// </summary>
        /// 
        /// <param name="target">     vector to be divided. </param>
        /// <param name="divisor">    scalar divisor to divide vector by. </param>
        public void divide (MathVec2 target, double divisor) 
        {
            // The reciprocal is computed once and each component is multiplied by it. A divisor of
            // 0 makes i infinite, so the components become infinite, or NaN for zero components.
            double i = 1.0f / divisor;

            x = target.x * i;
            y = target.y * i;
        }


        /// <summary>
        /// Divide this vector by another.
        /// </summary>
        /// 
        /// <param name="byThisVec">      vector to divide by. </param>
        public void divide (MathVec2 byThisVec) 
        {
            // Dividing by a zero component is not checked and gives infinity or NaN.
            x = x / byThisVec.x;
            y = y / byThisVec.y;
        }


        /// <summary>
        /// Divide this vector by a divisor.
        /// </summary>
        /// 
        /// <param name="divisor">    scalar divisor to divide vector by. </param>
        public void divide (double divisor) 
        {
            // This takes the same reciprocal path as the two-argument overload. For divisor 4, i
            // is 0.25.
            double i = 1.0f / divisor;

            x = x * i;
            y = y * i;
        }


        /// <summary>
        /// Check the lerp vector between two vectors.
        /// </summary>
        /// 
        /// <param name="vec1">     first vector. </param>
        /// <param name="vec2">     second vector. </param>
        /// <param name="amount">         lerp amount between vectors. </param>
        public void lerp (MathVec2 vec1, MathVec2 vec2, double amount) 
        {
            // An amount of 0 gives vec1 and 1 gives vec2. Values outside 0 to 1 are not clamped
            // and extrapolate: with amount 2, vec1 (0, 0) and vec2 (1, 1) give (2, 2).
            x = vec1.x + (vec2.x - vec1.x) * amount;
            y = vec1.y + (vec2.y - vec1.y) * amount;
        }


        /// <summary>
        /// Lerp this vector towards another.
        /// </summary>
        /// 
        /// <param name="target">     vector to lerp towards. </param>
        /// <param name="amount">     lerp amount between vector. </param>
        public void lerp (MathVec2 target, double amount) 
        {
            // Calling this repeatedly with a fixed amount such as 0.1 approaches the target ever
            // more closely but never quite reaches it.
            x = x + (target.x - x) * amount;
            y = y + (target.y - y) * amount;
        }


        /// <summary>
        /// Check the smooth step vector between two vectors.
        /// </summary>
        /// 
        /// <param name="vec1">     first vector. </param>
        /// <param name="vec2">     second vector. </param>
        /// <param name="amount">         smooth step amount between vectors. </param>
        public void smoothStep (MathVec2 vec1, MathVec2 vec2, double amount) 
        {
            // Each axis is eased separately through MathUtils.hermiteZeroTangents using the same
            // amount.
            x = MathUtils.hermiteZeroTangents(vec1.x, vec2.x, amount);
            y = MathUtils.hermiteZeroTangents(vec1.y, vec2.y, amount);
        }


        /// <summary>
        /// Smooth step this vector towards another.
        /// </summary>
        /// 
        /// <param name="target">     vector to smooth step towards. </param>
        /// <param name="amount">     smooth step amount between vector. </param>
        public void smoothStep (MathVec2 target, double amount) 
        {
            // This vector's current components serve as the start values, so calling it repeatedly
            // eases from a moving start point.
            x = MathUtils.hermiteZeroTangents(x, target.x, amount);
            y = MathUtils.hermiteZeroTangents(y, target.y, amount);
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
        public void hermite (MathVec2 vec1, MathVec2 tangent1, MathVec2 vec2, MathVec2 tangent2, double amount) 
        {
            // The tangents are passed to MathUtils.hermiteValue per axis, interleaved with the
            // positions in the order value, tangent, value, tangent.
            x = MathUtils.hermiteValue (vec1.x, tangent1.x, vec2.x, tangent2.x, amount);
            y = MathUtils.hermiteValue (vec1.y, tangent1.y, vec2.y, tangent2.y, amount);
        }


        /// <summary>
        /// Reflect vector across a normal.
        /// </summary>
        /// 
        /// <param name="vector">     vector to be reflected. </param>
        /// <param name="normal">     vector normal to be used as axis. </param>
        public void reflect (MathVec2 vector, MathVec2 normal) 
        {
            // The formula v - 2(v·n)n assumes normal has unit length; any other length scales the
            // reflected part. For v (1, -1) and n (0, 1), the result is (1, 1).
            double dot2 = (vector.x * normal.x + vector.y * normal.y) * 2;

            x = vector.x - dot2 * normal.x;
            y = vector.y - dot2 * normal.y;
        }


        /// <summary>
        /// Reflect this vector across a normal.
        /// </summary>
        /// 
        /// <param name="normal">     vector normal to be used as axis. </param>
        public void reflect (MathVec2 normal) 
        {
            // dot2 is taken from the original x and y before either is overwritten, so updating in
            // place is correct.
            double dot2 = (x * normal.x + y * normal.y) * 2;

            x = x - dot2 * normal.x;
            y = y - dot2 * normal.y;
        }


        /// <summary>
        /// Rotate the vector coordinates around the 0,0 point.
        /// </summary>
        /// 
        /// <param name="locX">          vector x location being rotated. </param>
        /// <param name="locY">          vector y location being rotated. </param>
        /// <param name="angleDegrees">  angle in degrees to rotate by. </param>
        public void rotateDegrees (double locX, double locY, double angleDegrees) 
        {
            // This is a counter-clockwise rotation for positive angles in a y-up frame. Rotating
            // (1, 0) by 90 gives approximately (0, 1), with tiny floating-point error in x.
            double angleInRads = angleDegrees * (Math.PI / 180.0);
            double cosRad = Math.Cos (angleInRads);
            double sinRad = Math.Sin (angleInRads);

            // The result replaces this vector; its previous value is not used.
            x = (locX * cosRad) - (locY * sinRad);
            y = (locX * sinRad) + (locY * cosRad);
        }


        /// <summary>
        /// Rotate the vector coordinates around a location.
        /// </summary>
        /// 
        /// <param name="location">      vector location being rotated. </param>
        /// <param name="angleDegrees">  angle in degrees to rotate by. </param>
        public void rotateDegrees (MathVec2 location, double angleDegrees) 
        {
            // The location is copied into locals first so that passing this vector as location
            // still rotates from its original values.
            double angleInRads = angleDegrees * (Math.PI / 180.0);
            double cosRad = Math.Cos (angleInRads);
            double sinRad = Math.Sin (angleInRads);

            double locX = location.x;
            double locY = location.y;

            x = (locX * cosRad) - (locY * sinRad);
            y = (locX * sinRad) + (locY * cosRad);
        }


        /// <summary>
        /// Rotate the vector coordinates around the 0,0 point.
        /// </summary>
        /// 
        /// <param name="angleDegrees">    angle in degrees to rotate by. </param>
        public void rotateDegrees (double angleDegrees) {
            double angleInRads = angleDegrees * (Math.PI / 180.0);
            double cosRad = Math.Cos (angleInRads);
            double sinRad = Math.Sin (angleInRads);

            // Both old components are kept because y must be computed from the x value before it
            // was rotated.
            double xx = x;
            double yy = y;

            x = (xx * cosRad) - (yy * sinRad);
            y = (xx * sinRad) + (yy * cosRad);
        }


        /// <summary>
        /// Rotate the vector coordinates around a location.
        /// </summary>
        /// 
        /// <param name="locX">          vector x location being rotated. </param>
        /// <param name="locY">          vector y location being rotated. </param>
        /// <param name="angleRadians">  angle in radians to rotate by. </param>
        public void rotateRadians (double locX, double locY, double angleRadians) 
        {
            // Cos and Sin are called twice each per axis; the result matches the degree overload
            // without the conversion.
            x = (locX * Math.Cos (angleRadians)) - (locY * Math.Sin (angleRadians));
            y = (locX * Math.Sin (angleRadians)) + (locY * Math.Cos (angleRadians));
        }


        /// <summary>
        /// Rotate the vector coordinates around a location.
        /// </summary>
        /// 
        /// <param name="location">      vector location being rotated. </param>
        /// <param name="angleRadians">  angle in radians to rotate by. </param>
        public void rotateRadians (MathVec2 location, double angleRadians) 
        {
            // The locals protect against location being this same vector, since x is written
            // before y is computed.
            double locX = location.x;
            double locY = location.y;

            x = (locX * Math.Cos (angleRadians)) - (locY * Math.Sin (angleRadians));
            y = (locX * Math.Sin (angleRadians)) + (locY * Math.Cos (angleRadians));
        }


        /// <summary>
        /// Rotate the vector coordinates around the 0,0 point.
        /// </summary>
        /// 
        /// <param name="angleRadians">  angle in radians to rotate by. </param>
        public void rotateRadians (double angleRadians) 
        {
            // Without these copies, y would be computed from the already rotated x.
            double xx = x;
            double yy = y;

            x = (xx * Math.Cos (angleRadians)) - (yy * Math.Sin (angleRadians));
            y = (xx * Math.Sin (angleRadians)) + (yy * Math.Cos (angleRadians));
        }


        /// <summary>
        /// Angular difference in degrees between this vector and another.
        /// </summary>
        /// 
        /// <param name="vectorX">    vector x location to check diff against. </param>
        /// <param name="vectorY">    vector y location to check diff against. </param>
        public double diffAngleDegrees (double vectorX, double vectorY) 
        {
            // For a zero-length vector the divisor is 0 and the result is NaN. Rounding can push
            // the ratio just past ±1, which also makes Acos return NaN.
            double dot  = x * vectorX + y * vectorY;
            double len1 = Math.Sqrt (x * x + y * y);
            double len2 = Math.Sqrt (vectorX * vectorX + vectorY * vectorY);

            // The result is unsigned and lies between 0 and 180, so it cannot distinguish
            // clockwise from counter-clockwise; use angleDegrees for a signed direction.
            return Math.Acos (dot / (len1 * len2)) * (180.0 / Math.PI);
        }


        /// <summary>
        /// Angular difference in degrees between this vector and another.
        /// </summary>
        /// 
        /// <param name="vector">    target vector to check against. </param>
        public double diffAngleDegrees (MathVec2 vector) 
        {
            // If either vector has zero length, the result is NaN.
            double dot = x * vector.x + y * vector.y;
            double len1 = Math.Sqrt (x * x + y * y);
            double len2 = Math.Sqrt (vector.x * vector.x + vector.y * vector.y);

            return Math.Acos (dot / (len1 * len2)) * (180.0 / Math.PI);
        }


        /// <summary>
        /// Angular difference in radians between this vector and another.
        /// </summary>
        /// 
        /// <param name="vectorX">    vector x location to check diff against. </param>
        /// <param name="vectorY">    vector y location to check diff against. </param>
        public double diffAngleRadians (double vectorX, double vectorY) 
        {
            // The result lies between 0 and PI for non-zero vectors, and is NaN for a zero-length
            // input.
            double dot  = x * vectorX + y * vectorY;
            double len1 = Math.Sqrt (x * x + y * y);
            double len2 = Math.Sqrt (vectorX * vectorX + vectorY * vectorY);

            return Math.Acos (dot / (len1 * len2));
        }


        /// <summary>
        /// Angular difference in radians between this vector and another.
        /// </summary>
        /// 
        /// <param name="vector">    target vector to check against. </param>
        public double diffAngleRadians (MathVec2 vector) 
        {
            // This is the same as the component overload. Nearly parallel vectors may return NaN
            // if rounding takes the ratio beyond 1.
            double dot = x * vector.x + y * vector.y;
            double len1 = Math.Sqrt (x * x + y * y);
            double len2 = Math.Sqrt (vector.x * vector.x + vector.y * vector.y);

            return Math.Acos (dot / (len1 * len2));
        }


        /// <summary>
        /// Get the angle in degrees of the vector.
        /// </summary>
        /// 
        /// <returns>   angle of the vector in degrees. </returns>
        public double angleDegrees ()
        {
            return Math.Atan2 (y, x) * (180.0 / Math.PI);
        }


        /// <summary>
        /// Get the angle in degrees from the vector to a location.
        /// </summary>
        /// 
        /// <param name="center">   target vector to check against. </param>
        /// 
        /// <returns>   angle from the vector to the target vector in degrees. </returns>
        public double angleDegrees (MathVec2 center) 
        {
            // The angle is measured from center to this vector, not the reverse. For this (0, 1)
            // and center (0, 0), the result is 90.
            return Math.Atan2 (y - center.y, x - center.x) * (180.0 / Math.PI);
        }


        /// <summary>
        /// Get the angle in degrees from the vector to a location.
        /// </summary>
        /// 
        /// <param name="centerX">   x location to check against. </param>
        /// <param name="centerY">   y location to check against. </param>
        /// 
        /// <returns>   angle from the vector to the location in degrees. </returns>
        public double angleDegrees (double centerX, double centerY) 
        {
            // The direction runs from (centerX, centerY) toward this vector, giving a range of
            // -180 to 180.
            return Math.Atan2 (y - centerY, x - centerX) * (180.0 / Math.PI);
        }


        /// <summary>
        /// Get the angle in radians of the vector.
        /// </summary>
        /// 
        /// <returns>   angle of the vector in radians. </returns>
        public double angleRadians ()
        {
            return Math.Atan2 (y, x);
        }


        /// <summary>
        /// Get the angle in radians from the vector to a location.
        /// </summary>
        /// 
        /// <param name="center">   target vector to check against. </param>
        /// 
        /// <returns>   angle from the vector to the target vector in radians. </returns>
        public double angleRadians (MathVec2 center)
        {
            // The direction runs from center to this vector; swapping them adds or subtracts PI.
            return Math.Atan2 (y - center.y, x - center.x);
        }


        /// <summary>
        /// Get the angle in radians from the vector to a location.
        /// </summary>
        /// 
        /// <param name="centerX">   x location to check against. </param>
        /// <param name="centerY">   y location to check against. </param>
        /// 
        /// <returns>   angle from the vector to the location in radians. </returns>
        public double angleRadians (double centerX, double centerY) 
        {
            // The result lies between -PI and PI and is 0 when the point coincides with the
            // center.
            return Math.Atan2 (y - centerY, x - centerX);
        }


        /// <summary>
        /// Get the radius of an object when rotated. Normally set with 0 degrees and the objects width and height.
        /// </summary>
        /// 
        /// <param name="radiusX">          initial radius on the x axis. </param>
        /// <param name="radiusY">          initial radius on the y axis. </param>
        /// <param name="angleInDegrees">  angle of object. </param>
        public void getRotationBounds (double radiusX, double radiusY, double angleInDegrees) 
        {
            // This rotates the corner (radiusX, radiusY); the result is written into this vector
            // and then read back.
            rotateDegrees (radiusX, radiusY, angleInDegrees);

            // Only the magnitude matters, since the bounding box is symmetric about the origin.
            double x1 = x < 0 ? -x : x;
            double y1 = y < 0 ? -y : y;

            // The second diagonal (radiusX, -radiusY) is needed because one corner alone
            // underestimates the box at some angles. The other two corners are negatives of these
            // and give the same absolute values.
            rotateDegrees (radiusX, -radiusY, angleInDegrees);

            double x2 = x < 0 ? -x : x;
            double y2 = y < 0 ? -y : y;

            // The result is the half-extent of the axis-aligned box holding the rotated rectangle.
            // For radii (1, 0) at 90 degrees it is about (0, 1).
            x = x1 > x2 ? x1 : x2;
            y = y1 > y2 ? y1 : y2;
        }


        /// <summary>
        /// Project a point onto a ray.
        /// </summary>
        /// For a ray with origin and direction and a point:
        /// get the vector from the ray origin to the point, scale the ray direction by
        /// its dot product with that vector, and add the result to the ray origin.
        /// <param name="rayLocation">    ray origin. </param>
        /// <param name="rayDirection">   ray direction. </param>
        /// <param name="point">          point vector for intersecting. </param>
        public void intersectRay (MathVec2 rayLocation, MathVec2 rayDirection, MathVec2 point)
        {
            // The order matters: this vector first holds point minus origin, and dot below reads
            // it. rayDirection must be unit length, or the projection is scaled. This also breaks
            // if this vector is rayLocation or rayDirection, since they are overwritten first.
            subtract(point, rayLocation);
            // This overwrites this vector with the direction scaled by the signed distance along
            // it. A negative dot places the result behind the origin, because the ray is not
            // clamped.
            multiply(rayDirection, dot(rayDirection));
            // For origin (0, 0), direction (1, 0) and point (3, 4), the result is (3, 0).
            add(rayLocation);
        }


        /// <summary>
        /// Get the point on a line between two points that is closest to a point.
        /// </summary>
        /// 
        /// <param name="loc1">     line vector A. </param>
        /// <param name="loc2">     line vector B. </param>
        /// <param name="point">    point vector for intersecting. </param>
        public void intersectLine(MathVec2 loc1, MathVec2 loc2, MathVec2 point)
        {
            // line vector
            double lineX = loc2.x - loc1.x;
            // The line vector runs from loc1 to loc2.
            double lineY = loc2.y - loc1.y;

            // get line length
            double lineLen = Math.Sqrt (lineX * lineX + lineY * lineY);

            // When the segment degenerates to a single point, the input point is returned
            // unchanged, not loc1.
            if (lineLen == 0) {
                copy(point);
                return;
            }

            // The reciprocal is reused to scale both components to unit length.
            lineLen = 1.0 / lineLen;

            // normalize distances
            lineX = lineX * lineLen;
            // The unit direction makes dot below a true distance along the line.
            lineY = lineY * lineLen;

            // From here on this vector is overwritten, so it must not be loc1, loc2 or point.
            subtract(point, loc1);
            // This is the signed distance from loc1 along the line to the foot of the
            // perpendicular.
            double dot = lineX * x + lineY * y;

            // center the vector between the points
            x = loc1.x + lineX * dot;
            // This is the projection onto the infinite line; it may still lie outside the segment.
            y = loc1.y + lineY * dot;

            // check which point is closest
            double dist1 = distanceSquared(loc1);
            // Squared distances are enough here because only their order and their size relative
            // to the squared segment length matter.
            double dist2 = distanceSquared(loc2);

            // set to result to the closest point
            if (dist1 < dist2) {
                // The projection is beyond loc1 exactly when it is nearer loc1 and farther from
                // loc2 than the segment is long. For loc1 (0, 0), loc2 (2, 0) and a projection at
                // (-1, 0): 9 > 4, so the result snaps to loc1.
                if (dist2 > loc1.distanceSquared (loc2)) {
                    copy(loc1);
                }
            }
            else {
                // This is the mirror test for falling past loc2. Ties on dist1 equal to dist2 come
                // here, but a point at the midpoint never exceeds the segment length, so it stays
                // as is.
                if (dist1 > loc1.distanceSquared (loc2)) {
                    copy(loc2);
                }
            }
        }
    }
}
