/*
 * Models a capsule as the segment from loc1 to loc2 swept by radius, and answers overlap,
 * containment and distance queries against other shapes. Besides the ends and radius it caches
 * length, a sphere at each end and an axis ray. Every query reads these caches, so set, setRadius,
 * copy and the transform methods must refresh whichever ones they change. Most tests reduce to
 * vectorDistance, a signed distance that is negative inside, zero on the surface and positive
 * outside. Contains tests return contains, intersects or disjoint, and several take
 * caller-supplied scratch ray objects that they overwrite.
 */
using Rendering.Mathe;
using System;

namespace Rendering.Geometry
{
  /// <summary>
  /// Instances are mutable and reused: set, copy and the transforms write into the existing
  /// vectors, spheres and ray rather than replacing them.
  /// </summary>
  public class GeoCapsule
  {
    /// <summary>
    /// First end of the axis segment; it is the center of endSphere1, and the offset and scale
    /// transforms copy it into the axis ray's location.
    /// </summary>
    public MathVec3 loc1;
    public MathVec3 loc2;
    public double radius;
    /// <summary>
    /// Cached distance from loc1 to loc2. Zero makes every query treat the capsule as a single
    /// sphere at loc1, so it must be recomputed whenever the ends move apart or together.
    /// </summary>
    public double length;
    /// <summary>
    /// End spheres carry the capsule's radius; the containment and fallback overlap tests lean on
    /// them, so they must track the ends and radius.
    /// </summary>
    public GeoSphere endSphere1;
    public GeoSphere endSphere2;
    /// <summary>
    /// Ray along the axis from loc1 toward loc2, used to project points and to find closest points
    /// between two axes.
    /// </summary>
    public GeoRay axisRay;
    const double kEpsilon = 0.000001;

    /// <summary>
    /// Default is a capsule of radius 1 from the origin to (1,0,0), so the preset length of 1
    /// matches the ends.
    /// </summary>
    public GeoCapsule()
    {
      loc1 = new MathVec3();
      loc2 = new MathVec3(1.0f, 0.0f, 0.0f);
      radius = 1.0f;
      length = 1.0f;
      endSphere1 = new GeoSphere(loc1, radius);
      endSphere2 = new GeoSphere(loc2, radius);
      axisRay = new GeoRay(loc1, loc2, false);
    }

    /// <summary>
    /// Copies the target member by member, constructing each vector, sphere and ray anew from the
    /// target's.
    /// </summary>
    public GeoCapsule(GeoCapsule target)
    {
      loc1 = new MathVec3(target.loc1);
      loc2 = new MathVec3(target.loc2);
      radius = target.radius;
      length = target.length;
      endSphere1 = new GeoSphere(target.endSphere1);
      endSphere2 = new GeoSphere(target.endSphere2);
      axisRay = new GeoRay(target.axisRay);
    }

    /// <summary>
    /// Copies both ends, computes length from them and builds the cached spheres and ray to match.
    /// </summary>
    public GeoCapsule(MathVec3 loc1, MathVec3 loc2, double radius)
    {
      this.loc1 = new MathVec3(loc1);
      this.loc2 = new MathVec3(loc2);
      this.radius = radius;
      length = loc1.distance(loc2);
      endSphere1 = new GeoSphere(loc1, radius);
      endSphere2 = new GeoSphere(loc2, radius);
      axisRay = new GeoRay(loc1, loc2);
    }

    public GeoCapsule(double locX1, double locY1, double locZ1, double locX2, double locY2, double locZ2, double radius)
    {
      this.loc1 = new MathVec3(locX1, locY1, locZ1);
      this.loc2 = new MathVec3(locX2, locY2, locZ2);
      this.radius = radius;
      length = loc1.distance(loc2);
      endSphere1 = new GeoSphere(loc1, radius);
      endSphere2 = new GeoSphere(loc2, radius);
      axisRay = new GeoRay(loc1, loc2);
    }

    // basics -----

    public void dispose()
    {
      // Releases the cached spheres and ray and drops every reference; afterwards any other method
      // dereferences a null field and throws, so the capsule must not be used again.
      if (loc1 != null) { loc1 = null; }
      if (loc2 != null) { loc2 = null; }
      if (axisRay != null) { axisRay.dispose(); axisRay = null; }
      if (endSphere1 != null) { endSphere1.dispose(); endSphere1 = null; }
      if (endSphere2 != null) { endSphere2.dispose(); endSphere2 = null; }
    }

    public void set(MathVec3 loc1, MathVec3 loc2, double radius)
    {
      // Writes into the existing vectors and caches instead of allocating, so references held to
      // loc1, loc2, the spheres or the ray stay attached to this capsule.
      this.loc1.copy(loc1);
      this.loc2.copy(loc2);
      this.radius = radius;
      this.length = loc1.distance(loc2);
      endSphere1.set(loc1, radius);
      endSphere2.set(loc2, radius);
      axisRay.set(loc1, loc2);
    }

    public void set(double locX1, double locY1, double locZ1, double locX2, double locY2, double locZ2, double radius)
    {
      loc1.set(locX1, locY1, locZ1);
      loc2.set(locX2, locY2, locZ2);
      this.radius = radius;
      this.length = loc1.distance(loc2);
      endSphere1.set(loc1, radius);
      endSphere2.set(loc2, radius);
      axisRay.set(loc1, loc2);
    }

    public void setRadius(double radius)
    {
      // Only the radius changes here; length and axis depend on the ends alone, so they stay
      // valid.
      this.radius = radius;
      endSphere1.radius = radius;
      endSphere2.radius = radius;
    }

    public void copy(GeoCapsule target)
    {
      // Copies values into existing objects, including the cached length, so the target's caches
      // are taken as they are rather than recomputed.
      loc1.copy(target.loc1);
      loc2.copy(target.loc2);
      radius = target.radius;
      length = target.length;
      endSphere1.copy(target.endSphere1);
      endSphere2.copy(target.endSphere2);
      axisRay.copy(target.axisRay);
    }

    public bool isSameAs(GeoCapsule target)
    {
      // Exact comparison: ends are matched in order, loc1 with loc1, and radius with ==, with no
      // tolerance.
      return ((loc1.isSameAs(target.loc1)) && (loc2.isSameAs(target.loc2)) && (radius == target.radius));
    }

    public bool isSphere()
    {
      // Exact zero test; ends that are very close but not equal still take the segment path in
      // every query.
      return (length == 0.0f);
    }

    public double getLength()
    {
      return length;
    }

    public void getCenter(MathVec3 center)
    {
      // Writes the segment midpoint into the caller's vector; ends (0,0,0) and (4,2,0) give
      // (2,1,0).
      center.x = (loc1.x + loc2.x) / 2.0f;
      center.y = (loc1.y + loc2.y) / 2.0f;
      center.z = (loc1.z + loc2.z) / 2.0f;
    }

    // intersects methods -----

    public bool intersectsBox(GeoBox box)
    {
      return box.intersectsCapsule(this);
    }

    public bool intersectsCapsule(GeoCapsule capsule)
    {
      // sphere intersection
      if (length == 0.0f) { return capsule.intersectsSphere(endSphere1); }

      // sphere intersection
      if (capsule.length == 0.0f) { return intersectsSphere(capsule.endSphere1); }

      // Closest points between the two axes: raypoint1 is clamped against this capsule's ends and
      // raypoint2 against the other's below.
      MathVec3 raypoint1 = new MathVec3();
      MathVec3 raypoint2 = new MathVec3();

      if (axisRay.intersectsRay(capsule.axisRay, raypoint1, raypoint2))
      {
        double distance1;
        double distance2;

        // Clamp raypoint1 to this segment: a point nearer loc1 yet farther than length from loc2
        // lies beyond loc1 and snaps to it, and likewise for loc2. With length 4 and the point 1
        // unit past loc1, squared distances are 1 and 25, and 25 > 16 snaps it to loc1.
        distance1 = raypoint1.distanceSquared(loc1);
        distance2 = raypoint1.distanceSquared(loc2);
        if (distance1 < distance2) { if (distance2 > (length * length)) { raypoint1.copy(loc1); } }
        else { if (distance1 > (length * length)) { raypoint1.copy(loc2); } }
        // The other capsule's signed distance already subtracts its own radius, so comparing it
        // with this radius tests whether the two surfaces touch.
        if (capsule.vectorDistance(raypoint1) <= radius) { return true; }

        // Same clamp for raypoint2 against the other segment, followed by the mirrored surface
        // test.
        distance1 = raypoint2.distanceSquared(capsule.loc1);
        distance2 = raypoint2.distanceSquared(capsule.loc2);
        if (distance1 < distance2) { if (distance2 > (capsule.length * capsule.length)) { raypoint2.copy(capsule.loc1); } }
        else { if (distance1 > (capsule.length * capsule.length)) { raypoint2.copy(capsule.loc2); } }
        if (vectorDistance(raypoint2) <= capsule.radius) { return true; }
        return false;
      }

      // When intersectsRay reports no closest pair, fall back to testing each end sphere against
      // the other capsule, in both directions.
      return ((intersectsSphere(capsule.endSphere1)) || (intersectsSphere(capsule.endSphere2)) || (capsule.intersectsSphere(endSphere1)) || (capsule.intersectsSphere(endSphere2)));
    }

    public bool intersectsFrustum(GeoFrustum frustum)
    {
      return frustum.intersectsCapsule(this);
    }

    public GeoPlaneSect intersectsPlane(GeoPlane target)
    {
      GeoPlaneSect sect = endSphere1.intersectsPlane(target);

      // return is intersection found
      if (sect == GeoPlaneSect.intersecting) { return sect; }

      // find second result is sphere has no intersections
      GeoPlaneSect sect2 = endSphere2.intersectsPlane(target);

      // return if intersection found
      if (sect2 == GeoPlaneSect.intersecting) { return sect2; }

      // return results if sphere doesn't intersect
      if (sect == sect2) { return sect; }

      // The two end spheres lie on opposite sides, so the segment between them crosses the plane.
      return GeoPlaneSect.intersecting;
    }

    public bool intersectsSphere(GeoSphere sphere)
    {
      // Touching counts: a center exactly sphere.radius from this surface returns true.
      return (vectorDistance(sphere.center) <= sphere.radius);
    }

    public bool intersectsSphere(MathVec3 spherecenter, double sphereRadius)
    {
      return (vectorDistance(spherecenter) <= sphereRadius);
    }

    public bool intersectsCylinder(GeoCylinder cylinder, GeoRay workerRay, GeoRaySect workerRaySect)
    {
      return cylinder.intersectsCapsule(this, workerRay, workerRaySect);
    }

    public bool intersectsTriangle(GeoTriangle triangle, GeoRay workerRay, GeoRaySect workerRaySect)
    {
      return intersectsTriangle(triangle.loc1, triangle.loc2, triangle.loc3, workerRay, workerRaySect);
    }

    public bool intersectsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, GeoRay workerRay, GeoRaySect workerRaySect)
    {
      GeoContain contain = containsTriangle(vertex1, vertex2, vertex3, workerRay, workerRaySect);
      return (contain != GeoContain.disjoint);
    }

    public bool intersectsCircle(GeoCircle circle, GeoRay workerRay, GeoRaySect workerRaySect)
    {
      return circle.intersectsCapsule(this, workerRay, workerRaySect);
    }

    public bool intersectsVector(MathVec3 point)
    {
      // Only a point with distance of zero or less, on or inside the surface, counts.
      return (vectorDistance(point) <= 0);
    }

    // containsMethods -----

    public GeoContain containsBox(GeoBox box)
    {
      // someOut is set once any corner is inside or on the surface, and allIn is cleared once any
      // corner is outside; as soon as both kinds have been seen, the box straddles the surface and
      // intersects is returned early.
      bool someOut = false;
      bool allIn = true;

      MathVec3 point = new MathVec3();
      for (int i = 0; i < 8; i++)
      {
        box.getCorner(point, i);

        if (containsVector(point) == GeoContain.disjoint)
        {
          if (someOut) { return GeoContain.intersects; }
          allIn = false;
        }
        else
        {
          if (!allIn) { return GeoContain.intersects; }
          someOut = true;
        }
      }
      // Every corner inside means the whole box is inside, since the capsule is convex.
      if (allIn) { return GeoContain.contains; }
      // No corner inside: the box may still cross the capsule without enclosing a corner, so the
      // box's own test decides.
      if (box.intersectsCapsule(this)) { return GeoContain.intersects; }
      return GeoContain.disjoint;
    }

    public GeoContain containsCapsule(GeoCapsule capsule)
    {
      // capsule with no length can be treated as sphere
      if (length == 0.0f)
      {
        // On this path a zero-length capsule acts as a sphere and only ever reports intersects or
        // disjoint, never contains.
        return ((capsule.intersectsSphere(endSphere1)) ? GeoContain.intersects : GeoContain.disjoint);
      }

      // capsule with no length can be treated as sphere
      if (capsule.length == 0.0f)
      {
        return containsSphere(capsule.endSphere1);
      }

      // test if either end sphere fails
      GeoContain endSphereContain1 = containsSphere(capsule.endSphere1);
      if (endSphereContain1 == GeoContain.intersects) { return GeoContain.intersects; }
      GeoContain endSphereContain2 = containsSphere(capsule.endSphere2);
      if (endSphereContain2 == GeoContain.intersects) { return GeoContain.intersects; }

      // return if both sphere pass, should mean capsule pass
      if ((endSphereContain1 == GeoContain.contains) && (endSphereContain2 == GeoContain.contains)) { return GeoContain.contains; }

      // one sphere pass and one fail, capsule fail
      if ((endSphereContain1 == GeoContain.contains) || (endSphereContain2 == GeoContain.contains)) { return GeoContain.intersects; }

      // lastly test if capsules are disjointed
      if (!intersectsCapsule(capsule)) { return GeoContain.disjoint; }

      // Both end spheres are outside, yet the bodies still overlap, for example when the other
      // capsule crosses this one's middle.
      return GeoContain.intersects;
    }

    public GeoContain containsCylinder(GeoCylinder cylinder, GeoRay workerRay, GeoRaySect workerRaySect)
    {
      // capsule with no length can be treated as sphere
      if (length == 0.0f)
      {
        // As in containsCapsule, a zero-length capsule here reports only intersects or disjoint.
        return ((cylinder.intersectsSphere(endSphere1)) ? GeoContain.intersects : GeoContain.disjoint);
      }

      // capsule with no length can be treated as sphere
      if (cylinder.length == 0.0f) { return containsCircle(cylinder.endCircle1, workerRay, workerRaySect); }

      // test if either ends fails
      GeoContain endCircleContain1 = containsCircle(cylinder.endCircle1, workerRay, workerRaySect);
      if (endCircleContain1 == GeoContain.intersects) { return GeoContain.intersects; }
      GeoContain endCircleContain2 = containsCircle(cylinder.endCircle2, workerRay, workerRaySect);
      if (endCircleContain2 == GeoContain.intersects) { return GeoContain.intersects; }

      // return if both circles pass, should mean cylinder pass
      if ((endCircleContain1 == GeoContain.contains) && (endCircleContain2 == GeoContain.contains)) { return GeoContain.contains; }

      // one circle pass and one fail, capsule fail
      if ((endCircleContain1 == GeoContain.contains) || (endCircleContain2 == GeoContain.contains)) { return GeoContain.intersects; }

      // lastly test if cylinder and capsules are disjointed
      if (!cylinder.intersectsCapsule(this, workerRay, workerRaySect)) { return GeoContain.disjoint; }

      return GeoContain.intersects;
    }

    public GeoContain containsFrustum(GeoFrustum frustum)
    {
      // Corners must be built before frustum.corners is read; the loop then uses the same inside
      // and outside bookkeeping as containsBox.
      frustum.createCorners();

      bool someOut = false;
      bool allIn = true;

      for (int i = 0; i < 8; i++)
      {
        if (containsVector(frustum.corners[i]) == GeoContain.disjoint)
        {
          if (someOut) { return GeoContain.intersects; }
          allIn = false;
        }
        else
        {
          if (!allIn) { return GeoContain.intersects; }
          someOut = true;
        }
      }

      if (allIn)
      {
        return GeoContain.contains;
      }

      if (frustum.intersectsCapsule(this))
      {
        return GeoContain.intersects;
      }
      return GeoContain.disjoint;
    }

    public GeoContain containsSphere(GeoSphere sphere)
    {
      double distance;

      distance = vectorDistance(sphere.center);
      // Contains needs the center at least sphere.radius deep: a capsule of radius 2 and a sphere
      // of radius 0.5 centered on the axis give -2 < -0.5. A sphere touching the inner surface,
      // with distance exactly -radius, counts as intersects.
      if (distance < -sphere.radius) { return GeoContain.contains; }
      else if (distance <= sphere.radius) { return GeoContain.intersects; }
      else { return GeoContain.disjoint; }
    }

    public GeoContain containsSphere(MathVec3 sphereCenter, double sphereRadius)
    {
      double distance;

      distance = vectorDistance(sphereCenter);
      if (distance < -sphereRadius) { return GeoContain.contains; }
      else if (distance <= sphereRadius) { return GeoContain.intersects; }
      else { return GeoContain.disjoint; }
    }

    public GeoContain containsCircle(GeoCircle circle, GeoRay workerRay, GeoRaySect workerRaySect)
    {
      // The circle is sampled at 16 points, so contains and the early intersects are decided from
      // those samples, not from the whole rim.
      circle.createPoints();

      bool someOut = false;
      bool allIn = true;

      for (int i = 0; i < 16; i++)
      {
        if (containsVector(circle.points[i]) == GeoContain.disjoint)
        {
          if (someOut) { return GeoContain.intersects; }
          allIn = false;
        }
        else
        {
          if (!allIn) { return GeoContain.intersects; }
          someOut = true;
        }
      }

      if (allIn) { return GeoContain.contains; }

      // No sample was inside; the exact circle test decides between intersects and disjoint.
      if (intersectsCircle(circle, workerRay, workerRaySect)) { return GeoContain.intersects; }
      return GeoContain.disjoint;
    }

    public GeoContain containsLine(GeoLine line, GeoRaySect lineRaySect)
    {
      // lineRaySect receives the distances along the line's ray at which it enters and exits the
      // capsule.
      if (!line.lineRay.intersectsCapsule(this, lineRaySect)) { return GeoContain.disjoint; }

      if (lineRaySect.distanceToEntry < 0.0f)
      {
        // When entry is negative and exit is not, the line leaves the shape only if its length
        // reaches exit: exit 3 with length 5 gives intersects, and with length 2 gives contains.
        if (lineRaySect.distanceToExit >= 0.0f)
        {
          // line in shape
          if (line.length >= lineRaySect.distanceToExit) { return GeoContain.intersects; }
          return GeoContain.contains;
        }
        // line not in shape
        return GeoContain.disjoint;
      }
      else
      {
        // line enter point on ray
        if (line.length >= lineRaySect.distanceToEntry) { return GeoContain.intersects; }
        // line not passed into shape
        return GeoContain.disjoint;
      }
    }

    public GeoContain containsLine(MathVec3 vertex1, MathVec3 vertex2, GeoRay lineRay, GeoRaySect lineRaySect)
    {
      // lineRay is overwritten to run from vertex1 toward vertex2, so the caller's scratch ray
      // holds this edge afterwards.
      lineRay.set(vertex1, vertex2);
      if (!lineRay.intersectsCapsule(this, lineRaySect)) { return GeoContain.disjoint; }

      // Lengths are compared squared to skip a square root; this is valid because each branch has
      // already checked that the distance it squares is not negative.
      if (lineRaySect.distanceToEntry < 0.0f)
      {
        if (lineRaySect.distanceToExit >= 0.0f)
        {
          // line in shape
          if (vertex1.distanceSquared(vertex2) >= (lineRaySect.distanceToExit * lineRaySect.distanceToExit)) { return GeoContain.intersects; }
          return GeoContain.contains;
        }
        // line not in shape
        return GeoContain.disjoint;
      }
      else
      {
        // line enter point on ray
        if (vertex1.distanceSquared(vertex2) >= (lineRaySect.distanceToEntry * lineRaySect.distanceToEntry)) { return GeoContain.intersects; }
        // line not passed into shape
        return GeoContain.disjoint;
      }
    }

    public GeoContain containsTriangle(GeoTriangle triangle, GeoRay workerRay, GeoRaySect workerRaySect)
    {
      return containsTriangle(triangle.loc1, triangle.loc2, triangle.loc3, workerRay, workerRaySect);
    }

    public GeoContain containsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, GeoRay workerRay, GeoRaySect workerRaySect)
    {
      // cont starts at contains and drops to disjoint if any edge is disjoint; an edge that
      // crosses the surface returns intersects at once.
      GeoContain cont = GeoContain.contains;
      GeoContain cont2;

      // test lines first, since all three may be partially in and only intersecting
      // need to check all lines to decide if all inside
      cont2 = containsLine(vertex1, vertex2, workerRay, workerRaySect);
      if (cont2 == GeoContain.intersects) { return GeoContain.intersects; }
      else if (cont2 == GeoContain.disjoint) { cont = GeoContain.disjoint; }

      cont2 = containsLine(vertex2, vertex3, workerRay, workerRaySect);
      if (cont2 == GeoContain.intersects) { return GeoContain.intersects; }
      else if (cont2 == GeoContain.disjoint) { cont = GeoContain.disjoint; }

      cont2 = containsLine(vertex3, vertex1, workerRay, workerRaySect);
      if (cont2 == GeoContain.intersects) { return GeoContain.intersects; }
      else if (cont2 == GeoContain.disjoint) { cont = GeoContain.disjoint; }

      // Every edge inside means the triangle is inside, since the capsule is convex.
      if (cont == GeoContain.contains) { return GeoContain.contains; }

      // Edges all outside can still hide an overlap where the axis pierces the triangle's face.
      // The hit counts only when its distance along the axis lies within the capsule's extent,
      // from -radius to length + radius; length 4 and radius 1 accept hits between -1 and 5.
      if (axisRay.intersectsTriangle(vertex1, vertex2, vertex3, workerRaySect))
      {
        if ((workerRaySect.distanceToEntry >= -radius) && (workerRaySect.distanceToEntry <= (length + radius)))
        {
          return GeoContain.intersects;
        }
      }

      // An end sphere may still touch the face without any edge or axis hit.
      if ((endSphere1.intersectsTriangle(vertex1, vertex2, vertex3)) || (endSphere2.intersectsTriangle(vertex1, vertex2, vertex3))) { return GeoContain.intersects; }
      return GeoContain.disjoint;
    }

    public GeoContain containsVector(MathVec3 location)
    {
      double distance = vectorDistance(location);

      // Strictly negative is inside; exactly zero is on the surface and reported as intersects.
      if (distance < 0.0f) { return GeoContain.contains; }
      else if (distance == 0.0f) { return GeoContain.intersects; }
      else { return GeoContain.disjoint; }
    }

    // Vector relation method uses projection of given point onto ray point and returns distance of point to ray entry
    // distance <= 0 means point is inside or on the capsule
    public double vectorDistance(MathVec3 point)
    {
      // Zero length: plain sphere distance from loc1.
      if (length == 0.0f)
      {
        return loc1.distance(point) - radius;
      }

      MathVec3 targetPoint = new MathVec3();
      // targetPoint is where axisRay.vectorIntersection places the point on the axis; the test
      // below checks that it lies between the ends.
      axisRay.vectorIntersection(point, targetPoint);

      // The projection is between the ends exactly when it is within length of both; ends (0,0,0)
      // and (4,0,0) with projection (2,0,0) give squared distances 4 and 4, both 16 or less.
      double lineLengthSquared = length * length;

      // projected point inside line
      if ((targetPoint.distanceSquared(loc1) <= lineLengthSquared) && (targetPoint.distanceSquared(loc2) <= lineLengthSquared))
      {
        // Within the segment span the distance is measured to the axis: point (2,3,0) with radius
        // 1 gives 3 - 1 = 2.
        return (targetPoint.distance(point) - radius);
      }

      // projected point outside of line
      double xt1 = loc1.distance(point);
      double xt2 = loc2.distance(point);
      return (((xt1 < xt2) ? xt1 : xt2) - radius);
    }

    /// <summary>
    /// Returns the same signed distance as vectorDistance and also writes into result the surface
    /// point nearest the given point, by scaling the direction from the nearest axis point out to
    /// radius.
    /// </summary>
    public double vectorIntersection(MathVec3 point, MathVec3 result)
    {
      if (length == 0.0f)
      {
        double distance;
        distance = loc1.distance(point);
        if (distance == 0.0f) { result.set(radius, 0.0f, 0.0f); }
        else
        {
          // Scale the center-to-point direction to radius: center at the origin, radius 2 and
          // point (4,0,0) give factor 0.5, result (2,0,0) and a return of 2.
          double targetRad = radius / distance;
          result.x = loc1.x + (point.x - loc1.x) * targetRad;
          result.y = loc1.y + (point.y - loc1.y) * targetRad;
          result.z = loc1.z + (point.z - loc1.z) * targetRad;
        }
        return distance - radius;
      }

      axisRay.vectorIntersection(point, result);
      double lineLengthSquared = length * length;

      // projected point inside line
      if ((result.distanceSquared(loc1) <= lineLengthSquared) && (result.distanceSquared(loc2) <= lineLengthSquared))
      {
        double distance;
        distance = result.distance(point);
        // A point lying on the axis has no direction to push along, so factor 0 leaves result at
        // the axis point.
        double targetRad = (distance == 0.0f) ? 0.0f : radius / distance;
        result.x += (point.x - result.x) * targetRad;
        result.y += (point.y - result.y) * targetRad;
        result.z += (point.z - result.z) * targetRad;
        return (distance - radius);
      }

      // projected point outside of line
      double xt1 = loc1.distance(point);
      double xt2 = loc2.distance(point);
      if (xt1 < xt2)
      {
        // Point exactly at loc1: with no direction from the point, the result is pushed outward
        // along the axis, away from loc2, to the cap tip. Ends (0,0,0) and (4,0,0) with radius 1
        // give factor 0.25 and result (-1,0,0).
        if (xt1 == 0.0f)
        {
          double targetLen = radius / length;
          result.x = loc1.x + (loc1.x - loc2.x) * targetLen;
          result.y = loc1.y + (loc1.y - loc2.y) * targetLen;
          result.z = loc1.z + (loc1.z - loc2.z) * targetLen;
        }
        else
        {
          double targetRad = radius / xt1;
          result.x = loc1.x + (point.x - loc1.x) * targetRad;
          result.y = loc1.y + (point.y - loc1.y) * targetRad;
          result.z = loc1.z + (point.z - loc1.z) * targetRad;
        }

        return (xt1 - radius);
      }
      // Same as above for loc2, pushing away from loc1.
      if (xt2 == 0.0f)
      {
        double targetLen = radius / length;
        result.x = loc2.x + (loc2.x - loc1.x) * targetLen;
        result.y = loc2.y + (loc2.y - loc1.y) * targetLen;
        result.z = loc2.z + (loc2.z - loc1.z) * targetLen;
      }
      else
      {
        double targetRad = radius / xt2;
        result.x = loc2.x + (point.x - loc2.x) * targetRad;
        result.y = loc2.y + (point.y - loc2.y) * targetRad;
        result.z = loc2.z + (point.z - loc2.z) * targetRad;
      }

      return (xt2 - radius);
    }

    // transform methods -----

    public void transformViaMatrix4(MathMat4 matrix)
    {
      // The ends are transformed directly, but the radius cannot follow a general matrix, so it is
      // scaled by the largest length among three groups of three entries of the upper-left 3 by 3
      // part. A uniform scale of 2 makes each sum 4, so the radius doubles.
      matrix.multiplyVector3(loc1);
      matrix.multiplyVector3(loc2);
      double x1 = (matrix.matrix[00] * matrix.matrix[00]) + (matrix.matrix[01] * matrix.matrix[01]) + (matrix.matrix[02] * matrix.matrix[02]);
      double y1 = (matrix.matrix[04] * matrix.matrix[04]) + (matrix.matrix[05] * matrix.matrix[05]) + (matrix.matrix[06] * matrix.matrix[06]);
      double z1 = (matrix.matrix[08] * matrix.matrix[08]) + (matrix.matrix[09] * matrix.matrix[09]) + (matrix.matrix[10] * matrix.matrix[10]);
      radius *= Math.Sqrt(Math.Max(x1, Math.Max(y1, z1)));
      // The ends have moved, so length, both spheres and the axis ray are rebuilt.
      this.length = loc1.distance(loc2);
      endSphere1.set(loc1, radius);
      endSphere2.set(loc2, radius);
      axisRay.set(loc1, loc2);
    }

    public void transformViaMatrix3(MathMat3 matrix)
    {
      // Same radius rule, applied to the nine entries of the 3 by 3 matrix.
      matrix.multiplyVector3(loc1);
      matrix.multiplyVector3(loc2);
      double x1 = (matrix.matrix[0] * matrix.matrix[0]) + (matrix.matrix[1] * matrix.matrix[1]) + (matrix.matrix[2] * matrix.matrix[2]);
      double y1 = (matrix.matrix[3] * matrix.matrix[3]) + (matrix.matrix[4] * matrix.matrix[4]) + (matrix.matrix[5] * matrix.matrix[5]);
      double z1 = (matrix.matrix[6] * matrix.matrix[6]) + (matrix.matrix[7] * matrix.matrix[7]) + (matrix.matrix[8] * matrix.matrix[8]);
      radius *= Math.Sqrt(Math.Max(x1, Math.Max(y1, z1)));
      this.length = loc1.distance(loc2);
      endSphere1.set(loc1, radius);
      endSphere2.set(loc2, radius);
      axisRay.set(loc1, loc2);
    }

    public void transformViaQuat(MathQuat quat)
    {
      // Length and radius are not recomputed here, so this path relies on rotateVector keeping
      // distances; only the sphere centers and the axis ray are refreshed.
      quat.rotateVector(loc1);
      quat.rotateVector(loc2);
      endSphere1.center.copy(loc1);
      endSphere2.center.copy(loc2);
      axisRay.set(loc1, loc2);
    }

    public void transformViaQuat(MathQuat quat, MathVec3 anchor)
    {
      // Rotate about anchor: shift it to the origin, rotate, then shift back.
      loc1.subtract(anchor);
      loc2.subtract(anchor);
      quat.rotateVector(loc1);
      quat.rotateVector(loc2);
      loc1.add(anchor);
      loc2.add(anchor);
      endSphere1.center.copy(loc1);
      endSphere2.center.copy(loc2);
      axisRay.set(loc1, loc2);
    }

    public void transformViaScale(double scale)
    {
      // Scales positions about the origin, so the capsule also moves unless its center is at the
      // origin; radius and length grow by the same factor, so scale 3 turns length 1 into 3.
      loc1.multiply(scale);
      loc2.multiply(scale);
      radius *= scale;
      this.length = loc1.distance(loc2);
      endSphere1.set(loc1, radius);
      endSphere2.set(loc2, radius);
      // Only the ray's location is refreshed here; the rest of the ray keeps what it held before.
      axisRay.location.copy(loc1);
    }

    public void transformViaScale(double scale, MathVec3 anchor)
    {
      // Scale about anchor by shifting it to the origin first and back afterwards.
      loc1.subtract(anchor);
      loc2.subtract(anchor);
      loc1.multiply(scale);
      loc2.multiply(scale);
      loc1.add(anchor);
      loc2.add(anchor);
      radius *= scale;
      this.length = loc1.distance(loc2);
      endSphere1.set(loc1, radius);
      endSphere2.set(loc2, radius);
      axisRay.location.copy(loc1);
    }

    public void transformViaOffset(MathVec3 offset)
    {
      // A translation keeps length, radius and the offset from loc1 to loc2, so only the sphere
      // centers and the ray's location move.
      loc1.add(offset);
      loc2.add(offset);
      endSphere1.center.copy(loc1);
      endSphere2.center.copy(loc2);
      axisRay.location.copy(loc1);
    }

    public void transformViaOffset(double offsetX, double offsetY, double offsetZ)
    {
      // Same as the vector overload, applied component by component.
      loc1.x += offsetX;
      loc1.y += offsetY;
      loc1.z += offsetZ;
      loc2.x += offsetX;
      loc2.y += offsetY;
      loc2.z += offsetZ;
      endSphere1.center.copy(loc1);
      endSphere2.center.copy(loc2);
      axisRay.location.copy(loc1);
    }
  }
}
