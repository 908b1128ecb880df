/*
 * Tests slideshows, animated pictures, cubemaps and folder browsing by calling the pane's menu
 * values and commands as the menus and keyboard do. Each test runs inside AppHost.run and pumps
 * the message loop until a condition on the playlist or textures holds. Many conditions come from
 * status bits, where bit value 1 reads as the checked state of a command or menu item. The
 * slideshow settings live on the pane AppHost hands out, so slideshow tests begin, and some end,
 * with slideshowReset. Helpers write PNGs and animated PNGs into folders from AppHost.folderWith.
 * A timer answers the Save dialog, and reflection reads private AppCore fields.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using App.Core;
using App.Menus;
using Rendering.Core;
using Rendering.FileIO;
using Rendering.Mathe;
using Rendering.Model;
using Rendering.Platform;
using Xunit;

namespace Gallery.Tests
{
    /// <summary>
    /// Slideshows, animations, cubemaps and folder browsing, driven through the menus and
    /// commands MyForm hands the program (AppHost).
    /// </summary>
    public class PlayTests
    {
        static AppCore pane => AppHost.pane;

        /// <summary>
        /// Reads a private AppCore field, such as activeItem or modelMedia3D, from the current
        /// pane.
        /// </summary>
        static object field(string name) => typeof(AppCore).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pane);

        /// <summary>
        /// Playlist paths can use backslashes or end in a separator, so both sides are reduced to
        /// one form before comparing; "C:\\a\\" and "C:/a" both become "C:/a".
        /// </summary>
        static string norm(string path) => path.Replace('\\', '/').TrimEnd('/');

        /// <summary>
        /// A folder counts as shown only once the playlist is on it, no entry is pending and the
        /// media is active.
        /// </summary>
        static bool shows(string folder) => norm(pane.thePlaylist.playlistPath) == norm(folder) && pane.thePlaylist.pendingIndex < 0 && pane.mediaIsActive();

        // Open a file or folder as a drop does and wait until folder's picture is shown
        static void open(string path, string folder)
        {
            AppEntry.openFiles(new[] { path });
            AppHost.pump(() => shows(folder));
        }

        /// <summary>
        /// Only the first numEntries names are real entries; the rest of the array is ignored.
        /// </summary>
        static string[] entries() => pane.thePlaylist.fileNames.Take(pane.thePlaylist.numEntries).ToArray();

        static string shownName() => pane.thePlaylist.fileNames[pane.thePlaylist.activeIndex];

        /// <summary>
        /// Bit value 1 of the slideshow command's status is read as the playing state.
        /// </summary>
        static bool playing => (pane.getCommandStatus(AppCmds.CmdTypes.toggleSlideshow) & 1) != 0;

        // The slideshow menu's play/pause button
        static void playButton() => pane.setValuei(AppCmds.ValuesInt.slideshow, (int)MenuSlideshow.Values.numValues);

        // A slideshow menu checkbox (shuffle, subfolders), clicked when it is not as wanted
        static void option(MenuSlideshow.Values item, bool on)
        {
            // Setting an item's index toggles it, so the item is clicked only when bit 1 of its
            // status differs from the wanted state.
            if (((pane.getValueiStatus(AppCmds.ValuesInt.slideshow, (int)item) & 1) != 0) != on)
                pane.setValuei(AppCmds.ValuesInt.slideshow, (int)item);
        }

        // No slideshow running, shuffle and subfolders off, one second per picture
        static void slideshowReset()
        {
            // Pressing play while stopped would start a slideshow, so the button is pressed only
            // while playing.
            if (playing)
                playButton();
            option(MenuSlideshow.Values.shuffle, false);
            option(MenuSlideshow.Values.subFolders, false);
            // An interval of 1 gives the one second per picture that the timing checks expect.
            pane.setValuei(AppCmds.ValuesInt.slideshowInterval, 1);
        }

        static void writePicture(string path, Color color)
        {
            using (Bitmap picture = new Bitmap(8, 6))
            {
                using (Graphics g = Graphics.FromImage(picture))
                    g.Clear(color);
                picture.Save(path, ImageFormat.Png);
            }
        }

        // An animated PNG of one frame per colour, delay hundredths of a second each, joined by the
        // program's PNG writer
        static void writeApng(string path, int delay, params Color[] colors)
        {
            PngImage apng = new PngImage();
            foreach (Color color in colors)
                using (Bitmap frame = new Bitmap(8, 6))
                {
                    using (Graphics g = Graphics.FromImage(frame))
                        g.Clear(color);
                    MemoryStream stream = new MemoryStream();
                    frame.Save(stream, ImageFormat.Png);
                    stream.Position = 0;
                    // Each frame's delay is delay over 100 seconds, so a delay of 10 is 0.1 s, and
                    // four such frames last 0.4 s.
                    apng.addFrame(stream, 0, 0, delay, 100, PngDisposeOps.none, PngBlendOps.source);
                }
            // The frames are drawn with no disposal and source blending, so each frame replaces
            // the last one completely.
            apng.saveFile(path, false);
        }

        // Open a folder with a four-frame animation and wait until all its frames are made
        static void showAnimation()
        {
            string folder = AppHost.folderWith();
            writeApng(Path.Combine(folder, "anim.png"), 10, Color.Red, Color.Lime, Color.Blue, Color.White);
            open(folder, folder);
            // Frames can still be loading after the picture is shown, and the frame checks need
            // all of them.
            AppHost.pump(() => !shownTexture().animIsStillLoading());
        }

        static MyTexture shownTexture()
        {
            App.Doc.DocItem item = (App.Doc.DocItem)field("activeItem");
            return CoreTextures.getTexture(item.textureIndex);
        }

        // The folder a.png, sub/b.png, sub/deeper/c.png
        static string subfolderTree()
        {
            string folder = AppHost.folderWith("a.png");
            Directory.CreateDirectory(Path.Combine(folder, "sub", "deeper"));
            AppHost.writePicture(Path.Combine(folder, "sub", "b.png"));
            AppHost.writePicture(Path.Combine(folder, "sub", "deeper", "c.png"));
            return folder;
        }

        // Types path into the Save dialog the next command opens and presses its Save button
        static Timer answerSaveDialog(string path)
        {
            // A WinForms timer ticks on the message loop, so it keeps polling while the dialog is
            // open; it is started before the command so it is already running when the dialog
            // appears.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // The dialog is recognised by an editable combo box for the file name and an
                    // accept button; forms without both are skipped.
                    ComboBox name = form.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle != ComboBoxStyle.DropDownList);
                    if (name == null || !(form.AcceptButton is Button save))
                        continue;
                    // The timer stops before the click, so the dialog is answered only once.
                    timer.Stop();
                    name.Text = path;
                    save.PerformClick();
                }
            };
            timer.Start();
            return timer;
        }

        // Job 8: the slideshow

        [Fact]
        public void SlideshowStepsToTheNextPictureAfterItsInterval()
        {
            AppHost.run(() =>
            {
                slideshowReset();
                string folder = AppHost.folderWith("a.png", "b.png", "c.png");
                open(folder, folder);

                playButton();
                // The first step only shows that the slideshow runs; the timer starts there so the
                // next step measures a full interval.
                AppHost.pump(() => pane.thePlaylist.activeIndex == 1 && pane.mediaIsActive());
                Stopwatch clock = Stopwatch.StartNew();
                AppHost.pump(() => pane.thePlaylist.activeIndex == 2);
                // With a one-second interval, the second step must come between 0.8 and 3 seconds
                // later.
                Assert.InRange(clock.Elapsed.TotalSeconds, 0.8, 3.0);

                playButton();
                Assert.False(playing);
                clock.Restart();
                // After pausing, 1.5 seconds pass with no step away from index 2.
                AppHost.pump(() => clock.Elapsed.TotalSeconds > 1.5);
                Assert.Equal(2, pane.thePlaylist.activeIndex);
            });
        }

        [Fact]
        public void ShuffledSlideshowPlaysEveryPictureInANewOrder()
        {
            AppHost.run(() =>
            {
                slideshowReset();
                string[] names = Enumerable.Range(0, 10).Select(i => "p" + i + ".png").ToArray();
                string folder = AppHost.folderWith(names);
                // The slideshow starts from p3.png, which must stay first after shuffling.
                open(Path.Combine(folder, "p3.png"), folder);

                option(MenuSlideshow.Values.shuffle, true);
                playButton();
                AppHost.pump(() => pane.thePlaylist.activeIndex == 1 && pane.mediaIsActive());

                string[] shuffled = entries();
                Assert.Equal("p3.png", shuffled[0]);
                // The shuffle keeps every name, once each, but must change the sorted order of the
                // ten.
                Assert.Equal(names.OrderBy(n => n), shuffled.OrderBy(n => n));
                Assert.NotEqual(names, shuffled);

                playButton();
                option(MenuSlideshow.Values.shuffle, false);
                // Turning shuffle off puts the entries back in sorted order.
                Assert.Equal(names, entries());
            });
        }

        [Fact]
        public void SubfolderSlideshowPlaysThePicturesOfSubfolders()
        {
            AppHost.run(() =>
            {
                slideshowReset();
                string folder = subfolderTree();
                open(folder, folder);

                option(MenuSlideshow.Values.subFolders, true);
                playButton();
                // With subfolders on, b.png and c.png from the nested folders join a.png, and the
                // wait ends once the slideshow reaches the third picture.
                AppHost.pump(() => pane.thePlaylist.numEntries == 3 && pane.thePlaylist.activeIndex == 2 && pane.mediaIsActive());

                // Subfolder entries are listed relative to the opened folder with backslashes.
                Assert.Equal(new[] { "a.png", "sub\\b.png", "sub\\deeper\\c.png" }, entries());
                slideshowReset();
            });
        }

        // Job 9: animated pictures

        [Fact]
        public void AnimatedPictureStepsThroughItsFrames()
        {
            AppHost.run(() =>
            {
                showAnimation();

                // The four colours written by showAnimation give four frames.
                Assert.Equal(4.0, pane.getValuef(AppCmds.ValuesFloat.numFrames));
                bool[] seen = new bool[4];
                AppHost.pump(() =>
                {
                    // The current frame is sampled on every pump until each of the four indexes
                    // has been seen.
                    seen[(int)pane.getValuef(AppCmds.ValuesFloat.currentFrame)] = true;
                    return seen.All(s => s);
                });
            });
        }

        [Fact]
        public void UncheckingSetAllFramesHoldsTheFrameTheSliderPicks()
        {
            AppHost.run(() =>
            {
                showAnimation();
                // Value 1 of the animation menu opens a message that stays active during the steps
                // below.
                pane.setValuei(AppCmds.ValuesInt.animation, 1);
                Assert.True(AppEntry.messageIsActive());

                AppEntry.processCommand(AppCmds.CmdTypes.toggleAllFrames);
                // With all frames switched off, the frame the slider picks must stay put over
                // several frames.
                pane.setValuef(AppCmds.ValuesFloat.currentFrame, 2);
                AppHost.frames();
                AppHost.frames();
                AppHost.frames();
                Assert.Equal(2.0, pane.getValuef(AppCmds.ValuesFloat.currentFrame));

                AppEntry.processCommand(AppCmds.CmdTypes.toggleAllFrames);
                // Turning all frames back on restarts playback, so the frame moves away from 2.
                AppHost.pump(() => pane.getValuef(AppCmds.ValuesFloat.currentFrame) != 2.0);
                // Character 27 is Escape, which closes the message.
                AppEntry.processKeyPress((char)27, 0);
                AppHost.frames();
                Assert.False(AppEntry.messageIsActive());
            });
        }

        [Fact]
        public void SpeedDialogDelaySetsTheTimeOfEveryFrame()
        {
            AppHost.run(() =>
            {
                showAnimation();
                pane.setValuei(AppCmds.ValuesInt.animation, 1);
                // The dialog starts at the file's own delay of 10 hundredths.
                Assert.Equal(10.0, pane.getValuef(AppCmds.ValuesFloat.delay));

                // The slider takes an index into kAnimDelay, so the index of 50 is looked up
                // rather than passing 50.
                pane.setValuef(AppCmds.ValuesFloat.delaySlider, Array.IndexOf(AppCore.kAnimDelay, 50));
                AppEntry.processKeyPress('\r', 0);
                AppHost.frames();

                Assert.False(AppEntry.messageIsActive());
                MyTexture animation = shownTexture();
                // Four frames at 50 hundredths each give 0.5 s per frame and 2.0 s in all.
                Assert.Equal(2.0, animation.animGetDuration(), 3);
                Assert.Equal(0.5, animation.animGetFrameDelay(3), 3);
            });
        }

        [Fact]
        public void CreatedAnimationHoldsEveryPictureAsAFrameAndSavesAsGif()
        {
            // The three pictures are written before the program starts, so the folder is complete
            // when it is opened.
            string folder = AppHost.folderWith();
            string saved = Path.Combine(folder, "made.gif");
            Color[] colors = { Color.Red, Color.Lime, Color.Blue };
            for (int i = 0; i < colors.Length; i++)
                writePicture(Path.Combine(folder, "f" + i + ".png"), colors[i]);
            AppHost.run(() =>
            {
                open(folder, folder);

                // Value 0 of the animation menu asks about making an animation from the folder;
                // Enter confirms it.
                pane.setValuei(AppCmds.ValuesInt.animation, 0);
                Assert.True(AppEntry.messageIsActive());
                AppEntry.processKeyPress('\r', 0);
                // The wait covers the playlist turning into an animation, its media being active
                // and a message being shown again.
                AppHost.pump(() => pane.thePlaylist.isAnimCreation && pane.mediaIsActive() && AppEntry.messageIsActive());
                Assert.Equal(3.0, pane.getValuef(AppCmds.ValuesFloat.numFrames));
                // Enter closes that message before saving.
                AppEntry.processKeyPress('\r', 0);
                AppHost.frames();

                using (Timer dialog = answerSaveDialog(saved))
                    AppEntry.processCommand(AppCmds.CmdTypes.saveAs);
                // Besides the file existing, bit value 2 of the abort command's status must be set
                // before the program is left.
                AppHost.pump(() => File.Exists(saved) && (pane.getCommandStatus(AppCmds.CmdTypes.abort) & 2) != 0);
            });
            // The GIF is read after the program has finished, so the file is complete.
            using (Bitmap gif = new Bitmap(saved))
            {
                Assert.Equal(3, gif.GetFrameCount(FrameDimension.Time));
                for (int i = 0; i < colors.Length; i++)
                {
                    gif.SelectActiveFrame(FrameDimension.Time, i);
                    // Pixel (4, 3) lies inside the 8 by 6 frame, and each frame must keep its
                    // picture's colour in file order.
                    Assert.Equal(colors[i].ToArgb(), gif.GetPixel(4, 3).ToArgb());
                }
            }
        }

        // Job 3: six face files as a cubemap

        [Fact]
        public void SixFaceFilesShowAsOneCubemap()
        {
            string[] faces = { "sky_px.png", "sky_nx.png", "sky_py.png", "sky_ny.png", "sky_pz.png", "sky_nz.png" };
            // The faces are written in reverse order, so the order in which they are listed cannot
            // produce the expected face order.
            string folder = AppHost.folderWith(Enumerable.Reverse(faces).ToArray());
            AppHost.run(() =>
            {
                open(Path.Combine(folder, "sky_pz.png"), folder);
                Assert.Equal(MathUV360.cubemap, pane.getType360(true));

                AppEntry.processCommand(AppCmds.CmdTypes.toggle360UI);
                try
                {
                    Assert.True(pane.isViewing360());
                    // Material 2 of the 3D model holds the cubemap as its background3D texture.
                    int cube = ((MdlModel)field("modelMedia3D")).materialArray[2].getTexture(MdlMaterial.MdlMapType.background3D);
                    AppHost.pump(() => CoreTextures.getState(cube) == CoreTextures.textureState.readyToRender);
                    Assert.True(CoreTextures.textureIsCubeMap(cube));
                    // The six files must be in px, nx, py, ny, pz, nz order, whichever face was
                    // opened.
                    Assert.Equal(faces, CoreTextures.theTextures[cube].cubemapFile.fileNames);
                }
                finally
                {
                    // 360 view is turned off again even if an assertion fails.
                    AppEntry.processCommand(AppCmds.CmdTypes.toggle360UI);
                }
            });
        }

        // Job 2: browsing folders and drives

        [Fact]
        public void StepUpOpensTheParentAndTheChildMenuGoesBackDown()
        {
            string folder = AppHost.folderWith("p.png");
            string kid = Path.Combine(folder, "kid");
            Directory.CreateDirectory(kid);
            AppHost.writePicture(Path.Combine(kid, "k.png"));
            AppHost.run(() =>
            {
                // Opening k.png inside kid shows kid, the folder below folder.
                open(Path.Combine(kid, "k.png"), kid);

                AppEntry.processCommand(AppCmds.CmdTypes.stepUp);
                AppHost.pump(() => shows(folder));
                Assert.Equal("p.png", shownName());
                // After stepping up, the child value is the index in childrenNames of the folder
                // that was left.
                int child = pane.getValuei(AppCmds.ValuesInt.playlistChild);
                Assert.Equal("kid", pane.thePlaylist.childrenNames[child]);

                // Setting the child value to that index opens kid again and shows its picture.
                pane.setValuei(AppCmds.ValuesInt.playlistChild, child);
                AppHost.pump(() => shows(kid));
                Assert.Equal("k.png", shownName());
            });
        }

        [Fact]
        public void ThisPcListsTheDrivesAndOpensOne()
        {
            AppHost.run(() =>
            {
                string folder = AppHost.folderWith("a.png");
                open(folder, folder);

                // Parent value 0 goes to the top level, whose children include the root "/".
                pane.setValuei(AppCmds.ValuesInt.playlistParent, 0);
                AppHost.frames();
                Assert.True(pane.showingTopLevel());
                int root = Array.IndexOf(pane.thePlaylist.childrenNames, "/");
                Assert.InRange(root, 0, pane.thePlaylist.numChildren - 1);

                pane.setValuei(AppCmds.ValuesInt.playlistChild, root);
                AppHost.frames();
                Assert.False(pane.showingTopLevel());
                Assert.Equal("/", pane.thePlaylist.playlistPath);

                // The name of the test folder's parent is looked up among root's children; for a
                // folder /tmp/x that name is "tmp". Opening it must list the test folder.
                pane.setValuei(AppCmds.ValuesInt.playlistChild, pane.thePlaylist.convertFolderNameToIndex(Path.GetFileName(Path.GetDirectoryName(folder))));
                AppHost.frames();
                Assert.Contains(Path.GetFileName(folder), pane.thePlaylist.childrenNames);
            });
        }

        // Rules these rest on

        [Fact]
        public void SlideshowNeedsTwoPicturesOrSubfoldersToPlay()
        {
            AppHost.run(() =>
            {
                slideshowReset();
                string folder = AppHost.folderWith("a.png");
                open(folder, folder);
                // With one picture and no subfolder option, bit value 2 of the slideshow status is
                // set.
                Assert.Equal(2, pane.getCommandStatus(AppCmds.CmdTypes.toggleSlideshow) & 2);

                Directory.CreateDirectory(Path.Combine(folder, "sub"));
                // The watcher has to list the new subfolder before the subfolder option can count
                // it.
                AppHost.pump(() => pane.thePlaylist.numChildren == 1);
                option(MenuSlideshow.Values.subFolders, true);
                // With subfolders on and one subfolder present, bit 2 clears.
                Assert.Equal(0, pane.getCommandStatus(AppCmds.CmdTypes.toggleSlideshow) & 2);

                pane.setValuei(AppCmds.ValuesInt.playlistParent, 0);
                AppHost.frames();
                // At the top level, bit 2 is set again.
                Assert.Equal(2, pane.getCommandStatus(AppCmds.CmdTypes.toggleSlideshow) & 2);
                slideshowReset();
            });
        }

        [Fact]
        public void HelpHoldsTheSlideshowUntilItCloses()
        {
            AppHost.run(() =>
            {
                slideshowReset();
                string folder = AppHost.folderWith("a.png", "b.png", "c.png");
                open(folder, folder);
                playButton();
                AppHost.pump(() => pane.thePlaylist.activeIndex == 1 && pane.mediaIsActive());

                AppEntry.processCommand(AppCmds.CmdTypes.toggleHelp);
                Assert.True(pane.getHelp());
                Stopwatch clock = Stopwatch.StartNew();
                // While help is open, two seconds pass with no step.
                AppHost.pump(() => clock.Elapsed.TotalSeconds > 2.0);
                Assert.Equal(1, pane.thePlaylist.activeIndex);

                AppEntry.processCommand(AppCmds.CmdTypes.toggleHelp);
                // Closing help lets the slideshow go on to index 2.
                AppHost.pump(() => pane.thePlaylist.activeIndex == 2);
                slideshowReset();
            });
        }

        [Fact]
        public void TurningSubfoldersOffStopsTheSlideshowAndKeepsTheShownPicture()
        {
            AppHost.run(() =>
            {
                slideshowReset();
                string folder = subfolderTree();
                open(folder, folder);
                option(MenuSlideshow.Values.subFolders, true);
                playButton();
                // The wait ends on b.png, at index 1 of the three entries.
                AppHost.pump(() => pane.thePlaylist.numEntries == 3 && pane.thePlaylist.activeIndex == 1 && pane.mediaIsActive());

                option(MenuSlideshow.Values.subFolders, false);
                // Turning subfolders off opens the shown picture's own folder, sub, and stops the
                // slideshow.
                AppHost.pump(() => shows(Path.Combine(folder, "sub")));
                Assert.False(playing);
                Assert.Equal(new[] { "b.png" }, entries());
            });
        }

        [Fact]
        public void CubemapNeedsAllSixFacesNamedOneWay()
        {
            AppHost.run(() =>
            {
                // The face names mix case, spaces, hyphens and underscores, and opening one of
                // them must still give a cubemap.
                string words = AppHost.folderWith("Room Right.png", "room-left.png", "room_up.png", "room down.png", "room forward.png", "room behind.png");
                open(Path.Combine(words, "Room Right.png"), words);
                Assert.Equal(MathUV360.cubemap, pane.getType360(true));
                // A second folder with the same names is opened from another face; it too must
                // give a cubemap.
                words = AppHost.folderWith("Room Right.png", "room-left.png", "room_up.png", "room down.png", "room forward.png", "room behind.png");
                open(Path.Combine(words, "room_up.png"), words);
                Assert.Equal(MathUV360.cubemap, pane.getType360(true));

                string fiveFaces = AppHost.folderWith("sky_px.png", "sky_nx.png", "sky_py.png", "sky_ny.png", "sky_pz.png");
                open(Path.Combine(fiveFaces, "sky_px.png"), fiveFaces);
                // With one face missing, five files do not make a cubemap.
                Assert.NotEqual(MathUV360.cubemap, pane.getType360(true));
            });
        }

        // Frame delays of 0 make an animation of no duration; it shows without hanging the program
        [Fact]
        public void AnimationWithZeroDelaysShows()
        {
            string folder = AppHost.folderWith();
            writeApng(Path.Combine(folder, "zero.png"), 0, Color.Red, Color.Blue);
            // The program runs on another task so the test can give up after 90 seconds instead of
            // waiting forever.
            System.Threading.Tasks.Task shown = System.Threading.Tasks.Task.Run(() => AppHost.run(() =>
            {
                open(folder, folder);
                AppHost.frames();
            }));
            Assert.True(shown.Wait(TimeSpan.FromSeconds(90)), "the program hung on the animation");
        }

        [Fact]
        public void EscapeFromTheSpeedDialogPutsBackTheOldTiming()
        {
            AppHost.run(() =>
            {
                showAnimation();
                pane.setValuei(AppCmds.ValuesInt.animation, 1);
                pane.setValuef(AppCmds.ValuesFloat.delaySlider, Array.IndexOf(AppCore.kAnimDelay, 50));
                // Moving the slider already changes the timing, giving 4 times 0.5 s before
                // anything is confirmed.
                Assert.Equal(2.0, shownTexture().animGetDuration(), 3);

                AppEntry.processKeyPress((char)27, 0);
                AppHost.frames();

                Assert.False(AppEntry.messageIsActive());
                // Escape puts back the file's timing: 4 frames of 0.1 s give 0.4 s.
                Assert.Equal(0.4, shownTexture().animGetDuration(), 3);
            });
        }
    }
}
