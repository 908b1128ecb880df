/*
 * Models a flat disc in 3D as a sphere (center and radius) paired with a plane through that
 * center, and answers rendering and intersection queries against it. Static sine, cosine and
 * slot-order tables are built once, on the first construction, and drive createPoints.
 * createPoints caches 16 rim points until a set, copy or transform clears pointsAreUpToDate. Most
 * intersection tests share a pattern: reject on the sphere or plane first, accept when the other
 * shape holds the disc center, then cut with the disc's plane and test the resulting chord or rim
 * segment. Many tests take GeoRay and GeoRaySect objects from the caller as scratch and output,
 * and overwrite them.
 */
using System;
using Rendering.Mathe;

namespace Rendering.Geometry {
	public class GeoCircle {
		/// <summary>
		/// Size of the rim point array and of every static table. kHalfPoints must stay half of it,
		/// because createPoints computes one half of the rim and mirrors it to get the other.
		/// </summary>
		public const int kNumPoints = 16;
		private const int kHalfPoints = 8;
		/// <summary>
		/// Filled by classInit with sin(PI * i / kNumPoints). createPoints uses these values as
		/// quaternion half-angles, so each entry stands for twice its angle around the rim.
		/// </summary>
		public static double[] pointsSinAngle = null;
		public static double[] pointsCosAngle = null;
		/// <summary>
		/// Only the first kNumPoints entries are read. Each is scaled by kNumPoints / 32 with
		/// integer division, so with 16 points an entry e becomes e / 2, rounded down.
		/// </summary>
		private static int[] kPointsOrder32 = {
			0, 16, 8, 24, 4, 20, 12, 28, 2, 18, 10, 26, 6, 22, 14, 30,
			1, 17, 9, 25, 7, 23, 15, 31, 3, 19, 11, 27, 5, 21, 13, 29 };
		/// <summary>
		/// Maps a points slot to the rotation step stored there. pointsOrderBack is its inverse,
		/// mapping a rotation step to its slot.
		/// </summary>
		private static int[] pointsOrder = null;
		private static int[] pointsOrderBack = null;
		/// <summary>
		/// Holds the disc center and radius. It doubles as the bounding sphere for the early
		/// rejects in the intersection tests.
		/// </summary>
		public GeoSphere sphere;
		/// <summary>
		/// Passes through sphere.center. Projections such as point - normal * distance only land on
		/// the plane when the normal has unit length.
		/// </summary>
		public GeoPlane plane;
		/// <summary>
		/// Stays null until the first createPoints call. After that it is allocated once and
		/// rewritten in place.
		/// </summary>
		public MathVec3[] points;
		/// <summary>
		/// Every mutator in this class clears this flag. Code that writes to sphere or plane
		/// directly must clear it too, or createPoints keeps returning the old points.
		/// </summary>
		public bool pointsAreUpToDate;

//=================== constructors and initializers ===================


		public GeoCircle() {
			// Every constructor calls this, so the static tables exist before any createPoints
			// call reads them.
			classInit();
			this.sphere = new GeoSphere( 0.0, 0.0, 0.0, 1.0 );
			this.plane = new GeoPlane( 0.0, 1.0, 0.0, 0.0 );
			this.points = null;
			this.pointsAreUpToDate = false;
			}


		public GeoCircle( GeoCircle target ) {
			classInit();
			// Builds new GeoSphere and GeoPlane objects instead of reusing target's. Cached points
			// are not carried over and are regenerated on demand.
			this.sphere = new GeoSphere( target.sphere.center, target.sphere.radius );
			this.plane = new GeoPlane( target.plane );
			this.points = null;
			this.pointsAreUpToDate = false;
			}


		public GeoCircle( MathVec3 center, MathVec3 normal, double radius ) {
			classInit();
			this.sphere = new GeoSphere( center, radius );
			// The plane is built from the normal and the center, so the center lies on the plane.
			this.plane = new GeoPlane( normal, center );
			this.points = null;
			this.pointsAreUpToDate = false;
			}


		public GeoCircle( MathVec3 center, MathVec3 normal, double radius, bool invertNormal ) {
			classInit();
			this.sphere = new GeoSphere( center, radius );
			this.plane = new GeoPlane( normal, center, invertNormal );
			this.points = null;
			this.pointsAreUpToDate = false;
			}


		/// <summary>
		/// The body runs only once per process, because a non-null pointsSinAngle marks the tables
		/// as built. For example, i = 4 gives an angle of PI/4.
		/// </summary>
		private static void classInit() {
			if ( pointsSinAngle != null )
				return;
			pointsSinAngle = new double[kNumPoints];
			pointsCosAngle = new double[kNumPoints];
			pointsOrder = new int[kNumPoints];
			pointsOrderBack = new int[kNumPoints];
			for ( int i = 0; i < kNumPoints; ++i ) {
				// Angles run from 0 to 15*PI/16 in steps of PI/16. createPoints reads only the
				// first kHalfPoints of them.
				double angle = Math.PI * i / (double)kNumPoints;
				pointsSinAngle[i] = Math.Sin( angle );
				pointsCosAngle[i] = Math.Cos( angle );
				pointsOrder[i] = kPointsOrder32[i] * kNumPoints / 32;
				}
			// Inverts pointsOrder by linear search: pointsOrderBack[i] = j where pointsOrder[j] ==
			// i, and the first match wins. A step that never occurs in pointsOrder leaves its
			// entry at 0.
			for ( int i = 0; i < kNumPoints; ++i ) {
				for ( int j = 0; j < kNumPoints; ++j ) {
					if ( pointsOrder[j] == i ) {
						pointsOrderBack[i] = j;
						break;
						}
					}
				}
			}


		/// <summary>
		/// Releases and nulls sphere and plane. After this, any method that reads them throws
		/// NullReferenceException. The points array is kept.
		/// </summary>
		public void dispose() {
			if ( this.sphere != null ) {
				this.sphere.dispose();
				this.sphere = null;
				}
			if ( this.plane != null ) {
				this.plane.dispose();
				this.plane = null;
				}
			this.pointsAreUpToDate = false;
			}


		/// <summary>
		/// Updates the existing sphere and plane objects in place rather than replacing them.
		/// </summary>
		public void set( MathVec3 center, MathVec3 normal, double radius ) {
			this.sphere.set( center, radius );
			this.plane.set( normal, center );
			this.pointsAreUpToDate = false;
			}


		public void set( MathVec3 center, MathVec3 normal, double radius, bool invertNormal ) {
			this.sphere.set( center, radius );
			this.plane.set( normal, center, invertNormal );
			this.pointsAreUpToDate = false;
			}


		/// <summary>
		/// Copies from target into this circle's own sphere and plane, so no objects are shared
		/// between the two circles.
		/// </summary>
		public void copy( GeoCircle target ) {
			this.sphere.copy( target.sphere );
			this.plane.copy( target.plane );
			this.pointsAreUpToDate = false;
			}


		/// <summary>
		/// Compares only sphere and plane. The cached points and the flag are ignored.
		/// </summary>
		public bool isSameAs( GeoCircle target ) {
			return ( this.sphere.isSameAs( target.sphere ) && this.plane.isSameAs( target.plane ) );
			}


		/// <summary>
		/// Evaluates the plane equation on a homogeneous vector: w = 1 gives a point's signed
		/// distance and w = 0 tests a direction. Example: normal (0,1,0), distance -2 and value
		/// (5,3,0,1) give 3 - 2 = 1.
		/// </summary>
		public double dot( MathVec4 value ) {
			return ( this.plane.normal.x * value.x + this.plane.normal.y * value.y + 
				this.plane.normal.z * value.z + this.plane.distance * value.w );
			}


		/// <summary>
		/// Same as dot with w fixed at 1, so the result is the point's signed plane value.
		/// </summary>
		public double dotCoordinate( MathVec3 value ) {
			return ( this.plane.normal.x * value.x + this.plane.normal.y * value.y + 
				this.plane.normal.z * value.z + this.plane.distance );
			}


		/// <summary>
		/// Same as dot with w = 0. Only the normal takes part, so the result measures how a
		/// direction lines up with the plane.
		/// </summary>
		public double dotNormal( MathVec3 normal ) {
			return ( this.plane.normal.x * normal.x + this.plane.normal.y * normal.y + 
				this.plane.normal.z * normal.z );
			}




//=================== render ===================


		public void createPoints() {
			// Cached points are reused until a mutator clears the flag.
			if ( this.pointsAreUpToDate )
				return;
			this.pointsAreUpToDate = true;

			double radialX, radialY, radialZ;
			double length;
			int index;

			// The array and its vectors are created once and overwritten on later rebuilds.
			if ( this.points == null ) {
				this.points = new MathVec3[kNumPoints];
				for ( int i = 0; i < kNumPoints; ++i )
					this.points[i] = new MathVec3();
				}

			// tangent to normal
			if ( Math.Abs( this.plane.normal.x ) < Math.Abs( this.plane.normal.y ) ) {
				// Both choices are perpendicular to the normal, because their dot product with it
				// cancels. Each branch keeps the larger of |nx| and |ny| in the vector, so a unit
				// normal never yields zero length. Example: normal (0,1,0) gives radial (0,0,-1).
				radialX = 0.0;
				radialY = this.plane.normal.z;
				radialZ = - this.plane.normal.y;
				}
			else {
				radialX = - this.plane.normal.z;
				radialY = 0.0;
				radialZ = this.plane.normal.x;
				}

			// Scales radial to the disc radius; a zero-length radial would make this a division by zero.
			length = this.sphere.radius / Math.Sqrt( radialX * radialX + radialY * radialY + radialZ * radialZ );
			radialX *= length;
			radialY *= length;
			radialZ *= length;
			// index walks steps kHalfPoints..kNumPoints-1 alongside i, holding the mirrored half
			// of the rim.
			index = kHalfPoints;
			// Each pass rotates radial about the normal by 2 * (PI*i/16) = PI*i/8 and also writes
			// the opposite point at PI + PI*i/8. So 8 passes fill 16 points spaced 22.5 degrees
			// apart.
			for ( int i = 0; i < kHalfPoints; ++i ) {
				double axisSinX, axisSinY, axisSinZ;
				double crossX, crossY, crossZ;
				double qx, qy, qz;
				int j;
				// The vector part of the rotation quaternion, normal * sin(a). pointsCosAngle[i]
				// is its scalar part.
				axisSinX = this.plane.normal.x * pointsSinAngle[i];
				axisSinY = this.plane.normal.y * pointsSinAngle[i];
				axisSinZ = this.plane.normal.z * pointsSinAngle[i];

				// cross product between normal and radial (rotated 90 degrees)
				crossX = ( axisSinY * radialZ - radialY * axisSinZ ) * 2.0;
				crossY = ( axisSinZ * radialX - radialZ * axisSinX ) * 2.0;
				crossZ = ( axisSinX * radialY - radialX * axisSinY ) * 2.0;

				// Second part of the rotation: cos(a) times the doubled cross product plus a
				// second cross product with the axis. With a unit normal and radial perpendicular to
				// it, radial + q has length radius.
				qx = pointsCosAngle[i] * crossX + axisSinY * crossZ;
				qy = pointsCosAngle[i] * crossY + axisSinZ * crossX;
				qz = pointsCosAngle[i] * crossZ + axisSinX * crossY;
				qx -= axisSinZ * crossY;
				qy -= axisSinX * crossZ;
				qz -= axisSinY * crossX;

				// Slot j holds rotation step pointsOrder[j], so step i is written through
				// pointsOrderBack. Step 0 has sin 0 = 0, which makes q zero and leaves radial
				// unrotated.
				j = pointsOrderBack[i];
				this.points[j].x = this.sphere.center.x + radialX + qx;
				this.points[j].y = this.sphere.center.y + radialY + qy;
				this.points[j].z = this.sphere.center.z + radialZ + qz;
				// The negated offset is radial turned by a further PI about the normal, which is
				// the point diametrically opposite.
				j = pointsOrderBack[index];
				this.points[j].x = this.sphere.center.x - radialX - qx;
				this.points[j].y = this.sphere.center.y - radialY - qy;
				this.points[j].z = this.sphere.center.z - radialZ - qz;
				++index;
				}
			}




//=================== intersects ===================


		public bool intersectsBox( GeoBox box, GeoRay workerRay, GeoRaySect workerRaySect ) {
			// Fresh objects on every call: plane receives each box face, and intersect2D receives
			// the disc's chord on that face.
			GeoPlane plane = new GeoPlane();
			GeoRaySect intersect2D = new GeoRaySect( true, true, true, false );

			// do intersects tests
			if ( ( box.intersectsPlane( this.plane ) != GeoPlaneSect.intersecting ) || !box.intersectsSphere( this.sphere ) )
				return false;
			// A center inside or on the box settles the test without checking the faces.
			if ( box.containsVector( this.sphere.center ) != GeoContain.disjoint )
				return true;

			// check intersect with box planes
			for ( int i = 0; i < 6; ++i ) {
				// Each face plane cuts the disc in a chord, from pointOfEntry to pointOfExit. The
				// chord is tested against the box, with the face index passed along.
				box.getPlane( i, plane );
				if ( ( this.intersectsPlane( plane, workerRay, intersect2D ) == GeoPlaneSect.intersecting ) && 
						( box.containsLine( intersect2D.pointOfEntry, intersect2D.pointOfExit, 
						workerRay, workerRaySect, i ) != GeoContain.disjoint ) )
					return true;
				}
			return false;
			}


		public bool intersectsCapsule( GeoCapsule capsule, GeoRay workerRay, GeoRaySect workerRaySect ) {
			// handle intersections with capsule end-spheres
			if ( capsule.intersectsPlane( this.plane ) != GeoPlaneSect.intersecting || 
					!capsule.intersectsSphere( this.sphere ) )
				return false;
			// A disc center inside the capsule means they intersect.
			if ( capsule.intersectsVector( this.sphere.center ) ) {
				return true;
				}

			// handle intersections along capsule body
			double tempDistance = this.plane.normal.x * capsule.loc1.x + this.plane.normal.y * capsule.loc1.y + 
				this.plane.normal.z * capsule.loc1.z + this.plane.distance;
			// temp1 ends up as -normal * tempDistance, the offset that moves loc1 straight onto
			// the disc's plane. intersectsCylinder and the ray-based intersectsCylinder repeat
			// this construction line for line, so all three must change together.
			double temp1x = capsule.loc1.x - this.plane.normal.x * tempDistance;
			double temp1y = capsule.loc1.y - this.plane.normal.y * tempDistance;
			double temp1z = capsule.loc1.z - this.plane.normal.z * tempDistance;
			temp1x -= capsule.loc1.x;
			temp1y -= capsule.loc1.y;
			temp1z -= capsule.loc1.z;
			// temp3 = axis x (axis x temp1) is the part of temp1 perpendicular to the axis,
			// negated for a unit axis. It points across the capsule, in the plane that holds the
			// axis and the normal.
			double temp2x = capsule.axisRay.direction.y * temp1z - temp1y * capsule.axisRay.direction.z;
			double temp2y = capsule.axisRay.direction.z * temp1x - temp1z * capsule.axisRay.direction.x;
			double temp2z = capsule.axisRay.direction.x * temp1y - temp1x * capsule.axisRay.direction.y;
			double temp3x = capsule.axisRay.direction.y * temp2z - temp2y * capsule.axisRay.direction.z;
			double temp3y = capsule.axisRay.direction.z * temp2x - temp2z * capsule.axisRay.direction.x;
			double temp3z = capsule.axisRay.direction.x * temp2y - temp2x * capsule.axisRay.direction.y;
			double temp4 = Math.Sqrt( temp3x * temp3x + temp3y * temp3y + temp3z * temp3z );
			// Rescales temp3 to the capsule radius, so body1 and body2 lie on the surface on
			// opposite sides of the axis at loc1.
			double bodyOffset = capsule.radius / temp4;
			temp3x *= bodyOffset;
			temp3y *= bodyOffset;
			temp3z *= bodyOffset;
			double body1x1 = capsule.loc1.x + temp3x;
			double body1y1 = capsule.loc1.y + temp3y;
			double body1z1 = capsule.loc1.z + temp3z;
			double body2x1 = capsule.loc1.x - temp3x;
			double body2y1 = capsule.loc1.y - temp3y;
			double body2z1 = capsule.loc1.z - temp3z;
			// Slides each body point along the axis onto the disc's plane using t = (-distance -
			// n.p) / (axis.n).
			temp4 = capsule.axisRay.direction.dot( this.plane.normal );
			temp1x = this.plane.normal.x * body1x1 + this.plane.normal.y * body1y1 + 
				this.plane.normal.z * body1z1;
			temp1y = ( - this.plane.distance - temp1x ) / temp4;
			body1x1 += capsule.axisRay.direction.x * temp1y;
			body1y1 += capsule.axisRay.direction.y * temp1y;
			body1z1 += capsule.axisRay.direction.z * temp1y;
			temp4 = capsule.axisRay.direction.dot( this.plane.normal );
			temp1x = this.plane.normal.x * body2x1 + this.plane.normal.y * body2y1 + 
				this.plane.normal.z * body2z1;
			temp1y = ( - this.plane.distance - temp1x ) / temp4;
			body2x1 += capsule.axisRay.direction.x * temp1y;
			body2y1 += capsule.axisRay.direction.y * temp1y;
			body2z1 += capsule.axisRay.direction.z * temp1y;
			MathVec3 tempPoint1 = new MathVec3();
			// Takes the point GeoLine.vectorIntersection yields for the segment body1-body2 and
			// the disc center, then pushes it out onto the rim.
			GeoLine.vectorIntersection( body1x1, body1y1, body1z1, body2x1, body2y1, body2z1, 
				this.sphere.center, tempPoint1 );
			tempPoint1.subtract( this.sphere.center );
			// Rim projection: subtract the center, scale to radius over length, add the center
			// back. With the center at the origin and radius 2, the point (1,0,0) becomes (2,0,0).
			tempPoint1.multiply( this.sphere.radius / tempPoint1.length() );
			tempPoint1.add( this.sphere.center );
			MathVec3 tempPoint2 = new MathVec3();
			// body1 and body2 sit symmetrically about the axis and both lie on the plane, so their
			// midpoint is where the axis crosses the plane. That point is also pushed onto the
			// rim.
			tempPoint2.x = ( body1x1 + body2x1 ) * 0.5;
			tempPoint2.y = ( body1y1 + body2y1 ) * 0.5;
			tempPoint2.z = ( body1z1 + body2z1 ) * 0.5;
			tempPoint2.subtract( this.sphere.center );
			tempPoint2.multiply( this.sphere.radius / tempPoint2.length() );
			tempPoint2.add( this.sphere.center );
			// Averages the two rim points and projects the result back onto the rim, giving one
			// rim point between the two directions.
			tempPoint1.x = ( tempPoint1.x + tempPoint2.x ) * 0.5;
			tempPoint1.y = ( tempPoint1.y + tempPoint2.y ) * 0.5;
			tempPoint1.z = ( tempPoint1.z + tempPoint2.z ) * 0.5;
			tempPoint1.subtract( this.sphere.center );
			tempPoint1.multiply( this.sphere.radius / tempPoint1.length() );
			tempPoint1.add( this.sphere.center );
			// The segment from the disc center to that rim point is tested against the capsule.
			if ( capsule.containsLine( this.sphere.center, tempPoint1, workerRay, 
					workerRaySect ) != GeoContain.disjoint )
				return true;

			// handle intersections with capsule end-spheres
			if ( this.intersectsSphere( capsule.endSphere1 ) || this.intersectsSphere( capsule.endSphere2 ) ) {
				return true;
				}

			return false;
			}


		public bool intersectsCylinder( GeoCylinder cylinder, GeoRay workerRay, GeoRaySect workerRaySect ) {
			// handle intersections with cylinder end-circles
			if ( ( cylinder.intersectsPlane( this.plane, workerRay, workerRaySect ) != 
					GeoPlaneSect.intersecting ) || !cylinder.intersectsSphere( this.sphere ) )
				return false;
			// A disc center inside the cylinder means they intersect.
			if ( cylinder.intersectsVector( this.sphere.center ) ) {
				return true;
				}

			// handle intersections along cylinder body
			double tempDistance = this.plane.normal.x * cylinder.loc1.x + this.plane.normal.y * cylinder.loc1.y + 
				this.plane.normal.z * cylinder.loc1.z + this.plane.distance;
			// This is the same body construction as intersectsCapsule, using cylinder.loc1 and
			// cylinder.axisRay.
			double temp1x = cylinder.loc1.x - this.plane.normal.x * tempDistance;
			double temp1y = cylinder.loc1.y - this.plane.normal.y * tempDistance;
			double temp1z = cylinder.loc1.z - this.plane.normal.z * tempDistance;
			temp1x -= cylinder.loc1.x;
			temp1y -= cylinder.loc1.y;
			temp1z -= cylinder.loc1.z;
			double temp2x = cylinder.axisRay.direction.y * temp1z - temp1y * cylinder.axisRay.direction.z;
			double temp2y = cylinder.axisRay.direction.z * temp1x - temp1z * cylinder.axisRay.direction.x;
			double temp2z = cylinder.axisRay.direction.x * temp1y - temp1x * cylinder.axisRay.direction.y;
			double temp3x = cylinder.axisRay.direction.y * temp2z - temp2y * cylinder.axisRay.direction.z;
			double temp3y = cylinder.axisRay.direction.z * temp2x - temp2z * cylinder.axisRay.direction.x;
			double temp3z = cylinder.axisRay.direction.x * temp2y - temp2x * cylinder.axisRay.direction.y;
			double temp4 = Math.Sqrt( temp3x * temp3x + temp3y * temp3y + temp3z * temp3z );
			double bodyOffset = cylinder.radius / temp4;
			temp3x *= bodyOffset;
			temp3y *= bodyOffset;
			temp3z *= bodyOffset;
			double body1x1 = cylinder.loc1.x + temp3x;
			double body1y1 = cylinder.loc1.y + temp3y;
			double body1z1 = cylinder.loc1.z + temp3z;
			double body2x1 = cylinder.loc1.x - temp3x;
			double body2y1 = cylinder.loc1.y - temp3y;
			double body2z1 = cylinder.loc1.z - temp3z;
			temp4 = cylinder.axisRay.direction.dot( this.plane.normal );
			temp1x = this.plane.normal.x * body1x1 + this.plane.normal.y * body1y1 + 
				this.plane.normal.z * body1z1;
			temp1y = ( - this.plane.distance - temp1x ) / temp4;
			body1x1 += cylinder.axisRay.direction.x * temp1y;
			body1y1 += cylinder.axisRay.direction.y * temp1y;
			body1z1 += cylinder.axisRay.direction.z * temp1y;
			temp4 = cylinder.axisRay.direction.dot( this.plane.normal );
			temp1x = this.plane.normal.x * body2x1 + this.plane.normal.y * body2y1 + 
				this.plane.normal.z * body2z1;
			temp1y = ( - this.plane.distance - temp1x ) / temp4;
			body2x1 += cylinder.axisRay.direction.x * temp1y;
			body2y1 += cylinder.axisRay.direction.y * temp1y;
			body2z1 += cylinder.axisRay.direction.z * temp1y;
			MathVec3 tempPoint1 = new MathVec3();
			GeoLine.vectorIntersection( body1x1, body1y1, body1z1, body2x1, body2y1, body2z1, 
				this.sphere.center, tempPoint1 );
			tempPoint1.subtract( this.sphere.center );
			tempPoint1.multiply( this.sphere.radius / tempPoint1.length() );
			tempPoint1.add( this.sphere.center );
			MathVec3 tempPoint2 = new MathVec3();
			tempPoint2.x = ( body1x1 + body2x1 ) * 0.5;
			tempPoint2.y = ( body1y1 + body2y1 ) * 0.5;
			tempPoint2.z = ( body1z1 + body2z1 ) * 0.5;
			tempPoint2.subtract( this.sphere.center );
			tempPoint2.multiply( this.sphere.radius / tempPoint2.length() );
			tempPoint2.add( this.sphere.center );
			tempPoint1.x = ( tempPoint1.x + tempPoint2.x ) * 0.5;
			tempPoint1.y = ( tempPoint1.y + tempPoint2.y ) * 0.5;
			tempPoint1.z = ( tempPoint1.z + tempPoint2.z ) * 0.5;
			tempPoint1.subtract( this.sphere.center );
			tempPoint1.multiply( this.sphere.radius / tempPoint1.length() );
			tempPoint1.add( this.sphere.center );
			if ( cylinder.containsLine( this.sphere.center, tempPoint1, workerRay, 
					workerRaySect ) != GeoContain.disjoint )
				return true;

			// handle intersections with cylinder end-circles
			if ( this.intersectsCircle( cylinder.endCircle1, workerRay, workerRaySect ) || 
					this.intersectsCircle( cylinder.endCircle2, workerRay, workerRaySect ) ) {
				return true;
				}

			return false;
			}


		/*
		 * circle-cylinder
		 */
		public bool intersectsCylinder( GeoRay cylAxis, double cylRadius, MathVec3 cylIntersection ) {
			// Kept as the squared radius for the final distance test.
			double radius1Squared = cylRadius * cylRadius;
			// Example with cylRadius 1 and disc radius 2: a center 2.5 away gives 6.25, which is
			// above 1 and at most 9, so the body test runs. A center 3.5 away gives 12.25 > 9 and
			// returns false.
			double distance2Squared = cylAxis.vectorDistanceSquared( this.sphere.center );
			if ( distance2Squared <= radius1Squared )
				return true;
			double radiusSum = cylRadius + this.sphere.radius;
			if ( distance2Squared > radiusSum * radiusSum )
				return false;

			// handle intersections along cylinder body
			double tempDistance = this.plane.normal.x * cylAxis.location.x + this.plane.normal.y * cylAxis.location.y + 
				this.plane.normal.z * cylAxis.location.z + this.plane.distance;
			// This is the same body construction as intersectsCapsule, using cylAxis.location in
			// place of loc1.
			double temp1x = cylAxis.location.x - this.plane.normal.x * tempDistance;
			double temp1y = cylAxis.location.y - this.plane.normal.y * tempDistance;
			double temp1z = cylAxis.location.z - this.plane.normal.z * tempDistance;
			temp1x -= cylAxis.location.x;
			temp1y -= cylAxis.location.y;
			temp1z -= cylAxis.location.z;
			double temp2x = cylAxis.direction.y * temp1z - temp1y * cylAxis.direction.z;
			double temp2y = cylAxis.direction.z * temp1x - temp1z * cylAxis.direction.x;
			double temp2z = cylAxis.direction.x * temp1y - temp1x * cylAxis.direction.y;
			double temp3x = cylAxis.direction.y * temp2z - temp2y * cylAxis.direction.z;
			double temp3y = cylAxis.direction.z * temp2x - temp2z * cylAxis.direction.x;
			double temp3z = cylAxis.direction.x * temp2y - temp2x * cylAxis.direction.y;
			double temp4 = Math.Sqrt( temp3x * temp3x + temp3y * temp3y + temp3z * temp3z );
			double bodyOffset = cylRadius / temp4;
			temp3x *= bodyOffset;
			temp3y *= bodyOffset;
			temp3z *= bodyOffset;
			double body1x1 = cylAxis.location.x + temp3x;
			double body1y1 = cylAxis.location.y + temp3y;
			double body1z1 = cylAxis.location.z + temp3z;
			double body2x1 = cylAxis.location.x - temp3x;
			double body2y1 = cylAxis.location.y - temp3y;
			double body2z1 = cylAxis.location.z - temp3z;
			temp4 = cylAxis.direction.dot( this.plane.normal );
			temp1x = this.plane.normal.x * body1x1 + this.plane.normal.y * body1y1 + 
				this.plane.normal.z * body1z1;
			temp1y = ( - this.plane.distance - temp1x ) / temp4;
			body1x1 += cylAxis.direction.x * temp1y;
			body1y1 += cylAxis.direction.y * temp1y;
			body1z1 += cylAxis.direction.z * temp1y;
			temp4 = cylAxis.direction.dot( this.plane.normal );
			temp1x = this.plane.normal.x * body2x1 + this.plane.normal.y * body2y1 + 
				this.plane.normal.z * body2z1;
			temp1y = ( - this.plane.distance - temp1x ) / temp4;
			body2x1 += cylAxis.direction.x * temp1y;
			body2y1 += cylAxis.direction.y * temp1y;
			body2z1 += cylAxis.direction.z * temp1y;
			MathVec3 tempPoint1 = new MathVec3();
			GeoLine.vectorIntersection( body1x1, body1y1, body1z1, body2x1, body2y1, body2z1, 
				this.sphere.center, tempPoint1 );
			tempPoint1.subtract( this.sphere.center );
			tempPoint1.multiply( this.sphere.radius / tempPoint1.length() );
			tempPoint1.add( this.sphere.center );
			MathVec3 tempPoint2 = new MathVec3();
			tempPoint2.x = ( body1x1 + body2x1 ) * 0.5;
			tempPoint2.y = ( body1y1 + body2y1 ) * 0.5;
			tempPoint2.z = ( body1z1 + body2z1 ) * 0.5;
			tempPoint2.subtract( this.sphere.center );
			tempPoint2.multiply( this.sphere.radius / tempPoint2.length() );
			tempPoint2.add( this.sphere.center );
			tempPoint1.x = ( tempPoint1.x + tempPoint2.x ) * 0.5;
			tempPoint1.y = ( tempPoint1.y + tempPoint2.y ) * 0.5;
			tempPoint1.z = ( tempPoint1.z + tempPoint2.z ) * 0.5;
			tempPoint1.subtract( this.sphere.center );
			tempPoint1.multiply( this.sphere.radius / tempPoint1.length() );
			tempPoint1.add( this.sphere.center );
			MathVec3 tempPoint3 = new MathVec3();
			// cylIntersection and tempPoint3 are written by cylAxis.intersectsLine, and the result
			// is whether they lie within cylRadius of each other. The early returns leave
			// cylIntersection unwritten.
			cylAxis.intersectsLine( this.sphere.center, tempPoint1, cylIntersection, tempPoint3 );
			return ( cylIntersection.distanceSquared( tempPoint3 ) <= radius1Squared );
			}


		/*
		 * for infinite view frustums
		 */
		public bool intersectsFrustum( GeoFrustum frustum, GeoRay workerRay, GeoRaySect workerRaySect ) {
			// A fresh record receives the disc's chord on each frustum plane.
			GeoRaySect intersect2D = new GeoRaySect( true, true, true, false );

			// do intersects tests
			if ( ( frustum.intersectsPlane( this.plane ) != GeoPlaneSect.intersecting ) || 
					!frustum.intersectsSphere( this.sphere ) )
				return false;
			if ( frustum.containsVector( this.sphere.center ) != GeoContain.disjoint )
				return true;

			// check if close to any planes
			for ( int i = 0; i < 6; ++i ) {
				// frustum.planes is read directly, and the index i is passed to containsLine.
				if ( this.intersectsPlane( frustum.planes[i], workerRay, intersect2D ) == 
						GeoPlaneSect.intersecting ) {
					if ( frustum.containsLine( intersect2D.pointOfEntry, intersect2D.pointOfExit, 
							workerRay, workerRaySect, i ) != GeoContain.disjoint )
						return true;
					}
				}
			return false;
			}


		public GeoPlaneSect intersectsPlane( GeoPlane plane, GeoRay planeIntersect, GeoRaySect intersect2D ) {
			// When the disc's sphere lies wholly on one side, that side result is returned as is.
			GeoPlaneSect planeRes = this.sphere.intersectsPlane( plane );
			if ( planeRes != GeoPlaneSect.intersecting )
				return planeRes;
			// No intersection line means the planes are parallel. Distances differing by at most
			// 1e-06 count as coplanar; for example, 2.0 and 2.0000005 differ by 5e-07.
			if ( !this.plane.intersectsPlane( plane, planeIntersect ) ) {
				double temp = plane.distance - this.plane.distance;
				if ( temp > 1e-06 || temp < -1e-06 ) {
					// For separate parallel planes, the result is the side on which the disc
					// center lies.
					return plane.intersectsVector( this.sphere.center );
					}
				else {
					// For coplanar planes the chord collapses to the center, with entry and exit
					// both set to it.
					if ( intersect2D.hasLocation ) {
						intersect2D.pointOfEntry.copy( this.sphere.center );
						intersect2D.pointOfExit.copy( this.sphere.center );
						}
					return GeoPlaneSect.intersecting;
					}
				}
			// The intersection line lies in the disc's plane, so its chord through the sphere is
			// exactly its chord through the disc. A miss reports the center's side.
			if ( !planeIntersect.intersectsSphere( this.sphere, intersect2D ) )
				return plane.intersectsVector( this.sphere.center );
			return GeoPlaneSect.intersecting;
			}


		public bool intersectsSphere( GeoSphere sphere ) {
			return this.intersectsSphere( sphere.center, sphere.radius );
			}


		public bool intersectsSphere( MathVec3 sphereCenter, double sphereRadius ) {
			// sphere
			double distance1 = this.sphere.center.distanceSquared( sphereCenter );
			// Rejects when the center distance exceeds the sum of the radii.
			double totalRadius = sphereRadius + this.sphere.radius;
			if ( distance1 > totalRadius * totalRadius )
				return false;
			// A larger sphere whose center is within sphereRadius - radius of the disc center
			// contains the whole disc. Example: sphere 5, disc 1, distance 3 gives 9 < 16, so the
			// result is true.
			double sphereRadius2 = sphereRadius - this.sphere.radius;
			if ( sphereRadius2 > 0.0 && distance1 < sphereRadius2 * sphereRadius2 )
				return true;

			// plane
			double distance2 = this.plane.vectorDistance( sphereCenter );
			// A sphere farther from the plane than its radius cannot touch the disc. The sign of
			// distance2 does not matter here or in the asin/cos below.
			if ( Math.Abs( distance2 ) > sphereRadius )
				return false;
			// Projects the sphere center onto the disc's plane, taking distance2 as the signed
			// distance along the normal.
			double distance2x = sphereCenter.x - this.plane.normal.x * distance2;
			double distance2y = sphereCenter.y - this.plane.normal.y * distance2;
			double distance2z = sphereCenter.z - this.plane.normal.z * distance2;
			// The radius of the sphere's slice in the plane, sqrt(r^2 - d^2). Example: r = 5 and d
			// = 3 give cos(asin(0.6)) * 5 = 4.
			double distance2Half = Math.Cos( Math.Asin( distance2 / sphereRadius ) ) * sphereRadius;

			// combination
			double distance3x = distance2x - this.sphere.center.x;
			double distance3y = distance2y - this.sphere.center.y;
			double distance3z = distance2z - this.sphere.center.z;
			// Two coplanar discs overlap when their centers are no farther apart than the sum of
			// their radii, so 4 + 1 = 5 in the example.
			distance2Half += this.sphere.radius;
			if ( distance3x * distance3x + distance3y * distance3y + 
					distance3z * distance3z <= distance2Half * distance2Half )
				return true;
			return false;
			}


		public bool intersectsCircle( GeoCircle circle, GeoRay planeIntersect, GeoRaySect intersect2D ) {
			// Bounding-sphere reject on the two centers.
			double radiusSum = this.sphere.radius + circle.sphere.radius;
			if ( this.sphere.center.distanceSquared( circle.sphere.center ) > radiusSum * radiusSum )
				return false;
			// Parallel planes: separate ones never meet, while coplanar discs already passed the
			// radius-sum test and so overlap.
			if ( !this.plane.intersectsPlane( circle.plane, planeIntersect ) ) {
				double temp = this.plane.distance - circle.plane.distance;
				if ( temp > 1e-06 || temp < -1e-06 )
					return false;
				if ( intersect2D.hasLocation ) {
					// Builds a ray through the midpoint of the centers, with direction (other
					// center - this center) x normal, perpendicular to the center line within the
					// plane. It is used only to fill intersect2D.
					planeIntersect.location.add( this.sphere.center, circle.sphere.center );
					planeIntersect.location.multiply( 0.5 );
					planeIntersect.direction.subtract( circle.sphere.center, this.sphere.center );
					planeIntersect.direction.cross( this.plane.normal );
					planeIntersect.intersectsSphere( this.sphere, intersect2D );
					}
				return true;
				}

			double tempEntry;
			double tempExit;
			if ( !planeIntersect.intersectsSphere( this.sphere, intersect2D ) )
				return false;
			// Saved before the second intersectsSphere call overwrites intersect2D.
			tempEntry = intersect2D.distanceToEntry;
			tempExit = intersect2D.distanceToExit;
			if ( !planeIntersect.intersectsSphere( circle.sphere, intersect2D ) )
				return false;
			// The discs meet where their chords on the shared line overlap. Chords 1..4 and 3..6
			// overlap on 3..4, while 1..4 and 5..6 give a minimum of 5 above a maximum of 4 and
			// return false.
			double minimumDistance = Math.Max( tempEntry, intersect2D.distanceToEntry );
			double maximumDistance = Math.Min( tempExit, intersect2D.distanceToExit );
			if ( maximumDistance < minimumDistance )
				return false;
			if ( intersect2D.hasLocation ) {
				// Turns the overlap distances into points along planeIntersect.
				intersect2D.pointOfEntry.multiply( planeIntersect.direction, minimumDistance );
				intersect2D.pointOfEntry.add( planeIntersect.location );
				intersect2D.pointOfExit.multiply( planeIntersect.direction, maximumDistance );
				intersect2D.pointOfExit.add( planeIntersect.location );
				}
			return true;
			}


		public bool intersectsLine( GeoLine line, GeoRaySect lineRaySect ) {
			// Location is forced on so pointOfEntry is filled for the radius check. The caller's
			// flag is restored afterwards.
			bool hadLocation = lineRaySect.hasLocation;
			lineRaySect.enableLocation();
			bool result = line.lineRay.intersectsPlane( this.plane, lineRaySect );
			// A plane hit farther than the radius from the center falls outside the disc.
			if ( result && this.sphere.center.distanceSquared( lineRaySect.pointOfEntry ) > 
					this.sphere.radius * this.sphere.radius )
				result = false;
			lineRaySect.hasLocation = hadLocation;
			if ( result ) {
				// Hits behind the line start or past line.length are rejected.
				if ( lineRaySect.distanceToEntry < 0.0 )
					return false;
				if ( lineRaySect.distanceToEntry > line.length )
					return false;
				}
			return result;
			}


		public bool intersectsLine( MathVec3 vertex1, MathVec3 vertex2, GeoRay workerRay, GeoRaySect lineRaySect ) {
			// workerRay is overwritten with the ray from vertex1 toward vertex2.
			workerRay.set( vertex1, vertex2 );
			bool hadLocation = lineRaySect.hasLocation;
			lineRaySect.enableLocation();
			bool result = workerRay.intersectsPlane( this.plane, lineRaySect );
			if ( result && this.sphere.center.distanceSquared( lineRaySect.pointOfEntry ) > 
					this.sphere.radius * this.sphere.radius )
				result = false;
			lineRaySect.hasLocation = hadLocation;
			if ( result ) {
				if ( lineRaySect.distanceToEntry < 0.0 )
					return false;
				// Compares squared values, so no square root is taken for the segment length. With
				// the segment (0,0,0)-(0,0,3) and an entry at 4, 16 > 9 returns false.
				if ( lineRaySect.distanceToEntry * lineRaySect.distanceToEntry > 
						vertex1.distanceSquared( vertex2 ) )
					return false;
				}
			return result;
			}


		public bool intersectsTriangle( GeoTriangle triangle, GeoRay planeIntersect, GeoRaySect intersect2D ) {
			return this.intersectsTriangle( triangle.loc1, triangle.loc2, triangle.loc3, 
				planeIntersect, intersect2D );
			}


		public bool intersectsTriangle( MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, 
				GeoRay planeIntersect, GeoRaySect intersect2D ) {
			// A new plane is built from the triangle on every call.
			GeoPlane triangleP = new GeoPlane( vertex1, vertex2, vertex3 );
			// Parallel and coplanar planes both return false here, unlike intersectsPlane and
			// intersectsCircle, which handle the coplanar case.
			if ( !this.plane.intersectsPlane( triangleP, planeIntersect ) )
				return false;
			double tempEntry;
			double tempExit;
			if ( !planeIntersect.intersectsSphere( this.sphere, intersect2D ) )
				return false;
			tempEntry = intersect2D.distanceToEntry;
			tempExit = intersect2D.distanceToExit;
			// Gives the triangle's interval on the same line. The disc and triangle meet where
			// that interval overlaps the disc chord.
			if ( !planeIntersect.intersectsTriangle2D( vertex1, vertex2, vertex3, intersect2D ) )
				return false;
			double minimumDistance = Math.Max( tempEntry, intersect2D.distanceToEntry );
			double maximumDistance = Math.Min( tempExit, intersect2D.distanceToExit );
			if ( maximumDistance < minimumDistance )
				return false;
			if ( intersect2D.hasLocation ) {
				intersect2D.pointOfEntry.multiply( planeIntersect.direction, minimumDistance );
				intersect2D.pointOfEntry.add( planeIntersect.location );
				intersect2D.pointOfExit.multiply( planeIntersect.direction, maximumDistance );
				intersect2D.pointOfExit.add( planeIntersect.location );
				}
			return true;
			}




//=================== position ===================


		public double vectorDistance( MathVec3 point, MathVec3 result ) {
			// result2 comes from plane.vectorIntersection, and result receives the point used as
			// the projection onto the plane.
			double result2 = this.plane.vectorIntersection( point, result );
			double result3 = result.distance( this.sphere.center );
			// A projection inside the disc keeps the plane distance as the answer.
			if ( result3 <= this.sphere.radius )
				return result2;
			// Pulls the projection back to the rim along the center direction. With radius 1 and a
			// projection 2 away, temp = 0.5 moves it halfway in.
			double temp = this.sphere.radius / result3;
			result.x = this.sphere.center.x + ( result.x - this.sphere.center.x ) * temp;
			result.y = this.sphere.center.y + ( result.y - this.sphere.center.y ) * temp;
			result.z = this.sphere.center.z + ( result.z - this.sphere.center.z ) * temp;
			// The rim distance takes the sign of the plane distance, so points behind the plane
			// give negative values.
			if ( !( result2 < 0.0 ) )
				return point.distance( result );
			return ( - point.distance( result ) );
			}


		/// <summary>
		/// Writes the plane projection of point into result and clamps it onto the rim when it
		/// falls outside the disc.
		/// </summary>
		public void vectorIntersection( MathVec3 point, MathVec3 result ) {
			this.plane.vectorIntersection( point, result );
			double distance = result.distance( this.sphere.center );
			if ( distance > this.sphere.radius ) {
				double temp = this.sphere.radius / distance;
				result.x = this.sphere.center.x + ( result.x - this.sphere.center.x ) * temp;
				result.y = this.sphere.center.y + ( result.y - this.sphere.center.y ) * temp;
				result.z = this.sphere.center.z + ( result.z - this.sphere.center.z ) * temp;
				}
			}




//=================== transforms ===================


		public void transformViaMatrix4( MathMat4 matrix ) {
			// Each transform below applies the same operation to sphere and plane, then clears
			// pointsAreUpToDate so the next createPoints rebuilds the rim.
			this.sphere.transformViaMatrix4( matrix );
			this.plane.transformViaMatrix4( matrix );
			this.pointsAreUpToDate = false;
			}


		public void transformViaMatrix3( MathMat3 matrix ) {
			this.sphere.transformViaMatrix3( matrix );
			this.plane.transformViaMatrix3( matrix );
			this.pointsAreUpToDate = false;
			}


		public void transformViaQuat( MathQuat quat ) {
			this.sphere.transformViaQuat( quat );
			this.plane.transformViaQuat( quat );
			this.pointsAreUpToDate = false;
			}


		public void transformViaQuat( MathQuat quat, MathVec3 anchor ) {
			this.sphere.transformViaQuat( quat, anchor );
			this.plane.transformViaQuat( quat, anchor );
			this.pointsAreUpToDate = false;
			}


		public void transformViaScale( double scale ) {
			this.sphere.transformViaScale( scale );
			this.plane.transformViaScale( scale );
			this.pointsAreUpToDate = false;
			}


		public void transformViaScale( double scale, MathVec3 anchor ) {
			this.sphere.transformViaScale( scale, anchor );
			this.plane.transformViaScale( scale, anchor );
			this.pointsAreUpToDate = false;
			}


		public void transformViaOffset( MathVec3 offset ) {
			this.sphere.transformViaOffset( offset );
			this.plane.transformViaOffset( offset );
			this.pointsAreUpToDate = false;
			}


		public void transformViaOffset( double offsetX, double offsetY, double offsetZ ) {
			this.sphere.transformViaOffset( offsetX, offsetY, offsetZ );
			this.plane.transformViaOffset( offsetX, offsetY, offsetZ );
			this.pointsAreUpToDate = false;
			}
		}
	}
