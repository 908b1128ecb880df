/*
 * Builds a triangle mesh for a box with rounded edges and corners, from half extents on each axis,
 * a rounding radius and a segment count. Each of the six faces comes from newSide. newSide puts
 * together a flat rectangle, four rim bands and four spherical corner patches in a local frame
 * where the flat face lies at z = 0, and the constructor then rotates and moves each face into
 * place. Each rim band and corner patch sweeps only 45°, so two neighbouring faces close a 90°
 * edge and three corner patches meet at each box corner. Each new piece is matched with
 * copySimilarVertices against what is already merged, so build order matters. When UVs are made,
 * they map each face onto the unit square in proportion to unrolled surface length.
 */
using System;

namespace Rendering.Shapes {
/// <summary>
/// The instance is the finished box: the constructor merges its six faces into itself. Each static
/// builder returns a separate ShapeCore piece.
/// </summary>
public class ShapeRoundCube : ShapeCore
{
    /// <summary>
    /// radiusX/Y/Z are half extents, so the flat faces sit at ±radius on each axis. The add* flags
    /// drop only a face's flat rectangle; its rims and corners are always built. Example: radii 1
    /// and cornerRadius 0.2 give a top flat face spanning x and y in [-0.8, 0.8] at z = 1.
    /// </summary>
    public ShapeRoundCube(double radiusX,
                          double radiusY,
                          double radiusZ,
                          double cornerRadius,
                          int numCurveSegments, 
                          bool createUV,
                          bool addNegX, 
                          bool addPosX, 
                          bool addNegY, 
                          bool addPosY, 
                          bool addNegZ, 
                          bool addPosZ)
    {
        ShapeCore mesh;
        // The tolerance scales with the mean half extent. For example, radii 2, 1 and 3 give 2 ×
        // 0.0001 = 0.0002.
        double weldTolerance = (radiusX+radiusY+radiusZ) / 3 * 0.0001;
        
        // The first face is merged without matching because the mesh is still empty. Its local z =
        // 0 plane is moved to z = radiusZ.
        mesh = newSide(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, addPosZ);
        mesh.offset(0, 0, radiusZ);
        merge(mesh);

        mesh = newSide(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, addNegZ);
        mesh.rotate180(ShapeAxis.y);
        mesh.offset(0, 0, -radiusZ);
        // Compares the new face's vertices, within weldTolerance, with everything merged so far
        // before adding them. Every later face repeats this step, so the faces' shared rim seams
        // are checked against earlier faces.
        mesh.copySimilarVertices(this, weldTolerance);
        merge(mesh);

        // The local width here is the box's Z half extent, because a quarter turn about y swaps
        // the x and z axes.
        mesh = newSide(radiusZ, radiusY, cornerRadius, numCurveSegments, createUV, addPosX);
        mesh.rotate90(ShapeCore.ShapeDir.posY);
        mesh.offset(radiusX, 0, 0);
        mesh.copySimilarVertices(this, weldTolerance);
        merge(mesh);

        mesh = newSide(radiusZ, radiusY, cornerRadius, numCurveSegments, createUV, addNegX);
        mesh.rotate90(ShapeCore.ShapeDir.negY);
        mesh.offset(-radiusX, 0, 0);
        mesh.copySimilarVertices(this, weldTolerance);
        merge(mesh);

        // The local height here is the box's Z half extent, because a quarter turn about x swaps
        // the y and z axes.
        mesh = newSide(radiusX, radiusZ, cornerRadius, numCurveSegments, createUV, addPosY);
        mesh.rotate90(ShapeCore.ShapeDir.negX);
        mesh.offset(0, radiusY, 0);
        mesh.copySimilarVertices(this, weldTolerance);
        merge(mesh);

        mesh = newSide(radiusX, radiusZ, cornerRadius, numCurveSegments, createUV, addNegY);
        mesh.rotate90(ShapeCore.ShapeDir.posX);
        mesh.offset(0, -radiusY, 0);
        mesh.copySimilarVertices(this, weldTolerance);
        merge(mesh);

        // Duplicate merging over the whole box runs only when no UVs were made. With UVs, the
        // per-face seam vertices are left as built.
        if (!createUV)
        {
            mergeDuplicateVertices();
        }
    }

    /// <summary>
    /// Builds the same box with all six flat faces included.
    /// </summary>
    public ShapeRoundCube(double radiusX, double radiusY, double radiusZ, double cornerRadius, int numCurveSegments, bool createUV)
        : this(radiusX, radiusY, radiusZ, cornerRadius, numCurveSegments, createUV,
               true, true, true, true, true, true) { }

    /// <summary>
    /// Builds one corner as a patch of the rounding sphere around the face normal. The polar angle
    /// runs 0–45° from +Z and the azimuth sweeps 90°. whichCorner selects the quadrant in the same
    /// numbering as newCorner.
    /// </summary>
    public static ShapeCore newCornerPlaque(double radiusX, double radiusY, double cornerRadius, int numCurveSegments, bool createUV,
                                            int whichCorner)
    {
        // Corners are numbered 0 top-right, 1 bottom-right, 2 bottom-left and 3 top-left, in the
        // face's x/y.
        bool isTop    = whichCorner == 0 || whichCorner == 3;
        bool isRight  = whichCorner == 0 || whichCorner == 1;
                        
        int numLat = numCurveSegments,
            numLon = numCurveSegments;

        ShapeCore mesh;
        double theta, sinTheta, cosTheta,
               phi, sinPhi, cosPhi,
               radiusZ;

        mesh = new ShapeCore();
        // Vertices are stored row by row: numLat + 1 rows of numLon + 1 each, index = lat·(numLon
        // + 1) + lon. For example, 4 segments give 25 vertices.
        mesh.numVertices = (numLon + 1) * (numLat + 1);
        // This holds the 45° arc length π/4 · cornerRadius and is used only for the UV ranges.
        radiusZ = Math.PI / 4 * cornerRadius;

        mesh.useNormal = true;
        mesh.locArray = new float[mesh.numVertices * 3];
        mesh.normalArray = new float[mesh.numVertices * 3];
        int offsetLoc = 0, offsetNorm = 0;
        for (int lat = 0; lat <= numLat; ++lat)
        {
            // At lat 0 theta is 0, so the whole first row sits at the same point, the patch's pole
            // on +Z.
            theta = Math.PI / 4 * ((double)lat / numLat);
            sinTheta = Math.Sin(theta);
            cosTheta = Math.Cos(theta);

            for (int lon = 0; lon <= numLon; ++lon)
            {
                // For corner 0, phi runs from 0 to −90°, turning the normal from +y to +x. Corners
                // 1, 2 and 3 shift the start by −90°, +180° and +90°, giving the sweeps +x→−y,
                // −y→−x and −x→+y.
                phi = -Math.PI / 2 * ((double)lon / numLon);
                if (whichCorner == 1)
                    phi -= Math.PI / 2;
                else if (whichCorner == 2)
                    phi += Math.PI;
                else if (whichCorner == 3)
                    phi += Math.PI / 2;
                sinPhi = Math.Sin(phi);
                cosPhi = Math.Cos(phi);

                
                // This normal has unit length by construction: sin²θ(sin²φ + cos²φ) + cos²θ = 1.
                double xn = -sinPhi * sinTheta,
                       yn = cosPhi * sinTheta,
                       zn = cosTheta;
                // The position is the sphere centre plus normal × cornerRadius, with the centre at
                // (±(radiusX − cr), ±(radiusY − cr), −cr). The pole therefore lands on z = 0 at
                // the flat rectangle's corner.
                double xe = xn * cornerRadius + (isRight ? radiusX - cornerRadius : cornerRadius - radiusX),
                       ye = yn * cornerRadius + (isTop   ? radiusY - cornerRadius : cornerRadius - radiusY),
                       ze = zn * cornerRadius - cornerRadius;
                mesh.locArray[offsetLoc++] = (float) xe;
                mesh.locArray[offsetLoc++] = (float) ye;
                mesh.locArray[offsetLoc++] = (float) ze;
                mesh.normalArray[offsetNorm++] = (float) xn;
                mesh.normalArray[offsetNorm++] = (float) yn;
                mesh.normalArray[offsetNorm++] = (float) zn;
            }
        }

        // texture vertices
        if (createUV)
        {
            double edgeXedge = radiusX - cornerRadius,
                   edgeYedge = radiusY - cornerRadius;
            // This is the share of the UV half width taken by the 45° rim. Example: radiusX 1 and
            // cornerRadius 0.2 give 0.0785 / (0.8 + 0.157) ≈ 0.082.
            double maxUVrangeX = radiusZ * 0.5f / (edgeXedge + radiusZ),
                   maxUVrangeY = radiusZ * 0.5f / (edgeYedge + radiusZ);

            mesh.useUV = true;
            mesh.uvArray = new float[mesh.numVertices * 2];
            int offsetUV = 0;
            // The pole's UV is the inner corner of the rim region. For corner 0 this is (1 −
            // rangeX, 1 − rangeY).
            double uvCornerX = isRight ? (1 - maxUVrangeX) : maxUVrangeX,
                   uvCornerY = isTop   ? (1 - maxUVrangeY) : maxUVrangeY;

            for (int lat = 0; lat <= numLat; ++lat)
            {
                double s = (double)lat / numLat;
                for (int lon = 0; lon <= numLon; ++lon)
                {
                    double t = (double)lon / numLon,
                           xc, yc;

                    // Each corner's outer boundary is walked in UV through the outer UV corner.
                    // For corner 0, the first half of lon goes from (1 − rangeX, 1) to (1, 1), and
                    // the second half goes from (1, 1) to (1, 1 − rangeY). t is rescaled to run
                    // 1→0 in the first half and 0→1 in the second.
                    if (t < 0.5f)
                    {
                        t = 1 - t * 2;
                        if (whichCorner == 0) {
                            xc = 1 - maxUVrangeX * t;
                            yc = 1;
                        }
                        else if (whichCorner == 1) {
                            xc = 1;
                            yc = maxUVrangeY * t;
                        }
                        else if (whichCorner == 2) {
                            xc = maxUVrangeX * t;
                            yc = 0;
                        }
                        else {
                            xc = 0;
                            yc = 1 - maxUVrangeY * t;
                        }
                    }
                    else
                    {
                        t = t * 2 - 1;
                        if (whichCorner == 0) {
                            xc = 1;
                            yc = 1 - maxUVrangeY * t;
                        }
                        else if (whichCorner == 1) {
                            xc = 1 - maxUVrangeX * t;
                            yc = 0;
                        }
                        else if (whichCorner == 2) {
                            xc = 0;
                            yc = maxUVrangeY * t;
                        }
                        else {
                            xc = maxUVrangeX * t;
                            yc = 1;
                        }
                    }
                    
                    // Interpolates linearly from the pole's UV at s = 0 to the boundary point at s
                    // = 1.
                    double xe = uvCornerX + (xc - uvCornerX) * s,
                           ye = uvCornerY + (yc - uvCornerY) * s;
                    mesh.uvArray[offsetUV++] = (float) xe;
                    mesh.uvArray[offsetUV++] = (float) ye;
                }
            }
        }

        // triangles
        mesh.indiceArray = new int[numLon * numLat * 2 * 3];

        // v0 walks the current row and v1 the next row, splitting each cell along the v0+1–v1
        // diagonal. The extra increments after each row skip the row's last vertex, which starts
        // no cell.
        int v0 = 0, v1 = numLon + 1;
        for (int lat = 0; lat < numLat; ++lat)
        {
            for (int lon = 0; lon < numLon; ++lon)
            {
                mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                mesh.indiceArray[mesh.numIndices++] = v1;
                mesh.indiceArray[mesh.numIndices++] = v0;
                
                mesh.indiceArray[mesh.numIndices++] = v1;
                mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                mesh.indiceArray[mesh.numIndices++] = v1 + 1;

                ++v1;
                ++v0;
            }
            ++v1;
            ++v0;
        }
        return mesh;
    }

    /// <summary>
    /// Builds a patch of the unit sphere centred at the origin. Each point is the normalized
    /// direction (sinφ·cosθ, cosφ·sinθ, cosφ·cosθ). At φ = 0 this gives (0, sinθ, cosθ), the
    /// horizontal rim's cross section; at θ = 0 it gives (sinφ, 0, cosφ), the vertical rim's cross
    /// section. At |θ| = |φ| = 45° it gives (±1, ±1, 1)/√3, so neighbouring faces' patches meet
    /// along the box diagonal.
    /// </summary>
    public static ShapeCore newSphereGrid(double radiusX, double radiusY, double cornerRadius, int numCurveSegments, bool createUV,
                                          int whichCorner)
    {
        // Each 90° range is halved below, so the patch spans 45° in each direction.
        double latRange        = 90,
               longRange       = 90;

        int numLat        = numCurveSegments,
            numLon        = numCurveSegments;
        bool createNorm = true;

        bool isTop    = whichCorner == 0 || whichCorner == 3;
        bool isRight  = whichCorner == 0 || whichCorner == 1;

        // These use the same formula as getUVEdgeRangeX/Y, so the corner's UVs line up with the
        // rim bands.
        double maxRadiusUV = Math.PI / 4 * cornerRadius,
               edgeXedge      = radiusX - cornerRadius,
               edgeYedge      = radiusY - cornerRadius,
               maxUVrangeXin  = maxRadiusUV * 0.5f / (edgeXedge + maxRadiusUV),
               maxUVrangeYin  = maxRadiusUV * 0.5f / (edgeYedge + maxRadiusUV);

        ShapeCore mesh;
        double theta, sinTheta, cosTheta,
               phi, sinPhi, cosPhi,
               latRangeRad,
               longRangeRad;
        latRangeRad = latRange * (Math.PI / 180);
        longRangeRad = longRange * (Math.PI / 180);
        double thetaRange = latRangeRad / 2,
               phiRange   = longRangeRad / 2;

        mesh = new ShapeCore();
        mesh.numVertices = (numLat + 1) * (numLon + 1);

        mesh.locArray = new float[mesh.numVertices * 3];
        if (createNorm)
        {
            mesh.normalArray = new float[mesh.numVertices * 3];
            mesh.useNormal = true;
        }
        if (createUV)
        {
            mesh.uvArray = new float[mesh.numVertices * 2];
            mesh.useUV = true;
        }
    
        int offsetLoc = 0, offsetUV = 0;
        for (int lat = 0; lat <= numLat; ++lat)
        {
            // Top corners use θ in [0°, 45°] and bottom corners use θ in [−45°, 0°]. Either way
            // lat increases θ, so lat 0 is the inner seam on top corners but the outer seam on
            // bottom ones.
            if (whichCorner == 0 || whichCorner == 3)
                theta = thetaRange * lat / numLat;
            else
                theta = thetaRange * lat / numLat - thetaRange;
            sinTheta = Math.Sin(theta);
            cosTheta = Math.Cos(theta);

            for (int lon = 0; lon <= numLon; ++lon)
            {
                if (whichCorner == 0 || whichCorner == 1)
                    phi = phiRange * lon / numLon;
                else
                    phi = phiRange * lon / numLon - phiRange;
                sinPhi = Math.Sin(phi);
                cosPhi = Math.Cos(phi);

                // Normalizes the grid direction. For example, θ = φ = 45° gives components 0.5,
                // 0.5 and 0.5, mag = 1/√0.75, and each coordinate ≈ 0.577.
                double rad1 = (sinPhi * cosTheta),
                    rad3 = (cosPhi * sinTheta),
                    rad2 = (cosPhi * cosTheta),
                    mag = 1 / Math.Sqrt(rad1 * rad1 + rad3 * rad3 + rad2 * rad2);
                double x = rad1 * mag,
                       y = rad3 * mag,
                       z = rad2 * mag;
                mesh.locArray[offsetLoc++] = (float) x;
                mesh.locArray[offsetLoc++] = (float) y;
                mesh.locArray[offsetLoc++] = (float) z;

                if (createNorm) {
                    // On a unit sphere centred at the origin the position already is the outward
                    // normal. The position and normal arrays share a stride, so offsetLoc also
                    // indexes the normals.
                    mesh.normalArray[offsetLoc - 3] = mesh.locArray[offsetLoc - 3];
                    mesh.normalArray[offsetLoc - 2] = mesh.locArray[offsetLoc - 2];
                    mesh.normalArray[offsetLoc - 1] = mesh.locArray[offsetLoc - 1];
                }
                if (createUV)
                {
                    // Right corners get u from 1 − rangeX up to 1, and left corners get u from 0
                    // up to rangeX. These match the vertical rim bands' u at the shared seams. v
                    // follows the same rule with isTop.
                    mesh.uvArray[offsetUV++] = (float)(maxUVrangeXin * ((double)lon / numLon - (isRight ? 1 : 0)) + (isRight ? 1 : 0));
                    mesh.uvArray[offsetUV++] = (float)(maxUVrangeYin * ((double)lat / numLat - (isTop   ? 1 : 0)) + (isTop   ? 1 : 0));
                }
            }
        }

        mesh.indiceArray = new int[numLon * numLat * 2 * 3];
        int v0 = 0, v1 = numLon + 1;
        for (int lat = 0; lat < numLat; ++lat)
        {
            for (int lon = 0; lon < numLon; ++lon)
            {
                // The cell diagonal is chosen to point toward the grid corner at the box corner.
                // That is lat and lon both at their ends for corner 0, both at 0 for corner 2, and
                // one at each end for corners 1 and 3. This keeps the three meeting patches split
                // alike.
                if (whichCorner == 0 || whichCorner == 2)
                {
                    mesh.indiceArray[mesh.numIndices++] = v0;
                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1;

                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v0;
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                }
                else
                {
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1;
                    mesh.indiceArray[mesh.numIndices++] = v0;

                    mesh.indiceArray[mesh.numIndices++] = v1;
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                }
                
                ++v1;
                ++v0;
            }
            ++v1;
            ++v0;
        }
        return mesh;
    }

    /// <summary>
    /// Scales the unit patch to the rounding radius and moves its centre to (±(radiusX − cr),
    /// ±(radiusY − cr), −cr). The patch then touches z = 0 at the flat rectangle's corner and meets
    /// the two rim bands beside it.
    /// </summary>
    public static ShapeCore newCorner(double radiusX, double radiusY, double cornerRadius, int numCurveSegments, bool createUV,
                                      int whichCorner)
    {
        ShapeCore mesh = newSphereGrid(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, whichCorner);
        mesh.scale(cornerRadius);
        if (whichCorner == 0)
            mesh.offset( radiusX - cornerRadius,  radiusY - cornerRadius, -cornerRadius);
        else if (whichCorner == 1)
            mesh.offset( radiusX - cornerRadius, -radiusY + cornerRadius, -cornerRadius);
        else if (whichCorner == 2)
            mesh.offset(-radiusX + cornerRadius, -radiusY + cornerRadius, -cornerRadius);
        else if (whichCorner == 3)
            mesh.offset(-radiusX + cornerRadius,  radiusY - cornerRadius, -cornerRadius);
        return mesh;
    }

    /// <summary>
    /// Builds the rim along the right or left side: 45° of a cylinder of radius cornerRadius whose
    /// axis is parallel to y. The vertices form three columns at y = −(radiusY − cr), 0 and radiusY
    /// − cr, so the band has two cells along y whatever the segment count.
    /// </summary>
    public static ShapeCore newEdgeVert(double radiusX, double radiusY, double cornerRadius, int numCurveSegments, bool createUV,
                                        bool rightEdge)
    {
        int numLat = numCurveSegments,
            numLon = 2;

        ShapeCore mesh;
        double theta, sinTheta, cosTheta,
               phi,
               maxRadiusXY, maxRadiusZ;

        mesh = new ShapeCore();
        mesh.numVertices = (numLat + 1) * (numLon + 1);
        maxRadiusXY = Math.PI / 4 * cornerRadius;
        maxRadiusZ = maxRadiusXY / numCurveSegments;

        mesh.useNormal = true;
        mesh.locArray = new float[mesh.numVertices * 3];
        mesh.normalArray = new float[mesh.numVertices * 3];
        int offsetLoc = 0, offsetNorm = 0;
        for (int lon = 0; lon <= numLon; ++lon)
        {
            if (lon == 0)
                phi = -radiusY + cornerRadius;
            else if (lon == 1)
                phi = 0;
            else
                phi = radiusY - cornerRadius;

            for (int lat = 0; lat <= numLat; ++lat)
            {
                // The right edge sweeps θ from 0° outward to 45°. The left edge sweeps from −45°
                // to 0°, so its lat 0 lies on the outer seam.
                theta = Math.PI / 4 * ((double)lat / numLat - (rightEdge ? 0 : 1));
                sinTheta = Math.Sin(theta);
                cosTheta = Math.Cos(theta);

                // Example: radiusX 1, cornerRadius 0.2, right edge and θ = 45° give x = 0.8 +
                // 0.141 = 0.941 and z = 0.141 − 0.2 = −0.059.
                double x = sinTheta * cornerRadius + (rightEdge ? radiusX - cornerRadius : cornerRadius - radiusX),
                       z = cosTheta * cornerRadius - cornerRadius;
                mesh.locArray[offsetLoc++] = (float) x;
                mesh.locArray[offsetLoc++] = (float) phi;
                mesh.locArray[offsetLoc++] = (float) z;
                // The normal points straight out from the cylinder axis, so it has no y component.
                mesh.normalArray[offsetNorm++] = (float) sinTheta;
                mesh.normalArray[offsetNorm++] = 0;
                mesh.normalArray[offsetNorm++] = (float) cosTheta;
            }
        }

        // texture vertices
        if (createUV)
        {
            double edgeXedge  = radiusX - cornerRadius,
                   edgeYedge  = radiusY - cornerRadius;
            double maxUVrangeX    = maxRadiusXY * 0.5f / (edgeXedge + maxRadiusXY),
                   maxUVrangeY    = maxRadiusXY * 0.5f / (edgeYedge + maxRadiusXY),
                   constUVrangeZ  = maxRadiusZ  * 0.5f / (edgeYedge + maxRadiusXY);

            mesh.useUV = true;
            mesh.uvArray = new float[mesh.numVertices * 2];
            int offsetUV = 0;
            for (int lon = 0; lon <= numLon; ++lon)
            {
                double t;
                // Each column's v is rangeY, 0.5 or 1 − rangeY, the same values as newRect's rows,
                // so shared seams get equal UVs.
                if (lon == 0)
                    t = maxUVrangeY;
                else if (lon == 1)
                    t = 0.5f;
                else
                    t = 1 - maxUVrangeY;

                for (int lat = 0; lat <= numLat; ++lat)
                {
                    // The right edge runs u from 1 − rangeX at the flat seam to 1. The left edge
                    // runs u from 0 at its outer seam to rangeX.
                    double s = maxUVrangeX * ((double)lat / numLat - (rightEdge ? 1 : 0)) + (rightEdge ? 1 : 0);
                    mesh.uvArray[offsetUV++] = (float) s;
                    mesh.uvArray[offsetUV++] = (float) t;
                }
            }
        }

        // triangles
        mesh.indiceArray = new int[numLat * numLon * 2 * 3];

        // Here vertices are stored column by column, index = lon·(numLat + 1) + lat, so v1 starts
        // numLat + 1 ahead in the next column.
        int v0 = 0, v1 = numLat + 1;
        for (int lon = 0; lon < numLon; ++lon)
        {
            for (int lat = 0; lat < numLat; ++lat)
            {
                // The two halves of the strip use opposite diagonals, so the split is
                // mirror-symmetric about y = 0. Left and right edges swap which half gets which
                // diagonal.
                if ((rightEdge && lon == numLon - 1) || 
                    (!rightEdge && lon == 0))
                {
                    mesh.indiceArray[mesh.numIndices++] = v0;
                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1;

                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v0;
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                }
                else
                {
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1;
                    mesh.indiceArray[mesh.numIndices++] = v0;

                    mesh.indiceArray[mesh.numIndices++] = v1;
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                }

                ++v1;
                ++v0;
            }
            ++v1;
            ++v0;
        }
        return mesh;
    }

    /// <summary>
    /// Builds the same rim as newEdgeVert, but along the top or bottom side with x and y swapped.
    /// Here the outer loop walks the curve and the inner loop the three x columns.
    /// </summary>
    public static ShapeCore newEdgeHorz(double radiusX, double radiusY, double cornerRadius, int numCurveSegments, bool createUV,
                                        bool topEdge)
    {
        int numLat = 2,
            numLon = numCurveSegments;

        ShapeCore mesh;
        double theta, sinTheta, cosTheta,
               phi,
               maxRadiusXY, maxRadiusZ;

        mesh = new ShapeCore();
        mesh.numVertices = (numLat + 1) * (numLon + 1);
        maxRadiusXY = Math.PI / 4 * cornerRadius;
        maxRadiusZ = maxRadiusXY / numCurveSegments;

        mesh.useNormal = true;
        mesh.locArray = new float[mesh.numVertices * 3];
        mesh.normalArray = new float[mesh.numVertices * 3];
        int offsetLoc = 0, offsetNorm = 0;
        for (int lon = 0; lon <= numLon; ++lon)
        {
            // The top edge sweeps θ from 0° to 45°, bending toward +y. The bottom edge sweeps from
            // −45° to 0°.
            theta = Math.PI / 4 * ((double)lon / numLon - (topEdge ? 0 : 1));
            sinTheta = Math.Sin(theta);
            cosTheta = Math.Cos(theta);

            double y = sinTheta * cornerRadius + (topEdge ? radiusY - cornerRadius : cornerRadius - radiusY),
                   z = cosTheta * cornerRadius - cornerRadius;

            for (int lat = 0; lat <= numLat; ++lat)
            {
                if (lat == 0)
                    phi = -radiusX + cornerRadius;
                else if (lat == 1)
                    phi = 0;
                else
                    phi = radiusX - cornerRadius;

                mesh.locArray[offsetLoc++] = (float) phi;
                mesh.locArray[offsetLoc++] = (float) y;
                mesh.locArray[offsetLoc++] = (float) z;
                mesh.normalArray[offsetNorm++] = 0;
                mesh.normalArray[offsetNorm++] = (float) sinTheta;
                mesh.normalArray[offsetNorm++] = (float) cosTheta;
            }
        }

        // texture vertices
        if (createUV)
        {
            double edgeXedge  = radiusX - cornerRadius,
                   edgeYedge  = radiusY - cornerRadius;
            double maxUVrangeX    = maxRadiusXY * 0.5f / (edgeXedge + maxRadiusXY),
                   maxUVrangeY    = maxRadiusXY * 0.5f / (edgeYedge + maxRadiusXY),
                   constUVrangeZ  = maxRadiusZ  * 0.5f / (edgeXedge + maxRadiusXY);

            mesh.useUV = true;
            mesh.uvArray = new float[mesh.numVertices * 2];
            int offsetUV = 0;
            for (int lon = 0; lon <= numLon; ++lon)
            {
                // v runs from 1 − rangeY to 1 along the top curve and from 0 to rangeY along the
                // bottom one, matching the corners' v at the seams.
                double t = maxUVrangeY * ((double)lon / numLon - (topEdge ? 1 : 0)) + (topEdge ? 1 : 0);
                for (int lat = 0; lat <= numLat; ++lat)
                {
                    double s;
                    if (lat == 0)
                        s = maxUVrangeX;
                    else if (lat == 1)
                        s = 0.5f;
                    else
                        s = 1 - maxUVrangeX;

                    mesh.uvArray[offsetUV++] = (float) s;
                    mesh.uvArray[offsetUV++] = (float) t;
                }
            }
        }

        // triangles
        mesh.indiceArray = new int[numLat * numLon * 2 * 3];

        int v0 = 0, v1 = numLat + 1;
        for (int lon = 0; lon < numLon; ++lon)
        {
            for (int lat = 0; lat < numLat; ++lat)
            {
                // Opposite diagonals in the two halves make the strip mirror-symmetric about x =
                // 0.
                if ((topEdge && lat == numLat - 1) ||
                    (!topEdge && lat == 0)) 
                {
                    mesh.indiceArray[mesh.numIndices++] = v0;
                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1;

                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v0;
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                }
                else
                {
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1;
                    mesh.indiceArray[mesh.numIndices++] = v0;

                    mesh.indiceArray[mesh.numIndices++] = v1;
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                }

                ++v1;
                ++v0;
            }
            ++v1;
            ++v0;
        }
        return mesh;
    }

    /// <summary>
    /// Builds the flat inner rectangle at z = 0 as 3 × 3 vertices spanning ±(radiusX − cr) and
    /// ±(radiusY − cr), with normal +Z. Its geometry does not depend on numCurveSegments.
    /// </summary>
    public static ShapeCore newRect(double radiusX, double radiusY, double cornerRadius, int numCurveSegments, bool createUV)
    {
        int numLat = 2,
            numLon = 2;

        ShapeCore mesh;
        double phi, theta,
               maxRadiusXY, maxRadiusZ;

        mesh = new ShapeCore();
        mesh.numVertices = (numLat + 1) * (numLon + 1);
        maxRadiusXY = Math.PI / 4 * cornerRadius;
        maxRadiusZ = maxRadiusXY / numCurveSegments;

        mesh.useNormal = true;
        mesh.locArray = new float[mesh.numVertices * 3];
        mesh.normalArray = new float[mesh.numVertices * 3];
        int offsetLoc = 0, offsetNorm = 0;
        for (int lon = 0; lon <= numLon; ++lon)
        {
            if (lon == 0)
                phi = -radiusY + cornerRadius;
            else if (lon == 1)
                phi = 0;
            else
                phi = radiusY - cornerRadius;

            for (int lat = 0; lat <= numLat; ++lat)
            {
                if (lat == 0)
                    theta = -radiusX + cornerRadius;
                else if (lat == 1)
                    theta = 0;
                else
                    theta = radiusX - cornerRadius;

                mesh.locArray[offsetLoc++] = (float) theta;
                mesh.locArray[offsetLoc++] = (float) phi;
                mesh.locArray[offsetLoc++] = 0;

                mesh.normalArray[offsetNorm++] = 0;
                mesh.normalArray[offsetNorm++] = 0;
                mesh.normalArray[offsetNorm++] = 1;
            }
        }

        // texture vertices
        if (createUV)
        {
            double edgeXedge  = radiusX - cornerRadius,
                   edgeYedge  = radiusY - cornerRadius;
            // The flat region fills UV between rangeX and 1 − rangeX, with 0.5 at the centre. The
            // margins are left for the rim bands.
            double maxUVrangeX    = maxRadiusXY * 0.5f / (edgeXedge + maxRadiusXY),
                   maxUVrangeY    = maxRadiusXY * 0.5f / (edgeYedge + maxRadiusXY),
                   constUVrangeZ  = maxRadiusZ  * 0.5f / (edgeXedge + maxRadiusXY),
                   constUVrangeZ2 = maxRadiusZ  * 0.5f / (edgeYedge + maxRadiusXY);

            mesh.useUV = true;
            mesh.uvArray = new float[mesh.numVertices * 2];
            int offsetUV = 0;
            for (int lon = 0; lon <= numLon; ++lon)
            {
                double t;
                if (lon == 0)
                    t = maxUVrangeY;
                else if (lon == 1)
                    t = 0.5f;
                else
                    t = 1 - maxUVrangeY;

                for (int lat = 0; lat <= numLat; ++lat)
                {
                    double s;
                    if (lat == 0)
                        s = maxUVrangeX;
                    else if (lat == 1)
                        s = 0.5f;
                    else
                        s = 1 - maxUVrangeX;

                    mesh.uvArray[offsetUV++] = (float) s;
                    mesh.uvArray[offsetUV++] = (float) t;
                }
            }
        }

        // triangles
        mesh.indiceArray = new int[numLat * numLon * 2 * 3];

        int v0 = 0, v1 = numLat + 1;
        for (int lon = 0; lon < numLon; ++lon)
        {
            for (int lat = 0; lat < numLat; ++lat)
            {
                // The two cells on one diagonal use the other split, so the diagonal of all four
                // cells passes through the centre vertex.
                if ((lon == 0     && lat == 0) ||
                    (lon == numLon - 1 && lat == numLat - 1)) 
                {
                    mesh.indiceArray[mesh.numIndices++] = v0;
                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1;

                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v0;
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                }
                else
                {
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1;
                    mesh.indiceArray[mesh.numIndices++] = v0;

                    mesh.indiceArray[mesh.numIndices++] = v1;
                    mesh.indiceArray[mesh.numIndices++] = v0 + 1;
                    mesh.indiceArray[mesh.numIndices++] = v1 + 1;
                }

                ++v1;
                ++v0;
            }
            ++v1;
            ++v0;
        }
        return mesh;
    }

    /// <summary>
    /// Assembles one face in its local frame: the optional flat rectangle, then the bottom, right,
    /// top and left rims, then the four corners. The edges are merged first so that each corner is
    /// matched against the rims it borders.
    /// </summary>
    public static ShapeCore newSide(double radiusX, double radiusY, double cornerRadius, int numCurveSegments, bool createUV,
                                    bool includeFlatFace)
    {
        ShapeCore mesh, meshC;
        // This tolerance is fixed, unlike the constructor's, which scales with the box size.
        double weldTolerance = 0.0001;

        // With includeFlatFace false the mesh starts empty, but the rims and corners are still
        // added.
        mesh = includeFlatFace ? 
                newRect(     radiusX, radiusY, cornerRadius, numCurveSegments, createUV) : 
                new ShapeCore();
        meshC = newEdgeHorz( radiusX, radiusY, cornerRadius, numCurveSegments, createUV, false);
        mesh.merge(meshC);
        meshC = newEdgeVert( radiusX, radiusY, cornerRadius, numCurveSegments, createUV, true);
        mesh.merge(meshC);
        meshC = newEdgeHorz( radiusX, radiusY, cornerRadius, numCurveSegments, createUV, true);
        mesh.merge(meshC);
        meshC = newEdgeVert( radiusX, radiusY, cornerRadius, numCurveSegments, createUV, false);
        mesh.merge(meshC);
        meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 2);
        // Matches the corner's vertices within the tolerance against the merged rims before
        // merging, passing createUV through to the match.
        meshC.copySimilarVertices(mesh, weldTolerance, true, createUV);
        mesh.merge(meshC);
        meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 1);
        meshC.copySimilarVertices(mesh, weldTolerance, true, createUV);
        mesh.merge(meshC);
        meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 0);
        meshC.copySimilarVertices(mesh, weldTolerance, true, createUV);
        mesh.merge(meshC);
        meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 3);
        meshC.copySimilarVertices(mesh, weldTolerance, true, createUV);
        mesh.merge(meshC);
        // Merges duplicates across the whole face after every piece is in.
        mesh.mergeDuplicateVertices();

        return mesh;
    }

    /// <summary>
    /// Builds a face and adds, around it, the adjoining faces' rim bands and corners. Each band is
    /// turned a quarter turn about x or y, moved out to the matching side, and has its UVs shifted
    /// by one whole unit toward that side. Each of the four bands is followed later by two corners
    /// with the same rotation, offset and UV shift.
    /// </summary>
    public static ShapeCore newSide90(double radiusX, double radiusY, double cornerRadius, int numCurveSegments, bool createUV,
                                    bool includeFlatFace)
    {
        ShapeCore mesh, meshC;
        double weldTolerance = 0.0001;

        mesh = newSide(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, includeFlatFace);

        {
            meshC = newEdgeVert(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, false);
            // A left band has u from 0 to rangeX; after the shift it runs from 1 to 1 + rangeX,
            // continuing past this face's right rim at u = 1.
            meshC.offsetUV(1, 0);
            meshC.rotate90(ShapeCore.ShapeDir.posY);
            // The x offset and the z offset both use radiusX. The other bands use radiusX or
            // radiusY to match their side.
            meshC.offset(radiusX, 0, -radiusX);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            meshC = newEdgeVert(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, true);
            meshC.offsetUV(-1, 0);
            meshC.rotate90(ShapeCore.ShapeDir.negY);
            meshC.offset(-radiusX, 0, -radiusX);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            meshC = newEdgeHorz(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, false);
            meshC.offsetUV(0, 1);
            meshC.rotate90(ShapeCore.ShapeDir.negX);
            meshC.offset(0, radiusY, -radiusY);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            meshC = newEdgeHorz(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, true);
            meshC.offsetUV(0, -1);
            meshC.rotate90(ShapeCore.ShapeDir.posX);
            meshC.offset(0, -radiusY, -radiusY);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            // Corners are placed with the same rotation, offset and UV shift as the band on their
            // side. This one uses the band built with negY.
            meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 1);
            meshC.offsetUV(-1, 0);
            meshC.rotate90(ShapeCore.ShapeDir.negY);
            meshC.offset(-radiusX, 0, -radiusX);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 3);
            meshC.offsetUV(0, -1);
            meshC.rotate90(ShapeCore.ShapeDir.posX);
            meshC.offset(0, -radiusY, -radiusY);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 2);
            meshC.offsetUV(1, 0);
            meshC.rotate90(ShapeCore.ShapeDir.posY);
            meshC.offset(radiusX, 0, -radiusX);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 0);
            meshC.offsetUV(0, -1);
            meshC.rotate90(ShapeCore.ShapeDir.posX);
            meshC.offset(0, -radiusY, -radiusY);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 3);
            meshC.offsetUV(1, 0);
            meshC.rotate90(ShapeCore.ShapeDir.posY);
            meshC.offset(radiusX, 0, -radiusX);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 1);
            meshC.offsetUV(0, 1);
            meshC.rotate90(ShapeCore.ShapeDir.negX);
            meshC.offset(0, radiusY, -radiusY);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 0);
            meshC.offsetUV(-1, 0);
            meshC.rotate90(ShapeCore.ShapeDir.negY);
            meshC.offset(-radiusX, 0, -radiusX);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);

            meshC = newCorner(radiusX, radiusY, cornerRadius, numCurveSegments, createUV, 2);
            meshC.offsetUV(0, 1);
            meshC.rotate90(ShapeCore.ShapeDir.negX);
            meshC.offset(0, radiusY, -radiusY);
            meshC.copySimilarVertices(mesh, weldTolerance);
            mesh.merge(meshC);
        }

        // Merges duplicate vertices once all the neighbouring pieces have been added.
        mesh.mergeDuplicateVertices();
        return mesh;
    }

    /// <summary>
    /// Returns the share of the UV width that one side's 45° rim takes; the builders compute the
    /// same value inline. Example: radiusX 1 and cornerRadius 0.2 give 0.0785 / 0.957 ≈ 0.082.
    /// cornerRadius equal to radiusX gives 0.5, and cornerRadius 0 gives 0.
    /// </summary>
    public static double getUVEdgeRangeX(double radiusX, double cornerRadius)
    {
        double maxRadiusRun = Math.PI / 4 * cornerRadius,
               edgeXedge    = radiusX - cornerRadius;
        return maxRadiusRun * 0.5f / (edgeXedge + maxRadiusRun);
    }

    /// <summary>
    /// Uses the same formula as getUVEdgeRangeX, applied to the y half extent.
    /// </summary>
    public static double getUVEdgeRangeY(double radiusY, double cornerRadius)
    {
        double maxRadiusRun = Math.PI / 4 * cornerRadius,
               edgeYedge    = radiusY - cornerRadius;
        return maxRadiusRun * 0.5f / (edgeYedge + maxRadiusRun);
    }
}
}
