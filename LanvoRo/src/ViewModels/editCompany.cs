/*
 * Declares an internal class whose only member is an empty parameterless constructor.
 */
namespace LanvoRo.ViewModels
{
    class editCompany
    {
        public editCompany ()
        {

        }
    }
}
