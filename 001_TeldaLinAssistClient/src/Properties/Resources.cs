namespace TeldaLin.Assist.Client.Properties
{
    // SHELL: to be replaced by the real resources.
    internal class Resources { internal static System.Drawing.Bitmap Galbemex_Logo_Red { get { return null; } } }
}
