/*
 * Checks that each kind of picture file the gallery handles loads or saves to the expected size,
 * frame count or colour, with every picture made on the spot by ImageMagick or System.Drawing.
 * xUnit builds a new PictureTests for each test, so the constructor gives every test its own temp
 * folder and Dispose deletes it with all it holds. Load drives MyBitmap's threaded loader and
 * polls its state, while the MyMagick tests load, convert and save, then read the result back with
 * ImageMagick. The CRC test clears a shared static table before each run so that six threads reach
 * it together. DdsTests runs its GL upload inside AppHost.run.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Threading;
using ImageMagick;
using OpenTK.Graphics.OpenGL;
using Rendering.FileIO;
using Rendering.Platform;
using Xunit;

namespace Gallery.Tests
{
    public class PictureTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so folders of tests running side by
        /// side never share a name.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "pictures-" + Guid.NewGuid().ToString("N"));

        public PictureTests() { Directory.CreateDirectory(dir); }

        /// <summary>
        /// The recursive flag removes the folder together with every picture the test wrote into
        /// it.
        /// </summary>
        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Two 16x12 frames, red then blue, each with the same delay; the caller owns the
        /// collection and both callers dispose it with using.
        /// </summary>
        static MagickImageCollection TwoFrames()
        {
            var frames = new MagickImageCollection();
            frames.Add(new MagickImage(MagickColors.Red, 16, 12));
            frames.Add(new MagickImage(MagickColors.Blue, 16, 12));
            foreach (var f in frames) f.AnimationDelay = 10;
            return frames;
        }

        // Loads through MyBitmap's own loader thread and waits for it to finish.
        MyBitmap Load(string file)
        {
            var bitmap = new MyBitmap();
            bitmap.loadFromFile(dir, file);
            // At most 400 polls of 50 ms, about 20 seconds; the loop ends as soon as the state
            // leaves loading, and a load still running after that fails the next assert.
            for (int i = 0; i < 400 && bitmap.getState() == MyBitmap.bitmapState.loading; i++) Thread.Sleep(50);
            Assert.Equal(MyBitmap.bitmapState.ready, bitmap.getState());
            // Every picture these tests make is 16x12, so the size check is shared here rather
            // than repeated in each test.
            Assert.Equal(16, bitmap.specWidth);
            Assert.Equal(12, bitmap.specHeight);
            return bitmap;
        }

        [Fact]
        public void ApngLoadsWithOwnReader()
        {
            // Magick writes APNG only through its ffmpeg delegate, so the frames are written as
            // truecolour PNGs and joined by the PngImage writer.
            var apng = new PngImage();
            using (var frames = TwoFrames())
                foreach (var f in frames)
                    apng.addFrame(new MemoryStream(f.ToByteArray(MagickFormat.Png24)), 0, 0, 10, 100, PngDisposeOps.none, PngBlendOps.source);
            apng.saveFile(Path.Combine(dir, "a.png"), false);
            // A count of two shows that the PngImage writer kept both frames and MyBitmap's reader
            // found them.
            Assert.Equal(2, Load("a.png").numFrames());
            // Magick's loader takes it as an animation too, as when System.Drawing hands a PNG on.
            var magick = new MyMagick();
            Assert.True(magick.loadFile(Path.Combine(dir, "a.png")), magick.errorText);
            Assert.Equal(2, magick.numFrames());
        }

        [Fact]
        public void CmykPicturesTurnRgbAsFramesOfACreatedAnimation()
        {
            // Each frame, the last too, is turned to sRGB through the CMYK profile as a still would be.
            string[] files = { "c0.jpg", "c1.jpg" };
            // Both files get the same CMYK colour, so the second frame of the animation can be
            // compared against a reference made from the first file.
            foreach (string f in files)
                using (var img = new MagickImage(new MagickColor("cmyk(255,0,0,0)"), 16, 12))
                    img.Write(Path.Combine(dir, f), MagickFormat.Jpeg);
            IMagickColor<byte> expected;
            using (var img = new MagickImage(Path.Combine(dir, "c0.jpg")))
            {
                // The reference goes through the same profile conversion a still picture gets, and
                // its centre pixel (8, 6) is kept for comparison.
                img.TransformColorSpace(ColorProfile.USWebCoatedSWOP, ColorProfile.SRGB);
                expected = img.GetPixels().GetPixel(8, 6).ToColor();
            }
            var magick = new MyMagick();
            Assert.True(magick.loadAsAnimation(dir, files, 1.0, 1000, 10), magick.errorText);
            string gif = Path.Combine(dir, "c.gif");
            Assert.True(magick.saveFile(null, new MyBitmapSave { saveName = gif }), magick.errorText);
            using (var back = new MagickImageCollection(gif))
            {
                // Coalesce composes every GIF frame into a full picture, so the second frame is
                // read as shown, even if the GIF stored only what changed.
                back.Coalesce();
                IMagickColor<byte> shown = back[1].GetPixels().GetPixel(8, 6).ToColor();
                // The summed channel difference may reach 30 to allow for JPEG and GIF palette
                // losses; for example, differences of 10, 10 and 10 pass, but 20, 10 and 1 fail at
                // 31.
                Assert.InRange(Math.Abs(shown.R - expected.R) + Math.Abs(shown.G - expected.G) + Math.Abs(shown.B - expected.B), 0, 30);
            }
        }

        [Fact]
        public void RotatedPhotoIsTurnedOnceWhenSaved()
        {
            // 16x12 pixels whose EXIF says "turn 90 degrees clockwise" (6): shown and saved as 12x16.
            string source = Path.Combine(dir, "turned.jpg"), dest = Path.Combine(dir, "saved.jpg");
            using (var img = new MagickImage(MagickColors.Orange, 16, 12))
            {
                var exif = new ExifProfile();
                // The tag is set both in the EXIF profile and as the image's orientation property
                // before the JPEG is written.
                exif.SetValue(ExifTag.Orientation, (ushort)6);
                img.SetProfile(exif);
                img.Orientation = OrientationType.RightTop;
                img.Write(source, MagickFormat.Jpeg);
            }
            var magick = new MyMagick();
            Assert.True(magick.loadFile(source), magick.errorText);
            Assert.True(magick.platformToMagick(true));
            Assert.True(magick.saveFile(source, new MyBitmapSave { saveName = dest }), magick.errorText);
            using (var back = new MagickImage(dest))
            {
                // AutoOrient applies whatever orientation the saved file still carries. Pixels
                // turned with tag 6 kept would come out 16x12 and fail, while pixels turned once
                // with the tag reset, or left unturned with the tag kept, read back as 12x16.
                back.AutoOrient();
                Assert.Equal(12u, back.Width);
                Assert.Equal(16u, back.Height);
            }
        }

        [Fact]
        public void GifLoadsWithOwnReader()
        {
            using (var frames = TwoFrames()) frames.Write(Path.Combine(dir, "a.gif"), MagickFormat.Gif);
            Assert.Equal(2, Load("a.gif").numFrames());
        }

        [Fact]
        public void TgaLoadsWithOwnReader()
        {
            using (var img = new MagickImage(MagickColors.Green, 16, 12)) img.Write(Path.Combine(dir, "a.tga"), MagickFormat.Tga);
            Load("a.tga");
        }

        [Fact]
        public void JpgLoadsThroughSystemDrawing()
        {
            using (var bmp = new Bitmap(16, 12)) bmp.Save(Path.Combine(dir, "a.jpg"), ImageFormat.Jpeg);
            Load("a.jpg");
        }

        [Fact]
        public void WebpLoadsThroughMagick()
        {
            using (var img = new MagickImage(MagickColors.Yellow, 16, 12)) img.Write(Path.Combine(dir, "a.webp"), MagickFormat.WebP);
            Load("a.webp");
        }

        // The DDS fast path is tried on a file it hands back: an uncompressed 8x8 DDS with 4 mip
        // levels. Its header is read, no texture
        // is made, and the caller falls back to the general loader.
        [Fact]
        public void DdsWithoutS3tcFallsBack()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            // BinaryWriter writes each int as four little-endian bytes, so each Write here fills
            // one 32-bit header field.
            w.Write(0x20534444); w.Write(124); w.Write(0x1007 | 0x20000); w.Write(8); w.Write(8); w.Write(32); w.Write(0); w.Write(4);
            w.Write(new byte[44]);
            w.Write(32); w.Write(0x41); w.Write(0); w.Write(32); w.Write(0xFF0000); w.Write(0xFF00); w.Write(0xFF); w.Write(unchecked((int)0xFF000000));
            w.Write(0x401008); w.Write(new byte[16]);
            // Pixel data for all four levels at 4 bytes per pixel: (64 + 16 + 4 + 1) pixels times
            // 4 is 340 bytes.
            w.Write(new byte[(64 + 16 + 4 + 1) * 4]);
            string file = Path.Combine(dir, "a.dds");
            File.WriteAllBytes(file, ms.ToArray());

            var dds = new MyDDS();
            dds.LoadFromDisk(file, out uint texture, out TextureTarget target);
            // Getting OpenGLDefaultTexture back means no texture was made, while the asserts below
            // show the header was still read.
            Assert.Equal(TextureLoaderParameters.OpenGLDefaultTexture, texture);
            Assert.Equal(8, dds._Width);
            Assert.Equal(8, dds._Height);
            Assert.Equal(4, dds._MipMapCount);
        }

        [Theory]
        [InlineData(".avif")]
        [InlineData(".bmp")]
        [InlineData(".dds")]
        [InlineData(".jpg")]
        [InlineData(".gif")]
        [InlineData(".png")]
        [InlineData(".tga")]
        [InlineData(".tif")]
        [InlineData(".webp")]
        public void SaveMenuFormatsReadBack(string extension)
        {
            // Only the size is checked on read-back, so each format in the save menu must at least
            // write a readable 16x12 picture.
            string source = Path.Combine(dir, "source.png"), dest = Path.Combine(dir, "saved" + extension);
            using (var img = new MagickImage(MagickColors.Orange, 16, 12)) img.Write(source, MagickFormat.Png);
            var magick = new MyMagick();
            Assert.True(magick.loadFile(source), magick.errorText);
            Assert.True(magick.saveFile(source, new MyBitmapSave { saveName = dest }), magick.errorText);
            magick.dispose();
            using (var back = new MagickImage(dest))
            {
                Assert.Equal(16u, back.Width);
                Assert.Equal(12u, back.Height);
            }
        }

        // Pictures loading side by side check their PNG chunks' CRCs at once: each thread must
        // see the whole table, never one another thread is still filling.
        [Fact]
        public void PngCrcHoldsOnSixThreadsAtOnce()
        {
            var png = new MemoryStream();
            using (var bmp = new Bitmap(16, 12)) bmp.Save(png, ImageFormat.Png);
            // Skipping the 8-byte PNG signature leaves the stream at the first chunk, which the
            // PNG standard requires to be IHDR.
            png.Position = 8;
            // The chunk is parsed once and shared, so only verifyCRC runs on several threads at
            // the same time.
            var ihdr = new PngChunk(png);
            int wrong = 0;
            // 200 runs of six threads give 1200 checks, and a single wrong CRC fails the test.
            for (int run = 0; run < 200; run++)
            {
                // Reflection clears the private static table before each run, so the threads race
                // to rebuild it; if the field name changes, GetField returns null and SetValue
                // throws.
                typeof(PngChunk).GetField("crcTable", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                // The barrier holds each thread until all six have signalled, so they enter
                // verifyCRC together.
                var start = new Barrier(6);
                var threads = new Thread[6];
                for (int i = 0; i < 6; i++)
                    (threads[i] = new Thread(() => { start.SignalAndWait(); if (!ihdr.verifyCRC()) Interlocked.Increment(ref wrong); })).Start();
                foreach (var t in threads) t.Join();
            }
            Assert.Equal(0, wrong);
        }
    }

    // In a process of its own: PictureTests loads Magick's native library before any window, and
    // the GLib it exports would then stand in for the one the window loads.
    public class DdsTests
    {
        // The fast path on a DXT1 file: 8x8, one level of four red blocks, uploaded while the
        // program's own GL context is current.
        [Fact]
        public void Dxt1DdsLoadsIntoAGlTexture()
        {
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(0x20534444); w.Write(124); w.Write(0x1007 | 0x80000); w.Write(8); w.Write(8); w.Write(32); w.Write(0); w.Write(1);
            w.Write(new byte[44]);
            w.Write(32); w.Write(0x4); w.Write(0x31545844); w.Write(new byte[20]);
            w.Write(0x1000); w.Write(new byte[16]);
            // DXT1 stores each 4x4 pixel block in 8 bytes: two 16-bit colours and a 32-bit word of
            // indices, left at zero here. An 8x8 picture takes four blocks, 32 bytes in all.
            for (int i = 0; i < 4; i++) { w.Write((ushort)0xF800); w.Write((ushort)0xF800); w.Write(0); }
            string file = Path.Combine(Path.GetTempPath(), "gallery-dxt1.dds");
            File.WriteAllBytes(file, ms.ToArray());

            AppHost.run(() =>
            {
                var dds = new MyDDS();
                dds.LoadFromDisk(file, out uint texture, out TextureTarget target);
                Assert.NotEqual(TextureLoaderParameters.OpenGLDefaultTexture, texture);
                Assert.Equal(TextureTarget.Texture2D, target);
                GL.BindTexture(TextureTarget.Texture2D, texture);
                // The width GL reports for level 0 shows the upload really gave the texture 8
                // pixels across.
                GL.GetTexLevelParameter(TextureTarget.Texture2D, 0, GetTextureParameter.TextureWidth, out int width);
                Assert.Equal(8, width);
                GL.DeleteTexture(texture);
            });
            File.Delete(file);
        }
    }
}
