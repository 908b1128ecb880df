/*
 * Subdivides the triangles of one model group into numIntervals × numIntervals smaller triangles
 * and grows the group's mesh vertex streams in place. splitFaces sets the shared state (model,
 * group, mesh and the per-vertex type and face-count arrays), pre-grows every stream, then walks
 * each selected face row by row. It creates vertices through getSplitPoint, which reuses points on
 * shared edges via splitPointCache, or through addSplitPoint, which appends one blended vertex.
 * setSplitCenter, if called first, makes new points bulge away from a center. sortFaces, called
 * after splitFaces and before dispose, regroups faces into fans around each vertex not marked
 * kUNUSED.
 */
using System;
using Rendering.Model;
using Rendering.Platform;

namespace Rendering.Tools
{
    /// <summary>
    /// One instance holds the working state of one split; each splitFaces call reassigns these
    /// fields.
    /// </summary>
    public class MTSplitFaces
    {
        /// <summary>
        /// Set by splitFaces: theGroup is theModel.groupArray[groupIndex] and theMesh is the mesh
        /// that group points to, and every helper reads and writes through these two.
        /// </summary>
        public MdlModel theModel = null;
        public MdlGroup theGroup = null;
        public MdlMesh theMesh = null;
        public int groupIndex = 0;

        /// <summary>
        /// Per-vertex markers indexed by vertex number. Original vertices start as kCORNER and new
        /// ones as kUNUSED, splitFaces promotes some new ones to kUSED, and sortFaces skips
        /// kUNUSED.
        /// </summary>
        public int[] verticeTypes = null;
        /// <summary>
        /// Number of faces emitted by addFace that reference each vertex; sortFaces passes it as
        /// the count of faces to gather around that vertex.
        /// </summary>
        public int[] numVerticeFaces = null;

        /// <summary>
        /// Point that addSplitPoint pushes new vertices away from when useCenter is true;
        /// setSplitCenter fills it, and no shown code sets useCenter back to false.
        /// </summary>
        public double centerX = 0;
        public double centerY = 0;
        public double centerZ = 0;
        public bool useCenter = false;

        const int kIndPerFace = 3;

        /// <summary>
        /// Flat records of four ints per shared split point: lower vertex index, higher vertex
        /// index, packed ratio key, new vertex index. numSplitPoints counts ints, not records, so
        /// loops over it step by 4.
        /// </summary>
        int[] splitPointCache = null;
        int numSplitPoints = 0;

        public MTSplitFaces()
        {
        }

        /// <summary>
        /// Appends one triangle to the index array, which splitFaces has already sized for numFaces
        /// × numIntervals² triangles, and bumps the face count of each of its three vertices.
        /// </summary>
        private void addFace(int indice1, int indice2, int indice3)
        {
            theGroup.indiceArray[theGroup.numIndices++] = indice1;
            theGroup.indiceArray[theGroup.numIndices++] = indice2;
            theGroup.indiceArray[theGroup.numIndices++] = indice3;

            numVerticeFaces[indice1]++;
            numVerticeFaces[indice2]++;
            numVerticeFaces[indice3]++;
        }

        /// <summary>
        /// Appends one new vertex at fraction ratio of the way from vertex p1 to p2 and returns its
        /// index. Every present stream gets one entry, written at that stream's current count, so
        /// splitFaces must have grown the arrays first; streams whose count is zero are left alone.
        /// Counts hold array elements, so locations advance by 3 per vertex.
        /// </summary>
        private int addSplitPoint(int p1, int p2, double ratio)
        {
            // Endpoint weights for the blends below: p1 gets 1 − ratio and p2 gets ratio.
            double iRatio = 1.0 - ratio;
            double tRatio = ratio;

            // split location
            int start = theMesh.numLocs;

            int p1a = p1 * 3;
            int p2a = p2 * 3;

            double tX = (double)theMesh.locArray[p2a] - (double)theMesh.locArray[p1a];
            double tY = (double)theMesh.locArray[p2a + 1] - (double)theMesh.locArray[p1a + 1];
            double tZ = (double)theMesh.locArray[p2a + 2] - (double)theMesh.locArray[p1a + 2];

            tX = (double)theMesh.locArray[p1a] + (tX * ratio);
            tY = (double)theMesh.locArray[p1a + 1] + (tY * ratio);
            tZ = (double)theMesh.locArray[p1a + 2] + (tZ * ratio);

            // Moves the straight-line point along the ray from the center so its distance from the
            // center is the linear blend of the endpoints' distances. Example with the center at
            // the origin, p1 at (1,0,0), p2 at (0,1,0) and ratio 0.5: the straight point
            // (0.5,0.5,0) is 0.7071 away, the target is 1, so it is scaled by 1.4142 to
            // (0.7071,0.7071,0).
            if (useCenter)
            {
                double tX1 = (double)theMesh.locArray[p1a] - centerX;
                double tY1 = (double)theMesh.locArray[p1a + 1] - centerY;
                double tZ1 = (double)theMesh.locArray[p1a + 2] - centerZ;

                double dist1 = Math.Sqrt((tX1 * tX1) + (tY1 * tY1) + (tZ1 * tZ1));

                tX1 = (double)theMesh.locArray[p2a] - centerX;
                tY1 = (double)theMesh.locArray[p2a + 1] - centerY;
                tZ1 = (double)theMesh.locArray[p2a + 2] - centerZ;

                double dist2 = Math.Sqrt((tX1 * tX1) + (tY1 * tY1) + (tZ1 * tZ1));

                dist2 = ((dist2 - dist1) * ratio) + dist1;

                tX1 = tX - centerX;
                tY1 = tY - centerY;
                tZ1 = tZ - centerZ;

                double dist3 = Math.Sqrt((tX1 * tX1) + (tY1 * tY1) + (tZ1 * tZ1));
                double dist4 = dist2 / dist3;

                tX = centerX + (tX1 * dist4);
                tY = centerY + (tY1 * dist4);
                tZ = centerZ + (tZ1 * dist4);
            }

            theMesh.locArray[start + 0] = (float)tX;
            theMesh.locArray[start + 1] = (float)tY;
            theMesh.locArray[start + 2] = (float)tZ;

            theMesh.numLocs += 3;

            // split normal
            if (theMesh.numNormals != 0)
            {
                start = theMesh.numNormals;

                p1a = p1 * 3;
                p2a = p2 * 3;

                // Weighted sum of the two endpoint normals, rescaled to unit length because a
                // blend of unit vectors is shorter than 1 unless they are parallel.
                tX = theMesh.normalArray[p1a + 0] * iRatio;
                tY = theMesh.normalArray[p1a + 1] * iRatio;
                tZ = theMesh.normalArray[p1a + 2] * iRatio;

                tX += theMesh.normalArray[p2a + 0] * tRatio;
                tY += theMesh.normalArray[p2a + 1] * tRatio;
                tZ += theMesh.normalArray[p2a + 2] * tRatio;

                double tLength = 1.0 / Math.Sqrt((tX * tX) + (tY * tY) + (tZ * tZ));

                theMesh.normalArray[start + 0] = (float)(tX * tLength);
                theMesh.normalArray[start + 1] = (float)(tY * tLength);
                theMesh.normalArray[start + 2] = (float)(tZ * tLength);

                theMesh.numNormals += 3;
            }

            // split tangent
            if (theMesh.numTangents != 0)
            {
                start = theMesh.numTangents;

                // Tangents have four components per vertex: only xyz are blended and normalized,
                // and the fourth is copied from p1 unchanged.
                p1a = p1 * 4;
                p2a = p2 * 4;

                tX = theMesh.tangentArray[p1a + 0] * iRatio;
                tY = theMesh.tangentArray[p1a + 1] * iRatio;
                tZ = theMesh.tangentArray[p1a + 2] * iRatio;

                tX += theMesh.tangentArray[p2a + 0] * tRatio;
                tY += theMesh.tangentArray[p2a + 1] * tRatio;
                tZ += theMesh.tangentArray[p2a + 2] * tRatio;

                double tLength = 1.0 / Math.Sqrt((tX * tX) + (tY * tY) + (tZ * tZ));

                theMesh.tangentArray[start + 0] = (float)(tX * tLength);
                theMesh.tangentArray[start + 1] = (float)(tY * tLength);
                theMesh.tangentArray[start + 2] = (float)(tZ * tLength);

                theMesh.tangentArray[start + 3] = theMesh.tangentArray[p1a + 3];

                theMesh.numTangents += 4;
            }

            // split uv's
            if (theMesh.numUVs != 0)
            {
                start = theMesh.numUVs;

                p1a = p1 * 2;
                p2a = p2 * 2;

                // UVs are interpolated linearly with no rescaling, e.g. (0,0) to (1,0.5) at ratio
                // 0.25 gives (0.25,0.125).
                tX = (double)theMesh.uvArray[p2a + 0] - (double)theMesh.uvArray[p1a + 0];
                tY = (double)theMesh.uvArray[p2a + 1] - (double)theMesh.uvArray[p1a + 1];

                tX = (double)theMesh.uvArray[p1a + 0] + (tX * ratio);
                tY = (double)theMesh.uvArray[p1a + 1] + (tY * ratio);

                theMesh.uvArray[start + 0] = (float)tX;
                theMesh.uvArray[start + 1] = (float)tY;

                theMesh.numUVs += 2;
            }

            // split bone weights
            if (theMesh.numBoneWeights != 0)
            {
                start = theMesh.numBoneWeights;

                p1a = p1 * 4;
                p2a = p2 * 4;

                // Gathers up to 8 influences, four slots from each endpoint scaled by that
                // endpoint's weight. Zero-weight slots are skipped, and a bone present on both
                // endpoints is merged into one entry holding the sum of both scaled weights.
                int[] tBoneIndices = new int[8];
                double[] tBoneWeights = new double[8];
                int count = 0;

                for (int i = 0; i < 2; i++)
                {
                    int off = i == 0 ? p1a : p2a;
                    double scl = i == 0 ? iRatio : tRatio;

                    for (int j = 0; j < 4; j++)
                    {
                        if (theMesh.boneWeightArray[off + j] != 0f)
                        {
                            int boneIndex = theMesh.boneIndexArray[off + j];

                            int k = 0;
                            for (; k < count && tBoneIndices[k] != boneIndex; k++) {}

                            if (k == count)
                            {
                                tBoneWeights[k] = (double)theMesh.boneWeightArray[off + j] * scl;
                                tBoneIndices[k] = boneIndex;

                                count++;
                            }
                            else
                            {
                                tBoneWeights[k] += (double)theMesh.boneWeightArray[off + j] * scl;
                            }
                        }
                    }
                }

                // More than four distinct bones: sort descending by weight with a pairwise swap
                // sort, moving the indices with their weights, then keep the four heaviest.
                if (count > 4)
                {
                    for (int i = 0; i < count - 1; i++)
                    {
                        for (int j = i + 1; j < count; j++)
                        {
                            if (tBoneWeights[j] > tBoneWeights[i])
                            {
                                double tWeight = tBoneWeights[j];
                                tBoneWeights[j] = tBoneWeights[i];
                                tBoneWeights[i] = tWeight;

                                int tIndex = tBoneIndices[j];
                                tBoneIndices[j] = tBoneIndices[i];
                                tBoneIndices[i] = tIndex;
                            }
                        }
                    }

                    count = 4;
                }

                // Rescales the kept weights to sum to 1. Example: p1 has bone A at 1.0, p2 has B
                // and C at 0.5 each, ratio 0.25; the merged weights are A 0.75, B 0.125 and C
                // 0.125, total 1, so they stay as they are. If every slot was zero, count is 0 and
                // this step is skipped.
                if (count != 0)
                {
                    double tTotal = 0;

                    for (int i = 0; i < count; i++)
                    {
                        tTotal += tBoneWeights[i];
                    }

                    double tScale = 1.0 / tTotal;

                    for (int i = 0; i < count; i++)
                    {
                        theMesh.boneWeightArray[start + i] = (float)(tBoneWeights[i] * tScale);
                        theMesh.boneIndexArray[start + i] = tBoneIndices[i];
                    }
                }

                // Unfilled slots get weight 0 and bone index 0, so each new vertex has exactly
                // four entries.
                if (count < 4)
                {
                    for (int i = count; i < 4; i++)
                    {
                        theMesh.boneWeightArray[start + i] = 0;
                        theMesh.boneIndexArray[start + i] = 0;
                    }
                }

                theMesh.numBoneWeights += 4;
                theMesh.numBoneIndexes += 4;
            }

            // smooth group
            if (theMesh.numSmooths != 0)
            {
                // One smooth-group value per vertex, taken from p1 rather than blended.
                start = theMesh.numSmooths;

                int tIndex = p1;

                theMesh.smoothArray[start] = theMesh.smoothArray[tIndex];
                theMesh.numSmooths++;
            }

            // The new vertex is the last location triple written above.
            return theMesh.numLocs / 3 - 1;
        }

        /// <summary>
        /// Returns the vertex at fraction numer/denom along edge p1→p2, creating it only once per
        /// edge and fraction so faces sharing that edge reuse the same vertices. Fractions 0 and 1
        /// return the endpoints themselves and are never cached.
        /// </summary>
        private int getSplitPoint(int p1, int p2, int numer, int denom)
        {
            if (numer == 0)
            {
                return p1;
            }

            if (numer == denom)
            {
                return p2;
            }

            // The key is order-independent: the edge is stored lower index first and the numerator
            // is measured from that lower vertex. Example: p1 7, p2 4, numer 1, denom 3 gives pp1
            // 4, pp2 7 and key (2 << 16) | 3; the call from the other side (p1 4, p2 7, numer 2,
            // denom 3) builds the same key and hits the same record. Keys stay distinct only while
            // denom is below 65536.
            bool swapped = p1 < p2;

            int pp1 = swapped ? p1 : p2;
            int pp2 = swapped ? p2 : p1;

            int pr = (swapped ? numer : denom - numer) << 16 | denom;

            // Linear search over all cached records, so each lookup costs more as more shared
            // points exist.
            for (int i = 0; i < numSplitPoints; i += 4)
            {
                if (splitPointCache[i + 0] == pp1 && splitPointCache[i + 1] == pp2 && splitPointCache[i + 2] == pr)
                {
                    return splitPointCache[i + 3];
                }
            }

            // The ratio is measured from p1 as passed, not from pp1, which lands on the same
            // position the key describes.
            int tIndex = addSplitPoint(p1, p2, (double)numer / denom);

            splitPointCache[numSplitPoints++] = pp1;
            splitPointCache[numSplitPoints++] = pp2;
            splitPointCache[numSplitPoints++] = pr;
            splitPointCache[numSplitPoints++] = tIndex;

            return tIndex;
        }

        /// <summary>
        /// True when any cached split point lies on edge p1–p2 in either direction; the fraction
        /// stored with it is not checked.
        /// </summary>
        private bool edgeHasBeenSplit(int p1, int p2)
        {
            bool flag = p1 < p2;

            int pp1 = flag ? p1 : p2;
            int pp2 = flag ? p2 : p1;

            for (int i = 0; i < numSplitPoints; i += 4)
            {
                if (splitPointCache[i + 0] == pp1 && splitPointCache[i + 1] == pp2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Moves the faces that use centerVertice, searching from sortIndex, into a block starting
        /// at sortIndex and rotates each so centerVertice comes first, stopping after numSides are
        /// found. Returns the end of that block, which becomes the next sortIndex, so faces claimed
        /// by an earlier vertex are not seen again.
        /// </summary>
        private int sortOnePolygon(int centerVertice, int numSides, int sortIndex)
        {
            int foundCount = 0;
            int tIndex = sortIndex;
            int i = sortIndex;

            while (i < theGroup.numIndices && foundCount < numSides)
            {
                int p1 = theGroup.indiceArray[i + 0];
                int p2 = theGroup.indiceArray[i + 1];
                int p3 = theGroup.indiceArray[i + 2];

                // The face sitting at tIndex, the next free slot of the block, is swapped into the
                // scanned slot; the three branches store cyclic rotations of (p1,p2,p3), so the
                // winding is kept.
                if (p1 == centerVertice)
                {
                    theGroup.indiceArray[i + 0] = theGroup.indiceArray[tIndex + 0];
                    theGroup.indiceArray[i + 1] = theGroup.indiceArray[tIndex + 1];
                    theGroup.indiceArray[i + 2] = theGroup.indiceArray[tIndex + 2];

                    theGroup.indiceArray[tIndex + 0] = p1;
                    theGroup.indiceArray[tIndex + 1] = p2;
                    theGroup.indiceArray[tIndex + 2] = p3;

                    foundCount++;
                    tIndex += kIndPerFace;
                }
                else if (p2 == centerVertice)
                {
                    theGroup.indiceArray[i + 0] = theGroup.indiceArray[tIndex + 0];
                    theGroup.indiceArray[i + 1] = theGroup.indiceArray[tIndex + 1];
                    theGroup.indiceArray[i + 2] = theGroup.indiceArray[tIndex + 2];

                    theGroup.indiceArray[tIndex + 0] = p2;
                    theGroup.indiceArray[tIndex + 1] = p3;
                    theGroup.indiceArray[tIndex + 2] = p1;

                    foundCount++;
                    tIndex += kIndPerFace;
                }
                else if (p3 == centerVertice)
                {
                    theGroup.indiceArray[i + 0] = theGroup.indiceArray[tIndex + 0];
                    theGroup.indiceArray[i + 1] = theGroup.indiceArray[tIndex + 1];
                    theGroup.indiceArray[i + 2] = theGroup.indiceArray[tIndex + 2];

                    theGroup.indiceArray[tIndex + 0] = p3;
                    theGroup.indiceArray[tIndex + 1] = p1;
                    theGroup.indiceArray[tIndex + 2] = p2;

                    foundCount++;
                    tIndex += kIndPerFace;
                }

                i += kIndPerFace;
            }

            // With fewer than three faces there is no chain to order, so the block is left as
            // gathered.
            if (foundCount < 3)
            {
                return tIndex;
            }

            // Orders the block into a fan: after each face, the later face whose second vertex
            // equals this face's third vertex is swapped into the next slot. Example with gathered
            // faces (c,a,b), (c,d,e), (c,b,d): b is matched by (c,b,d), moved to slot 1, then d is
            // matched by (c,d,e), giving c-a-b, c-b-d, c-d-e. With no match the next slot keeps
            // whatever face is there.
            i = sortIndex;

            while (i < tIndex)
            {
                int pointA = theGroup.indiceArray[i + 2];

                i += kIndPerFace;

                int j = i;

                while (j < tIndex)
                {
                    int p2 = theGroup.indiceArray[j + 1];

                    if (p2 == pointA)
                    {
                        int p1 = theGroup.indiceArray[j + 0];
                        int p3 = theGroup.indiceArray[j + 2];

                        theGroup.indiceArray[j + 0] = theGroup.indiceArray[i + 0];
                        theGroup.indiceArray[j + 1] = theGroup.indiceArray[i + 1];
                        theGroup.indiceArray[j + 2] = theGroup.indiceArray[i + 2];

                        theGroup.indiceArray[i + 0] = p1;
                        theGroup.indiceArray[i + 1] = p2;
                        theGroup.indiceArray[i + 2] = p3;

                        break;
                    }

                    j += kIndPerFace;
                }
            }

            return tIndex;
        }

        /// <summary>
        /// Drops the references set by splitFaces; splitPointCache, the center and useCenter are
        /// left as they are. sortFaces cannot run after this, since it reads theMesh and the
        /// per-vertex arrays.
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

            theModel = null;
            theGroup = null;
            theMesh = null;

            groupIndex = 0;
        }

        /// <summary>
        /// Sets the center used by addSplitPoint to the midpoint of the bounding box of the
        /// centroids of the group's selected faces (every face when faceFlags is null) and turns on
        /// useCenter; it only affects a later splitFaces call. If no face is selected the bounds
        /// stay at MaxValue and MinValue, whose sum is 0, so the center becomes the origin.
        /// </summary>
        public void setSplitCenter(MdlModel theModel, int groupIndex)
        {
            MdlGroup tGroup = theModel.groupArray[groupIndex];
            MdlMesh tMesh = theModel.meshArray[tGroup.meshIndex];

            double startX = double.MaxValue;
            double startY = double.MaxValue;
            double startZ = double.MaxValue;
            double endX = double.MinValue;
            double endY = double.MinValue;
            double endZ = double.MinValue;

            int faceIndex = 0;

            for (int i = 0; i < tGroup.numIndices; i += kIndPerFace)
            {
                if (tGroup.faceFlags == null || tGroup.faceFlags[faceIndex])
                {
                    int indice1 = tGroup.indiceArray[i] * 3;
                    int indice2 = tGroup.indiceArray[i + 1] * 3;
                    int indice3 = tGroup.indiceArray[i + 2] * 3;

                    double tX = (tMesh.locArray[indice1] + tMesh.locArray[indice2] + tMesh.locArray[indice3]) / 3.0;
                    double tY = (tMesh.locArray[indice1 + 1] + tMesh.locArray[indice2 + 1] + tMesh.locArray[indice3 + 1]) / 3.0;
                    double tZ = (tMesh.locArray[indice1 + 2] + tMesh.locArray[indice2 + 2] + tMesh.locArray[indice3 + 2]) / 3.0;

                    if (tX < startX)
                    {
                        startX = tX;
                    }

                    if (tY < startY)
                    {
                        startY = tY;
                    }

                    if (tZ < startZ)
                    {
                        startZ = tZ;
                    }

                    if (tX > endX)
                    {
                        endX = tX;
                    }

                    if (tY > endY)
                    {
                        endY = tY;
                    }

                    if (tZ > endZ)
                    {
                        endZ = tZ;
                    }
                }

                faceIndex++;
            }

            centerX = (startX + endX) * 0.5;
            centerY = (startY + endY) * 0.5;
            centerZ = (startZ + endZ) * 0.5;

            useCenter = true;
        }

        /// <summary>
        /// Replaces each selected face with numIntervals² smaller triangles and appends the new
        /// vertices to the mesh; faces whose faceFlags entry is false keep their shape but are
        /// fanned along an edge a neighbor split. Afterwards faceFlags is cleared, the streams and
        /// index array are trimmed to their used length, tangents are rebuilt if present and the
        /// wireframe is rebuilt if one existed.
        /// </summary>
        public void splitFaces(MdlModel theModel, int groupIndex, int numIntervals)
        {
            this.theModel = theModel;
            this.groupIndex = groupIndex;

            theGroup = theModel.groupArray[groupIndex];
            theMesh = theModel.meshArray[theGroup.meshIndex];

            int numFaces = theGroup.numIndices / kIndPerFace;

            int splitFactor = 0;

            // splitFactor is the number of grid points on a triangle cut into numIntervals rows, 1
            // + 2 + … + (numIntervals + 1); for numIntervals 3 that is 1+2+3+4 = 10. It sizes the
            // per-vertex arrays and every stream as numFaces × splitFactor vertices.
            for (int i = 0; i <= numIntervals; i++)
            {
                splitFactor += (i + 1);
            }

            int numSourceVertices = theMesh.numLocs / 3;
            int numTotalVertices = numFaces * splitFactor;

            verticeTypes = new int[numTotalVertices];
            numVerticeFaces = new int[numTotalVertices];

            for (int i = 0; i < numTotalVertices; i++)
            {
                verticeTypes[i] = (i < numSourceVertices) ? (int)MdlModel.SplitVertice.kCORNER : (int)MdlModel.SplitVertice.kUNUSED;
                numVerticeFaces[i] = 0;
            }

            // Below two intervals nothing is split: the per-vertex arrays exist, but the mesh and
            // group are untouched.
            if (numIntervals < 2)
            {
                return;
            }

            int[] list1 = new int[numIntervals + 1];
            int[] list2 = new int[numIntervals + 1];

            // Each face edge has numIntervals − 1 interior points and a face has three edges; each
            // cache record takes four ints.
            int numSplitPointsAlloc = numFaces * (numIntervals - 1) * kIndPerFace;

            splitPointCache = new int[numSplitPointsAlloc * 4];
            numSplitPoints = 0;

            int numLocsBackup = theMesh.numLocs;
            int locsAllocBackup = numFaces * splitFactor * 3;

            // Each stream is moved into a larger array with its used part copied, because
            // addSplitPoint writes past the old count and relies on this room. Streams with a zero
            // count are not reallocated.
            float[] locArrayBackup = theMesh.locArray;
            theMesh.locArray = new float[locsAllocBackup];

            for (int i = 0; i < numLocsBackup; i++)
            {
                theMesh.locArray[i] = locArrayBackup[i];
            }

            int numNormalsBackup = theMesh.numNormals;
            int normalsAllocBackup = numFaces * splitFactor * 3;

            float[] normalArrayBackup = theMesh.normalArray;

            if (theMesh.numNormals != 0)
            {
                theMesh.normalArray = new float[normalsAllocBackup];

                for (int i = 0; i < numNormalsBackup; i++)
                {
                    theMesh.normalArray[i] = normalArrayBackup[i];
                }
            }

            int numTangentsBackup = theMesh.numTangents;
            int tangentsAllocBackup = numFaces * splitFactor * 4;

            float[] tangentArrayBackup = theMesh.tangentArray;

            if (theMesh.numTangents != 0)
            {
                theMesh.tangentArray = new float[tangentsAllocBackup];

                for (int i = 0; i < numTangentsBackup; i++)
                {
                    theMesh.tangentArray[i] = tangentArrayBackup[i];
                }
            }

            int numUVsBackup = theMesh.numUVs;
            int uvsAllocBackup = numFaces * splitFactor * 2;

            float[] uvArrayBackup = theMesh.uvArray;

            if (theMesh.numUVs != 0)
            {
                theMesh.uvArray = new float[uvsAllocBackup];

                for (int i = 0; i < numUVsBackup; i++)
                {
                    theMesh.uvArray[i] = uvArrayBackup[i];
                }
            }

            int numBoneWeightsBackup = theMesh.numBoneWeights;
            int boneWeightsAllocBackup = numFaces * splitFactor * 4;

            float[] boneWeightArrayBackup = theMesh.boneWeightArray;

            if (theMesh.numBoneWeights != 0)
            {
                theMesh.boneWeightArray = new float[boneWeightsAllocBackup];

                for (int i = 0; i < numBoneWeightsBackup; i++)
                {
                    theMesh.boneWeightArray[i] = boneWeightArrayBackup[i];
                }
            }

            int numBoneIndexesBackup = theMesh.numBoneIndexes;
            int boneIndexesAllocBackup = numFaces * splitFactor * 4;

            int[] boneIndexArrayBackup = theMesh.boneIndexArray;

            if (theMesh.numBoneIndexes != 0)
            {
                theMesh.boneIndexArray = new int[boneIndexesAllocBackup];

                for (int i = 0; i < numBoneIndexesBackup; i++)
                {
                    theMesh.boneIndexArray[i] = boneIndexArrayBackup[i];
                }
            }

            int numSmoothsBackup = theMesh.numSmooths;
            int smoothsAllocBackup = numFaces * splitFactor;

            int[] smoothArrayBackup = theMesh.smoothArray;

            if (theMesh.numSmooths != 0)
            {
                theMesh.smoothArray = new int[smoothsAllocBackup];

                for (int i = 0; i < numSmoothsBackup; i++)
                {
                    theMesh.smoothArray[i] = smoothArrayBackup[i];
                }
            }

            // Room for numIntervals² triangles per face, which covers both a split face and the
            // numIntervals-triangle fan of an unselected one. numIndices restarts at 0 and addFace
            // rebuilds the whole list, so unselected faces reappear only through the second pass.
            int numSquaresPerFace = numIntervals * numIntervals;

            int numIndicesBackup = numFaces * numSquaresPerFace * kIndPerFace;

            int[] indiceArrayBackup = theGroup.indiceArray;
            theGroup.indiceArray = new int[numIndicesBackup];
            theGroup.numIndices = 0;

            // These two values choose which new vertices are promoted to kUSED below.
            bool numeratorMultipleOfThree = (numIntervals % 3) == 0;
            int numeratorBits = numIntervals & 1;

            int tIndex = 0;

            for (int i = 0; i < numFaces; i++)
            {
                // Walks a selected face (i1,i2,i3) in rows j = 1..numIntervals from i1; row j has
                // j + 1 points running from the point j/numIntervals along i1→i2 to the one along
                // i1→i3. list1 and list2 hold the previous and current row and trade roles each
                // row through skipSplits, with list1 holding just i1 at the start.
                if (theGroup.faceFlags == null || theGroup.faceFlags[i])
                {
                    int indice1 = indiceArrayBackup[tIndex + 0];
                    int indice2 = indiceArrayBackup[tIndex + 1];
                    int indice3 = indiceArrayBackup[tIndex + 2];

                    bool skipSplits = true;
                    list1[0] = indice1;

                    for (int j = 1; j <= numIntervals; j++)
                    {
                        int lenIndex = j;

                        // Edge points go through getSplitPoint so neighbors reuse them; on the
                        // last row these calls return i2 and i3.
                        int start1 = getSplitPoint(indice1, indice2, j, numIntervals);
                        int start2 = getSplitPoint(indice1, indice3, j, numIntervals);

                        if (skipSplits)
                        {
                            list2[0] = start1;
                            list2[lenIndex] = start2;
                        }
                        else
                        {
                            list1[0] = start1;
                            list1[lenIndex] = start2;
                        }

                        for (int k = 0; k <= lenIndex; k++)
                        {
                            int pointA;

                            if (k == 0)
                            {
                                pointA = start1;
                            }
                            else if (k == lenIndex)
                            {
                                pointA = start2;
                            }
                            else
                            {
                                // Inner points of the last row lie on edge i2–i3 and are shared,
                                // so they are cached; inner points of other rows belong to this
                                // face alone and are appended directly.
                                if (j == numIntervals)
                                {
                                    pointA = getSplitPoint(start1, start2, k, lenIndex);
                                }
                                else
                                {
                                    pointA = addSplitPoint(start1, start2, (double)k / lenIndex);
                                }
                            }

                            // Each point k ≥ 1 closes the triangle (prev[k−1], cur[k−1], cur[k])
                            // and, except at the row end, a second one (cur[k], prev[k],
                            // prev[k−1]), so row j adds 2j − 1 triangles and all rows add
                            // numIntervals². The first triangle, i1 then its points toward i2 and
                            // i3, keeps the original winding.
                            if (k != 0)
                            {
                                if (skipSplits)
                                {
                                    list2[k] = pointA;

                                    addFace(list1[k - 1], list2[k - 1], list2[k]);

                                    if (k != lenIndex)
                                    {
                                        addFace(list2[k], list1[k], list1[k - 1]);
                                    }
                                }
                                else
                                {
                                    list1[k] = pointA;

                                    addFace(list2[k - 1], list1[k - 1], list1[k]);

                                    if (k != lenIndex)
                                    {
                                        addFace(list1[k], list2[k], list2[k - 1]);
                                    }
                                }
                            }

                            // When numIntervals is a multiple of 3, marks points whose k is
                            // congruent to (numIntervals − j) mod 3; otherwise marks, on even rows
                            // only, points whose k has the parity of numIntervals. Example for
                            // numIntervals 4: points k = 0, 2, 4 on rows 2 and 4. Original
                            // vertices keep kCORNER.
                            bool flag1 = false;

                            if (numeratorMultipleOfThree)
                            {
                                int tRemainder = (numIntervals - j) % 3;

                                flag1 = ((k - tRemainder) % 3) == 0;
                            }
                            else
                            {
                                if ((j & 1) == 0)
                                {
                                    flag1 = (k & 1) == numeratorBits;
                                }
                            }

                            if (flag1 && verticeTypes[pointA] != (int)MdlModel.SplitVertice.kCORNER)
                            {
                                verticeTypes[pointA] = (int)MdlModel.SplitVertice.kUSED;
                            }
                        }

                        skipSplits = !skipSplits;
                    }
                }

                tIndex += kIndPerFace;
            }

            // Second pass over unselected faces: each is re-added unsplit, or, when a selected
            // neighbor split one of its edges, as a fan of numIntervals triangles from the
            // opposite vertex to the points on that edge. Edges are checked in the order p1–p2,
            // p2–p3, p3–p1 and only the first split one found is fanned; (p3,p1,p2) is a rotation
            // of (p1,p2,p3), so winding is kept.
            if (theGroup.faceFlags != null)
            {
                tIndex = 0;

                for (int i = 0; i < numFaces; i++)
                {
                    if (!theGroup.faceFlags[i])
                    {
                        int p1 = indiceArrayBackup[tIndex + 0];
                        int p2 = indiceArrayBackup[tIndex + 1];
                        int p3 = indiceArrayBackup[tIndex + 2];

                        if (edgeHasBeenSplit(p1, p2))
                        {
                            int pointA = p1;

                            for (int j = 1; j <= numIntervals; j++)
                            {
                                int pointB = getSplitPoint(p1, p2, j, numIntervals);

                                addFace(p3, pointA, pointB);

                                pointA = pointB;
                            }
                        }
                        else if (edgeHasBeenSplit(p2, p3))
                        {
                            int pointA = p2;

                            for (int j = 1; j <= numIntervals; j++)
                            {
                                int pointB = getSplitPoint(p2, p3, j, numIntervals);

                                addFace(p1, pointA, pointB);

                                pointA = pointB;
                            }
                        }
                        else if (edgeHasBeenSplit(p3, p1))
                        {
                            int pointA = p3;

                            for (int j = 1; j <= numIntervals; j++)
                            {
                                int pointB = getSplitPoint(p3, p1, j, numIntervals);

                                addFace(p2, pointA, pointB);

                                pointA = pointB;
                            }
                        }
                        else
                        {
                            addFace(p1, p2, p3);
                        }
                    }

                    tIndex += kIndPerFace;
                }
            }

            // When locations did not fill their reserved room, every present stream is shrunk to
            // its used length; the other streams are trimmed under this same condition.
            numLocsBackup = theMesh.numLocs;

            if (numLocsBackup < locsAllocBackup)
            {
                locArrayBackup = theMesh.locArray;
                theMesh.locArray = new float[numLocsBackup];

                for (int i = 0; i < numLocsBackup; i++)
                {
                    theMesh.locArray[i] = locArrayBackup[i];
                }

                if (theMesh.numNormals != 0)
                {
                    numNormalsBackup = theMesh.numNormals;
                    normalArrayBackup = theMesh.normalArray;
                    theMesh.normalArray = new float[numNormalsBackup];

                    for (int i = 0; i < numNormalsBackup; i++)
                    {
                        theMesh.normalArray[i] = normalArrayBackup[i];
                    }
                }

                if (theMesh.numTangents != 0)
                {
                    numTangentsBackup = theMesh.numTangents;
                    tangentArrayBackup = theMesh.tangentArray;
                    theMesh.tangentArray = new float[numTangentsBackup];

                    for (int i = 0; i < numTangentsBackup; i++)
                    {
                        theMesh.tangentArray[i] = tangentArrayBackup[i];
                    }
                }

                if (theMesh.numUVs != 0)
                {
                    numUVsBackup = theMesh.numUVs;
                    uvArrayBackup = theMesh.uvArray;
                    theMesh.uvArray = new float[numUVsBackup];

                    for (int i = 0; i < numUVsBackup; i++)
                    {
                        theMesh.uvArray[i] = uvArrayBackup[i];
                    }
                }

                if (theMesh.numBoneWeights != 0)
                {
                    numBoneWeightsBackup = theMesh.numBoneWeights;
                    boneWeightArrayBackup = theMesh.boneWeightArray;
                    theMesh.boneWeightArray = new float[numBoneWeightsBackup];

                    for (int i = 0; i < numBoneWeightsBackup; i++)
                    {
                        theMesh.boneWeightArray[i] = boneWeightArrayBackup[i];
                    }
                }

                if (theMesh.numBoneIndexes != 0)
                {
                    numBoneIndexesBackup = theMesh.numBoneIndexes;
                    boneIndexArrayBackup = theMesh.boneIndexArray;
                    theMesh.boneIndexArray = new int[numBoneIndexesBackup];

                    for (int i = 0; i < numBoneIndexesBackup; i++)
                    {
                        theMesh.boneIndexArray[i] = boneIndexArrayBackup[i];
                    }
                }

                if (theMesh.numSmooths != 0)
                {
                    numSmoothsBackup = theMesh.numSmooths;
                    smoothArrayBackup = theMesh.smoothArray;
                    theMesh.smoothArray = new int[numSmoothsBackup];

                    for (int i = 0; i < numSmoothsBackup; i++)
                    {
                        theMesh.smoothArray[i] = smoothArrayBackup[i];
                    }
                }
            }

            // Shrinks the index array to the number of indices addFace wrote.
            if (theGroup.numIndices < numIndicesBackup)
            {
                indiceArrayBackup = theGroup.indiceArray;
                theGroup.indiceArray = new int[theGroup.numIndices];

                for (int i = 0; i < theGroup.numIndices; i++)
                {
                    theGroup.indiceArray[i] = indiceArrayBackup[i];
                }
            }

            splitPointCache = null;
            numSplitPoints = 0;

            // With faceFlags null, the code here treats every face as selected on later calls.
            if (theGroup.faceFlags != null)
            {
                theGroup.faceFlags = null;
            }

            // Runs after the trims, so it is given the subdivided geometry.
            if (theMesh.numTangents != 0)
            {
                theMesh.createTangents(theModel, theGroup.meshIndex);
            }

            // An existing wireframe was built from the old indices, so its buffer is released and
            // its indices are rebuilt from the new triangle list.
            if (theGroup.wireframeNumIndices != 0)
            {
                MyRender.disposeWireframeBuffer(theGroup);

                if (theGroup.wireframeIndices != null)
                {
                    theGroup.wireframeIndices = null;
                }

                theGroup.wireframeNumIndices = 0;
                theGroup.createWireframeIndices();
            }
        }

        /// <summary>
        /// Reorders the group's triangles into consecutive fans, visiting vertices in index order
        /// and skipping kUNUSED ones, with each fan starting where the previous one ended. It must
        /// follow splitFaces, which fills verticeTypes and numVerticeFaces, and come before
        /// dispose.
        /// </summary>
        public void sortFaces()
        {
            int numVertices = theMesh.numLocs / 3;
            int sortIndex = 0;

            for (int i = 0; i < numVertices; i++)
            {
                if (verticeTypes[i] != (int)MdlModel.SplitVertice.kUNUSED)
                {
                    int numSides = numVerticeFaces[i];

                    sortIndex = sortOnePolygon(i, numSides, sortIndex);
                }
            }
        }
    }
}
