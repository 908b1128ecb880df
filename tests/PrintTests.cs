using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using App.Doc;
using Rendering.Core;
using Rendering.Platform;
using Tools.Platform;
using Xunit;

namespace Gallery.Tests
{
    // The print job from MyPrint down: the paper specs come from the CUPS default printer (the
    // stand-in PDF queue started by .ci/run), the picture is laid out on the page by the program's
    // own DocPage/DocItem code as AppCore's print preview does (page = paper, fit in margins), and
    // MyPrint.printDocument prints it. The page cups-pdf writes to $HOME/PDF is rendered by pdftoppm
    // at 50 dpi (half a pixel per hundredth of an inch) and the picture is looked for there.
    public class PrintTests
    {
        static string Run(string file, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(info))
            {
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        static void WaitForSpecs(MyPrint print)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (print.obtainingSpecs && clock.Elapsed.TotalSeconds < 30)
                Thread.Sleep(10);
            Assert.False(print.obtainingSpecs, "the printer's specs never arrived");
        }

        // Prints a 200 x 100 picture (left half red, right half blue) turned by `angle` and returns
        // the printed page at 50 dpi with the box (in pixels) the layout gave the picture.
        static Bitmap PrintPicture(MyPrint print, double angle, out RectangleF expected)
        {
            string name = "gallery-print-" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(Path.GetTempPath(), name);
            Directory.CreateDirectory(folder);
            using (Bitmap bitmap = new Bitmap(200, 100))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Red);
                g.FillRectangle(Brushes.Blue, 100, 0, 100, 100);
                bitmap.Save(Path.Combine(folder, "print.png"), System.Drawing.Imaging.ImageFormat.Png);
            }
            // A loaded texture slot, as the shown picture has one.
            int index = CoreTextures.registerTexture(folder, "print.png", true, false, false);
            CoreTextures.theTextures[index].theTexture = new MyTexture();
            CoreTextures.theTextures[index].textureStatus = CoreTextures.textureState.readyToRender;

            // AppCore's preview layout: togglePrint and obtainPaperSpecs.
            DocDocument doc = new DocDocument();
            DocPage page = new DocPage(doc);
            DocItem item = new DocItem(page);
            doc.activePage = page;
            page.activeItem = item;
            item.setTexture(index);
            item.aspectRatio = 2.0;
            page.unitHardMarginL = DocUnits.convert(print.hardMarginL, DocUnits.DocUnit.inch100th, doc.unitStorage);
            page.unitHardMarginR = DocUnits.convert(print.hardMarginR, DocUnits.DocUnit.inch100th, doc.unitStorage);
            page.unitHardMarginB = DocUnits.convert(print.hardMarginB, DocUnits.DocUnit.inch100th, doc.unitStorage);
            page.unitHardMarginT = DocUnits.convert(print.hardMarginT, DocUnits.DocUnit.inch100th, doc.unitStorage);
            page.setPageRadius(print.paperSizeX / 2.0, print.paperSizeY / 2.0, DocUnits.DocUnit.inch100th);
            item.setAngle(angle, false);
            item.setPictureSize(App.Menus.MenuPictureSize.Values.fitInMargins);
            item.setAngle(angle, false);

            string pdfFolder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Func<FileInfo[]> pdfs = () => Directory.Exists(pdfFolder) ? new DirectoryInfo(pdfFolder).GetFiles("*.pdf") : new FileInfo[0];
            string[] before = pdfs().Select(f => f.Name).ToArray();
            print.theDoc = doc;
            Assert.True(print.printDocument());

            float x = (float)((page.unitRadius.x + item.unitCenter.x) / 2), y = (float)((page.unitRadius.y - item.unitCenter.y) / 2);
            float rx = (float)(item.rotatedRadius.x / 2), ry = (float)(item.rotatedRadius.y / 2);
            expected = RectangleF.FromLTRB(x - rx, y - ry, x + rx, y + ry);

            // The job's file is the new one in $HOME/PDF; it is done once its size holds still.
            FileInfo pdf = null;
            long size = -1;
            for (int i = 0; i < 600; i++)
            {
                Thread.Sleep(100);
                pdf = pdfs().FirstOrDefault(f => !before.Contains(f.Name));
                if (pdf != null && pdf.Length > 0 && pdf.Length == size) break;
                size = pdf == null ? -1 : pdf.Length;
            }
            Assert.NotNull(pdf);
            string png = Path.Combine(folder, "page");
            Run("pdftoppm", "-png -r 50 -singlefile \"" + pdf.FullName + "\" \"" + png + "\"");
            using (Bitmap printed = new Bitmap(png + ".png"))
                return new Bitmap(printed);
        }

        // Bounds and mean y of the pixels close to a colour.
        static RectangleF Find(Bitmap page, Color c, out float meanY)
        {
            int l = int.MaxValue, t = int.MaxValue, r = -1, b = -1, n = 0;
            long sumY = 0;
            for (int y = 0; y < page.Height; y++)
                for (int x = 0; x < page.Width; x++)
                {
                    Color p = page.GetPixel(x, y);
                    if (Math.Abs(p.R - c.R) + Math.Abs(p.G - c.G) + Math.Abs(p.B - c.B) > 90) continue;
                    l = Math.Min(l, x); t = Math.Min(t, y); r = Math.Max(r, x + 1); b = Math.Max(b, y + 1);
                    sumY += y; n++;
                }
            meanY = n == 0 ? 0 : (float)sumY / n;
            return n == 0 ? RectangleF.Empty : RectangleF.FromLTRB(l, t, r, b);
        }

        // The picture fills the expected box to within 3 pixels; returns the mean y of red minus blue.
        static float AssertPrintedAt(Bitmap page, RectangleF expected)
        {
            float redY, blueY;
            RectangleF red = Find(page, Color.Red, out redY), blue = Find(page, Color.Blue, out blueY);
            Assert.False(red.IsEmpty || blue.IsEmpty, "the picture is not on the printed page");
            RectangleF printed = RectangleF.Union(red, blue);
            Assert.InRange(printed.Left, expected.Left - 3, expected.Left + 3);
            Assert.InRange(printed.Top, expected.Top - 3, expected.Top + 3);
            Assert.InRange(printed.Right, expected.Right - 3, expected.Right + 3);
            Assert.InRange(printed.Bottom, expected.Bottom - 3, expected.Bottom + 3);
            return redY - blueY;
        }

        [Fact]
        public void PrintedPageHoldsThePictureWhereThePreviewPlacedIt()
        {
            MyPrint print = new MyPrint(false);
            try
            {
                WaitForSpecs(print);
                Assert.Equal(Run("lpstat", "-d").Split(':').Last().Trim(), print.printerName);
                Assert.NotEqual("", print.paperName);
                RectangleF expected;
                // A quarter turn counter-clockwise puts the red left half below the blue right half.
                using (Bitmap page = PrintPicture(print, 90, out expected))
                {
                    Assert.InRange(page.Width, print.paperSizeX / 2 - 1, print.paperSizeX / 2 + 1);
                    Assert.InRange(page.Height, print.paperSizeY / 2 - 1, print.paperSizeY / 2 + 1);
                    Assert.True(AssertPrintedAt(page, expected) > 10);
                }
            }
            finally
            {
                print.dispose();
            }
        }

        [Fact]
        public void LandscapePrintsOnATurnedSheetWithThePictureInPlace()
        {
            MyPrint print = new MyPrint(false);
            try
            {
                WaitForSpecs(print);
                double portraitX = print.paperSizeX;
                print.setLandscape(true, false);
                WaitForSpecs(print);
                Assert.True(print.landscape);
                Assert.Equal(portraitX, print.paperSizeY);
                RectangleF expected;
                using (Bitmap page = PrintPicture(print, 0, out expected))
                {
                    Assert.True(page.Width > page.Height);
                    Assert.True(Math.Abs(AssertPrintedAt(page, expected)) < 2);
                }
            }
            finally
            {
                print.dispose();
            }
        }
    }
}
