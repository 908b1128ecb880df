/*
 * Turns a parsed EXIF structure into styled, human-readable text appended to a MyString.
 * descriptionEXIF is the entry point: it can first render the raw maker metadata tree, then it
 * walks each IFD through descriptionIFD. descriptionIFD writes a heading and one line per tag from
 * descriptionTag, then recurses into child IFDs and adds maker, ICC profile, Leaf and maker-note
 * blocks. descriptionTag takes its label from labelToString and its value from valueToString; both
 * first try the maker class for the IFD's group and fall back to the static tables at the end of
 * the class. An int flags word picks which IFD kinds (low byte) and which tag kinds (high byte)
 * are written, and three style strings wrap headings, labels and normal text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Rendering;
using Rendering.Tools;
using Rendering.Platform;

namespace Tools.Metadata
{

  /// <summary>
  /// Holds no instance state, only the lookup tables and constants, but the calls still change
  /// their inputs. descriptionIFD assigns exifIFD.userData for Leica maker IFDs, and
  /// descriptionEXIF sets flagged on every node of the raw metadata tree.
  /// </summary>
  public static class MetaEXIF
  {
    /// <summary>
    /// Bits 0-7 choose which IFD kinds are listed. kFlagTypesEXIF enables non-maker IFDs and ICC
    /// profile blocks. kFlagTypesMaker enables maker IFDs, the raw metadata tree, Leaf data,
    /// plain-text maker notes and the per-maker blocks.
    /// </summary>
    public const int kFlagTypesEXIF = (1 << 0);
    public const int kFlagTypesMaker = (1 << 1);
    public const int kFlagTypesAll = 0x00FF;
    /// <summary>
    /// Bits 8-15 choose tags by whether labelToString found a name for them. descriptionTag returns
    /// null for a tag whose kind bit is clear, so a flags word with neither bit set writes IFD
    /// headings but no tags.
    /// </summary>
    public const int kFlagTagsKnown = (1 << 8);
    public const int kFlagTagsUnknown = (1 << 9);
    public const int kFlagTagsAll = 0xFF00;
    /// <summary>
    /// 0x00FF + 0xFF00 = 0xFFFF. The two masks share no bits, so their sum equals their OR.
    /// </summary>
    public const int kFlagAll = (kFlagTypesAll + kFlagTagsAll);

    //--------------

    private static void setVisibleMetadata(ToolData metadata, bool showKnown, bool showUnknown)
    {
      // flagged ends up true when the node is to be hidden. A label containing "nknown" (this
      // matches both "Unknown" and "unknown") follows showUnknown, and any other label follows
      // showKnown. For example, "Unknown 0x12" with showUnknown false gives flagged = true.
      metadata.flagged = !(metadata.label.Contains("nknown") ? showUnknown : showKnown);
      int count = metadata.getSubNum();
      if (count != 0)
      {
        for (int i = 0; i < count; i++)
        {
          // Each child is judged by its own label with the same two switches. A hidden parent
          // therefore does not hide its children, and a shown parent does not force them visible.
          setVisibleMetadata(metadata.getSubData(i), showKnown, showUnknown);
        }
      }
    }

    //--------------

    private static void descriptionLeaf(MyExifTag theTag, MyString dataFile, string styleTagNormal, string styleTagLabel, string styleTagHeading)
    {
      // Only tag 0x8606 is parsed. Any other tag returns before writing anything, so callers may
      // pass any tag.
      if (theTag.exifTag != 0x8606)  // LeafData           
      {
        return;
      }

      // Adds a line break only when earlier output exists, so the heading is not preceded by a
      // blank line at the start of the text.
      if (dataFile.getLength(true) != 0)
      {
        dataFile.appendNewLine();
      }

      dataFile.appendString(styleTagHeading + "Leaf" + styleTagNormal);
      // These are the indent prefixes, indexed by nesting depth: index 0 is one space and index 7
      // is seven dots and a space. The guards below keep offsetIndex within 0..7, so it never
      // indexes past the array.
      string[] offset = { " ", ". ", ".. ", "... ", ".... ", "..... ", "...... ", "....... " };
      int offsetIndex = 0;

      // All reads are bounded by end, the byte size of the tag's data (bytesPerComponent *
      // numComponents).
      int end = theTag.bytesPerComponent * theTag.numComponents;
      int i = 0;
      // Each pass reads one record: optional zero padding, the four-byte marker, four unread
      // bytes, a 40-byte NUL-padded label, a 4-byte size, and for leaf records that many bytes of
      // data. The fixed header is 4 + 4 + 40 + 4 = 52 bytes.
      while (i < end)
      {
        bool blockZeroed = false;
        // Each zero byte before a record lowers the indent by one level, never below 0. This is
        // how the code notices that a nested block has ended. blockZeroed makes the next leaf
        // start after an extra blank line.
        while (i < end && theTag.rawData[i] == 0)
        {
          blockZeroed = true;
          i++;
          if (offsetIndex > 0)
          {
            offsetIndex--;
          }
        }

        // Check for "PKTS" identifier
        if (i + 4 > end || (theTag.rawData[i] != 0x50 || theTag.rawData[i + 1] != 0x4B || theTag.rawData[i + 2] != 0x54 || theTag.rawData[i + 3] != 0x53))
        {
          // Parsing stops at the end of the data, or as soon as the next four bytes are not the
          // marker. It does not search forward for a later record.
          break;
        }

        // Skips the marker plus four more bytes that are never read.
        i += 8;
        int count = 0;
        // Measures the label: at most 40 bytes, ending at the first NUL or at the end of the data.
        // The loop body is empty. For example, "ISO" followed by NULs gives count = 3.
        for (; count < 40 && (i + count < end && theTag.rawData[i + count] != 0); count++)
        {
        }
        string label = System.Text.Encoding.UTF8.GetString(theTag.rawData, i, count);

        // Always advances by the full 40-byte label field, whatever the text length. If this
        // passes end, the check below leaves the size at 0.
        i += 40;
        count = 0;
        if (i + 4 <= end)
        {
          // Reads the 32-bit size that starts at i. If fewer than 4 bytes remain, the size stays
          // 0.
          count = theTag.getValueLong(i, true);
        }
        if (count < 0)
        {
          break;
        }
        i += 4;

        dataFile.appendNewLine();

        // Check if the bytes starting at this position are a multi-array start
        if (i + 4 <= end && (theTag.rawData[i] == 0x50 && theTag.rawData[i + 1] == 0x4B && theTag.rawData[i + 2] == 0x54 && theTag.rawData[i + 3] == 0x53))
        {
          // A marker right after the header means this record is a container. The code writes its
          // label and size as a heading, does not skip its data, and raises the indent (capped at
          // 7). The next pass then parses the container's children as ordinary records.
          dataFile.appendNewLine();
          dataFile.appendString(offset[offsetIndex]);
          dataFile.appendString(styleTagHeading + (label + ": ") + styleTagNormal);
          dataFile.appendString(count.ToString() + " bytes");

          if (offsetIndex < 7)
          {
            offsetIndex++;
          }
        }
        else
        {
          // If zero padding just closed a nested block, an extra blank line separates this leaf
          // from the block above it.
          if (blockZeroed)
          {
            dataFile.appendNewLine();
          }
          dataFile.appendString(offset[offsetIndex]);
          dataFile.appendString(styleTagLabel + (label + ": ") + styleTagNormal);

          int length = 0;
          // length counts the text bytes up to the first NUL, limited by the declared size and by
          // end. When the size exceeds 1024 the loop never runs and length stays 0, so large
          // fields print as a byte count.
          for (; count <= 1024 && (length < count && (i + length < end && theTag.rawData[i + length] != 0)); length++)
          {
          }

          // Picks how to show the value. No text and size above 1 gives "N bytes". No text with
          // size 0 or 1 gives "<nil>". More than kFlagTagsUnknown (512) text bytes gives "N
          // bytes". Otherwise the text is shown with newlines replaced by spaces, so the entry
          // stays on one line. For example, size 6 holding "Hello\0" gives length 5 and prints
          // "Hello".
          if (length == 0 && count > 1)
          {
            dataFile.appendString(count.ToString() + " bytes");      // matches Exiftool behavior
          }
          else if (length == 0)
          {
            dataFile.appendString("<nil>");
          }
          else if (length > kFlagTagsUnknown)
          {
            dataFile.appendString(count.ToString() + " bytes");
          }
          else
          {
            string text = System.Text.Encoding.UTF8.GetString(theTag.rawData, i, length);
            dataFile.appendString(text.Replace("\n", " "));
          }
          // Advances by the declared size, not by the text length, so padding after the text is
          // skipped. Container records never reach this step.
          i += count;
        }
      }
    }

    //--------------

    public static string doubleToString(double value, int minDecimalPlaces, int maxDecimalPlaces)
    {
      // A negative maximum means no rounding here. A minimum of 0 or less gives the default
      // ToString; otherwise the value is formatted with exactly minDecimalPlaces digits.
      if (maxDecimalPlaces < 0)
      {
        if (minDecimalPlaces <= 0)
        {
          return value.ToString();
        }

        return value.ToString("F" + minDecimalPlaces.ToString());
      }

      if (maxDecimalPlaces == 0)
      {
        // For zero decimals, the value is rounded half away from zero by adding ±0.5 before the
        // int cast. For example, 2.5 gives 3 and -2.5 gives -3.
        return ((int)(value + (value < 0.0 ? -0.5 : 0.5))).ToString();
      }

      // Splits the value into whole and fractional parts; the fraction keeps the sign. For
      // example, -1.25 gives valueTmp = -1 and fracTmp = -0.25.
      long valueTmp = (int)value;
      double fracTmp = value - valueTmp;

      // decimalFactor becomes 10^maxDecimalPlaces, for example 1000 for three places.
      long decimalFactor = 1;
      for (int i = 0; i < maxDecimalPlaces; i++)
      {
        decimalFactor *= 10;
      }

      // Scales the fraction and rounds it half away from zero to a whole number of decimals. For
      // example, 3.14159 with max 3 gives 141.59 + 0.5 = 142.09, which becomes 142.
      long decimals = (int)(fracTmp * decimalFactor + (fracTmp < 0.0 ? -0.5 : 0.5));
      int index = maxDecimalPlaces;
      // Drops trailing zero digits one at a time, but keeps at least minDecimalPlaces of them. For
      // example, 2.5 with min 1 and max 3 gives 500, then 50, then 5, and stops at index 1, so the
      // output is "2.5".
      for (; index > minDecimalPlaces && index > 0 && decimals % 10 == 0; index--)
      {
        decimals /= 10;
        decimalFactor /= 10;
      }
      // Rebuilds the rounded value, which also handles a carry into the whole part. For example,
      // 2.9996 with max 3 rounds to 1000 decimals; trimming leaves decimals 1, factor 1, index 0,
      // which gives 3 and the output "3".
      double valueAbridged = ((double)decimals / (double)decimalFactor + valueTmp);
      // Formats with exactly index decimals, the count left after trimming.
      return valueAbridged.ToString("F" + index.ToString());
    }

    //--------------

    public static string labelToString(MyExifTag theTag, out bool isUnknown)
    {
      // isUnknown is set to true only when neither a maker class nor a table names the tag.
      // descriptionTag uses it to filter tags by kFlagTagsKnown and kFlagTagsUnknown.
      isUnknown = false;
      MyExifGroup group = theTag.owner.exifGroup;
      // Maker IFDs first ask the maker class for their group; several groups share one class, as
      // with the Olympus, Panasonic, Leica and Ricoh sub-IFDs. A null result, or a group handled
      // by the default case, falls through to the standard tables.
      if (theTag.owner.isMaker(true))
      {
        string label = null;
        switch (group)
        {
          case MyExifGroup.MakerApple: label = MetaApple.labelToString(theTag); break;
          case MyExifGroup.MakerCanon: label = MetaCanon.labelToString(theTag); break;
          case MyExifGroup.MakerCasio: label = MetaCasio.labelToString(theTag); break;
          case MyExifGroup.MakerFujiFilm: label = MetaFujiFilm.labelToString(theTag); break;
          case MyExifGroup.MakerHasselblad: label = MetaHasselblad.labelToString(theTag); break;
          case MyExifGroup.MakerKodak: label = MetaKodak.labelToString(theTag); break;
          case MyExifGroup.MakerLeica:
          case MyExifGroup.LeicaSubIFD: label = MetaLeica.labelToString(theTag); break;
          case MyExifGroup.MakerMinolta: label = MetaMinolta.labelToString(theTag); break;
          case MyExifGroup.MakerNikon: label = MetaNikon.labelToString(theTag); break;

          case MyExifGroup.MakerOlympus:
          case MyExifGroup.OlympusEquipment:
          case MyExifGroup.OlympusCamera:
          case MyExifGroup.OlympusRawDev:
          case MyExifGroup.OlympusRawDev2:
          case MyExifGroup.OlympusImageProc:
          case MyExifGroup.OlympusFocus:
          case MyExifGroup.OlympusRawInfo:
          case MyExifGroup.OlympusMainInfo: label = MetaOlympus.labelToString(theTag); break;

          case MyExifGroup.MakerOnePlus: label = MetaOnePlus.labelToString(theTag); break;

          case MyExifGroup.MakerPanasonic:
          case MyExifGroup.PanasonicCamera:
          case MyExifGroup.RawPanasonic: label = MetaPanasonic.labelToString(theTag); break;

          case MyExifGroup.MakerPentax: label = MetaPentax.labelToString(theTag); break;
          case MyExifGroup.MakerPhaseOne: label = MetaPhaseOne.labelToString(theTag); break;
          case MyExifGroup.MakerRicoh:
          case MyExifGroup.RicohSubdir: label = MetaRicoh.labelToString(theTag); break;
          case MyExifGroup.MakerSamsung: label = MetaSamsung.labelToString(theTag); break;
          case MyExifGroup.MakerSanyo: label = MetaSanyo.labelToString(theTag); break;
          case MyExifGroup.MakerSony: label = MetaSony.labelToString(theTag); break;

          default: label = null; break;
        }

        if (label != null)
        {
          return label;
        }
      }

      // Picks the standard table by group. A miss does not return here; it continues to the
      // top-level check below.
      if (group == MyExifGroup.Exif)
      {
        if (kLabelsExif.ContainsKey(theTag.exifTag))
        {
          return kLabelsExif[theTag.exifTag];
        }
      }
      else if (group == MyExifGroup.Interop)
      {
        if (kLabelsInterop.ContainsKey(theTag.exifTag))
        {
          return kLabelsInterop[theTag.exifTag];
        }
      }
      else if (group == MyExifGroup.GPS_Info)
      {
        if (kLabelsGPS.ContainsKey(theTag.exifTag))
        {
          return kLabelsGPS[theTag.exifTag];
        }
      }

      // Top-level IFDs also try the IFD0 names, and then the Exif names unless the group is Exif,
      // which was already tried. This lets an Exif tag stored directly in IFD0 still get its name.
      if (theTag.owner.isTopLevel())
      {
        if (kLabelsIDF0.ContainsKey(theTag.exifTag))
        {
          return kLabelsIDF0[theTag.exifTag];
        }
        if (group != MyExifGroup.Exif && kLabelsExif.ContainsKey(theTag.exifTag))
        {
          return kLabelsExif[theTag.exifTag];
        }
      }

      // Falls back to the tag's own label and marks the tag unknown.
      isUnknown = true;
      return theTag.labelToString();
    }

    //--------------

    public static string valueToString(MyExifTag theTag, int index)
    {
      // Uses the same maker dispatch as labelToString, with index choosing the component to
      // format. A null result falls through to the standard handling.
      if (theTag.owner.isMaker(true))
      {
        string value = null;

        switch (theTag.owner.exifGroup)
        {
          case MyExifGroup.MakerApple: value = MetaApple.valueToString(theTag, index); break;
          case MyExifGroup.MakerCanon: value = MetaCanon.valueToString(theTag, index); break;
          case MyExifGroup.MakerCasio: value = MetaCasio.valueToString(theTag, index); break;
          case MyExifGroup.MakerFujiFilm: value = MetaFujiFilm.valueToString(theTag, index); break;
          case MyExifGroup.MakerHasselblad: value = MetaHasselblad.valueToString(theTag, index); break;
          case MyExifGroup.MakerKodak: value = MetaKodak.valueToString(theTag, index); break;
          case MyExifGroup.MakerLeica:
          case MyExifGroup.LeicaSubIFD: value = MetaLeica.valueToString(theTag, index); break;
          case MyExifGroup.MakerMinolta: value = MetaMinolta.valueToString(theTag, index); break;
          case MyExifGroup.MakerNikon: value = MetaNikon.valueToString(theTag, index); break;

          case MyExifGroup.MakerOlympus:
          case MyExifGroup.OlympusEquipment:
          case MyExifGroup.OlympusCamera:
          case MyExifGroup.OlympusRawDev:
          case MyExifGroup.OlympusRawDev2:
          case MyExifGroup.OlympusImageProc:
          case MyExifGroup.OlympusFocus:
          case MyExifGroup.OlympusRawInfo:
          case MyExifGroup.OlympusMainInfo: value = MetaOlympus.valueToString(theTag, index); break;

          case MyExifGroup.MakerOnePlus: value = MetaOnePlus.valueToString(theTag, index); break;

          case MyExifGroup.MakerPanasonic:
          case MyExifGroup.PanasonicCamera:
          case MyExifGroup.RawPanasonic: value = MetaPanasonic.valueToString(theTag, index); break;

          case MyExifGroup.MakerPentax: value = MetaPentax.valueToString(theTag, index); break;
          case MyExifGroup.MakerPhaseOne: value = MetaPhaseOne.valueToString(theTag, index); break;
          case MyExifGroup.MakerRicoh:
          case MyExifGroup.RicohSubdir: value = MetaRicoh.valueToString(theTag, index); break;
          case MyExifGroup.MakerSamsung: value = MetaSamsung.valueToString(theTag, index); break;
          case MyExifGroup.MakerSanyo: value = MetaSanyo.valueToString(theTag, index); break;
          case MyExifGroup.MakerSony: value = MetaSony.valueToString(theTag, index); break;

          default: value = null; break;
        }

        if (value != null)
        {
          return value;
        }
      }

      // The value tables are keyed only by tag number, whatever the group, and are consulted only
      // for top-level IFDs. For example, kValuesString key 0x0001 holds both the interop index
      // codes and the GPS latitude refs.
      bool isTopLevel = theTag.owner.isTopLevel();

      // ASCII values are looked up as one whole string, and index is ignored. A string not found
      // in the table falls through to the numeric tables and then to the tag's own formatting.
      if (isTopLevel && theTag.dataFormat == MyExifType.ascii && kValuesString.ContainsKey(theTag.exifTag))
      {
        string stringValue = theTag.getValueAscii();
        if (kValuesString[theTag.exifTag].ContainsKey(stringValue))
        {
          return kValuesString[theTag.exifTag][stringValue];
        }
      }

      // The uint table holds values such as 0xFFFFFFFF that do not fit in an int key.
      if (isTopLevel && kValuesUInt.ContainsKey(theTag.exifTag))
      {
        uint iTmp = theTag.getValueAsUInt32(index);
        if (kValuesUInt[theTag.exifTag].ContainsKey(iTmp))
        {
          return kValuesUInt[theTag.exifTag][iTmp];
        }
      }

      // From here on, a tag listed in kValuesInt always returns, either with a name or with "N
      // <unknown>".
      if (isTopLevel && kValuesInt.ContainsKey(theTag.exifTag))
      {
        int iTmp = theTag.getValueAsInt32(index);
        // Handles tag 0xA300 (File source) when it has 4 components starting with bytes 3,0,0,0.
        // The whole field is shown once, as 0x3000000, which the table maps to its Sigma entry.
        // Other indexes return "", so descriptionTag leaves them out.
        if (theTag.exifTag == 0xA300 && theTag.numComponents == 4 && theTag.rawData[0] == 3 && theTag.rawData[1] == 0 && theTag.rawData[2] == 0 && theTag.rawData[3] == 0)
        {
          if (index != 0)
          {
            return "";
          }
          iTmp = 0x3000000; // Sigma DP1 bug...(ExifTool)
        }

        // For tag 0xBC01 (Pixel format) with a 16-byte value, only the last byte is used as the
        // format code, and the field is shown once.
        if (theTag.exifTag == 0xBC01 && theTag.numComponents * theTag.bytesPerComponent == 16)
        {
          if (index != 0)
          {
            return "";
          }
          iTmp = theTag.rawData[15];
        }

        // Handles tag 0x0212 (YCbCr sub-sampling) with two values. They are combined as (first <<
        // 8) | second; for example, 2,1 gives 0x200 | 1 = 513, which is "YCbCr4:2:2 (2 1)". The
        // second component returns "".
        if (theTag.exifTag == 0x0212 && theTag.numComponents == 2 && (iTmp == 1 || iTmp == 2 || iTmp == 4))
        {
          if (index != 0)
          {
            return "";
          }
          // subsampling
          int tmp = iTmp << 8;
          iTmp = theTag.getValueAsInt32(1);
          iTmp |= tmp;
        }

        // For the bit-flag tags 0x0124, 0x0193, 0x877F and 0x8780, each set bit is named
        // separately. A value of 0 skips this and goes to the plain lookup.
        if (iTmp != 0)
        {
          if (theTag.exifTag == 0x0124 || theTag.exifTag == 0x0193 || theTag.exifTag == 0x877F || theTag.exifTag == 0x8780)
          {
            string result = "";
            // i steps through 1, 2, 4, ... while iTmp shifts right. The loop ends when no bits
            // remain or the table lacks the next power of two, so bits above the named ones are
            // dropped. For example, 0x0124 with value 5 gives "2-dimensional encoding, Fill bits
            // added". If no named bit is set, the result is "".
            for (int i = 1; iTmp != 0 && kValuesInt[theTag.exifTag].ContainsKey(i); iTmp >>= 1, i <<= 1)
            {
              if ((iTmp & 1) != 0)
              {
                if (result.Length != 0)
                {
                  result += ", ";
                }
                result += kValuesInt[theTag.exifTag][i];
              }
            }
            return result;
          }
        }


        // Plain lookup of the value in the tag's own table.
        if (kValuesInt[theTag.exifTag].ContainsKey(iTmp))
        {
          return kValuesInt[theTag.exifTag][iTmp];
        }

        // A value missing from the table is shown with a marker. For example, Orientation (274)
        // with value 9 gives "9 <unknown>".
        return iTmp.ToString() + " <unknown>";
      }

      // Reached for tags in non-top-level IFDs, and for top-level tags that have no numeric table.
      return theTag.valueToString(index, false);    // doesn't add <unknown> or <reserved>
    }

    //--------------

    public static string cfaPatternToString(MyExifTag theTag)
    {
      // Only tag 0xA302 gets the grid layout. Every other tag is shown as its per-component values
      // separated by spaces.
      string result = "";
      if (theTag.exifTag != 0xA302)
      {
        for (int index = 0; index < theTag.numComponents; index++)
        {
          if (index != 0)
          {
            result += " ";
          }
          result += valueToString(theTag, index);
        }

        return result;
      }

      // The first four bytes are two 16-bit sizes, columns then rows, and dx * dy pattern entries
      // follow them.
      if (theTag.numComponents >= 4)
      {
        // The big-endian reading is tried first.
        int dx = theTag.rawData[0] << 8 | theTag.rawData[1];
        int dy = theTag.rawData[2] << 8 | theTag.rawData[3];

        // If the pattern does not fit, the sizes are read again as little-endian. For example,
        // bytes 02 00 02 00 read big-endian as 512 × 512, which needs 262148 components; swapped,
        // they read as 2 × 2, which needs 8.
        if (theTag.numComponents < dx * dy + 4)
        {
          dx = theTag.rawData[1] << 8 | theTag.rawData[0];
          dy = theTag.rawData[3] << 8 | theTag.rawData[2];
        }

        // The grid is written only when the size fits. Each row goes in brackets, and entries from
        // index 4 on go through valueToString. For example, a 2 × 2 pattern with entries 0,1,1,2
        // gives "[Red,Green] [Green,Blue]" when the colour table applies.
        if (theTag.numComponents >= dx * dy + 4)
        {
          int index = 4;
          for (int y = 0; y < dy; y++)
          {
            result += (y == 0 ? "[" : " [");
            for (int x = 0; x < dx; x++)
            {
              if (x != 0)
              {
                result += ",";
              }
              result += valueToString(theTag, index);
              index++;
            }
            result += "]";
          }

          return result;
        }
      }

      // can't determine order
      for (int index = 0; index < theTag.numComponents; index++)
      {
        // When neither byte order fits, or there are fewer than 4 components, the raw byte values
        // are listed instead.
        if (index != 0)
        {
          result += " ";
        }
        result += theTag.rawData[index].ToString();
      }

      return result;
    }

    //--------------

    public static string descriptionTag(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
    {
      bool isUnknown;
      // The label is resolved first so the known/unknown filter applies before any value work. A
      // null result tells descriptionIFD to skip the line.
      string label = labelToString(theTag, out isUnknown);
      if ((isUnknown && ((flags & kFlagTagsUnknown) == 0)) ||
          (!isUnknown && ((flags & kFlagTagsKnown) == 0)))
      {
        return null;
      }

      // The styled label ends with a colon. A value, when there is one, is appended after it
      // below.
      label = styleTagLabel + label + ":" + styleTagNormal;
      // A tag with a bad data offset shows a marker, and its data is never read.
      if (theTag.badDataOffset)
      {
        return label + " <bad data offset>";
      }

      // A tag with no components shows its label alone.
      if (theTag.numComponents == 0)
      {
        return label;
      }

      MyExifGroup group = theTag.owner.exifGroup;
      string value = null;
      // Maker-specific text is tried first. The top-level special cases below can still replace
      // it, and groups not listed in this switch leave value null.
      if (theTag.owner.isMaker(true))
      {
        switch (group)
        {
          case MyExifGroup.MakerApple: value = MetaApple.customDescription(theTag); break;
          case MyExifGroup.MakerCanon: value = MetaCanon.customDescription(theTag); break;
          case MyExifGroup.MakerCasio: value = MetaCasio.customDescription(theTag); break;
          case MyExifGroup.MakerFujiFilm: value = MetaFujiFilm.customDescription(theTag); break;
          case MyExifGroup.MakerHasselblad: value = MetaHasselblad.customDescription(theTag); break;
          case MyExifGroup.MakerKodak: value = MetaKodak.customDescription(theTag); break;
          case MyExifGroup.MakerLeica:
          case MyExifGroup.LeicaSubIFD: value = MetaLeica.customDescription(theTag); break;
          case MyExifGroup.MakerMinolta: value = MetaMinolta.customDescription(theTag); break;
          case MyExifGroup.MakerNikon: value = MetaNikon.customDescription(theTag); break;

          case MyExifGroup.MakerOlympus:
          case MyExifGroup.OlympusEquipment:
          case MyExifGroup.OlympusCamera:
          case MyExifGroup.OlympusRawDev:
          case MyExifGroup.OlympusRawDev2:
          case MyExifGroup.OlympusImageProc:
          case MyExifGroup.OlympusFocus:
          case MyExifGroup.OlympusRawInfo:
          case MyExifGroup.OlympusMainInfo: value = MetaOlympus.customDescription(theTag); break;

          case MyExifGroup.MakerOnePlus: value = MetaOnePlus.customDescription(theTag); break;

          case MyExifGroup.MakerPanasonic:
          case MyExifGroup.PanasonicCamera:
          case MyExifGroup.RawPanasonic: value = MetaPanasonic.customDescription(theTag); break;

          case MyExifGroup.MakerPentax: value = MetaPentax.customDescription(theTag); break;
          case MyExifGroup.MakerPhaseOne: value = MetaPhaseOne.customDescription(theTag); break;
          case MyExifGroup.MakerRicoh:
          case MyExifGroup.RicohSubdir: value = MetaRicoh.customDescription(theTag); break;
          case MyExifGroup.MakerSamsung: value = MetaSamsung.customDescription(theTag); break;
          case MyExifGroup.MakerSanyo: value = MetaSanyo.customDescription(theTag); break;
          case MyExifGroup.MakerSony: value = MetaSony.customDescription(theTag); break;
        }
      }

      bool isTopLevel = theTag.owner.isTopLevel();
      // Uses the grid layout for the top-level CFA pattern tag.
      if (isTopLevel && theTag.exifTag == 0xA302 && theTag.numComponents >= 4)
      {
        // CFA Pattern
        value = cfaPatternToString(theTag);
      }

      if (theTag.numComponents == 4)
      {
        // Lens info (Exif 0xA432 or IFD0 0xC630) with 4 values is shown as focal range then
        // aperture range. For example, 18, 55, 3.5, 5.6 gives "18 - 55 mm   f/ 3.5 - 5.6".
        if ((group == MyExifGroup.Exif && theTag.exifTag == 0xA432) ||
            (group == MyExifGroup.IFD0 && theTag.exifTag == 0xC630))
        {
          value = valueToString(theTag, 0) + " - " + valueToString(theTag, 1) + " mm   f/ " + valueToString(theTag, 2) + " - " + valueToString(theTag, 3);
        }
      }

      // avoid dump of subdirectories
      if (isTopLevel && ((theTag.exifTag == 0x14a) || (theTag.exifTag == 0x8769) || (theTag.exifTag == 0x8825) || (theTag.exifTag == 0xa005) || (theTag.exifTag == 0x8290) || (theTag.exifTag == 0x2bc) ||
                         (theTag.exifTag == 0x83bb) || (theTag.exifTag == 0x8568) || (theTag.exifTag == 0x8606) || (theTag.exifTag == 0x888a) || (theTag.exifTag == 0x8649) || (theTag.exifTag == 0x8773) ||
                         (theTag.exifTag == 0xC68F) || (theTag.exifTag == 0xC691) || (theTag.exifTag == 0x927c) || (theTag.exifTag == 0x935c)))
      {
        // Top-level tags that point to subdirectories show a placeholder instead of a dump. Their
        // contents appear through the child IFDs or the special blocks in descriptionIFD. This
        // runs after the earlier steps, so it overrides them.
        value = "<metadata>";
      }

      // A top-level 0xC634 tag whose owner has the Pentax maker group gets a placeholder instead
      // of its bytes.
      if (isTopLevel && theTag.exifTag == 0xC634 && theTag.owner.makerGroup == MyExifGroup.MakerPentax)
      {
        value = "<Pentax maker notes>";
      }

      if (value == null)
      {
        // Single-value path: one component, ASCII data, or undefined data other than 0x9101 is
        // formatted with one call at index 0. This leaves multi-byte text and blobs to
        // valueToString as a whole. Hex display adds a "0x" prefix.
        bool applyMultipleValues = theTag.numComponents == 1;
        if (theTag.dataFormat == MyExifType.ascii)
        {
          applyMultipleValues = true;
        }
        else if (theTag.dataFormat == MyExifType.undefined && theTag.exifTag != 0x9101)   // Components configuration
        {
          applyMultipleValues = true;
        }

        if (applyMultipleValues)
        {
          if (theTag.displaysHex())
          {
            value = "0x" + valueToString(theTag, 0);
          }
          else
          {
            value = valueToString(theTag, 0);
          }
        }
      }

      if (value == null)
      {
        // Array path: each format has a limit on how many components are listed before the value
        // is replaced by a summary. Byte-sized formats summarize as a byte count.
        bool doSeparateLines = false;
        int arrayLimit;

        switch (theTag.dataFormat)
        {
          case MyExifType.unsigned_byte:
          case MyExifType.ascii:
          case MyExifType.signed_byte:
          case MyExifType.undefined:
            arrayLimit = 24;
            doSeparateLines = true;
            break;

          case MyExifType.unsigned_short:
          case MyExifType.signed_short:
            arrayLimit = 12;
            break;

          case MyExifType.unsigned_long:
          case MyExifType.single_float:
            arrayLimit = 8;
            break;

          case MyExifType.signed_long:
            arrayLimit = 8;
            break;

          case MyExifType.unsigned_rational:
          case MyExifType.signed_rational:
            arrayLimit = 8;
            break;

          case MyExifType.double_float:
            arrayLimit = 8;
            break;

          default:
            arrayLimit = 8;
            break;
        }

        if (theTag.owner.exifGroup == MyExifGroup.OlympusCamera && theTag.exifTag == 0x052F)   // Command Dial
        {
          arrayLimit = 20;
        }

        // Above the limit, only a summary is shown. For example, 30 all-zero unsigned shorts give
        // "30 2-byte values (all zero)", and 100 undefined bytes give "100 bytes".
        if (theTag.numComponents > arrayLimit)
        {
          bool allZero = true;
          int end = theTag.numComponents * theTag.bytesPerComponent;
          // Checks the whole byte range for zeros and stops at the first nonzero byte.
          for (int j = 0; j < end; j++)
          {
            if (theTag.rawData[j] != 0)
            {
              allZero = false;
              break;
            }
          }

          if (doSeparateLines)
          {
            value = theTag.numComponents.ToString() + " bytes";
          }
          else
          {
            value = theTag.numComponents.ToString() + " " + theTag.bytesPerComponent.ToString() + "-byte values";
          }

          if (allZero)
          {
            value += " (all zero)";
          }
        }
        else
        {
          // Rationals go one per line by default. GPS latitude, longitude, time stamp and
          // destination latitude/longitude stay on one line.
          bool doLines = (theTag.dataFormat == MyExifType.signed_rational || theTag.dataFormat == MyExifType.unsigned_rational);
          if (doLines && group == MyExifGroup.GPS_Info &&
            (theTag.exifTag == 0x07 || theTag.exifTag == 0x02 || theTag.exifTag == 0x04 || theTag.exifTag == 0x14 || theTag.exifTag == 0x16))
          {
            doLines = false;
          }

          string heading = "";
          string sep;
          if ((group == MyExifGroup.IFD0 && theTag.exifTag == 0xC612) ||
          (group == MyExifGroup.IFD0 && theTag.exifTag == 0xC613)
|| (group == MyExifGroup.GPS_Info && theTag.exifTag == 0x0) ||
            (group == MyExifGroup.MakerPentax && theTag.exifTag == 0x0))
          {
            sep = ".";
          }
          else if (group == MyExifGroup.GPS_Info && theTag.exifTag == 0x07)
          {
            sep = ":";
          }
          else if (group == MyExifGroup.MakerNikon && theTag.exifTag == 0x9E)
          {
            sep = "; ";
          }
          else
          {
            sep = doLines ? "\n" : " ";
          }

          // For hex display, "0x " is written once, before the first value.
          if (theTag.displaysHex())
          {
            heading = "0x ";
          }

          value = "";
          for (int index = 0; index < theTag.numComponents; index++)
          {
            string thisValue = valueToString(theTag, index);
            // Empty values after the first are skipped along with their separator. This keeps
            // components that valueToString blanks, such as the second 0x0212 value, from leaving
            // a stray separator.
            if (index == 0 || thisValue.Length != 0)
            {
              value += (index == 0 ? heading : sep) + thisValue;
            }
          }
        }
      }

      if (value == null)
      {
        return label;
      }

      // A single-line value goes on the label's line, after a space.
      if (!value.Contains("\n"))
      {
        return label + " " + value;
      }

      // A multi-line value is made to start on its own line, and every line is then indented one
      // space. For example, "1\n2" becomes label + "\n 1\n 2".
      if (!value.StartsWith("\n"))
      {
        value = "\n" + value;
      }

      // adjust indent
      return label + value.Replace("\n", "\n ");
    }

    //--------------

    public static void descriptionIFD(MyExifIFD exifIFD, MyString dataFile, int flags, string styleTagNormal, string styleTagLabel, string styleTagHeading)
    {
      bool isMaker = exifIFD.isMaker(false);

      // The IFD's own listing is written only when its kind is enabled: non-maker IFDs need
      // kFlagTypesEXIF, and maker IFDs need kFlagTypesMaker. Its child IFDs are visited either
      // way, in the second loop.
      if ((((flags & kFlagTypesEXIF) != 0) && !isMaker) ||
          (((flags & kFlagTypesMaker) != 0) &&  isMaker))
      {
        int groupIndex = (int)exifIFD.exifGroup;

        if (dataFile.getLength(true) != 0)
        {
          dataFile.appendNewLine();
        }

        // Group values from 0 to 45 are named from kGroupName; any other value gets "Unknown
        // tags".
        if (groupIndex >= 0 && groupIndex < 46)
        {
          dataFile.appendString(styleTagHeading + MyExifIFD.kGroupName[groupIndex] + styleTagNormal);
        }
        else
        {
          dataFile.appendString(styleTagHeading + "Unknown tags" + styleTagNormal);
        }

        // The heading is followed by a blank line before the first tag.
        dataFile.appendNewLine();
        dataFile.appendNewLine();

        if (exifIFD.exifGroup == MyExifGroup.MakerLeica)
        {
          // For Leica maker IFDs, userData is assigned before any of the IFD's tags are described.
          exifIFD.userData = MetaLeica.getUserData(exifIFD);
        }

        if (exifIFD.numTags != 0)
        {
          for (int i = 0; i < exifIFD.numTags; i++)
          {
            // Each tag that passes the flags filter becomes one line of output.
            string tagDescription = descriptionTag(exifIFD.exifTags[i], flags, styleTagNormal, styleTagLabel);
            if (tagDescription != null)
            {
              dataFile.appendString(tagDescription);
              dataFile.appendNewLine();
            }
          }
        }
      }

      // Computed once per IFD. It enables the per-maker blocks in the loop below.
      bool processMaker = (exifIFD.isMaker(true) && ((flags & kFlagTypesMaker) != 0));

      // This second pass runs even when the listing above was not written, so children of a hidden
      // IFD can still appear. The order is: the IFD's whole listing, then for each tag its child
      // IFDs depth-first, followed by that tag's special blocks.
      for (int i = 0; i < exifIFD.numTags; i++)
      {
        MyExifTag theTag = exifIFD.exifTags[i];

        if (theTag.numIFDs != 0)
        {
          for (int j = 0; j < theTag.numIFDs; j++)
          {
            descriptionIFD(theTag.exifIFDs[j], dataFile, flags, styleTagNormal, styleTagLabel, styleTagHeading);
          }
        }

        if (processMaker)
        {
          // The per-maker block for each tag. Apple and RawPanasonic add nothing, and groups not
          // listed add nothing either.
          switch (exifIFD.exifGroup)
          {
            case MyExifGroup.RawPanasonic: break;
            case MyExifGroup.MakerApple: break;
            case MyExifGroup.MakerCanon: MetaCanon.customDescription(theTag, dataFile, flags, styleTagNormal, styleTagLabel, styleTagHeading); break;
            case MyExifGroup.MakerMinolta: MetaMinolta.customDescription(theTag, dataFile, flags, styleTagNormal, styleTagLabel, styleTagHeading); break;
            case MyExifGroup.MakerPentax: MetaPentax.customDescription(exifIFD.exifTags[i], dataFile, flags, styleTagNormal, styleTagLabel, styleTagHeading); break;
            case MyExifGroup.MakerRicoh:
            case MyExifGroup.RicohSubdir: MetaRicoh.customDescription(exifIFD.exifTags[i], dataFile, flags, styleTagNormal, styleTagLabel, styleTagHeading); break;
            case MyExifGroup.MakerSony: MetaSony.customDescription(theTag, dataFile, flags, styleTagNormal, styleTagLabel, styleTagHeading); break;
          }
        }

        if (theTag.exifTag == 0x8773 || theTag.exifTag == 0xC68F || theTag.exifTag == 0xC691)      // ICC profile, as shot ICC profile, current ICC profile
        {
          // ICC profiles are described only for top-level IFDs with kFlagTypesEXIF set.
          if (exifIFD.isTopLevel() && (flags & kFlagTypesEXIF) != 0 && (theTag.bytesPerComponent * theTag.numComponents) >= 100)     // 100 = reasonable amount to determine problem
          {
            MetaICC.customDescription(theTag, dataFile, flags, styleTagNormal, styleTagLabel, styleTagHeading);
          }
        }

        if (theTag.exifTag == 0x8606 && ((flags & kFlagTypesMaker) != 0)) // LeafData                                       
        {
          // Leaf data is gated by the maker flag, whichever IFD holds the tag.
          descriptionLeaf(theTag, dataFile, styleTagNormal, styleTagLabel, styleTagHeading);
        }

        if (theTag.exifTag == 0x927C && theTag.numIFDs == 0 && ((flags & kFlagTypesMaker) != 0))       // MakerNotes
        {
          // Maker notes that were not parsed into IFDs are printed as plain text. This happens for
          // the Casio maker group, or for an unknown maker group whose camera make contains
          // "arashi" in any letter case.
          if ((exifIFD.makerGroup == MyExifGroup.MakerCasio) || (exifIFD.makerGroup == MyExifGroup.none && exifIFD.cameraMake.ToLower().Contains("arashi")))
          {
            int groupIndex = (int)exifIFD.makerGroup;

            if (dataFile.getLength(true) != 0)
            {
              dataFile.appendNewLine();
            }

            // Groups 1 to 45 are named from kGroupName; any other value, including none, gets the
            // "Arashi Vision" heading.
            if (groupIndex > 0 && groupIndex < 46)
            {
              dataFile.appendString(styleTagHeading + MyExifIFD.kGroupName[groupIndex] + styleTagNormal);
            }
            else
            {
              dataFile.appendString(styleTagHeading + "Arashi Vision" + styleTagNormal);
            }

            dataFile.appendNewLine();
            dataFile.appendNewLine();

            int end = theTag.bytesPerComponent * theTag.numComponents;
            int count = 0;
            // count is the length of the leading run of bytes that are at least 0x20, or LF, CR or
            // tab. The first other control byte ends the text, so binary data after it is not
            // printed. Bytes of 0x80 and above are kept and decoded as UTF-8.
            for (; count < end && (theTag.rawData[count] >= 0x20 || theTag.rawData[count] == 0x0A || theTag.rawData[count] == 0x0D || theTag.rawData[count] == 0x09); count++) ;
            if (count != 0)
            {
              // Tabs become spaces so the text keeps its alignment in the output.
              dataFile.appendString(System.Text.Encoding.UTF8.GetString(theTag.rawData, 0, count).Replace("\t", " "));
            }
          }
        }
      }
    }

    //--------------

    public static bool descriptionEXIF(MyExifData exifData, MyString dataFile, int flags, string styleTagNormal, string styleTagLabel, string styleTagHeading)
    {
      if (exifData.numIFDs == 0)
      {
        // Returns false without writing anything when no IFD was parsed; true means the IFDs were
        // walked.
        return false;
      }

      if (exifData.rawMetadata != null && (flags & kFlagTypesMaker) != 0)
      {
        // The raw metadata tree gets its visibility from the tag flags first, then
        // MetaMinolta.formatRawMetadata runs on it, and then it is rendered. This order ensures
        // the flagged values are set before rendering reads them.
        bool showKnown = ((flags & kFlagTagsKnown) != 0);
        bool showUnknown = ((flags & kFlagTagsUnknown) != 0);
        setVisibleMetadata(exifData.rawMetadata, showKnown, showUnknown);

        MetaMinolta.formatRawMetadata(exifData.rawMetadata);
        exifData.rawMetadata.createReadableText(dataFile, styleTagNormal, styleTagLabel, styleTagHeading, 0, ToolData.ToolDataStyle.Metadata);
      }

      for (int i = 0; i < exifData.numIFDs; i++)
      {
        // Top-level IFDs are described in stored order, each followed by its own child IFDs.
        descriptionIFD(exifData.exifIFDs[i], dataFile, flags, styleTagNormal, styleTagLabel, styleTagHeading);
      }

      return true;
    }

    //--------------

    private static Dictionary<int, string> kLabelsIDF0 = new Dictionary<int, string>
    {
      { 0x0B, "Processing software" },
      { 0xFE, "Subfile type" },
      { 0xFF, "Subfile type (old)" },
      { 0x100, "Image width" },
      { 0x101, "Image height" },
      { 0x102, "Bits per sample" },
      { 0x103, "Compression" },
      { 0x106, "Photometric interpretation" },
      { 0x107, "Thresholding" },
      { 0x108, "Cell width" },
      { 0x109, "Cell height" },
      { 0x10A, "Fill order" },
      { 0x10D, "Document name" },
      { 0x10E, "Image description" },
      { 0x10F, "Make" },
      { 0x110, "Model" },
      { 0x111, "Strip offsets" },
      { 0x112, "Orientation" },
      { 0x115, "Samples per pixel" },
      { 0x116, "Rows per strip" },
      { 0x117, "Strip byte counts" },
      { 0x118, "Min sample value" },
      { 0x119, "Max sample value" },
      { 0x11A, "X resolution" },
      { 0x11B, "Y resolution" },
      { 0x11C, "Planar configuration" },
      { 0x11D, "Page name" },
      { 0x11E, "X position" },
      { 0x11F, "Y position" },
      { 0x120, "Free offsets" },
      { 0x121, "Free byte counts" },
      { 0x122, "Gray response unit" },
      { 0x123, "Gray response curve" },
      { 0x124, "T4 options" },
      { 0x125, "T6 options" },
      { 0x128, "Resolution unit" },
      { 0x129, "Page number" },
      { 0x12C, "Color response unit" },
      { 0x12D, "Transfer function" },
      { 0x131, "Software" },
      { 0x132, "Modification date" },
      { 0x13B, "Artist" },
      { 0x13C, "Host computer" },
      { 0x13D, "Predictor" },
      { 0x13E, "White point" },
      { 0x13F, "Primary chromaticities" },
      { 0x140, "Color map" },
      { 0x141, "Halftone hints" },
      { 0x142, "Tile width" },
      { 0x143, "Tile height" },
      { 0x144, "Tile offsets" },
      { 0x145, "Tile byte counts" },
      { 0x146, "Bad fax lines" },
      { 0x147, "Clean fax data" },
      { 0x148, "Consecutive bad fax lines" },
      { 0x14A, "Sub-IFD" },
      { 0x14C, "Ink set" },
      { 0x14D, "Ink names" },
      { 0x14E, "Number of inks" },
      { 0x150, "Dot range" },
      { 0x151, "Target printer" },
      { 0x152, "Extra samples" },
      { 0x153, "Sample format" },
      { 0x154, "S min sample value" },
      { 0x155, "S max sample value" },
      { 0x156, "Transfer range" },
      { 0x157, "Clip path" },
      { 0x158, "X clip path units" },
      { 0x159, "Y clip path units" },
      { 0x15A, "Indexed" },
      { 0x15B, "JPEG tables" },
      { 0x15F, "OPI proxy" },
      { 0x190, "Global parameters IFD" },
      { 0x191, "Profile type" },
      { 0x192, "Fax profile" },
      { 0x193, "Coding methods" },
      { 0x194, "Version year" },
      { 0x195, "Mode number" },
      { 0x1B1, "Decode" },
      { 0x1B2, "Default image color" },
      { 0x1B3, "T82 options" },
      { 0x1B4, "JPEG tables" },
      { 0x200, "JPEG proc" },
      { 0x201, "JPEG offset" },
      { 0x202, "JPEG length" },
      { 0x203, "JPEG restart interval" },
      { 0x205, "JPEG lossless predictors" },
      { 0x206, "JPEG point transforms" },
      { 0x207, "JPEG quantization tables" },
      { 0x208, "JPEG DC Huffman tables" },
      { 0x209, "JPEG Huffman AC tables" },
      { 0x211, "YCbCr coefficients" },
      { 0x212, "YCbCr sub-sampling" },
      { 0x213, "YCbCr positioning" },
      { 0x214, "Reference black white" },
      { 0x221, "Strip row counts" },
      { 0x2BC, "XMP tags" },
      { 0x3E7, "USPTO miscellaneous" },
      { 0x4746, "Rating" },
      { 0x4747, "XP DIP XML" },
      { 0x4748, "Stitch info" },
      { 0x4749, "Rating percent" },
      { 0x7000, "Sony raw file type" },
      { 0x7010, "Sony tone curve" },
      { 0x7031, "Vignetting correction" },
      { 0x7032, "Vignetting corr params" },
      { 0x7034, "Chromatic aberration correction" },
      { 0x7035, "Chromatic aberration corr params" },
      { 0x7036, "Distortion correction" },
      { 0x7037, "Distortion corr params" },
      { 0x7038, "Sony raw image size" },
      { 0x7310, "Black level" },
      { 0x7313, "WB RGGB levels" },
      { 0x74C7, "Sony crop top left" },
      { 0x74C8, "Sony crop size" },
      { 0x800D, "Image ID" },
      { 0x80A3, "Wang tag 1" },
      { 0x80A4, "Wang annotation" },
      { 0x80A5, "Wang tag 3" },
      { 0x80A6, "Wang tag 4" },
      { 0x80B9, "Image reference points" },
      { 0x80BA, "Region Xform tack point" },
      { 0x80BB, "Warp quadrilateral" },
      { 0x80BC, "Affine transform mat" },
      { 0x80E3, "Matteing" },
      { 0x80E4, "Data type" },
      { 0x80E5, "Image depth" },
      { 0x80E6, "Tile depth" },
      { 0x8214, "Image full width" },
      { 0x8215, "Image full height" },
      { 0x8216, "Texture format" },
      { 0x8217, "Wrap modes" },
      { 0x8218, "Fov cot" },
      { 0x8219, "Matrix world to screen" },
      { 0x821A, "Matrix world to camera" },
      { 0x821D, "Model 2" },
      { 0x828D, "CFA repeat pattern dim" },
      { 0x828E, "CFA pattern 2" },
      { 0x828F, "Battery level" },
      { 0x8290, "Kodak IFD" },
      { 0x8298, "Copyright" },
      { 0x82A5, "MD file tag" },
      { 0x82A6, "MD scale pixel" },
      { 0x82A7, "MD color table" },
      { 0x82A9, "MD sample info" },
      { 0x82AA, "MD prep date" },
      { 0x82AB, "MD prep time" },
      { 0x82AC, "MD file units" },
      { 0x830E, "Pixel scale" },
      { 0x8335, "Advent scale" },
      { 0x8336, "Advent revision" },
      { 0x835C, "UIC1 tag" },
      { 0x835D, "UIC2 tag" },
      { 0x835E, "UIC3 tag" },
      { 0x835F, "UIC4 tag" },
      { 0x83BB, "IPTC/NAA tags" },
      { 0x847E, "Intergraph packet data" },
      { 0x847F, "Intergraph flag registers" },
      { 0x8480, "Intergraph matrix" },
      { 0x8481, "INGR reserved" },
      { 0x8482, "Model tie point" },
      { 0x84E0, "Site" },
      { 0x84E1, "Color sequence" },
      { 0x84E2, "IT8 header" },
      { 0x84E3, "Raster padding" },
      { 0x84E4, "Bits per run length" },
      { 0x84E5, "Bits per extended run length" },
      { 0x84E6, "Color table" },
      { 0x84E7, "Image color indicator" },
      { 0x84E8, "Background color indicator" },
      { 0x84E9, "Image color value" },
      { 0x84EA, "Background color value" },
      { 0x84EB, "Pixel intensity range" },
      { 0x84EC, "Transparency indicator" },
      { 0x84ED, "Color characterization" },
      { 0x84EE, "HC usage" },
      { 0x84EF, "Trap indicator" },
      { 0x84F0, "CMYK equivalent" },
      { 0x8546, "SEM info" },
      { 0x8568, "AFCP/IPTC tags" },
      { 0x85B8, "Pixel Magic JBIG options" },
      { 0x85D7, "JPL Carto IFD" },
      { 0x85D8, "Model transform" },
      { 0x8602, "WB GRGB levels" },
      { 0x8606, "Leaf data" },
      { 0x8649, "Photoshop settings" },
      { 0x8769, "Exif tags" },
      { 0x8773, "ICC profile" },
      { 0x877F, "TIFF FX extensions" },
      { 0x8780, "Multi profiles" },
      { 0x8781, "Shared data" },
      { 0x8782, "T88 Options" },
      { 0x87AC, "Image layer" },
      { 0x87AF, "Geo Tiff directory" },
      { 0x87B0, "Geo Tiff double params" },
      { 0x87B1, "Geo Tiff Ascii params" },
      { 0x87BE, "JBIG options" },
      { 0x8825, "GPS info tags" },
      { 0x8828, "Opto-Electric conv factor" },
      { 0x8829, "Interlace" },
      { 0xA480, "GDAL metadata" },
      { 0xA481, "GDAL no data" },
      { 0xAFC0, "Expand software" },
      { 0xAFC1, "Expand lens" },
      { 0xAFC2, "Expand film" },
      { 0xAFC3, "Expand filter lens" },
      { 0xAFC4, "Expand scanner" },
      { 0xAFC5, "Expand flash lamp" },
      { 0xB4C3, "Hasselblad raw image" },
      { 0xBC01, "Pixel format" },
      { 0xBC02, "Transformation" },
      { 0xBC03, "Uncompressed" },
      { 0xBC80, "Image width" },
      { 0xBC81, "Image height" },
      { 0xBC82, "Width resolution" },
      { 0xBC83, "Height resolution" },
      { 0xBCC0, "Image offset" },
      { 0xBCC1, "Image byte count" },
      { 0xBCC2, "Alpha offset" },
      { 0xBCC3, "Alpha byte count" },
      { 0xBCC4, "Image data discard" },
      { 0xBCC5, "Alpha data discard" },
      { 0xC427, "Oce scanjob desc" },
      { 0xC428, "Oce application selector" },
      { 0xC429, "Oce ID number" },
      { 0xC42A, "Oce Image Logic" },
      { 0xC44F, "Annotations" },
      { 0xC4A5, "Print IM (Image Matching)" },
      { 0xC51B, "Hasselblad Exif" },
      { 0xC573, "Original file name" },
      { 0xC580, "USPTO original content type" },
      { 0xC5E0, "CR2 CFA pattern" },
      { 0xC612, "DNG version" },
      { 0xC613, "DNG backward version" },
      { 0xC614, "Unique camera model" },
      { 0xC615, "Localized camera model" },
      { 0xC616, "CFA plane color" },
      { 0xC617, "CFA layout" },
      { 0xC618, "Linearization table" },
      { 0xC619, "Black level repeat dim" },
      { 0xC61A, "Black level" },
      { 0xC61B, "Black level delta H" },
      { 0xC61C, "Black level delta V" },
      { 0xC61D, "White level" },
      { 0xC61E, "Default scale" },
      { 0xC61F, "Default crop origin" },
      { 0xC620, "Default crop size" },
      { 0xC621, "Color matrix 1" },
      { 0xC622, "Color matrix 2" },
      { 0xC623, "Camera calibration 1" },
      { 0xC624, "Camera calibration 2" },
      { 0xC625, "Reduction matrix 1" },
      { 0xC626, "Reduction matrix 2" },
      { 0xC627, "Analog balance" },
      { 0xC628, "As shot neutral" },
      { 0xC629, "As shot white XY" },
      { 0xC62A, "Baseline exposure" },
      { 0xC62B, "Baseline noise" },
      { 0xC62C, "Baseline sharpness" },
      { 0xC62D, "Bayer green split" },
      { 0xC62E, "Linear response limit" },
      { 0xC62F, "Camera serial number" },
      { 0xC630, "DNG lens info" },
      { 0xC631, "Chroma blur radius" },
      { 0xC632, "Antialias strength" },
      { 0xC633, "Shadow scale" },
      { 0xC634, "DNG private data" },
      { 0xC635, "Maker note safety" },
      { 0xC640, "Raw image segmentation" },
      { 0xC65A, "Calibration illuminant 1" },
      { 0xC65B, "Calibration illuminant 2" },
      { 0xC65C, "Best quality scale" },
      { 0xC65D, "Raw data unique ID" },
      { 0xC660, "Alias layer metadata" },
      { 0xC68B, "Original raw file name" },
      { 0xC68C, "Original raw file data" },
      { 0xC68D, "Active area" },
      { 0xC68E, "Masked areas" },
      { 0xC68F, "As shot ICC profile" },
      { 0xC690, "As shot pre-profile matrix" },
      { 0xC691, "Current ICC profile" },
      { 0xC692, "Current pre-profile matrix" },
      { 0xC6BF, "Colorimetric reference" },
      { 0xC6C5, "S raw type" },
      { 0xC6D2, "Panasonic title" },
      { 0xC6D3, "Panasonic title 2" },
      { 0xC6F3, "Camera calibration sig" },
      { 0xC6F4, "Profile calibration sig" },
      { 0xC6F5, "Profile IFD" },
      { 0xC6F6, "As shot profile name" },
      { 0xC6F7, "Noise reduction applied" },
      { 0xC6F8, "Profile name" },
      { 0xC6F9, "Profile hue sat map dims" },
      { 0xC6FA, "Profile hue sat map data 1" },
      { 0xC6FB, "Profile hue sat map data 2" },
      { 0xC6FC, "Profile tone curve" },
      { 0xC6FD, "Profile embed policy" },
      { 0xC6FE, "Profile copyright" },
      { 0xC714, "Forward matrix 1" },
      { 0xC715, "Forward matrix 2" },
      { 0xC716, "Preview application name" },
      { 0xC717, "Preview application version" },
      { 0xC718, "Preview settings name" },
      { 0xC719, "Preview settings digest" },
      { 0xC71A, "Preview color space" },
      { 0xC71B, "Preview date time" },
      { 0xC71C, "Raw image digest" },
      { 0xC71D, "Original raw file digest" },
      { 0xC71E, "Sub-tile block size" },
      { 0xC71F, "Row interleave factor" },
      { 0xC725, "Profile look table dims" },
      { 0xC726, "Profile look table data" },
      { 0xC740, "Opcode list 1" },
      { 0xC741, "Opcode list 2" },
      { 0xC74E, "Opcode list 3" },
      { 0xC761, "Noise profile" },
      { 0xC763, "Time codes" },
      { 0xC764, "Frame rate" },
      { 0xC772, "T-stop" },
      { 0xC789, "Reel name" },
      { 0xC791, "Original default final size" },
      { 0xC792, "Original best quality size" },
      { 0xC793, "Original default crop size" },
      { 0xC7A1, "Camera label" },
      { 0xC7A3, "Profile hue sat map encoding" },
      { 0xC7A4, "Profile look table encoding" },
      { 0xC7A5, "Baseline exposure offset" },
      { 0xC7A6, "Default black render" },
      { 0xC7A7, "New raw image digest" },
      { 0xC7A8, "Raw to preview gain" },
      { 0xC7AA, "Cache version" },
      { 0xC7B5, "Default user crop" },
      { 0xC7D5, "Nikon NEF info" },
      { 0xC7E9, "Depth format" },
      { 0xC7EA, "Depth near" },
      { 0xC7EB, "Depth far" },
      { 0xC7EC, "Depth units" },
      { 0xC7ED, "Depth measure type" },
      { 0xC7EE, "Enhance params" },
      { 0xCD2D, "Profile gain table map" },
      { 0xCD2E, "Semantic name" },
      { 0xCD30, "Semantic instance ID" },
      { 0xCD31, "Calibration illuminant 3" },
      { 0xCD32, "Camera calibration 3" },
      { 0xCD33, "Color matrix 3" },
      { 0xCD34, "Forward matrix 3" },
      { 0xCD35, "Illuminant data 1" },
      { 0xCD36, "Illuminant data 2" },
      { 0xCD37, "Illuminant data 3" },
      { 0xCD38, "Mask sub-area" },
      { 0xCD39, "Profile hue sat map data 3" },
      { 0xCD3A, "Reduction matrix 3" },
      { 0xCD3B, "RGB tables" },
      { 0xEA1C, "Padding" },
      { 0xEA1D, "Offset schema" }
    };

    /// <summary>
    /// Used for the Exif group, and as the second fallback for non-Exif top-level IFDs. It is keyed
    /// by tag number only.
    /// </summary>
    private static Dictionary<int, string> kLabelsExif = new Dictionary<int, string>
    {
      { 0x829A, "Exposure time" },
      { 0x829D, "F number" },
      { 0x8822, "Exposure program" },
      { 0x8824, "Spectral sensitivity" },
      { 0x8827, "ISO" },
      { 0x882A, "Time zone offset" },
      { 0x882B, "Self timer mode" },
      { 0x8830, "Sensitivity type" },
      { 0x8831, "Standard output sensitivity" },
      { 0x8832, "Recommended exposure index" },
      { 0x8833, "ISO speed" },
      { 0x8834, "ISO speed latitude yyy" },
      { 0x8835, "ISO speed latitude zzz" },
      { 0x885C, "Fax recv params" },
      { 0x885D, "Fax sub-address" },
      { 0x885E, "Fax recv time" },
      { 0x8871, "Fedex EDR" },
      { 0x888A, "Leaf sub-IFD" },
      { 0x9000, "Exif version" },
      { 0x9003, "Date of original" },
      { 0x9004, "Creation date" },
      { 0x9009, "Google Plus upload code" },
      { 0x9010, "UTC time offset" },
      { 0x9011, "Original UTC time offset" },
      { 0x9012, "Digitized UTC time offset" },
      { 0x9101, "Components configuration" },
      { 0x9102, "Compressed bits per pixel" },
      { 0x9201, "Shutter speed" },
      { 0x9202, "Aperture value" },
      { 0x9203, "Brightness value" },
      { 0x9204, "Exposure compensation (bias)" },
      { 0x9205, "Max aperture value" },
      { 0x9206, "Subject distance" },
      { 0x9207, "Metering mode" },
      { 0x9208, "Light source" },
      { 0x9209, "Flash" },
      { 0x920A, "Focal length" },
      { 0x920B, "Flash energy" },
      { 0x920C, "Spatial frequency response" },
      { 0x920D, "Noise" },
      { 0x920E, "Focal plane X resolution" },
      { 0x920F, "Focal plane Y resolution" },
      { 0x9210, "Focal plane resolution unit" },
      { 0x9211, "Image number" },
      { 0x9212, "Security classification" },
      { 0x9213, "Image history" },
      { 0x9214, "Subject area" },
      { 0x9215, "Exposure index" },
      { 0x9216, "TIFF/EP standard ID" },
      { 0x9217, "Sensing method" },
      { 0x923A, "CIP3 data file" },
      { 0x923B, "CIP3 sheet" },
      { 0x923C, "CIP3 side" },
      { 0x923F, "StoNits" },
      { 0x927C, "Maker notes" },
      { 0x9286, "User comment" },
      { 0x9290, "Sub-sec time" },
      { 0x9291, "Sub-sec time original" },
      { 0x9292, "Sub-sec time digitized" },
      { 0x932F, "MS document text" },
      { 0x9330, "MS property set storage" },
      { 0x9331, "MS document text position" },
      { 0x935C, "Image source data" },
      { 0x9400, "Ambient temperature" },
      { 0x9401, "Humidity" },
      { 0x9402, "Pressure" },
      { 0x9403, "Water depth" },
      { 0x9404, "Acceleration" },
      { 0x9405, "Camera elevation angle" },
      { 0x9c9b, "XP title" },
      { 0x9c9c, "XP comment" },
      { 0x9c9d, "XP author" },
      { 0x9c9e, "XP keywords" },
      { 0x9c9f, "XP subject" },
      { 0xA000, "Flashpix version" },
      { 0xA001, "Color space" },
      { 0xA002, "Pixel X dimension" },
      { 0xA003, "Pixel Y dimension" },
      { 0xA004, "Related sound file" },
      { 0xA005, "Interop tags" },
      { 0xA010, "Samsung raw pointers offset" },
      { 0xA011, "Samsung raw pointers length" },
      { 0xA101, "Samsung raw byte order" },
      { 0xA102, "Samsung raw unknown?" },
      { 0xA20B, "Flash energy" },
      { 0xA20C, "Spatial frequency response" },
      { 0xA20D, "Noise" },
      { 0xA20E, "Focal plane X resolution" },
      { 0xA20F, "Focal plane Y resolution" },
      { 0xA210, "Focal plane resolution unit" },
      { 0xA211, "Image number" },
      { 0xA212, "Security classification" },
      { 0xA213, "Image history" },
      { 0xA214, "Subject location" },
      { 0xA215, "Exposure index" },
      { 0xA216, "TIFF/EP standard ID" },
      { 0xA217, "Sensing method" },
      { 0xA300, "File source" },
      { 0xA301, "Scene type" },
      { 0xA302, "CFA pattern" },
      { 0xA401, "Custom rendered" },
      { 0xA402, "Exposure mode" },
      { 0xA403, "White balance" },
      { 0xA404, "Digital zoom ratio" },
      { 0xA405, "Focal length in 35mm format" },
      { 0xA406, "Scene capture type" },
      { 0xA407, "Gain control" },
      { 0xA408, "Contrast" },
      { 0xA409, "Saturation" },
      { 0xA40A, "Sharpness" },
      { 0xA40B, "Device setting description" },
      { 0xA40C, "Subject distance range" },
      { 0xA420, "Unique image ID" },
      { 0xA430, "Owner name" },
      { 0xA431, "Serial number" },
      { 0xA432, "Lens info" },
      { 0xA433, "Lens make" },
      { 0xA434, "Lens model" },
      { 0xA435, "Lens serial number" },
      { 0xA460, "Composite image" },
      { 0xA461, "Composite image count" },
      { 0xA462, "Composite image exposure times" },
      { 0xA500, "Gamma" },
      { 0xFDE8, "Owner name" },
      { 0xFDE9, "Serial number" },
      { 0xFDEA, "Lens" },
      { 0xFE00, "KDC (Kodak) IFD" },
      { 0xFE4C, "Raw file" },
      { 0xFE4D, "Converter" },
      { 0xFE4E, "White balance" },
      { 0xFE51, "Exposure" },
      { 0xFE52, "Shadows" },
      { 0xFE53, "Brightness" },
      { 0xFE54, "Contrast" },
      { 0xFE55, "Saturation" },
      { 0xFE56, "Sharpness" },
      { 0xFE57, "Smoothness" },
      { 0xFE58, "Moire filter" }
    };

    /// <summary>
    /// Used only when the IFD's group is Interop.
    /// </summary>
    private static Dictionary<int, string> kLabelsInterop = new Dictionary<int, string>
    {
      { 0x0001, "Interop index" },
      { 0x0002, "Interop version" },
      { 0x1000, "Related image file format" },
      { 0x1001, "Related image width" },
      { 0x1002, "Related image height" }
    };

    /// <summary>
    /// Used only for the GPS_Info group. Its tag numbers overlap IFD0 keys (0x0B appears in both),
    /// so the group is checked before the top-level fallback.
    /// </summary>
    private static Dictionary<int, string> kLabelsGPS = new Dictionary<int, string>
    {
      { 0x00, "GPS version ID" },
      { 0x01, "Latitude ref" },
      { 0x02, "Latitude" },
      { 0x03, "Longitude ref" },
      { 0x04, "Longitude" },
      { 0x05, "Altitude ref" },
      { 0x06, "Altitude" },
      { 0x07, "Time stamp" },
      { 0x08, "Satellites" },
      { 0x09, "Status" },
      { 0x0A, "Measure mode" },
      { 0x0B, "DOP (Degree of precision)" },
      { 0x0C, "Speed ref" },
      { 0x0D, "Speed" },
      { 0x0E, "Track ref" },
      { 0x0F, "Track" },
      { 0x10, "Img direction ref" },
      { 0x11, "Img direction" },
      { 0x12, "Map datum" },
      { 0x13, "Dest latitude ref" },
      { 0x14, "Dest latitude" },
      { 0x15, "Dest longitude ref" },
      { 0x16, "Dest longitude" },
      { 0x17, "Dest bearing ref" },
      { 0x18, "Dest bearing" },
      { 0x19, "Distance ref" },
      { 0x1A, "Distance" },
      { 0x1B, "Processing method" },
      { 0x1C, "Area information" },
      { 0x1D, "Date stamp" },
      { 0x1E, "Differential" },
      { 0x1F, "H positioning error" }
    };

    //--------------

    private static Dictionary<int, Dictionary<int, string>> kValuesInt = new Dictionary<int, Dictionary<int, string>>()
    {
      { 255, new Dictionary<int, string>() { {1, "Full-resolution image"}, { 2, "Reduced-resolution image"}, { 3, "Single page of multi-page image"} } },
      { 259, new Dictionary<int, string>() { {1, "Uncompressed"}, { 2, "CCITT 1D"}, { 3, "T4/Group 3 fax"}, { 4, "T6/Group 4 fax"}, { 5, "LZW"}, { 6, "JPEG (old-style)"}, { 7, "JPEG"}, { 8, "Adobe deflate"}, { 9, "JBIG B&W"}, { 10, "JBIG color"}, { 99, "JPEG"}, {262 , "Kodak 262"},
                                             { 0x7FFE, "Next"}, { 0x7FFF, "Sony ARW compressed"}, { 0x8001, "Packed RAW"}, { 0x8002, "Samsung SRW compressed"}, { 0x8003, "CCIRLEW"}, { 0x8004, "Samsung SRW compressed 2"}, { 0x8005, "Pack bits"}, { 0x8029, "Thunderscan"},
                                             { 0x8063, "Kodak KDC compressed"}, { 0x807F, "IT8CTPAD: IT8 CT w/padding"}, { 0x8080, "IT8LW: IT8 Linework RLE"}, { 0x8081, "IT8MP: IT8 Monochrome picture"}, { 0x8082, "IT8BL: IT8 Binary line art"}, { 0x808C, "Pixar film"}, { 0x808D, "Pixar log"}, { 0x80B2, "Deflate"},
                                             { 0x80B3, "DCS"}, { 0x80EB, "Aperio JPEG 2000 YCbCr"}, { 0x80ED, "Aperio JPEG 2000 RGB"}, { 0x8765, "JBIG" },{ 0x8774, "SGI log"}, { 0x8775, "SGI log 24"}, { 0x8798, "JPEG 2000"}, { 0x8799, "Nikon NEF compressed"}, { 0x879B, "JBIG2 TIFF FX"}, { 0x879E, "Microsoft document imaging (MDI) binary level codec"}, { 0x879F, "Microsoft document imaging (MDI) progressive transform codec"}, { 0x87A0, "Microsoft document imaging (MDI) vector"}, { 0x8847, "ESRI Lerc"}, { 0x884C, "Lossy JPEG"}, { 0x886D, "LZMA2"}, { 0x886E, "Zstd"}, { 0x886F, "WebP"}, { 0x8875, "PNG"}, { 0x8876, "JPEG XR"}, { 65000, "Kodak DCR compressed"}, { 0xFFFF, "Pentax PEF compressed"} } },
      { 262, new Dictionary<int, string>() { {0, "White is zero"}, { 1, "Black is zero"}, { 2, "RGB"}, { 3, "RGB palette"}, { 4, "Transparency mask"}, { 5, "CMYK"}, { 6, "YCbCr"}, { 8, "CIELab"}, { 9, "ICCLab"}, { 10, "ITULab"}, { 0x8023, "Color filter array (CFA)" }, { 0x804C, "Pixar LogL"}, { 0x804D, "Pixar LogLuv"}, { 0x807C, "Sequential color filter"}, { 0x884C, "Linear raw"}, { 0xC7E9, "Depth map"}, { 0xCD2F, "Semantic mask" } } },
      { 263, new Dictionary<int, string>() { {1, "No dithering or halftoning"}, { 2, "Ordered dither or halftone"}, { 3, "Randomized dither"} } },
      { 266, new Dictionary<int, string>() { {1, "Normal"}, {2, "Reversed"} } },
      { 274, new Dictionary<int, string>() { {0, "Unmodified"}, { 1, "Horizontal (normal)"}, {2, "Mirror horizontal" }, { 3, "Rotate 180 degrees"}, { 4, "Mirror vertical"}, { 5, "Mirror horizontal and rotate counter-clockwise"}, { 6, "Rotate clockwise"}, { 7, "Mirror horizontal and rotate clockwise"}, { 8, "Rotate counter-clockwise"} } },
      { 284, new Dictionary<int, string>() { {1, "Chunky"}, {2, "Planar"} } },
      { 290, new Dictionary<int, string>() { {1, "0.1"}, { 2, "0.01"}, { 3, "0.001"}, { 4, "0.0001"}, { 5, "0.00001"}, { 6, "0.000001"} } },
      { 292, new Dictionary<int, string>() { {1, "2-dimensional encoding"}, { 2, "Uncompressed"}, { 4, "Fill bits added"} } },
      { 293, new Dictionary<int, string>() { {2, "Uncompressed"} } },
      { 296, new Dictionary<int, string>() { {1, "None"}, { 2, "Inch"}, { 3, "CM"} } },
      { 317, new Dictionary<int, string>() { {1, "None"}, { 2, "Horizontal differencing"}, { 3, "Floating point"}, {0x884C, "Horizontal difference X2"}, {0x884D, "Horizontal difference X4"}, {0x884E, "Floating point X2"}, { 0x884F, "Floating point X4"} } },
      { 327, new Dictionary<int, string>() { {0, "Clean"}, { 1, "Regenerated"}, { 2, "Unclean"} } },
      { 332, new Dictionary<int, string>() { {1, "CMYK"}, { 2, "Not CMYK"} } },
      { 338, new Dictionary<int, string>() { {0, "Unspecified"}, { 1, "Associated alpha"}, { 2, "Unassociated alpha"} } },
      { 339, new Dictionary<int, string>() { {1, "Unsigned"}, { 2, "Signed"}, { 3, "Float"}, { 4, "Undefined"}, { 5, "Complex int"}, { 6, "Complex float"} } },
      { 346, new Dictionary<int, string>() { {0, "Not indexed"}, { 1, "Indexed"} } },
      { 351, new Dictionary<int, string>() { {0, "Higher resolution image does not exist"}, { 1, "Higher resolution image exists"} } },
      { 401, new Dictionary<int, string>() { {0, "Unspecified"}, { 1, "Group 3 FAX"} } },
      { 402, new Dictionary<int, string>() { {0, "Unknown"}, { 1, "Minimal B&W lossless, S"}, { 2, "Extended B&W lossless, F"}, { 3, "Lossless JBIG B&W, J"}, { 4, "Lossy color and grayscale, C"}, { 5, "Lossless color and grayscale, L"}, { 6, "Mixed raster content, M"}, { 7, "Profile T"}, { 0xFF, "Multi Profiles"} } },
      { 403, new Dictionary<int, string>() { {1, "Unspecified compression"}, { 2, "Modified Huffman"}, { 4, "Modified Read"}, { 8, "Modified MR"}, { 16, "JBIG"}, { 32, "Baseline JPEG"}, { 64, "JBIG color"} } },
      { 512, new Dictionary<int, string>() { {1, "Baseline"}, { 14, "Lossless"} } },
      { 530, new Dictionary<int, string>() { {257, "YCbCr4:4:4 (1 1)"}, { 258, "YCbCr4:4:0 (1 2)"}, { 260, "YCbCr4:4:1 (1 4)"}, { 513, "YCbCr4:2:2 (2 1)"}, { 514, "YCbCr4:2:0 (2 2)"}, { 516, "YCbCr4:2:1 (2 4)"}, { 1025, "YCbCr4:1:1 (4 1)"}, { 1026, "YCbCr4:1:0 (4 2)"} } },
      { 531, new Dictionary<int, string>() { {1, "Centered"}, { 2, "Co-sited"} } },
      { 34850, new Dictionary<int, string>() { {0, "Not Defined"}, { 1, "Manual"}, { 2, "Program AE"}, { 3, "Aperture-priority AE"}, { 4, "Shutter speed priority AE"}, { 5, "Creative (slow speed)"}, { 6, "Action (high speed)"}, { 7, "Portrait"}, { 8, "Landscape"}, { 9, "Bulb"} } },
      { 37383, new Dictionary<int, string>() { {0, "Unknown"}, { 1, "Average"}, { 2, "Center-weighted average"}, { 3, "Spot"}, { 4, "Multi-spot"}, { 5, "Multi-segment"}, { 6, "Partial"}, { 255, "Other"} } },
      { 37384, new Dictionary<int, string>() { {0, "Unknown"}, { 1, "Daylight"}, { 2, "Fluorescent"}, { 3, "Tungsten (incandescent)"}, { 4, "Flash"}, { 9, "Fine weather"}, { 10, "Cloudy"}, { 11, "Shade"}, { 12, "Daylight fluorescent"}, { 13, "Day white fluorescent"}, { 14, "Cool white fluorescent"}, { 15, "White fluorescent"}, { 16, "Warm white fluorescent"}, { 17, "Standard light A"}, { 18, "Standard light B"}, { 19, "Standard light C"}, { 20, "D55"}, { 21, "D65"}, { 22, "D75"}, { 23, "D50"}, { 24, "ISO studio tungsten"}, { 255, "Other"} } },
      { 37385, new Dictionary<int, string>() { {0, "No Flash"}, { 1, "Fired"}, { 5, "Fired, Return not detected"}, { 7, "Fired, Return detected"}, { 8, "On, Did not fire"}, { 9, "On, Fired"}, { 13, "On, Return not detected"}, { 15, "On, Return detected"}, { 16, "Off, Did not fire"}, { 20, "Off, Did not fire, Return not detected"}, { 24, "Auto, Did not fire"}, { 25, "Auto, Fired"}, { 29, "Auto, Fired, Return not detected"}, { 31, "Auto, Fired, Return detected"}, { 32, "No flash function"}, { 48, "Off, No flash function"}, { 65, "Fired, Red-eye reduction"}, { 69, "Fired, Red-eye reduction, Return not detected"}, { 71, "Fired, Red-eye reduction, Return detected"}, { 73, "On, Red-eye reduction"}, { 77, "On, Red-eye reduction, Return not detected"}, { 79, "On, Red-eye reduction, Return detected"}, { 80, "Off, Red-eye reduction"}, { 88, "Auto, Did not fire, Red-eye reduction"}, { 89, "Auto, Fired, Red-eye reduction"}, { 93, "Auto, Fired, Red-eye reduction, Return not detected"}, { 95, "Auto, Fired, Red-eye reduction, Return detected"} } },
      { 37392, new Dictionary<int, string>() { {1, "None"}, { 2, "Inch"}, { 3, "CM"}, { 4, "MM"}, { 5, "UM"} } },
      { 40961, new Dictionary<int, string>() { {1, "sRGB"}, { 2, "Adobe RGB"}, { 0xFFFD, "Wide gamut RGB"}, { 0xFFFE, "ICC profile"}, { 0xFFFF, "Uncalibrated"} } },
      { 41488, new Dictionary<int, string>() { {1, "None"}, { 2, "Inch"}, { 3, "CM"}, { 4, "MM"}, { 5, "UM"} } },
      { 41728, new Dictionary<int, string>() { {1, "Film scanner"}, { 2, "Reflection print scanner"}, { 3, "Digital camera"}, { 0x3000000, "Sigma digital camera"} } },
      { 41729, new Dictionary<int, string>() { {1, "Directly photographed"} } },
      { 41985, new Dictionary<int, string>() { {0, "Normal"}, { 1, "Custom"}, { 2, "HDR (no original saved)"}, { 3, "HDR (original saved)"}, { 4, "Original (for HDR)"}, { 6, "Panorama"}, { 7, "Portrait HDR"}, { 8, "Portrait"} } },
      { 41986, new Dictionary<int, string>() { {0, "Auto"}, { 1, "Manual"}, { 2, "Auto bracket"} } },
      { 41987, new Dictionary<int, string>() { {0, "Auto"}, { 1, "Manual"} } },
      { 41990, new Dictionary<int, string>() { {0, "Standard"}, { 1, "Landscape"}, { 2, "Portrait"}, { 3, "Night"}, { 4, "Other"} } },
      { 41991, new Dictionary<int, string>() { {0, "None"}, { 1, "Low gain up"}, { 2, "High gain up"}, { 3, "Low gain down"}, { 4, "High gain down"} } },
      { 41992, new Dictionary<int, string>() { {0, "Normal"}, { 1, "Low"}, { 2, "High"} } },
      { 41993, new Dictionary<int, string>() { {0, "Normal"}, { 1, "Low"}, { 2, "High"} } },
      { 41994, new Dictionary<int, string>() { {0, "Normal"}, { 1, "Soft"}, { 2, "Hard"} } },
      { 41996, new Dictionary<int, string>() { {0, "Unknown"}, { 1, "Macro"}, { 2, "Close"}, { 3, "Distant"} } },
      { 0x05, new Dictionary<int, string>() { { 0, "Above sea level" }, { 1, "Below sea level"} } },
      { 0x1E, new Dictionary<int, string>() { { 0, "No correction" }, { 1, "Differential corrected"} } },
      { 0x7000, new Dictionary<int, string>() { { 0, "Sony uncompressed 14-bit RAW" }, { 1, "Sony uncompressed 12-bit RAW" }, { 2, "Sony compressed RAW" }, { 3, "Sony lossless compressed RAW" }, { 4, "Sony lossless compressed RAW 2" } } },
      { 0x7031, new Dictionary<int, string>() { { 0x100, "Off" }, { 0x101, "Auto" }, { 0x110, "Auto (ILCE-1)" }, { 0x1FF, "No correction params available" } } },
      { 0x7034, new Dictionary<int, string>() { { 0, "Off" }, { 1, "Auto" }, { 0xFF, "No correction params available" } } },
      { 0x7036, new Dictionary<int, string>() { { 0, "Off" }, { 1, "Auto" }, { 17, "Auto fixed by lens" }, { 0xFF, "No correction params available" } } },
      { 0x84E3, new Dictionary<int, string>() { { 0, "Byte" }, { 1, "Word" }, { 2, "Long word" }, { 9, "Sector" }, { 10, "Long sector" } } },
      { 0x84E7, new Dictionary<int, string>() { { 0, "Unspecified image color" }, { 1, "Specified image color" } } },
      { 0x84E8, new Dictionary<int, string>() { { 0, "Unspecified image color" }, { 1, "Specified image color" } } },
      { 0x877F, new Dictionary<int, string>() { { 1, "Resolution/Image width" }, { 2, "N layer profile M" }, { 4, "Shared data" }, { 8, "B&W JBIG2" }, { 16, "JBIG2 profile M" } } },
      { 0x8780, new Dictionary<int, string>() { { 1, "Profile S" }, { 2, "Profile F" }, { 4, "Profile J" }, { 8, "Profile C" }, { 0x10, "Profile L" }, { 0x20, "Profile M" }, { 0x40, "Profile T" }, { 0x80, "Resolution/Image width" }, { 0x100, "N layer profile M" }, { 0x200, "Shared data" }, { 0x400, "JBIG2 profile M" } } },
      { 0x8830, new Dictionary<int, string>() { { 0, "Unknown" }, { 1, "Standard output sensitivity" }, { 2, "Recommended exposure index" }, { 3, "ISO speed" }, { 4, "Standard output sensitivity and recommended exposure index" }, { 5, "Standard output sensitivity and ISO speed" }, { 6, "Recommended exposure index and ISO speed" }, { 7, "Standard output sensitivity, recommended exposure index and ISO speed" } } },
      { 0x9101, new Dictionary<int, string>() { { 0, "-" }, { 1, "Y" }, { 2, "Cb" }, { 3, "Cr" }, { 4, "R" }, { 5, "G" }, { 6, "B" } } },
      { 0x9217, new Dictionary<int, string>() { { 1, "Monochrome area" }, { 2, "One-chip color area" }, { 3, "Two-chip color area" }, { 4, "Three-chip color area" }, { 5, "Color sequential area" }, { 6, "Monochrome linear" }, { 7, "Trilinear" }, { 8, "Color sequential linear" } } },
      { 0xA217, new Dictionary<int, string>() { { 1, "Monochrome area" }, { 2, "One-chip color area" }, { 3, "Two-chip color area" }, { 4, "Three-chip color area" }, { 5, "Color sequential area" }, { 6, "Monochrome linear" }, { 7, "Trilinear" }, { 8, "Color sequential linear" } } },
      { 0xA460, new Dictionary<int, string>() { { 0, "Unknown" }, { 1, "Not a composite image" }, { 2, "General composite image" }, { 3, "Composite image captured while shooting" } } },
      { 0xBC01, new Dictionary<int, string>() { { 5, "Black & white" }, { 8, "8-bit gray" }, { 9, "16-bit BGR555" }, { 10, "16-bit BGR565" }, { 11, "16-bit gray" }, { 12, "24-bit BGR" }, { 13, "24-bit RGB" }, { 14, "32-bit BGR" }, { 15, "32-bit BGRA" }, { 16, "32-bit PBGRA" }, { 17, "32-bit gray float" }, { 18, "48-bit RGB fixed point" }, { 19, "32-bit BGR101010" }, { 21, "48-bit RGB" }, { 22, "64-bit RGBA" }, { 23, "64-bit PRGBA" }, { 24, "96-bit RGB fixed point" }, { 25, "128-bit RGBA float" }, { 26, "128-bit PRGBA float" }, { 27, "128-bit RGB float" }, { 28, "32-bit CMYK" }, { 29, "64-bit RGBA fixed point" }, { 30, "128-bit RGBA fixed point" }, { 31, "64-bit CMYK" }, { 32, "24-bit 3 channels" }, { 33, "32-bit 4 channels" }, { 34, "40-bit 5 channels" }, { 35, "48-bit 6 channels" }, { 36, "56-bit 7 channels" }, { 37, "64-bit 8 channels" }, { 38, "48-bit 3 channels" }, { 39, "64-bit 4 channels" }, { 40, "80-bit 5 channels" }, { 41, "96-bit 6 channels" }, { 42, "112-bit 7 channels" }, { 43, "128-bit 8 channels" }, { 44, "40-bit CMYK alpha" }, { 45, "80-bit CMYK alpha" }, { 46, "32-bit 3 channels alpha" }, { 47, "40-bit 4 channels alpha" }, { 48, "48-bit 5 channels alpha" }, { 49, "56-bit 6 channels alpha" }, { 50, "64-bit 7 channels alpha" }, { 51, "72-bit 8 channels alpha" }, { 52, "64-bit 3 channels alpha" }, { 53, "80-bit 4 channels alpha" }, { 54, "96-bit 5 channels alpha" }, { 55, "112-bit 6 channels alpha" }, { 56, "128-bit 7 channels alpha" }, { 57, "144-bit 8 channels alpha" }, { 58, "64-bit RGBA half" }, { 59, "48-bit RGB half" }, { 61, "32-bit RGBE" }, { 62, "16-bit Gray half" }, { 63, "32-bit Gray fixed point" } } },
      { 0xBC02, new Dictionary<int, string>() { { 0, "Horizontal (normal)" }, { 1, "Mirror vertical" }, { 2, "Mirror horizontal" }, { 3, "Rotate 180 degrees" }, { 4, "Rotate clockwise" }, { 5, "Mirror horizontal and rotate clockwise" }, { 6, "Mirror horizontal and rotate counter-clockwise" }, { 7, "Rotate counter-clockwise" } } },
      { 0xBC03, new Dictionary<int, string>() { { 0, "No" }, { 1, "Yes" } } },
      { 0xBCC4, new Dictionary<int, string>() { { 0, "Full resolution" }, { 1, "Flexbits discarded" }, { 2, "HighPass frequency data discarded" }, { 3, "Highpass and lowPass frequency data discarded" } } },
      { 0xBCC5, new Dictionary<int, string>() { { 0, "Full resolution" }, { 1, "Flexbits discarded" }, { 2, "HighPass frequency data discarded" }, { 3, "Highpass and lowPass frequency data discarded" } } },
      { 0xC580, new Dictionary<int, string>() { { 0, "Text or drawing" }, { 1, "Grayscale" }, { 2, "Color" } } },
      { 0xA302, new Dictionary<int, string>() { { 0, "Red" }, { 1, "Green" }, { 2, "Blue" }, { 3, "Cyan" }, { 4, "Magenta" }, { 5, "Yellow" }, { 6, "White" } } },
      { 0x828E, new Dictionary<int, string>() { { 0, "Red" }, { 1, "Green" }, { 2, "Blue" }, { 3, "Cyan" }, { 4, "Magenta" }, { 5, "Yellow" }, { 6, "White" } } },
      { 0xC616, new Dictionary<int, string>() { { 0, "Red" }, { 1, "Green" }, { 2, "Blue" }, { 3, "Cyan" }, { 4, "Magenta" }, { 5, "Yellow" }, { 6, "White" } } },
      { 0xC5E0, new Dictionary<int, string>() { { 1, "[Red,Green] [Green,Blue]" }, { 2, "[Blue,Green] [Green,Red]" }, { 3, "[Green,Blue] [Red,Green]" }, { 4, "[Green,Red] [Blue,Green]" } } },
      { 0xC617, new Dictionary<int, string>() { { 1, "Rectangular" }, { 2, "Even columns offset down 1/2 row" }, { 3, "Even columns offset up 1/2 row" }, { 4, "Even rows offset right 1/2 column" }, { 5, "Even rows offset left 1/2 column" }, { 6, "Even rows offset up by 1/2 row, even columns offset left by 1/2 column" }, { 7, "Even rows offset up by 1/2 row, even columns offset right by 1/2 column" }, { 8, "Even rows offset down by 1/2 row, even columns offset left by 1/2 column" }, { 9, "Even rows offset down by 1/2 row, even columns offset right by 1/2 column" } } },
      { 0xC635, new Dictionary<int, string>() { { 0, "Unsafe" }, { 1, "Safe" } } },
      { 0xC65A, new Dictionary<int, string>() { { 0, "Unknown" }, { 1, "Daylight" }, { 2, "Fluorescent" }, { 3, "Tungsten (incandescent)" }, { 4, "Flash" }, { 9, "Fine weather" }, { 10, "Cloudy" }, { 11, "Shade" }, { 12, "Daylight fluorescent" }, { 13, "Day white fluorescent" }, { 14, "Cool white fluorescent" }, { 15, "White fluorescent" }, { 16, "Warm white fluorescent" }, { 17, "Standard light A" }, { 18, "Standard light B" }, { 19, "Standard light C" }, { 20, "D55" }, { 21, "D65" }, { 22, "D75" }, { 23, "D50" }, { 24, "ISO studio tungsten" }, { 255, "Other" } } },
      { 0xC65B, new Dictionary<int, string>() { { 0, "Unknown" }, { 1, "Daylight" }, { 2, "Fluorescent" }, { 3, "Tungsten (incandescent)" }, { 4, "Flash" }, { 9, "Fine weather" }, { 10, "Cloudy" }, { 11, "Shade" }, { 12, "Daylight fluorescent" }, { 13, "Day white fluorescent" }, { 14, "Cool white fluorescent" }, { 15, "White fluorescent" }, { 16, "Warm white fluorescent" }, { 17, "Standard light A" }, { 18, "Standard light B" }, { 19, "Standard light C" }, { 20, "D55" }, { 21, "D65" }, { 22, "D75" }, { 23, "D50" }, { 24, "ISO studio tungsten" }, { 255, "Other" } } },
      { 0xC6FD, new Dictionary<int, string>() { { 0, "Allow copying" }, { 1, "Embed if used" }, { 2, "Never embed" }, { 3, "No restrictions" } } },
      { 0xC71A, new Dictionary<int, string>() { { 0, "Unknown" }, { 1, "Gray gamma 2.2" }, { 2, "sRGB" }, { 3, "Adobe RGB" }, { 4, "ProPhoto RGB" } } },
      { 0xC740, new Dictionary<int, string>() { { 1, "WarpRectilinear" }, { 2, "WarpFisheye" }, { 3, "FixVignetteRadial" }, { 4, "FixBadPixelsConstant" }, { 5, "FixBadPixelsList" }, { 6, "TrimBounds" }, { 7, "MapTable" }, { 8, "MapPolynomial" }, { 9, "GainMap" }, { 10, "DeltaPerRow" }, { 11, "DeltaPerColumn" }, { 12, "ScalePerRow" }, { 13, "ScalePerColumn" }, { 14, "WarpRectilinear2" } } },
      { 0xC741, new Dictionary<int, string>() { { 1, "WarpRectilinear" }, { 2, "WarpFisheye" }, { 3, "FixVignetteRadial" }, { 4, "FixBadPixelsConstant" }, { 5, "FixBadPixelsList" }, { 6, "TrimBounds" }, { 7, "MapTable" }, { 8, "MapPolynomial" }, { 9, "GainMap" }, { 10, "DeltaPerRow" }, { 11, "DeltaPerColumn" }, { 12, "ScalePerRow" }, { 13, "ScalePerColumn" }, { 14, "WarpRectilinear2" } } },
      { 0xC74E, new Dictionary<int, string>() { { 1, "WarpRectilinear" }, { 2, "WarpFisheye" }, { 3, "FixVignetteRadial" }, { 4, "FixBadPixelsConstant" }, { 5, "FixBadPixelsList" }, { 6, "TrimBounds" }, { 7, "MapTable" }, { 8, "MapPolynomial" }, { 9, "GainMap" }, { 10, "DeltaPerRow" }, { 11, "DeltaPerColumn" }, { 12, "ScalePerRow" }, { 13, "ScalePerColumn" }, { 14, "WarpRectilinear2" } } },
      { 0xC7A3, new Dictionary<int, string>() { { 0, "Linear" }, { 1, "sRGB" } } },
      { 0xC7A4, new Dictionary<int, string>() { { 0, "Linear" }, { 1, "sRGB" } } },
      { 0xC7A6, new Dictionary<int, string>() { { 0, "Auto" }, { 1, "None" } } },
      { 0xC7E9, new Dictionary<int, string>() { { 0, "Unknown" }, { 1, "Linear" }, { 2, "Inverse" } } },
      { 0xC7EC, new Dictionary<int, string>() { { 0, "Unknown" }, { 1, "Meters" } } },
      { 0xC7ED, new Dictionary<int, string>() { { 0, "Unknown" }, { 1, "Optical axis" }, { 2, "Optical ray" } } },
      { 0xCD31, new Dictionary<int, string>() { { 0, "Unknown" }, { 1, "Daylight" }, { 2, "Fluorescent" }, { 3, "Tungsten (incandescent)" }, { 4, "Flash" }, { 9, "Fine weather" },
          { 10, "Cloudy" }, { 11, "Shade" }, { 12, "Daylight fluorescent" }, { 13, "Day white fluorescent" }, { 14, "Cool white fluorescent" },
          { 15, "White fluorescent" }, { 16, "Warm white fluorescent" }, { 17, "Standard light A" }, { 18, "Standard light B" }, { 19, "Standard light C" }, { 20, "D55" }, { 21, "D65" }, { 22, "D75" }, { 23, "D50" }, { 24, "ISO studio tungsten" }, { 255, "Other" } } }
    };

    /// <summary>
    /// Names for unsigned values, used for top-level tags before kValuesInt. It needs uint keys so
    /// entries such as 0x10001 and 0xFFFFFFFF stay exact.
    /// </summary>
    private static Dictionary<int, Dictionary<uint, string>> kValuesUInt = new Dictionary<int, Dictionary<uint, string>>()
    {
      { 254, new Dictionary<uint, string>() { {0, "Full-resolution image"}, { 1, "Reduced-resolution image"}, { 2, "Single page of multi-page image"}, {3, "Single page of multi-page reduced-resolution image"}, { 4, "Transparency mask"}, { 5, "Transparency mask of reduced-resolution image"}, { 6, "Transparency mask of multi-page image"}, { 7, "Transparency mask of reduced-resolution multi-page image"}, { 8, "Depth map"}, { 9, "Depth map of reduced-resolution image"},
      {16, "Enhanced image data"}, { 0x10001, "Alternate reduced-resolution image"}, { 0x10004, "Semantic mask"}, { 0xFFFFFFFF, "invalid"} } }
    };

    /// <summary>
    /// Maps whole ASCII values to text, only for top-level tags whose data format is ascii. A value
    /// must match the string from getValueAscii exactly, including letter case.
    /// </summary>
    private static Dictionary<int, Dictionary<string, string>> kValuesString = new Dictionary<int, Dictionary<string, string>>()
    {
      { 0x0001, new Dictionary<string, string>() { { "R03", "R03 - DCF option file (Adobe RGB)" }, { "R98", "R98 - DCF basic file (sRGB)" }, { "THM", "THM - DCF thumbnail file" }, { "N", "North" }, { "S", "South" }} },
      { 0x0003, new Dictionary<string, string>() { { "E", "East" }, { "W", "West" }} },
      { 0x0009, new Dictionary<string, string>() { { "A", "Measurement active" }, { "V", "Measurement void" }} },
      { 0x000A, new Dictionary<string, string>() { { "2", "2-dimensional measurement" }, {"3", "3-dimensional measurement"} } },
      { 0x000C, new Dictionary<string, string>() { { "K", "Km/h" }, { "M", "Mph" }, { "N", "Knots" } } },
      { 0x000E, new Dictionary<string, string>() { { "M", "Magnetic north" }, { "T", "True north" } } },
      { 0x0010, new Dictionary<string, string>() { { "M", "Magnetic north" }, { "T", "True north" } } },
      { 0x0013, new Dictionary<string, string>() { { "N", "North" }, { "S", "South" } } },
      { 0x0015, new Dictionary<string, string>() { { "E", "East" }, { "W", "West" } } },
      { 0x0017, new Dictionary<string, string>() { { "M", "Magnetic north" }, { "T", "True north" } } },
      { 0x0019, new Dictionary<string, string>() { { "K", "Km/h" }, { "M", "Mph" }, { "N", "Knots" } } },
      { 0x9212, new Dictionary<string, string>() { { "C", "Confidential" }, { "R", "Restricted" }, { "S", "Secret" }, { "T", "Top secret" }, { "U", "Unclassified" }, } },
      { 0xA212, new Dictionary<string, string>() { { "C", "Confidential" }, { "R", "Restricted" }, { "S", "Secret" }, { "T", "Top secret" }, { "U", "Unclassified" }, } }
    };
  }
}
