/*
 * A borderless rich text box without scrollbars that can also paint its contents onto any
 * Graphics. DrawContent and DrawContentWithBackground convert a pixel rectangle to twips using the
 * DPI read at construction. They then send EM_FORMATRANGE so the control formats its whole text
 * into that device context. Ctrl+V goes through the virtual HandleCtrlV so pastes arrive as plain
 * text, and SetLineSpace sets paragraph spacing through EM_SETPARAFORMAT.
 */
using System.Windows.Forms;
using System.Drawing;

using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using Zenvitor.WinAPI;

namespace Zenvitor.ScreenRecorder.Drawing
{
    /// <summary>
    /// 用于截图编辑器中的文本框.
    /// </summary>
    public class TransparentTextBox : RichTextBox
    {
        #region 构造函数

        public TransparentTextBox()
        {
            // InitializeComponent runs first, so the settings below override it, and WordWrap ends
            // up true even though the designer code sets it false.
            InitializeComponent();

            // 抑制背景擦除，防止图像失效.
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            // 可以按Tab键.
            AcceptsTab = true;
            // 支持自动换行.
            WordWrap = true;
            // 支持输入中文.
            ImeMode = ImeMode.On;
            // 去除边框.
            BorderStyle = BorderStyle.None;
            // 不显示滚动条.
            this.ScrollBars = RichTextBoxScrollBars.None;
            // 最小值
            MinSize = new Size(5, 5);
            // 最大值
            MaxSize = new Size(int.MaxValue, int.MaxValue);

            // Replaces the field's default of 96 with the actual vertical DPI of the control's
            // device.
            using (Graphics graphics = this.CreateGraphics())
            {
                DpiY = (int)graphics.DpiY;
            }
        }


        #endregion

        #region 代码重构

        [DllImport("gdi32", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool BitBlt(
          IntPtr hdcDest,
          int nXDest,
          int nYDest,
          int nWidth,
          int nHeight,
          IntPtr hdcSrc,
          int nXSrc,
          int nYSrc,
          CopyPixelOperation dwRop);

        [DllImport("user32", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(HandleRef hWnd, int msg, int wParam, IntPtr lParam);

        #endregion

        /// <summary>
        /// These size bounds are for subclasses that resize the box. This class only stores them,
        /// defaulting to 5 x 5 up to int.MaxValue.
        /// </summary>
        public Size MinSize { get; set; }

        public Size MaxSize { get; set; }

        /// <summary>
        /// 将内容绘制到Graphics上.
        /// </summary>
        /// <param name="g">目标.</param>
        /// <param name="layoutArea">文本框的绘制区域.</param>
        public void DrawContent(Graphics graphics, Rectangle layoutArea)
        {
            // A zero width or height returns without rendering anything.
            if (layoutArea.Width == 0 || layoutArea.Height == 0)
                return;

            RECT rectLayoutArea = GetLayoutRectInTwits(layoutArea);

            // 渲染字符
            RenderOnGraphics(graphics, rectLayoutArea);
        }

        public void DrawContentWithBackground(Graphics graphics, Rectangle layoutArea, Bitmap backGroundBmp, Rectangle backgroundArea)
        {
            if (layoutArea.Width == 0 || layoutArea.Height == 0)
                return;

            // Renders off screen into a bitmap the size of the layout area with its origin at 0,0,
            // then draws that bitmap at layoutArea. This way background and text are combined
            // before they reach the target.
            using (Bitmap controlBmp = new Bitmap(layoutArea.Width, layoutArea.Height))
            {
            using (Graphics textBoxGraphics = System.Drawing.Graphics.FromImage(controlBmp))
            {
                // 控制TextRenderingHint属性名次性能
                textBoxGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                RECT rectLayoutArea = GetLayoutRectInTwits(new Rectangle(Point.Empty, layoutArea.Size));
                this.RenderOnGraphicsWithBackground(textBoxGraphics, rectLayoutArea, backGroundBmp, backgroundArea);
            }

            graphics.DrawImage(controlBmp, layoutArea);
            }
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams param = base.CreateParams;
                // When msftedit.dll can be loaded, the window is created with its RICHEDIT50W
                // class and an extra extended style bit. Otherwise the default RichTextBox class
                // is kept.
                if (Kernel32.LoadLibrary("msftedit.dll") != IntPtr.Zero)
                {
                    param.ExStyle |= 0x20;
                    param.ClassName = "RICHEDIT50W";
                }
                return param;
            }
        }

        /// <summary>
        /// 更新文本的显示布局
        /// </summary>
        protected void UpdateTextLayout()
        {
            // 在这里更新一下文字框
            this.SuspendLayout();
            int currentSelectionStart = this.SelectionStart;
            // Selecting all and then deselecting only restores the caret position, so any earlier
            // selection length is lost.
            SelectAll();
            DeselectAll();
            // 取消多余的文本选中
            SelectionStart = currentSelectionStart;
            this.ResumeLayout();
        }

        protected virtual void HandleCtrlV()
        {
            IDataObject clipboardData = Clipboard.GetDataObject();

            if (clipboardData.GetDataPresent(DataFormats.StringFormat))
            {
                String clipboardText = (String)Clipboard.GetData(DataFormats.StringFormat);

                if (!String.IsNullOrEmpty(clipboardText))
                {
                    // KEYPOINT 使用系统的Paste方法会导致格式化问题，先自己清理一下格式试试.
                    Clipboard.Clear();
                    // Unlike the override in AutoSizeTransparentTextBox, there is no try block
                    // here, and the paste is followed by UpdateTextLayout instead of a resize.
                    Clipboard.SetText(clipboardText);

                    this.Paste();


                    this.UpdateTextLayout();
                }
            }
        }

        private void TransparentTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Control is checked, so Ctrl+Shift+V and similar combinations also take this
            // path.
            if (e.Control && e.KeyCode == Keys.V)
            {
                this.HandleCtrlV();
                e.Handled = true;
            }
        }

        #region 设置行间距

        private const long MAX_TAB_STOPS = 32;
        private const uint PFM_LINESPACING = 0x00000100;
        protected void SetLineSpace(int dyLineSpacing)
        {
            PARAFORMAT2 paraFormat = new PARAFORMAT2();
            paraFormat.cbSize = Marshal.SizeOf(paraFormat);
            paraFormat.bLineSpacingRule = 4;
            paraFormat.dyLineSpacing = dyLineSpacing;
            // Only the line spacing bit is set in dwMask, so the control ignores the other zeroed
            // fields.
            paraFormat.dwMask = PFM_LINESPACING;

            // The struct is copied into unmanaged memory for SendMessage and freed right after,
            // because SendMessage returns only once the control has handled the message.
            IntPtr wPara = Marshal.AllocCoTaskMem(Marshal.SizeOf(paraFormat));
            Marshal.StructureToPtr(paraFormat, wPara, false);
            // 调用Api设置Richtextbox格式
            SendMessage(new HandleRef(this, this.Handle), EM_SETPARAFORMAT, 0, wPara);
            // 释放COM任务内存
            Marshal.FreeCoTaskMem(wPara);
        }
        #endregion

        #region 直接通过GDI渲染，绕过用户界面

        private const int WM_USER = 1024;
        private const int EM_FORMATRANGE = WM_USER + 57;
        private const int EM_GETPARAFORMAT = WM_USER + 61;
        private const int EM_SETPARAFORMAT = WM_USER + 71;

        public struct CHARRANGE
        {
            public int cpMin;
            public int cpMax;
        }

        public struct FORMATRANGE
        {
            public IntPtr hdc;
            public IntPtr hdcTarget;
            public RECT rc;
            public RECT rcPage;
            public CHARRANGE chrg;
        }

        /// <summary>
        /// GetHdc locks the Graphics until ReleaseHdc, so nothing may draw through this Graphics in
        /// between.
        /// </summary>
        protected void RenderOnGraphics(Graphics graphics, RECT rectLayoutArea)
        {
            // 获得可操作的HDC
            IntPtr hdc = graphics.GetHdc();
            FormatRange(hdc, rectLayoutArea);
            graphics.ReleaseHdc(hdc);
        }

        protected void RenderOnGraphicsWithBackground(Graphics graphics, RECT rectLayoutArea, Bitmap backgroundImage, Rectangle backgroundBounds)
        {
            // 获得可操作的HDC
            IntPtr hdc = graphics.GetHdc();

            // 绘制背景
            using (Graphics g = Graphics.FromHdc(hdc))
            {
                // The area is cleared to white first, then the backgroundBounds part of the image
                // is copied to the origin at its own size. A null image or empty bounds leaves
                // plain white.
                g.Clear(Color.White);
                if (null != backgroundImage && backgroundBounds.Width > 0 && backgroundBounds.Height > 0)
                {
                    g.DrawImage(backgroundImage, new Rectangle(Point.Empty, backgroundBounds.Size), backgroundBounds, GraphicsUnit.Pixel);
                }
            }

            FormatRange(hdc, rectLayoutArea);
            graphics.ReleaseHdc(hdc);
        }

        /// <summary>
        /// The field order and sizes follow the native PARAFORMAT2 layout, with rgxTabs marshalled
        /// as 32 inline ints, so Marshal.SizeOf gives the size the control expects in cbSize.
        /// </summary>
        protected struct PARAFORMAT2
        {
            public int cbSize;
            public uint dwMask;
            public short wNumbering;
            public short wReserved;
            public int dxStartIndent;
            public int dxRightIndent;
            public int dxOffset;
            public short wAlignment;
            public short cTabCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public int[] rgxTabs;
            public int dySpaceBefore;
            public int dySpaceAfter;
            public int dyLineSpacing;
            public short sStyle;
            public byte bLineSpacingRule;
            public byte bOutlineLevel;
            public short wShadingWeight;
            public short wShadingStyle;
            public short wNumberingStart;
            public short wNumberingStyle;
            public short wNumberingTab;
            public short wBorderSpace;
            public short wBorderWidth;
            public short wBorders;
        }

        private void FormatRange(IntPtr hdc, RECT rectLayoutArea)
        {
            if (hdc == IntPtr.Zero)
                return;

            FORMATRANGE fmtRange = new FORMATRANGE();
            // cpMin 0 with cpMax -1 covers the whole text. The same DC is both the render and the
            // measure target, and the same rectangle is both the area and the page.
            fmtRange.chrg.cpMin = 0;
            fmtRange.chrg.cpMax = -1;
            fmtRange.hdc = hdc;
            fmtRange.hdcTarget = hdc;
            fmtRange.rc = rectLayoutArea;
            fmtRange.rcPage = rectLayoutArea;

            IntPtr wp = Marshal.AllocCoTaskMem(Marshal.SizeOf(fmtRange));
            Marshal.StructureToPtr(fmtRange, wp, false);
            // A wParam of 1 asks the control to render into hdc, not only to measure.
            SendMessage(new HandleRef(this, this.Handle), EM_FORMATRANGE, 1, wp);
            Marshal.FreeCoTaskMem(wp);
        }

        // 设置了RichTextBox的Margin类型为TWIPS的, 所以要做转换(TWIPS与实际尺寸关系为DpiY/1.440)
        // http://msdn.microsoft.com/en-us/library/windows/desktop/bb787875(v=vs.85).aspx
        private RECT GetLayoutRectInTwits(Rectangle rect)
        {
            // A twip is 1/1440 inch, so the factor is 1440 / DpiY. At 96 DPI it is 15, and a 100 x
            // 40 rectangle at 0,0 becomes 1500 x 600, with values truncated to int.
            double factor = (float)1440 / DpiY;
            return new RECT((int)(rect.Left * factor), (int)(rect.Top * factor),
                (int)(rect.Right * factor), (int)(rect.Bottom * factor));
        }

        #endregion

        #region IDisposable成员

        /// <summary>
        /// 退出资源的销毁.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && null != components)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region 由设计器生成的代码

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// This default is replaced in the constructor by the measured vertical DPI and is read
        /// only by GetLayoutRectInTwits.
        /// </summary>
        private int DpiY = 96;

        /// <summary>
        /// 设计器支持
        /// 不可以修改此方法中的代码
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            //
            // TransparentTextBox
            //
            this.AcceptsTab = true;
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.ImeMode = System.Windows.Forms.ImeMode.On;
            this.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this.WordWrap = false;
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.TransparentTextBox_KeyDown);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
