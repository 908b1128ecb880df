/*
 * Drives saving, multi-frame saving, 360 export, print preview and printing, the metadata panes,
 * clipboard copy and paste, and failed loads through the shared pane that AppHost provides, one
 * AppHost.run per test. Private AppCore and AppEntry state is read by reflection through field and
 * entryField, and the UI helpers build on them. Each wait goes through AppHost.pump with a
 * condition, so the program keeps handling its own messages while a load, save, query or print
 * finishes. Since every test uses the same pane, the tests that turn on 360 viewing, print preview
 * or the metadata panes turn them off again before they return, which leaves the next test with
 * the same starting state.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

using App.Core;
using App.Menus;
using ImageMagick;
using Rendering.Platform;
using Xunit;

namespace Gallery.Tests
{
    /// <summary>
    /// Save As, multi-frame save and 360 export; print preview and printing; the metadata panes,
    /// copy and paste; pictures that fail to load. Driven through AppEntry and the pane as MyForm
    /// and the pane's own controls drive them (AppHost).
    ///
    /// The save dialog is modal (MyFile.querySaveImage), so no test shows it: the name it hands
    /// back enters AppCore as saveSettings.saveName, and the tests set that name and take the
    /// step the saveAs command takes next.
    /// </summary>
    public class SaveTests
    {
        const int kControl = 2;     // MyForm's control bit: Ctrl+P reaches AppCore with it

        /// <summary>
        /// Far apart from each other and from white paper under the colour thresholds used here:
        /// white against kGreen differs by 255 + 95 + 255 = 605, and white against kMagenta by 255.
        /// </summary>
        static readonly Color kGreen = Color.FromArgb(0, 160, 0), kMagenta = Color.FromArgb(255, 0, 255);

        /// <summary>
        /// Looks up a public or non-public instance field on the owner's runtime type, so fields
        /// declared on that type are found by name; a wrong name makes GetField return null, and
        /// the GetValue call then throws.
        /// </summary>
        static object field(object owner, string name)
        {
            return owner.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Static fields of AppEntry hold the shared UI objects, so the lookup passes null as the
        /// instance.
        /// </summary>
        static object entryField(string name)
        {
            return typeof(AppEntry).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        static App.Doc.DocItem item(AppCore pane)
        {
            return (App.Doc.DocItem)field(pane, "activeItem");
        }

        static string modelText(AppCore pane, string name)
        {
            // The named field must hold an MdlText; the test reads the string that model shows.
            return ((Rendering.Model.MdlText)field(pane, name)).textString;
        }

        // The title of the message or query the shared UI shows
        static string messageTitle()
        {
            return (string)field(entryField("uiMessage"), "stringTitle");
        }

        // The text of a text box of the shared UI, by its control name
        static string boxText(string control, out bool hidden)
        {
            object ui = entryField("uiMain");
            // Controls is a non-public enum nested in the UI's type; parsing the control name
            // gives the index of that control in theControls.
            Type controls = ui.GetType().GetNestedType("Controls", BindingFlags.NonPublic);
            object c = ((Array)field(ui, "theControls")).GetValue((int)Enum.Parse(controls, control));
            // Sets the out flag before the text is read, so callers get the visibility even when
            // the text is null.
            hidden = (bool)field(c, "isHidden");
            return (string)field(field(c, "textBox"), "boxText");
        }

        // The pane's folder (its path is written with '\\' and may end with one)
        static string folderOf(AppCore pane)
        {
            // Normalising both separators and dropping a trailing slash lets the path be compared
            // with strings from Path.Combine and Path.GetDirectoryName.
            return pane.thePlaylist.playlistPath.Replace('\\', '/').TrimEnd('/');
        }

        // Open a picture or a folder as a drop does and wait until its picture has loaded or failed
        static AppCore open(string path)
        {
            AppCore pane = AppHost.pane;
            // For a file, the playlist is expected to switch to the file's folder; for a folder,
            // to the folder itself.
            string folder = File.Exists(path) ? Path.GetDirectoryName(path) : path;
            AppEntry.openFiles(new[] { path });
            // Done only when all of these hold: the folder has switched, no entry is still
            // pending, an entry is active, and its media is shown or its item has failed, so a
            // broken picture ends the wait as well.
            AppHost.pump(() => folderOf(pane) == folder && pane.thePlaylist.pendingIndex < 0 && pane.thePlaylist.activeIndex >= 0 &&
                (pane.mediaIsActive() || item(pane).hasFailed()));
            // The extra frames let the view draw the loaded picture before the caller inspects it.
            AppHost.frames();
            return pane;
        }

        // A PNG in two colours, left and right halves (or top and bottom)
        static string halves(string folder, string name, int width, int height, Color first, Color second, bool vertical = false)
        {
            string path = Path.Combine(folder, name);
            using (Bitmap picture = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(picture))
            using (Brush brush = new SolidBrush(second))
            {
                g.Clear(first);
                // On odd sizes the second colour takes the extra row or column: a 7-pixel-wide
                // picture gets 3 columns of the first colour and 4 of the second.
                if (vertical)
                    g.FillRectangle(brush, 0, height / 2, width, height - height / 2);
                else
                    g.FillRectangle(brush, width / 2, 0, width - width / 2, height);
                picture.Save(path, ImageFormat.Png);
            }
            return path;
        }

        static void assertColor(Color want, Color seen)
        {
            // Compares the summed per-channel difference: expecting red (255,0,0) and seeing
            // (200,20,10) gives 55 + 20 + 10 = 85, which passes, while 90 or more fails. The
            // tolerance leaves room for JPEG compression.
            Assert.True(Math.Abs(seen.R - want.R) + Math.Abs(seen.G - want.G) + Math.Abs(seen.B - want.B) < 90, "expected " + want + ", saw " + seen);
        }

        // A written picture: its format as Magick reads it, its size, and two pixels
        static void assertPicture(string path, MagickFormat format, int width, int height, Point a, Color colorA, Point b, Color colorB)
        {
            // Magick reports the format from the file's contents, so a name ending in .jpg does
            // not make this check pass on its own.
            using (MagickImage saved = new MagickImage(path))
                Assert.Equal(format, saved.Format);
            // The size and the sampled pixels come from a System.Drawing decode, separate from the
            // format check.
            using (Bitmap saved = new Bitmap(path))
            {
                Assert.Equal(new Size(width, height), saved.Size);
                assertColor(colorA, saved.GetPixel(a.X, a.Y));
                assertColor(colorB, saved.GetPixel(b.X, b.Y));
            }
        }

        static bool saving(AppCore pane)
        {
            // Any save state other than none means a save is still in progress; tests pump until
            // this is false before they read the written file.
            return (MyBitmap.bitmapSaveState)field(pane, "saveState") != MyBitmap.bitmapSaveState.none;
        }

        // What the save dialog hands back: the saveAs command keeps the chosen name in its save
        // settings (which it makes, and sets flat outside 360 viewing, before the dialog shows)
        static void chooseSaveName(AppCore pane, string path)
        {
            FieldInfo settings = typeof(AppCore).GetField("saveSettings", BindingFlags.NonPublic | BindingFlags.Instance);
            // The settings object is created only when the pane has none yet; when one exists, it
            // is reused.
            if (settings.GetValue(pane) == null)
                settings.SetValue(pane, new MyBitmapSave());
            MyBitmapSave save = (MyBitmapSave)settings.GetValue(pane);
            // Outside 360 viewing, the destination sampler is set to flat so the save writes the
            // picture as shown rather than a projection.
            if (!pane.isViewing360())
                save.exportSpecs.destSampler.uvType = Rendering.Mathe.MathUV360.flat360;
            save.saveName = path;
        }

        // The saveAs command's step once its dialog returned a name (for a still picture):
        // saveAs() asks for the format's options or saves at once
        static void saveWithChosenName(AppCore pane)
        {
            // saveAs is private and takes no arguments; reflection calls it on the pane, with the
            // name already placed in the save settings.
            typeof(AppCore).GetMethod("saveAs", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pane, null);
        }

        // A 360 export: confirming its query opens the save dialog, so the query is closed with
        // Escape and the export saved under the name the dialog would hand back
        static string exportTo(AppCore pane, string target)
        {
            // The export query shows once saveOption is set; Escape closes it without the save
            // dialog, and the pump waits until it is gone before the name is chosen.
            AppEntry.processKeyPress((char)27, 0);
            AppHost.pump(() => !AppEntry.messageIsActive());
            chooseSaveName(pane, target);
            saveWithChosenName(pane);
            // The write is done only when both hold: the target file exists and the save state is
            // back to none, so a partly written file is not read.
            AppHost.pump(() => File.Exists(target) && !saving(pane));
            return target;
        }

        // Confirm the shown query with Enter, as the keyboard does; wait until it closes, or until
        // the query titled next shows in its place
        static void confirm(string next = null)
        {
            AppEntry.processKeyPress('\r', 0);
            // With next given, the wait ends only once a query with that title is showing, which
            // covers a query that opens another on confirmation.
            AppHost.pump(() => next == null ? !AppEntry.messageIsActive() : AppEntry.messageIsActive() && messageTitle() == next);
        }

        // An animated GIF of solid 16 x 16 frames, one per colour
        static string animation(string folder, string name, params MagickColor[] colors)
        {
            // Creating and disposing a MyMagick loads Magick's native library before Magick.NET is
            // called directly.
            new MyMagick().dispose();   // Magick's native library, loaded as the program loads it
            string path = Path.Combine(folder, name);
            using (MagickImageCollection frames = new MagickImageCollection())
            {
                foreach (MagickColor color in colors)
                {
                    // Each frame is one solid colour, so any pixel of a saved frame shows which
                    // frame it came from.
                    MagickImage frame = new MagickImage(color, 16, 16);
                    frame.AnimationDelay = 20;
                    frames.Add(frame);
                }
                // Disposing the collection also disposes the frames added to it.
                frames.Write(path, MagickFormat.Gif);
            }
            return path;
        }

        // A JPEG carrying EXIF with a Canon maker note (one entry, the model id), XMP and IPTC
        static string taggedJpeg(string folder, string name)
        {
            new MyMagick().dispose();
            string path = Path.Combine(folder, name);
            string xmp = "<?xpacket begin='\uFEFF' id='W5M0MpCehiHzreSzNTczkc9d'?><x:xmpmeta xmlns:x='adobe:ns:meta/'>" +
                "<rdf:RDF xmlns:rdf='http://www.w3.org/1999/02/22-rdf-syntax-ns#'><rdf:Description rdf:about='' " +
                "xmlns:xmp='http://ns.adobe.com/xap/1.0/'><xmp:CreatorTool>Harbour Tool</xmp:CreatorTool></rdf:Description>" +
                "</rdf:RDF></x:xmpmeta><?xpacket end='w'?>";
            byte[] makerNote = { 1, 0, 0x10, 0, 4, 0, 1, 0, 0, 0, 0x39, 0x30, 0, 0, 0, 0, 0, 0 };
            // A small gray picture is enough here; only its profiles are checked, through the
            // metadata panes.
            using (MagickImage picture = new MagickImage(MagickColors.Gray, 32, 24))
            {
                ExifProfile exif = new ExifProfile();
                exif.SetValue(ExifTag.Make, "Canon");
                exif.SetValue(ExifTag.Model, "Harbour Cam");
                // The maker note bytes are stored as they stand; the metadata test expects the
                // maker pane to show a model id entry and 12345.
                exif.SetValue(ExifTag.MakerNote, makerNote);
                picture.SetProfile(exif);
                picture.SetProfile(new XmpProfile(Encoding.UTF8.GetBytes(xmp)));
                IptcProfile iptc = new IptcProfile();
                iptc.SetValue(IptcTag.City, "Bergen");
                picture.SetProfile(iptc);
                picture.Write(path, MagickFormat.Jpeg);
            }
            return path;
        }

        // Both colours on a printed page (rendered by pdftoppm at 20 dpi), the first left of the second
        static bool pageShows(string pdf, Color left, Color right)
        {
            string png = Path.Combine(Path.GetTempPath(), "gallery-page-" + Guid.NewGuid().ToString("N"));
            // The output name has no extension; with -singlefile, pdftoppm adds .png itself, so
            // the result is read from png + ".png".
            using (Process p = Process.Start(new ProcessStartInfo("pdftoppm", "-png -r 20 -singlefile \"" + pdf + "\" \"" + png + "\"") { UseShellExecute = false }))
                p.WaitForExit();
            // When pdftoppm wrote nothing, for example because the PDF is still being written, the
            // page counts as not showing the colours, and the caller polls again.
            if (!File.Exists(png + ".png"))
                return false;
            // Both positions end as the x of the last matching pixel in scan order, or -1 when no
            // pixel matched, so the comparison needs at least one pixel of each colour.
            int leftX = -1, rightX = -1;
            using (Bitmap page = new Bitmap(png + ".png"))
                for (int y = 0; y < page.Height; y++)
                    for (int x = 0; x < page.Width; x++)
                    {
                        Color c = page.GetPixel(x, y);
                        // The threshold of 60 is stricter than the 90 used elsewhere, because this
                        // low-resolution page mixes colours at its edges.
                        if (Math.Abs(c.R - left.R) + Math.Abs(c.G - left.G) + Math.Abs(c.B - left.B) < 60) leftX = x;
                        if (Math.Abs(c.R - right.R) + Math.Abs(c.G - right.G) + Math.Abs(c.B - right.B) < 60) rightX = x;
                    }
            // The rendered page is removed after reading, because the caller may call this many
            // times while it waits.
            File.Delete(png + ".png");
            return leftX >= 0 && rightX > leftX;
        }

        [Fact]
        public void SaveAsJpegWritesTheShownPictureAtTheChosenQuality()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith();
                // Red on the left and blue on the right, split at x = 32 in a 64 x 48 picture.
                AppCore pane = open(halves(folder, "halves.png", 64, 48, Color.Red, Color.Blue));
                string target = Path.Combine(folder, "halves.jpg");

                chooseSaveName(pane, target);
                saveWithChosenName(pane);
                // For JPEG, saveAs opens an options query instead of writing at once.
                Assert.True(AppEntry.messageIsActive());
                Assert.Equal("JPEG options", messageTitle());
                // The quality is set while the query is open, before confirming, so the save uses
                // 90 instead of the default.
                pane.setValuef(AppCmds.ValuesFloat.quality, 90);
                confirm();
                AppHost.pump(() => !saving(pane));

                // (8, 24) lies in the red half and (56, 24) in the blue half, both well clear of
                // the split at x = 32.
                assertPicture(target, MagickFormat.Jpeg, 64, 48, new Point(8, 24), Color.Red, new Point(56, 24), Color.Blue);
                using (MagickImage saved = new MagickImage(target))
                    Assert.Equal(90u, saved.Quality);
            });
        }

        [Fact]
        public void ConfirmingTheMultiFrameQuerySavesEachFrameAsItsOwnFile()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith();
                AppCore pane = open(animation(folder, "anim.gif", MagickColors.Red, MagickColors.Lime, MagickColors.Blue));
                // Saving waits until the saveAs status no longer has the bit with value 2 set, the
                // same gate the print test uses before printing.
                AppHost.pump(() => (pane.getCommandStatus(AppCmds.CmdTypes.saveAs) & 2) == 0);

                // the saveAs command's query for an animation going to a format that cannot animate
                chooseSaveName(pane, Path.Combine(folder, "anim.jpg"));
                // Sets up the query that saveAs shows for an animation going to a format that
                // cannot animate; confirming it runs saveMultiFrame for .jpg.
                pane.setQueryToUser("This file format does not support animation. A new file will be saved for each animation frame. Continue?",
                    ".jpg", AppCmds.CmdTypes.saveMultiFrame, null, 0);
                // Confirming the multi-frame query leads to the JPEG options query, and the second
                // confirm starts the save.
                confirm("JPEG options");
                confirm();
                AppHost.pump(() => !saving(pane));

                // Only numbered files are written: anim-0.jpg to anim-2.jpg follow the frame order
                // red, lime, blue, and no file takes the chosen name itself.
                Assert.False(File.Exists(Path.Combine(folder, "anim.jpg")));
                Color[] colors = { Color.Red, Color.Lime, Color.Blue };
                for (int i = 0; i < 3; i++)
                    assertPicture(Path.Combine(folder, "anim-" + i + ".jpg"), MagickFormat.Jpeg, 16, 16, new Point(2, 2), colors[i], new Point(13, 13), colors[i]);
            });
        }

        [Fact]
        public void ExportingACubemapAsACubemapFinishes()
        {
            AppHost.run(() =>
            {
                // The six face files sit side by side in the folder, and opening one of them is
                // the way into the cubemap.
                string folder = AppHost.folderWith("sky_px.png", "sky_nx.png", "sky_py.png", "sky_ny.png", "sky_pz.png", "sky_nz.png");
                AppCore pane = open(Path.Combine(folder, "sky_px.png"));
                AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                AppHost.frames();
                try
                {
                    // Setting the save option opens the export query titled after the chosen
                    // layout; exportTo then closes it and saves.
                    pane.setValuei(AppCmds.ValuesInt.saveOption, MenuExport360.convertValueToInt(MenuExport360.Values.cubemap));
                    Assert.Equal("Cubemap", messageTitle());
                    exportTo(pane, Path.Combine(folder, "sky [cube].png"));
                }
                finally
                {
                    // 360 viewing is toggled off again even when an assert fails, because later
                    // tests share this pane.
                    AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                    AppHost.frames();
                }
            });
        }

        [Fact]
        public void ExportingAnEquirectangularPanoramaWritesItAtTheChosenSize()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith();
                // Top and bottom halves: red sky above, blue ground below on the 2:1 panorama.
                AppCore pane = open(halves(folder, "pano.png", 128, 64, Color.Red, Color.Blue, true));
                AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                AppHost.frames();
                try
                {
                    pane.setValuei(AppCmds.ValuesInt.saveOption, MenuExport360.convertValueToInt(MenuExport360.Values.equirectangular));
                    Assert.True(AppEntry.messageIsActive());
                    Assert.Equal("Equirectangular", messageTitle());
                    // Only size360 is set here, and the width follows at twice the height: 256
                    // gives 512 x 256.
                    pane.setValuef(AppCmds.ValuesFloat.size360, 256);
                    Assert.Equal(512, pane.getValuef(AppCmds.ValuesFloat.width360));
                    Assert.Equal(256, pane.getValuef(AppCmds.ValuesFloat.height360));

                    string target = exportTo(pane, Path.Combine(folder, "pano [equi].png"));

                    // (40, 60) lies in the top half of the 256-pixel height and (470, 200) in the
                    // bottom half, so the red and blue rows kept their order in the projection.
                    assertPicture(target, MagickFormat.Png, 512, 256, new Point(40, 60), Color.Red, new Point(470, 200), Color.Blue);
                }
                finally
                {
                    AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                    AppHost.frames();
                }
            });
        }

        [Fact]
        public void AScreenshotExportTakesTheChosenWidthAndHeightOfTheView()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith();
                // Same panorama as the equirectangular test, so a level view shows red at the top
                // and blue at the bottom.
                AppCore pane = open(halves(folder, "pano.png", 128, 64, Color.Red, Color.Blue, true));
                AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                AppHost.frames();
                try
                {
                    pane.setValuei(AppCmds.ValuesInt.saveOption, MenuExport360.convertValueToInt(MenuExport360.Values.screenshot));
                    Assert.Equal("Screenshot", messageTitle());
                    // The width and height set apart from each other give the screenshot's pixel
                    // size directly, with no size360 step.
                    pane.setValuef(AppCmds.ValuesFloat.width360, 320);
                    pane.setValuef(AppCmds.ValuesFloat.height360, 200);
                    string target = exportTo(pane, Path.Combine(folder, "pano [screen].png"));

                    // looking at the horizon: sky above, ground below
                    assertPicture(target, MagickFormat.Png, 320, 200, new Point(160, 10), Color.Red, new Point(160, 190), Color.Blue);
                }
                finally
                {
                    AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                    AppHost.frames();
                }
            });
        }

        // The box of a colour's pixels: its corner from the picture's middle and its size, in
        // picture heights
        static RectangleF box(Bitmap picture, Color color)
        {
            // With no matching pixel the corners stay reversed, so the width and height come out
            // negative, and the caller's height check then fails.
            int x0 = picture.Width, y0 = picture.Height, x1 = 0, y1 = 0;
            // Every second row and column is sampled, which is enough for the 0.03 tolerance and
            // halves the GetPixel calls.
            for (int y = 0; y < picture.Height; y += 2)
                for (int x = 0; x < picture.Width; x += 2)
                {
                    Color c = picture.GetPixel(x, y);
                    if (Math.Abs(c.R - color.R) + Math.Abs(c.G - color.G) + Math.Abs(c.B - color.B) < 90)
                    {
                        x0 = Math.Min(x0, x); y0 = Math.Min(y0, y); x1 = Math.Max(x1, x); y1 = Math.Max(y1, y);
                    }
                }
            float h = picture.Height;
            // Offsets use integer half sizes and are divided by the height, so views of different
            // pixel sizes compare: at 480 x 270 with x0 = 210, X = (210 - 240) / 270 ≈ -0.111.
            return new RectangleF((x0 - picture.Width / 2) / h, (y0 - picture.Height / 2) / h, (x1 - x0) / h, (y1 - y0) / h);
        }

        [Theory]
        [InlineData((int)MenuView360.Values.natural)]
        [InlineData((int)MenuView360.Values.globe)]
        public void AScreenshotExportFramesTheViewAsTheScreenShowsIt(int view)
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith(), pano = Path.Combine(folder, "pano.png");
                using (Bitmap picture = new Bitmap(1024, 512))
                using (Graphics g = Graphics.FromImage(picture))
                {
                    g.Clear(Color.Gray);
                    // The square's centre is (482 + 30, 226 + 30) = (512, 256), the middle of the
                    // 1024 x 512 panorama, so it lies straight ahead in the view.
                    g.FillRectangle(Brushes.Yellow, 482, 226, 60, 60);     // ahead, 20 degrees wide and high
                    picture.Save(pano, ImageFormat.Png);
                }
                AppCore pane = open(pano);
                AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                pane.setValuei(AppCmds.ValuesInt.view360, view);
                // A view change morphs over several frames; the screenshot waits until
                // morphTime360 is back to 0 so the screen shows the final view.
                AppHost.pump(() => (double)field(pane, "morphTime360") == 0.0);
                try
                {
                    // The screen is grabbed before the export, so both pictures show the same
                    // view.
                    Bitmap shot = ViewTests.grab("export-" + view);
                    pane.setValuei(AppCmds.ValuesInt.saveOption, MenuExport360.convertValueToInt(MenuExport360.Values.screenshot));
                    pane.setValuef(AppCmds.ValuesFloat.width360, 480);
                    pane.setValuef(AppCmds.ValuesFloat.height360, 270);
                    using (Bitmap saved = new Bitmap(exportTo(pane, Path.Combine(folder, "pano [screen].png"))))
                    {
                        RectangleF drawn = box(shot, Color.Yellow), exported = box(saved, Color.Yellow);
                        // Guards against a missing or tiny square, which would make the
                        // differences small and the comparison pass while showing nothing.
                        Assert.True(exported.Height > 0.1f, "exported: " + exported);
                        // Each of the corner and size differences must stay under 0.03 picture
                        // heights, so the export frames the square as the screen does, even though
                        // the two pictures differ in size and shape.
                        foreach (float d in new[] { drawn.X - exported.X, drawn.Y - exported.Y, drawn.Width - exported.Width, drawn.Height - exported.Height })
                            Assert.True(Math.Abs(d) < 0.03f, "drawn " + drawn + ", exported " + exported);
                    }
                }
                finally
                {
                    // The view goes back to natural before 360 viewing is turned off, so the next
                    // test starts from the default view.
                    pane.setValuei(AppCmds.ValuesInt.view360, MenuView360.convertValueToInt(MenuView360.Values.natural));
                    AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                    AppHost.frames();
                }
            });
        }

        [Fact]
        public void ASaveThatCannotBeWrittenShowsASaveError()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith();
                AppCore pane = open(halves(folder, "halves.png", 8, 8, Color.Red, Color.Blue));
                // The folder "missing" is never created, so the write cannot succeed.
                string target = Path.Combine(folder, "missing", "halves.bmp");

                chooseSaveName(pane, target);
                saveWithChosenName(pane);
                // Both conditions are needed: the save must have ended, and the error query must
                // be showing.
                AppHost.pump(() => !saving(pane) && AppEntry.messageIsActive());

                Assert.Equal("Save error", messageTitle());
                Assert.False(File.Exists(target));
                AppEntry.processKeyPress((char)27, 0);
                AppHost.pump(() => !AppEntry.messageIsActive());
            });
        }

        [Fact]
        public void PrintPreviewShowsThePrinterAndPrintingWritesThePage()
        {
            AppHost.run(() =>
            {
                AppCore pane = open(halves(AppHost.folderWith(), "print.png", 200, 100, kGreen, kMagenta));
                string pdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
                // Files that are already in the output folder are noted, so only a new file can
                // pass the check below.
                string[] before = Directory.Exists(pdfFolder) ? Directory.GetFiles(pdfFolder) : new string[0];

                // Ctrl+P: the preview shows the printer, paper and orientation beside the page
                AppEntry.processKeyPress((char)16, kControl);
                bool hidden = true;
                // The preview is ready only once the print text box is visible and its text starts
                // with the printer name line; until the printer's specs arrive, the box can be
                // empty or hidden.
                AppHost.pump(() => pane.printPreviewActive() && (boxText("textBoxPrint", out hidden) ?? "").StartsWith("PDF\n") && !hidden);

                // The print command is sent only once its status no longer has the bit with value
                // 2 set.
                AppHost.pump(() => (pane.getCommandStatus(AppCmds.CmdTypes.print) & 2) == 0);
                AppEntry.processCommand(AppCmds.CmdTypes.print);
                Assert.Equal("Print", messageTitle());
                confirm();
                Stopwatch clock = Stopwatch.StartNew();
                // Polls every 250 ms for up to 60 s; a new PDF counts only when its rendered page
                // has the green half left of the magenta half.
                Func<bool> printed = () => Directory.Exists(pdfFolder) &&
                    Directory.GetFiles(pdfFolder).Except(before).Any(pdf => pageShows(pdf, kGreen, kMagenta));
                while (!printed())
                {
                    Assert.True(clock.Elapsed.TotalSeconds < 60, "no printed page holds the picture");
                    System.Threading.Thread.Sleep(250);
                }

                // Ctrl+P again closes the preview, so the shared pane is left as it was.
                AppEntry.processKeyPress((char)16, kControl);
                AppHost.pump(() => !pane.printPreviewActive());
            });
        }

        // The preview's page takes the printer's paper once its specs arrive, however fast the
        // printer answers, and turns with the orientation
        [Fact]
        public void PreviewPageTakesThePrintersPaperAndTurnsWithTheOrientation()
        {
            AppHost.run(() =>
            {
                AppCore pane = open(halves(AppHost.folderWith(), "paper.png", 200, 100, kGreen, kMagenta));
                // Waits until the specs have arrived and the orientation matches, then compares
                // the page's half-size ratio with the paper's to 6 decimal places, so a page still
                // using the old paper fails.
                Action<bool> pageIs = landscape =>
                {
                    var paper = (Tools.Platform.MyPrint)field(pane, "printDoc");
                    AppHost.pump(() => !paper.obtainingSpecs && paper.landscape == landscape);
                    AppHost.frames();
                    var radius = ((App.Doc.DocPage)field(pane, "activePage")).unitRadius;
                    Assert.Equal(paper.paperSizeX / paper.paperSizeY, radius.x / radius.y, 6);
                    Assert.Equal(landscape, radius.x > radius.y);
                };

                AppEntry.processKeyPress((char)16, kControl);
                AppHost.pump(() => pane.printPreviewActive());
                pageIs(false);
                AppEntry.processCommand(AppCmds.CmdTypes.toggleLandscape);
                pageIs(true);
                AppEntry.processCommand(AppCmds.CmdTypes.toggleLandscape);
                pageIs(false);
                AppEntry.processKeyPress((char)16, kControl);
                AppHost.pump(() => !pane.printPreviewActive());
            });
        }

        // Landscape refits the picture within the margins even when the printer's specs arrive
        // before toggleLandscape reads the paper (forced: the paper is read again once they have)
        [Fact]
        public void LandscapeRefitsThePictureWhenTheSpecsArriveFirst()
        {
            AppHost.run(() =>
            {
                AppCore pane = open(halves(AppHost.folderWith(), "turn.png", 200, 100, kGreen, kMagenta));
                AppEntry.processKeyPress((char)16, kControl);
                // Preview must be active and the pane must have finished reading the specs before
                // the orientation changes, so the toggle starts from settled paper.
                AppHost.pump(() => pane.printPreviewActive() && !pane.gettingPrintSpecs);

                AppEntry.processCommand(AppCmds.CmdTypes.toggleLandscape);
                // SpinUntil blocks without pumping messages, for up to 30 s, so the printer's
                // specs can land before the pane reads the paper after the toggle.
                System.Threading.SpinWait.SpinUntil(() => !((Tools.Platform.MyPrint)field(pane, "printDoc")).obtainingSpecs, 30000);
                // Makes the pane read the paper again by calling its private obtainPaperSpecs once
                // the specs are in.
                typeof(AppCore).GetMethod("obtainPaperSpecs", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(pane, null);
                AppHost.pump(() => !pane.gettingPrintSpecs);

                // After landscape the picture must still be sized to fit within the margins.
                Assert.Equal(App.Menus.MenuPictureSize.Values.fitInMargins, item(pane).getPictureSize());
                // Turning back to portrait and closing the preview leave the shared pane as they
                // found it.
                AppEntry.processCommand(AppCmds.CmdTypes.toggleLandscape);
                AppHost.pump(() => !pane.gettingPrintSpecs);
                AppEntry.processKeyPress((char)16, kControl);
                AppHost.pump(() => !pane.printPreviewActive());
            });
        }

        [Fact]
        public void MetadataPanesShowEachBlockAndCopyPutsTheShownOneOnTheClipboard()
        {
            AppHost.run(() =>
            {
                AppCore pane = open(taggedJpeg(AppHost.folderWith(), "tagged.jpg"));
                // Bit value 1 of the metadata UI status tells whether it was on, so the finally
                // block can put it back.
                bool hidden, uiWasOn = (AppEntry.getCommandStatus(AppCmds.CmdTypes.toggleMetadataUI) & 1) != 0;
                Func<AppCmds.CmdTypes, string> show = tab =>
                {
                    // Commands sent to the pane act as its tab buttons do; the frames then let the
                    // text box show the chosen block.
                    pane.processCommand(tab);       // the pane's tab buttons
                    AppHost.frames();
                    string text = boxText("textBoxMetadata", out hidden);
                    Assert.False(hidden);
                    return text;
                };
                try
                {
                    if (!uiWasOn)
                        AppEntry.processCommand(AppCmds.CmdTypes.toggleMetadataUI);
                    if (!pane.isViewingMetadata())
                        pane.processCommand(AppCmds.CmdTypes.toggleMetadataViewing);

                    // Each tab must show text that only its own profile carries: model for EXIF,
                    // the maker entry, the creator tool for XMP, and the city for IPTC.
                    Assert.Contains("Harbour Cam", show(AppCmds.CmdTypes.metadataEXIF));
                    Assert.Contains("Canon Model ID", show(AppCmds.CmdTypes.metadataMaker));
                    Assert.Contains("12345", show(AppCmds.CmdTypes.metadataMaker));
                    Assert.Contains("Harbour Tool", show(AppCmds.CmdTypes.metadataXMP));
                    Assert.Contains("Bergen", show(AppCmds.CmdTypes.metadataIPTC));

                    // A known value is placed on the clipboard first, so the asserts below show
                    // that copy replaced it.
                    Clipboard.SetText("before");
                    AppEntry.processCommand(AppCmds.CmdTypes.copy);
                    string copied = Clipboard.GetText();
                    // Copy takes the IPTC tab shown last, so EXIF and XMP values must be absent
                    // from the copied text.
                    Assert.Contains("City Bergen", copied);
                    Assert.DoesNotContain("Harbour", copied);

                    pane.processCommand(AppCmds.CmdTypes.toggleMetadataViewing);
                    AppHost.frames();
                    boxText("textBoxMetadata", out hidden);
                    Assert.True(hidden);
                }
                finally
                {
                    // The tab goes back to EXIF, then viewing and the UI toggle are set back to
                    // what they were before the test, even after a failed assert.
                    pane.processCommand(AppCmds.CmdTypes.metadataEXIF);
                    if (pane.isViewingMetadata() != uiWasOn)
                        pane.processCommand(AppCmds.CmdTypes.toggleMetadataViewing);
                    if (!uiWasOn && (AppEntry.getCommandStatus(AppCmds.CmdTypes.toggleMetadataUI) & 1) != 0)
                        AppEntry.processCommand(AppCmds.CmdTypes.toggleMetadataUI);
                    AppHost.frames();
                }
            });
        }

        [Fact]
        public void PastingAPicturePathOpensItsFolderAtThatPicture()
        {
            AppHost.run(() =>
            {
                // A different folder is opened first, so the wait below can see the folder change
                // to the pasted one.
                AppCore pane = open(AppHost.folderWith("x.png"));
                string folder = AppHost.folderWith("a.png", "b.png", "c.png");

                // Ctrl+V: MyForm hands the clipboard's text to AppEntry
                Clipboard.SetText(Path.Combine(folder, "b.png"));
                AppEntry.clipboardPaste(Clipboard.GetText());
                // The folder must change, nothing may be pending, and the picture must be shown.
                AppHost.pump(() => folderOf(pane) == folder && pane.thePlaylist.pendingIndex < 0 && pane.mediaIsActive());

                Assert.Equal(3, pane.thePlaylist.numEntries);
                // The active entry must be the pasted file, not the folder's first picture.
                Assert.Equal("b.png", pane.thePlaylist.fileNames[pane.thePlaylist.activeIndex]);
            });
        }

        [Fact]
        public void BrokenPicturesShowTheirLoadErrorAndAnEmptyFolderSaysSo()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith();
                // Two short files that both decoders reject, as the asserts below require; a.jpg
                // sorts first and opens first.
                File.WriteAllBytes(Path.Combine(folder, "a.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 5 });
                File.WriteAllBytes(Path.Combine(folder, "b.png"), new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, 1, 2 });

                // the JPEG decoders fail (Magick's message is kept), then the PNG one does
                AppCore pane = open(folder);
                Assert.True(item(pane).hasFailed());
                // For the first failure, the status text names the file.
                Assert.Contains("a.jpg", modelText(pane, "textStatus"));
                AppEntry.processCommand(AppCmds.CmdTypes.stepForward);
                AppHost.pump(() => pane.thePlaylist.pendingIndex < 0 && pane.thePlaylist.activeIndex == 1 && item(pane).hasFailed());
                Assert.Equal(item(pane).errorText, modelText(pane, "textStatus"));
                Assert.NotEqual("", item(pane).errorText);
                // The second picture's status is its own error; the first file's message is not
                // kept once the playlist steps on.
                Assert.DoesNotContain("a.jpg", item(pane).errorText);

                string empty = AppHost.folderWith();
                AppEntry.openFiles(new[] { empty });
                // Opening an empty folder shows no picture, so the wait checks only that the
                // playlist has switched to it.
                AppHost.pump(() => folderOf(pane) == empty);
                AppHost.frames();
                Assert.Equal(0, pane.thePlaylist.numEntries);
                Assert.Contains("No pictures found.", modelText(pane, "textMain"));
                // The message names the empty folder, so it matches the folder that was opened.
                Assert.Contains(Path.GetFileName(empty), modelText(pane, "textMain"));
            });
        }
    }
}
