using System;
using System.Drawing;
using System.Windows.Forms;
using Zenvitor.Infrastructure;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    /// <summary>
    /// ImageToolStripDropDownButton
    /// </summary>
    public class WImageToolStripDropDownButton : ToolStripDropDownButton
    {
        public Image NormalImage { get; set; }
        public Image HoverImage { get; set; }
        public Image DownImage { get; set; }

        /// <summary>
        /// Pressed wins over hover. Only the normal state falls back to the image passed to the
        /// constructor; hover and pressed return their own property as set, even when it is null.
        /// </summary>
        public override Image Image
        {
            get
            {
                if (!Pressed)
                {
                    if (Selected)
                        return HoverImage;

                    return NormalImage ?? base.Image;
                }
                return DownImage;
            }
            set { base.Image = value; }
        }

        /// <summary>
        /// With two arguments this resolves to the dropDownItems overload with an empty item array,
        /// since the onClick overload has no default for its handler.
        /// </summary>
        public WImageToolStripDropDownButton(Image image = null) : this(null, image)
        {
        }

        /// <summary>
        /// Keep this styling in step with the other constructor.
        /// </summary>
        public WImageToolStripDropDownButton(string text, Image image, EventHandler onClick, string name = null) : base(text, image, onClick, name)
        {
            Font = GlobalFonts.Font12;
            Margin = Padding = Padding.Empty;
            BackColor = ForeColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Center;
            TextAlign = ContentAlignment.MiddleRight;
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }

        public WImageToolStripDropDownButton(string text, Image image, params ToolStripItem[] dropDownItems) : base(text, image, dropDownItems)
        {
            Font = GlobalFonts.Font12;
            Margin = Padding = Padding.Empty;
            BackColor = ForeColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Center;
            TextAlign = ContentAlignment.MiddleRight;
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }
    }
}
