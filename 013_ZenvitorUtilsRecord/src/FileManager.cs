using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace Zenvitor.Utils.Record
{
    public static class FileManager
    {
        /// <summary>
        /// Moves the file into the user's trash (the freedesktop.org trash folder,
        /// $XDG_DATA_HOME/Trash), with the .trashinfo entry that lets it be restored.
        /// </summary>
        public static void RemoveFileToRecycleBin(string path)
        {
            string fullPath = Path.GetFullPath(path);
            string dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(dataHome))
            {
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ".local", "share");
            }
            string filesDir = Path.Combine(dataHome, "Trash", "files");
            string infoDir = Path.Combine(dataHome, "Trash", "info");
            Directory.CreateDirectory(filesDir);
            Directory.CreateDirectory(infoDir);

            // A name already in the trash gets a number: clip.mp4, clip.2.mp4, clip.3.mp4 ...
            string name = Path.GetFileName(fullPath);
            string trashName = name;
            for (int i = 2; File.Exists(Path.Combine(filesDir, trashName)) || File.Exists(Path.Combine(infoDir, trashName + ".trashinfo")); i++)
            {
                trashName = string.Format("{0}.{1}{2}", Path.GetFileNameWithoutExtension(name), i, Path.GetExtension(name));
            }

            File.WriteAllText(Path.Combine(infoDir, trashName + ".trashinfo"), string.Format(
                "[Trash Info]\nPath={0}\nDeletionDate={1}\n",
                Uri.EscapeUriString(fullPath),
                DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture)));
            File.Move(fullPath, Path.Combine(filesDir, trashName));
        }

        /// <summary>
        /// Opens the file or address with the program the desktop associates with it.
        /// </summary>
        public static void OpenLocalUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
