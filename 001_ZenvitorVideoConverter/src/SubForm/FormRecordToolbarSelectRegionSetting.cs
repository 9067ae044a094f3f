/*
 * A small top-most dialog lets the user set the width and height of a capture region, either by
 * typing into two numeric up-down boxes or by choosing an entry from a preset combo box. All child
 * controls are built in OnCreateControl and wired together through closures. SelectedRegion is the
 * state they share: every edit writes to it, and its change event drives a refresh that pushes the
 * width, height and matching preset back into the controls. EvenValueOnly turns on a rule that
 * moves odd sizes to an even neighbour and makes the boxes step by 2. The OK and close buttons
 * raise interface events before closing or hiding the form.
 */
namespace Zenvitor.VideoConverter.SubForm
{
    #region usings

    using System;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Zenvitor.CommUtilities;
    using Zenvitor.Infrastructure;
    using Zenvitor.Infrastructure.Extension;
    using Zenvitor.Infrastructure.SystemEx;
    using Zenvitor.Infrastructure.Utility;
    using Zenvitor.ScreenRecorder;
    using Zenvitor.VideoConverter.Controls.WControl;
    using Zenvitor.VideoConverter.Resources;
    using Zenvitor.VideoConverter.WControl;

    #endregion

    /// <summary>
    /// Implements ISelectRegionSettingForm with explicit members that forward to the Form's own
    /// Owner, Visible, bounds, Show and Close, so callers work with the dialog only through that
    /// interface.
    /// </summary>
    internal class FormRecordToolbarSelectRegionSetting : WFormBase, ISelectRegionSettingForm
    {
        #region Fields

        /// <summary>
        /// Backing store for the region; write it through SelectedRegion so that
        /// SelectedRegionChanged is raised.
        /// </summary>
        private Rectangle _selectedRegion;
        private bool _evenValueOnly;

        #endregion

        #region Properties

        public Rectangle SelectedRegion
        {
            get { return _selectedRegion; }
            set
            {
                // The equality check means the event fires only on a real change. This ends the
                // round trip in which refreshUI writes the region's own values into the up-down
                // boxes and their ValueChanged handlers write the same rectangle back.
                if (_selectedRegion != value)
                {
                    _selectedRegion = value;
                    // The handler is copied to a local before the null test, so an unsubscription
                    // between the test and the call cannot leave a null delegate.
                    var handler = SelectedRegionChanged;
                    if (handler != null) handler(this, EventArgs.Empty);
                }
            }
        }

        public bool EvenValueOnly
        {
            get { return _evenValueOnly; }
            set
            {
                if (_evenValueOnly != value)
                {
                    _evenValueOnly = value;
                    var handler = EvenValueOnlyChanged;
                    // Carries the new flag value, although the only subscriber in this class reads
                    // the property instead of the event data.
                    if (handler != null) handler(this, new DataEventArgs<bool>(EvenValueOnly));
                }
            }
        }

        protected override Size DefaultSize
        {
            // Only the width of this default lasts: the Load handler in OnCreateControl replaces
            // the height with a scaled value of 88.
            get { return new Size(620, 124); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// 初始化 <see cref="T:System.Windows.Forms.Form"/> 类的新实例。
        /// </summary>
        public FormRecordToolbarSelectRegionSetting()
        {
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            // Manual placement leaves positioning to the caller, which sets Left and Top through
            // the interface.
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = Color.White;
            // The caption is not shown in a system title bar alone; the custom header panel also
            // paints this Text.
            Text = Lang.Get("RecCommSelectRegion");
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Builds the whole UI when the control is created. EvenValueOnly is read here only for the
        /// initial Increment; later changes reach the boxes through EvenValueOnlyChanged.
        /// </summary>
        protected override void OnCreateControl()
        {
            SuspendLayout();

            // Row 0 is a fixed 30-pixel header and row 1 holds the editing controls in the
            // remaining height.
            var tableLayoutPanel = new WImageTableLayoutPanel { Dock = DockStyle.Fill, RowCount = 2, };
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // The same inherited mouse handlers are attached to the background panels and labels,
            // but not to the input boxes or buttons.
            tableLayoutPanel.MouseDown += OnMouseDownHandler;
            tableLayoutPanel.MouseMove += OnMouseMoveHandler;
            Controls.Add(tableLayoutPanel);

            var wImagePanel = new WImagePanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(72, 84, 100),
                BorderColor = Color.FromArgb(85, 99, 118),
                BorderSides = AnchorStyles.Bottom
            };
            wImagePanel.MouseDown += OnMouseDownHandler;
            wImagePanel.MouseMove += OnMouseMoveHandler;
            wImagePanel.Paint += (sender, args) =>
            {
                var graphics = args.Graphics;
                graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                // The icon and caption coordinates below are given before this extension transform
                // is applied, and ResetTransform afterwards keeps it from affecting later drawing.
                graphics.ScaleTransform(sender as Control);
                using (var bitmap = Icon.ToBitmap())
                    graphics.DrawImage(bitmap, new Rectangle(7, 7, 18, 18));
                using (var solidBrush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                    graphics.DrawString(Text, GlobalFonts.Font12BoldFixed, solidBrush, new Point(30, 8));
                graphics.ResetTransform();
            };
            tableLayoutPanel.Controls.Add(wImagePanel, 0, 0);

            // The position is computed from the panel's current bounds. The Top|Right anchor keeps
            // the 28x28 button at the same gap from the right edge when the panel is resized
            // later.
            var buttonClose = new WImageButton
            {
                Bounds = new Rectangle(wImagePanel.Right - 29, wImagePanel.Top + 1, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Resources.Images.close_normal,
                DownImage = Resources.Images.close_down,
                HoverImage = Resources.Images.close_hover,
            };
            buttonClose.Click += (sender, args) =>
            {
                var handler = CloseButtonClicked;
                if (handler != null) handler(sender, args);
                // A modal dialog is closed, while a modeless one is only hidden so it can be shown
                // again with its state kept.
                if (Modal)
                    Close();
                else
                    Hide();
            };
            // Making this the CancelButton lets Escape follow the same path as a click: it raises
            // the event, then closes or hides the form.
            CancelButton = buttonClose;
            wImagePanel.Controls.Add(buttonClose);

            // The six columns hold, in order, the width label, width box, height label, height
            // box, preset combo and OK button. Only the combo column is percent-sized, so it takes
            // all the leftover width.
            var middleTableLayoutPanel = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(14, 0, 14, 0),
                ColumnCount = 6
            };
            middleTableLayoutPanel.MouseDown += OnMouseDownHandler;
            middleTableLayoutPanel.MouseMove += OnMouseMoveHandler;
            middleTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            middleTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            middleTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            middleTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            middleTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            middleTableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            tableLayoutPanel.Controls.Add(middleTableLayoutPanel, 0, 1);

            var wLabelWidthTitle = new WImageLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(0, 0, 8, 0),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = Lang.Get("width"),
            };
            wLabelWidthTitle.MouseDown += OnMouseDownHandler;
            wLabelWidthTitle.MouseMove += OnMouseMoveHandler;
            middleTableLayoutPanel.Controls.Add(wLabelWidthTitle, 0, 0);

            // Sizes are limited to 2 through 9999 pixels.
            var numberWidth = new WUCUpDownLong
            {
                Dock = DockStyle.Fill,
                Width = 72,
                Margin = new Padding(0, 14, 0, 14),
                Padding = new Padding(4, 0, 0, 0),
                CornerRadius = new ArcRadiusF(4.5f),
                BorderColor = Color.FromArgb(216, 216, 217),
                NormalBackColor = Color.FromArgb(246, 247, 247),
                HoverBackColor = Color.FromArgb(231, 231, 232),
                DownBackColor = Color.FromArgb(216, 216, 217),
                BackColor = Color.FromArgb(246, 247, 247),
                ForeColor = Color.FromArgb(102, 102, 102),
                ImageArrowUp = Images.recording_arrow_up,
                ImageArrowDown = Images.recording_arrow_down,
                MinValue = 2,
                MaxValue = 9999,
                Increment = EvenValueOnly ? 2 : 1,
            };
            middleTableLayoutPanel.Controls.Add(numberWidth, 1, 0);

            var wLabelHeightTitle = new WImageLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(16, 0, 8, 0),
                ForeColor = Color.FromArgb(126, 130, 135),
                TextAlign = ContentAlignment.MiddleCenter,
                Text = Lang.Get("height"),
            };
            wLabelHeightTitle.MouseDown += OnMouseDownHandler;
            wLabelHeightTitle.MouseMove += OnMouseMoveHandler;
            middleTableLayoutPanel.Controls.Add(wLabelHeightTitle, 2, 0);

            var numberHeight = new WUCUpDownLong
            {
                Dock = DockStyle.Fill,
                Width = 72,
                Margin = new Padding(0, 14, 6, 14),
                Padding = new Padding(4, 0, 0, 0),
                CornerRadius = new ArcRadiusF(4.5f),
                BorderColor = Color.FromArgb(216, 216, 217),
                NormalBackColor = Color.FromArgb(246, 247, 247),
                HoverBackColor = Color.FromArgb(231, 231, 232),
                DownBackColor = Color.FromArgb(216, 216, 217),
                BackColor = Color.FromArgb(246, 247, 247),
                ForeColor = Color.FromArgb(102, 102, 102),
                ImageArrowUp = Images.recording_arrow_up,
                ImageArrowDown = Images.recording_arrow_down,
                MinValue = 2,
                MaxValue = 9999,
                Increment = EvenValueOnly ? 2 : 1,
            };
            middleTableLayoutPanel.Controls.Add(numberHeight, 3, 0);

            var comboBoxPresets = new WUCComboBox<string>
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(14),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBorderColor = Color.FromArgb(216, 216, 217),
                NormalBackColor = Color.FromArgb(246, 247, 247),
                HoverBackColor = Color.FromArgb(231, 231, 232),
                DownBackColor = Color.FromArgb(216, 216, 217),
                NormalForeColor = Color.FromArgb(102, 102, 102),

                CornerRadiusDropDown = new ArcRadiusF(4.5f),
                NormalBackColorDropDown = Color.FromArgb(246, 247, 247),
                HoverBackColorDropDown = Color.FromArgb(231, 231, 232),
                DownBackColorDropDown = Color.FromArgb(216, 216, 217),
                NormalForeColorDropDown = Color.FromArgb(102, 102, 102),

                ArrowImage = Resources.Images.arrow_single,
                MaxDropDownItems = 18,
                ItemHeight = 18,
            };
            middleTableLayoutPanel.Controls.Add(comboBoxPresets, 4, 0);

            var primaryScreenSize = Screen.PrimaryScreen.Bounds;
            // The rest of this method treats combo index 0 as the custom entry, index 1 as the
            // full primary screen, and index n+2 as RecordEnv.PresetRegions[n].
            comboBoxPresets.Items.AddRange(RecordEnv.PresetRegions
                .AddHead(Lang.Get("full_screen") + @"(" + primaryScreenSize.Width + @"x" + primaryScreenSize.Height + @")")
                .AddHead(Lang.Get("custom")).ToArray());
            // The initial selection is made before SelectedIndexChanged is subscribed, so it does
            // not change the region.
            if (comboBoxPresets.Items.Count > 0)
                comboBoxPresets.SelectedIndex = 0;
            comboBoxPresets.SelectedIndexChanged += (sender, args) =>
            {
                var comboBox = sender as WUCComboBox<string>;
                if (comboBox != null)
                {
                    var index = comboBox.SelectedIndex;
                    if (index.Between(-1, comboBox.Items.Count))
                    {
                        // Full screen copies the primary screen's position as well as its size.
                        // Index 0 (custom) leaves the region unchanged.
                        if (index == 1)
                            SelectedRegion = Screen.PrimaryScreen.Bounds;
                        else if (index != 0)
                        {
                            // An empty size from GetPresetRegionSize is ignored. Otherwise the new
                            // size keeps the current centre, using integer division. Example: for
                            // region (100,100,800,600) the centre is (500,400), so a 640x480
                            // preset gives (180,160,640,480).
                            var presetSize = RecordEnv.GetPresetRegionSize(comboBox.SelectedItem);
                            if (presetSize != Size.Empty)
                                SelectedRegion = new Rectangle(SelectedRegion.Left + SelectedRegion.Width / 2 -
                                    presetSize.Width / 2, SelectedRegion.Top + SelectedRegion.Height / 2 -
                                        presetSize.Height / 2, presetSize.Width, presetSize.Height);
                        }
                    }
                }
            };

            numberWidth.ValueChanged += (sender, args) =>
            {
                var numberUpDown = sender as WUCUpDownLong;
                if (numberUpDown != null)
                {
                    var valueLong = args.Data;
                    // With EvenValueOnly set, an odd value is moved up by one, or down when that
                    // would exceed MaxValue: 641 becomes 642, but 9999 becomes 9998. The odd value
                    // is never written to the region; only an even value reaches the else branch.
                    if (EvenValueOnly && valueLong % 2 == 1)
                        numberUpDown.Value = ((valueLong + 1) > numberUpDown.MaxValue) ? (valueLong - 1) : (valueLong + 1);
                    else
                        SelectedRegion = new Rectangle(SelectedRegion.Left, SelectedRegion.Top, Convert.ToInt32(valueLong), SelectedRegion.Height);
                }
            };

            // Same rules as the width box, applied to the height, with the top edge held fixed.
            numberHeight.ValueChanged += (sender, args) =>
            {
                var numberUpDown = sender as WUCUpDownLong;
                if (numberUpDown != null)
                {
                    var valueLong = args.Data;
                    if (EvenValueOnly && valueLong % 2 == 1)
                        numberUpDown.Value = ((valueLong + 1) > numberUpDown.MaxValue) ? (valueLong - 1) : (valueLong + 1);
                    else
                        SelectedRegion = new Rectangle(SelectedRegion.Left, SelectedRegion.Top, SelectedRegion.Width, Convert.ToInt32(valueLong));
                }
            };

            // This private event has only this subscriber; it keeps the boxes' step size in line
            // with the flag after creation.
            EvenValueOnlyChanged += (sender, args) =>
            {
                numberWidth.Increment = EvenValueOnly ? 2 : 1;
                numberHeight.Increment = EvenValueOnly ? 2 : 1;
            };

            // Runs only while the form is visible. Because it is also tied to VisibleChanged,
            // showing the form brings the controls up to date with any region set while hidden.
            EventHandler refreshUI = (sender, args) =>
            {
                if (Visible)
                {
                    numberWidth.Value = SelectedRegion.Width;
                    numberHeight.Value = SelectedRegion.Height;
                    if (comboBoxPresets.Items.Count > 0)
                    {
                        // Full screen is matched on exact bounds, so a full-screen-sized region at
                        // another position falls through to the preset lookup.
                        if (SelectedRegion == Screen.PrimaryScreen.Bounds)
                            comboBoxPresets.SelectedIndex = comboBoxPresets.Items.Count > 1 ? 1 : 0;
                        else
                        {
                            // Only the size is compared and the first matching preset wins.
                            // Example: a size equal to PresetRegions[2] selects combo index 4,
                            // falling back to 0 (custom) if the list is shorter.
                            var regionIndex =
                                RecordEnv.PresetRegions.Select((s, i) => new { Size = RecordEnv.GetPresetRegionSize(s), Index = i })
                                    .FirstOrDefault(item => item.Size != Size.Empty && item.Size == SelectedRegion.Size);
                            if (regionIndex != null)
                            {
                                // The combo handler then re-centres the region at the same size,
                                // which gives the same rectangle, so the setter's equality check
                                // raises no further event.
                                comboBoxPresets.SelectedIndex = comboBoxPresets.Items.Count > regionIndex.Index + 2
                                    ? (regionIndex.Index + 2) : 0;
                            }
                            else
                                comboBoxPresets.SelectedIndex = 0;
                        }
                    }
                }
            };
            Load += (sender, args) =>
            {
                float width, height;
                this.RefreshDpi(out width, out height);
                // Height is 88 times the vertical factor from RefreshDpi; for example, a factor of
                // 1.5 gives 132.
                Height = Convert.ToInt32(88 * height);
            };
            // Both the region's change event and the form's visibility change lead to the same
            // refresh.
            SelectedRegionChanged += refreshUI;
            VisibleChanged += refreshUI;

            // Only the close button's tooltip depends on the current language; other texts are set
            // once when they are created.
            Action loadText = () =>
            {
                ToolTip.SetToolTip(buttonClose, Lang.Get("main_tip_close"));
            };
            Lang.CurrentLanguageChangedEventHandler textChanged = (s, a) => loadText();
            Load += (sender, args) =>
            {
                // The subscription is made on Load and removed on FormClosed, so the tooltip
                // follows language changes while the form is open.
                Lang.CurrentLanguageChanged += textChanged;
                loadText();
            };
            FormClosed += (sender, args) => Lang.CurrentLanguageChanged -= textChanged;

            // Besides raising OkButtonClicked, the DialogResult of OK is what a modal caller of
            // ShowDialog gets back.
            var buttonOk = new WImageButtonDefault
            {
                Margin = new Padding(6, 14, 6, 14),
                Text = Lang.Get("ok"),
                DialogResult = System.Windows.Forms.DialogResult.OK
            };
            buttonOk.Click += (sender, args) =>
            {
                var handler = OkButtonClicked;
                if (handler != null) handler(sender, args);
                // Unlike the close button, OK always calls Close, even when the form is modeless.
                Close();
            };
            // Being the AcceptButton lets Enter trigger this button.
            AcceptButton = buttonOk;
            middleTableLayoutPanel.Controls.Add(buttonOk, 5, 0);
            ResumeLayout();
            // Layout resumes only after every child is added, and the base call runs last so the
            // base class sees the finished control tree.
            base.OnCreateControl();
        }

        #endregion

        #region ISelectRegionSettingForm Members

        /// <summary>
        /// 选择的范围改变时触发
        /// </summary>
        public event EventHandler SelectedRegionChanged;

        /// <summary>
        /// 关闭按钮单击时触发
        /// </summary>
        public event EventHandler CloseButtonClicked;

        /// <summary>
        /// 确定按钮单击时触发
        /// </summary>
        public event EventHandler OkButtonClicked;

        /// <summary>
        /// Private and raised only by the EvenValueOnly setter, so the interface does not expose
        /// it.
        /// </summary>
        private event EventHandler<DataEventArgs<bool>> EvenValueOnlyChanged;

        Form ISelectRegionSettingForm.Owner
        {
            get { return Owner; }
            set { Owner = value; }
        }

        bool ISelectRegionSettingForm.Visible
        {
            get { return Visible; }
            set { Visible = value; }
        }

        int ISelectRegionSettingForm.Left
        {
            get { return Left; }
            set { Left = value; }
        }

        int ISelectRegionSettingForm.Top
        {
            get { return Top; }
            set { Top = value; }
        }

        int ISelectRegionSettingForm.Width
        {
            get { return Width; }
            set { Width = value; }
        }

        int ISelectRegionSettingForm.Height
        {
            get { return Height; }
            set { Height = value; }
        }

        /// <summary>
        /// Shows the form modelessly; in that case the close button hides it rather than closing
        /// it.
        /// </summary>
        void ISelectRegionSettingForm.Show()
        {
            Show();
        }

        /// <summary>
        /// Closing also raises FormClosed, which detaches the language-change subscription.
        /// </summary>
        void ISelectRegionSettingForm.Close()
        {
            Close();
        }

        #endregion
    }
}
