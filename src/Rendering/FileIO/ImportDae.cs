/*
 * Imports the first triangle list of a COLLADA (.dae) text file into a new mesh and surface group
 * on the given model. The whole file is flattened to one lowercase line, and plain string searches
 * then walk it: the triangles element gives the triangle count and its inputs, each input's source
 * id leads to a float_array of positions, uvs or normals, and the <p> list is split into separate
 * location, uv and normal index arrays. Any missing triangle count, index list or vertex input
 * makes the call return false.
 */
using System;
using System.Globalization;

using Rendering.Model;
using Rendering.Platform;

namespace Rendering.FileIO {
	public class ImportDae {
		/// <summary>
		/// Marks which triangle input a parsed semantic attribute belongs to; none means the input
		/// is ignored.
		/// </summary>
		private enum dataType {
			none,
			vertice,
			texCoord,
			normal
		}

		public ImportDae() {
		}



		/// <summary>
		/// Returns false when the file cannot be read, has no triangles block, has an unusable
		/// count, or has index data that does not fit the inputs. The mesh is added before these
		/// later checks, so a false return can still leave an empty mesh on the model.
		/// </summary>
		public bool loadDaeFile(string pathName,string fileName,MdlModel theModel) {
			MyFile theFile;

			theFile=new MyFile(pathName,fileName);
			theFile.loadTextFromFile(true);
			if(theFile.fileText==null) {
				theFile.dispose();
				theFile=null;
				return false;
			}

			// clean up file text

			theFile.fileText=theFile.fileText.Replace("\r\n","\n");
			// Line breaks and tabs become spaces, and runs of spaces collapse to one, so each
			// float or index list can later be split on a single space.
			theFile.fileText=theFile.fileText.Replace("\n"," ");
			theFile.fileText=theFile.fileText.Replace("\t"," ");
			while(theFile.fileText.Contains("  ")) {
				theFile.fileText=theFile.fileText.Replace("  "," ");
			}
			// Removing spaces next to tags lets "<p>" be found exactly and makes the text between
			// '>' and '<' start and end with a token.
			theFile.fileText=theFile.fileText.Replace("> ",">");
			theFile.fileText=theFile.fileText.Replace(" <","<");
			// All later matches use lowercase literals, so ids and semantics are matched without
			// regard to case.
			string txt=theFile.fileText.ToLower();
			theFile.dispose();
			theFile=null;

			// create new mesh

			int newMeshIndex=theModel.addEmptyMesh();
			MdlMesh newMesh=theModel.meshArray[newMeshIndex];

			string indexerIDs=null;
			string uvsID=null;
			string normsID=null;

			int locsInputOffset=-1;
			int uvsInputOffset=-1;
			int normsInputOffset=-1;

			int indexNum=0,inNum=0;

			string trimmedStr;
			int pos,e1,value;
			dataType type;

			int trianglesStart=txt.IndexOf("<triangles");
			int trianglesEnd;
			if(trianglesStart<0) {
				// there are no triangles to import, get out of here
				trianglesEnd=-1;
			} else {
				// Every triangle search below is bounded by this range, so only the first
				// triangles element in the file is used.
				trianglesEnd=txt.IndexOf("</triangles",trianglesStart);
			}
			if(trianglesEnd<0) {
				// get out of here, no triangles
				return false;
			}

			indexNum=0;
			trimmedStr="count=\"";
			// The triangle count, not the number of indices; each triangle takes three corners.
			pos=txt.IndexOf(trimmedStr,trianglesStart,trianglesEnd-trianglesStart);
			if(pos>=0) {
				pos+=trimmedStr.Length;
				e1=txt.IndexOf("\"",pos,trianglesEnd-pos);
				if(e1>=0) {
					trimmedStr=txt.Substring(pos,e1-pos);
					if(!int.TryParse(trimmedStr,NumberStyles.Integer,CultureInfo.InvariantCulture,out indexNum)) {
						indexNum=0;
					}
				}
			}
			// The upper bound keeps indexNum*3, which sizes the index arrays, from overflowing an
			// int.
			if(indexNum<=0 || indexNum>int.MaxValue/3) {
				return false;
			}

			pos=trianglesStart;
			do {
				type=dataType.none;
				// Stepping one character past the last match keeps IndexOf from finding the same
				// input again; the loop ends once no further input lies before trianglesEnd.
				pos++;
				pos=txt.IndexOf("<input",pos,trianglesEnd-pos);
				if(pos>=0) {
					// get input semantic
					trimmedStr=null;
					trimmedStr="semantic=\"";
					// The attribute is searched from the input tag up to trianglesEnd, not only
					// within that tag, so an input that lacks it picks up the value from a later
					// input.
					e1=txt.IndexOf(trimmedStr,pos,trianglesEnd-pos);
					if(e1>=0) {
						e1+=trimmedStr.Length;
						value=txt.IndexOf("\"",e1,trianglesEnd-e1);
						if(value>=0) {
							trimmedStr=txt.Substring(e1,value-e1);
						}
					}
					if(trimmedStr!=null) {
						if(trimmedStr.Equals("vertex")) {
							type=dataType.vertice;
						} else if(trimmedStr.Equals("texcoord")) {
							type=dataType.texCoord;
						} else if(trimmedStr.Equals("normal")) {
							type=dataType.normal;
						}
					}
				}

				if(type!=dataType.none) {
					// get input offset
					inNum=-1;
					trimmedStr="offset=\"";
					e1=txt.IndexOf(trimmedStr,pos,trianglesEnd-pos);
					if(e1>=0) {
						e1+=trimmedStr.Length;
						value=txt.IndexOf("\"",e1,trianglesEnd-e1);
						if(value>=0) {
							trimmedStr=txt.Substring(e1,value-e1);
							if(!int.TryParse(trimmedStr,NumberStyles.Integer,CultureInfo.InvariantCulture,out inNum)) {
								inNum=-1;
							}
						}
					}
					if(inNum>=0) {
						// this input has an offset
						if(type==dataType.vertice) {
							locsInputOffset=inNum;
						} else if(type==dataType.texCoord) {
							uvsInputOffset=inNum;
						} else if(type==dataType.normal) {
							normsInputOffset=inNum;
						}
					}
				}

				if(type!=dataType.none) {
					// get input source
					trimmedStr=null;
					trimmedStr="source=\"";
					e1=txt.IndexOf(trimmedStr,pos,trianglesEnd-pos);
					if(e1>=0) {
						e1+=trimmedStr.Length;
						// Source references are written as "#id"; the hash is dropped so the value
						// can be matched against an id attribute.
						if(txt[e1]=='#') {
							e1++;
						}
						value=txt.IndexOf("\"",e1,trianglesEnd-e1);
						if(value>=0) {
							trimmedStr=txt.Substring(e1,value-e1);
						}
					}
					if(trimmedStr!=null) {
						// this input has a source
						if(type==dataType.vertice) {
							indexerIDs=trimmedStr;
						} else if(type==dataType.texCoord) {
							uvsID=trimmedStr;
						} else if(type==dataType.normal) {
							normsID=trimmedStr;
						}
					}
				}
			} while(pos>=0);

			if(indexerIDs!=null) {
				// actually get the source of the source
				indexerIDs="id=\""+indexerIDs+"\"";
				trimmedStr=null;
				pos=txt.IndexOf(indexerIDs);
				if(pos>=0) {
					trimmedStr="source=\"";
					e1=txt.IndexOf(trimmedStr,pos);
					if(e1>=0) {
						e1+=trimmedStr.Length;
						if(e1<txt.Length && txt[e1]=='#') {
							e1++;
						}
						value=txt.IndexOf("\"",e1);
						if(value>=0) {
							trimmedStr=txt.Substring(e1,value-e1);
						}
					}
				}
				indexerIDs=trimmedStr;
			}

			if(indexerIDs!=null) {
				indexerIDs="id=\""+indexerIDs+"\"";
				pos=txt.IndexOf(indexerIDs);
				if(pos>=0) {
					// the positions must be the first child array
					pos=txt.IndexOf("<float_array",pos);
				}

				// get count and try to read it as an int
				newMesh.numLocs=0;
				trimmedStr="count=\"";
				e1=(pos>=0?txt.IndexOf(trimmedStr,pos):-1);
				if(e1>=0) {
					e1+=trimmedStr.Length;
					value=txt.IndexOf("\"",e1);
					if(value>=0) {
						trimmedStr=txt.Substring(e1,value-e1);
						// count is the number of floats, so numLocs is three times the number of
						// positions for xyz data.
						if(!int.TryParse(trimmedStr,NumberStyles.Integer,CultureInfo.InvariantCulture,out newMesh.numLocs)) {
							newMesh.numLocs=0;
						}
					}
				}
				trimmedStr=null;
				if(newMesh.numLocs>0) {
					trimmedStr=">";
					e1=txt.IndexOf(trimmedStr,pos);
					if(e1>=0) {
						e1+=trimmedStr.Length;
						value=txt.IndexOf("<",e1);
						if(value>=0) {
							trimmedStr=txt.Substring(e1,value-e1);
						}
					}
				}
				if(trimmedStr!=null) {
					newMesh.locArray=new float[newMesh.numLocs];
					string[] tokens=trimmedStr.Split(' ');
					// With fewer tokens than count, the remaining entries stay 0; tokens beyond
					// count are ignored.
					int maxToken=(tokens.Length<newMesh.numLocs?tokens.Length:newMesh.numLocs);
					for(inNum=0;inNum<maxToken;inNum++) {
						if(!float.TryParse(tokens[inNum],NumberStyles.Float,CultureInfo.InvariantCulture,out newMesh.locArray[inNum])) {
							newMesh.locArray[inNum]=0.0f;
						}
					}
					tokens=null;
					trimmedStr=null;
				} else {
					newMesh.numLocs=0;
				}
			}

			if(uvsID!=null) {
				uvsID="id=\""+uvsID+"\"";
				pos=txt.IndexOf(uvsID);
				if(pos>=0) {
					// the uvs must be the first child array
					pos=txt.IndexOf("<float_array",pos);
				}

				// get count and try to read it as an int
				newMesh.numUVs=0;
				trimmedStr="count=\"";
				e1=(pos>=0?txt.IndexOf(trimmedStr,pos):-1);
				if(e1>=0) {
					e1+=trimmedStr.Length;
					value=txt.IndexOf("\"",e1);
					if(value>=0) {
						trimmedStr=txt.Substring(e1,value-e1);
						if(!int.TryParse(trimmedStr,NumberStyles.Integer,CultureInfo.InvariantCulture,out newMesh.numUVs)) {
							newMesh.numUVs=0;
						}
					}
				}
				trimmedStr=null;
				if(newMesh.numUVs>0) {
					trimmedStr=">";
					e1=txt.IndexOf(trimmedStr,pos);
					if(e1>=0) {
						e1+=trimmedStr.Length;
						value=txt.IndexOf("<",e1);
						if(value>=0) {
							trimmedStr=txt.Substring(e1,value-e1);

						}
					}
				}
				if(trimmedStr!=null) {
					newMesh.uvArray=new float[newMesh.numUVs];
					string[] tokens=trimmedStr.Split(' ');
					int maxToken=(tokens.Length<newMesh.numUVs?tokens.Length:newMesh.numUVs);
					for(inNum=0;inNum<maxToken;inNum++) {
						if(!float.TryParse(tokens[inNum],NumberStyles.Float,CultureInfo.InvariantCulture,out newMesh.uvArray[inNum])) {
							newMesh.uvArray[inNum]=0.0f;
						}
					}
					tokens=null;
					trimmedStr=null;
				} else {
					newMesh.numUVs=0;
				}
			}
			if(newMesh.numUVs!=0) {
				// there are uv coords, check stride
				// if their stride is 3, prune z values so stride becomes 2
				inNum=0;
				trimmedStr="stride=\"";
				// pos is still on the uv float_array, so this takes the first stride attribute
				// after it.
				e1=txt.IndexOf(trimmedStr,pos);
				if(e1>=0) {
					e1+=trimmedStr.Length;
					value=txt.IndexOf("\"",e1);
					if(value>=0) {
						trimmedStr=txt.Substring(e1,value-e1);
						if(!int.TryParse(trimmedStr,NumberStyles.Integer,CultureInfo.InvariantCulture,out inNum)) {
							inNum=0;
						}
					}
				}
				if(inNum==3) {
					// Keeps the first two of each three values; for example 9 floats (three uvw
					// triples) become 6 floats and numUVs becomes 6.
					float[] newUVs=new float[newMesh.numUVs/3*2];
					pos=0;
					for(int i=0;i+2<newMesh.numUVs;i+=3) {
						newUVs[pos++]=newMesh.uvArray[i];
						newUVs[pos++]=newMesh.uvArray[i+1];
					}
					newMesh.numUVs=pos;
					newMesh.uvArray=newUVs;
					newUVs=null;
				}
			}

			if(normsID!=null) {
				normsID="id=\""+normsID+"\"";
				pos=txt.IndexOf(normsID);
				if(pos>=0) {
					// the normals must be the first child array
					pos=txt.IndexOf("<float_array",pos);
				}

				// get count and try to read it as an int
				newMesh.numNormals=0;
				trimmedStr="count=\"";
				e1=(pos>=0?txt.IndexOf(trimmedStr,pos):-1);
				if(e1>=0) {
					e1+=trimmedStr.Length;
					value=txt.IndexOf("\"",e1);
					if(value>=0) {
						trimmedStr=txt.Substring(e1,value-e1);
						if(!int.TryParse(trimmedStr,NumberStyles.Integer,CultureInfo.InvariantCulture,out newMesh.numNormals)) {
							newMesh.numNormals=0;
						}
					}
				}
				trimmedStr=null;
				if(newMesh.numNormals>0) {
					trimmedStr=">";
					e1=txt.IndexOf(trimmedStr,pos);
					if(e1>=0) {
						e1+=trimmedStr.Length;
						value=txt.IndexOf("<",e1);
						if(value>=0) {
							trimmedStr=txt.Substring(e1,value-e1);
						}
					}
				}
				if(trimmedStr!=null) {
					newMesh.normalArray=new float[newMesh.numNormals];
					string[] tokens=trimmedStr.Split(' ');
					int maxToken=(tokens.Length<newMesh.numNormals?tokens.Length:newMesh.numNormals);
					for(pos=0;pos<maxToken;pos++) {
						if(!float.TryParse(tokens[pos],NumberStyles.Float,CultureInfo.InvariantCulture,out newMesh.normalArray[pos])) {
							newMesh.normalArray[pos]=0.0f;
						}
					}
					tokens=null;

				} else {
					newMesh.numNormals=0;
				}
			}

			trimmedStr=null;
			trimmedStr="<p>";
			// Only the first <p> inside the triangles element is read; a token that fails to parse
			// becomes index 0.
			pos=txt.IndexOf(trimmedStr,trianglesStart,trianglesEnd-trianglesStart);
			if(pos>=0) {
				pos+=trimmedStr.Length;
				e1=txt.IndexOf("<",pos);
				if(e1>=0) {
					trimmedStr=txt.Substring(pos,e1-pos);
				}
			}
			int[] origIndex=null;
			int origIndexLen=0;
			if(trimmedStr!=null) {
				string[] tokens=trimmedStr.Split(' ');
				origIndexLen=tokens.Length;
				origIndex=new int[origIndexLen];
				for(pos=0;pos<origIndexLen;pos++) {
					if(!int.TryParse(tokens[pos],NumberStyles.Integer,CultureInfo.InvariantCulture,out origIndex[pos])) {
						origIndex[pos]=0;
					}
				}
				tokens=null;
				trimmedStr=null;
			}
			// Number of interleaved indices per corner; for example 2 triangles with 18 indices in
			// <p> give 18/(2*3) = 3.
			int inputSets=origIndexLen/(indexNum*3);
			// The location offset must pick a slot inside each corner's group of inputSets
			// indices.
			if(origIndex==null || inputSets<=0 || locsInputOffset<0 || locsInputOffset>=inputSets) {
				return false;
			}

			int[] newIndex=origIndex;
			int[] newUVIndex=null;
			int[] newNormsIndex=null;
			origIndexLen=indexNum*3;
			origIndex=new int[origIndexLen];
			// A uv index array is built only when uvs exist and use a different offset than
			// locations; when the offsets match it is left null.
			if(newMesh.numUVs!=0 && uvsInputOffset!=locsInputOffset) {
				if(uvsInputOffset<0 || uvsInputOffset>=inputSets) {
					return false;
				}
				newUVIndex=new int[origIndexLen];
			}
			if(newMesh.numNormals!=0 && normsInputOffset!=locsInputOffset) {
				if(normsInputOffset<0 || normsInputOffset>=inputSets) {
					return false;
				}
				newNormsIndex=new int[origIndexLen];
			}

			int newPos=0;
			// Deinterleaves <p>: corner i starts at i*inputSets, and each stream takes the index
			// at its own offset. With inputSets 3 and offsets 0, 1 and 2, corner 1 takes entries
			// 3, 4 and 5.
			for(int i=0;i<origIndexLen;i++) {
				origIndex[i]=newIndex[newPos+locsInputOffset];
				if(newUVIndex!=null) {
					newUVIndex[i]=newIndex[newPos+uvsInputOffset];
				}
				if(newNormsIndex!=null) {
					newNormsIndex[i]=newIndex[newPos+normsInputOffset];
				}
				newPos+=inputSets;
			}




			// create new surface group
			int newGroupIndex=theModel.addEmptyGroup();
			MdlGroup newGroup=theModel.groupArray[newGroupIndex];

			newGroup.groupName="dae-model";
			newGroup.materialIndex=-1;

			newGroup.meshIndex=newMeshIndex;
			newGroup.numIndices=origIndexLen;
			newGroup.indicesLocs=origIndex;
			newGroup.indicesUVs=newUVIndex;
			newGroup.indicesNormals=newNormsIndex;


			// make sure to flag bounds as dirty
			theModel.boundsAreUpToDate=false;

			// return true for successful dae load
			return true;
		}

	}
}
