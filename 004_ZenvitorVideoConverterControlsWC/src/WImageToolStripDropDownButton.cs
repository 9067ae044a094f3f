/*
 * Shows a drop-down tool strip button whose picture follows its interaction state. The Image
 * getter returns DownImage while pressed, HoverImage while selected and otherwise NormalImage,
 * falling back to the base image. The two full constructors apply identical styling:
 * GlobalFonts.Font12, no margin or padding, transparent colours and image-before-text layout.
 */
using Zenvitor.Infrastructure;
using System;
using System.Windows.Forms;
using System.Drawing;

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
        /// Pressed is tested before Selected, so a pressed button shows DownImage even while
        /// hovered. The state images are returned as stored, and base.Image is reached only on the
        /// idle path when NormalImage is null.
        /// </summary>
        public override Image Image
        {
            get
            {
                if (!Pressed)
                {
                    if (!Selected)
                    {
                        return NormalImage ?? (NormalImage ?? base.Image);
                    }

                    return HoverImage;
                }

                return DownImage;
            }
            // Assigning Image stores the value in the base item, where it shows only as the idle
            // fallback while NormalImage is unset.
            set { base.Image = value; }
        }

        /// <summary>
        /// With two arguments only the params overload applies, so this chains there with null text
        /// and an empty drop-down item array.
        /// </summary>
        public WImageToolStripDropDownButton(Image image = null) : this(null, image) { }

        public WImageToolStripDropDownButton(string text, Image image, EventHandler onClick, string name = null)
            : base(text, image, onClick, name)
        {
            // This styling block is repeated in the params constructor below; keep the two in step
            // so every overload looks alike.
            Font = GlobalFonts.Font12;
            Margin = Padding = Padding.Empty;
            BackColor = ForeColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Center;
            TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }

        public WImageToolStripDropDownButton(string text, Image image, params ToolStripItem[] dropDownItems)
            : base(text, image, dropDownItems)
        {
            Font = GlobalFonts.Font12;
            Margin = Padding = Padding.Empty;
            BackColor = ForeColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Center;
            TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }
    }
}
