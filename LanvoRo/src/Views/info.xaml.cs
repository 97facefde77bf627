using System.Windows;
using System.Windows.Controls;

namespace LanvoRo.Views
{
    /// <summary>
    /// Interaction logic for info.xaml
    /// </summary>
    public partial class info : UserControl
    {
        /// <summary>
        /// Only loads the XAML; the view has no code-behind logic.
        /// </summary>
        public info()
        {
            InitializeComponent();
        }
    }
}
