/*
 * Runs the update flow end to end (checking the update info, downloading the zip and applying it)
 * against a local Python server script started for each test. Serve starts the script, points the
 * default web proxy and http_proxy at its loopback port and returns the folder it serves. Check
 * and the download calls start background work that WaitWhileWorking polls through MyUpdate's
 * status fields. MyUpdate and AppUpdate keep their state in static fields, so the constructor and
 * Dispose reset it, and each test works in its own temporary folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using App.Core;
using Tools.Platform;
using Xunit;

namespace Gallery.Tests
{
    // Check, download and apply an update against the stand-in server (stubs/update-server.py),
    // reached through a proxy setting as the program would be: the URLs stay downloads.example.
    public class UpdateTests : IDisposable
    {
        const string kInfoURL = "http://downloads.example/viewer/update.txt";
        const string kFileURL = "http://downloads.example/viewer/viewer.zip";
        /// <summary>
        /// A fresh folder for each test instance, named by a GUID so runs never share files.
        /// </summary>
        readonly string work = Path.Combine(Path.GetTempPath(), "gallery-update-" + Guid.NewGuid().ToString("N"));
        readonly string programDir = Path.GetDirectoryName(typeof(MyUpdate).Assembly.Location);
        /// <summary>
        /// Saved so Dispose can put back the proxy that Serve replaces.
        /// </summary>
        readonly IWebProxy savedProxy = WebRequest.DefaultWebProxy;
        Process server;
        string servedVersion;

        public UpdateTests()
        {
            Directory.CreateDirectory(work);
            // Loads the running build's version and paths, which NewerVersion reads; English is
            // chosen so the description text checked in CheckFindsNewerVersionAndItsText is fixed.
            MyUpdate.getAppInfo();
            MyUpdate.classSetLanguage("en", "US");
        }

        public void Dispose()
        {
            // The held-link test never calls Serve, so server can be null here.
            if (server != null && !server.HasExited)
                server.Kill();
            WebRequest.DefaultWebProxy = savedProxy;
            if (servedVersion != null)
                File.Delete(Path.Combine(Path.GetTempPath(), "viewer." + servedVersion + ".zip"));
            MyUpdate.autoUpdate = false;
            MyUpdate.infoStatus = MyUpdate.downloadStatus = MyUpdate.applyStatus = MyUpdateStatus.none;
            // Called again as in the constructor, after the apply test has set appFilePath,
            // appFileName and appIsClone by hand; the frame and the flag reset follow so that no
            // quit or status request carries over.
            MyUpdate.getAppInfo();
            AppUpdate.processFrame(true);
            AppUpdate.appNeedsToDisplayStatus = AppUpdate.appNeedsToQuit = false;
            // Cleanup errors are ignored so they never hide the test's own result.
            try { Directory.Delete(work, true); } catch { }
        }

        // Starts the stand-in on a free loopback port serving update.txt and viewer.zip made from
        // buildDir at the given version, and points web requests (and child processes) at it.
        string Serve(string version, string buildDir)
        {
            string script = null;
            // Walks up from the program's folder through each parent until it finds
            // stubs/update-server.py.
            for (string dir = programDir; dir != null && script == null; dir = Path.GetDirectoryName(dir))
                if (File.Exists(Path.Combine(dir, "stubs", "update-server.py")))
                    script = Path.Combine(dir, "stubs", "update-server.py");
            Assert.NotNull(script);
            string serveDir = Path.Combine(work, "serve");
            Directory.CreateDirectory(serveDir);
            ProcessStartInfo p = new ProcessStartInfo("python3", "\"" + script + "\" \"" + serveDir + "\" --make \"" + buildDir + "\" " + version);
            p.UseShellExecute = false;
            p.RedirectStandardOutput = true;
            p.RedirectStandardError = true;
            server = Process.Start(p);
            // The script's first output line is read and its second space-separated word is taken
            // as the port; ReadLine blocks until the server prints it.
            string proxy = "http://127.0.0.1:" + server.StandardOutput.ReadLine().Split(' ')[1];
            WebRequest.DefaultWebProxy = new WebProxy(proxy);
            // http_proxy reaches processes started from here, which do not see DefaultWebProxy.
            Environment.SetEnvironmentVariable("http_proxy", proxy);
            servedVersion = version;
            // Removes a zip left from an earlier run of this version so a download starts from
            // empty; DownloadResumesAPartialFile writes its half file only after this.
            File.Delete(Path.Combine(Path.GetTempPath(), "viewer." + version + ".zip"));
            return serveDir;
        }

        string SmallBuild()
        {
            string dir = Path.Combine(work, "build");
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            // Two small files, one in a subfolder, so the zip holds a nested path.
            File.WriteAllText(Path.Combine(dir, "a.txt"), "new");
            File.WriteAllText(Path.Combine(dir, "sub", "b.txt"), "new too");
            return dir;
        }

        // A version above the running build's, unique so downloads of other runs do not collide.
        static string NewerVersion()
        {
            // Example: with appVersion starting at 3 and a tick count ending in 0x1234, the result
            // is 4.4660.0.7; adding 1 to the first part makes it newer whatever follows.
            return (MyUpdate.appVersion[0] + 1) + "." + (Environment.TickCount & 0xffff) + ".0.7";
        }

        static void WaitWhileWorking(Func<MyUpdateStatus> status)
        {
            // At most 200 waits of 50 ms, about 10 seconds; it returns without failing, so the
            // caller's assertion catches a status that is still working.
            for (int i = 0; i < 200 && status() == MyUpdateStatus.working; i++)
                Thread.Sleep(50);
        }

        void Check()
        {
            MyUpdate.beginGetUpdateInfo(kInfoURL);
            WaitWhileWorking(() => MyUpdate.infoStatus);
        }

        [Fact]
        public void CheckFindsNewerVersionAndItsText()
        {
            string version = NewerVersion();
            Serve(version, SmallBuild());
            Check();
            Assert.Equal(MyUpdateStatus.success, MyUpdate.infoStatus);
            Assert.True(MyUpdate.updateIsNewer());
            Assert.Equal(version, MyUpdate.infoVersionText);
            // The text comes from the info's localizer with the en-US language set in the
            // constructor.
            Assert.Equal("Version " + version + " is ready to download.", MyUpdate.infoLocalizer.translate(MyUpdate.kIdDescription));
        }

        [Fact]
        public void SameVersionOffersNoUpdate()
        {
            // The running build's own version, so the server offers nothing newer.
            string version = string.Join(".", MyUpdate.appVersion);
            Serve(version, SmallBuild());
            Check();
            Assert.Equal(MyUpdateStatus.success, MyUpdate.infoStatus);
            Assert.False(MyUpdate.updateIsNewer());
        }

        [Fact]
        public void MissingUpdateInfoFailsTheCheck()
        {
            string serveDir = Serve(NewerVersion(), SmallBuild());
            // The server made this file at start; deleting it afterwards makes the info request
            // fail.
            File.Delete(Path.Combine(serveDir, "update.txt"));
            Check();
            Assert.Equal(MyUpdateStatus.failed, MyUpdate.infoStatus);
            Assert.NotEqual("", MyUpdate.infoError);
        }

        [Fact]
        public void DownloadWritesTheServedZip()
        {
            string serveDir = Serve(NewerVersion(), SmallBuild());
            Check();
            MyUpdate.beginDownloadUpdate(kFileURL);
            WaitWhileWorking(() => MyUpdate.downloadStatus);
            Assert.Equal(MyUpdateStatus.success, MyUpdate.downloadStatus);
            string zip = Path.Combine(Path.GetTempPath(), "viewer." + MyUpdate.infoVersionText + ".zip");
            long served = new FileInfo(Path.Combine(serveDir, "viewer.zip")).Length;
            // The size announced in the update info, the total the download counted and the bytes
            // on disk must all match the served zip.
            Assert.Equal(MyUpdate.infoDownloadSize, served);
            Assert.Equal(served, MyUpdate.downloadBytesTotal);
            Assert.Equal(File.ReadAllBytes(Path.Combine(serveDir, "viewer.zip")), File.ReadAllBytes(zip));
        }

        [Fact]
        public void DownloadResumesAPartialFile()
        {
            string serveDir = Serve(NewerVersion(), SmallBuild());
            Check();
            byte[] full = File.ReadAllBytes(Path.Combine(serveDir, "viewer.zip"));
            string zip = Path.Combine(Path.GetTempPath(), "viewer." + MyUpdate.infoVersionText + ".zip");
            // The first half of the zip is placed where the download writes, so the download must
            // go on from it to end up with the full file.
            File.WriteAllBytes(zip, full.Take(full.Length / 2).ToArray());
            MyUpdate.beginDownloadUpdate(kFileURL);
            WaitWhileWorking(() => MyUpdate.downloadStatus);
            Assert.Equal(MyUpdateStatus.success, MyUpdate.downloadStatus);
            Assert.Equal(full, File.ReadAllBytes(zip));
        }

        [Fact]
        public void ApplyReplacesTheProgramFilesAndRelaunchesIt()
        {
            // The program's own build output (its large native libraries left out) is both the
            // installed copy and the update, which also carries a marker file.
            string app = Path.Combine(work, "app"), build = Path.Combine(work, "build");
            Directory.CreateDirectory(app);
            Directory.CreateDirectory(build);
            // Files of 5,000,000 bytes or more are skipped, and only the top folder is copied,
            // since GetFiles does not descend.
            foreach (FileInfo f in new DirectoryInfo(programDir).GetFiles().Where(f => f.Length < 5000000))
            {
                f.CopyTo(Path.Combine(app, f.Name));
                f.CopyTo(Path.Combine(build, f.Name));
            }
            File.WriteAllText(Path.Combine(build, "update-marker.txt"), "updated");
            // The installed config gets different contents, so the later check shows that the
            // apply replaced it with the build's copy.
            File.WriteAllText(Path.Combine(app, "Gallery.exe.config"), "old");
            File.Copy(Path.Combine(app, "Gallery.exe"), Path.Combine(app, "Gallery.temp.exe"));
            string version = NewerVersion();
            string serveDir = Serve(version, build);
            // Placed where a download would have left it, so the apply finds the zip without a
            // download step.
            File.Copy(Path.Combine(serveDir, "viewer.zip"), Path.Combine(Path.GetTempPath(), "viewer." + version + ".zip"));

            // What Gallery.temp.exe does when started with update-<zip>: apply, quit, relaunch.
            Assert.True(AppUpdate.processLaunchArgs(new[] { "update-viewer." + version + ".zip" }));
            MyUpdate.appFilePath = app;
            MyUpdate.appFileName = "Gallery.temp.exe";
            MyUpdate.appIsClone = true;
            AppUpdate.processCommand(AppCmds.CmdTypes.applyUpdate);
            WaitWhileWorking(() => MyUpdate.applyStatus);
            Assert.Equal(MyUpdateStatus.success, MyUpdate.applyStatus);
            Assert.Equal("updated", File.ReadAllText(Path.Combine(app, "update-marker.txt")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(programDir, "Gallery.exe.config")), File.ReadAllBytes(Path.Combine(app, "Gallery.exe.config")));
            // A frame after the apply succeeds raises appNeedsToQuit, and processQuit then starts
            // the relaunch.
            AppUpdate.processFrame(true);
            Assert.True(AppUpdate.appNeedsToQuit);
            AppUpdate.processQuit();

            // /proc cmdline separates arguments with NUL, so this matches Gallery.exe in the app
            // folder started with update-done as its first argument.
            string launched = Path.Combine(app, "Gallery.exe") + "\0update-done\0";
            Process relaunched = null;
            // Polls up to 500 times, 20 ms apart (about 10 seconds), for the relaunched process,
            // then kills it so it does not outlive the test.
            for (int i = 0; i < 500 && relaunched == null; i++, Thread.Sleep(20))
                relaunched = Process.GetProcesses().FirstOrDefault(p => CommandLine(p.Id).Contains(launched));
            Assert.NotNull(relaunched);
            relaunched.Kill();
        }

        // Applying writes a replaced file anew, so a running copy that maps the old one (here a
        // second link to it) keeps the old contents
        [Fact]
        public void ApplyWritesAReplacedFileAnewAndLeavesTheOldOneToItsHolder()
        {
            string app = Path.Combine(work, "app"), zip = Path.Combine(work, "u.zip"), held = Path.Combine(work, "held");
            Directory.CreateDirectory(app);
            File.WriteAllText(Path.Combine(app, "a.txt"), "old");
            // ln without -s makes a second hard link, so held and a.txt share the old file until
            // one of them is replaced.
            Process.Start("ln", "\"" + Path.Combine(app, "a.txt") + "\" \"" + held + "\"").WaitForExit();
            System.IO.Compression.ZipFile.CreateFromDirectory(SmallBuild(), zip);

            MyZip unzipper = new MyZip();
            // The status is read right after beginUnzip, with no wait.
            unzipper.beginUnzip(zip, app, MyZipExists.overwrite, false, false);
            Assert.Equal(MyZipStatus.success, unzipper.status);
            Assert.Equal("new", File.ReadAllText(Path.Combine(app, "a.txt")));
            // held still reads old, so the unzip made a new a.txt instead of writing into the
            // existing file.
            Assert.Equal("old", File.ReadAllText(held));
        }

        static string CommandLine(int pid)
        {
            // Reads Linux /proc; a process that has exited or cannot be read gives an empty string
            // and so matches nothing.
            try { return File.ReadAllText("/proc/" + pid + "/cmdline"); }
            catch { return ""; }
        }
    }
}
