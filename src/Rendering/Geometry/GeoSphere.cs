/*
 * Holds a sphere as a mutable center and radius, and answers three kinds of query about it:
 * boolean intersects tests, GeoContain results (contains, intersects, disjoint) from the contains
 * tests, and a GeoPlaneSect side result for planes. Several tests hand the work to the other
 * shape's own sphere test. Most distance checks compare squared values against the squared radius,
 * so they need no square root. Containment of boxes, frustums and circles samples their points
 * through containsVector and falls back to an intersection test when every sample is outside. The
 * createFrom, merge and transform methods overwrite center and radius in place, and the GeoRay and
 * GeoRaySect arguments are caller-supplied objects that the line tests fill in.
 */
using System;
using Rendering.Mathe;

namespace Rendering.Geometry
{
    public class GeoSphere
    {

        /// <summary>
        /// Static form that needs no GeoSphere. The ray's intersectsSphere fills lineRaySect with
        /// entry and exit distances along the ray, and these are compared with the segment length.
        /// A negative entry means the ray starts past the entry point, and a negative exit as well
        /// puts the whole sphere behind the start. Example: entry -1, exit 2, length 5 gives
        /// intersects because the segment runs past the exit; length 1 gives contains.
        /// </summary>
        public static GeoContain containsLine(MathVec3 sphereCenter, double sphereRadius, GeoLine line, GeoRaySect lineRaySect)
        {
            if (!line.lineRay.intersectsSphere(sphereCenter, sphereRadius, lineRaySect))
            {
                return GeoContain.disjoint;
            }
            else if (lineRaySect.distanceToEntry < 0)
            {
                if (lineRaySect.distanceToExit < 0)
                {
                    return GeoContain.disjoint;
                }
                else if (line.length >= lineRaySect.distanceToExit)
                {
                    return GeoContain.intersects;
                }
                else
                {
                    return GeoContain.contains;
                }
            }
            else if (line.length >= lineRaySect.distanceToEntry)
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        /// <summary>
        /// First overwrites the caller's lineRay with the two vertices, then follows the GeoLine
        /// form. The squared segment length is compared with a squared distance, which keeps the
        /// order because that distance is non-negative in each branch that uses it: the exit in the
        /// first, the entry in the second.
        /// </summary>
        public static GeoContain containsLine(MathVec3 sphereCenter, double sphereRadius, MathVec3 vertex1, MathVec3 vertex2, GeoRay lineRay, GeoRaySect lineRaySect)
        {
            lineRay.set(vertex1, vertex2);
            if (!lineRay.intersectsSphere(sphereCenter, sphereRadius, lineRaySect))
            {
                return GeoContain.disjoint;
            }
            else if (lineRaySect.distanceToEntry < 0)
            {
                if (lineRaySect.distanceToExit < 0)
                {
                    return GeoContain.disjoint;
                }
                else if (vertex1.distanceSquared(vertex2) >= lineRaySect.distanceToExit * lineRaySect.distanceToExit)
                {
                    return GeoContain.intersects;
                }
                else
                {
                    return GeoContain.contains;
                }
            }
            else if (vertex1.distanceSquared(vertex2) >= lineRaySect.distanceToEntry * lineRaySect.distanceToEntry)
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        public GeoSphere()
        {
            center = new MathVec3();
            radius = 0.0f;
        }

        public GeoSphere(GeoSphere target)
        {
            // The field gets a new MathVec3 built from the other center, so the two spheres never
            // share one center object.
            center = new MathVec3(target.center);
            radius = target.radius;
        }

        public GeoSphere(MathVec3 center, double radius)
        {
            // A new MathVec3 is built from the argument; the caller's reference is not stored.
            this.center = new MathVec3(center);
            this.radius = radius;
        }

        public GeoSphere(double centerX, double centerY, double centerZ, double radius)
        {
            this.center = new MathVec3(centerX, centerY, centerZ);
            this.radius = radius;
        }

        /// <summary>
        /// After this, every method that reads center throws a NullReferenceException, so the
        /// sphere must not be used again.
        /// </summary>
        public void dispose()
        {
            if (center != null) { center = null; }
        }

        public void set(MathVec3 center, double radius)
        {
            this.center.copy(center);
            this.radius = radius;
        }

        /// <summary>
        /// Writes into the existing center object rather than replacing it, so any code holding
        /// that reference sees the new values.
        /// </summary>
        public void set(double centerX, double centerY, double centerZ, double radius)
        {
            this.center.x = centerX;
            this.center.y = centerY;
            this.center.z = centerZ;
            this.radius = radius;
        }

        public void copy(GeoSphere target)
        {
            center.copy(target.center);
            radius = target.radius;
        }

        public bool isSameAs(GeoSphere target)
        {
            // The radius must match exactly; no tolerance is applied to it.
            return center.isSameAs(target.center) && radius == target.radius;
        }

        /// <summary>
        /// Grows this sphere in place so it encloses both itself and the given sphere, working
        /// along the line between the two centers.
        /// </summary>
        public void merge(GeoSphere sphere)
        {
            MathVec3 difference = new MathVec3(sphere.center);
            difference.subtract(center);
            double num = difference.length();
            // Containment is only possible when the spheres overlap. The first inner check returns
            // when this sphere already encloses the other, and the second adopts the other sphere
            // when it encloses this one.
            if (num <= radius + sphere.radius)
            {
                if (num <= radius - sphere.radius)
                {
                    return;
                }
                if (num <= sphere.radius - radius)
                {
                    copy(sphere);
                    return;
                }
            }
            // Whenever a non-negative-radius pair reaches this point, val ends up as sphere.radius
            // and val2 as radius + num, so the new radius is half of the span radius + num +
            // sphere.radius. A zero center distance is always caught by one of the two returns
            // above, so the division below never sees zero.
            double val = radius - num;
            if (sphere.radius > val)
            {
                val = sphere.radius;
            }
            double val2 = radius + num;
            if (sphere.radius > val2)
            {
                val2 = sphere.radius;
            }
            // Scale shrinks difference to length (num + sphere.radius - radius) / 2, which is the
            // shift of the center toward the other sphere. Example: this sphere at the origin with
            // radius 1 and the other at (4,0,0) with radius 1 give val 1, val2 5, scale -0.5, new
            // center (2,0,0) and radius 3.
            double scale = (val - val2) / (2.0 * difference.length());
            difference.x += difference.x * scale;
            difference.y += difference.y * scale;
            difference.z += difference.z * scale;
            center.add(difference);
            radius = (val + val2) / 2.0;
        }

        public void merge(GeoSphere sphere1, GeoSphere sphere2)
        {
            // Whatever this sphere held before is discarded.
            copy(sphere1);
            merge(sphere2);
        }

        /// <summary>
        /// Grows the sphere just enough to reach a point that lies outside it; points inside or on
        /// the surface leave it unchanged.
        /// </summary>
        public void mergePoint(MathVec3 point)
        {
            MathVec3 temp1 = new MathVec3();
            MathVec3 temp2 = new MathVec3();
            MathVec3 temp3 = new MathVec3();
            double num = radius * radius;
            temp1.subtract(point, center);
            double num2 = temp1.lengthSquared();
            if (num2 > num)
            {
                double sqrt = Math.Sqrt(num2);
                // temp3 is the surface point on the side opposite the new point, and the new
                // sphere spans from there to the point. Example: center at the origin, radius 1,
                // point (3,0,0) gives temp3 (-1,0,0), center (1,0,0) and radius 2.
                temp2.divide(temp1, sqrt);
                temp2.multiply(radius);
                temp3.subtract(center, temp2);
                center.add(temp3, point);
                center.divide(2.0);
                radius = point.distance(center);
                num = radius * radius;
            }
        }

        public bool intersectsBox(GeoBox box)
        {
            return box.intersectsSphere(this);
        }

        /// <summary>
        /// A capsule distance exactly equal to the radius counts as touching and returns true.
        /// </summary>
        public bool intersectsCapsule(GeoCapsule capsule)
        {
            return capsule.vectorDistance(center) <= radius;
        }

        public bool intersectsFrustum(GeoFrustum frustum)
        {
            return frustum.intersectsSphere(this);
        }

        /// <summary>
        /// The sign of plane.vectorDistance picks the side. Example with radius 2: distance 3 gives
        /// front, -2.5 gives back, and 2 (tangent) gives intersecting.
        /// </summary>
        public GeoPlaneSect intersectsPlane(GeoPlane plane)
        {
            double num = plane.vectorDistance(center);
            if (num > radius)
            {
                return GeoPlaneSect.front;
            }
            else if (num < -radius)
            {
                return GeoPlaneSect.back;
            }
            return GeoPlaneSect.intersecting;
        }

        public GeoPlaneSect intersectsPlane(MathVec3 planeNormal, double planeDistance)
        {
            // Same rule as the GeoPlane overload, using a bare normal and distance.
            double num = GeoPlane.vectorDistance(planeNormal, planeDistance, center);
            if (num > radius)
            {
                return GeoPlaneSect.front;
            }
            else if (num < -radius)
            {
                return GeoPlaneSect.back;
            }
            return GeoPlaneSect.intersecting;
        }

        public bool intersectsSphere(GeoSphere sphere)
        {
            // Touching spheres count. Example: radii 1 and 2 with centers 3 apart give 9 <= 9, so
            // the result is true.
            return center.distanceSquared(sphere.center) <= (sphere.radius + radius) * (sphere.radius + radius);
        }

        public bool intersectsSphere(MathVec3 sphereCenter, double sphereRadius)
        {
            return center.distanceSquared(sphereCenter) <= (sphereRadius + radius) * (sphereRadius + radius);
        }

        public bool intersectsCylinder(GeoCylinder cylinder)
        {
            return cylinder.intersectsSphere(this);
        }

        public bool intersectsTriangle(GeoTriangle triangle)
        {
            MathVec3 temp = new MathVec3();
            // temp receives the point that triangle.vectorIntersection produces for the center,
            // and the test passes when that point is within the radius. A new MathVec3 is
            // allocated on each call.
            triangle.vectorIntersection(center, temp);
            return temp.distanceSquared(center) <= (radius * radius);
        }

        public bool intersectsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3)
        {
            MathVec3 temp = new MathVec3();
            GeoTriangle.vectorIntersection(vertex1, vertex2, vertex3, center, temp);
            return temp.distanceSquared(center) <= (radius * radius);
        }

        public bool intersectsCircle(GeoCircle circle)
        {
            return circle.intersectsSphere(this);
        }

        public bool intersectsVector(MathVec3 point)
        {
            // A point exactly on the surface returns true.
            return center.distanceSquared(point) <= radius * radius;
        }

        /// <summary>
        /// Corner indices run from 0 to 7 here, so all eight corners are tested before the sphere
        /// is reported as containing the box.
        /// </summary>
        public GeoContain containsBox(GeoBox box)
        {
            bool containsAll = true;
            MathVec3 temp = new MathVec3();
            for (int i = 0; i < 8; i++)
            {
                box.getCorner(temp, i);
                // A corner exactly on the surface gets intersects from containsVector and still
                // counts as inside here, because only disjoint breaks the loop.
                if (containsVector(temp) == GeoContain.disjoint)
                {
                    containsAll = false;
                    break;
                }
            }
            if (containsAll)
            {
                return GeoContain.contains;
            }

            // Adds the squared gap along each axis where the center lies outside the box's range;
            // axes where the center is between min and max add nothing. Example: box
            // (0,0,0)-(2,2,2) and center (3,1,4) give 1 + 0 + 4 = 5, so a radius of at least √5
            // yields intersects.
            double num = 0.0f;
            if (center.x < box.min.x)
            {
                num += (center.x - box.min.x) * (center.x - box.min.x);
            }
            else if (center.x > box.max.x)
            {
                num += (center.x - box.max.x) * (center.x - box.max.x);
            }
            if (center.y < box.min.y)
            {
                num += (center.y - box.min.y) * (center.y - box.min.y);
            }
            else if (center.y > box.max.y)
            {
                num += (center.y - box.max.y) * (center.y - box.max.y);
            }
            if (center.z < box.min.z)
            {
                num += (center.z - box.min.z) * (center.z - box.min.z);
            }
            else if (center.z > box.max.z)
            {
                num += (center.z - box.max.z) * (center.z - box.max.z);
            }
            if (num <= radius * radius)
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        public GeoContain containsCapsule(GeoCapsule capsule)
        {
            // A zero-length capsule is judged by its first end sphere alone.
            if (capsule.length == 0)
            {
                return containsSphere(capsule.endSphere1);
            }
            // If either end sphere straddles this sphere's surface the capsule does too. Both end
            // spheres inside gives contains, and exactly one inside gives intersects.
            GeoContain contain = containsSphere(capsule.endSphere1);
            if (contain == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            GeoContain contain2 = containsSphere(capsule.endSphere2);
            if (contain2 == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            if (contain == GeoContain.contains && contain2 == GeoContain.contains)
            {
                return GeoContain.contains;
            }
            if (contain == GeoContain.contains || contain2 == GeoContain.contains)
            {
                return GeoContain.intersects;
            }
            else
            {
                // Neither end sphere touches here. The center is projected onto the axis ray, and
                // the projection counts as lying between the ends only when it is within length of
                // both loc1 and loc2.
                MathVec3 temp = new MathVec3();
                capsule.axisRay.vectorIntersection(center, temp);
                double num = capsule.length * capsule.length;
                if (temp.distanceSquared(capsule.loc1) <= num && temp.distanceSquared(capsule.loc2) <= num)
                {
                    // Such a projection then gives intersects only if it lies within this sphere's
                    // radius of the center.
                    if (temp.distanceSquared(center) <= radius * radius)
                    {
                        return GeoContain.intersects;
                    }
                    return GeoContain.disjoint;
                }
                return GeoContain.disjoint;
            }
        }

        public GeoContain containsCylinder(GeoCylinder cylinder, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            // A zero-length cylinder is judged by its first end circle alone; the worker objects
            // are passed on to containsCircle.
            if (cylinder.length == 0)
            {
                return containsCircle(cylinder.endCircle1, workerRay, workerRaySect);
            }
            GeoContain contain = containsCircle(cylinder.endCircle1, workerRay, workerRaySect);
            if (contain == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            GeoContain contain2 = containsCircle(cylinder.endCircle2, workerRay, workerRaySect);
            if (contain2 == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            if (contain == GeoContain.contains && contain2 == GeoContain.contains)
            {
                return GeoContain.contains;
            }
            if (contain == GeoContain.contains || contain2 == GeoContain.contains)
            {
                return GeoContain.intersects;
            }
            // Reached only when both end circles are disjoint, so intersectsCylinder alone decides
            // between disjoint and intersects.
            if (!intersectsCylinder(cylinder))
            {
                return GeoContain.disjoint;
            }
            return GeoContain.intersects;
        }

        public GeoContain containsFrustum(GeoFrustum frustum)
        {
            // The corners must be built before they are read below.
            frustum.createCorners();
            // siteInFirst becomes true once any corner is inside or on the sphere, and
            // siteInSecond stays true only while every corner so far is. A mix of inside and
            // outside corners returns intersects at once.
            bool siteInFirst = false;
            bool siteInSecond = true;
            for (int i = 0; i < 8; i++)
            {
                if (containsVector(frustum.corners[i]) == GeoContain.disjoint)
                {
                    if (siteInFirst)
                    {
                        return GeoContain.intersects;
                    }
                    siteInSecond = false;
                }
                else
                {
                    if (!siteInSecond)
                    {
                        return GeoContain.intersects;
                    }
                    siteInFirst = true;
                }
            }
            if (siteInSecond)
            {
                return GeoContain.contains;
            }
            // Every corner is outside, yet the frustum can still cross the sphere, so its own
            // sphere test decides.
            if (frustum.intersectsSphere(this))
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        public GeoContain containsSphere(GeoSphere sphere)
        {
            // Example: radius 5 at the origin against radius 2 at (2,0,0) gives 4 <= 9, so
            // contains; at (4,0,0) it gives 16 > 9 but not > 49, so intersects. A smaller sphere
            // can never contain a larger one.
            double num = center.distanceSquared(sphere.center);
            if (num > (radius + sphere.radius) * (radius + sphere.radius))
            {
                return GeoContain.disjoint;
            }
            else if (radius >= sphere.radius && num <= (radius - sphere.radius) * (radius - sphere.radius))
            {
                return GeoContain.contains;
            }
            return GeoContain.intersects;
        }

        public GeoContain containsSphere(MathVec3 sphereCenter, double sphereRadius)
        {
            // Same rule as the GeoSphere overload, for a bare center and radius.
            double num = center.distanceSquared(sphereCenter);
            if (num > (radius + sphereRadius) * (radius + sphereRadius))
            {
                return GeoContain.disjoint;
            }
            else if (radius >= sphereRadius && num <= (radius - sphereRadius) * (radius - sphereRadius))
            {
                return GeoContain.contains;
            }
            return GeoContain.intersects;
        }

        public GeoContain containsCircle(GeoCircle circle, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            // Sixteen sample points from createPoints are tested in the same mixed-site way as the
            // frustum corners.
            circle.createPoints();
            bool siteInFirst = false;
            bool siteInSecond = true;
            for (int i = 0; i < 16; i++)
            {
                if (containsVector(circle.points[i]) == GeoContain.disjoint)
                {
                    if (siteInFirst)
                    {
                        return GeoContain.intersects;
                    }
                    siteInSecond = false;
                }
                else
                {
                    if (!siteInSecond)
                    {
                        return GeoContain.intersects;
                    }
                    siteInFirst = true;
                }
            }
            if (siteInSecond)
            {
                return GeoContain.contains;
            }
            // All samples are outside, so intersectsCircle decides between intersects and
            // disjoint.
            if (intersectsCircle(circle))
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        public GeoContain containsLine(GeoLine line, GeoRaySect lineRaySect)
        {
            // Same entry and exit rules as the static form, using this sphere's center and radius.
            if (!line.lineRay.intersectsSphere(this, lineRaySect))
            {
                return GeoContain.disjoint;
            }
            else if (lineRaySect.distanceToEntry < 0)
            {
                if (lineRaySect.distanceToExit < 0)
                {
                    return GeoContain.disjoint;
                }
                else if (line.length >= lineRaySect.distanceToExit)
                {
                    return GeoContain.intersects;
                }
                else
                {
                    return GeoContain.contains;
                }
            }
            else if (line.length >= lineRaySect.distanceToEntry)
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        public GeoContain containsLine(MathVec3 vertex1, MathVec3 vertex2, GeoRay lineRay, GeoRaySect lineRaySect)
        {
            // The caller's lineRay is overwritten with the two vertices, and squared lengths are
            // compared as in the static vertex form.
            lineRay.set(vertex1, vertex2);
            if (!lineRay.intersectsSphere(this, lineRaySect))
            {
                return GeoContain.disjoint;
            }
            else if (lineRaySect.distanceToEntry < 0)
            {
                if (lineRaySect.distanceToExit < 0)
                {
                    return GeoContain.disjoint;
                }
                else if (vertex1.distanceSquared(vertex2) >= lineRaySect.distanceToExit * lineRaySect.distanceToExit)
                {
                    return GeoContain.intersects;
                }
                else
                {
                    return GeoContain.contains;
                }
            }
            else if (vertex1.distanceSquared(vertex2) >= lineRaySect.distanceToEntry * lineRaySect.distanceToEntry)
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        public GeoContain containsTriangle(GeoTriangle triangle)
        {
            return containsTriangle(triangle.loc1, triangle.loc2, triangle.loc3);
        }

        public GeoContain containsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3)
        {
            // Containment needs all three vertices strictly inside. A vertex exactly on the
            // surface gets intersects from containsVector and prevents contains here, unlike
            // containsBox.
            GeoContain contain1 = containsVector(vertex1);
            GeoContain contain2 = containsVector(vertex2);
            GeoContain contain3 = containsVector(vertex3);
            if (contain1 == GeoContain.contains && contain2 == GeoContain.contains && contain3 == GeoContain.contains)
            {
                return GeoContain.contains;
            }
            // Otherwise intersectsTriangle alone decides between intersects and disjoint.
            if (intersectsTriangle(vertex1, vertex2, vertex3))
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        public GeoContain containsVector(MathVec3 location)
        {
            // Example with radius 2: a point at distance 1 gives contains, at exactly 2 gives
            // intersects, and at 3 gives disjoint.
            double num = radius * radius;
            double num2 = location.distanceSquared(center);
            if (num2 > num)
            {
                return GeoContain.disjoint;
            }
            else if (num2 < num)
            {
                return GeoContain.contains;
            }
            return GeoContain.intersects;
        }

        public double vectorDistance(MathVec3 point)
        {
            // Signed distance, negative inside. Example: center at the origin, radius 2, point
            // (5,0,0) gives 3.
            return center.distance(point) - radius;
        }

        /// <summary>
        /// Writes the surface point along the line from the center toward the point into result,
        /// and returns the same signed distance as vectorDistance. Example: radius 2 at the origin
        /// and point (0,4,0) give (0,2,0) and return 2.
        /// </summary>
        public double vectorIntersection(MathVec3 point, MathVec3 result)
        {
            double num = center.distance(point);
            // When the point is the center the direction is undefined, so the fixed vector
            // (radius, 0, 0) is written instead.
            if (num == 0)
            {
                result.set(radius, 0, 0);
            }
            else
            {
                double num2 = radius / num;
                result.x = center.x + (point.x - center.x) * num2;
                result.y = center.y + (point.y - center.y) * num2;
                result.z = center.z + (point.z - center.z) * num2;
            }
            return num - radius;
        }

        public void createFromBox(GeoBox box)
        {
            // Example: box (0,0,0)-(2,2,2) gives center (1,1,1) and radius √3.
            box.getCenter(center);
            radius = center.distance(box.max);
        }

        public void createFromCapsule(GeoCapsule capsule)
        {
            // Example: ends (0,0,0) and (0,4,0) with length 4 and radius 1 give center (0,2,0) and
            // radius 3.
            center.add(capsule.loc1, capsule.loc2);
            center.multiply(0.5f);
            radius = (capsule.length * 0.5) + capsule.radius;
        }

        public void createFromFrustum(GeoFrustum frustum)
        {
            // Reads the corner array as it stands without calling createCorners, so the corners
            // must already be current.
            createFromPoints(frustum.corners, 0, 8);
        }

        public void createFromPoints(MathVec3[] points, int startIndex, int numPoints)
        {
            // A zero or negative count leaves center and radius unchanged.
            if (numPoints <= 0)
            {
                return;
            }
            MathVec3 minXPoint = new MathVec3(points[startIndex]);
            // The max trackers start at the first point itself, like the min trackers. The loop
            // begins at the second point.
            MathVec3 maxXPoint = new MathVec3(minXPoint);
            MathVec3 minYPoint = new MathVec3(minXPoint);
            MathVec3 maxYPoint = new MathVec3(minXPoint);
            MathVec3 minZPoint = new MathVec3(minXPoint);
            MathVec3 maxZPoint = new MathVec3(minXPoint);
            // Whole points are tracked rather than single coordinates, so each chosen extreme is
            // an actual input point.
            for (int i = startIndex + 1; i < startIndex + numPoints; i++)
            {
                if (points[i].x < minXPoint.x)
                {
                    minXPoint.copy(points[i]);
                }
                if (points[i].x > maxXPoint.x)
                {
                    maxXPoint.copy(points[i]);
                }
                if (points[i].y < minYPoint.y)
                {
                    minYPoint.copy(points[i]);
                }
                if (points[i].y > maxYPoint.y)
                {
                    maxYPoint.copy(points[i]);
                }
                if (points[i].z < minZPoint.z)
                {
                    minZPoint.copy(points[i]);
                }
                if (points[i].z > maxZPoint.z)
                {
                    maxZPoint.copy(points[i]);
                }
            }
            // The pair of extremes farthest apart becomes the first diameter. The strict
            // comparisons mean ties fall back to the X pair.
            double temp1 = maxXPoint.distanceSquared(minXPoint);
            double temp2 = maxYPoint.distanceSquared(minYPoint);
            double temp3 = maxZPoint.distanceSquared(minZPoint);
            MathVec3 minPoint = new MathVec3(minXPoint);
            MathVec3 maxPoint = new MathVec3(maxXPoint);
            if (temp2 > temp1 && temp2 > temp3)
            {
                maxPoint.copy(maxYPoint);
                minPoint.copy(minYPoint);
            }
            if (temp3 > temp1 && temp3 > temp2)
            {
                maxPoint.copy(maxZPoint);
                minPoint.copy(minZPoint);
            }
            center.copy(minPoint);
            center.add(maxPoint);
            center.x /= 2.0;
            center.y /= 2.0;
            center.z /= 2.0;
            radius = maxPoint.distance(center);
            MathVec3 temp4 = new MathVec3();
            MathVec3 temp5 = new MathVec3();
            MathVec3 temp6 = new MathVec3();
            double temp7 = radius * radius;
            // The second pass visits every point and grows the sphere around any outside point as
            // mergePoint does. Example: (0,0,0), (4,0,0), (2,3,0) start at center (2,0,0) with
            // radius 2, and (2,3,0) then moves the center to (2,0.5,0) with radius 2.5.
            for (int i = startIndex; i < startIndex + numPoints; i++)
            {
                temp4.subtract(points[i], center);
                double temp8 = temp4.lengthSquared();
                if (temp8 > temp7)
                {
                    double temp9 = Math.Sqrt(temp8);
                    temp5.divide(temp4, temp9);
                    temp5.multiply(radius);
                    temp6.subtract(center, temp5);
                    center.add(temp6, points[i]);
                    center.divide(2.0);
                    radius = points[i].distance(center);
                    temp7 = radius * radius;
                }
            }
        }

        public void transformViaMatrix4(MathMat4 matrix)
        {
            // The center is transformed by the full matrix.
            matrix.multiplyVector3(center);
            // The radius is scaled by the largest length among the element groups 0–2, 4–6 and
            // 8–10, so non-uniform scaling still leaves the result enclosing the transformed
            // sphere. Example: a diagonal scale of (2,3,1) multiplies the radius by 3.
            double temp1 = matrix.matrix[0] * matrix.matrix[0] + matrix.matrix[1] * matrix.matrix[1] + matrix.matrix[2] * matrix.matrix[2];
            double temp2 = matrix.matrix[4] * matrix.matrix[4] + matrix.matrix[5] * matrix.matrix[5] + matrix.matrix[6] * matrix.matrix[6];
            double temp3 = matrix.matrix[8] * matrix.matrix[8] + matrix.matrix[9] * matrix.matrix[9] + matrix.matrix[10] * matrix.matrix[10];
            radius = radius * Math.Sqrt(Math.Max(temp1, Math.Max(temp2, temp3)));
        }

        public void transformViaMatrix3(MathMat3 matrix)
        {
            // Only the center is transformed; the radius is left as it was.
            matrix.multiplyVector3(center);
        }
        
        public void transformViaQuat(MathQuat quat)
        {
            // Rotates the center about the origin, leaving the radius unchanged.
            quat.rotateVector(center);
        }

        public void transformViaQuat(MathQuat quat, MathVec3 anchor)
        {
            // Shifting by the anchor before and after makes the rotation pivot about the anchor
            // instead of the origin.
            center.subtract(anchor);
            quat.rotateVector(center);
            center.add(anchor);
        }
        
        public void transformViaScale(double scale)
        {
            // Scales about the origin, so the center moves as well as the radius.
            center.multiply(scale);
            radius *= scale;
        }

        public void transformViaScale(double scale, MathVec3 anchor)
        {
            // The subtract, multiply and add steps make the anchor the fixed point of the scaling.
            center.subtract(anchor);
            center.multiply(scale);
            center.add(anchor);
            radius *= scale;
        }

        public void transformViaOffset(MathVec3 offset)
        {
            center.add(offset);
        }

        public void transformViaOffset(double offsetX, double offsetY, double offsetZ)
        {
            center.x += offsetX;
            center.y += offsetY;
            center.z += offsetZ;
        }

        /// <summary>
        /// Public and mutated in place by set, copy, merge and the transforms; it is null after
        /// dispose.
        /// </summary>
        public MathVec3 center;

        public double radius;
    }
}
