/*
 * Holds text as a committed string plus an optional StringBuilder of pending appends, and offers
 * static conversions between numbers, booleans and text. The full content is theString followed by
 * the builder's text. builderBegin routes appends into the builder, builderFlush moves pending
 * text onto the string and keeps the builder, and builderEnd does the same but drops the builder.
 * getLength, getChar, copy, appendMyString and obtainChecksum can see both parts, but the search,
 * substring and edit methods see only theString, so pending text must be flushed before using
 * them. Most number-to-text helpers fall back to the invariant culture, the parsers always use it,
 * and a failed parse returns the caller's default.
 */
#nullable disable
using System;
using System.Text;
using System.Globalization;


namespace Rendering.Platform
{
    public class MyString
    {

        // Newlines (for expected defaults, use these instead of building)
        public const string kNL1Byte   = "\n";
        public const string kNL2Bytes  = "\r\n";
        public const string kNLPlatform = "\r\n";     // Exact choices for Windows but less sensible for other OSes?
        public const string kNL        = "\r\n";

        // Control Characters
        public const char kCharNull = '\0';
        public const char kCharSpace = ' ';
        public const char kCharTab = '\t';
        public const char kCharNewLine = '\n';
        


        // MEMBERS //////////////////////////////////////////////////

        // Core
        public string theString;

        // For performance when doing million xfer/appends per second
        private StringBuilder theBuilder;

        // Checksum mixing table
        private static int[] kMixItUp = {
            52935, 27784, 87874, 22569, 7547, 49953, 37110, 63889, 16007, 95451, 14558, 55013, 38841, 8446, 82203, 10189, };

        
        // CONSTRUCTORS /////////////////////////////////////////////

        public MyString()
        {
            // theString starts empty rather than null, so the string methods work before anything
            // is appended.
            this.theString = "";
            this.theBuilder = null;
        }

        public MyString(string theString)
        {
            this.theString = theString;
            this.theBuilder = null;
        }

        
        // STATIC: CONVERSIONS //////////////////////////////////////

        public static int numDecimalPlaces(double value, int max)
        {
            // Counts decimal places up to max by shifting one digit left at a time until the value
            // is whole, rounding each step to the places still allowed to drop binary noise. For
            // example, 1.25 with max 9 becomes 12.5 and then 125, giving 2; a value with more than
            // max places returns max.
            int idx=0;
            value = Math.Round(value, max);
            for(; (idx < max) && ((long)value != value); idx++, value = Math.Round(value * 10, max - idx)) { }
            return idx;
        }

        /// <summary>
        /// Both rounders use Math.Round's default midpoint rule, which rounds halves to even, so
        /// 0.125 to two places gives 0.12.
        /// </summary>
        public static float roundFloat(float value, int maxDecimalPlaces)
        {
            return (float)Math.Round((double)value, maxDecimalPlaces);
        }

        public static double roundDouble(double value, int maxDecimalPlaces)
        {
            return Math.Round(value, maxDecimalPlaces);
        }

        public static string stringFromBoolean(bool value, MyCulture culture = null, bool formatted = false)
        {
            CultureInfo theInfo;

            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getInvariantCulture().getCultureInfo();
            // When formatted, the result is bool's own text, True or False, and the culture makes
            // no difference; otherwise it is 1 or 0, the two forms that stringToBoolean checks
            // first.
            return formatted ? value.ToString(theInfo) : value ? "1" : "0";
        }

        public static string stringFromInt8(sbyte value, MyCulture culture, bool formatted)
        {
            CultureInfo theInfo;

            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getInvariantCulture().getCultureInfo();
            // The n0 format adds the culture's group separators and no decimals, so 12345 becomes
            // 12,345 under the invariant culture; the other integer helpers follow the same
            // pattern.
            return formatted ? value.ToString("n0", theInfo) : value.ToString(theInfo);
        }

        public static string stringFromInt16(Int16 value, MyCulture culture, bool formatted)
        {
            CultureInfo theInfo;

            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getInvariantCulture().getCultureInfo();
            return formatted ? value.ToString("n0", theInfo) : value.ToString(theInfo);
        }

        public static string stringFromInt32(Int32 value, MyCulture culture = null, bool formatted = false)
        {
            CultureInfo theInfo;

            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getInvariantCulture().getCultureInfo();
            return formatted ? value.ToString("n0", theInfo) : value.ToString(theInfo);
        }

        public static string stringFromInt64(Int64 value, MyCulture culture, bool formatted)
        {
            CultureInfo theInfo;

            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getInvariantCulture().getCultureInfo();
            return formatted ? value.ToString("n0", theInfo) : value.ToString(theInfo);
        }

        public static string stringFromUInt8(byte value, MyCulture culture, bool formatted)
        {
            CultureInfo theInfo;

            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getInvariantCulture().getCultureInfo();
            return formatted ? value.ToString("n0", theInfo) : value.ToString(theInfo);
        }

        public static string stringFromUInt16(UInt16 value, MyCulture culture, bool formatted)
        {
            CultureInfo theInfo;

            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getInvariantCulture().getCultureInfo();
            return formatted ? value.ToString("n0", theInfo) : value.ToString(theInfo);
        }

        public static string stringFromUInt32(UInt32 value, MyCulture culture, bool formatted)
        {
            CultureInfo theInfo;

            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getInvariantCulture().getCultureInfo();
            return formatted ? value.ToString("n0", theInfo) : value.ToString(theInfo);
        }

        public static string stringFromUInt64(UInt64 value, MyCulture culture, bool formatted)
        {
            CultureInfo theInfo;

            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getInvariantCulture().getCultureInfo();
            return formatted ? value.ToString("n0", theInfo) : value.ToString(theInfo);
        }
        
        public static string stringFromDouble(double value, int minDecimalPlaces, int maxDecimalPlaces, MyCulture culture = null, bool formatted = false)
        {
            CultureInfo theInfo;
            int         numPlaces;

            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getInvariantCulture().getCultureInfo();

            // Whole-number path, taken when no decimals are allowed, or when no minimum is asked
            // for and the value has no fraction. It rounds half away from zero, so 2.5 gives 3 and
            // -2.5 gives -3, whereas the Math.Round calls further down round halves to even.
            if (maxDecimalPlaces == 0 || (minDecimalPlaces <= 0 && value == (long)value))
            {
                // Whole number
                long whole = (long)(value + (value < 0 ? -0.5 : 0.5));
                return formatted ? whole.ToString("n0", theInfo) : whole.ToString(theInfo);
            }
            else if (maxDecimalPlaces < 0)
            {
                if (minDecimalPlaces > 0)
                {
                    // Fixed decimal, no commas
                    return value.ToString(((formatted) ? "n" : "F") + minDecimalPlaces.ToString(), theInfo);
                }
                else if (!formatted || (long)value == value)
                {
                    // Leave whatever we have
                    return value.ToString(theInfo);
                }
                else
                {
                    // Whatever we have exactly, with commas
                    maxDecimalPlaces = 9;
                }
            }

            // Fractional number
            numPlaces = numDecimalPlaces(value, 9);

		    // Clamps the counted places into the range min to max for the format string. For
		    // example, 3.14159 with min 2 and max 3 counts 5, rounds to 3.142 and recounts 3,
		    // giving F3 and 3.142; 2.5 with min 2 and max 4 counts 1 and pads to F2, giving 2.50.
		    if (numPlaces > maxDecimalPlaces)  
            {
                // more than the max, round it and recount
			    value = Math.Round(value, maxDecimalPlaces);
                numPlaces = numDecimalPlaces(value, 9);

                if (numPlaces > maxDecimalPlaces)
                    // still more than max means round to desired only, never show more than wanted
				    numPlaces = maxDecimalPlaces;
                else if (numPlaces < minDecimalPlaces)
                    // it could've dropped below min, but if so then need to pad
                    numPlaces = minDecimalPlaces;
		    }
            else if (numPlaces < minDecimalPlaces)
            {
                // not as many places as wanted, will need to pad
                numPlaces = minDecimalPlaces;
            }

            // Both n and F round to numPlaces, but only n adds group separators.
            return value.ToString(((formatted) ? "n" : "F") + numPlaces.ToString(), theInfo);
        }

        public static string stringFromCurrency(double value, MyCulture culture)
        {
            CultureInfo theInfo;

            // Unlike the other helpers, this falls back to the system culture rather than the
            // invariant one, so with a null culture the currency symbol follows the machine's
            // settings.
            theInfo = (culture != null) ? culture.getCultureInfo() : MyCulture.getSystemCulture().getCultureInfo();
            return value.ToString("C", theInfo);
        }

        public static bool stringToBoolean(string theString, bool defaultValue)
        {
            bool result;

            // Checks 0 and 1 first so it reads what stringFromBoolean writes unformatted.
            // bool.TryParse then accepts true or false in any letter case, and anything else
            // yields defaultValue.
            if (theString.Equals("0"))
                return false;
            else if(theString.Equals("1"))
                return true;
            else if (bool.TryParse(theString, out result))
                return result;
            else
                return defaultValue;
        }

        public static sbyte stringToInt8(string theString, sbyte defaultValue)
        {
            sbyte result;

            // NumberStyles.Integer allows surrounding whitespace and a leading sign but no group
            // separators or decimal point. Text such as 1,000 or 1.5 therefore falls back to
            // defaultValue, as does a null string or a value outside the type's range; the other
            // integer parsers follow the same rules.
            if( sbyte.TryParse(theString, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) )
                return result;
            else
                return defaultValue;
        }

        public static Int16 stringToInt16(string theString, Int16 defaultValue)
        {
            Int16 result;

            if( Int16.TryParse(theString, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) )
                return result;
            else
                return defaultValue;
        }

        public static Int32 stringToInt32(string theString, Int32 defaultValue)
        {
            Int32 result;

            if( Int32.TryParse(theString, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) )
                return result;
            else
                return defaultValue;
        }

        public static Int64 stringToInt64(string theString, Int64 defaultValue)
        {
            Int64 result;

            if( Int64.TryParse(theString, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) )
                return result;
            else
                return defaultValue;
        }

        public static byte stringToUInt8(string theString, byte defaultValue)
        {
            byte result;

            if( Byte.TryParse(theString, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) )
                return result;
            else
                return defaultValue;
        }

        public static UInt16 stringToUInt16(string theString, UInt16 defaultValue)
        {
            UInt16 result;

            if( UInt16.TryParse(theString, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) )
                return result;
            else
                return defaultValue;
        }

        public static UInt32 stringToUInt32(string theString, UInt32 defaultValue)
        {
            UInt32 result;

            if( UInt32.TryParse(theString, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) )
                return result;
            else
                return defaultValue;
        }

        public static UInt64 stringToUInt64(string theString, UInt64 defaultValue)
        {
            UInt64 result;

            if( UInt64.TryParse(theString, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) )
                return result;
            else
                return defaultValue;
        }

        public static float stringToFloat32(string theString, float defaultValue)
        {
            float result;

            // NumberStyles.Float accepts a decimal point and an exponent, read with the invariant
            // culture's period, but no group separators.
            if( float.TryParse(theString, NumberStyles.Float, CultureInfo.InvariantCulture, out result) )
                return result;
            else
                return defaultValue;
        }

        public static float stringToFloat32(string theString, float defaultValue, int maxDecimalPlaces)
        {
            float result;

            // Only a successfully parsed value is rounded; defaultValue is returned exactly as
            // given.
            if (float.TryParse(theString, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return roundFloat(result, maxDecimalPlaces);
            else
                return defaultValue;
        }

        public static double stringToFloat64(string theString, double defaultValue)
        {
            double result;

            if( double.TryParse(theString, NumberStyles.Float, CultureInfo.InvariantCulture, out result) )
                return result;
            else
                return defaultValue;
        }

        public static double stringToFloat64(string theString, double defaultValue, int maxDecimalPlaces)
        {
            double result;

            if (double.TryParse(theString, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
                return roundDouble(result, maxDecimalPlaces);
            else
                return defaultValue;
        }

        public void dispose()
        {
            // Leaves theString null. isEmpty and getLength then report zero, and a later append
            // starts a new string from it.
            if (this.theBuilder != null)
            {
                this.theBuilder.Clear();
                this.theBuilder = null;
            }

            if (this.theString != null)
                this.theString = null;
        }

        public void reset(bool deactivateBuilder)
        {
            // reset contents 
            if (this.theBuilder != null)
            {
                // Clear
                this.theBuilder.Clear();
                // Without deactivateBuilder the emptied builder stays active, so later appends
                // keep going into it.
                if (deactivateBuilder)
                    this.theBuilder = null;
            }
            this.theString = "";
        }

        public void copy(MyString target)
        {
            // Takes target's committed and pending text together as this instance's committed
            // string and leaves target unchanged. This instance's own builder is emptied but stays
            // active.
            this.theString = target.theString;
            if (target.theBuilder != null)
                this.theString += target.theBuilder.ToString();
            if (this.theBuilder != null)
                this.theBuilder.Clear();
        }

        public bool isEmpty()
        {
            // Looks only at theString, so an instance in builder mode can report empty while still
            // holding pending text.
            return ((this.theString == null) || (this.theString.Length == 0));
        }

        public int getLength(bool includeBuildLength)
        {
            // With includeBuildLength the count includes pending builder text, which matches the
            // index range getChar accepts.
            int output = (this.theString == null) ? 0 : this.theString.Length;

            if (includeBuildLength && this.theBuilder != null)
                return output + this.theBuilder.Length;

            return output;
        }

        public char getChar(int index)
        {
            // An index past theString continues into the builder: with ab committed and cd
            // pending, index 3 returns d. With no builder, any index past the string returns
            // kCharNull.
            if (index >= this.theString.Length)
            {
                if (this.theBuilder != null)
                    return theBuilder[index - this.theString.Length];
                else
                    return kCharNull;
            }
            else
                return this.theString[index];
        }

        public int indexOf(string value)
        {
            return this.theString.IndexOf(value);
        }

        public int indexOf(string value, int startIndex, int count)
        {
            return this.theString.IndexOf(value, startIndex, count);
        }

        public bool contains(string value)
        {
            return this.theString.Contains(value);
        }

        public bool startsWith(string value)
        {
            return this.theString.StartsWith(value);
        }

        public bool endsWith(string value)
        {
            return this.theString.EndsWith(value);
        }

        public string subString(int startIndex)
        {
            return this.theString.Substring(startIndex);
        }

        public string subString(int startIndex, int length)
        {
            return this.theString.Substring(startIndex, length);
        }

        public void insert(int startIndex, string value)
        {
            this.theString = this.theString.Insert(startIndex, value);
        }

        public void replace(string oldValue, string newValue)
        {
            this.theString = this.theString.Replace(oldValue, newValue);
        }

        public void toLower()
        {
            this.theString = this.theString.ToLower();
        }

        public void toUpper()
        {
            this.theString = this.theString.ToUpper();
        }

        /// <summary>
        /// numBytes 2 or 0 gives CRLF everywhere, and any other value leaves LF. For example,
        /// a\r\nb\nc first becomes a\nb\nc and then, for 2, a\r\nb\r\nc. Only theString is
        /// converted, so pending builder text must be flushed first.
        /// </summary>
        public void setNewLines(int numBytes)
        {
            // Normalize to single byte newline (so that #2 won't double if it hits an existing #2)
            this.theString = this.theString.Replace(kNL2Bytes, kNL1Byte);

            // Always use the given choice for 2 byte, because of implicit 1 byte inside
            if (numBytes == 2)
                this.theString = this.theString.Replace(kNL1Byte, kNL2Bytes);

            // Platform default
            else if (numBytes == 0 && !kNLPlatform.Equals(kNL1Byte))
                this.theString = this.theString.Replace(kNL1Byte, kNL2Bytes);

            // Otherwise
            //  if 1 byte, it's done already, and used everywhere implicitly.
        }


        // Builder (wraps the platform implementation) -------------

        public void builderBegin()
        {
            // make a string builder version if not there already
            if (this.theBuilder == null)
                this.theBuilder = new StringBuilder();
        }


        /// <summary>
        /// Works like builderFlush but then drops the builder, so the following appends go straight
        /// onto theString.
        /// </summary>
        public void builderEnd()
        {
            // append the builder if set up, and dispose
            if (this.theBuilder != null)
            {
                // append builder to string
                if (this.theString == null || this.theString.Length == 0)
                    this.theString = theBuilder.ToString();
                else
                    this.theString += theBuilder.ToString();

                // clear the builder
                this.theBuilder.Clear();
                this.theBuilder = null;
            }
        }


        /// <summary>
        /// Keeps the emptied builder active, so appending can continue in builder mode.
        /// </summary>
        public void builderFlush()
        {
            if (this.theBuilder != null)
            {
                // position
                if (this.theString == null || this.theString.Length == 0)
                    this.theString = theBuilder.ToString();
                else
                    this.theString += theBuilder.ToString();
                
                // reset
                this.theBuilder.Clear();
            }
        }
        
        
        // Instance append commands -------------------------------
        
        public void appendNewLine()
        {
            // Always writes kNL, which is CRLF, whatever setNewLines chose earlier; to get LF,
            // flush and then call setNewLines again.
            if (this.theBuilder != null)
                this.theBuilder.Append(kNL);
            else
                this.theString += kNL;
        }


        public void appendChar(char theChar)
        {
            if (this.theBuilder != null)
                this.theBuilder.Append(theChar);
            else
                this.theString += theChar;
        }


        public void appendString(string textString)
        {
            if (this.theBuilder != null)
                this.theBuilder.Append(textString);
            else
                this.theString += textString;
        }


        public void appendMyString(MyString dataFile)
        {
            // Reads the other instance's pending text without flushing it, so dataFile is left
            // unchanged.
            string pending = (dataFile.theBuilder != null) ? dataFile.theBuilder.ToString() : "";
            if (this.theBuilder != null)
                this.theBuilder.Append(dataFile.theString).Append(pending);
            else
                this.theString += dataFile.theString + pending;
        }
        
        
        /// <summary>
        /// Covers characters from startIndex up to but not including endIndex, both clamped to the
        /// combined committed and pending length, then the characters of extraData. Whitespace is
        /// skipped, and the remaining characters alternate, the first going into high and the
        /// second into low.
        /// </summary>
        public int obtainChecksum(int startIndex, int endIndex, string extraData)
        {
            int       low, high;
            bool      oddChar = false;

            // ensure valid bounds
            if (startIndex < 0) startIndex = 0;
            if (endIndex > this.getLength(true)) endIndex = this.getLength(true);

            // pass 1, start of document
            low  = high = 0;
            while (startIndex < endIndex)
            {
                if (!char.IsWhiteSpace(this.getChar(startIndex)))
                {
                    if (oddChar)
                        low  ^= this.getChar(startIndex);
                    else
                        high ^= this.getChar(startIndex);
                    oddChar = !oddChar;
                }
                startIndex++;
            }

            // pass 2, string at the end (optional)
            if (extraData != null && extraData.Length > 0)
            {
                int index;

                // oddChar carries over from the first pass, so the alternation continues as if
                // extraData came straight after the text.
                for (index = 0; index < extraData.Length; index++)
                {
                    if (!char.IsWhiteSpace(extraData[index]))
                    {
                        if (oddChar)
                            low  ^= extraData[index];
                        else
                            high ^= extraData[index];
                        oddChar = !oddChar;
                    }
                }
            }
            
            // tight and slightly randomized before xoring (to prevent certain file pair cases)
            int sum = (low << 8) | high;
            // low is shifted only 8 bits, so it overlaps high instead of sitting beside it, and
            // the low 4 bits of sum pick one of the 16 table entries. For example, the text AB
            // puts A (65) in high and B (66) in low, giving (66 << 8) | 65 = 16961, whose low 4
            // bits select entry 1.
            sum ^= kMixItUp[sum & 0x0F];

            return sum;
        }
    }
}
