using System;
using System.Linq;
using Rendering.Core;
using Rendering.Platform;

namespace Rendering.FileIO
{
    public class GifFrame
    {
        /// <summary>
        /// Row tables per pass. Index 0 is a non-interlaced frame: start at row 0, step 1. Indices
        /// 1 to 4 are the four GIF interlace passes: every 8th row from 0, every 8th from 4, every
        /// 4th from 2, then every 2nd from 1.
        /// </summary>
        private static int[] kInterlaceStart = { 0, 0, 4, 2, 1 };
        private static int[] kInterlaceNext = { 1, 8, 8, 4, 2 };

        /// <summary>
        /// Static, so it applies to every frame; it only selects which byte readShort and
        /// readUShort treat as high.
        /// </summary>
        public static bool hostIsBigEndian = false;  // default to little endian


        public ImportGif parent;            /// GIF file we were extracted from

        //  description data from the raster's disposal data block
        public int lzwNumBits;              /// bits used in LZW encoding. 
        public int filePosData;             /// where the next GIF raster starts
        public int filePosRaster;           /// beginning of the GIF frame pixel data
        public int filePosColorMap;         /// start of local color map
        public int filePosEnd;              /// offset to the end of the raster info

        public int left;                    /// offset from left edge of logical screen
        public int top;                     /// offset from top edge of logical screen
        public int width;                   /// width in pixels of the GIF frame
        public int height;                  /// height in pixels of the GIF frame
        public int delay;                   /// delay time in 100th of a second
        public int disposalMethod;          /// method for disposing of raster
        public int numColors;               /// number of colors in local color table
        public int transparentIndex;        /// transparent color index

        public bool isTransparent;          /// does this raster have a transparent color index
        public bool isInterlaced;           /// is the raster interlaced
        public bool waitForUserInput;       /// Should we wait after this frame before playing the next

        /// <summary>
        /// Checked before each sub-block and each row chunk, and cleared at the start of every
        /// loadRasterData call.
        /// </summary>
        private bool aborted;               /// if we need to abort */


        //  default constructor
        public GifFrame(ImportGif parent)
        {
            this.parent = parent;

            this.lzwNumBits = 0;
            this.filePosData = 0;
            this.filePosRaster = 0;
            this.filePosColorMap = 0;
            this.filePosEnd = 0;
            this.left = 0;
            this.top = 0;
            this.width = 0;
            this.height = 0;
            this.delay = 0;
            this.disposalMethod = 0;
            this.numColors = 0;
            // -1 means no transparent index. It is only set when a graphics control extension has
            // the transparency flag.
            this.transparentIndex = -1;
            this.isTransparent = false;
            this.isInterlaced = false;
            this.waitForUserInput = false;
            this.aborted = false;
        }

        /// <summary>
        /// Signed variant: bytes FE FF give -2 when the low byte is read first.
        /// </summary>
        private static int readShort(MyFile srcFile, int filePos)
        {
            short data;

            if (hostIsBigEndian)
            {
                data = (short)((srcFile.fileBytes[filePos] << 8) |
                    srcFile.fileBytes[filePos + 1]);
            }
            else
            {
                data = (short)((srcFile.fileBytes[filePos + 1] << 8) |
                    srcFile.fileBytes[filePos]);
            }
            return data;
        }

        /// <summary>
        /// Unsigned 16-bit read from 0 to 65535. With hostIsBigEndian false the first byte is low,
        /// so bytes 10 01 give 0x0110 = 272.
        /// </summary>
        private static int readUShort(MyFile srcFile, int filePos)
        {
            int data;

            if (hostIsBigEndian)
            {
                data = (srcFile.fileBytes[filePos] << 8) |
                       (srcFile.fileBytes[filePos + 1]);
            }
            else
            {
                data = (srcFile.fileBytes[filePos + 1] << 8) |
                       (srcFile.fileBytes[filePos]);
            }
            return data;
        }

        /// <summary> Cleans up this object.  Since it doesn't allocate memory 
        /// at the moment, this doesn't do much.
        /// </summary>
        public void dispose()
        {
            // we don't own this memory
            parent = null;
        }

        /// <summary> Load the description of a GIF frame from the GIF file. 
        /// This can be done at any time, but should be done when reading in
        /// the list of frames in a file.
        /// 
        /// <returns> true if description loaded okay </returns>
        /// </summary>
        public bool loadDescription()
        {
            int filePos = filePosData;
            byte dataByte;
            // Starting above 8 makes the loop run. It stops at the first block byte from 0 to 8,
            // which after an image descriptor is the LZW minimum code size. The markers ',', '!'
            // and ';' are all above 8.
            byte blockId = 9;       // should always be between 0 and 8
            bool goodDesc = true;

            MyFile srcFile = parent.srcFile;

            while (goodDesc && (blockId > 8))
            {
                if (filePos >= srcFile.fileNumBytes)
                {
                    goodDesc = false;   // premature EOF
                    break;
                }

                blockId = srcFile.fileBytes[filePos++];

                if (blockId == ',')
                {
                    // Needs the four 16-bit fields (left, top, width, height) plus the packed
                    // flags byte.
                    if (filePos + 9 > srcFile.fileNumBytes)
                    {
                        goodDesc = false;   // premature EOF
                        break;
                    }
                    //  image data required for every raster. Note that it is possible 
                    //  for the GIF file to specify 0 height or width for the frame - 
                    //  which might result in a blank frame.
                    left = readUShort(srcFile, filePos);
                    filePos += 2;
                    top = readUShort(srcFile, filePos);
                    filePos += 2;
                    width = readUShort(srcFile, filePos);
                    filePos += 2;
                    height = readUShort(srcFile, filePos);
                    filePos += 2;
                    dataByte = srcFile.fileBytes[filePos++];
                    // The local table holds 2 to the power (field + 1) entries of 3 bytes each:
                    // field 7 gives 256 colors and 768 bytes to skip.
                    byte numBits = (byte)((dataByte & 0x07) + 1);
                    isInterlaced = (dataByte & 0x40) != 0;

                    // check local color map
                    if ((dataByte & 0x80) != 0)
                    {
                        numColors = 1 << numBits;

                        // save file location so we can read it later
                        filePosColorMap = filePos;

                        filePos += (numColors * 3);
                    }
                    else
                    {
                        numColors = 0;
                    }

                    // the next thing should now be a 0-terminated string of lzw-compressed pixel indices
                }
                else if (blockId == '!')
                {
                    if (filePos + 2 > srcFile.fileNumBytes)
                    {
                        goodDesc = false;   // premature EOF
                        break;
                    }

                    byte extensionId = srcFile.fileBytes[filePos++];
                    byte numBytes = srcFile.fileBytes[filePos++];
                    // For this extension numBytes is not used to skip. The fields are read
                    // directly, and the sub-block loop below consumes the terminator.
                    if (extensionId == 0xF9)
                    {
                        //  GraphicsControlExtension
                        //  (This is a good time to check for disposal, transparency and timing)
                        if (filePos + 4 > srcFile.fileNumBytes)
                        {
                            goodDesc = false;   // premature EOF
                            break;
                        }

                        byte bits = srcFile.fileBytes[filePos++];

                        // Flags byte: bit 0 is transparency, bit 1 user input, bits 2 to 4 the
                        // disposal method. Flags 0x09 give disposal 2 with transparency.
                        if ((bits & 0x1) != 0) isTransparent = true;

                        waitForUserInput = (bits & 0x02) != 0;
                        disposalMethod = (bits & 0x1C) >> 2;
                        delay = readUShort(srcFile, filePos);
                        filePos += 2;
                        // Delays of 0 or 1 hundredths are read as 10, so no frame is timed below
                        // 0.02 s.
                        if (delay < 2) delay = 10;
                        bits = srcFile.fileBytes[filePos++];
                        if (isTransparent) transparentIndex = bits;
                    }
                    else if (extensionId == 0xFF)
                    {
                        //  ApplicationExtension
                        // unknown application extension, no real harm in skipping it
                        filePos += numBytes;
                    }
                    else if (extensionId == 0xFE)
                    {
                        //  CommentExtension
                        // textual notes, copyright info, etc
                        filePos += numBytes;
                    }
                    else if (extensionId == 0x01)
                    {
                        //  PlainTextExtension
                        // probably never need this info
                        filePos += numBytes;
                    }
                    else if (extensionId != 0)
                    {
                        //  Reserved
                        // not sure what to do here - let's just hope it skips ahead properly
                        filePos += numBytes;
                    }

                    // 0-terminated list of subblocks to skip over
                    do
                    {
                        // Each sub-block is a length byte followed by that many bytes, and a
                        // length of 0 ends the list: 03 a b c 00 advances five bytes.
                        if (filePos >= srcFile.fileNumBytes)
                            break;

                        numBytes = srcFile.fileBytes[filePos++];

                        filePos += numBytes;
                    } while ((numBytes != 0) &&
                        (filePos < srcFile.fileNumBytes));

                    if (filePos >= srcFile.fileNumBytes)
                    {
                        goodDesc = false;   // premature EOF
                    }
                }
                else if (blockId == ';')
                {
                    //  TrailerMarker
                    goodDesc = false;               // premature EOF
                }
                else if (blockId > 8)
                {
                    // this could be unimplemented, like SpecialPlainTextExtension
                    // 0-terminated list of sub-blocks to skip
                    if (filePos + 2 > srcFile.fileNumBytes)
                    {
                        goodDesc = false;   // premature EOF
                        break;
                    }

                    byte numBytes = srcFile.fileBytes[filePos++];

                    if (numBytes != 0)
                    {
                        dataByte = srcFile.fileBytes[filePos++];
                        filePos += dataByte;
                    }
                }
            }

            // A byte of 0 is not accepted as an LZW code size, so the description is rejected.
            if (blockId == 0) goodDesc = false; // didn't find an image descriptor
            if (filePos >= srcFile.fileNumBytes) goodDesc = false;  // premature EOF

            // filePosRaster lands just after the LZW code-size byte, on the first data sub-block
            // length.
            filePosRaster = filePos;
            if (goodDesc)
            {
                // The byte that ended the loop is the LZW minimum code size; prep uses it to set
                // the clear code.
                this.lzwNumBits = blockId;

                // skip 0-terminated list of data sub-block segments that 
                // contain the actual lzw-compressed raster data
                do
                {
                    // The end-of-file check above makes the first read valid. If the sub-blocks
                    // run past the file end, the frame is marked bad and lzwNumBits is zeroed.
                    dataByte = srcFile.fileBytes[filePos++];
                    filePos += dataByte;

                    if (filePos >= srcFile.fileNumBytes)
                    {
                        goodDesc = false;
                        filePos = filePosRaster;
                        this.lzwNumBits = 0;
                    }
                } while ((dataByte != 0) & goodDesc);
            }

            // store the offset to the end of this frame
            this.filePosEnd = filePos;
            if (goodDesc)
            {
                dataByte = srcFile.fileBytes[filePos];
                // A frame followed directly by the trailer also returns false, though filePosEnd
                // is still set.
                if (dataByte == ';')
                {
                    goodDesc = false;
                }
            }

            return goodDesc;
        }

        /// <summary> Loads the color map. </summary>
        public void loadColorMap()
        {
            if (this.numColors == 0)
                return;

            //  if we don't have a color map, allocate one
            if (parent.lColorMap == null)
            {
                // Allocated once and reused for later frames; entries past this frame's numColors
                // keep earlier colors.
                parent.lColorMap = new byte[ImportGif.kMaxColors][];
                for (int i = 0; i < ImportGif.kMaxColors; i++)
                {
                    parent.lColorMap[i] = new byte[3];
                }
            }

            // Copying stops at numColors, the table size or the file end, so a truncated table
            // leaves the remaining entries unchanged.
            int filePos = this.filePosColorMap;

            // load it from the file/memory
            for (int i = 0; i < this.numColors && i < parent.lColorMap.Length && filePos + 3 <= parent.srcFile.fileNumBytes; i++)
            {
                parent.lColorMap[i][0] = parent.srcFile.fileBytes[filePos + 0];
                parent.lColorMap[i][1] = parent.srcFile.fileBytes[filePos + 1];
                parent.lColorMap[i][2] = parent.srcFile.fileBytes[filePos + 2];
                filePos += 3;
            }
        }

        /// <summary> Loads the raster data from a GIF frame.
        /// </summary>
        /// <param name="restoreBackground"> If true, clear background pixel region</param>
        public void loadRasterData(bool restoreBackground)
        {
            aborted = false;
            int readPos = this.filePosRaster;
            MyFile srcFile = parent.srcFile;
            CoreBitmap dstBitmap = parent.dstBitmap;

            //  CoreBitmap stored info
            CoreBitmap.Order order = dstBitmap.channelOrder;
            bool addAlpha = dstBitmap.numChannels == 4;         // True if destination is rgba, add alpha channel
            dstBitmap.alphaIsUsed = this.isTransparent;         // true if there is a transparent color index
            dstBitmap.alphaIsPremultiplied = this.isTransparent;

            // find if we have a local color map
            bool useLocalColorMap = this.numColors != 0;

            //  update the local color map if we have one
            if (useLocalColorMap)
                this.loadColorMap();

            //  check for interlaced palette image, increment row index if we are interlaced
            int passIndex = (this.isInterlaced) ? 1 : 0;

            // Clearing zeroes every channel, alpha included, so pixels this frame leaves untouched
            // become transparent black. Without it the previous frame's pixels remain.
            if (restoreBackground)
                Array.Clear(dstBitmap.pixelData, 0, dstBitmap.pixelData.Length);

            // The decompressor is reset once per frame and keeps its state across sub-blocks, as a
            // code may span two of them.
            parent.decompressor.prep(this.lzwNumBits);

            //  clip the local raster's width/height so it fits within the bitmap's width/height
            int maxWidth = (this.left + this.width > parent.width) ? parent.width : this.left + this.width;
            // Pixels past the bitmap are still decoded and counted but not written, so row and
            // column tracking stays in step with the LZW stream.
            int maxHeight = (this.top + this.height > parent.height) ? parent.height : this.top + this.height;

            //  intial raster dimensions
            int localRow = this.top;
            // maxRow is the unclipped frame bottom and drives pass changes; maxHeight is the
            // clipped limit used only for writes.
            int maxRow = this.top + this.height;

            //  use the stride to determine where this scan line starts in the bitmap's data
            int bitmapPixelOffset = this.top * dstBitmap.stride;

            //  for zero width rasters, set column start to 0 to avoid breaking read loop
            int colStart = 0;

            byte segmentSize = 1;
            while (segmentSize != 0 && !aborted)
            {
                segmentSize = srcFile.fileBytes[readPos++];

                if (segmentSize != 0 && !aborted)
                {
                    // dataOut holds only this sub-block's output and is overwritten by the next
                    // decompress call, so it is consumed fully here.
                    parent.decompressor.decompress(srcFile, readPos, segmentSize);
                    readPos += segmentSize;

                    int dcmpSize = parent.decompressor.dataSize;
                    int dcmpRead = 0;

                    // A zero-width frame still has its data decoded, but nothing is placed.
                    while (dcmpSize != 0 && !aborted && this.width > 0)
                    {
                        // Each pass of this loop fills at most the rest of the current row.
                        // Example: width 10, colStart 7 and 5 decoded pixels. Three pixels finish
                        // the row and the row advances, then the remaining 2 start the next row,
                        // leaving colStart at 2.
                        int maxRead = this.width - colStart;
                        // The test is strict, so data that ends exactly at the row end leaves
                        // colStart equal to width. The next chunk then has maxRead 0 and advances
                        // the row without writing.
                        bool rowIsFull = dcmpSize > maxRead;
                        int maxPixel = (rowIsFull) ? maxRead : dcmpSize;

                        for (int i = 0; i < maxPixel; i++)
                        {
                            int cCol = this.left + colStart + i;
                            int dstPixelOffset = bitmapPixelOffset + cCol * dstBitmap.numChannels;

                            //  extract the RGB value from the bitmap's static color lookup table
                            int colorIndex = parent.decompressor.dataOut[dcmpRead + i];

                            //  we need to check the colorIndex against transparentIndex if present
                            if (!this.isTransparent || (colorIndex != transparentIndex))
                            {
                                if ((cCol < maxWidth) && (localRow < maxHeight))
                                {
                                    if (useLocalColorMap)
                                    {
                                        dstBitmap.pixelData[dstPixelOffset + order.indexR] = parent.lColorMap[colorIndex][0];
                                        dstBitmap.pixelData[dstPixelOffset + order.indexG] = parent.lColorMap[colorIndex][1];
                                        dstBitmap.pixelData[dstPixelOffset + order.indexB] = parent.lColorMap[colorIndex][2];
                                    }
                                    else
                                    {
                                        dstBitmap.pixelData[dstPixelOffset + order.indexR] = parent.gColorMap[colorIndex][0];
                                        dstBitmap.pixelData[dstPixelOffset + order.indexG] = parent.gColorMap[colorIndex][1];
                                        dstBitmap.pixelData[dstPixelOffset + order.indexB] = parent.gColorMap[colorIndex][2];
                                    }

                                    // make the pixel opaque
                                    if (addAlpha)
                                        dstBitmap.pixelData[dstPixelOffset + order.indexA] = 0xFF;
                                }
                            }
                        }

                        if (rowIsFull)
                        {
                            //  advance to next scan line
                            localRow += kInterlaceNext[passIndex];
                            bitmapPixelOffset += dstBitmap.stride * kInterlaceNext[passIndex];

                            //  check for end/bottom of frame
                            if (localRow >= maxRow)
                            {
                                //  update interlace index
                                if (passIndex != 0 && passIndex < kInterlaceStart.Length - 1)
                                    passIndex++;

                                localRow = this.top + kInterlaceStart[passIndex];
                                bitmapPixelOffset = localRow * dstBitmap.stride;
                            }

                            //  advance read position
                            dcmpSize -= maxRead;
                            colStart = 0;
                        }
                        else
                        {
                            //  advance to next column
                            colStart += dcmpSize;
                            dcmpSize = 0;
                        }
                        dcmpRead += maxPixel;
                    }
                }
            }
            return;
        }

        /// <summary>
        /// Decoding stops at the next abort check, and pixels already written stay.
        /// </summary>
        public void abort()
        {
            aborted = true;
        }
    }
}
