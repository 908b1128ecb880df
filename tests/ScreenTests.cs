using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using App.Core;
using App.UI;
using OpenTK.Graphics.OpenGL;
using Rendering.Core;
using Rendering.Mathe;
using Xunit;

namespace Gallery.Tests
{
    /// <summary>
    /// Fullscreen, split screen, language, background, help/about/links and the FPS counter,
    /// driven through MyForm's own input handlers and AppEntry as the running program (AppHost)
    /// is driven, and Escape's order of what it closes.
    /// </summary>
    public class ScreenTests : IClassFixture<ScreenTests.LeaveWindowed>
    {
        // After the class: one pane, windowed, nothing open, and the preferences saved at once (the
        // program saves them 2 s after a change), as the next test class's program starts from
        // them (a saved full_screen would start it fullscreen)
        public class LeaveWindowed : IDisposable
        {
            public void Dispose() => AppHost.run(() => { reset(); Tools.Platform.MyPrefs.flush(); });
        }

        const BindingFlags kAny = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        // A stand-in xdg-open, first on PATH, records each address the program hands it; no
        // browser is started
        static readonly string linkLog = Path.Combine(Path.GetTempPath(), "gallery-links-" + Guid.NewGuid().ToString("N") + ".txt");

        static ScreenTests()
        {
            string bin = Path.Combine(Path.GetTempPath(), "gallery-opener-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            File.WriteAllText(bin + "/xdg-open", "#!/bin/sh\necho \"$1\" >> '" + linkLog + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + bin + "/xdg-open").WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        static Platform.MyForm form => Platform.MyForm.appInstance;
        static Control glControl => (Control)typeof(Platform.MyForm).GetField("glControl1", kAny).GetValue(form);
        static AppCore pane(int i) => ((AppCore[])typeof(AppEntry).GetField("appInstance", kAny).GetValue(null))[i];
        static UI_Main uiMain => (UI_Main)typeof(AppEntry).GetField("uiMain", kAny).GetValue(null);

        static UI_Control control(string name)
        {
            object which = Enum.Parse(typeof(UI_Main).GetNestedType("Controls", kAny), name);
            return ((UI_Control[])typeof(UI_Main).GetField("theControls", kAny).GetValue(uiMain))[(int)which];
        }

        static string helpText => (string)typeof(UI_TextBox).GetField("boxText", kAny).GetValue(control("textBoxHelp").textBox);
        static double fps() => double.Parse(fpsText, System.Globalization.CultureInfo.InvariantCulture);
        static string fpsText => ((Rendering.Model.MdlText)typeof(AppCore).GetField("textFPS", kAny).GetValue(AppHost.pane)).textString;

        // MyForm's own handlers, as its window hands them a key or the mouse
        static void formEvent(string handler, EventArgs e)
        {
            typeof(Platform.MyForm).GetMethod(handler, kAny).Invoke(form, new object[] { glControl, e });
        }

        static void key(Keys theKey, Keys modifier = Keys.None)
        {
            if (modifier != Keys.None)
                formEvent("glControl1_KeyDown", new KeyEventArgs(modifier));
            formEvent("glControl1_KeyDown", new KeyEventArgs(theKey));
            formEvent("glControl1_KeyUp", new KeyEventArgs(theKey));
            if (modifier != Keys.None)
                formEvent("glControl1_KeyUp", new KeyEventArgs(modifier));
            AppHost.frames();
        }

        // Mouse events at a point of the core's screen space (pixels, origin bottom left)
        static void mouse(string what, double x, double y, MouseButtons button = MouseButtons.Left)
        {
            formEvent("glControl1_Mouse" + what, new MouseEventArgs(button, 1, (int)x, glControl.Height - 1 - (int)y, 0));
            AppHost.frames();
        }

        // A left-button drag from the middle of the left pane into the right one
        static void dragLeftPaneIntoRight()
        {
            mouse("Move", width * 0.25, height * 0.5);
            mouse("Down", width * 0.25, height * 0.5);
            mouse("Move", width * 0.75, height * 0.5);
            mouse("Up", width * 0.75, height * 0.5);
        }

        static double width => glControl.Width;
        static double height => glControl.Height - 1;

        // The core's screen point of a UI control's centre (UI controls are laid out in model units)
        static double[] screenOf(UI_Control theControl)
        {
            CoreCamera camera = ((CoreRender)typeof(AppEntry).GetField("renderEngine", kAny).GetValue(null)).activeCamera;
            MathVec3 m0 = new MathVec3(), m1 = new MathVec3();
            camera.unprojectPoint(0.0, 0.0, 0.0, m0);
            camera.unprojectPoint(100.0, 100.0, 0.0, m1);
            return new[] { (theControl.locX - m0.x) * 100.0 / (m1.x - m0.x), (theControl.locY - m0.y) * 100.0 / (m1.y - m0.y) };
        }

        // Click the Options menu's button (a pointer move first wakes the UI if it has faded)
        static UI_Control openOptionsMenu()
        {
            UI_Control menu = control("menuOptions");
            double[] at = screenOf(menu);
            mouse("Move", at[0] + 2, at[1]);
            mouse("Move", at[0], at[1]);
            mouse("Down", at[0], at[1]);
            mouse("Up", at[0], at[1]);
            return menu;
        }

        // Drop a folder on the window at a point, as MyForm's DragDrop hands it, and wait for the
        // pane to show its picture
        static void drop(string folder, double x, double y, AppCore into)
        {
            AppEntry.openFiles(new[] { folder }, x, y);
            AppHost.pump(() => into.thePlaylist.playlistPath == folder && into.thePlaylist.pendingIndex < 0 && into.mediaIsActive());
        }

        // One pane, nothing open on top of it, windowed, no counter
        static void reset()
        {
            AppHost.pane.setValuei(AppCmds.ValuesInt.numInstances, 1);
            AppHost.pane.closeMessage();
            AppEntry.setHelp(null, false, 2);
            if (form.fsFullScreenOn)
                AppEntry.processCommand(AppCmds.CmdTypes.toggleFullscreen);
            AppCore.displayFPS = false;
            AppHost.frames();
        }

        // A pixel of the last frame drawn (the back buffer keeps it after the swap here)
        static byte[] lastFramePixel(double x, double y)
        {
            byte[] rgba = new byte[4];
            GL.ReadBuffer(ReadBufferMode.Back);
            GL.ReadPixels((int)x, (int)y, 1, 1, PixelFormat.Rgba, PixelType.UnsignedByte, rgba);
            return rgba;
        }

        // The one pane whose bounds hold a point of the core's screen space
        static int paneAt(double x, double y)
        {
            int found = -1;
            for (int i = 0; i < AppEntry.getNumApps(); i++)
                if (pane(i).locationInBounds(x, y, 0.0, false))
                {
                    Assert.Equal(-1, found);
                    found = i;
                }
            return found;
        }

        static string linksOpened() => File.Exists(linkLog) ? File.ReadAllText(linkLog) : "";

        // Fullscreen covers the screen (under Xvfb no window manager answers a maximize) and
        // leaving gives back the window's bounds
        [Fact]
        public void F11TakesTheFormFullscreenWithoutBorderAndBack()
        {
            AppHost.run(() =>
            {
                reset();
                FormBorderStyle windowed = form.FormBorderStyle;
                System.Drawing.Rectangle bounds = form.Bounds;

                key(Keys.F11);
                Assert.True(form.fsFullScreenOn);
                Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
                Assert.Equal(Screen.FromControl(form).Bounds, form.Bounds);
                Assert.Equal(form.Size, form.ClientSize);
                Assert.Equal(1, AppHost.pane.getValuei(AppCmds.ValuesInt.fullScreen));

                key(Keys.F11);
                Assert.False(form.fsFullScreenOn);
                Assert.Equal(windowed, form.FormBorderStyle);
                Assert.Equal(bounds, form.Bounds);
                Assert.Equal(0, AppHost.pane.getValuei(AppCmds.ValuesInt.fullScreen));
            });
        }

        [Fact]
        public void SplitScreenTilesTheWindowIntoOneToFourPanes()
        {
            AppHost.run(() =>
            {
                reset();
                double w = width, h = height;

                AppHost.pane.setValuei(AppCmds.ValuesInt.numInstances, 2);
                Assert.Equal(2, AppEntry.getNumApps());
                Assert.Equal(new[] { 0, 1 }, new[] { paneAt(w * 0.25, h * 0.5), paneAt(w * 0.75, h * 0.5) });

                AppHost.pane.setValuei(AppCmds.ValuesInt.numInstances, 3);
                Assert.Equal(new[] { 0, 1, 2 }, new[] { paneAt(w / 6, h * 0.5), paneAt(w / 2, h * 0.5), paneAt(w * 5 / 6, h * 0.5) });

                // two rows: panes 0 and 1 on top, 2 and 3 below (the core's y runs upward)
                AppHost.pane.setValuei(AppCmds.ValuesInt.numInstances, 4);
                Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { paneAt(w * 0.25, h * 0.75), paneAt(w * 0.75, h * 0.75), paneAt(w * 0.25, h * 0.25), paneAt(w * 0.75, h * 0.25) });

                AppHost.pane.setValuei(AppCmds.ValuesInt.numInstances, 1);
                Assert.Equal(1, AppEntry.getNumApps());
                Assert.Equal(0, paneAt(w * 0.75, h * 0.25));
            });
        }

        [Fact]
        public void DraggingAPictureFromOnePaneIntoTheOtherShowsItThere()
        {
            AppHost.run(() =>
            {
                reset();
                AppHost.pane.setValuei(AppCmds.ValuesInt.numInstances, 2);
                AppCore left = pane(0), right = pane(1);
                string dragged = AppHost.folderWith("a.png"), other = AppHost.folderWith("b.png");
                drop(dragged, width * 0.25, height * 0.5, left);
                drop(other, width * 0.75, height * 0.5, right);

                dragLeftPaneIntoRight();

                AppHost.pump(() => right.thePlaylist.playlistPath == dragged && right.mediaIsActive());
                Assert.Equal(dragged, left.thePlaylist.playlistPath);
                reset();
            });
        }

        // The title screen's drive list holds two names a drive; the receiving pane takes them all
        [Fact]
        public void DraggingTheTitleScreenIntoAPaneWithAPictureShowsItsDrives()
        {
            AppHost.run(() =>
            {
                reset();
                AppHost.pane.setValuei(AppCmds.ValuesInt.numInstances, 2);
                AppCore left = pane(0), right = pane(1);
                left.openFile("");
                drop(AppHost.folderWith("b.png"), width * 0.75, height * 0.5, right);

                dragLeftPaneIntoRight();

                AppHost.pump(() => right.showingTopLevel());
                Assert.Equal(left.thePlaylist.childrenNames, right.thePlaylist.childrenNames);
                reset();
            });
        }

        [Fact]
        public void ChoosingALanguageTranslatesTheMenusAndUnitsReformatsTheZoomAndEnglishRestoresIt()
        {
            AppHost.run(() =>
            {
                reset();
                int before = AppHost.pane.getValuei(AppCmds.ValuesInt.language);
                drop(AppHost.folderWith("a.png"), width / 2, height / 2, AppHost.pane);
                AppHost.pane.setValuei(AppCmds.ValuesInt.language, (int)App.Menus.MenuLanguage.Values.English);
                AppHost.pane.setValuef(AppCmds.ValuesFloat.zoomScale, 1.0);
                AppHost.pump(() => form.Text.EndsWith("| 100%"));

                AppHost.pane.setValuei(AppCmds.ValuesInt.language, (int)App.Menus.MenuLanguage.Values.Turkish);
                AppHost.pump(() => form.Text.EndsWith("| %100"));
                Assert.Equal((int)App.Menus.MenuLanguage.Values.Turkish, AppHost.pane.getValuei(AppCmds.ValuesInt.language));
                Assert.Equal("Yardım", App.Menus.MenuOptions.localNames[0]);
                Assert.Equal("İnç", App.Doc.DocUnits.getUnitName(App.Doc.DocUnits.DocUnit.inch, false));

                AppHost.pane.setValuei(AppCmds.ValuesInt.language, (int)App.Menus.MenuLanguage.Values.English);
                AppHost.pump(() => form.Text.EndsWith("| 100%"));
                AppHost.pane.setValuei(AppCmds.ValuesInt.language, before);
            });
        }

        [Fact]
        public void ChoosingABackgroundColourRepaintsTheWindowInIt()
        {
            AppHost.run(() =>
            {
                reset();
                int before = AppHost.pane.getValuei(AppCmds.ValuesInt.background);
                // picked in the Options menu (More, Background), which then closes and so has the
                // window drawn again
                Action<App.Menus.MenuBGColor.Values> choose = colour =>
                {
                    openOptionsMenu();
                    AppHost.pane.setValuei(AppCmds.ValuesInt.background, (int)colour);
                    key(Keys.Escape);
                };
                Func<byte[]> backdrop = () => lastFramePixel(width * 0.12, height * 0.7);

                choose(App.Menus.MenuBGColor.Values.white);
                AppHost.pump(() => backdrop()[0] == 255 && backdrop()[1] == 255 && backdrop()[2] == 255);

                // dark gray is 0.3 of full, 76 of 255
                choose(App.Menus.MenuBGColor.Values.darkGray);
                AppHost.pump(() => backdrop()[0] == 76 && backdrop()[1] == 76 && backdrop()[2] == 76);
                AppHost.pane.setValuei(AppCmds.ValuesInt.background, before);
            });
        }

        [Fact]
        public void HelpAndAboutCommandsShowTheirTextsInTheHelpBox()
        {
            AppHost.run(() =>
            {
                reset();
                UI_Control box = control("textBoxHelp");

                AppEntry.processCommand(AppCmds.CmdTypes.toggleHelp);
                AppHost.frames();
                Assert.False(box.isHidden);
                Assert.StartsWith("HELP", helpText);

                AppEntry.processCommand(AppCmds.CmdTypes.toggleAbout);
                AppHost.frames();
                Assert.False(box.isHidden);
                Assert.StartsWith("ABOUT", helpText);

                AppEntry.processCommand(AppCmds.CmdTypes.toggleHelp);
                AppHost.frames();
                Assert.True(box.isHidden);
                Assert.False(AppEntry.getHelp(null));
            });
        }

        [Fact]
        public void InvokeLinkOnTheHelpBoxHandsItsAddressToTheSystemOpener()
        {
            AppHost.run(() =>
            {
                reset();
                AppEntry.processCommand(AppCmds.CmdTypes.toggleHelp);

                AppEntry.processCommand(AppCmds.CmdTypes.invokeLink);

                AppHost.pump(() => linksOpened().Contains("http://www.maker-site.example/photo-viewer"));
                reset();
            });
        }

        [Fact]
        public void CtrlIShowsTheFpsCounterWhichCountsFramesAndHidesItAgain()
        {
            AppHost.run(() =>
            {
                reset();
                string before = fpsText;
                key(Keys.I, Keys.ControlKey);
                Assert.True(AppCore.displayFPS);
                // the counter shows the mean rate of the last 30 frames, so it climbs as they fill
                AppHost.pump(() => fpsText != before);
                double early = fps();
                AppHost.pump(() => fps() > early);

                key(Keys.I, Keys.ControlKey);
                Assert.False(AppCore.displayFPS);
                string shown = fpsText;
                AppHost.frames();
                Assert.Equal(shown, fpsText);
            });
        }

        // The Options button sits at the top left; on this wide window its menu opens to its right
        // with every item on screen
        [Fact]
        public void OptionsMenuOpensBesideItsButtonWithEveryItemOnScreen()
        {
            AppHost.run(() =>
            {
                reset();
                UI_Menu menu = openOptionsMenu().popupMenu;
                AppHost.frames();
                Assert.True(menu.menuIsOpen);
                Assert.True(menu.getCenterX(true) > menu.getCenterX(false));
                for (int i = 0; i < menu.numMenuItems; i++)
                    Assert.Equal(0, menu.menuItems[i].getVisibility());
                key(Keys.Escape);
            });
        }

        // Escape closes one thing at a time, the topmost first: an open menu, then a drag in
        // progress, then a query, then the help box (here on its About page), then fullscreen; with
        // nothing left it does nothing
        [Fact]
        public void EscapeClosesMenuThenDragThenQueryThenHelpThenFullscreenOneAtATime()
        {
            AppHost.run(() =>
            {
                reset();
                drop(AppHost.folderWith("a.png"), width / 2, height / 2, AppHost.pane);
                key(Keys.F11);
                mouse("Down", width / 2, height / 2, MouseButtons.Right);
                AppEntry.processCommand(AppCmds.CmdTypes.toggleHelp);
                AppEntry.processCommand(AppCmds.CmdTypes.toggleAbout);
                key(Keys.Delete);
                UI_Control menu = openOptionsMenu();
                Func<bool[]> open = () => new[] { menu.popupMenu.menuIsOpen, AppHost.pane.touchProcess != AppCore.AppTouchProcess.none,
                    AppEntry.messageIsActive(), AppEntry.getHelp(null), form.fsFullScreenOn };
                Assert.Equal(new[] { true, true, true, true, true }, open());

                key(Keys.Escape);
                Assert.Equal(new[] { false, true, true, true, true }, open());
                key(Keys.Escape);
                Assert.Equal(new[] { false, false, true, true, true }, open());
                key(Keys.Escape);
                Assert.Equal(new[] { false, false, false, true, true }, open());
                key(Keys.Escape);
                Assert.Equal(new[] { false, false, false, false, true }, open());
                key(Keys.Escape);
                Assert.Equal(new[] { false, false, false, false, false }, open());
                key(Keys.Escape);
                Assert.Equal(new[] { false, false, false, false, false }, open());
                mouse("Up", width / 2, height / 2, MouseButtons.Right);
            });
        }

        // The settings value sets fullscreen to a state and leaves it when it already holds;
        // Alt+Enter and Ctrl+F toggle it as F11 does
        [Fact]
        public void FullscreenSettingSetsAStateAndOtherKeysToggleIt()
        {
            AppHost.run(() =>
            {
                reset();
                AppHost.pane.setValuei(AppCmds.ValuesInt.fullScreen, 1);
                AppHost.pane.setValuei(AppCmds.ValuesInt.fullScreen, 1);
                Assert.True(form.fsFullScreenOn);
                AppHost.pane.setValuei(AppCmds.ValuesInt.fullScreen, 0);
                AppHost.pane.setValuei(AppCmds.ValuesInt.fullScreen, 0);
                Assert.False(form.fsFullScreenOn);

                key(Keys.Return, Keys.Menu);
                Assert.True(form.fsFullScreenOn);
                key(Keys.F, Keys.ControlKey);
                Assert.False(form.fsFullScreenOn);
            });
        }

        // A dropped file opens in the pane under the pointer; a file opened with no point (command
        // line, paste) opens in the focused pane, which is the newest one after panes are added
        [Fact]
        public void DropsOpenInThePaneUnderThePointerOtherwiseInTheFocusedPane()
        {
            AppHost.run(() =>
            {
                reset();
                AppHost.pane.setValuei(AppCmds.ValuesInt.numInstances, 2);
                string dropped = AppHost.folderWith("a.png"), opened = AppHost.folderWith("b.png");

                drop(dropped, width * 0.25, height * 0.5, pane(0));

                AppEntry.openFiles(new[] { opened });
                AppHost.pump(() => pane(1).thePlaylist.playlistPath == opened && pane(1).mediaIsActive());
                Assert.Equal(dropped, pane(0).thePlaylist.playlistPath);
                reset();
            });
        }

        // Following a link first leaves fullscreen, and with nothing on screen it opens the apps page
        [Fact]
        public void InvokeLinkLeavesFullscreenAndWithNothingShownOpensTheAppsPage()
        {
            AppHost.run(() =>
            {
                reset();
                key(Keys.F11);

                AppEntry.processCommand(AppCmds.CmdTypes.invokeLink);

                Assert.False(form.fsFullScreenOn);
                AppHost.pump(() => linksOpened().Contains("http://www.maker-site.example/apps"));
            });
        }

        // The language menu marks the entry of the exact region (the first of the two Chinese), and
        // ignores an index past its end
        [Fact]
        public void LanguageMenuMarksTheExactRegionAndIgnoresAnIndexPastItsEnd()
        {
            AppHost.run(() =>
            {
                reset();
                int before = AppHost.pane.getValuei(AppCmds.ValuesInt.language);
                int simplified = (int)App.Menus.MenuLanguage.Values.ChineseSimplified;

                AppHost.pane.setValuei(AppCmds.ValuesInt.language, simplified);
                Assert.Equal(simplified, AppHost.pane.getValuei(AppCmds.ValuesInt.language));
                AppHost.pane.setValuei(AppCmds.ValuesInt.language, App.Menus.MenuLanguage.kNumValues);
                Assert.Equal(simplified, AppHost.pane.getValuei(AppCmds.ValuesInt.language));
                AppHost.pane.setValuei(AppCmds.ValuesInt.language, before);
            });
        }
    }
}
