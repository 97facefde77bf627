/*
 * Lazily creates one ResourceManager over the assembly's Resources resource set and reads the logo
 * bitmap through it.
 */
namespace TeldaLin.Assist.Client.Properties
{
    /// <summary>
    /// The images in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("TeldaLin.Assist.Client.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Bitmap Galbemex_Logo_Red
        {
            // GetObject gives null for an unknown name, so the cast then yields null instead of
            // throwing.
            get { return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("Galbemex_Logo_Red"))); }
        }
    }
}
