using MetadataExtractor;
using MetadataExtractor.Formats.Exif.Makernotes;
using Rendering.Platform;

namespace Tools.Metadata
{
    /// <summary>
    /// Canon maker-note tags. Names and decoded values come from MetadataExtractor's Canon
    /// directory and descriptor; every method returns null for tags outside the group.
    /// </summary>
    public static class MetaCanon
    {
        static CanonMakernoteDirectory kNamesCanon = new CanonMakernoteDirectory();

        /// <summary>
        /// Arrays of shorts that the Canon directory splits into one sub-tag per entry: camera
        /// settings, focal length, shot info, panorama and AF info.
        /// </summary>
        static int[] kArraysCanon = { 0x0001, 0x0002, 0x0004, 0x0005, 0x0012 };

        static bool isArray(MyExifTag theTag)
        {
            return System.Array.IndexOf(kArraysCanon, theTag.exifTag) >= 0 && theTag.bytesPerComponent == 2;
        }

        /// <summary>
        /// A Canon directory holding the tag's values: an array tag as its sub-tags, text as a
        /// string, a single number as an int. Anything else gives null.
        /// </summary>
        static CanonMakernoteDirectory toDirectory(MyExifTag theTag)
        {
            var directory = new CanonMakernoteDirectory();
            if (isArray(theTag))
            {
                var values = new ushort[theTag.numComponents];
                for (int i = 0; i < values.Length; i++)
                    values[i] = (ushort)theTag.getValueUShort(i);
                directory.Set(theTag.exifTag, values);
            }
            else if (theTag.dataFormat == MyExifType.ascii)
                directory.Set(theTag.exifTag, theTag.getValueString());
            else if (theTag.numComponents == 1)
                directory.Set(theTag.exifTag, theTag.getValueAsInt32(0));
            else
                return null;
            return directory;
        }

        //==========================================================================
        public static string labelToString(MyExifTag theTag)
        {
            if (theTag.owner.exifGroup == MyExifGroup.MakerCanon && kNamesCanon.HasTagName(theTag.exifTag))
                return kNamesCanon.GetTagName(theTag.exifTag);
            return null;
        }

        //==========================================================================
        public static string valueToString(MyExifTag theTag, int index)
        {
            if (theTag.owner.exifGroup != MyExifGroup.MakerCanon || index != 0 || isArray(theTag))
                return null;

            // Only a value the Canon descriptor decodes differently from plain formatting is
            // returned; the rest is left to the caller.
            var directory = toDirectory(theTag);
            if (directory == null)
                return null;
            string value = new CanonMakernoteDescriptor(directory).GetDescription(theTag.exifTag);
            if (value == new TagDescriptor<CanonMakernoteDirectory>(directory).GetDescription(theTag.exifTag))
                return null;
            return value;
        }

        //==========================================================================
        /// <summary>
        /// Array tags return the placeholder "&lt;metadata&gt;"; their entries are written by the
        /// overload below.
        /// </summary>
        public static string customDescription(MyExifTag theTag)
        {
            if (theTag.owner.exifGroup != MyExifGroup.MakerCanon)
                return null;
            return isArray(theTag) ? "<metadata>" : null;
        }

        /// <summary>
        /// Appends the entries of an array tag: a heading, a blank line, then one line per
        /// entry. Flag 0x100 lists named entries, 0x200 unnamed ones. Other tags append nothing.
        /// </summary>
        public static void customDescription(MyExifTag theTag, MyString dataFile, int flags, string styleTagNormal, string styleTagLabel, string styleTagHeading)
        {
            if (theTag.owner.exifGroup != MyExifGroup.MakerCanon || !isArray(theTag))
                return;
            bool doLabels = (flags & 0x100) != 0;
            bool doUnknown = (flags & 0x200) != 0;
            dataFile.appendNewLine();
            dataFile.appendString(styleTagHeading + labelToString(theTag) + styleTagNormal);
            dataFile.appendNewLine();
            dataFile.appendNewLine();
            string text = "";
            foreach (Tag tag in toDirectory(theTag).Tags)
            {
                if (tag.HasName ? doLabels : doUnknown)
                    text += styleTagLabel + tag.Name + ":" + styleTagNormal + " " + tag.Description + "\n";
            }
            dataFile.appendString(text);
        }
    }
}
