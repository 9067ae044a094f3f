/*
 * Shows a small fixed dialog with a drawn title bar (form icon, localized loading caption, close
 * button), a painted status line and a progress bar. The constructor sets the window style, the
 * captions and the default marquee style. The child controls are built only in OnCreateControl, so
 * until then Progress reads 0 and ignores writes. Style reaches the bar through a data binding fed
 * by OnPropertyChanged. The Show and ShowDialog overloads activate a WFormBase owner before
 * showing.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Linq.Expressions;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Resources;

// ReSharper disable VirtualMemberCallInConstructor
namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WFormProgress : WFormBase
    {
        #region Overrides of WFormBase

        /// <summary>
        /// Default form size of 400 by 160, which the rows laid out in OnCreateControl (30 + 45 +
        /// 30 + remainder) divide.
        /// </summary>
        protected override Size DefaultSize => new Size(400, 160);
        #endregion
        #region Fields

        private ProgressBar _progressBar;
        private ProgressBarStyle _style;

        #endregion
        #region Properties

        /// <summary>
        /// Uses the bar's 0..10000 scale, so 5000 fills half. Reads give 0 while the bar is not
        /// built yet. Writes are clamped, so 12000 becomes 10000 and -5 becomes 0, and they are
        /// dropped before creation.
        /// </summary>
        public int Progress
        {
            get { return _progressBar?.Value ?? 0; }
            set
            {
                if (_progressBar != null)
                    _progressBar.Value = value.EnsureRange(0, 10000);
            }
        }

        /// <summary>
        /// Kept in a field rather than on the bar so it can be set before the bar exists; the
        /// change notification lets the binding made in OnCreateControl push it to the bar.
        /// </summary>
        public ProgressBarStyle Style
        {
            get { return _style; }
            set
            {
                _style = value;
                OnPropertyChanged(() => Style);
            }
        }

        #endregion

        public WFormProgress()
        {
            this.ShowInTaskbar = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.BackColor = Color.White;
            // Name holds the bare caption painted in the title bar, while Text adds an ellipsis
            // and is painted in the body below the title.
            Name = Lang.Get("loading");
            Text = $"{Lang.Get("loading")}...";

            // Assigned through the property setter so a change notification is raised.
            Style = ProgressBarStyle.Marquee;
        }

        #region Event Handlers

        protected override void OnCreateControl()
        {
            // Layout stays suspended while the whole control tree is built, and is resumed before
            // the base call.
            SuspendLayout();

            // Four rows: a 30 px title, a 45 px area where the Text line is painted, 30 px for the
            // progress bar, and the rest as empty space.
            var tlpMain = new WImageTableLayoutPanel()
            {
                Dock = DockStyle.Fill,
                RowCount = 4,
            };
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 45));
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            tlpMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // Drag and Move
            tlpMain.MouseDown += new MouseEventHandler(OnMouseDownHandler);
            tlpMain.MouseMove += new MouseEventHandler(OnMouseMoveHandler);

            Controls.Add(tlpMain);

            // Title
            var pnlTitle = new WImagePanel()
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(0x48, 0x54, 0x64),
                BorderColor = Color.FromArgb(0x55, 0x63, 0x76),
                BorderSides = AnchorStyles.Bottom,
            };
            // Drag and Move
            pnlTitle.MouseDown += OnMouseDownHandler;
            pnlTitle.MouseMove += OnMouseMoveHandler;
            // Draws the form icon at 18x18 with the Name caption beside it; the transform is reset
            // afterwards so this paint's scaling does not carry over to other drawing on the same
            // Graphics.
            pnlTitle.Paint += (sender, args) =>
            {
                var g = args.Graphics;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.ScaleTransform(sender as Control);

                using (var image = this.Icon.ToBitmap())
                    g.DrawImage(image, new Rectangle(7, 7, 18, 18));
                using (var brush = new SolidBrush(Color.FromArgb(0xd8, 0xf2, 0xfe)))
                    g.DrawString(Name, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));

                g.ResetTransform();
            };
            tlpMain.Controls.Add(pnlTitle, 0, 0);
            // Bounds come from the title panel's current right edge, and the top-right anchor
            // keeps the button at that corner as the panel resizes with its row.
            var btnClose = new WImageButton()
            {
                Bounds = new Rectangle(pnlTitle.Right - 29, pnlTitle.Top + 1, 28, 28),
                Anchor = AnchorStyles.Top | AnchorStyles.Right,
                NormalImage = Images.close_normal,
                DownImage = Images.close_down,
                HoverImage = Images.close_hover,
            };
            btnClose.Click += (sender, args) =>
            {
                Close();
            };
            // Making it the CancelButton lets Escape close the form the same way a click does.
            CancelButton = btnClose;
            pnlTitle.Controls.Add(btnClose);

            // Text is drawn at (30, 45), inside the second row, in coordinates before the
            // ScaleTransform scaling.
            tlpMain.Paint += (sender, args) =>
            {
                var g = args.Graphics;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.ScaleTransform(sender as Control);

                using (var brush = new SolidBrush(Color.FromArgb(0x33, 0x33, 0x33)))
                    g.DrawString(Text, GlobalFonts.Font12Fixed, brush, 30, 45);

                g.ResetTransform();
            };

            // The 30 px side margins line the bar up with the text's left offset of 30.
            _progressBar = new ProgressBar()
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(30, 0, 30, 0),
                MarqueeAnimationSpeed = 8,
                Minimum = 0,
                Maximum = 10000,
            };
            // Binds the bar's Style to this form's Style, so later assignments to Style change the
            // running bar.
            this._progressBar.AddDataBinding(control => control.Style, this, control => control.Style);
            // Drag and Move
            _progressBar.MouseDown += OnMouseDownHandler;
            _progressBar.MouseMove += OnMouseMoveHandler;


            // Index 2 is the third row, the 30 px one, because rows are zero-based.
            tlpMain.Controls.Add(_progressBar, 0, 2);

            ResumeLayout();

            // The base implementation runs only after the children exist.
            base.OnCreateControl();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Activates the owner first when it is a WFormBase; other owner types are shown without
        /// that step.
        /// </summary>
        public void Show(IWin32Window owner)
        {
            (owner as WFormBase)?.ShowActivate();
            base.Show(owner);
        }

        public DialogResult ShowDialog(IWin32Window owner)
        {
            (owner as WFormBase)?.ShowActivate();
            return base.ShowDialog(owner);
        }

        #endregion

    }
}
