using System.IO;

using Rendering.Platform;

namespace App.Core
{
    /// <summary>
    /// One change seen in the watched folder. Names are relative to that folder; oldName is set
    /// only for a rename.
    /// </summary>
    class AppFileChange
    {
        public WatcherChangeTypes changeType;
        public string name;
        public string oldName;
        public bool isFolder;

        public AppFileChange(WatcherChangeTypes changeType, string name, string oldName, bool isFolder)
        {
            this.changeType = changeType;
            this.name = name;
            this.oldName = oldName;
            this.isFolder = isFolder;
        }
    }

    partial class AppCore
    {
        /// <summary>
        /// Watches the playlist folder. Events arrive on other threads, so each change is only
        /// queued; the pane applies it in its next frame (fileChanged).
        /// </summary>
        class MyFileWatcher
        {
            private AppCore owner;
            private FileSystemWatcher watcher;
            private string path;

            public MyFileWatcher(AppCore owner)
            {
                this.owner = owner;
                watcher = null;
                path = "";
            }

            public string getPath()
            {
                return path;
            }

            // Watch another folder; "" stops watching
            public void setPath(string folder)
            {
                if (watcher != null)
                {
                    watcher.Dispose();
                    watcher = null;
                }
                path = folder;
                string fullPath = MyFile.getFullPath(folder, null, true).Replace('\\', Path.DirectorySeparatorChar);
                if (folder.Length == 0 || !Directory.Exists(fullPath))
                    return;

                watcher = new FileSystemWatcher(fullPath);
                watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite;
                watcher.Created += changed;
                watcher.Deleted += changed;
                watcher.Changed += changed;
                watcher.Renamed += renamed;
                watcher.EnableRaisingEvents = true;
            }

            private void changed(object sender, FileSystemEventArgs e)
            {
                owner.processFileChangeQueue(new AppFileChange(e.ChangeType, e.Name, null, Directory.Exists(e.FullPath)));
            }

            private void renamed(object sender, RenamedEventArgs e)
            {
                owner.processFileChangeQueue(new AppFileChange(e.ChangeType, e.Name, e.OldName, Directory.Exists(e.FullPath)));
            }

            public void dispose()
            {
                setPath("");
            }
        }
    }
}
