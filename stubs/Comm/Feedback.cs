// Stand-in for the maker's feedback service, which can't be had here. The feedback form is filled
// in as usual, but instead of being sent, the message and the collected log files are saved as one
// zip archive in a folder (appSettings "FeedbackDirectory" of the program's config file, by
// default the program's application data folder), and the user is told where it is.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.CommUtilities
{
    public static class Feedback
    {
        /// <summary>
        /// The files for the next feedback: the path, and the content when it was read at once.
        /// </summary>
        private static readonly List<KeyValuePair<string, byte[]>> Files = new List<KeyValuePair<string, byte[]>>();

        /// <summary>
        /// Adds a log file to the next feedback. With <paramref name="copy"/> the file is read now,
        /// so that the feedback holds it as it is at this moment (a missing file is left out);
        /// otherwise it is read when the feedback is saved.
        /// </summary>
        public static void AddLogFile(string file, bool copy = false)
        {
            byte[] content = null;
            if (copy)
            {
                if (!File.Exists(file))
                {
                    return;
                }
                content = ReadShared(file);
            }
            Files.Add(new KeyValuePair<string, byte[]>(file, content));
        }

        /// <summary>
        /// Opens the feedback form; on Send, saves the feedback with the added files and tells the
        /// user where. The added files are dropped either way.
        /// </summary>
        public static void SubmitFeedback()
        {
            try
            {
                using (var form = new FormFeedback())
                {
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        string archive = Save(form.Message, form.Email);
                        MessageBox.Show(string.Format(Lang.Get("feedback_saved"), archive), Lang.Get("feedback"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.E("Feedback.SubmitFeedback", ex);
                MessageBox.Show(ex.Message, Lang.Get("error"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                Files.Clear();
            }
        }

        /// <summary>
        /// Writes feedback_&lt;time&gt;.zip into the feedback folder: message.txt with the message, the
        /// sender's address and the program's version, and each added file that can be read.
        /// Returns the archive's path.
        /// </summary>
        internal static string Save(string message, string email)
        {
            string folder = ConfigurationManager.AppSettings["FeedbackDirectory"];
            if (string.IsNullOrWhiteSpace(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CommInfo.AppInfo != null ? CommInfo.AppInfo.AppID : Application.ProductName);
            }
            Directory.CreateDirectory(folder);
            string archive = Path.Combine(folder, "feedback_" + Utils.GetFilenameFromTime(false, "") + ".zip");
            using (var zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                var names = new HashSet<string>();
                var text = new StringBuilder();
                text.AppendLine("Version: " + (CommInfo.AppInfo != null ? CommInfo.AppInfo.Version : Application.ProductVersion));
                text.AppendLine("E-mail: " + email);
                text.AppendLine();
                text.AppendLine(message);
                Add(zip, names, "message.txt", Encoding.UTF8.GetBytes(text.ToString()));
                foreach (var file in Files)
                {
                    try
                    {
                        byte[] content = file.Value ?? (File.Exists(file.Key) ? ReadShared(file.Key) : null);
                        if (content != null)
                        {
                            Add(zip, names, Path.GetFileName(file.Key), content);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.E("Feedback: " + file.Key, ex);
                    }
                }
            }
            return archive;
        }

        /// <summary>
        /// Adds an entry, numbering the name when the archive already holds one by that name.
        /// </summary>
        private static void Add(ZipArchive zip, ISet<string> names, string name, byte[] content)
        {
            string entryName = name;
            for (int i = 2; !names.Add(entryName); i++)
            {
                entryName = Path.GetFileNameWithoutExtension(name) + " (" + i + ")" + Path.GetExtension(name);
            }
            using (Stream stream = zip.CreateEntry(entryName).Open())
            {
                stream.Write(content, 0, content.Length);
            }
        }

        /// <summary>
        /// Reads a file that a log may still be writing.
        /// </summary>
        private static byte[] ReadShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
