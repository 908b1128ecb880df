/*
 * Represents a finite 3D line segment between loc1 and loc2, along with its cached length, squared
 * length and a GeoRay through both ends. Every constructor, set, copy and transform keeps those
 * cached values in step with the endpoints, and updateCached does this after in-place edits. The
 * intersection methods mostly pass the segment to the other shape's containsLine or
 * intersectsLine. intersectsLine, intersectsTravelLine and both vectorIntersection forms work out
 * their own results by projecting onto the ray and clamping to the segment or by sampling along
 * it. The fields are public, so code that edits loc1 or loc2 directly must call set afterwards, or
 * length and lineRay go stale.
 */
using Rendering.Mathe;
using System;

namespace Rendering.Geometry
{
    public class GeoLine
    {
        /// <summary>
        /// First endpoint. It is owned by this line: constructors and set copy values into it
        /// rather than keeping the caller's vector.
        /// </summary>
        public MathVec3 loc1;
        public MathVec3 loc2;
        /// <summary>
        /// Cached distance between the endpoints, equal to Math.Sqrt(lengthSquared). It is never
        /// recomputed on read.
        /// </summary>
        public double length;
        public double lengthSquared;
        /// <summary>
        /// Infinite ray through the endpoints, used by intersectsLine and the instance
        /// vectorIntersection, so it must always match loc1 and loc2.
        /// </summary>
        public GeoRay lineRay;

        /// <summary>
        /// Default segment runs from the origin to (1,0,0), so length and lengthSquared are both 1
        /// and are set directly without computing them.
        /// </summary>
        public GeoLine() {
            this.loc1 = new MathVec3(0d, 0d, 0d);
            this.loc2 = new MathVec3(1d, 0d, 0d);
            this.length = 1d;
            this.lengthSquared = 1d;
            this.lineRay = new GeoRay(this.loc1, this.loc2, false);
        }

        /// <summary>
        /// Deep copy: the endpoints and the ray are new objects, and the cached lengths are copied
        /// as they are rather than recomputed.
        /// </summary>
        public GeoLine(GeoLine target) {
            this.loc1 = new MathVec3(target.loc1);
            this.loc2 = new MathVec3(target.loc2);
            this.length = target.length;
            this.lengthSquared = target.lengthSquared;
            this.lineRay = new GeoRay(target.lineRay);
        }

        public GeoLine(MathVec3 loc1, MathVec3 loc2) {
            this.loc1 = new MathVec3(loc1);
            this.loc2 = new MathVec3(loc2);
            this.lengthSquared = loc1.distanceSquared(loc2);
            this.length = Math.Sqrt(this.lengthSquared);
            // The ray is built from the caller's vectors, which hold the same values as the copies
            // just made.
            this.lineRay = new GeoRay(loc1, loc2);
        }

        public GeoLine(double locX1, double locY1, double locZ1, double locX2, double locY2, double locZ2) {
            this.loc1 = new MathVec3(locX1, locY1, locZ1);
            this.loc2 = new MathVec3(locX2, locY2, locZ2);
            this.lengthSquared = this.loc1.distanceSquared(this.loc2);
            this.length = Math.Sqrt(this.lengthSquared);
            // No parameters are named loc1 or loc2 in this constructor, so these are the fields
            // just built.
            this.lineRay = new GeoRay(loc1, loc2);
        }

        //===========================================================================================
        // Static Functions
        //===========================================================================================

        public static void vectorIntersection(MathVec3 loc1, MathVec3 loc2, MathVec3 point, MathVec3 result) {
            // Projects point onto the infinite line through loc1 and loc2, then clamps the result
            // to the segment. result is used as scratch before its final value is written, so it
            // must not be loc1 or loc2.
            double vecX = loc2.x - loc1.x,
                vecY = loc2.y - loc1.y,
                vecZ = loc2.z - loc1.z,
                scalar;

            scalar = Math.Sqrt(vecX * vecX + vecY * vecY + vecZ * vecZ);

            // A zero-length segment has no direction, so point itself is returned instead of an
            // endpoint.
            if (scalar == 0D) {
                result.copy(point);
                return;
            }

            scalar = 1D / scalar;

            vecX *= scalar;
            vecY *= scalar;
            vecZ *= scalar;

            // result briefly holds the offset from loc1 to point, and its dot product with the
            // unit direction gives the signed distance along the line.
            result.subtract(point, loc1);
            scalar = vecX * result.x + vecY * result.y + vecZ * result.z;

            result.x = loc1.x + vecX * scalar;
            result.y = loc1.y + vecY * scalar;
            result.z = loc1.z + vecZ * scalar;

            // Worked example: loc1 (0,0,0), loc2 (2,0,0), point (-1,5,0) projects to (-1,0,0).
            // That gives distance1=1, distance2=9 and max=4. Since 1<9 and 9>4, the projection
            // lies beyond loc1 and is clamped to it. Point (1,3,0) projects to (1,0,0) with
            // distances 1 and 1, and stays where it is.
            double distance1 = result.distanceSquared(loc1),
                distance2 = result.distanceSquared(loc2),
                max = loc1.distanceSquared(loc2);
            if (distance1 < distance2) {
                if (distance2 > max) {
                    result.copy(loc1);
                }
            }
            else if (distance1 > max) {
                result.copy(loc2);
            }
        }

        /// <summary>
        /// Same projection and clamping as the vector overload, with loc1 and loc2 given as raw
        /// coordinates. Here result is filled directly, so only point must stay separate from
        /// result.
        /// </summary>
        public static void vectorIntersection(
            double loc1x,
            double loc1y,
            double loc1z,
            double loc2x,
            double loc2y,
            double loc2z,
            MathVec3 point,
            MathVec3 result
        ) {
            double vecX = loc2x - loc1x,
                vecY = loc2y - loc1y,
                vecZ = loc2z - loc1z,
                scalar;

            scalar = Math.Sqrt(vecX * vecX + vecY * vecY + vecZ * vecZ);

            if (scalar == 0D) {
                result.copy(point);
                return;
            }

            scalar = 1D / scalar;

            vecX *= scalar;
            vecY *= scalar;
            vecZ *= scalar;

            result.x = point.x - loc1x;
            result.y = point.y - loc1y;
            result.z = point.z - loc1z;
            scalar = vecX * result.x + vecY * result.y + vecZ * result.z;

            result.x = loc1x + vecX * scalar;
            result.y = loc1y + vecY * scalar;
            result.z = loc1z + vecZ * scalar;

            // These differences repeat vecX..vecZ from before they were normalised, and they give
            // the squared segment length used for clamping.
            double diffX = loc2x - loc1x,
                diffY = loc2y - loc1y,
                diffZ = loc2z - loc1z,
                maxDiff = diffX * diffX + diffY * diffY + diffZ * diffZ,
                distance1 = result.distanceSquared(loc1x, loc1y, loc1z),
                distance2 = result.distanceSquared(loc2x, loc2y, loc2z);
            if (distance1 < distance2) {
                if (distance2 > maxDiff) {
                    result.x = loc1x;
                    result.y = loc1y;
                    result.z = loc1z;
                }
            }
            else if (distance1 > maxDiff) {
                result.x = loc2x;
                result.y = loc2y;
                result.z = loc2z;
            }
        }

        //===========================================================================================
        // Instanced Functions
        //===========================================================================================

        public void dispose() {
            // After dispose, loc1, loc2 and lineRay are null, so any further method call on this
            // line will fail.
            if (this.loc1 != null) { this.loc1 = null; }
            if (this.loc2 != null) { this.loc2 = null; }
            if (this.lineRay != null) {
                this.lineRay.dispose();
                this.lineRay = null;
            }
        }

        /// <summary>
        /// Endpoint values are copied into the existing vectors, so callers keep ownership of the
        /// arguments.
        /// </summary>
        public void set(MathVec3 loc1, MathVec3 loc2) {
            this.loc1.copy(loc1);
            this.loc2.copy(loc2);
            this.lengthSquared = loc1.distanceSquared(loc2);
            this.length = Math.Sqrt(this.lengthSquared);
            this.lineRay.set(loc1, loc2);
        }

        public void set(
            double locX1,
            double locY1,
            double locZ1,
            double locX2,
            double locY2,
            double locZ2
        ) {
            this.loc1.set(locX1, locY1, locZ1);
            this.loc2.set(locX2, locY2, locZ2);
            // loc1 and loc2 here are the fields, because the parameters have other names.
            this.lengthSquared = loc1.distanceSquared(loc2);
            this.length = Math.Sqrt(this.lengthSquared);
            this.lineRay.set(this.loc1, this.loc2);
        }

        /// <summary>
        /// Cached lengths are taken from target without recomputing, so this line is consistent
        /// only if target's cache was.
        /// </summary>
        public void copy(GeoLine target) {
            this.loc1.copy(target.loc1);
            this.loc2.copy(target.loc2);
            this.length = target.length;
            this.lengthSquared = target.lengthSquared;
            this.lineRay.copy(target.lineRay);
        }

        /// <summary>
        /// Endpoints are compared in order, so a segment with its ends swapped does not match.
        /// </summary>
        public bool isSameAs(GeoLine target) {
            return (
                this.loc1.isSameAs(target.loc1) &&
                this.loc2.isSameAs(target.loc2)
            );
        }

        /// <summary>
        /// Writes the midpoint into the caller's vector. For example, (0,0,0) and (2,4,6) give
        /// (1,2,3).
        /// </summary>
        public void getCenter(MathVec3 center) {
            center.x = (loc1.x + loc2.x) / 2D;
            center.y = (loc1.y + loc2.y) / 2D;
            center.z = (loc1.z + loc2.z) / 2D;
        }

        //===========================================================================================
        // Intersection Functions
        //===========================================================================================

        public bool intersectsBox(
            GeoBox box,
            GeoRaySect lineRaySect
        ) {
            // Any containment result other than disjoint, whether partial or full, counts as an
            // intersection. lineRaySect is passed through to the box for its own output.
            return (box.containsLine(this, lineRaySect) != GeoContain.disjoint);
        }

        public bool intersectsCapsule(
            GeoCapsule capsule,
            GeoRaySect lineRaySect
        ) {
            return (capsule.containsLine(this, lineRaySect) != GeoContain.disjoint);
        }

        public bool intersectsCylinder(
            GeoCylinder cylinder,
            GeoRaySect lineRaySect
        ) {
            return (cylinder.containsLine(this, lineRaySect) != GeoContain.disjoint);
        }

        public bool intersectsFrustum(
            GeoFrustum frustum,
            GeoRaySect lineRaySect
        ) {
            return (frustum.containsLine(this, lineRaySect) != GeoContain.disjoint);
        }

        public bool intersectsSphere(GeoSphere sphere, GeoRaySect lineRaySect) {
            return (sphere.containsLine(this, lineRaySect) != GeoContain.disjoint);
        }

        public bool intersectsSphere(
            MathVec3 sphereCenter,
            double sphereRadius,
            GeoRaySect lineRaySect
        ) {
            // Static form for a sphere given only by its centre and radius, without a GeoSphere
            // object.
            return (GeoSphere.containsLine(sphereCenter, sphereRadius, this, lineRaySect) != GeoContain.disjoint);
        }

        public GeoPlaneSect intersectsPlane(GeoPlane plane) {
            return plane.intersectsLine(this);
        }

        /// <summary>
        /// Finds the closest points between the two infinite rays, then pulls them onto the
        /// segments. intersectThis ends up on this line and intersectThat on line. Once the ray
        /// test passes, the method always returns true, so it reports the closest pair of points
        /// rather than a strict crossing.
        /// </summary>
        public bool intersectsLine(GeoLine line, MathVec3 intersectThis, MathVec3 intersectThat) {
            if (!this.lineRay.intersectsRay(line.lineRay, intersectThis, intersectThat)) {
                return false;
            }

            double distance;
            bool thisPointOffThat, thatPointOffThis;
            distance = line.length * line.length;
            // A point on the infinite line lies on the segment only if its distance to each
            // endpoint is at most the segment length. Exceeding that at either end means it is off
            // the segment. Despite its name, thisPointOffThat tests intersectThat against line.
            thisPointOffThat = (line.loc1.distanceSquared(intersectThat) > distance || line.loc2.distanceSquared(intersectThat) > distance);
            distance = this.length * this.length;
            thatPointOffThis = (this.loc1.distanceSquared(intersectThis) > distance || this.loc2.distanceSquared(intersectThis) > distance);
            if (thisPointOffThat && thatPointOffThis) {
                // Both closest points are off their segments, so the pair of endpoints, one from
                // each line, with the smallest squared distance is used. The names read line
                // endpoint first and this endpoint second: l1l2 is line.loc1 to this.loc2. When
                // distances are equal, the later endpoint in the comparison wins.
                double l1l1, l1l2, l2l1, l2l2;
                l1l1 = this.loc1.distanceSquared(line.loc1);
                l1l2 = this.loc2.distanceSquared(line.loc1);
                l2l1 = this.loc1.distanceSquared(line.loc2);
                l2l2 = this.loc2.distanceSquared(line.loc2);
                if (l1l1 < l1l2) {
                    if (l2l1 < l2l2) {
                        if (l1l1 < l2l1) {
                            intersectThis.copy(this.loc1);
                            intersectThat.copy(line.loc1);
                        }
                        else {
                            intersectThis.copy(this.loc1);
                            intersectThat.copy(line.loc2);
                        }
                    }
                    else {
                        if (l1l1 < l2l2) {
                            intersectThis.copy(this.loc1);
                            intersectThat.copy(line.loc1);
                        }
                        else {
                            intersectThis.copy(this.loc2);
                            intersectThat.copy(line.loc2);
                        }
                    }
                }
                else {
                    if (l2l1 < l2l2) {
                        if (l1l2 < l2l1) {
                            intersectThis.copy(this.loc2);
                            intersectThat.copy(line.loc1);
                        }
                        else {
                            intersectThis.copy(this.loc1);
                            intersectThat.copy(line.loc2);
                        }
                    }
                    else {
                        if (l1l2 < l2l2) {
                            intersectThis.copy(this.loc2);
                            intersectThat.copy(line.loc1);
                        }
                        else {
                            intersectThis.copy(this.loc2);
                            intersectThat.copy(line.loc2);
                        }
                    }
                }
            }
            else {
                // Only one point is off its segment, so that point alone is snapped to the nearer
                // end of its own segment. The other point keeps its value from the ray test.
                if (thisPointOffThat) {
                    if (line.loc1.distanceSquared(intersectThat) < line.loc2.distanceSquared(intersectThat)) {
                        intersectThat.copy(line.loc1);
                    }
                    else {
                        intersectThat.copy(line.loc2);
                    }
                }
                else if (thatPointOffThis) {
                    if (this.loc1.distanceSquared(intersectThis) < this.loc2.distanceSquared(intersectThis)) {
                        intersectThis.copy(this.loc1);
                    }
                    else {
                        intersectThis.copy(this.loc2);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Treats both segments as paths travelled over the same time, from loc1 to loc2. It
        /// samples both at equal ratios and reports true if the two positions come closer than
        /// radius at any sample.
        /// </summary>
        public bool intersectsTravelLine(GeoLine line, double radius) {
            double thisDiffX = this.loc2.x - this.loc1.x,
                thisDiffY = this.loc2.y - this.loc1.y,
                thisDiffZ = this.loc2.z - this.loc1.z,
                lineDiffX = line.loc2.x - line.loc1.x,
                lineDiffY = line.loc2.y - line.loc1.y,
                lineDiffZ = line.loc2.z - line.loc1.z,
                radiusSquared = radius * radius;

            // The sample count grows with the longer segment so that samples are roughly radius
            // apart. For lengths 10 and 4 with radius 2, steps is 10/2+1=6, and the loop checks 7
            // ratios from 0 to 1.
            int steps = (int)(((this.length > line.length) ? this.length : line.length) / radius) + 1;
            for (int step = 0; step <= steps; step++) {
                double ratio = step / ((double)steps);

                double thisX = this.loc1.x + thisDiffX * ratio,
                    thisY = this.loc1.y + thisDiffY * ratio,
                    thisZ = this.loc1.z + thisDiffZ * ratio,
                    lineX = line.loc1.x + lineDiffX * ratio,
                    lineY = line.loc1.y + lineDiffY * ratio,
                    lineZ = line.loc1.z + lineDiffZ * ratio;

                double xDiff = lineX - thisX,
                    yDiff = lineY - thisY,
                    zDiff = lineZ - thisZ,
                    distance = xDiff * xDiff + yDiff * yDiff + zDiff * zDiff;
                // The test is strict, so positions exactly radius apart do not count.
                if (distance < radiusSquared) {
                    return true;
                }
            }

            return false;
        }

        public bool intersectsTriangle(GeoTriangle triangle, GeoRaySect lineRaySect) {
            return triangle.intersectsLine(this, lineRaySect);
        }

        public bool intersectsTriangle(
            MathVec3 vertex1,
            MathVec3 vertex2,
            MathVec3 vertex3,
            GeoRaySect lineRaySect
        ) {
            return GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, this, lineRaySect);
        }

        public bool intersectsCircle(GeoCircle circle, GeoRaySect lineRaySect) {
            return circle.intersectsLine(this, lineRaySect);
        }

        //===========================================================================================
        // Transform Functions
        //===========================================================================================

        public void vectorIntersection(MathVec3 point, MathVec3 result) {
            // The ray gives the unclamped projection, and the endpoint checks below clamp it the
            // same way the static form does. This relies on lineRay matching the current
            // endpoints.
            this.lineRay.vectorIntersection(point, result);

            double distance1 = result.distanceSquared(this.loc1),
                distance2 = result.distanceSquared(this.loc2);
            if (distance1 < distance2) {
                if (distance2 > lengthSquared) {
                    result.copy(this.loc1);
                }
            }
            else if (distance1 > this.lengthSquared) {
                result.copy(this.loc2);
            }
        }

        /// <summary>
        /// The two end vectors are changed here. length, lengthSquared and lineRay are then
        /// recomputed from them.
        /// </summary>
        public void transformViaMatrix4(MathMat4 matrix) {
            matrix.multiplyVector3(this.loc1);
            matrix.multiplyVector3(this.loc2);
            // Without recomputing, length and lineRay would still describe the segment as it was
            // before the matrix was applied.
            this.updateCached();
        }

        public void transformViaMatrix3(MathMat3 matrix) {
            matrix.multiplyVector3(this.loc1);
            matrix.multiplyVector3(this.loc2);
            this.updateCached();
        }

        public void transformViaQuat(MathQuat quat) {
            quat.rotateVector(this.loc1);
            quat.rotateVector(this.loc2);
            this.updateCached();
        }

        /// <summary>
        /// Rotates about anchor instead of the origin by shifting each endpoint so anchor is at the
        /// origin, rotating, and shifting back.
        /// </summary>
        public void transformViaQuat(MathQuat quat, MathVec3 anchor) {
            this.loc1.x -= anchor.x;
            this.loc1.y -= anchor.y;
            this.loc1.z -= anchor.z;
            quat.rotateVector(this.loc1);
            this.loc1.x += anchor.x;
            this.loc1.y += anchor.y;
            this.loc1.z += anchor.z;

            this.loc2.x -= anchor.x;
            this.loc2.y -= anchor.y;
            this.loc2.z -= anchor.z;
            quat.rotateVector(this.loc2);
            this.loc2.x += anchor.x;
            this.loc2.y += anchor.y;
            this.loc2.z += anchor.z;
            this.updateCached();
        }

        /// <summary>
        /// Scales about the origin. A negative scale mirrors both endpoints through the origin, and
        /// length grows by the absolute value of scale.
        /// </summary>
        public void transformViaScale(double scale) {
            this.loc1.x *= scale;
            this.loc1.y *= scale;
            this.loc1.z *= scale;
            this.loc2.x *= scale;
            this.loc2.y *= scale;
            this.loc2.z *= scale;
            this.updateCached();
        }

        public void transformViaScale(double scale, MathVec3 anchor) {
            // Each endpoint moves along the line from anchor, so anchor is the one point that
            // stays fixed. For example, with anchor (1,0,0) and scale 2, (2,0,0) becomes (3,0,0).
            this.loc1.x = (this.loc1.x - anchor.x) * scale + anchor.x;
            this.loc1.y = (this.loc1.y - anchor.y) * scale + anchor.y;
            this.loc1.z = (this.loc1.z - anchor.z) * scale + anchor.z;
            this.loc2.x = (this.loc2.x - anchor.x) * scale + anchor.x;
            this.loc2.y = (this.loc2.y - anchor.y) * scale + anchor.y;
            this.loc2.z = (this.loc2.z - anchor.z) * scale + anchor.z;
            this.updateCached();
        }

        /// <summary>
        /// Translation keeps the length the same, but the ray still has to move, so the cache is
        /// refreshed.
        /// </summary>
        public void transformViaOffset(MathVec3 offset) {
            this.loc1.x += offset.x;
            this.loc1.y += offset.y;
            this.loc1.z += offset.z;
            this.loc2.x += offset.x;
            this.loc2.y += offset.y;
            this.loc2.z += offset.z;
            this.updateCached();
        }

        public void transformViaOffset(double offsetX, double offsetY, double offsetZ) {
            this.loc1.x += offsetX;
            this.loc1.y += offsetY;
            this.loc1.z += offsetZ;
            this.loc2.x += offsetX;
            this.loc2.y += offsetY;
            this.loc2.z += offsetZ;
            this.updateCached();
        }

        /// <summary>
        /// Restores the invariant that the cached lengths and lineRay match loc1 and loc2, and is
        /// called at the end of every transform.
        /// </summary>
        private void updateCached() {
            this.lengthSquared = this.loc1.distanceSquared(this.loc2);
            this.length = Math.Sqrt(this.lengthSquared);
            this.lineRay.set(this.loc1, this.loc2);
        }
    }
}
