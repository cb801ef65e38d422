/*
 * Parses a tab-separated product export, read as Windows code page 1256, into netPLU records. The
 * first line is skipped as a header, and every later line needs at least eleven columns in a fixed
 * order. Any failure discards the whole list: the error text is shown and null is returned.
 */
using Selvaren.Model;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using ResourceStrings;

namespace ProductImport
{
    static class ProductReader
    {
        internal static List<netPLU> ReadProductFile(string path)
        {
            var products = new List<netPLU>();
            try
            {
                string[] lines = File.ReadAllLines(path, System.Text.Encoding.GetEncoding(1256));
                // Starts at 1 to skip the header, so a file with only a header gives an empty
                // list.
                for (int i = 1; i < lines.Length; i++)
                {
                    string[] columns = lines[i].Split(new char[] { '\t' });
                    var product = new netPLU();
                    product.memory = Convert.ToInt32(columns[0]);
                    product.prod_id = Convert.ToInt32(columns[1]);
                    product.name = columns[2];
                    product.barcode = columns[3];
                    product.price = Convert.ToInt32(columns[4]);
                    product.purchase_price = Convert.ToInt32(columns[5]);
                    product.tax = Convert.ToByte(columns[6]);
                    product.stock = Convert.ToInt32(columns[7]);
                    product.point_order = Convert.ToInt32(columns[8]);
                    // attrib is fixed to 'N' for every imported row.
                    product.attrib = (byte)'N';
                    // change_price is true only when the lowercased column 9 equals the resource
                    // string.
                    product.change_price = columns[9].ToLower().Equals(StringTable.Get(687520885 ^ 687517877));
                    // Column 10 maps to a unit code: one resource string gives 'W', another gives
                    // 'Q', and anything else, including an empty cell, gives 'A'.
                    if (columns[10] == StringTable.Get(1079360118 ^ 1079359162))
                    {
                        product.unit = (byte)'W';
                    }
                    else if (columns[10] == StringTable.Get(unchecked(-(132719627)) ^ -132725439))
                    {
                        product.unit = (byte)'Q';
                    }
                    else
                    {
                        product.unit = (byte)'A';
                    }
                    products.Add(product);
                }
                return products;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                // Callers get null rather than the rows parsed so far, so one bad line rejects the
                // file, for example a non-numeric price or a line with fewer than eleven columns.
                return null;
            }
        }
    }
}
