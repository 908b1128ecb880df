using System.Collections.Generic;
using Rendering.Platform;

namespace Tools.Metadata
{
    /// <summary>
    /// Lookup tables for the Kodak IFD that TIFF tag 0x8290 points to (DCR and KDC raw files). It
    /// is not a maker note, but it is shown under the maker group; every method returns null for
    /// tags outside that group so callers can try another source.
    /// </summary>
    public static class MetaKodak
    {
        static Dictionary<int, string> kLabelsKodak = new Dictionary<int, string>
        {
            { 0x0003, "Exposure Value" },
            { 0x03E9, "Original File Name" },
            { 0x03EB, "Sensor Left Border" },
            { 0x03EC, "Sensor Top Border" },
            { 0x03ED, "Sensor Image Width" },
            { 0x03EE, "Sensor Image Height" },
            { 0x03F1, "Textual Info" },
            { 0x03FC, "White Balance" },
            { 0x03FD, "Processing" },
            { 0x0401, "Time" },
            { 0x0414, "NCD File Info" },
            { 0x0846, "Color Temperature" },
            { 0x0852, "WB RGB Mul 0" },
            { 0x0853, "WB RGB Mul 1" },
            { 0x0854, "WB RGB Mul 2" },
            { 0x0855, "WB RGB Mul 3" },
            { 0x085C, "WB RGB Coeffs 0" },
            { 0x085D, "WB RGB Coeffs 1" },
            { 0x085E, "WB RGB Coeffs 2" },
            { 0x085F, "WB RGB Coeffs 3" },
            { 0x0CE5, "Firmware Version" },
            { 0x1391, "Tone Curve File Name" },
            { 0x1784, "ISO" },
        };

        //==========================================================================
        public static string labelToString(MyExifTag theTag)
        {
            if (theTag.owner.exifGroup == MyExifGroup.MakerKodak && kLabelsKodak.ContainsKey(theTag.exifTag))
                return kLabelsKodak[theTag.exifTag];
            return null;
        }

        //==========================================================================
        public static string valueToString(MyExifTag theTag, int index)
        {
            // No coded values are known, so values keep the caller's plain formatting.
            return null;
        }

        //==========================================================================
        public static string customDescription(MyExifTag theTag)
        {
            return null;
        }
    }
}
