/*
 * Decodes the IPTC block stored in an image's metadata into labelled, human-readable entries and
 * writes them out as styled text. descriptionIPTC is the entry point: it builds a ToolData tree,
 * lets parseIPTC walk the raw byte stream dataset by dataset, and renders the tree only if
 * something was found. parseIPTC names each dataset through the static label tables, whose
 * three-letter prefixes pick how the bytes are decoded, and then may swap the decoded value for a
 * description from the value tables. A coded-character-set dataset earlier in the stream switches
 * later text to UTF-8; otherwise free text goes through convertNonUnicodeToString.
 */
namespace Tools.Metadata {
   using System;
   using System.IO;
   using System.Text;
   using System.Collections.Generic;

   using MyString = Rendering.Platform.MyString;


   /// <summary>
   /// Holds no instance state; the lookup dictionaries are static and nothing here writes to them
   /// after initialization, so calls share only those tables.
   /// </summary>
   public static class MetaIPTC {
      #region local definitions

      /// <summary>
      /// Three-letter type prefixes that begin every label string in the dataset tables. parseIPTC
      /// matches the prefix to choose a decoder and then cuts it off with Substring(3), so each
      /// code must stay exactly three characters. kUnknown appears in no table; it is prepended to
      /// unlisted dataset numbers so that the same cut still works.
      /// </summary>
      private const String kUnknown  = "xxx";
      private const String kString   = "str";
      private const String kDigits   = "dig";
      private const String kDgDate   = "dat";
      private const String kStTime   = "tim";
      private const String kSInt08   = "s08";
      private const String kUInt08   = "u08";
      private const String kSInt16   = "s16";
      private const String kUInt16   = "u16";
      private const String kSInt32   = "s32";
      private const String kUInt32   = "u32";
      private const String kUndefi   = "und";

      #endregion

      #region Debug Dumping

      /// <summary>parse and return IPTC tags from image data</summary>
      /// <param name="exifData">image meta data</param>
      /// <param name="tagData">meta tags</param>
      private static bool parseIPTC(Rendering.Platform.MyExifData exifData, Rendering.Tools.ToolData tagData) {
         // An absent or empty block yields false with nothing added to tagData.
         if (exifData.iptcBytes == null || exifData.iptcBytes.Length == 0) {
            return false;
         }

         // Starts false and is set only when an envelope 1:90 dataset carries the UTF-8 escape, so
         // it affects only text datasets that come after that one in the stream.
         bool UTF8 = false;

         Int32 fileSize  = exifData.iptcBytes.Length;

         // Each dataset is a 5-byte header (0x1C marker, record number, dataset number, 2-byte
         // big-endian length) followed by that many data bytes; at the top of each pass iPos
         // points at the next header.
         Int32 iPos = 0;
         while (iPos < fileSize) {
            // Fewer than five bytes left cannot hold a header, so a trailing fragment ends the
            // parse with false. A zero byte in marker position is accepted as the end of the data,
            // and any other non-0x1C byte stops with false. Entries added before any stop stay in
            // tagData.
            if (iPos > fileSize - 5) {
               return false;
            } else if (0 == exifData.iptcBytes[iPos]) {
               return true;
            } else if (0x1C != exifData.iptcBytes[iPos]) {
               return false;
            } else {
               iPos++;

               int Record  = exifData.iptcBytes[iPos];  iPos++;
               int DataSet = exifData.iptcBytes[iPos];  iPos++;
               // The length is big-endian: bytes 0x01 0x02 give 1 << 8 | 2 = 258. The header check
               // above guarantees both bytes exist.
               int numBytes = exifData.iptcBytes[iPos] << 8 | exifData.iptcBytes[iPos + 1];  iPos += 2;

               String tagName;
               String tagType;

               // Record numbers outside kLabelsRecord still get a group name, the number plus a
               // marker, so their datasets are not dropped.
               if (kLabelsRecord.ContainsKey(Record)) {
                  tagName = kLabelsRecord[Record];
               } else {
                  tagName = Record.ToString() + " <Unknown record ID>";
               }

               // A dataset number only has meaning within its record, so the record picks the
               // table. An unlisted pair, or any dataset in a record with no table such as 240,
               // falls to the kUnknown prefix: dataset 250 in record 2 gives "xxx250 <Unknown tag
               // ID>".
               if (1 == Record && kLabelsEnvelope.ContainsKey(DataSet)) {
                  tagType = kLabelsEnvelope[DataSet];
               } else if (2 == Record && kLabelsApp.ContainsKey(DataSet)) {
                  tagType = kLabelsApp[DataSet];
               } else if (3 == Record && kLabelsNewsPhoto.ContainsKey(DataSet)) {
                  tagType = kLabelsNewsPhoto[DataSet];
               } else if (7 == Record && kLabelsPreObj.ContainsKey(DataSet)) {
                  tagType = kLabelsPreObj[DataSet];
               } else if (8 == Record && kLabelsObj.ContainsKey(DataSet)) {
                  tagType = kLabelsObj[DataSet];
               } else if (9 == Record && kLabelsPostObj.ContainsKey(DataSet)) {
                  tagType = kLabelsPostObj[DataSet];
               } else {
                  tagType = kUnknown + DataSet.ToString() + " <Unknown tag ID>";
               }

               iptcDataType dataType;

               // The prefix chain maps the label to a decoder; kUnknown matches none of these
               // branches and lands in iptcDataType.unknown.
               if (tagType.StartsWith(kString)) {
                  dataType = iptcDataType.text;
               } else if (tagType.StartsWith(kDigits)) {
                  dataType = iptcDataType.digits;
               } else if (tagType.StartsWith(kDgDate)) {
                  dataType = iptcDataType.date;
               } else if (tagType.StartsWith(kStTime)) {
                  dataType = iptcDataType.time;
               } else if (tagType.StartsWith(kSInt08)) {
                  dataType = iptcDataType.sInt8;
               } else if (tagType.StartsWith(kUInt08)) {
                  dataType = iptcDataType.uInt8;
               } else if (tagType.StartsWith(kSInt16)) {
                  dataType = iptcDataType.sInt16;
               } else if (tagType.StartsWith(kUInt16)) {
                  dataType = iptcDataType.uInt16;
               } else if (tagType.StartsWith(kSInt32)) {
                  dataType = iptcDataType.sInt32;
               } else if (tagType.StartsWith(kUInt32)) {
                  dataType = iptcDataType.uInt32;
               } else if (tagType.StartsWith(kUndefi)) {
                  dataType = iptcDataType.undefined;
               } else {
                  dataType = iptcDataType.unknown;
               }

               // After this the label is the display text alone: "u16File format" becomes "File
               // format", and the unknown example becomes "250 <Unknown tag ID>".
               tagType = tagType.Substring(3);         // Remove prefix

               // Calculate avail byte count - may not be as much as header says
               int availBytes = fileSize - iPos;
               // Clamp to what is left in the buffer so decoding never reads past the end; a
               // header claiming 100 bytes with 40 remaining decodes 40.
               int byteCount = (availBytes < numBytes) ? availBytes : numBytes;
               // val stays 0 unless an 8-bit, 16-bit or signed 32-bit case below sets it; the
               // integer value tables after the switch key on it. The unsigned 32-bit case uses
               // its own xVal and leaves val at 0.
               int val = 0;


               string addition;

               switch (dataType) {
                  case iptcDataType.text:
                  case iptcDataType.digits:
                  case iptcDataType.date:
                  case iptcDataType.time:
                     // Digits, dates and times are read as ASCII unless UTF-8 is on; only free
                     // text goes through the code-page guessing in convertNonUnicodeToString.
                     if (UTF8) {
                        addition = System.Text.Encoding.UTF8.GetString(exifData.iptcBytes, iPos, byteCount);
                     } else if (iptcDataType.text == dataType) {
                        addition = convertNonUnicodeToString(exifData.iptcBytes, iPos, byteCount);
                     } else {
                        addition = System.Text.Encoding.ASCII.GetString(exifData.iptcBytes, iPos, byteCount);
                     }
                     break;
                  case iptcDataType.sInt8:
                     // A size mismatch does not abort the parse; the entry shows a note with the
                     // actual byte count instead of a number.
                     if (byteCount != 1) {
                        addition = "<8-bit s-int expected; data size: " + byteCount + " bytes>";
                     } else {
                        // The sbyte cast makes 0xFF read as -1 rather than 255.
                        val = (sbyte) exifData.iptcBytes[iPos];
                        addition = val.ToString();
                     }
                     break;
                  case iptcDataType.uInt8:
                     if (byteCount != 1) {
                        addition = "<8-bit u-int expected; data size: " + byteCount + " bytes>";
                     } else {
                        val = exifData.iptcBytes[iPos];
                        addition = val.ToString();
                     }
                     break;
                  case iptcDataType.sInt16:
                     if (byteCount != 2) {
                        addition = "<16-bit s-int expected; data size: " + byteCount + " bytes>";
                     } else {
                        // IPTC integers are big-endian while BitConverter uses host order. On
                        // little-endian hosts the two bytes are therefore swapped in place,
                        // converted, and swapped back, which leaves iptcBytes as it was. Bytes
                        // 0x01 0x00 read as 256.
                        if (!BitConverter.IsLittleEndian) {
                           val = BitConverter.ToInt16(exifData.iptcBytes, iPos);
                        } else {
                           Array.Reverse(exifData.iptcBytes, iPos, 2);
                           val = BitConverter.ToInt16(exifData.iptcBytes, iPos);
                           Array.Reverse(exifData.iptcBytes, iPos, 2);
                        }
                        addition = val.ToString();
                     }
                     break;
                  case iptcDataType.uInt16:
                     if (byteCount != 2) {
                        addition = "<16-bit u-int expected; data size: " + byteCount + " bytes>";
                     } else {
                        // The same swap, convert and swap-back as the signed case; the result,
                        // 0..65535, fits in val.
                        if (!BitConverter.IsLittleEndian) {
                           val = BitConverter.ToUInt16(exifData.iptcBytes, iPos);
                        } else {
                           Array.Reverse(exifData.iptcBytes, iPos, 2);
                           val = BitConverter.ToUInt16(exifData.iptcBytes, iPos);
                           Array.Reverse(exifData.iptcBytes, iPos, 2);
                        }
                        addition = val.ToString();
                     }
                     break;
                  case iptcDataType.sInt32:
                     if (byteCount != 4) {
                        addition = "<32-bit s-int expected; data size: " + byteCount + " bytes>";
                     } else {
                        // The same byte-order handling, over four bytes.
                        if (!BitConverter.IsLittleEndian) {
                           val = BitConverter.ToInt32(exifData.iptcBytes, iPos);
                        } else {
                           Array.Reverse(exifData.iptcBytes, iPos, 4);
                           val = BitConverter.ToInt32(exifData.iptcBytes, iPos);
                           Array.Reverse(exifData.iptcBytes, iPos, 4);
                        }
                        addition = val.ToString();
                     }
                     break;
                  case iptcDataType.uInt32:
                     if (byteCount != 4) {
                        addition = "<32-bit u-int expected; data size: " + byteCount + " bytes>";
                     } else {
                        // Kept in a uint because values above Int32.MaxValue would not fit in val.
                        uint xVal;
                        if (!BitConverter.IsLittleEndian) {
                           xVal = BitConverter.ToUInt32(exifData.iptcBytes, iPos);
                        } else {
                           Array.Reverse(exifData.iptcBytes, iPos, 4);
                           xVal = BitConverter.ToUInt32(exifData.iptcBytes, iPos);
                           Array.Reverse(exifData.iptcBytes, iPos, 4);
                        }
                        addition = xVal.ToString();
                     }
                     break;
                  // Opaque or unrecognised data is shown as hex when it is short: three bytes 0A
                  // FF 00 give "0x 0A FF 00". 17 bytes or more show only the count, as in "<40
                  // bytes>". Zero bytes give a bare "0x".
                  default:
                  case iptcDataType.unknown:
                  case iptcDataType.undefined:
                     if (byteCount <= 16) {
                        addition = "0x";
                        for (int j = 0; j < byteCount; j++) {
                           addition += " " + exifData.iptcBytes[iPos + j].ToString("X2");
                        }
                     } else {
                        addition = "<" + byteCount + " bytes>";
                     }
                     break;
               }

               // Advance by the header's length, not byteCount, so a truncated final dataset moves
               // iPos past fileSize and is caught only after its entry is stored.
               iPos += numBytes;

               // Post-processing takes one branch in order: charset first, then date and time
               // reformatting, then value-table substitution. A dataset that matches an earlier
               // branch never reaches the tables.
               if (1 == Record && 90 == DataSet) {
                  //  IPTC charset 1:90 (ASCII 92) (ISO/IEC 2022 of CCITT 2A/6)
                  if (addition == "\x1b%G") {
                     // The escape sequence ESC % G is shown as UTF8, and the flag makes every
                     // later text, digit, date and time dataset decode as UTF-8.
                     addition = "UTF8";
                     UTF8 = true;
                  } else if (addition.StartsWith("\x1b")) {
                     addition = "<esc>" + addition.Substring(1);
                  }
               } else if (iptcDataType.date == dataType) {
                  if (8 < addition.Length) {
                     addition = addition.Substring(0, 4) + ":" + addition.Substring(4, 2) + ":" + addition.Substring(6, 2) + addition.Substring(4, 2) + " " + addition.Substring(8);
                  } else if (8 == addition.Length) {
                     // An 8-character YYYYMMDD value becomes YYYY:MM:DD; values shorter than 8
                     // characters are left as read.
                     addition = addition.Substring(0, 4) + ":" + addition.Substring(4, 2) + ":" + addition.Substring(6, 2);
                  }
               } else if (iptcDataType.time == dataType) {
                  // A time in HHMMSS±HHMM form (11 characters) becomes HH:MM:SS±HH:MM. Substrings
                  // at 0, 2 and 4 give the clock, the 3 characters at 6 keep the sign and the
                  // offset hours, and the rest follows a colon.
                  if (11 <= addition.Length) {
                     addition = addition.Substring(0, 2) + ":" + addition.Substring(2, 2) + ":" + addition.Substring(4, 2) +
                                addition.Substring(6, 3) + ":" + addition.Substring(9);
                  } else if (6 == addition.Length) {
                     // A bare HHMMSS becomes HH:MM:SS; other lengths pass through unchanged.
                     addition = addition.Substring(0, 2) + ":" + addition.Substring(2, 2) + ":" + addition.Substring(4, 2);
                  }
               } else if (1 == Record && kValuesEnvInt.ContainsKey(DataSet)) {
                  if (kValuesEnvInt[DataSet].ContainsKey(val)) {
                     addition = kValuesEnvInt[DataSet][val];
                  } else {
                     addition += " <unknown>";
                  }
               } else if (1 == Record && kValuesEnvString.ContainsKey(DataSet)) {
                  if (kValuesEnvString[DataSet].ContainsKey(addition)) {
                     addition = kValuesEnvString[DataSet][addition];
                  } else {
                     addition += " <unknown>";
                  }
               } else if (2 == Record && kValuesAppInt.ContainsKey(DataSet)) {
                  if (kValuesAppInt[DataSet].ContainsKey(val)) {
                     addition = kValuesAppInt[DataSet][val];
                  } else {
                     addition += " <unknown>";
                  }
               } else if (2 == Record && kValuesAppString.ContainsKey(DataSet)) {
                  if (kValuesAppString[DataSet].ContainsKey(addition)) {
                     addition = kValuesAppString[DataSet][addition];
                  } else {
                     addition += " <unknown>";
                  }
               } else if (3 == Record && kValueNewsInt.ContainsKey(DataSet)) {
                  if (kValueNewsInt[DataSet].ContainsKey(val)) {
                     addition = kValueNewsInt[DataSet][val];
                  } else {
                     addition += " <unknown>";
                  }
               } else if (7 == Record) {
                  if (kValuePreObjInt.ContainsKey(DataSet)) {
                     if (kValuePreObjInt[DataSet].ContainsKey(val)) {
                        addition = kValuePreObjInt[DataSet][val];
                     } else {
                        addition += " <unknown>";
                     }
                  }
               }

               // Datasets are grouped by record label: the group index comes from getEntryIndex,
               // and each dataset appends one sub-entry. Repeated datasets, such as several
               // keywords, each get their own entry in stream order.
               int recId = tagData.getEntryIndex(tagName, true);
               Rendering.Tools.ToolData entry = tagData.getSubData(recId).addSubData();
               entry.label = tagType;
               entry.value = addition;

               // Checked after storing, so a dataset whose header overruns the buffer is still
               // shown with its clamped data before the parse reports failure.
               if (iPos > fileSize) {
                  return false;
               }
            }
         } // while

         return true;
      }

      #region IPTC Character Mapping

      /// <summary>
      /// The decoder chosen from a label's prefix; unknown and undefined share the hex-dump path.
      /// </summary>
      enum iptcDataType {
         unknown,
         text,
         digits,
         date,
         time,
         sInt8,
         uInt8,
         sInt16,
         uInt16,
         sInt32,
         uInt32,
         undefined
      }

      /// <summary>
      /// Decodes legacy 8-bit text when no UTF-8 charset was declared. Any byte in 0x80..0x9F leads
      /// to a first attempt with code page 932 (Shift-JIS); otherwise, or if that attempt throws,
      /// code page 1252 is tried. If both fail, each byte becomes the char with the same number. An
      /// empty range yields an empty string.
      /// </summary>
      public static string convertNonUnicodeToString(byte[] bytes, int startIndex, int length) {
         bool Japanese = false;

         for (int i = 0; i < length; i++) {
            if (0x80 <= bytes[startIndex + i] && bytes[startIndex + i] < 0xA0) {
               Japanese = true;
               break;
            }
         }

         if (Japanese) {
            try {
               return Encoding.GetEncoding(932).GetString(bytes, startIndex, length);
            } catch {
            }
         }

         // Also reached when the 932 attempt threw, such as when the runtime has no such code page
         // registered.
         try {
            return Encoding.GetEncoding(1252).GetString(bytes, startIndex, length);
         } catch {
         }

         // The last resort needs no encoding support, so it cannot fail on a missing code page.
         String s = "";
         for (int i = 0; i < length; i++) {
            s += ((char) (bytes[startIndex + i])).ToString();
         }

         return s;
      }

      #endregion

      /// <summary>
      /// Returns true only when at least one IPTC entry was produced and handed to
      /// createReadableText for dataFile. The result of parseIPTC is ignored, so entries decoded
      /// before a malformed dataset stopped the parse are still rendered. The three style tags are
      /// passed through unchanged, and the ToolData tree is disposed whether or not anything was
      /// written.
      /// </summary>
      public static bool descriptionIPTC (Rendering.Platform.MyExifData exifData, MyString dataFile,
                                          string styleTagNormal, string styleTagLabel, string styleTagHeading) {
         if (!exifData.hasIPTC()) {
            return false;
         }

         Rendering.Tools.ToolData tagData = new Rendering.Tools.ToolData();

         parseIPTC(exifData, tagData);
         bool haveData = (0 != tagData.getSubNum());

         if (haveData) {
            tagData.createReadableText(dataFile,
                                       styleTagNormal, styleTagLabel, styleTagHeading,
                                       0, Rendering.Tools.ToolData.ToolDataStyle.IPTC);
         }

         tagData.dispose();
         return haveData;
      }

      #endregion

      #region Info tables

      /// <summary>
      /// Maps record numbers to group headings. 240 has a heading but no dataset table, so all its
      /// datasets are shown as unknown hex.
      /// </summary>
      private static Dictionary<int, string> kLabelsRecord = new Dictionary<int, string> {
         {  1, "Envelope record" },
         {  2, "Application record" },
         {  3, "News photo" },
         {  7, "Pre-object data" },
         {  8, "Object data" },
         {  9, "Post-object data" },
         {240, "FotoStation" }
      };
      
      /// <summary>
      /// Envelope (record 1) dataset labels, each starting with its three-letter type prefix.
      /// Dataset 90 is the coded character set that parseIPTC checks for UTF-8.
      /// </summary>
      private static Dictionary<int, string> kLabelsEnvelope = new Dictionary<int, string> {
         {   0, "u16Envelope record version" },
         {   5, "strDestination" },
         {  20, "u16File format" },
         {  22, "u16File version" },
         {  30, "strService identifier" },
         {  40, "digEnvelope number" },
         {  50, "strProduct ID" },
         {  60, "digEnvelope priority" },
         {  70, "datDate sent" },
         {  80, "timTime sent" },
         {  90, "strCoded character set" },
         { 100, "strUnique object name" },
         { 120, "u16ARM identifier" },
         { 122, "u16ARM version" },
      };

      /// <summary>
      /// Application record (record 2) labels. Datasets 125 and 202 hold binary and use the und
      /// prefix, so they appear as hex or as a byte count.
      /// </summary>
      private static Dictionary<int, string> kLabelsApp = new Dictionary<int, string> {
         {   0, "u16Application record version" },
         {   3, "strObject type reference" },
         {   4, "strObject attribute reference" },
         {   5, "strObject name" },
         {   7, "strEdit status" },
         {   8, "digEditorial update" },
         {  10, "digUrgency" },
         {  12, "strSubject reference" },
         {  15, "strCategory" },
         {  20, "strSupplemental categories" },
         {  22, "strFixture identifier" },
         {  25, "strKeywords" },
         {  26, "strContent location code" },
         {  27, "strContent location name" },
         {  30, "datRelease date" },
         {  35, "timRelease time" },
         {  37, "datExpiration date" },
         {  38, "timExpiration time" },
         {  40, "strSpecial instructions" },
         {  42, "digAction advised" },
         {  45, "strReference service" },
         {  47, "datReference date" },
         {  50, "digReference number" },
         {  55, "datDate created" },
         {  60, "timTime created" },
         {  62, "datDigital creation date" },
         {  63, "timDigital creation time" },
         {  65, "strOriginating program" },
         {  70, "strProgram version" },
         {  75, "strObject cycle" },
         {  80, "strBy-line" },
         {  85, "strBy-line title" },
         {  90, "strCity" },
         {  92, "strSub-location" },
         {  95, "strProvince-State" },
         { 100, "strCountry - primary location code" },
         { 101, "strCountry - primary location name" },
         { 103, "strOriginal transmission reference" },
         { 105, "strHeadline" },
         { 110, "strCredit" },
         { 115, "strSource" },
         { 116, "strCopyright notice" },
         { 118, "strContact" },
         { 120, "strCaption / abstract" },
         { 121, "strLocal caption" },
         { 122, "strWriter / editor" },
         { 125, "undRasterized caption" },
         { 130, "strImage type" },
         { 131, "strImage orientation" },
         { 135, "strLanguage identifier" },
         { 150, "strAudio type" },
         { 151, "digAudio sampling rate" },
         { 152, "digAudio sampling resolution" },
         { 153, "digAudio duration" },
         { 154, "strAudio outcue" },
         { 184, "strJob ID" },
         { 185, "strMaster document ID" },
         { 186, "strShort document ID" },
         { 187, "strUnique document ID" },
         { 188, "strOwner ID" },
         { 200, "u16Object preview file format" },
         { 201, "u16Object preview file version" },
         { 202, "undObject preview data" },
         { 221, "strPrefs" },
         { 225, "strClassify state" },
         { 228, "strSimilarity index" },
         { 230, "strDocument notes" },
         { 231, "strDocument history" },
         { 232, "strExif camera info" },
         { 255, "strCatalog sets" },
      };

      /// <summary>
      /// News photo (record 3) labels. Most are fixed-size integers, so a dataset whose length
      /// differs from its prefix's size shows a size note instead of a value.
      /// </summary>
      private static Dictionary<int, string> kLabelsNewsPhoto = new Dictionary<int, string> {
         {   0, "u16News photo version" },
         {  10, "strIPTC picture number" },
         {  20, "u16IPTC image width" },
         {  30, "u16IPTC image height" },
         {  40, "u16IPTC pixel width" },
         {  50, "u16IPTC pixel height" },
         {  55, "u08Supplemental type" },
         {  60, "u16Color representation" },
         {  64, "u08Interchange color space" },
         {  65, "u08Color sequence" },
         {  66, "undICC profile" },
         {  70, "undColor calibration matrix" },
         {  80, "undLookup table" },
         {  84, "u16Num index entries" },
         {  85, "undColor palette" },
         {  86, "u08IPTC bits per sample" },
         {  90, "u08Sample structure" },
         { 100, "u08Scanning direction" },
         { 102, "u08IPTC image rotation" },
         { 110, "u32Data compression method " },
         { 120, "u08Quantization method" },
         { 125, "undEnd points" },
         { 130, "u08Excursion tolerance" },
         { 135, "u08Bits per component" },
         { 140, "u16Maximum density range" },
         { 145, "u08Gamma compensated value" },
      };

      /// <summary>
      /// Pre-object record labels; every entry is und, so the data is hex-dumped or counted.
      /// </summary>
      private static Dictionary<int, string> kLabelsPreObj = new Dictionary<int, string> {
         {  10, "undSize mode" },
         {  20, "undMax subfile size" },
         {  90, "undObject size announced" },
         {  95, "undMaximum object size" }
      };

      /// <summary>
      /// The object data record has one labelled dataset, also shown as hex or a byte count.
      /// </summary>
      private static Dictionary<int, string> kLabelsObj = new Dictionary<int, string> {
         {  10, "undSubFile" }
      };

      /// <summary>
      /// The post-object record has one labelled dataset, decoded the same way.
      /// </summary>
      private static Dictionary<int, string> kLabelsPostObj = new Dictionary<int, string> {
         {  10, "undConfirmed object size" }
      };

      /// <summary>
      /// Envelope value descriptions, keyed by dataset and then by the decoded integer; 20 is the
      /// File format dataset, read as u16.
      /// </summary>
      private static Dictionary<int, Dictionary<int, string>> kValuesEnvInt = new Dictionary<int, Dictionary<int, string>> {
         { 20, new Dictionary<int, string> {
            {  0, "No ObjectData" },
            {  1, "IPTC-NAA Digital Newsphoto Parameter Record" },
            {  2, "IPTC7901 Recommended Message Format" },
            {  3, "Tagged Image File Format (Adobe/Aldus Image data)" },
            {  4, "Illustrator (Adobe Graphics data)" },
            {  5, "AppleSingle (Apple Computer Inc)" },
            {  6, "NAA 89-3 (ANPA 1312)" },
            {  7, "MacBinary II" },
            {  8, "IPTC Unstructured Character Oriented File Format (UCOFF)" },
            {  9, "United Press International ANPA 1312 variant" },
            { 10, "United Press International Down-Load Message" },
            { 11, "JPEG File Interchange (JFIF)" },
            { 12, "Photo-CD Image-Pac (Eastman Kodak)" },
            { 13, "Bit Mapped Graphics File [.BMP] (Microsoft)" },
            { 14, "Digital Audio File [.WAV] (Microsoft & Creative Labs)" },
            { 15, "Audio plus Moving Video [.AVI] (Microsoft)" },
            { 16, "PC DOS/Windows Executable Files [.COM][.EXE]" },
            { 17, "Compressed Binary File [.ZIP] (PKWare Inc)" },
            { 18, "Audio Interchange File Format AIFF (Apple Computer Inc)" },
            { 19, "RIFF Wave (Microsoft Corporation)" },
            { 20, "Freehand (Macromedia/Aldus)" },
            { 21, "Hypertext Markup Language [.HTML] (The Internet Society)" },
            { 22, "MPEG 2 Audio Layer 2 (Musicom), ISO/IEC" },
            { 23, "MPEG 2 Audio Layer 3, ISO/IEC" },
            { 24, "Portable Document File [.PDF] Adobe" },
            { 25, "News Industry Text Format (NITF)" },
            { 26, "Tape Archive [.TAR]" },
            { 27, "Tidningarnas Telegrambyra NITF version (TTNITF DTD)" },
            { 28, "Ritzaus Bureau NITF version (RBNITF DTD)" },
            { 29, "Corel Draw [.CDR]" }
         }}
      };

      /// <summary>
      /// Envelope priority is a dig dataset, so its table is keyed by the decoded text rather than
      /// by a number.
      /// </summary>
      private static Dictionary<int, Dictionary<string, string>> kValuesEnvString = new Dictionary<int, Dictionary<string, string>> {
         { 60, new Dictionary<string, string> {
            { "0", "0 (reserved)" },
            { "1", "1 (most urgent)" },
            { "2", "2 (1-8 = most to least urgent)" },
            { "3", "3 (1-8 = most to least urgent)" },
            { "4", "4 (1-8 = most to least urgent)" },
            { "5", "5 (normal urgency)" },
            { "6", "6 (1-8 = most to least urgent)" },
            { "7", "7 (1-8 = most to least urgent)" },
            { "8", "8 (least urgent)" },
            { "9", "9 (user-defined priority)" }
         }}
      };

      /// <summary>
      /// The same format list as envelope dataset 20, applied to application dataset 200, the
      /// object preview file format read as u16.
      /// </summary>
      private static Dictionary<int, Dictionary<int, string>> kValuesAppInt = new Dictionary<int, Dictionary<int, string>> {
         {200, new Dictionary<int, string> {
            { 0, "No ObjectData" },
            { 1, "IPTC-NAA Digital Newsphoto Parameter Record" },
            { 2, "IPTC7901 Recommended Message Format" },
            { 3, "Tagged Image File Format (Adobe/Aldus Image data)" },
            { 4, "Illustrator (Adobe Graphics data)" },
            { 5, "AppleSingle (Apple Computer Inc)" },
            { 6, "NAA 89-3 (ANPA 1312)" },
            { 7, "MacBinary II" },
            { 8, "IPTC Unstructured Character Oriented File Format (UCOFF)" },
            { 9, "United Press International ANPA 1312 variant" },
            { 10, "United Press International Down-Load Message" },
            { 11, "JPEG File Interchange (JFIF)" },
            { 12, "Photo-CD Image-Pac (Eastman Kodak)" },
            { 13, "Bit Mapped Graphics File [.BMP] (Microsoft)" },
            { 14, "Digital Audio File [.WAV] (Microsoft & Creative Labs)" },
            { 15, "Audio plus Moving Video [.AVI] (Microsoft)" },
            { 16, "PC DOS/Windows Executable Files [.COM][.EXE]" },
            { 17, "Compressed Binary File [.ZIP] (PKWare Inc)" },
            { 18, "Audio Interchange File Format AIFF (Apple Computer Inc)" },
            { 19, "RIFF Wave (Microsoft Corporation)" },
            { 20, "Freehand (Macromedia/Aldus)" },
            { 21, "Hypertext Markup Language [.HTML] (The Internet Society)" },
            { 22, "MPEG 2 Audio Layer 2 (Musicom), ISO/IEC" },
            { 23, "MPEG 2 Audio Layer 3, ISO/IEC" },
            { 24, "Portable Document File [.PDF] Adobe" },
            { 25, "News Industry Text Format (NITF)" },
            { 26, "Tape Archive [.TAR]" },
            { 27, "Tidningarnas Telegrambyra NITF version (TTNITF DTD)" },
            { 28, "Ritzaus Bureau NITF version (RBNITF DTD)" },
            { 29, "Corel Draw [.CDR]" }
         }}
      };

      /// <summary>
      /// Text-keyed application tables: 10 urgency, 42 action advised with two-digit keys such as
      /// "01", 75 object cycle and 131 image orientation. Keys must match the decoded bytes
      /// exactly, including case.
      /// </summary>
      private static Dictionary<int, Dictionary<string, string>> kValuesAppString = new Dictionary<int, Dictionary<string, string>> {
         { 10, new Dictionary<string, string> {
            { "0", "0 (reserved)" },
            { "1", "1 (most urgent)" },
            { "2", "2 (1-8 = most to least urgent)" },
            { "3", "3 (1-8 = most to least urgent)" },
            { "4", "4 (1-8 = most to least urgent)" },
            { "5", "5 (normal urgency)" },
            { "6", "6 (1-8 = most to least urgent)" },
            { "7", "7 (1-8 = most to least urgent)" },
            { "8", "8 (least urgent)" },
            { "9", "9 (user-defined priority)" }
         }},
         { 42, new Dictionary<string, string> {
            { "01", "Object kill" },
            { "02", "Object replace" },
            { "03", "Object append" },
            { "04", "Object reference" }
         }},
         { 75, new Dictionary<string, string> {
            { "a", "Morning" },
            { "b", "Both morning and evening" },
            { "p", "Evening" }
         }},
         {131, new Dictionary<string, string> {
            { "L", "Landscape" },
            { "P", "Portrait" },
            { "S", "Square" }
         }}
      };

      /// <summary>
      /// News photo integer tables. In dataset 60 the high byte is the component count and the low
      /// byte the layout: 1029 = 4 * 256 + 5, which is four components with special interleaving.
      /// Dataset 102 maps rotation codes 0..3 to degrees.
      /// </summary>
      private static Dictionary<int, Dictionary<int, string>> kValueNewsInt = new Dictionary<int, Dictionary<int, string>> {
         { 55, new Dictionary<int, string> {
            {  0, "Main image" },
            {  1, "Reduced resolution image" },
            {  2, "Logo" },
            {  3, "Rasterized caption" }
         }},
         { 60, new Dictionary<int, string> { 
            {    0, "No image, single frame" },
            {  256, "Monochrome, single frame" },
            {  768, "3 components, single frame" },
            {  769, "3 components, frame sequential in multiple objects" },
            {  770, "3 components, frame sequential in one object" },
            {  771, "3 components, line sequential" },
            {  772, "3 components, pixel sequential" },
            {  773, "3 components, special interleaving" },
            { 1024, "4 components, single frame" },
            { 1025, "4 components, frame sequential in multiple objects" },
            { 1026, "4 components, frame sequential in one object" },
            { 1027, "4 components, line sequential" },
            { 1028, "4 components, pixel sequential" },
            { 1029, "4 components, special interleaving" }
         }},
         { 64, new Dictionary<int, string> { 
            {  1, "X,Y,Z CIE" },
            {  2, "RGB SMPTE" },
            {  3, "Y,U,V (K) (D65)" },
            {  4, "RGB device dependent" },
            {  5, "CMY (K) device dependent" },
            {  6, "Lab (K) CIE" },
            {  7, "YCbCr" },
            {  8, "sRGB" }
         }},
         { 90, new Dictionary<int, string> {
            { 0, "Orthogonal constang sampling" },
            { 1, "Orthogonal 4-2-2 sampling" },
            { 2, "Compression dependent" }
         }},
         { 100, new Dictionary<int, string> { 
            {  0, "L-R, top-bottom" },
            {  1, "R-L, top-bottom" },
            {  2, "L-R, bottom-top" },
            {  3, "R-L, bottom-top" },
            {  4, "Top-bottom, L-R" },
            {  5, "Bottom-top, L-R" },
            {  6, "Top-bottom, R-L" },
            {  7, "Bottom-top, R-L" }
         }},
         { 102, new Dictionary<int, string> {
            { 0, "0" },
            { 1, "90" },
            { 2, "180" },
            { 3, "270" }
         }},
         { 120, new Dictionary<int, string> { 
            { 0, "Linear reflectance/transmittance" },
            { 1, "Linear density" },
            { 2, "IPTC ref B" },
            { 3, "Linear dot percent" },
            { 4, "AP domestic analogue" },
            { 5, "Compression method specific" },
            { 6, "Color space specific" },
            { 7, "Gamma compensated" }
         }},
         { 130, new Dictionary<int, string> {
            { 0, "Not allowed" },
            { 1, "Allowed" }
         }}
      };

      /// <summary>
      /// The pre-object size-mode table, consulted with val for record 7 dataset 10.
      /// </summary>
      private static Dictionary<int, Dictionary<int, string>> kValuePreObjInt = new Dictionary<int, Dictionary<int, string>> { 
         { 10, new Dictionary<int, string> {
            { 0, "Size not known" },
            { 1, "Size known" }
         }}
      };

      #endregion
   }
}
