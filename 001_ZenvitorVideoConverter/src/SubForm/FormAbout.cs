using Zenvitor.CommUtilities;
using Zenvitor.Infrastructure;
using Zenvitor.Infrastructure.Extension;
using Zenvitor.VideoConverter.Controls.WControl;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zenvitor.VideoConverter.SubForm
{
    /// <summary>
    /// The about box: product name, version and the product's links.
    /// </summary>
    internal class FormAbout : WFormBase
    {
        public FormAbout()
        {
            ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            BackColor = Color.White;
            Font = GlobalFonts.Font12;
            Text = Lang.Get("about");
        }

        protected override Size DefaultSize
        {
            get { return new Size(400, 220); }
        }

        protected override void OnCreateControl()
        {
            SuspendLayout();
            // Rows: name, version, up to two links, then OK.
            var layout = new WImageTableLayoutPanel
            {
                Dock = DockStyle.Fill,
                RowCount = 5,
                Padding = new Padding(20, 10, 20, 10),
                ForeColor = Color.FromArgb(51, 51, 51),
            };
            layout.MouseDown += OnMouseDownHandler;
            layout.MouseMove += OnMouseMoveHandler;
            Controls.Add(layout);

            layout.Controls.Add(new Label
            {
                AutoSize = true,
                Font = GlobalFonts.Font16,
                Text = Global.CommInfo.Name,
            });
            layout.Controls.Add(new Label
            {
                AutoSize = true,
                Text = Lang.Get("version") + " " + Application.ProductVersion,
            });
            // Links not configured are left out. Each iteration captures its own link, so every
            // label opens its own address.
            foreach (var link in new[] { Global.CommInfo.ProductUrl, Global.CommInfo.SupportUrl })
            {
                if (string.IsNullOrEmpty(link)) continue;
                var linkLabel = new LinkLabel { AutoSize = true, Text = link };
                linkLabel.LinkClicked += (sender, args) => link.OpenUrl();
                layout.Controls.Add(linkLabel);
            }
            var buttonOk = new Button
            {
                Anchor = AnchorStyles.Right,
                DialogResult = DialogResult.OK,
                Text = Lang.Get("ok"),
            };
            layout.Controls.Add(buttonOk);
            // Enter presses OK.
            AcceptButton = buttonOk;
            ResumeLayout();
            base.OnCreateControl();
        }
    }
}
