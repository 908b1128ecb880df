/*
 * Reads, edits and writes PNG files as an ordered list of chunks, including the APNG animation
 * chunks acTL, fcTL and fdAT. PngChunk holds one chunk's type, payload and CRC, and reads and
 * writes them in big-endian order. On read it turns a zTXt chunk that holds a compressed hex exif
 * profile into an eXIf chunk, then parses any eXIf payload into MyExifData. PngImage checks the
 * signature, requires IHDR first, and collects chunks through IEND, noting where the acTL and the
 * latest eXIf chunk sit. When writing, it renumbers sequence numbers and turns data chunks into
 * IDAT or fdAT by frame, or writes one frame as a standalone PNG.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using Rendering.Platform;
namespace Rendering.FileIO
{
	public class PngChunk
	{
		public const string kLabelTitle = "Title";
		public const string kLabelAuthor = "Author";
		public const string kLabelDescription = "Description";
		public const string kLabelCopyright = "Copyright";
		public const string kLabelCreationTime = "Creation Time";
		public const string kLabelSoftware = "Software";
		public const string kLabelDisclaimer = "Disclaimer";
		public const string kLabelWarning = "Warning";
		public const string kLabelSource = "Source";
		public const string kLabelComment = "Comment";
		/// <summary>
		/// Four-byte chunk type codes that isType compares byte by byte; these are shared static
		/// arrays, so they must be treated as read-only.
		/// </summary>
		public static byte[] kChunkType_IHDR = new byte[4] { 0x49, 0x48, 0x44, 0x52 };
		public static byte[] kChunkType_PLTE = new byte[4] { 0x50, 0x4c, 0x54, 0x45 };
		public static byte[] kChunkType_IDAT = new byte[4] { 0x49, 0x44, 0x41, 0x54 };
		public static byte[] kChunkType_IEND = new byte[4] { 0x49, 0x45, 0x4e, 0x44 };
		public static byte[] kChunkType_tRNS = new byte[4] { 0x74, 0x52, 0x4e, 0x53 };
		public static byte[] kChunkType_gAMA = new byte[4] { 0x67, 0x41, 0x4d, 0x41 };
		public static byte[] kChunkType_cHRM = new byte[4] { 0x63, 0x48, 0x52, 0x4d };
		public static byte[] kChunkType_sRGB = new byte[4] { 0x73, 0x52, 0x47, 0x42 };
		public static byte[] kChunkType_iCCP = new byte[4] { 0x69, 0x43, 0x43, 0x50 };
		public static byte[] kChunkType_iTXt = new byte[4] { 0x69, 0x54, 0x58, 0x74 };
		public static byte[] kChunkType_tEXt = new byte[4] { 0x74, 0x45, 0x58, 0x74 };
		public static byte[] kChunkType_zTXt = new byte[4] { 0x7a, 0x54, 0x58, 0x74 };
		public static byte[] kChunkType_bKGD = new byte[4] { 0x62, 0x4b, 0x47, 0x44 };
		public static byte[] kChunkType_pHYs = new byte[4] { 0x70, 0x48, 0x59, 0x73 };
		public static byte[] kChunkType_sBIT = new byte[4] { 0x73, 0x42, 0x49, 0x54 };
		public static byte[] kChunkType_sPLT = new byte[4] { 0x73, 0x50, 0x4c, 0x54 };
		public static byte[] kChunkType_hIST = new byte[4] { 0x68, 0x49, 0x53, 0x54 };
		public static byte[] kChunkType_tIME = new byte[4] { 0x74, 0x49, 0x4d, 0x45 };
		public static byte[] kChunkType_eXIf = new byte[4] { 0x65, 0x58, 0x49, 0x66 };
		public static byte[] kChunkType_acTL = new byte[4] { 0x61, 0x63, 0x54, 0x4c };
		public static byte[] kChunkType_fcTL = new byte[4] { 0x66, 0x63, 0x54, 0x4c };
		public static byte[] kChunkType_fdAT = new byte[4] { 0x66, 0x64, 0x41, 0x54 };

		/// <summary>
		/// Byte offsets of fields inside an IHDR payload; k_IHDR_LENGTH is the full payload size.
		/// </summary>
		public const int k_IHDR_Width = 0;
		public const int k_IHDR_Height = 4;
		public const int k_IHDR_BitDepth = 8;
		public const int k_IHDR_ColorType = 9;
		public const int k_IHDR_CompressionMethod = 10;
		public const int k_IHDR_FilterMethod = 11;
		public const int k_IHDR_InterlaceMethod = 12;
		public const int k_IHDR_LENGTH = 13;

		public const int k_acTL_NumFrames = 0;
		public const int k_acTL_NumPlays = 4;
		public const int k_acTL_LENGTH = 8;

		/// <summary>
		/// Byte offsets inside an fcTL payload; addFrame, writeFrame and getDuration use literal
		/// offsets equal to these values.
		/// </summary>
		public const int k_fcTL_SequenceNum = 0;
		public const int k_fcTL_Width = 4;
		public const int k_fcTL_Height = 8;
		public const int k_fcTL_XOffset = 12;
		public const int k_fcTL_YOffset = 16;
		public const int k_fcTL_DelayNum = 20;
		public const int k_fcTL_DelayDen = 22;
		public const int k_fcTL_DisposeOp = 24;
		public const int k_fcTL_BlendOp = 25;
		public const int k_fcTL_LENGTH = 26;

		/// <summary>
		/// An fdAT payload as stored starts with its 4-byte sequence number, which
		/// chunkWrite(Stream, int) skips through its 4-byte data offset.
		/// </summary>
		public const int k_fdAT_SequenceNum = 0;

		/// <summary>
		/// chunkDataSize equals chunkData.Length in every constructor here; readers and writers use
		/// chunkDataSize, not the array length.
		/// </summary>
		public byte[] chunkType;
		public byte[] chunkData;
		public int chunkDataSize;
		public uint chunkCRC;
		/// <summary>
		/// Set only for eXIf chunks, by exifParseChunk during chunkRead; the copy constructor
		/// leaves it null.
		/// </summary>
		public MyExifData exifData;

		/// <summary>
		/// CRC lookup table, built lazily by the first getCRC call and shared by every chunk.
		/// </summary>
		private static uint[] crcTable = null;

		/// <summary>
		/// Turns each pair of hex characters into one byte, high digit first, for example "1F"
		/// gives 1*16+15 = 31. Odd-length input returns null.
		/// </summary>
		private static byte[] hexStringToBytes(string hex)
		{
			if (hex.Length % 2 == 1)
				return null;

			int numBytes = hex.Length / 2;
			byte[] result = new byte[numBytes];
			for (int i = 0; i < numBytes; i++)
			{
				int digit = hex[i << 1];
				// Maps '0'-'9' by subtracting 48, 'A'-'F' by 55 and 'a'-'f' by 87, so every hex
				// digit becomes 0 to 15.
				int val = digit - ((digit < 58) ? 48 : ((digit < 97) ? 55 : 87));
				digit = hex[(i << 1) + 1];
				int val2 = digit - ((digit < 58) ? 48 : ((digit < 97) ? 55 : 87));
				result[i] = unchecked((byte)((val << 4) + val2));
			}
			return result;
		}

		/// <summary>
		/// Decompresses a zlib-wrapped buffer range with DeflateStream, which reads only the raw
		/// deflate data inside that wrapper.
		/// </summary>
		private static byte[] deflateData(byte[] buffer, int index, int count)
		{
			byte[] result;
			using (MemoryStream ms = new MemoryStream(buffer, index, count))
			{
				// These two reads step past the two-byte zlib header so the deflate stream starts
				// on compressed data.
				ms.ReadByte();
				ms.ReadByte();
				using (System.IO.Compression.DeflateStream deflateStream = new System.IO.Compression.DeflateStream(ms, System.IO.Compression.CompressionMode.Decompress))
				{
					using (MemoryStream outStream = new MemoryStream())
					{
						// Any decompression error becomes a null result, which the caller treats
						// as "not convertible".
						try
						{
							deflateStream.CopyTo(outStream);
							result = outStream.ToArray();
						}
						catch
						{
							result = null;
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Creates an empty chunk of the given type with a zeroed payload of dataSize bytes;
		/// callers fill it with the setters.
		/// </summary>
		public PngChunk(byte[] whatType, int dataSize)
		{
			chunkType = new byte[4];
			chunkType[0] = whatType[0];
			chunkType[1] = whatType[1];
			chunkType[2] = whatType[2];
			chunkType[3] = whatType[3];
			chunkData = new byte[dataSize];
			chunkDataSize = dataSize;
			chunkCRC = 0;
			exifData = null;
		}

		/// <summary>
		/// Reads the chunk from the stream's current position; chunkRead may throw on a bad length.
		/// </summary>
		public PngChunk(Stream theStream)
		{
			chunkType = new byte[4];
			chunkData = null;
			chunkDataSize = 0;
			chunkCRC = 0;

			chunkRead(theStream);
		}

		/// <summary>
		/// Deep-copies type and payload so the copy can be edited without touching the original.
		/// </summary>
		public PngChunk(PngChunk target)
		{
			chunkType = new byte[4];
			chunkType[0] = target.chunkType[0];
			chunkType[1] = target.chunkType[1];
			chunkType[2] = target.chunkType[2];
			chunkType[3] = target.chunkType[3];
			chunkDataSize = target.chunkDataSize;
			chunkCRC = target.chunkCRC;
			if (target.chunkData == null)
			{
				chunkData = null;
			}
			else
			{
				chunkData = new byte[chunkDataSize];
				for (int i = 0; i < chunkDataSize; i++)
				{
					chunkData[i] = target.chunkData[i];
				}
			}
		}

		/// <summary>
		/// Parses an eXIf payload once and caches the result in exifData; other chunk types return
		/// false, and a second call returns true without parsing again.
		/// </summary>
		private bool exifParseChunk()
		{
			if (chunkType[0] != kChunkType_eXIf[0] ||
				chunkType[1] != kChunkType_eXIf[1] ||
				chunkType[2] != kChunkType_eXIf[2] ||
				chunkType[3] != kChunkType_eXIf[3])
			{
				return false;
			}
			if (exifData != null)
			{
				return true;
			}

			exifData = new MyExifData();
			bool result;
			using (MemoryStream exifStream = new MemoryStream(chunkData, 0, chunkDataSize))
			{
				result = exifData.extractMetadata(exifStream, true, false, false);
			}
			return result;
		}

		/// <summary>
		/// Rewrites the chunk in place as eXIf when it is a zTXt chunk with the keyword checked
		/// below. If any step fails, the chunk stays as it was.
		/// </summary>
		private void convert_zTXt_to_eXIf()
		{
			if (chunkType[0] != kChunkType_zTXt[0] ||
				chunkType[1] != kChunkType_zTXt[1] ||
				chunkType[2] != kChunkType_zTXt[2] ||
				chunkType[3] != kChunkType_zTXt[3])
			{
				return;
			}

			// The keyword is at most 79 bytes and ends at the first zero byte, so i stops on that
			// terminator.
			int i = 0;
			for (; i < 79 && i < chunkDataSize && chunkData[i] != 0; i++)
				;

			if (!System.Text.Encoding.UTF8.GetString(chunkData, 0, i).Equals("Raw profile type exif"))
				return;

			// Past the terminator comes the compression method byte, which must be 0; a chunk that
			// ends here is left alone.
			i++;
			if (i >= chunkDataSize || chunkData[i] != 0)
				return;

			// The compressed text starts right after the method byte.
			i++;
			byte[] deflated = deflateData(chunkData, i, chunkDataSize - i);
			if (deflated != null)
			{
				string inflated = System.Text.Encoding.UTF8.GetString(deflated);
				int endIndex = inflated.Length;
				// Walks back from the end of the text to just past the last hex digit, skipping
				// trailing whitespace or other characters.
				for (; endIndex > 0; endIndex--)
				{
					char nextChar = inflated[endIndex - 1];
					if (nextChar >= '0' && nextChar <= '9') break;
					if (nextChar >= 'a' && nextChar <= 'f') break;
					if (nextChar >= 'A' && nextChar <= 'F') break;
				}

				int beginIndex = endIndex;
				// Extends back over contiguous hex digits, so only the final unbroken run is kept;
				// for "\n 4\n0a1b2c3d" the run is "0a1b2c3d", giving 4 bytes.
				for (; beginIndex > 0; beginIndex--)
				{
					char nextChar = inflated[beginIndex - 1];
					if (nextChar >= '0' && nextChar <= '9') continue;
					if (nextChar >= 'a' && nextChar <= 'f') continue;
					if (nextChar >= 'A' && nextChar <= 'F') continue;
					break;
				}

				// An empty or odd-length run gives null or no bytes, and the chunk is left as
				// zTXt.
				byte[] allExifData = hexStringToBytes(inflated.Substring(beginIndex, endIndex - beginIndex));
				if (allExifData == null || allExifData.Length == 0)
					return;

				int allExifDataLen = allExifData.Length;
				int exifStart = 0;
				// Finds the first offset where two consecutive bytes match either checked pair and
				// drops everything before it; with no match the chunk is not converted.
				for (; exifStart < allExifDataLen - 2; exifStart++)
				{
					if (allExifData[exifStart + 0] == 0x49 && allExifData[exifStart + 1] == 0x49)
						break;
					if (allExifData[exifStart + 0] == 0x4d && allExifData[exifStart + 1] == 0x4d)
						break;
				}
				if (exifStart >= allExifDataLen - 2)
					return;

				// The type and payload are replaced together, so exifParseChunk, which runs next
				// in chunkRead, sees an eXIf chunk.
				chunkType[0] = kChunkType_eXIf[0];
				chunkType[1] = kChunkType_eXIf[1];
				chunkType[2] = kChunkType_eXIf[2];
				chunkType[3] = kChunkType_eXIf[3];
				chunkDataSize = allExifDataLen - exifStart;
				chunkData = new byte[chunkDataSize];
				Array.Copy(allExifData, exifStart, chunkData, 0, chunkDataSize);
			}
		}

		/// <summary>
		/// Computes CRC-32 with a byte-at-a-time table. Passing an earlier result as crc continues
		/// it, so getCRC(type) fed into getDataCRC equals the CRC of type followed by data. Start
		/// with 0 for a fresh CRC.
		/// </summary>
		public static uint getCRC(byte[] data, int offset, int length, uint crc)
		{
			if (crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
					{
						if ((c & 1) == 1)
						{
							c = 0xEDB88320 ^ (c >> 1);
						}
						else
						{
							c = c >> 1;
						}
					}
					table[n] = c;
				}
				crcTable = table;
			}

			// The input and output are both inverted, which is what makes chaining work: the final
			// inversion of one call cancels the initial inversion of the next.
			uint v = crc ^ 0xffffffff;
			int endOffset = offset + length;
			for (int n = offset; n < endOffset; n++)
			{
				v = crcTable[(v ^ data[n]) & 0xff] ^ (v >> 8);
			}

			return v ^ 0xffffffff;
		}

		public void dispose()
		{
			if (chunkType != null)
			{
				chunkType = null;
			}
			if (chunkData != null)
			{
				chunkData = null;
			}
			chunkDataSize = 0;
			if (exifData != null)
			{
				exifData.dispose();
				exifData = null;
			}
		}

		/// <summary>
		/// Compares the first four bytes of thisType with this chunk's type.
		/// </summary>
		public bool isType(byte[] thisType)
		{
			return (chunkType[0] == thisType[0] &&
				chunkType[1] == thisType[1] &&
				chunkType[2] == thisType[2] &&
				chunkType[3] == thisType[3]);
		}

		public bool isCriticalChunk()
		{
			return (isType(kChunkType_IHDR) ||
				isType(kChunkType_PLTE) ||
				isType(kChunkType_IDAT) ||
				isType(kChunkType_IEND));
		}

		public bool isAnimationChunk()
		{
			return (isType(kChunkType_acTL) ||
				isType(kChunkType_fcTL) ||
				isType(kChunkType_fdAT));
		}

		/// <summary>
		/// Checks the stored CRC, as read from the file, against the type bytes followed by the
		/// payload.
		/// </summary>
		public bool verifyCRC()
		{
			uint crc = getCRC(chunkType, 0, 4, 0);
			return (getDataCRC(crc) == chunkCRC);
		}

		/// <summary>
		/// An empty payload leaves the running CRC unchanged, which matches CRC over zero bytes.
		/// </summary>
		public uint getDataCRC(int offset, int length, uint crc)
		{
			if (chunkData == null || chunkDataSize == 0)
			{
				return crc;
			}
			return getCRC(chunkData, offset, length, crc);
		}

		public uint getDataCRC(uint crc)
		{
			if (chunkData == null || chunkDataSize == 0)
			{
				return crc;
			}
			return getCRC(chunkData, 0, chunkDataSize, crc);
		}

		/// <summary>
		/// Reads the big-endian length, the type, the payload and the big-endian CRC in file order.
		/// It does not check the CRC; verifyCRC does that.
		/// </summary>
		public void chunkRead(Stream theStream)
		{
			byte[] bytes = new byte[4];
			theStream.Read(bytes, 0, 4);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse((Array)bytes);
			}
			chunkDataSize = BitConverter.ToInt32(bytes, 0);
			theStream.Read(this.chunkType, 0, 4);
			// The length is rejected if it is negative or, on seekable streams, larger than what
			// remains. The size is reset first so the chunk holds no stale length.
			if (chunkDataSize < 0 ||
				(theStream.CanSeek && chunkDataSize > theStream.Length - theStream.Position))
			{
				int invalidSize = chunkDataSize;
				chunkDataSize = 0;
				throw new Exception("Chunk length " + invalidSize + " is invalid.");
			}
			this.chunkData = new byte[chunkDataSize];
			theStream.Read(this.chunkData, 0, chunkDataSize);
			theStream.Read(bytes, 0, 4);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			chunkCRC = BitConverter.ToUInt32(bytes, 0);

			// Conversion must come first so that a converted zTXt is then parsed as eXIf.
			convert_zTXt_to_eXIf();
			exifParseChunk();
		}

		/// <summary>
		/// Writes the chunk as stored. The CRC is recomputed from the current type and payload, not
		/// taken from chunkCRC, so changes made through the setters are covered.
		/// </summary>
		public void chunkWrite(Stream theStream)
		{
			byte[] bytes = BitConverter.GetBytes(chunkDataSize);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			theStream.Write(bytes, 0, 4);
			theStream.Write(chunkType, 0, 4);
			theStream.Write(chunkData, 0, chunkDataSize);
			// The CRC covers the type and payload but not the length, so it is chained from the
			// type CRC.
			uint crc = getCRC(chunkType, 0, 4, 0);
			crc = getDataCRC(crc);
			bytes = BitConverter.GetBytes(crc);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			theStream.Write(bytes, 0, 4);
		}

		/// <summary>
		/// Writes IDAT, fdAT and fcTL chunks with a new sequence number, or without one when
		/// sequenceNum is negative. Other types are written as stored.
		/// </summary>
		public void chunkWrite(Stream theStream, int sequenceNum)
		{
			bool isIDAT = isType(kChunkType_IDAT);
			bool isfdAT = isType(kChunkType_fdAT);
			bool isfcTL = isType(kChunkType_fcTL);
			if (!isIDAT && !isfdAT && !isfcTL)
			{
				chunkWrite(theStream);
				return;
			}

			// Stored fdAT and fcTL payloads begin with their old sequence number, which is always
			// dropped. IDAT has none. Example: a stored 104-byte fdAT written with sequence 5
			// becomes a 104-byte fdAT with sequence 5; written with -1 it becomes a 100-byte IDAT.
			bool writeSeq = (sequenceNum >= 0);
			byte[] bytes;
			int dataOffset = isIDAT ? 0 : 4;
			int dataLen = isIDAT ? chunkDataSize : chunkDataSize - 4;
			uint crc = 0;

			// The written length is the payload without any old sequence number, plus 4 when a new
			// one is written.
			bytes = BitConverter.GetBytes(dataLen + (writeSeq ? 4 : 0));
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			theStream.Write(bytes, 0, 4);

			// fcTL keeps its type. Data chunks become fdAT when a sequence is written and IDAT
			// otherwise, so the same chunk can go out in either form.
			if (isfcTL)
			{
				theStream.Write(chunkType, 0, 4);
				crc = getCRC(chunkType, 0, 4, crc);
			}
			else
			{
				theStream.Write(writeSeq ? kChunkType_fdAT : kChunkType_IDAT, 0, 4);
				crc = getCRC(writeSeq ? kChunkType_fdAT : kChunkType_IDAT, 0, 4, crc);
			}

			if (writeSeq)
			{
				bytes = BitConverter.GetBytes(sequenceNum);
				if (BitConverter.IsLittleEndian)
				{
					Array.Reverse(bytes);
				}
				theStream.Write(bytes, 0, 4);
				crc = getCRC(bytes, 0, 4, crc);
			}

			theStream.Write(this.chunkData, dataOffset, dataLen);
			crc = getDataCRC(dataOffset, dataLen, crc);
			bytes = BitConverter.GetBytes(crc);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			theStream.Write(bytes, 0, 4);
		}

		/// <summary>
		/// Reads a big-endian int by reversing the bytes in place, converting, then reversing back,
		/// which leaves chunkData unchanged on return.
		/// </summary>
		public int getInt32(int index)
		{
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(chunkData, index, 4);
				int value = BitConverter.ToInt32(chunkData, index);
				Array.Reverse(chunkData, index, 4);
				return value;
			}

			return BitConverter.ToInt32(chunkData, index);
		}

		/// <summary>
		/// Stores value big-endian at index; the other setters follow the same pattern for their
		/// widths.
		/// </summary>
		public void setInt32(int index, int value)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			Array.Copy(bytes, 0, chunkData, index, 4);
		}

		public uint getUInt32(int index)
		{
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(chunkData, index, 4);
				uint value = BitConverter.ToUInt32(chunkData, index);
				Array.Reverse(chunkData, index, 4);
				return value;
			}

			return BitConverter.ToUInt32(chunkData, index);
		}

		public void setUInt32(int index, uint value)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			Array.Copy(bytes, 0, chunkData, index, 4);
		}

		public short getInt16(int index)
		{
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(chunkData, index, 2);
				short value = BitConverter.ToInt16(chunkData, index);
				Array.Reverse(chunkData, index, 2);
				return value;
			}

			return BitConverter.ToInt16(chunkData, index);
		}

		public void setInt16(int index, short value)
		{
			byte[] bytes = BitConverter.GetBytes(value);
			if (BitConverter.IsLittleEndian)
			{
				Array.Reverse(bytes);
			}
			Array.Copy(bytes, 0, chunkData, index, 2);
		}

		public byte getUInt8(int index)
		{
			return chunkData[index];
		}

		public void setUInt8(int index, byte value)
		{
			chunkData[index] = value;
		}

	}



	public class PngImage
	{
		/// <summary>
		/// The fixed 8-byte PNG file signature, written first and checked on read.
		/// </summary>
		public static byte[] kSignature = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };

		/// <summary>
		/// Only the first numChunks entries are in use; numAllocated is the array's capacity.
		/// </summary>
		public PngChunk[] theChunks;
		public int numChunks;
		/// <summary>
		/// Index of the most recently added or inserted eXIf chunk, or -1 if there is none.
		/// </summary>
		public int exifChunk;
		/// <summary>
		/// Set while reading when an fcTL comes before an IDAT, meaning the default image is the
		/// first animation frame; addFrame also sets it.
		/// </summary>
		public bool defaultImageAnimates;

		int numAllocated;
		/// <summary>
		/// Position of the first acTL chunk, or -1; the frame and play counts are read through it.
		/// </summary>
		int acTL_Index;
		/// <summary>
		/// Cached total of fcTL delays in seconds; 0 means not yet computed.
		/// </summary>
		double duration;

		public PngImage()
		{
			numAllocated = 16;
			acTL_Index = -1;
			duration = 0;
			theChunks = new PngChunk[numAllocated];
			numChunks = 0;
			exifChunk = -1;
			defaultImageAnimates = false;
		}

		public PngImage(Stream theStream, bool ignoreAnimation)
		{
			numChunks = 0;
			exifChunk = -1;
			numAllocated = 16;
			theChunks = new PngChunk[numAllocated];
			acTL_Index = -1;
			duration = 0;
			defaultImageAnimates = false;
			readFile(theStream, ignoreAnimation);
		}

		public PngImage(string fileName, bool ignoreAnimation)
		{
			numChunks = 0;
			exifChunk = -1;
			numAllocated = 16;
			theChunks = new PngChunk[numAllocated];
			acTL_Index = -1;
			duration = 0;
			defaultImageAnimates = false;
			// The file is opened read-only and closed as soon as reading finishes, even if it
			// throws.
			using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
			{
				readFile(fs, ignoreAnimation);
			}
		}

		/// <summary>
		/// Appends the chunk, doubling capacity when full (16 becomes 32), and records its position
		/// if it is eXIf.
		/// </summary>
		void addChunk(PngChunk theChunk)
		{
			if (numChunks >= numAllocated)
			{
				PngChunk[] oldChunks = theChunks;
				numAllocated = numChunks * 2;
				theChunks = new PngChunk[numAllocated];
				for (int n = 0; n < numChunks; n++)
				{
					theChunks[n] = oldChunks[n];
					oldChunks[n] = null;
				}
			}

			if (theChunk.isType(PngChunk.kChunkType_eXIf))
			{
				exifChunk = numChunks;
			}

			theChunks[numChunks] = theChunk;
			numChunks++;
		}

		/// <summary>
		/// Opens a gap at index by shifting later chunks up one, then places the chunk; index may
		/// equal numChunks to append.
		/// </summary>
		void insertChunk(PngChunk theChunk, int index)
		{
			if (numChunks >= numAllocated)
			{
				PngChunk[] oldChunks = theChunks;
				numAllocated = numChunks * 2;
				theChunks = new PngChunk[numAllocated];
				for (int n = 0; n < numChunks; n++)
				{
					theChunks[n] = oldChunks[n];
					oldChunks[n] = null;
				}
			}

			int k = numChunks;
			numChunks++;
			for (; k > index; k--)
			{
				theChunks[k] = theChunks[k - 1];
			}

			theChunks[index] = theChunk;
			if (theChunk.isType(PngChunk.kChunkType_eXIf))
			{
				exifChunk = index;
			}
		}

		public void dispose()
		{
			if (theChunks != null)
			{
				for (int k = 0; k < numChunks; k++)
				{
					if (theChunks[k] != null)
					{
						theChunks[k].dispose();
						theChunks[k] = null;
					}
				}
				theChunks = null;
			}
			numChunks = 0;
			numAllocated = 0;
		}

		/// <summary>
		/// Requires a seekable stream, because reaching Length before IEND is treated as an error.
		/// Chunks after IEND are not read.
		/// </summary>
		public void readFile(Stream theStream, bool ignoreAnimation)
		{
			byte[] sig = new byte[8];
			theStream.Read(sig, 0, 8);
			for (int n = 0; n < 8; n++)
			{
				if (sig[n] != kSignature[n])
				{
					throw new Exception("File signature incorrect.");
				}
			}

			bool more = true;
			while (more)
			{
				// A stream that ends before IEND throws rather than returning a partial image.
				if (theStream.Position == theStream.Length)
				{
					throw new Exception("IEND chunk expected.");
				}
				PngChunk thisChunk = new PngChunk(theStream);
				if (numChunks == 0 && !thisChunk.isType(PngChunk.kChunkType_IHDR))
				{
					throw new Exception("IHDR chunk must located before any other chunks.");
				}

				// With ignoreAnimation, acTL, fcTL and fdAT chunks are dropped, so the result is a
				// plain PNG.
				if (ignoreAnimation && thisChunk.isAnimationChunk())
				{
					thisChunk.dispose();
					thisChunk = null;
					continue;
				}

				// numChunks is the index this chunk is about to get from addChunk.
				if (acTL_Index < 0 && thisChunk.isType(PngChunk.kChunkType_acTL))
				{
					acTL_Index = numChunks;
				}

				// Checked before addChunk, so it asks whether an fcTL was already stored ahead of
				// this IDAT.
				if (thisChunk.isType(PngChunk.kChunkType_IDAT))
				{
					defaultImageAnimates = getNthChunk(PngChunk.kChunkType_fcTL, 0) >= 0;
				}

				addChunk(thisChunk);

				if (thisChunk.isType(PngChunk.kChunkType_IEND))
				{
					more = false;
				}
			}
		}

		/// <summary>
		/// Writes the signature and then the chunks in order. fcTL chunks and every data chunk
		/// after the second fcTL get consecutive sequence numbers starting at 0. Data before the
		/// first fcTL and up to the second fcTL is written as IDAT, and later data as fdAT.
		/// </summary>
		public void writeFile(Stream theStream, bool ignoreAnimation)
		{
			theStream.Write(kSignature, 0, 8);
			// With ignoreAnimation, every fcTL and fdAT is skipped and the remaining IDAT chunks
			// are written unchanged.
			int frameIndex = ignoreAnimation ? -1 : 0;
			int currentFrameIndex = -1;
			for (int n = 0; n < numChunks; n++)
			{
				if (ignoreAnimation && theChunks[n].isAnimationChunk())
					continue;

				if (theChunks[n].isType(PngChunk.kChunkType_fdAT) ||
					theChunks[n].isType(PngChunk.kChunkType_IDAT))
				{
					// currentFrameIndex is -1 before any fcTL and 0 inside the first frame; in
					// both cases the data is written as IDAT with no sequence number.
					bool writeSequence = (currentFrameIndex < 1);
					theChunks[n].chunkWrite(theStream, writeSequence ? -1 : frameIndex);
					if (!ignoreAnimation && !writeSequence)
						frameIndex++;
				}
				else if (theChunks[n].isType(PngChunk.kChunkType_fcTL))
				{
					// Example: fcTL(0) IDAT fcTL(1) fdAT(2) fdAT(3) fcTL(4) fdAT(5), so fcTL and
					// fdAT share one counter.
					theChunks[n].chunkWrite(theStream, frameIndex);
					frameIndex++;
					currentFrameIndex++;
				}
				else
				{
					theChunks[n].chunkWrite(theStream);
				}
			}
		}

		/// <summary>
		/// Writes frame frameIndex as a standalone PNG: its data as IDAT, the IHDR resized to the
		/// frame, other non-animation chunks as stored. Nothing is written if the frame is missing,
		/// except frame 0 of an image with no fcTL.
		/// </summary>
		public void writeFrame(Stream theStream, int frameIndex)
		{
			int fcTLChunk = getNthChunk(PngChunk.kChunkType_fcTL, frameIndex);
			if (fcTLChunk < 0 && frameIndex != 0)
			{
				return;
			}

			theStream.Write(kSignature, 0, 8);

			// Counting starts at -1 so the first fcTL makes the frame number 0. Without any fcTL,
			// all IDAT data counts as frame 0.
			int currentFrameIndex = (fcTLChunk < 0) ? 0 : -1;
			for (int n = 0; n < numChunks; n++)
			{
				if (theChunks[n].isType(PngChunk.kChunkType_fdAT) ||
					theChunks[n].isType(PngChunk.kChunkType_IDAT))
				{
					if (currentFrameIndex == frameIndex)
						theChunks[n].chunkWrite(theStream, -1);
				}
				else if (theChunks[n].isType(PngChunk.kChunkType_fcTL))
				{
					currentFrameIndex++;
				}
				else if (fcTLChunk >= 0 && theChunks[n].isType(PngChunk.kChunkType_IHDR))
				{
					// A copy is edited so the image's own IHDR keeps its size. The frame's x and y
					// offsets are not applied.
					PngChunk headerChunk = new PngChunk(theChunks[n]);
					headerChunk.setInt32(0, theChunks[fcTLChunk].getInt32(4));
					headerChunk.setInt32(4, theChunks[fcTLChunk].getInt32(8));
					headerChunk.chunkWrite(theStream);
					headerChunk.dispose();
				}
				else if (!theChunks[n].isAnimationChunk())
				{
					theChunks[n].chunkWrite(theStream);
				}
			}
		}

		/// <summary>
		/// Returns 0 unless the first chunk is IHDR; getHeight works the same way.
		/// </summary>
		public int getWidth()
		{
			if (numChunks < 1 || !theChunks[0].isType(PngChunk.kChunkType_IHDR))
			{
				return 0;
			}
			return theChunks[0].getInt32(0);
		}

		public int getHeight()
		{
			if (numChunks < 1 || !theChunks[0].isType(PngChunk.kChunkType_IHDR))
			{
				return 0;
			}
			return theChunks[0].getInt32(4);
		}

		/// <summary>
		/// Returns the frame count stored in acTL, or 0 if the image has none.
		/// </summary>
		public int getNumFrames()
		{
			if (acTL_Index < 0)
			{
				return 0;
			}
			return theChunks[acTL_Index].getInt32(0);
		}

		public int getNumPlays()
		{
			if (acTL_Index < 0)
			{
				return 0;
			}
			return theChunks[acTL_Index].getInt32(4);
		}

		/// <summary>
		/// Sums each fcTL's delay numerator over its denominator, both read as unsigned 16-bit. For
		/// example, three frames at 1/10 give 0.3 seconds.
		/// </summary>
		public double getDuration()
		{
			// The sum is computed only while duration is 0; addFrame resets it so the next call
			// recomputes.
			if (duration == 0 && getNumFrames() != 0)
			{
				for (int n = 0; n < numChunks; n++)
				{
					if (theChunks[n].isType(PngChunk.kChunkType_fcTL))
					{
						duration += (double)(ushort)theChunks[n].getInt16(20)
							/ (double)(ushort)theChunks[n].getInt16(22);
					}
				}
			}
			return duration;
		}

		/// <summary>
		/// Returns the position of the index-th chunk (counting from 0) of the given type, or -1 if
		/// there are fewer.
		/// </summary>
		public int getNthChunk(byte[] chunkType, int index)
		{
			int currentIndex = 0;
			for (int n = 0; n < numChunks; n++)
			{
				if (theChunks[n].isType(chunkType))
				{
					if (currentIndex == index)
					{
						return n;
					}
					currentIndex++;
				}
			}
			return -1;
		}

		/// <summary>
		/// Removes the chunk at index and shifts later ones down. The caller now owns the returned
		/// chunk.
		/// </summary>
		public PngChunk extractChunk(int index)
		{
			PngChunk extractedChunk = theChunks[index];
			for (int k = index + 1; k < numChunks; k++)
			{
				theChunks[k - 1] = theChunks[k];
				theChunks[k] = null;
			}
			numChunks--;
			return extractedChunk;
		}

		/// <summary>
		/// Adds the PNG in stream as a new frame. The first call turns this empty image into an
		/// APNG whose default image is frame 0. Later calls move the new image's IDAT data before
		/// the last chunk. Only the width, height and IDAT of the added image are used.
		/// </summary>
		public void addFrame(Stream stream, int xOffset, int yOffset,
			int delayNum, int delayDen, PngDisposeOps disposeOp, PngBlendOps blendOp)
		{
			int theWidth;
			int theHeight;
			int theIndex;
			// An empty image takes the stream's image as its base, with animation chunks stripped.
			if (numChunks == 0)
			{
				readFile(stream, true);

				theWidth = getWidth();
				theHeight = getHeight();

				defaultImageAnimates = true;
				PngChunk acTL = new PngChunk(PngChunk.kChunkType_acTL, 8);
				acTL.setInt32(0, 1);
				acTL.setInt32(4, 0);
				// Placed right after IHDR at index 0, with 1 frame and 0 plays.
				acTL_Index = 1;
				insertChunk(acTL, acTL_Index);
				// Looked up after the acTL insert, so the fcTL lands just before the first IDAT.
				theIndex = getNthChunk(PngChunk.kChunkType_IDAT, 0);
			}
			else
			{
				PngImage theImage = new PngImage(stream, true);

				theWidth = theImage.getWidth();
				theHeight = theImage.getHeight();

				// Needs an existing acTL, either from an earlier addFrame or from a read file that
				// had one.
				PngChunk acTL = theChunks[acTL_Index];
				int numFrames = acTL.getInt32(0);
				acTL.setInt32(0, numFrames + 1);

				// numChunks - 1 is where the last chunk currently sits; the fcTL goes there, ahead
				// of the moved data.
				theIndex = numChunks - 1;
				int theFrame = 0;
				// theFrame is not advanced after an extraction, because the next chunk shifts into
				// the same slot.
				while (theFrame < theImage.numChunks)
				{
					if (theImage.theChunks[theFrame].isType(PngChunk.kChunkType_IDAT))
					{
						PngChunk extractedChunk = theImage.extractChunk(theFrame);
						insertChunk(extractedChunk, numChunks - 1);
						// Each IDAT is inserted before the last chunk, so the moved chunks keep
						// their order.
						continue;
					}
					theFrame++;
				}
				theImage.dispose();
				theImage = null;
			}

			// The sequence number is left at 0; writeFile replaces it with the real one.
			PngChunk fcTL = new PngChunk(PngChunk.kChunkType_fcTL, 26);
			fcTL.setInt32(0, 0);
			fcTL.setInt32(4, theWidth);
			fcTL.setInt32(8, theHeight);
			fcTL.setInt32(12, xOffset);
			fcTL.setInt32(16, yOffset);
			// Delays are cast to short, so only the low 16 bits are stored; getDuration reads them
			// back as unsigned.
			fcTL.setInt16(20, (short)delayNum);
			fcTL.setInt16(22, (short)delayDen);
			fcTL.setUInt8(24, (byte)disposeOp);
			fcTL.setUInt8(25, (byte)blendOp);

			// Inserting here puts the new fcTL directly before the frame's first data chunk.
			insertChunk(fcTL, theIndex);

			// Clears the cached duration so it includes the new frame's delay.
			duration = 0;
		}

		/// <summary>
		/// Creates the file or truncates an existing one, and closes it after writing.
		/// </summary>
		public void saveFile(string fileName, bool ignoreAnimation)
		{
			using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				writeFile(fs, ignoreAnimation);
			}
		}
	}
}
