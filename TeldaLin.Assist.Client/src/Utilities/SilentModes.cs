namespace TeldaLin.Assist.Client.Utilities
{
    public enum SilentModes
    {
        None,
        /// <summary>/qn: no window at all.</summary>
        Fully,
        /// <summary>/qb: the window closes by itself unless an issue needs the user.</summary>
        SilentIfNoAction,
        Partially = SilentIfNoAction
    }
}
