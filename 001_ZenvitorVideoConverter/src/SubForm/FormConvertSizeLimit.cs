/*
 * Dialog for choosing between an automatic output size limit and a custom limit in MB. Before
 * showing it, the caller sets Custom, CustomSize and the min/max bounds. Load clamps CustomSize
 * into the bounds, fills the text box and unit label, and checks the matching radio button. When
 * the form closes, the checked state and the parsed, clamped text are written back to Custom and
 * CustomSize for the caller to read. The text host and unit label are bound to the custom radio
 * button, so they are enabled only while it is checked.
 */
namespace Zenvitor.VideoConverter.SubForm
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Text;
    using System.Globalization;
    using System.Linq;
    using System.Media;
    using System.Windows.Forms;
    using Zenvitor.CommUtilities;
    using Zenvitor.VideoConverter.Controls.WControl;
    using Zenvitor.VideoConverter.Properties;
    using Zenvitor.VideoConverter.Resources;
    using Infrastructure;
    using Infrastructure.Extension;
    using Microsoft.VisualBasic;

    public partial class FormConvertSizeLimit : WFormBase
    {
        public bool Custom { get; set; }

        public double CustomSize { get; set; }

        /// <summary>
        /// Readable only inside the form. Set both bounds before the form loads, because Load uses
        /// them for the label and the initial text.
        /// </summary>
        public double CustomSizeMin { private get; set; }

        public double CustomSizeMax { private get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public FormConvertSizeLimit()
        {
            this.CustomSizeMin = 0;
            this.CustomSizeMax = 100;

            SuspendLayout();
            try
            {
                InitializeComponent();

                EndInitializeComponent();
            }
            finally
            {
                ResumeLayout();
            }
        }

        /// <summary>
        /// Runs after the designer setup. The Validated handler rewrites parseable text clamped to
        /// the bounds with no decimals, so "150.7" with bounds 0~100 becomes "100". Unparseable
        /// text is left as typed.
        /// </summary>
        void EndInitializeComponent()
        {
            // 启用窗口自绘
            ResizeRedraw = true;

            // 初始化按钮图标
            btClose.NormalImage = Images.close_normal;
            btClose.DownImage = Images.close_down;
            btClose.HoverImage = Images.close_hover;
            btOK.CornerRadius = new ArcRadiusF(4.5f);
            btCancel.CornerRadius = new ArcRadiusF(4.5f);
            this.panelTextHost.CornerRadius = new ArcRadiusF(3f);

            // 初始化语言文字
            this.Font = GlobalFonts.Font12;
            this.rbAuto.Font = GlobalFonts.Font12;
            this.rbCustom.Font = GlobalFonts.Font12;
            this.textBoxLimit.Font = GlobalFonts.Font12;
            this.labelUnit.Font = GlobalFonts.Font12;

            this.Text = Lang.Get("output_size_limit");
            this.btOK.Text = Lang.Get("ok");
            this.btCancel.Text = Lang.Get("cancel");
            this.rbAuto.Text = Lang.Get("auto");
            this.rbCustom.Text = Lang.Get("custom") + @":";
            this.textBoxLimit.Validated += (sender, args) => {
                var control = sender as TextBox;
                if (control != null && !control.ReadOnly)
                {
                    try
                    {
                        double value;
                        if (double.TryParse(control.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                        {
                            control.Text = value.EnsureRange(CustomSizeMin, CustomSizeMax).ToString(@"0", CultureInfo.InvariantCulture);
                        }
                    }
                    catch
                    {
                    }
                }
            };

            // 控件状态联动
            this.panelTextHost.AddDataBinding(control => control.Enabled, this.rbCustom, control => control.Checked, false, DataSourceUpdateMode.OnPropertyChanged);
            this.labelUnit.AddDataBinding(control => control.Enabled, this.rbCustom, control => control.Checked, false, DataSourceUpdateMode.OnPropertyChanged);
        }

        /// <summary>
        /// Draws the form icon and title text onto the header panel. The transform is reset at the
        /// end.
        /// </summary>
        private void panelUp_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            g.ScaleTransform(sender as Control);
            using (var icon = Icon.ToBitmap())
            {
                g.DrawImage(icon, new Rectangle(7, 7, 18, 18));
            }
            using (var brush = new SolidBrush(Color.FromArgb(216, 242, 254)))
            {
                g.DrawString(Text, GlobalFonts.Font12BoldFixed, brush, new Point(30, 2 * 4));
            }
            g.ResetTransform();
        }

        private void FormConvertSizeLimit_Load(object sender, EventArgs e)
        {
            if (!NoMouseEvent)
            {
                // Walks the control tree from the form and attaches the mouse down and move
                // handlers to scrollable controls, labels and group boxes. The form itself is
                // excluded by the except array. Up-down controls and link labels are skipped
                // together with their children.
                Recursion.CreateRecursionAction<Control, Control[]>(
                    (Action<Control, Control[]> action) =>
                    {
                        return (Control control, Control[] except) =>
                        {
                            if (!(control is UpDownBase || control is LinkLabel))
                            {
                                if (!except.Contains(control))
                                {
                                    if (control is ScrollableControl || control is Label || control is GroupBox)
                                    {
                                        control.MouseDown += OnMouseDownHandler;
                                        control.MouseMove += OnMouseMoveHandler;
                                    }
                                }

                                control.Controls.OfType<Control>().ForEach(c => action.Invoke(c, except));
                            }
                        };
                    }
                ).Invoke(this, new Control[] { this });
            }

            // With the default bounds the label reads "MB (0~100 MB)".
            this.labelUnit.Text = string.Format(CultureInfo.InvariantCulture, "MB ({0:0}~{1:0} MB)", CustomSizeMin, CustomSizeMax);
            this.textBoxLimit.Text = (this.CustomSize).EnsureRange(CustomSizeMin, CustomSizeMax).ToString(@"0", CultureInfo.InvariantCulture);
            (this.Custom ? this.rbCustom : this.rbAuto).Checked = true;
        }

        private void FormConvertSizeLimit_Shown(object sender, EventArgs e)
        {
            // Sets the bottom margin so the radio button and label line up with the text host. For
            // example, 140 / 2 - (50 + 12) = 8. This is done in Shown, after layout has settled
            // the heights.
            this.rbCustom.Margin = this.labelUnit.Margin =
                new Padding(
                    0,
                    0,
                    0,
                    this.panelContent.Height / 2 - (this.panelTextHost.Height + this.panelTextHost.Margin.Vertical));
        }

        private void FormConvertSizeLimit_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // This runs on every close, including cancel, so callers should check
                // DialogResult. Unparseable text leaves CustomSize unchanged.
                this.Custom = this.rbCustom.Checked;
                double value;
                if (double.TryParse(this.textBoxLimit.Text, NumberStyles.Any, CultureInfo.InvariantCulture, out value))
                {
                    this.CustomSize = value.EnsureRange(this.CustomSizeMin, this.CustomSizeMax);
                }
            }
            catch
            {
            }
        }
    }
}
