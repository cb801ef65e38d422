/*
 * Gives the tests the data folder shared with the scale service, a fresh invoice serial, a way to
 * add sales and read the scale log, and a polling wait. Data uses STANDIN_DATA when it is set;
 * otherwise it climbs from the test binaries to the folder holding BrivoRia.sln and uses
 * standin-data there.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace BrivoRia.Tests
{
    /// <summary>
    /// The stand-ins that stubs/start-stand-ins.sh starts (.ci/run passes their folder in STANDIN_DATA).
    /// </summary>
    static class StandIns
    {
        public static string Data
        {
            get
            {
                string data = Environment.GetEnvironmentVariable("STANDIN_DATA");
                if (!string.IsNullOrEmpty(data)) return data;
                var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "BrivoRia.sln"))) dir = dir.Parent;
                return Path.Combine(dir.FullName, "standin-data");
            }
        }

        /// <summary>
        /// A serial no earlier run used (the SDK remembers the last serial per scale).
        /// </summary>
        public static int NewSerial() => (int)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerSecond % 100000000) + Interlocked.Increment(ref counter) * 7;
        static int counter;

        public static void AddSale(string line) => File.AppendAllText(Path.Combine(Data, "sales.txt"), line + "\n");

        public static string ScaleLog()
        {
            // ReadWrite sharing lets the log be read while another process still has it open for
            // writing.
            using (var stream = new FileStream(Path.Combine(Data, "scale.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Checks done first, then gives up after the limit. Between checks it pumps WinForms
        /// messages every 50 ms, so events sent to the UI thread still run while it waits.
        /// </summary>
        public static bool WaitFor(Func<bool> done, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.Elapsed.TotalSeconds > seconds) return false;
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(50);
            }
            return true;
        }
    }
}
