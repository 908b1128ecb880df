/*
 * Builds flat rectangle meshes in the z = 0 plane. The main constructor lays out four corners, two
 * triangles, optional ±Z normals and optional corner UVs from explicit bottom, left, top and right
 * edges; the shorter constructors only turn a center and half-sizes into those edges. Static
 * builders make a subdivided grid, a frame merged from four rectangles, and a nine-vertex
 * rectangle whose UVs mirror the texture in each quadrant.
 */
namespace Rendering.Shapes {
    ////////////////////////////////////////////////////////////////////////////////
    // ShapeRect

    // Gallery Shape for a rectangle, points facing the Z Axis

    public class ShapeRect : ShapeCore {

        ////////////////////////////////////////
        // constructors

        // The rectangle receives four texture coordinates that are placed at the
        // four corners.
        public ShapeRect( double bottom, double left, double top, double right,
                double texCoordB, double texCoordL, double texCoordT, double texCoordR, 
                bool includeNormals ) : base() {

            // For left < right and bottom < top, the vertices run top-left, top-right,
            // bottom-right, bottom-left; the indices and UVs below depend on this order.
            numVertices = 4;
            locArray = new float[ numVertices * 3 ];

            int iVertex = 0;

            // locations
            locArray[ iVertex++ ] = (float) left;
            locArray[ iVertex++ ] = (float) top;
            locArray[ iVertex++ ] = 0;
            locArray[ iVertex++ ] = (float) right;
            locArray[ iVertex++ ] = (float) top;
            locArray[ iVertex++ ] = 0;
            locArray[ iVertex++ ] = (float) right;
            locArray[ iVertex++ ] = (float) bottom;
            locArray[ iVertex++ ] = 0;
            locArray[ iVertex++ ] = (float) left;
            locArray[ iVertex++ ] = (float) bottom;
            locArray[ iVertex++ ] = 0;

            // normals
            if (includeNormals) {
                useNormal = true;
                normalArray = new float[ numVertices * 3 ];
                int iNormal = 0;
                // Swapping one pair of edges mirrors the quad and reverses its winding, so the
                // normal flips only when exactly one pair is swapped: bottom 1, top -1, left -1,
                // right 1 gives -1, while swapping both pairs gives +1.
                float zExtend = ((bottom < top) != (left < right)) ? -1f : 1f;
                for (int i = 0; i < 4; i ++) {
                    normalArray[ iNormal ++ ] = 0;
                    normalArray[ iNormal ++ ] = 0;
                    normalArray[ iNormal ++ ] = zExtend;
                }
            }

            // texture coordinates
            if (texCoordL != 0 || texCoordR != 0) {
                useUV = true;
                uvArray = new float[ numVertices * 2 ];

                int iTexCoord = 0;
                uvArray[ iTexCoord ++ ] = (float) texCoordL; 
                uvArray[ iTexCoord ++ ] = (float) texCoordT;
                uvArray[ iTexCoord ++ ] = (float) texCoordR; 
                uvArray[ iTexCoord ++ ] = (float) texCoordT;
                uvArray[ iTexCoord ++ ] = (float) texCoordR; 
                uvArray[ iTexCoord ++ ] = (float) texCoordB;
                uvArray[ iTexCoord ++ ] = (float) texCoordL; 
                uvArray[ iTexCoord ++ ] = (float) texCoordB;
            }


            // faces
            indiceArray = new int[ 6 ];
            // Triangles (2, 0, 3) and (0, 2, 1) split the quad along the diagonal from
            // bottom-right to top-left.
            indiceArray[ numIndices ++ ] = 2;
            indiceArray[ numIndices ++ ] = 0;
            indiceArray[ numIndices ++ ] = 3;
            indiceArray[ numIndices ++ ] = 0;
            indiceArray[ numIndices ++ ] = 2;
            indiceArray[ numIndices ++ ] = 1;
        }


        /// <summary>
        /// The radii are half-sizes: the edges become centerX ± radiusX and centerY ± radiusY,
        /// passed in bottom, left, top, right order, and texture coordinates run from 0 to
        /// texCoordSize on both axes.
        /// </summary>
        public ShapeRect( double centerX, double centerY, 
                double radiusX, double radiusY, 
                double texCoordSize, bool includeNormals ) : 
                this( centerY - radiusY, centerX - radiusX, 
                    centerY + radiusY, centerX + radiusX,
                    0, 0, texCoordSize, texCoordSize, includeNormals ) { }


        /// <summary>
        /// Centered on the origin; the next overload always leaves normals off, and the last one
        /// also has no UVs.
        /// </summary>
        public ShapeRect( double radiusX, double radiusY, double texCoordSize, bool includeNormals ) : 
                this( -radiusY, -radiusX, radiusY, radiusX, 
                0, 0, texCoordSize, texCoordSize, includeNormals ) { }

        public ShapeRect( double radiusX, double radiusY, double texCoordSize ) : 
                this( -radiusY, -radiusX, radiusY, radiusX, 0, 0, texCoordSize, texCoordSize, false ) { }

        public ShapeRect( double radiusX, double radiusY ) : 
                this( -radiusY, -radiusX, radiusY, radiusX, 0, 0, 0, 0, false ) { }




        ////////////////////////////////////////////////////////////////////////////////
        // CLASS METHODS

        ////////////////////////////////////////
        // new methods

        public static ShapeCore newRectMesh( int numCellsX, int numCellsY, double radiusX, double radiusY, 
                    double texCoordSize, bool includeNormals ) {
            // Vertices go row by row from y = -radiusY up to +radiusY, with x left to right; 2
            // cells and radiusX 1 give x = -1, 0, 1. Both cell counts must be at least 1, since
            // positions and UVs divide by them.
            int iX, iY;
            int numPointsX = numCellsX + 1;
            int numPointsY = numCellsY + 1;
            double locWidth = radiusX + radiusX;
            double locHeight = radiusY + radiusY;
            double locY;

            ShapeCore theShape = new ShapeCore();
            theShape.numVertices = numPointsX * numPointsY;
            theShape.locArray = new float[ theShape.numVertices * 3 ];

            int iVertex = 0;
            for (iY = 0; iY <= numCellsY; iY ++) {
                locY = (locHeight * iY / numCellsY) - radiusY;
                for (iX = 0; iX <= numCellsX; iX ++) {
                    theShape.locArray[ iVertex ++ ] = (float) ((locWidth * iX / numCellsX) - radiusX);
                    theShape.locArray[ iVertex ++ ] = (float) locY;
                    theShape.locArray[ iVertex ++ ] = 0;
                }
            }

            // The normal is always +Z here, with no sign flip for negative radii.
            if (includeNormals) {
                theShape.useNormal = true;
                theShape.normalArray = new float[ theShape.numVertices * 3 ];
                int iNormal = 0;
                for (iY = 0; iY <= numCellsY; iY ++) {
                    for (iX = 0; iX <= numCellsX; iX ++) {
                        theShape.normalArray[ iNormal ++ ] = 0;
                        theShape.normalArray[ iNormal ++ ] = 0;
                        theShape.normalArray[ iNormal ++ ] = 1;
                    }
                }
            }

            // The UVs follow the positions across the grid from 0 to texCoordSize; a size of 0
            // skips them.
            if (texCoordSize != 0) {
                theShape.useUV = true;
                theShape.uvArray = new float[ theShape.numVertices * 2 ];

                int iTex = 0;
                for (iY = 0; iY <= numCellsY; iY ++) {
                    locY = texCoordSize * iY / numCellsY;
                    for (iX = 0; iX <= numCellsX; iX ++) {
                        theShape.uvArray[ iTex ++ ] = (float) (texCoordSize * iX / numCellsX);
                        theShape.uvArray[ iTex ++ ] = (float) locY;
                    }
                }
            }

            // Six indices per cell: two triangles.
            theShape.indiceArray = new int[ numCellsX * numCellsY * 2 * 3 ];

            // bottomLeft and topLeft are one row apart. Both advance once per cell and once more
            // at each row end to skip the last column; with 2 cells across, row 0 uses bottomLeft
            // 0 and 1, and row 1 starts at 3 and 6.
            int bottomLeft = 0, topLeft = numPointsX;
            for (iY = 0; iY < numCellsY; iY ++) {
                for (iX = 0; iX < numCellsX; iX ++) {
                    theShape.indiceArray[ theShape.numIndices ++ ] = bottomLeft + 1;
                    theShape.indiceArray[ theShape.numIndices ++ ] = topLeft;
                    theShape.indiceArray[ theShape.numIndices ++ ] = bottomLeft;
                    theShape.indiceArray[ theShape.numIndices ++ ] = topLeft;
                    theShape.indiceArray[ theShape.numIndices ++ ] = bottomLeft + 1;
                    theShape.indiceArray[ theShape.numIndices ++ ] = topLeft + 1;
                    topLeft ++;
                    bottomLeft ++;
                }
                topLeft ++;
                bottomLeft ++;
            }

            return theShape;
        }

        public static ShapeCore newRectFrame( double outerRadiusX, double outerRadiusY, 
                        double innerRadiusX, double innerRadiusY, bool includeNormals ) {

            // Each bar's half-thickness is half the border width, and its center lies midway
            // between the inner and outer edges: outer 2 and inner 1 give half-thickness 0.5
            // centered at 1.5, a bar from 1 to 2.
            double sideThicknessX = (outerRadiusX - innerRadiusX) * 0.5;
            double sideThicknessY = (outerRadiusY - innerRadiusY) * 0.5;
            double sideCenterX = (outerRadiusX + innerRadiusX) * 0.5;
            double sideCenterY = (outerRadiusY + innerRadiusY) * 0.5;

            // The bottom and top bars span the full outer width, while the side bars, with
            // half-height innerRadiusY, fill only the gap between them, so no two pieces overlap.
            // A texCoordSize of 0 leaves the frame without UVs.
            ShapeRect theFrame = new ShapeRect( outerRadiusX, sideThicknessY, 0, includeNormals );
            theFrame.offset( 0, -sideCenterY, 0 );

            ShapeCore withTop = new ShapeRect( outerRadiusX, sideThicknessY, 0, includeNormals );
            withTop.offset( 0, sideCenterY, 0 );
            theFrame.merge( withTop, true );

            withTop = new ShapeRect( sideThicknessX, innerRadiusY, 0, includeNormals );
            withTop.offset( -sideCenterX, 0, 0 );
            theFrame.merge( withTop, true );

            withTop = new ShapeRect( sideThicknessX, innerRadiusY, 0, includeNormals );
            withTop.offset( sideCenterX, 0, 0 );
            theFrame.merge( withTop, true );

            return theFrame;
        }

        public static ShapeCore newRectMirrorTexture( double radiusX, double radiusY, bool includeNormals ) {
            // Vertices 0 to 3 are the corners clockwise from top-left, 4 to 7 are the edge
            // midpoints in the order top, right, bottom, left, and 8 is the center.
            int iVertex;
            ShapeCore theShape = new ShapeCore();
            theShape.numVertices = 9;
            theShape.locArray = new float[ theShape.numVertices * 3 ];

            int next = 0;
            theShape.locArray[ next ++ ] = (float) -radiusX;
            theShape.locArray[ next ++ ] = (float) radiusY;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = (float) radiusX;
            theShape.locArray[ next ++ ] = (float) radiusY;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = (float) radiusX;
            theShape.locArray[ next ++ ] = (float) -radiusY;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = (float) -radiusX;
            theShape.locArray[ next ++ ] = (float) -radiusY;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = (float) radiusY;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = (float) radiusX;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = (float) -radiusY;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = (float) -radiusX;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = 0;
            theShape.locArray[ next ++ ] = 0;

            if (includeNormals) {
                theShape.useNormal = true;
                theShape.normalArray = new float[ theShape.numVertices * 3 ];
                int next2 = 0;
                // A single negative radius mirrors the shape, so the normal points to -Z.
                float zExtend = ((radiusX < 0) != (radiusY < 0)) ? -1f : 1f;
                for (iVertex = 0; iVertex < theShape.numVertices; iVertex ++) {
                    theShape.normalArray[ next2 ++ ] = 0;
                    theShape.normalArray[ next2 ++ ] = 0;
                    theShape.normalArray[ next2 ++ ] = zExtend;
                }
            }

            // Corners get (0, 0), the top and bottom midpoints (1, 0), the left and right
            // midpoints (0, 1), and the center (1, 1), so each quadrant holds a full copy of the
            // texture mirrored across both center lines.
            theShape.useUV = true;
            theShape.uvArray = new float[ theShape.numVertices * 2 ];

            int next3 = 0;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 1;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 1;
            theShape.uvArray[ next3 ++ ] = 1;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 0;
            theShape.uvArray[ next3 ++ ] = 1;
            theShape.uvArray[ next3 ++ ] = 1;
            theShape.uvArray[ next3 ++ ] = 1;

            // Eight triangles fan around center vertex 8, two per quadrant, each using one corner
            // and one adjacent edge midpoint.
            theShape.indiceArray = new int[ 24 ];
            theShape.indiceArray[ theShape.numIndices ++ ] = 8;
            theShape.indiceArray[ theShape.numIndices ++ ] = 0;
            theShape.indiceArray[ theShape.numIndices ++ ] = 7;
            theShape.indiceArray[ theShape.numIndices ++ ] = 8;
            theShape.indiceArray[ theShape.numIndices ++ ] = 4;
            theShape.indiceArray[ theShape.numIndices ++ ] = 0;
            theShape.indiceArray[ theShape.numIndices ++ ] = 8;
            theShape.indiceArray[ theShape.numIndices ++ ] = 1;
            theShape.indiceArray[ theShape.numIndices ++ ] = 4;
            theShape.indiceArray[ theShape.numIndices ++ ] = 8;
            theShape.indiceArray[ theShape.numIndices ++ ] = 5;
            theShape.indiceArray[ theShape.numIndices ++ ] = 1;
            theShape.indiceArray[ theShape.numIndices ++ ] = 8;
            theShape.indiceArray[ theShape.numIndices ++ ] = 6;
            theShape.indiceArray[ theShape.numIndices ++ ] = 2;
            theShape.indiceArray[ theShape.numIndices ++ ] = 8;
            theShape.indiceArray[ theShape.numIndices ++ ] = 2;
            theShape.indiceArray[ theShape.numIndices ++ ] = 5;
            theShape.indiceArray[ theShape.numIndices ++ ] = 8;
            theShape.indiceArray[ theShape.numIndices ++ ] = 7;
            theShape.indiceArray[ theShape.numIndices ++ ] = 3;
            theShape.indiceArray[ theShape.numIndices ++ ] = 8;
            theShape.indiceArray[ theShape.numIndices ++ ] = 3;
            theShape.indiceArray[ theShape.numIndices ++ ] = 6;

            return theShape;
        }

    }
}
