/*
 * Keeps one shared three-second timer started and stopped from anywhere; StopTime needs StartTime
 * to have run first.
 */
using System.Timers;

namespace LanvoRo.Utils
{
    public static class tickerClass
    {
        public static bool activeloginit = false;
        public static Timer _timer;
        public static void StartTime()
        {
           _timer = new Timer(3000);
            _timer.Enabled = true;
            _timer.Start();
        }
        public static void StopTime()
        {
            _timer.Stop();
        }
    }
}
