/*
 * Turns Casio maker-note tags into readable text: a label for the tag, a label for one numeric
 * component, or a full description for tags whose raw bytes or several components must be
 * combined. Each entry point first checks that the tag's owner is in the Casio maker group. It
 * then uses the owner's userData, 1 or 2, to pick one of two table sets, and any other case
 * returns null. customDescription decodes the multi-part tags itself and hands the record-mode tag
 * back to valueToString. The four lookup tables are private static dictionaries that none of the
 * methods changes.
 */
using System.Collections.Generic;
using Rendering.Platform;

namespace Tools.Metadata {
  public static class MetaCasio {
    /// <summary>
    /// Looks the tag number up in the label table for the owner's variant. A non-Casio owner, a
    /// userData other than 1 or 2, or a tag missing from that table all give null.
    /// </summary>
    public static string labelToString(MyExifTag theTag) {
      if (theTag.owner.exifGroup == MyExifGroup.MakerCasio) {
        // Both the variant test and ContainsKey must pass before indexing, since the dictionary
        // indexer throws on a missing key.
        if (theTag.owner.userData == 1 && kLabelsCasio1.ContainsKey(theTag.exifTag)) {
          return kLabelsCasio1[theTag.exifTag];
        }

        if (theTag.owner.userData == 2 && kLabelsCasio2.ContainsKey(theTag.exifTag)) {
          return kLabelsCasio2[theTag.exifTag];
        }
      }

      return null;
    }

    /// <summary>
    /// Returns the label for one component of the tag, or null when no branch here covers it.
    /// Special formats are tried before the generic table lookup, so a tag taken by an earlier
    /// branch never reaches the tables.
    /// </summary>
    public static string valueToString(MyExifTag theTag, int index) {
      if (theTag.owner.exifGroup != MyExifGroup.MakerCasio) {
        return null;
      }

      // Variant 2 tag 0x02 holds two numbers, and the second is prefixed with "x ", so a component
      // 1 of 480 gives "x 480". Component 0 has no entry in the variant 2 value table and returns
      // null.
      if (theTag.exifTag == 0x02 && theTag.owner.userData == 2 && theTag.numComponents == 2 && index == 1) {
        return "x " + theTag.valueToString(index, false);
      }

      // Object distance in either variant is a count divided by 1000 and shown in metres, so 2500
      // gives "2.5 m". ToString follows the current culture, so the decimal separator can differ.
      if ((theTag.exifTag == 0x06 && theTag.owner.userData == 1) || (theTag.exifTag == 0x2022 && theTag.owner.userData == 2)) {
        var number = theTag.getValueAsInt32(index);
        // This one value is shown as "inf" instead of being divided.
        if (number == 0x20000000) {
          return "inf";
        }
        else {
          return (number / 1000.0).ToString() + " m";
        }
      }

      // Generic path: this variant has a table for the tag, so the component is read as an integer
      // and mapped through that table.
      if (theTag.owner.userData == 1 && kValuesCasio1.ContainsKey(theTag.exifTag)) {
        var number = theTag.getValueAsInt32(index);
        if (kValuesCasio1[theTag.exifTag].ContainsKey(number)) {
          // Flash mode code 4 normally reads "Red-eye reduction", but for the two listed camera
          // models it is shown as "Off". The model check runs only when the code is present in the
          // table.
          if (theTag.exifTag == 0x04 && number == 4) {
            if (theTag.owner.cameraModel.Equals("QV-3500EX") || theTag.owner.cameraModel.Equals("QV-8000SX")) {
              return "Off";
            }
          }
          return kValuesCasio1[theTag.exifTag][number];
        }
        else {
          // A tag that has a table but an unlisted code still yields text: code 9 gives "9
          // <unknown>".
          return number.ToString() + " <unknown>";
        }
      }
      else if (theTag.owner.userData == 2 && kValuesCasio2.ContainsKey(theTag.exifTag)) {
        // Variant 2 follows the same lookup but against its own tables.
        var number = theTag.getValueAsInt32(index);
        if (kValuesCasio2[theTag.exifTag].ContainsKey(number)) {
          return kValuesCasio2[theTag.exifTag][number];
        }
        else if (!kValuesCasio2[theTag.exifTag].ContainsValue("")) {
          return number.ToString() + " <unknown>";
        }
      }

      return null;
    }

    /// <summary>
    /// Builds a complete description for tags that need more than one component or their raw bytes.
    /// Each branch tests tag number, variant and size. A branch that cannot decode its input, and
    /// every tag not listed, returns null.
    /// </summary>
    public static string customDescription(MyExifTag theTag) {
      if (theTag.owner.exifGroup != MyExifGroup.MakerCasio) {
        return null;
      }

      if ((theTag.exifTag == 0x15 && theTag.owner.userData == 1) || (theTag.exifTag == 0x2001 && theTag.owner.userData == 2)) {
        // The raw bytes are read as ASCII with every NUL removed, so padding does not affect the
        // length test below.
        var text = System.Text.Encoding.ASCII.GetString(theTag.rawData).Replace("\0", "");
        // Ten characters in the form YYMMDDhhmm become "20YY-MM-DD hh:mm", and twelve characters
        // add ":ss". Any other length returns null. The century is always written as 20.
        if (text.Length == 10) {
          return "20" + text.Substring(0, 2) + "-" + text.Substring(2, 2) + "-" + text.Substring(4, 2) + " " + text.Substring(6, 2) + ":" + text.Substring(8, 2);
        }
        else if (text.Length == 12) {
          return "20" + text.Substring(0, 2) + "-" + text.Substring(2, 2) + "-" + text.Substring(4, 2) + " " + text.Substring(6, 2) + ":" + text.Substring(8, 2) + ":" + text.Substring(10, 2);
        }
        else {
          return null;
        }
      }
      else if (theTag.exifTag == 0x2021 && theTag.owner.userData == 2 && theTag.numComponents == 4) {
        // AF point position needs exactly four components, read in the order x, w, y, h.
        var x = theTag.getValueAsInt32(0);
        var w = theTag.getValueAsInt32(1);
        var y = theTag.getValueAsInt32(2);
        var h = theTag.getValueAsInt32(3);
        // All four equal to 0xffff is reported as "n/a" before any division happens.
        if (x == 0xffff && w == 0xffff && y == 0xffff && h == 0xffff) {
          return "n/a";
        }
        // Each ratio guards its divisor, so a zero w or h gives 0 instead of infinity. For
        // example, x 320 and w 640 give 0.5.
        var width = w == 0 ? 0 : (double)x / (double)w;
        var height = h == 0 ? 0 : (double)y / (double)h;
        var ret = MyString.stringFromDouble(width, 0, 3, MyCulture.getSystemCulture(), false);
        var ret2 = MyString.stringFromDouble(height, 0, 3, MyCulture.getSystemCulture(), false);
        // The two ratios, formatted with the system culture, are followed by the text
        // storedValueText builds from the four raw numbers.
        return ret + " " + ret2 + MyExifTag.storedValueText(x.ToString() + " " + w.ToString() + " " + y.ToString() + " " + h.ToString());
      }
      else if (theTag.exifTag == 0x2076 && theTag.owner.userData == 2 && theTag.numComponents == 3 && kValuesCasio2.ContainsKey(theTag.exifTag)) {
        // Special effect mode has three components, and only the first carries the code.
        var val = theTag.getValueAsInt32(0);
        var zero1 = theTag.getValueAsInt32(1);
        var zero2 = theTag.getValueAsInt32(2);
        // The label is returned only when both trailing components are zero and the code is in the
        // table. Otherwise control falls to the final return null.
        if (zero1 == 0 && zero2 == 0 && kValuesCasio2[theTag.exifTag].ContainsKey(val)) {
          return kValuesCasio2[theTag.exifTag][val];
        }
      }
      else if (theTag.exifTag == 0x2089 && theTag.owner.userData == 2 && (theTag.bytesPerComponent * theTag.numComponents >= 5)) {
        // Casio face info
        int fi_data_start;
        // The face data layout is chosen from its leading bytes and kept in fi_data_start as 1, 2
        // or 3. That value later fixes where the face count sits, the byte order and every offset.
        // Two zero bytes, or this four-byte pattern in bytes 1 to 4, both select layout 1. The
        // size test in the branch condition guarantees that bytes 0 to 4 exist.
        if (theTag.rawData[0] == 0 && theTag.rawData[1] == 0) {
          fi_data_start = 1;
        }
        else if (theTag.rawData[1] == 2 && theTag.rawData[2] == 128 && theTag.rawData[3] == 1 && theTag.rawData[4] == 224) {
          fi_data_start = 1;
        }
        else if (theTag.rawData[0] == 2 && theTag.rawData[1] == 1) {
          // A header starting 2, 1 selects layout 2 when byte 3 is zero, and layout 3 otherwise.
          fi_data_start = (theTag.rawData[3] == 0 ? 2 : 3);
        }
        else {
          // An unrecognised header returns null instead of guessed values.
          return null;
        }

        // The face count is byte 0 in layout 1 and byte 2 in layouts 2 and 3.
        int num_faces = theTag.rawData[fi_data_start == 1 ? 0 : 2];
        var text121 = "Faces detected: " + num_faces.ToString();
        // Layout 1 stores 16-bit values big-endian and the other layouts little-endian. With bytes
        // 0x01, 0x40 at an offset, layout 1 reads 0x0140 = 320, while layouts 2 and 3 read 0x4001.
        var hi_offset = fi_data_start == 1 ? 0 : 1;
        var lo_offset = fi_data_start == 1 ? 1 : 0;
        // Total byte length of the tag data; every bound below compares against it.
        var fi_data_size = theTag.bytesPerComponent * theTag.numComponents;
        int next_offset;
        // The frame size starts at byte 1, 4 or 3 for layouts 1, 2 and 3.
        switch (fi_data_start) {
          case 2:
            next_offset = 4;
            break;
          case 1:
            next_offset = 1;
            break;
          default:
            next_offset = 3;
            break;
        }
        var offset = next_offset;
        // Two 16-bit values are printed as the frame size, and only when offset + 8 fits in the
        // data. For layout 2 that means at least 12 bytes.
        if ((offset + 8) <= fi_data_size) {
          text121 += "\n";
          text121 += "Face detect frame size:";
          for (var q = 0; q < 2; q++) {
            var val = (theTag.rawData[offset + hi_offset] << 8) | (theTag.rawData[offset + lo_offset]);
            text121 += " " + val.ToString();
            offset += 2;
          }
        }

        // Only layout 2 has an orientation byte, at offset 8, and it is read only when the data is
        // longer than 8 bytes. Codes 0 to 3 are named, and any other code prints as its number
        // with "<unknown>".
        if (fi_data_start == 2 && fi_data_size > 8) {
          offset = 8;
          text121 += "\n";
          text121 += "Face orientation: ";
          if (theTag.rawData[offset] == 0) {
            text121 += "Horizontal (normal)";
          }
          else if (theTag.rawData[offset] == 1) {
            text121 += " Rotate 90 CW";
          }
          else if (theTag.rawData[offset] == 2) {
            text121 += " Rotate 270 CW";
          }
          else if (theTag.rawData[offset] == 3) {
            text121 += " Rotate 180";
          }
          else {
            text121 += theTag.rawData[offset].ToString() + " <unknown>";
          }
        }

        // Face entries begin at byte 13, 24 or 19 for layouts 1, 2 and 3.
        int next_offset2;
        switch (fi_data_start) {
          case 2:
            next_offset2 = 24;
            break;
          case 1:
            next_offset2 = 13;
            break;
          default:
            next_offset2 = 19;
            break;
        }
        offset = next_offset2;
        int face_entry_size;
        // Layout 2 entries are 52 bytes long, and layouts 1 and 3 use 48.
        switch (fi_data_start) {
            case 111:
                face_entry_size = 13;
                break;
            case 2:
                face_entry_size = 52;
                break;
            default:
                face_entry_size = 48;
                break;
        }

        // The stated face count is clamped to the number of whole entries that fit after the start
        // offset, so every read stays inside the data. For example, layout 2 with 128 bytes allows
        // (128 - 24) / 52 = 2 faces even if the header claims more. If the data ends before the
        // start offset, integer division gives zero and no face is printed.
        var max_faces = (fi_data_size - offset) / face_entry_size;
        if (num_faces > max_faces) {
          num_faces = max_faces;
        }

        if (num_faces != 0) {
          // Each face prints four 16-bit values in the layout's byte order, then skips the rest of
          // its entry.
          for (var q2 = 0; q2 < num_faces; q2++) {
            text121 += "\n";
            text121 += "Face " + (q2 + 1).ToString() + " position:";
            for (var m = 0; m < 4; m++) {
              var val2 = (theTag.rawData[offset + hi_offset] << 8) | (theTag.rawData[offset + lo_offset]);
              text121 += " " + val2.ToString();
              offset += 2;
            }

            // The four values used 8 bytes, so adding face_entry_size - 8 lands on the next entry.
            // With 52-byte entries the offset moves 52 per face.
            offset += (face_entry_size - 8);
          }
        }

        return text121;
      }
      else if ((theTag.exifTag == 0x3000 && theTag.owner.userData == 2 && theTag.numComponents > 1)) {
        // Record mode with several components is described by the label of its first component,
        // found through valueToString. An unlisted code there gives "N <unknown>".
        return valueToString(theTag, 0);
      }
      else if ((theTag.exifTag >= 0x3011 && theTag.exifTag <= 0x3013) && theTag.owner.userData == 2 && (theTag.bytesPerComponent * theTag.numComponents == 2)) {
        // Sharpness, contrast and saturation print as a plain 16-bit number only when the data is
        // exactly 2 bytes; any other size returns null.
        return theTag.getValueShort(0, false).ToString();
      }
      else if (theTag.exifTag == 0x3020 && theTag.owner.userData == 2 && theTag.numComponents > 1 && kValuesCasio2.ContainsKey(theTag.exifTag)) {
        // Image stabilization combines its first two components into one lookup key.
        var val1 = theTag.getValueAsInt32(0);
        var val2 = theTag.getValueAsInt32(1);
        // The key is val1 shifted left by 8, ORed with val2, with bit 16 always set. For example,
        // val1 2 and val2 1 give 0x10201, which is "High sensitivity". Because bit 16 is always
        // set here, the table's keys 0 to 3 are reachable only through valueToString.
        var val = (val1 << 8) | val2 | 0x10000;
        if (kValuesCasio2[theTag.exifTag].ContainsKey(val)) {
          return kValuesCasio2[theTag.exifTag][val];
        }
        else {
          // An unlisted combination prints both components separated by a space.
          return val1.ToString() + " " + val2.ToString();
        }
      }

      return null;
    }

    /// <summary>
    /// Tag labels for userData 1, keyed by tag number; labelToString uses only this table for that
    /// variant.
    /// </summary>
    private static Dictionary<int, string> kLabelsCasio1 = new Dictionary<int, string>
    {
        {0x01, "Recording mode"},
        {0x02, "Quality"},
        {0x03, "Focus mode"},
        {0x04, "Flash mode"},
        {0x05, "Flash intensity"},
        {0x06, "Object distance"},
        {0x07, "White balance"},
        {0x0a, "Digital zoom"},
        {0x0b, "Sharpness"},
        {0x0c, "Contrast"},
        {0x0d, "Saturation"},
        {0x14, "ISO"},
        {0x15, "Firmware date"},
        {0x16, "Enhancement"},
        {0x17, "Color filter"},
        {0x18, "AF point"},
        {0x19, "Flash intensity"},
        {0xe00, "Print IM"}
    };
    /// <summary>
    /// Tag labels for userData 2. Keys here are independent of the value table for the same
    /// variant, so a tag can have a label without having a value table.
    /// </summary>
    private static Dictionary<int, string> kLabelsCasio2 = new Dictionary<int, string>
    {
        {0x02, "Preview image size"},
        {0x03, "Preview image length"},
        {0x04, "Preview image start"},
        {0x08, "Quality mode"},
        {0x09, "Casio image size"},
        {0x0d, "Focus mode"},
        {0x14, "ISO"},
        {0x19, "White balance"},
        {0x1d, "Focal length"},
        {0x1f, "Saturation"},
        {0x20, "Contrast"},
        {0x21, "Sharpness"},
        {0xe00, "Print IM"},
        {0x2000, "Preview image"},
        {0x2001, "Firmware date"},
        {0x2011, "White balance bias"},
        {0x2012, "White balance"},
        {0x2021, "AF point position"},
        {0x2022, "Object distance"},
        {0x2034, "Flash distance"},
        {0x2076, "Special effect mode"},
        {0x2089, "Face info"},
        {0x211c, "Faces detected"},
        {0x3000, "Record mode"},
        {0x3001, "Release mode"},
        {0x3002, "Quality"},
        {0x3003, "Focus mode"},
        {0x3006, "Hometown city"},
        {0x3007, "Best shot mode"},
        {0x3008, "Auto ISO"},
        {0x3009, "AF mode"},
        {0x3011, "Sharpness"},
        {0x3012, "Contrast"},
        {0x3013, "Saturation"},
        {0x3014, "ISO"},
        {0x3015, "Color mode"},
        {0x3016, "Enhancement"},
        {0x3017, "Color filter"},
        {0x301b, "Art mode"},
        {0x301c, "Sequence number"},
        {0x301d, "Bracket sequence"},
        {0x3020, "Image stabilization"},
        {0x302a, "Lighting mode"},
        {0x302b, "Portrait refiner"},
        {0x3030, "Special effect level"},
        {0x3031, "Special effect setting"},
        {0x3103, "Drive mode"},
        {0x310b, "Art mode parameters"},
        {0x4001, "Capture frame rate"},
        {0x4003, "Video quality"}
    };
    /// <summary>
    /// Value labels for userData 1. The outer key is the tag number and the inner key is the
    /// integer read from one component. Several codes can share a label, as 2 and 7 both name
    /// Panorama. The flash mode table's code 4 is overridden in valueToString for two models.
    /// </summary>
    private static Dictionary<int, Dictionary<int, string>> kValuesCasio1 = new Dictionary<int, Dictionary<int, string>>
    {
        {0x01, new Dictionary<int, string>
          {
            {0x01, "Single shutter"},
            {0x02, "Panorama"},
            {0x03, "Night scene"},
            {0x04, "Portrait"},
            {0x05, "Landscape"},
            {0x07, "Panorama"},
            {0x0a, "Night scene"},
            {0x0f, "Portrait"},
            {0x10, "Landscape"}
          }
        },
    {0x02, new Dictionary<int, string>
          {
            {0x01, "Economy"},
            {0x02, "Normal"},
            {0x03, "Fine"}
          }
        },
    {0x03, new Dictionary<int, string>
          {
            {0x02, "Macro"},
            {0x03, "Auto"},
            {0x04, "Manual"},
            {0x05, "Infinity"},
            {0x07, "Spot AF"}
          }
        },
    {0x04, new Dictionary<int, string>
          {
            {0x01, "Auto"},
            {0x02, "On"},
            {0x03, "Off"},
            {0x04, "Red-eye reduction"},
            {0x05, "Red-eye reduction"}
          }
        },
    {0x05, new Dictionary<int, string>
          {
            {0x0b, "Weak"},
            {0x0c, "Low"},
            {0x0d, "Normal"},
            {0x0e, "High"},
            {0x0f, "Strong"}
          }
        },
    {0x07, new Dictionary<int, string>
          {
            {0x01, "Auto"},
            {0x02, "Tungsten"},
            {0x03, "Daylight"},
            {0x04, "Fluorescent"},
            {0x05, "Shade"},
            {0x81, "Manual"}
          }
        },
    {0x0a, new Dictionary<int, string>
          {
            {0x01_0000, "Off"},
            {0x01_0001, "2x"},
            {0x01_9999, "1.6x"},
            {0x02_0000, "2x"},
            {0x03_3333, "3.2x"},
            {0x04_0000, "4x"}
          }
        },
    {0x0b, new Dictionary<int, string>
          {
            {0x00, "Normal"},
            {0x01, "Soft"},
            {0x02, "Hard"},
            {0x10, "Normal"},
            {0x11, "+1"},
            {0x12, "-1"}
          }
        },
    {0x0c, new Dictionary<int, string>
          {
            {0x00, "Normal"},
            {0x01, "Soft"},
            {0x02, "High"},
            {0x10, "Normal"},
            {0x11, "+1"},
            {0x12, "-1"}
          }
        },
    {0x0d, new Dictionary<int, string>
          {
            {0x00, "Normal"},
            {0x01, "Soft"},
            {0x02, "High"},
            {0x10, "Normal"},
            {0x11, "+1"},
            {0x12, "-1"}
          }
        },
    {0x16, new Dictionary<int, string>
          {
            {0x01, "Off"},
            {0x02, "Red"},
            {0x03, "Green"},
            {0x04, "Blue"},
            {0x05, "Flesh tones"}
          }
        },
    {0x17, new Dictionary<int, string>
          {
            {0x01, "Off"},
            {0x02, "Black & white"},
            {0x03, "Sepia"},
            {0x04, "Red"},
            {0x05, "Green"},
            {0x06, "Blue"},
            {0x07, "Yellow"},
            {0x08, "Pink"},
            {0x09, "Purple"}
          }
        },
    {0x18, new Dictionary<int, string>
          {
            {0x01, "Center"},
            {0x02, "Upper left"},
            {0x03, "Upper right"},
            {0x04, "Near left/right of center"},
            {0x05, "Far left/right of center"},
            {0x06, "Far left/right of center/bottom"},
            {0x07, "Top near-left"},
            {0x08, "Near upper/left"},
            {0x09, "Top near-right"},
            {0x0a, "Top left"},
            {0x0b, "Top center"},
            {0x0c, "Top right"},
            {0x0d, "Center left"},
            {0x0e, "Center right"},
            {0x0f, "Bottom left"},
            {0x10, "Bottom center"},
            {0x11, "Bottom right"}
          }
        },
    {0x19, new Dictionary<int, string>
          {
            {0x01, "Normal"},
            {0x02, "Weak"},
            {0x03, "Strong"}
          }
        }
    };
    /// <summary>
    /// Value labels for userData 2, used by valueToString and by the special effect, stabilization
    /// and record-mode branches of customDescription. The stabilization table mixes small
    /// single-component codes with keys that carry bit 16.
    /// </summary>
    private static Dictionary<int, Dictionary<int, string>> kValuesCasio2 =
    new Dictionary<int, Dictionary<int, string>>
    {
        {0x08, new Dictionary<int, string>
          {
            {0x00, "Economy"},
            {0x01, "Normal"},
            {0x02, "Fine"}
          }
        },
    {0x09, new Dictionary<int, string>
          {
            {0x00, "640 x 480"},
            {0x04, "1600 x 1200"},
            {0x05, "2048 x 1536"},
            {0x14, "2288 x 1712"},
            {0x15, "2592 x 1944"},
            {0x16, "2304 x 1728"},
            {0x24, "3008 x 2008"}
          }
        },
    {0x0d, new Dictionary<int, string>
          {
            {0x00, "Normal"},
            {0x01, "Macro"}
          }
        },
    {0x14, new Dictionary<int, string>
          {
            {0x03, "50"},
            {0x04, "64"},
            {0x06, "100"},
            {0x09, "200"}
          }
        },
    {0x19, new Dictionary<int, string>
          {
            {0x00, "Auto"},
            {0x01, "Daylight"},
            {0x02, "Shade"},
            {0x03, "Tungsten"},
            {0x04, "Fluorescent"},
            {0x05, "Manual"}
          }
        },
    {0x1f, new Dictionary<int, string>
          {
            {0x00, "Low"},
            {0x01, "Normal"},
            {0x02, "High"}
          }
        },
    {0x20, new Dictionary<int, string>
          {
            {0x00, "Low"},
            {0x01, "Normal"},
            {0x02, "High"}
          }
        },
    {0x21, new Dictionary<int, string>
          {
            {0x00, "Low"},
            {0x01, "Normal"},
            {0x02, "High"}
          }
        },
    {0x2012, new Dictionary<int, string>
          {
            {0x00, "Manual"},
            {0x01, "Daylight"},
            {0x02, "Cloudy"},
            {0x03, "Shade"},
            {0x04, "Flash?"},
            {0x06, "Fluorescent"},
            {0x09, "Tungsten?"},
            {0x0a, "Tungsten"},
            {0x0c, "Flash"}
          }
        },
    {0x2076, new Dictionary<int, string>
          {
            {0x00, "Off"},
            {0x01, "Makeup"},
            {0x02, "Mist removal"},
            {0x03, "Vivid landscape"}
          }
        },
    {0x3000, new Dictionary<int, string>
          {
            {0x02, "Program AE"},
            {0x03, "Shutter priority"},
            {0x04, "Aperture priority"},
            {0x05, "Manual"},
            {0x06, "Best shot"},
            {0x11, "Movie"},
            {0x13, "Movie (19)"},
            {0x14, "YouTube movie"}
          }
        },
    {0x3001, new Dictionary<int, string>
          {
            {0x01, "Normal"},
            {0x03, "AE bracketing"},
            {0x0b, "WB bracketing"},
            {0x0d, "Contrast bracketing"},
            {0x13, "High speed burst"}
          }
        },
    {0x3002, new Dictionary<int, string>
          {
            {0x01, "Economy"},
            {0x02, "Normal"},
            {0x03, "Fine"}
          }
        },
    {0x3003, new Dictionary<int, string>
          {
            {0x00, "Manual"},
            {0x01, "Focus lock"},
            {0x02, "Macro"},
            {0x03, "Single-area auto focus"},
            {0x05, "Infinity"},
            {0x06, "Multi-area auto focus"},
            {0x08, "Super macro"}
          }
        },
    {0x3007, new Dictionary<int, string>
          {
            {0x00, "Off"},
            {0x7777_7777, ""}
          }
        },
    {0x3008, new Dictionary<int, string>
          {
            {0x01, "On"},
            {0x02, "Off"},
            {0x07, "On (high sensitivity)"},
            {0x08, "On (anti-shake)"},
            {0x0a, "High speed"}
          }
        },
    {0x3009, new Dictionary<int, string>
          {
            {0x00, "Off"},
            {0x01, "Spot"},
            {0x02, "Multi"},
            {0x03, "Face Detection"},
            {0x04, "Tracking"},
            {0x05, "Intelligent"}
          }
        },
    {0x3015, new Dictionary<int, string>
          {
            {0x00, "Off"},
            {0x02, "Black & White"},
            {0x03, "Sepia"}
          }
        },
    {0x3016, new Dictionary<int, string>
          {
            {0x00, "Off"},
            {0x01, "Scenery"},
            {0x03, "Green"},
            {0x05, "Underwater"},
            {0x09, "Flesh tones"}
          }
        },
    {0x3017, new Dictionary<int, string>
          {
            {0x00, "Off"},
            {0x01, "Blue"},
            {0x03, "Green"},
            {0x04, "Yellow"},
            {0x05, "Red"},
            {0x06, "Purple"},
            {0x07, "Pink"}
          }
        },
    {0x301b, new Dictionary<int, string>
          {
            {0x00, "Normal"},
            {0x08, "Silent movie"},
            {0x27, "HDR"},
            {0x2d, "Premium auto"},
            {0x2f, "Painting"},
            {0x31, "Crayon drawing"},
            {0x33, "Panorama"},
            {0x34, "Art HDR"},
            {0x3e, "High speed night shot"},
            {0x40, "Monochrome"},
            {0x43, "Toy camera"},
            {0x44, "Pop art"},
            {0x45, "Light tone"}
          }
        },
    {0x3020, new Dictionary<int, string>
          {
            {0x00, "Off"},
            {0x01, "On"},
            {0x02, "Best shot"},
            {0x03, "Movie anti-shake"},
            {0x01_0000, "Off"},
            {0x01_0001, "Off (1)"},
            {0x01_0003, "CCD shift"},
            {0x01_0201, "High sensitivity"},
            {0x01_0203, "CCD shift + high sensitivity"},
            {0x01_1000, "Slow shutter"},
            {0x01_1200, "Anti-shake"},
            {0x01_1400, "High sensitivity"}
          }
        },
    {0x302a, new Dictionary<int, string>
          {
            {0x00, "Off"},
            {0x01, "High dynamic range"},
            {0x05, "Shadow enhance low"},
            {0x06, "Shadow enhance high"}
          }
        },
    {0x302b, new Dictionary<int, string>
          {
            {0x00, "Off"},
            {0x01, "+1"},
            {0x02, "+2"}
          }
        },
    {0x3031, new Dictionary<int, string>
          {
            {0x00, "Off"},
            {0x01, "Makeup"},
            {0x02, "Mist removal"},
            {0x03, "Vivid landscape"},
            {0x10, "Art shot"}
          }
        },
    {0x3103, new Dictionary<int, string>
          {
            {0x00, "Single shot"},
            {0x01, "Continuous shooting"},
            {0x02, "Continuous (2 fps)"},
            {0x03, "Continuous (3 fps)"},
            {0x04, "Continuous (4 fps)"},
            {0x05, "Continuous (5 fps)"},
            {0x06, "Continuous (6 fps)"},
            {0x07, "Continuous (7 fps)"},
            {0x0a, "Continuous (10 fps)"},
            {0x0c, "Continuous (12 fps)"},
            {0x0f, "Continuous (15 fps)"},
            {0x14, "Continuous (20 fps)"},
            {0x1e, "Continuous (30 fps)"},
            {0x28, "Continuous (40 fps)"},
            {0x3c, "Continuous (60 fps)"},
            {0xf0, "Auto-N"}
          }
        },
    {0x4003, new Dictionary<int, string>
          {
            {0x01, "Standard"},
            {0x03, "HD (720p)"},
            {0x04, "Full HD (1080p)"},
            {0x05, "Low"}
          }
        }
    };
  }
}
