/*
 * Holds the six faces of a cubemap as separate bitmaps and takes them through a combined load
 * state, an optional face reordering, and a background export. beginLoading starts a load for each
 * face from file, and callers poll getState, which raises the combined state only once every face
 * has reached the expected state. beginPreparing moves ready faces on to obtainable and can have
 * getState reorder them once they all arrive. beginSaving starts taskSave on a new thread, which
 * may reload the faces itself, converts them into one output bitmap, and writes it out through
 * MyMagick, checking the shared abort flag between stages.
 */
using Rendering.Mathe;
using Rendering.Platform;
using Rendering.Tools;
namespace Rendering.Core
{
    public class CoreCubemap
    {
        /// <summary>
        /// Face slots in the order +X, -X, +Y, -Y, +Z, -Z; arrangeSides and makeRightHanded depend
        /// on these positions.
        /// </summary>
        public const int kNumSides = 6;
        public const int kPosX = 0;
        public const int kNegX = 1;
        public const int kPosY = 2;
        public const int kNegY = 3;
        public const int kPosZ = 4;
        public const int kNegZ = 5;

        public string stateError;
        public string saveError;
        /// <summary>
        /// Face bitmaps indexed by the slot constants; disposeImages sets this array to null.
        /// </summary>
        public MyBitmap[] cubemaps;

        /// <summary>
        /// For each loaded face, the slot its file declares through spec360.cubeIndex, or -1 when
        /// none is given.
        /// </summary>
        private int[] sideIndexFromFile;
        /// <summary>
        /// Combined state across all six faces, as tracked by getState and the begin methods.
        /// </summary>
        private MyBitmap.bitmapState currentState;
        /// <summary>
        /// Progress of the background save, read by getSaveState and getProgress while taskSave
        /// runs on another thread.
        /// </summary>
        private MyBitmap.bitmapSaveState saveState;
        private MyBitmapSave saveSettings;
        /// <summary>
        /// When set, taskSave loads the faces from this reference instead of using the faces
        /// already held.
        /// </summary>
        private CoreCubeRef saveLoadFile;
        /// <summary>
        /// Intermediate stitched bitmap that exists only during taskSave.
        /// </summary>
        private MyBitmap convertedMap;
        private bool autoArrangeSides;

        public CoreCubemap()
        {
            stateError = null;
            saveError = null;
            currentState = MyBitmap.bitmapState.empty;
            saveState = MyBitmap.bitmapSaveState.none;
            saveSettings = null;
            saveLoadFile = null;
            convertedMap = null;
            autoArrangeSides = false;

            cubemaps = new MyBitmap[kNumSides];
            sideIndexFromFile = new int[kNumSides];
            for (int n = 0; n < kNumSides; n++)
            {
                cubemaps[n] = null;
                sideIndexFromFile[n] = -1;
            }
        }

        /// <summary>
        /// The field is cleared before the bitmap is disposed, so this is never pointed at a
        /// disposed map.
        /// </summary>
        private void disposeConvertedMap()
        {
            if (convertedMap != null)
            {
                MyBitmap tempMap = convertedMap;
                convertedMap = null;
                tempMap.dispose();
            }
        }

        /// <summary>
        /// Runs on the thread started by beginSaving. The stages are: optional load, face check,
        /// conversion of each face to a core bitmap, stitching through convertCubemap, conversion
        /// back to a platform bitmap, transfer to MyMagick, and writing the file. Each failure sets
        /// saveError and saveState to failed and returns, and each abort check sets saveState to
        /// aborted. Faces loaded here are released once stitching ends.
        /// </summary>
        private void taskSave()
        {
            if (saveSettings.exportSpecs.abort)
            {
                saveState = MyBitmap.bitmapSaveState.aborted;
                return;
            }

            if (saveLoadFile != null)
            {
                saveState = MyBitmap.bitmapSaveState.loading;
                beginLoading(saveLoadFile);
                // Busy-waits on the synchronized getState until every face leaves the loading
                // state.
                while (currentState == MyBitmap.bitmapState.loading)
                {
                    getState();
                }

                if (currentState == MyBitmap.bitmapState.failed)
                {
                    // dispose releases the faces and resets the combined state to empty before the
                    // load error is copied into saveError.
                    dispose();
                    saveError = stateError;
                    saveState = MyBitmap.bitmapSaveState.failed;
                    return;
                }

                if (saveSettings.exportSpecs.abort)
                {
                    disposeImages();
                    saveState = MyBitmap.bitmapSaveState.aborted;
                    return;
                }
            }

            for (int n = 0; n < kNumSides; n++)
            {
                if (cubemaps[n] == null)
                {
                    saveError = "Unexpected null cubemap image.";
                    saveState = MyBitmap.bitmapSaveState.failed;
                    return;
                }
            }


            for (int n = 0; n < kNumSides; n++)
            {
                // Only the core pixel data is kept for each face, and the platform bitmap is
                // released right after.
                cubemaps[n].convertToCore(false);
                if (cubemaps[n].platformBitmap != null)
                {
                    cubemaps[n].platformBitmap.Dispose();
                    cubemaps[n].platformBitmap = null;
                }
            }

            if (saveSettings.exportSpecs.abort)
            {
                if (saveLoadFile != null)
                {
                    // Only faces this task loaded are released; faces that were already held
                    // before saving started are kept.
                    disposeImages();
                }
                saveState = MyBitmap.bitmapSaveState.aborted;
                return;
            }



            convertedMap = new MyBitmap();
            // The output bitmap takes face 0's channel order, so it is laid out like the input.
            convertedMap.coreBitmap = new CoreBitmap(cubemaps[0].coreBitmap.channelOrder);
            convertedMap.coreBitmap.createConverter();
            saveState = MyBitmap.bitmapSaveState.converting;
            bool success = convertCubemap(saveSettings.exportSpecs, convertedMap.coreBitmap);

            saveState = MyBitmap.bitmapSaveState.saving;
            if (saveLoadFile != null)
            {
                disposeImages();
            }

            if (saveSettings.exportSpecs.abort)
            {
                disposeConvertedMap();
                saveState = MyBitmap.bitmapSaveState.aborted;
                return;
            }
            else if (!success)
            {
                disposeConvertedMap();
                saveError = "Failed (1). It's possible there was insufficient memory available.";
                saveState = MyBitmap.bitmapSaveState.failed;
                return;
            }
            // The output's spec size is taken from the stitched core bitmap before converting it
            // back to a platform bitmap.
            convertedMap.specWidth = convertedMap.coreBitmap.width;
            convertedMap.specHeight = convertedMap.coreBitmap.height;

            if (!convertedMap.convertToPlatform(false))
            {
                disposeConvertedMap();
                saveError = "Failed (2). It's possible there was insufficient memory available.";
                saveState = MyBitmap.bitmapSaveState.failed;
                return;
            }

            if (saveSettings.exportSpecs.abort)
            {
                disposeConvertedMap();
                saveState = MyBitmap.bitmapSaveState.aborted;
                return;
            }

            MyMagick magick = new MyMagick();
            // Ownership of the platform bitmap moves to magick; the field is cleared first so that
            // disposeConvertedMap does not release a bitmap magick now holds.
            magick.platformBitmap = convertedMap.platformBitmap;
            convertedMap.platformBitmap = null;
            disposeConvertedMap();

            magick.platformToMagick(true);
            if (saveSettings.exportSpecs.abort)
            {
                magick.dispose();
                saveState = MyBitmap.bitmapSaveState.aborted;
                return;
            }

            MathSpecs3D destSpecs = new MathSpecs3D();
            // The destination sampler specs are stored as text in the file's EXIF user comment.
            destSpecs.fromMathCoord3D(saveSettings.exportSpecs.destSampler);
            string userText = destSpecs.toString();
            magick.setExifUserComment(userText);

            if (!magick.saveFile(null, saveSettings))
            {
                saveError = magick.errorText;
                magick.dispose();
                saveState = MyBitmap.bitmapSaveState.failed;
                return;
            }
            magick.dispose();
            saveState = MyBitmap.bitmapSaveState.success;
        }

        public void dispose()
        {
            disposeImages();
        }

        /// <summary>
        /// Leaves cubemaps set to null rather than to an empty array, and returns the combined
        /// state to empty.
        /// </summary>
        public void disposeImages()
        {
            if (cubemaps != null)
            {
                MyBitmap[] tempArray = cubemaps;
                cubemaps = null;
                for (int n = 0; n < kNumSides; n++)
                {
                    if (tempArray[n] != null)
                    {
                        tempArray[n].dispose();
                        tempArray[n] = null;
                    }
                }
            }
            currentState = MyBitmap.bitmapState.empty;
        }

        /// <summary>
        /// Does nothing unless all six faces have core bitmaps. Otherwise it swaps the +Z and -Z
        /// faces and rotates both X faces and both Z faces by 180 degrees; the Y faces are left
        /// unchanged.
        /// </summary>
        public void makeRightHanded()
        {
            for (int n = 0; n < kNumSides; n++)
            {
                if (cubemaps[n] == null || cubemaps[n].coreBitmap == null)
                {
                    return;
                }
            }

            MyBitmap tempMap = cubemaps[kNegZ];
            cubemaps[kNegZ] = cubemaps[kPosZ];
            cubemaps[kPosZ] = tempMap;

            cubemaps[kPosX].coreBitmap.rotate180();
            cubemaps[kNegX].coreBitmap.rotate180();
            cubemaps[kPosZ].coreBitmap.rotate180();
            cubemaps[kNegZ].coreBitmap.rotate180();
        }

        /// <summary>
        /// Synchronized locks this instance, so polls from the save thread and from other callers
        /// run one at a time.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public MyBitmap.bitmapState getState()
        {
            // Only the two in-progress states are re-evaluated; every other state is returned as
            // stored.
            if (currentState != MyBitmap.bitmapState.loading && currentState != MyBitmap.bitmapState.obtaining)
            {
                return currentState;
            }

            MyBitmap.bitmapState expectState;
            if (currentState == MyBitmap.bitmapState.loading)
            {
                expectState = MyBitmap.bitmapState.ready;
            }
            else
            {
                expectState = MyBitmap.bitmapState.obtainable;
            }
            // Any null face fails the whole cubemap, and the first failed face passes its error
            // on. Any face not yet at the expected state leaves the combined state unchanged for
            // this poll.
            for (int n = 0; n < kNumSides; n++)
            {
                if (cubemaps[n] == null)
                {
                    stateError = "Null cubemap bitmap error.";
                    currentState = MyBitmap.bitmapState.failed;
                    return currentState;
                }
                MyBitmap.bitmapState bState = cubemaps[n].getState();
                if (bState == MyBitmap.bitmapState.failed)
                {
                    stateError = cubemaps[n].stateError;
                    currentState = bState;
                    return currentState;
                }
                if (bState != expectState)
                {
                    return currentState;
                }
            }

            // Reordering happens only when preparation finishes and before the state becomes
            // obtainable, so callers never see the faces mid-move.
            if (autoArrangeSides && expectState == MyBitmap.bitmapState.obtainable)
            {
                arrangeSides();
            }
            currentState = expectState;
            return currentState;
        }
        public MyBitmap.bitmapSaveState getSaveState()
        {
            return saveState;
        }

        public void resetSaveState()
        {
            saveState = MyBitmap.bitmapSaveState.none;
            saveError = null;
        }

        /// <summary>
        /// While stitching, the converter's progress is reported; while saving, 1.0. Otherwise the
        /// slowest face sets the value, and a null face counts as 0: faces at 1, 1, 0.5, 1, 1, 1
        /// give 0.5.
        /// </summary>
        public double getProgress()
        {
            if (saveState == MyBitmap.bitmapSaveState.converting)
            {
                return saveSettings.exportSpecs.progress;
            }
            if (saveState == MyBitmap.bitmapSaveState.saving)
            {
                return 1.0;
            }
            if (cubemaps == null)
            {
                return 0.0;
            }
            double minProgress = 1.0;
            for (int n = 0; n < kNumSides; n++)
            {
                double prog = (cubemaps[n] == null ? 0.0 : cubemaps[n].getProgress());
                if (prog < minProgress)
                {
                    minProgress = prog;
                }
            }
            return minProgress;
        }

        /// <summary>
        /// Sets the abort flag on every face, on the export specs that taskSave checks, and on each
        /// per-face spec, so a running load and a running save both stop.
        /// </summary>
        public void abort()
        {
            if (cubemaps != null)
            {
                for (int n = 0; n < kNumSides; n++)
                {
                    if (cubemaps[n] != null)
                    {
                        cubemaps[n].abort();
                    }
                }
            }
            if (saveSettings != null)
            {
                saveSettings.exportSpecs.abort = true;
                if (saveSettings.cubeSpecs != null)
                {
                    for (int n = 0; n < kNumSides; n++)
                    {
                        if (saveSettings.cubeSpecs[n] != null)
                        {
                            saveSettings.cubeSpecs[n].abort = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works only from the empty state. A null reference moves the state to failed without
        /// setting stateError. Each face slot n loads fileNames[n] from filePath with normal alpha
        /// handling.
        /// </summary>
        public void beginLoading(CoreCubeRef cubemapFile)
        {
            if (currentState != MyBitmap.bitmapState.empty)
            {
                return;
            }
            if (cubemapFile == null)
            {
                currentState = MyBitmap.bitmapState.failed;
                return;
            }

            currentState = MyBitmap.bitmapState.loading;

            for (int n = 0; n < kNumSides; n++)
            {
                if (cubemaps[n] != null)
                {
                    cubemaps[n].dispose();
                    cubemaps[n] = null;
                }
            }

            MyBitmap.alphaProcs alphaProc = MyBitmap.alphaProcs.normal;

            for (int n = 0; n < kNumSides; n++)
            {
                cubemaps[n] = new MyBitmap();
                cubemaps[n].loadFromFile(cubemapFile.filePath, cubemapFile.fileNames[n], alphaProc);
            }
        }

        /// <summary>
        /// Works only once loading has reached ready. Each face is asked for an obtainable version
        /// limited to the renderer's maximum texture size, with premultiplied alpha and no full
        /// filtering, and its declared slot is recorded for arrangeSides.
        /// </summary>
        public void beginPreparing(bool autoArrangeSides)
        {
            if (currentState != MyBitmap.bitmapState.ready)
            {
                return;
            }
            currentState = MyBitmap.bitmapState.obtaining;

            bool fullFiltering = false;
            int maxTextureSize = MyRender.getMaxTextureSize();
            this.autoArrangeSides = autoArrangeSides;

            for (int n = 0; n < kNumSides; n++)
            {
                sideIndexFromFile[n] = -1;
                if (cubemaps[n] != null)
                {
                    if (cubemaps[n].spec360 != null)
                    {
                        sideIndexFromFile[n] = cubemaps[n].spec360.cubeIndex;
                    }
                    cubemaps[n].makeObtainable(true, true, maxTextureSize, fullFiltering, MyBitmap.kPremultiplyAlpha);
                }
            }
        }

        /// <summary>
        /// The settings and the file reference are copied into objects this instance keeps and
        /// reuses. A null file reference clears any earlier one, so taskSave then uses the faces
        /// already held. saveState is set before the thread starts, so pollers never see none while
        /// the save is pending.
        /// </summary>
        public void beginSaving(CoreCubeRef cubemapFile, MyBitmapSave settings)
        {
            if (saveSettings == null)
            {
                saveSettings = new MyBitmapSave();
            }
            saveSettings.copy(settings);

            if (cubemapFile != null)
            {
                if (saveLoadFile == null)
                {
                    saveLoadFile = new CoreCubeRef();
                }
                saveLoadFile.copy(cubemapFile);
            }
            else if (saveLoadFile != null)
            {
                saveLoadFile.dispose();
                saveLoadFile = null;
            }

            saveError = null;
            saveState = MyBitmap.bitmapSaveState.loading;
            MyTask.beginTaskInNewThread(taskSave);
        }

        /// <summary>
        /// First tries the slots the files declare, and otherwise reorders the four side faces by
        /// matching their edges, assuming the +Y and -Y faces are already in place.
        /// </summary>
        public void arrangeSides()
        {

            int sidesGood = 0;
            for (int n = 0; n < kNumSides; n++)
            {
                if (cubemaps[n] == null || cubemaps[n].coreBitmap == null)
                {
                    return;
                }

                // A face counts as good when its declared slot is in 0..5 and no earlier face
                // declared the same slot; six good faces therefore form a permutation.
                if (sideIndexFromFile[n] >= 0 && sideIndexFromFile[n] < kNumSides)
                {
                    int j = n - 1;
                    for (; j >= 0 && sideIndexFromFile[j] != sideIndexFromFile[n]; j--) ;
                    if (j < 0)
                    {
                        sidesGood++;
                    }
                }
            }
            if (sidesGood == kNumSides)
            {
                // Each face is copied to its recorded place in a new array, so faces already
                // placed are never moved again.
                MyBitmap[] arranged = new MyBitmap[kNumSides];
                for (int n = 0; n < kNumSides; n++)
                {
                    // For example, declared slots 4,5,0,1,2,3 place face 0 in slot 4, face 1 in
                    // slot 5, and so on.
                    arranged[sideIndexFromFile[n]] = cubemaps[n];
                }
                for (int n = 0; n < kNumSides; n++)
                {
                    cubemaps[n] = arranged[n];
                }
                return;
            }

            // Mismatch starts at 2.0, so the first candidate scoring below it wins. The current +Z
            // face gets a 0.005 bonus so that near-ties leave it where it is. The side constants
            // passed to compareEdges select which edges are compared.
            double mismatch = 2.0;
            int bestSide = 4;
            for (int n = 0; n < kNumSides; n++)
            {
                if (n == kPosY || n == kNegY)
                {
                    continue;
                }
                double testMM = cubemaps[n].coreBitmap.compareEdges(cubemaps[kPosY].coreBitmap, kPosY) +
                    cubemaps[n].coreBitmap.compareEdges(cubemaps[kNegY].coreBitmap, kPosX);
                if (n == kPosZ)
                {
                    testMM -= 0.005;
                }
                if (testMM < mismatch)
                {
                    mismatch = testMM;
                    bestSide = n;
                }
            }
            // The winner moves into +Z together with its opposite face: if +X wins, +X and -X go
            // to +Z and -Z, and the old Z faces take the X slots.
            if (bestSide == kNegZ)
            {
                MyBitmap tempMap = cubemaps[kPosZ];
                cubemaps[kPosZ] = cubemaps[kNegZ];
                cubemaps[kNegZ] = tempMap;
            }
            else if (bestSide == kPosX)
            {
                MyBitmap tempMap0 = cubemaps[kPosZ];
                MyBitmap tempMap1 = cubemaps[kNegZ];

                cubemaps[kPosZ] = cubemaps[kPosX];
                cubemaps[kNegZ] = cubemaps[kNegX];

                cubemaps[kPosX] = tempMap0;
                cubemaps[kNegX] = tempMap1;
            }
            else if (bestSide == kNegX)
            {
                MyBitmap tempMap0 = cubemaps[kPosZ];
                MyBitmap tempMap1 = cubemaps[kNegZ];

                cubemaps[kPosZ] = cubemaps[kNegX];
                cubemaps[kNegZ] = cubemaps[kPosX];

                cubemaps[kNegX] = tempMap0;
                cubemaps[kPosX] = tempMap1;
            }

            // Of the faces not yet fixed, the one whose edge best matches the chosen +Z face goes
            // into +X, with the same bonus favouring the face already there.
            mismatch = 2.0;
            bestSide = 0;
            for (int n = 0; n < kNumSides; n++)
            {
                if (n == kPosY || n == kNegY || n == kPosZ)
                {
                    continue;
                }
                double testMM = cubemaps[n].coreBitmap.compareEdges(cubemaps[kPosZ].coreBitmap, kNegY);
                if (n == kPosX)
                {
                    testMM -= 0.005;
                }
                if (testMM < mismatch)
                {
                    mismatch = testMM;
                    bestSide = n;
                }
            }
            if (bestSide != kPosX)
            {
                MyBitmap tempMap = cubemaps[kPosX];
                cubemaps[kPosX] = cubemaps[bestSide];
                cubemaps[bestSide] = tempMap;
            }

            // The last comparison picks -X from the two faces still free; whichever face remains
            // ends up in -Z.
            mismatch = 2.0;
            bestSide = kNegX;
            for (int n = 0; n < kNumSides; n++)
            {
                if (n == kPosY || n == kNegY || n == kPosZ || n == kPosX)
                {
                    continue;
                }
                double testMM = cubemaps[n].coreBitmap.compareEdges(cubemaps[kPosZ].coreBitmap, kNegX);
                if (n == kNegX)
                {
                    testMM -= 0.005;
                }
                if (testMM < mismatch)
                {
                    mismatch = testMM;
                    bestSide = n;
                }
            }
            if (bestSide != kNegX)
            {
                MyBitmap tempMap = cubemaps[kNegX];
                cubemaps[kNegX] = cubemaps[bestSide];
                cubemaps[bestSide] = tempMap;
            }

        }

        /// <summary>
        /// Gives destMap a new converter and passes this cubemap as the source of the six faces;
        /// the result reports whether the conversion succeeded.
        /// </summary>
        public bool convertCubemap(ToolConvert360 specs, CoreBitmap destMap)
        {
            destMap.createConverter();
            return destMap.converter.convertCubemap(specs, destMap, this);
        }
    }
}
