/*
 * Loads a mesh file, either binary or a space-separated text form, into a caller's model and
 * skeleton. beginLoading stores the targets, picks binary or text from the file extension and
 * hands taskParseData to the file object. taskParseData reads a bone count and the bones, then a
 * group count and, for each group, its name, texture list, per-vertex data and triangles, creating
 * a group, mesh and material for each one. Every value goes through the readValue* helpers, which
 * share one cursor (byteIndex in binary, lineIndex in text) and leave results in the shared token
 * buffers, so each result must be used before the next read. isBusy stays true from beginLoading
 * until parsing and the post-process callback finish.
 */
using System;
using System.Globalization;
using Rendering.Platform;
using Rendering.Model;

namespace Rendering.FileIO
{
    ////////////////////////////////////////////////////////////////////////

    public class ImportMesh
    {
        /// <summary>
        /// Size of the shared token buffers. Every read here asks for at most this many values, and
        /// getTokens clamps larger requests to it.
        /// </summary>
        private const int kMaxTokens = 4;

        /// <summary>
        /// True on big-endian hosts. Binary values are read as little-endian, so on such hosts the
        /// readers reverse the bytes in place before calling BitConverter.
        /// </summary>
        private static bool kIsBigEndian = !BitConverter.IsLittleEndian;

        /// <summary>
        /// Callback run through MyTask.invokeTask once parsing ends, whether or not the file loaded
        /// fully. It is cleared afterwards so it runs once per load.
        /// </summary>
        private Action taskPostProcess;
        private MdlModel taskModel;
        private MdlSkeleton taskSkeleton;
        private MyFile taskFile;
        private string taskPath;
        private bool isBusy;
        /// <summary>
        /// Set in beginLoading from the file extension; selects which cursor and which branch every
        /// readValue* helper uses.
        /// </summary>
        private bool isBinary;

        /// <summary>
        /// Text-mode state. lineIndex starts at -1 so that the first nextLine lands on the first
        /// line that is not a comment.
        /// </summary>
        private string[] lineArray;
        private int numLines;
        private int lineIndex;

        /// <summary>
        /// Binary-mode state. byteIndex is the next unread byte, and a successful read never moves
        /// it past numBytes.
        /// </summary>
        private int numBytes;
        private int byteIndex;

        /// <summary>
        /// Shared result buffers for the latest read. numTokens counts the valid entries; entries
        /// beyond it are not meaningful.
        /// </summary>
        private string[] tokenArray;
        private int[] tokenIntArray;
        private float[] tokenFloatArray;
        private int numTokens;

        ////////////////////////////////////////////////////////////////////////
        public ImportMesh()
        {
            taskPostProcess = null;
            taskModel = null;
            taskSkeleton = null;
            taskFile = null;
            taskPath = null;
            isBusy = false;
            // The buffers are allocated once and reused by every read, so no value read allocates
            // a new array.
            tokenArray = new string[kMaxTokens];
            tokenIntArray = new Int32[kMaxTokens];
            tokenFloatArray = new float[kMaxTokens];
        }

        ////////////////////////////////////////////////////////////////////////
        private void getTokens(int maxTokens, bool lastTokenToEnd)
        {
            // Splits the current line at single spaces into at most maxTokens strings in
            // tokenArray, relying on the text normalization having collapsed runs of spaces. With
            // lastTokenToEnd, the last allowed token takes the rest of the line up to a '#', minus
            // one trailing space: "a b c # x" with maxTokens 2 gives "a" and "b c". A request of
            // zero or less yields no tokens.
            if (maxTokens <= 0) {
                numTokens = 0;
                return;
            }

            if (maxTokens > kMaxTokens) {
                maxTokens = kMaxTokens;
            }

            int nextToken = 0;
            int tokenBeg = 0;
            int tokenIdx = 0;
            bool keepTokenizing = true;

            while (keepTokenizing) {
                // When tokenIdx reaches the end of the line, the pending token is still emitted
                // once before the loop ends.
                keepTokenizing = (tokenIdx < lineArray[lineIndex].Length);
                if ((!keepTokenizing) || (lineArray[lineIndex][tokenIdx] == ' ')) {

                    // If the token now being closed fills the last allowed slot, it is extended to
                    // the next '#' or to the end of the line instead of stopping at this space.
                    if (keepTokenizing && ((nextToken + 1) == maxTokens) && lastTokenToEnd) {
                        keepTokenizing = false;
                        while ((tokenIdx < lineArray[lineIndex].Length) && (lineArray[lineIndex][tokenIdx] != '#')) {
                            ++tokenIdx;
                        }

                        // Drops the single space before the '#'; normalization leaves at most one
                        // space there.
                        if (lineArray[lineIndex][tokenIdx - 1] == ' ') {
                            --tokenIdx;
                        }
                    }

                    tokenArray[nextToken] = lineArray[lineIndex].Substring(tokenBeg, tokenIdx - tokenBeg);
                    if (++nextToken >= maxTokens) {
                        keepTokenizing = false;

                    } else if (keepTokenizing && (tokenBeg < lineArray[lineIndex].Length) && (lineArray[lineIndex][tokenIdx] == '#')) {
                        keepTokenizing = false;

                    } else {
                        // The next token starts just past the separating space.
                        tokenBeg = tokenIdx = (tokenIdx + 1);
                    }
                    
                } else {
                    ++tokenIdx;
                }
            }

            // Unfilled slots are nulled so that stale strings from an earlier line cannot be
            // mistaken for tokens.
            numTokens = nextToken;
            while (nextToken < maxTokens) {
                tokenArray[nextToken++] = null;
            }
        }

        ////////////////////////////////////////////////////////////////////////
        private bool nextLine()
        {
            // Advances to the next line that is non-empty and doesn't start with '#'. Once past
            // the last line it returns false and leaves lineIndex at numLines or beyond, so later
            // reads keep failing.
            do {
                if (++lineIndex >= numLines) {
                    return false;
                }

            } while ((lineArray[lineIndex].Length == 0) || (lineArray[lineIndex][0] == '#'));

            return true;
        }

        ////////////////////////////////////////////////////////////////////////
        private bool nextTokenSet(int maxTokens, bool lastTokenToEnd)
        {
            // In text mode each group of values occupies its own line, so every read consumes
            // exactly one line.
            if (!nextLine()) {
                return false;
            }

            getTokens(maxTokens, lastTokenToEnd);

            return true;
        }

        ////////////////////////////////////////////////////////////////////////
        private int parseTokenToInt(int tokenIndex)
        {
            // A missing or unparsable token reads as 0 instead of failing, so the line "5" read as
            // three ints gives 5, 0, 0. The invariant culture keeps parsing independent of the
            // host locale.
            if (tokenIndex >= numTokens) {
                return 0;
            }

            Int32 int32;
            if (!Int32.TryParse(tokenArray[tokenIndex], NumberStyles.Integer, CultureInfo.InvariantCulture, out int32)) {
                return 0;
            }

            return (int)int32;
        }

        ////////////////////////////////////////////////////////////////////////
        private float parseTokenToFloat(int tokenIndex)
        {
            // Same rule for floats: "1.5" parses as 1.5 on any host, while "1,5" is rejected and
            // reads as 0.
            if (tokenIndex >= numTokens) {
                return 0.0f;
            }

            float function;
            if (!Single.TryParse(tokenArray[tokenIndex], NumberStyles.Float, CultureInfo.InvariantCulture, out function)) {
                return 0.0f;
            }

            return function;
        }

        ////////////////////////////////////////////////////////////////////////
        private bool hasRemainingData(int numItems, int bytesPerItem, int linesPerItem)
        {
            // Checks a declared count against the data left before arrays are sized from it, so a
            // corrupt count fails early. The product is computed in long to avoid int overflow:
            // 1000 locations need 28000 bytes in binary or 3000 lines in text.
            if (isBinary) {
                return ((long)numItems * bytesPerItem) <= (long)(numBytes - byteIndex);
            }

            return ((long)numItems * linesPerItem) <= (long)(numLines - lineIndex - 1);
        }

        ////////////////////////////////////////////////////////////////////////
        private bool readValueInt8Array(int numValues)
        {
            // Each value is one unsigned byte, 0 to 255. A read running past the end returns
            // false, possibly after filling earlier slots.
            if (isBinary) {
                for (int index = 0; index < numValues; ++index) {
                    if ((byteIndex + 1) > numBytes) {
                        return false;
                    }

                    tokenIntArray[index] = taskFile.fileBytes[byteIndex];
                    ++byteIndex;
                }
                // numTokens is set only when every value was read.
                numTokens = numValues;

            } else {
                if (!nextTokenSet(numValues, false)) {
                    return false;
                }

                for (int index = 0; index < numValues; ++index) {
                    tokenIntArray[index] = parseTokenToInt(index);
                }
            }

            return true;
        }

        ////////////////////////////////////////////////////////////////////////
        private bool readValueInt16Array(int numValues)
        {
            // Reads signed 16-bit little-endian values and widens them into tokenIntArray, so the
            // bytes FF FF become -1.
            if (isBinary) {
                for (int index = 0; index < numValues; ++index) {
                    if ((byteIndex + 2) > numBytes) {
                        return false;
                    }

                    if (kIsBigEndian) {
                        // The reversal changes fileBytes itself, so on a big-endian host reading
                        // the same bytes twice would see them flipped back.
                        Array.Reverse(taskFile.fileBytes, byteIndex, 2);
                    }

                    tokenIntArray[index] = BitConverter.ToInt16(taskFile.fileBytes, byteIndex);
                    byteIndex += 2;
                }
                numTokens = numValues;

            } else {
                if (!nextTokenSet(numValues, false)) {
                    return false;
                }

                for (int index = 0; index < numValues; ++index) {
                    tokenIntArray[index] = parseTokenToInt(index);
                }
            }

            return true;
        }

        ////////////////////////////////////////////////////////////////////////
        private bool readValueIntArray(int numValues)
        {
            // Reads signed 32-bit little-endian ints, four bytes each, with the same bounds rule
            // and in-place byte reversal as the 16-bit reader.
            if (isBinary) {
                for (int index = 0; index < numValues; ++index) {
                    if ((byteIndex + 4) > numBytes) {
                        return false;
                    }

                    if (kIsBigEndian) {
                        Array.Reverse(taskFile.fileBytes, byteIndex, 4);
                    }

                    tokenIntArray[index] = BitConverter.ToInt32(taskFile.fileBytes, byteIndex);
                    byteIndex += 4;
                }
                numTokens = numValues;

            } else {
                if (!nextTokenSet(numValues, false)) {
                    return false;
                }

                for (int index = 0; index < numValues; ++index) {
                    tokenIntArray[index] = parseTokenToInt(index);
                }
            }

            return true;
        }

        ////////////////////////////////////////////////////////////////////////
        private bool readValueFloatArray(int numValues)
        {
            // Reads 32-bit little-endian floats into tokenFloatArray. The bounds rule and byte
            // reversal match the int readers.
            if (isBinary) {
                for (int index = 0; index < numValues; ++index) {
                    if ((byteIndex + 4) > numBytes) {
                        return false;
                    }

                    if (kIsBigEndian) {
                        Array.Reverse(taskFile.fileBytes, byteIndex, 4);
                    }

                    tokenFloatArray[index] = BitConverter.ToSingle(taskFile.fileBytes, byteIndex);
                    byteIndex += 4;
                }
                numTokens = numValues;

            } else {
                if (!nextTokenSet(numValues, false)) {
                    return false;
                }

                for (int index = 0; index < numValues; ++index) {
                    tokenFloatArray[index] = parseTokenToFloat(index);
                }
            }

            return true;
        }

        ////////////////////////////////////////////////////////////////////////
        private bool readValueString(bool makeUniversal)
        {
            // A binary string is a length byte followed by that many bytes, converted by
            // UniText.convertBytes_to_UTF8. A text string is the whole line up to a '#'.
            if (isBinary) {
                if (byteIndex >= numBytes) {
                    return false;
                }

                int numBytesAlloc = (int)taskFile.fileBytes[byteIndex];
                ++byteIndex;
                if ((byteIndex + numBytesAlloc) > numBytes) {
                    return false;
                }

                // A length of 128 to 255 is written as two bytes, the second being 1; that byte
                // is skipped and is not part of the count, so the bounds are checked again.
                if ((numBytesAlloc >= 128) && (taskFile.fileBytes[byteIndex] < 2)) {
                    ++byteIndex;
                    if ((byteIndex + numBytesAlloc) > numBytes) {
                        return false;
                    }
                }

                // On success the result is always in tokenArray[0], and byteIndex moves past the
                // string bytes.
                tokenArray[0] = UniText.convertBytes_to_UTF8(taskFile.fileBytes, byteIndex, numBytesAlloc, makeUniversal);

                byteIndex += numBytesAlloc;
                numTokens = 1;

            } else {

                // Reading one token that runs to the end keeps spaces inside names, so "left arm"
                // stays a single token.
                if (!nextTokenSet(1, true)) {
                    return false;
                }

                // The text path applies UniText.convertToUniversal, the same conversion the binary
                // path requests with makeUniversal.
                if (makeUniversal) {
                    tokenArray[0] = UniText.convertToUniversal(tokenArray[0]);
                }
            }

            return true;
        }


        ////////////////////////////////////////////////////////////////////////
        private void taskParseData()
        {
            // Parsing needs a file and a target model. Binary mode also needs bytes and text mode
            // needs text. When any check fails, the loading steps are skipped but the cleanup at
            // the end still runs.
            if ((taskFile != null) && (taskModel != null)) {
                if ((!isBinary) || ((taskFile.fileBytes != null) && (taskFile.fileNumBytes > 0))) {

                    if ((isBinary) || (taskFile.fileText != null)) {

                        bool isMetaBall = false;
                        if (isBinary) {

                            numBytes = taskFile.fileNumBytes;
                            byteIndex = 0;

                            // Peeks at the first int to look for the 323232 marker, then rewinds
                            // byteIndex so that the bone count is later read again from byte 0.
                            readValueIntArray(1);
                            byteIndex -= 4;
                            // Undoes the in-place reversal made by the peek so that the later read
                            // of the same four bytes converts correctly. With fewer than 4 bytes
                            // the peek failed and reversed nothing; byteIndex is reset to 0 below
                            // in either case.
                            if (kIsBigEndian && (numBytes >= 4)) {
                                Array.Reverse(taskFile.fileBytes, 0, 4);
                            }

                            // With this marker, isMetaBall makes keepLoading false, so nothing
                            // further is read.
                            if (tokenIntArray[0] == 323232) {
                                isMetaBall = true;
                            }
                        }

                        bool hasNormalMap = false;
                        // hasNormalMap is fixed false here, so hasTangents equals isBinary and
                        // byteIndex below starts at 0. Only binary vertices carry tangents.
                        bool hasTangents = (isBinary && !hasNormalMap);

                        if (isBinary) {
                            numBytes = taskFile.fileNumBytes;

                        } else {

                            // Normalizes the text so getTokens can split on single spaces. CRLF
                            // becomes LF and tabs become spaces. Passes repeat until no double
                            // space remains: four spaces become two, then one. Spaces at line
                            // edges are stripped and blank lines are removed.
                            string normalText = taskFile.fileText.Replace("\r\n", "\n");
                            normalText = normalText.Replace("\t", " ");

                            string priorText;
                            do {
                                priorText = normalText;
                                normalText = priorText.Replace("  ", " ");
                            } while (normalText.Length < priorText.Length);
                            priorText = null;

                            normalText = normalText.Replace(" \n", "\n");
                            normalText = normalText.Replace("\n ", "\n");

                            do {
                                priorText = normalText;
                                normalText = priorText.Replace("\n\n", "\n");
                            } while (normalText.Length < priorText.Length);
                            priorText = null;

                            lineArray = normalText.Split('\n');
                            numLines = lineArray.Length;
                            normalText = null;
                        }

                        // Both cursors are reset before the first real read.
                        lineIndex = -1;
                        byteIndex = (hasNormalMap ? 1254 : 0);

                        // Every later step is gated on keepLoading. The first failed read or
                        // out-of-range count stops all further reads, and whatever was built so
                        // far is kept.
                        bool keepLoading = !isMetaBall;

                        int numBones = 0;
                        string bonename = null;
                        int boneParent = -1;
                        if (keepLoading) {

                            // The bone count must be read and lie within 0..10000, or loading
                            // stops.
                            if (!readValueIntArray(1)) {
                                keepLoading = false;
                            } else if (numTokens > 0) {
                                numBones = tokenIntArray[0];
                            } else {
                                keepLoading = false;
                            }

                            if ((numBones < 0) || (numBones > 10000)) {
                                keepLoading = false;
                            }
                        }

                        // Each bone record is a name, a 16-bit parent index and three floats for
                        // the joint position.
                        for (int boneIndex = 0; keepLoading && boneIndex < numBones; ++boneIndex) {

                            if (!readValueString(true)) {
                                keepLoading = false;
                            } else {
                                bonename = tokenArray[0];
                            }

                            if (!readValueInt16Array(1)) {
                                keepLoading = false;
                            } else {
                                boneParent = tokenIntArray[0];
                            }

                            if (!readValueFloatArray(3)) {
                                keepLoading = false;
                            }

                            if (keepLoading) {
                                // A bone is added only when all three of its reads succeeded.
                                int newIndex = taskSkeleton.addNewBone(bonename);
                                MdlBone bone = taskSkeleton.boneArray[newIndex];

                                bone.parentIndex = boneParent;
                                bone.joint.x = tokenFloatArray[0];
                                bone.joint.y = tokenFloatArray[1];
                                bone.joint.z = tokenFloatArray[2];

                                // Names starting with "unused", in any letter case, are flagged,
                                // and deleteFlaggedBones removes them after parsing.
                                bone.flaggedForDelete = bonename.ToLower().StartsWith("unused");
                            }
                        }

                        int numGroups = 0;
                        if (keepLoading) {

                            // The group count follows the bones and has the same 0..10000 limit.
                            if (!readValueIntArray(1)) {
                                keepLoading = false;
                            } else if (numTokens > 0) {
                                numGroups = tokenIntArray[0];
                            } else {
                                keepLoading = false;
                            }

                            if ((numGroups < 0) || (numGroups > 10000)) {
                                keepLoading = false;
                            }
                        }

                        // Each group gets its own mesh and material, created before its data is
                        // read. A group whose reads fail therefore stays in the model, partly
                        // filled.
                        for (int grpIndex = 0; keepLoading && grpIndex < numGroups; ++grpIndex) {

                            int groupId = taskModel.addEmptyGroup();
                            MdlGroup group = taskModel.groupArray[groupId];

                            group.meshIndex = taskModel.addEmptyMesh();
                            MdlMesh mesh = taskModel.meshArray[group.meshIndex];

                            group.materialIndex = taskModel.addNewMaterial();
                            MdlMaterial material = taskModel.materialArray[group.materialIndex];
                            material.materialName = group.groupName;

                            // Default specular of 0.2 and shininess of 12, kept unless the group
                            // name or the textures change them.
                            material.materialSpecular[0] =
                            material.materialSpecular[1] =
                            material.materialSpecular[2] = 0.2f;

                            material.materialShininess = 12.0f;

                            if (taskModel.filePath.Contains("sample-models")) {

                                material.stripUnusedAlpha = true;
                            }

                            int mapKindId = -1;
                            if (!readValueString(false)) {
                                keepLoading = false;
                            } else {

                                // The name sets both the group and material names. Text before a
                                // '_' that is not the first character is parsed as mapKindId: with
                                // no such '_' it stays -1, and a non-numeric prefix gives 0
                                // because TryParse writes 0 on failure. With three or more '_'
                                // parts, the third from last, if it is a float, sets the specular.
                                // Example: "26_body_0.5_a_b" gives mapKindId 26 and specular 0.5.
                                group.groupName = material.materialName = tokenArray[0];

                                int indexOf = group.groupName.IndexOf('_');
                                if (indexOf > 0) {
                                    Int32.TryParse(group.groupName.Substring(0, indexOf), NumberStyles.Integer, CultureInfo.InvariantCulture, out mapKindId);
                                }

                                string[] parts = group.groupName.Split('_');
                                if (parts.Length >= 3) {

                                    float intensity;
                                    if (Single.TryParse(parts[parts.Length - 3], NumberStyles.Float, CultureInfo.InvariantCulture, out intensity)) {

                                        material.materialSpecular[0] = intensity;
                                        material.materialSpecular[1] = intensity;
                                        material.materialSpecular[2] = intensity;
                                    }
                                }
                            }

                            int uvLayerCount = 0;
                            if (keepLoading) {

                                // The UV layer count and then the image count are read, each
                                // limited to 0..10000.
                                if (!readValueIntArray(1)) {
                                    keepLoading = false;
                                } else if (numTokens > 0) {
                                    uvLayerCount = tokenIntArray[0];
                                } else {
                                    keepLoading = false;
                                }

                                if ((uvLayerCount < 0) || (uvLayerCount > 10000)) {
                                    keepLoading = false;
                                }
                            }

                            int imageCount = 0;
                            string imageName = null;
                            if (keepLoading) {

                                if (!readValueIntArray(1)) {
                                    keepLoading = false;
                                } else if (numTokens > 0) {
                                    imageCount = tokenIntArray[0];
                                } else {
                                    keepLoading = false;
                                }

                                if ((imageCount < 0) || (imageCount > 10000)) {
                                    keepLoading = false;
                                }
                            }

                            // Each image entry is a name followed by one int, which is read only
                            // to advance the cursor.
                            for (int imgIndex = 0; keepLoading && imgIndex < imageCount; ++imgIndex) {

                                if (!readValueString(false)) {
                                    keepLoading = false;
                                } else {
                                    imageName = tokenArray[0];
                                }

                                if (!readValueIntArray(1)) {
                                    keepLoading = false;
                                }

                                if (keepLoading) {

                                    // Names containing ':' are cut to their file name. Other names
                                    // that don't exist under taskPath are replaced by their bare
                                    // file name when that exists there.
                                    if (imageName.Contains(":")) {
                                        imageName = MyFile.getFileName(imageName);

                                    } else if (!MyFile.fileExists(taskPath, imageName)) {
                                        string testName = MyFile.getFileName(imageName);
                                        if (MyFile.fileExists(taskPath, testName)) {
                                            imageName = testName;
                                        }
                                    }

                                    // The slot an image fills depends on its position, the image
                                    // count and mapKindId. Image 0 is always diffuse. Image 1 is
                                    // normals with three images and mapKindId 7, 26, 27 or 40+, or
                                    // with four images and 26 or 27. Image 2 is specular with
                                    // three images and 7 or 40+, ignored for three or four images
                                    // with 26 or 27, and normals otherwise. Image 3 is specular
                                    // with four images unless 26 or 27. Image 6 is specular with
                                    // seven images.
                                    if (imgIndex == 0) {
                                        material.setTexture(MdlMaterial.MdlMapType.diffuse, taskModel.filePath, imageName);

                                    } else if (imgIndex == 1) {
                                        if ((imageCount == 3) && ((mapKindId == 26) || (mapKindId == 27) || (mapKindId == 7) || (mapKindId >= 40))) {
                                            // A normal map whose name starts with "dirt_null." is
                                            // skipped. continue is enough here because the rest of
                                            // the iteration only sets textures.
                                            if (imageName.StartsWith("dirt_null.")) {
                                                continue;
                                            }

                                            material.setTexture(MdlMaterial.MdlMapType.normals, taskModel.filePath, imageName);

                                        } else if ((imageCount == 4) && ((mapKindId == 26) || (mapKindId == 27))) {
                                            material.setTexture(MdlMaterial.MdlMapType.normals, taskModel.filePath, imageName);
                                        }

                                    } else if (imgIndex == 2) {
                                        if ((imageCount == 3) && ((mapKindId == 7) || (mapKindId >= 40))) {
                                            material.setTexture(MdlMaterial.MdlMapType.specular, taskModel.filePath, imageName);

                                        } else if ((imageCount == 4) && ((mapKindId == 26) || (mapKindId == 27))) {
                                            // Do nothing.

                                        } else if ((imageCount == 3) && ((mapKindId == 26) || (mapKindId == 27))) {
                                            // Do nothing.

                                        } else {
                                            material.setTexture(MdlMaterial.MdlMapType.normals, taskModel.filePath, imageName);
                                        }

                                    } else if (imgIndex == 3) {
                                        if (imageCount == 4) {
                                            if ((mapKindId != 26) && (mapKindId != 27)) {
                                                material.setTexture(MdlMaterial.MdlMapType.specular, taskModel.filePath, imageName);
                                            }
                                        }

                                    } else if (imgIndex == 6) {
                                        if (imageCount == 7) {
                                            material.setTexture(MdlMaterial.MdlMapType.specular, taskModel.filePath, imageName);
                                        }
                                    }
                                }
                            }

                            // Without a specular texture, a specular of exactly 1.0 taken from the
                            // name is dropped to 0. Any other value stays.
                            if (material.getTexture(MdlMaterial.MdlMapType.specular) < 0) {
                                if (material.materialSpecular[0] == 1.0f) {
                                    material.materialSpecular[0] =
                                    material.materialSpecular[1] =
                                    material.materialSpecular[2] = 0.0f;
                                }
                            }

                            int numLocations = 0;
                            if (keepLoading) {

                                // The location count is limited to 100,000,000 and to the data
                                // left: at least 28 bytes per vertex in binary (3 position floats,
                                // 3 normal floats and 4 color bytes), or 3 lines in text
                                // (position, normal and color).
                                if (!readValueIntArray(1)) {
                                    keepLoading = false;
                                } else if (numTokens > 0) {
                                    numLocations = tokenIntArray[0];
                                } else {
                                    keepLoading = false;
                                }

                                if ((numLocations < 0) || (numLocations > 100000000) || !hasRemainingData(numLocations, 28, 3)) {
                                    keepLoading = false;
                                }
                            }

                            if (keepLoading) {
                                // Arrays are sized from the count: 3 floats per position and per
                                // normal, 2 per UV and 4 per tangent only when there are UV
                                // layers, and 4 bone indices and weights only when the file has
                                // bones.
                                mesh.locArray = new float[numLocations * 3];
                                mesh.normalArray = new float[numLocations * 3];

                                if (uvLayerCount > 0) {
                                    if (hasTangents) {
                                        mesh.tangentArray = new float[numLocations * 4];
                                    }
                                    mesh.uvArray = new float[numLocations * 2];
                                }

                                if (numBones > 0) {
                                    mesh.boneIndexArray = new int[numLocations * 4];
                                    mesh.boneWeightArray = new float[numLocations * 4];
                                }
                            }

                            int colorCount = 0;
                            // Vertex colors are not stored per vertex. Their channels are summed
                            // here and averaged into the material colors after the loop.
                            int[] colorSum = new int[kMaxTokens];

                            // Each vertex record is, in order: position, normal, RGBA bytes, UVs
                            // for every layer, tangents for every layer (binary only), then four
                            // 16-bit bone indices and four weights when there are bones. Only the
                            // first UV and tangent layers are kept; the others are read only to
                            // advance the cursor.
                            for (int locIndex = 0; keepLoading && locIndex < numLocations; ++locIndex) {
                                if (keepLoading) {

                                    if (!readValueFloatArray(3)) {
                                        keepLoading = false;
                                    } else {
                                        mesh.locArray[mesh.numLocs++] = tokenFloatArray[0];
                                        mesh.locArray[mesh.numLocs++] = tokenFloatArray[1];
                                        mesh.locArray[mesh.numLocs++] = tokenFloatArray[2];
                                    }
                                }

                                if (keepLoading) {

                                    if (!readValueFloatArray(3)) {
                                        keepLoading = false;
                                    } else {
                                        mesh.normalArray[mesh.numNormals++] = tokenFloatArray[0];
                                        mesh.normalArray[mesh.numNormals++] = tokenFloatArray[1];
                                        mesh.normalArray[mesh.numNormals++] = tokenFloatArray[2];
                                    }
                                }

                                if (keepLoading) {

                                    if (!readValueInt8Array(4)) {
                                        keepLoading = false;
                                    } else {
                                        colorSum[0] += tokenIntArray[0];
                                        colorSum[1] += tokenIntArray[1];
                                        colorSum[2] += tokenIntArray[2];
                                        colorSum[3] += tokenIntArray[3];
                                        ++colorCount;
                                    }
                                }

                                if (keepLoading && (uvLayerCount > 0)) {

                                    if (!readValueFloatArray(2)) {
                                        keepLoading = false;
                                    } else {
                                        mesh.uvArray[mesh.numUVs++] = tokenFloatArray[0];
                                        // V is negated, so a stored 0.25 becomes -0.25.
                                        mesh.uvArray[mesh.numUVs++] = -tokenFloatArray[1];

                                        for (int index = 1; index < uvLayerCount; ++index) {
                                            if (!readValueFloatArray(2)) {
                                                keepLoading = false;
                                            }
                                        }
                                    }
                                }
                                if (keepLoading && (uvLayerCount > 0) && hasTangents) {

                                    if (!readValueFloatArray(4)) {
                                        keepLoading = false;
                                    } else {
                                        mesh.tangentArray[mesh.numTangents++] = tokenFloatArray[0];
                                        mesh.tangentArray[mesh.numTangents++] = tokenFloatArray[1];
                                        mesh.tangentArray[mesh.numTangents++] = tokenFloatArray[2];
                                        mesh.tangentArray[mesh.numTangents++] = tokenFloatArray[3];

                                        for (int index = 1; index < uvLayerCount; ++index) {
                                            if (!readValueFloatArray(4)) {
                                                keepLoading = false;
                                            }
                                        }
                                    }
                                }

                                if (keepLoading && numBones > 0) {

                                    if (!readValueInt16Array(4)) {
                                        keepLoading = false;
                                    } else {
                                        mesh.boneIndexArray[mesh.numBoneIndexes++] = tokenIntArray[0];
                                        mesh.boneIndexArray[mesh.numBoneIndexes++] = tokenIntArray[1];
                                        mesh.boneIndexArray[mesh.numBoneIndexes++] = tokenIntArray[2];
                                        mesh.boneIndexArray[mesh.numBoneIndexes++] = tokenIntArray[3];
                                    }
                                }

                                if (keepLoading && numBones > 0) {

                                    if (!readValueFloatArray(4)) {
                                        keepLoading = false;
                                    } else {
                                        // Weights summing to exactly 4, such as 1, 1, 1, 1, keep
                                        // only the first weight. Sums outside 0.999..1.001 get the
                                        // difference added to the first weight, so 0.5, 0.3, 0, 0
                                        // becomes 0.7, 0.3, 0, 0.
                                        float weightSum = tokenFloatArray[0] + tokenFloatArray[1] + tokenFloatArray[2] + tokenFloatArray[3];

                                        if (weightSum == 4.0f) {
                                            tokenFloatArray[1] = 0.0f;
                                            tokenFloatArray[2] = 0.0f;
                                            tokenFloatArray[3] = 0.0f;

                                        } else if ((weightSum < 0.999f) || (weightSum > 1.001f)) {
                                            tokenFloatArray[0] += (1.0f - weightSum);
                                        }

                                        mesh.boneWeightArray[mesh.numBoneWeights++] = tokenFloatArray[0];
                                        mesh.boneWeightArray[mesh.numBoneWeights++] = tokenFloatArray[1];
                                        mesh.boneWeightArray[mesh.numBoneWeights++] = tokenFloatArray[2];
                                        mesh.boneWeightArray[mesh.numBoneWeights++] = tokenFloatArray[3];
                                    }
                                }
                            }

                            // Averages each channel over the vertices read and scales it to 0..1,
                            // snapping values near 0 or 1: two vertices with red 255 give 510 / 2
                            // / 255 = 1.0. The ambient color then copies the diffuse result.
                            if (colorCount != 0) {
                                material.materialDiffuse[0] = ((float)colorSum[0] / (float)colorCount) / 255.0f;
                                material.materialDiffuse[1] = ((float)colorSum[1] / (float)colorCount) / 255.0f;
                                material.materialDiffuse[2] = ((float)colorSum[2] / (float)colorCount) / 255.0f;
                                material.materialAlpha = ((float)colorSum[3] / (float)colorCount) / 255.0f;

                                if (material.materialDiffuse[0] < 0.001f) {
                                    material.materialDiffuse[0] = 0.0f;
                                } else if (material.materialDiffuse[0] > 0.999f) {
                                    material.materialDiffuse[0] = 1.0f;
                                }

                                if (material.materialDiffuse[1] < 0.001f) {
                                    material.materialDiffuse[1] = 0.0f;
                                } else if (material.materialDiffuse[1] > 0.999f) {
                                    material.materialDiffuse[1] = 1.0f;
                                }

                                if (material.materialDiffuse[2] < 0.001f) {
                                    material.materialDiffuse[2] = 0.0f;
                                } else if (material.materialDiffuse[2] > 0.999f) {
                                    material.materialDiffuse[2] = 1.0f;
                                }

                                if (material.materialAlpha < 0.001f) {
                                    // A near-zero average alpha becomes 1 when every alpha byte
                                    // was 0, and 0 when some were nonzero but the average is still
                                    // below 0.001.
                                    material.materialAlpha = ((colorSum[3] == 0) ? 1.0f : 0.0f);
                                } else if (material.materialAlpha > 0.999f) {
                                    material.materialAlpha = 1.0f;
                                }

                                material.materialAmbient[0] = material.materialDiffuse[0];
                                material.materialAmbient[1] = material.materialDiffuse[1];
                                material.materialAmbient[2] = material.materialDiffuse[2];
                            }

                            int numFaces = 0;
                            if (keepLoading) {

                                // The face count is limited to 100,000,000 and to the data left:
                                // 12 bytes (three ints) or one line per triangle.
                                if (!readValueIntArray(1)) {
                                    keepLoading = false;
                                } else if (numTokens > 0) {
                                    numFaces = tokenIntArray[0];
                                } else {
                                    keepLoading = false;
                                }

                                if ((numFaces < 0) || (numFaces > 100000000) || !hasRemainingData(numFaces, 12, 1)) {
                                    keepLoading = false;
                                }
                            }

                            if (keepLoading) {
                                group.indiceArray = new int[numFaces * 3];
                            }

                            for (int triIndex = 0; keepLoading && triIndex < numFaces; ++triIndex) {
                                if (keepLoading) {

                                    if (!readValueIntArray(3)) {
                                        keepLoading = false;
                                    } else {
                                        // Indices are stored in reverse order, which flips each
                                        // triangle's winding: a face 0 1 2 becomes 2 1 0.
                                        group.indiceArray[group.numIndices++] = (int)tokenIntArray[2];
                                        group.indiceArray[group.numIndices++] = (int)tokenIntArray[1];
                                        group.indiceArray[group.numIndices++] = (int)tokenIntArray[0];
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Cleanup runs whether or not loading completed. The file is released, then flagged
            // bones and least-used bones are removed through the model, and the bounds are marked
            // stale.
            if (taskFile != null) {
                taskFile.dispose();
                taskFile = null;
            }

            taskSkeleton.deleteFlaggedBones(taskModel);
            taskSkeleton.deleteLeastUsedBones(taskModel);

            taskModel.boundsAreUpToDate = false;

            // The callback is invoked before isBusy clears, so a caller polling getState sees the
            // load as busy until the callback has been handed to MyTask.
            if (taskPostProcess != null) {
                MyTask.invokeTask(taskPostProcess);
                taskPostProcess = null;
            }

            isBusy = false;
        }

        ////////////////////////////////////////////////////////////////////////
        public void dispose()
        {
        }

        ////////////////////////////////////////////////////////////////////////
        public bool getState()
        {
            // True from beginLoading until the cleanup at the end of taskParseData has finished.
            return (isBusy);
        }

        ////////////////////////////////////////////////////////////////////////
        public void beginLoading(Action postProcess, string pathName, string fileName, MdlModel theModel, MdlSkeleton theSkeleton)
        {
            // Any file name except one ending in ".ascii" (in any letter case) is treated as
            // binary; a null name selects text.
            isBusy = true;
            isBinary = ((fileName != null) && (!fileName.ToLower().EndsWith(".ascii")));

            taskPostProcess = postProcess;
            taskModel = theModel;
            taskSkeleton = theSkeleton;
            taskFile = new MyFile(pathName, fileName);

            if (taskFile == null) {
                if (taskPostProcess != null) {
                    MyTask.invokeTask(taskPostProcess);
                }

                taskPostProcess = null;
                taskModel = null;
                taskSkeleton = null;
                isBusy = false;
                return;
            }

            // taskPath is the folder where texture names are looked up during parsing.
            taskPath = pathName;

            // Parsing happens in taskParseData, which is handed to the file object as the callback
            // for its binary or text load.
            if (isBinary) {
                taskFile.beginLoadingBinary(taskParseData);
            } else {
                taskFile.beginLoadingText(taskParseData, true);
            }
        }
    }
}
