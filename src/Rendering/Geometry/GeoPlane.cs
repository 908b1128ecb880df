/*
 * Represents an infinite plane as a normal and a distance term, where a point p lies on it when
 * normal·p + distance equals zero, so distance is the negated dot of the normal with any point on
 * it. Constructors and the set overloads build that pair from raw numbers, from a point on the
 * plane, or from three points. Most tests then evaluate the same signed expression and compare its
 * sign with zero or with a radius. The static intersectionPoint solves three planes for one point,
 * and intersectsPlane solves two planes for a ray. The transform methods rewrite normal and
 * distance in place, and results go into caller-supplied objects rather than being returned.
 */
using Rendering.Mathe;

namespace Rendering.Geometry
{

    public class GeoPlane
    {

        /// <summary>
        /// Kept as its own MathVec3 instance: every constructor copies the vector passed in, so
        /// later changes to the caller's vector don't move the plane. Several methods are exact
        /// only for a unit-length normal, which normalize and the three-point paths produce.
        /// </summary>
        public MathVec3 normal;
        /// <summary>
        /// Signed term of the plane equation; for a unit normal its negation is how far the plane
        /// lies from the origin along the normal, so the plane y = 2 with normal (0,1,0) stores -2.
        /// </summary>
        public double distance;

        /// <summary>
        /// Defaults to the plane y = 0 facing +y.
        /// </summary>
        public GeoPlane()
        {
            this.normal = new MathVec3(0, 1, 0);
            this.distance = 0;
        }

        public GeoPlane(GeoPlane target)
        {
            this.normal = new MathVec3(target.normal);
            this.distance = target.distance;
        }

        public GeoPlane(MathVec3 normal, double distance)
        {
            this.normal = new MathVec3(normal);
            this.distance = distance;
        }

        /// <summary>
        /// distance is set to -normal·locationOnPlane so that locationOnPlane satisfies the plane
        /// equation; normal (0,1,0) through (5,2,7) gives -2.
        /// </summary>
        public GeoPlane(MathVec3 normal, MathVec3 locationOnPlane)
        {
            this.normal = new MathVec3(normal);
            this.distance = -normal.dot(locationOnPlane);
        }

        /// <summary>
        /// The normal is flipped before distance is derived, so the flipped plane still passes
        /// through locationOnPlane and only its front and back sides swap.
        /// </summary>
        public GeoPlane(MathVec3 normal, MathVec3 locationOnPlane, bool invertNormal)
        {
            this.normal = new MathVec3(normal);

            if (invertNormal)
            {
                this.normal.invert();
            }

            this.distance = -this.normal.dot(locationOnPlane);
        }

        /// <summary>
        /// Builds the normal from the edges vec1→vec2 and vec1→vec3, crossed and normalized, so the
        /// order of the three points decides which side is the front.
        /// </summary>
        public GeoPlane(MathVec3 vec1, MathVec3 vec2, MathVec3 vec3)
        {
            this.normal = new MathVec3(vec2);
            this.normal.subtract(vec1);

            MathVec3 vec3b = new MathVec3(vec3);
            vec3b.subtract(vec1);

            this.normal.cross(vec3b);
            this.normal.normalize();

            this.distance = -this.normal.dot(vec1);
        }

        public GeoPlane(double normalX, double normalY, double normalZ, double distance)
        {
            this.normal = new MathVec3(normalX, normalY, normalZ);
            this.distance = distance;
        }

        /// <summary>
        /// Solves the three plane equations in cross-product form: the result is (da(b×c) + db(c×a)
        /// + dc(a×b)) divided by -(a·(b×c)); TA, TB and TD hold those cross products and TX the
        /// denominator. For x = 1, y = 2 and z = 3 given as unit axis normals with distances -1, -2
        /// and -3, TA is (-1,0,0), TB is (0,-2,0), TD is (0,0,-3) and TX is -1, giving (1,2,3). If
        /// two normals are parallel, TX is zero and the division is still made.
        /// </summary>
        public static void intersectionPoint(GeoPlane a, GeoPlane b, GeoPlane c, MathVec3 result)
        {
            double TDx = ((a.normal.y * b.normal.z) - (b.normal.y * a.normal.z)) * c.distance;
            double TDy = ((a.normal.z * b.normal.x) - (b.normal.z * a.normal.x)) * c.distance;
            double TDz = ((a.normal.x * b.normal.y) - (b.normal.x * a.normal.y)) * c.distance;

            double TBx = ((c.normal.y * a.normal.z) - (a.normal.y * c.normal.z)) * b.distance;
            double TBy = ((c.normal.z * a.normal.x) - (a.normal.z * c.normal.x)) * b.distance;
            double TBz = ((c.normal.x * a.normal.y) - (a.normal.x * c.normal.y)) * b.distance;

            double TAx = ((b.normal.y * c.normal.z) - (c.normal.y * b.normal.z));
            double TAy = ((b.normal.z * c.normal.x) - (c.normal.z * b.normal.x));
            double TAz = ((b.normal.x * c.normal.y) - (c.normal.x * b.normal.y));

            // TX uses the raw b×c, which is why TA is scaled by a.distance only after this line.
            double TX = -((a.normal.x * TAx) + (a.normal.y * TAy) + (a.normal.z * TAz));

            TAx = TAx * a.distance;
            TAy = TAy * a.distance;
            TAz = TAz * a.distance;

            result.x = ((TAx + TBx + TDx) / TX);
            result.y = ((TAy + TBy + TDy) / TX);
            result.z = ((TAz + TBz + TDz) / TX);
        }

        /// <summary>
        /// Signed value of the plane equation at point; it equals the true distance only when
        /// planeNormal is unit length.
        /// </summary>
        public static double vectorDistance(MathVec3 planeNormal, double planeDistance, MathVec3 point)
        {
            return ((planeNormal.x * point.x) + (planeNormal.y * point.y) + (planeNormal.z * point.z) + planeDistance);
        }

        /// <summary>
        /// Static form of the instance intersectsVector: only an exact zero counts as intersecting,
        /// with no tolerance.
        /// </summary>
        public static GeoPlaneSect intersectsVector(MathVec3 planeNormal, double planeDistance, MathVec3 point)
        {
            double value = (planeNormal.x * point.x) + (planeNormal.y * point.y) + (planeNormal.z * point.z) + planeDistance;

            if (value > 0)
            {
                return GeoPlaneSect.front;
            }
            else if (value < 0)
            {
                return GeoPlaneSect.back;
            }

            return GeoPlaneSect.intersecting;
        }

        /// <summary>
        /// Drops the normal reference; afterwards any method that reads normal throws, so this must
        /// be the last call on the instance.
        /// </summary>
        public void dispose()
        {
            if (this.normal != null)
            {
                this.normal = null;
            }
        }

        /// <summary>
        /// Unlike the constructors, the set overloads copy into the existing normal instance, so
        /// any reference already held to it sees the new values.
        /// </summary>
        public void set(MathVec3 normal, double distance)
        {
            this.normal.copy(normal);
            this.distance = distance;
        }

        public void set(MathVec3 normal, MathVec3 locationOnPlane)
        {
            this.normal.copy(normal);
            this.distance = -normal.dot(locationOnPlane);
        }

        public void set(MathVec3 normal, MathVec3 locationOnPlane, bool invertNormal)
        {
            this.normal.copy(normal);

            if (invertNormal)
            {
                this.normal.invert();
            }

            this.distance = -this.normal.dot(locationOnPlane);
        }

        public void set(double normalX, double normalY, double normalZ, double distance)
        {
            this.normal.x = normalX;
            this.normal.y = normalY;
            this.normal.z = normalZ;

            this.distance = distance;
        }

        /// <summary>
        /// Same construction as the three-point constructor, reusing the existing normal and
        /// allocating only the second edge vector.
        /// </summary>
        public void set(MathVec3 vec1, MathVec3 vec2, MathVec3 vec3)
        {
            this.normal.subtract(vec2, vec1);

            MathVec3 vec3b = new MathVec3(vec3);
            vec3b.subtract(vec1);

            this.normal.cross(vec3b);
            this.normal.normalize();

            this.distance = -this.normal.dot(vec1);
        }

        public void copy(GeoPlane target)
        {
            this.normal.copy(target.normal);
            this.distance = target.distance;
        }

        /// <summary>
        /// distance is compared exactly, so planes that differ only by rounding, or by a common
        /// scale of normal and distance, do not count as the same here.
        /// </summary>
        public bool isSameAs(GeoPlane target)
        {
            return this.normal.isSameAs(target.normal) && this.distance == target.distance;
        }

        /// <summary>
        /// Scales normal and distance by the same factor, which leaves the set of points unchanged:
        /// normal (0,2,0) with distance -4 becomes (0,1,0) with -2, and both describe the plane y =
        /// 2. A zero-length normal makes the factor infinite.
        /// </summary>
        public void normalize()
        {
            double normalLength = 1 / this.normal.length();

            this.normal.multiply(normalLength);
            this.distance *= normalLength;
        }

        /// <summary>
        /// Writes the normalized form of target into this instance, leaving target as it was.
        /// </summary>
        public void normalize(GeoPlane target)
        {
            double normalLength = 1 / target.normal.length();

            this.normal.multiply(target.normal, normalLength);
            this.distance = target.distance * normalLength;
        }

        /// <summary>
        /// Treats the plane as the 4-vector (normal, distance): a w of 1 gives the point test of
        /// dotCoordinate, and a w of 0 gives the pure direction product of dotNormal.
        /// </summary>
        public double dot(MathVec4 value)
        {
            return this.normal.x * value.x + this.normal.y * value.y + this.normal.z * value.z + this.distance * value.w;
        }

        public double dotCoordinate(MathVec3 value)
        {
            return this.normal.x * value.x + this.normal.y * value.y + this.normal.z * value.z + this.distance;
        }

        public double dotNormal(MathVec3 normal)
        {
            return this.normal.x * normal.x + this.normal.y * normal.y + this.normal.z * normal.z;
        }

        public bool intersectsPlane(GeoPlane plane, GeoRay planeIntersect)
        {
            return intersectsPlane(plane.normal, plane.distance, planeIntersect);
        }

        /// <summary>
        /// Computes the line where this plane meets the other. The direction is this.normal ×
        /// planeNormal, and the location is one point on both planes, found by setting one
        /// coordinate to zero and solving the remaining 2×2 system. For parallel planes it returns
        /// false, after still filling the ray with a direction lying in this plane and this plane's
        /// offset point.
        /// </summary>
        public bool intersectsPlane(MathVec3 planeNormal, double planeDistance, GeoRay planeIntersect)
        {
            planeIntersect.direction.x = (this.normal.y * planeNormal.z) - (planeNormal.y * this.normal.z);
            planeIntersect.direction.y = (this.normal.z * planeNormal.x) - (planeNormal.z * this.normal.x);
            planeIntersect.direction.z = (this.normal.x * planeNormal.y) - (planeNormal.x * this.normal.y);

            planeIntersect.direction.normalize();

            double absX;
            double absY;
            double absZ;

            // A direction within 1e-06 on every axis after normalizing means the normals are
            // parallel or opposite, so there is no single line.
            if (planeIntersect.direction.x < 1e-06 && planeIntersect.direction.x > -1e-06 && planeIntersect.direction.y < 1e-06 && planeIntersect.direction.y > -1e-06 && planeIntersect.direction.z < 1e-06 && planeIntersect.direction.z > -1e-06)
            {
                // Either direction below is perpendicular to this.normal. When the normal lies
                // along z, (-nz,0,nx) is used; otherwise (ny,-nx,0) is used, which would be zero
                // in the z case.
                if (this.normal.x < 1e-06 && this.normal.x > -1e-06 && this.normal.y < 1e-06 && this.normal.y > -1e-06)
                {
                    planeIntersect.direction.x = -this.normal.z;
                    planeIntersect.direction.y = 0;
                    planeIntersect.direction.z = this.normal.x;
                }
                else
                {
                    planeIntersect.direction.x = this.normal.y;
                    planeIntersect.direction.y = -this.normal.x;
                    planeIntersect.direction.z = 0;
                }

                getOffset(planeIntersect.location);

                return false;
            }
            else
            {
                // det1 equals the y component of the unnormalized cross product and is the
                // determinant for solving x and z with y fixed at 0. With this plane z = 0 (normal
                // (0,0,1), distance 0) and the other x = 2 (normal (1,0,0), distance -2), det1 is
                // 1 and the location comes out (2,0,0).
                double det1 = -(planeNormal.z * this.normal.x - this.normal.z * planeNormal.x);

                if (det1 < 0)
                {
                    absX = -det1;
                }
                else
                {
                    absX = det1;
                }

                // A determinant above 0.05 is taken as well conditioned; the axes are tried in the
                // order y, x, z, and the first one that passes is used.
                if (absX > 0.05)
                {
                    planeIntersect.location.x = (planeNormal.z * this.distance - this.normal.z * planeDistance) / det1;
                    planeIntersect.location.y = 0;
                    planeIntersect.location.z = (this.normal.x * planeDistance - planeNormal.x * this.distance) / det1;
                }
                else
                {
                    // det2 equals the x component of the cross product and fixes x at 0.
                    double det2 = -(planeNormal.y * this.normal.z - this.normal.y * planeNormal.z);

                    if (det2 < 0)
                    {
                        absY = -det2;
                    }
                    else
                    {
                        absY = det2;
                    }

                    if (absY > 0.05)
                    {
                        planeIntersect.location.x = 0;
                        planeIntersect.location.y = (this.normal.z * planeDistance - planeNormal.z * this.distance) / det2;
                        planeIntersect.location.z = (planeNormal.y * this.distance - this.normal.y * planeDistance) / det2;
                    }
                    else
                    {
                        // det3 equals the z component of the cross product and fixes z at 0.
                        double det3 = -(planeNormal.x * this.normal.y - this.normal.x * planeNormal.y);

                        if (det3 < 0)
                        {
                            absZ = -det3;
                        }
                        else
                        {
                            absZ = det3;
                        }

                        if (absZ > 0.05)
                        {
                            planeIntersect.location.x = (this.normal.y * planeDistance - planeNormal.y * this.distance) / det3;
                            planeIntersect.location.y = (planeNormal.x * this.distance - this.normal.x * planeDistance) / det3;
                            planeIntersect.location.z = 0;
                        }
                        else
                        {
                            // When no determinant passes 0.05, the largest of the three is used
                            // instead; only when all three are exactly zero does it fall back to
                            // the offset point and report no intersection.
                            if (absX == 0 && absY == 0 && absZ == 0)
                            {
                                getOffset(planeIntersect.location);

                                return false;
                            }
                            else if (absX >= absY && absX >= absZ)
                            {
                                planeIntersect.location.x = (planeNormal.z * this.distance - this.normal.z * planeDistance) / det1;
                                planeIntersect.location.y = 0;
                                planeIntersect.location.z = (this.normal.x * planeDistance - planeNormal.x * this.distance) / det1;
                            }
                            else if (absY >= absZ)
                            {
                                planeIntersect.location.x = 0;
                                planeIntersect.location.y = (this.normal.z * planeDistance - planeNormal.z * this.distance) / det2;
                                planeIntersect.location.z = (planeNormal.y * this.distance - this.normal.y * planeDistance) / det2;
                            }
                            else
                            {
                                planeIntersect.location.x = (this.normal.y * planeDistance - planeNormal.y * this.distance) / det3;
                                planeIntersect.location.y = (planeNormal.x * this.distance - this.normal.x * planeDistance) / det3;
                                planeIntersect.location.z = 0;
                            }
                        }
                    }
                }
            }

            // location now satisfies both plane equations.
            return true;
        }

        /// <summary>
        /// The box, capsule, cylinder, frustum and circle tests are handed to those shapes with
        /// this plane as the argument; the cylinder and circle versions also pass on
        /// caller-supplied scratch objects.
        /// </summary>
        public GeoPlaneSect intersectsBox(GeoBox box)
        {
            return box.intersectsPlane(this);
        }

        public GeoPlaneSect intersectsCapsule(GeoCapsule capsule)
        {
            return capsule.intersectsPlane(this);
        }

        public GeoPlaneSect intersectsCylinder(GeoCylinder cylinder, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return cylinder.intersectsPlane(this, workerRay, workerRaySect);
        }

        public GeoPlaneSect intersectsFrustum(GeoFrustum frustum)
        {
            return frustum.intersectsPlane(this);
        }

        /// <summary>
        /// Compares the signed centre distance with the radius: for the plane y = 0, a sphere of
        /// radius 2 at (0,3,0) is front, at (0,-3,0) is back, and at (0,1,0) is intersecting. The
        /// distance is in normal-length units, so it matches the radius only for a unit normal.
        /// </summary>
        public GeoPlaneSect intersectsSphere(GeoSphere sphere)
        {
            double calcDistance = this.vectorDistance(sphere.center);

            if (calcDistance > sphere.radius)
            {
                return GeoPlaneSect.front;
            }
            else if (calcDistance < (-sphere.radius))
            {
                return GeoPlaneSect.back;
            }

            return GeoPlaneSect.intersecting;
        }

        /// <summary>
        /// Same test as above, with the centre and radius given directly.
        /// </summary>
        public GeoPlaneSect intersectsSphere(MathVec3 sphereCenter, double sphereRadius)
        {
            double calcDistance = this.vectorDistance(sphereCenter);

            if (calcDistance > sphereRadius)
            {
                return GeoPlaneSect.front;
            }
            else if (calcDistance < (-sphereRadius))
            {
                return GeoPlaneSect.back;
            }

            return GeoPlaneSect.intersecting;
        }

        /// <summary>
        /// Classifies a point by the sign of the plane equation: front is the side the normal
        /// points to, and only an exact zero counts as intersecting.
        /// </summary>
        public GeoPlaneSect intersectsVector(MathVec3 point)
        {
            double value = this.dotCoordinate(point);

            if (value > 0)
            {
                return GeoPlaneSect.front;
            }
            else if (value < 0)
            {
                return GeoPlaneSect.back;
            }

            return GeoPlaneSect.intersecting;
        }

        /// <summary>
        /// Only the endpoints are classified. Equal sides give that side, and any mismatch,
        /// including one endpoint exactly on the plane, gives intersecting.
        /// </summary>
        public GeoPlaneSect intersectsLine(GeoLine line)
        {
            GeoPlaneSect sectLoc1 = this.intersectsVector(line.loc1);
            GeoPlaneSect sectLoc2 = this.intersectsVector(line.loc2);

            if (sectLoc1 == sectLoc2)
            {
                return sectLoc1;
            }

            return GeoPlaneSect.intersecting;
        }

        public GeoPlaneSect intersectsLine(MathVec3 vertex1, MathVec3 vertex2)
        {
            GeoPlaneSect sect1 = this.intersectsVector(vertex1);
            GeoPlaneSect sect2 = this.intersectsVector(vertex2);

            if (sect1 == sect2)
            {
                return sect1;
            }

            return GeoPlaneSect.intersecting;
        }

        /// <summary>
        /// Works like intersectsLine with three vertices: all three on one side gives that side,
        /// and anything else gives intersecting.
        /// </summary>
        public GeoPlaneSect intersectsTriangle(GeoTriangle triangle)
        {
            GeoPlaneSect sect1 = this.intersectsVector(triangle.loc1);
            GeoPlaneSect sect2 = this.intersectsVector(triangle.loc2);
            GeoPlaneSect sect3 = this.intersectsVector(triangle.loc3);

            if ((sect1 == sect2) && (sect1 == sect3))
            {
                return sect1;
            }

            return GeoPlaneSect.intersecting;
        }

        public GeoPlaneSect intersectsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3)
        {
            GeoPlaneSect sect1 = this.intersectsVector(vertex1);
            GeoPlaneSect sect2 = this.intersectsVector(vertex2);
            GeoPlaneSect sect3 = this.intersectsVector(vertex3);

            if ((sect1 == sect2) && (sect1 == sect3))
            {
                return sect1;
            }

            return GeoPlaneSect.intersecting;
        }

        public GeoPlaneSect intersectsCircle(GeoCircle circle, GeoRay planeIntersect, GeoRaySect intersect2D)
        {
            return circle.intersectsPlane(this, planeIntersect, intersect2D);
        }

        /// <summary>
        /// Uses this plane as the first of the three planes in intersectionPoint.
        /// </summary>
        public void intersection(GeoPlane a, GeoPlane b, MathVec3 planeIntersect)
        {
            intersectionPoint(this, a, b, planeIntersect);
        }

        public double vectorDistance(MathVec3 point)
        {
            return ((this.normal.x * point.x) + (this.normal.y * point.y) + (this.normal.z * point.z) + this.distance);
        }

        /// <summary>
        /// Projects point onto the plane along the normal and returns the signed value used. For
        /// the plane y = 0, the point (1,3,2) gives 3 and result (1,0,2). The projection lands on
        /// the plane only when the normal is unit length.
        /// </summary>
        public double vectorIntersection(MathVec3 point, MathVec3 result)
        {
            double dotProduct = (this.normal.x * point.x) + (this.normal.y * point.y) + (this.normal.z * point.z) + this.distance;

            result.x = point.x - this.normal.x * dotProduct;
            result.y = point.y - this.normal.y * dotProduct;
            result.z = point.z - this.normal.z * dotProduct;

            return dotProduct;
        }

        /// <summary>
        /// Writes the point -distance×normal, which is the point of the plane nearest the origin
        /// when the normal is unit length: normal (0,1,0) with distance -2 gives (0,2,0).
        /// </summary>
        public void getOffset(MathVec3 result)
        {
            result.x = this.normal.x * -this.distance;
            result.y = this.normal.y * -this.distance;
            result.z = this.normal.z * -this.distance;
        }

        /// <summary>
        /// Fills result through MathQuat.createFromVectorDelta, from upVector to this plane's
        /// normal.
        /// </summary>
        public void getRotation(MathVec3 upVector, MathQuat result)
        {
            result.createFromVectorDelta(upVector, this.normal);
        }

        /// <summary>
        /// Builds the matrix from the getRotation quaternion, then applies preTranslate by anchor
        /// plus the getOffset point, written inline as anchor - normal×distance, and finally
        /// translateMatrix by -anchor.
        /// </summary>
        public void getTransformation(MathMat4 result, MathVec3 upVector, MathVec3 anchor)
        {
            MathQuat quat = new MathQuat();
            this.getRotation(upVector, quat);

            result.quaternionToMatrix(quat);
            result.preTranslate(anchor.x - this.normal.x * this.distance, anchor.y - this.normal.y * this.distance, anchor.z - this.normal.z * this.distance);
            result.translateMatrix(-anchor.x, -anchor.y, -anchor.z);
        }

        /// <summary>
        /// Planes transform by the inverse transpose of the matrix used on points, applied to
        /// (normal, distance) as one 4-vector. The normal is not renormalized afterwards, so a
        /// scaling matrix leaves it non-unit.
        /// </summary>
        public void transformViaMatrix4(MathMat4 matrix)
        {
            MathMat4 transform = new MathMat4();
            transform.invertMatrix(matrix);
            transform.transposeMatrix();

            MathVec4 vecResult = new MathVec4(this.normal.x, this.normal.y, this.normal.z, this.distance);
            transform.multiplyVector4(vecResult);

            this.normal.x = vecResult.x;
            this.normal.y = vecResult.y;
            this.normal.z = vecResult.z;
            this.distance = vecResult.w;

            transform.dispose();
        }

        /// <summary>
        /// Only the normal changes and distance stays as it is, so for a rotation matrix the plane
        /// turns about the origin.
        /// </summary>
        public void transformViaMatrix3(MathMat3 matrix)
        {
            matrix.multiplyVector3(this.normal);
        }

        /// <summary>
        /// Rotates the normal with distance unchanged, which turns the plane about the origin.
        /// </summary>
        public void transformViaQuat(MathQuat quat)
        {
            quat.rotateVector(this.normal);
        }

        /// <summary>
        /// Rotates about anchor: the first line adds normal·anchor to distance, re-expressing the
        /// plane with anchor as the origin; the normal is then rotated, and the last line subtracts
        /// the rotated normal·anchor to move back.
        /// </summary>
        public void transformViaQuat(MathQuat quat, MathVec3 anchor)
        {
            this.distance -= -anchor.x * this.normal.x - anchor.y * this.normal.y - anchor.z * this.normal.z;
            quat.rotateVector(this.normal);
            this.distance += -anchor.x * this.normal.x - anchor.y * this.normal.y - anchor.z * this.normal.z;
        }

        /// <summary>
        /// Uniform scaling about the origin: points p become s·p, so normal·p + distance = 0
        /// becomes normal·p + s·distance = 0, and the normal keeps its direction.
        /// </summary>
        public void transformViaScale(double scale)
        {
            this.distance *= scale;
        }

        /// <summary>
        /// Scales about anchor, using the same shift into and out of anchor-relative form as the
        /// anchored transformViaQuat.
        /// </summary>
        public void transformViaScale(double scale, MathVec3 anchor)
        {
            this.distance -= -anchor.x * this.normal.x - anchor.y * this.normal.y - anchor.z * this.normal.z;
            this.distance *= scale;
            this.distance += -anchor.x * this.normal.x - anchor.y * this.normal.y - anchor.z * this.normal.z;
        }

        /// <summary>
        /// Moves the plane by offset by subtracting normal·offset from distance: the plane y = 0
        /// moved by (0,5,0) gets distance -5, which is the plane y = 5. Offsets parallel to the
        /// plane change nothing.
        /// </summary>
        public void transformViaOffset(MathVec3 offset)
        {
            this.distance += -offset.x * this.normal.x - offset.y * this.normal.y - offset.z * this.normal.z;
        }

        public void transformViaOffset(double offsetX, double offsetY, double offsetZ)
        {
            this.distance += -offsetX * this.normal.x - offsetY * this.normal.y - offsetZ * this.normal.z;
        }

    }

}
