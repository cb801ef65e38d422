/*
 * Static SQL Server data access that works from one connection string held in the static
 * ConnectionString property. UpdateConnectionString must run first, because every other method
 * opens its own SqlConnection from that value at call time and closes it through using.
 * ReadWorkstations, AddWorkstation and DeleteWorkstation work on the WorkstationNode table and
 * report database errors in a message box. InsertInvoice writes one receipt header and its lines
 * inside a single transaction and reports SqlException messages through LastError instead.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Selvaren.Model;
using System.Windows.Forms;
using BrivoRia.DB.EF;
using System.Data.Common;
using System.Text;

namespace Selvaren.Service.Common
{
    /// <summary>
    /// دسترسی به پایگاه داده را میسر می سازد
    /// </summary>
    public class DataAccess
    {
        /// <summary>
        /// حافظ بودن دسترسی به پایگاه داده
        /// </summary>
        public static object DataAccessLocker = new object();

        /// <summary>
        /// آخرین خطای داده شده
        /// </summary>
        public static string LastError;

        /// <summary>
        /// ConnectionString of the database
        /// </summary>
        public static string ConnectionString
        {
            // This value is separate from GlobalData.ConnectionString; it is null until
            // UpdateConnectionString runs.
            get;
            // Each query method reads this when it runs, so a new value affects only connections
            // opened afterwards.
            set;
        }

        /// <summary>
        /// تنظیمات پایه گاه داده را به روز رسانی می کند
        /// </summary>
        /// <param name="server"></param>
        /// <param name="databaseName"></param>
        /// <param name="userId"></param>
        /// <param name="password"></param>
        /// <param name="isDirectConnectionString"></param>
        /// <param name="directConnectionString"></param>
        /// <returns></returns>
        public static string UpdateConnectionString(string server, string databaseName, string userId, string password, bool isDirectConnectionString, string directConnectionString)
        {
            // In direct mode the server, database, user and password arguments are ignored and the
            // given string is stored as it is.
            if (isDirectConnectionString)
            {
                ConnectionString = directConnectionString;
            }
            else
            {
                var builder = new StringBuilder();

                // AppendKeyValuePair puts a semicolon before each pair after the first and quotes
                // values that need it. For example, server "srv" and database "Shop" with no user
                // or password give "Data Source=srv;Initial Catalog=Shop;Trusted_Connection=True".
                DbConnectionStringBuilder.AppendKeyValuePair(builder, "Data Source", server);

                DbConnectionStringBuilder.AppendKeyValuePair(builder, "Initial Catalog", databaseName);

                // User and password are checked separately: a user without a password yields a
                // User ID and no password, and neither case adds Trusted_Connection.
                if (!String.IsNullOrEmpty(userId))
                {
                    DbConnectionStringBuilder.AppendKeyValuePair(builder, "User ID", userId);
                }

                if (!String.IsNullOrEmpty(password))
                {
                    DbConnectionStringBuilder.AppendKeyValuePair(builder, "Password", password);
                    DbConnectionStringBuilder.AppendKeyValuePair(builder, "Persist Security Info", "True");
                }

                // Windows authentication is requested only when both the user and the password are
                // null or empty.
                if (String.IsNullOrEmpty(password) && String.IsNullOrEmpty(userId))
                {
                    DbConnectionStringBuilder.AppendKeyValuePair(builder, "Trusted_Connection", "True");
                }

                ConnectionString = builder.ToString();
            }

            // Returns the stored value, so the caller gets the same string the query methods will
            // use.
            return ConnectionString;
        }

        /// <summary>
        /// لیست ایستگاه ها را می خواند
        /// </summary>
        /// <returns>لیست ایستگا هباز می گرداند</returns>
        public static List<Tuple<int, string, int>> ReadWorkstations()
        {
            // The list is created outside the try, so a failure returns whatever rows were read
            // before it, or an empty list if the connection or query failed.
            List<Tuple<int, string, int>> result = new List<Tuple<int, string, int>>();

            try
            {
                using (var connection = new SqlConnection(ConnectionString))
                {
                    // SELECT * is read by column position, so the table's first three columns must
                    // be an int id, a string IP address and an int port, in that order.
                    SqlCommand command = new SqlCommand("SELECT * FROM [dbo].[WorkstationNode]", connection);

                    connection.Open();

                    var reader = command.ExecuteReader();

                    while (reader.Read())
                    {
                        // GetInt32 and GetString throw on NULL or on a mismatched type, and the
                        // catch below ends the read there.
                        int id = reader.GetInt32(0);
                        string ipAddress = reader.GetString(1);
                        int port = reader.GetInt32(2);
                        // The tuple holds Item1 as the id, Item2 as the IP address and Item3 as
                        // the port.
                        result.Add(new Tuple<int, string, int>(id, ipAddress, port));
                    }
                }
            }
            catch (Exception ex)
            {
                // The message box blocks the calling thread until it is dismissed, then the
                // partial or empty list is returned.
                MessageBox.Show("Database Error: " + ex.Message);
            }

            return result;
        }

        /// <summary>
        /// یک ایستگاه به بانک اضافه می کند
        /// </summary>
        /// <param name="id">شناسه ایستگاه</param>
        /// <param name="ip">آدرس</param>
        /// <param name="port">درگاه</param>
        /// <returns>باز می گرداند</returns>
        public static bool AddWorkstation(int id, string ip, int port)
        {
            try
            {
                using (var connection = new SqlConnection(ConnectionString))
                {
                    SqlCommand command = new SqlCommand("INSERT INTO [dbo].[WorkstationNode] ([Id] ,[IPAddress] ,[Port])  VALUES (@id ,@ipAddress, @port)", connection);

                    command.Parameters.AddWithValue("id", id);
                    command.Parameters.AddWithValue("ipAddress", ip);
                    command.Parameters.AddWithValue("port", port);

                    connection.Open();

                    // True only when exactly one row is inserted; a key violation raises
                    // SqlException and ends in the message box and false.
                    return command.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Database Error: " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// یک ایستگاه را با شناسه داده شده حذف می کند
        /// </summary>
        /// <param name="id">شناسه ایستگاه</param>
        /// <returns></returns>
        public static bool DeleteWorkstation(int id)
        {
            try
            {
                using (var connection = new SqlConnection(ConnectionString))
                {
                    SqlCommand command = new SqlCommand("DELETE [dbo].[WorkstationNode] WHERE [Id] = @id", connection);

                    command.Parameters.AddWithValue("id", id);

                    connection.Open();

                    // True only when exactly one row is removed; an unknown id deletes nothing and
                    // returns false without any message.
                    return command.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Database Error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// یک فاکتور را به پایگاه داده اضافه می کند
        /// </summary>
        /// <param name="ip">آدرس ایستگاه فروش</param>
        /// <param name="header">سرآیند فاکتور را به  پایگاه داده اضاف می کند</param>
        /// <param name="details">جزئیات فاکتور را به پایگاه داده اضافه می کند</param>
        /// <returns>در صورت موفقیت باز می گرداند</returns>
        public static bool InsertInvoice(string ip, netReceiptHeader header, IList<netReceiptDetail> details)
        {
            try
            {
                using (var connection = new SqlConnection(ConnectionString))
                {
                    // One batch runs the insert and then SCOPE_IDENTITY, so ExecuteScalar returns
                    // the identity value generated by this insert rather than one from another
                    // session.
                    var headerCommand = new SqlCommand(@"INSERT INTO [dbo].[ReceiptHeader] 
                                ([Workstation_ip] 
                                ,[Serial_no] 
                                ,[Receipt_no] 
                                ,[Receipt_time] 
                                ,[Gorfeh_name] 
                                ,[Workstation_number] 
                                ,[User_name] 
                                ,[Invoice_type] 
                                ,[Discount_supercharge] 
                                ,[Total_amounts] 
                                ,[Total_weights] 
                                ,[Total_items] 
                                ,[Total_tax] 
                                ,[Tax] 
                                ,[Total_item_from_plu])
                            VALUES
                                (@workstation_ip 
                                ,@serial_no 
                                ,@receipt_no
                                ,@receipt_time
                                ,@gorfeh_name
                                ,@workstation_number
                                ,@user_name
                                ,@invoice_type
                                ,@discount_supercharge
                                ,@total_amounts
                                ,@total_weights
                                ,@total_items
                                ,@total_tax
                                ,@tax
                                ,@total_item_from_plu);

                       SELECT SCOPE_IDENTITY();", connection);

                    // Header parameter types are inferred from the values of the header
                    // properties.
                    headerCommand.Parameters.AddWithValue("@workstation_ip", ip);
                    headerCommand.Parameters.AddWithValue("@serial_no", header.Serial_no);
                    headerCommand.Parameters.AddWithValue("@receipt_no", header.Receipt_no);
                    headerCommand.Parameters.AddWithValue("@receipt_time", header.Receipt_time);
                    headerCommand.Parameters.AddWithValue("@gorfeh_name", header.Gorfeh_name);
                    headerCommand.Parameters.AddWithValue("@workstation_number", header.Workstation_number);
                    headerCommand.Parameters.AddWithValue("@user_name", header.User_name);
                    headerCommand.Parameters.AddWithValue("@invoice_type", header.Invoice_type);
                    headerCommand.Parameters.AddWithValue("@discount_supercharge", header.Discount_supercharge);
                    headerCommand.Parameters.AddWithValue("@total_amounts", header.Total_amounts);
                    headerCommand.Parameters.AddWithValue("@total_weights", header.Total_weights);
                    headerCommand.Parameters.AddWithValue("@total_items", header.Total_items);
                    headerCommand.Parameters.AddWithValue("@total_tax", header.Total_tax);
                    headerCommand.Parameters.AddWithValue("@tax", header.Tax);
                    headerCommand.Parameters.AddWithValue("@total_item_from_plu", header.Total_item_from_plu);

                    var detailCommand = new SqlCommand(@"INSERT INTO [dbo].[ReceiptDetail] 
                            ([HeaderRowID]
                            ,[Item_no]
                            ,[Product_id]
                            ,[Name]
                            ,[Price]
                            ,[Discount]
                            ,[Total_discount]
                            ,[Plu_tax]
                            ,[Total_detail_tax]
                            ,[Weight_quantity]
                            ,[Unit]
                            ,[Total_price])
                        VALUES
                        (@headerRowID
                        ,@item_no
                        ,@product_id
                        ,@name
                        ,@price
                        ,@discount
                        ,@total_discount
                        ,@plu_tax
                        ,@total_detail_tax
                        ,@weight_quantity
                        ,@unit
                        ,@total_price)", connection);

                    // Detail parameters are declared once with explicit types and reused for every
                    // line; only their values change in the loop below.
                    detailCommand.Parameters.Add("@headerRowID", System.Data.SqlDbType.Int);
                    detailCommand.Parameters.Add("@item_no", System.Data.SqlDbType.Int);
                    detailCommand.Parameters.Add("@product_id", System.Data.SqlDbType.Int);
                    // With a fixed size of 29, a longer Name is cut to 29 characters when it is
                    // sent.
                    detailCommand.Parameters.Add("@name", System.Data.SqlDbType.NVarChar, 29);
                    detailCommand.Parameters.Add("@price", System.Data.SqlDbType.Int);
                    detailCommand.Parameters.Add("@discount", System.Data.SqlDbType.Int);
                    detailCommand.Parameters.Add("@total_discount", System.Data.SqlDbType.Int);
                    detailCommand.Parameters.Add("@plu_tax", System.Data.SqlDbType.Int);
                    detailCommand.Parameters.Add("@total_detail_tax", System.Data.SqlDbType.Int);
                    detailCommand.Parameters.Add("@weight_quantity", System.Data.SqlDbType.Int);
                    detailCommand.Parameters.Add("@unit", System.Data.SqlDbType.Char, 1);
                    detailCommand.Parameters.Add("@total_price", System.Data.SqlDbType.Int);

                    // The connection must be open before BeginTransaction can be called.
                    connection.Open();
                    // Disposed uncommitted, the transaction takes back the header and every line.
                    using var transaction = connection.BeginTransaction();
                    // SqlClient refuses to run a command on a connection with a pending local
                    // transaction unless that command's Transaction is set, so both commands get
                    // it before either executes.
                    headerCommand.Transaction = detailCommand.Transaction = transaction;

                    var headerResult = headerCommand.ExecuteScalar();
                    // Without an identity value no line can be linked to a header, so the method
                    // returns false before writing any line.
                    if (headerResult == null || headerResult == DBNull.Value)
                    {
                        return false;
                    }

                    // SCOPE_IDENTITY returns a numeric value, which arrives as a decimal;
                    // Convert.ToInt32 turns 42m into 42.
                    int headerRowId = Convert.ToInt32(headerResult);

                    // Line numbers are assigned here in list order: three details are stored as
                    // items 1, 2 and 3, whatever numbering they carried.
                    int itemNo = 1;

                    // The inserts share one transaction. If a line fails, nothing stays stored
                    // and false is returned. An empty details list stores only the header and
                    // returns true.
                    foreach (var detail in details)
                    {
                        // Every line repeats the same header row id, linking it to the header
                        // inserted above.
                        detailCommand.Parameters["@headerRowID"].Value = headerRowId;
                        detailCommand.Parameters["@item_no"].Value = itemNo++;
                        detailCommand.Parameters["@product_id"].Value = detail.Product_id;
                        detailCommand.Parameters["@name"].Value = detail.Name;
                        detailCommand.Parameters["@price"].Value = detail.Price;
                        detailCommand.Parameters["@discount"].Value = detail.Discount;
                        detailCommand.Parameters["@total_discount"].Value = detail.Total_discount;
                        detailCommand.Parameters["@plu_tax"].Value = detail.PluTax;
                        detailCommand.Parameters["@total_detail_tax"].Value = detail.Total_detail_tax;
                        detailCommand.Parameters["@weight_quantity"].Value = detail.Weight_quantity;
                        // The explicit char cast stores Unit as a single character; if Unit holds
                        // a number, its value becomes that character code, so 75 is stored as "K".
                        detailCommand.Parameters["@unit"].Value = (char)detail.Unit;
                        detailCommand.Parameters["@total_price"].Value = detail.Total_price;

                        // The insert returns no result set, so ExecuteScalar yields null here; its
                        // value and the affected row count are not checked.
                        detailCommand.ExecuteScalar();
                    }

                    // Commit runs only after every line has been inserted, making the header and
                    // all lines visible together.
                    transaction.Commit();
                    connection.Close();

                    return true;
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught here; other exceptions, such as a null details list
                // or a failed identity conversion, reach the caller.
                LastError = "Database Error: " + ex.Message;
                // LastError is written only on failure and never cleared, so after a later success
                // it still holds the previous error message.
                return false;
            }
        }
    }
}
