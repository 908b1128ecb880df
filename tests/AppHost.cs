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
using Xunit;

namespace Gallery.Tests
{
    /// <summary>
    /// Starts the program as it runs: one MyForm (under xvfb-run) whose GL control holds the
    /// context and whose timer calls AppEntry.processFrame and renderFrame. The form lives on one
    /// thread for all tests; run() hands a test body to that thread once startup is done.
    /// </summary>
    static class AppHost
    {
        static readonly BlockingCollection<Action> uiWork = new BlockingCollection<Action>();
        static Platform.MyForm form;

        static AppHost()
        {
            useGalleryData();
            Thread ui = new Thread(() => { foreach (Action work in uiWork.GetConsumingEnumerable()) work(); });
            ui.IsBackground = true;
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
        }

        // The program finds its shaders, ui images and texts among the entry assembly's
        // resources; under the test runner that is the runner, so MyFile is pointed at the
        // Gallery assembly (before the form starts; MyForm's own classInit is then a no-op)
        public static void useGalleryData()
        {
            Type t = typeof(Rendering.Platform.MyFile);
            Rendering.Platform.MyFile.classInit("Renvevik's Gallery", false, false, true);
            BindingFlags f = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
            t.GetField("appAssembly", f).SetValue(null, t.Assembly);
            t.GetField("resourceNames", f).SetValue(null, t.Assembly.GetManifestResourceNames());
            t.GetField("pathActualAppData", f).SetValue(null, @"Source_Data\");
        }

        // Run a test body on the form's thread, after the program has started
        public static void run(Action body)
        {
            ExceptionDispatchInfo failure = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                uiWork.Add(() =>
                {
                    try
                    {
                        if (form == null)
                        {
                            form = new Platform.MyForm(new string[0]);
                            form.Show();
                        }
                        pump(AppEntry.isDoneStartup);
                        body();
                    }
                    catch (Exception e) { failure = ExceptionDispatchInfo.Capture(e); }
                    done.Set();
                });
                done.Wait();
            }
            failure?.Throw();
        }

        // Let the form run frames until done() holds
        public static void pump(Func<bool> done)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 60, "timed out");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        // Let the form run a few timer frames
        public static void frames()
        {
            Stopwatch clock = Stopwatch.StartNew();
            pump(() => clock.ElapsedMilliseconds > 100);
        }

        public static AppCore pane
        {
            get { return ((AppCore[])typeof(AppEntry).GetField("appInstance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[0]; }
        }

        public static string folderWith(params string[] names)
        {
            string folder = Path.Combine(Path.GetTempPath(), "gallery-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string name in names)
                writePicture(Path.Combine(folder, name));
            return folder;
        }

        public static void writePicture(string path)
        {
            using (Bitmap picture = new Bitmap(4, 4))
                picture.Save(path, ImageFormat.Png);
        }
    }
}
