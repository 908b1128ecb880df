/*
 * Wraps a single shape of one of eleven kinds (box, capsule, cylinder, frustum, sphere, line,
 * triangle, circle, plane, ray or point) so that containment and intersection can be asked between
 * any two shapes without the caller knowing either kind. setObjectType records the kind in objType
 * and creates the matching shape member with its default constructor; its data is then set through
 * that public field. containsObject and intersectsObject switch on the target's kind to choose a
 * private method, and that method switches on this object's kind and forwards to the shape class's
 * own test. The scratch ray, section and point objects belong to the instance and are rewritten by
 * each query, so whatever is read from rayIntersect or pointIntersect reflects only the latest
 * call. dispose releases every shape member and returns the object to kind none.
 */
using System;
using Rendering.Mathe;


namespace Rendering.Geometry
{
    /// <summary>
    /// The query methods read only the shape member that matches objType. Other members can still
    /// hold shapes from earlier kinds, because setObjectType never clears them; only dispose does.
    /// </summary>
    public class GeoObject
    {
        /// <summary>
        /// Chooses which shape member the queries read. While it is none, every query made on this
        /// object falls to a default branch and returns disjoint or false. Writing it directly,
        /// without setObjectType, can leave the matching member null, and the dispatch then
        /// dereferences that null.
        /// </summary>
        public GeoTypes objType;      // Type
        public GeoBox objBox;        // box
        public GeoCapsule objCapsule;    // Capsule
        public GeoCylinder objCylinder;   // Cylinder
        public GeoFrustum objFrustum;    // Frustum
        public GeoSphere objSphere;     // sphere
        public GeoLine objLine;       // Line
        public GeoTriangle objTriangle;   // Triangle
        public GeoCircle objCircle;     // Circle
        public GeoPlane objPlane;      // Plane
        public GeoRay objRay;        // ray
        public MathVec3 objPoint;    // Point
        /// <summary>
        /// Ray tests write into this object, and line-line, ray-line and ray-ray tests write into
        /// its pointOfEntry and pointOfExit. It is never reset between calls, so after a query it
        /// holds that query's output and nothing older.
        /// </summary>
        public GeoRaySect rayIntersect;  // parameters for returning intersection
        /// <summary>
        /// Passed only to the circle-circle, circle-triangle, triangle-circle, circle-plane and
        /// plane-circle tests; every other test uses workerRaySect or rayIntersect.
        /// </summary>
        public GeoRaySect intersect2D;   // parameters for returning intersection of things in a plane
        /// <summary>
        /// Section buffer handed to most shape-to-shape tests that need one. Its contents after a
        /// query are not read anywhere in this class.
        /// </summary>
        public GeoRaySect workerRaySect;     // used internally for intersection tests
        /// <summary>
        /// Handed to the cylinder, capsule, frustum, triangle, circle and plane tests that take a
        /// ray argument, and on its own to the plane-plane test, so one query overwrites the ray
        /// left by the one before.
        /// </summary>
        public GeoRay workerRay;       // used internally
        /// <summary>
        /// Receives the point written by vectorIntersection or vectorDistance. For line, triangle
        /// and ray shapes the code then compares this point with the tested point to decide whether
        /// they touch.
        /// </summary>
        public MathVec3 pointIntersect;  // point of intersection

        // 20170502 - Class for polymorphic geometric Objects
        //

        public GeoObject()
        {
            // A new object has no shape: every member stays null and the kind is none until
            // setObjectType runs, so until then every query returns disjoint or false.
            objType = GeoTypes.none;
            objBox = null;
            objCapsule = null;
            objCylinder = null;
            objFrustum = null;
            objSphere = null;
            objLine = null;
            objTriangle = null;
            objCircle = null;
            objPlane = null;
            objRay = null;
            objPoint = null;
            // The scratch buffers are built once here and reused by every query, so a query
            // allocates nothing of its own. The GeoRaySect flags differ: all four are set for
            // rayIntersect, the first three for intersect2D and the first two for workerRaySect,
            // and GeoRaySect itself decides what each flag selects.
            rayIntersect = new GeoRaySect( true, true, true, true );      // parameters for returning intersection
            intersect2D = new GeoRaySect( true, true, true, false );     // parameters for returning intersection of things in a plane
            workerRaySect = new GeoRaySect( true, true, false, false );      // used internally for intersection tests
            workerRay = new GeoRay();       // used internally
            pointIntersect = new MathVec3();    // point of intersection
        }


        // Internal methods that do the contain tests between the objects of the respective types
        //
        // Contains box-X
        //   Returns:  contains    The X is contained in the box
        //             disjoint    The X is outside the box
        //
        private GeoContain containsBox(GeoObject target)
        {
            // Decides whether this object holds the target's box. The five volume kinds forward to
            // their own containsBox and may return contains. The line, triangle, circle, plane,
            // ray and point kinds run only an intersection test, turning true into intersects and
            // false into disjoint, so they never report contains. Example: this sphere and a
            // target box run objSphere.containsBox(target.objBox).
            switch (objType)
            {
                case GeoTypes.box: return objBox.containsBox(target.objBox);
                case GeoTypes.capsule: return objCapsule.containsBox(target.objBox);
                // The cylinder test also takes workerRay and workerRaySect, so the scratch state
                // shared with every other query is overwritten here.
                case GeoTypes.cylinder: return objCylinder.containsBox(target.objBox, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.containsBox(target.objBox);
                case GeoTypes.sphere: return objSphere.containsBox(target.objBox);
                // The line test's bool maps to intersects when true and to disjoint when false.
                case GeoTypes.line: if (objLine.intersectsBox(target.objBox, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.triangle: if (objTriangle.intersectsBox(target.objBox) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.circle: if (objCircle.intersectsBox(target.objBox, workerRay, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // Any GeoPlaneSect value other than intersecting is mapped to disjoint.
                case GeoTypes.plane: if (objPlane.intersectsBox(target.objBox) != GeoPlaneSect.intersecting) return GeoContain.disjoint; return GeoContain.intersects;
                // The ray test writes its result into rayIntersect, which stays readable after the
                // call returns.
                case GeoTypes.ray: if (objRay.intersectsBox(target.objBox, rayIntersect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // Here the target box does the work, measuring against this point. A return of
                // zero or less counts as touching: 0.0 or -0.3 gives intersects and 0.25 gives
                // disjoint. Because the test is negated, a NaN return also gives disjoint.
                case GeoTypes.point: if (!(target.objBox.vectorIntersection(objPoint, pointIntersect) <= 0.0)) return GeoContain.disjoint; return GeoContain.intersects;
                default: break;
            }
            // Reached only when objType is none or holds a value not listed above.
            return GeoContain.disjoint;
        }

        // Contains Capsule-X
        //   Returns:  contains    The X is contained in the capsule
        //             disjoint    The X is outside the capsule
        //
        private GeoContain containsCapsule(GeoObject target)
        {
            // Same pattern as containsBox for a capsule target. Here the triangle and circle kinds
            // also need workerRay alongside workerRaySect.
            switch (objType)
            {
                case GeoTypes.box: return objBox.containsCapsule(target.objCapsule);
                case GeoTypes.capsule: return objCapsule.containsCapsule(target.objCapsule);
                // The cylinder holds the capsule test and needs both scratch objects.
                case GeoTypes.cylinder: return objCylinder.containsCapsule(target.objCapsule, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.containsCapsule(target.objCapsule);
                case GeoTypes.sphere: return objSphere.containsCapsule(target.objCapsule);
                // For the lower-dimensional kinds from here down, only intersects or disjoint can
                // come back.
                case GeoTypes.line: if (objLine.intersectsCapsule(target.objCapsule, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.triangle: if (objTriangle.intersectsCapsule(target.objCapsule, workerRay, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.circle: if (objCircle.intersectsCapsule(target.objCapsule, workerRay, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.plane: if (objPlane.intersectsCapsule(target.objCapsule) != GeoPlaneSect.intersecting) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.ray: if (objRay.intersectsCapsule(target.objCapsule, rayIntersect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // Same threshold as the box case: the capsule's vectorIntersection result at or
                // below 0.0 means the point touches it, and a positive or NaN result means
                // disjoint.
                case GeoTypes.point: if (!(target.objCapsule.vectorIntersection(objPoint, pointIntersect) <= 0.0)) return GeoContain.disjoint; return GeoContain.intersects;
                default: break;
            }
            return GeoContain.disjoint;
        }


        // Contains cylinder-X
        //   Returns:  contains    The X is contained in the cylinder
        //             disjoint    The X is outside the cylinder
        //
        private GeoContain containsCylinder(GeoObject target)
        {
            // For a cylinder target, every volume kind passes workerRay and workerRaySect, unlike
            // the box and sphere target methods where most volumes take no scratch.
            switch (objType)
            {
                // The box's own containsCylinder chooses between contains, intersects and
                // disjoint.
                case GeoTypes.box: return objBox.containsCylinder(target.objCylinder, workerRay, workerRaySect);
                case GeoTypes.capsule: return objCapsule.containsCylinder(target.objCylinder, workerRay, workerRaySect);
                case GeoTypes.cylinder: return objCylinder.containsCylinder(target.objCylinder, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.containsCylinder(target.objCylinder, workerRay, workerRaySect);
                case GeoTypes.sphere: return objSphere.containsCylinder(target.objCylinder, workerRay, workerRaySect);
                case GeoTypes.line: if (objLine.intersectsCylinder(target.objCylinder, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.triangle: if (objTriangle.intersectsCylinder(target.objCylinder, workerRay, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.circle: if (objCircle.intersectsCylinder(target.objCylinder, workerRay, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // A cylinder that merely touches the plane counts only if the plane test reports
                // exactly intersecting.
                case GeoTypes.plane: if (objPlane.intersectsCylinder(target.objCylinder, workerRay, workerRaySect) != GeoPlaneSect.intersecting) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.ray: if (objRay.intersectsCylinder(target.objCylinder, rayIntersect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // The target cylinder measures against this point, with zero or less meaning
                // intersects.
                case GeoTypes.point: if (!(target.objCylinder.vectorIntersection(objPoint, pointIntersect) <= 0.0)) return GeoContain.disjoint; return GeoContain.intersects;
                default: break;
            }
            return GeoContain.disjoint;
        }


        // Contains frustum-X
        //   Returns:  contains    The X is contained in the frustum
        //             disjoint    The X is outside the frustum
        //
        private GeoContain containsFrustum(GeoObject target)
        {
            // Same pattern for a frustum target. Among the volumes, only the cylinder test needs
            // scratch objects here.
            switch (objType)
            {
                case GeoTypes.box: return objBox.containsFrustum(target.objFrustum);
                case GeoTypes.capsule: return objCapsule.containsFrustum(target.objFrustum);
                // The cylinder test receives the shared scratch ray and section.
                case GeoTypes.cylinder: return objCylinder.containsFrustum(target.objFrustum, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.containsFrustum(target.objFrustum);
                case GeoTypes.sphere: return objSphere.containsFrustum(target.objFrustum);
                case GeoTypes.line: if (objLine.intersectsFrustum(target.objFrustum, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.triangle: if (objTriangle.intersectsFrustum(target.objFrustum, workerRay, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.circle: if (objCircle.intersectsFrustum(target.objFrustum, workerRay, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // Every plane result except intersecting becomes disjoint.
                case GeoTypes.plane: if (objPlane.intersectsFrustum(target.objFrustum) != GeoPlaneSect.intersecting) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.ray: if (objRay.intersectsFrustum(target.objFrustum, rayIntersect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // The frustum's vectorIntersection result at or below 0.0 places the point inside
                // or on it.
                case GeoTypes.point: if (!(target.objFrustum.vectorIntersection(objPoint, pointIntersect) <= 0.0)) return GeoContain.disjoint; return GeoContain.intersects;
                default: break;
            }
            return GeoContain.disjoint;
        }


        // Contains sphere-X
        //   Returns:  contains    The X is contained in the sphere
        //             disjoint    The X is outside the sphere
        //
        private GeoContain containsSphere(GeoObject target)
        {
            // Same pattern for a sphere target. Most calls need no scratch, because sphere tests
            // in the shape classes mostly take the sphere alone.
            switch (objType)
            {
                case GeoTypes.box: return objBox.containsSphere(target.objSphere);
                case GeoTypes.capsule: return objCapsule.containsSphere(target.objSphere);
                // The cylinder's sphere test takes no scratch objects, unlike its box and capsule
                // tests.
                case GeoTypes.cylinder: return objCylinder.containsSphere(target.objSphere);
                case GeoTypes.frustum: return objFrustum.containsSphere(target.objSphere);
                case GeoTypes.sphere: return objSphere.containsSphere(target.objSphere);
                // The line test still takes workerRaySect even against a sphere.
                case GeoTypes.line: if (objLine.intersectsSphere(target.objSphere, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.triangle: if (objTriangle.intersectsSphere(target.objSphere) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.circle: if (objCircle.intersectsSphere(target.objSphere) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.plane: if (objPlane.intersectsSphere(target.objSphere) != GeoPlaneSect.intersecting) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.ray: if (objRay.intersectsSphere(target.objSphere, rayIntersect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // The sphere's vectorIntersection result at or below 0.0 means the point touches
                // it.
                case GeoTypes.point: if (!(target.objSphere.vectorIntersection(objPoint, pointIntersect) <= 0.0)) return GeoContain.disjoint; return GeoContain.intersects;
                default: break;
            }
            return GeoContain.disjoint;
        }


        // Contains line-X
        //   Returns:  contains    The X is contained in the line
        //             disjoint    The X is outside the line
        //
        private GeoContain containsLine(GeoObject target)
        {
            // For a line target, every volume passes workerRaySect to its containsLine, and the
            // result is returned unchanged.
            switch (objType)
            {
                // The box's result can be contains, intersects or disjoint, and it is passed
                // through as is.
                case GeoTypes.box: return objBox.containsLine(target.objLine, workerRaySect);
                case GeoTypes.capsule: return objCapsule.containsLine(target.objLine, workerRaySect);
                case GeoTypes.cylinder: return objCylinder.containsLine(target.objLine, workerRaySect);
                case GeoTypes.frustum: return objFrustum.containsLine(target.objLine, workerRaySect);
                case GeoTypes.sphere: return objSphere.containsLine(target.objLine, workerRaySect);
                // Line-line writes its two output points into rayIntersect's pointOfEntry and
                // pointOfExit instead of workerRaySect, so the crossing data can be read from
                // rayIntersect afterwards.
                case GeoTypes.line: if (objLine.intersectsLine(target.objLine, rayIntersect.pointOfEntry, rayIntersect.pointOfExit) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.triangle: if (objTriangle.intersectsLine(target.objLine, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // The call runs the other way round: the target line is asked about this circle,
                // using the line class's circle test.
                case GeoTypes.circle: if (target.objLine.intersectsCircle(objCircle, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // Only an exact intersecting result from the plane counts.
                case GeoTypes.plane: if (objPlane.intersectsLine(target.objLine) != GeoPlaneSect.intersecting) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.ray: if (objRay.intersectsLine(target.objLine, rayIntersect.pointOfEntry, rayIntersect.pointOfExit) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // vectorIntersection fills pointIntersect and its return value is ignored. The
                // point lies on the line only if the squared distance is exactly 0.0. For example,
                // a gap of 1e-9 gives 1e-18, which is not zero, so the result is disjoint.
                case GeoTypes.point: target.objLine.vectorIntersection(objPoint, pointIntersect); if (objPoint.distanceSquared(pointIntersect) != 0.0) return GeoContain.disjoint; return GeoContain.intersects;
                default: break;
            }
            return GeoContain.disjoint;
        }


        // Contains triangle-X
        //   Returns:  contains    The X is contained in the triangle
        //             disjoint    The X is outside the triangle
        //
        private GeoContain containsTriangle(GeoObject target)
        {
            // Same pattern for a triangle target. Capsule, cylinder and frustum need scratch
            // objects; box and sphere do not.
            switch (objType)
            {
                case GeoTypes.box: return objBox.containsTriangle(target.objTriangle);
                // The capsule's triangle test needs workerRay and workerRaySect.
                case GeoTypes.capsule: return objCapsule.containsTriangle(target.objTriangle, workerRay, workerRaySect);
                case GeoTypes.cylinder: return objCylinder.containsTriangle(target.objTriangle, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.containsTriangle(target.objTriangle, workerRay, workerRaySect);
                case GeoTypes.sphere: return objSphere.containsTriangle(target.objTriangle);
                case GeoTypes.line: if (objLine.intersectsTriangle(target.objTriangle, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.triangle: if (objTriangle.intersectsTriangle(target.objTriangle, workerRay, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // The circle's triangle test uses intersect2D rather than workerRaySect.
                case GeoTypes.circle: if (objCircle.intersectsTriangle(target.objTriangle, workerRay, intersect2D) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.plane: if (objPlane.intersectsTriangle(target.objTriangle) != GeoPlaneSect.intersecting) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.ray: if (objRay.intersectsTriangle(target.objTriangle, rayIntersect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // Exact-match check as in the line case: vectorIntersection fills pointIntersect,
                // and only a squared distance of exactly 0.0 counts as intersecting.
                case GeoTypes.point: target.objTriangle.vectorIntersection(objPoint, pointIntersect); if (objPoint.distanceSquared(pointIntersect) != 0.0) return GeoContain.disjoint; return GeoContain.intersects;
                default: break;
            }
            return GeoContain.disjoint;
        }


        // Contains circle-X
        //   Returns:  contains    The X is contained in the circle
        //             disjoint    The X is outside the circle
        //
        private GeoContain containsCircle(GeoObject target)
        {
            // Same pattern for a circle target. Every volume here takes workerRay and
            // workerRaySect.
            switch (objType)
            {
                // The box's containsCircle returns contains, intersects or disjoint directly.
                case GeoTypes.box: return objBox.containsCircle(target.objCircle, workerRay, workerRaySect);
                case GeoTypes.capsule: return objCapsule.containsCircle(target.objCircle, workerRay, workerRaySect);
                case GeoTypes.cylinder: return objCylinder.containsCircle(target.objCircle, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.containsCircle(target.objCircle, workerRay, workerRaySect);
                case GeoTypes.sphere: return objSphere.containsCircle(target.objCircle, workerRay, workerRaySect);
                case GeoTypes.line: if (objLine.intersectsCircle(target.objCircle, workerRaySect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.triangle: if (objTriangle.intersectsCircle(target.objCircle, workerRay, intersect2D) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // Circle-circle and the following plane-circle test both use intersect2D as their
                // section buffer.
                case GeoTypes.circle: if (objCircle.intersectsCircle(target.objCircle, workerRay, intersect2D) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // Any plane result except intersecting maps to disjoint.
                case GeoTypes.plane: if (objPlane.intersectsCircle(target.objCircle, workerRay, intersect2D) != GeoPlaneSect.intersecting) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.ray: if (objRay.intersectsCircle(target.objCircle, rayIntersect) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // vectorDistance writes a point into pointIntersect and returns a distance. Only
                // an exact 0.0 counts as the point lying on the circle.
                case GeoTypes.point: if (target.objCircle.vectorDistance(objPoint, pointIntersect) != 0.0) return GeoContain.disjoint; return GeoContain.intersects;
                default: break;
            }
            return GeoContain.disjoint;
        }


        // Contains plane-X
        //   Returns:  contains    The X is contained in the plane
        //             disjoint    The X is outside the plane
        //
        private GeoContain containsPlane(GeoObject target)
        {
            // A plane target is handled through intersectsPlane, so the answer is intersects or
            // disjoint and never contains, whatever this object's kind.
            if (intersectsPlane(target) == false) return GeoContain.disjoint;
            return GeoContain.intersects;
        }


        // Contains ray-X
        //   Returns:  contains    The X is contained in the ray
        //             disjoint    The X is outside the ray
        //
        private GeoContain containsRay(GeoObject target)
        {
            // A ray target goes through intersectsRay, where the target ray runs every test, so
            // only intersects or disjoint can come back.
            if ( intersectsRay( target ) == false ) return GeoContain.disjoint;
            return GeoContain.intersects;
        }


        // Contains Point-X
        //   Returns:  contains    The X is contained in the point
        //             disjoint    The X is outside the point
        //
        private GeoContain containsPoint(GeoObject target)
        {
            // For a point target, the volume kinds return their containsVector result directly,
            // which can be contains. The other kinds test whether the point lies on them and give
            // intersects or disjoint.
            switch (objType)
            {
                // The box's containsVector decides among the GeoContain values itself.
                case GeoTypes.box: return objBox.containsVector(target.objPoint);
                case GeoTypes.capsule: return objCapsule.containsVector(target.objPoint);
                case GeoTypes.cylinder: return objCylinder.containsVector(target.objPoint);
                case GeoTypes.frustum: return objFrustum.containsVector(target.objPoint);
                case GeoTypes.sphere: return objSphere.containsVector(target.objPoint);
                // vectorIntersection's return value is ignored. The point counts as on the line
                // only when the point written to pointIntersect is exactly the target point, with
                // a squared distance of 0.0.
                case GeoTypes.line: objLine.vectorIntersection(target.objPoint, pointIntersect); if (target.objPoint.distanceSquared(pointIntersect) != 0.0) return GeoContain.disjoint; return GeoContain.intersects;
                case GeoTypes.triangle: objTriangle.vectorIntersection(target.objPoint, pointIntersect); if (target.objPoint.distanceSquared(pointIntersect) != 0.0) return GeoContain.disjoint; return GeoContain.intersects;
                // The circle's vectorDistance must return exactly 0.0.
                case GeoTypes.circle: if (objCircle.vectorDistance(target.objPoint, pointIntersect) != 0.0) return GeoContain.disjoint; return GeoContain.intersects;
                // For a plane, the returned value must be exactly 0.0. Any nonzero value, positive
                // or negative, gives disjoint. The volumes use a zero-or-less rule instead.
                case GeoTypes.plane: if (objPlane.vectorIntersection(target.objPoint, pointIntersect) != 0.0) return GeoContain.disjoint; return GeoContain.intersects;
                // For a ray the point written by vectorIntersection is compared with isSameAs, so
                // the tolerance, if any, is whatever MathVec3.isSameAs applies, not the exact
                // squared-distance test used for lines.
                case GeoTypes.ray: objRay.vectorIntersection(target.objPoint, pointIntersect); if (pointIntersect.isSameAs(target.objPoint) == false) return GeoContain.disjoint; return GeoContain.intersects;
                // Two points meet only when isSameAs reports them equal.
                case GeoTypes.point: if (objPoint.isSameAs(target.objPoint) == false) return GeoContain.disjoint; return GeoContain.intersects;
                default: break;
            }
            return GeoContain.disjoint;
        }


        // IntersectsX methods
        // Intersects box-X
        //   Returns:  true    The boxX intersects X
        //             false   The boxX does not intersect X
        //
        private bool intersectsBox(GeoObject target)
        {
            // Boolean twin of containsBox. Each kind's own intersection test is returned directly,
            // so volumes give true both when the box is fully inside and when it only overlaps.
            switch (objType)
            {
                // Box-box returns the box class's own overlap result.
                case GeoTypes.box: return objBox.intersectsBox(target.objBox);
                case GeoTypes.capsule: return objCapsule.intersectsBox(target.objBox);
                case GeoTypes.cylinder: return objCylinder.intersectsBox(target.objBox, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.intersectsBox( target.objBox );
                case GeoTypes.sphere: return objSphere.intersectsBox( target.objBox );
                case GeoTypes.line: return objLine.intersectsBox(target.objBox, workerRaySect);
                case GeoTypes.triangle: return objTriangle.intersectsBox( target.objBox );
                case GeoTypes.circle: return objCircle.intersectsBox( target.objBox, workerRay, workerRaySect );
                // A plane test becomes true only on intersecting; every other GeoPlaneSect value
                // gives false.
                case GeoTypes.plane: return objPlane.intersectsBox( target.objBox ) == GeoPlaneSect.intersecting;
                case GeoTypes.ray: return objRay.intersectsBox(target.objBox, rayIntersect);
                // The target box measures against this point. A result of zero or less is true,
                // and a positive or NaN result is false.
                case GeoTypes.point: return target.objBox.vectorIntersection(objPoint, pointIntersect) <= 0.0;
                default: break;
            }
            return false;
        }

        // Intersects capsule-X
        //   Returns:  true    The capsuleX intersects X
        //             false   The capsuleX does not intersect X
        //
        private bool intersectsCapsule(GeoObject target)
        {
            // Boolean twin of containsCapsule, using the same scratch objects per kind.
            switch (objType)
            {
                case GeoTypes.box: return objBox.intersectsCapsule(target.objCapsule);
                case GeoTypes.capsule: return objCapsule.intersectsCapsule(target.objCapsule);
                case GeoTypes.cylinder: return objCylinder.intersectsCapsule(target.objCapsule, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.intersectsCapsule( target.objCapsule );
                case GeoTypes.sphere: return objSphere.intersectsCapsule( target.objCapsule );
                case GeoTypes.line: return objLine.intersectsCapsule(target.objCapsule, workerRaySect);
                case GeoTypes.triangle: return objTriangle.intersectsCapsule(target.objCapsule, workerRay, workerRaySect);
                case GeoTypes.circle: return objCircle.intersectsCapsule(target.objCapsule, workerRay, workerRaySect);
                case GeoTypes.plane: return objPlane.intersectsCapsule( target.objCapsule ) == GeoPlaneSect.intersecting;
                case GeoTypes.ray: return objRay.intersectsCapsule(target.objCapsule, rayIntersect);
                // The capsule's vectorIntersection result at or below 0.0 means this point touches
                // it.
                case GeoTypes.point: return target.objCapsule.vectorIntersection(objPoint, pointIntersect) <= 0.0;
                default: break;
            }
            return false;
        }


        // Intersects cylinder-X
        //   Returns:  true    The cylinderX intersects X
        //             false   The cylinderX does not intersect X
        //
        private bool intersectsCylinder(GeoObject target)
        {
            // Boolean twin of containsCylinder. Most kinds need workerRay and workerRaySect,
            // because the cylinder tests take them.
            switch (objType)
            {
                case GeoTypes.box: return objBox.intersectsCylinder(target.objCylinder, workerRay, workerRaySect);
                case GeoTypes.capsule: return objCapsule.intersectsCylinder(target.objCylinder, workerRay, workerRaySect);
                case GeoTypes.cylinder: return objCylinder.intersectsCylinder(target.objCylinder, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.intersectsCylinder(target.objCylinder, workerRay, workerRaySect);
                // The sphere's cylinder test here takes no scratch objects, though
                // containsCylinder's sphere case passes both.
                case GeoTypes.sphere: return objSphere.intersectsCylinder(target.objCylinder);
                case GeoTypes.line: return objLine.intersectsCylinder(target.objCylinder, workerRaySect);
                case GeoTypes.triangle: return objTriangle.intersectsCylinder(target.objCylinder, workerRay, workerRaySect);
                case GeoTypes.circle: return objCircle.intersectsCylinder(target.objCylinder, workerRay, workerRaySect);
                case GeoTypes.plane: return objPlane.intersectsCylinder( target.objCylinder, workerRay, workerRaySect) == GeoPlaneSect.intersecting;
                case GeoTypes.ray: return objRay.intersectsCylinder(target.objCylinder, rayIntersect);
                // A zero-or-less result from the cylinder means the point touches it.
                case GeoTypes.point: return target.objCylinder.vectorIntersection(objPoint, pointIntersect) <= 0.0;
                default: break;
            }
            return false;
        }

        // Intersects frustum-X
        //   Returns:  true    The frustumX intersects X
        //             false   The frustumX does not intersect X
        //
        private bool intersectsFrustum(GeoObject target)
        {
            // Boolean twin of containsFrustum. Among the volumes, only the cylinder test takes
            // scratch objects.
            switch (objType)
            {
                case GeoTypes.box: return objBox.intersectsFrustum( target.objFrustum );
                case GeoTypes.capsule: return objCapsule.intersectsFrustum( target.objFrustum );
                case GeoTypes.cylinder: return objCylinder.intersectsFrustum(target.objFrustum, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.intersectsFrustum( target.objFrustum );
                case GeoTypes.sphere: return objSphere.intersectsFrustum( target.objFrustum );
                case GeoTypes.line: return objLine.intersectsFrustum(target.objFrustum, workerRaySect);
                case GeoTypes.triangle: return objTriangle.intersectsFrustum(target.objFrustum, workerRay, workerRaySect);
                case GeoTypes.circle: return objCircle.intersectsFrustum(target.objFrustum, workerRay, workerRaySect);
                case GeoTypes.plane: return objPlane.intersectsFrustum( target.objFrustum ) == GeoPlaneSect.intersecting;
                case GeoTypes.ray: return objRay.intersectsFrustum(target.objFrustum, rayIntersect);
                // The frustum's vectorIntersection result at or below 0.0 gives true.
                case GeoTypes.point: return target.objFrustum.vectorIntersection(objPoint, pointIntersect) <= 0.0;
                default: break;
            }
            return false;
        }


        // Intersects sphere-X
        //   Returns:  true    The sphereX intersects X
        //             false   The sphereX does not intersect X
        //
        private bool intersectsSphere(GeoObject target)
        {
            // Boolean twin of containsSphere. Only the line and ray cases take a section buffer.
            switch (objType)
            {
                case GeoTypes.box: return objBox.intersectsSphere( target.objSphere );
                case GeoTypes.capsule: return objCapsule.intersectsSphere( target.objSphere );
                case GeoTypes.cylinder: return objCylinder.intersectsSphere( target.objSphere );
                case GeoTypes.frustum: return objFrustum.intersectsSphere( target.objSphere );
                case GeoTypes.sphere: return objSphere.intersectsSphere( target.objSphere );
                case GeoTypes.line: return objLine.intersectsSphere(target.objSphere, workerRaySect );
                case GeoTypes.triangle: return objTriangle.intersectsSphere( target.objSphere );
                case GeoTypes.circle: return objCircle.intersectsSphere( target.objSphere );
                case GeoTypes.plane: return objPlane.intersectsSphere( target.objSphere ) == GeoPlaneSect.intersecting;
                case GeoTypes.ray: return objRay.intersectsSphere( target.objSphere, rayIntersect);
                // The sphere's vectorIntersection result at or below 0.0 gives true.
                case GeoTypes.point: return target.objSphere.vectorIntersection(objPoint, pointIntersect) <= 0.0;
                default: break;
            }
            return false;
        }


        // Intersects line-X
        //   Returns:  true    The lineX intersects X
        //             false   The lineX does not intersect X
        //
        private bool intersectsLine(GeoObject target)
        {
            // For a line target, the volumes reuse containsLine and treat any result but disjoint
            // as a hit, so contains and intersects both give true.
            switch (objType)
            {
                // Both contains and intersects from the box give true here.
                case GeoTypes.box: return objBox.containsLine(target.objLine, workerRaySect ) != GeoContain.disjoint;
                case GeoTypes.capsule: return objCapsule.containsLine( target.objLine, workerRaySect ) != GeoContain.disjoint;
                case GeoTypes.cylinder: return objCylinder.containsLine( target.objLine, workerRaySect ) != GeoContain.disjoint;
                case GeoTypes.frustum: return objFrustum.containsLine( target.objLine, workerRaySect ) != GeoContain.disjoint;
                case GeoTypes.sphere: return objSphere.containsLine(target.objLine, workerRaySect) != GeoContain.disjoint;
                // Line-line again writes its points into rayIntersect, so a true result leaves
                // them there for the caller.
                case GeoTypes.line: return objLine.intersectsLine(target.objLine, rayIntersect.pointOfEntry, rayIntersect.pointOfExit);
                case GeoTypes.triangle: return objTriangle.intersectsLine(target.objLine, workerRaySect);
                // As in containsLine, the target line runs its circle test against this circle.
                case GeoTypes.circle: return target.objLine.intersectsCircle(objCircle, workerRaySect);
                case GeoTypes.plane: return objPlane.intersectsLine( target.objLine ) == GeoPlaneSect.intersecting;
                case GeoTypes.ray: return objRay.intersectsLine(target.objLine, rayIntersect.pointOfEntry, rayIntersect.pointOfExit );
                // True only when the point written by vectorIntersection matches this point
                // exactly, with a squared distance of exactly 0.0.
                case GeoTypes.point: target.objLine.vectorIntersection(objPoint, pointIntersect); return objPoint.distanceSquared(pointIntersect) == 0.0;
                default: break;
            }
            return false;
        }


        // Intersects triangle-X
        //   Returns:  true    The TriangleX intersects X
        //             false   The TriangleX does not intersect X
        //
        private bool intersectsTriangle(GeoObject target)
        {
            // Boolean twin of containsTriangle. Triangle tests on capsule, cylinder, frustum and
            // triangle take workerRay and workerRaySect.
            switch (objType)
            {
                case GeoTypes.box: return objBox.intersectsTriangle(target.objTriangle);
                case GeoTypes.capsule: return objCapsule.intersectsTriangle( target.objTriangle, workerRay, workerRaySect );
                case GeoTypes.cylinder: return objCylinder.intersectsTriangle(target.objTriangle, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.intersectsTriangle(target.objTriangle, workerRay, workerRaySect);
                case GeoTypes.sphere: return objSphere.intersectsTriangle(target.objTriangle);
                case GeoTypes.line: return objLine.intersectsTriangle(target.objTriangle, workerRaySect);
                case GeoTypes.triangle: return objTriangle.intersectsTriangle(target.objTriangle, workerRay, workerRaySect);
                // The circle's triangle test uses intersect2D, as in containsTriangle.
                case GeoTypes.circle: return objCircle.intersectsTriangle(target.objTriangle, workerRay, intersect2D);
                case GeoTypes.plane: return objPlane.intersectsTriangle( target.objTriangle ) == GeoPlaneSect.intersecting;
                case GeoTypes.ray: return objRay.intersectsTriangle(target.objTriangle, rayIntersect);
                // True only for an exact match: a squared distance of 0.0 between this point and
                // the point written by the triangle.
                case GeoTypes.point: target.objTriangle.vectorIntersection(objPoint, pointIntersect); return objPoint.distanceSquared(pointIntersect) == 0.0;
                default: break;
            }
            return false;
        }


        // Intersects circle-X
        //   Returns:  true    The circleX intersects X
        //             false   The circleX does not intersect X
        //
        private bool intersectsCircle(GeoObject target)
        {
            // Boolean twin of containsCircle. Triangle, circle and plane use intersect2D; the
            // others use workerRaySect or rayIntersect.
            switch (objType)
            {
                case GeoTypes.box: return objBox.intersectsCircle(target.objCircle, workerRay, workerRaySect);
                case GeoTypes.capsule: return objCapsule.intersectsCircle( target.objCircle, workerRay, workerRaySect );
                case GeoTypes.cylinder: return objCylinder.intersectsCircle(target.objCircle, workerRay, workerRaySect);
                case GeoTypes.frustum: return objFrustum.intersectsCircle( target.objCircle, workerRay, workerRaySect );
                // The sphere's circle test takes no scratch objects.
                case GeoTypes.sphere: return objSphere.intersectsCircle( target.objCircle );
                case GeoTypes.line: return objLine.intersectsCircle(target.objCircle, workerRaySect);
                case GeoTypes.triangle: return objTriangle.intersectsCircle( target.objCircle, workerRay, intersect2D );
                case GeoTypes.circle: return objCircle.intersectsCircle( target.objCircle, workerRay, intersect2D );
                case GeoTypes.plane: return objPlane.intersectsCircle(target.objCircle, workerRay, intersect2D) == GeoPlaneSect.intersecting;
                case GeoTypes.ray: return objRay.intersectsCircle(target.objCircle, rayIntersect);
                // The circle's vectorDistance must return exactly 0.0 for this point to count.
                case GeoTypes.point: return target.objCircle.vectorDistance(objPoint, pointIntersect) == 0.0;
                default: break;
            }
            return false;
        }


        // Intersects plane-X
        //   Returns:  true    The planeX intersects X
        //             false   The planeX does not intersect X
        //
        private bool intersectsPlane(GeoObject target)
        {
            // For a plane target, each shape returns its own plane test. Every kind except plane,
            // ray and point reports a GeoPlaneSect, and only intersecting counts as true.
            switch (objType)
            {
                // The box's GeoPlaneSect result must be exactly intersecting.
                case GeoTypes.box: return objBox.intersectsPlane(target.objPlane) == GeoPlaneSect.intersecting;
                case GeoTypes.capsule: return objCapsule.intersectsPlane(target.objPlane) == GeoPlaneSect.intersecting;
                case GeoTypes.cylinder: return objCylinder.intersectsPlane(target.objPlane, workerRay, workerRaySect) == GeoPlaneSect.intersecting;
                case GeoTypes.frustum: return objFrustum.intersectsPlane(target.objPlane) == GeoPlaneSect.intersecting;
                case GeoTypes.sphere: return objSphere.intersectsPlane(target.objPlane) == GeoPlaneSect.intersecting;
                case GeoTypes.line: return objLine.intersectsPlane(target.objPlane) == GeoPlaneSect.intersecting;
                case GeoTypes.triangle: return objTriangle.intersectsPlane(target.objPlane) == GeoPlaneSect.intersecting;
                case GeoTypes.circle: return objCircle.intersectsPlane(target.objPlane, workerRay, intersect2D) == GeoPlaneSect.intersecting;
                // Plane-plane returns the plane class's bool directly and hands it workerRay,
                // unlike the other plane cases, which compare a GeoPlaneSect.
                case GeoTypes.plane: return objPlane.intersectsPlane(target.objPlane, workerRay);
                case GeoTypes.ray: return objRay.intersectsPlane(target.objPlane, rayIntersect);
                // The target plane measures against this point, and only an exact 0.0 return gives
                // true.
                case GeoTypes.point: return target.objPlane.vectorIntersection(objPoint, pointIntersect) == 0.0;
                default: break;
            }
            return false;
        }


        // Intersects ray-X
        //   Returns:  true    The RayX intersects X
        //             false   The RayX does not intersect X
        //
        private bool intersectsRay(GeoObject target)
        {
            // For a ray target, every case calls the target ray's method with this object's shape
            // as the argument, so the ray class runs all of these tests. Outputs go to
            // rayIntersect, or to its pointOfEntry and pointOfExit for lines and rays.
            switch (objType)
            {
                // Example: this box and a target ray run target.objRay.intersectsBox(objBox,
                // rayIntersect).
                case GeoTypes.box: return target.objRay.intersectsBox(objBox, rayIntersect);
                case GeoTypes.capsule: return target.objRay.intersectsCapsule(objCapsule, rayIntersect);
                case GeoTypes.cylinder: return target.objRay.intersectsCylinder(objCylinder, rayIntersect);
                case GeoTypes.frustum: return target.objRay.intersectsFrustum(objFrustum, rayIntersect);
                case GeoTypes.sphere: return target.objRay.intersectsSphere(objSphere, rayIntersect);
                case GeoTypes.line: return target.objRay.intersectsLine(objLine, rayIntersect.pointOfEntry, rayIntersect.pointOfExit);
                case GeoTypes.triangle: return target.objRay.intersectsTriangle(objTriangle, rayIntersect);
                case GeoTypes.circle: return target.objRay.intersectsCircle(objCircle, rayIntersect );
                case GeoTypes.plane: return target.objRay.intersectsPlane(objPlane, rayIntersect );
                // Ray-ray writes its two points into rayIntersect's entry and exit members.
                case GeoTypes.ray: return target.objRay.intersectsRay(objRay, rayIntersect.pointOfEntry, rayIntersect.pointOfExit);
                // The target ray writes a point into pointIntersect, and isSameAs decides whether
                // it equals this point.
                case GeoTypes.point: target.objRay.vectorIntersection(objPoint, pointIntersect); return pointIntersect.isSameAs(objPoint);
                default: break;
            }
            return false;
        }


        // Intersects point-X
        //   Returns:  true    The pointX intersects X
        //             false   The pointX does not intersect X
        //
        private bool intersectsPoint( GeoObject target )
        {
            // For a point target, every case asks this object's shape about the target point. The
            // volumes use the zero-or-less vectorIntersection rule here, not containsVector as
            // containsPoint does.
            switch (objType)
            {
                // Example: the box's vectorIntersection returns 0.0 for a point on its surface,
                // which gives true; 0.5 gives false.
                case GeoTypes.box: return objBox.vectorIntersection(target.objPoint, pointIntersect) <= 0.0;
                case GeoTypes.capsule: return objCapsule.vectorIntersection(target.objPoint, pointIntersect) <= 0.0;
                case GeoTypes.cylinder: return objCylinder.vectorIntersection(target.objPoint, pointIntersect) <= 0.0;
                case GeoTypes.frustum: return objFrustum.vectorIntersection(target.objPoint, pointIntersect) <= 0.0;
                case GeoTypes.sphere: return objSphere.vectorIntersection(target.objPoint, pointIntersect) <= 0.0;
                // Line and triangle ignore vectorIntersection's return value and require a squared
                // distance of exactly 0.0 to the point written to pointIntersect.
                case GeoTypes.line: objLine.vectorIntersection(target.objPoint, pointIntersect); return target.objPoint.distanceSquared(pointIntersect) == 0.0;
                case GeoTypes.triangle: objTriangle.vectorIntersection(target.objPoint, pointIntersect); return target.objPoint.distanceSquared(pointIntersect) == 0.0;
                // The circle's vectorDistance must return exactly 0.0.
                case GeoTypes.circle: return objCircle.vectorDistance(target.objPoint, pointIntersect) == 0.0;
                case GeoTypes.plane: return objPlane.vectorIntersection(target.objPoint, pointIntersect) == 0.0;
                // The ray writes a point into pointIntersect, which is then compared with
                // isSameAs.
                case GeoTypes.ray: objRay.vectorIntersection(target.objPoint, pointIntersect); return pointIntersect.isSameAs(target.objPoint);
                // Two points intersect only when isSameAs reports them equal.
                case GeoTypes.point: return objPoint.isSameAs(target.objPoint);
                default: break;
            }
            return false;
        }


        // dispose()
        // Disposes objects that are no longer active  
        //
        public void dispose()
        {
            // Setting the kind to none first makes any later query on this object take a default
            // branch and return disjoint or false, instead of dereferencing the members nulled
            // below. The scratch objects are kept, so setObjectType can make the object usable
            // again.
            objType = GeoTypes.none;
            // Each member is disposed and then set to null. The null checks mean a second dispose
            // skips every member.
            if (objBox != null)
            {
                objBox.dispose();
                objBox = null;
            }

            if ( objCapsule != null)
            {
                objCapsule.dispose();
                objCapsule = null;
            }

            if (objCylinder != null)
            {
                objCylinder.dispose();
                objCylinder = null;
            }

            if (objFrustum != null)
            {
                objFrustum.dispose();
                objFrustum = null;
            }

            if (objSphere != null)
            {
                objSphere.dispose();
                objSphere = null;
            }

            if (objLine != null)
            {
                objLine.dispose();
                objLine = null;
            }

            if (objTriangle != null)
            {
                objTriangle.dispose();
                objTriangle = null;
            }

            if (objCircle != null)
            {
                objCircle.dispose();
                objCircle = null;
            }

            if (objPlane != null)
            {
                objPlane.dispose();
                objPlane = null;
            }

            if (objRay != null)
            {
                objRay.dispose();
                objRay = null;
            }
            // The point is a MathVec3, and no dispose is called on it; only the reference is
            // dropped.
            if (objPoint != null)
            {
                objPoint = null;
            }
        }


        // Set the Object's type
        // Does nothing if the type is unchanged 
        //
        public void setObjectType( GeoTypes theType )
        {
            // Returning early means setting the current kind again neither allocates nor resets
            // the shape's data.
            if (theType == objType) return;
            objType = theType;
            // A member is created only when it is null, so switching away and back reuses the
            // earlier shape with its old data. For example, box, then sphere, then box returns the
            // first GeoBox, and the sphere stays allocated until dispose.
            switch (objType)
            {
                case GeoTypes.box: if (objBox == null) objBox = new GeoBox(); break;
                case GeoTypes.capsule: if (objCapsule == null) objCapsule = new GeoCapsule(); break;
                case GeoTypes.cylinder: if (objCylinder == null) objCylinder = new GeoCylinder(); break;
                case GeoTypes.frustum: if (objFrustum == null) objFrustum = new GeoFrustum(); break;
                case GeoTypes.sphere: if (objSphere == null) objSphere = new GeoSphere(); break;
                case GeoTypes.line: if (objLine == null) objLine = new GeoLine(); break;
                case GeoTypes.triangle: if (objTriangle == null) objTriangle = new GeoTriangle(); break;
                case GeoTypes.circle: if (objCircle == null) objCircle = new GeoCircle(); break;
                case GeoTypes.plane: if (objPlane == null) objPlane = new GeoPlane(); break;
                case GeoTypes.ray: if (objRay == null) objRay = new GeoRay(); break;
                // A point kind is stored as a bare MathVec3, not a shape class.
                case GeoTypes.point: if (objPoint == null) objPoint = new MathVec3(); break;
                // Setting none or an unlisted value still changes objType, but it allocates
                // nothing and keeps every existing member.
                default: break;
            }
        }


        // Tests containment of obejct in this class
        //
        //  This method calls the appropriate method in this object for containment 
        //  of the target object using the appropriate object definition inside this object
        //
        //  Inputs: target  - the object to be tested for containment 
        //
        //  Returns:  GeoContain.disjoint   - The target is outside this object 
        //            GeoContain.contains   - The target is contained in this object
        //            GeoContain.intersects - The target interestects this object
        //
        public GeoContain containsObject( GeoObject target)
        {
            // The first level of a two-level dispatch. The target's kind picks the private method,
            // and that method switches on this object's kind. Example: this sphere and a target
            // box go to containsBox, then the sphere case, then
            // objSphere.containsBox(target.objBox). A null target throws on target.objType.
            switch (target.objType)
            {
                case GeoTypes.box: return containsBox(target);
                case GeoTypes.capsule: return containsCapsule(target);
                case GeoTypes.cylinder: return containsCylinder(target);
                case GeoTypes.frustum: return containsFrustum(target);
                case GeoTypes.sphere: return containsSphere(target);
                case GeoTypes.line: return containsLine(target);
                case GeoTypes.triangle: return containsTriangle(target);
                case GeoTypes.circle: return containsCircle(target);
                case GeoTypes.plane: return containsPlane(target);
                case GeoTypes.ray: return containsRay(target);
                case GeoTypes.point: return containsPoint(target);
                default: break;
            }
            // A target of kind none or of an unlisted kind gives disjoint.
            return GeoContain.disjoint;
        }


        // Tests if the target object intersects this object
        //
        //  This method calls the appropriate method in this object for intersection testing 
        //  of the target object using the appropriate object definition inside this object
        //
        //  Inputs:  target - the object to do intersection testing 
        //
        //  Returns: true   -   There is an intersection of the object points in the target and this object      
        //           false  -   There is no intersection of this object and the target 
        //
        public bool intersectsObject( GeoObject target )
        {
            // Same two-level dispatch as containsObject, but returning bool. Example: this plane
            // and a target sphere go to intersectsSphere, then the plane case, which is true only
            // when objPlane.intersectsSphere reports intersecting.
            switch (target.objType)
            {
                case GeoTypes.box: return intersectsBox(target);
                case GeoTypes.capsule: return intersectsCapsule(target);
                case GeoTypes.cylinder: return intersectsCylinder(target);
                case GeoTypes.frustum: return intersectsFrustum(target);
                case GeoTypes.sphere: return intersectsSphere(target);
                case GeoTypes.line: return intersectsLine(target);
                case GeoTypes.triangle: return intersectsTriangle(target);
                case GeoTypes.circle: return intersectsCircle(target);
                case GeoTypes.plane: return intersectsPlane(target);
                case GeoTypes.ray: return intersectsRay(target);
                case GeoTypes.point: return intersectsPoint(target);
                default: break;
            }
            // A target of kind none or of an unlisted kind gives false.
            return false;
        }
    }
}
