using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Threading;
using App.Core;
using App.Doc;
using Rendering.Platform;
using Tools.Platform;
using Xunit;

namespace Gallery.Tests
{
    // Starts the program once the way MyForm does (MyFile with embedded resources, MyPrefs, a GL
    // context, AppEntry.classInit, screen bounds, frames until startup is done) and runs every
    // call on that one GL thread. The embedded resources live in Gallery.exe, not in the runner.
    static class Host
    {
        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly object startLock = new object();
        static bool started;
        static OpenTK.GameWindow window;
        static double time;
        const BindingFlags kStatic = BindingFlags.NonPublic | BindingFlags.Static;

        public static void Run(Action action)
        {
            lock (startLock)
            {
                if (!started)
                {
                    started = true;
                    Thread thread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
                    thread.IsBackground = true;
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    work.Add(Start);
                }
            }
            Exception error = null;
            ManualResetEventSlim done = new ManualResetEventSlim();
            work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
            done.Wait();
            if (error != null)
                throw new Exception("failed on the GL thread", error);
        }

        static void Start()
        {
            MyFile.classInit("Renvevik's Gallery", false, false, true);
            Assembly gallery = typeof(AppEntry).Assembly;
            typeof(MyFile).GetField("appAssembly", kStatic).SetValue(null, gallery);
            typeof(MyFile).GetField("resourceNames", kStatic).SetValue(null, gallery.GetManifestResourceNames());
            MyPrefs.classInit();
            window = new OpenTK.GameWindow(640, 480);
            window.MakeCurrent();
            AppEntry.classInit();
            double[] bounds = { 0, 0, 640, 480 };
            AppEntry.setScreenBounds(bounds, bounds);
            FramesUntil(AppEntry.isDoneStartup);
            Frame();
        }

        public static void Frame()
        {
            time += 1.0 / 60.0;
            AppEntry.processFrame(time);
            AppEntry.renderFrame();
        }

        public static bool FramesUntil(Func<bool> ready)
        {
            for (int i = 0; i < 3000 && !ready(); i++)
            {
                Frame();
                Thread.Sleep(5);
            }
            return ready();
        }

        public static AppCore Pane
        {
            get { return (AppCore)((AppCore[])typeof(AppEntry).GetField("appInstance", kStatic).GetValue(null))[0]; }
        }

        public static string NewFolderWithPictures(params string[] names)
        {
            string folder = Path.Combine(Path.GetTempPath(), "gallery-core-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string name in names)
            {
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(16, 8))
                    bitmap.Save(Path.Combine(folder, name), System.Drawing.Imaging.ImageFormat.Png);
            }
            return folder;
        }
    }

    public class CoreTests
    {
        const int kShift = 1;   // MyForm's shift bit; AppCore reads it as its "control" modifier

        [Fact]
        public void PlusKeyAndWheelStepThroughZoomLevels()
        {
            Host.Run(() =>
            {
                AppCore pane = Host.Pane;
                int start = Array.IndexOf(AppCore.kZoomLevel, 1.0);
                pane.setValuef(AppCmds.ValuesFloat.zoomScale, 1.0);

                AppEntry.processKeyPress('+', 0);
                Host.Frame();
                Assert.Equal(AppCore.kZoomLevel[start + 1], pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);

                AppEntry.processMouseWheel(1.0, 320, 240, 0);
                Host.Frame();
                Assert.Equal(1.0, pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);

                AppEntry.processKeyPress('-', 0);
                Host.Frame();
                Assert.Equal(AppCore.kZoomLevel[start - 1], pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);
            });
        }

        [Fact]
        public void ZoomInStopsAtTheLargestLevel()
        {
            Host.Run(() =>
            {
                AppCore pane = Host.Pane;
                double largest = AppCore.kZoomLevel[AppCore.kZoomLevelMaxIndex];
                pane.setValuef(AppCmds.ValuesFloat.zoomScale, largest);
                AppEntry.processMouseWheel(-1.0, 320, 240, 0);
                Host.Frame();
                Assert.Equal(largest, pane.getValuef(AppCmds.ValuesFloat.zoomScale), 6);
            });
        }

        [Fact]
        public void ConfirmedDeleteQueryDeletesTheShownFile()
        {
            string folder = Host.NewFolderWithPictures("a.png", "b.png");
            string shown = null;
            Host.Run(() =>
            {
                AppEntry.openFiles(new[] { Path.Combine(folder, "a.png") });
                Assert.True(Host.FramesUntil(() => Host.Pane.mediaIsActive()));
                shown = Path.Combine(folder, Host.Pane.thePlaylist.fileNames[Host.Pane.thePlaylist.activeIndex]);

                AppEntry.processKeyPress((char)127, kShift);
                Host.Frame();
                Assert.True(AppEntry.messageIsActive());

                AppEntry.processKeyPress('\r', 0);
                Host.Frame();
                Assert.False(AppEntry.messageIsActive());
            });
            Assert.False(File.Exists(shown));
            Assert.Equal(1, Directory.GetFiles(folder).Length);
        }

        [Fact]
        public void EscapeDismissesTheDeleteQueryAndKeepsTheFile()
        {
            string folder = Host.NewFolderWithPictures("c.png");
            Host.Run(() =>
            {
                AppEntry.openFiles(new[] { Path.Combine(folder, "c.png") });
                Assert.True(Host.FramesUntil(() => Host.Pane.mediaIsActive()));

                AppEntry.processKeyPress((char)127, kShift);
                Host.Frame();
                Assert.True(AppEntry.messageIsActive());

                AppEntry.processKeyPress((char)27, 0);
                Host.Frame();
                Assert.False(AppEntry.messageIsActive());
                AppEntry.processKeyPress('\r', 0);
                Host.Frame();
            });
            Assert.True(File.Exists(Path.Combine(folder, "c.png")));
        }

        [Fact]
        public void PreferencesWrittenByOnePaneAreReadByTheNext()
        {
            Host.Run(() =>
            {
                AppCore pane = Host.Pane;
                int background = pane.getValuei(AppCmds.ValuesInt.background) == 5 ? 4 : 5;
                int moveMode = pane.getValuei(AppCmds.ValuesInt.moveMode360) == 2 ? 1 : 2;
                pane.setValuei(AppCmds.ValuesInt.background, background);
                pane.setValuei(AppCmds.ValuesInt.moveMode360, moveMode);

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
            Assert.Equal(12.0, DocUnits.convert(1.0, DocUnits.DocUnit.pica, DocUnits.DocUnit.point), 9);
            Assert.Equal(1.0, DocUnits.convert(12.0, DocUnits.DocUnit.point, DocUnits.DocUnit.pica), 9);
            Assert.Equal(1.0, DocUnits.convert(6.0, DocUnits.DocUnit.pica, DocUnits.DocUnit.inch), 9);
            Assert.Equal(DocUnits.screenDPI / 6.0, DocUnits.convert(1.0, DocUnits.DocUnit.pica, DocUnits.DocUnit.pixel), 9);
            Assert.Equal(1.0, DocUnits.convert(10.0, DocUnits.DocUnit.mm, DocUnits.DocUnit.cm), 9);
            Assert.Equal(10.0, DocUnits.convert(1.0, DocUnits.DocUnit.cm, DocUnits.DocUnit.mm), 9);
        }
    }
}
