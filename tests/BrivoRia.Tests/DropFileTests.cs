using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Invoicing;
using Selvaren.Net;
using WorkstationFileSync;
using Xunit;

namespace BrivoRia.Tests
{
    /// <summary>
    /// Drop files through the watcher as Form1 makes it, with a scale of the program at the stand-in.
    /// </summary>
    public class DropFileTests : IDisposable
    {
        readonly string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "brivoria-drop");
        /// <summary>
        /// Filled from the watcher's handler and read by Said and the count waits, so both sides
        /// lock on the list.
        /// </summary>
        readonly List<string> messages = new List<string>();
        readonly WorkstationController controller = new WorkstationController();
        readonly FileDropWatcher watcher;
        const string Channels = "CHANNEL\n127.0.0.1\n127.0.0.9\nENDCHANNEL\n";

        public DropFileTests()
        {
            watcher = new FileDropWatcher(folder);
            watcher.AddMessageHandler(text => { lock (messages) messages.Add(text); });
            watcher.StartWatching();
            Assert.Equal(CommandResult.OK, controller.AddWorkstation("127.0.0.1", 8899, false));
            // Workstations[0] is the scale just added; waiting for Ready keeps a test from
            // dropping a file before that scale can take commands.
            Assert.True(StandIns.WaitFor(() => WorkstationController.Workstations[0].WorkstationStatus == WorkstationStatus.Ready));
        }

        public void Dispose()
        {
            controller.StopAll();
            watcher.StopWatching();
            watcher.Dispose();
        }

        string Drop(string name, string content)
        {
            // A random six-character hex prefix keeps file names apart across tests, while the
            // suffix (_pl.txt, _plu.txt, _users.txt, _chk.txt) picks how the file is handled.
            string path = Path.Combine(folder, Guid.NewGuid().ToString("N").Substring(0, 6) + name);
            // The file is written under a .tmp name, with CRLF line ends and code page 1256, and
            // then moved, so the finished file only appears under its real name.
            File.WriteAllText(path + ".tmp", content.Replace("\n", "\r\n"), System.Text.Encoding.GetEncoding(1256));
            File.Move(path + ".tmp", path);
            return path;
        }

        /// <summary>
        /// Polls through StandIns.WaitFor until any collected message contains the text, and gives
        /// false if the wait ends first.
        /// </summary>
        bool Said(string text) => StandIns.WaitFor(() => { lock (messages) return messages.Any(m => m.Contains(text)); });

        /// <summary>
        /// Two product rows of eleven comma-separated fields each; BadFiles shows that a short row
        /// or a non-numeric first field is refused.
        /// </summary>
        const string Products = "PLU\n1,10,tea,123,500,400,9,20,1,y,W\n2,11,rice,124,600,500,9,20,1,n,Q\nENDPLU\n";

        [Fact]
        public void PluFile_SendsTheWholeListToEachKnownScale()
        {
            string path = Drop("_pl.txt", Channels + Products);
            Assert.True(Said("127.0.0.9 : پیدا نشد."));
            Assert.True(Said(CommandResult.Failed.ToString()));
            // A handled file is expected to be gone from the folder.
            Assert.False(File.Exists(path));
            // A _pl.txt file sends the list to the scale in packs, and the log is expected to mark
            // pack 6 as the last one.
            Assert.Contains("PLU pack 6 (last)", StandIns.ScaleLog());
        }

        [Fact]
        public void SinglePluFile_SendsEachProduct()
        {
            // Counts the PLU lines already in the scale log, because the log keeps lines from
            // earlier tests.
            int before = StandIns.ScaleLog().Split('\n').Count(l => l.Contains("] PLU: "));
            string path = Drop("_plu.txt", Channels + Products);
            // Exactly two messages equal to Failed are expected, and the scale log must gain one
            // PLU line for each of the two product rows.
            Assert.True(StandIns.WaitFor(() => { lock (messages) return messages.Count(m => m == CommandResult.Failed.ToString()) == 2; }));
            Assert.False(File.Exists(path));
            Assert.Equal(before + 2, StandIns.ScaleLog().Split('\n').Count(l => l.Contains("] PLU: ")));
        }

        [Fact]
        public void UsersFile_SendsTheUserListInFull()
        {
            string name = "u" + StandIns.NewSerial();
            Drop("_users.txt", Channels + "USERS\n" + name + ",123,A\nsara,9,x\nENDUSERS\n");
            Assert.True(Said("127.0.0.1 : OK"));
            // The role letter in each user line is expected in the log as a number: A gives 0 and
            // x gives 2.
            Assert.True(StandIns.WaitFor(() => StandIns.ScaleLog().Contains("users: " + name + "/123/0, sara/9/2")));
        }

        [Fact]
        public void CheckFile_ReportsEachScale()
        {
            string path = Drop("_chk.txt", Channels);
            Assert.True(Said("127.0.0.1 : Ready"));
            Assert.True(Said("127.0.0.9 : پیدا نشد."));
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void BadFiles_ReportTheErrorAndStay()
        {
            // A product row with only three fields makes the read fail with an index error, and
            // the watcher reports that error's message.
            string bad = Drop("_pl.txt", Channels + "PLU\n1,10,tea\nENDPLU\n");
            Assert.True(Said("Index was outside the bounds of the array."));
            // Has no CHANNEL block.
            string noChannel = Drop("_users.txt", "USERS\nali,1,A\nENDUSERS\n");
            string badNumber = Drop("_plu.txt", Channels + "PLU\nx,10,tea,123,500,400,9,20,1,y,W\nENDPLU\n");
            Assert.True(Said("Input string was not in a correct format."));
            // None of the failed files is removed, so the test deletes them itself.
            Assert.True(File.Exists(bad));
            Assert.True(File.Exists(noChannel));
            Assert.True(File.Exists(badNumber));
            foreach (string path in new[] { bad, noChannel, badNumber }) File.Delete(path);
        }
    }
}
