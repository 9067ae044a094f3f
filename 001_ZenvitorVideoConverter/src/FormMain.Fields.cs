/*
 * Holds the form's fixed layout sizes, its control references and its state fields for the
 * convert, download, record and MV tab areas, along with the media file-type filter list and the
 * text of the convert tab controls. AllFormats is built from AllFormatsFilters, so editing the
 * filter array changes both. LoadTextConvert writes to the convert tab control fields, so it needs
 * those fields assigned before it runs.
 */
using System;
using System.Linq;
using Zenvitor.CommUtilities;
using Zenvitor.ScreenRecorder;
using Zenvitor.VideoConverter.Controls.WControl;
using static Zenvitor.VideoConverter.Model.LibDownload;
using Zenvitor.VideoConverter.WControl;
using log4net;

namespace Zenvitor.VideoConverter
{
	internal partial class FormMain : WFormPlayerBase
	{
		public const int TopFrameHeight = 64;

		public const int TopButtonsHeight = 37;

		public const int MiddleButtonsHeight = 36;

		public const int ConvertAreaHeight = 106;

		public const int BottomFrameHeight = 28;

		/// <summary>
		/// Equals the sum of the five band heights above it: 64 + 37 + 36 + 106 + 28 = 271.
		/// Changing any of those heights without updating this value leaves the two out of step.
		/// </summary>
		public const int TotalFixedHeight = 271;

		public const int PlayerAreaWidth = 364;

		public const int PlayerAreaHeight = 315;

		public const int PlayerControlHeight = 45;

		public const int MiddleAddButtonHeight = 28;

		private const string KeyTabConvert = "MainTabConvert";

		private WImageFlowLayoutPanel _panelStartAreaPage;

		private WImagePictureBox _player;

		private WImageTrackBar _trackBarPlay;

		private WImageTrackBar _trackBarVolume;

		private WImageButtonRoundCorner btAdd;

		private WImageButtonRoundCorner btEdit;

		private WImageLabel lblStatus;

		private WImageCheckBox chkShutdown;

		private WImageButton btClear;

		private WImageButton btRemove;

		private WImageCheckBox chkMerge;

		private WImageLabel lblConvertProfile;

		private WImageLabel lblConvertOutput;

		private WImageButtonRoundCorner btSetting;

		private WImageButtonRoundCorner btOpenDir;

		private Action<string[]> ConvertAddFiles;

		private WImageRadioButtonMainTab _btTopFrameConvert;

		private WImageTabPage _tabPageConvert;

		private WImageRadioButtonMainTab _btTopFrameDownload;

		private WImageRadioButtonMainTab _btTopFrameRecord;

		private WImageRadioButtonMainTab _btTopFrameMV;

		private WImageTabPage _tabPageDownload;

		private WImageTabPage _tabPageRecord;

		private WImageTabPage _tabPageMV;

		private bool _forceClose;

		private System.Timers.Timer _timerRefresh;

		private const string KeyTabMV = "MainTabMV";

		private const string KeyTabMVSize = "MainTabMVSize";

		private const string KeyTabMVMusic = "MainTabMVMusic";

		private const string KeyTabMVEffect = "MainTabMVEffect";

		private WImageRadioButtonMvTab btMvEffect;

		private WImageRadioButtonMvTab btMveMusic;

		private WImageRadioButtonMvTab btMvSize;

		private WImageButtonDefault btMvPicMusic;

		private WImageRadioButton rbSizeCustom;

		private WImageLabel lblSizeCustom;

		private WImageLabel lblSizeSetDuration;

		private WImageButtonDefault btSizeCustomSave;

		private WImageButtonDefault btMvPicAdd;

		private WImageButtonDefault btMvPicClear;

		private WImageButtonDefault btMvPreview;

		private WImageButtonDefault btMvSave;

		private WDragListView listViewPictures;

		private WImageRadioButton rbSizeSuggested;

		private WImageLabel lblJobs;

		private const string KeyTabRecord = "MainTabRecord";

		private UCDropDownButton _dropDownRecord;

		private WImageButtonDefault btRemoveSelectedRecord;

		private WImageButtonDefault btConvertRecord;

		private WImageButtonDefault btOpenFolder;

		private WImageButtonDefault btPlayRecord;

		private IRecord _lastRecord;

		private const string KeyTabDownload = "MainTabDownload";

		private static readonly string[] ExcludeSites;

		private WImageLabel labelUrl;

		private WImageButtonDefault btAddToDownload;

		private WImageButtonDefault btAddRangeToDownload;

		private WImageButtonDefault btRemoveSelected;

		private WImageButtonDefault btConvert;

		private WImageButtonDefault btOpenDownloadDir;

		private WImageButtonDefault btPlay;

		private WImageLabel lblStatusDownload;

		private CallBackFunctions _callBackFunctions;

		private bool _findingVideoAdvanced;

		private int _startingFindVideo;

		private int _findingVideo;

		public static string[] AllFormatsFilters
		{
			get
			{
				// Entries alternate between a display name and its semicolon-separated pattern
				// list, giving 13 pairs that end with the localized all-files label and *.*. A new
				// array is built and Lang.Get is called again on every read.
				return new string[]
				{
					"Windows Media Video",
					"*.avi;*.wmv;*.wmp;*.wm;*.asf",
					"Windows Media Audio",
					"*.wma;*.wav;*.aif;*.aifc;*.aiff;*.mid;*.midi;*.rmi",
					"Real",
					"*.rm;*.ram;*.rmvb;*.rpm;*.ra;*.rt;*.rp;*.smi;*.smil;*.scm",
					"MPEG Video",
					"*.mpg;*.mpeg;*.mpe;*.m1v;*.m2v;*.mpv2;*.mp2v;*.dat;*.mp4;*.m4v;*.m4p;*.m4b;*.ts;*.tp;*.tpr;*.pva;*.pss;*.wv;*.evo",
					"MPEG Audio",
					"*.mpa;*.mp2;*.m1a;*.m2a;*.m4a;*.aac;*.m2ts;*.m4r",
					"DVD",
					"*.vob;*.ac3;*.dts;*.mts;*.dv",
					"MP3",
					"*.mp3",
					"CD Tracks",
					"*.cda",
					"Quicktime",
					"*.mov;*.qt;*.mr;*.3gp;*.3gpp;*.3g2;*.3gp2",
					"Flash Files",
					"*.flv;*.f4v",
					"Playlist",
					"*.smpl;*.asx;*.m3u;*.pls;*.wvx;*.wax;*.wmx;*.mpcpl",
					"Others",
					"*.dvr;*.mxf;*.ivf;*.au;*.snd;*.ogm;*.ogg;*.fli;*.flc;*.flic;*.d2v;*.mkv;*.pmp;*.mka;*.smk;*.bik;*.ratdvd;*.roq;*.drc;*.dsm;*.dsv;*.dsa;*.dss;*.mpc;*.divx;*.vp6;*.ape;*.amr;*.flac;*.tta;*.csf",
					Lang.Get("all_files", false, false),
					"*.*"
				};
			}
		}

		/// <summary>
		/// Yields one sorted, duplicate-free pattern string beginning '*.3g2;*.3gp;', since digits
		/// sort before letters under the ordinal case-insensitive comparer.
		/// </summary>
		public static string AllFormats
		{
			get
			{
				// The fold appends each entry that starts with '*.' after a ';', giving
				// ';*.avi;*.wmv;...;*.*'. The leading ';' is then trimmed and the string is split
				// with empty pieces dropped. Next, repeated patterns are removed and the catch-all
				// *.* is excluded. Finally the patterns are ordered case-insensitively and
				// rejoined with ';'.
				return string.Join(";", FormMain.AllFormatsFilters.Aggregate(string.Empty, delegate(string result, string line)
				{
					// Null or empty entries, and display names such as 'Windows Media Video',
					// return the accumulated result unchanged.
					if (!string.IsNullOrEmpty(line) && line.StartsWith("*."))
					{
						return string.Format("{0};{1}", result, line);
					}
					return result;
				}).Trim(new char[]
				{
					';',
					' '
				}).Split(new char[]
				{
					';'
				}, StringSplitOptions.RemoveEmptyEntries).Distinct<string>()
				.Where(s => !"*.*".Equals(s))
				.OrderBy(s => s, StringComparer.OrdinalIgnoreCase)
				.ToArray<string>());
			}
		}

		/// <summary>
		/// Reads every convert tab control field, so it throws NullReferenceException if it runs
		/// before those controls are assigned. The profile and output labels get a ':' appended to
		/// their localized text.
		/// </summary>
		private void LoadTextConvert()
		{
			this.btAdd.Text = Lang.Get("add_files", false, false);
			this.btEdit.Text = Lang.Get("edit", false, false);
			this.lblStatus.Text = Lang.Get("ready", false, false);
			this.chkShutdown.Text = Lang.Get("shutdown_after_convert", false, false);
			this.btClear.Text = Lang.Get("clear_task", false, false);
			this.btRemove.Text = Lang.Get("remove_selected", false, false);
			this.chkMerge.Text = Lang.Get("merger_files", false, false);
			this.lblConvertProfile.Text = Lang.Get("convert_profile", false, false) + ":";
			this.lblConvertOutput.Text = Lang.Get("output_folder", false, false) + ":";
			this.btSetting.Text = Lang.Get("settings", false, false);
			this.btOpenDir.Text = Lang.Get("open", false, false);
		}
	}
}
