namespace Rendering.Platform {
    using System;
    using Rendering.Tools;
    using System.IO;

    /// <summary>
    /// Collects the parsed IFDs, kept in parse order in exifIFDs[0..numIFDs), plus Minolta raw
    /// blocks, an XMP string and IPTC bytes. numAllocated is the array capacity.
    /// </summary>
    public class MyExifData {
        public MyExifIFD[] exifIFDs;
        public int numIFDs;

        // non-standardized file types
        // minolta raw metadata
        public ToolData rawMetadata;
        // xmp
        public string xmpStringXML;
        // iptc
        public byte[] iptcBytes;

        private byte[] fileData;
        private int numAllocated;
        private bool searchedForXMP;
        private bool searchedForIPTC;
        public MyExifData() {
            exifIFDs     = null;
            numIFDs      = 0;
            numAllocated = 0;

            rawMetadata  = null;
            xmpStringXML = null;
            iptcBytes    = null;

            // A shared 4-byte scratch buffer. readUInt32, readMinoltaRaw, extractRawMetadata and
            // 4-byte-or-smaller Minolta values all read into it.
            fileData       = new byte[4];
            searchedForXMP = false;
            searchedForIPTC= false;
        }

        /// <summary>
        /// Uses the byte order of the most recently added IFD. It returns false when no IFD exists
        /// yet or fewer than 4 bytes remain.
        /// </summary>
        private bool readUInt32(Stream fileStream, out uint result) {
            if (numIFDs == 0) {
                result = 0;
                return false;
            }
            if (fileStream.Read(fileData, 0, 4) != 4) {
                result = 0;
                return false;
            }
            if (exifIFDs[numIFDs-1].isLittleEndian != BitConverter.IsLittleEndian) {
                // file byte order differs from the system's, so reverse the order
                Array.Reverse(fileData, 0, 4);
            }
            result = BitConverter.ToUInt32(fileData, 0);
            return true;
        }

        /// <summary>
        /// A negative numBytes marks signed values. Values wider than 4 bytes are read as
        /// NUL-terminated ASCII, and narrower ones as big-endian integers. The result goes into the
        /// last sub-block of rawMetadata, so the caller adds that block first. The return value is
        /// the bytes consumed, which is fewer on a short read.
        /// </summary>
        private uint readMinoltaTag(Stream fileStream, int whichBlock, string label, int index, uint dataSize, int numBytes, int numValues) {
            bool    isSigned = false;
            byte[]  tmpByteData;
            int     bytesRead;
            int     readResult;
            int     val;
            ToolData toolTag;

            if (numBytes < 0) {
                // first mark that this will be a signed value
                isSigned = true;
                // second, use the absolute size of the value
                numBytes = -numBytes;
            }

            // For example, "Raw data length" at offset 80 with 4 bytes and 1 value needs a block
            // size of at least 84. Otherwise nothing is read and 0 is returned.
            if (numBytes*numValues+index > (int)dataSize) {
                // if we're trying to read more data than exists, skip it.
                // this prevents overflows caused by a corrupt file.
                return 0;
            }

            toolTag    = rawMetadata.getSubData(rawMetadata.getSubNum()-1).addSubData();
            tmpByteData= numBytes > 4 ? new byte[numBytes] : null;
            bytesRead  = 0;

            // add a description to the data
            if (label.Equals("<unknown>")) {
                // Unknown fields get their offset in front so repeated labels stay distinct, for
                // example "19 <unknown>:".
                toolTag.label = index.ToString() + " " + label;
            } else {
                toolTag.label = label;
            }
            toolTag.label += ":";

            // walk through the data we're supposed to read, anywhere
            // from 1 to 13 values as required
            for (int k = 0; k < numValues; k++) {
                // read the next value from the file
                readResult = fileStream.Read((numBytes > 4) ? tmpByteData : fileData, 0, numBytes);
                bytesRead += readResult;
                if (readResult != numBytes) {
                    return (uint) bytesRead;
                }
                if (numBytes > 4) {
                    // the string is '\0' terminated in the file, but
                    // may actually contain '\0' characters inside prior to the end, and
                    // ascii.GetString does not handle the conversion properly.  So manually
                    // count the length
                    int z;
                    // The length stops at the first NUL, so an 8-byte field with no NUL gives all
                    // 8 characters.
                    for (z = 0; z < numBytes && tmpByteData[z] != 0; z++);
                    toolTag.value = System.Text.Encoding.ASCII.GetString(tmpByteData, 0, z);
                } else {
                    if (numBytes == 4) {
                        // the value is stored big endian.
                        val = (fileData[0] << 24) |
                            (fileData[1] << 16) |
                            (fileData[2] <<  8) |
                                fileData[3];
                    } else if (numBytes == 2) {
                        val = (fileData[0] << 8) |
                                fileData[1];
                        if (isSigned) {
                            // The cast sign-extends, so 0xFFFE becomes -2.
                            val = (short) val;
                        }
                    } else {
                        if (isSigned) {
                            // The cast sign-extends, so 0xFF becomes -1.
                            val = (sbyte) fileData[0];
                        } else {
                            val = fileData[0];
                        }
                    }
                    toolTag.userData = index;
                    if (toolTag.value.Length != 0) {
                        // Multiple values are space-separated, for example two levels give "512
                        // 400".
                        toolTag.value += " ";
                    }
                    toolTag.value += val.ToString();
                }
            }
            return (uint) bytesRead;
        }

        private uint readMinoltaRaw(Stream fileStream, int whichBlock) {
            uint rawVal;
            // Reads a 4-byte big-endian block size, then decodes or skips the payload. The return
            // value includes the 4 size bytes.
            uint bytesRead = (uint) fileStream.Read(fileData, 0, 4);
            if (bytesRead != 4) {
                return bytesRead;
            }
            // the size is stored big endian.
            rawVal = (uint)((fileData[0] << 24) |
                           (fileData[1] << 16) |
                           (fileData[2] <<  8) |
                               fileData[3]);
            // If the seek throws, only the 4 size bytes are counted.
            if (whichBlock < 0 || whichBlock >= 3 /*maxMinoltaRaw*/) {
                // whichBlock of -1 is invalid (indicates didn't match any prefix)
                // whichBlock >= maxMinoltaRaw - don't know how to decode block data, 
                // so skip over it
                try {
                    fileStream.Seek((long) rawVal, SeekOrigin.Current);
                    bytesRead += (uint) rawVal;
                } catch { }
                return bytesRead;
            }
            // Known blocks over 256 bytes are not decoded, and only the 4 size bytes are reported
            // as consumed.
            if (rawVal > 256) {
                // if the size is off the charts, just ignore it.  should
                // never happen except in corrupted files
                return bytesRead;
            }
            // Created on first use. Each decoded block adds one sub-block whose userData is the
            // block index.
            if (rawMetadata == null) {
                rawMetadata = new ToolData();
            }

            if (whichBlock == 0 /*minoltaRawDimensions*/) {
                ToolData t = rawMetadata.addSubData();
                t.userData = whichBlock;
                t.label = "Minolta Picture Raw Dimensions";

                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Firmware ID", 0, rawVal, 8, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Sensor height", 8, rawVal, 2, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Sensor width", 10, rawVal, 2, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Image height", 12, rawVal, 2, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Image width", 14, rawVal, 2, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Raw depth", 16, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Bit depth", 17, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Storage method", 18, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "<unknown>", 19, rawVal, 1, 4);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Bayer pattern", 23, rawVal, 1, 1);
            } else if (whichBlock == 1 /*minoltaRawWBGain*/) {
                // build metadata block
                ToolData t = rawMetadata.addSubData();
                t.userData = whichBlock;
                t.label = "Minolta White Balance Gains";

                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB scale", 0, rawVal, 1, 4);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RGGB levels", 4, rawVal, 2, 4);
            }
            else if (whichBlock == 2 /*minoltaRawImageFormat*/) {
                // build metadata block
                ToolData t = rawMetadata.addSubData();
                t.userData = whichBlock;
                t.label = "Minolta Requested Image Format";

                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "<unknown>", 0, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Saturation", 1, rawVal, -1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Contrast", 2, rawVal, -1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Sharpness", 3, rawVal, -1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB mode", 4, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Program mode", 5, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "ISO setting", 6, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Color mode", 7, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RB levels tungsten", 8, rawVal, -2, 2);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RB levels daylight", 12, rawVal, -2, 2);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RB levels cloudy", 16, rawVal, -2, 2);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RB levels cool white F", 20, rawVal, -2, 2);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RB levels flash", 24, rawVal, -2, 2);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RB levels custom", 28, rawVal, -2, 2);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RB levels shade", 32, rawVal, -2, 2);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RB levels daylight F", 36, rawVal, -2, 2);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RB levels day white F", 40, rawVal, -2, 2);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "WB_RB levels white F", 44, rawVal, -2, 2);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "<unknown>", 48, rawVal, 1, 4);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "<unknown>", 52, rawVal, 1, 4);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Color filter", 56, rawVal, -1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "BW filter", 57, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Zone matching", 58, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Hue", 59, rawVal, -1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Color temperature", 60, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "<unknown>", 61, rawVal, 1, 13);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Zone matching", 74, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "<unknown>", 75, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Color temperature", 76, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Color filter", 77, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Color temperature", 78, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Color filter", 79, rawVal, 1, 1);
                bytesRead += readMinoltaTag(fileStream, whichBlock,
                        "Raw data length", 80, rawVal, 4, 1);
            }

            // make sure we've walked the entire block
            int skippedData = (int) rawVal-((int) bytesRead-4 /*the 4 bytes we added for rawVal*/);
            // For example, a 96-byte block whose tags consumed 84 bytes has bytesRead 88, so 12
            // bytes are skipped and 100 is reported. If the seek throws, the count stays as read.
            if (skippedData != 0) {
                try {
                    fileStream.Seek(skippedData, SeekOrigin.Current);
                    bytesRead = rawVal + 4;
                } catch { }
                return bytesRead;
            }

            return bytesRead;
        }

        public void dispose() {
            if (exifIFDs != null) {
                for (int i = 0; i < numIFDs; i++) {
                    if (exifIFDs[i] != null) {
                        exifIFDs[i].dispose();
                        exifIFDs[i] = null;
                    }
                }
                exifIFDs = null;
            }
            numIFDs = 0;
            numAllocated = 0;

            if (rawMetadata != null) {
                rawMetadata.dispose();
                rawMetadata = null;
            }
            rawMetadata = null;
            xmpStringXML= null;
            iptcBytes   = null;
            searchedForXMP = false;
            searchedForIPTC= false;

            if (fileData != null) {
                fileData = null;
            }
        }

        /// <summary>
        /// The first call allocates exactly numIFDsToAdd slots. Later calls grow the array to
        /// exactly numIFDs+numIFDsToAdd, and only when needed: 32 full slots plus 32 gives 64.
        /// </summary>
        public void addRoomForIFDs(int numIFDsToAdd) {
            if (numAllocated == 0) {
                exifIFDs = new MyExifIFD[numIFDsToAdd];
                numAllocated = numIFDsToAdd;
                return;
            }
            if (numIFDs+numIFDsToAdd > numAllocated) {
                MyExifIFD[] t = new MyExifIFD[numIFDs+numIFDsToAdd];
                for (int j = 0; j < numIFDs; j++) {
                    t[j] = exifIFDs[j];
                    exifIFDs[j] = null;
                }
                exifIFDs = t;
                numAllocated = numIFDs+numIFDsToAdd;
            }
        }

        public int addNewIFD() {
            if (numIFDs >= numAllocated) {
                // note: allocate in 32's because 32 is roughly the largest
                // number of tags that can exist if we're parsing every makernote
                addRoomForIFDs(32);
            }
            // Later IFDs take byte order, maker group, make and model from the previous one.
            // readUInt32 relies on the newest IFD's byte order.
            exifIFDs[numIFDs] = new MyExifIFD();
            if (numIFDs != 0) {
                // inherit some info from the previous block
                exifIFDs[numIFDs].isLittleEndian = exifIFDs[numIFDs-1].isLittleEndian;
                exifIFDs[numIFDs].makerGroup     = exifIFDs[numIFDs-1].makerGroup;
                exifIFDs[numIFDs].cameraMake     = exifIFDs[numIFDs-1].cameraMake;
                exifIFDs[numIFDs].cameraModel    = exifIFDs[numIFDs-1].cameraModel;
            }
            numIFDs++;
            return numIFDs-1;
        }

        /// <summary>
        /// Returns false if the first IFD has no tags or a next-IFD offset cannot be read. In the
        /// second case, IFDs already parsed stay in exifIFDs.
        /// </summary>
        public bool parseEXIF(Stream fileStream) {
            // search for EXIF tag at start of JPEG file and levels up
            MyExifGroup group = (numIFDs != 0 && exifIFDs[0].exifGroup == MyExifGroup.RawPanasonic) ? MyExifGroup.Exif : MyExifGroup.IFD0;

            int block = addNewIFD();
            int firstIFD = block;
            uint dataRead = exifIFDs[block].parseIFD(fileStream, group, 0, 0, false);

            // if no tags were read, the read was unsuccessful 
            if (exifIFDs[block].numTags == 0) {
                // Empty blocks are removed so that numIFDs counts only IFDs with tags.
                exifIFDs[block].dispose();
                exifIFDs[block] = null;
                numIFDs--;

                return false;
            }

            group = exifIFDs[block].exifGroup;
            // walk through all the ifd tables of exif data, skipping any thumbnails
            while (group == MyExifGroup.IFD0 || group == MyExifGroup.IFD1 || group == MyExifGroup.IFD2 || group == MyExifGroup.RawPanasonic) {
                // handle offset forwards
                dataRead += 4; 
                if (!readUInt32(fileStream, out uint offset)) {
                    // done
                    return false;
                }

                // An offset of 0 ends the IFD chain.
                if (offset != 0) {
                    if (group == MyExifGroup.RawPanasonic) {
                        group = MyExifGroup.IFD1; // go from raw panasonic to IFD1 (first actual ifd)
                    } else {
                        // This depends on IFD0, IFD1 and IFD2 being consecutive enum values.
                        group++; // just go to the next ifd tag
                    }
                    block = addNewIFD();
                    dataRead = exifIFDs[block].parseIFD(fileStream, group, offset - dataRead, offset, false);
                    // The group is taken from the parsed block because the loop continues only
                    // while that block reports an IFD group.
                    group = exifIFDs[block].exifGroup;

                    // if something went wrong, stop searching
                    if (exifIFDs[block].numTags == 0) {
                        exifIFDs[block].dispose();
                        exifIFDs[block] = null;
                        numIFDs--;

                        // set this to indicate that we shouldn't even try to check for more IFDs
                        group = MyExifGroup.none;
                    }
                } else {
                    // we're at the end of all the standard tags, let's check for other kinds of tags at the end
                    group = MyExifGroup.none;
                }
            }


            // The nested call sees the RawPanasonic block still at index 0, so its own firstIFD is
            // nonzero and it does not recurse here again.
            if (firstIFD == 0 && exifIFDs[firstIFD].exifGroup == MyExifGroup.RawPanasonic) {
                // start seaching with next location
                parseEXIF(fileStream);
            }  


            // Check for an extended block
            // Dropbox's JPG file sometimes has a spot right at where the thumbnail should be, containing
            // EXIF extended stuff
            if (exifIFDs[numIFDs-1].offsetToEndOfBlock != 0) {
                try {
                    fileStream.Seek(exifIFDs[numIFDs-1].offsetToEndOfBlock, SeekOrigin.Current);
                } catch {
                    return true;
                }
                // parse rest of file, starting with the extended block
                parseEXIF(fileStream);
            }

            // if this is a DNG, rebuild the maker tags with the abosolute begin as the beginning of the file
            bool foundDNGConverterTag = false;
            MyExifTag tmpTag = findTag(305 /*Software*/);
            if (tmpTag != null) {
                string softwareTag = tmpTag.valueToString(0, false).ToLower();
                // Lowercasing makes the match case-insensitive, so "Adobe DNG Converter" matches.
                if (softwareTag.Contains("adobe") && softwareTag.Contains("dng") && softwareTag.Contains("converter")) {
                    foundDNGConverterTag = true;
                }
            }
            // Only the outermost call re-parses the maker notes. This keeps nested calls from
            // adding duplicate maker IFDs.
            if (foundDNGConverterTag && firstIFD == 0) { // we must be the main IFD
                MyExifGroup maker = getMaker();
                if (maker != MyExifGroup.none) {
                    block = addNewIFD();
                    exifIFDs[block].parseIFD(fileStream, maker, uint.MaxValue, 0, false);

                    // if something went wrong, stop searching
                    if (exifIFDs[block].numTags == 0) {
                        exifIFDs[block].dispose();
                        exifIFDs[block] = null;
                        numIFDs--;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// MRW layout: "\0MRM", a 4-byte big-endian size, then blocks each made of a 4-byte tag, a
        /// 4-byte size and a payload. The stream is rewound to startPos after a short read and
        /// after a full pass, so EXIF parsing starts at the same place.
        /// </summary>
        public void extractRawMetadata(Stream fileStream) {
            // Minolta raw (MRW) files carry their metadata in prefixed blocks at the start of the file

            try {
                long startPos = fileStream.Position;
                byte[] fileBytes = fileData;
                if (fileStream.Read(fileBytes, 0, 4) != 4) {
                    // unable to read
                    fileStream.Seek(startPos, SeekOrigin.Begin);
                    return;
                }
                if (fileBytes[0] == 0 && fileBytes[1] == (byte) 'M' && fileBytes[2] == (byte) 'R' && fileBytes[3] == (byte) 'M') {
                    if (fileStream.Read(fileBytes, 0, 4) != 4) {
                        // unable to read
                        fileStream.Seek(startPos, SeekOrigin.Begin);
                        return;
                    }
                    uint mrmFileSize = (uint)((fileBytes[0] << 24) |
                                              (fileBytes[1] << 16) |
                                              (fileBytes[2] <<  8) |
                                                fileBytes[3]);
                    uint bytesRead = 0;
                    // Each pass adds at least the 4 tag bytes, so the loop always ends.
                    while (bytesRead < mrmFileSize) {
                        if (fileStream.Read(fileBytes, 0, 4) != 4) {
                            // unable to read
                            fileStream.Seek(startPos, SeekOrigin.Begin);
                            return;
                        }
                        bytesRead += 4;
                        if (fileBytes[0] == 0 && fileBytes[1] == (byte) 'P' && fileBytes[2] == (byte) 'R' && fileBytes[3] == (byte) 'D') {
                            bytesRead += readMinoltaRaw(fileStream, 0 /*minoltaRawDimensions*/);
                        } else if (fileBytes[0] == 0 && fileBytes[1] == (byte) 'W' && fileBytes[2] == (byte) 'B' && fileBytes[3] == (byte) 'G') {
                            bytesRead += readMinoltaRaw(fileStream, 1 /*minoltaRawWBGain*/);
                        } else if (fileBytes[0] == 0 && fileBytes[1] == (byte) 'R' && fileBytes[2] == (byte) 'I' && fileBytes[3] == (byte) 'F') {
                            bytesRead += readMinoltaRaw(fileStream, 2 /*minoltaRawImageFormat*/);
                        } else {
                            bytesRead += readMinoltaRaw(fileStream, -1 /*notInABlock*/);
                        }
                    }
                }
                fileStream.Seek(startPos, SeekOrigin.Begin);
            } catch {
            }
        }

        /// <summary>
        /// Scans up to 64 KiB from the current position for the XMP packet id or for "Photoshop
        /// 3.0" followed by "8BIM" 0x04 0x04. Each call stores at most one item and returns true
        /// when it does.
        /// </summary>
        public bool extractMetadata(Stream fileStream, bool findXMP, bool findIPTC) {
            /*
                XMP metadata appears as a single long string, starting with an xpacket begin
                header carrying the id "W5M0MpCehiHzreSzNTczkc9d" and ending with an xpacket end tag.

                IPTC metadata follows a "Photoshop 3.0" header and an "8BIM" resource marker.
            */
            // avoid causing duplicate metadata reads when we read a file exactly twice
            if (findXMP && xmpStringXML != null && xmpStringXML.Length != 0) {
                findXMP = false;
            }
            if (findIPTC && iptcBytes != null && iptcBytes.Length != 0) {
                findIPTC = false;
            }
            if (!findXMP && !findIPTC) {
                return false;
            }
            try {
                // 0 = xmp field
                // 1 = iptc field
                // 2 = iptc resource block
                String[] searchStrs = {
                    "W5M0MpCehiHzreSzNTczkc9d",
                    "Photoshop 3.0",
                    "8BIM"+((char)4)+((char)4)
                };
                int numStrs = searchStrs.Length;
                // Element k holds the number of characters of searchStrs[k] matched so far.
                int[] strNumFound = new int[numStrs];
                for (int k = 0; k < numStrs; k++) {
                    strNumFound[k] = 0;
                }
                int  dataRead = 0;
                int  tFileOffset = 0;
                int  dataType = -1;
                while (dataRead < 64*1024 && dataType < 0) {
                    // search the first 64K until we find the header in either xmp or iptc format
                    int  readData;
                    dataRead++;
                    readData = fileStream.ReadByte();
                    if (readData < 0) {
                        // bad file
                        return false;
                    }
                    for (int k = 0; k < numStrs; k++) {
                        // A fully matched "Photoshop 3.0" keeps its count, which unlocks the
                        // "8BIM" search. dataType never becomes 1, so IPTC shows up as 2.
                        if (strNumFound[k] == searchStrs[k].Length) continue;
                        if (k == 2 && strNumFound[1] != searchStrs[1].Length) {
                            // only search for the resource block once the photoshop 3.0 tag was found
                            strNumFound[k] = 0;
                            continue;
                        } else if (k == 0 && tFileOffset == 0) {
                            // special case - the xmp string does not have to start the file, so
                            // until a '<' (which starts the xmp packet) has been seen, the xmp id
                            // is not matched.
                            if (readData != '<') {
                                // ignore this block because apparently we haven't found the beginning of an XMP string.
                                // note that once we find a '<', we hang onto it, so that if we later hit the expected
                                // character, we'll seek to that position and read the whole string.
                                strNumFound[k] = 0;
                                continue;
                            }
                        }
                        if (readData == searchStrs[k][strNumFound[k]]) {
                            // found the next character, update our string finder tracker
                            strNumFound[k]++;
                            if (k != 1 && strNumFound[k] == searchStrs[k].Length) {
                                dataType = k;
                                break;
                            }
                        } else {
                            // the character didn't match the expected character
                            if (k == 0 && readData == '<') {
                                // remember where a possible xmp string begins
                                tFileOffset = dataRead-1;
                            }
                            // On a mismatch the match restarts, at 1 if this byte equals the first
                            // character.
                            strNumFound[k] = (readData == searchStrs[k][0]) ? 1 : 0;
                            continue;
                        }
                    }
                }
                if (dataType < 0) {
                    // we didn't find any relevant metadata to decode
                    return false;
                }
                if (dataType == 0) {
                    // we found the xmp field.  The xmp string ends with the closing xpacket tag
                    int xpLen = 0;
                    bool foundStr = false;
                    bool foundEnd = false;
                    // This loop has no 64 KiB limit and reads until the closing tag or the end of
                    // the stream.
                    while (!foundEnd) {
                        dataRead++;
                        int readData = fileStream.ReadByte();
                        if (readData < 0) {
                            // bad file
                            return false;
                        }
                        if (foundStr) {
                            // we're just looking for the end of this string now
                            if (readData == '>') {
                                foundEnd = true;
                            }
                        } else {
                            // The first "<?xpacket" after the id is the closing tag, and the
                            // packet ends at the next '>'.
                            if (readData == "<?xpacket"[xpLen]) {
                                xpLen++;
                                if (xpLen == "<?xpacket".Length) {
                                    foundStr = true;
                                }
                            } else {
                                // didn't match the whole string yet, so start over with trying to match
                                xpLen = 0;
                            }
                        }
                    }
                    if (foundEnd) {
                        // we've found the beginning and end of an xmp metadata block, so encode all the data in a string
                        int bytesToRead = dataRead - tFileOffset;
                        byte[] strBytes = new byte[bytesToRead];
                        try {
                            // seek backwards to where the data starts, then record all the data
                            fileStream.Seek(-bytesToRead, SeekOrigin.Current);
                            fileStream.Read(strBytes, 0, bytesToRead);
                            // and finally, convert it from bytes to utf8
                            xmpStringXML = System.Text.Encoding.UTF8.GetString(strBytes);
                        } catch {
                            foundEnd = false;
                        }
                    }
                } else {
                    // we're dealing with IPTC tags.  
                    // First, figure out how long to skip
                    int strLen = fileStream.ReadByte();
                    if (strLen < 0) {
                        // bad file
                        return false;
                    }
                    if ((strLen & 1) == 0) {
                        // skip the rest of zero padding, if required
                        strLen++;
                    }
                    // skip the name (already represented by strLen)
                    for (int k = 0; k < strLen; k++) {
                        if (fileStream.ReadByte() < 0) {
                            // bad file
                            return false;
                        }
                    }
                    // read the rest of the block length
                    byte[] blockShortString = new byte[4];
                    if (fileStream.Read(blockShortString, 0, 4) < 4) {
                        // bad file
                        return false;
                    }
                    // Big-endian 00 00 01 00 gives 256.
                    if (BitConverter.IsLittleEndian) {
                        // the block length is stored big endian
                        Array.Reverse(blockShortString);
                    }
                    int blockLen = BitConverter.ToInt32(blockShortString, 0);
                    // A set top bit reads as negative and is rejected here.
                    if (blockLen <= 0) {
                        // bad file
                        return false;
                    }
                    // On seekable streams, a length past the end of the file is rejected before
                    // allocating.
                    if (fileStream.CanSeek && blockLen > fileStream.Length - fileStream.Position) {
                        // block claims more data than the file holds
                        return false;
                    }
                    // finally, load all of the data
                    iptcBytes = new byte[blockLen];
                    if (fileStream.Read(iptcBytes, 0, blockLen) < blockLen) {
                        // bad file
                        iptcBytes = null;
                        return false;
                    }
                }
                return true;
            } catch {
            }
            return false;
        }

        /// <summary>
        /// EXIF comes first. extractRawMetadata rewinds, so parseEXIF starts at the same position.
        /// XMP and IPTC are then searched from the start until a call finds nothing new.
        /// </summary>
        public bool extractMetadata(Stream fileStream, bool findEXIF, bool findXMP, bool findIPTC) {
            bool hasSomething = false;
            if (findEXIF) {
                // first, extract raw metadata, which is extracted in the order it
                // exists in file
                extractRawMetadata(fileStream);
                // then, find all of the EXIF tags
                if (parseEXIF(fileStream)) {
                    hasSomething = true;
                }
            }
            if (findXMP || findIPTC) {
                // find any reamining XMP or IPTC data.
                fileStream.Seek(0, SeekOrigin.Begin);
                while(extractMetadata(fileStream, findXMP, findIPTC)) { 
                    hasSomething = true;
                };
            }
            return hasSomething;
        }

        /// <summary>
        /// Returns the first match in IFD order.
        /// </summary>
        public MyExifTag findTag(int tagID) {
            for (int i = 0; i < numIFDs; i++) {
                MyExifTag tag = exifIFDs[i].findTag(tagID);
                if (tag != null) {
                    return tag;
                }
            }
            return null;
        }

        /// <summary>
        /// Check if file has XMP metadata
        /// </summary>
        /// <returns>True if file has XMP</returns>
        public bool hasXMP() {
            if (xmpStringXML == null || xmpStringXML.Length == 0) {
                // Falls back once to EXIF tag 700. searchedForXMP stops repeated lookups when it
                // is absent.
                if (!searchedForXMP) {
                    searchedForXMP = true;
                    MyExifTag xmpTag = findTag(700);
                    if (xmpTag != null) {
                        xmpStringXML = xmpTag.getValueString();
                    }
                }
            }
            return xmpStringXML != null && xmpStringXML.Length != 0;
        }

        /// <summary>
        /// Check if file has IPTC metadata
        /// </summary>
        /// <returns>True if file has IPTC</returns>
        public bool hasIPTC() {
            if (iptcBytes == null || iptcBytes.Length == 0) {
                if (!searchedForIPTC) {
                    searchedForIPTC = true;
                    // Tag 0x83BB is tried first, then 0x8568. The copy is
                    // numComponents*bytesPerComponent bytes, so 10 components of 4 bytes copies 40
                    // bytes.
                    MyExifTag iptcTag = findTag(0x83BB);
                    if (iptcTag == null) {
                        iptcTag = findTag(0x8568 /*34152*/);
                    }
                    if (iptcTag != null) {
                        int iptcDataLen = iptcTag.numComponents*iptcTag.bytesPerComponent;
                        iptcBytes = new byte[iptcDataLen];
                        for (int k = 0; k < iptcDataLen; k++) {
                            iptcBytes[k] = iptcTag.rawData[k];
                        }
                    }
                }
            }
            return iptcBytes != null && iptcBytes.Length != 0;
        }

        /// <summary>
        /// Get camera make (general EXIF tag group)
        /// </summary>
        /// <returns>Camera make</returns>
        public MyExifGroup getMaker() {
            for (int k = 0; k < numIFDs; k++) {
                MyExifGroup maker = exifIFDs[k].getMaker();
                if (maker != MyExifGroup.none) {
                    return maker;
                }
            }
            return MyExifGroup.none;
        }

        /// <summary>
        /// Describes all metadata in the file.  Requires passing in the styles to be
        /// used for: normal tags, normal tag labels, and normal tag headings
        /// </summary>
        /// <param name="dataFile">Renderable string to append all of the tagID values to</param>
        /// <param name="styleTagNormal">Extra html encoding for the tag's values</param>
        /// <param name="styleTagLabel">Extra html encoding for the tag's labels</param>
        /// <param name="styleTagHeading">Extra html encoding for sections</param>
        /// <returns>True if there is metadata, or false if there is not.</returns>
        public bool description(MyString dataFile, string styleTagNormal, string styleTagLabel, string styleTagHeading) {
            // Only IFDs are described. Raw, XMP and IPTC data are not included.
            if (numIFDs == 0) {
                return false;
            }
            for (int k = 0; k < numIFDs; k++) {
                exifIFDs[k].description(dataFile, styleTagNormal, styleTagLabel, styleTagHeading);
            }
            return true;
        }

        public int getOrientation() {
            MyExifTag tagFound = findTag(274 /*Orientation*/);
            if (tagFound == null) {
                // 0 means the tag is absent. Values read from the tag are returned unchanged.
                return 0;
            }
            return (int) tagFound.getValueShort(0, false);
        }

        public string getUserComment() {
            MyExifTag tagFound = findTag(37510 /*UserComment*/);
            if (tagFound == null) {
                return null;
            }
            return tagFound.getValueString();
        }

        /// <summary>
        /// Returns 1 as soon as any IFD reports 1. Otherwise it returns the first nonzero value, or
        /// 0 when there is none.
        /// </summary>
        public int hasThumbnail() {
            if (numIFDs == 0) {
                return 0;
            }
            int valFound = 0;
            for (int k = 0; k < numIFDs; k++) {
                int searchVal = exifIFDs[k].hasThumbnail();
                if (searchVal == 1) {
                    return searchVal;
                } else if (valFound == 0) {
                    valFound = searchVal;
                }
            }
            return valFound;
        }
    }
}
