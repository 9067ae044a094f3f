/*
 * Builds a registration reminder dialog whose content, buttons and closing rules depend on the
 * constructor's type and on license state. With type 1 it reads Passport.Instance (logged in,
 * expired) to choose login/purchase, renew or close buttons, and shows a fixed 660x500 list of
 * trial limits and benefits. With any other type it reads ConfigFile.Register.IsTrial to show
 * either a trial warning with register and purchase buttons or a thank-you panel with a
 * change-license link, and it widens the form to fit measured text. All controls are built in
 * OnCreateControl, and _canClose links them: a positive value is a countdown in seconds, lowered
 * by a one-second timer started on Shown. While it stays positive, FormClosing is cancelled and
 * the evaluate button stays disabled. GetHtmlText and GetRedText turn localized strings into
 * HtmlLabel markup that highlights digits and percent signs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.CommUtilities.Passport;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Component;
using Zenvitor.VideoConverter.Controls;
using Zenvitor.VideoConverter.Controls.Component.HtmlRenderer.WinForms;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;
using Timer = System.Timers.Timer;
using ConfigFile = Zenvitor.VideoConverter.Component.ConfigFile;

namespace Zenvitor.VideoConverter.SubForm
{
    /// <summary>
    /// Modal reminder built on WFormBase. All layout happens in OnCreateControl rather than the
    /// constructor, so the license state is read when the window is created, not when the object is
    /// constructed.
    /// </summary>
    class FormRegisterReminder : WFormBase
    {
        /// <summary>
        /// Base size for the non-type-1 layouts. Its width also serves as the minimum width when
        /// the form is widened from measured text, and the type-1 layout replaces it with 660x500.
        /// </summary>
        protected override Size DefaultSize => new Size(560, 432);

        /// <summary>
        /// Layout selector: 1 builds the Passport-based layout, and every other value builds the
        /// ConfigFile.Register-based one. It is fixed at construction.
        /// </summary>
        private readonly int _type;
        /// <summary>
        /// Seconds left before the dialog may close; zero or less means closing is allowed. The
        /// countdown ticks, the login button and the FormClosing handler all read or write it.
        /// </summary>
        private volatile int _canClose;

        public FormRegisterReminder(int type = 0)
        {
            // Stored before any control exists, because OnCreateControl branches on it several
            // times.
            _type = type;
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            BackColor = Color.White;
            // The window text is set here because the painted title bar (for types other than 1)
            // draws Text directly, so it must be ready before the first paint.
            Text = Lang.Get(ConfigFile.Register.IsTrial ? "trial_title" : "reg_Registered");
        }

        protected override void OnCreateControl()
        {
            // Layout is suspended while dozens of nested panels are added, and resumed once near
            // the end, so the tables lay out once instead of after every insertion.
            SuspendLayout();
            float dpiX, dpiY;
            // dpiX is filled here and later divides measured string widths when the required form
            // width is computed; dpiY is not used afterwards.
            this.RefreshDpi(out dpiX, out dpiY);

            // Three rows: a 30-unit title strip, a content row that takes all remaining height,
            // and a 56-unit button bar. Content goes into row 1 and buttons into row 2.
            var rootLayoutPanel = new WImageTableLayoutPanel { Dock = DockStyle.Fill, RowCount = 3 };
            rootLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            rootLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            rootLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 56F));
            // Every container and label built below forwards MouseDown and MouseMove to the same
            // base-form handlers, so whatever those handlers provide works over the child controls
            // as well as the bare form.
            rootLayoutPanel.MouseDown += OnMouseDownHandler;
            rootLayoutPanel.MouseMove += OnMouseMoveHandler;
            Controls.Add(rootLayoutPanel);
            var titlePanel = new WImagePanel
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(0x48, 0x54, 0x64),
                BorderColor = Color.FromArgb(85, 99, 118),
                BorderSides = AnchorStyles.Bottom,
            };
            titlePanel.MouseDown += OnMouseDownHandler;
            titlePanel.MouseMove += OnMouseMoveHandler;
            // The type-1 layout skips this custom paint, so its title strip shows only the colored
            // background and the close button.
            if (_type != 1)
            {
                titlePanel.Paint += (sender, args) =>
                {
                    var graphs = args.Graphics;
                    graphs.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    // Drawing uses unscaled coordinates; the ScaleTransform extension applies the
                    // control's scale and ResetTransform removes it before the Graphics is handed
                    // back.
                    graphs.ScaleTransform(sender as Control);
                    // Icon.ToBitmap creates a new bitmap on every paint, so it is disposed right
                    // after drawing.
                    using (var icon = Icon.ToBitmap())
                    {
                        graphs.DrawImage(icon, new Rectangle(7, 7, 18, 18));
                    }
                    using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                    {
                        graphs.DrawString(Text, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                    }
                    graphs.ResetTransform();
                };
            }
            rootLayoutPanel.Controls.Add(titlePanel, 0, 0);
            // Positioned from the title panel's right edge at creation time; the top-right anchor
            // keeps it pinned to that corner when the panel is resized later.
            var btClose = new WImageButton
            {
                Bounds = new Rectangle(titlePanel.Right - 29, titlePanel.Top + 1, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.close_normal,
                DownImage = Images.close_down,
                HoverImage = Images.close_hover
            };
            btClose.Click += (sender, args) => Close();
            // As CancelButton, Esc triggers this button's Close, which the FormClosing handler
            // still refuses while the countdown is running.
            CancelButton = btClose;
            titlePanel.Controls.Add(btClose);
            // Button bar: column 0 takes the spare width and columns 1 to 3 size to their buttons.
            // This pushes the main buttons to the right, while a control in column 0 docked Left
            // stays at the far left.
            var mainContentLayoutPanel = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(30, 0, 30, 24),
                ColumnCount = 4
            };
            mainContentLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            mainContentLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            mainContentLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            mainContentLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            mainContentLayoutPanel.MouseDown += OnMouseDownHandler;
            mainContentLayoutPanel.MouseMove += OnMouseMoveHandler;
            rootLayoutPanel.Controls.Add(mainContentLayoutPanel, 0, 2);

            if (_type == 1)
            {
                // Declared outside the three branches so the countdown timer below can capture
                // whichever cancel button the chosen branch created.
                WImageButtonRoundCorner btCancel;
                // A five-second wait is the default for this layout. Only the logged-in, unexpired
                // branch resets it to zero, so the not-logged-in and expired branches start the
                // countdown.
                _canClose = 5;
                // 1 是未认证
                if (!Passport.Instance.IsLogged)
                {
                    // Shown only to users who are not logged in. It sits in column 0, docked left,
                    // opposite the purchase and evaluate buttons.
                    var btLogin = new WImageButtonRoundCorner
                    {
                        Dock = DockStyle.Left,
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Padding = Padding.Empty,
                        MinimumSize = new Size(120, 32),
                        CornerRadius = new ArcRadiusF(4.5f),
                        NormalBackColor = Color.FromArgb(78, 90, 108),
                        HoverBackColor = Color.FromArgb(28, 163, 233),
                        DownBackColor = Color.FromArgb(23, 134, 191),
                        NormalForeColor = Color.FromArgb(205, 207, 210),
                        HoverForeColor = Color.FromArgb(255, 255, 255),
                        DownForeColor = Color.FromArgb(209, 231, 242),
                        Text = Lang.Get("reg_login"),
                        TextAlign = ContentAlignment.MiddleCenter
                    };
                    mainContentLayoutPanel.Controls.Add(btLogin, 0, 0);
                    btLogin.Click += (sender, args) =>
                    {
                        // The passport dialog is dispatched through the main form. ShadowMaskColor
                        // is set around the call and cleared in finally, so the main form's mask
                        // is removed even if DisplayPassportAccount throws.
                        Program.MainForm.BeginInvokeIfRequired(new Action(() =>
                        {
                            try
                            {
                                Program.MainForm.ShadowMaskColor = Color.FromArgb(127, Color.Black);
                                Passport.Instance.DisplayPassportAccount();
                            }
                            finally
                            {
                                Program.MainForm.ShadowMaskColor = Color.Empty;
                            }
                        }));
                        // The countdown is zeroed before Close; otherwise FormClosing would see a
                        // positive value and cancel the close that the login action needs.
                        _canClose = 0;
                        Close();
                    };
                    var btPurchase = new WImageButtonRoundCorner
                    {
                        Dock = DockStyle.Fill,
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Padding = Padding.Empty,
                        MinimumSize = new Size(100, 32),
                        Margin = new Padding(16, 0, 0, 0),
                        CornerRadius = new ArcRadiusF(4.5f),
                        NormalBackColor = Color.FromArgb(23, 176, 19),
                        HoverBackColor = Color.FromArgb(26, 199, 21),
                        DownBackColor = Color.FromArgb(20, 153, 17),
                        ForeColor = Color.White,
                        Text = Lang.Get("button_purchase"),
                        TextAlign = ContentAlignment.MiddleCenter
                    };
                    mainContentLayoutPanel.Controls.Add(btPurchase, 3, 0);
                    btPurchase.Click += (sender, args) => Global.OrderPage.OpenUrl();

                    // Evaluate button: it starts disabled and returns DialogResult.Cancel when
                    // clicked. It becomes enabled only when the timer below counts _canClose down
                    // to zero.
                    btCancel = new WImageButtonRoundCorner
                    {
                        Dock = DockStyle.Fill,
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Padding = Padding.Empty,
                        MinimumSize = new Size(100, 32),
                        Margin = new Padding(16, 0, 0, 0),
                        CornerRadius = new ArcRadiusF(4.5f),
                        NormalBackColor = Color.FromArgb(89, 94, 100),
                        HoverBackColor = Color.FromArgb(28, 163, 233),
                        DownBackColor = Color.FromArgb(23, 134, 191),
                        NormalForeColor = Color.FromArgb(205, 207, 210),
                        HoverForeColor = Color.FromArgb(255, 255, 255),
                        DownForeColor = Color.FromArgb(209, 231, 242),
                        Text = Lang.Get("button_evaluate"),
                        TextAlign = ContentAlignment.MiddleCenter,
                        Disabled = true,
                        DialogResult = DialogResult.Cancel
                    };
                    mainContentLayoutPanel.Controls.Add(btCancel, 2, 0);
                }
                // 2 是过期
                else if (Passport.Instance.IsExpired)
                {
                    // Expired accounts get a renew button in the rightmost column instead of login
                    // and purchase.
                    var btRenew = new WImageButtonRoundCorner
                    {
                        Dock = DockStyle.Fill,
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Padding = Padding.Empty,
                        MinimumSize = new Size(100, 32),
                        Margin = new Padding(16, 0, 0, 0),
                        CornerRadius = new ArcRadiusF(4.5f),
                        NormalBackColor = Color.FromArgb(23, 176, 19),
                        HoverBackColor = Color.FromArgb(26, 199, 21),
                        DownBackColor = Color.FromArgb(20, 153, 17),
                        ForeColor = Color.White,
                        Text = Lang.Get("reg_renew"),
                        TextAlign = ContentAlignment.MiddleCenter
                    };
                    mainContentLayoutPanel.Controls.Add(btRenew, 3, 0);
                    btRenew.Click += (sender, args) => Global.RenewPage.OpenUrl();

                    // In this branch the evaluate button moves to column 0, docked left, leaving
                    // the renew button alone on the right.
                    btCancel = new WImageButtonRoundCorner
                    {
                        Dock = DockStyle.Left,
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Padding = Padding.Empty,
                        MinimumSize = new Size(100, 32),
                        CornerRadius = new ArcRadiusF(4.5f),
                        NormalBackColor = Color.FromArgb(89, 94, 100),
                        HoverBackColor = Color.FromArgb(28, 163, 233),
                        DownBackColor = Color.FromArgb(23, 134, 191),
                        NormalForeColor = Color.FromArgb(205, 207, 210),
                        HoverForeColor = Color.FromArgb(255, 255, 255),
                        DownForeColor = Color.FromArgb(209, 231, 242),
                        Text = Lang.Get("button_evaluate"),
                        TextAlign = ContentAlignment.MiddleCenter,
                        Disabled = true,
                        DialogResult = DialogResult.Cancel
                    };
                    mainContentLayoutPanel.Controls.Add(btCancel, 0, 0);
                }
                // 3 是已认证
                else
                {
                    // The logged-in, unexpired case shows only this close-labelled button in the
                    // rightmost column, with no countdown.
                    btCancel = new WImageButtonRoundCorner
                    {
                        Dock = DockStyle.Left,
                        AutoSize = true,
                        AutoSizeMode = AutoSizeMode.GrowAndShrink,
                        Padding = Padding.Empty,
                        MinimumSize = new Size(100, 32),
                        CornerRadius = new ArcRadiusF(4.5f),
                        NormalBackColor = Color.FromArgb(89, 94, 100),
                        HoverBackColor = Color.FromArgb(28, 163, 233),
                        DownBackColor = Color.FromArgb(23, 134, 191),
                        NormalForeColor = Color.FromArgb(205, 207, 210),
                        HoverForeColor = Color.FromArgb(255, 255, 255),
                        DownForeColor = Color.FromArgb(209, 231, 242),
                        Text = Lang.Get("close"),
                        TextAlign = ContentAlignment.MiddleCenter,
                        Disabled = true,
                        DialogResult = DialogResult.Cancel
                    };
                    mainContentLayoutPanel.Controls.Add(btCancel, 3, 0);
                    // With the countdown at zero, the timer block below is skipped and FormClosing
                    // never cancels.
                    _canClose = 0;
                }
                // The timer is only set up when a wait is pending, which happens in the
                // not-logged-in and expired branches.
                if (_canClose > 0)
                {
                    // Created on Shown so the countdown starts when the dialog becomes visible
                    // rather than when its controls are built.
                    Shown += (sender, args) =>
                    {
                        // SynchronizingObject = this marshals Elapsed onto the form's UI thread,
                        // so the handler can change button text and state directly.
                        var timer = new Timer
                        {
                            Interval = 1000,
                            Enabled = true,
                            SynchronizingObject = this
                        };
                        timer.Elapsed += (o, eventArgs) =>
                        {
                            // The sender is the timer itself; it is disposed once the count
                            // reaches zero, which stops any further ticks.
                            if (o is Timer t)
                            {
                                _canClose--;
                                // Trace from 5: the first tick after one second gives 4 and the
                                // label "evaluate (4)". The fifth tick gives 0, the plain label
                                // and an enabled button. Before the first tick the button shows
                                // the plain label but is disabled.
                                btCancel.Text = _canClose > 0 ? $@"{Lang.Get("button_evaluate")} ({_canClose})" : Lang.Get("button_evaluate"); ;
                                btCancel.Disabled = _canClose > 0;
                                if (_canClose <= 0)
                                {
                                    t.Dispose();
                                }
                            }
                        };
                    };
                }
            }
            else if (ConfigFile.Register.IsTrial)
            {
                // Six seconds here: the first tick turns 6 into 5, so the visible count runs 5
                // down to 1, and the button unlocks after the sixth second.
                _canClose = 6;
                // Despite its variable name, this first button is the register button in column 1.
                // The variable is reused for the evaluate button further down.
                var btCancel = new WImageButtonRoundCorner
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Padding = Padding.Empty,
                    MinimumSize = new Size(100, 32),
                    Margin = new Padding(0, 0, 16, 0),
                    CornerRadius = new ArcRadiusF(4.5f),
                    NormalBackColor = Color.FromArgb(78, 90, 108),
                    HoverBackColor = Color.FromArgb(28, 163, 233),
                    DownBackColor = Color.FromArgb(23, 134, 191),
                    NormalForeColor = Color.FromArgb(205, 207, 210),
                    HoverForeColor = Color.FromArgb(255, 255, 255),
                    DownForeColor = Color.FromArgb(209, 231, 242),
                    Text = Lang.Get("button_register"),
                    TextAlign = ContentAlignment.MiddleCenter
                };
                mainContentLayoutPanel.Controls.Add(btCancel, 1, 0);
                btCancel.Click += (sender, args) =>
                {
                    // FormRegister is shown modally over this dialog and disposed afterwards. Only
                    // a Yes result from it sets this dialog's DialogResult to OK.
                    using (var register = new FormRegister())
                    {
                        if (DialogResult.Yes == register.ShowDialog(this))
                        {
                            DialogResult = DialogResult.OK;
                        }
                    }
                };
                var btPurchase = new WImageButtonRoundCorner
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Padding = Padding.Empty,
                    MinimumSize = new Size(100, 32),
                    CornerRadius = new ArcRadiusF(4.5f),
                    NormalBackColor = Color.FromArgb(23, 176, 19),
                    HoverBackColor = Color.FromArgb(26, 199, 21),
                    DownBackColor = Color.FromArgb(20, 153, 17),
                    ForeColor = Color.White,
                    Text = Lang.Get("button_purchase"),
                    TextAlign = ContentAlignment.MiddleCenter
                };
                mainContentLayoutPanel.Controls.Add(btPurchase, 2, 0);
                btPurchase.Click += (sender, args) => Global.OrderPage.OpenUrl();

                // The variable now holds the evaluate button. The register click handler above
                // does not use it, so reassigning it changes nothing there, and the timer lambda
                // below captures this button.
                btCancel = new WImageButtonRoundCorner
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Padding = Padding.Empty,
                    MinimumSize = new Size(100, 32),
                    Margin = new Padding(16, 0, 0, 0),
                    CornerRadius = new ArcRadiusF(4.5f),
                    NormalBackColor = Color.FromArgb(89, 94, 100),
                    HoverBackColor = Color.FromArgb(28, 163, 233),
                    DownBackColor = Color.FromArgb(23, 134, 191),
                    NormalForeColor = Color.FromArgb(205, 207, 210),
                    HoverForeColor = Color.FromArgb(255, 255, 255),
                    DownForeColor = Color.FromArgb(209, 231, 242),
                    Text = Lang.Get("button_evaluate"),
                    TextAlign = ContentAlignment.MiddleCenter,
                    Disabled = true,
                    DialogResult = DialogResult.Cancel
                };
                mainContentLayoutPanel.Controls.Add(btCancel, 3, 0);
                // The same Shown-started, UI-marshalled countdown as the type-1 path, starting
                // from 6 instead of 5.
                Shown += (sender, args) =>
                {
                    var timer = new Timer
                    {
                        Interval = 1000,
                        Enabled = true,
                        SynchronizingObject = this
                    };
                    timer.Elapsed += (o, eventArgs) =>
                    {
                        if (o is Timer t)
                        {
                            _canClose--;
                            btCancel.Text = _canClose > 0 ? $@"{Lang.Get("button_evaluate")} ({_canClose})" : Lang.Get("button_evaluate"); ;
                            btCancel.Disabled = _canClose > 0;
                            if (_canClose <= 0)
                            {
                                t.Dispose();
                            }
                        }
                    };
                };
            }
            else
            {
                // 已注册
                _canClose = 0;
                // Registered users get a change-license link in column 0 and an OK button on the
                // right, with no countdown.
                var btChangeLicense = new LinkLabel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    BackColor = Color.Transparent,
                    Text = Lang.Get("change_license"),
                    TextAlign = ContentAlignment.BottomLeft,
                    Font = GlobalFonts.Font12,
                    LinkBehavior = LinkBehavior.NeverUnderline,
                    LinkColor = Color.FromArgb(23, 134, 191),
                };
                mainContentLayoutPanel.Controls.Add(btChangeLicense, 0, 0);
                btChangeLicense.LinkClicked += (sender, args) =>
                {
                    // The registration dialog is queued to the current UI synchronization context
                    // instead of being shown inline. This handler therefore returns and Close runs
                    // first, and the new dialog is owned by this dialog's Owner, passed in as the
                    // task state.
                    Task.Factory.StartNew(owner =>
                    {
                        using (var form = new FormRegister())
                        {
                            form.ShowDialog(owner as IWin32Window);
                        }
                    }, Owner, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.FromCurrentSynchronizationContext());
                    Close();
                };
                // Plain confirmation button; its DialogResult of OK closes the dialog without any
                // handler.
                var btOk = new WImageButtonRoundCorner
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Padding = Padding.Empty,
                    MinimumSize = new Size(100, 32),
                    CornerRadius = new ArcRadiusF(4.5f),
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
                mainContentLayoutPanel.Controls.Add(btOk, 3, 0);
            }
            // Second pass on the same type flag: it fills the content row after the buttons have
            // been created above.
            if (_type == 1)
            {
                // Eleven rows: ten AutoSize rows hold rows 0 to 9 below, and the final 100% row
                // takes any leftover height so the content stays packed at the top.
                var benefitsLayoutPanel = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(30, 30, 30, 10),
                    RowCount = 11
                };
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                benefitsLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                benefitsLayoutPanel.MouseDown += OnMouseDownHandler;
                benefitsLayoutPanel.MouseMove += OnMouseMoveHandler;
                rootLayoutPanel.Controls.Add(benefitsLayoutPanel, 0, 1);

                var titleInfoLayoutPanel = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(30, 6, 30, 6),
                    ColumnCount = 2
                };
                titleInfoLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                titleInfoLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                titleInfoLayoutPanel.MouseDown += OnMouseDownHandler;
                titleInfoLayoutPanel.MouseMove += OnMouseMoveHandler;
                benefitsLayoutPanel.Controls.Add(titleInfoLayoutPanel, 0, 0);

                var titleImage = new WImagePictureBox
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(2, 0, 2, 0),
                    Image = Images.pop_trial
                };
                titleInfoLayoutPanel.Controls.Add(titleImage, 0, 0);

                var titleText = new WImageLabel()
                {
                    Dock = DockStyle.Fill,
                    AutoSizeHeightOnly = true,
                    Margin = new Padding(16, 0, 0, 0),
                    Text = Lang.Get(Passport.Instance.IsLogged ? "reg_status_2" : "reg_status_1"),
                    Font = GlobalFonts.Font16,
                    TextAlign = ContentAlignment.MiddleLeft,
                    ForeColor = Color.Red
                };
                titleInfoLayoutPanel.Controls.Add(titleText, 1, 0);

                var label1 = new WImageLabel
                {
                    Dock = DockStyle.Fill,
                    AutoSizeHeightOnly = true,
                    Margin = new Padding(30, 16, 30, 4),
                    Text = Lang.Get("reg_trial_limit"),
                    ForeColor = Color.FromArgb(0x33, 0x33, 0x33)
                };
                benefitsLayoutPanel.Controls.Add(label1, 0, 1);
                //part 1: 
                var part1Panel = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(30, 4, 30, 4),
                    ColumnCount = 2,
                    RowCount = 3
                };
                part1Panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                part1Panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                part1Panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                part1Panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                part1Panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                part1Panel.MouseDown += OnMouseDownHandler;
                part1Panel.MouseMove += OnMouseMoveHandler;
                benefitsLayoutPanel.Controls.Add(part1Panel, 0, 2);
                var part1ImagePictureBox = new WImagePictureBox
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(2, 0, 2, 0),
                    Image = Images.pop_invalid
                };
                part1Panel.Controls.Add(part1ImagePictureBox, 0, 0);
                part1Panel.SetRowSpan(part1ImagePictureBox, 3);
                var part1Html = new HtmlLabel()
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(4, 0, 0, 0),
                    Text = GetHtmlText(Lang.Get("reg_trial_limit_1")),
                    ForeColor = Color.FromArgb(0x33, 0x33, 0x33),
                    IsContextMenuEnabled = false,
                    IsSelectionEnabled = false
                };
                part1Panel.Controls.Add(part1Html, 1, 1);
                //part 2: 
                var part2Panel = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(30, 4, 30, 4),
                    ColumnCount = 2,
                    RowCount = 3
                };
                part2Panel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                part2Panel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                part2Panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                part2Panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                part2Panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
                part2Panel.MouseDown += OnMouseDownHandler;
                part2Panel.MouseMove += OnMouseMoveHandler;
                benefitsLayoutPanel.Controls.Add(part2Panel, 0, 3);
                var part2ImagePictureBox = new WImagePictureBox
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(2, 0, 2, 0),
                    Image = Images.pop_invalid
                };
                part2Panel.Controls.Add(part2ImagePictureBox, 0, 0);
                part2Panel.SetRowSpan(part2ImagePictureBox, 3);
                var part2Html = new HtmlLabel()
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(4, 0, 0, 0),
                    Text = GetHtmlText(Lang.Get("reg_trial_limit_2")),
                    ForeColor = Color.FromArgb(0x33, 0x33, 0x33),
                    IsContextMenuEnabled = false,
                    IsSelectionEnabled = false
                };
                part2Panel.Controls.Add(part2Html, 1, 1);
                //line
                var label4 = new Panel
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(0, 16, 0, 16),
                    Height = 1,
                    BackColor = Color.FromArgb(229, 234, 237)
                };
                benefitsLayoutPanel.Controls.Add(label4, 0, 4);
                var reminder = new WImageLabel
                {
                    Dock = DockStyle.Fill,
                    AutoSizeHeightOnly = true,
                    Margin = new Padding(30, 4, 30, 4),
                    Text = Lang.Get(Passport.Instance.IsLogged ? "reg_benefit_renew" : "reg_benefit_login"),
                    ForeColor = Color.FromArgb(0x33, 0x33, 0x33),
                };
                benefitsLayoutPanel.Controls.Add(reminder, 0, 5);
                //Item 1: 
                var item1 = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(30, 4, 30, 4),
                    ColumnCount = 2
                };
                item1.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                item1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                item1.MouseDown += OnMouseDownHandler;
                item1.MouseMove += OnMouseMoveHandler;
                benefitsLayoutPanel.Controls.Add(item1, 0, 6);
                var image1 = new WImagePictureBox
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(5, 0, 5, 0),
                    Image = Images.pop_right
                };
                item1.Controls.Add(image1, 0, 0);
                var label5 = new WImageLabel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(8, 0, 0, 0),
                    Text = Lang.Get("reg_benefit_1"),
                    TextAlign = ContentAlignment.MiddleLeft,
                    ForeColor = Color.FromArgb(0x33, 0x33, 0x33)
                };
                item1.Controls.Add(label5, 1, 0);
                //Item 2: 
                var item2 = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(30, 4, 30, 4),
                    ColumnCount = 2
                };
                item2.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                item2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                item2.MouseDown += OnMouseDownHandler;
                item2.MouseMove += OnMouseMoveHandler;
                benefitsLayoutPanel.Controls.Add(item2, 0, 7);
                var image2 = new WImagePictureBox
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(5, 0, 5, 0),
                    Image = Images.pop_right
                };
                item2.Controls.Add(image2, 0, 0);
                var label6 = new WImageLabel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(8, 0, 0, 0),
                    Text = Lang.Get("reg_benefit_2"),
                    TextAlign = ContentAlignment.MiddleLeft,
                    ForeColor = Color.FromArgb(0x33, 0x33, 0x33)
                };
                item2.Controls.Add(label6, 1, 0);
                //Item 3: 
                var item3 = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(30, 4, 30, 4),
                    ColumnCount = 2
                };
                item3.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                item3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                item3.MouseDown += OnMouseDownHandler;
                item3.MouseMove += OnMouseMoveHandler;
                benefitsLayoutPanel.Controls.Add(item3, 0, 8);
                var image3 = new WImagePictureBox
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(5, 0, 5, 0),
                    Image = Images.pop_right
                };
                item3.Controls.Add(image3, 0, 0);
                var label7 = new WImageLabel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(8, 0, 0, 0),
                    Text = Lang.Get("reg_benefit_3"),
                    TextAlign = ContentAlignment.MiddleLeft,
                    ForeColor = Color.FromArgb(0x33, 0x33, 0x33)
                };
                item3.Controls.Add(label7, 1, 0);
                //Item 4: 
                var item4 = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(30, 4, 30, 4),
                    ColumnCount = 2
                };
                item4.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                item4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
                item4.MouseDown += OnMouseDownHandler;
                item4.MouseMove += OnMouseMoveHandler;
                benefitsLayoutPanel.Controls.Add(item4, 0, 9);
                var image4 = new WImagePictureBox
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(5, 0, 5, 0),
                    Image = Images.pop_right
                };
                item4.Controls.Add(image4, 0, 0);
                var label8 = new WImageLabel
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    Margin = new Padding(8, 0, 0, 0),
                    Text = Lang.Get("reg_benefit_4"),
                    TextAlign = ContentAlignment.MiddleLeft,
                    ForeColor = Color.FromArgb(0x33, 0x33, 0x33)
                };
                item4.Controls.Add(label8, 1, 0);

                // The type-1 layout uses a fixed size instead of the width measurement used in the
                // other branch.
                Size = new Size(660, 500);
            }
            else
            {
                // Running minimum width for the form. Each branch below raises it from measured
                // text, and the form width becomes the larger of this and the default 560.
                var all = 0;
                var infomationLayout = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(30, 30, 30, 10),
                    RowCount = 2,
                    ColumnCount = 2
                };
                // A 100x100 top-left cell reserves room for the painted warning icon; the second
                // column and the second row take the remaining space.
                infomationLayout.RowStyles.Add(new RowStyle(SizeType.Absolute, 100));
                infomationLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                infomationLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 100));
                infomationLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                infomationLayout.MouseDown += OnMouseDownHandler;
                infomationLayout.MouseMove += OnMouseMoveHandler;
                rootLayoutPanel.Controls.Add(infomationLayout, 0, 1);
                if (ConfigFile.Register.IsTrial)
                {
#region 试用期
                    // The 80x80 warning image is painted straight onto the layout's top-left cell
                    // rather than hosted in a control.
                    infomationLayout.Paint += (sender, args) =>
                    {
                        var graphs = args.Graphics;
                        graphs.SmoothingMode = SmoothingMode.AntiAlias;
                        graphs.ScaleTransform(sender as Control);
                        graphs.DrawImage(Images.register_warning, new Rectangle(0, 0, 80, 80));
                        graphs.ResetTransform();
                    };

                    var description = new WImageLabel
                    {
                        Dock = DockStyle.Fill,
                        AutoSize = true,
                        Margin = new Padding(0, 0, 0, 20),
                        ForeColor = Color.FromArgb(255, 137, 50),
                        Font = GlobalFonts.Font14Bold,
                        Text = string.Join(Environment.NewLine, new[]
                        {
                            Lang.Get("trial_limitation_convert"),
                            Lang.Get("recording_trial_limitation1"),
                            Lang.Get("recording_trial_limitation2")
                        }),
                        TextAlign = ContentAlignment.MiddleLeft,
                    };
                    description.MouseDown += OnMouseDownHandler;
                    description.MouseMove += OnMouseMoveHandler;
                    infomationLayout.Controls.Add(description, 1, 0);
                    using (var graphics = CreateGraphics())
                    {
                        var size = graphics.MeasureString(description.Text, description.Font);
                        // Needed width = measured text width divided by dpiX, plus 176 for the
                        // icon column and margins. For example, a 500-wide measurement with dpiX
                        // of 1 gives 676, which later wins over the 560 default.
                        all = (int)Math.Ceiling(size.Width / dpiX + 176);
                    }
#endregion
                }
                else
                {
#region 授权
                    var titleLayoutPanel = new WImageTableLayoutPanel
                    {
                        Dock = DockStyle.Fill,
                        RowCount = 3,
                    };
                    titleLayoutPanel.MouseDown += OnMouseDownHandler;
                    titleLayoutPanel.MouseMove += OnMouseMoveHandler;
                    infomationLayout.Controls.Add(titleLayoutPanel, 0, 0);
                    // Spanning both columns centers the thank-you block across the whole width,
                    // since there is no icon in this case.
                    infomationLayout.SetColumnSpan(titleLayoutPanel, 2);
                    var thanks = new WImageLabel
                    {
                        Dock = DockStyle.Fill,
                        AutoSize = true,
                        Margin = new Padding(0, 10, 0, 20),
                        ForeColor = Color.FromArgb(255, 137, 50),
                        Font = GlobalFonts.Font26Bold,
                        Text = Lang.Get("reg_thank_you"),
                        TextAlign = ContentAlignment.MiddleCenter,
                    };
                    thanks.MouseDown += OnMouseDownHandler;
                    thanks.MouseMove += OnMouseMoveHandler;
                    var title = new WImageLabel
                    {
                        Dock = DockStyle.Fill,
                        AutoSize = true,
                        ForeColor = Color.FromArgb(51, 51, 51),
                        Font = GlobalFonts.Font14Bold,
                        Text = string.Format(Lang.Get("reg_registred_for"), ConfigFile.Register.Email),
                        TextAlign = ContentAlignment.MiddleCenter,
                    };
                    title.MouseDown += OnMouseDownHandler;
                    title.MouseMove += OnMouseMoveHandler;
                    using (var graphics = CreateGraphics())
                    {
                        var size1 = graphics.MeasureString(thanks.Text, thanks.Font);
                        var size2 = graphics.MeasureString(title.Text, title.Font);
                        // The wider of the two headings decides. For example, widths of 300 and
                        // 420 with dpiX of 1 give ceil(420 + 108) = 528.
                        all = (int)Math.Ceiling(Math.Max(size1.Width, size2.Width) / dpiX + 108);
                    }
                    // Added together with AddRange, so the two labels fill the title table's cells
                    // in order: thanks first, then the registered-for line.
                    titleLayoutPanel.Controls.AddRange(new Control[] { thanks, title });
#endregion
                }

                // The group box title key changes between trial and registered. The five benefit
                // lines painted inside use the "trial_benefits" keys in both cases.
                var benefitsPanel = new GroupBox
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(0, 10, 0, 0),
                    FlatStyle = FlatStyle.Flat,
                    ForeColor = Color.FromArgb(51, 51, 51),
                    Font = GlobalFonts.Font12Bold,
                    Text = Lang.Get(ConfigFile.Register.IsTrial ? "trial_benefits" : "reg_benefits")
                };
                benefitsPanel.MouseDown += OnMouseDownHandler;
                benefitsPanel.MouseMove += OnMouseMoveHandler;
                benefitsPanel.Paint += (sender, args) =>
                {
                    var graphics = args.Graphics;
                    graphics.SmoothingMode = SmoothingMode.AntiAlias;
                    graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    graphics.ScaleTransform(sender as Control);
                    using (var brush = new SolidBrush(Color.FromArgb(102, 102, 102)))
                    {
                        // Five rows spaced 25 units apart starting at y = 30: a check image at x =
                        // 20 and its text at x = 40, all in scaled coordinates.
                        graphics.DrawImageUnscaled(Images.register_ok, 20, 30);
                        graphics.DrawString(Lang.Get("trial_benefits1"), GlobalFonts.Font11Fixed, brush, new PointF(40, 30));
                        graphics.DrawImageUnscaled(Images.register_ok, 20, 55);
                        graphics.DrawString(Lang.Get("trial_benefits2"), GlobalFonts.Font11Fixed, brush, new PointF(40, 55));
                        graphics.DrawImageUnscaled(Images.register_ok, 20, 80);
                        graphics.DrawString(Lang.Get("trial_benefits3"), GlobalFonts.Font11Fixed, brush, new PointF(40, 80));
                        graphics.DrawImageUnscaled(Images.register_ok, 20, 105);
                        graphics.DrawString(Lang.Get("trial_benefits4"), GlobalFonts.Font11Fixed, brush, new PointF(40, 105));
                        graphics.DrawImageUnscaled(Images.register_ok, 20, 130);
                        graphics.DrawString(Lang.Get("trial_benefits5"), GlobalFonts.Font11Fixed, brush, new PointF(40, 130));
                    }
                    graphics.ResetTransform();
                };
                infomationLayout.Controls.Add(benefitsPanel, 0, 1);
                infomationLayout.SetColumnSpan(benefitsPanel, 2);
                using (var graphics = CreateGraphics())
                {
                    var size1 = graphics.MeasureString(benefitsPanel.Text, benefitsPanel.Font);
                    // The group box title also sets a floor: its measured width over dpiX plus 160
                    // (30 + 50 + 30 + 50). The larger of this and the earlier branch value is
                    // kept.
                    all = Math.Max((int)Math.Ceiling(size1.Width / dpiX + 30 + 50 + 30 + 50), all);
                }

                // The form only grows. If every measurement comes out under 560, the default width
                // stays.
                Width = Math.Max(DefaultSize.Width, all);
            }
            ResumeLayout();
            // One gate covers every close path (close button, Esc, DialogResult buttons, Close
            // calls) while the countdown is positive. When _canClose is zero, as it is in the
            // registered and logged-in branches, closing is never blocked.
            FormClosing += (sender, args) => args.Cancel = _canClose > 0;
            base.OnCreateControl();
        }

        /// <summary>
        /// Whitespace-only or null text comes back unchanged. Otherwise the highlighted text is
        /// wrapped in a 12px, dark-grey span for HtmlLabel.
        /// </summary>
        private static string GetHtmlText(string text)
        {
            return string.IsNullOrWhiteSpace(text) ? text : $"<span style=\"font-size: 12px; color: #333333;\">{GetRedText(text)}</span>";
        }

        /// <summary>
        /// Works per character: each digit or '%' becomes its own bold red span, and every other
        /// character is copied unchanged. For example, "Up to 50%" becomes "Up to " followed by
        /// three red spans for 5, 0 and %.
        /// </summary>
        private static string GetRedText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return text;
            }
            else
            {
                return string.Join(string.Empty, text.Select(c => char.IsDigit(c) || c == '%'
                ? $"<span style=\"font-weight: bolder; color: red;\">{c}</span>" : $"{c}"));
            }
        }
    }
}
