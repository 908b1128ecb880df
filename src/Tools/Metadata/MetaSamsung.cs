/*
 * Builds display labels and value strings for maker-note tags of group MyExifGroup.MakerSamsung,
 * using the lookup tables at the end of the class. labelToString and valueToString look up tags
 * and their values. A few tags get fixed formatting, such as tag 40986, whose stored value is
 * divided by ten, so 280 becomes "28 mm". Components of tags 40993-41044 are decoded by
 * decryptValue with the key held in tag 40992 of the same owner. customDescription builds
 * multi-line text for tag 33, and joins the per-component strings of tags 40992-41044 through
 * valueToString. Each public method returns null when it has no custom text for the tag.
 */
using System.Collections.Generic;
using System.Text;

using Rendering.Platform;
using static Rendering.Platform.MyExifTag;

namespace Tools.Metadata
{
  /// <summary>
  /// Stateless helpers; the only shared data is the read-only label and value tables, so the
  /// methods can be called in any order.
  /// </summary>
  public static class MetaSamsung
  {
    //
    // values that need special processing
    // method called only for makernote/samsung, so no checking needed
    //

    public static int decryptValue(MyExifTag theTag, int index)
    {
      // non-decrypted
      int rv = theTag.getValueAsInt32(index);

      // no key found (or invalid key)
      var keyTag = theTag.owner.findTag(40992);
      // The key is looked up among the sibling tags of the same owner. Key positions 0 to 10 are
      // read below, so a key missing or shorter than 11 components leaves the stored value
      // unchanged.
      if (keyTag == null || keyTag.numComponents < 11)
        return rv;

      // obsolete/unknown tag numbers 41024-41027, 41041-41044
      if ((theTag.exifTag >= 41024 && theTag.exifTag <= 41027) || (theTag.exifTag >= 41041 && theTag.exifTag <= 41044))
      {
        // probably these are curves
        if (index == 0)
          return rv;
      }
      else if (theTag.exifTag == 40997)
      {
        // obsolete/unknown tag, but single value
        return rv;
      }

      // index in key
      int key;
      // The key position starts at the component index and is then shifted per tag. For example,
      // tag 40995 at index 5 gives 5 + 8 = 13, which the modulo below folds to 2.
      key = index;

      // index in key shifted depending on tag number
      if (theTag.exifTag == 40994)
        key += 4;
      else if (theTag.exifTag == 40995)
        key += 8;
      else if (theTag.exifTag == 40996)
        key += 12;
      else if (theTag.exifTag == 41012)
        key += 4;
      else if (theTag.exifTag == 41014)
        key += 2;

      // get decryption data dependent on curve/non-curve component
      if ((theTag.exifTag >= 41024 && theTag.exifTag <= 41027) || (theTag.exifTag >= 41041 && theTag.exifTag <= 41044))
        --key;

      // avoid index out of bounds
      if (key >= 11)
        key %= 11;

      // decryption data used in some cases
      bool useData;
      // Components from index 12 onward always subtract the key value, whatever the tag number; up
      // to index 11 the tag number alone decides.
      useData = index > 11 ? true : false;

      // The key position is now in 0..10, because index 0 of curve tags returned early and the
      // modulo folded larger positions. The read stays within the at least 11 components checked
      // above.
      int decryptData;
      // Worked case: tag 41012 at index 3 gives key 7, and 41012 is not in the subtract list, so
      // the result is raw + key[7]. Tag 40995 at index 5 uses key[2] and subtracts, since 40995 <
      // 41008.
      decryptData = keyTag.getValueAsInt32(key);

      // calculate decrypted value
      if (useData || theTag.exifTag < 41008 || theTag.exifTag == 41013 || theTag.exifTag == 41014 || theTag.exifTag == 41041)
        rv = rv - decryptData;
      else
        rv = rv + decryptData;

      // done
      return rv;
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
      // regular cases
      if (theTag.owner.exifGroup == MyExifGroup.MakerSamsung)
      {
        // Only tags of the MakerSamsung group are looked up; a tag number missing from the table
        // falls through to null.
        if (kLabelsSamsung.ContainsKey(theTag.exifTag))
          return kLabelsSamsung[theTag.exifTag];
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
      // Tags from any other group get no custom text, so the owner's generic formatting applies.
      if (theTag.owner.exifGroup != MyExifGroup.MakerSamsung)
        return null;

      // special processing of yaw/pitch/roll as floats
      if (theTag.exifTag == 17)
      {
        // With fewer than three components, or for an index above 2, tag 17 falls through the rest
        // of the method and ends with null, because it is neither in the encrypted range nor in
        // kValuesSamsung.
        if (theTag.numComponents >= 3)
        {
          // Each angle is formatted by the tag's own valueToString; only the prefix is added here.
          if (index == 0)
            return "Yaw angle?: " + theTag.valueToString(index, false);
          else if (index == 1)
            return "Pitch angle: " + theTag.valueToString(index, false);
          else if (index == 2)
            return "Roll angle: " + theTag.valueToString(index, false);
        }
      }
      // special processing of smart album color
      else if (theTag.exifTag == 32)
      {
        // A two-component tag whose first value is zero shows "n/a" for every index, before any
        // color lookup.
        if (theTag.numComponents == 2)
        {
          // Only the first value decides the "n/a" case; the second is not inspected.
          if (theTag.getValueLong(0, false) == 0)
            return "n/a";
        }

        // Later components are shown raw with a "| " separator. Index 0 falls through to the
        // color-name table for tag 32 further down.
        if (index != 0)
          return "| " + theTag.valueToString(index, false);
      }
      // special extension for lens types
      else if (theTag.exifTag == 40963 && index != 0)
        return "| " + theTag.valueToString(index, false);
      else if (theTag.exifTag == 40986)
        return (theTag.getValueAsInt32(index) / 10.0).ToString() + " mm";

      // handle obsolete/unknown tags 40993-41044 which are all encrypted
      if (theTag.exifTag >= 40993 && theTag.exifTag <= 41044)
        return MetaSamsung.decryptValue(theTag, index).ToString();

      // known values
      if (kValuesSamsung.ContainsKey(theTag.exifTag))
      {
        // Table values are read as 32-bit integers, so a stored value outside the table still
        // prints as its number.
        int value = theTag.getValueAsInt32(index);
        // A value not in the table prints as the number plus "<unknown>", e.g. lens type 17 gives
        // "17 <unknown>".
        if (kValuesSamsung[theTag.exifTag].ContainsKey(value))
        {
          // special extension for color space
          if (theTag.exifTag == 40977 && index != 0)
            return "| " + kValuesSamsung[theTag.exifTag][value];
          else
            return kValuesSamsung[theTag.exifTag][value];
        }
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
      // The same group guard as valueToString; null lets the caller fall back to the standard
      // description.
      if (theTag.owner.exifGroup != MyExifGroup.MakerSamsung)
        return null;

      // special cases
      if (theTag.exifTag == 53)
        return "<metadata>";
      else if (theTag.exifTag == 33)
      {
        // Picture-wizard components are written one per line, each as "label: value".
        StringBuilder str;
        // A fresh builder per call; nothing is shared between calls.
        str = new StringBuilder();
        // Every stored component is written, even if there are more than the five known labels.
        for (int m = 0; m < theTag.numComponents; ++m)
        {
          // The newline goes before every entry but the first, so there is no trailing line break.
          if (m != 0)
            str.Append("\n");

          // Positions 5 and above have no label and print as "<unknown>".
          str.Append((m < kLabelsPictureWizard.Length ? kLabelsPictureWizard[m] : "<unknown>") + ": ");

          // The mode at position 0 is mapped through the tag 33 table; an unmapped mode prints as
          // its raw number.
          int value = theTag.getValueAsInt32(m);
          // Positions 2 to 4 are stored offset by 4, so a stored 5 is shown as "1" followed by
          // storedValueText("5"). Position 1 and positions 5 and above print unchanged.
          if (m == 0 && kValuesSamsung.ContainsKey(theTag.exifTag) && kValuesSamsung[theTag.exifTag].ContainsKey(value))
            str.Append(kValuesSamsung[theTag.exifTag][value]);
          else if (m >= 2 && m <= 4)
            str.Append((value - 4).ToString() + storedValueText(value.ToString()));
          else
            str.Append(value.ToString());
        }
        // An empty tag with zero components gives an empty string, not null, so no fallback
        // happens.
        return str.ToString();
      }

      // handle obsolete/unknown tags 40992-41044 values
      if (theTag.exifTag >= 40992 && theTag.exifTag <= 41044)
      {
        // Components are joined on one line, separated by single spaces.
        StringBuilder str;
        // A new builder, separate from the picture-wizard path above.
        str = new StringBuilder();

        // The range includes tag 40992 itself, the key, so the key also gets a single-line
        // listing.
        for (int m = 0; m < theTag.numComponents; ++m)
        {
          // The space goes before every component but the first, so there is no trailing
          // separator.
          if (m != 0)
            str.Append(" ");

          // Reusing valueToString makes components of tags 40993-41044 appear decrypted. For tag
          // 40992 it returns null, since that tag is outside the decrypt range and absent from
          // kValuesSamsung.
          string value = valueToString(theTag, m);
          // When no custom string exists, the tag's own formatter supplies the raw component.
          if (value != null)
            str.Append(value);
          else
            str.Append(theTag.valueToString(m, false));
        }

        // Zero components give an empty string rather than null.
        return str.ToString();
      }

      // none found
      return null;
    }

    //
    // Known labels
    //

    private static Dictionary<int, string> kLabelsSamsung = new Dictionary<int, string>
    {
      { 1, "Maker note version" },
      { 2, "Device type" },
      { 3, "Samsung model ID" },
      { 17, "Orientation info" }, // floats
      { 32, "Smart album color" },
      { 33, "Picture wizard" },
      { 48, "Local location name" },
      { 49, "Location name" },
      { 53, "Preview IFD" },
      { 64, "Raw data byte order" },
      { 65, "White balance setup" },
      { 67, "Camera temperature" },
      { 80, "Raw data CFA pattern" },
      { 256, "Face detect" },
      { 288, "Face recognition" },
      { 291, "Face name" },
      { 40961, "Firmware name" },
      { 40962, "Serial number" },
      { 40963, "Lens type" },
      { 40964, "Lens firmware" },
      { 40965, "Internal lens serial number" },
      { 40976, "Sensor areas" },
      { 40977, "Color space" },
      { 40978, "Smart range" },
      { 40979, "Exposure compensation" },
      { 40980, "ISO" },
      { 40984, "Exposure time" },
      { 40985, "F number" },
      { 40986, "Focal length in 35mm format" },
      { 40992, "Encryption key" }, // not in Exif specs
      // obsolete/unknown 40993 - 41044, all encrypted
      { 40993, "WB_RGGB levels uncorrected" },
      { 40994, "WB_RGGB levels auto" },
      { 40995, "WB_RGGB levels illuminator 1" },
      { 40996, "WB_RGGB levels illuminator 2" },
      { 40997, "Highlight linearity limit" },
      { 41000, "WB_RGGB levels black" }, // name as guess
      { 41008, "Color matrix" },
      { 41009, "Color matrix sRGB" },
      { 41010, "Color matrix Adobe RGB" },
      { 41011, "CbCr matrix default" },
      { 41012, "CbCr matrix" },
      { 41013, "CbCr gain default" },
      { 41014, "CbCr gain" },
      { 41024, "Tone curve sRGB default" },
      { 41025, "Tone curve Adobe RGB default" },
      { 41026, "Tone curve sRGB" },
      { 41027, "Tone curve Adobe RGB" },
      { 41032, "Raw data?" },
      { 41040, "Distortion?" },
      { 41041, "Chromatic aberration?" }, // all four parameters (value, sign, center x/y) zero of PowerShot SX130 IS
      { 41042, "Vignetting?" },
      { 41043, "Vignetting correction?" },
      { 41044, "Vignetting setting?" }
    };

    /// <summary>
    /// Labels for tag 33 by component position; customDescription writes "&lt;unknown&gt;" for
    /// positions beyond these five.
    /// </summary>
    private static string[] kLabelsPictureWizard =
    {
      "Picture Wizard mode",
      "Picture Wizard color",
      "Picture Wizard saturation",
      "Picture Wizard sharpness",
      "Picture Wizard contrast",
    };

    //
    // Known values
    //

    private static Dictionary<int, Dictionary<int, string>> kValuesSamsung = new Dictionary<int, Dictionary<int, string>>()
    {
      {
        // http://www.exiv2.org/tags-samsung.html
        2, new Dictionary<int, string>()
        {
          { 4096, "Compact digital camera" },
          { 8192, "High-end NX camera" },
          { 12288, "HXM video camera" },
          { 73728, "Cell phone" },
          { 3145728, "SMX video camera" }
        }
      },
      {
        // http://code.google.com/p/exif-samples/wiki/SamsungModels
        3, new Dictionary<int, string>()
        {
          { 16781340, "NX10" },
          { 16781862, "HMX-S15BP" },
          { 16781875, "HMX-Q10" },
          { 16781876, "HMX-H304" },
          { 16782092, "NX100" },
          { 16782119, "NX11" },
          { 24121419, "ES65, ES67 / VLUU ES65, ES67 / SL50" },
          { 24121422, "ES70, ES71 / VLUU ES70, ES71 / SL600" },
          { 24121426, "ES73 / VLUU ES73 / SL605" },
          { 24121429, "ES25, ES27 / VLUU ES25, ES27 / SL45" },
          { 24122112, "ES28 / VLUU ES28" },
          { 24122115, "ES74,ES75,ES78 / VLUU ES75,ES78" },
          { 33558598, "PL150 / VLUU PL150 / TL210 / PL151" },
          { 33558600, "PL100 / TL205 / VLUU PL100 / PL101" },
          { 33559313, "PL120,PL121 / VLUU PL120,PL121" },
          { 33559317, "PL170,PL171 / VLUUPL170,PL171" },
          { 33559326, "PL210, PL211 / VLUU PL210, PL211" },
          { 40899351, "PL20,PL21 / VLUU PL20,PL21" },
          { 44040219, "WP10 / VLUU WP10 / AQ100" },
          { 50331648, "Various Models (0x3000000)" },
          { 60817432, "Various Models (0x3a00018)" },
          { 67112991, "ST1000 / ST1100 / VLUU ST1000 / CL65" },
          { 67112994, "ST550 / VLUU ST550 / TL225" },
          { 67112997, "Various Models (0x4001025)" },
          { 67113022, "VLUU ST5500, ST5500, CL80" },
          { 67113025, "VLUU ST5000, ST5000, TL240" },
          { 67113027, "ST70 / VLUU ST70 / ST71" },
          { 67113738, "Various Models (0x400130a)" },
          { 67113742, "ST90,ST91 / VLUU ST90,ST91" },
          { 67113747, "VLUU ST95, ST95" },
          { 77594645, "VLUU ST60" },
          { 77599579, "ST30, ST65 / VLUU ST65 / ST67" },
          { 83886080, "Various Models (0x5000000)" },
          { 83890232, "Various Models (0x5001038)" },
          { 83890234, "WB650 / VLUU WB650 / WB660" },
          { 83890236, "WB600 / VLUU WB600 / WB610" },
          { 83891006, "WB150 / WB150F / WB152 / WB152F / WB151" },
          { 94371855, "WB5000 / HZ25W" },
          { 94371870, "WB5500 / VLUU WB5500 / HZ50W" },
          { 100667446, "EX1" },
          { 117445404, "VLUU SH100, SH100" },
          { 655519746, "SMX-C20N" }
        }
      },
      {
        // http://www.exiv2.org/tags-samsung.html
        32, new Dictionary<int, string>()
        {
          { 0, "Red" },
          { 1, "Yellow" },
          { 2, "Green" },
          { 3, "Blue" },
          { 4, "Magenta" },
          { 5, "Black" },
          { 6, "White" },
          { 7, "Various" }
        }
      },
      {
        // http://www.exiv2.org/tags-samsung.html
        // http://code.google.com/p/exif-samples/wiki/PictureWizard
        33, new Dictionary<int, string>()
        {
          { 0, "Standard" },
          { 1, "Vivid" },
          { 2, "Portrait" },
          { 3, "Landscape" },
          { 4, "Forest" },
          { 5, "Retro" },
          { 6, "Cool" },
          { 7, "Calm" },
          { 8, "Classic" },
          { 9, "Custom1" },
          { 10, "Custom2" },
          { 11, "Custom3" },
          { 255, "n/a" }
        }
      },
      {
        // http://www.exiv2.org/tags-samsung.html
        64, new Dictionary<int, string>()
        {
          { 0, "Little-endian (Intel, II)" },
          { 1, "Big-endian (Motorola, MM)" }
        }
      },
      {
        // http://www.exiv2.org/tags-samsung.html
        80, new Dictionary<int, string>()
        {
          { 0, "Unchanged" },
          { 1, "Swap" },
          { 65535, "Roll" }
        }
      },
      {
        // http://www.exiv2.org/tags-samsung.html
        256, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.exiv2.org/tags-samsung.html
        288, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      },
      {
        // http://www.cipa.jp/std/documents/e/DC-008-2012_E.pdf
        40963, new Dictionary<int, string>()
        {
          { 0, "Built-in or Manual Lens" },
          { 1, "Samsung NX 30mm F2 Pancake" },
          { 2, "Samsung NX 18-55mm F3.5-5.6 OIS" },
          { 3, "Samsung NX 50-200mm F4-5.6 ED OIS" },
          { 4, "Samsung NX 20-50mm F3.5-5.6 ED" },
          { 5, "Samsung NX 20mm F2.8 Pancake" },
          { 6, "Samsung NX 18-200mm F3.5-6.3 ED OIS" },
          { 7, "Samsung NX 60mm F2.8 Macro ED OIS SSA" },
          { 8, "Samsung NX 16mm F2.4 Pancake" },
          { 9, "Samsung NX 85mm F1.4 ED SSA" },
          { 10, "Samsung NX 45mm F1.8" },
          { 11, "Samsung NX 45mm F1.8 2D/3D" },
          { 12, "Samsung NX 12-24mm F4-5.6 ED" },
          { 13, "Samsung NX 16-50mm F2-2.8 S ED OIS" },
          { 14, "Samsung NX 10mm F3.5 Fisheye" },
          { 15, "Samsung NX 16-50mm F3.5-5.6 Power Zoom ED OIS" },
          { 20, "Samsung NX 50-150mm F2.8 S ED OIS" },
          { 21, "Samsung NX 300mm F2.8 ED OIS" }
        }
      },
      {
        // http://www.exiv2.org/tags-samsung.html
        40977, new Dictionary<int, string>()
        {
          { 0, "sRGB" },
          { 1, "Adobe RGB" }
        }
      },
      {
        // http://www.exiv2.org/tags-samsung.html
        40978, new Dictionary<int, string>()
        {
          { 0, "Off" },
          { 1, "On" }
        }
      }
    };
  }
}
