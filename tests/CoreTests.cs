/*
 * Tests that drive the running program through AppEntry's key, wheel and file entry points on the
 * form's thread by way of AppHost.run. Each then lets timer frames run with AppHost.frames or pump
 * before it reads the pane's state. Zoom tests set a known scale first and compare against
 * neighbours in AppCore.kZoomLevel. Delete-query tests build a temporary folder of pictures, open
 * one, wait until shows() holds, answer the query, and check the files after run returns.
 * Preferences are checked with a second AppCore, and unit conversion needs no form.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using App.Core;
using App.Doc;
using Xunit;

namespace Gallery.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Passed as the flags of processKeyPress, so Delete (127) arrives as Shift+Delete, which
        /// these tests expect to open the delete query.
        /// </summary>
        const int kShift = 1;   // MyForm's shift bit

        // The pane shows a picture of folder (the playlist path of an opened file is written with '\\')
        static bool shows(string folder)
        {
            AppCore pane = AppHost.pane;
            // Holds only once the path matches, no file is pending (pendingIndex below zero) and
            // media is active, so pump waits until the opened picture is really shown; TrimEnd
            // lets a trailing separator still compare equal to folder.
            return pane.thePlaylist.playlistPath.Replace('\\', '/').TrimEnd('/') == folder && pane.thePlaylist.pendingIndex < 0 && pane.mediaIsActive();
        }

        [Fact]
        public void PlusKeyAndWheelStepThroughZoomLevels()
        {
            AppHost.run(() =>
            {
                AppCore pane = AppHost.pane;
                // Steps are measured from the index of 1.0, so the table must hold 1.0 with a
                // level on each side.
                int start = Array.IndexOf(AppCore.kZoomLevel, 1.0);
                pane.setValuef(AppCmds.ValuesFloat.zoomScale, 1.0);

                AppEntry.processKeyPress('+', 0);
                AppHost.frames();
                Assert.Equal(AppCore.kZoomLevel[start + 1], pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);

                // A wheel delta of +1.0 at (320, 240) must undo the '+' step and bring the scale
                // back to 1.0.
                AppEntry.processMouseWheel(1.0, 320, 240, 0);
                AppHost.frames();
                Assert.Equal(1.0, pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);

                AppEntry.processKeyPress('-', 0);
                AppHost.frames();
                Assert.Equal(AppCore.kZoomLevel[start - 1], pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);
            });
        }

        [Fact]
        public void ZoomInStopsAtTheLargestLevel()
        {
            AppHost.run(() =>
            {
                AppCore pane = AppHost.pane;
                double largest = AppCore.kZoomLevel[AppCore.kZoomLevelMaxIndex];
                pane.setValuef(AppCmds.ValuesFloat.zoomScale, largest);
                // A negative delta zooms in, the opposite of the +1.0 above; at the last index the
                // scale must stay unchanged.
                AppEntry.processMouseWheel(-1.0, 320, 240, 0);
                AppHost.frames();
                Assert.Equal(largest, pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);
            });
        }

        [Fact]
        public void ConfirmedDeleteQueryDeletesTheShownFile()
        {
            string folder = AppHost.folderWith("a.png", "b.png");
            string shown = null;
            AppHost.run(() =>
            {
                AppEntry.openFiles(new[] { Path.Combine(folder, "a.png") });
                AppHost.pump(() => shows(folder));
                // Records which of the two pictures is shown, so the check after run knows which
                // file must be gone.
                shown = Path.Combine(folder, AppHost.pane.thePlaylist.fileNames[AppHost.pane.thePlaylist.activeIndex]);

                AppEntry.processKeyPress((char)127, kShift);
                AppHost.frames();
                Assert.True(AppEntry.messageIsActive());

                AppEntry.processKeyPress('\r', 0);
                AppHost.frames();
                Assert.False(AppEntry.messageIsActive());
            });
            // Checked after run returns, once the form's thread has finished the body.
            Assert.False(File.Exists(shown));
            // The picture that was not shown remains, so exactly one file is left.
            Assert.Equal(1, Directory.GetFiles(folder).Length);
        }

        [Fact]
        public void EscapeDismissesTheDeleteQueryAndKeepsTheFile()
        {
            string folder = AppHost.folderWith("c.png");
            AppHost.run(() =>
            {
                AppEntry.openFiles(new[] { Path.Combine(folder, "c.png") });
                AppHost.pump(() => shows(folder));

                AppEntry.processKeyPress((char)127, kShift);
                AppHost.frames();
                Assert.True(AppEntry.messageIsActive());

                // Escape (27) must close the query without deleting.
                AppEntry.processKeyPress((char)27, 0);
                AppHost.frames();
                Assert.False(AppEntry.messageIsActive());
                // A later Enter must not reach the dismissed query; the check after run shows the
                // file survived.
                AppEntry.processKeyPress('\r', 0);
                AppHost.frames();
            });
            Assert.True(File.Exists(Path.Combine(folder, "c.png")));
        }

        // Ctrl+letter reaches the form as a control code; Ctrl+C's (3) is the core's Enter
        [Fact]
        public void CtrlCDuringTheDeleteQueryKeepsTheFileAndCtrlPStillOpensThePreview()
        {
            string folder = AppHost.folderWith("d.png");
            AppHost.run(() =>
            {
                Platform.MyForm form = Platform.MyForm.appInstance;
                // Calls the form's private glControl1_ handlers with the form as sender, so keys
                // pass through the form's own handling instead of going straight to AppEntry.
                Action<string, EventArgs> raise = (handler, args) => typeof(Platform.MyForm).GetMethod("glControl1_" + handler,
                    BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, args });
                AppEntry.openFiles(new[] { Path.Combine(folder, "d.png") });
                AppHost.pump(() => shows(folder));
                AppEntry.processKeyPress((char)127, kShift);
                AppHost.frames();

                // Ctrl stays down across the presses, so the codes below arrive as Ctrl+letter.
                raise("KeyDown", new KeyEventArgs(Keys.ControlKey));
                raise("KeyPress", new KeyPressEventArgs('\u0003'));
                AppHost.frames();
                // The query must still be up, so the Ctrl+C code was not taken as the confirming
                // Enter.
                Assert.True(AppEntry.messageIsActive());
                AppEntry.processKeyPress((char)27, 0);
                AppHost.frames();

                // 0x10 is Ctrl+P: the first press opens the preview, the second closes it, and
                // pump waits for each change.
                raise("KeyPress", new KeyPressEventArgs('\u0010'));
                AppHost.pump(() => AppHost.pane.printPreviewActive());
                raise("KeyPress", new KeyPressEventArgs('\u0010'));
                AppHost.pump(() => !AppHost.pane.printPreviewActive());
                raise("KeyUp", new KeyEventArgs(Keys.ControlKey));
            });
            Assert.True(File.Exists(Path.Combine(folder, "d.png")));
        }

        [Fact]
        public void PreferencesWrittenByOnePaneAreReadByTheNext()
        {
            AppHost.run(() =>
            {
                AppCore pane = AppHost.pane;
                // Each value is flipped from what is stored, so the test cannot pass just because
                // the new pane sees its default.
                int background = pane.getValuei(AppCmds.ValuesInt.background) == 5 ? 4 : 5;
                int moveMode = pane.getValuei(AppCmds.ValuesInt.moveMode360) == 2 ? 1 : 2;
                pane.setValuei(AppCmds.ValuesInt.background, background);
                pane.setValuei(AppCmds.ValuesInt.moveMode360, moveMode);

                // The test expects a newly built AppCore to see the values just set; the finally
                // block disposes it even when an assert fails.
                AppCore next = new AppCore();
                try
                {
                    Assert.Equal(background, next.getValuei(AppCmds.ValuesInt.background));
                    Assert.Equal(moveMode, next.getValuei(AppCmds.ValuesInt.moveMode360));
                }
                finally
                {
                    next.dispose();
                }
            });
        }

        [Fact]
        public void DocUnitsConvertPicasPointsAndMetricUnits()
        {
            // Worked numbers: 1 pica is 12 points, 6 picas make 1 inch, so a pica is screenDPI / 6
            // pixels, and 10 mm make 1 cm, each checked to 9 digits.
            Assert.Equal(12.0, DocUnits.convert(1.0, DocUnits.DocUnit.pica, DocUnits.DocUnit.point), 9);
            Assert.Equal(1.0, DocUnits.convert(12.0, DocUnits.DocUnit.point, DocUnits.DocUnit.pica), 9);
            Assert.Equal(1.0, DocUnits.convert(6.0, DocUnits.DocUnit.pica, DocUnits.DocUnit.inch), 9);
            Assert.Equal(DocUnits.screenDPI / 6.0, DocUnits.convert(1.0, DocUnits.DocUnit.pica, DocUnits.DocUnit.pixel), 9);
            Assert.Equal(1.0, DocUnits.convert(10.0, DocUnits.DocUnit.mm, DocUnits.DocUnit.cm), 9);
            Assert.Equal(10.0, DocUnits.convert(1.0, DocUnits.DocUnit.cm, DocUnits.DocUnit.mm), 9);
        }
    }
}
