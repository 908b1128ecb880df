/*
 * Holds a mutable four-component vector of doubles and performs component-wise arithmetic,
 * comparison, clamping and interpolation on it. Operations that produce a vector write the result
 * into the instance they are called on rather than returning a new object. Callers can therefore
 * reuse one object as scratch space and chain steps by calling methods in sequence. Two-operand
 * forms compute from their arguments into this object, while one-operand forms use this object's
 * current value as the first operand. Spline-style blending hands each component to MathUtils.
 */
using System;

namespace Rendering.Mathe
{
    public class MathVec4
    {
        /// <summary>
        /// Components are public and mutable; every method reads and writes them directly, so any
        /// other holder of the same reference sees changes at once.
        /// </summary>
        public double x;
        public double y;
        public double z;
        public double w;

        /// <summary>
        /// These presets are single shared instances in static fields; a mutating call such as add
        /// or reset on one changes it for every later reader, so copy with the copy constructor
        /// before modifying.
        /// </summary>
        public static MathVec4 zero = new MathVec4(0.0, 0.0, 0.0, 0.0);
        public static MathVec4 one = new MathVec4(1.0, 1.0, 1.0, 1.0);

        public static MathVec4 negX = new MathVec4(-1.0, 0.0, 0.0, 0.0);
        public static MathVec4 posX = new MathVec4(1.0, 0.0, 0.0, 0.0);

        public static MathVec4 negY = new MathVec4(0.0, -1.0, 0.0, 0.0);
        public static MathVec4 posY = new MathVec4(0.0, 1.0, 0.0, 0.0);

        public static MathVec4 negZ = new MathVec4(0.0, 0.0, -1.0, 0.0);
        public static MathVec4 posZ = new MathVec4(0.0, 0.0, 1.0, 0.0);

        public static MathVec4 negW = new MathVec4(0.0, 0.0, 0.0, -1.0);
        public static MathVec4 posW = new MathVec4(0.0, 0.0, 0.0, 1.0);

        public MathVec4()
        {
            this.x = 0.0;
            this.y = 0.0;
            this.z = 0.0;
            this.w = 0.0;
        }

        /// <summary>
        /// Copies the four values, so later changes to source do not affect the new vector.
        /// </summary>
        public MathVec4(MathVec4 source)
        {
            this.x = source.x;
            this.y = source.y;
            this.z = source.z;
            this.w = source.w;
        }

        public MathVec4(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public void reset()
        {
            this.x = 0.0;
            this.y = 0.0;
            this.z = 0.0;
            this.w = 0.0;
        }

        public bool isZero()
        {
            // Uses exact equality, so a component left at a tiny rounding value such as 1e-17
            // makes this false; isSameAs with a range allows tolerance.
            return (this.x == 0.0 && this.y == 0.0 && this.z == 0.0 && this.w == 0.0);
        }

        public bool isSameAs(MathVec4 target)
        {
            return (this.x == target.x && this.y == target.y && this.z == target.z && this.w == target.w);
        }

        /// <summary>
        /// Tolerance is inclusive per component: with range 0.1 a difference of exactly 0.1 passes,
        /// while 0.11 returns false at the first failing component without checking the rest.
        /// </summary>
        public bool isSameAs(MathVec4 target, double range)
        {
            double difference;
            difference = target.x - this.x;
            if (difference > range || difference < -range)
                return (false);

            difference = target.y - this.y;
            if (difference > range || difference < -range)
                return (false);

            difference = target.z - this.z;
            if (difference > range || difference < -range)
                return (false);

            difference = target.w - this.w;
            if (difference > range || difference < -range)
                return (false);

            return (true);
        }

        public void copy(MathVec4 target)
        {
            this.x = target.x;
            this.y = target.y;
            this.z = target.z;
            this.w = target.w;
        }

        public double length()
        {
            // Includes w in the sum; (1, 2, 2, 0) gives sqrt(1 + 4 + 4 + 0) = 3.
            return (Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z + this.w * this.w));
        }

        /// <summary>
        /// Skips the square root, which is enough when only the order of lengths matters.
        /// </summary>
        public double lengthSquared()
        {
            return (this.x * this.x + this.y * this.y + this.z * this.z + this.w * this.w);
        }

        /// <summary>
        /// Subtraction order does not matter because each difference is squared; from (0,0,0,0) to
        /// (3,4,0,0) the result is 5.
        /// </summary>
        public double distance(MathVec4 toVector)
        {
            double xd;
            double yd;
            double zd;
            double wd;

            xd = toVector.x - this.x;
            yd = toVector.y - this.y;
            zd = toVector.z - this.z;
            wd = toVector.w - this.w;
            return (Math.Sqrt(xd * xd + yd * yd + zd * zd + wd * wd));
        }

        /// <summary>
        /// Same as distance without the root; the example above gives 25.
        /// </summary>
        public double distanceSquared(MathVec4 toVector)
        {
            double xd;
            double yd;
            double zd;
            double wd;

            xd = toVector.x - this.x;
            yd = toVector.y - this.y;
            zd = toVector.z - this.z;
            wd = toVector.w - this.w;
            return (xd * xd + yd * yd + zd * zd + wd * wd);
        }

        /// <summary>
        /// Each component is tested against min first and only checked against max when not below
        /// it; with min 0 and max 1, -2 becomes 0 and 3 becomes 1. If min exceeds max, a value
        /// below min ends at min.
        /// </summary>
        public void clamp(double min, double max)
        {
            if (this.x < min)
                this.x = min;
            else
                if (this.x > max)
                    this.x = max;

            if (this.y < min)
                this.y = min;
            else
                if (this.y > max)
                    this.y = max;

            if (this.z < min)
                this.z = min;
            else
                if (this.z > max)
                    this.z = max;

            if (this.w < min)
                this.w = min;
            else
                if (this.w > max)
                    this.w = max;
        }

        /// <summary>
        /// Same order as the scalar clamp, but each axis uses its own bounds, so x is limited only
        /// by min.x and max.x.
        /// </summary>
        public void clamp(MathVec4 min, MathVec4 max)
        {
            if (this.x < min.x)
                this.x = min.x;
            else
                if (this.x > max.x)
                    this.x = max.x;

            if (this.y < min.y)
                this.y = min.y;
            else
                if (this.y > max.y)
                    this.y = max.y;

            if (this.z < min.z)
                this.z = min.z;
            else
                if (this.z > max.z)
                    this.z = max.z;

            if (this.w < min.w)
                this.w = min.w;
            else
                if (this.w > max.w)
                    this.w = max.w;
        }

        /// <summary>
        /// Keeps the smaller value of each pair in place; repeated calls over several vectors leave
        /// the component-wise lowest values.
        /// </summary>
        public void min(MathVec4 target)
        {
            if (target.x < this.x)
                this.x = target.x;

            if (target.y < this.y)
                this.y = target.y;

            if (target.z < this.z)
                this.z = target.z;

            if (target.w < this.w)
                this.w = target.w;
        }

        public void max(MathVec4 target)
        {
            if (target.x > this.x)
                this.x = target.x;

            if (target.y > this.y)
                this.y = target.y;

            if (target.z > this.z)
                this.z = target.z;

            if (target.w > this.w)
                this.w = target.w;
        }

        public void normalize(MathVec4 target)
        {
            // The reciprocal is taken from target before any field is written, so target may be
            // this object. A zero-length target makes d infinite and every result component NaN.
            double d = 1.0 / (Math.Sqrt(target.x * target.x + target.y * target.y + target.z * target.z + target.w * target.w));

            this.x = target.x * d;
            this.y = target.y * d;
            this.z = target.z * d;
            this.w = target.w * d;
        }
        
        public void normalize()
        {
            // In-place form of the same reciprocal scaling; (3,4,0,0) gives d = 0.2 and becomes
            // (0.6, 0.8, 0, 0).
            double d = 1.0 / (Math.Sqrt(this.x * this.x + this.y * this.y + this.z * this.z + this.w * this.w));

            this.x *= d;
            this.y *= d;
            this.z *= d;
            this.w *= d; ;
        }

        /// <summary>
        /// Each component of target is read before its own slot is written, so target may be this
        /// object.
        /// </summary>
        public void invert(MathVec4 target)
        {
            this.x = -target.x;
            this.y = -target.y;
            this.z = -target.z;
            this.w = -target.w;
        }

        public void invert()
        {
            this.x = -this.x;
            this.y = -this.y;
            this.z = -this.z;
            this.w = -this.w;
        }

        /// <summary>
        /// Sums the products of all four components, w included; (1,2,3,4) with (1,0,0,1) gives 5.
        /// </summary>
        public double dot(MathVec4 target)
        {
            return (this.x * target.x + this.y * target.y + this.z * target.z + this.w * target.w);
        }

        /// <summary>
        /// Each result component depends only on the same component of the inputs, so this object
        /// may be passed as vec1 or vec2.
        /// </summary>
        public void add(MathVec4 vec1, MathVec4 vec2)
        {
            this.x = vec1.x + vec2.x;
            this.y = vec1.y + vec2.y;
            this.z = vec1.z + vec2.z;
            this.w = vec1.w + vec2.w;
        }

        public void add(MathVec4 vec)
        {
            this.x += vec.x;
            this.y += vec.y;
            this.z += vec.z;
            this.w += vec.w;
        }

        /// <summary>
        /// Result is thisVec minus minusThisVec; swapping the arguments flips the sign.
        /// </summary>
        public void subtract(MathVec4 thisVec, MathVec4 minusThisVec)
        {
            this.x = thisVec.x - minusThisVec.x;
            this.y = thisVec.y - minusThisVec.y;
            this.z = thisVec.z - minusThisVec.z;
            this.w = thisVec.w - minusThisVec.w;
        }

        public void subtract(MathVec4 vec)
        {
            this.x -= vec.x;
            this.y -= vec.y;
            this.z -= vec.z;
            this.w -= vec.w;
        }

        /// <summary>
        /// Component-wise product, not a dot product: (1,2,3,4) with (2,2,2,2) gives (2,4,6,8).
        /// </summary>
        public void multiply(MathVec4 vec1, MathVec4 vec2)
        {
            this.x = vec1.x * vec2.x;
            this.y = vec1.y * vec2.y;
            this.z = vec1.z * vec2.z;
            this.w = vec1.w * vec2.w;
        }

        public void multiply(MathVec4 withVec)
        {
            this.x *= withVec.x;
            this.y *= withVec.y;
            this.z *= withVec.z;
            this.w *= withVec.w;
        }

        public void multiply(double factor)
        {
            this.x *= factor;
            this.y *= factor;
            this.z *= factor;
            this.w *= factor;
        }

        /// <summary>
        /// Divides component by component; because these are doubles, a zero in byThisVec yields an
        /// infinity or NaN in that slot instead of throwing.
        /// </summary>
        public void divide(MathVec4 thisVec, MathVec4 byThisVec)
        {
            this.x = thisVec.x / byThisVec.x;
            this.y = thisVec.y / byThisVec.y;
            this.z = thisVec.z / byThisVec.z;
            this.w = thisVec.w / byThisVec.w;
        }

        /// <summary>
        /// Multiplies by one reciprocal instead of dividing four times; divisor 4 gives num 0.25,
        /// so (4,8,0,2) becomes (1,2,0,0.5). A zero divisor makes num infinite.
        /// </summary>
        public void divide(MathVec4 byQuat, double divisor)
        {
            double num;
            num = 1.0 / divisor;

            this.x = byQuat.x * num;
            this.y = byQuat.y * num;
            this.z = byQuat.z * num;
            this.w = byQuat.w * num;
        }

        /// <summary>
        /// amount 0 yields vec1 and 1 yields vec2; it is not clamped, so values outside 0..1
        /// extrapolate. For x1 = 2, x2 = 6 and amount 0.25: 2 + 4 × 0.25 = 3.
        /// </summary>
        public void lerp(MathVec4 vec1, MathVec4 vec2, double amount)
        {
            this.x = vec1.x + (vec2.x - vec1.x) * amount;
            this.y = vec1.y + (vec2.y - vec1.y) * amount;
            this.z = vec1.z + (vec2.z - vec1.z) * amount;
            this.w = vec1.w + (vec2.w - vec1.w) * amount;
        }

        /// <summary>
        /// Moves this toward target by the fraction amount of the remaining gap; with amount 0.5
        /// from 0 toward 8, successive calls give 4, 6, 7.
        /// </summary>
        public void lerp(MathVec4 target, double amount)
        {
            this.x += (target.x - this.x) * amount;
            this.y += (target.y - this.y) * amount;
            this.z += (target.z - this.z) * amount;
            this.w += (target.w - this.w) * amount;
        }

        /// <summary>
        /// Each component goes separately to MathUtils.hermiteZeroTangents with the same amount, so
        /// one axis never affects another.
        /// </summary>
        public void smoothStep(MathVec4 vec1, MathVec4 vec2, double amount)
        {
            this.x = MathUtils.hermiteZeroTangents(vec1.x, vec2.x, amount);
            this.y = MathUtils.hermiteZeroTangents(vec1.y, vec2.y, amount);
            this.z = MathUtils.hermiteZeroTangents(vec1.z, vec2.z, amount);
            this.w = MathUtils.hermiteZeroTangents(vec1.w, vec2.w, amount);
        }

        public void smoothStep(MathVec4 target, double amount)
        {
            // Current components serve as the start values; each field is read in the call before
            // being overwritten.
            this.x = MathUtils.hermiteZeroTangents(this.x, target.x, amount);
            this.y = MathUtils.hermiteZeroTangents(this.y, target.y, amount);
            this.z = MathUtils.hermiteZeroTangents(this.z, target.z, amount);
            this.w = MathUtils.hermiteZeroTangents(this.w, target.w, amount);
        }

        public void hermite(MathVec4 vec1, MathVec4 tangent1, MathVec4 vec2, MathVec4 tangent2, double amount)
        {
            // Per-component arguments follow the order start, start tangent, end, end tangent,
            // amount, matching this method's parameters.
            this.x = MathUtils.hermiteValue(vec1.x, tangent1.x, vec2.x, tangent2.x, amount);
            this.y = MathUtils.hermiteValue(vec1.y, tangent1.y, vec2.y, tangent2.y, amount);
            this.z = MathUtils.hermiteValue(vec1.z, tangent1.z, vec2.z, tangent2.z, amount);
            this.w = MathUtils.hermiteValue(vec1.w, tangent1.w, vec2.w, tangent2.w, amount);
        }


    }
}
