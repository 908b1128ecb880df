/*
 * Turns EXIF maker-note tags of the OnePlus group into display text. labelToString maps a tag's
 * numeric id to a label, and valueToString maps the tag's integer value at a given index through a
 * per-tag value table. Tags from other groups or with unlisted ids yield null.
 */
using System.Collections.Generic;
using Rendering.Platform;

namespace Tools.Metadata
{
    public static class MetaOnePlus
    {
        /// <summary>
        /// Keyed by tag id, and checked only after the group test passes.
        /// </summary>
        static Dictionary<int, string> kLabelsOnePlus = new Dictionary<int, string>
        {
            { 0x0001, "OnePlus (0x0001)" },
        };

        static Dictionary<int, Dictionary<int, string>> kValuesOnePlus = new Dictionary<int, Dictionary<int, string>>
        {
        };

        //==========================================================================
        public static string labelToString(MyExifTag theTag)
        {
            if (theTag.owner.exifGroup == MyExifGroup.MakerOnePlus)
            {
                // Testing the key first avoids the KeyNotFoundException the indexer throws for
                // absent ids.
                if (kLabelsOnePlus.ContainsKey(theTag.exifTag))
                {
                    return kLabelsOnePlus[theTag.exifTag];
                }

            }
            return null;
        }

        //==========================================================================
        public static string valueToString(MyExifTag theTag, int index)
        {
            if (theTag.owner.exifGroup != MyExifGroup.MakerOnePlus)
                return null;

            if (kValuesOnePlus.ContainsKey(theTag.exifTag))
            {
                // The value is read only for tags that have a value table.
                var val = theTag.getValueAsInt32(index);
                if (kValuesOnePlus[theTag.exifTag].ContainsKey(val))
                {
                    return kValuesOnePlus[theTag.exifTag][val];
                }
                // A value missing from the tag's table still shows its number, so 7 becomes "7
                // <unknown>".
                return val.ToString() + " <unknown>";
            }
            return null;
        }

        //==========================================================================
        public static string customDescription(MyExifTag theTag)
        {
            var group = theTag.owner.exifGroup;

            return null;
        }

    }
}
