/*
 * Holds one drawable set of triangles inside a model: three indices per triangle into a mesh's
 * location, normal and bone arrays, chosen by meshIndex and materialIndex in the owning MdlModel.
 * Index edits such as flipping winding, splitting, flagging and deleting faces all work on
 * indiceArray in place. Derived data is cached: bounds guarded by boundsAreUpToDate, and wireframe
 * edge pairs built once by createWireframeIndices. Hit queries (closestLocation, intersectLine)
 * find the best triangle, then blend its three vertices' normals and bone weights into an output
 * vertex. fileWrite and fileRead use tagged scopes, and the index count must be read before the
 * indices.
 */
using System;

using Rendering.FileIO;
using Rendering.Geometry;
using Rendering.Mathe;

namespace Rendering.Model
{
	public class MdlGroup
	{
		/// <summary>
		/// Buffer id meaning "no buffer"; the constructor and dispose reset both buffer ids to it.
		/// </summary>
		public const int kNullBuffer = 0;

		public String groupName;
		public String materialName;
		public String meshName;
		public int materialIndex;			// index to MdlModel.materialArray
		public int meshIndex;				// index to MdlModel.meshArray
		public int startIndice;
		public int numIndices;
		public Int32[] indicesLocs;
		public Int32[] indicesUVs;
		public Int32[] indicesNormals;
		/// <summary>
		/// Triangle list of location indices, three entries per triangle; entries past numIndices
		/// are ignored by every loop here.
		/// </summary>
		public Int32[] indiceArray;
		public Int32[] smoothGroupArray;
		public Int32[] wireframeIndices;	// used for drawing shaded wireframe edges of primitive
		/// <summary>
		/// Count of used entries in wireframeIndices, two per edge; it can be smaller than the
		/// array while edges are being built.
		/// </summary>
		public int wireframeNumIndices;
		/// <summary>
		/// Zero (kNullBuffer) means no buffer is held; createWireframeIndices treats a nonzero
		/// wireframeBufferID with a nonzero count as already built.
		/// </summary>
		public int indiceBufferID;
		public int wireframeBufferID;
		public double minX, maxX;
		public double minY, maxY;
		public double minZ, maxZ;
		/// <summary>
		/// Cleared by calculateBounds whenever the mesh's own bounds were stale, so group bounds
		/// are rebuilt after the mesh changes.
		/// </summary>
		public bool boundsAreUpToDate;
		public bool addToStencil;
		public bool disabled; // if set, the group is not drawn
		public bool[] faceFlags; // used for selecting faces

		/// <summary>
		/// Two-character tags turned into ints, used to name fields inside a group scope in
		/// fileWrite and fileRead.
		/// </summary>
		private static int kTagMaterial = FileReader.tagToInt("ma");
		private static int kTagMesh = FileReader.tagToInt("me");
		private static int kTagNumIndices = FileReader.tagToInt("ni");
		private static int kTagIndices = FileReader.tagToInt("in");
		private static int kTagDisabled = FileReader.tagToInt("di");

		public MdlGroup()
		{
			groupName = null;
			materialName = null;
			meshName = null;
			// -1 marks no material or mesh; calculateBounds and fileWrite skip the lookup when the
			// index is negative.
			materialIndex = -1;
			meshIndex = -1;
			startIndice = 0;
			numIndices = 0;
			indicesLocs = null;
			indicesUVs = null;
			indicesNormals = null;
			indiceArray = null;
			smoothGroupArray = null;
			wireframeIndices = null;
			wireframeNumIndices = 0;
			indiceBufferID = kNullBuffer;
			wireframeBufferID = kNullBuffer;
			minX = 0.0;
			maxX = 0.0;
			minY = 0.0;
			maxY = 0.0;
			minZ = 0.0;
			maxZ = 0.0;
			boundsAreUpToDate = false;
			addToStencil = false;
			disabled = false;
			faceFlags = null;
		}

		/* lines are added if they do not already exist */

		private void addWireframeLine(int indice1, int indice2)
		{
			if (numIndices < 10000) // avoid n-squared algorithm explosion
			{
				// Linear scan of the edges stored so far, matching either direction, so an edge
				// shared by two triangles with opposite winding is stored once.
				for (int i = 0; i < wireframeNumIndices; i += 2)
				{
					if (wireframeIndices[i] == indice2 && wireframeIndices[i + 1] == indice1) { return; }
					if (wireframeIndices[i] == indice1 && wireframeIndices[i + 1] == indice2) { return; }
				}
				wireframeIndices[wireframeNumIndices++] = indice1;
				wireframeIndices[wireframeNumIndices++] = indice2;
			}
			else
			{
				// Past the size limit no search is done; only pairs with the smaller index first
				// are kept, so an edge met once as (a,b) and once as (b,a) is written once.
				if (indice1 < indice2)
				{
					wireframeIndices[wireframeNumIndices++] = indice1;
					wireframeIndices[wireframeNumIndices++] = indice2;
				}
			}
		}

		/// <summary>
		/// Drops the index data and resets buffer ids to kNullBuffer; material, mesh and bounds
		/// fields keep their values.
		/// </summary>
		public void dispose()
		{
			indiceBufferID = kNullBuffer;
			wireframeBufferID = kNullBuffer;

			if (indiceArray != null) { indiceArray = null; }
			if (wireframeIndices != null) { wireframeIndices = null; }
			if (smoothGroupArray != null) { smoothGroupArray = null; }
			if (faceFlags != null) { faceFlags = null; }

			groupName = null;
			startIndice = 0;
			numIndices = 0;
			wireframeNumIndices = 0;
		}

		/// <summary>
		/// Makes a new group with its own copies of the index, wireframe and smoothing arrays, so
		/// edits to the copy leave this group unchanged; indicesLocs, indicesUVs, indicesNormals
		/// and faceFlags are not carried over.
		/// </summary>
		public MdlGroup newCopy()
		{
			int i;
			MdlGroup newGroup = new MdlGroup();

			if (indiceArray != null)
			{
				newGroup.numIndices = numIndices;
				newGroup.indiceArray = new int[numIndices];
				for (i = 0; i < numIndices; ++i) { newGroup.indiceArray[i] = indiceArray[i]; }
			}
			if (wireframeIndices != null)
			{
				newGroup.wireframeNumIndices = wireframeNumIndices;
				newGroup.wireframeIndices = new int[wireframeNumIndices];
				for (i = 0; i < wireframeNumIndices; ++i) { newGroup.wireframeIndices[i] = wireframeIndices[i]; }
			}
			if (smoothGroupArray != null)
			{
				// Sized by numIndices, so it holds one smoothing value per index entry, matching
				// the layout reverseFaces assumes.
				newGroup.smoothGroupArray = new int[numIndices];
				for (i = 0; i < numIndices; ++i) { newGroup.smoothGroupArray[i] = smoothGroupArray[i]; }
			}

			newGroup.groupName = groupName;
			newGroup.materialName = materialName;
			newGroup.meshName = meshName;
			newGroup.materialIndex = materialIndex;
			newGroup.meshIndex = meshIndex;
			newGroup.startIndice = startIndice;
			newGroup.minX = minX;
			newGroup.maxX = maxX;
			newGroup.minY = minY;
			newGroup.maxY = maxY;
			newGroup.minZ = minZ;
			newGroup.maxZ = maxZ;
			newGroup.boundsAreUpToDate = boundsAreUpToDate;
			newGroup.addToStencil = addToStencil;
			newGroup.disabled = disabled;

			return newGroup;
		}

		/// <summary>
		/// Computes the axis-aligned box of only the locations this group's indices use, which can
		/// be smaller than the whole mesh's box.
		/// </summary>
		public void calculateBounds(MdlModel theModel)
		{
			int indice, offset;
			double minimumX, maximumX;
			double minimumY, maximumY;
			double minimumZ, maximumZ;
			MdlMesh theMesh;

			// With no mesh or no indices the previous bounds stay and boundsAreUpToDate is left as
			// it was.
			if (meshIndex < 0 || numIndices == 0)
			{
				return;
			}
			theMesh = theModel.meshArray[meshIndex];
			if (theMesh.numLocs == 0)
			{
				return;
			}
			// Refreshing stale mesh bounds also invalidates this group's bounds, so the box is
			// recomputed below even if it was marked current.
			if (!theMesh.boundsAreUpToDate) // first guarantee the mesh bounds are up to date
			{
				theMesh.calculateBounds();
				boundsAreUpToDate = false;
			}
			if (boundsAreUpToDate) { return; }
			boundsAreUpToDate = true;

			float[] locArray = theMesh.locArray;

			// Locations are packed three floats per vertex; index 5 reads x, y, z at 15, 16, 17.
			// The first vertex seeds min and max so no sentinel values are needed.
			indice = indiceArray[0] * 3;
			minimumX = locArray[indice]; maximumX = locArray[indice];
			minimumY = locArray[indice + 1]; maximumY = locArray[indice + 1];
			minimumZ = locArray[indice + 2]; maximumZ = locArray[indice + 2];
			for (int i = 1; i < numIndices; ++i)
			{
				indice = indiceArray[i] * 3;
				if (locArray[indice] < minimumX) { minimumX = locArray[indice]; }
				if (locArray[indice] > maximumX) { maximumX = locArray[indice]; }
				if (locArray[indice + 1] < minimumY) { minimumY = locArray[indice + 1]; }
				if (locArray[indice + 1] > maximumY) { maximumY = locArray[indice + 1]; }
				if (locArray[indice + 2] < minimumZ) { minimumZ = locArray[indice + 2]; }
				if (locArray[indice + 2] > maximumZ) { maximumZ = locArray[indice + 2]; }
			}
			minX = minimumX;
			maxX = maximumX;
			minY = minimumY;
			maxY = maximumY;
			minZ = minimumZ;
			maxZ = maximumZ;
		}

		/* A set of indices in an OpenGL triangles mode is defined by location of the vertex in
		 * a particular order for connecting locations (call them a, b, c).  Line segment ab
		 * might be share by another triangle, say located at ba, but clockwise order is different.
		 * Regardless, we don't want to draw the same line twice for a translucent wireframe, so
		 * we eliminate duplicate locations.  We could also find and eliminate duplicate indices,
		 * since those result in the same line between vertexes, or just eliminating the same visual
		 * line between two locations but skipping eliminating locations.  However, locations is
		 * simpliest.  Normals, UVs etc. are associated with locations.
		 */

		public void createWireframeIndices()
		{
			// Returns early if edges were already built, whether still held in the array or
			// already moved to a buffer.
			if (wireframeNumIndices != 0 && (wireframeIndices != null || wireframeBufferID != kNullBuffer)) // created previously
			{
				return;
			}
			if (numIndices == 0 || indiceArray == null)
			{
				return;
			}
			// Each triangle gives at most three edges of two indices, so 3 indices need at most 6
			// slots and numIndices * 2 is the upper bound.
			wireframeIndices = new int[numIndices * 2];
			wireframeNumIndices = 0;
			// Assumes numIndices is a multiple of three; each step adds the edges ab, bc and ca.
			for (int i = 0; i < numIndices; i += 3) // three indices line up to three vertices
			{
				addWireframeLine(indiceArray[i], indiceArray[i + 1]);
				addWireframeLine(indiceArray[i + 1], indiceArray[i + 2]);
				addWireframeLine(indiceArray[i + 2], indiceArray[i]);
			}
			int[] newIndices = new int[wireframeNumIndices]; // chop down the wireframe indices down to the exact number
			for (int i = 0; i < wireframeNumIndices; i++) { newIndices[i] = wireframeIndices[i]; }
			wireframeIndices = newIndices;
			newIndices = null;
		}

		/// <summary>
		/// Swaps the first and third index of each triangle, so (a,b,c) becomes (c,b,a) and winding
		/// flips. Every parallel per-index array gets the same swap to keep entries lined up.
		/// </summary>
		public void reverseFaces()
		{
			int holder;
			if (indiceArray != null)
			{
				for (int i = 0; i < numIndices; i += 3)
				{
					holder = indiceArray[i];
					indiceArray[i] = indiceArray[i + 2];
					indiceArray[i + 2] = holder;
				}
			}
			if (indicesLocs != null)
			{
				for (int i = 0; i < numIndices; i += 3)
				{
					holder = indicesLocs[i];
					indicesLocs[i] = indicesLocs[i + 2];
					indicesLocs[i + 2] = holder;
				}
			}
			if (indicesUVs != null)
			{
				for (int i = 0; i < numIndices; i += 3)
				{
					holder = indicesUVs[i];
					indicesUVs[i] = indicesUVs[i + 2];
					indicesUVs[i + 2] = holder;
				}
			}
			if (indicesNormals != null)
			{
				for (int i = 0; i < numIndices; i += 3)
				{
					holder = indicesNormals[i];
					indicesNormals[i] = indicesNormals[i + 2];
					indicesNormals[i + 2] = holder;
				}
			}
			if (smoothGroupArray != null)
			{
				for (int i = 0; i < numIndices; i += 3)
				{
					holder = smoothGroupArray[i];
					smoothGroupArray[i] = smoothGroupArray[i + 2];
					smoothGroupArray[i + 2] = holder;
				}
			}
		}

		/// <summary>
		/// Moves the indices from position numKept onward into receiver; with 9 indices and numKept
		/// 6, this keeps 6 and receiver gets the last 3. Only indiceArray is divided.
		/// </summary>
		public void splitIndices(int numKept, MdlGroup receiver)
		{
			// Out-of-range counts, including numKept equal to numIndices, leave both groups
			// untouched.
			if (numKept < 0 || numKept >= numIndices)
			{
				return;
			}
			// Any indices receiver already had are discarded and replaced, not appended to.
			if (receiver.indiceArray != null)
			{
				receiver.indiceArray = null;
				receiver.numIndices = 0;
			}
			int[] currentIndices = indiceArray;
			int currentNumIndices = numIndices;
			numIndices = numKept;
			indiceArray = new int[numIndices];
			for (int i = 0; i < numIndices; ++i)
			{
				indiceArray[i] = currentIndices[i];
			}
			receiver.numIndices = currentNumIndices - numKept;
			receiver.indiceArray = new int[receiver.numIndices];
			for (int i = 0; i < receiver.numIndices; ++i)
			{
				receiver.indiceArray[i] = currentIndices[numKept + i];
			}
			currentIndices = null;
		}

		/// <summary>
		/// Writes the group as a scope opened by startTag and closed by writeEndTag, with quoted
		/// group, material and mesh names, a disabled marker and the index list.
		/// </summary>
		public void fileWrite(
			MdlModel theModel,
			FileWriter fileWriter,
			int startTag, int groupIndex)
		{
			int materialIndex, meshIndex;
			MdlMaterial theMaterial;
			MdlMesh theMesh;

			// Empty names are filled in place on this group, the material and the mesh, so the
			// model keeps the generated names after writing.
			if (groupName == null || groupName.Length == 0) { groupName = "Group " + groupIndex.ToString(); }
			fileWriter.writeTagWithString(startTag, "\"" + groupName + "\"", '[');

			materialIndex = this.materialIndex;
			if (materialIndex >= 0)
			{
				theMaterial = theModel.materialArray[materialIndex];
				if (theMaterial.materialName == null || theMaterial.materialName.Length == 0) {
					theMaterial.materialName = "Material " + materialIndex.ToString();
				}
				fileWriter.writeTagWithString(kTagMaterial, "\"" + theMaterial.materialName + "\"", ' ');
			}

			meshIndex = this.meshIndex;
			if (meshIndex >= 0)
			{
				theMesh = theModel.meshArray[meshIndex];
				if (theMesh.meshName == null || theMesh.meshName.Length == 0) {
					theMesh.meshName = "Mesh " + meshIndex.ToString();
				}
				fileWriter.writeTagWithString(kTagMesh, "\"" + theMesh.meshName + "\"", ' ');
			}

			if (disabled)
			{
				fileWriter.writeTag(kTagDisabled, ' ');
			}

			// The count goes before the index array because fileRead allocates the array from the
			// count before it reads the values.
			if (numIndices != 0)
			{
				fileWriter.writeTagWithInt(kTagNumIndices, numIndices, ' ');
				fileWriter.theFile.appendNewLine();
				fileWriter.writeTagWithIntArray(kTagIndices, indiceArray, numIndices, '\0');
				fileWriter.theFile.appendNewLine();
			}

			fileWriter.writeEndTag(); // kTagGroup
		}

		/// <summary>
		/// Reads fields until the end tag of the group scope; unknown tags are skipped with their
		/// contents.
		/// </summary>
		public void fileRead(FileReader dataReader)
		{
			// The group name is the data attached to the tag that opened this scope, already read
			// by the caller.
			groupName = dataReader.readData;
			while (dataReader.readNextTag() && dataReader.readTag != FileReader.kIntEndTag)
			{
				if (dataReader.readTag == kTagMaterial)
				{
					materialName = dataReader.readData;
				}
				if (dataReader.readTag == kTagMesh)
				{
					meshName = dataReader.readData;
				}
				else if (dataReader.readTag == kTagDisabled)
				{
					disabled = true;
				}
				else if (dataReader.readTag == kTagNumIndices)
				{
					// Keeps the current count if the value cannot be read, and clamps negative
					// values to zero before allocating.
					numIndices = dataReader.readDataAsInt(numIndices);
					if (numIndices < 0) { numIndices = 0; }
					indiceArray = new int[numIndices]; // will read into this next
				}
				else if (dataReader.readTag == kTagIndices)
				{
					// Fills the array allocated by the count tag and stores the number of values
					// actually read; a file that lists indices before their count would hit a null
					// array here.
					numIndices = dataReader.readDataAsIntArray(indiceArray, numIndices);
				}

				else // skip unrecognized data fields-may be empty
				{
					dataReader.skipScopeOfTag();
				}
			}
			return;
		}

		/// <summary>
		/// Makes one flag per triangle (numIndices / 3), all set to defaultValue, replacing any
		/// earlier flags.
		/// </summary>
		public void createFaceFlags(bool defaultValue)
		{
			if (faceFlags != null)
			{
				faceFlags = null;
			}
			int numFaces = numIndices / 3;
			faceFlags = new bool[numFaces];
			for (int j = 0; j < numFaces; ++j)
			{
				faceFlags[j] = defaultValue;
			}
		}

		/* Set the values of faces flags that are within radius.
		 */
		public void setFaceFlags(MdlModel theModel, double locX, double locY, double locZ, double radius, bool value)
		{
			// Does nothing until createFaceFlags has run.
			if (faceFlags == null) { return; }
			double deltaX, deltaY, deltaZ;
			int faceIndex = 0;
			MdlMesh theMesh = theModel.meshArray[meshIndex];
			for (int j = 0; j < numIndices; j += 3)
			{
				// A face is changed if any one of its three vertices is strictly closer than
				// radius; the break stops checking once that is found. Faces out of range keep
				// their old flag.
				for (int k = j; k < (j + 3); ++k)
				{
					int theIndice = indiceArray[k] * 3;
					deltaX = theMesh.locArray[theIndice] - locX;
					deltaY = theMesh.locArray[theIndice + 1] - locY;
					deltaZ = theMesh.locArray[theIndice + 2] - locZ;
					if (Math.Sqrt(deltaX * deltaX + deltaY * deltaY + deltaZ * deltaZ) < radius)
					{
						faceFlags[faceIndex] = value;
						break;
					}
				}
				++faceIndex;
			}
		}

		/// <summary>
		/// Same selection, centred on the location of the vertex that indice refers to.
		/// </summary>
		public void setFaceFlags(MdlModel theModel, int indice, double radius, bool value)
		{
			MdlMesh theMesh = theModel.meshArray[meshIndex];
			// Scales to the first of the three floats of that location, matching the layout of
			// locArray.
			indice *= 3;
			setFaceFlags(theModel, theMesh.locArray[indice], theMesh.locArray[indice + 1], theMesh.locArray[indice + 2], radius, value);
		}

		/* Indices are shifted by compacting */

		public void deleteFlaggedFaces()
		{
			// Needs the flags from createFaceFlags; each flag refers to the triangle numbering in
			// place when the flags were set.
			if (faceFlags == null) { return; }
			int numFaces = numIndices / 3;
			// i is the first index of the current face; it starts at the last triangle and steps
			// back three per face.
			int i = numIndices - 3;
			// Walking from the last face down means shifting later indices left never moves a face
			// that is still to be checked. With 9 indices and face 1 flagged, entries 6 to 8 move
			// to 3 to 5 and numIndices becomes 6.
			for (int face = numFaces - 1; face >= 0; --face)
			{
				if (faceFlags[face])
				{
					for (int j = i + 3; j < numIndices; ++j)
					{
						indiceArray[j - 3] = indiceArray[j];
					}
					numIndices -= 3;
				}
				i = i - 3;
			}
		}

		/// <summary>
		/// Finds the triangle whose point from vectorIntersection is nearest inLocation, fills
		/// outVertice with that point and blended normal and bone data, and returns the straight
		/// distance.
		/// </summary>
		public double closestLocation(MdlModel theModel, MdlVertice outVertice, MathVec3 inLocation)
		{
			MdlMesh theMesh;
			double bestDistance;
			int bestFace;
			MathVec3 tempLocation;
			GeoTriangle tempTriangle, bestTriangle;
			int theIndice;
			double segment1Distance, segment2Distance, segment3Distance, multiplier;

			tempLocation = new MathVec3();
			theMesh = theModel.meshArray[meshIndex];
			tempTriangle = new GeoTriangle();
			bestTriangle = new GeoTriangle();
			// bestFace stays 0 and bestDistance at MaxValue if no triangle is closer; bestFace is
			// the offset of the triangle's first index, not a face number.
			bestDistance = double.MaxValue;
			bestFace = 0;
			for (int j = 0; j < numIndices; j += 3)
			{
				theIndice = indiceArray[j] * 3;
				tempTriangle.loc1.x = theMesh.locArray[theIndice];
				tempTriangle.loc1.y = theMesh.locArray[theIndice + 1];
				tempTriangle.loc1.z = theMesh.locArray[theIndice + 2];
				theIndice = indiceArray[j + 1] * 3;
				tempTriangle.loc2.x = theMesh.locArray[theIndice];
				tempTriangle.loc2.y = theMesh.locArray[theIndice + 1];
				tempTriangle.loc2.z = theMesh.locArray[theIndice + 2];
				theIndice = indiceArray[j + 2] * 3;
				tempTriangle.loc3.x = theMesh.locArray[theIndice];
				tempTriangle.loc3.y = theMesh.locArray[theIndice + 1];
				tempTriangle.loc3.z = theMesh.locArray[theIndice + 2];
				// Compared by squared distance to avoid a square root per triangle; the root is
				// taken once on return.
				tempTriangle.vectorIntersection(inLocation, tempLocation);
				double distance = inLocation.distanceSquared(tempLocation);
				if (distance < bestDistance)
				{
					bestDistance = distance;
					bestFace = j;
					bestTriangle.copy(tempTriangle);
					outVertice.loc.copy(tempLocation);
				}
			}
			// Builds vertex weights from distances: with distances 1, 2, 3 the sum is 6, giving 5,
			// 4, 3, which sum to 12, so weights are 5/12, 4/12, 3/12. Nearer vertices weigh more
			// and the three always sum to one.
			segment1Distance = outVertice.loc.distance(bestTriangle.loc1);
			segment2Distance = outVertice.loc.distance(bestTriangle.loc2);
			segment3Distance = outVertice.loc.distance(bestTriangle.loc3);
			multiplier = segment1Distance + segment2Distance + segment3Distance;
			segment1Distance = multiplier - segment1Distance;
			segment2Distance = multiplier - segment2Distance;
			segment3Distance = multiplier - segment3Distance;
			multiplier = segment1Distance + segment2Distance + segment3Distance;
			segment1Distance = segment1Distance / multiplier;
			segment2Distance = segment2Distance / multiplier;
			segment3Distance = segment3Distance / multiplier;

			if (theMesh.numNormals != 0)
			{
				// Blends the three vertex normals by those weights, then normalizes, because a
				// weighted sum of unit vectors is usually shorter than one.
				theIndice = indiceArray[bestFace] * 3;
				outVertice.normal.x = theMesh.normalArray[theIndice] * segment1Distance;
				outVertice.normal.y = theMesh.normalArray[theIndice + 1] * segment1Distance;
				outVertice.normal.z = theMesh.normalArray[theIndice + 2] * segment1Distance;
				theIndice = indiceArray[bestFace + 1] * 3;
				outVertice.normal.x += theMesh.normalArray[theIndice] * segment2Distance;
				outVertice.normal.y += theMesh.normalArray[theIndice + 1] * segment2Distance;
				outVertice.normal.z += theMesh.normalArray[theIndice + 2] * segment2Distance;
				theIndice = indiceArray[bestFace + 2] * 3;
				outVertice.normal.x += theMesh.normalArray[theIndice] * segment3Distance;
				outVertice.normal.y += theMesh.normalArray[theIndice + 1] * segment3Distance;
				outVertice.normal.z += theMesh.normalArray[theIndice + 2] * segment3Distance;
				outVertice.normal.normalize();
			}

			// bone indexes

			if (theMesh.numBoneIndexes != 0 && theMesh.numBoneWeights != 0)
			{
				// Each vertex has four bone slots (index * 4), so three vertices give at most 12
				// distinct bones.
				int[] boneIndexArray = new int[12];
				double[] boneWeightArray = new double[12];
				int numBoneIndexes = 0;
				for (int j = 0; j < 12; ++j)
				{
					boneIndexArray[j] = 0;
					boneWeightArray[j] = 0.0;
				}

				theIndice = indiceArray[bestFace] * 4;
				for (int j = 0; j < 4; ++j)
				{
					numBoneIndexes = addBoneUsage(theMesh.boneIndexArray[theIndice + j], theMesh.boneWeightArray[theIndice + j] * segment1Distance, boneIndexArray, boneWeightArray, numBoneIndexes);
				}

				theIndice = indiceArray[bestFace + 1] * 4;
				for (int j = 0; j < 4; ++j)
				{
					numBoneIndexes = addBoneUsage(theMesh.boneIndexArray[theIndice + j], theMesh.boneWeightArray[theIndice + j] * segment2Distance, boneIndexArray, boneWeightArray, numBoneIndexes);
				}

				theIndice = indiceArray[bestFace + 2] * 4;
				for (int j = 0; j < 4; ++j)
				{
					numBoneIndexes = addBoneUsage(theMesh.boneIndexArray[theIndice + j], theMesh.boneWeightArray[theIndice + j] * segment3Distance, boneIndexArray, boneWeightArray, numBoneIndexes);
				}

				// Exchange sort by weight, largest first, moving each bone index with its weight
				// so that the four strongest come first.
				for (int j = 0; j < numBoneIndexes; ++j)
				{
					for (int k = j + 1; k < numBoneIndexes; ++k)
					{
						if (boneWeightArray[k] > boneWeightArray[j])
						{
							double holderDouble = boneWeightArray[j];
							boneWeightArray[j] = boneWeightArray[k];
							boneWeightArray[k] = holderDouble;
							int holderInt = boneIndexArray[j];
							boneIndexArray[j] = boneIndexArray[k];
							boneIndexArray[k] = holderInt;
						}
					}
				}

				// Only the four heaviest bones are kept; their weights are divided by their sum so
				// the output weights add up to one.
				outVertice.boneIndex.x = boneIndexArray[0];
				outVertice.boneIndex.y = boneIndexArray[1];
				outVertice.boneIndex.z = boneIndexArray[2];
				outVertice.boneIndex.w = boneIndexArray[3];
				outVertice.boneWeight.x = boneWeightArray[0];
				outVertice.boneWeight.y = boneWeightArray[1];
				outVertice.boneWeight.z = boneWeightArray[2];
				outVertice.boneWeight.w = boneWeightArray[3];
				multiplier = outVertice.boneWeight.x + outVertice.boneWeight.y + outVertice.boneWeight.z + outVertice.boneWeight.w;
				outVertice.boneWeight.x = outVertice.boneWeight.x / multiplier;
				outVertice.boneWeight.y = outVertice.boneWeight.y / multiplier;
				outVertice.boneWeight.z = outVertice.boneWeight.z / multiplier;
				outVertice.boneWeight.w = outVertice.boneWeight.w / multiplier;
			}

			bestTriangle.dispose();
			tempTriangle.dispose();

			// bestDistance is squared, so the root gives the real distance.
			return Math.Sqrt(bestDistance);
		}

		/// <summary>
		/// Like closestLocation but for the nearest triangle hit by inLine, filtered by which side
		/// was hit; returns the entry distance, or -1.0 when nothing is hit.
		/// </summary>
		public double intersectLine(MdlModel theModel, MdlVertice outVertice, GeoLine inLine, bool allowFrontFace, bool allowBackFace)
		{
			GeoRaySect tempIntersect;

			tempIntersect = new GeoRaySect(true, true, true, true);

			MdlMesh theMesh;
			double bestDistance;
			int bestFace;
			MathVec3 tempLocation;
			GeoTriangle tempTriangle, bestTriangle;
			int theIndice;
			double segment1Distance, segment2Distance, segment3Distance, multiplier;

			tempLocation = new MathVec3();
			theMesh = theModel.meshArray[meshIndex];
			tempTriangle = new GeoTriangle();
			bestTriangle = new GeoTriangle();
			bestDistance = double.MaxValue;
			bestFace = 0;
			for (int j = 0; j < numIndices; j += 3)
			{
				theIndice = indiceArray[j] * 3;
				tempTriangle.loc1.x = theMesh.locArray[theIndice];
				tempTriangle.loc1.y = theMesh.locArray[theIndice + 1];
				tempTriangle.loc1.z = theMesh.locArray[theIndice + 2];
				theIndice = indiceArray[j + 1] * 3;
				tempTriangle.loc2.x = theMesh.locArray[theIndice];
				tempTriangle.loc2.y = theMesh.locArray[theIndice + 1];
				tempTriangle.loc2.z = theMesh.locArray[theIndice + 2];
				theIndice = indiceArray[j + 2] * 3;
				tempTriangle.loc3.x = theMesh.locArray[theIndice];
				tempTriangle.loc3.y = theMesh.locArray[theIndice + 1];
				tempTriangle.loc3.z = theMesh.locArray[theIndice + 2];

				// Return false if there is not an intersection.

				if (tempTriangle.intersectsLine(inLine, tempIntersect))
				{
					// Farther hits are dropped before the side test, so only a closer hit can
					// replace the current best.
					if (tempIntersect.distanceToEntry >= bestDistance) { continue; }

					// Check for intersection on the front and back sides of the plane.

					if ((allowFrontFace && !inLine.lineRay.hitBackSide) || (allowBackFace && inLine.lineRay.hitBackSide))
					{
						bestDistance = tempIntersect.distanceToEntry;
						bestFace = j;
						bestTriangle.copy(tempTriangle);
						outVertice.loc.copy(tempIntersect.pointOfEntry);
					}
				}
			}
			// MaxValue means no triangle passed both tests; the temporaries are released before
			// the -1.0 return.
			if (bestDistance == double.MaxValue)
			{
				bestTriangle.dispose();
				tempTriangle.dispose();
				return -1.0;
			}
			// Same distance-based vertex weighting as in closestLocation, applied to the hit
			// point.
			segment1Distance = outVertice.loc.distance(bestTriangle.loc1);
			segment2Distance = outVertice.loc.distance(bestTriangle.loc2);
			segment3Distance = outVertice.loc.distance(bestTriangle.loc3);
			multiplier = segment1Distance + segment2Distance + segment3Distance;
			segment1Distance = multiplier - segment1Distance;
			segment2Distance = multiplier - segment2Distance;
			segment3Distance = multiplier - segment3Distance;
			multiplier = segment1Distance + segment2Distance + segment3Distance;
			segment1Distance = segment1Distance / multiplier;
			segment2Distance = segment2Distance / multiplier;
			segment3Distance = segment3Distance / multiplier;

			if (theMesh.numNormals != 0)
			{
				theIndice = indiceArray[bestFace] * 3;
				outVertice.normal.x = theMesh.normalArray[theIndice] * segment1Distance;
				outVertice.normal.y = theMesh.normalArray[theIndice + 1] * segment1Distance;
				outVertice.normal.z = theMesh.normalArray[theIndice + 2] * segment1Distance;
				theIndice = indiceArray[bestFace + 1] * 3;
				outVertice.normal.x += theMesh.normalArray[theIndice] * segment2Distance;
				outVertice.normal.y += theMesh.normalArray[theIndice + 1] * segment2Distance;
				outVertice.normal.z += theMesh.normalArray[theIndice + 2] * segment2Distance;
				theIndice = indiceArray[bestFace + 2] * 3;
				outVertice.normal.x += theMesh.normalArray[theIndice] * segment3Distance;
				outVertice.normal.y += theMesh.normalArray[theIndice + 1] * segment3Distance;
				outVertice.normal.z += theMesh.normalArray[theIndice + 2] * segment3Distance;
				outVertice.normal.normalize();
			}

			// bone indexes

			if (theMesh.numBoneIndexes != 0 && theMesh.numBoneWeights != 0)
			{
				int[] boneIndexArray = new int[12];
				double[] boneWeightArray = new double[12];
				int numBoneIndexes = 0;
				for (int j = 0; j < 12; ++j)
				{
					boneIndexArray[j] = 0;
					boneWeightArray[j] = 0.0;
				}

				theIndice = indiceArray[bestFace] * 4;
				for (int j = 0; j < 4; ++j)
				{
					numBoneIndexes = addBoneUsage(theMesh.boneIndexArray[theIndice + j], theMesh.boneWeightArray[theIndice + j] * segment1Distance, boneIndexArray, boneWeightArray, numBoneIndexes);
				}

				theIndice = indiceArray[bestFace + 1] * 4;
				for (int j = 0; j < 4; ++j)
				{
					numBoneIndexes = addBoneUsage(theMesh.boneIndexArray[theIndice + j], theMesh.boneWeightArray[theIndice + j] * segment2Distance, boneIndexArray, boneWeightArray, numBoneIndexes);
				}

				theIndice = indiceArray[bestFace + 2] * 4;
				for (int j = 0; j < 4; ++j)
				{
					numBoneIndexes = addBoneUsage(theMesh.boneIndexArray[theIndice + j], theMesh.boneWeightArray[theIndice + j] * segment3Distance, boneIndexArray, boneWeightArray, numBoneIndexes);
				}

				for (int j = 0; j < numBoneIndexes; ++j)
				{
					for (int k = j + 1; k < numBoneIndexes; ++k)
					{
						if (boneWeightArray[k] > boneWeightArray[j])
						{
							double holderDouble = boneWeightArray[j];
							boneWeightArray[j] = boneWeightArray[k];
							boneWeightArray[k] = holderDouble;
							int holderInt = boneIndexArray[j];
							boneIndexArray[j] = boneIndexArray[k];
							boneIndexArray[k] = holderInt;
						}
					}
				}

				outVertice.boneIndex.x = boneIndexArray[0];
				outVertice.boneIndex.y = boneIndexArray[1];
				outVertice.boneIndex.z = boneIndexArray[2];
				outVertice.boneIndex.w = boneIndexArray[3];
				outVertice.boneWeight.x = boneWeightArray[0];
				outVertice.boneWeight.y = boneWeightArray[1];
				outVertice.boneWeight.z = boneWeightArray[2];
				outVertice.boneWeight.w = boneWeightArray[3];
				multiplier = outVertice.boneWeight.x + outVertice.boneWeight.y + outVertice.boneWeight.z + outVertice.boneWeight.w;
				outVertice.boneWeight.x = outVertice.boneWeight.x / multiplier;
				outVertice.boneWeight.y = outVertice.boneWeight.y / multiplier;
				outVertice.boneWeight.z = outVertice.boneWeight.z / multiplier;
				outVertice.boneWeight.w = outVertice.boneWeight.w / multiplier;
			}

			bestTriangle.dispose();
			tempTriangle.dispose();

			return bestDistance;
		}

		/// <summary>
		/// Adds a weighted bone to the running list: the weight is added to an existing entry with
		/// the same bone, otherwise a new entry is appended. Returns the new count.
		/// </summary>
		private int addBoneUsage(int boneIndex, double boneWeight, int[] boneIndexes, double[] boneWeights, int numBoneIndexes)
		{
			// Zero weights add no entry, so unused bone slots do not take room in the 12-entry
			// list.
			if (boneWeight == 0.0) { return numBoneIndexes; }
			for (int i = 0; i < numBoneIndexes; ++i)
			{
				if (boneIndexes[i] == boneIndex)
				{
					boneWeights[i] += boneWeight;
					return numBoneIndexes;
				}
			}
			// The caller sizes the arrays at 12, which covers four slots times three vertices.
			boneIndexes[numBoneIndexes] = boneIndex;
			boneWeights[numBoneIndexes] = boneWeight;
			++numBoneIndexes;
			return numBoneIndexes;
		}
	}
}
