using System;
using System.Data.Common;
using System.Text;

namespace Selvaren.Service.Common
{
    /// <summary>
    /// داده های کلی در سطح برنامه را مشخص می کند
    /// </summary>
    public static class GlobalData
    {
        /// <summary>
        /// نام سرور بانک اطلاعاتی
        /// </summary>
        public static string DataServer { get; set; }
        /// <summary>
        /// نام بانک اطلاعاتی
        /// </summary>
        public static string DatabaseName { get; set; }
        /// <summary>
        /// لیست ایستگاه های کاری را در خود نگهداری می کند
        /// </summary>
        public static string WorkstationStringList { get; set; }
        /// <summary>
        /// ای دی کاربر بانک اطلاعاتی
        /// </summary>
        public static string UserID  { get; set; }
        /// <summary>
        /// پسورد بانک اطلاعاتی
        /// </summary>
        public static string Password { get; set; }

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        private static string _stConnectionString = string.Empty;
        /// <summary>
        /// ConnectionString of the database
        /// </summary>
        public static string ConnectionString
        {
            get { return _stConnectionString; }
            set { _stConnectionString = value; }
        }

        /// <summary>
        /// آدرس پوشه اجرای برنامه را مشخص می کند
        /// </summary>
        public static string DirectoryPath { get; set; }

        /// <summary>
        /// رشته اتصال مستقیم قبلی
        /// </summary>
        public static string DirectConnectionString { get; set; }

        /// <summary>
        /// می فهمد که آیا از اتصال مستقیم استفاده شود
        /// </summary>
        public static bool IsDirectConnectionString { get; set; }

        /// <summary>
        /// A marker and its substitute. UpdateConnectionString replaces every occurrence of the
        /// first with the second.
        /// </summary>
        private const string _stWelnotixReplacement = "pejv@k";
        private const string _stWelnotixPassword = "<password>";

        /// <summary>
        /// ConnectionString را به روز می کند براساس آدرس سرور و نام بانک اطلاعاتی و کاربر و پسورد
        /// </summary>
        public static void UpdateConnectionString()
        {
            // In direct mode the server, database, user and password properties are not used.
            if (IsDirectConnectionString)
            {
                _stConnectionString = DirectConnectionString;
            }
            else
            {
                var builder = new StringBuilder();

                // Same rules as DataAccess.UpdateConnectionString, but the result is kept here and
                // not in DataAccess.ConnectionString.
                DbConnectionStringBuilder.AppendKeyValuePair(builder, "Data Source", DataServer);

                DbConnectionStringBuilder.AppendKeyValuePair(builder, "Initial Catalog", DatabaseName);

                if (!String.IsNullOrEmpty(UserID))
                {
                    DbConnectionStringBuilder.AppendKeyValuePair(builder, "User ID", UserID);
                }

                if (!String.IsNullOrEmpty(Password))
                {
                    DbConnectionStringBuilder.AppendKeyValuePair(builder, "Password", Password);
                    DbConnectionStringBuilder.AppendKeyValuePair(builder, "Persist Security Info", "True");
                }

                // Integrated security is used only when both UserID and Password are empty.
                if (String.IsNullOrEmpty(Password) && String.IsNullOrEmpty(UserID))
                {
                    DbConnectionStringBuilder.AppendKeyValuePair(builder, "Trusted_Connection", "True");
                }

                _stConnectionString = builder.ToString();
            }

            // Runs after both branches, so it also applies to a direct connection string and to a
            // marker typed into Password.
            if (_stConnectionString != null && _stConnectionString.Contains(_stWelnotixReplacement))
            {
                _stConnectionString = _stConnectionString.Replace(_stWelnotixReplacement, _stWelnotixPassword);
            }
        }

        /// <summary>
        /// داده هارا از رجیستری می خواند
        /// </summary>
        public static void GetDataFromRegistry()
        {
        }
    }
}
