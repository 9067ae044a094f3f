/*
 * Drives one screen recording at a time through the static Rec engine, and manages webcam
 * previews. The static constructor subscribes to Rec's events, and those callbacks are the main
 * writers of the shared recording, paused and stopping flags and of curRecord. StartRecording,
 * pause, resume, stop and cancel check these flags before they act. Initialize loads the config
 * and enumerates devices, and Uninitialize saves the config at exit. OnRecStart maps each session
 * id to the current record so GetOutputFilePath can find it later, and OnRecStopped clears the
 * state and restores the main window. Running webcam previews are tracked by device index under
 * their own lock.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;

using Zenvitor.Utils.Record;
using Zenvitor.Utils.Record.Utils;
using System.IO;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter;
using Zenvitor.VideoConverter.Component;
using ConfigFile = Zenvitor.VideoConverter.Component.ConfigFile;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// 录制程序
    /// </summary>
    internal static class RecordProcessor
    {
        #region 定义

        private static log4net.ILog AnotarLogger =
            log4net.LogManager.GetLogger("Zenvitor.ScreenRecorder.RecordProcessor");

        #endregion

        #region 录制全局状态
        /// <summary>
        /// 当前录制对象
        /// </summary>
        private static IRecord curRecord = null;
        /// <summary>
        /// 正在录制视频标志
        /// </summary>
        private static bool recording = false;

        /// <summary>
        /// 暂停录像标志
        /// </summary>
        private static bool paused = false;

        /// <summary>
        /// 正在停止标志
        /// </summary>
        private static bool stopping = false;

        /// <summary>
        /// 正在录制视频标志
        /// </summary>
        public static bool IsRecording
        {
            get { return recording; }
        }

        /// <summary>
        /// 暂停录像标志
        /// </summary>
        public static bool Paused
        {
            get { return paused; }
        }

        /// <summary>
        /// 现有当前的录制快捷键
        /// </summary>
        public static string CurrentRecordHotkeyStr { get; set; }

        /// <summary>
        /// 手动停止录制
        /// </summary>
        public static bool ManualStopped { get; private set; }

        /// <summary>
        /// 隐藏了用户界面
        /// </summary>
        private static bool hiddenUI = false;
        #endregion

        #region 已知会话标识的录制对象
        /// <summary>
        /// 系统庶几啊你都知道的录制对象，使用会话标识作为key
        /// </summary>
        private static Dictionary<string, IRecord> knownRecords = new Dictionary<string, IRecord>();

        /// <summary>
        /// 操作计算表的锁
        /// </summary>
        private static object recordMutexObj = new object();
        #endregion

        #region 初始化，录屏回调函数
        /// <summary>
        /// Runs the first time any member of the class is used, so the Rec handlers are attached
        /// before any recording can start; nothing in this class removes them again.
        /// </summary>
        static RecordProcessor()
        {
            Rec.onStart += new Rec.onStartEventHandler(OnRecStart);
            Rec.onError += new Rec.onErrorEventHandler(OnRecError);
            Rec.onStopping += new Rec.onStoppingEventHandler(OnRecStopping);
            Rec.onStopped += new Rec.onStoppedEventHandler(OnRecStopped);
            Rec.onPaused += new Rec.onPausedEventHandler(OnRecPaused);
            Rec.onResume += new Rec.onResumeEventHandler(OnRecResume);
        }

        /// <summary>
        /// 启动录制器初始化
        /// </summary>
        /// <param name="appName">启动程序名</param>
        public static void Initialize(string appName)
        {
            // The config is loaded before devices are enumerated; Uninitialize does the reverse,
            // releasing the environment before saving the config.
            AnotarLogger.InfoFormat("Initialize begin. AppName={0}. Version={1}", appName, "20160107");

            //加载录制器配置
            RecorderConfig.LoadConfig();

            //初始化录制环境
            RecordEnv.InitRecorder();
        }

        /// <summary>
        /// 录制器反初始化
        /// </summary>
        public static void Uninitialize()
        {
            //反初始化录制
            RecordEnv.UninitRecorder();

            //保存录制器配置
            RecorderConfig.SaveConfig();
        }
        #endregion

        #region 开始停止视频录制

        /// <summary>
        /// 开始录制
        /// </summary>
        /// <param name="record">录制对象</param>
        /// <returns>开始录制状态，true：成功，false：失败</returns>
        public static bool StartRecording(IRecord record)
        {
            //如果正在录制则不重新开始录制，该程序不支持多任务录制
            if (recording || stopping)
            {
                // Refuses while a recording is running or its stop is still in progress, which
                // keeps the engine to a single session.
                AnotarLogger.ErrorFormat("Failed to start recording, a record is {0}.", recording ? "rcording" : "stopping");
                return false;
            }

            //当前无录制对象，直接返回
            if (null == record)
            {
                return false;
            }

            // The flags are claimed before the setup steps run, so a second StartRecording made
            // during setup is refused by the check above.
            recording = true;
            curRecord = record;

            try
            {
                //设置录制限制，对于试用版，录制时间和录制内容上有限制，这个需要在录制前设定
                SetTrialVersionLimit(curRecord);

                //录制控制快捷键提示
                ShowHotkeyReminder(curRecord);

                //录制前处理
                PreRecordingStart(curRecord);

                //录制
                if (curRecord.DoRecording())
                {
                    // ManualStopped is reset only when the engine reports a successful start;
                    // StopRecording(bool) sets it again.
                    ManualStopped = false;

                    return true;
                }
            }
            catch (Exception e)
            {
                AnotarLogger.ErrorFormat("Failed in record do recording, {0}, {1}.", record.RecOptions.RecordType.ToString(), e.Message);
            }

            // Reached both when DoRecording returns false and when any setup step throws;
            // resetting both fields lets a later StartRecording succeed.
            curRecord = null;
            recording = false;

            return false;
        }

        /// <summary>
        /// 暂停录制
        /// </summary>
        public static void PauseRecording()
        {
            // Ignored unless a recording is running and not stopping. The paused flag is not
            // changed here; it changes only when the engine raises OnRecPaused.
            if (recording && !stopping)
            {
                // Off the UI thread, which would wait for ffmpeg to end a part.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        Rec.Pause();
                    }
                    catch (Exception e)
                    {
                        AnotarLogger.ErrorFormat("Error while pausing recording, {0}.", e.Message);
                    }
                });
            }
        }

        /// <summary>
        /// 继续录制
        /// </summary>
        public static void ResumeRecording()
        {
            // Same guard as PauseRecording; paused is cleared only by the OnRecResume callback,
            // not by this request.
            if (recording && !stopping)
            {
                // Off the UI thread, which would wait for ffmpeg to begin a part.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        Rec.Resume();
                    }
                    catch (Exception e)
                    {
                        AnotarLogger.ErrorFormat("Error while resuing recording, {0}.", e.Message);
                    }
                });
            }
        }

        /// <summary>
        /// 完成录制，录制视频
        /// 停止时直接导出录制的视频
        /// </summary>
        public static void StopRecording()
        {
            // Unlike the other controls, this overload checks the engine's own Status instead of
            // the local flags, and it never waits for the stop to finish.
            if (Rec.Status == enumRecStatus.Recording ||
                Rec.Status == enumRecStatus.Paused)
            {
                StopRecording(false);
            }
            else
            {
                AnotarLogger.WarnFormat("Trying to stop recording while rec {0}.", Rec.Status.ToString());
            }
        }

        /// <summary>
        /// 停止视频录制
        /// </summary>
        /// <param name="wait">是否等待结果，同步=》异步</param>
        public static void StopRecording(bool wait)
        {
            if (recording && !stopping)
            {
                // The stop runs on a dedicated thread. ManualStopped is set before Rec.Stop is
                // called, so the stop is marked as manual.
                System.Threading.Thread threadStop = new System.Threading.Thread(() =>
                {
                    try
                    {
                        ManualStopped = true;

                        Rec.Stop(false);
                    }
                    catch (Exception e)
                    {
                        AnotarLogger.ErrorFormat("Error while stopping recording, {0}.", e.Message);
                    }
                });

                threadStop.Start();

                if (wait)
                {
                    // With wait true the caller blocks for at most 10000 ms (10 s); if the stop
                    // takes longer, the caller goes on while the thread keeps running.
                    threadStop.Join(10000);
                }
            }
        }

        /// <summary>
        /// 停止所有相关的操作，录屏和摄像头
        /// </summary>
        public static void StopAll()
        {
            if (recording && !stopping)
            {
                // Waits for the recording stop first, then stops the preview of each enumerated
                // webcam whose Index is registered in runningWebcams. Previews of devices missing
                // from RecordEnv.WebCamDevices are not visited.
                RecordProcessor.StopRecording(true);
            }

            foreach (WebCamDevice device in RecordEnv.WebCamDevices)
            {
                if (null == device)
                {
                    continue;
                }

                bool exist = false;

                // The lock covers only the lookup; StopWebcamDevicePreview takes the same lock
                // itself when it removes the entry.
                lock (webcamMutexObj)
                {
                    if (runningWebcams.ContainsKey(device.Index))
                    {
                        exist = true;
                    }
                }

                if (exist)
                {
                    RecordProcessor.StopWebcamDevicePreview(device);
                }
            }
        }

        /// <summary>
        /// 取消录制
        /// </summary>
        public static void CancelRecording()
        {
            if (recording && !stopping)
            {
                try
                {
                    // No flags are changed here; they are left to the engine's callbacks that
                    // follow a cancel.
                    Rec.Cancel();
                }
                catch (Exception e)
                {
                    AnotarLogger.ErrorFormat("Error in canceling rec, {0}.", e.Message);
                }
            }
        }

        /// <summary>
        /// 暂停或者是继续录制
        /// </summary>
        public static void PauseOrResume()
        {
            // paused changes only in OnRecPaused and OnRecResume, so the branch follows the last
            // pause state the engine reported, not the last request.
            if (paused)
            {
                ResumeRecording();
            }
            else
            {
                PauseRecording();
            }
        }

        /// <summary>
        /// 对于支持工具条的录制，显示或者隐藏工具条
        /// </summary>
        public static void ShowOrHideToolbar()
        {
            if (null != curRecord &&
                curRecord.HasToolbar)
            {
                try
                {
                    // Toggles by inverting the record's current visibility; the same check and
                    // error logging are in ShowToolbar.
                    curRecord.ShowToolbar(!curRecord.ToolbarVisible);
                }
                catch (Exception e)
                {
                    AnotarLogger.ErrorFormat("Error in show toolbar for current record, {0}, {1}",
                        curRecord.GetType().FullName, e.Message);
                }
            }
        }

        /// <summary>
        /// 获取特定录制对象的输出文件路径
        /// </summary>
        /// <param name="identity">会话标识</param>
        /// <returns>输出路径</returns>
        public static string GetOutputFilePath(string identity)
        {
            // Looks up the session id that OnRecStart registered. An unknown id gives an empty
            // string. Entries are never removed, so ids from earlier sessions still resolve.
            IRecord record = GetUnkonwRecord(identity);

            if (null == record)
            {
                return "";
            }

            return record.RecOptions.OutputFile;
        }

        /// <summary>
        /// 能否显示或者隐藏工具条
        /// </summary>
        public static bool CanShowToolbar
        {
            get { return null != curRecord && curRecord.HasToolbar; }
        }

        /// <summary>
        /// 显示或者隐藏工具条
        /// </summary>
        /// <param name="show">给定显示还是隐藏</param>
        public static void ShowToolbar(bool show)
        {
            if (null != curRecord &&
                curRecord.HasToolbar)
            {
                try
                {
                    curRecord.ShowToolbar(show);
                }
                catch (Exception e)
                {
                    AnotarLogger.ErrorFormat("Error in show toolbar for current record, {0}, {1}",
                        curRecord.GetType().FullName, e.Message);
                }
            }
        }

        #endregion

        #region 摄像头预览
        /// <summary>
        /// 当前正在运行的摄像头
        /// </summary>
        private static Dictionary<int, WebCamDevice> runningWebcams = new Dictionary<int, WebCamDevice>();

        /// <summary>
        /// 操作运行摄像头的锁
        /// </summary>
        private static object webcamMutexObj = new object();

        /// <summary>
        /// 启动特定摄像头的预览
        /// </summary>
        /// <param name="device">摄像头设备</param>
        public static void StartWebcamDevicePreview(WebCamDevice device, bool inPicture = false)
        {
            if (null == device)
            {
                return;
            }

            // Webcams are keyed by Index, so a preview already running on the same index is
            // stopped first, using the stored instance, which may differ from the device passed
            // in.
            WebCamDevice runningDevice = null;
            lock (webcamMutexObj)
            {
                if (runningWebcams.ContainsKey(device.Index))
                {
                    runningDevice = runningWebcams[device.Index];
                }
            }

            if (null != runningDevice)
            {
                StopWebcamDevicePreview(runningDevice);
            }

            try
            {
                // The device is registered only after PreviewStart returns, so a start that throws
                // leaves nothing in runningWebcams.
                device.PreviewStart(inPicture);

                lock (webcamMutexObj)
                {
                    runningWebcams.Add(device.Index, device);
                }
            }
            catch (Exception e)
            {
                AnotarLogger.ErrorFormat("Failed to start webcam device, {0}, {1}, {2}.",
                    device.Name, device.Index, e.Message);
            }
        }

        /// <summary>
        /// 停止特定的设备预览
        /// </summary>
        /// <param name="device">摄像头设备</param>
        public static void StopWebcamDevicePreview(WebCamDevice device)
        {
            if (null == device)
            {
                return;
            }

            try
            {
                // The entry is removed only after PreviewStop returns; if it throws, the device
                // stays registered and StopAll will try it again.
                device.PreviewStop();
                lock (webcamMutexObj)
                {
                    runningWebcams.Remove(device.Index);
                }
            }
            catch (Exception e)
            {
                AnotarLogger.ErrorFormat("Failed to stop webcam device, {0}, {1}, {2}.",
                    device.Name, device.Index, e.Message);
            }
        }
        #endregion

        #region 录制前处理与录制后处理
        /// <summary>
        /// 预处理录制，对录制动作做预处理
        /// </summary>
        /// <param name="record">录制对象</param>
        private static void PreRecordingStart(IRecord record)
        {
        }
        
        /// <summary>
        /// 录制前处理，对录制发生之前的过程做预处理
        /// 1，主程序最小化到托盘
        /// </summary>
        /// <param name="record">当前录制对象</param>
        public static void PreRecording(IRecord record)
        {
            if (null != record)
            {
                // Stores whether the main window was visible before recording, so PostRecording
                // shows the window again only if it was shown before.
                record.ResotoreInterface = Program.MainForm.Visible;
            }
            hiddenUI = false;
            // hiddenUI is reset above on every call and set only when this method hides the
            // window, so PostRecording restores only a window hidden here.
            if (RecorderConfig.RecHideInterface)
            {
                Program.MainForm.Hide();

                hiddenUI = true;

                // Pumps pending window messages and then waits 200 ms, so the hide is processed
                // before the caller goes on.
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(200);
            }
        }

        /// <summary>
        /// 录制后处理，对录制开始后的处理
        /// 只处理主程序的移除至托盘
        /// </summary>
        /// <param name="record"></param>
        public static void PostRecording(IRecord record)
        {
            // The window is restored only when all four conditions hold: the app is not exiting, a
            // record is given, the window was visible before, and this class hid it.
            if (!Program.MainForm.AppExiting &&
                null != record &&
                record.ResotoreInterface &&
                hiddenUI)
            {
                // Cleared before showing, so a repeated PostRecording call does not show the
                // window again.
                hiddenUI = false;

                // Called on the recorder's thread: the window is shown on its own thread (under
                // Mono a form shown from another thread hangs).
                Program.MainForm.InvokeIfRequired(() =>
                {
                    Program.MainForm.ShowActivate(null, true);

                    System.Windows.Forms.Application.DoEvents();
                });
            }
        }

        /// <summary>
        /// 获取默认的输出文件名
        /// </summary>
        /// <param name="prefix">文件名前缀，如果有则以“prefix”_“当前时间‘.后缀’格式命名</param>
        /// <param name="fileFormat">文件格式，这里如“mp4”，也可以是“mp4 （*.mpg）”</param>
        /// <returns>输出文件名</returns>
        public static string GetDefaultOutputFileName(string prefix = "", string fileFormat = "")
        {
            // The format falls back in order: the argument, then the configured output format,
            // then "mp4" when the config value is empty too.
            if (string.IsNullOrEmpty(fileFormat))
            {
                fileFormat = RecorderConfig.OutputVideoFileFormat;
            }

            if (fileFormat == "")
            {
                fileFormat = "mp4";
            }

            string timestr;
            // When the configured folder's drive does not exist, the folder in RecorderConfig is
            // replaced by the default directory, and the new value stays in the config.
            if (!FileDirectoryProcessor.DriveOfPathExist(RecorderConfig.OutputAutoSaveDir))
            {
                AnotarLogger.WarnFormat("Drive of output dir not exists, setting to default: {0}.", RecorderConfig.OutputAutoSaveDir);
                RecorderConfig.OutputAutoSaveDir = FileDirectoryProcessor.DefaultOutputDirectory;
            }

            var offset = DateTimeOffset.Now;
            // Invariant culture keeps the digits fixed across locales. The seven fractional-second
            // digits keep names from calls close together distinct.
            timestr = offset.ToString(@"yyyy-MM-dd__HH-mm-ss__fffffff", System.Globalization.CultureInfo.InvariantCulture);

            // Example: an empty prefix with format "MP4" gives "<timestamp>.mp4", while prefix
            // "Demo" gives "Demo_<timestamp>.mp4"; both are in OutputAutoSaveDir.
            if (string.IsNullOrEmpty(prefix))
            {
                return Path.Combine(RecorderConfig.OutputAutoSaveDir,
                    string.Format("{0}.{1}",
                    timestr,
                    fileFormat.ToLower()));
            }
            else
            {
                // The prefix is passed through FileNameProcessor.RemoveErrorChars before it
                // becomes part of the file name.
                string tmp = FileNameProcessor.RemoveErrorChars(prefix);
                return Path.Combine(RecorderConfig.OutputAutoSaveDir,
                    string.Format("{0}_{1}.{2}",
                    FileNameProcessor.RemoveErrorChars(tmp),
                    timestr,
                    fileFormat.ToLower()));
            }
        }
        #endregion

        #region 录制接口回调函数
        /// <summary>
        /// Called by the engine when a session starts. It links the session id to whatever
        /// curRecord holds at that moment, and the first mapping for an id is kept.
        /// </summary>
        private static void OnRecStart(string identify)
        {
            AnotarLogger.InfoFormat("OnRecStart:{0}", identify);

            lock (recordMutexObj)
            {
                if (!knownRecords.ContainsKey(identify))
                {
                    knownRecords.Add(identify, curRecord);
                }
            }
        }

        /// <summary>
        /// An engine error resets every state flag and curRecord. PostRecording is not called, so a
        /// window hidden by PreRecording stays hidden.
        /// </summary>
        private static void OnRecError(string identify, enumErrorCode erroCode, string message)
        {
            AnotarLogger.ErrorFormat("Rec error: {0}, {1}, {2}.", identify, erroCode.ToString(), message);

            paused = false;
            recording = false;
            stopping = false;
            curRecord = null;
        }

        /// <summary>
        /// stopping is set here and blocks start, pause, resume, stop and cancel until OnRecStopped
        /// or OnRecError clears it.
        /// </summary>
        private static void OnRecStopping(string sessionID, enumRecStopType stopType, string outputFile, long millisecond)
        {
            AnotarLogger.InfoFormat("OnRecStopping, {0}, {1}, {2}, {3}.", sessionID, stopType.ToString(), outputFile, millisecond);

            stopping = true;

            // The engine's final file name replaces the configured one, so GetOutputFilePath
            // returns the file that was actually written.
            if (null != curRecord && !string.IsNullOrEmpty(outputFile))
            {
                curRecord.RecOptions.OutputFile = outputFile;
            }
        }

        private static void OnRecStopped(string identify, enumRecStopType stopType, string outputFile)
        {
            AnotarLogger.InfoFormat("OnRecStopped, {0}, {1}, {2}.", identify, stopType.ToString(), outputFile);

            IRecord stoppedRecord = curRecord;
            curRecord = null;
            recording = false;
            paused = false;
            stopping = false;

            // PostRecording needs the stopped record; curRecord is cleared before the flags let a
            // new recording start.
            PostRecording(stoppedRecord);
        }

        /// <summary>
        /// Sets paused from the engine's report; PauseOrResume reads this flag.
        /// </summary>
        private static void OnRecPaused(string identify, long millisecond)
        {
            AnotarLogger.DebugFormat("OnRecStopping, {0}, {1}.", identify, millisecond);
            paused = true;
        }

        private static void OnRecResume(string identify)
        {
            AnotarLogger.DebugFormat("OnRecResume, {0}.", identify);
            paused = false;
        }
        #endregion

        #region 根据会话标识获取录制对象
        /// <summary>
        /// 查找一个录制对象，能够按会话标识查询
        /// </summary>
        /// <param name="identify">会话标识</param>
        /// <returns>录制对象</returns>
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
        #endregion

        #region 有限制处理
        /// <summary>
        /// 设置试用版本限制
        /// </summary>
        /// <param name="record"></param>
        private static void SetTrialVersionLimit(IRecord record)
        {
            // Nothing is changed for a null record or for a registered (non-trial) copy.
            if (null == record)
            {
                return;
            }

            if (!ConfigFile.Register.IsTrial)
            {
                return;
            }

            // The watermark takes the product name from Global.CommInfo when it is set, and
            // otherwise the localized "FullName" text.
            string infoName = Global.CommInfo?.Name ?? CommUtilities.Lang.Get("FullName", true, false);
            record.RecOptions.WatermarkText = string.Format("{0} - {1}",
                                                            infoName,
                                                            CommUtilities.Lang.Get("trial_title", false, false));


            // Trial recordings are capped at 180000 ms (3 minutes). A ForDuration limit of 60000
            // is kept, a limit of 300000 is cut to 180000, and any other stop type is replaced
            // with the 3-minute duration stop.
            if (record.RecOptions.StopType != enumRecStopType.ForDuration ||
                record.RecOptions.StopForDuration > 180000)
            {
                record.RecOptions.StopType = enumRecStopType.ForDuration;
                record.RecOptions.StopForDuration = 180000;
            }

            ConfigFile.Register.Check(null);
        }
        #endregion

        #region 快捷键
        /// <summary>
        /// 录制快捷键提示
        /// </summary>
        private static void ShowHotkeyReminder(IRecord record)
        {
            // The reminder is skipped for a null record, for a record that does not ask for it,
            // and for a record running in the background.
            if (null == record)
            {
                return;
            }

            if (!record.NeedShowHotkeyReminder)
            {
                return;
            }

            if (record.RunInBackground)
            {
                return;
            }

            bool showReminder = RecorderConfig.RecShowHotkeyReminder;
        }
        #endregion
    }
}
