/*
 * Checks system, printer, user and PLU settings against fixed limits and returns OK or an error
 * code, with a message fetched from StringLookup, sometimes followed by the limit. The checks in
 * each method run in a fixed order and stop at the first failure, so message describes only that
 * failure. The PLU limits follow the fixed field widths used for PLU bytes; for example, a name
 * under 30 characters fits a 30-byte field with its zero terminator.
 */
using System.Collections.Generic;
using Selvaren.Model;
using Selvaren.Net;

namespace App.PosValidation
{
	internal class SettingsValidator
	{
		internal static CommandResult ValidateSystemSetting(netSystemSetting setting, out string message)
		{
			message = "";
			// Limits: name up to 29 characters, workstation 0 to 255, tax 0 to 99, and currency
			// exactly 3 or 4.
			if (setting.GorfehName.Length > 29)
			{
				message = StringLookup.Get(-1692269516 ^ -1692267160) + 29.ToString();
				return CommandResult.ExceptionError;
			}
			if (setting.WorkstationNumber > 255 || setting.WorkstationNumber < 0)
			{
				message = StringLookup.Get(unchecked(1042590228 - 1299805064) ^ -257212630);
				return CommandResult.ExceptionError;
			}
			if (setting.TaxAmount > 99 || setting.TaxAmount < 0)
			{
				message = StringLookup.Get(260196004 ^ 260198230);
				return CommandResult.ExceptionError;
			}
			if (setting.Currency != 3 && setting.Currency != 4)
			{
				message = StringLookup.Get(-404857997 ^ -404860593);
				return CommandResult.ExceptionError;
			}
			return CommandResult.OK;
		}

		internal static CommandResult ValidatePrinterSetting(netPrinterSetting setting, out string message)
		{
			message = "";
			// Footer lines are checked first, then header lines; each must be under 32 characters,
			// and the message appends 31 as the maximum.
			foreach (string text in setting.FooterTitle)
			{
				if (text.Length >= 32)
				{
					message = StringLookup.Get(-1398436011 ^ -1398438407) + 31.ToString();
					return CommandResult.ExceptionError;
				}
			}
			foreach (string text in setting.HeaderTitle)
			{
				if (text.Length >= 32)
				{
					message = StringLookup.Get(unchecked(-(1583829831)) ^ -1583831531) + 31.ToString();
					return CommandResult.ExceptionError;
				}
			}
			return CommandResult.OK;
		}

		internal static CommandResult ValidateUsers(IList<netUser> users, out string message)
		{
			message = "";
			// An empty list fails, as does a list of more than 4; each password needs 1 to 5
			// characters and each role must be NormalUser or AdminUser.
			if (users.Count == 0 || users.Count > 4)
			{
				message = StringLookup.Get(-639704251 ^ -639702595);
				return CommandResult.ExceptionError;
			}
			foreach (netUser user in users)
			{
				if (user.Password.Length == 0 || user.Password.Length > 5)
				{
					message = StringLookup.Get(-1188502560 ^ -1188501296);
					return CommandResult.ExceptionError;
				}
				if (user.Role != ConstDefines.UserRole.NormalUser && user.Role != ConstDefines.UserRole.AdminUser)
				{
					message = StringLookup.Get(507758919 ^ 507757109);
					return CommandResult.ExceptionError;
				}
			}
			return CommandResult.OK;
		}

		internal static CommandResult ValidatePlu(netPLU plu, out string message)
		{
			message = string.Empty;
			// Setting a null barcode to empty changes the caller's PLU, so later serialization
			// sees an empty string.
			if (plu.barcode == null)
			{
				plu.barcode = string.Empty;
			}
			if (plu.barcode.Length >= 20)
			{
				message = StringLookup.Get(-928889029 ^ -928888049) + 19.ToString();
				return CommandResult.ExceptionError;
			}
			if (plu.discount < 0 || !SettingsValidator.FitsInBytes(plu.discount, 4))
			{
				message = StringLookup.Get(-1632652643 ^ -1632649485);
				return CommandResult.ExceptionError;
			}
			if (plu.price < 0 || !SettingsValidator.FitsInBytes(plu.price, 4))
			{
				message = StringLookup.Get(unchecked(-579216294 + -252490347) ^ -831707775);
				return CommandResult.ExceptionError;
			}
			if (plu.prod_id < 0 || !SettingsValidator.FitsInBytes(plu.prod_id, 4))
			{
				message = StringLookup.Get(106234759 ^ 106237731);
				return CommandResult.ExceptionError;
			}
			// memory must be at least 1 because it is serialized as memory - 1.
			if (plu.memory < 1 || !SettingsValidator.FitsInBytes(plu.memory - 1, 4))
			{
				message = StringLookup.Get(unchecked(1135830187 + 1744064006) ^ -1415070131);
				return CommandResult.ExceptionError;
			}
			if (plu.name.Length >= 30)
			{
				message = StringLookup.Get(unchecked(-1568942991 - -1355346701) ^ -213595606) + 29.ToString();
				return CommandResult.ExceptionError;
			}
			return CommandResult.OK;
		}

		/// <summary>
		/// Divides value by 255 and spends one byte per division until it reaches zero; 70000 goes
		/// to 274, 1, then 0, spending 3 of 4, so it fits. Zero or negative values spend none.
		/// </summary>
		private static bool FitsInBytes(int value, int byteCount)
		{
			while (value > 0)
			{
				value /= 255;
				byteCount--;
			}
			return byteCount >= 0;
		}

		internal static CommandResult ValidatePluList(List<netPLU> plus, out string message)
		{
			int previousMemory = -1;
			message = "";
			foreach (netPLU plu in plus)
			{
				// Only the immediately preceding PLU is compared, so every duplicate is caught
				// only when the list is ordered by memory; this result leaves message empty.
				if (plu.memory == previousMemory)
				{
					return CommandResult.DuplicatedHotkey;
				}
				CommandResult commandResult = SettingsValidator.ValidatePlu(plu, out message);
				if (commandResult != CommandResult.OK)
				{
					return commandResult;
				}
				previousMemory = plu.memory;
			}
			return CommandResult.OK;
		}
	}
}
