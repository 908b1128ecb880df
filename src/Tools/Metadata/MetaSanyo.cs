/*
 * Supplies labels and display strings for maker-note tags of group MyExifGroup.MakerSanyo from the
 * lookup tables below. hasBadValues flags tags whose data is longer than four bytes for a few
 * camera models. When a tag is flagged, valueToString replaces each component with "---" and
 * customDescription masks or summarises the values. labelToString and customDescription both remap
 * tag 547 to 66083 (547 | 0x10000) when its format is not rational, so that number gets the "Face
 * info" label and face-info layout. Tag 549 in ASCII format is shown as a raw byte dump. Each
 * method returns null when it has no custom text.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Rendering.Platform;
using static Rendering.Platform.MyExifTag;

namespace Tools.Metadata
{
  /// <summary>
  /// Stateless; the label and value tables are the only shared data and are only read.
  /// </summary>
  public static class MetaSanyo
  {
    //
    // values that need special processing
    // method called only for makernote/sanyo, so no checking needed
    //

    public static bool hasBadValues(MyExifTag theTag)
    {
      // Data of four bytes or fewer is never flagged; for example, one 4-byte value passes, while
      // three 2-byte values (6 bytes) can be flagged.
      if (theTag.bytesPerComponent * theTag.numComponents <= 4)
        return false;

      // some known dodgy values depending on camera model
      if (theTag.owner.cameraModel.Length == 2)
      {
        // Matches two-character model names made of 'J' or 'S' and a digit, such as "J1" or "S4";
        // letter case matters.
        if ((theTag.owner.cameraModel[0] == 'J' || theTag.owner.cameraModel[0] == 'S') && theTag.owner.cameraModel[1] >= '0' && theTag.owner.cameraModel[1] <= '9')
          return true;  // VPCJ (eg Sanyo VPCJ950)
      }

      // Exact, case-sensitive whole-name comparisons; a name with trailing spaces or a suffix does
      // not match.
      if (theTag.owner.cameraModel.Equals("HD2000A") || theTag.owner.cameraModel.Equals("SX215"))
        return true;  // HD2000A, SX215

      // Every other model keeps its values.
      return false;
    }

    //
    // Maker note tag data
    //

    /// <summary>
    /// Gets string for specific tag label.
    /// </summary>
    /// <param name="theTag">MyExifTag instance</param>
    /// <returns>Custom label as string or null otherwise.</returns>
    public static string labelToString(MyExifTag theTag)
    {
      // Only MakerSanyo tags get labels; every other group returns null.
      if (theTag.owner.exifGroup == MyExifGroup.MakerSanyo)
      {
        // The tag number is copied so that the remap below does not change theTag itself.
        int tag = theTag.exifTag;

        // ASCII tag 549 is labelled "Version" instead of the table's "Flash mode". A non-rational
        // tag 547 becomes 66083 and so reads "Face info", while a rational one keeps "Manual focus
        // distance".
        if (tag == 549 && theTag.dataFormat == MyExifType.ascii)
          return "Version";
        else if (tag == 547 && theTag.dataFormat != MyExifType.signed_rational && theTag.dataFormat != MyExifType.unsigned_rational)
          tag |= 0x10000;

        // The lookup uses the remapped number; unknown numbers return null.
        if (kLabelsSanyo.ContainsKey(tag))
          return kLabelsSanyo[tag];
      }

      // none found
      return null;
    }

    /// <summary>
    /// Gets string for specific tag value.
    /// </summary>
    /// <param name="theTag">MyExifTag instance</param>
    /// <param name="index">Value index</param>
    /// <returns>Custom value as string or null otherwise.</returns>
    public static string valueToString(MyExifTag theTag, int index)
    {
      // Other groups return null so their own formatting applies.
      if (theTag.owner.exifGroup != MyExifGroup.MakerSanyo)
        return null;

      // Flagged data hides every component with "---" before any table lookup.
      if (MetaSanyo.hasBadValues(theTag))
        return "---";

      // ASCII tags are skipped so that ASCII tag 549 is not pushed through the flash-mode table.
      if (kValuesSanyo.ContainsKey(theTag.exifTag) && theTag.dataFormat != MyExifType.ascii)
      {
        // The component is read as a 32-bit integer and used as the key into the tag's value
        // table.
        int value = theTag.getValueAsInt32(index);
        // An unmapped quality value (tag 513) prints as four hex digits, e.g. 786 gives "0x0312
        // <unknown>"; other tags print decimal.
        if (kValuesSanyo[theTag.exifTag].ContainsKey(value))
          return kValuesSanyo[theTag.exifTag][value];
        else if (theTag.exifTag == 513)
          return "0x" + value.ToString("X4") + " <unknown>";
        else
          return value.ToString() + " <unknown>";
      }

      // none found
      return null;
    }

    /// <summary>
    /// Gets string for specific custom description.
    /// </summary>
    /// <param name="theTag">MyExifTag instance</param>
    /// <returns>Custom description as string or null otherwise.</returns>
    public static string customDescription(MyExifTag theTag)
    {
      // Same group guard as the other methods.
      if (theTag.owner.exifGroup != MyExifGroup.MakerSanyo)
        return null;

      // This must stay in step with the remap in labelToString, or the label and description would
      // describe different tags.
      int tag = theTag.exifTag;
      // 547 | 0x10000 equals 66083, the number checked for face info below.
      if (tag == 547 && theTag.dataFormat != MyExifType.signed_rational && theTag.dataFormat != MyExifType.unsigned_rational)
        tag |= 0x10000;

      // some tags always have fixed format
      if (tag == 549 && theTag.dataFormat == MyExifType.ascii && theTag.numComponents == 32 && theTag.rawData[0] == 0)
      {
        // flash mode 32 bytes
        string txt;
        // Reads the 20 bytes at offsets 4 to 23 as ASCII, to compare with the fixed text below.
        txt = Encoding.ASCII.GetString(theTag.rawData, 4, 20);

        // When the text matches, the first four bytes are printed as one hex number, e.g. bytes 00
        // 00 00 01 give "0x00000001", followed by the text.
        if (txt.Equals("SANYO DIGITAL CAMERA"))
          return "0x" + theTag.rawData[0].ToString("X2") + theTag.rawData[1].ToString("X2") + theTag.rawData[2].ToString("X2") + theTag.rawData[3].ToString("X2") + " " + txt;  // some Fuji models have other data in front
        else
        {
          // maybe other fill bytes
          bool allZero;
          // Stays true until a non-zero byte is seen in the loop.
          allZero = true;

          // Builds "0x" followed by each byte as two hex digits, separated by spaces, e.g. "0x 00
          // 1A 00 ...".
          string res = "0x";
          // Dumps all 32 bytes that the condition above requires.
          for (int m = 0; m < theTag.numComponents; ++m)
          {
            res = res + " " + theTag.rawData[m].ToString("X2");
            // A single non-zero byte anywhere switches the result to the hex dump.
            if (theTag.rawData[m] != 0)
              allZero = false;
          }

          // A block with no non-zero byte collapses to "32 bytes (all zero)".
          if (allZero)
            return theTag.numComponents.ToString() + " bytes (all zero)";

          // Otherwise the full dump is returned.
          return res;
        }
      }
      else if (tag == 66083 && theTag.numComponents >= 8)
      {
        // face info
        bool bad = MetaSanyo.hasBadValues(theTag);

        // The first component holds the face count.
        uint value;
        // Read as unsigned, so large stored values do not print as negatives.
        value = theTag.getValueAsUInt32(0);

        // The text is built line by line: the count, then the unused values, then the face
        // positions.
        string res;
        // The first line reports the value at component 0.
        res = "Faces detected: ";
        // When the data is flagged, every number prints as "---" but the line layout stays the
        // same.
        res += (bad ? "---" : value.ToString()) + "\n";

        // Components 1 to 3 are listed on one line.
        res += "Unused:";
        // The upper bound of 4 is safe because this branch requires at least 8 components.
        for (int m = 1; m < 4; ++m)
        {
          // Each component is read the same unsigned way as the face count.
          value = theTag.getValueAsUInt32(m);
          // The same masking as the count line applies to each value.
          res = res + " " + (bad ? "---" : value.ToString());
        }

        // The rest is split into groups of four per face; for example, 12 components give two
        // "Face position" lines, for components 4-7 and 8-11.
        for (int m = 4; m < theTag.numComponents; ++m)
        {
          // Positions 4, 8, 12 and so on start a new face line.
          if ((m % 4) == 0)
          {
            // The line break separates this face from the previous line.
            res += "\n";
            // A count that is not a multiple of four leaves a shorter last line.
            res += "Face position:";
          }

          // Each position value is read unsigned, like the count.
          value = theTag.getValueAsUInt32(m);
          // Position values are masked too when the data is flagged.
          res = res + " " + (bad ? "---" : value.ToString());
        }

        // The text has no trailing newline.
        return res;
      }
      else if (theTag.numComponents > 4 && MetaSanyo.hasBadValues(theTag))
        return "--- (" + theTag.numComponents.ToString() + (theTag.bytesPerComponent == 1 ? " bytes)" : " values)");

      // none found
      return null;
    }

    //
    // Known labels
    //

    private static Dictionary<int, string> kLabelsSanyo = new Dictionary<int, string>
    {
      // http://www.exiv2.org/tags-sanyo.html
      { 255, "Maker note offset" },
      { 256, "Sanyo thumbnail" },
      { 512, "Special mode" },
      { 513, "Sanyo quality" },
      { 514, "Macro" },
      { 516, "Digital zoom" },
      { 519, "Software version" },
      { 520, "Pict info" },
      { 521, "Camera ID" },
      { 526, "Sequential shot" },
      { 527, "Wide range" },
      { 528, "Color adjustment mode" },
      { 531, "Quick shot" },
      { 532, "Self timer" },
      { 534, "Voice memo" },
      { 535, "Record shutter release" },
      { 536, "Flicker reduce" },
      { 537, "Optical zoom on" },
      { 539, "Digital zoom on" },
      { 541, "Light source special" },
      { 542, "Resaved" },
      { 543, "Scene select" },
      { 547, "Manual focus distance" },
      { 66083, "Face info" },
      { 548, "Sequence shot interval" },
      { 549, "Flash mode" },
      { 3584, "Print IM" },
      { 3840, "Data dump" }
    };

    //
    // Known values
    //

    private static Dictionary<int, Dictionary<int, string>> kValuesSanyo = new Dictionary<int, Dictionary<int, string>>()
    {
      {
        // http://www.exiv2.org/tags-sanyo.html
        513, new Dictionary<int, string>()
        {
          { 0x0011, "Normal (0x00) / Unknown (0x11)" },
          { 0x0111, "Fine (0x01) / Unknown (0x11)" },
          { 0x0211, "Super fine (0x02) / Unknown (0x11)" },
          { 0x0000, "Normal / Very low" },
          { 0x0001, "Normal / Low" },
          { 0x0002, "Normal / Medium low" },
          { 0x0003, "Normal / Medium" },
          { 0x0004, "Normal / Medium high" },
          { 0x0005, "Normal / High" },
          { 0x0006, "Normal / Very high" },
          { 0x0007, "Normal / Super high" },
          { 0x0100, "Fine / Very low" },
          { 0x0101, "Fine / Low" },
          { 0x0102, "Fine / Medium low" },
          { 0x0103, "Fine / Medium" },
          { 0x0104, "Fine / Medium high" },
          { 0x0105, "Fine / High" },
          { 0x0106, "Fine / Very high" },
          { 0x0107, "Fine / Super high" },
          { 0x0200, "Super fine / Very low" },
          { 0x0201, "Super fine / Low" },
          { 0x0202, "Super fine / Medium low" },
          { 0x0203, "Super fine / Medium" },
          { 0x0204, "Super fine / Medium high" },
          { 0x0205, "Super fine / High" },
          { 0x0206, "Super fine / Very high" },
          { 0x0207, "Super fine / Super high" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        514, new Dictionary<int, string>()
        {
          { 0, "Normal" },
          { 1, "Macro" },
          { 2, "View" },
          { 3, "Manual" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        526, new Dictionary<int, string>()
        {
          { 0, "None" },
          { 1, "Standard" },
          { 2, "Best" },
          { 3, "Adjust Exposure" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        527, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        528, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        531, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        532, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        534, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        535, new Dictionary<int, string>()
        {
          { 0, "Record while down" },
          { 1, "Press start, press stop" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        536, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        537, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        539, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        541, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        542, new Dictionary<int, string>()
        {
          { 0, "No" },
          { 1, "Yes" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        543, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "Sport" },
          { 2, "TV" },
          { 3, "Night" },
          { 4, "User 1" },
          { 5, "User 2" },
          { 6, "Lamp" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        548, new Dictionary<int, string>()
        {
          { 0, "5 frames/s" },
          { 1, "10 frames/s" },
          { 2, "15 frames/s" },
          { 3, "20 frames/s" }
        }
      },
      {
        // http://www.exiv2.org/tags-sanyo.html
        549, new Dictionary<int, string>()
        {
          { 0, "Auto" },
          { 1, "Force" },
          { 2, "Disabled" },
          { 3, "Red eye" }
        }
      }
    };
  }
}
