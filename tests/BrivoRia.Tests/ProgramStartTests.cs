using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RegistrySettings;
using Xunit;

namespace BrivoRia.Tests
{
    public class ProgramStartTests
    {
        internal static void PumpUntil(Func<bool> done, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed.TotalSeconds < seconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// What File > Exit does to the main window (Application.Exit would end later message loops).
        /// </summary>
        internal static void StopProgram(Form form)
        {
            // The teardown joins threads that may be waiting for this thread's message loop.
            var stopping = System.Threading.Tasks.Task.Run(() => typeof(Form1).GetMethod("OnFormClosing", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(form, new object[] { new FormClosingEventArgs(CloseReason.ApplicationExitCall, false) }));
            PumpUntil(() => stopping.IsCompleted);
            form.Dispose();
        }

        [Fact]
        public void Form1_StartsLogsTheDatabaseErrorAndClosesToTheTray()
        {
            // No database listens on this port: the scale list cannot load and says why.
            SettingsStore.LoadSettings();
            SettingsStore.IsDirectConnectionString = true;
            SettingsStore.DirectConnectionString = "Data Source=127.0.0.1,1;Initial Catalog=none;User ID=u;Password=p;Connect Timeout=1";
            Assert.True(SettingsStore.SaveSettings());

            var form = new Form1();
            var log = (ListBox)form.Controls.Find("lbLog", true).Single();
            form.Show();
            PumpUntil(() => log.Items.Count > 0);
            try
            {
                Assert.Contains("SNI", (string)log.Items[0]);
                var status = (StatusStrip)form.Controls.Find("statusStrip1", true).Single();
                Assert.Contains(Application.ProductVersion, status.Items["lblAppVersion"].Text);
                Assert.True(Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "brivoria-drop")));
                // Closing the window only hides it; the program goes on in the tray.
                form.Close();
                Assert.False(form.Visible);
                Assert.False(form.IsDisposed);
            }
            finally
            {
                StopProgram(form);
            }
        }
    }
}
