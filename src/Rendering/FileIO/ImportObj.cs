/*
 * Loads a Wavefront OBJ model, plus any MTL material libraries it names, into an MdlModel.
 * beginLoadingObj hands taskParseObjData to MyFile.beginLoadingText. That method normalizes
 * whitespace, splits the text into lines and walks them as alternating mesh ranges (v/vt/vn lines)
 * and group ranges (f lines). Each range is read twice: analyzeMesh or analyzeGroup counts entries
 * and allocates arrays, then parseLines fills them, using the same count fields as write cursors.
 * An mtllib line starts beginLoadingMtl, and that task is waited on before group material names
 * are turned into material indices and the caller's callback runs.
 */
using System;
using System.Linq;
using System.Globalization;
using Rendering.Platform;
using Rendering.Model;

namespace Rendering.FileIO
{
    /// <summary>
    /// Instance fields carry state between the passes and the callbacks, so one instance serves one
    /// load at a time; calling beginLoadingObj again overwrites the fields of any load still
    /// running.
    /// </summary>
    public class ImportObj
    {
        /// <summary>
        /// Scratch buffer reused for each v, vt or vn line; at most three values are ever parsed
        /// into it.
        /// </summary>
        private float[] floatArray = new float[4];

        /// <summary>
        /// Faces with more vertices than this are cut to their first 64 corners, both when counting
        /// in analyzeGroup and when filling in parseLines, so the two passes stay consistent.
        /// </summary>
        private const int maxIndicesPerFace = 64;
        /// <summary>
        /// Per-face scratch for location, UV and normal indices, overwritten by every f line before
        /// it is triangulated.
        /// </summary>
        private int[] indiceLArray = new int[maxIndicesPerFace];
        private int[] indiceTArray = new int[maxIndicesPerFace];
        private int[] indiceNArray = new int[maxIndicesPerFace];

        /// <summary>
        /// Starts with no pending OBJ or MTL work and not busy, so getState reports false until a
        /// load begins.
        /// </summary>
        public ImportObj()
        {
            taskPostProcessObj = null;
            taskModelObj = null;
            taskFileObj = null;

            isBusyObj = false;

            taskPostProcessMtl = null;
            taskModelMtl = null;
            taskFileMtl = null;
            taskInstanceMtl = null;
        }

        /// <summary>
        /// Parses tokens 1..numTokens into values[0..numTokens-1], skipping token 0 (the keyword);
        /// text that does not parse as an invariant-culture float becomes 0, e.g. "v 1.5 abc 2"
        /// gives 1.5, 0, 2.
        /// </summary>
        private static void parseTokensFloat(string[] tokenArray, int numTokens, float[] values)
        {
            for (int x = 0; x < numTokens; x++)
            {
                if (!float.TryParse(tokenArray[x + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out values[x]))
                {
                    values[x] = 0;
                }
            }
        }

        /// <summary>
        /// Replaces each group's pending material name with the index of the matching material, and
        /// does nothing for a null model.
        /// </summary>
        private static void findMaterialIndexes(MdlModel theModel)
        {
            if (theModel == null)
            {
                return;
            }

            for (int y = 0; y < theModel.numGroups; y++)
            {
                MdlGroup theGroup = theModel.groupArray[y];
                if (theGroup.materialName != null)
                {
                    // Searches from the last material backwards, so with duplicate names the
                    // latest one wins: materials [A, B, A] and group A give index 2. If no name
                    // matches, the loop stops at -1 and that becomes the group's index.
                    theGroup.materialIndex = theModel.numMaterials - 1;
                    while (
                        (theGroup.materialIndex >= 0) &&
                        (
                            (theModel.materialArray[theGroup.materialIndex].materialName == null) ||
                            !theModel.materialArray[theGroup.materialIndex].materialName.Equals(theGroup.materialName)
                        )
                    )
                    {
                        theGroup.materialIndex--;
                    }
                    // Clearing the name means a later call skips this group and keeps the index
                    // already found.
                    theGroup.materialName = null;
                }
            }
        }

        /// <summary>
        /// Decodes the corners of one f line into indices from 0 within the current mesh. A corner
        /// may be "p", "p/t", "p//n" or "p/t/n". A missing t or n copies p, and text that fails to
        /// parse becomes 0. Negative values count back from the end of the mesh data parsed so far.
        /// Positive values are rebased by the file-wide starting index of this mesh.
        /// </summary>
        private void parseTokensIndices(string[] tokenArray, int numTokens, int[] location, int[] texCoord, int[] normal, MdlGroup theGroup, MdlMesh theMesh)
        {
            for (int x = 0; x < numTokens; x++)
            {
                // With a slash, Split keeps empty parts, so "3//7" gives ["3", "", "7"] and the
                // empty UV part falls through to copying the location index.
                if (tokenArray[x + 1].Contains("/"))
                {
                    string[] indexSplit = tokenArray[x + 1].Split('/');

                    if (!int.TryParse(indexSplit[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out location[x]))
                    {
                        location[x] = 0;
                    }

                    if (indexSplit.Length > 1 && indexSplit[1].Length > 0)
                    {
                        if (!int.TryParse(indexSplit[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out texCoord[x]))
                        {
                            texCoord[x] = 0;
                        }
                        else if (texCoord[x] != location[x])
                        {
                            // Compared before rebasing: a UV index that differs from its location
                            // index marks the group as needing its own UV index array.
                            uniqueTexCoords = true;
                        }
                    }
                    else
                    {
                        texCoord[x] = location[x];
                    }

                    if (indexSplit.Length > 2 && indexSplit[2].Length > 0)
                    {
                        if (!int.TryParse(indexSplit[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out normal[x]))
                        {
                            normal[x] = 0;
                        }
                        else if (normal[x] != location[x])
                        {
                            // Same test for normals: "5/5/9" sets this flag because 9 differs from
                            // 5.
                            uniqueNormals = true;
                        }
                    }
                    else
                    {
                        normal[x] = location[x];
                    }
                }
                else
                {
                    // Bare form such as "f 1 2 3": the one index serves for location, UV and
                    // normal.
                    if (!int.TryParse(tokenArray[x + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out location[x]))
                    {
                        location[x] = 0;
                    }
                    texCoord[x] = location[x];
                    normal[x] = location[x];
                }
                //indices in obj file are relative to whole mesh. We need relative to vertex array.
                if (location[x] < 0)
                {
                    // During the group pass the mesh counts hold every value already read, so with
                    // 8 locations (numLocs 24), -1 becomes 7, the last vertex.
                    location[x] += theMesh.numLocs / 3;
                }
                else
                {
                    // OBJ numbering starts at 1 and runs across the whole file; with meshStartLoc
                    // 9 (an earlier mesh had 8 vertices), index 9 becomes 0 here.
                    location[x] -= meshStartLoc;
                }

                if (texCoord[x] < 0)
                {
                    texCoord[x] += theMesh.numUVs / 2;
                }
                else
                {
                    texCoord[x] -= meshStartTexCoord;
                }

                if (normal[x] < 0)
                {
                    normal[x] += theMesh.numNormals / 3;
                }
                else
                {
                    normal[x] -= meshStartNormal;
                }
            }
        }

        /// <summary>
        /// First pass over a mesh range. It adds the value counts of v, vt and vn lines to the mesh
        /// totals, stops at the first f or l line (next state group) or at the end of the lines
        /// (endOfFile), and allocates arrays of exactly those sizes. It returns the index of the
        /// line where it stopped.
        /// </summary>
        private int analyzeMesh(MdlMesh theMesh, string[] lineArray, int numLines, int parseStart)
        {
            int lineLoc = parseStart;

            nextParse = parseType.inProgress;
            while (nextParse == parseType.inProgress)
            {
                int numSpaces;

                if (lineArray[lineLoc].StartsWith("v ")) //location
                {
                    // After normalization every line has single spaces, so the space count equals
                    // the value count: "v 1 2 3" has 3 spaces. Extra values beyond three are
                    // dropped, as parseLines also drops them.
                    numSpaces = (lineArray[lineLoc].Length - lineArray[lineLoc].Replace(" ", "").Length);
                    if (numSpaces > 3)
                    {
                        numSpaces = 3;
                    }
                    theMesh.numLocs += numSpaces;
                }
                else if (lineArray[lineLoc].StartsWith("vt ")) //texture
                {
                    numSpaces = (lineArray[lineLoc].Length - lineArray[lineLoc].Replace(" ", "").Length);
                    // UVs keep at most two values, so "vt 0.5 0.5 0" counts 2.
                    if (numSpaces > 2)
                    {
                        numSpaces = 2;
                    }
                    theMesh.numUVs += numSpaces;
                }
                else if (lineArray[lineLoc].StartsWith("vn ")) //normal
                {
                    numSpaces = (lineArray[lineLoc].Length - lineArray[lineLoc].Replace(" ", "").Length);
                    if (numSpaces > 3)
                    {
                        numSpaces = 3;
                    }
                    theMesh.numNormals += numSpaces;
                }
                else if (lineArray[lineLoc].StartsWith("f ")) //triangles
                {
                    // The first face ends the mesh range; this line is not consumed and becomes
                    // the first line of the group range.
                    nextParse = parseType.group;
                }
                else if (lineArray[lineLoc].StartsWith("l ")) //lines
                {
                    // An l line also switches to group parsing, although analyzeGroup and
                    // parseLines add no indices for l lines.
                    nextParse = parseType.group;
                }


                // The line index only advances while still in progress, so the returned value
                // points at the line that caused the switch.
                if (nextParse == parseType.inProgress)
                {
                    lineLoc++;
                    if (lineLoc >= numLines)
                    {
                        nextParse = parseType.endOfFile;
                    }
                }
            }
            // An array is allocated only for a nonzero count, so a mesh without UVs or normals
            // leaves that array as it was.
            if (theMesh.numLocs > 0)
            {
                theMesh.locArray = new float[theMesh.numLocs];
            }
            if (theMesh.numUVs > 0)
            {
                theMesh.uvArray = new float[theMesh.numUVs];
            }
            if (theMesh.numNormals > 0)
            {
                theMesh.normalArray = new float[theMesh.numNormals];
            }

            return lineLoc;
        }

        /// <summary>
        /// First pass over a group range. It counts triangle indices for f lines and stops at the
        /// next v, vt or vn line (next state mesh). It also stops at the first f line after a g or
        /// usemtl line that follows faces (next state group). It then allocates the four per-index
        /// arrays and returns the stopping line.
        /// </summary>
        private int analyzeGroup(MdlGroup theGroup, string[] lineArray, int numLines, int parseStart)
        {
            int lineLoc = parseStart;
            bool nextGroup = false;

            nextParse = parseType.inProgress;
            while (nextParse == parseType.inProgress)
            {
                if (lineArray[lineLoc].StartsWith("f ")) //triangle faces
                {
                    // A g or usemtl line after this group already has faces does not end the range
                    // at once; it ends at the next face. The g or usemtl line thus stays in this
                    // range, and parseLines records its name before the next group is created.
                    if (nextGroup)
                    {
                        nextParse = parseType.group;
                    }
                    else
                    {
                        int numSpaces = (lineArray[lineLoc].Length - lineArray[lineLoc].Replace(" ", "").Length);
                        if (numSpaces > maxIndicesPerFace)
                        {
                            numSpaces = maxIndicesPerFace;
                        }
                        // A face with n corners has n spaces and becomes n-2 triangles, so "f 1 2
                        // 3 4" adds (4-2)*3 = 6 indices.
                        theGroup.numIndices += (numSpaces - 2) * 3;
                    }
                }
                else if (lineArray[lineLoc].StartsWith("v ")) //end of mesh
                {
                    nextParse = parseType.mesh;
                }
                else if (lineArray[lineLoc].StartsWith("vt ")) //end of mesh
                {
                    nextParse = parseType.mesh;
                }
                else if (lineArray[lineLoc].StartsWith("vn ")) //end of mesh
                {
                    nextParse = parseType.mesh;
                }
                else if (lineArray[lineLoc].StartsWith("g ") && theGroup.numIndices > 0)
                {
                    // A g line before any face of this group only renames it through parseLines
                    // and does not split it.
                    nextGroup = true;
                }
                else if (lineArray[lineLoc].StartsWith("usemtl ") && theGroup.numIndices > 0)
                {
                    nextGroup = true;
                }


                if (nextParse == parseType.inProgress)
                {
                    lineLoc++;
                    if (lineLoc >= numLines)
                    {
                        nextParse = parseType.endOfFile;
                    }
                }
            }
            // smoothGroupArray is sized like the index arrays because parseLines stores the
            // smoothing group for every index.
            if (theGroup.numIndices > 0)
            {
                theGroup.indicesLocs = new int[theGroup.numIndices];
                theGroup.indicesUVs = new int[theGroup.numIndices];
                theGroup.indicesNormals = new int[theGroup.numIndices];
                theGroup.smoothGroupArray = new int[theGroup.numIndices];
            }

            return lineLoc;
        }


        /// <summary>
        /// Second pass: fills the arrays allocated by the analyze methods for lines
        /// parseStart..parseEnd-1. It always writes into the last mesh and last group of the model
        /// and appends at their count fields, which the caller reset to 0. It also records g, s and
        /// usemtl values in fields for the next group, and starts loading any mtllib file.
        /// </summary>
        private void parseLines(MdlModel theModel, string[] lineArray, int parseStart, int parseEnd)
        {
            MdlMesh theMesh = null;
            MdlGroup theGroup = null;

            // The caller has just added the mesh or group for this range, so the last entry of
            // each array is the one being filled.
            if (theModel.numMeshes > 0)
            {
                theMesh = theModel.meshArray[theModel.numMeshes - 1];
            }
            if (theModel.numGroups > 0)
            {
                theGroup = theModel.groupArray[theModel.numGroups - 1];
            }
            for (int lineLoc = parseStart; lineLoc < parseEnd; lineLoc++)
            {
                string[] componentAray = lineArray[lineLoc].Split(' ');
                // Token count minus the keyword; this equals the space count used by the first
                // pass, so writes stay inside the allocated arrays.
                int numComponents = componentAray.Length - 1;
                if (lineArray[lineLoc].StartsWith("v ") && theMesh != null) //location
                {
                    if (numComponents > 3)
                    {
                        numComponents = 3;
                    }
                    parseTokensFloat(componentAray, numComponents, floatArray);
                    for (int x = 0; x < numComponents; x++)
                    {
                        // numLocs is the write cursor here and ends equal to the total counted by
                        // analyzeMesh.
                        theMesh.locArray[theMesh.numLocs++] = floatArray[x];
                    }
                }
                else if (lineArray[lineLoc].StartsWith("vt ") && theMesh != null) //texture
                {
                    if (numComponents > 2)
                    {
                        numComponents = 2;
                    }
                    parseTokensFloat(componentAray, numComponents, floatArray);
                    for (int x = 0; x < numComponents; x++)
                    {
                        theMesh.uvArray[theMesh.numUVs++] = floatArray[x];
                    }
                }
                else if (lineArray[lineLoc].StartsWith("vn ") && theMesh != null) //normal
                {
                    if (numComponents > 3)
                    {
                        numComponents = 3;
                    }
                    parseTokensFloat(componentAray, numComponents, floatArray);
                    for (int x = 0; x < numComponents; x++)
                    {
                        theMesh.normalArray[theMesh.numNormals++] = floatArray[x];
                    }
                }
                else if (lineArray[lineLoc].StartsWith("f ") && theGroup != null) //triangles
                {
                    if (numComponents > maxIndicesPerFace)
                    {
                        numComponents = maxIndicesPerFace;
                    }
                    // theMesh is passed for the negative-index case, which uses the counts of the
                    // mesh filled so far.
                    parseTokensIndices(componentAray, numComponents, indiceLArray, indiceTArray, indiceNArray, theGroup, theMesh);
                    //convert from triangle fan to triangle list
                    for (int x = 0; x < numComponents; x++)
                    {
                        theGroup.indicesLocs[theGroup.numIndices] = indiceLArray[x];
                        theGroup.indicesUVs[theGroup.numIndices] = indiceTArray[x];
                        theGroup.indicesNormals[theGroup.numIndices] = indiceNArray[x];
                        theGroup.smoothGroupArray[theGroup.numIndices] = smoothingGroup;
                        theGroup.numIndices++;
                        // Fan to list: corners 0, 1 and 2 are written as-is, then each later
                        // corner x adds itself, corner 0 and corner x-1. A quad 0,1,2,3 becomes
                        // 0,1,2 then 3,0,2, the same winding as the fan triangle 0,2,3.
                        if (x >= 3)
                        {
                            theGroup.indicesLocs[theGroup.numIndices] = indiceLArray[0];
                            theGroup.indicesUVs[theGroup.numIndices] = indiceTArray[0];
                            theGroup.indicesNormals[theGroup.numIndices] = indiceNArray[0];
                            theGroup.smoothGroupArray[theGroup.numIndices] = smoothingGroup;
                            theGroup.numIndices++;

                            theGroup.indicesLocs[theGroup.numIndices] = indiceLArray[x - 1];
                            theGroup.indicesUVs[theGroup.numIndices] = indiceTArray[x - 1];
                            theGroup.indicesNormals[theGroup.numIndices] = indiceNArray[x - 1];
                            theGroup.smoothGroupArray[theGroup.numIndices] = smoothingGroup;
                            theGroup.numIndices++;
                        }
                    }
                }
                else if (lineArray[lineLoc].StartsWith("g ")) //group name
                {
                    // Stored in a field rather than on the current group; taskParseObjData copies
                    // it to the next group it creates.
                    groupName = lineArray[lineLoc].Substring(2);
                }
                else if (lineArray[lineLoc].StartsWith("s ")) //smoothing group
                {
                    // "off" maps to 0, a number to itself, and anything else to -1, the value a
                    // load starts with; every later face index is tagged with it.
                    string faceValue = lineArray[lineLoc].Substring(2);
                    if (faceValue.ToLower().Equals("off"))
                    {
                        smoothingGroup = 0;
                    }
                    else if (!int.TryParse(faceValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out smoothingGroup))
                    {
                        smoothingGroup = -1;
                    }

                }
                else if (lineArray[lineLoc].StartsWith("usemtl ")) //material name
                {
                    // Like groupName, this applies to the next group created, and
                    // findMaterialIndexes turns it into an index at the end of the load.
                    materialName = lineArray[lineLoc].Substring(7);
                }
                else if (lineArray[lineLoc].StartsWith("mtllib ")) //material file
                {
                    string matFileName = lineArray[lineLoc].Substring(7);
                    // Runs the MTL load with no callback; its task is stored in taskInstanceMtl
                    // and waited on near the end of taskParseObjData.
                    this.beginLoadingMtl(null, theModel.filePath, matFileName, theModel);
                }

            }
        }

        /// <summary>
        /// State passed between the analyze methods and taskParseObjData: which kind of range comes
        /// next, or that the lines are used up.
        /// </summary>
        private enum parseType
        {
            inProgress,
            mesh,
            group,
            endOfFile
        }
        /// <summary>
        /// Written by each analyze method and read by taskParseObjData's main loop to choose the
        /// next range.
        /// </summary>
        private parseType nextParse;

        /// <summary>
        /// 1-based file-wide index of the first location, UV and normal of the current mesh, used
        /// to rebase positive face indices.
        /// </summary>
        private int meshStartLoc;
        private int meshStartTexCoord;
        private int meshStartNormal;
        /// <summary>
        /// Reset before each group and set by parseTokensIndices when a corner's UV or normal index
        /// differs from its location index.
        /// </summary>
        private bool uniqueTexCoords;
        private bool uniqueNormals;

        /// <summary>
        /// Values carried from parseLines to the next group created; reset at the start of each OBJ
        /// parse.
        /// </summary>
        private string groupName;
        private string materialName;
        private int smoothingGroup;

        /// <summary>
        /// Parses the loaded OBJ text into taskModelObj, then disposes the file, waits for any MTL
        /// task, resolves material indices and runs the caller's callback. If the file, its text or
        /// the model is missing, the parse is skipped, but the cleanup and callback steps still
        /// run.
        /// </summary>
        private void taskParseObjData()
        {
            if ((taskFileObj != null) && (taskFileObj.fileText != null) && (taskModelObj != null))
            {
                // Normalization lets the parser test plain prefixes like "v " and count values by
                // counting spaces.
                string theText = taskFileObj.fileText.Replace("\r\n", "\n");
                theText = theText.Replace("\t", " ");
                string lastText;
                // Each Replace pass halves runs of spaces; the loop repeats until the length stops
                // shrinking, so "a    b" needs two passes to reach "a b".
                do
                {
                    lastText = theText;
                    theText = lastText.Replace("  ", " ");
                }
                while (theText.Length < lastText.Length);
                lastText = null;
                // Trims the single space left at line ends and starts; a line of only spaces
                // becomes empty and matches no prefix.
                theText = theText.Replace(" \n", "\n");
                theText = theText.Replace("\n ", "\n");
                // A bare "g" line gets a name so that it still matches the "g " prefix checks.
                theText = theText.Replace("\ng\n", "\ng no-name\n");


                // "\n"[0] is the newline character, giving the Split(char) overload.
                string[] lineArray = theText.Split("\n"[0]);
                int numLines = lineArray.Length;
                theText = null;

                int lineLoc = 0;

                MdlMesh theMesh = null;
                MdlGroup theGroup = null;
                int newMeshIdx = -1;
                int newGroupIdx;

                groupName = null;
                materialName = null;
                smoothingGroup = -1;

                // OBJ indices start at 1, so a first-mesh index of 1 rebases to 0.
                meshStartLoc = 1;
                meshStartTexCoord = 1;
                meshStartNormal = 1;

                // The first range is always treated as a mesh, so a mesh exists before any group
                // and newMeshIdx is set before a group uses it.
                nextParse = parseType.mesh;
                while ((nextParse != parseType.endOfFile) && (lineLoc < numLines))
                {
                    int parseEnd;
                    if (nextParse == parseType.mesh)
                    {
                        // Advances the bases by the previous mesh's vertex, UV and normal counts:
                        // after an 8-vertex mesh, meshStartLoc goes from 1 to 9.
                        if (theMesh != null)
                        {
                            meshStartLoc += theMesh.numLocs / 3;
                            meshStartTexCoord += theMesh.numUVs / 2;
                            meshStartNormal += theMesh.numNormals / 3;
                        }
                        newMeshIdx = taskModelObj.addEmptyMesh();
                        theMesh = taskModelObj.meshArray[newMeshIdx];
                        parseEnd = analyzeMesh(theMesh, lineArray, numLines, lineLoc);
                        // The counts were needed to size the arrays; resetting them lets
                        // parseLines use them as write cursors, and it ends with the same totals.
                        theMesh.numLocs = 0;
                        theMesh.numUVs = 0;
                        theMesh.numNormals = 0;

                        //pass2
                        parseLines(taskModelObj, lineArray, lineLoc, parseEnd);

                        lineLoc = parseEnd;
                    }
                    else if (nextParse == parseType.group)
                    {
                        newGroupIdx = taskModelObj.addEmptyGroup();
                        theGroup = taskModelObj.groupArray[newGroupIdx];

                        // These fields hold the values parseLines read in earlier ranges, so a
                        // usemtl just before the faces applies to this group.
                        theGroup.groupName = groupName;
                        theGroup.materialName = materialName;
                        theGroup.meshIndex = newMeshIdx;

                        uniqueTexCoords = uniqueNormals = false;
                        parseEnd = analyzeGroup(theGroup, lineArray, numLines, lineLoc);
                        // Zeroed after allocation so parseLines can fill from index 0.
                        theGroup.numIndices = 0;

                        //pass2
                        parseLines(taskModelObj, lineArray, lineLoc, parseEnd);

                        lineLoc = parseEnd;
                        // When every corner repeated its location index for both UV and normal,
                        // the separate UV and normal index arrays are dropped and the group keeps
                        // only indicesLocs.
                        if(!uniqueTexCoords && !uniqueNormals)
                        {
                            if(theGroup.indicesUVs != null)
                            {
                                theGroup.indicesUVs = null;
                            }
                            if(theGroup.indicesNormals != null)
                            {
                                theGroup.indicesNormals = null;
                            }
                        }
                    }
                }
            }

            if (taskFileObj != null)
            {
                taskFileObj.dispose();
                taskFileObj = null;
            }

            // Waits for the MTL load started by an mtllib line, so the model's material list is
            // complete before names are matched below.
            if (taskInstanceMtl != null)
            {
                taskInstanceMtl.waitTask();
                taskInstanceMtl.dispose();
                taskInstanceMtl = null;
            }
            if (taskModelObj != null)
            {
                // New geometry was added, so the model's bounds are marked stale.
                taskModelObj.boundsAreUpToDate = false;
                ImportObj.findMaterialIndexes(taskModelObj);
                taskModelObj = null;
            }

            // The caller's callback is handed to MyTask.invokeTask only after all model updates
            // above are done.
            if (taskPostProcessObj != null)
            {
                MyTask.invokeTask(taskPostProcessObj);
                taskPostProcessObj = null;
            }

            // Cleared last, so getState reports busy until the model and materials are final.
            isBusyObj = false;
        }

        /// <summary>
        /// State for one OBJ load, shared between beginLoadingObj and taskParseObjData, which
        /// clears it when finished.
        /// </summary>
        Action taskPostProcessObj;
        MdlModel taskModelObj;
        MyFile taskFileObj;
        bool isBusyObj;

        /// <summary>
        /// Starts an asynchronous OBJ load into theModel, with postProcess run once parsing ends;
        /// getState returns true until then.
        /// </summary>
        public void beginLoadingObj(Action postProcess, string pathName, string fileName, MdlModel theModel)
        {
            // Clears MTL state from any earlier load so taskParseObjData does not wait on or
            // dispose a stale material task.
            taskPostProcessMtl = null;
            taskModelMtl = null;
            taskFileMtl = null;
            taskInstanceMtl = null;
            isBusyObj = true;

            taskPostProcessObj = postProcess;
            taskModelObj = theModel;

            taskFileObj = new MyFile(pathName, fileName);
            if (taskFileObj != null)
            {
                // taskParseObjData is the routine MyFile runs with the loaded text.
                taskFileObj.beginLoadingText(taskParseObjData, true);
            }
            else
            {
                // On this path the callback still runs and busy state is cleared, so callers
                // watching getState see the load finish.
                if (taskPostProcessObj!=null)
                { 
                    MyTask.invokeTask(taskPostProcessObj);
                }
                taskPostProcessObj = null;
                taskModelObj = null;
                isBusyObj = false;
            }
        }

        /// <summary>
        /// Appends one new material per newmtl line in the loaded MTL text to taskModelMtl, sets
        /// each one's textures and properties from the lines after it, then disposes the file and
        /// runs the MTL callback. Text is normalized as in taskParseObjData.
        /// </summary>
        private void taskParseMtlData()
        {
            if ((taskFileMtl != null) && (taskFileMtl.fileText != null) && (taskModelMtl != null))
            {
                string theText = taskFileMtl.fileText.Replace("\r\n", "\n");
                theText = theText.Replace("\t", " ");
                string lastText;
                do
                {
                    lastText = theText;
                    theText = lastText.Replace("  ", " ");
                }
                while (theText.Length < lastText.Length);
                lastText = null;
                theText = theText.Replace(" \n", "\n");
                theText = theText.Replace("\n ", "\n");


                string[] lineArray = theText.Split("\n"[0]);
                int numLines = lineArray.Length;
                theText = null;

                float[] componentArray = new float[4];

                int lineLoc;


                //figure out how many new materials
                int numMatToAdd = 0;
                // Counting first lets the material array grow once to its final size.
                for (lineLoc = 0; lineLoc < numLines; lineLoc++)
                {
                    if (lineArray[lineLoc].StartsWith("newmtl "))
                    {
                        numMatToAdd++;
                    }
                }


                //add in the new materials
                Rendering.Model.MdlModel theModel = taskModelMtl;
                // Starts at the last existing material; each newmtl line moves to the next slot,
                // so the first new material lands right after the old ones.
                int matLoc = theModel.numMaterials - 1;
                // Builds a larger array with the existing materials copied over and fresh
                // MdlMaterial objects appended; numMaterials is raised as each one is added.
                MdlMaterial[] tempMaterial = new MdlMaterial[theModel.numMaterials + numMatToAdd];
                for (lineLoc = 0; lineLoc < theModel.numMaterials; lineLoc++)
                {
                    tempMaterial[lineLoc] = theModel.materialArray[lineLoc];
                }
                for (lineLoc = 0; lineLoc < numMatToAdd; lineLoc++)
                {
                    tempMaterial[theModel.numMaterials++] = new MdlMaterial();
                }

                theModel.materialArray = tempMaterial;

                MdlMaterial theMaterial = null;
                for (lineLoc = 0; lineLoc < numLines; lineLoc++)
                {
                    mtlTag tag = mtlTag.none;
                    if (lineArray[lineLoc].StartsWith("newmtl "))
                    {
                        // Lines after this newmtl, up to the next one, apply to this material.
                        matLoc++;
                        theMaterial = theModel.materialArray[matLoc];
                        theMaterial.materialName = lineArray[lineLoc].Substring(7);
                    }
                    else if (lineArray[lineLoc].StartsWith("map_Kd "))
                    {
                        // The substring length matches the prefix, "map_Kd " being 7 characters;
                        // the path is taken relative to the model's filePath.
                        theMaterial.setTexture(MdlMaterial.MdlMapType.diffuse, theModel.filePath, lineArray[lineLoc].Substring(7));
                    }
                    else if (lineArray[lineLoc].StartsWith("map_Ks "))
                    {
                        theMaterial.setTexture(MdlMaterial.MdlMapType.specular, theModel.filePath, lineArray[lineLoc].Substring(7));
                    }
                    else if (lineArray[lineLoc].StartsWith("map_Ns "))
                    {
                        theMaterial.setTexture(MdlMaterial.MdlMapType.shininess, theModel.filePath, lineArray[lineLoc].Substring(7));
                    }
                    else if (lineArray[lineLoc].StartsWith("map_Normal ") || lineArray[lineLoc].StartsWith("map_normal "))
                    {
                        // "map_Normal " is 11 characters; map_Bump below also feeds the normals
                        // slot with its 9-character prefix.
                        theMaterial.setTexture(MdlMaterial.MdlMapType.normals, theModel.filePath, lineArray[lineLoc].Substring(11));
                    }
                    else if (lineArray[lineLoc].StartsWith("map_Bump ") || lineArray[lineLoc].StartsWith("map_bump "))
                    {
                        theMaterial.setTexture(MdlMaterial.MdlMapType.normals, theModel.filePath, lineArray[lineLoc].Substring(9));
                    }
                    else if (lineArray[lineLoc].StartsWith("illum "))
                    {
                        // Numeric tags are only recorded here; their values are parsed once below,
                        // after the chain.
                        tag = mtlTag.illum;
                    }
                    else if (lineArray[lineLoc].StartsWith("d ")  || lineArray[lineLoc].StartsWith("tr ") )
                    {
                        tag = mtlTag.translucence;
                    }
                    else if (lineArray[lineLoc].StartsWith("Ns "))
                    {
                        tag = mtlTag.shininess;
                    }
                    else if (lineArray[lineLoc].StartsWith("Ka "))
                    {
                        tag = mtlTag.colorAmbient;
                    }
                    else if (lineArray[lineLoc].StartsWith("Kd "))
                    {
                        tag = mtlTag.colorDiffuse;
                    }
                    else if (lineArray[lineLoc].StartsWith("Ks "))
                    {
                        tag = mtlTag.colorSpecular;
                    }
                    else if (lineArray[lineLoc].StartsWith("Ke "))
                    {
                        tag = mtlTag.colorEmmision;
                    }


                    if (tag != mtlTag.none)
                    {
                        // Illum and alpha take one value and colors and shininess up to three;
                        // fewer values leave the rest of the material's array unchanged.
                        string[] componentAray = lineArray[lineLoc].Split(' ');
                        int numComponents = componentAray.Length - 1;
                        if ((tag == mtlTag.illum) || (tag == mtlTag.translucence))
                        {
                            if (numComponents > 1)
                            {
                                numComponents = 1;
                            }
                        }
                        else
                        {
                            if (numComponents > 3)
                            {
                                numComponents = 3;
                            }
                        }
                        for (int x = 0; x < numComponents; x++)
                        {
                            // Unparseable values become 0, as in parseTokensFloat.
                            if (!float.TryParse(componentAray[x + 1], NumberStyles.Float, CultureInfo.InvariantCulture, out componentArray[x]))
                            {
                                componentArray[x] = 0;
                            }
                        }

                        for (int x = 0; x < numComponents; x++)
                        {
                            if(tag == mtlTag.illum)
                            {
                                // The float is truncated to int before the enum cast, so "illum 2"
                                // and "illum 2.9" both give value 2.
                                theMaterial.materialIllumination = (MdlMaterial.mdlIllum)(int)componentArray[x];
                            }
                            else if(tag == mtlTag.translucence)
                            {
                                // Both d and tr write their value into materialAlpha as-is.
                                theMaterial.materialAlpha = componentArray[x];
                            }
                            else if (tag == mtlTag.shininess)
                            {
                                // Scaled by 0.128, so Ns 1000 becomes 128 and Ns 250 becomes 32.
                                theMaterial.materialShininess = componentArray[x] * 0.128f;
                            }
                            else if (tag == mtlTag.colorAmbient)
                            {
                                // Component x goes to slot x, so "Ka 0.1 0.2 0.3" fills slots 0 to
                                // 2.
                                theMaterial.materialAmbient[x] = componentArray[x];
                            }
                            else if (tag == mtlTag.colorDiffuse)
                            {
                                theMaterial.materialDiffuse[x] = componentArray[x];
                            }
                            else if (tag == mtlTag.colorSpecular)
                            {
                                theMaterial.materialSpecular[x] = componentArray[x];
                            }
                            else if (tag == mtlTag.colorEmmision)
                            {
                                theMaterial.materialEmission[x] = componentArray[x];
                            }
                        }
                        componentAray = null;
                    }
                }
                lineArray = null;
                componentArray = null;
            }
            // The file is released whether or not parsing ran.
            if (taskFileMtl != null)
            {
                taskFileMtl.dispose();
                taskFileMtl = null;
            }

            // Callback for the MTL load itself; null when the load was started from an mtllib
            // line.
            if (taskPostProcessMtl != null)
            {
                MyTask.invokeTask(taskPostProcessMtl);
                taskPostProcessMtl = null;
            }

        }

        /// <summary>
        /// Kinds of numeric MTL lines; none means the line needs no value parsing.
        /// </summary>
        enum mtlTag
        {
            none,
            illum,
            translucence,
            shininess,
            colorAmbient,
            colorDiffuse,
            colorSpecular,
            colorEmmision
        }

        /// <summary>
        /// State for one MTL load; taskInstanceMtl is the handle taskParseObjData waits on.
        /// </summary>
        Action taskPostProcessMtl;
        MdlModel taskModelMtl;
        MyFile taskFileMtl;
        MyTask taskInstanceMtl;

        /// <summary>
        /// Starts loading an MTL file for theModel and keeps the returned task so an OBJ parse in
        /// progress can wait for it.
        /// </summary>
        public void beginLoadingMtl(Action postProcess, string pathName, string fileName, MdlModel theModel)
        {
            taskPostProcessMtl = postProcess;
            taskModelMtl = theModel;

            taskFileMtl = new MyFile(pathName, fileName);
            if (taskFileMtl != null)
            {
                // newTaskLoadingText returns the task running taskParseMtlData, stored so the OBJ
                // parse can wait for it and dispose it.
                taskInstanceMtl = taskFileMtl.newTaskLoadingText(taskParseMtlData, true);
            }
            else
            {
                // The MTL callback still runs on this path so callers are told the load ended.
                if (taskPostProcessMtl!=null)
                { 
                    MyTask.invokeTask(taskPostProcessMtl);
                }
                taskPostProcessMtl = null;
                taskModelObj = null;
            }
        }

        /// <summary>
        /// Holds nothing to release; file and task handles are disposed in the parse methods.
        /// </summary>
        public void dispose()
        {

        }
        /// <summary>
        /// True from beginLoadingObj until taskParseObjData has finished its last step.
        /// </summary>
        public bool getState()
        {
            return isBusyObj;
        }
    }
}
