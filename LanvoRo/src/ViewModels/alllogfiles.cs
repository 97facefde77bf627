/*
 * Declares a public class whose only member is an empty parameterless constructor.
 */
using LanvoRo.Utils;

namespace LanvoRo.ViewModels
{
    public class alllogfiles
    {
        public alllogfiles ()
        {

        }
    }
}
