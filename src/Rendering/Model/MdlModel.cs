/*
 * Holds a renderable model as three parallel arrays: meshes with vertex data, materials, and
 * groups, where each group points into the mesh and material arrays by index and carries its own
 * vertex indices. Loading starts in loadModel, which picks a loader by file suffix; asynchronous
 * loaders call back into postProcessImport, and the caller polls getState until the load is no
 * longer busy and setReadyState has been called, after which prepareForRender hands the data to
 * the platform. Editing methods such as mergeMeshes, mergeGroups, splitMeshesByGroup and
 * mergeModel rebuild these arrays and must keep every group's meshIndex and materialIndex pointing
 * at the right entry. The same tagged text format is written by fileWrite and read back by
 * fileRead, which re-links groups to meshes and materials by name.
 */
using Rendering.Core;
using Rendering.FileIO;
using Rendering.Mathe;
using Rendering.Platform;
using Rendering.Shapes;
using System;

namespace Rendering.Model
{
    /// <summary>
    /// Owns its mesh, material and group arrays. Each method that resizes them builds a new array
    /// of exactly the new size and updates the matching count, so numMeshes, numMaterials and
    /// numGroups can be used as loop bounds.
    /// </summary>
    public class MdlModel
    {
        /// <summary>
        /// Tag values for the top-level model block and its material, mesh, group and skeleton
        /// children. fileWrite emits them, and fileRead, fileLoad and postProcessImport compare
        /// readTag against them.
        /// </summary>
        private static int kTagStartModel = FileReader.tagToInt("M");
        private static int kTagStartMaterial = FileReader.tagToInt("m");
        private static int kTagStartMesh = FileReader.tagToInt("v");
        private static int kTagStartGroup = FileReader.tagToInt("g");
        private static int kTagStartSkeleton = FileReader.tagToInt("s");
        /// <summary>
        /// Static, so it is shared by every MdlModel. prepareForRender sets it when any model
        /// reaches readyToRender, and refreshNeeded clears it.
        /// </summary>
        private static bool modelBecameReady = false;

        /// <summary>
        /// Lifecycle read through getState. busy lasts while an asynchronous loader runs, notReady
        /// lasts until setReadyState has been called, readyToPrepare means prepareForRender will
        /// upload, and readyToRender means it has. This class never sets failed; setReadyState only
        /// turns failed back into notReady.
        /// </summary>
        public enum MdlState
        {
            busy, notReady, readyToPrepare, readyToRender, failed
        }

        // Vertex roles of MTSplitFaces: source corners, marked split centres, other split points.
        public enum SplitVertice { kCORNER, kUSED, kUNUSED }

        private MdlState currentState;
        /// <summary>
        /// Optional callback stored by loadModel. postProcessImport runs it through
        /// MyTask.invokeModelTask with this model and taskSkeleton.
        /// </summary>
        private Action<MdlModel, MdlSkeleton> taskPostProcess;
        /// <summary>
        /// Set by setReadyState and cleared only by the constructor. While it is true, getState
        /// promotes notReady to readyToPrepare, so a later load that finishes also moves straight
        /// to readyToPrepare.
        /// </summary>
        private bool readyToFinishSetup;

        // in-thread temporary data
        private MyFile taskFile;
        /// <summary>
        /// Skeleton given to loadModel. postProcessImport passes it to fileRead and to the
        /// post-process callback.
        /// </summary>
        private MdlSkeleton taskSkeleton;
        /// <summary>
        /// Each importer field is non-null only while a load of that format is in flight. getState
        /// disposes and clears the importer once its own getState reports false. daeImporter is
        /// only held for the duration of the synchronous call in loadModel.
        /// </summary>
        private ImportObj objImporter;
        private ImportDae daeImporter;
        private ImportMesh meshImporter;
        private ImportPmx pmxImporter;
        private ImportPmd pmdImporter;

        /// <summary>
        /// Starts as an empty notReady model with no arrays, zero bounds marked stale, and no
        /// pending load.
        /// </summary>
        public MdlModel()
        {
            currentState = MdlState.notReady;
            taskPostProcess = null;
            readyToFinishSetup = false;

            filePath = null;

            numMeshes = 0;
            meshArray = null;

            numMaterials = 0;
            materialArray = null;

            numGroups = 0;
            groupArray = null;

            shaderParameter1 = 0.0f;
            shaderParameter2 = 0.0f;
            shaderParameter3 = 0.0f;
            shaderParameter4 = 0.0f;

            minX = maxX = minY = maxY = minZ = maxZ = 0.0;
            boundsAreUpToDate = false;
            keepData = false;
            wireframeEnabled = false;
            waitForTextures = false;
            waitingForTextures = false;

            taskFile = null;
            taskSkeleton = null;
            objImporter = null;
            daeImporter = null;
            meshImporter = null;
            pmxImporter = null;
            pmdImporter = null;
        }

        /// <summary>
        /// Completion callback handed to every asynchronous loader started in loadModel. For a .txt
        /// load, taskFile is set: its text is parsed as the tagged model format and the file is
        /// released. For the other loaders taskFile is null, so parsing is skipped and only the
        /// shared finishing steps run.
        /// </summary>
        private void postProcessImport()
        {
            bool decodeFile = false;
            if (taskFile != null)
            {
                decodeFile = true;
                MyString txtOfFile = null;

                // The text is moved into a MyString before taskFile is disposed, because the
                // FileReader works from that MyString and not from the file.
                if (!taskFile.textIsEmpty())
                {
                    txtOfFile = new MyString();
                    txtOfFile.theString = taskFile.fileText;
                }

                taskFile.dispose();
                taskFile = null;
                if (txtOfFile != null)
                {
                    FileReader dataReader = new FileReader(txtOfFile);
                    // Only top-level blocks tagged kTagStartModel are parsed by fileRead. Any
                    // other top-level tag is passed to skipScopeOfTag so that its contents are not
                    // read as model tags.
                    while (dataReader.readNextTag())
                    {
                        if (dataReader.readTag == kTagStartModel)
                        {
                            fileRead(dataReader, taskSkeleton);
                        }
                        else
                        {
                            dataReader.skipScopeOfTag();
                        }
                    }
                    dataReader.dispose();
                    dataReader = null;
                    txtOfFile.dispose();
                    txtOfFile = null;
                }
            }

            // Runs on every path through this callback, whether or not a .txt file was decoded.
            // With forceSort false, each mesh's sortMesh decides for itself whether to sort.
            sortMeshesToSingleIndice(false);
            if (taskPostProcess != null)
            {
                // The callback runs after sorting, so it sees the sorted meshes.
                MyTask.invokeModelTask(taskPostProcess, this, taskSkeleton);
            }
            // Wireframe indices are built after the callback, so any groups the callback adds or
            // changes get them as well.
            if (wireframeEnabled)
            {
                for (int groupIndex = 0; groupIndex < numGroups; groupIndex++)
                {
                    groupArray[groupIndex].createWireframeIndices();
                }
            }

            // Only the .txt path changes state here. The other loaders leave the model busy, and
            // getState moves it to notReady when it polls their importer.
            if (decodeFile)
            {
                currentState = MdlState.notReady;
            }
        }

        /// <summary>
        /// Read-and-clear. It returns true once after any model has reached readyToRender since the
        /// previous call, and a second call returns false unless another model became ready in
        /// between.
        /// </summary>
        public static bool refreshNeeded()
        {
            bool returnState = modelBecameReady;
            modelBecameReady = false;
            return returnState;
        }

        /// <summary>
        /// Set to the pathName passed to loadModel. fileLoad, mergeModel, mergeCopy and newCopy
        /// leave it unchanged.
        /// </summary>
        public string filePath;

        /// <summary>
        /// Mesh data is stored as flat float arrays. addShape shows the layout: numLocs and
        /// numNormals count three floats per vertex, numTangents four and numUVs two, so numLocs /
        /// 3 is the vertex count.
        /// </summary>
        public int numMeshes;
        public MdlMesh[] meshArray;

        public int numMaterials;
        public MdlMaterial[] materialArray;

        /// <summary>
        /// A group refers to a mesh and a material by index, with negative values meaning none
        /// (hence the &gt;= 0 checks throughout), and its indiceArray indexes vertices of its mesh.
        /// </summary>
        public int numGroups;
        public MdlGroup[] groupArray;

        public float shaderParameter1;
        public float shaderParameter2;
        public float shaderParameter3;
        public float shaderParameter4;

        /// <summary>
        /// Full teardown, materials included.
        /// </summary>
        public void dispose()
        {
            reset(false);
        }
        /// <summary>
        /// Releases the platform buffers through CoreRender first, then disposes the groups, the
        /// meshes and, unless preserveMaterials is set, the materials. The counts are zeroed so the
        /// add methods can refill the model. currentState, bounds and flags are left as they are.
        /// </summary>
        public void reset(bool preserveMaterials)
        {
            CoreRender.disposeModelBuffers(this);
            int index;
            if (numGroups != 0)
            {
                for (index = 0; index < numGroups; index++)
                {
                    groupArray[index].dispose();
                    groupArray[index] = null;
                }
                groupArray = null;
                numGroups = 0;
            }
            if (numMeshes != 0)
            {
                for (index = 0; index < numMeshes; index++)
                {
                    meshArray[index].dispose();
                    meshArray[index] = null;
                }
                meshArray = null;
                numMeshes = 0;
            }

            if (!preserveMaterials && numMaterials != 0)
            {
                for (index = 0; index < numMaterials; index++)
                {
                    materialArray[index].dispose();
                    materialArray[index] = null;
                }
                materialArray = null;
                numMaterials = 0;
            }
        }
        /// <summary>
        /// Returns false at once while the flag is clear. Otherwise it clears the flag and asks the
        /// material of each enabled group with a material, setting the flag again on the first
        /// material that still waits. Materials used only by disabled groups, or by no group at
        /// all, are not consulted. Once a call returns false, later calls return false without
        /// checking until something sets waitingForTextures again.
        /// </summary>
        public bool isWaitingForTextures()
        {
            if (!waitingForTextures)
            {
                return false;
            }

            // set it to false so the materials can change it to true if needed
            waitingForTextures = false;
            for (int groupIndex = 0; groupIndex < numGroups; groupIndex++)
            {
                MdlGroup theGroup = groupArray[groupIndex];
                if (!theGroup.disabled
                    && theGroup.materialIndex >= 0
                    && materialArray[theGroup.materialIndex].isWaitingForTextures()
                    )
                {
                    waitingForTextures = true;
                    return waitingForTextures;
                }
            }

            return waitingForTextures;
        }

        /// <summary>
        /// Polls loader progress before reporting the state. While busy, any importer whose
        /// getState returns false is treated as finished: it is disposed and cleared, and the model
        /// becomes notReady. Then notReady turns into readyToPrepare if setReadyState has been
        /// called. Repeated polling therefore walks busy, then notReady, then readyToPrepare with
        /// no other calls needed.
        /// </summary>
        public MdlState getState()
        {
            if (currentState == MdlState.busy)
            {
                // check importers to see if they finished
                if (objImporter != null)
                {
                    if (!objImporter.getState())
                    {
                        objImporter.dispose();
                        objImporter = null;
                        currentState = MdlState.notReady;
                    }
                }
                if (meshImporter != null)
                {
                    if (!meshImporter.getState())
                    {
                        meshImporter.dispose();
                        meshImporter = null;
                        currentState = MdlState.notReady;
                    }
                }
                if (pmxImporter != null)
                {
                    if (!pmxImporter.getState())
                    {
                        pmxImporter.dispose();
                        pmxImporter = null;
                        currentState = MdlState.notReady;
                    }
                }
                if (pmdImporter != null)
                {
                    if (!pmdImporter.getState())
                    {
                        pmdImporter.dispose();
                        pmdImporter = null;
                        currentState = MdlState.notReady;
                    }
                }
            }

            if (currentState == MdlState.notReady && readyToFinishSetup)
            {
                currentState = MdlState.readyToPrepare;
            }
            return currentState;
        }
        /// <summary>
        /// A model that is already readyToRender or failed drops back to notReady so that the next
        /// prepareForRender uploads again, for example after its geometry was edited. The getState
        /// call at the end promotes notReady straight to readyToPrepare, while a busy model stays
        /// busy until its loader is polled as finished.
        /// </summary>
        public void setReadyState()
        {
            if (currentState == MdlState.readyToRender || currentState == MdlState.failed)
            {
                currentState = MdlState.notReady;
            }
            readyToFinishSetup = true;
            getState();
        }

        /// <summary>
        /// Forwards to every material, whether or not any group uses it.
        /// </summary>
        public void requestTextures()
        {
            for (int i = 0; i < numMaterials; i++)
            {
                materialArray[i].requestTextures();
            }
        }

        /// <summary>
        /// Does nothing unless getState reports readyToPrepare, so it can be called repeatedly and
        /// only the first eligible call does the work. Tangents are created before the platform
        /// upload, and only for normal-mapped meshes that lack them, because the upload takes the
        /// mesh data as it stands at that point.
        /// </summary>
        public void prepareForRender()
        {
            if (getState() == MdlState.readyToPrepare)
            {
                createTangents(true);
                CoreRender.prepareModelViaPlatform(this);
                currentState = MdlState.readyToRender;
                MdlModel.modelBecameReady = true;
            }
        }
        /// <summary>
        /// The render overloads forward to CoreRender. The one-argument form passes a null
        /// skeleton.
        /// </summary>
        public void render(CoreRender renderEngine, MdlSkeleton skeleton, CoreRender.CoreRenderMode renderMode)
        {
            renderEngine.renderModel(skeleton, this, renderMode);
        }
        public void render(CoreRender renderEngine, MdlSkeleton skeleton)
        {
            renderEngine.renderModel(skeleton, this);
        }
        public void render(CoreRender renderEngine)
        {
            renderEngine.renderModel(null, this);
        }
        /// <summary>
        /// groupIndex is passed through without any range check here.
        /// </summary>
        public void renderGroup(CoreRender renderEngine, MdlSkeleton skeleton, int groupIndex, CoreRender.CoreRenderMode renderMode)
        {
            renderEngine.renderGroup(skeleton, this, groupIndex, renderMode);
        }
        public void renderGroup(CoreRender renderEngine, MdlSkeleton skeleton, int groupIndex)
        {
            renderEngine.renderGroup(skeleton, this, groupIndex);
        }

        /// <summary>
        /// Picks a loader from the lowercased suffix of fileName. .txt, .obj, .mesh or .mesh.ascii,
        /// .pmx and .pmd start an asynchronous load that ends in postProcessImport, and they set
        /// the state to busy. .dae loads through ImportDae inside this call and leaves the state
        /// unchanged. Any other suffix only stores the callback, the skeleton and the path.
        /// </summary>
        public void loadModel(Action<MdlModel, MdlSkeleton> postProcess, string pathName, string fileName, MdlSkeleton skeleton)
        {
            taskPostProcess = postProcess;
            taskSkeleton = skeleton;
            filePath = pathName;

            string ext = fileName.ToLower();
            if (ext.EndsWith(".txt"))
            {
                // Text loads do not use an importer object, so postProcessImport recognises this
                // path by taskFile being non-null.
                taskFile = new MyFile(pathName, fileName);
                taskFile.beginLoadingText(postProcessImport, true);
                currentState = MdlState.busy;
            }
            else if (ext.EndsWith(".obj"))
            {
                objImporter = new ImportObj();
                objImporter.beginLoadingObj(postProcessImport, pathName, fileName, this);
                currentState = MdlState.busy;
            }
            else if (ext.EndsWith(".dae"))
            {
                daeImporter = new ImportDae();
                daeImporter.loadDaeFile(pathName, fileName, this);
                daeImporter = null;
            }
            else if (ext.EndsWith(".mesh") || ext.EndsWith(".mesh.ascii"))
            {
                meshImporter = new ImportMesh();
                meshImporter.beginLoading(postProcessImport, pathName, fileName, this, skeleton);
                currentState = MdlState.busy;
            }
            else if (ext.EndsWith(".pmx"))
            {
                pmxImporter = new ImportPmx();
                pmxImporter.beginLoading(postProcessImport, pathName, fileName, this, skeleton);
                currentState = MdlState.busy;
            }
            else if (ext.EndsWith(".pmd"))
            {
                pmdImporter = new ImportPmd();
                pmdImporter.beginLoading(postProcessImport, pathName, fileName, this, skeleton);
                currentState = MdlState.busy;
            }
        }
        /// <summary>
        /// Same as the overload above, with no post-process callback.
        /// </summary>
        public void loadModel(string pathName, string fileName, MdlSkeleton skeleton)
        {
            loadModel(null, pathName, fileName, skeleton);
        }
        /// <summary>
        /// Writes the model through ExportObj; this model is not changed here.
        /// </summary>
        public void saveObjFile(string pathName, string fileName)
        {
            ExportObj objSaver = new ExportObj();
            objSaver.saveObjFile(pathName, fileName, this);
        }

        /// <summary>
        /// Grows materialArray by exactly one slot, moving the old references across, so each call
        /// copies the whole array. Passing null adds a default MdlMaterial. The returned index
        /// equals the old count; for example, with 3 materials the new one is at index 2 after
        /// numMaterials becomes 4.
        /// </summary>
        public int addMaterial(MdlMaterial theMaterial)
        {
            // resize array
            MdlMaterial[] newArray = new MdlMaterial[numMaterials + 1];
            int index;
            for (index = 0; index < numMaterials; index++)
            {
                newArray[index] = materialArray[index];
                materialArray[index] = null;
            }
            materialArray = newArray;
            newArray = null;

            // add new entry
            if (theMaterial == null)
            {
                materialArray[numMaterials] = new MdlMaterial();
            }
            else
            {
                materialArray[numMaterials] = theMaterial;
            }
            numMaterials++;
            return numMaterials - 1;
        }
        /// <summary>
        /// Appends a default material and returns its index.
        /// </summary>
        public int addNewMaterial()
        {
            return addMaterial(null);
        }
        /// <summary>
        /// Same one-slot growth as addMaterial. A null mesh is replaced by an empty MdlMesh, and
        /// the returned index is numMeshes - 1.
        /// </summary>
        public int addMesh(MdlMesh theMesh)
        {
            // resize array
            MdlMesh[] newArray = new MdlMesh[numMeshes + 1];
            int index;
            for (index = 0; index < numMeshes; index++)
            {
                newArray[index] = meshArray[index];
                meshArray[index] = null;
            }
            meshArray = newArray;
            newArray = null;

            // add new entry
            if (theMesh == null)
            {
                meshArray[numMeshes] = new MdlMesh();
            }
            else
            {
                meshArray[numMeshes] = theMesh;
            }
            numMeshes++;
            return numMeshes - 1;
        }
        /// <summary>
        /// Appends an empty mesh and returns its index.
        /// </summary>
        public int addEmptyMesh()
        {
            return addMesh(null);
        }
        /// <summary>
        /// Same one-slot growth as addMaterial. A null group is replaced by a new MdlGroup, whose
        /// mesh and material indices are then set by the caller.
        /// </summary>
        public int addGroup(MdlGroup theGroup)
        {
            // resize array
            MdlGroup[] newArray = new MdlGroup[numGroups + 1];
            int index;
            for (index = 0; index < numGroups; index++)
            {
                newArray[index] = groupArray[index];
                groupArray[index] = null;
            }
            groupArray = newArray;
            newArray = null;

            // add new entry
            if (theGroup == null)
            {
                groupArray[numGroups] = new MdlGroup();
            }
            else
            {
                groupArray[numGroups] = theGroup;
            }
            numGroups++;
            return numGroups - 1;
        }
        /// <summary>
        /// Appends an empty group and returns its index.
        /// </summary>
        public int addEmptyGroup()
        {
            return addGroup(null);
        }

        /// <summary>
        /// Calls transferSmoothingGroups before asking each mesh to merge, and sums the counts the
        /// meshes return. All meshes are re-sorted with forceSort only when something merged and
        /// autoSort is set; on two bools the non-short-circuit &amp; gives the same result as
        /// &amp;&amp;.
        /// </summary>
        public int mergeSimilarVertices(float minDeltaLoc, float minDeltaNormal, float minDeltaUV, bool autoSort)
        {
            transferSmoothingGroups();
            int total = 0;
            for (int meshIndex = 0; meshIndex < numMeshes; meshIndex++)
            {
                total += meshArray[meshIndex].mergeSimilarVertices(
                    minDeltaLoc, minDeltaNormal, minDeltaUV);
            }
            if (total != 0 & autoSort)
            {
                sortMeshesToSingleIndice(true);
            }
            return total;
        }
        /// <summary>
        /// Each mesh receives the model and its own index, so sortMesh can reach the groups that
        /// point at that mesh.
        /// </summary>
        public void sortMeshesToSingleIndice(bool forceSort)
        {
            for (int sorting = 0; sorting < numMeshes; sorting++)
            {
                meshArray[sorting].sortMesh(this, sorting, forceSort);
            }
        }
        /// <summary>
        /// The limit is 65535 * 3 floats, which is 65535 vertices of three floats each. j is
        /// advanced only when the current mesh is within the limit, so after splitMesh the same
        /// slot is tested again. The loop ends only once every mesh, including any that splitMesh
        /// adds, has numLocs at or below the limit.
        /// </summary>
        public void splitMeshesTo16Bit()
        {
            int maxCount = 65535 * 3;
            int j;
            for (j = 0; j < numMeshes;)
            {
                if (meshArray[j].numLocs > maxCount)
                {
                    meshArray[j].splitMesh(this, j);
                }
                else
                {
                    j++;
                }
            }
        }
        /// <summary>
        /// Gives every group that shares a mesh its own mesh, keeping meshes in order. For example,
        /// if mesh 0 is used by groups A, B and C, the result is mesh 0 holding A's part, mesh 1
        /// holding B's and mesh 2 holding C's, and all later meshes and their groups shift up by
        /// two.
        /// </summary>
        public void splitMeshesByGroup()
        {
            int mesh;
            for (mesh = 0; mesh < numMeshes; mesh++)
            {
                MdlMesh theMesh = meshArray[mesh];
                int lastGroup = -1;
                bool needSplit = false;
                for (int groupIndex = 0; groupIndex < numGroups; groupIndex++)
                {
                    if (groupArray[groupIndex].meshIndex == mesh)
                    {
                        // On reaching a second group of this mesh, the previous group's part is
                        // extracted into the current slot, and the original mesh is reinserted one
                        // slot higher, where the remaining groups now point.
                        if (lastGroup >= 0)
                        {
                            MdlMesh newMesh = theMesh.newExtractedMesh(groupArray[lastGroup], true);
                            meshArray[mesh] = newMesh;
                            int groupIndex2;
                            for (groupIndex2 = 0; groupIndex2 < numGroups; groupIndex2++)
                            {
                                // Every group at or above this mesh, except the one just
                                // extracted, moves up one slot. This includes the remaining groups
                                // of the same mesh, which is why the inner test against the
                                // advanced mesh value still finds them.
                                if (groupArray[groupIndex2].meshIndex >= mesh && groupIndex2 != lastGroup)
                                {
                                    groupArray[groupIndex2].meshIndex++;
                                }
                            }

                            // The new array puts slots 0..mesh-1 first, after mesh has been
                            // advanced, then the original at mesh, then the old tail shifted up by
                            // one.
                            MdlMesh[] newArray = new MdlMesh[numMeshes + 1];
                            mesh++;
                            for (groupIndex2 = 0; groupIndex2 < mesh; groupIndex2++)
                            {
                                newArray[groupIndex2] = meshArray[groupIndex2];
                            }
                            for (groupIndex2 = mesh; groupIndex2 < numMeshes; groupIndex2++)
                            {
                                newArray[groupIndex2 + 1] = meshArray[groupIndex2];
                            }
                            newArray[mesh] = theMesh;
                            numMeshes++;
                            meshArray = newArray;
                            newArray = null;
                            needSplit = true;
                        }
                        lastGroup = groupIndex;
                    }
                }
                // The last group found takes the remaining slot. The original mesh is disposed
                // only if at least one split happened; a mesh with a single group is left
                // untouched.
                if (needSplit)
                {
                    MdlMesh newMesh = theMesh.newExtractedMesh(groupArray[lastGroup], true);
                    meshArray[mesh] = newMesh;
                    theMesh.dispose();
                    theMesh = null;
                }
            }
        }
        /// <summary>
        /// Appends mesh meshIndex2 onto meshIndex1 and removes meshIndex2 from the array. Invalid
        /// or equal indices make this a no-op. Groups of the second mesh are moved to the first,
        /// and their indices are offset by the first mesh's old vertex count; for example, with 100
        /// vertices (300 floats) in the first mesh, index 5 of the second becomes 105.
        /// </summary>
        public void mergeMeshes(int meshIndex1, int meshIndex2)
        {
            if (meshIndex1 < 0 || meshIndex1 >= numMeshes) { return; }
            if (meshIndex2 < 0 || meshIndex2 >= numMeshes) { return; }
            if (meshIndex1 == meshIndex2) { return; }
            MdlMesh firstMesh = meshArray[meshIndex1];
            MdlMesh secondMesh = meshArray[meshIndex2];

            // The vertex count must be taken before unionMesh changes firstMesh.
            int startLoc1 = firstMesh.numLocs / 3;
            firstMesh.unionMesh(secondMesh);

            for (int groupIndex2 = 0; groupIndex2 < numGroups; groupIndex2++)
            {
                MdlGroup theGroup = groupArray[groupIndex2];
                if (theGroup.meshIndex == meshIndex2)
                {
                    theGroup.meshIndex = meshIndex1;
                    for (int indice = 0; indice < theGroup.numIndices; indice++)
                    {
                        theGroup.indiceArray[indice] += startLoc1;
                    }
                }
            }
            // Slots after meshIndex2 move down by one. The second mesh is disposed only after the
            // new array no longer refers to it.
            numMeshes--;
            MdlMesh[] oldArray = new MdlMesh[numMeshes];
            int mesh;
            for (mesh = 0; mesh < meshIndex2; mesh++)
            {
                oldArray[mesh] = meshArray[mesh];
            }
            for (mesh = meshIndex2; mesh < numMeshes; mesh++)
            {
                oldArray[mesh] = meshArray[mesh + 1];
            }
            meshArray = oldArray;
            oldArray = null;
            secondMesh.dispose();
            secondMesh = null;
            // Runs after the reassignment above, so groups moved to meshIndex1 are also
            // decremented when meshIndex1 is above meshIndex2.
            for (mesh = 0; mesh < numGroups; mesh++)
            {
                MdlGroup theGroup = groupArray[mesh];
                if (theGroup.meshIndex > meshIndex2)
                {
                    theGroup.meshIndex--;
                }
            }
        }
        /// <summary>
        /// Repeatedly folds mesh 1 into mesh 0 until one mesh remains, so the offsets add up. For
        /// example, with meshes of 10, 20 and 5 vertices, the second mesh's group indices gain 10
        /// and the third's gain 30.
        /// </summary>
        public void mergeMeshes()
        {
            while (numMeshes > 1)
            {
                mergeMeshes(0, 1);
            }
        }
        /// <summary>
        /// Appends the indices of groupIndex2 to groupIndex1 and removes groupIndex2. If the two
        /// groups use different meshes, those meshes are merged first. Invalid or equal indices
        /// make this a no-op. The second group's material and other settings are discarded.
        /// </summary>
        public void mergeGroups(int groupIndex1, int groupIndex2)
        {
            if (groupIndex1 < 0 || groupIndex1 >= numGroups) { return; }
            if (groupIndex2 < 0 || groupIndex2 >= numGroups) { return; }
            if (groupIndex1 == groupIndex2) { return; }
            MdlGroup firstGroup = groupArray[groupIndex1];
            MdlGroup secondGroup = groupArray[groupIndex2];

            // After mergeMeshes, both groups point at the same mesh and the second group's indices
            // are already offset, so the arrays below can simply be concatenated.
            if (firstGroup.meshIndex != secondGroup.meshIndex)
            {
                mergeMeshes(firstGroup.meshIndex, secondGroup.meshIndex);
            }
            // merge smoothing groups
            int[] newArray;
            int i;
            // A smoothing array is built only if either group has one. The side that has none is
            // padded with zeros so the array stays parallel to indiceArray; for example, 6
            // smoothed plus 3 unsmoothed indices give 6 values followed by 3 zeros.
            if (firstGroup.smoothGroupArray != null || secondGroup.smoothGroupArray != null)
            {
                newArray = new int[firstGroup.numIndices + secondGroup.numIndices];
                if (firstGroup.smoothGroupArray != null)
                {
                    for (i = 0; i < firstGroup.numIndices; i++)
                    {
                        newArray[i] = firstGroup.smoothGroupArray[i];
                    }
                }
                else
                {
                    for (i = 0; i < firstGroup.numIndices; i++)
                    {
                        newArray[i] = 0;
                    }
                }
                if (secondGroup.smoothGroupArray != null)
                {
                    for (i = 0; i < secondGroup.numIndices; i++)
                    {
                        newArray[firstGroup.numIndices + i] = secondGroup.smoothGroupArray[i];
                    }
                }
                else
                {
                    for (i = 0; i < secondGroup.numIndices; i++)
                    {
                        newArray[firstGroup.numIndices + i] = 0;
                    }
                }
                if (firstGroup.smoothGroupArray != null)
                {
                    firstGroup.smoothGroupArray = null;
                }
                firstGroup.smoothGroupArray = newArray;
                newArray = null;
            }

            // merge indice
            newArray = new int[firstGroup.numIndices + secondGroup.numIndices];
            for (i = 0; i < firstGroup.numIndices; i++)
            {
                newArray[i] = firstGroup.indiceArray[i];
            }
            for (i = 0; i < secondGroup.numIndices; i++)
            {
                newArray[firstGroup.numIndices + i] = secondGroup.indiceArray[i];
            }
            if (firstGroup.indiceArray != null)
            {
                firstGroup.indiceArray = null;
            }
            firstGroup.indiceArray = newArray;
            newArray = null;
            firstGroup.numIndices += secondGroup.numIndices;

            // Only the group array shrinks here. Mesh references are already correct, and groups
            // after groupIndex2 move down one position.
            numGroups--;
            MdlGroup[] oldArray = new MdlGroup[numGroups];
            for (i = 0; i < groupIndex2; i++)
            {
                oldArray[i] = groupArray[i];
            }
            for (i = groupIndex2; i < numGroups; i++)
            {
                oldArray[i] = groupArray[i + 1];
            }
            groupArray = oldArray;
            oldArray = null;
            secondGroup.dispose();
            secondGroup = null;
        }
        /// <summary>
        /// Merges each group with every later group that has the same material and, unless
        /// materialOnly is set, the same mesh. Later groups are folded into the earliest matching
        /// one, so group order is kept for the survivors.
        /// </summary>
        public void mergeCompatibleGroups(bool materialOnly)
        {
            for (int groupIndex1 = 0; groupIndex1 < numGroups; groupIndex1++)
            {
                MdlGroup theGroup1 = groupArray[groupIndex1];
                int groupIndex2 = groupIndex1 + 1;
                while (groupIndex2 < numGroups)
                {
                    MdlGroup theGroup2 = groupArray[groupIndex2];
                    if (theGroup1.materialIndex == theGroup2.materialIndex)
                    {
                        if (materialOnly || (theGroup1.meshIndex == theGroup2.meshIndex))
                        {
                            mergeGroups(groupIndex1, groupIndex2);
                            // groupIndex2 is not advanced because mergeGroups shifted the next
                            // group into that slot. groupIndex1 stays valid because the group
                            // removed is always above it.
                            continue;
                        }
                    }
                    groupIndex2++;
                }
            }
        }
        /// <summary>
        /// Moves a shape's data into a new mesh and group. The arrays are taken over without
        /// copying, and the shape is emptied and disposed. If addToGroup names an existing group,
        /// the new group is merged into it and that index is returned; otherwise the new group's
        /// index is returned.
        /// </summary>
        public int addShape(ShapeCore theShape, int smoothingGroup = 0, int addToGroup = -1)
        {
            // The check runs before the new mesh is added, so with no meshes, or with an index
            // past the end, a separate group is created. A negative addToGroup also leads to a
            // separate group.
            if (addToGroup >= numGroups || numMeshes == 0)
            {
                addToGroup = -1;
            }
            // create new mesh
            int meshIndex = addEmptyMesh();
            MdlMesh theMesh = meshArray[meshIndex];
            // Each count is taken from the shape's vertex count: three floats per location or
            // normal, four per tangent and two per UV. A feature the shape does not use gets a
            // count of zero.
            theMesh.numLocs = theShape.numVertices * 3;
            theMesh.locArray = theShape.locArray;
            // The shape's fields are nulled after each hand-over, so disposing the shape below no
            // longer refers to arrays the mesh now owns.
            theShape.locArray = null;
            theMesh.numNormals = (theShape.useNormal ? (theShape.numVertices * 3) : 0);
            theMesh.normalArray = theShape.normalArray;
            theShape.normalArray = null;
            theMesh.numTangents = (theShape.useTangent ? (theShape.numVertices * 4) : 0);
            theMesh.tangentArray = theShape.tangentArray;
            theShape.tangentArray = null;
            theMesh.numUVs = (theShape.useUV ? (theShape.numVertices * 2) : 0);
            theMesh.uvArray = theShape.uvArray;
            theShape.uvArray = null;

            theShape.numVertices = 0;

            // create new group
            int groupIndex = addEmptyGroup();
            MdlGroup theGroup = groupArray[groupIndex];
            theGroup.meshIndex = meshIndex;
            theGroup.numIndices = theShape.numIndices;
            theGroup.indiceArray = theShape.indiceArray;
            theShape.numIndices = 0;
            theShape.indiceArray = null;

            // A nonzero smoothingGroup tags every index of the new group with that value. Zero
            // leaves the group with no smoothing array.
            if (smoothingGroup != 0)
            {
                theGroup.smoothGroupArray = new int[theGroup.numIndices];
                for (int j = 0; j < theGroup.numIndices; j++)
                {
                    theGroup.smoothGroupArray[j] = smoothingGroup;
                }
            }
            theShape.dispose();
            theShape = null;

            // mergeGroups appends the new mesh onto the target group's mesh and drops the new
            // group. The new group has the highest index, so addToGroup keeps its position.
            if (addToGroup >= 0)
            {
                // now merge created data with existing group
                mergeGroups(addToGroup, groupIndex);
                return addToGroup;
            }
            return groupIndex;
        }

        /// <summary>
        /// Moves all meshes, materials and groups of target into this model and disposes target.
        /// When useMatIndex names an existing material, the target's groups are all pointed at that
        /// material and the target's materials are left to be disposed with target. Otherwise the
        /// target's materials are appended, and group indices are offset past the existing entries.
        /// </summary>
        public void mergeModel(MdlModel target, int useMatIndex)
        {
            boundsAreUpToDate = false;
            // With an empty model the target's arrays are taken over whole, with no index offsets
            // needed.
            if (numMeshes == 0 & numMaterials == 0 & numGroups == 0)
            {
                // just copy all values
                numMeshes = target.numMeshes;
                meshArray = target.meshArray;
                target.numMeshes = 0;
                target.meshArray = null;

                numMaterials = target.numMaterials;
                materialArray = target.materialArray;
                target.numMaterials = 0;
                target.materialArray = null;

                numGroups = target.numGroups;
                groupArray = target.groupArray;
                target.numGroups = 0;
                target.groupArray = null;

                // target's arrays and counts were nulled first, so disposing it releases none of
                // the moved data.
                target.dispose();
                target = null;
                return;
            }

            // merge in mesh data
            int index;
            MdlMesh[] newMeshArray = new MdlMesh[numMeshes + target.numMeshes];
            for (index = 0; index < numMeshes; index++)
            {
                newMeshArray[index] = meshArray[index];
                meshArray[index] = null;
            }
            for (index = 0; index < target.numMeshes; index++)
            {
                newMeshArray[numMeshes + index] = target.meshArray[index];
                target.meshArray[index] = null;
            }
            // Offset for the target's mesh references; for example, with 2 existing meshes, a
            // target group on mesh 0 ends up on mesh 2.
            int meshStart = numMeshes;
            numMeshes += target.numMeshes;
            target.numMeshes = 0;
            target.meshArray = null;
            meshArray = newMeshArray;
            newMeshArray = null;

            // merge in material data
            int matStart;
            // matStart stays 0 in this branch, so the useMatIndex written into the target groups
            // passes through the offset step unchanged.
            if (useMatIndex >= 0 && useMatIndex < numMaterials)
            {
                // we leave the material array as is, instead of combining
                // for every group in the target, just update its material index
                for (index = 0; index < target.numGroups; index++)
                {
                    target.groupArray[index].materialIndex = useMatIndex;
                }

                matStart = 0;
            }
            else
            {
                // With 3 existing materials, a target group using material 1 ends up on material
                // 4.
                matStart = numMaterials;
                MdlMaterial[] newMatArray = new MdlMaterial[numMaterials + target.numMaterials];
                for (index = 0; index < numMaterials; index++)
                {
                    newMatArray[index] = materialArray[index];
                    materialArray[index] = null;
                }
                for (index = 0; index < target.numMaterials; index++)
                {
                    newMatArray[numMaterials + index] = target.materialArray[index];
                    target.materialArray[index] = null;
                }
                numMaterials += target.numMaterials;
                target.numMaterials = 0;
                target.materialArray = null;
                materialArray = newMatArray;
                newMatArray = null;
            }

            // merge in group data
            MdlGroup[] newGroupArray = new MdlGroup[numGroups + target.numGroups];
            for (index = 0; index < numGroups; index++)
            {
                newGroupArray[index] = groupArray[index];
                groupArray[index] = null;
            }
            for (index = 0; index < target.numGroups; index++)
            {
                newGroupArray[numGroups + index] = target.groupArray[index];
                target.groupArray[index] = null;
                MdlGroup theGroup = newGroupArray[numGroups + index];
                // Negative references mean none and are kept as they are, not offset.
                if (theGroup.meshIndex >= 0)
                {
                    theGroup.meshIndex += meshStart;
                }
                if (theGroup.materialIndex >= 0)
                {
                    theGroup.materialIndex += matStart;
                }
            }
            numGroups += target.numGroups;
            target.numGroups = 0;
            target.groupArray = null;
            groupArray = newGroupArray;
            newGroupArray = null;

            target.dispose();
            target = null;
        }
        public void mergeModel(MdlModel target)
        {
            mergeModel(target, -1);
        }
        /// <summary>
        /// Appends deep copies made with newCopy, with the same index offsets as mergeModel, and
        /// leaves target untouched. There is no shared-material option and no whole-array shortcut
        /// for an empty model.
        /// </summary>
        public void mergeCopy(MdlModel target)
        {
            boundsAreUpToDate = false;
            // merge in copied mesh data
            int index;
            MdlMesh[] newMeshArray = new MdlMesh[numMeshes + target.numMeshes];
            for (index = 0; index < numMeshes; index++)
            {
                newMeshArray[index] = meshArray[index];
                meshArray[index] = null;
            }
            for (index = 0; index < target.numMeshes; index++)
            {
                newMeshArray[numMeshes + index] = target.meshArray[index].newCopy();
            }
            int meshStart = numMeshes;
            numMeshes += target.numMeshes;
            meshArray = newMeshArray;
            newMeshArray = null;

            // merge in copied material data
            MdlMaterial[] newMatArray = new MdlMaterial[numMaterials + target.numMaterials];
            for (index = 0; index < numMaterials; index++)
            {
                newMatArray[index] = materialArray[index];
                materialArray[index] = null;
            }
            for (index = 0; index < target.numMaterials; index++)
            {
                newMatArray[numMaterials + index] = target.materialArray[index].newCopy();
            }
            int matStart = numMaterials;
            numMaterials += target.numMaterials;
            materialArray = newMatArray;
            newMatArray = null;

            // merge in copied group data
            MdlGroup[] newGroupArray = new MdlGroup[numGroups + target.numGroups];
            for (index = 0; index < numGroups; index++)
            {
                newGroupArray[index] = groupArray[index];
                groupArray[index] = null;
            }
            for (index = 0; index < target.numGroups; index++)
            {
                newGroupArray[numGroups + index] = target.groupArray[index].newCopy();
                MdlGroup theGroup = newGroupArray[numGroups + index];
                if (theGroup.meshIndex >= 0)
                {
                    theGroup.meshIndex += meshStart;
                }
                if (theGroup.materialIndex >= 0)
                {
                    theGroup.materialIndex += matStart;
                }
            }
            numGroups += target.numGroups;
            groupArray = newGroupArray;
            newGroupArray = null;
        }
        /// <summary>
        /// Only meshes, materials and groups are copied. filePath, the shader parameters, bounds,
        /// flags and state keep the constructor's defaults.
        /// </summary>
        public MdlModel newCopy()
        {
            MdlModel newModel = new MdlModel();
            newModel.mergeCopy(this);
            return newModel;
        }

        public double minX;
        public double maxX;
        public double minY;
        public double maxY;
        public double minZ;
        public double maxZ;
        public bool boundsAreUpToDate;
        public bool keepData;
        public bool wireframeEnabled;
        public bool waitForTextures;
        public bool waitingForTextures;

        /// <summary>
        /// Cached. It returns at once while boundsAreUpToDate is set or there are no meshes, in
        /// which case the flag stays false. Mesh 0 seeds the box, each other mesh widens it, and
        /// every group is then forced to recompute its own bounds against this model.
        /// </summary>
        public void calculateBounds()
        {
            if (boundsAreUpToDate || numMeshes == 0)
            {
                return;
            }
            boundsAreUpToDate = true;
            meshArray[0].calculateBounds();
            minX = meshArray[0].minX;
            maxX = meshArray[0].maxX;
            minY = meshArray[0].minY;
            maxY = meshArray[0].maxY;
            minZ = meshArray[0].minZ;
            maxZ = meshArray[0].maxZ;
            for (int meshIndex = 1; meshIndex < numMeshes; meshIndex++)
            {
                meshArray[meshIndex].calculateBounds();
                if (meshArray[meshIndex].minX < minX)
                {
                    minX = meshArray[meshIndex].minX;
                }
                if (meshArray[meshIndex].maxX > maxX)
                {
                    maxX = meshArray[meshIndex].maxX;
                }

                if (meshArray[meshIndex].minY < minY)
                {
                    minY = meshArray[meshIndex].minY;
                }
                if (meshArray[meshIndex].maxY > maxY)
                {
                    maxY = meshArray[meshIndex].maxY;
                }

                if (meshArray[meshIndex].minZ < minZ)
                {
                    minZ = meshArray[meshIndex].minZ;
                }
                if (meshArray[meshIndex].maxZ > maxZ)
                {
                    maxZ = meshArray[meshIndex].maxZ;
                }
            }
            // Group bounds are marked stale before recomputing, because the meshes they read may
            // have changed.
            for (int groupIndex = 0; groupIndex < numGroups; groupIndex++)
            {
                groupArray[groupIndex].boundsAreUpToDate = false;
                groupArray[groupIndex].calculateBounds(this);
            }
        }
        /// <summary>
        /// Transforms the skeleton, if given, along with every mesh, and marks the model bounds
        /// stale. Group bounds are refreshed the next time calculateBounds runs.
        /// </summary>
        public void applyMatrix(MathMat4 theMatrix, bool transformNormals, MdlSkeleton theSkeleton)
        {
            if (theSkeleton != null)
            {
                theSkeleton.applyMatrix(theMatrix);
            }

            for (int meshIndex = 0; meshIndex < numMeshes; meshIndex++)
            {
                meshArray[meshIndex].applyMatrix(theMatrix, transformNormals);
            }
            boundsAreUpToDate = false;
        }
        /// <summary>
        /// Builds one matrix from an optional uniform scale and a translation by the negated centre
        /// of the bounding box, in that call order. The scale maps half the largest extent to
        /// newRadius. For example, with x from 0 to 4, y from -1 to 1 and z from 0 to 2, the centre
        /// is (2, 0, 1), the half-extent is 2, and a newRadius of 1 gives a zoom of 0.5. A
        /// newRadius of 0 only recentres.
        /// </summary>
        public void offsetCenterToZero(double newRadius, MdlSkeleton theSkeleton)
        {
            if (numMeshes == 0) { return; }
            calculateBounds();
            double centerX = (minX + maxX) * 0.5;
            double centerY = (minY + maxY) * 0.5;
            double centerZ = (minZ + maxZ) * 0.5;
            MathMat4 theMatrix = new MathMat4();
            if (newRadius != 0.0)
            {
                double sizeBounds = maxX - minX;
                if ((maxY - minY) > sizeBounds)
                {
                    sizeBounds = maxY - minY;
                }
                if ((maxZ - minZ) > sizeBounds)
                {
                    sizeBounds = maxZ - minZ;
                }
                sizeBounds *= 0.5;
                double zoomFactor = newRadius / sizeBounds;
                theMatrix.scaleMatrix(zoomFactor, zoomFactor, zoomFactor);
            }
            theMatrix.translateMatrix(-centerX, -centerY, -centerZ);
            applyMatrix(theMatrix, false, theSkeleton);
        }
        /// <summary>
        /// A pure translation, so normals are left untransformed.
        /// </summary>
        public void offset(double offsetX, double offsetY, double offsetZ, MdlSkeleton theSkeleton)
        {
            if (numMeshes == 0) { return; }
            MathMat4 theMatrix = new MathMat4();
            theMatrix.createTranslateMatrix(offsetX, offsetY, offsetZ);
            applyMatrix(theMatrix, false, theSkeleton);
        }
        /// <summary>
        /// Normals are transformed only when scaleNormals is set. The uniform overload below never
        /// transforms them.
        /// </summary>
        public void scale(double scaleX, double scaleY, double scaleZ, bool scaleNormals, MdlSkeleton theSkeleton)
        {
            if (numMeshes == 0) { return; }
            MathMat4 theMatrix = new MathMat4();
            theMatrix.createScaleMatrix(scaleX, scaleY, scaleZ);
            applyMatrix(theMatrix, scaleNormals, theSkeleton);
        }
        public void scale(double scaleFactor, MdlSkeleton theSkeleton)
        {
            scale(scaleFactor, scaleFactor, scaleFactor, false, theSkeleton);
        }
        /// <summary>
        /// Rotation always transforms normals as well as positions.
        /// </summary>
        public void rotate(double angle, double x, double y, double z, MdlSkeleton theSkeleton)
        {
            if (numMeshes == 0) { return; }
            MathMat4 theMatrix = new MathMat4();
            theMatrix.createRotateMatrix(angle, x, y, z);
            applyMatrix(theMatrix, true, theSkeleton);
        }

        /// <summary>
        /// Each mesh receives the model and its own index so it can read the smoothing data of its
        /// groups.
        /// </summary>
        public void transferSmoothingGroups()
        {
            for (int i = 0; i < numMeshes; i++)
            {
                meshArray[i].transferSmoothingGroups(this, i);
            }
        }
        /// <summary>
        /// smoothingThreshold is passed unchanged to each mesh together with its index.
        /// </summary>
        public void createNormals(float smoothingThreshold)
        {
            for (int i = 0; i < numMeshes; i++)
            {
                meshArray[i].createNormals(this, i, smoothingThreshold);
            }
        }
        /// <summary>
        /// With onlyForNormalMappedMeshes, only meshes used by a group whose material has a normals
        /// texture (getTexture not -1) and that have no tangents yet get them; one mesh is handled
        /// once even if several groups qualify. Otherwise every mesh gets tangents regardless of
        /// existing ones.
        /// </summary>
        public void createTangents(bool onlyForNormalMappedMeshes)
        {
            int i;
            if (onlyForNormalMappedMeshes)
            {
                for (i = 0; i < numGroups; i++)
                {
                    MdlGroup theGroup = groupArray[i];
                    if (theGroup.materialIndex >= 0 && theGroup.meshIndex >= 0)
                    {
                        if (materialArray[theGroup.materialIndex].getTexture(
                            MdlMaterial.MdlMapType.normals) != -1)
                        {
                            MdlMesh theMesh = meshArray[theGroup.meshIndex];
                            if (theMesh.numTangents == 0)
                            {
                                theMesh.createTangents(this, theGroup.meshIndex);
                            }
                        }
                    }
                }
                return;
            }
            
            for (i = 0; i < numMeshes; i++)
            {
                meshArray[i].createTangents(this, i);
            }
        }
        /// <summary>
        /// First handles the meshes of normal-mapped groups that are not yet sequential, then calls
        /// makeSequentialVertices on every mesh, including those already handled.
        /// </summary>
        public void makeSequentialVertices()
        {
            for (int i = 0; i < numGroups; i++)
            {
                MdlGroup theGroup = groupArray[i];
                if (theGroup.materialIndex >= 0 && theGroup.meshIndex >= 0)
                {
                    if (materialArray[theGroup.materialIndex].getTexture(
                        MdlMaterial.MdlMapType.normals) != -1)
                    {
                        MdlMesh theMesh = meshArray[theGroup.meshIndex];
                        if (!theMesh.sequentialVertices)
                        {
                            theMesh.makeSequentialVertices(this, theGroup.meshIndex);
                        }
                    }
                }
            }

            for (int i = 0; i < numMeshes; i++)
            {
                meshArray[i].makeSequentialVertices(this, i);
            }
        }
        /// <summary>
        /// facetedNormals is passed unchanged to each mesh with its index.
        /// </summary>
        public void makeUniqueVertices(bool facetedNormals)
        {
            for (int i = 0; i < numMeshes; i++)
            {
                meshArray[i].makeUniqueVertices(this, i, facetedNormals);
            }
        }
        /// <summary>
        /// Materials with alpha below 1 have depth suppressed, and back-face culling is replaced by
        /// the translucent mode; other culling modes are left alone. Opaque materials are only
        /// flagged to check their textures for alpha when textureAlphaAlso is set.
        /// </summary>
        public void adjustTranslucentMaterials(bool textureAlphaAlso)
        {
            for (int i = 0; i < numMaterials; i++)
            {
                if (materialArray[i].materialAlpha < 1.0f)
                {
                    if (materialArray[i].culling == MdlMaterial.MdlCullType.cullBack)
                    {
                        materialArray[i].culling = MdlMaterial.MdlCullType.translucent;
                    }
                    materialArray[i].suppressDepth = true;
                }
                else if (textureAlphaAlso)
                {
                    materialArray[i].checkTextureForAlpha = true;
                }
            }
        }
        /// <summary>
        /// Builds a separate line model for viewing normals. For each mesh, every vertex yields two
        /// points: the vertex itself and the vertex plus its normal times normalLength. A mesh
        /// without normals instead pairs each vertex with that vertex scaled from the origin by 1 +
        /// normalLength * 0.25, which is 1.5 for a normalLength of 2. All lines share one
        /// translucent green material with depth suppressed.
        /// </summary>
        public MdlModel newModelOfNormals(float normalLength)
        {
            MdlModel newModel = new MdlModel();
            float normalScale = 1.0f + normalLength * 0.25f;
            int materialIndex = newModel.addNewMaterial();
            MdlMaterial theMaterial = newModel.materialArray[materialIndex];
            theMaterial.materialDiffuse[0] = 1.0f / 8.0f;
            theMaterial.materialDiffuse[1] = 1.0f;
            theMaterial.materialDiffuse[2] = 1.0f / 8.0f;
            theMaterial.materialAlpha = 0.65f;
            theMaterial.suppressDepth = true;

            for (int meshIndex = 0; meshIndex < numMeshes; meshIndex++)
            {
                MdlMesh theMesh = meshArray[meshIndex];

                MdlMesh newMesh = new MdlMesh();

                int newMeshIndex = newModel.addMesh(newMesh);
                // The choice is made per mesh, so one model can mix normal lines and scaled-point
                // lines.
                bool outputLines = (theMesh.numNormals != 0);
                newMesh.locArray = new float[theMesh.numLocs * 2]; // normal and regular vertex
                newMesh.numLocs = 0;
                for (int i = 0; i < theMesh.numLocs; i += 3)
                {
                    newMesh.locArray[newMesh.numLocs++] = theMesh.locArray[i + 0];
                    newMesh.locArray[newMesh.numLocs++] = theMesh.locArray[i + 1];
                    newMesh.locArray[newMesh.numLocs++] = theMesh.locArray[i + 2];

                    if (outputLines)
                    {
                        newMesh.locArray[newMesh.numLocs++] = theMesh.locArray[i + 0]
                            + theMesh.normalArray[i + 0] * normalLength;
                        newMesh.locArray[newMesh.numLocs++] = theMesh.locArray[i + 1]
                            + theMesh.normalArray[i + 1] * normalLength;
                        newMesh.locArray[newMesh.numLocs++] = theMesh.locArray[i + 2]
                            + theMesh.normalArray[i + 2] * normalLength;
                    }
                    else
                    {
                        newMesh.locArray[newMesh.numLocs++] = theMesh.locArray[i + 0] * normalScale;
                        newMesh.locArray[newMesh.numLocs++] = theMesh.locArray[i + 1] * normalScale;
                        newMesh.locArray[newMesh.numLocs++] = theMesh.locArray[i + 2] * normalScale;
                    }
                }

                int newGroupIndex = newModel.addEmptyGroup();
                MdlGroup newGroup = newModel.groupArray[newGroupIndex];
                newGroup.meshIndex = newMeshIndex;
                newGroup.materialIndex = materialIndex;
                // One wireframe index per point, in order, so indices 2k and 2k + 1 form the k-th
                // line. For example, a 3-vertex mesh gives 18 floats and 6 indices.
                newGroup.wireframeNumIndices = theMesh.numLocs / 3 * 2;
                newGroup.wireframeIndices = new int[newGroup.wireframeNumIndices];
                for (int i = 0; i < newGroup.wireframeNumIndices; i++)
                {
                    newGroup.wireframeIndices[i] = i;
                }
            }

            // The new model is marked set up, so its first getState reports readyToPrepare.
            newModel.setReadyState();
            return newModel;
        }

        /// <summary>
        /// Gives unnamed materials "Material n". When an earlier material has the same name as the
        /// current one, the earlier one is renamed by appending the current index; for example, two
        /// materials named "Skin" at 0 and 2 leave index 0 as "Skin [2]". Earlier names are never
        /// null here because each was already filled in on its own pass.
        /// </summary>
        public void ensureUniqueMaterialNames()
        {
            for (int materialIndex = 0; materialIndex < numMaterials; materialIndex++)
            {
                MdlMaterial theMaterial = materialArray[materialIndex];
                if (theMaterial.materialName == null || theMaterial.materialName.Length == 0)
                {
                    theMaterial.materialName = "Material " + materialIndex.ToString();
                }
                for (int materialIndex2 = 0; materialIndex2 < materialIndex; materialIndex2++)
                {
                    MdlMaterial theMaterial2 = materialArray[materialIndex2];
                    if (theMaterial2.materialName.Equals(theMaterial.materialName))
                    {
                        theMaterial2.materialName = theMaterial2.materialName
                            + " [" + materialIndex.ToString() + "]";
                    }
                }
            }
        }
        /// <summary>
        /// Same scheme as for materials: an empty mesh name becomes "Mesh n", and an earlier
        /// duplicate gets " [n]" appended using the later mesh's index.
        /// </summary>
        public void ensureUniqueMeshNames()
        {
            for (int meshIndex = 0; meshIndex < numMeshes; meshIndex++)
            {
                MdlMesh theMesh = meshArray[meshIndex];
                if (theMesh.meshName == null || theMesh.meshName.Length == 0)
                {
                    theMesh.meshName = "Mesh " + meshIndex.ToString();
                }
                for (int meshIndex2 = 0; meshIndex2 < meshIndex; meshIndex2++)
                {
                    MdlMesh theMesh2 = meshArray[meshIndex2];
                    if (theMesh2.meshName.Equals(theMesh.meshName))
                    {
                        theMesh2.meshName = theMesh2.meshName
                            + " [" + meshIndex.ToString() + "]";
                    }
                }
            }
        }
        /// <summary>
        /// Same scheme for groups, with "Group n" as the default name.
        /// </summary>
        public void ensureUniqueGroupNames()
        {
            for (int groupIndex = 0; groupIndex < numGroups; groupIndex++)
            {
                MdlGroup theGroup = groupArray[groupIndex];
                if (theGroup.groupName == null || theGroup.groupName.Length == 0)
                {
                    theGroup.groupName = "Group " + groupIndex.ToString();
                }
                for (int groupIndex2 = 0; groupIndex2 < groupIndex; groupIndex2++)
                {
                    MdlGroup theGroup2 = groupArray[groupIndex2];
                    if (theGroup2.groupName.Equals(theGroup.groupName))
                    {
                        theGroup2.groupName = theGroup2.groupName
                            + " [" + groupIndex.ToString() + "]";
                    }
                }
            }
        }

        /// <summary>
        /// Names are made unique first, because fileRead maps each group's material and mesh names
        /// back to indices by name, and only distinct names map to a single entry. The order
        /// written is materials, meshes, groups, then the optional skeleton, each followed by a
        /// newline, and the block is closed by the end tag.
        /// </summary>
        public void fileWrite(FileWriter fileWriter, int startTag, MdlSkeleton skeleton)
        {
            ensureUniqueMaterialNames();
            ensureUniqueMeshNames();
            ensureUniqueGroupNames();

            fileWriter.writeTag(startTag, '[');
            fileWriter.theFile.appendNewLine();
            int index;
            for (index = 0; index < numMaterials; index++)
            {
                materialArray[index].fileWrite(this, fileWriter, kTagStartMaterial, index);
                fileWriter.theFile.appendNewLine();
            }
            for (index = 0; index < numMeshes; index++)
            {
                meshArray[index].fileWrite(fileWriter, kTagStartMesh, index);
                fileWriter.theFile.appendNewLine();
            }
            for (index = 0; index < numGroups; index++)
            {
                groupArray[index].fileWrite(this, fileWriter, kTagStartGroup, index);
                fileWriter.theFile.appendNewLine();
            }
            if (skeleton != null)
            {
                skeleton.fileWrite(fileWriter, kTagStartSkeleton);
                fileWriter.theFile.appendNewLine();
            }
            fileWriter.writeEndTag();
        }
        /// <summary>
        /// Reads child blocks until the end tag, appending each material, mesh and group to any
        /// already present. A skeleton block is skipped when no skeleton is passed, and unknown
        /// tags are skipped.
        /// </summary>
        public void fileRead(FileReader dataReader, MdlSkeleton skeleton)
        {
            int index;
            while (dataReader.readNextTag()
                && dataReader.readTag != FileReader.kIntEndTag)
            {
                if (dataReader.readTag == kTagStartMaterial)
                {
                    index = addNewMaterial();
                    materialArray[index].fileRead(this, dataReader);
                }
                else if (dataReader.readTag == kTagStartMesh)
                {
                    index = addEmptyMesh();
                    meshArray[index].fileRead(dataReader);
                }
                else if (dataReader.readTag == kTagStartGroup)
                {
                    index = addEmptyGroup();
                    groupArray[index].fileRead(dataReader);
                }
                else if (dataReader.readTag == kTagStartSkeleton)
                {
                    if (skeleton != null)
                    {
                        skeleton.fileRead(dataReader);
                    }
                    else
                    {
                        dataReader.skipScopeOfTag();
                    }
                }
                else
                {
                    dataReader.skipScopeOfTag();
                }
            }

            // Group references are resolved by name after all blocks are read, because groups may
            // name entries that appear later in the file. The search runs from the last entry
            // down, so if names repeat the highest index wins, and a name with no match leaves the
            // index at -1. The name is then cleared.
            for (index = 0; index < numGroups; index++)
            {
                MdlGroup theGroup = groupArray[index];
                if (theGroup.materialName != null)
                {
                    theGroup.materialIndex = numMaterials - 1;
                    while (theGroup.materialIndex >= 0
                        && (materialArray[theGroup.materialIndex].materialName == null
                            || !materialArray[theGroup.materialIndex].materialName.Equals(theGroup.materialName)))
                    {
                        theGroup.materialIndex--;
                    }
                    theGroup.materialName = null;
                }
                if (theGroup.meshName != null)
                {
                    theGroup.meshIndex = numMeshes - 1;
                    while (theGroup.meshIndex >= 0
                        && (meshArray[theGroup.meshIndex].meshName == null
                            || !meshArray[theGroup.meshIndex].meshName.Equals(theGroup.meshName)))
                    {
                        theGroup.meshIndex--;
                    }
                    theGroup.meshName = null;
                }
            }
        }

        /// <summary>
        /// Builds the whole text in memory through the FileWriter, then writes it to the file in
        /// one step.
        /// </summary>
        public void fileSave(string pathName, string fileName, MdlSkeleton skeleton)
        {
            MyString textBuilder = new MyString();
            FileWriter fileWriter = new FileWriter(textBuilder);
            textBuilder.builderBegin();
            fileWrite(fileWriter, kTagStartModel, skeleton);
            textBuilder.builderEnd();

            MyFile theFile = new MyFile(pathName, fileName);
            theFile.fileText = textBuilder.theString;
            theFile.createTextFile();
            theFile.dispose();
            textBuilder.dispose();
            textBuilder = null;
        }
        /// <summary>
        /// Synchronous form of the .txt branch of loadModel. It does not change currentState. An
        /// empty or missing text leaves the model unchanged.
        /// </summary>
        public void fileLoad(string pathName, string fileName, MdlSkeleton skeleton)
        {
            MyFile theFile = new MyFile(pathName, fileName);
            theFile.loadTextFromFile(true);
            if (theFile.textIsEmpty())
            {
                theFile.dispose();
                theFile = null;
                return;
            }

            MyString txtOfFile = new MyString();
            txtOfFile.theString = theFile.fileText;
            theFile.dispose();
            theFile = null;
            FileReader dataReader = new FileReader(txtOfFile);
            while (dataReader.readNextTag())
            {
                if (dataReader.readTag == kTagStartModel)
                {
                    fileRead(dataReader, skeleton);
                }
                else
                {
                    dataReader.skipScopeOfTag();
                }
            }
            dataReader.dispose();
            dataReader = null;
            txtOfFile.dispose();
            txtOfFile = null;

        }
    }

}
