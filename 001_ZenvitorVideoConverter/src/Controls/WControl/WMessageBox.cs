/*
 * Shows a custom-drawn modal message box in place of the standard Windows one, taking and
 * returning the usual MessageBoxButtons, MessageBoxIcon and DialogResult values. The public Show
 * overloads all funnel into one method. The shorter ones pass a null "don't show again" flag, no
 * checkbox text, or an owner found from the active window, and the last one builds a private form
 * on the owner's thread and runs it with ShowDialog. The five static icon images are shared state
 * copied into each new box, so replacing one affects every later call. The form builds its title
 * bar, message row, checkbox and buttons only when its controls are created, sizes itself to the
 * measured text, and on close writes the checkbox state back through the ref flag.
 */
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Resources;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// WMessageBox
    /// </summary>
    public static class WMessageBox
    {
        /// <summary>
        /// Icon None
        /// </summary>
        public static Image IconNone
        {
            // Used for MessageBoxIcon.None and for any value not matched by the icon switch in
            // OnCreateControl; Show copies it into each box when the box is built, so assigning a
            // new image affects only boxes opened afterwards.
            get;
            set;
        }

        /// <summary>
        /// Icon Error
        /// </summary>
        public static Image IconError
        {
            // Used for MessageBoxIcon.Hand, which shares its value with Error and Stop, so any of
            // those three names selects this image.
            get;
            set;
        }

        /// <summary>
        /// Icon Question
        /// </summary>
        public static Image IconQuestion
        {
            // Used for MessageBoxIcon.Question.
            get;
            set;
        }

        /// <summary>
        /// Icon Warning
        /// </summary>
        public static Image IconWarning
        {
            // Used for MessageBoxIcon.Exclamation, which has the same value as Warning.
            get;
            set;
        }

        /// <summary>
        /// Icon Information
        /// </summary>
        public static Image IconInformation
        {
            // Used for MessageBoxIcon.Asterisk, which has the same value as Information;
            // Information is the default icon of every Show overload, so this image appears
            // whenever the caller names no icon.
            get;
            set;
        }

        /// <summary>
        /// access none
        /// </summary>
        static WMessageBox()
        {
            // initialize default icon
            IconNone = Resources.Images.pop_ok;
            // The static constructor runs before the class is first used, so these defaults are in
            // place before any Show call, and callers may overwrite any of them afterwards;
            // setting one to null makes boxes with that icon show no picture at all.
            IconError = Resources.Images.pop_error;
            IconQuestion = Resources.Images.pop_question;
            IconWarning = Resources.Images.pop_warning;
            IconInformation = Resources.Images.pop_information;
        }

        /// <summary>
        /// show
        /// </summary>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static DialogResult Show(string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // A null flag tells the box to hide its checkbox and never to write a value back, so
            // callers of this overload never see the "don't show again" option.
            bool? dontShowAgain = null;
            return Show(ref dontShowAgain, text, caption, buttons, icon);
        }

        /// <summary>
        /// show
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static DialogResult Show(Form owner, string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // Same null flag as the overload above, but the caller names the owner instead of
            // having it looked up from the active window.
            bool? dontShowAgain = null;
            return Show(ref dontShowAgain, owner, text, caption, buttons, icon);
        }

        /// <summary>
        /// show
        /// </summary>
        /// <param name="dontShowAgain"></param>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static DialogResult Show(ref bool? dontShowAgain, string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // Passes null for the checkbox text, so a shown checkbox falls back to the localized
            // "dont_show_again" string.
            return Show(ref dontShowAgain, text, caption, null, buttons, icon);
        }

        /// <summary>
        /// show
        /// </summary>
        /// <param name="dontShowAgain"></param>
        /// <param name="owner"></param>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static DialogResult Show(ref bool? dontShowAgain, Form owner, string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // Like the overload above, passes null checkbox text, but keeps the owner the caller
            // supplied.
            return Show(ref dontShowAgain, owner, text, caption, null, buttons, icon);
        }

        /// <summary>
        /// show
        /// </summary>
        /// <param name="dontShowAgain"></param>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="textCheckBox"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static DialogResult Show(ref bool? dontShowAgain, string text, string caption = null, string textCheckBox = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // The handle of the currently active window is compared with every open form below to
            // choose the owner.
            var hWnd = NativeMethods.GetActiveWindow();
            // The owner is the open form whose handle matches the active window; each handle is
            // read through InvokeIfRequired so forms owned by other UI threads are queried on
            // their own thread, and the boxed result is turned back into a bool. A form without a
            // window is skipped: reading its Handle would make one (an empty window on screen).
            var owner = Application.OpenForms.OfType<Form>().FirstOrDefault(window => Convert.ToBoolean(window.InvokeIfRequired(new Func<IntPtr, bool>(arg => window.IsHandleCreated && window.Handle == arg), hWnd)));

            // If no open form matches the active window, owner is null and the method below
            // returns DialogResult.None without showing anything.
            return Show(ref dontShowAgain, owner, text, caption, textCheckBox, buttons, icon);
        }

        /// <summary>
        /// show messagebox
        /// </summary>
        /// <param name="dontShowAgain"></param>
        /// <param name="owner"></param>
        /// <param name="text"></param>
        /// <param name="caption"></param>
        /// <param name="textCheckBox"></param>
        /// <param name="buttons"></param>
        /// <param name="icon"></param>
        /// <returns></returns>
        public static DialogResult Show(ref bool? dontShowAgain, Form owner, string text, string caption = null, string textCheckBox = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // With no owner there is no form to show the dialog over, so nothing is shown, None is
            // returned and the ref flag keeps the value it came in with.
            if (owner == null) { return DialogResult.None; }

            // A ref parameter cannot be captured by a lambda, so its value is copied into a local
            // the delegate can use; the updated value comes back out through the delegate's
            // returned object instead.
            var again = dontShowAgain;
            // The owner is passed through InvokeIfRequired as the delegate's argument so the box
            // is built and shown on the thread that owns that form; the delegate's result comes
            // back typed only as object.
            var tmp = owner.InvokeIfRequired(new Func<IWin32Window, object>(arg => {
                // When the owner is a WFormBase, its ShowActivate is called before the box is
                // created.
                if (arg is WFormBase)
                {
                    (arg as WFormBase).ShowActivate(null, false);
                }

                // The static icons are copied into instance properties here, so each box keeps the
                // images that were set at the moment it was opened.
                var msgBox = new WMessageBoxImpl()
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
                // ShowDialog blocks until the box closes; by then the FormClosed handler added in
                // OnCreateControl has already copied the checkbox state into DontShowAgain, which
                // is read just below.
                var dr = msgBox.ShowDialog(arg);

                // An anonymous object carries both the button result and the checkbox state back
                // across the invoke, since the delegate returns a single value.
                return new
                {
                    DialogResult = dr,
                    DontShowAgain = msgBox.DontShowAgain
                };
            }), owner);

            // The anonymous type has no name the caller could cast to, so its two members are read
            // through dynamic binding; a shown checkbox yields true or false here, and a hidden
            // one yields null again.
            dynamic ds = tmp;
            dontShowAgain = ds.DontShowAgain;
            DialogResult dialogResult = ds.DialogResult;

            // The caller's ref flag has already been updated by this point, so the result returned
            // here and the flag describe the same closing of the box.
            return dialogResult;
        }

        /// <summary>
        /// WMessageBoxImpl
        /// </summary>
        private class WMessageBoxImpl : WFormBase
        {
            /// <summary>
            /// Gets or sets the MessageBoxText.
            /// </summary>
            public string MessageBoxText
            {
                // Trimmed in OnCreateControl, with null or empty turned into an empty string; the
                // trimmed text is both what the label shows and what is measured to size the form.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the MessageBoxCaption.
            /// </summary>
            public string MessageBoxCaption
            {
                // Trimmed the same way in OnCreateControl and copied into the form's Text, which
                // is what the title panel paints.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the checkbox text.
            /// </summary>
            public string MessageBoxCheckBoxText
            {
                // When null or empty, the checkbox shows the localized "dont_show_again" text
                // instead.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the MessageBoxButtons.
            /// </summary>
            public MessageBoxButtons MessageBoxButtons
            {
                // Chooses which buttons OnCreateControl lays out in the footer and which
                // DialogResult each of them carries.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the MessageBoxIcon.
            /// </summary>
            public MessageBoxIcon MessageBoxIcon
            {
                // Chooses which of the five icon properties below is cloned into the message row.
                get;
                set;
            }

            /// <summary>
            /// Icon None
            /// </summary>
            public Image IconNone
            {
                // These five images are set by Show from the static defaults before the form is
                // shown; OnCreateControl reads them only once, when the controls are built, so
                // later changes do not reach an open box.
                get;
                set;
            }

            /// <summary>
            /// Icon Error
            /// </summary>
            public Image IconError
            {
                get;
                set;
            }

            /// <summary>
            /// Icon Question
            /// </summary>
            public Image IconQuestion
            {
                get;
                set;
            }

            /// <summary>
            /// Icon Warning
            /// </summary>
            public Image IconWarning
            {
                get;
                set;
            }

            /// <summary>
            /// Icon Information
            /// </summary>
            public Image IconInformation
            {
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the DontShowAgain.
            /// </summary>
            public bool? DontShowAgain
            {
                // Three-state flag: null hides the checkbox and is never changed, while true or
                // false shows it with that initial state and is replaced by the checkbox's state
                // when the form closes.
                get;
                set;
            }

            /// <summary>
            /// Gets or sets the default size of the form.
            /// </summary>
            /// <value>The default size of the form.</value>
            protected override Size DefaultSize
            {
                // The width depends on the current language (500 for German, 460 for
                // PortugueseBrazil, 420 otherwise) while the height is always 184; OnCreateControl
                // uses this size as the lower bound when it fits the form to the message.
                get
                {
                    switch (Lang.CurrentLanguageName)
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
            ///  initialize this instance
            ///
            /// </summary>
            public WMessageBoxImpl()
            {
                // The box gets no taskbar button and a fixed dialog border; the font set here is
                // also given to the message label and used to measure the message text, so both
                // agree.
                this.ShowInTaskbar = false;
                this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                this.BackColor = Color.White;
                this.Font = GlobalFonts.Font14;
            }

            /// <summary>
            /// Raises the <see cref="E:System.Windows.Forms.Control.CreateControl" />
            /// event.
            /// </summary>
            protected override void OnCreateControl()
            {
                /*
                 * parent panel
                 */
                this.SuspendLayout();
                // All controls are built here, not in the constructor, because Show fills these
                // properties through an object initializer that runs after the constructor;
                // OnCreateControl runs only once ShowDialog creates the form, when every property
                // is in place. Layout stays suspended until the form has been sized at the end.
                this.MessageBoxText = string.IsNullOrEmpty(MessageBoxText) ? string.Empty : MessageBoxText.Trim();

                // The trimmed caption becomes the form's Text, which the title panel's Paint
                // handler below draws.
                this.Text = this.MessageBoxCaption = string.IsNullOrEmpty(MessageBoxCaption) ? string.Empty : MessageBoxCaption.Trim();

                // create table layout panel for message box
                var tlpBox = new WImageTableLayoutPanel()
                {
                    Dock = DockStyle.Fill,
                    RowCount = 3
                };

                // Three rows: a 30-pixel title bar, a message area that takes all remaining
                // height, and a 40-pixel footer for the checkbox and buttons.
                tlpBox.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
                tlpBox.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                tlpBox.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));

                // Every surface that covers the form (this table, the title and footer panels, the
                // message table and the label) is wired to the same two WFormBase handlers, so
                // mouse presses and moves over any of them are handled alike.
                tlpBox.MouseDown += WFormBase.OnMouseDownHandler;
                tlpBox.MouseMove += WFormBase.OnMouseMoveHandler;
                this.Controls.Add(tlpBox);

                // title panel
                var pnlTitle = new WImagePanel()
                {
                    Dock = DockStyle.Fill,
                    BackColor = Color.FromArgb(72, 84, 100),
                    BorderColor = Color.FromArgb(85, 99, 118),
                    BorderSides = AnchorStyles.Bottom
                };
                pnlTitle.MouseDown += WFormBase.OnMouseDownHandler;
                pnlTitle.MouseMove += WFormBase.OnMouseMoveHandler;
                // The title is painted by hand: the form's icon is converted to a bitmap, drawn
                // into an 18 by 18 square at (7, 7) and disposed, then the caption is drawn at
                // (30, 8) in a light blue brush that is also disposed.
                pnlTitle.Paint += (sender, args) => {
                    var graphics = args.Graphics;
                    graphics.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                    graphics.ScaleTransform(sender as Control);
                    using (var bmp = this.Icon.ToBitmap())
                    {
                        graphics.DrawImage(bmp, new Rectangle(7, 7, 18, 18));
                    }

                    using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                    {
                        graphics.DrawString(this.Text, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                    }
                    // Resets the transform set at the start of the handler so it does not remain
                    // on this Graphics for any drawing after the handler.
                    graphics.ResetTransform();
                };
                tlpBox.Controls.Add(pnlTitle, 0, 0);

                // The close button is placed from the panel's bounds at this moment, 28 pixels
                // square and one pixel inside the top of the 30-pixel title bar; its top-right
                // anchor keeps it in that corner when the panel is resized.
                var ibtnConverterClose = new WImageButton()
                {
                    Bounds = new Rectangle(pnlTitle.Right - 29, pnlTitle.Top + 1, 28, 28),
                    Anchor = AnchorStyles.Top | AnchorStyles.Right,
                    NormalImage = Resources.Images.close_normal,
                    DownImage = Resources.Images.close_down,
                    HoverImage = Resources.Images.close_hover,
                };

                ibtnConverterClose.Click += (sender, args) =>
                {
                    // Closing a modal form this way sets no button result, so ShowDialog reports
                    // Cancel.
                    this.Close();
                };

                // As the CancelButton, this button is clicked when the user presses Escape, which
                // gives the same Cancel result.
                this.CancelButton = ibtnConverterClose;
                pnlTitle.Controls.Add(ibtnConverterClose);

                // footer
                var pnlButtons = new WImagePanel()
                {
                    Dock = DockStyle.Fill,
                };
                pnlButtons.MouseDown += WFormBase.OnMouseDownHandler;
                pnlButtons.MouseMove += WFormBase.OnMouseMoveHandler;
                // The footer goes into the third row and the title into the first; the message
                // table is added to the middle row further down.
                tlpBox.Controls.Add(pnlButtons, 0, 2);

                // add controls
                var chkDontShow = new WImageCheckBox
                {
                    Visible = (this.DontShowAgain != null),
                    Checked = this.DontShowAgain == true,
                    Bounds = new Rectangle(pnlButtons.ClientRectangle.Left + 10, 0, 100, 32),
                    Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                    AutoSize = true,
                    ForeColor = Color.FromArgb(102, 102, 102),
                    CheckedColor = Color.FromArgb(102, 102, 102),
                    CheckBoxColor = Color.FromArgb(163, 169, 177),
                    CheckBoxBackColor = Color.FromArgb(230, 231, 232),
                    TextAlign = ContentAlignment.MiddleLeft,
                    Text = !string.IsNullOrEmpty(this.MessageBoxCheckBoxText) ? this.MessageBoxCheckBoxText : Lang.Get("dont_show_again"),
                };
                // The checkbox is always created and added, but it is visible only when
                // DontShowAgain is non-null and starts checked only when it is true; its
                // bottom-left anchor keeps it in that corner of the footer.
                pnlButtons.Controls.Add(chkDontShow);
                // Buttons are right-aligned: each case subtracts offsets from the footer's right
                // edge so the last button ends 10 pixels from it. With 100-pixel buttons the
                // offsets are 110 and 216, leaving a 6-pixel gap; with three 80-pixel buttons they
                // are 90, 176 and 262, again 6 apart. The bottom-right anchor keeps these
                // distances when the footer grows.
                switch (this.MessageBoxButtons)
                {
                    case MessageBoxButtons.OK:
                        {
                            // Each button carries the DialogResult that matches its label, which
                            // is the value ShowDialog returns when the user picks it.
                            var btnOk = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 110, 0, 100, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5F),
                                NormalBackColor = Color.FromArgb(78, 90, 108),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("ok"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.OK,
                            };
                            pnlButtons.Controls.AddRange(new Control[] { btnOk });
                            break;
                        }
                    case MessageBoxButtons.OKCancel:
                        {
                            // In the two-button layouts the left button gets the (78, 90, 108)
                            // normal back color and the right one (89, 94, 100); hover and pressed
                            // colors are the same for all buttons.
                            var btnOk = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 216, 0, 100, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5F),
                                NormalBackColor = Color.FromArgb(78, 90, 108),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("ok"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.OK,
                            };

                            var btnCancel = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 110, 0, 100, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5f),
                                NormalBackColor = Color.FromArgb(89, 94, 100),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("cancel"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.Cancel,
                            };

                            pnlButtons.Controls.AddRange(new Control[] { btnOk, btnCancel });
                            break;
                        }
                    case MessageBoxButtons.AbortRetryIgnore:
                        {
                            // Built from the right edge: Ignore at the far right, then Retry and
                            // Abort, so they read Abort, Retry, Ignore from left to right; here
                            // the rightmost button takes the (78, 90, 108) back color.
                            var btnIgnore = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 90, 0, 80, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5F),
                                NormalBackColor = Color.FromArgb(78, 90, 108),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("ignore"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.Ignore,
                            };

                            var btnRetry = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 176, 0, 80, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5f),
                                NormalBackColor = Color.FromArgb(89, 94, 100),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("retry"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.Retry,
                            };

                            var btnAbort = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 262, 0, 80, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5f),
                                NormalBackColor = Color.FromArgb(89, 94, 100),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("abort"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.Abort,
                            };

                            pnlButtons.Controls.AddRange(new Control[] { btnAbort, btnRetry, btnIgnore });
                            break;
                        }
                    case MessageBoxButtons.YesNoCancel:
                        {
                            // Same right-to-left build as above: Cancel at the far right, then No
                            // and Yes, giving Yes, No, Cancel from left to right.
                            var btnCancel = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 90, 0, 80, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5F),
                                NormalBackColor = Color.FromArgb(78, 90, 108),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("cancel"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.Cancel,
                            };

                            var btnNo = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 176, 0, 80, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5f),
                                NormalBackColor = Color.FromArgb(89, 94, 100),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("no"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.No,
                            };

                            var btnYes = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 262, 0, 80, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5f),
                                NormalBackColor = Color.FromArgb(89, 94, 100),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("yes"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.Yes,
                            };

                            // The order in this array does not move the buttons, since each
                            // already has its own bounds from the offsets above.
                            pnlButtons.Controls.AddRange(new Control[] { btnCancel, btnYes, btnNo });
                            break;
                        }
                    case MessageBoxButtons.YesNo:
                        {
                            var btnyes = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 216, 0, 100, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5F),
                                NormalBackColor = Color.FromArgb(78, 90, 108),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("yes"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.Yes,
                            };

                            var btnNo = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 110, 0, 100, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5f),
                                NormalBackColor = Color.FromArgb(89, 94, 100),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("no"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.No,
                            };

                            pnlButtons.Controls.AddRange(new Control[] { btnyes, btnNo });
                            break;
                        }
                    case MessageBoxButtons.RetryCancel:
                        {
                            var btnRetry = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 216, 0, 100, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5f),
                                NormalBackColor = Color.FromArgb(78, 90, 108),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("retry"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.Retry,
                            };

                            var btnCancel = new WImageButtonRoundCorner
                            {
                                Bounds = new Rectangle(pnlButtons.Right - 110, 0, 100, 32),
                                Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                Padding = new Padding(2),
                                CornerRadius = new ArcRadiusF(4.5f),
                                NormalBackColor = Color.FromArgb(89, 94, 100),
                                HoverBackColor = Color.FromArgb(28, 163, 233),
                                DownBackColor = Color.FromArgb(23, 134, 191),

                                NormalForeColor = Color.FromArgb(205, 207, 210),
                                HoverForeColor = Color.FromArgb(255, 255, 255),
                                DownForeColor = Color.FromArgb(209, 231, 242),

                                Text = Lang.Get("cancel"),
                                TextAlign = ContentAlignment.MiddleCenter,
                                DialogResult = DialogResult.Cancel,
                            };

                            pnlButtons.Controls.AddRange(new Control[] { btnRetry, btnCancel });
                            break;
                        }
                }

                // message text and icon panel
                var tlpMsg = new WImageTableLayoutPanel()
                {
                    Dock = DockStyle.Fill,
                    RowCount = 3,
                    ColumnCount = 4,
                };
                tlpMsg.MouseDown += WFormBase.OnMouseDownHandler;
                tlpMsg.MouseMove += WFormBase.OnMouseMoveHandler;

                // A 24-pixel border row and column surround the content; column 1 sizes itself to
                // the icon and column 2 takes the remaining width for the text, both in the middle
                // row.
                tlpMsg.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
                tlpMsg.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                tlpMsg.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));

                tlpMsg.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24));
                tlpMsg.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                tlpMsg.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                tlpMsg.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24));

                // Added to the middle row of the outer table, the only row that stretches with the
                // form.
                tlpBox.Controls.Add(tlpMsg, 0, 1);

                // initialize message icon
                Image msgIcon = null;
                // MessageBoxIcon names share values (Hand with Error and Stop, Exclamation with
                // Warning, Asterisk with Information), so these four cases cover every named icon
                // except None, which falls to the default case along with any unnamed value.
                switch (this.MessageBoxIcon)
                {
                    case MessageBoxIcon.Hand:
                        // Each image is cloned so the picture box holds its own copy rather than
                        // the instance shared through the property; a null property leaves msgIcon
                        // null.
                        msgIcon = IconError == null ? null : IconError.Clone() as Image;
                        break;
                    case MessageBoxIcon.Question:
                        msgIcon = IconQuestion == null ? null : IconQuestion.Clone() as Image;
                        break;
                    case MessageBoxIcon.Exclamation:
                        msgIcon = IconWarning == null ? null : IconWarning.Clone() as Image;
                        break;
                    case MessageBoxIcon.Asterisk:
                        msgIcon = IconInformation == null ? null : IconInformation.Clone() as Image;
                        break;
                    default:
                        msgIcon = IconNone == null ? null : IconNone.Clone() as Image;
                        break;
                }

                // Without an image no picture box is added and the auto-sized icon column has
                // nothing to size to, leaving the text in column 2.
                if (msgIcon != null)
                {
                    // The picture box is docked to the top of its cell at the image's own size
                    // with the image zoomed, so a tall message keeps the icon aligned with its
                    // first lines.
                    var ibxIcon = new WImagePictureBox()
                    {
                        Dock = DockStyle.Top,
                        Margin = new Padding(0, 0, 4, 0),
                        Size = msgIcon.Size,
                        BackgroundImage = msgIcon,
                        BackgroundImageLayout = ImageLayout.Zoom
                    };
                    tlpMsg.Controls.Add(ibxIcon, 1, 1);
                }

                // The label fills column 2 of the middle row with its text left-aligned and
                // vertically centred.
                var lblMsg = new WImageLabel()
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(4, 0, 0, 0),
                    AutoSize = true,
                    ForeColor = Color.FromArgb(51, 51, 51),
                    Text = this.MessageBoxText,
                    TextAlign = ContentAlignment.MiddleLeft,
                };
                // The label uses the form's font, the same font used to measure the text below, so
                // the computed size matches what is drawn.
                lblMsg.Font = this.Font;
                lblMsg.MouseDown += WFormBase.OnMouseDownHandler;
                lblMsg.MouseMove += WFormBase.OnMouseMoveHandler;
                tlpMsg.Controls.Add(lblMsg, 2, 1);

                // Writes the checkbox state back only when the flag was non-null, so a hidden
                // checkbox never turns null into false; Show reads the property after ShowDialog
                // returns.
                this.FormClosed += (sender, args) =>
                {
                    if (this.DontShowAgain != null)
                    {
                        this.DontShowAgain = chkDontShow.Checked;
                    }
                };

                // The form is fitted to the message: the measured text size is divided by the
                // values RefreshDpi returns, fixed padding is added, and DefaultSize sets the
                // minimum.
                using (var graphics = this.CreateGraphics())
                {
                    // initialize form's size
                    var sizeText = graphics.MeasureString(this.MessageBoxText, this.Font);
                    float dpiX, dpiY;
                    this.RefreshDpi(out dpiX, out dpiY);
                    // 54 * 2 + 52 adds 160 pixels of width. With a divisor of 1 and text 300 wide,
                    // ceil(300 + 160) = 460, which is wider than the 420 default but stays under
                    // German's 500, so a German box would keep 500.
                    var width = Math.Max(this.DefaultSize.Width, (int)Math.Ceiling(sizeText.Width / dpiX + 54 * 2 + 52));
                    // 140 pixels are added to the height; a 30-pixel-high text with a divisor of 1
                    // gives ceil(30 + 140) = 170, so the 184 default wins and a short message
                    // keeps the default height.
                    var height = Math.Max(this.DefaultSize.Height, (int)Math.Ceiling(sizeText.Height / dpiY + 40 + 100));
                    // ClientSize excludes the border that FixedDialog draws, so the outer window
                    // ends up larger than these numbers.
                    this.ClientSize = new Size(width, height);
                }

                // Layout resumes only after the final size is set, and the base handler runs last,
                // once all controls exist and the size is fixed.
                this.ResumeLayout();
                base.OnCreateControl();
            }
        }
    }
}
