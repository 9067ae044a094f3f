// Stand-in for the upload service of recorded files (to a video site or an FTP server), which
// can't be reached here. Nothing starts an upload; a recorded file only listens to an uploader's
// progress.
using System;

namespace Zenvitor.Net.Upload
{
    public enum UploadStatus
    {
        Uploading,
        Finished,
        Failed,
    }

    public class UploadProgress : EventArgs
    {
        public UploadStatus Status { get; set; }
    }

    public class Uploader
    {
        public event EventHandler<UploadProgress> UploadProgressChanged;
    }
}
