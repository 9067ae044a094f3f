using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using log4net;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// The list of recorded files, kept in RecordFiles.xml beside the recorder's Config.ini, and
    /// renaming a recorded file.
    /// </summary>
    public static class RecordIO
    {
        private static ILog log = LogManager.GetLogger(typeof(RecordIO));

        public static string FileListPath
        {
            get { return Path.Combine(Path.GetDirectoryName(RecorderConfig.FileConfig), "RecordFiles.xml"); }
        }

        /// <summary>
        /// Adds the saved entries to fileList. An entry whose file is gone is left out, and
        /// updated then tells that the saved list should be written again.
        /// </summary>
        public static void ReadFileListFormXml(ref List<RecordAVFile> fileList, out bool updated)
        {
            updated = false;
            if (!File.Exists(FileListPath))
            {
                return;
            }

            foreach (XElement element in XDocument.Load(FileListPath).Root.Elements("File"))
            {
                var file = new RecordAVFile((string)element.Attribute("Path") ?? "", (string)element.Attribute("Size") ?? "", (string)element.Attribute("Duration") ?? "");
                if (!file.Exists)
                {
                    log.InfoFormat("Recorded file is gone, dropped from the list: {0}.", file.FullPath);
                    updated = true;
                    continue;
                }
                file.CanOperate = true;
                fileList.Add(file);
            }
        }

        /// <summary>
        /// Writes the finished entries; one still being processed has no file yet to list.
        /// </summary>
        public static void SaveFileListToXml(List<RecordAVFile> fileList)
        {
            var document = new XDocument(new XElement("RecordFiles",
                fileList.Where(file => file != null && file.CanOperate).Select(file => new XElement("File",
                    new XAttribute("Path", file.FullPath ?? ""),
                    new XAttribute("Size", file.Size ?? ""),
                    new XAttribute("Duration", file.Duration ?? "")))));
            Directory.CreateDirectory(Path.GetDirectoryName(FileListPath));
            document.Save(FileListPath);
        }

        /// <summary>
        /// Renames the file on disk and in the entry. False when it failed; dumpFileExist tells
        /// that another file has the new name already.
        /// </summary>
        public static bool RenameFile(RecordAVFile file, string newFileName, ref bool dumpFileExist)
        {
            string newPath = Path.Combine(file.Directory, newFileName);
            if (string.Equals(newPath, file.FullPath))
            {
                return false;
            }
            if (File.Exists(newPath))
            {
                dumpFileExist = true;
                return false;
            }

            try
            {
                File.Move(file.FullPath, newPath);
                file.Rename(newFileName);
                return true;
            }
            catch (Exception e)
            {
                log.ErrorFormat("Failed to rename {0} to {1}, {2}.", file.FullPath, newFileName, e.Message);
                return false;
            }
        }
    }
}
