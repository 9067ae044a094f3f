/*
 * Styles a menu item with theme colors and fonts and swaps its image and text color as the pointer
 * enters and leaves and as it is enabled or disabled. Setting NormalImage also builds a grayscale
 * copy, which is shown while the item is disabled. State changes write colors through
 * base.ForeColor, because this class's own ForeColor setter discards any value.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Zenvitor.ScreenCaptureImage;

namespace Zenvitor.ScreenRecorder.Controls
{
    public class ToolStripMenuItemEx : ToolStripMenuItem
    {
        /// <summary>
        /// Grayscale copy of normalImage, rebuilt each time a non-null NormalImage is assigned.
        /// </summary>
        private Image disabledImage;
        private Image normalImage;
        private Image hoverlImage;

        /// <summary>
        /// Colors are read from ResMgr.Table when the item is created.
        /// </summary>
        private Color disabledForeColor = ResMgr.Table.MenuItemDisabledForeColor;
        private Color normalForeColor = ResMgr.Table.MenuItemNormalForeColor;
        private Color hoverForeColor = ResMgr.Table.MenuItemHoverForeColor;

        public new Color ForeColor
        {
          get
          {
            return base.ForeColor;
          }

          set
          {
          }
        }

        public Color NormalForeColor
        {
          get
          {
            return normalForeColor;
          }

          set
          {
          }
        }

        public Color HoverForeColor
        {
          get
          {
            return hoverForeColor;
          }

          set
          {
          }
        }

        public Image NormalImage
        {
            get { return normalImage; }
            set 
            {
              normalImage = value;

              // Assigning null stores null but leaves disabledImage and the displayed Image as
              // they were.
              if (value != null)
              {
                disabledImage = ImageOperator.ApplyEffect(normalImage, new GrayscaleEffect());
                // Shows the new image, or its gray copy when the item is already disabled.
                this.Image = this.Enabled ? value : disabledImage;
              }
            }
        }

        public Image HoverImage
        {
            get { return hoverlImage; }
            set { hoverlImage = value; }
        }

        public ToolStripMenuItemEx()
        {
            InitializeComponent();

            this.Font = Fonts.Font12;
            // Written through base because this class's ForeColor setter is empty.
            base.ForeColor = ResMgr.Table.MenuItemNormalForeColor;
            this.Padding = DpiProcessor.GetScaledPadding(0, 5, 0, 5);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);

            // A disabled item keeps its disabled look while hovered.
            if (this.Enabled)
            {
                if (this.HoverImage != null)
                {
                    this.Image = this.HoverImage;
                }

                base.ForeColor = this.HoverForeColor;
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);

            if (this.Enabled)
            {
                // Restores NormalImage only when one is set, so items without images keep whatever
                // Image they had.
                if (this.NormalImage != null)
                {
                    this.Image = this.NormalImage;
                }

                base.ForeColor = this.NormalForeColor;
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);

            // Switches text color on every enable change, with or without images.
            base.ForeColor = this.Enabled ? this.NormalForeColor : this.disabledForeColor;

            if (this.NormalImage != null)
            {
                this.Image = this.Enabled ? this.NormalImage : this.disabledImage;
            }
        }

        public void SetImages(Image normalImg, Image hoverImg)
        {
            // NormalImage goes first because its setter also updates the shown image and the
            // disabled copy; HoverImage is only stored.
            this.NormalImage = normalImg;
            this.HoverImage = hoverImg;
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
