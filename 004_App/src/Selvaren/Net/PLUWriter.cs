/*
 * Writes a list of PLU records to a binary file that the user picks in a save dialog. WriteBinary
 * fills gaps in the memory numbering with blank records, pads the list to at least 35 entries, and
 * serializes the records five at a time with ProtocolCodec. After each group it appends zero
 * bytes, then writes the whole buffer. Cancelling, a null list or an empty list returns a result
 * code before the file is opened. Any exception is shown in a message box and returns Failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using App.PosDevice;
using Selvaren.Model;

namespace Selvaren.Net
{
	public class PLUWriter
	{
		public static string LastError
		{
			get
			{
				return PLUWriter.lastError;
			}
			set
			{
				PLUWriter.lastError = value;
			}
		}

		public static CommandResult WriteBinary(List<netPLU> pluList)
		{
			int lastMemory = 0;
			try
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.FileName = StringLookup.Get(63218387 ^ 63218387);
				saveFileDialog.Filter = StringLookup.Get(1109343074 ^ 1109343088);
				if (saveFileDialog.ShowDialog() != DialogResult.OK)
				{
					return CommandResult.CanceledByUser;
				}
				List<byte> buffer = new List<byte>();
				List<netPLU> list = new List<netPLU>();
				// The null and empty checks run before the file is created, so these returns leave
				// the chosen file as it was.
				if (pluList == null)
				{
					return CommandResult.NullObject;
				}
				if (pluList.Count == 0)
				{
					return CommandResult.PLUListEmpty;
				}
				foreach (var plu in pluList)
				{
					// Gaps in memory numbering get blank entries. Entries are assumed sorted by
					// memory; a PLU at memory 4 after memory 1 adds blanks numbered 2 and 3.
					if (plu.memory > lastMemory + 1)
					{
						for (int j = lastMemory; j < plu.memory - 1; j++)
						{
							list.Add(netPLU.BlankPLU(j + 1));
						}
					}
					// Sets attrib to 78 on the caller's own netPLU objects, so the change is
					// visible in pluList after the call.
					plu.attrib = 78;
					list.Add(plu);
					lastMemory = plu.memory;
				}
				// Pads with blank entries up to index 35 (memory 35).
				for (int j = lastMemory; j < 35; j++)
				{
					list.Add(netPLU.BlankPLU(j + 1));
				}
				// Serializes in groups of five. Once the list runs out, the rest of the last group
				// gets EmptyPLU records. For example, 37 entries make 8 groups, and the last one
				// holds 2 real and 3 empty records.
				int i = 0;
				while (i < list.Count)
				{
					int k = 0;
					byte[] array;
					while (k < 5)
					{
						if (i < list.Count)
						{
							array = ProtocolCodec.SerializePlu(list[i]);
						}
						else if (i > 34)
						{
							array = ProtocolCodec.SerializePlu(netPLU.EmptyPLU());
						}
						else
						{
							array = ProtocolCodec.SerializePlu(netPLU.BlankPLU(i + 1));
						}
						i++;
						buffer.AddRange(array);
						k++;
					}
					// Starts from buffer.Count % 512. A group ending at byte 700 adds 324 zeros
					// and reaches 1024, while one ending exactly on a multiple of 512 adds a full
					// 512 zero bytes.
					for (int j = buffer.Count % 512; j < 512; j++)
					{
						buffer.Add(0);
					}
				}
				using FileStream fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create);
				BinaryWriter binaryWriter = new BinaryWriter(fileStream);
				binaryWriter.Write(buffer.ToArray());
				binaryWriter.Close();
				fileStream.Close();
				MessageBox.Show(string.Format(StringLookup.Get(907756919 ^ 907756839), saveFileDialog.FileName));
				return CommandResult.OK;
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
				return CommandResult.Failed;
			}
		}

		/// <summary>
		/// Orders records by memory number in ascending order and returns 0 when two memory numbers
		/// are equal.
		/// </summary>
		private static int ComparePluByMemory(netPLU first, netPLU second)
		{
			if (first.memory == second.memory)
			{
				return 0;
			}
			if (first.memory >= second.memory)
			{
				return 1;
			}
			return -1;
		}

		private static string lastError;
	}
}
