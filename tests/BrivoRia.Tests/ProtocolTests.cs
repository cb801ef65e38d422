/*
 * Fixes the limits SettingsValidator enforces and the byte layout ProtocolCodec produces for the
 * scale protocol. Each validation check starts from a value that passes and changes one field, so
 * an ExceptionError can only come from that field. The serialisation tests read fixed offsets in
 * the output, so a change in field order or size shows up as a failed byte comparison.
 */
using System.Collections.Generic;
using System.Linq;
using App.PosDevice;
using App.PosValidation;
using Selvaren.Model;
using Selvaren.Net;
using Xunit;

namespace BrivoRia.Tests
{
    public class ProtocolTests
    {
        /// <summary>
        /// A setting that passes validation, used as the base for each failing case.
        /// </summary>
        static netSystemSetting GoodSetting() => new netSystemSetting { GorfehName = "shop", WorkstationNumber = 1, TaxAmount = 9, Currency = 4 };

        [Fact]
        public void ValidateSystemSetting_ChecksNameNumberTaxAndCurrency()
        {
            Assert.Equal(CommandResult.OK, SettingsValidator.ValidateSystemSetting(GoodSetting(), out _));
            // A 30-character name is too long.
            var s = GoodSetting(); s.GorfehName = new string('a', 30);
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidateSystemSetting(s, out string message));
            Assert.NotEmpty(message);
            // 256 is one past the largest byte value.
            s = GoodSetting(); s.WorkstationNumber = 256;
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidateSystemSetting(s, out _));
            // A tax of 9 passes and a tax of 100 is refused.
            s = GoodSetting(); s.TaxAmount = 100;
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidateSystemSetting(s, out _));
            // A currency of 4 passes and a currency of 1 is refused.
            s = GoodSetting(); s.Currency = 1;
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidateSystemSetting(s, out _));
        }

        [Fact]
        public void ValidatePrinterSettingAndUsers_CheckLengthsCountsAndRoles()
        {
            var printer = new netPrinterSetting();
            // A 31-character header line passes.
            printer.HeaderTitle.Add(new string('h', 31));
            Assert.Equal(CommandResult.OK, SettingsValidator.ValidatePrinterSetting(printer, out _));
            // A 32-character footer line is refused.
            printer.FooterTitle.Add(new string('f', 32));
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidatePrinterSetting(printer, out _));

            // A five-digit password with the admin role passes; an empty list, a six-digit
            // password and role 1 are each refused.
            var users = new List<netUser> { new netUser { UserName = "a", Password = "12345", Role = ConstDefines.UserRole.AdminUser } };
            Assert.Equal(CommandResult.OK, SettingsValidator.ValidateUsers(users, out _));
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidateUsers(new List<netUser>(), out _));
            users[0].Password = "123456";
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidateUsers(users, out _));
            users[0].Password = "1"; users[0].Role = 1;
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidateUsers(users, out _));
        }

        [Fact]
        public void ValidatePluList_RefusesAdjacentDuplicatesAndBadFields()
        {
            netPLU Plu(int memory) => new netPLU { memory = memory, name = "tea", barcode = "123", price = 100, prod_id = 5 };
            Assert.Equal(CommandResult.OK, SettingsValidator.ValidatePluList(new List<netPLU> { Plu(1), Plu(2) }, out _));
            // Two equal memory numbers in a row give DuplicatedHotkey rather than ExceptionError.
            Assert.Equal(CommandResult.DuplicatedHotkey, SettingsValidator.ValidatePluList(new List<netPLU> { Plu(1), Plu(1) }, out _));
            // Memory 0 is refused.
            var bad = Plu(0);
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidatePlu(bad, out _));
            // A 20-digit barcode is too long.
            bad = Plu(1); bad.barcode = new string('1', 20);
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidatePlu(bad, out _));
            bad = Plu(1); bad.name = new string('n', 30);
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidatePlu(bad, out _));
            bad = Plu(1); bad.price = -1;
            Assert.Equal(CommandResult.ExceptionError, SettingsValidator.ValidatePlu(bad, out _));
            // A null barcode passes, and validation replaces it with an empty string in the object
            // itself.
            bad = Plu(1); bad.barcode = null;
            Assert.Equal(CommandResult.OK, SettingsValidator.ValidatePlu(bad, out _));
            Assert.Equal("", bad.barcode);
        }

        [Fact]
        public void SerializePlu_LaysOutTheFixedRecord()
        {
            var plu = new netPLU { memory = 3, prod_id = 300, price = 1000, name = "tea", barcode = "12", unit = (byte)'W', attrib = 78, tax = 9, change_price = true, purchase_price = 7, stock = -8, point_order = 9 };
            byte[] bytes = ProtocolCodec.SerializePlu(plu);
            int barcodeLength = Workstation.BarcodeLength + 1;
            // The record is a 16-byte head, a 30-byte name, the barcode in BarcodeLength + 1
            // bytes, 4 flag bytes, two 12-byte blocks and a final 4 bytes.
            Assert.Equal(16 + 30 + barcodeLength + 4 + 12 + 12 + 4, bytes.Length);
            // Ints are little-endian: 2C 01 is 300 (prod_id) and E8 03 is 1000 (price). Memory 3
            // is written as 2.
            Assert.Equal(new byte[] { 2, 0, 0, 0, 0x2C, 1, 0, 0, 0xE8, 3, 0, 0, 0, 0, 0, 0 }, bytes.Take(16).ToArray());
            Assert.Equal((byte)'t', bytes[16]);
            // The name field ends with a zero at its last byte.
            Assert.Equal(0, bytes[16 + 29]);
            Assert.Equal((byte)'1', bytes[46]);
            int flags = 46 + barcodeLength;
            // Unit W, attrib 78 and tax 9 follow the barcode, and change_price true is written as
            // 1.
            Assert.Equal(new byte[] { (byte)'W', 78, 9, 1 }, bytes.Skip(flags).Take(4).ToArray());
            // purchase_price 7 sits 16 bytes after the flags.
            Assert.Equal(7, bytes[flags + 16]);
            // Negative values go in two's complement.
            Assert.Equal(new byte[] { 0xF8, 0xFF, 0xFF, 0xFF }, bytes.Skip(flags + 20).Take(4).ToArray());
            // An empty barcode makes serialisation return null.
            Assert.Null(ProtocolCodec.SerializePlu(new netPLU { barcode = "" }));
        }

        [Fact]
        public void SerializeNetworkSetting_RefusesABadAddress()
        {
            // 300 is beyond an octet's 255, so serialisation returns null and reports
            // InvalidIPFormat through the out parameter.
            var setting = new netNetworkSetting { _server_ip = "300.1.1.1", _network_ip_mask = "255.255.255.0", _local_ip = "10.0.0.2", _defult_getway = "10.0.0.1", _ssid = "", _security_mode = "", _encrypt_type = "", _wskey = "" };
            Assert.Null(ProtocolCodec.SerializeNetworkSetting(setting, out CommandResult result));
            Assert.Equal(CommandResult.InvalidIPFormat, result);
        }
    }

}
