/*
 * Models a cylinder as the segment between two end points with a radius, and answers overlap and
 * containment queries against points and other shapes. Each instance keeps derived state in step
 * with its ends: a cached length, an axis ray from loc1 toward loc2, and one end disc at each end,
 * oriented by that ray's direction. Constructors, set and the transform methods update the ray
 * before the discs, because the discs take their orientation from axisRay.direction. Most tests
 * reduce to vectorDistance, a signed surface distance that containsVector reads as inside when
 * negative, or to the closest points between two axes; several queries hand off to the other
 * shape's method. The workerRay and workerRaySect objects that callers pass in are scratch space,
 * and calls here overwrite them.
 */
using Rendering.Mathe;
using System;

namespace Rendering.Geometry
{
    /// <summary>
    /// Mutators keep these in step: length is the distance between loc1 and loc2, axisRay starts at
    /// loc1 and points toward loc2, and endCircle1 and endCircle2 are built at loc1 and loc2 with
    /// radius. Code that writes the public fields directly must restore this itself.
    /// </summary>
    public class GeoCylinder
    {

        /// <summary>
        /// The default is a radius-1 cylinder from the origin to (1,0,0), so a length of 1 matches
        /// its ends. Only this constructor passes false as the ray's third argument. endCircle1
        /// gets an extra true that endCircle2 does not, here and wherever the discs are built.
        /// </summary>
        public GeoCylinder()
        {
            loc1 = new MathVec3();
            loc2 = new MathVec3(1.0, 0.0, 0.0);
            radius = 1.0;
            length = 1.0;
            axisRay = new GeoRay(loc1, loc2, false);
            endCircle1 = new GeoCircle(loc1, axisRay.direction, radius, true);
            endCircle2 = new GeoCircle(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Builds a new vector, disc and ray from each of the target's. length is copied, not
        /// recomputed.
        /// </summary>
        public GeoCylinder(GeoCylinder target)
        {
            loc1 = new MathVec3(target.loc1);
            loc2 = new MathVec3(target.loc2);
            radius = target.radius;
            length = target.length;
            endCircle1 = new GeoCircle(target.endCircle1);
            endCircle2 = new GeoCircle(target.endCircle2);
            axisRay = new GeoRay(target.axisRay);
        }

        /// <summary>
        /// New vectors are built from loc1 and loc2. If the ends coincide, length is 0 and the
        /// queries treat the cylinder as the flat disc endCircle1.
        /// </summary>
        public GeoCylinder(MathVec3 loc1, MathVec3 loc2, double radius)
        {
            this.loc1 = new MathVec3(loc1);
            this.loc2 = new MathVec3(loc2);
            this.radius = radius;
            length = loc1.distance(loc2);
            axisRay = new GeoRay(loc1, loc2);
            endCircle1 = new GeoCircle(loc1, axisRay.direction, radius, true);
            endCircle2 = new GeoCircle(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Same as the vector constructor, but takes the end coordinates directly.
        /// </summary>
        public GeoCylinder(double locX1, double locY1, double locZ1, double locX2, double locY2, double locZ2, double radius)
        {
            loc1 = new MathVec3(locX1, locY1, locZ1);
            loc2 = new MathVec3(locX2, locY2, locZ2);
            this.radius = radius;
            length = loc1.distance(loc2);
            axisRay = new GeoRay(loc1, loc2);
            endCircle1 = new GeoCircle(loc1, axisRay.direction, radius, true);
            endCircle2 = new GeoCircle(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Calls dispose on the ray and discs and drops every reference. Other methods dereference
        /// these fields, so the object cannot be queried afterwards. The null checks make a second
        /// call do nothing.
        /// </summary>
        public void dispose()
        {
            if (loc1 != null)
            {
                loc1 = null;
            }
            if (loc2 != null)
            {
                loc2 = null;
            }
            if (axisRay != null)
            {
                axisRay.dispose();
                axisRay = null;
            }
            if (endCircle1 != null)
            {
                endCircle1.dispose();
                endCircle1 = null;
            }
            if (endCircle2 != null)
            {
                endCircle2.dispose();
                endCircle2 = null;
            }
        }

        /// <summary>
        /// Reuses the existing objects instead of allocating new ones. The ray must be set before
        /// the discs, since both discs read axisRay.direction.
        /// </summary>
        public void set(MathVec3 loc1, MathVec3 loc2, double radius)
        {
            this.loc1.copy(loc1);
            this.loc2.copy(loc2);
            this.radius = radius;
            length = loc1.distance(loc2);
            axisRay.set(loc1, loc2);
            endCircle1.set(loc1, axisRay.direction, radius, true);
            endCircle2.set(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Same as the vector overload, with coordinates written into the existing end vectors.
        /// </summary>
        public void set(double locX1, double locY1, double locZ1, double locX2, double locY2, double locZ2, double radius)
        {
            loc1.set(locX1, locY1, locZ1);
            loc2.set(locX2, locY2, locZ2);
            this.radius = radius;
            length = loc1.distance(loc2);
            axisRay.set(loc1, loc2);
            endCircle1.set(loc1, axisRay.direction, radius, true);
            endCircle2.set(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Changes only the radius, writing it straight into each disc's sphere.radius instead of
        /// calling set. The ends, length and axis stay as they are.
        /// </summary>
        public void setRadius(double radius)
        {
            this.radius = radius;
            endCircle1.sphere.radius = radius;
            endCircle2.sphere.radius = radius;
        }

        /// <summary>
        /// Copies field by field into this instance's existing objects, so its references stay the
        /// same and the target is left unchanged.
        /// </summary>
        public void copy(GeoCylinder target)
        {
            loc1.copy(target.loc1);
            loc2.copy(target.loc2);
            radius = target.radius;
            length = target.length;
            endCircle1.copy(target.endCircle1);
            endCircle2.copy(target.endCircle2);
            axisRay.copy(target.axisRay);
        }

        /// <summary>
        /// Compares only the ends and the radius, since length, ray and discs follow from them. The
        /// radius uses == with no tolerance.
        /// </summary>
        public bool isSameAs(GeoCylinder target)
        {
            return loc1.isSameAs(target.loc1) && loc2.isSameAs(target.loc2) && radius == target.radius;
        }

        /// <summary>
        /// True only when the ends coincide exactly. Most queries then use endCircle1 as a flat
        /// disc.
        /// </summary>
        public bool isCircle()
        {
            return length == 0.0;
        }

        public double getLength()
        {
            return length;
        }

        /// <summary>
        /// Writes the midpoint of the ends into the caller's vector. For example, ends (0,0,0) and
        /// (4,2,0) give (2,1,0).
        /// </summary>
        public void getCenter(MathVec3 center)
        {
            center.x = (loc1.x + loc2.x) / 2.0;
            center.y = (loc1.y + loc2.y) / 2.0;
            center.z = (loc1.z + loc2.z) / 2.0;
        }

        /// <summary>
        /// Delegates to the box's cylinder test, passing the scratch ray and section through.
        /// </summary>
        public bool intersectsBox(GeoBox box, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return box.intersectsCylinder(this, workerRay, workerRaySect);
        }

        /// <summary>
        /// Finds the closest points between the two axes and checks whether each lies within its
        /// own segment. Where one lies past an end, the matching end disc or end sphere decides.
        /// </summary>
        public bool intersectsCapsule(GeoCapsule capsule, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            // A zero-length cylinder is just its end disc.
            if (length == 0.0)
            {
                return capsule.intersectsCircle(endCircle1, workerRay, workerRaySect);
            }
            // A zero-length capsule is a single sphere.
            if (capsule.length == 0.0)
            {
                return intersectsSphere(capsule.endSphere1);
            }
            // intersectsRay fills vec with the point on this axis and vec2 with the point on the
            // capsule's axis.
            MathVec3 vec = new MathVec3();
            MathVec3 vec2 = new MathVec3();
            // When intersectsRay reports no closest-point pair, fall back to the ends: the
            // capsule's spheres against this cylinder, and this cylinder's discs against the
            // capsule.
            if (!axisRay.intersectsRay(capsule.axisRay, vec, vec2))
            {
                return intersectsSphere(capsule.endSphere1) || intersectsSphere(capsule.endSphere2) || capsule.intersectsCircle(endCircle1, workerRay, workerRaySect) || capsule.intersectsCircle(endCircle2, workerRay, workerRaySect);
            }
            // If the closest points are farther apart than the two radii added together, the
            // shapes cannot touch.
            double num = radius + capsule.radius;
            if (vec.distanceSquared(vec2) > num * num)
            {
                return false;
            }
            // result stays true only if both closest points lie within their segments. A failing
            // end check sets it false; a passing end check returns true at once.
            bool result = true;
            double num2 = vec.distanceSquared(loc1);
            double num3 = vec.distanceSquared(loc2);
            double num4;
            // Squared distances to each end show whether vec lies past an end. With length 4 and
            // vec 1 unit before loc1, num2 is 1 and num3 is 25; 25 > 16 puts vec beyond loc1, so
            // endCircle1 is tested. When num2 is not the smaller, num2 > length² means vec lies
            // beyond loc2.
            if (num2 < num3)
            {
                num4 = num3;
                if (num4 > length * length)
                {
                    if (capsule.intersectsCircle(endCircle1, workerRay, workerRaySect))
                    {
                        return true;
                    }
                    result = false;
                }
            }
            else if (num2 > length * length)
            {
                if (capsule.intersectsCircle(endCircle2, workerRay, workerRaySect))
                {
                    return true;
                }
                result = false;
            }
            // Same segment check on the capsule's axis, with its end spheres instead of discs.
            num2 = vec2.distanceSquared(capsule.loc1);
            num3 = vec2.distanceSquared(capsule.loc2);
            if (num2 < num3)
            {
                num4 = num3;
                if (num4 > capsule.length * capsule.length)
                {
                    if (intersectsSphere(capsule.endSphere1))
                    {
                        return true;
                    }
                    result = false;
                }
            }
            else if (num2 > capsule.length * capsule.length)
            {
                if (intersectsSphere(capsule.endSphere2))
                {
                    return true;
                }
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Same closest-point method as intersectsCapsule, with the other cylinder's end discs in
        /// place of the capsule's end spheres. Each side's discs are tested with the other
        /// cylinder's intersectsCircle.
        /// </summary>
        public bool intersectsCylinder(GeoCylinder cylinder, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            if (length == 0.0)
            {
                return cylinder.intersectsCircle(endCircle1, workerRay, workerRaySect);
            }
            // If the other cylinder is flat, its disc is tested against this one.
            if (cylinder.length == 0.0)
            {
                return intersectsCircle(cylinder.endCircle1, workerRay, workerRaySect);
            }
            MathVec3 vec = new MathVec3();
            MathVec3 vec2 = new MathVec3();
            // When intersectsRay reports no closest-point pair, each disc of either cylinder is
            // tested against the other cylinder.
            if (!axisRay.intersectsRay(cylinder.axisRay, vec, vec2))
            {
                return intersectsCircle(cylinder.endCircle1, workerRay, workerRaySect) || intersectsCircle(cylinder.endCircle2, workerRay, workerRaySect) || cylinder.intersectsCircle(endCircle1, workerRay, workerRaySect) || cylinder.intersectsCircle(endCircle2, workerRay, workerRaySect);
            }
            // Closest axis points farther apart than the summed radii rule out contact.
            double num = radius + cylinder.radius;
            if (vec.distanceSquared(vec2) > num * num)
            {
                return false;
            }
            bool result = true;
            // vec lies past an end when its squared distance to the far end exceeds length², as in
            // intersectsCapsule.
            double num2 = vec.distanceSquared(loc1);
            double num3 = vec.distanceSquared(loc2);
            double num4;
            if (num2 < num3)
            {
                num4 = num3;
                if (num4 > length * length)
                {
                    if (cylinder.intersectsCircle(endCircle1, workerRay, workerRaySect))
                    {
                        return true;
                    }
                    result = false;
                }
            }
            else if (num2 > length * length)
            {
                if (cylinder.intersectsCircle(endCircle2, workerRay, workerRaySect))
                {
                    return true;
                }
                result = false;
            }
            // Same check on the other cylinder's axis, using its end discs.
            num2 = vec2.distanceSquared(cylinder.loc1);
            num3 = vec2.distanceSquared(cylinder.loc2);
            if (num2 < num3)
            {
                num4 = num3;
                if (num4 > cylinder.length * cylinder.length)
                {
                    if (intersectsCircle(cylinder.endCircle1, workerRay, workerRaySect))
                    {
                        return true;
                    }
                    result = false;
                }
            }
            else if (num2 > cylinder.length * cylinder.length)
            {
                if (intersectsCircle(cylinder.endCircle2, workerRay, workerRaySect))
                {
                    return true;
                }
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Delegates to the frustum's cylinder test.
        /// </summary>
        public bool intersectsFrustum(GeoFrustum frustum, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return frustum.intersectsCylinder(this, workerRay, workerRaySect);
        }

        /// <summary>
        /// Classifies against a plane using only the two end discs. If either disc crosses the
        /// plane, the result is intersecting. If both give the same other value, that value is
        /// returned. If they differ, intersecting is returned, since the side surface joins the two
        /// discs.
        /// </summary>
        public GeoPlaneSect intersectsPlane(GeoPlane target, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            GeoPlaneSect geoPlaneSect = endCircle1.intersectsPlane(target, workerRay, workerRaySect);
            if (geoPlaneSect == GeoPlaneSect.intersecting)
            {
                return geoPlaneSect;
            }
            GeoPlaneSect geoPlaneSect2 = endCircle2.intersectsPlane(target, workerRay, workerRaySect);
            if (geoPlaneSect2 == GeoPlaneSect.intersecting)
            {
                return geoPlaneSect2;
            }
            if (geoPlaneSect == geoPlaneSect2)
            {
                return geoPlaneSect;
            }
            return GeoPlaneSect.intersecting;
        }

        /// <summary>
        /// The sphere overlaps when the signed distance from its center is at most its radius. That
        /// includes any center inside the cylinder, where the distance is negative.
        /// </summary>
        public bool intersectsSphere(GeoSphere sphere)
        {
            return vectorDistance(sphere.center) <= sphere.radius;
        }

        /// <summary>
        /// Same test with the center and radius given separately.
        /// </summary>
        public bool intersectsSphere(MathVec3 spherecenter, double sphereRadius)
        {
            return vectorDistance(spherecenter) <= sphereRadius;
        }

        public bool intersectsTriangle(GeoTriangle triangle, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return intersectsTriangle(triangle.loc1, triangle.loc2, triangle.loc3, workerRay, workerRaySect);
        }

        /// <summary>
        /// Any result but disjoint counts, so a triangle lying wholly inside also intersects.
        /// </summary>
        public bool intersectsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return containsTriangle(vertex1, vertex2, vertex3, workerRay, workerRaySect) != GeoContain.disjoint;
        }

        /// <summary>
        /// Delegates to the circle's cylinder test.
        /// </summary>
        public bool intersectsCircle(GeoCircle circle, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return circle.intersectsCylinder(this, workerRay, workerRaySect);
        }

        /// <summary>
        /// A point counts when its signed distance is zero or negative, meaning on the surface or
        /// inside.
        /// </summary>
        public bool intersectsVector(MathVec3 point)
        {
            return vectorDistance(point) <= 0.0;
        }

        /// <summary>
        /// Classifies the box by its 8 corners. flag records that some corner is in or on the
        /// surface; flag2 that every corner seen so far is. A mix returns intersects as soon as it
        /// appears. All corners in gives contains, since a cylinder is convex. All corners out does
        /// not prove the shapes are apart, because the cylinder can pass between corners, so the
        /// box's own test decides.
        /// </summary>
        public GeoContain containsBox(GeoBox box, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            bool flag = false;
            bool flag2 = true;
            // One scratch vector holds each corner in turn.
            MathVec3 vec = new MathVec3();
            for (int i = 0; i < 8; i++)
            {
                box.getCorner(vec, i);
                if (containsVector(vec) == GeoContain.disjoint)
                {
                    if (flag)
                    {
                        return GeoContain.intersects;
                    }
                    flag2 = false;
                    continue;
                }
                if (!flag2)
                {
                    return GeoContain.intersects;
                }
                flag = true;
            }
            if (flag2)
            {
                return GeoContain.contains;
            }
            if (box.intersectsCylinder(this, workerRay, workerRaySect))
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        /// <summary>
        /// Decides from the capsule's two end spheres. Both inside gives contains, and exactly one
        /// inside gives intersects. If both are outside, the full intersectsCapsule test chooses
        /// between intersects and disjoint.
        /// </summary>
        public GeoContain containsCapsule(GeoCapsule capsule, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            // A flat cylinder has no volume, so the answer can only be disjoint or intersects.
            if (length == 0.0)
            {
                if (!capsule.intersectsCircle(endCircle1, workerRay, workerRaySect))
                {
                    return GeoContain.disjoint;
                }
                return GeoContain.intersects;
            }
            // A zero-length capsule reduces to its sphere.
            if (capsule.length == 0.0)
            {
                return containsSphere(capsule.endSphere1);
            }
            // An end sphere that straddles the surface makes the result intersects immediately.
            GeoContain geoContain = containsSphere(capsule.endSphere1);
            if (geoContain == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            GeoContain geoContain2 = containsSphere(capsule.endSphere2);
            if (geoContain2 == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            if (geoContain == GeoContain.contains && geoContain2 == GeoContain.contains)
            {
                return GeoContain.contains;
            }
            if (geoContain == GeoContain.contains || geoContain2 == GeoContain.contains)
            {
                return GeoContain.intersects;
            }
            if (!intersectsCapsule(capsule, workerRay, workerRaySect))
            {
                return GeoContain.disjoint;
            }
            return GeoContain.intersects;
        }

        /// <summary>
        /// Same scheme as containsCapsule, with the other cylinder's end discs classified by
        /// containsCircle. When neither disc is inside, intersectsCylinder decides.
        /// </summary>
        public GeoContain containsCylinder(GeoCylinder cylinder, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            // A flat cylinder can only touch, not contain.
            if (length == 0.0)
            {
                if (!cylinder.intersectsCircle(endCircle1, workerRay, workerRaySect))
                {
                    return GeoContain.disjoint;
                }
                return GeoContain.intersects;
            }
            // A flat cylinder is classified as its single disc.
            if (cylinder.length == 0.0)
            {
                return containsCircle(cylinder.endCircle1, workerRay, workerRaySect);
            }
            GeoContain geoContain = containsCircle(cylinder.endCircle1, workerRay, workerRaySect);
            if (geoContain == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            GeoContain geoContain2 = containsCircle(cylinder.endCircle2, workerRay, workerRaySect);
            if (geoContain2 == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            if (geoContain == GeoContain.contains && geoContain2 == GeoContain.contains)
            {
                return GeoContain.contains;
            }
            if (geoContain == GeoContain.contains || geoContain2 == GeoContain.contains)
            {
                return GeoContain.intersects;
            }
            if (!intersectsCylinder(cylinder, workerRay, workerRaySect))
            {
                return GeoContain.disjoint;
            }
            return GeoContain.intersects;
        }

        /// <summary>
        /// Same corner scheme as containsBox, over the frustum's 8 corners. createCorners must run
        /// first so that frustum.corners is filled before it is read.
        /// </summary>
        public GeoContain containsFrustum(GeoFrustum frustum, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            frustum.createCorners();
            bool flag = false;
            bool flag2 = true;
            for (int i = 0; i < 8; i++)
            {
                if (containsVector(frustum.corners[i]) == GeoContain.disjoint)
                {
                    if (flag)
                    {
                        return GeoContain.intersects;
                    }
                    flag2 = false;
                    continue;
                }
                if (!flag2)
                {
                    return GeoContain.intersects;
                }
                flag = true;
            }
            if (flag2)
            {
                return GeoContain.contains;
            }
            if (frustum.intersectsCylinder(this, workerRay, workerRaySect))
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        /// <summary>
        /// In the first branch the sphere cannot fit inside, so only disjoint or intersects is
        /// possible. It is taken when the sphere's radius is at least the cylinder's, or its
        /// diameter at least the length. For example, length 3 with a sphere of radius 2 takes it.
        /// </summary>
        public GeoContain containsSphere(GeoSphere sphere)
        {
            if (radius <= sphere.radius || length <= sphere.radius + sphere.radius)
            {
                if (!intersectsSphere(sphere))
                {
                    return GeoContain.disjoint;
                }
                return GeoContain.intersects;
            }
            // vec is the point on the axis nearest the sphere's center, and num2 is the squared
            // distance from the axis.
            MathVec3 vec = new MathVec3();
            axisRay.vectorIntersection(sphere.center, vec);
            double num = radius + sphere.radius;
            double num2 = vec.distanceSquared(sphere.center);
            // Farther from the axis than both radii together means no overlap.
            if (num2 > num * num)
            {
                return GeoContain.disjoint;
            }
            double num3 = vec.distanceSquared(loc1);
            double num4 = vec.distanceSquared(loc2);
            // The sphere lies wholly between the ends when its projection is more than the sphere
            // radius R from each end, so both squared end distances are below (length - R)². With
            // length 10 and R 2 the limit is 64, and a projection 5 from each end (25) passes.
            // contains then also needs the distance from the axis to be below radius - R.
            double num5 = (length - sphere.radius) * (length - sphere.radius);
            if (num3 < num5 && num4 < num5)
            {
                num = radius - sphere.radius;
                if (num2 < num * num)
                {
                    return GeoContain.contains;
                }
                return GeoContain.intersects;
            }
            // A projection between the ends, with the radial overlap already shown, means the
            // sphere touches the side surface.
            num5 = length * length;
            if (num3 < num5 && num4 < num5)
            {
                return GeoContain.intersects;
            }
            // A projection more than R beyond either end is too far along the axis to reach that
            // end. With length 10 and R 2, a projection 13 from loc1 gives 169 > 144.
            num5 = (length + sphere.radius) * (length + sphere.radius);
            if (num3 > num5 || num4 > num5)
            {
                return GeoContain.disjoint;
            }
            // Otherwise the projection lies within R past one end. The end nearer by squared
            // distance decides, using its disc's sphere test.
            if (num3 < num4)
            {
                if (!endCircle1.intersectsSphere(sphere))
                {
                    return GeoContain.disjoint;
                }
                return GeoContain.intersects;
            }
            if (!endCircle2.intersectsSphere(sphere))
            {
                return GeoContain.disjoint;
            }
            return GeoContain.intersects;
        }

        /// <summary>
        /// Same steps as the GeoSphere overload, with the center and radius given separately.
        /// </summary>
        public GeoContain containsSphere(MathVec3 sphereCenter, double sphereRadius)
        {
            if (radius <= sphereRadius || length <= sphereRadius + sphereRadius)
            {
                if (!intersectsSphere(sphereCenter, sphereRadius))
                {
                    return GeoContain.disjoint;
                }
                return GeoContain.intersects;
            }
            MathVec3 vec = new MathVec3();
            axisRay.vectorIntersection(sphereCenter, vec);
            double num = radius + sphereRadius;
            double num2 = vec.distanceSquared(sphereCenter);
            if (num2 > num * num)
            {
                return GeoContain.disjoint;
            }
            double num3 = vec.distanceSquared(loc1);
            double num4 = vec.distanceSquared(loc2);
            double num5 = (length - sphereRadius) * (length - sphereRadius);
            if (num3 < num5 && num4 < num5)
            {
                num = radius - sphereRadius;
                if (num2 < num * num)
                {
                    return GeoContain.contains;
                }
                return GeoContain.intersects;
            }
            num5 = length * length;
            if (num3 < num5 && num4 < num5)
            {
                return GeoContain.intersects;
            }
            num5 = (length + sphereRadius) * (length + sphereRadius);
            if (num3 > num5 || num4 > num5)
            {
                return GeoContain.disjoint;
            }
            if (num3 < num4)
            {
                if (!endCircle1.intersectsSphere(sphereCenter, sphereRadius))
                {
                    return GeoContain.disjoint;
                }
                return GeoContain.intersects;
            }
            if (!endCircle2.intersectsSphere(sphereCenter, sphereRadius))
            {
                return GeoContain.disjoint;
            }
            return GeoContain.intersects;
        }

        /// <summary>
        /// Classifies the 16 points from createPoints with the same mixed / all-in / all-out scheme
        /// as containsBox. When every point is out, intersectsCircle chooses between intersects and
        /// disjoint.
        /// </summary>
        public GeoContain containsCircle(GeoCircle circle, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            circle.createPoints();
            bool flag = false;
            bool flag2 = true;
            for (int i = 0; i < 16; i++)
            {
                if (containsVector(circle.points[i]) == GeoContain.disjoint)
                {
                    if (flag)
                    {
                        return GeoContain.intersects;
                    }
                    flag2 = false;
                    continue;
                }
                if (!flag2)
                {
                    return GeoContain.intersects;
                }
                flag = true;
            }
            if (flag2)
            {
                return GeoContain.contains;
            }
            if (intersectsCircle(circle, workerRay, workerRaySect))
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        /// <summary>
        /// Uses the entry and exit distances that the ray-cylinder test writes into lineRaySect.
        /// With entry &lt; 0 and exit &gt;= 0 the segment starts inside. It is then intersects if
        /// its length reaches the exit and contains otherwise: entry -1, exit 3 gives intersects
        /// for length 5 and contains for length 2. With exit &lt; 0 the cylinder lies behind the
        /// start.
        /// </summary>
        public GeoContain containsLine(GeoLine line, GeoRaySect lineRaySect)
        {
            if (!line.lineRay.intersectsCylinder(this, lineRaySect))
            {
                return GeoContain.disjoint;
            }
            if (lineRaySect.distanceToEntry < 0.0)
            {
                if (lineRaySect.distanceToExit >= 0.0)
                {
                    if (line.length >= lineRaySect.distanceToExit)
                    {
                        return GeoContain.intersects;
                    }
                    return GeoContain.contains;
                }
                return GeoContain.disjoint;
            }
            // From a start outside, the segment intersects only if it is long enough to reach the
            // entry point.
            if (line.length >= lineRaySect.distanceToEntry)
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        /// <summary>
        /// Follows the rules of the GeoLine overload, but overwrites the caller's lineRay to run
        /// from vertex1 toward vertex2. It compares the squared segment length with squared entry
        /// or exit distances, avoiding a square root. This is equivalent because those distances
        /// are non-negative wherever they are compared.
        /// </summary>
        public GeoContain containsLine(MathVec3 vertex1, MathVec3 vertex2, GeoRay lineRay, GeoRaySect lineRaySect)
        {
            lineRay.set(vertex1, vertex2);
            if (!lineRay.intersectsCylinder(this, lineRaySect))
            {
                return GeoContain.disjoint;
            }
            if (lineRaySect.distanceToEntry < 0.0)
            {
                if (lineRaySect.distanceToExit >= 0.0)
                {
                    if (vertex1.distanceSquared(vertex2) >= lineRaySect.distanceToExit * lineRaySect.distanceToExit)
                    {
                        return GeoContain.intersects;
                    }
                    return GeoContain.contains;
                }
                return GeoContain.disjoint;
            }
            if (vertex1.distanceSquared(vertex2) >= lineRaySect.distanceToEntry * lineRaySect.distanceToEntry)
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        public GeoContain containsTriangle(GeoTriangle triangle, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return containsTriangle(triangle.loc1, triangle.loc2, triangle.loc3, workerRay, workerRaySect);
        }

        /// <summary>
        /// Classifies a triangle from its three edges, then from the axis and the end discs. An
        /// edge crossing the surface gives intersects at once, and three contained edges give
        /// contains. Each containsLine call overwrites workerRay and workerRaySect, so they hold
        /// only the latest result.
        /// </summary>
        public GeoContain containsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            // Starts as contains and drops to disjoint if any edge is disjoint.
            GeoContain geoContain = GeoContain.contains;
            GeoContain geoContain2 = containsLine(vertex1, vertex2, workerRay, workerRaySect);
            if (geoContain2 == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            if (geoContain2 == GeoContain.disjoint)
            {
                geoContain = GeoContain.disjoint;
            }
            geoContain2 = containsLine(vertex2, vertex3, workerRay, workerRaySect);
            if (geoContain2 == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            if (geoContain2 == GeoContain.disjoint)
            {
                geoContain = GeoContain.disjoint;
            }
            geoContain2 = containsLine(vertex3, vertex1, workerRay, workerRaySect);
            if (geoContain2 == GeoContain.intersects)
            {
                return GeoContain.intersects;
            }
            if (geoContain2 == GeoContain.disjoint)
            {
                geoContain = GeoContain.disjoint;
            }
            // Even with a disjoint edge, the triangle's inside can still meet the cylinder, so the
            // axis and the discs are tested next.
            if (geoContain == GeoContain.contains)
            {
                return GeoContain.contains;
            }
            // The axis segment pierces the triangle only when the hit distance along the ray from
            // loc1 lies between 0 and length.
            if (axisRay.intersectsTriangle(vertex1, vertex2, vertex3, workerRaySect) && workerRaySect.distanceToEntry >= 0.0 && workerRaySect.distanceToEntry <= length)
            {
                return GeoContain.intersects;
            }
            if (endCircle1.intersectsTriangle(vertex1, vertex2, vertex3, workerRay, workerRaySect) || endCircle2.intersectsTriangle(vertex1, vertex2, vertex3, workerRay, workerRaySect))
            {
                return GeoContain.intersects;
            }
            return GeoContain.disjoint;
        }

        /// <summary>
        /// Maps the signed distance to a class: exactly 0 is on the surface (intersects), negative
        /// is inside (contains), and positive or NaN is disjoint.
        /// </summary>
        public GeoContain containsVector(MathVec3 location)
        {
            double num = vectorDistance(location);
            if (num != 0.0)
            {
                if (!(num < 0.0))
                {
                    return GeoContain.disjoint;
                }
                return GeoContain.contains;
            }
            return GeoContain.intersects;
        }

        /// <summary>
        /// Signed distance from point to the surface. vec is the axis point nearest point, and it
        /// lies on the segment when within length of both ends. There the side distance is the
        /// distance to the axis minus radius, returned directly when not negative. For example,
        /// length 4 along x from the origin, radius 1 and point (2,3,0) give foot (2,0,0) and 3 - 1
        /// = 2.
        /// </summary>
        public double vectorDistance(MathVec3 point)
        {
            MathVec3 vec = new MathVec3();
            // Zero length: the flat disc endCircle1 gives the distance.
            if (length == 0.0)
            {
                return endCircle1.vectorDistance(point, vec);
            }
            axisRay.vectorIntersection(point, vec);
            // num stays 0 when the foot is outside the segment, so the final comparison falls
            // through to the end-disc result.
            double num = 0.0;
            double num2 = length * length;
            if (vec.distanceSquared(loc1) <= num2 && vec.distanceSquared(loc2) <= num2)
            {
                num = vec.distance(point);
                num -= radius;
                if (num >= 0.0)
                {
                    return num;
                }
            }
            double num3;
            // The end nearer to the point, by squared distance, supplies the end-disc distance,
            // and vec is reused as that call's output.
            if (loc1.distanceSquared(point) < loc2.distanceSquared(point))
            {
                num3 = endCircle1.vectorDistance(point, vec);
            }
            else
            {
                num3 = endCircle2.vectorDistance(point, vec);
            }
            // A negative side distance is kept only when it is greater than the end-disc result.
            if (num < 0.0 && num > num3)
            {
                return num;
            }
            return num3;
        }

        /// <summary>
        /// Works like vectorDistance, and also writes the nearest surface point into result. On the
        /// side, that point is found by scaling from the axis foot toward point by radius /
        /// distance. Foot (2,0,0), point (2,3,0) and radius 1 give a factor of 1/3, result (2,1,0)
        /// and a return of 2. A point exactly on the axis gets factor 0, which leaves result at the
        /// foot.
        /// </summary>
        public double vectorIntersection(MathVec3 point, MathVec3 result)
        {
            if (length == 0.0)
            {
                return endCircle1.vectorDistance(point, result);
            }
            axisRay.vectorIntersection(point, result);
            // The foot's coordinates are saved because the end-disc call below overwrites result,
            // and the side point may still be rebuilt afterwards.
            double x = result.x;
            double y = result.y;
            double z = result.z;
            double num = 0.0;
            double num2 = 0.0;
            double num3 = length * length;
            if (result.distanceSquared(loc1) <= num3 && result.distanceSquared(loc2) <= num3)
            {
                num2 = result.distance(point);
                num = ((num2 != 0.0) ? (radius / num2) : 0.0);
                num2 -= radius;
                if (num2 >= 0.0)
                {
                    result.x = x + (point.x - x) * num;
                    result.y = y + (point.y - y) * num;
                    result.z = z + (point.z - z) * num;
                    return num2;
                }
            }
            double num4;
            if (loc1.distanceSquared(point) < loc2.distanceSquared(point))
            {
                num4 = endCircle1.vectorDistance(point, result);
            }
            else
            {
                num4 = endCircle2.vectorDistance(point, result);
            }
            if (num2 < 0.0 && num2 > num4)
            {
                result.x = x + (point.x - x) * num;
                result.y = y + (point.y - y) * num;
                result.z = z + (point.z - z) * num;
                return num2;
            }
            return num4;
        }

        /// <summary>
        /// Transforms both ends, then multiplies radius by the largest length among the element
        /// groups at indices 0-2, 4-6 and 8-10. Scales of 2, 3 and 1 give sums 4, 9 and 1, so
        /// radius is multiplied by 3. Length, ray and discs are then rebuilt from the new ends.
        /// </summary>
        public void transformViaMatrix4(MathMat4 matrix)
        {
            matrix.multiplyVector3(loc1);
            matrix.multiplyVector3(loc2);
            double x = matrix.matrix[0] * matrix.matrix[0] + matrix.matrix[1] * matrix.matrix[1] + matrix.matrix[2] * matrix.matrix[2];
            double y = matrix.matrix[4] * matrix.matrix[4] + matrix.matrix[5] * matrix.matrix[5] + matrix.matrix[6] * matrix.matrix[6];
            double z = matrix.matrix[8] * matrix.matrix[8] + matrix.matrix[9] * matrix.matrix[9] + matrix.matrix[10] * matrix.matrix[10];
            radius *= Math.Sqrt(Math.Max(x, Math.Max(y, z)));
            length = loc1.distance(loc2);
            axisRay.set(loc1, loc2);
            endCircle1.set(loc1, axisRay.direction, radius, true);
            endCircle2.set(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Same as the 4x4 version, using the groups at indices 0-2, 3-5 and 6-8.
        /// </summary>
        public void transformViaMatrix3(MathMat3 matrix)
        {
            matrix.multiplyVector3(loc1);
            matrix.multiplyVector3(loc2);
            double x = matrix.matrix[0] * matrix.matrix[0] + matrix.matrix[1] * matrix.matrix[1] + matrix.matrix[2] * matrix.matrix[2];
            double y = matrix.matrix[3] * matrix.matrix[3] + matrix.matrix[4] * matrix.matrix[4] + matrix.matrix[5] * matrix.matrix[5];
            double z = matrix.matrix[6] * matrix.matrix[6] + matrix.matrix[7] * matrix.matrix[7] + matrix.matrix[8] * matrix.matrix[8];
            radius *= Math.Sqrt(Math.Max(x, Math.Max(y, z)));
            length = loc1.distance(loc2);
            axisRay.set(loc1, loc2);
            endCircle1.set(loc1, axisRay.direction, radius, true);
            endCircle2.set(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Rotates both ends about the origin. Radius and length are not recomputed; the ray and
        /// discs are rebuilt for the new direction.
        /// </summary>
        public void transformViaQuat(MathQuat quat)
        {
            quat.rotateVector(loc1);
            quat.rotateVector(loc2);
            axisRay.set(loc1, loc2);
            endCircle1.set(loc1, axisRay.direction, radius, true);
            endCircle2.set(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Rotates about anchor: move the ends relative to it, rotate, then move back. Rotating
        /// first would turn the ends about the origin instead.
        /// </summary>
        public void transformViaQuat(MathQuat quat, MathVec3 anchor)
        {
            loc1.subtract(anchor);
            loc2.subtract(anchor);
            quat.rotateVector(loc1);
            quat.rotateVector(loc2);
            loc1.add(anchor);
            loc2.add(anchor);
            axisRay.set(loc1, loc2);
            endCircle1.set(loc1, axisRay.direction, radius, true);
            endCircle2.set(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Scales both ends about the origin and the radius by the same factor, then recomputes
        /// length. Only the ray's location is moved, and its existing direction is reused for both
        /// discs.
        /// </summary>
        public void transformViaScale(double scale)
        {
            loc1.multiply(scale);
            loc2.multiply(scale);
            radius *= scale;
            length = loc1.distance(loc2);
            axisRay.location.copy(loc1);
            endCircle1.set(loc1, axisRay.direction, radius, true);
            endCircle2.set(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Scales about anchor in the order subtract, scale, add back; radius scales by the same
        /// factor.
        /// </summary>
        public void transformViaScale(double scale, MathVec3 anchor)
        {
            loc1.subtract(anchor);
            loc2.subtract(anchor);
            loc1.multiply(scale);
            loc2.multiply(scale);
            loc1.add(anchor);
            loc2.add(anchor);
            radius *= scale;
            length = loc1.distance(loc2);
            axisRay.location.copy(loc1);
            endCircle1.set(loc1, axisRay.direction, radius, true);
            endCircle2.set(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// A translation leaves length and axis direction as they are, so only the ray's start and
        /// the discs are refreshed.
        /// </summary>
        public void transformViaOffset(MathVec3 offset)
        {
            loc1.add(offset);
            loc2.add(offset);
            axisRay.location.copy(loc1);
            endCircle1.set(loc1, axisRay.direction, radius, true);
            endCircle2.set(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Same as the vector overload, with the offset given as separate components.
        /// </summary>
        public void transformViaOffset(double offsetX, double offsetY, double offsetZ)
        {
            loc1.x += offsetX;
            loc1.y += offsetY;
            loc1.z += offsetZ;
            loc2.x += offsetX;
            loc2.y += offsetY;
            loc2.z += offsetZ;
            axisRay.location.copy(loc1);
            endCircle1.set(loc1, axisRay.direction, radius, true);
            endCircle2.set(loc2, axisRay.direction, radius);
        }

        /// <summary>
        /// Start of the axis: axisRay begins here and endCircle1 is built here.
        /// </summary>
        public MathVec3 loc1;

        /// <summary>
        /// End of the axis, where endCircle2 is built.
        /// </summary>
        public MathVec3 loc2;

        /// <summary>
        /// Also passed to both discs; set, setRadius and the transforms keep them equal.
        /// </summary>
        public double radius;

        /// <summary>
        /// Cached distance between loc1 and loc2. It is compared with == 0.0 exactly, so only a
        /// true zero switches queries to the flat-disc paths.
        /// </summary>
        public double length;

        /// <summary>
        /// End discs at loc1 and loc2, oriented by axisRay.direction and used to test the
        /// cylinder's ends.
        /// </summary>
        public GeoCircle endCircle1;

        public GeoCircle endCircle2;

        /// <summary>
        /// Ray from loc1 toward loc2. Its direction orients both discs, and it serves the
        /// closest-point and projection queries.
        /// </summary>
        public GeoRay axisRay;

        private const double kEpsilon = 1E-06;
    }
}
