using System;
using System.Linq;
using Rendering.Platform;
using Rendering.Mathe;

namespace Rendering.FileIO
{
    /// <summary> Class for writing tagged data into a project file string </summary>
    public class FileWriter
    {
        /// <summary>
        /// Bit weight for each of the four entries packed into one hex digit, lowest first.
        /// </summary>
        private static int[] kBitValue = { 0x01, 0x02, 0x04, 0x08 };
        /// <summary>
        /// Uppercase hex digit for each 4-bit value from 0 to 15.
        /// </summary>
        private static char[] kHexChar = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
        /// <summary>
        /// Scratch buffer for the vector and quaternion writers, sized for their largest case of
        /// four components. It is reused on every call, so concurrent writes on one instance would
        /// overwrite each other's values.
        /// </summary>
        private double[] reusableDoubleArray = new double[4];

        //  var members
        public MyString theFile;            /// the file that is being written to

        public FileWriter(MyString theFile)
        {
            this.theFile = theFile;
        }

        /// <summary>
        /// After dispose the writer cannot be used again: every write method dereferences theFile,
        /// and the vector writers also use the scratch array.
        /// </summary>
        public void dispose()
        {
            // clean up our double array
            if (reusableDoubleArray != null)
            {
                reusableDoubleArray = null;
            }
            theFile = null;
        }

        /// <summary> Obtains the current write position in the file (file_length) </summary>
        public int getWritePosition()
        {
            return theFile.getLength(true);
        }

        /// <summary> Writes end tag (]) character. </summary> 
        public void writeEndTag()
        {
            theFile.appendChar((char)93);       // 93 = ]
        }

        /// <summary> Writes data tag characters without any data. </summary>
        /// 
        /// <param name="tag">    The tag. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTag(int tag, char prefix)
        {
            string thePrefix;
            // A prefix of 10 (line feed) is written as the two-character CR LF pair. 0 writes
            // nothing, and any other character is written as it is.
            if (prefix == 10) thePrefix = "\r\n";           // 10 = newline
            else if (prefix == 0) thePrefix = "";           // 0 = no prefix
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            // A tag holds up to two characters. When the high 16 bits are nonzero they are written
            // first, then the low 16 bits. For example ('P' << 16) | 'x' writes "Px", while 'x'
            // alone writes "x".
            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            // The low half is always written, even when it is zero.
            tagString += ((char)(tag & 0x0000FFFF)).ToString();

            theFile.appendString((string)tagString);
        }

        /// <summary> Writes data tag characters with a bool value. </summary> 
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithBool(int tag, bool data, char prefix)
        {
            string thePrefix;
            if (prefix == 10)             // 10 = newline
                thePrefix = "\r\n";
            else if (prefix == 0)         // 0 = no prefix
                thePrefix = "";
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            tagString += ((char)(tag & 0x0000FFFF)).ToString();

            // The value follows the tag directly, with no separator or quotes.
            tagString += MyString.stringFromBoolean(data);

            theFile.appendString((string)tagString);
        }

        /// <summary> Writes data tag characters with an int value. </summary> 
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithInt(int tag, int data, char prefix)
        {
            string thePrefix;
            if (prefix == 10)                  // 10 = newline
                thePrefix = "\r\n";
            else if (prefix == 0)              // 0 = no prefix
                thePrefix = "";
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            tagString += ((char)(tag & 0x0000FFFF)).ToString();

            tagString += MyString.stringFromInt32(data);

            theFile.appendString((string)tagString);
        }

        /// <summary> Writes data tag characters with a float value. </summary> 
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithFloat(int tag, float data, char prefix, int maxDecimalPlaces)
        {
            string thePrefix;
            if (prefix == 10)               // 10 = newline
                thePrefix = "\r\n";
            else if (prefix == 0)           // 0 = no prefix
                thePrefix = "";
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            tagString += ((char)(tag & 0x0000FFFF)).ToString();

            tagString += MyString.stringFromDouble(data, 0, maxDecimalPlaces);

            theFile.appendString((string)tagString);
        }

        public void writeTagWithFloat(int tag, float data, char prefix)
        {
            // Passes -1 for maxDecimalPlaces; how that is formatted is decided by
            // MyString.stringFromDouble.
            writeTagWithFloat(tag, data, prefix, -1);
        }

        /// <summary> Writes data tag characters with a double value. </summary>
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithDouble(int tag, double data, char prefix, int maxDecimalPlaces)
        {
            string thePrefix;
            if (prefix == 10)                   // 10 = newline
                thePrefix = "\r\n";
            else if (prefix == 0)               // 0 = no prefix
                thePrefix = "";
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            tagString += ((char)(tag & 0x0000FFFF)).ToString();

            tagString += MyString.stringFromDouble(data, 0, maxDecimalPlaces);

            theFile.appendString((string)tagString);
        }

        public void writeTagWithDouble(int tag, double data, char prefix)
        {
            // Passes -1 for maxDecimalPlaces; how that is formatted is decided by
            // MyString.stringFromDouble.
            writeTagWithDouble(tag, data, prefix, -1);
        }

        /// <summary> Writes data tag characters with a string value. </summary>
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithString(int tag, string data, char prefix)
        {
            string thePrefix;
            if (prefix == 10)                  // 10 = newline
                thePrefix = "\r\n";
            else if (prefix == 0)              // 0 = no prefix
                thePrefix = "";
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            tagString += ((char)(tag & 0x0000FFFF)).ToString();

            // The string is written raw, without quotes or escaping. A null string adds nothing,
            // as C# concatenation treats null as empty.
            tagString += data;

            theFile.appendString((string)tagString);
        }

        /// <summary> Writes data tag characters with a my string value. </summary>
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithMyString(int tag, MyString data, char prefix)
        {
            string thePrefix;
            if (prefix == 10)                  // 10 = newline
                thePrefix = "\r\n";
            else if (prefix == 0)              // 0 = no prefix
                thePrefix = "";
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            // The value is then wrapped in double quotes. Each embedded double quote becomes two
            // single quotes so it cannot end the value early: say "hi" is written as "say ''hi''".
            // data.theString must not be null, since Contains is called on it.
            tagString += ((char)(tag & 0x0000FFFF)).ToString();

            //  add quotes and replace any embedded double quotes in the string to prevent errors
            if (data.theString.Contains("\""))
                theFile.appendString(tagString + "\"" + data.theString.Replace("\"", "''") + "\"");
            else
                theFile.appendString(tagString + "\"" + data.theString + "\"");
        }

        /// <summary> Writes data tag characters with a bool array value. </summary>
        ///
        /// <param name="tag">      The tag. </param>
        /// <param name="data">     The data. </param>
        /// <param name="numEntries"> The number of entries in the array. </param>
        /// <param name="prefix">   The prefix. </param>
        public void writeTagWithBoolArray(int tag, bool[] data, int numEntries, char prefix)
        {
            string thePrefix;
            if (prefix == 10)                  // 10 = newline
                thePrefix = "\r\n";
            else if (prefix == 0)              // 0 = no prefix
                thePrefix = "";
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            tagString += ((char)(tag & 0x0000FFFF)).ToString();

            //  add 4 bits bool values as hexadecimal digits
            string rleEntries = "";
            // Each group of up to four entries becomes one hex digit, with the group's first entry
            // as the lowest bit. For example true, false, true, true gives 1 + 4 + 8 = 13, written
            // 'D'. Ten entries give three digits, and the last digit covers only two entries.
            int index = 0;
            while (index < numEntries)
            {
                //  group 4 bool values together
                int hexValue = 0;
                // The index check ends a short final group early, and its missing entries count as
                // false. With numEntries 0 only the tag is written.
                for (int j = 0; j < 4 && index < numEntries; j++, index++)
                {
                    if (data[index])
                        hexValue += kBitValue[j];
                }
                rleEntries += kHexChar[hexValue];
            }
            // Unlike the numeric arrays, the hex digits are written without quotes or separators.
            theFile.appendString((string)tagString + rleEntries);
        }

        /// <summary> Writes data tag characters with an int array value. </summary>
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithIntArray(int tag, int[] data, int numEntries, char prefix)
        {
            string thePrefix;
            if (prefix == 10)                  // 10 = newline
                thePrefix = "\r\n";
            else if (prefix == 0)              // 0 = no prefix
                thePrefix = "";
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            tagString += ((char)(tag & 0x0000FFFF)).ToString();


            //  add quotes
            theFile.appendString(tagString);
            // The values are written inside double quotes, separated by single spaces with none
            // after the last. numEntries 0 writes an empty pair of quotes. numEntries must not
            // exceed data.Length.
            theFile.appendChar('\"');

            //  build the string
            for (int i = 0; i < numEntries; i++)
            {
                theFile.appendString(MyString.stringFromInt32(data[i]));
                if (i < (numEntries - 1)) theFile.appendChar(' ');
            }
            theFile.appendChar('\"');
        }

        /// <summary> Writes data tag characters with a float array value. </summary>
        ///
        /// <param name="tag">      The tag. </param>
        /// <param name="data">     The data. </param>
        /// <param name="numEntries"> The number of entries in the array. </param>
        /// <param name="prefix">   The prefix. </param>
        public void writeTagWithFloatArray(int tag, float[] data, int numEntries, char prefix, int maxDecimalPlaces)
        {
            string thePrefix;
            if (prefix == 10)                  // 10 = newline
                thePrefix = "\r\n";
            else if (prefix == 0)              // 0 = no prefix
                thePrefix = "";
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            tagString += ((char)(tag & 0x0000FFFF)).ToString();

            //  add quotes
            theFile.appendString(tagString);
            // Same layout as the int array; each float is widened to double before formatting.
            theFile.appendChar('\"');

            //  build the string
            for (int i = 0; i < numEntries; i++)
            {
                theFile.appendString(MyString.stringFromDouble(data[i], 0, maxDecimalPlaces));
                if (i < (numEntries - 1)) theFile.appendChar(' ');
            }
            theFile.appendChar('\"');
        }

        /// <summary> Writes data tag characters with a double array value. </summary>
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithDoubleArray(int tag, double[] data, int numEntries, char prefix, int maxDecimalPlaces)
        {
            string thePrefix;
            if (prefix == 10)                  // 10 = newline
                thePrefix = "\r\n";
            else if (prefix == 0)              // 0 = no prefix
                thePrefix = "";
            else thePrefix = prefix.ToString();

            //  build the string
            string tagString = thePrefix;

            if ((tag & 0xFFFF0000L) != 0)
                tagString += ((char)(tag >> 16)).ToString();

            tagString += ((char)(tag & 0x0000FFFF)).ToString();


            //  add quotes
            theFile.appendString(tagString);
            // Same quoted, space-separated layout. Only the first numEntries values are read,
            // which lets the vector writers pass the four-slot scratch array with a smaller count.
            theFile.appendChar('\"');

            //  build the string
            for (int i = 0; i < numEntries; i++)
            {
                theFile.appendString(MyString.stringFromDouble(data[i], 0, maxDecimalPlaces));
                if (i < (numEntries - 1)) theFile.appendChar(' ');
            }
            theFile.appendChar('\"');
        }

        /// <summary> Writes data tag characters with a vector 3 value. </summary>
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithVector3(int tag, MathVec2 data, char prefix, int maxDecimalPlaces)
        {
            // This overload takes a MathVec2 and writes two values. Slots 2 and 3 may hold values
            // from an earlier call, but the count of 2 keeps them out of the output.
            reusableDoubleArray[0] = data.x;
            reusableDoubleArray[1] = data.y;
            writeTagWithDoubleArray(tag, reusableDoubleArray, 2, prefix, (int)maxDecimalPlaces);
        }

        public void writeTagWithVector3(int tag, MathVec3 data, char prefix, int maxDecimalPlaces)
        {
            reusableDoubleArray[0] = data.x;
            reusableDoubleArray[1] = data.y;
            reusableDoubleArray[2] = data.z;
            writeTagWithDoubleArray(tag, reusableDoubleArray, 3, prefix, (int)maxDecimalPlaces);
        }

        /// <summary> Writes data tag characters with a vector 4 value. </summary>
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithVector4(int tag, MathVec4 data, char prefix, int maxDecimalPlaces)
        {
            reusableDoubleArray[0] = data.x;
            reusableDoubleArray[1] = data.y;
            reusableDoubleArray[2] = data.z;
            reusableDoubleArray[3] = data.w;
            writeTagWithDoubleArray(tag, reusableDoubleArray, 4, prefix, maxDecimalPlaces);
        }

        /// <summary> Writes data tag characters with a float4 value. </summary>
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithQuat4(int tag, MathQuat data, char prefix, int maxDecimalPlaces)
        {
            reusableDoubleArray[0] = data.x;
            reusableDoubleArray[1] = data.y;
            reusableDoubleArray[2] = data.z;
            reusableDoubleArray[3] = data.w;
            writeTagWithDoubleArray(tag, reusableDoubleArray, 4, prefix, maxDecimalPlaces);
        }

        /// <summary> Writes data tag characters with a matrix3 value. </summary> 
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithMatrix3(int tag, MathMat3 data, char prefix, int maxDecimalPlaces)
        {
            // Writes the first nine entries of data.matrix in their stored order; the array must
            // hold at least nine.
            writeTagWithDoubleArray(tag, data.matrix, 9, prefix, maxDecimalPlaces);
        }

        /// <summary> Writes data tag characters with a matrix4 value. </summary>
        ///
        /// <param name="tag">    The tag. </param>
        /// <param name="data">   The data. </param>
        /// <param name="prefix"> The prefix. </param>
        public void writeTagWithMatrix4(int tag, MathMat4 data, char prefix, int maxDecimalPlaces)
        {
            // Writes the first sixteen entries of data.matrix in their stored order; the array
            // must hold at least sixteen.
            writeTagWithDoubleArray(tag, data.matrix, 16, prefix, maxDecimalPlaces);
        }
    }
}
