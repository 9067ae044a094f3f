/*
 * Persists and manages the list of recorded files. The list is read from and written to XML
 * through RecordIO, files are sent to the recycle bin, and files are opened with the shell
 * handler. Each operation logs failures instead of throwing, so callers get an empty list or a
 * silent no-op on error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using log4net;
using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    public static class VidoeFileMgr
    {
        private static ILog log = LogManager.GetLogger(typeof(VidoeFileMgr));

        public static List<RecordAVFile> LoadFileInfo()
        {
            List<RecordAVFile> fileList = new List<RecordAVFile>();

            try
            {
                bool updated;
                // When the reader reports that it changed the list while loading, the list is
                // saved straight back so the stored XML matches what is returned.
                RecordIO.ReadFileListFormXml(ref fileList, out updated);
                if (updated)
                {
                    SaveFileInfo(fileList);
                }
            }
            catch (Exception e)
            {
                log.ErrorFormat("Failed to read video file from file, {0}.", e.Message);
                // On any read failure, partially loaded entries are discarded and an empty list is
                // returned.
                fileList.Clear();
            }

            return fileList;
        }

        public static void SaveFileInfo(List<RecordAVFile> fileList)
        {
            try
            {
                RecordIO.SaveFileListToXml(fileList);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Failed to save file list, {0}.", e.Message);
            }
        }

        public static void DeleteFiles(List<string> filePaths)
        {
            // A null or empty list does nothing. Paths that no longer exist are skipped silently,
            // and a failure on one file is logged without stopping the rest.
            if (filePaths == null || filePaths.Count == 0)
            {
                return;
            }

            foreach (string path in filePaths)
            {
                if (File.Exists(path))
                {
                    try
                    {
                        FileManager.RemoveFileToRecycleBin(path);
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("Failed to delete file, {0}, {1}.", path, e.Message);
                    }
                }
            }
        }

        public static void PlayFile(RecordAVFile file)
        {
            // A null file is ignored. Otherwise the path is opened through
            // FileManager.OpenLocalUrl, and any exception is logged.
            if (file == null)
            {
                return;
            }
            try
            {
                FileManager.OpenLocalUrl(file.FullPath);
            }
            catch (Exception e)
            {
                log.ErrorFormat("Failed to play file, {0}, {1}.", file.FullPath, e.Message);
            }
        }
    }
}
