using System;
using System.Collections.Generic;
using System.Linq;
using Selvaren.Model;
using Selvaren.Net;
using Selvaren.Service.Common;
using Xunit;

namespace BrivoRia.Tests
{
    /// <summary>
    /// The scale SDK against the scale stand-in (127.0.0.1:8899).
    /// </summary>
    public class ScaleTests
    {
        /// <summary>
        /// Hooks the status event before Start, so the switch to Ready is recorded, then waits up
        /// to 30 seconds for Ready and fails the test if it does not come.
        /// </summary>
        static Workstation StartReady(List<WorkstationStatus> statuses = null)
        {
            var ws = new Workstation();
            if (statuses != null)
                ws.WorkstationStatusChanged += (w, status) => { lock (statuses) statuses.Add(status); };
            Assert.Equal(CommandResult.OK, ws.Start("127.0.0.1", 8899));
            Assert.True(StandIns.WaitFor(() => ws.WorkstationStatus == WorkstationStatus.Ready));
            return ws;
        }

        [Fact]
        public void Workstation_StartsAndSendsWhatItsValidatorsAllow()
        {
            // 300 is above 255, so Start rejects the address as a bad IP format.
            Assert.Equal(CommandResult.InvalidIPFormat, new Workstation().Start("300.1.1.1", 8899));
            var statuses = new List<WorkstationStatus>();
            var ws = StartReady(statuses);
            try
            {
                Assert.Contains(WorkstationStatus.Ready, statuses);
                // The ticks string minus its first 8 digits makes this run's log lines unique,
                // because the log is shared by every run and the checks below only use Contains.
                string stamp = DateTime.Now.Ticks.ToString().Substring(8);
                // The log line checked below holds this date as 140509221030, the same
                // year/month/day form as the 1405/9/22 in Sale.
                Assert.Equal(CommandResult.OK, ws.SendDateTime(new DateTime(2026, 12, 13, 10, 30, 0)));
                var setting = new netSystemSetting { GorfehName = "shop" + stamp, WorkstationNumber = 2, TaxAmount = 9, Currency = 4 };
                Assert.Equal(CommandResult.OK, ws.SendSystemSetting(setting));
                // The same setting with Currency 1 instead of 4 fails with ExceptionError.
                setting.Currency = 1;
                Assert.Equal(CommandResult.ExceptionError, ws.SendSystemSetting(setting));
                var printer = new netPrinterSetting { HeaderTitle = { "welcome" + stamp } };
                Assert.Equal(CommandResult.OK, ws.SendPrinterSetting(printer));
                // A 40-character footer line makes an otherwise accepted printer setting fail.
                printer.FooterTitle.Add(new string('f', 40));
                Assert.Equal(CommandResult.ExceptionError, ws.SendPrinterSetting(printer));
                var users = new List<netUser> { new netUser { UserName = "ali" + stamp, Password = "123", Role = ConstDefines.UserRole.AdminUser }, new netUser { UserName = "sara", Password = "9", Role = ConstDefines.UserRole.NormalUser } };
                Assert.Equal(CommandResult.OK, ws.SendUserList(users));
                // An empty user list is refused.
                Assert.Equal(CommandResult.ExceptionError, ws.SendUserList(new List<netUser>()));
                Assert.Equal(CommandResult.OK, ws.ResetInvoiceNumber());
                // A one-item map gives InvalidNumberOfItems; the empty map is 70 zeros, as the log
                // check below shows.
                Assert.Equal(CommandResult.InvalidNumberOfItems, ws.SendMemoryMap(new List<int> { 1 }));
                Assert.Equal(CommandResult.OK, ws.SendMemoryMap(ws.GetEmptyMemoryMap()));
                Assert.Equal(CommandResult.OK, ws.SendEnableMemoryMap(true));
                // The SDK compares the whole framed answer with "J", so a delivered message still reads Failed.
                Assert.Equal(CommandResult.Failed, ws.SendMessage("hello" + stamp, "title", 2000, true, false));

                // Waits for the user list line because the log is written apart from the call's
                // return; the user roles appear as numbers, AdminUser 0 and NormalUser 2.
                Assert.True(StandIns.WaitFor(() => StandIns.ScaleLog().Contains("users: ali" + stamp + "/123/0, sara/9/2")));
                string log = StandIns.ScaleLog();
                Assert.Contains("date and time: 140509221030", log);
                Assert.Contains("system settings: ~$#g;i_gorfeh:shop" + stamp + ";i_id_gorfeh:2", log);
                Assert.Contains("printer settings: ~$#p;s_header1:welcome" + stamp, log);
                Assert.Contains("memory map: " + string.Join(";", Enumerable.Repeat(0, 70)), log);
                // The message fields are logged as E, text, @title, @timeout, #flag, $flag and a
                // closing &.
                Assert.Contains("message: Ehello" + stamp + "@title@2000#True$False&", log);
            }
            finally
            {
                ws.Dispose();
            }
        }

        [Fact]
        public void Workstation_AnswersReadWithHiddenPatternsDoNotReachSuccess()
        {
            // None of these calls return OK, but the PLU upload still reaches the scale: its log
            // shows the sixth pack marked last.
            var ws = StartReady();
            try
            {
                var plu = new netPLU { memory = 1, prod_id = 10, name = "tea", barcode = "123", price = 500, unit = (byte)'W' };
                Assert.Equal(CommandResult.Failed, ws.SendPLUSingle(plu));
                Assert.Equal(CommandResult.Failed, ws.SendPLUAll(new List<netPLU> { plu }, out int count));
                Assert.Equal(CommandResult.BadFormatDataReceived, ws.SendPing(out int number, out string user, out string role));
                Assert.Equal(CommandResult.Failed, ws.GetWorkstationSoftwareVersion(out int version, out int build));
                Assert.Equal(CommandResult.Failed, ws.GetPLUList(out int plus));
                Assert.Equal(CommandResult.BadFormatDataReceived, ws.GetDailyReportTotal(out long price, out long weight, out long quantity));
                Assert.Equal(CommandResult.BadFormatDataReceived, ws.GetDailyReportAll(new List<netDailyReportDetail>()));
                Assert.Contains("PLU pack 6 (last)", StandIns.ScaleLog());

                // Only the two assembly names are checked; the versions depend on the build.
                ws.GetDllVersion(out string modelName, out string modelVersion, out string netName, out string netVersion);
                Assert.Equal("Selvaren.Model", modelName);
                Assert.Equal("Selvaren.Net", netName);
                ws.SetWeightUnit(WeightUnit.Gr);
                // ActiveWeightUnit is static, so the unit set here stays set for later tests in
                // the same process.
                Assert.Equal(WeightUnit.Gr, Selvaren.Model.Global.ActiveWeightUnit);
            }
            finally
            {
                ws.Dispose();
            }
        }

        /// <summary>
        /// Builds one sales.txt line of semicolon-separated header fields, with items after the
        /// last field split by '|' and their fields by ','. Serial 42 gives
        /// "42;3;ali;...;12,tea,2500,..." plus a bread item, so the receipt has 2 details.
        /// </summary>
        static string Sale(int serial, string name = "tea") => serial + ";3;ali;1405/9/22,10:30;shop;2;1;12," + name + ",2500,1500,W,0,9,33|13,bread,400,3,Q";

        [Fact]
        public void NetworkManager_PollsItsStationsAndSwitchesReading()
        {
            // Clears the static station list so stations left over from other tests are not
            // polled.
            NetworkManager.SetWorkStationList(new List<Workstation>());
            try
            {
                // "127.0.0" has three parts, so it is refused and no station is created.
                Assert.Equal(CommandResult.InvalidIPFormat, NetworkManager.AddWorkstation("127.0.0", 8899, out Workstation bad));
                Assert.Null(bad);
                Assert.Equal(CommandResult.OK, NetworkManager.AddWorkstation("127.0.0.1", 8899, out Workstation ws));
                var serials = new List<int>();
                ws.InvoiceReceived += (w, header, details, last) => serials.Add(header.Serial_no);
                NetworkManager.StartNetworkManager();
                Assert.True(StandIns.WaitFor(() => ws.WorkstationStatus == WorkstationStatus.Ready));

                int serial = StandIns.NewSerial();
                StandIns.AddSale(Sale(serial));
                // A station that throws while switching: the error shows, and the next call switches again.
                Workstation.WorkstationStatusChangedDelegate refuse = (w, status) => throw new InvalidOperationException("refused");
                ws.WorkstationStatusChanged += refuse;
                Assert.Equal(new[] { "refused" }, LibraryCallTests.AnswerMessageBoxes(() => NetworkManager.ReadInvoice(true)));
                ws.WorkstationStatusChanged -= refuse;
                NetworkManager.ReadInvoice(true);
                Assert.Equal(WorkstationStatus.ReadingInvoices, ws.WorkstationStatus);
                Assert.True(StandIns.WaitFor(() => serials.Contains(serial)));
                Assert.Equal(2, ws.LastReceiptDetails.Count);
                // Passing false switches the station back from reading invoices to Ready.
                NetworkManager.ReadInvoice(false);
                Assert.Equal(WorkstationStatus.Ready, ws.WorkstationStatus);

                // The same address can be added again after it is removed.
                NetworkManager.RemoveWorkstation(ws);
                Assert.Empty(NetworkManager.WorkstationList);
                Assert.Equal(CommandResult.OK, NetworkManager.AddWorkstation("127.0.0.1", 8899, out ws));
            }
            finally
            {
                NetworkManager.DisposeAll();
                // Adding through NetworkManager switches the stations' own polling off for good.
                typeof(NetworkManager).GetProperty("SmallNetwork").SetValue(null, false);
            }
            Assert.Empty(NetworkManager.WorkstationList);
        }

        [Fact]
        public void ServiceManager_ReadsInvoicesUntilStopped()
        {
            int serial = StandIns.NewSerial();
            StandIns.AddSale(Sale(serial));
            var service = new ServiceManager();
            service.Start("127.0.0.1:8899");
            try
            {
                // The service records each read invoice as "ip-serial" in LastInvoiceNoList, so
                // the wait ends once the new sale has been read.
                Assert.True(StandIns.WaitFor(() => Selvaren.Net.Properties.Settings.Default.LastInvoiceNoList?.Contains("127.0.0.1-" + serial) == true));
                Assert.Equal(serial, NetworkManagerService.WorkstationList.Single().LastReceiptHeader.Serial_no);
            }
            finally
            {
                // Stop must leave the service's station list empty.
                service.Stop();
            }
            Assert.Empty(NetworkManagerService.WorkstationList);
        }
    }
}
