/*
 * Builds a format-picker panel. Three radio buttons along the bottom choose the Video, Audio or
 * Device group of the shared profile list. A left list shows that group's profiles and a right
 * list shows the selected profile's presets. The constructor only sizes the control and loads
 * data; the child controls are created in OnCreateControl, whose Load handler checks the radio
 * that matches CurProfile's type. Checking a radio fills the profile list, selecting a profile
 * fills the preset list, and clicking a preset replaces CurProfile with a clone narrowed to that
 * preset before the panel's own Click is raised.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.Media.FFMpeg.Resources;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;
using Lang = Zenvitor.CommUtilities.Lang;

namespace Zenvitor.VideoConverter.WControl
{
    /// <summary>
    /// 格式模板面板。
    /// </summary>
    internal class WUCProfile : UserControl
    {
        #region 成员
            
            /// <summary>
            /// Scale factors kept from the constructor; OnCreateControl multiplies the bottom row
            /// height (38) by Y and the profile column width (200) by X.
            /// </summary>
            private readonly PointF _scale;

        #endregion

        #region 属性
            
            /// <summary>
            /// 格式模板信息。
            /// </summary>
            public static Dictionary<string, string> FormatInfomations { get; private set; }

            /// <summary>
            /// 格式模板列表。
            /// </summary>
            private Profile[] Profiles { get; set; }

            /// <summary>
            /// 当前格式模板。
            /// </summary>
            public Profile CurProfile { get; set; }

            /// <summary>
            /// 期望大小。
            /// </summary>
            public Size DesireSize { get; private set; }

            /// <summary>
            /// 获取值一个值，指示当前控件是否显示有用户界面 (UI) 提示。
            /// </summary>
            protected override bool ShowFocusCues
            {
                // Returning false tells WinForms not to draw focus rectangles, even though the
                // handlers below move focus between the two lists.
                get { return false; }
            }

        #endregion

        #region 事件
        
            /// <summary>
            /// 单击时发生。
            /// </summary>
            public event EventHandler Click;

            /// <summary>
            /// 双击时发生。
            /// </summary>
            public event EventHandler DoubleClick;

        #endregion
        
        #region 构造

            /// <summary> 
            /// Constructor.
            /// </summary>
            public WUCProfile(Size maxDesireSize = default(Size), PointF scale = default(PointF))
            {
                // A default Size is (0, 0), which is also IsEmpty, so a caller that passes nothing
                // gets the 576 x 520 upper bound.
                if (maxDesireSize.IsEmpty || maxDesireSize == default(Size))
                {
                    maxDesireSize = new Size(576, 520);
                }
                // An omitted scale likewise becomes 1:1, so the scaled sizes below keep their base
                // values.
                if (scale.IsEmpty || scale == default(PointF))
                {
                    scale = new PointF(1F, 1F);
                }
                _scale = scale;
                // FormatInfomations is static, so each new instance overwrites it for every other
                // instance. The null-conditional chain assigns null when there is no language list
                // or none matches the current name. An exception, such as ToDictionary meeting two
                // keys that differ only in case under the case-insensitive comparer, is swallowed
                // and leaves the previous value in place.
                try
                {
                    FormatInfomations = Lang.LangInfos
                        ?.FirstOrDefault(info => string.Equals(info.LanguageName, Lang.CurrentLanguageName, StringComparison.OrdinalIgnoreCase))
                        ?.GetNodeItems("information")?.ToDictionary(pair => pair.Key, pair => pair.Value, StringComparer.OrdinalIgnoreCase);
                }
                catch { }

                Font = GlobalFonts.Font12;
                DoubleBuffered = ResizeRedraw = true;
                // The transparent-background style is enabled before BackColor is set to
                // Transparent below, because WinForms rejects a transparent BackColor without it.
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                SetStyle(ControlStyles.Opaque, false);
                Margin = Padding = Padding.Empty;
                BackColor = ForeColor = Color.Transparent;
                // The profile array comes from the shared XmlProfiles instance and is only
                // filtered here; the preset click handler clones a profile before changing it.
                Profiles = XmlProfiles.Instance.Profiles;
                // The largest number of profiles in any one type decides how tall the list must
                // be; with no profile array this is 0.
                var maxProfileCount = Profiles?.GroupBy(profile => profile.Type).Max(profiles => profiles.Count()) ?? 0;
                // Height is 37 per row plus 64, with at least two rows, then scaled and capped.
                // For example, a largest group of 10 at scale 1 gives 10 * 37 + 64 = 434, which is
                // under the default 520 cap, and a group of 1 still gives 2 * 37 + 64 = 138. Width
                // is 800 scaled and capped by the maximum, so the defaults give 576.
                DesireSize = new Size(Math.Min(maxDesireSize.Width, Convert.ToInt32(800F * scale.X)),
                                      Math.Min(maxDesireSize.Height, Convert.ToInt32(checked((maxProfileCount < 2 ? 2 : maxProfileCount) * 37 + 64) * scale.Y)));
            }

            /// <summary>
            /// 静态初始化。
            /// </summary>
            public static void StaticInitialize()
            { }

        #endregion

        /// <summary>
        /// Child controls are built here, when the control is first created, rather than in the
        /// constructor. The Load handler is attached before base.OnCreateControl, where a
        /// UserControl raises Load, so the handler runs for this creation. CurProfile is read
        /// without a null check here and in Load, so the owner must assign it before the control
        /// loads.
        /// </summary>
        protected override void OnCreateControl()
        {
            SuspendLayout();

            // Two rows: the lists fill the top, and a fixed strip 38 units high at the bottom
            // holds the three type radios in columns of equal width.
            var tableLayoutPanelMain = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.White,
                RowCount = 2,
                ColumnCount = 3
            };
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanelMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 38F * _scale.Y));
            tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelMain.Paint += (sender, args) =>
            {
                var paintSurface = sender as Control;
                if (paintSurface != null)
                {
                    float xDpi, yDpi;
                    paintSurface.RefreshDpi(out xDpi, out yDpi);
                    Rectangle region = paintSurface.ClientRectangle;
                    var g = args.Graphics;
                    // Draws a shadow strip 6 units high whose top sits 43 units above the bottom,
                    // just over the 38-unit radio row; both offsets are multiplied by the Y value
                    // from RefreshDpi.
                    g.DrawImage(Images.profile_file_shadow, new RectangleF(region.Left, region.Bottom - 43F * yDpi, region.Width, 6F * yDpi));

                    // The divider is drawn in transformed coordinates at x = 200, the same base
                    // width as the profile column. ResetTransform afterwards keeps the transform
                    // from carrying into later drawing on this Graphics.
                    g.ScaleTransform(paintSurface);
                    using (var pen = new Pen(Color.FromArgb(216, 216, 217)))
                        g.DrawLine(pen, region.Left + 200, region.Top, region.Left + 200, region.Bottom);
                    g.ResetTransform();
                }
            };
            Controls.Add(tableLayoutPanelMain);

            // The top row spans all three columns, with a fixed 200-unit profile list on the left
            // and the presets filling the rest.
            var tableLayoutPanelProfilePreset = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 0, 0, 5),
                ColumnCount = 2
            };
            tableLayoutPanelProfilePreset.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200F * _scale.X));
            tableLayoutPanelProfilePreset.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanelMain.Controls.Add(tableLayoutPanelProfilePreset, 0, 0);
            tableLayoutPanelMain.SetColumnSpan(tableLayoutPanelProfilePreset, 3);

            var listProfile = new WImageListBoxProfile
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(0, 12, 0, 7)
            };
            var listPreset = new WImageListBoxPreset
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(1, 0, 0, 0)
            };
            tableLayoutPanelProfilePreset.Controls.AddRange(new Control[] { listProfile, listPreset });

            // When the wheel turns over the profile list while the pointer is over the preset
            // list, focus moves to the preset list and the event is marked handled, so the profile
            // list does not scroll. The pointer is converted from the sender's coordinates to
            // screen coordinates and then to this control's client coordinates before it is tested
            // against the preset list's Bounds.
            listProfile.MouseWheel += (sender, args) =>
            {
                if (listPreset.CanFocus && !listPreset.ContainsFocus)
                {
                    if (listPreset.Bounds.Contains(PointToClient(((Control)sender).PointToScreen(args.Location))))
                    {
                        listPreset.Focus();
                        var e = args as HandledMouseEventArgs;
                        if (e != null)
                        {
                            e.Handled = true;
                        }
                    }
                }
            };
            // Mirror of the handler above, handing the wheel to the profile list.
            listPreset.MouseWheel += (sender, args) =>
            {
                if (listProfile.CanFocus && !listProfile.ContainsFocus)
                {
                    if (listProfile.Bounds.Contains(PointToClient(((Control)sender).PointToScreen(args.Location))))
                    {
                        listProfile.Focus();
                        var e = args as HandledMouseEventArgs;
                        if (e != null)
                        {
                            e.Handled = true;
                        }
                    }
                }
            };

            // Each profile selection reloads the preset list. If the chosen profile matches
            // CurProfile by type and case-insensitive name, and CurProfile carries presets,
            // CurProfile's first preset is selected again, so returning to the current profile
            // keeps the preset picked earlier.
            listProfile.SelectedIndexChanged += (sender, args) =>
            {
                var listBox = sender as ListBox;
                if (listBox != null)
                {
                    listPreset.Item = listBox.SelectedItem as Profile;
                    if (listPreset.Item != null)
                    {
                        if (CurProfile.Presets != null && CurProfile.Presets.Length != 0 && 
							listPreset.Item.Type == CurProfile.Type && 
							string.Equals(listPreset.Item.Name, CurProfile.Name, StringComparison.OrdinalIgnoreCase))
                        {
                            listPreset.SelectedItem = CurProfile.Presets[0];//保证预设不丢
                        }
                    }
                }
            };
            // CurProfile is built from a deep clone, so the shared profile keeps its full preset
            // list. The clone's Presets become just the clicked preset, or null when none is
            // selected. The panel's Click is raised even when no profile is selected, with the
            // panel as sender.
            listPreset.Click += (sender, args) =>
            {
                var listBox = sender as ListBox;
                if (listBox != null)
                {
                    var profile = listProfile.SelectedItem as Profile;
                    if (profile != null)
                    {
                        var template = profile.DeepClone();
                        template.Presets = listPreset.SelectedItem == null
                                               ? null
                                               : new[]
                                                {
                                                        listPreset.SelectedItem as ProfilePreset
                                                 };
                        CurProfile = template;
                    }
                }

                Click?.Invoke(this, args);
            };
            // Double clicks are forwarded with the panel as sender; CurProfile holds whatever the
            // click handler above last set.
            listPreset.DoubleClick += (sender, args) => DoubleClick?.Invoke(this, args);

            var radioProfileVideo = new WImageRadioButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.White,
                HoverBackColor = Color.FromArgb(142, 209, 244),
                DownBackColor = Color.FromArgb(28, 163, 233),
                NormalForeColor = Color.FromArgb(51, 51, 51),
                HoverForeColor = Color.White,
                DownForeColor = Color.White,
                CheckedForeColor = Color.White,
                Text = Lang.Get("video"),
                Font = GlobalFonts.Font14,
                NormalImage = Images.profile_file_video,
                HoverImage = Images.profile_file_video_hover,
                DownImage = Images.profile_file_video_hover,
                NormalImageChecked = Images.profile_file_video_hover,
                TextAlign = ContentAlignment.MiddleRight,
                TextImageRelation = TextImageRelation.ImageBeforeText,
            };
            // CheckedChanged fires on both checking and unchecking, but only the radio that became
            // checked replaces the list's items; both cases then try to select CurProfile. When
            // CurProfile is not in the list (index -1), the first item is selected instead, which
            // raises SelectedIndexChanged and fills the preset list.
            radioProfileVideo.CheckedChanged += (sender, args) =>
            {
                if (((RadioButton)sender).Checked)
                {
                    listProfile.Items = Profiles?.Where(profile => profile.Type == Profile.FormatType.Video).ToArray();
                }
                if (listProfile.CanFocus && !listProfile.ContainsFocus)
                {
                    listProfile.Focus();
                }
                listProfile.SetSelectedProfile(CurProfile);
                if (listProfile.SelectedIndex == -1 && listProfile.Items != null && listProfile.Items.Length != 0)
                {
                    listProfile.SelectedIndex = 0;
                }
            };
            // Video sits in column 0, audio in the middle column 1 with side borders, and device
            // in column 2.
            tableLayoutPanelMain.Controls.Add(radioProfileVideo, 0, 1);

            var radioProfileDevice = new WImageRadioButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.White,
                HoverBackColor = Color.FromArgb(142, 209, 244),
                DownBackColor = Color.FromArgb(28, 163, 233),
                NormalForeColor = Color.FromArgb(51, 51, 51),
                HoverForeColor = Color.White,
                DownForeColor = Color.White,
                CheckedForeColor = Color.White,
                Text = Lang.Get("device"),
                Font = GlobalFonts.Font14,
                NormalImage = Images.profile_file_device,
                HoverImage = Images.profile_file_device_hover,
                DownImage = Images.profile_file_device_hover,
                NormalImageChecked = Images.profile_file_device_hover,
                TextAlign = ContentAlignment.MiddleRight,
                TextImageRelation = TextImageRelation.ImageBeforeText,
            };
            // Same flow as the video radio, filtered to Device profiles.
            radioProfileDevice.CheckedChanged += (sender, args) =>
            {
                if (((RadioButton)sender).Checked)
                {
                    listProfile.Items = Profiles?.Where(profile => profile.Type == Profile.FormatType.Device).ToArray();
                }
                if (listProfile.CanFocus && !listProfile.ContainsFocus)
                {
                    listProfile.Focus();
                }
                listProfile.SetSelectedProfile(CurProfile);
                if (listProfile.SelectedIndex == -1 && listProfile.Items != null && listProfile.Items.Length != 0)
                {
                    listProfile.SelectedIndex = 0;
                }
            };
            tableLayoutPanelMain.Controls.Add(radioProfileDevice, 2, 1);

            var radioProfileAudio = new WImageRadioButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                NormalBackColor = Color.White,
                HoverBackColor = Color.FromArgb(142, 209, 244),
                DownBackColor = Color.FromArgb(28, 163, 233),
                NormalForeColor = Color.FromArgb(51, 51, 51),
                HoverForeColor = Color.White,
                DownForeColor = Color.White,
                CheckedForeColor = Color.White,
                Text = Lang.Get("audio"),
                Font = GlobalFonts.Font14,
                NormalImage = Images.profile_file_audio,
                HoverImage = Images.profile_file_audio_hover,
                DownImage = Images.profile_file_audio_hover,
                NormalImageChecked = Images.profile_file_audio_hover,
                TextAlign = ContentAlignment.MiddleRight,
                TextImageRelation = TextImageRelation.ImageBeforeText,
                BorderColor = Color.FromArgb(216, 216, 217),
                BorderSides = AnchorStyles.Left | AnchorStyles.Right
            };
            // Same flow, filtered to Audio profiles.
            radioProfileAudio.CheckedChanged += (sender, args) =>
            {
                if (((RadioButton)sender).Checked)
                {
                    listProfile.Items = Profiles?.Where(profile => profile.Type == Profile.FormatType.Audio).ToArray();
                }
                if (listProfile.CanFocus && !listProfile.ContainsFocus)
                {
                    listProfile.Focus();
                }
                listProfile.SetSelectedProfile(CurProfile);
                if (listProfile.SelectedIndex == -1 && listProfile.Items != null && listProfile.Items.Length != 0)
                {
                    listProfile.SelectedIndex = 0;
                }
            };
            tableLayoutPanelMain.Controls.Add(radioProfileAudio, 1, 1);

            // Any type other than Audio or Device opens on the video tab. Setting Checked raises
            // CheckedChanged only when the state changes, so the focus and selection steps are
            // repeated here for the case where the radio was already checked.
            Load += (sender, args) =>
            {
                switch (CurProfile.Type)
                {
                    case Profile.FormatType.Audio:
                        radioProfileAudio.Checked = true;
                        break;
                    case Profile.FormatType.Device:
                        radioProfileDevice.Checked = true;
                        break;
                    default:
                        radioProfileVideo.Checked = true;
                        break;
                }
                if (listProfile.CanFocus && !listProfile.ContainsFocus)
                {
                    listProfile.Focus();
                }
                listProfile.SetSelectedProfile(CurProfile);
                if (listProfile.SelectedIndex == -1 && listProfile.Items != null && listProfile.Items.Length != 0)
                {
                    listProfile.SelectedIndex = 0;
                }
            };

            ResumeLayout();
            base.OnCreateControl();
        }
    }
}
