using System;
using System.Linq;
using Rendering.Platform;
using Rendering.Core;

namespace Rendering.FileIO
{
    public class GifLZW
    {
        private const int kMaxCodes = 4096;    /// GIF LZW codes never exceed 12 bits

        /// <summary>
        /// One table entry: an LZW code and the pixel-index string it stands for. numAllocatedBytes
        /// is the capacity of theBytes.
        /// </summary>
        private class GifCode
        {
            public uint theCode;
            public int numBytes;
            public int numAllocatedBytes;
            public byte[] theBytes;
        };

        /// <summary>
        /// Only the first dataSize bytes are valid; the array is usually larger.
        /// </summary>
        public byte[] dataOut;              /// decompressed pixel data.  It lasts until the next call to decompress
        public int dataSize;                /// Data size of decompressed pixel codes

        /// <summary>
        /// Kept sorted by theCode so lookups can binary search. Codes are added in rising curCode
        /// order and a reset empties the table, so each insert lands at the end.
        /// </summary>
        private GifCode[] strTable;         /// growing string table
        private int tableSize;              /// current portion of the table being used
        private int dataAllocatedSize;      /// number of bytes of allocated space
        private int tableAllocatedSize;     /// number of allocated entries

        /// <summary>
        /// 4096-byte string buffers; appends to oldString are checked against this length.
        /// </summary>
        private byte[] oldString;           /// old string of pixel codes
        private byte[] newString;           /// temp string of pixel codes
        private int oldSize;                /// old string size
        private int newSize;                /// temp new string size

        private int numBits;                /// current # of bits working on
        private int origBits;               /// starting # of bits
        private uint clearCode;             /// special code meaning clear the table of codes
        private uint endOfInfoCode;         /// special code meaning end of data
        /// <summary>
        /// Bits of a code cut off by the end of a sub-block, carried into the next decompress call.
        /// </summary>
        private uint nextCode;              /// for accumulating bits
        private uint newCode;               /// 12 bit pixel code from data stream
        private uint curCode;               /// current available code
        private uint gotBits;               /// number of bits read in current byte
        /// <summary>
        /// 99 is a marker meaning start a new code; otherwise this is the number of bits still
        /// missing from the current one.
        /// </summary>
        private uint needBits;              /// number of bits going into current code
        private uint bitLimit;              /// current higher limit for curCode, at which point numBits increases

        private byte uubyte;                /// current byte of stream
        private bool firstTime;             /// first time through uncompressing LZW


        /// <summary> Default constructor. </summary>
        public GifLZW()
        {
            this.dataOut = null;
            this.dataSize = 0;
            this.dataAllocatedSize = 0;
            this.strTable = null;
            this.tableSize = 0;
            this.tableAllocatedSize = 0;
            this.oldString = new byte[4096];
            this.newString = new byte[4096];
            this.oldSize = 0;
            this.newSize = 0;
            this.numBits = 0;
            this.origBits = 0;
            this.clearCode = 0;
            this.endOfInfoCode = 0;
            this.nextCode = 0;
            this.newCode = 0;
            this.curCode = 0;
            this.gotBits = 0;
            this.needBits = 0;
            this.bitLimit = 0;
            this.uubyte = 0;
            this.firstTime = false;
        }

        /// <summary> Expand data. </summary>
        /// 
        /// <param name="numBytesToAdd"> The number of bytes to add. </param>
        private void expandData(int numBytesToAdd)
        {
            // Grows in 32768-byte steps. One step covers any single call, because callers add at
            // most a 4096-byte string.
            if ((dataSize + numBytesToAdd) > dataAllocatedSize)
            {
                // expand by a block to reduce allocation time overhead
                dataAllocatedSize += 32768;
                Array.Resize<byte>(ref dataOut, dataAllocatedSize);
            }
        }

        /// <summary> Expands the lookup table </summary> 
        ///
        /// <param name="theCode">  The code. </param>
        /// <param name="numBytes"> Number of bytes. </param>
        ///
        /// <returns> new strTable index. </returns>
        private int expandTable(uint theCode, int numBytes)
        {
            int low;
            int high;
            int midpoint;
            int result;

            if (tableSize >= tableAllocatedSize)
            {
                //  filled it up, time to expand!
                tableAllocatedSize += 2048;                // jump by chunks of 2048
                Array.Resize<GifCode>(ref strTable, tableAllocatedSize);
            }

            // Slot objects survive a reset and are reused; the caller replaces theBytes after
            // insertion.
            if (strTable[tableSize] == null)
            {
                //  first use of this table slot
                strTable[tableSize] = new GifCode();
                strTable[tableSize].theBytes = new byte[numBytes];
            }
            else if (strTable[tableSize].numAllocatedBytes < numBytes)
            {
                //  if the bytes array is too small, allocate a bigger one
                strTable[tableSize].theBytes = new byte[numBytes];
                strTable[tableSize].numAllocatedBytes = numBytes;
            }

            //  calculate where to put new code
            strTable[tableSize].numBytes = numBytes;
            strTable[tableSize].theCode = theCode;


            // Searches the existing entries for the first one whose code is greater. Codes 258,
            // 259, 261 and a new 260 give position 2; with rising codes the position is tableSize
            // and nothing moves.
            low = 0;
            high = tableSize;
            midpoint = high / 2;

            // binary search
            while (low != high)
            {
                result = (theCode < strTable[midpoint].theCode) ? 0 : 1;
                if (result == 0)
                {
                    high = midpoint;
                }
                else
                {
                    low = midpoint + 1;
                }
                midpoint = low + (high - low) / 2;
            }

            result = midpoint;

            // locate which entry to replace
            if (result < tableSize)
            {
                GifCode tempCode = strTable[tableSize];

                for (int i = tableSize; i >= (result + 1); i--)
                    strTable[i] = strTable[i - 1];

                strTable[result] = tempCode;
            }

            tableSize++;

            return tableSize - 1;
        }

        /// <summary> Locate a code in the string table. </summary>
        /// 
        /// <param name="theCode"> The code. </param>
        /// 
        /// <returns> index of the code in the table, or -1 if not found. </returns>
        private int findCodeInTable(uint theCode)
        {
            int low, high, newIndex;

            // Binary search on the sorted table. It returns -1 when the code has not been added
            // yet, which sends the caller to the old-string case.
            low = 0;
            high = tableSize;
            newIndex = tableSize / 2;

            // binary search
            while (low != high)
            {
                int comparison;

                if (theCode < strTable[newIndex].theCode)
                    comparison = 1;
                else if (theCode > strTable[newIndex].theCode)
                    comparison = 2;
                else
                    return newIndex;

                if (comparison == 1)
                {
                    // code is between low and new
                    high = newIndex;
                }
                else
                {
                    // code is between new and high
                    low = newIndex + 1;
                }
                newIndex = low + (high - low) / 2;
            }
            return -1;
        }

        /// <summary> Disposes this object. </summary>
        public void dispose()
        {
            if (this.dataOut != null)
                this.dataOut = null;

            this.dataSize = 0;
            this.dataAllocatedSize = 0;

            if (this.strTable != null)
            {
                for (int i = 0; i < this.tableAllocatedSize; i++)
                {
                    if (this.strTable[i] != null)
                    {
                        if (this.strTable[i].theBytes != null)
                            this.strTable[i].theBytes = null;

                        this.strTable[i] = null;
                    }
                }
                this.strTable = null;
            }

            this.tableSize = 0;
            this.tableAllocatedSize = 0;

            if (this.oldString != null)
                this.oldString = null;
            this.oldSize = 0;

            if (this.newString != null)
                this.newString = null;
            this.newSize = 0;
        }

        /// <summary> Initializes this object based on the numBits value, which is in the frame raster info. </summary> 
        public void prep(int numBits)
        {
            // Example with numBits 8: clear code 256, end code 257, first free code 258. Codes
            // start 9 bits wide, and the width grows once curCode passes 511.
            this.clearCode = ((uint)1 << numBits);
            this.endOfInfoCode = this.clearCode + 1;
            this.curCode = this.endOfInfoCode + 1;

            this.numBits = numBits + 1;
            this.origBits = this.numBits;
            this.bitLimit = (((uint)1 << this.numBits) - 1);
            this.nextCode = 0;
            this.needBits = (uint)this.numBits;
            this.gotBits = 0;
            this.tableSize = 0;
            this.oldSize = 0;
            this.newSize = 0;

            this.firstTime = true;
        }

        /// <summary> Decompress. </summary>
        /// 
        /// <param name="srcFile">  The source file. </param>
        /// <param name="filePos">  The position of the data in the file. </param>
        /// <param name="numBytes"> The number of bytes. </param>
        public void decompress(MyFile srcFile, int filePos, int numBytes)
        {
            //  reset our output string to decompress into
            this.dataSize = 0;

            // Buffers are allocated on first use and kept for later sub-blocks and frames.
            // dataSize is reset so dataOut holds only this call's output.
            if (this.dataAllocatedSize == 0)
            {
                this.dataAllocatedSize = 65536;
                this.dataOut = new byte[this.dataAllocatedSize];
            }

            if (this.tableAllocatedSize == 0)
            {
                this.tableAllocatedSize = 4096;
                this.strTable = new GifCode[this.tableAllocatedSize];
            }

            bool done = false;
            int dataSource = 0;
            do
            {
                // Resumes a code left partial by the previous call; nextCode is 0 when the last
                // code was complete.
                this.newCode = this.nextCode;
                // 99 means the last code was complete, so a fresh code of the current width
                // starts.
                if (this.needBits == 99)
                    this.needBits = (uint)this.numBits;

                while (this.needBits != 0)
                {
                    if (this.gotBits == 0)
                    {
                        dataSource += 1;
                        // If the bytes run out mid-code, the bits read so far move to nextCode and
                        // needBits keeps the remaining count, so the next call finishes the same
                        // code. newCode becomes the end code only to end this call.
                        if (dataSource > numBytes)
                        {
                            this.nextCode = this.newCode;
                            this.newCode = this.endOfInfoCode;
                            done = true;
                            break;
                        }

                        this.uubyte = srcFile.fileBytes[filePos];
                        filePos++;
                        this.gotBits = 8;
                    }
                    if (done == false)
                    {
                        // shift the next bit onto that little register
                        this.newCode >>= 1;
                        // Bits arrive least significant first. Each one enters at bit 31 and moves
                        // down, so after numBits shifts the code sits in the top bits. With 9
                        // bits, the later shift right by 23 leaves it in bits 0 to 8.
                        if ((this.uubyte & 1) != 0)
                            this.newCode |= 0x80000000;

                        this.uubyte >>= 1;
                        this.gotBits--;
                        this.needBits--;
                    }
                }

                if (done == false)
                {
                    // right-shift new code so we have the bits in a byte, then set needbits to 99 to indicate that a new byte needs loading
                    this.newCode >>= (32 - this.numBits);
                    this.nextCode = 0;
                    this.needBits = 99;
                }

                if (done == false)
                {
                    // A clear code returns the width, next code and table to their prep state.
                    if (this.newCode == this.clearCode)
                    {
                        // reset tables etc
                        this.curCode = this.endOfInfoCode + 1;
                        this.numBits = this.origBits;
                        this.bitLimit = (uint)((1 << this.numBits) - 1);
                        this.tableSize = 0;
                        this.oldSize = 0;
                        this.newSize = 0;
                        this.firstTime = true;
                    }
                    else if (this.newCode == this.endOfInfoCode)
                    {
                        // terminator code - flush bytes
                    }
                    else
                    {
                        // not a clear or terminator code, so we've got real data

                        // build the newstring from the table if we can, or empty if we can't
                        this.newSize = 0;
                        // Codes below the clear code are literal single pixel values and are not
                        // stored in the table.
                        if (this.newCode < this.clearCode)
                        {
                            this.newSize = 1;
                            this.newString[0] = (byte)this.newCode;
                        }

                        // The first code after a reset is written out alone and becomes the old
                        // string; nothing is added to the table.
                        if (this.firstTime)
                        {
                            // first time through, dump the initial character
                            this.oldSize = this.newSize;
                            for (int i = 0; i < this.oldSize; i++)
                                this.oldString[i] = this.newString[i];

                            this.expandData(1);
                            this.dataOut[this.dataSize] = (byte)this.newCode;
                            this.dataSize++;

                            this.firstTime = false;
                        }
                        else
                        {
                            //  newString not yet set, but newCode is already in the table, 
                            //  find it and copy it into newString
                            if (this.newSize == 0)
                            {
                                int result;

                                //  find the code in the string table and place it in newString
                                result = findCodeInTable(newCode);
                                if (result >= 0)
                                {
                                    this.newSize = this.strTable[result].numBytes;
                                    for (int j = 0; j < this.newSize; j++)
                                        this.newString[j] = this.strTable[result].theBytes[j];
                                }
                            }

                            // For a known code, its string is written out. Then the old string
                            // plus the new string's first byte is added as code curCode.
                            if (this.newSize != 0)
                            {
                                //  expand table and dump if not empty, including first if not first time
                                this.expandData(this.newSize);

                                for (int j = 0; j < this.newSize; j++)
                                    this.dataOut[this.dataSize + j] = this.newString[j];

                                this.dataSize += this.newSize;

                                //  the table holds at most 4096 codes; once full it is used as is
                                if (this.curCode < kMaxCodes && this.oldSize < this.oldString.Length)
                                {
                                    this.oldString[this.oldSize] = this.newString[0];
                                    this.oldSize += 1;

                                    int newIndex = this.expandTable(this.curCode, this.oldSize);

                                    this.strTable[newIndex].theCode = this.curCode;
                                    this.strTable[newIndex].numBytes = this.oldSize;
                                    this.strTable[newIndex].theBytes = new byte[this.oldSize];

                                    for (int j = 0; j < this.oldSize; j++)
                                        this.strTable[newIndex].theBytes[j] = this.oldString[j];

                                    // Width grows when curCode passes the limit, up to 12 bits.
                                    // Adding code 511 at 9 bits makes curCode 512, so later reads
                                    // use 10 bits.
                                    this.curCode += 1;

                                    // size of table does not expand, code size expands
                                    if (this.curCode > this.bitLimit)
                                    {
                                        if (this.numBits < 12)
                                            this.numBits += 1;

                                        this.bitLimit = (uint)((1 << this.numBits) - 1);
                                    }
                                }

                                // The new string becomes the old one for the next code.
                                this.oldSize = this.newSize;

                                for (int j = 0; j < this.oldSize; j++)
                                    this.oldString[j] = this.newString[j];
                            }
                            else
                            {
                                //	new is empty, so add a new table entry with first=first entry of table[old]
                                //  old=new table[first];
                                if (this.oldSize < this.oldString.Length)
                                {
                                    // The unknown code is the one being defined now, so its string
                                    // is the old string plus its own first byte: old "AB" becomes
                                    // "ABA".
                                    this.oldString[this.oldSize] = this.oldString[0];
                                    this.oldSize += 1;
                                }

                                //  dump old
                                this.expandData(this.oldSize);
                                for (int j = 0; j < this.oldSize; j++)
                                    this.dataOut[this.dataSize + j] = this.oldString[j];

                                this.dataSize += this.oldSize;

                                //  put it in the table
                                if (this.curCode < kMaxCodes)
                                {
                                    int newIndex = this.expandTable(curCode, oldSize);

                                    this.strTable[newIndex].theCode = this.curCode;
                                    this.strTable[newIndex].numBytes = this.oldSize;
                                    this.strTable[newIndex].theBytes = new byte[this.oldSize];

                                    for (int j = 0; j < this.oldSize; j++)
                                        this.strTable[newIndex].theBytes[j] = this.oldString[j];

                                    this.curCode += 1;

                                    //  check for number of bits exceeding bitLimit
                                    if (this.curCode > this.bitLimit)
                                    {
                                        if (this.numBits < 12)
                                            this.numBits++;

                                        this.bitLimit = (uint)((1 << this.numBits) - 1);
                                    }
                                }
                            }
                        }
                    }
                }
            } while (done == false && this.newCode != this.endOfInfoCode);
        }
    }
}
