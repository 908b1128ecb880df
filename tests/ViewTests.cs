/*
 * Checks zoom, pan, rotation, flips and 360 viewing end to end against the live AppCore held in
 * AppHost.pane, which every test shares and which keeps its settings from one test to the next.
 * Each test builds its pictures as PNG files, opens them through AppEntry and waits until the
 * playlist reports that file as active. It then feeds input through the press, moveTo, release and
 * key helpers, each of which runs frames before returning. Results are read in two ways: private
 * AppCore fields are read by reflection, and pixels are read from a frame that grab renders,
 * sampled by offsets from the view's middle. Drawn values ease toward their targets, so tests
 * settle on the chase values before they grab. Tests that change a lasting choice restore it, and
 * leave 360 viewing, in a finally block.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using App.Core;
using App.Doc;
using App.Menus;
using OpenTK.Graphics.OpenGL;
using Rendering.Mathe;
using Rendering.Model;
using Tools.Common;
using Xunit;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace Gallery.Tests
{
    /// <summary>
    /// Zoom and pan, rotate and flip, and 360 viewing, driven as MyForm drives the program:
    /// mouse presses, moves and releases through AppEntry.touches and AppEntry's event queue,
    /// keys through AppEntry.processKeyPress, menu choices through the pane's setValuei. What is
    /// drawn is read back from the frame the program renders (kept as /tmp/view-*.png).
    /// </summary>
    public class ViewTests
    {
        /// <summary>
        /// The arrow keys are only ever pressed with this bit set, in key and in the 360 wrap loop,
        /// and each such press pans the picture or turns the view by a fixed step.
        /// </summary>
        const int kShift = 1;   // MyForm's shift bit, AppCore's "control" modifier
        /// <summary>
        /// Cast to int, each button also serves as its touch identifier in press and release, so
        /// the left and right buttons occupy separate touch slots.
        /// </summary>
        const CmnTouch.CmnTouchType left = CmnTouch.CmnTouchType.left, right = CmnTouch.CmnTouchType.right;
        /// <summary>
        /// These are used by panoramaBitmap, by world and by the sky and ground checks; AssertColor
        /// allows 39 per channel, so they only pass if they stay that far from the other test
        /// colours.
        /// </summary>
        static readonly Color sky = Color.FromArgb(150, 200, 255), ground = Color.FromArgb(90, 60, 30);

        /// <summary>
        /// Every accessor below reads through this static pane, so state left by one test is seen
        /// by the next.
        /// </summary>
        static AppCore pane => AppHost.pane;
        /// <summary>
        /// Reads a private or internal instance field of AppCore by name. Public fields are not
        /// matched with these flags, and a wrong name makes GetField return null, so GetValue then
        /// throws a NullReferenceException instead of failing an assertion.
        /// </summary>
        static T member<T>(string name) =>
            (T)typeof(AppCore).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(pane);
        /// <summary>
        /// Each of these is read again on every access, so after a new file opens they return the
        /// pane's current document, page, item and 360 state, never a copy held from before.
        /// </summary>
        static DocDocument doc => member<DocDocument>("theDoc");
        static DocPage page => member<DocPage>("activePage");
        static DocItem item => member<DocItem>("activeItem");
        static Doc360 view360 => member<Doc360>("active360");
        /// <summary>
        /// The first material of the model kept in modelMedia3D; the 360 tests read its
        /// backgroundType and backgroundStyle fields to see which projection and view are drawn.
        /// </summary>
        static MdlMaterial sphere => member<MdlModel>("modelMedia3D").materialArray[0];
        /// <summary>
        /// All input positions and all offsets passed to at are measured from this point. at turns
        /// an offset into a bitmap pixel by flipping the row: with a 600-pixel-high shot, center.y
        /// 300 and dy 40, it reads row 600 - 1 - 340 = 259.
        /// </summary>
        static MathVec2 center => doc.origViewportCenter;   // pixels, bottom up as MyForm hands them

        // ---- pictures ----

        static string save(Bitmap b, string name)
        {
            // Writes the file to the folder AppHost.folderWith gives and disposes the bitmap, so a
            // caller must not use the bitmap after passing it here.
            string path = Path.Combine(AppHost.folderWith(), name);
            b.Save(path, ImageFormat.Png);
            b.Dispose();
            return path;
        }

        // Four coloured quarters: red top left, green top right, blue bottom left, yellow bottom right
        static string quarters(int width = 160, int height = 120)
        {
            // For 160x120 each quarter is 80x60. The width - width / 2 form covers odd sizes: a
            // width of 161 gives a left half of 80 and a right half of 81, so no column is left
            // unpainted.
            Bitmap b = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.FillRectangle(Brushes.Red, 0, 0, width / 2, height / 2);
                g.FillRectangle(Brushes.Lime, width / 2, 0, width - width / 2, height / 2);
                g.FillRectangle(Brushes.Blue, 0, height / 2, width / 2, height - height / 2);
                g.FillRectangle(Brushes.Yellow, width / 2, height / 2, width - width / 2, height - height / 2);
            }
            // The name is fixed, so a second call that gets the same folder overwrites the earlier
            // file.
            return save(b, "quarters.png");
        }

        // An equirectangular panorama: sky on top, ground below, and around the horizon red ahead
        // (the middle), yellow to the left, green to the right and blue behind (both edges, so
        // they meet)
        static Bitmap panoramaBitmap(int width, int height)
        {
            // The bitmap is returned undisposed; the caller owns it.
            Bitmap b = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(b))
            {
                // For 512x256: e = 64, top = 64 and band = 128. Sky fills rows 0 to 63, the band
                // fills rows 64 to 191 and ground fills rows 192 to 255. Across the band, blue
                // covers columns 0 to 63, yellow 64 to 191, red 192 to 319 (the middle quarter,
                // centred on 256), lime 320 to 447 and blue 448 to 511.
                int e = width / 8, top = height / 4, band = height / 2;
                g.FillRectangle(new SolidBrush(sky), 0, 0, width, top);
                g.FillRectangle(new SolidBrush(ground), 0, top + band, width, height - top - band);
                g.FillRectangle(Brushes.Blue, 0, top, e, band);
                g.FillRectangle(Brushes.Yellow, e, top, 2 * e, band);
                g.FillRectangle(Brushes.Red, 3 * e, top, 2 * e, band);
                g.FillRectangle(Brushes.Lime, 5 * e, top, 2 * e, band);
                // width - 7 * e carries the last blue strip to the right edge even when the width
                // is not a multiple of 8.
                g.FillRectangle(Brushes.Blue, 7 * e, top, width - 7 * e, band);
            }
            return b;
        }

        /// <summary>
        /// The 512x256 default is exactly 2:1, the shape the equirectangular detection test shows
        /// is taken as a panorama.
        /// </summary>
        static string panorama(int width = 512, int height = 256) => save(panoramaBitmap(width, height), "pano.png");

        // ---- driving the program ----

        static void open(string path)
        {
            // The playlist path is compared with backslashes turned into slashes and the trailing
            // slash trimmed, so that it matches the folder of the path.
            string folder = Path.GetDirectoryName(path);
            AppEntry.openFiles(new[] { path });
            // The wait ends only when no file is pending, media is active and the active entry has
            // this file's name. Without it, the assertions that follow could read the picture that
            // was shown before.
            AppHost.pump(() => pane.thePlaylist.playlistPath.Replace('\\', '/').TrimEnd('/') == folder && pane.thePlaylist.pendingIndex < 0
                && pane.mediaIsActive() && pane.thePlaylist.fileNames[pane.thePlaylist.activeIndex] == Path.GetFileName(path));
            // One more round of frames after the wait lets the new picture be drawn before the
            // caller checks anything.
            AppHost.frames();
        }

        // A picture shown flat (a 360 view left on by a test that failed is turned off)
        static void openFlat(string path)
        {
            // The toggle command only flips the state, so it is issued only while 360 viewing is
            // on.
            if (pane.isViewing360())
                AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
            open(path);
        }

        static void open360(string path)
        {
            // Opening flat first makes the following toggle always switch 360 viewing on, never
            // off; the assertion then confirms it.
            openFlat(path);
            AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
            AppHost.frames();
            Assert.True(pane.isViewing360());
        }

        /// <summary>
        /// Safe to call whether 360 viewing is on or off, which is why every finally block and
        /// restore sequence uses it.
        /// </summary>
        static void leave360()
        {
            if (pane.isViewing360())
                AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
        }

        // The mouse as MyForm hands it on (glControl1_MouseDown/MouseMove/MouseUp), each followed
        // by frames so the program handles it before the next
        static void press(CmnTouch.CmnTouchType button, double x, double y, int clicks = 1)
        {
            // The pointer is moved to the spot first without running frames, so the press is
            // registered where the touch list already places the pointer.
            moveTo(x, y, false);
            // The button's int value is the touch identifier; the returned index picks the touch
            // that is handed to AppEntry. clicks = 2 marks the second press of a double click.
            int i = AppEntry.touches.processTouchPress((int)button, x, y, button, clicks, 0);
            AppEntry.processTouchPress(AppEntry.touches.touches[i]);
            AppHost.frames();
        }

        static void moveTo(double x, double y, bool wait = true)
        {
            // Sets the shared mouse location and every touch with an identifier from 0 to 5, so
            // whichever button is held follows the pointer.
            AppEntry.touches.mouseLocX = x;
            AppEntry.touches.mouseLocY = y;
            for (int id = 0; id <= 5; id++)
                AppEntry.touches.setLocViaID(id, x, y);
            // A negative identifier in slot 0 means no touch holds it; that slot is then placed by
            // index so a press that comes later starts from here.
            if (AppEntry.touches.touches[0].identifier < 0)
                AppEntry.touches.setLocViaIndex(0, x, y);
            // press passes false so that no frames run between the move and the press.
            if (wait)
                AppHost.frames();
        }

        static void release(CmnTouch.CmnTouchType button)
        {
            // The touch is found by the button's identifier, the same one press gave it.
            int i = AppEntry.touches.processTouchRelease((int)button);
            AppEntry.processTouchRelease(AppEntry.touches.touches[i]);
            AppHost.frames();
        }

        /// <summary>
        /// Only the second press carries clicks = 2, which is what the program reads as the double
        /// click.
        /// </summary>
        static void doubleClick(double x, double y)
        {
            press(left, x, y, 1);
            release(left);
            press(left, x, y, 2);
            release(left);
        }

        // A drag that stops before the button is let go, so no swipe carries on after it
        static void drag(CmnTouch.CmnTouchType button, double x, double y, double toX, double toY)
        {
            // Four equal steps: a drag from the middle to 100 right and 50 down moves by (25,
            // -12.5) each time, with frames after each step.
            press(button, x, y);
            for (int step = 1; step <= 4; step++)
                moveTo(x + (toX - x) * step / 4, y + (toY - y) * step / 4);
            // Two more rounds of frames with no movement leave the pointer still before the caller
            // releases. The button is still held on return, so the caller must call release.
            AppHost.frames();
            AppHost.frames();
        }

        static void key(char theKey, int modifiers)
        {
            // Every key press is followed by a release of '\0' with no modifiers, which also
            // clears any modifier sent with the press.
            AppEntry.processKeyPress(theKey, modifiers);
            AppEntry.processKeyRelease('\0', 0);
            AppHost.frames();
        }

        /// <summary>
        /// Used to wait for eased (chase) values to reach their targets before the tests read
        /// pixels.
        /// </summary>
        static void settle(Func<bool> done) => AppHost.pump(done);

        // ---- what is drawn ----

        // Renders a frame as the form's timer does and reads it back, top row first; kept as
        // /tmp/view-<name>.png
        internal static Bitmap grab(string name)
        {
            // Sets the private static refresh counter to 1 so that renderFrame draws now; the
            // assertion fails if no frame was drawn.
            typeof(AppEntry).GetField("numRefreshesNeeded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 1);
            Assert.True(AppEntry.renderFrame());
            // GL.Finish lets drawing complete before the pixels are read.
            GL.Finish();
            int[] vp = new int[4];
            GL.GetInteger(GetPName.Viewport, vp);
            // The bitmap takes the size of the current viewport, not of the window.
            Bitmap shot = new Bitmap(vp[2], vp[3], PixelFormat.Format32bppArgb);
            BitmapData data = shot.LockBits(new Rectangle(0, 0, vp[2], vp[3]), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
            GL.ReadBuffer(ReadBufferMode.Back);
            // Format32bppArgb stores bytes in memory as blue, green, red, alpha, which is why the
            // read asks for Bgra and unsigned bytes straight into the locked bits.
            GL.ReadPixels(vp[0], vp[1], vp[2], vp[3], OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
            shot.UnlockBits(data);
            // OpenGL returns the bottom row first; the flip puts the top row first, as at expects.
            // The caller owns the returned bitmap.
            shot.RotateFlip(RotateFlipType.RotateNoneFlipY);
            shot.Save("/tmp/view-" + name + ".png", ImageFormat.Png);
            return shot;
        }

        // The colour dx, dy pixels right of and above the middle of the view
        static Color at(Bitmap shot, double dx, double dy) =>
            shot.GetPixel((int)(center.x + dx), (int)(shot.Height - 1 - (center.y + dy)));

        static void AssertColor(Color want, Color got, string where)
        {
            // Each channel must be within 39 of the wanted value, and alpha is ignored, so
            // antialiased or slightly shaded pixels still match.
            bool near = Math.Abs(want.R - got.R) < 40 && Math.Abs(want.G - got.G) < 40 && Math.Abs(want.B - got.B) < 40;
            Assert.True(near, $"{where}: expected {want}, drawn {got}");
        }

        // The four quarters of the picture as drawn 40 pixels from its middle: top left, top
        // right, bottom left, bottom right
        static void AssertQuarters(string name, Color tl, Color tr, Color bl, Color br)
        {
            // At 200%, a 160x120 picture is drawn 320x240, so points 40 pixels from its middle lie
            // well inside each quarter.
            Bitmap shot = grab(name);
            AssertColor(tl, at(shot, -40, 40), name + " top left");
            AssertColor(tr, at(shot, 40, 40), name + " top right");
            AssertColor(bl, at(shot, -40, -40), name + " bottom left");
            AssertColor(br, at(shot, 40, -40), name + " bottom right");
        }

        // ---- Job 4: zoom and pan ----

        [Fact]
        public void DoubleClickAtFitGoesTo100PercentAboutThePointAndAgainBackToFit()
        {
            string picture = quarters();
            // The picture is made before AppHost.run; all steps that touch the program run inside
            // the callback.
            AppHost.run(() =>
            {
                openFlat(picture);
                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.fitInScreen);
                double fit = pane.getValuef(AppCmds.ValuesFloat.zoomScale);
                // fit is taken as the baseline for the second double click, which must return to
                // exactly this value.
                Assert.True(fit > 2.0, "a 160x120 picture fits the window enlarged");

                // The click is 120 pixels right of and 60 above the view's middle, away from the
                // centre, so the check below shows that the zoom keeps this point fixed.
                doubleClick(center.x + 120, center.y + 60);
                Assert.Equal(1.0, pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);
                // the point under the mouse stays where it was
                MathVec2 a = new MathVec2();
                // a is the clicked point in screen units. At scale fit it shows the picture point
                // a / fit; at 100% that point is drawn at centre + a / fit.
                doc.mapViewportToScreen(center.x + 120, center.y + 60, a);
                // Keeping it under the mouse needs centre = a - a / fit = a(1 - 1/fit). For
                // example, with fit 4 and a.x 0.5 the centre moves to 0.375.
                Assert.Equal(a.x * (1 - 1 / fit), page.onscreenCenter.x, 6);
                Assert.Equal(a.y * (1 - 1 / fit), page.onscreenCenter.y, 6);

                // Going back to fit recentres the picture wherever the second click lands, which
                // is why it is made at another point.
                doubleClick(center.x - 50, center.y);
                Assert.Equal(fit, pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);
                Assert.Equal(0.0, page.onscreenCenter.x, 6);
                Assert.Equal(0.0, page.onscreenCenter.y, 6);
            });
        }

        [Fact]
        public void ZoomMenuSetsItsScaleAndFitOrFillCentresThePicture()
        {
            string picture = quarters();
            AppHost.run(() =>
            {
                openFlat(picture);
                // Each menu entry paired with the exact scale it must set.
                var levels = new[] { (MenuZoom.Values.scale25, 0.25), (MenuZoom.Values.scale50, 0.5), (MenuZoom.Values.scale100, 1.0),
                    (MenuZoom.Values.scale200, 2.0), (MenuZoom.Values.scale400, 4.0) };
                foreach (var (entry, scale) in levels)
                {
                    pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)entry);
                    Assert.Equal(scale, pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);
                }

                // the initial-zoom entry opens a submenu and leaves the zoom alone
                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.zoomDefault);
                // The value checked is still 4.0, the last one set by the loop above.
                Assert.Equal(4.0, pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);

                // fit and fill also bring a moved picture back to the middle
                double[] scales = new double[2];
                // scales is indexed by the entry's own value, so fitInScreen and fillScreen have
                // to be 0 and 1; the two checks below read them in that order.
                foreach (MenuZoom.Values entry in new[] { MenuZoom.Values.fitInScreen, MenuZoom.Values.fillScreen })
                {
                    // The centre is moved off the middle before each choice so that the recentring
                    // can be seen.
                    page.onscreenCenter.x = 0.3;
                    page.onscreenCenter.y = -0.2;
                    pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)entry);
                    Assert.Equal(0.0, page.onscreenCenter.x, 6);
                    Assert.Equal(0.0, page.onscreenCenter.y, 6);
                    scales[(int)entry] = pane.getValuef(AppCmds.ValuesFloat.zoomScale);
                }
                // 160x120 in a wider window: fit is limited by the height, fill by the width
                Assert.Equal(doc.viewportRadiusUsable.y / 60.0, scales[0], 2);
                // A picture of half-size 80x60 fits when scaled by usable half-height over 60 and
                // fills when scaled by half-width over 80. With usable radii of 480x300, fit is 5
                // and fill is 6.
                Assert.Equal(doc.viewportRadiusUsable.x / 80.0, scales[1], 2);

                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale200);
                // The drawing eases toward zoomScale, so the grab waits until chaseScale reaches
                // 2.
                settle(() => Math.Abs(doc.chaseScale - 2.0) < 1e-4);
                // drawn at 200%: 320x240 pixels
                Bitmap shot = grab("zoom-200");
                // At 200% the picture reaches 160 pixels either side and 120 up and down from the
                // middle. (-150, 110) is just inside its top left corner and (-170, 110) is past
                // its left edge.
                AssertColor(Color.Red, at(shot, -150, 110), "inside the top left corner");
                AssertColor(Color.Yellow, at(shot, 150, -110), "inside the bottom right corner");
                Assert.NotEqual(Color.Red.ToArgb(), at(shot, -170, 110).ToArgb());
            });
        }

        [Fact]
        public void InitialZoomChoiceAppliesNowAndToTheNextPictureOpened()
        {
            string first = quarters(), second = quarters(), pano = panorama();
            AppHost.run(() =>
            {
                // Both initial-zoom choices last beyond this test, so they are saved here and
                // restored in finally.
                var saved = member<MenuZoomDefault.Values>("initialZoom");
                var saved360 = member<MenuZoomDefault.Values360>("initialZoom360");
                try
                {
                    openFlat(first);
                    // a 160x120 picture fits the window at over 200%, so the caps apply
                    pane.setValuei(AppCmds.ValuesInt.scaleModeDefault, (int)MenuZoomDefault.Values.fit_cap_200);
                    // The capped fit choices take effect at once, and since fit is over 200% they
                    // land exactly on the cap.
                    Assert.Equal(2.0, pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);
                    pane.setValuei(AppCmds.ValuesInt.scaleModeDefault, (int)MenuZoomDefault.Values.fit_cap_100);
                    Assert.Equal(1.0, pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);
                    Assert.Equal((int)MenuZoomDefault.Values.fit_cap_100, pane.getValuei(AppCmds.ValuesInt.scaleModeDefault));

                    // Choosing fill as the initial zoom also switches the current zoom mode to
                    // fill.
                    pane.setValuei(AppCmds.ValuesInt.scaleModeDefault, (int)MenuZoomDefault.Values.fillScreen);
                    Assert.Equal((int)MenuZoom.Values.fillScreen, pane.getValuei(AppCmds.ValuesInt.scaleMode));
                    // The manual 50% is set here to show that opening the next picture replaces it
                    // with the initial choice.
                    pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale50);
                    openFlat(second);
                    Assert.Equal((int)MenuZoom.Values.fillScreen, pane.getValuei(AppCmds.ValuesInt.scaleMode));

                    // the 360 choice is a menu of its own, applied to the sphere's zoom
                    open360(pano);
                    // While in 360, scaleModeDefault takes entries from Values360 and sets the
                    // sphere's scale rather than the page's.
                    pane.setValuei(AppCmds.ValuesInt.scaleModeDefault, (int)MenuZoomDefault.Values360.zoom_25);
                    Assert.Equal(0.25, view360.scale, 6);
                    Assert.Equal((int)MenuZoomDefault.Values360.zoom_25, pane.getValuei(AppCmds.ValuesInt.scaleModeDefault));
                    view360.scale = 1.0;
                    // open, not openFlat, keeps 360 viewing on, so the 360 initial zoom of 25% is
                    // applied again to the newly opened picture.
                    open(quarters());
                    Assert.Equal(0.25, view360.scale, 6);
                    // The 360 choice left the flat initial choice as it was.
                    Assert.Equal(MenuZoomDefault.Values.fillScreen, member<MenuZoomDefault.Values>("initialZoom"));
                }
                finally
                {
                    // The flat default is restored outside 360 and the 360 default inside it,
                    // because scaleModeDefault means a different menu in each mode; 360 viewing is
                    // then left off.
                    leave360();
                    pane.setValuei(AppCmds.ValuesInt.scaleModeDefault, (int)saved);
                    AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                    pane.setValuei(AppCmds.ValuesInt.scaleModeDefault, (int)saved360);
                    leave360();
                }
            });
        }

        [Fact]
        public void DraggingThePictureMovesItWithTheMouse()
        {
            string picture = quarters();
            AppHost.run(() =>
            {
                openFlat(picture);
                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale200);

                // The drag goes 100 pixels right and 50 down, since y counts up. While the button
                // is held the pane reports a page move; releasing it ends the move.
                drag(left, center.x, center.y, center.x + 100, center.y - 50);
                Assert.Equal(AppCore.AppTouchProcess.movePage, pane.touchProcess);
                release(left);
                Assert.Equal(AppCore.AppTouchProcess.none, pane.touchProcess);

                MathVec2 moved = new MathVec2();
                // The page centre must equal the drag distance converted from viewport pixels to
                // screen units.
                doc.convertViewportToScreen(100, -50, moved);
                Assert.Equal(moved.x, page.onscreenCenter.x, 6);
                Assert.Equal(moved.y, page.onscreenCenter.y, 6);
                // The drawn centre eases after the page centre, so the grab waits until it
                // arrives.
                settle(() => Math.Abs(page.chaseCenter.x - page.onscreenCenter.x) < 1e-5);
                // the picture's middle now lies 100 pixels right and 50 down
                Bitmap shot = grab("dragged");
                // The picture's middle is now at (+100, -50); the quarters are sampled 40 pixels
                // from it.
                AssertColor(Color.Red, at(shot, 100 - 40, -50 + 40), "top left quarter");
                AssertColor(Color.Yellow, at(shot, 100 + 40, -50 - 40), "bottom right quarter");
            });
        }

        [Fact]
        public void ShiftArrowKeysPanAndShiftHeldKeepsADragOnOneAxis()
        {
            string picture = quarters();
            AppHost.run(() =>
            {
                openFlat(picture);
                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale200);
                // Each shifted arrow press moves the page by a tenth of the smaller usable radius.
                double step = 0.1 * doc.usableMinRadius;

                // The picture moves opposite to the arrow: left gives +step in x and up gives
                // -step in y.
                key((char)8592, kShift);    // left: the picture moves right
                Assert.Equal(step, page.onscreenCenter.x, 6);
                key((char)8593, kShift);    // up: the picture moves down
                Assert.Equal(-step, page.onscreenCenter.y, 6);

                // MyForm hands on the shift key itself as a key press with the shift bit
                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.fitInScreen);
                // Choosing fit and then 200% again puts the picture back in the middle before the
                // drag.
                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale200);
                // With shift held, the 120 right by 40 up drag keeps only the larger horizontal
                // part, so x follows the mouse and y stays 0.
                AppEntry.processKeyPress('\0', kShift);
                drag(left, center.x, center.y, center.x + 120, center.y + 40);
                release(left);
                // Shift is released separately, as MyForm does when the key comes up.
                AppEntry.processKeyRelease('\0', 0);
                AppHost.frames();
                Assert.Equal(doc.convertViewportToScreenX(120), page.onscreenCenter.x, 6);
                Assert.Equal(0.0, page.onscreenCenter.y, 6);
            });
        }

        // ---- Job 5: rotate and flip ----

        [Fact]
        public void RotationMenuTurnsThePictureAndReportsItsEntry()
        {
            string picture = quarters();
            AppHost.run(() =>
            {
                openFlat(picture);
                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale200);
                // Rotation entries are checked in this order, ending at normal, so the last grab
                // shows the picture as opened.
                foreach (MenuRotation.Values entry in new[] { MenuRotation.Values.clockwise90, MenuRotation.Values.counterClockwise90,
                    MenuRotation.Values.upsideDown, MenuRotation.Values.normal })
                {
                    pane.setValuei(AppCmds.ValuesInt.rotation, (int)entry);
                    // The page angle comes from kRotationValues at the entry's index, and the menu
                    // reports it back in degrees and as the entry.
                    Assert.Equal(MenuRotation.kRotationValues[(int)entry], page.angle);
                    Assert.Equal(page.angle, pane.getValuef(AppCmds.ValuesFloat.angleDegrees));
                    Assert.Equal((int)entry, pane.getValuei(AppCmds.ValuesInt.rotation));
                    // The grabs wait for the eased angle to reach the set one.
                    settle(() => page.chaseAngle == page.angle);
                    // A quarter turn counterclockwise carries the top right green quarter to the
                    // top left and the other quarters around with it; upside down swaps each
                    // quarter with the one diagonally opposite.
                    if (entry == MenuRotation.Values.counterClockwise90)
                        AssertQuarters("rotated-ccw90", Color.Lime, Color.Yellow, Color.Red, Color.Blue);
                    else if (entry == MenuRotation.Values.upsideDown)
                        AssertQuarters("rotated-180", Color.Yellow, Color.Blue, Color.Lime, Color.Red);
                }
                AssertQuarters("rotated-back", Color.Red, Color.Lime, Color.Blue, Color.Yellow);
            });
        }

        [Fact]
        public void FlipEntriesMirrorThePictureAndAreCheckedWhileOn()
        {
            string picture = quarters();
            AppHost.run(() =>
            {
                openFlat(picture);
                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale200);
                // Both flips are entries of the rotation menu and each is toggled by choosing it.
                int horz = (int)MenuRotation.Values.flipHorz, vert = (int)MenuRotation.Values.flipVert;

                pane.setValuei(AppCmds.ValuesInt.rotation, horz);
                Assert.True(item.flipHorz);
                // Status bit 1 marks an entry as checked; only the flip that is on shows it.
                Assert.Equal(1, pane.getValueiStatus(AppCmds.ValuesInt.rotation, horz) & 1);
                Assert.Equal(0, pane.getValueiStatus(AppCmds.ValuesInt.rotation, vert) & 1);
                // A horizontal flip is drawn as a half turn about the vertical axis, a vertical
                // flip as a half turn about the horizontal axis; the grabs wait for those turns to
                // finish.
                settle(() => item.chaseAngleY == 180.0);
                AssertQuarters("flipped-horz", Color.Lime, Color.Red, Color.Yellow, Color.Blue);

                pane.setValuei(AppCmds.ValuesInt.rotation, vert);
                settle(() => item.chaseAngleX == 180.0);
                // Both flips together look the same as the upside-down rotation.
                AssertQuarters("flipped-both", Color.Yellow, Color.Blue, Color.Lime, Color.Red);

                // a second choice of each undoes it; the rotation itself was never touched
                pane.setValuei(AppCmds.ValuesInt.rotation, horz);
                pane.setValuei(AppCmds.ValuesInt.rotation, vert);
                Assert.False(item.flipHorz || item.flipVert);
                // The flips live on the item while the rotation lives on the page, so the page
                // angle stays 0 throughout.
                Assert.Equal(0.0, page.angle);
                settle(() => item.chaseAngleX == 0.0 && item.chaseAngleY == 0.0);
                AssertQuarters("unflipped", Color.Red, Color.Lime, Color.Blue, Color.Yellow);
            });
        }

        [Fact]
        public void RightDragTurnsThePictureAndAQuickRightClickStraightensIt()
        {
            string picture = quarters();
            AppHost.run(() =>
            {
                openFlat(picture);
                // a quarter turn counterclockwise about the middle of the view
                drag(right, center.x + 200, center.y, center.x, center.y + 200);
                // The drag goes from 200 pixels right of the middle to 200 above it, a sweep of 90
                // degrees counterclockwise about the middle.
                Assert.Equal(AppCore.AppTouchProcess.rotatePage, pane.touchProcess);
                release(right);
                Assert.Equal(90.0, page.angle, 6);
                // A turn that ends on a menu angle makes the menu report that entry.
                Assert.Equal((int)MenuRotation.Values.counterClockwise90, pane.getValuei(AppCmds.ValuesInt.rotation));

                // A right press and release without any movement sets the angle back to 0 and the
                // menu back to normal.
                press(right, center.x, center.y - 100);
                release(right);
                Assert.Equal(0.0, page.angle);
                Assert.Equal((int)MenuRotation.Values.normal, pane.getValuei(AppCmds.ValuesInt.rotation));
            });
        }

        // ---- Job 6: 360 panorama ----

        [Fact]
        public void TwoToOnePanoramaIsFoundEquirectangularAndDrawnAroundTheViewer()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                openFlat(pano);
                // The projection is detected when the file opens, even while it is shown flat, and
                // the type menu stays at auto.
                Assert.Equal(MathUV360.equirectangular, view360.auto360);
                Assert.Equal((int)MenuType360.Values.auto, pane.getValuei(AppCmds.ValuesInt.type360));
                // getType360(false) gives the projection in use, which under auto is the detected
                // one.
                Assert.Equal(MathUV360.equirectangular, pane.getType360(false));
                Assert.False(pane.isViewing360());

                AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                AppHost.frames();
                Assert.True(pane.isViewing360());
                // Status bit 1 of the toggle command marks 360 viewing as on.
                Assert.Equal(1, pane.getCommandStatus(AppCmds.CmdTypes.toggle360Viewing) & 1);
                Assert.Equal(MathUV360.equirectangular, sphere.backgroundType);
                // At 25% the view is wide enough to show yellow 400 pixels left of the middle and
                // green 400 pixels right of it.
                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale25);
                settle(() => Math.Abs(view360.chaseScale - 0.25) < 1e-4);
                Bitmap shot = grab("pano-ahead");
                AssertColor(Color.Red, at(shot, 0, 0), "ahead");
                AssertColor(Color.Yellow, at(shot, -400, 0), "to the left");
                AssertColor(Color.Lime, at(shot, 400, 0), "to the right");

                AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                AppHost.frames();
                Assert.False(pane.isViewing360());
                // flat again: the picture as it is, its left edge blue, its middle red
                pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale100);
                // Flat at 100% the 512-pixel picture spans -256 to +255 about the middle; -230
                // falls in the blue strip of columns 0 to 63.
                settle(() => Math.Abs(doc.chaseScale - 1.0) < 1e-4);
                shot = grab("pano-flat");
                AssertColor(Color.Blue, at(shot, -230, 0), "left edge of the flat picture");
                AssertColor(Color.Red, at(shot, 0, 0), "middle of the flat picture");
            });
        }

        [Fact]
        public void PanoramaShowsTheSkyAboveAndTheGroundBelow()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                // open360 asserts that 360 viewing came on, so the try block below always starts
                // in 360 view.
                open360(pano);
                try
                {
                    pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale25);
                    settle(() => Math.Abs(view360.chaseScale - 0.25) < 1e-4);
                    Bitmap shot = grab("pano-sky");
                    // center.y - 20 above the middle is 20 pixels below the top of the view, and
                    // 20 - center.y is 20 pixels above its bottom.
                    AssertColor(sky, at(shot, 0, center.y - 20), "straight ahead, at the top of the view");
                    AssertColor(ground, at(shot, 0, 20 - center.y), "straight ahead, at the bottom of the view");
                }
                finally { leave360(); }
            });
        }

        [Fact]
        public void TypeMenuOverridesTheDetectedProjectionForThatFile()
        {
            // A copy of the quartered picture is placed in the panorama's folder, so the playlist
            // can step between the two files.
            string pano = panorama(), other = Path.Combine(Path.GetDirectoryName(pano), "quarters.png");
            File.Copy(quarters(), other);
            AppHost.run(() =>
            {
                open360(pano);
                try
                {
                    pane.setValuei(AppCmds.ValuesInt.type360, (int)MenuType360.Values.fisheye);
                    Assert.Equal((int)MenuType360.Values.fisheye, pane.getValuei(AppCmds.ValuesInt.type360));
                    Assert.Equal(MathUV360.fisheye, pane.getType360(false));
                    // getType360(true) still returns the detected projection while false returns
                    // the chosen one.
                    Assert.Equal(MathUV360.equirectangular, pane.getType360(true));
                    Assert.Equal(MathUV360.fisheye, sphere.backgroundType);
                    // a cubemap needs a cubemap file: that entry is disabled here
                    Assert.Equal(2, pane.getValueiStatus(AppCmds.ValuesInt.type360, (int)MenuType360.Values.cubemap) & 2);
                    // Status bit 2 marks a disabled entry; here cubemap is disabled and fisheye is
                    // not.
                    Assert.Equal(0, pane.getValueiStatus(AppCmds.ValuesInt.type360, (int)MenuType360.Values.fisheye) & 2);

                    // the choice stays with the file: stepping away and back brings it again
                    AppEntry.processCommand(AppCmds.CmdTypes.stepForward);
                    // The other picture has its own type choice, auto, and is drawn as flat360.
                    AppHost.pump(() => pane.thePlaylist.fileNames[pane.thePlaylist.activeIndex] == "quarters.png" && pane.mediaIsActive());
                    AppHost.frames();
                    Assert.Equal((int)MenuType360.Values.auto, pane.getValuei(AppCmds.ValuesInt.type360));
                    Assert.Equal(MathUV360.flat360, sphere.backgroundType);
                    AppEntry.processCommand(AppCmds.CmdTypes.stepBack);
                    AppHost.pump(() => pane.thePlaylist.fileNames[pane.thePlaylist.activeIndex] == "pano.png" && pane.mediaIsActive());
                    AppHost.frames();
                    // Stepping back brings back the fisheye choice, so the choice is kept per
                    // file.
                    Assert.Equal((int)MenuType360.Values.fisheye, pane.getValuei(AppCmds.ValuesInt.type360));

                    pane.setValuei(AppCmds.ValuesInt.type360, (int)MenuType360.Values.auto);
                    // Going back to auto returns to the detected equirectangular projection.
                    Assert.Equal(MathUV360.equirectangular, sphere.backgroundType);
                }
                finally { leave360(); }
            });
        }

        [Fact]
        public void ViewMenuMorphsFromTheOldProjectionToTheNew()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                // The view style lasts beyond this test, so it is saved before anything changes
                // it.
                var saved = view360.view360;
                open360(pano);
                try
                {
                    pane.setValuei(AppCmds.ValuesInt.view360, (int)MenuView360.Values.natural);
                    // A morph time of 0 means no change of view is in progress.
                    settle(() => member<double>("morphTime360") == 0.0);
                    // At 10% the whole width of the view is picture, so yellow appears 500 pixels
                    // left of the middle.
                    pane.setValuef(AppCmds.ValuesFloat.zoomScale, 0.1);
                    settle(() => Math.Abs(view360.chaseScale - 0.1) < 1e-4);
                    AssertColor(Color.Yellow, at(grab("view-natural"), -500, 0), "natural: the whole view is picture");

                    pane.setValuei(AppCmds.ValuesInt.view360, (int)MenuView360.Values.elliptical);
                    Assert.Equal((int)MenuView360.Values.elliptical, pane.getValuei(AppCmds.ValuesInt.view360));
                    // During a change the new style is backgroundStyle, the old one is
                    // backgroundStyle2, and the mix between them runs for morphTime360, set to 0.5
                    // here.
                    Assert.Equal(MathView360.elliptical, sphere.backgroundStyle);
                    Assert.Equal(MathView360.natural, sphere.backgroundStyle2);
                    Assert.Equal(0.5, member<double>("morphTime360"));
                    AppHost.frames();
                    Assert.True(sphere.backgroundStyleMix > 0.0 && sphere.backgroundStyleMix < 1.0, "part way: " + sphere.backgroundStyleMix);
                    settle(() => member<double>("morphTime360") == 0.0);
                    // When the morph ends the mix is 0, which leaves only the new style drawn.
                    Assert.Equal(0.0, sphere.backgroundStyleMix);

                    // the whole sphere in an ellipse: the sides of the view are background
                    Bitmap shot = grab("view-elliptical");
                    // In the elliptical view the sphere sits inside an ellipse, so 560 pixels to
                    // the side lies outside the picture: it is neither the yellow nor the blue
                    // that the panorama has on that side.
                    AssertColor(Color.Red, at(shot, 0, 0), "elliptical: ahead in the middle");
                    Color side = at(shot, -560, 0);
                    Assert.True(side.ToArgb() != Color.Yellow.ToArgb() && side.ToArgb() != Color.Blue.ToArgb(), "outside the ellipse: " + side);
                }
                finally
                {
                    pane.setValuei(AppCmds.ValuesInt.view360, (int)saved);
                    leave360();
                }
            });
        }

        [Fact]
        public void DirectionMenuTurnsTheViewAndCanMakeItTheNewForward()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                open360(pano);
                try
                {
                    // Each entry is listed with the pitch, yaw and colour expected ahead.
                    // Color.Empty means no pixel check, used for up and down. A yaw of +90 looks
                    // left, onto yellow.
                    var dirs = new[] { (MenuViewDir360.Values.behind, 0.0, 180.0, Color.Blue), (MenuViewDir360.Values.left, 0.0, 90.0, Color.Yellow),
                        (MenuViewDir360.Values.right, 0.0, -90.0, Color.Lime), (MenuViewDir360.Values.up, 90.0, 0.0, Color.Empty),
                        (MenuViewDir360.Values.down, -90.0, 0.0, Color.Empty), (MenuViewDir360.Values.ahead, 0.0, 0.0, Color.Red) };
                    foreach (var (dir, pitch, yaw, seen) in dirs)
                    {
                        pane.setValuei(AppCmds.ValuesInt.viewDir360, (int)dir);
                        Assert.Equal(pitch, view360.angles.x);
                        Assert.Equal(yaw, view360.angles.y);
                        // The chosen entry is checked and another is not; while ahead is chosen,
                        // behind is the one tested as unchecked.
                        Assert.Equal(1, pane.getValueiStatus(AppCmds.ValuesInt.viewDir360, (int)dir) & 1);
                        Assert.Equal(0, pane.getValueiStatus(AppCmds.ValuesInt.viewDir360, (int)(dir == MenuViewDir360.Values.ahead ? MenuViewDir360.Values.behind : MenuViewDir360.Values.ahead)) & 1);
                        settle(() => Math.Abs(view360.chaseAngles.x - pitch) + Math.Abs(view360.chaseAngles.y - yaw) < 1e-3);
                        if (seen != Color.Empty)
                            AssertColor(seen, at(grab("dir-" + dir), 0, 0), dir.ToString());
                    }

                    // looking left, set that as forward: the angles return to 0 and the view stays
                    int restore = (int)MenuViewDir360.Values.restoreForward;
                    // Restore is disabled (status bit 2) while no new forward has been set.
                    Assert.Equal(2, pane.getValueiStatus(AppCmds.ValuesInt.viewDir360, restore) & 2);
                    pane.setValuei(AppCmds.ValuesInt.viewDir360, (int)MenuViewDir360.Values.left);
                    settle(() => Math.Abs(view360.chaseAngles.y - 90) < 1e-3);
                    // Setting a forward moves the current yaw into defaultView, so the yaw reads 0
                    // while the view still looks left and stays yellow.
                    pane.setValuei(AppCmds.ValuesInt.viewDir360, (int)MenuViewDir360.Values.setForward);
                    Assert.Equal(0.0, view360.angles.y);
                    Assert.False(view360.defaultView.isIdentity());
                    // Once a forward is set, restore becomes enabled.
                    Assert.Equal(0, pane.getValueiStatus(AppCmds.ValuesInt.viewDir360, restore) & 2);
                    AssertColor(Color.Yellow, at(grab("dir-new-forward"), 0, 0), "the new forward");

                    // restoring keeps looking where it looks, and ahead is the picture's ahead again
                    pane.setValuei(AppCmds.ValuesInt.viewDir360, restore);
                    // Restoring clears defaultView and puts the turn back into the angles, so the
                    // eased yaw is already 90 with no jump in the view.
                    Assert.True(view360.defaultView.isIdentity());
                    Assert.Equal(90.0, view360.chaseAngles.y, 3);
                    pane.setValuei(AppCmds.ValuesInt.viewDir360, (int)MenuViewDir360.Values.ahead);
                    // Ahead is the panorama's own ahead again, red.
                    settle(() => Math.Abs(view360.chaseAngles.y) < 1e-3);
                    AssertColor(Color.Red, at(grab("dir-restored"), 0, 0), "ahead restored");
                }
                finally { leave360(); }
            });
        }

        [Fact]
        public void MoveModeDecidesHowADragTurnsTheView()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                // The move mode lasts beyond this test; it is saved here and restored in finally.
                var saved = member<MenuMoveMode360.Values>("moveMode360");
                open360(pano);
                try
                {
                    pane.setValuei(AppCmds.ValuesInt.moveMode360, (int)MenuMoveMode360.Values.normal);
                    Assert.Equal((int)MenuMoveMode360.Values.normal, pane.getValuei(AppCmds.ValuesInt.moveMode360));
                    pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale100);

                    // normal: 20 degrees of turn per screen unit of drag at 100%, left-right turns,
                    // up-down tilts, the roll stays 0
                    drag(left, center.x, center.y, center.x + 120, center.y + 60);
                    // In normal mode, at 100%, the turn is 20 degrees per screen unit of drag: yaw
                    // follows x, and pitch follows y with the opposite sign, so dragging up tilts
                    // the view down.
                    Assert.Equal(AppCore.AppTouchProcess.move360, pane.touchProcess);
                    release(left);
                    Assert.Equal(doc.convertViewportToScreenX(120) * 20.0, view360.angles.y, 4);
                    Assert.Equal(-doc.convertViewportToScreenY(60) * 20.0, view360.angles.x, 4);
                    Assert.Equal(0.0, view360.angles.z);

                    // unrestricted lets the view roll; leaving it levels the roll again
                    pane.setValuei(AppCmds.ValuesInt.moveMode360, (int)MenuMoveMode360.Values.unrestricted);
                    // In unrestricted mode angleDegrees sets the roll, stored negated, so 30 gives
                    // -30.
                    pane.setValuef(AppCmds.ValuesFloat.angleDegrees, 30.0);
                    Assert.Equal(-30.0, view360.angles.z);
                    // Switching to another mode sets the roll back to 0.
                    pane.setValuei(AppCmds.ValuesInt.moveMode360, (int)MenuMoveMode360.Values.combination);
                    Assert.Equal(0.0, view360.angles.z);
                }
                finally
                {
                    pane.setValuei(AppCmds.ValuesInt.moveMode360, (int)saved);
                    leave360();
                }
            });
        }

        // The view turned by the same drag from straight ahead, drawn before the button is let go
        static Bitmap grabWhileDragging(string name)
        {
            // Each grab starts from ahead, so with and without grid lines the same 30-pixel drag
            // gives the same turn.
            pane.setValuei(AppCmds.ValuesInt.viewDir360, (int)MenuViewDir360.Values.ahead);
            settle(() => Math.Abs(view360.chaseAngles.y) < 1e-4);
            drag(left, center.x, center.y, center.x + 30, center.y);
            // The grid is drawn with material 4 of modelMedia3D; its alpha rises while the drag is
            // held.
            MdlMaterial gridMat = member<MdlModel>("modelMedia3D").materialArray[4];
            // The grab waits until the eased view reaches the dragged angle and the grid's alpha
            // is past 0.25, then the button is released after the grab.
            settle(() => Math.Abs(view360.chaseAngles.y - view360.angles.y) < 1e-4 && gridMat.materialAlpha > 0.25f);
            Bitmap shot = grab(name);
            release(left);
            return shot;
        }

        [Fact]
        public void OptionsMenuGridlinesShowWhileDraggingAndAnimateTurnsTheView()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                bool savedGrid = member<bool>("gridlines360");
                int grid = (int)MenuOptions360.Values.gridlines, animate = (int)MenuOptions360.Values.animate;
                openFlat(pano);
                // The gridlines entry is disabled (bit 2) while the picture is flat and enabled
                // once 360 viewing is on.
                Assert.Equal(2, pane.getValueiStatus(AppCmds.ValuesInt.options360, grid) & 2);
                AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                try
                {
                    Assert.Equal(0, pane.getValueiStatus(AppCmds.ValuesInt.options360, grid) & 2);
                    // setValuei toggles the option, so gridlines are turned off only if they were
                    // saved as on.
                    if (savedGrid)
                        pane.setValuei(AppCmds.ValuesInt.options360, grid);
                    Assert.False(member<bool>("gridlines360"));
                    MdlMaterial gridMat = member<MdlModel>("modelMedia3D").materialArray[4];
                    Bitmap without = grabWhileDragging("grid-off");

                    pane.setValuei(AppCmds.ValuesInt.options360, grid);
                    Assert.True(member<bool>("gridlines360"));
                    Assert.Equal(1, pane.getValueiStatus(AppCmds.ValuesInt.options360, grid) & 1);
                    Bitmap with = grabWhileDragging("grid-on");
                    // the grid fades out once the button is let go
                    settle(() => gridMat.materialAlpha == 0.0f);
                    // Every fourth pixel is sampled inside a 100-pixel margin; more than 100
                    // differing samples count as grid lines drawn.
                    int differ = 0;
                    for (int x = 100; x < with.Width - 100; x += 4)
                        for (int y = 100; y < with.Height - 100; y += 4)
                            if (with.GetPixel(x, y) != without.GetPixel(x, y)) differ++;
                    Assert.True(differ > 100, "grid lines drawn: " + differ);

                    double yaw = view360.angles.y;
                    // The animate entry also toggles: after three frames the yaw has moved, and a
                    // second choice turns animation off.
                    pane.setValuei(AppCmds.ValuesInt.options360, animate);
                    Assert.True(view360.getAnimateOn());
                    AppHost.frames(); AppHost.frames(); AppHost.frames();
                    Assert.NotEqual(yaw, view360.angles.y);
                    pane.setValuei(AppCmds.ValuesInt.options360, animate);
                    Assert.False(view360.getAnimateOn());
                }
                finally
                {
                    // Toggling restores the saved gridlines setting only when it differs.
                    if (member<bool>("gridlines360") != savedGrid)
                        pane.setValuei(AppCmds.ValuesInt.options360, grid);
                    leave360();
                }
            });
        }

        [Fact]
        public void ClickOnTheCompassLevelsTheView()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                open360(pano);
                try
                {
                    // A fade level of 0 would hide the compass, so it is checked first.
                    Assert.NotEqual(0.0, AppEntry.getUIFadeLevel());
                    // the compass: 15% of the smaller radius in from the left, 30% down from the top
                    double r = doc.viewportRadiusUsable.x < doc.viewportRadiusUsable.y ? doc.viewportRadiusUsable.x : doc.viewportRadiusUsable.y;
                    // With usable radii 500x300 and centre (500, 300): r = 300, x = 0 + 45 = 45
                    // and y = 600 - 90 = 510.
                    double x = center.x - doc.viewportRadiusUsable.x + 0.15 * r, y = center.y + doc.viewportRadiusUsable.y - 0.30 * r;
                    // The angles are set directly so that each of the three clicks has a part to
                    // remove.
                    view360.angles.x = 20.0;
                    view360.angles.y = 40.0;
                    view360.angles.z = -30.0;

                    // each click takes away one: first the roll, then the tilt, then the turn
                    press(left, x, y);
                    // A press on the compass is handled as compass tracking, not as a drag of the
                    // view.
                    Assert.Equal(AppCore.AppTouchProcess.trackCompass, pane.touchProcess);
                    release(left);
                    // Tuples compare roll, pitch and yaw in that order; after the first click only
                    // the roll has gone.
                    Assert.Equal((0.0, 20.0, 40.0), (view360.angles.z, view360.angles.x, view360.angles.y));
                    press(left, x, y);
                    release(left);
                    Assert.Equal((0.0, 0.0, 40.0), (view360.angles.z, view360.angles.x, view360.angles.y));
                    press(left, x, y);
                    release(left);
                    Assert.Equal(0.0, view360.angles.y);
                }
                finally { leave360(); }
            });
        }

        [Fact]
        public void Toggle360UiCommandTurnsTheViewOnAndOffWithIt()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                openFlat(pano);
                // Status bit 1 tells whether the 360 UI toggle is on; the value is saved so
                // finally can put it back.
                bool savedUI = (AppEntry.getCommandStatus(AppCmds.CmdTypes.toggle360UI) & 1) != 0;
                try
                {
                    // The UI toggle is made off and 360 viewing is left, so the next toggle is
                    // known to turn both on.
                    if (savedUI)
                        AppEntry.processCommand(AppCmds.CmdTypes.toggle360UI);
                    leave360();
                    AppEntry.processCommand(AppCmds.CmdTypes.toggle360UI);
                    Assert.Equal(1, AppEntry.getCommandStatus(AppCmds.CmdTypes.toggle360UI) & 1);
                    Assert.True(pane.isViewing360());
                    // the same toggle from the Settings menu
                    Assert.Equal(1, pane.getValueiStatus(AppCmds.ValuesInt.settings, (int)MenuSettings.Values.view360UI) & 1);

                    // Turning the UI toggle off also turns 360 viewing off.
                    AppEntry.processCommand(AppCmds.CmdTypes.toggle360UI);
                    Assert.Equal(0, AppEntry.getCommandStatus(AppCmds.CmdTypes.toggle360UI) & 1);
                    Assert.False(pane.isViewing360());

                    // the 360 options menu's own entry switches the view alone
                    pane.setValuei(AppCmds.ValuesInt.options360, (int)MenuOptions360.Values.numValues);
                    // The options entry numValues switches the 360 view on alone, leaving the UI
                    // toggle off.
                    Assert.True(pane.isViewing360());
                    Assert.Equal(1, pane.getValueiStatus(AppCmds.ValuesInt.options360, (int)MenuOptions360.Values.numValues) & 1);
                    Assert.Equal(0, AppEntry.getCommandStatus(AppCmds.CmdTypes.toggle360UI) & 1);
                }
                finally
                {
                    // The view is left before and after the UI toggle is restored, since restoring
                    // it to on also switches the view on.
                    leave360();
                    if (((AppEntry.getCommandStatus(AppCmds.CmdTypes.toggle360UI) & 1) != 0) != savedUI)
                        AppEntry.processCommand(AppCmds.CmdTypes.toggle360UI);
                    leave360();
                }
            });
        }

        // ---- the other projection types ----

        // The world the test pictures show, by direction (x right, y up, z behind): round the
        // horizon red ahead, yellow to the left, green to the right and blue behind; above it sky
        // ahead and white elsewhere, below it ground ahead and grey elsewhere
        static Color world(double x, double y, double z)
        {
            // lon is 0 straight ahead (-z) and grows to the right: (1, 0, 0) gives 90, green; (0,
            // 0, 1) gives 180, blue. lat is the angle above the horizon.
            double lon = Math.Atan2(x, -z) * 180 / Math.PI, lat = Math.Atan2(y, Math.Sqrt(x * x + z * z)) * 180 / Math.PI;
            // Beyond 15 degrees of latitude, sky or ground fills a 120-degree wedge centred ahead,
            // and white or grey fills the rest.
            if (Math.Abs(lat) > 15)
                return Math.Abs(lon) < 60 ? (lat > 0 ? sky : ground) : (lat > 0 ? Color.White : Color.Gray);
            // On the horizon band red covers up to 20 degrees from ahead, blue anything past 160,
            // and the two sides take yellow or green.
            return Math.Abs(lon) < 20 ? Color.Red : Math.Abs(lon) > 160 ? Color.Blue : lon < 0 ? Color.Yellow : Color.Lime;
        }

        // The world in a layout: look(u, v) is the direction seen u across and v up the picture
        // (0 to 1), or null where the layout leaves it black
        static Bitmap worldPicture(int width, int height, Func<double, double, double[]> look)
        {
            // The caller owns the returned bitmap.
            Bitmap b = new Bitmap(width, height);
            for (int i = 0; i < width; i++)
                for (int j = 0; j < height; j++)
                {
                    // Pixels are sampled at their centres, and v is flipped so row 0 is the top:
                    // with a height of 160, row 0 gives v = 1 - 0.5/160.
                    double[] d = look((i + 0.5) / width, 1 - (j + 0.5) / height);
                    b.SetPixel(i, j, d == null ? Color.Black : world(d[0], d[1], d[2]));
                }
            return b;
        }

        // A fisheye lens circle, x and y -1 to 1 across it, its rim 90 degrees off the lens axis
        static double[] lens(double x, double y, bool ahead)
        {
            // A point r from the centre looks r * 90 degrees off the lens axis. s scales (x, y) to
            // the side part of a unit direction and c is its part along the axis: r = 0 looks
            // straight along the axis, r = 1 at right angles to it.
            double r = Math.Sqrt(x * x + y * y), s = r > 0 ? Math.Sin(r * Math.PI / 2) / r : 0, c = Math.Cos(r * Math.PI / 2);
            // Past the rim the result is null, which worldPicture paints black. The behind lens
            // looks along +z with x mirrored, so its picture stays upright and unmirrored from
            // inside.
            return r > 1 ? null : ahead ? new[] { x * s, y * s, -c } : new[] { -x * s, y * s, c };
        }

        // The 3x2 equi-angular cubemap as the program's EAC detection pairs its edges: left, front
        // and right on top; down, back and up below, that row turned a quarter clockwise
        static double[] eac(double u, double v)
        {
            // Three columns, clamped so that u = 1 stays in the last one.
            int col = Math.Min((int)(u * 3), 2);
            // Inside each face the angle runs from -45 to 45 degrees and x and y are its tangent:
            // u = 0.5 in column 1 gives 0 and so x = 0. v below 0.5 maps through 4v - 1, v above
            // through 4v - 3.
            double x = Math.Tan((u * 6 - col * 2 - 1) * Math.PI / 4), y = Math.Tan((v * 4 - (v < 0.5 ? 1 : 3)) * Math.PI / 4);
            // Top row: left face at x = -1, front at z = -1, right at x = 1.
            if (v >= 0.5)
                return col == 0 ? new[] { -1, y, -x } : col == 1 ? new[] { x, y, -1 } : new[] { 1, y, x };
            // Bottom row: down, back and up faces, with x and y swapped to account for that row's
            // quarter turn.
            return col == 0 ? new[] { y, -1, x } : col == 1 ? new[] { y, x, 1 } : new[] { y, 1, -x };
        }

        // Cube faces named as the playlist finds them (px right ... pz front, nz back), each
        // upright as seen from inside: x and y -1 to 1 across the face
        static readonly (string side, Func<double, double, double[]> look)[] cubeFaces = {
            ("px", (x, y) => new[] { 1, y, x }), ("nx", (x, y) => new[] { -1, y, -x }),
            ("py", (x, y) => new[] { x, 1, y }), ("ny", (x, y) => new[] { x, -1, -y }),
            ("pz", (x, y) => new[] { x, y, -1 }), ("nz", (x, y) => new[] { -x, y, 1 }) };

        // The world in each layout, that type chosen in the 360 menu and seen in the natural view
        // ahead, and behind where the layout holds the whole sphere: every point shows the
        // world's colour in its direction, so sky above, ground below, left on the left
        [Theory]
        [InlineData(MathUV360.flat360)]
        [InlineData(MathUV360.fisheye)]
        [InlineData(MathUV360.unstitchedHorz)]
        [InlineData(MathUV360.unstitchedVert)]
        [InlineData(MathUV360.equiAngularCubemap)]
        [InlineData(MathUV360.cubemap)]
        public void EachProjectionTypeShowsItsPictureUpright(MathUV360 type)
        {
            // For the cubemap, path is overwritten by each face's save below, so it ends as the
            // last face file written, the one that is opened.
            string folder = AppHost.folderWith(), path = Path.Combine(folder, type + ".png");
            Bitmap picture = null;
            switch (type)
            {
                // Latitude and longitude each span 5π/6, or 150 degrees, matching the height angle
                // set for this type below.
                case MathUV360.flat360:     // spread 150 degrees high and wide, as set below
                    picture = worldPicture(160, 160, (u, v) =>
                    {
                        // lon and lat are turned into a unit direction on the -z side, so u = 0.5,
                        // v = 0.5 looks straight ahead.
                        double lon = (u - 0.5) * Math.PI * 5 / 6, lat = (v - 0.5) * Math.PI * 5 / 6;
                        return new[] { Math.Cos(lat) * Math.Sin(lon), Math.Sin(lat), -Math.Cos(lat) * Math.Cos(lon) };
                    });
                    break;
                // One full lens circle in a square picture.
                case MathUV360.fisheye: picture = worldPicture(160, 160, (u, v) => lens(2 * u - 1, 2 * v - 1, true)); break;
                // Two circles side by side: u below 0.5 maps to x = 4u - 1, from -1 to 1, in the
                // ahead lens; the right half maps to the behind lens.
                case MathUV360.unstitchedHorz: picture = worldPicture(256, 128, (u, v) => lens(4 * u - (u < 0.5 ? 1 : 3), 2 * v - 1, u < 0.5)); break;
                // Two circles one above the other; the top half, where v is at least 0.5, is the
                // ahead lens.
                case MathUV360.unstitchedVert: picture = worldPicture(128, 256, (u, v) => lens(2 * u - 1, 4 * v - (v < 0.5 ? 1 : 3), v >= 0.5)); break;
                // 192x128 gives six 64x64 faces in the 3x2 layout.
                case MathUV360.equiAngularCubemap: picture = worldPicture(192, 128, eac); break;
                default:
                    // Each face is saved as sky_<side>.png, the name the playlist uses to find
                    // cube faces.
                    foreach (var (side, look) in cubeFaces)
                        using (Bitmap face = worldPicture(64, 64, (u, v) => look(2 * u - 1, 2 * v - 1)))
                            face.Save(path = Path.Combine(folder, "sky_" + side + ".png"), ImageFormat.Png);
                    break;
            }
            // picture stays null for the cubemap, whose faces were saved above.
            picture?.Save(path, ImageFormat.Png);
            AppHost.run(() =>
            {
                open360(path);
                try
                {
                    Assert.Equal(type, view360.auto360);    // the program takes it for that layout
                    // The type is also chosen in the menu, converted to its menu value, so the
                    // check below covers the chosen type rather than auto.
                    pane.setValuei(AppCmds.ValuesInt.type360, (int)MenuType360.convertType360ToValue(type));
                    Assert.Equal(type, pane.getType360(false));
                    if (type == MathUV360.flat360)
                        pane.setValuef(AppCmds.ValuesFloat.heightAngle, 150.0);
                    // The natural view at 50% fixes the projection that the sampled directions
                    // below depend on.
                    pane.setValuei(AppCmds.ValuesInt.view360, (int)MenuView360.Values.natural);
                    pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale50);
                    settle(() => member<double>("morphTime360") == 0.0 && Math.Abs(view360.chaseScale - 0.5) < 1e-4);
                    // the fisheye and the flat picture show only what lies ahead
                    bool whole = type != MathUV360.fisheye && type != MathUV360.flat360;
                    // Behind is checked only for layouts that hold the whole sphere.
                    foreach (var dir in whole ? new[] { MenuViewDir360.Values.ahead, MenuViewDir360.Values.behind } : new[] { MenuViewDir360.Values.ahead })
                    {
                        // Turning to look behind mirrors x and z in the expected directions.
                        double turn = dir == MenuViewDir360.Values.behind ? -1 : 1;
                        pane.setValuei(AppCmds.ValuesInt.viewDir360, (int)dir);
                        settle(() => Math.Abs(view360.chaseAngles.y - (turn < 0 ? 180 : 0)) < 1e-3);
                        // Ahead, (-1, 0) looks along (-2, 0, -3), about 34 degrees left, yellow;
                        // (0, 0.7) looks along (0, 1.4, -3), about 25 degrees up, sky; (0, 0.35)
                        // is about 13 degrees up, still red. Behind, (-1, 0) looks along (2, 0,
                        // 3), about 146 degrees, green.
                        Bitmap shot = grab("type-" + type + "-" + dir);
                        // at 50%, a point k half view heights off the middle looks along (2k, -3)
                        foreach (var (kx, ky) in new[] { (0.0, 0.0), (0, 0.35), (0, 0.7), (0, -0.35), (0, -0.7), (-0.35, 0), (-1, 0), (0.35, 0), (1, 0) })
                            AssertColor(world(2 * kx * turn, 2 * ky, -3 * turn), at(shot, kx * center.y, ky * center.y), $"{type}, {dir}, at {kx},{ky}");
                    }
                }
                finally { leave360(); }
            });
        }

        // ---- the rules these rest on ----

        [Fact]
        public void ZoomMenuEntryShownIsTheOneMatchingTheScaleAndIn360OnlyPercentagesApply()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                openFlat(pano);
                // A scale of 1.5 matches no entry, so the menu shows numValues.
                var shown = new[] { (0.25, MenuZoom.Values.scale25), (0.5, MenuZoom.Values.scale50), (1.0, MenuZoom.Values.scale100),
                    (2.0, MenuZoom.Values.scale200), (4.0, MenuZoom.Values.scale400), (1.5, MenuZoom.Values.numValues) };
                foreach (var (scale, entry) in shown)
                {
                    pane.setValuef(AppCmds.ValuesFloat.zoomScale, scale);
                    // The shown entry is derived from the scale, however the scale was set.
                    Assert.Equal((int)entry, pane.getValuei(AppCmds.ValuesInt.scaleMode));
                }
                // Fit is enabled (bit 2 clear) when the picture is shown flat.
                Assert.Equal(0, pane.getValueiStatus(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.fitInScreen) & 2);

                AppEntry.processCommand(AppCmds.CmdTypes.toggle360Viewing);
                try
                {
                    // In 360 the percentage entries set the sphere's scale.
                    pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale200);
                    Assert.Equal(2.0, view360.scale);
                    Assert.Equal((int)MenuZoom.Values.scale200, pane.getValuei(AppCmds.ValuesInt.scaleMode));
                    foreach (MenuZoom.Values entry in new[] { MenuZoom.Values.fitInScreen, MenuZoom.Values.fillScreen })
                    {
                        // Fit and fill are disabled in 360, and choosing them leaves the scale at
                        // 2.
                        Assert.Equal(2, pane.getValueiStatus(AppCmds.ValuesInt.scaleMode, (int)entry) & 2);
                        pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)entry);
                        Assert.Equal(2.0, view360.scale);
                    }
                }
                finally { leave360(); }
            });
        }

        [Fact]
        public void DoubleClickIn360SwitchesBetween100And50Percent()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                open360(pano);
                try
                {
                    // The scale is set directly to a value that is neither 100% nor 50%.
                    view360.scale = 2.0;
                    doubleClick(center.x + 100, center.y);
                    // From 2 the double click goes to 1, from 1 to 0.5 and from 0.5 back to 1; the
                    // clicked point makes no difference.
                    Assert.Equal(1.0, view360.scale);
                    doubleClick(center.x + 100, center.y);
                    Assert.Equal(0.5, view360.scale);
                    doubleClick(center.x - 100, center.y);
                    Assert.Equal(1.0, view360.scale);
                    // the flat page was not touched
                    Assert.Equal(0.0, page.onscreenCenter.x);
                }
                finally { leave360(); }
            });
        }

        [Fact]
        public void TurnsWrapIntoPlusOrMinus180Degrees()
        {
            string picture = quarters(), pano = panorama();
            AppHost.run(() =>
            {
                // from a quarter turn, half a turn more by the right button is 270 degrees: -90
                openFlat(picture);
                // Starting at 90 degrees, the drag sweeps from 200 right, through 200 above, to
                // 200 left: 180 degrees more, 270 in all, stored as -90, the clockwise entry.
                pane.setValuei(AppCmds.ValuesInt.rotation, (int)MenuRotation.Values.counterClockwise90);
                press(right, center.x + 200, center.y);
                moveTo(center.x, center.y + 200);
                moveTo(center.x - 200, center.y);
                release(right);
                Assert.Equal(-90.0, page.angle, 6);
                Assert.Equal((int)MenuRotation.Values.clockwise90, pane.getValuei(AppCmds.ValuesInt.rotation));

                // 37 steps of 5 degrees to the left in 360 end at 185: -175
                open360(pano);
                try
                {
                    // From 0, 37 steps of 5 degrees make 185, stored as -175.
                    for (int i = 1; i <= 37; i++)
                    {
                        // Frames run after every eighth press, keeping the queue under the 16
                        // events a frame noted below.
                        AppEntry.processKeyPress((char)8592, kShift);
                        if (i % 8 == 0)
                            AppHost.frames();   // AppEntry queues 16 events a frame
                    }
                    AppEntry.processKeyRelease('\0', 0);
                    AppHost.frames();
                    // The yaw is wrapped into plus or minus 180.
                    Assert.Equal(-175.0, view360.angles.y, 6);
                    // the eased view wrapped with it, so it turns the short way
                    Assert.InRange(view360.chaseAngles.y - view360.angles.y, -20.0, 20.0);
                }
                finally { leave360(); }
            });
        }

        [Fact]
        public void RotateAndFlipIn360TurnAndMirrorTheViewNotThePicture()
        {
            string pano = panorama();
            AppHost.run(() =>
            {
                open360(pano);
                try
                {
                    // In 360 the rotation menu sets the view's roll, not the page angle.
                    pane.setValuei(AppCmds.ValuesInt.rotation, (int)MenuRotation.Values.clockwise90);
                    Assert.Equal(90.0, view360.angles.z);   // the roll is kept negated
                    Assert.Equal((int)MenuRotation.Values.clockwise90, pane.getValuei(AppCmds.ValuesInt.rotation));
                    Assert.Equal(0.0, page.angle);
                    pane.setValuei(AppCmds.ValuesInt.rotation, (int)MenuRotation.Values.normal);

                    // The flip goes to the view and not to the item, and the menu shows it as
                    // checked.
                    pane.setValuei(AppCmds.ValuesInt.rotation, (int)MenuRotation.Values.flipHorz);
                    Assert.True(view360.flipHorz);
                    Assert.False(item.flipHorz);
                    Assert.Equal(1, pane.getValueiStatus(AppCmds.ValuesInt.rotation, (int)MenuRotation.Values.flipHorz) & 1);
                    // Choosing normal above set the roll back to 0; the grab waits for the eased
                    // roll and scale to get there.
                    pane.setValuei(AppCmds.ValuesInt.scaleMode, (int)MenuZoom.Values.scale25);
                    settle(() => Math.Abs(view360.chaseAngles.z) < 1e-3 && Math.Abs(view360.chaseScale - 0.25) < 1e-4);
                    Bitmap shot = grab("pano-flipped");
                    // Mirrored, green shows on the left and yellow on the right; a second choice
                    // of the flip turns it off.
                    AssertColor(Color.Lime, at(shot, -400, 0), "left, mirrored");
                    AssertColor(Color.Yellow, at(shot, 400, 0), "right, mirrored");
                    pane.setValuei(AppCmds.ValuesInt.rotation, (int)MenuRotation.Values.flipHorz);
                    Assert.False(view360.flipHorz);
                }
                finally { leave360(); }
            });
        }

        [Fact]
        public void OnlyAPictureTwiceAsWideAsHighIsTakenForEquirectangular()
        {
            string folder = AppHost.folderWith();
            using (Bitmap pano = panoramaBitmap(512, 256))
            {
                // The same panorama is saved at three shapes: 2:1, squeezed to 4:3, and stretched
                // to 2.56:1.
                pano.Save(Path.Combine(folder, "a-2to1.png"), ImageFormat.Png);
                using (Bitmap squeezed = new Bitmap(pano, 512, 384))
                    squeezed.Save(Path.Combine(folder, "b-4to3.png"), ImageFormat.Png);
                using (Bitmap wide = new Bitmap(pano, 512, 200))
                    wide.Save(Path.Combine(folder, "c-wide.png"), ImageFormat.Png);
            }
            AppHost.run(() =>
            {
                // 360 viewing is left first, because open does not change it.
                leave360();
                open(Path.Combine(folder, "a-2to1.png"));
                // Only the exact 2:1 picture is taken for equirectangular; both other shapes are
                // taken as flat360.
                Assert.Equal(MathUV360.equirectangular, view360.auto360);
                open(Path.Combine(folder, "b-4to3.png"));
                Assert.Equal(MathUV360.flat360, view360.auto360);
                open(Path.Combine(folder, "c-wide.png"));
                Assert.Equal(MathUV360.flat360, view360.auto360);
            });
        }
    }
}
