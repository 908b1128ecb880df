// Replacement of FileOperationAPIWrapper, the Windows shell (SHFileOperation) recycle-bin
// wrapper that MyFile calls. It moves the file into the freedesktop.org trash of the user:
// $XDG_DATA_HOME/Trash (default ~/.local/share/Trash), the file under files/ and its
// info/<name>.trashinfo with Path= and DeletionDate=.
using System;
using System.IO;

public static class FileOperationAPIWrapper
{
    public static bool MoveToRecycleBin(string path)
    {
        string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        if (string.IsNullOrEmpty(dataHome))
            dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
        string files = Path.Combine(dataHome, "Trash", "files");
        string info = Path.Combine(dataHome, "Trash", "info");
        Directory.CreateDirectory(files);
        Directory.CreateDirectory(info);

        string fullPath = Path.GetFullPath(path);
        string name = Path.GetFileName(fullPath);
        string infoPath;
        // The .trashinfo is created exclusively, so a name already in the trash gets a number.
        for (int n = 1; ; n++)
        {
            infoPath = Path.Combine(info, name + ".trashinfo");
            if (!File.Exists(infoPath) && !File.Exists(Path.Combine(files, name)))
            {
                try
                {
                    using (StreamWriter w = new StreamWriter(new FileStream(infoPath, FileMode.CreateNew)))
                        w.Write("[Trash Info]\nPath=" + string.Join("/", Array.ConvertAll(fullPath.Split('/'), Uri.EscapeDataString)) + "\nDeletionDate=" + DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "\n");
                    break;
                }
                catch (IOException) when (File.Exists(infoPath)) { }
            }
            name = Path.GetFileNameWithoutExtension(fullPath) + "." + n + Path.GetExtension(fullPath);
        }
        try
        {
            File.Move(fullPath, Path.Combine(files, name));
        }
        catch
        {
            File.Delete(infoPath);
            throw;
        }
        return true;
    }
}
