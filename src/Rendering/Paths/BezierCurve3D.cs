using Rendering.Mathe;
using System;

namespace Rendering.Paths
{
  class BezierCurve3D
  {
    public const int kDefaultSegments = 32;

    public double p0x, p0y, p0z;
    public double p1x, p1y, p1z;
    public double p2x, p2y, p2z;
    public double p3x, p3y, p3z;
    public double userData1, userData2;

    public int numLengthSegments;
    public bool advanced;

    public bool touched;
    private double[] points;
    private double delta0x, delta0y, delta0z;
    private double delta1x, delta1y, delta1z;
    private double delta2x, delta2y, delta2z;
    private double length;

    // *******************************************************************
    // constructor
    // *******************************************************************
    public BezierCurve3D()
    {
      points = null;
      numLengthSegments = kDefaultSegments;
      advanced = false;
      touched = true;

      p0x = 0;
      p0y = 0;
      p0z = 0;
      p1x = 0;
      p1y = 0;
      p1z = 0;
      p2x = 0;
      p2y = 0;
      p2z = 0;
      p3x = 0;
      p3y = 0;
      p3z = 0;
      userData1 = 0;
      userData2 = 0;
    }

    // *******************************************************************
    // constructor
    // *******************************************************************
    public BezierCurve3D(BezierCurve3D source)
    {
      duplicate(source);
    }

    // *******************************************************************
    // constructor
    // *******************************************************************
    
    public BezierCurve3D(
        double p0x, double p0y, double p0z,
        double p1x, double p1y, double p1z,
        double p2x, double p2y, double p2z,
        double p3x, double p3y, double p3z)
    {
      this.p0x = p0x;
      this.p0y = p0y;
      this.p0z = p0z;
      this.p1x = p1x;
      this.p1y = p1y;
      this.p1z = p1z;
      this.p2x = p2x;
      this.p2y = p2y;
      this.p2z = p2z;
      this.p3x = p3x;
      this.p3y = p3y;
      this.p3z = p3z;
      userData1 = 0;
      userData2 = 0;

      points = null;
      numLengthSegments = kDefaultSegments;
      advanced = false;
      touched = true;
    }

    public BezierCurve3D(MathVec3 p0, MathVec3 p1, MathVec3 p2, MathVec3 p3)
    {
      p0x = p0.x;
      p0y = p0.y;
      p0z = p0.z;
      p1x = p1.x;
      p1y = p1.y;
      p1z = p1.z;
      p2x = p2.x;
      p2y = p2.y;
      p2z = p2.z;
      p3x = p3.x;
      p3y = p3.y;
      p3z = p3.z;
      userData1 = 0;
      userData2 = 0;

      points = null;
      numLengthSegments = kDefaultSegments;
      advanced = false;
      touched = true;
    }

    // *******************************************************************
    // returns the intersection of the line defined by loc1 and loc2 and
    // has a normal to point, and the intersection to point
    // *******************************************************************
    private static double vectorIntersection(
        double loc1x, double loc1y, double loc1z,
        double loc2x, double loc2y, double loc2z,
        MathVec3 point, MathVec3 result)
    {
      // square normalize
      double x = loc2x - loc1x;
      // Direction from loc1 to loc2; normalized below so the dot product gives a distance along
      // the line.
      double y = loc2y - loc1y;
      double z = loc2z - loc1z;
      double scale = 1.0 / Math.Sqrt(x * x + y * y + z * z);
      // Coincident end points give a zero length and an infinite scale, so the point itself is
      // returned as the projection with ratio 0.
      if (double.IsInfinity(scale))
      {
        result.copy(point);
        return 0.0;
      }
      x *= scale;
      y *= scale;
      z *= scale;

      // find intersection on the line
      result.x = point.x - loc1x;
      result.y = point.y - loc1y;
      result.z = point.z - loc1z;

      // Signed distance of the point along the line from loc1; the projection is loc1 plus that
      // much of the unit direction.
      double innerProduct = x * result.x + y * result.y + z * result.z;
      result.x = loc1x + x * innerProduct;
      result.y = loc1y + y * innerProduct;
      result.z = loc1z + z * innerProduct;

      // make sure it is on the segment
      double u = loc2x - loc1x;
      y = loc2y - loc1y;
      z = loc2z - loc1z;
      double diffSquared = u * u + y * y + z * z;

      double width = result.x - loc1x;
      y = result.y - loc1y;
      z = result.z - loc1z;
      double s1Squared = width * width + y * y + z * z;

      width = result.x - loc2x;
      y = result.y - loc2y;
      z = result.z - loc2z;
      double s2Squared = width * width + y * y + z * z;

      // If the projection is nearer loc1 but farther than the segment length from loc2, it lies
      // before loc1. Otherwise, if it is farther than the segment length from loc1, it lies past
      // loc2.
      if (s1Squared < s2Squared)
      {
        if (s2Squared > diffSquared)
        {
          result.x = loc1x;
          result.y = loc1y;
          result.z = loc1z;
          return 0.0;
        }
      }
      else
      {
        if (s1Squared > diffSquared)
        {
          result.x = loc2x;
          result.y = loc2y;
          result.z = loc2z;
          return 1.0;
        }
      }
      // Fraction of the way from loc1 to loc2. For a segment of length 4 with the projection 1
      // from loc1, this gives 0.25.
      return Math.Sqrt(s1Squared) / Math.Sqrt(diffSquared);
    }

    // *******************************************************************
    // calculates the length of the curve and sets a flag indicating the
    // length has been calculated.
    // *******************************************************************
    private void finishCurve()
    {
      // Cleared first because the getLocation calls below check touched; left set, they would call
      // back into finishCurve.
      touched = false;

      // The deltas must be set before sampling, since getLocationX/Y/Z interpolate with them.
      delta0x = p1x - p0x;
      delta0y = p1y - p0y;
      delta0z = p1z - p0z;
      delta1x = p2x - p1x;
      delta1y = p2y - p1y;
      delta1z = p2z - p1z;
      delta2x = p3x - p2x;
      delta2y = p3y - p2y;
      delta2z = p3z - p2z;

      length = 0;
      // With zero segments the length stays 0 and no sample points are stored.
      if (numLengthSegments > 0)
      {
        int index = 0;
        double ratio;
        double width, height, depth;
        double prevX, prevY, prevZ;
        double x = p0x, y = p0y, z = p0z;

        // In advanced mode every sample is kept, numLengthSegments + 1 points of x, y, z, for
        // getClosestPoint. The array is only allocated once, so a later change of
        // numLengthSegments needs points reset to null.
        if (advanced)
        {
          if (points == null)
          {
            points = new double[(numLengthSegments + 1) * 3];
          }
          points[index++] = x;
          points[index++] = y;
          points[index++] = z;
        }
        // Length is the sum of chord lengths between evenly spaced ratios. It approaches the arc
        // length as the segment count grows and never exceeds it.
        for (int i = 1; i <= numLengthSegments; i++)
        {
          prevX = x;
          prevY = y;
          prevZ = z;
          // With 32 segments, sample i = 8 is at ratio 0.25.
          ratio = (double)i / (double)numLengthSegments;
          x = getLocationX(ratio);
          y = getLocationY(ratio);
          z = getLocationZ(ratio);

          // get length of line segment
          width = x - prevX;
          height = y - prevY;
          depth = z - prevZ;
          length += Math.Sqrt(width * width + height * height + depth * depth);

          if (advanced)
          {
            points[index++] = x;
            points[index++] = y;
            points[index++] = z;
          }
        }
      }
    }

    // *******************************************************************
    // Calculates the control points of two curves so that they are joined
    // smoothly at the joint
    // theCurve1 & theCurve2 - the curves to join together.
    // *******************************************************************
    public static void calculateSmoothJoint(
        BezierCurve3D theCurve1, BezierCurve3D theCurve2)
    {

      // get unit vectors facing away from center point
      MathVec3 v1 = new MathVec3(
          theCurve1.p0x - theCurve1.p3x, theCurve1.p0y - theCurve1.p3y, theCurve1.p0z - theCurve1.p3z);
      MathVec3 v2 = new MathVec3(
          theCurve2.p3x - theCurve2.p0x, theCurve2.p3y - theCurve2.p0y, theCurve2.p3z - theCurve2.p0z);

      // get control lengths
      // note: 0.390524291751 is AN ESTIMATE of what value the control
      // point length should be to join the two curves using a curve
      // of 90 degrees.
      double length1 = v1.length() * 0.390524291751;
      double length2 = v2.length() * 0.390524291751;

      // normalize the vectors
      v1.normalize();
      v2.normalize();

      // find cross product of the vectors
      MathVec3 cross = new MathVec3();
      cross.cross(v1, v2);

      // Parallel or antiparallel vectors give a zero cross product and no rotation axis, so they
      // are left unrotated.
      if (!(cross.x == 0.0 && cross.y == 0.0 && cross.z == 0.0))
      {
        cross.normalize();

        // find angle between the vector
        double angle = Math.Acos(v1.dot(v2));
        // Acos returns 0..pi, so the negative branch never runs. The rotation is half of (pi -
        // angle), which turns each vector toward the shared tangent line. With 90 degrees between
        // them, each turns 45 degrees.
        double rotation = ((angle < 0.0 ? -Math.PI : Math.PI) - angle) / 2.0;

        // create rotation quaternion
        MathQuat rotate = new MathQuat();
        rotate.createRadian(rotation, cross.x, cross.y, cross.z);

        // rotate one vector forward and the other backwards
        rotate.rotateVector(v2);
        rotate.inverse();
        rotate.rotateVector(v1);
      }

      // set control points in the bezier curves
      theCurve1.p2x = theCurve1.p3x + v1.x * length1;
      theCurve1.p2y = theCurve1.p3y + v1.y * length1;
      theCurve1.p2z = theCurve1.p3z + v1.z * length1;
      theCurve2.p1x = theCurve2.p0x + v2.x * length2;
      theCurve2.p1y = theCurve2.p0y + v2.y * length2;
      theCurve2.p1z = theCurve2.p0z + v2.z * length2;
      theCurve1.touched = true;
      theCurve2.touched = true;
    }

    // *******************************************************************
    // Create smooth joint between tow curves. If they already have control
    // points in that region, they will be used to find the control
    // points of the two curves. If they don't have control points in
    // those regions, control points will be calculated canonically.
    // theCurve1 & theCurve2 - The two curves to joint together smoothly.
    // *******************************************************************
    public static void autoSmoothJoint(
        BezierCurve3D theCurve1, BezierCurve3D theCurve2)
    {

      // check if the control points at the joint are unset
      bool control1 = (theCurve1.p2x == theCurve1.p3x &&
          theCurve1.p2y == theCurve1.p3y && theCurve1.p2z == theCurve1.p3z);
      bool control2 = (theCurve2.p1x == theCurve2.p0x &&
          theCurve2.p1y == theCurve2.p0y && theCurve2.p1z == theCurve2.p0z);

      // neither control point is set, calculate both
      if (control1 && control2)
      {
        calculateSmoothJoint(theCurve1, theCurve2);
        return;
      }

      // only theCurve2's control point is set, update theCurve1's.
      if (control1)
      {
        theCurve1.calculateControl2(theCurve2);
        return;
      }

      // only theCurve1's control point is set, update theCurve2's.
      if (control2)
      {
        theCurve2.calculateControl1(theCurve1);
        return;
      }
    }

    // *******************************************************************
    // Duplicates another curve.
    // source - the curve to duplicate from
    // *******************************************************************
    public void duplicate(BezierCurve3D source)
    {
      p0x = source.p0x;
      p0y = source.p0y;
      p0z = source.p0z;
      p1x = source.p1x;
      p1y = source.p1y;
      p1z = source.p1z;
      p2x = source.p2x;
      p2y = source.p2y;
      p2z = source.p2z;
      p3x = source.p3x;
      p3y = source.p3y;
      p3z = source.p3z;
      userData1 = source.userData1;
      userData2 = source.userData2;

      numLengthSegments = source.numLengthSegments;
      advanced = source.advanced;

      // Cached deltas, length and dirty flag are copied too, so the copy needs no recalculation if
      // the source was already finished.
      touched = source.touched;
      delta0x = source.delta0x;
      delta0y = source.delta0y;
      delta0z = source.delta0z;
      delta1x = source.delta1x;
      delta1y = source.delta1y;
      delta1z = source.delta1z;
      delta2x = source.delta2x;
      delta2y = source.delta2y;
      delta2z = source.delta2z;
      length = source.length;

      // duplicate points
      if (advanced && source.points != null)
      {
        int pointSize = (numLengthSegments + 1) * 3;
        if (points != null && points.Length != pointSize)
        {
          points = null;
        }
        if (points == null)
        {
          points = new double[pointSize];
        }
        for (int i = 0; i < pointSize; i++)
        {
          points[i] = source.points[i];
        }
        return;
      }
      if (points != null)
      {
        points = null;
      }
    }

    // *******************************************************************
    // returns the length of the curve.
    // if the length is not calculated, it will calculate it.
    // *******************************************************************
    public double getLength()
    {
      if (touched)
      {
        finishCurve();
      }
      return length;
    }

    // *******************************************************************
    // returns the x-component of the location of the specified ratio along
    // the curve.
    // *******************************************************************
    public double getLocationX(double ratio)
    {
      if (touched)
      {
        finishCurve();
      }

      // De Casteljau evaluation: three linear blends, then two, then one. The deltas are the
      // control-polygon edges cached by finishCurve, so a point change that does not set touched
      // leaves them stale.
      double x1 = p0x + delta0x * ratio;
      double x2 = p1x + delta1x * ratio;
      double x3 = p2x + delta2x * ratio;

      double x4 = x1 + (x2 - x1) * ratio;
      double x5 = x2 + (x3 - x2) * ratio;
      return x4 + (x5 - x4) * ratio;
    }

    // *******************************************************************
    // returns the y-component of the location of the specified ratio along
    // the curve.
    // *******************************************************************
    public double getLocationY(double ratio)
    {
      if (touched)
      {
        finishCurve();
      }

      double y1 = p0y + delta0y * ratio;
      double y2 = p1y + delta1y * ratio;
      double y3 = p2y + delta2y * ratio;

      double y4 = y1 + (y2 - y1) * ratio;
      double y5 = y2 + (y3 - y2) * ratio;
      return y4 + (y5 - y4) * ratio;
    }

    // *******************************************************************
    // returns the z-component of the location of the specified ratio along
    // the curve.
    // *******************************************************************
    public double getLocationZ(double ratio)
    {
      if (touched)
      {
        finishCurve();
      }

      double z1 = p0z + delta0z * ratio;
      double z2 = p1z + delta1z * ratio;
      double z3 = p2z + delta2z * ratio;

      double z4 = z1 + (z2 - z1) * ratio;
      double z5 = z2 + (z3 - z2) * ratio;
      return z4 + (z5 - z4) * ratio;
    }

    // *******************************************************************
    // sets the location for the specified ratio along the curve.
    // *******************************************************************
    public void getLocation(MathVec3 location, double ratio)
    {
      if (touched)
      {
        finishCurve();
      }

      double x1 = p0x + delta0x * ratio;
      double x2 = p1x + delta1x * ratio;
      double x3 = p2x + delta2x * ratio;

      double x4 = x1 + (x2 - x1) * ratio;
      double x5 = x2 + (x3 - x2) * ratio;
      location.x = x4 + (x5 - x4) * ratio;

      double y1 = p0y + delta0y * ratio;
      double y2 = p1y + delta1y * ratio;
      double y3 = p2y + delta2y * ratio;

      double y4 = y1 + (y2 - y1) * ratio;
      double y5 = y2 + (y3 - y2) * ratio;
      location.y = y4 + (y5 - y4) * ratio;

      double z1 = p0z + delta0z * ratio;
      double z2 = p1z + delta1z * ratio;
      double z3 = p2z + delta2z * ratio;

      double z4 = z1 + (z2 - z1) * ratio;
      double z5 = z2 + (z3 - z2) * ratio;
      location.z = z4 + (z5 - z4) * ratio;
    }

    // *******************************************************************
    // returns the user data interpolated for the specified ratio along
    // the curve.
    // *******************************************************************
    public double getUserData(double ratio)
    {
      // Linear blend, not along the curve shape. Ratio 0.5 with data 2 and 6 gives 4.
      return userData1 + (userData2 - userData1) * ratio;
    }

    // *******************************************************************
    // Calculates the first control point of this curve so that it link to
    // the previous curve smoothly.
    // *******************************************************************
    public void calculateControl1(BezierCurve3D prevCurve)
    {
      // length of the previous curve's last control line
      double width = prevCurve.p3x - prevCurve.p2x;
      double height = prevCurve.p3y - prevCurve.p2y;
      double depth = prevCurve.p3z - prevCurve.p2z;
      double rad1 = Math.Sqrt(width * width + height * height + depth * depth);

      // With a degenerate previous arm there is no direction to follow, so the control point
      // collapses onto the end point.
      if (rad1 == 0.0)
      {
        p1x = p0x;
        p1y = p0y;
        p1z = p0z;
        return;
      }

      // scale by the distance between this curve's end points
      double mwidth = p3x - p0x;
      double mheight = p3y - p0y;
      double mdepth = p3z - p0z;
      double rad2 = Math.Sqrt(mwidth * mwidth + mheight * mheight +
          mdepth * mdepth) * 0.390524291751 / rad1;

      p1x = p0x + width * rad2;
      p1y = p0y + height * rad2;
      p1z = p0z + depth * rad2;
      touched = true;
    }

    // *******************************************************************
    // Calculates the second control point of this curve so that it link to
    // the next curve smoothly.
    // *******************************************************************
    public void calculateControl2(BezierCurve3D nextCurve)
    {
      // length of the next curve's first control line
      double width = nextCurve.p1x - nextCurve.p0x;
      double height = nextCurve.p1y - nextCurve.p0y;
      double depth = nextCurve.p1z - nextCurve.p0z;
      double rad1 = Math.Sqrt(width * width + height * height + depth * depth);

      if (rad1 == 0.0)
      {
        p2x = p3x;
        p2y = p3y;
        p2z = p3z;
        return;
      }

      // scale by the distance between this curve's end points
      double mwidth = p3x - p0x;
      double mheight = p3y - p0y;
      double mdepth = p3z - p0z;
      double rad2 = Math.Sqrt(mwidth * mwidth + mheight * mheight +
          mdepth * mdepth) * 0.390524291751 / rad1;

      p2x = p3x - width * rad2;
      p2y = p3y - height * rad2;
      p2z = p3z - depth * rad2;
      touched = true;
    }

    // *******************************************************************
    // offsets all 4 points of this curve.
    // amountX/Y/Z - the amounts to offset all 4 points.
    // *******************************************************************
    public void offset(double amountX, double amountY, double amountZ)
    {
      p0x += amountX;
      p0y += amountY;
      p0z += amountZ;
      p1x += amountX;
      p1y += amountY;
      p1z += amountZ;
      p2x += amountX;
      p2y += amountY;
      p2z += amountZ;
      p3x += amountX;
      p3y += amountY;
      p3z += amountZ;
    }

    public void offset(MathVec3 amount)
    {
      p0x += amount.x;
      p0y += amount.y;
      p0z += amount.z;
      p1x += amount.x;
      p1y += amount.y;
      p1z += amount.z;
      p2x += amount.x;
      p2y += amount.y;
      p2z += amount.z;
      p3x += amount.x;
      p3y += amount.y;
      p3z += amount.z;
    }

    // *******************************************************************
    // Mirrors the curve about the x axis. This means that all x points
    // are negated.
    // *******************************************************************
    public void mirrorX()
    {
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
      p0y = -p0y;
      p1y = -p1y;
      p2y = -p2y;
      p3y = -p3y;
      delta0y = -delta0y;
      delta1y = -delta1y;
      delta2y = -delta2y;
    }
    public void mirrorZ()
    {
      p0z = -p0z;
      p1z = -p1z;
      p2z = -p2z;
      p3z = -p3z;
      delta0z = -delta0z;
      delta1z = -delta1z;
      delta2z = -delta2z;
    }

    // *******************************************************************
    // Changes the length of the first control line by the scale so that the
    // control line's end points stay fixed.
    // *******************************************************************
    public void scaleControl1(double scale)
    {
      double width = p1x - p0x;
      double height = p1y - p0y;
      double depth = p1z - p0z;
      p1x = p0x + width * scale;
      p1y = p0y + height * scale;
      p1z = p0z + depth * scale;
      touched = true;
    }

    // *******************************************************************
    // Changes the length of the second control line by the scale so that the
    // control line's end points stay fixed.
    // *******************************************************************
    public void scaleControl2(double scale)
    {
      double width = p2x - p3x;
      double height = p2y - p3y;
      double depth = p2z - p3z;
      p2x = p3x + width * scale;
      p2y = p3y + height * scale;
      p2z = p3z + depth * scale;
      touched = true;
    }

    // *******************************************************************
    // Rotates the first control line about it's first end point about the
    // specified axis.
    // *******************************************************************
    public void rotateControl1(double angle, MathVec3 axis)
    {
      MathQuat rotate = new MathQuat();
      rotate.create(angle, axis);

      MathVec3 vec1 = new MathVec3(p1x - p0x, p1y - p0y, p1z - p0z);

      rotate.rotateVector(vec1);
      p1x = p0x + vec1.x;
      p1y = p0y + vec1.y;
      p1z = p0z + vec1.z;
      touched = true;
    }

    // *******************************************************************
    // Rotates the second control line about it's last end point about the
    // specified axis.
    // *******************************************************************
    public void rotateControl2(double angle, MathVec3 axis)
    {
      MathQuat rotate = new MathQuat();
      rotate.create(angle, axis);

      MathVec3 vec1 = new MathVec3(p2x - p3x, p2y - p3y, p2z - p3z);

      rotate.rotateVector(vec1);
      p2x = p3x + vec1.x;
      p2y = p3y + vec1.y;
      p2z = p3z + vec1.z;
      touched = true;
    }

    // *******************************************************************
    // returns the closest ratio along the curve that the point is
    // *******************************************************************
    public double getClosestPoint(MathVec3 point)
    {
      if (touched)
      {
        finishCurve();
      }

      if (!advanced || numLengthSegments == 0)
      {
        // no good
        return 0;
      }

      int index = 0;
      double width = point.x - points[index++];
      double height = point.y - points[index++];
      double depth = point.z - points[index++];
      double prevSquared = width * width + height * height + depth * depth;
      int location = 0;

      // Coarse pass: the stored sample nearest the point. Ties keep the earlier sample.
      for (int i = 1; i <= numLengthSegments; i++)
      {
        width = point.x - points[index++];
        height = point.y - points[index++];
        depth = point.z - points[index++];
        double pointSquared = width * width + height * height + depth * depth;
        if (pointSquared < prevSquared)
        {
          prevSquared = pointSquared;
          location = i;
        }
      }

      // find segments that might have a closer point
      index = location * 3;
      MathVec3 found = new MathVec3();
      double ratioNext1 = 0, ratioNext2 = 0;
      double squaredNext1 = 0, squaredNext2 = 0;
      if (location != 0)
      {
        ratioNext1 = vectorIntersection(points[index], points[index + 1],
            points[index + 2], points[index - 3], points[index - 2],
            points[index - 1], point, found);
        if (ratioNext1 != 0)
        {
          squaredNext1 = found.distanceSquared(point);
        }
      }
      if (location < numLengthSegments)
      {
        ratioNext2 = vectorIntersection(points[index], points[index + 1],
            points[index + 2], points[index + 3], points[index + 4],
            points[index + 5], point, found);
        if (ratioNext2 != 0)
        {
          squaredNext2 = found.distanceSquared(point);
        }
      }
      if (squaredNext1 < squaredNext2 || squaredNext2 == 0)
      {
        if (squaredNext1 != 0)
        {
          // For the previous chord, ratio 0 is the sample and 1 is the one before, so the result
          // moves back from location/numLengthSegments.
          double start = (double)location / (double)numLengthSegments;
          double end = (double)(location - 1) / (double)numLengthSegments;
          return start + (end - start) * ratioNext1;
        }
      }
      if (squaredNext2 < squaredNext1 || squaredNext1 == 0)
      {
        if (squaredNext2 != 0)
        {
          // With 32 segments, location 8 and a ratio of 0.5 on the next chord give 0.25 + 0.5/32 =
          // 0.265625.
          double start = (double)location / (double)numLengthSegments;
          double end = (double)(location + 1) / (double)numLengthSegments;
          return start + (end - start) * ratioNext2;
        }
      }

      // closest point was one of the control points
      return (double)location / (double)numLengthSegments;
    }
  }
}
