/*
 * Keeps connection and timing settings in static fields backed by a registry key under the current
 * user, and caches an imported product list there as serialized XML. LoadSettings and SaveSettings
 * move every field between the registry and memory and then rebuild Global.ConnectionString.
 * Changes made through the property setters therefore reach that string only after one of those
 * two methods runs. The config path is kept in memory only.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using Selvaren.Model;
using System.Windows.Forms;
using BrivoRia.DB.Classes;
using Global = BrivoRia.DB.Classes.Global;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ProductImport;
using ResourceStrings;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;

namespace RegistrySettings
{
    static class SettingsStore
    {
        static RegistryKey Key { get; set; }
        static int readingInvoiceDelay;
        public static int ReadingInvoiceDelay
        {
            get { return readingInvoiceDelay; }
            set { readingInvoiceDelay = value; }
        }
        static string password;
        public static string Password
        {
            get { return password; }
            set { password = value; }
        }
        static string databaseServer;
        public static string DatabaseServer
        {
            get { return databaseServer; }
            set { databaseServer = value; }
        }
        static string databaseName;
        public static string DatabaseName
        {
            get { return databaseName; }
            set { databaseName = value; }
        }
        static string configPath;
        static string userId;
        public static string UserId
        {
            get { return userId; }
            set { userId = value; }
        }
        static bool isDirectConnectionString;
        public static bool IsDirectConnectionString
        {
            get { return isDirectConnectionString; }
            set { isDirectConnectionString = value; }
        }
        static string directConnectionString;
        public static string DirectConnectionString
        {
            get { return directConnectionString; }
            set { directConnectionString = value; }
        }
        static int delayBetweenCommands;
        public static int DelayBetweenCommands
        {
            get { return delayBetweenCommands; }
            set { delayBetweenCommands = value; }
        }
        static SettingsStore()
        {
            // Opens the subkey, creating it if it is missing, as a writable handle, so every later
            // SetValue and DeleteValue goes through this one key.
            Key = (Registry.CurrentUser.CreateSubKey(StringTable.Get(577937823 ^ 577944905)));
        }
        internal static void SaveProductCache(List<netPLU> products)
        {
            // An empty list removes the stored value instead of writing an empty XML array; the
            // false argument means a missing value is not an error. A null list throws here.
            if (products.Count == 0)
            {
                Key.DeleteValue(StringTable.Get(1292368831 ^ 1292363453), false);
                return;
            }
            var serializer = new XmlSerializer(typeof(List<netPLU>));
            using (var stream = new System.IO.MemoryStream())
            {
                serializer.Serialize(stream, products);
                // The whole XML document is stored as one REG_BINARY value.
                Key.SetValue(StringTable.Get(764934122 ^ -1956250950 << 2), stream.ToArray(), RegistryValueKind.Binary);
            }
        }
        internal static List<netPLU> LoadProductCache()
        {
            var serializer = new XmlSerializer(typeof(List<netPLU>));
            using (var stream = new System.IO.MemoryStream())
            {
                var data = Key.GetValue(StringTable.Get(unchecked(-1782378195 - 15324535) ^ -1797708108), null) as byte[];
                // No stored value means no cache, which is reported as null.
                if (data == null)
                {
                    return null;
                }
                stream.Write(data, 0, data.Length);
                // Rewinds after the bytes are copied in; without this the reader would start at
                // the end and find no document.
                stream.Position = 0;
                // These reader settings refuse DTDs and resolve no external resources.
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                try
                {
                    using (var reader = XmlReader.Create(stream, settings))
                    {
                        return serializer.Deserialize(reader) as List<netPLU>;
                    }
                }
                catch (InvalidOperationException)
                {
                    // Bytes that do not deserialize as a List<netPLU> come back as null, the same
                    // as a missing cache.
                    return null;
                }
                catch (XmlException)
                {
                    return null;
                }
            }
        }
        public static bool LoadSettings()
        {
            try
            {
                // Missing values fall back to defaults: empty login, false for the direct-string
                // flag, 10 for the invoice delay and 300 for the command delay.
                // The password is kept encrypted for the current user (DPAPI); a value saved as
                // plain text before reads as it is.
                object storedPassword = Key.GetValue(StringTable.Get(892445928 << 1 ^ 1784896026), "");
                // Unprotect throws if the data was protected by a different Windows user, which
                // sends control to the catch and returns false.
                Password = storedPassword is byte[] protectedPassword ? Encoding.UTF8.GetString(ProtectedData.Unprotect(protectedPassword, null, DataProtectionScope.CurrentUser)) : storedPassword.ToString();
                // The default server and database names come from resource strings.
                DatabaseServer = Key.GetValue(StringTable.Get(1224566974 >> 3 ^ 153071619), StringTable.Get(~880713327 ^ -880706396)).ToString();
                DatabaseName = Key.GetValue(StringTable.Get(-1512734905 ^ -1512742275), StringTable.Get(-1764056263 ^ -1764049297)).ToString();
                UserId = Key.GetValue(StringTable.Get(320259462 ^ 320264434), "").ToString();
                // SetValue stores a bool as the text True or False, and Convert.ToBoolean parses
                // that back; any other text throws and makes LoadSettings return false.
                IsDirectConnectionString = Convert.ToBoolean(Key.GetValue(StringTable.Get(20066927 ^ 20066283), false));
                DirectConnectionString = Key.GetValue(StringTable.Get(unchecked(-1614593158 - -1202860302) ^ -411735760), "").ToString();
                ReadingInvoiceDelay = Convert.ToInt32(Key.GetValue(StringTable.Get(779031109 ^ 779030445), 10));
                DelayBetweenCommands = Convert.ToInt32(Key.GetValue(StringTable.Get(1745862608 ^ 1745854914), 300));
                // Runs only when every read succeeded. After an exception, the fields already
                // assigned keep their new values but the connection string stays as it was.
                UpdateConnectionString();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        static void UpdateConnectionString()
        {
            // The direct string is used verbatim, and server, database and login are ignored.
            if (IsDirectConnectionString)
            {
                Global.ConnectionString = DirectConnectionString;
            }
            else
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder()
                {
                    DataSource = DatabaseServer,
                    InitialCatalog = DatabaseName,
                };
                // A blank or whitespace password switches to Windows authentication and UserId is
                // not used. For example, server srv, database db and no password give Data
                // Source=srv;Initial Catalog=db;Integrated Security=True.
                if (string.IsNullOrWhiteSpace(Password))
                {
                    builder.IntegratedSecurity = true;
                }
                else
                {
                    builder.UserID = UserId;
                    builder.Password = Password;
                }
                Global.ConnectionString = builder.ToString();
            }
        }
        public static bool SaveSettings()
        {
            // A null Password makes GetBytes throw before anything is written, so the method
            // returns false.
            try
            {
                // The password is written encrypted for the current user (DPAPI).
                Key.SetValue(StringTable.Get(1121469640 ^ 1121474306), ProtectedData.Protect(Encoding.UTF8.GetBytes(Password), null, DataProtectionScope.CurrentUser), RegistryValueKind.Binary);
                Key.SetValue(StringTable.Get(-1515457098 >> 3 ^ -189439070), DatabaseServer);
                Key.SetValue(StringTable.Get(-247513539 ^ -247520505), DatabaseName);
                Key.SetValue(StringTable.Get(346774632 ^ -1514651958 + 1861419602), UserId);
                Key.SetValue(StringTable.Get(-1978229395 ^ -1369392075 ^ 611728604), IsDirectConnectionString);
                Key.SetValue(StringTable.Get(-1122182714 ^ -1122188162), DirectConnectionString);
                // The two delays are ints, so they are stored as REG_DWORD and read back with
                // Convert.ToInt32.
                Key.SetValue(StringTable.Get(~-1375389785 ^ 1375393200), ReadingInvoiceDelay);
                Key.SetValue(StringTable.Get(-1609897136 ^ -1609894590), DelayBetweenCommands);
                UpdateConnectionString();
                return true;
            }
            catch (Exception)
            {
                // Values written before the failure stay in the registry, and the connection
                // string is not rebuilt.
                return false;
            }
        }
        public static string GetConfigPath()
        {
            // Null until SetConfigPath is called; this class never writes the path to the
            // registry.
            return configPath;
        }
        public static void SetConfigPath(string path)
        {
            configPath = path;
        }
    }
}
