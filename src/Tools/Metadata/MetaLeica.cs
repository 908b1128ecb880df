/*
 * Turns Leica maker-note and Leica sub-IFD tags into readable labels, value text and multi-line
 * descriptions. getUserData sorts a camera model string into a category. The other three methods
 * read a category back from the tag owner's userData, so a tag's meaning depends on that
 * classification. labelToString picks a name from the category's label table, valueToString
 * decodes single values through per-tag lookup tables or scaling, and customDescription builds
 * text for a few packed tags. Each method returns null when the tag lies outside the two Leica
 * groups or has no special handling, so null means nothing Leica-specific applies.
 */
using System;
using System.Collections.Generic;

using Rendering.Platform;

namespace Tools.Metadata
{
    /// <summary>
    /// All behaviour lives in static methods that read the static lookup tables at the end of the
    /// class.
    /// </summary>
    public static class MetaLeica
    {
        /// <summary>
        /// Underlying values run 0 to 7 in declaration order, so the number in a name is not its
        /// value: Leica4 is 3 and Leica9 is 6. For maker-note tags, the categories undefined and
        /// other get no label, value or description from any method here.
        /// </summary>
        private enum MetaLeicaCat { undefined = 0, Leica2, Leica3, Leica4, Leica5, Leica6, Leica9, other }

        /// <summary>
        /// Tries the substring tests in order and stops at the first match. The tests are
        /// case-sensitive, and cameraModel must be non-null because every test calls a method on
        /// it. The result is the enum value, not the digit in its name: a model containing "M9"
        /// gives Leica4, returned as 3. The exact string "Leica SubIFD" also maps to Leica4, and
        /// anything unmatched returns 7, the value of other.
        /// </summary>
        public static int getUserData(MyExifIFD exifIFD)
        {
            MetaLeicaCat cat;
            // The space in the "T ", " T", "M ", " M", "S " and " S" tests means a lone letter
            // matches only when a space sits next to it, not when it is part of a longer token.
            // "240" needs such a standalone M to reach Leica6, and "007" needs a standalone S to
            // reach Leica9.
            if (exifIFD.cameraModel.Contains("M8"))
                cat = MetaLeicaCat.Leica2;
            else if (exifIFD.cameraModel.Contains("R8") || exifIFD.cameraModel.Contains("R9"))
                cat = MetaLeicaCat.Leica3;
            else if (exifIFD.cameraModel.Contains("M9"))
                cat = MetaLeicaCat.Leica4;
            else if (exifIFD.cameraModel.Contains("X1") || exifIFD.cameraModel.Contains("X2") || exifIFD.cameraModel.Contains("X VARIO") ||
                     exifIFD.cameraModel.Contains("T ") || exifIFD.cameraModel.EndsWith(" T"))
                cat = MetaLeicaCat.Leica5;
            else if (exifIFD.cameraModel.Contains("S2"))
                cat = MetaLeicaCat.Leica6;
            else if ((exifIFD.cameraModel.Contains("240") && (exifIFD.cameraModel.Contains("M ") || exifIFD.cameraModel.EndsWith(" M"))))
                cat = MetaLeicaCat.Leica6;
            else if (exifIFD.cameraModel.Contains("M10"))
                cat = MetaLeicaCat.Leica9;
            else if (exifIFD.cameraModel.Contains("007") && (exifIFD.cameraModel.Contains("S ") || exifIFD.cameraModel.EndsWith(" S")))
                cat = MetaLeicaCat.Leica9;
            else if (exifIFD.cameraModel.Contains("CL") || exifIFD.cameraModel.Contains("Q2") || exifIFD.cameraModel.Contains("Q3") ||
                     exifIFD.cameraModel.Contains("SL") || exifIFD.cameraModel.Contains("X-U"))
                cat = MetaLeicaCat.Leica5;
            else if (exifIFD.cameraModel.Contains("M11"))
                cat = MetaLeicaCat.Leica9;
            else if (exifIFD.cameraModel.Equals("Leica SubIFD"))
                cat = MetaLeicaCat.Leica4;
            else
                cat = MetaLeicaCat.other;
            // The cast yields the enum's position, so Leica5 comes back as 4.
            return (int)cat;
        }

        /// <summary>
        /// Sub-IFD tags are named from the type 4 table whatever their owner's userData holds.
        /// Maker-note tags are named from the table of the category stored in userData. Returns
        /// null for any other group, for tags missing from the chosen table, and for categories
        /// without a table.
        /// </summary>
        public static string labelToString(MyExifTag theTag)
        {
            if (theTag.owner.exifGroup == MyExifGroup.LeicaSubIFD)
            {
                if (kLabelsLeica4.ContainsKey(theTag.exifTag))
                    return kLabelsLeica4[theTag.exifTag];
                else
                    return null;
            }

            if (theTag.owner.exifGroup != MyExifGroup.MakerLeica)
                return null;

            // Only values from the enum's range select a table. Any other integer fails every test
            // below and yields null.
            MetaLeicaCat cat = (MetaLeicaCat)theTag.owner.userData;
            if ((cat == MetaLeicaCat.Leica2) && kLabelsLeica2.ContainsKey(theTag.exifTag))
                return kLabelsLeica2[theTag.exifTag];
            if ((cat == MetaLeicaCat.Leica3) && kLabelsLeica3.ContainsKey(theTag.exifTag))
                return kLabelsLeica3[theTag.exifTag];
            if ((cat == MetaLeicaCat.Leica4) && kLabelsLeica4.ContainsKey(theTag.exifTag))
                return kLabelsLeica4[theTag.exifTag];
            if ((cat == MetaLeicaCat.Leica5) && kLabelsLeica5.ContainsKey(theTag.exifTag))
            {
                // Tag 0x303 is named "Lens type" for type 5 only when it is stored as ASCII text;
                // in any other format it gets no label. The same number in the type 6 table is
                // labeled regardless of format.
                if ((theTag.exifTag == 0x303) && (theTag.dataFormat != MyExifType.ascii))
                    return null;
                else
                    return kLabelsLeica5[theTag.exifTag];
            }
            if ((cat == MetaLeicaCat.Leica6) && kLabelsLeica6.ContainsKey(theTag.exifTag))
                return kLabelsLeica6[theTag.exifTag];
            if ((cat == MetaLeicaCat.Leica9) && kLabelsLeica9.ContainsKey(theTag.exifTag))
                return kLabelsLeica9[theTag.exifTag];

            return null;
        }


        /// <summary>
        /// Returns text for the value at index, or null when no Leica-specific rule applies.
        /// Unknown codes in a known table come back as the number followed by " &lt;unknown&gt;":
        /// tag 0x300a with value 9 gives "9 &lt;unknown&gt;".
        /// </summary>
        public static string valueToString(MyExifTag theTag, int index)
        {
            // Sub-IFD tags use the type 4 rules without looking at userData.
            if (theTag.owner.exifGroup == MyExifGroup.LeicaSubIFD)
            {
                // Temperature is printed as the tag's own text plus " C", with no scaling.
                if (theTag.exifTag == 0x3402)
                    return theTag.valueToString(index, false) + " C";
                // Both light values are stored scaled by 100000, so a raw 1234567 becomes 12.34567
                // before formatting.
                if ((theTag.exifTag == 0x3407) || (theTag.exifTag == 0x3408))
                    return MetaEXIF.doubleToString(theTag.getValueAsInt32(index) / 100000.0, 1, 5);
                else if (theTag.exifTag == 0x3405)
                {
                    // The lens value is split and named the same way as the type 4 branch below.
                    int dataVal = theTag.getValueAsInt32(index);
                    // The low two bits become the sub-value, and dataVal / 4 is the lens code
                    // looked up in the type 2 lens table. Example: 118 gives 118 & 3 = 2 and 118 /
                    // 4 = 29, shown as "29, 2: Summilux-M 35mm f/1.4 ASPH.".
                    int subVal = dataVal & 3;
                    dataVal /= 4;

                    string s = dataVal.ToString() + ", " + subVal.ToString();
                    // A lens code missing from the table still returns the "code, sub" pair, just
                    // without a name.
                    if (kValuesLeica2[0x310].ContainsKey(dataVal))
                        return s + ": " + kValuesLeica2[0x310][dataVal];
                    else
                        return s;
                }
                else if (kValuesLeica4.ContainsKey(theTag.exifTag))
                {
                    // A code absent from the tag's table is returned as the number plus "
                    // <unknown>" rather than null.
                    int dataVal = theTag.getValueAsInt32(index);
                    if (kValuesLeica4[theTag.exifTag].ContainsKey(dataVal))
                        return kValuesLeica4[theTag.exifTag][dataVal];
                    else
                        return dataVal.ToString() + " <unknown>";
                }
                else
                    return null;
            }

            // From here on only maker-note tags are handled, and their meaning depends on the
            // category saved in the owner's userData.
            if (theTag.owner.exifGroup != MyExifGroup.MakerLeica)
                return null;

            var cat = (MetaLeicaCat)theTag.owner.userData;
            // The type 2 temperature tag has no lookup table, so it is caught before the table
            // test below and printed with a " C" suffix.
            if ((cat == MetaLeicaCat.Leica2) && (theTag.exifTag == 0x320))
                return theTag.valueToString(index, false) + " C";
            if (cat == MetaLeicaCat.Leica9)
            {
                // A zero ISO selection reads as "Auto". Any other value of 0x359 passes the type 2
                // and type 4 tests without a match and returns null.
                if ((theTag.exifTag == 0x359) && (theTag.getValueAsInt32(index) == 0))
                    return "Auto";
                // The f-number is stored times 1000, so 2800 becomes 2.8.
                if (theTag.exifTag == 0x35A)
                    return MetaEXIF.doubleToString(theTag.getValueAsInt32(index) / 1000.0, 1, 3);
            }
            if ((cat == MetaLeicaCat.Leica2) && kValuesLeica2.ContainsKey(theTag.exifTag))
            {
                var dataVal = theTag.getValueAsInt32(index);
                // The lens tag packs a code and a two-bit sub-value, split as in the sub-IFD
                // branch. For example, 37 gives 37 / 4 = 9 and 37 & 3 = 1, shown as "9, 1:
                // Elmarit-M 135mm f/2.8 (I/II)".
                if (theTag.exifTag == 0x310)
                {
                    int subVal = dataVal & 3;
                    dataVal /= 4;

                    string s = dataVal.ToString() + ", " + subVal.ToString();
                    if (kValuesLeica2[0x310].ContainsKey(dataVal))
                        return s + ": " + kValuesLeica2[0x310][dataVal];
                    else
                        return s;
                }
                // Every other type 2 tag with a table is a plain code lookup, with " <unknown>"
                // for codes the table lacks.
                if (kValuesLeica2[theTag.exifTag].ContainsKey(dataVal))
                    return kValuesLeica2[theTag.exifTag][dataVal];
                else
                    return dataVal.ToString() + " <unknown>";
            }
            // The type 4 table holds an entry for 0x3405 only so that this ContainsKey test admits
            // the lens tag. Its name then comes from the type 2 lens table, not from that entry.
            if ((cat == MetaLeicaCat.Leica4) && kValuesLeica4.ContainsKey(theTag.exifTag))
            {
                var dataVal = theTag.getValueAsInt32(index);
                if (theTag.exifTag == 0x3405)
                {
                    int subVal = dataVal & 3;
                    dataVal /= 4;

                    string s = dataVal.ToString() + ", " + subVal.ToString();
                    if (kValuesLeica2[0x310].ContainsKey(dataVal))
                        return s + ": " + kValuesLeica2[0x310][dataVal];
                    else
                        return s;
                }
                if (kValuesLeica4[theTag.exifTag].ContainsKey(dataVal))
                    return kValuesLeica4[theTag.exifTag][dataVal];
                else
                    return dataVal.ToString() + " <unknown>";
            }

            // Leica3, Leica5, Leica6 and other get no value text here. Leica9 gets text only for
            // 0x359 at zero and for 0x35A.
            return null;
        }

        /// <summary>
        /// Builds free-form text for a few tags, or null. Unlike the label and value methods, it
        /// reads userData for sub-IFD tags too, so the category stored on the owner decides the
        /// result in both groups.
        /// </summary>
        public static string customDescription(MyExifTag theTag)
        {
            if ((theTag.owner.exifGroup != MyExifGroup.MakerLeica) && (theTag.owner.exifGroup != MyExifGroup.LeicaSubIFD))
                return null;

            var cat = (MetaLeicaCat)theTag.owner.userData;

            // The four sub-directory tags show a "<metadata>" placeholder instead of their
            // contents.
            if (cat == MetaLeicaCat.Leica4)
            {
                if ((theTag.exifTag == 0x3000) || (theTag.exifTag == 0x3100) ||
                    (theTag.exifTag == 0x3400) || (theTag.exifTag == 0x3900))
                    return "<metadata>";
            }

            // Focus info holds up to two scaled values followed by any number of unread ones, and
            // each entry starts with a newline. Example: components 1500 and 35000 give a focus
            // distance of 1.5 m and a focal length of 35 mm, and a third component adds an
            // "Unknown:" line.
            if ((cat == MetaLeicaCat.Leica5) && (theTag.exifTag == 0x40a))
            {
                string s = "";
                int index = 0;

                if (theTag.numComponents > index)
                {
                    s += "\nFocus distance: ";
                    int focDist = theTag.getValueAsInt32(index);
                    s += MetaEXIF.doubleToString(focDist / 1000.0, 1, 3) + " m";
                }
                // index advances even when a component is missing, so the loop below starts at 2
                // and adds nothing for tags with fewer than three components.
                index++;
                if (theTag.numComponents > index)
                {
                    s += "\nFocal length: ";
                    int focLen = theTag.getValueAsInt32(index);
                    s += MetaEXIF.doubleToString(focLen / 1000.0, 0, 3) + " mm";
                }
                index++;

                while (index < theTag.numComponents)
                {
                    s += "\nUnknown: " + theTag.valueToString(index, false);
                    index += 1;
                }

                // A tag with no components leaves the string empty, which is reported as null.
                if (s.Length == 0)
                    return null;
                else
                    return s;
            }

            if ((cat == MetaLeicaCat.Leica5) && (theTag.exifTag == 0x0410))
            {
                // numVals counts bytes, not components, so 5 two-byte components give 10. Fewer
                // than two bytes cannot hold the leading file index, so null is returned.
                int numVals = theTag.bytesPerComponent * theTag.numComponents;
                if (numVals < 2)
                    return null;

                string s = "File index: ";
                // The file index is the first unsigned 16-bit value, read from the start of the
                // data.
                s += theTag.getValueUShort(0, false).ToString();

                if (numVals > 2)
                {
                    s += "\nUnknown:";
                    // Up to 16 extra bytes, 18 in total, are dumped in hex from rawData starting
                    // at byte 2. Longer data is only counted, so 40 bytes give "38 bytes".
                    if (numVals <= 18)
                    {
                        s += " 0x";
                        for (int index = 2; index < numVals; index++)
                            s += " " + theTag.rawData[index].ToString("X2");
                    }
                    else
                        s += " " + (numVals - 2).ToString() + " bytes";
                }

                return s;
            }

            // Any other tag or category has no custom description.
            return null;
        }

        //---------------------------
        // data for Leica type 2 cameras

        static Dictionary<int, string> kLabelsLeica2 = new Dictionary<int, string>()
        {
            { 0x300, "Quality" },
            { 0x302, "User profile" },
            { 0x303, "Serial number" },
            { 0x304, "White balance" },
            { 0x310, "Lens type" },
            { 0x311, "External sensor brightness value" },
            { 0x312, "Measured LV" },
            { 0x313, "Approximate f-number" },
            { 0x320, "Camera temperature" },
            { 0x321, "Color temperature" },
            { 0x322, "WB red level" },
            { 0x323, "WB green level" },
            { 0x324, "WB blue level" },
            { 0x325, "UV-IR filter correction" },
            { 0x330, "CCD version" },
            { 0x331, "CCD board version" },
            { 0x332, "Controller board version" },
            { 0x333, "M16C version" },
            { 0x340, "Image ID number" }
        };

        //---------------------------
        // data for Leica type 3 cameras

        static Dictionary<int, string> kLabelsLeica3 = new Dictionary<int, string>()
        {
            { 0x000B, "Serial info" },
            { 0x000D, "WB_RGB levels" }
        };

        //---------------------------
        // data for Leica type 4 cameras

        static Dictionary<int, string> kLabelsLeica4 = new Dictionary<int, string>()
        {
            { 0x3000, "Subdir 3000" },
            { 0x3100, "Subdir 3100" },
            { 0x3400, "Subdir 3400" },
            { 0x3900, "Subdir 3900" },
            { 0x300a, "Contrast" },
            { 0x300b, "Sharpening" },
            { 0x300d, "Saturation" },
            { 0x3033, "White balance" },
            { 0x3034, "JPEG quality" },
            { 0x3036, "WB_RGB levels" },
            { 0x3038, "User profile" },
            { 0x303A, "JPEG size" },
            { 0x3103, "Serial number" },
            { 0x3109, "Firmware version" },
            { 0x312A, "Base ISO" },
            { 0x312B, "Sensor width" },
            { 0x312C, "Sensor height" },
            { 0x312D, "Sensor bit depth" },
            { 0x3402, "Camera temperature" },
            { 0x3405, "Lens type" },
            { 0x3406, "Approximate f-number" },
            { 0x3407, "Measured LV" },
            { 0x3408, "External sensor brightness value" },
            { 0x3901, "Data 1" },
            { 0x3902, "Data 2" }
        };

        //---------------------------
        // data for Leica type 5 cameras

        static Dictionary<int, string> kLabelsLeica5 = new Dictionary<int, string>()
        {
            { 0x0303, "Lens type" },
            { 0x0305, "Serial number" },
            { 0x0407, "Original file name" },
            { 0x0408, "Original directory" },
            { 0x040a, "Focus info" },
            { 0x040D, "Exposure mode" },
            { 0x0410, "Shot info" },
            { 0x0412, "Film mode" },
            { 0x0413, "WB_RGB levels" },
            { 0x0500, "Internal serial number" }
        };

        //---------------------------
        // data for Leica type 6 cameras

        static Dictionary<int, string> kLabelsLeica6 = new Dictionary<int, string>()
        {
            { 0x300, "Preview image" },
            { 0x301, "Unknown block?" },
            { 0x303, "Lens type" },
            { 0x304, "Focus distance" },
            { 0x311, "External sensor brightness value" },
            { 0x312, "Measured LV" },
            { 0x320, "Firmware version" },
            { 0x321, "Lens serial number" }
        };

        //---------------------------
        // data for Leica type 9 cameras

        static Dictionary<int, string> kLabelsLeica9 = new Dictionary<int, string>()
        {
            { 0x304, "Focus distance" },
            { 0x311, "External sensor brightness value" },
            { 0x312, "Measured LV" },
            { 0x34C, "User profile" },
            { 0x359, "ISO selected" },
            { 0x35A, "F-number" },
            { 0x35B, "Correlated color temp" },
            { 0x35C, "Color tint" },
            { 0x35D, "White point" },
        };

        //---------------------------
        // data for Leica type 2 cameras (M8)

        static Dictionary<int, Dictionary<int, string>> kValuesLeica2 = new Dictionary<int, Dictionary<int, string>>()
        {
            { 0x300, new  Dictionary<int, string>() {
                { 1, "Fine" },
                { 2, "Basic" },
            } },

            { 0x302, new  Dictionary<int, string>() {
                { 1, "User Profile 1" },
                { 2, "User Profile 2" },
                { 3, "User Profile 3" },
                { 4, "User Profile 0 (Dynamic)" },
            } },

            { 0x304, new  Dictionary<int, string>() {
                { 0, "Auto or Manual" },
                { 1, "Daylight" },
                { 2, "Fluorescent" },
                { 3, "Tungsten" },
                { 4, "Flash" },
                { 10, "Cloudy" },
                { 11, "Shade" },
            } },

            { 0x310, new  Dictionary<int, string>() {
                { 1, "Elmarit-M 21mm f/2.8" },
                { 3, "Elmarit-M 28mm f/2.8 (III)" },
                { 4, "Tele-Elmarit-M 90mm f/2.8 (II)" },
                { 5, "Summilux-M 50mm f/1.4 (II)" },
                { 6, "Summicron-M 35mm f/2 (IV)" },
                { 7, "Summicron-M 90mm f/2 (II)" },
                { 9, "Elmarit-M 135mm f/2.8 (I/II)" },
                { 11, "Summaron-M 28mm f/5.6" },
                { 12, "Thambar-M 90mm f/2.2" },
                { 16, "Tri-Elmar-M 16-18-21mm f/4 ASPH." },
                { 23, "Summicron-M 50mm f/2 (III)" },
                { 24, "Elmarit-M 21mm f/2.8 ASPH." },
                { 25, "Elmarit-M 24mm f/2.8 ASPH." },
                { 26, "Summicron-M 28mm f/2 ASPH." },
                { 27, "Elmarit-M 28mm f/2.8 (IV)" },
                { 28, "Elmarit-M 28mm f/2.8 ASPH." },
                { 29, "Summilux-M 35mm f/1.4 ASPH." },
                { 30, "Summicron-M 35mm f/2 ASPH." },
                { 31, "Noctilux-M 50mm f/1" },
                { 32, "Summilux-M 50mm f/1.4 ASPH." },
                { 33, "Summicron-M 50mm f/2 (IV, V)" },
                { 34, "Elmar-M 50mm f/2.8" },
                { 35, "Summilux-M 75mm f/1.4" },
                { 36, "Apo-Summicron-M 75mm f/2 ASPH." },
                { 37, "Apo-Summicron-M 90mm f/2 ASPH." },
                { 38, "Elmarit-M 90mm f/2.8" },
                { 39, "Macro-Elmar-M 90mm f/4" },
                { 40, "Macro-Adapter M" },
                { 41, "Apo-Summicron-M 50mm f/2 ASPH." },
                { 42, "Tri-Elmar-M 28-35-50mm f/4 ASPH." },
                { 43, "Summarit-M 35mm f/2.5" },
                { 44, "Summarit-M 50mm f/2.5" },
                { 45, "Summarit-M 75mm f/2.5" },
                { 46, "Summarit-M 90mm f/2.5" },
                { 47, "Summilux-M 21mm f/1.4 ASPH." },
                { 48, "Summilux-M 24mm f/1.4 ASPH." },
                { 49, "Noctilux-M 50mm f/0.95 ASPH." },
                { 50, "Elmar-M 24mm f/3.8 ASPH." },
                { 51, "Super-Elmar-M 21mm f/3.4 Asph" },
                { 52, "Apo-Telyt-M 18mm f/3.8 ASPH." },
                { 53, "Apo-Telyt-M 135mm f/3.4" },
                { 58, "Noctilux-M 75mm f/1.25 ASPH." },
            } },

            { 0x325, new  Dictionary<int, string>() {
                { 0, "Not active" },
                { 1, "Active" },
            } },
        };

        //---------------------------
        // data for Leica type 4 cameras (M9)

        static Dictionary<int, Dictionary<int, string>> kValuesLeica4 = new Dictionary<int, Dictionary<int, string>>()
        {
            { 0x300a, new  Dictionary<int, string>() {
                { 0, "Low" },
                { 1, "Medium low" },
                { 2, "Normal" },
                { 3, "Medium high" },
                { 4, "High" }
            } },

            { 0x300b, new  Dictionary<int, string>() {
                { 0, "Off" },
                { 1, "Low" },
                { 2, "Normal" },
                { 3, "Medium high" },
                { 4, "High" },
            } },

            { 0x300d, new  Dictionary<int, string>() {
                { 0, "Low" },
                { 1, "Medium low" },
                { 2, "Normal" },
                { 3, "Medium high" },
                { 4, "High" },
                { 5, "Black & white" },
                { 6, "Vintage B&W" },
            } },

            { 0x3033, new  Dictionary<int, string>() {
                { 0, "Auto" },
                { 1, "Tungsten" },
                { 2, "Fluorescent" },
                { 3, "Daylight fluorescent" },
                { 4, "Daylight" },
                { 5, "Flash" },
                { 6, "Cloudy" },
                { 7, "Shade" },
                { 8, "Manual" },
                { 9, "Kelvin" },
            } },

            { 0x3034, new  Dictionary<int, string>() {
                { 94, "Basic" },
                { 97, "Fine" },
            } },

            { 0x303A, new  Dictionary<int, string>() {
                { 0, "5216 x 3472" },
                { 1, "3840 x 2592" },
                { 2, "2592 x 1728" },
                { 3, "1728 x 1152" },
                { 4, "1280 x 864" },
            } },

            { 0x3405, new  Dictionary<int, string>() {
                { 0, "" }
            } },

        };
    }
}
