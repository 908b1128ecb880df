/*
 * Models a view volume as a single 4x4 matrix and answers containment and intersection questions
 * for boxes, spheres, capsules, cylinders, circles, triangles, segments, points and other volumes
 * of the same kind. Three caches derive from the matrix: six normalized planes built from sums and
 * differences of matrix elements, eight corners where plane triples meet, and twelve edges joining
 * corner pairs. Each cache has an up-to-date flag, and createLines calls createCorners, which
 * calls createPlanes, so asking for a later cache fills the earlier ones first. Every mutator
 * changes only the matrix and clears all three flags, and the arrays are refilled in place on next
 * use. Box, frustum and sphere tests reject with planes first and only then fall back to corner
 * and edge checks.
 */
using Rendering.Mathe;

namespace Rendering.Geometry
{
    /// <summary>
    /// The public arrays are null until their create method first runs, and they hold stale values
    /// whenever the matching flag is false, so outside readers must call the create method before
    /// reading them.
    /// </summary>
    public class GeoFrustum
    {
        /// <summary>
        /// Plane slots in planes, and the values getLineIndex and the ignoreThisPlane parameters
        /// expect; -1 is passed to mean no plane is skipped, since no slot has that value.
        /// </summary>
        public const int kPlaneNear = 0;
        public const int kPlaneFar = 1;
        public const int kPlaneLeft = 2;
        public const int kPlaneRight = 3;
        public const int kPlaneTop = 4;
        public const int kPlaneBottom = 5;
        public const int kPlaneNum = 6;

        /// <summary>
        /// Corner slots in corners: 0 to 3 lie on the near plane and 4 to 7 on the far plane in the
        /// same TL, TR, BR, BL order, so near corner k and far corner k + 4 share a side edge.
        /// </summary>
        public const int kCornerNearTL = 0;
        public const int kCornerNearTR = 1;
        public const int kCornerNearBR = 2;
        public const int kCornerNearBL = 3;
        public const int kCornerFarTL = 4;
        public const int kCornerFarTR = 5;
        public const int kCornerFarBR = 6;
        public const int kCornerFarBL = 7;
        public const int kCornerNum = 8;

        /// <summary>
        /// Edge slots in lines: 0 to 3 run from a near corner to the matching far corner, 4 to 7
        /// walk the near face in TL, TR, BR, BL order, and 8 to 11 walk the far face the same way.
        /// </summary>
        public const int kLineNearToFarTL = 0;
        public const int kLineNearToFarTR = 1;
        public const int kLineNearToFarBR = 2;
        public const int kLineNearToFarBL = 3;
	    public const int kLineNearTL2TR = 4;
	    public const int kLineNearTR2BR = 5;
	    public const int kLineNearBR2BL = 6;
	    public const int kLineNearBL2TL = 7;
	    public const int kLineFarTL2TR = 8;
	    public const int kLineFarTR2BR = 9;
	    public const int kLineFarBR2BL = 10;
	    public const int kLineFarBL2TL = 11;
	    public const int kLineNum = 12;
        /// <summary>
        /// Start and end corner of each edge, indexed by edge slot. Example: slot 5
        /// (kLineNearTR2BR) joins corner 1 (NearTR) to corner 2 (NearBR), and slot 11 joins corner
        /// 7 (FarBL) back to corner 4 (FarTL). createLines and vectorIntersection both read these
        /// tables, so they must stay in step with the edge constants.
        /// </summary>
        public static int[] kLineCorner1 = new int[] { 0, 1, 2, 3, 0, 1, 2, 3, 4, 5, 6, 7 };
        public static int[] kLineCorner2 = new int[] { 4, 5, 6, 7, 1, 2, 3, 0, 5, 6, 7, 4 };

        // attributes:
        public MathMat4 matrix;
        /// <summary>
        /// Six planes, allocated on the first createPlanes and reused afterwards; each is
        /// normalized after it is filled.
        /// </summary>
        public GeoPlane[] planes;
        /// <summary>
        /// Eight points filled by createCorners; dispose drops their references without calling
        /// anything on them.
        /// </summary>
        public MathVec3[] corners;
        /// <summary>
        /// Twelve edges filled by createLines from corner pairs.
        /// </summary>
        public GeoLine[] lines;

        /// <summary>
        /// Each flag says its array matches the current matrix. The create methods set the flag and
        /// allocate before any other code can read it, so a true flag means the array exists, which
        /// copy relies on.
        /// </summary>
        public bool planesAreUpToDate;
        public bool cornersAreUpToDate;
        public bool linesAreUpToDate;

        // CONSTRUCTORS /

        public GeoFrustum()
        {
            matrix = new MathMat4();
            // The edge constant is used here only as the number 10, so this writes -1 into element
            // 10 of the new matrix.
            matrix.matrix[kLineFarBR2BL] = -1d;
            planes = null;
            corners = null;
            lines = null;

            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        /// <summary>
        /// Only the matrix comes from the target; the caches start null, so none of the target's
        /// planes, corners or lines are shared.
        /// </summary>
        public GeoFrustum(GeoFrustum target)
        {
            matrix = new MathMat4(target.matrix);
            planes = null;
            corners = null;
            lines = null;

            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        /// <summary>
        /// Builds a MathMat4 of its own from the argument; the caches start null and are built on
        /// first query.
        /// </summary>
        public GeoFrustum(MathMat4 matrix)
        {
            this.matrix = new MathMat4(matrix);
            planes = null;
            corners = null;
            lines = null;

            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        public GeoFrustum(GeoBox box)
        {
            matrix = new MathMat4();
            // The box's z bounds are negated and swapped for the last two arguments: a box
            // spanning z from -10 to -1 passes -max.z = 1 and then -min.z = 10.
            matrix.createOrthoMatrix(box.min.x, box.max.x, box.min.y, box.max.y, -box.max.z, -box.min.z);
            planes = null;
            corners = null;
            lines = null;

            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        // MEMORY /

        public void dispose()
        {
            // Disposes the matrix and every cached plane and edge, then clears the flags. The
            // literals 6 and 8 match kPlaneNum and kCornerNum. After this the matrix is null, and
            // the mutators and create methods dereference it, so the object must not be used
            // again.
            if (matrix != null)
            {
                matrix.dispose();
                matrix = null;
            }
            if (planes != null)
            {
                for (int i = 0; i < 6; i++)
                {
                    planes[i].dispose();
                    planes[i] = null;
                }
                planes = null;
            }
            if (corners != null)
            {
                for (int i = 0; i < 8; i++)
                {
                    corners[i] = null;
                }
                corners = null;
            }
            if (lines != null)
            {
                for (int i = 0; i < kLineNum; i++)
                {
                    lines[i].dispose();
                    lines[i] = null;
                }
                lines = null;
            }
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        // MUTATORS /

        public void set(MathMat4 matrix)
        {
            // Loads the argument through copyMatrix into the existing matrix object rather than
            // keeping the reference, then marks all caches stale so the next query rebuilds them.
            this.matrix.copyMatrix(matrix);
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        public void setBox(GeoBox box)
        {
            // Same ortho construction and z negation as the box constructor, applied to the
            // existing matrix.
            matrix.createOrthoMatrix(box.min.x, box.max.x, box.min.y, box.max.y, -box.max.z, -box.min.z);
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        public void copy(GeoFrustum target, bool copyAttributes)
        {
            // With copyAttributes false, only the matrix comes over and every cache goes stale.
            // With true, each cache the target marks as current is copied element by element into
            // this frustum's arrays, which are allocated first if absent. A stale target cache
            // leaves the matching cache here stale too.
            matrix.copyMatrix(target.matrix);
            if (copyAttributes)
            {
                // A flag copied as true implies the target's array exists, because the target's
                // create method allocated it when setting the flag.
                planesAreUpToDate = target.planesAreUpToDate;
                cornersAreUpToDate = target.cornersAreUpToDate;
                linesAreUpToDate = target.linesAreUpToDate;
                if (planesAreUpToDate)
                {
                    if (planes == null)
                    {
                        planes = new GeoPlane[6];
                        for (int i = 0; i < 6; i++)
                            planes[i] = new GeoPlane();
                    }
                    for (int i = 0; i < 6; i++)
                        planes[i].copy(target.planes[i]);
                }
                if (cornersAreUpToDate)
                {
                    if (corners == null)
                    {
                        corners = new MathVec3[8];
                        for (int i = 0; i < 8; i++)
                            corners[i] = new MathVec3();
                    }
                    for (int i = 0; i < 8; i++)
                        corners[i].copy(target.corners[i]);
                }
                if (linesAreUpToDate)
                {
                    if (lines == null)
                    {
                        lines = new GeoLine[kLineNum];
                        for (int i = 0; i < kLineNum; i++)
                            lines[i] = new GeoLine();
                    }
                    for (int i = 0; i < kLineNum; i++)
                        lines[i].copy(target.lines[i]);
                }
            }
            else
            {
                planesAreUpToDate = false;
                cornersAreUpToDate = false;
                linesAreUpToDate = false;
            }
        }

        // RENDERING DATA /

        public bool isSameAs(GeoFrustum target)
        {
            // Exact comparison of all 16 elements with no tolerance, so a difference in the last
            // bit makes the two frustums differ.
            for (int i = 0; i < 16; i++)
            {
                if (matrix.matrix[i] != target.matrix.matrix[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the edge shared by two adjacent faces, or -1. Order matters: the first argument
        /// must be near or far paired with a side plane, or left or right paired with top or
        /// bottom. That is the lower-index-first order containsSphere uses. Example: (0, 2), near
        /// with left, gives kLineNearBL2TL = 7, while (2, 0), (0, 1), (2, 3) and (4, 5) give -1
        /// because they are reversed or opposite faces.
        /// </summary>
        public int getLineIndex(int planeIndex1, int planeIndex2)
        {
            if (planeIndex1 == kPlaneNear) {
                if (planeIndex2 == kPlaneLeft) return kLineNearBL2TL;
                if (planeIndex2 == kPlaneRight) return kLineNearTR2BR;
                if (planeIndex2 == kPlaneTop) return kLineNearTL2TR;
                if (planeIndex2 == kPlaneBottom) return kLineNearBR2BL;
            } else if (planeIndex1 == kPlaneFar) {
                if (planeIndex2 == kPlaneLeft) return kLineFarBL2TL;
                if (planeIndex2 == kPlaneRight) return kLineFarTR2BR;
                if (planeIndex2 == kPlaneTop) return kLineFarTL2TR;
                if (planeIndex2 == kPlaneBottom) return kLineFarBR2BL;
            } else if (planeIndex1 == kPlaneLeft) {
                if (planeIndex2 == kPlaneTop) return kLineNearToFarTL;
                if (planeIndex2 == kPlaneBottom) return kLineNearToFarBL;
            } else if (planeIndex1 == kPlaneRight) {
                if (planeIndex2 == kPlaneTop) return kLineNearToFarTR;
                if (planeIndex2 == kPlaneBottom) return kLineNearToFarBR;
            }
            return -1;
        }

        /// <summary>
        /// Returns at once if the planes are current. Each plane is the group at indices 3, 7, 11,
        /// 15 plus or minus a second group: 2, 6, 10, 14 for near and far; 0, 4, 8, 12 for left and
        /// right; 1, 5, 9, 13 for top and bottom. containsSphere compares these planes' distances
        /// against a radius and projects onto them, so it depends on the normalize calls at the
        /// end.
        /// </summary>
        public void createPlanes()
        {
            if (planesAreUpToDate) return;
            planesAreUpToDate = true;

            if (planes == null) {
                planes = new GeoPlane[6];
                for (int i = 0; i < 6; i++)
                    planes[i] = new GeoPlane();
            }
            planes[kPlaneNear].set(
                    matrix.matrix[3] + matrix.matrix[2],
                    matrix.matrix[7] + matrix.matrix[6],
                    matrix.matrix[11] + matrix.matrix[10],
                    matrix.matrix[15] + matrix.matrix[14]
                    );
            planes[kPlaneFar].set(
                    matrix.matrix[3] - matrix.matrix[2],
                    matrix.matrix[7] - matrix.matrix[6],
                    matrix.matrix[11] - matrix.matrix[10],
                    matrix.matrix[15] - matrix.matrix[14]
                    );
            planes[kPlaneLeft].set(
                    matrix.matrix[3] + matrix.matrix[0],
                    matrix.matrix[7] + matrix.matrix[4],
                    matrix.matrix[11] + matrix.matrix[8],
                    matrix.matrix[15] + matrix.matrix[12]
                    );
            planes[kPlaneRight].set(
                    matrix.matrix[3] - matrix.matrix[0],
                    matrix.matrix[7] - matrix.matrix[4],
                    matrix.matrix[11] - matrix.matrix[8],
                    matrix.matrix[15] - matrix.matrix[12]
                    );
            // Top subtracts the second group and bottom adds it, the reverse of the pattern used
            // for left and right with the first group.
            planes[kPlaneTop].set(
                    matrix.matrix[3] - matrix.matrix[1],
                    matrix.matrix[7] - matrix.matrix[5],
                    matrix.matrix[11] - matrix.matrix[9],
                    matrix.matrix[15] - matrix.matrix[13]
                    );
            planes[kPlaneBottom].set(
                    matrix.matrix[3] + matrix.matrix[1],
                    matrix.matrix[7] + matrix.matrix[5],
                    matrix.matrix[11] + matrix.matrix[9],
                    matrix.matrix[15] + matrix.matrix[13]
                    );
            planes[kPlaneNear].normalize();
            planes[kPlaneFar].normalize();
            planes[kPlaneLeft].normalize();
            planes[kPlaneRight].normalize();
            planes[kPlaneTop].normalize();
            planes[kPlaneBottom].normalize();
        }

        /// <summary>
        /// Each corner is the meeting point of one plane from each pair: near or far, left or
        /// right, top or bottom. createPlanes runs first so that every triple reads current planes.
        /// </summary>
        public void createCorners()
        {
            if (cornersAreUpToDate) return;
            cornersAreUpToDate = true;

            createPlanes();
            if (corners == null) {
                corners = new MathVec3[8];
                for (int i = 0; i < 8; i++)
                    corners[i] = new MathVec3();
            }
            GeoPlane.intersectionPoint(planes[kPlaneNear], planes[kPlaneLeft], planes[kPlaneTop], corners[kCornerNearTL]);
            GeoPlane.intersectionPoint(planes[kPlaneNear], planes[kPlaneRight], planes[kPlaneTop], corners[kCornerNearTR]);
            GeoPlane.intersectionPoint(planes[kPlaneNear], planes[kPlaneRight], planes[kPlaneBottom], corners[kCornerNearBR]);
            GeoPlane.intersectionPoint(planes[kPlaneNear], planes[kPlaneLeft], planes[kPlaneBottom], corners[kCornerNearBL]);
            GeoPlane.intersectionPoint(planes[kPlaneFar], planes[kPlaneLeft], planes[kPlaneTop], corners[kCornerFarTL]);
            GeoPlane.intersectionPoint(planes[kPlaneFar], planes[kPlaneRight], planes[kPlaneTop], corners[kCornerFarTR]);
            GeoPlane.intersectionPoint(planes[kPlaneFar], planes[kPlaneRight], planes[kPlaneBottom], corners[kCornerFarBR]);
            GeoPlane.intersectionPoint(planes[kPlaneFar], planes[kPlaneLeft], planes[kPlaneBottom], corners[kCornerFarBL]);
        }

        /// <summary>
        /// Fills each edge from its two corners through kLineCorner1 and kLineCorner2. Because
        /// createCorners calls createPlanes, all three caches are current after this returns, which
        /// vectorIntersection relies on.
        /// </summary>
        public void createLines()
        {
            if (linesAreUpToDate) return;
            linesAreUpToDate = true;

            createCorners();
            if (lines == null) {
                lines = new GeoLine[kLineNum];
                for (int i = 0; i < kLineNum; i++)
                    lines[i] = new GeoLine();
            }
            for (int i = 0; i < kLineNum; i++)
                lines[i].set(corners[kLineCorner1[i]], corners[kLineCorner2[i]]);
        }

        // INTERSECTION TESTS /

        public bool intersectsBox(GeoBox box)
        {
            // Any result other than disjoint counts as intersecting, full containment included,
            // and the same holds for the other wrappers below.
            return containsBox(box) != GeoContain.disjoint;
        }

        public bool intersectsCapsule(GeoCapsule capsule)
        {
            return containsCapsule(capsule) != GeoContain.disjoint;
        }

        /// <summary>
        /// workerRay and workerRaySect are scratch objects supplied by the caller, and their
        /// contents are overwritten.
        /// </summary>
        public bool intersectsCylinder(GeoCylinder cylinder, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return containsCylinder(cylinder, workerRay, workerRaySect) != GeoContain.disjoint;
        }

        public bool intersectsFrustum(GeoFrustum frustum)
        {
            return containsFrustum(frustum) != GeoContain.disjoint;
        }

        /// <summary>
        /// Classifies the whole frustum against a plane by its eight corners: the common side if
        /// every corner agrees, otherwise intersecting. Example: seven corners in front and one
        /// behind gives intersecting. createCorners also builds the planes.
        /// </summary>
        public GeoPlaneSect intersectsPlane(GeoPlane target)
        {
            createCorners();
            var pointSide = target.intersectsVector(corners[0]);
            for (int i = 1; i < 8; i++)
            {
                if (target.intersectsVector(corners[i]) != pointSide)
                    return GeoPlaneSect.intersecting;
            }
            return pointSide;
        }

        public bool intersectsSphere(GeoSphere sphere)
        {
            return containsSphere(sphere) != GeoContain.disjoint;
        }

        public bool intersectsSphere(MathVec3 sphereCenter, double sphereRadius)
        {
            return containsSphere(sphereCenter, sphereRadius) != GeoContain.disjoint;
        }

        public bool intersectsTriangle(GeoTriangle triangle, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return containsTriangle(triangle, workerRay, workerRaySect) != GeoContain.disjoint;
        }

        public bool intersectsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return containsTriangle(vertex1, vertex2, vertex3, workerRay, workerRaySect) != GeoContain.disjoint;
        }

        /// <summary>
        /// Delegates to the circle, unlike the other wrappers, which go through this class's
        /// contains methods.
        /// </summary>
        public bool intersectsCircle(GeoCircle circle, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return circle.intersectsFrustum(this, workerRay, workerRaySect);
        }

        /// <summary>
        /// True when vectorDistance is zero or negative. Face candidates in vectorIntersection keep
        /// their sign, while edge and corner candidates are non-negative, so only a face candidate
        /// can give a negative value.
        /// </summary>
        public bool intersectsVector(MathVec3 point)
        {
            return vectorDistance(point) <= 0d;
        }

        // CONTAINMENT TESTS /

        public GeoContain containsBox(GeoBox box)
        {
            // Plane stage: a box wholly behind any plane is disjoint, and a box that straddles no
            // plane is wholly inside. The default branch covers a box wholly in front of a plane.
            // Then a box corner inside or on the frustum means intersects. The last stage catches
            // a box that encloses or crosses the frustum with no corner inside it, by testing the
            // twelve frustum edges against the box.
            createPlanes();
            bool containsAPlane = false;
            for (int i = 0; i < 6; i++)
            {
                switch (box.intersectsPlane(planes[i]))
                {
                    case GeoPlaneSect.back:
                        return GeoContain.disjoint;
                    case GeoPlaneSect.intersecting:
                        containsAPlane = true;
                        break;
                    default:
                        continue;
                }
            }
            if (!containsAPlane)
                return GeoContain.contains;

            MathVec3 boxCorner = new MathVec3();
            for (int i = 0; i < 8; i++)
            {
                box.getCorner(boxCorner, i);
                if (containsVector(boxCorner) != GeoContain.disjoint)
                    return GeoContain.intersects;
            }

            createLines();
            // One section object serves all twelve edge tests, and each call overwrites it.
            GeoRaySect boxLineSect = new GeoRaySect(true, true, false, false);
            if (box.containsLine(lines[kLineNearToFarTL], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineNearToFarTR], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineNearToFarBR], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineNearToFarBL], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineNearTL2TR], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineNearTR2BR], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineNearBR2BL], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineNearBL2TL], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineFarTL2TR], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineFarTR2BR], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineFarBR2BL], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (box.containsLine(lines[kLineFarBL2TL], boxLineSect) != GeoContain.disjoint) return GeoContain.intersects;

            return GeoContain.disjoint;
        }

        public GeoContain containsCapsule(GeoCapsule capsule)
        {
            // The end spheres are classified first. Either end straddling, or one end inside with
            // the other outside, gives intersects, and both ends inside gives contains. The axis
            // and edge tests run only when both ends are disjoint.
            GeoContain capsuleSphere1Contain = containsSphere(capsule.endSphere1);
            if (capsuleSphere1Contain == GeoContain.intersects)
                return GeoContain.intersects;
            GeoContain capsuleSphere2Contain = containsSphere(capsule.endSphere2);
            if (capsuleSphere2Contain == GeoContain.intersects)
                return GeoContain.intersects;
            if (capsuleSphere1Contain == GeoContain.contains && capsuleSphere2Contain == GeoContain.contains)
                return GeoContain.contains;
            if (capsuleSphere1Contain == GeoContain.contains || capsuleSphere2Contain == GeoContain.contains)
                return GeoContain.intersects;

            GeoRaySect capsuleLineSect = new GeoRaySect(true, true, false, false);
            // The axis ray's entry distance is accepted from one radius before the first end to
            // one radius past the second. Example: radius 1 and length 5 accept entries from -1 to
            // 6, while an entry at 7 falls through to the edge tests.
            if (capsule.axisRay.intersectsFrustum(this, capsuleLineSect) && capsuleLineSect.distanceToEntry >= -capsule.radius && capsuleLineSect.distanceToEntry <= capsule.length + capsule.radius)
                return GeoContain.intersects;

            createLines();
            // Edge tests cover a capsule whose body touches a frustum edge even though its axis
            // does not enter the frustum.
            if (capsule.containsLine(lines[kLineNearToFarTL], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineNearToFarTR], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineNearToFarBR], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineNearToFarBL], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineNearTL2TR], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineNearTR2BR], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineNearBR2BL], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineNearBL2TL], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineFarTL2TR], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineFarTR2BR], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineFarBR2BL], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;
            if (capsule.containsLine(lines[kLineFarBL2TL], capsuleLineSect) != GeoContain.disjoint) return GeoContain.intersects;

            return GeoContain.disjoint;
        }

        public GeoContain containsCylinder(GeoCylinder cylinder, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            // Same pattern as containsCapsule with the two end circles in place of end spheres.
            // Here the axis entry must lie within 0 to length, with no radius margin.
            // workerRaySect is overwritten by each step, so its contents afterwards belong to
            // whichever test ran last.
            GeoContain cylinderCircle1Contain = containsCircle(cylinder.endCircle1, workerRay, workerRaySect);
            if (cylinderCircle1Contain == GeoContain.intersects)
                return GeoContain.intersects;
            GeoContain cylinderCircle2Contain = containsCircle(cylinder.endCircle2, workerRay, workerRaySect);
            if (cylinderCircle2Contain == GeoContain.intersects)
                return GeoContain.intersects;
            if (cylinderCircle1Contain == GeoContain.contains && cylinderCircle2Contain == GeoContain.contains)
                return GeoContain.contains;
            if (cylinderCircle1Contain == GeoContain.contains || cylinderCircle2Contain == GeoContain.contains)
                return GeoContain.intersects;

            if (cylinder.axisRay.intersectsFrustum(this, workerRaySect) && workerRaySect.distanceToEntry >= 0d && workerRaySect.distanceToEntry <= cylinder.length)
                return GeoContain.intersects;

            createLines();
            if (cylinder.containsLine(lines[kLineNearToFarTL], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineNearToFarTR], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineNearToFarBR], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineNearToFarBL], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineNearTL2TR], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineNearTR2BR], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineNearBR2BL], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineNearBL2TL], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineFarTL2TR], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineFarTR2BR], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineFarBR2BL], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;
            if (cylinder.containsLine(lines[kLineFarBL2TL], workerRaySect) != GeoContain.disjoint) return GeoContain.intersects;

            return GeoContain.disjoint;
        }

        public GeoContain containsFrustum(GeoFrustum frustum)
        {
            // An exactly equal matrix returns contains before any planes are built.
            if (isSameAs(frustum))
                return GeoContain.contains;

            // The other frustum is classified against each of this frustum's planes by its
            // corners. All corners behind one plane gives disjoint, and never straddling gives
            // contains. Any straddle ends in intersects, and no edge tests follow the plane loop.
            createPlanes();
            bool containsAPlane = false;
            for (int i = 0; i < 6; i++)
            {
                switch (frustum.intersectsPlane(planes[i]))
                {
                    case GeoPlaneSect.back:
                        return GeoContain.disjoint;
                    case GeoPlaneSect.intersecting:
                        containsAPlane = true;
                        break;
                    default:
                        continue;
                }
            }
            if (!containsAPlane)
                return GeoContain.contains;
            return GeoContain.intersects;
        }

        public GeoContain containsSphere(GeoSphere sphere)
        {
            return containsSphere(sphere.center, sphere.radius);
        }

        public GeoContain containsSphere(MathVec3 sphereCenter, double sphereRadius)
        {
            // Works from cheap cases to costly ones. sides holds each plane's signed distance from
            // the center, sideCount counts the planes the center lies behind, and noSide keeps the
            // last of them.
            createPlanes();
            bool containsAllPlanes = true;
            int sideCount = 0;
            int noSide = -1;
            var sides = new double[6];
            for (int i = 0; i < 6; i++)
            {
                sides[i] = planes[i].vectorDistance(sphereCenter);
                if (sides[i] < 0d)
                {
                    // A center more than one radius behind any plane rules out overlap. Example:
                    // radius 2 and distance -3 returns disjoint at once.
                    if (sides[i] < -sphereRadius)
                    {
                        return GeoContain.disjoint;
                    }
                    sideCount++;
                    noSide = i;
                }
                // Containment needs the center to be at least one radius in front of every plane,
                // so a distance of 1.5 with radius 2 clears the flag.
                if (sides[i] < sphereRadius)
                {
                    containsAllPlanes = false;
                }
            }
            if (containsAllPlanes)
                return GeoContain.contains;

            // The center is inside every plane, but the sphere reaches through at least one of
            // them.
            if (sideCount == 0)
                return GeoContain.intersects;

            // With the center behind exactly one plane, it is projected onto that face as center -
            // distance * normal. Example: distance -0.5 moves it 0.5 along the normal onto the
            // plane, within one radius of the center. If that point is inside the other five
            // planes, the sphere touches the face. Otherwise the other planes' sides entries now
            // hold the projected point's distances, and the edge loop below reads those values.
            if (sideCount == 1)
            {
                var sidePoint = new MathVec3(planes[noSide].normal);
                sidePoint.multiply(-sides[noSide]);
                sidePoint.add(sphereCenter);
                for (int i = 0; i < 6; i++)
                {
                    if (i == noSide)
                        continue;
                    sides[i] = planes[i].vectorDistance(sidePoint);
                    if (sides[i] < 0d)
                        sideCount++;
                }
                if (sideCount == 1)
                    return GeoContain.intersects;
            }

            // With exactly two planes behind, the corner checks are skipped and only the edge
            // between those planes is tried. Otherwise any corner within the radius means
            // intersects, and comparing squared distances avoids a square root.
            if (sideCount != 2)
            {
                createCorners();
                var radiusSquared = sphereRadius * sphereRadius;
                for (int i = 0; i < 8; i++)
                {
                    if (sphereCenter.distanceSquared(corners[i]) <= radiusSquared)
                        return GeoContain.intersects;
                }
            }

            // Tests edges only for pairs of planes that are both negative in sides. getLineIndex
            // returns -1 for opposite faces such as near and far, and those pairs are skipped.
            // Example: a center behind near and left gives the pair (0, 2) and tests
            // kLineNearBL2TL.
            createLines();
            var sphereLineSect = new GeoRaySect(true, true, false, false);
            for (int i = 0; i < 5; i++)
            {
                if (sides[i] >= 0d)
                    continue;
                for (int j = i + 1; j < 6; j++)
                {
                    if (sides[j] >= 0d)
                        continue;
                    var lineIndex = getLineIndex(i, j);
                    if (lineIndex < 0)
                        continue;
                    if (GeoSphere.containsLine(sphereCenter, sphereRadius, lines[lineIndex], sphereLineSect) != GeoContain.disjoint)
                        return GeoContain.intersects;
                }
            }
            return GeoContain.disjoint;
        }

        public GeoContain containsCircle(GeoCircle circle, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            // Two rejections come first: the circle's plane must cut through the frustum's
            // corners, and circle.sphere must touch the frustum. intersectsPlane builds the
            // corners, and with them the planes the loop below reads.
            if (intersectsPlane(circle.plane) != GeoPlaneSect.intersecting || !intersectsSphere(circle.sphere))
                return GeoContain.disjoint;

            // For each face the circle cuts, the chord between the entry and exit points lies on
            // that face. It is therefore tested against the frustum with that face's plane
            // ignored, and any part of it inside the remaining planes means intersects.
            GeoRaySect circleFrustumSect = new GeoRaySect(true, true, true, false);
            for (int i = 0; i < 6; i++)
            {
                if (circle.intersectsPlane(planes[i], workerRay, circleFrustumSect) == GeoPlaneSect.intersecting)
                {
                    if (containsLine(circleFrustumSect.pointOfEntry, circleFrustumSect.pointOfExit, workerRay, workerRaySect, i) != GeoContain.disjoint)
                    {
                        return GeoContain.intersects;
                    }
                }
            }

            // When no chord reaches the frustum, the result rests on circle.sphere.center alone:
            // inside or on the frustum gives contains, outside gives disjoint.
            if (containsVector(circle.sphere.center) != GeoContain.disjoint)
                return GeoContain.contains;

            return GeoContain.disjoint;
        }

        /// <summary>
        /// Overload that skips no plane.
        /// </summary>
        public GeoContain containsLine(GeoLine line, GeoRaySect lineRaySect)
        {
            return containsLine(line, lineRaySect, -1);
        }

        public GeoContain containsLine(GeoLine line, GeoRaySect lineRaySect, int ignoreThisPlane)
        {
            // The result depends on the entry and exit distances along the segment's ray. Example
            // with length 5: entry -1 and exit 8 gives contains; entry -1 and exit 3 gives
            // intersects; entry -1 and exit -2 (frustum behind the start) gives disjoint; entry 3
            // gives intersects; entry 6, past the end, gives disjoint.
            if (!line.lineRay.intersectsFrustum(this, lineRaySect, ignoreThisPlane))
                return GeoContain.disjoint;

            if (lineRaySect.distanceToEntry < 0d)
            {
                if (lineRaySect.distanceToExit >= 0d)
                {
                    if (line.length < lineRaySect.distanceToExit)
                        return GeoContain.contains;
                    else
                        return GeoContain.intersects;
                }
                else
                    return GeoContain.disjoint;
            }

            if (line.length < lineRaySect.distanceToEntry)
                return GeoContain.disjoint;

            return GeoContain.intersects;
        }

        public GeoContain containsLine(MathVec3 vertex1, MathVec3 vertex2, GeoRay lineRay, GeoRaySect lineRaySect)
        {
            return containsLine(vertex1, vertex2, lineRay, lineRaySect, -1);
        }

        public GeoContain containsLine(MathVec3 vertex1, MathVec3 vertex2, GeoRay lineRay, GeoRaySect lineRaySect, int ignoreThisPlane)
        {
            // Same decisions as the GeoLine overload, with the segment given by two points and
            // lineRay overwritten with its ray. Length is compared squared, which keeps the
            // comparison valid only because each distance squared here is known to be
            // non-negative.
            lineRay.set(vertex1, vertex2);
            if (!lineRay.intersectsFrustum(this, lineRaySect, ignoreThisPlane))
                return GeoContain.disjoint;

            if (lineRaySect.distanceToEntry < 0d)
            {
                if (lineRaySect.distanceToExit >= 0d)
                {
                    if (vertex1.distanceSquared(vertex2) < lineRaySect.distanceToExit * lineRaySect.distanceToExit)
                        return GeoContain.contains;
                    else
                        return GeoContain.intersects;
                }
                else
                    return GeoContain.disjoint;
            }

            // Reached only with a non-negative entry distance, since the negative case returned
            // above.
            if (vertex1.distanceSquared(vertex2) < lineRaySect.distanceToEntry * lineRaySect.distanceToEntry)
                return GeoContain.disjoint;

            return GeoContain.intersects;
        }

        public GeoContain containsTriangle(GeoTriangle triangle, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            return containsTriangle(triangle.loc1, triangle.loc2, triangle.loc3, workerRay, workerRaySect);
        }

        public GeoContain containsTriangle(MathVec3 vertex1, MathVec3 vertex2, MathVec3 vertex3, GeoRay workerRay, GeoRaySect workerRaySect)
        {
            // Starts at contains and drops to disjoint if any triangle edge misses the frustum. An
            // edge that crosses the boundary returns intersects at once, and three edges inside
            // give contains.
            var triangleMaxContain = GeoContain.contains;

            var triangleLineContain = containsLine(vertex1, vertex2, workerRay, workerRaySect);
            if (triangleLineContain == GeoContain.intersects)
                return GeoContain.intersects;
            if (triangleLineContain == GeoContain.disjoint)
                triangleMaxContain = GeoContain.disjoint;

            triangleLineContain = containsLine(vertex2, vertex3, workerRay, workerRaySect);
            if (triangleLineContain == GeoContain.intersects)
                return GeoContain.intersects;
            if (triangleLineContain == GeoContain.disjoint)
                triangleMaxContain = GeoContain.disjoint;

            triangleLineContain = containsLine(vertex3, vertex1, workerRay, workerRaySect);
            if (triangleLineContain == GeoContain.intersects)
                return GeoContain.intersects;
            if (triangleLineContain == GeoContain.disjoint)
                triangleMaxContain = GeoContain.disjoint;

            if (triangleMaxContain == GeoContain.contains)
                return GeoContain.contains;

            // At least one triangle edge missed, yet the frustum can still pierce the triangle's
            // interior, so each frustum edge is tested against the triangle.
            createLines();
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineNearToFarTL], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineNearToFarTR], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineNearToFarBR], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineNearToFarBL], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineNearTL2TR], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineNearTR2BR], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineNearBR2BL], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineNearBL2TL], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineFarTL2TR], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineFarTR2BR], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineFarBR2BL], workerRaySect)) return GeoContain.intersects;
            if (GeoTriangle.intersectsLine(vertex1, vertex2, vertex3, lines[kLineFarBL2TL], workerRaySect)) return GeoContain.intersects;

            return GeoContain.disjoint;
        }

        /// <summary>
        /// A negative value on any tested plane puts the point outside. An exact zero marks it as
        /// on the boundary and yields intersects, and positive values on every tested plane yield
        /// contains. Example: values 0.2, 0 and then positives give intersects. ignoreThisPlane
        /// skips one slot, and -1 skips none.
        /// </summary>
        public GeoContain containsVector(MathVec3 point, int ignoreThisPlane)
        {
            createPlanes();
            bool containsAPlane = false;
            for (int i = 0; i < 6; i++)
            {
                if (i == ignoreThisPlane)
                    continue;
                double vTestA = planes[i].dotCoordinate(point);
                if (vTestA < 0d)
                    return GeoContain.disjoint;
                if (vTestA == 0d)
                    containsAPlane = true;
            }
            if (!containsAPlane)
                return GeoContain.contains;
            return GeoContain.intersects;
        }

        /// <summary>
        /// Same rule as the one-plane overload, with two slots skipped.
        /// </summary>
        public GeoContain containsVector(MathVec3 point, int ignoreThisPlane1, int ignoreThisPlane2)
        {
            createPlanes();
            bool containsAPlane = false;
            for (int i = 0; i < 6; i++)
            {
                if (i == ignoreThisPlane1)
                    continue;
                if (i == ignoreThisPlane2)
                    continue;
                double vTestA = planes[i].dotCoordinate(point);
                if (vTestA < 0d)
                    return GeoContain.disjoint;
                if (vTestA == 0d)
                    containsAPlane = true;
            }
            if (!containsAPlane)
                return GeoContain.contains;
            return GeoContain.intersects;
        }

        public GeoContain containsVector(MathVec3 point)
        {
            return containsVector(point, -1);
        }

        /// <summary>
        /// Passing null for result makes vectorIntersection skip writing the nearest point.
        /// </summary>
        public double vectorDistance(MathVec3 point)
        {
            return vectorIntersection(point, null);
        }

        /// <summary>
        /// Keeps the nearest of three candidate kinds: the point's foot on each face, its foot on
        /// each edge, and each corner. segmentDistance holds the best absolute distance so far,
        /// with -1 meaning none yet. normalDistance holds the value to return, and result receives
        /// the nearest point when it is not null. createLines is called because the loops read
        /// planes, corners and lines.
        /// </summary>
        public double vectorIntersection(MathVec3 point, MathVec3 result)
        {
            var segment = new MathVec3();
            double normalDistance = 0d;
            double segmentDistance = -1d;

            createLines();
            for (int i = 0; i < 6; i++)
            {
                // Face candidate: the foot on plane i counts only if it is not outside the other
                // five planes, with plane i ignored because the foot lies on it. The negated plane
                // value keeps its sign for the return, while the comparison uses its magnitude.
                double distance = -planes[i].vectorIntersection(point, segment);
                var distanceAbs = distance < 0d ? -distance : distance;
                if (distanceAbs >= segmentDistance && segmentDistance >= 0d)
                    continue;
                if (containsVector(segment, i) == GeoContain.disjoint)
                    continue;
                normalDistance = distance;
                segmentDistance = distanceAbs;
                if (result != null)
                    result.copy(segment);
            }

            // Edge candidate: the foot on the infinite edge line counts only if it is no farther
            // than the edge length from both endpoints. Example: an edge of length 2 has
            // lengthSquared 4, and a foot 1 past one end is 3 from the other end, so 9 > 4 and it
            // is skipped.
            for (int i = 0; i < kLineNum; i++)
            {
                lines[i].lineRay.vectorIntersection(point, segment);
                var segmentDist = point.distance(segment);
                if (segmentDist >= segmentDistance && segmentDistance >= 0d)
                    continue;
                var lineLength = lines[i].lengthSquared;
                if (segment.distanceSquared(corners[kLineCorner1[i]]) > lineLength)
                    continue;
                if (segment.distanceSquared(corners[kLineCorner2[i]]) > lineLength)
                    continue;
                normalDistance = segmentDist;
                segmentDistance = segmentDist;
                if (result != null)
                    result.copy(segment);
            }

            // Corners are always candidates, so a distance is chosen even when no face or edge
            // foot qualifies.
            for (int i = 0; i < 8; i++)
            {
                double segmentDist = point.distance(corners[i]);
                if (segmentDist >= segmentDistance && segmentDistance >= 0d)
                    continue;
                normalDistance = segmentDist;
                segmentDistance = segmentDist;
                if (result != null)
                    result.copy(corners[i]);
            }
            return normalDistance;
        }

        // TRANSFORMATION TESTS /

        public void transformViaMatrix4(MathMat4 matrix4)
        {
            // The frustum is moved by matrix4 by applying matrix4's inverse to the frustum matrix.
            // The temporary inverse is disposed afterwards, and all caches go stale.
            MathMat4 inverseMatrix = new MathMat4();
            inverseMatrix.invertMatrix(matrix4);
            matrix.multiplyMatrix(inverseMatrix);
            inverseMatrix.dispose();
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        /// <summary>
        /// Same as the 4x4 form for a 3x3 transform: widened with mat3ToMat4, inverted in place,
        /// then applied.
        /// </summary>
        public void transformViaMatrix3(MathMat3 matrix3)
        {
            MathMat4 inverseMatrix = new MathMat4();
            inverseMatrix.mat3ToMat4(matrix3);
            inverseMatrix.invertMatrix();
            matrix.multiplyMatrix(inverseMatrix);
            inverseMatrix.dispose();
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        public void transformViaQuat(MathQuat quat)
        {
            // The rotation is also applied as its inverse, computed on a new MathQuat built from
            // quat rather than on quat itself.
            MathQuat inverseQuat = new MathQuat(quat);
            inverseQuat.inverse();
            matrix.rotateMatrix(inverseQuat);
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        public void transformViaQuat(MathQuat quat, MathVec3 anchor)
        {
            MathQuat inverseQuat = new MathQuat(quat);
            inverseQuat.inverse();
            // The inverse rotation sits between a translation by the anchor and one by its
            // negation. These calls must stay in this order, since swapping the translations
            // changes which point stays fixed.
            matrix.translateMatrix(anchor.x, anchor.y, anchor.z);
            matrix.rotateMatrix(inverseQuat);
            matrix.translateMatrix(-anchor.x, -anchor.y, -anchor.z);
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        public void transformViaScale(double scale)
        {
            // The scale also goes in as its inverse: 2 becomes 0.5 and 0.25 becomes 4. A zero
            // scale is passed through as 0 instead of being divided by.
            scale = scale == 0d ? 0d : 1d / scale;
            matrix.scaleMatrix(scale, scale, scale);
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        public void transformViaScale(double scale, MathVec3 anchor)
        {
            // Same inverse scale, placed between anchor translations in the same order as the
            // anchored rotation.
            scale = scale == 0d ? 0d : 1d / scale;
            matrix.translateMatrix(anchor.x, anchor.y, anchor.z);
            matrix.scaleMatrix(scale, scale, scale);
            matrix.translateMatrix(-anchor.x, -anchor.y, -anchor.z);
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        public void transformViaOffset(MathVec3 offset)
        {
            // The offset is applied negated, like the inverses in the other transforms. Example:
            // offset (1, 0, 0) calls translateMatrix(-1, 0, 0).
            matrix.translateMatrix(-offset.x, -offset.y, -offset.z);
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }

        public void transformViaOffset(double offsetX, double offsetY, double offsetZ)
        {
            // Component form of the vector overload, with the same negation.
            matrix.translateMatrix(-offsetX, -offsetY, -offsetZ);
            planesAreUpToDate = false;
            cornersAreUpToDate = false;
            linesAreUpToDate = false;
        }
    }
}
