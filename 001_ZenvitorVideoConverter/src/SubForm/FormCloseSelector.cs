/*
 * Lets the user choose between the close-to-tray and exit-program options, stored in
 * Program.AppSettings.CloseToTray, through a modal Yes/No dialog. Show picks an owner: the given
 * form, or else the open form whose handle matches the active window. On that owner's thread it
 * builds FormCloseSelectorImpl, runs ShowDialog, and returns both the dialog result and the
 * nullable don't-show-again flag, the flag through the ref argument. Inside the form, the radio
 * buttons are seeded from the setting on Load, and the setting is written back on FormClosed only
 * when the result is Yes.
 */
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.SubForm
{
    internal static class FormCloseSelector
    {
        private class FormCloseSelectorImpl : WFormBase
        {
            /// <summary>
            /// Tri-state. When null, the checkbox is hidden and the value stays null on close. When
            /// true or false, the checkbox is shown, pre-checked when true, and on close the value
            /// is replaced by the checkbox state whatever the dialog result.
            /// </summary>
            public bool? DontShowAgain { get; set; }
            /// <summary>
            /// Only appearance is set here. Controls are built later in OnCreateControl, so a
            /// DontShowAgain value set by the object initializer in Show is already in place when
            /// the checkbox reads it.
            /// </summary>
            public FormCloseSelectorImpl()
            {
                ShowInTaskbar = false;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                BackColor = Color.White;
                Font = GlobalFonts.Font14;
                Text = CommUtilities.Lang.Get("confirm");
            }

            /// <summary>
            /// Width depends on the current language name: German 500, PortugueseBrazil 460, any
            /// other 450. Height is always 192, leaving about 122 pixels for the middle row after
            /// the 30-pixel title row and the 40-pixel bottom row.
            /// </summary>
            protected override Size DefaultSize
            {
                get
                {
                    switch (CommUtilities.Lang.CurrentLanguageName)
                    {
                        case "German":
                            return new Size(500, 192);
                        case "PortugueseBrazil":
                            return new Size(460, 192);
                        default:
                            return new Size(450, 192);
                    }
                }
            }

            protected override void OnCreateControl()
            {
                // base.OnCreateControl is called only after every control and the Load and
                // FormClosed handlers below are in place.
                SuspendLayout();
                var tlpPanel = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    RowCount = 3
                };
                tlpPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
                tlpPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                tlpPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
                // The same mouse down/move handler pair is attached to the outer table and to each
                // panel stacked over it, so presses on any background area reach the form's
                // handlers.
                tlpPanel.MouseDown += OnMouseDownHandler;
                tlpPanel.MouseMove += OnMouseMoveHandler;
                Controls.Add(tlpPanel);

                //
                // Title Panel
                var panelTitle = new WImagePanel
                {
                    Dock = DockStyle.Fill,
                    BackColor = Color.FromArgb(72, 84, 100),
                    BorderColor = Color.FromArgb(85, 99, 118),
                    BorderSides = AnchorStyles.Bottom,
                };
                panelTitle.MouseDown += OnMouseDownHandler;
                panelTitle.MouseMove += OnMouseMoveHandler;
                // The title is painted by hand: the icon at 7,7 sized 18x18 and the form's Text at
                // 30,8. The transform is reset at the end so it does not carry over to later
                // drawing on this Graphics.
                panelTitle.Paint += (sender, args) =>
                {
                    var g = args.Graphics;
                    g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    g.ScaleTransform(sender as Control);

                    // Header's icon
                    using (var bitmap = Icon.ToBitmap())
                    {
                        g.DrawImage(bitmap, new Rectangle(7, 7, 18, 18));
                    }

                    // Header's Title
                    using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                    {
                        g.DrawString(Text, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                    }
                    g.ResetTransform();
                };
                tlpPanel.Controls.Add(panelTitle, 0, 0);

                //
                // Button Close
                var buttonClose = new WImageButton
                {
                    Bounds = new Rectangle(panelTitle.Right - 29, panelTitle.Top + 1, 28, 28),
                    Anchor = AnchorStyles.Top | AnchorStyles.Right,
                    NormalImage = Images.close_normal,
                    DownImage = Images.close_down,
                    HoverImage = Images.close_hover,
                };
                // Close() on a modal dialog leaves DialogResult as Cancel, so CloseToTray is not
                // saved; FormClosed still writes back the DontShowAgain flag. CancelButton makes
                // Esc click this button. At Right-29 with width 28, the button sits 1 pixel in
                // from the right edge, held there by its Top|Right anchor.
                buttonClose.Click += (sender, args) => Close();
                CancelButton = buttonClose;
                panelTitle.Controls.Add(buttonClose);

                //
                // Content Panel
                var panelContent = new WImagePanel
                {
                    Dock = DockStyle.Fill,
                };
                panelContent.MouseDown += OnMouseDownHandler;
                panelContent.MouseMove += OnMouseMoveHandler;
                tlpPanel.Controls.Add(panelContent, 0, 2);
                {
                    //
                    // Content Panel's Check box don't show again
                    var chkDontShow = new WImageCheckBox
                    {
                        Visible = DontShowAgain != null,
                        Checked = DontShowAgain == true,
                        Bounds = new Rectangle(panelContent.ClientRectangle.Left + 16, 0, 100, 32),
                        Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                        AutoSize = true,
                        ForeColor = Color.FromArgb(0x66, 0x66, 0x66),
                        CheckedColor = Color.FromArgb(0x66, 0x66, 0x66),
                        CheckBoxColor = Color.FromArgb(163, 169, 177),
                        CheckBoxBackColor = Color.FromArgb(0xE6, 0xE7, 0xE8),
                        TextAlign = ContentAlignment.MiddleLeft,
                        Text = CommUtilities.Lang.Get("dont_show_again")
                    };
                    // Hidden when DontShowAgain is null and checked only when it is true.
                    // FormClosed reads its Checked state back.
                    panelContent.Controls.Add(chkDontShow);

                    //
                    // Content Panel's Button Yes
                    var buttonYes = new WImageButtonRoundCorner
                    {
                        Bounds = new Rectangle(panelContent.Right - 216, 0, 100, 32),
                        Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                        Padding = new Padding(2),
                        CornerRadius = new ArcRadiusF(4.5f),
                        NormalBackColor = Color.FromArgb(78, 90, 108),
                        HoverBackColor = Color.FromArgb(28, 163, 233),
                        DownBackColor = Color.FromArgb(23, 134, 191),
                        NormalForeColor = Color.FromArgb(205, 207, 210),
                        HoverForeColor = Color.FromArgb(255, 255, 255),
                        DownForeColor = Color.FromArgb(209, 231, 242),
                        Text = CommUtilities.Lang.Get("yes"),
                        TextAlign = ContentAlignment.MiddleCenter,
                        DialogResult = DialogResult.Yes
                    };
                    // Both buttons keep their offsets from the panel's right edge. Yes spans
                    // Right-216 to Right-116 and No spans Right-110 to Right-10, which leaves a
                    // 6-pixel gap between them and 10 pixels at the edge. Their DialogResult
                    // values end the modal form with Yes or No.
                    panelContent.Controls.Add(buttonYes);

                    //
                    // Content Panel's Button No
                    var buttonNo = new WImageButtonRoundCorner
                    {
                        Bounds = new Rectangle(panelContent.Right - 110, 0, 100, 32),
                        Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                        Padding = new Padding(2),
                        CornerRadius = new ArcRadiusF(4.5f),
                        NormalBackColor = Color.FromArgb(89, 94, 100),
                        HoverBackColor = Color.FromArgb(28, 163, 233),
                        DownBackColor = Color.FromArgb(23, 134, 191),
                        NormalForeColor = Color.FromArgb(205, 207, 210),
                        HoverForeColor = Color.FromArgb(255, 255, 255),
                        DownForeColor = Color.FromArgb(209, 231, 242),
                        Text = CommUtilities.Lang.Get("no"),
                        TextAlign = ContentAlignment.MiddleCenter,
                        DialogResult = DialogResult.No
                    };
                    panelContent.Controls.Add(buttonNo);

                    //
                    // Content Panel's Content Table Layout Panel
                    var tlpContent = new WImageTableLayoutPanel
                    {
                        Dock = DockStyle.Fill,
                        RowCount = 3,
                        ColumnCount = 4
                    };
                    tlpContent.MouseDown += OnMouseDownHandler;
                    tlpContent.MouseMove += OnMouseMoveHandler;
                    // The columns are a 24-pixel gutter, an AutoSize column for the question
                    // picture, a stretching column for the options and another 24-pixel gutter.
                    // The rows are 24-pixel bands above and below a stretching middle row.
                    tlpContent.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
                    tlpContent.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                    tlpContent.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
                    tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24));
                    tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                    tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24));
                    // Although built inside the content block, this table goes into the outer
                    // table's middle row (row 1), not into panelContent.
                    tlpPanel.Controls.Add(tlpContent, 0, 1);
                    {
                        //
                        // Table Layout Panel's Picture
                        var pbPicture = new WImagePictureBox
                        {
                            Dock = DockStyle.Fill,
                            Size = Images.pop_question.Size,
                            BackgroundImage = Images.pop_question,
                            BackgroundImageLayout = ImageLayout.Zoom
                        };
                        // Its Size is set to the image's own size so the AutoSize column takes the
                        // image width; Dock Fill and Zoom then fit the picture into that cell.
                        tlpContent.Controls.Add(pbPicture, 1, 1);

                        //
                        // Table Layout Panel's Content Message
                        var tlpContentMsg = new WImageTableLayoutPanel
                        {
                            Dock = DockStyle.Fill,
                            AutoSize = true,
                            AutoSizeMode = AutoSizeMode.GrowAndShrink,
                            RowCount = 3
                        };
                        tlpContentMsg.MouseDown += OnMouseDownHandler;
                        tlpContentMsg.MouseMove += OnMouseMoveHandler;
                        tlpContentMsg.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                        tlpContentMsg.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                        tlpContentMsg.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                        tlpContent.Controls.Add(tlpContentMsg, 2, 1);
                        // Spanning rows 1 and 2 lets the options list reach into the bottom
                        // 24-pixel band. Its two AutoSize rows hold the radio buttons, and its
                        // percent row takes the leftover height.
                        tlpContent.SetRowSpan(tlpContentMsg, 2);
                        {
                            var rbCloseToTray = new WImageRadioButton
                            {
                                Dock = DockStyle.Fill,
                                Margin = new Padding(24, 4, 0, 4),
                                AutoSize = true,
                                ForeColor = Color.FromArgb(0x66, 0x66, 0x66),
                                Text = CommUtilities.Lang.Get("close_to_tray")
                            };

                            var rbClose = new WImageRadioButton
                            {
                                Dock = DockStyle.Fill,
                                Margin = new Padding(24, 4, 0, 4),
                                AutoSize = true,
                                ForeColor = Color.FromArgb(0x66, 0x66, 0x66),
                                Text = CommUtilities.Lang.Get("exit_program")
                            };
                            tlpContentMsg.Controls.AddRange(new Control[] { rbCloseToTray, rbClose });

                            // Checks the radio button that matches the stored setting when the
                            // form loads.
                            Load += (sender, args) =>
                            {
                                if (Program.AppSettings.CloseToTray)
                                    rbCloseToTray.Checked = true;
                                else
                                    rbClose.Checked = true;
                            };

                            FormClosed += (sender, args) =>
                            {
                                // The setting is saved only for Yes; No, the close button and Esc
                                // leave it unchanged. Example: the setting is false, the user
                                // picks close-to-tray and presses No, so CloseToTray stays false.
                                if (DialogResult == DialogResult.Yes)
                                    Program.AppSettings.CloseToTray = rbCloseToTray.Checked;

                                if (DontShowAgain != null)
                                    DontShowAgain = chkDontShow.Checked;
                            };
                        }
                    }
                }
                ResumeLayout();

                base.OnCreateControl();
            }
        }

        /// <summary>
        /// Returns DialogResult.None without showing anything when no owner is given and no open
        /// form matches the active window. Otherwise dontShowAgain is replaced by the dialog's
        /// final flag.
        /// </summary>
        public static DialogResult Show(ref bool? dontShowAgain, Form owner = null)
        {
            var wind = owner;
            if (wind == null)
            {
                var hWnd = NativeMethods.GetActiveWindow();
                // Each form's Handle is compared on that form's own thread, because forms may
                // belong to different UI threads. A form without a window is skipped: reading its
                // Handle would make one (an empty window on screen).
                wind = Application.OpenForms.OfType<Form>().FirstOrDefault(window => Convert.ToBoolean(window.InvokeIfRequired(new Func<IntPtr, bool>(arg => window.IsHandleCreated && window.Handle == arg), hWnd)));
                if (wind == null)
                    return DialogResult.None;
            }

            // A lambda cannot capture a ref parameter, so the value is copied in here and copied
            // back from the result after the call.
            var again = dontShowAgain;
            // InvokeIfRequired on the owner runs the lambda with wind as its argument and returns
            // its value. An anonymous object carries both the dialog result and the final flag
            // out, and the two are read back through dynamic.
            var ret = (dynamic)wind.InvokeIfRequired(new Func<IWin32Window, dynamic>(arg =>
            {
                if (arg is WFormBase)
                    (arg as WFormBase).ShowActivate(null, false);
                var form = new FormCloseSelectorImpl
                {
                    DontShowAgain = again
                };
                // ShowDialog blocks until the form closes, so form.DontShowAgain already holds the
                // value set in FormClosed when it is read here.
                return new { dr = form.ShowDialog(arg), again = form.DontShowAgain };
            }), wind);
            dontShowAgain = ret.again;
            return ret.dr;
        }
    }
}
