using System.Windows;
using LanvoRo.Utils;

namespace LanvoRo
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The one configuration of the program, shared by all views.
        /// </summary>
        public static ConfigRepository ConfigRepository { get; } = new ConfigRepository();
    }
}
