using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using NaturalSort.Extension;

namespace Rendering.Platform
{
    // This class encapsulates everything
    // relating to file operations.
    public class MyFile
    {
        /// <summary>
        /// Moves from none to loading when a background load starts, then to done or failed when
        /// the task method finishes; getState returns it.
        /// </summary>
        public MyFile.fileState currentState;
        public const char kSeparator = '\\';
        public const char kSeparatorAlt = '/';
        public const String kSeparatorString = "\\";
        public const String kSeparatorAltString = "/";
        /// <summary>
        /// Win32 prefix that lifts the MAX_PATH limit; getFullPath adds it only to rooted paths,
        /// and only while longFileNames is true.
        /// </summary>
        public const String kLongFileNamePrefix = @"\\?\";
        /// <summary>
        /// Placeholder tokens in stored paths; getFullPath replaces them with pathActualAppData and
        /// pathActualUserData on every resolve, so a path holding a token stays valid wherever the
        /// data folders end up.
        /// </summary>
        public const String kPathEmbedAppData = @"[APP_DATA]\";
        public const String kPathEmbedUserData = @"[USER_DATA]\";
        /// <summary>
        /// May hold an embedded token or a relative path; each instance operation resolves it again
        /// through getFullPath together with fileName.
        /// </summary>
        public String pathName;
        public String fileName;

        /// <summary>
        /// Creating an instance touches no disk: the state starts at none and the text and byte
        /// buffers start empty until a load method fills them.
        /// </summary>
        public MyFile(String pathName, String fileName)
        {
            currentState = fileState.none;
            this.pathName = pathName;
            this.fileName = fileName;
            fileText = null;
            fileBytes = null;
            fileNumBytes = 0;
            taskPostProcess = null;
            taskForceUTF8 = false;
        }

        public fileState getState()
        {
            return currentState;
        }

        /// <summary>
        /// Adapts compareStrings to the non-generic IComparer that Array.Sort(Array, IComparer)
        /// takes; items that are not strings reach compareStrings as null.
        /// </summary>
        private class AlphanumComparatorFast : System.Collections.IComparer
        {
            public int Compare(object x, object y)
            {
                string s1 = x as string;
                string s2 = y as string;
                return MyFile.compareStrings(s1, s2);
            }
        }

        /// <summary>
        /// Natural-order, culture-aware and case-insensitive comparer from NaturalSort.Extension,
        /// used on Unix in place of StrCmpLogicalW.
        /// </summary>
        private static readonly IComparer<String> logicalComparer =
            StringComparison.CurrentCultureIgnoreCase.WithNaturalSort();

        /// <summary>
        /// Windows shell comparison that treats runs of digits as numbers and ignores case, so
        /// "img2" sorts before "img10".
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        private static extern int StrCmpLogicalW(String psz1, String psz2);

        /// <summary>
        /// Returns a module handle, or IntPtr.Zero when the library cannot be loaded;
        /// loadDLLFromEmbeddedResource tests only for non-zero.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// Keeps the entries of fileNames whose lowercased extension appears in fileExtensions and
        /// that are not hidden, in their original order. fileExtensions must end with a null entry,
        /// and its entries must be lowercase with a leading dot. The input array is overwritten
        /// with nulls where entries are dropped, and a new, shorter array is returned. Example:
        /// "C:\pics\Photo.JPG" gives ".jpg", which matches kTypesIMG.
        /// </summary>
        private static String[] cullFileList(String[] fileNames,
                                     String[] fileExtensions)
        {
            int numFiles = fileNames.Length;
            int index;
            for (index = 0; index < numFiles; index++)
            {
                String fileExt = null;
                // Find last "."
                int last = fileNames[index].LastIndexOf('.');
                // Names with no dot get no extension and are dropped below; the extension is taken
                // from the lowercased name so that ".JPG" matches ".jpg".
                if (last >= 0)
                {
                    fileExt = fileNames[index].ToLower().Substring(last);
                }
                if (fileExt == null)
                {
                    fileNames[index] = null;
                    continue;
                }
                int typeND;
                // Walks up to the null terminator; typeND ends on the matching entry or on the
                // terminator itself.
                for (typeND = 0; fileExtensions[typeND] != null; typeND++)
                {
                    if (fileExt.Equals(fileExtensions[typeND]))
                    {
                        break;
                    }
                }
                // Landing on the terminator means no entry matched.
                if (fileExtensions[typeND] == null)
                {
                    fileNames[index] = null;
                    continue;
                }
                // Reading Attributes touches the disk; hidden files are left out of the listing
                // just as hidden folders are in directoryFolders.
                FileInfo fileInfo = new FileInfo(fileNames[index]);
                if ((fileInfo.Attributes & FileAttributes.Hidden) != 0)
                {
                    fileNames[index] = null;
                    continue;
                }
            }
            // Count num after culling.
            index = 0;
            // Two passes, the first counting survivors so the result array can be sized exactly
            // and the second copying them in order.
            for (int index2 = 0; index2 < numFiles; index2++)
            {
                if (fileNames[index2] != null)
                {
                    index++;
                }
            }
            String[] array = new String[index];
            index = 0;
            for (int index2 = 0; index2 < numFiles; index2++)
            {
                if (fileNames[index2] != null)
                {
                    array[index] = fileNames[index2];
                    index++;
                }
            }
            return array;
        }

        /// <summary>
        /// Shared ordering for every sorted listing in this class: natural order through
        /// logicalComparer on Unix, StrCmpLogicalW elsewhere. Returns negative, zero or positive
        /// like any comparer.
        /// </summary>
        public static int compareStrings(String s1, String s2)
        {
            // Mono has no shlwapi: the same logical order comes from NaturalSort.Extension.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return logicalComparer.Compare(s1, s2);
            }
            // Reached on every platform that is not Unix, so shlwapi.dll must be loadable there.
            return (StrCmpLogicalW(s1, s2));
        }

        // Some of the floowing should not have "public" if
        // they do not need to be, but are being used to log
        // and display when browing MY FILES. You can use
        // getLegalFileName() to apply the invalid chars as
        // desired. To see the destinatins for MY FILES, you
        // will need to display the pathName of paths that
        // are returned.
        public static bool longFileNames = false;

        /// <summary>
        /// All the fields below are filled once by classInit; until then they hold empty strings,
        /// so the tokens expand to nothing.
        /// </summary>
        public static String appName = "";
        public static String appFileName = "";
        public static String appPathName = "";
        /// <summary>
        /// Relative to the process's current directory, because classInit sets it to "Source_Data\"
        /// with no root.
        /// </summary>
        public static String pathActualAppData = "";
        public static String pathActualUserData = "";
        /// <summary>
        /// Text for showing users where data lives; getFullPath never resolves these display paths.
        /// </summary>
        public static String pathDisplayAppData = "";
        public static String pathDisplayUserData = "";
        /// <summary>
        /// Built once from the platform's invalid file-name characters, so the set differs between
        /// Windows and Unix.
        /// </summary>
        private static String invalidChars =
            new String(System.IO.Path.GetInvalidFileNameChars());

        /// <summary>
        /// Guards classInit so only the first call does any work.
        /// </summary>
        private static bool classIsInitialized = false;

        /// <summary>
        /// Entry assembly cached by classInit; getEmbeddedResource and loadTextFromFile use it
        /// together with resourceNames, which classInit fills only when embedded resources are on.
        /// </summary>
        private static Assembly appAssembly = null;
        private static String[] resourceNames = null;
        private static bool embeddedResources = false;

        // Initialize all "path" static fields. This function should
        // be called from the executive's static "Main" function.
        // It may be called afterwards, but is a no-op.
        // pathUserData will not be initialized unless initUserData
        // is true.
        public static void classInit(String appName, bool initUserData,
                                     bool appIsAGame, bool embeddedResources)
        {
            // Every later call returns here, even one with different arguments, so the first
            // caller's settings win.
            if (classIsInitialized)
            {
                return;
            }
            // Set before any step that can fail, so a failure further down does not lead to a
            // retry on a later call.
            classIsInitialized = true;
            MyFile.appName = appName;
            try
            {
                // The switches are set and then read back. longFileNames is enabled only if both
                // reads succeed and both report false, and never on Unix, whose paths take no
                // \\?\ prefix. Any failure here just leaves long paths off.
                System.AppContext.SetSwitch
                  (@"Switch.System.IO.UseLegacyPathHandling", false);
                System.AppContext.SetSwitch
                  (@"Switch.System.IO.BlockLongPaths", false);
                bool
                  longFileName1, getLongFileName1,
                      longFileName2, getLongFileName2;
                getLongFileName1 =
                    System.AppContext.TryGetSwitch
                    (@"Switch.System.IO.UseLegacyPathHandling",
                     out longFileName1);
                getLongFileName2 =
                    System.AppContext.TryGetSwitch
                    (@"Switch.System.IO.BlockLongPaths",
                     out longFileName2);
                if (getLongFileName1 && getLongFileName2 &&
                    (longFileName1 == false) & (longFileName2 == false) &&
                    Environment.OSVersion.Platform != PlatformID.Unix)
                {
                    longFileNames = true;
                }
            }
            catch
            {
                // nothing to be done right now.
            }
            // appAssembly.Location gives the full path of the executable; getFileName runs before
            // getPathName overwrites appPathName, because both derive from the same full path.
            appAssembly = Assembly.GetEntryAssembly();
            appPathName = appAssembly.Location;
            // When Location is empty or null, appFileName stays empty and appPathName keeps that
            // value.
            if (appPathName != null && appPathName.Length > 0)
            {
                appFileName = getFileName(appPathName);
                appPathName = getPathName(appPathName);
            }
            MyFile.embeddedResources = embeddedResources;
            if (embeddedResources)
            {
                // Cached so resource lookups later search this list rather than query the assembly
                // each time.
                resourceNames = appAssembly.GetManifestResourceNames();
            }

            // A relative folder: getFullPath expands [APP_DATA]\ to "Source_Data\", which
            // System.IO then resolves against the current directory.
            pathActualAppData = @"Source_Data\";

            // Failure to find to appropriate folders
            // will result is pathActual(User)Data being piont
            // to pathName of the App.

            if (initUserData)
            {
                try
                {
                    // The Personal special folder is the user's Documents folder on Windows.
                    pathActualUserData =
                        Environment.GetFolderPath
                        (Environment.SpecialFolder.Personal);
                    // Games add a "My Games" level, giving Documents\My Games\appName; other apps
                    // get Documents\appName.
                    if (appIsAGame)
                    {
                        // GAMES will store data in "My Games" subfolder.
                        pathActualUserData =
                            Path.Combine(pathActualUserData, "My Games");
                        if (!Directory.Exists(pathActualUserData))
                        {
                            Directory.CreateDirectory(pathActualUserData);
                        }
                    }
                    // Path for App = user + appName.
                    pathActualUserData =
                        Path.Combine(pathActualUserData, appName);
                    if (!Directory.Exists(pathActualUserData))
                    {
                        Directory.CreateDirectory(pathActualUserData);
                    }
                    // A trailing separator is kept because fetchSubDirToUserData and getFullPath
                    // append folder names directly to this string.
                    pathActualUserData = pathActualUserData + @"\";
                }
                catch
                {
                    // An empty value turns user data off: fetchSubDirToUserData then returns null,
                    // and getFullPath expands [USER_DATA]\ to nothing.
                    pathActualUserData = "";
                }
            }
            else
            {
                pathActualUserData = "";
            }



            // Defaults for App Folders.
            pathDisplayAppData = @"<App>\Source_Data\";
            if (initUserData)
            {
                // Display text only; it does not depend on appIsAGame.
                pathDisplayUserData = @"<Documents>\My Games\" + appName + @"\";
            }
            else
            {
                pathDisplayUserData = "";
            }
        }

        public static bool embeddedResourcesUsed()
        {
            return embeddedResources;
        }

        /// <summary>
        /// Builds pathActualUserData + folderName, plus \folderName2 when that is given, creating
        /// each level when autoCreate is set. It returns the path in token form with a trailing
        /// separator, so it can be stored and later expanded by getFullPath. Example: "Saves" and
        /// "Slot1" give "[USER_DATA]\Saves\Slot1\". It returns null when user data is off or a
        /// directory call throws.
        /// </summary>
        public static String fetchSubDirToUserData(String folderName,
                   String folderName2, bool autoCreate)
        {
            // Empty when classInit was told not to set up user data or could not create the
            // folder.
            if (pathActualUserData.Length == 0)
            {
                return null;
            }
            String rPath;
            try
            {
                // Combine appened pathActualUserData
                rPath = pathActualUserData + folderName;
                // The first level is created before the second, because CreateDirectory on the
                // nested path would otherwise be the only call and the first-level check would be
                // skipped.
                if (autoCreate && !System.IO.Directory.Exists(rPath))
                {
                    System.IO.Directory.CreateDirectory(rPath);
                }
                if (folderName2 != null)
                {
                    rPath = rPath + @"\" + folderName2;
                    if (autoCreate && !System.IO.Directory.Exists(rPath))
                    {
                        System.IO.Directory.CreateDirectory(rPath);
                    }
                }
            }
            catch
            {
                // Any exception from Exists or CreateDirectory, such as denied access, is turned
                // into a null result.
                return null;
            }
            // Replace pathActualUserData with kPathEmbedUserData.
            return rPath.Replace(pathActualUserData, kPathEmbedUserData) +
                   @"\";
        }

        // Combine two paths and resolve the actual directories.
        // If resolve is true, do all possible to resolve the path
        // to a file on the host system and return a full pathName.
        // Resolve can be false for log files, since the final
        // destination is not usually visible on the host system.
        public static String getFullPath(String pathName,
                                         String fileName, bool resolve)
        {
            // With no pathName, fileName stands alone as the full path; with neither given the
            // result is "".
            if (pathName == null)
            {
                if (fileName == null)
                {
                    return "";
                }
                // Without resolve the name is returned untouched, with tokens and no prefix, which
                // suits log destinations shown to users.
                if (!resolve)
                {
                    return fileName;
                }
                pathName = fileName;
            }
            else if (fileName != null)
            {
                // A backslash is inserted only when neither side supplies a separator; a fileName
                // starting with '/' still gets a backslash in front of it.
                if (!pathName.EndsWith("\\") && !pathName.EndsWith("/") &&
                    !fileName.StartsWith("\\"))
                {
                    pathName = pathName + "\\";
                }
                // Unresolved joins keep tokens as they are and skip the long-path prefix.
                if (!resolve)
                {
                    return pathName + fileName;
                }
                pathName = pathName + fileName;
            }
            // Tokens are expanded before the Unix and long-path checks, so those checks see the
            // real folders. Example: "[APP_DATA]\tex" + "a.png" becomes "Source_Data\tex\a.png",
            // which is relative and gets no prefix.
            pathName = pathName.Replace(kPathEmbedAppData,
                                        pathActualAppData);
            pathName = pathName.Replace(kPathEmbedUserData,
                                        pathActualUserData);
            // Mono on Unix takes no backslash as a separator, so absolute paths get slashes;
            // relative ones stay as they are for the embedded resource lookups.
            if (Environment.OSVersion.Platform == PlatformID.Unix &&
                (pathName.StartsWith("/") || pathName.StartsWith(@"\")))
            {
                pathName = pathName.Replace('\\', '/');
            }
            // Paths that already carry \\?\ are not prefixed again.
            if (longFileNames & !pathName.StartsWith(kLongFileNamePrefix))
            {
                // Paths starting with a backslash, such as UNC shares or root-relative paths, are
                // left unprefixed, because \\?\ cannot be placed in front of them as they are.
                if (!pathName.StartsWith(@"\"))
                {
                    // Only rooted paths get the prefix; for example, "D:\Docs\App\a.png" becomes
                    // "\\?\D:\Docs\App\a.png", while relative paths pass through as they are.
                    if (System.IO.Path.IsPathRooted(pathName))
                    {
                        return kLongFileNamePrefix + pathName;
                    }
                }
            }
            return pathName;
        }

        // Remove all chars that are illegal for a file name.
        // This applies to any file system.
        public static String getLegalFileName(String fileName)
        {
            // Strips each invalid character by plain replacement, so "a:b?.txt" becomes "ab.txt"
            // on Windows, and an all-invalid name becomes "".
            for (int index = 0; index < invalidChars.Length; index++)
            {
                fileName = fileName.Replace(invalidChars[index].ToString(),
                                            "");
            }
            return fileName;
        }

        // Extract file name from a path string.
        public static String getFileName(String filePath)
        {
            if (filePath == null)
            {
                return null;
            }
            // A single trailing separator is dropped first, so a folder path yields its last
            // folder name, as in "C:\data\maps\" giving "maps".
            if (filePath.EndsWith("\\") || filePath.EndsWith("/"))
            {
                filePath = filePath.Substring(0, filePath.Length - 1);
            }
            try
            {
                String fileNameOnly = Path.GetFileName(filePath);
                // When Path.GetFileName finds nothing after the last separator, the trimmed input
                // is returned instead of an empty string.
                return fileNameOnly.Length == 0 ? filePath : fileNameOnly;
            }
            catch
            {
                return filePath;
            }
        }

        // Extract path name only from a full file path string (drops
        // trailing '\\' delimiter).
        public static String getPathName(String filePath)
        {
            if (filePath == null)
            {
                return null;
            }
            // Trimmed here as well as in getFileName, so both lengths below are measured on the
            // same string.
            if (filePath.EndsWith("\\") || filePath.EndsWith("/"))
            {
                filePath = filePath.Substring(0, filePath.Length - 1);
            }
            String fileNameOnly = getFileName(filePath);
            // The path is the input minus the file name. Example: "C:\dir\file.txt" has 15
            // characters and "file.txt" has 8, giving 7 characters ("C:\dir\"); the separator is
            // then dropped, leaving "C:\dir".
            int pathLen = filePath.Length - fileNameOnly.Length;
            if (pathLen > 0)
            {
                if (filePath[pathLen - 1] == '\\' ||
                    filePath[pathLen - 1] == '/')
                {
                    pathLen--;
                }
            }
            // Forward slashes are turned into backslashes, so "a/b/c.txt" gives "a\b".
            return filePath.Substring(0, pathLen).Replace('/', '\\');
        }

        // Get extension from file name (example: returns ".txt").
        public static String getExtension(String fileName, bool lowercase)
        {
            int last = fileName.LastIndexOf('.');
            if (last >= 0)
            {
                // Extract text after last "."
                // and ignore shorter names.
                if (lowercase)
                {
                    // Everything from the last dot onward, dot included: "Scene.Backup.PNG" gives
                    // ".png"; a name with no dot gives "".
                    return fileName.ToLower().Substring(last);
                }
                return fileName.Substring(last);
            }
            return "";
        }

        /// <summary>
        /// Same as the two-argument form but keeps the original case.
        /// </summary>
        public static String getExtension(String fileName)
        {
            int last = fileName.LastIndexOf('.');
            if (last >= 0)
            {
                // Extract text after last "."
                // and ignore shorter names.
                return fileName.Substring(last);
            }
            return "";
        }

        // Trims extension from file name.
        public static String removeExtension(String fileName)
        {
            int index;
            // Cuts at the last dot only, so "map.tar.gz" becomes "map.tar"; names with no dot come
            // back unchanged.
            index = fileName.LastIndexOf('.');
            if (index >= 0)
            {
                return fileName.Substring(0, index);
            }
            return fileName;
        }

        // Does the directory exist?
        public static bool directoryExists(String pathName)
        {
            if (pathName == null)
            {
                return false;
            }
            // Tokens are expanded before the check, so "[USER_DATA]\Saves" is tested at its real
            // location.
            return Directory.Exists(getFullPath(pathName, null, true));
        }

        // Determine if the path is a found or a file.
        public static bool isFolder(String filePath)
        {
            // A trailing separator counts as a folder without checking the disk; the path is not
            // passed through getFullPath, so tokens here are not expanded.
            if (filePath.EndsWith("\\") || filePath.EndsWith("/"))
            {
                return true;
            }
            FileAttributes fileAttributes;
            try
            {
                fileAttributes = File.GetAttributes(filePath);
            }
            catch
            {
                // Paths that do not exist or cannot be read count as not a folder.
                return false;
            }
            return fileAttributes.HasFlag(FileAttributes.Directory);
        }

        // Does the file exist?
        public static bool fileExists(String pathName, String fileName)
        {
            if (fileName == null)
            {
                return false;
            }
            // A null pathName lets fileName act as the whole path, as getFullPath allows.
            return File.Exists(getFullPath(pathName, fileName, true));
        }

        // Remove a file.
        public static bool fileDelete(String pathName,
                                     String fileName, bool moveToTrash)
        {
            if (fileName == null)
            {
                return false;
            }
            // Returns false when the file is already absent, so a second delete of the same path
            // reports failure.
            String thePath = getFullPath(pathName, fileName, true);
            if (!File.Exists(thePath))
            {
                return false;
            }
            try
            {
                if (moveToTrash)
                {
                    // Sends the file to the recycle bin through FileOperationAPIWrapper rather
                    // than deleting it outright.
                    FileOperationAPIWrapper.MoveToRecycleBin(thePath);
                }
                else
                {
                    File.Delete(thePath);
                }
            }
            catch
            {
                return false;
            }
            // Success is judged by the file being gone afterwards, not by the call returning.
            return !File.Exists(thePath);
        }

        // Rename a file.
        public static bool fileRename(String pathName,
                                      String fileName, String newName,
                                      bool replaceExistingFile)
        {
            if (fileName == null)
            {
                return false;
            }
            String thePath = getFullPath(pathName, fileName, true);
            // The new name is resolved against the same pathName, so this renames within one
            // folder; newName may still carry its own relative folders.
            String newPath = getFullPath(pathName, newName, true);
            if (!File.Exists(thePath))
            {
                return false;
            }
            // With replaceExistingFile set, the existing target is deleted before the move,
            // because File.Move will not overwrite.
            if (File.Exists(newPath))
            {
                if (!replaceExistingFile)
                {
                    return false;
                }
                File.Delete(newPath);
            }
            try
            {
                File.Move(thePath, newPath);
            }
            catch
            {
                return false;
            }
            // Success is judged by the new path existing after the move.
            return File.Exists(newPath);
        }

        /// <summary>
        /// Lists used by cullFileList: lowercase, each with a leading dot, and null-terminated,
        /// since the match loop stops at the first null.
        /// </summary>
        public static String[] kTypesIMG = new String[] {
            ".avif",".avifs",
            ".bmp",
            ".dds",
            ".dng",
            ".gif",
            ".heic", ".heics", ".heif", ".heifs",
            ".jfif", ".jpg", ".jpeg",
            ".mpo",
            ".png",
            ".ppm",
            ".svg",
            ".tga",
            ".tif", ".tiff",
            ".webp",
            ".exr",
            ".hdr",
            ".miff",
            ".pfm",
            ".3fr", // Hasselblad
            ".arw", // Sony
            ".cr2", ".cr3", ".crw", // Canon
            ".dcr", // Kodak
            ".erf", // Epson
            ".fff", // Imacon/Hasselblad raw
            ".iiq", // Phase One
            ".insp",// Imsi
            ".kdc", // Kodak
            ".mdc", // Minolta, Agfa
            ".mef", // Mamiya
            ".mos", // Various brands
            ".mrw", // Minolta
            ".nef", // Nikon
            ".orf", // Olympus
            ".pef", // Pentax
            ".raf", // Fuji
            ".raw", // Panasonic, Leica
            ".rw2", // Panasonic
            ".rwl", // Leica
            ".sr2", // Sony
            ".srf", // Sony
            ".srw", // Samsung
            null };
        /// <summary>
        /// Video extensions, selected by "&lt;VID&gt;" in directoryFiles.
        /// </summary>
        public static String[] kTypesVID = new String[] {
            ".avi",
            ".flv",
            ".mkv",
            ".mov", ".mp4",
            ".wmv",
            null };
        /// <summary>
        /// Audio extensions, selected by "&lt;SND&gt;".
        /// </summary>
        public static String[] kTypesSND = new String[] {
            ".flac",
            ".mp3",
            ".wav",
            ".wma",
            null };
        /// <summary>
        /// The image, video and audio lists joined into one, selected by "&lt;MED&gt;"; any change
        /// to the lists above must be repeated here.
        /// </summary>
        public static String[] kTypesMED = new String[] {
            ".avif",".avifs",
            ".bmp",
            ".dds",
            ".dng",
            ".gif",
            ".heic", ".heics", ".heif", ".heifs",
            ".jfif", ".jpg", ".jpeg",
            ".mpo",
            ".png",
            ".ppm",
            ".svg",
            ".tga",
            ".tif", ".tiff",
            ".webp",
            ".exr",
            ".hdr",
            ".miff",
            ".pfm",
            ".3fr", // Hasselblad
            ".arw", // Sony
            ".cr2", ".cr3", ".crw", // Canon
            ".dcr", // Kodak
            ".erf", // Epson
            ".fff", // Imacon/Hasselblad raw
            ".iiq", // Phase One
            ".insp",// Imsi
            ".kdc", // Kodak
            ".mdc", // Minolta, Agfa
            ".mef", // Mamiya
            ".mos", // Various brands
            ".mrw", // Minolta
            ".nef", // Nikon
            ".orf", // Olympus
            ".pef", // Pentax
            ".raf", // Fuji
            ".raw", // Panasonic, Leica
            ".rw2", // Panasonic
            ".rwl", // Leica
            ".sr2", // Sony
            ".srf", // Sony
            ".srw", // Samsung
            ".avi",
            ".flv",
            ".mkv",
            ".mov",".mp4",
            ".wmv",
            ".flac",
            ".mp3",
            ".wav",
            ".wma",
            null };

        // Get file names in a folder. Name extension may be specified.
        // Returns an array with no entries if the path is bad.
        public static String[] directoryFiles(String pathName,
                                   String fileNameExtension, bool trimExtensions)
        {
            // Null and empty paths give an empty array without touching the disk.
            if (pathName == null || pathName.Length == 0)
            {
                // Length==0 fails on some operating systems.
                return new String[0];
            }
            // Tokens are expanded and a separator is ensured, so "[APP_DATA]\maps" is listed as
            // "Source_Data\maps\".
            pathName = getFullPath(pathName, null, true);
            if (!pathName.EndsWith("\\") && !pathName.EndsWith("/"))
            {
                pathName += "\\";
            }
            String[] array;
            try
            {
                // A null extension lists every file. The tokens <IMG>, <VID>, <SND> and <MED>
                // filter through cullFileList, which also drops hidden files. Any other value is
                // used as a search pattern, with or without a leading dot.
                if (fileNameExtension == null)
                {
                    array = Directory.GetFiles(pathName);
                }
                else if (fileNameExtension.Equals("<IMG>"))
                {
                    array = cullFileList(Directory.GetFiles(pathName),
                                         kTypesIMG);
                }
                else if (fileNameExtension.Equals("<VID>"))
                {
                    array = cullFileList(Directory.GetFiles(pathName),
                                         kTypesVID);
                }
                else if (fileNameExtension.Equals("<SND>"))
                {
                    array = cullFileList(Directory.GetFiles(pathName),
                                         kTypesSND);
                }
                else if (fileNameExtension.Equals("<MED>"))
                {
                    array = cullFileList(Directory.GetFiles(pathName),
                                         kTypesMED);
                }
                else if (fileNameExtension.StartsWith("."))
                {
                    // ".png" and "png" both become the pattern "*.png".
                    array = Directory.GetFiles(pathName,
                                      "*" + fileNameExtension);
                }
                else
                {
                    array = Directory.GetFiles(pathName,
                                      "*." + fileNameExtension);
                }
            }
            catch
            {
                // A missing or unreadable folder gives an empty array rather than an exception.
                return new String[0];
            }
            if (array.Length == 0)
            {
                return array;
            }
            // Only names are returned, with or without the extension, so callers must join them
            // with their own path again.
            if (trimExtensions)
            {
                for (int index = 0; index < array.Length; index++)
                {
                    array[index] =
                        System.IO.Path.GetFileNameWithoutExtension(array[index]);
                }
            }
            else
            {
                for (int index = 0; index < array.Length; index++)
                {
                    array[index] =
                        System.IO.Path.GetFileName(array[index]);
                }
            }
            // Sorted after the folder part is removed, so the order follows names alone: "a2.png"
            // comes before "a10.png".
            Array.Sort(array, new AlphanumComparatorFast());
            return array;
        }

        // Get names of subfolders.
        // "pathName" examples: "C:\\" or "C:\\Temp".
        // Returns an array with no entries if the path does not exist
        // or if the folders in the path are not accessible.
        public static String[] directoryFolders(String pathName)
        {
            if (pathName == null || pathName.Length == 0)
            {
                // Length==0 fails on some operating systems.
                return new String[0];
            }
            // Same token expansion and trailing separator as directoryFiles.
            pathName = getFullPath(pathName, null, true);
            if (!pathName.EndsWith("\\") && !pathName.EndsWith("/"))
            {
                pathName += "\\";
            }
            String[] array;
            try
            {
                array = Directory.GetDirectories(pathName);
            }
            catch
            {
                return new String[0];
            }
            if (array.Length == 0)
            {
                return array;
            }
            // Remove directory names with hidden attribute.
            int listLen = array.Length;
            int index = 0;
            // Hidden folders are removed in place by shifting the rest left and shrinking listLen,
            // and index does not advance after a removal so the shifted entry is checked. Example:
            // [A, H, B] with H hidden becomes [A, B, null] with listLen 2.
            while (index < listLen)
            {
                DirectoryInfo directoryInfo =
                    new DirectoryInfo(array[index]);
                if ((directoryInfo.Attributes & FileAttributes.Hidden) != 0)
                {
                    listLen--;
                    for (int index2 = index; index2 < listLen; index2++)
                    {
                        array[index2] = array[index2 + 1];
                    }
                    array[listLen] = null;
                }
                else
                {
                    index++;
                }
            }
            // array2 keeps the full paths; when folders were removed, a new array sized to listLen
            // receives the names, otherwise the names overwrite the original array.
            String[] array2 = array;
            if (listLen < array2.Length)
            {
                array = new String[listLen];
            }
            for (int index2 = 0; index2 < listLen; index2++)
            {
                array[index2] =
                    System.IO.Path.GetFileName(array2[index2]);
            }
            // Returns bare folder names in natural order.
            Array.Sort(array, new AlphanumComparatorFast());
            return array;
        }

        // Get drive names.
        // Returns an array with no entries if names are somehow unavailable and
        // the system did not intervene.
        public static String[] getDriveNames(bool getLabelsAlso)
        {
            DriveInfo[] volumeName;
            try
            {
                volumeName = DriveInfo.GetDrives();
            }
            catch
            {
                return new String[0];
            }
            int notAvailable = 0;
            int volumeCount = volumeName.Length;
            // Layout: entries 0 to volumeCount-1 hold drive names, and with labels the second half
            // holds the label of drive i at i + volumeCount.
            String[] array =
                new String[volumeCount * (getLabelsAlso ? 2 : 1)];
            for (int index = 0; index < volumeCount; index++)
            {
                // Drives that are not ready, such as an empty card reader, get "" and are counted
                // for removal, and their label slot stays unset.
                if (volumeName[index].IsReady)
                {
                    try
                    {
                        array[index] = volumeName[index].Name;
                        // A root such as "C:\" becomes "C:".
                        if (array[index].EndsWith("\\"))
                        {
                            array[index] =
                               array[index].Substring(0, array[index].Length - 1);
                        }
                    }
                    catch
                    {
                        // An empty name marks the drive for removal in the compaction below.
                        array[index] = "";
                        notAvailable++; // Drive might not be available.
                    }
                    if (getLabelsAlso)
                    {
                        try
                        {
                            // A label that cannot be read becomes "", but the drive is kept.
                            array[index + volumeCount] =
                                volumeName[index].VolumeLabel;
                        }
                        catch
                        {
                            array[index + volumeCount] = "";
                        }
                    }
                }
                else
                {
                    array[index] = "";
                    notAvailable++;
                }
            }
            // With every drive usable, the first array is returned as it is.
            if (notAvailable == 0)
            {
                return array;
            }
            int index2 = 0;
            // Compacts to the usable drives, keeping the names-then-labels layout. Example: 3
            // drives with E not ready give [C:, D:, labelC, labelD], with volumeCount2 = 2.
            int volumeCount2 = volumeCount - notAvailable;
            String[] array2 = new String[volumeCount2 * (getLabelsAlso ? 2 : 1)];
            for (int index3 = 0; index3 < volumeCount; index3++)
            {
                if (array[index3].Length != 0)
                {
                    array2[index2] = array[index3];
                    if (getLabelsAlso)
                    {
                        array2[index2 + volumeCount2] = array[index3 + volumeCount];
                    }
                    index2++;
                }
            }
            return array2;
        }

        // Product Name given in .csproj.
        // .Net applications are saved in either of the following folders:
        // "C:\Users\{UserName}\AppData\Local\{CompanyName}\{ProductName}\{FileVersion}\"
        // "C:\Users\{UserName}\AppData\Roaming\{CompanyName}\{ProductName}\{FileVersion}\"
        // Where:
        // UserName, CompanyName, ProductName are properties of the application and FileVersion
        // is application's version, and strongly typed name of the application (24 chars).
        internal static String getProductName()
        {
            // Reads the version resource of the running executable; the name comes back as "" when
            // it cannot be read or is absent.
            String pathName = System.Reflection.Assembly.GetEntryAssembly().Location;
            FileVersionInfo fileInfo;
            try
            {
                fileInfo = FileVersionInfo.GetVersionInfo(pathName);
            }
            catch
            {
                // Path not found or an invalid filename.
                return "";
            }
            if (fileInfo.ProductName != null)
            {
                return fileInfo.ProductName;
            }
            return "";
        }

        // Company Name given in .csproj.
        internal static String getCompanyName()
        {
            // Same lookup as getProductName, for the company field.
            String pathName = System.Reflection.Assembly.GetEntryAssembly().Location;
            FileVersionInfo fileInfo;
            try
            {
                fileInfo = FileVersionInfo.GetVersionInfo(pathName);
            }
            catch
            {
                // Path not found or an invalid filename.
                return "";
            }
            if (fileInfo.CompanyName != null)
            {
                return fileInfo.CompanyName;
            }
            return "";
        }

        // Get the "LocalApplicationData" folder for this account.
        // For WINDOWS NAME should be "{UserName}\AppData\Local".
        internal static String getLocalFolder()
        {
            String theName;
            try
            {
                // An empty string stands for "not found" in every caller, so null and exceptions
                // are both turned into "".
                theName = Environment.GetFolderPath
                          (Environment.SpecialFolder.LocalApplicationData);
            }
            catch
            {
                return "";
            }
            if (theName != null)
            {
                return theName;
            }
            return "";
        }

        // Get the "LocalApplicationData" folder for this account.
        // For WINDOWS: "{UserName}\AppData\Local\{Company}".
        internal static String getLocalCompanyFolder()
        {
            String theName = getLocalFolder();
            if (theName.Length == 0)
            {
                return theName;
            }
            String coName = getCompanyName();
            // When the company name is empty, the empty result makes getLocalAppFolder and
            // loadDLLFromEmbeddedResource stop.
            if (coName.Length == 0)
            {
                return coName;
            }
            // Replace spaces with underscores in company name.
            coName = coName.Replace(' ', '_');
            return Path.Combine(theName, coName);
        }

        // Get the "LocalApplicationData" folder for this account.
        // For WINDOWS: "{UserName}\AppData\Local\{Company}\{Product}".
        internal static String getLocalAppFolder()
        {
            String theName = getLocalCompanyFolder();
            if (theName.Length == 0)
            {
                return theName;
            }
            String prodName = getProductName();
            // Spaces become underscores and apostrophes are removed, so "Dev's Tool" becomes
            // "Devs_Tool".
            prodName = prodName.Replace(' ', '_');
            prodName = prodName.Replace("'", "");
            // Replace spaces in product name with underscores.
            return Path.Combine(theName, prodName);
        }

        // Return the embedded resource as a stream.
        // Will only work for file names in appData.
        // Automatically removes <appName>\Source_Data\
        // and replaces it with ".", then replaces "\"
        // with "." to form a file name for the resource.
        // Returns null if not available.
        internal static Stream getEmbeddedResource(String pathName,
                                                   String fileName)
        {
            // Returns null unless classInit turned on embedded resources.
            if (embeddedResources)
            {
                String fullPath = getFullPath(pathName, fileName, true);
                // Only paths under pathActualAppData, usually ones written with [APP_DATA]\, can
                // map to a resource.
                if (fullPath.StartsWith(pathActualAppData))
                {
                    // The remaining relative path becomes dotted resource form:
                    // "Source_Data\shaders\basic.fx" gives "shaders.basic.fx".
                    String rName = fullPath.Substring(pathActualAppData.Length,
                                         fullPath.Length-pathActualAppData.Length);
                    rName = rName.Replace('\\', '.');
                    // The first manifest name ending with that suffix wins, so two resources
                    // sharing a tail resolve to whichever is listed first.
                    rName = Array.Find(resourceNames, element =>
                                 element.EndsWith(rName));
                    if (rName != null && rName.Length > 0)
                    {
                        // The caller owns the returned stream and must dispose it.
                        return appAssembly.GetManifestResourceStream(rName);
                    }
                }
            }
            return null;
        }

        // Load DLL from embedded resource. This method will create a whole
        // folder structure to extract the DLL. The folder sub-structure
        // should be passed as folderName (for example "src/x64").

        internal static bool loadDLLFromEmbeddedResource(String nameOfDLL,
                                                         String folderName)
        {
            if (!embeddedResources)
            {
                return false;
            }
            // The DLL is extracted to Local\{Company}\{Product}\folderName; an empty company or
            // product name stops the load here.
            String pathName = getLocalAppFolder();
            if (pathName.Length == 0)
            {
                // Failed to create folder in User Data.
                return false;
            }
            if (folderName != null && folderName.Length > 0)
            {
                pathName = Path.Combine(pathName, folderName);
            }
            String filePath = Path.Combine(pathName, nameOfDLL);
            // With replace false, an already extracted DLL is reused and the resource is not
            // written again.
            if (!createFileFromResource(nameOfDLL, filePath, false))
            {
                return false;
            }
            // If we were sucessful in creating the file, a handle to the
            // native DLL will be returned.
            IntPtr ptr;
            try
            {
                // A failed P/Invoke, such as a missing kernel32 on Unix, is treated as a zero
                // handle. The handle is not stored, so the library stays loaded for the life of
                // the process.
                ptr = LoadLibrary(filePath);
            }
            catch
            {
                ptr = IntPtr.Zero;
            }
            return ptr != IntPtr.Zero;
        }

        internal static bool createFileFromResource(String resourceName,
                                      String fileName, bool replace)
        {
            // Just in case the path is not there yet.
            String dirPath = System.IO.Path.GetDirectoryName(fileName);
            // Creates the whole folder chain for the target file first; a failure here returns
            // false before the resource is looked up.
            if (!Directory.Exists(dirPath))
            {
                try
                {
                    Directory.CreateDirectory(dirPath);
                }
                catch
                {
                    return false;
                }
            }
            // An existing file counts as success when replace is false, even if no matching
            // resource exists.
            if (!replace && File.Exists(fileName))
            {
                // File exists, but we are not supposed to replace it.
                return true;
            }
            // Falls back to the entry assembly and its resource list when classInit has not cached
            // them, so this also works with embedded resources off.
            Assembly theAssembly = appAssembly;
            if (theAssembly == null)
            {
                theAssembly = System.Reflection.Assembly.GetEntryAssembly();
            }
            String[] names = resourceNames;
            if (names == null)
            {
                names = theAssembly.GetManifestResourceNames();
            }
            // Matches by suffix, so a bare DLL name finds the fully qualified manifest name that
            // ends with it.
            resourceName = Array.Find(names, element =>
                                   element.EndsWith(resourceName));

            if (resourceName == null || resourceName.Length == 0)
            {
                return false;
            }
            Stream resourceStream;
            try
            {
                resourceStream = theAssembly.GetManifestResourceStream(resourceName);
            }
            catch
            {
                resourceStream = null;
            }
            if (resourceStream == null)
            {
                return false;
            }
            byte[] byteArray;
            FileStream newFile;
            try
            {
                // The whole resource is read into memory in one buffer sized from the stream
                // length.
                int numBytes = (int)resourceStream.Length;
                byteArray = new byte[numBytes];
                resourceStream.Read(byteArray, 0, numBytes);
            }
            catch
            {
                byteArray = null;
            }
            // The resource stream is closed whether or not the read succeeded.
            resourceStream.Close();
            if (byteArray == null)
            {
                return false;
            }
            try
            {
                // FileMode.Create truncates any existing file, which is how replace = true
                // overwrites.
                newFile = new FileStream(fileName, FileMode.Create);
                newFile.Write(byteArray, 0, byteArray.Length);
                newFile.Close();
            }
            catch
            {
                newFile = null;
            }
            if (newFile == null)
            {
                return false;
            }
            return true;
        }

        // Ask the user to identify an image using an Open File dialog window.
        // Returns an empty name if nothing happened.
        internal static String queryOpenImage(String title,
                                              String pathName,
                                              String fileName,
                                              bool animating,
                                              bool includeMagicImage)
        {
            // WinForms file dialogs need an STA thread, so this must be called from the UI thread
            // or another STA thread.
            OpenFileDialog openFile = new OpenFileDialog();
            openFile.Title = title;
            if (includeMagicImage)
            {
                openFile.Filter = "AVIF|*.avif" +
                                "|BMP|*.bmp" +
                                "|DDS|*.dds" +
                                "|DNG|*.dng" +
                                "|JPEG|*.jpg;*.jpeg" +
                                "|GIF|*.gif" +
                                "|PNG|*.png" +
                                "|Targa|*.tga" +
                                "|TIFF|*.tif;*.tiff" +
                                "|WebP|*.webp" +
                                "|All|*.avif;*.bmp;*.dds;*.jpg;*.jpeg;*.gif;*.png;*.tga;*.tif;*.tiff;*.webp";
            }
            else
            {
                openFile.Filter = "BMP|*.bmp" +
                                  "|DDS|*.dds" +
                                  "|JPEG|*.jpg;*.jpeg" +
                                  "|GIF|*.gif" +
                                  "|PNG|*.png" +
                                  "|Targa|*.tga" +
                                  "|All|*.bmp;*.dds;*.jpg;*.jpeg;*.gif;*.png;*.tga";
            }
            // For animation, the AVIF and PNG patterns also accept .avifs and .apng, in both their
            // own entries and the All entry.
            if (animating)
            {
                openFile.Filter =
                       openFile.Filter.Replace("*.avif", "*.avif;*.avifs");
                openFile.Filter =
                       openFile.Filter.Replace("*.png", "*.png;*.apng");
            }
            // FilterIndex is 1-based and selects the All entry: 11th of 11 entries with the
            // AVIF/DNG/TIFF/WebP set, 7th of 7 without.
            openFile.FilterIndex = includeMagicImage?11:7;
            if (fileName != null && fileName.Length > 0)
            {
                openFile.FileName = fileName;
            }
            if (pathName != null && pathName.Length > 0)
            {
                // InitialDirectory is given backslashes and no trailing separator.
                openFile.InitialDirectory = pathName.Replace('/', '\\');
                if (openFile.InitialDirectory.EndsWith("\\"))
                {
                    openFile.InitialDirectory =
                        openFile.InitialDirectory.Substring(0,
                        openFile.InitialDirectory.Length - 1);
                }
            }
            // Cancel or close returns "", which callers treat as no choice.
            if (openFile.ShowDialog() != DialogResult.OK)
            {
                return "";
            }
            return openFile.FileName;
        }

        // Ask the user to identify an image using a Save File dialog window.
        // Returns an empty name if nothing happened.
        internal static String querySaveImage(String title,
                                              String pathName,
                                              String fileName,
                                              bool animating,
                                              bool overwritePrompt)
        {
            // fileName must not be null, because its extension and stem are taken below.
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.Title = title;
            saveFile.OverwritePrompt = overwritePrompt;
            saveFile.Filter = "AVIF|*.avif" +
                              "|BMP|*.bmp" +
                              "|DDS|*.dds" +
                              "|JPEG|*.jpg;*.jpeg" +
                              "|GIF|*.gif" +
                              "|PNG|*.png" +
                              "|Targa|*.tga" +
                              "|TIFF|*.tif;*.tiff" +
                              "|WebP|*.webp";
            if (animating)
            {
                saveFile.Filter =
                       saveFile.Filter.Replace("*.avif", "*.avif;*.avifs");
                saveFile.Filter =
                       saveFile.Filter.Replace("*.png", "*.png;*.apng");
            }
            // Defaults to the 6th entry (PNG) when the file's extension is not found in the
            // filter.
            saveFile.FilterIndex = 6;
            // fileExt keeps its dot, so it matches a "*.ext" pattern inside the filter string.
            String fileExt = getExtension(fileName).ToLower();
            int index = saveFile.Filter.IndexOf(fileExt);
            if (index >= 0 && fileExt.Length > 0)
            {
                int fIndex = 0;
                // Find the Filter by counting "|".
                for (int ind = 0; ind < index; ind++)
                {
                    if (saveFile.Filter[ind] == '|')
                    {
                        // 2 '|' chars per Filter entry.
                        fIndex++;
                    }
                }
                // Each entry adds two '|' characters, so the count before the match maps to an
                // entry. Example: ".png" is preceded by 11 '|' characters; 11 / 2 + 1 = 6, the PNG
                // entry. The first match wins, so ".tif" selects TIFF.
                saveFile.FilterIndex = fIndex / 2 + 1;
            }
            // The dialog starts with the stem alone, since the chosen filter supplies the
            // extension.
            saveFile.FileName = fileName.Substring(0,
                                 fileName.Length - fileExt.Length);
            if (pathName != null && pathName.Length > 0)
            {
                saveFile.InitialDirectory = pathName.Replace('/', '\\');
                if (saveFile.InitialDirectory.EndsWith("\\"))
                {
                    saveFile.InitialDirectory =
                        saveFile.InitialDirectory.Substring(0,
                        saveFile.InitialDirectory.Length - 1);
                }
            }
            if (saveFile.ShowDialog() != DialogResult.OK)
            {
                return "";
            }
            // Reading FileName can throw, for example NotSupportedException on an over-long or
            // malformed path; the user sees a message box and gets "".
            try
            {
                fileName = saveFile.FileName;
            }
            catch (NotSupportedException ex)
            {
                MessageBox.Show(ex.Message +
                                " The file path might be too long.");
                return "";
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return "";
            }
            return fileName;
        }

        /// <summary>
        /// Progress of a background load: none before any load, loading while running, then done or
        /// failed.
        /// </summary>
        public enum fileState
        {
            none = 0,
            loading,
            done,
            failed
        };

        /// <summary>
        /// Filled by the text loaders and the binary loader; null means nothing loaded or the load
        /// failed.
        /// </summary>
        public String fileText;
        public byte[] fileBytes;
        public int fileNumBytes;

        /// <summary>
        /// Drops the loaded buffers so they can be collected; currentState and the file's path stay
        /// as they are.
        /// </summary>
        public void dispose()
        {
            fileText = null;
            fileBytes = null;
            fileNumBytes = 0;
        }

        /// <summary>
        /// Resolves this instance's tokens and path before checking the disk.
        /// </summary>
        public bool exists()
        {
            if (fileName == null)
            {
                return false;
            }
            return File.Exists(getFullPath(pathName, fileName, true));
        }

        // Remove a file.
        public bool delete(bool moveToTrash)
        {
            if (fileName == null)
            {
                return false;
            }
            // Same steps as the static fileDelete, for this instance's file.
            String thePath = getFullPath(pathName, fileName, true);
            if (!File.Exists(thePath))
            {
                return false;
            }
            try
            {
                if (moveToTrash)
                {
                    FileOperationAPIWrapper.MoveToRecycleBin(thePath);
                }
                else
                {
                    File.Delete(thePath);
                }
            }
            catch
            {
                return false;
            }
            return !File.Exists(thePath);
        }

        // Create a text file with the data in theText. (For log files.)
        public bool createTextFile(MyFile theText)
        {
            // Writes the text of theText to this instance's path, so one MyFile can hold the
            // content while another names the target.
            if (theText.fileText == null)
            {
                return false;
            }
            // A local variable shadows the field here; the resolved path includes fileName.
            String pathName = getFullPath(this.pathName, fileName, true);
            StreamWriter writer;
            try
            {
                // File.CreateText truncates an existing file and writes UTF-8 without a byte-order
                // mark.
                writer = File.CreateText(pathName);
            }
            catch
            {
                writer = null;
            }
            if (writer == null)
            {
                return false;
            }
            writer.Write(theText.fileText);
            writer.Close();
            writer.Dispose();
            writer = null;
            return true;
        }

        public bool createTextFile()
        {
            return createTextFile(this);
        }

        // Returns the encoding associated by known BOMs:
        // 0 = UTF8; 1 = UTF16LE; 2 = UTF16BE.
        // Else returns -1.
        public int getEncodingFromBOM(int byte1, int byte2, int byte3)
        {
            // Recognises FF FE as UTF-16LE, FE FF as UTF-16BE and EF BB BF as UTF-8; byte3 is
            // ignored for the two UTF-16 marks.
            if (byte1 == 255 && byte2 == 254)
            {
                return 1; // Unicode - UTF16LE
            }
            if (byte1 == 254 && byte2 == 255)
            {
                return 2; // BigEndianUnicode - UTF16BE
            }
            if (byte1 == 239 && byte2 == 187 && byte3 == 191)
            {
                return 0; // UTF8
            }
            return -1;
        }

        /// <summary>
        /// Sets fileText to the file's text, or to null when reading fails. The text comes from the
        /// embedded resource when one matches, and from disk otherwise.
        /// </summary>
        public void loadTextFromFile(bool forceUTF8)
        {
            if (fileName == null)
            {
                return;
            }
            String pathName = getFullPath(this.pathName, fileName, true);
            // XML files are always read as UTF-8, whatever the caller asked for.
            if (!forceUTF8)
            {
                forceUTF8 = pathName.ToLower().EndsWith(".xml");
            }
            // An embedded resource is tried first; when no resource name matches, reading falls
            // through to disk at the same resolved path.
            if (embeddedResources && pathName.StartsWith(pathActualAppData))
            {
                String rName = pathName.Substring(pathActualAppData.Length,
                                     pathName.Length - pathActualAppData.Length);
                rName = rName.Replace('\\', '.');
                rName = Array.Find(resourceNames, element =>
                                     element.EndsWith(rName));
                if (rName != null && rName.Length > 0)
                {
                    // The using block disposes the resource stream after the reader has read it to
                    // the end.
                    using (Stream resourceStream =
                    appAssembly.GetManifestResourceStream(rName))
                    {
                        StreamReader reader;
                        if (forceUTF8)
                        {
                            // UTF8 is our only legal format
                            // at this point, so don't look for BOMs.
                            reader = new StreamReader(resourceStream, System.Text.Encoding.UTF8);
                        }
                        else
                        {
                            // true asks StreamReader to detect the encoding from a byte-order
                            // mark, falling back to UTF-8.
                            reader = new StreamReader(resourceStream, true);
                        }
                        fileText = reader.ReadToEnd();
                        reader.Dispose();
                    }
                    return;
                }
            }
            try
            {
                if (forceUTF8)
                {
                    // UTF8 is our only legal format at this point, so don't look for BOMs.
                    fileText = File.ReadAllText(pathName, System.Text.Encoding.UTF8);
                }
                else
                {
                    // File.ReadAllText detects byte-order marks and otherwise assumes UTF-8.
                    fileText = File.ReadAllText(pathName);
                }
            }
            catch
            {
                // Any read error, such as a missing file or denied access, leaves fileText null,
                // which taskLoadText reports as failed.
                fileText = null;
            }
        }

        public void loadTextFromFile()
        {
            loadTextFromFile(false);
        }

        /// <summary>
        /// Hand-off from the begin/newTask methods to the worker method; each instance holds one
        /// pair, so only one load per instance may be in flight.
        /// </summary>
        System.Action taskPostProcess = null;
        bool taskForceUTF8 = false;

        /// <summary>
        /// Worker body for the text loaders: it loads, passes the stored callback to
        /// MyTask.invokeTask and clears it, then sets the final state. The callback is handed over
        /// before currentState leaves loading.
        /// </summary>
        private void taskLoadText()
        {
            loadTextFromFile(taskForceUTF8);
            if (taskPostProcess != null) {
                MyTask.invokeTask(taskPostProcess);
                taskPostProcess = null;
            }
            // Empty text still counts as done; only a null fileText marks the load as failed.
            if (fileText == null) {
                currentState = fileState.failed;
                return;
            }
            currentState = fileState.done;
        }

        /// <summary>
        /// A null fileName fails at once on the calling thread: the callback is passed to
        /// MyTask.invokeTask and the state ends as failed, without any task being started.
        /// </summary>
        public void beginLoadingText(System.Action postProcess, bool forceUTF8)
        {
            currentState = fileState.loading;
            if (fileName == null) {
                if (postProcess != null) {
                    MyTask.invokeTask(postProcess);
                }
                currentState = MyFile.fileState.failed;
                return;
            }
            // Both fields must be set before the task starts, because taskLoadText reads them on
            // the other thread.
            this.taskPostProcess = postProcess;
            this.taskForceUTF8 = forceUTF8;
            MyTask.beginTaskInNewThread(taskLoadText);
        }

        /// <summary>
        /// Same as beginLoadingText but returns the MyTask so the caller can hold on to it; returns
        /// null when fileName is null.
        /// </summary>
        public MyTask newTaskLoadingText(System.Action postProcess, bool forceUTF8)
        {
            currentState = fileState.loading;
            if (fileName == null) {
                if (postProcess != null) {
                    MyTask.invokeTask(postProcess);
                }
                currentState = MyFile.fileState.failed;
                return null;
            }
            this.taskPostProcess = postProcess;
            this.taskForceUTF8 = forceUTF8;
            return MyTask.newTaskInNewThread(taskLoadText);
        }

        /// <summary>
        /// True both when nothing was loaded or the load failed (null) and when the file was empty.
        /// </summary>
        public bool textIsEmpty()
        {
            return fileText == null || fileText.Length == 0;
        }

        /// <summary>
        /// On success fileBytes and fileNumBytes are set together; on failure fileBytes becomes
        /// null and fileNumBytes keeps its previous value.
        /// </summary>
        public void loadBinaryFromFile()
        {
            if (fileName != null)
            {
                try
                {
                    fileBytes =
                        File.ReadAllBytes(getFullPath(pathName, fileName, true));
                    if (fileBytes != null)
                    {
                        fileNumBytes = fileBytes.Length;
                    }
                }
                catch
                {
                    fileBytes = null;
                }
            }
            else
            {
                fileBytes = null;
            }
        }

        /// <summary>
        /// Binary counterpart of taskLoadText: the stored callback is handed over before the state
        /// becomes failed (null bytes) or done.
        /// </summary>
        private void taskLoadBinary()
        {
            loadBinaryFromFile();
            if (taskPostProcess != null) {
                MyTask.invokeTask(taskPostProcess);
                taskPostProcess = null;
            }
            if (fileBytes == null) {
                currentState = fileState.failed;
                return;
            }
            currentState = fileState.done;
        }

        /// <summary>
        /// Uses the shared taskPostProcess field but leaves taskForceUTF8 alone, since the binary
        /// load has no encoding.
        /// </summary>
        public void beginLoadingBinary(System.Action postProcess)
        {
            currentState = fileState.loading;
            if (fileName == null) {
                if (postProcess != null) {
                    MyTask.invokeTask(postProcess);
                }
                currentState = MyFile.fileState.failed;
                return;
            }
            this.taskPostProcess = postProcess;
            MyTask.beginTaskInNewThread(taskLoadBinary);
        }

        /// <summary>
        /// Returns the MyTask running taskLoadBinary, or null after failing at once when fileName
        /// is null.
        /// </summary>
        public MyTask newTaskLoadingBinary(System.Action postProcess)
        {
            currentState = fileState.loading;
            if (fileName == null) {
                if (postProcess != null) {
                    MyTask.invokeTask(postProcess);
                }
                currentState = MyFile.fileState.failed;
                return null;
            }
            this.taskPostProcess = postProcess;
            return MyTask.newTaskInNewThread(taskLoadBinary);
        }
    }
}
