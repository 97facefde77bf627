/*
 * Names the three product variants tasks branch on; Unknown is -1.
 */
namespace Addon.Administration
{
    public enum AdmVariant
    {
        Unknown = -1
        , Administration = 0
        , Fakturering = 1
        , Forening = 2
    }
}
