/*
 * Coordinates one recording at a time between the app's record objects and the static Rec engine.
 * StartRecording claims the slot by setting IsRecording and curRecord, applies trial limits and
 * calls the record's DoRecording. From then on the Rec events drive the state: the first start
 * event maps the engine's identifier to the current record, and the stop or error events clear the
 * flags and curRecord. Stopping is asked for on a separate thread. PreRecording and
 * PostRecordingStopped share hiddenUI, so the main window is restored only when this helper hid
 * it. Initialize must run before recording and Uninitialize after.
 */
using Zenvitor.ScreenRecorder;
using Zenvitor.Utils.Record;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Resources;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.Recording
{
    [CLSCompliantAttribute(false)]
    public delegate void RecordHelperCallback(IRecord record);

    internal static class RecordHelper
    {
        #region Enum
        #endregion
        #region Private variables

        /// <summary>
        /// Record being started or run. It is set by StartRecording and cleared when the start
        /// fails or when the engine reports an error or a stop. OnRecStart reads it to register the
        /// engine identifier, and OnRecStopping reads it to store the output path.
        /// </summary>
        private static IRecord curRecord;
        /// <summary>
        /// True from the engine's onStopping event until onStopped or onError; while set, start,
        /// pause, resume and a further stop are all refused.
        /// </summary>
        private static bool stopping;
        /// <summary>
        /// Set by PreRecording only when it actually hid the main form; PostRecordingStopped
        /// restores the window only while this is set and then clears it.
        /// </summary>
        private static bool hiddenUI;
        /// <summary>
        /// Engine identifier to record, filled by OnRecStart and read by GetUnkonwRecord; entries
        /// are never removed here, so earlier recordings stay resolvable by identifier.
        /// </summary>
        private static readonly Dictionary<string, IRecord> knownRecords = new Dictionary<string, IRecord>();
        private static readonly object recordMutexObj = new object();
        #endregion
        #region Properties

        /// <summary>
        /// Set by StartRecording before the engine is called, so a second call made meanwhile is
        /// rejected; cleared on a failed start, onError or onStopped.
        /// </summary>
        public static bool IsRecording { get; private set; }
        /// <summary>
        /// Mirrors the engine's onPaused and onResume events rather than the pause and resume
        /// requests, so it changes only once the engine confirms.
        /// </summary>
        public static bool Paused { get; private set; }

        public static bool CanShowToolbar
        {
            get
            {
                return null != curRecord && curRecord.HasToolbar;
            }
        }
        #endregion
        #region Record events
        /// <summary>
        /// Runs once per process, before first use, so the handlers are attached exactly once and
        /// stay attached for the process lifetime.
        /// </summary>
        static RecordHelper()
        {
            Rec.onStart += new Rec.onStartEventHandler(OnRecStart);
            Rec.onError += new Rec.onErrorEventHandler(OnRecError);
            Rec.onStopping += new Rec.onStoppingEventHandler(OnRecStopping);
            Rec.onStopped += new Rec.onStoppedEventHandler(OnRecStopped);
            Rec.onPaused += new Rec.onPausedEventHandler(OnRecPaused);
            Rec.onResume += new Rec.onResumeEventHandler(OnRecResume);
        }
        #endregion
        #region Initiate functions
        /// <summary>
        /// The app name is assigned before the recorder configuration is loaded and the recorder
        /// environment is initialised.
        /// </summary>
        public static void Initialize(string appName)
        {
            Config.AppName = appName;
            RecorderConfig.LoadConfig();
            RecordEnv.InitRecorder();
        }

        /// <summary>
        /// Reverses Initialize: the recorder is released first, then the configuration is saved.
        /// </summary>
        public static void Uninitialize()
        {
            RecordEnv.UninitRecorder();
            RecorderConfig.SaveConfig();
        }
        #endregion
        #region Recording controlers
        /// <summary>
        /// Returns true only when DoRecording returns true; false when busy, when the record is
        /// null, or when DoRecording returns false or throws. On success the flags stay set until
        /// an engine error or stop event clears them.
        /// </summary>
        public static bool StartRecording(IRecord record)
        {
            if (IsRecording || stopping)
            {
                Logger.Error("RecordHelper", "StartRecording",
                    string.Format("Failed to start recording, a record is {0}.",
                                    IsRecording ? "rcording" : "stopping"));
                return false;
            }
            if (null == record)
            {
                return false;
            }

            IsRecording = true;

            curRecord = record;
            try
            {
                // The trial watermark and duration cap are written into the options before
                // DoRecording, so the engine starts with the limited settings.
                SetTrialVersionLimit(curRecord);
                ShowHotkeyReminder(curRecord);

                PreRecordingStart(curRecord);
                if (curRecord.DoRecording())
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("RecordHelper", "StartRecording",
                    string.Format("Failed in record do recording, {0}, {1}.", record.RecOptions.RecordType, ex.Message));
            }
            // Reached on a false result or an exception: the slot is released so a later
            // StartRecording is accepted.
            curRecord = null;
            IsRecording = false;
            return false;
        }

        /// <summary>
        /// Only asks the engine to pause; Paused flips when onPaused arrives. Engine errors are
        /// logged, not rethrown.
        /// </summary>
        public static void PauseRecording()
        {
            if (IsRecording && !stopping)
            {
                try
                {
                    Rec.Pause();
                }
                catch (Exception ex)
                {
                    Logger.Error("RecordHelper", "PauseRecording", string.Format("Error while pausing recording, {0}.", ex.Message));
                }
            }
        }

        public static void ResumeRecording()
        {
            if (IsRecording && !stopping)
            {
                try
                {
                    Rec.Resume();
                }
                catch (Exception ex)
                {
                    Logger.Error("RecordHelper", "ResumeRecording", string.Format("Error while resuing recording, {0}.", ex.Message));
                }
            }
        }
        /// <summary>
        /// Acts only when the engine reports Running or Paused, then stops without waiting; in any
        /// other state it just logs.
        /// </summary>
        public static void StopRecording()
        {
            if (Rec.Status == enumRecStatus.Running || Rec.Status == enumRecStatus.Paused)
            {
                StopRecording(false);
            }
            else
            {
                Logger.Error("RecordHelper", "StopRecording", string.Format("Trying to stop recording while rec {0}.", Rec.Status));
            }
        }

        /// <summary>
        /// Rec.Stop runs on a new thread, so the caller returns at once. With wait it blocks for up
        /// to 10 s (10*1000 ms); after a timeout the thread keeps running on its own.
        /// </summary>
        public static void StopRecording(bool wait)
        {
            if (IsRecording && !stopping)
            {
                Thread t = new Thread(BackgroundRecordStop);
                t.Start();
                if (wait)
                {
                    t.Join(10*1000);
                }
            }
        }
        /// <summary>
        /// Waits for the stop, up to the 10 s limit, before clearing webcam state.
        /// </summary>
        public static void StopAll()
        {
            if (IsRecording)
            {
                RecordHelper.StopRecording(true);
            }

            WebcamProcessor.Clear();
        }

        /// <summary>
        /// Chooses by Paused, which follows engine events, so a pause request not yet confirmed
        /// makes a second call pause again rather than resume.
        /// </summary>
        public static void PauseOrResume()
        {
            if (Paused)
            {
                ResumeRecording();
            }
            else
            {
                PauseRecording();
            }
        }
        public static void ShowOrHideToolbar()
        {
            if (CanShowToolbar)
            {
                try
                {
                    // Inverts the record's current toolbar visibility.
                    curRecord.ShowToolbar(!curRecord.ToolbarVisible);
                }
                catch(Exception ex)
                {
                    Logger.Error("RecordHelper", "ShowOrHideToolbar", string.Format("Error in show toolbar for current record, {0}, {1}",
                        curRecord.GetType().FullName, ex.Message));
                }

            }
        }

        public static void ShowToolbar(bool show)
        {
            if (CanShowToolbar)
            {
                try
                {
                    curRecord.ShowToolbar(show);
                }
                catch (Exception ex)
                {
                    Logger.Error("RecordHelper", "ShowOrHideToolbar", string.Format("Error in show toolbar for current record, {0}, {1}",
                        curRecord.GetType().FullName, ex.Message));
                }
            }
        }
        #endregion

        /// <summary>
        /// Only the first start event for an identifier is stored, so a repeated event cannot
        /// replace the record mapped to it.
        /// </summary>
        private static void OnRecStart(string identify)
        {
            Logger.Info("RecordHelper", "OnRecStart", string.Format("OnRecStart:{0}", identify));

            lock (recordMutexObj)
            {
                if (!knownRecords.ContainsKey(identify))
                {
                    knownRecords.Add(identify, curRecord);
                }
            }
        }

        /// <summary>
        /// Clears all state so a new StartRecording is accepted; the main window is not restored on
        /// this path.
        /// </summary>
        private static void OnRecError(string identify, enumErrorCode erroCode, string message)
        {
            Logger.Info("RecordHelper", "OnRecError", string.Format("Rec error: {0}, {1}, {2}.", identify, erroCode, message));

            curRecord = null;
            stopping = IsRecording = Paused = false;
        }

        /// <summary>
        /// The engine's output path is copied into the current record's options; the knownRecords
        /// entry refers to the same record, so GetOutputFilePath then returns the engine's actual
        /// file.
        /// </summary>
        private static void OnRecStopping(string sessionID, enumRecStopType stopType, string outputFile, long millisecond)
        {
            Logger.Info("RecordHelper", "OnRecStopping", string.Format("OnRecStopping, {0}, {1}, {2}, {3}.", sessionID, stopType, outputFile, millisecond));

            stopping = true;
            if (null != curRecord && !string.IsNullOrEmpty(outputFile))
            {
                curRecord.RecOptions.OutputFile = outputFile;
            }
        }
        /// <summary>
        /// curRecord is taken and cleared before the flags, and the post-stop step uses the taken
        /// record to decide whether to restore the window.
        /// </summary>
        private static void OnRecStopped(string identify, enumRecStopType stopType, string outputFile)
        {
            Logger.Info("RecordHelper", "OnRecStopped", string.Format("OnRecStopped, {0}, {1}, {2}.", identify, stopType, outputFile));

            IRecord stoppedRecord = curRecord;
            curRecord = null;
            stopping = Paused = IsRecording = false;
            PostRecordingStopped(stoppedRecord);
        }
        /// <summary>
        /// Paused is set only from this engine event; PauseRecording itself never sets it.
        /// </summary>
        private static void OnRecPaused(string identify, long millisecond)
        {
            Paused = true;
        }

        private static void OnRecResume(string identify)
        {
            Paused = false;
        }
        #region Public functions
        /// <summary>
        /// Returns "" for an unknown identifier; otherwise the record's OutputFile, which
        /// OnRecStopping may have replaced with the engine's path.
        /// </summary>
        public static string GetOutputFilePath(string identity)
        {
            IRecord record = GetUnkonwRecord(identity);
            if (null == record)
            {
                return "";
            }
            return record.RecOptions.OutputFile;
        }
        #endregion
        /// <summary>
        /// Looks up under the same lock OnRecStart uses and returns null when the identifier is
        /// absent.
        /// </summary>
        private static IRecord GetUnkonwRecord(string identify)
        {
            lock (recordMutexObj)
            {
                if (knownRecords.ContainsKey(identify))
                {
                    return knownRecords[identify];
                }
            }
            return null;
        }

        #region Record processor
        /// <summary>
        /// Does nothing for a null record or when not in trial mode. Otherwise it sets the
        /// watermark and caps the stop condition at a duration of 180000. Example: ForDuration
        /// 600000 becomes 180000, ForDuration 60000 is kept, and any other stop type is switched to
        /// ForDuration 180000.
        /// </summary>
        private static void SetTrialVersionLimit(IRecord record)
        {
            if (null == record)
            {
                return;
            }

            if (!Register.IsTrial)
            {
                return;
            }

            record.RecOptions.WatermarkText = string.Format("{0} - {1}", Languages.Get("FullName"), Languages.Get("trial_title", false));
            if (record.RecOptions.StopType != enumRecStopType.ForDuration ||
                    record.RecOptions.StopForDuration > 180000L)
            {
                record.RecOptions.StopType = enumRecStopType.ForDuration;
                record.RecOptions.StopForDuration = 180000L;
            }

            Register.Check();
        }

        private static void ShowHotkeyReminder(IRecord record)
        {
            if (null == record || !record.NeedShowHotkeyReminder)
            {
                return;
            }
            
            if (record.RunInBackground)
            {
                return;
            }
            
            if (!RecorderConfig.RecShowHotkeyReminder)
            {
                return;
            }
        }

        /// <summary>
        /// Stores whether the main form is currently visible in the record, so that only a window
        /// that was showing is restored later. If configured, it hides the form; DoEvents processes
        /// the pending hide and the 200 ms sleep pauses before the caller continues.
        /// </summary>
        public static void PreRecording(IRecord record)
        {
            if (null != record)
            {
                record.ResotoreInterface = Program.MainForm.Visible;
            }
            // Reset on every call so a flag left by an earlier session cannot trigger a restore.
            hiddenUI = false;
            if (RecorderConfig.RecHideInterface)
            {
                Program.MainForm.Hide();
                hiddenUI = true;
                Application.DoEvents();
                Thread.Sleep(200);
            }
        }

        private static void PreRecordingStart(IRecord record)
        {
        }

        /// <summary>
        /// Skipped while the app is exiting; the window is restored only when the record asked for
        /// it and PreRecording actually hid it.
        /// </summary>
        private static void PostRecordingStopped(IRecord record)
        {
            if (!Program.MainForm.AppExiting)
            {
                if (null != record && record.ResotoreInterface)
                {
                    if (hiddenUI)
                    {
                        hiddenUI = false;
                        Program.MainForm.ShowActivate(null, true);
                        Application.DoEvents();
                    }
                }
            }
        }

        /// <summary>
        /// Body of the stop thread; exceptions are caught and logged because an unhandled exception
        /// on a worker thread would end the process.
        /// </summary>
        private static void BackgroundRecordStop()
        {
            try
            {
                Rec.Stop(false);
            }
            catch (Exception ex)
            {
                Logger.Error("RecordHelper", "StopRecording", string.Format("Error while stopping recording, {0}.", ex.Message));
            }
        }

        /// <summary>
        /// The format comes from the argument, then the configuration, then "wmv", and is
        /// lower-cased. The name is "&lt;timestamp&gt;.&lt;format&gt;" or "&lt;cleaned
        /// prefix&gt;_&lt;timestamp&gt;.&lt;format&gt;" in the auto-save folder. The
        /// invariant-culture timestamp goes down to seven fractional-second digits, so names sort
        /// by time and rarely collide.
        /// </summary>
        public static string GetDefaultOutputFileName(string prefix = "", string fileFormat = "")
        {
            if (string.IsNullOrEmpty(fileFormat))
            {
                fileFormat = RecorderConfig.OutputVideoFileFormat;
            }
            // Fallback for when the configured format is also empty.
            if (fileFormat == "")
            {
                fileFormat = "wmv";
            }

            string dateTimeNow = DateTimeOffset.Now.ToString("yyyy-MM-dd__HH-mm-ss__fffffff", CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(prefix))
            {
                string outputFile = Path.Combine(RecorderConfig.OutputAutoSaveDir, string.Format("{0}.{1}", dateTimeNow, fileFormat.ToLower()));
                return outputFile;
            }
            else
            {
                string fileName = FileNameProcessor.RemoveErrorChars(prefix);
                string outputFile = Path.Combine(RecorderConfig.OutputAutoSaveDir, string.Format("{0}_{1}.{2}",
                    FileNameProcessor.RemoveErrorChars(fileName), dateTimeNow, fileFormat.ToLower()));
                return outputFile;
            }
        }
        #endregion
    }
}
