/*
 * Draws a countdown frame on an off-screen bitmap and pushes it to a topmost layered window that
 * has no taskbar button. Each UpdateCountdown call first stores the number.
 * DrawCountingDownWithCut then picks a background image for that number and fits it, centered,
 * inside the window. On top of the image it draws the number (or "GO!" at zero or below), the
 * current user name and the short date. Their text regions are scaled from the image's native
 * pixel layout, so they line up at any size. The string formats and brush are built once and
 * reused for every frame.
 */
using System;
using System.Drawing;
using System.Drawing.Text;

namespace Zenvitor.ScreenRecorder
{
    public class RecCountdownForm : BaseForms.LayeredForm
    {
        /// <summary>
        /// Current countdown value. Zero or below selects the zero background image and the "GO!"
        /// text.
        /// </summary>
        private int cdNumber = 0;

        /// <summary>
        /// Centered both ways in the constructor; used for the large count text.
        /// </summary>
        private StringFormat countDownStrFormat = new StringFormat(StringFormatFlags.NoWrap);
        /// <summary>
        /// Set to near-aligned and vertically centered in the constructor; used for the user-name
        /// and date lines.
        /// </summary>
        private StringFormat dateDirectorStrFormat = new StringFormat(StringFormatFlags.NoWrap);
        private Brush countDownBkgBrush = new SolidBrush(Color.FromArgb(0, 91, 161));

        private System.ComponentModel.IContainer components;

        public RecCountdownForm()
        {
            this.InitializeComponent();

            this.DisableUserClose = true;
            this.ShowInTaskbar = false;
            this.TopMost = true;

            this.countDownStrFormat.Alignment = StringAlignment.Center;
            this.countDownStrFormat.LineAlignment = StringAlignment.Center;

            this.dateDirectorStrFormat.Alignment = StringAlignment.Near;
            this.dateDirectorStrFormat.LineAlignment = StringAlignment.Center;
        }

        /// <summary>
        /// The number is stored first because the drawing helpers read cdNumber rather than a
        /// parameter. The bitmap is the full form size, so each update replaces the whole layered
        /// window image.
        /// </summary>
        public void UpdateCountdown(int cdNum)
        {
            cdNumber = cdNum;

            using (Bitmap canvas = new Bitmap(this.Width, this.Height))
            {
                // Only bitmaps with a canonical pixel format that has alpha reach
                // UpdateLayeredWindow; otherwise the frame is skipped and the previous image
                // stays.
                if (!System.Drawing.Image.IsCanonicalPixelFormat(canvas.PixelFormat) || !System.Drawing.Image.IsAlphaPixelFormat(canvas.PixelFormat))
                    return;

                using (Graphics g = (System.Drawing.Graphics.FromImage(canvas)))
                {
                    DrawCountingDownWithCut(g, new Rectangle(0, 0, canvas.Width, canvas.Height));
                }

                this.UpdateLayeredWindow(canvas);
            }
        }

        /// <summary>
        /// Alternative rendering: a filled circle with a diameter of half the height, centered,
        /// with text inside. Example: content 200x100 gives a 50x50 circle at (75,25). Inflate then
        /// trims 50/8=6 from each side, leaving a 38x38 text box. A number uses a 38 px font; "Go!"
        /// uses 38/2.2, about 17 px, so the longer word fits.
        /// </summary>
        private void DrawCountingDownWithNum(Graphics graphics, Rectangle contentRect)
        {
            if (contentRect.Height < 10)
                return;
            
            int diameterH = contentRect.Height / 2;
            int diameterW = diameterH;
            Rectangle circleRect = new Rectangle(contentRect.Left + contentRect.Width / 2 - diameterW / 2,
                contentRect.Top + contentRect.Height / 2 - diameterH / 2,
                diameterW, diameterH);

            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            //draw bkg
            graphics.FillEllipse(countDownBkgBrush, circleRect);
            using (Pen pen = new Pen(countDownBkgBrush))
            {
                graphics.DrawEllipse(pen, circleRect);
            }

            //draw text
            circleRect.Inflate(-1 * (circleRect.Width / 8), -1 * (circleRect.Height / 8));//offset inward

            graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            // The number text is used for positive values; zero or below shows "Go!".
            if (this.cdNumber > 0)
            {
                using (Font countingFont = new Font(SystemFonts.CaptionFont.FontFamily, circleRect.Height, FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    graphics.DrawString(this.cdNumber.ToString(), countingFont, Brushes.White, circleRect, countDownStrFormat);
                }
            }
            else
            {
                using (Font countingFont = new Font(SystemFonts.CaptionFont.FontFamily, circleRect.Height / 2.2f, FontStyle.Regular, GraphicsUnit.Pixel))
                {
                    graphics.DrawString("Go!", countingFont, Brushes.White, circleRect, countDownStrFormat);
                }
            }
        }

        /// <summary>
        /// Nothing is drawn when the content is under 10 px in either dimension or no image is
        /// returned. The background is drawn first so all text lands on top of it.
        /// </summary>
        private void DrawCountingDownWithCut(Graphics graphics, Rectangle contentRect)
        {
            if (contentRect.Width < 10 || contentRect.Height < 10)
                return;

            Image bkgImage = GetCdBackgroundImage();
            if (bkgImage == null)
                return;

            Rectangle bkgRect = GetCdBackgroundRect(contentRect, bkgImage.Size);

            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            graphics.DrawImage(bkgImage, bkgRect);

            // Each text rectangle is derived from the drawn rectangle and the native image size,
            // so it scales with the background.
            Rectangle countTextRect = GetCdTextRect(bkgRect, bkgImage.Size);

            graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
            // The font's pixel height equals the region height, so the text fills its band
            // vertically.
            using (Font countingFont = new Font("Helvetica", countTextRect.Height, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                graphics.DrawString(this.cdNumber > 0 ? this.cdNumber.ToString() : "GO!", countingFont, Brushes.White, countTextRect, countDownStrFormat);
            }

            //str
            Rectangle dirTextRect = GetDirectorTextRect(bkgRect, bkgImage.Size);
            using (Font directorFont = new Font("Helvetica", dirTextRect.Height, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                graphics.DrawString(GetDirectorStr(), directorFont, Brushes.White, dirTextRect, dateDirectorStrFormat);
            }

            Rectangle dateTextRect = GetDateTextRect(bkgRect, bkgImage.Size);
            using (Font dateFont = new Font("Helvetica", dateTextRect.Height, FontStyle.Regular, GraphicsUnit.Pixel))
            {
                graphics.DrawString(GetDateStr(), dateFont, Brushes.White, dateTextRect, dateDirectorStrFormat);
            }
        }

        /// <summary>
        /// Values 2 and 1 have their own images, and zero or below uses the zero image. Any other
        /// value, including 3 and above, keeps the default set on the first line.
        /// </summary>
        Image GetCdBackgroundImage()
        {
            Image img = ResMgr.Table.RecourdCountdown3;
            if (this.cdNumber == 2)
                img = ResMgr.Table.RecourdCountdown2;
            else if (this.cdNumber == 1)
                img = ResMgr.Table.RecourdCountdown1;
            else if (this.cdNumber <= 0)
                img = ResMgr.Table.RecourdCountdown0;

            return img;
        }

        /// <summary>
        /// Scales the image to at most 4/5 of the content's shorter side without enlarging it past
        /// native size, keeping the aspect ratio, then centers it. Example: content 1000x500 and
        /// image 400x300 give height min(400,300)=300 and width 300*400/300=400, placed at
        /// (300,100). Content 300x200 gives height 160 and width 213.
        /// </summary>
        Rectangle GetCdBackgroundRect(Rectangle contentRect, Size orginalImgSize)
        {
            int cdBkgWidth = orginalImgSize.Width;
            int cdBkgHeight = orginalImgSize.Height;
            if (contentRect.Width > contentRect.Height)
            {
                cdBkgHeight = Math.Min(contentRect.Height * 4 / 5, orginalImgSize.Height);
                cdBkgWidth = cdBkgHeight * orginalImgSize.Width / orginalImgSize.Height;
            }
            else
            {
                cdBkgWidth = Math.Min(contentRect.Width * 4 / 5, orginalImgSize.Width);
                cdBkgHeight = cdBkgWidth * orginalImgSize.Height / orginalImgSize.Width;
            }            

            Rectangle actualImgRect = new Rectangle(contentRect.Left + contentRect.Width / 2 - cdBkgWidth / 2,
                contentRect.Top + contentRect.Height / 2 - cdBkgHeight / 2,
                cdBkgWidth, cdBkgHeight);

            return actualImgRect;
        }
        
        /// <summary>
        /// Maps a box given in the image's native pixel space to the drawn image using integer
        /// scaling. Example: an image 400 px tall drawn at 200 gives offY=166*200/400=83 and a
        /// height of 50. The box is centered horizontally.
        /// </summary>
        Rectangle GetCdTextRect(Rectangle actualImgRect, Size orginalImgSize)
        {
            int offY = 166 * actualImgRect.Height / orginalImgSize.Height;
            int textWidth = 300 * actualImgRect.Width / orginalImgSize.Width;
            int textHeight = 100 * actualImgRect.Height / orginalImgSize.Height;

            Rectangle actualTextRect = new Rectangle(actualImgRect.Left + actualImgRect.Width / 2 - textWidth / 2,
                actualImgRect.Top + offY, textWidth, textHeight);

            return actualTextRect;
        }

        /// <summary>
        /// Left-anchored band with the same scaling. GetDateTextRect uses the same x and width,
        /// lower down.
        /// </summary>
        Rectangle GetDirectorTextRect(Rectangle actualImgRect, Size orginalImgSize)
        {
            int offX = 110 * actualImgRect.Width / orginalImgSize.Width;
            int offY = 266 * actualImgRect.Height / orginalImgSize.Height;
            int textWidth = 306 * actualImgRect.Width / orginalImgSize.Width;
            int textHeight = 28 * actualImgRect.Height / orginalImgSize.Height;

            Rectangle actualTextRect = new Rectangle(actualImgRect.Left + offX,
                actualImgRect.Top + offY, textWidth, textHeight);

            return actualTextRect;
        }

        Rectangle GetDateTextRect(Rectangle actualImgRect, Size orginalImgSize)
        {
            int offX = 110 * actualImgRect.Width / orginalImgSize.Width;
            int offY = 302 * actualImgRect.Height / orginalImgSize.Height;
            int textWidth = 306 * actualImgRect.Width / orginalImgSize.Width;
            int textHeight = 28 * actualImgRect.Height / orginalImgSize.Height;

            Rectangle actualTextRect = new Rectangle(actualImgRect.Left + offX,
                actualImgRect.Top + offY, textWidth, textHeight);

            return actualTextRect;
        }

        /// <summary>
        /// Any exception while reading the user name yields an empty string, so the frame is still
        /// drawn.
        /// </summary>
        string GetDirectorStr()
        {
            try
            {
                return Environment.UserName;
            }              
            catch
            { }

            return "";
        }

        string GetDateStr()
        {
            // Uses the current culture's short date pattern.
            return DateTime.Now.ToShortDateString();
        }

        #region Component Designer generated code
        /// <summary>
        /// Disposes the designer container, if one exists, before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        //Required method for Designer support - do not modify
        //the contents of this method with the code editor.
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // RecCountdownForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Name = "RecCountdownForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "RecCountdownForm";
            this.ResumeLayout(false);
        }

        #endregion
        #endregion
    }
}
