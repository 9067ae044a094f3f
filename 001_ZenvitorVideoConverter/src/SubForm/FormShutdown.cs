/*
 * Shows a topmost, taskbar-less warning dialog in the bottom-right corner of the working area that
 * counts down from 30 and then powers the machine off. The constructor creates a one-second timer
 * tied to the form, starts it when the form is shown and stops it when the form closes.
 * OnCreateControl builds the layout and hooks the timer's Elapsed handler, which rewrites the
 * message label on each tick. Shutdown is reached either when the count passes zero or through the
 * shutdown-now link, while the close and cancel buttons end the dialog without it. The Show and
 * ShowDialog overloads here first activate a WFormBase owner before showing the dialog.
 */
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Text;
using System.Threading;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.SubForm
{
    internal class FormShutdown : WFormBase
    {
        /// <summary>
        /// Ticks once a second, and because SynchronizingObject is the form, Elapsed is marshalled
        /// onto the UI thread, so the handler may update the label directly. It is created in the
        /// constructor and is never null for the life of the form.
        /// </summary>
        readonly System.Timers.Timer _timer;

        protected override Size DefaultSize { get { return new Size(500, 310); } }

        /// <summary>
        /// Releases the timer only on explicit disposal, and needs no null check because the
        /// constructor always creates the timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _timer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Seconds left before shutdown. The label starts at 30 and each tick decrements first, so
        /// 0 is shown on the 30th tick and the 31st tick, about 31 s after Shown, takes it to -1
        /// and calls Shutdown.
        /// </summary>
        volatile int _countdown = 30;

        public FormShutdown()
        {
            ShowInTaskbar = false;
            TopMost = true;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.Manual;
            BackColor = Color.White;
            Text = Lang.Get("warning");
            _timer = new System.Timers.Timer { Interval = 1000, SynchronizingObject = this };
            // 启动时设置窗口位置
            Load += (sender, args) =>
            {
                var control = sender as Control;
                if (control != null)
                {
                    // 右下角
                    var rect = Screen.GetWorkingArea(Owner ?? ParentForm ?? Parent ?? Program.MainForm);
                    // Keeps a 6-pixel margin from the right and bottom edges; for example, a
                    // 1920x1040 working area at the origin gives (1414, 724) for a 500x310 form.
                    control.Location = new Point(rect.Right - control.Width - 6, rect.Bottom - control.Height - 6);
                }
            };
            Shown += (sender, args) =>
            {
                // Counting starts only once the form is visible, so the user sees the full
                // countdown.
                _timer.Start();
            };
            FormClosed += (sender, args) =>
            {
                // Stopping on close keeps a pending tick from firing after the dialog is gone,
                // however it was closed.
                _timer.Stop();
            };
        }

        /// <summary>
        /// Builds the UI in a four-row table: a 30 px title bar, a filling message row, a 70 px row
        /// for the centred cancel button and a 50 px row for the shutdown-now link.
        /// </summary>
        protected override void OnCreateControl()
        {
            SuspendLayout();

            var panelForm = new WImageTableLayoutPanel { Dock = DockStyle.Fill, RowCount = 4 };
            panelForm.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            panelForm.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelForm.RowStyles.Add(new RowStyle(SizeType.Absolute, 70));
            panelForm.RowStyles.Add(new RowStyle(SizeType.Absolute, 50));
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
                // The panel's scaling is applied before the icon at (7,7) and the title at (30,8)
                // are drawn, and it is reset afterwards so it does not affect later painting.
                g.ScaleTransform(sender as Control);
                using (var icon = Icon.ToBitmap()) g.DrawImage(icon, new Rectangle(7, 7, 18, 18));
                using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254))) g.DrawString(Text, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                g.ResetTransform();
            };
            panelForm.Controls.Add(panelTitle, 0, 0);

            // Anchored top-right so the button stays in the corner as the docked title panel is
            // resized by layout.
            var btnClose = new WImageButton
            {
                Bounds = new Rectangle(panelTitle.Right - 29, panelTitle.Top + 1, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.close_normal,
                DownImage = Images.close_down,
                HoverImage = Images.close_hover,
            };
            btnClose.Click += (sender, args) => Close();
            // Registering it as CancelButton lets Escape close the dialog, which stops the timer
            // through FormClosed.
            CancelButton = btnClose;
            panelTitle.Controls.Add(btnClose);

            var labelMessage = new WImageLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleCenter,
                ForeColor = Color.FromArgb(51, 51, 51),
                Font = GlobalFonts.Font20Bold,
                Text = string.Format(Lang.Get("shutdown_msg"), _countdown)
            };
            labelMessage.MouseDown += OnMouseDownHandler;
            labelMessage.MouseMove += OnMouseMoveHandler;
            panelForm.Controls.Add(labelMessage, 0, 1);

            // Subscribed here rather than in the constructor because the handler captures
            // labelMessage, which only exists from this point.
            _timer.Elapsed += (sender, args) =>
            {
                // Pre-decrement means the check fires when the count goes from 0 to -1, and the
                // return keeps the label from ever showing a negative number.
                if (--_countdown < 0)
                {
                    Shutdown();
                    return;
                }
                labelMessage.Text = string.Format(Zenvitor.CommUtilities.Lang.Get("shutdown_msg"), _countdown);
            };

            // The two 100% columns share the spare width equally around the auto-sized middle
            // column, which centres the button.
            var panelButtonCenter = new WImageTableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3 };
            panelButtonCenter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelButtonCenter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelButtonCenter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelButtonCenter.MouseDown += OnMouseDownHandler;
            panelButtonCenter.MouseMove += OnMouseMoveHandler;
            panelForm.Controls.Add(panelButtonCenter, 0, 2);

            var btnCancel = new WImageButtonRoundCorner
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                MinimumSize = new Size(240, 0),
                CornerRadius = new ArcRadiusF(4.5f),
                NormalBackColor = Color.FromArgb(89, 94, 100),
                HoverBackColor = Color.FromArgb(28, 163, 233),
                DownBackColor = Color.FromArgb(23, 134, 191),
                NormalForeColor = Color.FromArgb(205, 207, 210),
                HoverForeColor = Color.FromArgb(255, 255, 255),
                DownForeColor = Color.FromArgb(209, 231, 242),
                Text = Lang.Get("cancel"),
                TextAlign = ContentAlignment.MiddleCenter,
                Font = GlobalFonts.Font32Bold,
                DialogResult = DialogResult.Cancel
            };
            // Closing here ends the countdown without calling Shutdown.
            btnCancel.Click += (sender, args) => Close();
            btnCancel.TextChanged += (sender, args) =>
            {
                var button = sender as WImageCheckBox;
                if (button != null)
                {
                    button.AdjustFont(32, 32);
                }
            };
            panelButtonCenter.Controls.Add(btnCancel, 1, 0);

            var panelButtonBottom = new WImageTableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3 };
            panelButtonBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelButtonBottom.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            panelButtonBottom.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            panelButtonBottom.MouseDown += OnMouseDownHandler;
            panelButtonBottom.MouseMove += OnMouseMoveHandler;
            panelForm.Controls.Add(panelButtonBottom, 0, 3);

            var linkShutdownNow = new LinkLabel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                Margin = new Padding(0, 12, 0, 0),
                BackColor = Color.Transparent,
                Text = Lang.Get("shutdown_now"),
                TextAlign = ContentAlignment.TopCenter,
                Font = GlobalFonts.Font12,
                LinkBehavior = LinkBehavior.NeverUnderline,
                LinkColor = Color.FromArgb(23, 134, 191)
            };
            // Skips the rest of the countdown and shuts down at once.
            linkShutdownNow.LinkClicked += (sender, args) => Shutdown();
            panelButtonBottom.Controls.Add(linkShutdownNow, 1, 0);

            ResumeLayout();
            base.OnCreateControl();
        }

        /// <summary>
        /// Hides Form.Show rather than overriding it, so the owner is activated only when the call
        /// is made through a FormShutdown reference.
        /// </summary>
        public new void Show(IWin32Window owner)
        {
            if (owner is WFormBase)
            {
                (owner as WFormBase).ShowActivate();
            }
            base.Show(owner);
        }

        /// <summary>
        /// Same as Show: the owner is activated first, and only for calls made through a
        /// FormShutdown reference.
        /// </summary>
        public new DialogResult ShowDialog(IWin32Window owner)
        {
            if (owner is WFormBase)
            {
                (owner as WFormBase).ShowActivate();
            }
            return base.ShowDialog(owner);
        }

        void Shutdown()
        {
            if (_timer != null)
            {
                // Stopped first so no further tick can call Shutdown again while the process is
                // launched and the form closes.
                _timer.Stop();
            }
            // Forced power-off (/f closes apps without asking) with a 6 second delay, giving this
            // dialog time to close and report its result.
            // Where there is no cmd (not Windows) the shutdown can't be started: it is logged.
            try
            {
                Process.Start(
                        new ProcessStartInfo("cmd",
                                             "/c shutdown /s /f /t 6")
                        { UseShellExecute = true, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden });
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // A failed launch is only logged, and the dialog still closes with Yes.
                Zenvitor.Infrastructure.Utility.Log.E("Shutdown", ex);
            }
            // Yes tells the caller a shutdown was requested, as opposed to the Cancel result of
            // the cancel button.
            DialogResult = DialogResult.Yes;
            Close();
        }
    }
}
