using System;
using System.Diagnostics;
using System.Threading;

namespace TeldaLin.Assist.Core.SupportFile
{
    /// <summary>
    /// Pads a step to a minimum duration: Wait(ms) sleeps until ms have passed since Start.
    /// </summary>
    public class Waiter
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        public void Start()
        {
            stopwatch.Restart();
        }

        public void Wait(int milliseconds)
        {
            long left = milliseconds - stopwatch.ElapsedMilliseconds;
            if (left > 0)
            {
                Thread.Sleep((int)left);
            }
        }
    }
}
