using System.Windows.Forms;

namespace TeldaLin.Assist.Client.GUI
{
    /// <summary>
    /// Shown while the task loader looks for tasks.
    /// </summary>
    public partial class LoadingScreen : UserControl
    {
        public LoadingScreen()
        {
            InitializeComponent();
            this.waitingLabel.Text = Texts.ProgressWaiting;
        }
    }
}
