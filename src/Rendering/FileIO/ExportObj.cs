/*
 * Writes a model out as Wavefront OBJ text. It writes a header with an mtllib line, then for each
 * mesh its vertex, texture-coordinate and normal lines, followed by the face lines of every group
 * whose meshIndex points at that mesh. Text is gathered in a MyString builder and handed to a
 * MyFile only at the end, so the file is created after the whole model is formatted. Face indices
 * are written relative to the mesh's own vertex block, so each mesh's groups must come right after
 * that mesh's vertices.
 */
using System;

using Rendering.FileIO;
using Rendering.Mathe;
using Rendering.Geometry;
using Rendering.Model;
using Rendering.Platform;

namespace Rendering.FileIO {
	public class ExportObj {

		private const string kNL = "\r\n";

		public ExportObj() {}
	
		/// <summary>
		/// export .obj file from MdlModel.
		/// </summary>
		public void saveObjFile(string pathName, string fileName, MdlModel theModel) {
			MyString saveToObj = new MyString();
			saveToObj.builderBegin();
			saveToObj.appendString("#" + kNL + "# Wavefront OBJ file" + kNL);
			// The material library name replaces each ".obj" in fileName, so "car.obj" becomes
			// "car.mtl".
			saveToObj.appendString("#" + kNL + kNL + "mtllib " + fileName.Replace(".obj", ".mtl") + kNL + kNL);
	
			string partString;
			// Chunks are flushed to the builder once they pass this many characters, so each
			// string concatenation copies a bounded piece rather than the whole mesh's text.
			int breakMax = 8192;	//about eight kBlocks
			int faceOffset = 0;
			int smoothGroup = 0;
			int newSmoothGroup;

			// Runs before any g or usemtl line is built, because those lines refer to groups and
			// materials by name.
			theModel.ensureUniqueMaterialNames();
			theModel.ensureUniqueGroupNames();

			for (int i = 0; i < theModel.numMeshes; i++) {
				MdlMesh mesh = theModel.meshArray[i];
				// locArray holds x, y and z for each vertex, so 12 values give 4 vertices; this
				// count is also the base for this mesh's relative face indices.
				int numLocsAccurate = mesh.numLocs / 3;
				if (mesh.numLocs != 0) {
					partString = "#" + kNL + "# " + numLocsAccurate.ToString() + " vertices (";
					partString = partString + mesh.numLocs.ToString() + " values)" + kNL + "#" + kNL;
					for (int loc = 0; loc < mesh.numLocs; loc += 3) {
						if (partString.Length > breakMax) {
							saveToObj.appendString(partString);
							partString = "";
						}
						// The format prints up to twelve decimals without trailing zeros, so 2.0
						// is written as "2" and 0.25 as "0.25".
						partString = partString + "v " + mesh.locArray[loc + 0].ToString("0.############") + " ";
						partString = partString + mesh.locArray[loc + 1].ToString("0.############") + " ";
						partString = partString + mesh.locArray[loc + 2].ToString("0.############") + kNL;
					}
					saveToObj.appendString(partString);
					partString = null;
				}
				if (mesh.numUVs != 0) {
					partString = "#" + kNL + "# " + numLocsAccurate.ToString() + " texCoords (";
					partString = partString + mesh.numUVs.ToString() + " values)" + kNL + "#" + kNL;
					for (int uv = 0; uv < mesh.numUVs; uv += 2) {
						if (partString.Length > breakMax) {
							saveToObj.appendString(partString);
							partString = "";
						}
						partString = partString + "vt " + mesh.uvArray[uv + 0].ToString("0.############") + " ";
						partString = partString + mesh.uvArray[uv + 1].ToString("0.############") + kNL;
					}
					saveToObj.appendString(partString);
					partString = null;
				}
				if (mesh.numNormals != 0) {
					partString = "#" + kNL + "# " + numLocsAccurate.ToString() + " normals (";
					partString = partString + mesh.numNormals.ToString() + " values)" + kNL + "#" + kNL;
					for (int normal = 0; normal < mesh.numNormals; normal += 3) {
						if (partString.Length > breakMax) {
							saveToObj.appendString(partString);
							partString = "";
						}
						partString = partString + "vn " + mesh.normalArray[normal + 0].ToString("0.############") + " ";
						partString = partString + mesh.normalArray[normal + 1].ToString("0.############") + " ";
						partString = partString + mesh.normalArray[normal + 2].ToString("0.############") + kNL;
					}
					saveToObj.appendString(partString);
					partString = null;
				}

				smoothGroup = -1;

				// Every group is scanned for each mesh, so a mesh's groups are written right after
				// its vertex data, in group order.
				for (int j = 0; j < theModel.numGroups; j++) {
					MdlGroup group = theModel.groupArray[j];
					if (group.meshIndex == i) {

						if (group.numIndices != 0) {

							string groupName = group.groupName;
							partString = "#" + kNL + "# mesh with " + (group.numIndices / 3).ToString() + " faces (";
							partString = partString + group.numIndices.ToString() + " indices)" + kNL + "#" + kNL;
							partString = partString + "g " + group.groupName + kNL;

							// A material index takes priority over a stored name; with neither, no
							// usemtl line is written and the previous usemtl in the file stays in
							// effect.
							if (group.materialIndex >= 0) {
								string materialName = theModel.materialArray[group.materialIndex].materialName;
								partString = partString + "usemtl " + materialName + kNL;
							} else if (group.materialName != null) {
								partString = partString + "usemtl " + group.materialName + kNL;
							}
							// Reset for each group so that the group's first known smoothing value
							// is always written.
							smoothGroup = -1;
							for (int index = 0; index < group.numIndices; index += 3) {
								// Per-mesh values are looked up by the face's first vertex index
								// and per-group values by the face's first index position; with
								// neither, the last value carries over and no s line is added,
								// while -1 never writes one and 0 writes "s off".
								if (mesh.smoothArray != null) {
									newSmoothGroup = mesh.smoothArray[group.indiceArray[index + 0]];
								} else if (group.smoothGroupArray != null) {
									newSmoothGroup = group.smoothGroupArray[index + 0];
								} else {
									newSmoothGroup = smoothGroup;
								}
								if (newSmoothGroup != smoothGroup && newSmoothGroup != -1) {
									smoothGroup = newSmoothGroup;
									if (smoothGroup == 0) {
										partString += "s off" + kNL;
									} else {
										partString = partString + "s " + smoothGroup.ToString() + kNL;
									}
								}
								if (partString.Length > breakMax) {
									saveToObj.appendString(partString);
									partString = "";
								}
								// Negative OBJ indices count back from the latest vertex, so with
								// 4 vertices in this mesh, index 0 becomes -4 and index 3 becomes
								// -1. Faces reference positions only, with no texture-coordinate
								// or normal indices.
								partString = partString + "f " + (group.indiceArray[index + 0] - numLocsAccurate).ToString();
								partString = partString + " " + (group.indiceArray[index + 1] - numLocsAccurate).ToString();
								partString = partString + " " + (group.indiceArray[index + 2] - numLocsAccurate).ToString() + kNL;
							}
							saveToObj.appendString(partString);
							partString = null;
						}
						faceOffset += numLocsAccurate;
					}
				}
			}
	
			saveToObj.builderEnd();
			MyFile theFile = new MyFile(pathName, fileName);
			theFile.fileText = saveToObj.theString;
			saveToObj.dispose();
			saveToObj = null;
			theFile.createTextFile();
			theFile.dispose();
		}
	}
}
