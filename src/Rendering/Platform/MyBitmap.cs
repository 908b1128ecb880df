/*
 * Wraps one image held either as a System.Drawing bitmap or as a CoreBitmap pixel buffer, with
 * MyMagick, PngImage and ImportGif as decoders behind it. Loading, preparing for use and saving
 * are each handed to MyTask.beginTaskInNewThread and report through state enums that callers poll.
 * Loading moves empty through loading to ready; makeObtainable moves ready through obtaining to
 * obtainable; a failure sets failed and stores an error string. Animated GIF, PNG and MyMagick
 * images step frames in place and rebuild the core buffer for each frame. Saving may reload the
 * source, reproject it and write either one file or six cube faces on parallel tasks.
 */
using System;
using System.Linq;
using System.Text;
using Rendering.FileIO;
using Rendering.Core;
using Rendering.Tools;
using Rendering.Mathe;

namespace Rendering.Platform
{
    /// <summary>
    /// Background tasks write these fields and callers read them with no locking in this class, so
    /// the state enums are the only sign that a task's results are in place. Each final state is
    /// set last, after the bitmaps, spec fields and error text it announces.
    /// </summary>
    public class MyBitmap
    {
        #region Public enums and variables

        /// <summary>
        /// Load and preparation lifecycle: loading runs taskLoad or taskLoadSequence and ends in
        /// ready or failed; obtaining runs taskMakeObtainable and ends in obtainable or failed. The
        /// save tasks turn ready back into empty so that loadFromFile will reload.
        /// </summary>
        public enum bitmapState { empty = 0, loading, ready, obtaining, obtainable, failed };
        /// <summary>
        /// Save lifecycle reported by getSaveState: loading until the export starts, converting
        /// while reprojection runs, saving while the file is written, then success, aborted or
        /// failed. The same values track each cube face in cubemapState.
        /// </summary>
        public enum bitmapSaveState { none = 0, loading, converting, saving, success, aborted, failed };
        /// <summary>
        /// How taskLoad treats alpha after loading: normal keeps it, discard always strips it to
        /// 24-bit, and discardIfUnused strips it only when the alpha is found to be all solid.
        /// </summary>
        public enum alphaProcs { normal = 0, discard, discardIfUnused };

        /// <summary>
        /// Premultiplied flag reported by images that have no alpha, so alpha-less images all
        /// report this global default; it is also the starting value of specPremultiplied.
        /// </summary>
        public static Boolean kPremultiplyAlpha = true;

        /// <summary>
        /// Inserted before the extension of the save name for cube faces 0 to 5 in
        /// taskSaveCubemapSide, so the suffix order has to match the cubeIndex values set in
        /// saveToFile.
        /// </summary>
        private static String[] kCubeSuffixes = new string[] { "-pos-x", "-neg-x", "-pos-y", "-neg-y", "-pos-z", "-neg-z" };

        /// <summary>
        /// One shared white brush for drawText, so text is always drawn white.
        /// </summary>
        private static System.Drawing.Brush textBrushWhite = new System.Drawing.SolidBrush(System.Drawing.Color.White);

        /// <summary>
        /// Settings of one pending file sequence queued by loadAsAnimation with setupOnly; any
        /// MyBitmap whose loadFromFile name matches its fileName loads that sequence instead of a
        /// single file. Being static, it holds one sequence at a time and a new setup overwrites
        /// the last.
        /// </summary>
        private static MyBitmap animSetup = null;

        /// <summary>
        /// Separator between a file name and its parameters; loadFromFile splits at its first
        /// occurrence, so "a.jpg?metadata" gives fileName "a.jpg" and fileParams "?metadata".
        /// </summary>
        public const String kFileParamTag = "?";
        /// <summary>
        /// When fileParams contains this text, taskLoad also extracts metadata into exifData.
        /// </summary>
        public const String kFileParamMetadata = "?metadata";

        #endregion

        #region Public members and methods

        /// <summary>
        /// Each instance gets its own MyMagick here, so magickBitmap stays non-null until dispose;
        /// every other member starts empty, with specPremultiplied following kPremultiplyAlpha.
        /// </summary>
        public MyBitmap()
        {
            currentState = bitmapState.empty;
            saveState = bitmapSaveState.none;
            stateError = null;
            saveError = null;
            saveSettings = null;
            coreBitmap = null;
            platformBitmap = null;
            magickBitmap = new MyMagick();
            pngImage = null;
            pngPrevBitmap = null;
            // -1 means no PNG frame has been rendered yet, so a first pngGoToFrame(0, ...) is
            // never skipped as a repeat.
            pngCurFrame = -1;
            exifData = null;
            filePath = null;
            fileName = "";
            fileParams = "";
            taskAlphaProc = alphaProcs.normal;
            loadPlatform = false;
            spec360 = null;
            specWidth = 0;
            specHeight = 0;
            origWidth = 0;
            origHeight = 0;
            specHasAlpha = false;
            specPremultiplied = kPremultiplyAlpha;
            specTileable = false;
            bitmapGraphics = null;
            taskAnimPath = "";
            taskAnimFiles = null;
            taskAnimDelay = 0;
            taskAnimClamp = 0;
            taskAnimScale = 0;
            taskForTexture = false;
            taskDisposeOriginal = false;
            taskPowerOfTwo = false;
            taskPremultiply = false;
            taskMaxSize = 0;
            gifReader = null;
        }
        
        /// <summary>
        /// Releases each owned decoder, bitmap and metadata object and nulls its reference, so a
        /// second call does nothing. currentState is left as it was; bitmapGraphics is released by
        /// bitmapUnlock and saveSettings by the save tasks.
        /// </summary>
        public void dispose()
        {
            if (exifData != null)
            {
                exifData.dispose();
                exifData = null;
            }
            if (gifReader != null)
            {
                gifReader.dispose();
                gifReader = null;
            }
            if (coreBitmap != null)
            {
                coreBitmap.dispose();
                coreBitmap = null;
            }
            if (platformBitmap != null)
            {
                platformBitmap.Dispose();
                platformBitmap = null;
            }
            if (magickBitmap != null)
            {
                magickBitmap.dispose();
                magickBitmap = null;
            }
            if (pngImage != null)
            {
                pngImage.dispose();
                pngImage = null;
            }
            if (pngPrevBitmap != null)
            {
                pngPrevBitmap.Dispose();
                pngPrevBitmap = null;
            }
            if (spec360 != null)
            {
                spec360 = null;
            }
        }

        /// <summary>
        /// Polled by callers and by the save tasks to wait for a load; the value is written from
        /// task threads.
        /// </summary>
        public bitmapState getState()
        {
            return currentState;
        }

        /// <summary>
        /// Reports saving instead of loading once MyMagick says its save has begun, and stores the
        /// promotion so later calls agree. The taskSave path never sets saving itself, so this is
        /// the only way that path shows it.
        /// </summary>
        public bitmapSaveState getSaveState()
        {
            if (saveState == bitmapSaveState.loading && magickBitmap.saveHasBegun)
            {
                saveState = bitmapSaveState.saving;
            }
            return saveState;
        }

        /// <summary>
        /// Returns the save state to none and clears the error after a finished save has been read;
        /// it does not stop a running save, which abort does.
        /// </summary>
        public void resetSaveState()
        {
            saveState = bitmapSaveState.none;
            saveError = null;
        }

        /// <summary>
        /// Because the constructor always creates magickBitmap, the answer comes from MyMagick
        /// while the object is alive; the taskAnimFiles check applies only after dispose has nulled
        /// magickBitmap.
        /// </summary>
        public Boolean isFileSequence()
        {
            if (magickBitmap != null)
            {
                return magickBitmap.isFileSequence();
            }
            else
            {
                return (taskAnimFiles != null);
            }
        }

        /// <summary>
        /// Looks in three places in order and returns the first non-empty result: parsed exifData,
        /// then MyMagick's metadata, then property 0x9286 of the System.Drawing bitmap decoded as
        /// UTF-8. Returns null when none has it; taskLoad passes the result to MathSpecs3D to
        /// detect a 360 specification.
        /// </summary>
        public String getExifUserComment()
        {
            String userComment;

            if (exifData != null)
            {
                userComment = exifData.getUserComment();
                if (userComment != null && userComment.Length > 0)
                {
                    return userComment;
                }
            }

            if (magickBitmap != null)
            {
                userComment = magickBitmap.getExifUserComment();
                if (userComment != null && userComment.Length > 0)
                {
                    return userComment;
                }
            }

            if (platformBitmap == null)
            {
                return null;
            }

            #pragma warning disable 0618 // We know this is undocumented. No warnings, please.
            // PropertyIdList is checked first because GetPropertyItem throws for an id the image
            // does not have.
            if (Array.IndexOf(platformBitmap.PropertyIdList, 0x9286) < 0)
            {
                return null;
            }

            #pragma warning disable 0618 // We know this is undocumented. No warnings, please.
            System.Drawing.Imaging.PropertyItem propItem = platformBitmap.GetPropertyItem(0x9286);
            #pragma warning restore 0618
                        // The bytes are decoded as UTF-8, the same encoding setExifUserComment
                        // writes; nothing is trimmed, so any header or trailing zero byte in the
                        // stored value stays in the returned string.
                        return System.Text.Encoding.UTF8.GetString(propItem.Value);
        }

        /// <summary>
        /// Writes the comment to both holders, MyMagick and the System.Drawing bitmap, so either
        /// save path carries it; the platform copy is skipped when there is no platform bitmap.
        /// </summary>
        public void setExifUserComment(String comment)
        {
            if (magickBitmap != null)
            {
                magickBitmap.setExifUserComment(comment);
            }

            if (platformBitmap == null)
            {
                return;
            }

            // GetPropertyItem throws when the image has no 0x9286 property, so a new item is made
            // for an image that lacks one.
            System.Drawing.Imaging.PropertyItem propItem;
            if (Array.IndexOf(platformBitmap.PropertyIdList, 0x9286) >= 0)
            {
                propItem = platformBitmap.GetPropertyItem(0x9286);
            }
            else
            {
                // PropertyItem has no public constructor, so reflection with nonPublic set creates
                // one, and its id and type are filled in by hand.
                propItem = (System.Drawing.Imaging.PropertyItem)Activator.CreateInstance(typeof(System.Drawing.Imaging.PropertyItem), true);
                propItem.Id = 0x9286;
                propItem.Type = 7;
            }
            // Len is kept equal to the byte count of the new value.
            propItem.Value = System.Text.Encoding.UTF8.GetBytes(comment);
            propItem.Len = propItem.Value.Length;
            platformBitmap.SetPropertyItem(propItem);
        }

        /// <summary>
        /// Creates one Graphics for repeated drawing, which drawErase uses while it exists; calling
        /// it again keeps the first Graphics. Pair it with bitmapUnlock to release it.
        /// </summary>
        public void bitmapLock()
        {
            if (platformBitmap != null)
            {
                if (bitmapGraphics == null)
                {
                    bitmapGraphics = System.Drawing.Graphics.FromImage(platformBitmap);
                }
            }
        }

        public void bitmapUnlock()
        {
            if (bitmapGraphics != null)
            {
                bitmapGraphics.Dispose();
                bitmapGraphics = null;
            }
        }

        /// <summary>
        /// Makes a blank premultiplied 32-bit ARGB canvas of the given size, cleared to fully
        /// transparent, and marks the object ready without any load task. A zero or negative size
        /// returns false and changes nothing.
        /// </summary>
        public Boolean createBitmap(int width, int height)
        {
            if (width <= 0 || height <= 0)
            {
                return false;
            }

            platformBitmap = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            if (platformBitmap == null)
            {
                return false;
            }

            // A temporary Graphics clears the new pixels; SourceCopy writes the zero colour
            // directly instead of blending it.
            System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(platformBitmap);
            graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            graph.Clear(System.Drawing.Color.FromArgb(0));
            graph.Dispose();

            specWidth = width;
            specHeight = height;
            origWidth = specWidth;
            origHeight = specHeight;
            // Alpha and premultiplication flags are derived from the pixel format; for the format
            // created above this gives specHasAlpha and specPremultiplied both true.
            if (platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb
              || platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                specHasAlpha = true;
                if (platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb)
                {
                    specPremultiplied = true;
                }
                else
                {
                    specPremultiplied = false;
                }
            }
            else
            {
                specHasAlpha = false;
                specPremultiplied = kPremultiplyAlpha;
            }

            specTileable = false;
            currentState = bitmapState.ready;

            return true;
        }

        /// <summary>
        /// Fills the whole bitmap with one ARGB colour, using the locked Graphics while bitmapLock
        /// is active and a temporary one otherwise. Does nothing without a platform bitmap;
        /// Color.FromArgb throws for components outside 0 to 255.
        /// </summary>
        public void drawErase(int r, int g, int b, int a)
        {
            if (platformBitmap == null)
            {
                return;
            }

            if (bitmapGraphics != null)
            {
                bitmapGraphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                bitmapGraphics.Clear(System.Drawing.Color.FromArgb(a, r, g, b));
                return;
            }

            System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(platformBitmap);
            graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
            graph.Clear(System.Drawing.Color.FromArgb(a, r, g, b));
            graph.Dispose();
        }

        /// <summary>
        /// Queues the load through MyTask.beginTaskInNewThread and sets loading; taskSaveExport and
        /// taskSaveCubemap poll getState until it leaves loading. A call on an object that already
        /// has a platform bitmap or a non-empty state is ignored, except for the queued-sequence
        /// case below.
        /// </summary>
        public void loadFromFile(String path, String file, alphaProcs alphaProc)
        {
            // Check for the special case in which this particular file is currently pending animation load.
            if (file.Split(kFileParamTag[0])[0].Equals(getQueuedSequenceName()))
            {
                // The file name before any '?' is compared with the queued sequence's fileName;
                // getQueuedSequenceName returns null when nothing is queued and Equals(null) is
                // false, so ordinary loads fall through. This branch runs before the
                // already-loaded check and passes setupOnly false, so it starts a sequence load on
                // this object.
                filePath = path;
                fileName = file;
                String seqPath = animSetup.taskAnimPath;
                String[] seqFiles = animSetup.taskAnimFiles;
                double seqScale = animSetup.taskAnimScale;
                int seqClamp = animSetup.taskAnimClamp;
                int seqDelay = animSetup.taskAnimDelay;
                loadAsAnimation(seqPath, seqFiles, seqScale, seqClamp, seqDelay, false);
                return;
            }

            // Don't load the file if this object already exists.
            if (platformBitmap != null || currentState != bitmapState.empty)
            {
                return;
            }
            
            filePath = path;
            fileName = file;
            taskAlphaProc = alphaProc;

            // Extract any first-detected file-name parameters.
            if (fileName.Contains(kFileParamTag))
            {
                // Only the first '?' splits: "b.png?x?metadata" keeps "?x?metadata" as fileParams,
                // which still passes the metadata check because Contains is used.
                int paramStart = fileName.IndexOf(kFileParamTag);
                fileParams = fileName.Substring(paramStart);
                fileName = fileName.Substring(0, paramStart);
            }
            else
            {
                fileParams = "";
            }
            
            // Check for special file types that do not actually require loading.
            if (fileName.StartsWith("*"))
            {
                // A leading '*' names an entry that is never loaded: the star is removed and the
                // state becomes ready with no bitmap, so makeObtainable later returns without
                // doing anything.
                fileName = fileName.Substring(1);
                currentState = bitmapState.ready;
                return;
            }

            // State becomes loading before the task starts, so a poller never sees empty between
            // this call and the task.
            currentState = bitmapState.loading;
            MyTask.beginTaskInNewThread(taskLoad);
        }

        public void loadFromFile(String path, String file)
        {
            loadFromFile(path, file, alphaProcs.normal);
        }

        /// <summary>
        /// With setupOnly, records the sequence on the static animSetup and returns, so the next
        /// loadFromFile naming it is routed here; otherwise copies the arguments into this object
        /// and starts taskLoadSequence. An empty file list does nothing and leaves the state
        /// unchanged.
        /// </summary>
        public void loadAsAnimation(String pathName, String[] fileNames, double scaleFactor, int clampSize, int frameDelay, Boolean setupOnly)
        {
            int numFiles = fileNames.Length;
            if (numFiles < 1)
            {
                return;
            }

            if (setupOnly)
            {
                // Unlike when creating the first static-file MyBitmap, we have free reign to update properties of the prepped file-sequence version.
                if (animSetup == null)
                {
                    animSetup = new MyBitmap();
                }

                animSetup.taskAnimScale = scaleFactor;
                animSetup.taskAnimClamp = clampSize;
                animSetup.taskAnimDelay = frameDelay;
                animSetup.taskAnimPath = pathName;
                animSetup.taskAnimFiles = new string[numFiles];
                // The list is copied element by element, so later changes to the caller's array do
                // not alter the queued sequence.
                for (int i = 0; i < numFiles; i++)
                {
                    animSetup.taskAnimFiles[i] = fileNames[i];
                }

                animSetup.filePath = pathName;
                // The queued name is MyFile.getFileName's result for the first file with the
                // length of its extension cut from the end; loadFromFile compares its file
                // argument, up to any '?', against this.
                animSetup.fileName = MyFile.getFileName(fileNames[0]);
                String ext = MyFile.getExtension(animSetup.fileName);
                animSetup.fileName = animSetup.fileName.Substring(0, (animSetup.fileName.Length - ext.Length));

                return;
            }

            taskAnimScale = scaleFactor;
            taskAnimClamp = clampSize;
            taskAnimDelay = frameDelay;
            taskAnimPath = pathName;
            taskAnimFiles = new string[numFiles];
            for (int i = 0; i < numFiles; i++)
            {
                taskAnimFiles[i] = fileNames[i];
            }
            currentState = bitmapState.loading;
            MyTask.beginTaskInNewThread(taskLoadSequence);
        }

        /// <summary>
        /// Copies the settings into an owned MyBitmapSave and picks a save task by destination
        /// projection: cubemap writes six faces, any other non-flat360 type reprojects and writes
        /// one file, and flat360 saves the loaded image directly. The chosen task disposes and
        /// nulls saveSettings when it ends.
        /// </summary>
        public void saveToFile(MyBitmapSave settings)
        {
            if (saveSettings == null)
            {
                saveSettings = new MyBitmapSave();
            }

            saveSettings.copy(settings);
            saveError = null;
            saveState = bitmapSaveState.loading;

            // For cubemaps, six output buffers and six copies of the export specs are prepared
            // before the task starts, each copy carrying its cubeIndex; taskSaveCubemapSide
            // indexes these arrays by face number.
            if (saveSettings.exportSpecs.destSampler.uvType == MathUV360.cubemap)
            {
                if (saveSettings.cubemaps == null)
                {
                    saveSettings.cubemaps = new CoreBitmap[6];
                }
                if (saveSettings.cubeSpecs == null)
                {
                    saveSettings.cubeSpecs = new ToolConvert360[6];
                    for (int i = 0; i < 6; i++)
                    {
                        saveSettings.cubeSpecs[i] = new ToolConvert360();
                    }
                }
                if (saveSettings.cubemapState == null)
                {
                    saveSettings.cubemapState = new bitmapSaveState[6];
                }

                for (int i = 0; i < 6; i++)
                {
                    // Buffers left from an earlier save are disposed and replaced, so each save
                    // starts from empty BGRA faces.
                    if (saveSettings.cubemaps[i] != null)
                    {
                        saveSettings.cubemaps[i].dispose();
                        saveSettings.cubemaps[i] = null;
                    }
                    saveSettings.cubemaps[i] = new CoreBitmap(CoreBitmap.kBGRA);
                    saveSettings.cubeSpecs[i].copy(saveSettings.exportSpecs);
                    saveSettings.cubeSpecs[i].destSampler.uvType = MathUV360.cubemap;
                    saveSettings.cubeSpecs[i].destSampler.cubeIndex = i;
                    saveSettings.cubemapState[i] = bitmapSaveState.converting;
                }
                // abort sets this flag, so it is cleared here before the new cube save begins.
                saveSettings.exportSpecs.abort = false;
                
                MyTask.beginTaskInNewThread(taskSaveCubemap);
            }
            else if (saveSettings.exportSpecs.destSampler.uvType != MathUV360.flat360)
            {
                MyTask.beginTaskInNewThread(taskSaveExport);
            }
            else
            {
                MyTask.beginTaskInNewThread(taskSave);
            }
        }

        /// <summary>
        /// Runs taskLoad synchronously on the calling thread with loadPlatform set, which skips the
        /// PNG, GIF and TGA readers and tries System.Drawing first for its supported types even
        /// when they may animate. Unlike loadFromFile it does not check the state, parse '?'
        /// parameters or set loading beforehand.
        /// </summary>
        public void loadPlatformBitmap(String path, String file)
        {
            filePath = path;
            fileName = file;
            taskAlphaProc = alphaProcs.normal;
            loadPlatform = true;
            taskLoad();
            loadPlatform = false;
        }

        /// <summary>
        /// The count comes from the first source present: a file sequence, the GIF reader, the PNG
        /// (at least 1 even for a still image), MyMagick when it holds an image, otherwise 1.
        /// </summary>
        public int numFrames()
        {
            if (taskAnimFiles != null)
            {
                return taskAnimFiles.Length;
            }
             
            if (gifReader != null)
            {
                return gifReader.numFrames;
            }

            if (pngImage != null)
            {
                if (pngImage.getNumFrames() >= 1)
                {
                    return pngImage.getNumFrames();
                }
                else
                {
                    return 1;
                }
            }

            if (magickBitmap != null && magickBitmap.hasImage())
            {
                return magickBitmap.numFrames();
            }

            return 1;
        }

        /// <summary>
        /// Total length in seconds from the GIF reader, the PNG or MyMagick, checked in that order;
        /// 0 when none of them is present.
        /// </summary>
        public double fullDuration()
        {
            if (gifReader != null)
            {
                return gifReader.duration;
            }

            if (pngImage != null)
            {
                return pngImage.getDuration();
            }

            if (magickBitmap != null && magickBitmap.hasImage())
            {
                return magickBitmap.fullDuration();
            }

            return 0;
        }

        /// <summary>
        /// Per-frame delay in seconds. GIF delays are held in hundredths, so a delay of 7 gives
        /// 0.07. PNG frames read the frame-control chunk for that frame, taking offsets 20 and 22
        /// as numerator and denominator, so 1 and 30 give about 0.033. Out-of-range indexes fall
        /// through to MyMagick or 0.
        /// </summary>
        public double frameDuration(int frameIndex)
        {
            if (gifReader != null && frameIndex >= 0 && frameIndex < gifReader.numFrames)
            {
                return (double)gifReader.theFrames[frameIndex].delay / 100.0;
            }

            if (pngImage != null && frameIndex >= 0 && frameIndex < pngImage.getNumFrames())
            {
                int chunkIndex = pngImage.getNthChunk(PngChunk.kChunkType_fcTL, frameIndex);
                PngChunk frameCtrl = pngImage.theChunks[chunkIndex];
                int numer = frameCtrl.getInt16(20);
                int denom = frameCtrl.getInt16(22);
                // This is floating-point division, so a zero denominator yields infinity, or NaN
                // when both values are zero, rather than an exception.
                return ((double)numer) / ((double)denom);
            }

            if (magickBitmap != null && magickBitmap.hasImage())
            {
                return magickBitmap.frameDuration(frameIndex);
            }

            return 0;
        }

        /// <summary>
        /// Spreads a total duration evenly over the GIF frames and also passes it to MyMagick.
        /// Single-frame GIFs are left unchanged, and PNG timing is not changed here.
        /// </summary>
        public void setFullDuration(double duration)
        {
            if (gifReader != null)
            {
                if (gifReader.numFrames > 1)
                {
                    // Delay per frame in hundredths, rounded to nearest: 1.0 s over 3 frames gives
                    // 33.33 + 0.5, truncated to 33, so the stored duration becomes 0.99 s rather
                    // than 1.0.
                    int frameDelay = (int)(((duration / ((double)gifReader.numFrames)) * 100.0) + 0.5);
                    int curFrame = 0;
                    while (curFrame < gifReader.numFrames)
                    {
                        gifReader.theFrames[curFrame].delay = frameDelay;
                        ++curFrame;
                    }
                    gifReader.duration = ((double)(gifReader.numFrames * frameDelay)) / 100.0;
                }
            }

            if (magickBitmap != null && magickBitmap.hasImage())
            {
                magickBitmap.setFullDuration(duration);
            }
        }

        /// <summary>
        /// For PNG this is pngCurFrame, which is -1 until the first frame has been rendered.
        /// </summary>
        public int currentFrame()
        {
            if (gifReader != null)
            {
                return gifReader.currentFrame;
            }

            if (pngImage != null)
            {
                return pngCurFrame;
            }

            if (magickBitmap != null && magickBitmap.hasImage())
            {
                return magickBitmap.currentFrame();
            }

            return 0;
        }

        /// <summary>
        /// Rewinds each present decoder. For MyMagick the platform bitmap is lent to it for the
        /// frame change and taken back, then taskMakeObtainable runs synchronously with the
        /// settings of the last makeObtainable call, keeping the platform bitmap for later frames.
        /// For PNG nothing happens when frame 0 is already current, because pngGoToFrame skips
        /// repeats.
        /// </summary>
        public void goToFirstFrame()
        {
            if (gifReader != null)
            {
                gifReader.goToFirstFrame();
            }
            if (pngImage != null)
            {
                pngGoToFrame(0, true);
            }

            if (magickBitmap != null && magickBitmap.hasImage())
            {
                // The old core buffer is dropped so that convertToCore inside taskMakeObtainable
                // rebuilds it from the new frame instead of returning early.
                if (coreBitmap != null)
                {
                    coreBitmap.dispose();
                    coreBitmap = null;
                }
                magickBitmap.platformBitmap = platformBitmap;
                magickBitmap.goToFirstFrame();
                platformBitmap = magickBitmap.platformBitmap;
                magickBitmap.platformBitmap = null;

                taskDisposeOriginal = false;
                taskMakeObtainable();
            }
        }

        /// <summary>
        /// Advances each present decoder by one frame; PNG wraps from the last frame to 0. MyMagick
        /// frames are rebuilt into the core buffer as in goToFirstFrame.
        /// </summary>
        public void goToNextFrame()
        {
            if (gifReader != null)
            {
                if (coreBitmap != null)
                {
                    // The GIF reader was given this coreBitmap in prepFile, so a buffer left
                    // bottom-to-top is flipped back before the next frame is written into it.
                    if (coreBitmap.bottomToTop)
                    {
                        coreBitmap.flipVertically(true);
                    }
                }
                gifReader.goToNextFrame();
            }

            if (pngImage != null)
            {
                int nextFrame = pngCurFrame + 1;
                if (nextFrame >= pngImage.getNumFrames())
                {
                    nextFrame = 0;
                }
                pngGoToFrame(nextFrame, true);
            }

            if (magickBitmap != null && magickBitmap.hasImage())
            {
                if (coreBitmap != null)
                {
                    coreBitmap.dispose();
                    coreBitmap = null;
                }
                magickBitmap.platformBitmap = platformBitmap;
                magickBitmap.goToNextFrame();
                platformBitmap = magickBitmap.platformBitmap;
                magickBitmap.platformBitmap = null;

                taskDisposeOriginal = false;
                taskMakeObtainable();
            }
        }

        /// <summary>
        /// Requests cancellation by setting flags that the save tasks, the GIF reader and MyMagick
        /// check; it returns without waiting for them to stop.
        /// </summary>
        public void abort()
        {
            if (saveSettings != null)
            {
                saveSettings.exportSpecs.abort = true;
            }

            if (gifReader != null)
            {
                gifReader.abort();
            }
            
            if (magickBitmap != null)
            {
                magickBitmap.abort();
            }
        }

        /// <summary>
        /// During a cubemap save the slowest face's progress is reported, so faces at 0.9, 0.4 and
        /// four at 1.0 give 0.4. Otherwise, while converting, the export spec's progress is used;
        /// in any other case MyMagick's progress, or 0 after dispose.
        /// </summary>
        public double getProgress()
        {
            if (saveState == bitmapSaveState.loading || saveState == bitmapSaveState.converting || saveState == bitmapSaveState.saving)
            {
                if (saveSettings.exportSpecs.destSampler.uvType == MathUV360.cubemap)
                {
                    double lowestState = 1;
                    for (int i = 0; i < 6; i++)
                    {
                        if (saveSettings.cubeSpecs[i].progress < lowestState)
                        {
                            lowestState = saveSettings.cubeSpecs[i].progress;
                        }
                    }
                    return lowestState;
                }
            }
            if (saveState == bitmapSaveState.converting)
            {
                return saveSettings.exportSpecs.progress;
            }
            
            if (magickBitmap != null)
            {
                return magickBitmap.getProgress();
            }

            return 0;
        }

        public int getProgressFrame()
        {
            if (magickBitmap != null)
            {
                return magickBitmap.getProgressFrame();
            }

            return -1;
        }

        /// <summary>
        /// Starts taskMakeObtainable, which builds the CoreBitmap callers use, optionally capped in
        /// size, row-flipped and reordered for textures. It runs only from ready with a bitmap
        /// present; otherwise it returns with the state unchanged, so a caller waiting for
        /// obtainable keeps seeing the old state.
        /// </summary>
        public void makeObtainable(Boolean forTexture, Boolean disposeOriginal, int maxSize, Boolean powerOfTwo, Boolean premultiply)
        {
            if (currentState != bitmapState.ready)
            {
                // Should never arrive at this state when current state not initialized to ready.
                return;
            }
            if (platformBitmap == null && coreBitmap == null)
            {
                // Should never arrive at this state when no files loaded.
                return;
            }

            currentState = bitmapState.obtaining;
            
            taskForTexture = forTexture;
            taskDisposeOriginal = disposeOriginal;

            // Animated PNG and MyMagick images keep their platform bitmap, because later frames
            // are composited onto it or swapped through it by the frame-change methods.
            if (pngImage != null && pngImage.getNumFrames() > 1)
            {
                // Explicitly disable disposal for animated images.
                taskDisposeOriginal = false;
            }

            if (magickBitmap != null && magickBitmap.numFrames() > 1)
            {
                // Explicitly disable disposal for animated images.
                taskDisposeOriginal = false;
            }

            taskMaxSize = maxSize;
            taskPowerOfTwo = powerOfTwo;
            taskPremultiply = premultiply;
            MyTask.beginTaskInNewThread(taskMakeObtainable);
        }

        /// <summary>
        /// Copies the locked platform pixels into a new CoreBitmap labelled BGRA, optionally
        /// reversing row order. Returns true without work when a core buffer already exists or
        /// there is no platform bitmap, and false when locking or copying fails, in which case no
        /// core buffer is kept.
        /// </summary>
        public Boolean convertToCore(Boolean verticalFlip)
        {
            if (coreBitmap != null)
            {
                return true;
            }
            if (platformBitmap == null)
            {
                return true; // Prevents an exception if not loaded, without throwing an error.
            }

            System.Drawing.Imaging.BitmapData platformData;
            try
            {
                // The locked rectangle is specWidth by specHeight; one larger than the bitmap
                // makes LockBits throw, which becomes a false result.
                platformData = platformBitmap.LockBits(new System.Drawing.Rectangle(0, 0, specWidth, specHeight), 
                    System.Drawing.Imaging.ImageLockMode.ReadOnly, platformBitmap.PixelFormat);
            }
            catch
            {
                platformData = null;
            }
            if (platformData == null)
            {
                return false;
            }
            
            coreBitmap = new CoreBitmap(CoreBitmap.kBGRA);
            coreBitmap.width = specWidth;
            coreBitmap.height = specHeight;
            coreBitmap.origWidth = origWidth;
            coreBitmap.origHeight = origHeight;
            coreBitmap.alphaIsUsed = specHasAlpha;
            coreBitmap.alphaIsPremultiplied = specPremultiplied;
            coreBitmap.bottomToTop = verticalFlip;
            try
            {
                // The buffer keeps the platform stride, row padding included, and that stride is
                // stored on the core bitmap below.
                coreBitmap.pixelData = new byte[platformData.Stride * platformData.Height];

                // Flipping writes source row i to destination row height-1-i: with height 3 and
                // stride 400, source offsets 0, 400 and 800 land at 800, 400 and 0.
                if (verticalFlip)
                {
                    int srcIndex = 0;
                    int destIndex = platformData.Stride * (platformData.Height - 1);
                    for (int i = 0; i < platformData.Height; i++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(platformData.Scan0 + srcIndex, coreBitmap.pixelData, destIndex, platformData.Stride);
                        srcIndex += platformData.Stride;
                        destIndex -= platformData.Stride;
                    }
                }
                else
                {
                    System.Runtime.InteropServices.Marshal.Copy(platformData.Scan0, coreBitmap.pixelData, 0, platformData.Stride * platformData.Height);
                }
            }
            catch
            {
                coreBitmap.dispose();
                coreBitmap = null;
                return false;
            }
            // Channel count follows the pixel format: the 32-bit formats give 4, 24-bit RGB gives
            // 3, and every other format is recorded as 1.
            if (platformData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb
                || platformData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb
                || platformData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb)
            {
                coreBitmap.numChannels = 4;
            }
            else if (platformData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
            {
                coreBitmap.numChannels = 3;
            }
            else if (platformData.PixelFormat == System.Drawing.Imaging.PixelFormat.Alpha
                || platformData.PixelFormat == System.Drawing.Imaging.PixelFormat.Indexed)
            {
                coreBitmap.numChannels = 1;
            }
            else
            {
                coreBitmap.numChannels = 1;
            }
            coreBitmap.stride = platformData.Stride;
            // These overwrite the flags copied from the spec fields above, so the pixel format
            // decides alpha use and premultiplication.
            coreBitmap.alphaIsUsed = (platformData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb
              || platformData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            coreBitmap.alphaIsPremultiplied = (platformData.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb);

            platformBitmap.UnlockBits(platformData);
            platformData = null;

            return true;
        }

        /// <summary>
        /// Builds a System.Drawing bitmap from coreBitmap, returning true at once when one already
        /// exists and false when there is no core buffer or allocation or copying fails. Spec
        /// fields are taken from the core bitmap, and the format is premultiplied ARGB, straight
        /// ARGB or 24-bit RGB according to its alpha flags.
        /// </summary>
        public Boolean convertToPlatform(Boolean verticalFlip)
        {
            if (platformBitmap != null)
            {
                return true;
            }
            if (coreBitmap == null)
            {
                return false;
            }

            origWidth = coreBitmap.origWidth;
            origHeight = coreBitmap.origHeight;
            specWidth = coreBitmap.width;
            specHeight = coreBitmap.height;
            specHasAlpha = coreBitmap.alphaIsUsed;
            specPremultiplied = coreBitmap.alphaIsPremultiplied;

            System.Drawing.Imaging.PixelFormat pf;
            if (specHasAlpha)
            {
                if (specPremultiplied)
                {
                    pf = System.Drawing.Imaging.PixelFormat.Format32bppPArgb;
                }
                else
                {
                    pf = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
                }
            }
            else
            {
                pf = System.Drawing.Imaging.PixelFormat.Format24bppRgb;
            }
            
            // System.Drawing keeps blue first in memory for these formats, so the core buffer is
            // put into BGRA order before its bytes are copied raw.
            coreBitmap.setChannelOrder(CoreBitmap.kBGRA);
            
            try
            {
                platformBitmap = new System.Drawing.Bitmap(coreBitmap.width, coreBitmap.height, pf);
            }
            catch
            {
                platformBitmap = null;
            }
            if (platformBitmap == null)
            {
                return false;
            }

            try
            {
                System.Drawing.Imaging.BitmapData platformData = platformBitmap.LockBits(new System.Drawing.Rectangle(0, 0, platformBitmap.Width, platformBitmap.Height), 
                     System.Drawing.Imaging.ImageLockMode.WriteOnly, platformBitmap.PixelFormat);

                // Rows are copied using the platform stride for both source and destination, so
                // the core buffer has to share the new bitmap's stride and byte layout; flipping
                // mirrors rows as in convertToCore.
                if (verticalFlip)
                {
                    int srcIndex = 0;
                    int destIndex = platformData.Stride * (platformData.Height - 1);
                    for (int i = 0; i < platformData.Height; i++)
                    {
                        System.Runtime.InteropServices.Marshal.Copy(coreBitmap.pixelData, srcIndex, platformData.Scan0 + destIndex, platformData.Stride);
                        srcIndex += platformData.Stride;
                        destIndex -= platformData.Stride;
                    }
                }
                else
                {
                    System.Runtime.InteropServices.Marshal.Copy(coreBitmap.pixelData, 0, platformData.Scan0, platformData.Stride * platformData.Height);
                }

                platformBitmap.UnlockBits(platformData);
            }
            catch
            {
                platformBitmap.Dispose();
                platformBitmap = null;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Draws antialiased white text onto the platform bitmap, placing it by the measure and
        /// font settings: a non-zero maxLineWidth wraps inside a rectangle built from the margins,
        /// centred text is anchored at the middle of the span, right-to-left text at its right
        /// edge, and other text at x = -marginL. FromImage throws when there is no platform bitmap.
        /// </summary>
        public void drawText(String theText, MyFont.MyTextMeasure textSpecs, MyFont fontSpecs)
        {
            System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(platformBitmap);

            graph.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
            if (textSpecs.maxLineWidth != 0)
            {
                // The rectangle's height adds marginB to spanY, so wrapped text may run into the
                // bottom margin.
                System.Drawing.RectangleF r = new System.Drawing.RectangleF((float)(textSpecs.marginL), (float)(textSpecs.marginT), (float)(textSpecs.spanX), (float)((float)(textSpecs.spanY) + (float)(textSpecs.marginB)));
                if (fontSpecs.textFormat != null)
                {
                    graph.DrawString(theText, fontSpecs.textFont, textBrushWhite, r, fontSpecs.textFormat);
                }
                else
                {
                    graph.DrawString(theText, fontSpecs.textFont, textBrushWhite, r);
                }
            }
            else if (fontSpecs.centered)
            {
                // This x value is only an anchor; where the text sits around it depends on the
                // alignment set in fontSpecs.textFormat.
                graph.DrawString(theText, fontSpecs.textFont, textBrushWhite, (float)((float)(textSpecs.marginL) + (float)(textSpecs.spanX) * 0.5), (float)(textSpecs.marginT), fontSpecs.textFormat);
            }
            else if (fontSpecs.textIsRightToLeft)
            {
                graph.DrawString(theText, fontSpecs.textFont, textBrushWhite, (float)((float)(textSpecs.marginL) + (float)(textSpecs.spanX)), (float)(textSpecs.marginT), fontSpecs.textFormat);
            }
            else if (fontSpecs.textFormat != null)
            {
                graph.DrawString(theText, fontSpecs.textFont, textBrushWhite, (float)(-textSpecs.marginL), (float)(textSpecs.marginT), fontSpecs.textFormat);
            }
            else
            {
                graph.DrawString(theText, fontSpecs.textFont, textBrushWhite, (float)(-textSpecs.marginL), (float)(textSpecs.marginT));
            }

            graph.Dispose();
        }

        /// <summary>
        /// Decides from the lower-cased extension alone whether a format may hold several frames;
        /// the file content is not read.
        /// </summary>
        public static Boolean fileTypeCanAnimate(String fileName)
        {
            String ext = MyFile.getExtension(fileName).ToLower();

            if (ext.Equals(".png") || ext.Equals(".apng") || ext.Equals(".avif") || ext.Equals(".avifs")
                || ext.Equals(".gif") || ext.Equals(".heic") || ext.Equals(".heics") || ext.Equals(".heif") || ext.Equals(".heifs")
                || ext.Equals(".tif") || ext.Equals(".tiff") || ext.Equals(".webp"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the JPEG extensions report no transparency; every other or unknown extension
        /// reports true.
        /// </summary>
        public static Boolean fileTypeSupportsTransparency(String fileName)
        {
            String ext = MyFile.getExtension(fileName).ToLower();

            if (ext.Equals(".jpg") || ext.Equals(".jpeg"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only for the listed AVIF, HEIC/HEIF, JPEG and WebP extensions; the decision is by
        /// extension alone.
        /// </summary>
        public static Boolean fileTypeUsesQuality(String fileName)
        {
            String ext = MyFile.getExtension(fileName).ToLower();

            if (ext.Equals(".avif") || ext.Equals(".avifs") || ext.Equals(".heic") || ext.Equals(".heics") || ext.Equals(".heif") || ext.Equals(".heifs")
                || ext.Equals(".jpg") || ext.Equals(".jpeg") || ext.Equals(".webp"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null when nothing is queued, which makes the comparison in loadFromFile fail for every
        /// name.
        /// </summary>
        public static String getQueuedSequenceName()
        {
            if (animSetup == null)
            {
                return null;
            }
            return animSetup.fileName;
        }

        /// <summary>
        /// Returns an empty string, not null, when no sequence is queued.
        /// </summary>
        public static String getQueuedSequencePath()
        {
            if (animSetup == null)
            {
                return "";
            }
            return animSetup.filePath;
        }

        #endregion

        #region Public variables

        /// <summary>
        /// Pixel buffer handed out once the state is obtainable; for GIF and TGA loads it is also
        /// where the decoder writes. It can exist alongside platformBitmap, and taskMakeObtainable
        /// may dispose the platform one.
        /// </summary>
        public CoreBitmap coreBitmap;
        /// <summary>
        /// System.Drawing image used for loading, drawing, resizing and EXIF properties; null after
        /// core-only loads such as GIF and TGA, or after a makeObtainable that disposes the
        /// original.
        /// </summary>
        public System.Drawing.Bitmap platformBitmap;

        /// <summary>
        /// 360 projection parsed from the EXIF user comment during taskLoad; null when the comment
        /// is absent or does not parse.
        /// </summary>
        public MathSpecs3D spec360;
        /// <summary>
        /// Current pixel size; resize changes it, while origWidth and origHeight keep the size as
        /// loaded.
        /// </summary>
        public int specWidth;           public int specHeight;
        public int origWidth;           public int origHeight;
        /// <summary>
        /// Alpha and premultiplication flags kept in step with whichever bitmap was last loaded or
        /// converted.
        /// </summary>
        public Boolean specHasAlpha;
        public Boolean specPremultiplied;
        /// <summary>
        /// Every load and createBitmap reset this to false; nothing in this class sets it true.
        /// </summary>
        public Boolean specTileable;

        /// <summary>
        /// Message for a failed load or preparation, taken from MyMagick, an exception or a fixed
        /// text; saveError plays the same role for saves.
        /// </summary>
        public String stateError;
        public String saveError;

        /// <summary>
        /// Metadata read when fileParams asks for it, or taken from a PNG's EXIF chunk; it is
        /// consulted first for the user comment and orientation.
        /// </summary>
        public MyExifData exifData;

        #endregion

        #region Private variables

        /// <summary>
        /// Created by the constructor; it loads the formats the other readers do not, owns the
        /// frames of those files and, like the MyMagick instances made by the export tasks, writes
        /// the saved files.
        /// </summary>
        private MyMagick magickBitmap;
        /// <summary>
        /// Animated PNG decoder; while present, frames are rendered through pngGoToFrame.
        /// </summary>
        private PngImage pngImage;
        /// <summary>
        /// Canvas saved for a frame whose dispose operation restores the previous image; it is used
        /// when the next frame is drawn.
        /// </summary>
        private System.Drawing.Bitmap pngPrevBitmap;
        private int pngCurFrame;

        private bitmapState currentState;
        private bitmapSaveState saveState;
        /// <summary>
        /// Owned copy of the settings for the save in progress; created by saveToFile and disposed
        /// and nulled by whichever save task ends.
        /// </summary>
        private MyBitmapSave saveSettings;

        private String filePath;
        private String fileName;
        private String fileParams;
        
        /// <summary>
        /// Inputs to taskLoad, set by loadFromFile or loadPlatformBitmap before it runs.
        /// </summary>
        private alphaProcs taskAlphaProc;
        private Boolean loadPlatform;

        /// <summary>
        /// Sequence settings for taskLoadSequence; a non-null taskAnimFiles also makes numFrames
        /// report its length.
        /// </summary>
        private String taskAnimPath;
        private String[] taskAnimFiles;
        private int taskAnimDelay;
        private int taskAnimClamp;
        private double taskAnimScale;

        /// <summary>
        /// Arguments of the last makeObtainable call, read by taskMakeObtainable each time it runs,
        /// including the synchronous reruns after frame changes.
        /// </summary>
        private Boolean taskForTexture;
        private Boolean taskDisposeOriginal;
        private Boolean taskPowerOfTwo;
        private Boolean taskPremultiply;
        private int taskMaxSize;

        /// <summary>
        /// Graphics held between bitmapLock and bitmapUnlock.
        /// </summary>
        private System.Drawing.Graphics bitmapGraphics;
        
        /// <summary>
        /// GIF decoder prepared in loadGifImage; its frames are written into coreBitmap.
        /// </summary>
        private ImportGif gifReader;

        #endregion

        #region Private methods

        /// <summary>
        /// Turns one PNG frame into a System.Drawing bitmap by having PngImage write it into a
        /// memory stream and decoding that stream; any exception gives null instead.
        /// </summary>
        private static System.Drawing.Bitmap pngToBitmap(PngImage pngImage, int frameIndex)
        {
            System.Drawing.Bitmap newBitmap;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                try
                {
                    pngImage.writeFrame(ms, frameIndex);
                    // The stream is rewound so decoding starts at the first byte written.
                    ms.Position = 0;
                    newBitmap = new System.Drawing.Bitmap(ms);
                }
                catch
                {
                    newBitmap = null;
                }
            }

            return newBitmap;
        }

        /// <summary>
        /// Opens the file as a PngImage, replacing any earlier one and resetting the current frame
        /// to -1. Returns false when the reader throws, which sends taskLoad to a plain
        /// System.Drawing load of the same file. Only the size is taken here; alpha flags come from
        /// the first rendered frame.
        /// </summary>
        private Boolean pngLoad(String fileName)
        {
            if (pngImage != null)
            {
                pngImage.dispose();
                pngImage = null;
            }
            pngCurFrame = -1;

            try
            {
                pngImage = new PngImage(fileName, false);
            }
            catch
            {
                return false;
            }

            specWidth = pngImage.getWidth();
            specHeight = pngImage.getHeight();
            origWidth = specWidth;
            origHeight = specHeight;
            
            return true;
        }

        /// <summary>
        /// Redraws the platform bitmap into a new one of the requested format and swaps it in,
        /// keeping the old bitmap when any step fails. Returns true with nothing done when there is
        /// no bitmap or the format already matches.
        /// </summary>
        private Boolean setPixelFormat(System.Drawing.Imaging.PixelFormat format)
        {
            if (platformBitmap == null || platformBitmap.PixelFormat == format)
            {
                return true;
            }

            System.Drawing.Bitmap holdBitmap;
            try
            {
                holdBitmap = new System.Drawing.Bitmap(specWidth, specHeight, format);
            }
            catch
            {
                holdBitmap = null;
            }
            if (holdBitmap == null)
            {
                return false;
            }

            System.Drawing.Graphics graph;
            try
            {
                graph = System.Drawing.Graphics.FromImage(holdBitmap);
            }
            catch
            {
                graph = null;
            }
            if (graph == null)
            {
                holdBitmap.Dispose();
                return false;
            }

            try
            {
                graph.DrawImage(platformBitmap, new System.Drawing.Rectangle(0, 0, specWidth, specHeight));
            }
            catch
            {
                holdBitmap.Dispose();
                holdBitmap = null;
            }

            graph.Dispose();

            if (holdBitmap == null)
            {
                return false;
            }

            platformBitmap.Dispose();
            platformBitmap = holdBitmap;

            return true;
        }

        /// <summary>
        /// Redraws the platform bitmap scaled to the new size in the same pixel format and replaces
        /// it, updating specWidth and specHeight but not the original size. On failure the old
        /// bitmap is kept and false is returned. Requires a platform bitmap.
        /// </summary>
        private Boolean resize(int newWidth, int newHeight)
        {
            if (newWidth == platformBitmap.Width && newHeight == platformBitmap.Height)
            {
                return true;
            }

            System.Drawing.Bitmap holdBitmap;
            try
            {
                holdBitmap = new System.Drawing.Bitmap(newWidth, newHeight, platformBitmap.PixelFormat);
            }
            catch
            {
                holdBitmap = null;
            }
            if (holdBitmap == null)
            {
                return false;
            }

            System.Drawing.Graphics graph;
            try
            {
                graph = System.Drawing.Graphics.FromImage(holdBitmap);
            }
            catch
            {
                graph = null;
            }
            if (graph == null)
            {
                holdBitmap.Dispose();
                return false;
            }

            try
            {
                // A 24-bit target has no alpha, so it is painted white first and the image is
                // blended over it; transparent source pixels therefore come out white.
                if (platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
                {
                    graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    graph.FillRectangle(new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(255, 255, 255, 255)), 0, 0, newWidth, newHeight);
                    graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                }
                graph.DrawImage(platformBitmap, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));
            }
            catch
            {
                holdBitmap.Dispose();
                holdBitmap = null;
            }

            graph.Dispose();

            if (holdBitmap == null)
            {
                return false;
            }

            platformBitmap.Dispose();
            platformBitmap = holdBitmap;

            specWidth = newWidth;
            specHeight = newHeight;

            return true;
        }

        /// <summary>
        /// Caps each dimension at maxSize, after first rounding it up to a power of two from 64 to
        /// 16384 when asked, and resizes only if the result differs from the current size. Sides
        /// are capped independently, so the aspect ratio can change: 300 by 1000 with powers of two
        /// and maxSize 512 becomes 512 by 1024, then 512 by 512. Without powers of two, 2000 by 500
        /// with maxSize 1024 becomes 1024 by 500.
        /// </summary>
        private Boolean restrictSize(int maxSize, Boolean powerOfTwo)
        {
            if (platformBitmap == null)
            {
                return false;
            }

            int maxWidth = specWidth;
            int maxHeight = specHeight;
            
            if (powerOfTwo)
            {
                // Sizes up to 64 become 64, and every size over 8192 becomes 16384, including
                // sizes above 16384.
                if (maxWidth <= 1 << 6)
                {
                    maxWidth = 1 << 6;
                }
                else if (maxWidth <= 1 << 7)
                {
                    maxWidth = 1 << 7;
                }
                else if (maxWidth <= 1 << 8)
                {
                    maxWidth = 1 << 8;
                }
                else if (maxWidth <= 1 << 9)
                {
                    maxWidth = 1 << 9;
                }
                else if (maxWidth <= 1 << 10)
                {
                    maxWidth = 1 << 10;
                }
                else if (maxWidth <= 1 << 11)
                {
                    maxWidth = 1 << 11;
                }
                else if (maxWidth <= 1 << 12)
                {
                    maxWidth = 1 << 12;
                }
                else if (maxWidth <= 1 << 13)
                {
                    maxWidth = 1 << 13;
                }
                else if (maxWidth <= 1 << 14)
                {
                    maxWidth = 1 << 14;
                }
                else
                {
                    maxWidth = 1 << 14;
                }

                if (maxHeight <= 1 << 6)
                {
                    maxHeight = 1 << 6;
                }
                else if (maxHeight <= 1 << 7)
                {
                    maxHeight = 1 << 7;
                }
                else if (maxHeight <= 1 << 8)
                {
                    maxHeight = 1 << 8;
                }
                else if (maxHeight <= 1 << 9)
                {
                    maxHeight = 1 << 9;
                }
                else if (maxHeight <= 1 << 10)
                {
                    maxHeight = 1 << 10;
                }
                else if (maxHeight <= 1 << 11)
                {
                    maxHeight = 1 << 11;
                }
                else if (maxHeight <= 1 << 12)
                {
                    maxHeight = 1 << 12;
                }
                else if (maxHeight <= 1 << 13)
                {
                    maxHeight = 1 << 13;
                }
                else if (maxHeight <= 1 << 14)
                {
                    maxHeight = 1 << 14;
                }
                else
                {
                    maxHeight = 1 << 14;
                }
            }

            if (maxWidth > maxSize)
            {
                maxWidth = maxSize;
            }
            if (maxHeight > maxSize)
            {
                maxHeight = maxSize;
            }

            // The target is compared with the bitmap's actual size, so nothing is redrawn when it
            // already fits.
            if (maxWidth == platformBitmap.Width && maxHeight == platformBitmap.Height)
            {
                return true;
            }

            if (!resize(maxWidth, maxHeight))
            {
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Applies EXIF orientation to the platform bitmap in place, then deletes the tag so the
        /// rotation is not applied twice. The value comes from exifData when it is non-zero,
        /// otherwise from the first byte of property 0x0112; values outside 2 to 8 leave the image
        /// unchanged. Cases 5 to 8 turn by 90 or 270 degrees and so swap width and height, which
        /// taskLoad reads only afterwards.
        /// </summary>
        private void orientBitmap()
        {
            if (platformBitmap == null)
            {
                return;
            }

            int exifOrient = 0;
            if (exifData != null)
            {
                exifOrient = exifData.getOrientation();
            }
            if (exifOrient == 0 && Array.IndexOf(platformBitmap.PropertyIdList, 0x0112) >= 0)
            {
                #pragma warning disable 0618 // We know this is undocumented. No warnings, please.
                System.Drawing.Imaging.PropertyItem prop = platformBitmap.GetPropertyItem(0x0112);
                #pragma warning restore 0618
                exifOrient = prop.Value[0];
            }
            if (exifOrient < 2 || exifOrient > 8)
            {
                return;
            }
            switch (exifOrient)
            {
                case 0x01:
                    break;
                case 0x02:
                    platformBitmap.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
                    break;
                case 0x03:
                    platformBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipNone);
                    break;
                case 0x04:
                    platformBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate180FlipX);
                    break;
                case 0x05:
                    platformBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipX);
                    break;
                case 0x06:
                    platformBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                    break;
                case 0x07:
                    platformBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipX);
                    break;
                case 0x08:
                    platformBitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate270FlipNone);
                    break;
            }
            // 274 is 0x0112 written in decimal, the same property read above.
            if (Array.IndexOf(platformBitmap.PropertyIdList, 274) >= 0)
            {
                #pragma warning disable 0618 // We know this is undocumented. No warnings, please.
                platformBitmap.RemovePropertyItem(274);
                #pragma warning restore 0618
            }
        }

        /// <summary>
        /// Reads the whole GIF into memory, hands it with an RGBA core buffer to ImportGif and
        /// advances the reader once, then copies size and alpha flags from that buffer. An empty or
        /// unreadable file returns with nothing decoded, which taskLoad reports as failed when no
        /// bitmap exists.
        /// </summary>
        private void loadGifImage()
        {
            if (gifReader != null)
            {
                gifReader.dispose();
                gifReader = null;
            }

            MyFile sourceFile = new MyFile(filePath, fileName);
            sourceFile.loadBinaryFromFile();
            if (sourceFile.fileBytes == null || sourceFile.fileNumBytes <= 0)
            {
                sourceFile.dispose();
                sourceFile = null;
                return;
            }
            
            if (coreBitmap == null)
            {
                coreBitmap = new CoreBitmap(CoreBitmap.kRGBA);
            }

            gifReader = new ImportGif();
            gifReader.prepFile(sourceFile, coreBitmap);
            // The reader is advanced once before the size and flags are read from coreBitmap.
            gifReader.goToNextFrame();

            specWidth = coreBitmap.width;
            specHeight = coreBitmap.height;
            origWidth = specWidth;
            origHeight = specHeight;
            specHasAlpha = coreBitmap.alphaIsUsed;
            specPremultiplied = coreBitmap.alphaIsPremultiplied;
        }

        /// <summary>
        /// Decodes a TGA file into an RGBA core buffer with ImportTga; no platform bitmap is made.
        /// When the image has no alpha, its premultiplied flag is set to kPremultiplyAlpha,
        /// matching what the other loaders report for alpha-less images.
        /// </summary>
        private void loadTargaImage()
        {
            MyFile sourceFile = new MyFile(filePath, fileName);
            sourceFile.loadBinaryFromFile();
            if (sourceFile.fileBytes == null || sourceFile.fileNumBytes <= 0)
            {
                sourceFile.dispose();
                sourceFile = null;
                return;
            }

            if (coreBitmap == null)
            {
                coreBitmap = new CoreBitmap(CoreBitmap.kRGBA);
            }

            ImportTga.read(sourceFile, coreBitmap);
            if (!coreBitmap.alphaIsUsed)
            {
                coreBitmap.alphaIsPremultiplied = kPremultiplyAlpha;
            }

            specWidth = coreBitmap.width;
            specHeight = coreBitmap.height;
            origWidth = specWidth;
            origHeight = specHeight;
            specHasAlpha = coreBitmap.alphaIsUsed;
            specPremultiplied = coreBitmap.alphaIsPremultiplied;

            sourceFile.dispose();
            sourceFile = null;
        }

        /// <summary>
        /// Body of the load task: fills platformBitmap or coreBitmap from an embedded resource or a
        /// file, then applies the 360 spec, orientation, indexed-format conversion and alpha
        /// handling before recording size and flags and setting ready. It sets failed only when
        /// neither bitmap was produced.
        /// </summary>
        private void taskLoad()
        {
            Boolean appliedExif = false;

            // Some file types may be embedded in the application as a resource, so check there first.
            System.IO.Stream stream = MyFile.getEmbeddedResource(filePath, fileName);
            // An embedded resource is decoded by System.Drawing alone; no metadata or animation is
            // read for it.
            if (stream != null)
            {
                try
                {
                    platformBitmap = new System.Drawing.Bitmap(stream);
                }
                catch
                {
                    platformBitmap = null;
                }
                stream.Close();
                stream = null;
            }
            else
            {
                // When the named file is missing, the name from MyFile.getFileName is tried and
                // kept if that file exists.
                if (!MyFile.fileExists(filePath, fileName))
                {
                    String nameNoExt = MyFile.getFileName(fileName);
                    if (MyFile.fileExists(filePath, nameNoExt))
                    {
                        fileName = nameNoExt;
                    }
                }
                String fullName = MyFile.getFullPath(filePath, fileName, true);
                String ext2 = MyFile.getExtension(fileName).ToLower();

                // maybeAni lists types that may hold frames and so skip the System.Drawing attempt
                // unless loadPlatform is set; integrateExif lists types System.Drawing is tried
                // on. Types in neither list go straight to MyMagick.
                Boolean maybeAni = (ext2.Equals(".gif") || ext2.Equals(".webp") || ext2.Equals(".avifs") || ext2.Equals(".heics")
                    || ext2.Equals(".heifs") || ext2.Equals(".avif") || ext2.Equals(".heic") || ext2.Equals(".heif")
                    || ext2.Equals(".tif") || ext2.Equals(".tiff"));
                Boolean integrateExif = (ext2.Equals(".bmp") || ext2.Equals(".spa") || ext2.Equals(".sph") || ext2.Equals(".gif")
                    || ext2.Equals(".jpg") || ext2.Equals(".jpeg") || ext2.Equals(".png") || ext2.Equals(".tif") || ext2.Equals(".tiff"));

                Boolean nativeSucceeded = true;

                // Set once MyMagick has failed, so its error text is not replaced by the message
                // of a later exception.
                Boolean displayErrIfNotFull = false;

                try
                {
                    if (!loadPlatform && (ext2.Equals(".png") || ext2.Equals(".apng")))
                    {
                        // A PNG that PngImage cannot parse is still loaded as a still image
                        // through System.Drawing.
                        if (!pngLoad(fullName)) // Failed to load as an animated PNG?
                        {
                            using (System.IO.FileStream fileStream = new System.IO.FileStream(fullName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                platformBitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(fileStream);
                            }
                        }
                        else
                        {
                            // Extract EXIF header chunk if it exists.
                            if (pngImage.exifChunk >= 0 && fileParams.Contains(kFileParamMetadata))
                            {
                                // The chunk's exifData is moved to this object and cleared on the
                                // chunk, so only this object holds the reference.
                                PngChunk tempChunk = pngImage.theChunks[pngImage.exifChunk];
                                exifData = tempChunk.exifData;
                                tempChunk.exifData = null;
                            }
                            // pngCurFrame is reset so pngGoToFrame(0) is not skipped;
                            // makeObtainable is false because the state is not ready yet.
                            pngCurFrame = -1;
                            pngGoToFrame(0, false);
                        }
                    }
                    else if (!loadPlatform && ext2.Equals(".gif"))
                    {
                        loadGifImage();
                    }
                    else if (!loadPlatform && ext2.Equals(".tga"))
                    {
                        loadTargaImage();
                    }
                    else
                    {
                        if (integrateExif)
                        {
                            if (loadPlatform || !maybeAni)
                            {
                                try // Attempt to read EXIF messages, otherwise default bitmap constructor.
                                {
                                    using (System.IO.FileStream fileStream = new System.IO.FileStream(fullName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                                    {
                                        platformBitmap = new System.Drawing.Bitmap(fileStream);
                                        if (platformBitmap != null && platformBitmap.PixelFormat == (System.Drawing.Imaging.PixelFormat)8207)
                                        {
                                            // System.Drawing doesn't support 16bpc, so forget using this loader at all.
                                            platformBitmap.Dispose();
                                            platformBitmap = null;
                                            nativeSucceeded = false;
                                        }
                                        else if (fileParams.Contains(kFileParamMetadata))
                                        {
                                            // The stream is rewound because the Bitmap constructor
                                            // has already read it.
                                            fileStream.Seek(0, System.IO.SeekOrigin.Begin);
                                            exifData = new MyExifData();
                                            exifData.extractMetadata(fileStream, true, true, true);
                                        }
                                    }
                                }
                                catch
                                {
                                    // Any exception here, including one from metadata parsing,
                                    // sends loading on to MyMagick.
                                    nativeSucceeded = false;
                                }
                            }
                            else
                            {
                                nativeSucceeded = false;
                            }
                        }
                        else
                        {
                            nativeSucceeded = false;
                        }
                    }

                    if (!nativeSucceeded)
                    {
                        // On the MyMagick path, metadata comes first from MyMagick, and any EXIF,
                        // XMP or IPTC part still missing is then read from the file itself.
                        if (magickBitmap.loadFile(fullName))
                        {
                            if (fileParams.Contains(kFileParamMetadata))
                            {
                                exifData = new MyExifData();
                                magickBitmap.getMetadataEXIF(exifData);
                                magickBitmap.getMetadataXMP(exifData);
                                magickBitmap.getMetadataIPTC(exifData);
                                if (exifData.numIFDs == 0 || exifData.xmpStringXML == null || exifData.iptcBytes == null)
                                {
                                    using (System.IO.FileStream fileStream = new System.IO.FileStream(fullName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                                    {
                                        exifData.extractMetadata(fileStream, exifData.numIFDs == 0, exifData.xmpStringXML == null, exifData.iptcBytes == null);
                                    }
                                }
                            }
                            // A two-frame file other than GIF or WebP whose EXIF has a thumbnail
                            // is treated as one image plus its thumbnail, and makeNonAnimated is
                            // called.
                            if (magickBitmap.numFrames() == 2 && !ext2.Equals(".gif") && !ext2.Equals(".webp") && exifData != null && exifData.hasThumbnail() == 1)
                            {
                                magickBitmap.makeNonAnimated();
                            }
                            // Orientation is not applied by orientBitmap for images loaded through
                            // MyMagick.
                            appliedExif = true;

                            // The first frame is taken out of MyMagick and its reference cleared,
                            // so this object alone holds the bitmap.
                            if (magickBitmap.goToFirstFrame())
                            {
                                platformBitmap = magickBitmap.platformBitmap;
                                magickBitmap.platformBitmap = null;
                            }
                        }
                        else
                        {
                            // When MyMagick fails, its error text is kept and System.Drawing is
                            // tried as a last resort; if that succeeds the image loads while
                            // stateError still holds the MyMagick message.
                            stateError = magickBitmap.errorText;
                            displayErrIfNotFull = true;
                            using (System.IO.FileStream fileStream = new System.IO.FileStream(fullName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                platformBitmap = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(fileStream);
                                if (fileParams.Contains(kFileParamMetadata))
                                {
                                    fileStream.Seek(0, System.IO.SeekOrigin.Begin);
                                    exifData = new MyExifData();
                                    exifData.extractMetadata(fileStream, exifData.numIFDs == 0, exifData.xmpStringXML == null, exifData.iptcBytes == null);
                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {
                    // The exception text replaces stateError unless a non-empty MyMagick error is
                    // already stored.
                    if (!displayErrIfNotFull || stateError == null || stateError.Length == 0)
                    {
                        stateError = exc.Message;
                    }
                    platformBitmap = null;
                }
            }

            // Neither bitmap means nothing usable was loaded, whichever branch ran.
            if (platformBitmap == null && coreBitmap == null)
            {
                currentState = bitmapState.failed;
                return;
            }

            // Identify if this image contains a 360 specification.
            String userText = getExifUserComment();
            // A non-empty comment that MathSpecs3D cannot parse leaves spec360 null, so ordinary
            // comments are ignored.
            if (userText != null)
            {
                if (userText.Length > 0)
                {
                    spec360 = new MathSpecs3D();
                    if (!spec360.fromString(userText))
                    {
                        spec360 = null;
                    }
                }
            }

            // Most programs will read the orientation tag on their own, but this remains a reliable method
            // to catch those that do not while avoiding duplicate rotations.
            if (!appliedExif) orientBitmap();

            #region Handling unknown indexed types

            // Some unknown indexed types fail to load correctly without being reformatted first, apparently.
            Boolean convertedIndexed = false;
            if (platformBitmap != null)
            {
                if (platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format8bppIndexed
                  || platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format4bppIndexed
                  || platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format1bppIndexed
                  || platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Indexed)
                {
                    convertedIndexed = true;
                    // Indexed bitmaps are redrawn into 24-bit RGB, which drops any palette
                    // transparency; the alpha step below is then skipped.
                    System.Drawing.Bitmap holdBitmap = new System.Drawing.Bitmap(platformBitmap.Width, platformBitmap.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
                    if (holdBitmap != null)
                    {
                        System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(holdBitmap);
                        graph.DrawImage(platformBitmap, new System.Drawing.Rectangle(0, 0, platformBitmap.Width, platformBitmap.Height));
                        graph.Dispose();
                        platformBitmap.Dispose();
                        platformBitmap = holdBitmap;
                    }
                }
            }

            #endregion

            #region Choosing the correct representation method

            if (!convertedIndexed)
            {
                if (coreBitmap != null && coreBitmap.numChannels == 4 && !coreBitmap.alphaIsUsed)
                {
                    // Strip the alpha out if 4 channels means it is just padding.
                    stripOutAlpha(false);
                }
                else if (platformBitmap != null && platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppRgb)
                {
                    // Strip the alpha out if this is 32bppRgb, which means it is just padding.
                    stripOutAlpha(false);
                }
                else if (taskAlphaProc == alphaProcs.discardIfUnused)
                {
                    // discardIfUnused strips alpha only when it is found to be all solid, while
                    // discard strips it regardless.
                    stripOutAlpha(true);
                }
                else if (taskAlphaProc == alphaProcs.discard)
                {
                    stripOutAlpha(false);
                }
            }

            #endregion

            #region Retrieving updated image attributes

            // Size and flags are read again because orientation, indexed conversion or alpha
            // stripping may have changed the bitmap; a platform bitmap takes precedence over a
            // core one.
            if (platformBitmap != null)
            {
                specWidth = platformBitmap.Width;
                specHeight = platformBitmap.Height;
                origWidth = specWidth;
                origHeight = specHeight;
                if (platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb
                  || platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                {
                    specHasAlpha = true;
                    if (platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb)
                    {
                        specPremultiplied = true;
                    }
                    else
                    {
                        specPremultiplied = false;
                    }
                }
                else
                {
                    specHasAlpha = false;
                    specPremultiplied = kPremultiplyAlpha;
                }
            }
            else if (coreBitmap != null)
            {
                specWidth = coreBitmap.width;
                specHeight = coreBitmap.height;
                origWidth = specWidth;
                origHeight = specHeight;
                specHasAlpha = coreBitmap.alphaIsUsed;
                specPremultiplied = coreBitmap.alphaIsPremultiplied;
            }

            specTileable = false;

            #endregion

            currentState = bitmapState.ready;
        }

        /// <summary>
        /// Loads a file sequence through MyMagick and takes its first frame as the platform bitmap.
        /// If either MyMagick step fails, its error is recorded and the state set to failed. Spec
        /// fields follow the frame's pixel format as in taskLoad.
        /// </summary>
        private void taskLoadSequence()
        {
            if (!magickBitmap.loadAsAnimation(taskAnimPath, taskAnimFiles, taskAnimScale, taskAnimClamp, taskAnimDelay))
            {
                stateError = magickBitmap.errorText;
                currentState = bitmapState.failed;
                return;
            }

            if (!magickBitmap.goToFirstFrame())
            {
                stateError = magickBitmap.errorText;
                currentState = bitmapState.failed;
                return;
            }

            platformBitmap = magickBitmap.platformBitmap;
            magickBitmap.platformBitmap = null;

            specWidth = platformBitmap.Width;
            specHeight = platformBitmap.Height;
            origWidth = specWidth;
            origHeight = specHeight;
            specTileable = false;
            if (platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb
              || platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
            {
                specHasAlpha = true;
                if (platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb)
                {
                    specPremultiplied = true;
                }
                else
                {
                    specPremultiplied = false;
                }
            }
            else
            {
                specHasAlpha = false;
                specPremultiplied = kPremultiplyAlpha;
            }

            currentState = bitmapState.ready;
        }
        
        /// <summary>
        /// Preparation task, also run synchronously after frame changes: an optional size cap, a
        /// copy into the core buffer with rows flipped when forTexture is set, optional disposal of
        /// the platform bitmap, RGBA order for textures and optional premultiplication. Only a
        /// failed copy sets failed; the result of the size cap is ignored.
        /// </summary>
        private void taskMakeObtainable()
        {
            if (taskMaxSize != 0)
            {
                restrictSize(taskMaxSize, taskPowerOfTwo);
            }

            // convertToCore returns early when a core buffer already exists, so the MyMagick and
            // PNG frame paths dispose it first to get new pixels.
            if (!convertToCore(taskForTexture))
            {
                stateError = "Failed to prepare texture.";
                currentState = bitmapState.failed;
                return;
            }

            if (taskDisposeOriginal && platformBitmap != null)
            {
                platformBitmap.Dispose();
                platformBitmap = null;
            }

            // Textures get RGBA order; otherwise the buffer keeps the order it already has.
            if (taskForTexture)
            {
                coreBitmap.setChannelOrder(CoreBitmap.kRGBA);
            }

            if (taskPremultiply)
            {
                coreBitmap.setPremultipliedAlpha(true);
                // specPremultiplied is refreshed from the core buffer after the change.
                specPremultiplied = coreBitmap.alphaIsPremultiplied;
            }

            currentState = bitmapState.obtainable;
        }

        /// <summary>
        /// Saves the image MyMagick holds for this object to filePath and fileName with the stored
        /// settings, then disposes the settings and publishes the final state last.
        /// </summary>
        private void taskSave()
        {
            bitmapSaveState newSaveState;
            if (!magickBitmap.saveFile(MyFile.getFullPath(filePath, fileName, true), saveSettings))
            {
                saveError = magickBitmap.errorText;
                newSaveState = bitmapSaveState.failed;
            }
            else
            {
                newSaveState = bitmapSaveState.success;
            }
            saveSettings.dispose();
            saveSettings = null;
            saveState = newSaveState;
        }

        /// <summary>
        /// Reprojection save: reload the source if needed, copy it into a core buffer, convert it
        /// with exportSpecs into a new buffer, wrap that in a temporary MyBitmap and MyMagick,
        /// write the projection description as the EXIF user comment and save. Each failure sets
        /// saveError and failed; an abort after conversion or during the save gives aborted.
        /// </summary>
        private void taskSaveExport()
        {
            // Turning ready back into empty lets loadFromFile pass its guard when no bitmap
            // remains; if a platform bitmap is still present, loadFromFile returns at once and the
            // existing pixels are used.
            if (currentState == bitmapState.ready)
            {
                currentState = bitmapState.empty;
            }
            loadFromFile(filePath, fileName);
            // Waits until the load leaves loading, sleeping 1 ms between checks.
            while (getState() == bitmapState.loading)
            {
                System.Threading.Thread.Sleep(1);
            }
            if (getState() == bitmapState.failed || (platformBitmap == null && coreBitmap == null))
            {
                saveError = "Failed to load original image file before saving.";
                saveState = bitmapSaveState.failed;
                return;
            }
            if (!convertToCore(false) || coreBitmap == null)
            {
                saveError = "Failed to process original image file before saving.";
                saveState = bitmapSaveState.failed;
                return;
            }
            // The platform bitmap is no longer needed once the pixels are in coreBitmap.
            if (platformBitmap != null)
            {
                platformBitmap.Dispose();
                platformBitmap = null;
            }

            saveState = bitmapSaveState.converting;

            CoreBitmap newBitmap = new CoreBitmap(coreBitmap.channelOrder);
            Boolean success = newBitmap.convertBitmap(saveSettings.exportSpecs, coreBitmap);
            if (saveSettings.exportSpecs.abort)
            {
                saveState = bitmapSaveState.aborted;
                return;
            }

            if (!success)
            {
                saveError = "Failed image conversion (code 1).";
                saveState = bitmapSaveState.failed;
                return;
            }

            MathSpecs3D specs = new MathSpecs3D();
            specs.fromMathCoord3D(saveSettings.exportSpecs.destSampler);
            String specText = specs.toString();

            // A temporary MyBitmap carries the converted pixels through convertToPlatform and into
            // a fresh MyMagick, and is disposed on every path once it exists.
            MyBitmap newMyBitmap = new MyBitmap();
            newMyBitmap.coreBitmap = newBitmap;
            newBitmap = null;
            success = newMyBitmap.convertToPlatform(false);
            if (!success)
            {
                newMyBitmap.dispose();
                saveError = "Failed image conversion (code 2).";
                saveState = bitmapSaveState.failed;
                return;
            }

            newMyBitmap.magickBitmap = new MyMagick();

            // The bitmap is moved to MyMagick and cleared here so it has a single owner when
            // newMyBitmap is disposed.
            newMyBitmap.magickBitmap.platformBitmap = newMyBitmap.platformBitmap;
            newMyBitmap.platformBitmap = null;
            if (!newMyBitmap.magickBitmap.platformToMagick(true))
            {
                newMyBitmap.dispose();
                saveError = "Failed image conversion (code 3).";
                saveState = bitmapSaveState.failed;
                return;
            }

            bitmapSaveState newSaveState = bitmapSaveState.success;
            if (!saveSettings.exportSpecs.abort)
            {
                saveState = bitmapSaveState.saving;

                newMyBitmap.magickBitmap.setExifUserComment(specText);

                if (!newMyBitmap.magickBitmap.saveFile(null, saveSettings))
                {
                    saveError = newMyBitmap.magickBitmap.errorText;
                    newSaveState = bitmapSaveState.failed;
                }
            }

            if (saveSettings.exportSpecs.abort)
            {
                newSaveState = bitmapSaveState.aborted;
            }

            newMyBitmap.dispose();

            saveSettings.dispose();
            saveSettings = null;
            saveState = newSaveState;
        }

        /// <summary>
        /// Converts and saves one cube face on its own task, reading the shared source coreBitmap
        /// and writing only slot cubeIndex of the cubemap arrays. Results are reported through
        /// cubemapState[cubeIndex]; saveError is shared by all faces, so the last failing face's
        /// message is the one left.
        /// </summary>
        private void taskSaveCubemapSide(int cubeIndex)
        {
            if (saveSettings.exportSpecs.abort)
            {
                saveSettings.cubemapState[cubeIndex] = bitmapSaveState.aborted;
                return;
            }

            Boolean success = saveSettings.cubemaps[cubeIndex].convertBitmap(saveSettings.cubeSpecs[cubeIndex], coreBitmap);
            if (saveSettings.exportSpecs.abort)
            {
                saveSettings.cubemapState[cubeIndex] = bitmapSaveState.aborted;
                return;
            }
            if (!success)
            {
                saveError = "Failed creation of a cubemap image (code 1).";
                saveSettings.cubemapState[cubeIndex] = bitmapSaveState.failed;
                return;
            }
            
            MathSpecs3D specs = new MathSpecs3D();
            specs.fromMathCoord3D(saveSettings.cubeSpecs[cubeIndex].destSampler);
            String specText = specs.toString();

            MyBitmap newMyBitmap = new MyBitmap();
            // The face buffer is lent to the temporary MyBitmap only for convertToPlatform and
            // detached before that object is disposed, leaving the buffer for taskSaveCubemap to
            // dispose; its pixel data is dropped at once to free memory.
            newMyBitmap.coreBitmap = saveSettings.cubemaps[cubeIndex];
            success = newMyBitmap.convertToPlatform(false);
            newMyBitmap.coreBitmap = null;
            saveSettings.cubemaps[cubeIndex].pixelData = null;
            if (!success)
            {
                newMyBitmap.dispose();
                saveError = "Failed creation of a cubemap image (code 2).";
                saveSettings.cubemapState[cubeIndex] = bitmapSaveState.failed;
                return;
            }

            newMyBitmap.magickBitmap = new MyMagick();

            newMyBitmap.magickBitmap.platformBitmap = newMyBitmap.platformBitmap;
            newMyBitmap.platformBitmap = null;
            if (!newMyBitmap.magickBitmap.platformToMagick(true))
            {
                newMyBitmap.dispose();
                saveError = "Failed creation of a cubemap image (code 3).";
                saveSettings.cubemapState[cubeIndex] = bitmapSaveState.failed;
                return;
            }

            saveSettings.cubemapState[cubeIndex] = bitmapSaveState.saving;

            bitmapSaveState newSaveState = bitmapSaveState.success;

            String saveExt = MyFile.getExtension(saveSettings.saveName);
            // The face suffix goes before the extension: saveName "out.jpg" for face 3 gives
            // "out-neg-y.jpg".
            String saveFilename = saveSettings.saveName.Substring(0, (saveSettings.saveName.Length - saveExt.Length)) + kCubeSuffixes[cubeIndex] + saveExt;

            if (!saveSettings.exportSpecs.abort)
            {
                saveSettings.cubemapState[cubeIndex] = bitmapSaveState.saving;

                newMyBitmap.magickBitmap.setExifUserComment(specText);

                // A separate copy of the settings carries this face's file name, so the shared
                // settings read by the other faces stay unchanged.
                MyBitmapSave tempSettings = new MyBitmapSave();
                tempSettings.copy(saveSettings);
                tempSettings.saveName = saveFilename;

                if (!newMyBitmap.magickBitmap.saveFile(null, tempSettings))
                {
                    saveError = newMyBitmap.magickBitmap.errorText;
                    newSaveState = bitmapSaveState.failed;
                }
            }

            newMyBitmap.dispose();

            if (saveSettings.exportSpecs.abort)
            {
                newSaveState = bitmapSaveState.aborted;
            }
            saveSettings.cubemapState[cubeIndex] = newSaveState;
        }

        /// <summary>
        /// Cube save: loads and copies the source as taskSaveExport does, starts one task per face,
        /// then polls the face states until each is success, failed or aborted. It forwards abort
        /// to unfinished faces, disposes finished face buffers, and moves the overall state from
        /// converting to saving once no face is still converting. Any failed face makes the result
        /// failed.
        /// </summary>
        private void taskSaveCubemap()
        {
            if (currentState == bitmapState.ready)
            {
                currentState = bitmapState.empty;
            }
            loadFromFile(filePath, fileName);
            while (getState() == bitmapState.loading)
            {
                System.Threading.Thread.Sleep(1);
            }
            if (getState() == bitmapState.failed || (platformBitmap == null && coreBitmap == null))
            {
                saveError = "Failed to load original image file before saving.";
                saveState = bitmapSaveState.failed;
                return;
            }
            if (!convertToCore(false) || coreBitmap == null)
            {
                saveError = "Failed to process original image file before saving.";
                saveState = bitmapSaveState.failed;
                return;
            }
            if (platformBitmap != null)
            {
                platformBitmap.Dispose();
                platformBitmap = null;
            }

            saveState = bitmapSaveState.converting;
            for (int i = 0; i < 6; i++)
            {
                // Each face buffer gets the source's channel order and its converter before its
                // task starts.
                int index = i;
                saveSettings.cubemaps[index].setChannelOrder(coreBitmap.channelOrder);
                saveSettings.cubemaps[index].createConverter();
                MyTask.beginTaskInNewThread(new Action<int>(taskSaveCubemapSide), index);
            }

            bitmapSaveState newSaveState = bitmapSaveState.success;
            Boolean allDone = false;
            // This loop polls without sleeping until every face reaches a final state.
            while (!allDone)
            {
                allDone = true;

                Boolean anyConverting = false;
                for (int i = 0; i < 6; i++)
                {
                    if (saveSettings.cubemapState[i] != bitmapSaveState.success && saveSettings.cubemapState[i] != bitmapSaveState.failed && saveSettings.cubemapState[i] != bitmapSaveState.aborted)
                    {
                        if (saveSettings.cubemapState[i] == bitmapSaveState.converting)
                        {
                            anyConverting = true;
                        }
                        if (saveSettings.exportSpecs.abort)
                        {
                            saveSettings.cubeSpecs[i].abort = true;
                        }
                        allDone = false;
                        continue;
                    }

                    // A null slot marks a face already handled in an earlier pass, so each face's
                    // result is counted and its buffer disposed once.
                    if (saveSettings.cubemaps[i] != null)
                    {
                        if (saveSettings.cubemapState[i] == bitmapSaveState.failed)
                        {
                            if (newSaveState == bitmapSaveState.success)
                            {
                                newSaveState = saveSettings.cubemapState[i];
                            }
                        }
                        saveSettings.cubemaps[i].dispose();
                        saveSettings.cubemaps[i] = null;
                    }
                }

                if (!anyConverting && saveState == bitmapSaveState.converting)
                {
                    // This while-loop structure basically copies the coreBitmap converter's special state, to MyBitmap's hierarchy..
                    saveState = bitmapSaveState.saving;
                }
            }
            // An abort counts as the result only when no face failed.
            if (saveSettings.exportSpecs.abort && newSaveState == bitmapSaveState.success)
            {
                newSaveState = bitmapSaveState.aborted;
            }

            saveSettings.dispose();
            saveSettings = null;
            saveState = newSaveState;
        }

        /// <summary>
        /// Checks whether every pixel's alpha is at least minAlpha, deferring to CoreBitmap when a
        /// core buffer exists. For a platform bitmap only the 32-bit formats are examined and any
        /// other returns false. The pixels are copied out, and byte 3 of each 4-byte pixel, alpha
        /// in System.Drawing's BGRA memory order, is tested, skipping the stride - width*4 padding
        /// bytes after each row.
        /// </summary>
        private Boolean alphaIsSolid(byte minAlpha)
        {
            if (coreBitmap != null)
            {
                return coreBitmap.alphaIsSolid(minAlpha);
            }
            if (platformBitmap == null)
            {
                return false;
            }
            if (platformBitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb
              && platformBitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppPArgb
              && platformBitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppRgb)
            {
                return false;
            }

            int bytesPerPixel = 4;
            int thisIndex = 3;

            System.Drawing.Imaging.BitmapData imgData = platformBitmap.LockBits(new System.Drawing.Rectangle(0, 0, platformBitmap.Width, platformBitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, platformBitmap.PixelFormat);
            int numPixels = platformBitmap.Width * platformBitmap.Height;
            int paddingBytes = imgData.Stride - (platformBitmap.Width * bytesPerPixel);
            byte[] byteData = new byte[imgData.Stride * imgData.Height];
            System.Runtime.InteropServices.Marshal.Copy(imgData.Scan0, byteData, 0, imgData.Stride * imgData.Height);
            platformBitmap.UnlockBits(imgData);

            int curWidth = 0;
            for (int i = 0; i < numPixels; i++)
            {
                // One pixel below the threshold ends the scan early with false.
                if (byteData[thisIndex] < minAlpha)
                {
                    byteData = null;
                    return false;
                }
                thisIndex += bytesPerPixel;
                if (++curWidth == platformBitmap.Width)
                {
                    curWidth = 0;
                    thisIndex += paddingBytes;
                }
            }

            byteData = null;
            return true;
        }

        /// <summary>
        /// Removes alpha, either through CoreBitmap or by copying a 32-bit platform bitmap's blue,
        /// green and red bytes into a new 24-bit bitmap that replaces it. With onlyIfAllSolid,
        /// nothing changes unless every alpha is 255. Platform bitmaps in other formats are left
        /// alone; spec flags are updated here only on the core path, and taskLoad re-reads them
        /// afterwards.
        /// </summary>
        private void stripOutAlpha(Boolean onlyIfAllSolid)
        {
            if (coreBitmap != null)
            {
                coreBitmap.stripOutAlpha(onlyIfAllSolid);
                specHasAlpha = coreBitmap.alphaIsUsed;
                specPremultiplied = coreBitmap.alphaIsPremultiplied;
                return;
            }

            // This assumes that the pixel format is any 32-bit RGBA format.
            if (platformBitmap == null)
            {
                return;
            }
            if (platformBitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppArgb
              && platformBitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppPArgb
              && platformBitmap.PixelFormat != System.Drawing.Imaging.PixelFormat.Format32bppRgb)
            {
                return;
            }

            if (onlyIfAllSolid && !alphaIsSolid(255))
            {
                return;
            }

            System.Drawing.Bitmap holdBitmap = new System.Drawing.Bitmap(platformBitmap.Width, platformBitmap.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            if (holdBitmap == null)
            {
                return;
            }

            int newBytesPerPixel = 3;
            int oldBytesPerPixel = 4;

            System.Drawing.Imaging.BitmapData oldBitmapData = platformBitmap.LockBits(new System.Drawing.Rectangle(0, 0, platformBitmap.Width, platformBitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, platformBitmap.PixelFormat);
            
            int numPixels = platformBitmap.Width * platformBitmap.Height;
            int oldPadding = oldBitmapData.Stride - (platformBitmap.Width * oldBytesPerPixel);
            byte[] oldBytes = new byte[oldBitmapData.Stride * oldBitmapData.Height];
            System.Runtime.InteropServices.Marshal.Copy(oldBitmapData.Scan0, oldBytes, 0, oldBitmapData.Stride * oldBitmapData.Height);
            platformBitmap.UnlockBits(oldBitmapData);

            System.Drawing.Imaging.BitmapData newBitmapData = holdBitmap.LockBits(new System.Drawing.Rectangle(0, 0, holdBitmap.Width, holdBitmap.Height),
                System.Drawing.Imaging.ImageLockMode.ReadWrite, holdBitmap.PixelFormat);

            // 24-bit rows are padded to a multiple of 4 bytes: width 5 has 15 bytes of pixels in a
            // 16-byte stride, so newPadding is 1.
            int newPadding = newBitmapData.Stride - (holdBitmap.Width * newBytesPerPixel);

            byte[] newBytes = new byte[newBitmapData.Stride * newBitmapData.Height];
            // The destination bytes are read first so padding bytes are written back unchanged.
            System.Runtime.InteropServices.Marshal.Copy(newBitmapData.Scan0, newBytes, 0, newBitmapData.Stride * newBitmapData.Height);

            int oldIndex = 0;
            int newIndex = 0;

            int curWidth = 0;
            for (int i = 0; i < numPixels; i++)
            {
                // Three colour bytes are copied and the fourth, alpha, skipped; colour values are
                // copied exactly as stored.
                newBytes[newIndex++] = oldBytes[oldIndex++];
                newBytes[newIndex++] = oldBytes[oldIndex++];
                newBytes[newIndex++] = oldBytes[oldIndex++];
                oldIndex++;
                if (++curWidth == platformBitmap.Width)
                {
                    curWidth = 0;
                    oldIndex += oldPadding;
                    newIndex += newPadding;
                }
            }

            System.Runtime.InteropServices.Marshal.Copy(newBytes, 0, newBitmapData.Scan0, (newBitmapData.Stride * newBitmapData.Height));

            holdBitmap.UnlockBits(newBitmapData);

            platformBitmap.Dispose();
            platformBitmap = holdBitmap;
        }

        /// <summary>
        /// Makes frameIndex the current PNG frame on the platform bitmap and, if asked, rebuilds
        /// the core buffer through taskMakeObtainable. Frame 0, or a missing canvas, is decoded
        /// whole; later frames are drawn onto the previous canvas following the APNG dispose and
        /// blend rules. A request for the current frame returns at once; on any exception the
        /// canvas is dropped.
        /// </summary>
        private void pngGoToFrame(int frameIndex, Boolean makeObtainable)
        {
            if (pngImage == null || frameIndex == pngCurFrame)
            {
                return;
            }
            
            if (coreBitmap != null)
            {
                coreBitmap.dispose();
                coreBitmap = null;
            }
            
            try
            {
                if (frameIndex == 0 || platformBitmap == null)
                {
                    if (platformBitmap != null)
                    {
                        platformBitmap.Dispose();
                    }
                    platformBitmap = pngToBitmap(pngImage, frameIndex);
                    if (platformBitmap != null)
                    {
                        if (platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb
                          || platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
                        {
                            specHasAlpha = true;
                            if (platformBitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppPArgb)
                            {
                                specPremultiplied = true;
                            }
                            else
                            {
                                specPremultiplied = false;
                            }
                        }
                        else
                        {
                            specHasAlpha = false;
                            specPremultiplied = kPremultiplyAlpha;
                        }

                        if (makeObtainable)
                        {
                            taskDisposeOriginal = false;
                            taskMakeObtainable();
                        }
                    }
                }
                else
                {
                    System.Drawing.Bitmap newFrame = pngToBitmap(pngImage, frameIndex);
                    if (newFrame != null)
                    {
                        // Frame-control chunks hold the frame's x and y offsets at bytes 12 and
                        // 16, its dispose operation at 24 and its blend operation at 25; the
                        // previous frame's dispose operation decides how the canvas is reset.
                        int newFrameSlot = pngImage.getNthChunk(PngChunk.kChunkType_fcTL, frameIndex);
                        int prevFrameSlot = pngImage.getNthChunk(PngChunk.kChunkType_fcTL, frameIndex - 1);
                        PngChunk newFrameCtrl = pngImage.theChunks[newFrameSlot];
                        PngChunk prevFrameCtrl = pngImage.theChunks[prevFrameSlot];
                        PngDisposeOps tempDispOp = (PngDisposeOps)newFrameCtrl.getUInt8(24);
                        byte prevDispOp = prevFrameCtrl.getUInt8(24);
                        PngBlendOps tempBlendOp = (PngBlendOps)newFrameCtrl.getUInt8(25);
                        System.Drawing.Bitmap workBitmap = pngPrevBitmap;
                        pngPrevBitmap = null;

                        // When this frame's dispose operation is previous, the current canvas is
                        // saved in pngPrevBitmap so it can be restored before the next frame.
                        if (tempDispOp == PngDisposeOps.previous)
                        {
                            pngPrevBitmap = platformBitmap;
                        }
                        // If the previous frame's dispose value is 2 and a saved canvas exists,
                        // that saved canvas becomes the drawing surface; the old canvas is
                        // disposed unless it was just saved for this frame.
                        if (prevDispOp == 2 && workBitmap != null)
                        {
                            if (pngPrevBitmap == null)
                            {
                                platformBitmap.Dispose();
                            }
                            platformBitmap = workBitmap;
                            workBitmap = null;
                        }
                        else if (pngPrevBitmap != null)
                        {
                            // The saved canvas is cloned so drawing this frame does not alter the
                            // copy kept for restoring.
                            pngPrevBitmap = new System.Drawing.Bitmap(platformBitmap);
                        }
                        if (workBitmap != null)
                        {
                            workBitmap.Dispose();
                            workBitmap = null;
                        }

                        System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(platformBitmap);
                        // A dispose value of 1 on the previous frame clears the whole canvas to
                        // transparent before drawing.
                        if (prevDispOp == 1)
                        {
                            graph.Clear(System.Drawing.Color.Transparent);
                        }
                        // Blend over composites the frame onto the canvas; otherwise SourceCopy
                        // replaces the pixels under the frame.
                        if (tempBlendOp == PngBlendOps.over)
                        {
                            graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                        }
                        else
                        {
                            graph.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                        }
                        graph.DrawImage(newFrame, newFrameCtrl.getInt32(12), newFrameCtrl.getInt32(16));
                        graph.Dispose();
                        graph = null;

                        newFrame.Dispose();
                        newFrame = null;

                        if (makeObtainable)
                        {
                            taskDisposeOriginal = false;
                            taskMakeObtainable();
                        }
                    }
                }
            }
            catch
            {
                if (platformBitmap != null)
                {
                    platformBitmap.Dispose();
                    platformBitmap = null;
                }
            }
            
            // Recorded even after a failure, so a repeat call with the same index returns without
            // retrying.
            pngCurFrame = frameIndex;
        }
        #endregion
    }
}
