/*
 * Turns the raw bytes and values of maker-note tags in the MakerNikon group into display text: a
 * label, a lookup value, or a multi-line description. labelToString and valueToString work from
 * static dictionaries keyed by the tag number. customDescription instead decodes the tag's rawData
 * byte by byte for a fixed set of tags, calling pcdToString for each picture-control field. Every
 * public method checks owner.exifGroup first and returns null for tags of any other group. It also
 * returns null for tags it does not handle, so any fallback formatting is left to the caller. The
 * dictionaries are filled once at type initialization and are only read afterwards.
 */
using System;

namespace Tools.Metadata
{
    /// <summary>
    /// Stateless apart from the static lookup tables declared at the end, so every method depends
    /// only on the MyExifTag passed in.
    /// </summary>
    public static class MetaNikon
    {
        /// <summary>
        /// Formats one picture-control setting that starts at rawData[index]: the decoded value,
        /// then the raw hex bytes passed through storedValueText. vers is the picture-control data
        /// format computed by customDescription. Format 2 and above use two bytes per field and
        /// formats below 2 use one, and callers advance their index by the same width. For example,
        /// vers 1 with byte 0x83 gives "3" plus the text for "0x83", and vers 2 with bytes 0x8A
        /// 0x0A gives 10 / 10 = "1.00" plus the text for "0x 8A 0A".
        /// </summary>
        public static string pcdToString(Rendering.Platform.MyExifTag theTag, int index, int vers)
        {
            string result, s;

            // A first byte of 0xFF marks the setting as not applicable in every format, and the
            // second byte is not examined for this check.
            if (theTag.rawData[index] == 0xFF)
                result = "n/a";
            else
            {
                if (vers >= 2)
                {
                    // The first byte is stored offset by 128, so 0x80 means zero; the second byte
                    // is a divisor that gives the value its fractional scale.
                    int value = theTag.rawData[index] - 128;
                    double denom = theTag.rawData[index + 1];
                    if (denom == 0.0)
                        result = (value - 128).ToString();
                    else
                        result = (value / denom).ToString("F2");
                }
                else
                    result = (theTag.rawData[index] - 128).ToString();
            }

            // The hex text mirrors the field width: "0xNN" for one byte and "0x NN NN" for two, so
            // a reader can see exactly which bytes were decoded.
            s = "0x" + ((vers >= 2) ? " " : "");
            s += theTag.rawData[index].ToString("X2");
            if (vers >= 2)
                s += " " + theTag.rawData[index + 1].ToString("X2");

            result += Rendering.Platform.MyExifTag.storedValueText(s);

            return result;
        }

        /// <summary>
        /// Returns the display label for a tag of the MakerNikon group, and null both for unlisted
        /// tag numbers and for tags owned by any other group.
        /// </summary>
        public static string labelToString(Rendering.Platform.MyExifTag theTag)
        {
            if (theTag.owner.exifGroup == Rendering.Platform.MyExifGroup.MakerNikon)
                if (kLabelsNikon.ContainsKey(theTag.exifTag))
                    return kLabelsNikon[theTag.exifTag]; // known

            return null; // unknown
        }

        /// <summary>
        /// Maps the integer value at position index to text through the per-tag table in
        /// kValuesNikon. It returns null when the tag is outside the group or has no table, and "N
        /// &lt;unknown&gt;" when the tag has a table but the value is missing from it.
        /// </summary>
        public static string valueToString(Rendering.Platform.MyExifTag theTag, int index)
        {
            if (theTag.owner.exifGroup == Rendering.Platform.MyExifGroup.MakerNikon)
            {
                if (kValuesNikon.ContainsKey(theTag.exifTag))
                {
                    int value = theTag.getValueAsInt32(index);

                    // Tags 131 (0x83) and 137 (0x89) hold bit flags, so their tables are keyed by
                    // single bits instead of whole values. A zero value skips this branch and is
                    // looked up directly, so 0 still maps to its own entry such as "Single-frame".
                    if (value != 0 && (theTag.exifTag == 131 || theTag.exifTag == 137))
                    {
                        string text = "";
                        // Walks the value and a one-bit mask together, shifting the value right as
                        // the mask moves left. The loop ends when no set bits remain or the next
                        // bit has no table entry, so set bits above the highest listed bit never
                        // appear. Example for tag 131 with value 6: bit 1 is clear, bit 2 adds "D"
                        // and bit 4 adds "G", giving "D, G".
                        for (int bit = 1; value != 0 && kValuesNikon[theTag.exifTag].ContainsKey(bit); value >>= 1, bit <<= 1)
                        {
                            if ((value & 1) != 0)
                            {
                                if (text.Length != 0) text += ", ";
                                text += kValuesNikon[theTag.exifTag][bit];
                            }
                        }
                        return text;//known or unknown
                    }

                    // Non-flag tags, and flag tags whose value is zero, use a single direct lookup
                    // of the whole value.
                    if (kValuesNikon[theTag.exifTag].ContainsKey(value))
                        return kValuesNikon[theTag.exifTag][value]; // known
                    return value.ToString() + " <unknown>"; // unknown
                }
            }

            return null; // zero components or not present
        }

        /// <summary>
        /// Builds free-form descriptions for MakerNikon tags whose raw bytes hold structured data
        /// rather than one simple value. Each tag number has its own block, and blocks that cannot
        /// decode the data fall through to later checks. Tags flagged with isUnknown end in a
        /// generic byte dump; anything else ends in null.
        /// </summary>
        public static string customDescription(Rendering.Platform.MyExifTag theTag)
        {
            if (theTag.owner.exifGroup == Rendering.Platform.MyExifGroup.MakerNikon)
            {
                // This tag and 0x004E are summarised rather than decoded, and 0x004E also reports
                // its size as bytesPerComponent * numComponents bytes.
                if (theTag.exifTag == 0x0011)
                    return "<metadata>";

                if (theTag.exifTag == 0x004E)
                    return "<metadata> (" + (theTag.bytesPerComponent * theTag.numComponents).ToString() + " bytes)";

                // These tags share one layout: three signed bytes read as value * (denom1 /
                // denom2), plus an optional fourth signed byte that is only echoed. Only one-byte
                // components with at least three entries are decoded; anything else falls through
                // and ends in null.
                if (theTag.exifTag == 0x000D || theTag.exifTag == 0x000E || theTag.exifTag == 0x0012
                    || theTag.exifTag == 0x0017 || theTag.exifTag == 0x0018 || theTag.exifTag == 0x001C
                    || theTag.exifTag == 0x008B)
                {
                    if (theTag.bytesPerComponent == 1 && theTag.numComponents >= 3)
                    {
                        // Casting to sbyte makes bytes of 0x80 and above negative, so 0xFA reads
                        // as -6 rather than 250.
                        int value = (sbyte)theTag.rawData[0];
                        int denom1 = (sbyte)theTag.rawData[1];
                        int denom2 = (sbyte)theTag.rawData[2];
                        // Guarded so that a zero second divisor gives 0 instead of a division by
                        // zero. Example: bytes 06 01 06 give 6 * (1 / 6) = 1, and FA 01 06 give
                        // -1.
                        double result = (denom2 == 0) ? 0.0 : (value * ((double)denom1 / denom2));
                        // The raw numbers are kept in decimal next to the computed result, so the
                        // decoded value can be checked against its source bytes.
                        string text = value.ToString() + " " + denom1.ToString() + " " + denom2.ToString(); // raw data
                        if (theTag.numComponents >= 4)
                        {
                            int expo = (sbyte)theTag.rawData[3];
                            text += " " + expo.ToString();
                        }
                        // Rounds to three decimals before display, so 6 * (1 / 3) shows as 2 and
                        // not as a long binary fraction.
                        return Math.Round(result, 3).ToString() + Rendering.Platform.MyExifTag.storedValueText(text);
                    }
                }

                // Vibration-reduction block: four version characters, then single-byte settings at
                // offsets 4, 6 and 8. Each setting is added only when numComponents shows that its
                // byte is present.
                if (theTag.exifTag == 0x001F)
                {
                    if (theTag.bytesPerComponent == 1 && theTag.numComponents >= 4)
                    {
                        string s = "VR info version: ";
                        s += ((char)theTag.rawData[0]).ToString();
                        s += ((char)theTag.rawData[1]).ToString();
                        s += ((char)theTag.rawData[2]).ToString();
                        s += ((char)theTag.rawData[3]).ToString();

                        // Offsets 4, 6 and 8 are the decoded settings, and the bytes at 5 and 7
                        // are not shown in any form.
                        if (theTag.numComponents > 4)
                        {
                            string[] vals = { "n/a", "On", "Off" };
                            s += "\n";
                            s += "Vibration reduction: ";
                            // The bound check keeps the array index valid, and larger codes are
                            // printed as numbers marked unknown.
                            if (theTag.rawData[4] < 3)
                                s += vals[theTag.rawData[4]]; // known
                            else
                                s += theTag.rawData[4].ToString() + " <unknown>"; // unknown
                        }

                        if (theTag.numComponents > 6)
                        {
                            string[] vals = { "Normal", "On", "Active", "Sport" };
                            s += "\n";
                            s += "VR mode: ";
                            if (theTag.rawData[6] < 4)
                                s += vals[theTag.rawData[6]]; // known
                            else
                                s += theTag.rawData[6].ToString() + " <unknown>"; // unknown
                        }

                        if (theTag.numComponents > 8)
                        {
                            string[] vals = { "0 <unknown>", "1 <unknown>", "In-body", "In-body + Lens" };
                            s += "\n";
                            s += "VR type: ";
                            if (theTag.rawData[8] < 4)
                                s += vals[theTag.rawData[8]]; // known
                            else
                                s += theTag.rawData[8].ToString() + " <unknown>"; // unknown
                        }

                        // Everything from offset 9 onward is listed in decimal when it is 16 bytes
                        // or fewer, and only counted when it is longer. Because bytesPerComponent
                        // is 1 here, numComponents - 9 is the byte count.
                        if (theTag.numComponents > 9)
                        {
                            int remain = theTag.numComponents - 9;
                            s += "\n";
                            s += "Other:";
                            if (remain <= 16)
                            {
                                for (int i = 0; i < remain; ++i)
                                    s += " " + theTag.rawData[i + 9].ToString();
                            }
                            else
                            {
                                s += " " + remain.ToString() + " bytes";
                            }
                        }

                        return s;
                    }
                }

                // ISO info needs at least six one-byte components. It holds one ISO byte with a
                // 16-bit expansion code at offset 4, and a second pair at offsets 6 and 10 when
                // there are 12 or more bytes.
                if (theTag.exifTag == 0x0025)
                {
                    if (theTag.bytesPerComponent == 1 && theTag.numComponents >= 6)
                    {
                        string s = "ISO: ";
                        // The stored byte is put on a scale of twelfths with an offset of 5 before
                        // apexToShutter converts it. The result is multiplied by 100 to give the
                        // displayed ISO figure.
                        double dv = Rendering.Platform.MyExifTag.apexToShutter(theTag.rawData[0] / 12.0 - 5.0) * 100.0;
                        // Rounds half away from zero, so 199.6 becomes 200 and -2.5 becomes -3.
                        int iv = (int)(dv + ((dv < 0) ? -0.5 : 0.5));
                        s += iv.ToString();
                        s += Rendering.Platform.MyExifTag.storedValueText(theTag.rawData[0].ToString());
                        s += "\n";
                        s += "ISO expansion: ";
                        // The expansion code is a 16-bit value read through getValueUShort, and it
                        // matches kISOExpansion keys such as 0x0101.
                        int exp = theTag.getValueUShort(4, true);
                        if (kISOExpansion.ContainsKey(exp))
                            s += kISOExpansion[exp]; // known
                        else
                            s += exp.ToString() + " <unknown>"; // unknown

                        if (theTag.numComponents >= 12)
                        {
                            s += "\n";
                            s += "ISO 2: ";
                            dv = Rendering.Platform.MyExifTag.apexToShutter(theTag.rawData[6] / 12.0 - 5.0) * 100.0;
                            iv = (int)(dv + ((dv < 0) ? -0.5 : 0.5));
                            s += iv.ToString();
                            s += Rendering.Platform.MyExifTag.storedValueText(theTag.rawData[6].ToString());
                            s += "\n";
                            s += "ISO expansion 2: ";
                            exp = theTag.getValueUShort(10, true);
                            if (kISOExpansion.ContainsKey(exp))
                                s += kISOExpansion[exp]; // known
                            else
                                s += exp.ToString() + " <unknown>"; // unknown
                        }

                        return s;
                    }
                }

                // HDR info needs at least six one-byte components: four version characters, then
                // the HDR mode byte at offset 4 and the level byte at offset 5. Optional bytes at
                // 6 and 7 follow when present.
                if (theTag.exifTag == 0x0035)
                {
                    if (theTag.bytesPerComponent == 1 && theTag.numComponents >= 6)
                    {
                        // The length chooses between two meanings of the same bytes. Exactly six
                        // bytes uses the Normal/Low/High labels, and a longer block uses EV steps
                        // with 0x30 for Auto and 0xFF for n/a. For example, a level byte of 2
                        // shows "Low" in a six-byte block and "2 EV" in a longer one.
                        bool def = (theTag.numComponents == 6); // strange if false
                        string s = "HDR info version: ";
                        s += ((char)theTag.rawData[0]).ToString();
                        s += ((char)theTag.rawData[1]).ToString();
                        s += ((char)theTag.rawData[2]).ToString();
                        s += ((char)theTag.rawData[3]).ToString();
                        s += "\n";
                        s += "HDR: ";
                        if (theTag.rawData[4] == 0x00)
                            s += "Off";
                        else if (theTag.rawData[4] == 0x01)
                            s += "On (normal)";
                        else if (theTag.rawData[4] == 0x30 && !def)
                            s += "Auto";
                        else
                            s += theTag.rawData[4].ToString() + " <unknown>"; // unknown
                        s += "\n";
                        s += "HDR level: ";
                        if (theTag.rawData[5] == 0x00)
                            s += def ? "n/a" : "Auto";
                        else if (theTag.rawData[5] == 0x01)
                            s += def ? "Normal" : "1 EV";
                        else if (theTag.rawData[5] == 0x02)
                            s += def ? "Low" : "2 EV";
                        else if (theTag.rawData[5] == 0x03)
                            s += def ? "High" : "3 EV";
                        else if (theTag.rawData[5] == 0x04 && def)
                            s += "High+";
                        else if (theTag.rawData[5] == 0x05 && def)
                            s += "Auto";
                        else if (theTag.rawData[5] == 0xFF && !def)
                            s += "n/a";
                        else
                            s += theTag.rawData[5].ToString() + " <unknown>"; // unknown

                        // Smoothing and the second level exist only in the longer layout, so each
                        // is read only when its byte lies within numComponents.
                        if (theTag.numComponents > 6)
                        {
                            s += "\n";
                            s += "HDR smoothing: ";
                            if (theTag.rawData[6] == 0x00)
                                s += "Off";
                            else if (theTag.rawData[6] == 0x01)
                                s += "Normal";
                            else if (theTag.rawData[6] == 0x02)
                                s += "Low";
                            else if (theTag.rawData[6] == 0x03)
                                s += "High";
                            else if (theTag.rawData[6] == 0x30)
                                s += "Auto";
                            else if (theTag.rawData[6] == 0xFF)
                                s += "n/a";
                            else
                                s += theTag.rawData[6].ToString() + " <unknown>"; // unknown
                        }

                        if (theTag.numComponents > 7)
                        {
                            s += "\n";
                            s += "HDR level 2: ";
                            if (theTag.rawData[7] == 0x00)
                                s += "Auto";
                            else if (theTag.rawData[7] == 0x01)
                                s += "1 EV";
                            else if (theTag.rawData[7] == 0x02)
                                s += "2 EV";
                            else if (theTag.rawData[7] == 0x03)
                                s += "3 EV";
                            else if (theTag.rawData[7] == 0xFF)
                                s += "n/a";
                            else
                                s += theTag.rawData[7].ToString() + " <unknown>"; // unknown
                        }

                        return s; // known or unknown
                    }
                }

                // A retouch history made only of zero bytes is shown as "None". If any byte is
                // non-zero, no later block handles 0x009E, so the method returns null.
                if (theTag.exifTag == 0x009E)
                {
                    bool zeroes = true;
                    int components = theTag.numComponents * theTag.bytesPerComponent; // in bytes
                    // Scans at most numComponents * bytesPerComponent bytes and stops at the first
                    // non-zero one; a zero-length tag counts as all zeros.
                    for (int i = 0; i < components && zeroes; ++i) if (theTag.rawData[i] != 0) zeroes = false;
                    if (zeroes)
                        return "None";
                }

                // Lens tag with exactly four components, joined as "min - max mm   f/ min - max".
                // Each element is formatted by MetaEXIF.valueToString.
                if (theTag.exifTag == 0x0084 && theTag.numComponents == 4)
                    return MetaEXIF.valueToString(theTag, 0) + " - " + MetaEXIF.valueToString(theTag, 1)
                        + " mm   f/ " + MetaEXIF.valueToString(theTag, 2) + " - " + MetaEXIF.valueToString(theTag, 3);

                // Crop tag with exactly seven components. Element 0 is formatted by
                // MetaEXIF.valueToString, and elements 1 to 6 are shown as the full size, the
                // cropped size and the pixel origin.
                if (theTag.exifTag == 0x001B && theTag.numComponents == 7)
                    return MetaEXIF.valueToString(theTag, 0) + " ("
                        + theTag.valueToString(1, false) + "x" + theTag.valueToString(2, false) + " cropped to "
                        + theTag.valueToString(3, false) + "x" + theTag.valueToString(4, false) + " at pixel "
                        + theTag.valueToString(5, false) + "," + theTag.valueToString(6, false) + ")";

                // World time must be exactly four bytes: a signed 16-bit offset in minutes, then a
                // daylight-saving byte and a date-order byte.
                if (theTag.exifTag == 0x0024 && theTag.numComponents * theTag.bytesPerComponent == 4)
                {
                    string[] kStringsDst = { "No", "Yes", "-" };
                    string[] kStringsDateTime = { "Y/M/D", "M/D/Y", "D/M/Y", "-/-/-" };

                    // The offset is split into hours and minutes with / and %, so 540 gives
                    // "09:00" and -300 gives "-05:00".
                    int value16 = theTag.getValueShort(0, false);
                    // Both bytes are clamped to the last array slot, so values out of range show
                    // as "-" or "-/-/-" instead of indexing past the arrays.
                    int value8 = (theTag.rawData[2] >= 2) ? 2 : theTag.rawData[2];
                    int value8b = (theTag.rawData[3] >= 3) ? 3 : theTag.rawData[3];

                    string result = "Time zone: " + (value16 / 60).ToString("D2") + ":" + (value16 % 60).ToString("D2") + "\n";
                    result += "Daylight savings: " + kStringsDst[value8] + "\n";
                    result += "Display format: " + kStringsDateTime[value8b];

                    return result;
                }

                // Picture-control data: a byte-oriented record whose total length selects one of
                // four layouts. idx tracks the read position through fixed-width fields, and any
                // bytes left after the last known field are dumped at the end.
                if (theTag.exifTag == 0x0023 || theTag.exifTag == 0x00BD)
                {
                    if (theTag.numComponents * theTag.bytesPerComponent >= 4)
                    {
                        int components = theTag.numComponents * theTag.bytesPerComponent; // in bytes
                        // The length thresholds line up with the bytes each layout consumes.
                        // Format 1 (58 to 66 bytes) ends at offset 58, format 2 (67 to 74) at 67,
                        // and format 3 (75 and up) at 75, while anything under 58 is format 0.
                        // Format 0 decodes only the version, and the rest of its bytes go to the
                        // trailing dump.
                        int dataFormat = (components < 58) ? 0 : ((components < 67) ? 1 : ((components < 75) ? 2 : 3));

                        int idx = 0; // idx is incremented to point to the next byte
                        string res = "";

                        string str = System.Text.Encoding.ASCII.GetString(theTag.rawData, idx, 4);
                        res += "\n" + "Picture control version: " + str;
                        // Format 3 reserves eight bytes for the version field, while the other
                        // formats reserve four.
                        idx += (dataFormat >= 3) ? 8 : 4;
            
                        if (dataFormat > 0)
                        {
                            // The name and base are NUL-terminated ASCII inside fixed 20-byte
                            // slots, so the length is counted up to the first zero byte but never
                            // past 20.
                            int stLen = 0;
                            while (stLen < 20 && theTag.rawData[idx + stLen] != 0) ++stLen;
                            str = System.Text.Encoding.ASCII.GetString(theTag.rawData, idx, stLen);
                            res += "\n" + "Picture control name: " + str;
                            // idx always moves a full slot, whatever the string length, so later
                            // fields keep their fixed offsets.
                            idx += 20;

                            stLen = 0;
                            while (stLen < 20 && theTag.rawData[idx + stLen] != 0) ++stLen;
                            str = System.Text.Encoding.ASCII.GetString(theTag.rawData, idx, stLen);
                            res += "\n" + "Picture control base: " + str;
                            // Skips the base slot plus padding: 24 bytes in total, or 26 in format
                            // 3. The adjust byte then sits at offset 48 in formats 1 and 2, and at
                            // 54 in format 3.
                            idx += (dataFormat >= 3) ? 26 : 24;

                            res += "\n" + "Picture control adjust: ";
                            // Table keys are ints, and the byte converts implicitly, so any code
                            // outside kPCD_Adjust is printed as a number.
                            if (kPCD_Adjust.ContainsKey(theTag.rawData[idx]))
                                res += kPCD_Adjust[theTag.rawData[idx]]; // known
                            else
                                res += theTag.rawData[idx].ToString() + " <unknown>"; // unknown
                            ++idx;

                            res += "\n" + "Picture control quick adjust: ";
                            // Passing dataFormat as vers makes pcdToString read the same one or
                            // two bytes that the following line skips. The two must stay in step,
                            // or every later field is misread.
                            res += pcdToString(theTag, idx, dataFormat);
                            idx += (dataFormat >= 2) ? 2 : 1;

                            res += "\n" + "Sharpness: ";
                            res += pcdToString(theTag, idx, dataFormat);
                            idx += (dataFormat >= 2) ? 2 : 1;

                            // Mid-range sharpness exists only in format 3, and clarity only in
                            // formats 2 and 3; both are always two bytes wide.
                            if (dataFormat >= 3)
                            {
                                res += "\n" + "Mid-range sharpness: ";
                                res += pcdToString(theTag, idx, dataFormat);
                                idx += 2;
                            }

                            if (dataFormat >= 2)
                            {
                                res += "\n" + "Clarity: ";
                                res += pcdToString(theTag, idx, dataFormat);
                                idx += 2;
                            }

                            res += "\n" + "Contrast: ";
                            res += pcdToString(theTag, idx, dataFormat);
                            idx += (dataFormat >= 2) ? 2 : 1;

                            res += "\n" + "Brightness: ";
                            res += pcdToString(theTag, idx, dataFormat);
                            idx += (dataFormat >= 2) ? 2 : 1;

                            res += "\n" + "Saturation: ";
                            res += pcdToString(theTag, idx, dataFormat);
                            idx += (dataFormat >= 2) ? 2 : 1;

                            // The label changes with the format ("Hue" or "Hue adjustment"), while
                            // the decoding is the same.
                            res += "\n" + "Hue" + ((dataFormat >= 2) ? ": " : " adjustment: ");
                            res += pcdToString(theTag, idx, dataFormat);
                            idx += (dataFormat >= 2) ? 2 : 1;

                            // Filter and toning effects are single enumerated bytes in every
                            // format, so each advances idx by exactly one.
                            res += "\n" + "Filter effect: ";
                            if (kPCD_Filter.ContainsKey(theTag.rawData[idx]))
                                res += kPCD_Filter[theTag.rawData[idx]]; // known
                            else
                                res += theTag.rawData[idx].ToString() + " <unknown>"; // unknown
                            ++idx;

                            res += "\n" + "Toning effect: ";
                            if (kPCD_Toning.ContainsKey(theTag.rawData[idx]))
                                res += kPCD_Toning[theTag.rawData[idx]]; // known
                            else
                                res += theTag.rawData[idx].ToString() + " <unknown>"; // unknown
                            ++idx;

                            // After toning saturation, idx equals the size that picked the format:
                            // 58, 67 or 75.
                            res += "\n" + "Toning saturation: ";
                            res += pcdToString(theTag, idx, dataFormat);
                            idx += (dataFormat >= 2) ? 2 : 1;

                            // Longer format-3 records are read in three steps. From 79 bytes,
                            // offsets 75 to 78 are decoded as two two-byte fields. From 90 bytes,
                            // offsets 79 to 89 are shown as raw hex. Then two-byte fields follow
                            // up to offset 100.
                            if (dataFormat >= 3 && components >= 79)
                            {
                                res += "\n" + "Unknown: ";
                                res += pcdToString(theTag, idx, dataFormat);
                                idx += 2;

                                res += "\n" + "Unknown: ";
                                res += pcdToString(theTag, idx, dataFormat);
                                idx += 2;
                            }

                            if (dataFormat >= 3 && components >= 90)
                            {
                                res += "\n" + "Unknown: 0x";
                                while (idx < 90)
                                {
                                    res += " " + theTag.rawData[idx].ToString("X2");
                                    ++idx;
                                }
                            }

                            // Stops before offset 100 and before the last two bytes. For a
                            // 100-byte record, pairs are decoded at 90, 92, 94 and 96, and bytes
                            // 98 and 99 are left for the trailing dump.
                            while (dataFormat >= 3 && idx < 100 && idx < (components - 2))
                            {
                                res += "\n" + "Unknown: ";
                                res += pcdToString(theTag, idx, dataFormat);
                                idx += 2;
                            }
                        }
                        //end of summary block

                        if (idx < components)
                        {
                            // Any undecoded tail is shown as hex when it is 16 bytes or fewer and
                            // as a byte count when longer; several other blocks below repeat this
                            // rule.
                            res += "\n" + "Unknown:";
                            if ((components - idx) <= 16)
                            {
                                res += " 0x";
                                while (idx < components)
                                {
                                    res += " " + theTag.rawData[idx].ToString("X2");
                                    ++idx;
                                }
                            }
                            else
                            {
                                res += " " + ((components - idx)).ToString() + " bytes";
                            }
                        }

                        return res;
                    }
                }

                // NEF compression block: up to 10 printable ASCII firmware characters, then a
                // compression code. A block of at least 11 bytes is required, since index 10 is
                // read.
                if (theTag.exifTag == 0x0051)
                {
                    // components counts bytes, so the 11-byte minimum applies whatever the
                    // component size.
                    if (theTag.numComponents * theTag.bytesPerComponent >= 11)
                    {
                        int components = theTag.numComponents * theTag.bytesPerComponent; // in bytes

                        int idx = 0; // idx is incremented to point to the next byte

                        // Counts leading printable ASCII bytes (32 to 126) up to ten, so the
                        // version string ends at the first control or high byte.
                        int stLen = 0; // firmware version block
                        while (stLen < 10
                            && theTag.rawData[stLen] >= 32 && theTag.rawData[stLen] < 127)
                            ++stLen;
                        string str = System.Text.Encoding.ASCII.GetString(theTag.rawData, 0, stLen);

                        string res = "\n" + "Firmware version: " + str;
                        // The compression code is looked for at offset 10, whatever the length of
                        // the firmware string.
                        idx = 10;

                        // there can be an extra padding 0 byte after the firmware version
                        if (theTag.rawData[idx] == 0 && components >= 12)
                            ++idx;

                        // Uses the same table that valueToString uses for tag 0x0051, keyed by the
                        // single compression byte.
                        res += "\n" + "NEF compression: ";
                        if (kValuesNikon.ContainsKey(theTag.exifTag)
                            && kValuesNikon[theTag.exifTag].ContainsKey(theTag.rawData[idx]))
                                res += kValuesNikon[theTag.exifTag][theTag.rawData[idx]]; // known
                        else
                            res += theTag.rawData[idx].ToString() + " <unknown>"; // unknown

                        // The trailing dump starts at 12 whether or not the padding byte was
                        // skipped. An 11-byte block therefore has no tail, and a 12-byte block
                        // never shows offset 11 as unknown.
                        idx = 12; // bump into next expected block
                        //end of summary block

                        if (idx < components)
                        {
                            res += "\n" + "Unknown:";
                            if ((components - idx) <= 16)
                            {
                                res += " 0x";
                                while (idx < components)
                                {
                                    res += " " + theTag.rawData[idx].ToString("X2");
                                    ++idx;
                                }
                            }
                            else
                            {
                                res += " " + (components - idx).ToString() + " bytes";
                            }
                        }

                        return res;
                    }
                }

                // Burst group block: at least six bytes, with four ASCII version bytes followed by
                // a 16-bit group number.
                if (theTag.exifTag == 0x0056)
                {
                    if (theTag.numComponents * theTag.bytesPerComponent >= 6)
                    {
                        int components = theTag.numComponents * theTag.bytesPerComponent;//in bytes

                        int idx = 0; // idx is incremented to point to the next byte

                        string res = "";

                        string str = System.Text.Encoding.ASCII.GetString(theTag.rawData, idx, 4);
                        res += "\n" + "Firmware version: " + str;
                        idx += 4;

                        int val = 0;
                        // The byte order follows the owning group's isLittleEndian flag. Bytes 34
                        // 12 read as 0x1234 = 4660 in little-endian order and as 0x3412 in
                        // big-endian order.
                        if (theTag.owner.isLittleEndian)
                            val = (theTag.rawData[idx+1] << 8) | theTag.rawData[idx];
                        else
                            val = (theTag.rawData[idx] << 8) | theTag.rawData[idx+1];
                        res += "\n" + "Burst group ID: " + val.ToString();
                        idx += 2;
                        //end of summary block

                        if (idx < components)
                        {
                            res += "\n" + "Unknown:";
                            if ((components - idx) <= 16)
                            {
                                res += " 0x";
                                while (idx < components)
                                {
                                    res += " " + theTag.rawData[idx].ToString("X2");
                                    ++idx;
                                }
                            }
                            else
                            {
                                res += " " + ((components - idx)).ToString() + " bytes";
                            }
                        }

                        return res;
                    }
                }

                // Set by blocks that recognise a tag but cannot parse its data, so the tag is
                // still shown as a raw dump below instead of null.
                bool isUnknown = false;

                // An 8-byte record: a 16-bit year in the group's byte order, then single bytes for
                // month, day, hour, minute and second. Byte 7 is not shown.
                if (theTag.exifTag == 0x00B6) // Power-up time
                {
                    if (theTag.numComponents * theTag.bytesPerComponent == 8)
                    {
                        int year;
                        // Little-endian bytes 01 02 make 0x0201 = 513, and big-endian order makes
                        // 0x0102.
                        if (theTag.owner.isLittleEndian)
                            year = (theTag.rawData[1] << 8) | theTag.rawData[0];
                        else
                            year = (theTag.rawData[0] << 8) | theTag.rawData[1];
                        // "D2" pads each byte to two digits, and values above 99 print in full.
                        return year.ToString() + "-" + theTag.rawData[2].ToString("D2") + "-" + theTag.rawData[3].ToString("D2")
                            + " " + theTag.rawData[4].ToString("D2")
                            + ":" + theTag.rawData[5].ToString("D2")
                            + ":" + theTag.rawData[6].ToString("D2");
                    }
                    // Reached only when the size is not 8 bytes, so the data is dumped rather than
                    // dropped.
                    isUnknown = true;
                }

                // Versioned record tags: decoded only when the first four bytes are printable
                // ASCII. Only the version is interpreted, except for file info, and the rest is
                // dumped.
                if (theTag.exifTag == 0x0091 || theTag.exifTag == 0x0097 || theTag.exifTag == 0x0098 || theTag.exifTag == 0x00A8
                    || theTag.exifTag == 0x00B0 || theTag.exifTag == 0x00B7 || theTag.exifTag == 0x00B8 || theTag.exifTag == 0x00BB)
                {
                    // The printable check stands in for a format test, so a record that does not
                    // start with a readable version goes to the generic dump instead.
                    if (theTag.numComponents >= 4 &&
                        theTag.rawData[0] >= 32 && theTag.rawData[0] < 127 &&
                        theTag.rawData[1] >= 32 && theTag.rawData[1] < 127 &&
                        theTag.rawData[2] >= 32 && theTag.rawData[2] < 127 &&
                        theTag.rawData[3] >= 32 && theTag.rawData[3] < 127)
                    {
                        int components = theTag.numComponents * theTag.bytesPerComponent; // in bytes

                        int idx = 0; // idx is incremented to point to the next byte

                        string res = "";
                        // The final else cannot be reached with the tag list above; every tag in
                        // that list has its own label.
                        if (theTag.exifTag == 0x0091)
                            res += "Shot info version: ";
                        else if (theTag.exifTag == 0x0097)
                            res += "Color balance version: ";
                        else if (theTag.exifTag == 0x0098)
                            res += "Lens data version: ";
                        else if (theTag.exifTag == 0x00A8)
                            res += "Flash info version: ";
                        else if (theTag.exifTag == 0x00B0)
                            res += "Multi exposure version: ";
                        else if (theTag.exifTag == 0x00B7)
                            res += "AF info 2 version: ";
                        else if (theTag.exifTag == 0x00B8)
                            res += "File info version: ";
                        else if (theTag.exifTag == 0x00BB)
                            res += "Retouch info version: ";
                        else
                            res += "Version: ";
                        res += System.Text.Encoding.ASCII.GetString(theTag.rawData, idx, 4);
                        idx += 4;

                        // The file-info fields are taken only when at least six bytes follow the
                        // version. They are read with getValueUShort at indices 2, 3 and 4, and
                        // idx then moves past those six bytes.
                        if (theTag.exifTag == 0x00B8 && (components - idx) >= 6)
                        {
                            int val = theTag.getValueUShort(2, false);
                            res += "\n" + "Memory card number: " + val.ToString();
                            val = theTag.getValueUShort(3, false);
                            res += "\n" + "Directory number: " + val.ToString();
                            val = theTag.getValueUShort(4, false);
                            res += "\n" + "File number: " + val.ToString();
                            idx += 6;
                        }

                        // Trailing bytes after the decoded fields use the same 16-byte rule of hex
                        // versus count.
                        if (idx < components)
                        {
                            res += "\n" + "Unknown:";
                            if ((components - idx) <= 16)
                            {
                                res += " 0x";
                                while (idx < components)
                                {
                                    res += " " + theTag.rawData[idx].ToString("X2");
                                    ++idx;
                                }
                            }
                            else
                            {
                                res += " " + ((components - idx)).ToString() + " bytes";
                            }
                        }

                        return res;
                    }
                    // Reached when numComponents is below 4 or the version is not printable.
                    isUnknown = true;
                }

                // AF fine tune needs one-byte components and at least four of them: a mode, an
                // index, and two signed adjustments.
                if (theTag.exifTag == 0x00B9 && theTag.bytesPerComponent == 1 && theTag.numComponents >= 4) // AF tune
                {
                    string[] vals = { "Off", "On (1)", "On (2)", "On (zoom)" };
                    string s = "AF fine tune: ";
                    if (theTag.rawData[0] < 4)
                        s += vals[theTag.rawData[0]]; // known
                    else
                        s += theTag.rawData[0].ToString() + " <unknown>"; // unknown
                    s += "\n" + "AF fine tune index: ";
                    // 0xFF marks the index as not applicable, and any other byte is printed as a
                    // plain number.
                    s += (theTag.rawData[1] == 0xFF) ? "n/a" : theTag.rawData[1].ToString();
                    s += "\n" + "AF fine tune adj: ";
                    // Signed bytes with an explicit plus sign for positive values: 0x05 shows
                    // "+5", 0xFE shows "-2", and 0 shows "0".
                    int val = (sbyte)theTag.rawData[2];
                    s += ((val > 0) ? "+" : "") + val.ToString();
                    s += "\n" + "AF fine tune adj tele: ";
                    val = (sbyte)theTag.rawData[3];
                    s += ((val > 0) ? "+" : "") + val.ToString();

                    // numComponents - 4 is the byte count of the tail, because bytesPerComponent
                    // is 1 for this block.
                    int remain = theTag.numComponents - 4;
                    if (remain != 0)
                    {
                        s += "\n" + "Unknown:";
                        if (remain <= 16)
                        {
                            s += " 0x";
                            for (int i = 0; i < remain; ++i)
                                s += " " + theTag.rawData[i + 4].ToString("X2");
                        }
                        else
                        {
                            s += " " + remain.ToString() + " bytes";
                        }
                    }

                    return s; // known or unknown
                }

                // Curve data is never decoded, only dumped.
                if (theTag.exifTag == 0x008C) // Curve data
                    isUnknown = true;

                // The generic dump: more than 16 bytes shows only the count, and 16 or fewer shows
                // every byte as "0x 01 02 ...". A tag with zero components skips this and returns
                // null.
                if (isUnknown && theTag.numComponents != 0)
                {
                    int components = theTag.numComponents * theTag.bytesPerComponent; // in bytes
                    if (components > 16)
                    {
                        return components.ToString() + " bytes"; // unknown
                    }
                    else
                    {
                        string s = "0x";
                        for (int i = 0; i < components; ++i)
                            s += " " + theTag.rawData[i].ToString("X2");
                        return s; // unknown
                    }
                }
            }

            // Also reached by MakerNikon tags whose block declined to decode them without setting
            // isUnknown, such as a wrong-size block from the 0x000D group.
            return null; // unknown tag
        }

        /// <summary>
        /// Tag number to label for the MakerNikon group, read only by labelToString. Some labels
        /// appear under more than one tag (for example "Serial number", "NEF compression" and
        /// "Picture control data"), so a label alone does not identify a tag.
        /// </summary>
        static System.Collections.Generic.Dictionary<int, string> kLabelsNikon = new System.Collections.Generic.Dictionary<int, string>()
        {
            {0x0001, "Maker note version"},
            {0x0002, "ISO"},
            {0x0003, "Color mode"},
            {0x0004, "Quality"},
            {0x0005, "White balance"},
            {0x0006, "Sharpness"},
            {0x0007, "Focus mode"},
            {0x0008, "Flash setting"},
            {0x0009, "Flash type"},
            {0x000B, "White balance fine tune"},
            {0x000C, "WB_RB levels"},
            {0x000D, "Program shift"},
            {0x000E, "Exposure difference"},
            {0x000F, "ISO selection"},
            {0x0010, "Data dump"},
            {0x0011, "Preview IFD"},
            {0x0012, "Flash exposure comp"},
            {0x0013, "ISO setting"},
            {0x0014, "Color balance A"},
            {0x0016, "Image boundary"},
            {0x0017, "External flash exposure comp"},
            {0x0018, "Flash exposure bracket value"},
            {0x0019, "Exposure bracket value"},
            {0x001A, "Image processing"},
            {0x001B, "Crop hi-speed"},
            {0x001C, "Exposure tuning"},
            {0x001D, "Serial number"},
            {0x001E, "Color space"},
            {0x001F, "VR info"},
            {0x0020, "Image authentication"},
            {0x0021, "Face detect"},
            {0x0022, "Active D-Lighting"},
            {0x0023, "Picture control data"},
            {0x0024, "World time"},
            {0x0025, "ISO info"},
            {0x002A, "Vignette control"},
            {0x002B, "Distort info"},
            {0x002C, "Unknown info"},
            {0x0032, "Unknown info 2"},
            {0x0034, "Shutter mode"},
            {0x0035, "HDR info"},
            {0x0037, "Mechanical shutter count"},
            {0x0039, "Location info"},
            {0x003D, "Black level"},
            {0x003E, "Image size RAW"},
            {0x003F, "White balance fine tune"},
            {0x0045, "Crop area"},
            {0x004E, "Nikon settings"},
            {0x004F, "Color temperature auto"},
            {0x0051, "NEF compression"},
            {0x0056, "Burst group ID"},
            {0x0080, "Image adjustment"},
            {0x0081, "Tone comp"},
            {0x0082, "Auxiliary lens"},
            {0x0083, "Lens type"},
            {0x0084, "Lens"},
            {0x0085, "Manual focus distance"},
            {0x0086, "Digital zoom"},
            {0x0087, "Flash mode"},
            {0x0088, "AF info"},
            {0x0089, "Shooting mode"},
            {0x008B, "Lens f-stops"},
            {0x008C, "Contrast curve"},
            {0x008D, "Color hue"},
            {0x008F, "Scene mode"},
            {0x0090, "Light source"},
            {0x0091, "Shot info"},
            {0x0092, "Hue adjustment"},
            {0x0093, "NEF compression"},
            {0x0094, "Saturation adj"},
            {0x0095, "Noise reduction"},
            {0x0096, "NEF linearization table"},
            {0x0097, "Color balance"},
            {0x0098, "Lens data"},
            {0x0099, "Raw image center"},
            {0x009A, "Sensor pixel size"},
            {0x009C, "Scene assist"},
            {0x009D, "Date stamp mode"},
            {0x009E, "Retouch history"},
            {0x00A0, "Serial number"},
            {0x00A2, "Image data size"},
            {0x00A5, "Image count"},
            {0x00A6, "Deleted image count"},
            {0x00A7, "Shutter count"},
            {0x00A8, "Flash info"},
            {0x00A9, "Image optimization"},
            {0x00AA, "Saturation"},
            {0x00AB, "Vari program"},
            {0x00AC, "Image stabilization"},
            {0x00AD, "AF response"},
            {0x00B0, "Multi exposure"},
            {0x00B1, "High ISO noise reduction"},
            {0x00B3, "Toning effect"},
            {0x00B6, "Power-up time"},
            {0x00B7, "AF info 2"},
            {0x00B8, "File info"},
            {0x00B9, "AF tune"},
            {0x00BB, "Retouch info"},
            {0x00BD, "Picture control data"},
            {0x00BF, "Silent photography"},
            {0x00C3, "Barometer info"},

            {0x0E00, "Print IM"},
            {0x0E01, "Nikon capture data"},
            {0x0E09, "Nikon capture version"},
            {0x0E0E, "Nikon capture offsets"},
            {0x0E10, "Nikon scan IFD"},
            {0x0E13, "Nikon capture edit versions"},
            {0x0E1D, "Nikon ICC profile"},
            {0x0E1E, "Nikon capture output"},
            {0x0E22, "NEF bit depth"},
        };

        /// <summary>
        /// Per-tag value tables for valueToString, keyed first by tag and then by value. The tables
        /// for 0x0083 and 0x0089 are keyed by single bits and decoded bit by bit, apart from their
        /// zero entries. The 0x0051 table is also used directly by customDescription for the
        /// compression byte.
        /// </summary>
        static System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, string>> kValuesNikon
            = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.Dictionary<int, string>>()
        {
            {0x001B, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "Off"},
                    {1, "1.3x crop"},
                    {2, "DX crop"},
                    {3, "5:4 crop"},
                    {4, "3:2 crop"},
                    {6, "16:9 crop"},
                    {8, "2.7x crop"},
                    {9, "DX movie crop"},
                    {10, "1.3x movie crop"},
                    {11, "FX uncropped"},
                    {12, "DX uncropped"},
                    {13, "2.8x movie crop"},
                    {14, "1.4x movie crop"},
                    {15, "1.5x movie crop"},
                    {17, "1:1 crop"},
                }
            },
            {0x001E, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {1, "sRGB"},
                    {2, "Adobe RGB"},
                }
            },
            {0x0020, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "Off"},
                    {1, "On"},
                }
            },
            {0x0022, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "Off"},
                    {1, "Low"},
                    {3, "Normal"},
                    {5, "High"},
                    {7, "Extra high"},
                    {8, "Extra high 1"},
                    {9, "Extra high 2"},
                    {10, "Extra high 3"},
                    {11, "Extra high 4"},
                    {65535, "Auto"},
                }
            },
            {0x002A, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "Off"},
                    {1, "Low"},
                    {3, "Normal"},
                    {5, "High"},
                }
            },
            {0x0034, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "Mechanical"},
                    {16, "Electronic"},
                    {48, "Electronic front curtain"},
                    {64, "Electronic (movie)"},
                    {80, "Auto (mechanical)"},
                    {81, "Auto (electronic front curtain)"},
                    {96, "Electronic (high speed)"},
                }
            },
            {0x003E, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {1, "Large"},
                    {2, "Medium"},
                    {3, "Small"},
                }
            },
            {0x0051, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {1, "Lossy (type 1)"},
                    {2, "Uncompressed"},
                    {3, "Lossless"},
                    {4, "Lossy (type 2)"},
                    {5, "Striped packed 12 bits"},
                    {6, "Uncompressed (reduced to 12 bit)"},
                    {7, "Unpacked 12 bits"},
                    {8, "Small"},
                    {9, "Packed 12 bits"},
                    {10, "Packed 14 bits"},
                    {13, "High Efficiency"},
                    {14, "High Efficiency*"},
                }
            },
            {0x0083, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "AF"},
                    {1, "MF"},
                    {2, "D"},
                    {4, "G"},
                    {8, "VR"},
                    {16, "1"},
                    {32, "FT-1"},
                    {64, "E"},
                    {128, "AF-P"},
                }
            },
            {0x0087, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "Did Not Fire"},
                    {1, "Fired, Manual"},
                    {3, "Not Ready"},
                    {7, "Fired, External"},
                    {8, "Fired, Commander Mode"},
                    {9, "Fired, TTL Mode"},
                    {18, "LED Light"},
                }
            },
            {0x0089, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "Single-frame"},
                    {1, "Continuous"},
                    {2, "Delay"},
                    {4, "PC control"},
                    {8, "Self-timer"},
                    {16, "Exposure bracketing"},
                    {32, "Auto ISO"},
                    {64, "White-balance bracketing"},
                    {128, "IR control"},
                    {256, "D-Lighting bracketing"},
                    {512, "Pre-capture"},
                }
            },
            {0x0093, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {1, "Lossy (type 1)"},
                    {2, "Uncompressed"},
                    {3, "Lossless"},
                    {4, "Lossy (type 2)"},
                    {5, "Striped packed 12 bits"},
                    {6, "Uncompressed (reduced to 12 bit)"},
                    {7, "Unpacked 12 bits"},
                    {8, "Small"},
                    {9, "Packed 12 bits"},
                    {10, "Packed 14 bits"},
                    {13, "High Efficiency"},
                    {14, "High Efficiency*"},
                }
            },
            {0x009D, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "Off"},
                    {1, "Date & time"},
                    {2, "Date"},
                    {3, "Date counter"},
                }
            },
            {0x009E, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "None"},
                    {3, "B & W"},
                    {4, "Sepia"},
                    {5, "Trim"},
                    {6, "Small picture"},
                    {7, "D-Lighting"},
                    {8, "Red rye"},
                    {9, "Cyanotype"},
                    {10, "Sky light"},
                    {11, "Warm tone"},
                    {12, "Color custom"},
                    {13, "Image overlay"},
                    {14, "Red intensifier"},
                    {15, "Green intensifier"},
                    {16, "Blue intensifier"},
                    {17, "Cross screen"},
                    {18, "Quick retouch"},
                    {19, "NEF processing"},
                    {23, "Distortion control"},
                    {25, "Fisheye"},
                    {26, "Straighten"},
                    {29, "Perspective control"},
                    {30, "Color outline"},
                    {31, "Soft filter"},
                    {32, "Resize"},
                    {33, "Miniature effect"},
                    {34, "Skin softening"},
                    {35, "Selected frame"},
                    {37, "Color sketch"},
                    {38, "Selective color"},
                    {39, "Glamour"},
                    {40, "Drawing"},
                    {44, "Pop"},
                    {45, "Toy camera effect 1"},
                    {46, "Toy camera effect 2"},
                    {47, "Cross process (red)"},
                    {48, "Cross process (blue)"},
                    {49, "Cross process (green)"},
                    {50, "Cross process (yellow)"},
                    {51, "Super vivid"},
                    {52, "High-contrast monochrome"},
                    {53, "High key"},
                    {54, "Low key"},
                }
            },
            {0x00B1, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "Off"},
                    {1, "Minimal"},
                    {2, "Low"},
                    {3, "Medium low"},
                    {4, "Normal"},
                    {5, "Medium high"},
                    {6, "High"},
                }
            },
            {0x00BF, new System.Collections.Generic.Dictionary<int, string>()
                {
                    {0, "Off"},
                    {1, "On"},
                }
            },
        };

        /// <summary>
        /// Maps the picture-control adjust byte; codes not listed are printed as numbers.
        /// </summary>
        static System.Collections.Generic.Dictionary<int, string> kPCD_Adjust = new System.Collections.Generic.Dictionary<int, string>()
        {
            {0, "Default settings"},
            {1, "Quick adjust"},
            {2, "Full control"}
        };

        /// <summary>
        /// Filter-effect bytes; like the toning table, it uses 0x80-based codes and 0xFF for not
        /// applicable.
        /// </summary>
        static System.Collections.Generic.Dictionary<int, string> kPCD_Filter = new System.Collections.Generic.Dictionary<int, string>()
        {
            {0x80, "Off"},
            {0x81, "Yellow"},
            {0x82, "Orange"},
            {0x83, "Red"},
            {0x84, "Green"},
            {0xFF, "n/a"}
        };

        /// <summary>
        /// Toning-effect bytes, looked up by the raw byte that follows the filter byte in
        /// picture-control data.
        /// </summary>
        static System.Collections.Generic.Dictionary<int, string> kPCD_Toning = new System.Collections.Generic.Dictionary<int, string>()
        {
            {0x80, "B&W"},
            {0x81, "Sepia"},
            {0x82, "Cyanotype"},
            {0x83, "Red"},
            {0x84, "Yellow"},
            {0x85, "Green"},
            {0x86, "Blue - green"},
            {0x87, "Blue"},
            {0x88, "Purple - blue"},
            {0x89, "Red - purple"},
            {0xFF, "n/a"}
        };

        /// <summary>
        /// 16-bit expansion codes from the ISO info block. Entries with high byte 0x01 carry "Hi"
        /// labels and those with 0x02 carry "Lo" labels, and 0 means off.
        /// </summary>
        static System.Collections.Generic.Dictionary<int, string> kISOExpansion = new System.Collections.Generic.Dictionary<int, string>()
        {
            {0x0000, "Off"},
            {0x0101, "Hi 0.3"},
            {0x0102, "Hi 0.5"},
            {0x0103, "Hi 0.7"},
            {0x0104, "Hi 1.0"},
            {0x0105, "Hi 1.3"},
            {0x0106, "Hi 1.5"},
            {0x0107, "Hi 1.7"},
            {0x0108, "Hi 2.0"},
            {0x0109, "Hi 2.3"},
            {0x010A, "Hi 2.5"},
            {0x010B, "Hi 2.7"},
            {0x010C, "Hi 3.0"},
            {0x010D, "Hi 3.3"},
            {0x010E, "Hi 3.5"},
            {0x010F, "Hi 3.7"},
            {0x0110, "Hi 4.0"},
            {0x0111, "Hi 4.3"},
            {0x0112, "Hi 4.5"},
            {0x0113, "Hi 4.7"},
            {0x0114, "Hi 5.0"},
            {0x0201, "Lo 0.3"},
            {0x0202, "Lo 0.5"},
            {0x0203, "Lo 0.7"},
            {0x0204, "Lo 1.0"},
        };
    }
}
