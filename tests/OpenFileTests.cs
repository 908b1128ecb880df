using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

using App.Core;
using Rendering.Platform;
using Xunit;

namespace Gallery.Tests
{
    /// <summary>
    /// Opening folders, stepping, watching and quitting, driven as the program runs them: one
    /// MyForm (run under xvfb-run) whose GL control holds the context and whose timer calls
    /// AppEntry.processFrame and renderFrame. The form lives on one thread for all tests.
    /// </summary>
    public class OpenFileTests
    {
        static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();
        static Platform.MyForm form;

        static OpenFileTests()
        {
            Thread ui = new Thread(() => { foreach (Action work in uiWork.GetConsumingEnumerable()) work(); });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        // Run a test body on the form's thread
        static void onUi(Action body)
        {
            ExceptionDispatchInfo failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                uiWork.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            failure?.Throw();
        }

        // Let the form run frames until done() holds
        static void pump(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 60, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        static AppCore pane()
        {
            if (form == null)
            {
                form = new Platform.MyForm(new string[0]);
                form.Show();
            }
            pump(AppEntry.isDoneStartup);
            return ((AppCore[])typeof(AppEntry).GetField("appInstance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[0];
        }

        static string folderWith(params string[] names)
        {
            string folder = Path.Combine(Path.GetTempPath(), "gallery-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string name in names)
                writePicture(Path.Combine(folder, name));
            return folder;
        }

        static void writePicture(string path)
        {
            using (Bitmap picture = new Bitmap(4, 4))
                picture.Save(path, ImageFormat.Png);
        }

        // Open a folder as a drop or the command line does, and wait until its entry is loaded
        static AppCore open(string folder)
        {
            AppCore core = pane();
            AppEntry.openFiles(new[] { folder });
            pump(() => core.thePlaylist.playlistPath == folder && core.thePlaylist.pendingIndex < 0);
            return core;
        }

        static string[] entries(AppCore core)
        {
            string[] names = new string[core.thePlaylist.numEntries];
            Array.Copy(core.thePlaylist.fileNames, names, names.Length);
            return names;
        }

        [Fact]
        public void OpeningAFolderListsItsPicturesInNaturalOrderAndShowsTheFirst()
        {
            onUi(() =>
            {
                string folder = folderWith("img10.png", "img2.png", "img1.png");
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a picture");

                AppCore core = open(folder);

                Assert.Equal(new[] { "img1.png", "img2.png", "img10.png" }, entries(core));
                Assert.Equal(0, core.thePlaylist.activeIndex);
            });
        }

        [Fact]
        public void SteppingWrapsAroundBothEnds()
        {
            onUi(() =>
            {
                AppCore core = open(folderWith("a.png", "b.png", "c.png"));

                AppEntry.processCommand(AppCmds.CmdTypes.stepBack);
                pump(() => core.thePlaylist.activeIndex == 2);
                AppEntry.processCommand(AppCmds.CmdTypes.stepForward);
                pump(() => core.thePlaylist.activeIndex == 0);
            });
        }

        [Fact]
        public void APictureAddedToTheFolderAppearsInThePlaylist()
        {
            onUi(() =>
            {
                string folder = folderWith("a.png", "c.png");
                AppCore core = open(folder);

                writePicture(Path.Combine(folder, "b.png"));
                pump(() => core.thePlaylist.convertFileNameToIndex("b.png") >= 0);
                Thread.Sleep(500);
                Application.DoEvents();

                Assert.Equal(new[] { "a.png", "b.png", "c.png" }, entries(core));
            });
        }

        [Fact]
        public void DeletingTheShownPictureShowsTheNextOne()
        {
            onUi(() =>
            {
                string folder = folderWith("a.png", "b.png");
                AppCore core = open(folder);

                File.Delete(Path.Combine(folder, "a.png"));
                pump(() => core.thePlaylist.numEntries == 1 && core.thePlaylist.pendingIndex < 0);

                Assert.Equal(new[] { "b.png" }, entries(core));
                Assert.Equal(0, core.thePlaylist.activeIndex);
            });
        }

        [Fact]
        public void PastingTextThatIsNoPathKeepsTheFolder()
        {
            onUi(() =>
            {
                string folder = folderWith("a.png");
                AppCore core = open(folder);

                AppEntry.clipboardPaste("no such picture");
                Application.DoEvents();

                Assert.Equal(folder, core.thePlaylist.playlistPath);
            });
        }

        [Fact]
        public void ReadyToQuitIsFalseWhileASaveRuns()
        {
            onUi(() =>
            {
                AppCore core = pane();
                FieldInfo saveState = typeof(AppCore).GetField("saveState", BindingFlags.NonPublic | BindingFlags.Instance);

                saveState.SetValue(core, MyBitmap.bitmapSaveState.saving);
                Assert.False(core.readyToQuit(false));

                saveState.SetValue(core, MyBitmap.bitmapSaveState.none);
                Assert.True(core.readyToQuit(false));
            });
        }
    }
}
