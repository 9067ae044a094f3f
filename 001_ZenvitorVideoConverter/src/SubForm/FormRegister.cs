using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Component.ConfigFile;
using Zenvitor.VideoConverter.Controls.WControl;
using Zenvitor.VideoConverter.Resources;

namespace Zenvitor.VideoConverter.SubForm
{
    /// <summary>
    /// Registration: the user enters a licence key, which the licence server must activate. An
    /// activated key closes the form with DialogResult.Yes; a refused one is reported and the form
    /// stays open.
    /// </summary>
    internal class FormRegister : WFormBase
    {
        protected override Size DefaultSize { get { return new Size(460, 190); } }

        public FormRegister()
        {
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            Text = Lang.Get("button_register");
        }

        protected override void OnCreateControl()
        {
            SuspendLayout();

            var panelForm = new WImageTableLayoutPanel { Dock = DockStyle.Fill, RowCount = 3 };
            panelForm.RowStyles.Add(new RowStyle(SizeType.Absolute, 30));
            panelForm.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            panelForm.RowStyles.Add(new RowStyle(SizeType.Absolute, 56));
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
            CancelButton = btnClose;
            panelTitle.Controls.Add(btnClose);

            var panelContent = new WImageTableLayoutPanel { Dock = DockStyle.Fill, Margin = new Padding(12, 16, 12, 0), RowCount = 2 };
            panelContent.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panelContent.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panelContent.MouseDown += OnMouseDownHandler;
            panelContent.MouseMove += OnMouseMoveHandler;
            panelForm.Controls.Add(panelContent, 0, 1);

            var textBoxKey = new WImageTextBox { Dock = DockStyle.Fill };
            panelContent.Controls.Add(new Label { AutoSize = true, Font = GlobalFonts.Font12, ForeColor = Color.FromArgb(51, 51, 51), Text = Lang.Get("reg_license_key") }, 0, 0);
            panelContent.Controls.Add(textBoxKey, 0, 1);

            var panelButton = new WImagePanel { Dock = DockStyle.Fill };
            panelButton.MouseDown += OnMouseDownHandler;
            panelButton.MouseMove += OnMouseMoveHandler;
            panelForm.Controls.Add(panelButton, 0, 2);

            var btnOK = new WImageButtonRoundCorner
            {
                Bounds = new Rectangle(panelButton.Right - 224, 12, 100, 32),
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
                TextAlign = ContentAlignment.MiddleCenter
            };
            btnOK.Click += (sender, args) =>
            {
                if (Register.Activate(textBoxKey.Text))
                {
                    DialogResult = DialogResult.Yes;
                }
                else
                {
                    WMessageBox.Show(this, Lang.Get("reg_key_refused"), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };
            AcceptButton = btnOK;

            var btnCancel = new WImageButtonRoundCorner
            {
                Bounds = new Rectangle(panelButton.Right - 112, 12, 100, 32),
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
            panelButton.Controls.AddRange(new Control[] { btnOK, btnCancel });

            ResumeLayout();
            base.OnCreateControl();
        }
    }
}
