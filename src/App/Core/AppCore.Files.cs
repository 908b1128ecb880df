using System.IO;
using System.Text.RegularExpressions;

using Rendering.Core;
using Rendering.Model;
using Rendering.Platform;

namespace App.Core
{
    partial class AppCore
    {
        // Open a list of files (command line or drop): one name opens its folder, more make a
        // playlist of just those files
        public void openFiles(string[] fileNames)
        {
            if (fileNames.Length == 1)
            {
                openFile(fileNames[0]);
                return;
            }
            thePlaylist.openFileList(fileNames);
            playlistOpened();
        }

        // Open a file (its folder, with the file active) or a folder; "" opens the top level
        public void openFile(string fileName)
        {
            thePlaylist.openFile(fileName);
            playlistOpened();
        }

        // Point the settings and the watcher at the new folder and load its active entry
        private void playlistOpened()
        {
            // The folder's node moves to the front, so culling excess data drops the oldest
            // folders first.
            dataMedia.moveEntry(dataMedia.getEntryIndex(thePlaylist.playlistPath, true), 0);
            dataPlaylist = dataMedia.getSubData(0);
            dataFile = dataPlaylist;

            fileWatcher.setPath(thePlaylist.isTopLevel ? "" : thePlaylist.playlistPath);
            setMainText();

            // activeIndex is cleared so the active entry counts as a change and is loaded.
            int index = thePlaylist.activeIndex;
            thePlaylist.activeIndex = -1;
            thePlaylist.pendingIndex = -1;
            setActiveMedia(index);
            needToSetWindowTitle = true;
            needToSetControls = true;
        }

        // The prompt shown at the top level or for a folder without pictures
        private void setMainText()
        {
            if (showingTopLevel())
                textMain.setText(localizer.translate("Drag a picture or folder here."));
            else if (thePlaylist.numEntries == 0)
                textMain.setText(thePlaylist.playlistPath.TrimEnd('\\') + "\n\n" + localizer.translate("No pictures found."));
        }

        // Ask for a playlist entry; setPendingMedia loads it on the next frame
        public void setActiveMedia(int index)
        {
            if (index < 0 || index >= thePlaylist.numEntries)
                return;
            thePlaylist.pendingIndex = index;
        }

        // Quitting waits for a scan, an animation build or a save to finish (or be aborted)
        public bool readyToQuit(bool abortTasks)
        {
            if (thePlaylist.scanHasBegun || isCreatingAnimation ||
                saveState == MyBitmap.bitmapSaveState.loading ||
                saveState == MyBitmap.bitmapSaveState.converting ||
                saveState == MyBitmap.bitmapSaveState.saving)
            {
                if (abortTasks)
                    abortProcess(true);
                return false;
            }
            prefsWrite(true);
            return true;
        }

        // The pane is closed but kept for reuse: stop its work; it starts again at the top level
        public void shutDown()
        {
            abortProcess(true);
            slideshowOn = false;
            fileWatcher.setPath("");
            thePlaylist.playlistPath = "";
        }

        // Drives came or went: refresh the drive list when showing it
        public void notifyDeviceChange()
        {
            if (showingTopLevel())
                openFile("");
        }

        // The metadata text shown in the panel, without its style tags
        public string clipboardCopy()
        {
            string text = metadataEXIF;
            if ((getCommandStatus(AppCmds.CmdTypes.metadataMaker) & 1) != 0)
                text = metadataMaker;
            else if ((getCommandStatus(AppCmds.CmdTypes.metadataXMP) & 1) != 0)
                text = metadataXMP;
            else if ((getCommandStatus(AppCmds.CmdTypes.metadataIPTC) & 1) != 0)
                text = metadataIPTC;
            return Regex.Replace(text, MdlText.kCharTagOpen + "[^" + MdlText.kCharTagClose + "]*" + MdlText.kCharTagClose, "");
        }

        // Open a pasted file or folder path
        public void clipboardPaste(string clipText)
        {
            if (MyFile.directoryExists(clipText) || MyFile.fileExists(null, clipText))
                openFile(clipText);
        }

        // Printer, paper and orientation for the print preview
        public string getPrintInfo()
        {
            if (printDoc == null)
                return "";
            return printDoc.printerName + "\n" + printDoc.paperName + "\n" +
                localizer.translate(printDoc.landscape ? "Landscape" : "Portrait");
        }

        // Apply a change the watcher saw in the playlist folder
        private void fileChanged(AppFileChange change, bool reloadActive)
        {
            int index = thePlaylist.convertFileNameToIndex(change.oldName ?? change.name);
            bool wasActive = index >= 0 && index == thePlaylist.activeIndex;
            switch (change.changeType)
            {
                case WatcherChangeTypes.Created:
                    if (change.isFolder)
                        thePlaylist.addChildFolder(change.name);
                    else if (index < 0 && AppPlaylist.isSupportedFile(change.name))
                        thePlaylist.addEntry(change.name);
                    break;
                case WatcherChangeTypes.Deleted:
                    if (index >= 0)
                        thePlaylist.removeEntry(index, 0);
                    else
                        thePlaylist.removeChildFolder(thePlaylist.convertFolderNameToIndex(change.name));
                    break;
                case WatcherChangeTypes.Renamed:
                    if (index >= 0 && AppPlaylist.isSupportedFile(change.name))
                        thePlaylist.renameEntry(index, change.name);
                    else if (index >= 0)
                        thePlaylist.removeEntry(index, 0);
                    else if (change.isFolder)
                        thePlaylist.renameChildFolder(thePlaylist.convertFolderNameToIndex(change.oldName), change.name);
                    else if (thePlaylist.convertFileNameToIndex(change.name) < 0 && AppPlaylist.isSupportedFile(change.name))
                        thePlaylist.addEntry(change.name);
                    break;
                case WatcherChangeTypes.Changed:
                    // The new contents have to be read again.
                    if (wasActive)
                    {
                        CoreTextures.unloadTexture(activeItem.textureIndex);
                        activeItem.setTexture(-1);
                    }
                    break;
            }
            if (wasActive && reloadActive)
            {
                index = thePlaylist.activeIndex;
                thePlaylist.activeIndex = -1;
                setActiveMedia(index);
            }
            setMainText();
            needToSetWindowTitle = true;
            needToSetControls = true;
        }
    }
}
