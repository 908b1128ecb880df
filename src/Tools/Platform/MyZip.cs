/*
 * Extracts a zip archive into a folder one entry at a time, using numUnzipped as the index of the
 * next entry. This lets pause stop the loop between entries and lets resume reopen the archive and
 * carry on from the same place. beginUnzip resets the counters and runs the work either on the
 * caller's thread or on a task, and callers poll status, numFiles and numUnzipped.
 */
using System;
using System.IO.Compression;
using System.Threading.Tasks;
using tk = Tools;

namespace Tools.Platform
{
    public class MyZip
    {
        public int numFiles;
        public int numUnzipped;
        public MyZipStatus status;
        public string failMessage;
        private string archiveFileName;
        private string destDirectory;
        private MyZipExists existingFiles;
        private bool ignoreTopFolder;
        private Task unzipTask;

        public MyZip()
        {
            this.numFiles = 0;
            this.numUnzipped = 0;
            this.status = MyZipStatus.none;
            this.failMessage = "";
            this.archiveFileName = "";
            this.destDirectory = "";
            this.existingFiles = MyZipExists.ignore;
            this.ignoreTopFolder = false;
        }

        /// <summary>
        /// Each target path is resolved and must lie inside the destination folder or be that
        /// folder itself; otherwise an IOException stops extraction and taskUnzip marks the run
        /// failed. With ignoreTopFolder, "Game/data/a.txt" becomes "data/a.txt", and a name with no
        /// separator is kept whole.
        /// </summary>
        private void extractToDirectory(ZipArchive archive)
        {
            string normalizedDest = System.IO.Directory.CreateDirectory(destDirectory).FullName;
            string destPrefix = normalizedDest.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? normalizedDest : normalizedDest + System.IO.Path.DirectorySeparatorChar;
            while (this.numUnzipped < this.numFiles && this.status == MyZipStatus.working)
            {
                ZipArchiveEntry entry = archive.Entries[this.numUnzipped];
                string fileDest;
                if (ignoreTopFolder)
                {
                    int firstSlash = entry.FullName.IndexOfAny(new char[] { System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar });
                    fileDest = entry.FullName.Substring(firstSlash + 1);
                }
                else
                    fileDest = entry.FullName;
                string destinationPath = System.IO.Path.GetFullPath(System.IO.Path.Combine(normalizedDest, fileDest));
                if (!destinationPath.StartsWith(destPrefix, StringComparison.OrdinalIgnoreCase) && !string.Equals(destinationPath, normalizedDest, StringComparison.OrdinalIgnoreCase))
                    throw new System.IO.IOException("Trying to extract file outside of destination directory. See this link for more info: https://snyk.io/research/zip-slip-vulnerability");
                string parentDir = System.IO.Path.GetDirectoryName(destinationPath);
                if (!System.IO.Directory.Exists(parentDir))
                    System.IO.Directory.CreateDirectory(parentDir);
                // In ignore mode an existing file is left alone, and in overwrite mode it is
                // deleted and extracted again. Any other mode extracts without overwriting, which
                // throws if the file already exists.
                if (this.existingFiles != MyZipExists.ignore || !System.IO.File.Exists(destinationPath))
                {
                    if (entry.Name.Length != 0) // Not a directory
                    {
                        // Removed first and written anew, so a running copy that maps the old file keeps it
                        if (this.existingFiles == MyZipExists.overwrite)
                            System.IO.File.Delete(destinationPath);
                        entry.ExtractToFile(destinationPath, (this.existingFiles == MyZipExists.overwrite));
                    }
                }
                // Counted only after the entry is written, so an exception leaves numUnzipped on
                // the failing entry and resume retries it.
                this.numUnzipped += 1;
            }
        }

        /// <summary>
        /// Opens the archive fresh on each run and sets success only if nothing paused or failed
        /// the run.
        /// </summary>
        private void taskUnzip()
        {
            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(System.IO.Path.GetFullPath(this.archiveFileName)))
                {
                    this.numFiles = archive.Entries.Count;
                    this.extractToDirectory(archive);
                }
            }
            catch (Exception ex)
            {
                this.failMessage = ex.Message;
                this.status = MyZipStatus.failed;
            }
            if (this.status == MyZipStatus.working)
                this.status = MyZipStatus.success;
        }

        public void reset()
        {
            this.numFiles = 0;
            this.numUnzipped = 0;
            this.status = MyZipStatus.none;
            this.failMessage = "";
            this.archiveFileName = "";
            this.destDirectory = "";
            this.existingFiles = MyZipExists.ignore;
            this.ignoreTopFolder = false;
        }

        public void beginUnzip(string archiveFileName, string destDirectory, MyZipExists existingFiles, bool ignoreTopFolder, bool asynchonous)
        {
            this.archiveFileName = archiveFileName;
            this.destDirectory = destDirectory;
            this.existingFiles = existingFiles;
            this.ignoreTopFolder = ignoreTopFolder;
            this.numFiles = 0;
            this.numUnzipped = 0;
            this.failMessage = "";
            this.status = MyZipStatus.working;
            if (asynchonous)
            {
                this.unzipTask = Task.Run(() =>	
                    {
                        this.taskUnzip();
                    });
            }
            else
                this.taskUnzip();
        }

        public void pause()
        {
            if (status == MyZipStatus.working)
                this.status = MyZipStatus.paused;
        }

        /// <summary>
        /// Does nothing unless paused or failed, and waits for any earlier task to finish so the
        /// new run does not overlap it.
        /// </summary>
        public void resume(bool asynchonous)
        {
            if (status != MyZipStatus.paused && status != MyZipStatus.failed)
                return;
            if (this.unzipTask != null)
                this.unzipTask.Wait();
            this.status = MyZipStatus.working;
            if (asynchonous)
            {
                this.unzipTask = Task.Run(() =>	
                    {
                        this.taskUnzip();
                    });
            }
            else
                this.taskUnzip();
        }
    }
}
