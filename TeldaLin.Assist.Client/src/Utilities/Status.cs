namespace TeldaLin.Assist.Client.Utilities
{
    public static class Status
    {
        /// <summary>
        /// Returns the worse of the two states: Completed is better than Warn, Warn better than
        /// Failed.
        /// </summary>
        public static StatusTypes UpdateStatus(StatusTypes current, StatusTypes update)
        {
            return Rank(update) > Rank(current) ? update : current;
        }

        private static int Rank(StatusTypes status)
        {
            switch (status)
            {
                case StatusTypes.Failed:
                    return 2;
                case StatusTypes.Warn:
                    return 1;
                default:
                    return 0;
            }
        }
    }
}
