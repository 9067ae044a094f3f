/*
 * Shows a split tool strip button with state-dependent artwork. The Image getter picks DownImage
 * when Pressed, HoverImage when Selected and otherwise NormalImage, using the base image only when
 * idle with no NormalImage. Both full constructors set the same font, spacing, colours and
 * text-image layout.
 */
using Zenvitor.Infrastructure;
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImageToolStripSplitButton : ToolStripSplitButton
    {
        public Image NormalImage { get; set; }

        public Image HoverImage { get; set; }

        public Image DownImage { get; set; }

        /// <summary>
        /// A pressed and hovered button yields DownImage because Pressed is checked first; a null
        /// Hover or Down image is returned as is.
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
            // The setter writes to base.Image, which acts only as the idle fallback when
            // NormalImage is null.
            set { base.Image = value; }
        }

        /// <summary>
        /// The call resolves to the params overload, passing null text and no drop-down items.
        /// </summary>
        public WImageToolStripSplitButton(Image image = null) : this(null, image) { }

        public WImageToolStripSplitButton(string text, Image image, EventHandler onClick, string name = null)
            : base(text, image, onClick, name)
        {
            // This matches the styling in the params constructor below; change both together.
            Font = GlobalFonts.Font12;
            Margin = Padding = Padding.Empty;
            BackColor = ForeColor = Color.Transparent;
            BackgroundImageLayout = ImageLayout.Center;
            TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            TextImageRelation = TextImageRelation.ImageBeforeText;
        }

        public WImageToolStripSplitButton(string text, Image image, params ToolStripItem[] dropDownItems)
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
