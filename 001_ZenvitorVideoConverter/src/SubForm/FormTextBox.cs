/*
 * Shows a multiline text-entry dialog whose text is two-way bound to Content and whose editability
 * follows ReadOnly, with either paste, OK and Cancel buttons or a single checkbox at the bottom.
 * The optional auto-close timer is created in the constructor, started on Load and closes the form
 * when it elapses. When CancelAutoCloseWhenEnter is set, a global mouse hook pauses the timer
 * while the pointer is over the form. Watermark, CheckBox, CheckBoxText and
 * CancelAutoCloseWhenEnter are read once, in OnCreateControl, Load or Shown, so they must be set
 * before the form is shown. Content holds the edited text once the dialog closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Timers;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;
using Timer = System.Timers.Timer;

namespace Zenvitor.VideoConverter.SubForm
{
    internal class FormTextBox : WFormBase
    {
        /// <summary>
        /// Milliseconds before the form closes itself. The default of Int32.MaxValue goes through
        /// the same Between range check that decides whether a timer is created at all.
        /// </summary>
        private readonly int _autoCloseInteval;
        /// <summary>
        /// Null when the constructor's range check fails, so code outside the constructor's own
        /// handlers checks it before use.
        /// </summary>
        private readonly Timer _timerClose;
        protected override Size DefaultSize { get { return new Size(640, 396); } }

        private string _result;
        /// <summary>
        /// Raising the change notification lets the bound text box refresh when Content is assigned
        /// in code, as the paste button does.
        /// </summary>
        public string Content { get { return _result; } set { _result = value; OnPropertyChanged(() => Content); } }

        private bool _readonly;
        public bool ReadOnly { get { return _readonly; } set { _readonly = value; OnPropertyChanged(() => ReadOnly); } }

        public string Watermark { get; set; }

        /// <summary>
        /// Three-state switch: null shows the paste, OK and Cancel buttons, while true or false
        /// shows only the checkbox, pre-checked when true.
        /// </summary>
        public bool? CheckBox { get; set; }
        public string CheckBoxText { get; set; }

        /// <summary>
        /// Read in Load, so it must be set before the form is shown.
        /// </summary>
        public bool CancelAutoCloseWhenEnter { get; set; }

        public FormTextBox(int autoCloseInteval = Int32.MaxValue)
        {
            _autoCloseInteval = autoCloseInteval;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            BackColor = Color.White;
            if (_autoCloseInteval.Between(0, Int32.MaxValue))
            {
                // One-shot because AutoReset is false: it fires once and closes the form unless
                // the mouse hook stops or re-arms it. SynchronizingObject makes the close run on
                // the UI thread.
                _timerClose = new Timer()
                {
                    Interval = autoCloseInteval,
                    AutoReset = false,
                    SynchronizingObject = this
                };
                _timerClose.Elapsed += (o, eventArgs) =>
                {
                    var t = o as Timer;
                    if (t != null)
                    {
                        // The form to close is recovered from the timer's SynchronizingObject,
                        // which is this form, rather than captured in the closure.
                        var f = t.SynchronizingObject as Form;
                        if (f != null)
                        {
                            f.Close();
                        }
                    }
                };
                Load += (sender, args) =>
                {
                    if (CancelAutoCloseWhenEnter)
                    {
                        // The global hook is attached only here and is detached in FormClosed, so
                        // it no longer calls into this form after it closes.
                        Global.KeyboardMouseHookApp.MouseMove += MouseHookerCloseOnMouseMove;
                    }
                    if (_timerClose != null)
                    {
                        _timerClose.Start();
                    }
                };
                FormClosed += (sender, args) =>
                {
                    Global.KeyboardMouseHookApp.MouseMove -= MouseHookerCloseOnMouseMove;
                };
            }
        }

        /// <summary>
        /// Pauses auto-close while the pointer is inside the form's Bounds and re-arms it with a
        /// 1-second interval once the pointer leaves. For example, with a 5000 ms timer, moving
        /// over the form at 2 s stops the timer, and leaving later starts a fresh one-second
        /// countdown before the form closes. Moves outside before the pointer ever enters keep the
        /// original interval.
        /// </summary>
        private void MouseHookerCloseOnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            var outside = !Bounds.Contains(mouseEventArgs.Location);

            if (!outside)
            {
                // The interval is shortened only on entry, so any later exit gives a one-second
                // grace period instead of the full original delay.
                _timerClose.Interval = 1000;
            }
            _timerClose.Enabled = outside;
        }

        protected override void Dispose(bool disposing)
        {
            // The timer is null when the constructor did not create one.
            if (disposing && _timerClose != null)
            {
                _timerClose.Dispose();
            }

            base.Dispose(disposing);
        }

        protected override void OnCreateControl()
        {
            SuspendLayout();

            // Three rows: a 30 px title, a text box taking the remaining height and an auto-sized
            // button row.
            var panelForm = new WImageTableLayoutPanel { Dock = DockStyle.Fill, RowCount = 3 };
            panelForm.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            panelForm.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelForm.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panelForm.MouseDown += OnMouseDownHandler;
            panelForm.MouseMove += OnMouseMoveHandler;
            Controls.Add(panelForm);

            var panelTitle = new WImagePanel { Dock = DockStyle.Fill, BackColor = Color.FromArgb(72, 84, 100), BorderColor = Color.FromArgb(85, 99, 118), BorderSides = AnchorStyles.Bottom };
            panelTitle.MouseDown += OnMouseDownHandler;
            panelTitle.MouseMove += OnMouseMoveHandler;
            panelTitle.Paint += (sender, args) =>
            {
                var g = args.Graphics;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.ScaleTransform(sender as Control);
                using (var icon = Icon.ToBitmap()) g.DrawImage(icon, new Rectangle(7, 7, 18, 18));
                using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254))) g.DrawString(Text, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                g.ResetTransform();
            };
            panelForm.Controls.Add(panelTitle, 0, 0);

            var btnClose = new WImageButton
            {
                Bounds = new Rectangle(panelTitle.Right - 29, panelTitle.Top + 1, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.close_normal,
                DownImage = Images.close_down,
                HoverImage = Images.close_hover,
            };
            btnClose.Click += (sender, args) => Close();
            // Escape triggers the title close button.
            CancelButton = btnClose;
            panelTitle.Controls.Add(btnClose);

            var textBoxContent = new WImageTextBox
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(12, 12, 12, 4),
                Multiline = true,
                AcceptsReturn = true,
                ScrollBars = ScrollBars.Both
            };
            // Text is bound to Content and updated on every property change, so typing updates
            // Content and assigning Content updates the box. ReadOnly is bound the same way.
            textBoxContent.AddDataBinding(control => control.Text, this, control => control.Content, true, DataSourceUpdateMode.OnPropertyChanged);
            textBoxContent.AddDataBinding(control => control.ReadOnly, this, control => control.ReadOnly, false, DataSourceUpdateMode.OnPropertyChanged);

            panelForm.Controls.Add(textBoxContent, 0, 1);

            // A height of 42 fits the 32 px buttons and 30 is enough for the checkbox row; the
            // auto-sized table row follows this height.
            var panelButton = new WImagePanel { Dock = DockStyle.Fill, Height = CheckBox == null ? 42 : 30 };
            panelButton.MouseDown += OnMouseDownHandler;
            panelButton.MouseMove += OnMouseMoveHandler;
            panelForm.Controls.Add(panelButton, 0, 2);

            if (CheckBox != null)
            {
                var checkBoxDonotShowAgain = new WImageCheckBox
                {
                    Checked = CheckBox == true,
                    Location = new Point(panelButton.Left + 12, 0),
                    Anchor = AnchorStyles.Top | AnchorStyles.Left,
                    AutoSize = true,
                    AutoCheck = false,
                    ForeColor = Color.FromArgb(102, 102, 102),
                    CheckedColor = Color.FromArgb(102, 102, 102),
                    CheckBoxColor = Color.FromArgb(163, 169, 177),
                    CheckBoxBackColor = Color.FromArgb(230, 231, 232),
                    TextAlign = ContentAlignment.MiddleLeft,
                    Text = !string.IsNullOrEmpty(CheckBoxText) ? CheckBoxText : Zenvitor.CommUtilities.Lang.Get("dont_show_again")
                };
                // AutoCheck is off, so the click does not toggle the box; the handler saves the
                // current state and then flips it. For example, when the box is unchecked, a click
                // stores false in DownloadPromptOnDetected and shows the box checked, and a second
                // click stores true and unchecks it.
                checkBoxDonotShowAgain.Click += (sender, args) =>
                {
                    var cb = sender as CheckBox;
                    if (cb != null && !cb.AutoCheck)
                    {
                        Program.AppSettings.DownloadPromptOnDetected = cb.Checked;
                        cb.Checked = !cb.Checked;
                    }
                };
                panelButton.Controls.Add(checkBoxDonotShowAgain);
            }
            else
            {
                var btnPaste = new WImageButtonRoundCorner
                {
                    Bounds = new Rectangle(panelButton.Left + 12, 0, 100, 32),
                    Anchor = AnchorStyles.Top | AnchorStyles.Left,
                    CornerRadius = new ArcRadiusF(4.5f),
                    Padding = new Padding(2),
                    NormalBackColor = Color.FromArgb(89, 94, 100),
                    HoverBackColor = Color.FromArgb(28, 163, 233),
                    DownBackColor = Color.FromArgb(23, 134, 191),
                    NormalForeColor = Color.FromArgb(205, 207, 210),
                    HoverForeColor = Color.FromArgb(255, 255, 255),
                    DownForeColor = Color.FromArgb(209, 231, 242),
                    Text = Lang.Get("tip_paste_url"),
                    TextAlign = ContentAlignment.MiddleCenter
                };
                btnPaste.Click += (sender, args) =>
                {
                    // Nothing happens when the clipboard holds no text.
                    if (Clipboard.ContainsText())
                    {
                        // The format order {0}{1}{3}{2} gives the trimmed existing text, a newline
                        // only if there was text, the trimmed clipboard text and then a trailing
                        // newline. For example, Content "a " with clipboard " b" becomes a,
                        // newline, b, newline, and empty Content gives just b and a newline.
                        Content = string.Format("{0}{1}{3}{2}",
                                                                        string.IsNullOrEmpty(Content) ? null : Content.Trim(),
                                                                        string.IsNullOrEmpty(Content) ? null : Environment.NewLine,
                                                                        Environment.NewLine,
                                                                        Clipboard.GetText().Trim());
                        // An index past the end places the caret after the pasted text before
                        // focus returns to the box.
                        textBoxContent.SelectionStart = Int32.MaxValue;
                        textBoxContent.Focus();
                    }
                };

                // OK and Cancel sit 218 and 112 px from the right edge, each 100 px wide, and are
                // anchored right so they stay there when the panel widens.
                var btnOK = new WImageButtonRoundCorner
                {
                    Bounds = new Rectangle(panelButton.Right - 218, 0, 100, 32),
                    Anchor = AnchorStyles.Top | AnchorStyles.Right,
                    CornerRadius = new ArcRadiusF(4.5f),
                    Padding = new Padding(2),
                    NormalBackColor = Color.FromArgb(78, 90, 108),
                    HoverBackColor = Color.FromArgb(28, 163, 233),
                    DownBackColor = Color.FromArgb(23, 134, 191),
                    NormalForeColor = Color.FromArgb(205, 207, 210),
                    HoverForeColor = Color.FromArgb(255, 255, 255),
                    DownForeColor = Color.FromArgb(209, 231, 242),
                    Text = Lang.Get("ok"),
                    TextAlign = ContentAlignment.MiddleCenter,
                    DialogResult = DialogResult.OK
                };

                var btnCancel = new WImageButtonRoundCorner
                {
                    Bounds = new Rectangle(panelButton.Right - 112, 0, 100, 32),
                    Anchor = AnchorStyles.Top | AnchorStyles.Right,
                    CornerRadius = new ArcRadiusF(4.5f),
                    Padding = new Padding(2),
                    NormalBackColor = Color.FromArgb(89, 94, 100),
                    HoverBackColor = Color.FromArgb(28, 163, 233),
                    DownBackColor = Color.FromArgb(23, 134, 191),
                    NormalForeColor = Color.FromArgb(205, 207, 210),
                    HoverForeColor = Color.FromArgb(255, 255, 255),
                    DownForeColor = Color.FromArgb(209, 231, 242),
                    Text = Lang.Get("cancel"),
                    TextAlign = ContentAlignment.MiddleCenter,
                    DialogResult = DialogResult.Cancel
                };

                panelButton.Controls.AddRange(new Control[] { btnPaste, btnOK, btnCancel });
            }

            Shown += (sender, args) =>
            {
                // The watermark is applied on Shown, once the text box is visible, rather than
                // while the controls are being built.
                textBoxContent.SetWatermark(Watermark);
            };

            ResumeLayout();
            base.OnCreateControl();
        }
    }
}
