/*
 * Turns Ricoh maker-note tags and Ricoh subdirectory tags into readable labels, values and
 * multi-line descriptions. Each public method branches on the owner group. RicohSubdir tags use
 * their own tables, and three of them have byte-level decoders for face, firmware and serial
 * blocks. MakerRicoh tags from models whose name ends in "HZ15" or "XG-1" use only a two-entry
 * label table. For other models, tags 0x1001 to 0x1003 get bit 16 set when the lowercase model
 * name contains "gr " or ends in "gr" without containing "digital", so one tag number selects a
 * different entry in kLabelsRicoh and kValuesRicoh. The void customDescription writes the Image
 * info block to an output file, which descImageInfo decodes byte by byte.
 */
using System.Collections.Generic;
using System.Text;

using Rendering.Platform;

namespace Tools.Metadata
{
  public static class MetaRicoh
  {
    /// <summary>
    /// Scans at most maxLength bytes from startIndex for a zero byte and decodes only the bytes
    /// before it as ASCII. A 12-byte field holding "ABC" followed by zeros gives "ABC", and a field
    /// with no zero gives all maxLength bytes. Callers check the tag's data length first, so the
    /// scan stays inside that length.
    /// </summary>
    private static string getString(MyExifTag theTag, int startIndex, int maxLength)
    {
      int length = 0;
      while (length < maxLength && theTag.rawData[startIndex + length] != 0)
        length++;

      return Encoding.ASCII.GetString(theTag.rawData, startIndex, length);
    }

    /// <summary>
    /// Reads the Image info tag's raw bytes as fields at fixed offsets and builds one text line per
    /// field shown. Flag bit 0x100 shows offsets named in kLabelsImageInfo. Flag bit 0x200 shows
    /// unnamed offsets, labelled as the offset followed by "&lt;unknown&gt;". styleTagLabel and
    /// styleTagNormal wrap each label.
    /// </summary>
    private static string descImageInfo(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
    {
      bool value = (flags & 0x100) != 0;
      bool label = (flags & 0x200) != 0;

      string desc = "";

      // Total byte count of the tag's data, which bounds the walk over offsets.
      int dataLength = theTag.numComponents * theTag.bytesPerComponent;
      for (int pos = 0; pos < dataLength;)
      {
        bool found = kLabelsImageInfo.ContainsKey(pos);

        int byteCount;
        // The field width depends only on the offset. Offsets 0, 2, 28 and 30 take two bytes,
        // offset 6 takes seven, and every other offset takes one. pos advances by that width, so
        // offsets 4 and 5 are single bytes and the next field after the date starts at 13.
        switch (pos)
        {
          case 0:
          case 2:
          case 28: // uncertain
          case 30: // uncertain
            byteCount = 2;
            break;

          case 6: // Date
            byteCount = 7;
            break;

          default:
            byteCount = 1;
            break;
        }

        // A field is printed if it is named and the value flag is set, or if it is unnamed and the
        // label flag is set; otherwise it is skipped but still advances pos.
        if ((found && value) || (!found && label))
        {
          int tagValue;
          // Two-byte fields are big-endian: bytes 0x01 0x40 give 320. The seven-byte date also
          // sets tagValue from its first byte, but that value is not printed.
          if (byteCount == 2)
            tagValue = theTag.rawData[pos] << 8 | theTag.rawData[pos + 1];
          else
            tagValue = theTag.rawData[pos];

          if (found)
            desc += styleTagLabel + kLabelsImageInfo[pos] + ":" + styleTagNormal + " ";
          else
            desc += styleTagLabel + pos.ToString() + " <unknown>:" + styleTagNormal + " ";

          // The seven-byte field is printed as two hex digits per byte, with separators after
          // bytes 1, 2, 3, 4 and 5. Bytes 12 34 56 78 9A BC DE print as "1234-56-78 9A:BC:DE".
          if (byteCount > 4)
            for (int i = 0; i < byteCount; i++)
            {
              desc += theTag.rawData[pos + i].ToString("X2");

              if (i == 1 || i == 2)
                desc += '-';
              else if (i == 3)
                desc += ' ';
              else if (i == 4 || i == 5)
                desc += ':';
            }
          else if (found && kValuesImageInfo.ContainsKey(pos) && kValuesImageInfo[pos].ContainsKey(tagValue))
            desc += kValuesImageInfo[pos][tagValue];
          else
            desc += tagValue.ToString();

          // Every printed field ends with a newline, including the last one.
          desc += '\n';
        }

        pos += byteCount;
      }

      // With an empty styleTagNormal, treated here as plain-text output, the final newline is
      // removed. Styled output keeps it.
      if (styleTagNormal.Length == 0 && desc.EndsWith("\n"))
        return desc.Substring(0, desc.Length - 1);
      return desc;
    }

    /// <summary>
    /// Subdirectory tags resolve through kLabelsRicohSubdir. Maker-note tags from HZ15 or XG-1
    /// models resolve only through kLabelsRicoh2 and return null otherwise, even if kLabelsRicoh
    /// has that number.
    /// </summary>
    public static string labelToString(MyExifTag theTag)
    {
      // Ricoh subdir
      if (theTag.owner.exifGroup == MyExifGroup.RicohSubdir && kLabelsRicohSubdir.ContainsKey(theTag.exifTag))
        return kLabelsRicohSubdir[theTag.exifTag];

      // Ricoh maker note
      if (theTag.owner.exifGroup == MyExifGroup.MakerRicoh)
      {
        // HZ15 & XG-1
        if (theTag.owner.cameraModel.EndsWith("HZ15") || theTag.owner.cameraModel.EndsWith("XG-1"))
        {
          if (kLabelsRicoh2.ContainsKey(theTag.exifTag))
            return kLabelsRicoh2[theTag.exifTag];
          return null;
        }

        int tagIndex = theTag.exifTag;
        switch (tagIndex)
        {
          case 0x1001: // model type
          case 0x1002: // firmware version
          case 0x1003: // serial number
            // For example, model "Ricoh GR" lowercases to "ricoh gr", which ends in "gr", so tag
            // 0x1002 becomes 0x11002 and reads "Drive mode". "GR Digital III" contains "digital",
            // so it stays 0x1002, which has no entry, and the result is null. The same remapping
            // is repeated in valueToString and both customDescription overloads, so a change must
            // be applied to all four.
            string modelNameLC = theTag.owner.cameraModel.ToLower();
            if (modelNameLC.Contains("gr ") || modelNameLC.EndsWith("gr"))
              if (!modelNameLC.Contains("digital"))
                tagIndex |= 0x10000;
            break;
        }

        if (kLabelsRicoh.ContainsKey(tagIndex))
          return kLabelsRicoh[tagIndex];
      }

      return null;
    }

    /// <summary>
    /// Subdirectory tags return table text, "&lt;n&gt; &lt;unknown&gt;" or null, and never reach
    /// the maker-note tables.
    /// </summary>
    public static string valueToString(MyExifTag theTag, int index)
    {
      // Ricoh subdir
      if (theTag.owner.exifGroup == MyExifGroup.RicohSubdir)
      {
        if (kValuesRicohSubdir.ContainsKey(theTag.exifTag))
        {
          int value = theTag.getValueAsInt32(index);
          if (kValuesRicohSubdir[theTag.exifTag].ContainsKey(value))
            return kValuesRicohSubdir[theTag.exifTag][value];
          return value.ToString() + " <unknown>";
        }
        return null;
      }

      if (theTag.owner.exifGroup != MyExifGroup.MakerRicoh)
        return null;

      // HZ15 & XG-1
      if (theTag.owner.cameraModel.EndsWith("HZ15") || theTag.owner.cameraModel.EndsWith("XG-1"))
        return null;

      // Ricoh maker note
      int tagIndex = theTag.exifTag;
      // This is the same GR remapping as in labelToString, so labels and values refer to the same
      // table key.
      switch (tagIndex)
      {
        case 0x1001: // model type
        case 0x1002: // firmware version
        case 0x1003: // serial number
          string modelNameLC = theTag.owner.cameraModel.ToLower();
          if (modelNameLC.Contains("gr ") || modelNameLC.EndsWith("gr"))
            if (!modelNameLC.Contains("digital"))
              tagIndex |= 0x10000;
          break;
      }

      if (kValuesRicoh.ContainsKey(tagIndex))
      {
        int value = theTag.getValueAsInt32(index);
        if (kValuesRicoh[tagIndex].ContainsKey(value))
          return kValuesRicoh[tagIndex][value];

        // For manual flash output, an unlisted value is formatted by the tag's own valueToString
        // rather than as the integer from getValueAsInt32.
        if (tagIndex == 0x100c)
          return theTag.valueToString(index, false) + " <unknown>";
        return value.ToString() + " <unknown>";
      }

      return null;
    }

    /// <summary>
    /// Returns a single description string or null. In the subdirectory, only face info (0x1A),
    /// firmware info (0x29) and serial info (0x2C) are decoded, and each needs a minimum data
    /// length.
    /// </summary>
    public static string customDescription(MyExifTag theTag)
    {
      // Ricoh subdir
      if (theTag.owner.exifGroup == MyExifGroup.RicohSubdir)
      {
        int dataLength = theTag.bytesPerComponent * theTag.numComponents;

        // The face block begins at offset 180. Byte 181 holds the face count, bytes 182 to 185
        // hold two big-endian 16-bit frame-size values, and face records start at 188, 12 bytes
        // each. At least 182 bytes are needed so that index 181 exists.
        if (theTag.exifTag == 0x1A && dataLength >= (180 + 2))
        {
          int faceCount = theTag.rawData[180 + 1];
          string facesDesc = "Faces detected: ";
          facesDesc += faceCount.ToString();

          // The frame size and face records are added only when 186 bytes are present, so that
          // index 185 exists.
          if (dataLength >= (180 + 2 + 4))
          {
            facesDesc += '\n';
            int value = theTag.rawData[180 + 2] << 8 | theTag.rawData[180 + 3];
            facesDesc += "Face detect frame size: ";
            facesDesc += value.ToString();
            value = theTag.rawData[180 + 4] << 8 | theTag.rawData[180 + 5];
            facesDesc += " ";
            facesDesc += value.ToString();

            // Shows at most 8 faces, and only as many as fit in the data. With a count of 3 and
            // 200 bytes, the face at 188 needs 200 bytes and is shown, while the next face at 200
            // needs 212, so the loop stops after one face.
            for (int face = 0, pos = 180 + 8; face < faceCount && face < 8 && dataLength >= (pos + 12); face++, pos += 12)
            {
              facesDesc += '\n';
              facesDesc += "Face " + (face + 1).ToString() + " position:";
              for (int facePos = 0; facePos < 6; facePos++)
              {
                int p = pos + facePos * 2;
                value = theTag.rawData[p] << 8 | theTag.rawData[p + 1];
                // Each record prints six big-endian 16-bit values, with a semicolon before the
                // fifth, for example "Face 1 position: 10 20 30 40; 50 60".
                facesDesc += (facePos == 4 ? "; " : " ") + value.ToString();
              }
            }
          }

          return facesDesc;
        }

        // Holds two 12-byte zero-terminated ASCII fields. The second is added only when 24 bytes
        // are present.
        if (theTag.exifTag == 0x29 && dataLength >= 12)
        {
          string firmware = "Firmware revision: ";
          firmware += getString(theTag, 0, 12);

          if (dataLength >= 12 * 2)
          {
            firmware += '\n';
            firmware += "Firmware revision 2: ";
            firmware += getString(theTag, 12, 12);
          }

          return firmware;
        }

        // Holds four 16-byte text fields at offsets 0, 16, 32 and 48, each added only when the
        // data reaches its end. A 40-byte tag shows only body firmware and body serial number.
        if (theTag.exifTag == 0x2C && dataLength >= 16)
        {
          string serial = "Body firmware: ";
          serial += getString(theTag, 0, 16);

          if (dataLength >= 16 * 2)
          {
            serial += '\n';
            serial += "Body serial number: ";
            serial += getString(theTag, 16, 16);
          }

          if (dataLength >= 16 * 3)
          {
            serial += '\n';
            serial += "Lens firmware: ";
            serial += getString(theTag, 32, 16);
          }

          if (dataLength >= 16 * 4)
          {
            serial += '\n';
            serial += "Lens serial number: ";
            serial += getString(theTag, 48, 16);
          }

          return serial;
        }

        return null;
      }

      if (theTag.owner.exifGroup != MyExifGroup.MakerRicoh)
        return null;

      // HZ15 & XG-1
      if (theTag.owner.cameraModel.EndsWith("HZ15") || theTag.owner.cameraModel.EndsWith("XG-1"))
        return null;

      // Ricoh maker note
      int tagIndex = theTag.exifTag;
      switch (tagIndex)
      {
        case 0x1001: // model type
        case 0x1002: // firmware version
        case 0x1003: // serial number
          string modelNameLC = theTag.owner.cameraModel.ToLower();
          if (modelNameLC.Contains("gr ") || modelNameLC.EndsWith("gr"))
            if (!modelNameLC.Contains("digital"))
              tagIndex |= 0x10000;
          break;
      }

      // The Image info tag and the Ricoh subdir tag return a placeholder instead of a value. For
      // GR models, 0x1001 has become 0x11001, so it gets no placeholder.
      if (tagIndex == 0x1001 || tagIndex == 0x2001)
        return "<metadata>";

      return null;
    }

    /// <summary>
    /// Appends output to dataFile instead of returning text, and only for the Image info tag. The
    /// output is a new line, the label wrapped in the heading and normal style tags, two new lines,
    /// then the fields from descImageInfo filtered by flags. For GR models the tag becomes 0x11001
    /// and nothing is written.
    /// </summary>
    public static void customDescription(MyExifTag theTag, MyString dataFile, int flags, string styleTagNormal, string styleTagLabel, string styleTagHeading)
    {
      if (theTag.owner.exifGroup != MyExifGroup.MakerRicoh)
        return;

      // HZ15 & XG-1
      if (theTag.owner.cameraModel.EndsWith("HZ15") || theTag.owner.cameraModel.EndsWith("XG-1"))
        return;

      // Ricoh maker note
      int tagIndex = theTag.exifTag;
      switch (tagIndex)
      {
        case 0x1001: // model type
        case 0x1002: // firmware version
        case 0x1003: // serial number
          string modelNameLC = theTag.owner.cameraModel.ToLower();
          if (modelNameLC.Contains("gr ") || modelNameLC.EndsWith("gr"))
            if (!modelNameLC.Contains("digital"))
              tagIndex |= 0x10000;
          break;
      }

      if (tagIndex == 0x1001 && kLabelsRicoh.ContainsKey(tagIndex))
      {
        dataFile.appendNewLine();
        dataFile.appendString(styleTagHeading + kLabelsRicoh[tagIndex] + styleTagNormal);
        dataFile.appendNewLine();
        dataFile.appendNewLine();
        dataFile.appendString(descImageInfo(theTag, flags, styleTagNormal, styleTagLabel));
      }
    }

    /// <summary>
    /// Keys above 0xFFFF are the GR variants of 0x1001 to 0x1003, reached only through the bit-16
    /// remapping. Two different keys, 0x1003 and 0x1014, both read "Sharpness".
    /// </summary>
    private static Dictionary<int, string> kLabelsRicoh = new Dictionary<int, string>()
    {
      { 0x1, "Maker note type" },
      { 0x2, "Firmware version" },
      { 0x5, "Serial number" },
      { 0xe00, "Print IM" },
      { 0x1000, "Recording format" },
      { 0x1001, "Image info" },
      { 0x11001, "Exposure program" },
      { 0x11002, "Drive mode" },
      { 0x1003, "Sharpness" },
      { 0x11003, "White balance" },
      { 0x1004, "White balance fine tune" },
      { 0x1006, "Focus mode" },
      { 0x1007, "Auto bracketing" },
      { 0x1009, "Macro mode" },
      { 0x100a, "Flash mode" },
      { 0x100b, "Flash exposure comp" },
      { 0x100c, "Manual flash output" },
      { 0x100d, "Full press snap" },
      { 0x100e, "Dynamic range expansion" },
      { 0x100f, "Noise reduction" },
      { 0x1010, "Image effects" },
      { 0x1011, "Vignetting" },
      { 0x1012, "Contrast" },
      { 0x1013, "Saturation" },
      { 0x1014, "Sharpness" },
      { 0x1015, "Toning effect" },
      { 0x1016, "Hue adjust" },
      { 0x1017, "Wide adapter" },
      { 0x1018, "Crop mode" },
      { 0x1019, "ND filter" },
      { 0x101a, "WB bracket shot number" },
      { 0x1200, "AF status" },
      { 0x1201, "AF area X position 1" },
      { 0x1202, "AF area Y position 1" },
      { 0x1203, "AF area X position" },
      { 0x1204, "AF area Y position" },
      { 0x1205, "AF area mode" },
      { 0x1307, "Color temp kelvin" },
      { 0x1308, "Color temperature" },
      { 0x1500, "Focal length" },
      { 0x1601, "Sensor width" },
      { 0x1602, "Sensor height" },
      { 0x1603, "Cropped image width" },
      { 0x1604, "Cropped image height" },
      { 0x2001, "Ricoh subdir" },
      { 0x4001, "Theta subdir" }
    };

    /// <summary>
    /// Used only for HZ15 and XG-1 models, which get no value or description decoding.
    /// </summary>
    private static Dictionary<int, string> kLabelsRicoh2 = new Dictionary<int, string>()
    {
      { 0x207, "Ricoh model" },
      { 0x300, "Ricoh make" }
    };

    /// <summary>
    /// Keys are byte offsets within the Image info data, not tag numbers. Offsets not listed here
    /// appear only when flag 0x200 is set.
    /// </summary>
    private static Dictionary<int, string> kLabelsImageInfo = new Dictionary<int, string>()
    {
      { 0, "Ricoh image width" },
      { 2, "Ricoh image height" },
      { 6, "Ricoh date" },
      { 28, "Preview image start" },
      { 30, "Preview image length" },
      { 32, "Flash mode" },
      { 33, "Macro" },
      { 34, "Sharpness" },
      { 38, "White balance" },
      { 39, "ISO setting" },
      { 40, "Saturation" }
    };

    /// <summary>
    /// Keys are subdirectory tag numbers. Those without a value table or decoder get a label but no
    /// value text.
    /// </summary>
    private static Dictionary<int, string> kLabelsRicohSubdir = new Dictionary<int, string>()
    {
      { 0x4, "Manufacture date 1" },
      { 0x5, "Manufacture date 2" },
      { 0x1A, "Face info" },
      { 0x29, "Firmware info" },
      { 0x2A, "Noise reduction" },
      { 0x2C, "Serial info" },
      { 0x9001, "Unknown (0x9001)" },
      { 0x9002, "Unknown (0x9002)" }
    };

    /// <summary>
    /// Outer keys use the same remapped numbers as kLabelsRicoh. Manual flash output uses negative
    /// codes, and contrast lists only 0x7FFFFFFF, so any other contrast value reads "&lt;n&gt;
    /// &lt;unknown&gt;".
    /// </summary>
    private static Dictionary<int, Dictionary<int, string>> kValuesRicoh = new Dictionary<int, Dictionary<int, string>>()
    {
      { 0x1000, new Dictionary<int, string>()
      {
        { 2, "JPEG" },
        { 3, "DNG" }
      } },
      { 0x11001, new Dictionary<int, string>()
      {
        { 1, "Auto" },
        { 2, "Program AE" },
        { 3, "Aperture-priority AE" },
        { 4, "Shutter speed priority AE" },
        { 5, "Shutter/aperture priority AE" },
        { 6, "Manual" },
        { 7, "Movie" }
      } },
      { 0x11002, new Dictionary<int, string>()
      {
        { 0, "Single-frame" },
        { 1, "Continuous" },
        { 8, "AF-priority continuous" }
      } },
      { 0x1003, new Dictionary<int, string>()
      {
        { 0, "Sharp" },
        { 1, "Normal" },
        { 2, "Soft" }
      } },
      { 0x11003, new Dictionary<int, string>()
      {
        { 0, "Auto" },
        { 1, "Multi-P auto" },
        { 2, "Daylight" },
        { 3, "Cloudy" },
        { 4, "Incandescent 1" },
        { 5, "Incandescent 2" },
        { 6, "Daylight fluorescent" },
        { 7, "Neutral white fluorescent" },
        { 8, "Cool white fluorescent" },
        { 9, "Warm white fluorescent" },
        { 10, "Manual" },
        { 11, "Kelvin" },
        { 12, "Shade" }
      } },
      { 0x1006, new Dictionary<int, string>()
      {
        { 1, "Manual" },
        { 2, "Multi AF" },
        { 3, "Spot AF" },
        { 4, "Snap" },
        { 5, "Infinity" },
        { 7, "Face detect" },
        { 8, "Subject tracking" },
        { 9, "Pinpoint AF" },
        { 10, "Movie" }
      } },
      { 0x1007, new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 0x9, "AE" },
        { 0xB, "WB" },
        { 0x10, "DR" },
        { 0x11, "Contrast" },
        { 0x12, "WB2" },
        { 0x13, "Effect" }
      } },
      { 0x1009, new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "On" }
      } },
      { 0x100a, new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "Auto, fired" },
        { 2, "On" },
        { 3, "Auto, fired, red-eye reduction" },
        { 4, "Slow Sync" },
        { 5, "Manual" },
        { 6, "On, red-eye reduction" },
        { 7, "Synchro, red-eye reduction" },
        { 8, "Auto, did not fire" }
      } },
      { 0x100c,  new Dictionary<int, string>()
      {
        { -288, "1/64" },
        { -240, "1/32" },
        { -216, "1/22" },
        { -192, "1/16" },
        { -168, "1/11" },
        { -144, "1/8" },
        { -120, "1/5.6" },
        { -96, "1/4" },
        { -72, "1/2.8" },
        { -48, "1/2" },
        { -24, "1/1.4" },
        { 0, "Full" },
      } },
      { 0x100d, new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "On" }
      } },
      { 0x100e,  new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 3, "Weak" },
        { 4, "Medium" },
        { 5, "Strong" },
      } },
      { 0x100f,  new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "Weak" },
        { 2, "Medium" },
        { 3, "Strong" },
      } },
      { 0x1010,  new Dictionary<int, string>() // Image tone
      {
        { 0, "Standard" },
        { 1, "Vivid" },
        { 3, "Black & white" },
        { 5, "B&W toning effect" },
        { 6, "Setting 1" },
        { 7, "Setting 2" },
        { 9, "High-contrast B&W" },
        { 10, "Cross process" },
        { 11, "Positive film" },
        { 12, "Bleach bypass" },
        { 13, "Retro" },
        { 15, "Miniature" },
        { 17, "High key" },
      } },
      { 0x1011,  new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "Low" },
        { 2, "Medium" },
        { 3, "High" },
      } },
      { 0x1012, new Dictionary<int, string>()
      {
        { 0x7FFFFFFF, "MAX" }
      } },
      { 0x1015,  new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "Sepia" },
        { 2, "Red" },
        { 3, "Green" },
        { 4, "Blue" },
        { 5, "Purple" },
        { 6, "B&W" },
        { 7, "Color" },
      } },
      { 0x1016,  new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "Basic" },
        { 2, "Magenta" },
        { 3, "Yellow" },
        { 4, "Normal" },
        { 5, "Warm" },
        { 6, "Cool" }
      } },
      { 0x1017, new Dictionary<int, string>()
      {
        { 0, "Not attached" },
        { 2, "Attached" }
      } },
      { 0x1018,  new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "On (35 mm)" },
        { 2, "On (47 mm)" }
      } },
      { 0x1019,  new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "On" }
      } },
      { 0x1200,  new Dictionary<int, string>()
      {
        { 0, "Out of Focus" },
        { 1, "In Focus" }
      } },
      { 0x1205, new Dictionary<int, string>()
      {
        { 0, "Auto" },
        { 2, "Manual" }
      } }
    };

    /// <summary>
    /// Outer key is a byte offset in the Image info data and inner key is the one-byte value there.
    /// descImageInfo consults it only for named offsets.
    /// </summary>
    private static Dictionary<int, Dictionary<int, string>> kValuesImageInfo = new Dictionary<int, Dictionary<int, string>>()
    {
      { 32, new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "Auto" },
        { 2, "On" }
      } },
      { 33, new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "On" }
      } },
      { 34, new Dictionary<int, string>()
      {
        { 0, "Sharp" },
        { 1, "Normal" },
        { 2, "Soft" }
      } },
      { 38, new Dictionary<int, string>()
      {
        { 0, "Auto" },
        { 1, "Daylight" },
        { 2, "Cloudy" },
        { 3, "Tungsten" },
        { 4, "Fluorescent" },
        { 5, "Manual" },
        { 7, "Detail" },
        { 9, "Multi-pattern auto" }
      } },
      { 39, new Dictionary<int, string>()
      {
        { 0, "Auto" },
        { 1, "64" },
        { 2, "100" },
        { 4, "200" },
        { 6, "400" },
        { 7, "800" },
        { 8, "1600" },
        { 9, "Auto" },
        { 10, "3200" },
        { 11, "100 (Low)" }
      } },
      { 40, new Dictionary<int, string>()
      {
        { 0, "High" },
        { 1, "Normal" },
        { 2, "Low" },
        { 3, "B&W" },
        { 6, "Toning Effect" },
        { 9, "Vivid" },
        { 10, "Natural" }
      } }
    };

    /// <summary>
    /// Only noise reduction (0x2A) has enumerated values. Other subdirectory tags return null from
    /// valueToString.
    /// </summary>
    private static Dictionary<int, Dictionary<int, string>> kValuesRicohSubdir = new Dictionary<int, Dictionary<int, string>>()
    {
      { 0x2A, new Dictionary<int, string>()
      {
        { 0, "Off" },
        { 1, "Weak" },
        { 2, "Strong" },
        { 3, "Max" }
      } }
    };
  }
}
