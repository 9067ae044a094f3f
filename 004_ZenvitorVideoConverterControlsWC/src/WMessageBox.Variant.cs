/*
 * Shows a custom-drawn modal message box that stands in for the standard one and takes the same
 * button and icon enums. The static Show overloads fill in defaults and pick an owner form, then
 * build a private WMessageBoxImpl and show it modally. An optional "don't show again" checkbox is
 * driven by a nullable flag passed by reference: null hides the checkbox, and a non-null value
 * seeds it and receives its final state. The dialog builds all of its controls and sets its size
 * in OnCreateControl, using the properties that Show assigns before ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure.NativeMethod;
using Zenvitor.Infrastructure.Utility;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// Static entry point: every overload ends in the Show that takes an explicit owner, and the
    /// only state kept between calls is the five icon images.
    /// </summary>
    public static class WMessageBox
    {
        /// <summary>
        /// Icons shared by every dialog shown after they are set; each dialog copies the current
        /// values when it is built, so a change affects only later calls.
        /// </summary>
        public static Image IconNone { get; set; }

        public static Image IconError { get; set; }

        public static Image IconQuestion { get; set; }

        public static Image IconWarning { get; set; }

        public static Image IconInformation { get; set; }

        /// <summary>
        /// Loads the default images from resources. IconNone gets the "ok" image, so a box shown
        /// with MessageBoxIcon.None still shows a picture unless this property is set to null.
        /// </summary>
        static WMessageBox()
        {
            IconNone = Images.pop_ok;
            IconError = Images.pop_error;
            IconQuestion = Images.pop_question;
            IconWarning = Images.pop_warning;
            IconInformation = Images.pop_information;
        }


        /// <summary>
        /// Simplest form: passing a null flag means the checkbox stays hidden, and the flag's value
        /// after the call is thrown away.
        /// </summary>
        public static DialogResult Show(string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            bool? dontShowAgain = null;

            return Show(ref dontShowAgain, text, caption, buttons, icon);
        }

        /// <summary>
        /// Same as the overload above, but the caller names the owner instead of having it looked
        /// up from the active window.
        /// </summary>
        public static DialogResult Show(Form owner, string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            bool? dontShowAgain = null;

            return Show(ref dontShowAgain, owner, text, caption, buttons, icon);
        }

        /// <summary>
        /// Adds the caller's flag but keeps the default checkbox caption by passing null as its
        /// text.
        /// </summary>
        public static DialogResult Show(ref bool? dontShowAgain, string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            return Show(ref dontShowAgain, text, caption, null, buttons, icon);
        }

        /// <summary>
        /// Owner-taking counterpart of the previous overload; the null checkbox text falls back to
        /// the localized default later on.
        /// </summary>
        public static DialogResult Show(ref bool? dontShowAgain, Form owner, string text, string caption = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            return Show(ref  dontShowAgain, owner, text, caption, null, buttons, icon);
        }

        /// <summary>
        /// Resolves the owner from the currently active native window, then delegates to the
        /// owner-taking overload.
        /// </summary>
        public static DialogResult Show(ref bool? dontShowAgain, string text, string caption = null, string textCheckBox = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // Read once on the calling thread; each open form's Handle is compared against this
            // value.
            var hWnd = NativeMethods.GetActiveWindow();

            // The Handle check for each form runs through that form's InvokeIfRequired, and its
            // result is converted to bool. If no open form matches (for example, when the active
            // window belongs to another process or isn't a form), the owner is null and the final
            // overload returns DialogResult.None without showing anything.
            return Show(ref dontShowAgain, System.Windows.Forms.Application.OpenForms.OfType<Form>().FirstOrDefault(window => Convert.ToBoolean(window.InvokeIfRequired(new Func<IntPtr, bool>(arg => window.Handle == arg), hWnd))), text, caption, textCheckBox, buttons, icon);
        }

        /// <summary>
        /// Core overload: builds the dialog, shows it modally over the owner, writes the checkbox
        /// state back through the ref flag, and returns the button the user chose.
        /// </summary>
        public static DialogResult Show(ref bool? dontShowAgain, Form owner, string text, string caption = null, string textCheckBox = null, MessageBoxButtons buttons = MessageBoxButtons.OK, MessageBoxIcon icon = MessageBoxIcon.Information)
        {
            // A null owner shows nothing; the flag is left unchanged and None is returned.
            if (owner == null) return DialogResult.None;
            // C# does not allow a ref parameter inside a lambda, so the flag is copied to a local
            // that the delegate can capture.
            var bakDontShowAgain = dontShowAgain;
            // The delegate returns object, so the anonymous result is read back through dynamic to
            // reach its DR and DSA properties. The owner is passed in again as the delegate's
            // argument, so arg is the owner itself.
            dynamic result = owner.InvokeIfRequired(new Func<IWin32Window, object>(arg =>
            {
                // When the owner is a WFormBase, ShowActivate is called on it before the dialog is
                // created.
                if (arg is WFormBase)
                    (arg as WFormBase).ShowActivate(null);

                // Copies every input, including the current static icons, onto the dialog before
                // it is shown; OnCreateControl reads these properties when it builds the controls.
                var messageBox = new WMessageBoxImpl
                {
                    DontShowAgain = bakDontShowAgain,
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

                // Returns both the dialog result and the updated flag in one object. DontShowAgain
                // is read after ShowDialog returns, once the FormClosed handler has stored the
                // checkbox state.
                return new { DR = messageBox.ShowDialog(arg), DSA = messageBox.DontShowAgain };
            }), owner);

            // Writes the checkbox state back to the caller; a null input stays null because the
            // FormClosed handler only updates a non-null flag.
            dontShowAgain = result.DSA;
            return result.DR;
        }

        /// <summary>
        /// The dialog form. Its properties are set first, and then the whole control tree is built
        /// once when the form's control is created.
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
            /// Tri-state: null means no checkbox is shown. true or false makes the checkbox visible
            /// with that initial state and is replaced with the checked state when the form closes.
            /// </summary>
            public bool? DontShowAgain { get; set; }

            /// <summary>
            /// Minimum client size. Some languages get a wider base width, while the height is
            /// always 184; the text measurement in OnCreateControl can only enlarge these values.
            /// </summary>
            protected override Size DefaultSize
            {
                get
                {
                    // Matched on the current language's name: German gives 500 wide,
                    // PortugueseBrazil gives 460, and every other language falls through to 420.
                    switch (Languages.CurrentLanguage.Name)
                    {
                        case "German":
                            return new Size(500, 184);
                        case "PortugueseBrazil":
                            return new Size(460, 184);
                    }

                    return new Size(420, 184);
                }
            }

            /// <summary>
            /// Sets a fixed border and keeps the dialog off the taskbar; the font set here is the
            /// one the message text is drawn and measured with later.
            /// </summary>
            public WMessageBoxImpl()
            {
                ShowInTaskbar = false;
                FormBorderStyle = FormBorderStyle.FixedDialog;
                BackColor = Color.White;
                Font = GlobalFonts.Font14;
            }

            /// <summary>
            /// Builds the layout when the control is created, because the text, caption, buttons
            /// and icon must already be assigned. The steps below are done in this order: layout
            /// panels, title bar, button strip, icon, text, close handler, and finally sizing.
            /// </summary>
            protected override void OnCreateControl()
            {
                // Batches the many control additions so layout runs once, at ResumeLayout.
                SuspendLayout();

                {
                    // Null becomes empty and surrounding whitespace is removed, so the measurement
                    // below works on the same string that is displayed.
                    MessageBoxText = string.IsNullOrEmpty(MessageBoxText) ? string.Empty : MessageBoxText.Trim();
                    // The caption is stored in the form's Text as well, because the title bar's
                    // Paint handler draws Text.
                    Text = MessageBoxCaption = string.IsNullOrEmpty(MessageBoxCaption) ? string.Empty : MessageBoxCaption.Trim();

                    // Outer grid with three rows: a 30px title bar, a middle row that takes all
                    // remaining height for the icon and message, and a 40px bottom strip for the
                    // checkbox and buttons.
                    var tableLayoutPanel = new WImageTableLayoutPanel
                    {
                        Dock = DockStyle.Fill,
                        RowCount = 3
                    };
                    tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
                    tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                    tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40));
                    // The layout panels, title, button strip and label all get the same mouse
                    // handlers as the form, so pressing on those surfaces is handled in the same
                    // way as on the form.
                    tableLayoutPanel.MouseDown += OnMouseDownHandler;
                    tableLayoutPanel.MouseMove += OnMouseMoveHandler;
                    Controls.Add(tableLayoutPanel);

                    // Custom title bar in row 0, with only a bottom border line that separates it
                    // from the body.
                    var title = new WImagePanel
                    {
                        Dock = DockStyle.Fill,
                        BackColor = Color.FromArgb(72, 84, 100),
                        BorderColor = Color.FromArgb(85, 99, 118),
                        BorderSides = AnchorStyles.Bottom
                    };
                    title.MouseDown += OnMouseDownHandler;
                    title.MouseMove += OnMouseMoveHandler;
                    // Draws the form icon and caption by hand: an 18x18 icon at (7,7) and the text
                    // starting at (30,8), both in coordinates before scaling.
                    title.Paint += (sender, args) =>
                    {
                        var graphics = args.Graphics;
                        graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                        // Applies the scaling of the sender control so the fixed coordinates below
                        // line up at any DPI; ResetTransform at the end undoes it for later
                        // painting.
                        graphics.ScaleTransform(sender as Control);

                        // Icon.ToBitmap creates a new bitmap on each paint, so it is disposed here
                        // right after being drawn.
                        using (var bitmap = Icon.ToBitmap())
                        {
                            graphics.DrawImage(bitmap, new Rectangle(7, 7, 18, 18));
                        }

                        using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                        {
                            graphics.DrawString(Text, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                        }
                        graphics.ResetTransform();
                    };
                    tableLayoutPanel.Controls.Add(title, 0, 0);

                    // Close button placed against the title's right edge, 28x28 with a 1px inset.
                    // Its Right anchor keeps it in the corner when the form is resized to fit the
                    // text.
                    var tagCancel = new WImageButton
                    {
                        Bounds = new Rectangle(title.Right - 29, title.Top + 1, 28, 28),
                        Anchor = AnchorStyles.Top | AnchorStyles.Right,
                        NormalImage = Images.close_normal,
                        DownImage = Images.close_down,
                        HoverImage = Images.close_hover
                    };
                    // A dialog closed with Close() and no result set reports DialogResult.Cancel
                    // from ShowDialog.
                    tagCancel.Click += (sender, args) => { Close(); };
                    // Making this the CancelButton lets the Escape key trigger the same close as a
                    // click.
                    CancelButton = tagCancel;
                    title.Controls.Add(tagCancel);

                    // Despite its name, this panel is the bottom button strip. It is placed in row
                    // 2 and holds the checkbox and the command buttons.
                    var content = new WImagePanel
                    {
                        Dock = DockStyle.Fill,
                    };
                    content.MouseDown += OnMouseDownHandler;
                    content.MouseMove += OnMouseMoveHandler;
                    tableLayoutPanel.Controls.Add(content, 0, 2);

                    // The checkbox is always created but is only visible when a flag was supplied,
                    // and it starts checked only for an explicit true. Without caller text, its
                    // caption falls back to the localized "dont_show_again" string.
                    var chkDontShow = new WImageCheckBox
                    {
                        Visible = DontShowAgain != null,
                        Checked = DontShowAgain == true,
                        Bounds = new Rectangle(content.ClientRectangle.Left + 10, 0, 100, 32),
                        Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
                        AutoSize = true,
                        ForeColor = Color.FromArgb(102, 102, 102),
                        CheckedColor = Color.FromArgb(102, 102, 102),
                        CheckBoxColor = Color.FromArgb(163, 169, 177),
                        CheckBoxBackColor = Color.FromArgb(230, 231, 232),
                        TextAlign = ContentAlignment.MiddleLeft,
                        Text = !string.IsNullOrEmpty(MessageBoxCheckBoxText) ? MessageBoxCheckBoxText : Languages.Get("dont_show_again"),
                    };
                    content.Controls.Add(chkDontShow);

                    // Buttons are placed from the strip's right edge and anchored Bottom|Right, so
                    // they stay right-aligned after the form grows. MessageBoxButtons values not
                    // listed here add no buttons.
                    switch (MessageBoxButtons)
                    {
                        // A single 100px button 10px in from the right edge (x = Right - 110).
                        case MessageBoxButtons.OK:
                            {
                                var btnOK = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 110, 0, 100, 32),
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
                                    DialogResult = DialogResult.OK,
                                };

                                content.Controls.AddRange(new Control[] { btnOK });
                            }
                            break;
                        // Two 100px buttons with a 6px gap: OK at Right - 216 and Cancel at Right
                        // - 110. The first button has a different normal background from the
                        // second.
                        case MessageBoxButtons.OKCancel:
                            {
                                var btnOK = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 216, 0, 100, 32),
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
                                    DialogResult = DialogResult.OK,
                                };
                                var btnCancel = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 110, 0, 100, 32),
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

                                content.Controls.AddRange(new Control[] { btnOK, btnCancel });
                            }
                            break;
                        // Three narrower 80px buttons with a 6px gap, so the row fits the minimum
                        // width. From the right: Ignore at Right - 90, Retry at Right - 176, Abort
                        // at Right - 262. Only the rightmost button uses the 78,90,108 background.
                        case MessageBoxButtons.AbortRetryIgnore:
                            {
                                var btnIgnore = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 90, 0, 80, 32),
                                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                    Padding = new Padding(2),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBackColor = Color.FromArgb(78, 90, 108),
                                    HoverBackColor = Color.FromArgb(28, 163, 233),
                                    DownBackColor = Color.FromArgb(23, 134, 191),
                                    NormalForeColor = Color.FromArgb(205, 207, 210),
                                    HoverForeColor = Color.FromArgb(255, 255, 255),
                                    DownForeColor = Color.FromArgb(209, 231, 242),
                                    Text = Languages.Get("ignore"),
                                    TextAlign = ContentAlignment.MiddleCenter,
                                    DialogResult = DialogResult.Ignore,
                                };
                                var btnRetry = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 176, 0, 80, 32),
                                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                    Padding = new Padding(2),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBackColor = Color.FromArgb(89, 94, 100),
                                    HoverBackColor = Color.FromArgb(28, 163, 233),
                                    DownBackColor = Color.FromArgb(23, 134, 191),
                                    NormalForeColor = Color.FromArgb(205, 207, 210),
                                    HoverForeColor = Color.FromArgb(255, 255, 255),
                                    DownForeColor = Color.FromArgb(209, 231, 242),
                                    Text = Languages.Get("retry"),
                                    TextAlign = ContentAlignment.MiddleCenter,
                                    DialogResult = DialogResult.Retry,
                                };
                                var btnAbort = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 262, 0, 80, 32),
                                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                    Padding = new Padding(2),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBackColor = Color.FromArgb(89, 94, 100),
                                    HoverBackColor = Color.FromArgb(28, 163, 233),
                                    DownBackColor = Color.FromArgb(23, 134, 191),
                                    NormalForeColor = Color.FromArgb(205, 207, 210),
                                    HoverForeColor = Color.FromArgb(255, 255, 255),
                                    DownForeColor = Color.FromArgb(209, 231, 242),
                                    Text = Languages.Get("abort"),
                                    TextAlign = ContentAlignment.MiddleCenter,
                                    DialogResult = DialogResult.Abort,
                                };

                                // Added in left-to-right visual order.
                                content.Controls.AddRange(new Control[] { btnAbort, btnRetry, btnIgnore });
                            }
                            break;
                        // Same three-slot geometry as above: Yes at Right - 262, No at Right -
                        // 176, Cancel at Right - 90, with Cancel using the distinct background.
                        case MessageBoxButtons.YesNoCancel:
                            {
                                var btnCancel = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 90, 0, 80, 32),
                                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                    Padding = new Padding(2),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBackColor = Color.FromArgb(78, 90, 108),
                                    HoverBackColor = Color.FromArgb(28, 163, 233),
                                    DownBackColor = Color.FromArgb(23, 134, 191),
                                    NormalForeColor = Color.FromArgb(205, 207, 210),
                                    HoverForeColor = Color.FromArgb(255, 255, 255),
                                    DownForeColor = Color.FromArgb(209, 231, 242),
                                    Text = Languages.Get("cancel"),
                                    TextAlign = ContentAlignment.MiddleCenter,
                                    DialogResult = DialogResult.Cancel,
                                };
                                var btnNo = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 176, 0, 80, 32),
                                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                    Padding = new Padding(2),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBackColor = Color.FromArgb(89, 94, 100),
                                    HoverBackColor = Color.FromArgb(28, 163, 233),
                                    DownBackColor = Color.FromArgb(23, 134, 191),
                                    NormalForeColor = Color.FromArgb(205, 207, 210),
                                    HoverForeColor = Color.FromArgb(255, 255, 255),
                                    DownForeColor = Color.FromArgb(209, 231, 242),
                                    Text = Languages.Get("no"),
                                    TextAlign = ContentAlignment.MiddleCenter,
                                    DialogResult = DialogResult.No,
                                };
                                var btnYes = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 262, 0, 80, 32),
                                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                    Padding = new Padding(2),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBackColor = Color.FromArgb(89, 94, 100),
                                    HoverBackColor = Color.FromArgb(28, 163, 233),
                                    DownBackColor = Color.FromArgb(23, 134, 191),
                                    NormalForeColor = Color.FromArgb(205, 207, 210),
                                    HoverForeColor = Color.FromArgb(255, 255, 255),
                                    DownForeColor = Color.FromArgb(209, 231, 242),
                                    Text = Languages.Get("yes"),
                                    TextAlign = ContentAlignment.MiddleCenter,
                                    DialogResult = DialogResult.Yes,
                                };

                                // Added in a different order from the left-to-right positions;
                                // only the order of the Controls collection is affected, because
                                // each button's Bounds sets where it appears.
                                content.Controls.AddRange(new Control[] { btnCancel, btnYes, btnNo });
                            }
                            break;
                        // Two-slot geometry like OKCancel, with Yes on the left at Right - 216 and
                        // No on the right at Right - 110.
                        case MessageBoxButtons.YesNo:
                            {
                                var btnYes = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 216, 0, 100, 32),
                                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                    Padding = new Padding(2),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBackColor = Color.FromArgb(78, 90, 108),
                                    HoverBackColor = Color.FromArgb(28, 163, 233),
                                    DownBackColor = Color.FromArgb(23, 134, 191),
                                    NormalForeColor = Color.FromArgb(205, 207, 210),
                                    HoverForeColor = Color.FromArgb(255, 255, 255),
                                    DownForeColor = Color.FromArgb(209, 231, 242),
                                    Text = Languages.Get("yes"),
                                    TextAlign = ContentAlignment.MiddleCenter,
                                    DialogResult = DialogResult.Yes,
                                };
                                var btnNo = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 110, 0, 100, 32),
                                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                    Padding = new Padding(2),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBackColor = Color.FromArgb(89, 94, 100),
                                    HoverBackColor = Color.FromArgb(28, 163, 233),
                                    DownBackColor = Color.FromArgb(23, 134, 191),
                                    NormalForeColor = Color.FromArgb(205, 207, 210),
                                    HoverForeColor = Color.FromArgb(255, 255, 255),
                                    DownForeColor = Color.FromArgb(209, 231, 242),
                                    Text = Languages.Get("no"),
                                    TextAlign = ContentAlignment.MiddleCenter,
                                    DialogResult = DialogResult.No,
                                };

                                content.Controls.AddRange(new Control[] { btnYes, btnNo });
                            }
                            break;
                        // Two-slot geometry again, with Retry on the left and Cancel on the right.
                        case MessageBoxButtons.RetryCancel:
                            {
                                var btnRetry = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 216, 0, 100, 32),
                                    Anchor = AnchorStyles.Bottom | AnchorStyles.Right,
                                    Padding = new Padding(2),
                                    CornerRadius = new ArcRadiusF(4.5f),
                                    NormalBackColor = Color.FromArgb(78, 90, 108),
                                    HoverBackColor = Color.FromArgb(28, 163, 233),
                                    DownBackColor = Color.FromArgb(23, 134, 191),
                                    NormalForeColor = Color.FromArgb(205, 207, 210),
                                    HoverForeColor = Color.FromArgb(255, 255, 255),
                                    DownForeColor = Color.FromArgb(209, 231, 242),
                                    Text = Languages.Get("retry"),
                                    TextAlign = ContentAlignment.MiddleCenter,
                                    DialogResult = DialogResult.Retry,
                                };
                                var btnCancel = new WImageButtonRoundCorner
                                {
                                    Bounds = new Rectangle(content.Right - 110, 0, 100, 32),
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

                                content.Controls.AddRange(new Control[] { btnRetry, btnCancel });
                            }
                            break;
                    }

                    // Inner grid for the middle row: 24px padding rows and columns on every side,
                    // an auto-sized column 1 for the icon, and column 2 taking the remaining width
                    // for the message.
                    var tableLayoutPanelEx = new WImageTableLayoutPanel
                    {
                        Dock = DockStyle.Fill,
                        RowCount = 3,
                        ColumnCount = 4
                    };
                    tableLayoutPanelEx.MouseDown += OnMouseDownHandler;
                    tableLayoutPanelEx.MouseMove += OnMouseMoveHandler;
                    tableLayoutPanelEx.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
                    tableLayoutPanelEx.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
                    tableLayoutPanelEx.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
                    tableLayoutPanelEx.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24));
                    tableLayoutPanelEx.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
                    tableLayoutPanelEx.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                    tableLayoutPanelEx.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 24));
                    tableLayoutPanel.Controls.Add(tableLayoutPanelEx, 0, 1);

                    // Standard enum aliases share values, so Hand and Stop fall into the Error
                    // case, Exclamation into Warning, and Asterisk into Information.
                    Image image = null;
                    switch (MessageBoxIcon)
                    {
                        case MessageBoxIcon.Error:
                            // Each dialog gets its own clone, so the picture box never holds the
                            // shared static image; a null static icon yields no image.
                            image = IconError == null ? null : IconError.Clone() as Image;
                            break;
                        case MessageBoxIcon.Question:
                            image = IconQuestion == null ? null : IconQuestion.Clone() as Image;
                            break;
                        case MessageBoxIcon.Warning:
                            image = IconWarning == null ? null : IconWarning.Clone() as Image;
                            break;
                        case MessageBoxIcon.Information:
                            image = IconInformation == null ? null : IconInformation.Clone() as Image;
                            break;
                        // Reached by MessageBoxIcon.None and by any value not listed above.
                        default:
                            image = IconNone == null ? null : IconNone.Clone() as Image;
                            break;
                    }

                    // With no image, the icon column stays empty and, since it is auto-sized, it
                    // collapses, so the text starts right after the 24px left padding.
                    if (image != null)
                    {
                        // Sized to the image's own pixel size and placed at the top of its cell,
                        // so the icon lines up with the first line of a tall message.
                        var pictureBox = new WImagePictureBox()
                        {
                            Dock = DockStyle.Top,
                            Margin = new Padding(0, 0, 4, 0),
                            Size = image.Size,
                            BackgroundImage = image,
                            BackgroundImageLayout = ImageLayout.Zoom,
                        };
                        tableLayoutPanelEx.Controls.Add(pictureBox, 1, 1);
                    }

                    // Message label in the fill column. It uses the form's font, which is the same
                    // font the text is measured with below, so the measured size and the drawn
                    // size match.
                    var text = new WImageLabel
                    {
                        Dock = DockStyle.Fill,
                        Margin = new Padding(4, 0, 0, 0),
                        AutoSize = true,
                        ForeColor = Color.FromArgb(51, 51, 51),
                        Text = MessageBoxText,
                        TextAlign = ContentAlignment.MiddleLeft,
                        Font = Font
                    };
                    text.MouseDown += OnMouseDownHandler;
                    text.MouseMove += OnMouseMoveHandler;
                    tableLayoutPanelEx.Controls.Add(text, 2, 1);

                    // Saves the checkbox state into DontShowAgain when the form closes; Show reads
                    // it after ShowDialog returns.
                    FormClosed += (sender, args) =>
                    {
                        // A null flag stays null, so a hidden checkbox never reports a value.
                        if (DontShowAgain != null)
                            DontShowAgain = chkDontShow.Checked;
                    };


                    // Grows the client area to fit the message and never shrinks it below
                    // DefaultSize. The measured text is divided by the scale factors, and fixed
                    // margins are then added for the icon, padding, title and button strip.
                    using (var g = CreateGraphics())
                    {
                        var textSize = g.MeasureString(MessageBoxText, Font);
                        float scaleX, scaleY;
                        // The scale factors come out per axis and turn the pixels measured by
                        // MeasureString back into unscaled units before they are compared with the
                        // unscaled DefaultSize.
                        DpiEx.RefreshDpi(this, out scaleX, out scaleY);
                        // Example: the text measures 500 wide at scaleX 1.25, giving 500 / 1.25 +
                        // 160 = 560, which is above the default 420, so the width is 560. A short
                        // text measuring 100 wide gives 240, and the width stays at 420.
                        int width = Math.Max(DefaultSize.Width, (int)Math.Ceiling(textSize.Width / scaleX + 160));
                        // Example: a text 40 high at scaleY 1.25 gives 40 / 1.25 + 140 = 172,
                        // which is below 184, so the height stays at 184. Only text taller than
                        // about 44 unscaled units makes the form taller.
                        int height = Math.Max(DefaultSize.Height, (int)Math.Ceiling(textSize.Height / scaleY + 140));
                        ClientSize = new Size(width, height);
                    }
                }
                // Runs layout once over the full control tree and the new client size, so the
                // anchored buttons and the close button settle at their final places.
                ResumeLayout();

                // The base implementation runs only after every child exists and the size is set.
                base.OnCreateControl();
            }
        }
    }
}
