using System;
using Rendering.Core;
using Rendering.Platform;
using System.IO;

namespace App.Core
{
    /// <summary>
    /// Custom class to handles application playlist for user operations, etc.
    /// </summary>
    class AppPlaylist
    {
        //Path to this playlist
        public string playlistPath;
        
        public string[] fileNames;          //Filenames of all files in this playlist
        public string[] parentNames;        //Filenames of all parents in this playlist
        public string[] parentNamesFull;    //Filenames of all parents in this playlist with full path
        public string[] childrenNames;      //Filenames of all children in this playlist

        /// <summary>
        /// Each row lists faces in the same slot order (right, left, top, bottom, front, back), so
        /// one face index picks the matching suffix in every row.
        /// </summary>
        private static string[][] kCubeSimpleSuffixes = new string[][]
        {
            new string[]     //1=suffixes in order
            {
                "right", "left", "top", "bottom", "front", "back",
            },
            new string[]    //2=texture-based suffixes 
            {
                "posx", "negx", "posy", "negy", "posz", "negz",
            },
            new string[]    //3=opentk-based suffixes
            {
                "px", "nx", "py", "ny", "pz", "nz",
            },
            new string[]    //4=skybox-based suffixes
            {
                "rt", "lf", "up", "dn", "ft", "bk",
            },
            new string[]    //5=compass-based suffixes
            {
                "east", "west", "up", "down", "north", "south",
            },
        };

        /// <summary>
        /// Lowercased names with spaces, dashes and underscores removed and the extension cut off,
        /// parallel to fileNames; filled by splitExtensions.
        /// </summary>
        public string[] simpleFileNames;
        public string[] simpleExtensions;

        /// <summary>
        /// Number of files/images/etc in this playlist
        /// </summary>
        public int numEntries;

        /// <summary>
        /// Number of dirs down from the top-level folder of this playlist
        /// </summary>
        public int numParents;

        /// <summary>
        /// Number of top folders under PC Folder
        /// </summary>
        public int numChildren;

        /// <summary>
        /// Index of current active file in this playlist
        /// </summary>
        public int activeIndex;
        
        /// <summary>
        /// Index of expected (next/pending) file in this playlist.  -1 if none.
        /// </summary>
        public int pendingIndex;

        /// <summary>
        /// Index of expected/clicked folder in this playlist.  -1 if none.
        /// </summary>
        public int childIndex;

        /// <summary>
        /// Shuffled ID# for this playlist--0 if source playlist (not shuffled)
        /// </summary>
        public int shuffleID;
        
        /// <summary>
        /// Was the playlist starting names requested with .1 through .numChildren at the end (ie. "Folder.1")?
        /// </summary>
        public bool extraChildNames;
        
        /// <summary>
        /// Does this playlist include the contents of sub-folders underneath the requested folder?
        /// </summary>
        public bool includesSubFolders;

        /// <summary>
        /// Is this playlist shuffled (custom order)
        /// </summary>
        public bool isShuffled;

        /// <summary>
        /// Is this playlist in the top-level PC folder?
        /// </summary>
        public bool isTopLevel;
        
        /// <summary>
        /// Did created this playlist for a queued animation?
        /// </summary>
        public bool isAnimCreation;

        private bool isBusy;    //Did we specified this playlist is busy adding/removing entries?

        private int nextShuffleID;      //Next ID# to assign to a new shuffled playlist
        /// <summary>
        /// preShuffleIndex[i] is the position fileNames[i] held before any shuffle, so
        /// unshufflePlaylist can put each entry back.
        /// </summary>
        private int[] preShuffleIndex;  //Tracks original order to identify this playlist after shufflings via ID#

        /// <summary>
        /// Scan flags are public fields written by the UI thread and by the scan thread.
        /// </summary>
        public bool scanHasBegun = false;
        public bool scanInProgress = false;
        public bool scanAbort = false;
        private string[] scanFiles = new string[] { };
        private int scanNumFiles = 0;

        /// <summary>
        /// Has our file list been changed since the last time we checked it?
        /// </summary>
        public bool fileListTouched;
        
        /// <summary>
        /// Has our child folder list been changed since the last time we checked it?
        /// </summary>
        public bool childListTouched;

        private void resetExtensions()
        {
            // An empty array marks the split names as stale so splitExtensions rebuilds them.
            if (simpleFileNames.Length == 0) { return; }
            simpleFileNames = new string[] { };
            simpleExtensions = new string[] { };
        }
        /// <summary>
        /// Relies on simpleFileNames being current for all numEntries; splitExtensions must run
        /// first.
        /// </summary>
        private int convertSimpleNameToIndex(string simpleName, string simpleExtension)
        {
            for (int i = 0; i < numEntries; i++)
            {
                if (!simpleName.Equals(simpleFileNames[i])) { continue; }
                if (!simpleExtension.Equals(simpleExtensions[i])) { continue; }
                //Both matched
                return i;
            }
            return -1;
        }

        private void addRoomForEntries(int numEntries)
        {
            int stringsLen = scanFiles.Length;
            if (scanNumFiles + numEntries <= stringsLen) { return; }
            // Grows by 2048 spare slots beyond the need, e.g. 10 stored plus 5 new gives 2063, so
            // later folders rarely need another copy.
            int newStringsLen = scanNumFiles + numEntries + 2048;
            string[] newStrings = scanFiles;
            scanFiles = new string[newStringsLen];
            for (int i = 0; i < scanNumFiles; i++)
            {
                scanFiles[i] = newStrings[i];
            }
        }

        private void addSubDir(string subPath, int numLevels)
        {
            // numLevels caps recursion depth; taskAddSubDirs passes 999.
            if (numLevels <= 0 || scanAbort) { return; }
            string[] subFiles = MyFile.directoryFiles(MyFile.getFullPath(playlistPath, subPath, false), "<IMG>", false);
            int numEntries = subFiles.Length;
            if (numEntries != 0)
            {
                addRoomForEntries(numEntries);
                for (int i = 0; i < numEntries; i++)
                {
                    // Stored relative to playlistPath, the same form as fileNames, so entries can
                    // be appended unchanged in endFileScan.
                    scanFiles[scanNumFiles + i] = subPath + "\\" + subFiles[i];

                }
                scanNumFiles += numEntries;
            }
            // Subfolders are only entered while levels remain and no abort was asked for.
            if (!(numLevels > 1 && !scanAbort)) { return; }
            string[] children = MyFile.directoryFolders(playlistPath + "\\" + subPath);
            int numChildren = children.Length;
            for (int i = 0; i < numChildren; i++)
            {
                addSubDir(subPath + "\\" + children[i], numLevels - 1);
                if (scanAbort) { break; }
            }
        }
        
        /// <summary>
        /// Runs on a worker thread; results stay in scanFiles until endFileScan merges them on the
        /// caller's side.
        /// </summary>
        private void taskAddSubDirs()
        {
            // The top level lists drives, not a folder, so there is nothing to scan;
            // scanInProgress is cleared so endFileScan can finish.
            if (isTopLevel) { scanInProgress = false; return; }
            scanInProgress = true;
            scanHasBegun = true;

            for (int parentIndex = 0; parentIndex < numChildren; parentIndex++)
            {
                addSubDir(childrenNames[parentIndex], 999);
                if (scanAbort) { break; }
            }

            // Clearing this is the signal that lets endFileScan merge and lets openFile's wait
            // loop exit.
            scanInProgress = false;
        }


        static string strThisPC = "This PC";
        static string strThisPCSlash = strThisPC + "\\";
        
        /// <summary>
        /// Setter function for this PC string.
        /// </summary>
        /// <param name="strThisPC">Setter function for this PC string.</param>
        public static void setThisPC(string strThisPC)
        {
            AppPlaylist.strThisPC = strThisPC;
            strThisPCSlash = strThisPC + "\\";
        }

        /// <summary>
        /// Determines if a file is supported by the application.
        /// </summary>
        /// <param name="fileName">Name of file to check support for.</param>
        /// <returns>True if file is supported by the application, otherwise false.</returns>
        public static bool isSupportedFile(string fileName)
        {
            bool isFolder = MyFile.isFolder(fileName);
            string extension = MyFile.getExtension(fileName).ToLower();
            if (extension.Length != 0 && !isFolder)
            {
                // kTypesIMG is walked until a null entry, so it must end with null.
                for (int i = 0; MyFile.kTypesIMG[i] != null; i++)
                {
                    if (extension.Equals(MyFile.kTypesIMG[i])) { return true; }
                }
            }
            return false;
        }

        /// <summary>
        /// Standard constructor.  Defines important class variables.
        /// </summary>
        public AppPlaylist()
        {
            playlistPath = "";
            fileNames = new string[] {};
            // Room for 32 path levels; deeper paths keep only the 32 nearest levels in openFile.
            parentNames = new string[32];
            parentNamesFull = new string[32];
            childrenNames = new string[] { };

            simpleFileNames = new string[] { };
            simpleExtensions = new string[] { };
            preShuffleIndex = new int[] { };

            numEntries = 0;
            numParents = 0;
            numChildren = 0;
            // -1 means no active entry.
            activeIndex = -1;
            pendingIndex = -1;
            childIndex = -1;
            shuffleID = 0;
            nextShuffleID = 0;
            extraChildNames = false;
            includesSubFolders = false;
            isShuffled = false;
            isTopLevel = false;
            isAnimCreation = false;
            isBusy = false;
            scanFiles = new string[] { };
            scanNumFiles = 0;
            scanHasBegun = false;
            scanInProgress = false;
            scanAbort = false;
            fileListTouched = false;
            childListTouched = false;
        }

        /// <summary>
        /// Checks to see if class may be tracking a cubemap within its listing of filepaths.  Returns true if yes, false if not.  Extracts cubemap faces sourcefilenames into input file entries, if cubemap detected.
        /// <para>Example: (Right, Left, Top, Bottom, Front, Behind) = (Up, Down, North, South, East, West) = (PosX, NegX, PosY, NegY, PosZ, NegZ) = (PX, NX, PY, NY, PZ, NZ) = (RT, LF, UP, DN, FT, BK)</para>
        /// </summary>
        /// <param name="playlistIndex">Index of the playlist entry to check as one face of a cubemap.</param>
        /// <param name="cubeFile">Receives the path and face file names when a cubemap is found.  May be null.</param>
        /// <returns>True if all six faces were found, otherwise false.</returns>
        public bool isCubemap(int playlistIndex, CoreCubeRef cubeFile)
        {
            if (playlistIndex < 0 || playlistIndex >= numEntries) { return false; }
            // Fills the simplified names that the face lookups below compare against.
            splitExtensions();

            int[] fileIndexes = new int[6] { 0, 0, 0, 0, 0, 0 };
            int numSuffixes = kCubeSimpleSuffixes.Length;
            int numFaces = 6;
            bool allFound = false;

            if (!allFound)
            {
                numSuffixes = kCubeSimpleSuffixes.Length;
                for (int suffixID = 0; suffixID < numSuffixes; suffixID++)
                {
                    for (int suffixID2 = 0; suffixID2 < numFaces; suffixID2++)
                    {
                        string matchedSuffix = kCubeSimpleSuffixes[suffixID][suffixID2];
                        bool suffixFound = simpleFileNames[playlistIndex].EndsWith(matchedSuffix);
                        // The first row also accepts the alternate words up, down, forward and
                        // behind for top, bottom, front and back.
                        if (!suffixFound && suffixID == 0)  //REF: right, left, top, bottom, front, behind
                        {
                            if (suffixID2 == 2) { matchedSuffix = "up"; suffixFound = simpleFileNames[playlistIndex].EndsWith(matchedSuffix); }
                            else if (suffixID2 == 3) { matchedSuffix = "down"; suffixFound = simpleFileNames[playlistIndex].EndsWith(matchedSuffix); }
                            else if (suffixID2 == 4) { matchedSuffix = "forward"; suffixFound = simpleFileNames[playlistIndex].EndsWith(matchedSuffix); }
                            else if (suffixID2 == 5) { matchedSuffix = "behind"; suffixFound = simpleFileNames[playlistIndex].EndsWith(matchedSuffix); }
                        }
                        if (!suffixFound) { continue; }
                        fileIndexes[suffixID2] = playlistIndex;
                        // Strips the matched suffix to get the shared stem, e.g. "skyposx" with
                        // "posx" gives "sky", then "skynegx" and so on are looked up.
                        string simpleFileName2 = simpleFileNames[playlistIndex].Substring(0, simpleFileNames[playlistIndex].Length - matchedSuffix.Length);
                        allFound = true;
                        for (int suffixID3 = 0; suffixID3 < numFaces; suffixID3++)
                        {
                            if (suffixID3 == suffixID2) { continue; }
                            // Sibling faces must share the active entry's extension as well as its
                            // stem.
                            int fileIndex = convertSimpleNameToIndex(simpleFileName2 + kCubeSimpleSuffixes[suffixID][suffixID3], simpleExtensions[playlistIndex]);
                            if (fileIndex < 0 && suffixID == 0)  //REF: right, left, top, bottom, front, behind
                            {
                                if (suffixID3 == 2) { fileIndex = convertSimpleNameToIndex(simpleFileName2 + "up", simpleExtensions[playlistIndex]); }
                                else if (suffixID3 == 3) { fileIndex = convertSimpleNameToIndex(simpleFileName2 + "down", simpleExtensions[playlistIndex]); }
                                else if (suffixID3 == 4) { fileIndex = convertSimpleNameToIndex(simpleFileName2 + "forward", simpleExtensions[playlistIndex]); }
                                else if (suffixID3 == 5) { fileIndex = convertSimpleNameToIndex(simpleFileName2 + "behind", simpleExtensions[playlistIndex]); }
                            }
                            // One missing face rejects this suffix, and the search moves to the
                            // next suffix or row.
                            if (fileIndex < 0) { allFound = false; break; }
                            fileIndexes[suffixID3] = fileIndex;
                        }
                        if (allFound) { break; }
                    }
                    if (allFound) { break; }
                }
            }
            if (!allFound) { return false; }

            // Face names go into the cube in row order, so slot 0 is always the right/posx face
            // whatever naming was matched.
            if (cubeFile != null)
            {
                cubeFile.createFileNames();
                cubeFile.filePath = playlistPath;
                for (int suffixID = 0; suffixID < numFaces; suffixID++)
                {
                    // Copies the unsimplified names, so the cube gets the real file names on disk.
                    cubeFile.fileNames[suffixID] = fileNames[fileIndexes[suffixID]];
                }
            }

            return allFound;
        }


        /// <summary>
        /// Standard disposer.  Removes references to variables.
        /// </summary>
        public void dispose()
        {
            if(fileNames != null) { fileNames = null; }
            if(parentNames != null) { parentNames = null; }
            if (parentNamesFull != null) { parentNamesFull = null; }
            if (childrenNames != null) { childrenNames = null; }
            if (simpleFileNames != null) { simpleFileNames = null; }
            if (simpleExtensions != null) { simpleExtensions = null; }
            if (preShuffleIndex != null) { preShuffleIndex = null; }

            numEntries = 0;
            numParents = 0;
            numChildren = 0;
            activeIndex = -1;
        }

        /// <summary>
        /// Copies class object from given target to this class object.
        /// </summary>
        /// <param name="target">Playlist to copy from.</param>
        public void copy(AppPlaylist target)
        {
            // parentNames and parentNamesFull are not replaced; the copy writes into this object's
            // own 32-slot arrays.
            if (fileNames != null) { fileNames = null; }
            if (childrenNames != null) { childrenNames = null; }
            if (preShuffleIndex != null) { preShuffleIndex = null; }

            playlistPath = target.playlistPath;
            numEntries = target.numEntries;
            numParents = target.numParents;
            numChildren = target.numChildren;
            activeIndex = target.activeIndex;
            pendingIndex = target.pendingIndex;
            childIndex = target.childIndex;
            shuffleID = target.shuffleID;
            nextShuffleID = target.nextShuffleID;
            extraChildNames = target.extraChildNames;
            includesSubFolders = target.includesSubFolders;
            isShuffled = target.isShuffled;
            isTopLevel = target.isTopLevel;

            fileNames = new string[numEntries];
            // target must have preShuffleIndex filled for at least numEntries entries.
            preShuffleIndex = new int[numEntries];
            for (int i = 0; i < numEntries; i++)
            {
                fileNames[i] = target.fileNames[i];
                preShuffleIndex[i] = target.preShuffleIndex[i];
            }
            for (int i = 0; i < numParents; i++)
            {
                parentNames[i] = target.parentNames[i];
                parentNamesFull[i] = target.parentNamesFull[i];
            }
            childrenNames = new string[target.childrenNames.Length];
            for (int i = 0; i < childrenNames.Length; i++)
            {
                childrenNames[i] = target.childrenNames[i];
            }

            // The simplified names belong to the old list, so they are dropped to be rebuilt on
            // demand.
            resetExtensions();
        }
        
        /// <summary>
        /// Converts a file name to its index in the class' playlist.
        /// </summary>
        /// <param name="fileName">File name to find the index of.</param>
        /// <returns>The index of the file name in the class' playlist.  Otherwise -1 if not found in playlist.</returns>
        public int convertFileNameToIndex(string fileName)
        {
            if (numEntries == 0 || fileName.Length == 0) { return -1; }
            for (int i = 0; i < numEntries; i++)
            {
                if (!fileName.Equals(fileNames[i])) { continue; }
                return i;
            }
            return -1;
        }

        /// <summary>
        /// Converts a folder name to its index in the class' children names.
        /// </summary>
        /// <param name="folderName">Folder name to find the index of.</param>
        /// <returns>The index of the folder name in the class' children names.  Otherwise -1 if not found in playlist.</returns>
        public int convertFolderNameToIndex(string folderName)
        {
            if (numChildren == 0 || folderName.Length == 0) { return -1; }
            // One trailing separator is dropped so "Pics\" matches the stored "Pics".
            if (folderName.EndsWith("\\") || folderName.EndsWith("/"))
            {
                folderName = folderName.Substring(0, folderName.Length - 1);
            }
            for (int i = 0; i < numChildren; i++)
            {
                if (!folderName.Equals(childrenNames[i])) { continue; }
                return i;
            }
            return -1;
        }

        /// <summary>
        /// Finds the index of the file right before the class' active index, or if previously then it looks for the last index.
        /// </summary>
        /// <returns>If activeIndex is greater than 0, then it returns activeIndex - 1.  Otherwise it returns the number of files - 1.</returns>
        public int prevIndex()
        {
            if (activeIndex > 0) { return activeIndex - 1; }
            // With activeIndex 0 or -1 this wraps to the last entry; an empty list gives -1.
            return numEntries - 1;
        }

        /// <summary>
        /// Finds the index of the file right after the class' active index, or if the end of the playlist then it wraps back to the first index.
        /// </summary>
        /// <returns>If activeIndex is less than the number of files-1, then it returns activeIndex + 1.  Otherwise it returns 0.</returns>
        public int nextIndex()
        {
            // Wraps to 0 at the last entry; with an empty list and activeIndex -1 it still returns
            // 0.
            if (activeIndex < numEntries - 1) { return activeIndex + 1; }
            return 0;
        }

        /// <summary>
        /// Shuffles all files in the class' playlist to a random order.  Increments the shuffled ID.
        /// </summary>
        public void shufflePlaylist()
        {
            isShuffled = true;
            // A new ID is taken even for lists too short to reorder, so each shuffle call is
            // distinguishable.
            nextShuffleID++;
            shuffleID = nextShuffleID;
            if (numEntries < 2) { return; }

            int newActiveIndex = activeIndex;
            // Fisher-Yates shuffle: slot i swaps with a random slot in i..numEntries-1.
            for (int i = 0; i < numEntries; i++)
            {
                int numLeft = numEntries - i;
                int swapIndex = MyRandom.classRandomInt(numLeft) + i;
                // The first swap moves the active entry to slot 0 so the current picture leads the
                // shuffled order.
                if (i == 0 && activeIndex >= 0) { swapIndex = activeIndex; }
                string tempFileName;
                tempFileName = fileNames[swapIndex];
                fileNames[swapIndex] = fileNames[i];
                fileNames[i] = tempFileName;
                int tempPreShuffleIndex;
                tempPreShuffleIndex = preShuffleIndex[swapIndex];
                preShuffleIndex[swapIndex] = preShuffleIndex[i];
                preShuffleIndex[i] = tempPreShuffleIndex;
                // Tracks where the active entry ends up through each swap in both directions.
                if (swapIndex == newActiveIndex) { newActiveIndex = i; }
                else
                {
                    if (i == newActiveIndex) { newActiveIndex = swapIndex; }
                }
            }
            // With no active entry the first entry becomes active.
            if (newActiveIndex >= 0) { activeIndex = newActiveIndex; }
            else if (numEntries != 0) { activeIndex = 0; }

            resetExtensions();
        }
        
        /// <summary>
        /// Restores the unshuffled order of the class' playlist.
        /// </summary>
        public void unshufflePlaylist()
        {
            if (!isShuffled) { return; }
            isShuffled = false;
            shuffleID = 0;
            if (numEntries < 2) { return; }

            // Maps the active position back before entries move, since afterwards
            // preShuffleIndex[i] equals i.
            if (activeIndex >= 0) { activeIndex = preShuffleIndex[activeIndex]; }

            // Selection-style restore: for each target slot i, find the entry whose original
            // position is i and swap it in; quadratic in numEntries.
            for (int i = 0; i < numEntries; i++)
            {
                for (int i2 = i; i2 < numEntries; i2++)
                {
                    if (preShuffleIndex[i2] == i)
                    {
                        string tempFileName;
                        tempFileName = fileNames[i2];
                        fileNames[i2] = fileNames[i];
                        fileNames[i] = tempFileName;
                        preShuffleIndex[i2] = preShuffleIndex[i];
                        preShuffleIndex[i] = i;
                        break;
                    }
                }
            }
            resetExtensions();
        }

        /// <summary>
        /// Opens a new playlist for the requested file or folder.  Will kill any running scans first.
        /// </summary>
        /// <param name="fileName">File or folder (animated-sequence) to open into current class' playlist.</param>
        public void openFile(string fileName)
        {
            // Busy-waits until the worker thread clears scanInProgress; it only stops once the
            // scan notices scanAbort.
            while (scanHasBegun && scanInProgress) { scanAbort = true; }
            scanHasBegun = false;
            scanAbort = false;
            scanFiles = new string[] { };
            scanNumFiles = 0;

            // The queued animation name gets a one-entry list with no folder reading; other state
            // such as children and parents is left as it was.
            if (fileName.Length != 0 && fileName.Equals(MyBitmap.getQueuedSequenceName()))
            {
                numEntries = 1;
                activeIndex = 0;
                fileNames = new string[numEntries];
                fileNames[0] = fileName;
                isAnimCreation = true;
                includesSubFolders = false;
                isShuffled = false;
                shuffleID = 0;
                preShuffleIndex = new int[numEntries];
                preShuffleIndex[0] = 0;
                return;
            }

            // An empty request opens the top level.
            if (fileName.Length == 0) { fileName = strThisPCSlash; }
            isTopLevel = fileName.Equals(strThisPCSlash);
            // A "This PC\" prefix is stripped so the rest is a plain disk path.
            if (!isTopLevel && fileName.StartsWith(strThisPCSlash))
            {
                fileName = fileName.Substring(strThisPCSlash.Length);
            }

            isAnimCreation = false;
            string oldPlaylistPath = playlistPath;
            string activeName;
            // A folder opens with no named active file; a file opens its folder with that file
            // active.
            if (isTopLevel || MyFile.isFolder(fileName))
            {
                activeName = "";
                playlistPath = fileName;
            }
            else
            {
                activeName = MyFile.getFileName(fileName);
                playlistPath = MyFile.getPathName(fileName);
            }

            if (isTopLevel)
            {
                fileNames = new string[] { };
                numEntries = 0;
            }
            else
            {
                fileNames = MyFile.directoryFiles(playlistPath, "<IMG>", false);
                numEntries = fileNames.Length;
            }

            string activeChildName = "";
            // When moving up to an ancestor folder, remembers the first folder below it on the old
            // path so that child can be marked. E.g. old "C:\A\B\C", new "C:\A" gives "B".
            if (oldPlaylistPath.Length != 0 && !playlistPath.Equals(oldPlaylistPath) && oldPlaylistPath.StartsWith(playlistPath))
            {
                activeChildName = oldPlaylistPath.Substring(playlistPath.Length, oldPlaylistPath.Length - playlistPath.Length);
                if (activeChildName.StartsWith("\\"))
                {
                    activeChildName = activeChildName.Substring(1);
                }
                int directoryIndex = activeChildName.IndexOf('\\');
                if (directoryIndex >= 0)
                {
                    activeChildName = activeChildName.Substring(0, directoryIndex);
                }
            }

            includesSubFolders = false;
            isShuffled = false;
            shuffleID = 0;
            preShuffleIndex = new int[numEntries];
            if (numEntries != 0)
            {
                for (int i = 0; i < numEntries; i++)
                {
                    preShuffleIndex[i] = i;
                }
            }

            if (isTopLevel)
            {
                childrenNames = MyFile.getDriveNames(true);
                // getDriveNames(true) is taken to return two strings per drive, so the count is
                // half the length.
                numChildren = childrenNames.Length / 2;
                extraChildNames = true;
            }
            else
            {
                childrenNames = MyFile.directoryFolders(playlistPath);
                numChildren = childrenNames.Length;
                extraChildNames = false;
            }
            childIndex = -1;

            if (activeChildName.Length != 0 && numChildren != 0)
            {
                for (int i = 0; i < numChildren; i++)
                {
                    if (!activeChildName.Equals(childrenNames[i])) { continue; }
                    childIndex = i;
                    break;
                }
            }

            string nextDir = playlistPath;
            numParents = 0;
            // Parents are filled from slot 31 downwards, walking from the deepest folder to the
            // root, then moved to the front below.
            int parentIndex1 = 32;
            while (!isTopLevel && nextDir.Length != 0 && parentIndex1 > 0)
            {
                parentIndex1--;
                parentNames[parentIndex1] = MyFile.getFileName(nextDir);
                // A blank or lone separator name does not take a slot; the path still moves up.
                if (parentNames[parentIndex1].Length == 0 || parentNames[parentIndex1].Equals("\\"))
                {
                    parentIndex1++;
                }
                else
                {
                    parentNamesFull[parentIndex1] = nextDir;
                    numParents++;
                }
                nextDir = MyFile.getPathName(nextDir);
            }
            // The "This PC" entry goes above the root when a slot is free, so parentNames[0] is it
            // whenever the path has fewer than 32 levels.
            if (parentIndex1 > 0)
            {
                numParents++;
                parentIndex1--;
                parentNames[parentIndex1] = strThisPC;
                parentNamesFull[parentIndex1] = strThisPCSlash;
            }
            // Shifts the filled tail to start at slot 0, e.g. 3 parents in slots 29..31 move to
            // 0..2.
            if (parentIndex1 > 0)
            {
                for (int i = 0; i < numParents; i++)
                {
                    parentNames[i] = parentNames[parentIndex1 + i];
                    parentNamesFull[i] = parentNamesFull[parentIndex1 + i];
                }
            }

            if (numEntries == 0) {
                activeIndex = -1;
            } else {
                activeIndex = 0;
                // If the requested file is not in the folder listing, the first entry stays
                // active.
                if (activeName.Length != 0)
                {
                    for (int i = 0; i < numEntries; i++)
                    {
                        if (!activeName.Equals(fileNames[i])) { continue; }
                        activeIndex = i;
                        break;
                    }
                }
                resetExtensions();
            }
        }

        /// <summary>
        /// Opens a new playlist that's not linked to a folder--it's independent.  Will kill any running scans first.
        /// </summary>
        /// <param name="filePaths">Array of file names to start playlist.</param>
        public void openFileList(string[] filePaths)
        {
            // An empty list leaves the current playlist and any running scan untouched.
            if (filePaths.Length == 0) { return; }
            while (scanHasBegun && scanInProgress) { scanAbort = true; }
            scanHasBegun = false;
            scanAbort = false;
            scanFiles = new string[] { };
            scanNumFiles = 0;

            isTopLevel = false;
            isAnimCreation = false;
            string oldPlaylistPath = playlistPath;
            int numFiles = filePaths.Length;
            numEntries = 0;
            fileNames = new string[numFiles];
            for (int fileIndex = 0; fileIndex < numFiles; fileIndex++)
            {
                // Writes at numEntries, not fileIndex, so rejected files are overwritten and
                // accepted ones stay packed.
                fileNames[numEntries] = filePaths[fileIndex];

                //Exclude non-filtered extensions
                bool isSupported = false;
                string extension = MyFile.getExtension(fileNames[numEntries]).ToLower();
                if (extension.Length != 0 && !MyFile.isFolder(fileNames[numEntries]))
                {
                    for (int i = 0; !isSupported && MyFile.kTypesIMG[i] != null; i++)
                    {
                        if (!extension.Equals(MyFile.kTypesIMG[i])) { continue; }
                        isSupported = true;
                    }
                }
                if (!isSupported)
                {
                    fileNames[numEntries] = null;
                    continue;
                }

                //Sort
                int insertIndex = numEntries;
                // Insertion sort by compareStrings keeps the accepted prefix ordered as each file
                // arrives.
                while (insertIndex != 0 && 0 < MyFile.compareStrings(fileNames[insertIndex - 1], fileNames[insertIndex]))
                {
                    string swapString = fileNames[insertIndex - 1];
                    fileNames[insertIndex - 1] = fileNames[insertIndex];
                    fileNames[insertIndex] = swapString;
                    insertIndex--;
                }
                numEntries++;
            }
            // If no file is supported, the top level opens instead.
            if (numEntries == 0)
            {
                playlistPath = strThisPCSlash;
                isTopLevel = true;
            }
            else
            {
                //Find dir
                playlistPath = fileNames[0].Substring(0, fileNames[0].Length - MyFile.getFileName(fileNames[0]).Length);
                // Shortens the common folder prefix one level at a time until every entry starts
                // with it, e.g. "C:\A\B\" and "C:\A\C\" give "C:\A\".
                for (int fileIndex = 1; fileIndex < numEntries; fileIndex++)
                {
                    //Walk up playlist dir until same as entry
                    while (playlistPath.Length != 0 && !fileNames[fileIndex].StartsWith(playlistPath))
                    {
                        string tempString = playlistPath.Substring(0, playlistPath.Length - 1);
                        int directoryIndex = tempString.LastIndexOfAny(new[] { '\\', '/' });
                        if (directoryIndex < 0)
                        {
                            playlistPath = "";
                        }
                        else
                        {
                            playlistPath = playlistPath.Substring(0, directoryIndex + 1);
                        }
                    }
                }

                //Dedir
                if (playlistPath.Length != 0)
                {
                    for (int fileIndex = 0; fileIndex < numEntries; fileIndex++)
                    {
                        // Entries become relative to playlistPath, matching the form
                        // directoryFiles gives openFile.
                        fileNames[fileIndex] = fileNames[fileIndex].Substring(playlistPath.Length);
                    }
                }
            }

            string activeChildName = "";
            if (oldPlaylistPath.Length != 0 && !playlistPath.Equals(oldPlaylistPath) && oldPlaylistPath.StartsWith(playlistPath))
            {
                activeChildName = oldPlaylistPath.Substring(playlistPath.Length, oldPlaylistPath.Length - playlistPath.Length);
                if (activeChildName.StartsWith("\\"))
                {
                    activeChildName = activeChildName.Substring(1);
                }
                int directoryIndex = activeChildName.IndexOf('\\');
                if (directoryIndex >= 0)
                {
                    activeChildName = activeChildName.Substring(0, directoryIndex);
                }
            }

            includesSubFolders = false;
            isShuffled = false;
            shuffleID = 0;
            preShuffleIndex = new int[numEntries];
            if (numEntries != 0)
            {
                for (int i = 0; i < numEntries; i++)
                {
                    preShuffleIndex[i] = i;
                }
            }

            if (isTopLevel)
            {
                childrenNames = MyFile.getDriveNames(true);
                numChildren = childrenNames.Length / 2;
                extraChildNames = true;
            }
            else
            {
                childrenNames = MyFile.directoryFolders(playlistPath);
                numChildren = childrenNames.Length;
                extraChildNames = false;
            }
            childIndex = -1;

            if (activeChildName.Length != 0 && numChildren != 0)
            {
                for (int i = 0; i < numChildren; i++)
                {
                    if (!activeChildName.Equals(childrenNames[i])) { continue; }
                    childIndex = i;
                    break;
                }
            }

            string nextDir = playlistPath;
            numParents = 0;
            int parentIndex1 = 32;
            while (!isTopLevel && nextDir.Length != 0 && parentIndex1 > 0)
            {
                parentIndex1--;
                parentNames[parentIndex1] = MyFile.getFileName(nextDir);
                if (parentNames[parentIndex1].Length == 0 || parentNames[parentIndex1].Equals("\\"))
                {
                    parentIndex1++;
                }
                else
                {
                    parentNamesFull[parentIndex1] = nextDir;
                    numParents++;
                }
                nextDir = MyFile.getPathName(nextDir);
            }
            if (parentIndex1 > 0)
            {
                numParents++;
                parentIndex1--;
                parentNames[parentIndex1] = strThisPC;
                parentNamesFull[parentIndex1] = strThisPCSlash;
            }
            if (parentIndex1 > 0)
            {
                for (int i = 0; i < numParents; i++)
                {
                    parentNames[i] = parentNames[parentIndex1 + i];
                    parentNamesFull[i] = parentNamesFull[parentIndex1 + i];
                }
            }

            // The first sorted entry becomes active; a list with no supported files still sets 0
            // here.
            activeIndex = 0;
            resetExtensions();
        }
        
        /// <summary>
        /// Opens the previous playlist to this one if not at root.  Kills current scan and doesn't run new one. Example: C:\Users\Name\Pictures -> C:\Users\Name
        /// </summary>
        /// <returns>True if not at root (T:\), otherwise false if at root.</returns>
        public bool setParentDirectory()
        {
            // Needs a real folder above the current one; the top level and single-level paths
            // return false.
            if (numParents < 2 || isTopLevel) { return false; }
            // Slot numParents-1 holds the current folder, so numParents-2 is its parent.
            openFile(parentNamesFull[numParents - 2]);
            return true;
        }

        /// <summary>
        /// Begins a new background scan of subfolders, unless a scan is running or subfolders are already included.
        /// </summary>
        public void beginFileScan()
        {
            if (includesSubFolders || scanInProgress) { return; }
            // Flags are set before the thread starts so a call right after this sees the scan as
            // running.
            scanInProgress = true;
            scanHasBegun = true;
            scanAbort = false;

            MyTask.beginTaskInNewThread( new System.Action(taskAddSubDirs) );
        }

        /// <summary>
        /// Ends the current scan for subfolders.  All the subfolder's contents are inserted into the class' playlist for utilization.
        /// </summary>
        /// <returns>If the scan hasn't been started, or a scan is still running, then function returns false.</returns>
        public bool endFileScan()
        {
            // Returns false until the worker has finished, so the caller is expected to poll.
            if (!scanHasBegun || scanInProgress) { return false; }

            //Concatenate found items if any
            if (scanNumFiles != 0)
            {
                var newFileNames = new string[numEntries + scanNumFiles];
                var newPreShuffleIndex = new int[numEntries + scanNumFiles];
                for (int i = 0; i < numEntries; i++)
                {
                    newFileNames[i] = fileNames[i];
                    newPreShuffleIndex[i] = preShuffleIndex[i];
                }
                for (int i = 0; i < scanNumFiles; i++)
                {
                    newFileNames[numEntries + i] = scanFiles[i];
                    // Appended entries take original positions after the existing ones, so
                    // unshufflePlaylist leaves them at the end.
                    newPreShuffleIndex[numEntries + i] = numEntries + i;
                }
                numEntries += scanNumFiles;
                fileNames = newFileNames;
                preShuffleIndex = newPreShuffleIndex;
                scanFiles = new string[] { };
                scanNumFiles = 0;

                //Changed .  Remove active and pending extensions
                resetExtensions();
            }

            //Finished
            scanInProgress = false;
            scanHasBegun = false;
            scanAbort = false;
            // Marks subfolders as merged, which stops beginFileScan from starting another scan.
            includesSubFolders = true;
            fileListTouched = true;
            childListTouched = true;
            return true;
        }

        /// <summary>
        /// Adds a file name to the class' playlist.
        /// </summary>
        /// <param name="fileName">File name to add to the class' playlist.</param>
        /// <returns>The new index in the class' playlist where the added file name resides.  If the file name is empty, then instead returns -1.</returns>
        public int addEntry(string fileName)
        {
            if (fileName.Length == 0) { return -1; }
            // isBusy is a plain flag with a spin wait, used to serialize the entry and child edits
            // below.
            while (isBusy) { }
            isBusy = true;
            int index = 0;
            if (isShuffled)
            {
                // A shuffled list takes new names at the end; otherwise they go at their sorted
                // position.
                index = numEntries;
            }
            else
            {
                while (index < numEntries && 0 < MyFile.compareStrings(fileName, fileNames[index])) { index++; }
            }
            var tempFileNames = fileNames;
            var tempPreShuffleIndex = preShuffleIndex;
            fileNames = new string[numEntries + 1];
            preShuffleIndex = new int[numEntries + 1];
            if (index > 0)
            {
                for (int i = 0; i < index; i++)
                {
                    fileNames[i] = tempFileNames[i];
                    preShuffleIndex[i] = tempPreShuffleIndex[i];
                }
            }
            fileNames[index] = fileName;
            // The new entry gets original position index; existing original positions at or
            // above it move up by one so positions stay unique.
            preShuffleIndex[index] = index;
            if (index < numEntries)
            {
                for (int i = index; i < numEntries; i++)
                {
                    fileNames[i + 1] = tempFileNames[i];
                    preShuffleIndex[i + 1] = tempPreShuffleIndex[i] >= index ? tempPreShuffleIndex[i] + 1 : tempPreShuffleIndex[i];
                }
            }
            numEntries++;
            // Keeps active and pending pointing at the same files after the insert shifts later
            // entries up.
            if (activeIndex >= index) { activeIndex++; }
            if (pendingIndex >= index) { pendingIndex++; }
            fileListTouched = true;

            //Changed .  Remove active and pending extensions
            resetExtensions();
            isBusy = false;
            return index;
        }

        /// <summary>
        /// Adds a child folder name to the class' playlist.
        /// </summary>
        /// <param name="folderName">Child folder name to add to the class' playlist.</param>
        /// <returns>The new index in the class' playlist where the added folder name resides.  If the child folder name is empty, then instead returns -1.</returns>
        public int addChildFolder(string folderName)
        {
            if (folderName.EndsWith("\\") || folderName.EndsWith("/"))
            {
                folderName = folderName.Substring(0, folderName.Length - 1);
            }
            if (folderName.Length == 0) { return -1; }
            while (isBusy) { }
            isBusy = true;
            int index = 0;
            // Child folders are inserted in compareStrings order whatever the shuffle state.
            while (index < numChildren && 0 < MyFile.compareStrings(folderName, childrenNames[index])) { index++; }
            var tempChildrenNames = childrenNames;
            childrenNames = new string[numChildren + 1];
            if (index > 0)
            {
                for (int i = 0; i < index; i++)
                {
                    childrenNames[i] = tempChildrenNames[i];
                }
            }
            childrenNames[index] = folderName;
            if (index < numChildren)
            {
                for (int i = index; i < numChildren; i++)
                {
                    childrenNames[i + 1] = tempChildrenNames[i];
                }
            }
            numChildren++;
            childListTouched = true;
            isBusy = false;
            return index;
        }
        
        /// <summary>
        /// Removes a requested index name from the class' playlist.  Optionally deletes the associated file from disk.
        /// </summary>
        /// <param name="index">Index name to remove from the class' playlist.</param>
        /// <param name="deleteFile">Remove from filesystem as well?  0=false, 1=Move to Trash, 2=force permanent delete</param>
        public void removeEntry(int index, int deleteFile)
        {
            if (index < 0 || index >= numEntries) { return; }
            while (isBusy) { }
            isBusy = true;
            // Saved before shifting so original positions above it can be closed up afterwards.
            int oldShuffledIndex = preShuffleIndex[index];
            if (deleteFile != 0)
            {
                // 1 moves the file to the trash; 2, or the delete command's -1, deletes it for good.
                MyFile.fileDelete(playlistPath, fileNames[index], deleteFile == 1);
            }
            if (index < numEntries - 1)
            {
                for (int i = index; i < numEntries - 1; i++)
                {
                    fileNames[i] = fileNames[i + 1];
                    preShuffleIndex[i] = preShuffleIndex[i + 1];
                }
            }
            numEntries--;
            // The array keeps its length; only the first numEntries slots are valid.
            fileNames[numEntries] = null;
            preShuffleIndex[numEntries] = -1;
            if (numEntries > 0)
            {
                for (int i = 0; i < numEntries; i++)
                {
                    // Closes the gap in original positions so they stay within 0..numEntries-1.
                    if (preShuffleIndex[i] >= oldShuffledIndex) { preShuffleIndex[i]--; }
                }

                // Removing the active entry keeps the same index, now the next file, or wraps to 0
                // past the end.
                if (activeIndex > index) { activeIndex--; }
                else if (activeIndex >= numEntries) { activeIndex = 0; }
                if (pendingIndex > index) { pendingIndex--; }
                else if (pendingIndex >= numEntries) { pendingIndex = 0; }
            }
            else
            {
                activeIndex = -1;
                pendingIndex = -1;
            }
            fileListTouched = true;

            //Changed .  Remove active and pending extensions
            resetExtensions();
            isBusy = false;
        }
        
        /// <summary>
        /// Removes a requested child folder from the class' children names.
        /// </summary>
        /// <param name="index">Index of the child folder to remove.</param>
        public void removeChildFolder(int index)
        {
            if (index < 0 || index >= numChildren) { return; }
            while (isBusy) { }
            isBusy = true;
            if (index < numChildren - 1)
            {
                for (int i = index; i < numChildren - 1; i++)
                {
                    childrenNames[i] = childrenNames[i + 1];
                }
            }
            numChildren--;
            childrenNames[numChildren] = null;
            // Only clears childIndex when that child itself is removed; a later childIndex is not
            // shifted down.
            if (childIndex == index) { childIndex = -1; }
            childListTouched = true;
            isBusy = false;
        }

        /// <summary>
        /// Renames an existing file with a new name.
        /// </summary>
        /// <param name="index">Index of file to rename.</param>
        /// <param name="newFileName">New file name.</param>
        public void renameEntry(int index, string newFileName)
        {
            if (index < 0 || index >= numEntries) { return; }
            if (newFileName.Equals(fileNames[index])) { return; }

            while (isBusy) { }
            isBusy = true;
            fileNames[index] = newFileName;
            fileListTouched = true;
            resetExtensions();
            isBusy = false;
        }

        /// <summary>
        /// Renames an existing child folder with a new name.
        /// </summary>
        /// <param name="index">Index of file to rename.</param>
        /// <param name="newFolderName">New folder name.</param>
        public void renameChildFolder(int index, string newFolderName)
        {
            if (index < 0 || index >= numChildren) { return; }
            if (newFolderName.Equals(childrenNames[index])) { return; }
            while (isBusy) { }
            isBusy = true;
            childrenNames[index] = newFolderName;
            childListTouched = true;
            isBusy = false;
        }

        /// <summary>
        /// Splits the current playlist into separate filenames, extensions, stripping spaces and capital letters.  For special uses.
        /// </summary>
        public void splitExtensions()
        {
            // Rebuilds only when the count differs, so any edit that changes names without
            // changing count must call resetExtensions.
            if (simpleFileNames.Length == numEntries) { return; }
            simpleFileNames = new string[numEntries];
            simpleExtensions = new string[numEntries];
            for (int i = 0; i < numEntries; i++)
            {
                // E.g. "Sky_Pos X.PNG" becomes stem "skyposx" and extension from "skyposx.png".
                simpleFileNames[i] = fileNames[i].ToLower().Replace(" ","").Replace("-","").Replace("_","");
                simpleExtensions[i] = MyFile.getExtension(simpleFileNames[i]);
                simpleFileNames[i] = simpleFileNames[i].Substring(0, simpleFileNames[i].Length - simpleExtensions[i].Length);
            }
        }

        /// <summary>
        /// Sets the class' language support.
        /// </summary>
        public void setLanguage()
        {
            // Rewrites the "This PC" entries after strThisPC changes; slot 0 is overwritten even
            // when no path has been opened.
            if (isTopLevel) { playlistPath = strThisPCSlash; }
            parentNames[0] = strThisPC;
            parentNamesFull[0] = strThisPCSlash;
        }
    }
}
