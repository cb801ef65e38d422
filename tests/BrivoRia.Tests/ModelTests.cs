/*
 * Tests parsing and export of receipt records. netReceiptHeader.Parse reads newline-separated
 * header fields into a header passed by ref, and netReceiptDetail.Create builds one sale line from
 * a nine-field newline-separated record. The GetWithComma output must line up column for column
 * with GetHeaderComma. Header16 is shared, so the export test can reuse the same parsed header.
 * The last test fixes the exact command string of netSystemSetting.
 */
using System;
using System.Globalization;
using Selvaren.Model;
using Xunit;

namespace BrivoRia.Tests
{
    public class ModelTests
    {
        // Fields 1..15 of a header record (field 0 is skipped by Parse).
        const string Header16 = "\nali\n7\n3\n1402/7/5,10:30\nshop\n2\n0\n3750\n1500\n1\n0\n9\n1\n3\n1";

        [Fact]
        public void ReceiptHeaderParse_ReadsSixteenAndSeventeenFieldRecordsAndRefusesABadOne()
        {
            var header = new netReceiptHeader();
            // The header is filled through ref, and last comes out as 3 for this record.
            Assert.True(netReceiptHeader.Parse(ref header, Header16, out int last));
            Assert.Equal(3, last);
            Assert.Equal("ali", header.User_name);
            Assert.Equal(7, header.Serial_no);
            Assert.Equal(3, header.Receipt_no);
            // The date field 1402/7/5,10:30 is read in the Persian calendar, as the expected
            // Receipt_time shows.
            Assert.Equal(new PersianCalendar().ToDateTime(1402, 7, 5, 10, 30, 0, 0), header.Receipt_time);
            Assert.Equal("shop", header.Gorfeh_name);
            Assert.Equal(3750, header.Total_amounts);
            Assert.Equal(1, header.Invoice_type);
            // A sixteen-field record leaves RFID empty, and a seventeenth field sets it.
            Assert.Equal("", header.RFID);

            Assert.True(netReceiptHeader.Parse(ref header, Header16 + "\nRF01", out last));
            Assert.Equal("RF01", header.RFID);

            // With only two fields after the blank one, Parse returns false and sets last to -1.
            Assert.False(netReceiptHeader.Parse(ref header, "\nali\n7", out last));
            Assert.Equal(-1, last);
        }

        [Fact]
        public void ReceiptDetailCreate_PricesWeighedAndCountedLinesAndRefusesBadRecords()
        {
            // Price 2500 and quantity 1500 on a W line give a Total_price of 3750, which is 2500 ×
            // 1500 / 1000, so a weighed quantity counts in thousandths.
            var weighed = netReceiptDetail.Create(3, "0\n12\ntea\n2500\n1500\nW\n0\n9\n33");
            Assert.Equal(3750, weighed.Total_price);
            Assert.Equal((byte)'W', weighed.Unit);
            Assert.Equal(9, weighed.PluTax);

            // A Q line multiplies directly: 400 × 3 = 1200, and the discount field 10 becomes a
            // Total_discount of 30, which is 10 × 3.
            var counted = netReceiptDetail.Create(3, "1\n13\nbread\n400\n3\nQ\n10\n0\n0");
            Assert.Equal(1200, counted.Total_price);
            Assert.Equal(30, counted.Total_discount);

            // A record of three fields gives null.
            Assert.Null(netReceiptDetail.Create(3, "0\n12\ntea"));

            // A non-numeric second field still gives a line, with Product_id -2 and Price 0, but a
            // non-numeric first field throws FormatException.
            var failed = netReceiptDetail.Create(3, "2\nxx\ntea\n2500\n1500\nW\n0\n9\n33");
            Assert.Equal(-2, failed.Product_id);
            Assert.Equal(0, failed.Price);
            Assert.Throws<FormatException>(() => netReceiptDetail.Create(3, "x\n12\ntea\n2500\n1500\nW\n0\n9\n33"));
        }

        [Fact]
        public void ReceiptExport_WritesOneValuePerHeaderColumnInDisplayUnits()
        {
            var weighed = netReceiptDetail.Create(3, "0\n12\ntea\n2500\n1500\nW\n0\n0\n0");
            // Export shows quantity 1500 as 1.500 and the prices 2500 and 3750 as 25.00 and 37.50,
            // formatted in the current culture as the test's own formats are.
            Assert.StartsWith($"0,3,tea,12,{1.5m:0.000},{25m:0.00},{37.5m:0.00},0,W,", weighed.GetWithComma());
            var discounted = netReceiptDetail.Create(3, "1\n13\nbread\n400\n3\nQ\n10\n9\n33");
            Assert.StartsWith($"1,3,bread,13,{3m:0.000},", discounted.GetWithComma());
            // One discount column, then the unit, as the header names them.
            Assert.Equal("Q", discounted.GetWithComma().Split(',')[Array.IndexOf(netReceiptDetail.GetHeaderComma().Split(','), "unit")]);

            var header = new netReceiptHeader();
            Assert.True(netReceiptHeader.Parse(ref header, Header16, out _));
            // The header export gives as many values as the header row has names.
            Assert.Equal(netReceiptHeader.GetHeaderComma().Split(',').Length, header.GetWithComma().Split(',').Length);
        }

        [Fact]
        public void SystemSettingCommandString_ListsEveryKey()
        {
            // The booleans print as True or False, and the keys left unset in the initializer
            // still appear, in a fixed order.
            var setting = new netSystemSetting { GorfehName = "shop", WorkstationNumber = 2, AutoLogin = true, TaxAmount = 9, Currency = 4 };
            Assert.Equal("~$#g;i_gorfeh:shop;i_id_gorfeh:2;u_autologin:True;i_beep:False;i_tax:False;f_tax_amount:9;i_auto_m_invoice_resetr:False;b_currency:4",
                setting.GetCommandString());
        }
    }
}
