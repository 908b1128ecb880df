/*
 * Unit tests of the gallery's own GIF and TGA decoders, bitmap rotation, tagged text format,
 * preferences, trash and file-name sorting, each test building its input in memory. tempFile puts
 * every file in a fresh GUID-named folder, so two tests, or two calls in one test, can use the
 * same file name without clashing. loadFile reads that file into the MyFile the decoders take.
 * pixel then picks three channel bytes from a decoded bitmap by stride and channel count.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Platform.Properties;
using Rendering.Core;
using Rendering.FileIO;
using Rendering.Platform;
using Tools.Platform;
using Xunit;

namespace Gallery.Tests
{
    public class RenderingTests
    {
        static string tempFile(string name, byte[] bytes)
        {
            string dir = Path.Combine(Path.GetTempPath(), "render-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        static MyFile loadFile(string path)
        {
            MyFile file = new MyFile(null, path);
            file.loadBinaryFromFile();
            return file;
        }

        static byte[] pixel(CoreBitmap bmp, int x, int y)
        {
            // For example, a stride of 8 and 4 channels put pixel (1, 1) at byte 1*8 + 1*4 = 12.
            int p = y * bmp.stride + x * bmp.numChannels;
            return new[] { bmp.pixelData[p], bmp.pixelData[p + 1], bmp.pixelData[p + 2] };
        }

        [Fact]
        public void GifDecodesSizeAndPixels()
        {
            // 2x2 GIF89a, palette red, green, blue, white; LZW codes (3 bits) clear,0,clear,1,clear,2,clear,3,end.
            byte[] gif = {
                (byte)'G', (byte)'I', (byte)'F', (byte)'8', (byte)'9', (byte)'a', 2, 0, 2, 0, 0x91, 0, 0,
                255, 0, 0, 0, 255, 0, 0, 0, 255, 255, 255, 255,
                0x2C, 0, 0, 0, 0, 2, 0, 2, 0, 0,
                2, 4, 0x04, 0x43, 0x71, 0x05, 0, 0x3B };
            ImportGif reader = new ImportGif();
            CoreBitmap bmp = new CoreBitmap(CoreBitmap.kRGBA);
            // prepFile must run first to read the header into the bitmap; goToNextFrame then
            // decodes the first frame's pixels.
            reader.prepFile(loadFile(tempFile("a.gif", gif)), bmp);
            reader.goToNextFrame();

            Assert.Equal(1, reader.numFrames);
            Assert.Equal(2, bmp.width);
            Assert.Equal(2, bmp.height);
            Assert.Equal(new byte[] { 255, 0, 0 }, pixel(bmp, 0, 0));
            Assert.Equal(new byte[] { 0, 255, 0 }, pixel(bmp, 1, 0));
            Assert.Equal(new byte[] { 0, 0, 255 }, pixel(bmp, 0, 1));
            Assert.Equal(new byte[] { 255, 255, 255 }, pixel(bmp, 1, 1));
            Assert.Equal(0, reader.getCurrentFrame());

            // Read again into the same bitmap, which now has its pixel buffer: the palette still applies.
            Array.Clear(bmp.pixelData, 0, bmp.pixelData.Length);
            reader = new ImportGif();
            reader.prepFile(loadFile(tempFile("b.gif", gif)), bmp);
            reader.goToNextFrame();
            Assert.Equal(new byte[] { 0, 0, 255 }, pixel(bmp, 0, 1));
        }

        [Fact]
        public void Rotate180TurnsEveryRowOfAnOddHeight()
        {
            // 2x3, one channel: rows (1,2), (3,4), (5,6) become (6,5), (4,3), (2,1).
            CoreBitmap bmp = new CoreBitmap(CoreBitmap.kRGBA);
            // Stride equals width times channels, with no padding, so a 180-degree turn is just
            // the whole buffer reversed.
            bmp.width = 2; bmp.height = 3; bmp.numChannels = 1; bmp.stride = 2;
            bmp.pixelData = new byte[] { 1, 2, 3, 4, 5, 6 };
            bmp.rotate180();
            Assert.Equal(new byte[] { 6, 5, 4, 3, 2, 1 }, bmp.pixelData);
        }

        /// <summary>
        /// Width and height go only into the low byte of their fields, so this header serves sizes
        /// under 256; every byte not set stays zero.
        /// </summary>
        static byte[] tgaHeader(int type, int width, int height, int bits, int descriptor)
        {
            byte[] h = new byte[18];
            h[2] = (byte)type; h[12] = (byte)width; h[14] = (byte)height; h[16] = (byte)bits; h[17] = (byte)descriptor;
            return h;
        }

        /// <summary>
        /// With params, a test can list pixel bytes inline after the header.
        /// </summary>
        static byte[] concat(byte[] a, params byte[] b)
        {
            byte[] r = new byte[a.Length + b.Length];
            a.CopyTo(r, 0); b.CopyTo(r, a.Length);
            return r;
        }

        [Fact]
        public void TgaDecodesBottomUpRowsIntoTopDownBitmap()
        {
            // 2x2, 24-bit BGR, origin lower left: the first row in the file is the bottom one.
            byte[] tga = concat(tgaHeader(2, 2, 2, 24, 0),
                0, 0, 255,  0, 255, 0,        // bottom: red, green
                255, 0, 0,  255, 255, 255);   // top: blue, white
            CoreBitmap bmp = new CoreBitmap(CoreBitmap.kRGBA);
            ImportTga.read(loadFile(tempFile("a.tga", tga)), bmp);

            Assert.Equal(2, bmp.width);
            Assert.Equal(2, bmp.height);
            // The file's last row (blue, white) becomes row 0, and each BGR triple comes out in
            // RGB order: file bytes 255, 0, 0 read back as 0, 0, 255.
            Assert.Equal(new byte[] { 0, 0, 255 }, pixel(bmp, 0, 0));
            Assert.Equal(new byte[] { 255, 255, 255 }, pixel(bmp, 1, 0));
            Assert.Equal(new byte[] { 255, 0, 0 }, pixel(bmp, 0, 1));
            Assert.Equal(new byte[] { 0, 255, 0 }, pixel(bmp, 1, 1));
        }

        [Fact]
        public void TgaRunLengthPacketsExpand()
        {
            // 3x1, 32-bit, top-left origin: a run of two half-transparent red pixels, then one raw blue.
            byte[] tga = concat(tgaHeader(10, 3, 1, 32, 0x20),
                0x81, 0, 0, 255, 128,
                0x00, 255, 0, 0, 255);
            CoreBitmap bmp = new CoreBitmap(CoreBitmap.kRGBA);
            ImportTga.read(loadFile(tempFile("b.tga", tga)), bmp);

            Assert.Equal(3, bmp.width);
            Assert.True(bmp.alphaIsUsed);
            // Each BGRA pixel is stored as RGBA: 0, 0, 255, 128 becomes 255, 0, 0, 128, repeated
            // for the run.
            Assert.Equal(new byte[] { 255, 0, 0, 128, 255, 0, 0, 128, 0, 0, 255, 255 }, bmp.pixelData);
        }

        [Fact]
        public void TgaTruncatedDataGivesEmptyBitmap()
        {
            // A 4x4 picture at 24 bits needs 48 pixel bytes, but only 3 follow; the reader is
            // expected to leave no pixels and a width of 0 rather than a partial picture.
            byte[] tga = concat(tgaHeader(2, 4, 4, 24, 0), 1, 2, 3);
            CoreBitmap bmp = new CoreBitmap(CoreBitmap.kRGBA);
            ImportTga.read(loadFile(tempFile("c.tga", tga)), bmp);

            Assert.Null(bmp.pixelData);
            Assert.Equal(0, bmp.width);
        }

        [Fact]
        public void FileReaderReadsBackWhatFileWriterWrote()
        {
            // The thread's culture is restored in finally, so later tests on this thread keep
            // their own.
            CultureInfo saved = Thread.CurrentThread.CurrentCulture;
            // A comma-decimal culture: the file format must stay invariant.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                MyString text = new MyString("");
                FileWriter writer = new FileWriter(text);
                writer.writeTagWithBool(FileReader.tagToInt("bo"), true, ' ');
                writer.writeTagWithInt(FileReader.tagToInt("in"), -1234567, ' ');
                writer.writeTagWithDouble(FileReader.tagToInt("do"), 2.5, ' ', 3);
                writer.writeTagWithMyString(FileReader.tagToInt("st"), new MyString("say \"hi\""), ' ');
                writer.writeTagWithIntArray(FileReader.tagToInt("ar"), new[] { 7, -8, 9 }, 3, ' ');

                // The reader walks the same text the writer filled, so the reads must come in
                // write order, each after readNextTag.
                FileReader reader = new FileReader(text);
                Assert.True(reader.readNextTag());
                Assert.Equal("bo", reader.readTagString);
                Assert.True(reader.readDataAsBool(false));
                Assert.True(reader.readNextTag());
                Assert.Equal(-1234567, reader.readDataAsInt(0));
                Assert.True(reader.readNextTag());
                // Under de-DE, 2.5 would be formatted as "2,5", so reading back exactly 2.5 shows
                // the number was written and parsed the same way in every culture.
                Assert.Equal(2.5, reader.readDataAsDouble(0));
                Assert.True(reader.readNextTag());
                MyString said = new MyString("");
                Assert.True(reader.readDataAsMyString(said));
                Assert.Equal("say \"hi\"", said.theString);
                Assert.True(reader.readNextTag());
                int[] values = new int[5];
                // The buffer holds 5 but only 3 values are read; the rest stay at their initial 0.
                Assert.Equal(3, reader.readDataAsIntArray(values, 5));
                Assert.Equal(new[] { 7, -8, 9, 0, 0 }, values);
                Assert.False(reader.readNextTag());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }

        [Fact]
        public void PreferencesAreSavedInTheUserSettings()
        {
            MyPrefs.classInit();
            Assert.False(MyPrefs.disableWrite);
            MyPrefs.writeInt("renderTestValue", 42);
            // flush writes the value out, so a new Settings instance can find it.
            MyPrefs.flush();
            try
            {
                // A new Settings instance reads what was saved.
                var stored = new Settings().Values;
                // Values holds each key followed by its value; the key is stored with a "~" in
                // front.
                int i = stored.IndexOf("~renderTestValue");
                Assert.True(i >= 0);
                Assert.Equal("42", stored[i + 1]);
                Assert.Equal(42, MyPrefs.readInt("renderTestValue", 0));
            }
            finally
            {
                MyPrefs.deletePref("renderTestValue", true);
            }
        }

        [Fact]
        public void FileDeleteMovesFileToFreedesktopTrash()
        {
            string dataHome = Path.Combine(Path.GetTempPath(), "render-trash-" + Guid.NewGuid().ToString("N"));
            string saved = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Pointing XDG_DATA_HOME at a temp folder puts the trash there instead of in the
            // user's own; the old value is restored in finally.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            try
            {
                string first = tempFile("photo 1.jpg", new byte[] { 1, 2, 3 });
                // The same name in a second GUID folder makes the trash hold two files of one
                // name.
                string second = tempFile("photo 1.jpg", new byte[] { 4 });

                // As the playlist calls it: its folder from getPathName, then the file name.
                Assert.True(MyFile.fileDelete(MyFile.getPathName(first), "photo 1.jpg", true));
                // A null folder with a full path is the other way to name the file.
                Assert.True(MyFile.fileDelete(null, second, true));

                Assert.False(File.Exists(first));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(dataHome, "Trash", "files", "photo 1.jpg")));
                // The same name again gets a number, with its own info file.
                Assert.Equal(new byte[] { 4 }, File.ReadAllBytes(Path.Combine(dataHome, "Trash", "files", "photo 1.1.jpg")));
                string info = File.ReadAllText(Path.Combine(dataHome, "Trash", "info", "photo 1.jpg.trashinfo"));
                Assert.StartsWith("[Trash Info]\n", info);
                // Path holds the original full path with each space written as %20, e.g.
                // ".../photo 1.jpg" becomes ".../photo%201.jpg".
                Assert.Contains("\nPath=" + first.Replace(" ", "%20") + "\n", info);
                Assert.Matches(@"\nDeletionDate=\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\n", info);
                Assert.True(File.Exists(Path.Combine(dataHome, "Trash", "info", "photo 1.1.jpg.trashinfo")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", saved);
            }
        }

        [Fact]
        public void FileNamesSortInNaturalOrder()
        {
            string[] names = { "img10.jpg", "IMG2.jpg", "img1.jpg", "b.jpg", "a20.jpg", "A3.jpg" };
            // Case is ignored and runs of digits compare as numbers: img1 < IMG2 < img10, where
            // plain text order would put img10 before IMG2, and A3 precedes a20 since 3 < 20.
            Array.Sort(names, MyFile.compareStrings);
            Assert.Equal(new[] { "A3.jpg", "a20.jpg", "b.jpg", "img1.jpg", "IMG2.jpg", "img10.jpg" }, names);
        }
    }
}
