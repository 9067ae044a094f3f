/*
 * Adds per-state images to a tool-strip split button, using the same scheme as
 * ToolStripDropDownButtonEx. The Image getter chooses DownImage while pressed, HoverImage while
 * selected and NormalImage otherwise. A missing state image falls back to NormalImage, and then to
 * the base-class image.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace Zenvitor.ScreenRecorder.Controls
{
    public class ToolStripSplitButtonEx : ToolStripSplitButton
    {
        /// <summary>
        /// Plain fields; setting them triggers no repaint, so the change shows at the next redraw
        /// that reads Image.
        /// </summary>
        private Image normalImage;
        private Image hoverImage;
        private Image downImage;

        public ToolStripSplitButtonEx()
        {
            this.InitializeComponent();
        }

        public Image NormalImage
        {
            get { return normalImage; }
            set { normalImage = value; }
        }

        public Image HoverImage
        {
            get { return hoverImage; }
            set { hoverImage = value; }
        }

        public Image DownImage
        {
            get { return downImage; }
            set { downImage = value; }
        }

        public override Image Image
        {
            get
            {
                // Pressed wins over Selected, so a hovered, pressed button shows DownImage.
                Image img = this.Pressed ? this.DownImage : this.Selected ? this.HoverImage : this.NormalImage;
                // Example: hovered with no HoverImage shows NormalImage if set, otherwise
                // base.Image.
                return ((img == null) ? ((this.NormalImage == null) ? base.Image : NormalImage) : img);
            }
            set
            {
                // Stored only in the base class; seen only when NormalImage is null and the chosen
                // state image is missing.
                base.Image = value;
            }
        }

        public void SetImages(Image normalImg, Image hoverImg, Image downImg)
        {
            this.NormalImage = normalImg;
            this.HoverImage = hoverImg;
            this.DownImage = downImg;
        }

        private IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
