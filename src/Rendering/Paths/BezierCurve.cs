/*
 * Models a cubic Bezier curve by its start point, two control points and end point, and evaluates
 * points on it through repeated linear interpolation. The differences between neighbouring points
 * and a chord-sum estimate of the length are cached. finishCurve rebuilds that cache whenever the
 * touched flag is set, and the evaluators and getLength check the flag before each use. Static
 * helpers reshape control points so that two curves meeting end to start share one tangent line,
 * choosing between a symmetric joint and a one-sided fix according to which handles are collapsed.
 * createArc fills all four points to approximate a 45 or 90 degree piece of a circle or ellipse
 * that starts at one of eight compass positions.
 */
using System;

namespace Rendering.Paths
{
	/// <summary>
	/// A reference type with public fields: the joint helpers receive curves and rewrite their
	/// control points in place, so the caller's own instances change.
	/// </summary>
	class BezierCurve
    {
        /// <summary>
        /// Ways an arc can run from its start position: in createArc the clockwise spans end 45 or
        /// 90 degrees lower in angle than the start, and the counterclockwise spans end that much
        /// higher; for example right with clockwise90 ends at down.
        /// </summary>
        public enum arcSpans
        {
            clockwise45,
            clockwise90,
            counterWise45,
            counterWise90
        };
        /// <summary>
        /// Compass positions at 45 degree steps, counted with y growing upward: right is 0 degrees,
        /// up is 90 and downRight is 315. The numeric order is the index into sinValues and
        /// cosValues, so reordering the members would move every arc point.
        /// </summary>
        public enum arcLocs
        {
            right,
            upRight,
            up,
            upLeft,
            left,
            downLeft,
            down,
            downRight
        };

        /// <summary>
        /// Number of chords finishCurve sums when it estimates the length; the default and point
        /// constructors start from it.
        /// </summary>
        public const int kDefaultSegments = 32;
        /// <summary>
        /// Handle length, as a fraction of the radius, that makes a cubic curve follow a quarter
        /// circle closely. createArc lays it along the tangent for 90 degree spans and halves it
        /// for 45 degree spans.
        /// </summary>
        public const double kCircleControlPoint = 0.552284749831;
        /// <summary>
        /// Equals kCircleControlPoint times k45Deg, so it is the x or y part of a full handle laid
        /// along a diagonal. createArc uses it that way at the diagonal positions, and the joint
        /// methods scale chord lengths by it.
        /// </summary>
        public const double kCircleControlPoint45 = 0.390524291751;

        /// <summary>
        /// p0 is the start, p1 and p2 are the control points and p3 is the end. Code that writes
        /// these fields directly must also set touched; otherwise getLocationX and getLocationY
        /// combine the new points with the old cached deltas.
        /// </summary>
        public double p0x;
	    public double p0y;
	    public double p1x;
	    public double p1y;
	    public double p2x;
	    public double p2y;
	    public double p3x;
	    public double p3y;
	    /// <summary>
	    /// Chord count used by finishCurve; zero or a negative value skips the loop and reports a
	    /// length of 0.
	    /// </summary>
	    public int numLengthSegments;

        public bool touched;	// True when the points have changed and the information below needs to be updated.

        const double k45Deg = 0.7071067811865476;	//!< This is 0.5*sqrt(2).
        /// <summary>
        /// Both tables are indexed by the arcLocs value, so an index outside 0..7 throws
        /// IndexOutOfRangeException.
        /// </summary>
        static double[] sinValues = { 0.0, k45Deg, 1.0, k45Deg, 0.0, -k45Deg, -1.0, -k45Deg };
        static double[] cosValues = { 1.0, k45Deg, 0.0, -k45Deg, -1.0, -k45Deg, 0.0, k45Deg };
	
	    /// <summary>
	    /// Cached differences p1-p0, p2-p1 and p3-p2 that getLocationX and getLocationY read in
	    /// their first interpolation round; they are valid only while touched is false.
	    /// </summary>
	    double delta0x;
	    double delta0y;
	    double delta1x;
	    double delta1y;
	    double delta2x;
	    double delta2y;
	    /// <summary>
	    /// Chord-sum length, valid only after finishCurve has run.
	    /// </summary>
	    double length;

        /// <summary>
        /// All points stay at 0.0 and touched is set, so the first query builds zero deltas and a
        /// length of 0 for a curve that is a single point.
        /// </summary>
        public BezierCurve()
        {
            this.numLengthSegments = kDefaultSegments;
            this.touched = true;
        }

        /// <summary>
        /// The copy takes over the points, the segment count, the cache and the touched flag, so a
        /// copy of an up-to-date source needs no recomputation.
        /// </summary>
        public BezierCurve(BezierCurve source)
        {
            duplicate(source);
        }

        public BezierCurve(double p0x, double p0y, double p1x, double p1y, double p2x, double p2y, double p3x, double p3y)
        {
            this.p0x = p0x;
            this.p0y = p0y;
            this.p1x = p1x;
            this.p1y = p1y;
            this.p2x = p2x;
            this.p2y = p2y;
            this.p3x = p3x;
            this.p3y = p3y;
            this.numLengthSegments = kDefaultSegments;
            this.touched = true;
        }

        /// <summary>
        /// touched is cleared before anything else because the loop below calls getLocationX and
        /// getLocationY, which call finishCurve again while touched is set; clearing it later would
        /// recurse without end. The deltas must be filled before the loop as well, since those
        /// evaluators read them.
        /// </summary>
        void finishCurve()
        {
            this.touched = false;

            delta0x = p1x - p0x;
            delta0y = p1y - p0y;
            delta1x = p2x - p1x;
            delta1y = p2y - p1y;
            delta2x = p3x - p2x;
            delta2y = p3y - p2y;

            // Calculate the total length of the curve.
            this.length = 0;
            // The curve is sampled at numLengthSegments+1 evenly spaced parameter values, and the
            // straight distances between neighbouring samples are summed. For p0=(0,0), p1=(1,0),
            // p2=(2,0), p3=(3,0) every chord lies on the x axis and the sum is 3 for any count. On
            // a bent curve the sum cannot exceed the true arc length, and a higher count generally
            // narrows the gap.
            if (numLengthSegments > 0)
            {
                // Starting at p0 makes the first chord run from the start point to ratio 1/n.
                double thisx = p0x, thisy = p0y;
                double prevx = p0x;
                double prevy = p0y;
                double ratio;
                double dx, dy;

                for (int i = 1; i <= numLengthSegments; i++)
                {
                    // Find out previous and current x and y.
                    prevx = thisx;
                    prevy = thisy;
                    // The last step reaches exactly 1.0, so the final chord ends at p3.
                    ratio = (double)i / (double)numLengthSegments;
                    thisx = getLocationX(ratio);
                    thisy = getLocationY(ratio);

                    dx = thisx - prevx;
                    dy = thisy - prevy;

                    length += Math.Sqrt(dx*dx + dy*dy);
                }
            }
        }

        /// <summary>
        /// Returns the position's index 0..7 in declaration order, the same index the sine and
        /// cosine tables use.
        /// </summary>
        static public int convertArcLocToValue(arcLocs arcLoc)
        {
            return (int)arcLoc;
        }

        /// <summary>
        /// Out-of-range values fall back to right instead of throwing; for example both 8 and -1
        /// give right. The result is therefore always a usable index for arcSin and arcCos.
        /// </summary>
        static public arcLocs convertValueToArcLoc( int value )
        {
            if (value < (int)arcLocs.right || value > (int)arcLocs.downRight)
                return arcLocs.right;
		    return (arcLocs)value;
        }
        /// <summary>
        /// Table lookup of the sine at the position's angle; for example upLeft gives k45Deg and
        /// down gives -1.
        /// </summary>
        static public double arcSin(arcLocs arcLoc)
	    {
		    return sinValues[(int)arcLoc];
	    }

        /// <summary>
        /// Cosine counterpart of arcSin; for example left gives -1 and downRight gives k45Deg.
        /// </summary>
        static public double arcCos(arcLocs arcLoc)
        {
            return cosValues[(int)arcLoc];
        }

        /// <summary>
        /// Quadratic Bezier value of one coordinate from two rounds of linear interpolation. A
        /// ratio of 0 returns p0, 1 returns p2, and 0.5 gives (p0 + 2*p1 + p2)/4.
        /// </summary>
        static public double getQuadraticLoc(double p0, double p1, double p2, double ratio)
        {
            double ab = p0 + (p1-p0)*ratio;
            double bc = p1 + (p2-p1)*ratio;
            return ab + (bc-ab)*ratio;
        }

        /// <summary>
        /// Cubic Bezier value of one coordinate from three rounds of interpolation. Example at
        /// ratio 0.5 with p0..p3 = 0, 0, 8, 8: ab=0, bc=4, cd=8, abc=2, bcd=6, and the result is 4,
        /// matching (p0+3*p1+3*p2+p3)/8. It gives the same value as getLocationX/Y but works from
        /// the raw points with no cache.
        /// </summary>
        static public double getBezierLoc(double p0, double p1, double p2, double p3, double ratio)
        {
            double ab = p0 + (p1-p0)*ratio;
            double bc = p1 + (p2-p1)*ratio;
            double cd = p2 + (p3-p2)*ratio;
            double abc = ab + (bc-ab)*ratio;
            double bcd = bc + (cd-bc)*ratio;
            return abc + (bcd-abc)*ratio;
        }
	
        /*******************************************************************
        * Calculate a smooth joint for the tangents between the two curves.
        * (Including the joint point itself.)
        *******************************************************************/
        static public void calculateSmoothJoint(BezierCurve theCurve1, BezierCurve theCurve2)
        {
            // Both vectors start at the joint. dx1 points from curve1's end back toward its start,
            // and dx2 points from curve2's start toward its end. The first handle is anchored at
            // curve1.p3 and the second at curve2.p0, so the joint is smooth only if those two are
            // the same point.
            double dx1 = theCurve1.p0x - theCurve1.p3x;
            double dy1 = theCurve1.p0y - theCurve1.p3y;
            double dx2 = theCurve2.p3x - theCurve2.p0x;
            double dy2 = theCurve2.p3y - theCurve2.p0y;

            // Get the angle of the two lines.
            double angle1 = Math.Atan2(dy1, dx1);
            double angle2 = Math.Atan2(dy2, dx2);

            // Get the angle difference.
            double angleDiff = angle2 - angle1;
            // Math.Atan2 returns values in (-π, π], so the raw difference lies in (-2π, 2π). One
            // wrap of 2π brings it into [-π, π], and its sign then tells which way the chords turn
            // at the joint.
            if (angleDiff > Math.PI)
            {
                angleDiff -= 2.0 * Math.PI;
            }
            else if (angleDiff < -Math.PI)
            {
                angleDiff += 2.0 * Math.PI;
            }

            // Get the angle of the new bezier tangent.
            double tangentAngle;
            // tangentAngle is chosen so that angle1 - tangentAngle and angle2 + tangentAngle
            // always differ by exactly π or -π, which puts the two new handles on opposite sides
            // of one line through the joint. Example: chords at a right angle give angleDiff = π/2
            // and tangentAngle = π/4, so the handles point at angle1 - π/4 and angle1 + 3π/4. A
            // straight joint (±π) gives 0, and each handle then lies on its own chord.
            if (angleDiff < 0)
            {
                tangentAngle = (-Math.PI - angleDiff) * 0.5;
            }
            else
            {
                tangentAngle = (Math.PI - angleDiff) * 0.5;
            }

            // calculate the length of tangents that we should move each by.
            double length1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1) * BezierCurve.kCircleControlPoint45;
            double length2 = Math.Sqrt(dx2 * dx2 + dy2 * dy2) * BezierCurve.kCircleControlPoint45;
            // Set the new tangent points.
            theCurve1.p2x = theCurve1.p3x + Math.Cos(angle1 - tangentAngle) * length1;
            theCurve1.p2y = theCurve1.p3y + Math.Sin(angle1 - tangentAngle) * length1;
            theCurve2.p1x = theCurve2.p0x + Math.Cos(angle2 + tangentAngle) * length2;
            theCurve2.p1y = theCurve2.p0y + Math.Sin(angle2 + tangentAngle) * length2;
            theCurve1.touched = true;
            theCurve2.touched = true;
        }

        /**********************************************************
        * This method automatically determines if we have a smooth
        * joint point between the two curves, or if we should only
        * adjust one of the tangents.
        **********************************************************/
        static public void autoSmoothJoint(BezierCurve theCurve1, BezierCurve theCurve2)
        {
            // Decides what kind of desire was intended for a joint.
            // We determine  this by the relative positions of the points.
            int caseIndex = 0;
            // The test uses exact floating-point equality, so a handle counts as collapsed only
            // when it sits precisely on its endpoint. Bit 1 marks curve1.p2 lying on curve1.p3,
            // and bit 2 marks curve2.p1 lying on curve2.p0.
            if (theCurve1.p2x == theCurve1.p3x && theCurve1.p2y == theCurve1.p3y)
                caseIndex |= 1;
            if (theCurve2.p1x == theCurve2.p0x && theCurve2.p1y == theCurve2.p0y)
                caseIndex |= 2;
            // Case 3 builds a symmetric joint from the two chords and returns early. Case 1 aims
            // curve1's handle opposite curve2's existing one, and case 2 does the reverse. Case 0,
            // where both handles are already set, leaves both curves and their touched flags as
            // they were.
            if (caseIndex == 3)
            {
                // both tangents are at 0.
                calculateSmoothJoint(theCurve1, theCurve2);
                return;
            }
            else if (caseIndex == 1)
            {
                // only the first tangent (p2) is at 0.
                theCurve1.calculateControl2(theCurve2);
            }
            else if (caseIndex == 2)
            {
                // only the second tangent (p1) is at 0.
                theCurve2.calculateControl1(theCurve1);
            }
        }

        /****************************************************
        * Re-assign all points and options from an exisiting
        * BezierCurve.
        ***************************************************/
        public void duplicate(BezierCurve source)
        {
            // The cached deltas, length and touched flag are copied together with the points, so
            // the copy's cache is exactly as valid as the source's.
            p0x = source.p0x;
            p0y = source.p0y;
            p1x = source.p1x;
            p1y = source.p1y;
            p2x = source.p2x;
            p2y = source.p2y;
            p3x = source.p3x;
            p3y = source.p3y;
            numLengthSegments = source.numLengthSegments;
            touched = source.touched;
            delta0x = source.delta0x;
            delta0y = source.delta0y;
            delta1x = source.delta1x;
            delta1y = source.delta1y;
            delta2x = source.delta2x;
            delta2y = source.delta2y;
            length = source.length;
        }

        /*******************************************************************
        * Get the approximate total length of the curve.
        *******************************************************************/
        public double getLength()
        {
            // The cache is rebuilt lazily only when touched, so repeated calls after the first
            // just return the stored value.
            if (touched)
                finishCurve();
            return length;
        }

        /*******************************************************************
        * Get the current x position based on the given ratio of elapsed
        * distance along the curve.  ratio should go from 0.0 to 1.0
        *******************************************************************/
        public double getLocationX(double ratio)
        {
            // The interpolation steps are the same as in getBezierLoc, but the first round uses
            // the cached delta0x..delta2x, so finishCurve must have run; the touched check ensures
            // that. ratio is the curve parameter: 0 returns p0x, 1 returns p3x, and values outside
            // 0..1 extrapolate past the endpoints.
            if (touched)
                finishCurve();

            // First round: points at ratio along each of the three edges of the control polygon.
            double d0xPos = p0x + delta0x * ratio;
            double d1xPos = p1x + delta1x * ratio;
            double d2xPos = p2x + delta2x * ratio;

            // Second round interpolates between neighbouring first-round points, and the return
            // line does the third.
            double tangent1 = d0xPos + (d1xPos - d0xPos) * ratio;
            double tangent2 = d1xPos + (d2xPos - d1xPos) * ratio;

            return tangent1 + (tangent2 - tangent1) * ratio;
        }

        /*******************************************************************
        * Get the current y position based on the given ratio of elapsed
        * distance along the curve.  ratio should go from 0.0 to 1.0
        *******************************************************************/
        public double getLocationY(double ratio)
        {
            // Y counterpart of getLocationX, using the cached delta0y..delta2y under the same
            // touched check.
            if (touched)
                finishCurve();

            double d0yPos = p0y + delta0y * ratio;
            double d1yPos = p1y + delta1y * ratio;
            double d2yPos = p2y + delta2y * ratio;

            double tangent1 = d0yPos + (d1yPos - d0yPos) * ratio;
            double tangent2 = d1yPos + (d2yPos - d1yPos) * ratio;

            return tangent1 + (tangent2 - tangent1) * ratio;
        }

        /*******************************************************************
        * Calculates a smooth joint between 2 bezier curves.
        * The current curve's first control point will be adjusted.
        *******************************************************************/
        public void calculateControl1(BezierCurve prevCurve)
        {
            // touched is set first so that every exit, including the early return, marks this
            // curve's cache stale.
            touched = true;
            // Determine what the average angle of this point is.
            double endX = prevCurve.p3x - prevCurve.p2x;
            double endY = prevCurve.p3y - prevCurve.p2y;
            double endLength = Math.Sqrt(endX*endX + endY*endY);

            // A collapsed previous handle gives no direction, so p1 collapses onto p0 as well,
            // which also avoids dividing by zero below.
            if (endLength == 0)
            {
                // Somehow the control points were not set planer to the start and
                // end points.  So, we don't have a curve.
                p1x = p0x;
                p1y = p0y;
                return;
            }

            double diffX = p3x - p0x;
            double diffY = p3y - p0y;
            double ratio;

            // Determine the length we need to apply.
            ratio = Math.Sqrt(diffX*diffX + diffY*diffY) * BezierCurve.kCircleControlPoint45 / endLength;

            p1x = p0x + endX*ratio;
            p1y = p0y + endY*ratio;
        }

        /*******************************************************************
        * Calculates a smooth joint between 2 bezier curves.
        * The current curve's second control point will be adjusted.
        *******************************************************************/
        public void calculateControl2(BezierCurve nextCurve)
        {
            // touched is set first so that both exits leave the cache marked stale.
            touched = true;
            // Determine what the average angle of this point is.
            double startX = nextCurve.p1x - nextCurve.p0x;
            double startY = nextCurve.p1y - nextCurve.p0y;
            double startLength = Math.Sqrt(startX*startX + startY*startY);

            // A collapsed next handle gives no direction, so p2 collapses onto p3 and no division
            // by zero occurs.
            if (startLength == 0)
            {
                // Somehow the control points were not set planer to the start and
                // end points.  So, we don't have a curve.
                p2x = p3x;
                p2y = p3y;
                return;
            }

            double diffX = p3x - p0x;
            double diffY = p3y - p0y;
            double ratio;

            // Determine the length we need to apply.
            ratio = Math.Sqrt( diffX*diffX + diffY*diffY ) * BezierCurve.kCircleControlPoint45 / startLength;

            p2x = p3x - startX*ratio;
            p2y = p3y - startY*ratio;
        }

        /*******************************************************************
        * Offset all points in the curve by the specified amount.
        *******************************************************************/
        public void offset( double amountX, double amountY )
        {
            // Translation leaves the differences between points and the length unchanged, so the
            // cache stays valid and touched is not needed.
            p0x += amountX;
            p0y += amountY;
            p1x += amountX;
            p1y += amountY;
            p2x += amountX;
            p2y += amountY;
            p3x += amountX;
            p3y += amountY;
        }

        public void mirrorX()
        {
            // Reflects the curve across the y axis. The x deltas are negated along with the
            // points, so the cache stays consistent, and the length does not change under
            // reflection.
            p0x = -p0x;
            p1x = -p1x;
            p2x = -p2x;
            p3x = -p3x;
            delta0x = -delta0x;
            delta1x = -delta1x;
            delta2x = -delta2x;
        }

        public void mirrorY()
        {
            // Reflects the curve across the x axis, negating the y deltas in step with the points
            // so the cache stays valid.
            p0y = -p0y;
            p1y = -p1y;
            p2y = -p2y;
            p3y = -p3y;
            delta0y = -delta0y;
            delta1y = -delta1y;
            delta2y = -delta2y;
        }

        /*****************
	    * Note: Clockwise in conventional illustration looks like:
	    *  +y
	    *  ^
	    *  |
	    *  |
	    *  +------> +x
	    *
	    * Clockwise in Screen looks like (note !flipped):
	    *  +------> +x
	    *  |
	    *  |
	    *  V
	    *  +y
	    *****************/
        public void createArc(arcLocs arcLoc, arcSpans arcSpan, double centerX1, double centerY1, double centerX2, double centerY2,
                                double radiusX1, double radiusY1, double radiusX2, double radiusY2)
        {
            // Generate the start point.
            p0x = centerX1 + arcCos(arcLoc) * radiusX1;
            p0y = centerY1 + arcSin(arcLoc) * radiusY1;
            // Setting touched here is enough because nothing reads the cache before the switch
            // finishes.
            this.touched = true;

            // Generate the control points based on the span.
            switch (arcLoc)
            {
                default:
                    break;
                // At right the tangent is vertical, so p1 keeps p0's x and moves only in y.
                // Clockwise spans end at down or downRight; counterclockwise spans end at up or
                // upRight.
                case arcLocs.right:
                    switch (arcSpan)
                    {
                        default:
                            break;
                        case arcSpans.clockwise90:
                            p1x = p0x;
                            p1y = p0y - BezierCurve.kCircleControlPoint * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.down) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.down) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint * radiusX2;
                            p2y = p3y;
                            break;
                        // A 45 degree span uses half of the 90 degree handle. At the diagonal end
                        // that half is split into equal x and y parts with kCircleControlPoint45.
                        case arcSpans.clockwise45:
                            p1x = p0x;
                            p1y = p0y - BezierCurve.kCircleControlPoint * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.downRight) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.downRight) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint45 * radiusX2 * 0.5;
                            p2y = p3y + BezierCurve.kCircleControlPoint45 * radiusY2 * 0.5;
                            break;
                        case arcSpans.counterWise90:
                            p1x = p0x;
                            p1y = p0y + BezierCurve.kCircleControlPoint * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.up) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.up) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint * radiusX2;
                            p2y = p3y;
                            break;
                        case arcSpans.counterWise45:
                            p1x = p0x;
                            p1y = p0y + BezierCurve.kCircleControlPoint * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.upRight) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.upRight) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint45 * radiusX2 * 0.5;
                            p2y = p3y - BezierCurve.kCircleControlPoint45 * radiusY2 * 0.5;
                            break;
                    }
                    break;
                // At a diagonal start the handle has equal x and y parts of kCircleControlPoint45
                // times the radius. Together they have a full 90 degree handle's length along the
                // 45 degree tangent: radius 10 gives an offset of (3.905, -3.905), about 5.52
                // long.
                case arcLocs.upRight:
                    switch (arcSpan)
                    {
                        default:
                            break;
                        case arcSpans.clockwise90:
                            p1x = p0x + BezierCurve.kCircleControlPoint45 * radiusX1;
                            p1y = p0y - BezierCurve.kCircleControlPoint45 * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.downRight) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.downRight) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint45 * radiusX2;
                            p2y = p3y + BezierCurve.kCircleControlPoint45 * radiusY1;
                            break;
                        // Clockwise by 45 degrees this arc ends at right, where the tangent is
                        // vertical, so p2 keeps p3's x and takes half a full handle in y.
                        case arcSpans.clockwise45:
                            p1x = p0x + BezierCurve.kCircleControlPoint45 * radiusX1 * 0.5;
                            p1y = p0y - BezierCurve.kCircleControlPoint45 * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.right) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.right) * radiusY2;
                            p2x = p3x;
                            p2y = p3y + BezierCurve.kCircleControlPoint * radiusY2 * 0.5;
                            break;
                        case arcSpans.counterWise90:
                            p1x = p0x - BezierCurve.kCircleControlPoint45 * radiusX1;
                            p1y = p0y + BezierCurve.kCircleControlPoint45 * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.upLeft) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.upLeft) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint45 * radiusX2;
                            p2y = p3y + BezierCurve.kCircleControlPoint45 * radiusY1;
                            break;
                        case arcSpans.counterWise45:
                            p1x = p0x - BezierCurve.kCircleControlPoint45 * radiusX1 * 0.5;
                            p1y = p0y + BezierCurve.kCircleControlPoint45 * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.up) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.up) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint * radiusX2 * 0.5;
                            p2y = p3y;
                            break;
                    }
                    break;
                // At up the tangent is horizontal, so p1 keeps p0's y and moves only in x.
                // Clockwise spans end at right or upRight; counterclockwise spans end at left or
                // upLeft.
                case arcLocs.up:
                    switch (arcSpan)
                    {
                        default:
                            break;
                        case arcSpans.clockwise90:
                            p1x = p0x + BezierCurve.kCircleControlPoint * radiusX1;
                            p1y = p0y;
                            p3x = centerX2 + arcCos(arcLocs.right) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.right) * radiusY2;
                            p2x = p3x;
                            p2y = p3y + BezierCurve.kCircleControlPoint * radiusY2;
                            break;
                        case arcSpans.clockwise45:
                            p1x = p0x + BezierCurve.kCircleControlPoint * radiusY1 * 0.5;
                            p1y = p0y;
                            p3x = centerX2 + arcCos(arcLocs.upRight) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.upRight) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint45 * radiusX2 * 0.5;
                            p2y = p3y + BezierCurve.kCircleControlPoint45 * radiusY2 * 0.5;
                            break;
                        case arcSpans.counterWise90:
                            p1x = p0x - BezierCurve.kCircleControlPoint * radiusX1;
                            p1y = p0y;
                            p3x = centerX2 + arcCos(arcLocs.left) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.left) * radiusY2;
                            p2x = p3x;
                            p2y = p3y + BezierCurve.kCircleControlPoint * radiusY2;
                            break;
                        case arcSpans.counterWise45:
                            p1x = p0x - BezierCurve.kCircleControlPoint * radiusY1 * 0.5;
                            p1y = p0y;
                            p3x = centerX2 + arcCos(arcLocs.upLeft) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.upLeft) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint45 * radiusX2 * 0.5;
                            p2y = p3y + BezierCurve.kCircleControlPoint45 * radiusY2 * 0.5;
                            break;
                    }
                    break;
                // From upLeft, clockwise spans end at upRight (90) or up (45), and
                // counterclockwise spans end at downLeft or left; the start handle has diagonal
                // parts.
                case arcLocs.upLeft:
                    switch (arcSpan)
                    {
                        default:
                            break;
                        case arcSpans.clockwise90:
                            p1x = p0x + BezierCurve.kCircleControlPoint45 * radiusX1;
                            p1y = p0y + BezierCurve.kCircleControlPoint45 * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.upRight) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.upRight) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint45 * radiusX2;
                            p2y = p3y + BezierCurve.kCircleControlPoint45 * radiusY1;
                            break;
                        case arcSpans.clockwise45:
                            p1x = p0x + BezierCurve.kCircleControlPoint45 * radiusX1 * 0.5;
                            p1y = p0y + BezierCurve.kCircleControlPoint45 * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.up) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.up) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint * radiusX2 * 0.5;
                            p2y = p3y;
                            break;
                        case arcSpans.counterWise90:
                            p1x = p0x - BezierCurve.kCircleControlPoint45 * radiusX1;
                            p1y = p0y - BezierCurve.kCircleControlPoint45 * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.downLeft) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.downLeft) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint45 * radiusX2;
                            p2y = p3y + BezierCurve.kCircleControlPoint45 * radiusY1;
                            break;
                        case arcSpans.counterWise45:
                            p1x = p0x - BezierCurve.kCircleControlPoint45 * radiusX1 * 0.5;
                            p1y = p0y - BezierCurve.kCircleControlPoint45 * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.left) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.left) * radiusY2;
                            p2x = p3x;
                            p2y = p3y + BezierCurve.kCircleControlPoint * radiusY2 * 0.5;
                            break;
                    }
                    break;
                // At left the tangent is vertical again. Clockwise spans end at up or upLeft, and
                // counterclockwise spans end at down or downLeft.
                case arcLocs.left:
                    switch (arcSpan)
                    {
                        default:
                            break;
                        case arcSpans.clockwise90:
                            p1x = p0x;
                            p1y = p0y + BezierCurve.kCircleControlPoint * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.up) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.up) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint * radiusX2;
                            p2y = p3y;
                            break;
                        case arcSpans.clockwise45:
                            p1x = p0x;
                            p1y = p0y + BezierCurve.kCircleControlPoint * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.upLeft) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.upLeft) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint45 * radiusX2 * 0.5;
                            p2y = p3y - BezierCurve.kCircleControlPoint45 * radiusY2 * 0.5;
                            break;
                        case arcSpans.counterWise90:
                            p1x = p0x;
                            p1y = p0y - BezierCurve.kCircleControlPoint * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.down) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.down) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint * radiusX2;
                            p2y = p3y;
                            break;
                        case arcSpans.counterWise45:
                            p1x = p0x;
                            p1y = p0y - BezierCurve.kCircleControlPoint * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.downLeft) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.downLeft) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint45 * radiusX2 * 0.5;
                            p2y = p3y + BezierCurve.kCircleControlPoint45 * radiusY2 * 0.5;
                            break;
                    }
                    break;
                // From downLeft, clockwise spans end at upLeft or left, and counterclockwise spans
                // end at downRight or down.
                case arcLocs.downLeft:
                    switch (arcSpan)
                    {
                        default:
                            break;
                        case arcSpans.clockwise90:
                            p1x = p0x - BezierCurve.kCircleControlPoint45 * radiusX1;
                            p1y = p0y + BezierCurve.kCircleControlPoint45 * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.upLeft) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.upLeft) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint45 * radiusX2;
                            p2y = p3y - BezierCurve.kCircleControlPoint45 * radiusY1;
                            break;
                        case arcSpans.clockwise45:
                            p1x = p0x - BezierCurve.kCircleControlPoint45 * radiusX1 * 0.5;
                            p1y = p0y + BezierCurve.kCircleControlPoint45 * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.left) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.left) * radiusY2;
                            p2x = p3x;
                            p2y = p3y - BezierCurve.kCircleControlPoint * radiusY2 * 0.5;
                            break;
                        case arcSpans.counterWise90:
                            p1x = p0x + BezierCurve.kCircleControlPoint45 * radiusX1;
                            p1y = p0y - BezierCurve.kCircleControlPoint45 * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.downRight) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.downRight) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint45 * radiusX2;
                            p2y = p3y - BezierCurve.kCircleControlPoint45 * radiusY1;
                            break;
                        case arcSpans.counterWise45:
                            p1x = p0x + BezierCurve.kCircleControlPoint45 * radiusX1 * 0.5;
                            p1y = p0y - BezierCurve.kCircleControlPoint45 * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.down) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.down) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint * radiusX2 * 0.5;
                            p2y = p3y;
                            break;
                    }
                    break;
                // At down the tangent is horizontal. Clockwise spans end at left or downLeft, and
                // counterclockwise spans end at right or downRight.
                case arcLocs.down:
                    switch (arcSpan)
                    {
                        default:
                            break;
                        case arcSpans.clockwise90:
                            p1x = p0x - BezierCurve.kCircleControlPoint * radiusX1;
                            p1y = p0y;
                            p3x = centerX2 + arcCos(arcLocs.left) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.left) * radiusY2;
                            p2x = p3x;
                            p2y = p3y - BezierCurve.kCircleControlPoint * radiusY2;
                            break;
                        case arcSpans.clockwise45:
                            p1x = p0x - BezierCurve.kCircleControlPoint * radiusY1 * 0.5;
                            p1y = p0y;
                            p3x = centerX2 + arcCos(arcLocs.downLeft) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.downLeft) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint45 * radiusX2 * 0.5;
                            p2y = p3y - BezierCurve.kCircleControlPoint45 * radiusY2 * 0.5;
                            break;
                        case arcSpans.counterWise90:
                            p1x = p0x + BezierCurve.kCircleControlPoint * radiusX1;
                            p1y = p0y;
                            p3x = centerX2 + arcCos(arcLocs.right) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.right) * radiusY2;
                            p2x = p3x;
                            p2y = p3y - BezierCurve.kCircleControlPoint * radiusY2;
                            break;
                        case arcSpans.counterWise45:
                            p1x = p0x + BezierCurve.kCircleControlPoint * radiusY1 * 0.5;
                            p1y = p0y;
                            p3x = centerX2 + arcCos(arcLocs.downRight) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.downRight) * radiusY2;
                            p2x = p3x - BezierCurve.kCircleControlPoint45 * radiusX2 * 0.5;
                            p2y = p3y - BezierCurve.kCircleControlPoint45 * radiusY2 * 0.5;
                            break;
                    }
                    break;
                // From downRight, clockwise spans end at downLeft or down, and counterclockwise
                // spans end at upRight or right, the end where the counterclockwise 45 degree
                // handle becomes vertical.
                case arcLocs.downRight:
                    switch (arcSpan)
                    {
                        default:
                            break;
                        case arcSpans.clockwise90:
                            p1x = p0x - BezierCurve.kCircleControlPoint45 * radiusX1;
                            p1y = p0y - BezierCurve.kCircleControlPoint45 * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.downLeft) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.downLeft) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint45 * radiusX2;
                            p2y = p3y - BezierCurve.kCircleControlPoint45 * radiusY1;
                            break;
                        case arcSpans.clockwise45:
                            p1x = p0x - BezierCurve.kCircleControlPoint45 * radiusX1 * 0.5;
                            p1y = p0y - BezierCurve.kCircleControlPoint45 * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.down) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.down) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint * radiusX2 * 0.5;
                            p2y = p3y;
                            break;
                        case arcSpans.counterWise90:
                            p1x = p0x + BezierCurve.kCircleControlPoint45 * radiusX1;
                            p1y = p0y + BezierCurve.kCircleControlPoint45 * radiusY1;
                            p3x = centerX2 + arcCos(arcLocs.upRight) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.upRight) * radiusY2;
                            p2x = p3x + BezierCurve.kCircleControlPoint45 * radiusX2;
                            p2y = p3y - BezierCurve.kCircleControlPoint45 * radiusY1;
                            break;
                        case arcSpans.counterWise45:
                            p1x = p0x + BezierCurve.kCircleControlPoint45 * radiusX1 * 0.5;
                            p1y = p0y + BezierCurve.kCircleControlPoint45 * radiusY1 * 0.5;
                            p3x = centerX2 + arcCos(arcLocs.right) * radiusX2;
                            p3y = centerY2 + arcSin(arcLocs.right) * radiusY2;
                            p2x = p3x;
                            p2y = p3y - BezierCurve.kCircleControlPoint * radiusY2 * 0.5;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Uses the same radii at both ends while allowing the two centers to differ.
        /// </summary>
        public void createArc(arcLocs arcLoc, arcSpans arcSpan, double centerX1, double centerY1, double centerX2,
		                                    double centerY2, double radiusX, double radiusY)
        {
            createArc(arcLoc, arcSpan, centerX1, centerY1, centerX2, centerY2, radiusX, radiusY, radiusX, radiusY);
        }

        /// <summary>
        /// Uses one center and one ellipse for both ends, giving a plain elliptical arc.
        /// </summary>
        public void createArc(arcLocs arcLoc, arcSpans arcSpan, double centerX, double centerY,
			                                    double radiusX, double radiusY)
        {
            createArc(arcLoc, arcSpan, centerX, centerY, centerX, centerY, radiusX, radiusY, radiusX, radiusY);
        }

        /// <summary>
        /// Uses one radius for both axes at both ends, giving a circular arc; radius 10 around the
        /// origin traces the worked example above.
        /// </summary>
        public void createArc(arcLocs arcLoc, arcSpans arcSpan, double centerX, double centerY,
			                                    double radius)
        {
            createArc(arcLoc, arcSpan, centerX, centerY, centerX, centerY, radius, radius, radius, radius);
        }
    }
}
