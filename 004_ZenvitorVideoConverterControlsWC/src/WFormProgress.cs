/*
 * A small fixed-dialog window that shows a title strip, a localized caption and a progress bar.
 * The constructor only sets window properties and the bar style. The child controls, including the
 * ProgressBar, are built in OnCreateControl, so Progress reads 0 and ignores writes until then.
 * Style is kept in a field and given to the bar through a data binding made when the bar is built.
 * Show and ShowDialog call ShowActivate on a WFormBase owner before showing.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Linq.Expressions;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Infrastructure;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WFormProgress : WFormBase
    {
        #region Members

        private ProgressBar _progressBar;
        private ProgressBarStyle _style;

        #endregion

        #region Override Properties

        protected override Size DefaultSize
        {
            get { return new Size(400, 160); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The 0 to 10000 scale matches the Minimum and Maximum set on the bar. Before
        /// OnCreateControl the bar field is null, so the getter returns 0 and the setter does
        /// nothing.
        /// </summary>
        public int Progress
        {
            get
            {
                return _progressBar != null ? _progressBar.Value : 0;
            }
            set
            {
                if (_progressBar != null)
                {
                    _progressBar.Value = value.EnsureRange(0, 10000);
                }
            }
        }

        public ProgressBarStyle Style
        {
            get
            {
                return _style;
            }
            set
            {
                // The property-changed notification is raised so that bindings on Style, such as
                // the one made on _progressBar in OnCreateControl, can follow the change.
                _style = value;
                OnPropertyChanged(() => Style);
            }
        }

        #endregion

        #region Constructors

        public WFormProgress()
        {
            ShowInTaskbar = false;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            BackColor = Color.White;   
            // Name holds the caption drawn in the title strip. Text, with an ellipsis added, is
            // drawn in the body by the panel's Paint handler.
            Name = Languages.Get("loading");
            Text = Languages.Get("loading") + "...";
            // Marquee is the default, so the bar animates without any Progress value until Style
            // is changed.
            Style = ProgressBarStyle.Marquee;
        }

        #endregion

        protected override void OnCreateControl()
        {
            SuspendLayout();

            // From top to bottom the rows are a 30 px title strip, a 45 px band where Text is
            // painted at y 45, a 30 px row for the progress bar, and the remaining space.
            var panel = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 4
            };
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 45));
            panel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            panel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // The same mouse handlers are attached to the panel, the title strip and the bar, so
            // presses and moves over these children reach the form's handlers.
            panel.MouseDown += OnMouseDownHandler;
            panel.MouseMove += OnMouseMoveHandler;
            Controls.Add(panel);

            var panelTitle = new WImagePanel()
            {
                Dock = DockStyle.Fill,
                BackColor = Color.FromArgb(72, 84, 100),
                BorderColor = Color.FromArgb(85, 99, 118),
                BorderSides = AnchorStyles.Bottom
            };
            panelTitle.MouseDown += OnMouseDownHandler;
            panelTitle.MouseMove += OnMouseMoveHandler;
            panelTitle.Paint += (sender, args) =>
            {
                var g = args.Graphics;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                // The coordinates below are fixed design values drawn through the transform set
                // here. ResetTransform at the end of the handler undoes that transform.
                g.ScaleTransform(sender as Control);
                // ToBitmap creates a new bitmap on each paint, so the bitmap is disposed right
                // after it is drawn.
                using (var image = Icon.ToBitmap())
                {
                    g.DrawImage(image, new Rectangle(7, 7, 18, 18));
                }
                using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
                {
                    g.DrawString(Name, GlobalFonts.Font12BoldFixed, brush, new Point(30, 8));
                }
                g.ResetTransform();
            };
            panel.Controls.Add(panelTitle, 0, 0);

            // Bounds come from the title strip's size at this moment. The right-top anchor keeps
            // the 28 px button against the right edge when the strip is resized.
            var btnClose = new WImageButton
            {
                Bounds = new Rectangle(panelTitle.Right - 29, panelTitle.Top + 1, 28, 28),
                Anchor = AnchorStyles.Right | AnchorStyles.Top,
                NormalImage = Images.close_normal,
                DownImage = Images.close_down,
                HoverImage = Images.close_hover
            };
            btnClose.Click += (sender, args) => Close();
            // As the CancelButton, the button's click, and so Close, also runs when Esc is
            // pressed.
            CancelButton = btnClose;
            panelTitle.Controls.Add(btnClose);

            panel.Paint += (sender, args) =>
            {
                var g = args.Graphics;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.ScaleTransform(sender as Control);
                using (var fore = new SolidBrush(Color.FromArgb(51, 51, 51)))
                {
                    g.DrawString(Text, GlobalFonts.Font12Fixed, fore, 30, 45);
                }
                g.ResetTransform();
            };

            _progressBar = new ProgressBar
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(30, 0, 30, 0),
                MarqueeAnimationSpeed = 8,
                Minimum = 0,
                Maximum = 10000
            };
            _progressBar.AddDataBinding(control => control.Style, this, control => control.Style);
            _progressBar.MouseDown += OnMouseDownHandler;
            _progressBar.MouseMove += OnMouseMoveHandler;
            panel.Controls.Add(_progressBar, 0, 2);

            ResumeLayout();
            base.OnCreateControl();
        }

        /// <summary>
        /// Declared with new, so this version runs only when called through a WFormProgress
        /// reference, not through Form or WFormBase.
        /// </summary>
        public new void Show(IWin32Window owner)
        {
            if (owner is WFormBase)
            {
                (owner as WFormBase).ShowActivate(null, false);
            }

            base.Show(owner);
        }

        public new DialogResult ShowDialog(IWin32Window owner)
        {
            if (owner is WFormBase)
            {
                (owner as WFormBase).ShowActivate(null, false);
            }

            return base.ShowDialog(owner);
        }
    }
}
