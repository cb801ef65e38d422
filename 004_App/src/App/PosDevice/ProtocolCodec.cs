/*
 * Converts point-of-sale device data between model objects and the byte and text forms exchanged
 * with the device. Outgoing network settings and PLU records are built by appending fixed-width
 * fields from ToFixedLengthBytes (code page 1256, zero-terminated) and IntToLittleEndianBytes, and
 * ReadNetworkSetting reads the network layout back with a BinaryReader. Incoming text replies are
 * matched against patterns fetched from StringLookup, and their named groups are converted into
 * ids, counts, ranges, PLU objects or daily report rows. Every method is static and the class
 * holds no fields, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using Selvaren.Model;
using Selvaren.Net;

namespace App.PosDevice
{
	internal class ProtocolCodec
	{
		/// <summary>
		/// Fills the outs from three named groups of a looked-up pattern; on no match it returns
		/// false with id -1 and both strings empty, and a non-numeric id group makes
		/// Convert.ToInt32 throw.
		/// </summary>
		internal static bool ParseRecord(string text, out int id, out string first, out string second)
		{
			id = -1;
			first = (second = string.Empty);
			Match match = Regex.Match(text, StringLookup.Get(-1325718473 >> 4 ^ -82857605));
			if (!match.Success)
			{
				return false;
			}
			id = Convert.ToInt32(match.Groups[StringLookup.Get(unchecked(263470915 + 456380263) ^ 719850764)].Value);
			first = match.Groups[StringLookup.Get(-214836747 ^ -214836645)].Value;
			second = match.Groups[StringLookup.Get(unchecked(1907336696 - 644578514) ^ 1262758556)].Value;
			return true;
		}

		/// <summary>
		/// Copies size bytes into unmanaged memory and marshals them as an instance of type; bytes
		/// must hold at least size bytes or Marshal.Copy throws.
		/// </summary>
		internal static object BytesToStructure(byte[] bytes, int size, Type type)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(size);
			Marshal.Copy(bytes, 0, intPtr, size);
			object result = Marshal.PtrToStructure(intPtr, type);
			Marshal.FreeHGlobal(intPtr);
			return result;
		}

		/// <summary>
		/// Reverse of BytesToStructure: marshals structure into a size-byte unmanaged buffer and
		/// copies it back into a managed array of the same length.
		/// </summary>
		internal static byte[] StructureToBytes(object structure, int size, Type type)
		{
			byte[] array = new byte[size];
			IntPtr intPtr = Marshal.AllocHGlobal(size);
			// The new buffer holds no old structure, so there is nothing to free first.
			Marshal.StructureToPtr(structure, intPtr, false);
			Marshal.Copy(intPtr, array, 0, size);
			Marshal.FreeHGlobal(intPtr);
			return array;
		}

		/// <summary>
		/// Builds a 141-byte block: 16-byte server IP, 4-byte little-endian port, 20-byte SSID,
		/// 16-byte security mode, 16-byte encryption type, 20-byte key, then local IP, mask and
		/// gateway at 16 bytes each, plus one zero byte. If any of the four addresses fails
		/// IsValidIpAddress, it returns null with InvalidIPFormat.
		/// </summary>
		internal static byte[] SerializeNetworkSetting(netNetworkSetting setting, out CommandResult result)
		{
			List<byte> list = new List<byte>();
			result = CommandResult.OK;
			if (!IsValidIpAddress(setting._server_ip) || !IsValidIpAddress(setting._network_ip_mask) || !IsValidIpAddress(setting._local_ip) || !IsValidIpAddress(setting._defult_getway))
			{
				result = CommandResult.InvalidIPFormat;
				return null;
			}
			list.AddRange(ToFixedLengthBytes(setting._server_ip, 16));
			list.AddRange(IntToLittleEndianBytes(setting._port, 4));
			list.AddRange(ToFixedLengthBytes(setting._ssid, 20));
			// Security mode and encryption type are upper-cased before encoding, so they always go
			// out in capitals.
			list.AddRange(ToFixedLengthBytes(setting._security_mode.ToUpper(), 16));
			list.AddRange(ToFixedLengthBytes(setting._encrypt_type.ToUpper(), 16));
			list.AddRange(ToFixedLengthBytes(setting._wskey, 20));
			list.AddRange(ToFixedLengthBytes(setting._local_ip, 16));
			list.AddRange(ToFixedLengthBytes(setting._network_ip_mask, 16));
			list.AddRange(ToFixedLengthBytes(setting._defult_getway, 16));
			// The extra zero byte ends the block; ReadNetworkSetting reads only the 140 field
			// bytes before it.
			list.Add(0);
			return list.ToArray();
		}

		private static bool FitsLength(string text, int length)
		{
			return text.Length < length;
		}

		private static bool IsValidIpAddress(string address)
		{
			Match match = Regex.Match(address, StringLookup.Get(~1082692621 ^ -1082693580));
			if (!match.Success)
			{
				return false;
			}
			string[] array = address.Split(new char[]
			{
				'.'
			});
			for (int i = 0; i < array.Length; i++)
			{
				if (Convert.ToInt32(array[i]) > 255)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Reads the same field order and widths that SerializeNetworkSetting writes. Strings are
		/// decoded as ASCII over the full field width, so zero padding stays in them as '\0'
		/// characters.
		/// </summary>
		internal static netNetworkSetting ReadNetworkSetting(BinaryReader reader)
		{
			netNetworkSetting setting = new netNetworkSetting();
			byte[] bytes = reader.ReadBytes(16);
			setting._server_ip = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
			bytes = reader.ReadBytes(4);
			// The port is rebuilt low byte first from the first three of the four bytes: 90 1F 00
			// 00 gives 0x90 + 0x1F*256 = 8080.
			setting._port = bytes[0] + bytes[1] * 256 + bytes[2] * 65536;
			bytes = reader.ReadBytes(20);
			setting._ssid = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
			bytes = reader.ReadBytes(16);
			setting._security_mode = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
			bytes = reader.ReadBytes(16);
			setting._encrypt_type = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
			bytes = reader.ReadBytes(20);
			setting._wskey = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
			bytes = reader.ReadBytes(16);
			setting._local_ip = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
			bytes = reader.ReadBytes(16);
			setting._network_ip_mask = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
			bytes = reader.ReadBytes(16);
			setting._defult_getway = Encoding.ASCII.GetString(bytes, 0, bytes.Length);
			return setting;
		}

		/// <summary>
		/// Places thirteen values into a looked-up format string and encodes the text with code
		/// page 1256; memory is sent minus one, as in SerializePlu, and change_price becomes one of
		/// two looked-up strings.
		/// </summary>
		internal static byte[] SerializePluText(netPLU plu)
		{
			string text = string.Format(StringLookup.Get(1102857444 << 4 ^ 465848908), new object[]
			{
				plu.memory - 1,
				plu.prod_id,
				plu.price,
				plu.discount,
				plu.name,
				plu.barcode,
				(char)plu.unit,
				(char)plu.attrib,
				plu.tax,
				plu.change_price ? StringLookup.Get(-1325718473 >> 4 ^ -82856241) : StringLookup.Get(-259427009 ^ -259428031),
				plu.purchase_price,
				plu.stock,
				plu.point_order
			});
			return Encoding.GetEncoding(1256).GetBytes(text);
		}

		/// <summary>
		/// Decimal text of value in code page 1256; for example, -42 gives the three bytes of
		/// "-42".
		/// </summary>
		internal static byte[] EncodeIntAsText(int value)
		{
			return Encoding.GetEncoding(1256).GetBytes(value.ToString());
		}

		/// <summary>
		/// Any failure, such as a missing name, returns null instead of throwing.
		/// </summary>
		internal static byte[] SerializePlu(netPLU plu)
		{
			byte[] result;
			try
			{
				// The replacement changes the caller's PLU object, not a copy.
				if (plu.barcode == null)
				{
					plu.barcode = "";
				}
				// Layout: four 4-byte ints, a 30-byte name, a barcode of BarcodeLength+1 bytes,
				// the unit, attrib, tax and change_price bytes, three zero ints, the purchase
				// price, stock and point order ints, then reserve and three zero bytes, for 79 +
				// BarcodeLength bytes in total.
				List<byte> list = new List<byte>();
				// memory is stored one lower; ValidatePlu requires memory >= 1, so this value is
				// not negative after validation, and ParsePluLine adds the 1 back.
				list.AddRange(IntToLittleEndianBytes(plu.memory - 1, 4));
				list.AddRange(IntToLittleEndianBytes(plu.prod_id, 4));
				list.AddRange(IntToLittleEndianBytes(plu.price, 4));
				list.AddRange(IntToLittleEndianBytes(plu.discount, 4));
				list.AddRange(ToFixedLengthBytes(plu.name, 30));
				list.AddRange(ToFixedLengthBytes(plu.barcode, Workstation.BarcodeLength + 1));
				list.Add(plu.unit);
				list.Add(plu.attrib);
				list.Add(plu.tax);
				list.Add(Convert.ToByte(plu.change_price));
				list.AddRange(IntToLittleEndianBytes(0, 4));
				list.AddRange(IntToLittleEndianBytes(0, 4));
				list.AddRange(IntToLittleEndianBytes(0, 4));
				list.AddRange(IntToLittleEndianBytes(plu.purchase_price, 4));
				list.AddRange(IntToLittleEndianBytes(plu.stock, 4));
				list.AddRange(IntToLittleEndianBytes(plu.point_order, 4));
				list.Add(plu.reserve);
				list.Add(0);
				list.Add(0);
				list.Add(0);
				result = list.ToArray();
			}
			catch (Exception)
			{
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Low byte first, two's complement; bytes beyond length are dropped. 300 with length 4
		/// gives 2C 01 00 00, -2 gives FE FF FF FF.
		/// </summary>
		internal static byte[] IntToLittleEndianBytes(int value, int length)
		{
			byte[] array = new byte[length];
			for (int i = 0; i < length; i++)
			{
				array[i] = (byte)value;
				value >>= 8;
			}
			return array;
		}

		/// <summary>
		/// Produces exactly length bytes, zero-padded, with the last byte always zero. Text longer
		/// than length is cut to length - 1 characters, and text of exactly length characters also
		/// keeps only length - 1, because the final byte is overwritten. With length 4, "ABCDEF"
		/// and "ABCD" both give 41 42 43 00, and "AB" gives 41 42 00 00.
		/// </summary>
		internal static byte[] ToFixedLengthBytes(string text, int length)
		{
			if (text.Length > length)
			{
				text = text.Substring(0, length - 1);
			}
			byte[] bytes = Encoding.GetEncoding(1256).GetBytes(text);
			byte[] array = new byte[length];
			for (int i = 0; i < length; i++)
			{
				if (i < bytes.Length)
				{
					array[i] = bytes[i];
				}
				else
				{
					array[i] = 0;
				}
			}
			array[length - 1] = 0;
			return array;
		}

		/// <summary>
		/// Keeps the low 8 bits: 'A' gives 65, and U+0641 gives 0x41.
		/// </summary>
		internal static byte CharToByte(char value)
		{
			return (byte)value;
		}

		internal static byte BoolToByte(bool value)
		{
			if (value)
			{
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// True when the trimmed text equals one looked-up marker string, so surrounding whitespace
		/// and line breaks are ignored.
		/// </summary>
		internal static bool IsEndOfData(string text)
		{
			return text.Trim().Equals(StringLookup.Get(1883303420 ^ 2144402821 ^ 261100769));
		}

		/// <summary>
		/// Trims before matching; on a match, count comes from a named group, otherwise count is -1
		/// and the result is false.
		/// </summary>
		internal static bool TryParseCount(string text, out int count)
		{
			Match match = Regex.Match(text.Trim(), StringLookup.Get(-2012312729 ^ -2012311601));
			if (match.Success)
			{
				count = Convert.ToInt32(match.Groups[StringLookup.Get(-907419311 << 2 ^ 665289118)].Value);
				return true;
			}
			count = -1;
			return false;
		}

		/// <summary>
		/// Returns null on no match; otherwise builds a PLU from named groups. Numeric groups that
		/// do not parse, a tax above 255 or an empty unit group make this throw.
		/// </summary>
		internal static netPLU ParsePluLine(string line)
		{
			netPLU plu = new netPLU();
			Match match = Regex.Match(line, StringLookup.Get(~-1382132604 ^ 1382133651));
			if (!match.Success)
			{
				return null;
			}
			// attrib is set to 78 whatever the line contains.
			plu.attrib = 78;
			plu.barcode = match.Groups[StringLookup.Get(-2012312729 ^ -2012312305)].Value;
			// change_price is true only when its group equals one looked-up string; any other
			// value gives false.
			plu.change_price = (match.Groups[StringLookup.Get(-1149352616 ^ 745347583 ^ -1760339235)].Value == StringLookup.Get(1567724692 ^ 1567723544));
			plu.discount = Convert.ToInt32(match.Groups[StringLookup.Get(-639704251 ^ -639703597)].Value);
			plu.name = match.Groups[StringLookup.Get(312541052 ^ 312540370)].Value;
			// Adding 1 undoes the minus one applied when a PLU is sent.
			plu.memory = Convert.ToInt32(match.Groups[StringLookup.Get(unchecked(-670089547 - -2025246151) ^ 1355156182)].Value) + 1;
			plu.price = Convert.ToInt32(match.Groups[StringLookup.Get(unchecked(-983992616 - 1735000876) ^ 1575974252)].Value);
			plu.purchase_price = Convert.ToInt32(match.Groups[StringLookup.Get(129058396 >> 2 ^ 32266073)].Value);
			plu.prod_id = Convert.ToInt32(match.Groups[StringLookup.Get(260196004 ^ 260194378)].Value);
			plu.tax = Convert.ToByte(match.Groups[StringLookup.Get(320047038 ^ 320045240)].Value);
			plu.unit = (byte)match.Groups[StringLookup.Get(unchecked(-(316534457)) ^ -316533161)].Value[0];
			return plu;
		}

		/// <summary>
		/// Both outs stay -1 when the pattern does not match.
		/// </summary>
		internal static bool TryParseRange(string text, out int from, out int to)
		{
			from = (to = -1);
			Match match = Regex.Match(text, StringLookup.Get(-1695434903 ^ -1333490107 ^ 712326704));
			if (!match.Success)
			{
				return false;
			}
			from = Convert.ToInt32(match.Groups[StringLookup.Get(-180654629 ^ -247030122 ^ 75363363)].Value);
			to = Convert.ToInt32(match.Groups[StringLookup.Get(unchecked(-890864742 + -1020502020) ^ -1911366634)].Value);
			return true;
		}

		/// <summary>
		/// Works like TryParseRange with three 64-bit values, all -1 on no match.
		/// </summary>
		internal static bool TryParseLongValues(string text, out long first, out long second, out long third)
		{
			first = (third = (second = -1L));
			Match match = Regex.Match(text, StringLookup.Get(unchecked(-1537507750 - 746764180) ^ 2010693960));
			if (!match.Success)
			{
				return false;
			}
			first = Convert.ToInt64(match.Groups[StringLookup.Get(-738914853 ^ -1993292239 ^ 1522910158)].Value);
			second = Convert.ToInt64(match.Groups[StringLookup.Get(unchecked(1042590228 - 1299805064) ^ -257212750)].Value);
			third = Convert.ToInt64(match.Groups[StringLookup.Get(-1080372021 ^ -1080370031)].Value);
			return true;
		}

		/// <summary>
		/// Drops the last three characters, splits on carriage returns and parses each later piece
		/// that matches into a new detail appended to details; pieces that do not match are
		/// skipped. Text shorter than three characters makes Substring throw.
		/// </summary>
		internal static bool ParseDailyReportDetails(string text, IList<netDailyReportDetail> details)
		{
			text = text.Substring(0, text.Length - 3);
			string[] array = text.Split(new char[]
			{
				'\r'
			});
			// Starting at 1 skips the text before the first carriage return.
			for (int i = 1; i < array.Length; i++)
			{
				Match match = Regex.Match(array[i], StringLookup.Get(~1251976125 ^ -1251978184));
				if (match.Success)
				{
					netDailyReportDetail detail = new netDailyReportDetail();
					detail.Discount = Convert.ToInt32(match.Groups[StringLookup.Get(unchecked(-(1583829831)) ^ -1583830481)].Value);
					detail.Name = match.Groups[StringLookup.Get(~-444760785 ^ 444760446)].Value;
					detail.Price = Convert.ToInt32(match.Groups[StringLookup.Get(750767205 ^ 750766757)].Value);
					detail.Product_id = Convert.ToInt32(match.Groups[StringLookup.Get(unchecked(1135830187 + 1744064006) ^ -1415072673)].Value);
					detail.Weight_quantity = Convert.ToInt32(match.Groups[StringLookup.Get(1109343074 ^ 1109340756)].Value);
					detail.Unit = (byte)match.Groups[StringLookup.Get(-404857997 ^ -404857757)].Value[0];
					details.Add(detail);
				}
			}
			// The result is true whenever the loop finishes, even if no rows matched.
			return true;
		}

		/// <summary>
		/// The byte is cast to a char and given as the single format argument of a looked-up
		/// pattern; the result is whether that pattern matches anywhere in text.
		/// </summary>
		internal static bool ContainsCharacter(string text, byte character)
		{
			return Regex.Match(text, string.Format(StringLookup.Get(2012600254 ^ 1329445249 ^ 952657781), (char)character)).Success;
		}
	}
}
