using System;
using Rendering.Mathe;

namespace Rendering.Paths
{
  class BezierPath
  {
    // number of curves in the path
    private BezierCurve[] curves;
    private int numCurves;
    private int arraySize;

    private double length;
    /// <summary>
    /// When set, getLength recomputes the total from the curves.
    /// </summary>
    private bool touched;

    // *******************************************************************
    // constructor
    // *******************************************************************
    public BezierPath(int curveArraySize)
    {
      curves = null;
      arraySize = 0;
      numCurves = 0;
      length = 0;
      touched = true;

      setCapacity(curveArraySize);
    }

    // *******************************************************************
    // disposes of the objects.
    // *******************************************************************
    public void dispose()
    {
      for (int i = 0; i < numCurves; i++)
      {
        curves[i] = null;
      }
      numCurves = 0;
      curves = null;
      arraySize = 0;
    }

    // *******************************************************************
    // returns the number of curves in this path.
    // *******************************************************************
    public int getNumberOfCurves()
    {
      return numCurves;
    }

    // *******************************************************************
    // Duplicates this path from the passed source.
    // source - the source to copy from.
    // *******************************************************************
    public void duplicate(BezierPath source)
    {
      // Capacity is set to exactly the source count; any extra curves here are dropped.
      setCapacity(source.numCurves);

      for (int i = 0; i < source.numCurves; i++)
      {
        // Existing curve objects are reused and overwritten. New ones are added only when this
        // path has fewer curves.
        if (i == numCurves)
        {
          addNewCurveToEnd();
        }
        curves[i].duplicate(source.curves[i]);
      }
      numCurves = source.numCurves;
      length = source.length;
      touched = true;
    }

    // *******************************************************************
    // Sets the number of curves that this path can hold. If the new number
    // is smaller than what the curve is currently holding, at the end of
    // this operation, the path will only hold the new amount of curves.
    // *******************************************************************
    public void setCapacity(int newArraySize)
    {
      if (newArraySize == arraySize)
      {
        return;
      }

      // make sure numCurves isn't larger than the new size
      if (newArraySize < numCurves)
      {
        // must delete pointers to curves
        for (int i = newArraySize; i < numCurves; i++)
        {
          curves[i] = null;
        }
        numCurves = newArraySize;
        touched = true;
      }

      // allocate the new curve array
      BezierCurve[] newArray = null;
      // A size of 0 leaves the array null; getCurve then fails on any index.
      if (newArraySize != 0)
      {
        newArray = new BezierCurve[newArraySize];
      }

      for (int i = 0; i < numCurves; i++)
      {
        newArray[i] = curves[i];
        curves[i] = null;
      }
      for (int i = numCurves; i < newArraySize; i++)
      {
        newArray[i] = null;
      }

      if (arraySize != 0)
      {
        curves = null;
      }
      curves = newArray;
      arraySize = newArraySize;
    }

    // *******************************************************************
    // expands the max number of curves this array can hold by the desired
    // amount. If the passed number + numCurves is greater than the current
    // max number, then arraySize = numCurves + numberOfCurves.
    // *******************************************************************
    public void expandCapacity(int numberOfCurves)
    {
      // Only grows. For 5 curves, capacity 6 and a request for 3, capacity becomes 8.
      if (numCurves + numberOfCurves > arraySize)
      {
        setCapacity(numCurves + numberOfCurves);
      }
    }

    // *******************************************************************
    // returns the curve at index
    // *******************************************************************
    public BezierCurve getCurve(int index)
    {
      return curves[index];
    }

    // *******************************************************************
    // returns the length of the whole bezzier Path. If the path is touched,
    // then it recalculates the length.
    // *******************************************************************
    public double getLength()
    {

      // Each curve's own length is also cached, so changing a curve directly without marking this
      // path touched leaves a stale total.
      if (touched)
      {
        touched = false;
        length = 0;
        for (int i = 0; i < numCurves; i++)
        {
          length += curves[i].getLength();
        }
      }

      return length;
    }

    // *******************************************************************
    // Gives the point at the specified location if it exists on the path.
    // If the location is out of range, it gives the closest point possible.
    // userData is not checked, you must check and get it yourself.
    // location - gives the location vector.
    // distance - the distance along the path.
    // *******************************************************************
    public void getLocation(double distance, MathVec2 location)
    {
      // An empty path leaves location unchanged.
      if (numCurves <= 0)
      {
        return;
      }

      if (distance < getLength())
      {
        // find proper curve
        double curveLength = 0;
        for (int i = 0; i < numCurves; i++)
        {
          double length = curveLength + curves[i].getLength();
          // A distance on a shared boundary resolves to the end of the earlier curve.
          if (length >= distance)
          {
            // is on this curve
            // WARNING: length must never be zero
            double ratio = (distance - curveLength) / curves[i].getLength();

            location.x = curves[i].getLocationX(ratio);
            location.y = curves[i].getLocationY(ratio);
            return;
          }
          curveLength = length;
        }
      }

      // distance is >= than the total length of the path
      location.x = curves[numCurves - 1].getLocationX(1.0);
      location.y = curves[numCurves - 1].getLocationY(1.0);
    }

    // *******************************************************************
    // Automatically smooth joints the specified curve with the next curves.
    // It sets the control points of both curves so that they join smoothly.
    // curveIndex - the index of the first curve in the smooth joint. Smooth
    //          joint is from curveIndex to (curveIndex + 1) % numCurves.
    // *******************************************************************
    public void autoSmoothJoint(int curveIndex)
    {
      if (curveIndex < 0 || curveIndex >= numCurves)
      {
        return;
      }

      int index = curveIndex + 1;
      // Index wraps, so the last curve joins to the first as in a closed path.
      if (index == numCurves)
      {
        index = 0;
      }
      BezierCurve.autoSmoothJoint(curves[curveIndex], curves[index]);
      touched = true;
    }

    // *******************************************************************
    // Offsets all of control points by the passed amount.
    // *******************************************************************
    public void offset(double amountX, double amountY)
    {
      for (int i = 0; i < numCurves; i++)
      {
        curves[i].offset(amountX, amountY);
      }
    }

    // *******************************************************************
    // Mirrors all of the control points on the x axis, so that all of
    // the control points will have their y values mirrored around x=0.
    // *******************************************************************
    public void mirrorX()
    {
      for (int i = 0; i < numCurves; i++)
      {
        curves[i].mirrorX();
      }
    }

    // *******************************************************************
    // Mirrors all of the control points on the y axis, so that all of
    // the control points will have their x values mirrored around y=0.
    // *******************************************************************
    public void mirrorY()
    {
      for (int i = 0; i < numCurves; i++)
      {
        curves[i].mirrorY();
      }
    }

    // *******************************************************************
    // removes all of the curves from the path.
    // *******************************************************************
    public void removeAll()
    {
      for (int i = 0; i < numCurves; i++)
      {
        curves[i] = null;
      }
      numCurves = 0;
    }

    // *******************************************************************
    // removes the curve from the path. fixes the end points so that the
    // path remains whole.
    // *******************************************************************
    public BezierCurve removeCurve(int index)
    {
      BezierCurve tmp = curves[index];

      // Removing the last index shifts nothing; the tail slot is always cleared. An index at or
      // past numCurves fails on the array first.
      if (index < numCurves)
      {
        for (int i = index; i < numCurves - 1; i++)
        {
          curves[i] = curves[i + 1];
        }
      }
      curves[numCurves - 1] = null;
      numCurves--;
      touched = true;
      return tmp;
    }

    // *******************************************************************
    // Inserts the passed curve at the specified location. The curve will
    // be inserted between index + 1 and index.
    // index - the spot to inset the curve after. must be < numCurves.
    // curve - the curve to insert in the path. must not be null.
    // *******************************************************************
    public void insertCurve(int index, BezierCurve theCurve)
    {
      if (arraySize < numCurves + 1)
      {
        setCapacity(numCurves + 1);
      }

      // Appending writes the new slot directly. For an insert, the shift loop below overwrites it.
      curves[numCurves] = theCurve;
      if (index < numCurves)
      {
        // Shifts from the end down so no element is overwritten before it moves.
        for (int i = numCurves; i > index; i--)
        {
          curves[i] = curves[i - 1];
        }
        curves[index] = theCurve;
      }
      numCurves++;

      // tell object to recalculate length
      touched = true;
    }

    // *******************************************************************
    // Allocates a brand new BezierCurve, inserts it into the Path, and
    // deletes pointers to the curves.
    // It allocates a curve that goes
    // from (0,0) to (0,0) with control points at (0,0) and (0,0).
    // *******************************************************************
    public BezierCurve insertNewCurve(int index)
    {
      BezierCurve tmp = new BezierCurve();
      insertCurve(index, tmp);
      return tmp;
    }

    // *******************************************************************
    // adds the passed curve at the end of the path. This curve will
    // be added between the endpooint of the last curve and point
    // theCurve.p0.
    // theCurve - the curve to add to the end.
    // *******************************************************************
    public void addCurveToEnd(BezierCurve theCurve)
    {
      insertCurve(numCurves, theCurve);
    }

    // *******************************************************************
    // Allocates a brand new BezierCurve adds it at the end of the Path, and
    // deletes pointers to the curves.
    // It allocates a curve that goes
    // from (0,0) to (0,0) with control points at (0,0) and (0,0).
    // *******************************************************************
    public BezierCurve addNewCurveToEnd()
    {
      BezierCurve tmp = new BezierCurve();
      insertCurve(numCurves, tmp);
      return tmp;
    }

    // *******************************************************************
    // adds the passed curve at the start of the path. This curve will
    // be added between the endpooint of the last curve and point
    // theCurve.p0.
    // theCurve - the curve to add to the end.
    // *******************************************************************
    public void addCurveToStart(BezierCurve theCurve)
    {
      insertCurve(0, theCurve);
    }

    // *******************************************************************
    // Allocates a brand new BezierCurve adds it at the beginning of the Path, and
    // deletes pointers to the curves.
    // It allocates a curve that goes
    // from (0,0) to (0,0) with control points at (0,0) and (0,0).
    // *******************************************************************
    public BezierCurve addNewCurveToStart()
    {
      BezierCurve tmp = new BezierCurve();
      insertCurve(0, tmp);
      return tmp;
    }

    // *******************************************************************
    // Joins two curves by adding a line segment from the end of this
    // curve to the beginning of the next curve
    // curveIndex - the first curve in the join, must be within range
    //          of 0 to numCurves.
    // *******************************************************************
    public void joinCurves(int curveIndex)
    {
      if (curveIndex < 0 || curveIndex >= numCurves)
      {
        return;
      }

      int index = curveIndex + 1;
      if (index == numCurves)
      {
        index = 0;
      }
      BezierCurve curve1 = curves[curveIndex];
      BezierCurve curve2 = curves[index];

      // Already touching end to start, so no connecting curve is needed.
      if (curve1.p3x == curve2.p0x && curve1.p3y == curve2.p0y)
      {
        return;
      }

      // Connecting curve with both control points on its end points, so autoSmoothJoint treats
      // them as unset and fits both.
      BezierCurve curve3 = new BezierCurve(
          curve1.p3x, curve1.p3y, curve1.p3x, curve1.p3y,
          curve2.p0x, curve2.p0y, curve2.p0x, curve2.p0y);
      insertCurve(index, curve3);
      if (index == 0)
      {
        curveIndex++;
      }

      // After the insert, the new curve sits at index. These calls smooth the joint into it and
      // the joint out of it.
      autoSmoothJoint(curveIndex);
      autoSmoothJoint(index);
    }

    // *******************************************************************
    // Adds a point to the start of the path. It adds a line from the
    // new point to the current start point. In adds a line if the
    // control is zero, otherwise a bezier curve is added.
    // px,py - the point to add to the path.
    // cx,cy - the control point to add to the path. if cx == px && cy == py,
    //          then it will add a straight line segment.
    // autoSmooth - whether auto smooth joint should be called.
    // *******************************************************************
    public void addPointToStart(double px, double py, double cx, double cy, bool autoSmooth)
    {
      // Requires at least one curve; an empty path fails here.
      BezierCurve curve1 = curves[0];
      BezierCurve tmp1 = new BezierCurve(
          px, py, cx, cy,
          curve1.p0x, curve1.p0y, curve1.p0x, curve1.p0y);
      insertCurve(0, tmp1);

      if (autoSmooth)
      {
        autoSmoothJoint(0);
      }
    }

    // *******************************************************************
    // Adds a point to the end of the path. It adds a line from the
    // new point to the current start point. In adds a line if the
    // control is zero, otherwise a bezier curve is added.
    // px,py - the point to add to the path.
    // cx,cy - the control point to add to the path. if cx == px && cy == py,
    //          then it will add a straight line segment.
    // autoSmooth - whether auto smooth joint should be called.
    // *******************************************************************
    public void addPointToEnd(double px, double py, double cx, double cy, bool autoSmooth)
    {
      BezierCurve curve1 = curves[numCurves - 1];
      BezierCurve tmp1 = new BezierCurve(
          curve1.p3x, curve1.p3y, curve1.p3x, curve1.p3y,
          cx, cy, px, py);
      insertCurve(numCurves, tmp1);
      if (autoSmooth)
      {
        // Smooths the joint between the previous last curve and the new one.
        autoSmoothJoint(numCurves - 2);
      }
    }

    // *******************************************************************
    // Adds a point to the end of the path. It adds a line from the
    // new point to the current start point.
    // px,py - the point to add to the path.
    // *******************************************************************
    public void addPointToEnd(double px, double py, bool autoSmooth)
    {
      addPointToEnd(px, py, px, py, autoSmooth);
    }

    // *******************************************************************
    // Adds a curve to the end of the path with the specified end points and
    // control points.
    // *******************************************************************
    public void addCurveToEnd(double p0x, double p0y, double p1x, double p1y,
              double p2x, double p2y, double p3x, double p3y)
    {
      BezierCurve tmp = new BezierCurve(p0x, p0y, p1x, p1y, p2x, p2y, p3x, p3y);
      insertCurve(numCurves, tmp);
    }

    // *******************************************************************
    // Adds a line to the end of a path.
    // *******************************************************************
    public void addLineToEnd(double p0x, double p0y, double p3x, double p3y)
    {
      BezierCurve tmp = new BezierCurve(p0x, p0y, p0x, p0y, p3x, p3y, p3x, p3y);
      insertCurve(numCurves, tmp);
    }

    // *******************************************************************
    // Adds an arc to the end of the path where that arc goes from one ellipse
    // to the next ellipse, both ellipses are defined by the centers and
    // radii.
    // radiusX1/Y1 must be greater than zero.
    // radiusX2/Y2 must be greater than zero.
    // The ellipses may be any shape, including zero length radii in one or
    // more dimentions.
    // *******************************************************************
    public void addArcToEnd(BezierCurve.arcLocs arcLoc, BezierCurve.arcSpans arcSpan,
                    double centerX1, double centerY1, double centerX2, double centerY2,
                    double radiusX1, double radiusY1, double radiusX2, double radiusY2)
    {

      BezierCurve tmp = new BezierCurve();
      tmp.createArc(arcLoc, arcSpan,
                    centerX1, centerY1, centerX2, centerY2,
                    radiusX1, radiusY1, radiusX2, radiusY2);
      insertCurve(numCurves, tmp);
    }

    // *******************************************************************
    // Adds a loop starting at the current ending location
    // to the end of the path. The loop goes from startAngle -> endAngle.
    // The loop's center and radii are defined by 2 ellipses which define
    // the path of the loop as it goes through its arc.
    // The 2 ellipses are defined by center1 & center2 and radii1 & radii2.
    // radiusX1/Y1 must not be zero.
    // radiusX2/Y2 must not be zero but may be equal to zero.
    // *******************************************************************
    public void addLoopToEnd(double centerX1, double centerY1,
                 double centerX2, double centerY2,
                 double radiusX1, double radiusY1,
                 double radiusX2, double radiusY2,
                 double startAngle, double endAngle, bool autoJoin)
    {
      // Remembered so autoJoin can link the previous end to the first loop arc.
      int oldCurveIndex = numCurves - 1;

      // create the values used to calculate the ratios which determine where 
      // the control lines of the adjoining curve should be. This is calculated
      // by using the angle/360.
      double angleDiff = endAngle - startAngle;

      double centerDiffX = centerX2 - centerX1;
      double centerDiffY = centerY2 - centerY1;
      double radiusDiffX = radiusX2 - radiusX1;
      double radiusDiffY = radiusY2 - radiusY1;

      double tmpCenterX = centerX1;
      double tmpCenterY = centerY1;
      double tmpRadiusX = radiusX1;
      double tmpRadiusY = radiusY1;
      // The loop below shifts the second ellipse into the first each step, so it is seeded with
      // the start ellipse.
      centerX2 = tmpCenterX;
      centerY2 = tmpCenterY;
      radiusX2 = tmpRadiusX;
      radiusY2 = tmpRadiusY;

      // find the correct arc stating location
      int arcIndex = (int)(startAngle / 45.0 +
                  (startAngle < 0.0 ? -0.5 : 0.5)) % 8;
      if (arcIndex < 0)
      {
        arcIndex += 8;
      }

      // make sure that there is enough room for all of them.
      int arcsToAdd = (int)(angleDiff / 90.0 +
                  (angleDiff < 0.0 ? -0.5 : 0.5));
      expandCapacity(arcsToAdd + 1);

      // add the rest of the arcs
      double tmpEndAngle = angleDiff;
      double currentAngle = 0.0;
      if (angleDiff < 0.0)
      {
        // going counterclockwise
        BezierCurve.arcSpans arcSpan = BezierCurve.arcSpans.clockwise90;
        // Whole 90-degree arcs are added while the remainder is beyond 67.5. A remainder of
        // 22.5..67.5 adds one 45-degree arc and leaves the span at 45. Less than 22.5 is dropped.
        while (tmpEndAngle < -22.5)
        {
          if (tmpEndAngle > -67.5)
          {
            arcSpan = BezierCurve.arcSpans.clockwise45;
            tmpEndAngle += 45.0;
            currentAngle -= 45.0;
          }
          else
          {
            tmpEndAngle += 90.0;
            currentAngle -= 90.0;
          }

          // Fraction of the sweep done so far, used to interpolate the ellipse. The value is 0.5
          // halfway through.
          double ratio = currentAngle / angleDiff;
          centerX1 = centerX2;
          centerY1 = centerY2;
          radiusX1 = radiusX2;
          radiusY1 = radiusY2;
          centerX2 = tmpCenterX + centerDiffX * ratio;
          centerY2 = tmpCenterY + centerDiffY * ratio;
          radiusX2 = tmpRadiusX + radiusDiffX * ratio;
          radiusY2 = tmpRadiusY + radiusDiffY * ratio;
          addArcToEnd(BezierCurve.convertValueToArcLoc(arcIndex), arcSpan,
                  centerX1, centerY1, centerX2, centerY2,
                  radiusX1, radiusY1, radiusX2, radiusY2);

          // Steps two of the eight 45-degree positions per arc. After a 45-degree arc, later arcs
          // still move two positions.
          arcIndex -= 2;
          if (arcIndex < 0)
          {
            arcIndex += 8;
          }
        }
      }
      else
      {
        // going clockwise
        BezierCurve.arcSpans arcSpan = BezierCurve.arcSpans.counterWise90;
        while (tmpEndAngle > 22.5)
        {
          if (tmpEndAngle < 67.5)
          {
            arcSpan = BezierCurve.arcSpans.counterWise45;
            tmpEndAngle -= 45.0;
            currentAngle += 45.0;
          }
          else
          {
            tmpEndAngle -= 90.0;
            currentAngle += 90.0;
          }

          double ratio = currentAngle / angleDiff;
          centerX1 = centerX2;
          centerY1 = centerY2;
          radiusX1 = radiusX2;
          radiusY1 = radiusY2;
          centerX2 = tmpCenterX + centerDiffX * ratio;
          centerY2 = tmpCenterY + centerDiffY * ratio;
          radiusX2 = tmpRadiusX + radiusDiffX * ratio;
          radiusY2 = tmpRadiusY + radiusDiffY * ratio;
          addArcToEnd(BezierCurve.convertValueToArcLoc(arcIndex), arcSpan,
                  centerX1, centerY1, centerX2, centerY2,
                  radiusX1, radiusY1, radiusX2, radiusY2);

          arcIndex += 2;
          if (arcIndex >= 8)
          {
            arcIndex -= 8;
          }
        }
      }

      // see if they should be auto joined
      if (autoJoin)
      {
        joinCurves(oldCurveIndex);
      }
    }

    // *******************************************************************
    // Adds a loop starting at the current ending location
    // to the end of the path. It is an ellipse with the specified center
    // and radii.
    // *******************************************************************
    public void addLoopToEnd(double centerX1, double centerY1,
                 double centerX2, double centerY2,
                 double radiusX, double radiusY,
                 double startAngle, double endAngle, bool autoJoin)
    {
      addLoopToEnd(centerX1, centerY1, centerX2, centerY2,
             radiusX, radiusY, radiusX, radiusY,
             startAngle, endAngle, autoJoin);
    }
    public void addLoopToEnd(double centerX, double centerY,
                 double radiusX, double radiusY,
                 double startAngle, double endAngle, bool autoJoin)
    {
      addLoopToEnd(centerX, centerY, centerX, centerY, radiusX, radiusY,
             radiusX, radiusY, startAngle, endAngle, autoJoin);
    }

    public void addLoopToEnd(double centerX, double centerY,
                 double radius,
                 double startAngle, double endAngle, bool autoJoin)
    {
      addLoopToEnd(centerX, centerY, centerX, centerY,
             radius, radius, radius, radius,
             startAngle, endAngle, autoJoin);
    }

    // *******************************************************************
    // This function creates a new path that is a rounded rectangle.
    // radiusX & radiusY - the overall size of the rounded rect.
    // cornerRadius - the size of the corner radius. if it is negative
    //          this will cause the rounded rectangle to have upsized corners.
    // *******************************************************************
    public static BezierPath newRoundRect(double radiusX, double radiusY, double cornerRadius)
    {
      // Negative radii produce inward, concave corners on circles centered at the outer rectangle
      // corners. Positive radii produce convex corners centered inset by the radius.
      double cornerX = Math.Abs(cornerRadius);
      double cornerY = cornerX;
      double rMinX = radiusX - cornerX;
      double rMinY = radiusY - cornerY;

      // create a path and add the curves to it
      BezierPath path = new BezierPath(0);

      // add first curve
      if (cornerRadius < 0.0)
      {
        path.addArcToEnd(BezierCurve.arcLocs.up, BezierCurve.arcSpans.clockwise90,
                    -radiusX, -radiusY,
                    -radiusX, -radiusY,
                    cornerX, cornerY,
                    cornerX, cornerY);
      }
      else
      {
        path.addArcToEnd(BezierCurve.arcLocs.left, BezierCurve.arcSpans.counterWise90,
                    -rMinX, -rMinY,
                    -rMinX, -rMinY,
                    cornerRadius, cornerRadius,
                    cornerRadius, cornerRadius);
      }

      // add the second curve
      double endWidth = rMinX / 3.0;
      double endHeight = rMinY / 3.0;
      path.addCurveToEnd(-rMinX, -radiusY,
                    -endWidth, -radiusY,
                    endWidth, -radiusY,
                    rMinX, -radiusY);

      // add the third curve
      if (cornerRadius < 0.0)
      {
        path.addArcToEnd(BezierCurve.arcLocs.left, BezierCurve.arcSpans.clockwise90,
                    radiusX, -radiusY,
                    radiusX, -radiusY,
                    cornerX, cornerY,
                    cornerX, cornerY);
      }
      else
      {
        path.addArcToEnd(BezierCurve.arcLocs.down, BezierCurve.arcSpans.counterWise90,
                    rMinX, -rMinY, rMinX, -rMinY,
                    cornerRadius, cornerRadius,
                    cornerRadius, cornerRadius);
      }

      // add the fourth curve
      path.addCurveToEnd(radiusX, -rMinY,
                    radiusX, -endHeight,
                    radiusX, endHeight,
                    radiusX, rMinY);

      // add the fifth curve
      if (cornerRadius < 0.0)
      {
        path.addArcToEnd(BezierCurve.arcLocs.down, BezierCurve.arcSpans.clockwise90,
                    radiusX, radiusY,
                    radiusX, radiusY,
                    cornerX, cornerY,
                    cornerX, cornerY);
      }
      else
      {
        path.addArcToEnd(BezierCurve.arcLocs.right, BezierCurve.arcSpans.counterWise90,
                    rMinX, rMinY, rMinX, rMinY,
                    cornerRadius, cornerRadius,
                    cornerRadius, cornerRadius);
      }

      // add the six curve
      path.addCurveToEnd(rMinX, radiusY,
                    endWidth, radiusY,
                    -endWidth, radiusY,
                    -rMinX, radiusY);

      // add the seventh curve
      if (cornerRadius < 0.0)
      {
        path.addArcToEnd(BezierCurve.arcLocs.right, BezierCurve.arcSpans.clockwise90,
                    -radiusX, radiusY,
                    -radiusX, radiusY,
                    cornerX, cornerY,
                    cornerX, cornerY);
      }
      else
      {
        path.addArcToEnd(BezierCurve.arcLocs.up, BezierCurve.arcSpans.counterWise90,
                    -rMinX, rMinY, -rMinX, rMinY,
                    cornerRadius, cornerRadius,
                    cornerRadius, cornerRadius);
      }

      // add the eighth curve
      path.addCurveToEnd(-radiusX, rMinY,
                    -radiusX, endHeight,
                    -radiusX, -endHeight,
                    -radiusX, -rMinY);

      return path;
    }
  }
}
