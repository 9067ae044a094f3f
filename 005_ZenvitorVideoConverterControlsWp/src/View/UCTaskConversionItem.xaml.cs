/*
 * Drives one conversion task row. When the control gets a data context, it wraps it in a
 * UCTaskConversionItemViewModel on GridContent. Once loaded, it binds its IsConverting property
 * two-way to that view model and announces the view model with the "Loaded" message. Changes to
 * IsConverting animate two grid column widths, so that one grows to full star width while the
 * other collapses. Mouse events and the Selected property together compute ControlState, with
 * hover taking precedence over selection, and the button handler sends "ToggleConverting" and
 * flips IsMergeMode.
 */
using Zenvitor.VideoConverter.Controls.Wpf.Helper.Animation;
using Zenvitor.VideoConverter.Controls.Wpf.Helper.Extension;
using Zenvitor.VideoConverter.Controls.Wpf.ViewModel;
using Zenvitor.VideoConverter.Resources.Localization;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Practices.ServiceLocation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Zenvitor.VideoConverter.Controls.Wpf.View
{
    /// <summary>
    /// Interaction logic for UCTaskConversionItem.xaml
    /// </summary>
    public partial class UCTaskConversionItem : UserControl
    {
        #region fields

        /// <summary>
        /// Defaults to false. The setter is private, so only Button_Click changes it, flipping it
        /// on each click.
        /// </summary>
        public static readonly DependencyProperty IsMergeModeProperty = DependencyProperty.Register("IsMergeMode", typeof(bool),
                typeof(UCTaskConversionItem), new PropertyMetadata(false));

        /// <summary>
        /// Defaults to false, so the true written in Root_Loaded is a real change that raises
        /// OnIsConvertingChanged and starts the column animation before the binding takes over.
        /// </summary>
        public static readonly DependencyProperty IsConvertingProperty = DependencyProperty.Register("IsConverting", typeof(bool),
                typeof(UCTaskConversionItem), new PropertyMetadata(false, new PropertyChangedCallback(OnIsConvertingChanged)));


        /// <summary>
        /// Any change recomputes ControlState through OnSelectedChanged.
        /// </summary>
        public static readonly DependencyProperty SelectedProperty = DependencyProperty.Register("Selected", typeof(bool),
                 typeof(UCTaskConversionItem), new PropertyMetadata(false, new PropertyChangedCallback(OnSelectedChanged)));

        public static readonly DependencyProperty LastSelectedProperty = DependencyProperty.Register("LastSelected", typeof(bool),
            typeof(UCTaskConversionItem), new PropertyMetadata(false));

        /// <summary>
        /// Starts as Normal and is rewritten by Border_ChangeMouseEvent and OnSelectedChanged;
        /// nothing in this class derives it from LastSelected.
        /// </summary>
        public static readonly DependencyProperty ControlStateProperty = DependencyProperty.Register("ControlState", typeof(ControlState),
            typeof(UCTaskConversionItem), new PropertyMetadata(ControlState.Normal));
        #endregion

        /// <summary>
        /// Runs once, before the first instance is built, so MvvmLight's dispatcher helper captures
        /// the dispatcher of the thread that first uses the control.
        /// </summary>
        static UCTaskConversionItem()
        {
            DispatcherHelper.Initialize();
        }

        public UCTaskConversionItem()
        {

            InitializeComponent();
        }

        #region properties

        public bool IsMergeMode
        {
            get { return (bool)GetValue(IsMergeModeProperty); }
            private set { SetValue(IsMergeModeProperty, value); }
        }

        public bool IsConverting
        {
            get { return (bool)GetValue(IsConvertingProperty); }
            private set { SetValue(IsConvertingProperty, value); }
        }

        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set { SetValue(SelectedProperty, value); }
        }

        public bool LastSelected
        {
            get { return (bool)GetValue(LastSelectedProperty); }
            set { SetValue(LastSelectedProperty, value); }
        }

        public ControlState ControlState
        {
            get { return (ControlState)GetValue(ControlStateProperty); }
            set { SetValue(ControlStateProperty, value); }
        }
        #endregion

        #region methods
        /// <summary>
        /// Root_DataContextChanged
        /// 设置DataContext为UCTaskConversionItemViewModel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Root_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null new context leaves the previous view model on GridContent in place.
            if (e.NewValue != null)
            {
                // The raw context is wrapped rather than used directly, so bindings inside
                // GridContent see the view model while Root keeps the original object.
                GridContent.DataContext = new UCTaskConversionItemViewModel(e.NewValue);
            }
        }

        /// <summary>
        /// Root_Loaded
        /// 绑定IsConvertingProperty
        /// 发送Loaded消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Root_Loaded(object sender, RoutedEventArgs e)
        {
            // This is a local value written before the binding exists. The two-way binding set
            // below then takes the view model's IsConverting, which can raise a second animation
            // if it is false.
            IsConverting = true;

            var binding = new Binding("IsConverting");
            binding.Mode = BindingMode.TwoWay;
            // Relies on Root_DataContextChanged having run first, since the source is the wrapper
            // view model on GridContent and not Root's own DataContext.
            binding.Source = GridContent.DataContext;
            BindingOperations.SetBinding(this, IsConvertingProperty, binding); // 设置IsConverting绑定

            // The message type is inferred as object from DataContext's static type. The "Loaded"
            // token limits delivery to recipients registered with that token.
            Messenger.Default.Send(GridContent.DataContext, "Loaded");
        }
        
        /// <summary>
        /// Border_ChangeMouseEvent
        /// 设置相应事件对应的状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_ChangeMouseEvent(object sender, MouseEventArgs e)
        {
            var border = sender as Border;
            // Hover wins over selection. For example, leaving the border while Selected is true
            // gives Selected, while leaving an unselected one gives Normal.
            if (border != null)
                ControlState = border.IsMouseOver ? ControlState.Hover : (Selected ? ControlState.Selected : ControlState.Normal);
        }

        /// <summary>
        /// Border_PreviewMouseDown
        /// 设置Selected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Border_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var modifier = Keyboard.Modifiers;

            // Every branch sets Selected to true, whichever modifier is held, and this handler
            // never sets it back to false.
            if ((modifier & ModifierKeys.Shift) == ModifierKeys.Shift)
            {
                Selected = true;
            }
            else if ((modifier & ModifierKeys.Control) == ModifierKeys.Control)
            {
                Selected = true;
            }
            else
            {
                Selected = true;
            }
        }

        /// <summary>
        /// Button_Click
        /// 切换Merge模式
        /// 发送ToggleConverting消息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Expects the control to be hosted in a Windows Forms FlowLayoutPanel through an
            // ElementHost. Outside one, panel is null, and only the message and toggle below run.
            var panel = this.GetHostParent() as System.Windows.Forms.FlowLayoutPanel;

            if (panel != null)
            {
                // Only the first ElementHost among the panel's controls is used.
                var host = panel.Controls.OfType<ElementHost>().FirstOrDefault();
                host.GetDataConversionTask();  
            }
        
            // Sent before IsMergeMode flips, so a recipient that handles it synchronously still
            // sees the old mode on this control.
            Messenger.Default.Send(GridContent.DataContext, "ToggleConverting");
            IsMergeMode = !IsMergeMode;
        }

        /// <summary>
        /// OnIsConvertingChanged
        /// 根据IsConverting变化进行动画的处理
        /// </summary>
        /// <param name="d">dependency object</param>
        /// <param name="e">change event</param>
        private static void OnIsConvertingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as UCTaskConversionItem;
            if (self != null)
            {
                var storyboard = new Storyboard();

                // Both animations last 0.15 s in one storyboard. When IsConverting becomes true,
                // ColumnWidthConvert goes to 1* and ColumnWidthInfo goes to 0*; false reverses
                // them, so one column holds all the space once the animation ends.
                var animOpacity = new GridLengthAnimation
                {
                    To = new GridLength((bool?)e.NewValue == true ? 1 : 0, GridUnitType.Star),
                    Duration = TimeSpan.FromSeconds(0.15),
                };

                Storyboard.SetTarget(animOpacity, self.ColumnWidthConvert);
                Storyboard.SetTargetProperty(animOpacity, new PropertyPath(ColumnDefinition.WidthProperty));

                var animCanvas = new GridLengthAnimation
                {
                    To = new GridLength((bool?)e.NewValue == true ? 0 : 1, GridUnitType.Star),
                    Duration = TimeSpan.FromSeconds(0.15),
                };


                Storyboard.SetTarget(animCanvas, self.ColumnWidthInfo);
                Storyboard.SetTargetProperty(animCanvas, new PropertyPath(ColumnDefinition.WidthProperty));

                storyboard.Children.Add(animOpacity);
                storyboard.Children.Add(animCanvas);
                storyboard.Duration = TimeSpan.FromSeconds(0.15);
                storyboard.Begin();
            }

        }

        /// <summary>
        /// OnSelectedChanged
        /// 根据Selected变化进行状态处理
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var self = d as UCTaskConversionItem;


            if (self != null)
            {
                // Uses the same precedence as Border_ChangeMouseEvent but takes the new value from
                // e. Selecting the row while the pointer is over Border gives Hover rather than
                // Selected until a later mouse event recomputes the state.
                self.ControlState = self.Border.IsMouseOver ? ControlState.Hover :
                      ((bool?)e.NewValue == true ? ControlState.Selected : ControlState.Normal);
            }
        }
        #endregion

    }
}
