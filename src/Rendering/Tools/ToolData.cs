/*
 * Holds a tree of label/value nodes in which each node keeps its children in a growable array,
 * along with a link to its parent and its own slot number in that array. Trees are built in one of
 * two ways: by a recursive character-by-character XML parser reading a StreamReader, or by reading
 * the tag stream of a FileReader. They are written back through a FileWriter or rendered as
 * indented, styled plain text. Every method that adds, removes or reorders children keeps each
 * child's parentIndex equal to its slot. Lookups by label examine only direct children, except for
 * searchForLabel.
 */
using System;
using System.IO;
using Rendering.FileIO;
using Rendering.Platform;

namespace Rendering.Tools {
public class ToolData {
	public string label;
	public string value;
	public int userData;
	public bool flagged;
	
	/// <summary>
	/// Source of indentation: fileWrite and createReadableText take indentLevel leading characters
	/// of it, and fileWrite uses the whole string once the level reaches 32.
	/// </summary>
	private static string kPadding = "                                ";
	/// <summary>
	/// Tag that opens a node in the FileReader/FileWriter stream; kTagValue carries that node's
	/// value.
	/// </summary>
	private static int kTagStartData = FileReader.tagToInt("d");
	private static int kTagValue = FileReader.tagToInt("dv");
	
	/// <summary>
	/// parentIndex is this node's slot in parent.subData; subNum counts used slots and subAllocNum
	/// is the array capacity.
	/// </summary>
	private ToolData parent;
	private int parentIndex;
	private ToolData[] subData;
	private int subNum;
	private int subAllocNum;
	
	public enum ToolDataStyle {
		Normal                =0,
		Metadata              =1,
		XMP                   =2,
		IPTC                  =3
	}
	
	public enum ToolDataParse {
		Normal                =0,
		ParseHTMLCodes        =1,
		ParseHTMLCodesPlus    =2
	}
	
	public ToolData() {
		label = "";
		value = "";
		userData = 0;
		flagged = false;
		
		parent = null;
		parentIndex = 0;
		subData = null;
		subNum = 0;
		subAllocNum = 0;
	}
	
	/// <summary>
	/// Where the parser is within the current node: the text body, a start tag and its attributes,
	/// or a closing tag.
	/// </summary>
	private enum xmlState {
		none                  =0,
		inTag                 =1,
		inTagEndLabel         =2,
		inTagEndContent       =3,
		inTagStartLabel       =4,
		inTagStartContentLabel=5,
		inTagStartContentValue=6,
		eofReached            =7
	}
	
	/// <summary>
	/// Fills this node from the stream until its closing tag, recursing once per child element.
	/// endTag comes back non-null when the closing tag's name differs from this label, so enclosing
	/// calls can unwind. For example, in &lt;a&gt;&lt;b&gt;&lt;/a&gt;, b closes on &lt;/a&gt; and
	/// reports "a"; a receives "a", matches its own label, and ends as well without passing it on.
	/// </summary>
	private xmlState parseXML(StreamReader textReader, ToolDataParse parseStyle, xmlState curState, out string endTag) {
		int subIndex;
		string xmlEndTag;
		char lastChar, curChar;
		int result;
		
		endTag=null;		//warning removal
		
		if(curState==xmlState.eofReached)
			return curState;
		
		// -1 means no attribute child is being built.
		subIndex=-1;
		
		xmlEndTag="";
		curChar='\0';
		while(curState!=xmlState.eofReached) {
			lastChar=curChar;
			result=textReader.Read();
			if(result==-1)
				return xmlState.eofReached;
			curChar=(char)result;
			
			if(curChar=='\uFEFF')		//byte-order-mark that can start UTF-8 files
				curChar='*';
			
			bool curCharIsWhitespace=char.IsWhiteSpace(curChar);
			// Right after '<': a '/' begins this node's closing tag, and any other character
			// begins a child element that parses itself and hands its final state back.
			if(curState==xmlState.inTag) {
				if(curChar=='/')
					curState=xmlState.inTagEndLabel;
				else {
					ToolData newSubData=addSubData();
					newSubData.label+=curChar;
					
					string subEndTag;
					curState=newSubData.parseXML(textReader,parseStyle,xmlState.inTagStartLabel,out subEndTag);
					if(subEndTag!=null) {
						if(!subEndTag.Equals(label))
							endTag=subEndTag;
						return xmlState.none;
					}
				}
			} else if(curState==xmlState.inTagEndLabel) {
				// Collects the closing tag name. Before returning, the node's text value gets
				// entity decoding.
				if(curChar=='>') {
					if(!xmlEndTag.Equals(label))
						endTag=xmlEndTag;
					
					applyParsing(parseStyle);
					return xmlState.none;
				} else if(curCharIsWhitespace) {
					if(!xmlEndTag.Equals(label))
						endTag=xmlEndTag;
					
					curState=xmlState.inTagEndContent;
				} else
					xmlEndTag+=curChar;
			} else if(curState==xmlState.inTagEndContent) {
				if(curChar=='>') {
					applyParsing(parseStyle);
					return xmlState.none;
				}
			} else if(curState==xmlState.inTagStartLabel) {
				// While the start-tag name is read, a comment keeps whitespace and any '>' not
				// preceded by "--" in its label. The whole comment becomes a childless node.
				if(curChar=='>') {
					if(label.StartsWith("!--")) {
						if(label.EndsWith("--"))
							return xmlState.none;	//commentary data are not considered children here
						label+=curChar.ToString();
					} else {
						curState=xmlState.none;
						if(label.StartsWith("?"))
							return curState;			//XML header data is not considered children here
					}
				} else if(curCharIsWhitespace && !label.StartsWith("!--"))
					curState=xmlState.inTagStartContentLabel;
				else
					label+=curChar;
			} else if(curState==xmlState.inTagStartContentLabel) {
				// Attributes become child nodes. Reading '=' turns the label into "name =", which
				// createReadableText later trims back to the name.
				if(curChar=='>') {
					subIndex=-1;

					curState=xmlState.none;
					// A '/' right before '>' marks a self-closing tag, which has no body to read.
					if(lastChar=='/' || label.StartsWith("?"))
						return curState;			//XML header data or auto-closed tags are not considered children here
				} else if(curChar=='=') {
					ToolData backDataLabel=subData[subIndex];
					backDataLabel.label+=" "+curChar;
						
					curState=xmlState.inTagStartContentValue;
				} else if(subIndex>=0 || (!curCharIsWhitespace && curChar!='/' && curChar!='?' && curChar!='!')) {
					if(subIndex<0)
						subIndex=addSubData().parentIndex;
					subData[subIndex].label+=curChar;
				}
			} else if(curState==xmlState.inTagStartContentValue) {
				// '>' or whitespace ends an unquoted or fully quoted value but never an
				// open-quoted one. Quotes are stripped before decoding.
				if(curChar=='>' && subValueIsInQuotes(subIndex)>=0) {
					if(subValueIsInQuotes(subIndex)==1)
						subData[subIndex].value=subData[subIndex].value.Substring(1,subData[subIndex].value.Length-2);
					subData[subIndex].applyParsing(parseStyle);
					subIndex=-1;
					
					curState=xmlState.none;
					if(lastChar=='/' || label.StartsWith("?"))
						return curState;			//XML header data or auto-closed tags are not considered children here
				} else if(subIndex>=0) {
					if(curCharIsWhitespace && subValueIsInQuotes(subIndex)>=0) {
						if(subValueIsInQuotes(subIndex)==1)
							subData[subIndex].value=subData[subIndex].value.Substring(1,subData[subIndex].value.Length-2);
						subData[subIndex].applyParsing(parseStyle);
						subIndex=-1;
						
						curState=xmlState.inTagStartContentLabel;
					} else {
						subData[subIndex].value+=curChar;
						// A quoted value ends at its matching quote. Example: the characters "x y"
						// give -1 until the closing quote makes the check return 1, which stores x
						// y.
						if(subValueIsInQuotes(subIndex)>0) {
							subData[subIndex].value=subData[subIndex].value.Substring(1,subData[subIndex].value.Length-2);
							subData[subIndex].applyParsing(parseStyle);
							subIndex=-1;
							
							curState=xmlState.inTagStartContentLabel;
						}
					}
				}
			} else if(curChar=='<') {
				curState=xmlState.inTag;
				
				int size=value.Length;
				while(size!=0 && char.IsWhiteSpace(value[size-1]))
					size--;
				if(size!=value.Length)
					value=value.Substring(0,size);
			} else if(value.Length!=0 || !curCharIsWhitespace)
				value+=curChar;
		}
		
		return curState;
	}
	
	/// <summary>
	/// Releases the whole subtree and the array, while resetSubData keeps the array's capacity for
	/// reuse.
	/// </summary>
	public void dispose() {
		if(subData!=null) {
			resetSubData();
			subData=null;
			subAllocNum=0;
		}
	}
	
	public void resetSubData() {
		if(subData!=null && subNum!=0) {
			int subCounter;
			
			for(subCounter=0;subCounter<subNum;subCounter++) {
				subData[subCounter].dispose();
				subData[subCounter]=null;
			}
			
			subNum=0;
		}
	}
	
	/// <summary>
	/// Counts this node and all descendants. With excludeNullData set, nodes whose value is empty
	/// are not counted, but their children still are.
	/// </summary>
	public int totalNumEntries(bool excludeNullData) {
		int result=0;
		if(!excludeNullData || value.Length!=0)
			result++;
		for(int subCounter=0;subCounter<subNum;subCounter++)
			result+=subData[subCounter].totalNumEntries(excludeNullData);
		return result;
	}
	
	/// <summary>
	/// Only a non-empty value anywhere in the subtree counts, so a subtree holding only labels has
	/// no data.
	/// </summary>
	public bool hasData() {
		int subCounter;
		
		if(value.Length!=0)
			return true;
		
		if(subNum==0)
			return false;
		
		for(subCounter=0;subCounter<subNum;subCounter++)
			if(subData[subCounter].hasData())
				return true;
		
		return false;
	}
	
	/// <summary>
	/// Returns 1 for a fully quoted value such as 'a', -1 for an open quote such as a lone ", and 0
	/// when unquoted. The Length check keeps a single quote character from counting as both ends.
	/// </summary>
	public int valueIsInQuotes() {
		if(value.StartsWith("\"")) {
			if(value.Length>1 && value.EndsWith("\""))
				return 1;	//fully delimited key value
			return -1;		//open quote key value
		} else if(value.StartsWith("'")) {
			if(value.Length>1 && value.EndsWith("'"))
				return 1;	//fully delimited key value
			return -1;		//open quote key value
		} else
			return 0;		//no quote key value
	}
	
	public int subValueIsInQuotes(int index) {
		if(index<0 || index>=subNum)
			return 0;
		return subData[index].valueIsInQuotes();
	}
	
	public void cullEmptyData() {
		int subCounter;
		
		// Walks backwards so that the shifting in removeEntry does not skip a child. Only direct
		// children without data are removed.
		for(subCounter=subNum-1;subCounter>=0;subCounter--) {
			if(!subData[subCounter].hasData())
				removeEntry(subCounter);
		}
	}
	
	/// <summary>
	/// Trims from the last child toward the first until the node count, including this node, fits.
	/// Example: total 10, max 7, last subtree 2: it is removed, leaving 8; the next last subtree
	/// has 5 and only 1 must go, so that subtree is culled to 4.
	/// </summary>
	public void cullExcessData(int maxNumEntries) {
		int totalEntries=totalNumEntries(false);
		while(totalEntries>maxNumEntries) {
			int removeNum=totalEntries-maxNumEntries;
			int prunedEntries=subData[subNum-1].totalNumEntries(false);
			if(removeNum>=prunedEntries) {
				removeEntry(subNum-1);
				totalEntries-=prunedEntries;
			} else {
				subData[subNum-1].cullExcessData(prunedEntries-removeNum);
				totalEntries=maxNumEntries;
			}
		}
	}
	
	public bool applyParsing(ToolDataParse parseStyle) {
		// Decodes &#N; and &#xH; references, then &amp;. Anything shorter than "&#9;" cannot hold
		// a reference.
		if(parseStyle==ToolDataParse.Normal || value.Length<4 || !value.Contains("&") || !value.Contains(";"))
			return false;
		
		bool foundValue=false;
		int size=value.Length;
		// -9 marks no open reference. Unlike -1, its +1 and +2 offsets can never equal an index,
		// so the position checks below stay inert.
		int charEnd=-9;
		int charCounter;
		bool charIsHex=false;
		
		for(charCounter=0;charCounter<size;charCounter++) {
			if(value[charCounter]=='&') {
				charEnd=charCounter;
				charIsHex=false;
				continue;
			} else if(charCounter==charEnd+1) {		//unicode start
				if(value[charCounter]!='#')
					charEnd=-9;
				continue;
			} else if(charCounter==charEnd+2) {
				if(value[charCounter]=='x' || value[charCounter]=='X') {
					charIsHex=true;
					continue;
				}
			}
			
			if(value[charCounter]==';' && charEnd>=0) {	//unicode end
				int unicodeValue;
				string fromUnicode=null;
				bool convertGood=true;
				try {
					if(charIsHex) {
						// charEnd is moved past "&#" or "&#x" only long enough to cut out the
						// digits, then restored to the '&'.
						charEnd+=3;
						unicodeValue=Convert.ToInt32(value.Substring(charEnd,charCounter-charEnd),16);
						charEnd-=3;
					} else {
						charEnd+=2;
						unicodeValue=int.Parse(value.Substring(charEnd,charCounter-charEnd));
						charEnd-=2;
					}
					// ConvertFromUtf32 throws for a surrogate or a code past U+10FFFF, which the
					// catch keeps as text like any other bad code.
					fromUnicode=char.ConvertFromUtf32(unicodeValue);
				} catch {
					unicodeValue=0;
					charEnd=-9;
					convertGood=false;
				}
				// Splices the decoded text in place of the reference. Example: "A&#66;C" has '&'
				// at 1 and ';' at 5, giving "ABC" and size 7-4=3. Scanning resumes just after the
				// splice point.
				if(convertGood && charCounter>charEnd) {
					//tab -> '->'
					if(unicodeValue==9 && parseStyle==ToolDataParse.ParseHTMLCodesPlus) {
						value=value.Substring(0,charEnd)+" -> "+value.Substring(charCounter+1);
						size=value.Length;
					} else {
						value=value.Substring(0,charEnd)+fromUnicode+value.Substring(charCounter+1);
						size-=charCounter-charEnd;
					}
					charCounter=charEnd;
					charEnd=-9;
					foundValue=true;
				}
			} else if(charEnd>=0) {
				// Any character that is not a digit, or not a hex digit after "x", abandons the
				// candidate reference.
				if(value[charCounter]<'0' || value[charCounter]>'9') {		//do not support other languages
					if(!charIsHex || value[charCounter]<'a' || value[charCounter]>'f') {
						if(!charIsHex || value[charCounter]<'A' || value[charCounter]>'F')
							charEnd=-9;
					}
				}
			}
		}
		
		//again, do not support other languages or similar constructs
		if(value.Contains("&amp;")) {
			value=value.Replace("&amp;","&");
			foundValue=true;
		}
		
		return foundValue;
	}
	
	public string getValueString() {
		return value;
	}
	
	public bool getValueBool() {
		return MyString.stringToBoolean(value,true);
	}
	
	public int getValueInt(int defaultValue) {
		return MyString.stringToInt32(value,defaultValue);
	}
	
	public double getValueFloat(double defaultValue) {
		return MyString.stringToFloat64(value,defaultValue);
	}
	
	public void setValueString(string value) {
		this.value=value;
	}
	
	public void setValueBool(bool value) {
		this.value=MyString.stringFromBoolean(value,null,false);
	}
	
	public void setValueInt(int value) {
		this.value=MyString.stringFromInt32(value,null,false);
	}
	
	public void setValueFloat(double value) {
		this.value=MyString.stringFromDouble(value,0,-1,null,false);
	}
	
	/// <summary>
	/// Starts from parent rather than this node, so a root gets null and every other node gets its
	/// topmost ancestor.
	/// </summary>
	public ToolData getTopParent() {
		ToolData prevParent=parent;
		ToolData result;
		for(result=prevParent;result!=null && result.parent!=null;result=result.parent);
		return result;
	}
	
	public ToolData getParent() {
		return parent;
	}
	
	public int getParentIndex() {
		if(parent==null)
			return -1;	//invalid root
		return parentIndex;
	}
	
	public int getSubNum() {
		return subNum;
	}
	
	public ToolData getSubData(int index) {
		if(index<0 || index>=subNum)
			return null;
		return subData[index];
	}
	
	/// <summary>
	/// Capacity starts at 4 and doubles when full (4, 8, 16…), with the old references moved into
	/// the new array.
	/// </summary>
	public ToolData addSubData() {
		int size;
		
		if(subData==null) {
			subAllocNum=4;		//minimum 4
			subData=new ToolData[subAllocNum];
		} else if(subNum>=subAllocNum) {
			int prevAllocNum=subAllocNum;
			ToolData[] prevData=subData;
			
			size=subNum*2;
			subAllocNum=size;		//minimum 4 enforced above, doubling prevents starting at 0
			subData=new ToolData[size];
			size=prevAllocNum;
			for(int subCounter=0;subCounter<size;subCounter++) {
				subData[subCounter]=prevData[subCounter];
				prevData[subCounter]=null;
			}
		}
		
		subData[subNum]=new ToolData();
		subData[subNum].parent=this;
		subData[subNum].parentIndex=subNum;
		subNum++;
		
		return subData[subNum-1];
	}

	/// <summary>
	/// Compares only direct children, case-sensitively.
	/// </summary>
	public bool entryExists(string label) {
		int subCounter;

		if(subAllocNum==0)
			return false;

		for(subCounter=0;subCounter<subNum;subCounter++) {
			if(subData[subCounter].label.Equals(label))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Returns the first match, so a later child with a duplicate label cannot be reached by label.
	/// With autoCreate, a missing label is appended as a new last child.
	/// </summary>
	public int getEntryIndex(string label, bool autoCreate) {
		int subCounter;

		if(subNum!=0) {
			for(subCounter=0;subCounter<subNum;subCounter++) {
				if(subData[subCounter].label.Equals(label))
					return subCounter;
			}
		}
		
		if(autoCreate) {
			ToolData newData=addSubData();
			newData.label=label;
			return newData.parentIndex;
		}
		
		return -1;
	}

	/// <summary>
	/// An out-of-range index, including the -1 that removeEntry(label) passes for a missing label,
	/// does nothing. Later children shift left with their parentIndex decremented.
	/// </summary>
	public void removeEntry(int index) {
		if(index<0 || index>=subNum)
			return;

		subData[index].dispose();

		subNum--;
		for(int subCounter=index;subCounter<subNum;subCounter++) {
			subData[subCounter]=subData[subCounter+1];
			subData[subCounter].parentIndex--;
		}
		subData[subNum]=null;
	}

	public void removeEntry(string label) {
		removeEntry(getEntryIndex(label,false));
	}
	
	/// <summary>
	/// Rotates the range between the two slots. Example: moving 0 to 2 in [A,B,C] gives [B,C,A]
	/// with every parentIndex renumbered.
	/// </summary>
	public void moveEntry(int fromIndex, int toIndex) {
		if(fromIndex<0 || fromIndex>=subNum || toIndex<0 || toIndex>=subNum || fromIndex==toIndex)
			return;

		ToolData saveMetadata=subData[fromIndex];
		if(fromIndex<toIndex) {
			for(int subCounter=fromIndex;subCounter<toIndex;subCounter++) {
				subData[subCounter]=subData[subCounter+1];
				subData[subCounter].parentIndex--;
			}
		} else {
			for(int subCounter=fromIndex;subCounter>toIndex;subCounter--) {
				subData[subCounter]=subData[subCounter-1];
				subData[subCounter].parentIndex++;
			}
		}
		subData[toIndex]=saveMetadata;
		subData[toIndex].parentIndex=toIndex;
	}
	
	/// <summary>
	/// Depth-first: each child's label is tested before its descendants, and this node's own label
	/// is never tested.
	/// </summary>
	public ToolData searchForLabel(string label) {
		for(int i=0;i<subNum;i++) {
			if(subData[i].label.Equals(label))
				return subData[i];
			ToolData findSub=subData[i].searchForLabel(label);
			if(findSub!=null)
				return findSub;
		}
		return null;
	}
	
	public string getSubValueString(string label, string defaultValue) {
		int resultIndex=getEntryIndex(label,false);
		if(resultIndex<0)
			return defaultValue;
		return subData[resultIndex].value;
	}
	
	public bool getSubValueBool(string label, bool defaultValue) {
		int resultIndex=getEntryIndex(label,false);
		if(resultIndex<0)
			return defaultValue;
		return subData[resultIndex].getValueBool();
	}
	
	/// <summary>
	/// The default is used both when the label is missing and as the parse fallback.
	/// </summary>
	public int getSubValueInt(string label, int defaultValue) {
		int resultIndex=getEntryIndex(label,false);
		if(resultIndex<0)
			return defaultValue;
		return subData[resultIndex].getValueInt(defaultValue);
	}
	
	public double getSubValueFloat(string label, double defaultValue) {
		int resultIndex=getEntryIndex(label,false);
		if(resultIndex<0)
			return defaultValue;
		return subData[resultIndex].getValueFloat(defaultValue);
	}
	
	/// <summary>
	/// Creates the child when the label is missing and returns its slot.
	/// </summary>
	public int setSubValueString(string label, string value) {
		int resultIndex=getEntryIndex(label,true);
		subData[resultIndex].setValueString(value);
		return resultIndex;
	}
	
	public int setSubValueBool(string label, bool value) {
		int resultIndex=getEntryIndex(label,true);
		subData[resultIndex].setValueBool(value);
		return resultIndex;
	}
	
	public int setSubValueInt(string label, int value) {
		int resultIndex=getEntryIndex(label,true);
		subData[resultIndex].setValueInt(value);
		return resultIndex;
	}
	
	public int setSubValueFloat(string label, double value) {
		int resultIndex=getEntryIndex(label,true);
		subData[resultIndex].setValueFloat(value);
		return resultIndex;
	}
	
	/// <summary>
	/// Writes the indentation, the start tag with the quoted label, then the quoted value. Each
	/// child that has data follows on a new line one level deeper, and the end tag comes last.
	/// Children without data are not written, so they are lost on reload.
	/// </summary>
	public void fileWrite(FileWriter fileData, int startTag, int indentLevel) {
		if(indentLevel>=32)
			fileData.theFile.appendString(kPadding);
		else if(indentLevel>0)
			fileData.theFile.appendString(kPadding.Substring(0,indentLevel));
		
		if(label.Length!=0)
			fileData.writeTagWithString(startTag,"\""+label+"\"",'[');
		else
			fileData.writeTag(startTag,'[');
		
		if(value.Length!=0)
			fileData.writeTagWithString(kTagValue,"\""+value+"\"",' ');
		
		if(subNum!=0) {
			for(int subCounter=0;subCounter<subNum;subCounter++) {
				if(subData[subCounter].hasData()) {
					fileData.theFile.appendNewLine();
					subData[subCounter].fileWrite(fileData,kTagStartData,indentLevel+1);
				}
			}
		}
		
		fileData.writeEndTag();
	}
	
	/// <summary>
	/// Expects the reader to be positioned on this node's start tag. Unknown tags are skipped with
	/// their contents, and children are appended to any this node already has.
	/// </summary>
	public void fileRead(FileReader dataReader) {
		label=dataReader.readData;
		
		while(dataReader.readNextTag() && dataReader.readTag!=FileReader.kIntEndTag) {
			if(dataReader.readTag==kTagValue) {
				value=dataReader.readData;
				continue;
			} else if(dataReader.readTag==kTagStartData) {
				addSubData().fileRead(dataReader);
				continue;
			}
			
			dataReader.skipScopeOfTag();
		}
	}
	
	/// <summary>
	/// Writes nothing when no node in the tree has a value.
	/// </summary>
	public void fileSave(MyString fileData) {
		if(hasData()) {
			FileWriter fileWriter=new FileWriter(fileData);
			fileWrite(fileWriter,kTagStartData,0);
			fileWriter.dispose();
			fileWriter=null;
		}
	}
	
	public void fileLoad(MyString fileData) {
		FileReader dataReader=new FileReader(fileData);
		// Every top-level start tag is read into this same node, so later blocks replace the label
		// and value and add to the children.
		while(dataReader.readNextTag()) {
			if(dataReader.readTag==kTagStartData) {	//start of data should be in body
				fileRead(dataReader);		//load the data
				continue;
			}
			dataReader.skipScopeOfTag();
		}
		
		dataReader.dispose();
		dataReader=null;
	}
	
	/// <summary>
	/// Starts in the body state, so this node acts as the document root and the top-level element
	/// becomes its child.
	/// </summary>
	public void parseXML(StreamReader textReader, ToolDataParse parseStyle) {
		string endTag;
		parseXML(textReader,parseStyle,xmlState.none,out endTag);
	}
	
	/// <summary>
	/// Flagged nodes are omitted together with their subtrees.
	/// </summary>
	public void createReadableText(MyString fileData, string styleTagNormal, string styleTagLabel, string styleTagHeading,
			int indentLevel, ToolDataStyle style) {
		if(flagged)
			return;

		bool metadataFolderFileName=false;
		fileData.appendString(kPadding.Substring(0,indentLevel));
		if(label.Length!=0) {
			if(label.StartsWith("!--")) {
				fileData.appendString(styleTagHeading+label+styleTagNormal);
			} else {
				bool isArray=label.EndsWith(" =");
				int colonFind=(style==ToolDataStyle.XMP) ? label.IndexOf(':') : -1;
				// For XMP, the prefix through the colon uses the heading style and the rest uses
				// the label style. For example, "dc:title =" shows "dc:" then "title".
				if(colonFind>=0) {
					int nameStart=colonFind+1;
					int nameEnd=label.Length-(isArray ? 2 : 0);
					fileData.appendString(styleTagHeading+label.Substring(0,nameStart)+styleTagLabel+label.Substring(nameStart,nameEnd-nameStart)+styleTagNormal);
				} else {
					bool headingStyle=(style==ToolDataStyle.Metadata || style==ToolDataStyle.IPTC);
					fileData.appendString(headingStyle ? styleTagHeading : styleTagLabel);
					fileData.appendString(isArray ? label.Substring(0,label.Length-2) : label);
					fileData.appendString(styleTagNormal);
					if(style==ToolDataStyle.Metadata)
						metadataFolderFileName=true;
				}
			}
			
			// Metadata and IPTC use heading style only on the first labelled level; descendants
			// render as Normal.
			if(style==ToolDataStyle.Metadata || style==ToolDataStyle.IPTC)
				style=ToolDataStyle.Normal;
		}
		
		if(value.Length!=0) {
			if(label.Length!=0)
				fileData.appendString(" ");
			fileData.appendString(value);
		}
		
		// A Metadata heading line gets an extra newline before and after its children, and those
		// children are not indented further.
		if(metadataFolderFileName)
			fileData.appendNewLine();
		
		if(subNum!=0) {
			// An empty root does not indent its children, and the level stops rising at 32, the
			// length of kPadding.
			if(indentLevel!=0 || label.Length!=0 || value.Length!=0) {
				if(indentLevel<32 && !metadataFolderFileName)
					indentLevel++;
			}
			for(int subCounter=0;subCounter<subNum;subCounter++) {
				// Only the first child is skipped when it has neither label nor value. A newline
				// goes in only when fileData already has content.
				if(subCounter!=0 || subData[subCounter].label.Length!=0 || subData[subCounter].value.Length!=0) {
					if(!subData[subCounter].flagged) {
						if(fileData.getLength(true)!=0)
							fileData.appendNewLine();
						subData[subCounter].createReadableText(fileData,styleTagNormal,styleTagLabel,styleTagHeading,indentLevel,style);
					}
				}
			}
		}
		
		if(metadataFolderFileName)
			fileData.appendNewLine();
	}
}
}
