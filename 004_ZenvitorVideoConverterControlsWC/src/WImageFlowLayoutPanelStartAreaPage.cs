/*
 * Single-column scrolling panel whose displayed background switches to an optional empty-state
 * color when it has no children, and which keeps its first child sized to the visible width.
 * Handle creation and each child add or remove recompute the background, while size and layout
 * events recompute that width from padding, margins and summed child heights, reserving room for
 * the vertical scroll bar on overflow. Hovering pulls focus to the panel unless a text box holds
 * it.
 */
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Zenvitor.Infrastructure.Extension;

namespace Zenvitor.VideoConverter.Controls.WControl
{
    public class WImageFlowLayoutPanelStartAreaPage : WImageFlowLayoutPanel
    {
        /// <summary>
        /// 控件背景色
        /// </summary>
        public Color BackColor { get; set; }

        /// <summary>
        /// Used only while the panel has no children; Color.Empty, set in the constructor, means
        /// fall back to BackColor, which here is a separately stored value copied into the base
        /// control's displayed color.
        /// </summary>
        public Color BackColorWhenEmpty { get; set; }

        public WImageFlowLayoutPanelStartAreaPage()
        {
            BackColorWhenEmpty = Color.Empty;

            AutoScroll = true;
            AllowDrop = true;
            // Top-down flow without wrapping stacks children in one column, so overflow is
            // vertical and handled by AutoScroll.
            FlowDirection = FlowDirection.TopDown; //从上至下流动
            WrapContents = false;

            // Example: with no children, BackColorWhenEmpty White and BackColor Gray, the panel
            // shows White; with children it shows Gray; if BackColorWhenEmpty is Color.Empty, Gray
            // is shown either way.
            HandleCreated += (sender, args) =>
            {
                base.BackColor =
                    Controls.Count > 0 ? this.BackColor :
                    (!BackColorWhenEmpty.IsEmpty ? this.BackColorWhenEmpty : this.BackColor);
            };

            ControlAdded += (sender, args) =>
            {
                if (this.IsHandleCreated)
                {
                    base.BackColor =
                        Controls.Count > 0 ? this.BackColor :
                        (!BackColorWhenEmpty.IsEmpty ? this.BackColorWhenEmpty : this.BackColor);
                }
            };

            ControlRemoved += (sender, args) =>
            {
                if (this.IsHandleCreated)
                {
                    base.BackColor =
                        Controls.Count > 0 ? this.BackColor :
                       (!BackColorWhenEmpty.IsEmpty ? this.BackColorWhenEmpty : this.BackColor);
                }
            };

            //鼠标进入时，使其获得焦点
            MouseEnter += (sender, args) =>
            {
                var control = sender as Control;
                if (control != null)
                {
                    var form = control.FindForm();
                    if (form != null)
                    {
                        var wform = form as WFormBase;

                        // Focus is moved only when the containing form is active or focused, so
                        // hovering over an inactive window does not take focus.
                        if ((wform != null && wform.Active) || form.Focused)
                        {
                            var active = form.ActiveControl;
                            // Descends nested containers to the innermost active control, so a
                            // text box inside a user control still keeps keyboard focus.
                            while (active is ContainerControl && ((ContainerControl) active).ActiveControl != null)
                                active = ((ContainerControl) active).ActiveControl;
                            if (!(active is TextBox))
                                control.Focus();
                        }
                    }
                }
            };

            //流面板大小改变
            SizeChanged += (sender, args) =>
            {
                var flowPanel = sender as FlowLayoutPanel;

                // Only the first child is resized; with no children there is nothing to size.
                if (flowPanel != null && flowPanel.HasChildren)
                {
                    //控件宽度，当WFlowLayoutPanel大小改变时就会改变
                    //每个控件横向Padding
                    int paddingH = flowPanel.Padding.Left + flowPanel.Padding.Right;
                    //每个控件竖向Padding
                    int paddingV = flowPanel.Padding.Top + flowPanel.Padding.Bottom;
                    //获得控件高度和
                    int controlHeight = (from Control ctrl in flowPanel.Controls
                                         select ctrl.Height + ctrl.Margin.Top + ctrl.Margin.Bottom).Sum();
                    // Example: panel width 300, padding 5+5, first child margins 3+3, content
                    // taller than the panel and a 17-pixel scroll bar give 300 - 10 - 17 - 6 =
                    // 267.
                    int totalHeight = paddingV + controlHeight;
                    //如果总共还大于Panel高度，则说明显示滚动条，
                    //所以控件宽度则要减去滚动条宽度，还有左右的Margin
                    flowPanel.Controls[0].Width = flowPanel.Width - paddingH
                        - ((totalHeight > flowPanel.Height) ? SystemInformation.VerticalScrollBarWidth : 0)
                        - flowPanel.Controls[0].Margin.Left - flowPanel.Controls[0].Margin.Right;

                    if (flowPanel.HorizontalScroll.Visible)
                        flowPanel.PerformLayout();       //如果有横向滚动条显示就重新布局，主要用于顶部横向菜单的横向滚动条自动隐藏
                }
            };

            Layout += (sender, args) =>
            {
                var flowPanel = sender as FlowLayoutPanel;

                if (flowPanel != null &&
                    flowPanel.HasChildren)
                {
                    // Runs only for layouts tied to a specific control, such as an added child.
                    if (args.AffectedControl != null)
                    {
                        //控件宽度，当WFlowLayoutPanel大小改变时就会改变
                        //每个控件横向Padding
                        int paddingH = flowPanel.Padding.Left + flowPanel.Padding.Right;
                        //每个控件竖向Padding
                        int paddingV = flowPanel.Padding.Top + flowPanel.Padding.Bottom;
                        //获得控件高度和
                        int controlHeight = (from Control ctrl in flowPanel.Controls
                                             select ctrl.Height + ctrl.Margin.Top + ctrl.Margin.Bottom).Sum();
                        // This sum becomes the minimum scroll height, keeping the current width,
                        // so the scroll range covers every child.
                        int totalHeight = controlHeight + paddingV;
                        //如果总共还大于Panel高度，则说明显示滚动条，
                        //所以控件宽度则要减去滚动条宽度，还有左右的Margin

                        flowPanel.AutoScrollMinSize = new System.Drawing.Size(flowPanel.AutoScrollMinSize.Width, totalHeight);

                        flowPanel.Controls[0].Width = flowPanel.Width - paddingH -
                            (totalHeight > flowPanel.Height ? SystemInformation.VerticalScrollBarWidth : 0) -
                            flowPanel.Controls[0].Margin.Left - flowPanel.Controls[0].Margin.Right;

                        // In a top-down FlowLayoutPanel, Left and Right anchoring stretches a
                        // child to the column's widest control, so the other children can track
                        // the width given to the first.
                        flowPanel.Controls.OfType<Control>().ForEach((control, i) =>
                            control.Anchor = AnchorStyles.Left | (i == 0 ? AnchorStyles.Top : AnchorStyles.Right));
                    }
                }
            };
        }
    }
}
