/*
 * Parses a binary model buffer into an MdlModel and MdlSkeleton. beginLoading stores the target
 * model, skeleton and callback, then asks MyFile to load the bytes and call taskParseData when
 * done. taskParseData walks the buffer with one shared cursor, byteIndex, through the small
 * readValue helpers. These decode little-endian fields into reusable token arrays and return false
 * when the data runs short. Vertices, indices, materials, bones and IK chains are stored, while
 * the later sections are read only to move the cursor. Afterwards the file is released, bones are
 * renamed and pruned, and the callback is queued through MyTask.
 */
using System;
using System.IO;
using Rendering.Model;
using Rendering.Platform;

namespace Rendering.FileIO {
  /// <summary>
  /// Runs one load at a time: beginLoading sets the task fields, taskParseData consumes them, and
  /// isBusy tells whether a load is still running.
  /// </summary>
  public class ImportPmd {
    /// <summary>
    /// Capacity of the token arrays. No read in taskParseData asks for more than four values at
    /// once; the largest is the four-float material color. A larger request would index past the
    /// arrays.
    /// </summary>
    private const int   kMaxTokens = 4;
    /// <summary>
    /// True on big-endian hosts. The readers then reverse each multi-byte field in place in the
    /// file buffer before BitConverter decodes it, so the file data is treated as little-endian.
    /// Because the buffer itself is changed, each field's bytes must be decoded only once.
    /// </summary>
    private static bool kIsBigEndian = !BitConverter.IsLittleEndian;
    /// <summary>
    /// Callback queued through MyTask after parsing ends; cleared once it is queued.
    /// </summary>
    private Action      taskPostProcess;
    private MdlModel    taskModel;
    private MdlSkeleton taskSkeleton;
    /// <summary>
    /// Loaded file whose fileBytes are parsed; it is disposed and cleared at the end of
    /// taskParseData.
    /// </summary>
    private MyFile      taskFile;
    /// <summary>
    /// Set by beginLoading, cleared at the end of taskParseData, and reported by getState.
    /// </summary>
    private bool        isBusy;
    /// <summary>
    /// End bound for every read, copied from fileNumBytes when parsing starts.
    /// </summary>
    private int         numBytes;
    /// <summary>
    /// Read cursor shared by all readValue helpers. Each helper advances it past what it consumed.
    /// When a bounds check fails, it stays at the start of the item that did not fit.
    /// </summary>
    private int         byteIndex;
    /// <summary>
    /// Scratch outputs of the readers: strings land in tokenArray[0], integers in tokenIntArray and
    /// floats in tokenFloatArray. The next read of the same kind overwrites them, so callers copy
    /// values out before reading again.
    /// </summary>
    private string[]    tokenArray;
    private int[]       tokenIntArray;
    private float[]     tokenFloatArray;


    /// <summary>
    /// Only the token arrays are allocated here; the cursor fields get their values when parsing
    /// begins.
    /// </summary>
    public ImportPmd() {
      taskPostProcess   = null;
      taskModel         = null;
      taskSkeleton      = null;
      taskFile          = null;
      isBusy            = false;
      tokenArray        = new string[kMaxTokens];
      tokenIntArray     = new  int[kMaxTokens];
      tokenFloatArray   = new float[kMaxTokens];
      return;
    } // constructor



    /// <summary>
    /// Reads numValues single bytes as unsigned values from 0 to 255 into tokenIntArray.
    /// </summary>
    private bool readValueInt8Array(int numValues) {
      for (int i = 0; i<numValues; i++) {
        if (byteIndex+1 > numBytes) {
          return false;
        }
        tokenIntArray[i] = taskFile.fileBytes[byteIndex];
        byteIndex += 1;
      }
      return true;
    } // readValueIntArray



    /// <summary>
    /// Reads numValues two-byte fields as signed 16-bit integers, so stored bytes FF FF become -1.
    /// </summary>
    private bool readValueInt16Array(int numValues) {
      for (int i = 0; i<numValues; i++) {
        if (byteIndex+2 > numBytes) {
          return false;
        }
        if (kIsBigEndian) {
          Array.Reverse(taskFile.fileBytes, byteIndex, 2);
        }
        tokenIntArray[i] = BitConverter.ToInt16(taskFile.fileBytes, byteIndex);
        byteIndex += 2;
      }
      return true;
    } // readValueIntArray



    /// <summary>
    /// Reads numValues four-byte signed integers; taskParseData uses it for most of the section
    /// counts.
    /// </summary>
    private bool readValueIntArray(int numValues) {
      for (int i = 0; i<numValues; i++) {
        if (byteIndex+4 > numBytes) {
          return false;
        }
        if (kIsBigEndian) {
          Array.Reverse(taskFile.fileBytes, byteIndex, 4);
        }
        tokenIntArray[i] = BitConverter.ToInt32(taskFile.fileBytes, byteIndex);
        byteIndex += 4;
      }
      return true;
    } // readValueIntArray



    /// <summary>
    /// Reads numValues integers of width bytesPerInt, which must be 1, 2 or 4; any other width
    /// returns false without reading. With notSigned set, 1- and 2-byte values are zero-extended,
    /// so a 2-byte FF FF gives 65535. Otherwise they are sign-extended and the same bytes give -1.
    /// Four-byte values decode through ToInt32 in both modes.
    /// </summary>
    private bool readValueIntArray(int numValues, int bytesPerInt, bool notSigned) {
      if (bytesPerInt != 1 && bytesPerInt != 2 && bytesPerInt != 4) {
        return false;
      }
      for (int i = 0; i<numValues; i++) {
        if (byteIndex+4 > numBytes) {
          return false;
        }
        // Single bytes have no order to swap, so the reversal only applies to widths 2 and 4.
        if (kIsBigEndian && bytesPerInt > 1) {
          Array.Reverse(taskFile.fileBytes, byteIndex, bytesPerInt);
        }
        if (notSigned) {
          if (bytesPerInt == 4) {
            tokenIntArray[i] = BitConverter.ToInt32(taskFile.fileBytes, byteIndex);
          } else if (bytesPerInt == 2) {
            tokenIntArray[i] = BitConverter.ToUInt16(taskFile.fileBytes, byteIndex);
          } else {
            tokenIntArray[i] = taskFile.fileBytes[byteIndex];
          }
        } else {
          if (bytesPerInt == 4) {
            tokenIntArray[i] = BitConverter.ToInt32(taskFile.fileBytes, byteIndex);
          } else if (bytesPerInt == 2) {
            tokenIntArray[i] = BitConverter.ToInt16(taskFile.fileBytes, byteIndex);
          } else {
            tokenIntArray[i] = (sbyte) taskFile.fileBytes[byteIndex];
          }
        }
        byteIndex += bytesPerInt;
      }
      return true;
    } // readValueIntArray



    /// <summary>
    /// Reads numValues four-byte floats into tokenFloatArray.
    /// </summary>
    private bool readValueFloatArray(int numValues) {
      for (int i = 0; i<numValues; i++) {
        if (byteIndex+4 > numBytes) {
          return false;
        }
        if (kIsBigEndian) {
          Array.Reverse(taskFile.fileBytes, byteIndex, 4);
        }
        tokenFloatArray[i] = BitConverter.ToSingle(taskFile.fileBytes, byteIndex);
        byteIndex += 4;
      }
      return true;
    } // readValueFloatArray



    /// <summary>
    /// Reads a fixed-width string field. The text ends at the first zero byte or at the field
    /// width, whichever comes first, but the cursor always moves past the full width. For a 20-byte
    /// field holding 'abc' and then zeros, three bytes are converted and byteIndex grows by 20.
    /// makeUniversal is passed on to the converter.
    /// </summary>
    private bool readValueString(int numberOfBytes, bool makeUniversal) {
      int maxIndex = byteIndex+numberOfBytes;
      if (maxIndex > numBytes) {
        return false;
      }
      int realNumberOfBytes = 0;
      // The scan stays inside the field, so a field with no zero byte converts all numberOfBytes
      // bytes.
      while (realNumberOfBytes < numberOfBytes && taskFile.fileBytes[byteIndex+realNumberOfBytes] != 0) {
        realNumberOfBytes++;
      }
      tokenArray[0] = UniText.convertBytes_ShiftJIS_to_UTF8(taskFile.fileBytes, byteIndex, realNumberOfBytes, makeUniversal);
      byteIndex += numberOfBytes;
      return true;
    } // readValueString



    /// <summary>
    /// Picks the name to use for a texture file beside the model. If a file with the given name
    /// exists under taskFile.pathName, that name is returned. Otherwise the
    /// convert_Japanese_to_garbageASCII form is returned if a file with that name exists. Failing
    /// both, the given name comes back unchanged. It reads taskFile, so it only works before
    /// taskParseData disposes the file.
    /// </summary>
    private string findTextureName(string textureName) {
      if (!MyFile.fileExists(taskFile.pathName, textureName)) {
        string altName = UniText.convert_Japanese_to_garbageASCII(textureName);
        if (MyFile.fileExists(taskFile.pathName, altName)) {
          return altName;
        }
      }
      return textureName;
    } // findTextureName



    /// <summary>
    /// Accepts a texture name only when its fully resolved path lies under the model's folder, or
    /// under the current directory when filePath is empty. For example, 'tex.png' and 'sub/tex.png'
    /// pass, while '../tex.png' resolves to the parent folder and fails. Any exception during path
    /// resolution yields false, and the prefix comparison ignores case.
    /// </summary>
    private bool textureStaysInFolder(string textureName) {
      try {
        string baseDir = Path.GetFullPath(string.IsNullOrEmpty(taskModel.filePath) ? "." : taskModel.filePath);
        // The trailing separator makes the prefix test match whole folder names, so a folder
        // 'models2' is not taken to lie inside 'models'.
        baseDir = baseDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string fullPath = Path.GetFullPath(Path.Combine(baseDir, textureName));
        return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
      } catch (Exception) {
        return false;
      }
    } // textureStaysInFolder



    /// <summary>
    /// Runs as the load-complete callback from MyFile. Sections are parsed strictly in file order
    /// because each one's position is only known after the one before has been read. isOkay turns
    /// false on the first short read or out-of-range count and stops the guarded steps that follow.
    /// Whatever was already added to the model stays there. The cleanup after the parse block runs
    /// whether parsing succeeded, failed or was skipped for lack of a buffer.
    /// </summary>
    private void taskParseData() {
      if (taskFile != null && taskModel != null && taskFile.fileBytes != null && taskFile.fileNumBytes > 0) {
        numBytes = taskFile.fileNumBytes;
        byteIndex = 0;
        bool isOkay = true;
        // Field widths handed to the helpers as bytesPerInt: mesh indices, frame indices, bone
        // indices, and the two references inside each joint record.
        int usingBytesInMeshIndex  = 2;
        int usingBytesInIndexIndex = 2;
        int usingBytesInBoneIndex  = 2;
        int usingBytesInIKIndex    = 4;

        //*******
        //** header
        if (isOkay) {
            // Three header bytes and one float are read only to move the cursor; their values are
            // not used.
            if (!readValueInt8Array(1)) {
              isOkay = false;
            }
            if (!readValueInt8Array(1)) {
              isOkay = false;
            }
            if (!readValueInt8Array(1)) {
              isOkay = false;
          }
        }
        if (isOkay) {
          if (!readValueFloatArray(1)) {
            isOkay = false;
          }
        }
        if (isOkay) {
          // ignore 20 bytes
          byteIndex += 20;
          // Skipping past the end is caught here, since no reader checks these jumps.
          if (byteIndex > numBytes) {
            isOkay = false;
          }
        }
        if (isOkay) {
          // ignore 256 bytes
          byteIndex += 256;
          if (byteIndex > numBytes) {
            isOkay = false;
          }
        }

        //*******
        //** vertex locs
        int i, j;
        // Vertex count, capped at 100000000 so the largest allocation below, numLocs*4, stays at
        // 400000000 and fits in an int.
        int numLocs = 0;
        if (isOkay) {
          if (!readValueIntArray(1)) {
            isOkay = false;
          } else {
            numLocs = tokenIntArray[0];
          }
          if (numLocs < 0 || numLocs > 100000000) {
            isOkay = false;
          }
        }
        int finalMeshes = 0;
        MdlMesh finalMesh = null;
        if (isOkay) {
          // All vertices go into one mesh. finalMeshes is its index, and every group created later
          // points at it.
          finalMeshes = taskModel.addEmptyMesh();
          finalMesh = taskModel.meshArray[finalMeshes];
          finalMesh.locArray         = new float[numLocs*3];
          finalMesh.normalArray      = new float[numLocs*3];
          finalMesh.uvArray          = new float[numLocs*2];
          finalMesh.boneIndexArray   = new  int[numLocs*4];
          finalMesh.boneWeightArray  = new float[numLocs*4];
        }
        i = 0;
        // Each vertex record is 38 bytes: position and normal at 3 floats each, UV at 2 floats,
        // two 2-byte bone indices, a weight byte, and one more byte.
        while (isOkay && i<numLocs) {
          if (isOkay) {
            if (!readValueFloatArray(3)) {
              isOkay = false;
            } else {
              // Z is negated for positions, normals and bone joints alike, which mirrors the whole
              // model along one axis.
              finalMesh.locArray[finalMesh.numLocs++] = tokenFloatArray[0];
              finalMesh.locArray[finalMesh.numLocs++] = tokenFloatArray[1];
              finalMesh.locArray[finalMesh.numLocs++] = -tokenFloatArray[2];
            }
          }
          if (isOkay) {
            if (!readValueFloatArray(3)) {
              isOkay = false;
            } else {
              finalMesh.normalArray[finalMesh.numNormals++] = tokenFloatArray[0];
              finalMesh.normalArray[finalMesh.numNormals++] = tokenFloatArray[1];
              finalMesh.normalArray[finalMesh.numNormals++] = -tokenFloatArray[2];
            }
          }
          if (isOkay) {
            if (!readValueFloatArray(2)) {
              isOkay = false;
            } else {
              finalMesh.uvArray[finalMesh.numUVs++] = tokenFloatArray[0];
              // V is stored negated.
              finalMesh.uvArray[finalMesh.numUVs++] = -tokenFloatArray[1];
            }
          }
          if (isOkay) {
            if (!readValueIntArray(2, usingBytesInBoneIndex, true)) {
              isOkay = false;
            } else {
              // Each vertex gets four bone slots. The file supplies two; the last two are filled
              // with index 0 and weight 0.
              finalMesh.boneIndexArray[finalMesh.numBoneIndexes++] = tokenIntArray[0];
              finalMesh.boneIndexArray[finalMesh.numBoneIndexes++] = tokenIntArray[1];
              finalMesh.boneIndexArray[finalMesh.numBoneIndexes++] = 0;
              finalMesh.boneIndexArray[finalMesh.numBoneIndexes++] = 0;
              if (!readValueInt8Array(1)) {
                isOkay = false;
              }
              // The weight byte is a percentage for the first bone, and the second bone takes the
              // rest. For example, 70 gives weights 0.7 and 0.3.
              tokenFloatArray[0] = tokenIntArray[0] / 100.0f;
              if (isOkay) {
                finalMesh.boneWeightArray[finalMesh.numBoneWeights++] = tokenFloatArray[0];
                finalMesh.boneWeightArray[finalMesh.numBoneWeights++] = 1-tokenFloatArray[0];
                finalMesh.boneWeightArray[finalMesh.numBoneWeights++] = 0;
                finalMesh.boneWeightArray[finalMesh.numBoneWeights++] = 0;
              }
            }
          }
          // The last byte of each vertex is read and discarded.
          if (isOkay) {
            if (!readValueInt8Array(1)) {
              isOkay = false;
            }
          }
          i++;
        } // while

        //*******
        //** vertex indices
        int numIndices = 0;
        // Index count, capped the same way as the vertex count.
        if (isOkay) {
          if (!readValueIntArray(1)) {
            isOkay = false;
          } else {
            numIndices = tokenIntArray[0];
          }
          if (numIndices < 0 || numIndices > 100000000) {
            isOkay = false;
          }
        }
        int finalGroups = 0;
        MdlGroup finalGroup = null;
        if (isOkay) {
          // One group over the single mesh first receives every index; the material pass may
          // create further groups from it.
          finalGroups = taskModel.addEmptyGroup();
          finalGroup = taskModel.groupArray[finalGroups];
          finalGroup.meshIndex = finalMeshes;
        }
        if (isOkay) {
          finalGroup.indiceArray = new int[numIndices];
        }
        int numBundles = numIndices / 3;
        i = 0;
        // Whole triangles are stored in reverse order: third, second, first. Mirroring z flips
        // each triangle's winding, and reversing the indices restores it.
        while (isOkay && i<numBundles) {
          if (isOkay) {
            if (!readValueIntArray(3, usingBytesInMeshIndex, true)) {
              isOkay = false;
            } else {
              finalGroup.indiceArray[finalGroup.numIndices++] = tokenIntArray[2];
              finalGroup.indiceArray[finalGroup.numIndices++] = tokenIntArray[1];
              finalGroup.indiceArray[finalGroup.numIndices++] = tokenIntArray[0];
            }
          }
          i++;
        } // while
        // Indices left over when the count is not a multiple of three are stored in file order.
        // For 7 indices, two triangles are reversed and the seventh is copied as is.
        numIndices -= numBundles * 3;
        while (isOkay && numIndices > 0) {
          numIndices--;
          if (!readValueIntArray(1, usingBytesInMeshIndex, true)) {
            isOkay = false;
          } else {
            finalGroup.indiceArray[finalGroup.numIndices++] = tokenIntArray[0];
          }
        } // while

        //*******
        //** material list
        int materialFaceIndex = 0;
        // Material count, capped at 10000.
        int numMaterials = 0;
        if (isOkay) {
          if (!readValueIntArray(1)) {
            isOkay = false;
          } else {
            numMaterials = tokenIntArray[0];
          }
          if (numMaterials < 0 || numMaterials > 10000) {
            isOkay = false;
          }
        }
        i = 0;
        while (isOkay && i<numMaterials) {
          //
          //** 0 create a new material and mesh
          int finalMaterials = 0;
          MdlMaterial finalMaterial = null;
          // The first material created is attached to the initial group when that group's
          // materialIndex is still negative.
          if (isOkay) {
            finalMaterials = taskModel.addNewMaterial();
            if (finalGroup.materialIndex < 0) {
              finalGroup.materialIndex = finalMaterials;
            }
            finalMaterial = taskModel.materialArray[finalMaterials];
            // set default values
            finalMaterial.materialAmbient[0] = finalMaterial.materialAmbient[1] = finalMaterial.materialAmbient[2] = 0.5f;
            finalMaterial.materialDiffuse[0] = finalMaterial.materialDiffuse[1] = finalMaterial.materialDiffuse[2] = 0.5f;
            finalMaterial.materialSpecular[0] = finalMaterial.materialSpecular[1] = finalMaterial.materialSpecular[2] = 0.2f;
            finalMaterial.materialShininess = 12.0f;
          }
          //
          //** 1 color data
          if (isOkay) {
            if (!readValueFloatArray(4)) {
              isOkay = false;
            } else {
              finalMaterial.materialDiffuse[0] = tokenFloatArray[0];
              finalMaterial.materialDiffuse[1] = tokenFloatArray[1];
              finalMaterial.materialDiffuse[2] = tokenFloatArray[2];
              finalMaterial.materialAlpha = tokenFloatArray[3];
              // Alpha at or above 0.98 is snapped to exactly 1, so 0.985 becomes 1.0 and nearly
              // opaque materials are stored as fully opaque.
              if (finalMaterial.materialAlpha >= 0.98f) {
                finalMaterial.materialAlpha = 1.0f;
              }
            }
          }
          //
          //** 2 shininess
          if (isOkay) {
            if (!readValueFloatArray(1)) {
              isOkay = false;
            } else {
              finalMaterial.materialShininess = tokenFloatArray[0];
            }
          }
          //
          //** 3 specular
          if (isOkay) {
            if (!readValueFloatArray(3)) {
              isOkay = false;
            } else {
              finalMaterial.materialSpecular[0] = tokenFloatArray[0];
              finalMaterial.materialSpecular[1] = tokenFloatArray[1];
              finalMaterial.materialSpecular[2] = tokenFloatArray[2];
            }
          }
          //
          //** 4 ambient
          if (isOkay) {
            if (!readValueFloatArray(3)) {
              isOkay = false;
            } else {
              finalMaterial.materialAmbient[0] = tokenFloatArray[0];
              finalMaterial.materialAmbient[1] = tokenFloatArray[1];
              finalMaterial.materialAmbient[2] = tokenFloatArray[2];
            }
          }
          //
          //** 5 junk bytes
          if (isOkay) {
            if (!readValueInt8Array(1)) {
              isOkay = false;
            }
          }
          if (isOkay) {
            if (!readValueInt8Array(1)) {
              isOkay = false;
            }
          }
          // A zero specular color is raised to 0.01 per channel, and zero shininess is reset to
          // 12. These checks run even after a failed read in this material, because finalMaterial
          // already exists by then.
          if (finalMaterial.materialSpecular[0] == 0 && finalMaterial.materialSpecular[1] == 0 && finalMaterial.materialSpecular[2] == 0) {
            finalMaterial.materialSpecular[0] = finalMaterial.materialSpecular[1] = finalMaterial.materialSpecular[2] = 0.01f;
          }
          if (finalMaterial.materialShininess == 0) {
            finalMaterial.materialShininess = 12;
          }
          //
          //** 6 size of mesh
          if (isOkay) {
            if (!readValueIntArray(1)) {
              isOkay = false;
            } else {
              // The count read here is acted on only when the next material arrives.
              // materialFaceIndex holds the previous material's count. When it is nonzero, a new
              // group sharing the mesh is created, passed to splitIndices with that count, and
              // given this material. With counts 300 then 150, material 0 creates nothing and
              // stores 300; material 1 splits at 300 and stores 150.
              if (materialFaceIndex != 0) {
                // split off a new group that uses this material
                finalGroups = taskModel.addEmptyGroup();
                MdlGroup nextGroup = taskModel.groupArray[finalGroups];
                finalGroup.splitIndices(materialFaceIndex, nextGroup);
                nextGroup.meshIndex = finalGroup.meshIndex;
                nextGroup.materialIndex = finalMaterials;
                finalGroup = nextGroup;
              }
              materialFaceIndex = tokenIntArray[0];
            }
          }
          //
          //** 7 texture filename
          if (isOkay) {
            // A 20-byte name may hold two names joined by '*'. The part before becomes the diffuse
            // texture, and the part after becomes a background2D map with reflect -0.2. For
            // 'a.bmp*b.sph', j stops at 5, name1 is 'b.sph' and the diffuse name is 'a.bmp'.
            if (!readValueString(20, false)) {
              isOkay = false;
            } else if (tokenArray[0] != null && tokenArray[0].Length > 0) {
              string textureName = tokenArray[0];
              j = 0;
              while (j < textureName.Length && textureName[j] != '*') {
                j++;
              }
              if (j < textureName.Length) {
                string name1 = textureName.Substring(j+1, textureName.Length-j-1);
                name1 = findTextureName(name1);
                // Each candidate name is first matched against the files on disk. It is then
                // dropped if it would point outside the model's folder, and a dropped name leaves
                // that texture slot unset.
                if (textureStaysInFolder(name1)) {
                  finalMaterial.setTexture(MdlMaterial.MdlMapType.background2D, taskModel.filePath, name1);
                  finalMaterial.materialReflect = -0.2f;
                }
                textureName = textureName.Substring(0, j);
                textureName = findTextureName(textureName);
                if (textureStaysInFolder(textureName)) {
                  finalMaterial.setTexture(MdlMaterial.MdlMapType.diffuse, taskModel.filePath, textureName);
                }
              } else if (textureName.ToLower().EndsWith(".spa") || textureName.ToLower().EndsWith(".sph")) {
                textureName = findTextureName(textureName);
                if (textureStaysInFolder(textureName)) {
                  finalMaterial.setTexture(MdlMaterial.MdlMapType.background2D, taskModel.filePath, textureName);
                  finalMaterial.materialReflect = -0.2f;
                }
              } else {
                textureName = findTextureName(textureName);
                if (textureStaysInFolder(textureName)) {
                  finalMaterial.setTexture(MdlMaterial.MdlMapType.diffuse, taskModel.filePath, textureName);
                }
              }
            }
          }
          //
          //** 8 next material
          i++;
        } // while -- for each material

        //*******
        //** bones
        int numBones = 0;
        // Bone count is a 2-byte unsigned value, capped at 10000.
        if (isOkay) {
          if (!readValueIntArray(1, 2, true)) {
            isOkay = false;
          } else {
            numBones = tokenIntArray[0];
          }
          if (numBones < 0 || numBones > 10000) {
            isOkay = false;
          }
        }
        i = 0;
        while (isOkay && i<numBones) {
          MdlBone finalBone = null;
          if (isOkay) {
            // Bone names are the only strings here read with makeUniversal true, and addNewBone
            // receives the converted name.
            if (!readValueString(20, true)) {
              isOkay = false;
            }
            if (isOkay) {
              int boneNum = taskSkeleton.addNewBone(tokenArray[0]);
              finalBone = taskSkeleton.boneArray[boneNum];
            }
          }
          if (isOkay) {
            // Parent and connect indices are signed 2-byte values, so stored bytes FF FF arrive as
            // -1.
            if (!readValueIntArray(1, usingBytesInBoneIndex, false)) {
              isOkay = false;
            } else {
              finalBone.parentIndex = tokenIntArray[0];
            }
          }
          if (isOkay) {
            if (!readValueIntArray(1, usingBytesInBoneIndex, false)) {
              isOkay = false;
            } else {
              finalBone.connectIndex = tokenIntArray[0];
            }
          }
          // The bone type byte and the 2-byte value after it are read but not stored.
          if (isOkay) {
            if (!readValueInt8Array(1)) {
              isOkay = false;
            } else {
              int boneType = tokenIntArray[0];
            }
          }
          if (isOkay) {
            if (!readValueIntArray(1, usingBytesInBoneIndex, false)) {
              isOkay = false;
            }
          }
          if (isOkay) {
            if (!readValueFloatArray(3)) {
              isOkay = false;
            } else {
              finalBone.joint.x = tokenFloatArray[0];
              finalBone.joint.y = tokenFloatArray[1];
              finalBone.joint.z = -tokenFloatArray[2];
            }
          }
          i++;
        } // while

        //*******
        //** IK info
        int numIKArray = 0;
        // IK chain count, 2-byte unsigned, capped at 100000.
        if (isOkay) {
          if (!readValueIntArray(1, 2, true)) {
            isOkay = false;
          } else {
            numIKArray = tokenIntArray[0];
          }
          if (numIKArray < 0 || numIKArray > 100000) {
            isOkay = false;
          }
        }
        i = 0;
        while (isOkay && i<numIKArray) {
          MdlIK finalIK = null;
          if (isOkay) {
            if (!readValueIntArray(1, usingBytesInBoneIndex, true)) {
              isOkay = false;
            } else {
              // Both the IK bone and its target must lie in 0..numBones-1, or the whole parse
              // stops. The IK bone is read unsigned and the target signed, so a target of -1 also
              // fails.
              if (tokenIntArray[0] < 0 || tokenIntArray[0] >= numBones) {
                isOkay = false;
              } else {
                int ikNum = taskSkeleton.addNewIK(0);
                finalIK = taskSkeleton.ikArray[ikNum];
                finalIK.ikBone = tokenIntArray[0];
              }
            }
          }
          if (isOkay) {
            if (!readValueIntArray(1, usingBytesInBoneIndex, false)) {
              isOkay = false;
            } else {
              if (tokenIntArray[0] < 0 || tokenIntArray[0] >= numBones) {
                isOkay = false;
              } else {
                finalIK.targetBone = tokenIntArray[0];
              }
            }
          }
          int numLinks = 0;
          if (isOkay) {
            // The link count is one byte, from 0 to 255. It sizes the links array through
            // setNumberOfLinks before the link indices are read into it.
            if (!readValueIntArray(1, 1, true)) {
              isOkay = false;
            } else {
              numLinks = tokenIntArray[0];
              finalIK.setNumberOfLinks(numLinks);
            }
          }
          if (isOkay) {
            // The iteration count is a signed 2-byte value.
            if (!readValueInt16Array(1)) {
              isOkay = false;
            } else {
              finalIK.numIterations = tokenIntArray[0];
            }
          }
          if (isOkay) {
            if (!readValueFloatArray(1)) {
              isOkay = false;
            } else {
              finalIK.limitAngle = tokenFloatArray[0];
            }
          }
          j = 0;
          // Each link takes its bone index from the file and always starts with no angle limit.
          while (isOkay && j<numLinks) {
            if (!readValueIntArray(1, usingBytesInBoneIndex, false)) {
              isOkay = false;
            } else {
              finalIK.links[j].linkBone = tokenIntArray[0];
            }
            finalIK.links[j].isAngleLimit = false;
            j++;
          } // while

          i++;
        } // while

        //*******
        //** morph
        int numMorphs = 0;
        // Morph data is read only to move the cursor. Each morph has a 20-byte name, a 4-byte
        // entry count capped at 1000000, a type byte, and 16 bytes per entry.
        if (isOkay) {
          if (!readValueIntArray(1, 2, true)) {
            isOkay = false;
          } else {
            numMorphs = tokenIntArray[0];
          }
          if (numMorphs < 0 || numMorphs > 100000) {
            isOkay = false;
          }
        }
        i = 0;
        while (isOkay && i<numMorphs) {
          if (isOkay && !readValueString(20, false)) {
            isOkay = false;
          }
          int numMorphInfo = 0;
          if (isOkay) {
            if (!readValueIntArray(1)) {
              isOkay = false;
            } else {
              numMorphInfo = tokenIntArray[0];
            }
            if (numMorphInfo < 0 || numMorphInfo > 1000000) {
              isOkay = false;
            }
          }
          if (isOkay) {
            if (!readValueInt8Array(1)) {
              isOkay = false;
            } else {
              int morphType = tokenIntArray[0];
            }
          }
          j = 0;
          while (isOkay && j<numMorphInfo) {
            if (!readValueIntArray(1)) {
              isOkay = false;
            }
            if (!readValueFloatArray(3)) {
              isOkay = false;
            }
            j++;
          } // while
          i++;
        } // while

        //*******
        //** numFrames
        int numFrames = 0;
        // Three list sections follow, and none is stored. The first is a 1-byte count of 2-byte
        // values. The second is a 1-byte count of 50-byte names. The third is a 4-byte count of
        // 3-byte records, each a 2-byte bone index and one byte.
        if (isOkay) {
          if (!readValueIntArray(1, 1, true)) {
            isOkay = false;
          } else {
            numFrames = tokenIntArray[0];
          }
        }
        i = 0;
        while (isOkay && i<numFrames) {
          if (isOkay && !readValueIntArray(1, usingBytesInIndexIndex, true)) {
            isOkay = false;
          }
          i++;
        } // while

        //*******
        //** numFrameNames
        numFrames = 0;
        if (isOkay) {
          if (!readValueIntArray(1, 1, true)) {
            isOkay = false;
          } else {
            numFrames = tokenIntArray[0];
          }
        }
        // The name count is kept because the optional block below repeats one 50-byte name per
        // entry.
        int frameNameLength = numFrames;
        i = 0;
        while (isOkay && i<numFrames) {
          if (isOkay && !readValueString(50, false)) {
            isOkay = false;
          }
          i++;
        } // while

        //*******
        //** numFrames
        numFrames = 0;
        if (isOkay) {
          if (!readValueIntArray(1)) {
            isOkay = false;
          } else {
            numFrames = tokenIntArray[0];
          }
        }
        i = 0;
        while (isOkay && i<numFrames) {
          if (isOkay && !readValueIntArray(1, usingBytesInBoneIndex, true)) {
            isOkay = false;
          }
          if (isOkay && !readValueIntArray(1, 1, true)) {
            isOkay = false;
          }
          i++;
        } // while

        //*******
        //** physics and toon
        bool hasPhysics = false;
        // A nonzero flag byte means an extra block of names is present, and all of it is
        // discarded. The block holds a 20-byte and a 256-byte string, one 20-byte name per bone,
        // numMorphs-1 further 20-byte names, and one 50-byte name per frame name. With numMorphs
        // at 0 the morph loop bound is -1, so that loop reads nothing.
        if (isOkay) {
          if (!readValueInt8Array(1)) {
            isOkay = false;
          }
          if (tokenIntArray[0] != 0) {
            hasPhysics = true;
          }
        }
        if (hasPhysics) {
          if (!readValueString(20, false)) {
            isOkay = false;
          }
          if (!readValueString(256, false)) {
            isOkay = false;
          }
          if (isOkay) {
            i = 0;
            while (i<numBones) {
              if (!readValueString(20, false)) {
                isOkay = false;
                break;
              }
              i++;
            } // while
          }
          if (isOkay) {
            i = 0;
            while (i<numMorphs-1) {
              if (!readValueString(20, false)) {
                isOkay = false;
                break;
              }
              i++;
            } // while
          }
          if (isOkay) {
            i = 0;
            while (i<frameNameLength) {
              if (!readValueString(50, false)) {
                isOkay = false;
                break;
              }
              i++;
            } // while
          }
        } // if physics

        //*******
        //** toon texture filenames
        if (isOkay) {
          // Ten 100-byte names are skipped, 1000 bytes in all.
          i = 0;
          while (i<10) {
            if (!readValueString(100, false)) {
              isOkay = false;
              break;
            }
            i++;
          } // while
        }

        //*******
        //** rigid bodies
        int numRigidBodies = 0;
        // Rigid body count, capped at 1000000. Each skipped record is 83 bytes: a 20-byte name, a
        // 2-byte bone index, fields of 1, 2 and 1 bytes, three float triples, five single floats,
        // and a final byte.
        if (isOkay) {
          if (!readValueIntArray(1)) {
            isOkay = false;
          } else {
            numRigidBodies = tokenIntArray[0];
          }
          if (numRigidBodies < 0 || numRigidBodies > 1000000) {
            isOkay = false;
          }
        }
        i = 0;
        while (isOkay && i<numRigidBodies) {
          if (isOkay && !readValueString(20, false)) {
            isOkay = false;
          }
          if (!readValueIntArray(1, usingBytesInBoneIndex, false)) {
            isOkay = false;
          }
          if (!readValueIntArray(1, 1, true)) {
            isOkay = false;
          }
          if (!readValueInt16Array(1)) {
            isOkay = false;
          }
          if (!readValueInt8Array(1)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          if (!readValueFloatArray(1)) {
            isOkay = false;
          }
          if (!readValueFloatArray(1)) {
            isOkay = false;
          }
          if (!readValueFloatArray(1)) {
            isOkay = false;
          }
          if (!readValueFloatArray(1)) {
            isOkay = false;
          }
          if (!readValueFloatArray(1)) {
            isOkay = false;
          }
          if (!readValueInt8Array(1)) {
            isOkay = false;
          }
          i++;
        } // while

        //*******
        //** joints
        int numJoints = 0;
        // Joint count, capped at 1000000. Each skipped record is 124 bytes: a 20-byte name, two
        // signed 4-byte references, and eight float triples.
        if (isOkay) {
          if (!readValueIntArray(1)) {
            isOkay = false;
          } else {
            numJoints = tokenIntArray[0];
          }
          if (numJoints < 0 || numJoints > 1000000) {
            isOkay = false;
          }
        }
        i = 0;
        while (isOkay && i<numJoints) {
          if (isOkay && !readValueString(20, false)) {
            isOkay = false;
          }
          if (!readValueIntArray(1, usingBytesInIKIndex, false)) {
            isOkay = false;
          }
          if (!readValueIntArray(1, usingBytesInIKIndex, false)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          if (!readValueFloatArray(3)) {
            isOkay = false;
          }
          i++;
        } // while
      }

      // Release memory
      if (taskFile != null) {
        // The buffer is not needed once parsing ends, so the file is disposed here on every path;
        // findTextureName cannot be used after this point.
        taskFile.dispose();
        taskFile = null;
      }

      // Give the left and right breast bones their universal names
      int index = taskSkeleton.findBoneWithName("breast left", -1);
      if (index < 0) {
        index = taskSkeleton.findBoneContainingText("左胸", null, -1, true);
        if (index >= 0) {
          taskSkeleton.boneArray[index].name = "breast left";
        }
      }
      index = taskSkeleton.findBoneWithName("breast right", -1);
      if (index < 0) {
        index = taskSkeleton.findBoneContainingText("右胸", null, -1, true);
        if (index >= 0) {
          taskSkeleton.boneArray[index].name = "breast right";
        }
      }

      // Remove unneeded bones
      taskSkeleton.deleteDisposableBones(taskModel);
      taskSkeleton.deleteLeastUsedBones(taskModel);
      taskModel.boundsAreUpToDate = false;

      // Execute the callback on the main thread
      if (taskPostProcess != null) {
        MyTask.invokeTask(taskPostProcess);
        taskPostProcess = null;
      }
      isBusy = false;
      return;
    } // taskParseData



    /// <summary>
    /// Holds nothing to release; the loaded file is disposed by taskParseData.
    /// </summary>
    public void dispose() {

    } // dispose



    /// <summary>
    /// True from beginLoading until taskParseData finishes, so callers can poll it for completion.
    /// </summary>
    public bool getState() {
      return isBusy;
    } // getState


    /// <summary>
    /// Stores the callback and targets before starting the load, because taskParseData reads them
    /// when MyFile calls it. Callers should wait for getState to return false before starting
    /// another load, since these fields are shared with the running parse.
    /// </summary>
    public void beginLoading(Action postProcess, string pathName, string fileName, MdlModel theModel, MdlSkeleton theSkeleton) {
      isBusy = true;
      taskPostProcess   = postProcess;
      taskModel         = theModel;
      taskSkeleton      = theSkeleton;

      // get the file
      taskFile = new MyFile(pathName, fileName);
      if (taskFile == null) {
        if (taskPostProcess != null) {
          MyTask.invokeTask(taskPostProcess);
        }
        taskPostProcess = null;
        taskModel   = null;
        taskSkeleton = null;
        isBusy    = false;
        return;
      }

      // begin loading the file on a task so it doesn't lag the GUI while it loads
      taskFile.beginLoadingBinary(taskParseData);
    } // beginLoading

  } // class ImportPmd

} // namespace
