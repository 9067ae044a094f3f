/*
 * A rich text box that grows and shrinks to fit its text, staying between a minimum based on the
 * font and the size of the primary screen. The text and font change events, wired in
 * InitializeComponent, call UpdateSizeWithText and UpdateHeight. These measure the text with GDI+
 * through one shared StringFormat and then set Width and Height. Pasting is replaced by a
 * plain-text paste followed by the same resize.
 */
using System.Windows.Forms;
using System.Drawing;

using System;
using System.ComponentModel;

namespace Zenvitor.ScreenRecorder.Drawing
{
    public class AutoSizeTransparentTextBox : TransparentTextBox
    {
        StringFormat strFormat = new StringFormat();

        public AutoSizeTransparentTextBox()
            : base()
        {
            InitializeComponent();

            // The minimum is four font heights wide and one and a half tall, so Font.Height 20
            // gives 80 x 30. The FontChanged handler recomputes it because it depends on the font.
            this.MinSize = new SizeF(this.Font.Height * 4, this.Font.Height * 1.5f).ToSize();
            // The upper bound is the primary screen's size, and its width is also the wrap width
            // used when the text is first measured.
            this.MaxSize = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Size;
            this.strFormat.FormatFlags |= StringFormatFlags.NoClip;
        }

        protected override void HandleCtrlV()
        {
            IDataObject clipboardData = Clipboard.GetDataObject();

            if (clipboardData.GetDataPresent(DataFormats.StringFormat))
            {
                String clipboardText = (String)Clipboard.GetData(DataFormats.StringFormat);

                if (!String.IsNullOrEmpty(clipboardText))
                {
                    // KEYPOINT 使用系统的Paste方法会导致格式化问题，先自己清理一下格式试试.
                    try
                    {
                        // After this the clipboard holds only the plain string, without its other
                        // formats.
                        Clipboard.Clear();
                        Clipboard.SetText(clipboardText);

                        this.Paste();
                        this.ScrollToCaret();
                    }
                    catch (Exception)
                    {
                    }

                    // This runs even if the paste threw, so the box is resized to whatever text it
                    // now holds.
                    this.UpdateSizeWithText();
                }
            }
        }

        private void AutoSizeTransparentTextBox_TextChanged(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(this.Text))
            {
                // Empty text skips measuring and snaps straight back to the minimum size.
                this.Size = this.MinSize;
                return;
            }

            UpdateSizeWithText();
        }

        private void AutoSizeTransparentTextBox_FontChanged(object sender, EventArgs e)
        {
            this.MinSize = new SizeF(this.Font.Height * 4, this.Font.Height * 1.5f).ToSize();

            if (this.Text != "")
            {
                // On a font change only the height is recalculated, and then UpdateTextLayout is
                // run for the new font.
                UpdateHeight();
                this.UpdateTextLayout();
            }
            else
            {
                this.Size = this.MinSize;
            }
        }

        private void UpdateSizeWithText()
        {
            bool needUpdateHeight = false;
            using (Graphics graphics = this.CreateGraphics())
            {
                // The text is wrapped at the maximum width and the minimum width is added as
                // padding. A measured 150 px with MinSize.Width 80 gives 230, which is then
                // clamped to the allowed range.
                SizeF szActual = graphics.MeasureString(this.Text, this.Font, this.MaxSize.Width, strFormat);
                szActual.Width += MinSize.Width;

                Size textSize = szActual.ToSize();

                if (textSize.Width < MinSize.Width)
                {
                    this.Width = MinSize.Width;
                }
                else if (textSize.Width > MaxSize.Width)
                {
                    this.Width = MaxSize.Width;
                    needUpdateHeight = true;
                }
                else
                {
                    this.Width = textSize.Width;
                }


                // Height is recomputed only when the width hit the cap, so the text must wrap, or
                // when the text ends in a newline. Otherwise the current height stays.
                if (this.Text.EndsWith("\n"))
                {
                    needUpdateHeight = true;
                }
            }

            if (needUpdateHeight)
            {
                UpdateHeight();
            }
        }

        private void UpdateHeight()
        {
            int nHeight = this.Height;

            using (Graphics graphics = this.CreateGraphics())
            {
                // The text is measured at the current width so the wrapping matches the shown box,
                // and MinSize.Height is added as padding.
                SizeF szActual = graphics.MeasureString(this.Text, this.Font, this.Width, strFormat);

                Size textSize = szActual.ToSize();

                nHeight = textSize.Height + this.MinSize.Height;
            }

            // KEYPOINT 如果文本后面有多余的换行符的话，MeasureString忽略最后一个换行符.
            int nMinHeightWithLines = this.Font.Height * (this.Lines.Length + 1);

            if (nHeight < nMinHeightWithLines)
            {
                nHeight = nMinHeightWithLines;
            }

            if (nHeight < this.MinSize.Height)
            {
                nHeight = this.MinSize.Height;
            }
            else if (nHeight > this.MaxSize.Height)
            {
                nHeight = this.MaxSize.Height;
            }

            // Height is set and the layout refreshed only on a real change; otherwise nothing is
            // touched.
            if (nHeight != this.Height)
            {
                this.Height = nHeight;
                base.UpdateTextLayout();
            }
        }

        #region IDisposable成员

        protected override void Dispose(bool disposing)
        {
            if (disposing && null != components)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region 组件设计器生成的代码

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 设计器支持
        /// 不可以修改此方法中的代码
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // AutoSizeTransparentTextBox
            //
            this.FontChanged += new System.EventHandler(this.AutoSizeTransparentTextBox_FontChanged);
            this.TextChanged += new System.EventHandler(this.AutoSizeTransparentTextBox_TextChanged);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
