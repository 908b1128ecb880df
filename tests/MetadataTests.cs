/*
 * Builds Exif data by hand and wraps it in the APP1 segment of a JPEG that Magick made, then
 * checks the text the EXIF, XMP and IPTC describers produce from it. The hand-made data is a
 * little-endian TIFF header, IFD0 with make and model, and an Exif IFD whose only entry is a maker
 * note. Ifd lays out one directory at a known absolute offset, and Tiff chains IFD0 to the Exif
 * IFD. Tiff hands the maker note's final offset to a callback, so a note can carry offsets of its
 * own. Other tests let Magick write XMP, IPTC and Exif profiles, or push hand-made byte strings
 * through extractMetadata. Tests that write a temp file delete it in a finally block.
 */
using System;
using System.IO;
using System.Text;
using Claunia.PropertyList;
using ImageMagick;
using Rendering.Platform;
using Tools.Metadata;
using Xunit;

namespace Gallery.Tests
{
    public class MetadataTests
    {
        // One little-endian IFD that starts at offset 'start'; values longer than 4 bytes follow it.
        static byte[] Ifd(int start, params (int tag, int type, int count, byte[] data)[] entries)
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            var extra = new MemoryStream();
            // Values longer than four bytes go after the entry count (2 bytes), the 12-byte
            // entries and the 4-byte next-IFD offset; with start 8 and three entries they begin at
            // 8 + 2 + 36 + 4 = 50.
            int dataPos = start + 2 + 12 * entries.Length + 4;
            w.Write((ushort)entries.Length);
            foreach (var e in entries)
            {
                // Each entry is tag, type, count and then four bytes that hold either the value
                // itself or an absolute offset to it.
                w.Write((ushort)e.tag); w.Write((ushort)e.type); w.Write(e.count);
                // Short values are padded with zeros up to the four-byte slot, so every entry
                // stays 12 bytes.
                if (e.data.Length <= 4) { w.Write(e.data); w.Write(new byte[4 - e.data.Length]); }
                else
                {
                    // The offset counts from the same origin as start, so the reader finds the
                    // data wherever the directory is placed.
                    w.Write(dataPos + (int)extra.Length);
                    extra.Write(e.data, 0, e.data.Length);
                    // An odd-length value gets one pad byte, so the next value starts on an even
                    // offset.
                    if (extra.Length % 2 == 1) extra.WriteByte(0);
                }
            }
            // A next-IFD offset of zero ends the chain after this directory.
            w.Write(0);
            w.Write(extra.ToArray());
            return ms.ToArray();
        }

        /// <summary>
        /// Type 2 is ASCII; the count includes the added terminating NUL, so "Canon" has a count of
        /// 6.
        /// </summary>
        static (int, int, int, byte[]) Ascii(int tag, string s) { var b = Encoding.ASCII.GetBytes(s + "\0"); return (tag, 2, b.Length, b); }

        /// <summary>
        /// Buffer.BlockCopy copies the array's memory bytes, so the shorts come out in the host's
        /// byte order.
        /// </summary>
        static byte[] Shorts(params ushort[] v) { var b = new byte[v.Length * 2]; Buffer.BlockCopy(v, 0, b, 0, b.Length); return b; }

        // TIFF block: IFD0 with make and model, then an Exif IFD holding the maker note built by makerAt(its offset).
        static byte[] Tiff(string make, string model, Func<int, byte[]> makerAt)
        {
            // The first pass uses a dummy Exif offset only to learn IFD0's length; the pointer is
            // four bytes inline, so its value does not change that length.
            byte[] ifd0 = Ifd(8, Ascii(0x010F, make), Ascii(0x0110, model), (0x8769, 4, 1, BitConverter.GetBytes(0)));
            int exifAt = 8 + ifd0.Length;
            // IFD0 is rebuilt with the real offset, which sits right after IFD0 (header 8 bytes
            // plus IFD0's length).
            ifd0 = Ifd(8, Ascii(0x010F, make), Ascii(0x0110, model), (0x8769, 4, 1, BitConverter.GetBytes(exifAt)));
            // The Exif IFD has a single entry, so its first out-of-line value, the maker note,
            // starts after 2 + 12 + 4 bytes. This holds only if the note is longer than four
            // bytes; a shorter one would be stored inline.
            int makerNoteAt = exifAt + 2 + 12 + 4;
            byte[] maker = makerAt(makerNoteAt);
            // Type 7 stores the maker note as raw bytes of the given count.
            byte[] exif = Ifd(exifAt, (0x927C, 7, maker.Length, maker));
            var ms = new MemoryStream();
            // The header announces little-endian byte order and puts IFD0 at offset 8, which
            // matches the start passed to Ifd.
            ms.Write(new byte[] { 0x49, 0x49, 0x2A, 0, 8, 0, 0, 0 }, 0, 8);
            ms.Write(ifd0, 0, ifd0.Length);
            ms.Write(exif, 0, exif.Length);
            return ms.ToArray();
        }

        // A small JPEG from Magick with an APP1 Exif segment holding the given TIFF block.
        static string JpegWithExif(byte[] tiff)
        {
            byte[] jpg;
            using (var img = new MagickImage(MagickColors.Red, 8, 8)) jpg = img.ToByteArray(MagickFormat.Jpeg);
            string path = Path.Combine(Path.GetTempPath(), "meta-" + Guid.NewGuid().ToString("N") + ".jpg");
            using (var fs = File.Create(path))
            {
                // Only the two-byte start-of-image marker is copied before the new segment, so
                // APP1 is the first segment in the file.
                fs.Write(jpg, 0, 2);
                // A JPEG segment length counts its own two bytes, the six-byte "Exif\0\0" prefix
                // and the TIFF block, and is written high byte first; the whole must fit in 16
                // bits.
                int len = 2 + 6 + tiff.Length;
                fs.Write(new byte[] { 0xFF, 0xE1, (byte)(len >> 8), (byte)len }, 0, 4);
                fs.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
                fs.Write(tiff, 0, tiff.Length);
                // The rest of Magick's JPEG follows unchanged, including any segments of its own.
                fs.Write(jpg, 2, jpg.Length - 2);
            }
            return path;
        }

        static string DescribeExif(string path)
        {
            var exifData = new MyExifData();
            // Only the first extract flag is set here; the XMP and IPTC test sets the other two.
            using (var fs = File.OpenRead(path)) exifData.extractMetadata(fs, true, false, false);
            var dest = new MyString();
            Assert.True(MetaEXIF.descriptionEXIF(exifData, dest, MetaEXIF.kFlagAll, "", "", ""));
            // The description is built up in dest and has to be flushed before theString is read.
            dest.builderFlush();
            return dest.theString;
        }

        [Fact]
        public void CanonMakerNoteIsDecoded()
        {
            // Camera settings entry 1 (macro mode) = 1 means "Macro" to the Canon descriptor.
            string path = JpegWithExif(Tiff("Canon", "Canon EOS Test", at => Ifd(at,
                (0x0001, 3, 5, Shorts(10, 1, 0, 0, 0)),
                Ascii(0x0006, "IMG:TEST JPEG"))));
            try
            {
                string text = DescribeExif(path);
                // The camera settings value comes out as a named mode, and the ASCII entry's text
                // appears in the description too.
                Assert.Contains("Macro Mode: Macro", text);
                Assert.Contains("IMG:TEST JPEG", text);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void AppleMakerNotePlistIsDecoded()
        {
            var dict = new NSDictionary();
            dict.Add("flags", 3);
            dict.Add("value", 4242);
            byte[] plist = BinaryPropertyListWriter.WriteToArray(dict);
            // Apple maker notes: "Apple iOS\0", version 1, byte order, then an IFD whose offsets
            // count from the maker note start.
            string path = JpegWithExif(Tiff("Apple", "iPhone Test", at =>
            {
                var ms = new MemoryStream();
                ms.Write(Encoding.ASCII.GetBytes("Apple iOS\0\0\u0001II"), 0, 14);
                // The IFD comes after the 14-byte header and its offsets count from the start of
                // the maker note, so it is laid out as if it began at 14.
                byte[] ifd = Ifd(14, (0x0003, 7, plist.Length, plist));
                ms.Write(ifd, 0, ifd.Length);
                return ms.ToArray();
            }));
            try
            {
                string text = DescribeExif(path);
                // flags 3 has two bits set, and the expected text joins their two names with " |
                // ".
                Assert.Contains("flags = Valid | Has been rounded", text);
                Assert.Contains("value = 4242", text);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void XmpAndIptcBlocksAreDescribed()
        {
            string path = Path.Combine(Path.GetTempPath(), "meta-" + Guid.NewGuid().ToString("N") + ".jpg");
            string xmp = "<?xpacket begin='\uFEFF' id='W5M0MpCehiHzreSzNTczkc9d'?>" +
                "<x:xmpmeta xmlns:x='adobe:ns:meta/'><rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#'>" +
                "<rdf:Description rdf:about='' xmlns:xmp='http://ns.adobe.com/xap/1.0/'><xmp:CreatorTool>Harbour Tool</xmp:CreatorTool></rdf:Description>" +
                "</rdf:RDF></x:xmpmeta><?xpacket end='w'?>";
            using (var img = new MagickImage(MagickColors.Blue, 8, 8))
            {
                // Magick writes the XMP packet and the IPTC City value as profiles of the saved
                // JPEG.
                img.SetProfile(new XmpProfile(Encoding.UTF8.GetBytes(xmp)));
                var iptc = new IptcProfile();
                iptc.SetValue(IptcTag.City, "Bergen");
                img.SetProfile(iptc);
                img.Write(path, MagickFormat.Jpeg);
            }
            try
            {
                var exifData = new MyExifData();
                // The EXIF flag is off and the other two are on, so only the XMP and IPTC blocks
                // are looked for.
                using (var fs = File.OpenRead(path)) exifData.extractMetadata(fs, false, true, true);
                var dest = new MyString();
                Assert.True(MetaXMP.descriptionXMP(exifData, dest, "", "", ""));
                dest.builderFlush();
                Assert.Contains("xmp:CreatorTool", dest.theString);
                Assert.Contains("Harbour Tool", dest.theString);
                // A fresh MyString keeps the XMP text out of the IPTC check.
                dest = new MyString();
                Assert.True(MetaIPTC.descriptionIPTC(exifData, dest, "", "", ""));
                dest.builderFlush();
                Assert.Contains("Bergen", dest.theString);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void MagickExifBlockIsRead()
        {
            string path = Path.Combine(Path.GetTempPath(), "meta-" + Guid.NewGuid().ToString("N") + ".jpg");
            using (var img = new MagickImage(MagickColors.Green, 8, 8))
            {
                var profile = new ExifProfile();
                profile.SetValue(ExifTag.Make, "Canon");
                profile.SetValue(ExifTag.Model, "Canon EOS Test");
                img.SetProfile(profile);
                img.Write(path, MagickFormat.Jpeg);
            }
            try
            {
                var magick = new MyMagick();
                Assert.True(magick.loadFile(path));
                var exifData = new MyExifData();
                // The Exif block is read from the Magick-loaded file rather than parsed from the
                // file stream; tag 0x0110 is Model.
                magick.getMetadataEXIF(exifData);
                MyExifTag model = exifData.findTag(0x0110);
                Assert.NotNull(model);
                Assert.Equal("Canon EOS Test", model.getValueString());
                magick.dispose();
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void MakerTagOutsideItsGroupGetsNoCanonText()
        {
            // A Canon tag number read in an Apple maker note is not Canon's.
            string path = JpegWithExif(Tiff("Apple", "iPhone Test", at =>
            {
                var ms = new MemoryStream();
                ms.Write(Encoding.ASCII.GetBytes("Apple iOS\0\0\u0001II"), 0, 14);
                byte[] ifd = Ifd(14, (0x0001, 3, 5, Shorts(10, 1, 0, 0, 0)));
                ms.Write(ifd, 0, ifd.Length);
                return ms.ToArray();
            }));
            try
            {
                // These are the same tag number and values that give "Macro Mode: Macro" in a
                // Canon note, but here they sit inside an Apple note.
                Assert.DoesNotContain("Macro Mode", DescribeExif(path));
            }
            finally { File.Delete(path); }
        }

        // A JPEG's APP13 IPTC block ("Photoshop 3.0", one 8BIM resource holding City = Bergen)
        // behind its segment length, whose low byte lenLow is the byte before the header
        static string app13(char lenLow) => "\u00FF\u00ED\0" + lenLow + "Photoshop 3.0\08BIM\u0004\u0004\0\0\0\0\0\u000B\u001C\u0002\u005A\0\u0006Bergen";

        static MyExifData extract(string file, bool findEXIF)
        {
            var exifData = new MyExifData();
            // Code page 28591 is ISO-8859-1, which maps each char below 256 to one byte, so the
            // test strings become exactly the bytes written in them.
            exifData.extractMetadata(new MemoryStream(Encoding.GetEncoding(28591).GetBytes(file)), findEXIF, true, true);
            return exifData;
        }

        // No EXIF: the EXIF pass reads on to the end, and the XMP and IPTC search starts over
        [Fact]
        public void XmpAndIptcAreFoundInAFileWithoutExif()
        {
            // The APP1 segment holds an XMP packet and no Exif block, and the APP13 IPTC block
            // follows it; both must be found after the EXIF search fails.
            MyExifData exifData = extract("\u00FF\u00D8\u00FF\u00E1\0\u0040<?xpacket begin='' id='W5M0MpCehiHzreSzNTczkc9d'?><x/><?xpacket end='w'?>" + app13('\u0030'), true);
            Assert.NotNull(exifData.xmpStringXML);
            Assert.NotNull(exifData.iptcBytes);
        }

        [Fact]
        public void IptcIsFoundWhenTheSegmentLengthEndsInP()
        {
            // With 'P' as the length's low byte, the header begins right after another 'P', so a
            // search for the header has to recover after a partial match. Eleven is the resource
            // size app13 declares and the number of bytes that follow it.
            Assert.Equal(11, extract(app13('P'), false).iptcBytes?.Length);
        }
    }
}
