/*
 * Holds a receipt's header totals and converts between a newline-separated record and a CSV row.
 * Parse splits the record and turns its Persian calendar date text into a DateTime through
 * ParsePersianDate. It then passes the fields to one of the two Create overloads, chosen by
 * whether an RFID part is present. Create fills the caller's existing object rather than making a
 * new one. GetWithComma writes the stored integers unscaled and the time back as a Persian date
 * and HH:mm, in the column order of GetHeaderComma.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Selvaren.Model
{
    public class netReceiptHeader
    {
        private string userName;
        private int serialNo;
        private int receiptNo;
        private DateTime receiptTime;
        private string gorfehName;
        private int workstationNumber;
        private byte invoiceType;
        private int discountSupercharge;
        private int totalAmounts;
        private int totalWeights;
        private int totalItems;
        private int totalTax;
        private byte tax;
        private byte totalItemFromPlu;
        private string rfid;

        /// <summary>
        /// Cashier User name.
        /// </summary>
        public string User_name
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Row Count.
        /// </summary>
        public int Serial_no
        {
            get { return serialNo; }
            set { serialNo = value; }
        }

        /// <summary>
        /// Receipt No from one.
        /// </summary>
        public int Receipt_no
        {
            get { return receiptNo; }
            set { receiptNo = value; }
        }

        /// <summary>
        /// Receipt Time.
        /// </summary>
        public DateTime Receipt_time
        {
            get { return receiptTime; }
            set { receiptTime = value; }
        }

        public string Gorfeh_name
        {
            get { return gorfehName; }
            set { gorfehName = value; }
        }

        /// <summary>
        /// Workstation No
        /// </summary>
        public int Workstation_number
        {
            get { return workstationNumber; }
            set { workstationNumber = value; }
        }

        /// <summary>
        /// [M | A | X | Z] DEFAULT='A'; M=Manual, A=Automatic,X=Cancel Receipt, Z=Zero Receipt
        /// </summary>
        public byte Invoice_type
        {
            // Holds a digit value, not a letter: Create stores invoiceType[0] minus '0', so the
            // text 1 becomes 1, and GetWithComma reduces any non-zero value to 1.
            get { return invoiceType; }
            set { invoiceType = value; }
        }

        /// <summary>
        /// Discount/Supercharge (10^-6)
        /// </summary>
        public int Discount_supercharge
        {
            get { return discountSupercharge; }
            set { discountSupercharge = value; }
        }

        /// <summary>
        /// Total Amount (10^-2)
        /// </summary>
        public int Total_amounts
        {
            get { return totalAmounts; }
            set { totalAmounts = value; }
        }

        /// <summary>
        /// Total Weight (10^-3)
        /// </summary>
        public int Total_weights
        {
            get { return totalWeights; }
            set { totalWeights = value; }
        }

        /// <summary>
        /// Total items
        /// </summary>
        public int Total_items
        {
            get { return totalItems; }
            set { totalItems = value; }
        }

        /// <summary>
        /// Total Tax (10^-2)
        /// </summary>
        public int Total_tax
        {
            get { return totalTax; }
            set { totalTax = value; }
        }

        /// <summary>
        /// Tax %
        /// </summary>
        public byte Tax
        {
            get { return tax; }
            set { tax = value; }
        }
        /// <summary>
        /// Total item from plu
        /// </summary>
        public byte Total_item_from_plu
        {
            get { return totalItemFromPlu; }
            set { totalItemFromPlu = value; }
        }

        public string RFID
        {
            get => rfid;
            set => rfid = value;
        }

        /// <summary>
        /// Assigns every property of the given header from text. Each Convert call throws on text
        /// that isn't a number in its type's range, leaving the properties set before it changed.
        /// Workstation_number passes through Int16, so it is limited to -32768..32767, and Tax and
        /// Total_item_from_plu to 0..255.
        /// </summary>
        public static void Create(ref netReceiptHeader header, string user, string serial_no, string receipt_no, DateTime dateTime, string workstation_name, string workstation_number, string discount_supercharge, string total_amounts, string total_weight, string total_items, string total_tax, string tax, string total_item_from_plu, string invoiceType, string rfid)
        {
            header.User_name = user;
            header.Serial_no = Convert.ToInt32(serial_no);
            header.Receipt_no = Convert.ToInt32(receipt_no);
            header.Receipt_time = dateTime;
            header.Gorfeh_name = workstation_name;
            header.Workstation_number = Convert.ToInt16(workstation_number);
            header.Discount_supercharge = Convert.ToInt32(discount_supercharge);
            header.Total_amounts = Convert.ToInt32(total_amounts);
            header.Total_weights = Convert.ToInt32(total_weight);
            header.Total_items = Convert.ToInt32(total_items);
            header.Total_tax = Convert.ToInt32(total_tax);
            header.Tax = Convert.ToByte(tax);
            header.Total_item_from_plu = Convert.ToByte(total_item_from_plu);
            // A '0' gives 0 and a '1' gives 1; an empty invoiceType throws
            // IndexOutOfRangeException.
            header.Invoice_type = (byte)(invoiceType[0] - '0');
            header.RFID = rfid;
        }

        /// <summary>
        /// Same as the other overload except that RFID is set to an empty string, so GetWithComma
        /// writes an empty rfid column.
        /// </summary>
        public static void Create(ref netReceiptHeader header, string user, string serial_no, string receipt_no, DateTime dateTime, string workstation_name, string workstation_number, string discount_supercharge, string total_amounts, string total_weight, string total_items, string total_tax, string tax, string total_item_from_plu, string invoiceType)
        {
            header.User_name = user;
            header.Serial_no = Convert.ToInt32(serial_no);
            header.Receipt_no = Convert.ToInt32(receipt_no);
            header.Receipt_time = dateTime;
            header.Gorfeh_name = workstation_name;
            header.Workstation_number = Convert.ToInt16(workstation_number);
            header.Discount_supercharge = Convert.ToInt32(discount_supercharge);
            header.Total_amounts = Convert.ToInt32(total_amounts);
            header.Total_weights = Convert.ToInt32(total_weight);
            header.Total_items = Convert.ToInt32(total_items);
            header.Total_tax = Convert.ToInt32(total_tax);
            header.Tax = Convert.ToByte(tax);
            header.Total_item_from_plu = Convert.ToByte(total_item_from_plu);
            header.Invoice_type = (byte)(invoiceType[0] - '0');
            header.RFID = "";
        }
        /// <summary>
        /// Add Comma "," to all fields.
        /// </summary>
        public string GetWithComma()
        {
            // PersianCalendar converts the stored DateTime back to year, month and day for the
            // date column.
            var persianCalendar = new PersianCalendar();
            StringBuilder sb = new StringBuilder();
            sb.Append(Serial_no.ToString());
            sb.Append(",");
            sb.Append(Receipt_no.ToString());
            sb.Append(",");
            // Amounts, discount, weights and tax are written as the raw scaled integers, not
            // divided into decimals, so a Total_amounts of 12345 prints as 12345.
            sb.Append(Total_amounts.ToString());
            sb.Append(",");
            sb.Append(Discount_supercharge.ToString());
            sb.Append(",");
            sb.Append(Total_weights.ToString());
            sb.Append(",");
            sb.Append(Total_items.ToString());
            sb.Append(",");
            sb.Append(Total_item_from_plu.ToString());
            sb.Append(",");
            // Month and day aren't zero-padded. The text has the year/month/day,hour:minute shape
            // that ParsePersianDate splits, with seconds dropped.
            sb.Append($"{persianCalendar.GetYear(Receipt_time)}/{persianCalendar.GetMonth(Receipt_time)}/{persianCalendar.GetDayOfMonth(Receipt_time)},{Receipt_time.ToString("HH:mm")}");
            sb.Append(",");
            sb.Append(Tax.ToString());
            sb.Append(",");
            sb.Append(Total_tax.ToString());
            sb.Append(",");
            // A null RFID appends nothing, leaving the column empty.
            sb.Append(RFID);
            sb.Append(",");
            sb.Append(this.Invoice_type == 0 ? "0" : "1");
            return sb.ToString();
        }

        /// <summary>
        /// Convert receipt saved in standard receipt file   
        /// </summary>
        public static bool Parse(ref netReceiptHeader header, string content, out int lastReceiptNo)
        {
            // Parts are taken by position: part 0 is skipped, parts 1 to 13 feed Create, part 14
            // is the returned last receipt number and part 15 is the invoice type.
            try
            {
                string[] parts = content.Split('\n');
                // Exactly seventeen parts means part 16 holds the RFID. Any other count, including
                // more than seventeen, uses the overload without it, and fewer than sixteen parts
                // throws on indexing and returns false.
                if (parts.Count() == 17)
                    Create(ref header, parts[1], parts[2], parts[3], ParsePersianDate(parts[4]), parts[5], parts[6], parts[7], parts[8], parts[9], parts[10], parts[11], parts[12], parts[13], parts[15], parts[16]);
                else
                    Create(ref header, parts[1], parts[2], parts[3], ParsePersianDate(parts[4]), parts[5], parts[6], parts[7], parts[8], parts[9], parts[10], parts[11], parts[12], parts[13], parts[15]);

                // This is read after Create, so if the number fails to parse, the header is
                // already filled yet Parse returns false.
                lastReceiptNo = Convert.ToInt32(parts[14]);
                return true;
            }
            catch (Exception)
            {

                // Any exception, including a null header or an invalid date, is reported as false
                // with lastReceiptNo set to -1.
                lastReceiptNo = -1;
                return false;
            }
        }

        /// <summary>
        /// Splits on slash, colon and comma, so year/month/day,hour:minute gives five numbers, with
        /// seconds set to zero. Fewer parts throw on indexing, and a month or day outside the
        /// Persian calendar makes ToDateTime throw.
        /// </summary>
        private static DateTime ParsePersianDate(string date)
        {
            var res = date.Split('/', ':', ',');

            var persianCalendar = new PersianCalendar();
            var year = Convert.ToInt16(res[0]);
            var month = Convert.ToInt16(res[1]);
            var day = Convert.ToInt16(res[2]);
            var hour = Convert.ToInt16(res[3]);
            var minute = Convert.ToInt16(res[4]);
            return persianCalendar.ToDateTime(year, month, day, hour, minute, 0, 0);
        }

        public static string GetHeaderComma()
        {
            // Thirteen names for GetWithComma's thirteen values: its date part is two of them,
            // receipt_time (the date) and receipt_time2 (the time).
            return "num,r_num,total_price,discount,weight,items,item_from_PLU,receipt_time,receipt_time2,tax,total_tax,rfid,invoice_type";
        }
    }
}
