/*
 * Builds and runs a modal preferences dialog that edits a working copy of the application settings
 * rather than Program.AppSettings itself. The constructor creates that copy, and OnCreateControl
 * builds the whole control tree: a drawn title bar, a grid of folder boxes, check boxes and a
 * processor count, and a bottom row of Default, OK and Cancel buttons. Load copies
 * Program.AppSettings into the copy and fills the controls. Default resets the copy and refills
 * the controls, and OK checks both folder paths before closing. FormClosed writes every control
 * back into the copy on any kind of close, so a caller has to check DialogResult before using
 * Settings.
 */
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.SubForm
{
    /// <summary>
    /// Borderless-style dialog built on WFormBase whose controls are all created in code in
    /// OnCreateControl, with no designer file; the only state kept past that method is the Settings
    /// copy and the four folder controls held in fields.
    /// </summary>
    internal class FormPreferences : WFormBase
    {
        /// <summary>
        /// Gives the form a starting size of 640 by 358 pixels when no size is set by the caller.
        /// </summary>
        protected override Size DefaultSize
        {
            get { return new Size(640, 358); }
        }

        /// <summary>
        /// Working copy of the settings that this dialog reads from and writes to; Load fills it
        /// from Program.AppSettings, Default calls Reset on it, and FormClosed overwrites it from
        /// the controls, so after the dialog closes it holds whatever the controls last showed.
        /// </summary>
        public Component.ConfigFile.Settings Settings { get; private set; }

        /// <summary>
        /// The recorder's settings (RecorderConfig); the caller saves them after OK.
        /// </summary>
        public RecorderConfigFile RecorderSettings { get; } = new RecorderConfigFile();

        /// <summary>
        /// Holds no state of its own; Save only forwards to the static
        /// ScreenRecorder.RecorderConfig.SaveConfig, so saving through any instance has the same
        /// effect.
        /// </summary>
        internal class RecorderConfigFile
        {
            public void Save()
            {
                ScreenRecorder.RecorderConfig.SaveConfig();
            }
        }

        // The folder boxes and their hosts are read by the handlers that OnCreateControl attaches.
        private WImageTextBox textBoxConvertFolder;
        private WImageTextBox textBoxSnapshotFolder;
        /// <summary>
        /// The host panels, not the text boxes, are what the OK handler anchors its "invalid
        /// directory" tool tip to, so the tip appears just below the framed box.
        /// </summary>
        private Controls.WControl.WImagePanel panelHostConvertFolder;
        private Controls.WControl.WImagePanel panelHostSnapshotFolder;

        /// <summary>
        /// Sets the window behaviour and title before any controls exist; the title bar's Paint
        /// handler reads Text at paint time, so the title drawn there is this localized string.
        /// </summary>
        public FormPreferences()
        {
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            BackColor = Color.White;
            Text = Languages.Get("preferences");

            // Settings is created here so the property is never null, even before Load has copied
            // the application values into it.
            Settings = new Component.ConfigFile.Settings() { ReadOnly = true };
        }

        /// <summary>
        /// Creates every child control once, when the form's handle is first created. Layout is
        /// suspended while controls are added so the nested table panels are arranged in one pass.
        /// The base method is called last: a Form raises Load from its OnCreateControl, so the Load
        /// handler attached below is already in place when it fires.
        /// </summary>
        protected override void OnCreateControl()
        {
            SuspendLayout();

            {
                // Three rows: a 30-pixel title bar, a content area that takes all remaining
                // height, and a 48-pixel row for the bottom buttons.
                var layout = new WImageTableLayoutPanel()
                {
                    Dock = DockStyle.Fill,
                    RowCount = 3,
                };
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
                layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 48));

                // The same MouseDown and MouseMove pair is attached to each panel that covers the
                // form's surface, so presses and moves over those panels still reach the form's
                // own handlers instead of stopping at the child control.
                layout.MouseDown += OnMouseDownHandler;
                layout.MouseMove += OnMouseMoveHandler;
                Controls.Add(layout);

                {
                    var panel = new WImagePanel()
                    {
                        Dock = DockStyle.Fill,
                        BackColor = Color.FromArgb(72, 84, 100),
                        BorderColor = Color.FromArgb(85, 99, 118),
                        BorderSides = AnchorStyles.Bottom,
                    };
                    panel.MouseDown += OnMouseDownHandler;
                    panel.MouseMove += OnMouseMoveHandler;
                    // Draws the form icon at 18 by 18 pixels and the title text in the bar's own
                    // coordinates. ResetTransform at the end clears the transform set by
                    // ScaleTransform, so it does not carry over to later drawing on the same
                    // Graphics.
                    panel.Paint += (sender, args) =>
                    {
                        var graphics = args.Graphics;
                        graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                        graphics.ScaleTransform(sender as Control);

                        // Icon.ToBitmap returns a new bitmap on each paint, so the using block
                        // disposes it after drawing.
                        using (var icon = Icon.ToBitmap())
                        {
                            graphics.DrawImage(icon, new Rectangle(7, 7, 18, 18));
                        }
                        using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                        {
                            graphics.DrawString(Text, Infrastructure.GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                        }
                        graphics.ResetTransform();
                    };
                    layout.Controls.Add(panel, 0, 0);

                    // The position is taken from the panel's bounds at creation time, and the Top
                    // and Right anchor then keeps the same distance from the right edge as the bar
                    // resizes. For example, a 640-pixel-wide bar puts the 28-pixel button at x
                    // 611, ending one pixel short of the edge.
                    var buttonClose = new WImageButton()
                    {
                        Bounds = new Rectangle(panel.Right - 29, panel.Top + 1, 28, 28),
                        Anchor = AnchorStyles.Top | AnchorStyles.Right,
                        NormalImage = Images.close_normal,
                        DownImage = Images.close_down,
                        HoverImage = Images.close_hover,
                    };
                    buttonClose.Click += (sender, args) => { Close(); };
                    // Making the close button the CancelButton lets Escape click it, which reaches
                    // the same Close call as a mouse click.
                    CancelButton = buttonClose;
                    panel.Controls.Add(buttonClose);
                }

                // Bottom strip in row 2 that holds the three action buttons and passes mouse input
                // on like the other covering panels.
                var panelButton = new WImagePanel() { Dock = DockStyle.Fill };
                panelButton.MouseDown += OnMouseDownHandler;
                panelButton.MouseMove += OnMouseMoveHandler;
                layout.Controls.Add(panelButton, 0, 2);

                // The three 100-pixel buttons leave 16-pixel margins at both ends. Default sits at
                // Left + 16, OK spans Right − 222 to Right − 122, and Cancel spans Right − 116 to
                // Right − 16, which leaves a 6-pixel gap between OK and Cancel.
                var buttonDefault = new WImageButtonRoundCorner()
                {
                    Bounds = new Rectangle(panelButton.Left + 16, 0, 100, 32),
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                    Padding = new Padding(2),
                    CornerRadius = new ArcRadiusF(4.5f),
                    NormalBackColor = Color.FromArgb(89, 94, 100),
                    HoverBackColor = Color.FromArgb(28, 163, 233),
                    DownBackColor = Color.FromArgb(23, 134, 191),
                    NormalForeColor = Color.FromArgb(205, 207, 210),
                    HoverForeColor = Color.FromArgb(255, 255, 255),
                    DownForeColor = Color.FromArgb(209, 231, 242),
                    Text = Languages.Get("default"),
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                // OK has no DialogResult of its own; its Click handler sets DialogResult only
                // after both folders pass the check, so an invalid path keeps the dialog open.
                var buttonOk = new WImageButtonRoundCorner()
                {
                    Bounds = new Rectangle(panelButton.Right - 222, 0, 100, 32),
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                    Padding = new Padding(2),
                    CornerRadius = new ArcRadiusF(4.5f),
                    NormalBackColor = Color.FromArgb(78, 90, 108),
                    HoverBackColor = Color.FromArgb(28, 163, 233),
                    DownBackColor = Color.FromArgb(23, 134, 191),
                    NormalForeColor = Color.FromArgb(205, 207, 210),
                    HoverForeColor = Color.FromArgb(255, 255, 255),
                    DownForeColor = Color.FromArgb(209, 231, 242),
                    Text = Languages.Get("ok"),
                    TextAlign = ContentAlignment.MiddleCenter,
                };
                // Cancel closes the modal dialog through its DialogResult alone, without a Click
                // handler; FormClosed still runs afterwards and copies the controls into Settings.
                var buttonCancel = new WImageButtonRoundCorner()
                {
                    Bounds = new Rectangle(panelButton.Right - 116, 0, 100, 32),
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                    Padding = new Padding(2),
                    CornerRadius = new ArcRadiusF(4.5f),
                    NormalBackColor = Color.FromArgb(89, 94, 100),
                    HoverBackColor = Color.FromArgb(28, 163, 233),
                    DownBackColor = Color.FromArgb(23, 134, 191),
                    NormalForeColor = Color.FromArgb(205, 207, 210),
                    HoverForeColor = Color.FromArgb(255, 255, 255),
                    DownForeColor = Color.FromArgb(209, 231, 242),
                    Text = Languages.Get("cancel"),
                    TextAlign = ContentAlignment.MiddleCenter,
                    DialogResult = DialogResult.Cancel,
                };

                panelButton.Controls.AddRange(new Control[] { buttonDefault, buttonOk, buttonCancel, });

                {
                    // Row 0 holds the close-confirmation check box and row 1 the convert group,
                    // both sized to their content; the 100% third row takes up any leftover
                    // height.
                    var layoutGeneral = new WImageTableLayoutPanel()
                    {
                        Dock = DockStyle.Fill,
                        Margin = new Padding(16, 20, 16, 8),
                        RowCount = 3,
                    };
                    layoutGeneral.MouseDown += OnMouseDownHandler;
                    layoutGeneral.MouseMove += OnMouseMoveHandler;
                    layoutGeneral.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    layoutGeneral.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                    layoutGeneral.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                    layout.Controls.Add(layoutGeneral, 0, 1);

                    var chkConfirmOnClose = new WImageCheckBox()
                    {
                        Dock = DockStyle.Left,
                        AutoSize = true,
                        Margin = new Padding(2),
                        ForeColor = Color.FromArgb(51, 51, 51),
                        CheckedColor = Color.FromArgb(51, 51, 51),
                        CheckBoxColor = Color.FromArgb(216, 216, 217),
                        CheckBoxBackColor = Color.FromArgb(246, 247, 247),
                        Text = Languages.Get("confirm_close"),
                    };

                    layoutGeneral.Controls.Add(chkConfirmOnClose, 0, 0);

                    // Inside an AutoSize row this Height of 184 sets how tall the group is. The
                    // six fixed rows of the inner table total 156 pixels, and the caption, the
                    // padding and the last filler row share the rest.
                    var groupConvert = new GroupBox()
                    {
                        Dock = DockStyle.Fill,
                        Height = 184,
                        Margin = new Padding(2, 8, 2, 2),
                        FlatStyle = FlatStyle.Flat,
                        Padding = new Padding(12, 4, 12, 1),
                        Text = Languages.Get("convert"),
                        Font = Infrastructure.GlobalFonts.Font12,
                        ForeColor = Color.FromArgb(51, 51, 51),
                    };
                    layoutGeneral.Controls.Add(groupConvert, 0, 1);

                    {
                        // Column 0 sizes to the labels, column 1 stretches the folder boxes, and
                        // column 2 sizes to the browse buttons. Rows 0 and 1 hold the two folders,
                        // rows 2 to 4 the check boxes, row 5 the processor row, and row 6 fills
                        // the remaining height.
                        var layoutConvert = new WImageTableLayoutPanel()
                        {
                            Dock = DockStyle.Fill,
                            RowCount = 7,
                            ColumnCount = 3,
                        };
                        layoutConvert.MouseDown += OnMouseDownHandler;
                        layoutConvert.MouseMove += OnMouseMoveHandler;
                        layoutConvert.RowStyles.Add(new RowStyle(SizeType.Absolute, 27));
                        layoutConvert.RowStyles.Add(new RowStyle(SizeType.Absolute, 27));
                        layoutConvert.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
                        layoutConvert.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
                        layoutConvert.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
                        layoutConvert.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
                        layoutConvert.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        layoutConvert.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                        layoutConvert.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                        layoutConvert.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                        groupConvert.Controls.Add(layoutConvert);

                        {
                            var labelConvertFolder = new WImageLabel()
                            {
                                AutoSize = true,
                                Dock = DockStyle.Fill,
                                Font = Infrastructure.GlobalFonts.Font12,
                                ForeColor = Color.FromArgb(51, 51, 51),
                                TextAlign = ContentAlignment.MiddleLeft,
                                Text = Languages.Get("convert_folder") + ":",
                            };
                            layoutConvert.Controls.Add(labelConvertFolder, 0, 0);

                            // Read-only, so the text changes only through the browse dialog,
                            // SetControls, or normalisation in Validated.
                            textBoxConvertFolder = new WImageTextBox()
                            {
                                ReadOnly = true,
                                Dock = DockStyle.Fill,
                                BorderStyle = BorderStyle.None,
                                BackColor = Color.FromArgb(246, 247, 247),
                                ForeColor = Color.FromArgb(51, 51, 51),
                            };
                            // Keeps the tool tip equal to the full path, which may be wider than
                            // the box can show.
                            textBoxConvertFolder.TextChanged += (sender, args) =>
                            {
                                ToolTip.SetToolTip(sender as Control, (sender as Control).Text);
                            };
                            // Turns the text into an absolute path when the box loses focus, for
                            // example resolving a relative path against the current directory.
                            // DirectoryInfo throws on an empty or badly formed path, and the empty
                            // catch then leaves the text as it was.
                            textBoxConvertFolder.Validated += (sender, args) =>
                            {
                                try
                                {
                                    (sender as Control).Text = new DirectoryInfo((sender as Control).Text).FullName;
                                }
                                catch { }
                            };

                            // Gives the borderless text box a rounded, bordered frame with 3-pixel
                            // side and 2-pixel top and bottom insets, and is the anchor for the
                            // invalid-path tool tip.
                            panelHostConvertFolder = new Controls.WControl.WImagePanel()
                            {
                                Dock = DockStyle.Fill,
                                Margin = new Padding(3),
                                Padding = new Padding(3, 2, 3, 2),
                                BackColor = Color.FromArgb(246, 247, 247),
                                CornerRadius = new ArcRadiusF(2f),
                                BorderColor = Color.FromArgb(216, 216, 217),
                                BorderSides = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                            };
                            panelHostConvertFolder.Controls.Add(textBoxConvertFolder);

                            layoutConvert.Controls.Add(panelHostConvertFolder, 1, 0);

                            var buttonConvertFolder = new WImageButtonRoundCorner()
                            {
                                Dock = DockStyle.Fill,
                                Padding = new Padding(0, 3, 2, 3),
                                Width = 41,
                                CornerRadius = new ArcRadiusF(2f),
                                NormalBorderColor = Color.FromArgb(216, 216, 217),
                                NormalBackColor = Color.FromArgb(246, 247, 247),
                                HoverBackColor = Color.FromArgb(230, 231, 231),
                                DownBackColor = Color.FromArgb(201, 210, 222),
                                NormalImage = Images.edit_wartermark_fold,
                                HoverImage = Images.edit_wartermark_fold_hover,
                                DownImage = Images.edit_wartermark_fold_down,
                            };
                            // Tries to turn the current text into a full path so the dialog opens
                            // on that folder. If DirectoryInfo throws, selectedPath stays null and
                            // the dialog opens at its own default. The box changes only when the
                            // user confirms with OK.
                            buttonConvertFolder.Click += (sender, args) =>
                            {
                                string selectedPath = null;
                                try
                                {
                                    selectedPath = new DirectoryInfo(textBoxConvertFolder.Text).FullName;
                                }
                                catch { }

                                var dialog = new FolderBrowserDialog()
                                {
                                    Description = Languages.Get("select_output_folder"),
                                    SelectedPath = selectedPath,
                                };
                                if (DialogResult.OK == dialog.ShowDialog(this))
                                {
                                    textBoxConvertFolder.Text = dialog.SelectedPath;
                                }
                            };

                            layoutConvert.Controls.Add(buttonConvertFolder, 2, 0);
                        }

                        {
                            // Same arrangement as the convert-folder row above, in row 1 of the
                            // grid.
                            var labelSnapshotFolder = new WImageLabel()
                            {
                                AutoSize = true,
                                Dock = DockStyle.Fill,
                                ForeColor = Color.FromArgb(51, 51, 51),
                                TextAlign = ContentAlignment.MiddleLeft,
                                Text = Languages.Get("snapshot_folder") + ":",
                            };
                            layoutConvert.Controls.Add(labelSnapshotFolder, 0, 1);

                            // Mirrors textBoxConvertFolder: read-only, with the same tool-tip and
                            // Validated normalisation rules.
                            textBoxSnapshotFolder = new WImageTextBox()
                            {
                                ReadOnly = true,
                                Dock = DockStyle.Fill,
                                BorderStyle = BorderStyle.None,
                                BackColor = Color.FromArgb(246, 247, 247),
                                ForeColor = Color.FromArgb(51, 51, 51),
                            };
                            textBoxSnapshotFolder.TextChanged += (sender, args) =>
                            {
                                ToolTip.SetToolTip(sender as Control, (sender as Control).Text);
                            };
                            textBoxSnapshotFolder.Validated += (sender, args) =>
                            {
                                try
                                {
                                    (sender as Control).Text = new DirectoryInfo((sender as Control).Text).FullName;
                                }
                                catch { }
                            };

                            // Frame and tool-tip anchor for the snapshot box, styled like
                            // panelHostConvertFolder.
                            panelHostSnapshotFolder = new Controls.WControl.WImagePanel()
                            {
                                Dock = DockStyle.Fill,
                                Margin = new Padding(3),
                                Padding = new Padding(3, 2, 3, 2),
                                BackColor = Color.FromArgb(246, 247, 247),
                                CornerRadius = new ArcRadiusF(2f),
                                BorderColor = Color.FromArgb(216, 216, 217),
                                BorderSides = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                            };
                            panelHostSnapshotFolder.Controls.Add(textBoxSnapshotFolder);

                            layoutConvert.Controls.Add(panelHostSnapshotFolder, 1, 1);

                            var buttonSnapshotFolder = new WImageButtonRoundCorner()
                            {
                                Dock = DockStyle.Fill,
                                Padding = new Padding(0, 3, 2, 3),
                                Width = 41,
                                CornerRadius = new ArcRadiusF(2f),
                                NormalBorderColor = Color.FromArgb(216, 216, 217),
                                NormalBackColor = Color.FromArgb(246, 247, 247),
                                HoverBackColor = Color.FromArgb(230, 231, 231),
                                DownBackColor = Color.FromArgb(201, 210, 222),
                                NormalImage = Images.edit_wartermark_fold,
                                HoverImage = Images.edit_wartermark_fold_hover,
                                DownImage = Images.edit_wartermark_fold_down,
                            };
                            // Same browse flow as the convert folder, except that it reads and
                            // writes textBoxSnapshotFolder.
                            buttonSnapshotFolder.Click += (sender, args) =>
                            {
                                string selectedPath = null;
                                try
                                {
                                    selectedPath = new DirectoryInfo(textBoxSnapshotFolder.Text).FullName;
                                }
                                catch { }

                                var dialog = new FolderBrowserDialog()
                                {
                                    Description = Languages.Get("select_output_folder"),
                                    SelectedPath = selectedPath,
                                };
                                if (DialogResult.OK == dialog.ShowDialog(this))
                                {
                                    textBoxSnapshotFolder.Text = dialog.SelectedPath;
                                }
                            };

                            layoutConvert.Controls.Add(buttonSnapshotFolder, 2, 1);
                        }

                        // The extra 8-pixel top margin sets the check boxes apart from the folder
                        // rows, and spanning all three columns lets the label use the full width.
                        var chkConfirmOnStop = new WImageCheckBox()
                        {
                            Dock = DockStyle.Left,
                            AutoSize = true,
                            Margin = new Padding(2, 8, 2, 2),
                            ForeColor = Color.FromArgb(51, 51, 51),
                            CheckedColor = Color.FromArgb(51, 51, 51),
                            CheckBoxColor = Color.FromArgb(216, 216, 217),
                            CheckBoxBackColor = Color.FromArgb(246, 247, 247),
                            Text = Languages.Get("confirm_stop_convert"),
                        };

                        layoutConvert.Controls.Add(chkConfirmOnStop, 0, 2);
                        layoutConvert.SetColumnSpan(chkConfirmOnStop, 3);

                        var chkPromptOnComplete = new WImageCheckBox()
                        {
                            Dock = DockStyle.Left,
                            AutoSize = true,
                            Margin = new Padding(2),
                            ForeColor = Color.FromArgb(51, 51, 51),
                            CheckedColor = Color.FromArgb(51, 51, 51),
                            CheckBoxColor = Color.FromArgb(216, 216, 217),
                            CheckBoxBackColor = Color.FromArgb(246, 247, 247),
                            Text = Languages.Get("prompt_after_convert"),
                        };

                        layoutConvert.Controls.Add(chkPromptOnComplete, 0, 3);
                        layoutConvert.SetColumnSpan(chkPromptOnComplete, 3);

                        var chkOpenOnComplete = new WImageCheckBox()
                        {
                            Dock = DockStyle.Left,
                            AutoSize = true,
                            Margin = new Padding(2),
                            ForeColor = Color.FromArgb(51, 51, 51),
                            CheckedColor = Color.FromArgb(51, 51, 51),
                            CheckBoxColor = Color.FromArgb(216, 216, 217),
                            CheckBoxBackColor = Color.FromArgb(246, 247, 247),
                            Text = Languages.Get("openfolder_after_convert"),
                        };

                        layoutConvert.Controls.Add(chkOpenOnComplete, 0, 4);
                        layoutConvert.SetColumnSpan(chkOpenOnComplete, 3);

                        {
                            // Puts a check box and a number box side by side on row 5. The first
                            // two columns size to their content and the 100% third column takes
                            // the rest, so the pair stays at the left.
                            var layoutConvertUseProcessors = new WImageTableLayoutPanel()
                            {
                                Dock = DockStyle.Fill,
                                ColumnCount = 3,
                            };
                            layoutConvertUseProcessors.MouseDown += OnMouseDownHandler;
                            layoutConvertUseProcessors.MouseMove += OnMouseMoveHandler;
                            layoutConvertUseProcessors.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                            layoutConvertUseProcessors.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                            layoutConvertUseProcessors.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                            layoutConvert.Controls.Add(layoutConvertUseProcessors, 0, 5);
                            layoutConvert.SetColumnSpan(layoutConvertUseProcessors, 3);

                            var chkConvertUseProcessors = new WImageCheckBox()
                            {
                                Dock = DockStyle.Fill,
                                AutoSize = true,
                                Margin = new Padding(2),
                                ForeColor = Color.FromArgb(51, 51, 51),
                                CheckedColor = Color.FromArgb(51, 51, 51),
                                CheckBoxColor = Color.FromArgb(216, 216, 217),
                                CheckBoxBackColor = Color.FromArgb(246, 247, 247),
                                Text = Languages.Get("convert_use_processors") + ":",
                            };

                            layoutConvertUseProcessors.Controls.Add(chkConvertUseProcessors, 0, 0);

                            // The allowed range runs from 1 to this machine's processor count.
                            // NumericUpDown throws if Value is set outside Minimum..Maximum, and
                            // that is why SetControls passes its value through EnsureRange with
                            // these same bounds.
                            var numConvertUseProcessors = new NumericUpDown()
                            {
                                Dock = DockStyle.Fill,
                                Width = 90,
                                Minimum = 1,
                                Maximum = Environment.ProcessorCount,
                                ForeColor = Color.FromArgb(51, 51, 51),
                            };

                            layoutConvertUseProcessors.Controls.Add(numConvertUseProcessors, 1, 0);

                            // Copies every field of Settings into its control. Load and the
                            // Default button both call it, so those two paths always show the same
                            // mapping, and FormClosed does the reverse.
                            var SetControls = new Action(() =>
                            {
                                chkConfirmOnClose.Checked = Settings.ConfirmOnClose;
                                textBoxConvertFolder.Text = Settings.ConvertOutputDir;
                                textBoxSnapshotFolder.Text = Settings.SnapshotsDir;
                                chkConfirmOnStop.Checked = Settings.ConvertConfirmOnStop;
                                chkPromptOnComplete.Checked = Settings.ConvertPromptOnComplete;
                                chkOpenOnComplete.Checked = Settings.ConvertOpenOnComplete;
                                chkConvertUseProcessors.Checked = Settings.ConvertUseProcessorsEnabled;
                                // ConvertUseProcessors is kept as a fraction of the processor
                                // count. It is multiplied by Maximum, the machine's processor
                                // count, and then run through EnsureRange with the control's
                                // bounds. For example, on 8 processors a stored 0.5 gives 4.
                                numConvertUseProcessors.Value = MathExt.EnsureRange((decimal)Settings.ConvertUseProcessors * numConvertUseProcessors.Maximum, numConvertUseProcessors.Minimum, numConvertUseProcessors.Maximum);
                            });

                            // Resets only the working copy and refreshes the controls; the values
                            // reach Settings again only through FormClosed, and
                            // Program.AppSettings is not touched here.
                            buttonDefault.Click += (sender, args) =>
                            {
                                Settings.Reset();
                                SetControls();
                            };
                            // Checks the convert folder first and the snapshot folder only if the
                            // first passes. A check fails when DirectoryInfo or the
                            // FileIOPermission demand throws, for example on empty text or a
                            // malformed path.
                            buttonOk.Click += (sender, args) =>
                            {
                                try
                                {
                                    var dirInfo = new DirectoryInfo(textBoxConvertFolder.Text);
                                    new FileIOPermission(FileIOPermissionAccess.AllAccess, dirInfo.FullName).Demand();
                                }
                                catch
                                {
                                    // On failure, shows the message under the frame for 2000 ms,
                                    // focuses and selects the bad path, and returns before
                                    // DialogResult is set, so the form stays open.
                                    ToolTip.Show(Languages.Get("invalid_directory"), panelHostConvertFolder, new Point(0, panelHostConvertFolder.Height), 2000);
                                    textBoxConvertFolder.Focus();
                                    textBoxConvertFolder.SelectAll();
                                    return;
                                }

                                try
                                {
                                    var dirInfo = new DirectoryInfo(textBoxSnapshotFolder.Text);
                                    new FileIOPermission(FileIOPermissionAccess.AllAccess, dirInfo.FullName).Demand();
                                }
                                catch
                                {
                                    // Same failure handling as the convert folder, anchored to the
                                    // snapshot frame.
                                    ToolTip.Show(Languages.Get("invalid_directory"), panelHostSnapshotFolder, new Point(0, panelHostSnapshotFolder.Height), 2000);
                                    textBoxSnapshotFolder.Focus();
                                    textBoxSnapshotFolder.SelectAll();
                                    return;
                                }

                                // Setting DialogResult on a modal form closes it, and FormClosed
                                // then copies the controls into Settings.
                                DialogResult = DialogResult.OK;
                            };

                            // Settings.Assign(Program.AppSettings) runs before SetControls so the
                            // controls show the application's current values rather than a fresh
                            // copy's.
                            Load += (sender, args) =>
                            {
                                Settings.Assign(Program.AppSettings);
                                SetControls();
                            };

                            // Runs on every close path, whether OK, Cancel, the close button or
                            // Escape, so Settings always ends up matching the controls. Only
                            // DialogResult tells an accepted dialog from a cancelled one.
                            FormClosed += (sender, args) =>
                            {
                                Settings.ConfirmOnClose = chkConfirmOnClose.Checked;
                                Settings.ConvertOutputDir = textBoxConvertFolder.Text;
                                Settings.SnapshotsDir = textBoxSnapshotFolder.Text;
                                Settings.ConvertConfirmOnStop = chkConfirmOnStop.Checked;
                                Settings.ConvertPromptOnComplete = chkPromptOnComplete.Checked;
                                Settings.ConvertOpenOnComplete = chkOpenOnComplete.Checked;
                                Settings.ConvertUseProcessorsEnabled = chkConvertUseProcessors.Checked;
                                // Reverses the scaling in SetControls, storing Value / Maximum;
                                // for example, 4 of 8 processors is saved as 0.5, which comes back
                                // as 8 on a 16-processor machine.
                                Settings.ConvertUseProcessors = (double)(numConvertUseProcessors.Value / numConvertUseProcessors.Maximum);
                            };
                        }
                    }
                }
            }

            // Lays out all the controls added while layout was suspended, in one pass.
            ResumeLayout();

            // Called after all handlers are attached, so the Load event this raises for the form
            // finds its handler already subscribed.
            base.OnCreateControl();
        }
    }
}
