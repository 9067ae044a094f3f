/*
 * Enumerates the capture devices once and keeps them in static lists that the recorder reads.
 * InitRecorder always fills the webcam list. It fills the system audio, microphone and audio API
 * lists only when the OS check passes. A repeated call first runs UninitRecorder, and any
 * exception during enumeration is swallowed.
 */
using System;
using System.Collections.Generic;
using Zenvitor.Utils.Record;

namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// 录制程序的环境定义
    /// </summary>
    internal class RecordEnv
    {
        #region 环境是否已初始化

        /// <summary>
        /// Set only after every enumeration in InitRecorder has returned without throwing; a later
        /// InitRecorder call that sees it runs UninitRecorder first.
        /// </summary>
        private static bool inited = false;
        #endregion

        #region 启动前初始化与退出后清理
        /// <summary>
        /// 查找所有的系统设备
        /// </summary>
        public static void InitRecorder()
        {
            if (inited)
            {
                UninitRecorder();
            }

            try
            {
                //获取所有摄像头
                WebCamDevices = Rec.GetWebCams();

                // When this check fails, the three audio lists keep their initial empty lists, so
                // callers can still iterate them without null checks.
                if (CommonUtilities.OSUtils.Is64BitAndOSGreaterThanVista())
                {
                    //枚举系统声卡设备
                    SystemAudioDevices = Rec.GetSystemAudioDevices();

                    //枚举麦克风设备
                    MicrophoneDevices = Rec.GetMicrophoneDevices();

                    //枚举系统API
                    AllSystemAPIs = Rec.GetSysAudioAPIs();
                }

                // Skipped when any enumeration throws, so the flag keeps its previous value and
                // the lists hold whatever was assigned before the failure.
                inited = true;
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// 退出，清理资源
        /// </summary>
        public static void UninitRecorder()
        {
        }
        #endregion

        #region 录制环境相关
        /// <summary>
        /// 系统声卡设备
        /// </summary>
        public static List<AudioDevice> SystemAudioDevices { get; private set; } = new List<AudioDevice>();

        /// <summary>
        /// 麦克风设备
        /// </summary>
        public static List<AudioDevice> MicrophoneDevices { get; private set; } = new List<AudioDevice>();

        /// <summary>
        /// 摄像头设备
        /// </summary>
        public static List<WebCamDevice> WebCamDevices { get; private set; } = new List<WebCamDevice>();

        /// <summary>
        /// 所有系统API
        /// </summary>
        public static List<SysAudioAPI> AllSystemAPIs { get; private set; } = new List<SysAudioAPI>();
        #endregion
    }
}
