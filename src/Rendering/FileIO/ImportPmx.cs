/*
 * Reads a PMX model file into an MdlModel and an MdlSkeleton on a background task. beginLoading
 * stores the caller's model, skeleton and callback in fields and starts a binary load through
 * Platform.MyFile; taskParseData runs when the bytes arrive. taskParseData walks the file from
 * start to end with one byte cursor. It uses the readValue helpers, which bounds-check, advance
 * byteIndex and leave their results in shared token arrays. It builds one mesh, groups split per
 * material, materials, bones and IK records, and reads past the morph, display, rigid body and
 * joint sections without keeping them. Finally it tidies the skeleton, queues the callback and
 * clears the busy flag.
 */
using System;

namespace Rendering.FileIO
{
	/// <summary>
	/// Class for importing PMX model files.
	/// </summary>
	public class ImportPmx
	{
		// Max tokens we might need.

		private const int kMaxTokens = 4;

		// For task queue.

		private System.Action taskPostProcess;
		/// <summary>
		/// Receives the mesh, groups and materials. Together with taskSkeleton, taskFile and
		/// taskPostProcess it carries one load from beginLoading to taskParseData, which takes no
		/// arguments, so one instance handles one load at a time.
		/// </summary>
		private Model.MdlModel taskModel;
		private Model.MdlSkeleton taskSkeleton;
		/// <summary>
		/// Holds the loaded bytes. taskParseData disposes it and sets it to null once parsing ends,
		/// whether or not the parse succeeded.
		/// </summary>
		private Platform.MyFile taskFile;
		/// <summary>
		/// True from the start of beginLoading until the very end of taskParseData, after the
		/// callback has been queued; getState reports it.
		/// </summary>
		private bool isBusy;

		// Bytes for parsing.

		private int numBytes;
		/// <summary>
		/// Cursor into taskFile.fileBytes. Each reader compares byteIndex plus the value size
		/// against numBytes before reading, so a short file makes the reader return false instead
		/// of throwing.
		/// </summary>
		private int byteIndex;

		// Flags about data.

		private bool utf16;

		// Arrays for token values.

		private string[] tokenArray;
		/// <summary>
		/// Readers write results starting at index 0, so one call may ask for at most kMaxTokens
		/// values. The largest reads here are four floats or four bone indexes, which fit.
		/// </summary>
		private int[] tokenIntArray;
		private float[] tokenFloatArray;

		/// <summary>
		/// The file stores values little-endian. On a big-endian host the readers reverse each
		/// value's bytes in place inside fileBytes before BitConverter sees them. Each byte range
		/// must therefore be read exactly once, because a second read would swap it back.
		/// </summary>
		private static bool kIsBigEndian = !BitConverter.IsLittleEndian;
		/// <summary>
		/// Starts idle with UTF-16 text assumed; the file header may switch utf16 off. The token
		/// arrays are allocated once here and reused by every read.
		/// </summary>
		public ImportPmx()
		{
			taskPostProcess = null;
			taskModel = null;
			taskSkeleton = null;
			taskFile = null;
			isBusy = false;

			utf16 = true;

			tokenArray = new string[kMaxTokens];
			tokenIntArray = new int[kMaxTokens];
			tokenFloatArray = new float[kMaxTokens];
		}
		/// <summary>
		/// Reads numValues single bytes as unsigned values from 0 to 255. Returns false as soon as
		/// a byte would pass numBytes; values read before that stay in the array, and byteIndex
		/// stays past them.
		/// </summary>
		private bool readValueInt8Array(int numValues)
		{
			for (int i = 0; i < numValues; i++)
			{
				if (this.byteIndex + 1 > this.numBytes)
				{
					return (false);
				}
				this.tokenIntArray[i] = this.taskFile.fileBytes[this.byteIndex];
				this.byteIndex += 1;
			}
			return (true);
		}
		/// <summary>
		/// Reads numValues signed 16-bit integers, so a stored 0xFFFF gives -1. Used for the bone
		/// flags and the rigid body mask.
		/// </summary>
		private bool readValueInt16Array(int numValues)
		{
			for (int i = 0; i < numValues; i++)
			{
				if (this.byteIndex + 2 > this.numBytes)
				{
					return (false);
				}
				if (ImportPmx.kIsBigEndian)
				{
					Array.Reverse(this.taskFile.fileBytes, this.byteIndex, 2);
				}
				this.tokenIntArray[i] = BitConverter.ToInt16(this.taskFile.fileBytes, this.byteIndex);
				this.byteIndex += 2;
			}
			return (true);
		}
		/// <summary>
		/// Reads numValues signed 32-bit integers, the form the file uses for every count.
		/// </summary>
		private bool readValueIntArray(int numValues)
		{
			for (int i = 0; i < numValues; i++)
			{
				if (this.byteIndex + 4 > this.numBytes)
				{
					return (false);
				}
				if (ImportPmx.kIsBigEndian)
				{
					Array.Reverse(this.taskFile.fileBytes, this.byteIndex, 4);
				}
				this.tokenIntArray[i] = BitConverter.ToInt32(this.taskFile.fileBytes, this.byteIndex);
				this.byteIndex += 4;
			}
			return (true);
		}
		/// <summary>
		/// Reads numValues integers whose width of 1, 2 or 4 bytes comes from the header's index
		/// sizes; any other width returns false before reading. notSigned chooses zero extension
		/// for 1- and 2-byte values: byte 0xFF gives 255 unsigned but -1 signed, and 0xFFFF gives
		/// 65535 or -1. A 4-byte value is read as a signed Int32 either way.
		/// </summary>
		private bool readValueIntArray(int numValues, int bytesPerInt, bool notSigned)
		{
			if (bytesPerInt != 1 && bytesPerInt != 2 && bytesPerInt != 4)
			{
				return (false);
			}
			for (int i = 0; i < numValues; i++)
			{
				if (this.byteIndex + 4 > this.numBytes)
				{
					return (false);
				}
				// A single byte has no byte order, so only 2- and 4-byte values are swapped.
				if (ImportPmx.kIsBigEndian && bytesPerInt > 1)
				{
					Array.Reverse(this.taskFile.fileBytes, this.byteIndex, bytesPerInt);
				}
				if (notSigned)
				{
					if (bytesPerInt == 4)
					{
						this.tokenIntArray[i] = BitConverter.ToInt32(this.taskFile.fileBytes, this.byteIndex);
					}
					else if (bytesPerInt == 2)
					{
						this.tokenIntArray[i] = BitConverter.ToUInt16(this.taskFile.fileBytes, this.byteIndex);
					}
					else
					{
						this.tokenIntArray[i] = this.taskFile.fileBytes[this.byteIndex];
					}
				}
				else
				{
					if (bytesPerInt == 4)
					{
						this.tokenIntArray[i] = BitConverter.ToInt32(this.taskFile.fileBytes, this.byteIndex);
					}
					else if (bytesPerInt == 2)
					{
						this.tokenIntArray[i] = BitConverter.ToInt16(this.taskFile.fileBytes, this.byteIndex);
					}
					else
					{
						this.tokenIntArray[i] = (sbyte)this.taskFile.fileBytes[this.byteIndex];
					}
				}
				this.byteIndex += bytesPerInt;
			}
			return (true);
		}
		/// <summary>
		/// Reads numValues 32-bit floats into tokenFloatArray, with the same bounds rule as the
		/// integer readers.
		/// </summary>
		private bool readValueFloatArray(int numValues)
		{
			for (int i = 0; i < numValues; i++)
			{
				if (this.byteIndex + 4 > this.numBytes)
				{
					return (false);
				}
				if (ImportPmx.kIsBigEndian)
				{
					Array.Reverse(this.taskFile.fileBytes, this.byteIndex, 4);
				}
				this.tokenFloatArray[i] = BitConverter.ToSingle(this.taskFile.fileBytes, this.byteIndex);
				this.byteIndex += 4;
			}
			return (true);
		}
		/// <summary>
		/// Reads one length-prefixed string: a signed 32-bit byte count, then that many bytes. The
		/// bytes are decoded as UTF-16 or through convertBytes_to_UTF8, depending on the header
		/// flag, and the result goes to tokenArray[0]. For example, a count of 8 in UTF-16 mode
		/// covers four 2-byte code units.
		/// </summary>
		private bool readValueString(bool makeUniversal)
		{
			if (this.byteIndex + 4 > this.numBytes)
			{
				return (false);
			}
			if (ImportPmx.kIsBigEndian)
			{
				Array.Reverse(this.taskFile.fileBytes, this.byteIndex, 4);
			}
			int numBytes = BitConverter.ToInt32(this.taskFile.fileBytes, this.byteIndex);
			this.byteIndex += 4;
			// A negative count, or one that runs past numBytes, returns false before decoding,
			// with byteIndex already past the 4-byte count.
			if (numBytes < 0 || this.byteIndex + numBytes > this.numBytes)
			{
				return (false);
			}
			if (this.utf16)
			{
				this.tokenArray[0] = UniText.convertBytes_UTF16_to_UTF8(this.taskFile.fileBytes, this.byteIndex, numBytes, makeUniversal);
			}
			else
			{
				this.tokenArray[0] = UniText.convertBytes_to_UTF8(this.taskFile.fileBytes, this.byteIndex, numBytes, makeUniversal);
			}
			this.byteIndex += numBytes;
			return (true);
		}
		/// <summary>
		/// Parses the whole file in file order. Each section's layout depends on earlier values:
		/// the index widths come from the header, and each list's count is read just before the
		/// list. The steps therefore cannot be reordered. Each step runs only while okay is true,
		/// so the first failed read stops all later reads but keeps whatever mesh, groups,
		/// materials and bones were already added. The cleanup and post-processing at the end run
		/// in both cases.
		/// </summary>
		private void taskParseData()
		{
			// Called from within a task, started by beginLoading() below.
			if (this.taskFile != null && this.taskModel != null && this.taskFile.fileBytes != null && this.taskFile.fileNumBytes > 0)
			{
				// numBytes, the parse limit, comes from fileNumBytes rather than from the array
				// length.
				this.numBytes = this.taskFile.fileNumBytes;
				this.byteIndex = 0;
				int j;
				// Read header.
				bool okay = true;
				if (okay)
				{
					// The first 4-byte int and the float after it are read only to move past them;
					// neither value is checked or kept.
					if (!this.readValueIntArray(1))
					{
						okay = false;
					}
				}
				if (okay)
				{
					if (!this.readValueFloatArray(1))
					{
						okay = false;
					}
				}
				// Number of header setting bytes that follow. Each setting below takes one byte
				// from this count, and leftover bytes are skipped, so a longer header still lines
				// up. With a count of 3, only the text flag, the extra UV count and the vertex
				// index width are read; the other widths stay 0, so the first read that needs one
				// of them fails.
				int dummyBytes = 8;
				if (okay)
				{
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
					else
					{
						dummyBytes = this.tokenIntArray[0];
					}
					if (dummyBytes < 0 || dummyBytes > 100000000)
					{
						okay = false;
					}
				}
				if (okay && dummyBytes > 0)
				{
					--dummyBytes;
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
					else
					{
						// A value of 0 selects UTF-16 strings; any other value selects
						// convertBytes_to_UTF8.
						this.utf16 = (this.tokenIntArray[0] == 0);
					}
				}
				int numExtra = 0;
				if (okay && dummyBytes > 0)
				{
					--dummyBytes;
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
					else
					{
						numExtra = this.tokenIntArray[0];
					}
					// Each extra UV set adds four floats per vertex, which are read and dropped.
					// Counts above kMaxTokens fail the parse.
					if (numExtra < 0 || numExtra > kMaxTokens)
					{
						okay = false;
					}
				}
				// Byte count of indice indexes.
				int indiceByteCount = 0;
				// Each index width below must be 1, 2 or 4. It is later passed to
				// readValueIntArray whenever an index of that kind is read.
				if (okay && dummyBytes > 0)
				{
					--dummyBytes;
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
					else
					{
						indiceByteCount = this.tokenIntArray[0];
					}
					if (indiceByteCount != 1 && indiceByteCount != 2 && indiceByteCount != 4)
					{
						okay = false;
					}
				}
				// Byte count of texture indexes.
				int textByteCount = 0;
				if (okay && dummyBytes > 0)
				{
					--dummyBytes;
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
					else
					{
						textByteCount = this.tokenIntArray[0];
					}
					if (textByteCount != 1 && textByteCount != 2 && textByteCount != 4)
					{
						okay = false;
					}
				}
				// Byte count of material indexes.
				int materialByteCount = 0;
				if (okay && dummyBytes > 0)
				{
					--dummyBytes;
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
					else
					{
						materialByteCount = this.tokenIntArray[0];
					}
					if (materialByteCount != 1 && materialByteCount != 2 && materialByteCount != 4)
					{
						okay = false;
					}
				}
				// Byte count of bone indexes.
				int boneByteCount = 0;
				if (okay && dummyBytes > 0)
				{
					--dummyBytes;
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
					else
					{
						boneByteCount = this.tokenIntArray[0];
					}
					if (boneByteCount != 1 && boneByteCount != 2 && boneByteCount != 4)
					{
						okay = false;
					}
				}
				// Byte count of morph indexes.
				int morphByteCount = 0;
				if (okay && dummyBytes > 0)
				{
					--dummyBytes;
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
					else
					{
						morphByteCount = this.tokenIntArray[0];
					}
					if (morphByteCount != 1 && morphByteCount != 2 && morphByteCount != 4)
					{
						okay = false;
					}
				}
				// Byte count of body indexes.
				int bodyByteCount = 0;
				if (okay && dummyBytes > 0)
				{
					--dummyBytes;
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
					else
					{
						bodyByteCount = this.tokenIntArray[0];
					}
					if (bodyByteCount != 1 && bodyByteCount != 2 && bodyByteCount != 4)
					{
						okay = false;
					}
				}
				// Skip over rest of null-terminated list of bytes.
				while (okay && dummyBytes > 0)
				{
					--dummyBytes;
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
				}
				// Model name.
				if (okay)
				{
					// The four header strings are read only to advance the cursor; their text is
					// not kept.
					this.readValueString(true);
				}
				// Other names and comments.
				if (okay)
				{
					this.readValueString(false);
				}
				if (okay)
				{
					this.readValueString(false);
				}
				if (okay)
				{
					this.readValueString(false);
				}
				// Count number of verts.
				int numVerts = 0;
				// Vertex count, capped at 100,000,000 so the array sizes below stay in int range:
				// 100,000,000 times 4 is 400,000,000.
				if (okay)
				{
					if (!this.readValueIntArray(1))
					{
						okay = false;
					}
					else
					{
						numVerts = this.tokenIntArray[0];
					}
					if (numVerts < 0 || numVerts > 100000000)
					{
						okay = false;
					}
				}
				// Alloc mesh.
				int meshI = 0;
				Model.MdlMesh mesh = null;
				if (okay)
				{
					// One mesh holds every vertex, with arrays sized up front from numVerts. For
					// example, 2 vertices give 6 location floats, 6 normal floats, 4 UV floats and
					// 8 bone index and 8 bone weight slots. The mesh's num counters track how much
					// of each array is filled.
					meshI = this.taskModel.addEmptyMesh();
					mesh = this.taskModel.meshArray[meshI];
					mesh.locArray = new float[numVerts * 3];
					mesh.normalArray = new float[numVerts * 3];
					mesh.uvArray = new float[numVerts * 2];
					mesh.boneIndexArray = new int[numVerts * 4];
					mesh.boneWeightArray = new float[numVerts * 4];
				}
				// Read vert.
				for (int vertI = 0; okay && vertI < numVerts; vertI++)
				{
					if (okay)
					{
						if (!this.readValueFloatArray(3))
						{
							okay = false;
						}
						else
						{
							mesh.locArray[mesh.numLocs++] = this.tokenFloatArray[0];
							mesh.locArray[mesh.numLocs++] = this.tokenFloatArray[1];
							// Z is negated for positions, normals and later bone joints, which
							// mirrors the model along Z. The triangle index order is reversed
							// below so that face winding stays consistent after the mirror.
							mesh.locArray[mesh.numLocs++] = -this.tokenFloatArray[2];
						}
					}
					if (okay)
					{
						if (!this.readValueFloatArray(3))
						{
							okay = false;
						}
						else
						{
							mesh.normalArray[mesh.numNormals++] = this.tokenFloatArray[0];
							mesh.normalArray[mesh.numNormals++] = this.tokenFloatArray[1];
							mesh.normalArray[mesh.numNormals++] = -this.tokenFloatArray[2];
						}
					}
					if (okay)
					{
						if (!this.readValueFloatArray(2))
						{
							okay = false;
						}
						else
						{
							mesh.uvArray[mesh.numUVs++] = this.tokenFloatArray[0];
							// V is negated rather than replaced by 1 minus v.
							mesh.uvArray[mesh.numUVs++] = -this.tokenFloatArray[1];
							// Extra UV sets are read only to keep the cursor aligned.
							for (int extraI = 0; okay && extraI < numExtra; extraI++)
							{
								if (!this.readValueFloatArray(4))
								{
									okay = false;
								}
							}
						}
					}
					int code = 0;
					if (okay)
					{
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
						else
						{
							// Weight type: 0 is one bone, 1 is two bones, 2 is four bones, and 3
							// is two bones plus three extra vectors. Every type fills exactly four
							// index slots and four weight slots, so the stride stays 4 per vertex.
							code = this.tokenIntArray[0];
						}
						if (code < 0 || code > 3)
						{
							okay = false;
						}
					}
					if (okay && code == 0) // BDEF1
					{
						if (!this.readValueIntArray(1, boneByteCount, false))
						{
							okay = false;
						}
						else
						{
							// A single bone gets weight 1. The unused slots point at bone 0 with
							// weight 0.
							mesh.boneIndexArray[mesh.numBoneIndexes++] = this.tokenIntArray[0];
							mesh.boneIndexArray[mesh.numBoneIndexes++] = 0;
							mesh.boneIndexArray[mesh.numBoneIndexes++] = 0;
							mesh.boneIndexArray[mesh.numBoneIndexes++] = 0;
							mesh.boneWeightArray[mesh.numBoneWeights++] = 1.0f;
							mesh.boneWeightArray[mesh.numBoneWeights++] = 0.0f;
							mesh.boneWeightArray[mesh.numBoneWeights++] = 0.0f;
							mesh.boneWeightArray[mesh.numBoneWeights++] = 0.0f;
						}
					}
					else if (okay && code == 1) // BDEF2
					{
						if (!this.readValueIntArray(2, boneByteCount, false))
						{
							okay = false;
						}
						else
						{
							mesh.boneIndexArray[mesh.numBoneIndexes++] = this.tokenIntArray[0];
							mesh.boneIndexArray[mesh.numBoneIndexes++] = this.tokenIntArray[1];
							mesh.boneIndexArray[mesh.numBoneIndexes++] = 0;
							mesh.boneIndexArray[mesh.numBoneIndexes++] = 0;
							if (!this.readValueFloatArray(1))
							{
								okay = false;
							}
							else
							{
								mesh.boneWeightArray[mesh.numBoneWeights++] = this.tokenFloatArray[0];
								// Only the first bone's weight is stored, and the second is its
								// complement; for example, 0.25 gives weights 0.25 and 0.75.
								mesh.boneWeightArray[mesh.numBoneWeights++] = 1.0f - this.tokenFloatArray[0];
								mesh.boneWeightArray[mesh.numBoneWeights++] = 0.0f;
								mesh.boneWeightArray[mesh.numBoneWeights++] = 0.0f;
							}
						}
					}
					else if (okay && code == 2) // BDEF4
					{
						if (!this.readValueIntArray(4, boneByteCount, false))
						{
							okay = false;
						}
						else
						{
							mesh.boneIndexArray[mesh.numBoneIndexes++] = this.tokenIntArray[0];
							mesh.boneIndexArray[mesh.numBoneIndexes++] = this.tokenIntArray[1];
							mesh.boneIndexArray[mesh.numBoneIndexes++] = this.tokenIntArray[2];
							mesh.boneIndexArray[mesh.numBoneIndexes++] = this.tokenIntArray[3];
							if (!this.readValueFloatArray(4))
							{
								okay = false;
							}
							else
							{
								mesh.boneWeightArray[mesh.numBoneWeights++] = this.tokenFloatArray[0];
								mesh.boneWeightArray[mesh.numBoneWeights++] = this.tokenFloatArray[1];
								mesh.boneWeightArray[mesh.numBoneWeights++] = this.tokenFloatArray[2];
								mesh.boneWeightArray[mesh.numBoneWeights++] = this.tokenFloatArray[3];
							}
						}
					}
					else if (okay && code == 3) // SDEF
					{
						// Bone indexes first.
						if (!this.readValueIntArray(2, boneByteCount, false))
						{
							okay = false;
						}
						else
						{
							mesh.boneIndexArray[mesh.numBoneIndexes++] = this.tokenIntArray[0];
							mesh.boneIndexArray[mesh.numBoneIndexes++] = this.tokenIntArray[1];
							mesh.boneIndexArray[mesh.numBoneIndexes++] = 0;
							mesh.boneIndexArray[mesh.numBoneIndexes++] = 0;
							if (!this.readValueFloatArray(1))
							{
								okay = false;
							}
							else
							{
								mesh.boneWeightArray[mesh.numBoneWeights++] = this.tokenFloatArray[0];
								mesh.boneWeightArray[mesh.numBoneWeights++] = 1.0f - this.tokenFloatArray[0];
								mesh.boneWeightArray[mesh.numBoneWeights++] = 0.0f;
								mesh.boneWeightArray[mesh.numBoneWeights++] = 0.0f;
							}
							// Three 3-float vectors follow the weight for this type; they are read
							// and not kept.
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
						}
					}
					// Every vertex record ends with one float, which is read and dropped.
					if (!this.readValueFloatArray(1))
					{
						okay = false;
					}
				}
				// Alloc material.
				int numIndexes = 0;
				if (okay)
				{
					// Total vertex index count across all materials, capped at 100,000,000.
					if (!this.readValueIntArray(1))
					{
						okay = false;
					}
					else
					{
						numIndexes = this.tokenIntArray[0];
					}
					if (numIndexes < 0 || numIndexes > 100000000)
					{
						okay = false;
					}
				}
				int groupI = 0;
				Model.MdlGroup group = null;
				if (okay)
				{
					// A single group first receives every index of the mesh. The material loop
					// later splits it into one group per material.
					groupI = this.taskModel.addEmptyGroup();
					group = this.taskModel.groupArray[groupI];
					group.meshIndex = meshI;
				}
				if (okay)
				{
					group.indiceArray = new int[numIndexes];
				}
				// Read indices.
				int numTriangles = numIndexes / 3;
				// Indices are read a triangle at a time and stored in reversed order (c, b, a) to
				// match the Z mirror. A count that is not a multiple of 3 leaves a remainder: 7
				// indices give 2 triangles plus 1 index copied as read.
				for (int triI = 0; okay && triI < numTriangles; triI++)
				{
					if (okay)
					{
						// Read unsigned, so 1- and 2-byte widths address vertices up to 255 and
						// 65535.
						if (!this.readValueIntArray(3, indiceByteCount, true))
						{
							okay = false;
						}
						else
						{
							group.indiceArray[group.numIndices++] = this.tokenIntArray[2];
							group.indiceArray[group.numIndices++] = this.tokenIntArray[1];
							group.indiceArray[group.numIndices++] = this.tokenIntArray[0];
						}
					}
				}
				numIndexes -= numTriangles * 3;
				while (okay && numIndexes > 0)
				{
					--numIndexes;
					if (!this.readValueIntArray(1, indiceByteCount, true))
					{
						okay = false;
					}
					else
					{
						group.indiceArray[group.numIndices++] = this.tokenIntArray[0];
					}
				}
				// Text strings.
				int numStrings = 0;
				// Texture path list, which materials refer to by position; at most 10,000 entries.
				// With zero entries no array is made and no texture index is in range.
				if (okay)
				{
					if (!this.readValueIntArray(1))
					{
						okay = false;
					}
					else
					{
						numStrings = this.tokenIntArray[0];
					}
					if (numStrings < 0 || numStrings > 10000)
					{
						okay = false;
					}
				}
				string[] stringArray = null;
				if (okay && numStrings > 0)
				{
					stringArray = new string[numStrings];
				}
				// Each path is stored at its position so the material texture indexes below can
				// look it up.
				for (int strI = 0; okay && strI < numStrings; strI++)
				{
					if (!this.readValueString(false))
					{
						okay = false;
					}
					else
					{
						stringArray[strI] = this.tokenArray[0];
					}
				}
				// Alloc materials and set group.
				int prevNumIndices = 0;
				int numMaterials = 0;
				if (okay)
				{
					if (!this.readValueIntArray(1))
					{
						okay = false;
					}
					else
					{
						numMaterials = this.tokenIntArray[0];
					}
					if (numMaterials < 0 || numMaterials > 10000)
					{
						okay = false;
					}
				}
				// Each material first gets default colors so that any field the file leaves unread
				// keeps a usable value; the file's values then overwrite them in order.
				for (int matI = 0; okay && matI < numMaterials; matI++)
				{
					int materialI = 0;
					Model.MdlMaterial material = null;
					if (okay)
					{
						materialI = this.taskModel.addNewMaterial();
						// Only a group whose materialIndex is still negative takes this material.
						// Groups made by the splits below get their material directly.
						if (group.materialIndex < 0)
						{
							group.materialIndex = materialI;
						}
						material = this.taskModel.materialArray[materialI];
						material.materialAmbient[0] = material.materialAmbient[1] = material.materialAmbient[2] = 0.5f;
						material.materialDiffuse[0] = material.materialDiffuse[1] = material.materialDiffuse[2] = 0.5f;
						material.materialSpecular[0] = material.materialSpecular[1] = material.materialSpecular[2] = 0.2f;
						material.materialShininess = 12.0f;
					}
					// Various strings.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
						else
						{
							material.materialName = this.tokenArray[0];
						}
					}
					if (okay)
					{
						// The second name replaces the first only when it is non-empty.
						if (!this.readValueString(false))
						{
							okay = false;
						}
						else
						{
							if (this.tokenArray[0] != null && this.tokenArray[0].Length > 0)
							{
								material.materialName = this.tokenArray[0];
							}
						}
					}
					// Color and alpha.
					if (okay)
					{
						if (!this.readValueFloatArray(4))
						{
							okay = false;
						}
						else
						{
							material.materialDiffuse[0] = this.tokenFloatArray[0];
							material.materialDiffuse[1] = this.tokenFloatArray[1];
							material.materialDiffuse[2] = this.tokenFloatArray[2];
							material.materialAlpha = this.tokenFloatArray[3];
							// An alpha of 0.98 or more is snapped to fully opaque 1.0.
							if (material.materialAlpha >= 0.98f)
							{
								material.materialAlpha = 1.0f;
							}
						}
					}
					// Specular.
					if (okay)
					{
						if (!this.readValueFloatArray(3))
						{
							okay = false;
						}
						else
						{
							material.materialSpecular[0] = this.tokenFloatArray[0];
							material.materialSpecular[1] = this.tokenFloatArray[1];
							material.materialSpecular[2] = this.tokenFloatArray[2];
						}
					}
					// Specular power.
					if (okay)
					{
						if (!this.readValueFloatArray(1))
						{
							okay = false;
						}
						else
						{
							material.materialShininess = this.tokenFloatArray[0];
						}
					}
					// Ambient.
					if (okay)
					{
						if (!this.readValueFloatArray(3))
						{
							okay = false;
						}
						else
						{
							material.materialAmbient[0] = this.tokenFloatArray[0];
							material.materialAmbient[1] = this.tokenFloatArray[1];
							material.materialAmbient[2] = this.tokenFloatArray[2];
						}
					}
					// Culling.
					if (okay)
					{
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
						else
						{
							// Bit 0 of the flags byte turns off back-face culling; the other bits
							// are ignored.
							if ((this.tokenIntArray[0] & (1 << 0)) != 0)
							{
								material.culling = Model.MdlMaterial.MdlCullType.noCull;
							}
						}
					}
					// Some floats.
					if (okay)
					{
						// Four floats and then one float follow; they are read and not kept.
						if (!this.readValueFloatArray(4))
						{
							okay = false;
						}
					}
					if (okay)
					{
						if (!this.readValueFloatArray(1))
						{
							okay = false;
						}
					}
					// Texture index.
					if (okay)
					{
						if (!this.readValueIntArray(1, textByteCount, true))
						{
							okay = false;
						}
						else
						{
							// An index outside the texture list, such as one equal to numStrings,
							// leaves the material untextured.
							if (this.tokenIntArray[0] >= 0 && this.tokenIntArray[0] < numStrings)
							{
								// A .bmp texture sets stripUnusedAlpha. ToLower makes the
								// extension test case-insensitive.
								if (stringArray[this.tokenIntArray[0]].ToLower().EndsWith(".bmp"))
								{
									material.stripUnusedAlpha = true;
								}
								material.setTexture(Model.MdlMaterial.MdlMapType.diffuse, this.taskModel.filePath, stringArray[this.tokenIntArray[0]]);
							}
						}
					}
					// Sphere texture index.
					int sphereTexInt = -1;
					if (okay)
					{
						if (!this.readValueIntArray(1, textByteCount, true))
						{
							okay = false;
						}
						else
						{
							if (this.tokenIntArray[0] >= 0 && this.tokenIntArray[0] < numStrings)
							{
								sphereTexInt = this.tokenIntArray[0];
							}
						}
					}
					if (okay)
					{
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
						else
						{
							// The mode byte matters only when the sphere index was in range. Mode
							// 2 sets materialReflect to -1, and any other nonzero mode sets it to
							// 1; the texture becomes the background2D map. Mode 0 ignores the
							// texture.
							if (this.tokenIntArray[0] > 0 && sphereTexInt >= 0)
							{
								if (this.tokenIntArray[0] == 2)
								{
									material.materialReflect = -1.0f;
								}
								else
								{
									material.materialReflect = 1.0f;
								}
								material.setTexture(Model.MdlMaterial.MdlMapType.background2D, this.taskModel.filePath, stringArray[sphereTexInt]);

							}
						}
					}
					// Shared toon flag and index.
					bool toonShared = false;
					if (okay)
					{
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
						else
						{
							if (this.tokenIntArray[0] != 0)
							{
								toonShared = true;
							}
						}
					}
					// A set shared flag is followed by a 1-byte value; otherwise a texture-width
					// index follows. Either value is dropped.
					if (okay)
					{
						if (toonShared)
						{
							if (!this.readValueInt8Array(1))
							{
								okay = false;
							}
						}
						else
						{
							if (!this.readValueIntArray(1, textByteCount, true))
							{
								okay = false;
							}
						}
					}
					// Ignore any comment.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
					}

					// Avoid zero specular and shininess.

					if (material.materialSpecular[0] == 0.0 && material.materialSpecular[1] == 0.0 &&
						material.materialSpecular[2] == 0.0)
					{
						// All-zero specular becomes 0.01 per channel, and zero shininess becomes
						// 12. These adjustments run even after a failed read, so a partly read
						// material still gets them.
						material.materialSpecular[0] = material.materialSpecular[1] =
							material.materialSpecular[2] = 0.01f;
					}
					if (material.materialShininess == 0.0)
					{
						material.materialShininess = 12.0f;
					}

					// Have we read materialIndices value?  That tells how many
					// indices of the previous group.
					if (okay)
					{
						// This material's index count. Each split uses the previous material's
						// count. With counts 300 then 600, the first material only records 300.
						// The second material splits the group using 300, gives the new group this
						// material, and records 600 for any later split.
						if (!this.readValueIntArray(1))
						{
							okay = false;
						}
						else
						{
							if (prevNumIndices != 0)
							{
								// First split off any previous indices from existing group into newGroup.
								groupI = this.taskModel.addEmptyGroup();
								Model.MdlGroup newGroup = this.taskModel.groupArray[groupI];
								// splitIndices gets the previous material's count and the new
								// group. From then on group refers to the new group, so the next
								// split works on it.
								group.splitIndices(prevNumIndices, newGroup);
								newGroup.meshIndex = group.meshIndex;
								newGroup.materialIndex = materialI;
								group = newGroup;
							}
							prevNumIndices = this.tokenIntArray[0];
						}
					}
				}
				// Now read the bones.
				int numBones = 0;
				// Bone count, at most 10,000. The loop index boneI is what an IK record stores as
				// its ikBone.
				if (okay)
				{
					if (!this.readValueIntArray(1))
					{
						okay = false;
					}
					else
					{
						numBones = this.tokenIntArray[0];
					}
					if (numBones < 0 || numBones > 10000)
					{
						okay = false;
					}
				}
				for (int boneI = 0; okay && boneI < numBones; boneI++)
				{
					Model.MdlBone bone = null;
					// Name.
					if (okay)
					{
						if (!this.readValueString(true))
						{
							okay = false;
						}
						else
						{
							// addNewBone returns an index, which is used to fetch the bone object
							// that the following reads fill. Only this first name is kept, and it
							// is the name searched during post-processing.
							int index = this.taskSkeleton.addNewBone(this.tokenArray[0]);
							bone = this.taskSkeleton.boneArray[index];
						}
					}
					// Japanese name.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
					}
					// Location.
					if (okay)
					{
						if (!this.readValueFloatArray(3))
						{
							okay = false;
						}
						else
						{
							bone.joint.x = this.tokenFloatArray[0];
							bone.joint.y = this.tokenFloatArray[1];
							bone.joint.z = -this.tokenFloatArray[2];
						}
					}
					// Parent bone.
					if (okay)
					{
						if (!this.readValueIntArray(1, boneByteCount, false))
						{
							okay = false;
						}
						else
						{
							// Read signed, so a stored -1 of any width stays -1.
							bone.parentIndex = this.tokenIntArray[0];
						}
					}
					// Rank.
					if (okay)
					{
						if (!this.readValueIntArray(1))
						{
							okay = false;
						}
					}
					// Flags and stuff.
					int flags = 0;
					if (okay)
					{
						if (!this.readValueInt16Array(1))
						{
							okay = false;
						}
						else
						{
							// Each flag bit below decides whether an optional block follows. Every
							// bit tested must match the file's layout, or the cursor drifts for
							// the rest of the file.
							flags = this.tokenIntArray[0];
						}
					}
					if (okay)
					{
						// With bit 0x0001 the tail is a bone index, kept as connectIndex;
						// otherwise a 3-float offset is read and dropped.
						if ((flags & 0x0001) != 0)
						{
							if (!this.readValueIntArray(1, boneByteCount, false))
							{
								okay = false;
							}
							else
							{
								bone.connectIndex = this.tokenIntArray[0];
							}
						}
						else
						{
							if (!this.readValueFloatArray(3)) // Ignore.
							{
								okay = false;
							}
						}
						// Bits 0x0100 or 0x0200 add a bone index and a float, 0x0400 adds 3
						// floats, 0x0800 adds two 3-float vectors, and 0x2000 adds one int; all of
						// these are dropped.
						if ((flags & 0x0100) != 0 || (flags & 0x0200) != 0)
						{
							if (!this.readValueIntArray(1, boneByteCount, false))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(1))
							{
								okay = false;
							}
						}
						if ((flags & 0x0400) != 0)
						{
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
						}
						if ((flags & 0x0800) != 0)
						{
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
						}
						if ((flags & 0x2000) != 0)
						{
							if (!this.readValueIntArray(1))
							{
								okay = false;
							}
						}
						if ((flags & 0x0020) != 0)
						{
							// Bit 0x0020 makes this bone an IK bone. The IK record is added before
							// its fields are read, so a failed read leaves a partly filled record
							// in the skeleton.
							int ikI = this.taskSkeleton.addNewIK(0);
							Model.MdlIK ik = this.taskSkeleton.ikArray[ikI];
							ik.ikBone = boneI;
							if (!this.readValueIntArray(1, boneByteCount, false))
							{
								okay = false;
							}
							else
							{
								ik.targetBone = this.tokenIntArray[0];
							}
							if (!this.readValueIntArray(1))
							{
								okay = false;
							}
							else
							{
								ik.numIterations = this.tokenIntArray[0];
							}
							if (!this.readValueFloatArray(1))
							{
								okay = false;
							}
							else
							{
								ik.limitAngle = this.tokenFloatArray[0];
							}
							int numLinks = 0;
							if (!this.readValueIntArray(1))
							{
								okay = false;
							}
							else
							{
								numLinks = this.tokenIntArray[0];
								// Link counts outside 0 to numBones fail the parse, and
								// setNumberOfLinks is not called.
								if (numLinks < 0 || numLinks > numBones)
								{
									numLinks = 0;
									okay = false;
								}
								else
								{
									ik.setNumberOfLinks(numLinks);
								}
							}
							for (j = 0; okay && j < numLinks; j++)
							{
								if (!this.readValueIntArray(1, boneByteCount, false))
								{
									okay = false;
								}
								else
								{
									ik.links[j].linkBone = this.tokenIntArray[0];
								}
								if (!this.readValueInt8Array(1))
								{
									okay = false;
								}
								else
								{
									// When a link has angle limits, two 3-float vectors follow.
									// Only the first component of each is kept, as angleMin and
									// angleMax.
									if (this.tokenIntArray[0] != 0)
									{
										ik.links[j].isAngleLimit = true;
										if (!this.readValueFloatArray(3))
										{
											okay = false;
										}
										else
										{
											ik.links[j].angleMin = this.tokenFloatArray[0];
										}
										if (!this.readValueFloatArray(3))
										{
											okay = false;
										}
										else
										{
											ik.links[j].angleMax = this.tokenFloatArray[0];
										}
									}
								}
							}
						}
					}
				}
				// Morph count.
				int numMorph = 0;
				// Morphs are read only to move the cursor past them; nothing is stored. The count
				// is capped at 100,000.
				if (okay)
				{
					if (!this.readValueIntArray(1))
					{
						okay = false;
					}
					else
					{
						numMorph = this.tokenIntArray[0];
					}
					if (numMorph < 0 || numMorph > 100000)
					{
						okay = false;
					}
				}
				// Morph loop.
				for (int morphI = 0; okay && morphI < numMorph; morphI++)
				{
					// Japanese name.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
					}
					// English name.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
					}
					// Unknown.
					if (okay)
					{
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
					}
					// Operation code.
					int opCode = 0;
					if (okay)
					{
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
						else
						{
							opCode = this.tokenIntArray[0];
						}
						// Op codes 0 to 10 each have a fixed payload per entry. The index width
						// depends on the code: morph width for 0 and 9, vertex index width for 1
						// and 3 to 7, bone width for 2, material width for 8, and body width for
						// 10.
						if (opCode < 0 || opCode > 10)
						{
							okay = false;
						}
					}
					// Count.
					int numOp = 0;
					if (okay)
					{
						if (!this.readValueIntArray(1))
						{
							okay = false;
						}
						else
						{
							numOp = this.tokenIntArray[0];
						}
						if (numOp < 0 || numOp > 1000000)
						{
							okay = false;
						}
					}
					// Loop.
					for (int opI = 0; okay && opI < numOp; opI++)
					{
						if (opCode == 0 || opCode == 9)
						{
							if (!this.readValueIntArray(1, morphByteCount, false))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(1))
							{
								okay = false;
							}
						}
						else if (opCode == 1)
						{
							if (!this.readValueIntArray(1, indiceByteCount, false))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
						}
						else if (opCode == 2)
						{
							if (!this.readValueIntArray(1, boneByteCount, false))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(4))
							{
								okay = false;
							}
						}
						else if (opCode >= 3 && opCode <= 7)
						{
							if (!this.readValueIntArray(1, indiceByteCount, false))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(4))
							{
								okay = false;
							}
						}
						else if (opCode == 8)
						{
							// Material payload: an index, one byte, then 4+3+1+3+4+1+4+4+4 = 28
							// floats.
							if (!this.readValueIntArray(1, materialByteCount, false))
							{
								okay = false;
							}
							if (!this.readValueInt8Array(1))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(4))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(1))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(4))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(1))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(4))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(4))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(4))
							{
								okay = false;
							}
						}
						else if (opCode == 10)
						{
							// Body payload: an index, one byte and two 3-float vectors.
							if (!this.readValueIntArray(1, bodyByteCount, false))
							{
								okay = false;
							}
							if (!this.readValueInt8Array(1))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
						}
					}
				}
				// Display count.
				int numDisplay = 0;
				// Display entries are read and dropped: two strings and a byte, then numKind
				// items, each a type byte and an index.
				if (okay)
				{
					if (!this.readValueIntArray(1))
					{
						okay = false;
					}
					else
					{
						numDisplay = this.tokenIntArray[0];
					}
					if (numDisplay < 0 || numDisplay > 1000000)
					{
						okay = false;
					}
				}
				// Display loop.
				for (int displayI = 0; okay && displayI < numDisplay; displayI++)
				{
					// Unknown.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
					}
					// Unknown.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
					}
					// Unknown.
					if (okay)
					{
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
					}
					// Count.
					int numKind = 0;
					if (okay)
					{
						if (!this.readValueIntArray(1))
						{
							okay = false;
						}
						else
						{
							numKind = this.tokenIntArray[0];
						}
						if (numKind < 0 || numKind > 1000000)
						{
							okay = false;
						}
					}
					// Loop.
					for (int kindI = 0; okay && kindI < numKind; kindI++)
					{
						// Type 0 is followed by a bone-width index and type 1 by a morph-width
						// index; any other type byte has nothing after it.
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
						else if (this.tokenIntArray[0] == 0)
						{
							if (!this.readValueIntArray(1, boneByteCount, false))
							{
								okay = false;
							}
						}
						else if (this.tokenIntArray[0] == 1)
						{
							if (!this.readValueIntArray(1, morphByteCount, false))
							{
								okay = false;
							}
						}
					}
				}
				// Rigid body count.
				int numRigid = 0;
				// Each rigid body record has a fixed layout and is dropped entirely: two strings,
				// a bone index, a byte, a 16-bit value, a byte, three 3-float vectors, five floats
				// and a byte.
				if (okay)
				{
					if (!this.readValueIntArray(1))
					{
						okay = false;
					}
					else
					{
						numRigid = this.tokenIntArray[0];
					}
					if (numRigid < 0 || numRigid > 1000000)
					{
						okay = false;
					}
				}
				// Rigid body loop.
				for (int rigidI = 0; okay && rigidI < numRigid; rigidI++)
				{
					// Japanese name.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
					}
					// English name.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
					}
					// Related bone index.
					if (okay)
					{
						if (!this.readValueIntArray(1, boneByteCount, false))
						{
							okay = false;
						}
					}
					// Collision group.
					if (okay)
					{
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
					}
					// Non-collision mask.
					if (okay)
					{
						if (!this.readValueInt16Array(1))
						{
							okay = false;
						}
					}
					// Shape.
					if (okay)
					{
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
					}
					// Size.
					if (okay)
					{
						if (!this.readValueFloatArray(3))
						{
							okay = false;
						}
					}
					// Location.
					if (okay)
					{
						if (!this.readValueFloatArray(3))
						{
							okay = false;
						}
					}
					// Rotate.
					if (okay)
					{
						if (!this.readValueFloatArray(3))
						{
							okay = false;
						}
					}
					// Various floats.
					if (okay)
					{
						if (!this.readValueFloatArray(1))
						{
							okay = false;
						}
					}
					if (okay)
					{
						if (!this.readValueFloatArray(1))
						{
							okay = false;
						}
					}
					if (okay)
					{
						if (!this.readValueFloatArray(1))
						{
							okay = false;
						}
					}
					if (okay)
					{
						if (!this.readValueFloatArray(1))
						{
							okay = false;
						}
					}
					if (okay)
					{
						if (!this.readValueFloatArray(1))
						{
							okay = false;
						}
					}
					// Mode.
					if (okay)
					{
						if (!this.readValueInt8Array(1))
						{
							okay = false;
						}
					}
				}
				// Joint count.
				int numJoint = 0;
				// Joint records are read only to reach the end of the data; nothing from them is
				// stored.
				if (okay)
				{
					if (!this.readValueIntArray(1))
					{
						okay = false;
					}
					else
					{
						numJoint = this.tokenIntArray[0];
					}
					if (numJoint < 0 || numJoint > 1000000)
					{
						okay = false;
					}
				}
				// Joint loop.
				for (int jointI = 0; okay && jointI < numJoint; jointI++)
				{
					// Japanese name.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
					}
					// English name.
					if (okay)
					{
						if (!this.readValueString(false))
						{
							okay = false;
						}
					}
					// Joint type.
					if (!this.readValueInt8Array(1))
					{
						okay = false;
					}
					else
					{
						// Only joint type 0 has its payload read: two body indexes and eight
						// 3-float vectors. For other type bytes nothing more is read.
						if (this.tokenIntArray[0] == 0)
						{
							// Body A index.
							if (!this.readValueIntArray(1, bodyByteCount, false))
							{
								okay = false;
							}
							// Body B index.
							if (!this.readValueIntArray(1, bodyByteCount, false))
							{
								okay = false;
							}
							// Location.
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							// Rotate.
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							// Limit pos low.
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							// Limit pos high.
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							// Limit angle low.
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							// Limit angle high.
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							// Spring position.
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
							// Spring angle.
							if (!this.readValueFloatArray(3))
							{
								okay = false;
							}
						}
					}
				}
				// Only files with 4-byte vertex indices have the mesh split by group; files with
				// 1- or 2-byte indices keep the single mesh.
				if (indiceByteCount == 4)
				{
					this.taskModel.splitMeshesByGroup();
				}
			}
			// Done, so begin cleanup job.
			if (this.taskFile != null)
			{
				// Cleanup runs whether the parse succeeded, failed partway or was skipped by the
				// input check; the file's bytes are released here.
				this.taskFile.dispose();
			}
			this.taskFile = null;
			// Do any post-processing.
			if (this.taskSkeleton.findBoneWithName("breast left", -1) < 0)
			{
				// If no bone already has the English name, the first bone whose name contains this
				// fixed text is renamed to it so it can be found by that name. The right side is
				// handled the same way.
				int i = this.taskSkeleton.findBoneContainingText("\u5de6\u80f8", null, -1, true);
				if (i >= 0)
				{
					this.taskSkeleton.boneArray[i].name = "breast left";
				}
			}
			if (this.taskSkeleton.findBoneWithName("breast right", -1) < 0)
			{
				int i = this.taskSkeleton.findBoneContainingText("\u53f3\u80f8", null, -1, true);
				if (i >= 0)
				{
					this.taskSkeleton.boneArray[i].name = "breast right";
				}
			}
			// Merging duplicates, deleting disposable bones and deleting least-used bones run in
			// this order, after the renames, and each step is given the model.
			this.taskSkeleton.mergeDupeBones(this.taskModel);
			this.taskSkeleton.deleteDisposableBones(this.taskModel);
			this.taskSkeleton.deleteLeastUsedBones(this.taskModel);
			// Bounds are marked stale because the vertex data has changed.
			this.taskModel.boundsAreUpToDate = false;
			if (this.taskPostProcess != null)
			{
				// The callback is handed to invokeTask rather than called here. isBusy is cleared
				// only afterwards, so getState stays true until the callback has been queued.
				Platform.MyTask.invokeTask(this.taskPostProcess);
				this.taskPostProcess = null;
			}
			this.isBusy = false;
		}
		/// <summary>
		/// Free resources held by this object.
		/// </summary>
		public void dispose()
		{
		}
		/// <summary>
		/// Return true if we have called beginLoading() and are working on stuff.
		/// </summary>
		public bool getState()
		{
			// Stays true from beginLoading until parsing and post-processing have finished.
			return (this.isBusy);
		}
		/// <summary>
		/// Call this to load a PMX model and skeleton.
		/// This returns immediately, leaving the model/skeleton objects with no data in them.
		/// When loading is done, the data will be filled and then the caller's procedure will be called back.
		/// Caller can check state immediately after calling this non-blocking routine, to see if any loading happened.
		/// </summary>
		/// <param name="postProcess">Caller procedure to be called back.  Will call Platform.MyTask.invokeTask to go back to UI thread.</param>
		/// <param name="pathName">Path to data folder holding file.</param>
		/// <param name="fileName">File name.</param>
		/// <param name="theModel">MdlModel object, already created but empty.</param>
		/// <param name="theSkeleton">MdlSkeleton object, already created but empty.</param>
		public void beginLoading(Action postProcess, string pathName, string fileName, Model.MdlModel theModel, Model.MdlSkeleton theSkeleton)
		{
			// Set first so that a caller checking getState right after this returns sees the load
			// as started.
			this.isBusy = true;
			// Save these in our fields while task runs.
			this.taskPostProcess = postProcess;
			// Kept in fields because taskParseData, the completion callback, takes no parameters.
			// Starting another load before getState turns false overwrites them.
			this.taskModel = theModel;
			this.taskSkeleton = theSkeleton;
			// Create a file object that will load the binary data.
			this.taskFile = new Platform.MyFile(pathName, fileName);
			if (this.taskFile == null)
			{
				// Some severe memory error!
				if (this.taskPostProcess != null)
				{
					Platform.MyTask.invokeTask(this.taskPostProcess);
				}
				this.taskPostProcess = null;
				this.taskModel = null;
				this.taskSkeleton = null;
				this.isBusy = false;
				return;
			}
			// Loading continues asynchronously. taskParseData runs when the bytes are ready, fills
			// theModel and theSkeleton, and queues postProcess.
			this.taskFile.beginLoadingBinary(this.taskParseData);
		}
	}
}
