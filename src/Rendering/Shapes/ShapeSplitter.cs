/*
 * Subdivides every triangle of a shape into a finer grid of triangles, marks some new vertices as
 * polygon centres, then divides the result into three output shapes: fans around original
 * vertices, fans around marked centres, and all remaining triangles. splitFaces rewrites the shape
 * in place. It grows the attribute arrays, creates edge points once through a cache so
 * neighbouring triangles share them, and records each vertex's type and face count. splitMesh
 * reorders the index array through sortFaces so each fan is contiguous and centre-first, then
 * either copies index ranges or duplicates vertex data per polygon. splitFaces must run before
 * sortFaces or splitMesh, because both read theShape, verticeTypes and numVerticeFaces, which it
 * fills.
 */
using System;

namespace Rendering.Shapes
{
    /// <summary>
    /// Keeps the shape and the per-vertex arrays from splitFaces until dispose, while the split
    /// point cache exists only during splitFaces.
    /// </summary>
    public class ShapeSplitter
    {
        /// <summary>
        /// Shape being subdivided; set by splitFaces and changed in place, including replacement of
        /// its attribute and index arrays.
        /// </summary>
        public ShapeCore theShape;
        /// <summary>
        /// Sized and filled by splitFaces; value 1 is only ever given to vertices created by
        /// splitting, so every type 0 vertex has a lower index than every type 1 vertex.
        /// </summary>
        public int[] verticeTypes;       // 0 = original vertex, 1 = split polygon centre, 2 = other vertex
        /// <summary>
        /// Number of triangles referencing each vertex, counted by addFace; copyPolygon uses it as
        /// the number of triangles in a vertex's fan.
        /// </summary>
        public int[] numVerticeFaces;
        /// <summary>
        /// Flat records of four ints each: lower endpoint index, higher endpoint index, packed
        /// ratio key, resulting vertex index.
        /// </summary>
        int[] splitPointCache;
        /// <summary>
        /// Counts ints used in splitPointCache, not points; it advances by 4 per cached point.
        /// </summary>
        int numSplitPoints;
        /// <summary>
        /// Set by splitMesh; when true, copied fans and triangles are pushed outward by 5% of their
        /// centre position.
        /// </summary>
        bool separatePolySplits;

        /// <summary>
        /// Leaves separatePolySplits at its default false; splitMesh sets it before any copy reads
        /// it.
        /// </summary>
        public ShapeSplitter()
        {
            theShape = null;
            verticeTypes = null;
            numVerticeFaces = null;
            splitPointCache = null;
            numSplitPoints = 0;
        }

        /// <summary>
        /// Appends one triangle to theShape's index array and bumps the face count of each corner;
        /// the index array must already have room, which splitFaces provides by allocating
        /// numIntervals squared triangles per input triangle.
        /// </summary>
        void addFace(int indice1, int indice2, int indice3)
        {
            theShape.indiceArray[theShape.numIndices++] = indice1;
            theShape.indiceArray[theShape.numIndices++] = indice2;
            theShape.indiceArray[theShape.numIndices++] = indice3;
            numVerticeFaces[indice1]++;
            numVerticeFaces[indice2]++;
            numVerticeFaces[indice3]++;
        }


        /// <summary>
        /// Creates a vertex at index numVertices, interpolated from p1 towards p2 by ratio, and
        /// returns that index; the attribute arrays must already have room, which splitFaces
        /// arranges by growing them first. For example ratio 0.25 between x = 0 and x = 4 gives x =
        /// 1.
        /// </summary>
        int addSplitPoint(int p1, int p2, double ratio)
        {
            double inv		 = 1.0 - ratio;
            int	vertice	 = theShape.numVertices * 3;
            int	index1	 = p1 * 3;
            int	index2	 = p2 * 3;
            double v1x = theShape.locArray[index2] - theShape.locArray[index1];
            double v1y = theShape.locArray[index2 + 1] - theShape.locArray[index1 + 1];
            double v1z = theShape.locArray[index2 + 2] - theShape.locArray[index1 + 2];

            v1x = theShape.locArray[index1] + v1x * ratio;
            v1y = theShape.locArray[index1 + 1] + v1y * ratio;
            v1z = theShape.locArray[index1 + 2] + v1z * ratio;
            theShape.locArray[vertice] = (float)v1x;
            theShape.locArray[vertice + 1] = (float)v1y;
            theShape.locArray[vertice + 2] = (float)v1z;

            // Normals are blended with weights inv and ratio and then rescaled to unit length,
            // since a linear blend of two unit vectors is generally shorter than one.
            if (theShape.useNormal == true)
            {
                vertice = theShape.numVertices * 3;
                index1  = p1 * 3;
                index2  = p2 * 3;
                v1x = theShape.normalArray[index1] * inv + theShape.normalArray[index2] * ratio;
                v1y = theShape.normalArray[index1 + 1] * inv + theShape.normalArray[index2 + 1] * ratio;
                v1z = theShape.normalArray[index1 + 2] * inv + theShape.normalArray[index2 + 2] * ratio;
                double len = 1.0 / Math.Sqrt(v1x * v1x + v1y * v1y + v1z * v1z);
                theShape.normalArray[vertice] = (float)(v1x * len);
                theShape.normalArray[vertice + 1] = (float)(v1y * len);
                theShape.normalArray[vertice + 2] = (float)(v1z * len);
            }

            // Tangents use a stride of four; only xyz is blended and rescaled, while the fourth
            // component is taken unchanged from p1.
            if (theShape.useTangent == true)
            {
                vertice = theShape.numVertices * 4;
                index1  = p1 * 4;
                index2  = p2 * 4;
                v1x = theShape.tangentArray[index1] * inv + theShape.tangentArray[index2] * ratio;
                v1y = theShape.tangentArray[index1 + 1] * inv + theShape.tangentArray[index2 + 1] * ratio;
                v1z = theShape.tangentArray[index1 + 2] * inv + theShape.tangentArray[index2 + 2] * ratio;
                double len = 1.0 / Math.Sqrt(v1x * v1x + v1y * v1y + v1z * v1z);
                theShape.tangentArray[vertice] = (float)(v1x * len);
                theShape.tangentArray[vertice + 1] = (float)(v1y * len);
                theShape.tangentArray[vertice + 2] = (float)(v1z * len);
                theShape.tangentArray[vertice + 3] = theShape.tangentArray[index1 + 3];
            }

            // UVs are interpolated linearly like positions, with no rescaling.
            if (theShape.useUV == true)
            {
                vertice = theShape.numVertices * 2;
                index1	= p1 * 2;
                index2	= p2 * 2;
                v1x = theShape.uvArray[index2] - theShape.uvArray[index1];
                v1y = theShape.uvArray[index2 + 1] - theShape.uvArray[index1 + 1];
                v1x = theShape.uvArray[index1] + v1x * ratio;
                v1y = theShape.uvArray[index1 + 1] + v1y * ratio;
                theShape.uvArray[vertice] = (float)v1x;
                theShape.uvArray[vertice + 1] = (float)v1y;
            }

            // The count is raised only after every channel is written, since each channel computed
            // its offset from the old count.
            theShape.numVertices++;
            return theShape.numVertices - 1;
        }


        /// <summary>
        /// Returns the vertex at numer/denom of the way from p1 to p2, reusing a vertex already
        /// made for the same edge and ratio so the two triangles sharing an edge get the same
        /// points. Ratios 0 and 1 map straight to the endpoints without creating anything.
        /// </summary>
        int getSplitPoint(int p1, int p2, int numer, int denom)
        {
            int flip;
            int index1, index2, numDenom;

            // Handle trivial cases
            if (numer == 0)
            {
                return p1;
            }
            if (numer == denom)
            {
                return p2;
            }

            // Sort the points to guarantee consistency
            if (p1 < p2)
            {
                index1 = p1;
                index2 = p2;
                flip = numer;
            }
            else
            {
                index1 = p2;
                index2 = p1;
                flip = denom - numer;
            }
            // Packs the flipped numerator and the denominator into one int key; keys stay distinct
            // only while denom fits in the low 16 bits.
            numDenom = (flip << 16 ) | denom;

            // See if this split point has already been created
            for (int i = 0; i < numSplitPoints; i += 4)
            {
                if (((int)splitPointCache[i] == index1) && ((int)splitPointCache[i + 1] == index2) && ((int)splitPointCache[i + 2] == numDenom))
                {
                    return (int)splitPointCache[i + 3];
                }
            }
            // The new point is interpolated from the caller's p1 with the unflipped ratio, which
            // is the same position the flipped key describes.
            int   newPoint = addSplitPoint(p1, p2, (double)numer / (double)denom);
            splitPointCache[numSplitPoints++] = (int)index1;
            splitPointCache[numSplitPoints++] = (int)index2;
            splitPointCache[numSplitPoints++] = (int)numDenom;
            splitPointCache[numSplitPoints++] = (int)newPoint;
            return newPoint;
        }


        /// <summary>
        /// Gathers the triangles that use centerVertice, scanning from sortIndex, into a contiguous
        /// block at sortIndex, and returns the index just past that block, where the next fan
        /// search begins. Each moved triangle is rotated cyclically so the centre comes first,
        /// which keeps its winding. Scanning stops once numSides triangles are found or the index
        /// array ends.
        /// </summary>
        int sortOnePolygon(int centerVertice, int numSides, int sortIndex)
        {
            int	i,j;
            int	side		= 0;
            int	sortThru	= sortIndex;
            int index		= sortIndex;
            {
                while ((index < theShape.numIndices) && (side < numSides))
                {
                    int i1 = theShape.indiceArray[index];
                    int i2 = theShape.indiceArray[index + 1];
                    int i3 = theShape.indiceArray[index + 2];
                    // Swapping keeps the array size; the triangle displaced from sortThru lands at
                    // index, a slot already passed, and it cannot use the centre because every
                    // triangle between sortThru and index was already checked.
                    if (i1 == centerVertice)
                    {
                        theShape.indiceArray[index] = theShape.indiceArray[sortThru];
                        theShape.indiceArray[index + 1] = theShape.indiceArray[sortThru + 1];
                        theShape.indiceArray[index + 2] = theShape.indiceArray[sortThru + 2];
                        theShape.indiceArray[sortThru] = i1;
                        theShape.indiceArray[sortThru + 1] = i2;
                        theShape.indiceArray[sortThru + 2] = i3;
                        sortThru += 3;
                        side++;
                    }
                    else if (i2 == centerVertice)
                    {
                        theShape.indiceArray[index] = theShape.indiceArray[sortThru];
                        theShape.indiceArray[index + 1] = theShape.indiceArray[sortThru + 1];
                        theShape.indiceArray[index + 2] = theShape.indiceArray[sortThru + 2];
                        theShape.indiceArray[sortThru] = i2;
                        theShape.indiceArray[sortThru + 1] = i3;
                        theShape.indiceArray[sortThru + 2] = i1;
                        sortThru += 3;
                        side++;
                    }
                    else if (i3 == centerVertice)
                    {
                        theShape.indiceArray[index] = theShape.indiceArray[sortThru];
                        theShape.indiceArray[index + 1] = theShape.indiceArray[sortThru + 1];
                        theShape.indiceArray[index + 2] = theShape.indiceArray[sortThru + 2];
                        theShape.indiceArray[sortThru] = i3;
                        theShape.indiceArray[sortThru + 1] = i1;
                        theShape.indiceArray[sortThru + 2] = i2;
                        sortThru += 3;
                        side++;
                    }
                    index += 3;
                }
            }

            // Fewer than three triangles around this vertex ?
            if (side < 3)
            {
                return sortThru;
            }

            // Perform the actual sorting of the rim triangles to make contiguous edges
            for (i = sortIndex; i < sortThru; )
            {
                int nextRim = theShape.indiceArray[i + 2];          // get the index of the vertex representing the "outer vertex" of the triangle to search for next
                i += 3;
                for (j = i; j < sortThru; j += 3)                   // j = the index to start searching from at this iteration (i.e. where the contiguous part of array ends = where non-contiguous edges start)
                {
                    int v2 = theShape.indiceArray[j + 1];
                    if (v2 == nextRim)                              // found a switchable vertex
                    {
                        int oldIndexV1 = theShape.indiceArray[j];
                        int oldIndexV3 = theShape.indiceArray[j + 2];
                        theShape.indiceArray[j]     = theShape.indiceArray[i];
                        theShape.indiceArray[j + 1] = theShape.indiceArray[i + 1];
                        theShape.indiceArray[j + 2] = theShape.indiceArray[i + 2];
                        theShape.indiceArray[i]     = oldIndexV1;
                        theShape.indiceArray[i + 1] = v2;
                        theShape.indiceArray[i + 2] = oldIndexV3;
                        break;
                    }
                }
            }

            return sortThru;
        }


        /// <summary>
        /// Appends a copy of one vertex of theShape to destShape and returns its index there. Which
        /// channels are copied follows theShape's flags, so destShape needs matching arrays with
        /// room, as splitMesh allocates.
        /// </summary>
        int copyVertex(ShapeCore destShape, int indice)
        {
            int index;

            index = indice * 3;
            int destOffset = destShape.numVertices * 3;
            destShape.locArray[destOffset++] = theShape.locArray[index++];
            destShape.locArray[destOffset++] = theShape.locArray[index++];
            destShape.locArray[destOffset++] = theShape.locArray[index++];
            if (theShape.useNormal == true)
            {
                index = indice * 3;
                destOffset = destShape.numVertices * 3;
                destShape.normalArray[destOffset++] = theShape.normalArray[index++];
                destShape.normalArray[destOffset++] = theShape.normalArray[index++];
                destShape.normalArray[destOffset++] = theShape.normalArray[index++];
            }
            if (theShape.useTangent == true)
            {
                index = indice * 4;
                destOffset = destShape.numVertices * 4;
                destShape.tangentArray[destOffset++] = theShape.tangentArray[index++];
                destShape.tangentArray[destOffset++] = theShape.tangentArray[index++];
                destShape.tangentArray[destOffset++] = theShape.tangentArray[index++];
                destShape.tangentArray[destOffset++] = theShape.tangentArray[index++];
            }
            if (theShape.useUV == true)
            {
                index = indice * 2;
                destOffset = destShape.numVertices * 2;
                destShape.uvArray[destOffset++] = theShape.uvArray[index++];
                destShape.uvArray[destOffset++] = theShape.uvArray[index++];
            }
            destShape.numVertices++;

            return (destShape.numVertices - 1);
        }


        /// <summary>
        /// Copies the fan starting at index into destShape as separate vertices: the centre once,
        /// then both rim vertices of every triangle, so rims shared by neighbouring triangles are
        /// duplicated. It needs sortFaces to have made the fan centre-first and contiguous, takes
        /// the fan size from numVerticeFaces, and returns the index of the next fan.
        /// </summary>
        int copyPolygon(ShapeCore destShape, int index)
        {
            int faceCounter;

            int indice = theShape.indiceArray[index];
            // The centre is the first vertex of the first triangle because sortOnePolygon rotated
            // every fan triangle that way.
            int numFaces = (int)numVerticeFaces[indice];
            int triCenter = copyVertex(destShape, indice);
            for (faceCounter = 0; faceCounter < numFaces; faceCounter++)
            {
                int rim1 = copyVertex(destShape, (int)theShape.indiceArray[index + 1]);
                int rim2 = copyVertex(destShape, (int)theShape.indiceArray[index + 2]);
                index += 3;
                destShape.indiceArray[destShape.numIndices++] = (int)triCenter;
                destShape.indiceArray[destShape.numIndices++] = (int)rim1;
                destShape.indiceArray[destShape.numIndices++] = (int)rim2;
            }

            // Shifts the whole fan along the centre's position vector by 5% of it. For example a
            // centre at (10, 0, 0) gives an x offset of 0.5 for the centre and all its copied rim
            // vertices.
            if (separatePolySplits)
            {
                float   divisor = 0.05f;
                int		index2 = triCenter * 3;
                float	offsetX = destShape.locArray[index2]     * divisor;
                float	offsetY = destShape.locArray[index2 + 1] * divisor;
                float	offsetZ = destShape.locArray[index2 + 2] * divisor;
                // The fan's copied vertices run contiguously from triCenter, one centre plus two
                // per face, so a six-face fan moves 13 vertices.
                float	numTimes = numFaces * 2 + 1;
                while (numTimes-- > 0)
                {
                    destShape.locArray[index2++] += offsetX;
                    destShape.locArray[index2++] += offsetY;
                    destShape.locArray[index2++] += offsetZ;
                }
            }

            return (index);
        }


        /// <summary>
        /// Copies one triangle's three vertices contiguously into destShape, so its indices are
        /// dest, dest + 1 and dest + 2, and returns the index of the next triangle.
        /// </summary>
        int copyFace(ShapeCore destShape, int index)
        {
            int dest = copyVertex(destShape, theShape.indiceArray[index]);
            copyVertex(destShape, theShape.indiceArray[index + 1]);
            copyVertex(destShape, theShape.indiceArray[index + 2]);
            destShape.indiceArray[destShape.numIndices++] = dest;
            destShape.indiceArray[destShape.numIndices++] = dest+1;
            destShape.indiceArray[destShape.numIndices++] = dest+2;

            if (separatePolySplits)
            {
                // Dividing the corner sum by 60 gives 5% of the centroid, the same push used for
                // fans. For example x values 0, 3 and 6 sum to 9, giving an offset of 0.15, which
                // is 5% of the centroid x of 3.
                float	divisor = 1.0f / 60.0f;
                int index2 = dest * 3;
                float	offsetX = divisor * (destShape.locArray[index2] +
                                             destShape.locArray[index2 + 3] +
                                             destShape.locArray[index2 + 6]);
                float	offsetY = divisor * (destShape.locArray[index2 + 1] +
                                             destShape.locArray[index2 + 4] +
                                             destShape.locArray[index2 + 7]);
                float	offsetZ = divisor * (destShape.locArray[index2 + 2] +
                                             destShape.locArray[index2 + 5] +
                                             destShape.locArray[index2 + 8]);
                float numTimes  = 3;
                while (numTimes-- > 0)
                {
                    destShape.locArray[index2++] += offsetX;
                    destShape.locArray[index2++] += offsetY;
                    destShape.locArray[index2++] += offsetZ;
                }
            }

            return (index+3);
        }


        /// <summary>
        /// Drops the references to the shape and the per-vertex arrays; splitFaces must run again
        /// before sortFaces or splitMesh can be used.
        /// </summary>
        public void dispose()
        {
            if (verticeTypes != null)
            {
                verticeTypes = null;
            }
            if (numVerticeFaces != null)
            {
                numVerticeFaces = null;
            }
            theShape = null;
        }


        /// <summary>
        /// Replaces every triangle with numIntervals squared smaller ones, built row by row outward
        /// from its first corner, growing the attribute arrays first and trimming them to the used
        /// vertex count afterward. With numIntervals below 2 it only sets up the type and face
        /// count arrays and leaves the shape unchanged.
        /// </summary>
        public void splitFaces(ShapeCore theShape, int numIntervals)
        {
            this.theShape = theShape;
            int numTris       = theShape.numIndices / 3;
            int result        = 0;
            // result is the triangular number (numIntervals + 1)(numIntervals + 2) / 2, the
            // lattice points of one subdivided triangle; for 3 intervals it is 1 + 2 + 3 + 4 = 10.
            // Multiplied by numTris it serves as the vertex capacity of every working array.
            for (int i        = 0; i <= numIntervals; i++)
            {
                result   += i + 1;
            }

            // Make space to work within for vertice and faces offsets (both triangles and split polygons)
            int numVertices   = numTris * result;
            verticeTypes      = new int[numVertices];
            numVerticeFaces   = new int[numVertices];
            for (int i        = 0; i < numVertices; i++)
            {
                // Vertices already in the shape start as type 0; every slot for a vertex yet to be
                // created starts as type 2.
                verticeTypes[i] = i < (int)theShape.numVertices ? 0 : 2;
                numVerticeFaces[i] = 0;
            }

            if (numIntervals < 2)
            {
                return;
            }

            // Subdivide the triangles into polygons
            int i1;
            int i2            = 0;
            int index2        = 0;
            int i3            = 0;
            bool orientation  = true;
            // Two row buffers take turns as previous and current row, switched by the orientation
            // flag, so no row is copied.
            int[] row1        = new int[numIntervals + 1];
            int[] row2        = new int[numIntervals + 1];

            // Init split point cache (four ints per point: both end points, ratio and resulting vertex)
            int arraySize         = numTris * (numIntervals - 1) * 3 * 4;
            splitPointCache       = new int[arraySize];
            numSplitPoints        = 0;

            // Grow and copy locations array
            i3 = theShape.numVertices * 3;
            i2 = numTris * result * 3;
            float[] orig = theShape.locArray;
            theShape.locArray = new float[i2];
            for (i1 = 0; i1 < i3; i1++) theShape.locArray[i1] = orig[i1];

            // Grow and copy normal array
            i3 = theShape.numVertices * 3;
            i2 = numTris * result * 3;
            float[] orig1 = theShape.normalArray;
            if (theShape.useNormal == true)
            {
                theShape.normalArray = new float[i2];
                for (i1 = 0; i1 < i3; i1++) theShape.normalArray[i1] = orig1[i1];
            }

            // Grow and copy tangent array
            i3 = theShape.numVertices * 4;
            i2 = numTris * result * 4;
            float[] orig2 = theShape.tangentArray;
            if (theShape.useTangent == true)
            {
                theShape.tangentArray = new float[i2];
                for (i1 = 0; i1 < i3; i1++) theShape.tangentArray[i1] = orig2[i1];
            }

            // Grow and copy UV array
            i3 = theShape.numVertices * 2;
            i2 = numTris * result * 2;
            float[] orig3 = theShape.uvArray;
            if (theShape.useUV == true)
            {
                theShape.uvArray = new float[i2];
                for (i1 = 0; i1 < i3; i1++) theShape.uvArray[i1] = orig3[i1];
            }

            // Create memory chunk for subdivision indices
            int numElements           = numIntervals * numIntervals;
            int[] orig4               = theShape.indiceArray;
            theShape.indiceArray      = new int[numTris * numElements * 3];
            theShape.numIndices       = 0;
            // The pattern of centre marks depends on whether numIntervals is divisible by three,
            // and otherwise on its parity.
            bool divisibleByThree     = numIntervals % 3 == 0 ? true : false;
            int checkOdd              = numIntervals & 0x1;
            for (int triCounter = 0;  triCounter < numTris; triCounter++)
            {
                // Set up the input corners as endpoints of this triangle
                int corner1           = (int)orig4[index2++];
                int corner2           = (int)orig4[index2++];
                int corner3           = (int)orig4[index2++];

                // Begin the rows by orienting points in such a way that we can just iterate and flip orientation for setting new boundary points
                orientation       = true;
                // Row 0 is just the first corner; orientation starts true so row 1 reads it from
                // row1 and writes into row2.
                row1[0]           = (int)corner1;

                // Iterate row by row of the current triangle
                for (int row = 1; row <= numIntervals; row++)
                {
                    // Row r has r + 1 points, running from the point on the first-to-second edge
                    // to the point on the first-to-third edge; on the last row these ends are the
                    // second and third corners.
                    int numColumns    = row;
                    int collapseToPt1 = getSplitPoint(corner1, corner2, row, numIntervals);
                    int collapseToPt2 = getSplitPoint(corner1, corner3, row, numIntervals);

                    // Attach together with boundary edges
                    if (orientation == true)
                    {
                        row2[0]           = (int)collapseToPt1;
                        row2[numColumns]  = (int)collapseToPt2;
                    }
                    else
                    {
                        row1[0]           = (int)collapseToPt1;
                        row1[numColumns]  = (int)collapseToPt2;
                    }

                    for (int column = 0; column <= numColumns; column++)
                    {
                        int thisPt;

                        // First column or last column (split point on boundary edge of triangle)
                        if (column == 0)
                        {
                            thisPt        = collapseToPt1;
                        }
                        else if (column == numColumns)
                        {
                            thisPt        = collapseToPt2;
                        }

                        // Node on last row (on the boundary edge of the triangle)
                        else if (row == numIntervals)
                        {
                            thisPt        = getSplitPoint(collapseToPt1, collapseToPt2, column, numColumns);
                        }

                        // All other nodes are interior points of the triangle
                        else
                        {
                            thisPt        = addSplitPoint(collapseToPt1, collapseToPt2, (double)column / (double)numColumns);
                        }

                        // Stitch
                        if (column != 0)
                        {
                            if (orientation == true)
                            {
                                row2[column]  = (int)thisPt;
                                addFace((int)row1[column - 1], (int)row2[column - 1], (int)row2[column]);
                                if (column != numColumns)
                                {
                                    addFace((int)row2[column], (int)row1[column], (int)row1[column - 1]);
                                }
                            }
                            else
                            {
                                row1[column]  = (int)thisPt;
                                addFace((int)row2[column-1], (int)row1[column-1], (int)row1[column]);
                                if (column != numColumns)
                                {
                                    addFace((int)row1[column], (int)row2[column], (int)row2[column-1]);
                                }
                            }
                        }

                        // Marks lattice points as polygon centres without ever changing an
                        // original vertex. With numIntervals 3, row 2 marks only column 1, its one
                        // interior point, and the other rows add nothing, since row 3's matching
                        // columns 0 and 3 are corners. Otherwise only even rows mark points, at
                        // columns with the same parity as numIntervals.
                        bool isType = false;
                        if (divisibleByThree == true)
                        {
                            int moduloAmount = (numIntervals - row) % 3;
                            isType = ((column - moduloAmount) % 3 == 0);
                        }
                        else if ((row & 0x1) == 0)
                        {
                            isType = (column & 0x1) == checkOdd;
                        }
                        if (isType == true && (int)verticeTypes[(int)thisPt] != 0)
                        {
                            verticeTypes[(int)thisPt] = 1;
                        }
                    }
                    orientation = !orientation;
                }
            }

            // Copy back the actual tighter bound of points we used in the shape we're splitting
            int numVertices2 = theShape.numVertices * 3;
            if (numVertices2 < numTris * result * 3)
            {
                orig = theShape.locArray;
                theShape.locArray = new float[numVertices2];
                for (i1 = 0; i1 < numVertices2; i1++) theShape.locArray[i1] = orig[i1];
                if (theShape.useNormal == true)
                {
                    int numVertices3 = theShape.numVertices * 3;
                    orig1 = theShape.normalArray;
                    theShape.normalArray = new float[numVertices3];
                    for (i1 = 0; i1 < numVertices3; i1++) theShape.normalArray[i1] = orig1[i1];
                }
                if (theShape.useTangent == true)
                {
                    int numVertices4 = theShape.numVertices * 4;
                    orig2 = theShape.tangentArray;
                    theShape.tangentArray = new float[numVertices4];
                    for (i1 = 0; i1 < numVertices4; i1++) theShape.tangentArray[i1] = orig2[i1];
                }
                if (theShape.useUV == true)
                {
                    int numVertices5 = theShape.numVertices * 2;
                    orig3 = theShape.uvArray;
                    theShape.uvArray = new float[numVertices5];
                    for (i1 = 0; i1 < numVertices5; i1++) theShape.uvArray[i1] = orig3[i1];
                }
            }
            // The cache only matches points made during this subdivision pass.
            splitPointCache = null;
            numSplitPoints = 0;

            // Tangents are rebuilt by the shape after the split, from the trimmed arrays.
            if (theShape.useTangent)
            {
                theShape.createTangents();
            }
        }


        /// <summary>
        /// Walks vertices in index order and gathers the fan of each type 0 or type 1 vertex to the
        /// front of the index array, one block after another. Because every type 0 vertex has a
        /// lower index than every type 1 vertex, original-vertex fans come before centre fans, and
        /// triangles not gathered into any fan are left at the end.
        /// </summary>
        public void sortFaces()
        {
            int sortIndex = 0;
            for (int i = 0; i < theShape.numVertices; i++)
            {
                if ((int)verticeTypes[i] != 2)
                {
                    sortIndex = sortOnePolygon(i, (int)numVerticeFaces[i], (int)sortIndex);
                }
            }
        }


        /// <summary>
        /// Distributes theShape's triangles into three shapes: fans around original vertices, fans
        /// around type 1 centres, and the rest. A numVertices of -1 on origVertices requests
        /// separated output and is reset to 0. Destination arrays are sized exactly, so each
        /// destination's index and vertex counts are expected to start at zero.
        /// </summary>
        public void splitMesh(ShapeCore origVertices, ShapeCore hexagons, ShapeCore triangles, bool shareVertices)
        {
            separatePolySplits = (origVertices.numVertices == -1);
            if (separatePolySplits)
            {
                origVertices.numVertices = 0;
            }

            int   i;
            sortFaces();

            // Fan face totals come from numVerticeFaces, so numTriFaces is whatever remains after
            // both kinds of fans.
            int numOrigVertices = 0;
            int numFaces        = 0;
            int numOrigPolys    = 0;
            int normPolyFaces   = 0;
            for (i = 0; i < theShape.numVertices; i++)
            {
                if (verticeTypes[i] == 0)
                {
                    numOrigVertices++;
                    numOrigPolys   += numVerticeFaces[i];
                }
                else if (verticeTypes[i] == 1)
                {
                    numFaces++;
                    normPolyFaces  += numVerticeFaces[i];
                }
            }
            int numTriFaces        = theShape.numIndices / 3 - numOrigPolys - normPolyFaces;

            origVertices.indiceArray  = new int[numOrigPolys * 3];
            hexagons.indiceArray = new int[normPolyFaces * 3];
            triangles.indiceArray  = new int[numTriFaces * 3];
            // Shared mode slices the sorted index array in the order sortFaces produced and
            // assigns only index arrays, so the indices still refer to theShape's vertices.
            if (shareVertices == true)
            {
                i    = 0;
                for (int j = 0; j < numOrigPolys; j++)
                {
                    origVertices.indiceArray[origVertices.numIndices++] = theShape.indiceArray[i++];
                    origVertices.indiceArray[origVertices.numIndices++] = theShape.indiceArray[i++];
                    origVertices.indiceArray[origVertices.numIndices++] = theShape.indiceArray[i++];
                }
                for (int j = 0; j < normPolyFaces; j++)
                {
                    hexagons.indiceArray[hexagons.numIndices++] = theShape.indiceArray[i++];
                    hexagons.indiceArray[hexagons.numIndices++] = theShape.indiceArray[i++];
                    hexagons.indiceArray[hexagons.numIndices++] = theShape.indiceArray[i++];
                }
                for (int j = 0; j < numTriFaces; j++)
                {
                    triangles.indiceArray[triangles.numIndices++] = theShape.indiceArray[i++];
                    triangles.indiceArray[triangles.numIndices++] = theShape.indiceArray[i++];
                    triangles.indiceArray[triangles.numIndices++] = theShape.indiceArray[i++];
                }
            }
            else
            {
                // Unshared mode needs one vertex per fan centre plus two per fan triangle, and
                // three per remaining triangle.
                int numOrigVertices2 = numOrigVertices + numOrigPolys * 2;
                int numFaces2        = numFaces + normPolyFaces * 2;
                int numTriFaces2     = numTriFaces * 3;
                origVertices.locArray = new float[numOrigVertices2 * 3];
                hexagons.locArray = new float[numFaces2 * 3];
                triangles.locArray = new float[numTriFaces2 * 3];

                if (theShape.useNormal == true)
                {
                    origVertices.normalArray = new float[numOrigVertices2 * 3];
                    hexagons.normalArray = new float[numFaces2 * 3];
                    triangles.normalArray = new float[numTriFaces2 * 3];
                    origVertices.useNormal = true;
                    hexagons.useNormal = true;
                    triangles.useNormal = true;
                }
                if (theShape.useTangent == true)
                {
                    origVertices.tangentArray = new float[numOrigVertices2 * 4];
                    hexagons.tangentArray = new float[numFaces2 * 4];
                    triangles.tangentArray = new float[numTriFaces2 * 4];
                    origVertices.useTangent = true;
                    hexagons.useTangent = true;
                    triangles.useTangent = true;
                }
                if (theShape.useUV == true)
                {
                    origVertices.uvArray = new float[numOrigVertices2 * 2];
                    hexagons.uvArray = new float[numFaces2 * 2];
                    triangles.uvArray = new float[numTriFaces2 * 2];
                    origVertices.useUV = true;
                    hexagons.useUV = true;
                    triangles.useUV = true;
                }

                // index walks the sorted index array across all three loops, so the loops must run
                // in the same order sortFaces laid out the blocks.
                int index;
                index = 0;
                for (i = 0; i < numOrigVertices; i++)
                {
                    index = copyPolygon(origVertices, index);
                }

                for (i = 0; i < numFaces; i++)
                {
                    index = copyPolygon(hexagons, index);
                }

                for (i = 0; i < numTriFaces; i++)
                {
                    index = copyFace(triangles, index);
                }
            }
        }
    }
}
