/*
 * Models a ray as an origin point plus a direction vector and tests it against boxes, capsules,
 * cylinders, frustums, planes, segments, other rays, spheres, triangles and circles. Each test
 * returns whether there is a hit. When it is given a GeoRaySect, it writes distances t measured
 * along direction, points location + direction*t, and surface normals, but only for the parts that
 * the section's hasEntry, hasExit, hasLocation and hasNormal flags ask for. The compound shapes
 * reuse simpler tests: capsules call intersectsSphere for their end spheres, cylinders call
 * intersectsCircle and so intersectsPlane, frustums test each face plane, and the segment and
 * flat-triangle tests are built on intersectsRay. No test clamps distances at zero, so hits behind
 * the origin report negative t. hitBackSide is shared state that intersectsPlane and
 * intersectsTriangle overwrite, so it reflects only the most recent such test.
 */
using System;
using Rendering.Mathe;

namespace Rendering.Geometry
{
    public class GeoRay
    {
        /// <summary>
        /// Origin of the ray. Every reported hit point is rebuilt as this vector plus direction
        /// scaled by the hit distance.
        /// </summary>
        public MathVec3 location;
        /// <summary>
        /// Heading of the ray. Reported distances are multiples of this vector, so they equal world
        /// distances only when it has unit length. vectorDistance and vectorIntersection also rely
        /// on unit length. The constructors and set overloads normalize it only when asked, and the
        /// transform methods never renormalize it.
        /// </summary>
        public MathVec3 direction;
        /// <summary>
        /// Within this class it is written only by intersectsPlane and intersectsTriangle, and by
        /// copy(). It is true when the last entry normal they produced had to be flipped because
        /// the ray travels along the surface's own normal.
        /// </summary>
        public bool hitBackSide;

        /// <summary>
        /// Threshold below which a direction component, a plane cosine or a triangle determinant
        /// counts as zero. The capsule and cylinder tests use their own, looser 0.000001 instead.
        /// </summary>
        private const double kEpsilon = 1e-09;

        /// <summary>
        /// Default ray points along +Y. Its origin is whatever a parameterless MathVec3 holds.
        /// </summary>
        public GeoRay()
        {
            location  = new MathVec3();
            direction = new MathVec3(0.0, 1.0, 0.0);
            hitBackSide = false;
        }

        /// <summary>
        /// Builds new vectors, so the two rays do not share location or direction objects. Unlike
        /// copy(), this constructor does not carry hitBackSide over; it starts false.
        /// </summary>
        public GeoRay(GeoRay target)
        {
            location = new MathVec3(target.location);
            direction = new MathVec3(target.direction);
            hitBackSide = false;
        }

        /// <summary>
        /// Aims the ray from location toward passThruPoint and normalizes the result. For example,
        /// (1,1,1) toward (1,4,1) gives direction (0,1,0). Both arguments are copied first, so the
        /// caller's vectors are not changed.
        /// </summary>
        public GeoRay(MathVec3 location, MathVec3 passThruPoint)
        {
            this.location  = new MathVec3(location);
            this.direction = new MathVec3(passThruPoint);
            hitBackSide = false;
            direction.subtract(location);
            direction.normalize();
        }

        /// <summary>
        /// With doNormalize false the direction keeps its length, and later hit distances come out
        /// in units of that length.
        /// </summary>
        public GeoRay(MathVec3 location, MathVec3 direction, bool doNormalize)
        {
            this.location = new MathVec3(location);
            this.direction = new MathVec3(direction);
            hitBackSide = false;

            if (doNormalize) {
                this.direction.normalize();
            }
        }

        /// <summary>
        /// Component form of the previous constructor. The vectors are always freshly allocated.
        /// </summary>
        public GeoRay(double locX, double locY, double locZ, double dirX, double dirY, double dirZ, bool doNormalize)
        {
            location = new MathVec3(locX, locY, locZ);
            direction = new MathVec3(dirX, dirY, dirZ);
            hitBackSide = false;

            if (doNormalize) {
                direction.normalize();
            }
        }

        /// <summary>
        /// Drops both vector references. Every other method reads location or direction, so the ray
        /// cannot be used after this.
        /// </summary>
        public void dispose()
        {
            if (location  != null) { location  = null; }
            if (direction != null) { direction = null; }
        }

        /// <summary>
        /// Writes into the existing location and direction objects rather than replacing them, so
        /// anyone holding those references sees the change. hitBackSide is left as it was.
        /// </summary>
        public void set(MathVec3 location, MathVec3 passThruPoint)
        {
            this.location.copy(location);
            // Two-argument subtract stores passThruPoint minus location, which is the same result
            // the matching constructor reaches in two steps.
            direction.subtract(passThruPoint, location);
            direction.normalize();
        }

        public void set(MathVec3 location, MathVec3 direction, bool doNormalize)
        {
            this.location.copy(location);
            this.direction.copy(direction);

            if (doNormalize) {
                this.direction.normalize();
            }
        }

        public void set(double locX, double locY, double locZ, double dirX, double dirY, double dirZ, bool doNormalize)
        {
            location.set(locX, locY, locZ);
            direction.set(dirX, dirY, dirZ);

            if (doNormalize) {
                direction.normalize();
            }
        }

        /// <summary>
        /// Copies values into this ray's own vectors and, unlike the copy constructor, also takes
        /// hitBackSide.
        /// </summary>
        public void copy(GeoRay target)
        {
            location.copy(target.location);
            direction.copy(target.direction);

            hitBackSide = target.hitBackSide;
        }

        /// <summary>
        /// Compares origin and direction only. hitBackSide plays no part in the result.
        /// </summary>
        public bool isSameAs(GeoRay target)
        {
            if (!location.isSameAs(target.location)) { return false; }
            if (!direction.isSameAs(target.direction)) { return false; }

            return true;
        }

        public void normalize()
        {
            direction.normalize();
        }

        /// <summary>
        /// Tests which side of the plane through location, perpendicular to direction, the point is
        /// on. That plane is n·p − n·location = 0. For example, with location (0,0,0) and direction
        /// (0,1,0), point (5,−1,0) gives −1 and is not forward, while a point on the plane gives 0
        /// and counts as forward.
        /// </summary>
        public bool pointIsForward(MathVec3 point)
        {
            double num = -direction.dot(location);
            return ((direction.x * point.x) + (direction.y * point.y) + (direction.z * point.z) + num) >= 0.0;
        }

        /// <summary>
        /// Writes the plane through the origin whose normal is direction, using the n·p + distance
        /// = 0 form that intersectsPlane solves. For example, direction (0,1,0) and location
        /// (0,3,0) give distance −3.
        /// </summary>
        public void perpendicularPlane(GeoPlane plane)
        {
            plane.normal.copy(direction);
            plane.distance = direction.dot(location) * -1.0;
        }

        /// <summary>
        /// Passing −1 matches none of the face indices checked below, so no parallel-slab rejection
        /// is waived.
        /// </summary>
        public bool intersectsBox(GeoBox box, GeoRaySect rayIntersect)
        {
            return intersectsBox(box, rayIntersect, -1);
        }

        /// <summary>
        /// Clips the ray against the three axis slabs of the box in turn. It keeps the latest slab
        /// entry and the earliest slab exit, and fails as soon as they cross. Face indices follow
        /// the note below. ignoreThisPlane only relaxes the rejection for slabs the ray runs
        /// parallel to. The box must have min no greater than max on each axis for the enter/exit
        /// ordering to hold. Distances are not clamped, so an origin inside the box gives a
        /// negative entry and a box wholly behind the origin still reports a hit.
        /// </summary>
        public bool intersectsBox(GeoBox box, GeoRaySect rayIntersect, int ignoreThisPlane)
        {
            // These hold the running maximum of the slab entries and the running minimum of the
            // slab exits, together with the face each came from.
            double enterDistance = 0.0;
            double exitDistance = 0.0;
            int enterPlane = -1; // 0=-X, 1=+X, 2=-Y, 3=+Y, 4=-Z, 5=+Z
            int exitPlane = -1;
            // Stays true until some axis has a usable direction component. The later slabs use it
            // to adopt their interval outright instead of intersecting it with an empty one.
            bool isFirst = true;

            // Parallel to the X slab, the ray can never cross it, so the origin must already lie
            // between min.x and max.x. ignoreThisPlane 2 waives the below-min rejection and 3
            // waives the above-max one.
            if (Math.Abs(direction.x) < GeoRay.kEpsilon) {
                if ((location.x < box.min.x && ignoreThisPlane != 2) || (location.x > box.max.x && ignoreThisPlane != 3)) {
                    return false;
                }
            }
            else {
                // Distances to the two X faces. For example, origin x = −5 with direction.x = 1
                // against box x in [0,1] gives 5 and 6.
                enterDistance = (box.min.x - location.x) / direction.x;
                exitDistance = (box.max.x - location.x) / direction.x;
                // With a negative direction.x the max face is reached first. The pair is swapped,
                // and the ray enters through +X (index 1) and leaves through −X (index 0).
                bool flag = enterDistance > exitDistance;

                if (flag) {
                    double num = enterDistance;
                    enterDistance = exitDistance;
                    exitDistance = num;
                }

                enterPlane = flag ? 1 : 0;
                exitPlane = flag ? 0 : 1;
                isFirst = false;
            }

            // Same parallel rejection for Y. Here ignoreThisPlane 5 waives the below-min test and
            // 4 waives the above-max test.
            if (Math.Abs(direction.y) < GeoRay.kEpsilon) {
                if ((location.y < box.min.y && ignoreThisPlane != 5) || (location.y > box.max.y && ignoreThisPlane != 4)) {
                    return false;
                }
            }
            else {
                double num3 = (box.min.y - location.y) / direction.y;
                double num4 = (box.max.y - location.y) / direction.y;
                bool flag2 = num3 > num4;

                if (flag2) {
                    double num5 = num3;
                    num3 = num4;
                    num4 = num5;
                }

                // If this slab's interval ends before the current entry or starts after the
                // current exit, the intervals do not overlap and the box is missed.
                if ((!isFirst && (enterDistance > num4)) || (!isFirst && (num3 > exitDistance))) {
                    return false;
                }

                // The entry face is the one from the slab entered last, because the ray is inside
                // the box only once it is inside every slab.
                if (isFirst || (num3 > enterDistance)) {
                    enterDistance = num3;
                    enterPlane = flag2 ? 3 : 2;  // -Y=2, +Y=3
                }

                // The exit face is the one from the slab left first.
                if (isFirst || (num4 < exitDistance)) {
                    exitDistance = num4;
                    exitPlane = flag2 ? 2 : 3;
                }

                isFirst = false;
            }

            // Same parallel rejection for Z. Here ignoreThisPlane 1 waives the below-min test and
            // 0 waives the above-max test.
            if (Math.Abs(direction.z) < GeoRay.kEpsilon) {
                if ((location.z < box.min.z && ignoreThisPlane != 1) || (location.z > box.max.z && ignoreThisPlane != 0)) {
                    return false;
                }
            }
            else {
                double num7 = (box.min.z - location.z) / direction.z;
                double num8 = (box.max.z - location.z) / direction.z;
                bool flag3 = num7 > num8;

                if (flag3) {
                    double num9 = num7;
                    num7 = num8;
                    num8 = num9;
                }

                if ((!isFirst && (enterDistance > num8)) || (!isFirst && (num7 > exitDistance))) {
                    return false;
                }

                if (isFirst || (num7 > enterDistance)) {
                    enterDistance = num7;
                    enterPlane = flag3 ? 5 : 4;  // -Z=4, +Z=5
                }

                if (isFirst || (num8 < exitDistance)) {
                    exitDistance = num8;
                    exitPlane = flag3 ? 4 : 5;
                }

                isFirst = false;
            }

            // All three direction components were below kEpsilon, so no slab produced an interval
            // and the direction is treated as degenerate.
            if (isFirst) {
                return false;
            }

            // Without a section the caller only wants the boolean, so nothing is written.
            if (rayIntersect == null) {
                return true;
            }

            // Continuing the X example, an origin of (−5,0.5,0.5) with direction (1,0,0) against
            // the unit box gives entry 5 at (0,0.5,0.5) with normal −X. Normals are only written
            // inside the hasLocation branch, so hasNormal alone produces none.
            if (rayIntersect.hasEntry) {
                rayIntersect.distanceToEntry = enterDistance;

                if (rayIntersect.hasLocation) {
                    rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                    rayIntersect.pointOfEntry.add(location);

                    if (rayIntersect.hasNormal) {
                        // Each box face index maps to the axis unit vector facing out of that
                        // face.
                        switch (enterPlane) {
                            case 0: rayIntersect.normalAtEntry.copy(MathVec3.negX); break;
                            case 1: rayIntersect.normalAtEntry.copy(MathVec3.posX); break;
                            case 2: rayIntersect.normalAtEntry.copy(MathVec3.negY); break;
                            case 3: rayIntersect.normalAtEntry.copy(MathVec3.posY); break;
                            case 4: rayIntersect.normalAtEntry.copy(MathVec3.negZ); break;
                            case 5: rayIntersect.normalAtEntry.copy(MathVec3.posZ); break;
                        }
                    }
                }
            }

            // Exit data follows the same nesting: distance if hasExit, then point if hasLocation,
            // then normal if hasNormal.
            if (rayIntersect.hasExit) {
                rayIntersect.distanceToExit = exitDistance;

                if (rayIntersect.hasLocation) {
                    rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                    rayIntersect.pointOfExit.add(location);

                    if (rayIntersect.hasNormal) {
                        switch (exitPlane) {
                            case 0: rayIntersect.normalAtExit.copy(MathVec3.negX); break;
                            case 1: rayIntersect.normalAtExit.copy(MathVec3.posX); break;
                            case 2: rayIntersect.normalAtExit.copy(MathVec3.negY); break;
                            case 3: rayIntersect.normalAtExit.copy(MathVec3.posY); break;
                            case 4: rayIntersect.normalAtExit.copy(MathVec3.negZ); break;
                            case 5: rayIntersect.normalAtExit.copy(MathVec3.posZ); break;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Treats the capsule as a round tube along loc1 to loc2 capped by two end spheres. It
        /// solves a quadratic for where the ray's distance from the axis equals the radius. It then
        /// checks where along the axis each root falls: fractions below 0 or above 1 are handed to
        /// the matching end sphere, and the rest are taken as body hits. loc1 and loc2 must differ,
        /// because the squared axis length is a divisor.
        /// </summary>
        public bool intersectsCapsule(GeoCapsule capsule, GeoRaySect rayIntersect)
        {
            // Scratch section carrying the caller's flags. End-sphere tests write their full
            // results here, and only the chosen pieces are copied to the caller.
            GeoRaySect geoRaySect = null;

            if (rayIntersect != null) {
                geoRaySect = new GeoRaySect(rayIntersect.hasEntry, rayIntersect.hasExit, rayIntersect.hasLocation, rayIntersect.hasNormal);
            }

            // capVector is the axis from loc1 to loc2. capLoc is the ray origin measured from
            // loc1.
            MathVec3 capVector = new MathVec3(capsule.loc2);
            capVector.subtract(capsule.loc1);
            MathVec3 capLoc = new MathVec3(location);
            capLoc.subtract(capsule.loc1);

            double num = capVector.dot(direction);
            double num2 = capVector.dot(capLoc);
            double num3 = capVector.dot(capVector); // distance^2

            // num5 is the axial fraction of the origin (0 at loc1, 1 at loc2), and num4 is how
            // much that fraction changes per unit of t. So the point at distance t sits at
            // fraction num5 + t*num4.
            double num4 = num / num3;
            double num5 = num2 / num3;

            // Removes the along-axis part of direction, leaving the part that moves the ray toward
            // or away from the axis.
            MathVec3 capAxisDir = new MathVec3(capVector);
            capAxisDir.multiply(num4);
            capAxisDir.subtract(direction, capAxisDir);

            // Same split for the origin offset, leaving its perpendicular distance vector from the
            // axis.
            MathVec3 verticalVec = new MathVec3(capVector);
            verticalVec.multiply(num5);
            verticalVec.subtract(capLoc, verticalVec);

            // Coefficients of |verticalVec + t*capAxisDir|² = radius². For example, with axis
            // (0,0,0)–(0,10,0), radius 1, origin (−5,5,0) and direction (1,0,0): num6 = 1, num7 =
            // −10, num8 = 24.
            double num6 = capAxisDir.dot(capAxisDir);
            double num7 = 2.0 * capAxisDir.dot(verticalVec);
            double num8 = verticalVec.dot(verticalVec) - capsule.radius * capsule.radius;

            // A near-zero num6 means the ray runs along the axis, so the body surface is never
            // crossed. The result comes from the end spheres alone: the nearer sphere entry and
            // the farther sphere exit.
            if (Math.Abs(num6) < 0.000001) {
                GeoSphere geoSphere = capsule.endSphere1;
                GeoSphere geoSphere2 = capsule.endSphere2;
                GeoRaySect geoRaySect2 = null;

                if (rayIntersect != null) {
                    geoRaySect2 = new GeoRaySect(rayIntersect.hasEntry, rayIntersect.hasExit, rayIntersect.hasLocation, rayIntersect.hasNormal);
                }

                // Both end spheres must report a hit. If either misses, the whole capsule test
                // fails.
                if (!intersectsSphere(geoSphere, geoRaySect) || !intersectsSphere(geoSphere2, geoRaySect2)) {
                    return false;
                }

                if (rayIntersect == null) {
                    return true;
                }

                if (rayIntersect.hasEntry) {
                    // The earlier entry of the two spheres becomes the capsule entry, along with
                    // that sphere's normal.
                    if (geoRaySect.distanceToEntry < geoRaySect2.distanceToEntry) {
                        rayIntersect.distanceToEntry = geoRaySect.distanceToEntry;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                            rayIntersect.pointOfEntry.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtEntry.copy(geoRaySect.normalAtEntry);
                            }
                        }
                    }
                    else {
                        rayIntersect.distanceToEntry = geoRaySect2.distanceToEntry;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                            rayIntersect.pointOfEntry.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtEntry.copy(geoRaySect2.normalAtEntry);
                            }
                        }
                    }
                }

                if (rayIntersect.hasExit) {
                    // The later exit of the two spheres becomes the capsule exit.
                    if (geoRaySect.distanceToExit > geoRaySect2.distanceToExit) {
                        rayIntersect.distanceToExit = geoRaySect.distanceToExit;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                            rayIntersect.pointOfExit.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtExit.copy(geoRaySect.normalAtExit);
                            }
                        }
                    }
                    else {
                        rayIntersect.distanceToExit = geoRaySect2.distanceToExit;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                            rayIntersect.pointOfExit.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtExit.copy(geoRaySect2.normalAtExit);
                            }
                        }
                    }
                }

                return true;
            }

            // A negative discriminant means the ray's line never comes within radius of the
            // infinite axis line, which also rules out the end spheres.
            double num10 = num7 * num7 - (4.0 * num6 * num8);

            if (num10 < 0.0) {
                return false;
            }

            // num6 is a squared length and positive here, so the first root is already the
            // smaller; the swap only enforces that order. In the example above, the roots are (10
            // ∓ 2)/2, giving 4 and 6.
            double num11 = (-num7 - Math.Sqrt(num10)) / (2.0 * num6);
            double num12 = (-num7 + Math.Sqrt(num10)) / (2.0 * num6);

            if (num11 > num12) {
                double num13 = num11;
                num11 = num12;
                num12 = num13;
            }

            // Axial fraction of the nearer root. Below 0 the tube hit lies past the loc1 end, so
            // the entry comes from endSphere1. Above 1 it comes from endSphere2.
            double num14 = (num11 * num4) + num5;

            // If the ray misses the end sphere that should supply the entry, the capsule test
            // fails even though the infinite tube was hit.
            if (num14 < 0.0) {
                GeoSphere geoSphere3 = capsule.endSphere1;

                if (intersectsSphere(geoSphere3, geoRaySect)) {
                    if (rayIntersect != null && rayIntersect.hasEntry) {
                        rayIntersect.distanceToEntry = geoRaySect.distanceToEntry;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                            rayIntersect.pointOfEntry.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtEntry.copy(geoRaySect.normalAtEntry);
                            }
                        }
                    }
                }
                else {
                    return false;
                }
            }
            else if (num14 > 1.0) {
                GeoSphere geoSphere4 = capsule.endSphere2;

                if (intersectsSphere(geoSphere4, geoRaySect)) {
                    if (rayIntersect != null && rayIntersect.hasEntry) {
                        rayIntersect.distanceToEntry = geoRaySect.distanceToEntry;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                            rayIntersect.pointOfEntry.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtEntry.copy(geoRaySect.normalAtEntry);
                            }
                        }
                    }
                }
                else {
                    return false;
                }
            }
            else if (rayIntersect != null && rayIntersect.hasEntry) {
                rayIntersect.distanceToEntry = num11;

                if (rayIntersect.hasLocation) {
                    rayIntersect.pointOfEntry.multiply(direction, num11);
                    rayIntersect.pointOfEntry.add(location);

                    // Point on the axis at the same fraction as the hit. Subtracting it from the
                    // hit point gives the outward radial normal.
                    MathVec3 vect = new MathVec3();
                    vect.multiply(capVector, num14);
                    vect.add(capsule.loc1);

                    if (rayIntersect.hasNormal) {
                        rayIntersect.normalAtEntry.subtract(rayIntersect.pointOfEntry, vect);
                        rayIntersect.normalAtEntry.normalize();
                    }
                }
            }

            // Same classification for the farther root, which decides where the exit comes from.
            double num15 = (num12 * num4) + num5;

            if (num15 < 0.0) {
                GeoSphere geoSphere5 = capsule.endSphere1;

                if (intersectsSphere(geoSphere5, geoRaySect)) {
                    if (rayIntersect != null && rayIntersect.hasExit) {
                        rayIntersect.distanceToExit = geoRaySect.distanceToExit;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                            rayIntersect.pointOfExit.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtExit.copy(geoRaySect.normalAtExit);
                            }
                        }
                    }
                }
                else {
                    return false;
                }
            }
            else if (num15 > 1.0) {
                GeoSphere geoSphere6 = capsule.endSphere2;

                if (intersectsSphere(geoSphere6, geoRaySect)) {
                    if (rayIntersect != null && rayIntersect.hasExit) {
                        rayIntersect.distanceToExit = geoRaySect.distanceToExit;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                            rayIntersect.pointOfExit.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtExit.copy(geoRaySect.normalAtExit);
                            }
                        }
                    }
                }
                else {
                    return false;
                }
            }
            else if (rayIntersect != null && rayIntersect.hasExit) {
                rayIntersect.distanceToExit = num12;

                if (rayIntersect.hasLocation) {
                    rayIntersect.pointOfExit.multiply(direction, num12);
                    rayIntersect.pointOfExit.add(location);

                    MathVec3 vect = new MathVec3();
                    vect.multiply(capVector, num15);
                    vect.add(capsule.loc1);

                    if (rayIntersect.hasNormal) {
                        rayIntersect.normalAtExit.subtract(rayIntersect.pointOfExit, vect);
                        rayIntersect.normalAtExit.normalize();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same axis projection and quadratic as intersectsCapsule, but the ends are flat discs
        /// tested with intersectsCircle instead of spheres. End-cap hits therefore take the plane's
        /// normal, as chosen by intersectsPlane. loc1 and loc2 must differ for the same reason as
        /// in the capsule test.
        /// </summary>
        public bool intersectsCylinder(GeoCylinder cylinder, GeoRaySect rayIntersect)
        {
            // Scratch section with the caller's flags, filled by the end-circle tests before
            // selected values are copied across.
            GeoRaySect geoRaySect = null;

            if (rayIntersect != null) {
                geoRaySect = new GeoRaySect(rayIntersect.hasEntry, rayIntersect.hasExit, rayIntersect.hasLocation, rayIntersect.hasNormal);
            }

            MathVec3 capVector = new MathVec3(cylinder.loc2);
            capVector.subtract(cylinder.loc1);
            MathVec3 capLoc = new MathVec3(location);
            capLoc.subtract(cylinder.loc1);

            double num = capVector.dot(direction);
            double num2 = capVector.dot(capLoc);
            double num3 = capVector.dot(capVector); // distance^2

            double num4 = num / num3;
            double num5 = num2 / num3;

            MathVec3 capAxisDir = new MathVec3(capVector);
            capAxisDir.multiply(num4);
            capAxisDir.subtract(direction, capAxisDir);

            MathVec3 verticalVec = new MathVec3(capVector);
            verticalVec.multiply(num5);
            verticalVec.subtract(capLoc, verticalVec);

            double num6 = capAxisDir.dot(capAxisDir);
            double num7 = 2.0 * capAxisDir.dot(verticalVec);
            double num8 = verticalVec.dot(verticalVec) - cylinder.radius * cylinder.radius;

            // The ray is parallel to the axis, so it can only pass through the two caps. Both must
            // be hit, and the nearer entry and farther exit are kept.
            if (Math.Abs(num6) < 0.000001) {
                GeoCircle geoCircle = cylinder.endCircle1;
                GeoCircle geoCircle2 = cylinder.endCircle2;
                GeoRaySect geoRaySect2 = null;

                if (rayIntersect != null) {
                    geoRaySect2 = new GeoRaySect(rayIntersect.hasEntry, rayIntersect.hasExit, rayIntersect.hasLocation, rayIntersect.hasNormal);
                }

                // A null scratch section is fine here, because intersectsCircle builds its own
                // when handed null.
                if (!intersectsCircle(geoCircle, geoRaySect) || !intersectsCircle(geoCircle2, geoRaySect2)) {
                    return false;
                }

                if (rayIntersect == null) {
                    return true;
                }

                if (rayIntersect.hasEntry) {
                    if (geoRaySect.distanceToEntry < geoRaySect2.distanceToEntry) {
                        rayIntersect.distanceToEntry = geoRaySect.distanceToEntry;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                            rayIntersect.pointOfEntry.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtEntry.copy(geoRaySect.normalAtEntry);
                            }
                        }
                    }
                    else {
                        rayIntersect.distanceToEntry = geoRaySect2.distanceToEntry;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                            rayIntersect.pointOfEntry.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtEntry.copy(geoRaySect2.normalAtEntry);
                            }
                        }
                    }
                }

                if (rayIntersect.hasExit) {
                    if (geoRaySect.distanceToExit > geoRaySect2.distanceToExit) {
                        rayIntersect.distanceToExit = geoRaySect.distanceToExit;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                            rayIntersect.pointOfExit.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtExit.copy(geoRaySect.normalAtExit);
                            }
                        }
                    }
                    else {
                        rayIntersect.distanceToExit = geoRaySect2.distanceToExit;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                            rayIntersect.pointOfExit.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtExit.copy(geoRaySect2.normalAtExit);
                            }
                        }
                    }
                }

                return true;
            }

            // No real root means the ray's line stays farther than radius from the axis line
            // everywhere.
            double num10 = num7 * num7 - (4.0 * num6 * num8);

            if (num10 < 0.0) {
                return false;
            }

            double num11 = (-num7 - Math.Sqrt(num10)) / (2.0 * num6);
            double num12 = (-num7 + Math.Sqrt(num10)) / (2.0 * num6);

            if (num11 > num12) {
                double num13 = num11;
                num11 = num12;
                num12 = num13;
            }

            // Entry fraction outside [0,1] means the infinite tube is met beyond an end, so the
            // entry must come through that end's disc instead.
            double num14 = (num11 * num4) + num5;

            if (num14 < 0.0) {
                GeoCircle geoCircle3 = cylinder.endCircle1;

                if (intersectsCircle(geoCircle3, geoRaySect)) {
                    if (rayIntersect != null && rayIntersect.hasEntry) {
                        rayIntersect.distanceToEntry = geoRaySect.distanceToEntry;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                            rayIntersect.pointOfEntry.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtEntry.copy(geoRaySect.normalAtEntry);
                            }
                        }
                    }
                }
                else {
                    return false;
                }
            }
            else if (num14 > 1.0) {
                GeoCircle geoCircle4 = cylinder.endCircle2;

                if (intersectsCircle(geoCircle4, geoRaySect)) {
                    if (rayIntersect != null && rayIntersect.hasEntry) {
                        rayIntersect.distanceToEntry = geoRaySect.distanceToEntry;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                            rayIntersect.pointOfEntry.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtEntry.copy(geoRaySect.normalAtEntry);
                            }
                        }
                    }
                }
                else {
                    return false;
                }
            }
            else if (rayIntersect != null && rayIntersect.hasEntry) {
                // Body entry. The normal runs from the matching axis point out to the hit point.
                rayIntersect.distanceToEntry = num11;

                if (rayIntersect.hasLocation) {
                    rayIntersect.pointOfEntry.multiply(direction, num11);
                    rayIntersect.pointOfEntry.add(location);

                    MathVec3 vect = new MathVec3();
                    vect.multiply(capVector, num14);
                    vect.add(cylinder.loc1);

                    if (rayIntersect.hasNormal) {
                        rayIntersect.normalAtEntry.subtract(rayIntersect.pointOfEntry, vect);
                        rayIntersect.normalAtEntry.normalize();
                    }
                }
            }

            // Exit classification mirrors the entry, using the farther root.
            double num15 = (num12 * num4) + num5;

            if (num15 < 0.0) {
                GeoCircle geoCircle5 = cylinder.endCircle1;

                if (intersectsCircle(geoCircle5, geoRaySect)) {
                    if (rayIntersect != null && rayIntersect.hasExit) {
                        rayIntersect.distanceToExit = geoRaySect.distanceToExit;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                            rayIntersect.pointOfExit.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtExit.copy(geoRaySect.normalAtExit);
                            }
                        }
                    }
                }
                else {
                    return false;
                }
            }
            else if (num15 > 1.0) {
                GeoCircle geoCircle6 = cylinder.endCircle2;

                if (intersectsCircle(geoCircle6, geoRaySect)) {
                    if (rayIntersect != null && rayIntersect.hasExit) {
                        rayIntersect.distanceToExit = geoRaySect.distanceToExit;

                        if (rayIntersect.hasLocation) {
                            rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                            rayIntersect.pointOfExit.add(location);

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtExit.copy(geoRaySect.normalAtExit);
                            }
                        }
                    }
                }
                else {
                    return false;
                }
            }
            else if (rayIntersect != null && rayIntersect.hasExit) {
                rayIntersect.distanceToExit = num12;

                if (rayIntersect.hasLocation) {
                    rayIntersect.pointOfExit.multiply(direction, num12);
                    rayIntersect.pointOfExit.add(location);

                    MathVec3 vect = new MathVec3();
                    vect.multiply(capVector, num15);
                    vect.add(cylinder.loc1);

                    if (rayIntersect.hasNormal) {
                        rayIntersect.normalAtExit.subtract(rayIntersect.pointOfExit, vect);
                        rayIntersect.normalAtExit.normalize();
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Passing −1 forwards no face to exclude to containsVector.
        /// </summary>
        public bool intersectsFrustum(GeoFrustum frustum, GeoRaySect rayIntersect)
        {
            return intersectsFrustum(frustum, rayIntersect, -1);
        }

        /// <summary>
        /// Tests the ray against each of the six face planes. A plane hit counts when
        /// containsVector does not call its point disjoint, given the face index and
        /// ignoreThisPlane. The nearest accepted plane supplies the entry and the farthest supplies
        /// the exit. It fails only when no face is accepted. Each intersectsPlane call rewrites
        /// hitBackSide, so afterwards that field reflects the last non-parallel face tested.
        /// </summary>
        public bool intersectsFrustum(GeoFrustum frustum, GeoRaySect rayIntersect, int ignoreThisPlane)
        {
            // Entry, exit and location are always enabled, because the containment check reads
            // pointOfEntry. Normals are computed only if the caller wants them.
            GeoRaySect geoRaySect = new GeoRaySect(true, true, true, rayIntersect != null && rayIntersect.hasNormal);

            int num = -1;
            int num2 = -1;
            double num3 = 0.0;
            double num4 = 0.0;

            bool flag = rayIntersect != null && rayIntersect.hasEntry;
            bool flag2 = rayIntersect != null && rayIntersect.hasExit;

            // Planes are rebuilt on every call, so changes to the frustum since the last test are
            // picked up.
            frustum.createPlanes();

            for (int i = 0; i < 6; i++) {
                // intersectsPlane with both entry and exit enabled gives the same distance and
                // point for both. Each accepted face is therefore one candidate distance, compared
                // against both the running nearest and the running farthest.
                if (intersectsPlane(frustum.planes[i], geoRaySect) && (frustum.containsVector(geoRaySect.pointOfEntry, i, ignoreThisPlane) != GeoContain.disjoint)) {
                    // Keeps the smallest accepted distance as the entry. Negative distances are
                    // compared like any other, so a face behind the origin can win.
                    if (num < 0 || geoRaySect.distanceToEntry < num3) {
                        num = i;
                        num3 = geoRaySect.distanceToEntry;

                        if (flag) {
                            rayIntersect.distanceToEntry = geoRaySect.distanceToEntry;

                            if (rayIntersect.hasLocation) {
                                rayIntersect.pointOfEntry.copy(geoRaySect.pointOfEntry);
                            }

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtEntry.copy(geoRaySect.normalAtEntry);
                            }
                        }
                    }

                    // Keeps the largest accepted distance as the exit. The first accepted face
                    // sets both entry and exit.
                    if (num2 < 0 || geoRaySect.distanceToExit > num4) {
                        num2 = i;
                        num4 = geoRaySect.distanceToExit;

                        if (flag2) {
                            rayIntersect.distanceToExit = geoRaySect.distanceToExit;

                            if (rayIntersect.hasLocation) {
                                rayIntersect.pointOfExit.copy(geoRaySect.pointOfExit);
                            }

                            if (rayIntersect.hasNormal) {
                                rayIntersect.normalAtExit.copy(geoRaySect.normalAtExit);
                            }
                        }
                    }
                }
            }

            geoRaySect.dispose();

            // The first accepted face sets num and num2 together, so this is false only when no
            // face was accepted.
            if ((num < 0) || (num2 < 0)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Solves n·(location + t*direction) + distance = 0 for t. Only rays nearly parallel to the
        /// plane fail. A hit behind the origin is reported with negative t.
        /// </summary>
        public bool intersectsPlane(GeoPlane plane, GeoRaySect rayIntersect)
        {
            // The sign of this dot product tells which side is hit. Negative means the ray travels
            // against the plane normal, striking its front.
            double num = direction.dot(plane.normal);

            if (Math.Abs(num) < GeoRay.kEpsilon) {
                return false;
            }

            // With no section, hitBackSide is not touched.
            if (rayIntersect == null) {
                return true;
            }

            hitBackSide = false;

            if (rayIntersect.hasEntry) {
                // For example, plane normal (0,1,0) with distance −2 (the plane y = 2), origin
                // (0,0,0) and direction (0,1,0) give t = (2 − 0)/1 = 2.
                rayIntersect.distanceToEntry = (-plane.distance - plane.normal.dot(location)) / num;

                if (rayIntersect.hasLocation) {
                    rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                    rayIntersect.pointOfEntry.add(location);
                }

                if (rayIntersect.hasNormal) {
                    // The entry normal is made to face the incoming ray. In the example num is 1,
                    // so the back side is hit, the normal becomes (0,−1,0) and hitBackSide is set.
                    // hitBackSide is set only on this hasNormal path.
                    if (num < 0.0) {
                        rayIntersect.normalAtEntry.copy(plane.normal);
                    }
                    else {
                        hitBackSide = true;
                        rayIntersect.normalAtEntry.invert(plane.normal);
                    }
                }

                // A plane has no thickness, so the exit shares the entry's distance and point,
                // with the normal turned the opposite way.
                if (rayIntersect.hasExit) {
                    rayIntersect.distanceToExit = rayIntersect.distanceToEntry;

                    if (rayIntersect.hasLocation) {
                        rayIntersect.pointOfExit.copy(rayIntersect.pointOfEntry);
                    }

                    if (rayIntersect.hasNormal) {
                        rayIntersect.normalAtExit.invert(rayIntersect.normalAtEntry);
                    }
                }
            }
            else if (rayIntersect.hasExit) {
                rayIntersect.distanceToExit = (-plane.distance - plane.normal.dot(location)) / num;

                if (rayIntersect.hasLocation) {
                    rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                    rayIntersect.pointOfExit.add(location);
                }

                if (rayIntersect.hasNormal) {
                    if (num < 0.0) {
                        rayIntersect.normalAtExit.invert(plane.normal);
                    }
                    else {
                        rayIntersect.normalAtExit.copy(plane.normal);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Finds the closest points between this ray's line and the segment's ray. The point on the
        /// segment side is clamped to the nearer endpoint when it falls outside the segment.
        /// intersectThis stays the unclamped closest point on this ray's line.
        /// </summary>
        public bool intersectsLine(GeoLine line, MathVec3 intersectThis, MathVec3 intersectThat)
        {
            if (!intersectsRay(line.lineRay, intersectThis, intersectThat)) {
                return false;
            }

            // If a point lies beyond either end of the segment, it is farther than the segment
            // length from the opposite endpoint. Squared distances are compared to avoid square
            // roots.
            double num = line.length * line.length;
            double num2 = line.loc1.distanceSquared(intersectThat);
            double num3 = line.loc2.distanceSquared(intersectThat);

            // For example, for segment (0,0,0)–(10,0,0) and a closest point (12,0,0): 144 > 100,
            // so it is clamped, and the loc2 distance (4) is the smaller, so loc2 is used.
            if ((num2 > num) || (num3 > num)) {
                if (num2 < num3) {
                    intersectThat.copy(line.loc1);
                }
                else {
                    intersectThat.copy(line.loc2);
                }
            }

            return true;
        }

        /// <summary>
        /// Same as the GeoLine overload, but the segment's ray is built here from vertex1 toward
        /// vertex2 and its normalized direction. The squared length is measured directly.
        /// </summary>
        public bool intersectsLine(MathVec3 vertex1, MathVec3 vertex2, MathVec3 intersectThis, MathVec3 intersectThat)
        {
            GeoRay ray = new GeoRay(vertex1, vertex2);

            if (!intersectsRay(ray, intersectThis, intersectThat)) {
                return false;
            }

            double num = vertex1.distanceSquared(vertex2);
            double num2 = vertex1.distanceSquared(intersectThat);
            double num3 = vertex2.distanceSquared(intersectThat);

            if ((num2 > num) || (num3 > num)) {
                if (num2 < num3) {
                    intersectThat.copy(vertex1);
                }
                else {
                    intersectThat.copy(vertex2);
                }
            }

            return true;
        }

        /// <summary>
        /// Same closest-point test as intersectsLine, but a point outside the segment makes the
        /// test fail instead of being clamped, and intersectThat is left unclamped.
        /// </summary>
        public bool intersectsLine2D(MathVec3 vertex1, MathVec3 vertex2, MathVec3 intersectThis, MathVec3 intersectThat)
        {
            GeoRay ray = new GeoRay(vertex1, vertex2);

            if (!intersectsRay(ray, intersectThis, intersectThat)) {
                return false;
            }

            double num = vertex1.distanceSquared(vertex2);
            double num2 = vertex1.distanceSquared(intersectThat);
            double num3 = vertex2.distanceSquared(intersectThat);

            if ((num2 > num) || (num3 > num)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Computes the closest points between the two infinite lines. It returns true whenever the
        /// lines are not parallel, even if they are skew and the two points differ. Neither
        /// parameter is restricted to the forward half of its ray.
        /// </summary>
        public bool intersectsRay(GeoRay ray, MathVec3 intersectThis, MathVec3 intersectThat)
        {
            double a = direction.dot(direction);
            double b = direction.dot(ray.direction);
            double c = ray.direction.dot(ray.direction);
            double num = (a * c) - (b * b);

            // An exactly zero denominator means parallel lines. There is no tolerance, so nearly
            // parallel lines produce very large parameters.
            if (num == 0) {
                return false;
            }

            MathVec3 difVector = new MathVec3(location);
            difVector.subtract(ray.location);

            double num3 = direction.dot(difVector);
            double num4 = ray.direction.dot(difVector);

            // For example, this ray from (0,0,0) along (1,0,0) and the other from (5,−3,1) along
            // (0,1,0) give num = 1, num3 = −5 and num4 = 3. So num5 = 5 and num6 = 3, and the
            // closest points are (5,0,0) and (5,0,1), one unit apart.
            double num5 = (b * num4 - num3 * c) / num;
            double num6 = (a * num4 - num3 * b) / num;

            intersectThis.multiply(direction, num5);
            intersectThis.add(location);

            intersectThat.multiply(ray.direction, num6);
            intersectThat.add(ray.location);

            return true;
        }

        /// <summary>
        /// Unpacks the sphere and forwards to the center/radius overload.
        /// </summary>
        public bool intersectsSphere(GeoSphere sphere, GeoRaySect rayIntersect)
        {
            return intersectsSphere(sphere.center, sphere.radius, rayIntersect);
        }

        /// <summary>
        /// Solves |location + t*direction − center|² = radius² as a quadratic. It does not assume
        /// unit direction, since the leading coefficient is direction·direction. For example, with
        /// center (0,0,5), radius 1, origin (0,0,0) and direction (0,0,1), the coefficients are 1,
        /// −10 and 24, the discriminant is 4, and the distances are 4 and 6.
        /// </summary>
        public bool intersectsSphere(MathVec3 sphereCenter, double sphereRadius, GeoRaySect rayIntersect)
        {
            double num = location.x - sphereCenter.x;
            double num2 = location.y - sphereCenter.y;
            double num3 = location.z - sphereCenter.z;

            double num4 = direction.dot(direction);
            double num5 = 2.0 * ((num * direction.x) + (num2 * direction.y) + (num3 * direction.z));
            double num6 = ((num * num) + (num2 * num2) + (num3 * num3) - (sphereRadius * sphereRadius));
            double num7 = (num5 * num5) - (4.0 * num4 * num6);

            // A zero discriminant (a tangent ray) still counts as a hit, with entry equal to exit.
            if (num7 < 0.0) {
                return false;
            }

            if (rayIntersect == null) {
                return true;
            }

            // Both distances are written whatever hasEntry and hasExit say. An origin inside the
            // sphere gives a negative entry.
            rayIntersect.distanceToEntry = (-num5 - Math.Sqrt(num7)) / (2.0 * num4);
            rayIntersect.distanceToExit = (-num5 + Math.Sqrt(num7)) / (2.0 * num4);

            // The leading coefficient is positive for any non-zero direction, so the order is
            // already right. The swap only enforces it.
            if (rayIntersect.distanceToEntry > rayIntersect.distanceToExit) {
                double num8 = rayIntersect.distanceToEntry;
                rayIntersect.distanceToEntry = rayIntersect.distanceToExit;
                rayIntersect.distanceToExit = num8;
            }

            // Points and normals need hasLocation. Both normals point outward from the center,
            // including at the exit.
            if (rayIntersect.hasLocation) {
                if (rayIntersect.hasEntry) {
                    rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                    rayIntersect.pointOfEntry.add(location);

                    if (rayIntersect.hasNormal) {
                        rayIntersect.normalAtEntry.subtract(rayIntersect.pointOfEntry, sphereCenter);
                        rayIntersect.normalAtEntry.normalize();
                    }
                }

                if (rayIntersect.hasExit) {
                    rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                    rayIntersect.pointOfExit.add(location);

                    if (rayIntersect.hasNormal) {
                        rayIntersect.normalAtExit.subtract(rayIntersect.pointOfExit, sphereCenter);
                        rayIntersect.normalAtExit.normalize();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Unpacks the triangle's three corners and forwards to the vertex overload.
        /// </summary>
        public bool intersectsTriangle(GeoTriangle triangle, GeoRaySect rayIntersect)
        {
            return intersectsTriangle(triangle.loc1, triangle.loc2, triangle.loc3, rayIntersect);
        }

        /// <summary>
        /// Uses the Möller–Trumbore barycentric test on both faces. u and v are the weights of
        /// vertex2 and vertex3, and t is the distance along direction. For example, the triangle
        /// (0,0,0),(1,0,0),(0,1,0) with origin (0.25,0.25,−1) and direction (0,0,1) gives det = −1,
        /// u = 0.25, v = 0.25 and t = 1. Negative t is not rejected.
        /// </summary>
        public bool intersectsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, GeoRaySect rayIntersect)
        {
            // Reset before any early return, so a miss or a null section also leaves it false.
            hitBackSide = false;

            // find vectors for two edges of the triangle sharing vert0
            double dx1 = vertex2.x - vertex1.x;
            double dy1 = vertex2.y - vertex1.y;
            double dz1 = vertex2.z - vertex1.z;

            double dx2 = vertex3.x - vertex1.x;
            double dy2 = vertex3.y - vertex1.y;
            double dz2 = vertex3.z - vertex1.z;

            // cross product of the ray dir and edge2 - first part of determinant
            double crossx = direction.y * dz2 - direction.z * dy2;
            double crossy = direction.z * dx2 - direction.x * dz2;
            double crossz = direction.x * dy2 - direction.y * dx2;

            // dot product of edge1 with cross - this is the determinant
            double det = dx1 * crossx + dy1 * crossy + dz1 * crossz;

            // if determinant is near zero, ray lies in plane of triangle
            if (Math.Abs(det) < GeoRay.kEpsilon) {
                return false;
            }

            // Multiplying by the reciprocal replaces the three later divisions by det.
            double invdet = 1.0 / det;

            // calculate distance from vert0 to ray origin
            double dx = location.x - vertex1.x;
            double dy = location.y - vertex1.y;
            double dz = location.z - vertex1.z;

            // dot product of difVector and cross - second part of determinant
            double u = dx * crossx + dy * crossy + dz * crossz;
            u *= invdet;

            // u is the weight of vertex2. A hit inside the triangle needs it between 0 and 1.
            if ((u < 0.0) || (u > 1.0)) {
                return false;
            }

            // Cross product of the origin offset with the first edge, reused for both v and t.
            double qx = dy * dz1 - dz * dy1;
            double qy = dz * dx1 - dx * dz1;
            double qz = dx * dy1 - dy * dx1;

            double v = direction.x * qx + direction.y * qy + direction.z * qz;
            v *= invdet;

            // v is the weight of vertex3. v below 0, or u + v above 1, puts the point outside the
            // triangle.
            if ((v < 0.0) || ((u + v) > 1.0)) {
                return false;
            }

            double t = (dx2 * qx + dy2 * qy + dz2 * qz);
            t *= invdet;

            if (rayIntersect == null) {
                return true;
            }
            else if (rayIntersect.hasEntry) {
                rayIntersect.distanceToEntry = t;

                if (rayIntersect.hasLocation) {
                    rayIntersect.pointOfEntry.multiply(direction, rayIntersect.distanceToEntry);
                    rayIntersect.pointOfEntry.add(location);
                }

                // The normal is edge1 × edge2, which follows the winding vertex1→vertex2→vertex3.
                // In the example it is (0,0,1), and direction·normal = 1 > 0, so it is flipped to
                // (0,0,−1) to face the ray and hitBackSide is set.
                if (rayIntersect.hasNormal) {
                    rayIntersect.normalAtEntry.x = dy1 * dz2 - dz1 * dy2;
                    rayIntersect.normalAtEntry.y = dz1 * dx2 - dx1 * dz2;
                    rayIntersect.normalAtEntry.z = dx1 * dy2 - dy1 * dx2;

                    rayIntersect.normalAtEntry.normalize();

                    if (direction.dot(rayIntersect.normalAtEntry) > 0.0) {
                        hitBackSide = true;
                        rayIntersect.normalAtEntry.invert();
                    }
                }

                // A flat triangle gives an exit identical to the entry, with the normal reversed.
                if (rayIntersect.hasExit) {
                    rayIntersect.distanceToExit = rayIntersect.distanceToEntry;

                    if (rayIntersect.hasLocation) {
                        rayIntersect.pointOfExit.copy(rayIntersect.pointOfEntry);
                    }

                    if (rayIntersect.hasNormal) {
                        rayIntersect.normalAtExit.invert(rayIntersect.normalAtEntry);
                    }
                }
            }
            else if (rayIntersect.hasExit) {
                rayIntersect.distanceToExit = t;

                if (rayIntersect.hasLocation) {
                    rayIntersect.pointOfExit.multiply(direction, rayIntersect.distanceToExit);
                    rayIntersect.pointOfExit.add(location);
                }

                if (rayIntersect.hasNormal) {
                    rayIntersect.normalAtExit.x = dy1 * dz2 - dz1 * dy2;
                    rayIntersect.normalAtExit.y = dz1 * dx2 - dx1 * dz2;
                    rayIntersect.normalAtExit.z = dx1 * dy2 - dy1 * dx2;

                    rayIntersect.normalAtExit.normalize();

                    if (direction.dot(rayIntersect.normalAtExit) < 0.0) {
                        rayIntersect.normalAtExit.invert();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Finds where this ray crosses two triangle edges using intersectsLine2D, which accepts an
        /// edge only if the closest point lies within that edge. The distances are straight-line
        /// distances from location, made negative for points behind it, and the result is ordered
        /// so that entry comes first. rayIntersect must not be null, because its flags are read
        /// immediately. Distances and points are always written, whatever hasEntry or hasExit say.
        /// </summary>
        public bool intersectsTriangle2D(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, GeoRaySect rayIntersect)
        {
            MathVec3 vertex = new MathVec3();
            double num = 0.0;
            double num2 = 0.0;

            // Location is forced on because the edge points are written into pointOfEntry and
            // pointOfExit. The caller's flag is restored afterwards.
            bool hasLocation = rayIntersect.hasLocation;
            rayIntersect.enableLocation();

            bool flag = true;

            // Edge vertex1–vertex2 is tried first for the entry point. `vertex` only takes the
            // unused closest point on this ray and later serves as swap space.
            if (intersectsLine2D(vertex1, vertex2, vertex, rayIntersect.pointOfEntry)) {
                num = location.distance(rayIntersect.pointOfEntry);

                // The short-circuit means vertex3–vertex1 is tried only if vertex2–vertex3 misses.
                // The first edge that hits fills pointOfExit.
                if (!intersectsLine2D(vertex2, vertex3, vertex, rayIntersect.pointOfExit) && !intersectsLine2D(vertex3, vertex1, vertex, rayIntersect.pointOfExit)) {
                    flag = false;
                }

                num2 = location.distance(rayIntersect.pointOfExit);
            }
            else if (intersectsLine2D(vertex2, vertex3, vertex, rayIntersect.pointOfEntry)) {
                num = location.distance(rayIntersect.pointOfEntry);

                if (!intersectsLine2D(vertex3, vertex1, vertex, rayIntersect.pointOfExit)) {
                    flag = false;
                }

                num2 = location.distance(rayIntersect.pointOfExit);
            }
            else {
                flag = false;
            }

            rayIntersect.hasLocation = hasLocation;

            // Distances from location are always non-negative, so pointIsForward supplies the sign
            // for points behind the origin.
            if (!pointIsForward(rayIntersect.pointOfEntry)) {
                num = -num;
            }

            if (!pointIsForward(rayIntersect.pointOfExit)) {
                num2 = -num2;
            }

            // Orders the two signed distances so the entry is the nearer one along the ray. The
            // points are swapped too, but only when both edges hit.
            if (num2 < num) {
                rayIntersect.distanceToEntry = num2;
                rayIntersect.distanceToExit = num;

                if (flag) {
                    vertex.copy(rayIntersect.pointOfEntry);
                    rayIntersect.pointOfEntry.copy(rayIntersect.pointOfExit);
                    rayIntersect.pointOfExit.copy(vertex);
                }
            }
            else {
                rayIntersect.distanceToEntry = num;
                rayIntersect.distanceToExit = num2;
            }

            return flag;
        }

        /// <summary>
        /// Intersects the circle's plane, then accepts the hit only if it lies within
        /// circle.sphere.radius of circle.sphere.center, measured squared. Because this goes
        /// through intersectsPlane, it also updates hitBackSide when a section is given.
        /// </summary>
        public bool intersectsCircle(GeoCircle circle, GeoRaySect rayIntersect)
        {
            if (rayIntersect != null) {
                bool hasEntry = rayIntersect.hasEntry;
                bool hasLocation = rayIntersect.hasLocation;

                // The disc check needs the entry point, so entry and location are switched on for
                // the plane test and restored afterwards. Exit data follows the caller's own
                // flags.
                rayIntersect.enableEntry();
                rayIntersect.enableLocation();

                bool flag = intersectsPlane(circle.plane, rayIntersect);

                // Compares squared distances. For example, a center at the origin, radius 2 and a
                // hit at (1,1,0) give 2 ≤ 4, so it is accepted.
                if (flag && (circle.sphere.center.distanceSquared(rayIntersect.pointOfEntry) > (circle.sphere.radius * circle.sphere.radius))) {
                    flag = false;
                }

                rayIntersect.hasEntry = hasEntry;
                rayIntersect.hasLocation = hasLocation;

                return flag;
            }

            // Without a caller section, a scratch one with entry and location only is used to
            // obtain the hit point.
            GeoRaySect geoRaySect = new GeoRaySect(true, false, true, false);
            bool flag2 = intersectsPlane(circle.plane, geoRaySect);

            if (flag2 && (circle.sphere.center.distanceSquared(geoRaySect.pointOfEntry) > (circle.sphere.radius * circle.sphere.radius))) {
                flag2 = false;
            }

            return flag2;
        }

        /// <summary>
        /// True only when the point lies exactly on the ray's infinite line, either side of the
        /// origin. Equality is exact, with no tolerance.
        /// </summary>
        public bool intersectsVector(MathVec3 point)
        {
            return vectorDistanceSquared(point) == 0.0;
        }

        /// <summary>
        /// Length of direction × (point − location), which is the perpendicular distance to the
        /// ray's infinite line when direction has unit length. For example, origin (0,0,0),
        /// direction (0,1,0) and point (3,7,0) give the cross product (0,0,−3), so the distance is
        /// 3.
        /// </summary>
        public double vectorDistance(MathVec3 point)
        {
            double dx = (point.x - location.x);
            double dy = (point.y - location.y);
            double dz = (point.z - location.z);

            double crossX = (direction.y * dz) - (dy * direction.z);
            double crossY = (direction.z * dx) - (dz * direction.x);
            double crossZ = (direction.x * dy) - (dx * direction.y);

            return Math.Sqrt(crossX * crossX + crossY * crossY + crossZ * crossZ);
        }

        /// <summary>
        /// Same cross product as vectorDistance without the square root, for cheaper comparisons.
        /// </summary>
        public double vectorDistanceSquared(MathVec3 point)
        {
            double dx = (point.x - location.x);
            double dy = (point.y - location.y);
            double dz = (point.z - location.z);

            double crossX = (direction.y * dz) - (dy * direction.z);
            double crossY = (direction.z * dx) - (dz * direction.x);
            double crossZ = (direction.x * dy) - (dx * direction.y);

            return crossX * crossX + crossY * crossY + crossZ * crossZ;
        }

        /// <summary>
        /// Projects the point onto the ray's line: location + direction·((point −
        /// location)·direction). This is exact only for unit direction. result serves as scratch
        /// between steps, so it must not be this ray's location or direction object.
        /// </summary>
        public void vectorIntersection(MathVec3 point, MathVec3 result)
        {
            result.subtract(point, location);
            result.multiply(direction, direction.dot(result));
            result.add(location);
        }

        /// <summary>
        /// Applies the matrix to both vectors in place. Direction is not renormalized afterward, so
        /// any scaling in the matrix changes the units of later hit distances.
        /// </summary>
        public void transformViaMatrix4(MathMat4 matrix)
        {
            matrix.multiplyVector3(location);
            matrix.multiplyVector3(direction);
        }

        public void transformViaMatrix3(MathMat3 matrix)
        {
            matrix.multiplyVector3(location);
            matrix.multiplyVector3(direction);
        }

        /// <summary>
        /// Rotates both the origin and the heading about the coordinate origin.
        /// </summary>
        public void transformViaQuat(MathQuat quat)
        {
            quat.rotateVector(location);
            quat.rotateVector(direction);
        }

        /// <summary>
        /// Rotates the origin about anchor by shifting it there and back. Direction has no
        /// position, so it is rotated directly.
        /// </summary>
        public void transformViaQuat(MathQuat quat, MathVec3 anchor)
        {
            location.subtract(anchor);
            quat.rotateVector(location);
            location.add(anchor);

            quat.rotateVector(direction);
        }

        /// <summary>
        /// Scales only the origin, about the coordinate origin. Direction is left unchanged.
        /// </summary>
        public void transformViaScale(double scale)
        {
            location.multiply(scale);
        }

        /// <summary>
        /// Scales the origin's offset from anchor, leaving anchor itself fixed and direction
        /// unchanged.
        /// </summary>
        public void transformViaScale(double scale, MathVec3 anchor)
        {
            location.subtract(anchor);
            location.multiply(scale);
            location.add(anchor);
        }

        /// <summary>
        /// Translates the origin only. A direction is unaffected by translation.
        /// </summary>
        public void transformViaOffset(MathVec3 offset)
        {
            location.add(offset);
        }

        public void transformViaOffset(double offsetX, double offsetY, double offsetZ)
        {
            location.x += offsetX;
            location.y += offsetY;
            location.z += offsetZ;
        }
    }
}
