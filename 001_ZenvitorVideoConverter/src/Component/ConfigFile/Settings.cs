/*
 * Holds the user preferences and reads and writes them through the Configuration base, in INI
 * form, against Global.SettingsFile. The constructor creates the hotkeys and applies the defaults
 * from Reset before anything is read, so any value that Load does not set keeps its default. Load
 * and Save deal with the main section first and the hotkeys second. Assign copies the values of
 * another instance, such as the working copy the preferences dialog edits, back into this one.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Configuration;
using Zenvitor.Infrastructure.Utility;

namespace Zenvitor.VideoConverter.Component.ConfigFile
{
    /// <summary>
    /// The application settings, kept in the "Settings" section of Global.SettingsFile. The
    /// hotkeys keep their own section in the same file.
    /// </summary>
    [ConfigurationPattern(Pattern.Ini, "Settings")]
    internal class Settings : Configuration
    {
        public Settings()
            : base(Global.SettingsFile)
        {
            // Hotkeys must exist before Reset runs, because Reset ends by calling Hotkeys.Reset.
            Hotkeys = new SettingsHotkeys();
            // Applies the defaults before any file is read, so a fresh instance is usable even if
            // Load is never called.
            Reset();
        }

        /// <summary>
        /// A read-only copy is a working copy (the preferences dialog): Save writes nothing.
        /// </summary>
        [ConfigurationIgnore]
        public bool ReadOnly { get; set; }

        [ConfigurationIgnore]
        public SettingsHotkeys Hotkeys { get; private set; }

        [ConfigurationIgnore]
        public string Version
        {
            // Comes from the assembly at each read and is not stored in the settings file.
            get { return Application.ProductVersion; }
        }

        [ConfigurationIgnore]
        public string AppType
        {
            get { return "trial"; }
        }

        public string Language { get; set; }

        public bool ConfirmOnClose { get; set; }

        public bool CloseToTray { get; set; }

        public string ConvertOutputDir { get; set; }

        public string SnapshotsDir { get; set; }

        public bool ConvertConfirmOnStop { get; set; }

        public bool ConvertPromptOnComplete { get; set; }

        public bool ConvertOpenOnComplete { get; set; }

        public bool ConvertUseProcessorsEnabled { get; set; }

        /// <summary>
        /// The share of the processors a conversion may use, 0 to 1.
        /// </summary>
        public double ConvertUseProcessors { get; set; }

        public string DownloadOutputDir { get; set; }

        public bool DownloadPromptOnDetected { get; set; }

        public bool DownloadSizeFilterEnabled { get; set; }

        /// <summary>
        /// Sniffed videos up to this size in KB are ignored.
        /// </summary>
        public double DownloadSizeFilter { get; set; }

        public bool DownloadExtensionFilterEnabled { get; set; }

        public string DownloadExtensionFilter { get; set; }

        public override void Load()
        {
            // A problem in the main section is only logged as a warning: loading goes on, and the
            // hotkeys are read either way.
            base.Load();
            if (Error != null)
            {
                Log.W(Error);
            }
            Hotkeys.Load();
        }

        public override void Save()
        {
            // A read-only instance writes neither the main section nor the hotkeys.
            if (ReadOnly)
            {
                return;
            }
            base.Save();
            if (Error != null)
            {
                Log.W(Error);
            }
            Hotkeys.Save();
        }

        public void Reset()
        {
            // MyVideos can come back empty, and then the folder falls back to Videos under the
            // personal folder. Every default output folder sits under root, for example
            // root\Converted for converted files.
            var videos = Environment.GetFolderPath(Environment.SpecialFolder.MyVideos);
            if (string.IsNullOrEmpty(videos))
            {
                videos = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Videos");
            }
            var root = Path.Combine(videos, "Zenvitor Video Converter");

            Language = "English";
            ConfirmOnClose = true;
            CloseToTray = false;
            ConvertOutputDir = Path.Combine(root, "Converted");
            SnapshotsDir = Path.Combine(root, "Snapshots");
            ConvertConfirmOnStop = true;
            ConvertPromptOnComplete = true;
            ConvertOpenOnComplete = true;
            ConvertUseProcessorsEnabled = false;
            // 1 stands for every processor on the 0 to 1 scale.
            ConvertUseProcessors = 1;
            DownloadOutputDir = Path.Combine(root, "Downloaded");
            DownloadPromptOnDetected = true;
            DownloadSizeFilterEnabled = true;
            // 1024 KB, so while the filter is on, sniffed videos of up to 1 MB are skipped.
            DownloadSizeFilter = 1024;
            DownloadExtensionFilterEnabled = false;
            DownloadExtensionFilter = string.Empty;
            Hotkeys.Reset();
        }

        /// <summary>
        /// Copies every stored value and the hotkeys, but not ReadOnly, so the target keeps its own
        /// read-only state. Nothing is saved here: the caller must call Save afterwards.
        /// </summary>
        public void Assign(Settings settings)
        {
            Language = settings.Language;
            ConfirmOnClose = settings.ConfirmOnClose;
            CloseToTray = settings.CloseToTray;
            ConvertOutputDir = settings.ConvertOutputDir;
            SnapshotsDir = settings.SnapshotsDir;
            ConvertConfirmOnStop = settings.ConvertConfirmOnStop;
            ConvertPromptOnComplete = settings.ConvertPromptOnComplete;
            ConvertOpenOnComplete = settings.ConvertOpenOnComplete;
            ConvertUseProcessorsEnabled = settings.ConvertUseProcessorsEnabled;
            ConvertUseProcessors = settings.ConvertUseProcessors;
            DownloadOutputDir = settings.DownloadOutputDir;
            DownloadPromptOnDetected = settings.DownloadPromptOnDetected;
            DownloadSizeFilterEnabled = settings.DownloadSizeFilterEnabled;
            DownloadSizeFilter = settings.DownloadSizeFilter;
            DownloadExtensionFilterEnabled = settings.DownloadExtensionFilterEnabled;
            DownloadExtensionFilter = settings.DownloadExtensionFilter;
            Hotkeys.Assign(settings.Hotkeys);
        }
    }
}
