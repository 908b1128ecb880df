/*
 * Converts one camera maker's EXIF maker-note tags into readable text, using lookup tables that
 * the static constructor fills once. labelToString and valueToString map a tag number, and for
 * values one component index, to a label or value string. They switch to the smaller
 * kLabelsPentax2 and kValuesPentax2 tables when cameraModel ends with one of two tested model
 * names, and otherwise widen the tag number with 0x10000, 0x20000 or 0x40000 to pick a table for a
 * particular component or model. The one-argument customDescription decodes tags whose bytes pack
 * several fields, and returns a placeholder for 0x0205 and 0x0206. The six-argument overload
 * writes those two tags field by field through descCamSettings and descAEInfo, which walk the tag
 * bytes and format each field from a table or a pentaxEv-based formula. Every public method
 * returns null, or adds nothing, unless the tag's owner is in MyExifGroup.MakerPentax.
 */
using System;
using System.Collections.Generic;

using Rendering.Platform;

// Set of functions for taking an EXIF tag belonging to Pentax manufacturer notes
// and converting it to human-readable form.

namespace Tools.Metadata
{
    /// <summary>
    /// Every member is static. The tables are assigned only in the static constructor and are only
    /// read by the methods, so a result depends only on the tag passed in, its owner's exifGroup
    /// and cameraModel, and, for tag 0x5d, two sibling tags fetched through owner.findTag. The
    /// runtime runs the static constructor before the first access to any member, so callers have
    /// nothing to initialise.
    /// </summary>
    public static class MetaPentax
    {
        // Tags for Pentax manufacturer notes section
        private static Dictionary<int, string> kLabelsPentax;

        // Tags for Pentax manufacturer notes when it's an Optio 330 or 430
        private static Dictionary<int, string> kLabelsPentax2;

        // Describing some of the contents of the cameraSettings (0x0205) tag
        private static Dictionary<int, string> kLabelsCamSettings;

        // Describing some of the contents of the aeInfo (0x0206) tag
        private static Dictionary<int, string>[] kLabelsAEInfo;

        // Useful values for Pentax tags
        private static Dictionary<int, Dictionary<int, string>> kValuesPentax;

        // Useful values for Pentax manufacturer notes when it's an Optio 330 or 430
        private static Dictionary<int, Dictionary<int, string>> kValuesPentax2;

        // Bits of binary information in cameraSettings tag
        private static Dictionary<int, Dictionary<int, string>> kValuesCamSettings;

        // Bits of binary information in aeInfo tag
        private static Dictionary<int, Dictionary<int, string>>[] kValuesAEInfo;

        // Useful lens names for lens type
        private static Dictionary<int, string> kLensType;

        /// <summary>
        /// Converts a raw exposure count to EV. The count is in eighths of a stop, but an odd count
        /// whose low three bits are 3 or 5 is first moved to the nearby multiple of 8/3, so the
        /// result is an exact third of a stop. Traces: 8 gives 1.0, 4 gives 0.5, 3 gives (8/3)/8 =
        /// 0.333, 5 gives (16/3)/8 = 0.667, 11 gives (32/3)/8 = 1.333, and -3 gives -0.333. Other
        /// odd counts such as 1 or 7 are not moved and give 0.125 and 0.875.
        /// </summary>
        private static double pentaxEv(int value)
        {
            // Even counts, and odd counts with other low bits, keep this starting value and are
            // only divided by 8 at the end.
            double evMult = value;
            // Only odd counts can need the thirds correction; an even count is already on the
            // eighths grid.
            if ((value & 1) != 0)
            {
                // sign makes the correction below mirror around zero, so -3 is moved toward zero
                // exactly as 3 is.
                int sign = (value < 0) ? -1 : 1;
                // value * sign is already the magnitude, and only its low three bits are kept, so
                // 3, 11 and 19 all take the same branch below, as do 5, 13 and 21.
                int integer = Math.Abs(value * sign) & 7;
                if (integer == 0x03)
                {
                    // Low bits 3: adding 8/3 - 3 subtracts one third, so 3 becomes 8/3 and 11
                    // becomes 32/3, both whole multiples of 8/3. For -3 the sign flips the
                    // correction and the count becomes -8/3.
                    evMult += sign * (8.0 / 3.0 - integer);
                }
                else if (integer == 0x05)
                {
                    // Low bits 5: adding 16/3 - 5 adds one third, so 5 becomes 16/3 and 13 becomes
                    // 40/3.
                    evMult += sign * (16.0 / 3.0 - integer);
                }
            }
            // Dividing by 8 turns the eighths count into EV; a corrected count lands on an exact
            // third, and every other count on an exact eighth.
            return evMult / 8;
        }

        // Add structured data for cameraSettings (0x0205) tag

        private static string descCamSettings(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
        {
            // Walks every byte of the tag and writes one line per shown field, as label then
            // value. A field key is (byte index << 8) | mask. An entry in kLabelsCamSettings whose
            // low byte is 00 is not a label but the byte's mask list, written as hex digit pairs;
            // a byte without such an entry is read whole with mask ff. The flags decide which
            // fields appear, several labels hold only for certain models, and values come from
            // kValuesCamSettings or a pentaxEv formula. The model is lower-cased so the tests can
            // use lower-case literals.
            string camModel = theTag.owner.cameraModel.ToLower();
            // Each model test accepts the name either followed by a space or at the very end, so a
            // longer name that only begins with the same characters does not match. isK10D gates
            // the twelve fields in the first switch below; isK5 gates fields 0x0e01, 0x0e02 and
            // 0x0e04.
            bool isK10D = camModel.Contains("k10d ") || camModel.EndsWith("k10d");
            bool isK5 = camModel.Contains("k-5 ") || camModel.EndsWith("k-5");

            // Bit 0x100 of flags asks for fields that have a label, and bit 0x200 for fields that
            // do not. With neither bit set no line is shown and the result is an empty string.
            bool showLabels = (flags & 0x100) != 0;
            bool unLabeled = (flags & 0x200) != 0;

            // Gathers every shown line. Each line ends in a newline; the last one may be trimmed
            // at the end.
            string theValue = "";
            // Byte count of the tag. Each index below is a byte offset read through getValueUByte,
            // whatever the component type of the tag.
            int length = theTag.numComponents * theTag.bytesPerComponent;
            // Every byte offset is visited, including bytes without a mask list, so each byte
            // except 5 can produce at least one line when flags asks for unlabelled fields.
            for (int index = 0; index < length; index++)
            {
                string knownBits;
                // Keys with a low byte of 00 hold mask lists. Index 2 looks up 0x0200, whose text
                // "f00f" splits into masks f0 and 0f, giving fields 0x02f0 and 0x020f for the high
                // and low nibble of byte 2.
                if (kLabelsCamSettings.ContainsKey(index << 8))
                {
                    knownBits = kLabelsCamSettings[index << 8];
                }
                else
                {
                    // A byte without a mask list is one field covering all eight bits, so byte 0
                    // becomes field 0x00ff and byte 6 field 0x06ff.
                    knownBits = "ff";
                }
                // Reset for each byte. It turns false at the first mask of this byte that keeps a
                // label and stays false for the byte's later masks, which changes how those masks
                // are shown.
                bool unknown = true;
                // Two hex digits per mask, so "f00f" yields two fields, "ff" one, and an
                // eight-digit list four.
                int subLength = knownBits.Length/2;
                for (int subIndex = 0; subIndex < subLength; subIndex++)
                {
                    // Parses one hex pair in base 16. Every mask list must be made of valid hex
                    // pairs, or Convert.ToInt32 throws a FormatException. No mask may be 00,
                    // because the shift loop further down stops only when it meets a set bit of
                    // the mask.
                    int bits = Convert.ToInt32(knownBits.Substring(subIndex*2, 2), 0x10);
                    // Byte 0x11 with mask 0x80 gives field 0x1180. The same key form is used in
                    // both kLabelsCamSettings and kValuesCamSettings.
                    int intTag = (index << 8) | bits;
                    // Starts from the table alone. The model rules that follow can only clear it,
                    // never set it.
                    bool labeled = kLabelsCamSettings.ContainsKey(intTag);

                    // These twelve fields keep their label only when isK10D is true. For any other
                    // model they take the unlabelled path: they appear only when flags asks for
                    // unlabelled fields, named by byte number and <unknown>.
                    switch (intTag)
                        {
                            case 0x0dff:
                            case 0x0e03:
                            case 0x10f0:
                            case 0x100f:
                            case 0x1180:
                            case 0x1160:
                            case 0x1104:
                            case 0x1102:
                            case 0x12ff:
                            case 0x13ff:
                            case 0x14ff:
                            case 0x15ff:
                                if (!isK10D)
                                    {
                                        labeled = false;
                                    }
                                break;
                        }
                    // Fields 0x0e01, 0x0e02 and 0x0e04 keep their label only when isK5 is true.
                    // Field 0x0e03 in the same byte falls under the isK10D rule above, so byte 14
                    // can be partly labelled for either model.
                    if (intTag == 0x0e01 || intTag == 0x0e02 || intTag == 0x0e04)
                        {
                            if (!isK5)
                                {
                                    labeled = false;
                                }
                        }
                    // One labelled mask marks the whole byte as known from here on.
                    if (labeled)
                        {
                            unknown = false;
                        }
                    bool show;
                    // Byte 5 never gets a line of its own, because byte 4 is read below as a
                    // 16-bit value that already includes byte 5.
                    if (index == 5)
                        {
                            show = false;
                        }
                    else if (unknown && subIndex != subLength - 1)
                        {
                            // While no mask of this byte has kept a label, only the byte's last
                            // mask may produce a line. An unknown byte with a list such as "f00f"
                            // is therefore printed once, not once per mask.
                            show = false;
                        }
                    else
                        {
                            // Otherwise the flags decide: a labelled field needs bit 0x100 and an
                            // unlabelled one needs bit 0x200.
                            show = (labeled && showLabels) || (!labeled && unLabeled);
                        }
                    // A field that is not shown writes nothing at all, not even its label.
                    if (show)
                        {
                            int theBits;
                            if (index == 4)
                                {
                                    // Byte 4 is joined high-first with byte 5, so bytes 0x01 and
                                    // 0x20 give 0x0120. Field 0x04ff then holds a 16-bit bit set,
                                    // which the bit walk below lists. This read uses index + 1,
                                    // the next byte of the tag.
                                    theBits = (theTag.getValueUByte(index) << 8) | theTag.getValueUByte(index + 1);
                                }
                            else if (labeled)
                                {
                                    // A labelled field keeps only its mask bits and is then
                                    // shifted down to start at bit 0. Byte 0x53 with mask f0 gives
                                    // 0x50, shifted four times to 5; with mask 0f it gives 3.
                                    theBits = theTag.getValueUByte(index) & bits;
                                    // Steps mask through 1, 2, 4 and so on until it meets the
                                    // lowest set bit of bits, shifting theBits once per step; the
                                    // number of shifts equals the mask's trailing zero bits. A
                                    // zero mask would never meet a set bit.
                                    for (int mask = 1; ((bits & mask) == 0); mask <<= 1)
                                        {
                                            theBits >>= 1;
                                        }
                                }
                            else
                                {
                                    // An unlabelled field shows the whole byte in decimal,
                                    // ignoring its mask, so it matches the single line printed for
                                    // an unknown byte.
                                    theBits = theTag.getValueUByte(index);
                                }
                            if (labeled)
                                {
                                    // The label comes from kLabelsCamSettings, wrapped in the
                                    // caller's label and normal style strings and followed by a
                                    // space before the value.
                                    theValue = theValue + styleTagLabel + kLabelsCamSettings[intTag] + ":" + styleTagNormal + " ";
                                }
                            else
                                {
                                    // Unlabelled fields are named by their decimal byte offset.
                                    // Two unlabelled masks of a byte that also has a labelled mask
                                    // therefore share one name.
                                    theValue = theValue + styleTagLabel + index.ToString() + " <unknown>:" + styleTagNormal + " ";
                                }
                            bool check;
                            // These four fields hold bit sets rather than single codes, so a
                            // non-zero value is listed bit by bit. Zero is left to the plain
                            // lookup, where key 0 has its own text, such as "Single-frame" for
                            // 0x07ff.
                            switch (intTag)
                                {
                                    case 0x020f:
                                    case 0x03f0:
                                    case 0x04ff:
                                    case 0x07ff:
                                        check = theBits != 0;
                                        break;
                                    default:
                                        check = false;
                                        break;
                                }
                            // The bit listing also needs a label and a value table for the field;
                            // otherwise the later branches apply.
                            if (check && labeled && kValuesCamSettings.ContainsKey(intTag))
                                {
                                    bool showComma = false;
                                    // Tests bit values 1, 2, 4 and so on against theBits, shifting
                                    // theBits right in step. It stops when no bits remain or the
                                    // table has no key for the next bit value. For field 0x07ff,
                                    // theBits 0x05 gives "Continuous, Self-timer (12 s)". Set bits
                                    // beyond the table's last power-of-two key are left out, and
                                    // if only such bits are set the value stays empty. Tables
                                    // 0x020f and 0x03f0 have keys 1 and 2 only, so their walk
                                    // stops at bit value 4.
                                    for (int sbit = 1; (theBits != 0) && kValuesCamSettings[intTag].ContainsKey(sbit); theBits >>= 1, sbit <<= 1)
                                        {
                                            if ((theBits & 1) != 0)
                                                {
                                                    // showComma stays false until the first name is
                                                    // written, so ", " goes between names and never
                                                    // before the first.
                                                    if (showComma)
                                                        {
                                                            theValue = theValue + ", ";
                                                        }
                                                    showComma = true;
                                                    theValue = theValue + kValuesCamSettings[intTag][sbit];
                                                }
                                        }
                                }
                            else if (labeled && kValuesCamSettings.ContainsKey(intTag) && kValuesCamSettings[intTag].ContainsKey(theBits))
                                {
                                    // Plain code lookup: the shifted field value must be an exact
                                    // key of the field's table; other values fall through to the
                                    // formulas or to decimal.
                                    theValue = theValue + kValuesCamSettings[intTag][theBits];
                                }
                            else if (intTag == 0x06ff || intTag == 0x14ff)
                                {
                                    // No table match: fields 0x06ff and 0x14ff become a percentage
                                    // from the count minus 0x20. Count 0x20 gives 2^0 * 100 = 100,
                                    // 0x28 gives EV 1 and 200, and 0x18 gives 50; adding 0.5
                                    // before the cast rounds to nearest. This test ignores
                                    // labeled, so 0x14ff is converted even when it lost its label
                                    // for a model other than isK10D.
                                    int percent = (int) (Math.Pow(2.0, pentaxEv(theBits - 0x20))*100.0 + 0.5);
                                    // The raw count is passed as decimal text to
                                    // MyExifTag.storedValueText, and its result follows the
                                    // converted number. For these full-byte fields the count is
                                    // the byte itself.
                                    theValue = theValue + percent.ToString() + MyExifTag.storedValueText(theBits.ToString());
                                }
                            else if (intTag == 0x12ff)
                                {
                                    // Field 0x12ff becomes 1/n, with n = 2 raised to the EV of the
                                    // count minus 0x44, rounded. Count 0x44 gives "1/1", 0x4c
                                    // gives EV 1 and "1/2", and 0x64 gives EV 4 and "1/16". Odd
                                    // differences pass through the thirds correction in pentaxEv.
                                    int denominator = (int) (Math.Pow(2.0, pentaxEv(theBits - 0x44)) + 0.5);
                                    theValue = theValue + "1/" + denominator.ToString() + MyExifTag.storedValueText(theBits.ToString());
                                }
                            else if (intTag == 0x13ff)
                                {
                                    // Field 0x13ff is 2 raised to half the EV of the count minus
                                    // 0x44, with one decimal. Count 0x44 gives 1.0, 0x4c gives EV
                                    // 1 and 1.4, and 0x54 gives EV 2 and 2.0.
                                    double fStop = Math.Pow(2.0, pentaxEv(theBits - 0x44)/2.0);
                                    theValue = theValue + fStop.ToString("F1") + MyExifTag.storedValueText(theBits.ToString());
                                }
                            else if (intTag == 0x15ff)
                                {
                                    // Field 0x15ff subtracts the count from 0x40, so a higher
                                    // count gives a lower EV. Count 0x40 gives 0.0, 0x38 gives 1.0
                                    // and 0x48 gives -1.0.
                                    double ev = pentaxEv(0x40 - theBits);
                                    theValue = theValue + ev.ToString("F1") + MyExifTag.storedValueText(theBits.ToString());
                                }
                            else
                                {
                                    // Any other field, labelled or not, falls back to its value in
                                    // decimal. For byte 4 without a table match that is the 16-bit
                                    // value.
                                    theValue += theBits.ToString();
                                }
                            // Every shown field ends with a newline, the last one included; it may
                            // be trimmed below.
                            theValue += "\n";
                        }
                }
            }
            // When styleTagNormal is empty, the newline after the last line is removed. With a
            // style string the result keeps it, and an empty result is returned unchanged.
            if (styleTagNormal.Length == 0 && theValue.EndsWith("\n"))
                {
                    return theValue.Substring(0, theValue.Length - 1);
                }
            return theValue;
        }

        // Add structured data for aeInfo (0x0206) tag

        private static string descAEInfo(MyExifTag theTag, int flags, string styleTagNormal, string styleTagLabel)
        {
            // Formats the tag byte by byte like descCamSettings, but each field is keyed by its
            // byte offset, or by offset | 0x100 for the low nibble of a split byte. The model
            // picks genType 0 to 3, which indexes the four kLabelsAEInfo and kValuesAEInfo
            // layouts. Because the same quantity sits at different offsets in each layout, every
            // formula branch below lists its offsets per genType.
            string camModel = theTag.owner.cameraModel.ToLower();
            // isK7 and isKx test names without a hyphen, unlike the hyphenated names in the
            // genType and isK5II tests. They are used only to work out isK3.
            bool isK7 = camModel.Contains("k7 ") || camModel.EndsWith("k7");
            bool isKx = camModel.Contains("kx ") || camModel.EndsWith("kx");
            int genType;
            // genType comes from the first branch that matches, so this test is tried before the
            // lists for layouts 2 and 3. A model matching no list gets layout 0.
            if (camModel.Contains("k-01 ") || camModel.EndsWith("k-01"))
                {
                    genType = 1;
                }
            else if (camModel.Contains("k-3 ") || camModel.EndsWith("k-3") || camModel.Contains("k-30 ") || camModel.EndsWith("k-30") || camModel.Contains("k-50 ") || camModel.EndsWith("k-50") || camModel.Contains("k-500 ") || camModel.EndsWith("k-500") || camModel.Contains("645z ") || camModel.EndsWith("645z") || camModel.Contains("k-s1 ") || camModel.EndsWith("k-s1") || camModel.Contains("k-s2 ") || camModel.EndsWith("k-s2"))
                {
                    // Within the layout 2 list, a model matched by this first pair of tests that
                    // also contains "iii" followed by a space, or ends in "iii", is moved to
                    // layout 3. Every other model in the list stays at 2.
                    if (camModel.Contains("k-3 ") || camModel.EndsWith("k-3"))
                        {
                            if (camModel.Contains("iii ") || camModel.EndsWith("iii"))
                                {
                                    genType = 3;
                                }
                            else
                                {
                                    genType = 2;
                                }
                        }
                    else
                        {
                            genType = 2;
                        }
                }
            else if (camModel.Contains("k-1 ") || camModel.EndsWith("k-1") || camModel.Contains("k-70 ") || camModel.EndsWith("k-70") || camModel.Contains("kp ") || camModel.EndsWith("kp") || camModel.Contains("q ") || camModel.EndsWith("q") || camModel.Contains("q7 ") || camModel.EndsWith("q7") || camModel.Contains("ricoh"))
                {
                    // Layout 3 has empty label and value tables and no formula branch below. Every
                    // byte therefore counts as unlabelled, appears only when flags asks for
                    // unlabelled fields, and is shown as a decimal number.
                    genType = 3;
                }
            else
                {
                    // Layout 0 also covers any model that none of the lists above match.
                    genType = 0;
                }
            // isK5II can only be true in layout 0. It moves byte reads for offsets above 7 along
            // by one; see byteIndex below.
            bool isK5II = (genType == 0) && (camModel.Contains("k-5 ") || camModel.EndsWith("k-5") || camModel.Contains("k-7 ") || camModel.EndsWith("k-7") || camModel.Contains("k-r ") || camModel.EndsWith("k-r") || camModel.Contains("k-x ") || camModel.EndsWith("k-x") || camModel.Contains("645d ") || camModel.EndsWith("645d"));
            // isK3 is true for every layout 0 model that isK7 and isKx do not match. It decides
            // whether byte 13 is split into two nibble fields and whether field 0x0d keeps its
            // label.
            bool isK3  = (genType == 0) &&  !isK7 &&  !isKx;
            // Same flag bits as in descCamSettings: 0x100 shows labelled fields and 0x200
            // unlabelled ones.
            bool showLabels = (flags & 0x100) != 0;
            bool unLabeled = (flags & 0x200) != 0;

            string theValue = "";
            // Byte count of the tag. The outer loop visits each offset once; the inner loop runs
            // twice only for a split byte 13.
            int length = theTag.numComponents * theTag.bytesPerComponent;
            for (int index = 0; index < length; index++)
                {
                    // In layout 0, byte 13 holds two nibble fields when isK3 is false, so the
                    // inner loop runs twice there; every other byte gets one pass.
                    int subLength = ((genType == 0) && (index == 13) && !isK3) ? 2 : 1;
                    for (int subIndex = 0; subIndex < subLength; subIndex++)
                        {
                            // The second pass of a split byte uses offset | 0x100, so byte 13
                            // yields fields 0x0d and 0x10d. With one pass intTag simply equals the
                            // offset.
                            int intTag = (subIndex == 0) ? index : index | 0x100;
                            bool labeled = kLabelsAEInfo[genType].ContainsKey(intTag);
                            // For isK3 models byte 13 stays one unsplit field and loses its label,
                            // so it appears only as unlabelled.
                            if ((intTag == 0x0d) && isK3)
                                {
                                    labeled = false;
                                }
                            if ((labeled && showLabels) || (!labeled && unLabeled))
                                {
                                    // For isK5II models every field past offset 7 is read from the
                                    // next byte: field 0x0e is read from byte 15. The field keys
                                    // keep their nominal offsets, so the tables and formulas stay
                                    // the same.
                                    int byteIndex = (isK5II && index > 0x07) ? index + 1 : index;
                                    // The moved read can point past the last byte. Such a field is
                                    // skipped before any label is written, so no half-written line
                                    // appears.
                                    if (byteIndex >= length)
                                        {
                                            continue;
                                        }
                                    // Only these offsets are read through getValueByte instead of
                                    // getValueUByte: 0x04 and 0x0e in layout 0, and 0x06 and 0x08
                                    // in layout 1. Their formulas below are the ones traced with
                                    // negative values.
                                    bool signedByte = ((genType == 0) && (index == 0x04 || index == 0x0e)) || ((genType == 1) && (index == 0x06 || index == 0x08));
                                    int theBits = signedByte ? theTag.getValueByte(byteIndex) : theTag.getValueUByte(byteIndex);
                                    if ((index == 13) && (genType == 0) && !isK3)
                                        {
                                            // The first pass takes the high nibble and the second
                                            // the low nibble: byte 0x31 gives 3 for field 0x0d,
                                            // which is "Cloudy", and 1 for field 0x10d.
                                            theBits = (((subIndex == 0) ? theBits >> 4 : theBits) & 0xf);
                                        }
                                    if (labeled)
                                        {
                                            // Labelled fields use the layout's label text, wrapped
                                            // in the caller's style strings.
                                            theValue = theValue + styleTagLabel + kLabelsAEInfo[genType][intTag] + ":" + styleTagNormal + " ";
                                        }
                                    else
                                        {
                                            // Unlabelled fields are named by the loop offset, not
                                            // by byteIndex, so a field read from the next byte is
                                            // still named by its nominal offset.
                                            theValue = theValue + styleTagLabel + index.ToString() + " <unknown>:" + styleTagNormal + " ";
                                        }
                                    bool check;
                                    // Fields 0x07, 0x0c and 0x10d are bit sets. A non-zero value
                                    // is listed bit by bit when the layout's value table has the
                                    // field, which in the tables shown is only layout 0.
                                    switch (intTag)
                                        {
                                            case 0x07:
                                            case 0x0c:
                                            case 0x10d:
                                                check = theBits != 0;
                                                break;
                                            default:
                                                check = false;
                                                break;
                                        }
                                    if (check && labeled && kValuesAEInfo[genType].ContainsKey(intTag))
                                        {
                                            // The bit walk shifts theBits down to zero, so the
                                            // original byte is kept for the hex suffix of field
                                            // 0x07.
                                            int bitsSave = theBits;
                                            bool showComma = false;
                                            // The same walk as in descCamSettings: bit values 1,
                                            // 2, 4 and so on until theBits is empty or the table
                                            // lacks the next bit value. Field 0x07 with 0x88 gives
                                            // "AE lock, Aperture wide open". For field 0x10d a
                                            // nibble of 3 gives "Center-weighted average, Spot".
                                            for (int sbit = 1; (theBits != 0) && kValuesAEInfo[genType][intTag].ContainsKey(sbit); theBits >>= 1, sbit <<= 1)
                                                {
                                                    // Bit 0 of the shifted value is the bit whose value
                                                    // is sbit in the original byte.
                                                    if ((theBits & 1) != 0)
                                                        {
                                                            if (showComma)
                                                                {
                                                                    theValue = theValue + ", ";
                                                                }
                                                            showComma = true;
                                                            theValue = theValue + kValuesAEInfo[genType][intTag][sbit];
                                                        }
                                                }
                                            // Only field 0x07 appends the raw byte as two hex
                                            // digits: 0x88 adds " (0x88)" after the names.
                                            if (intTag == 0x07)
                                                {
                                                    theValue = theValue + " (0x" + bitsSave.ToString("X2") + ")";
                                                }
                                        }
                                    else if (labeled && kValuesAEInfo[genType].ContainsKey(intTag) && kValuesAEInfo[genType][intTag].ContainsKey(theBits))
                                        {
                                            // Exact code lookup in the layout's table. In layout
                                            // 0, field 0x06 maps 0xa0 to "Program" and field 0x0d
                                            // maps 3 to "Cloudy".
                                            theValue = theValue + kValuesAEInfo[genType][intTag][theBits];
                                        }
                                    else if ((genType == 0) && (intTag == 0x0e))
                                        {
                                            // Layout 0 field 0x0e is read through getValueByte and
                                            // converted with pentaxEv: -4 gives -0.5 and -3 gives
                                            // -0.333, shown as -0.3.
                                            double ev = pentaxEv(theBits);
                                            theValue = theValue + ev.ToString("F1") + MyExifTag.storedValueText(theBits.ToString());
                                        }
                                    else if ((genType == 0) && (intTag == 0x15) && (theBits == 0x5a))
                                        {
                                            // Layout 0 field 0x15 prints <n/a> only for the byte
                                            // 0x5a; any other value reaches the decimal fallback.
                                            theValue = theValue + "<n/a>" + MyExifTag.storedValueText(theBits.ToString());
                                        }
                                    else if ((genType == 1) && (intTag == 0x08))
                                        {
                                            // Layout 1 field 0x08 measures from 0x40 with the sign
                                            // flipped: 0x48 gives -1 and 0x38 gives 1. Default
                                            // double formatting is used, so whole numbers show no
                                            // decimals.
                                            double ev = -(theBits - 0x40)/8.0;
                                            theValue = theValue + ev.ToString() + MyExifTag.storedValueText(theBits.ToString());
                                        }
                                    else if (((genType == 0) && (intTag == 0x00 || intTag == 0x05)) || ((genType == 1) && (intTag == 0x02 || intTag == 0x13)) || ((genType == 2) && (intTag == 0x10 || intTag == 0x1f)))
                                        {
                                            // Exposure-time fields, each at its own offsets in
                                            // layouts 0, 1 and 2. Av = 2^((0x20 - count)/8) * 24,
                                            // and the shown denominator is 1/Av rounded. Count
                                            // 0x68 gives 2^-9 * 24 = 0.046875, so 1/Av = 21.33,
                                            // shown as "1/21". Every 8 more counts roughly doubles
                                            // the denominator; 0x70 gives "1/43".
                                            double Av = Math.Pow(2.0, (0x20 - theBits)/8.0)*24.0;
                                            // Adding 0.5 before the int cast rounds the reciprocal
                                            // to the nearest whole number.
                                            int denominator = (int) (1.0/Av + 0.5);
                                            theValue = theValue + "1/" + denominator.ToString() + MyExifTag.storedValueText(theBits.ToString());
                                        }
                                    else if (((genType == 0) && (intTag == 0x01 || intTag == 0x09 || intTag == 0x0a || intTag == 0x0b)) || ((genType == 1) && (intTag == 0x03 || intTag == 0x10 || intTag == 0x11 || intTag == 0x12)) || ((genType == 2) && (intTag == 0x11 || intTag == 0x1c || intTag == 0x1d || intTag == 0x1e)))
                                        {
                                            // Aperture fields: 2^((count - 0x44)/16) with one
                                            // decimal. Count 0x44 gives 1.0, 0x54 gives 2.0, 0x5c
                                            // gives 2.8 and 0x64 gives 4.0. The subtraction is
                                            // done in integers and the division by 16.0 in
                                            // floating point.
                                            double fStop = Math.Pow(2.0, (theBits - 0x44)/16.0);
                                            theValue = theValue + fStop.ToString("F1") + MyExifTag.storedValueText(theBits.ToString());
                                        }
                                    else if (((genType == 0) && (intTag == 0x02)) || ((genType == 1) && (intTag == 0x04)) || ((genType == 2) && (intTag == 0x12)))
                                        {
                                            // ISO-type fields: 2^((count - 0x20)/8) * 100, rounded
                                            // to nearest. Count 0x20 gives 100, 0x28 gives 200 and
                                            // 0x30 gives 400.
                                            int percent = (int) (Math.Pow(2.0, (theBits - 0x20)/8.0)*100.0 + 0.5);
                                            theValue = theValue + percent.ToString() + MyExifTag.storedValueText(theBits.ToString());
                                        }
                                    else if (((genType == 0) && (intTag == 0x03)) || ((genType == 1) && (intTag == 0x05)))
                                        {
                                            // Offset 0x03 in layout 0, or 0x05 in layout 1: the
                                            // count minus 0x40, in eighths. 0x48 gives 1 and 0x38
                                            // gives -1.
                                            double ev = (theBits - 0x40)/8.0;
                                            theValue = theValue + ev.ToString() + MyExifTag.storedValueText(theBits.ToString());
                                        }
                                    else if (((genType == 0) && (intTag == 0x04)) || ((genType == 1) && (intTag == 0x06)))
                                        {
                                            // Offset 0x04 in layout 0, or 0x06 in layout 1, read
                                            // through getValueByte: plain eighths, so -8 gives -1
                                            // and 12 gives 1.5.
                                            double ev = theBits/8.0;
                                            theValue = theValue + ev.ToString() + MyExifTag.storedValueText(theBits.ToString());
                                        }
                                    else
                                        {
                                            // Anything else is the field value in decimal,
                                            // including every layout 3 field and the unlabelled
                                            // bytes without a formula.
                                            theValue += theBits.ToString();
                                        }
                                    // Each field ends with a newline, which the trimming below may
                                    // remove from the last line.
                                    theValue += "\n";
                                }
                        }
                }
            // Same trimming rule as in descCamSettings: only with an empty styleTagNormal is the
            // last newline removed.
            if (styleTagNormal.Length == 0 && theValue.EndsWith("\n"))
                {
                    return theValue.Substring(0, theValue.Length - 1);
                }
            return theValue;
        }

        // Use above tables and retrieve exifTag label as a string for Pentax manufacturer notes tag

        public static string labelToString(MyExifTag theTag)
        {
            // Returns the label for theTag.exifTag, or null when the owner belongs to another
            // group or the number has no label.
            if (theTag.owner.exifGroup == MyExifGroup.MakerPentax)
                {
                    // The two-model test is a case-sensitive EndsWith on the original cameraModel.
                    // For those models only kLabelsPentax2 is searched, and a tag missing there
                    // returns null without trying kLabelsPentax.
                    if (theTag.owner.cameraModel.EndsWith("Optio 330") || theTag.owner.cameraModel.EndsWith("Optio 430"))
                        {
                            if (kLabelsPentax2.ContainsKey(theTag.exifTag))
                                {
                                    return kLabelsPentax2[theTag.exifTag];
                                }
                        }
                    else
                        {
                            if (kLabelsPentax.ContainsKey(theTag.exifTag))
                                {
                                    return kLabelsPentax[theTag.exifTag];
                                }
                        }
                }
            return null;
        }

        // Use above tables and retrieve exifTag value as a string for Pentax manufacturer notes tag

        public static string valueToString(MyExifTag theTag, int index)
        {
            // Formats the component chosen by index of one tag. Most tags end in a lookup in
            // kValuesPentax. Before that, the tag number is copied into exifTag and, for some
            // tags, widened with 0x10000, 0x20000 or 0x40000 to pick the table for a given
            // component or model; several tags are instead converted by formulas and return early.
            // Components after the first are often returned with a "| " or "x " prefix in front of
            // the text.
            if (theTag.owner.exifGroup != MyExifGroup.MakerPentax)
                {
                    return null;
                }
            int exifTag;
            // Two-model branch, using the same case-sensitive suffix test as labelToString: only
            // kValuesPentax2 applies. A tag it lacks returns null, and a value missing from its
            // table comes back as the number and <unknown>.
            if (theTag.owner.cameraModel.EndsWith("Optio 330") || theTag.owner.cameraModel.EndsWith("Optio 430"))
                {
                    if (kValuesPentax2.ContainsKey(theTag.exifTag))
                        {
                            // Only the component chosen by index is read, and it is looked up
                            // without any model or component adjustment.
                            int value = theTag.getValueAsInt32(index);
                            if (kValuesPentax2[theTag.exifTag].ContainsKey(value))
                                {
                                    return kValuesPentax2[theTag.exifTag][value];
                                }
                            return value.ToString() + " <unknown>";
                        }
                    return null;
                }
            // The second component of tags 0x02 and 0x39 is returned as "x " plus the generic text
            // from theTag.valueToString, such as "x 480". Neither tag has a kValuesPentax table,
            // so their first component returns null at the end.
            if (index == 1)
                {
                    if (theTag.exifTag == 0x02 || theTag.exifTag == 0x39)
                        {
                            return "x " + theTag.valueToString(index, false);
                        }
                }
            // Tag 0x09 with other than one component returns null here. Its two-component form is
            // decoded by customDescription, which joins both components into a key of the 0x10009
            // table.
            if (theTag.exifTag == 0x09 && theTag.numComponents != 0x01)
                {
                    return null;
                }
            if (index != 0)
                {
                    // For tags 0x0b, 0x1f, 0x20 and 0x21, components after the first go through
                    // the generic formatter with a "| " prefix; only the first component is looked
                    // up in a table.
                    switch (theTag.exifTag)
                        {
                            case 0x0b:
                            case 0x20:
                            case 0x21:
                            case 0x1f:
                                // The text after "| " comes from theTag.valueToString with false
                                // as the second argument, the same call used for every generic
                                // fallback in this method.
                                return "| " + theTag.valueToString(index, false);
                            default:
                                break;
                        }
                }
            // From here exifTag can differ from theTag.exifTag. The widening bits select other
            // kValuesPentax tables, while theTag.exifTag keeps the real tag number; several later
            // tests use it for that reason.
            exifTag = theTag.exifTag;
            // Components after the first of tag 0x0c use the 0x1000c table. Because the key is
            // widened, the lookup at the end adds the "| " prefix.
            if (exifTag == 0x0c && index != 0)
                {
                    exifTag |= 0x10000;
                }
            // Tag 0x0e has tables per model. These tests lower-case the model, unlike the
            // case-sensitive suffix test of the two-model branch; each accepts the hyphenated name
            // at the end or followed by a space.
            if (exifTag == 0x0e)
                {
                    string camModel = theTag.owner.cameraModel.ToLower();
                    bool isK1 = camModel.EndsWith("k-1") || camModel.Contains("k-1 ");
                    bool isK3 = camModel.EndsWith("k-3") || camModel.Contains("k-3 ");
                    // For later components, models matching neither isK1 nor isK3 get the generic
                    // text with "| ". For those two models the component uses the 0x4000e table,
                    // whose widened key brings the "| " prefix at the end.
                    if (index != 0)
                        {
                            if (!isK1 && !isK3)
                                {
                                    return "| " + theTag.valueToString(index, false);
                                }
                            exifTag |= 0x40000;
                        }
                    else if (isK1)
                        {
                            // For the first component, an isK1 model uses 0x1000e and an isK3
                            // model 0x2000e; isK1 is tested first. Any other model keeps the base
                            // 0x0e table.
                            exifTag |= 0x10000;
                        }
                    else if (isK3)
                        {
                            exifTag |= 0x20000;
                        }
                }
            // For a model matched by the same hyphenated test as isK3 above, tag 0x0f switches to
            // the bit-set table 0x1000f. The bit walk further down then lists each focused point.
            if (exifTag == 0x0f)
                {
                    string camModel2 = theTag.owner.cameraModel.ToLower();
                    if (camModel2.EndsWith("k-3") || camModel2.Contains("k-3 "))
                        {
                            exifTag |= 0x10000;
                        }
                }
            if (exifTag == 0x12)
                {
                    int apx1 = theTag.getValueAsInt32(index);
                    // The denominator is 100000 divided by the value, rounded: 1000 gives "1/100",
                    // and 3000 gives 33.3, shown as "1/33". The raw value follows through
                    // storedValueText.
                    int denominator = (int) (100000.0/apx1 + 0.5);
                    return "1/" + denominator.ToString() + MyExifTag.storedValueText(apx1.ToString());
                }
            if (exifTag == 0x13)
                {
                    // Tenths: 56 gives 5.6. Default double formatting is used, so 40 gives "4" and
                    // not "4.0".
                    double fStop = theTag.getValueAsInt32(index)/10.0;
                    return fStop.ToString();
                }
            // Only the first component of tag 0x16 is converted; later ones are generic with a "|
            // " prefix.
            if (exifTag == 0x16)
                {
                    if (index != 0)
                        {
                            return "| " + theTag.valueToString(index, false);
                        }
                    // The value is offset by 50 and counted in tenths: 53 gives 0.3 and 47 gives
                    // -0.3.
                    double apx2 = (theTag.getValueAsInt32(index) - 50)/10.0;
                    // The plus sign is added by hand because ToString puts a sign only in front of
                    // negative numbers; 50 gives "0", with no sign.
                    if (apx2 > 0.0)
                        {
                            return "+" + apx2.ToString();
                        }
                    return apx2.ToString();
                }
            if (exifTag == 0x1b || exifTag == 0x1c)
                {
                    int apx3 = theTag.getValueAsInt32(index);
                    // Divides by 256: 512 gives 2 and 384 gives 1.5, with the raw value appended.
                    double wb = apx3/256.0;
                    return wb.ToString() + MyExifTag.storedValueText(apx3.ToString());
                }
            if (exifTag == 0x1d)
                {
                    int focalLength = theTag.getValueAsInt32(index);
                    // The divisor is 10 when the lower-cased model contains the one tested name,
                    // and 100 otherwise. A value of 1850 gives 18.5 normally, or 185 for that
                    // model.
                    bool camCheck = theTag.owner.cameraModel.ToLower().Contains("optio 555");
                    // MyString.stringFromDouble formats the number with the system culture before
                    // " mm" is added.
                    return MyString.stringFromDouble(focalLength/(camCheck ? 10.0 : 100.0), 1, 2, MyCulture.getSystemCulture(), true) + " mm";
                }
            // Tag 0x24 uses the 0x23 table, so both city tags share one list of names.
            if (exifTag == 0x24)
                {
                    exifTag = 0x23;
                }
            // Divides by 1024 with one decimal: 10240 gives 10.0 and 5120 gives 5.0.
            if (exifTag == 0x2d)
                {
                    double ev = theTag.getValueAsInt32(index)/1024.0;
                    return ev.ToString("F1");
                }
            // Tag 0x34 is tested by its real number. Components 1, 2 and 3 go to the 0x10034,
            // 0x20034 and 0x40034 tables and pick up the "| " prefix at the end; a fifth or later
            // component is generic with "| ".
            if (theTag.exifTag == 0x34)
                {
                    if (index == 1)
                        {
                            exifTag |= 0x10000;
                        }
                    else if (index == 2)
                        {
                            exifTag |= 0x20000;
                        }
                    else if (index == 3)
                        {
                            exifTag |= 0x40000;
                        }
                    else if (index != 0)
                        {
                            return "| " + theTag.valueToString(index, false);
                        }
                }
            // Tags 0x71 and 0x85 have extra tables for their second and third components only; a
            // fourth or later component is generic with "| ".
            if (theTag.exifTag == 0x71 || theTag.exifTag == 0x85)
                {
                    if (index == 1)
                        {
                            exifTag |= 0x10000;
                        }
                    else if (index == 2)
                        {
                            exifTag |= 0x20000;
                        }
                    else if (index != 0)
                        {
                            return "| " + theTag.valueToString(index, false);
                        }
                }
            if (theTag.exifTag == 0x35)
                {
                    // Divides by 500. The first component returns the bare number; a later one
                    // returns "x ", the number and " mm", so 11800 gives 23.6. This tag never
                    // reaches the table lookup.
                    double celsius = theTag.getValueAsInt32(index)/500.0;
                    if (index == 0)
                        {
                            return celsius.ToString();
                        }
                    return "x " + celsius.ToString() + " mm";
                }
            // Generic text followed by " C", for every component.
            if (theTag.exifTag == 0x47)
                {
                    return theTag.valueToString(index, false) + " C";
                }
            // Divides by 256 with one decimal: 128 gives 0.5 and -256 gives -1.0.
            if (theTag.exifTag == 0x4d)
                {
                    double ef = theTag.getValueAsInt32(index)/256.0;
                    return ef.ToString("F1");
                }
            // Components after the first of tag 0x82 are generic and carry no prefix; the first
            // goes through the table.
            if (theTag.exifTag == 0x82 && index != 0)
                {
                    return theTag.valueToString(index, false);
                }
            // Divides by 8192 and rounds to five decimals: 8192 gives 1 and 4096 gives 0.5.
            if (theTag.exifTag == 0x0203 || theTag.exifTag == 0x0204)
                {
                    double apx4 = theTag.getValueAsInt32(index)/8192.0;
                    return Math.Round(apx4, 5).ToString();
                }
            // Table lookup for any tag, or widened key, that has an entry in kValuesPentax. Tags
            // without one return null at the end.
            if (kValuesPentax.ContainsKey(exifTag))
                {
                    // The chosen component is read once here. The branches below may adjust it, as
                    // for tag 0x0b, or replace it, as for tag 0x3c.
                    int value = theTag.getValueAsInt32(index);
                    // For tag 0x0b, values below 4 from the one tested model are moved into the
                    // 0x1000 range of the same table. OR-ing 0x1000 keeps the low bits, so 2 reads
                    // "Tv" instead of "Program AE".
                    if ((exifTag == 0x0b) && (value < 4) && theTag.owner.cameraModel.ToLower().Contains("optio 555"))
                        {
                            value |= 0x1000;
                        }
                    // For tag 0x0d and a model whose lower-cased name contains the tested word,
                    // values 1, 2 and 3 get fixed texts. Value 0 continues to the table and reads
                    // "Normal".
                    if ((exifTag == 0x0d) && (value < 4) && theTag.owner.cameraModel.ToLower().Contains("asahi"))
                        {
                            if (value == 1)
                                {
                                    return "Macro (1)";
                                }
                            if (value == 2)
                                {
                                    return "Macro (2)";
                                }
                            if (value == 3)
                                {
                                    return "Infinity";
                                }
                        }
                    switch (exifTag)
                        {
                            case 0x3c:
                                // Tag 0x3c is decoded as a bit set only as a single four-byte
                                // first component. Any other case shows the component in hex, with
                                // at least two digits: 0x21 gives "0x21".
                                if ((index != 0) || (theTag.bytesPerComponent*theTag.numComponents != 4))
                                    {
                                        return "0x" + value.ToString("X2");
                                    }
                                // The whole four-byte value is read through getValueLong, and
                                // break then leaves the switch with it in value.
                                value = theTag.getValueLong(0, false);
                                break;
                        }
                    // Zero skips the bit walk, so the table's own key 0 text, "(none)", is used.
                    if (value != 0)
                        {
                            // Only the bit-set keys 0x1000f and 0x3c are listed bit by bit; every
                            // other key goes on to the ordinary lookup.
                            switch (exifTag)
                                {
                                    case 0x1000f:
                                    case 0x3c:
                                        {
                                            string afPoints = "";
                                            // Lists the names of the set bits, lowest first, while
                                            // the table has a key for the next bit value: tag 0x3c
                                            // with 0x21 gives "Upper-left, Center". Set bits above
                                            // the table's highest key are left out, and if only
                                            // such bits are set the result is an empty string.
                                            for (int i = 1; (value != 0) && kValuesPentax[exifTag].ContainsKey(i); value >>= 1, i <<= 1)
                                                {
                                                    if ((value & 1) > 0)
                                                        {
                                                            // afPoints.Length works as the separator test: ", "
                                                            // goes before every name except the first.
                                                            if (afPoints.Length != 0)
                                                                {
                                                                    afPoints += ", ";
                                                                }
                                                            afPoints += kValuesPentax[exifTag][i];
                                                        }
                                                }
                                            // This return comes before the "| " prefix below, so a
                                            // later component of a bit-set key gets no prefix.
                                            return afPoints;
                                        }
                                    default:
                                        break;
                                }
                        }
                    // Components after the first that use a widened key get "| " in front of the
                    // looked-up text, or in front of the number and <unknown>.
                    if (index != 0 && (exifTag & 0xffff0000) != 0)
                        {
                            return "| " + (kValuesPentax[exifTag].ContainsKey(value) ? kValuesPentax[exifTag][value] : value.ToString() + " <unknown>");
                        }
                    // A value the table lacks gives the number and <unknown>, such as "77
                    // <unknown>".
                    if (kValuesPentax[exifTag].ContainsKey(value))
                        {
                            return kValuesPentax[exifTag][value];
                        }
                    return value.ToString() + " <unknown>";
                }
            // Tags with no kValuesPentax entry, after all the widening above, return null.
            return null;
        }

        // Use above tables and retrieve more structured data for special cases Pentax manufacturer notes tags

        public static string customDescription(MyExifTag theTag)
        {
            // Decodes tags whose bytes pack several fields, or that need other tags, into one
            // string that may span several lines. Multi-byte fields in rawData are read high byte
            // first. Most branches check the tag's byte count before reading fixed offsets. A tag
            // with no branch, or whose branch lookup misses with no later branch for it, returns
            // null at the end.
            if (theTag.owner.exifGroup != MyExifGroup.MakerPentax)
                {
                    return null;
                }
            // For the two models matched by the case-sensitive suffix test, only the city-code
            // tags 0x1000 and 0x1001 are decoded; every other tag returns null.
            if (theTag.owner.cameraModel.EndsWith("Optio 330") || theTag.owner.cameraModel.EndsWith("Optio 430"))
                {
                    if (theTag.exifTag == 0x1000 || theTag.exifTag == 0x1001)
                        {
                            // Byte count of the tag, which bounds the scan so it never reads past
                            // the tag even if no byte stops it.
                            int length = theTag.bytesPerComponent*theTag.numComponents;
                            int index;
                            // Stops at the first byte at or below 0x20, which covers a space, any
                            // control character and a zero terminator; the bytes before it are the
                            // code.
                            for (index = 0; (index < length) && (theTag.rawData[index] > 0x20); index++)
                                {
                                }
                            // An empty code, including a tag of zero bytes, reads "<nil>".
                            if (index == 0)
                                {
                                    return "<nil>";
                                }
                            // Only the scanned prefix is decoded, as ASCII.
                            return System.Text.Encoding.ASCII.GetString(theTag.rawData, 0, index);
                        }
                    return null;
                }
            if (theTag.exifTag == 0x06 && theTag.bytesPerComponent*theTag.numComponents >= 4)
                {
                    // Year from the first two bytes, high byte first, then one byte each for month
                    // and day, padded to four, two and two digits and joined with hyphens.
                    int year = (theTag.rawData[0] << 8) | theTag.rawData[1];
                    int month = theTag.rawData[2];
                    int day = theTag.rawData[3];
                    return year.ToString("D4") + "-" + month.ToString("D2") + "-" + day.ToString("D2");
                }
            if (theTag.exifTag == 0x07 && theTag.bytesPerComponent*theTag.numComponents >= 3)
                {
                    // One byte each for hours, minutes and seconds, padded to two digits: bytes 9,
                    // 5 and 7 give "09:05:07". A third byte is needed, so shorter tags skip this
                    // branch.
                    int hours = theTag.rawData[0];
                    int minutes = theTag.rawData[1];
                    int seconds = theTag.rawData[2];
                    return hours.ToString("D2") + ":" + minutes.ToString("D2") + ":" + seconds.ToString("D2");
                }
            if (theTag.exifTag == 0x09 && theTag.numComponents == 2)
                {
                    int major = theTag.getValueAsInt32(0);
                    int minor = theTag.getValueAsInt32(1);
                    // The two components form a 16-bit key, first component high: 0x21 and 0x02
                    // give 0x2102, which the 0x10009 table maps to "1152x768".
                    int style = (major << 8) | minor;
                    int exifTag = theTag.exifTag | 0x10000;
                    // A key missing from the table falls through all later tests and ends at the
                    // final null.
                    if (kValuesPentax[exifTag].ContainsKey(style))
                        {
                            return kValuesPentax[exifTag][style];
                        }
                }
            if (theTag.exifTag == 0x27 || theTag.exifTag == 0x28)
                {
                    if (theTag.bytesPerComponent*theTag.numComponents == 0x04)
                        {
                            return (0xff - theTag.rawData[0]).ToString() + "." + (0xff - theTag.rawData[1]).ToString("D2") + "." + (0xff - theTag.rawData[2]).ToString("D2") + "." + (0xff - theTag.rawData[3]).ToString("D2");
                        }
                }
            if (theTag.exifTag == 0x33 && theTag.bytesPerComponent*theTag.numComponents == 0x03)
                {
                    // The first two bytes, high first, form the key into the 0x33 table: 0x05 and
                    // 0x00 give 0x0500, "Aperture priority".
                    int val = (theTag.rawData[0] << 8) | theTag.rawData[1];
                    if (kValuesPentax[theTag.exifTag].ContainsKey(val))
                        {
                            string des = kValuesPentax[theTag.exifTag][val];
                            des += " | ";
                            // The third byte adds the step size after " | ": 0 and 1 have texts
                            // and other values stay numbers. A key missing from the table skips
                            // the whole branch and leads to null.
                            if (theTag.rawData[2] == 0)
                                {
                                    des += "1/2 EV steps";
                                }
                            else if (theTag.rawData[2] == 0x01)
                                {
                                    des += "1/3 EV steps";
                                }
                            else
                                {
                                    des += theTag.rawData[2].ToString();
                                }
                            return des;
                        }
                }
            if (theTag.exifTag == 0x3c)
                {
                    // Tag 0x3c is decoded here only for models whose lower-cased name contains the
                    // tested substring, through valueToString for the first component. For any
                    // other model the method returns null.
                    if (!theTag.owner.cameraModel.ToLower().Contains("*ist d"))
                        {
                            return null;
                        }
                    return valueToString(theTag, 0);
                }
            if (theTag.exifTag == 0x3f && (theTag.bytesPerComponent*theTag.numComponents) >= 2)
                {
                    string des2 = "Lens type: ";
                    // The first two bytes form the key into kLensType, first byte high: 4 and 1
                    // give 1025.
                    int lensCode = (theTag.rawData[0] << 8) | theTag.rawData[1];
                    if (kLensType.ContainsKey(lensCode))
                        {
                            des2 += kLensType[lensCode];
                        }
                    else
                        {
                            // Without a match, both bytes are printed in decimal with a space
                            // between them.
                            des2 = des2 + theTag.rawData[0].ToString() + " " + theTag.rawData[1].ToString();
                        }
                    // The extender line needs at least four bytes and a fourth byte of 0 or 1;
                    // other values add nothing, and the third byte is not used.
                    if ((theTag.bytesPerComponent*theTag.numComponents) >= 4)
                        {
                            if (theTag.rawData[3] == 0 || theTag.rawData[3] == 1)
                                {
                                    des2 += "\n";
                                    des2 += "Extender status: ";
                                    des2 += (theTag.rawData[3] == 0) ? "Not attached" : "Attached";
                                }
                        }
                    return des2;
                }
            if ((theTag.exifTag >= 0x53 && theTag.exifTag <= 0x5a) && theTag.bytesPerComponent*theTag.numComponents == 4)
                {
                    // The first two bytes, high first, are subtracted from 53190: bytes 0x30 and
                    // 0x00 give 53190 - 12288 = 40902. The third byte is not used.
                    int dNumerator = 53190 - ((theTag.rawData[0] << 8) | theTag.rawData[1]);
                    // The low nibble of the fourth byte is a signed four-bit number: 0 to 7 stay
                    // as they are, 8 to 15 become -8 to -1.
                    int dNudge = theTag.rawData[3] & 0x0f;
                    if (dNudge >= 8)
                        {
                            dNudge -= 16;
                        }
                    // The high nibble is sign-extended the same way, so a fourth byte of 0xf2
                    // gives dNudge 2 and dCross -1.
                    int dCross = (theTag.rawData[3] & 0xf0) >> 4;
                    if (dCross >= 8)
                        {
                            dCross -= 16;
                        }
                    // Positive numbers get a plus, negative ones carry their own minus, and zero
                    // has neither: 40902, 2 and -1 give "40902 +2 -1".
                    return dNumerator.ToString() + ((dNudge > 0) ? " +" : " ") + dNudge.ToString() + ((dCross > 0) ? " +" : " ") + dCross.ToString();
                }
            if (theTag.exifTag == 0x5c && theTag.bytesPerComponent*theTag.numComponents >= 2)
                {
                    string des3;
                    // A two-byte tag gives only the raw first byte, and the second byte through
                    // the 0x1005c table.
                    if (theTag.bytesPerComponent*theTag.numComponents == 2)
                        {
                            des3 = "SR result?: ";
                            des3 += theTag.rawData[0].ToString();
                            des3 += "\n";
                            des3 += "Shake reduction: ";
                            // The widened key 0x1005c is built inline here; valueToString never
                            // selects it.
                            if (kValuesPentax[theTag.exifTag | 0x10000].ContainsKey(theTag.rawData[1]))
                                {
                                    des3 += kValuesPentax[theTag.exifTag | 0x10000][theTag.rawData[1]];
                                }
                            else
                                {
                                    des3 += theTag.rawData[1].ToString();
                                }
                        }
                    else
                        {
                            des3 = "SR result: ";
                            // Longer tags decode the first byte as bits: 0 means not stabilized,
                            // bit 0x01 stabilized, and bit 0x40 not ready. 0x41 gives "Stabilized
                            // | Not ready". A non-zero byte with neither bit leaves nothing after
                            // the prefix.
                            if (theTag.rawData[0] == 0)
                                {
                                    des3 += "Not stabilized";
                                }
                            if ((theTag.rawData[0] & 1) != 0)
                                {
                                    des3 += "Stabilized";
                                    if ((theTag.rawData[0] & 0x40) != 0)
                                        {
                                            des3 += " | Not ready";
                                        }
                                }
                            else if ((theTag.rawData[0] & 0x40) != 0)
                                {
                                    des3 += "Not ready";
                                }
                            des3 += "\n";
                            des3 += "Shake reduction: ";
                            // The longer form looks the second byte up in the 0x5c table, not in
                            // 0x1005c.
                            if (kValuesPentax[theTag.exifTag].ContainsKey(theTag.rawData[1]))
                                {
                                    des3 += kValuesPentax[theTag.exifTag][theTag.rawData[1]];
                                }
                            else
                                {
                                    des3 += theTag.rawData[1].ToString();
                                }
                            // Inside this branch the tag has more than two bytes, so this line is
                            // always added here.
                            if (theTag.bytesPerComponent*theTag.numComponents >= 3)
                                {
                                    // The third byte counts sixtieths of a second: 30 gives 0.50 s
                                    // and 90 gives 1.50 s.
                                    double halfPress = theTag.rawData[2]/60.0;
                                    des3 += "\n";
                                    des3 += "SR half press time: ";
                                    des3 += halfPress.ToString("F2");
                                    des3 += " s";
                                    // 0xff, which gives 4.25 s, is the largest byte value and adds
                                    // " or longer".
                                    if (theTag.rawData[2] == 0xff)
                                        {
                                            des3 += " or longer";
                                        }
                                }
                            if (theTag.bytesPerComponent*theTag.numComponents >= 4)
                                {
                                    double focalLength;
                                    // An odd fourth byte is multiplied by 4 and an even one
                                    // halved: 0x51 (81) gives 324 mm and 100 gives 50 mm.
                                    if ((theTag.rawData[3] & 1) != 0)
                                        {
                                            focalLength = theTag.rawData[3]*4.0;
                                        }
                                    else
                                        {
                                            focalLength = theTag.rawData[3]/2.0;
                                        }
                                    des3 += "\n";
                                    des3 += "SR focal length: ";
                                    des3 += focalLength.ToString();
                                    des3 += " mm";
                                }
                        }
                    return des3;
                }
            if (theTag.exifTag == 0x5d && theTag.bytesPerComponent*theTag.numComponents == 0x04)
                {
                    // The result also needs the owner's tags 0x06 and 0x07, found through findTag,
                    // in their four-byte and three-byte forms. Without both, the branch is skipped
                    // and the method returns null.
                    MyExifTag hmodelTag = theTag.owner.findTag(0x06);
                    MyExifTag smodelTag = theTag.owner.findTag(0x07);
                    if (hmodelTag != null && hmodelTag.bytesPerComponent*hmodelTag.numComponents == 0x04 && smodelTag != null && smodelTag.bytesPerComponent*smodelTag.numComponents == 0x03)
                        {
                            // The tag's four bytes are joined high byte first into a 32-bit value,
                            // and tag 0x06's four bytes the same way.
                            uint uv5d = (uint) ((theTag.rawData[0] << 24) | (theTag.rawData[1] << 16) | (theTag.rawData[2] << 8) | theTag.rawData[3]);
                            uint hmodel = (uint) ((hmodelTag.rawData[0] << 24) | (hmodelTag.rawData[1] << 16) | (hmodelTag.rawData[2] << 8) | hmodelTag.rawData[3]);
                            // The three bytes of tag 0x07 fill the upper 24 bits, so the low byte
                            // of smodel is zero.
                            uint smodel = (uint) ((smodelTag.rawData[0] << 24) | (smodelTag.rawData[1] << 16) | (smodelTag.rawData[2] << 8));
                            // For a uint, uint.MaxValue - smodel equals the bitwise complement of
                            // smodel. The shown number is therefore uv5d XOR hmodel XOR ~smodel in
                            // decimal, followed by the four raw bytes in hex through
                            // storedValueText.
                            return ((uint) (uv5d ^ hmodel ^ ((uint.MaxValue - smodel)))).ToString() + MyExifTag.storedValueText("0x " + theTag.rawData[0].ToString("X2") + " " + theTag.rawData[1].ToString("X2") + " " + theTag.rawData[2].ToString("X2") + " " + theTag.rawData[3].ToString("X2"));
                        }
                }
            if (theTag.exifTag == 0x60 && theTag.bytesPerComponent*theTag.numComponents >= 4)
                {
                    // Needs four bytes: the first is the face count and the third and fourth the
                    // position percentages; the second byte is not shown.
                    return "Faces detected: " + theTag.rawData[0].ToString() + "\n" + "Face position: " + theTag.rawData[2].ToString() + "% across, " + theTag.rawData[3].ToString() + "% down";
                }
            if (theTag.exifTag == 0x68)
                {
                    string des4 = "White balance auto-adjustment: ";
                    // Each byte maps 0 and 1 to the two texts and shows any other value as a
                    // number. The second line needs a second byte.
                    des4 += (theTag.rawData[0] == 0) ? "Off" : ((theTag.rawData[0] == 0x01) ? "On" : theTag.rawData[0].ToString());
                    if ((theTag.bytesPerComponent*theTag.numComponents) >= 2)
                        {
                            des4 += "\n";
                            des4 += "Tungsten AWB: ";
                            des4 += (theTag.rawData[1] == 0) ? "Subtle correction" : ((theTag.rawData[1] == 0x01) ? "Strong correction" : theTag.rawData[1].ToString());
                        }
                    return des4;
                }
            if (theTag.exifTag == 0x69)
                {
                    string des5;
                    // A first byte below 2 maps to Off or On; anything else stays a number.
                    if (theTag.rawData[0] < 2)
                        {
                            des5 = (theTag.rawData[0] == 0) ? "Off" : "On";
                        }
                    else
                        {
                            des5 = theTag.rawData[0].ToString();
                        }
                    if ((theTag.bytesPerComponent*theTag.numComponents) >= 2)
                        {
                            des5 += "; ";
                            // The second byte below 3 maps to "0", "Enabled" or "Auto". Bytes
                            // three and four follow as plain numbers, all joined by "; ": bytes 1,
                            // 2, 0 and 0 give "On; Auto; 0; 0".
                            if (theTag.rawData[1] < 3)
                                {
                                    des5 += (theTag.rawData[1] == 0) ? "0" : ((theTag.rawData[1] == 0x01) ? "Enabled" : "Auto");
                                }
                            else
                                {
                                    des5 += theTag.rawData[1].ToString();
                                }
                        }
                    if ((theTag.bytesPerComponent*theTag.numComponents) >= 3)
                        {
                            des5 += "; ";
                            des5 += theTag.rawData[2].ToString();
                        }
                    if ((theTag.bytesPerComponent*theTag.numComponents) >= 4)
                        {
                            des5 += "; ";
                            des5 += theTag.rawData[3].ToString();
                        }
                    return des5;
                }
            if (theTag.exifTag == 0x6b && theTag.bytesPerComponent*theTag.numComponents >= 4)
                {
                    // Bits 0, 1 and 2 of the first byte hold three flags: 0x05 gives location 1,
                    // hometown DST 0 and destination DST 1. The second byte is not used.
                    int worldTimeLocation = theTag.rawData[0] & 1;
                    int hometownDST = (theTag.rawData[0] & 2) >> 1;
                    int destinationDST = (theTag.rawData[0] & 4) >> 2;
                    // The third and fourth bytes are city codes, read in the 0x23 table below.
                    int hometownCity = theTag.rawData[2];
                    int destinationCity = theTag.rawData[3];
                    string des6 = "World time location: ";
                    // Each field is looked up in the table of the matching single-value tag (0x22,
                    // 0x25, 0x26, 0x23) and falls back to its number, so both cities share the
                    // 0x23 list.
                    if (kValuesPentax.ContainsKey(0x22) && kValuesPentax[0x22].ContainsKey(worldTimeLocation))
                        {
                            des6 += kValuesPentax[0x22][worldTimeLocation];
                        }
                    else
                        {
                            des6 += worldTimeLocation.ToString();
                        }
                    des6 += "\n";
                    des6 += "Hometown DST: ";
                    if (kValuesPentax.ContainsKey(0x25) && kValuesPentax[0x25].ContainsKey(hometownDST))
                        {
                            des6 += kValuesPentax[0x25][hometownDST];
                        }
                    else
                        {
                            des6 += hometownDST.ToString();
                        }
                    des6 += "\n";
                    des6 += "Destination DST: ";
                    if (kValuesPentax.ContainsKey(0x26) && kValuesPentax[0x26].ContainsKey(destinationDST))
                        {
                            des6 += kValuesPentax[0x26][destinationDST];
                        }
                    else
                        {
                            des6 += destinationDST.ToString();
                        }
                    des6 += "\n";
                    des6 += "Hometown city: ";
                    if (kValuesPentax.ContainsKey(0x23) && kValuesPentax[0x23].ContainsKey(hometownCity))
                        {
                            des6 += kValuesPentax[0x23][hometownCity];
                        }
                    else
                        {
                            des6 += hometownCity.ToString();
                        }
                    des6 += "\n";
                    des6 += "Destination city: ";
                    if (kValuesPentax.ContainsKey(0x23) && kValuesPentax[0x23].ContainsKey(destinationCity))
                        {
                            des6 += kValuesPentax[0x23][destinationCity];
                        }
                    else
                        {
                            des6 += destinationCity.ToString();
                        }
                    return des6;
                }
            if (theTag.exifTag >= 0x6c && theTag.exifTag <= 0x6e)
                {
                    // A tag whose second component is non-zero returns null. Otherwise only the
                    // first component is shown, through the generic formatter.
                    if (theTag.numComponents > 1 && theTag.getValueAsInt32(1) != 0)
                        {
                            return null;
                        }
                    return theTag.valueToString(0, false);
                }
            if (theTag.exifTag == 0x70)
                {
                    // First byte: 0 is Off, 1 is On, anything else a number.
                    string des7 = (theTag.rawData[0] == 0) ? "Off" : ((theTag.rawData[0] == 0x01) ? "On" : theTag.rawData[0].ToString());
                    if (theTag.exifTag == 0x70 && (theTag.bytesPerComponent*theTag.numComponents) >= 2)
                        {
                            des7 += "; ";
                            // Second byte: 0 is Normal and 2 is Extra fine; any other value, 1
                            // included, is printed as a number.
                            des7 += (theTag.rawData[1] == 0) ? "Normal" : ((theTag.rawData[1] == 0x02) ? "Extra fine" : theTag.rawData[1].ToString());
                        }
                    return des7;
                }
            if (theTag.exifTag == 0x76 && (theTag.bytesPerComponent*theTag.numComponents) >= 2)
                {
                    string des8 = (theTag.rawData[0] == 0) ? "Off" : "On";
                    // A non-zero first byte is both the On marker and the face limit shown in
                    // brackets: bytes 3 and 1 give "On (3 faces max); 1 faces detected".
                    if (theTag.rawData[0] != 0)
                        {
                            des8 = des8 + " (" + theTag.rawData[0].ToString() + " faces max)";
                        }
                    des8 += "; ";
                    des8 = des8 + theTag.rawData[1].ToString() + " faces detected";
                    int limit = theTag.bytesPerComponent*theTag.numComponents;
                    // Any bytes from the third onward follow, each after "; ".
                    for (int index2 = 2; index2 < limit; index2++)
                        {
                            des8 = des8 + "; " + theTag.rawData[index2].ToString();
                        }
                    return des8;
                }
            if (theTag.exifTag == 0x79 || theTag.exifTag == 0x88 || theTag.exifTag == 0x92 || theTag.exifTag == 0x95 || theTag.exifTag == 0x96)
                {
                    int value2 = theTag.getValueAsInt32(0);
                    // With two components the key is first component high and second low: 1 and 3
                    // give 0x103, which tag 0x79 maps to "Strong".
                    if (theTag.numComponents >= 2)
                        {
                            int value3 = theTag.getValueAsInt32(1);
                            value2 = (value2 << 8) | value3;
                        }
                    // A key missing from the table skips the return and ends at the final null.
                    if (kValuesPentax.ContainsKey(theTag.exifTag) && kValuesPentax[theTag.exifTag].ContainsKey(value2))
                        {
                            return kValuesPentax[theTag.exifTag][value2];
                        }
                }
            if (theTag.exifTag == 0x7a)
                {
                    // Tag 0x7a goes through valueToString for the first component and its plain
                    // table lookup.
                    return valueToString(theTag, 0);
                }
            if (theTag.exifTag == 0x7d)
                {
                    int length2 = theTag.bytesPerComponent*theTag.numComponents;
                    string des9 = "Distortion correction: ";
                    // Up to four one-byte switches, each added only when the tag is long enough.
                    // The first three use 1 for On.
                    des9 += (theTag.rawData[0] == 0) ? "Off" : ((theTag.rawData[0] == 0x01) ? "On" : theTag.rawData[0].ToString());
                    if (length2 >= 0x02)
                        {
                            des9 += "\n";
                            des9 += "Chromatic aberration correction: ";
                            des9 += (theTag.rawData[1] == 0) ? "Off" : ((theTag.rawData[1] == 0x01) ? "On" : theTag.rawData[1].ToString());
                        }
                    if (length2 >= 0x03)
                        {
                            des9 += "\n";
                            des9 += "Peripheral illumination corr: ";
                            des9 += (theTag.rawData[2] == 0) ? "Off" : ((theTag.rawData[2] == 0x01) ? "On" : theTag.rawData[2].ToString());
                        }
                    if (length2 >= 0x04)
                        {
                            des9 += "\n";
                            des9 += "Diffraction correction: ";
                            // The fourth switch uses 0x10 for On, so a fourth byte of 1 is printed
                            // as a number.
                            des9 += (theTag.rawData[3] == 0) ? "Off" : ((theTag.rawData[3] == 0x10) ? "On" : theTag.rawData[3].ToString());
                        }
                    return des9;
                }
            if (theTag.exifTag == 0x0205 || theTag.exifTag == 0x0206)
                {
                    // These two tags are too large for one value; the six-argument
                    // customDescription writes their field-by-field listing.
                    return "<metadata>";
                }
            if (theTag.exifTag == 0x0209 && theTag.numComponents <= 16)
                {
                    string wb = "";
                    for (int index3 = 0; index3 < theTag.numComponents; index3++)
                        {
                            // Up to 16 components, each shown as value/8 - 6 with one decimal and
                            // separated by spaces: 48 gives 0.0, 56 gives 1.0 and 40 gives -1.0.
                            // Longer tags skip this branch and return null.
                            double gain = theTag.getValueAsInt32(index3)/8.0 - 6.0;
                            if (index3 != 0)
                                {
                                    wb += " ";
                                }
                            wb += gain.ToString("F1");
                        }
                    return wb;
                }
            if (theTag.exifTag == 0x0215 && theTag.bytesPerComponent*theTag.numComponents >= 4)
                {
                    // The tag is read as four-byte entries; the integer division drops a partial
                    // trailing entry, so 10 bytes give 2 entries.
                    int numEntries = theTag.bytesPerComponent*theTag.numComponents/4;
                    string des10 = "Pentax model ID: ";
                    // Entry 0 is looked up in the model-ID table 0x05, and shown as a number when
                    // absent.
                    int value4 = theTag.getValueLong(0, false);
                    if (kValuesPentax[0x05].ContainsKey(value4))
                        {
                            des10 += kValuesPentax[0x05][value4];
                        }
                    else
                        {
                            des10 += value4.ToString();
                        }
                    if (numEntries >= 2)
                        {
                            des10 += "\n";
                            des10 += "Manufacture date: ";
                            value4 = theTag.getValueLong(1, false);
                            // Entry 1 holds the date as decimal digits: the year is the value
                            // divided by 10000, the month the next two digits and the day the last
                            // two, each zero-padded.
                            int year2 = value4/10000;
                            int month2 = (value4%10000)/0x64;
                            int day2 = value4%0x64;
                            des10 = des10 + year2.ToString("D4") + "-" + month2.ToString("D2") + "-" + day2.ToString("D2");
                        }
                    // Entries 2 and 3 appear only together, joined with a dot, so a tag with
                    // exactly three entries gets no production-code line.
                    if (numEntries >= 4)
                        {
                            des10 += "\n";
                            des10 += "Production code: ";
                            value4 = theTag.getValueLong(2, false);
                            des10 += value4.ToString();
                            des10 += ".";
                            value4 = theTag.getValueLong(3, false);
                            des10 += value4.ToString();
                        }
                    // Entry 4 is shown as is; entries after it are not used.
                    if (numEntries >= 5)
                        {
                            des10 += "\n";
                            des10 += "Internal serial number: ";
                            value4 = theTag.getValueLong(4, false);
                            des10 += value4.ToString();
                        }
                    return des10;
                }
            if (theTag.exifTag == 0x0216)
                {
                    int length3 = theTag.bytesPerComponent*theTag.numComponents;
                    string des11 = "Power source: ";
                    // The power source is the low nibble of the first byte; 1 to 4 have texts and
                    // anything else shows the number and <unknown>.
                    int value5 = theTag.rawData[0] & 0x0f;
                    if (value5 == 1)
                        {
                            des11 += "Camera battery";
                        }
                    else if (value5 == 0x02)
                        {
                            des11 += "Body battery";
                        }
                    else if (value5 == 0x03)
                        {
                            des11 += "Grip battery";
                        }
                    else if (value5 == 0x04)
                        {
                            des11 += "External power supply";
                        }
                    else
                        {
                            des11 = des11 + value5.ToString() + " <unknown>";
                        }
                    if (length3 >= 0x02)
                        {
                            des11 += "\n";
                            des11 += "Body battery state: ";
                            // Body battery state is the high nibble of the second byte.
                            value5 = theTag.rawData[1] >> 4;
                            // The model tests in this branch use the original, case-sensitive
                            // cameraModel. For models matched by this first suffix group the
                            // nibble is shown raw.
                            if (theTag.owner.cameraModel.EndsWith("K110D") || theTag.owner.cameraModel.EndsWith("K2000") || theTag.owner.cameraModel.EndsWith("K-m"))
                                {
                                    des11 += value5.ToString();
                                }
                            else
                                {
                                    // For the second group, a nibble of 4 becomes 5 before the
                                    // shared ladder below, so 4 reads "Full" for those models and
                                    // "Close to full" for the rest.
                                    if (theTag.owner.cameraModel.Contains("*ist") || theTag.owner.cameraModel.Contains("K100D") || theTag.owner.cameraModel.Contains("K200D") || theTag.owner.cameraModel.Contains("K10D") || theTag.owner.cameraModel.EndsWith("K20D"))
                                        {
                                            if (value5 == 0x04)
                                                {
                                                    value5 = 0x05;
                                                }
                                        }
                                    if (value5 == 0x01)
                                        {
                                            des11 += "Empty or missing";
                                        }
                                    else if (value5 == 0x02)
                                        {
                                            des11 += "Almost empty";
                                        }
                                    else if (value5 == 0x03)
                                        {
                                            des11 += "Running low";
                                        }
                                    else if (value5 == 0x04)
                                        {
                                            des11 += "Close to full";
                                        }
                                    else if (value5 == 0x05)
                                        {
                                            des11 += "Full";
                                        }
                                    else
                                        {
                                            des11 = des11 + value5.ToString() + " <unknown>";
                                        }
                                }
                        }
                    // The same size test as above, so the grip line always follows the body line.
                    if (length3 >= 0x02)
                        {
                            des11 += "\n";
                            // Grip battery state is the low nibble of the second byte.
                            value5 = theTag.rawData[1] & 0x0f;
                            // These four case-sensitive suffix tests select the ladder in which 4
                            // means Full; any other model prints the raw nibble under a label with
                            // a question mark.
                            if (theTag.owner.cameraModel.EndsWith("K10D") || theTag.owner.cameraModel.EndsWith("GX10") || theTag.owner.cameraModel.EndsWith("K20D") || theTag.owner.cameraModel.EndsWith("GX20"))
                                {
                                    des11 += "Grip battery state: ";
                                    if (value5 == 0x01)
                                        {
                                            des11 += "Empty or missing";
                                        }
                                    else if (value5 == 0x02)
                                        {
                                            des11 += "Almost empty";
                                        }
                                    else if (value5 == 0x03)
                                        {
                                            des11 += "Running low";
                                        }
                                    else if (value5 == 0x04)
                                        {
                                            des11 += "Full";
                                        }
                                    else
                                        {
                                            des11 = des11 + value5.ToString() + " <unknown>";
                                        }
                                }
                            else
                                {
                                    des11 += "Grip battery state?: ";
                                    des11 += value5.ToString();
                                }
                        }
                    // Bytes from the third onward are listed in decimal after "Other:".
                    if (length3 >= 0x03)
                        {
                            des11 += "\n";
                            des11 += "Other:";
                            for (int index4 = 2; index4 < length3; index4++)
                                {
                                    des11 = des11 + " " + theTag.rawData[index4].ToString();
                                }
                        }
                    return des11;
                }
            return null;
        }

        // Use above tables and to create structured data by appending to string for Pentax manufacturer notes tag.  Creates readable
        // tabbed lists instead of white space padded ones

        public static void customDescription(MyExifTag theTag, MyString dataFile, int flags, string styleTagNormal, string styleTagLabel, string styleTagHeading)
        {
            // Writes tags 0x0205 and 0x0206 into dataFile as a heading line, an empty line and one
            // line per field, using descCamSettings or descAEInfo. Other tags and other groups add
            // nothing. The heading comes from kLabelsPentax, so each branch also requires that
            // label entry.
            if (theTag.owner.exifGroup != MyExifGroup.MakerPentax)
                {
                    return;
                }
            if (theTag.exifTag == 0x0205 && kLabelsPentax.ContainsKey(theTag.exifTag))
                {
                    dataFile.appendNewLine();
                    dataFile.appendString(styleTagHeading + kLabelsPentax[theTag.exifTag] + styleTagNormal);
                    string camModel = theTag.owner.cameraModel.ToLower();
                    // For a lower-cased model matching none of these substrings, a "*** UNVERIFIED
                    // for:" line with the original model string is written before the fields. The
                    // fields are decoded the same way either way.
                    if (!camModel.Contains("samsung") && !camModel.Contains("*ist ") && !camModel.EndsWith("*ist") && !camModel.Contains("645d ") && !camModel.EndsWith("645d") && !camModel.Contains("k-5 ") && !camModel.EndsWith("k-5") && !camModel.Contains("k-7 ") && !camModel.EndsWith("k-7") && !camModel.Contains("k-m ") && !camModel.EndsWith("k-m") && !camModel.Contains("k-r ") && !camModel.EndsWith("k-r") && !camModel.Contains("k-x ") && !camModel.EndsWith("k-x") && !camModel.Contains("k10D ") && !camModel.EndsWith("k10d") && !camModel.Contains("k20D ") && !camModel.EndsWith("k20d") && !camModel.Contains("k100d ") && !camModel.EndsWith("k100d") && !camModel.Contains("k110d ") && !camModel.EndsWith("k110d") && !camModel.Contains("k200d ") && !camModel.EndsWith("k200d") && !camModel.Contains("k2000 ") && !camModel.EndsWith("k2000"))
                        {
                            dataFile.appendNewLine();
                            dataFile.appendString(styleTagHeading + "*** UNVERIFIED for: " + styleTagNormal + theTag.owner.cameraModel);
                        }
                    dataFile.appendNewLine();
                    dataFile.appendNewLine();
                    // flags and the style strings pass straight through, so bits 0x100 and 0x200
                    // decide which fields appear in dataFile.
                    dataFile.appendString(descCamSettings(theTag, flags, styleTagNormal, styleTagLabel));
                }
            if (theTag.exifTag == 0x0206 && kLabelsPentax.ContainsKey(theTag.exifTag))
                {
                    dataFile.appendNewLine();
                    dataFile.appendString(styleTagHeading + kLabelsPentax[theTag.exifTag] + styleTagNormal);
                    dataFile.appendNewLine();
                    dataFile.appendNewLine();
                    // This listing has no unverified warning; the model changes only the layout
                    // that descAEInfo picks.
                    dataFile.appendString(descAEInfo(theTag, flags, styleTagNormal, styleTagLabel));
                }
        }

        // ******************** CLASS CREATION ********************

        // Set up all the stuff we'll be using for quick lookup later

        static MetaPentax()
        {
            // Tags for Pentax manufacturer notes section

            kLabelsPentax = new Dictionary<int, string>
                                {
                                    { 0x0000, "Pentax version" },
                                    { 0x0001, "Pentax model type" },
                                    { 0x0002, "Preview image size" },
                                    { 0x0003, "Preview image length" },
                                    { 0x0004, "Preview image start" },
                                    { 0x0005, "Pentax model ID" },
                                    { 0x0006, "Date" },
                                    { 0x0007, "Time" },
                                    { 0x0008, "Quality" },
                                    { 0x0009, "Pentax image size" },
                                    { 0x000b, "Picture mode" },
                                    { 0x000c, "Flash mode" },
                                    { 0x000d, "Focus mode" },
                                    { 0x000e, "AF point selected" },
                                    { 0x000f, "AF points in focus" },
                                    { 0x0010, "Focus position" },
                                    { 0x0012, "Exposure time" },
                                    { 0x0013, "F number" },
                                    { 0x0014, "ISO" },
                                    { 0x0015, "Light reading" },
                                    { 0x0016, "Exposure compensation" },
                                    { 0x0017, "Metering mode" },
                                    { 0x0018, "Auto bracketing" },
                                    { 0x0019, "White balance" },
                                    { 0x001a, "White balance mode" },
                                    { 0x001b, "Blue balance" },
                                    { 0x001c, "Red balance" },
                                    { 0x001d, "Focal length" },
                                    { 0x001e, "Digital zoom" },
                                    { 0x001f, "Saturation" },
                                    { 0x0020, "Contrast" },
                                    { 0x0021, "Sharpness" },
                                    { 0x0022, "World time location" },
                                    { 0x0023, "Hometown city" },
                                    { 0x0024, "Destination city" },
                                    { 0x0025, "Hometown DST" },
                                    { 0x0026, "Destination DST" },
                                    { 0x0027, "DSP firmware version" },
                                    { 0x0028, "CPU firmware version" },
                                    { 0x0029, "Frame number" },
                                    { 0x002d, "Effective LV" },
                                    { 0x0032, "Image editing" },
                                    { 0x0033, "Picture mode" },
                                    { 0x0034, "Drive mode" },
                                    { 0x0035, "Sensor size" },
                                    { 0x0037, "Color space" },
                                    { 0x0038, "Image area offset" },
                                    { 0x0039, "Raw image size" },
                                    { 0x003c, "AF points in focus" },
                                    { 0x003d, "Data scaling" },
                                    { 0x003e, "Preview image borders" },
                                    { 0x003f, "Lens rec" },
                                    { 0x0040, "Sensitivity adjust" },
                                    { 0x0041, "Image edit count" },
                                    { 0x0047, "Camera temperature" },
                                    { 0x0048, "AE lock " },
                                    { 0x0049, "Noise reduction" },
                                    { 0x004d, "Flash exposure comp" },
                                    { 0x004f, "Image tone" },
                                    { 0x0050, "Color temperature" },
                                    { 0x0053, "Color temp daylight" },
                                    { 0x0054, "Color temp shade" },
                                    { 0x0055, "Color temp cloudy" },
                                    { 0x0056, "Color temp tungsten" },
                                    { 0x0057, "Color temp fluorescentD" },
                                    { 0x0058, "Color temp fluorescentN" },
                                    { 0x0059, "Color temp fluorescentW" },
                                    { 0x005a, "Color temp flash" },
                                    { 0x005c, "Shake reduction info" },
                                    { 0x005d, "Shutter count" },
                                    { 0x0060, "Face info" },
                                    { 0x0062, "Raw development process" },
                                    { 0x0067, "Hue" },
                                    { 0x0068, "AWB info" },
                                    { 0x0069, "Dynamic range expansion" },
                                    { 0x006b, "Time info" },
                                    { 0x006c, "High low key adj" },
                                    { 0x006d, "Contrast highlight" },
                                    { 0x006e, "Contrast shadow" },
                                    { 0x006f, "Contrast highlight shadow adj" },
                                    { 0x0070, "Fine sharpness" },
                                    { 0x0071, "High ISO noise reduction" },
                                    { 0x0072, "AF adjustment" },
                                    { 0x0073, "Monochrome filter effect" },
                                    { 0x0074, "Monochrome toning" },
                                    { 0x0076, "Face detect" },
                                    { 0x0077, "Face detect frame size" },
                                    { 0x0079, "Shadow correction" },
                                    { 0x007a, "ISO auto parameters" },
                                    { 0x007b, "Cross process" },
                                    { 0x007d, "Lens corr" },
                                    { 0x007e, "White level" },
                                    { 0x007f, "Bleach bypass toning" },
                                    { 0x0080, "Aspect ratio" },
                                    { 0x0082, "Blur control" },
                                    { 0x0085, "HDR" },
                                    { 0x0087, "Shutter type" },
                                    { 0x0088, "Neutral density filter" },
                                    { 0x008b, "ISO" },
                                    { 0x0092, "Interval shooting" },
                                    { 0x0095, "Skin tone correction" },
                                    { 0x0096, "Clarity control" },
                                    { 0x0200, "Black point" },
                                    { 0x0201, "White point" },
                                    { 0x0203, "Color matrix A" },
                                    { 0x0204, "Color matrix B" },
                                    { 0x0205, "Camera settings" },
                                    { 0x0206, "AE info" },
                                    { 0x0207, "Lens info" },
                                    { 0x0208, "Flash info" },
                                    { 0x0209, "AE metering segments" },
                                    { 0x020a, "Flash metering segments" },
                                    { 0x020b, "Slave flash metering segments" },
                                    { 0x020d, "WB_RGGB levels daylight" },
                                    { 0x020e, "WB_RGGB levels shade" },
                                    { 0x020f, "WB_RGGB levels cloudy" },
                                    { 0x0210, "WB_RGGB levels tungsten" },
                                    { 0x0211, "WB_RGGB levels fluorescent D" },
                                    { 0x0212, "WB_RGGB levels fluorescent N" },
                                    { 0x0213, "WB_RGGB levels fluorescent W" },
                                    { 0x0214, "WB_RGGB levels flash" },
                                    { 0x0215, "Camera info" },
                                    { 0x0216, "Battery info" },
                                    { 0x021b, "Saturation info?" },
                                    { 0x021c, "Color matrix A2" },
                                    { 0x021d, "Color matrix B2" },
                                    { 0x021f, "AF info" },
                                    { 0x0220, "Huffman table?" },
                                    { 0x0221, "Kelvin WB" },
                                    { 0x0222, "Color info" },
                                    { 0x0224, "EV step info" },
                                    { 0x0226, "Shot info" },
                                    { 0x0227, "Face pos" },
                                    { 0x0228, "Face size" },
                                    { 0x0229, "Serial number" },
                                    { 0x022a, "Filter info" },
                                    { 0x022b, "Level info" },
                                    { 0x022d, "WB levels" },
                                    { 0x022e, "Artist" },
                                    { 0x022f, "Copyright" },
                                    { 0x0230, "Firmware version" },
                                    { 0x0231, "Contrast detect AF area" },
                                    { 0x0235, "Cross process params" },
                                    { 0x0239, "Lens info Q" },
                                    { 0x023f, "Model" },
                                    { 0x0243, "Pixel shift info" },
                                    { 0x0245, "AF point info" },
                                    { 0x03fe, "Data dump" },
                                    { 0x03ff, "Temp info" },
                                    { 0x0402, "Tone curve" },
                                    { 0x0403, "Tone curves" },
                                    { 0x0e00, "Print IM" }
                                };

            // For Pentax recording model Option 330 or 430
            kLabelsPentax2 = new Dictionary<int, string>
                                {
                                    { 0x0001, "Recording mode" },
                                    { 0x0002, "Quality" },
                                    { 0x0003, "Focus mode" },
                                    { 0x0004, "Flash mode" },
                                    { 0x0007, "White balance" },
                                    { 0x000a, "Digital zoom" },
                                    { 0x000b, "Sharpness" },
                                    { 0x000c, "Contrast" },
                                    { 0x000d, "Saturation" },
                                    { 0x0014, "ISO" },
                                    { 0x0017, "Color filter" },
                                    { 0x0e00, "Print IM" },
                                    { 0x1000, "Hometown city code" },
                                    { 0x1001, "Destination city code" }
                                };

            // Describing more of the contents of the cameraSettings (0x0205) tag

            kLabelsCamSettings = new Dictionary<int, string>
                                     {
                                         { 0x00ff, "Picture mode 2" },
                                         { 0x0100, "03204080" },
                                         { 0x0103, "Program line" },
                                         { 0x0120, "EV steps" },
                                         { 0x0140, "E-Dial in program" },
                                         { 0x0180, "Aperture ring use" },
                                         { 0x0200, "f00f" },
                                         { 0x02f0, "Flash options" },
                                         { 0x020f, "Metering mode 2" },
                                         { 0x0300, "f00f" },
                                         { 0x03f0, "AF point mode" },
                                         { 0x030f, "Focus mode 2" },
                                         { 0x04ff, "AF point selected 2" },
                                         { 0x06ff, "ISO floor" },
                                         { 0x07ff, "Drive mode 2" },
                                         { 0x08ff, "Exposure bracket step size" },
                                         { 0x09ff, "Bracket shot number" },
                                         { 0x0a00, "f00f" },
                                         { 0x0af0, "White balance set" },
                                         { 0x0a0f, "Multiple exposure set" },
                                         { 0x0dff, "Raw and Jpg recording" },
                                         { 0x0e00, "03010204" },
                                         { 0x0e03, "Jpg recorded pixels" },
                                         { 0x0e01, "Link AE to AF point" },
                                         { 0x0e02, "Sensitivity steps" },
                                         { 0x0e04, "ISO auto" },
                                         { 0x1000, "f00f" },
                                         { 0x10f0, "Flash options 2" },
                                         { 0x100f, "Metering mode 3" },
                                         { 0x1100, "80600402" },
                                         { 0x1180, "SR active" },
                                         { 0x1160, "Rotation" },
                                         { 0x1104, "ISO setting" },
                                         { 0x1102, "Sensitivity steps" },
                                         { 0x12ff, "Tv exposure time setting" },
                                         { 0x13ff, "Av Aperture setting" },
                                         { 0x14ff, "Sv ISO setting" },
                                         { 0x15ff, "Base exposure compensation" }
                                     };

            // Describing more of the contents of the aeInfo (0x0206) tag

            kLabelsAEInfo = new Dictionary<int, string>[4];
            // Layout 0, for genType 0. Keys are byte offsets; 0x10d names the low nibble of byte
            // 13 and is used only when descAEInfo splits that byte.
            kLabelsAEInfo[00] = new Dictionary<int, string>
                                    {
                                        { 0x00, "AE exposure time" },
                                        { 0x01, "AE aperture" },
                                        { 0x02, "AE ISO" },
                                        { 0x03, "AE Xv" },
                                        { 0x04, "AE BXv" },
                                        { 0x05, "AE min exposure time" },
                                        { 0x06, "AE program mode" },
                                        { 0x07, "AE flags" },
                                        { 0x08, "AE aperture steps" },
                                        { 0x09, "AE max aperture" },
                                        { 0x0a, "AE max aperture 2" },
                                        { 0x0b, "AE min aperture" },
                                        { 0x0c, "AE metering mode" },
                                        { 0x0d, "AE white balance" },
                                        { 0x10d, "AE metering mode 2" },
                                        { 0x0e, "Flash exposure comp set" },
                                        { 0x15, "Level indicator" }
                                    };
            // Layout 1 puts the same quantities at other offsets, which is why the formula
            // branches in descAEInfo list the genType 1 offsets separately.
            kLabelsAEInfo[01] = new Dictionary<int, string>
                                    {
                                        { 0x02, "AE exposure time" },
                                        { 0x03, "AE aperture" },
                                        { 0x04, "AE ISO" },
                                        { 0x05, "AE Xv" },
                                        { 0x06, "AE BXv" },
                                        { 0x08, "AE error" },
                                        { 0x0b, "AE aperture steps" },
                                        { 0x0f, "Scene mode" },
                                        { 0x10, "AE max aperture" },
                                        { 0x11, "AE max aperture 2" },
                                        { 0x12, "AE min aperture" },
                                        { 0x13, "AE min exposure time" }
                                    };
            // Layout 2 has labels only at the offsets that also have formula branches for genType
            // 2 in descAEInfo.
            kLabelsAEInfo[02] = new Dictionary<int, string>
                                    {
                                        { 0x10, "AE exposure time" },
                                        { 0x11, "AE aperture" },
                                        { 0x12, "AE ISO" }, 
                                        { 0x1c, "AE max aperture" }, 
                                        { 0x1d, "AE max aperture 2" }, 
                                        { 0x1e, "AE min aperture" }, 
                                        { 0x1f, "AE min exposure time" }
                                    };
            // Layout 3 is empty, so every byte of a genType 3 tag counts as unlabelled.
            kLabelsAEInfo[03] = new Dictionary<int, string>();

            // Useful values (as strings) for Pentax tags

            kValuesPentax = new Dictionary<int, Dictionary<int, string>>
                                {

                                    // Quality
                                    { 0x08, new Dictionary<int,string>
                                               {
                                                   { 0x00, "Good" },
                                                   { 0x01, "Better" },
                                                   { 0x02, "Best" },
                                                   { 0x03, "TIFF" },
                                                   { 0x04, "RAW" },
                                                   { 0x05, "Premium" },
                                                   { 0x07, "RAW (pixel shift enabled)" },
                                                   { 0x08, "Dynamic pixel shift" },
                                                   { 0xffff, "n/a" }
                                               } },

                                    // Pentax model ID
                                    { 0x05, new Dictionary<int,string>
                                                {
                                                    { 13, "Optio 330/430" },
                                                    { 76840, "Optio S7" },
                                                    { 77390, "Optio E90" },
                                                    { 76070, "Optio 230" },
                                                    { 76845, "Optio L20" },
                                                    { 77400, "X90" },
                                                    { 76120, "Optio 330GS" },
                                                    { 76850, "Optio M20" },
                                                    { 77420, "K-r" },
                                                    { 76130, "Optio 450/550" },
                                                    { 76860, "Optio W20" },
                                                    { 77430, "K-5" },
                                                    { 76140, "Optio S" },
                                                    { 76870, "Optio A20" },
                                                    { 77450, "Optio RS1000/RS1500" },
                                                    { 76145, "Optio S V1.01" },
                                                    { 76920, "Optio E30" },
                                                    { 77460, "Optio RZ10" },
                                                    { 76180, "*ist D" },
                                                    { 76925, "Optio E35" },
                                                    { 77470, "Optio LS1000" },
                                                    { 76210, "Optio 33L" },
                                                    { 76930, "Optio T30" },
                                                    { 77500, "Optio WG-1 GPS" },
                                                    { 76220, "Optio 33LF" },
                                                    { 76940, "Optio M30" },
                                                    { 77520, "Optio S1" },
                                                    { 76230, "Optio 33WR/43WR/555" },
                                                    { 76945, "Optio L30" },
                                                    { 77540, "Q" },
                                                    { 76245, "Optio S4" },
                                                    { 76950, "Optio W30" },
                                                    { 77560, "K-01" },
                                                    { 76290, "Optio MX" },
                                                    { 76960, "Optio A30" },
                                                    { 77580, "Optio RZ18" },
                                                    { 76300, "Optio S40" },
                                                    { 76980, "Optio E40" },
                                                    { 77590, "Optio VS20" },
                                                    { 76310, "Optio S4i" },
                                                    { 76990, "Optio M40" },
                                                    { 77610, "Optio WG-2 GPS" },
                                                    { 76340, "Optio 30" },
                                                    { 76995, "Optio L40" },
                                                    { 77640, "Optio LS465" },
                                                    { 76370, "Optio S30" },
                                                    { 76997, "Optio L36" },
                                                    { 77650, "K-30" },
                                                    { 76390, "Optio 750Z" },
                                                    { 77000, "Optio Z10" },
                                                    { 77660, "X-5" },
                                                    { 76400, "Optio SV" },
                                                    { 77010, "K20D" },
                                                    { 77670, "Q10" },
                                                    { 76405, "Optio SVi" },
                                                    { 77012, "Samsung GX20" },
                                                    { 77680, "K-5 II" },
                                                    { 76410, "Optio X" },
                                                    { 77020, "Optio S10" },
                                                    { 77681, "K-5 II s" },
                                                    { 76430, "Optio S5i" },
                                                    { 77030, "Optio A40" },
                                                    { 77690, "Q7" },
                                                    { 76440, "Optio S50" },
                                                    { 77040, "Optio V10" },
                                                    { 77700, "MX-1" },
                                                    { 76450, "*ist DS" },
                                                    { 77050, "K200D" },
                                                    { 77710, "WG-3 GPS" },
                                                    { 76470, "Optio MX4" },
                                                    { 77060, "Optio S12" },
                                                    { 77720, "WG-3" },
                                                    { 76480, "Optio S5n" },
                                                    { 77070, "Optio E50" },
                                                    { 77730, "WG-10" },
                                                    { 76490, "Optio WP" },
                                                    { 77080, "Optio M50" },
                                                    { 77750, "K-50" },
                                                    { 76540, "Optio S55" },
                                                    { 77090, "Optio L50" },
                                                    { 77760, "K-3" },
                                                    { 76560, "Optio S5z" },
                                                    { 77100, "Optio V20" },
                                                    { 77770, "K-500" },
                                                    { 76570, "*ist DL" },
                                                    { 77120, "Optio W60" },
                                                    { 77790, "WG-4 GPS" },
                                                    { 76580, "Optio S60" },
                                                    { 77130, "Optio M60" },
                                                    { 77800, "WG-4" },
                                                    { 76590, "Optio S45" },
                                                    { 77160, "Optio E60/M90" },
                                                    { 77830, "WG-20" },
                                                    { 76600, "Optio S6" },
                                                    { 77170, "K2000" },
                                                    { 77840, "645Z" },
                                                    { 76620, "Optio WPi" },
                                                    { 77171, "K-m" },
                                                    { 77850, "K-S1" },
                                                    { 76630, "BenQ DC X600" },
                                                    { 77190, "Optio P70" },
                                                    { 77860, "K-S2" },
                                                    { 76640, "*ist DS2" },
                                                    { 77200, "Optio L70" },
                                                    { 77870, "Q-S1" },
                                                    { 76642, "Samsung GX-1S" },
                                                    { 77210, "Optio E70" },
                                                    { 77910, "WG-30" },
                                                    { 76650, "Optio A10" },
                                                    { 77230, "X70" },
                                                    { 77950, "WG-30W" },
                                                    { 76670, "*ist DL2" },
                                                    { 77240, "K-7" },
                                                    { 77960, "WG-5 GPS" },
                                                    { 76672, "Samsung GX-1L" },
                                                    { 77260, "Optio W80" },
                                                    { 77970, "K-1" },
                                                    { 76700, "K100D" },
                                                    { 77290, "Optio P80" },
                                                    { 77980, "K-3 II" },
                                                    { 76701, "K110D" },
                                                    { 77300, "Optio WS80" },
                                                    { 78320, "WG-M2" },
                                                    { 76706, "K100D Super" },
                                                    { 77310, "K-x" },
                                                    { 78350, "GR III" },
                                                    { 76720, "Optio T10/T20" },
                                                    { 77320, "645D" },
                                                    { 78370, "K-70" },
                                                    { 76770, "Optio W10" },
                                                    { 77330, "Optio E80" },
                                                    { 78380, "KP" },
                                                    { 76790, "Optio M10" },
                                                    { 77360, "Optio W90" },
                                                    { 78400, "K-1 Mark II" },
                                                    { 76830, "K10D" },
                                                    { 77370, "Optio I-10" },
                                                    { 78420, "K-3 Mark III" },
                                                    { 76832, "Samsung GX10" },
                                                    { 77380, "Optio H90" },
                                                    { 78480, "WG-70" }
                                                } },

                                    // Picture size
                                    { 0x09, new Dictionary<int,string>
                                                {
                                                    { 0x00, "640x480" },
                                                    { 0x01, "Full" },
                                                    { 0x02, "1024x768" },
                                                    { 0x03, "1280x960" },
                                                    { 0x04, "1600x1200" },
                                                    { 0x05, "2048x1536" },
                                                    { 0x08, "2560x1920 or 2304x1728" },
                                                    { 0x09, "3072x2304" },
                                                    { 0x0a, "3264x2448" },
                                                    { 0x13, "320x240" },
                                                    { 0x14, "2288x1712" },
                                                    { 0x15, "2592x1944" },
                                                    { 0x16, "2304x1728 or 2592x1944" },
                                                    { 0x17, "3056x2296" },
                                                    { 0x19, "2816x2212 or 2816x2112" },
                                                    { 0x1b, "3648x2736" },
                                                    { 0x1d, "4000x3000" },
                                                    { 0x1e, "4288x3216" },
                                                    { 0x1f, "4608x3456" },
                                                    { 0x81, "1920x1080" },
                                                    { 0x87, "4608x2592" },
                                                    { 0x101, "3216x3216" }
                                                } },

                                    // Picture size
                                    { 0x10009, new Dictionary<int,string>
                                                   {
                                                       { 0x0000, "2304x1728" },
                                                       { 0x0400, "1600x1200" },
                                                       { 0x0500, "2048x1536" },
                                                       { 0x0800, "2560x1920" },
                                                       { 0x2002, "960x640" },
                                                       { 0x2102, "1152x768" },
                                                       { 0x2202, "1536x1024" },
                                                       { 0x2301, "2400x1600" },
                                                       { 0x2400, "3008x2008 or 3040x2024" },
                                                       { 0x2500, "3008x2000" }
                                                   } },

                                    // Picture mode
                                    { 0x0b, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Program" },
                                                    { 0x1000, "Av" },
                                                    { 0x01, "Shutter speed priority" },
                                                    { 0x1001, "M" },
                                                    { 0x02, "Program AE" },
                                                    { 0x1002, "Tv" },
                                                    { 0x03, "Manual" },
                                                    { 0x1003, "USER" },
                                                    { 0x05, "Portrait" },
                                                    { 0x06, "Landscape" },
                                                    { 0x08, "Sport" },
                                                    { 0x09, "Night scene" },
                                                    { 0x0b, "Soft" },
                                                    { 0x0c, "Surf & snow" },
                                                    { 0x0d, "Candlelight" },
                                                    { 0x0e, "Autumn" },
                                                    { 0x0f, "Macro" },
                                                    { 0x11, "Fireworks" },
                                                    { 0x12, "Text" },
                                                    { 0x13, "Panorama" },
                                                    { 0x14, "3-D" },
                                                    { 0x15, "Black & white" },
                                                    { 0x16, "Sepia" },
                                                    { 0x17, "Red" },
                                                    { 0x18, "Pink" },
                                                    { 0x19, "Purple" },
                                                    { 0x1a, "Blue" },
                                                    { 0x1b, "Green" },
                                                    { 0x1c, "Yellow" },
                                                    { 0x1e, "Self portrait" },
                                                    { 0x1f, "Illustrations" },
                                                    { 0x21, "Digital filter" },
                                                    { 0x23, "Night scene portrait" },
                                                    { 0x25, "Museum" },
                                                    { 0x26, "Food" },
                                                    { 0x27, "Underwater" },
                                                    { 0x28, "Green mode" },
                                                    { 0x31, "Light pet" },
                                                    { 0x32, "Dark pet" },
                                                    { 0x33, "Medium pet" },
                                                    { 0x35, "Underwater" },
                                                    { 0x36, "Candlelight" },
                                                    { 0x37, "Natural skin tone" },
                                                    { 0x38, "Synchro sound record" },
                                                    { 0x3a, "Frame composite" },
                                                    { 0x3b, "Report" },
                                                    { 0x3c, "Kids" },
                                                    { 0x3d, "Blur reduction" },
                                                    { 0x3f, "Panorama 2" },
                                                    { 0x41, "Half-length portrait" },
                                                    { 0x42, "Portrait 2" },
                                                    { 0x4a, "Digital microscope" },
                                                    { 0x4b, "Blue sky" },
                                                    { 0x50, "Miniature" },
                                                    { 0x51, "HDR" },
                                                    { 0x53, "Fisheye" },
                                                    { 0x55, "Digital filter 4" },
                                                    { 0xdd, "P" },
                                                    { 0xff, "PICT" }
                                                }
                                    },

                                    // Flash mode
                                    { 0x0c, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Auto, did not fire" },
                                                    { 0x01, "Off, did not fire" },
                                                    { 0x02, "On, did not fire" },
                                                    { 0x03, "Auto, did not fire, red-eye reduction" },
                                                    { 0x05, "On, did not fire, wireless (master)" },
                                                    { 0x100, "Auto, fired" },
                                                    { 0x102, "On, fired" },
                                                    { 0x103, "Auto, fired, red-eye reduction" },
                                                    { 0x104, "On, red-eye reduction" },
                                                    { 0x105, "On, wireless (master)" },
                                                    { 0x106, "On, wireless (control)" },
                                                    { 0x108, "On, soft" },
                                                    { 0x109, "On, slow-sync" },
                                                    { 0x10a, "On, slow-sync, red-eye reduction" },
                                                    { 0x10b, "On, trailing-curtain sync" }
                                                }
                                    },

                                    // Flash type
                                    { 0x1000c, new Dictionary<int,string>
                                                 {
                                                     { 0x0000, "n/a - Off-auto-aperture" },
                                                     { 0x003f, "Internal" },
                                                     { 0x0100, "External, auto" },
                                                     { 0x023f, "External, flash problem" },
                                                     { 0x0300, "External, manual" },
                                                     { 0x0304, "External, P-TTL auto" },
                                                     { 0x0305, "External, contrast-control sync" },
                                                     { 0x0306, "External, high-speed sync" },
                                                     { 0x030c, "External, wireless" },
                                                     { 0x030d, "External, wireless, high-speed sync" }
                                                 }
                                    },

                                    // Focus mode
                                    { 0x0d, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Normal" },
                                                    { 0x01, "Macro" },
                                                    { 0x02, "Infinity" },
                                                    { 0x03, "Manual" },
                                                    { 0x04, "Super macro" },
                                                    { 0x05, "Pan focus" },
                                                    { 0x10, "AF-S (focus-priority)" },
                                                    { 0x11, "AF-C (focus-priority)" },
                                                    { 0x12, "AF-A (focus-priority)" },
                                                    { 0x20, "Contrast-detect (focus-priority)" },
                                                    { 0x21, "Tracking contrast-detect (focus-priority)" },
                                                    { 0x110, "AF-S (release-priority)" },
                                                    { 0x111, "AF-C (release-priority)" },
                                                    { 0x112, "AF-A (release-priority)" },
                                                    { 0x120, "Contrast-detect (release-priority)" }
                                                }
                                    },

                                    // AF point selected
                                    { 0x0e, new Dictionary<int,string>
                                                {
                                                    { 0x00, "None" },
                                                    { 0x01, "Upper-left" },
                                                    { 0x02, "Top" },
                                                    { 0x03, "Upper-right" },
                                                    { 0x04, "Left" },
                                                    { 0x05, "Mid-left" },
                                                    { 0x06, "Center" },
                                                    { 0x07, "Mid-right" },
                                                    { 0x08, "Right" },
                                                    { 0x09, "Lower-left" },
                                                    { 0x0a, "Bottom" },
                                                    { 0x0b, "Lower-right" },
                                                    { 0xfffb, "AF select" },
                                                    { 0xfffc, "Face detect AF" },
                                                    { 0xfffd, "Automatic tracking AF" },
                                                    { 0xfffe, "Fixed center" },
                                                    { 0xffff, "Auto" }
                                                }
                                    },

                                    // AF point selected
                                    { 0x1000e, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "None" },
                                                       { 0x01, "Top-left" },
                                                       { 0x02, "Top near-left" },
                                                       { 0x03, "Top" },
                                                       { 0x04, "Top near-right" },
                                                       { 0x05, "Top-right" },
                                                       { 0x06, "Upper far-left" },
                                                       { 0x07, "Upper-left" },
                                                       { 0x08, "Upper near-left" },
                                                       { 0x09, "Upper-middle" },
                                                       { 0x0a, "Upper near-right" },
                                                       { 0x0b, "Upper-right" },
                                                       { 0x0c, "Upper far-right" },
                                                       { 0x0d, "Far far left" },
                                                       { 0x0e, "Far left" },
                                                       { 0x0f, "Left" },
                                                       { 0x10, "Near-left" },
                                                       { 0x11, "Center" },
                                                       { 0x12, "Near-right" },
                                                       { 0x13, "Right" },
                                                       { 0x14, "Far right" },
                                                       { 0x15, "Far far right" },
                                                       { 0x16, "Lower far-left" },
                                                       { 0x17, "Lower-left" },
                                                       { 0x18, "Lower near-left" },
                                                       { 0x19, "Lower-middle" },
                                                       { 0x1a, "Lower near-right" },
                                                       { 0x1b, "Lower-right" },
                                                       { 0x1c, "Lower far-right" },
                                                       { 0x1d, "Bottom-left" },
                                                       { 0x1e, "Bottom near-left" },
                                                       { 0x1f, "Bottom" },
                                                       { 0x20, "Bottom near-right" },
                                                       { 0x21, "Bottom-right" },
                                                       { 0x107, "Zone select upper-left" },
                                                       { 0x108, "Zone select upper near-left" },
                                                       { 0x109, "Zone select upper middle" },
                                                       { 0x10a, "Zone select upper near-right" },
                                                       { 0x10b, "Zone select upper-right" },
                                                       { 0x10e, "Zone select far left" },
                                                       { 0x10f, "Zone select left" },
                                                       { 0x110, "Zone select near-left" },
                                                       { 0x111, "Zone select center" },
                                                       { 0x112, "Zone select near-right" },
                                                       { 0x113, "Zone select right" },
                                                       { 0x114, "Zone select far right" },
                                                       { 0x117, "Zone select lower-left" },
                                                       { 0x118, "Zone select lower Near-left" },
                                                       { 0x119, "Zone select lower-middle" },
                                                       { 0x11a, "Zone select lower Near-right" },
                                                       { 0x11b, "Zone select lower-right" },
                                                       { 0xfffb, "AF select" },
                                                       { 0xfffc, "Face detect AF" },
                                                       { 0xfffd, "Automatic tracking AF" },
                                                       { 0xfffe, "Fixed center" },
                                                       { 0xffff, "Auto" }
                                                   }
                                    },

                                    // AF point selected
                                    { 0x2000e, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "None" },
                                                       { 0x01, "Top-left" },
                                                       { 0x02, "Top near-left" },
                                                       { 0x03, "Top" },
                                                       { 0x04, "Top near-right" },
                                                       { 0x05, "Top-right" },
                                                       { 0x06, "Upper-left" },
                                                       { 0x07, "Upper near-left" },
                                                       { 0x08, "Upper-middle" },
                                                       { 0x09, "Upper near-right" },
                                                       { 0x0a, "Upper-right" },
                                                       { 0x0b, "Far left" },
                                                       { 0x0c, "Left" },
                                                       { 0x0d, "Near-left" },
                                                       { 0x0e, "Center" },
                                                       { 0x0f, "Near-right" },
                                                       { 0x10, "Right" },
                                                       { 0x11, "Far right" },
                                                       { 0x12, "Lower-left" },
                                                       { 0x13, "Lower near-left" },
                                                       { 0x14, "Lower-middle" },
                                                       { 0x15, "Lower near-right" },
                                                       { 0x16, "Lower-right" },
                                                       { 0x17, "Bottom-left" },
                                                       { 0x18, "Bottom near-left" },
                                                       { 0x19, "Bottom" },
                                                       { 0x1a, "Bottom near-right" },
                                                       { 0x1b, "Bottom-right" },
                                                       { 0x101, "Zone select top-left" },
                                                       { 0x102, "Zone select top near-left" },
                                                       { 0x103, "Zone select top" },
                                                       { 0x104, "Zone select top near-right" },
                                                       { 0x105, "Zone select top-right" },
                                                       { 0x106, "Zone select upper-left" },
                                                       { 0x107, "Zone select upper near-left" },
                                                       { 0x108, "Zone select upper-middle" },
                                                       { 0x109, "Zone select upper near-right" },
                                                       { 0x10a, "Zone select upper-right" },
                                                       { 0x10b, "Zone select far left" },
                                                       { 0x10c, "Zone select left" },
                                                       { 0x10d, "Zone select near-left" },
                                                       { 0x10e, "Zone select center" },
                                                       { 0x10f, "Zone select near-right" },
                                                       { 0x110, "Zone select right" },
                                                       { 0x111, "Zone select far right" },
                                                       { 0x112, "Zone select lower-left" },
                                                       { 0x113, "Zone select lower near-left" },
                                                       { 0x114, "Zone select lower-middle" },
                                                       { 0x115, "Zone select lower near-right" },
                                                       { 0x116, "Zone select lower-right" },
                                                       { 0x117, "Zone select bottom-left" },
                                                       { 0x118, "Zone select bottom near-left" },
                                                       { 0x119, "Zone select bottom" },
                                                       { 0x11a, "Zone select bottom near-right" },
                                                       { 0x11b, "Zone select bottom-right" },
                                                       { 0xfffb, "AF select" },
                                                       { 0xfffc, "Face detect AF" },
                                                       { 0xfffd, "Automatic tracking AF" },
                                                       { 0xfffe, "Fixed center" },
                                                       { 0xffff, "Auto" }
                                                   }
                                    },

                                    // AF point selected
                                    { 0x4000e, new Dictionary<int,string>
                                                   {
                                                       { 0x0000, "Single point" },
                                                       { 0x0001, "Expanded area 9-point (S)" },
                                                       { 0x0003, "Expanded area 25-point (M)" },
                                                       { 0x0005, "Expanded area 33-point (L)" }
                                                   }
                                    },

                                    // AF points in focus
                                    { 0x0f, new Dictionary<int,string>
                                                {
                                                    { 0x0000, "Fixed center or multiple" },
                                                    { 0x0001, "Top-left" },
                                                    { 0x0002, "Top-center" },
                                                    { 0x0003, "Top-right" },
                                                    { 0x0004, "Left" },
                                                    { 0x0005, "Center" },
                                                    { 0x0006, "Right" },
                                                    { 0x0007, "Bottom-left" },
                                                    { 0x0008, "Bottom-center" },
                                                    { 0x0009, "Bottom-right" },
                                                    { 0xffff, "None" }
                                                }
                                    },

                                    // AF points in focus
                                    { 0x1000f, new Dictionary<int,string>
                                                   {
                                                       { 0x00000000, "(none)" },
                                                       { 0x00000001, "Top-left" },
                                                       { 0x00000002, "Top near-left" },
                                                       { 0x00000004, "Top" },
                                                       { 0x00000008, "Top near-right" },
                                                       { 0x00000010, "Top-right" },
                                                       { 0x00000020, "Upper-left" },
                                                       { 0x00000040, "Upper near-left" },
                                                       { 0x00000080, "Upper-middle" },
                                                       { 0x00000100, "Upper near-right" },
                                                       { 0x00000200, "Upper-right" },
                                                       { 0x00000400, "Far left" },
                                                       { 0x00000800, "Left" },
                                                       { 0x00001000, "Near-left" },
                                                       { 0x00002000, "Center" },
                                                       { 0x00004000, "Near-right" },
                                                       { 0x00008000, "Right" },
                                                       { 0x00010000, "Far right" },
                                                       { 0x00020000, "Lower-left" },
                                                       { 0x00040000, "Lower near-left" },
                                                       { 0x00080000, "Lower-middle" },
                                                       { 0x00100000, "Lower near-right" },
                                                       { 0x00200000, "Lower-right" },
                                                       { 0x00400000, "Bottom-left" },
                                                       { 0x00800000, "Bottom near-left" },
                                                       { 0x01000000, "Bottom" },
                                                       { 0x02000000, "Bottom near-right" },
                                                       { 0x04000000, "Bottom-right" }
                                                   }
                                    },

                                    // ISO setting
                                    { 0x14, new Dictionary<int,string>
                                                {
                                                    { 0x03, "50" },
                                                    { 0x04, "64" },
                                                    { 0x05, "80" },
                                                    { 0x06, "100" },
                                                    { 0x07, "125" },
                                                    { 0x08, "160" },
                                                    { 0x09, "200" },
                                                    { 0x0a, "250" },
                                                    { 0x0b, "320" },
                                                    { 0x0c, "400" },
                                                    { 0x0d, "500" },
                                                    { 0x0e, "640" },
                                                    { 0x0f, "800" },
                                                    { 0x10, "1000" },
                                                    { 0x11, "1250" },
                                                    { 0x12, "1600" },
                                                    { 0x13, "2000" },
                                                    { 0x14, "2500" },
                                                    { 0x15, "3200" },
                                                    { 0x16, "4000" },
                                                    { 0x17, "5000" },
                                                    { 0x18, "6400" },
                                                    { 0x19, "8000" },
                                                    { 0x1a, "10000" },
                                                    { 0x1b, "12800" },
                                                    { 0x1c, "16000" },
                                                    { 0x1d, "20000" },
                                                    { 0x1e, "25600" },
                                                    { 0x1f, "32000" },
                                                    { 0x20, "40000" },
                                                    { 0x21, "51200" },
                                                    { 0x22, "64000" },
                                                    { 0x23, "80000" },
                                                    { 0x24, "102400" },
                                                    { 0x25, "128000" },
                                                    { 0x26, "160000" },
                                                    { 0x27, "204800" },
                                                    { 0x28, "256000" },
                                                    { 0x29, "320000" },
                                                    { 0x2a, "409600" },
                                                    { 0x2b, "512000" },
                                                    { 0x2c, "640000" },
                                                    { 0x2d, "819200" },
                                                    { 0x32, "50" },
                                                    { 0x64, "100" },
                                                    { 0xc8, "200" },
                                                    { 0x102, "50" },
                                                    { 0x103, "70" },
                                                    { 0x104, "100" },
                                                    { 0x105, "140" },
                                                    { 0x106, "200" },
                                                    { 0x107, "280" },
                                                    { 0x108, "400" },
                                                    { 0x109, "560" },
                                                    { 0x10a, "800" },
                                                    { 0x10b, "1100" },
                                                    { 0x10c, "1600" },
                                                    { 0x10d, "2200" },
                                                    { 0x10e, "3200" },
                                                    { 0x10f, "4500" },
                                                    { 0x110, "6400" },
                                                    { 0x111, "9000" },
                                                    { 0x112, "12800" },
                                                    { 0x113, "18000" },
                                                    { 0x114, "25600" },
                                                    { 0x115, "36000" },
                                                    { 0x116, "51200" },
                                                    { 0x117, "72000" },
                                                    { 0x118, "102400" },
                                                    { 0x119, "144000" },
                                                    { 0x11a, "204800" },
                                                    { 0x11b, "288000" },
                                                    { 0x11c, "409600" },
                                                    { 0x11d, "576000" },
                                                    { 0x11e, "819200" },
                                                    { 0x190, "400" },
                                                    { 0x320, "800" },
                                                    { 0x640, "1600" },
                                                    { 0x0c80, "3200" },
                                                    { 0xfffe, "Auto 2" },
                                                    { 0xffff, "Auto" }
                                                }
                                    },

                                    // Metering mode
                                    { 0x17, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Multi-segment" },
                                                    { 0x01, "Center-weighted average" },
                                                    { 0x02, "Spot" }
                                                }
                                    },

                                    // White balance
                                    { 0x19, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Auto" },
                                                    { 0x01, "Daylight" },
                                                    { 0x02, "Shade" },
                                                    { 0x03, "Fluorescent" },
                                                    { 0x04, "Tungsten" },
                                                    { 0x05, "Manual" },
                                                    { 0x06, "Daylight fluorescent" },
                                                    { 0x07, "Day white fluorescent" },
                                                    { 0x08, "White fluorescent" },
                                                    { 0x09, "Flash" },
                                                    { 0x0a, "Cloudy" },
                                                    { 0x0b, "Warm white fluorescent" },
                                                    { 0x0e, "Multi auto" },
                                                    { 0x0f, "Color temperature enhancement" },
                                                    { 0x11, "Kelvin" },
                                                    { 0xfffe, "Unknown" },
                                                    { 0xffff, "User-selected" }
                                                }
                                    },

                                    // White balance mode
                                    { 0x1a, new Dictionary<int,string>
                                                {
                                                    { 0x01, "Auto (daylight)" },
                                                    { 0x02, "Auto (shade)" },
                                                    { 0x03, "Auto (flash)" },
                                                    { 0x04, "Auto (tungsten)" },
                                                    { 0x06, "Auto (daylight fluorescent)" },
                                                    { 0x07, "Auto (day white fluorescent)" },
                                                    { 0x08, "Auto (white fluorescent)" },
                                                    { 0x0a, "Auto (cloudy)" },
                                                    { 0xfffe, "Unknown" },
                                                    { 0xffff, "User-selected" }
                                                }
                                    },

                                    // Saturation
                                    { 0x1f, new Dictionary<int,string>
                                                {
                                                    { 0x00, "-2 (low)" },
                                                    { 0x01, "0 (normal)" },
                                                    { 0x02, "+2 (high)" },
                                                    { 0x03, "-1 (medium low)" },
                                                    { 0x04, "+1 (medium high)" },
                                                    { 0x05, "-3 (very low)" },
                                                    { 0x06, "+3 (very high)" },
                                                    { 0x07, "-4 (minimum)" },
                                                    { 0x08, "+4 (maximum)" },
                                                    { 0xffff, "None" }
                                                }
                                    },

                                    // Contrast
                                    { 0x20, new Dictionary<int,string>
                                                {
                                                    { 0x00, "-2 (low)" },
                                                    { 0x01, "0 (normal)" },
                                                    { 0x02, "+2 (high)" },
                                                    { 0x03, "-1 (medium low)" },
                                                    { 0x04, "+1 (medium high)" },
                                                    { 0x05, "-3 (very low)" },
                                                    { 0x06, "+3 (very high)" },
                                                    { 0x07, "-4 (minimum)" },
                                                    { 0x08, "+4 (maximum)" },
                                                    { 0xffff, "n/a" }
                                                }
                                    },

                                    // Sharpness
                                    { 0x21, new Dictionary<int,string>
                                                {
                                                    { 0x00, "-2 (soft)" },
                                                    { 0x01, "0 (normal)" },
                                                    { 0x02, "+2 (hard)" },
                                                    { 0x03, "-1 (medium soft)" },
                                                    { 0x04, "+1 (medium hard)" },
                                                    { 0x05, "-3 (very soft)" },
                                                    { 0x06, "+3 (very hard)" },
                                                    { 0x07, "-4 (minimum)" },
                                                    { 0x08, "+4 (maximum)" }
                                                }
                                    },

                                    // World time location
                                    { 0x22, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Hometown" },
                                                    { 0x01, "Destination" }
                                                }
                                    },

                                    // Hometown city
                                    { 0x23, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Pago Pago" },
                                                    { 0x01, "Honolulu" },
                                                    { 0x02, "Anchorage" },
                                                    { 0x03, "Vancouver" },
                                                    { 0x04, "San Francisco" },
                                                    { 0x05, "Los Angeles" },
                                                    { 0x06, "Calgary" },
                                                    { 0x07, "Denver" },
                                                    { 0x08, "Mexico City" },
                                                    { 0x09, "Chicago" },
                                                    { 0x0a, "Miami" },
                                                    { 0x0b, "Toronto" },
                                                    { 0x0c, "New York" },
                                                    { 0x0d, "Santiago" },
                                                    { 0x0e, "Caracus" },
                                                    { 0x0f, "Halifax" },
                                                    { 0x10, "Buenos Aires" },
                                                    { 0x11, "Sao Paulo" },
                                                    { 0x12, "Rio de Janeiro" },
                                                    { 0x13, "Madrid" },
                                                    { 0x14, "London" },
                                                    { 0x15, "Paris" },
                                                    { 0x16, "Milan" },
                                                    { 0x17, "Rome" },
                                                    { 0x18, "Berlin" },
                                                    { 0x19, "Johannesburg" },
                                                    { 0x1a, "Istanbul" },
                                                    { 0x1b, "Cairo" },
                                                    { 0x1c, "Jerusalem" },
                                                    { 0x1d, "Moscow" },
                                                    { 0x1e, "Jeddah" },
                                                    { 0x1f, "Tehran" },
                                                    { 0x20, "Dubai" },
                                                    { 0x21, "Karachi" },
                                                    { 0x22, "Kabul" },
                                                    { 0x23, "Male" },
                                                    { 0x24, "Delhi" },
                                                    { 0x25, "Colombo" },
                                                    { 0x26, "Kathmandu" },
                                                    { 0x27, "Dacca" },
                                                    { 0x28, "Yangon" },
                                                    { 0x29, "Bangkok" },
                                                    { 0x2a, "Kuala Lumpur" },
                                                    { 0x2b, "Vientiane" },
                                                    { 0x2c, "Singapore" },
                                                    { 0x2d, "Phnom Penh" },
                                                    { 0x2e, "Ho Chi Minh" },
                                                    { 0x2f, "Jakarta" },
                                                    { 0x30, "Hong Kong" },
                                                    { 0x31, "Perth" },
                                                    { 0x32, "Beijing" },
                                                    { 0x33, "Shanghai" },
                                                    { 0x34, "Manila" },
                                                    { 0x35, "Taipei" },
                                                    { 0x36, "Seoul" },
                                                    { 0x37, "Adelaide" },
                                                    { 0x38, "Tokyo" },
                                                    { 0x39, "Guam" },
                                                    { 0x3a, "Sydney" },
                                                    { 0x3b, "Noumea" },
                                                    { 0x3c, "Wellington" },
                                                    { 0x3d, "Auckland" },
                                                    { 0x3e, "Lima" },
                                                    { 0x3f, "Dakar" },
                                                    { 0x40, "Algiers" },
                                                    { 0x41, "Helsinki" },
                                                    { 0x42, "Athens" },
                                                    { 0x43, "Nairobi" },
                                                    { 0x44, "Amsterdam" },
                                                    { 0x45, "Stockholm" },
                                                    { 0x46, "Lisbon" },
                                                    { 0x47, "Copenhagen" },
                                                    { 0x48, "Warsaw" },
                                                    { 0x49, "Prague" },
                                                    { 0x4a, "Budapest" }
                                                }
                                    },

                                    // Hometown DST
                                    { 0x25, new Dictionary<int,string>
                                                {
                                                    { 0x00, "No" },
                                                    { 0x01, "Yes" }
                                                }
                                    },

                                    // Destination DST
                                    { 0x26, new Dictionary<int,string>
                                                {
                                                    { 0x00, "No" },
                                                    { 0x01, "Yes" }
                                                }
                                    },

                                    // Picture mode
                                    { 0x33, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Program" },
                                                    { 0x01, "Hi-speed program" },
                                                    { 0x02, "DOF program" },
                                                    { 0x03, "MTF program" },
                                                    { 0x04, "Standard" },
                                                    { 0x05, "Portrait" },
                                                    { 0x06, "Landscape" },
                                                    { 0x07, "Macro" },
                                                    { 0x08, "Sport" },
                                                    { 0x09, "Night scene portrait" },
                                                    { 0x0a, "No flash" },
                                                    { 0x0b, "Night scene" },
                                                    { 0x0c, "Surf & snow" },
                                                    { 0x0d, "Text" },
                                                    { 0x0e, "Sunset" },
                                                    { 0x0f, "Kids" },
                                                    { 0x10, "Pet" },
                                                    { 0x11, "Candlelight" },
                                                    { 0x12, "Museum" },
                                                    { 0x13, "Food" },
                                                    { 0x14, "Stage lighting" },
                                                    { 0x15, "Night snap" },
                                                    { 0x17, "Blue sky" },
                                                    { 0x18, "Sunset" },
                                                    { 0x1a, "Night scene HDR" },
                                                    { 0x1b, "HDR" },
                                                    { 0x1c, "Quick macro" },
                                                    { 0x1d, "Forest" },
                                                    { 0x1e, "Backlight silhouette" },
                                                    { 0x104, "Auto PICT (standard)" },
                                                    { 0x105, "Auto PICT (portrait)" },
                                                    { 0x106, "Auto PICT (landscape)" },
                                                    { 0x107, "Auto PICT (macro)" },
                                                    { 0x108, "Auto PICT (sport)" },
                                                    { 0x200, "Program (HyP)" },
                                                    { 0x201, "Hi-speed program (HyP)" },
                                                    { 0x202, "DOF program (HyP)" },
                                                    { 0x203, "MTF program (HyP)" },
                                                    { 0x216, "Shallow DOF (HyP)" },
                                                    { 0x300, "Green mode" },
                                                    { 0x400, "Shutter speed priority" },
                                                    { 0x500, "Aperture priority" },
                                                    { 0x600, "Program Tv shift" },
                                                    { 0x700, "Program Av shift" },
                                                    { 0x800, "Manual" },
                                                    { 0x900, "Bulb" },
                                                    { 0xa00, "Aperture priority, off-auto-aperture" },
                                                    { 0xb00, "Manual, off-auto-aperture" },
                                                    { 0xc00, "Bulb, off-auto-aperture" },
                                                    { 0xd00, "Shutter & aperture priority AE" },
                                                    { 0xf00, "Sensitivity priority AE" },
                                                    { 0x1000, "Flash X-sync speed AE" },
                                                    { 0x1200, "Auto program (normal)" },
                                                    { 0x1201, "Auto program (hi-speed)" },
                                                    { 0x1202, "Auto program (DOF)" },
                                                    { 0x1203, "Auto program (MTF)" },
                                                    { 0x1216, "Auto program (shallow DOF)" },
                                                    { 0x1300, "Astrotracer" },
                                                    { 0x1416, "Blur control" },
                                                    { 0xf800, "Movie (TAv)" },
                                                    { 0xfa00, "Movie (TAv, auto aperture)" },
                                                    { 0xfb00, "Movie (manual)" },
                                                    { 0xfc00, "Movie (manual, auto aperture)" },
                                                    { 0xfd00, "Movie (Av)" },
                                                    { 0xfe00, "Movie (Av, auto aperture)" },
                                                    { 0xff00, "Movie (P, auto aperture)" },
                                                    { 0xff04, "Video (4)" }
                                                }
                                    },

                                    // Drive mode
                                    { 0x34, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Single-frame" },
                                                    { 0x01, "Continuous" },
                                                    { 0x02, "Continuous (lo)" },
                                                    { 0x03, "Burst" },
                                                    { 0x04, "Continuous (medium)" },
                                                    { 0xff, "Video" }
                                                }
                                    },

                                    // Drive mode
                                    { 0x10034, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "No Timer" },
                                                       { 0x01, "Self-timer (12 s)" },
                                                       { 0x02, "Self-timer (2 s)" },
                                                       { 0x0f, "Video" },
                                                       { 0x10, "Mirror lock-up" },
                                                       { 0xff, "n/a" }
                                                   }
                                    },

                                    // Drive mode
                                    { 0x20034, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "Shutter button" },
                                                       { 0x01, "Remote control (3 s delay)" },
                                                       { 0x02, "Remote control" },
                                                       { 0x04, "Remote continuous shooting" }
                                                   }
                                    },

                                    // Drive mode
                                    { 0x40034, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "Single exposure" },
                                                       { 0x01, "Multiple exposure" },
                                                       { 0x02, "Composite average" },
                                                       { 0x03, "Composite additive" },
                                                       { 0x04, "Composite bright" },
                                                       { 0x08, "Interval shooting" },
                                                       { 0x0a, "Interval composite average" },
                                                       { 0x0b, "Interval composite additive" },
                                                       { 0x0c, "Interval composite bright" },
                                                       { 0x0f, "Interval movie" },
                                                       { 0x10, "HDR" },
                                                       { 0x20, "HDR strong 1" },
                                                       { 0x30, "HDR strong 2" },
                                                       { 0x40, "HDR strong 3" },
                                                       { 0x50, "HDR manual" },
                                                       { 0xe0, "HDR auto" },
                                                       { 0xff, "Video" }
                                                   }
                                    },

                                    // Color space
                                    { 0x37, new Dictionary<int,string>
                                                {
                                                    { 0x00, "sRGB" },
                                                    { 0x01, "Adobe RGB" }
                                                }
                                    },

                                    // AF points in focus
                                    { 0x3c, new Dictionary<int,string>
                                                {
                                                    { 0x0000, "(none)" },
                                                    { 0x0001, "Upper-left" },
                                                    { 0x0002, "Top" },
                                                    { 0x0004, "Upper-right" },
                                                    { 0x0008, "Left" },
                                                    { 0x0010, "Mid-left" },
                                                    { 0x0020, "Center" },
                                                    { 0x0040, "Mid-right" },
                                                    { 0x0080, "Right" },
                                                    { 0x0100, "Lower-left" },
                                                    { 0x0200, "Bottom" },
                                                    { 0x0400, "Lower-right" }
                                                }
                                    },

                                    // AE lock
                                    { 0x0048, new Dictionary<int, string>
                                                {
                                                    {0, "Off"},
                                                    {1, "On"}
                                                }
                                    },

                                    // Noise reduction
                                    { 0x49, new Dictionary<int, string>
                                                {
                                                    {0, "Off"},
                                                    {1, "On"}
                                                }
                                    },

                                    // Image tone
                                    { 0x4f, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Natural" },
                                                    { 0x01, "Bright" },
                                                    { 0x02, "Portrait" },
                                                    { 0x03, "Landscape" },
                                                    { 0x04, "Vibrant" },
                                                    { 0x05, "Monochrome" },
                                                    { 0x06, "Muted" },
                                                    { 0x07, "Reversal film" },
                                                    { 0x08, "Bleach bypass" },
                                                    { 0x09, "Radiant" },
                                                    { 0x0a, "Cross processing" },
                                                    { 0x0b, "Flat" }
                                                }
                                    },

                                    // Shake reduction info
                                    { 0x5c, new Dictionary<int, string>
                                                {
                                                    {0x00, "Off"},
                                                    {0x01, "On"},
                                                    {0x04, "Off (4)"},
                                                    {0x05, "On but disabled"},
                                                    {0x06, "On (video)"},
                                                    {0x07, "On (7)"},
                                                    {0x0f, "On (15)"},
                                                    {0x27, "On (mode 2)"},
                                                    {0x87, "On (135)"},
                                                    {0xa7, "On (mode 1)"}
                                                }
                                    },

                                    // Shake reduction
                                    { 0x1005c, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "Off" },
                                                       { 0x01, "On" },
                                                       { 0x04, "Off (AA simulation off)" },
                                                       { 0x05, "On but disabled" },
                                                       { 0x06, "On (video)" },
                                                       { 0x07, "On (AA simulation off)" },
                                                       { 0x08, "Off (AA simulation type 1) (8)" },
                                                       { 0x0c, "Off (AA simulation type 1)" },
                                                       { 0x0f, "On (AA simulation type 1)" },
                                                       { 0x10, "Off (AA simulation type 2) (16)" },
                                                       { 0x14, "Off (AA simulation type 2)" },
                                                       { 0x17, "On (AA simulation type 2)" }
                                                   }
                                    },

                                    // Raw development process
                                    { 0x62, new Dictionary<int,string>
                                                {
                                                    { 1, "1 (K10D, K200D, K2000, K-m)" },
                                                    { 3, "3 (K20D)" },
                                                    { 4, "4 (K-7)" },
                                                    { 5, "5 (K-x)" },
                                                    { 6, "6 (645D)" },
                                                    { 7, "7 (K-r)" },
                                                    { 8, "8 (K-5, K-5II, K-5IIs)" },
                                                    { 9, "9 (Q)" },
                                                    { 10, "10 (K-01, K-30, K-50, K-500)" },
                                                    { 11, "11 (Q10)" },
                                                    { 12, "12 (MX-1, Q-S1, Q7)" },
                                                    { 13, "13 (K-3, K-3II)" },
                                                    { 14, "14 (645Z)" },
                                                    { 15, "15 (K-S1, K-S2)" },
                                                    { 16, "16 (K-1)" },
                                                    { 17, "17 (K-70)" },
                                                    { 18, "18 (KP)" },
                                                    { 19, "19 (GR III)" },
                                                    { 20, "20 (K-3III)" }
                                                }
                                    },

                                    // Hue
                                    { 0x67, new Dictionary<int, string>
                                                {
                                                    { 0, "-2" },
                                                    { 1, "Normal" },
                                                    { 2, "2" },
                                                    { 3, "-1" },
                                                    { 4, "1" },
                                                    { 5, "-3" },
                                                    { 6, "3" },
                                                    { 7, "-4" },
                                                    { 8, "4" },
                                                    { 0xffff, "None" }
                                                }
                                    },

                                    // Contrast highlight shadow adj
                                    { 0x6f, new Dictionary<int, string>
                                                {
                                                    { 0, "Off" },
                                                    { 1, "On" }
                                                }
                                    },

                                    // High ISO noise reduction
                                    { 0x71, new Dictionary<int, string>
                                                {
                                                    { 0, "Off" },
                                                    { 1, "Weakest" },
                                                    { 2, "Weak" },
                                                    { 3, "Strong" },
                                                    { 4, "Medium" },
                                                    { 0xff, "Auto" }
                                                }
                                    },

                                    // High ISO noise reduction
                                    { 0x10071, new Dictionary<int, string>
                                                   {
                                                       { 0, "Inactive" },
                                                       { 1, "Active" },
                                                       { 2, "Active (weak)" },
                                                       { 3, "Active (strong)" },
                                                       { 4, "Active (medium)" }
                                                   }
                                    },

                                    // High ISO noise reduction
                                    { 0x20071, new Dictionary<int, string>
                                                   {
                                                       { 0x30, "ISO > 400" },
                                                       { 0x38, "ISO > 800" },
                                                       { 0x40, "ISO > 1600" },
                                                       { 0x48, "ISO > 3200" }
                                                   }
                                    },

                                    // Monochrome filter effect
                                    { 0x73, new Dictionary<int, string>
                                                {
                                                    { 0x01, "Green" },
                                                    { 0x02, "Yellow" },
                                                    { 0x03, "Orange" },
                                                    { 0x04, "Red" },
                                                    { 0x05, "Magenta" },
                                                    { 0x06, "Blue" },
                                                    { 0x07, "Cyan" },
                                                    { 0x08, "Infrared" },
                                                    { 0xffff, "None" }
                                                }
                                    },

                                    // Monochrome toning
                                    { 0x74, new Dictionary<int, string>
                                                {
                                                    { 0x00, "-4" },
                                                    { 0x01, "-3" },
                                                    { 0x02, "-2" },
                                                    { 0x03, "-1" },
                                                    { 0x04, "0" },
                                                    { 0x05, "1" },
                                                    { 0x06, "2" },
                                                    { 0x07, "3" },
                                                    { 0x08, "4" },
                                                    { 0xffff, "None" }
                                                }
                                    },

                                    // Shadow correction
                                    { 0x79, new Dictionary<int, string>
                                                {
                                                    { 0x00, "Off" },
                                                    { 0x01, "On" },
                                                    { 0x02, "Auto 2" },
                                                    { 0x101, "Weak" },
                                                    { 0x102, "Normal" },
                                                    { 0x103, "Strong" },
                                                    { 0x204, "Auto" }
                                                }
                                    },

                                    // ISO auto parameters
                                    { 0x7a, new Dictionary<int, string>
                                                {
                                                    { 0x01, "Slow" },
                                                    { 0x02, "Standard" },
                                                    { 0x03, "Fast" }
                                                }
                                    },

                                    // Cross process
                                    { 0x7b, new Dictionary<int, string>
                                                {
                                                    { 0x00, "Off" },
                                                    { 0x01, "Random" },
                                                    { 0x02, "Preset 1" },
                                                    { 0x03, "Preset 2" },
                                                    { 0x04, "Preset 3" },
                                                    { 0x21, "Favorite 1" },
                                                    { 0x22, "Favorite 2" },
                                                    { 0x23, "Favorite 3" }
                                                }
                                    },

                                    // Bleach bypass toning
                                    { 0x7f, new Dictionary<int, string>
                                                {
                                                    { 0x00, "Off" },
                                                    { 0x01, "Green" },
                                                    { 0x02, "Yellow" },
                                                    { 0x03, "Orange" },
                                                    { 0x04, "Red" },
                                                    { 0x05, "Magenta" },
                                                    { 0x06, "Purple" },
                                                    { 0x07, "Blue" },
                                                    { 0x08, "Cyan" },
                                                    { 0xffff, "n/a" }
                                                }
                                    },

                                    // Aspect ratio
                                    { 0x80, new Dictionary<int, string>
                                                {
                                                    { 0x00, "4:3" },
                                                    { 0x01, "3:2" },
                                                    { 0x02, "16:9" },
                                                    { 0x03, "1:1" }
                                                }
                                    },

                                    // Blur control
                                    { 0x82, new Dictionary<int, string>
                                                {
                                                    { 0x00, "Off" },
                                                    { 0x01, "Low" },
                                                    { 0x02, "Medium" },
                                                    { 0x03, "High" }
                                                }
                                    },

                                    // HDR
                                    { 0x85, new Dictionary<int, string>
                                                {
                                                    { 0x00, "Off" },
                                                    { 0x01, "HDR auto" },
                                                    { 0x02, "HDR 1" },
                                                    { 0x03, "HDR 2" },
                                                    { 0x04, "HDR 3" },
                                                    { 0x05, "HDR advanced" }
                                                }
                                    },

                                    // HDR
                                    { 0x10085, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "Auto-align off" },
                                                       { 0x01, "Auto-align on" }
                                                   }
                                    },

                                    // HDR
                                    { 0x20085, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "n/a" },
                                                       { 0x04, "1 EV" },
                                                       { 0x08, "2 EV" },
                                                       { 0x0c, "3 EV" }
                                                   }
                                    },

                                    // Shutter type
                                    { 0x87, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Normal" },
                                                    { 0x01, "Electronic" }
                                                }
                                    },

                                    // Neutral density filter
                                    { 0x88, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Off" },
                                                    { 0x01, "On" },
                                                    { 0x02, "Off (0 2)" },
                                                    { 0x102, "On (1 2)" }
                                                }
                                    },

                                    // Interval shooting
                                    { 0x92, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Off" }
                                                }
                                    },

                                    // Skin tone correction
                                    { 0x95, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Off" },
                                                    { 0x101, "On (type 1)" },
                                                    { 0x102, "On (type 2)" }
                                                }
                                    },

                                    // Clarity control
                                    { 0x96, new Dictionary<int,string>
                                                {
                                                    { 0x00, "Off" }
                                                }
                                    }
                                };

            // Useful values (as strings) for Pentax manufacturer notes tags when it's an Optio 330 or 430

            kValuesPentax2 = new Dictionary<int, Dictionary<int, string>>
                                  {

                                      // Recording mode
                                      { 0x01, new Dictionary<int,string>
                                                  {
                                                      { 0x00, "Auto" },
                                                      { 0x01, "Night scene" },
                                                      { 0x02, "Manual" }
                                                  }
                                      },

                                      // Quality
                                      { 0x02, new Dictionary<int,string>
                                                  {
                                                      { 0x00, "Good" },
                                                      { 0x01, "Better" },
                                                      { 0x02, "Best" }
                                                  }
                                      },

                                      // Focus mode
                                      { 0x03, new Dictionary<int,string>
                                                  {
                                                      { 0x02, "Custom" },
                                                      { 0x03, "Auto" }
                                                  }
                                      },

                                      // Flash mode
                                      { 0x04, new Dictionary<int,string>
                                                  {
                                                      { 0x01, "Auto" },
                                                      { 0x02, "On" },
                                                      { 0x04, "Off" },
                                                      { 0x06, "Red-eye reduction" }
                                                  }
                                      },

                                      { 0x05, new Dictionary<int,string>
                                                  {
                                                      { 0x0b, "Weak" },
                                                      { 0x0c, "Low" },
                                                      { 0x0d, "Normal" },
                                                      { 0x0e, "High" },
                                                      { 0x0f, "Strong" }
                                                  }
                                      },

                                      // White balance
                                      { 0x07, new Dictionary<int,string>
                                                  {
                                                      { 0x00, "Auto" },
                                                      { 0x01, "Daylight" },
                                                      { 0x02, "Shade" },
                                                      { 0x03, "Tungsten" },
                                                      { 0x04, "Fluorescent" },
                                                      { 0x05, "Manual" }
                                                  }
                                      },

                                      // Sharpness
                                      { 0x0b, new Dictionary<int,string>
                                                  {
                                                      { 0x00, "Normal" },
                                                      { 0x01, "Soft" },
                                                      { 0x02, "Hard" }
                                                  }
                                      },

                                      // Contrast
                                      { 0x0c, new Dictionary<int,string>
                                                  {
                                                      { 0x00, "Normal" },
                                                      { 0x01, "Low" },
                                                      { 0x02, "High" }
                                                  }
                                      },

                                      // Saturation
                                      { 0x0d, new Dictionary<int,string>
                                                  {
                                                      { 0x00, "Normal" },
                                                      { 0x01, "Low" },
                                                      { 0x02, "High" }
                                                  }
                                      },

                                      // ISO
                                      { 0x14, new Dictionary<int,string>
                                                  {
                                                      { 0x0a, "100" },
                                                      { 0x10, "200" },
                                                      { 0x32, "50" },
                                                      { 0x64, "100" },
                                                      { 0xc8, "200" },
                                                      { 0x190, "400" },
                                                      { 0x320, "800" },
                                                      { 0x640, "1600" },
                                                      { 0x0c80, "3200" },
                                                      { 0xfffe, "Auto 2" },
                                                      { 0xffff, "Auto" }
                                                  }
                                      },

                                      // Color filter
                                      { 0x17, new Dictionary<int,string>
                                                  {
                                                      { 0x01, "Full" },
                                                      { 0x02, "Black & white" },
                                                      { 0x03, "Sepia" }
                                                  }
                                      }
                                  };

            // Bits of binary information in cameraSettings tag

            kValuesCamSettings = new Dictionary<int, Dictionary<int, string>>
                                  {

                                      // Picture mode 2
                                      { 0xff, new Dictionary<int,string>
                                                  {
                                                      { 0x0, "Scene Mode" },
                                                      { 0x1, "Auto PICT" },
                                                      { 0x2, "Program AE" },
                                                      { 0x3, "Green Mode" },
                                                      { 0x4, "Shutter Speed Priority" },
                                                      { 0x5, "Aperture Priority" },
                                                      { 0x6, "Program Tv Shift" },
                                                      { 0x7, "Program Av Shift" },
                                                      { 0x8, "Manual" },
                                                      { 0x9, "Bulb" },
                                                      { 0xa, "Aperture Priority, Off-Auto-Aperture" },
                                                      { 0xb, "Manual, Off-Auto-Aperture" },
                                                      { 0xc, "Bulb, Off-Auto-Aperture" },
                                                      { 0xd, "Shutter & Aperture Priority AE" },
                                                      { 0xf, "Sensitivity Priority AE" },
                                                      { 0x10, "Flash X-Sync Speed AE" }
                                                  }
                                      },

                                      // Program line
                                      { 0x103, new Dictionary<int,string>
                                                   {
                                                       { 0x0, "Normal" },
                                                       { 0x01, "Hi speed" },
                                                       { 0x02, "Depth" },
                                                       { 0x03, "MTF" }
                                                   }
                                      },

                                      // Exposure step mode
                                      { 0x0120, new Dictionary<int,string>
                                                    {
                                                        { 0x0, "1/2 EV steps" },
                                                        { 0x1, "1/3 EV steps" }
                                                    }
                                      },

                                      // E-Dial use in Program mode
                                      { 0x140, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "Tv or Av" },
                                                       { 0x01, "P Shift" }
                                                   }
                                      },

                                      // Aperture ring use
                                      { 0x0180, new Dictionary<int,string>
                                                    {
                                                        { 0x00, "Prohibited" },
                                                        { 0x01, "Permitted" }
                                                    }
                                      },

                                      // Flash mode
                                      { 0x02f0, new Dictionary<int, string>
                                                    {
                                                        { 0x00, "Normal" },
                                                        { 0x01, "Red-eye reduction" },
                                                        { 0x02, "Auto" },
                                                        { 0x03, "Auto, Red-eye reduction" },
                                                        { 0x05, "Wireless (Master)" },
                                                        { 0x06, "Wireless (Control)" },
                                                        { 0x08, "Slow-sync" },
                                                        { 0x09, "Slow-sync, Red-eye reduction" },
                                                        { 0x0a, "Trailing-curtain Sync" }
                                                    }
                                      },

                                      // Metering mode
                                      { 0x20f, new Dictionary<int, string>
                                                   {
                                                       { 0x0, "Multi-segment" },
                                                       { 0x01, "Center-weighted average" },
                                                       { 0x02, "Spot" }
                                                   }
                                      },

                                      // AF point mode
                                      { 0x3f0, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "Auto" },
                                                       { 0x01, "Select" },
                                                       { 0x02, "Fixed Center" }
                                                   }
                                      },

                                      // Focus mode
                                      { 0x30f, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "Manual" },
                                                       { 0x01, "AF-S" },
                                                       { 0x02, "AF-C" },
                                                       { 0x03, "AF-A" }
                                                   }
                                      },

                                      // AF point selected
                                      { 0x4ff, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "Auto" },
                                                       { 0x01, "Upper-left" },
                                                       { 0x02, "Top" },
                                                       { 0x04, "Upper-right" },
                                                       { 0x08, "Left" },
                                                       { 0x10, "Mid-left" },
                                                       { 0x20, "Center" },
                                                       { 0x40, "Mid-right" },
                                                       { 0x80, "Right" },
                                                       { 0x100, "Lower-left" },
                                                       { 0x200, "Bottom" },
                                                       { 0x400, "Lower-right" }
                                                   }
                                      },

                                      // Drive mode
                                      { 0x7ff, new Dictionary<int,string>
                                                   {
                                                       { 0x00, "Single-frame" },
                                                       { 0x01, "Continuous" },
                                                       { 0x02, "Continuous (Lo)" },
                                                       { 0x04, "Self-timer (12 s)" },
                                                       { 0x08, "Self-timer (2 s)" },
                                                       { 0x10, "Remote Control (3 s delay)" },
                                                       { 0x20, "Remote Control" },
                                                       { 0x40, "Exposure Bracket" },
                                                       { 0x80, "Multiple Exposure" }
                                                   }
                                      },

                                      // Exposure bracket step size
                                      { 0x8ff, new Dictionary<int, string>
                                                   {
                                                       { 0x3, "0.3" },
                                                       { 0x4, "0.5" },
                                                       { 0x5, "0.7" },
                                                       { 0x8, "1.0" },
                                                       { 0xb, "1.3" },
                                                       { 0xc, "1.5" },
                                                       { 0xd, "1.7" },
                                                       { 0x10, "2.0" }
                                                   }
                                      },

                                      // Bracket shot number
                                      { 0x9ff, new Dictionary<int, string>
                                                   {
                                                       { 0x0, "n/a" },
                                                       { 0x02, "1 of 2" },
                                                       { 0x03, "1 of 3" },
                                                       { 0x05, "1 of 5" },
                                                       { 0x12, "2 of 2" },
                                                       { 0x13, "2 of 3" },
                                                       { 0x15, "2 of 5" },
                                                       { 0x23, "3 of 3" },
                                                       { 0x25, "3 of 5" },
                                                       { 0x35, "4 of 5" },
                                                       { 0x45, "5 of 5" }
                                                   }
                                      },

                                      // White balance set
                                      { 0xaf0, new Dictionary<int, string>
                                                   {
                                                       { 0x00, "Auto" },
                                                       { 0x01, "Daylight" },
                                                       { 0x02, "Shade" },
                                                       { 0x03, "Cloudy" },
                                                       { 0x04, "Daylight Fluorescent" },
                                                       { 0x05, "Day White Fluorescent" },
                                                       { 0x06, "White Fluorescent" },
                                                       { 0x07, "Tungsten" },
                                                       { 0x08, "Flash" },
                                                       { 0x09, "Manual" },
                                                       { 0x0c, "Set Color Temperature 1" },
                                                       { 0x0d, "Set Color Temperature 2" },
                                                       { 0x0e, "Set Color Temperature 3" }
                                                   }
                                      },

                                      // Multiple exposure set
                                      { 0xa0f, new Dictionary<int, string>
                                                   {
                                                       { 0x00, "Off" },
                                                       { 0x01, "On" }
                                                   }
                                      },

                                      // Raw & Jpg recording
                                      { 0xdff, new Dictionary<int, string>
                                                   {
                                                       { 0x01, "JPEG (best)" },
                                                       { 0x04, "RAW (PEF, best)" },
                                                       { 0x05, "RAW + JPEG (PEF, best)" },
                                                       { 0x08, "RAW (DNG, best)" },
                                                       { 0x09, "RAW + JPEG (DNG, best)" },
                                                       { 0x21, "JPEG (better)" },
                                                       { 0x24, "RAW (PEF, better)" },
                                                       { 0x25, "RAW + JPEG (PEF, better)" },
                                                       { 0x28, "RAW (DNG, better)" },
                                                       { 0x29, "RAW + JPEG (DNG, better)" },
                                                       { 0x41, "JPEG (good)" },
                                                       { 0x44, "RAW (PEF, good)" },
                                                       { 0x45, "RAW + JPEG (PEF, good)" },
                                                       { 0x48, "RAW (DNG, good)" },
                                                       { 0x49, "RAW + JPEG (DNG, good)" }
                                                   }
                                      },

                                      // Jpg recorded pixels
                                      { 0xe03, new Dictionary<int, string>
                                                   {
                                                       { 0x00, "10 MP" },
                                                       { 0x01, "6 MP" },
                                                       { 0x02, "2 MP" }
                                                   }
                                      },

                                      // Link AE to AF point
                                      { 0xe01, new Dictionary<int, string>
                                                   {
                                                       { 0x00, "Off" },
                                                       { 0x01, "On" }
                                                   }
                                      },

                                      // Sensitivity steps
                                      { 0xe02, new Dictionary<int, string>
                                                   {
                                                       { 0x00, "1 EV steps" },
                                                       { 0x01, "As EV steps" }
                                                   }
                                      },

                                      // ISO auto
                                      { 0xe04, new Dictionary<int, string>
                                                   {
                                                       { 0x0, "Off" },
                                                       { 0x01, "On" }
                                                   }
                                      },

                                      // Flash option 2
                                      { 0x10f0, new Dictionary<int, string>
                                                    {
                                                        { 0x00, "Normal" },
                                                        { 0x01, "Red-eye reduction" },
                                                        { 0x02, "Auto" },
                                                        { 0x03, "Auto, red-eye reduction" },
                                                        { 0x05, "Wireless (master)" },
                                                        { 0x06, "Wireless (control)" },
                                                        { 0x08, "Slow-sync" },
                                                        { 0x09, "Slow-sync, red-eye reduction" },
                                                        { 0x0a, "Trailing-curtain sync" }
                                                    }
                                      },

                                      // Metering mode 3
                                      { 0x100f, new Dictionary<int, string>
                                                    {
                                                        { 0x00, "Multi-segment" },
                                                        { 0x01, "Center-weighted average" },
                                                        { 0x02, "Spot" }
                                                    }
                                      },

                                      // SR active
                                      { 0x1180, new Dictionary<int, string>
                                                    {
                                                        { 0x00, "No" },
                                                        { 0x01, "Yes" }
                                                    }
                                      },

                                      // Rotation
                                      { 0x1160, new Dictionary<int, string>
                                                    {
                                                        { 0x00, "Horizontal (normal)" },
                                                        { 0x01, "Rotate 180" },
                                                        { 0x02, "Rotate 90 CW" },
                                                        { 0x03, "Rotate 270 CW" }
                                                    }
                                      },

                                      // ISO setting
                                      { 0x1104, new Dictionary<int, string>
                                                    {
                                                        { 0x00, "Manual" },
                                                        { 0x01, "Auto" }
                                                    }
                                      },

                                      // Sensitivity steps
                                      { 0x1102, new Dictionary<int, string>
                                                    {
                                                        { 0x00, "1 EV steps" },
                                                        { 0x01, "As EV steps" }
                                                    }
                                      }
                                  };

            // Bits of binary information in aeInfo tag

            kValuesAEInfo = new Dictionary<int, Dictionary<int, string>>[4];

            // AE info 0
            kValuesAEInfo[0] = new Dictionary<int, Dictionary<int, string>>
                                   {

                                       // AE program mode
                                       { 0x06, new Dictionary<int, string>
                                                   {
                                                       { 0x00, "M, P or TAv" },
                                                       { 0x01, "Av, B or X" }, 
                                                       { 0x02, "Tv" },
                                                       { 0x03, "Sv or green mode" },
                                                       { 0x08, "Hi-speed program" },
                                                       { 0x0b, "Hi-speed program (P-shift)" },
                                                       { 0x10, "DOF program" },
                                                       { 0x13, "DOF program (P-shift)" },
                                                       { 0x18, "MTF program" },
                                                       { 0x1b, "MTF program (P-shift)" },
                                                       { 0x23, "Standard" },
                                                       { 0x2b, "Portrait" },
                                                       { 0x33, "Landscape" },
                                                       { 0x3b, "Macro" },
                                                       { 0x43, "Sport" },
                                                       { 0x4b, "Night scene portrait" },
                                                       { 0x53, "No flash" },
                                                       { 0x5b, "Night scene" },
                                                       { 0x63, "Surf & snow" },
                                                       { 0x68, "Night snap" },
                                                       { 0x6b, "Text" },
                                                       { 0x73, "Sunset" },
                                                       { 0x7b, "Kids" },
                                                       { 0x83, "Pet" },
                                                       { 0x8b, "Candlelight" },
                                                       { 0x90, "SCN" },
                                                       { 0x93, "Museum" },
                                                       { 0xa0, "Program" },
                                                       { 0xb8, "Shallow DOF program" },
                                                       { 0xd8, "HDR" }
                                                   }
                                       },

                                       // AE flags
                                       { 0x07, new Dictionary<int, string>
                                                   {
                                                       { 0x00, "(none)" },
                                                       { 0x01, "bit 0" },
                                                       { 0x02, "bit 1" },
                                                       { 0x04, "bit 2" },
                                                       { 0x08, "AE lock" },
                                                       { 0x10, "Flash recommended?" },
                                                       { 0x20, "bit 5" },
                                                       { 0x40, "bit 6" },
                                                       { 0x80, "Aperture wide open" }
                                                   }
                                       },

                                       // AE aperture steps
                                       { 0x08, new Dictionary<int, string>
                                                   {
                                                       { 0xff, "n/a" }
                                                   }
                                       },

                                       // AE metering mode
                                       { 0x0c, new Dictionary<int, string>
                                                   {
                                                       { 0x00, "Multi-segment" },
                                                       { 0x01, "bit 0" },
                                                       { 0x02, "bit 1" },
                                                       { 0x04, "bit 2" },
                                                       { 0x08, "bit 3" },
                                                       { 0x10, "Center-weighted average" },
                                                       { 0x20, "Spot" },
                                                       { 0x40, "bit 6" },
                                                       { 0x80, "bit 7" }
                                                   }
                                       },

                                       // AE white balance
                                       { 0x0d, new Dictionary<int, string>
                                                   {
                                                       { 0x00, "Standard" },
                                                       { 0x01, "Daylight" },
                                                       { 0x02, "Shade" },
                                                       { 0x03, "Cloudy" },
                                                       { 0x04, "Daylight fluorescent" },
                                                       { 0x05, "Day White fluorescent" },
                                                       { 0x06, "White fluorescent" },
                                                       { 0x07, "Tungsten" },
                                                       { 0x08, "Unknown" }
                                                   }
                                       },

                                       // AE metering mode 2
                                       { 0x10d, new Dictionary<int, string>
                                                    {
                                                        { 0x00, "Multi-segment" },
                                                        { 0x01, "Center-weighted average" },
                                                        { 0x02, "Spot" },
                                                        { 0x04, "bit 2" },
                                                        { 0x08, "bit 3" },
                                                        { 0x10, "bit 4" },
                                                        { 0x20, "bit 5" },
                                                        { 0x40, "bit 6" },
                                                        { 0x80, "bit 7" }
                                                    }
                                       }
                                   };

            // AE info 1
            kValuesAEInfo[1] = new Dictionary<int, Dictionary<int, string>>
                                   {

                                       // AE aperture steps
                                       { 0x0b, new Dictionary<int, string>
                                                   {
                                                       { 0xff, "n/a" }
                                                   }
                                       },

                                       // Scene mode
                                       { 0x0f, new Dictionary<int, string>
                                                   {
                                                       { 0x00, "Off" },
                                                       { 0x01, "HDR" },
                                                       { 0x04, "Auto PICT" },
                                                       { 0x05, "Portrait" },
                                                       { 0x06, "Landscape" },
                                                       { 0x07, "Macro" },
                                                       { 0x08, "Sport" },
                                                       { 0x09, "Night scene portrait" },
                                                       { 0x0a, "No flash" },
                                                       { 0x0b, "Night scene" },
                                                       { 0x0c, "Surf & snow" },
                                                       { 0x0e, "Sunset" },
                                                       { 0x0f, "Kids" },
                                                       { 0x10, "Pet" },
                                                       { 0x11, "Candlelight" },
                                                       { 0x12, "Museum" },
                                                       { 0x14, "Food" },
                                                       { 0x15, "Stage lighting" },
                                                       { 0x16, "Night snap" },
                                                       { 0x19, "Night scene HDR" },
                                                       { 0x1a, "Blue sky" },
                                                       { 0x1b, "Forest" },
                                                       { 0x1d, "Backlight silhouette" }
                                                   }
                                       }
                                   };

            // AE info 2 and 3
            kValuesAEInfo[2] = new Dictionary<int, Dictionary<int, string>>();
            // Layouts 2 and 3 have no value tables, so their fields are shown through formulas or
            // as decimal numbers.
            kValuesAEInfo[3] = new Dictionary<int, Dictionary<int, string>>();

            // Lens names
            kLensType = new Dictionary<int, string>
                            {
                                { 0, "M-42 or No Lens" },
                                { 256, "K or M Lens" },
                                { 512, "A Series Lens" },
                                { 768, "Sigma" },
                                { 785, "smc PENTAX-FA SOFT 85mm F2.8" },
                                { 786, "smc PENTAX-F 1.7X AF ADAPTER" },
                                { 787, "smc PENTAX-F 24-50mm F4" },
                                { 788, "smc PENTAX-F 35-80mm F4-5.6" },
                                { 789, "smc PENTAX-F 80-200mm F4.7-5.6" },
                                { 790, "smc PENTAX-F FISH-EYE 17-28mm F3.5-4.5" },
                                { 791, "smc PENTAX-F 100-300mm F4.5-5.6 or Sigma Lens" },
                                { 792, "smc PENTAX-F 35-135mm F3.5-4.5" },
                                { 793, "smc PENTAX-F 35-105mm F4-5.6 or Sigma or Tokina Lens" },
                                { 794, "smc PENTAX-F* 250-600mm F5.6 ED[IF]" },
                                { 795, "smc PENTAX-F 28-80mm F3.5-4.5 or Tokina Lens" },
                                { 796, "smc PENTAX-F 35-70mm F3.5-4.5 or Tokina Lens" },
                                { 797, "PENTAX-F 28-80mm F3.5-4.5 or Sigma or Tokina Lens" },
                                { 798, "PENTAX-F 70-200mm F4-5.6" },
                                { 799, "smc PENTAX-F 70-210mm F4-5.6 or Tokina or Takumar Lens" },
                                { 800, "smc PENTAX-F 50mm F1.4" },
                                { 801, "smc PENTAX-F 50mm F1.7" },
                                { 802, "smc PENTAX-F 135mm F2.8 [IF]" },
                                { 803, "smc PENTAX-F 28mm F2.8" },
                                { 804, "Sigma 20mm F1.8 EX DG Aspherical RF" },
                                { 806, "smc PENTAX-F* 300mm F4.5 ED[IF]" },
                                { 807, "smc PENTAX-F* 600mm F4 ED[IF]" }, 
                                { 808, "smc PENTAX-F Macro 100mm F2.8" },
                                { 809, "smc PENTAX-F Macro 50mm F2.8 or Sigma Lens" },
                                { 810, "Sigma 300mm F2.8 EX DG APO IF" },
                                { 812, "Sigma or Tamron Lens (3 44)" },
                                { 814, "Sigma or Samsung Lens (3 46)" },
                                { 818, "smc PENTAX-FA 28-70mm F4 AL" },
                                { 819, "Sigma 28mm F1.8 EX DG Aspherical Macro" },
                                { 820, "smc PENTAX-FA 28-200mm F3.8-5.6 AL[IF] or Tamron Lens" },
                                { 1015, "smc PENTAX-DA FISH-EYE 10-17mm F3.5-4.5 ED[IF]" }, 
                                { 1016, "smc PENTAX-DA 12-24mm F4 ED AL[IF]" },
                                { 1018, "smc PENTAX-DA 50-200mm F4-5.6 ED" },
                                { 1019, "smc PENTAX-DA 40mm F2.8 Limited" },
                                { 1020, "smc PENTAX-DA 18-55mm F3.5-5.6 AL" },
                                { 1021, "smc PENTAX-DA 14mm F2.8 ED[IF]" },
                                { 1022, "smc PENTAX-DA 16-45mm F4 ED AL" },
                                { 1023, "Sigma Lens (3 255)" },
                                { 1025, "smc PENTAX-FA SOFT 28mm F2.8" },
                                { 1026, "smc PENTAX-FA 80-320mm F4.5-5.6" },
                                { 1027, "smc PENTAX-FA 43mm F1.9 Limited" },
                                { 1030, "smc PENTAX-FA 35-80mm F4-5.6" },
                                { 1032, "Irix 150mm F2.8 Macro" },
                                { 1033, "Irix 11mm F4 Firefly" },
                                { 1034, "Irix 15mm F2.4" },
                                { 1036, "smc PENTAX-FA 50mm F1.4" },
                                { 1039, "smc PENTAX-FA 28-105mm F4-5.6 [IF]" },
                                { 1040, "Tamron AF 80-210mm F4-5.6 (178D)" },
                                { 1043, "Tamron SP AF 90mm F2.8 (172E)" },
                                { 1044, "smc PENTAX-FA 28-80mm F3.5-5.6" },
                                { 1045, "Cosina AF 100-300mm F5.6-6.7" },
                                { 1046, "Tokina 28-80mm F3.5-5.6" },
                                { 1047, "smc PENTAX-FA 20-35mm F4 AL" },
                                { 1048, "smc PENTAX-FA 77mm F1.8 Limited" },
                                { 1049, "Tamron SP AF 14mm F2.8" },
                                { 1050, "smc PENTAX-FA Macro 100mm F3.5 or Cosina Lens" },
                                { 1051, "Tamron AF 28-300mm F3.5-6.3 LD Aspherical[IF] Macro (185D/285D)" },
                                { 1052, "smc PENTAX-FA 35mm F2 AL" },
                                { 1053, "Tamron AF 28-200mm F3.8-5.6 LD Super II Macro (371D)" },
                                { 1058, "smc PENTAX-FA 24-90mm F3.5-4.5 AL[IF]" },
                                { 1059, "smc PENTAX-FA 100-300mm F4.7-5.8" },
                                { 1060, "Tamron AF 70-300mm F4-5.6 LD Macro 1:2" },
                                { 1061, "Tamron SP AF 24-135mm F3.5-5.6 AD AL (190D)" },
                                { 1062, "smc PENTAX-FA 28-105mm F3.2-4.5 AL[IF]" },
                                { 1063, "smc PENTAX-FA 31mm F1.8 AL Limited" },
                                { 1065, "Tamron AF 28-200mm Super Zoom F3.8-5.6 Aspherical XR [IF] Macro (A03)" },
                                { 1067, "smc PENTAX-FA 28-90mm F3.5-5.6" },
                                { 1068, "smc PENTAX-FA J 75-300mm F4.5-5.8 AL" },
                                { 1069, "Tamron Lens (4 45)" },
                                { 1070, "smc PENTAX-FA J 28-80mm F3.5-5.6 AL" },
                                { 1071, "smc PENTAX-FA J 18-35mm F4-5.6 AL" },
                                { 1073, "Tamron SP AF 28-75mm F2.8 XR Di LD Aspherical [IF] Macro" },
                                { 1075, "smc PENTAX-D FA 50mm F2.8 Macro" },
                                { 1076, "smc PENTAX-D FA 100mm F2.8 Macro" },
                                { 1079, "Samsung/Schneider D-XENOGON 35mm F2" },
                                { 1080, "Samsung/Schneider D-XENON 100mm F2.8 Macro" },
                                { 1099, "Tamron SP AF 70-200mm F2.8 Di LD [IF] Macro (A001)" },
                                { 1238, "smc PENTAX-DA 35mm F2.4 AL" },
                                { 1253, "smc PENTAX-DA 18-55mm F3.5-5.6 AL II" },
                                { 1254, "Tamron SP AF 17-50mm F2.8 XR Di II" },
                                { 1255, "smc PENTAX-DA 18-250mm F3.5-6.3 ED AL [IF]" },
                                { 1261, "Samsung/Schneider D-XENOGON 10-17mm F3.5-4.5" },
                                { 1263, "Samsung/Schneider D-XENON 12-24mm F4 ED AL [IF]" },
                                { 1266, "smc PENTAX-DA* 16-50mm F2.8 ED AL [IF] SDM (SDM unused)" },
                                { 1267, "smc PENTAX-DA 70mm F2.4 Limited" },
                                { 1268, "smc PENTAX-DA 21mm F3.2 AL Limited" },
                                { 1269, "Samsung/Schneider D-XENON 50-200mm F4-5.6" },
                                { 1270, "Samsung/Schneider D-XENON 18-55mm F3.5-5.6" },
                                { 1271, "smc PENTAX-DA FISH-EYE 10-17mm F3.5-4.5 ED[IF]" },
                                { 1272, "smc PENTAX-DA 12-24mm F4 ED AL [IF]" },
                                { 1273, "Tamron XR DiII 18-200mm F3.5-6.3 (A14)" },
                                { 1274, "smc PENTAX-DA 50-200mm F4-5.6 ED" },
                                { 1275, "smc PENTAX-DA 40mm F2.8 Limited" },
                                { 1276, "smc PENTAX-DA 18-55mm F3.5-5.6 AL" },
                                { 1277, "smc PENTAX-DA 14mm F2.8 ED[IF]" },
                                { 1278, "smc PENTAX-DA 16-45mm F4 ED AL" },
                                { 1281, "smc PENTAX-FA* 24mm F2 AL[IF]" },
                                { 1282, "smc PENTAX-FA 28mm F2.8 AL" },
                                { 1283, "smc PENTAX-FA 50mm F1.7" },
                                { 1284, "smc PENTAX-FA 50mm F1.4" },
                                { 1285, "smc PENTAX-FA* 600mm F4 ED[IF]" },
                                { 1286, "smc PENTAX-FA* 300mm F4.5 ED[IF]" },
                                { 1287, "smc PENTAX-FA 135mm F2.8 [IF]" },
                                { 1288, "smc PENTAX-FA Macro 50mm F2.8" },
                                { 1289, "smc PENTAX-FA Macro 100mm F2.8" },
                                { 1290, "smc PENTAX-FA* 85mm F1.4 [IF]" },
                                { 1291, "smc PENTAX-FA* 200mm F2.8 ED[IF]" },
                                { 1292, "smc PENTAX-FA 28-80mm F3.5-4.7" },
                                { 1293, "smc PENTAX-FA 70-200mm F4-5.6" },
                                { 1294, "smc PENTAX-FA* 250-600mm F5.6 ED[IF]" },
                                { 1295, "smc PENTAX-FA 28-105mm F4-5.6" },
                                { 1296, "smc PENTAX-FA 100-300mm F4.5-5.6" },
                                { 1378, "smc PENTAX-FA 100-300mm F4.5-5.6" },
                                { 1537, "smc PENTAX-FA* 85mm F1.4 [IF]" },
                                { 1538, "smc PENTAX-FA* 200mm F2.8 ED[IF]" },
                                { 1539, "smc PENTAX-FA* 300mm F2.8 ED[IF]" },
                                { 1540, "smc PENTAX-FA* 28-70mm F2.8 AL" },
                                { 1541, "smc PENTAX-FA* 80-200mm F2.8 ED[IF]" },
                                { 1542, "smc PENTAX-FA* 28-70mm F2.8 AL" },
                                { 1543, "smc PENTAX-FA* 80-200mm F2.8 ED[IF]" },
                                { 1544, "smc PENTAX-FA 28-70mm F4AL" },
                                { 1545, "smc PENTAX-FA 20mm F2.8" },
                                { 1546, "smc PENTAX-FA* 400mm F5.6 ED[IF]" },
                                { 1549, "smc PENTAX-FA* 400mm F5.6 ED[IF]" },
                                { 1550, "smc PENTAX-FA* Macro 200mm F4 ED[IF]" },
                                { 1792, "smc PENTAX-DA 21mm F3.2 AL Limited" },
                                { 1850, "smc PENTAX-D FA Macro 100mm F2.8 WR" },
                                { 1867, "Tamron SP AF 70-200mm F2.8 Di LD [IF] Macro (A001)" },
                                { 1993, "smc Pentax-DA L 50-200mm F4-5.6 ED WR" },
                                { 1994, "smc PENTAX-DA L 18-55mm F3.5-5.6 AL WR" },
                                { 1995, "HD PENTAX-DA 55-300mm F4-5.8 ED WR" },
                                { 1996, "HD PENTAX-DA 15mm F4 ED AL Limited" },
                                { 1997, "HD PENTAX-DA 35mm F2.8 Macro Limited" },
                                { 1998, "HD PENTAX-DA 70mm F2.4 Limited" },
                                { 1999, "HD PENTAX-DA 21mm F3.2 ED AL Limited" },
                                { 2000, "HD PENTAX-DA 40mm F2.8 Limited" },
                                { 2004, "smc PENTAX-DA 50mm F1.8" },
                                { 2005, "smc PENTAX-DA 40mm F2.8 XS" },
                                { 2006, "smc PENTAX-DA 35mm F2.4 AL" },
                                { 2008, "smc PENTAX-DA L 55-300mm F4-5.8 ED" },
                                { 2009, "smc PENTAX-DA 50-200mm F4-5.6 ED WR" },
                                { 2010, "smc PENTAX-DA 18-55mm F3.5-5.6 AL WR" },
                                { 2012, "Tamron SP AF 10-24mm F3.5-4.5 Di II LD Aspherical [IF]" },
                                { 2013, "smc PENTAX-DA L 50-200mm F4-5.6 ED" },
                                { 2014, "smc PENTAX-DA L 18-55mm F3.5-5.6" },
                                { 2015, "Samsung/Schneider D-XENON 18-55mm F3.5-5.6 II" },
                                { 2016, "smc PENTAX-DA 15mm F4 ED AL Limited" },
                                { 2017, "Samsung/Schneider D-XENON 18-250mm F3.5-6.3" },
                                { 2018, "smc PENTAX-DA* 55mm F1.4 SDM (SDM unused)" },
                                { 2019, "smc PENTAX-DA* 60-250mm F4 [IF] SDM (SDM unused)" },
                                { 2020, "Samsung 16-45mm F4 ED" },
                                { 2021, "smc PENTAX-DA 18-55mm F3.5-5.6 AL II" },
                                { 2022, "Tamron AF 17-50mm F2.8 XR Di-II LD (Model A16)" },
                                { 2023, "smc PENTAX-DA 18-250mm F3.5-6.3 ED AL [IF]" },
                                { 2025, "smc PENTAX-DA 35mm F2.8 Macro Limited" },
                                { 2026, "smc PENTAX-DA* 300mm F4 ED [IF] SDM (SDM unused)" },
                                { 2027, "smc PENTAX-DA* 200mm F2.8 ED [IF] SDM (SDM unused)" },
                                { 2028, "smc PENTAX-DA 55-300mm F4-5.8 ED" },
                                { 2030, "Tamron AF 18-250mm F3.5-6.3 Di II LD Aspherical [IF] Macro" },
                                { 2033, "smc PENTAX-DA* 50-135mm F2.8 ED [IF] SDM (SDM unused)" },
                                { 2034, "smc PENTAX-DA* 16-50mm F2.8 ED AL [IF] SDM (SDM unused)" },
                                { 2035, "smc PENTAX-DA 70mm F2.4 Limited" },
                                { 2036, "smc PENTAX-DA 21mm F3.2 AL Limited" },
                                { 2048, "Sigma 50-150mm F2.8 II APO EX DC HSM" },
                                { 2051, "Sigma 18-125mm F3.8-5.6 DC HSM" },
                                { 2052, "Sigma 50mm F1.4 EX DG HSM" },
                                { 2054, "Sigma 4.5mm F2.8 EX DC Fisheye" },
                                { 2055, "Sigma 24-70mm F2.8 IF EX DG HSM" },
                                { 2056, "Sigma 18-250mm F3.5-6.3 DC OS HSM" },
                                { 2059, "Sigma 10-20mm F3.5 EX DC HSM" },
                                { 2060, "Sigma 70-300mm F4-5.6 DG OS" },
                                { 2061, "Sigma 120-400mm F4.5-5.6 APO DG OS HSM" },
                                { 2062, "Sigma 17-70mm F2.8-4.0 DC Macro OS HSM" },
                                { 2063, "Sigma 150-500mm F5-6.3 APO DG OS HSM" },
                                { 2064, "Sigma 70-200mm F2.8 EX DG Macro HSM II" },
                                { 2065, "Sigma 50-500mm F4.5-6.3 DG OS HSM" },
                                { 2066, "Sigma 8-16mm F4.5-5.6 DC HSM" },
                                { 2068, "Sigma 18-50mm F2.8-4.5 DC HSM" },
                                { 2069, "Sigma 17-50mm F2.8 EX DC OS HSM" },
                                { 2070, "Sigma 85mm F1.4 EX DG HSM" },
                                { 2071, "Sigma 70-200mm F2.8 APO EX DG OS HSM" },
                                { 2072, "Sigma 17-70mm F2.8-4 DC Macro OS HSM" },
                                { 2073, "Sigma 17-50mm F2.8 EX DC HSM" },
                                { 2075, "Sigma 18-200mm F3.5-6.3 II DC HSM" },
                                { 2076, "Sigma 18-250mm F3.5-6.3 DC Macro HSM" },
                                { 2077, "Sigma 35mm F1.4 DG HSM" },
                                { 2078, "Sigma 17-70mm F2.8-4 DC Macro HSM | C" },
                                { 2079, "Sigma 18-35mm F1.8 DC HSM" },
                                { 2080, "Sigma 30mm F1.4 DC HSM | A" },
                                { 2081, "Sigma 18-200mm F3.5-6.3 DC Macro HSM" },
                                { 2082, "Sigma 18-300mm F3.5-6.3 DC Macro HSM" },
                                { 2107, "HD PENTAX-D FA 150-450mm F4.5-5.6 ED DC AW" },
                                { 2108, "HD PENTAX-D FA* 70-200mm F2.8 ED DC AW" },
                                { 2109, "HD PENTAX-D FA 28-105mm F3.5-5.6 ED DC WR" },
                                { 2110, "HD PENTAX-D FA 24-70mm F2.8 ED SDM WR" },
                                { 2111, "HD PENTAX-D FA 15-30mm F2.8 ED SDM WR" },
                                { 2112, "HD PENTAX-D FA* 50mm F1.4 SDM AW" },
                                { 2113, "HD PENTAX-D FA 70-210mm F4 ED SDM WR" },
                                { 2114, "HD PENTAX-D FA 85mm F1.4 ED SDM AW" },
                                { 2115, "HD PENTAX-D FA 21mm F2.4 ED Limited DC WR" },
                                { 2243, "HD PENTAX DA* 16-50mm F2.8 ED PLM AW" },
                                { 2244, "HD PENTAX-DA* 11-18mm F2.8 ED DC AW" },
                                { 2245, "HD PENTAX-DA 55-300mm F4.5-6.3 ED PLM WR RE" },
                                { 2246, "smc PENTAX-DA L 18-50mm F4-5.6 DC WR RE" },
                                { 2247, "HD PENTAX-DA 18-50mm F4-5.6 DC WR RE" },
                                { 2248, "HD PENTAX-DA 16-85mm F3.5-5.6 ED DC WR" },
                                { 2257, "HD PENTAX-DA 20-40mm F2.8-4 ED Limited DC WR" },
                                { 2258, "smc PENTAX-DA 18-270mm F3.5-6.3 ED SDM" },
                                { 2259, "HD PENTAX-DA 560mm F5.6 ED AW" },
                                { 2263, "smc PENTAX-DA 18-135mm F3.5-5.6 ED AL [IF] DC WR" },
                                { 2274, "smc PENTAX-DA* 55mm F1.4 SDM" },
                                { 2275, "smc PENTAX-DA* 60-250mm F4 [IF] SDM" },
                                { 2280, "smc PENTAX-DA 17-70mm F4 AL [IF] SDM" },
                                { 2282, "smc PENTAX-DA* 300mm F4 ED [IF] SDM" },
                                { 2283, "smc PENTAX-DA* 200mm F2.8 ED [IF] SDM" },
                                { 2289, "smc PENTAX-DA* 50-135mm F2.8 ED [IF] SDM" },
                                { 2290, "smc PENTAX-DA* 16-50mm F2.8 ED AL [IF] SDM" },
                                { 2303, "Sigma Lens (8 255)" },
                                { 2304, "645 Manual Lens" },
                                { 2307, "HD PENTAX-FA 43mm F1.9 Limited" },
                                { 2328, "HD PENTAX-FA 77mm F1.8 Limited" },
                                { 2343, "HD PENTAX-FA 31mm F1.8 AL Limited" },
                                { 2551, "HD PENTAX-DA FISH-EYE 10-17mm F3.5-4.5 ED [IF]" },
                                { 2560, "645 A Series Lens" },
                                { 2817, "smc PENTAX-FA 645 75mm F2.8" },
                                { 2818, "smc PENTAX-FA 645 45mm F2.8" },
                                { 2819, "smc PENTAX-FA* 645 300mm F4 ED [IF]" },
                                { 2820, "smc PENTAX-FA 645 45-85mm F4.5" },
                                { 2821, "smc PENTAX-FA 645 400mm F5.6 ED [IF]" },
                                { 2823, "smc PENTAX-FA 645 Macro 120mm F4" },
                                { 2824, "smc PENTAX-FA 645 80-160mm F4.5" },
                                { 2825, "smc PENTAX-FA 645 200mm F4 [IF]" },
                                { 2826, "smc PENTAX-FA 645 150mm F2.8 [IF]" },
                                { 2827, "smc PENTAX-FA 645 35mm F3.5 AL [IF]" },
                                { 2828, "smc PENTAX-FA 645 300mm F5.6 ED [IF]" },
                                { 2830, "smc PENTAX-FA 645 55-110mm F5.6" },
                                { 2832, "smc PENTAX-FA 645 33-55mm F4.5 AL" },
                                { 2833, "smc PENTAX-FA 645 150-300mm F5.6 ED [IF]" },
                                { 2837, "HD PENTAX-D FA 645 35mm F3.5 AL [IF]" },
                                { 3346, "smc PENTAX-D FA 645 55mm F2.8 AL [IF] SDM AW" },
                                { 3347, "smc PENTAX-D FA 645 25mm F4 AL [IF] SDM AW" },
                                { 3348, "HD PENTAX-D FA 645 90mm F2.8 ED AW SR" },
                                { 3581, "HD PENTAX-DA 645 28-45mm F4.5 ED AW SR" },
                                { 3582, "smc PENTAX-DA 645 25mm F4 AL [IF] SDM AW" },
                                { 5376, "Pentax Q Manual Lens" },
                                { 5377, "01 Standard Prime 8.5mm F1.9" },
                                { 5378, "02 Standard Zoom 5-15mm F2.8-4.5" },
                                { 5382, "06 Telephoto Zoom 15-45mm F2.8" },
                                { 5383, "07 Mount Shield 11.5mm F9" },
                                { 5384, "08 Wide Zoom 3.8-5.9mm F3.7-4" },
                                { 5609, "Adapter Q for K-mount Lens" },
                                { 5635, "03 Fish-eye 3.2mm F5.6" },
                                { 5636, "04 Toy Lens Wide 6.3mm F7.1" },
                                { 5637, "05 Toy Lens Telephoto 18mm F8" },
                                { 7937, "GR Lens" }
                            };
        }
    }
}
