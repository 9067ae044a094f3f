/*
 * Shows a 960x720 dialog that lists the media information of one file as read-only monospace text.
 * The layout is built in OnCreateControl: a 30-pixel painted title bar with a close button, a text
 * box in the stretching middle row, and a 50-pixel bottom row with copy and OK buttons. The text
 * is filled only after the form is shown, from CommonClass.GetMediaInformation for FilePath, and
 * stays empty when the file does not exist.
 */
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.Media.FFMpeg;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.SubForm
{
    internal class FormInformation : WFormBase
    {
        /// <summary>
        ///     视频文件信息
        /// </summary>
        public readonly string FilePath;

        /// <summary>
        /// Only stores the path and sets appearance; nothing is read from the file until Shown.
        /// </summary>
        public FormInformation(string filePath)
        {
            FilePath = filePath;
            ShowInTaskbar = false;
            BackColor = Color.White;
            Text = CommUtilities.Lang.Get("menu_infomation");
        }

        protected override Size DefaultSize
        {
            get { return new Size(960, 720); }
        }

        protected override void OnCreateControl()
        {
            SuspendLayout();
            var tlpPanel = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 3
            };
            // Rows are the 30-pixel title, the stretching text area and the 50-pixel button bar.
            tlpPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            tlpPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tlpPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50));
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
                BorderSides = AnchorStyles.Bottom
            };
            panelTitle.MouseDown += OnMouseDownHandler;
            panelTitle.MouseMove += OnMouseMoveHandler;
            // Draws the window icon at 7,7 sized 18x18 and the form's Text at 30,8. The transform
            // is reset afterwards so it does not carry over to later drawing.
            panelTitle.Paint += (sender, args) =>
            {
                Graphics g = args.Graphics;
                g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
                g.ScaleTransform(sender as Control);

                // Header's icon
                using (Bitmap bitmap = Icon.ToBitmap())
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
                HoverImage = Images.close_hover
            };
            // Clicking this button, or pressing Esc through CancelButton, calls Close(). The OK
            // button instead ends the form through its DialogResult of OK.
            buttonClose.Click += (sender, args) => Close();
            CancelButton = buttonClose;
            panelTitle.Controls.Add(buttonClose);

            //
            // Content Panel
            var tlpContent = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                Margin = new Padding(20, 0, 20, 20),
                ColumnCount = 3
            };
            // The first, percent column takes all the free width, which pushes the two AutoSize
            // button columns to the right edge. The empty Control added below fills that column.
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpContent.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tlpContent.MouseDown += OnMouseDownHandler;
            tlpContent.MouseMove += OnMouseMoveHandler;
            tlpPanel.Controls.Add(tlpContent, 0, 2);
            {
                //
                // Button Copy To Clip Board
                var buttonCopy = new WImageButtonRoundCorner
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    MinimumSize = new Size(100, 25),
                    Margin = new Padding(0, 0, 8, 0),
                    CornerRadius = new ArcRadiusF(4.5f),
                    NormalBackColor = Color.FromArgb(89, 94, 100),
                    HoverBackColor = Color.FromArgb(28, 163, 233),
                    DownBackColor = Color.FromArgb(23, 134, 191),
                    NormalForeColor = Color.FromArgb(205, 207, 210),
                    HoverForeColor = Color.FromArgb(255, 255, 255),
                    DownForeColor = Color.FromArgb(209, 231, 242),
                    Text = CommUtilities.Lang.Get("clipboard_copy"),
                    TextAlign = ContentAlignment.MiddleCenter
                };

                //
                // Button OK
                var buttonOk = new WImageButtonRoundCorner
                {
                    Dock = DockStyle.Fill,
                    AutoSize = true,
                    MinimumSize = new Size(100, 25),
                    CornerRadius = new ArcRadiusF(4.5f),
                    NormalBackColor = Color.FromArgb(78, 90, 108),
                    HoverBackColor = Color.FromArgb(28, 163, 233),
                    DownBackColor = Color.FromArgb(23, 134, 191),
                    NormalForeColor = Color.FromArgb(205, 207, 210),
                    HoverForeColor = Color.FromArgb(255, 255, 255),
                    DownForeColor = Color.FromArgb(209, 231, 242),
                    Text = CommUtilities.Lang.Get("ok"),
                    TextAlign = ContentAlignment.MiddleCenter,
                    DialogResult = DialogResult.OK
                };
                tlpContent.Controls.Add(new Control(), 0, 0);
                tlpContent.Controls.Add(buttonCopy, 1, 0);
                tlpContent.Controls.Add(buttonOk, 2, 0);

                // Word wrap is off and both scroll bars are on, so long lines are not broken and
                // scroll sideways instead.
                var panelContent = new WImageTextBox
                {
                    Dock = DockStyle.Fill,
                    Margin = new Padding(20, 20, 20, 10),
                    WordWrap = false,
                    ScrollBars = ScrollBars.Both,
                    Multiline = true,
                    ReadOnly = true,
                    HideCaret = true,
                    Font = new Font(FontFamily.GenericMonospace, 9.0f)
                };
                // Goes into the outer table's middle row, not into tlpContent, which holds only
                // the button bar.
                tlpPanel.Controls.Add(panelContent, 0, 1);

                buttonCopy.Click += (sender, args) =>
                {
                    // Clipboard.SetText throws on a null or empty string, so copy does nothing
                    // while the box is empty, for example when the file was missing.
                    if (!string.IsNullOrEmpty(panelContent.Text))
                        Clipboard.SetText(panelContent.Text);
                };

                //
                // Load media information
                Shown += (sender, args) =>
                {
                    // Shown is raised only on the form's first display. A path that no longer
                    // exists leaves the box empty.
                    if (System.IO.File.Exists(FilePath))
                    {
                        panelContent.Text = CommonClass.GetMediaInformation(FilePath);
                    }
                    // Moves the selection start to the beginning of the text, then focuses the box
                    // only if it can take focus and does not already hold it.
                    panelContent.SelectionStart = 0;
                    if (panelContent.CanFocus && !panelContent.ContainsFocus)
                    {
                        panelContent.Focus();
                    }
                };

                // Layout resumes only after the whole control tree and the Shown handler are in
                // place.
                ResumeLayout();
            }

            base.OnCreateControl();
        }
    }
}
