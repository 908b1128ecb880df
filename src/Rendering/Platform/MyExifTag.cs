/*
 * Represents one EXIF/TIFF directory entry: its tag number, data format, component count and raw
 * byte payload, plus the MyExifIFD that holds it. Every reader takes the byte order, group and
 * top-level flag from that owner. The typed readers decode components from rawData, bounded by
 * bytesPerComponent * numComponents, and the getValueAs* methods convert any format to a number
 * through them. valueToString turns one component into display text using tag- and group-specific
 * rules, and description builds a labelled line from all components. parseIFD lets a tag whose
 * payload is itself a directory own up to kMaxIFDs child MyExifIFD objects, which dispose releases
 * before clearing the tag.
 */
using System;

namespace Rendering.Platform
{

	public class MyExifTag
	{
		/// <summary>
		/// Standard EXIF tag numbers: 274 is Orientation, 34665 the Exif sub-IFD pointer and 37510
		/// (0x9286) UserComment.
		/// </summary>
		public const int kTagOrientation = 274;
		public const int kTagExifIFD = 34665;
		public const int kTagUserComment = 37510;
		/// <summary>
		/// Capacity of exifIFDs; parseIFD adds no child directory once numIFDs reaches it.
		/// </summary>
		public const int kMaxIFDs = 4;

		/// <summary>
		/// Directory containing this tag. The readers take isLittleEndian, exifGroup and isTopLevel
		/// from it, so it must be non-null whenever they are called.
		/// </summary>
		public MyExifIFD owner;
		/// <summary>
		/// Child directories parsed from this tag's payload. The array gets kMaxIFDs slots on the
		/// first parseIFD call, and only the first numIFDs slots hold kept directories.
		/// </summary>
		public MyExifIFD[] exifIFDs;
		public int numIFDs;
		public int exifTag;
		public MyExifType dataFormat;
		/// <summary>
		/// Byte size of one component. Multiplied by numComponents, it gives the payload length
		/// that every bounded reader checks offsets against.
		/// </summary>
		public int bytesPerComponent;
		public int numComponents;
		/// <summary>
		/// Payload bytes as stored. Byte order is resolved on each read from owner.isLittleEndian,
		/// not when the data is stored.
		/// </summary>
		public byte[] rawData;
		internal uint dataOffset;
		public bool badDataOffset;

		/// <summary>
		/// Bounded readers return 0 until exifTag, dataFormat, bytesPerComponent, numComponents and
		/// rawData are set, since the readable length starts at 0.
		/// </summary>
		public MyExifTag(MyExifIFD owner)
		{
			this.owner = owner;

			exifIFDs = null;
			numIFDs = 0;

			exifTag = 0;
			dataFormat = MyExifType.none;
			bytesPerComponent = 0;
			numComponents = 0;

			rawData = null;

			dataOffset = 0;
			badDataOffset = false;
		}

		/// <summary>
		/// Maps an EXIF format to its component size in bytes. Rationals are 8 because they hold a
		/// 4-byte numerator and a 4-byte denominator, and unknown formats, including none, give 0.
		/// </summary>
		public static int getComponentSize(MyExifType dataFormat)
		{
			switch (dataFormat)
			{
				case MyExifType.unsigned_byte: return 1;
				case MyExifType.ascii: return 1;
				case MyExifType.unsigned_short: return 2;
				case MyExifType.unsigned_long: return 4;
				case MyExifType.unsigned_rational: return 8;
				case MyExifType.signed_byte: return 1;
				case MyExifType.undefined: return 1;
				case MyExifType.signed_short: return 2;
				case MyExifType.signed_long: return 4;
				case MyExifType.signed_rational: return 8;
				case MyExifType.single_float: return 4;
				case MyExifType.double_float: return 8;

				default: return 0;
			}
		}

		/// <summary>
		/// Decodes a byte run to text through a fallback chain. If any byte lies in 0x80–0x9F it
		/// first tries code page 932, then code page 1252, and if both attempts throw it widens
		/// each byte to a char. Example: bytes 41 E9 skip the first attempt and under 1252 give
		/// "Aé".
		/// </summary>
		public static string convertNonUnicodeToString(byte[] bytes, int startIndex, int length)
		{
			// Look for a code point in range 0x80 to 0x9F
			bool isUTF8 = false;

			for (int i = 0; i < length; i++)
			{
				// Only the 0x80–0x9F band triggers the multi-byte attempt; bytes of 0xA0 and above
				// on their own do not.
				if (bytes[startIndex + i] >= 0x80 && bytes[startIndex + i] < 0xA0) { isUTF8 = true; break; }
			}

			if (isUTF8)
			{
				// Assume a multi-byte code page was intended
				try
				{
					return System.Text.Encoding.GetEncoding(932).GetString(bytes, startIndex, length);
				} catch { }
			}

			// Just do a quick 8-bit code page conversion
			try
			{
				return System.Text.Encoding.GetEncoding(1252).GetString(bytes, startIndex, length);
			} catch { }
			
			// Just do 1:1 conversion to UTF16
			string s = "";

			for (int i = 0; i < length; i++)
			{
				// Each byte becomes the char with the same code, so the result has exactly length
				// characters.
				s += ((char)(bytes[startIndex + i])).ToString();
			}

			return s;
		}

		/// <summary>
		/// Wraps the raw stored value in brackets so it can follow a decoded value, e.g. " [5:1 =
		/// 5]".
		/// </summary>
		public static string storedValueText(string storedValue)
		{
			return " [" + storedValue + "]";
		}

		/// <summary>
		/// Converts an APEX time value to 2^value, the reciprocal of the exposure time: 5 gives 32,
		/// i.e. 1/32 s.
		/// </summary>
		public static double apexToShutter(double value)
		{
			return System.Math.Pow(2.0, value);
		}

		/// <summary>
		/// Converts an APEX aperture value to an f-number as 2^(value/2): 4 gives 4.0 and 5 gives
		/// about 5.657.
		/// </summary>
		public static double apexToAperture(double value)
		{
			return System.Math.Pow(2.0, value / 2.0);
		}

		/// <summary>
		/// Formats exposure compensation as a whole number, then halves, then thirds, taking the
		/// first whose scaled value lands within 0.01% of an integer, and otherwise prints it
		/// rounded to 3 places. The ±0.00001 nudge stops near-integers such as 1.99999 truncating
		/// down. Example: 0.6667 fails as whole (n=0) and as halves (1/1.3334), then gives n=2 for
		/// thirds, so "+2/3". For -1.5 the result is "-3/2", with the sign coming from n itself.
		/// </summary>
		public static string stringExposureComp(double value)
		{
			// Values within 0.00001 of zero print as plain "0" with no sign.
			if (value > -0.00001 && value < 0.00001) return "0";

			string s = value < 0.0 ? "" : "+";
			double d = value < 0.0 ? -0.00001 : 0.00001;

			int n = (int)(value + d);

			if ((n / value) > 0.9999) return s + n.ToString();

			n = (int)(value * 2.0 + d);

			if ((n / (value * 2.0)) > 0.9999) return s + n.ToString() + "/2";

			n = (int)(value * 3.0 + d);

			if ((n / (value * 3.0)) > 0.9999) return s + n.ToString() + "/3";

			// Example: 0.3 gives n=0 at every scale, so the result is "+0.3".
			return s + System.Math.Round(value, 3).ToString();
		}

		/// <summary>
		/// Releases the child directories before clearing this tag's own fields and owner.
		/// Afterwards every method that reads owner would throw, so the tag must not be used again.
		/// </summary>
		public void dispose()
		{
			// Process the contained data first

			if (exifIFDs != null)
			{
				for (int i = 0; i < numIFDs; i++)
				{
					if (exifIFDs[i] != null)
					{
						exifIFDs[i].dispose(); exifIFDs[i] = null;
					}
				}

				exifIFDs = null;
			}

			numIFDs = 0;


			if (rawData != null)
			{
				rawData = null;
			}

			exifTag = 0;
			dataFormat = MyExifType.none;
			bytesPerComponent = 0;
			numComponents = 0;

			owner = null;
		}

		/// <summary>
		/// Parses a directory found in this tag's data at byteIndex, keeps it as a child if it
		/// yields any tags, and returns the byte index the child parse reports. First it sets the
		/// child's byte order: the owner's order is inherited, then the exifGroup may override it
		/// by a fixed rule, a model list or, for MakerCasio, a probe of the entry count. It returns
		/// 0 for payloads it recognises and declines, and returns byteIndex unchanged when all
		/// kMaxIFDs slots are taken.
		/// </summary>
		public uint parseIFD(System.IO.Stream fileStream, MyExifGroup exifGroup, long fileOffset, uint byteIndex, bool restoreFilePos)
		{
			// Special handling for Pentax MakerNote, for Pentax Q cameras

			if (exifGroup == MyExifGroup.MakerPentax && numComponents >= 4 &&
				rawData[0] == '6' && rawData[1] == '3' && rawData[2] == '6' && rawData[3] == '0')
			{
				// This check comes before the capacity test, so a MakerPentax payload starting
				// "6360" returns 0, not byteIndex, even when the slots are full.
				return 0;
			}

			// When the slots are full, no child is created and the caller's byteIndex passes
			// through unchanged.
			if (numIFDs >= kMaxIFDs) return byteIndex;


			// Allocate a temporary new object

			if (exifIFDs == null) exifIFDs = new MyExifIFD [kMaxIFDs];

			// The new child goes in slot numIFDs but is only counted after a parse that yields
			// tags, so a discarded child leaves the slot free for the next call.
			exifIFDs[numIFDs] = new MyExifIFD();


			// First copy any 'carry over' settings

			exifIFDs[numIFDs].isLittleEndian = owner.isLittleEndian;
			// The child inherits camera make, model and maker group from the owner, so the rules
			// below and the child itself see the same camera identity.
			exifIFDs[numIFDs].cameraMake = owner.cameraMake;
			exifIFDs[numIFDs].cameraModel = owner.cameraModel;
			exifIFDs[numIFDs].makerGroup = owner.makerGroup;


			// Work out the Endian setting for the data

			if (exifGroup == MyExifGroup.MakerSamsung && owner.cameraModel.Contains("SM-C200")) {
				// For MakerSamsung, a model containing the listed string forces big-endian; any
				// other model keeps the inherited order.
				exifIFDs[numIFDs].isLittleEndian = false;
			}

			if (exifGroup == MyExifGroup.MakerSanyo) {
				exifIFDs[numIFDs].isLittleEndian = true;
			}

			if (exifGroup == MyExifGroup.MakerFujiFilm) {
				exifIFDs[numIFDs].isLittleEndian = true;
			}

			if (exifGroup == MyExifGroup.MakerPanasonic) {
				// Big-endian only for models ending in one of the three listed names; every other
				// model in this group is read little-endian.
				exifIFDs[numIFDs].isLittleEndian =
					!owner.cameraModel.EndsWith("DMC-LC5") &&
					!owner.cameraModel.EndsWith("DMC-LC20") &&
					!owner.cameraModel.EndsWith("DMC-LC40");
			}

			// Little-endian unless the model exactly equals one of the listed names, which are
			// read big-endian. Matching here is exact equality, unlike the suffix test above.
			if (exifGroup == MyExifGroup.MakerSony) {
				// Exclude Sony cameras by model names
				exifIFDs[numIFDs].isLittleEndian =
					!owner.cameraModel.Equals("DSC-H90") &&
					!owner.cameraModel.Equals("DSC-TF1") &&
					!owner.cameraModel.Equals("DSC-W650") &&
					!owner.cameraModel.Equals("DSC-W690") &&
					!owner.cameraModel.Equals("DSC-W730") &&
					!owner.cameraModel.Equals("DSC-W830") && 
					!owner.cameraModel.Equals("DSLR-A100") &&
					!owner.cameraModel.Equals("MHS-CM5") &&
					!owner.cameraModel.Equals("MHS-PM5");
			}

			// Detect Sanyo IFD and get out quick

			if (exifGroup == MyExifGroup.MakerSanyo && numComponents >= 3 &&
				rawData[0] == '6' && rawData[1] == '1' && rawData[2] == '0') {

				// A MakerSanyo payload starting "610" is abandoned: the child, which has parsed
				// nothing yet, is disposed, its slot cleared and 0 returned.
				exifIFDs[numIFDs].dispose();
				exifIFDs[numIFDs] = null;

				return 0;
			}

			// Special handling for Casio

			if (exifGroup == MyExifGroup.MakerCasio && numComponents >= 8)
			{
				// For MakerCasio, the two bytes holding the entry count are read both ways: first
				// as big-endian, second as little-endian. A payload starting with one of the
				// accepted four-byte headers has the count at bytes 6–7 and userData 2. One with a
				// zero among its first two bytes has it at bytes 0–1 and userData 1, and anything
				// else is rejected with 0.
				int first;
				int second;

				if ((rawData[0] == 'Q' || rawData[0] == 'A') &&
					(rawData[1] == 'V' || rawData[1] == 'O') &&
					rawData[2] == 'C' && rawData[3] == '\0') {
					exifIFDs[numIFDs].userData = 2;

					first = (rawData[6] << 8) | rawData[7];
					second = (rawData[7] << 8) | rawData[6];
				}
				else if (rawData[0] == '\0' || rawData[1] == '\0') {
					exifIFDs[numIFDs].userData = 1;

					first = (rawData[0] << 8) | rawData[1];
					second = (rawData[1] << 8) | rawData[0];
				}
				else {
					exifIFDs[numIFDs].dispose();
					exifIFDs[numIFDs] = null;

					return 0;
				}


				// The byte order is decided by whichever reading gives a plausible count (1–2048)
				// while the other does not. Example: bytes 00 1A give first = 26 and second =
				// 6656, so big-endian. If both readings or neither are plausible, the inherited
				// order stays.
				if (first > 0 && first <= 2048 && (second > 2048 || second < 0)) {
					exifIFDs[numIFDs].isLittleEndian = false;
				}

				if (second > 0 && second <= 2048 && (first > 2048 || first < 0)) {
					exifIFDs[numIFDs].isLittleEndian = true;
				}
			}


			// Now try to parse the tag

			byteIndex = exifIFDs[numIFDs].parseIFD(fileStream, exifGroup, fileOffset, byteIndex, restoreFilePos);


			// Discard or keep the IFD

			if (exifIFDs[numIFDs].numTags == 0)
			{
				// A child with no tags is disposed and its slot cleared without incrementing
				// numIFDs, but the byte index from its parse is still returned.
				exifIFDs[numIFDs].dispose(); exifIFDs[numIFDs] = null;
			}
			else
			{
				numIFDs++;
			}


			// Return the next file offset

			return byteIndex;
		}

		/// <summary>
		/// Decides whether a tag's numbers are shown in hexadecimal. It is true only for the listed
		/// tag numbers within the standard top-level groups and a few maker groups. valueToString
		/// then pads by width (X2/X4/X8), and description puts "0x" before the list.
		/// </summary>
		public bool displaysHex()
		{
			switch (owner.exifGroup)
			{
				case MyExifGroup.IFD0:
				case MyExifGroup.Exif:
				case MyExifGroup.Sub_0:
				case MyExifGroup.Sub_1:
				case MyExifGroup.Sub_2:
				case MyExifGroup.Sub_3:

					switch (exifTag)
					{
						case 0xc65d:		// 50781
						case 0xc719:		// 50969
						case 0xc71c:		// 50972
						case 0xc71d:		// 50973
						case 0xc7a7:		// 51111

							return true;
					}

					break;

				case MyExifGroup.MakerCanon:

					switch (exifTag)
					{
						case 0x0028:		// Image Unique ID
							return true;
					}

					break;

				case MyExifGroup.MakerApple:

					switch (exifTag)
					{
						case 0x0019:
						case 0x0025:

							return true;
					}

					break;

				default: break;
			}

			return false;
		}

		/// <summary>
		/// Converts component index to a double whatever the format. Integer formats go through the
		/// bounded readers, so an out-of-range index gives 0, while ascii and undefined read
		/// rawData[index] directly with no such check. Rationals divide numerator by denominator,
		/// and a zero denominator gives 0.0 rather than infinity or NaN.
		/// </summary>
		public double getValueAsDouble(int index)
		{
			switch (dataFormat)
			{
				case MyExifType.unsigned_byte: return getValueUByte(index);
				case MyExifType.ascii: return rawData[index];
				case MyExifType.unsigned_short: return getValueUShort(index, false);
				case MyExifType.unsigned_long: return getValueULong(index, false);

				case MyExifType.signed_byte: return getValueByte(index);
				case MyExifType.undefined: return rawData[index];
				case MyExifType.signed_short: return getValueShort(index, false);
				case MyExifType.signed_long: return getValueLong(index, false);

				case MyExifType.signed_rational:
					{
						int numer, denom;
						getValueRational(index, false, out numer, out denom);

						if (denom != 0) {
							return ((double)(numer) / (double)(denom));
						}
						else {
							return 0.0;
						}
					}

				case MyExifType.unsigned_rational:
					{
						uint numer, denom;
						getValueURational(index, false, out numer, out denom);

						if (denom != 0) {
							return ((double)(numer) / (double)(denom));
						}
						else {
							return 0.0;
						}
					}

				case MyExifType.single_float: return getValueFloat(index, false);
				case MyExifType.double_float: return getValueDouble(index, false);

				default: break;
			}

			return 0.0;
		}

		/// <summary>
		/// Uses the same dispatch as getValueAsDouble, but rationals and floats are rounded half
		/// away from zero. For example, 7/2 gives 4 and -7/2 gives -4, because ±0.5 is added before
		/// the cast truncates toward zero.
		/// </summary>
		public Int64 getValueAsInt64(int index)
		{
			switch (dataFormat)
			{
				case MyExifType.unsigned_byte: return getValueUByte(index);
				case MyExifType.ascii: return rawData[index];
				case MyExifType.unsigned_short: return getValueUShort(index, false);
				case MyExifType.unsigned_long: return getValueULong(index, false);

				case MyExifType.signed_byte: return getValueByte(index);
				case MyExifType.undefined: return rawData[index];
				case MyExifType.signed_short: return getValueShort(index, false);
				case MyExifType.signed_long: return getValueLong(index, false);

				case MyExifType.signed_rational:
					{
						int numer, denom;
						getValueRational(index, false, out numer, out denom);

						double f = (denom == 0) ? 0.0 : ((double)(numer) / (double)(denom));

						return (Int64)(f + ((f < 0.0) ? (-0.5) : (0.5)));
					}

				case MyExifType.unsigned_rational:
					{
						uint numer, denom;
						getValueURational(index, false, out numer, out denom);

						double f = (denom == 0) ? 0.0 : ((double)(numer) / (double)(denom));

						return (Int64)(f + 0.5);
					}

				case MyExifType.single_float:
					{
						float f = getValueFloat(index, false);

						return (Int64)(f + ((f < 0.0f) ? (-0.5f) : (0.5f)));
					}

				case MyExifType.double_float:
					{
						double d = getValueDouble(index, false);

						return (Int64)(d + ((d < 0.0) ? (-0.5) : (0.5)));
					}

				default: break;
			}

			return 0;
		}

		/// <summary>
		/// Works like getValueAsInt64 but returns 32 bits. An unsigned_long above int.MaxValue is
		/// cast, so 0xFFFFFFFF becomes -1 in an unchecked context.
		/// </summary>
		public Int32 getValueAsInt32(int index)
		{
			switch (dataFormat)
			{
				case MyExifType.unsigned_byte: return getValueUByte(index);
				case MyExifType.ascii: return rawData[index];
				case MyExifType.unsigned_short: return getValueUShort(index, false);
				case MyExifType.unsigned_long: return (Int32)(getValueULong(index, false));

				case MyExifType.signed_byte: return getValueByte(index);
				case MyExifType.undefined: return rawData[index];
				case MyExifType.signed_short: return getValueShort(index, false);
				case MyExifType.signed_long: return getValueLong(index, false);

				case MyExifType.signed_rational:
					{
						int numer, denom;
						getValueRational(index, false, out numer, out denom);

						double f = (denom == 0) ? 0.0 : ((double)(numer) / (double)(denom));

						return (Int32)(f + ((f < 0.0) ? (-0.5) : (0.5)));
					}

				case MyExifType.unsigned_rational:
					{
						uint numer, denom;
						getValueURational(index, false, out numer, out denom);

						double f = (denom == 0) ? 0.0 : ((double)(numer) / (double)(denom));

						return (Int32)(f + 0.5);
					}

				case MyExifType.single_float:
					{
						float f = getValueFloat(index, false);

						return (Int32)(f + ((f < 0.0f) ? (-0.5f) : (0.5f)));
					}

				case MyExifType.double_float:
					{
						double d = getValueDouble(index, false);

						return (Int32)(d + ((d < 0.0) ? (-0.5) : (0.5)));
					}

				default: break;
			}

			return 0;
		}

		/// <summary>
		/// Works like the other getValueAs* methods, but negative signed values are cast to uint,
		/// so a signed_short of -1 becomes 4294967295 in an unchecked context.
		/// </summary>
		public uint getValueAsUInt32(int index)
		{
			switch (dataFormat)
			{
				case MyExifType.unsigned_byte: return (uint)(getValueUByte(index));
				case MyExifType.ascii: return rawData[index];
				case MyExifType.unsigned_short: return (uint)(getValueUShort(index, false));
				case MyExifType.unsigned_long: return getValueULong(index, false);

				case MyExifType.signed_byte: return (uint)(getValueByte(index));
				case MyExifType.undefined: return rawData[index];
				case MyExifType.signed_short: return (uint)(getValueShort(index, false));
				case MyExifType.signed_long: return (uint)(getValueLong(index, false));

				case MyExifType.signed_rational:
					{
						int numer, denom;
						getValueRational(index, false, out numer, out denom);

						double f = (denom == 0) ? 0.0 : ((double)(numer) / (double)(denom));

						return (uint)(f + ((f < 0.0) ? (-0.5) : (0.5)));
					}

				case MyExifType.unsigned_rational:
					{
						uint numer, denom;
						getValueURational(index, false, out numer, out denom);

						double f = (denom == 0) ? 0.0 : ((double)(numer) / (double)(denom));

						return (uint)(f + 0.5);
					}

				case MyExifType.single_float:
					{
						float f = getValueFloat(index, false);

						return (uint)(f + ((f < 0.0f) ? (-0.5f) : (0.5f)));
					}

				case MyExifType.double_float:
					{
						double d = getValueDouble(index, false);

						return (uint)(d + ((d < 0.0) ? (-0.5) : (0.5)));
					}

				default: break;
			}

			return 0;
		}

		/// <summary>
		/// index is already a byte offset here; anything outside the payload length returns 0.
		/// </summary>
		public int getValueUByte(int index)
		{
			if (index < 0 || index > (bytesPerComponent * numComponents) - 1)
			{
				return 0;
			}

			return rawData[index];
		}

		public string getValueAscii()
		{
			// Only tag 0x8298 keeps scanning past one NUL, so a 4-byte value "A\0B\0" becomes
			// "A\nB".
			bool convertNextZero = (exifTag == 0x8298);		// 33432 Copyright

			// Check length, converting an embedded zero value to LF, if necessary

			int i = 0;

			while (i < numComponents && (rawData[i] != '\0' || convertNextZero))
			{
				if (rawData[i] == '\0' && i < numComponents - 1)
				{
					rawData[i] = (byte)('\n'); convertNextZero = false;
				}

				i++;
			}

			// Now remove any trailing space

			int length = i;

			while (length > 0 && rawData[length - 1] <= ' ') length--;

			// start stays 0, so the checks below cover rawData from its first byte.
			int start = 0;

			// Check for all 0 or no content

			if (start == length) return "<nil>";

			// Substitute out any control codes and high characters

			for (i = start; i < length; i++)
			{
				if (rawData[i] == 9 || rawData[i] == 13)		// 09:Tab   13:CR
				{
					rawData[i] = (byte)(' ');
				}
				else if (rawData[i] < ' ' && rawData[i] != '\n')
				{
					rawData[i] = (byte)('*');
				}
				else if (rawData[i] > 127)
				{
					rawData[i] = (byte)('?');
				}
			}

			if (exifTag == kTagUserComment)
			{
				// Handle any of several possible encodings for UserComment data

				string s = System.Text.Encoding.ASCII.GetString(rawData, start, length - start);


				// The first five characters are upper-cased and compared with "ASCII". On a match
				// the first 8 characters, the whole prefix field, are dropped. Text with any other
				// prefix is returned whole.
				if (s.Length >= 8 && s.Substring(0, kUserCommentPrefix[0].Length).ToUpper().Equals(kUserCommentPrefix[0])) {

					// It's an embedded "ASCII\0\0\0 ..." so remove the "ASCII\0\0\0" prefix

					return s.Substring(8);
				}
				else {

					// Plain text

					return s;
				}
			}
			else
			{
				// Convert using a local code page

				return convertNonUnicodeToString(rawData, start, length - start);
			}
		}

		/// <summary>
		/// Entries are ordered by the formatType index used in getValueString. The empty last entry
		/// matches an 8-byte prefix made only of NULs or spaces.
		/// </summary>
		static string[] kUserCommentPrefix =
			new string [] { "ASCII", "JIS", "UNICODE", "" };

		/// <summary>
		/// Strict UTF-8 encoding (no BOM, throwOnInvalidBytes true), so GetCharCount throws on
		/// malformed bytes; getValueString relies on that as its UTF-8 test.
		/// </summary>
		static System.Text.UTF8Encoding encodingUTF8 = new System.Text.UTF8Encoding(false, true);

		/// <summary>
		/// Reads 16 bits at a component index (doubled to a byte offset), or at a raw byte offset
		/// when isByteIndex is set. Example: with 3 components of 2 bytes, index 2 reads bytes 4–5,
		/// while index 3 (offset 6) is past the last valid start of 4 and returns 0.
		/// </summary>
		public int getValueUShort(int index, bool isByteIndex = false)
		{
			if (!isByteIndex) { index *= 2; }
			if (index < 0 || index > (bytesPerComponent * numComponents) - 2)
			{
				return 0;
			}

			// When the owner's byte order differs from the machine's, the bytes are reversed in
			// place, read and reversed back. rawData is briefly altered, so nothing else may read
			// it during the call.
			if (owner.isLittleEndian == BitConverter.IsLittleEndian)
			{
				return BitConverter.ToUInt16(rawData, index);
			}
			else
			{
				Array.Reverse(rawData, index, 2);

				ushort us = BitConverter.ToUInt16(rawData, index);

				Array.Reverse(rawData, index, 2);

				return us;
			}
		}

		/// <summary>
		/// 32-bit unsigned read. index is multiplied by 4 unless isByteIndex is set, and the last
		/// valid start is the payload length minus 4.
		/// </summary>
		public uint getValueULong(int index, bool isByteIndex = false)
		{
			if (!isByteIndex) { index *= 4; }
			if (index < 0 || index > (bytesPerComponent * numComponents) - 4)
			{
				return 0;
			}

			if (owner.isLittleEndian == BitConverter.IsLittleEndian)
			{
				return BitConverter.ToUInt32(rawData, index);
			}
			else
			{
				Array.Reverse(rawData, index, 4);

				uint ui = BitConverter.ToUInt32(rawData, index);

				Array.Reverse(rawData, index, 4);

				return ui;
			}
		}

		/// <summary>
		/// Reads numerator and denominator as two consecutive 32-bit words, each swapped separately
		/// when byte orders differ. Out of range sets both to 0, which the callers turn into the
		/// value 0.0.
		/// </summary>
		public void getValueURational(int index, bool isByteIndex, out uint numer, out uint denom)
		{
			if (!isByteIndex) { index *= 8; }
			if (index < 0 || index > (bytesPerComponent * numComponents) - 8)
			{
				numer = 0;
				denom = 0;
				return;
			}

			if (owner.isLittleEndian == BitConverter.IsLittleEndian)
			{
				numer = BitConverter.ToUInt32(rawData, index);
				denom = BitConverter.ToUInt32(rawData, index + 4);
			}
			else
			{
				Array.Reverse(rawData, index, 4);

				numer = BitConverter.ToUInt32(rawData, index);

				Array.Reverse(rawData, index, 4);

				index += 4;

				Array.Reverse(rawData, index, 4);

				denom = BitConverter.ToUInt32(rawData, index);

				Array.Reverse(rawData, index, 4);
			}
		}

		/// <summary>
		/// The byte is reinterpreted as sbyte, so 0xFF gives -1; an out-of-range index gives 0.
		/// </summary>
		public int getValueByte(int index)
		{
			if (index < 0 || index > (bytesPerComponent * numComponents) - 1)
			{
				return 0;
			}

			return (sbyte)(rawData[index]);
		}

		/// <summary>
		/// Turns an undefined-format payload into display text. It first looks for a UserComment
		/// 8-byte encoding prefix and decodes ASCII, JIS or Unicode text after it. Otherwise it
		/// narrows the byte range by group rules, trims trailing NULs, and treats the range as text
		/// only if it is valid UTF-8 with no embedded NULs or control codes other than tab, LF and
		/// CR. Anything else becomes an all-zero note, a hex dump of up to 16 bytes, or a byte
		/// count.
		/// </summary>
		public string getValueString()
		{
			// Catch empty or blank strings

			if (numComponents == 0 ||
				(numComponents == 1 && rawData[0] == 0) ||
				(numComponents == 2 && rawData[0] == 0 && rawData[1] == 0))
			{
				return "<nil>";
			}

			// Handle encoded strings as used by UserComment tags (as opposed to 'Ascii' and 'Unicode' exifTag types)

			bool isStringData = false;
			int formatType = 0;

			// The prefix test needs at least 8 bytes. The break at the end of the loop body leaves
			// formatType at the matched entry; with no match it ends at 4 and isStringData stays
			// false.
			if (exifTag == 0x9286		// 37510 User Comment
				)
			{
				if (numComponents >= 8)
				{
					// UserComment has prefix (normally) identifying data as:
					//   ASCII   JIS    Unicode   Undefined/Unknown (8 byte prefix)

					for (formatType = 0; !isStringData && formatType < 4; formatType++)
					{
						isStringData = true;

						for (int prefixIndex = 0; prefixIndex < 8; prefixIndex++)
						{
							// After the prefix's own letters, the remaining prefix bytes must be
							// NUL or space, so "ASCII\0\0\0" matches entry 0 and eight NULs match
							// entry 3. Letters compare case-insensitively.
							if (prefixIndex >= kUserCommentPrefix[formatType].Length)
							{
								if (rawData[prefixIndex] != '\0' && rawData[prefixIndex] != ' ')
								{
									isStringData = false; break;
								}
							}
							else if (char.ToUpperInvariant((char)rawData[prefixIndex]) != kUserCommentPrefix[formatType][prefixIndex])
							{
								isStringData = false; break;
							}
						}

						if (isStringData) break;
					}
				}
			}


			// Decode strings that are known non-string data types

			if (isStringData)
			{
				// Remove trailing space and nulls

				if (formatType == 0)
				{
					// ASCII format (could be in any code page)

					int i = numComponents;

					while (i > 8 && rawData[i - 1] <= ' ') i--;

					// After trailing bytes at or below space are trimmed, any remaining byte above
					// 0x7F or equal to 0 rejects the text. The reported count is the whole payload
					// after the prefix, not the trimmed length.
					for (int j = i; j > 8; j--)
					{
						if (rawData[j - 1] > 0x7f || rawData[j - 1] == 0)
						{
							return "<Invalid Ascii> " + (numComponents - 8).ToString() + " bytes";
						}
					}

					return System.Text.Encoding.ASCII.GetString(rawData, 8, i - 8);
				}
				else if (formatType == 1)
				{
					// JIS format

					return System.Text.Encoding.GetEncoding(932) .GetString(
						rawData, 8, numComponents - 8) .Replace("\0", "");
				}
				else if (formatType == 2)
				{
					// UNICODE format (16 bit, including optional BOM marker)

					if (owner.isLittleEndian)
					{
						// The Unicode text follows the owner's byte order, and any NUL chars are
						// removed from the decoded string.
						return System.Text.Encoding.Unicode .GetString(
							rawData, 8, numComponents - 8) .Replace("\0", "");
					}
					else
					{
						return System.Text.Encoding.BigEndianUnicode .GetString(
							rawData, 8, numComponents - 8) .Replace("\0", "");
					}
				}
			}


			// Handle undefined format data as a string

			int startComponent = (isStringData) ? 8 : 0;
			// A matched blank prefix (entry 3) has no decoder above, so it falls through here and
			// the bytes after the prefix are handled like any undefined data.
			int endComponent = numComponents;

			// The text is the second NUL-delimited run: skip to the first NUL, skip the NUL
			// padding, then stop at the next NUL. Example: "AB\0\0CD\0" gives bytes 4–5, "CD". If
			// that run is empty, the full range is restored.
			if (owner.exifGroup == MyExifGroup.MakerCanon && exifTag == 0x0038)
			{
				// Special handling for Canon CanonBoxMapCR2, which is NUL padded text data

				for (; startComponent < numComponents; startComponent++)
				{
					if (rawData[startComponent] == '\0') break;
				}

				for (; startComponent < numComponents; startComponent++)
				{
					if (rawData[startComponent] != '\0') break;
				}

				endComponent = startComponent;

				for (; endComponent < numComponents; endComponent++)
				{
					if (rawData[endComponent] == '\0') break;
				}

				if (endComponent == startComponent)
				{
					startComponent = (isStringData) ? 8 : 0;
					endComponent = numComponents;
				}
			}


			if (owner.exifGroup == MyExifGroup.MakerOlympus && exifTag == 0x0209)
			{
				// Special handling for Olympus CameraID data, which ends at the first null

				endComponent = startComponent;

				for (; endComponent < numComponents; endComponent++)
				{
					if (rawData[endComponent] == '\0') break;
				}
			}

			// Remove any trailing nulls

			for (; endComponent > startComponent; endComponent--)
			{
				if (rawData[endComponent - 1] != '\0') break;
			}

			// A range that is empty after trimming is never treated as text and goes to the binary
			// handling below.
			bool isUTF8 = (endComponent > startComponent);

			if (isUTF8) {
				try {
					// Validity is checked over bytes 0 to endComponent, so any prefix bytes are
					// part of the strict decode. A thrown exception marks the data as non-text.
					encodingUTF8.GetCharCount(rawData, 0, endComponent);
				}
				catch {
					isUTF8 = false;
				}
			}

			if (isUTF8 && owner.exifGroup == MyExifGroup.MakerPentax)
			{
				// In the MakerPentax group these tag numbers, and 0x021f–0x22df except 0x229,
				// always go to the binary path even when they decode.
				if (exifTag == 0x0209 || exifTag == 0x020a || exifTag == 0x020b || (exifTag >= 0x021f && exifTag <= 0x22df && exifTag != 0x229))
				{
					isUTF8 = false;		// Don't try to treat this data as text	
				}
			}

			// A NUL inside the trimmed range means binary data, since trailing NULs were already
			// removed.
			if (isUTF8 && System.Array.FindIndex<byte>(rawData, startComponent, endComponent - startComponent, (entry) => { return entry == 0;}) >= 0) {
				// Embedded nulls

				isUTF8 = false;
			}

			if (isUTF8) {
				// It seems to be UTF8 (string) data

				string s = System.Text.Encoding.UTF8.GetString(rawData, startComponent, endComponent - startComponent);

				// Check for any control/formatting codes - any that would crash will cause it to be treated as non-string data

				for (int i = 0; i < s.Length; i++) {
					// Only tab, LF and CR are allowed among code points below 32; any other one
					// sends the data to the binary path.
					if ((s[i] < 32) && (s[i] != '\t') && (s[i] != '\n') && (s[i] != '\r')) {
						isUTF8 = false;
						break;
					}
				}

				if (isUTF8) {
					// Remove any whitespace at the end of the string

					int length = s.Length;

					while (length > 0 && Char.IsWhiteSpace(s[length - 1])) length--;

					// A string made only of whitespace is reported as "<whitespace>" rather than
					// empty.
					if (length == 0) return "<whitespace>";

					if (length < s.Length) return s.Substring(0, length);

					return s;
				}
			}


			// Okay, let's handle possible non-string data

			int start = (isStringData) ? 8 : 0;
			// The binary path always measures from the end of the prefix (or from 0), ignoring any
			// narrowing done for text.
			int count = numComponents - start;

			// Payloads over 4 bytes that are all zero are summarised by length, e.g. 12 zero bytes
			// give "12 bytes (all zero)".
			if (count > 4)
			{
				bool allZero = true;

				for (int i = 0; i < count; i++)
				{
					if (rawData[start + i] != 0)
					{
						allZero = false; break;
					}
				}

				if (allZero)
				{
					if (isStringData)
					{
						return (numComponents - 8).ToString() + " bytes (all zero)";
					}
					else
					{
						return numComponents.ToString() + " bytes (all zero)";
					}
				}
			}

			// Up to 16 bytes are dumped as upper-case hex pairs after "0x", e.g. 01 0A FF gives
			// "0x 01 0A FF".
			if (count <= 16)
			{
				string s = "0x";

				for (int i = 0; i < count; i++)
				{
					s = s + " " + rawData[start + i].ToString("X2");
				}

				return s;
			}


			// Give up and just say how many bytes we got

			if (isStringData)
			{
				return "<undefined> " + (numComponents - 8).ToString() + " bytes";
			}
			else
			{
				return "<binary data> " + numComponents.ToString() + " bytes";
			}
		}

		/// <summary>
		/// Signed counterpart of getValueUShort with the same offset rules and in-place swap; the
		/// short is widened to int, so 0xFFFF gives -1.
		/// </summary>
		public int getValueShort(int index, bool isByteIndex = false)
		{
			if (!isByteIndex) { index *= 2; }
			if (index < 0 || index > (bytesPerComponent * numComponents) - 2)
			{
				return 0;
			}

			if (owner.isLittleEndian == BitConverter.IsLittleEndian)
			{
				return BitConverter.ToInt16(rawData, index);
			}
			else
			{
				Array.Reverse(rawData, index, 2);

				short s = BitConverter.ToInt16(rawData, index);

				Array.Reverse(rawData, index, 2);

				return s;
			}
		}

		/// <summary>
		/// Signed counterpart of getValueULong, with the same offset rules and in-place swap.
		/// </summary>
		public int getValueLong(int index, bool isByteIndex = false)
		{
			if (!isByteIndex) { index *= 4; }
			if (index < 0 || index > (bytesPerComponent * numComponents) - 4)
			{
				return 0;
			}

			if (owner.isLittleEndian == BitConverter.IsLittleEndian)
			{
				return BitConverter.ToInt32(rawData, index);
			}
			else
			{
				Array.Reverse(rawData, index, 4);

				int i = BitConverter.ToInt32(rawData, index);

				Array.Reverse(rawData, index, 4);

				return i;
			}
		}

		/// <summary>
		/// Signed counterpart of getValueURational: two consecutive int32 words, both set to 0 when
		/// out of range.
		/// </summary>
		public void getValueRational(int index, bool isByteIndex, out int numer, out int denom)
		{
			if (!isByteIndex) { index *= 8; }
			if (index < 0 || index > (bytesPerComponent * numComponents) - 8)
			{
				numer = 0;
				denom = 0;
				return;
			}

			if (owner.isLittleEndian == BitConverter.IsLittleEndian)
			{
				numer = BitConverter.ToInt32(rawData, index);
				denom = BitConverter.ToInt32(rawData, index + 4);
			}
			else
			{
				Array.Reverse(rawData, index, 4);

				numer = BitConverter.ToInt32(rawData, index);

				Array.Reverse(rawData, index, 4);

				index += 4;

				Array.Reverse(rawData, index, 4);

				denom = BitConverter.ToInt32(rawData, index);

				Array.Reverse(rawData, index, 4);
			}
		}

		/// <summary>
		/// Reads a single-precision float from 4 bytes at index*4 (or the raw offset), swapped when
		/// byte orders differ, and returns 0.0f out of range.
		/// </summary>
		public float getValueFloat(int index, bool isByteIndex)
		{
			if (!isByteIndex) { index *= 4; }
			if (index < 0 || index > (bytesPerComponent * numComponents) - 4)
			{
				return 0.0f;
			}

			if (owner.isLittleEndian == BitConverter.IsLittleEndian)
			{
				return BitConverter.ToSingle(rawData, index);
			}
			else
			{
				Array.Reverse(rawData, index, 4);

				float f = BitConverter.ToSingle(rawData, index);

				Array.Reverse(rawData, index, 4);

				return f;
			}
		}

		/// <summary>
		/// Reads an 8-byte double; all 8 bytes are reversed together when byte orders differ.
		/// </summary>
		public double getValueDouble(int index, bool isByteIndex)
		{
			if (!isByteIndex) { index *= 8; }
			if (index < 0 || index > (bytesPerComponent * numComponents) - 8)
			{
				return 0.0;
			}

			if (owner.isLittleEndian == BitConverter.IsLittleEndian)
			{
				return BitConverter.ToDouble(rawData, index);
			}
			else
			{
				Array.Reverse(rawData, index, 8);

				double d = BitConverter.ToDouble(rawData, index);

				Array.Reverse(rawData, index, 8);

				return d;
			}
		}

		/// <summary>
		/// Shows the tag as at least four hex digits plus its decimal form, e.g. 274 gives "0x0112
		/// (274)".
		/// </summary>
		public string labelToString()
		{
			string s = exifTag.ToString("X");

			while (s.Length < 4) s = "0" + s;

			return "0x" + s + " (" + exifTag.ToString() + ")";
		}

		/// <summary>
		/// Renders component index as text. A negative index reads component 0 but skips the APEX
		/// conversions, which is how those conversions append the raw stored value in brackets. For
		/// index 0 of the listed shutter and aperture tags it returns the converted value. All
		/// other cases go by dataFormat, with hex output when displaysHex is true and tag-specific
		/// units or layouts for several rationals.
		/// </summary>
		public string valueToString(int index, bool isByteIndex = false)
		{
			// Special case for scaled values to decipher for display

			if (index < 0)
			{
				index = 0;
			}
			else if (index == 0)
			{
				if ((exifTag == 0x9201 && owner.isTopLevel()) ||	// 37377 Shutter Speed
					(exifTag == 0x0400 && owner.exifGroup == MyExifGroup.MakerPhaseOne) || 	// Shutter Speed
					(exifTag == 0x1302 && owner.exifGroup == MyExifGroup.PanasonicCamera))	// 4866 Shutter Speed
				{
					// This value is an APEX value

					double value = getValueAsDouble(0);

					if (owner.exifGroup == MyExifGroup.PanasonicCamera)
					{
						// The Panasonic Exposure Time value is APEX multiplied by 256

						value /= 256.0;
					}


					// Value is in APEX format so convert to a sutter speed in seconds, where 1.0 = 1 second, 0.5 = 1/2 second

					double speed = apexToShutter(value);


					// Now work out a sensible way to display it

					if (speed < 0.999)
					{
						// Speeds below 0.999 are exposures longer than a second and print as
						// seconds, so value -1 gives speed 0.5 and "2". Between 1.01 and 2.99 the
						// fraction keeps up to 4 decimals, so value 1 gives "1/2". Anything else,
						// including 0.999–1.01, rounds to a whole denominator: a signed rational
						// 5/1 gives "1/32 [5:1 = 5]".
						return System.Math.Round(1.0 / speed, 4).ToString() + storedValueText(valueToString(-1, false));
					}
					else if ((speed < 2.99) && (speed > 1.01))
					{
						return "1/" + System.Math.Round(speed, 4).ToString() + storedValueText(valueToString(-1, false));
					}
					else
					{
						int second = (int)((speed) + ((speed < 0.0) ? (-0.5) : (0.5)));

						return "1/" + second.ToString() + storedValueText(valueToString(-1, false));
					}
				}


				if ((exifTag == 0x9202 && owner.isTopLevel()) ||	// 37378 Aperture
					(exifTag == 0x9205 && owner.isTopLevel()) || 	// 37381 Maximum Aperture Value
					(exifTag == 0x0401 && owner.exifGroup == MyExifGroup.MakerPhaseOne) || 	// Lens Aperture Value
					(exifTag == 0x0414 && owner.exifGroup == MyExifGroup.MakerPhaseOne) || 	// 1044
					(exifTag == 0x0415 && owner.exifGroup == MyExifGroup.MakerPhaseOne) || 	// 1045
					(exifTag == 0x1301 && owner.exifGroup == MyExifGroup.PanasonicCamera) ||	// 4865 Aperture value
					(exifTag == 0x0205 && owner.exifGroup == MyExifGroup.OlympusEquipment) ||	// 517 Maximum Aperture Value
					(exifTag == 0x0206 && owner.exifGroup == MyExifGroup.OlympusEquipment) ||	// 518 Minimum Aperture Value
					(exifTag == 0x020a && owner.exifGroup == MyExifGroup.OlympusEquipment))	// 522 Focal Plane AE Step
				{
					// This value is an APEX value

					double value = getValueAsDouble(0);

					if (owner.exifGroup == MyExifGroup.PanasonicCamera || owner.exifGroup == MyExifGroup.OlympusEquipment)
					{
						// The Panasonic and Olympus Aperture Values are APEX multiplied by 256

						value /= 256.0;
					}


					// Value is in APEX format so convert to a linear F-Stop, where 1.0 = F1 and 2.0 = F2

					double f = System.Math.Round(apexToAperture(value), 2);
					// Whole f-numbers keep one decimal, so a stored 4/1 gives "4.0 [4:1 = 4]".
					// Others print rounded to 2 places, so value 5 gives 5.66.
					string s = ((f == (int)(f))) ? f.ToString("F1") : f.ToString();

					return s + storedValueText(valueToString(-1, false));
				}
			}

			// Not an encoded value, so just check the data format / type

			bool isHex = displaysHex();

			switch (dataFormat)
			{
				// The byte readers take index as it is, so isByteIndex does not apply to them.
				case MyExifType.unsigned_byte: return isHex ? getValueUByte(index).ToString("X2") : getValueUByte(index).ToString();
				case MyExifType.ascii: return getValueAscii();
				case MyExifType.unsigned_short:
					if (isHex) { return getValueUShort(index, isByteIndex).ToString("X4"); }
					if (exifTag == 0xa405 && owner.isTopLevel()) {		// 41989 Focal Length In 35mm Film
						return getValueUShort(index, isByteIndex).ToString() + " mm";
					}
					// For these groups and tag ranges the unsigned_short payload is shown as
					// signed, e.g. 0xFFFF as -1.
					if ((owner.exifGroup == MyExifGroup.MakerOlympus && exifTag == 0x1011) ||				// 4113
						(owner.exifGroup == MyExifGroup.OlympusImageProc && exifTag >= 0x200 && exifTag < 0x250) ||		// OlympusIPTags
						(owner.exifGroup == MyExifGroup.OlympusRawInfo && exifTag >= 0x200 && exifTag < 0x250)) 			// OlympusRawInfoTags
					{
						return getValueShort(index, isByteIndex).ToString();
					}
					return getValueUShort(index, isByteIndex).ToString();
				case MyExifType.unsigned_long: return isHex ? getValueULong(index, isByteIndex).ToString("X8") : getValueULong(index, isByteIndex).ToString();

				case MyExifType.unsigned_rational:
					{
						uint numer, denom;
						getValueURational(index, isByteIndex, out numer, out denom);

						double f = (denom == 0) ? 0.0 : ((double)(numer) / (double)(denom));


						if (owner.exifGroup == MyExifGroup.GPS_Info)
						{
							if (exifTag == 0x0007)		// GPSTimeStamp
							{
								// Time parts below 10 get a leading zero, so 7/1 gives "07" and
								// 7.5 gives "07.5".
								if ((int)(f) < 10) return("0" + f.ToString());
								
								return f.ToString();
							}
							else if (exifTag == 0x0002 || exifTag == 0x0004 || exifTag == 0x0014 || exifTag == 0x0016)	// GPSLatitude . GPSLongitude . GPSDestLatitude . GPSDestLongitude
							{
								// Coordinate triples get degree, minute and second marks by
								// position; a fourth component would print bare.
								if (index == 0) return f.ToString() + "°";
								if (index == 1) return f.ToString() + "'";
								if (index == 2) return f.ToString() + "\"";
								return f.ToString();
							}
						}
						else
						{
							if (numComponents == 4)
							{
								if ((owner.exifGroup == MyExifGroup.Exif && exifTag == 0xa432) ||			// LensSpecification
									(owner.exifGroup == MyExifGroup.IFD0 && exifTag == 0xc630) ||			// 50736
									(owner.exifGroup == MyExifGroup.MakerNikon && exifTag == 0x0084))		// Lens
								{
									// For these 4-value tags only the bare quotient is returned,
									// which description uses to lay LensSpecification out as a
									// range.
									return f.ToString();
								}
							}


							// A numerator of 0xFFFFFFFF in this array is labelled infinite instead
							// of its quotient being shown.
							if ((owner.exifGroup == MyExifGroup.OlympusFocus && exifTag == 0x0305) &&	// FocusInfo array
								(numer == 0xffffffff))
							{
								return numer.ToString() + ":" + denom.ToString() + " (infinite)";
							}

							if ((exifTag == 0x920a && owner.isTopLevel()) ||	// 37386 Focal Length
								(exifTag == 0x0205 && owner.exifGroup == MyExifGroup.MakerOlympus) ||	// RealDigitalZoom with Olympus E-1/E-3 issue
								(exifTag == 0x0103 && owner.exifGroup == MyExifGroup.OlympusEquipment) ||	// Extender A8527 issue
								(exifTag == 0x1500 && owner.exifGroup == MyExifGroup.MakerRicoh))
							{
								// Focal-length-style tags show the fraction and quotient with a
								// unit, e.g. "50:1 = 50 mm".
								return numer.ToString() + ":" + denom.ToString() + " = " + f.ToString() + " mm";
							}

							if (exifTag == 0x9204 && owner.isTopLevel())
							{
								// Exposure compensation shows the fraction followed by the
								// formatted value, e.g. 2/3 gives "2:3 = +2/3".
								return numer.ToString() + ":" + denom.ToString() + " = " + stringExposureComp(f);
							}

						}

						// Default rational layout, e.g. 3/2 gives "3:2 = 1.5"; a zero denominator
						// shows as "= 0".
						return numer.ToString() + ":" + denom.ToString() + " = " + f.ToString();
					}

				case MyExifType.signed_byte: return isHex ? getValueByte(index).ToString("X2") : getValueByte(index).ToString();
				case MyExifType.undefined: return getValueString();
				case MyExifType.signed_short: return isHex ? getValueShort(index, isByteIndex).ToString("X4") : getValueShort(index, isByteIndex).ToString();
				case MyExifType.signed_long: return isHex ? getValueLong(index, isByteIndex).ToString("X8") : getValueLong(index, isByteIndex).ToString();

				case MyExifType.signed_rational:
					{
						int numer, denom;
						getValueRational(index, isByteIndex, out numer, out denom);

						double f = (denom == 0) ? 0.0 : ((double)(numer) / (double)(denom));

						if (exifTag == 0x0043 && owner.exifGroup == MyExifGroup.MakerSamsung)
						{
							// This tag gets a " C" unit after the quotient.
							return numer.ToString() + ":" + denom.ToString() + " = " + f.ToString() + " C";
						}

						if (exifTag == 0x9204 && owner.isTopLevel())
						{
							return numer.ToString() + ":" + denom.ToString() + " = " + stringExposureComp(f);
						}

						return numer.ToString() + ":" + denom.ToString() + " = " + f.ToString();
					}

				case MyExifType.single_float: return getValueFloat(index, isByteIndex).ToString();
				case MyExifType.double_float: return getValueDouble(index, isByteIndex).ToString();

				default: break;
			}

			// Unknown formats give an empty string.
			return "";
		}

		/// <summary>
		/// Builds the display line: styleTagLabel, the hex/decimal label and ':', then
		/// styleTagNormal, followed by the value text. With no components only the label is
		/// returned. Known pointer or offset tags at top level show "&lt;metadata&gt;". Single
		/// values, ascii, undefined data other than 0x9101, and tag 0x02bc go through
		/// valueToString(0) once. Everything else lists each component, or a count when there are
		/// too many.
		/// </summary>
		public string description(string styleTagNormal, string styleTagLabel)
		{
			string s = styleTagLabel + labelToString() + ":" + styleTagNormal;


			// Return if we're just requesting the names

			if (numComponents == 0) return s;


			// Catch empty or blank values that we know are text data

			if (owner.isTopLevel())
			{
				// At top level these tags hold offsets or embedded blocks rather than values worth
				// printing.
				if (exifTag == 0x014a ||		// SubIFD offset
					exifTag == kTagExifIFD ||	// Exif IFD offset
					exifTag == 0x8825 ||		// GPS Info IFD offset
					exifTag == 0xa005 ||		// Interop Info IFD offset
					exifTag == 0x8290 ||		// 33424
					exifTag == 0x02bc ||		// XMP data offset
					exifTag == 0x83bb ||		// IPTC IFD/text/meta offset
					exifTag == 0x8568 ||		// 34152
					exifTag == 0x8606 ||		// 34310
					exifTag == 0x888a ||		// 34954
					exifTag == 0x8649 ||		// Photoshop IFD/text/meta offset
					exifTag == 0x8773 ||		// ICC Profile IFD/text/meta/binary offset
					exifTag == 0xc68f ||		// 50831
					exifTag == 0xc691 ||		// 50833
					exifTag == 0x927c ||		// MakerNote offset
					exifTag == 0x935c)			// 37724
				{
					return s + " <metadata>";
				}
			}

			// For ascii and undefined data, valueToString(0) returns the whole payload as text
			// through getValueAscii or getValueString, not one element.
			bool isStringValue = numComponents == 1;

			if (dataFormat == MyExifType.ascii)
			{
				isStringValue = true;
			}
			else if (exifTag == 0x02bc)
			{
				isStringValue = true;
			}
			else if (dataFormat == MyExifType.undefined && exifTag != 0x9101)
			{
				// Special exceptions for undefined format types that are string data

				isStringValue = true;
			}

			if (isStringValue)
			{
				s = s + " " + valueToString(0, false);

				return s;
			}


			// Handle special multiple values that we know how to decipher

			if (owner.exifGroup == MyExifGroup.Exif && exifTag == 0xa432 && numComponents == 4)		// LensSpecification
			{
				// LensSpecification becomes "min - max mm   f/ minF - maxF", e.g. 24/1, 70/1,
				// 28/10, 4/1 give " 24 - 70 mm   f/ 2.8 - 4".
				s = s + " " + valueToString(0, false) + " - " + valueToString(1, false) + " mm   f/ " + valueToString(2, false) + " - " + valueToString(3, false);

				return s;
			}


			// Handle any other values by looking at the data type

			bool isHexFormat = false;
			int maxComponents;

			switch (dataFormat)
			{
				case MyExifType.unsigned_byte:
				case MyExifType.ascii:
				case MyExifType.signed_byte:
				case MyExifType.undefined:
					// Limits per format: 24 byte-sized values, 12 shorts, and 8 of anything else.
					// Above the limit only the count is printed, in bytes for byte formats and in
					// values otherwise, so 30 shorts give " 30 values".
					maxComponents = 24; isHexFormat = true; break;

				case MyExifType.unsigned_short:
				case MyExifType.signed_short:
					maxComponents = 12; break;

				case MyExifType.unsigned_long:
				case MyExifType.signed_long:
					maxComponents = 8; break;

				case MyExifType.unsigned_rational:
				case MyExifType.signed_rational:
					maxComponents = 8; break;

				case MyExifType.single_float:
				case MyExifType.double_float:
					maxComponents = 8; break;

				default: maxComponents = 8; break;
			}

			if (numComponents > maxComponents)
			{
				// Data type is too big to display as separate values, so just say how many bytes

				s = s + " " + numComponents.ToString() + ((isHexFormat) ? " bytes" : " values");

				return s;
			}


			// Decide whether to prefix each value with a linebreak

			bool lineBreakValues =
				(dataFormat == MyExifType.signed_rational || dataFormat == MyExifType.unsigned_rational);

			// Each rational starts on a new line, except the GPS coordinate and time tags, which
			// stay on one line so their marks and separators read as one value.
			if (lineBreakValues && owner.exifGroup == MyExifGroup.GPS_Info)
			{
				if (exifTag == 0x0007 || exifTag == 0x0002 || exifTag == 0x0004 || exifTag == 0x0014 || exifTag == 0x0016)
				{
					lineBreakValues = false;
				}
			}

			string prefix = lineBreakValues ? "\n" : " ";


			// Work out how to separate multiple components

			string separator;

			if ((owner.exifGroup == MyExifGroup.IFD0 && exifTag == 0xc612) ||	// 50706 DNG Version
				(owner.exifGroup == MyExifGroup.IFD0 && exifTag == 0xc613) ||	// 50707 DNG Backward Version
				(owner.exifGroup == MyExifGroup.GPS_Info && exifTag == 0x0000) ||// GPSVersionID
				(owner.exifGroup == MyExifGroup.MakerPentax && exifTag == 0x0000))	// Pentax Version
			{
				separator = ".";
			}
			else if (owner.exifGroup == MyExifGroup.GPS_Info && exifTag == 0x0000)	// GPSVersionID
			{
				separator = ".";
			}
			else if (owner.exifGroup == MyExifGroup.GPS_Info && exifTag == 0x0007)	// GPSTimeStamp
			{
				separator = ":";
			}
			else
			{
				separator = prefix;
			}


			// Catenate the individual components into a single string

			if (displaysHex()) { s += " 0x"; }

			// The first component gets the prefix and later ones the separator. When displaysHex
			// is true a single " 0x" comes first, and valueToString formats each value in hex.
			for (int i = 0; i < numComponents; i++)
			{
				s = s + ((i == 0) ? prefix : separator) + valueToString(i, false);
			}

			return s;
		}
	}

}
