/*
 * Holds the recorder's edit, output and recording settings as static properties backed by static
 * fields. It loads them from an INI file in the user's application-data folder and saves them back
 * there. Each change is reported through a PropertyChanged event. LoadConfig points the Ini helper
 * at FileConfig and assigns every property from its key, with a per-key fallback; SaveConfig
 * writes every property back under the same section and key names. Each setter raises the event
 * only when the new value differs from the stored one, so a load notifies just for the settings it
 * actually changes. The event is an instance member, as INotifyPropertyChanged requires, so it
 * hangs on one private instance that the static setters raise it through.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Utils.Record;


namespace Zenvitor.ScreenRecorder
{
    /// <summary>
    /// Used only through its static members: the private constructor leaves the object in instance
    /// as the only one, so callers subscribe through RegisterPropertyChangedHanler instead of
    /// reaching the event directly.
    /// </summary>
    public class RecorderConfig : INotifyPropertyChanged
    {
        /// <summary>
        /// Sole instance; it carries no settings, only the PropertyChanged invocation list that
        /// every static setter fires. Type initialization creates it before any static property can
        /// be read or set.
        /// </summary>
        private static RecorderConfig instance = new RecorderConfig();

        /// <summary>
        /// Resolved once, when the type initializes, to
        /// ApplicationData\CompanyName\ProductName\Config.ini. CompanyName and ProductName come
        /// from the entry assembly's attributes, so changing those attributes moves the file that
        /// LoadConfig and SaveConfig use.
        /// </summary>
        public static readonly string FileConfig = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Application.CompanyName, Application.ProductName, "Config.ini");

        //编辑设置默认值
        private static int editThinLineWidth = 2;    //细线宽度
        /// <summary>
        /// Each static field is the backing store of the property of the same name. Its initializer
        /// holds only until LoadConfig runs, which overwrites every field through its property.
        /// After that, a missing key yields the fallback passed to Ini.Get, which for some keys is
        /// not this initializer.
        /// </summary>
        private static int editMiddleLineWidth = 5;    //中线宽度
        private static int editThickLineWidth = 8;    //粗线宽度
        private static int editHightlightBrushWidth = 12;   //高亮笔宽度

        //输出设置默认值
        private static string outputAutoSaveDir = "";     //自动保存目录
        /// <summary>
        /// String settings are compared with case-sensitive equality in their setters, so changing
        /// "WMV" to "wmv" counts as a change and raises PropertyChanged.
        /// </summary>
        private static string outputVideoFileFormat = "WMV";   //视频文件输出格式

        //录屏设置默认值
        private static bool recHideInterface = true;    //开始录制后隐藏界面
        private static bool recShowHotkeyReminder = true;   //录制倒记时提示是否显示快捷键
        private static bool recShowCountdown = true;     //是否显示录制倒记时提示
        private static bool recBeepOnStartStop = false;  //开始结束录制时是否鸣笛提示
        private static bool recShowBoundary = true;      //录制过程中是否显示边框
        private static bool recShowRecordingToolbar = true;     //是否显示录制工具栏
        private static bool recIncludeMouse = true;      //录制过程中是否显示鼠标
        private static bool recAnimateButtonEnabled = false;   //点击光波鼠标特效
        private static Color recAnimateLeftColor = Color.Red;   //鼠标点击光波左键颜色
        private static Color recAnimateRightColor = Color.Blue;  //鼠标点击光波右键颜色
        private static bool recAnimateClickEnabled = true;    //点击震动特效
        /// <summary>
        /// An integer with no unit fixed by this class; it is saved and loaded as a plain int, and
        /// LoadConfig falls back to 800 when the key is absent.
        /// </summary>
        private static int recAnimateDuration = 800;          //动画时间间隔
        private static bool recHotspotEnabled = true;   //鼠标高亮
        private static Color recHotspotColor = Color.Yellow;   //鼠标高亮颜色
        private static int recHotspotSize = 20;     //鼠标高亮尺寸
        private static bool recDisableScreenSaver = true;   //开始录制时自动关闭屏幕 保护程序
        private static bool recHideDesktopIcons = false;     //隐藏桌面图标
        private static bool recHideSystemTaskbar = false;    //隐藏系统任务栏
        /// <summary>
        /// Starts empty; LoadConfig also falls back to the empty string, so an absent key leaves
        /// this empty.
        /// </summary>
        private static string recVideoCodec = "";    //视频录制采用的编码工具
        private static int recVideoBitrate = 8000;     //视频录制采用的编码位率
        /// <summary>
        /// The 24.0F initializer applies only before loading; LoadConfig's fallback for an absent
        /// key is 0.0F.
        /// </summary>
        private static float recVideoFrameRate = 24.0F;   //视频录制采用的帧率
        private static bool recCompatibleMode = false;   //兼容模式
        private static string recAudioQuality = "Standard";    //录制音质
        private static string recAudioInput = "";     //录音输入设备
        /// <summary>
        /// -1 is both the initializer and LoadConfig's fallback, so -1 here means the key was
        /// absent or -1 was saved.
        /// </summary>
        private static int recLastRecordType = -1;   //上一次录屏类型
        private static string recLastRecordRegion = "";    //上一次录屏区域
        private static string recLastRecordAudioFormat = "";    //上一次录制的临时音频文件格式

        //高级设置 of recorder
        private static bool recDeleteTempFile = true;      //录制编辑完成后删除临时目录内的文件
        /// <summary>
        /// The advanced settings below are loaded and saved with the recording settings under the
        /// Recording section, except OutputTempDir, which uses the Output section.
        /// </summary>
        private static bool recTempInOutputDir = false;    //临时文件保存在指定的输出目录内
        private static string outputTempDir = "";       //临时目录的路径
        private static bool recEnableMoveRegion = true; //启用拖动录制区域
        private static string recPriority = "";  //优先方案
        private static string recAccessibleModeCodec = "";    //同屏录制专用视频录制编码

        /// <summary>
        /// Starting with an empty anonymous delegate means the setters can invoke the event without
        /// a null check. That delegate cannot be unsubscribed, so the list never becomes null even
        /// after every registered handler is removed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// 添加样式改变绑定器.
        /// </summary>
        /// <param name="handler">数据绑定处理方法</param>
        public static void RegisterPropertyChangedHanler(PropertyChangedEventHandler handler)
        {
            // A null handler is skipped. A handler registered twice sits in the list twice and
            // runs twice per change.
            if (handler != null)
            {
                instance.PropertyChanged += handler;
            }
        }

        /// <summary>
        /// 解除样式改变绑定器.
        /// </summary>
        /// <param name="handler">数据绑定处理方法</param>
        public static void UnregisterPropertyChangedHanler(PropertyChangedEventHandler handler)
        {
            // Removing takes out one occurrence, the most recently added one; removing a handler
            // that was never added leaves the list as it was.
            if (handler != null)
            {
                instance.PropertyChanged -= handler;
            }
        }

        //加载配置文件
        public static void LoadConfig()
        {
            // Every Ini.Get below reads from the file named by Ini.IniFilePath, so it is pointed
            // at FileConfig before the first read.
            Ini.IniFilePath = FileConfig;

            //编辑设置
            EditThinLineWidth = Ini.Get("Edit", "ThinLineWidth", 2);
            EditMiddleLineWidth = Ini.Get("Edit", "MiddleLineWidth", 5);
            EditThickLineWidth = Ini.Get("Edit", "ThickLineWidth", 8);
            // The INI key is HighlightBrushWidth while the property, and the name in its change
            // event, is EditHightlightBrushWidth.
            EditHightlightBrushWidth = Ini.Get("Edit", "HighlightBrushWidth", 12);

            //输出设置
            OutputVideoFileFormat = Ini.Get("Output", "VideoFileFormat", "WMV");
            OutputAutoSaveDir = Ini.Get("Output", "AutoSaveDir", "");
            // Only the empty string triggers the fallback here. The fallback directory stays in
            // the property and the next SaveConfig writes it to the file, so later loads read that
            // directory from the key itself.
            if (OutputAutoSaveDir == "")
            {
                OutputAutoSaveDir = FileDirectoryProcessor.DefaultOutputDirectory;
            }
            OutputTempDir = Ini.Get("Output", "TempDir", "");
            // Unlike AutoSaveDir above, both empty and null fall back, here to
            // RecordEnv.DefaultTempDir; as there, the next SaveConfig persists the fallback.
            if (OutputTempDir == "" || OutputTempDir == null)
            {
                OutputTempDir = RecordEnv.DefaultTempDir;
            }

            //录屏设置
            RecHideInterface = Ini.Get("Recording", "HideInterface", true);
            RecShowHotkeyReminder = Ini.Get("Recording", "ShowHotkeyReminder", true);
            RecShowCountdown = Ini.Get("Recording", "ShowCountdown", true);
            RecBeepOnStartStop = Ini.Get("Recording", "BeepOnStartStop", false);
            RecShowBoundary = Ini.Get("Recording", "ShowBoundary", true);
            RecShowRecordingToolbar = Ini.Get("Recording", "ShowRecordingToolbar", true);
            RecIncludeMouse = Ini.Get("Recording", "IncludeMouse", true);
            RecAnimateButtonEnabled = Ini.Get("Recording", "AnimateButtonEnabled", false);
            // Colors fall back to Color.Red and Color.Blue, matching the initializers; how a Color
            // is stored as text is up to the Ini helper.
            RecAnimateLeftColor = Ini.Get("Recording", "AnimateLeftColor", Color.Red);
            RecAnimateRightColor = Ini.Get("Recording", "AnimateRightColor", Color.Blue);
            RecAnimateClickEnabled = Ini.Get("Recording", "AnimateClickEnabled", true);
            RecAnimateDuration = Ini.Get("Recording", "AnimateDuration", 800);
            RecHotspotEnabled = Ini.Get("Recording", "HotspotEnabled", true);
            RecHotspotColor = Ini.Get("Recording", "HotspotColor", Color.Yellow);
            // The fallback here differs from the initializer: with no HotspotSize key, the size
            // becomes 50 after loading, not the initial 20.
            RecHotspotSize = Ini.Get("Recording", "HotspotSize", 50);
            // With no key, loading sets this to false even though the field starts as true.
            RecDisableScreenSaver = Ini.Get("Recording", "DisableScreenSaver", false);
            RecHideDesktopIcons = Ini.Get("Recording", "HideDesktopIcons", false);
            RecHideSystemTaskbar = Ini.Get("Recording", "HideSystemTaskbar", false);
            RecVideoCodec = Ini.Get("Recording", "VideoCodec", "");
            RecVideoBitrate = Ini.Get("Recording", "VideoBitrate", 8000);
            // With no key, the frame rate becomes 0.0F after loading; the 24.0F initializer does
            // not survive the load.
            RecVideoFrameRate = Ini.Get("Recording", "VideoFrameRate", 0.0F);
            RecCompatibleMode = Ini.Get("Recording", "CompatibleMode", false);
            RecAudioQuality = Ini.Get("Recording", "AudioQuality", "Standard");
            RecAudioInput = Ini.Get("Recording", "AudioInput", "");
            // The fallback matches the -1 initializer, so an absent key causes no change event for
            // this property.
            RecLastRecordType = Ini.Get("Recording", "LastRecordType", -1);
            RecLastRecordRegion = Ini.Get("Recording", "LastRecordRegion", "");
            RecLastRecordAudioFormat = Ini.Get("Recording", "LastRecordAudioFormat", "");
            RecDeleteTempFile = Ini.Get("Recording", "DeleteTempFile", true);
            RecTempInOutputDir = Ini.Get("Recording", "TempInOutputDir", false);
            RecEnableMoveRegion = Ini.Get("Recording", "EnableMoveRegion", true);
            // With no key, this becomes "Balance", although the field starts as the empty string.
            RecPriority = Ini.Get("Recording", "Priority", "Balance");
            RecAccessibleModeCodec = Ini.Get("Recording", "AccessibleModeCodec", "");
        }

        //写入配置文件
        public static void SaveConfig()
        {
            // The path is set again before writing, so Ini.Write targets FileConfig whatever path
            // the helper held before this call.
            Ini.IniFilePath = FileConfig;

            //编辑设置
            Ini.Write("Edit", "ThinLineWidth", EditThinLineWidth);
            Ini.Write("Edit", "MiddleLineWidth", EditMiddleLineWidth);
            Ini.Write("Edit", "ThickLineWidth", EditThickLineWidth);
            Ini.Write("Edit", "HighlightBrushWidth", EditHightlightBrushWidth);

            //输出设置
            Ini.Write("Output", "AutoSaveDir", OutputAutoSaveDir);
            Ini.Write("Output", "VideoFileFormat", OutputVideoFileFormat);
            Ini.Write("Output", "TempDir", OutputTempDir);

            //录屏设置
            Ini.Write("Recording", "HideInterface", RecHideInterface);
            Ini.Write("Recording", "ShowHotkeyReminder", RecShowHotkeyReminder);
            Ini.Write("Recording", "ShowCountdown", RecShowCountdown);
            Ini.Write("Recording", "BeepOnStartStop", RecBeepOnStartStop);
            Ini.Write("Recording", "ShowBoundary", RecShowBoundary);
            Ini.Write("Recording", "ShowRecordingToolbar", RecShowRecordingToolbar);
            Ini.Write("Recording", "IncludeMouse", RecIncludeMouse);
            Ini.Write("Recording", "AnimateButtonEnabled", RecAnimateButtonEnabled);
            Ini.Write("Recording", "AnimateLeftColor", RecAnimateLeftColor);
            Ini.Write("Recording", "AnimateRightColor", RecAnimateRightColor);
            Ini.Write("Recording", "AnimateClickEnabled", RecAnimateClickEnabled);
            Ini.Write("Recording", "AnimateDuration", RecAnimateDuration);
            Ini.Write("Recording", "HotspotEnabled", RecHotspotEnabled);
            Ini.Write("Recording", "HotspotColor", RecHotspotColor);
            Ini.Write("Recording", "HotspotSize", RecHotspotSize);
            Ini.Write("Recording", "DisableScreenSaver", RecDisableScreenSaver);
            Ini.Write("Recording", "HideDesktopIcons", RecHideDesktopIcons);
            Ini.Write("Recording", "HideSystemTaskbar", RecHideSystemTaskbar);
            Ini.Write("Recording", "VideoCodec", RecVideoCodec);
            Ini.Write("Recording", "VideoBitrate", RecVideoBitrate);
            // The float is written through its own Write overload; LoadConfig reads it back with a
            // float fallback so the same overload family is used in both directions.
            Ini.Write("Recording", "VideoFrameRate", RecVideoFrameRate);
            Ini.Write("Recording", "CompatibleMode", RecCompatibleMode);
            Ini.Write("Recording", "AudioQuality", RecAudioQuality);
            Ini.Write("Recording", "AudioInput", RecAudioInput);
            Ini.Write("Recording", "LastRecordType", RecLastRecordType);
            Ini.Write("Recording", "LastRecordRegion", RecLastRecordRegion);
            Ini.Write("Recording", "LastRecordAudioFormat", RecLastRecordAudioFormat);
            Ini.Write("Recording", "DeleteTempFile", RecDeleteTempFile);
            Ini.Write("Recording", "TempInOutputDir", RecTempInOutputDir);
            Ini.Write("Recording", "EnableMoveRegion", RecEnableMoveRegion);
            Ini.Write("Recording", "Priority", RecPriority);
            Ini.Write("Recording", "AccessibleModeCodec", RecAccessibleModeCodec);
        }

        //禁止实例化类
        private RecorderConfig() { }

        /// <summary>
        /// Every property below follows this pattern. The getter returns the static field, and the
        /// setter stores a new value and raises PropertyChanged, named after the property, only
        /// when it differs. Assigning the current value therefore notifies no one.
        /// </summary>
        public static int EditThinLineWidth
        {
            set
            {
                if (editThinLineWidth != value)
                {
                    editThinLineWidth = value;
                    // The sender is null because the setter is static, so handlers identify the
                    // setting by PropertyName alone. Handlers run synchronously before the setter
                    // returns. If one throws, the rest are not called, and the exception reaches
                    // whoever set the property, including LoadConfig.
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("EditThinLineWidth"));
                }
            }
            get
            {
                return editThinLineWidth;
            }
        }

        public static int EditMiddleLineWidth
        {
            set
            {
                if (editMiddleLineWidth != value)
                {
                    editMiddleLineWidth = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("EditMiddleLineWidth"));
                }
            }
            get
            {
                return editMiddleLineWidth;
            }
        }

        public static int EditThickLineWidth
        {
            set
            {
                if (editThickLineWidth != value)
                {
                    editThickLineWidth = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("EditThickLineWidth"));
                }
            }
            get
            {
                return editThickLineWidth;
            }
        }

        /// <summary>
        /// Bindings and handlers must use this property's spelling, EditHightlightBrushWidth, not
        /// the HighlightBrushWidth spelling of its INI key.
        /// </summary>
        public static int EditHightlightBrushWidth
        {
            set
            {
                if (editHightlightBrushWidth != value)
                {
                    editHightlightBrushWidth = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("EditHightlightBrushWidth"));
                }
            }
            get
            {
                return editHightlightBrushWidth;
            }
        }

        /// <summary>
        /// The setter accepts any string, empty or null included; replacing an empty value with the
        /// default directory happens only in LoadConfig.
        /// </summary>
        public static string OutputAutoSaveDir
        {
            set
            {
                if (outputAutoSaveDir != value)
                {
                    outputAutoSaveDir = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("OutputAutoSaveDir"));
                }
            }
            get
            {
                return outputAutoSaveDir;
            }
        }

        public static string OutputVideoFileFormat
        {
            set
            {
                if (outputVideoFileFormat != value)
                {
                    outputVideoFileFormat = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("OutputVideoFileFormat"));
                }
            }
            get
            {
                return outputVideoFileFormat;
            }
        }

        public static bool RecHideInterface
        {
            set
            {
                if (recHideInterface != value)
                {
                    recHideInterface = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecHideInterface"));
                }
            }
            get
            {
                return recHideInterface;
            }
        }

        public static bool RecShowHotkeyReminder
        {
            set
            {
                if (recShowHotkeyReminder != value)
                {
                    recShowHotkeyReminder = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecShowHotkeyReminder"));
                }
            }
            get
            {
                return recShowHotkeyReminder;
            }
        }

        public static bool RecShowCountdown
        {
            set
            {
                if (recShowCountdown != value)
                {
                    recShowCountdown = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecShowCountdown"));
                }
            }
            get
            {
                return recShowCountdown;
            }
        }

        public static bool RecBeepOnStartStop
        {
            set
            {
                if (recBeepOnStartStop != value)
                {
                    recBeepOnStartStop = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecBeepOnStartStop"));
                }
            }
            get
            {
                return recBeepOnStartStop;
            }
        }

        public static bool RecShowBoundary
        {
            set
            {
                if (recShowBoundary != value)
                {
                    recShowBoundary = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecShowBoundary"));
                }
            }
            get
            {
                return recShowBoundary;
            }
        }

        public static bool RecShowRecordingToolbar
        {
            set
            {
                if (recShowRecordingToolbar != value)
                {
                    recShowRecordingToolbar = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecShowRecordingToolbar"));
                }
            }
            get
            {
                return recShowRecordingToolbar;
            }
        }

        public static bool RecIncludeMouse
        {
            set
            {
                if (recIncludeMouse != value)
                {
                    recIncludeMouse = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecIncludeMouse"));
                }
            }
            get
            {
                return recIncludeMouse;
            }
        }

        public static bool RecAnimateButtonEnabled
        {
            set
            {
                if (recAnimateButtonEnabled != value)
                {
                    recAnimateButtonEnabled = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecAnimateButtonEnabled"));
                }
            }
            get
            {
                return recAnimateButtonEnabled;
            }
        }

        /// <summary>
        /// Color's == compares more than the ARGB value. For example, Color.FromArgb(255, 255, 0,
        /// 0) is not equal to Color.Red, so assigning it over Color.Red still raises
        /// PropertyChanged.
        /// </summary>
        public static Color RecAnimateLeftColor
        {
            set
            {
                if (recAnimateLeftColor != value)
                {
                    recAnimateLeftColor = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecAnimateLeftColor"));
                }
            }
            get
            {
                return recAnimateLeftColor;
            }
        }

        public static Color RecAnimateRightColor
        {
            set
            {
                if (recAnimateRightColor != value)
                {
                    recAnimateRightColor = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecAnimateRightColor"));
                }
            }
            get
            {
                return recAnimateRightColor;
            }
        }

        public static bool RecAnimateClickEnabled
        {
            set
            {
                if (recAnimateClickEnabled != value)
                {
                    recAnimateClickEnabled = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecAnimateClickEnabled"));
                }
            }
            get
            {
                return recAnimateClickEnabled;
            }
        }

        /// <summary>
        /// No range check is made: zero or a negative value is stored and saved as given.
        /// </summary>
        public static int RecAnimateDuration
        {
            set
            {
                if (recAnimateDuration != value)
                {
                    recAnimateDuration = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecAnimateDuration"));
                }
            }
            get
            {
                return recAnimateDuration;
            }
        }

        public static bool RecHotspotEnabled
        {
            set
            {
                if (recHotspotEnabled != value)
                {
                    recHotspotEnabled = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecHotspotEnabled"));
                }
            }
            get
            {
                return recHotspotEnabled;
            }
        }

        public static Color RecHotspotColor
        {
            set
            {
                if (recHotspotColor != value)
                {
                    recHotspotColor = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecHotspotColor"));
                }
            }
            get
            {
                return recHotspotColor;
            }
        }

        /// <summary>
        /// As with the other numeric settings, any int is accepted and saved unchanged; LoadConfig
        /// supplies 50 only when the key is missing.
        /// </summary>
        public static int RecHotspotSize
        {
            set
            {
                if (recHotspotSize != value)
                {
                    recHotspotSize = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecHotspotSize"));
                }
            }
            get
            {
                return recHotspotSize;
            }
        }

        public static bool RecDisableScreenSaver
        {
            set
            {
                if (recDisableScreenSaver != value)
                {
                    recDisableScreenSaver = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecDisableScreenSaver"));
                }
            }
            get
            {
                return recDisableScreenSaver;
            }
        }

        public static bool RecHideDesktopIcons
        {
            set
            {
                if (recHideDesktopIcons != value)
                {
                    recHideDesktopIcons = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecHideDesktopIcons"));
                }
            }
            get
            {
                return recHideDesktopIcons;
            }
        }

        public static bool RecHideSystemTaskbar
        {
            set
            {
                if (recHideSystemTaskbar != value)
                {
                    recHideSystemTaskbar = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecHideSystemTaskbar"));
                }
            }
            get
            {
                return recHideSystemTaskbar;
            }
        }

        /// <summary>
        /// String inequality treats null and "" as different values, so replacing "" with null, or
        /// the reverse, raises a change.
        /// </summary>
        public static string RecVideoCodec
        {
            set
            {
                if (recVideoCodec != value)
                {
                    recVideoCodec = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecVideoCodec"));
                }
            }
            get
            {
                return recVideoCodec;
            }
        }

        /// <summary>
        /// LoadConfig's fallback of 8000 equals the initializer, so a file without this key leaves
        /// the bitrate unchanged and silent.
        /// </summary>
        public static int RecVideoBitrate
        {
            set
            {
                if (recVideoBitrate != value)
                {
                    recVideoBitrate = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecVideoBitrate"));
                }
            }
            get
            {
                return recVideoBitrate;
            }
        }

        /// <summary>
        /// The float comparison is exact. Setting 24.0F over 24.0F raises nothing, but NaN never
        /// equals itself, so assigning NaN raises PropertyChanged every time, even when the field
        /// already holds NaN.
        /// </summary>
        public static float RecVideoFrameRate
        {
            set
            {
                if (recVideoFrameRate != value)
                {
                    recVideoFrameRate = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecVideoFrameRate"));
                }
            }
            get
            {
                return recVideoFrameRate;
            }
        }

        public static bool RecCompatibleMode
        {
            set
            {
                if (recCompatibleMode != value)
                {
                    recCompatibleMode = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecCompatibleMode"));
                }
            }
            get
            {
                return recCompatibleMode;
            }
        }

        /// <summary>
        /// The initializer and LoadConfig's fallback are both "Standard"; any other string is
        /// stored as given, with case significant in the comparison.
        /// </summary>
        public static string RecAudioQuality
        {
            set
            {
                if (recAudioQuality != value)
                {
                    recAudioQuality = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecAudioQuality"));
                }
            }
            get
            {
                return recAudioQuality;
            }
        }

        public static string RecAudioInput
        {
            set
            {
                if (recAudioInput != value)
                {
                    recAudioInput = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecAudioInput"));
                }
            }
            get
            {
                return recAudioInput;
            }
        }

        /// <summary>
        /// Holds an int whose meaning this class does not define; -1 is what both the initializer
        /// and an absent key give.
        /// </summary>
        public static int RecLastRecordType
        {
            set
            {
                if (recLastRecordType != value)
                {
                    recLastRecordType = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecLastRecordType"));
                }
            }
            get
            {
                return recLastRecordType;
            }
        }

        /// <summary>
        /// Kept as an opaque string; this class neither parses nor checks the region text, it only
        /// stores, compares and saves it.
        /// </summary>
        public static string RecLastRecordRegion
        {
            set
            {
                if (recLastRecordRegion != value)
                {
                    recLastRecordRegion = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecLastRecordRegion"));
                }
            }
            get
            {
                return recLastRecordRegion;
            }
        }

        public static string RecLastRecordAudioFormat
        {
            set
            {
                if (recLastRecordAudioFormat != value)
                {
                    recLastRecordAudioFormat = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecLastRecordAudioFormat"));
                }
            }
            get
            {
                return recLastRecordAudioFormat;
            }
        }

        public static bool RecDeleteTempFile
        {
            set
            {
                if (recDeleteTempFile != value)
                {
                    recDeleteTempFile = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecDeleteTempFile"));
                }
            }
            get
            {
                return recDeleteTempFile;
            }
        }

        /// <summary>
        /// Stored independently of OutputTempDir; this class does not derive one setting from the
        /// other.
        /// </summary>
        public static bool RecTempInOutputDir
        {
            set
            {
                if (recTempInOutputDir != value)
                {
                    recTempInOutputDir = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecTempInOutputDir"));
                }
            }
            get
            {
                return recTempInOutputDir;
            }
        }

        /// <summary>
        /// Assigned during LoadConfig after OutputAutoSaveDir. A null or empty key there is
        /// replaced by RecordEnv.DefaultTempDir, while this setter itself accepts null or empty.
        /// </summary>
        public static string OutputTempDir
        {
            set
            {
                if (outputTempDir != value)
                {
                    outputTempDir = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("OutputTempDir"));
                }
            }
            get
            {
                return outputTempDir;
            }
        }

        /// <summary>
        /// LoadConfig's fallback of true matches the initializer, so an absent key raises no change
        /// for this setting.
        /// </summary>
        public static bool RecEnableMoveRegion
        {
            set
            {
                if (recEnableMoveRegion != value)
                {
                    recEnableMoveRegion = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecEnableMoveRegion"));
                }
            }
            get
            {
                return recEnableMoveRegion;
            }
        }

        /// <summary>
        /// The PropertyChanged name raised here is RecPriority, matching the property, while the
        /// INI key is Priority under the Recording section.
        /// </summary>
        public static string RecPriority
        {
            set
            {
                if (recPriority != value)
                {
                    recPriority = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecPriority"));
                }
            }
            get
            {
                return recPriority;
            }
        }

        /// <summary>
        /// The last setting LoadConfig assigns and SaveConfig writes; an empty string is both its
        /// initializer and its fallback.
        /// </summary>
        public static string RecAccessibleModeCodec
        {
            set
            {
                if (recAccessibleModeCodec != value)
                {
                    recAccessibleModeCodec = value;
                    instance.PropertyChanged(null, new PropertyChangedEventArgs("RecAccessibleModeCodec"));
                }
            }
            get
            {
                return recAccessibleModeCodec;
            }
        }
    }
}
