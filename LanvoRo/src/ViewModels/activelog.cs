/*
 * Declares a public class whose only member is an empty parameterless constructor.
 */
using System.Windows.Threading;
using System.Windows;
using LanvoRo.Utils;

namespace LanvoRo.ViewModels
{
    public class activelog
    {
        public activelog ()
        {

        }
    }
}
