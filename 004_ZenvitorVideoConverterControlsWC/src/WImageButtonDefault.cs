/*
 * Presets a rounded button with fixed colours, a 4.5 corner radius, a 96-pixel minimum width and
 * centred text, which fills its container and sizes itself to its content. The base constructors
 * run first, so their handlers fire before the one added here.
 */
namespace Zenvitor.VideoConverter.Controls.WControl
{
    using System.Drawing;

    using Zenvitor.Infrastructure.Extension;

    public class WImageButtonDefault : WImageButtonRoundCorner
    {
        [System.ComponentModel.DefaultValue(ContentAlignment.MiddleCenter)]
        public override ContentAlignment TextAlign {
            get {
                return base.TextAlign;
            }
            set {
                base.TextAlign = value;
            }
        }

        public WImageButtonDefault() {
            Dock = System.Windows.Forms.DockStyle.Fill;
            AutoSize = true;
            AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            MinimumSize = new System.Drawing.Size(96, 0);
            CornerRadius = new ArcRadiusF(4.5f);
            NormalBackColor = Color.FromArgb(78, 90, 108);
            HoverBackColor = Color.FromArgb(28, 163, 233);
            DownBackColor = Color.FromArgb(23, 134, 191);
            NormalForeColor = Color.FromArgb(205, 207, 210);
            HoverForeColor = Color.FromArgb(255, 255, 255);
            DownForeColor = Color.FromArgb(209, 231, 242);
            DisableForeColor = Color.FromArgb(110, 119, 132);
            TextAlign = ContentAlignment.MiddleCenter;

            // Runs after the base HandleCreated handlers. Without an Image the text stays centred;
            // with one, the text moves to the right.
            HandleCreated += (sender, args) =>
            {
                if (Image != null)
                {
                    TextAlign = ContentAlignment.MiddleRight;
                }
            };


        }
    }
}
