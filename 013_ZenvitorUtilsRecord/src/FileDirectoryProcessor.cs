using System;
using System.IO;
using System.Windows.Forms;

namespace Zenvitor.Utils.Record
{
    /// <summary>
    /// Default folders of the recorder and the parts of a file path.
    /// </summary>
    public static class FileDirectoryProcessor
    {
        /// <summary>
        /// Folder of the recorded parts until they are joined: "Record" under the product's
        /// folder in the user's temp folder.
        /// </summary>
        public static string DefaultTempDirectory
        {
            get { return Path.Combine(Path.GetTempPath(), Application.ProductName, "Record"); }
        }

        /// <summary>
        /// The user's videos folder, or the documents folder where there is none.
        /// </summary>
        public static string DefaultOutputDirectory
        {
            get
            {
                string videos = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
                return string.IsNullOrEmpty(videos) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : videos;
            }
        }

        /// <summary>
        /// "dir/clip.mp4" gives "clip" and "mp4" (no dot); a name without extension gives "".
        /// </summary>
        public static void GetFileTitleAndExt(string path, out string title, out string ext)
        {
            string name = Path.GetFileName(path ?? "");
            title = Path.GetFileNameWithoutExtension(name);
            ext = Path.GetExtension(name).TrimStart('.');
        }

        /// <summary>
        /// "dir/clip.mp4" gives "dir" and "clip.mp4".
        /// </summary>
        public static void GetFileDirAndName(string path, out string dir, out string name)
        {
            dir = Path.GetDirectoryName(path ?? "") ?? "";
            name = Path.GetFileName(path ?? "");
        }

        /// <summary>
        /// Whether the drive (root) of the path exists; the folder itself is not checked.
        /// </summary>
        public static bool DriveOfPathExist(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            try
            {
                string root = Path.GetPathRoot(path);
                return !string.IsNullOrEmpty(root) && Directory.Exists(root);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
