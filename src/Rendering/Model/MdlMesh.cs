/*
 * Holds one mesh's per-vertex data as flat arrays with a fixed stride per attribute. MdlGroup
 * entries in an MdlModel pick this mesh by meshIndex and list triangles as triples of vertex
 * indices into these arrays. Most methods rebuild the arrays and rewrite those group indices
 * together, so the two must stay in step. sortMesh folds separate per-attribute indices into one
 * shared index, while splitMesh, unionMesh, newExtractedMesh, makeSequentialVertices,
 * makeUniqueVertices and duplicateVertices reshape the vertex set. createNormals and
 * createTangents derive shading data from the triangles, and fileWrite and fileRead move
 * everything through tagged text.
 */
using System;
using Rendering.FileIO;
using Rendering.Mathe;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace Rendering.Model
{
public class MdlMesh {
	/// <summary>
	/// Integer tag codes, built from two-character strings by FileReader.tagToInt, that label each
	/// count and each array in a mesh block. fileWrite emits them and fileRead compares readTag
	/// against these same fields, so a file written here reads back only while both sides keep
	/// using this set.
	/// </summary>
	private static int kTagNumLocs = FileReader.tagToInt("nl");
	private static int kTagNumUVs = FileReader.tagToInt("nu");
	private static int kTagNumNormals = FileReader.tagToInt("nn");
	private static int kTagNumTangents = FileReader.tagToInt("nt");
	private static int kTagNumBoneIndexes = FileReader.tagToInt("nb");
	private static int kTagNumBoneWeights = FileReader.tagToInt("nw");
	private static int kTagNumSmooths = FileReader.tagToInt("ns");
	private static int kTagVerticeLocs = FileReader.tagToInt("vl");
	private static int kTagVerticeUVs = FileReader.tagToInt("vu");
	private static int kTagVerticeNormals = FileReader.tagToInt("vn");
	private static int kTagVerticeTangents = FileReader.tagToInt("vt");
	private static int kTagVerticeBoneIndexes = FileReader.tagToInt("vb");
	private static int kTagVerticeBoneWeights = FileReader.tagToInt("vw");
	private static int kTagVerticeSmooths = FileReader.tagToInt("vs");

	// buffer object stuff
	public const int kNullBuffer = 0;

	public string meshName; // the name of this mesh.
	public int boneIndex; // the ID of this mesh's bone.
	/// <summary>
	/// Per-vertex strides of the flat arrays: vertex n's data starts at n times the stride, so
	/// vertex 5 begins at float 15 of locArray, float 10 of uvArray and float 20 of tangentArray.
	/// Many loops below rely on the location and normal strides both being 3 and on tangent and
	/// bone strides all being 4.
	/// </summary>
	public const int kNumLoc = 3;
	public const int kNumUV = 2;
	public const int kNumNorm = 3;
	public const int kNumTan = 4;
	public const int kNumBoneI = 4;
	public const int kNumBoneW = 4;
	public const int kNumSmooth = 1;
	/// <summary>
	/// Only the constructor sets these flags in the code shown, and newCopy copies them across to
	/// the new mesh.
	/// </summary>
	public bool dynamicLocs, dynamicNormals, dynamicTangents, dynamicUVs;
	/// <summary>
	/// Within this class the buffer IDs are only reset to kNullBuffer, never filled in; newCopy
	/// does not copy them, so a copy starts with no buffers of its own.
	/// </summary>
	public int locBufferID;
	public int uvBufferID;
	public int normalBufferID;
	public int tangentBufferID;
	public int boneIndexBufferID;
	public int boneWeightBufferID;
	/// <summary>
	/// Every num* field counts array elements, not vertices: a 10-vertex mesh has numLocs 30,
	/// numUVs 20, numTangents 40 and numSmooths 10. The vertex count is therefore numLocs /
	/// kNumLoc, and the arrays may be longer than their counts.
	/// </summary>
	public int numLocs; // 3 floats per vertice location: x, y, z.
	public float[] locArray; // stores all vertice locations for this mesh: { x1, y1, z1, x2, y2, z2, ... xn, yn, zn }
	public int numUVs; //  2 floats per vertice UV: u, v.
	public float[] uvArray; // stores all vertice UVs for this mesh: { u1, v1, u2, v2, ... u3, v3 }
	public int numNormals; // 3 floats per vertice normal: nx, ny, nz
	public float[] normalArray; // stores all vertice normals for this mesh: { nx1, ny1, nz1, nx2, ny2, nz2, ... nxn, nyn, nzn }
	public int numTangents; // 4 floats per normal: tx1, ty1, tz1, tw1, ...
	public float[] tangentArray; // stores all normal tangents for this mesh: { tx1, ty1, tz1, tw1, tx2, ty2, tz2, tw2, ... txn, tyn, tzn, twn }
	public int numBoneIndexes; // always 4 ints per vertices
	public int[] boneIndexArray; // stores all the bone indexes used to manipulate this mesh: { b1, b2, b3, b4, b1, b2, b3, b4, ... bn, bn, bn, bn }
	public int numBoneWeights; // allways 4 floats per vertices
	public float[] boneWeightArray; // stores all the bone weights used to manipulate this mesh: { w1, w2, w3, w4, w1, w2, w3, w4, ... wn, wn, wn, wn }
	public int numSmooths; // one int per vertice
	public int[] smoothArray; // stores all the smooth groups for the normals of this vertice.
	/// <summary>
	/// Axis-aligned bounds filled by calculateBounds; they start at zero and stay stale until that
	/// method runs.
	/// </summary>
	public double minX, maxX, minY, maxY, minZ, maxZ;
	/// <summary>
	/// Cache flag for the bounds: calculateBounds sets it and skips work while it is true, and
	/// applyMatrix clears it after moving the vertices.
	/// </summary>
	public bool boundsAreUpToDate;
	/// <summary>
	/// Set by makeSequentialVertices so that a second call returns at once instead of expanding the
	/// vertices again.
	/// </summary>
	public bool sequentialVertices;
	/// <summary>
	/// invertUVs toggles this flag. splitMesh, unionMesh, newExtractedMesh, createTangents and
	/// fileWrite first call invertUVs when it is set, so they work on uninverted UVs and leave the
	/// mesh uninverted.
	/// </summary>
	public bool uvIsInverted; // if true, UVs are inverted (for DirectX).
	/// <summary>
	/// Set by setIndiceRange from the vertex count and copied by newCopy.
	/// </summary>
	public bool rangeIs32Bit;

	/// <summary>
	/// Starts an empty mesh in which every count is zero, every array is null and every buffer ID
	/// is kNullBuffer. The methods below test the num* counts rather than the arrays, so a fresh
	/// mesh reads as having no attributes at all.
	/// </summary>
	public MdlMesh() {
		meshName = null;
		boneIndex = 0;
		dynamicLocs = dynamicNormals = dynamicTangents = dynamicUVs = false;
		locBufferID = MdlMesh.kNullBuffer;
		uvBufferID = MdlMesh.kNullBuffer;
		normalBufferID = MdlMesh.kNullBuffer;
		tangentBufferID = MdlMesh.kNullBuffer;
		boneIndexBufferID = MdlMesh.kNullBuffer;
		boneWeightBufferID = MdlMesh.kNullBuffer;
		numLocs = 0;
		numUVs = 0;
		numNormals = 0;
		numTangents = 0;
		numBoneIndexes = 0;
		numBoneWeights = 0;
		numSmooths = 0;
		locArray = null;
		uvArray = null;
		normalArray = null;
		tangentArray = null;
		boneIndexArray = null;
		boneWeightArray = null;
		smoothArray = null;
		minX = minY = minZ = maxX = maxY = maxZ = 0.0;
		boundsAreUpToDate = false;
		sequentialVertices = false;
		uvIsInverted = false;
		rangeIs32Bit = false;
	}

	/// <summary>
	/// Returns a triangle's area from its three side lengths using Heron's formula, with p as the
	/// half perimeter. For sides 3, 4 and 5: p is 6, and the square root of 6 * 3 * 2 * 1 is 6.
	/// createNormals uses it to weight each face normal by the face's size.
	/// </summary>
	public static double areaOfTriangle(double lengthA, double lengthB, double lengthC) {
		double p = ((lengthA + lengthB + lengthC) / 2.0);
		return Math.Sqrt((p * (p - lengthA) * (p - lengthB) * (p - lengthC)));
	}

	/// <summary>
	/// Returns the mesh to the empty state by dropping every array and zeroing every count. It only
	/// resets the buffer IDs held here and makes no OpenGL call. boneIndex and the flags are left
	/// as they are.
	/// </summary>
	public void dispose() {
		meshName = null;
		locBufferID = MdlMesh.kNullBuffer;
		uvBufferID = MdlMesh.kNullBuffer;
		normalBufferID = MdlMesh.kNullBuffer;
		tangentBufferID = MdlMesh.kNullBuffer;
		boneIndexBufferID = MdlMesh.kNullBuffer;
		boneWeightBufferID = MdlMesh.kNullBuffer;
		if (locArray != null) {
			locArray = null;
		}
		if (uvArray != null) {
			uvArray = null;
		}
		if (normalArray != null) {
			normalArray = null;
		}
		if (tangentArray != null) {
			tangentArray = null;
		}
		if (boneIndexArray != null) {
			boneIndexArray = null;
		}
		if (boneWeightArray != null) {
			boneWeightArray = null;
		}
		if (smoothArray != null) {
			smoothArray = null;
		}
		numLocs = numUVs = numNormals = numTangents = numBoneIndexes = numBoneWeights = numSmooths = 0;
	}

	/// <summary>
	/// Builds an independent copy: each attribute array is newly allocated and filled element by
	/// element, so later edits to either mesh do not reach the other. Flags, bounds, name and
	/// boneIndex carry over, while the buffer IDs keep the constructor's kNullBuffer.
	/// </summary>
	public MdlMesh newCopy() {
		int i;
		MdlMesh newMesh = new MdlMesh();
		newMesh.meshName = meshName; // the name of this mesh.
		newMesh.boneIndex = boneIndex; // the ID of this mesh's bone.
		// An attribute whose count is zero stays null in the copy, even if this mesh still holds
		// an array for it. Only the first num* elements are copied, so any spare capacity beyond
		// the count is dropped.
		if (numLocs != 0) {
			newMesh.numLocs = numLocs;
			newMesh.locArray = new float[numLocs];
			for (i=0 ; i<numLocs ; i++) {
				newMesh.locArray[i] = locArray[i];
			}
		}
		if (numUVs != 0) {
			newMesh.numUVs = numUVs;
			newMesh.uvArray = new float[numUVs];
			for (i=0 ; i<numUVs ; i++) {
				newMesh.uvArray[i] = uvArray[i];;
			}
		}
		if (numNormals != 0) {
			newMesh.numNormals = numNormals;
			newMesh.normalArray = new float[numNormals];
			for (i=0 ; i<numNormals ; i++) {
				newMesh.normalArray[i] = normalArray[i];
			}
		}
		if (numTangents != 0) {
			newMesh.numTangents = numTangents;
			newMesh.tangentArray = new float[numTangents];
			for (i=0 ; i<numTangents ; i++) {
				newMesh.tangentArray[i] = tangentArray[i];
			}
		}
		if (numBoneIndexes != 0) {
			newMesh.numBoneIndexes = numBoneIndexes;
			newMesh.boneIndexArray = new int[numBoneIndexes];
			for (i=0 ; i<numBoneIndexes ; i++) {
				newMesh.boneIndexArray[i] = boneIndexArray[i];
			}
		}
		if (numBoneWeights != 0) {
			newMesh.numBoneWeights = numBoneWeights;
			newMesh.boneWeightArray = new float[numBoneWeights];
			for (i=0 ; i<numBoneWeights ; i++) {
				newMesh.boneWeightArray[i] = boneWeightArray[i];
			}
		}
		if (numSmooths != 0) {
			newMesh.numSmooths = numSmooths;
			newMesh.smoothArray = new int[numSmooths];
			for (i=0 ; i<numSmooths ; i++) {
				newMesh.smoothArray[i] = smoothArray[i];
			}
		}
		newMesh.dynamicLocs = dynamicLocs;
		newMesh.dynamicNormals = dynamicNormals;
		newMesh.dynamicTangents = dynamicTangents;
		newMesh.dynamicUVs = dynamicUVs;
		newMesh.minX = minX;
		newMesh.maxX = maxX;
		newMesh.minY = minY;
		newMesh.maxY = maxY;
		newMesh.minZ = minZ;
		newMesh.maxZ = maxZ;
		newMesh.boundsAreUpToDate = boundsAreUpToDate;
		newMesh.sequentialVertices = sequentialVertices;
		newMesh.uvIsInverted = uvIsInverted;
		newMesh.rangeIs32Bit = rangeIs32Bit;
		return(newMesh);
	}

	/// <summary>
	/// Decides whether indices into this mesh need 32 bits. numLocs counts floats, so the test is
	/// more than 65535 vertices: 65536 vertices give 196608 floats, which exceeds 196605 and sets
	/// the flag. An empty mesh leaves the flag as it was.
	/// </summary>
	public void setIndiceRange() {
		if (numLocs == 0) {
			return;
		}
		rangeIs32Bit = (numLocs > 65535 * 3) ? true : false; // >65535 for 32 bit
	}

	/// <summary>
	/// Compares every vertex with every later vertex, O(n squared). A later vertex matches when its
	/// location is within minDeltaLoc, its smoothing group is equal, its normal is within
	/// minDeltaNormal and its UV is within minDeltaUV. A match that is not already exact gets the
	/// earlier vertex's location, normal and UV copied onto it. No vertex is removed and no group
	/// index changes. The return value counts matching pairs, so one vertex close to several
	/// earlier ones is counted several times.
	/// </summary>
	public int mergeSimilarVertices(float minDeltaLoc, float minDeltaNormal, float minDeltaUV) {
		float deltaLoc, deltaNormal, deltaUV;
		float negDeltaLoc = -minDeltaLoc;
		float delta1, delta2, delta3;
		bool doMerge, doTotalMerge;
		int i1, i2, j1, j2, k1, k2;
		int mergeCount = 0;

		// The outer vertex's offsets advance together: i1 into locArray and normalArray (both
		// stride 3), i2 into uvArray and j1 into smoothArray.
		for (i1=0,i2=0,j1=0 ; i1<numLocs ; i1+=kNumLoc,i2+=kNumUV,j1+=kNumSmooth) {
			// The inner loop starts at the vertex after the outer one, so each pair is visited
			// once. j2, k1 and k2 are that vertex's location, UV and smoothing offsets.
			for (j2=i1+kNumLoc,k2=j1+1,k1=i2+kNumUV ; j2<numLocs ; j2+=kNumLoc,k2+=kNumSmooth,k1+=kNumUV) {
				doMerge = false;
				doTotalMerge = true;
				// Each axis is checked against the tolerance before the square root is computed,
				// so far-apart pairs are rejected cheaply. With minDeltaLoc 0.01, an x difference
				// of 0.02 fails here without any sqrt.
				delta1 = locArray[j2] - locArray[i1];
				if (delta1 <= minDeltaLoc && delta1 >= negDeltaLoc) {
					delta2 = locArray[j2 + 1] - locArray[i1 + 1];
					if (delta2 <= minDeltaLoc && delta2 >= negDeltaLoc) {
						delta3 = locArray[j2 + 2] - locArray[i1 + 2];
						if (delta3 <= minDeltaLoc && delta3 >= negDeltaLoc) {
							deltaLoc = (float) Math.Sqrt((double) (delta1 * delta1 + delta2 * delta2 + delta3 * delta3));
							if (deltaLoc <= minDeltaLoc) {
								doMerge = true;
								// A distance that is within tolerance but not zero marks the pair
								// as not identical, so the copy step below will make them equal.
								if (deltaLoc != 0.0f) {
									doTotalMerge = false;
								}
							}
						}
					}
				}
				if (doMerge) {
					// Different smoothing groups block the merge. When the groups match, or there
					// are none, the normals are checked instead using the same
					// per-axis-then-length test.
					if (numSmooths > 0 && smoothArray[k2] != smoothArray[j1]) {
						doMerge = false;
						// it must be in the same smoothing group
					} else if (numNormals > 0) {
						delta1 = normalArray[j2] - normalArray[i1];
						if (delta1 > minDeltaNormal || delta1 < -minDeltaNormal) {
							doMerge = false;
						} else {
							delta2 = normalArray[j2 + 1] - normalArray[i1 + 1];
							if (delta2 > minDeltaNormal || delta2 < -minDeltaNormal) {
								doMerge = false;
							} else {
								delta3 = normalArray[j2 + 2] - normalArray[i1 + 2];
								if (delta3 > minDeltaNormal || delta3 < -minDeltaNormal) {
									doMerge = false;
								} else {
									deltaNormal = (float) Math.Sqrt((double) (delta1 * delta1 + delta2 * delta2 + delta3 * delta3));
									if (deltaNormal > minDeltaNormal) {
										doMerge = false;
									} else {
										if (deltaNormal != 0.0f) {
											doTotalMerge = false;
										}
									}
								}
							}
						}
					}
					// UVs are tested last and only while the merge still stands, using a 2D
					// distance against minDeltaUV.
					if (doMerge && numUVs > 0) {
						delta1 = uvArray[k1] - uvArray[i2];
						if (delta1 > minDeltaUV || delta1 < -minDeltaUV) {
							doMerge = false;
						} else {
							delta2 = uvArray[k1 + 1] - uvArray[i2 + 1];
							if (delta2 > minDeltaUV || delta2 < -minDeltaUV) {
								doMerge = false;
							} else {
								deltaUV = (float) Math.Sqrt((double) (delta1 * delta1 + delta2 * delta2));
								if (deltaUV > minDeltaUV) {
									doMerge = false;
								}
								if (deltaUV != 0.0f) {
									doTotalMerge = false;
								}
							}
						}
					}
				}
				// Copying the earlier vertex's location, normal and UV makes the pair
				// bit-identical, so later exact comparisons, such as the == tests in sortMesh,
				// treat them as one vertex. Tangents, bone data and smoothing groups are not
				// touched.
				if (doMerge) {
					mergeCount++;
					if (!doTotalMerge) {
						locArray[j2] = locArray[i1];
						locArray[j2 + 1] = locArray[i1 + 1];
						locArray[j2 + 2] = locArray[i1 + 2];
						if (numNormals > 0) {
							normalArray[j2] = normalArray[i1];
							normalArray[j2 + 1] = normalArray[i1 + 1];
							normalArray[j2 + 2] = normalArray[i1 + 2];
						}
						if (numUVs > 0) {
							uvArray[k1] = uvArray[i2];
							uvArray[k1 + 1] = uvArray[i2 + 1];
						}
					}
				}
			}
		}
		return(mergeCount);
	}

	/// <summary>
	/// Turns groups that index locations, UVs and normals separately into groups with one shared
	/// indiceArray. It rebuilds the vertex arrays so that each distinct combination of location,
	/// UV, normal and smoothing group becomes exactly one vertex. forceSort also makes groups that
	/// already use indiceArray go through the rebuild. Existing arrays are replaced by trimmed
	/// copies, and the counts change to match.
	/// </summary>
	public void sortMesh(MdlModel theModel, int meshIndex, bool forceSort) {
		// strip out unused indices
		MdlGroup theGroup;
		int i;
		// First drops index arrays whose attribute this mesh does not have, so the checks below
		// only see indices that point at real data.
		for (i=0 ; i<theModel.numGroups ; i++) {
			theGroup = theModel.groupArray[i];
			if (theGroup.meshIndex == meshIndex) {
				if (numLocs == 0) {
					if (theGroup.indicesLocs != null) {
						theGroup.indicesLocs = null;
					}
				}
				if (numUVs == 0) {
					if (theGroup.indicesUVs != null) {
						theGroup.indicesUVs = null;
					}
				}
				if (numNormals == 0) {
					if (theGroup.indicesNormals != null) {
						theGroup.indicesNormals = null;
					}
				}
			}
		}

		// Is it faceted or smoothed?
		int j, i1;
		bool hasSeparateIndices = false;
		bool hasGroupIndices = false;
		bool facetedNormals = true;
		// Classifies this mesh's groups: whether any use indicesLocs, whether any use indiceArray,
		// and whether any carry UV or normal indices, which clears facetedNormals. The loop stops
		// at the first group with UV or normal indices, so the first two flags only reflect groups
		// up to that point.
		for (i=0 ; i<theModel.numGroups ; i++) {
			theGroup = theModel.groupArray[i];
			if (theGroup.meshIndex == meshIndex) {
				if (theGroup.indicesLocs != null) {
					hasSeparateIndices = true;
				}
				if (theGroup.indiceArray != null) {
					hasGroupIndices = true;
				}
				if (theGroup.indicesUVs != null || theGroup.indicesNormals != null) {
					facetedNormals = false; // smoothed normals can neither share indices nor in/out verts since the normals are transferred to the verts at this point.
					break;
				}
			}
		}

		// Without indicesLocs the vertices are already addressed by one shared index. Unless
		// forceSort is set and some group has indiceArray, there is nothing to rebuild.
		if (!hasSeparateIndices) { // the verts are already in triangle order.
			if (!forceSort || !hasGroupIndices) {
				// there are no UVs or Normals and verts are already in triangle order
				return;
			}
			// If facetedNormals, there are no more indices, so copy the indices to the new format.
			if (facetedNormals) {
				int ii;
				for (i=0 ; i<theModel.numGroups ; i++) {
					theGroup = theModel.groupArray[i];
					if (theGroup.meshIndex == meshIndex && theGroup.indiceArray != null) {
						theGroup.indicesLocs = new int[theGroup.numIndices];
						for (ii=0 ; ii<theGroup.numIndices ; ii++) {
							theGroup.indicesLocs[ii] = theGroup.indiceArray[ii];
						}
						if (numNormals != 0) {
							theGroup.indicesNormals = new int[theGroup.numIndices];
							for (ii=0 ; ii<theGroup.numIndices ; ii++) {
								theGroup.indicesNormals[ii] = theGroup.indiceArray[ii];
							}
						}
						if (numUVs != 0) {
							theGroup.indicesUVs = new int[theGroup.numIndices];
							for (ii=0 ; ii<theGroup.numIndices ; ii++) {
								theGroup.indicesUVs[ii] = theGroup.indiceArray[ii];
							}
						}
						theGroup.indiceArray = null;
					}
				}
			}
		}
		// Faceted data that is not forced only needs its location indices moved back into
		// indiceArray; no vertex is rebuilt.
		if (facetedNormals && !forceSort) {
			// convert back to old format.
			int ii;
			for (i=0 ; i<theModel.numGroups ; i++) {
				theGroup = theModel.groupArray[i];
				if (theGroup.meshIndex == meshIndex && theGroup.indicesLocs != null) {
					theGroup.indiceArray = new int[theGroup.numIndices];
					for (ii=0 ; ii<theGroup.numIndices ; ii++) {
						theGroup.indiceArray[ii] = theGroup.indicesLocs[ii];
					}
					theGroup.indicesLocs = null;
				}
			}
			return;
		}

		// sort the vertices into triangle order
		int maxVerts = numLocs / MdlMesh.kNumLoc * 9; // allow for every triangle to split
		float[] tempLocArray = new float[maxVerts * MdlMesh.kNumLoc];
		int numTempLocs = 0;
		float[] tempUVArray = null;
		if (numUVs > 0) {
			tempUVArray = new float[maxVerts * MdlMesh.kNumUV];
		}
		int numTempUVs = 0;
		float[] tempNormalArray = null;
		if (numNormals > 0) {
			tempNormalArray = new float[maxVerts * MdlMesh.kNumNorm];
		}
		int numTempNormals = 0;
		float[] tempTangentArray = null;
		if (numTangents > 0) {
			tempTangentArray = new float[maxVerts * MdlMesh.kNumTan];
		}
		int numTempTangents = 0;
		int[] tempBoneIndexArray = null;
		if (numBoneIndexes > 0) {
			tempBoneIndexArray = new int[maxVerts * MdlMesh.kNumBoneI];
		}
		int numTempBoneIndexes = 0;
		float[] tempBoneWeightArray = null;
		if (numBoneWeights > 0) {
			tempBoneWeightArray = new float[maxVerts * MdlMesh.kNumBoneW];
		}
		int numTempBoneWeights = 0;
		// The smoothing array is always allocated because its counter, numTempSmooths, also serves
		// as the count of new vertices and hands out each new vertex's index.
		int[] tempSmoothArray = new int[maxVerts * MdlMesh.kNumSmooth];
		int numTempSmooths = 0;

		for (i=0 ; i<theModel.numGroups ; i++) {
			theGroup = theModel.groupArray[i];
			if (theGroup.meshIndex == meshIndex && theGroup.indicesLocs != null) {
				int i2, k1, k2;
				// note that sorted indices can be larger or smaller than num locs
				int[] sortedIndices = new int[theGroup.numIndices * 2];
				int numSorted = 0;
				int[] sortedSmooths = null;
				if (theGroup.smoothGroupArray != null) {
					sortedSmooths = new int[theGroup.numIndices * 2];
				}
				// For each index, this searches every vertex already emitted for one with the same
				// location, UV, normal and smoothing group, all compared with exact equality. It
				// reuses that vertex if found and appends a new one otherwise.
				for (j=0 ; j<theGroup.numIndices ; j++) {
					k1 = theGroup.indicesLocs[j] * MdlMesh.kNumLoc;
					float x = locArray[k1];
					float y = locArray[k1 + 1];
					float z = locArray[k1 + 2];
					int foundIndice = -1;
					for (k2=0 ; k2<numTempLocs ; k2 += MdlMesh.kNumLoc) {
						if (tempLocArray[k2] == x && tempLocArray[k2 + 1] == y && tempLocArray[k2 + 2] == z) {
							// Turns the matching location offset k2 into the same vertex's UV
							// offset. For example, k2 9 is vertex 3, so i2 is 6. The normal offset
							// equals k2 because locations and normals share stride 3.
							i2 = k2 / MdlMesh.kNumLoc * MdlMesh.kNumUV;
							if (theGroup.indicesUVs != null) {
								k1 = theGroup.indicesUVs[j] * MdlMesh.kNumUV;
							}
							// A group without UV indices skips the UV comparison, and likewise for
							// normals on the next test.
							if (theGroup.indicesUVs == null || (tempUVArray[i2] == uvArray[k1] && tempUVArray[i2 + 1] == uvArray[k1 + 1])) {
								if (theGroup.indicesNormals != null) {
									k1 = theGroup.indicesNormals[j] * MdlMesh.kNumNorm;
								}
								if (theGroup.indicesNormals == null || (tempNormalArray[k2] == normalArray[k1] && tempNormalArray[k2 + 1] == normalArray[k1 + 1] && tempNormalArray[k2 + 2] == normalArray[k1 + 2])) {
									k1 = theGroup.indicesLocs[j];
									// The smoothing group comes from the mesh's per-vertex
									// smoothArray at the location index, otherwise from the
									// group's per-index array, otherwise 0. The new vertex below
									// is stamped with a value chosen the same way.
									int smoothGroup = 0;
									if (numSmooths != 0) {
										smoothGroup = smoothArray[k1];
									} else if (theGroup.smoothGroupArray != null) {
										smoothGroup = theGroup.smoothGroupArray[j];
									}
									if (tempSmoothArray[k2 / MdlMesh.kNumLoc] == smoothGroup) {
										foundIndice = k2 / MdlMesh.kNumLoc;
										break;
									}
								}
							}
						}
					}
					// Reuse: the triangle points at the existing vertex, and the group's smoothing
					// value is carried along in the same slot.
					if (foundIndice != -1) {
						if (sortedSmooths != null) {
							sortedSmooths[numSorted] = theGroup.smoothGroupArray[j];
						}
						sortedIndices[numSorted++] = foundIndice;
					} else {
						if (sortedSmooths != null) {
							sortedSmooths[numSorted] = theGroup.smoothGroupArray[j];
						}
						// numTempSmooths++ hands out the next vertex index and counts the new
						// vertex. The attributes below are then appended in matching order, so all
						// temp arrays stay aligned per vertex.
						sortedIndices[numSorted++] = numTempSmooths++;
						k1 = theGroup.indicesLocs[j] * MdlMesh.kNumLoc;
						tempLocArray[numTempLocs++] = locArray[k1];
						tempLocArray[numTempLocs++] = locArray[k1 + 1];
						tempLocArray[numTempLocs++] = locArray[k1 + 2];
						if (tempUVArray != null) {
							// Without UV indices, the UV is taken from the vertex the location
							// index names.
							if (theGroup.indicesUVs == null) {
								k1 = theGroup.indicesLocs[j] * MdlMesh.kNumUV;
							} else {
								k1 = theGroup.indicesUVs[j] * MdlMesh.kNumUV;
							}
							tempUVArray[numTempUVs++] = uvArray[k1];
							tempUVArray[numTempUVs++] = uvArray[k1 + 1];
						}
						if (tempNormalArray != null) {
							if (theGroup.indicesNormals == null) {
								k1 = theGroup.indicesLocs[j] * MdlMesh.kNumLoc;
							} else {
								k1 = theGroup.indicesNormals[j] * MdlMesh.kNumNorm;
							}
							tempNormalArray[numTempNormals++] = normalArray[k1];
							tempNormalArray[numTempNormals++] = normalArray[k1 + 1];
							tempNormalArray[numTempNormals++] = normalArray[k1 + 2];
						}
						// Tangents and bone data have no separate indices, so they always follow
						// the location index.
						if (tempTangentArray != null) {
							k1 = theGroup.indicesLocs[j] * MdlMesh.kNumTan;
							tempTangentArray[numTempTangents++] = tangentArray[k1];
							tempTangentArray[numTempTangents++] = tangentArray[k1 + 1];
							tempTangentArray[numTempTangents++] = tangentArray[k1 + 2];
							tempTangentArray[numTempTangents++] = tangentArray[k1 + 3];
						}
						if (tempBoneIndexArray != null) {
							k1 = theGroup.indicesLocs[j] * MdlMesh.kNumBoneI;
							tempBoneIndexArray[numTempBoneIndexes++] = boneIndexArray[k1];
							tempBoneIndexArray[numTempBoneIndexes++] = boneIndexArray[k1 + 1];
							tempBoneIndexArray[numTempBoneIndexes++] = boneIndexArray[k1 + 2];
							tempBoneIndexArray[numTempBoneIndexes++] = boneIndexArray[k1 + 3];
						}
						if (tempBoneWeightArray != null) {
							k1 = theGroup.indicesLocs[j] * MdlMesh.kNumBoneW;
							tempBoneWeightArray[numTempBoneWeights++] = boneWeightArray[k1];
							tempBoneWeightArray[numTempBoneWeights++] = boneWeightArray[k1 + 1];
							tempBoneWeightArray[numTempBoneWeights++] = boneWeightArray[k1 + 2];
							tempBoneWeightArray[numTempBoneWeights++] = boneWeightArray[k1 + 3];
						}
						// numTempSmooths was already advanced, so numTempSmooths - 1 is the vertex
						// just appended.
						k1 = theGroup.indicesLocs[j];
						if (numSmooths != 0) {
							tempSmoothArray[numTempSmooths - 1] = smoothArray[k1];
						} else if (theGroup.smoothGroupArray != null) {
							tempSmoothArray[numTempSmooths - 1] = theGroup.smoothGroupArray[j];
						} else {
							tempSmoothArray[numTempSmooths - 1] = 0;
						}
					}
				}
				// The separate index arrays are now replaced by sortedIndices, so the group is
				// left in the single-index form.
				if (theGroup.indicesLocs != null) {
					theGroup.indicesLocs = null;
				}
				if (theGroup.indicesUVs != null) {
					theGroup.indicesUVs = null;
				}
				if (theGroup.indicesNormals != null) {
					theGroup.indicesNormals = null;
				}
				theGroup.numIndices = numSorted;
				// The group's smoothing array is rebuilt to the new index count and order, so it
				// keeps one entry per index.
				if (sortedSmooths != null) {
					theGroup.smoothGroupArray = new int[numSorted];
					for (i1=0 ; i1<numSorted ; i1++) {
						theGroup.smoothGroupArray[i1] = sortedSmooths[i1];
					}
					sortedSmooths = null;
				}
				theGroup.indiceArray = new int[numSorted];
				for (i1=0 ; i1<numSorted ; i1++) {
					theGroup.indiceArray[i1] = sortedIndices[i1];
				}
				sortedIndices = null;
			}
		}
		// The temp arrays are trimmed into the mesh's own arrays. An attribute without a temp
		// array keeps its old array and count.
		locArray = new float[numTempLocs];
		for (i1=0 ; i1<numTempLocs ; i1++) {
			locArray[i1] = tempLocArray[i1];
		}
		numLocs = numTempLocs;
		tempLocArray = null;
		if (tempUVArray != null) {
			uvArray = new float[numTempUVs];
			for (i1=0 ; i1<numTempUVs ; i1++) {
				uvArray[i1] = tempUVArray[i1];
			}
			numUVs = numTempUVs;
			tempUVArray = null;
		}
		if (tempNormalArray != null) {
			normalArray = new float[numTempNormals];
			for (i1=0 ; i1<numTempNormals ; i1++) {
				normalArray[i1] = tempNormalArray[i1];
			}
			numNormals = numTempNormals;
			tempNormalArray = null;
		}
		if (tempTangentArray != null) {
			tangentArray = new float[numTempTangents];
			for (i1=0 ; i1<numTempTangents ; i1++) {
				tangentArray[i1] = tempTangentArray[i1];
			}
			numTangents = numTempTangents;
			tempTangentArray = null;
		}
		if (tempBoneIndexArray != null) {
			boneIndexArray = new int[numTempBoneIndexes];
			for (i1=0 ; i1<numTempBoneIndexes ; i1++) {
				boneIndexArray[i1] = tempBoneIndexArray[i1];
			}
			numBoneIndexes = numTempBoneIndexes;
			tempBoneIndexArray = null;
		}
		if (tempBoneWeightArray != null) {
			boneWeightArray = new float[numTempBoneWeights];
			for (i1=0 ; i1<numTempBoneWeights ; i1++) {
				boneWeightArray[i1] = tempBoneWeightArray[i1];
			}
			numBoneWeights = numTempBoneWeights;
			tempBoneWeightArray = null;
		}
		// smoothArray is only replaced when the mesh already had one; otherwise the per-vertex
		// groups were used only to tell vertices apart during the search.
		if (numSmooths != 0) {
			smoothArray = new int[numTempSmooths];
			for (i1=0 ; i1<numTempSmooths ; i1++) {
				smoothArray[i1] = tempSmoothArray[i1];
			}
			numSmooths = numTempSmooths;
		}
		tempSmoothArray = null;
	}

	/// <summary>
	/// Cuts this mesh in two by vertex index. A new mesh is inserted at meshIndex + 1, and a new
	/// group follows each group of this mesh that has indices. Vertices below newMeshFirstIndex
	/// stay here and the rest move to the new mesh. Each triangle goes to the side holding at least
	/// two of its vertices, and any vertex it needs from the other side is copied across and
	/// appended.
	/// </summary>
	public void splitMesh(MdlModel theModel, int meshIndex) {
		// Fewer than six vertices (18 floats) returns with nothing changed; a mesh of 5 vertices
		// has numLocs 15 and stops here.
		if (numLocs < MdlMesh.kNumLoc * 6) { // we need at least 2 triangles
			return;
		}

		// you should already have invalidated local buffers in OpenGL.
		if (uvIsInverted) {
			invertUVs();
		}

		// allocate a new mesh and add it.
		int newMeshIndex = meshIndex + 1;
		MdlMesh[] meshArray = new MdlMesh[theModel.numMeshes + 1];
		MdlMesh splitMesh = new MdlMesh();
		meshArray[newMeshIndex] = splitMesh;
		int i;
		for (i=0 ; i<newMeshIndex ; i++) {
			meshArray[i] = theModel.meshArray[i];
		}
		for (i=newMeshIndex ; i<theModel.numMeshes ; i++) {
			meshArray[i + 1] = theModel.meshArray[i];
		}
		theModel.meshArray = meshArray;
		theModel.numMeshes++;

		// renumber mesh indexes of groups after the one we are inserting
		for (i=0 ; i<theModel.numGroups ; i++) {
			if (theModel.groupArray[i].meshIndex >= newMeshIndex) {
				theModel.groupArray[i].meshIndex++;
			}
		}

		// calculate the first index of the new mesh
		int newMeshFirstIndex = numLocs / MdlMesh.kNumLoc / 2;

		// calculate the new indices for the mesh - newMeshFirstIndex means a different mesh
		int newMeshNumIndices = numLocs / MdlMesh.kNumLoc - newMeshFirstIndex;

		// allocate the new maps
		int[] thisMeshMap = new int[newMeshNumIndices];
		int[] newMeshMap = new int[newMeshFirstIndex];

		int numThisMeshMap = 0;
		int numNewMeshMap = 0;
		int mapI, inIndex, outIndex, i1;

		// process the geometry of each group
		for (i=0 ; i<theModel.numGroups ; i++) {
			MdlGroup thisGroup = theModel.groupArray[i];
			if (thisGroup.meshIndex == meshIndex && thisGroup.numIndices != 0) {
				// The new group is inserted right after the current one. Its meshIndex becomes
				// newMeshIndex before the loop moves on, so the loop skips it at slot i + 1.
				int newGroupIndex = i + 1;
				MdlGroup[] groupArray = new MdlGroup[theModel.numGroups + 1];
				MdlGroup newGroup = new MdlGroup();
				groupArray[newGroupIndex] = newGroup;
				int j;
				for (j=0 ; j<newGroupIndex ; j++) {
					groupArray[j] = theModel.groupArray[j];
				}
				for (j=newGroupIndex ; j<theModel.numGroups ; j++) {
					groupArray[j + 1] = theModel.groupArray[j];
				}
				theModel.groupArray = groupArray;
				theModel.numGroups++;

				int[] tempThisIndices2 = new int[thisGroup.numIndices];
				int[] tempNewIndices2 = new int[thisGroup.numIndices];
				int numThisIndices = 0;
				int numNewIndices = 0;
				int[] tempThisSmooths = null;
				int[] tempNewSmooths = null;
				if (thisGroup.smoothGroupArray != null) {
					tempThisSmooths = new int[thisGroup.numIndices];
					tempNewSmooths = new int[thisGroup.numIndices];
				}
				// Indices are read as triangles, three at a time, and numOld counts how many of
				// the three vertices lie in the lower half.
				for (inIndex=0 ; inIndex<thisGroup.numIndices ; inIndex+=3) {
					int numOld = 0;
					if (thisGroup.indiceArray[inIndex] < newMeshFirstIndex) {
						numOld++;
					}
					if (thisGroup.indiceArray[inIndex + 1] < newMeshFirstIndex) {
						numOld++;
					}
					if (thisGroup.indiceArray[inIndex + 2] < newMeshFirstIndex) {
						numOld++;
					}
					// Two or three lower-half vertices keep the triangle here. Its upper-half
					// vertices are renumbered to newMeshFirstIndex plus their map slot. With
					// newMeshFirstIndex 5, triangle (1, 2, 7) becomes (1, 2, 5) when 7 takes slot
					// 0.
					if (numOld > 1) {
						for (outIndex=inIndex ; outIndex<inIndex+3 ; outIndex++) {
							if (thisGroup.smoothGroupArray != null) {
								tempThisSmooths[numThisIndices] = thisGroup.smoothGroupArray[outIndex];
							}
							if (thisGroup.indiceArray[outIndex] < newMeshFirstIndex) {
								tempThisIndices2[numThisIndices++] = thisGroup.indiceArray[outIndex];
							} else {
								// go back and see if this indice is already mapped.
								mapI = numThisMeshMap;
								// A linear search reuses an existing map slot, so a vertex shared
								// by several kept triangles is copied only once.
								for (j=0 ; j<numThisMeshMap ; j++) {
									if (thisMeshMap[j] == thisGroup.indiceArray[outIndex]) {
										mapI = j;
										break;
									}
								}
								// if there is no mapping, add one.
								if (mapI == numThisMeshMap) {
									thisMeshMap[numThisMeshMap++] = thisGroup.indiceArray[outIndex];
								}
								tempThisIndices2[numThisIndices++] = newMeshFirstIndex + mapI;
							}
						}
					} else {
						for (outIndex=inIndex ; outIndex<inIndex+3 ; outIndex++) {
							if (thisGroup.smoothGroupArray != null) {
								tempNewSmooths[numNewIndices] = thisGroup.smoothGroupArray[outIndex];
							}
							if (thisGroup.indiceArray[outIndex] >= newMeshFirstIndex) {
								tempNewIndices2[numNewIndices++] = thisGroup.indiceArray[outIndex] - newMeshFirstIndex;
							} else {
								// go back and see if this indice is already mapped.
								mapI = numNewMeshMap;
								for (j=0 ; j<numNewMeshMap ; j++) {
									if (newMeshMap[j] == thisGroup.indiceArray[outIndex]) {
										mapI = j;
										break;
									}
								}
								// if there is no mapping, add one.
								if (mapI == numNewMeshMap) {
									newMeshMap[numNewMeshMap++] = thisGroup.indiceArray[outIndex];
								}
								tempNewIndices2[numNewIndices++] = newMeshNumIndices + mapI;
							}
						}
					}
				}
				// The current group keeps only its kept triangles, with its smoothing entries
				// trimmed to the same count.
				thisGroup.indiceArray = new int[numThisIndices];
				thisGroup.numIndices = numThisIndices;
				for (i1=0 ; i1<numThisIndices ; i1++) {
					thisGroup.indiceArray[i1] = tempThisIndices2[i1];
				}
				tempThisIndices2 = null;
				if (thisGroup.smoothGroupArray != null) {
					thisGroup.smoothGroupArray = new int[numThisIndices];
					for (i1=0 ; i1<numThisIndices ; i1++) {
						thisGroup.smoothGroupArray[i1] = tempThisSmooths[i1];
					}
					tempThisSmooths = null;
				}
				newGroup.indiceArray = new int[numNewIndices];
				newGroup.numIndices = numNewIndices;
				for (i1=0 ; i1<numNewIndices ; i1++) {
					newGroup.indiceArray[i1] = tempNewIndices2[i1];
				}
				tempNewIndices2 = null;
				if (thisGroup.smoothGroupArray != null) {
					newGroup.smoothGroupArray = new int[numNewIndices];
					for (i1=0 ; i1<numNewIndices ; i1++) {
						newGroup.smoothGroupArray[i1] = tempNewSmooths[i1];
					}
					tempNewSmooths = null;
				}
				// The new group takes the new mesh, the same material and, when named, the group
				// name with " (split)" appended.
				newGroup.meshIndex = newMeshIndex;
				newGroup.materialIndex = thisGroup.materialIndex;
				newGroup.materialName = thisGroup.materialName;
				newGroup.groupName = thisGroup.groupName;
				if (newGroup.groupName != null) {
					newGroup.groupName += " (split)";
				}
			}
		}

		// split verts and build new meshes
		float[] origMeshLocs = new float[(newMeshFirstIndex + numThisMeshMap) * 3];
		float[] newMeshLocs = new float[(newMeshNumIndices + numNewMeshMap) * 3];
		int vertI = newMeshFirstIndex * 3;
		for (i=0 ; i<vertI ; i++) {
			origMeshLocs[i] = locArray[i];
		}
		for (i=0 ; i<numThisMeshMap ; i++) {
			inIndex = thisMeshMap[i] * 3;
			origMeshLocs[vertI++] = locArray[inIndex];
			origMeshLocs[vertI++] = locArray[inIndex + 1];
			origMeshLocs[vertI++] = locArray[inIndex + 2];
		}

		vertI = 0;
		inIndex = newMeshFirstIndex * 3;
		// The new mesh receives everything from newMeshFirstIndex onward, then the lower-half
		// vertices listed in newMeshMap.
		while (inIndex < numLocs) {
			newMeshLocs[vertI++] = locArray[inIndex++];
		}
		for (i=0 ; i<numNewMeshMap ; i++) {
			inIndex = newMeshMap[i] * 3;
			newMeshLocs[vertI++] = locArray[inIndex];
			newMeshLocs[vertI++] = locArray[inIndex + 1];
			newMeshLocs[vertI++] = locArray[inIndex + 2];
		}

		float[] origMeshUVs = null;
		float[] newMeshUVs = null;
		if (numUVs > 0) {
			origMeshUVs = new float[(newMeshFirstIndex + numThisMeshMap) * 2];
			newMeshUVs = new float[(newMeshNumIndices + numNewMeshMap) * 2];
			vertI = newMeshFirstIndex * 2;
			for (i=0 ; i<vertI ; i++) {
				origMeshUVs[i] = uvArray[i];
			}
			for (i=0 ; i<numThisMeshMap ; i++) {
				inIndex = thisMeshMap[i] * 2;
				origMeshUVs[vertI++] = uvArray[inIndex];
				origMeshUVs[vertI++] = uvArray[inIndex + 1];
			}

			vertI = 0;
			inIndex = newMeshFirstIndex * 2;
			while (inIndex < numUVs) {
				newMeshUVs[vertI++] = uvArray[inIndex++];
			}
			for (i=0 ; i<numNewMeshMap ; i++) {
				inIndex = newMeshMap[i] * 2;
				newMeshUVs[vertI++] = uvArray[inIndex];
				newMeshUVs[vertI++] = uvArray[inIndex + 1];
			}
		}

		float[] origMeshNormals = null;
		float[] newMeshNormals = null;
		if (numNormals > 0) {
			origMeshNormals = new float[(newMeshFirstIndex + numThisMeshMap) * 3];
			newMeshNormals = new float[(newMeshNumIndices + numNewMeshMap) * 3];
			vertI = newMeshFirstIndex * 3;
			for (i=0 ; i<vertI ; i++) {
				origMeshNormals[i] = normalArray[i];
			}
			for (i=0 ; i<numThisMeshMap ; i++) {
				inIndex = thisMeshMap[i] * 3;
				origMeshNormals[vertI++] = normalArray[inIndex];
				origMeshNormals[vertI++] = normalArray[inIndex + 1];
				origMeshNormals[vertI++] = normalArray[inIndex + 2];
			}

			vertI = 0;
			inIndex = newMeshFirstIndex * 3;
			while (inIndex < numNormals) {
				newMeshNormals[vertI++] = normalArray[inIndex++];
			}
			for (i=0 ; i<numNewMeshMap ; i++) {
				inIndex = newMeshMap[i] * 3;
				newMeshNormals[vertI++] = normalArray[inIndex];
				newMeshNormals[vertI++] = normalArray[inIndex + 1];
				newMeshNormals[vertI++] = normalArray[inIndex + 2];
			}
		}

		int[] origMeshSmooths = null;
		int[] newMeshSmooths = null;
		if (numSmooths > 0) {
			origMeshSmooths = new int[newMeshFirstIndex + numThisMeshMap];
			newMeshSmooths = new int[newMeshNumIndices + numNewMeshMap];
			vertI = newMeshFirstIndex;
			for (i=0 ; i<vertI ; i++) {
				origMeshSmooths[i] = smoothArray[i];
			}
			for (i=0 ; i<numThisMeshMap ; i++) {
				inIndex = thisMeshMap[i];
				origMeshSmooths[vertI++] = smoothArray[inIndex];
			}

			vertI = 0;
			inIndex = newMeshFirstIndex;
			while (inIndex < numSmooths) {
				newMeshSmooths[vertI++] = smoothArray[inIndex++];
			}
			for (i=0 ; i<numNewMeshMap ; i++) {
				inIndex = newMeshMap[i];
				newMeshSmooths[vertI++] = smoothArray[inIndex];
			}
		}

		float[] origMeshTangents = null;
		float[] newMeshTangents = null;
		if (numTangents > 0) {
			origMeshTangents = new float[(newMeshFirstIndex + numThisMeshMap) * 4];
			newMeshTangents = new float[(newMeshNumIndices + numNewMeshMap) * 4];
			vertI = newMeshFirstIndex * 4;
			for (i=0 ; i<vertI ; i++) {
				origMeshTangents[i] = tangentArray[i];
			}
			for (i=0 ; i<numThisMeshMap ; i++) {
				inIndex = thisMeshMap[i] * 4;
				origMeshTangents[vertI++] = tangentArray[inIndex];
				origMeshTangents[vertI++] = tangentArray[inIndex + 1];
				origMeshTangents[vertI++] = tangentArray[inIndex + 2];
				origMeshTangents[vertI++] = tangentArray[inIndex + 3];
			}

			vertI = 0;
			inIndex = newMeshFirstIndex * 4;
			while (inIndex < numTangents) {
				newMeshTangents[vertI++] = tangentArray[inIndex++];
			}
			for (i=0 ; i<numNewMeshMap ; i++) {
				inIndex = newMeshMap[i] * 4;
				newMeshTangents[vertI++] = tangentArray[inIndex];
				newMeshTangents[vertI++] = tangentArray[inIndex + 1];
				newMeshTangents[vertI++] = tangentArray[inIndex + 2];
				newMeshTangents[vertI++] = tangentArray[inIndex + 3];
			}
		}

		int[] origMeshBoneIndexes = null;
		int[] newMeshBoneIndexes = null;
		if (numBoneIndexes > 0) {
			origMeshBoneIndexes = new int[(newMeshFirstIndex + numThisMeshMap) * 4];
			newMeshBoneIndexes = new int[(newMeshNumIndices + numNewMeshMap) * 4];
			vertI = newMeshFirstIndex * 4;
			for (i=0 ; i<vertI ; i++) {
				origMeshBoneIndexes[i] = boneIndexArray[i];
			}
			for (i=0 ; i<numThisMeshMap ; i++) {
				inIndex = thisMeshMap[i] * 4;
				origMeshBoneIndexes[vertI++] = boneIndexArray[inIndex];
				origMeshBoneIndexes[vertI++] = boneIndexArray[inIndex + 1];
				origMeshBoneIndexes[vertI++] = boneIndexArray[inIndex + 2];
				origMeshBoneIndexes[vertI++] = boneIndexArray[inIndex + 3];
			}

			vertI = 0;
			inIndex = newMeshFirstIndex * 4;
			while (inIndex < numBoneIndexes) {
				newMeshBoneIndexes[vertI++] = boneIndexArray[inIndex++];
			}
			for (i=0 ; i<numNewMeshMap ; i++) {
				inIndex = newMeshMap[i] * 4;
				newMeshBoneIndexes[vertI++] = boneIndexArray[inIndex];
				newMeshBoneIndexes[vertI++] = boneIndexArray[inIndex + 1];
				newMeshBoneIndexes[vertI++] = boneIndexArray[inIndex + 2];
				newMeshBoneIndexes[vertI++] = boneIndexArray[inIndex + 3];
			}
		}

		float[] origMeshBoneWeights = null;
		float[] newMeshBoneWeights = null;
		if (numBoneWeights > 0) {
			origMeshBoneWeights = new float[(newMeshFirstIndex + numThisMeshMap) * 4];
			newMeshBoneWeights = new float[(newMeshNumIndices + numNewMeshMap) * 4];
			vertI = newMeshFirstIndex * 4;
			for (i=0 ; i<vertI ; i++) {
				origMeshBoneWeights[i] = boneWeightArray[i];
			}
			for (i=0 ; i<numThisMeshMap ; i++) {
				inIndex = thisMeshMap[i] * 4;
				origMeshBoneWeights[vertI++] = boneWeightArray[inIndex];
				origMeshBoneWeights[vertI++] = boneWeightArray[inIndex + 1];
				origMeshBoneWeights[vertI++] = boneWeightArray[inIndex + 2];
				origMeshBoneWeights[vertI++] = boneWeightArray[inIndex + 3];
			}

			vertI = 0;
			inIndex = newMeshFirstIndex * 4;
			while (inIndex < numBoneWeights) {
				newMeshBoneWeights[vertI++] = boneWeightArray[inIndex++];
			}
			for (i=0 ; i<numNewMeshMap ; i++) {
				inIndex = newMeshMap[i] * 4;
				newMeshBoneWeights[vertI++] = boneWeightArray[inIndex];
				newMeshBoneWeights[vertI++] = boneWeightArray[inIndex + 1];
				newMeshBoneWeights[vertI++] = boneWeightArray[inIndex + 2];
				newMeshBoneWeights[vertI++] = boneWeightArray[inIndex + 3];
			}
		}
		
		// The original arrays are replaced and every count is recalculated from the two halves.
		// Each attribute is only split when this mesh had data for it, so the new mesh's missing
		// attributes stay empty.
		if (locArray != null) {
			locArray = null;
		}
		if (uvArray != null) {
			uvArray = null;
		}
		if (normalArray != null) {
			normalArray = null;
		}

		locArray = origMeshLocs;
		numLocs = (newMeshFirstIndex + numThisMeshMap) * 3;
		splitMesh.locArray = newMeshLocs;
		splitMesh.numLocs = (newMeshNumIndices + numNewMeshMap) * 3;
		if (numUVs > 0) {
			uvArray = origMeshUVs;
			numUVs = (newMeshFirstIndex + numThisMeshMap) * 2;
			splitMesh.uvArray = newMeshUVs;
			splitMesh.numUVs = (newMeshNumIndices + numNewMeshMap) * 2;
		}
		if (numNormals > 0) {
			normalArray = origMeshNormals;
			numNormals = (newMeshFirstIndex + numThisMeshMap) * 3;
			splitMesh.normalArray = newMeshNormals;
			splitMesh.numNormals = (newMeshNumIndices + numNewMeshMap) * 3;
		}
		if (numSmooths > 0) {
			smoothArray = origMeshSmooths;
			numSmooths = newMeshFirstIndex + numThisMeshMap;
			splitMesh.smoothArray = newMeshSmooths;
			splitMesh.numSmooths = newMeshNumIndices + numNewMeshMap;
		}
		if (numTangents > 0) {
			tangentArray = origMeshTangents;
			numTangents = (newMeshFirstIndex + numThisMeshMap) * 4;
			splitMesh.tangentArray = newMeshTangents;
			splitMesh.numTangents = (newMeshNumIndices + numNewMeshMap) * 4;
		}
		if (numBoneIndexes > 0) {
			boneIndexArray = origMeshBoneIndexes;
			numBoneIndexes = (newMeshFirstIndex + numThisMeshMap) * 4;
			splitMesh.boneIndexArray = newMeshBoneIndexes;
			splitMesh.numBoneIndexes = (newMeshNumIndices + numNewMeshMap) * 4;
		}
		if (numBoneWeights > 0) {
			boneWeightArray = origMeshBoneWeights;
			numBoneWeights = (newMeshFirstIndex + numThisMeshMap) * 4;
			splitMesh.boneWeightArray = newMeshBoneWeights;
			splitMesh.numBoneWeights = (newMeshNumIndices + numNewMeshMap) * 4;
		}
	}

	/// <summary>
	/// Appends target's vertex data after this mesh's vertices and leaves target's arrays as they
	/// were, apart from un-inverting its UVs. When only one side has an attribute, the other side's
	/// share is padded with zeros so every array keeps one entry per vertex. Group indices are not
	/// touched here; target's vertices start at vertex numOriginalLocs / 3.
	/// </summary>
	public void unionMesh(MdlMesh target) {
		// merge target mesh with this mesh under OpenGL 3.

		int numOldValues, numNewValues;
		int i;

		// Saved before the location step grows numLocs, because the padding for this mesh's own
		// vertices must be sized from the original count.
		int numOriginalLocs = numLocs;
		if (uvIsInverted) {
			invertUVs();
		}
		if (target.uvIsInverted) {
			target.invertUVs();
		}
		
		// locs
		numOldValues = numLocs;
		numNewValues = target.numLocs;
		// Locations are concatenated only when target has some; otherwise this mesh's array is
		// left as is.
		if (target.numLocs != 0) {
			float[] tempArray = new float[numOldValues + numNewValues];
			for (i=0 ; i<numOldValues ; i++) {
				tempArray[i] = locArray[i];
			}
			locArray = tempArray;
			tempArray = null;
			for (i=0 ; i<numNewValues ; i++) {
				locArray[numLocs + i] = target.locArray[i];
			}
			numLocs += target.numLocs;
		}

		// uvs
		numOldValues = numUVs;
		numNewValues = target.numUVs;
		// Padding sizes come from vertex counts. If this mesh has UVs and target has none but 4
		// vertices (numLocs 12), numNewValues becomes 8 zero floats.
		if (target.numUVs == 0 && numUVs != 0) {
			numNewValues = (target.numLocs / 3) * 2;
		} else if (numUVs == 0 && target.numUVs != 0) {
			numOldValues = (numOriginalLocs / 3) * 2;
		}
		// If neither mesh has UVs, nothing is allocated and the attribute stays absent.
		if (numOldValues != 0 || numNewValues != 0) {
			float[] tempArray = new float[numOldValues + numNewValues];
			if (numUVs != 0) {
				for (i=0 ; i<numOldValues ; i++) {
					tempArray[i] = uvArray[i];
				}
			} else {
				for (i=0 ; i<numOldValues ; i++) {
					tempArray[i] = 0.0f;
				}
			}
			// numUVs is set to the old part's size, so the appended values land right after it
			// before the final count is added.
			numUVs = numOldValues;
			uvArray = tempArray;
			tempArray = null;
			if (target.numUVs != 0) {
				for (i=0 ; i<numNewValues ; i++) {
					uvArray[numUVs + i] = target.uvArray[i];
				}
			} else {
				for (i=0 ; i<numNewValues ; i++) {
					uvArray[numUVs + i] = 0.0f;
				}
			}
			numUVs += numNewValues;
		}

		// normals
		numOldValues = numNormals;
		numNewValues = target.numNormals;
		if (target.numNormals == 0 && numNormals != 0) {
			// Normals share the location stride, so target's location count is already the padding
			// size.
			numNewValues = target.numLocs;
		} else if (numNormals == 0 && target.numNormals != 0) {
			numOldValues = (numOriginalLocs / 3) * 3;
		}
		if (numOldValues != 0 || numNewValues != 0) {
			float[] tempArray = new float[numOldValues + numNewValues];
			if (numNormals != 0) {
				for (i=0 ; i<numOldValues ; i++) {
					tempArray[i] = normalArray[i];
				}
			} else {
				for (i=0 ; i<numOldValues ; i++) {
					tempArray[i] = 0.0f;
				}
			}
			numNormals = numOldValues;
			normalArray = tempArray;
			tempArray = null;
			if (target.numNormals != 0) {
				for (i=0 ; i<numNewValues ; i++) {
					normalArray[numNormals + i] = target.normalArray[i];
				}
			} else {
				for (i=0 ; i<numNewValues ; i++) {
					normalArray[numNormals + i] = 0.0f;
				}
			}
			numNormals += numNewValues;
		}

		// tangents
		numOldValues = numTangents;
		numNewValues = target.numTangents;
		if (target.numTangents == 0 && numTangents != 0) {
			numNewValues = (target.numLocs / 3) * 4;
		} else if (numTangents == 0 && target.numTangents != 0) {
			numOldValues = (numOriginalLocs / 3) * 4;
		}
		if (numOldValues != 0 || numNewValues != 0) {
			float[] tempArray = new float[numOldValues + numNewValues];
			if (numTangents != 0) {
				for (i=0 ; i<numOldValues ; i++) {
					tempArray[i] = tangentArray[i];
				}
			} else {
				for (i=0 ; i<numOldValues ; i++) {
					tempArray[i] = 0.0f;
				}
			}
			numTangents = numOldValues;
			tangentArray = tempArray;
			tempArray = null;
			if (target.numTangents != 0) {
				for (i=0 ; i<numNewValues ; i++) {
					tangentArray[numTangents + i] = target.tangentArray[i];
				}
			} else {
				for (i=0 ; i<numNewValues ; i++) {
					tangentArray[numTangents + i] = 0.0f;
				}
			}
			numTangents += numNewValues;
		}

		// bone indexes
		numOldValues = numBoneIndexes;
		numNewValues = target.numBoneIndexes;
		if (target.numBoneIndexes == 0 && numBoneIndexes != 0) {
			numNewValues = (target.numLocs / 3) * 4;
		} else if (numBoneIndexes == 0 && target.numBoneIndexes != 0) {
			numOldValues = (numOriginalLocs / 3) * 4;
		}
		if (numOldValues != 0 || numNewValues != 0) {
			int[] tempArr = new int[numOldValues + numNewValues];
			if (numBoneIndexes != 0) {
				for (i=0 ; i<numOldValues ; i++) {
					tempArr[i] = boneIndexArray[i];
				}
			} else {
				for (i=0 ; i<numOldValues ; i++) {
					tempArr[i] = 0;
				}
			}
			numBoneIndexes = numOldValues;
			boneIndexArray = tempArr;
			tempArr = null;
			if (target.numBoneIndexes != 0) {
				for (i=0 ; i<numNewValues ; i++) {
					boneIndexArray[numBoneIndexes + i] = target.boneIndexArray[i];
				}
			} else {
				for (i=0 ; i<numNewValues ; i++) {
					boneIndexArray[numBoneIndexes + i] = 0;
				}
			}
			numBoneIndexes += numNewValues;
		}

		// bone weights
		numOldValues = numBoneWeights;
		numNewValues = target.numBoneWeights;
		if (target.numBoneWeights == 0 && numBoneWeights != 0) {
			numNewValues = (target.numLocs / 3) * 4;
		} else if (numBoneWeights == 0 && target.numBoneWeights != 0) {
			numOldValues = (numOriginalLocs / 3) * 4;
		}
		if (numOldValues != 0 || numNewValues != 0) {
			float[] tempArr = new float[numOldValues + numNewValues];
			if (numBoneWeights != 0) {
				for (i=0 ; i<numOldValues ; i++) {
					tempArr[i] = boneWeightArray[i];
				}
			} else {
				for (i=0 ; i<numOldValues ; i++) {
					tempArr[i] = 0.0f;
				}
			}
			numBoneWeights = numOldValues;
			boneWeightArray = tempArr;
			tempArr = null;
			if (target.numBoneWeights != 0) {
				for (i=0 ; i<numNewValues ; i++) {
					boneWeightArray[numBoneWeights + i] = target.boneWeightArray[i];
				}
			} else {
				for (i=0 ; i<numNewValues ; i++) {
					boneWeightArray[numBoneWeights + i] = 0.0f;
				}
			}
			numBoneWeights += numNewValues;
		}

		// smoothing groups
		numOldValues = numSmooths;
		numNewValues = target.numSmooths;
		if (target.numSmooths == 0 && numSmooths != 0) {
			numNewValues = (target.numLocs / 3);
		} else if (numSmooths == 0 && target.numSmooths != 0) {
			numOldValues = (numOriginalLocs / 3);
		}
		if (numOldValues != 0 || numNewValues != 0) {
			int[] tempArray = new int[numOldValues + numNewValues];
			if (numSmooths != 0) {
				for (i=0 ; i<numOldValues ; i++) {
					tempArray[i] = smoothArray[i];
				}
			} else {
				for (i=0 ; i<numOldValues ; i++) {
					tempArray[i] = 0;
				}
			}
			numSmooths = numOldValues;
			smoothArray = tempArray;
			tempArray = null;
			if (target.numSmooths != 0) {
				for (i=0 ; i<numNewValues ; i++) {
					smoothArray[numSmooths + i] = target.smoothArray[i];
				}
			} else {
				for (i=0 ; i<numNewValues ; i++) {
					smoothArray[numSmooths + i] = 0;
				}
			}
			numSmooths += numNewValues;
		}
	}

	/// <summary>
	/// Builds a new mesh holding only the vertices theGroup references, in ascending original index
	/// order. With createNewIndices, the group's indices are rewritten to the new numbering. This
	/// mesh's arrays stay as they were, apart from possible UV un-inversion.
	/// </summary>
	public MdlMesh newExtractedMesh(MdlGroup theGroup, bool createNewIndices) {
		// useful for descructively rendering translucent polys seperately
		int numOldIndices = numLocs / 3;
		int numExtractedIndices = 0;
		int i;

		// allocate and preset the new indices arrays.
		int[] oldToNewMap = new int[numOldIndices];
		int[] newToOldMap = new int[numOldIndices];
		for (i=0 ; i<numOldIndices ; i++) {
			oldToNewMap[i] = 0;
		}

		// batch the needed verts for the group.
		for (i=0 ; i<theGroup.numIndices ; i++) {
			oldToNewMap[theGroup.indiceArray[i]] = 1;
		}

		// map old indices to new indices
		for (i=0 ; i<numOldIndices ; i++) {
			if (oldToNewMap[i] != 0) {
				oldToNewMap[i] = numExtractedIndices;
				newToOldMap[numExtractedIndices++] = i;
			}
		}
		// A group with no indices yields null. This check comes before the UV inversion, so in
		// that case the mesh is left untouched.
		if (numExtractedIndices == 0) {
			// didn't find any indices for group.
			return(null);
		}

		if (uvIsInverted) {
			invertUVs();
		}

		// find the verts we need and add them to a new extraced mesh
		MdlMesh extractedMesh = new MdlMesh();

		extractedMesh.numLocs = numExtractedIndices * MdlMesh.kNumLoc;
		extractedMesh.locArray = new float[extractedMesh.numLocs];
		int vertI = 0;
		for (i=0 ; i<numExtractedIndices ; i++) {
			int oldI = newToOldMap[i] * MdlMesh.kNumLoc;
			extractedMesh.locArray[vertI++] = locArray[oldI];
			extractedMesh.locArray[vertI++] = locArray[oldI + 1];
			extractedMesh.locArray[vertI++] = locArray[oldI + 2];
		}

		if (numUVs != 0) {
			extractedMesh.numUVs = numExtractedIndices * MdlMesh.kNumUV;
			extractedMesh.uvArray = new float[extractedMesh.numUVs];
			vertI = 0;
			for (i=0 ; i<numExtractedIndices ; i++) {
				int oldI = newToOldMap[i] * MdlMesh.kNumUV;
				extractedMesh.uvArray[vertI++] = uvArray[oldI];
				extractedMesh.uvArray[vertI++] = uvArray[oldI + 1];
			}
		}

		if (numNormals != 0) {
			extractedMesh.numNormals = numExtractedIndices * MdlMesh.kNumNorm;
			extractedMesh.normalArray = new float[extractedMesh.numNormals];
			vertI = 0;
			for (i=0 ; i<numExtractedIndices ; i++) {
				int oldI = newToOldMap[i] * MdlMesh.kNumNorm;
				extractedMesh.normalArray[vertI++] = normalArray[oldI];
				extractedMesh.normalArray[vertI++] = normalArray[oldI + 1];
				extractedMesh.normalArray[vertI++] = normalArray[oldI + 2];
			}
		}

		if (numTangents != 0) {
			extractedMesh.numTangents = numExtractedIndices * MdlMesh.kNumTan;
			extractedMesh.tangentArray = new float[extractedMesh.numTangents];
			vertI = 0;
			for (i=0 ; i<numExtractedIndices ; i++) {
				int oldI = newToOldMap[i] * MdlMesh.kNumTan;
				extractedMesh.tangentArray[vertI++] = tangentArray[oldI];
				extractedMesh.tangentArray[vertI++] = tangentArray[oldI + 1];
				extractedMesh.tangentArray[vertI++] = tangentArray[oldI + 2];
				extractedMesh.tangentArray[vertI++] = tangentArray[oldI + 3];
			}
		}

		if (numBoneIndexes != 0) {
			extractedMesh.numBoneIndexes = numExtractedIndices * MdlMesh.kNumBoneI;
			extractedMesh.boneIndexArray = new int[extractedMesh.numBoneIndexes];
			vertI = 0;
			for (i=0 ; i<numExtractedIndices ; i++) {
				int oldI = newToOldMap[i] * MdlMesh.kNumBoneI;
				extractedMesh.boneIndexArray[vertI++] = boneIndexArray[oldI];
				extractedMesh.boneIndexArray[vertI++] = boneIndexArray[oldI + 1];
				extractedMesh.boneIndexArray[vertI++] = boneIndexArray[oldI + 2];
				extractedMesh.boneIndexArray[vertI++] = boneIndexArray[oldI + 3];
			}
		}

		if (numBoneWeights != 0) {
			extractedMesh.numBoneWeights = numExtractedIndices * MdlMesh.kNumBoneW;
			extractedMesh.boneWeightArray = new float[extractedMesh.numBoneWeights];
			vertI = 0;
			for (i=0 ; i<numExtractedIndices ; i++) {
				int oldI = newToOldMap[i] * MdlMesh.kNumBoneW;
				extractedMesh.boneWeightArray[vertI++] = boneWeightArray[oldI];
				extractedMesh.boneWeightArray[vertI++] = boneWeightArray[oldI + 1];
				extractedMesh.boneWeightArray[vertI++] = boneWeightArray[oldI + 2];
				extractedMesh.boneWeightArray[vertI++] = boneWeightArray[oldI + 3];
			}
		}

		if (numSmooths != 0) {
			extractedMesh.numSmooths = numExtractedIndices * MdlMesh.kNumSmooth;
			extractedMesh.smoothArray = new int[extractedMesh.numSmooths];
			vertI = 0;
			for (i=0 ; i<numExtractedIndices ; i++) {
				int oldI = newToOldMap[i] * MdlMesh.kNumSmooth;
				extractedMesh.smoothArray[vertI++] = smoothArray[oldI];
			}
		}

		// Without createNewIndices, the group keeps pointing at this mesh's numbering, and those
		// indices do not match the extracted mesh.
		if (createNewIndices) {
			for (i=0 ; i<theGroup.numIndices ; i++) {
				theGroup.indiceArray[i] = oldToNewMap[theGroup.indiceArray[i]];
			}
		}
		oldToNewMap = null;
		newToOldMap = null;
		return(extractedMesh);
	}

	/// <summary>
	/// Scans every vertex for the minimum and maximum on each axis. When the cache is valid or the
	/// mesh is empty, it returns at once, leaving the bounds as they were.
	/// </summary>
	public void calculateBounds() {
		if (boundsAreUpToDate || numLocs == 0) {
			return;
		}

		boundsAreUpToDate = true;

		// The first vertex seeds all six extremes, so the loop starts at the second vertex.
		float minimumX = locArray[0];
		float maximumX = locArray[0];
		float minimumY = locArray[1];
		float maximumY = locArray[1];
		float minimumZ = locArray[2];
		float maximumZ = locArray[2];
		for (int i=MdlMesh.kNumLoc ; i<numLocs ; i+=MdlMesh.kNumLoc) {
			if (locArray[i] < minimumX) {
				minimumX = locArray[i];
			}
			if (locArray[i] > maximumX) {
				maximumX = locArray[i];
			}
			if (locArray[i + 1] < minimumY) {
				minimumY = locArray[i + 1];
			}
			if (locArray[i + 1] > maximumY) {
				maximumY = locArray[i + 1];
			}
			if (locArray[i + 2] < minimumZ) {
				minimumZ = locArray[i + 2];
			}
			if (locArray[i + 2] > maximumZ) {
				maximumZ = locArray[i + 2];
			}
		}

		minX = minimumX;
		maxX = maximumX;
		minY = minimumY;
		maxY = maximumY;
		minZ = minimumZ;
		maxZ = maximumZ;
	}

	/// <summary>
	/// Transforms locations by a 4x4 matrix laid out column by column, with translation in elements
	/// 12, 13 and 14. With transformNormals, it also transforms normals and tangents by the 3x3
	/// normal matrix from createNormalMatrix. The results are not renormalized, and tangent w, the
	/// handedness sign, is left unchanged.
	/// </summary>
	public void applyMatrix(MathMat4 theMatrix, bool transformNormals) {
		MathMat3 normalMatrix;
		int i;
		double x, y, z;
		if (transformNormals) {
			// The normal matrix is built only when there are normals or tangents to apply it to.
			if (numNormals > 0 || numTangents > 0) {
				normalMatrix = new MathMat3();
				theMatrix.createNormalMatrix(normalMatrix);
				for (i=0 ; i<numNormals ; i+=MdlMesh.kNumNorm) {
					x = normalArray[i];
					y = normalArray[i + 1];
					z = normalArray[i + 2];
					normalArray[i] = (float)(normalMatrix.matrix[0] * x + normalMatrix.matrix[3] * y + normalMatrix.matrix[6] * z);
					normalArray[i + 1] = (float)(normalMatrix.matrix[1] * x + normalMatrix.matrix[4] * y + normalMatrix.matrix[7] * z);
					normalArray[i + 2] = (float)(normalMatrix.matrix[2] * x + normalMatrix.matrix[5] * y + normalMatrix.matrix[8] * z);
				}
				for (i=0 ; i<numTangents ; i+=MdlMesh.kNumTan) {
					x = tangentArray[i];
					y = tangentArray[i + 1];
					z = tangentArray[i + 2];
					tangentArray[i] = (float)(normalMatrix.matrix[0] * x + normalMatrix.matrix[3] * y + normalMatrix.matrix[6] * z);
					tangentArray[i + 1] = (float)(normalMatrix.matrix[1] * x + normalMatrix.matrix[4] * y + normalMatrix.matrix[7] * z);
					tangentArray[i + 2] = (float)(normalMatrix.matrix[2] * x + normalMatrix.matrix[5] * y + normalMatrix.matrix[8] * z);
				}
			}
		}
		for (i=0 ; i<numLocs ; i+=MdlMesh.kNumLoc) {
			x = locArray[i];
			y = locArray[i + 1];
			z = locArray[i + 2];
			locArray[i] = (float)(theMatrix.matrix[0] * x + theMatrix.matrix[4] * y + theMatrix.matrix[8] * z + theMatrix.matrix[12]);
			locArray[i + 1] = (float)(theMatrix.matrix[1] * x + theMatrix.matrix[5] * y + theMatrix.matrix[9] * z + theMatrix.matrix[13]);
			locArray[i + 2] = (float)(theMatrix.matrix[2] * x + theMatrix.matrix[6] * y + theMatrix.matrix[10] * z + theMatrix.matrix[14]);
		}
		// Vertices have moved, so the cached bounds are marked stale for the next calculateBounds.
		boundsAreUpToDate = false;
	}

	/// <summary>
	/// Moves per-index smoothing groups from this mesh's groups into a per-vertex smoothArray, then
	/// drops the groups' own arrays. Vertices that no listed index touches keep -1. A vertex
	/// reached through several indices keeps the value from the last one written. When no group has
	/// smoothing data, it returns and any existing smoothArray stays.
	/// </summary>
	public void transferSmoothingGroups(MdlModel theModel, int meshIndex) {
		if (numLocs == 0) {
			return;
		}
		bool hasSmoothGroups = false;
		int i;
		for (i=0 ; i<theModel.numGroups ; i++) {
			MdlGroup theGroup = theModel.groupArray[i];
			if (theGroup.meshIndex == meshIndex && theGroup.smoothGroupArray != null) {
				hasSmoothGroups = true;
				break;
			}
		}
		if (!hasSmoothGroups) {
			return;
		}

		numSmooths = numLocs / MdlMesh.kNumLoc;
		smoothArray = new int[numSmooths];
		for (i=0 ; i<numSmooths ; i++) {
			smoothArray[i] = -1;
		}
		for (i=0 ; i<theModel.numGroups ; i++) {
			MdlGroup theGroup = theModel.groupArray[i];
			if (theGroup.meshIndex == meshIndex && theGroup.smoothGroupArray != null) {
				for (int i1=0 ; i1<theGroup.numIndices ; i1++) {
					int i2 = theGroup.indiceArray[i1];
					smoothArray[i2] = theGroup.smoothGroupArray[i1];
				}
				theGroup.smoothGroupArray = null;
			}
		}
	}

	/// <summary>
	/// Scales each normal to unit length; a zero-length normal is left as zeros to avoid dividing
	/// by zero.
	/// </summary>
	public void normalizeNormals() {
		for (int i=0 ; i<numNormals ; i+=MdlMesh.kNumNorm) {
			double lengthSquared = normalArray[i] * normalArray[i] + normalArray[i + 1] * normalArray[i + 1] + normalArray[i + 2] * normalArray[i + 2];
			double length = Math.Sqrt(lengthSquared);
			if (length != 0.0) {
				float lengthRecip = (float) (1.0 / length);
				normalArray[i] *= lengthRecip;
				normalArray[i + 1] *= lengthRecip;
				normalArray[i + 2] *= lengthRecip;
			}
		}
	}

	/// <summary>
	/// Rebuilds one normal per vertex from the triangles. Each vertex sums its faces' unit normals,
	/// each weighted by face area times the corner angle at that vertex. Vertices that nearly share
	/// a position and smoothing group are then combined when their directions agree, and the result
	/// is normalized. smoothingThreshold is compared with the cosine between two normals.
	/// </summary>
	public void createNormals(MdlModel theModel, int meshIndex, float smoothingThreshold) {
		if (numLocs == 0) {
			return;
		}

		// Per-index smoothing groups become per-vertex ones first, because the averaging step
		// below reads smoothArray by vertex.
		transferSmoothingGroups(theModel, meshIndex);

		// Normals are allocated at the location count because both use stride 3; existing normals
		// are overwritten with zeros either way.
		if (numNormals == 0) {
			numNormals = numLocs;
			normalArray = new float[numNormals];
		}
		int i, i1, i2;
		for (i=0 ; i<numNormals ; i++) {
			normalArray[i] = 0.0f;
		}

		for (i=0 ; i<theModel.numGroups ; i++) {
			MdlGroup theGroup = theModel.groupArray[i];
			if (theGroup.meshIndex == meshIndex) {
				for (i1=0 ; i1<theGroup.numIndices ; i1+=3) {
					int k1 = theGroup.indiceArray[i1] * MdlMesh.kNumLoc;
					int k2 = theGroup.indiceArray[i1 + 1] * MdlMesh.kNumLoc;
					int k3 = theGroup.indiceArray[i1 + 2] * MdlMesh.kNumLoc;

					// calculate the normal vector of the triangle
					float k12X = locArray[k2] - locArray[k1];
					float k12Y = locArray[k2 + 1] - locArray[k1 + 1];
					float k12Z = locArray[k2 + 2] - locArray[k1 + 2];
					float k13X = locArray[k3] - locArray[k1];
					float k13Y = locArray[k3 + 1] - locArray[k1 + 1];
					float k13Z = locArray[k3 + 2] - locArray[k1 + 2];
					float normalX = k12Y * k13Z - k12Z * k13Y;
					float normalY = k12Z * k13X - k12X * k13Z;
					float normalZ = k12X * k13Y - k12Y * k13X;
					double normalSquared = normalX * normalX + normalY * normalY + normalZ * normalZ;
					double normalLength = Math.Sqrt(normalSquared);
					if (normalLength != 0.0) {
						float normalRecip = (float) (1.0 / normalLength);
						normalX *= normalRecip;
						normalY *= normalRecip;
						normalZ *= normalRecip;

						// weight the normal by area
						float k23X = locArray[k3] - locArray[k2];
						float k23Y = locArray[k3 + 1] - locArray[k2 + 1];
						float k23Z = locArray[k3 + 2] - locArray[k2 + 2];
						// Area weight from Heron's formula; the example triangle has sides 1, 1
						// and the square root of 2, giving an area of 0.5.
						float weight = (float) MdlMesh.areaOfTriangle(
							Math.Sqrt(k12X * k12X + k12Y * k12Y + k12Z * k12Z), 
							Math.Sqrt(k13X * k13X + k13Y * k13Y + k13Z * k13Z), 
							Math.Sqrt(k23X * k23X + k23Y * k23Y + k23Z * k23Z));
						normalX *= weight;
						normalY *= weight;
						normalZ *= weight;

						// weight by angle
						double recipLength12 = 1.0 / Math.Sqrt(k12X * k12X + k12Y * k12Y + k12Z * k12Z);
						double recipLength13 = 1.0 / Math.Sqrt(k13X * k13X + k13Y * k13Y + k13Z * k13Z);
						weight = (float)Math.Acos(recipLength12 * recipLength13 * (k12X * k13X + k12Y * k13Y + k12Z * k13Z));
						normalArray[k1] += normalX * weight;
						normalArray[k1 + 1] += normalY * weight;
						normalArray[k1 + 2] += normalZ * weight;

						// weight by angle
						k12X = locArray[k3] - locArray[k2];
						k12Y = locArray[k3 + 1] - locArray[k2 + 1];
						k12Z = locArray[k3 + 2] - locArray[k2 + 2];
						k13X = locArray[k1] - locArray[k2];
						k13Y = locArray[k1 + 1] - locArray[k2 + 1];
						k13Z = locArray[k1 + 2] - locArray[k2 + 2];
						recipLength12 = 1.0 / Math.Sqrt(k12X * k12X + k12Y * k12Y + k12Z * k12Z);
						recipLength13 = 1.0 / Math.Sqrt(k13X * k13X + k13Y * k13Y + k13Z * k13Z);
						weight = (float)Math.Acos(recipLength12 * recipLength13 * (k12X * k13X + k12Y * k13Y + k12Z * k13Z));
						normalArray[k2] += normalX * weight;
						normalArray[k2 + 1] += normalY * weight;
						normalArray[k2 + 2] += normalZ * weight;

						// weight by angle
						k12X = locArray[k1] - locArray[k3];
						k12Y = locArray[k1 + 1] - locArray[k3 + 1];
						k12Z = locArray[k1 + 2] - locArray[k3 + 2];
						k13X = locArray[k2] - locArray[k3];
						k13Y = locArray[k2 + 1] - locArray[k3 + 1];
						k13Z = locArray[k2 + 2] - locArray[k3 + 2];
						recipLength12 = 1.0 / Math.Sqrt(k12X * k12X + k12Y * k12Y + k12Z * k12Z);
						recipLength13 = 1.0 / Math.Sqrt(k13X * k13X + k13Y * k13Y + k13Z * k13Z);
						weight = (float)Math.Acos(recipLength12 * recipLength13 * (k12X * k13X + k12Y * k13Y + k12Z * k13Z));
						normalArray[k3] += normalX * weight;
						normalArray[k3 + 1] += normalY * weight;
						normalArray[k3 + 2] += normalZ * weight;
					} else {
						normalArray[k1] += normalX;
						normalArray[k1 + 1] += normalY;
						normalArray[k1 + 2] += normalZ;
						normalArray[k2] += normalX;
						normalArray[k2 + 1] += normalY;
						normalArray[k2 + 2] += normalZ;
						normalArray[k3] += normalX;
						normalArray[k3 + 1] += normalY;
						normalArray[k3 + 2] += normalZ;
					}
				}
			}
		}

		// average normals
		if (numSmooths != 0) {
			int i3;
			int[] normalMap = new int[numSmooths];
			for (i3=0 ; i3<numSmooths ; i3++) {
				normalMap[i3] = -1;
			}
			// i3 is the float offset of vertex i1, valid for both locArray and normalArray since
			// both use stride 3.
			i3 = 0;
			for (i1=0 ; i1<numSmooths ; i1++) {
				if (normalMap[i1] >= 0) {
					normalArray[i3] = normalArray[normalMap[i1]];
					normalArray[i3 + 1] = normalArray[normalMap[i1] + 1];
					normalArray[i3 + 2] = normalArray[normalMap[i1] + 2];
				} else if (smoothArray[i1] != 0) {
					float locX = locArray[i3];
					float locY = locArray[i3 + 1];
					float locZ = locArray[i3 + 2];
					int k2 = i3 + MdlMesh.kNumNorm;
					for (i2=i1+1 ; i2<numSmooths ; i2++) {
						if (
							locX - locArray[k2] < 0.002f && locArray[k2] - locX < 0.002f && 
							locY - locArray[k2 + 1] < 0.002f && locArray[k2 + 1] - locY < 0.002f && 
							locZ - locArray[k2 + 2] < 0.002f && locArray[k2 + 2] - locZ < 0.002f && 
							smoothArray[i1] == smoothArray[i2] && normalMap[i2] < 0) {
							float normalXRecip = (float)(1.0 / Math.Sqrt(normalArray[i3] * normalArray[i3]
								+ normalArray[i3 + 1] * normalArray[i3 + 1]
								+ normalArray[i3 + 2] * normalArray[i3 + 2]));
							float normalYRecip = (float)(1.0 / Math.Sqrt(normalArray[k2] * normalArray[k2]
								+ normalArray[k2 + 1] * normalArray[k2 + 1]
								+ normalArray[k2 + 2] * normalArray[k2 + 2]));
							// The test uses the running sum at i3, so each candidate is compared
							// with the direction accumulated so far, not with the first vertex's
							// own normal.
							if (normalXRecip * normalYRecip * (normalArray[i3] * normalArray[k2]
								+ normalArray[i3 + 1] * normalArray[k2 + 1]
								+ normalArray[i3 + 2] * normalArray[k2 + 2]) > smoothingThreshold) {
								normalArray[i3] += normalArray[k2];
								normalArray[i3 + 1] += normalArray[k2 + 1];
								normalArray[i3 + 2] += normalArray[k2 + 2];
								normalMap[i2] = i3;
							}
						}
						k2 += MdlMesh.kNumNorm;
					}
				}
				i3 += MdlMesh.kNumNorm;
			}
		}

		normalizeNormals();
	}

	// code for rasterized shading
	public void createTangents(MdlModel theModel, int meshIndex) {
		if (numLocs == 0 || numNormals == 0 || numUVs == 0) {
			return;
		}

		// Brings UVs to OpenGL space
		if (uvIsInverted) {
			invertUVs();
		}

		// we need a tangent for every vertice.
		int neededTangents = numLocs / MdlMesh.kNumLoc * MdlMesh.kNumTan;
		// An existing tangent array of the wrong size is replaced; 10 vertices need 40 floats.
		if (numTangents != 0 && numTangents != neededTangents) {
			tangentArray = null;
			numTangents = 0;
		}
		if (numTangents == 0) {
			numTangents = neededTangents;
			tangentArray = new float[numTangents];
		}

		// Allocates and preset a temporary array of bi-tangents
		float[] bitangentArray = new float[numTangents];
		int i;
		for (i=0 ; i<numTangents ; i++) {
			tangentArray[i] = 0.0f;
			bitangentArray[i] = 0.0f;
		}

		// Calculates a tangent and a bi-tangent for each triangle
		// and adds them to all of the tangent slots and all of the bi-tangent
		// slots, respectively, for each of the triangle's three vertices.
		for (i=0 ; i<theModel.numGroups ; i++) {
			MdlGroup theGroup = theModel.groupArray[i];
			if (theGroup.meshIndex == meshIndex) {
				for (int i1=0 ; i1<theGroup.numIndices ; i1+=3) {
					int k1 = theGroup.indiceArray[i1] * MdlMesh.kNumLoc;
					int k2 = theGroup.indiceArray[i1 + 1] * MdlMesh.kNumLoc;
					int k3 = theGroup.indiceArray[i1 + 2] * MdlMesh.kNumLoc;
					float x1 = locArray[k2] - locArray[k1];
					float y1 = locArray[k2 + 1] - locArray[k1 + 1];
					float z1 = locArray[k2 + 2] - locArray[k1 + 2];
					float x2 = locArray[k3] - locArray[k1];
					float y2 = locArray[k3 + 1] - locArray[k1 + 1];
					float z2 = locArray[k3 + 2] - locArray[k1 + 2];

					int k6 = theGroup.indiceArray[i1] * MdlMesh.kNumUV;
					int k7 = theGroup.indiceArray[i1 + 1] * MdlMesh.kNumUV;
					int k8 = theGroup.indiceArray[i1 + 2] * MdlMesh.kNumUV;
					float s1 = uvArray[k7] - uvArray[k6];
					float s2 = uvArray[k7 + 1] - uvArray[k6 + 1];
					float s3 = uvArray[k8] - uvArray[k6];
					float s4 = uvArray[k8 + 1] - uvArray[k6 + 1];

					// r is the determinant of the triangle's 2x2 UV edge matrix, and its
					// reciprocal scales both directions.
					float r = s1 * s4 - s3 * s2;
					// Degenerate UVs are nudged by 0.001 so the determinant is not zero. If all
					// three UVs are equal, s1, s3 and then s2 become 0.001 while s4 stays 0,
					// giving r = -0.000001.
					if (r == 0.0f) {
						if (s1 == 0.0f && s2 == 0.0f) {
							s1 = 0.001f;
						}
						if (s3 == 0.0f && s4 == 0.0f) {
							s3 = 0.001f;
						}
						if (s1 == 0.0f && s3 == 0.0f) {
							s1 = 0.001f;
						}
						if (s2 == 0.0f && s4 == 0.0f) {
							s2 = 0.001f;
						}
						if (s1 == s3 && s2 == s4) {
							s1 += 0.001f;
						}
						r = s1 * s4 - s3 * s2;
					}
					r = 1.0f / r;
					// Location offsets become tangent offsets for the same vertex; offset 9
					// (vertex 3) becomes 12.
					k1 = k1 / MdlMesh.kNumLoc * MdlMesh.kNumTan;
					k2 = k2 / MdlMesh.kNumLoc * MdlMesh.kNumTan;
					k3 = k3 / MdlMesh.kNumLoc * MdlMesh.kNumTan;
					float sdirX = (x1 * s4 - x2 * s2) * r;
					float sdirY = (y1 * s4 - y2 * s2) * r;
					float sdirZ = (z1 * s4 - z2 * s2) * r;
					float tdirX = (r * (x2 * s1 - x1 * s3));
					float tdirY = (r * (y2 * s1 - y1 * s3));
					float tdirZ = (r * (z2 * s1 - z1 * s3));
					tangentArray[k1] += sdirX;
					tangentArray[k1 + 1] += sdirY;
					tangentArray[k1 + 2] += sdirZ;
					tangentArray[k2] += sdirX;
					tangentArray[k2 + 1] += sdirY;
					tangentArray[k2 + 2] += sdirZ;
					tangentArray[k3] += sdirX;
					tangentArray[k3 + 1] += sdirY;
					tangentArray[k3 + 2] += sdirZ;
					bitangentArray[k1] += tdirX;
					bitangentArray[k1 + 1] += tdirY;
					bitangentArray[k1 + 2] += tdirZ;
					bitangentArray[k2] += tdirX;
					bitangentArray[k2 + 1] += tdirY;
					bitangentArray[k2 + 2] += tdirZ;
					bitangentArray[k3] += tdirX;
					bitangentArray[k3 + 1] += tdirY;
					bitangentArray[k3 + 2] += tdirZ;
				}
			}
		}

		// Finalizes all vertex tangents and store their handedness in w
		int k4 = 0;
		// k4 walks the normals at stride 3 while i walks the tangents at stride 4, so both point
		// at the same vertex.
		for (i=0 ; i<numTangents ; i+=MdlMesh.kNumTan) {
			// Gram-Schmidt normalize the tangent
			float dotProduct = normalArray[k4] * tangentArray[i]
				+ normalArray[k4 + 1] * tangentArray[i + 1]
				+ normalArray[k4 + 2] * tangentArray[i + 2];
			tangentArray[i] -= normalArray[k4] * dotProduct;
			tangentArray[i + 1] -= normalArray[k4 + 1] * dotProduct;
			tangentArray[i + 2] -= normalArray[k4 + 2] * dotProduct;
			// Normalize the tangent
			float tangentLength = (float)Math.Sqrt(
				tangentArray[i] * tangentArray[i]
				+ tangentArray[i + 1] * tangentArray[i + 1]
				+ tangentArray[i + 2] * tangentArray[i + 2]);
			if (tangentLength != 0.0f) {
				tangentLength = 1.0f / tangentLength;
				tangentArray[i] *= tangentLength;
				tangentArray[i + 1] *= tangentLength;
				tangentArray[i + 2] *= tangentLength;
			}
			// Calculate a cross product of the normal and tangent
			float x = normalArray[k4 + 1] * tangentArray[i + 2] - tangentArray[i + 1] * normalArray[k4 + 2];
			float y = normalArray[k4 + 2] * tangentArray[i] - tangentArray[i + 2] * normalArray[k4];
			float z = normalArray[k4] * tangentArray[i + 1] - tangentArray[i] * normalArray[k4 + 1];
			// Calculate the handedness of the local tangent space
			dotProduct = x * bitangentArray[i] + y * bitangentArray[i + 1] + z * bitangentArray[i + 2];
			// w is -1 when the cross product of normal and tangent points away from the summed
			// bitangent, and +1 otherwise, including when the dot product is exactly zero.
			tangentArray[i + 3] = (dotProduct < 0.0) ? -1.0f : 1.0f;
			k4 += MdlMesh.kNumNorm;
		}
		bitangentArray = null;
	}

	/// <summary>
	/// Gives every vertex the same smoothing group. Group 0 removes smoothArray entirely, and an
	/// array whose size does not match the vertex count is replaced. For 10 vertices with
	/// smoothGroup 3, the result is ten entries of 3.
	/// </summary>
	public void setSmoothGroup(int smoothGroup) {
		int neededGroups = numLocs / MdlMesh.kNumLoc;
		if (numSmooths != 0) {
			if (numSmooths != neededGroups || smoothGroup == 0) {
				smoothArray = null;
				numSmooths = 0;
			}
		}
		if (smoothGroup == 0) {
			return;
		}
		if (numSmooths == 0) {
			numSmooths = neededGroups;
			smoothArray = new int[numSmooths];
		}
		for (int i=0 ; i<numSmooths ; i++) {
			smoothArray[i] = smoothGroup;
		}
	}

	/// <summary>
	/// Binds every vertex wholly to one bone: all four index slots get boneIndex and the weights
	/// become 1, 0, 0, 0. A mismatched index array causes both bone arrays to be replaced. The
	/// parameter hides the boneIndex field, which this method leaves unchanged.
	/// </summary>
	public void setBoneIndex(int boneIndex) {
		int neededBones = numLocs / MdlMesh.kNumLoc * MdlMesh.kNumBoneI;
		if (numBoneIndexes != 0 && numBoneIndexes != neededBones) {
			boneIndexArray = null;
			numBoneIndexes = 0;
			boneWeightArray = null;
			numBoneWeights = 0;
		}
		if (numBoneIndexes == 0) {
			numBoneIndexes = neededBones;
			boneIndexArray = new int[numBoneIndexes];
			numBoneWeights = neededBones;
			boneWeightArray = new float[numBoneWeights];
		}
		for (int i=0 ; i<numBoneIndexes ; i++) {
			boneIndexArray[i] = boneIndex;
			boneWeightArray[i] = (i % 4 == 0) ? 1.0f : 0.0f;
		}
	}

	/// <summary>
	/// Expands the mesh so that vertices appear in group index order, one per index, and duplicates
	/// vertices that several indices share. Each group's indices become consecutive numbers, and
	/// startIndice records where each group's run begins. Guarded by sequentialVertices, it runs at
	/// most once.
	/// </summary>
	public void makeSequentialVertices(MdlModel theModel, int meshIndex) {
		if (sequentialVertices) {
			return;
		}
		if (numLocs == 0) {
			// this mesh isn't actually holding any data.
			return;
		}

		sequentialVertices = true;

		// make a new vertice set
		int maxVerts = 8;
		MdlMesh newMesh = new MdlMesh();
		if (numLocs > 0) {
			newMesh.locArray = new float[numLocs * maxVerts];
		}
		if (numUVs > 0) {
			newMesh.uvArray = new float[numUVs * maxVerts];
		}
		if (numNormals > 0) {
			newMesh.normalArray = new float[numNormals * maxVerts];
		}
		if (numSmooths > 0) {
			newMesh.smoothArray = new int[numSmooths * maxVerts];
		}
		if (numTangents > 0) {
			newMesh.tangentArray = new float[numTangents * maxVerts];
		}
		if (numBoneIndexes > 0) {
			newMesh.boneIndexArray = new int[numBoneIndexes * maxVerts];
		}
		if (numBoneWeights > 0) {
			newMesh.boneWeightArray = new float[numBoneWeights * maxVerts];
		}
		int vertI = 0;
		int i1;
		for (int i=0 ; i<theModel.numGroups ; i++) {
			MdlGroup theGroup = theModel.groupArray[i];
			if (theGroup.meshIndex == meshIndex) {
				theGroup.startIndice = vertI;
				for (int i2=0 ; i2<theGroup.numIndices ; i2++) {
					// i1 is reused for each stride: vertex n is first the smoothing offset,
					// doubling gives the UV offset 2n, and adding n gives the location and normal
					// offset 3n. For n = 5 that is 5, 10 and then 15.
					i1 = theGroup.indiceArray[i2];
					if (numSmooths > 0) {
						newMesh.smoothArray[newMesh.numSmooths++] = smoothArray[i1];
					}
					i1 += i1;
					if (numUVs > 0) {
						newMesh.uvArray[newMesh.numUVs++] = uvArray[i1];
						newMesh.uvArray[newMesh.numUVs++] = uvArray[i1 + 1];
					}
					i1 += theGroup.indiceArray[i2];
					if (numNormals > 0) {
						newMesh.normalArray[newMesh.numNormals++] = normalArray[i1];
						newMesh.normalArray[newMesh.numNormals++] = normalArray[i1 + 1];
						newMesh.normalArray[newMesh.numNormals++] = normalArray[i1 + 2];
					}
					newMesh.locArray[newMesh.numLocs++] = locArray[i1];
					newMesh.locArray[newMesh.numLocs++] = locArray[i1 + 1];
					newMesh.locArray[newMesh.numLocs++] = locArray[i1 + 2];
					// Tangents and both bone arrays share stride 4, so one offset serves all
					// three.
					i1 = theGroup.indiceArray[i2] * MdlMesh.kNumTan;
					if (numTangents > 0) {
						newMesh.tangentArray[newMesh.numTangents++] = tangentArray[i1];
						newMesh.tangentArray[newMesh.numTangents++] = tangentArray[i1 + 1];
						newMesh.tangentArray[newMesh.numTangents++] = tangentArray[i1 + 2];
						newMesh.tangentArray[newMesh.numTangents++] = tangentArray[i1 + 3];
					}
					if (numBoneIndexes > 0) {
						newMesh.boneIndexArray[newMesh.numBoneIndexes++] = boneIndexArray[i1];
						newMesh.boneIndexArray[newMesh.numBoneIndexes++] = boneIndexArray[i1 + 1];
						newMesh.boneIndexArray[newMesh.numBoneIndexes++] = boneIndexArray[i1 + 2];
						newMesh.boneIndexArray[newMesh.numBoneIndexes++] = boneIndexArray[i1 + 3];
					}
					if (numBoneWeights > 0) {
						newMesh.boneWeightArray[newMesh.numBoneWeights++] = boneWeightArray[i1];
						newMesh.boneWeightArray[newMesh.numBoneWeights++] = boneWeightArray[i1 + 1];
						newMesh.boneWeightArray[newMesh.numBoneWeights++] = boneWeightArray[i1 + 2];
						newMesh.boneWeightArray[newMesh.numBoneWeights++] = boneWeightArray[i1 + 3];
					}
					// After its data is copied, the index is replaced by its position in the new
					// order.
					theGroup.indiceArray[i2] = vertI++;
				}
			}
		}

		// Make the this mesh the size of the new mesh
		if (numLocs > 0) {
			numLocs = newMesh.numLocs;
			locArray = new float[numLocs];
			for (i1=0 ; i1<numLocs ; i1++) {
				locArray[i1] = newMesh.locArray[i1];
			}
		}
		if (numUVs > 0) {
			numUVs = newMesh.numUVs;
			uvArray = new float[numUVs];
			for (i1=0 ; i1<numUVs ; i1++) {
				uvArray[i1] = newMesh.uvArray[i1];
			}
		}
		if (numNormals > 0) {
			numNormals = newMesh.numNormals;
			normalArray = new float[numNormals];
			for (i1=0 ; i1<numNormals ; i1++) {
				normalArray[i1] = newMesh.normalArray[i1];
			}
		}
		if (numSmooths > 0) {
			numSmooths = newMesh.numSmooths;
			smoothArray = new int[numSmooths];
			for (i1=0 ; i1<numSmooths ; i1++) {
				smoothArray[i1] = newMesh.smoothArray[i1];
			}
		}
		if (numTangents > 0) {
			numTangents = newMesh.numTangents;
			tangentArray = new float[numTangents];
			for (i1=0 ; i1<numTangents ; i1++) {
				tangentArray[i1] = newMesh.tangentArray[i1];
			}
		}
		if (numBoneIndexes > 0) {
			numBoneIndexes = newMesh.numBoneIndexes;
			boneIndexArray = new int[numBoneIndexes];
			for (i1=0 ; i1<numBoneIndexes ; i1++) {
				boneIndexArray[i1] = newMesh.boneIndexArray[i1];
			}
		}
		if (numBoneWeights > 0) {
			numBoneWeights = newMesh.numBoneWeights;
			boneWeightArray = new float[numBoneWeights];
			for (i1=0 ; i1<numBoneWeights ; i1++) {
				boneWeightArray[i1] = newMesh.boneWeightArray[i1];
			}
		}
		newMesh.dispose();
		newMesh = null;
	}

	// Code for Rasterized Shading (multiple materials, skinning)
	public void makeUniqueVertices(MdlModel theModel, int meshIndex, bool facetedNormals) {
		if (numLocs == 0) {
			return;
		}

		// if we are SWAPPING indice pools, we don't care any longer what the smoothing groups say
		if (numSmooths != 0) {
			smoothArray = null;
			numSmooths = 0;
		}

		// allocate vertex pools
		int numIndice = 0;
		for (int i=0 ; i<theModel.numGroups ; i++) {
			MdlGroup theGroup = theModel.groupArray[i];
			if (theGroup.meshIndex == meshIndex) {
				numIndice += theGroup.numIndices;
			}
		}

		int i1;
		int dlocArrayI = 0;
		float[] dlocArray = new float[numIndice * MdlMesh.kNumLoc];
		int dnormalArrayI = 0;
		float[] dnormalArray = null;
		if (numNormals != 0) {
			dnormalArray = new float[numIndice * MdlMesh.kNumNorm];
		}
		int dtangentArrayI = 0;
		float[] dtangentArray = null;
		if (numTangents != 0) {
			dtangentArray = new float[numIndice * MdlMesh.kNumTan];
		}
		int duvArrayI = 0;
		float[] duvArray = null;
		if (numUVs != 0) {
			duvArray = new float[numIndice * MdlMesh.kNumUV];
		}
		int dboneIndexArrayI = 0;
		int[] dboneIndexArray = null;
		if (numBoneIndexes != 0) {
			dboneIndexArray = new int[numIndice * MdlMesh.kNumBoneI];
		}
		int dboneWeightArrayI = 0;
		float[] dboneWeightArray = null;
		if (numBoneWeights != 0) {
			dboneWeightArray = new float[numIndice * MdlMesh.kNumBoneW];
		}
		int dsmoothArrayI = 0;
		int[] dsmoothArray = null;
		if (numSmooths != 0) {
			dsmoothArray = new int[numIndice];
		}

		// fill in vertex pools
		int destinationIndice = 0;
		for (int i=0 ; i<theModel.numGroups ; i++) {
			MdlGroup theGroup = theModel.groupArray[i];
			if (theGroup.meshIndex == meshIndex) {
				for (int i2=0 ; i2<theGroup.numIndices ; i2++) {
					int sourceIndice = theGroup.indiceArray[i2];
					int iMultLoc = sourceIndice * MdlMesh.kNumLoc;
					int iMultUV = sourceIndice * MdlMesh.kNumUV;
					int iMultNorm = sourceIndice * MdlMesh.kNumNorm;
					// iMultTan also indexes both bone arrays, since their stride is 4 like
					// tangents.
					int iMultTan = sourceIndice * MdlMesh.kNumTan;
					dlocArray[dlocArrayI++] = locArray[iMultLoc];
					dlocArray[dlocArrayI++] = locArray[iMultLoc + 1];
					dlocArray[dlocArrayI++] = locArray[iMultLoc + 2];
					if (numNormals != 0) {
						dnormalArray[dnormalArrayI++] = normalArray[iMultNorm];
						dnormalArray[dnormalArrayI++] = normalArray[iMultNorm + 1];
						dnormalArray[dnormalArrayI++] = normalArray[iMultNorm + 2];
					}
					if (numTangents != 0) {
						dtangentArray[dtangentArrayI++] = tangentArray[iMultTan];
						dtangentArray[dtangentArrayI++] = tangentArray[iMultTan + 1];
						dtangentArray[dtangentArrayI++] = tangentArray[iMultTan + 2];
						dtangentArray[dtangentArrayI++] = tangentArray[iMultTan + 3];
					}
					if (numUVs != 0) {
						duvArray[duvArrayI++] = uvArray[iMultUV];
						duvArray[duvArrayI++] = uvArray[iMultUV + 1];
					}
					if (numBoneIndexes != 0) {
						dboneIndexArray[dboneIndexArrayI++] = boneIndexArray[iMultTan];
						dboneIndexArray[dboneIndexArrayI++] = boneIndexArray[iMultTan + 1];
						dboneIndexArray[dboneIndexArrayI++] = boneIndexArray[iMultTan + 2];
						dboneIndexArray[dboneIndexArrayI++] = boneIndexArray[iMultTan + 3];
					}
					if (numBoneWeights != 0) {
						dboneWeightArray[dboneWeightArrayI++] = boneWeightArray[iMultTan];
						dboneWeightArray[dboneWeightArrayI++] = boneWeightArray[iMultTan + 1];
						dboneWeightArray[dboneWeightArrayI++] = boneWeightArray[iMultTan + 2];
						dboneWeightArray[dboneWeightArrayI++] = boneWeightArray[iMultTan + 3];
					}
					if (numSmooths != 0) {
						dsmoothArray[dsmoothArrayI++] = smoothArray[sourceIndice];
					}
					theGroup.indiceArray[i2] = destinationIndice++;
				}
			}
		}
		locArray = dlocArray;
		numLocs = dlocArrayI;
		normalArray = dnormalArray;
		numNormals = dnormalArrayI;
		tangentArray = dtangentArray;
		numTangents = dtangentArrayI;
		uvArray = duvArray;
		numUVs = duvArrayI;
		boneIndexArray = dboneIndexArray;
		numBoneIndexes = dboneIndexArrayI;
		boneWeightArray = dboneWeightArray;
		numBoneWeights = dboneWeightArrayI;
		smoothArray = dsmoothArray;
		numSmooths = dsmoothArrayI;

		// we do not want to respect the original normals anymore, so we generate facet normals
		// because the indices are unique at this point.
		if (facetedNormals) {
			for (int i=0 ; i<theModel.numGroups ; i++) {
				MdlGroup theGroup = theModel.groupArray[i];
				if (theGroup.meshIndex == meshIndex && theGroup.smoothGroupArray != null) {
					theGroup.smoothGroupArray = null;
				}
			}
		}
		// Every three consecutive new vertices form one triangle, because the fill above followed
		// the index order. Each triangle gets its unit face normal on all three vertices, with i1
		// stepping 9 floats per triangle. A degenerate triangle gets a zero normal.
		if (facetedNormals && numNormals != 0) {
			i1 = 0;
			for (int i=0 ; i<numIndice ; i+=3) {
				// calculate the normal vector of the triangle
				float k12X = locArray[i1 + 3] - locArray[i1];
				float k12Y = locArray[i1 + 4] - locArray[i1 + 1];
				float k12Z = locArray[i1 + 5] - locArray[i1 + 2];
				float k13X = locArray[i1 + 6] - locArray[i1];
				float k13Y = locArray[i1 + 7] - locArray[i1 + 1];
				float k13Z = locArray[i1 + 8] - locArray[i1 + 2];
				float normalX = k12Y * k13Z - k12Z * k13Y;
				float normalY = k12Z * k13X - k12X * k13Z;
				float normalZ = k12X * k13Y - k12Y * k13X;
				double normalSquared = normalX * normalX + normalY * normalY + normalZ * normalZ;
				double normalLength = Math.Sqrt(normalSquared);
				if (normalLength != 0.0) {
					float normalRecip = (float) (1.0 / normalLength);
					normalX *= normalRecip;
					normalY *= normalRecip;
					normalZ *= normalRecip;
				}
				normalArray[i1] = normalArray[i1 + 3] = normalArray[i1 + 6] = normalX;
				normalArray[i1 + 1] = normalArray[i1 + 4] = normalArray[i1 + 7] = normalY;
				normalArray[i1 + 2] = normalArray[i1 + 5] = normalArray[i1 + 8] = normalZ;
				i1 += 9;
			}
		}
	}

	/// <summary>
	/// Gives the indices in one range of a group their own copies of the vertices they use,
	/// appended after the existing ones, so edits to the copies leave other references alone. The
	/// range is clamped to the group's end. For indices 4, 7, 4 in a 10-vertex mesh, copies land at
	/// 10 and 11 and the range becomes 10, 11, 10.
	/// </summary>
	public void duplicateVertices(MdlGroup theGroup, int startIndice, int numToDupe) {
		if (startIndice >= theGroup.numIndices || numToDupe <= 0) {
			return;
		}
		if (startIndice + numToDupe > theGroup.numIndices) {
			numToDupe = theGroup.numIndices - startIndice;
		}

		int[] dupeIndices = new int[numToDupe];
		int numDupeIndices = 0;
		int i, i1;
		// Collects the distinct vertices in the range, so a vertex used twice is copied once.
		for (i=startIndice ; i<startIndice + numToDupe ; i++) {
			i1 = theGroup.indiceArray[i];
			for (int ii=0 ; ii<numDupeIndices ; ii++) {
				if (dupeIndices[ii] == i1) {
					i1 = -1;
					break;
				}
			}
			if (i1 >= 0) {
				dupeIndices[numDupeIndices++] = i1;
			}
		}
		// Index of the first copy, which is the old vertex count.
		int dupeOffset = numLocs / MdlMesh.kNumLoc;
		float[] dupArray = new float[numLocs + (numDupeIndices * MdlMesh.kNumLoc)];
		int i2;
		for (i=0 ; i<numLocs ; i++) {
			dupArray[i] = locArray[i];
		}
		for (i=0 ; i<numDupeIndices ; i++) {
			i2 = dupeIndices[i] * MdlMesh.kNumLoc;
			// numLocs grows as the copies are written, so it ends at the new size.
			dupArray[numLocs++] = locArray[i2];
			dupArray[numLocs++] = locArray[i2 + 1];
			dupArray[numLocs++] = locArray[i2 + 2];
		}
		locArray = dupArray;
		dupArray = null;

		if (numUVs != 0) {
			dupArray = new float[numUVs + (numDupeIndices * MdlMesh.kNumUV)];
			for (i=0 ; i<numUVs ; i++) {
				dupArray[i] = uvArray[i];
			}
			for (i=0 ; i<numDupeIndices ; i++) {
				i2 = dupeIndices[i] * MdlMesh.kNumUV;
				dupArray[numUVs++] = uvArray[i2];
				dupArray[numUVs++] = uvArray[i2 + 1];
			}
			uvArray = dupArray;
			dupArray = null;
		}

		if (numNormals != 0) {
			dupArray = new float[numNormals + (numDupeIndices * MdlMesh.kNumNorm)];
			for (i=0 ; i<numNormals ; i++) {
				dupArray[i] = normalArray[i];
			}
			for (i=0 ; i<numDupeIndices ; i++) {
				i2 = dupeIndices[i] * MdlMesh.kNumNorm;
				dupArray[numNormals++] = normalArray[i2];
				dupArray[numNormals++] = normalArray[i2 + 1];
				dupArray[numNormals++] = normalArray[i2 + 2];
			}
			normalArray = dupArray;
			dupArray = null;
		}

		if (numTangents != 0) {
			dupArray = new float[numTangents + (numDupeIndices * MdlMesh.kNumTan)];
			for (i=0 ; i<numTangents ; i++) {
				dupArray[i] = tangentArray[i];
			}
			for (i=0 ; i<numDupeIndices ; i++) {
				i2 = dupeIndices[i] * MdlMesh.kNumTan;
				dupArray[numTangents++] = tangentArray[i2];
				dupArray[numTangents++] = tangentArray[i2 + 1];
				dupArray[numTangents++] = tangentArray[i2 + 2];
				dupArray[numTangents++] = tangentArray[i2 + 3];
			}
			tangentArray = dupArray;
			dupArray = null;
		}

		if (numBoneIndexes != 0) {
			int[] dupArray2 = new int[numBoneIndexes + (numDupeIndices * MdlMesh.kNumBoneI)];
			for (i=0 ; i<numBoneIndexes ; i++) {
				dupArray2[i] = boneIndexArray[i];
			}
			for (i=0 ; i<numDupeIndices ; i++) {
				i2 = dupeIndices[i] * MdlMesh.kNumBoneI;
				dupArray2[numBoneIndexes++] = boneIndexArray[i2];
				dupArray2[numBoneIndexes++] = boneIndexArray[i2 + 1];
				dupArray2[numBoneIndexes++] = boneIndexArray[i2 + 2];
				dupArray2[numBoneIndexes++] = boneIndexArray[i2 + 3];
			}
			boneIndexArray = dupArray2;
			dupArray2 = null;
		}

		if (numBoneWeights != 0) {
			dupArray = new float[numBoneWeights + (numDupeIndices * MdlMesh.kNumBoneW)];
			for (i=0 ; i<numBoneWeights ; i++) {
				dupArray[i] = boneWeightArray[i];
			}
			for (i=0 ; i<numDupeIndices ; i++) {
				i2 = dupeIndices[i] * MdlMesh.kNumBoneW;
				dupArray[numBoneWeights++] = boneWeightArray[i2];
				dupArray[numBoneWeights++] = boneWeightArray[i2 + 1];
				dupArray[numBoneWeights++] = boneWeightArray[i2 + 2];
				dupArray[numBoneWeights++] = boneWeightArray[i2 + 3];
			}
			boneWeightArray = dupArray;
			dupArray = null;
		}

		if (numSmooths != 0) {
			int[] dupArray2 = new int[numSmooths + numDupeIndices];
			for (i=0 ; i<numSmooths ; i++) {
				dupArray2[i] = smoothArray[i];
			}
			for (i=0 ; i<numDupeIndices ; i++) {
				i2 = dupeIndices[i];
				dupArray2[numSmooths++] = smoothArray[i2];
			}
			smoothArray = dupArray2;
			dupArray2 = null;
		}

		// Each index in the range is pointed at the copy of its vertex, using its position in
		// dupeIndices.
		for (i=startIndice ; i<startIndice + numToDupe ; i++) {
			for (i1=0 ; i1<numDupeIndices ; i1++) {
				if (dupeIndices[i1] == theGroup.indiceArray[i]) {
					theGroup.indiceArray[i] = dupeOffset + i1;
					break;
				}
			}
		}
		dupeIndices = null;
	}

	/// <summary>
	/// Replaces every v with 1 - v and toggles uvIsInverted, so calling it twice restores the data
	/// up to rounding. With no UVs, neither the data nor the flag changes.
	/// </summary>
	public void invertUVs() {
		if (numUVs != 0) {
			for (int i=1 ; i<numUVs ; i+=MdlMesh.kNumUV) {
				uvArray[i] = 1.0f - uvArray[i];
			}
			uvIsInverted = !uvIsInverted;
		}
	}

	/// <summary>
	/// Writes the mesh as a tagged block: the name, the nonzero counts on one line, then each
	/// nonzero array, closed by writeEndTag. UVs are un-inverted first, so the file holds
	/// uninverted UVs and the mesh stays uninverted afterward. A missing or empty name is replaced
	/// with "Mesh " plus meshIndex, such as "Mesh 3", and is kept on the mesh.
	/// </summary>
	public void fileWrite(FileWriter fileWriter, int startTag, int meshIndex) {
		if (uvIsInverted) {
			invertUVs();
		}
		if (meshName == null || meshName.Length == 0) {
			meshName = "Mesh " + meshIndex;
		}
		fileWriter.writeTagWithString(startTag, "\"" + meshName + "\"", '[');
		// Counts are written before the arrays because fileRead allocates each array from its
		// count tag before the array tag fills it.
		if (numLocs != 0) {
			fileWriter.writeTagWithInt(kTagNumLocs, numLocs, ' ');
		}
		if (numUVs != 0) {
			fileWriter.writeTagWithInt(kTagNumUVs, numUVs, ' ');
		}
		if (numNormals != 0) {
			fileWriter.writeTagWithInt(kTagNumNormals, numNormals, ' ');
		}
		if (numTangents != 0) {
			fileWriter.writeTagWithInt(kTagNumTangents, numTangents, ' ');
		}
		if (numBoneIndexes != 0) {
			fileWriter.writeTagWithInt(kTagNumBoneIndexes, numBoneIndexes, ' ');
		}
		if (numBoneWeights != 0) {
			fileWriter.writeTagWithInt(kTagNumBoneWeights, numBoneWeights, ' ');
		}
		if (numSmooths != 0) {
			fileWriter.writeTagWithInt(kTagNumSmooths, numSmooths, ' ');
		}
		fileWriter.theFile.appendNewLine();
		if (numLocs != 0) {
			fileWriter.writeTagWithFloatArray(kTagVerticeLocs, locArray, numLocs, '\0', 9);
			fileWriter.theFile.appendNewLine();
		}
		if (numUVs != 0) {
			fileWriter.writeTagWithFloatArray(kTagVerticeUVs, uvArray, numUVs, '\0', 9);
			fileWriter.theFile.appendNewLine();
		}
		if (numNormals != 0) {
			fileWriter.writeTagWithFloatArray(kTagVerticeNormals, normalArray, numNormals, '\0', 9);
			fileWriter.theFile.appendNewLine();
		}
		if (numTangents != 0) {
			fileWriter.writeTagWithFloatArray(kTagVerticeTangents, tangentArray, numTangents, '\0', 9);
			fileWriter.theFile.appendNewLine();
		}
		if (numBoneIndexes != 0) {
			fileWriter.writeTagWithIntArray(kTagVerticeBoneIndexes, boneIndexArray, numBoneIndexes, '\0');
			fileWriter.theFile.appendNewLine();
		}
		if (numBoneWeights != 0) {
			fileWriter.writeTagWithFloatArray(kTagVerticeBoneWeights, boneWeightArray, numBoneWeights, '\0', 9);
			fileWriter.theFile.appendNewLine();
		}
		if (numSmooths != 0) {
			fileWriter.writeTagWithIntArray(kTagVerticeSmooths, smoothArray, numSmooths, '\0');
			fileWriter.theFile.appendNewLine();
		}
		fileWriter.writeEndTag();
	}

	/// <summary>
	/// Reads the block that fileWrite produces. Count tags allocate arrays, and array tags fill
	/// them, with each count taken from the reader's return value. Unknown tags are skipped with
	/// their whole scope. The file holds uninverted UVs, so the flag is cleared. An array tag only
	/// has storage once its count tag has been read.
	/// </summary>
	public void fileRead(FileReader dataReader) {
		uvIsInverted = false;
		meshName = dataReader.readData;
		// Stops at the end tag or when no further tag can be read.
		while (dataReader.readNextTag() && dataReader.readTag != FileReader.kIntEndTag) {
			if (dataReader.readTag == kTagNumLocs) {
				numLocs = dataReader.readDataAsInt(numLocs);
				if (numLocs > 0) {
					locArray = new float[numLocs];
				}
			} else if (dataReader.readTag == kTagNumUVs) {
				numUVs = dataReader.readDataAsInt(numUVs);
				if (numUVs > 0) {
					uvArray = new float[numUVs];
				}
			} else if (dataReader.readTag == kTagNumNormals) {
				numNormals = dataReader.readDataAsInt(numNormals);
				if (numNormals > 0) {
					normalArray = new float[numNormals];
				}
			} else if (dataReader.readTag == kTagNumTangents) {
				numTangents = dataReader.readDataAsInt(numTangents);
				if (numTangents > 0) {
					tangentArray = new float[numTangents];
				}
			} else if (dataReader.readTag == kTagNumBoneIndexes) {
				numBoneIndexes = dataReader.readDataAsInt(numBoneIndexes);
				if (numBoneIndexes > 0) {
					boneIndexArray = new int[numBoneIndexes];
				}
			} else if (dataReader.readTag == kTagNumBoneWeights) {
				numBoneWeights = dataReader.readDataAsInt(numBoneWeights);
				if (numBoneWeights > 0) {
					boneWeightArray = new float[numBoneWeights];
				}
			} else if (dataReader.readTag == kTagNumSmooths) {
				numSmooths = dataReader.readDataAsInt(numSmooths);
				if (numSmooths > 0) {
					smoothArray = new int[numSmooths];
				}
			} else if (dataReader.readTag == kTagVerticeLocs) {
				numLocs = dataReader.readDataAsFloatArray(locArray, numLocs);
			} else if (dataReader.readTag == kTagVerticeUVs) {
				numUVs = dataReader.readDataAsFloatArray(uvArray, numUVs);
			} else if (dataReader.readTag == kTagVerticeNormals) {
				numNormals = dataReader.readDataAsFloatArray(normalArray, numNormals);
			} else if (dataReader.readTag == kTagVerticeTangents) {
				numTangents = dataReader.readDataAsFloatArray(tangentArray, numTangents);
			} else if (dataReader.readTag == kTagVerticeBoneIndexes) {
				numBoneIndexes = dataReader.readDataAsIntArray(boneIndexArray, numBoneIndexes);
			} else if (dataReader.readTag == kTagVerticeBoneWeights) {
				numBoneWeights = dataReader.readDataAsFloatArray(boneWeightArray, numBoneWeights);
			} else if (dataReader.readTag == kTagVerticeSmooths) {
				numSmooths = dataReader.readDataAsIntArray(smoothArray, numSmooths);
			} else {
				dataReader.skipScopeOfTag();
			}
		}
	}

	// this is used to implement keyframe interpolation
	public void interpolateVertices(int indice1, int indice2, double ratio, MdlVertice outVertice) {
		double inverseRatio = 1.0 - ratio;
		// The second vertex's normal is weighted by ratio and the first by inverseRatio.
		double normalIndice1Ratio = ratio;
		int l1 = indice1 * MdlMesh.kNumLoc;
		int i2 = indice2 * MdlMesh.kNumLoc;
		outVertice.loc.x = ((locArray[i2]) - (locArray[l1])) * ratio + locArray[l1];
		outVertice.loc.y = ((locArray[i2 + 1]) - (locArray[l1 + 1])) * ratio + locArray[l1 + 1];
		outVertice.loc.z = ((locArray[i2 + 2]) - (locArray[l1 + 2])) * ratio + locArray[l1 + 2];
	
		// uv values
		if (numUVs != 0) {
			l1 = indice1 * MdlMesh.kNumUV;
			i2 = indice2 * MdlMesh.kNumUV;
			outVertice.uv.x = ((uvArray[i2]) - (uvArray[l1])) * ratio + uvArray[l1];
			outVertice.uv.y = ((uvArray[i2 + 1]) - (uvArray[l1 + 1])) * ratio + uvArray[l1 + 1];
		}
	
		// normal values
		if (numNormals != 0) {
			l1 = indice1 * MdlMesh.kNumNorm;
			outVertice.normal.x = normalArray[l1] * inverseRatio;
			outVertice.normal.y = normalArray[l1 + 1] * inverseRatio;
			outVertice.normal.z = normalArray[l1 + 2] * inverseRatio;
			i2 = indice2 * MdlMesh.kNumNorm;
			outVertice.normal.x += normalArray[i2] * normalIndice1Ratio;
			outVertice.normal.y += normalArray[i2 + 1] * normalIndice1Ratio;
			outVertice.normal.z += normalArray[i2 + 2] * normalIndice1Ratio;
			outVertice.normal.normalize();
		}

		if (numBoneIndexes != 0 && numBoneWeights != 0) {
			l1 = indice1 * MdlMesh.kNumBoneI;
			i2 = indice2 * MdlMesh.kNumBoneI;
			// Room for eight influences, four from each vertex, before duplicates are merged.
			int[] tempIndexes = new int[MdlMesh.kNumBoneI * 2];
			double[] tempWeights = new double[MdlMesh.kNumBoneI * 2];
			int numTempStuff = 0;
			for (int i=0 ; i<2 ; i++) {
				int l2 = (i == 0) ? l1 : i2;
				double weight = (i == 0) ? inverseRatio : ratio;
				for (int i1=0 ; i1<MdlMesh.kNumBoneI ; i1++) {
					// Zero weights are ignored, and a bone appearing in both vertices has its
					// scaled weights summed into one entry.
					if (boneWeightArray[l2 + i1] != 0.0f) {
						int boneIndex = boneIndexArray[l2 + i1];
						int i3;
						for (i3=0 ; i3<numTempStuff ; i3++) {
							if (tempIndexes[i3] == boneIndex) {
								break;
							}
						}
						if (i3 == numTempStuff) {
							tempWeights[i3] = boneWeightArray[l2 + i1] * weight;
							tempIndexes[i3] = boneIndex;
							numTempStuff++;
						} else {
							tempWeights[i3] += boneWeightArray[l2 + i1] * weight;
						}
					}
				}
			}
			// More than four distinct bones are sorted by weight in descending order, and the four
			// heaviest are kept.
			if (numTempStuff > MdlMesh.kNumBoneI) {
				// sort the weights (inside the index buffer)
				for (int i=0 ; i<numTempStuff-1 ; i++) {
					for (int i1=i+1 ; i1<numTempStuff ; i1++) {
						if (tempWeights[i1] > tempWeights[i]) {
							double weight = tempWeights[i1];
							tempWeights[i1] = tempWeights[i];
							tempWeights[i] = weight;
							int boneIndex = tempIndexes[i1];
							tempIndexes[i1] = tempIndexes[i];
							tempIndexes[i] = boneIndex;
						}
					}
				}
				numTempStuff = MdlMesh.kNumBoneI;
			} else if (numTempStuff < MdlMesh.kNumBoneI) {
				for (int i=numTempStuff ; i<MdlMesh.kNumBoneI ; i++) {
					tempWeights[i] = 0.0;
					tempIndexes[i] = 0;
				}
			}
			outVertice.boneIndex.x = tempIndexes[0];
			outVertice.boneIndex.y = tempIndexes[1];
			outVertice.boneIndex.z = tempIndexes[2];
			outVertice.boneIndex.w = tempIndexes[3];
			outVertice.boneWeight.x = tempWeights[0];
			outVertice.boneWeight.y = tempWeights[1];
			outVertice.boneWeight.z = tempWeights[2];
			outVertice.boneWeight.w = tempWeights[3];
			// The kept weights are divided by their sum so they add up to 1, which compensates for
			// any influences dropped above.
			double weightSum = outVertice.boneWeight.x + outVertice.boneWeight.y + outVertice.boneWeight.z + outVertice.boneWeight.w;
			outVertice.boneWeight.x /= weightSum;
			outVertice.boneWeight.y /= weightSum;
			outVertice.boneWeight.z /= weightSum;
			outVertice.boneWeight.w /= weightSum;
		}
	}

}	// end of MdlMesh class
}
