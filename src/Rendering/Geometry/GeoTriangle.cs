/*
 * Holds a triangle as three corner points and answers geometric queries about it. Static methods
 * take loose vertices, and most instance methods either run the same logic on the stored corners
 * or hand the test to the other shape's intersectsTriangle. Sphere tests rest on
 * vectorIntersection, which finds the point of the triangle nearest a given point. Line and
 * triangle tests rest on GeoRay.intersectsTriangle, with ray and result objects supplied by the
 * caller and overwritten on each call. The transform methods change the corners in place.
 */
using System;

using Rendering.Model;
using Rendering.Platform;
using Rendering.Geometry;
using Rendering.Mathe;

namespace Rendering.Geometry {
	public class GeoTriangle {

		public MathVec3 loc1;
		public MathVec3 loc2;
		public MathVec3 loc3;
	
		/// <summary>
		/// Default corners (0,1,0), (-1,0,0) and (1,0,0) give base 2, height 1 and area 1.
		/// </summary>
		public GeoTriangle(){
			loc1 = new MathVec3(0d, 1d, 0d);
			loc2 = new MathVec3(-1d, 0d, 0d);
			loc3 = new MathVec3(1d, 0d, 0d);
		}
	
		public GeoTriangle(GeoTriangle target){
			loc1 = new MathVec3(target.loc1);
			loc2 = new MathVec3(target.loc2);
			loc3 = new MathVec3(target.loc3);
		}
	
		/// <summary>
		/// Each corner is a new MathVec3 built from the argument, not the argument object itself,
		/// so later changes to this triangle act on its own objects.
		/// </summary>
		public GeoTriangle(MathVec3 loc1, MathVec3 loc2, MathVec3 loc3){
			this.loc1 = new MathVec3(loc1);
			this.loc2 = new MathVec3(loc2);
			this.loc3 = new MathVec3(loc3);
		}
	
		/// <summary>
		/// Uses Heron's formula on the side lengths: sides 3, 4 and 5 give semiperimeter 6 and
		/// sqrt(6*3*2*1) = 6. Lengths that cannot form a triangle, such as 1, 1 and 5, make the
		/// product negative, and Math.Sqrt then returns NaN.
		/// </summary>
		public static double areaOfTriangle(double lengthA, double lengthB, double lengthC){
			double semiperimeter = (lengthA + lengthB + lengthC)/2d;
			return Math.Sqrt(semiperimeter*(semiperimeter - lengthA)*(semiperimeter - lengthB)*(semiperimeter - lengthC));
		}
	
		/// <summary>
		/// Touching counts as intersecting. The nearest triangle point is compared with the center
		/// by squared distance against radius squared, which avoids a square root. A new MathVec3
		/// is allocated on each call.
		/// </summary>
		public static bool intersectsSphere(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3,
					MathVec3 sphereCenter, double sphereRadius){
			MathVec3 point = new MathVec3();
			vectorIntersection(vertex1, vertex2, vertex3, sphereCenter, point);
			double distSquared = point.distanceSquared(sphereCenter);
			return distSquared <= sphereRadius * sphereRadius;
		}
	
		/// <summary>
		/// A ray hit counts only if its entry distance lies between 0 and the line's length, which
		/// turns the ray test into a segment test. lineRaySect keeps the ray result even when false
		/// is returned.
		/// </summary>
		public static bool intersectsLine(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, GeoLine line,
						GeoRaySect lineRaySect){
			if(line.lineRay.intersectsTriangle(vertex1, vertex2, vertex3, lineRaySect)){
				if(lineRaySect.distanceToEntry >= 0d && lineRaySect.distanceToEntry <= line.length)
					return true;
			}
			return false;
		}
	
		public static bool intersectsLine(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3,
				MathVec3 lineEnd1, MathVec3 lineEnd2, GeoRay lineRay, GeoRaySect lineRaySect){
			// The caller's lineRay is overwritten with the segment; the entry distance is then
			// squared and compared with the squared end-to-end length, so no square root is
			// needed.
			lineRay.set(lineEnd1, lineEnd2);
			if(lineRay.intersectsTriangle(vertex1, vertex2, vertex3, lineRaySect)){
				if(lineRaySect.distanceToEntry >= 0d && lineRaySect.distanceToEntry * lineRaySect.distanceToEntry
					<= lineEnd1.distanceSquared(lineEnd2))
					return true;
			}
			return false;
		}
	
		/// <summary>
		/// Tests each edge of one triangle as a segment against the other triangle, in both
		/// directions, and stops at the first hit; both worker objects are overwritten by every
		/// test that runs.
		/// </summary>
		public static bool intersectsTriangle(MathVec3 vertex1a, MathVec3 vertex2a, MathVec3 vertex3a,
			MathVec3 vertex1b, MathVec3 vertex2b, MathVec3 vertex3b, GeoRay workerRay, GeoRaySect workerRaySect){
			if(intersectsLine(vertex1a, vertex2a, vertex3a, vertex1b, vertex2b, workerRay, workerRaySect) ||
					intersectsLine(vertex1a, vertex2a, vertex3a, vertex2b, vertex3b, workerRay, workerRaySect) ||
					intersectsLine(vertex1a, vertex2a, vertex3a, vertex3b, vertex1b, workerRay, workerRaySect) ||
					intersectsLine(vertex1b, vertex2b, vertex3b, vertex1a, vertex2a, workerRay, workerRaySect) ||
					intersectsLine(vertex1b, vertex2b, vertex3b, vertex2a, vertex3a, workerRay, workerRaySect) ||
					intersectsLine(vertex1b, vertex2b, vertex3b, vertex3a, vertex1a, workerRay, workerRaySect)){
				return true;//too slow to always calc exact points, so just always return true on intersection
			}
			return false;
		}
	
		/// <summary>
		/// Writes into result the point of the triangle nearest to point, found by deciding which
		/// region the point falls in: near a corner, near an edge, or over the face. d1 to d6 are
		/// dot products of edges AB and AC with the vectors from corners A, B and C to the point.
		/// </summary>
		public static void vectorIntersection(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, MathVec3 point, MathVec3 result){
			double ABx = vertex2.x - vertex1.x;
			double ABy = vertex2.y - vertex1.y;
			double ABz = vertex2.z - vertex1.z;
			double ACx = vertex3.x - vertex1.x;
			double ACy = vertex3.y - vertex1.y;
			double ACz = vertex3.z - vertex1.z;
			double APx = point.x - vertex1.x;
			double APy = point.y - vertex1.y;
			double APz = point.z - vertex1.z;
			double d1 = ABx * APx + ABy * APy + ABz * APz;
			double d2 = ACx * APx + ACy * APy + ACz * APz;
			// With the default corners A=(0,1,0), B=(-1,0,0), C=(1,0,0) and point (0,2,0), d1 = -1
			// and d2 = -1, so the point lies beyond A and result is A.
			if (d1 <= 0 && d2 <= 0) {
				result.copy(vertex1);
				return;
			}
	
			double BPx = point.x - vertex2.x;
			double BPy = point.y - vertex2.y;
			double BPz = point.z - vertex2.z;
			double d3 = ABx * BPx + ABy * BPy + ABz * BPz;
			double d4 = ACx * BPx + ACy * BPy + ACz * BPz;
			if (d3 >= 0 && d4 <= d3) {
				result.copy(vertex2);
				return;
			}
	
			// vc is the barycentric weight tied to C; when it is not positive and the point
			// projects between A and B, the result lies on edge AB at fraction d1/(d1-d3) from A.
			double vc = d1 * d4 - d3 * d2;
			double v;
			if (vc <= 0.0f && d1 >= 0.0f && d3 <= 0.0f) {
				v = d1 / (d1 - d3);
				result.x = vertex1.x + ABx * v;
				result.y = vertex1.y + ABy * v;
				result.z = vertex1.z + ABz * v;
				return;
			}
	
			double CPx = point.x - vertex3.x;
			double CPy = point.y - vertex3.y;
			double CPz = point.z - vertex3.z;
			double d5 = ABx * CPx + ABy * CPy + ABz * CPz;
			double d6 = ACx * CPx + ACy * CPy + ACz * CPz;
			if (d6 >= 0 && d5 <= d6) {
				result.copy(vertex3);
				return;
			}
	
			// In the same way, vb <= 0 with the point between A and C puts the result on edge AC
			// at fraction d2/(d2-d6) from A.
			double vb = d5 * d2 - d1 * d6;
			double w;
			if (vb <= 0 && d2 >= 0.0f && d6 <= 0) {
				w = d2 / (d2 - d6);
				result.x = vertex1.x + ACx * w;
				result.y = vertex1.y + ACy * w;
				result.z = vertex1.z + ACz * w;
				return;
			}
	
			// va <= 0 puts the result on edge BC, with the fraction measured from B toward C.
			double va = d3 * d6 - d5 * d4;
			if (va <= 0.0f && d4 - d3 >= 0.0f && d5 - d6 >= 0.0f) {
				w = (d4 - d3) / ((d4 - d3) + (d5 - d6));
				result.x = vertex2.x + (vertex3.x - vertex2.x) * w;
				result.y = vertex2.y + (vertex3.y - vertex2.y) * w;
				result.z = vertex2.z + (vertex3.z - vertex2.z) * w;
				return;
			}
	
			// Otherwise the point lies over the face and is projected with weights v and w. With
			// the default corners and point (0,0.5,5), vc = 1, vb = 1 and va = 2, so v = w = 0.25
			// and result = A + AB*0.25 + AC*0.25 = (0,0.5,0), dropping the height above the plane.
			double denom = 1d / (va + vb + vc);
			v = vb * denom;
			w = vc * denom;
			result.x = vertex1.x + ABx * v + ACx * w;
			result.y = vertex1.y + ABy * v + ACy * w;
			result.z = vertex1.z + ABz * v + ACz * w;
		}

		/// <summary>
		/// Drops the corner references; afterwards any method that reads a corner throws
		/// NullReferenceException.
		/// </summary>
		public void dispose() {
			if (loc1 != null) {
				loc1 = null;
			}
			if (loc2 != null) {
				loc2 = null;
			}
			if (loc3 != null) {
				loc3 = null;
			}
		}
	
		/// <summary>
		/// Keeps the same corner objects and calls copy on each, instead of assigning new
		/// references.
		/// </summary>
		public void set(MathVec3 loc1, MathVec3 loc2, MathVec3 loc3){
			this.loc1.copy(loc1);
			this.loc2.copy(loc2);
			this.loc3.copy(loc3);
		}
	
		public void copy(GeoTriangle target){
			loc1.copy(target.loc1);
			loc2.copy(target.loc2);
			loc3.copy(target.loc3);
		}
	
		/// <summary>
		/// Compares corners in pairs, in order, so the same three points listed in another order
		/// count as different.
		/// </summary>
		public bool isSameAs(GeoTriangle target){
			if(loc1.isSameAs(target.loc1) && loc2.isSameAs(target.loc2) && loc3.isSameAs(target.loc3))
				return true;
			return false;
		}
	
		/// <summary>
		/// Same Heron calculation as the static overload; for the default triangle the sides are
		/// √2, 2 and √2, the semiperimeter is about 2.414, and the result is 1.
		/// </summary>
		public double areaOfTriangle(){
			double lengthA = loc1.distance(loc2);
			double lengthB = loc2.distance(loc3);
			double lengthC = loc3.distance(loc1);
			double semiperimeter = (lengthA + lengthB + lengthC)/2d;
			return Math.Sqrt(semiperimeter*(semiperimeter - lengthA)*(semiperimeter - lengthB)*(semiperimeter - lengthC));
		}
	
		/// <summary>
		/// This method and the other shape-specific tests pass the triangle to that shape's own
		/// intersectsTriangle, so the logic lives in the shape class.
		/// </summary>
		public bool intersectsBox(GeoBox box){
			return box.intersectsTriangle(this);
		}
	
		public bool intersectsCapsule(GeoCapsule capsule, GeoRay workerRay, GeoRaySect workerRaySect){
			return capsule.intersectsTriangle(this, workerRay, workerRaySect);
		}
	
		public bool intersectsFrustum(GeoFrustum frustum, GeoRay workerRay, GeoRaySect workerRaySect){
			return frustum.intersectsTriangle(this, workerRay, workerRaySect);
		}
	
		public GeoPlaneSect intersectsPlane(GeoPlane plane){
			return plane.intersectsTriangle(this);
		}
	
		public bool intersectsSphere(GeoSphere sphere){
			return sphere.intersectsTriangle(this);
		}
	
		/// <summary>
		/// Same closest-point test as the static overload, run on this triangle's corners.
		/// </summary>
		public bool intersectsSphere(MathVec3 sphereCenter, double sphereRadius){
			MathVec3 point = new MathVec3();
			vectorIntersection(loc1, loc2, loc3, sphereCenter, point);
			double distSquared = point.distanceSquared(sphereCenter);
			return distSquared <= sphereRadius * sphereRadius;
		}
	
		public bool intersectsCylinder(GeoCylinder cylinder, GeoRay workerRay, GeoRaySect workerRaySect){
			return cylinder.intersectsTriangle(this, workerRay, workerRaySect);
		}
	
		public bool intersectsLine(GeoLine line, GeoRaySect lineRaySect){
			if(line.lineRay.intersectsTriangle(this, lineRaySect)){
				if(lineRaySect.distanceToEntry >= 0d && lineRaySect.distanceToEntry <= line.length)
					return true;
			}
			return false;
		}
	
		public bool intersectsLine(MathVec3 lineEnd1, MathVec3 lineEnd2, GeoRay lineRay, GeoRaySect lineRaySect){
			lineRay.set(lineEnd1, lineEnd2);
			if(lineRay.intersectsTriangle(this, lineRaySect)){
				if(lineRaySect.distanceToEntry >= 0d && lineRaySect.distanceToEntry * lineRaySect.distanceToEntry
					<= lineEnd1.distanceSquared(lineEnd2))
					return true;
			}
			return false;
		}
	
		/// <summary>
		/// Tests each of the other triangle's edges against this one, then each of this triangle's
		/// edges against the other; the first hit ends the check.
		/// </summary>
		public bool intersectsTriangle(GeoTriangle triangle, GeoRay workerRay, GeoRaySect workerRaySect){
			if(intersectsLine(triangle.loc1, triangle.loc2, workerRay, workerRaySect) ||
					intersectsLine(triangle.loc2, triangle.loc3, workerRay, workerRaySect) ||
					intersectsLine(triangle.loc3, triangle.loc1, workerRay, workerRaySect) ||
					triangle.intersectsLine(loc1, loc2, workerRay, workerRaySect) ||
					triangle.intersectsLine(loc2, loc3, workerRay, workerRaySect) ||
					triangle.intersectsLine(loc3, loc1, workerRay, workerRaySect)){
				return true;//too slow to always calc exact points, so just always return true on intersection
			}
			return false;
		}
	
		/// <summary>
		/// Same six edge tests, with the second triangle given as loose vertices.
		/// </summary>
		public bool intersectsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, GeoRay workerRay, GeoRaySect workerRaySect){
			if(intersectsLine(loc1, loc2, loc3, vertex1, vertex2, workerRay, workerRaySect) ||
					intersectsLine(loc1, loc2, loc3, vertex2, vertex3, workerRay, workerRaySect) ||
					intersectsLine(loc1, loc2, loc3, vertex3, vertex1, workerRay, workerRaySect) ||
					intersectsLine(vertex1, vertex2, vertex3, loc1, loc2, workerRay, workerRaySect) ||
					intersectsLine(vertex1, vertex2, vertex3, loc2, loc3, workerRay, workerRaySect) ||
					intersectsLine(vertex1, vertex2, vertex3, loc3, loc1, workerRay, workerRaySect)){
				return true;//too slow to always calc exact points, so just always return true on intersection
			}
			return false;
		}
	
		public bool intersectsCircle(GeoCircle circle, GeoRay planeIntersect, GeoRaySect intersect2D){
			return circle.intersectsTriangle(this, planeIntersect, intersect2D);
		}
	
		public void vectorIntersection(MathVec3 point, MathVec3 result){
			vectorIntersection(loc1, loc2, loc3, point, result);
		}
	
		public void transformViaMatrix4(MathMat4 matrix){
			matrix.multiplyVector3(loc1);
			matrix.multiplyVector3(loc2);
			matrix.multiplyVector3(loc3);
		}
	
		public void transformViaMatrix3(MathMat3 matrix){
			matrix.multiplyVector3(loc1);
			matrix.multiplyVector3(loc2);
			matrix.multiplyVector3(loc3);
		}
	
		/// <summary>
		/// Rotates each corner about the origin; the anchor overload below rotates about another
		/// point.
		/// </summary>
		public void transformViaQuat(MathQuat quat){
			quat.rotateVector(loc1);
			quat.rotateVector(loc2);
			quat.rotateVector(loc3);
		}
	
		/// <summary>
		/// Shifts each corner so the anchor becomes the origin, rotates it, and shifts it back, so
		/// the anchor itself stays fixed. With anchor (1,0,0), the default corner (1,0,0) does not
		/// move.
		/// </summary>
		public void transformViaQuat(MathQuat quat, MathVec3 anchor){
			loc1.x -= anchor.x; loc1.y -= anchor.y; loc1.z -= anchor.z;
			quat.rotateVector(loc1);
			loc1.x += anchor.x; loc1.y += anchor.y; loc1.z += anchor.z;
			
			loc2.x -= anchor.x; loc2.y -= anchor.y; loc2.z -= anchor.z;
			quat.rotateVector(loc2);
			loc2.x += anchor.x; loc2.y += anchor.y; loc2.z += anchor.z;
			
			loc3.x -= anchor.x; loc3.y -= anchor.y; loc3.z -= anchor.z;
			quat.rotateVector(loc3);
			loc3.x += anchor.x; loc3.y += anchor.y; loc3.z += anchor.z;
		}
	
		/// <summary>
		/// Scales about the origin; the anchor overload scales about another point.
		/// </summary>
		public void transformViaScale(double scale){
			loc1.x *= scale; loc1.y *= scale; loc1.z *= scale;
			loc2.x *= scale; loc2.y *= scale; loc2.z *= scale;
			loc3.x *= scale; loc3.y *= scale; loc3.z *= scale;
		}
	
		/// <summary>
		/// Each coordinate becomes (p - anchor) * scale + anchor. With anchor (1,0,0) and scale 2,
		/// corner (-1,0,0) moves to (-3,0,0) while (1,0,0) stays. Scale 0 collapses the triangle
		/// onto the anchor, and a negative scale mirrors it through the anchor.
		/// </summary>
		public void transformViaScale(double scale, MathVec3 anchor){
			loc1.x = (loc1.x - anchor.x) * scale + anchor.x;
			loc1.y = (loc1.y - anchor.y) * scale + anchor.y;
			loc1.z = (loc1.z - anchor.z) * scale + anchor.z;

			loc2.x = (loc2.x - anchor.x) * scale + anchor.x;
			loc2.y = (loc2.y - anchor.y) * scale + anchor.y;
			loc2.z = (loc2.z - anchor.z) * scale + anchor.z;

			loc3.x = (loc3.x - anchor.x) * scale + anchor.x;
			loc3.y = (loc3.y - anchor.y) * scale + anchor.y;
			loc3.z = (loc3.z - anchor.z) * scale + anchor.z;
		}
	
		/// <summary>
		/// Adds the same offset to all three corners, moving the triangle without changing its
		/// shape.
		/// </summary>
		public void transformViaOffset(MathVec3 offset){
			loc1.x += offset.x; loc1.y += offset.y; loc1.z += offset.z;
			loc2.x += offset.x; loc2.y += offset.y; loc2.z += offset.z;
			loc3.x += offset.x; loc3.y += offset.y; loc3.z += offset.z;
		}
	
		public void transformViaOffset(double offsetX, double offsetY, double offsetZ){
			loc1.x += offsetX; loc1.y += offsetY; loc1.z += offsetZ;
			loc2.x += offsetX; loc2.y += offsetY; loc2.z += offsetZ;
			loc3.x += offsetX; loc3.y += offsetY; loc3.z += offsetZ;
		}
	}
}
