using Rendering.Mathe;

namespace Rendering.Paths
{
	/// <summary>
	/// This is a 3D cubic Bezier path.
	/// </summary>
	class BezierPath3D
	{
		#region Local Variables
		/// <summary>These are the curves for the path.</summary>
		private BezierCurve3D[] curves;

		/// <summary>This is the number of curves in the path.</summary>
		private int numCurves;

		/// <summary>This is the amount of space currently reserved for curves.</summary>
		private int arraySize;

		/// <summary>This is the total length of the path (the sum of its curves' lengths).</summary>
		private double length;

		/// <summary>Enables closest point lookups; passed on to curves inserted into the path.</summary>
		public bool advanced;

		/// <summary>Set when the cached length has to be recalculated.</summary>
		private bool touched;
		#endregion

		//***********************************************************************
		/// <summary>
		/// Constructor - initializes object to default values.
		/// </summary>
		public BezierPath3D(int curveArraySize)
		{
			curves = null;
			arraySize = 0;
			numCurves = 0;
			length = 0.0;
			this.advanced = false;
			touched = true;

			// The array starts empty and is then sized to curveArraySize, which is capacity only.
			// The path holds no curves yet.
			setCapacity(curveArraySize);
		}

		//***********************************************************************
		/// <summary>
		/// This deallocates the path and its curves.
		/// </summary>
		public void dispose()
		{
			// Slots are cleared before the array is dropped, leaving a path with zero count and
			// zero capacity.
			for (int i = 0; i < numCurves; ++i)
				curves[i] = null;
			numCurves = 0;
			curves = null;
			arraySize = 0;
		}

		//***********************************************************************
		/// <summary>
		/// This returns the number of curves in the path.
		/// </summary>
		public int getNumberOfCurves()
		{
			return numCurves;
		}

		//***********************************************************************
		/// <summary>
		/// This duplicates the path and memory allocated for it from the source
		/// path.
		/// </summary>
		public void duplicate(BezierPath3D source)
		{
			setCapacity(source.numCurves);
			for (int i = 0; i < source.numCurves; ++i)
			{
				// Existing curve objects are reused and overwritten. New ones are only created
				// once the source has more curves than this path.
				if (i == numCurves)
					addNewCurveToEnd();

				curves[i].duplicate(source.curves[i]);
			}
			// The count is set from the source at the end. If this path held more curves, the
			// extra slots are no longer counted.
			numCurves = source.numCurves;
			length = source.length;
			advanced = source.advanced;
			touched = source.touched;
		}

		//***********************************************************************
		public void setCapacity(int newArraySize)
		{
			if (newArraySize == arraySize)
				return;

			// Shrinking below the curve count drops the curves past the new size and marks the
			// length stale.
			if (newArraySize < numCurves)
			{
				for (int i = newArraySize; i < numCurves; ++i)
					curves[i] = null;
				numCurves = newArraySize;
				touched = true;
			}

			BezierCurve3D[] newCurves = null;
			// A size of 0 leaves curves null with no array.
			if (newArraySize != 0)
				newCurves = new BezierCurve3D[newArraySize];
			for (int i = 0; i < numCurves; ++i)
			{
				newCurves[i] = curves[i];
				curves[i] = null;
			}
			for (int i = numCurves; i < newArraySize; ++i)
				newCurves[i] = null;

			if (arraySize != 0)
				curves = null;
			curves = newCurves;
			arraySize = newArraySize;
		}

		//***********************************************************************
		public void expandCapacity(int numberOfCurves)
		{
			// The array grows only when it cannot hold numberOfCurves more; it never shrinks here.
			if (numCurves + numberOfCurves > arraySize)
				setCapacity(numCurves + numberOfCurves);
		}

		//***********************************************************************
		/// <summary>
		/// This returns the curve at the specified index or null if there is no
		/// curve at that index.
		/// </summary>
		public BezierCurve3D getCurve(int index)
		{
			return curves[index];
		}

		//***********************************************************************
		/// <summary>
		/// This returns the (internally calculated) distance around the path.
		/// This is the sum of the distance around all the curves in the path.
		/// </summary>
		public double getLength()
		{
			// The length is summed from the curves only after a change marked touched; otherwise
			// the cached value is returned.
			if (touched)
            {
				touched = false;
				length = 0.0;
				for (int i = 0; i < numCurves; ++i)
					length += curves[i].getLength();
			}
			return length;
		}

		//***********************************************************************
		/// <summary>
		/// This computes the location of the point on the path that is the given
		/// distance along the path and loads values into the MathVec3 provided
		/// and returns the userData based on that point.
		/// </summary>
		public double getLocation(double distance, MathVec3 location)
		{
			// An empty path leaves location untouched and returns 0.
			if (numCurves <= 0)
				return 0.0;

			// Any distance at or past the total length, or one the loop does not place, falls
			// through to the end point of the last curve.
			if (distance < getLength())
			{
				double distBefore = 0.0;
				for (int i = 0; i < numCurves; ++i)
				{
					double distAfter = distBefore + curves[i].getLength();
					// Using >= means a distance landing exactly on a joint resolves to t = 1 of
					// the earlier curve rather than t = 0 of the next.
					if (distAfter >= distance)
					{
						// Fraction of this curve's length, used directly as the curve parameter.
						// With curve lengths 3 and 5 and distance 4, the second curve is picked
						// and tAmount is (4 - 3) / 5 = 0.2.
						double tAmount = (distance - distBefore) / curves[i].getLength();
						location.x = curves[i].getLocationX(tAmount);
						location.y = curves[i].getLocationY(tAmount);
						location.z = curves[i].getLocationZ(tAmount);
						return curves[i].getUserData(tAmount);
					}
					distBefore = distAfter;
				}
			}
			location.x = curves[numCurves - 1].getLocationX(1.0);
			location.y = curves[numCurves - 1].getLocationY(1.0);
			location.z = curves[numCurves - 1].getLocationZ(1.0);
			return curves[numCurves - 1].getUserData(1.0);
		}

		//***********************************************************************
		/// <summary>
		/// This appropriately adjusts the control points around the last point of
		/// the curve to give a smooth joint between the two curves (may be on
		/// other sides of this path).
		/// </summary>
		public void autoSmoothJoint(int curveIndex)
		{
			if (curveIndex < 0 || curveIndex >= numCurves)
				return;
			// The last curve's joint is with the first curve, which wraps the path around.
			int i1 = (curveIndex + 1 == numCurves) ? 0 : curveIndex + 1;
			BezierCurve3D.autoSmoothJoint(curves[curveIndex], curves[i1]);
			touched = true;
		}

		//***********************************************************************
		/// <summary>
		/// This offsets the path by the given amounts.
		/// </summary>
		public void offset(double amountX, double amountY, double amountZ)
		{
			for (int i = 0; i < numCurves; ++i)
				curves[i].offset(amountX, amountY, amountZ);
		}

		//***********************************************************************
		/// <summary>
		/// This mirrors the path about the middle-X of it.
		/// </summary>
		public void mirrorX()
		{
			for (int i = 0; i < numCurves; ++i)
				curves[i].mirrorX();
		}

		//***********************************************************************
		/// <summary>
		/// This mirrors the path about the middle-Y of it.
		/// </summary>
		public void mirrorY()
		{
			for (int i = 0; i < numCurves; ++i)
				curves[i].mirrorY();
		}

		//***********************************************************************
		/// <summary>
		/// This removes all of the curves from the path.
		/// </summary>
		public void removeAll()
		{
			// Only the count is reset here. The allocated capacity is kept for reuse.
			for (int i = 0; i < numCurves; ++i)
				curves[i] = null;
			numCurves = 0;
		}

		//***********************************************************************
		/// <summary>
		/// This removes the curve at the specified index from the path and
		/// returns the curve that was removed.
		/// </summary>
		public BezierCurve3D removeCurve(int index)
		{
			BezierCurve3D retVal = curves[index];
			// Later curves shift down one slot, keeping their order, and the emptied top slot is
			// cleared.
			if (index < numCurves)
				for (int i = index; i < (numCurves - 1); ++i)
					curves[i] = curves[i + 1];
			curves[numCurves - 1] = null;
			numCurves--;
			touched = true;
			return retVal;
		}

		//***********************************************************************
		/// <summary>
		/// This inserts the specified curve at the specified index of the path.
		/// </summary>
		public void insertCurve(int index, BezierCurve3D theCurve)
		{
			// Capacity grows by exactly one slot, so each insert past capacity reallocates and
			// copies the whole array.
			if (arraySize < (numCurves + 1))
				setCapacity(numCurves + 1);
			// Each inserted curve takes on the path's advanced setting, overriding its own.
			theCurve.advanced = advanced;
			// The new curve is first stored in the free slot at the end. For an end insert that is
			// its final place; otherwise the loop shifts the tail up one slot and it is written
			// again at index.
			curves[numCurves] = theCurve;
			if (index < numCurves)
			{
				for (int i = numCurves; i > index; --i)
					curves[i] = curves[i - 1];
				curves[index] = theCurve;
			}
			numCurves++;
			touched = true;
		}

		//***********************************************************************
		/// <summary>
		/// This creates a new curve, inserts it at the specified index of the
		/// path, and then returns it.
		/// </summary>
		public BezierCurve3D insertNewCurve(int index)
		{
			BezierCurve3D theCurve = new BezierCurve3D();
			insertCurve(index, theCurve);
			return theCurve;
		}

		//***********************************************************************
		/// <summary>
		/// This adds the specified curve to the end of the path.
		/// </summary>
		public void addCurveToEnd(BezierCurve3D theCurve)
		{
			insertCurve(numCurves, theCurve);
		}

		//***********************************************************************
		/// <summary>
		/// This creates a new curve, adds it to the end of the path, and then
		/// returns it.
		/// </summary>
		public BezierCurve3D addNewCurveToEnd()
		{
			BezierCurve3D theCurve = new BezierCurve3D();
			insertCurve(numCurves, theCurve);
			return theCurve;
		}

		//***********************************************************************
		/// <summary>
		/// This adds the specified curve to the beginning of the path.
		/// </summary>
		public void addCurveToStart(BezierCurve3D theCurve)
		{
			insertCurve(0, theCurve);
		}

		//***********************************************************************
		/// <summary>
		/// This creates a new curve, adds it to the beginning of the path, and
		/// then returns it.
		/// </summary>
		public BezierCurve3D addNewCurveToStart()
		{
			BezierCurve3D theCurve = new BezierCurve3D();
			insertCurve(0, theCurve);
			return theCurve;
		}
		
		//***********************************************************************
		/// <summary>
		/// This joins the specified curve to the next curve (with wrap around at
		/// the very end). A new bezier curve is added in between the two if the
		/// last point of the first curve does not match the first points of the
		/// next curve.
		/// </summary>
		public void joinCurves(int curveIndex)
		{
			if (curveIndex < 0 || curveIndex >= numCurves)
				return;
			// The last curve joins back to the first, so the path is treated as closed here.
			int nextIndex = (curveIndex + 1 == numCurves) ? 0 : curveIndex + 1;
			BezierCurve3D curve1 = curves[curveIndex];
			BezierCurve3D curve2 = curves[nextIndex];
			// Only x and y are compared, so endpoints that differ only in z count as already
			// joined.
			if (curve1.p3x == curve2.p0x && curve1.p3y == curve2.p0y)
				return;
			// Each inner control point sits on its own endpoint, so before smoothing the bridge is
			// a straight segment from curve1's end to curve2's start.
			BezierCurve3D newCurve = new BezierCurve3D(curve1.p3x, curve1.p3y,
				curve1.p3z, curve1.p3x, curve1.p3y, curve1.p3z, curve2.p0x,
				curve2.p0y, curve2.p0z, curve2.p0x, curve2.p0y, curve2.p0z);
			// The bridge goes in at nextIndex, so for an inner index curve2 moves up by one. The
			// two smoothing calls below then act on curve1 with the bridge and on the bridge with
			// curve2.
			insertCurve(nextIndex, newCurve);
			// The bridge's end data comes from the neighbouring curves so values carry on across
			// it.
			newCurve.userData1 = curve1.userData2;
			newCurve.userData2 = curve2.userData1;
			autoSmoothJoint(nextIndex == 0 ? numCurves - 1 : curveIndex);
			autoSmoothJoint(nextIndex);
		}

		//***********************************************************************
		/// <summary>
		/// This adds a point with supplied peak and control points to
		/// the beginning of the curve shifting back the other curves.
		/// </summary>
		public void addPointToStart(double px, double py, double pz, double cx, double cy, double cz, bool autoSmooth)
		{
			// A curve must already exist. The new first curve ends exactly at the old first
			// curve's start, so the path stays connected.
			BezierCurve3D curve = curves[0];
			BezierCurve3D newCurve = new BezierCurve3D(px, py, pz, cx, cy, cz,
				curve.p0x, curve.p0y, curve.p0z, curve.p0x, curve.p0y, curve.p0z);
			insertCurve(0, newCurve);
			// The new curve's end data matches the start data of the curve it now leads into.
			newCurve.userData2 = curve.userData1;
			if (autoSmooth)
				autoSmoothJoint(0);
		}

		//***********************************************************************
		/// <summary>
		/// This adds a point with supplied peak and control points to
		/// the beginning of the curve shifting back the other curves.
		/// </summary>
		public void addPointToStart(MathVec3 p, MathVec3 c, bool autoSmooth)
		{
			BezierCurve3D curve = curves[0];
			BezierCurve3D newCurve = new BezierCurve3D(p.x, p.y, p.z, c.x, c.y, c.z,
				curve.p0x, curve.p0y, curve.p0z, curve.p0x, curve.p0y, curve.p0z);
			insertCurve(0, newCurve);
			newCurve.userData2 = curve.userData1;
			if (autoSmooth)
				autoSmoothJoint(0);
		}

		//***********************************************************************
		/// <summary>
		/// This uses the previous end point of the path and adds a new
		/// control point to it and the new peak/control points.
		/// </summary>
		public void addPointToEnd(double px, double py, double pz, double cx, double cy, double cz, bool autoSmooth)
		{
			// A curve must already exist. The new curve starts on the old last end point with its
			// first control point on that same point.
			BezierCurve3D curve = curves[numCurves - 1];
			BezierCurve3D newCurve = new BezierCurve3D(curve.p3x, curve.p3y, curve.p3z,
				curve.p3x, curve.p3y, curve.p3z, cx, cy, cz, px, py, pz);
			insertCurve(numCurves, newCurve);
			newCurve.userData1 = curve.userData2;
			if (autoSmooth)
				autoSmoothJoint(numCurves - 2);
		}

		//***********************************************************************
		/// <summary>
		/// This uses the previous end point of the path and adds a new
		/// control point to it and the new peak/control points.
		/// </summary>
		public void addPointToEnd(MathVec3 p, MathVec3 c, bool autoSmooth)
		{
			BezierCurve3D curve = curves[numCurves - 1];
			BezierCurve3D newCurve = new BezierCurve3D(curve.p3x, curve.p3y, curve.p3z,
				curve.p3x, curve.p3y, curve.p3z, c.x, c.y, c.z, p.x, p.y, p.z);
			insertCurve(numCurves, newCurve);
			newCurve.userData1 = curve.userData2;
			if (autoSmooth)
				autoSmoothJoint(numCurves - 2);
		}

		//***********************************************************************
		/// <summary>
		/// This adds a new point to the end of the path with both of the curve
		/// control points being the same as the peak point.
		/// </summary>
		public void addPointToEnd(double px, double py, double pz, bool autoSmooth)
		{
			// Passing the peak as the control point as well puts both inner points on the segment
			// ends.
			addPointToEnd(px, py, pz, px, py, pz, autoSmooth);
		}

		//***********************************************************************
		/// <summary>
		/// This adds a new point to the end of the path with both of the curve
		/// control points being the same as the peak point.
		/// </summary>
		public void addPointToEnd(MathVec3 p, bool autoSmooth)
		{
			addPointToEnd(p, p, autoSmooth);
		}

		//***********************************************************************
		/// <summary>
		/// This adds a curve composed of the specified points to the end of the
		/// path.
		/// </summary>
		public void addCurveToEnd(double p0x, double p0y, double p0z, double p1x,
			double p1y, double p1z, double p2x, double p2y, double p2z,
			double p3x, double p3y, double p3z)
		{
			BezierCurve3D newCurve = new BezierCurve3D(p0x, p0y, p0z, p1x, p1y, p1z,
				p2x, p2y, p2z, p3x, p3y, p3z);
			insertCurve(numCurves, newCurve);
		}

		//***********************************************************************
		/// <summary>
		/// This adds a curve composed of the specified points to the end of the
		/// path.
		/// </summary>
		public void addCurveToEnd(MathVec3 p0, MathVec3 p1, MathVec3 p2, MathVec3 p3)
		{
			BezierCurve3D newCurve = new BezierCurve3D(p0, p1, p2, p3);
			insertCurve(numCurves, newCurve);
		}

		//***********************************************************************
		/// <summary>
		/// This adds a straight line to the end of the path.
		/// </summary>
		public void addLineToEnd(double p0x, double p0y, double p0z, double p3x, double p3y, double p3z)
		{
			// Each control point coincides with its endpoint, which makes the curve a straight
			// line.
			BezierCurve3D newCurve = new BezierCurve3D(p0x, p0y, p0z, p0x, p0y, p0z,
				p3x, p3y, p3z, p3x, p3y, p3z);
			insertCurve(numCurves, newCurve);
		}

		//***********************************************************************
		/// <summary>
		/// This adds a straight line to the end of the path.
		/// </summary>
		public void addLineToEnd(MathVec3 p0, MathVec3 p3)
		{
			BezierCurve3D newCurve = new BezierCurve3D(p0, p0, p3, p3);
			insertCurve(numCurves, newCurve);
		}

		//***********************************************************************
		/// <summary>
		/// Finds the closest point of the path to (inPoint.x,inPoint.y,inPoint.z)
		/// and outputs it into the MathVec3 (outLocation.x,outLocation.y,
		/// outLocation.z). The return value is how far along the path the closest
		/// point is found. This does not work on curves unless advanced is
		/// TRUE; otherwise the start of the path is returned.
		/// </summary>
		public double getClosestPoint(MathVec3 inPoint, MathVec3 outLocation)
		{
			// Refreshes the cached total length whenever the path has changed since it was last
			// summed.
			if (touched)
				getLength();
			// Without advanced, or with no curves, no search is done. The start of the first curve
			// is reported, if there is one, with a distance of 0.
			if (!advanced || numCurves == 0)
			{
				if (numCurves != 0)
				{
					outLocation.x = curves[0].p0x;
					outLocation.y = curves[0].p0y;
					outLocation.z = curves[0].p0z;
				}
				return 0.0;
			}
			double curveLength = curves[0].getLength();
			double closestTValue = curves[0].getClosestPoint(inPoint);
			curves[0].getLocation(outLocation, closestTValue);
			double closestDistSquared = inPoint.distanceSquared(outLocation);
			// Path distance of the best point so far is its curve's start distance plus
			// curveLength times t. With a first curve of length 4 and t = 0.5, this gives 2.
			double closestDistance = curveLength * closestTValue;
			double curveDistance = 0.0;
			MathVec3 testLocation = new MathVec3();
			for (int i = 1; i < numCurves; ++i)
			{
				// curveDistance is the sum of the lengths of all curves before curve i. It is
				// added before curveLength is replaced, so it includes the previous curve.
				curveDistance += curveLength;
				curveLength = curves[i].getLength();
				double tValue = curves[i].getClosestPoint(inPoint);
				curves[i].getLocation(testLocation, tValue);
				double distSquared = inPoint.distanceSquared(testLocation);
				// Strict less-than keeps the earliest curve on ties, such as the shared point at a
				// joint.
				if (distSquared < closestDistSquared)
				{
					outLocation.copy(testLocation);
					closestDistSquared = distSquared;
					closestDistance = curveDistance + curveLength * tValue;
				}
			}
			return closestDistance;
		}
	}
}
