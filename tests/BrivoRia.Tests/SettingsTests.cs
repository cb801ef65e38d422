/*
 * These tests drive the settings, scale list and scale info forms by finding their controls by
 * name, setting text and clicking buttons. They then check what was saved through SettingsStore,
 * the registry and the database. LibraryCallTests.AnswerMessageBoxes captures the texts of the
 * message boxes a click shows. The settings tests save over the current user's stored settings and
 * autorun value, and the scale list test starts from a new database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using BrivoRia.DB.Classes;
using BrivoRia.Forms;
using Microsoft.Win32;
using RegistrySettings;
using Selvaren.CMP;
using Selvaren.Model;
using Selvaren.Service.Common;
using Xunit;

namespace BrivoRia.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The per-user autostart key; saving with autorun ticked writes the "BrileVio" value under
        /// it.
        /// </summary>
        const string RunKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// Searches every nested control, and Single fails the test if the name matches no control
        /// or more than one.
        /// </summary>
        static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        static frmSettings OpenSettings()
        {
            // Windows always has the Run key; start.sh makes it in Mono's registry.
            Registry.CurrentUser.CreateSubKey(RunKey).Close();
            var form = new frmSettings();
            // Shown, so the form's load handling fills the fields before the test reads them.
            form.Show();
            return form;
        }

        [Fact]
        public void SettingsDialog_SavesWhatTheNextLoadAndTheProgramUse()
        {
            // Saves a state without a direct connection string, so the form opens with separate
            // server and database fields.
            SettingsStore.LoadSettings();
            SettingsStore.IsDirectConnectionString = false;
            SettingsStore.SaveSettings();
            using (var form = OpenSettings())
            {
                Find<CheckBox>(form, "chkIsConnectionString").Checked = false;
                Find<TextBox>(form, "txtDBServer").Text = "127.0.0.1,1433";
                Find<TextBox>(form, "txtDBName").Text = "Settings";
                Find<TextBox>(form, "txtDBUsername").Text = "brivo";
                Find<TextBox>(form, "txtDBPassword").Text = "brivo";
                Find<TextBox>(form, "txtReadingDelay").Text = "7";
                Find<TextBox>(form, "txtCommandDelay").Text = "250";
                Find<CheckBox>(form, "chkAutorun").Checked = true;

                // The SQL Server on port 1433 accepts the test connection; port 1 gives a failure
                // message starting "Não foi possível".
                var boxes = LibraryCallTests.AnswerMessageBoxes(() => Find<Button>(form, "btnTestConnection").PerformClick());
                Assert.Equal(new[] { "A ligação com o SQL foi efectuada com sucesso" }, boxes);
                Find<TextBox>(form, "txtDBServer").Text = "127.0.0.1,1";
                boxes = LibraryCallTests.AnswerMessageBoxes(() => Find<Button>(form, "btnTestConnection").PerformClick());
                Assert.StartsWith("Não foi possível", boxes.Single());
                Find<TextBox>(form, "txtDBServer").Text = "127.0.0.1,1433";

                // A successful save closes the dialog with DialogResult.OK.
                Find<Button>(form, "btnSaveSettings").PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
            // Clears the server and database name so that LoadSettings has to restore them from
            // storage.
            SettingsStore.DatabaseServer = SettingsStore.DatabaseName = null;
            Assert.True(SettingsStore.LoadSettings());
            Assert.Equal("127.0.0.1,1433", SettingsStore.DatabaseServer);
            Assert.Equal(7, SettingsStore.ReadingInvoiceDelay);
            Assert.Equal(250, SettingsStore.DelayBetweenCommands);
            // Without a direct string, the connection string is built from the four fields and has
            // no Persist Security Info part.
            Assert.Equal("Data Source=127.0.0.1,1433;Initial Catalog=Settings;User ID=brivo;Password=brivo", BrivoRia.DB.Classes.Global.ConnectionString);
            // The registry holds the password encrypted, not as text.
            using (var key = Registry.CurrentUser.OpenSubKey(ResourceStrings.StringTable.Get(577937823 ^ 577944905)))
                Assert.IsType<byte[]>(key.GetValue(ResourceStrings.StringTable.Get(1121469640 ^ 1121474306)));
            // GetValue's "" default covers a missing value, so this only passes if autorun wrote a
            // value.
            Assert.NotEmpty(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("BrileVio", "").ToString());

            using (var form = OpenSettings())
            {
                Assert.Equal("Settings", Find<TextBox>(form, "txtDBName").Text);
                Assert.True(Find<CheckBox>(form, "chkAutorun").Checked);
                Find<CheckBox>(form, "chkAutorun").Checked = false;
                Find<Button>(form, "btnSaveSettings").PerformClick();
            }
            // Unticking autorun leaves the value missing or empty.
            Assert.Equal("", Registry.CurrentUser.OpenSubKey(RunKey).GetValue("BrileVio", "").ToString());

            // Ticked, the fields become the connection string that is saved, with the real password.
            using (var form = OpenSettings())
            {
                Find<CheckBox>(form, "chkIsConnectionString").Checked = true;
                Find<Button>(form, "btnSaveSettings").PerformClick();
            }
            // Saving with the box ticked adds Persist Security Info=True and keeps the password in
            // the stored string.
            Assert.Equal("Data Source=127.0.0.1,1433;Initial Catalog=Settings;Persist Security Info=True;User ID=brivo;Password=brivo", BrivoRia.DB.Classes.Global.ConnectionString);
        }

        [Fact]
        public void SettingsDialog_SaveNeedsServerNameAndADelayFromFiveToSixty()
        {
            using (var form = OpenSettings())
            {
                var save = Find<Button>(form, "btnSaveSettings");
                var delay = Find<TextBox>(form, "txtReadingDelay");
                Find<CheckBox>(form, "chkIsConnectionString").Checked = false;
                Find<TextBox>(form, "txtDBServer").Text = "s";
                Find<TextBox>(form, "txtDBName").Text = "d";
                // Reading delays 5 and 60 are allowed and 4, 61 and non-numbers are not; the last
                // value, 10, makes the form valid again before the next checks.
                foreach (var (text, enabled) in new[] { ("5", true), ("60", true), ("4", false), ("61", false), ("x", false), ("10", true) })
                {
                    delay.Text = text;
                    Assert.Equal(enabled, save.Enabled);
                }
                // An empty command delay or an empty database name also disables Save.
                Find<TextBox>(form, "txtCommandDelay").Text = "";
                Assert.False(save.Enabled);
                Find<TextBox>(form, "txtCommandDelay").Text = "300";
                Find<TextBox>(form, "txtDBName").Text = "";
                Assert.False(save.Enabled);

                Find<CheckBox>(form, "chkIsConnectionString").Checked = true;
                var direct = Find<TextBox>(form, "txtConnectionString");
                // A direct connection string of only spaces counts as empty.
                direct.Text = "  ";
                Assert.False(save.Enabled);
                direct.Text = "Data Source=x";
                Assert.True(save.Enabled);
            }
        }

        [Fact]
        public void ProductCache_KeepsAListAndGivesNullWithoutOne()
        {
            // Saving an empty list makes the next load return null, not an empty list.
            SettingsStore.SaveProductCache(new List<netPLU>());
            Assert.Null(SettingsStore.LoadProductCache());
            SettingsStore.SaveProductCache(new List<netPLU> { new netPLU { memory = 3, name = "tea", barcode = "1", price = 500 } });
            var cached = SettingsStore.LoadProductCache();
            Assert.Equal(3, cached.Single().memory);
            Assert.Equal("tea", cached.Single().name);
        }

        [Fact]
        public void ScaleList_ListsAddsAndDeletesNodes()
        {
            // Starts from a new database, so node 1 is the only row in the list.
            DatabaseTests.NewDatabase();
            Assert.True(DataAccess.AddWorkstation(1, "127.0.0.1", 8899));
            using (var list = new frmScaleList())
            {
                list.Show();
                // Each row shows id, IP and port as the item text and its subitems.
                Assert.Equal(new[] { "1 127.0.0.1 8899" }, list.lvScales.Items.Cast<ListViewItem>().Select(i => string.Join(" ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));

                using (var info = new frmScaleInfo())
                {
                    info.Show();
                    var ok = Find<Button>(info, "btnOk");
                    // A three-part IP, or port 10 where 8899 works, keeps OK disabled.
                    Find<TextBoxIP>(info, "txtIp").Text = "127.0.0";
                    Find<NumberTextBox>(info, "txtPort").Text = "8899";
                    Assert.False(ok.Enabled);
                    Find<TextBoxIP>(info, "txtIp").Text = "127.0.0.2";
                    Assert.True(ok.Enabled);
                    Find<NumberTextBox>(info, "txtPort").Text = "10";
                    Assert.False(ok.Enabled);
                    Find<NumberTextBox>(info, "txtPort").Text = "8899";

                    // An empty id gives one message box and no save.
                    Find<NumberTextBox>(info, "txtId").Text = "";
                    Assert.Single(LibraryCallTests.AnswerMessageBoxes(() => ok.PerformClick()));
                    Find<NumberTextBox>(info, "txtId").Text = "1";
                    // Id 1 already exists, so the database's primary key error is shown.
                    Assert.Contains("PRIMARY KEY", LibraryCallTests.AnswerMessageBoxes(() => ok.PerformClick()).Single());
                    Find<NumberTextBox>(info, "txtId").Text = "2";
                    ok.PerformClick();
                    Assert.Equal(DialogResult.OK, info.DialogResult);
                }
                list.LoadScales();
                Assert.Equal(2, list.lvScales.Items.Count);
                // Deleting the first row, id 1, leaves only id 2.
                list.lvScales.Items[0].Selected = true;
                Find<Button>(list, "btnDelete").PerformClick();
                Assert.Equal(new[] { "2" }, list.lvScales.Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }
    }
}
