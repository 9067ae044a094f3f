/*
 * Base class for recorder types. It gathers the settings for one recording into its own Rec.Option
 * and then copies them onto the static Rec.Options before starting the shared Rec engine. The
 * constructor loads fixed defaults. UpdateSelfRecOptions refreshes audio, mouse, misc and video
 * values from RecordEnv and RecorderConfig. StartRecording copies every field across through
 * SetRealRecOptions and then calls Rec.Start. CheckStatusBeforeDoRecording lets a subclass refuse
 * to begin while Rec is busy.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using log4net;

using Zenvitor.Utils.MouseHook;
using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    public abstract class AbstractRecord : IRecord
    {
        /// <summary>
        /// Created from GetType(), so log entries carry the concrete subclass name rather than
        /// AbstractRecord.
        /// </summary>
        protected log4net.ILog log;
        
        /// <summary>
        /// Per-instance option set; Rec never reads it directly. The getter hands out this same
        /// object, so callers change fields in place and the values reach Rec only when
        /// SetRealRecOptions copies them.
        /// </summary>
        private Rec.Option recOptions = new Rec.Option();
        public Rec.Option RecOptions
        {
            get { return recOptions; }
        }

        public AbstractRecord()
        {
            log = LogManager.GetLogger(this.GetType());
            // Defaults are loaded before the flags below are set; configuration-driven values
            // arrive later through UpdateSelfRecOptions.
            SetSelfDefaultRecOptions();

            HasToolbar = false;
            RunInBackground = false;
            ResotoreInterface = false;
        }

        /// <summary>
        /// Set default record options
        /// </summary>
        protected void SetSelfDefaultRecOptions()
        {
            RecOptions.OutputFile = "";
            RecOptions.RecordRect = Rectangle.Empty;
            RecOptions.WatermarkText = "";
            RecOptions.StopType = enumRecStopType.ByHotkey;
            RecOptions.AudioFeedbackDisplayBox = null;
            RecOptions.AudioFeedbackType = enumAudioFeedback.Disable;
            RecOptions.AudioFeedbackPeaksColor = Color.FromArgb(213, 96, 58);
            RecOptions.AudioFeedbackBandsColor = Color.FromArgb(32, 122, 204);
        }

        /// <summary>
        /// Refreshes only the fields backed by global settings. OutputFile, RecordRect, RecordType,
        /// WatermarkText, StopType and the audio feedback settings are left untouched, so values a
        /// subclass set for them survive this call.
        /// </summary>
        protected void UpdateSelfRecOptions()
        {
            // Update audio options
            RecOptions.AudioMicrophoneDevice = RecordEnv.UsingMicrophoneDevice;
            // The device getters return the user's explicit choice if set, otherwise the default
            // device of that type, or null when none exists.
            RecOptions.AudioSystemDevice = RecordEnv.UsingSystemSoundDevice;
            // Reading UsingAudioInput can rewrite RecorderConfig.RecAudioInput to the engine
            // default when the stored name matches no enum value.
            RecOptions.AudioInput = RecordEnv.UsingAudioInput;
            RecOptions.AudioQuality = RecordEnv.UsingAudioQuality;

            // Update mouse options
            RecOptions.MouseOptions.Enable = RecorderConfig.RecIncludeMouse;
            RecOptions.MouseOptions.AnimateMouseButtons = RecorderConfig.RecAnimateButtonEnabled;
            RecOptions.MouseOptions.AnimateMouseClicks = RecorderConfig.RecAnimateClickEnabled;
            RecOptions.MouseOptions.AnimationDuration = RecorderConfig.RecAnimateDuration;
            RecOptions.MouseOptions.LeftClickAnimationColor = RecorderConfig.RecAnimateLeftColor;
            RecOptions.MouseOptions.MouseHotSpotColor = RecorderConfig.RecHotspotColor;
            RecOptions.MouseOptions.MouseSpotRadius = RecorderConfig.RecHotspotSize;
            RecOptions.MouseOptions.RightClickAnimationColor = RecorderConfig.RecAnimateRightColor;
            RecOptions.MouseOptions.ShowMouseHotSpot = RecorderConfig.RecHotspotEnabled;

            // Update misc options
            RecOptions.HideScreenSaver = RecorderConfig.RecDisableScreenSaver;
            RecOptions.HideDesktop = RecorderConfig.RecHideDesktopIcons;
            RecOptions.HideTaskBar = RecorderConfig.RecHideSystemTaskbar;
            RecOptions.PlaySoundTip = RecorderConfig.RecBeepOnStartStop;
            RecOptions.DeleteTempFiles = RecorderConfig.RecDeleteTempFile;
            // GetTempDir may also write the default directory back into
            // RecorderConfig.OutputTempDir.
            RecOptions.TempDir = GetTempDir();

            // Must be assigned before the next two lines, because GetVideoCodec and
            // GetVideoPriority both branch on RecOptions.EnableCompatibleMode.
            RecOptions.EnableCompatibleMode = RecorderConfig.RecCompatibleMode;
            RecOptions.VideoCodec = GetVideoCodec();
            RecOptions.Priority = GetVideoPriority();

            RecOptions.VideoBitrate = RecorderConfig.RecVideoBitrate;
            // Depends on Priority set just above. Quality priority raises low frame rates to 24,
            // so a configured 15 becomes 24 while 30 stays 30; Balanced and Performance keep the
            // configured value even when it is below 24.
            RecOptions.VideoFramerate = (RecOptions.Priority == enumPriority.Quality && RecorderConfig.RecVideoFrameRate < 24) ? 24 : RecorderConfig.RecVideoFrameRate;
        }

        /// <summary>
        /// Start recording according to this.RecOptions.
        /// </summary>
        protected bool StartRecording()
        {
            // Any exception from copying options or from Rec.Start is logged and reported as
            // false, so callers only ever see a bool.
            try
            {
                // Has to run first, since Rec.Start works from the static Rec.Options rather than
                // from this instance.
                SetRealRecOptions();

                // Only SelectedScreen recordings pass a screen; every other record type uses the
                // parameterless overload.
                enumErrorCode errorCode = RecOptions.RecordType == enumRecType.SelectedScreen ? 
                    Rec.Start(GetChosenScreen()) : Rec.Start();
                if (errorCode == enumErrorCode.NoError)
                {
                    return true;
                }

                log.ErrorFormat("Error in starting recording, error {0}.", errorCode.ToString());
            }
            catch (Exception e)
            {
                log.ErrorFormat("Failed to start recording, error: {0}", e.Message);
            }

            return false;
        }

        protected bool CheckStatusBeforeDoRecording()
        {
            // Starting is allowed only from Stopped or NotStarted; any other status is logged and
            // rejected.
            if (Rec.Status != enumRecStatus.Stopped && Rec.Status != enumRecStatus.NotStarted)
            {
                log.ErrorFormat("CheckStatusBeforeDoRecording failed, current status is {0}.", Rec.Status.ToString());
                return false;
            }

            return true;
        }

        protected System.Windows.Forms.Screen GetChosenScreen()
        {
            // Both a null/empty ScreenDevice and an unknown device name fall back to the primary
            // screen. Only the unknown-name case logs a warning.
            if (string.IsNullOrEmpty(ScreenDevice))
            {
                return Screen.PrimaryScreen;
            }

            Screen chosenScreen = ScreenProcessor.GetScreenByDeviceName(ScreenDevice);
            if (chosenScreen != null)
            {
                return chosenScreen;
            }
            else
            {
                log.WarnFormat("Screen device {0} not found, using primary screen.", ScreenDevice);
                return Screen.PrimaryScreen;
            }
        }

        /// <summary>
        /// Init Rec static options according to this.RecOptions
        /// </summary>
        private void SetRealRecOptions()
        {
            // Field-by-field copy into Rec's shared static options, so the instance that starts
            // last decides what Rec uses. A field added to Rec.Option is not passed on from
            // RecOptions unless it is also copied here.
            Rec.Options.AudioFeedbackBandsColor = RecOptions.AudioFeedbackBandsColor;
            Rec.Options.AudioFeedbackDisplayBox = RecOptions.AudioFeedbackDisplayBox;
            Rec.Options.AudioFeedbackBandsCount = RecOptions.AudioFeedbackBandsCount;
            Rec.Options.AudioFeedbackPeaksColor = RecOptions.AudioFeedbackPeaksColor;
            Rec.Options.AudioFeedbackType = RecOptions.AudioFeedbackType;
            Rec.Options.AudioFormat = RecOptions.AudioFormat;
            Rec.Options.AudioInput = RecOptions.AudioInput;
            Rec.Options.AudioMicrophoneDevice = RecOptions.AudioMicrophoneDevice;
            Rec.Options.AudioQuality = RecOptions.AudioQuality;
            Rec.Options.AudioEnableSkipSilence = RecOptions.AudioEnableSkipSilence;
            Rec.Options.AudioFeedbackZoomPerc = RecOptions.AudioFeedbackZoomPerc;
            Rec.Options.AudioSystemDevice = RecOptions.AudioSystemDevice;
            Rec.Options.IsRunning = RecOptions.IsRunning;
            Rec.Options.MouseOptions.Enable = RecOptions.MouseOptions.Enable;
            Rec.Options.MouseOptions.AnimateMouseButtons = RecOptions.MouseOptions.AnimateMouseButtons;
            Rec.Options.MouseOptions.AnimateMouseClicks = RecOptions.MouseOptions.AnimateMouseClicks;
            Rec.Options.MouseOptions.AnimationDuration = RecOptions.MouseOptions.AnimationDuration;
            Rec.Options.MouseOptions.LeftClickAnimationColor = RecOptions.MouseOptions.LeftClickAnimationColor;
            Rec.Options.MouseOptions.MouseHotSpotColor = RecOptions.MouseOptions.MouseHotSpotColor;
            Rec.Options.MouseOptions.MouseSpotRadius = RecOptions.MouseOptions.MouseSpotRadius;
            Rec.Options.MouseOptions.RightClickAnimationColor = RecOptions.MouseOptions.RightClickAnimationColor;
            Rec.Options.MouseOptions.ShowMouseHotSpot = RecOptions.MouseOptions.ShowMouseHotSpot;
            Rec.Options.HideScreenSaver = RecOptions.HideScreenSaver;
            Rec.Options.HideDesktop = RecOptions.HideDesktop;
            Rec.Options.HideTaskBar = RecOptions.HideTaskBar;
            Rec.Options.PlaySoundTip = RecOptions.PlaySoundTip;
            Rec.Options.OutputFile = RecOptions.OutputFile;
            Rec.Options.RecordRect = RecOptions.RecordRect;
            Rec.Options.RecordType = RecOptions.RecordType;
            Rec.Options.VideoBitrate = RecOptions.VideoBitrate;
            Rec.Options.VideoCodec = RecOptions.VideoCodec;
            Rec.Options.VideoFramerate = RecOptions.VideoFramerate;
            Rec.Options.WebcamDevice = RecOptions.WebcamDevice;
            Rec.Options.WindowHandleToRecord = RecOptions.WindowHandleToRecord;
            Rec.Options.WatermarkText = RecOptions.WatermarkText;
            Rec.Options.StopType = RecOptions.StopType;
            Rec.Options.StopForDuration = RecOptions.StopForDuration;
            Rec.Options.EnableCompatibleMode = RecOptions.EnableCompatibleMode;

            Rec.Options.DeleteTempFiles = RecOptions.DeleteTempFiles;
            Rec.Options.TempDir = RecOptions.TempDir;
            Rec.Options.Priority = RecOptions.Priority;
        }

        /// <summary>
        /// Outside compatible mode this returns the configured codec unchanged. In compatible mode,
        /// the preferred codec is chosen for FileFormat.
        /// </summary>
        private string GetVideoCodec()
        {
            if (!RecOptions.EnableCompatibleMode)
            {
                return RecorderConfig.RecVideoCodec;
            }

            // When FileFormat is empty, it is taken from the output file's extension, uppercased,
            // or set to "WMV" when there is no extension. The result is stored in FileFormat, so
            // later calls reuse it even if OutputFile has since changed.
            if (string.IsNullOrEmpty(FileFormat))
            {
                string fileTiele;
                string fileFormat;
                FileDirectoryProcessor.GetFileTitleAndExt(RecOptions.OutputFile, out fileTiele, out fileFormat);
                FileFormat = string.IsNullOrEmpty(fileFormat) ? "WMV" : fileFormat.ToUpper();
            }

            return CodecProcessor.GetPreferredCodec(FileFormat);
        }

        /// <summary>
        /// Defaults to Balanced. Only in compatible mode do the exact, case-sensitive strings
        /// "Performance" or "Quality" switch it; any other config text stays Balanced.
        /// </summary>
        private enumPriority GetVideoPriority()
        {
            enumPriority videoPriority = enumPriority.Balanced;
            if (RecOptions.EnableCompatibleMode)
            {
                if (RecorderConfig.RecPriority == "Performance")
                {
                    videoPriority = enumPriority.Performance;
                }
                else if (RecorderConfig.RecPriority == "Quality")
                {
                    videoPriority = enumPriority.Quality;
                }
            }
            log.InfoFormat("Rec priority is {0}.", videoPriority.ToString());

            return videoPriority;
        }

        /// <summary>
        /// An empty setting, or a path whose drive does not exist, is replaced by
        /// RecordEnv.DefaultTempDir. The result is persisted into RecorderConfig as well as
        /// returned.
        /// </summary>
        private string GetTempDir()
        {
            if (string.IsNullOrEmpty(RecorderConfig.OutputTempDir))
            {
                RecorderConfig.OutputTempDir = RecordEnv.DefaultTempDir;
            }
            else if (!FileDirectoryProcessor.DriveOfPathExist(RecorderConfig.OutputTempDir))
            {
                // Logged before the reassignment, so the message shows the rejected path, not the
                // default.
                log.InfoFormat("Dirve of temp dir not exists, setting to default: {0}.", RecorderConfig.OutputTempDir);
                RecorderConfig.OutputTempDir = RecordEnv.DefaultTempDir;
            }

            return RecorderConfig.OutputTempDir;
        }

        #region IRecord Members

        /// <summary>
        /// Implemented by each concrete recorder, which is expected to build on the protected
        /// helpers above.
        /// </summary>
        public abstract bool DoRecording();

        public string FileFormat { get; set; }

        public string ScreenDevice { get; set; }

        public bool HasToolbar { get; set; }

        /// <summary>
        /// The toolbar-related members default to "no toolbar" behaviour, and ShowToolbar does
        /// nothing here; subclasses override them when they show a toolbar.
        /// </summary>
        public virtual bool ToolbarVisible
        {
            get { return false; }
        }

        public virtual bool IntersectInterface
        {
            get { return false; }
        }

        public virtual bool NeedShowHotkeyReminder
        {
            get { return false; }
        }

        public virtual void ShowToolbar(bool show)
        {
        }

        public bool RunInBackground { get; set; }

        public bool ResotoreInterface { get; set; }

        #endregion
    }
}
