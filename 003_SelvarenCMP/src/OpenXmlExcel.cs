/*
 * Reads the first worksheet of an .xlsx file into a DataTable of strings keyed by column letter,
 * then turns columns A to K into netPLU objects. ReadPluFromExcelFile drives it: ReadExcelFile
 * builds the table, GetCellValue resolves shared strings, and RenameColumns gives the letters the
 * names the row conversion looks up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using Selvaren.Model;

namespace Selvaren.CMP
{
    public class OpenXmlExcel
    {
        public static DataTable ReadExcelFile(string fileName)
        {
            DataTable dt = new DataTable();
            // Opening sits outside the try, so a missing or unreadable file throws to the caller
            // instead of returning null.
            using (var spreadSheetDocument = SpreadsheetDocument.Open(fileName, false))
            {
                try
                {
                    WorkbookPart workbookPart = spreadSheetDocument.WorkbookPart;
                    // Sheet order in the workbook decides which sheet is read, whatever its name.
                    string relationshipId = spreadSheetDocument.WorkbookPart.Workbook.GetFirstChild<Sheets>().Elements<Sheet>().First().Id.Value;
                    var rows = (spreadSheetDocument.WorkbookPart.GetPartById(relationshipId) as WorksheetPart).Worksheet.GetFirstChild<SheetData>().Descendants<Row>();
                    // Header text is ignored; a header cell in B1 just creates column "B".
                    foreach (Cell cell in rows.ElementAt(0))
                    {
                        dt.Columns.Add(GetCellCoordinate(cell), typeof(string));
                    }
                    for (int i = 1; i < rows.Count(); i++)
                    {
                        DataRow tempRow = dt.NewRow();
                        foreach (Cell cell in rows.ElementAt(i).Descendants<Cell>())
                        {
                            string cellCoordinate = GetCellCoordinate(cell);
                            // A cell whose column letter is not in the header row makes tempRow
                            // throw, and the whole read returns null. A cell with no value stays
                            // DBNull, like a missing one.
                            if (cellCoordinate != string.Empty && cell.CellValue != null)
                                tempRow[cellCoordinate] = GetCellValue(spreadSheetDocument, cell);
                        }
                        dt.Rows.Add(tempRow);
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return dt;
        }
        private static int GetColumnNumber(string name)
        {
            // Only the first letter counts: "C" gives 3, and "AB" gives 1.
            return name[0] - 'A' + 1;
        }
        private static string GetCellCoordinate(Cell cell)
        {
            Regex regEx = new Regex("[A-Za-z]+");
            return regEx.Match(cell.CellReference).Value;
        }
        public static bool ReadPluFromExcelFile(IList<netPLU> pluList, string fileName)
        {
            DataTable dt = ReadExcelFile(fileName);
            // Null covers failures after opening; the list is cleared only once the table is read,
            // so a null result leaves it untouched.
            if (dt == null)
                return false;
            // Each of the letters A to K must have been a header column, or the rename throws.
            RenameColumns(dt);
            pluList.Clear();
            foreach (DataRow row in dt.Rows)
            {
                netPLU plu = netPLU.EmptyPLU();
                // Unlike ExcelReader, memory is not shifted by one; an empty cell throws, as
                // DBNull does not convert to an int.
                plu.memory = Convert.ToInt32(row["Ngăn"]);
                plu.prod_id = Convert.ToInt32(row["Mã"]);
                plu.price = Convert.ToInt32(row["Giá bán lẻ"]);
                plu.name = row["Tên"].ToString();
                plu.barcode = row["Mã vạch"].ToString();
                plu.attrib = (byte)'N';
                string unitText = row["Đơn vị"].ToString();
                // Matching is exact and case-sensitive, so "piece" or an empty cell falls through
                // to 'A'.
                if (unitText == "PIECE")
                    plu.unit = (byte)'Q';
                else if (unitText == "NET_WEIGHT")
                    plu.unit = (byte)'W';
                else
                    plu.unit = (byte)'A';
                pluList.Add(plu);
            }
            return true;
        }
        private static void RenameColumns(DataTable dt)
        {
            // Columns F to J get names but ReadPluFromExcelFile reads none of them.
            dt.Columns["A"].ColumnName = "Ngăn";
            dt.Columns["B"].ColumnName = "Mã";
            dt.Columns["C"].ColumnName = "Tên";
            dt.Columns["D"].ColumnName = "Mã vạch";
            dt.Columns["E"].ColumnName = "Giá bán lẻ";
            dt.Columns["F"].ColumnName = "Thùng";
            dt.Columns["G"].ColumnName = "ColumnG";
            dt.Columns["H"].ColumnName = "Số lượng";
            dt.Columns["I"].ColumnName = "ColumnI";
            dt.Columns["J"].ColumnName = "ColumnJ";
            dt.Columns["K"].ColumnName = "Đơn vị";
        }
        private static string GetCellValue(SpreadsheetDocument document, Cell cell)
        {
            SharedStringTablePart stringTablePart = document.WorkbookPart.SharedStringTablePart;
            // A cell with no value element makes CellValue null and throws here; ReadExcelFile
            // passes none.
            string value = cell.CellValue.InnerXml;

            if (cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
            {
                // For a shared string the stored value is an index: "3" returns the text of the
                // fourth entry in the workbook's shared string table.
                return stringTablePart.SharedStringTable.ChildElements[Int32.Parse(value)].InnerText;
            }
            else
            {
                // Other cells return their raw stored text, so numbers come back as written in the
                // file.
                return value;
            }
        }
    }
}
