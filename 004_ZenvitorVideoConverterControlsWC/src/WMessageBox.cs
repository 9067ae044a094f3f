/*
 * Shows a custom-drawn modal message box in place of the standard one, with an optional check box
 * whose state is handed back through a ref bool?. Every Show overload funnels into the one that
 * takes an owner form. The overload without an owner first picks a form from the open forms and
 * then forwards to it. The final overload fills a fresh WMessageBoxImpl with the text, buttons,
 * icon kind and the static icon images, shows it modally against the owner, and copies the check
 * box state back to the caller. The nested form builds its whole layout in OnCreateControl: a
 * hand-painted title row with a close button, a centre grid holding the icon and message, and a
 * bottom row holding the check box and the buttons for the requested MessageBoxButtons. It then
 * sizes the client area to fit the measured message text.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// The five static images are shared by every box shown afterwards. Assigning one of them
    /// changes the icon used by all later Show calls, and each call copies the current values into
    /// the new form.
    /// </summary>
    public static class WMessageBox
    {
        /// <summary>
        /// Used for any MessageBoxIcon value that is not Hand, Question, Exclamation or Asterisk,
        /// which in practice is MessageBoxIcon.None. Error and Stop share Hand's value, Warning
        /// shares Exclamation's, and Information shares Asterisk's.
        /// </summary>
        public static Image IconNone { get; set; }

        public static Image IconError { get; set; }

        public static Image IconQuestion { get; set; }

        public static Image IconWarning { get; set; }

        public static Image IconInformation { get; set; }

        /// <summary>
        /// Loads the default images from the Images resources before the first use of the class.
        /// Callers who want other icons set the properties after this has run and before calling
        /// Show.
        /// </summary>
        static WMessageBox()
        {
            IconNone = Images.pop_ok;
            IconError = Images.pop_error;
            IconQuestion = Images.pop_question;
            IconWarning = Images.pop_warning;
            IconInformation = Images.pop_information;
        }

        //no form
        public static DialogResult Show(string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK, 
            MessageBoxIcon icon = MessageBoxIcon.Asterisk)
        {
            // A null flag keeps the check box hidden. The value written back through ref is simply
            // dropped here.
            bool? dontShowAgain = null;
            return Show(ref dontShowAgain, text, caption, buttons, icon);
        }
        //指定自定义窗口为owner
        public static DialogResult Show(Form owner, string text, string caption = null,
            MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Asterisk)
        {
            // Same as the overload above, but with an explicit owner. If owner is null, the chain
            // ends in DialogResult.None and no box appears.
            bool? dontShowAgain = null;
            return Show(ref dontShowAgain, owner, text, caption, buttons, icon);
        }


        public static DialogResult Show(ref bool? dontShowAgain, string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK,
            MessageBoxIcon icon = MessageBoxIcon.Asterisk)
        {
            // Passing null as the check box text makes the box fall back to the localized
            // "dont_show_again" string whenever the check box is visible.
            return Show(ref dontShowAgain, text, caption, null, buttons, icon);
        }
        public static DialogResult Show(ref bool? dontShowAgain, Form owner, string text, string caption = null,
            MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Asterisk)
        {
            // Forwards with a null check box text, so the same default label applies.
            return Show(ref dontShowAgain, owner, text, caption, null, buttons, icon);
        }
        
        /// <summary>
        /// 获取当前windows激活状态下的form作为owner窗口
        /// </summary>
        /// <param name="dontShowAgain">是否再次显示，或是否记住上次选择</param>
        /// <param name="text">text</param>
        /// <param name="caption">caption</param>
        /// <param name="textCheckBox">文本前的选择框文字</param>
        /// <param name="buttons">buttons</param>
        /// <param name="icon">icon</param>
        public static DialogResult Show(ref bool? dontShowAgain, string text, string caption = null,
            string textCheckBox = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Asterisk)
        {
            // Holds the native handle that the owner search below compares against each open
            // form's Handle.
            var hWnd = NativeMethods.GetActiveWindow();
            // The form whose handle equals the active window is taken as owner.
            // GetActiveWindow reports only the active window of the calling thread's queue, so
            // from a thread that owns no window, or while the application is in the background, no
            // form matches and the first visible open form is taken as owner instead.
            var pakForm = System.Windows.Forms.Application.OpenForms.OfType<Form>().FirstOrDefault(window => Convert.ToBoolean(window.InvokeIfRequired(new Func<IntPtr, bool>(arg => window.Handle == arg), hWnd)))
                ?? System.Windows.Forms.Application.OpenForms.OfType<Form>().FirstOrDefault(window => window.IsHandleCreated && window.Visible);
            // If no open form matched either test, pakForm is null and the next overload returns
            // DialogResult.None without showing anything.
            return Show(ref dontShowAgain, pakForm, text, caption, textCheckBox, buttons, icon);
        }
        /// <summary>
        /// This is the single place where a box is actually created and shown. The owner is
        /// required, the ref flag is both input and output, and the returned DialogResult is
        /// whatever ShowDialog produced.
        /// </summary>
        public static DialogResult Show(ref bool? dontShowAgain, Form owner, string text, string caption = null,
            string textCheckBox = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Asterisk)
        {
            // With no owner nothing is shown, and dontShowAgain is left exactly as the caller
            // passed it.
            if (owner == null) return DialogResult.None;

            // The ref parameter is copied into a local because C# does not allow a ref parameter
            // to be captured inside the lambda below.
            bool? again = dontShowAgain;
            // The lambda returns an anonymous type typed as object. dynamic lets DR and DSA be
            // read from it by runtime binding after the call returns. Renaming either member
            // inside the lambda without changing the reads below fails only at run time.
            dynamic r =
                owner.InvokeIfRequired(new Func<IWin32Window, object>(arg =>
                {
                    // When the owner is a WFormBase, ShowActivate(null, false) is called on it
                    // before the dialog is built and shown.
                    if (arg is WFormBase)
                    {
                        (arg as WFormBase).ShowActivate(null, false);
                    }
                    // A new form is created on every call. All of its properties are set here,
                    // before ShowDialog, because OnCreateControl reads them when the form's
                    // controls are created.
                    var messageForm = new WMessageBoxImpl
                    {
                        DontShowAgain = again,
                        MessageBoxText = text,
                        MessageBoxCaption = caption,
                        MessageBoxCheckBoxText = textCheckBox,
                        MessageBoxButtons = buttons,
                        MessageBoxIcon = icon,
                        IconNone = IconNone,
                        IconError = IconError,
                        IconQuestion = IconQuestion,
                        IconWarning = IconWarning,
                        IconInformation = IconInformation
                    };
                    // ShowDialog blocks until the form closes, so DontShowAgain is read only after
                    // the FormClosed handler has copied the check box state into it.
                    return new { DR = messageForm.ShowDialog(arg), DSA = messageForm.DontShowAgain };
                }), owner);
            // When the box was shown without a flag (null), DSA is still null, so the caller's
            // variable keeps null.
            dontShowAgain = r.DSA;
            return r.DR;
        }

        /// <summary>
        /// A borderless-looking fixed dialog whose content is driven entirely by the public
        /// properties below. None of those properties has any effect once OnCreateControl has run.
        /// </summary>
        private class WMessageBoxImpl : WFormBase
        {
            public string MessageBoxText { get; set; }
            public string MessageBoxCaption { get; set; }
            public string MessageBoxCheckBoxText { get; set; }
            public MessageBoxButtons MessageBoxButtons { get; set; }
            public MessageBoxIcon MessageBoxIcon { get; set; }
            public Image IconNone { get; set; }
            public Image IconError { get; set; }
            public Image IconQuestion { get; set; }
            public Image IconWarning { get; set; }
            public Image IconInformation { get; set; }
            /// <summary>
            /// Works as a tri-state. null hides the check box; true or false shows it, checked only
            /// for true. After closing, a non-null value holds the box's final checked state.
            /// </summary>
            public bool? DontShowAgain { get; set; }

            /// <summary>
            /// The width depends only on the current language name, and the height is always 184.
            /// OnCreateControl also uses this size as the lower bound for the client size, so a
            /// short message in German still gets a 500 px width.
            /// </summary>
            protected override Size DefaultSize
            {
                get
                {
                    switch (Languages.CurrentLanguage.Name)
                    {
                        case "German":
                            return new Size(500, 184);
                        case "PortugueseBrazil":
                            return new Size(460, 184);
                        default:
                            return new Size(420, 184);
                    }
                    
                }
            }


            /// <summary>
            /// Only fixed appearance is set here. Content cannot be built in the constructor,
            /// because an object initializer assigns the properties only after the constructor has
            /// returned.
            /// </summary>
            public WMessageBoxImpl()
            {
                //无任务栏图标
                ShowInTaskbar = false;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                BackColor = Color.White;
                Font = GlobalFonts.Font14;
            }

            /// <summary>
            /// Builds all child controls from the properties. Everything between SuspendLayout and
            /// ResumeLayout is added without intermediate layout passes.
            /// </summary>
            protected override void OnCreateControl()
            {
                SuspendLayout();
                //消息
                MessageBoxText = string.IsNullOrEmpty(MessageBoxText) ? string.Empty : MessageBoxText.Trim();
                // The caption is normalized the same way and also becomes the form's Text, which
                // the title row's Paint handler draws.
                Text = MessageBoxCaption = string.IsNullOrEmpty(MessageBoxCaption) ? string.Empty : MessageBoxCaption.Trim();

                //client区域
                var tableLayoutPanel = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    RowCount = 3
                };
                // Outer grid rows: a 30 px title row, a centre row taking all remaining height,
                // and a 40 px bottom row for the check box and buttons.
                tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
                tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
                // The same inherited MouseDown and MouseMove handlers are attached to every
                // background surface and to the message label, so pointer handling behaves the
                // same anywhere on the box except the buttons and check box.
                tableLayoutPanel.MouseDown += OnMouseDownHandler;
                tableLayoutPanel.MouseMove += OnMouseMoveHandler;
                Controls.Add(tableLayoutPanel);

                //drawer区域
                var pnlHandler = new WImagePanel
                {
                    Dock = DockStyle.Fill,
                    BackColor = Color.FromArgb(72, 84, 100),
                    BorderColor = Color.FromArgb(85, 99, 118),
                    BorderSides = AnchorStyles.Bottom
                };
                pnlHandler.MouseDown += OnMouseDownHandler;
                pnlHandler.MouseMove += OnMouseMoveHandler;
                // Paints the form's Icon and caption by hand at fixed offsets inside the title
                // row. The transform set by the ScaleTransform extension applies to both draws and
                // is reset afterwards, so nothing else drawn on this Graphics inherits it.
                pnlHandler.Paint += (sender, args) =>
                {
                    Graphics g = args.Graphics;
                    g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                    g.ScaleTransform(sender as Control);

                    //draw image
                    using (var bitmap = Icon.ToBitmap())
                    {
                        // An 18×18 icon at (7, 7) leaves 5 px below it inside the 30 px title row
                        // (7 + 18 + 5 = 30).
                        g.DrawImage(bitmap, new Rectangle(7, 7, 18, 18));
                    }
                    //draw title
                    using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                    {
                        // The caption starts at x = 30, just right of the icon, which ends at 7 +
                        // 18 = 25.
                        g.DrawString(Text, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                    }

                    g.ResetTransform();
                };
                tableLayoutPanel.Controls.Add(pnlHandler, 0, 0);


                //关闭按钮
                var btnClose = new WImageButton
                {
                    Bounds = new Rectangle(pnlHandler.Right - 29, pnlHandler.Top + 1, 28, 28),
                    Anchor = AnchorStyles.Top | AnchorStyles.Right,
                    NormalImage = Images.close_normal,
                    DownImage = Images.close_down,
                    HoverImage = Images.close_hover,
                };
                // Close on a modally shown form returns DialogResult.Cancel from ShowDialog, so
                // this button yields Cancel even for OK-only or YesNo boxes.
                btnClose.Click += (sender, args) => { Close(); };
                // Escape triggers this button, giving the same Cancel result as clicking it.
                CancelButton = btnClose;
                pnlHandler.Controls.Add(btnClose);


                //bottom区域
                var pnlBottom = new WImagePanel { Dock = DockStyle.Fill };
                pnlBottom.MouseDown += OnMouseDownHandler;
                pnlBottom.MouseMove += OnMouseMoveHandler;
                tableLayoutPanel.Controls.Add(pnlBottom, 0, 2);

                //是否再次显示
                var chkDontShow = new WImageCheckBox
                {
                    Visible = DontShowAgain.HasValue,
                    Checked = DontShowAgain == true,
                    Bounds = new Rectangle(pnlBottom.ClientRectangle.Left + 10, 0, 100, 32),
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                    AutoSize = true,
                    ForeColor = Color.FromArgb(102, 102, 102),
                    CheckedColor = Color.FromArgb(102, 102, 102),
                    CheckBoxColor = Color.FromArgb(163, 169, 177),
                    CheckBoxBackColor = Color.FromArgb(230, 231, 232),
                    TextAlign = ContentAlignment.MiddleLeft,
                    Text = !string.IsNullOrEmpty(MessageBoxCheckBoxText)
                        ? MessageBoxCheckBoxText
                        : Languages.Get("dont_show_again", false)
                };
                pnlBottom.Controls.Add(chkDontShow);

                //按钮
                switch (MessageBoxButtons)
                {
                    // Button bounds below are computed against pnlBottom.Right before layout, and
                    // every button is anchored bottom-right so the row stays right-aligned after
                    // docking. For 100 px buttons, the rightmost one spans Right − 110 to Right −
                    // 10, and a second one spans Right − 216 to Right − 116, leaving a 6 px gap.
                    case MessageBoxButtons.OK:
                        var okButton = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 110, 0, 100, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(78, 90, 108),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("ok", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.OK
                        };
                        // Each button's DialogResult is what identifies the user's choice to the
                        // caller of Show, independently of its Text.
                        pnlBottom.Controls.AddRange(new Control[] { okButton });
                        break;
                    // OK sits on the left and Cancel on the right.
                    case MessageBoxButtons.OKCancel:
                        var okButton2 = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 216, 0, 100, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(78, 90, 108),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("ok", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.OK
                        };
                        var cancelButton = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 110, 0, 100, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(89, 94, 100),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("cancel", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.Cancel
                        };
                        pnlBottom.Controls.AddRange(new Control[] { okButton2, cancelButton });
                        break;
                    // Three 80 px buttons at Right − 262, Right − 176 and Right − 90, each
                    // followed by a 6 px gap. The order from left to right is Abort, Retry,
                    // Ignore.
                    case MessageBoxButtons.AbortRetryIgnore:
                        var ignoreButton = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 90, 0, 80, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(78, 90, 108),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("ignore", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.Ignore
                        };
                        var retryButton = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 176, 0, 80, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(89, 94, 100),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("retry", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.Retry
                        };
                        var abortButton = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 262, 0, 80, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(89, 94, 100),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("abort", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.Abort
                        };
                        // The array order only affects the order of Controls. On-screen position
                        // comes from the Bounds set above.
                        pnlBottom.Controls.AddRange(new Control[] { abortButton, retryButton, ignoreButton });
                        break;
                    // From left to right: Yes at Right − 262, No at Right − 176, and Cancel at
                    // Right − 90. Go by each button's Text and DialogResult here, not by the
                    // variable names.
                    case MessageBoxButtons.YesNoCancel:
                        var noButton2 = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 90, 0, 80, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(78, 90, 108),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("cancel", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.Cancel
                        };
                        var yesButton2 = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 176, 0, 80, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(89, 94, 100),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("no", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.No
                        };
                        var noButton3 = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 262, 0, 80, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(89, 94, 100),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("yes", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.Yes
                        };
                        // The resulting order is Yes, No, Cancel, using the same 80 px spacing as
                        // the Abort/Retry/Ignore case.
                        pnlBottom.Controls.AddRange(new Control[] { noButton3, yesButton2, noButton2 });
                        break;
                    // The left button at Right − 216 is Yes and the right one at Right − 110 is
                    // No. Variable names are the reverse of their labels.
                    case MessageBoxButtons.YesNo:
                        var noButton = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 216, 0, 100, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(78, 90, 108),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("yes", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.Yes
                        };
                        var yesButton = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 110, 0, 100, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(89, 94, 100),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("no", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.No
                        };
                        pnlBottom.Controls.AddRange(new Control[] { noButton, yesButton });
                        break;
                    // Retry on the left, Cancel on the right, using the 100 px layout of the
                    // two-button cases.
                    case MessageBoxButtons.RetryCancel:
                        var retryButton2 = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 216, 0, 100, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(78, 90, 108),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("retry", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.Retry
                        };
                        var cancelButton2 = new WImageButtonRoundCorner
                        {
                            Bounds = new Rectangle(pnlBottom.Right - 110, 0, 100, 32),
                            Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                            Padding = new Padding(2),
                            CornerRadius = new ArcRadiusF(4.5f),
                            NormalBackColor = Color.FromArgb(89, 94, 100),
                            HoverBackColor = Color.FromArgb(28, 163, 233),
                            DownBackColor = Color.FromArgb(23, 134, 191),
                            NormalForeColor = Color.FromArgb(205, 207, 210),
                            HoverForeColor = Color.FromArgb(255, 255, 255),
                            DownForeColor = Color.FromArgb(209, 231, 242),
                            Text = Languages.Get("cancel", false),
                            TextAlign = ContentAlignment.MiddleCenter,
                            DialogResult = DialogResult.Cancel
                        };
                        pnlBottom.Controls.AddRange(new Control[] { retryButton2, cancelButton2 });
                        break;
                    // Any other MessageBoxButtons value adds no buttons. The box can then only be
                    // left through the close button or Escape, both of which return Cancel.
                    default:
                        break;
                }

                //center区域
                var controlCenter = new WImageTableLayoutPanel
                {
                    Dock = DockStyle.Fill,
                    RowCount = 3,
                    ColumnCount = 4
                };
                // The centre grid has 24 px margin rows and columns on every side. Column 1
                // auto-sizes to the icon and column 2 takes the rest of the width for the message.
                controlCenter.MouseDown += OnMouseDownHandler;
                controlCenter.MouseMove += OnMouseMoveHandler;
                controlCenter.RowStyles.Add(new RowStyle(SizeType.Absolute, 24f));
                controlCenter.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
                controlCenter.RowStyles.Add(new RowStyle(SizeType.Absolute, 24f));
                controlCenter.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24f));
                controlCenter.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                controlCenter.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
                controlCenter.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24f));

                // Placed in the middle row of the outer grid, so it absorbs all height not used by
                // the 30 px title and 40 px bottom rows.
                tableLayoutPanel.Controls.Add(controlCenter, 0, 1);

                //image
                Image image = null;
                // Each case clones the shared static image, so the picture box receives its own
                // copy and never holds the static property's instance. A null image property means
                // no icon is shown.
                switch (MessageBoxIcon)
                {
                    case MessageBoxIcon.Hand:
                        image = IconError == null ? null : IconError.Clone() as Image;
                        break;
                    case MessageBoxIcon.Question:
                        image = IconQuestion == null ? null : IconQuestion.Clone() as Image;
                        break;
                    case MessageBoxIcon.Exclamation:
                        image = IconWarning == null ? null : IconWarning.Clone() as Image;
                        break;
                    case MessageBoxIcon.Asterisk:
                        image = IconInformation == null ? null : IconInformation.Clone() as Image;
                        break;
                    default:
                        image = IconNone == null ? null : IconNone.Clone() as Image;
                        break;
                }
                // With no image, column 1 holds nothing and auto-sizes to nothing, so the message
                // starts right after the 24 px margin.
                if (image != null)
                {
                    var picIcon = new WImagePictureBox
                    {
                        Dock = DockStyle.Top,
                        Margin = new Padding(0, 0, 4, 0),
                        Size = image.Size,
                        BackgroundImage = image,
                        BackgroundImageLayout = ImageLayout.Zoom,
                    };
                    // The picture box is docked to the top of its cell, so a tall multi-line
                    // message grows downward while the icon stays at the top.
                    controlCenter.Controls.Add(picIcon, 1, 1);
                }


                var lblMessage = new WImageLabel
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(4, 0, 0, 0),
                    AutoSize = true,
                    ForeColor = Color.FromArgb(51, 51, 51),
                    Text = MessageBoxText,
                    TextAlign = ContentAlignment.MiddleLeft,
                    Font = Font,
                };
                lblMessage.MouseDown += OnMouseDownHandler;
                lblMessage.MouseMove += OnMouseMoveHandler;
                // The label auto-sizes and fills column 2. Its text is the normalized
                // MessageBoxText and it uses the form's font, the same font used for measurement
                // below.
                controlCenter.Controls.Add(lblMessage, 2, 1);


                // The check box state is copied back only when the flag started non-null. This
                // keeps a null flag null after closing, which the outer Show relies on when
                // writing DSA back.
                FormClosed += (sender, args) =>
                {
                    if (DontShowAgain.HasValue)
                    {
                        DontShowAgain = chkDontShow.Checked;
                    }
                };

                //计算宽度
                using (Graphics g = CreateGraphics())
                {
                    // The whole normalized message is measured with the form's font; an empty
                    // message measures as 0 wide.
                    SizeF stringSize = g.MeasureString(MessageBoxText, Font);
                    
                    float dpiX = 0, dpiY = 0;
                    // RefreshDpi fills dpiX and dpiY, and the measured size is divided by them
                    // before padding is added.
                    DpiEx.RefreshDpi(this, ref dpiX, ref dpiY);

                    int width;
                    int height;
                    // Adds 160 px of horizontal room for margins and the icon, and takes the
                    // larger of that and the default width. Example: a 600 px-wide string with
                    // dpiX = 1.5 gives ceil(400 + 160) = 560, which beats 420. A 200 px string at
                    // 1.0 gives 360, so 420 is used.
                    width = Math.Max(DefaultSize.Width, (int)Math.Ceiling(stringSize.Width / dpiX + 160));
                    // Adds 140 px of vertical room for the title row, bottom row and margins.
                    // Example: a 30 px-high string at dpiY = 1.0 gives 170, so the 184 minimum
                    // wins.
                    height = Math.Max(DefaultSize.Height, (int)Math.Ceiling(stringSize.Height / dpiY + 140));
                    ClientSize = new Size(width, height);
                }

                // Layout resumes only after ClientSize is set, so the docked panels and anchored
                // buttons are laid out once at the final size. The base call then runs the usual
                // control-creation work.
                ResumeLayout();
                base.OnCreateControl();
            }
        }

    }
}
