/*
 * Describes one recorded file: its full path, plus directory, file name, title and extension
 * derived from that path, along with display strings for size and duration, upload links and an
 * optional active Uploader. Setting FullPath re-derives all name parts. Rename changes only these
 * in-memory values. The Uploader setter manages the progress-event subscription, and the object
 * releases its uploader once an upload finishes or fails.
 */
using System.IO;

using log4net;

using Zenvitor.Net.Upload;
using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    public class RecordAVFile
    {
        private string directory = "";
        private string fileName = "";
        private string fileTile = "";
        private string fileExt = "";
        /// <summary>
        /// Holds the current Uploader; cleared automatically by OnUploadProgressChanged when the
        /// upload ends.
        /// </summary>
        private Uploader uploader = null;
        private string fullPath = "";

        public string Size { get; set; }

        public string Duration { get; set; }

        public string Directory
        {
            get { return directory; }
        }

        public string FileName
        {
            get { return fileName; }
        }

        public string FileTitle
        {
            get { return fileTile; }
        }

        public string FileExt
        {
            get { return fileExt; }
        }

        public bool CanOperate { get; set; }

        public string FullPath
        {
            get { return fullPath; }

            set
            {
                // Parts are re-derived only when the path changes. For the parameterless
                // constructor the path stays "", so SetDirAndName never runs and every part keeps
                // its "" initial value.
                if (fullPath != value)
                {
                    fullPath = value;
                    SetDirAndName();
                }
            }
        }

        public Uploader Uploader
        {
            get { return uploader; }

            set
            {
                if (uploader != value)
                {
                    // The handler is detached from the previous uploader before swapping, so an
                    // abandoned uploader no longer calls back into this object.
                    if (uploader != null)
                    {
                        uploader.UploadProgressChanged -= OnUploadProgressChanged;
                    }

                    uploader = value;
                    if (uploader != null)
                    {
                        uploader.UploadProgressChanged += OnUploadProgressChanged;
                    }

                }
            }
        }

        public bool Exists
        {
            get { return File.Exists(FullPath); }
        }

        public string YoutubeUrl { get; set; }

        public string FtpUrl { get; set; }

        public RecordAVFile()
            : this("", "", "")
        {
        }

        public RecordAVFile(string path)
            : this(path, "", "")
        {
        }

        public RecordAVFile(string path, string size, string duration)
        {
            FullPath = path;
            Size = size;
            Duration = duration;
            // Every new instance starts non-operable; callers must set CanOperate explicitly.
            CanOperate = false;
        }

        /// <summary>
        /// Updates fields directly instead of going through the FullPath setter, so the directory
        /// is kept and only name, title and extension change. For example, directory "C:\v" with
        /// "b.mp4" gives "C:\v\b.mp4". No file on disk is renamed here.
        /// </summary>
        public void Rename(string newFileName)
        {
            string oldFileName = FullPath;
            try
            {
                fileName = newFileName;

                fullPath = Path.Combine(Directory, fileName);
                FileDirectoryProcessor.GetFileTitleAndExt(FileName, out fileTile, out fileExt);
            }
            catch
            {
                // Restores through the setter, which re-derives directory and name parts from the
                // old path.
                FullPath = oldFileName;
            }
        }

        /// <summary>
        /// Determine directory and filename by fullPath
        /// </summary>
        private void SetDirAndName()
        {
            FileDirectoryProcessor.GetFileDirAndName(FullPath, out directory, out fileName);
            FileDirectoryProcessor.GetFileTitleAndExt(FileName, out fileTile, out fileExt);
        }

        private void OnUploadProgressChanged(object sender, UploadProgress e)
        {
            // On Finished or Failed the subscription is removed and uploader is nulled, so the
            // Uploader property then reads null.
            if (e.Status == UploadStatus.Finished || e.Status == UploadStatus.Failed)
            {
                if (uploader != null)
                {
                    uploader.UploadProgressChanged -= OnUploadProgressChanged;
                    uploader = null;
                }
            }
        }
    }
}
