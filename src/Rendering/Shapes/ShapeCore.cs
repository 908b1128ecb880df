/*
 * Holds an indexed triangle mesh in flat float arrays and edits it in place. Each vertex takes 3
 * floats of position, 3 of normal, 4 of tangent and 2 of UV, and every 3 indices make one face.
 * Normals, tangents and UVs are optional: a use flag says whether that array is live, and
 * numVertices and numIndices give the logical sizes that the loops run to. One group of methods
 * combines or cleans the buffers (transfer, merge, face and vertex pruning). Another derives
 * shading data, and createTangents needs normals and UVs, so createNormals usually runs first. A
 * third group moves positions and, where asked, normals and tangents.
 */
using System;
using Rendering.Mathe;

namespace Rendering.Shapes
{
    public class ShapeCore
    {
        /// <summary>
        /// rotate90 uses these values to pick a quarter turn; none matches no branch there, so the
        /// mesh is left unchanged.
        /// </summary>
        public enum ShapeDir { none, negX, posX, negY, posY, negZ, posZ };
        public enum ShapeCaps { none, flat, coneFull, coneHalf, coneQuarter, roundFull, roundHalf, roundQuarter };
        /// <summary>
        /// Picks the axis for rotate180 and for taper; in taper, x, y and z select component
        /// offsets 0, 1 and 2.
        /// </summary>
        public enum ShapeAxis { x, y, z };

        /// <summary>
        /// Floats per vertex in each array, and indices per triangle. Several loops also use the
        /// literals 3, 4 and 2 directly, so these values must stay as they are.
        /// </summary>
        public const int kNumLoc = 3;
        public const int kNumUV = 2;
        public const int kNumNorm = 3;
        public const int kNumTan = 4;
        public const int kIndPerFace = 3;
        /// <summary>
        /// Positions packed x,y,z per vertex, so vertex v starts at v*3. The other arrays follow
        /// the same pattern with their own strides.
        /// </summary>
        public float[] locArray;
        public float[] normalArray;
        public float[] tangentArray;
        public float[] uvArray;
        /// <summary>
        /// Triangle list: indices k, k+1 and k+2 name the three corners of one face, as vertex
        /// numbers rather than float offsets.
        /// </summary>
        public int[] indiceArray;
        /// <summary>
        /// Logical sizes. Loops stop at these counts, so an array's length must be at least count
        /// times stride.
        /// </summary>
        public int numVertices;
        public int numIndices;
        /// <summary>
        /// When a flag is false, the methods here skip the matching array and never read it.
        /// </summary>
        public bool useNormal;
        public bool useTangent;
        public bool useUV;
        const double kMathDegreesToRadian = Math.PI / 180.0;

        /// <summary>
        /// Starts as an empty mesh with no buffers and every optional channel turned off.
        /// </summary>
        public ShapeCore()
        {
            locArray = null;
            normalArray = null;
            tangentArray = null;
            uvArray = null;
            indiceArray = null;
            numVertices = 0;
            numIndices = 0;
            useNormal = false;
            useTangent = false;
            useUV = false;
        }

        /// <summary>
        /// Heron's formula. With s as half the perimeter, the area is sqrt(s(s-a)(s-b)(s-c)). For
        /// sides 3, 4 and 5, s=6 and the area is sqrt(6*3*2*1)=6. Collinear lengths such as 1, 2, 3
        /// give s=3 and an area of 0.
        /// </summary>
        public static double areaOfTriangle(double lengthA, double lengthB, double lengthC)
        {
            double halfPerimeter = (lengthA + lengthB + lengthC) * 0.5;
            return Math.Sqrt(halfPerimeter * (halfPerimeter - lengthA) * (halfPerimeter - lengthB) * (halfPerimeter - lengthC));
        }

        /// <summary>
        /// Drops every buffer and resets the counts and flags. The object can then be used again as
        /// an empty mesh.
        /// </summary>
        public void dispose()
        {
            if (locArray != null) locArray = null;
            if (normalArray != null) normalArray = null;
            if (tangentArray != null) tangentArray = null;
            if (uvArray != null) uvArray = null;
            if (indiceArray != null) indiceArray = null;
            numVertices = 0;
            numIndices = 0;
            useNormal = false;
            useTangent = false;
            useUV = false;
        }

        /// <summary>
        /// Moves ownership of the buffers from target into this mesh without copying any elements.
        /// After the call, target is an empty mesh, so the two objects never share arrays.
        /// </summary>
        public void transfer(ShapeCore target)
        {
            // Clears this mesh first, so none of its old arrays or flags survive next to the
            // incoming ones.
            dispose();
            locArray = target.locArray;
            target.locArray = null;
            normalArray = target.normalArray;
            target.normalArray = null;
            tangentArray = target.tangentArray;
            target.tangentArray = null;
            uvArray = target.uvArray;
            target.uvArray = null;
            indiceArray = target.indiceArray;
            target.indiceArray = null;
            numVertices = target.numVertices;
            target.numVertices = 0;
            numIndices = target.numIndices;
            target.numIndices = 0;
            useNormal = target.useNormal;
            target.useNormal = false;
            useTangent = target.useTangent;
            target.useTangent = false;
            useUV = target.useUV;
            target.useUV = false;
            target.dispose();
            // This clears only the local parameter. The caller's reference still points to the
            // object, which is now empty.
            target = null;
        }

        /// <summary>
        /// Removes triangles in which two corners have exactly the same position, so the face has
        /// zero area. Only indices are removed; vertex arrays keep their size. The first pass marks
        /// doomed faces and the second pass compacts the index list.
        /// </summary>
        public void deleteEmptyFaces()
        {
            int numToDelete = 0;
            int triInd;
            int[] tempIndiceArray;
            int tInd, tInd2;
            for (triInd = 0; triInd < numIndices; triInd += ShapeCore.kIndPerFace)
            {
                // Multiplying a vertex number by 3 turns it into the float offset of its position
                // in locArray.
                tInd = indiceArray[triInd] * 3;
                tInd2 = indiceArray[triInd + 1] * 3;
                int tInd3 = indiceArray[triInd + 2] * 3;
                // Exact float equality only. Corners that are merely very close still count as a
                // valid face.
                if ((locArray[tInd] == locArray[tInd2] &&
                    locArray[tInd + 1] == locArray[tInd2 + 1] &&
                    locArray[tInd + 2] == locArray[tInd2 + 2]) ||
                    (locArray[tInd] == locArray[tInd3] &&
                    locArray[tInd + 1] == locArray[tInd3 + 1] &&
                    locArray[tInd + 2] == locArray[tInd3 + 2]) ||
                    (locArray[tInd2] == locArray[tInd3] &&
                    locArray[tInd2 + 1] == locArray[tInd3 + 1] &&
                    locArray[tInd2 + 2] == locArray[tInd3 + 2]))
                {
                    numToDelete += ShapeCore.kIndPerFace;
                    // Vertex numbers are never negative, so -1 on a face's first index marks the
                    // whole face for the compaction pass.
                    indiceArray[triInd] = -1;
                }
            }
            // Nothing matched, so the existing index array is kept as it is.
            if (numToDelete == 0) return;
            // For example, 12 indices with one empty face gives a new array of 9 indices.
            tempIndiceArray = new int[numIndices - numToDelete];
            tInd = 0;
            triInd = 0;
            for (triInd = 0; triInd < numIndices; triInd += ShapeCore.kIndPerFace)
            {
                if (indiceArray[triInd] >= 0)
                {
                    tempIndiceArray[tInd++] = indiceArray[triInd];
                    tempIndiceArray[tInd++] = indiceArray[triInd + 1];
                    tempIndiceArray[tInd++] = indiceArray[triInd + 2];
                }
            }
            numIndices -= numToDelete;
            indiceArray = tempIndiceArray;
            tempIndiceArray = null;
        }

        /// <summary>
        /// Appends target's vertices and faces to this mesh. The optional channels are unioned, and
        /// target's indices are shifted past the existing vertices. When disposeTarget is true,
        /// target is emptied afterwards. When it is false, target keeps its own arrays, because its
        /// values are copied element by element into new arrays.
        /// </summary>
        public void merge(ShapeCore target, bool disposeTarget = true)
        {
            // Both operands are bool, so the non-short-circuit & gives the same result as &&. An
            // empty mesh simply takes over target's buffers. When this mesh is empty but
            // disposeTarget is false, control falls through to the copy path, so target is left
            // intact.
            if (numVertices == 0 & disposeTarget)
            {
                transfer(target);
                return;
            }
            else if (target.numVertices == 0)
            {
                if (disposeTarget)
                {
                    target.dispose();
                    target = null;
                }
                return;
            }
            else
            {
                int i;
                // The new position array holds both vertex sets: this mesh's vertices first, then
                // target's.
                float[] tempLocArray = new float[(numVertices + target.numVertices) * ShapeCore.kNumLoc];
                int locsToCopy = numVertices * ShapeCore.kNumLoc;
                for (i = 0; i < locsToCopy; i += 1)
                    tempLocArray[i] = locArray[i];
                for (i = 0; i < target.numVertices * ShapeCore.kNumLoc; i += 1)
                    tempLocArray[i + locsToCopy] = target.locArray[i];
                locArray = tempLocArray;
                // When only one side has normals, the other side's slots stay zero, since a new
                // float array starts zeroed. For example, 4 vertices with normals plus 2 without
                // gives 18 floats: 12 copied and 6 zeros. useNormal then becomes true for the
                // merged mesh.
                if (useNormal || target.useNormal)
                {
                    float[] tempNormalArray = new float[(numVertices + target.numVertices) * ShapeCore.kNumNorm];
                    int normsToCopy = numVertices * ShapeCore.kNumNorm;
                    if (useNormal)
                        for (i = 0; i < normsToCopy; i += 1)
                            tempNormalArray[i] = normalArray[i];
                    if (target.useNormal)
                        for (i = 0; i < target.numVertices * ShapeCore.kNumNorm; i += 1)
                            tempNormalArray[i + normsToCopy] = target.normalArray[i];
                    normalArray = tempNormalArray;
                    useNormal = true;
                }
                if (useTangent || target.useTangent)
                {
                    float[] tempTangentArray = new float[(numVertices + target.numVertices) * ShapeCore.kNumTan];
                    int tansToCopy = numVertices * ShapeCore.kNumTan;
                    if (useTangent)
                        for (i = 0; i < tansToCopy; i += 1)
                            tempTangentArray[i] = tangentArray[i];
                    if (target.useTangent)
                        for (i = 0; i < target.numVertices * ShapeCore.kNumTan; i += 1)
                            tempTangentArray[i + tansToCopy] = target.tangentArray[i];
                    tangentArray = tempTangentArray;
                    useTangent = true;
                }
                if (useUV || target.useUV)
                {
                    float[] tempUvArray = new float[(numVertices + target.numVertices) * ShapeCore.kNumUV];
                    int uvToCopy = numVertices * ShapeCore.kNumUV;
                    if (useUV)
                        for (i = 0; i < uvToCopy; i += 1)
                            tempUvArray[i] = uvArray[i];
                    if (target.useUV)
                        for (i = 0; i < target.numVertices * ShapeCore.kNumUV; i += 1)
                            tempUvArray[i + uvToCopy] = target.uvArray[i];
                    uvArray = tempUvArray;
                    useUV = true;
                }
                // Lines above still rely on the old numVertices, so the count is updated only
                // here. The old count is the shift for target's indices: with 4 existing vertices,
                // target face (0,1,2) becomes (4,5,6).
                int numVertToAdd = numVertices;
                numVertices += target.numVertices;
                int[] tempIndiceArray = new int[numIndices + target.numIndices];
                for (i = 0; i < numIndices; i++)
                    tempIndiceArray[i] = indiceArray[i];
                for (i = 0; i < target.numIndices; i++)
                    tempIndiceArray[i + numIndices] = target.indiceArray[i] + numVertToAdd;
                indiceArray = tempIndiceArray;
                numIndices += target.numIndices;
                if (disposeTarget)
                {
                    target.dispose(); target = null;
                }
                return;
            }
        }

        /// <summary>
        /// Welds vertices that match exactly in position and in every enabled channel, then
        /// rewrites the faces to use the survivors. tempIndArray maps each old vertex first to its
        /// representative and later to its new compacted number. Survivors keep their relative
        /// order.
        /// </summary>
        public void mergeDuplicateVertices()
        {
            int vInd, vInd2;
            int[] tempIndArray = new int[numVertices];
            for (vInd = 0; vInd < numVertices; vInd++)
                tempIndArray[vInd] = vInd;
            int numCoincide = 0;
            for (vInd = 0; vInd < numVertices; vInd += 1)
            {
                // Only a vertex that is still its own representative collects duplicates, so each
                // duplicate maps one hop to an earlier survivor and never into a chain.
                if (tempIndArray[vInd] == vInd)
                {
                    int vIndUV = vInd * ShapeCore.kNumUV;
                    int vIndLoc = vInd * ShapeCore.kNumLoc;
                    int vIndTan = vInd * ShapeCore.kNumTan;
                    for (vInd2 = vInd + 1; vInd2 < numVertices; vInd2 += 1)
                    {
                        if (tempIndArray[vInd2] == vInd2)
                        {
                            int vInd2UV = vInd2 * ShapeCore.kNumUV;
                            int vInd2Loc = vInd2 * ShapeCore.kNumLoc;
                            int vInd2Tan = vInd2 * ShapeCore.kNumTan;
                            bool coincide = true;
                            // The normal comparison reuses the position offsets because both
                            // channels have a stride of 3.
                            if (locArray[vInd2Loc] != locArray[vIndLoc] ||
                                locArray[vInd2Loc + 1] != locArray[vIndLoc + 1] ||
                                locArray[vInd2Loc + 2] != locArray[vIndLoc + 2])
                                coincide = false;
                            else if (useUV &&
                                (uvArray[vInd2UV] != uvArray[vIndUV] ||
                                uvArray[vInd2UV + 1] != uvArray[vIndUV + 1]))
                                coincide = false;
                            else if (useNormal &&
                                (normalArray[vInd2Loc] != normalArray[vIndLoc] ||
                                normalArray[vInd2Loc + 1] != normalArray[vIndLoc + 1] ||
                                normalArray[vInd2Loc + 2] != normalArray[vIndLoc + 2]))
                                coincide = false;
                            else if (useTangent &&
                                (tangentArray[vInd2Tan] != tangentArray[vIndTan] ||
                                tangentArray[vInd2Tan + 1] != tangentArray[vIndTan + 1] ||
                                tangentArray[vInd2Tan + 2] != tangentArray[vIndTan + 2] ||
                                tangentArray[vInd2Tan + 3] != tangentArray[vIndTan + 3]))
                                coincide = false;
                            if (coincide)
                            {
                                tempIndArray[vInd2] = vInd;
                                numCoincide++;
                            }
                        }
                    }
                }
            }
            // No duplicates were found, so the arrays and indices are left untouched.
            if (numCoincide == 0) { tempIndArray = null; return; }
            // The old arrays are kept as copy sources while new arrays sized for the reduced count
            // are filled.
            float[] tempLocArray = locArray;
            float[] tempUVArray = uvArray;
            float[] tempNormalArray = normalArray;
            float[] tempTangentArray = tangentArray;
            int oldNumVertices = numVertices;
            numVertices -= numCoincide;
            locArray = new float[numVertices * ShapeCore.kNumLoc];
            if (useUV) uvArray = new float[numVertices * ShapeCore.kNumUV];
            if (useNormal) normalArray = new float[numVertices * ShapeCore.kNumNorm];
            if (useTangent) tangentArray = new float[numVertices * ShapeCore.kNumTan];
            int locInd = 0, uvInd = 0, normInd = 0, tanInd = 0;
            numCoincide = 0;
            // Rewrites the map in place from old numbers to new ones. A survivor moves down by the
            // number of duplicates seen before it. A duplicate reads its representative's entry,
            // which is earlier and was already rewritten. Example: map [0,1,0,3] with one
            // duplicate becomes [0,1,0,2].
            for (vInd = 0; vInd < oldNumVertices; vInd += 1)
            {
                if (tempIndArray[vInd] != vInd)
                {
                    tempIndArray[vInd] = tempIndArray[tempIndArray[vInd]];
                    numCoincide += 1;
                }
                else
                {
                    tempIndArray[vInd] -= numCoincide;
                    int tempVIndUV = vInd * ShapeCore.kNumUV;
                    int tempVIndLoc = vInd * ShapeCore.kNumLoc;
                    int tempVIndTan = vInd * ShapeCore.kNumTan;
                    locArray[locInd++] = tempLocArray[tempVIndLoc];
                    locArray[locInd++] = tempLocArray[tempVIndLoc + 1];
                    locArray[locInd++] = tempLocArray[tempVIndLoc + 2];
                    if (useUV)
                    {
                        uvArray[uvInd++] = tempUVArray[tempVIndUV];
                        uvArray[uvInd++] = tempUVArray[tempVIndUV + 1];
                    }
                    if (useNormal)
                    {
                        normalArray[normInd++] = tempNormalArray[tempVIndLoc];
                        normalArray[normInd++] = tempNormalArray[tempVIndLoc + 1];
                        normalArray[normInd++] = tempNormalArray[tempVIndLoc + 2];
                    }
                    if (useTangent)
                    {
                        tangentArray[tanInd++] = tempTangentArray[tempVIndTan];
                        tangentArray[tanInd++] = tempTangentArray[tempVIndTan + 1];
                        tangentArray[tanInd++] = tempTangentArray[tempVIndTan + 2];
                        tangentArray[tanInd++] = tempTangentArray[tempVIndTan + 3];
                    }
                }
            }
            tempLocArray = null;
            if (useUV) tempUVArray = null;
            if (useNormal) tempNormalArray = null;
            if (useTangent) tempTangentArray = null;
            // Each index is remapped on its own, so this loop steps by 1 rather than by face.
            for (int triInd = 0; triInd < numIndices; triInd += 1)
                indiceArray[triInd] = tempIndArray[indiceArray[triInd]];
            tempIndArray = null;
        }

        /// <summary>
        /// Scales every normal to unit length, so (3,0,4) becomes (0.6,0,0.8). A zero-length normal
        /// stays zero. normalArray is read whether or not useNormal is set, so it must hold
        /// numVertices*3 floats.
        /// </summary>
        public void normalizeNormals()
        {
            int nInd, nIndLoc;
            for (nInd = numVertices * ShapeCore.kNumNorm, nIndLoc = 0; nIndLoc < nInd; nIndLoc += ShapeCore.kNumNorm)
            {
                double length = Math.Sqrt(normalArray[nIndLoc] * normalArray[nIndLoc] + normalArray[nIndLoc + 1] * normalArray[nIndLoc + 1] + normalArray[nIndLoc + 2] * normalArray[nIndLoc + 2]);
                if (length != 0)
                {
                    float lengthInverse = (float)(1.0 / length);
                    normalArray[nIndLoc] *= lengthInverse;
                    normalArray[nIndLoc + 1] *= lengthInverse;
                    normalArray[nIndLoc + 2] *= lengthInverse;
                }
            }
        }

        /// <summary>
        /// Builds vertex normals from the faces. Each face's unit normal is weighted by the face
        /// area and by the corner angle, then added into each of its three vertices. The optional
        /// pass then combines normals of vertices that share a position, and the result is
        /// normalized. The normal follows the winding order: for edges (1,0,0) and (0,1,0) from the
        /// first corner, the normal points to +Z.
        /// </summary>
        public void createNormals(float smoothingThreshold)
        {
            if (numVertices == 0) return;
            if (!useNormal)
            {
                useNormal = true;
                normalArray = new float[numVertices * ShapeCore.kNumNorm];
            }
            int i, vInd;
            // The normals are sums, so any old values are cleared first.
            for (i = 0; i < numVertices * ShapeCore.kNumNorm; i++) normalArray[i] = 0.0f;
            for (vInd = 0; vInd < numIndices; vInd += ShapeCore.kIndPerFace)
            {
                int tInd = indiceArray[vInd] * 3;
                int tInd2 = indiceArray[vInd + 1] * 3;
                int tInd3 = indiceArray[vInd + 2] * 3;
                float v1X = locArray[tInd2] - locArray[tInd];
                float v1Y = locArray[tInd2 + 1] - locArray[tInd + 1];
                float v1Z = locArray[tInd2 + 2] - locArray[tInd + 2];
                float v2X = locArray[tInd3] - locArray[tInd];
                float v2Y = locArray[tInd3 + 1] - locArray[tInd + 1];
                float v2Z = locArray[tInd3 + 2] - locArray[tInd + 2];
                // Cross product of edge 1 (corner 0 to 1) with edge 2 (corner 0 to 2).
                float normX = v1Y * v2Z - v1Z * v2Y;
                float normY = v1Z * v2X - v1X * v2Z;
                float normZ = v1X * v2Y - v1Y * v2X;
                double length = Math.Sqrt(normX * normX + normY * normY + normZ * normZ);
                // A zero-length cross product means a flat face. In the else branch each component
                // is zero, so its additions leave the sums as they were.
                if (length != 0)
                {
                    float lengthInverse = (float)(1.0 / length);
                    normX *= lengthInverse;
                    normY *= lengthInverse;
                    normZ *= lengthInverse;
                    float v3X = locArray[tInd3] - locArray[tInd2];
                    float v3Y = locArray[tInd3 + 1] - locArray[tInd2 + 1];
                    float v3Z = locArray[tInd3 + 2] - locArray[tInd2 + 2];
                    // Area weight from the three edge lengths. For a right triangle with legs 1
                    // and 1 and hypotenuse sqrt(2), this gives 0.5.
                    float weightFact = (float)areaOfTriangle(Math.Sqrt(v1X * v1X + v1Y * v1Y + v1Z * v1Z),
                            Math.Sqrt(v2X * v2X + v2Y * v2Y + v2Z * v2Z),
                            Math.Sqrt(v3X * v3X + v3Y * v3Y + v3Z * v3Z));
                    normX *= weightFact;
                    normY *= weightFact;
                    normZ *= weightFact;
                    double oneOverLengthV1 = 1.0 / Math.Sqrt(v1X * v1X + v1Y * v1Y + v1Z * v1Z);
                    double oneOverLengthV2 = 1.0 / Math.Sqrt(v2X * v2X + v2Y * v2Y + v2Z * v2Z);
                    // Interior angle at the first corner, from the cosine of the two edges leaving
                    // it. Perpendicular edges give pi/2. The face normal is added scaled by area
                    // times this angle.
                    float angleVal = (float)Math.Acos(oneOverLengthV1 * oneOverLengthV2 * (v1X * v2X + v1Y * v2Y + v1Z * v2Z));
                    normalArray[tInd] += normX * angleVal;
                    normalArray[tInd + 1] += normY * angleVal;
                    normalArray[tInd + 2] += normZ * angleVal;
                    // The edges are rebuilt from the second corner, then from the third, so each
                    // vertex gets its own interior angle as weight.
                    v1X = locArray[tInd3] - locArray[tInd2];
                    v1Y = locArray[tInd3 + 1] - locArray[tInd2 + 1];
                    v1Z = locArray[tInd3 + 2] - locArray[tInd2 + 2];
                    v2X = locArray[tInd] - locArray[tInd2];
                    v2Y = locArray[tInd + 1] - locArray[tInd2 + 1];
                    v2Z = locArray[tInd + 2] - locArray[tInd2 + 2];
                    oneOverLengthV1 = 1.0 / Math.Sqrt(v1X * v1X + v1Y * v1Y + v1Z * v1Z);
                    oneOverLengthV2 = 1.0 / Math.Sqrt(v2X * v2X + v2Y * v2Y + v2Z * v2Z);
                    angleVal = (float)Math.Acos(oneOverLengthV1 * oneOverLengthV2 * (v1X * v2X + v1Y * v2Y + v1Z * v2Z));
                    normalArray[tInd2] += normX * angleVal;
                    normalArray[tInd2 + 1] += normY * angleVal;
                    normalArray[tInd2 + 2] += normZ * angleVal;
                    v1X = locArray[tInd] - locArray[tInd3];
                    v1Y = locArray[tInd + 1] - locArray[tInd3 + 1];
                    v1Z = locArray[tInd + 2] - locArray[tInd3 + 2];
                    v2X = locArray[tInd2] - locArray[tInd3];
                    v2Y = locArray[tInd2 + 1] - locArray[tInd3 + 1];
                    v2Z = locArray[tInd2 + 2] - locArray[tInd3 + 2];
                    oneOverLengthV1 = 1.0 / Math.Sqrt(v1X * v1X + v1Y * v1Y + v1Z * v1Z);
                    oneOverLengthV2 = 1.0 / Math.Sqrt(v2X * v2X + v2Y * v2Y + v2Z * v2Z);
                    angleVal = (float)Math.Acos(oneOverLengthV1 * oneOverLengthV2 * (v1X * v2X + v1Y * v2Y + v1Z * v2Z));
                    normalArray[tInd3] += normX * angleVal;
                    normalArray[tInd3 + 1] += normY * angleVal;
                    normalArray[tInd3 + 2] += normZ * angleVal;
                }
                else
                {
                    normalArray[tInd] += normX;
                    normalArray[tInd + 1] += normY;
                    normalArray[tInd + 2] += normZ;
                    normalArray[tInd2] += normX;
                    normalArray[tInd2 + 1] += normY;
                    normalArray[tInd2 + 2] += normZ;
                    normalArray[tInd3] += normX;
                    normalArray[tInd3 + 1] += normY;
                    normalArray[tInd3 + 2] += normZ;
                }
            }
            // A threshold of 1.0 or more skips this pass, so vertices at the same position keep
            // separate normals. Otherwise each normal that has not been absorbed takes in later
            // vertices with exactly the same position, when the cosine between their normals
            // exceeds the threshold. The absorbed vertices then get a copy of the combined normal.
            if (smoothingThreshold < 1.0)
            {
                // Despite its name, this is an int table. For each vertex it stores the float
                // offset of the normal that absorbed it, or -1 if none did.
                int[] tempNormalArray = new int[numVertices];
                for (i = 0; i < numVertices; i++) tempNormalArray[i] = -1;
                int nInd, nIndLoc, nInd2, nInd2Loc;
                nIndLoc = 0;
                for (nInd = 0; nInd < numVertices; nInd++)
                {
                    if (tempNormalArray[nInd] >= 0)
                    {
                        // The absorbing vertex comes earlier, and its inner loop has already
                        // ended, so its sum is complete when it is copied here.
                        normalArray[nIndLoc] = normalArray[tempNormalArray[nInd]];
                        normalArray[nIndLoc + 1] = normalArray[tempNormalArray[nInd] + 1];
                        normalArray[nIndLoc + 2] = normalArray[tempNormalArray[nInd] + 2];
                    }
                    else
                    {
                        float locX = locArray[nIndLoc];
                        float locY = locArray[nIndLoc + 1];
                        float locZ = locArray[nIndLoc + 2];
                        // Starts at the next vertex. The normal stride is also used for locArray,
                        // which works because both strides are 3.
                        nInd2Loc = nIndLoc + ShapeCore.kNumNorm;
                        for (nInd2 = nInd + 1; nInd2 < numVertices; nInd2++)
                        {
                            if (locX == locArray[nInd2Loc] && locY == locArray[nInd2Loc + 1] && locZ == locArray[nInd2Loc + 2] &&
                                tempNormalArray[nInd2] < 0)
                            {
                                float oneOverLengthNorm1 = 0.0f;
                                // At -1 or below, the cosine is not computed and stays 0, which
                                // exceeds the threshold, so every coincident vertex is absorbed.
                                // Example at 0.5: normals 90 degrees apart (cosine 0) stay
                                // separate, while normals 30 degrees apart (about 0.866) combine.
                                if (smoothingThreshold > -1.0)
                                {
                                    float oneOverLengthNorm2;
                                    oneOverLengthNorm1 = (float)(1.0 / Math.Sqrt(normalArray[nIndLoc] * normalArray[nIndLoc] + normalArray[nIndLoc + 1] * normalArray[nIndLoc + 1] + normalArray[nIndLoc + 2] * normalArray[nIndLoc + 2]));
                                    oneOverLengthNorm2 = (float)(1.0 / Math.Sqrt(normalArray[nInd2Loc] * normalArray[nInd2Loc] + normalArray[nInd2Loc + 1] * normalArray[nInd2Loc + 1] + normalArray[nInd2Loc + 2] * normalArray[nInd2Loc + 2]));
                                    // The cosine is taken against the running sum at nIndLoc, so
                                    // the order of vertices can change which normals end up
                                    // combined.
                                    oneOverLengthNorm1 = normalArray[nIndLoc] * oneOverLengthNorm1 * (normalArray[nInd2Loc] * oneOverLengthNorm2) + normalArray[nIndLoc + 1] * oneOverLengthNorm1 * (normalArray[nInd2Loc + 1] * oneOverLengthNorm2) + normalArray[nIndLoc + 2] * oneOverLengthNorm1 * (normalArray[nInd2Loc + 2] * oneOverLengthNorm2);
                                }
                                if (oneOverLengthNorm1 > smoothingThreshold)
                                {
                                    normalArray[nIndLoc] += normalArray[nInd2Loc];
                                    normalArray[nIndLoc + 1] += normalArray[nInd2Loc + 1];
                                    normalArray[nIndLoc + 2] += normalArray[nInd2Loc + 2];
                                    tempNormalArray[nInd2] = nIndLoc;
                                }
                            }
                            // This advances for every candidate, matched or not, so nInd2Loc
                            // always stays at nInd2 times 3.
                            nInd2Loc += ShapeCore.kNumNorm;
                        }
                    }
                    nIndLoc += ShapeCore.kNumNorm;
                }
            }
            // Normalizes every vertex, including combined sums and copies, since the area and
            // angle weights left them at arbitrary lengths.
            normalizeNormals();
        }

        /// <summary>
        /// Builds per-vertex tangents. Each face's direction of increasing U (sdir) and increasing
        /// V (tdir) is solved from its position edges and UV deltas, then added into its corners.
        /// Each tangent is then made perpendicular to the normal and normalized. The fourth
        /// component stores the handedness sign. Nothing happens without normals and UVs.
        /// </summary>
        public void createTangents()
        {
            if (numVertices == 0 || !useNormal || !useUV) return;
            int i;
            int numTangents = numVertices * ShapeCore.kNumTan;
            if (!useTangent)
            {
                useTangent = true;
                tangentArray = new float[numTangents];
            }
            // Bitangents use the tangent stride of 4, so both arrays share offsets; their fourth
            // slot is never written.
            float[] bitangents = new float[numTangents];
            for (i = 0; i < numTangents; i++)
            {
                tangentArray[i] = 0.0f;
                bitangents[i] = 0.0f;
            }
            for (int index = 0; index < numIndices; index += 3)
            {
                // locations of first, second and third vertex within an array of vectors.
                int v0 = indiceArray[index] * 3;
                int v1 = indiceArray[index + 1] * 3;
                int v2 = indiceArray[index + 2] * 3;
                // vector of positions in the plane of the current triangle. 
                float x1 = locArray[v1] - locArray[v0];
                float y1 = locArray[v1 + 1] - locArray[v0 + 1];
                float z1 = locArray[v1 + 2] - locArray[v0 + 2];
                float x2 = locArray[v2] - locArray[v0];
                float y2 = locArray[v2 + 1] - locArray[v0 + 1];
                float z2 = locArray[v2 + 2] - locArray[v0 + 2];
                // locations of first, second and third UV texture element.
                int vuv0 = indiceArray[index] * 2;
                int vuv1 = indiceArray[index + 1] * 2;
                int vuv2 = indiceArray[index + 2] * 2;
                // vector of texel increments in the plane of the current triangle. 
                float s1 = uvArray[vuv1] - uvArray[vuv0];
                float t1 = uvArray[vuv1 + 1] - uvArray[vuv0 + 1];
                float s2 = uvArray[vuv2] - uvArray[vuv0];
                float t2 = uvArray[vuv2 + 1] - uvArray[vuv0 + 1];
                // Determinant of the 2x2 UV edge matrix. It is zero when the face's UVs are
                // collinear or coincide.
                float r = s1 * t2 - s2 * t1;
                if (r == 0.0f)
                {
                    // Nudges UV deltas so the determinant becomes nonzero. Example with all three
                    // UVs equal: s1 and s2 become 0.001 and t1 becomes 0.001, which gives r =
                    // 0.001*0 - 0.001*0.001 = -0.000001.
                    if (s1 == 0.0f && t1 == 0.0f) s1 = 0.001f; // default s1-t1 basis along the 'x' axis.
                    if (s2 == 0.0f && t2 == 0.0f) s2 = 0.001f;
                    if (s1 == 0.0f && s2 == 0.0f) s1 = 0.001f;
                    if (t1 == 0.0f && t2 == 0.0f) t1 = 0.001f;
                    if (s1 == s2 && t1 == t2) s1 += 0.001f;
                    r = s1 * t2 - s2 * t1;  // update 'r' with modified 's' variable values. 
                }
                r = 1.0f / r;
                // Turns a position offset (vertex*3) into a tangent offset (vertex*4). Offset 15
                // is vertex 5, which becomes 20. The division is exact because offsets are
                // multiples of 3.
                v0 = v0 / ShapeCore.kNumLoc * ShapeCore.kNumTan;
                v1 = v1 / ShapeCore.kNumLoc * ShapeCore.kNumTan;
                v2 = v2 / ShapeCore.kNumLoc * ShapeCore.kNumTan;
                float sdirx = r * (x1 * t2 - x2 * t1);
                float sdiry = r * (y1 * t2 - y2 * t1);
                float sdirz = r * (z1 * t2 - z2 * t1);
                float tdirx = r * (s1 * x2 - s2 * x1);
                float tdiry = r * (s1 * y2 - s2 * y1);
                float tdirz = r * (s1 * z2 - s2 * z1);
                tangentArray[v0] += sdirx;
                tangentArray[v0 + 1] += sdiry;
                tangentArray[v0 + 2] += sdirz;
                tangentArray[v1] += sdirx;
                tangentArray[v1 + 1] += sdiry;
                tangentArray[v1 + 2] += sdirz;
                tangentArray[v2] += sdirx;
                tangentArray[v2 + 1] += sdiry;
                tangentArray[v2 + 2] += sdirz;
                bitangents[v0] += tdirx;
                bitangents[v0 + 1] += tdiry;
                bitangents[v0 + 2] += tdirz;
                bitangents[v1] += tdirx;
                bitangents[v1 + 1] += tdiry;
                bitangents[v1 + 2] += tdirz;
                bitangents[v2] += tdirx;
                bitangents[v2 + 1] += tdiry;
                bitangents[v2 + 2] += tdirz;
            }
            i = 0;
            // i walks the normals in steps of 3 while index walks the tangents in steps of 4, so
            // both stay on the same vertex.
            for (int index = 0; index < numTangents; index += 4)
            {
                // orthogonalize tangent with the normal (t = t - n * (n.t))
                float dotProduct = normalArray[i] * tangentArray[index] +
                        normalArray[i + 1] * tangentArray[index + 1] +
                            normalArray[i + 2] * tangentArray[index + 2];
                // This removes the whole normal component only when the normal is unit length, as
                // createNormals leaves it.
                tangentArray[index] -= normalArray[i] * dotProduct;
                tangentArray[index + 1] -= normalArray[i + 1] * dotProduct;
                tangentArray[index + 2] -= normalArray[i + 2] * dotProduct;
                // normalize tangent
                float tangentLength = (float)Math.Sqrt(tangentArray[index] * tangentArray[index] +
                        tangentArray[index + 1] * tangentArray[index + 1] +
                            tangentArray[index + 2] * tangentArray[index + 2]);
                if (tangentLength != 0.0f)
                { // normalize tangents with their Euclidean length.
                    tangentArray[index] /= tangentLength;
                    tangentArray[index + 1] /= tangentLength;
                    tangentArray[index + 2] /= tangentLength;
                }
                // calculate handedness
                float tangentRight = normalArray[i + 1] * tangentArray[index + 2] -
                        tangentArray[index + 1] * normalArray[i + 2];
                float tangentForward = normalArray[i + 2] * tangentArray[index] -
                        tangentArray[index + 2] * normalArray[i];
                float tangentUp = normalArray[i] * tangentArray[index + 1] -
                        tangentArray[index] * normalArray[i + 1];
                dotProduct = tangentRight * bitangents[index] + tangentForward * bitangents[index + 1] + tangentUp * bitangents[index + 2];
                // A dot product of exactly zero gives +1.
                tangentArray[index + 3] = (dotProduct < 0.0f) ? -1.0f : 1.0f;
                i += 3;
            }
            bitangents = null;
        }

        /// <summary>
        /// Swaps the first and third index of each face, which flips the winding: (0,1,2) becomes
        /// (2,1,0). Normals can be negated and U mirrored as well. Either of those changes the
        /// tangent frame, so existing tangents are then rebuilt.
        /// </summary>
        public void reverseFaces(bool reverseNormalsAlso, bool reverseUVAlso)
        {
            int i;
            for (int triInd = 0; triInd < numIndices; triInd += 3)
            {
                i = indiceArray[triInd];
                indiceArray[triInd] = indiceArray[triInd + 2];
                indiceArray[triInd + 2] = i;
            }
            if (reverseNormalsAlso && useNormal)
            {
                // Runs only when the mesh uses normals.
                for (i = 0; i < numVertices * 3; i++)
                    normalArray[i] = -normalArray[i];
            }
            if (reverseUVAlso) inverseUV(true, false);
            // createTangents returns early when normals or UVs are missing, so the old tangents
            // stay in that case.
            if ((reverseNormalsAlso || reverseUVAlso) && useTangent) createTangents();
        }

        /// <summary>
        /// Flips winding and, optionally, normals; UVs and tangents are left alone unless normals
        /// are flipped.
        /// </summary>
        public void reverseFaces(bool reverseNormalsAlso)
        {
            reverseFaces(reverseNormalsAlso, false);
        }

        /// <summary>
        /// Mirrors UVs inside the unit square, so a u of 0.25 becomes 0.75. With both flags false,
        /// nothing changes.
        /// </summary>
        public void inverseUV(bool inverseU, bool inverseV)
        {
            if (!useUV) return;
            int i;
            if (inverseU && inverseV)
            {
                for (i = 0; i < numVertices * 2; i += 2)
                {
                    uvArray[i] = 1.0f - uvArray[i];
                    uvArray[i + 1] = 1.0f - uvArray[i + 1];
                }
            }
            else if (inverseU)
            {
                for (i = 0; i < numVertices * 2; i += 2)
                    uvArray[i] = 1.0f - uvArray[i];
            }
            else if (inverseV)
            {
                // V values sit at odd offsets, so this loop starts at 1.
                for (i = 1; i < numVertices * 2; i += 2)
                    uvArray[i] = 1.0f - uvArray[i];
            }
        }

        /// <summary>
        /// Applies a 4x4 transform stored column by column: entries 12, 13 and 14 hold the
        /// translation. Positions get the full affine map with w taken as 1 and no divide. When
        /// asked, normals and tangents get the 3x3 matrix from createNormalMatrix. Tangent
        /// handedness and vector lengths are not adjusted.
        /// </summary>
        public void applyMatrix(MathMat4 matrix, bool transformNormals)
        {
            int i;
            double a, b, c;
            if (transformNormals && (useNormal || useTangent))
            {
                // Built once and shared by the normal and tangent loops.
                MathMat3 matrix33 = new MathMat3();
                matrix.createNormalMatrix(matrix33);
                if (useNormal)
                {
                    for (i = 0; i < numVertices * 3; i += 3)
                    {
                        a = normalArray[i];
                        b = normalArray[i + 1];
                        c = normalArray[i + 2];
                        normalArray[i] = (float)(matrix33.matrix[0] * a + matrix33.matrix[3] * b + matrix33.matrix[6] * c);
                        normalArray[i + 1] = (float)(matrix33.matrix[1] * a + matrix33.matrix[4] * b + matrix33.matrix[7] * c);
                        normalArray[i + 2] = (float)(matrix33.matrix[2] * a + matrix33.matrix[5] * b + matrix33.matrix[8] * c);
                    }
                }
                if (useTangent)
                {
                    for (i = 0; i < numVertices * 4; i += 4)
                    {
                        a = tangentArray[i];
                        b = tangentArray[i + 1];
                        c = tangentArray[i + 2];
                        tangentArray[i] = (float)(matrix33.matrix[0] * a + matrix33.matrix[3] * b + matrix33.matrix[6] * c);
                        tangentArray[i + 1] = (float)(matrix33.matrix[1] * a + matrix33.matrix[4] * b + matrix33.matrix[7] * c);
                        tangentArray[i + 2] = (float)(matrix33.matrix[2] * a + matrix33.matrix[5] * b + matrix33.matrix[8] * c);
                    }
                }
            }
            // Positions are always transformed, whatever transformNormals says.
            for (i = 0; i < numVertices * 3; i += 3)
            {
                a = locArray[i];
                b = locArray[i + 1];
                c = locArray[i + 2];
                locArray[i] = (float)(matrix.matrix[0] * a + matrix.matrix[4] * b + matrix.matrix[8] * c + matrix.matrix[12]);
                locArray[i + 1] = (float)(matrix.matrix[1] * a + matrix.matrix[5] * b + matrix.matrix[9] * c + matrix.matrix[13]);
                locArray[i + 2] = (float)(matrix.matrix[2] * a + matrix.matrix[6] * b + matrix.matrix[10] * c + matrix.matrix[14]);
            }
        }

        /// <summary>
        /// Applies a 3x3 transform stored column by column to each (u,v), with entries 6 and 7 as
        /// the translation. Example: a pure translation by (0.5,0) maps (0.2,0.3) to (0.7,0.3).
        /// </summary>
        public void applyUVMatrix(MathMat3 matrix)
        {
            if (!useUV) return;
            int i;
            double a, b;
            for (i = 0; i < numVertices * 2; i += 2)
            {
                a = uvArray[i];
                b = uvArray[i + 1];
                uvArray[i] = (float)(matrix.matrix[0] * a + matrix.matrix[3] * b + matrix.matrix[6]);
                uvArray[i + 1] = (float)(matrix.matrix[1] * a + matrix.matrix[4] * b + matrix.matrix[7]);
            }
        }

        /// <summary>
        /// Translation moves positions only; directions such as normals and tangents do not change.
        /// </summary>
        public void offset(double offsetX, double offsetY, double offsetZ)
        {
            for (int i = 0; i < numVertices * 3; i += 3)
            {
                locArray[i] += (float)offsetX;
                locArray[i + 1] += (float)offsetY;
                locArray[i + 2] += (float)offsetZ;
            }
        }

        public void offsetUV(double offsetU, double offsetV)
        {
            if (!useUV) return;
            for (int i = 0; i < numVertices * 2; i += 2)
            {
                uvArray[i] += (float)offsetU;
                uvArray[i + 1] += (float)offsetV;
            }
        }

        /// <summary>
        /// With scaleNormals set, the scale goes through applyMatrix, so normals and tangents are
        /// transformed too. Otherwise only positions are multiplied, and normals stay as they were.
        /// </summary>
        public void scale(double scaleX, double scaleY, double scaleZ, bool scaleNormals)
        {
            if (scaleNormals)
            {
                MathMat4 matrix = new MathMat4();
                matrix.createScaleMatrix(scaleX, scaleY, scaleZ);
                applyMatrix(matrix, scaleNormals);
                matrix = null;
            }
            else
                for (int i = 0; i < numVertices * 3; i += 3)
                {
                    locArray[i] *= (float)scaleX;
                    locArray[i + 1] *= (float)scaleY;
                    locArray[i + 2] *= (float)scaleZ;
                }
        }

        /// <summary>
        /// Multiplies every position float by one factor; normals, tangents and UVs are untouched.
        /// </summary>
        public void scale(double scaleFactor)
        {
            for (int i = 0; i < numVertices * 3; i++)
                locArray[i] *= (float)scaleFactor;
        }

        public void scaleUV(double scaleU, double scaleV)
        {
            if (!useUV) return;
            for (int i = 0; i < numVertices * 2; i += 2)
            {
                uvArray[i] *= (float)scaleU;
                uvArray[i + 1] *= (float)scaleV;
            }
        }

        /// <summary>
        /// Both U and V take the same factor, so this loop walks every float.
        /// </summary>
        public void scaleUV(double scaleFactor)
        {
            if (!useUV) return;
            for (int i = 0; i < numVertices * 2; i++)
                uvArray[i] *= (float)scaleFactor;
        }

        /// <summary>
        /// Builds a rotation from angle and axis (x, y, z) and always transforms normals and
        /// tangents with it.
        /// </summary>
        public void rotate(double angle, double x, double y, double z)
        {
            MathMat4 matrix = new MathMat4();
            matrix.createRotateMatrix(angle, x, y, z);
            applyMatrix(matrix, true);
            matrix = null;
        }

        public void rotateUV(double angle)
        {
            if (!useUV) return;
            MathMat3 matrix = new MathMat3();
            matrix.createRotateMatrix(angle);
            applyUVMatrix(matrix);
            matrix = null;
        }

        /// <summary>
        /// Quarter turns done by swapping and negating components, with no trigonometry or
        /// rounding. posX maps (x,y,z) to (x,-z,y), so (0,1,0) becomes (0,0,1); negX sends it to
        /// (0,0,-1). The tangent's fourth component is kept.
        /// </summary>
        public void rotate90(ShapeDir whichAxis)
        {
            int i;
            float tempVal;
            int numLocs = numVertices * 3;
            // A count of 0 for an unused channel makes its loop run zero times, so an absent array
            // is never touched.
            int numNorms = useNormal ? numVertices * 3 : 0;
            int numTans = useTangent ? numVertices * 4 : 0;
            if (whichAxis == ShapeDir.posX)
            {
                for (i = 0; i < numLocs; i += 3)
                {
                    tempVal = locArray[i + 1];
                    locArray[i + 1] = -locArray[i + 2];
                    locArray[i + 2] = tempVal;
                }
                for (i = 0; i < numNorms; i += 3)
                {
                    tempVal = normalArray[i + 1];
                    normalArray[i + 1] = -normalArray[i + 2];
                    normalArray[i + 2] = tempVal;
                }
                for (i = 0; i < numTans; i += 4)
                {
                    tempVal = tangentArray[i + 1];
                    tangentArray[i + 1] = -tangentArray[i + 2];
                    tangentArray[i + 2] = tempVal;
                }
            }
            else if (whichAxis == ShapeDir.negX)
            {
                for (i = 0; i < numLocs; i += 3)
                {
                    tempVal = locArray[i + 1];
                    locArray[i + 1] = locArray[i + 2];
                    locArray[i + 2] = -tempVal;
                }
                for (i = 0; i < numNorms; i += 3)
                {
                    tempVal = normalArray[i + 1];
                    normalArray[i + 1] = normalArray[i + 2];
                    normalArray[i + 2] = -tempVal;
                }
                for (i = 0; i < numTans; i += 4)
                {
                    tempVal = tangentArray[i + 1];
                    tangentArray[i + 1] = tangentArray[i + 2];
                    tangentArray[i + 2] = -tempVal;
                }
            }
            else if (whichAxis == ShapeDir.posY)
            {
                // posY maps (x,y,z) to (z,y,-x), so (1,0,0) becomes (0,0,-1). negY below sends it
                // to (0,0,1).
                for (i = 0; i < numLocs; i += 3)
                {
                    tempVal = locArray[i];
                    locArray[i] = locArray[i + 2];
                    locArray[i + 2] = -tempVal;
                }
                for (i = 0; i < numNorms; i += 3)
                {
                    tempVal = normalArray[i];
                    normalArray[i] = normalArray[i + 2];
                    normalArray[i + 2] = -tempVal;
                }
                for (i = 0; i < numTans; i += 4)
                {
                    tempVal = tangentArray[i];
                    tangentArray[i] = tangentArray[i + 2];
                    tangentArray[i + 2] = -tempVal;
                }
            }
            else if (whichAxis == ShapeDir.negY)
            {
                for (i = 0; i < numLocs; i += 3)
                {
                    tempVal = locArray[i];
                    locArray[i] = -locArray[i + 2];
                    locArray[i + 2] = tempVal;
                }
                for (i = 0; i < numNorms; i += 3)
                {
                    tempVal = normalArray[i];
                    normalArray[i] = -normalArray[i + 2];
                    normalArray[i + 2] = tempVal;
                }
                for (i = 0; i < numTans; i += 4)
                {
                    tempVal = tangentArray[i];
                    tangentArray[i] = -tangentArray[i + 2];
                    tangentArray[i + 2] = tempVal;
                }
            }
            else if (whichAxis == ShapeDir.posZ)
            {
                // posZ maps (x,y,z) to (-y,x,z), so (1,0,0) becomes (0,1,0). negZ below sends it
                // to (0,-1,0).
                for (i = 0; i < numLocs; i += 3)
                {
                    tempVal = locArray[i];
                    locArray[i] = -locArray[i + 1];
                    locArray[i + 1] = tempVal;
                }
                for (i = 0; i < numNorms; i += 3)
                {
                    tempVal = normalArray[i];
                    normalArray[i] = -normalArray[i + 1];
                    normalArray[i + 1] = tempVal;
                }
                for (i = 0; i < numTans; i += 4)
                {
                    tempVal = tangentArray[i];
                    tangentArray[i] = -tangentArray[i + 1];
                    tangentArray[i + 1] = tempVal;
                }
            }
            else if (whichAxis == ShapeDir.negZ)
            {
                for (i = 0; i < numLocs; i += 3)
                {
                    tempVal = locArray[i];
                    locArray[i] = locArray[i + 1];
                    locArray[i + 1] = -tempVal;
                }
                for (i = 0; i < numNorms; i += 3)
                {
                    tempVal = normalArray[i];
                    normalArray[i] = normalArray[i + 1];
                    normalArray[i + 1] = -tempVal;
                }
                for (i = 0; i < numTans; i += 4)
                {
                    tempVal = tangentArray[i];
                    tangentArray[i] = tangentArray[i + 1];
                    tangentArray[i + 1] = -tempVal;
                }
            }
        }

        /// <summary>
        /// Half turns negate the two components off the axis. About x, (1,2,3) becomes (1,-2,-3).
        /// Normals and tangents follow, and tangent handedness is kept.
        /// </summary>
        public void rotate180(ShapeAxis whichAxis)
        {
            int i;
            int numLocs = numVertices * 3;
            int numNorms = useNormal ? numVertices * 3 : 0;
            int numTans = useTangent ? numVertices * 4 : 0;
            if (whichAxis == ShapeAxis.x)
            {
                for (i = 0; i < numLocs; i += 3)
                {
                    locArray[i + 1] = -locArray[i + 1];
                    locArray[i + 2] = -locArray[i + 2];
                }
                for (i = 0; i < numNorms; i += 3)
                {
                    normalArray[i + 1] = -normalArray[i + 1];
                    normalArray[i + 2] = -normalArray[i + 2];
                }
                for (i = 0; i < numTans; i += 4)
                {
                    tangentArray[i + 1] = -tangentArray[i + 1];
                    tangentArray[i + 2] = -tangentArray[i + 2];
                }
            }
            else if (whichAxis == ShapeAxis.y)
            {
                for (i = 0; i < numLocs; i += 3)
                {
                    locArray[i] = -locArray[i];
                    locArray[i + 2] = -locArray[i + 2];
                }
                for (i = 0; i < numNorms; i += 3)
                {
                    normalArray[i] = -normalArray[i];
                    normalArray[i + 2] = -normalArray[i + 2];
                }
                for (i = 0; i < numTans; i += 4)
                {
                    tangentArray[i] = -tangentArray[i];
                    tangentArray[i + 2] = -tangentArray[i + 2];
                }
            }
            else if (whichAxis == ShapeAxis.z)
            {
                for (i = 0; i < numLocs; i += 3)
                {
                    locArray[i] = -locArray[i];
                    locArray[i + 1] = -locArray[i + 1];
                }
                for (i = 0; i < numNorms; i += 3)
                {
                    normalArray[i] = -normalArray[i];
                    normalArray[i + 1] = -normalArray[i + 1];
                }
                for (i = 0; i < numTans; i += 4)
                {
                    tangentArray[i] = -tangentArray[i];
                    tangentArray[i + 1] = -tangentArray[i + 1];
                }
            }
        }

        /// <summary>
        /// Scales the two coordinates across the axis by a factor that changes linearly with the
        /// coordinate along it. Example: locations 0 and 2 with scales 1 and 0 give a coefficient
        /// of -0.5, so a vertex at 1 is scaled by 0.5. A capped end holds its scale beyond that
        /// end. An uncapped end extrapolates: at 3 the factor is -0.5. Normals are not updated.
        /// </summary>
        public void taper(ShapeAxis whichAxis, double locationA, double locationB, double scaleA, double scaleB, bool capA, bool capB)
        {
            // Swaps the ends so locationA is the smaller. Each scale and cap stays with its own
            // location.
            if (locationB < locationA)
            {
                double swapVal = locationA; locationA = locationB; locationB = swapVal;
                swapVal = scaleA; scaleA = scaleB; scaleB = swapVal;
                bool swapCaps = capA; capA = capB; capB = swapCaps;
            }
            // For the y axis the tested offset is 1 and the scaled offsets are 2 and 0. The x and
            // z axes follow the same pattern.
            int testInd = whichAxis == ShapeAxis.y ? 1 : (whichAxis == ShapeAxis.x ? 0 : 2);
            int indA = whichAxis == ShapeAxis.y ? 2 : (whichAxis == ShapeAxis.x ? 1 : 0);
            int indB = whichAxis == ShapeAxis.y ? 0 : (whichAxis == ShapeAxis.x ? 2 : 1);
            double coefficient = (scaleB - scaleA) / (locationB - locationA);
            double scaleVal;
            while (testInd < numVertices * 3)
            {
                if (locArray[testInd] < locationA & capA) scaleVal = scaleA;
                else if (locArray[testInd] > locationB & capB) scaleVal = scaleB;
                else scaleVal = scaleA + (locArray[testInd] - locationA) * coefficient;
                locArray[indA] *= (float)scaleVal;
                locArray[indB] *= (float)scaleVal;
                testInd += 3;
                indA += 3;
                indB += 3;
            }
        }

        /// <summary>
        /// No caps, so vertices outside the two locations extrapolate along the same line.
        /// </summary>
        public void taper(ShapeAxis whichAxis, double locationA, double locationB, double scaleA, double scaleB)
        {
            taper(whichAxis, locationA, locationB, scaleA, scaleB, false, false);
        }

        /// <summary>
        /// Snaps each vertex to its nearest target vertex that lies strictly within range. The
        /// target's normal and tangent (when copyNormal is set) and UV (when copyUV is set) are
        /// copied as well, and only for channels both meshes use. Each vertex is compared against
        /// every target vertex. A range of 0 snaps nothing, and a vertex exactly at range distance
        /// is not snapped.
        /// </summary>
        public void copySimilarVertices(ShapeCore target, double range, bool copyNormal = true, bool copyUV = false)
        {
            double maxRangeSquared = range * range;
            double distX, distY, distZ, testRange;
            int vInd, targVInd;
            int tLoc;
            int tLocTarget;
            for (vInd = 0, tLoc = 0; vInd < numVertices; vInd++, tLoc += ShapeCore.kNumLoc)
            {
                // Squared distances avoid a square root. The bound shrinks to the best match so
                // far, so the closest vertex wins, and on a tie the first one found is kept.
                double rangeSquared = maxRangeSquared;
                double locX = locArray[tLoc];
                double locY = locArray[tLoc + 1];
                double locZ = locArray[tLoc + 2];
                int closestVInd = -1;
                for (targVInd = 0, tLocTarget = 0; targVInd < target.numVertices; targVInd++, tLocTarget += ShapeCore.kNumLoc)
                {
                    distX = locX - target.locArray[tLocTarget];
                    distY = locY - target.locArray[tLocTarget + 1];
                    distZ = locZ - target.locArray[tLocTarget + 2];
                    testRange = distX * distX + distY * distY + distZ * distZ;
                    if (testRange < rangeSquared)
                    {
                        rangeSquared = testRange;
                        closestVInd = targVInd;
                    }
                }
                if (closestVInd >= 0)
                {
                    tLocTarget = closestVInd * ShapeCore.kNumLoc;
                    locArray[tLoc] = target.locArray[tLocTarget];
                    locArray[tLoc + 1] = target.locArray[tLocTarget + 1];
                    locArray[tLoc + 2] = target.locArray[tLocTarget + 2];
                    if (copyNormal && useNormal && target.useNormal)
                    {
                        int normInd = vInd * ShapeCore.kNumNorm;
                        tLocTarget = closestVInd * ShapeCore.kNumNorm;
                        normalArray[normInd] = target.normalArray[tLocTarget];
                        normalArray[normInd + 1] = target.normalArray[tLocTarget + 1];
                        normalArray[normInd + 2] = target.normalArray[tLocTarget + 2];
                    }
                    // Tangents follow the copyNormal flag, so a snapped vertex gets the target's
                    // full tangent frame, handedness included.
                    if (copyNormal && useTangent && target.useTangent)
                    {
                        int tanInd = vInd * ShapeCore.kNumTan;
                        tLocTarget = closestVInd * ShapeCore.kNumTan;
                        tangentArray[tanInd] = target.tangentArray[tLocTarget];
                        tangentArray[tanInd + 1] = target.tangentArray[tLocTarget + 1];
                        tangentArray[tanInd + 2] = target.tangentArray[tLocTarget + 2];
                        tangentArray[tanInd + 3] = target.tangentArray[tLocTarget + 3];
                    }
                    if (copyUV && useUV && target.useUV)
                    {
                        int uvInd = vInd * ShapeCore.kNumUV;
                        tLocTarget = closestVInd * ShapeCore.kNumUV;
                        uvArray[uvInd] = target.uvArray[tLocTarget];
                        uvArray[uvInd + 1] = target.uvArray[tLocTarget + 1];
                    }
                }
            }
        }
    }
}
