/*
 * Runs a self-update in three stages, each with its own status, error text and background task
 * that callers poll: fetching a tagged info file, downloading the update archive to the temp
 * folder, and unzipping it over the install folder. Applying is refused in the original
 * executable, so prepToApplyUpdate copies it to a ".temp.exe" clone and starts that clone with
 * "update-" plus the download name; after processLaunchArgs and getAppInfo, the clone waits for
 * the original to exit and applies the archive. finishedUpdating then relaunches the original with
 * "update-done", and its getAppInfo deletes the clone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using System.Threading.Tasks;
using tk = Tools;

using Rendering.FileIO;
using Rendering.Platform;

namespace Tools.Platform
{
    internal static class MyUpdate
    {
        public static bool autoUpdate = false;
        /// <summary>
        /// Filled by getAppInfo and compared part by part with infoVersion in updateIsNewer.
        /// </summary>
        public static int[] appVersion = { 1, 0, 0, 0 };
        public static string appVersionText = "1.0";
        public static string appFilePath = "";
        public static string appFileName = "";
        public static bool appPrefer32bit = false;
        public static bool appIsAdmin = false;
        public static bool appIsClone = false;
        public static MyUpdateStatus infoStatus = MyUpdateStatus.none;
        public static string infoError = "";
        /// <summary>
        /// Keeps its defaults for any tag missing from the info file, and keeps values from an
        /// earlier fetch as well, since the parse never resets it.
        /// </summary>
        public static int[] infoVersion = { 1, 0, 0, 0 };
        public static string infoVersionText = "1.0";
        public static int infoDateYear = 2022, infoDateMonth = 1, infoDateDay = 1;
        public static int infoDownloadSize = 0;
        public static tk.Common.CmnLocalize infoLocalizer = null;
        public static MyUpdateStatus downloadStatus = MyUpdateStatus.none;
        public static string downloadError = "";
        /// <summary>
        /// downloadBytesTotal is 0 or negative when the size is unknown; downloadBytesDone starts
        /// at the length of any partial file already in the temp folder.
        /// </summary>
        public static int downloadBytesTotal = 0;
        public static int downloadBytesDone = 0;
        public static MyUpdateStatus applyStatus = MyUpdateStatus.none;
        public static string applyError = "";
        public const int kNumVersionValues = 4;

        /// <summary>
        /// Two-character tags recognised in the info file; any other tag is passed to
        /// skipScopeOfTag.
        /// </summary>
        private static int kTagVersion1 = FileReader.tagToInt("v1");
        private static int kTagVersion2 = FileReader.tagToInt("v2");
        private static int kTagVersion3 = FileReader.tagToInt("v3");
        private static int kTagVersion4 = FileReader.tagToInt("v4");
        private static int kTagDateYear = FileReader.tagToInt("yy");
        private static int kTagDateMonth = FileReader.tagToInt("mm");
        private static int kTagDateDay = FileReader.tagToInt("dd");
        private static int kTagDownloadSize = FileReader.tagToInt("fs");
        public const string kIdDescription = "TEXT";
        private static string languageCode = null, regionCode = null;   // Newly created localizer gets set to this
        /// <summary>
        /// Set by an "update-done" argument so that getAppInfo deletes the clone, and set by
        /// finishedUpdating so that a clone relaunches the original only once.
        /// </summary>
        private static bool deleteAppCopy = false;
        private static string infoURL = null;
        private static string downloadAppURL = null;
        private static string downloadFileName = null;
        private static string downloadFullPath = null;
        private static string applyInstallPath = null;
        private static bool applyIgnoreTopFolder = false;
        /// <summary>
        /// Kept across apply attempts so that a paused or failed unzip can continue from its next
        /// entry.
        /// </summary>
        private static MyZip applyUnzipper = null;

        /// <summary>
        /// Sends a HEAD request and stores the reported Content-Length. When the server omits it
        /// the value is -1, and any exception sets 0; the download treats both as an unknown size.
        /// </summary>
        private static void getDownloadSize()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.CreateHttp(downloadAppURL);
                request.Method = "HEAD";
                using (WebResponse response = request.GetResponse())
                {
                    downloadBytesTotal = (int)response.ContentLength;
                }
            }
            catch
            {
                downloadBytesTotal = 0;
            }
        }

        /// <summary>
        /// Resumes from the bytes already on disk: with a 1,000,000-byte total and 300,000 bytes in
        /// the temp file, it sends a Range request from 300,000 and appends the rest. If the total
        /// is known and the file is already complete, it skips the request; with an unknown size,
        /// it always sends one.
        /// </summary>
        private static async void taskDownloadUpdate()
        {
            int chunkSize = 5120;

            getDownloadSize();
            downloadBytesDone = 0;
            if (File.Exists(downloadFullPath))
            {
                FileInfo f = new FileInfo(downloadFullPath);
                downloadBytesDone = (int)f.Length;
            }

            if (downloadBytesTotal <= 0 || downloadBytesDone < downloadBytesTotal)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.CreateHttp(downloadAppURL);
                    request.Method = "GET";
                    request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
                    if (downloadBytesDone != 0)
                    {
                        request.AddRange(downloadBytesDone);
                    }
                    using (WebResponse response = await request.GetResponseAsync())
                    {
                        using (Stream responseStream = response.GetResponseStream())
                        {
                            using (FileStream fs = new FileStream(downloadFullPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                            {
                                Byte[] buffer = new Byte[chunkSize];
                                // Checks the status before every 5120-byte chunk, so pauseDownload
                                // stops the loop after the chunk in progress, and the bytes
                                // written so far stay in the file for the next attempt.
                                while (downloadStatus == MyUpdateStatus.working)
                                {
                                    int bytesRead = await responseStream.ReadAsync(buffer, 0, chunkSize);
                                    if (bytesRead == 0)
                                        break;
                                    await fs.WriteAsync(buffer, 0, bytesRead);
                                    downloadBytesDone += bytesRead;
                                }
                                await fs.FlushAsync();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    downloadError = ex.Message;
                    downloadStatus = MyUpdateStatus.failed;
                    return;
                }
            }

            // A paused download still counts as a success once its known size has been reached. A
            // pause with bytes still missing leaves the status paused, and calling
            // beginDownloadUpdate again continues from the file's length.
            if (downloadStatus == MyUpdateStatus.working || (downloadStatus == MyUpdateStatus.paused && downloadBytesTotal > 0 && downloadBytesDone >= downloadBytesTotal))
                downloadStatus = MyUpdateStatus.success;
        }

        /// <summary>
        /// Runs the unzip synchronously on this task, so the zip status is final when the call
        /// returns and can be mapped onto applyStatus. A paused or failed unzip continues from its
        /// next entry instead of restarting, and existing files in the install folder are
        /// overwritten.
        /// </summary>
        private static void taskApplyUpdate()
        {
            MyZipExists existingFiles = MyZipExists.overwrite;
            if (applyUnzipper.status == MyZipStatus.paused || applyUnzipper.status == MyZipStatus.failed)
                applyUnzipper.resume(false);
            else
                applyUnzipper.beginUnzip(downloadFullPath, applyInstallPath, existingFiles, applyIgnoreTopFolder, false);
            if (applyUnzipper.status == MyZipStatus.success)
                applyStatus = MyUpdateStatus.success;
            else if (applyUnzipper.status == MyZipStatus.failed)
            {
                applyStatus = MyUpdateStatus.failed;
                applyError = applyUnzipper.failMessage;
            }
            else if (applyUnzipper.status == MyZipStatus.paused)
                applyStatus = MyUpdateStatus.paused;
        }

        /// <summary>
        /// Downloads the info file, parses its tags into the info fields, and hands the whole text
        /// to infoLocalizer as its data file before setting success.
        /// </summary>
        private static void taskGetUpdateInfo()
        {
            MyFile infoFile = new MyFile(null, "");

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.CreateHttp(infoURL);
                request.Method = "GET";
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)";
                using (WebResponse response = request.GetResponse())
                {
                    int responseLength = (int)response.ContentLength;
                    using (Stream responseStream = response.GetResponseStream())
                    {
                        Byte[] buffer;
                        int rspPos = 0;
                        // With no Content-Length, the whole stream is copied at once and rspPos is
                        // set to the end, so the read loop below does nothing; otherwise the loop
                        // reads until the reported length is filled.
                        if (responseLength < 0)
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                responseStream.CopyTo(ms);
                                buffer = ms.ToArray();
                            }
                            responseLength = buffer.Length;
                            rspPos = responseLength;
                        }
                        else
                            buffer = new Byte[responseLength];
                        while (rspPos < responseLength)
                        {
                            rspPos += responseStream.Read(buffer, rspPos, responseLength - rspPos);
                        }
                        // Drops a leading UTF-8 byte order mark so the text starts with the first
                        // tag.
                        if (responseLength > 3 && buffer[0] == 0xEF && buffer[1] == 0xBB && buffer[2] == 0xBF)
                            infoFile.fileText = Encoding.UTF8.GetString(buffer, 3, responseLength - 3);
                        else
                            infoFile.fileText = Encoding.UTF8.GetString(buffer);
                    }
                }
            }
            catch (Exception ex)
            {
                infoError = ex.Message;
                infoStatus = MyUpdateStatus.failed;
                return;
            }

            if (infoFile.textIsEmpty())
            {
                infoFile.dispose();
                infoError = "Could not obtain update information.";
                infoStatus = MyUpdateStatus.failed;
                return;
            }
            MyString infoText = new MyString();
            infoText.theString = infoFile.fileText;
            infoFile.dispose();
            FileReader theReader = new FileReader(infoText);
            // Loops until readNextTag returns false or the end tag is read; each known tag sets
            // its field from readDataAsInt(0).
            while (theReader.readNextTag() && theReader.readTag != FileReader.kIntEndTag)
            {
                if (theReader.readTag == kTagVersion1)
                    infoVersion[0] = theReader.readDataAsInt(0);
                else if (theReader.readTag == kTagVersion2)
                    infoVersion[1] = theReader.readDataAsInt(0);
                else if (theReader.readTag == kTagVersion3)
                    infoVersion[2] = theReader.readDataAsInt(0);
                else if (theReader.readTag == kTagVersion4)
                    infoVersion[3] = theReader.readDataAsInt(0);
                else if (theReader.readTag == kTagDateYear)
                    infoDateYear = theReader.readDataAsInt(0);
                else if (theReader.readTag == kTagDateMonth)
                    infoDateMonth = theReader.readDataAsInt(0);
                else if (theReader.readTag == kTagDateDay)
                    infoDateDay = theReader.readDataAsInt(0);
                else if (theReader.readTag == kTagDownloadSize)
                    infoDownloadSize = theReader.readDataAsInt(0);
                else
                    theReader.skipScopeOfTag();
            }
            infoVersionText = infoVersion[0].ToString();
            infoVersionText += "." + infoVersion[1].ToString();
            if (infoVersion[2] != 0 || infoVersion[3] != 0)
            {
                infoVersionText += "." + infoVersion[2].ToString();
                if (infoVersion[3] != 0)
                    infoVersionText += "." + infoVersion[3].ToString();
            }
            // The localizer is created on the first successful fetch and picks up any language
            // stored earlier by classSetLanguage; the stored codes are cleared once applied.
            if (infoLocalizer == null)
            {
                infoLocalizer = new tk.Common.CmnLocalize(null);
                if (languageCode != null)
                {
                    infoLocalizer.setLanguage(languageCode, regionCode);
                    languageCode = null;
                    regionCode = null;
                }
            }
            infoLocalizer.setDataFile(infoText);
            infoStatus = MyUpdateStatus.success;
        }

        public static void classDispose()
        {
            if (infoLocalizer != null)
            {
                infoLocalizer.dispose();
                infoLocalizer = null;
            }
        }

        public static void classSetLanguage(string languageCode, string regionCode)
        {
            if (infoLocalizer != null)
                infoLocalizer.setLanguage(languageCode, regionCode);
            else
            {
                MyUpdate.languageCode = languageCode;
                MyUpdate.regionCode = regionCode;
            }
        }

        /// <summary>
        /// Starts this executable again through the runas verb to ask for elevation. Returns null
        /// on success, "Canceled" when the launch fails with native error 1223, and the exception
        /// message otherwise.
        /// </summary>
        public static string launchSelfAsAdmin(string arg)
        {
            string theFile = Path.Combine(appFilePath, appFileName);
            ProcessStartInfo p;
            if (arg != null)
                p = new ProcessStartInfo(theFile, arg);
            else
                p = new ProcessStartInfo(theFile);
            p.UseShellExecute = true;
            p.Verb = "runas";
            try
            {
                Process.Start(p);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                if (ex.NativeErrorCode == 1223)
                    return "Canceled";
                return ex.Message;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Returns true when the first argument starts with "update-". "update-done" marks the
        /// clone for deletion, while "update-Game.1.3.zip" points the download at Game.1.3.zip in
        /// the temp folder and turns on autoUpdate. Anything else returns false and changes
        /// nothing.
        /// </summary>
        public static bool processLaunchArgs(string[] args)
        {
            if (args == null || args.Length == 0 || !args[0].StartsWith("update-"))
                return false;
            if (args[0].Equals("update-done"))
            {
                deleteAppCopy = true;
            }
            else
            {
                downloadFileName = args[0].Substring(7);
                downloadFullPath = Path.Combine(Path.GetTempPath(), downloadFileName);
                autoUpdate = true;
            }
            return true;
        }

        /// <summary>
        /// Must run after processLaunchArgs, because the clone deletion below depends on
        /// deleteAppCopy being set already.
        /// </summary>
        public static void getAppInfo()
        {
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            Version theVersion = currentAssembly.GetName().Version;
            appVersion[0] = theVersion.Major;
            appVersion[1] = theVersion.Minor;
            appVersion[2] = theVersion.Build;
            appVersion[3] = theVersion.Revision;
            appVersionText = appVersion[0].ToString();
            appVersionText += "." + appVersion[1].ToString();
            if (appVersion[2] != 0 || appVersion[3] != 0)
            {
                appVersionText += "." + appVersion[2].ToString();
                if (appVersion[3] != 0)
                    appVersionText += "." + appVersion[3].ToString();
            }

            string theFile = currentAssembly.Location;
            appFilePath = Path.GetDirectoryName(theFile);
            appFileName = Path.GetFileName(theFile);
            PortableExecutableKinds kinds;
            ImageFileMachine machines;
            currentAssembly.ManifestModule.GetPEKind(out kinds, out machines);
            // appPrefer32bit reflects the Prefer 32-bit flag of the running module; appIsAdmin is
            // whether the current Windows identity is in the Administrators role.
            appPrefer32bit = ((kinds & PortableExecutableKinds.Preferred32Bit) != 0);
            using (WindowsIdentity theIdentity = WindowsIdentity.GetCurrent())
            {
                appIsAdmin = (new WindowsPrincipal(theIdentity)).IsInRole(WindowsBuiltInRole.Administrator);
            }

            // See if we are running the temp clone to apply the update
            appIsClone = appFileName.EndsWith(".temp.exe");
            if (deleteAppCopy && !appIsClone)
            {
                // For "Game.exe", this drops "exe" and adds "temp.exe", giving "Game.temp.exe"
                // beside the app; a failed delete is ignored.
                string cloneFile = Path.Combine(appFilePath, appFileName.Substring(0, appFileName.Length - 3) + "temp.exe");
                try
                {
                    if (File.Exists(cloneFile))
                        File.Delete(cloneFile);
                }
                catch { }
            }
        }

        /// <summary>
        /// Sets the status to working before the task starts, so a poll right after this call never
        /// sees the previous result.
        /// </summary>
        public static void beginGetUpdateInfo(string infoURL)
        {
            MyUpdate.infoURL = infoURL;
            infoStatus = MyUpdateStatus.working;
            Task.Run(() =>
            {
                taskGetUpdateInfo();
            });
        }

        /// <summary>
        /// Needs infoVersionText from a fetched info file: downloading "Game.zip" with version
        /// "1.3" saves to "Game.1.3.zip" in the temp folder, so each version gets its own partial
        /// file.
        /// </summary>
        public static void beginDownloadUpdate(string downloadURL)
        {
            downloadAppURL = downloadURL;
            string theDownloadFileName = Path.GetFileName(downloadAppURL);
            string ext = Path.GetExtension(theDownloadFileName);
            downloadFileName = Path.GetFileNameWithoutExtension(theDownloadFileName) + "." + infoVersionText + ext;
            downloadFullPath = Path.Combine(Path.GetTempPath(), downloadFileName);
            downloadBytesTotal = 0;
            downloadBytesDone = 0;
            downloadStatus = MyUpdateStatus.working;
            Task.Run(() =>
            {
                taskDownloadUpdate();
            });
        }

        /// <summary>
        /// Only runs in the clone. For "Game.temp.exe", removing the 9 characters of ".temp.exe"
        /// gives the process name "Game", and the process list is polled for up to 2000 ms until no
        /// process of that name remains; if one still runs, the apply fails without touching any
        /// files.
        /// </summary>
        public static void beginApplyUpdate(string installPath, bool ignoreTopFolder)
        {
            if (!appIsClone)
            {
                applyError = "Can not apply the update from the same application that is updated.";
                applyStatus = MyUpdateStatus.failed;
                return;
            }
            applyInstallPath = Path.GetFullPath(installPath);
            applyIgnoreTopFolder = ignoreTopFolder;
            long tickMarker = Environment.TickCount;
            string taskName = appFileName.Substring(0, appFileName.Length - 9);
            string mainAppFileName = taskName + ".exe";
            string mainAppFileFullPath = Path.Combine(appFilePath, mainAppFileName);
            bool stillRunning = true;
            while (stillRunning && ( Environment.TickCount - tickMarker < 2000))
                stillRunning = Process.GetProcessesByName(taskName).Length != 0;
            if (stillRunning)
            {
                applyError = mainAppFileFullPath + " is still running.";
                applyStatus = MyUpdateStatus.failed;
                return;
            }
            // An existing unzipper is kept so taskApplyUpdate can resume it.
            if (applyUnzipper == null)
                applyUnzipper = new MyZip();
            applyError = "";
            applyStatus = MyUpdateStatus.working;
            Task.Run(() =>
            {
                taskApplyUpdate();
            });
        }

        /// <summary>
        /// Clears an earlier failure, copies the executable to its ".temp.exe" clone and starts the
        /// clone with "update-" plus the download name. If the copy is refused, the app relaunches
        /// itself elevated with that argument instead and returns true unless that launch failed.
        /// Returns false, with applyError set, when any step fails.
        /// </summary>
        public static bool prepToApplyUpdate()
        {
            if (applyStatus == MyUpdateStatus.failed)
                applyStatus = MyUpdateStatus.none;
            string sourceFile = Path.Combine(appFilePath, appFileName);
            string targetFile = Path.Combine(appFilePath, appFileName.Substring(0, appFileName.Length - 3) + "temp.exe");
            try
            {
                File.Copy(sourceFile, targetFile, true);
            }
            catch (System.UnauthorizedAccessException)
            {
                applyError = launchSelfAsAdmin("update-" + downloadFileName);
                if (applyError != null)
                    applyStatus = MyUpdateStatus.failed;
                return (applyStatus != MyUpdateStatus.failed);
            }
            catch (Exception ex)
            {
                applyError = ex.Message;
                applyStatus = MyUpdateStatus.failed; ;
                return false;
            }
            ProcessStartInfo p = new ProcessStartInfo(targetFile, "update-" + downloadFileName);
            try
            {
                Process.Start(p);
            }
            catch (System.UnauthorizedAccessException)
            {
                applyError = "Requires admin privileges to start app.";
                applyStatus = MyUpdateStatus.failed;
                return false;
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Native error 1223 is reported as "Canceled", the same text launchSelfAsAdmin
                // uses.
                if (ex.NativeErrorCode == 1223)
                {
                    applyError = "Canceled";
                    applyStatus = MyUpdateStatus.failed;
                    return false;
                }
                applyError = ex.Message;
                applyStatus = MyUpdateStatus.failed;
                return false;
            }
            catch (Exception ex)
            {
                applyError = ex.Message;
                applyStatus = MyUpdateStatus.failed; ;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs once per clone: the original is started with "update-done" so its getAppInfo
        /// deletes this clone. For "Game.temp.exe", dropping the last 8 characters leaves "Game.",
        /// and adding "exe" gives "Game.exe".
        /// </summary>
        public static void finishedUpdating()
        {
            if (!appIsClone || deleteAppCopy)
                return;
            deleteAppCopy = true;
            string regularFile = Path.Combine(appFilePath, appFileName.Substring(0, appFileName.Length - 8));
            regularFile += "exe";
            ProcessStartInfo p = new ProcessStartInfo(regularFile, "update-done");
            try
            {
                Process.Start(p);
            }
            catch { }
        }

        public static bool updateIsNewer()
        {
            for (int i = 0; i < kNumVersionValues; ++i)
            {
                if (infoVersion[i] > appVersion[i])
                    return true;
                if (infoVersion[i] < appVersion[i])
                    return false;
            }
            return false;
        }

        /// <summary>
        /// Only sets the flag; the download loop sees it before its next chunk and exits.
        /// </summary>
        public static void pauseDownload()
        {
            if (downloadStatus == MyUpdateStatus.working)
                downloadStatus = MyUpdateStatus.paused;
        }

        /// <summary>
        /// applyStatus is set to paused here straight away, while the unzipper stops after its
        /// current entry.
        /// </summary>
        public static void pauseApply()
        {
            if (applyStatus == MyUpdateStatus.working)
            {
                applyStatus = MyUpdateStatus.paused;
                applyUnzipper.pause();
            }
        }

        /// <summary>
        /// Starts over with beginApplyUpdate when no entry has been unzipped yet, which repeats the
        /// clone and running-process checks; otherwise it reruns taskApplyUpdate, which resumes
        /// from the next entry.
        /// </summary>
        public static void resumeApply()
        {
            if ((applyStatus == MyUpdateStatus.paused || applyStatus == MyUpdateStatus.failed))
            {
                if (applyUnzipper == null
                || applyUnzipper.numFiles == 0 || applyUnzipper.numUnzipped == 0)
                    beginApplyUpdate(applyInstallPath, applyIgnoreTopFolder);   // Start over
                else
                {
                    applyStatus = MyUpdateStatus.working;
                    Task.Run(() =>
                    {
                        taskApplyUpdate();
                    });
                }
            }
        }

        /// <summary>
        /// Fraction of archive entries processed, directory entries included: 30 of 120 gives 0.25.
        /// Returns 0 before the entry count is known.
        /// </summary>
        public static double progressOfApply()
        {
            if (applyUnzipper == null || applyUnzipper.numFiles == 0)
                return 0.0;
            return (double)applyUnzipper.numUnzipped / (double)applyUnzipper.numFiles;
        }
    }
}
