using System.Windows.Controls;
using System.Linq.Expressions;
using System.Windows;

namespace Zenvitor.VideoConverter.Controls.Wpf.View
{
    /// <summary>
    /// Interaction logic for UCTaskConversions.xaml
    /// </summary>
    public partial class UCTaskConversions : UserControl
    {

        public UCTaskConversions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each item becomes the DataContext of one UCTaskConversionItem, which wraps it in its own
        /// view model.
        /// </summary>
        public object ItemsSource
        {
            get { return (object)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ItemsSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(object), typeof(UCTaskConversions), new PropertyMetadata(null));
    }
}
