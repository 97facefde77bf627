/*
 * Declares an empty class in the view-model namespace, with no members.
 */
namespace LanvoRo.ViewModels
{
    public class settings
    {
    }
}
