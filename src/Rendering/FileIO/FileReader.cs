/*
 * Tokenizes bracket-tagged text held in a MyString. readNextTag moves a cursor past whitespace and
 * #-comment lines, stores the next tag and the data attached to it in the public read fields, and
 * tracks nesting depth through '[' and ']'. The readDataAs methods convert that last data, so a
 * caller alternates readNextTag with one conversion. skipScopeOfTag and readScopeOfTag use the
 * depth count to step over or copy a whole bracketed block. All position state lives in the
 * instance, and rewind and setReadPosition move the cursor back.
 */
using System;

using Rendering.Mathe;
using Rendering.Platform;

namespace Rendering.FileIO {
	//uses "Bracket Type"-tagging
	//"[type text until space or end-bracket]"
	//"[/type]" marks the end of a scope
	//comments are allowed with a #-tag
	//strings MUST be between "-marks
	//data arrays need not be inside "-marks
	//blank spaces allowed anywhere
	//nested tags allowed anywhere
	//supports two-character tags

	public class FileReader {

		public const char kCharStartTag = '[';
		public const char kCharEndTag = ']';
		public const char kCharCommentTag = '#';

		public MyString theFile;
	
		public string readTagString;
		public int readTag;//two-character tag
		public string readData;
		public int readDataLength;
	
		/// <summary>
		/// readIndexCurrent is the next unread character; readIndexOfTag is where the last tag
		/// began, with its '[' included, and is used by readScopeOfTag and getReadPosition(true).
		/// </summary>
		private int readIndexCurrent;
		private int readIndexOfTag;
		private int readScopeLevel;//increment for start tag, decrement for end-tag

		/// <summary>
		/// Equals the ']' character code, since a one-character tag packs to just that code.
		/// </summary>
		public static int kIntEndTag = tagToInt("]");
		/// <summary>
		/// Masks for the four bits of one hex digit, lowest bit first, used by readDataAsBoolArray.
		/// </summary>
		private static int[] kBitValue = {1, 2, 4, 8};
		/// <summary>
		/// Shared scratch buffer for the vector and quaternion readers. It is never cleared, so
		/// components missing from the data keep values from an earlier read, or zeros before the
		/// first one.
		/// </summary>
		double[] reusableDoubleArray = new double[4];
	
		public FileReader(MyString theFile) {
			this.theFile = theFile;
			readTag = 0;
			readTagString = "";
			readData = "";
			readDataLength = 0;
			readIndexCurrent = 0;
			readIndexOfTag = 0;
			readScopeLevel = 0;
		}
	
		/// <summary>
		/// Ends unquoted tag data: a bracket or any whitespace.
		/// </summary>
		private static bool charEndsTag(char theChar) {
			if(theChar == kCharStartTag || theChar == kCharEndTag)
				return true;
			if(char.IsWhiteSpace(theChar))
				return true;
			return false;
		}
	
		/// <summary>
		/// Packs the first two characters as first &lt;&lt; 16 | second, so "ab" gives 0x610062. A
		/// one-character tag is just its code, and an empty string throws on tag[0].
		/// </summary>
		public static int tagToInt(string tag) {
			if(tag.Length > 1)
				return (tag[0] << 16) | tag[1];
			else
				return tag[0];
		}
	
		/// <summary>
		/// Reverses tagToInt: a non-zero high half adds the first character and the low half is
		/// always added, so 0x610062 gives "ab" and the ']' code gives "]".
		/// </summary>
		public static string newStringFromTag(int tag) {
			string theString = "";
			if((tag & 0xffff0000) != 0)
				theString += ((char)(tag >> 16));
			theString += ((char)(tag & 0xffff));
			return theString;
		}
	
		/// <summary>
		/// Once theFile is null, readNextTag returns false.
		/// </summary>
		public void dispose() {
			readTag = 0;
			readTagString = null;
			readData = null;
			readDataLength = 0;
			readIndexCurrent = 0;
			readIndexOfTag = 0;
			readScopeLevel = 0;
			theFile = null;
		}
	
		/// <summary>
		/// true gives the start of the last tag and false the cursor after its data; either value
		/// can be passed to setReadPosition.
		/// </summary>
		public int getReadPosition(bool getTagPos) {
			if(!getTagPos)
				return readIndexCurrent;
			return readIndexOfTag;
		}
	
		/// <summary>
		/// Also resets depth to 0, so depth after a jump is counted from the new position; the
		/// current tag fields are left as they were.
		/// </summary>
		public void setReadPosition(int dataPosition) {
			readIndexCurrent = dataPosition;
			readIndexOfTag = readIndexCurrent;
			readScopeLevel = 0;
		}
	
		public void rewind() {
			readTag = 0;
			readTagString = "";
			readData = "";
			readDataLength = 0;
			readIndexCurrent = 0;
			readIndexOfTag = 0;
			readScopeLevel = 0;
		}
	
		/// <summary>
		/// Acts only on an opening tag; two-character tags, end tags and a null tag return at once.
		/// Otherwise tags are read until depth falls below the level at entry. For "[a [b ] ]" read
		/// at "[a" (depth 1), "[b" makes 2, the first ']' makes 1 and the second makes 0, so the
		/// loop stops just past that ']'. Reading also stops at the end of the text.
		/// </summary>
		public void skipScopeOfTag() {
			//if the tag is -not- an open-tag, like [group bla bla bla]
			if(readTagString == null || readTagString.Length > 1)
				return;
			if(readTag == kIntEndTag)
				return;
			//if the tag is an open-tag, like [group bla bla bla]
			int myScopeLevel = readScopeLevel;
			for(bool tagValid = true; tagValid && readScopeLevel >= myScopeLevel;) {
				tagValid = readNextTag();
			}
		}
	
		/// <summary>
		/// Copies the raw text from the start of the current tag up to where skipScopeOfTag leaves
		/// the cursor, with brackets and comments included.
		/// </summary>
		public void readScopeOfTag(MyString result) {
			int dataBegin = readIndexOfTag;
			skipScopeOfTag();
			result.theString = theFile.subString(dataBegin, readIndexCurrent - dataBegin);
		}
	
		//-returns false if tag is invalid or no more tags in file.
		//-can be used recursively to read inside tags found inside tags (just read tag type and decide whether to recurse more.
		public bool readNextTag() {
			// Returns false when there is no text, at the end of the text, or when a single
			// character remains where a two-character tag would start.
			if(theFile == null || theFile.getLength(false) <= 0)
				return false;
	
			//strip Unicode header
			if(readIndexCurrent == 0 && theFile.getLength(false) > 0
					&& theFile.getChar(readIndexCurrent) == '\uFEFF')
				readIndexCurrent += 1;

			//strip white space
			while(readIndexCurrent < theFile.getLength(false)
					&& char.IsWhiteSpace(theFile.getChar(readIndexCurrent)))
				readIndexCurrent += 1;
	
			if(readIndexCurrent >= theFile.getLength(false))
				return false;

			//strip comments
			if(theFile.getChar(readIndexCurrent) == kCharCommentTag) {
				// '#' starts a comment only where a tag would begin, since inside data it is plain
				// data. The rest of the line is skipped and the search restarts, with one
				// recursive call per comment line.
				while(readIndexCurrent < theFile.getLength(false)
						&& theFile.getChar(readIndexCurrent) != '\n')
					readIndexCurrent += 1;
				return readNextTag();
			}
	
			// Set after skipping, so it points at the tag's first character.
			readIndexOfTag = readIndexCurrent;
	
			// After '[', the tag is the single next character and depth goes up; ']' is its own
			// tag and depth goes down; any other start takes two characters as the tag.
			if(theFile.getChar(readIndexCurrent) == kCharStartTag) {
				readScopeLevel += 1;
				readIndexCurrent += 1;
				readTagString = theFile.subString(readIndexCurrent, 1);
				readTag = tagToInt(readTagString);
				readIndexCurrent += 1;
			} else if(theFile.getChar(readIndexCurrent) == kCharEndTag) {
				readScopeLevel -= 1;
				readTagString = theFile.subString(readIndexCurrent, 1);
				readTag = tagToInt(readTagString);
				readIndexCurrent += 1;
			} else {
				if(readIndexCurrent == theFile.getLength(false) - 1)
					return false;
				readTagString = theFile.subString(readIndexCurrent, 2);
				readTag = tagToInt(readTagString);
				readIndexCurrent += 2;
			}
	
			// Data runs from just after the tag to the first bracket or whitespace outside double
			// quotes, and an unclosed quote carries it to the end of the text. For example, [n"a
			// b"] gives tag "n" and data "a b", and xy12 gives tag "xy" and data "12".
			bool usingQuotes = false;
			bool insideQuotes = false;
			int testPos = readIndexCurrent;
			while(testPos < theFile.getLength(false)
					&& (insideQuotes || !charEndsTag(theFile.getChar(testPos)))) {
				if(theFile.getChar(testPos) == '"') {
					usingQuotes = true;
					insideQuotes = !insideQuotes;
				}
				testPos += 1;
			}
			readData = theFile.subString(readIndexCurrent, testPos - readIndexCurrent);
			// All double quotes are dropped once any appear.
			if(usingQuotes)
				readData = readData.Replace("\"", "");
			readDataLength = readData.Length;
			readIndexCurrent = testPos;
			return true;
		}
	
		/// <summary>
		/// Each scalar reader returns defaultValue when the last tag had no data; otherwise parsing
		/// is passed to MyString with the same default.
		/// </summary>
		public bool readDataAsBool(bool defaultValue) {
			if(readDataLength == 0)
				return defaultValue;
			return defaultValue = MyString.stringToBoolean(readData, defaultValue);
		}
	
		public int readDataAsInt(int defaultValue) {
			if(readDataLength == 0)
				return defaultValue;
			return MyString.stringToInt32(readData, defaultValue);
		}
	
		public float readDataAsFloat(float defaultValue) {
			if(readDataLength == 0)
				return defaultValue;
			return MyString.stringToFloat32(readData, defaultValue);
		}
	
		public double readDataAsDouble(double defaultValue) {
			if(readDataLength == 0)
				return defaultValue;
			return MyString.stringToFloat64(readData, defaultValue);
		}
	
		public string newReadDataAsString(string defaultValue) {
			if(readDataLength == 0)
				return defaultValue;
			return readData;
		}
	
		/// <summary>
		/// Copies the data into result, turning each doubled single quote into a double quote, as
		/// FileWriter.writeTagWithMyString wrote it.
		/// </summary>
		public bool readDataAsMyString(MyString result) {
			if(readData.Contains("''")) {
				result.theString = readData.Replace("''", "\"");
			} else {
				result.theString = readData;
			}
			// result is set even when the data is empty; the return value reports whether there
			// was any data.
			return readDataLength != 0;
		}

		/// <summary>
		/// Each hex digit 0-9 or A-F yields four flags, lowest bit first, so "5" gives true, false,
		/// true, false; any other character, lowercase included, yields four false. Returns the
		/// number of flags written, at most maxEntries, and data must hold that many.
		/// </summary>
		public int readDataAsBoolArray(bool[] data,  int maxEntries) {
			if(readDataLength == 0)
				return 0;
			int writeIndex = 0;
			for(int subIndex = 0; subIndex < readDataLength && writeIndex < maxEntries; subIndex += 1) {
				int bits = 0;
				char theChar = readData[subIndex];
				if(theChar >= '0' && theChar <= '9') {
					bits = theChar - '0';
				} else if(theChar >= 'A' && theChar <= 'F') {
					bits = theChar - 'A' + 10;
				}
				for(int i = 0; i < 4 && writeIndex < maxEntries; writeIndex += 1, i += 1) {
					data[writeIndex] = (bits & kBitValue[i]) == kBitValue[i]
					? true : false;
				}
			}
			return writeIndex;
		}
	
		/// <summary>
		/// Splits on whitespace and parses each token with default 0, stopping after maxEntries
		/// values; data must hold at least maxEntries entries. The float and double readers work
		/// the same way.
		/// </summary>
		public int readDataAsIntArray(int[] data,  int maxEntries) {
			if(readDataLength == 0)
				return 0;
			int writeIndex = 0;
			int subIndex = 0;
			while(subIndex < readDataLength && writeIndex < maxEntries) {
				while(subIndex < readDataLength && char.IsWhiteSpace(readData[subIndex]))
					subIndex += 1;
				int firstNumberChar = subIndex;
				while(subIndex < readDataLength && !char.IsWhiteSpace(readData[subIndex]))
					subIndex += 1;
				string numberString = readData.Substring(firstNumberChar, subIndex - firstNumberChar);
				data[writeIndex] = MyString.stringToInt32(numberString, 0);
				writeIndex += 1;
				// Steps past the whitespace that ended the token.
				subIndex += 1;
			}
			return writeIndex;
		}
	
		public int readDataAsFloatArray(float[] data,  int maxEntries) {
			if(readDataLength == 0)
				return 0;
			int writeIndex = 0;
			int subIndex = 0;
			while(subIndex < readDataLength && writeIndex < maxEntries) {
				while(subIndex < readDataLength && char.IsWhiteSpace(readData[subIndex]))
					subIndex += 1;
				int firstNumberChar = subIndex;
				while(subIndex < readDataLength && !char.IsWhiteSpace(readData[subIndex]))
					subIndex += 1;
				string numberString = readData.Substring(firstNumberChar, subIndex - firstNumberChar);
				data[writeIndex] = MyString.stringToFloat32(numberString, 0);
				writeIndex += 1;
				subIndex += 1;
			}
			return writeIndex;
		}
	
		public int readDataAsDoubleArray(double[] data, int maxEntries) {
			if(readDataLength == 0)
				return 0;
			int writeIndex = 0;
			int subIndex = 0;
			while(subIndex < readDataLength && writeIndex < maxEntries) {
				while(subIndex < readDataLength && char.IsWhiteSpace(readData[subIndex]))
					subIndex += 1;
				int firstNumberChar = subIndex;
				while(subIndex < readDataLength && !char.IsWhiteSpace(readData[subIndex]))
					subIndex += 1;
				string numberString = readData.Substring(firstNumberChar, subIndex - firstNumberChar);
				data[writeIndex] = MyString.stringToFloat64(numberString, 0);
				writeIndex += 1;
				subIndex += 1;
			}
			return writeIndex;
		}
	
		/// <summary>
		/// Reads up to two numbers into the shared buffer; see reusableDoubleArray for missing
		/// components.
		/// </summary>
		public void readDataAsVector2(MathVec2 data) {
			readDataAsDoubleArray(reusableDoubleArray, 2);
			data.x = reusableDoubleArray[0];
			data.y = reusableDoubleArray[1];
		}
	
		public void readDataAsVector3(MathVec3 data) {
			readDataAsDoubleArray(reusableDoubleArray, 3);
			data.x = reusableDoubleArray[0];
			data.y = reusableDoubleArray[1];
			data.z = reusableDoubleArray[2];
		}

		public void readDataAsVector4(MathVec4 data) {
			readDataAsDoubleArray(reusableDoubleArray, 4);
			data.x = reusableDoubleArray[0];
			data.y = reusableDoubleArray[1];
			data.z = reusableDoubleArray[2];
			data.w = reusableDoubleArray[3];
		}

		public void readDataAsQuat4(MathQuat data) {
			readDataAsDoubleArray(reusableDoubleArray, 4);
			data.x = reusableDoubleArray[0];
			data.y = reusableDoubleArray[1];
			data.z = reusableDoubleArray[2];
			data.w = reusableDoubleArray[3];
		}

		/// <summary>
		/// Parses up to 9 numbers straight into data.matrix in text order.
		/// </summary>
		public void readDataAsMatrix3(MathMat3 data) {
			readDataAsDoubleArray(data.matrix, 3*3);
		}
	
		/// <summary>
		/// Parses up to 16 numbers straight into data.matrix in text order.
		/// </summary>
		public void readDataAsMatrix3(MathMat4 data) {
			readDataAsDoubleArray(data.matrix, 4*4);
		}
	}
}
