/*
 * Loads a motion file in the VMD layout into an MdlSkeleton's bone keyframes. beginLoading stores
 * the skeleton, scale and options in fields and asks MyFile to load the bytes, passing
 * taskParseData as the callback. taskParseData then walks the buffer with one cursor, byteIndex,
 * through the header and the bone, face, camera, light and shadow sections. The readValue helpers
 * share that cursor and leave their results in the token arrays, which the caller reads before the
 * next call. Whether parsing succeeds or not, taskParseData ends by disposing the file, invoking
 * the post-process action and clearing the busy flag.
 */
using System;
using Rendering.Mathe;
using Rendering.Model;
using Rendering.Platform;

namespace Rendering.FileIO
{
    public class ImportVmd
    {
        /// <summary>
        /// BitConverter decodes in the host's byte order, so on a big-endian host each multi-byte
        /// value is reversed first to read the file's little-endian data.
        /// </summary>
        static bool kIsBigEndian = !BitConverter.IsLittleEndian;
        /// <summary>
        /// Largest number of values one read returns: the four rotation floats.
        /// </summary>
        const int kMaxTokens = 4;
        /// <summary>
        /// Fields prefixed task hold the arguments of beginLoading until taskParseData runs.
        /// </summary>
        Action taskPostProcess;
        MdlSkeleton taskSkeleton;
        MyFile taskFile;
        double taskScaleFactor;
        bool taskIsMMD;
        /// <summary>
        /// True from beginLoading until taskParseData has finished; getState reports it.
        /// </summary>
        bool isBusy;
        /// <summary>
        /// numBytes is the end of readable data and byteIndex the read cursor. Every reader checks
        /// byteIndex plus the value size against numBytes and returns false instead of throwing.
        /// </summary>
        int numBytes;
        int byteIndex;
        /// <summary>
        /// Scratch results: a string lands in tokenArray[0], and integers and floats fill from
        /// index 0 up.
        /// </summary>
        string[] tokenArray;
        int[] tokenIntArray;
        float[] tokenFloatArray;

        public ImportVmd()
        {
            taskPostProcess = null;
            taskSkeleton = null;
            taskFile = null;
            taskIsMMD = false;
            isBusy = false;
            tokenArray = new string[kMaxTokens];
            tokenIntArray = new int[kMaxTokens];
            tokenFloatArray = new float[kMaxTokens];
        }
        /// <summary>
        /// Reads numValues unsigned bytes. On a short buffer it returns false and leaves byteIndex
        /// just after the last value read.
        /// </summary>
        bool readValueInt8Array(int numValues)
        {
            for (int i = 0; i < numValues; i++)
            {
                if (byteIndex + 1 > numBytes)
                {
                    return false;
                }
                tokenIntArray[i] = taskFile.fileBytes[byteIndex];
                byteIndex += 1;
            }
            return true;
        }
        /// <summary>
        /// Reads signed 16-bit values; on big-endian hosts Array.Reverse swaps the two bytes inside
        /// the file buffer itself.
        /// </summary>
        bool readValueInt16Array(int numValues)
        {
            for (int i = 0; i < numValues; i++)
            {
                if (byteIndex + 2 > numBytes)
                {
                    return false;
                }
                if (kIsBigEndian)
                {
                    Array.Reverse(taskFile.fileBytes, byteIndex, 2);
                }
                tokenIntArray[i] = BitConverter.ToInt16(taskFile.fileBytes, byteIndex);
                byteIndex += 2;
            }
            return true;
        }
        /// <summary>
        /// Reads signed little-endian 32-bit values, 4 bytes each.
        /// </summary>
        bool readValueIntArray(int numValues)
        {
            for (int i = 0; i < numValues; i++)
            {
                if (byteIndex + 4 > numBytes)
                {
                    return false;
                }
                if (kIsBigEndian)
                {
                    Array.Reverse(taskFile.fileBytes, byteIndex, 4);
                }
                tokenIntArray[i] = BitConverter.ToInt32(taskFile.fileBytes, byteIndex);
                byteIndex += 4;
            }
            return true;
        }
        /// <summary>
        /// Reads integers of 1, 2 or 4 bytes and rejects any other width before touching the
        /// cursor. notSigned chooses zero or sign extension for 1 and 2 bytes: byte 0xFF gives 255
        /// unsigned and -1 signed.
        /// </summary>
        bool readValueIntArray(int numValues, int bytesPerInt, bool notSigned)
        {
            if (bytesPerInt != 1 && bytesPerInt != 2 && bytesPerInt != 4)
            {
                return false;
            }
            for (int i = 0; i < numValues; i++)
            {
                if (byteIndex + 4 > numBytes)
                {
                    return false;
                }
                if (kIsBigEndian && bytesPerInt > 1)
                {
                    Array.Reverse(taskFile.fileBytes, byteIndex, bytesPerInt);
                }
                if (notSigned)
                {
                    if (bytesPerInt == 4)
                    {
                        tokenIntArray[i] = BitConverter.ToInt32(taskFile.fileBytes, byteIndex);
                    }
                    else if (bytesPerInt == 2)
                    {
                        tokenIntArray[i] = BitConverter.ToUInt16(taskFile.fileBytes, byteIndex);
                    }
                    else
                    {
                        tokenIntArray[i] = taskFile.fileBytes[byteIndex];
                    }
                }
                else
                {
                    if (bytesPerInt == 4)
                    {
                        tokenIntArray[i] = BitConverter.ToInt32(taskFile.fileBytes, byteIndex);
                    }
                    else if (bytesPerInt == 2)
                    {
                        tokenIntArray[i] = BitConverter.ToInt16(taskFile.fileBytes, byteIndex);
                    }
                    else
                    {
                        tokenIntArray[i] = (sbyte)taskFile.fileBytes[byteIndex];
                    }
                }
                byteIndex += bytesPerInt;
            }
            return true;
        }
        /// <summary>
        /// Reads 32-bit little-endian floats.
        /// </summary>
        bool readValueFloatArray(int numValues)
        {
            for (int i = 0; i < numValues; i++)
            {
                if (byteIndex + 4 > numBytes)
                {
                    return false;
                }
                if (kIsBigEndian)
                {
                    Array.Reverse(taskFile.fileBytes, byteIndex, 4);
                }
                tokenFloatArray[i] = BitConverter.ToSingle(taskFile.fileBytes, byteIndex);
                byteIndex += 4;
            }
            return true;
        }
        /// <summary>
        /// Reads a fixed-width text field. The text ends at the first zero byte or at the field
        /// end, but byteIndex always advances by the full width. A 15-byte field holding 4 letters
        /// and 11 zeros converts 4 bytes and moves the cursor 15. The bytes are converted by
        /// UniText, with makeUniversal passed through.
        /// </summary>
        bool readValueString(int numberOfBytes, bool makeUniversal)
        {
            if (byteIndex + numberOfBytes > numBytes)
            {
                return false;
            }
            int maxBytes = 0;
            while (maxBytes < numberOfBytes && taskFile.fileBytes[byteIndex + maxBytes] != 0x00)
            {
                maxBytes += 1;
            }
            tokenArray[0] = UniText.convertBytes_ShiftJIS_to_UTF8(taskFile.fileBytes, byteIndex, maxBytes, makeUniversal);
            byteIndex += numberOfBytes;
            return true;
        }
        /// <summary>
        /// Parses the loaded buffer into taskSkeleton. It needs a file with bytes and a skeleton
        /// with at least one bone, or it skips straight to the finishing steps. Existing motion is
        /// deleted first, then each section is read in file order. isOK turns false at the first
        /// short read or out-of-range count or frame, and every later read is skipped, but
        /// keyframes already added stay on the skeleton.
        /// </summary>
        void taskParseData()
        {
            if (taskFile != null && taskSkeleton != null && taskSkeleton.numBones > 0 && taskFile.fileBytes != null && taskFile.fileNumBytes > 0)
            {
                numBytes = taskFile.fileNumBytes;

                MathQuat rot = new MathQuat();
                MathVec3 loc = new MathVec3();
                taskSkeleton.deleteMotion();

                string centerNameJ = "center";
                // When taskIsMMD is false, the first bone's name stands in for the file's center
                // bone.
                string lowerBodyJ = taskSkeleton.boneArray[0].name;
                byteIndex = 0;
                bool isOK = true;
                bool isNewVMD = false;

                if (isOK)
                {
                    // The 30-byte signature sets the width of the model-name field that follows:
                    // 10 bytes when it matches, 20 otherwise.
                    if (!readValueString(30, false))
                    {
                        isOK = false;
                    }
                    else if (tokenArray[0].Equals("Vocaloid Motion Data file"))
                    {
                        isNewVMD = true;
                    }
                }
                if (isOK)
                {
                    if (!readValueString(isNewVMD ? 10 : 20, true))
                    {
                        isOK = false;
                    }
                }

                int numKeyFrames = 0;
                if (isOK)
                {
                    if (!readValueIntArray(1))
                    {
                        isOK = false;
                    }
                    else
                    {
                        numKeyFrames = tokenIntArray[0];
                    }
                    // Counts outside 0 to 100000000 are treated as corrupt, so a negative or huge
                    // count never drives the loop.
                    if (numKeyFrames < 0 || numKeyFrames > 100000000)
                    {
                        isOK = false;
                    }
                }
                // Each bone record is 111 bytes: a 15-byte name, a 4-byte frame, 3 location
                // floats, 4 rotation floats and 64 interpolation bytes.
                for (int n = 0; isOK && n < numKeyFrames; n++)
                {
                    if (isOK)
                    {
                        if (!readValueString(15, true))
                        {
                            isOK = false;
                        }
                        else if (!taskIsMMD)
                        {
                            // Names are remapped before lookup: center becomes the first bone's
                            // name, and the first bone's own name becomes secondary root. The
                            // else-if keeps a name just changed from center from being changed
                            // again.
                            if (tokenArray[0].Equals(centerNameJ))
                            {
                                tokenArray[0] = lowerBodyJ;
                            }
                            else if (tokenArray[0].Equals(lowerBodyJ))
                            {
                                tokenArray[0] = "secondary root";
                            }
                        }
                        else
                        {
                            // In MMD mode a record named root ground is given a different literal
                            // name, so it is looked up under that name instead.
                            if (tokenArray[0].Equals("root ground"))
                            {
                                tokenArray[0] = "don't do it";
                            }
                        }
                    }
                    double time = 0.0;
                    if (isOK)
                    {
                        if (!readValueIntArray(1))
                        {
                            isOK = false;
                        }
                        else
                        {
                            int frame = tokenIntArray[0];
                            if (frame < 0 || frame > 100000000)
                            {
                                isOK = false;
                            }
                            else
                            {
                                // Frame numbers are divided by 30, so frame 45 gives time 1.5;
                                // motionDuration grows to the latest such time.
                                double t = frame / 30.0;
                                time = t;
                                if (t > taskSkeleton.motionDuration)
                                {
                                    taskSkeleton.motionDuration = t;
                                }
                            }
                        }
                    }
                    if (isOK)
                    {
                        if (!readValueFloatArray(3))
                        {
                            isOK = false;
                        }
                        else
                        {
                            // Location is scaled by taskScaleFactor and its z is negated. The
                            // rotation below has x and y negated, the same z-axis mirror applied
                            // to a quaternion.
                            loc.x = tokenFloatArray[0] * taskScaleFactor;
                            loc.y = tokenFloatArray[1] * taskScaleFactor;
                            loc.z = -tokenFloatArray[2] * taskScaleFactor;
                        }
                    }
                    if (isOK)
                    {
                        if (!readValueFloatArray(4))
                        {
                            isOK = false;
                        }
                        else
                        {
                            tokenFloatArray[0] = -tokenFloatArray[0];
                            tokenFloatArray[1] = -tokenFloatArray[1];
                        }
                    }
                    // A bone that is not found (negative index) still has its record consumed, so
                    // the cursor stays aligned with the next record.
                    int boneIndex = taskSkeleton.findBoneWithName(tokenArray[0], -1);
                    if (boneIndex >= 0)
                    {
                        // resetMotion is called when boneMotion is null, before addKeyframe
                        // dereferences it.
                        if (taskSkeleton.boneArray[boneIndex].boneMotion == null)
                        {
                            taskSkeleton.boneArray[boneIndex].resetMotion();
                        }
                        rot.x = tokenFloatArray[0];
                        rot.y = tokenFloatArray[1];
                        rot.z = tokenFloatArray[2];
                        rot.w = tokenFloatArray[3];
                        taskSkeleton.boneArray[boneIndex].boneMotion.addKeyframe(time, rot, loc);
                    }
                    if (isOK)
                    {
                        if (byteIndex + 64 > numBytes)
                        {
                            isOK = false;
                        }
                        else
                        {
                            if (boneIndex >= 0)
                            {
                                // The 64 interpolation bytes are handed over by buffer and offset;
                                // the cursor moves past them whether or not a bone matched.
                                taskSkeleton.boneArray[boneIndex].boneMotion.setVMDInterpolation(taskFile.fileBytes, byteIndex);
                            }
                            byteIndex += 64;
                        }
                    }
                }
                ///
                /// READ FACE KEYFRAMES
                ///
                numKeyFrames = 0;
                if (isOK)
                {
                    if (!readValueIntArray(1))
                    {
                        isOK = false;
                    }
                    else
                    {
                        numKeyFrames = tokenIntArray[0];
                    }
                    if (numKeyFrames < 0 || numKeyFrames > 100000000)
                    {
                        isOK = false;
                    }
                }
                // Face records, 23 bytes each (name, frame, one float), are read only to move the
                // cursor past them; nothing is stored.
                for (int n = 0; isOK && n < numKeyFrames; n++)
                {
                    if (isOK && !readValueString(15, false))
                    {
                        isOK = false;
                    }
                    if (isOK && !readValueIntArray(1))
                    {
                        isOK = false;
                    }
                    if (isOK && !readValueFloatArray(1))
                    {
                        isOK = false;
                    }
                }
                ///
                /// READ CAMERA KEYFRAMES
                ///
                numKeyFrames = 0;
                if (isOK)
                {
                    if (!readValueIntArray(1))
                    {
                        isOK = false;
                    }
                    else
                    {
                        numKeyFrames = tokenIntArray[0];
                    }
                    if (numKeyFrames < 0 || numKeyFrames > 100000000)
                    {
                        isOK = false;
                    }
                }
                // Camera records are 61 bytes: a frame, one float, two groups of three floats, 24
                // skipped bytes, an int and one byte. They only advance the cursor.
                for (int n = 0; isOK && n < numKeyFrames; n++)
                {
                    if (isOK && !readValueIntArray(1))
                    {
                        isOK = false;
                    }
                    if (isOK && !readValueFloatArray(1))
                    {
                        isOK = false;
                    }
                    if (isOK && !readValueFloatArray(3))
                    {
                        isOK = false;
                    }
                    if (isOK && !readValueFloatArray(3))
                    {
                        isOK = false;
                    }
                    if (isOK)
                    {
                        if (byteIndex + 24 > numBytes)
                        {
                            isOK = false;
                        }
                        else
                        {
                            byteIndex += 24;
                        }
                    }
                    if (isOK && !readValueIntArray(1))
                    {
                        isOK = false;
                    }
                    if (isOK && !readValueInt8Array(1))
                    {
                        isOK = false;
                    }
                }
                ///
                /// READ LIGHT KEYFRAMES
                ///
                numKeyFrames = 0;
                if (isOK)
                {
                    if (!readValueIntArray(1))
                    {
                        isOK = false;
                    }
                    else
                    {
                        numKeyFrames = tokenIntArray[0];
                    }
                    if (numKeyFrames < 0 || numKeyFrames > 100000000)
                    {
                        isOK = false;
                    }
                }
                // Light records are 28 bytes: a frame and two groups of three floats.
                for (int n = 0; isOK && n < numKeyFrames; n++)
                {
                    if (isOK && !readValueIntArray(1))
                    {
                        isOK = false;
                    }
                    if (isOK && !readValueFloatArray(3))
                    {
                        isOK = false;
                    }
                    if (isOK && !readValueFloatArray(3))
                    {
                        isOK = false;
                    }
                }
                ///
                /// READ SHADOW KEYFRAMES
                ///
                numKeyFrames = 0;
                if (isOK)
                {
                    if (!readValueIntArray(1))
                    {
                        isOK = false;
                    }
                    else
                    {
                        numKeyFrames = tokenIntArray[0];
                    }
                    if (numKeyFrames < 0 || numKeyFrames > 100000000)
                    {
                        isOK = false;
                    }
                }
                // Shadow records are 9 bytes: a frame, one byte and one float.
                for (int n = 0; isOK && n < numKeyFrames; n++)
                {
                    if (isOK && !readValueIntArray(1))
                    {
                        isOK = false;
                    }
                    if (isOK && !readValueInt8Array(1))
                    {
                        isOK = false;
                    }
                    if (isOK && !readValueFloatArray(1))
                    {
                        isOK = false;
                    }
                }
            }
            ///
            /// FINISH
            ///
            if (taskFile != null)
            {
                // Runs on success, on failure and when the preconditions were not met. The file is
                // released and the post-process action is handed to MyTask.invokeTask. isBusy is
                // cleared last, so getState reports idle only after that.
                taskFile.dispose();
                taskFile = null;
            }
            if (taskPostProcess != null)
            {
                MyTask.invokeTask(taskPostProcess);
                taskPostProcess = null;
            }
            isBusy = false;
        }
        public void dispose()
        {
        }
        /// <summary>
        /// Returns true while a load started by beginLoading has not finished parsing.
        /// </summary>
        public bool getState()
        {
            return isBusy;
        }
        /// <summary>
        /// Stores the arguments in the task fields, marks the loader busy and asks a new MyFile to
        /// load the named file's bytes, with taskParseData as the completion callback. A second
        /// call before the first finishes overwrites the shared task fields.
        /// </summary>
        public void beginLoading(Action postProcess, string pathName, string fileName, MdlSkeleton theSkeleton, double scaleFactor, bool isMMD)
        {
            isBusy = true;
            taskPostProcess = postProcess;
            taskSkeleton = theSkeleton;
            taskScaleFactor = scaleFactor;
            taskIsMMD = isMMD;
            taskFile = new MyFile(pathName, fileName);
            if (taskFile == null)
            {
                if (taskPostProcess != null)
                {
                    MyTask.invokeTask(taskPostProcess);
                }
                taskPostProcess = null;
                taskSkeleton = null;
                isBusy = false;
                return;
            }
            taskFile.beginLoadingBinary(taskParseData);
            return;
        }
    }
}
