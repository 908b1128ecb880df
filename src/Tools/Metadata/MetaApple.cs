/*
 * Turns Apple maker-note EXIF tags into readable text: a label per tag number, value names for a
 * few enumerated tags, and a decoded binary plist for tag 3. Each public method first checks that
 * the tag's owner group is MakerApple and returns null otherwise. The three static tables are
 * keyed by tag number and are only read.
 */
using Rendering.Platform;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Tools.Metadata.Plist;

namespace Tools.Metadata {

    /// <summary>
    /// Apple metadata labeling and description generation
    /// </summary>
    public static class MetaApple {
        // Return string label for specified Apple tag
        static public string labelToString(MyExifTag theTag) {
            // A label comes back only when the group is MakerApple and the tag number appears in
            // kLabelsApple.
            if (theTag.owner.exifGroup == MyExifGroup.MakerApple &&
                kLabelsApple.ContainsKey(theTag.exifTag))
                return kLabelsApple[theTag.exifTag];
            // Null means there is no Apple label for this tag.
            return null;
        }

        // Return string value for specified Apple tag at index
        static public string valueToString(MyExifTag theTag, int index) {
            if (theTag.owner.exifGroup != MyExifGroup.MakerApple)
                return null;

            // Only tags listed in kValuesApple get an enumerated reading. Every other tag returns
            // null.
            if (kValuesApple.ContainsKey(theTag.exifTag)) {
                int v = theTag.getValueAsInt32(index);
                // A number with no name is still shown, so an unlisted 7 renders as "7 <unknown>".
                if (kValuesApple[theTag.exifTag].ContainsKey(v))
                    return kValuesApple[theTag.exifTag][v];
                else
                    return v.ToString() + " <unknown>";
            }
            else
                return null;
        }

        // Return customized string value for specified Apple tag
        static public string customDescription(MyExifTag theTag) {
            if (theTag.owner.exifGroup != MyExifGroup.MakerApple)
                return null;

            // Flags are a bit odd -- they're a PLIST type of serialized data
            if (theTag.exifTag == 3)
            {
                // The tag's raw bytes are read as a serialized binary plist.
                using (MemoryStream me = new MemoryStream(theTag.rawData))
                {
                    // Any exception from decoding or formatting is swallowed, and the method then
                    // returns null.
                    try
                    {
                        BinaryPlistReader binPlist = new BinaryPlistReader();
                        // The decoded root is treated as a dictionary. Each of its entries becomes
                        // one "key = value" line.
                        IDictionary result = binPlist.ReadObject(me);
                        string text = "";
                        foreach (DictionaryEntry v in result)
                        {
                            // Puts a newline between entries, so the text has no leading or
                            // trailing newline.
                            if (text.Length > 0) text += "\n";

                            // interpret the 'flags' value
                            int flags;
                            // The "flags" entry is decoded only when its value's text parses as an
                            // int. Otherwise it is printed as is.
                            if (v.Key.Equals("flags") && 
                                int.TryParse(v.Value.ToString(), out flags))
                            {
                                if (flags == 0)
                                    text += v.Key.ToString() + " = <none>";
                                else if ((flags & 0x1F) == 0)
                                    text += v.Key.ToString() + " = 0x" + flags.ToString("X4");
                                else
                                {
                                    // Only the low 8 bits are named, one per entry in
                                    // kLabelsFlags.
                                    flags &= 0xFF;
                                    text += v.Key.ToString() + " = ";
                                    // Shifts right once per pass, so on pass t the low bit is
                                    // original bit t. For 5, bit 0 gives "Valid", and after two
                                    // shifts flags is 1, so bit 2 gives "Positive infinity". The
                                    // result is "Valid | Positive infinity".
                                    for (int t = 0; t < 8; t++)
                                    {
                                        if ((flags & 0x01) != 0)
                                        {
                                            text += kLabelsFlags[t];
                                            // A separator is added only while higher set bits
                                            // remain. When the remaining value is exactly 1, this
                                            // is the last set bit.
                                            if (flags != 0x01) text += " | ";
                                        }
                                        flags >>= 1;
                                    }
                                }
                            }
                            else
                            {
                                text += v.Key.ToString() + " = " + v.Value.ToString();
                            }
                        }
                        // The result may be empty if the plist dictionary has no entries.
                        return text;
                    }
                    catch { }
                }
            }

            // Reached for tags other than 3 and after any decoding failure.
            return null;
        }

        // Labels to apply to each supported Apple tag
        static Dictionary<int, string> kLabelsApple = new Dictionary<int, string>() {
            { 0x0001, "Maker note version" },
            { 0x0002, "AE matrix?" },
            { 0x0003, "Run time" },
            { 0x0004, "AE stable" },
            { 0x0005, "AE target" },
            { 0x0006, "AE average" },
            { 0x0007, "AF stable" },
            { 0x0008, "Acceleration vector" },
            { 0x000A, "HDR image type" },
            { 0x000B, "Burst UUID" },
            { 0x000C, "Focus distance range" },
            { 0x000F, "OIS mode" },
            { 0x0011, "Media group UUID" },
            { 0x0014, "Image capture type?" },
            { 0x0015, "Image unique ID" },
            { 0x0017, "Live photo video index" },
            { 0x0019, "Image processing flags?" },
            { 0x001A, "Quality hint?" },
            { 0x001D, "Luminance noise amplitude" },
            { 0x0020, "Image capture request ID?" },
            { 0x0021, "HDR headroom" },
            { 0x0025, "Scene flags?" },
            { 0x0026, "Signal to noise ratio type?" },
            { 0x0027, "Signal to noise ratio" },
            { 0x002F, "Focus position" },
            { 0x0030, "HDR gain" },
            { 0x0038, "AF measured depth" },
            { 0x003D, "AF confidence" },
            { 0x003E, "Color correction matrix?" },
            { 0x003F, "Green ghost mitigation status?" },
            { 0x0040, "Semantic style" },
            { 0x0041, "Semantic style rendering ver" },
            { 0x0042, "Semantic style preset" },
            { 0x0045, "Front facing camera" }
        };

        // Labels for 8-bit field
        static string[] kLabelsFlags = new string[] {
            "Valid", "Has been rounded", "Positive infinity", 
            "Negative infinity", "Indefinite", "<6th bit>", "<7th bit>",
            "<8th bit>"
        };

        // Tags which have friendly enumeration values
        static Dictionary<int, Dictionary<int, string>> kValuesApple = new Dictionary<int, Dictionary<int, string>>() {
            { 0x0004, new Dictionary<int, string>() { {0, "No"}, {1, "Yes"} } },
            { 0x0007, new Dictionary<int, string>() { {0, "No"}, {1, "Yes"} } },
            { 0x000A, new Dictionary<int, string>() { {3, "HDR Image"}, {4, "Original Image" } } },
            { 0x0045, new Dictionary<int, string>() { {0, "No"}, {1, "Yes"} } }
        };
    }
} // Tools.Metadata
