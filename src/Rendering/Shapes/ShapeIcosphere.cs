/*
 * Builds a sphere mesh from the 12 vertices and 20 triangles of an icosahedron, which it hands to
 * ShapeSplitter.splitFaces with the interval count. It then either projects every vertex onto the
 * unit sphere and copies positions into normals, or, for a negative count, only scales the mesh
 * and calls createNormals. The static spherize method applies the same projection to any
 * ShapeCore. createTexCoords is a separate step run after construction: it assigns spherical UVs,
 * then duplicates one vertex of each face that straddles the u seam so that face does not stretch
 * across the whole texture.
 */
using System;

namespace Rendering.Shapes {

    ////////////////////////////////////////////////////////////////////////////////
    // ShapeIcosphere

    // A Gallery Shape that generates an icosphere with radius 1
    // The shape is made from subdivisions of an icosahedron.

    public class ShapeIcosphere : ShapeCore {


        /// <summary>
        /// Holds the splitter used by the constructor, so it stays reachable from the shape
        /// afterward.
        /// </summary>
        public ShapeSplitter theSplitter;


        ////////////////////////////////////////
        // constructor

         // constructs an icosphere by subdividing an icosahedron mesh.
         // Each of the original triangles is split so that every edge of
         // the original icosahedron triangle has numIntervals intervals.
         // The vertices are then normalized onto a sphere of radius 1,
         // and the normals are set to the normalized locations.

         // However if numIntervals is negative, then the icosahedron
         // is not normalized to have a radius of 1; it is only scaled
         // down and its normals are created from the mesh.

        public ShapeIcosphere( int numIntervals ) : base() {

            // Sized for exactly the 12 base vertices (36 floats) and 20 triangles (60 indices);
            // addVertex and addFace write into these arrays without growing them.
            locArray   = new float[ 36 ];
            indiceArray = new int[ 60 ];

            // Every vertex below is a cyclic permutation of (±1, ±φ, 0), so all twelve lie sqrt(1
            // + φ²) ≈ 1.902 from the origin, not 1.
            double GoldenRatio = (1.0 + Math.Sqrt( 5.0 )) / 2.0;

	        addVertex( -1.0, GoldenRatio,       0.0 );
            addVertex(  1.0, GoldenRatio,       0.0 );
            addVertex( -1.0, -GoldenRatio,      0.0 );
            addVertex(  1.0, -GoldenRatio,      0.0 );
            addVertex(  0.0, -1.0, GoldenRatio );
            addVertex(  0.0, 1.0, GoldenRatio );
            addVertex(  0.0, -1.0, -GoldenRatio );
            addVertex(  0.0, 1.0, -GoldenRatio );
            addVertex( GoldenRatio,       0.0, -1.0 );
            addVertex( GoldenRatio,       0.0, 1.0 );
            addVertex( -GoldenRatio,      0.0, -1.0 );
            addVertex( -GoldenRatio,      0.0, 1.0 );

	        // Five faces share vertex 0, five share vertex 3, and the other ten form the band
	        // between those two caps.
	        addFace( 0, 11, 5 );
	        addFace( 0, 5, 1 );
	        addFace( 0, 1, 7 );
	        addFace( 0, 7, 10 );
	        addFace( 0, 10, 11 );
	        addFace( 1, 5, 9 );
            addFace( 5, 11, 4 );
	        addFace( 11, 10, 2 );
	        addFace( 10, 7, 6 );
	        addFace( 7, 1, 8 );
            addFace( 3, 9, 4 );
	        addFace( 3, 4, 2 );
	        addFace( 3, 2, 6 );
	        addFace( 3, 6, 8 );
	        addFace( 3, 8, 9 );
	        addFace( 4, 9, 5 );
	        addFace( 2, 4, 11 );
	        addFace( 6, 2, 10 );
	        addFace( 8, 6, 7 );
	        addFace( 9, 8, 1 );

            // A negative count both selects the unspherized path and, once negated, gives the
            // interval count: -3 splits with 3 intervals.
            bool skipSpherize = numIntervals < 0;

            theSplitter = new ShapeSplitter();

            theSplitter.splitFaces( this, skipSpherize ? -numIntervals : numIntervals );

            if (skipSpherize) {
                // Dividing by φ brings the base vertices from about 1.902 to sqrt(1 + φ²)/φ ≈
                // 1.176 from the origin, so this path does not reach radius 1.
                scale( 1 / GoldenRatio );
                createNormals( 1 );
            }
            else {
                // i walks locArray three floats per vertex while j counts vertices; each position
                // is divided by its own length, so (φ, 0, 1) becomes about (0.851, 0, 0.526).
                int i = 0;
                for (int j = 0; j < numVertices; j ++) {
                    double x = locArray[i], y = locArray[i+1], z = locArray[i+2];
                    double l = Math.Sqrt( x*x + y*y + z*z );
                    locArray[i ++] = (float)(x / l);
                    locArray[i ++] = (float)(y / l);
                    locArray[i ++] = (float)(z / l);
                }

                // On a unit sphere centered at the origin the outward normal equals the position,
                // so the normals are a copy of the normalized locations.
                useNormal = true;
                normalArray = new float[ numVertices * 3 ];
                for (int j = 0; j < numVertices * 3; j ++) 
                    normalArray[ j ] = locArray[ j ];

            }
        }


        ////////////////////////////////////////
        // workers

        private void addVertex( double x, double y, double z ) {
            // Post-increment uses the current count as the slot, so the first call fills floats
            // 0..2 and the twelfth fills 33..35; numVertices must be 0 when the constructor
            // starts.
            int i = numVertices ++ * 3;
            locArray[ i ++ ] = (float)x;
            locArray[ i ++ ] = (float)y;
            locArray[ i ] = (float)z;
        }

        private void addFace( int indice1, int indice2, int indice3 ) {
            indiceArray[ numIndices ++ ] = indice1;
            indiceArray[ numIndices ++ ] = indice2;
            indiceArray[ numIndices ++ ] = indice3;
        }


        ////////////////////////////////////////////////////////////////////////////////
        // SHAPE CHANGING METHODS

        public static void spherize( ShapeCore theShape, bool normalsAlso ) {
            // Projects each vertex onto the unit sphere in place; a vertex at the origin has no
            // direction and is left as it is, normal included. With normalsAlso, normalArray is
            // written at the same offsets, so it needs at least as many floats as locArray.
            int iLoc = 0;
            for (int i = 0; i < theShape.numVertices; i ++) {
                double x = theShape.locArray[ iLoc ];
                double y = theShape.locArray[ iLoc+1 ];
                double z = theShape.locArray[ iLoc+2 ];
                double len = Math.Sqrt( x*x + y*y + z*z );
                if (len != 0) {
                    theShape.locArray[ iLoc ]   = (float)(x / len);
                    theShape.locArray[ iLoc+1 ] = (float)(y / len);
                    theShape.locArray[ iLoc+2 ] = (float)(z / len);

                    if (normalsAlso) {
                        theShape.normalArray[ iLoc ]   = theShape.locArray[ iLoc ];
                        theShape.normalArray[ iLoc+1 ] = theShape.locArray[ iLoc+1 ];
                        theShape.normalArray[ iLoc+2 ] = theShape.locArray[ iLoc+2 ];
                    }
                }
        
                iLoc += 3;
            }
        }

        /// <summary>
        /// u = atan2(y, x)/(2π) + 0.5 runs 0..1 around the z axis, and v = acos(-z/length)/π runs
        /// from 0 at -z to 1 at +z; for example, (1, 0, 0) gets (0.5, 0.5). normalArray must hold
        /// numVertices*3 floats, because it is grown alongside the positions.
        /// </summary>
        public void createTexCoords( bool squareTexture ) {

            useUV = true;
            uvArray = new float[ numVertices * 2 ];

            int iTex = 0;
            for (int i = 0; i < numVertices*3; i += 3) {
                double x = locArray[ i ];
                double y = locArray[ i+1 ];
                double z = locArray[ i+2 ];
                double l = Math.Sqrt( x*x + y*y + z*z );
                double theta = Math.Acos( -z / l );
                double phi = Math.Atan2( y, x );
                theta /= Math.PI;
                phi = phi / Math.PI * 0.5 + 0.5;
                uvArray[ iTex ++ ] = (float) phi;
                uvArray[ iTex ++ ] = (float) theta;
            }


            // A face crosses the seam when one vertex has u below 0.2 and another has u above 0.8.
            // Each such face gets exactly one new vertex, and that count fixes the new array
            // sizes.
            int numTFwdFaces = 0;
            for (int iIndice = 0; iIndice < this.numIndices; iIndice += 3) {
                if (uvArray[ indiceArray[ iIndice ] * 2 ] < 0.2f  ||  uvArray[ indiceArray[ iIndice + 1 ] * 2 ] < 0.2f   ||  uvArray[ indiceArray[ iIndice + 2 ] * 2 ] < 0.2f   ) {
                    if (uvArray[ indiceArray[ iIndice ] * 2 ] > 0.8f  ||  uvArray[ indiceArray[ iIndice + 1 ] * 2 ] > 0.8f   ||  uvArray[ indiceArray[ iIndice + 2 ] * 2 ] > 0.8f   ) {
                        numTFwdFaces ++;
                    }
                }
            }

            // The old lengths become write cursors for the appended positions and normals; iTex
            // does the same for the UVs.
            int saveLength = numVertices * 3;
            int saveNormalsLength = numVertices * 3;
            numVertices += numTFwdFaces;

            float[] theArray = new float[ numVertices * 2 ];
            for (int i = 0; i < iTex; i ++) theArray[ i ] = uvArray[ i ];
            uvArray = theArray;

            theArray = new float[ numVertices * 3 ];
            for (int i = 0; i < saveLength; i ++) theArray[ i ] = locArray[ i ];
            locArray = theArray;

            theArray = new float[ numVertices * 3 ];
            for (int i = 0; i < saveNormalsLength; i ++) theArray[ i ] = normalArray[ i ];
            normalArray = theArray;

            for (int iIndice = 0; iIndice < this.numIndices; iIndice += 3) {
                if (uvArray[ indiceArray[ iIndice ] * 2 ] < 0.2f  ||  uvArray[ indiceArray[ iIndice + 1 ] * 2 ] < 0.2f   ||  uvArray[ indiceArray[ iIndice + 2 ] * 2 ] < 0.2f   ) {
                    if (uvArray[ indiceArray[ iIndice ] * 2 ] > 0.8f  ||  uvArray[ indiceArray[ iIndice + 1 ] * 2 ] > 0.8f   ||  uvArray[ indiceArray[ iIndice + 2 ] * 2 ] > 0.8f   ) {
                        int iMove; float move;
                        // Two of the three u values share a side of 0.5, and the odd one is copied
                        // and shifted one texture width toward them: 0.05, 0.1, 0.95 turn the
                        // third into -0.05, while 0.9, 0.95, 0.1 turn the third into 1.1.
                        if (uvArray[ indiceArray[ iIndice ] * 2 ] <= 0.5   &&   uvArray[ indiceArray[ iIndice+1 ] * 2 ] <= 0.5 ) {
                            iMove = iIndice + 2;
                            move = uvArray[ indiceArray[ iMove ] * 2 ] - 1;
                        }
                        else if (uvArray[ indiceArray[ iIndice ] * 2 ] <= 0.5   &&   uvArray[ indiceArray[ iIndice+2 ] * 2 ] <= 0.5 ) {
                            iMove = iIndice + 1;
                            move = uvArray[ indiceArray[ iMove ] * 2 ] - 1;
                        }
                        else if (uvArray[ indiceArray[ iIndice+1 ] * 2 ] <= 0.5   &&   uvArray[ indiceArray[ iIndice+2 ] * 2 ] <= 0.5 ) {
                            iMove = iIndice;
                            move = uvArray[ indiceArray[ iMove ] * 2 ] - 1;
                        }
                        else if (uvArray[ indiceArray[ iIndice ] * 2 ] >= 0.5   &&   uvArray[ indiceArray[ iIndice+1 ] * 2 ] >= 0.5 ) {
                            iMove = iIndice + 2;
                            move = uvArray[ indiceArray[ iMove ] * 2 ] + 1;
                        }
                        else if (uvArray[ indiceArray[ iIndice ] * 2 ] >= 0.5   &&   uvArray[ indiceArray[ iIndice+2 ] * 2 ] >= 0.5 ) {
                            iMove = iIndice + 1;
                            move = uvArray[ indiceArray[ iMove ] * 2 ] + 1;
                        }
                        else if (uvArray[ indiceArray[ iIndice+1 ] * 2 ] >= 0.5   &&   uvArray[ indiceArray[ iIndice+2 ] * 2 ] >= 0.5 ) {
                            iMove = iIndice;
                            move = uvArray[ indiceArray[ iMove ] * 2 ] + 1;
                        }
                        else return;

                        // The copy keeps the position, normal and v of the original but takes the
                        // shifted u, and only this face is redirected to it; with N original
                        // vertices the first copy is vertex N, since saveLength/3 - 1 = N.
                        int jCopy;
                        jCopy = indiceArray[ iMove ] * 3;
                        locArray[ saveLength ++ ] = locArray[ jCopy ++ ];
                        locArray[ saveLength ++ ] = locArray[ jCopy ++ ];
                        locArray[ saveLength ++ ] = locArray[ jCopy ++ ];
                        jCopy = indiceArray[ iMove ] * 3;
                        normalArray[ saveNormalsLength ++ ] = normalArray[ jCopy ++ ];
                        normalArray[ saveNormalsLength ++ ] = normalArray[ jCopy ++ ];
                        normalArray[ saveNormalsLength ++ ] = normalArray[ jCopy ++ ];
                        uvArray[ iTex ++ ] = move;
                        uvArray[ iTex ++ ] = uvArray[ indiceArray[ iMove ] * 2 + 1 ];
                        indiceArray[ iMove ] = (saveLength / 3) - 1;
                    }
                }
            }

            // Doubling u spreads the 2π around the axis over two texture widths against the π from
            // pole to pole, so a repeating square image keeps its proportions; seam copies scale
            // too, so -0.05 becomes -0.1.
            if (squareTexture) {
                for (int i = 0; i < iTex; i += 2) {
                        uvArray[ i ] *= 2;
                }
            }
        }
    }
}
