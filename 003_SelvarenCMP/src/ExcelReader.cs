/*
 * Loads rows from the sheet named Sheet1 of an .xls or .xlsx workbook through OLE DB, converting
 * each row's named columns into a netPLU. An unsupported extension, an empty sheet and any failure
 * all return null, the last after showing the error in a message box, so callers cannot tell these
 * cases apart.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using Selvaren.Model;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Selvaren.CMP{
    public class ExcelReader{
        public static List<netPLU> ReadExcel(string fileName)
        {
            string cns;
            DataTable tbl = new DataTable();
            List<netPLU> list = new List<netPLU>();
            try{
                // The extension picks the driver: .xls uses Jet with Excel 8.0 and .xlsx uses ACE
                // with Excel 12.0; HDR=Yes takes column names from the first row and IMEX=1 reads
                // mixed columns as text.
                if (Regex.Match(fileName, "\\.xls$").Success) 
                    cns = string.Format("Data Source={0};Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties=\"Excel 8.0;HDR=Yes;IMEX=1\";", fileName);
                else if(Regex.Match(fileName, "\\.xlsx$").Success)
                    cns =  string.Format("Data Source={0};Provider=Microsoft.ACE.OLEDB.12.0;Extended Properties=\"Excel 12.0;HDR=Yes;IMEX=1\";", fileName);
                else
                    return null;
                using (OleDbConnection cn = new OleDbConnection(cns))
                {
                    OleDbDataAdapter adapter = new OleDbDataAdapter("select * from [Sheet1$]", cn);
                    adapter.Fill(tbl);
                    if (tbl.Rows.Count == 0)
                        return null;
                    foreach (DataRow row in tbl.Rows)
                    {
                        netPLU plu = new netPLU();
                        // The sheet value is shifted up by one, so 0 becomes memory 1.
                        plu.memory = Convert.ToInt16(row["Ngăn"]) + 1;
                        plu.prod_id = Convert.ToInt32(row["Mã"]);
                        plu.price = Convert.ToInt32(row["Giá bán lẻ"]);
                        // Only the first character's code is kept: "PIECE" stores (byte)'P'.
                        plu.unit = Convert.ToByte(row["Đơn vị"].ToString()[0]);
                        plu.name = row["Tên"].ToString();
                        plu.barcode = row["Mã vạch"].ToString();
                        plu.purchase_price = Convert.ToInt32(row["Thùng"]);
                        plu.stock = Convert.ToInt32(row["Số lượng"]);
                        list.Add(plu);
                    }
                }
            }catch(Exception ex){
                MessageBox.Show(ex.Message);
                return null;
            }
            return list;
        }
    }
}
