/*
 * Drives the running program through AppHost and AppEntry the way a user does: opening folders,
 * stepping, changing files on disk, pasting, saving and quitting. It then checks the playlist and
 * the shown item of the pane AppHost hands out. Each test runs inside AppHost.run and waits with
 * AppHost.pump until a condition holds, because loading and folder watching finish on later turns
 * of the message loop. Private AppCore state such as activeItem and saveState is reached through
 * reflection. QuitTests sends Ctrl+Q to the form's key handler and checks that a window width was
 * stored.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using App.Core;
using Rendering.Core;
using Rendering.Platform;
using Xunit;

namespace Gallery.Tests
{
    /// <summary>
    /// Opening folders, stepping, watching and quitting, driven as the program runs them
    /// (AppHost).
    /// </summary>
    public class OpenFileTests
    {
        // Open a folder as a drop or the command line does, and wait until its entry is loaded
        static AppCore open(string folder)
        {
            AppCore core = AppHost.pane;
            AppEntry.openFiles(new[] { folder });
            // A negative pendingIndex means no entry is still waiting to load, so the folder is
            // both listed and shown when the pump returns.
            AppHost.pump(() => core.thePlaylist.playlistPath == folder && core.thePlaylist.pendingIndex < 0);
            return core;
        }

        static string[] entries(AppCore core)
        {
            string[] names = new string[core.thePlaylist.numEntries];
            // fileNames can be longer than the playlist, so only the first numEntries names are
            // copied.
            Array.Copy(core.thePlaylist.fileNames, names, names.Length);
            return names;
        }

        [Fact]
        public void OpeningAFolderListsItsPicturesInNaturalOrderAndShowsTheFirst()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith("img10.png", "img2.png", "img1.png");
                // The text file must not be listed; only the three pictures are expected.
                File.WriteAllText(Path.Combine(folder, "notes.txt"), "not a picture");

                AppCore core = open(folder);

                // Natural order compares the digits as numbers, so img2 comes before img10, unlike
                // a plain string sort.
                Assert.Equal(new[] { "img1.png", "img2.png", "img10.png" }, entries(core));
                Assert.Equal(0, core.thePlaylist.activeIndex);
            });
        }

        [Fact]
        public void SteppingWrapsAroundBothEnds()
        {
            AppHost.run(() =>
            {
                AppCore core = open(AppHost.folderWith("a.png", "b.png", "c.png"));

                // Stepping back from the first of three entries wraps to index 2, and stepping
                // forward from there wraps to 0.
                AppEntry.processCommand(AppCmds.CmdTypes.stepBack);
                AppHost.pump(() => core.thePlaylist.activeIndex == 2);
                AppEntry.processCommand(AppCmds.CmdTypes.stepForward);
                AppHost.pump(() => core.thePlaylist.activeIndex == 0);
            });
        }

        [Fact]
        public void APictureAddedToTheFolderAppearsInThePlaylist()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith("a.png", "c.png");
                AppCore core = open(folder);

                AppHost.writePicture(Path.Combine(folder, "b.png"));
                AppHost.pump(() => core.thePlaylist.convertFileNameToIndex("b.png") >= 0);
                // After b.png shows up, more watcher events are given time to arrive, so a second
                // listing of the same file would show in the assertion.
                Thread.Sleep(500);
                Application.DoEvents();

                Assert.Equal(new[] { "a.png", "b.png", "c.png" }, entries(core));
            });
        }

        [Fact]
        public void TheShownPictureOverwrittenWithAnotherSizeTakesItsNewSize()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith("a.png");
                AppCore core = open(folder);
                // activeItem is private, so reflection reaches the item that holds the shown
                // picture's texture.
                App.Doc.DocItem item = (App.Doc.DocItem)typeof(AppCore).GetField("activeItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(core);
                AppHost.pump(() => item.textureIsReady(false));

                using (System.Drawing.Bitmap picture = new System.Drawing.Bitmap(2, 8))
                    picture.Save(Path.Combine(folder, "a.png"), System.Drawing.Imaging.ImageFormat.Png);
                // The texture's width changing to 2 shows that the file was reloaded; frames then
                // lets the item take over the new size.
                AppHost.pump(() => CoreTextures.getTexture(item.textureIndex)?.specWidth == 2);
                AppHost.frames();

                Assert.Equal(8, item.textureHeight);
            });
        }

        // As editors save: a new file renamed onto the listed name, then d.png marks the end
        [Fact]
        public void AFileRenamedOntoAListedNameIsListedOnce()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith("a.png", "c.png");
                AppCore core = open(folder);

                AppHost.writePicture(Path.Combine(folder, "c.png.tmp"));
                // The file is first written under a temporary name and then renamed onto c.png
                // with mv, so the watcher sees a rename rather than a write.
                System.Diagnostics.Process.Start("mv", "-f " + folder + "/c.png.tmp " + folder + "/c.png").WaitForExit();
                // d.png is written after the rename, so once it is listed the rename's events have
                // been handled as well; c.png must then appear only once.
                AppHost.writePicture(Path.Combine(folder, "d.png"));
                AppHost.pump(() => core.thePlaylist.convertFileNameToIndex("d.png") >= 0);

                Assert.Equal(new[] { "a.png", "c.png", "d.png" }, entries(core));
            });
        }

        [Fact]
        public void DeletingTheShownPictureShowsTheNextOne()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith("a.png", "b.png");
                AppCore core = open(folder);

                File.Delete(Path.Combine(folder, "a.png"));
                // Both conditions must hold: the entry is gone, and b.png has finished loading in
                // its place.
                AppHost.pump(() => core.thePlaylist.numEntries == 1 && core.thePlaylist.pendingIndex < 0);

                Assert.Equal(new[] { "b.png" }, entries(core));
                Assert.Equal(0, core.thePlaylist.activeIndex);
            });
        }

        [Fact]
        public void ATiffIsShownThroughMagickBesideTheWindowsGLib()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith();
                using (System.Drawing.Bitmap picture = new System.Drawing.Bitmap(6, 4))
                    picture.Save(Path.Combine(folder, "a.tif"), System.Drawing.Imaging.ImageFormat.Tiff);
                AppCore core = open(folder);

                AppHost.pump(() => core.mediaIsActive());
            });
        }

        [Fact]
        public void PastingTextThatIsNoPathKeepsTheFolder()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith("a.png");
                AppCore core = open(folder);

                // Text that is not a path must leave the open folder as it is.
                AppEntry.clipboardPaste("no such picture");
                Application.DoEvents();

                Assert.Equal(folder, core.thePlaylist.playlistPath);
            });
        }

        [Fact]
        public void ReadyToQuitIsFalseWhileASaveRuns()
        {
            AppHost.run(() =>
            {
                AppCore core = AppHost.pane;
                FieldInfo saveState = typeof(AppCore).GetField("saveState", BindingFlags.NonPublic | BindingFlags.Instance);

                // While saveState says saving, readyToQuit must refuse; once it is back to none,
                // quitting is allowed.
                saveState.SetValue(core, MyBitmap.bitmapSaveState.saving);
                Assert.False(core.readyToQuit(false));

                saveState.SetValue(core, MyBitmap.bitmapSaveState.none);
                Assert.True(core.readyToQuit(false));
            });
        }

        // Pictures from two folders (a command line or a drop) open as one playlist in the folder
        // above both, showing the first; Unix paths have no backslash
        [Fact]
        public void PicturesFromTwoFoldersOpenInTheFolderAboveBoth()
        {
            AppHost.run(() =>
            {
                // x and y lie in sibling folders a and b, so top is the nearest folder that holds
                // both.
                string top = AppHost.folderWith(), x = Path.Combine(top, "a", "x.png"), y = Path.Combine(top, "b", "y.png");
                Directory.CreateDirectory(Path.GetDirectoryName(x));
                Directory.CreateDirectory(Path.GetDirectoryName(y));
                AppHost.writePicture(x);
                AppHost.writePicture(y);
                AppCore core = AppHost.pane;

                AppEntry.openFiles(new[] { x, y });
                // The playlist path ends in "/" and the entries are relative to it with forward
                // slashes, such as "a/x.png".
                AppHost.pump(() => core.thePlaylist.playlistPath == top + "/" && core.thePlaylist.pendingIndex < 0 && core.mediaIsActive());
                Assert.Equal(new[] { "a/x.png", "b/y.png" }, entries(core));

                AppEntry.processCommand(AppCmds.CmdTypes.stepForward);
                // Stepping forward crosses into the other folder and must show y.png.
                AppHost.pump(() => core.thePlaylist.activeIndex == 1 && core.mediaIsActive());
            });
        }
    }
    /// <summary>
    /// In a process of its own, as it ends the program: Ctrl+Q as MyForm hands it.
    /// </summary>
    public class QuitTests
    {
        [Fact]
        public void CtrlQClosesTheWindowAndStoresItsBounds()
        {
            AppHost.run(() =>
            {
                Platform.MyForm form = Platform.MyForm.appInstance;
                // Writing -1 first means a positive width read back afterwards can only have been
                // stored when the window closed.
                Tools.Platform.MyPrefs.writeInt("window_width", -1);
                MethodInfo keyDown = typeof(Platform.MyForm).GetMethod("glControl1_KeyDown", BindingFlags.NonPublic | BindingFlags.Instance);
                // The Control key is sent before Q so the handler sees Ctrl+Q, as it would from
                // the keyboard.
                keyDown.Invoke(form, new object[] { form, new KeyEventArgs(Keys.ControlKey) });
                keyDown.Invoke(form, new object[] { form, new KeyEventArgs(Keys.Q) });

                // The test waits for the form to be disposed, and the stored width is read after
                // that.
                AppHost.pump(() => form.IsDisposed);
                Assert.True(Tools.Platform.MyPrefs.readInt("window_width", -1) > 0);
            });
        }
    }
}
