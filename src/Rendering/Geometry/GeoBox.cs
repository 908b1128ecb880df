/*
 * An axis-aligned box kept as two corner vectors, min and max. Its queries test other shapes
 * against it: the intersects methods answer yes or no, and the contains methods return
 * GeoContain.disjoint, contains or intersects. Several tests hand part of the work to the other
 * shape (frustum, circle, capsule or cylinder axis ray, line ray), and most take caller-supplied
 * ray and ray-section objects that they overwrite as scratch space. Builders fit the box around
 * points or shapes, and transforms move or scale the corners in place. No method here reorders min
 * and max, so every test assumes min is no greater than max on each axis.
 */
using System;
using Rendering.Mathe;

namespace Rendering.Geometry
{
    public class GeoBox
    {
        /// <summary>
        /// Corner indices for getCorner. Near corners take z from max.z and far corners from min.z,
        /// Top takes y from max.y, and L takes x from min.x.
        /// </summary>
        public const int kCornerNearTopL = 0;
        public const int kCornerNearTopR = 1;
        public const int kCornerNearBotR = 2;
        public const int kCornerNearBotL = 3;

        public const int kCornerFarTopL = 4;
        public const int kCornerFarTopR = 5;
        public const int kCornerFarBotR = 6;
        public const int kCornerFarBotL = 7;

        /// <summary>
        /// Also bounds the loops over frustum.corners in containsFrustum and createFromFrustum,
        /// which read indices 0 through 7.
        /// </summary>
        public const int kCornerNum = 8;

        /// <summary>
        /// Public and changed in place by set, copy, merge, the create methods and the transforms,
        /// so any holder of these vector references sees every change.
        /// </summary>
        public MathVec3 min;
        public MathVec3 max;

        /// <summary>
        /// Both corners start as fresh MathVec3 instances, so the box has whatever extent
        /// MathVec3's default constructor gives until set or a create method fills it.
        /// </summary>
        public GeoBox()
        {
            this.min = new MathVec3();
            this.max = new MathVec3();
        }

        /// <summary>
        /// Builds two new MathVec3 objects from target's corners instead of keeping target's
        /// references, so later in-place edits on either box do not reach the other through shared
        /// vectors.
        /// </summary>
        public GeoBox(GeoBox target)
        {
            this.min = new MathVec3(target.min);
            this.max = new MathVec3(target.max);
        }

        public GeoBox(MathVec3 min, MathVec3 max)
        {
            this.min = new MathVec3(min);
            this.max = new MathVec3(max);
        }

        /// <summary>
        /// After this both fields are null, so any later call on the box, including set and copy,
        /// dereferences null; the box must not be used once disposed.
        /// </summary>
        public void dispose()
        {
            if (this.min != null) this.min = null;
            if (this.max != null) this.max = null;
        }

        /// <summary>
        /// Copies the values into the existing corner objects rather than replacing them, so
        /// references to this.min and this.max taken earlier stay attached to the box.
        /// </summary>
        public void set( MathVec3 min, MathVec3 max )
        {
            this.min.copy(min);
            this.max.copy(max);
        }

        public void copy(GeoBox target)
        {
            this.min.copy(target.min);
            this.max.copy(target.max);
        }

        /// <summary>
        /// True only when both corners match under MathVec3.isSameAs; whatever tolerance that call
        /// applies carries over here.
        /// </summary>
        public bool isSameAs(GeoBox target)
        {
            return this.min.isSameAs(target.min) && this.max.isSameAs(target.max);
        }

        /// <summary>
        /// Writes into the caller's vector. An index outside 0 to 7 matches no case and leaves
        /// corner unchanged. For min (0,0,0) and max (2,3,4), kCornerNearTopR gives (2,3,4) and
        /// kCornerFarBotL gives (0,0,0).
        /// </summary>
        public void getCorner( MathVec3 corner, int index )
        {
            switch ( index )
            {
                case kCornerNearTopL:
                    corner.x = min.x;
                    corner.y = max.y;
                    corner.z = max.z;
                    break;

                case kCornerNearTopR:
                    corner.x = max.x;
                    corner.y = max.y;
                    corner.z = max.z;
                    break;

                case kCornerNearBotR:
                    corner.x = max.x;
                    corner.y = min.y;
                    corner.z = max.z;
                    break;

                case kCornerNearBotL:
                    corner.x = min.x;
                    corner.y = min.y;
                    corner.z = max.z;
                    break;

                case kCornerFarTopL:
                    corner.x = min.x;
                    corner.y = max.y;
                    corner.z = min.z;
                    break;

                case kCornerFarTopR:
                    corner.x = max.x;
                    corner.y = max.y;
                    corner.z = min.z;
                    break;

                case kCornerFarBotR:
                    corner.x = max.x;
                    corner.y = min.y;
                    corner.z = min.z;
                    break;

                case kCornerFarBotL:
                    corner.x = min.x;
                    corner.y = min.y;
                    corner.z = min.z;
                    break;
            }
        }

        /// <summary>
        /// Midpoint on each axis; min (0,2,4) and max (2,6,10) give (1,4,7).
        /// </summary>
        public void getCenter(MathVec3 center)
        {
            center.x = (min.x + max.x) / 2;
            center.y = (min.y + max.y) / 2;
            center.z = (min.z + max.z) / 2;
        }

        /// <summary>
        /// Fills plane.normal in place and stores the offset returned by the overload below as
        /// plane.distance.
        /// </summary>
        public void getPlane(int planeIndex, GeoPlane plane)
        {
            plane.distance = getPlane(planeIndex, plane.normal);
        }

        /// <summary>
        /// planeIndex - valid range [0:5]
        /// </summary>
        public double getPlane(int planeIndex, MathVec3 planeNormal)
        {
            // Faces and their outward normals: 0 is +z through max, 1 is -z through min, 2 is -x
            // through min, 3 is +x through max, 4 is +y through max, 5 is -y through min. An index
            // outside 0 to 5 falls to default and gives face 0.
            bool useMinPoint;

            switch ( planeIndex )
            {
                case 0:
                    useMinPoint = false;
                    planeNormal.x = 0;
                    planeNormal.y = 0;
                    planeNormal.z = 1;
                    break;

                case 1:
                    useMinPoint = true;
                    planeNormal.x = 0;
                    planeNormal.y = 0;
                    planeNormal.z = -1;
                    break;

                case 2:
                    useMinPoint = true;
                    planeNormal.x = -1;
                    planeNormal.y = 0;
                    planeNormal.z = 0;
                    break;

                case 3:
                    useMinPoint = false;
                    planeNormal.x = 1;
                    planeNormal.y = 0;
                    planeNormal.z = 0;
                    break;

                case 4:
                    useMinPoint = false;
                    planeNormal.x = 0;
                    planeNormal.y = 1;
                    planeNormal.z = 0;
                    break;

                case 5:
                    useMinPoint = true;
                    planeNormal.x = 0;
                    planeNormal.y = -1;
                    planeNormal.z = 0;
                    break;

                default:
                    useMinPoint = false;
                    planeNormal.x = 0;
                    planeNormal.y = 0;
                    planeNormal.z = 1;
                    break;
            }

            // The offset d = -normal·point makes normal·p + d zero for every p on the face. With
            // max.z = 4, face 0 gives d = -4, and a point with z = 4 gives 4 - 4 = 0. With min.z =
            // 1, face 1 gives d = 1, and z = 1 gives -1 + 1 = 0.
            return -planeNormal.dot(useMinPoint ? min : max);
        }

        /// <summary>
        /// x and y bounds go through unchanged, while the z bounds are negated and swapped into the
        /// last two arguments. min.z = -10 and max.z = -1 become 1 and 10.
        /// </summary>
        public void getAsMatrix(MathMat4 matrix)
        {
            matrix.createOrthoMatrix(min.x,
                                     max.x,
                                     min.y,
                                     max.y,
                                     -max.z,
                                     -min.z);
        }

        /// <summary>
        /// Grows this box in place through MathVec3.min and max so that it also covers box; box
        /// itself is not changed.
        /// </summary>
        public void merge(GeoBox box)
        {
            this.min.min(box.min);
            this.max.max(box.max);
        }

        /// <summary>
        /// Overwrites this box with the merge of box1 and box2 only, discarding its previous extent
        /// unless it is one of the two arguments.
        /// </summary>
        public void merge(GeoBox box1, GeoBox box2)
        {
            this.min.min(box1.min, box2.min);
            this.max.max(box1.max, box2.max);
        }

        /// <summary>
        /// Same growth as merge but for a single point; a point already inside leaves the box
        /// unchanged.
        /// </summary>
        public void mergePoint(MathVec3 point)
        {
            this.min.min(point);
            this.max.max(point);
        }

        /// <summary>
        /// Separating-axis test on the three world axes. Comparisons are strict, so boxes that only
        /// share a face, edge or corner count as intersecting; this.max.x = 2 with box.min.x = 2 is
        /// not separated on x.
        /// </summary>
        public bool intersectsBox(GeoBox box)
        {
            if ( this.max.x < box.min.x || this.min.x > box.max.x ) return false;
            if ( this.max.y < box.min.y || this.min.y > box.max.y ) return false;
            if ( this.max.z < box.min.z || this.min.z > box.max.z ) return false;
            return true;
        }

        /// <summary>
        /// The end-sphere tests are a quick accept. When both miss, containsCapsule does the full
        /// classification, and any result other than disjoint counts as a hit.
        /// </summary>
        public bool intersectsCapsule(GeoCapsule capsule)
        {
            if ( intersectsSphere(capsule.endSphere1) ) return true;
            if ( intersectsSphere(capsule.endSphere2) ) return true;
            return this.containsCapsule(capsule) != GeoContain.disjoint;
        }

        /// <summary>
        /// workerRay and workerRaySect are scratch space passed down through containsCylinder and
        /// containsCircle, so their contents are overwritten.
        /// </summary>
        public bool intersectsCylinder(GeoCylinder cylinder,
                                       GeoRay workerRay,
                                       GeoRaySect workerRaySect)
        {
            return containsCylinder(cylinder, workerRay, workerRaySect) != GeoContain.disjoint;
        }

        /// <summary>
        /// Hands the test to the frustum, so the result follows GeoFrustum.intersectsBox.
        /// </summary>
        public bool intersectsFrustum(GeoFrustum frustum)
        {
            return frustum.intersectsBox(this);
        }

        public GeoPlaneSect intersectsPlane(GeoPlane target)
        {
            return intersectsPlane(target.normal, target.distance);
        }

        /// <summary>
        /// Picks the corner farthest along the normal (positiveVertex) and the one farthest against
        /// it (negativeVertex) without visiting all eight corners. A zero normal component takes
        /// max for the positive vertex.
        /// </summary>
        public GeoPlaneSect intersectsPlane(MathVec3 planeNormal, double planeDistance)
        {
            MathVec3 positiveVertex = new MathVec3();
            MathVec3 negativeVertex = new MathVec3();

            if ( planeNormal.x >= 0 )
            {
                positiveVertex.x = max.x;
                negativeVertex.x = min.x;
            }
            else
            {
                positiveVertex.x = min.x;
                negativeVertex.x = max.x;
            }
            if ( planeNormal.y >= 0 )
            {
                positiveVertex.y = max.y;
                negativeVertex.y = min.y;
            }
            else
            {
                positiveVertex.y = min.y;
                negativeVertex.y = max.y;
            }
            if ( planeNormal.z >= 0 )
            {
                positiveVertex.z = max.z;
                negativeVertex.z = min.z;
            }
            else
            {
                positiveVertex.z = min.z;
                negativeVertex.z = max.z;
            }

            // If even the corner lowest along the normal lies above the plane, every corner does,
            // so the whole box is in front.
            if ( planeDistance +
                 planeNormal.x * negativeVertex.x +
                 planeNormal.y * negativeVertex.y +
                 planeNormal.z * negativeVertex.z > 0 )
            {
                return GeoPlaneSect.front;
            }
            // Likewise, if the corner highest along the normal is below the plane, the whole box
            // is behind it. Take normal (0,0,1), distance -5 and z in [0,4]: the first test gives
            // -5, not above; the second gives -1, so the result is back. With max.z = 5 the second
            // test gives 0, not below, so a box touching the plane counts as intersecting.
            if ( planeDistance +
                planeNormal.x * positiveVertex.x +
                planeNormal.y * positiveVertex.y +
                planeNormal.z * positiveVertex.z < 0 )
            {
                return GeoPlaneSect.back;
            }

            return GeoPlaneSect.intersecting;
        }

        public bool intersectsSphere(GeoSphere sphere)
        {
            return intersectsSphere(sphere.center, sphere.radius);
        }

        /// <summary>
        /// Adds the squared gap from the sphere centre to the box on each axis where the centre
        /// lies outside the slab, which gives the squared distance to the nearest box point without
        /// a square root.
        /// </summary>
        public bool intersectsSphere(MathVec3 sphereCenter, double sphereRadius)
        {
            double distance = 0.0; 

            if ( sphereCenter.x < min.x )
            {
                distance += ( ( min.x - sphereCenter.x ) * ( min.x - sphereCenter.x ) );
            }
            if ( sphereCenter.x > max.x )
            {
                distance += ( ( sphereCenter.x - max.x ) * ( sphereCenter.x - max.x ) );
            }
            if ( sphereCenter.y < min.y )
            {
                distance += ( ( min.y - sphereCenter.y ) * ( min.y - sphereCenter.y ) );
            }
            if ( sphereCenter.y > max.y )
            {
                distance += ( ( sphereCenter.y - max.y ) * ( sphereCenter.y - max.y ) );
            }
            if ( sphereCenter.z < min.z )
            {
                distance += ( ( min.z - sphereCenter.z ) * ( min.z - sphereCenter.z ) );
            }
            if ( sphereCenter.z > max.z )
            {
                distance += ( ( sphereCenter.z - max.z ) * ( sphereCenter.z - max.z ) );
            }
            // Inclusive, so touching counts. For box [0,1] on each axis, centre (2,0.5,0.5) and
            // radius 1, the sum is 1 and 1 <= 1 is true. A centre inside the box gives 0 and is
            // true even at radius 0.
            return distance <= sphereRadius * sphereRadius;
        }

        public bool intersectsTriangle(GeoTriangle triangle)
        {
            return intersectsTriangle(triangle.loc1, triangle.loc2, triangle.loc3);
        }

        /// <summary>
        /// Separating-axis test of a triangle against the box. It returns false as soon as one of
        /// 13 candidate axes shows the two projections apart, and true only when none does.
        /// </summary>
        public bool intersectsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3)
        {
            double r, t, u;

            // The test runs with the box moved to the origin, so the box's projection onto any
            // axis is a symmetric interval [-r, r].
            MathVec3 boxCenter = new MathVec3(min);
            boxCenter.add(max);
            boxCenter.multiply(0.5);

            // Half extents along x, y and z, used as the box radius on each axis.
            double boxHL = (max.x - boxCenter.x);
            double boxHW = (max.y - boxCenter.y);
            double boxHH = (max.z - boxCenter.z);

            // Triangle vertices moved into the same box-centred space; vertex1 itself stays in
            // world space for the plane test at the end.
            MathVec3 triPoint1 = new MathVec3(vertex1);
            triPoint1.subtract(boxCenter);
            MathVec3 triPoint2 = new MathVec3(vertex2);
            triPoint2.subtract(boxCenter);
            MathVec3 triPoint3 = new MathVec3(vertex3);
            triPoint3.subtract(boxCenter);

            // Edge vectors of the moved triangle. The nine cross-product axes below are each world
            // axis crossed with one of these edges.
            MathVec3 triEdge12 = new MathVec3(triPoint2);
            triEdge12.subtract(triPoint1);
            MathVec3 triEdge23 = new MathVec3(triPoint3);
            triEdge23.subtract(triPoint2);
            MathVec3 triEdge31 = new MathVec3(triPoint1);
            triEdge31.subtract(triPoint3);

            //** test for fail any of the following 13 axes

            //** 1
            t = ( triPoint2.y * -triEdge12.z ) + ( triPoint2.z * triEdge12.y );
            // Together with t on the line above, projects the two vertices onto the x axis crossed
            // with edge12, which is (0, -e.z, e.y). The edge's own two endpoints project to the
            // same value on an axis perpendicular to it, so two values cover the whole triangle.
            u = ( triPoint3.y * -triEdge12.z ) + ( triPoint3.z * triEdge12.y );
            // Box radius on this axis: each half extent times the absolute axis component along
            // it, where the axis y part is -e.z and its z part is e.y.
            r = ( boxHW * Math.Abs(triEdge12.z) ) + ( boxHH * Math.Abs(triEdge12.y) );
            // The left side exceeds r exactly when min(t,u) > r or max(t,u) < -r, that is, when
            // the triangle's interval [min, max] misses [-r, r]. With t = 3, u = 5 and r = 2 it is
            // max(-5, 3) = 3 > 2, so the shapes are separated.
            if ( Math.Max(-Math.Max(t, u), Math.Min(t, u)) > r )
            {
                return false;
            }
            //** 2
            t = ( triPoint1.y * -triEdge23.z ) + ( triPoint1.z * triEdge23.y );
            u = ( triPoint3.y * -triEdge23.z ) + ( triPoint3.z * triEdge23.y );
            r = ( boxHW * Math.Abs(triEdge23.z) ) + ( boxHH * Math.Abs(triEdge23.y) );
            if ( Math.Max(-Math.Max(t, u), Math.Min(t, u)) > r )
            {
                return false;
            }
            //** 3
            t = ( triPoint1.y * -triEdge31.z ) + ( triPoint1.z * triEdge31.y );
            u = ( triPoint2.y * -triEdge31.z ) + ( triPoint2.z * triEdge31.y );
            r = ( boxHW * Math.Abs(triEdge31.z) ) + ( boxHH * Math.Abs(triEdge31.y) );
            if ( Math.Max(-Math.Max(t, u), Math.Min(t, u)) > r )
            {
                return false;
            }

            //** 4
            t = ( triPoint2.x * triEdge12.z ) + ( triPoint2.z * -triEdge12.x );
            // Axes 4 to 6 use the y axis crossed with each edge, (e.z, 0, -e.x), so the radius
            // pairs the x half extent with |e.z| and the z half extent with |e.x|.
            u = ( triPoint3.x * triEdge12.z ) + ( triPoint3.z * -triEdge12.x );
            r = ( boxHL * Math.Abs(triEdge12.z) ) + ( boxHH * Math.Abs(triEdge12.x) );
            if ( Math.Max(-Math.Max(t, u), Math.Min(t, u)) > r )
            {
                return false;
            }
            //** 5
            t = ( triPoint1.x * triEdge23.z ) + ( triPoint1.z * -triEdge23.x );
            u = ( triPoint3.x * triEdge23.z ) + ( triPoint3.z * -triEdge23.x );
            r = ( boxHL * Math.Abs(triEdge23.z) ) + ( boxHH * Math.Abs(triEdge23.x) );
            if ( Math.Max(-Math.Max(t, u), Math.Min(t, u)) > r )
            {
                return false;
            }
            //** 6
            t = ( triPoint1.x * triEdge31.z ) + ( triPoint1.z * -triEdge31.x );
            u = ( triPoint2.x * triEdge31.z ) + ( triPoint2.z * -triEdge31.x );
            r = ( boxHL * Math.Abs(triEdge31.z) ) + ( boxHH * Math.Abs(triEdge31.x) );
            if ( Math.Max(-Math.Max(t, u), Math.Min(t, u)) > r )
            {
                return false;
            }

            //** 7
            t = ( triPoint2.x * -triEdge12.y ) + ( triPoint2.y * triEdge12.x );
            // Axes 7 to 9 use the z axis crossed with each edge, (-e.y, e.x, 0), with the x and y
            // half extents.
            u = ( triPoint3.x * -triEdge12.y ) + ( triPoint3.y * triEdge12.x );
            r = ( boxHL * Math.Abs(triEdge12.y) ) + ( boxHW * Math.Abs(triEdge12.x) );
            if ( Math.Max(-Math.Max(t, u), Math.Min(t, u)) > r )
            {
                return false;
            }
            //** 8
            t = ( triPoint1.x * -triEdge23.y ) + ( triPoint1.y * triEdge23.x );
            u = ( triPoint3.x * -triEdge23.y ) + ( triPoint3.y * triEdge23.x );
            r = ( boxHL * Math.Abs(triEdge23.y) ) + ( boxHW * Math.Abs(triEdge23.x) );
            if ( Math.Max(-Math.Max(t, u), Math.Min(t, u)) > r )
            {
                return false;
            }
            //** 9
            t = ( triPoint1.x * -triEdge31.y ) + ( triPoint1.y * triEdge31.x );
            u = ( triPoint2.x * -triEdge31.y ) + ( triPoint2.y * triEdge31.x );
            r = ( boxHL * Math.Abs(triEdge31.y) ) + ( boxHW * Math.Abs(triEdge31.x) );
            if ( Math.Max(-Math.Max(t, u), Math.Min(t, u)) > r )
            {
                return false;
            }

            //** 10
            if ( Math.Max(triPoint1.x, Math.Max(triPoint2.x, triPoint3.x)) < -boxHL ||
                 Math.Min(triPoint1.x, Math.Min(triPoint2.x, triPoint3.x)) > boxHL )
            {
                // Axes 10 to 12 are the box face normals: the triangle's x range must overlap
                // [-boxHL, boxHL], and the y and z checks that follow do the same.
                return false;
            }
            //** 11
            if ( Math.Max(triPoint1.y, Math.Max(triPoint2.y, triPoint3.y)) < -boxHW ||
                Math.Min(triPoint1.y, Math.Min(triPoint2.y, triPoint3.y)) > boxHW )
            {
                return false;
            }
            //** 12
            if ( Math.Max(triPoint1.z, Math.Max(triPoint2.z, triPoint3.z)) < -boxHH ||
                Math.Min(triPoint1.z, Math.Min(triPoint2.z, triPoint3.z)) > boxHH )
            {
                return false;
            }

            //** 13
            triEdge12.cross(triEdge23);
            // triEdge12 now holds edge12 crossed with edge23, the triangle normal, and is
            // normalized here. It is reused only because no later test needs the edge.
            triEdge12.normalize();
            // Axis 13 is the triangle normal. The plane through world-space vertex1 is tested
            // against the world-space box, and the box must straddle it, so a box wholly in front
            // of or behind the triangle's plane is rejected.
            if ( intersectsPlane(triEdge12, -triEdge12.dot(vertex1)) != GeoPlaneSect.intersecting )
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hands the test to the circle. workerRay and workerRaySect are overwritten as scratch
        /// space.
        /// </summary>
        public bool intersectsCircle(GeoCircle circle,
                                     GeoRay workerRay,
                                     GeoRaySect workerRaySect)
        {
            return circle.intersectsBox(this, workerRay, workerRaySect);
        }

        /// <summary>
        /// vectorDistance is zero on the surface and negative inside, so both count as a hit.
        /// </summary>
        public bool intersectsVector(MathVec3 point)
        {
            return vectorDistance(point) <= 0;
        }

        /// <summary>
        /// Disjoint when box lies wholly past this box on some axis; contains when box lies inside
        /// on all three axes, faces included; anything else intersects. Two boxes sharing only a
        /// face give intersects.
        /// </summary>
        public GeoContain containsBox(GeoBox box)
        {
            if ( box.max.x < this.min.x || box.min.x > this.max.x ||
                box.max.y < this.min.y || box.min.y > this.max.y ||
                box.max.z < this.min.z || box.min.z > this.max.z )
            {
                return GeoContain.disjoint;
            }
            if ( box.min.x >= this.min.x && box.max.x <= this.max.x &&
                box.min.y >= this.min.y && box.max.y <= this.max.y &&
                box.min.z >= this.min.z && box.max.z <= this.max.z )
            {
                return GeoContain.contains;
            }

            return GeoContain.intersects;
        }

        /// <summary>
        /// Classifies each end sphere first. If either straddles the box, the capsule does too. If
        /// both are inside, the capsule is reported as contained. If exactly one is inside, the
        /// capsule crosses the surface.
        /// </summary>
        public GeoContain containsCapsule(GeoCapsule capsule)
        {
            GeoContain containment = containsSphere(capsule.endSphere1);
            if ( containment == GeoContain.intersects ) return GeoContain.intersects;

            GeoContain containment2 = containsSphere(capsule.endSphere2);
            if ( containment2 == GeoContain.intersects ) return GeoContain.intersects;

            if ( containment == GeoContain.contains &&
                 containment2 == GeoContain.contains )
            {
                return GeoContain.contains;
            }
            if ( containment == GeoContain.contains ||
                 containment2 == GeoContain.contains )
            {
                return GeoContain.intersects;
            }

            // Reached only when both end spheres are disjoint. The capsule's axis ray is tested
            // against the box, and an entry within the capsule's length, padded by its radius at
            // both ends, means the body passes through.
            GeoRaySect rayData = new GeoRaySect(true, true, false, false);
            if ( capsule.axisRay.intersectsBox(this, rayData) )
            {
                if ( rayData.distanceToEntry >= -capsule.radius &&
                    rayData.distanceToEntry <= capsule.length + capsule.radius )
                {
                    return GeoContain.intersects;
                }
            }

            // Tests the six box edges leaving the min corner and the max corner. Each nested call
            // runs only if the previous edge missed the capsule, so fail is cleared only when all
            // six are disjoint.
            bool fail = true;
            GeoRay lineRay = new GeoRay();
            MathVec3 check1 = new MathVec3(max.x, min.y, min.z);
            if ( capsule.containsLine(min, check1, lineRay, rayData) == GeoContain.disjoint )
            {
                check1.set(min.x, max.y, min.z);
                if ( capsule.containsLine(min, check1, lineRay, rayData) == GeoContain.disjoint )
                {
                    check1.set(min.x, min.y, max.z);
                    if ( capsule.containsLine(min, check1, lineRay, rayData) == GeoContain.disjoint )
                    {
                        check1.set(min.x, max.y, max.z);
                        if ( capsule.containsLine(max, check1, lineRay, rayData) == GeoContain.disjoint )
                        {
                            check1.set(max.x, min.y, max.z);
                            if ( capsule.containsLine(max, check1, lineRay, rayData) == GeoContain.disjoint )
                            {
                                check1.set(max.x, max.y, min.z);
                                if ( capsule.containsLine(max, check1, lineRay, rayData) == GeoContain.disjoint )
                                {
                                    fail = false;
                                }
                            }
                        }
                    }
                }
            }
            // Any edge the capsule touches makes the result intersects.
            if ( fail )
            {
                return GeoContain.intersects;
            }
            fail = true;

            // The second chain walks the remaining six edges. check1 and check2 alternately move
            // one coordinate, so each call tests the edge between the two corners they currently
            // hold.
            MathVec3 check2 = new MathVec3(min.x, min.y, max.z);
            check1.set(min.x, max.y, max.z);
            if ( capsule.containsLine(check1, check2, lineRay, rayData) == GeoContain.disjoint )
            {
                check2.set(min.x, max.y, min.z);
                if ( capsule.containsLine(check1, check2, lineRay, rayData) == GeoContain.disjoint )
                {
                    check1.set(max.x, max.y, min.z);
                    if ( capsule.containsLine(check1, check2, lineRay, rayData) == GeoContain.disjoint )
                    {
                        check2.set(max.x, min.y, min.z);
                        if ( capsule.containsLine(check1, check2, lineRay, rayData) == GeoContain.disjoint )
                        {
                            check1.set(max.x, min.y, max.z);
                            if ( capsule.containsLine(check1, check2, lineRay, rayData) == GeoContain.disjoint )
                            {
                                check2.set(min.x, min.y, max.z);
                                if ( capsule.containsLine(check1, check2, lineRay, rayData) == GeoContain.disjoint )
                                {
                                    fail = false;
                                }
                            }
                        }
                    }
                }
            }
            // Only when both end spheres, the axis ray and all twelve edges miss is the capsule
            // disjoint. lineRay and rayData are overwritten by each edge test.
            if ( fail )
            {
                return GeoContain.intersects;
            }

            return GeoContain.disjoint;
        }

        /// <summary>
        /// Same structure as containsCapsule but built on end circles. The caller's workerRay and
        /// workerRaySect are reused for every step, including inside containsCircle.
        /// </summary>
        public GeoContain containsCylinder(GeoCylinder cylinder,
                                           GeoRay workerRay,
                                           GeoRaySect workerRaySect)
        {
            GeoContain containment = containsCircle(cylinder.endCircle1, workerRay, workerRaySect);
            if ( containment == GeoContain.intersects ) return GeoContain.intersects;

            GeoContain containment2 = containsCircle(cylinder.endCircle2, workerRay, workerRaySect);
            if ( containment2 == GeoContain.intersects ) return GeoContain.intersects;

            if ( containment == GeoContain.contains &&
                 containment2 == GeoContain.contains )
            {
                return GeoContain.contains;
            }
            if ( containment == GeoContain.contains ||
                 containment2 == GeoContain.contains )
            {
                return GeoContain.intersects;
            }

            // Unlike the capsule, the axis entry must lie in [0, length] with no radius padding.
            if ( cylinder.axisRay.intersectsBox(this, workerRaySect) )
            {
                if ( workerRaySect.distanceToEntry >= 0 &&
                    workerRaySect.distanceToEntry <= cylinder.length )
                {
                    return GeoContain.intersects;
                }
            }

            // The same twelve-edge walk as in containsCapsule, tested against the cylinder; any
            // edge that is not disjoint makes the result intersects.
            bool fail = true;
            MathVec3 check1 = new MathVec3(max.x, min.y, min.z);
            if ( cylinder.containsLine(min, check1, workerRay, workerRaySect) == GeoContain.disjoint )
            {
                check1.set(min.x, max.y, min.z);
                if ( cylinder.containsLine(min, check1, workerRay, workerRaySect) == GeoContain.disjoint )
                {
                    check1.set(min.x, min.y, max.z);
                    if ( cylinder.containsLine(min, check1, workerRay, workerRaySect) == GeoContain.disjoint )
                    {
                        check1.set(min.x, max.y, max.z);
                        if ( cylinder.containsLine(max, check1, workerRay, workerRaySect) == GeoContain.disjoint )
                        {
                            check1.set(max.x, min.y, max.z);
                            if ( cylinder.containsLine(max, check1, workerRay, workerRaySect) == GeoContain.disjoint )
                            {
                                check1.set(max.x, max.y, min.z);
                                if ( cylinder.containsLine(max, check1, workerRay, workerRaySect) == GeoContain.disjoint )
                                {
                                    fail = false;
                                }
                            }
                        }
                    }
                }
            }
            if ( fail )
            {
                return GeoContain.intersects;
            }
            fail = true;

            MathVec3 check2 = new MathVec3(min.x, min.y, max.z);
            check1.set(min.x, max.y, max.z);
            if ( cylinder.containsLine(check1, check2, workerRay, workerRaySect) == GeoContain.disjoint )
            {
                check2.set(min.x, max.y, min.z);
                if ( cylinder.containsLine(check1, check2, workerRay, workerRaySect) == GeoContain.disjoint )
                {
                    check1.set(max.x, max.y, min.z);
                    if ( cylinder.containsLine(check1, check2, workerRay, workerRaySect) == GeoContain.disjoint )
                    {
                        check2.set(max.x, min.y, min.z);
                        if ( cylinder.containsLine(check1, check2, workerRay, workerRaySect) == GeoContain.disjoint )
                        {
                            check1.set(max.x, min.y, max.z);
                            if ( cylinder.containsLine(check1, check2, workerRay, workerRaySect) == GeoContain.disjoint )
                            {
                                check2.set(min.x, min.y, max.z);
                                if ( cylinder.containsLine(check1, check2, workerRay, workerRaySect) == GeoContain.disjoint )
                                {
                                    fail = false;
                                }
                            }
                        }
                    }
                }
            }
            if ( fail )
            {
                return GeoContain.intersects;
            }

            return GeoContain.disjoint;
        }

        /// <summary>
        /// Classifies the box against the frustum from its corners. cornerOutside stays true only
        /// while every corner checked so far is inside or on the box, and foundInside records that
        /// at least one was.
        /// </summary>
        public GeoContain containsFrustum(GeoFrustum frustum)
        {
            bool foundInside = false;
            bool cornerOutside = true;

            // Corners are rebuilt first so the loop reads positions that match the frustum's
            // current state.
            frustum.createCorners();

            // Stops early at the first mix: a disjoint corner after an inside one, or an inside
            // corner after a disjoint one, gives intersects. With corners 0 to 3 inside and corner
            // 4 outside, it returns at index 4.
            for ( int i = 0; i < kCornerNum; i++ )
            {
                if ( containsVector(frustum.corners[i]) == GeoContain.disjoint )
                {
                    if ( foundInside ) return GeoContain.intersects;
                    cornerOutside = false;
                }
                else
                {
                    if ( !cornerOutside ) return GeoContain.intersects;
                    foundInside = true;
                }
            }

            // Every corner is inside or on the box, and the box is convex, so it holds the whole
            // frustum.
            if ( cornerOutside ) return GeoContain.contains;
            // Every corner is outside the box, yet the frustum may still enclose the box or cross
            // it between corners, so the frustum's own box test decides.
            if ( frustum.intersectsBox(this) ) return GeoContain.intersects;
            return GeoContain.disjoint;
        }

        public GeoContain containsSphere(GeoSphere sphere)
        {
            return containsSphere(sphere.center, sphere.radius);
        }

        /// <summary>
        /// First checks containment: the centre must be at least the radius from every face,
        /// touching allowed. Box [0,10] on each axis, centre (5,5,5) and radius 5 give contains.
        /// </summary>
        public GeoContain containsSphere(MathVec3 sphereCenter, double sphereRadius)
        {
            if ( sphereCenter.x - min.x >= sphereRadius &&
                 sphereCenter.y - min.y >= sphereRadius &&
                 sphereCenter.z - min.z >= sphereRadius &&
                 max.x - sphereCenter.x >= sphereRadius &&
                 max.y - sphereCenter.y >= sphereRadius &&
                 max.z - sphereCenter.z >= sphereRadius )
            {
                return GeoContain.contains;
            }

            // Otherwise it builds the squared distance from the centre to the box per axis,
            // returning disjoint early when a single axis gap already exceeds the radius.
            double distance = 0.0;
            double am;
            am = sphereCenter.x - min.x;
            if ( am < 0 )
            {
                if ( am < -sphereRadius ) return GeoContain.disjoint;
                distance += ( am * am );
            }
            else
            {
                am = sphereCenter.x - max.x;
                if ( am > 0 )
                {
                    if ( am > sphereRadius ) return GeoContain.disjoint;
                    distance += ( am * am );
                }
            }
            am = sphereCenter.y - min.y;
            if ( am < 0 )
            {
                if ( am < -sphereRadius ) return GeoContain.disjoint;
                distance += ( am * am );
            }
            else
            {
                am = sphereCenter.y - max.y;
                if ( am > 0 )
                {
                    if ( am > sphereRadius ) return GeoContain.disjoint;
                    distance += ( am * am );
                }
            }
            am = sphereCenter.z - min.z;
            if ( am < 0 )
            {
                if ( am < -sphereRadius ) return GeoContain.disjoint;
                distance += ( am * am );
            }
            else
            {
                am = sphereCenter.z - max.z;
                if ( am > 0 )
                {
                    if ( am > sphereRadius ) return GeoContain.disjoint;
                    distance += ( am * am );
                }
            }
            // Catches corner cases that pass each axis alone. Centre (13,13,5) and radius 4 have
            // gaps of 3 on x and y, each within 4, but 9 + 9 = 18 > 16 gives disjoint. Centre
            // (11,5,5) and radius 2 sum to 1 <= 4, so intersects. A centre inside the box whose
            // sphere pokes out sums to 0 and also intersects.
            if ( distance <= sphereRadius * sphereRadius ) return GeoContain.intersects;
            return GeoContain.disjoint;
        }

        public GeoContain containsCircle(GeoCircle circle,
                                         GeoRay workerRay,
                                         GeoRaySect workerRaySect)
        {
            // One GeoPlane is allocated and refilled by getPlane for each of the six faces.
            GeoPlane boxPlane = new GeoPlane();

            // Quick rejects: the box must straddle the circle's plane and touch circle.sphere.
            if ( intersectsPlane(circle.plane) != GeoPlaneSect.intersecting ||
                 !intersectsSphere(circle.sphere) )
            {
                return GeoContain.disjoint;
            }

            GeoRaySect containmentSect = new GeoRaySect(true, true, true, false);
            // For each face plane, asks the circle for the chord where it crosses that plane, as
            // entry and exit points, then tests that chord against the box. faceIndex is passed as
            // the plane to ignore, since the chord lies in that face's plane.
            for ( int faceIndex = 0; faceIndex < 6; faceIndex++ )
            {
                getPlane(faceIndex, boxPlane);
                if ( circle.intersectsPlane(boxPlane, workerRay, containmentSect) == GeoPlaneSect.intersecting )
                {
                    if ( this.containsLine(containmentSect.pointOfEntry,
                                           containmentSect.pointOfExit,
                                           workerRay,
                                           workerRaySect,
                                           faceIndex) != GeoContain.disjoint )
                    {
                        return GeoContain.intersects;
                    }
                }
            }

            // No face plane gives a chord touching the box, so the circle is wholly inside or
            // wholly outside, and its centre decides which.
            if ( containsVector(circle.sphere.center) != GeoContain.disjoint )
            {
                return GeoContain.contains;
            }
            return GeoContain.disjoint;
        }

        /// <summary>
        /// The ray's entry and exit distances are compared with the segment length. Entry 3, exit
        /// 7: length 2 gives disjoint and length 5 gives intersects. Entry -1, exit 4, length 3
        /// gives contains.
        /// </summary>
        public GeoContain containsLine(GeoLine line, GeoRaySect lineRaySect)
        {
            if ( !line.lineRay.intersectsBox(this, lineRaySect) ) return GeoContain.disjoint;
            // A negative entry with a non-negative exit means the ray starts inside the box; if
            // both are negative, the box lies behind the start.
            if ( lineRaySect.distanceToEntry < 0 )
            {
                if ( lineRaySect.distanceToExit >= 0 )
                {
                    if ( line.length < lineRaySect.distanceToExit ) return GeoContain.contains;
                    return GeoContain.intersects;
                }
                return GeoContain.disjoint;
            }
            if ( line.length < lineRaySect.distanceToEntry ) return GeoContain.disjoint;
            return GeoContain.intersects;
        }

        public GeoContain containsLine(MathVec3 vertex1,
                                       MathVec3 vertex2,
                                       GeoRay lineRay,
                                       GeoRaySect lineRaySect)
        {
            // -1 asks for no face to be ignored.
            return containsLine(vertex1, vertex2, lineRay, lineRaySect, -1);
        }

        /// <summary>
        //ignoreThisPlane - use face-preference rule to break intersection tie
        //                  valid range [0:5], -1 means no preference
        /// <returns>Returns the contain result.</returns>
        public GeoContain containsLine(MathVec3 vertex1,
                                       MathVec3 vertex2,
                                       GeoRay lineRay,
                                       GeoRaySect lineRaySect,
                                       int ignoreThisPlane)
        {
            // Aims the caller's lineRay from vertex1 toward vertex2, overwriting it, and fills
            // lineRaySect with the box hit.
            lineRay.set(vertex1, vertex2);
            if ( !lineRay.intersectsBox(this, lineRaySect, ignoreThisPlane) )
            {
                return GeoContain.disjoint;
            }
            if ( lineRaySect.distanceToEntry < 0 )
            {
                if ( lineRaySect.distanceToExit >= 0 )
                {
                    // Compares squared values to avoid a square root. Both sides are non-negative
                    // here, so the order matches the plain length-against-exit comparison.
                    if ( vertex1.distanceSquared(vertex2) < lineRaySect.distanceToExit * lineRaySect.distanceToExit )
                    {
                        return GeoContain.contains;
                    }
                    return GeoContain.intersects;
                }
                return GeoContain.disjoint;
            }
            // Entry is non-negative on this path. For vertices (0,0,0) and (0,0,5) the squared
            // length is 25; an entry of 3 gives 9, so the segment reaches the box and the result
            // is intersects.
            if ( vertex1.distanceSquared(vertex2) < lineRaySect.distanceToEntry * lineRaySect.distanceToEntry )
            {
                return GeoContain.disjoint;
            }
            return GeoContain.intersects;
        }

        public GeoContain containsTriangle(GeoTriangle triangle)
        {
            return containsTriangle(triangle.loc1, triangle.loc2, triangle.loc3);
        }

        /// <summary>
        /// containsVector returns contains only for strictly interior points. A triangle with a
        /// vertex on a face is therefore never reported as contains, even when it lies within the
        /// box.
        /// </summary>
        public GeoContain containsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3)
        {
            GeoContain contain1 = containsVector(vertex1);
            GeoContain contain2 = containsVector(vertex2);
            GeoContain contain3 = containsVector(vertex3);

            if ( contain1 == GeoContain.contains &&
                 contain2 == GeoContain.contains &&
                 contain3 == GeoContain.contains )
            {
                return GeoContain.contains;
            }

            // Some vertex is strictly inside and not all are, so the triangle crosses the surface.
            if ( contain1 == GeoContain.contains ||
                 contain2 == GeoContain.contains ||
                 contain3 == GeoContain.contains )
            {
                return GeoContain.intersects;
            }

            // No vertex strictly inside: the triangle may still cross the box, or have vertices
            // only on the surface, so the separating-axis test decides.
            if ( intersectsTriangle(vertex1, vertex2, vertex3) )
            {
                return GeoContain.intersects;
            }

            return GeoContain.disjoint;
        }

        /// <summary>
        /// Outside any slab gives disjoint, strictly inside gives contains, and on a face, edge or
        /// corner gives intersects. In box [0,1] on each axis, (0,0.5,0.5) gives intersects.
        /// </summary>
        public GeoContain containsVector(MathVec3 location)
        {
            if ( location.x < min.x || location.x > max.x ||
                 location.y < min.y || location.y > max.y ||
                 location.z < min.z || location.z > max.z )
            {
                return GeoContain.disjoint;
            }
            if ( location.x > min.x && location.x < max.x &&
                 location.y > min.y && location.y < max.y &&
                 location.z > min.z && location.z < max.z )
            {
                return GeoContain.contains;
            }
            return GeoContain.intersects;
        }

        /// <summary>
        /// Signed distance: positive outside, zero on the surface, negative inside, where the value
        /// is minus the gap to the nearest face.
        /// </summary>
        public double vectorDistance(MathVec3 point)
        {
            double bestDistance;

            if ( point.x <= min.x || point.x >= max.x ||
                 point.y <= min.y || point.y >= max.y ||
                 point.z <= min.z || point.z >= max.z )
            {
                // Clamps each coordinate into [min, max] to get the nearest box point. For box
                // [0,10] on each axis, point (12,5,5) clamps to (10,5,5), distance 2. A point on a
                // face clamps to itself and gives 0.
                double xShove = point.x > min.x ? point.x : min.x;
                double yShove = point.y > min.y ? point.y : min.y;
                double zShove = point.z > min.z ? point.z : min.z;

                if ( max.x < xShove )
                {
                    xShove = max.x;
                }
                if ( max.y < yShove )
                {
                    yShove = max.y;
                }
                if ( max.z < zShove )
                {
                    zShove = max.z;
                }

                xShove -= point.x;
                yShove -= point.y;
                zShove -= point.z;

                return Math.Sqrt(xShove * xShove + yShove * yShove + zShove * zShove);
            }

            // Strictly inside: takes the smaller gap per axis. Point (2,5,7) gives 2, 5 and 3.
            bestDistance = point.x - min.x;
            double distance = max.x - point.x;
            if ( distance < bestDistance )
            {
                bestDistance = distance;
            }
            double bestDistance2 = point.y - min.y;
            distance = max.y - point.y;
            if ( distance < bestDistance2 )
            {
                bestDistance2 = distance;
            }
            double bestDistance3 = point.z - min.z;
            distance = max.z - point.z;
            if ( distance < bestDistance3 )
            {
                bestDistance3 = distance;
            }
            // Returns minus the smallest of the three; the example above gives -2. On ties the
            // later axis wins, with the same value.
            if ( bestDistance < bestDistance2 )
            {
                if ( bestDistance < bestDistance3 )
                {
                    return -bestDistance;
                }
            }
            else if ( bestDistance2 < bestDistance3 )
            {
                return -bestDistance2;
            }
            return -bestDistance3;
        }

        /// <summary>
        //point - if (DistanceInside < 0) must be vector in space
        //result - intersection result: if (DistanceInside < 0) closest intersection point,
        //                              if (DistanceInside >=0) farthest intersection point
        /// <returns>Returns the signed positive/negative distance of point underlying 'result' 
        /// to the nearest edge.</returns>
        public double vectorIntersection(MathVec3 point, MathVec3 result)
        {
            // Outside or on the surface, result is filled through MathVec3.max against min and
            // then min against max, the same per-axis clamp vectorDistance spells out inline, and
            // the return value is its distance from point.
            if ( point.x <= min.x || point.x >= max.x ||
                 point.y <= min.y || point.y >= max.y ||
                 point.z <= min.z || point.z >= max.z )
            {
                result.max(point, min);
                result.min(max);
                return result.distance(point);
            }

            double bestIntersection;
            double maxPoint;
            double bestIntersection3;

            // For each axis, records the smaller gap and the face coordinate it belongs to. A tie
            // picks the min face, because only a strictly smaller max gap replaces it.
            double bestDistance = point.x - min.x;
            double distance = max.x - point.x;
            if ( distance < bestDistance )
            {
                bestDistance = distance;
                bestIntersection = max.x;
            }
            else
            {
                bestIntersection = min.x;
            }
            double bestDistance2 = point.y - min.y;
            distance = max.y - point.y;
            if ( distance < bestDistance2 )
            {
                bestDistance2 = distance;
                maxPoint = max.y;
            }
            else
            {
                maxPoint = min.y;
            }
            double bestDistance3 = point.z - min.z;
            distance = max.z - point.z;
            if ( distance < bestDistance3 )
            {
                bestDistance3 = distance;
                bestIntersection3 = max.z;
            }
            else
            {
                bestIntersection3 = min.z;
            }
            // Projects point onto the nearest face by replacing only that axis. Box [0,10] on each
            // axis and point (2,5,7) give result (0,5,7) and return -2.
            if ( bestDistance < bestDistance2 )
            {
                if ( bestDistance < bestDistance3 )
                {
                    result.x = bestIntersection;
                    result.y = point.y;
                    result.z = point.z;
                    return -bestDistance;
                }
            }
            else if ( bestDistance2 < bestDistance3 )
            {
                result.x = point.x;
                result.y = maxPoint;
                result.z = point.z;
                return -bestDistance2;
            }
            result.x = point.x;
            result.y = point.y;
            result.z = bestIntersection3;
            return -bestDistance3;
        }

        /// <summary>
        /// numPoints &lt;= 0 leaves the box unchanged. Otherwise the first point seeds both
        /// corners, so any earlier extent is discarded. startIndex + numPoints must not exceed the
        /// array length.
        /// </summary>
        public void createFromPoints(MathVec3[] points, int startIndex, int numPoints)
        {
            if ( numPoints <= 0 ) return;

            min.copy(points[startIndex]);
            max.copy(points[startIndex]);

            for ( int index = startIndex + 1; index < startIndex + numPoints; index++ )
            {
                min.min(points[index]);
                max.max(points[index]);
            }
        }

        /// <summary>
        /// Replaces the box with the pair's bounds, so the argument order of the two points does
        /// not matter.
        /// </summary>
        public void createFromTwoPoints(MathVec3 point1, MathVec3 point2)
        {
            min.min(point1, point2);
            max.max(point1, point2);
        }

        /// <summary>
        /// Box around both end spheres. loc1 (0,0,0), loc2 (10,0,0) and radius 1 give min
        /// (-1,-1,-1) and max (11,1,1).
        /// </summary>
        public void createFromCapsule(GeoCapsule capsule)
        {
            min.subtract(capsule.loc1, capsule.radius);
            max.add(capsule.loc1, capsule.radius);

            MathVec3 tempVec = new MathVec3();
            tempVec.subtract(capsule.loc2, capsule.radius);
            min.min(tempVec);
            tempVec.add(capsule.loc2, capsule.radius);
            max.max(tempVec);
        }

        /// <summary>
        /// Corners are rebuilt first, then corner 0 seeds the box and corners 1 to 7 are merged in.
        /// </summary>
        public void createFromFrustum(GeoFrustum frustum)
        {
            frustum.createCorners();

            this.min.copy(frustum.corners[0]);
            this.max.copy(frustum.corners[0]);

            for ( int i = 1; i < kCornerNum; i++ )
            {
                min.min(frustum.corners[i]);
                max.max(frustum.corners[i]);
            }
        }

        /// <summary>
        /// Tight box of the sphere: centre ± radius on each axis.
        /// </summary>
        public void createFromSphere(GeoSphere sphere)
        {
            min.subtract(sphere.center, sphere.radius);
            max.add(sphere.center, sphere.radius);
        }

        /// <summary>
        /// Splits the matrix into scale, rotation and translation and applies them in that order.
        /// Scale works about the origin, the rotation only moves the box centre, and the
        /// translation comes last, so the box stays axis-aligned with the scaled extents.
        /// </summary>
        public void transformViaMatrix4(MathMat4 matrix)
        {
            MathQuat quat = new MathQuat();
            MathVec3 scale = new MathVec3();
            MathVec3 offset = new MathVec3();
            matrix.decompose(scale, quat, offset);
            transformViaScale(scale.x, scale.y, scale.z);
            transformViaQuat(quat);
            transformViaOffset(offset);
        }

        /// <summary>
        /// Same as the 4x4 version without the translation step.
        /// </summary>
        public void transformViaMatrix3(MathMat3 matrix)
        {
            MathQuat quat = new MathQuat();
            MathVec3 scale = new MathVec3();
            matrix.decompose(scale, quat);
            transformViaScale(scale.x, scale.y, scale.z);
            transformViaQuat(quat);
        }

        /// <summary>
        /// Rotates the box centre about the origin and shifts both corners by the centre's
        /// displacement, keeping the extents. A quarter turn taking (1,0,0) to (0,1,0) moves a box
        /// centred at (1,0,0) by (-1,1,0). The box is not resized, so rotated contents can extend
        /// past it.
        /// </summary>
        public void transformViaQuat(MathQuat quat)
        {
            double xOff = (min.x + max.x) / 2;
            double yOff = (min.y + max.y) / 2;
            double zOff = (min.z + max.z) / 2;

            MathVec3 offsetVec = new MathVec3(xOff, yOff, zOff);
            quat.rotateVector(offsetVec);

            offsetVec.x -= xOff;
            offsetVec.y -= yOff;
            offsetVec.z -= zOff;

            min.x += offsetVec.x;
            min.y += offsetVec.y;
            min.z += offsetVec.z;

            max.x += offsetVec.x;
            max.y += offsetVec.y;
            max.z += offsetVec.z;
        }

        /// <summary>
        /// As above, but the centre turns about anchor. With anchor equal to the centre, the offset
        /// is zero and the box does not move.
        /// </summary>
        public void transformViaQuat(MathQuat quat, MathVec3 anchor)
        {
            double xOff = (min.x + max.x) / 2;
            double yOff = (min.y + max.y) / 2;
            double zOff = (min.z + max.z) / 2;

            MathVec3 offsetVec = new MathVec3((xOff - anchor.x), (yOff - anchor.y), (zOff - anchor.z));
            quat.rotateVector(offsetVec);

            offsetVec.x += (anchor.x - xOff);
            offsetVec.y += (anchor.y - yOff);
            offsetVec.z += (anchor.z - zOff);

            min.x += offsetVec.x;
            min.y += offsetVec.y;
            min.z += offsetVec.z;

            max.x += offsetVec.x;
            max.y += offsetVec.y;
            max.z += offsetVec.z;
        }

        /// <summary>
        /// Scales about the origin, so the box moves as well as grows: min (1,2,3) and max (4,5,6)
        /// at factor 2 become (2,4,6) and (8,10,12). A negative factor leaves min greater than max.
        /// </summary>
        public void transformViaScale(double scale)
        {
            min.multiply(scale);
            max.multiply(scale);
        }

        /// <summary>
        /// anchor stays fixed. min (1,1,1), max (3,3,3), anchor (1,1,1) and factor 2 give max
        /// (5,5,5) with min unchanged.
        /// </summary>
        public void transformViaScale(double scale, MathVec3 anchor)
        {
            min.subtract(anchor);
            min.multiply(scale);
            min.add(anchor);

            max.subtract(anchor);
            max.multiply(scale);
            max.add(anchor);
        }

        /// <summary>
        /// Per-axis form of the origin-centred scale; the box also moves unless it touches the
        /// origin.
        /// </summary>
        public void transformViaScale(double scaleX, double scaleY, double scaleZ)
        {
            min.x *= scaleX;
            min.y *= scaleY;
            min.z *= scaleZ;

            max.x *= scaleX;
            max.y *= scaleY;
            max.z *= scaleZ;
        }

        /// <summary>
        /// Per-axis scale about anchor, which stays fixed.
        /// </summary>
        public void transformViaScale(double scaleX, double scaleY, double scaleZ, MathVec3 anchor)
        {
            min.subtract(anchor);
            min.x *= scaleX;
            min.y *= scaleY;
            min.z *= scaleZ;
            min.add(anchor);

            max.subtract(anchor);
            max.x *= scaleX;
            max.y *= scaleY;
            max.z *= scaleZ;
            max.add(anchor);
        }

        /// <summary>
        /// Moves both corners by the same vector, keeping the extents.
        /// </summary>
        public void transformViaOffset(MathVec3 offset)
        {
            min.add(offset);
            max.add(offset);
        }

        public void transformViaOffset(double offsetX, double offsetY, double offsetZ)
        {
            min.x += offsetX;
            min.y += offsetY;
            min.z += offsetZ;

            max.x += offsetX;
            max.y += offsetY;
            max.z += offsetZ;
        }
    }
}
