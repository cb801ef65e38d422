/*
 * Runs the whole program against a fresh database. StartProgram saves settings that point Form1 at
 * the given connection string with short delays, builds the form after the save so it starts with
 * those settings, and shows it. The test then feeds sales through StandIns and watches both the
 * ReceiptHeader table and the form's lbLog list. StoredHeaders counts the stored headers for one
 * serial with a parameterised query.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using BrivoRia.DB.EF;
using BrivoRia.DB.Repositories;
using RegistrySettings;
using Selvaren.Service.Common;
using Xunit;

namespace BrivoRia.Tests
{
    public class ProgramInvoiceTests
    {
        internal static Form1 StartProgram(string connectionString, out ListBox log)
        {
            SettingsStore.LoadSettings();
            SettingsStore.IsDirectConnectionString = true;
            SettingsStore.DirectConnectionString = connectionString;
            SettingsStore.ReadingInvoiceDelay = 5;
            SettingsStore.DelayBetweenCommands = 100;
            Assert.True(SettingsStore.SaveSettings());
            var form = new Form1();
            // Find searches nested controls, and Single throws unless exactly one control is named
            // lbLog.
            log = (ListBox)form.Controls.Find("lbLog", true).Single();
            form.Show();
            return form;
        }

        static int StoredHeaders(string connectionString, int serial)
        {
            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand("SELECT COUNT(*) FROM ReceiptHeader WHERE Serial_no = @serial", connection))
            {
                command.Parameters.AddWithValue("@serial", serial);
                connection.Open();
                return (int)command.ExecuteScalar();
            }
        }

        [Fact]
        public void Program_StoresEachInvoiceOnceAndReadsAFailedOneAgain()
        {
            string cs = DatabaseTests.NewDatabase();
            Assert.True(new WorkstationNodeRepository().Add(new WorkstationNode { Id = 1, IPAddress = "127.0.0.1", Port = 8899 }));
            int first = StandIns.NewSerial(), second = StandIns.NewSerial();
            // One sale is written as fields separated by ';', with its items separated by '|' and
            // each item's fields by commas.
            StandIns.AddSale(first + ";3;ali;1405/9/22,10:30;shop;2;1;12,tea,2500,1500,W,0,9,33|13,bread,400,3,Q");
            var form = StartProgram(cs, out ListBox log);
            try
            {
                Assert.True(StandIns.WaitFor(() => StoredHeaders(cs, first) == 1, 60));
                // The log is expected to show the receipt number and the serial joined by a dash,
                // for example 3- followed by the serial.
                Assert.True(StandIns.WaitFor(() => log.Items.Cast<string>().Any(l => l.Contains("3-" + first))));

                // The same serial again is skipped.
                StandIns.AddSale(first + ";3;ali;1405/9/22,10:31;shop;2;1;12,tea,2500,10,W");
                Assert.True(StandIns.WaitFor(() => StandIns.ScaleLog().Split('\n').Count(l => l.Contains("invoice " + first)) == 2));

                // A store that fails leaves the invoice with the scale, which sends it again.
                DataAccess.ConnectionString = cs.Replace("Initial Catalog=", "Initial Catalog=Missing");
                StandIns.AddSale(second + ";4;ali;1405/9/22,10:40;shop;2;1;13,bread,400,2,Q");
                Assert.True(StandIns.WaitFor(() => log.Items.Cast<string>().Any(l => l.Contains("ReceiptHeader"))));
                DataAccess.ConnectionString = cs;
                Assert.True(StandIns.WaitFor(() => StoredHeaders(cs, second) == 1));
                Assert.Equal(1, StoredHeaders(cs, first));
                Assert.Contains("invoice " + second + " (again)", StandIns.ScaleLog());
            }
            finally
            {
                // Runs even when an assertion fails, so the form's threads do not outlive the
                // test.
                ProgramStartTests.StopProgram(form);
            }
        }
    }
}
