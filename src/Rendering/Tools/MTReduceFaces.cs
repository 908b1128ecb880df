/*
 * Simplifies triangle meshes by deleting a vertex whose surrounding triangles form a closed ring
 * of 4, 6 or 8, and retriangulating that ring with two fewer triangles, provided no surviving
 * triangle's unit normal moves past a given angle. reduceFacesOfModel calls reduceFacesOfMesh for
 * each mesh, which runs reduceFacesOfGroup on every group that uses that mesh. reduceFacesOfGroup
 * picks candidate centre vertices, has findFaces check and order each fan, and hands the fan to
 * doReduction, which rewrites indices and then keeps or rolls back the change. Per-face decisions
 * live in a workerGroup and per-vertex decisions in a workerMesh's fateVertice array, which every
 * group of one mesh feeds. Once all groups are done, the mesh's attribute arrays are compacted to
 * the kept vertices, and each group's indices are remapped through that same array, which by then
 * holds the new vertex numbers.
 */
using System;
using Rendering.Model;

namespace Rendering.Tools {
    public static class MTReduceFaces {
        private const double kMathDegreesToRadian = 0.017453292519943295;      // (pi / 180.0)

        /// <summary>
        /// Scratch state for one group's reduction. The fan arrays hold at most 8 entries because
        /// findFaces accepts at most 8 faces around a centre.
        /// </summary>
        private class workerGroup {
            /// <summary>
            /// Unit normals of the fan's faces before rewriting, three floats per face in fan
            /// order; 4 * 6 = 24 floats covers the 8-face maximum.
            /// </summary>
            public float[] normals1;
            /// <summary>
            /// Unit normals of the same faces after rewriting, in the same slots as normals1 so
            /// they can be compared pair by pair; slots of dropped faces are left unwritten.
            /// </summary>
            public float[] normals2;
            /// <summary>
            /// Face numbers (index position / 3) of the fan; after sorting, face j touches ring
            /// vertices theEdges[j] and theEdges[j + 1], wrapping back to theEdges[0].
            /// </summary>
            public int[] theFaces;
            /// <summary>
            /// Distinct non-centre vertices of the fan, that is the ring around the centre.
            /// </summary>
            public int[] theEdges;
            /// <summary>
            /// Which slot (0, 1 or 2) of each fan face holds the centre, so exactly that slot can
            /// be overwritten and later restored.
            /// </summary>
            public int[] theCenters;
            /// <summary>
            /// Per-face state for the whole group: 0 untouched, 1 rewritten by an accepted
            /// reduction, -1 dropped when the indices are compacted.
            /// </summary>
            public int[] fateFace;
            /// <summary>
            /// fateFace values of the fan's faces saved before doReduction writes, so a rejected
            /// attempt can put them back.
            /// </summary>
            public int[] fateUndo;
            public int centerVertice;
            public int numShared;

            public workerGroup(int numFaces) {
                normals1 = new float[4 * 6];
                normals2 = new float[4 * 6];
                fateFace = new int[numFaces];
                for (int i = 0; i < numFaces; i++) {
                    fateFace[i] = 0;
                }
                fateUndo = new int[8];
                theFaces = new int[8];
                theEdges = new int[8];
                theCenters = new int[8];
                centerVertice = -1;
                numShared = 0;
            }
        }

        // Worker data for each mesh (vertex buffer)
        private class workerMesh {
            /// <summary>
            /// Per-vertex state: 0 undecided, 1 kept, -1 removed. reduceFacesOfMesh later
            /// overwrites each kept entry with the vertex's new number.
            /// </summary>
            public int[] fateVertice;
            public float threshold;

            public workerMesh(int numVertices, double thesholdAngle) {
                fateVertice = new int[numVertices];
                for (int i = 0; i < numVertices; i++) {
                    fateVertice[i] = 0;
                }
                // Stored as a cosine so it can be compared directly with a dot product of unit
                // normals; 30 degrees gives about 0.866, and a smaller dot product means a larger
                // turn.
                threshold = (float)Math.Cos(thesholdAngle * kMathDegreesToRadian);
            }
        }

        /// <summary>
        /// Gathers every triangle that uses centerVertice, then checks that they form a closed
        /// ring. It returns the face count (4, 6 or 8) on success and 0 otherwise, filling
        /// theFaces, theCenters and theEdges. With doSort set, it also orders faces and ring
        /// vertices so that neighbours sit next to each other.
        /// </summary>
        private static int findFaces(MdlGroup theGroup, workerGroup groupWorker, int centerVertice, bool doSort) {
            int numShared = 0;
            int numEdges = 0;

            int i = 0;
            int faceNum = 0;

            // The scan stops after 8 faces; reduceFacesOfGroup only asks about vertices whose use
            // count is 4, 6 or 8.
            while (numShared < 8 && i < theGroup.numIndices) {
                if (theGroup.indiceArray[i] == centerVertice || theGroup.indiceArray[i + 1] == centerVertice || theGroup.indiceArray[i + 2] == centerVertice) {
                    if (numShared == 8) { return 0; }
                    groupWorker.theFaces[numShared] = faceNum;
                    if (theGroup.indiceArray[i] == centerVertice) {
                        groupWorker.theCenters[numShared] = 0;
                    } else if (theGroup.indiceArray[i + 1] == centerVertice) {
                        groupWorker.theCenters[numShared] = 1;
                    } else {
                        groupWorker.theCenters[numShared] = 2;
                    }
                    numShared++;
                    // A triangle that repeats a vertex makes the whole fan unusable.
                    if (theGroup.indiceArray[i] == theGroup.indiceArray[i + 1] || theGroup.indiceArray[i] == theGroup.indiceArray[i + 2] || theGroup.indiceArray[i + 1] == theGroup.indiceArray[i + 2]) { return 0; }
                    // Adds each vertex of this face that is neither the centre nor already
                    // recorded.
                    for (int j = i; j < i + 3; j++) {
                        bool newVertice = true;
                        if (theGroup.indiceArray[j] == centerVertice) {
                            newVertice = false;
                        } else {
                            for (int k = 0; k < numEdges; k++) {
                                if (theGroup.indiceArray[j] == groupWorker.theEdges[k]) {
                                    newVertice = false;
                                }
                            }
                        }
                        if (newVertice) {
                            // A ninth distinct neighbour means the faces cannot be a simple ring.
                            if (numEdges == 8) { return 0; }
                            groupWorker.theEdges[numEdges++] = theGroup.indiceArray[j];
                        }
                    }
                }
                faceNum++;
                i += 3;
            }

            switch (numShared) {
                case 4:
                case 6:
                case 8:
                    // In a closed ring, n faces share exactly n neighbours. An open fan on a
                    // border has one more, for example 4 faces touching 5 vertices, and is
                    // rejected.
                    if (numEdges != numShared) { return 0; }
                    if (!doSort) { return numShared; }

                    // Face 0 stays first, and theEdges[0] and theEdges[1] are its two neighbours
                    // in the order they were met. For each slot j, the loop finds a later face
                    // containing theEdges[j], swaps it into slot j with its centre position, and
                    // moves that face's third vertex into theEdges[j + 1]. The ring is built by
                    // walking around the centre.
                    for (int j = 1; j < numShared - 1; j++) {
                        for (int k = j; k < numShared; k++) {
                            i = (groupWorker.theFaces[k] * 3);
                            if (theGroup.indiceArray[i] == groupWorker.theEdges[j] || theGroup.indiceArray[i + 1] == groupWorker.theEdges[j] || theGroup.indiceArray[i + 2] == groupWorker.theEdges[j]) {
                                int tempInt = groupWorker.theFaces[j];
                                groupWorker.theFaces[j] = groupWorker.theFaces[k];
                                groupWorker.theFaces[k] = tempInt;

                                tempInt = groupWorker.theCenters[j];
                                groupWorker.theCenters[j] = groupWorker.theCenters[k];
                                groupWorker.theCenters[k] = tempInt;

                                // Steps i past the centre and theEdges[j] to reach the face's
                                // remaining vertex. For a face stored as (c, e, x), i moves twice
                                // to x; for (x, c, e) it stays on x.
                                if (theGroup.indiceArray[i] == centerVertice || theGroup.indiceArray[i] == groupWorker.theEdges[j]) {
                                    i += 1;
                                    if (theGroup.indiceArray[i] == centerVertice || theGroup.indiceArray[i] == groupWorker.theEdges[j]) { i += 1; }
                                }

                                int m = j;
                                // The search starts at j because slots below j are already placed;
                                // the vertex found is swapped into j + 1.
                                while (m < numShared && groupWorker.theEdges[m] != theGroup.indiceArray[i]) { m++; }
                                if (m == numShared) { return 0; }
                                tempInt = groupWorker.theEdges[j + 1];
                                groupWorker.theEdges[j + 1] = groupWorker.theEdges[m];
                                groupWorker.theEdges[m] = tempInt;
                                break;
                            }
                        }
                    }
                    return numShared;
            }
            return 0;
        }

        /// <summary>
        /// Replaces the fan around groupWorker.centerVertice with numShared - 2 triangles built
        /// from its ring, using one of two layouts picked by passNum. Each surviving face's new
        /// unit normal is compared against its old one. If any turns too far, the indices and face
        /// states are restored, and pass 0 retries with layout 1. Returns true when a layout was
        /// kept; vertex fates are updated either way.
        /// </summary>
        private static bool doReduction(MdlGroup theGroup, MdlMesh theMesh, workerGroup groupWorker, workerMesh meshWorker, int passNum) {
            bool fakeout = false;
            int i = 0;
            int j = 0;

            // Computes each fan face's unit normal as the normalised cross product of (p2 - p1)
            // and (p3 - p1); slot i is 3 * j.
            for (; j < groupWorker.numShared; j++) {
                int faceIdx = groupWorker.theFaces[j] * 3;
                int p1Idx = theGroup.indiceArray[faceIdx] * 3;
                int p2Idx = theGroup.indiceArray[faceIdx + 1] * 3;
                int p3Idx = theGroup.indiceArray[faceIdx + 2] * 3;
                float wpoint1X = theMesh.locArray[p2Idx] - theMesh.locArray[p1Idx];
                float wpoint1Y = theMesh.locArray[p2Idx + 1] - theMesh.locArray[p1Idx + 1];
                float wpoint1Z = theMesh.locArray[p2Idx + 2] - theMesh.locArray[p1Idx + 2];
                float wpoint2X = theMesh.locArray[p3Idx] - theMesh.locArray[p1Idx];
                float wpoint2Y = theMesh.locArray[p3Idx + 1] - theMesh.locArray[p1Idx + 1];
                float wpoint2Z = theMesh.locArray[p3Idx + 2] - theMesh.locArray[p1Idx + 2];
                groupWorker.normals1[i] = wpoint1Y * wpoint2Z - wpoint1Z * wpoint2Y;
                groupWorker.normals1[i + 1] = wpoint1Z * wpoint2X - wpoint1X * wpoint2Z;
                groupWorker.normals1[i + 2] = wpoint1X * wpoint2Y - wpoint1Y * wpoint2X;
                float dist = (float)(1.0 / Math.Sqrt(groupWorker.normals1[i] * groupWorker.normals1[i] + groupWorker.normals1[i + 1] * groupWorker.normals1[i + 1] + groupWorker.normals1[i + 2] * groupWorker.normals1[i + 2]));
                groupWorker.normals1[i] *= dist;
                groupWorker.normals1[i + 1] *= dist;
                groupWorker.normals1[i + 2] *= dist;
                i += 3;
            }

            // Snapshot taken before any fateFace write below, so the rollback can restore it
            // exactly.
            for (j = 0; j < groupWorker.numShared; j++) {
                groupWorker.fateUndo[j] = groupWorker.fateFace[groupWorker.theFaces[j]];
            }

            // With ring e0..e3, pass 0 turns face 0 into (e0, e1, e2) and face 2 into (e2, e3,
            // e0), splitting the quad along e0-e2 and dropping faces 1 and 3. Pass 1 uses the
            // diagonal e1-e3 instead.
            if (groupWorker.numShared == 4) {
                if (passNum == 0) {
                    theGroup.indiceArray[groupWorker.theFaces[0] * 3 + groupWorker.theCenters[0]] = groupWorker.theEdges[2];
                    groupWorker.fateFace[groupWorker.theFaces[0]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[1]] = -1;
                    theGroup.indiceArray[groupWorker.theFaces[2] * 3 + groupWorker.theCenters[2]] = groupWorker.theEdges[0];
                    groupWorker.fateFace[groupWorker.theFaces[2]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[3]] = -1;
                } else if (passNum == 1) {
                    theGroup.indiceArray[groupWorker.theFaces[0] * 3 + groupWorker.theCenters[0]] = groupWorker.theEdges[3];
                    groupWorker.fateFace[groupWorker.theFaces[0]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[1]] = -1;
                    theGroup.indiceArray[groupWorker.theFaces[2] * 3 + groupWorker.theCenters[2]] = groupWorker.theEdges[1];
                    groupWorker.fateFace[groupWorker.theFaces[2]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[3]] = -1;
                } else {
                    fakeout = true;
                }
            } else if (groupWorker.numShared == 6) {
                // Pass 0 folds faces 0 and 1 onto e3 and faces 3 and 4 onto e0, giving (e0, e1,
                // e3), (e1, e2, e3), (e3, e4, e0) and (e4, e5, e0); faces 2 and 5 are dropped, so
                // 6 faces become 4.
                if (passNum == 0) {
                    theGroup.indiceArray[groupWorker.theFaces[0] * 3 + groupWorker.theCenters[0]] = groupWorker.theEdges[3];
                    groupWorker.fateFace[groupWorker.theFaces[0]] = 1;
                    theGroup.indiceArray[groupWorker.theFaces[1] * 3 + groupWorker.theCenters[1]] = groupWorker.theEdges[3];
                    groupWorker.fateFace[groupWorker.theFaces[1]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[2]] = -1;
                    theGroup.indiceArray[groupWorker.theFaces[3] * 3 + groupWorker.theCenters[3]] = groupWorker.theEdges[0];
                    groupWorker.fateFace[groupWorker.theFaces[3]] = 1;
                    theGroup.indiceArray[groupWorker.theFaces[4] * 3 + groupWorker.theCenters[4]] = groupWorker.theEdges[0];
                    groupWorker.fateFace[groupWorker.theFaces[4]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[5]] = -1;
                } else if (passNum == 1) {
                    // Pass 1 rotates the pattern: faces 0 and 2 use e2 and e0, faces 3 and 5 use
                    // e5 and e3, and faces 1 and 4 are dropped.
                    theGroup.indiceArray[groupWorker.theFaces[0] * 3 + groupWorker.theCenters[0]] = groupWorker.theEdges[2];
                    groupWorker.fateFace[groupWorker.theFaces[0]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[1]] = -1;
                    theGroup.indiceArray[groupWorker.theFaces[2] * 3 + groupWorker.theCenters[2]] = groupWorker.theEdges[0];
                    groupWorker.fateFace[groupWorker.theFaces[2]] = 1;
                    theGroup.indiceArray[groupWorker.theFaces[3] * 3 + groupWorker.theCenters[3]] = groupWorker.theEdges[5];
                    groupWorker.fateFace[groupWorker.theFaces[3]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[4]] = -1;
                    theGroup.indiceArray[groupWorker.theFaces[5] * 3 + groupWorker.theCenters[5]] = groupWorker.theEdges[3];
                    groupWorker.fateFace[groupWorker.theFaces[5]] = 1;
                } else {
                    // Any pass number other than 0 or 1 changes nothing and counts as a rejection.
                    fakeout = true;
                }
            } else {
                // Only a count of 8 reaches here. Pass 0 folds faces 0-2 onto e4 and faces 4-6
                // onto e0 and drops faces 3 and 7, so the octagon is split along e0-e4 into 6
                // triangles.
                if (passNum == 0) {
                    theGroup.indiceArray[groupWorker.theFaces[0] * 3 + groupWorker.theCenters[0]] = groupWorker.theEdges[4];
                    groupWorker.fateFace[groupWorker.theFaces[0]] = 1;
                    theGroup.indiceArray[groupWorker.theFaces[1] * 3 + groupWorker.theCenters[1]] = groupWorker.theEdges[4];
                    groupWorker.fateFace[groupWorker.theFaces[1]] = 1;
                    theGroup.indiceArray[groupWorker.theFaces[2] * 3 + groupWorker.theCenters[2]] = groupWorker.theEdges[4];
                    groupWorker.fateFace[groupWorker.theFaces[2]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[3]] = -1;
                    theGroup.indiceArray[groupWorker.theFaces[4] * 3 + groupWorker.theCenters[4]] = groupWorker.theEdges[0];
                    groupWorker.fateFace[groupWorker.theFaces[4]] = 1;
                    theGroup.indiceArray[groupWorker.theFaces[5] * 3 + groupWorker.theCenters[5]] = groupWorker.theEdges[0];
                    groupWorker.fateFace[groupWorker.theFaces[5]] = 1;
                    theGroup.indiceArray[groupWorker.theFaces[6] * 3 + groupWorker.theCenters[6]] = groupWorker.theEdges[0];
                    groupWorker.fateFace[groupWorker.theFaces[6]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[7]] = -1;
                } else if (passNum == 1) {
                    // Pass 1 drops faces 1 and 5 and folds the rest onto e2, e0, e6 or e4, giving
                    // a different 6-triangle split.
                    theGroup.indiceArray[groupWorker.theFaces[0] * 3 + groupWorker.theCenters[0]] = groupWorker.theEdges[2];
                    groupWorker.fateFace[groupWorker.theFaces[0]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[1]] = -1;
                    theGroup.indiceArray[groupWorker.theFaces[2] * 3 + groupWorker.theCenters[2]] = groupWorker.theEdges[0];
                    groupWorker.fateFace[groupWorker.theFaces[2]] = 1;
                    theGroup.indiceArray[groupWorker.theFaces[3] * 3 + groupWorker.theCenters[3]] = groupWorker.theEdges[0];
                    groupWorker.fateFace[groupWorker.theFaces[3]] = 1;
                    theGroup.indiceArray[groupWorker.theFaces[4] * 3 + groupWorker.theCenters[4]] = groupWorker.theEdges[6];
                    groupWorker.fateFace[groupWorker.theFaces[4]] = 1;
                    groupWorker.fateFace[groupWorker.theFaces[5]] = -1;
                    theGroup.indiceArray[groupWorker.theFaces[6] * 3 + groupWorker.theCenters[6]] = groupWorker.theEdges[4];
                    groupWorker.fateFace[groupWorker.theFaces[6]] = 1;
                    theGroup.indiceArray[groupWorker.theFaces[7] * 3 + groupWorker.theCenters[7]] = groupWorker.theEdges[4];
                    groupWorker.fateFace[groupWorker.theFaces[7]] = 1;
                } else {
                    fakeout = true;
                }
            }

            if (!fakeout) {
                i = 0; j = 0;
                for (; j < groupWorker.numShared; j++) {
                    // Only rewritten faces are checked, but i still advances for dropped ones, so
                    // slot i in normals2 always pairs with the same face's slot in normals1.
                    if (groupWorker.fateFace[groupWorker.theFaces[j]] > 0) {
                        int faceIdx = groupWorker.theFaces[j] * 3;
                        int p1Idx = theGroup.indiceArray[faceIdx] * 3;
                        int p2Idx = theGroup.indiceArray[faceIdx + 1] * 3;
                        int p3Idx = theGroup.indiceArray[faceIdx + 2] * 3;
                        float wpoint1X = theMesh.locArray[p2Idx] - theMesh.locArray[p1Idx];
                        float wpoint1Y = theMesh.locArray[p2Idx + 1] - theMesh.locArray[p1Idx + 1];
                        float wpoint1Z = theMesh.locArray[p2Idx + 2] - theMesh.locArray[p1Idx + 2];
                        float wpoint2X = theMesh.locArray[p3Idx] - theMesh.locArray[p1Idx];
                        float wpoint2Y = theMesh.locArray[p3Idx + 1] - theMesh.locArray[p1Idx + 1];
                        float wpoint2Z = theMesh.locArray[p3Idx + 2] - theMesh.locArray[p1Idx + 2];
                        groupWorker.normals2[i] = wpoint1Y * wpoint2Z - wpoint1Z * wpoint2Y;
                        groupWorker.normals2[i + 1] = wpoint1Z * wpoint2X - wpoint1X * wpoint2Z;
                        groupWorker.normals2[i + 2] = wpoint1X * wpoint2Y - wpoint1Y * wpoint2X;
                        float dist = (float)(1.0 / Math.Sqrt(groupWorker.normals2[i] * groupWorker.normals2[i] + groupWorker.normals2[i + 1] * groupWorker.normals2[i + 1] + groupWorker.normals2[i + 2] * groupWorker.normals2[i + 2]));
                        groupWorker.normals2[i] *= dist;
                        groupWorker.normals2[i + 1] *= dist;
                        groupWorker.normals2[i + 2] *= dist;
                        // For example, with a 30-degree limit, a face whose normal turns 40
                        // degrees gives a dot product of about 0.766, which is below 0.866 and
                        // rejects the layout.
                        if ((groupWorker.normals1[i] * groupWorker.normals2[i] + groupWorker.normals1[i + 1] * groupWorker.normals2[i + 1] + groupWorker.normals1[i + 2] * groupWorker.normals2[i + 2]) < meshWorker.threshold) {
                            fakeout = true;
                            break;
                        }
                    }
                    i += 3;
                }
            }

            // Rollback: writes the centre back into each face's saved slot and restores the face
            // states. The centre is marked kept so the group scan won't choose it again, though a
            // pass 1 retry can still remove it.
            if (fakeout) {
                for (j = 0; j < groupWorker.numShared; j++) {
                    theGroup.indiceArray[groupWorker.theFaces[j] * 3 + groupWorker.theCenters[j]] = groupWorker.centerVertice;
                    groupWorker.fateFace[groupWorker.theFaces[j]] = groupWorker.fateUndo[j];
                }
                meshWorker.fateVertice[groupWorker.centerVertice] = 1;
            } else {
                // The centre is gone, and its ring vertices are pinned as kept. Later centres
                // therefore cannot reuse a ring vertex, whose faces have already changed.
                meshWorker.fateVertice[groupWorker.centerVertice] = -1;
                i = 0;
                for (; i < groupWorker.numShared; i++) {
                    meshWorker.fateVertice[groupWorker.theEdges[i]] = 1;
                }
            }

            // Only pass 0 retries, so there are at most two attempts per centre.
            if (fakeout && passNum == 0) {
                fakeout = doReduction(theGroup, theMesh, groupWorker, meshWorker, 1);
            }

            return !fakeout;
        }

        /// <summary>
        /// Repeatedly finds an undecided vertex with a closed fan and tries to reduce it. It then
        /// marks every other vertex the group uses as kept, and rebuilds indiceArray and
        /// smoothGroupArray without the dropped faces. Vertex fates are written into meshWorker for
        /// reduceFacesOfMesh to merge.
        /// </summary>
        private static void reduceFacesOfGroup(MdlGroup theGroup, MdlMesh theMesh, workerMesh meshWorker) {
            // Fewer than 4 triangles cannot hold a 4-face ring, so every vertex used is simply
            // kept.
            if (theGroup.numIndices < (3 * 4)) {
                for (int m = 0; m < theGroup.numIndices; m++) {
                    if (meshWorker.fateVertice[theGroup.indiceArray[m]] == 0) {
                        meshWorker.fateVertice[theGroup.indiceArray[m]] = 1;
                    }
                }
                return;
            }
            int numFaces = theGroup.numIndices / 3;
            int numVertices = theMesh.numLocs / 3;
            int i;
            int j;
            int k;

            // build counts and range
            workerGroup groupWorker = new workerGroup(numFaces);
            int minVerticeGroup = numVertices;
            int maxVerticeGroup = 0;
            // Counts how often each vertex appears in this group, which equals the number of faces
            // using it when no triangle repeats an index. The counts are never updated, and they
            // stay correct for undecided vertices because only reduced centres and their ring
            // vertices appear in changed faces, and neither is undecided afterwards.
            int[] vertNumFaces = new int[numVertices];
            for (k = 0; k < numVertices; k++) {
                vertNumFaces[k] = 0;
            }
            j = 0;
            while (j < theGroup.numIndices) {
                int val = theGroup.indiceArray[j];
                vertNumFaces[val] = vertNumFaces[val] + 1;
                if (val < minVerticeGroup) { minVerticeGroup = val; }
                // maxVerticeGroup is one past the highest index used, so the scan below runs over
                // [min, max).
                if (val >= maxVerticeGroup) { maxVerticeGroup = val + 1; }
                j += 1;
            }

            bool tryAgain = true;
            // Fans of 6 are tried first, then 4, then 8; once the scan moves to a new size it
            // never returns to an earlier one.
            int numSharedFind = 6;
            int startVertice = minVerticeGroup;

            while (tryAgain) {
                tryAgain = false;

                groupWorker.centerVertice = -1;
                // The fan is only tested here; the ordered version is built once a centre is
                // chosen.
                for (j = startVertice; j < maxVerticeGroup; j++) {
                    bool ok = false;
                    if (meshWorker.fateVertice[j] == 0) {
                        if (vertNumFaces[j] == numSharedFind) {
                            groupWorker.numShared = findFaces(theGroup, groupWorker, j, false);
                            ok = (groupWorker.numShared != 0);
                        }
                    }
                    if (ok) {
                        groupWorker.centerVertice = j;
                        // The next scan resumes after this vertex instead of rescanning from the
                        // start.
                        startVertice = j + 1;
                        break;
                    }
                }

                // No candidate of this size was left, so the scan restarts at the lowest vertex
                // with the next size. After 8 it stops, because tryAgain stays false.
                if (groupWorker.centerVertice < 0) {
                    if (numSharedFind == 6) {
                        startVertice = minVerticeGroup;
                        numSharedFind = 4;
                        tryAgain = true;
                    } else if (numSharedFind == 4) {
                        startVertice = minVerticeGroup;
                        numSharedFind = 8;
                        tryAgain = true;
                    }
                }

                groupWorker.numShared = 0;
                if (groupWorker.centerVertice >= 0) {
                    tryAgain = true;
                    groupWorker.numShared = findFaces(theGroup, groupWorker, groupWorker.centerVertice, true);
                    // A fan that passed the unsorted check but fails sorting is marked kept so it
                    // is never picked again.
                    if (groupWorker.numShared == 0) {
                        meshWorker.fateVertice[groupWorker.centerVertice] = 1;
                    }
                }

                // The result is not needed here, since doReduction already marks the centre either
                // kept or removed.
                if (groupWorker.numShared != 0) {
                    doReduction(theGroup, theMesh, groupWorker, meshWorker, 0);
                }
            }

            // Vertices that were never centres or ring members are kept.
            for (j = 0; j < theGroup.numIndices; j++) {
                if (meshWorker.fateVertice[theGroup.indiceArray[j]] == 0) {
                    meshWorker.fateVertice[theGroup.indiceArray[j]] = 1;
                }
            }

            // Each dropped face removes 3 indices; for example 20 faces with 4 dropped leave 48
            // indices.
            int numIndices = theGroup.numIndices;
            for (i = 0; i < numFaces; i++) {
                if (groupWorker.fateFace[i] < 0) { numIndices -= 3; }
            }
            int[] newIndiceArray = new int[numIndices];
            int[] newSmoothGroupArray = null;
            if (theGroup.smoothGroupArray != null) {
                newSmoothGroupArray = new int[numIndices];
            }
            numIndices = 0; j = 0;
            // j walks the old index array in steps of 3 while numIndices fills the new one;
            // smoothing values follow their indices slot for slot.
            for (i = 0; i < numFaces; i++) {
                if (groupWorker.fateFace[i] >= 0) {
                    if (newSmoothGroupArray != null) {
                        newSmoothGroupArray[numIndices] = theGroup.smoothGroupArray[j];
                        newSmoothGroupArray[numIndices + 1] = theGroup.smoothGroupArray[j + 1];
                        newSmoothGroupArray[numIndices + 2] = theGroup.smoothGroupArray[j + 2];
                    }
                    newIndiceArray[numIndices++] = theGroup.indiceArray[j];
                    newIndiceArray[numIndices++] = theGroup.indiceArray[j + 1];
                    newIndiceArray[numIndices++] = theGroup.indiceArray[j + 2];
                }
                j += 3;
            }
            theGroup.numIndices = numIndices;
            theGroup.indiceArray = newIndiceArray;
            newIndiceArray = null;
            if (newSmoothGroupArray != null) {
                theGroup.smoothGroupArray = newSmoothGroupArray;
                newSmoothGroupArray = null;
            }

            groupWorker = null;
            vertNumFaces = null;
        }

        /// <summary>
        /// Reduces every group that draws on meshIndex, merges their vertex decisions, and compacts
        /// the mesh's position, normal, tangent, UV, bone and smoothing arrays to the kept
        /// vertices. It then renumbers those groups' indices to match.
        /// </summary>
        public static void reduceFacesOfMesh(MdlModel theModel, int meshIndex, double thesholdAngle) {
            MdlMesh theMesh = theModel.meshArray[meshIndex];
            // Fewer than 6 vertices (18 floats) leave nothing worth reducing.
            if (theMesh.numLocs < (3 * 6)) {
                return;
            }
            int i;
            int j;

            int numVertices = theMesh.numLocs / 3;
            workerMesh meshWorker = new workerMesh(numVertices, thesholdAngle);

            workerMesh newMeshWorker = null;
            bool gotSomething = false;

            for (i = 0; i < theModel.numGroups; i++) {
                MdlGroup theGroup = theModel.groupArray[i];

                if (theGroup.meshIndex == meshIndex) {
                    // Groups after the first get their own fate array, starting from 0, so one
                    // group's decisions do not steer another's search; the results are merged
                    // below.
                    if (gotSomething) {
                        if (newMeshWorker == null) {
                            newMeshWorker = new workerMesh(numVertices, thesholdAngle);
                        } else {
                            for (j = 0; j < numVertices; j++) {
                                newMeshWorker.fateVertice[j] = 0;
                            }
                        }
                        reduceFacesOfGroup(theGroup, theMesh, newMeshWorker);
                        j = 0;
                        // A vertex any group keeps is kept. A removal only takes effect where the
                        // vertex is still undecided, meaning no group merged earlier used it. For
                        // example, first 1 and then -1 stays 1, and first -1 and then 1 becomes 1.
                        for (; j < numVertices; j++) {
                            if (newMeshWorker.fateVertice[j] > 0) {
                                meshWorker.fateVertice[j] = 1;
                            } else if (newMeshWorker.fateVertice[j] < 0 && meshWorker.fateVertice[j] == 0) {
                                meshWorker.fateVertice[j] = -1;
                            }
                        }
                    } else {
                        reduceFacesOfGroup(theGroup, theMesh, meshWorker);
                    }
                    gotSomething = true;
                }
            }

            if (newMeshWorker != null) { newMeshWorker = null; }

            // Only vertices marked kept (above 0) survive; undecided and removed vertices are
            // dropped alike.
            int numLocs = 0;
            for (i = 0; i < numVertices; i++) {
                if (meshWorker.fateVertice[i] > 0) { numLocs++; }
            }

            float[] newLocArray = new float[numLocs * 3];
            int newlocidx = 0;
            float[] newNormalArray = null;
            // Arrays are built only for attributes the mesh has, sized by the number of kept
            // vertices times the attribute's stride.
            if (theMesh.numNormals != 0) {
                newNormalArray = new float[numLocs * 3];
            }
            int newnorx = 0;
            float[] newTangentArray = null;
            if (theMesh.numTangents != 0) {
                newTangentArray = new float[numLocs * 4];
            }
            int newtanidx = 0;
            float[] newUVArray = null;
            if (theMesh.numUVs != 0) {
                newUVArray = new float[numLocs * 2];
            }
            int newuvx = 0;
            int[] newBoneIndexArray = null;
            if (theMesh.numBoneIndexes != 0) {
                newBoneIndexArray = new int[numLocs * 4];
            }
            int newbidx = 0;
            float[] newBoneWeightArray = null;
            if (theMesh.numBoneWeights != 0) {
                newBoneWeightArray = new float[numLocs * 4];
            }
            int newbwx = 0;
            int[] newSmoothArray = null;
            if (theMesh.numSmooths != 0) {
                newSmoothArray = new int[numLocs];
            }
            int newsmox = 0;
            int locidx = 0;
            int norx = 0;
            int tanidx = 0;
            int uvx = 0;
            int bidx = 0;
            int bwx = 0;
            int smox = 0;
            int newVertex = 0;
            // The source offsets advance for every vertex, kept or not. Each attribute has its own
            // stride: 3 for positions and normals, 2 for UVs, 4 for tangents and bone data, and 1 for smooth
            // values.
            for (i = 0; i < numVertices; i++) {
                if (meshWorker.fateVertice[i] > 0) {
                    newLocArray[newlocidx++] = theMesh.locArray[locidx];
                    newLocArray[newlocidx++] = theMesh.locArray[locidx + 1];
                    newLocArray[newlocidx++] = theMesh.locArray[locidx + 2];
                    if (theMesh.numNormals != 0) {
                        // Normals share locidx because they use the same stride of 3 as positions.
                        newNormalArray[newnorx++] = theMesh.normalArray[locidx];
                        newNormalArray[newnorx++] = theMesh.normalArray[locidx + 1];
                        newNormalArray[newnorx++] = theMesh.normalArray[locidx + 2];
                    }
                    if (theMesh.numTangents != 0) {
                        newTangentArray[newtanidx++] = theMesh.tangentArray[tanidx];
                        newTangentArray[newtanidx++] = theMesh.tangentArray[tanidx + 1];
                        newTangentArray[newtanidx++] = theMesh.tangentArray[tanidx + 2];
                        newTangentArray[newtanidx++] = theMesh.tangentArray[tanidx + 3];
                    }
                    if (theMesh.numUVs != 0) {
                        newUVArray[newuvx++] = theMesh.uvArray[uvx];
                        newUVArray[newuvx++] = theMesh.uvArray[uvx + 1];
                    }
                    if (theMesh.numBoneIndexes != 0) {
                        newBoneIndexArray[newbidx++] = theMesh.boneIndexArray[bidx];
                        newBoneIndexArray[newbidx++] = theMesh.boneIndexArray[bidx + 1];
                        newBoneIndexArray[newbidx++] = theMesh.boneIndexArray[bidx + 2];
                        newBoneIndexArray[newbidx++] = theMesh.boneIndexArray[bidx + 3];
                    }
                    if (theMesh.numBoneWeights != 0) {
                        // Bone weights reuse bidx, since they have the same stride of 4 as bone
                        // indices.
                        newBoneWeightArray[newbwx++] = theMesh.boneWeightArray[bidx];
                        newBoneWeightArray[newbwx++] = theMesh.boneWeightArray[bidx + 1];
                        newBoneWeightArray[newbwx++] = theMesh.boneWeightArray[bidx + 2];
                        newBoneWeightArray[newbwx++] = theMesh.boneWeightArray[bidx + 3];
                    }
                    if (theMesh.numSmooths != 0) {
                        newSmoothArray[newsmox++] = theMesh.smoothArray[smox];
                    }
                    // The fate array becomes an old-to-new index map. For example, fates [1, -1,
                    // 1, 1] become [0, -1, 1, 2].
                    meshWorker.fateVertice[i] = newVertex++;
                }
                uvx += 2;
                locidx += 3;
                tanidx += 4;
                bidx += 4;
                smox += 1;
            }

            theMesh.locArray = newLocArray;
            newLocArray = null;
            // Counts are element counts, not vertex counts; 10 kept vertices give numLocs 30 and
            // numUVs 20.
            theMesh.numLocs = newlocidx;
            if (theMesh.numNormals != 0) {
                theMesh.normalArray = newNormalArray;
                newNormalArray = null;
                theMesh.numNormals = newnorx;
            }
            if (theMesh.numTangents != 0) {
                theMesh.tangentArray = newTangentArray;
                newTangentArray = null;
                theMesh.numTangents = newtanidx;
            }
            if (theMesh.numUVs != 0) {
                theMesh.uvArray = newUVArray;
                newUVArray = null;
                theMesh.numUVs = newuvx;
            }
            if (theMesh.numBoneIndexes != 0) {
                theMesh.boneIndexArray = newBoneIndexArray;
                newBoneIndexArray = null;
                theMesh.numBoneIndexes = newbidx;
            }
            if (theMesh.numBoneWeights != 0) {
                theMesh.boneWeightArray = newBoneWeightArray;
                newBoneWeightArray = null;
                theMesh.numBoneWeights = newbwx;
            }
            if (theMesh.numSmooths != 0) {
                theMesh.smoothArray = newSmoothArray;
                newSmoothArray = null;
                theMesh.numSmooths = newsmox;
            }

            // Rewrites indices in place through the map. Surviving faces should only name vertices
            // that some group kept, because each reduced centre's faces were either rewritten or
            // dropped.
            for (i = 0; i < theModel.numGroups; i++) {
                MdlGroup theGroup = theModel.groupArray[i];
                if (theGroup.meshIndex == meshIndex) {
                    int[] newIndiceArray = theGroup.indiceArray;

                    for (j = 0; j < theGroup.numIndices; j++) {
                        newIndiceArray[j] = meshWorker.fateVertice[newIndiceArray[j]];
                    }
                }
            }

            meshWorker = null;
        }

        /// <summary>
        /// Runs reduceFacesOfMesh for each mesh in turn with the same angle limit in degrees.
        /// </summary>
        public static void reduceFacesOfModel(MdlModel theModel, double thesholdAngle) {
            for (int i = 0; i < theModel.numMeshes; i++) {
                reduceFacesOfMesh(theModel, i, thesholdAngle);
            }
        }
    }
}
