using System;
using System.Diagnostics;

namespace RalmeMex.Tests
{
    /// <summary>AsyncManager may be initialized once a process; tests pump it as the programs do.</summary>
    static class Pump
    {
        static bool initialized;

        public static void Init()
        {
            lock (typeof(Pump))
            {
                if (!initialized) AsyncManager.Initialize();
                initialized = true;
            }
        }

        /// <summary>Pumps until the condition holds or the time is up.</summary>
        public static bool Until(Func<bool> condition, int milliseconds = 10000)
        {
            Init();
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > milliseconds) return false;
                AsyncManager.Process(true, TimeSpan.FromMilliseconds(50));
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }
    }
}
