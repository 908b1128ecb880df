using System.IO;
using System.Text;
using Rendering.Platform;
using Rendering.Tools;

namespace Tools.Metadata
{
    /// <summary>
    /// Readable text of a file's XMP packet, laid out like the IPTC section.
    /// </summary>
    public static class MetaXMP
    {
        /// <summary>
        /// Parses the XMP string into a tag tree and appends it in XMP style, which splits each
        /// "prefix:name" label into heading and label. Returns false when there is no XMP or it
        /// held no tags.
        /// </summary>
        public static bool descriptionXMP(MyExifData exifData, MyString dataFile, string styleTagNormal, string styleTagLabel, string styleTagHeading)
        {
            if (!exifData.hasXMP())
                return false;

            ToolData tagData = new ToolData();
            using (StreamReader reader = new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(exifData.xmpStringXML))))
                tagData.parseXML(reader, ToolData.ToolDataParse.ParseHTMLCodes);
            bool haveData = (0 != tagData.getSubNum());

            if (haveData)
                tagData.createReadableText(dataFile, styleTagNormal, styleTagLabel, styleTagHeading, 0, ToolData.ToolDataStyle.XMP);

            tagData.dispose();
            return haveData;
        }
    }
}
