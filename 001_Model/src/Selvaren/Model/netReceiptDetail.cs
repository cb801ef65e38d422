/*
 * Holds one receipt line item, with money, quantity and discount kept as scaled integers. Create
 * splits a newline-separated record into nine fields and passes them to the constructor. The
 * constructor parses them, derives Total_price and Total_discount from price, quantity and
 * discount, and falls back to an error row if any step fails. GetWithComma turns the stored
 * integers back into decimal text as one CSV row whose eleven columns follow GetHeaderComma.
 */
using System;
using System.Text;

namespace Selvaren.Model
{
    public class netReceiptDetail
    {
        private int serialNo;
        private int receiptNo;
        private int productId;
        private string name;
        private int price;
        private int discount;
        private int totalDiscount;
        private int pluTax;
        private int totalDetailTax;
        private int weightQuantity;
        private byte unit;
        private int totalPrice;

        /// <summary>
        /// Detail row number from zero.
        /// </summary>
        public int Serial_no
        {
            get { return serialNo; }
            set { serialNo = value; }
        }

        /// <summary>
        /// Receipt number from one.
        /// </summary>
        public int Receipt_no
        {
            get { return receiptNo; }
            set { receiptNo = value; }
        }

        /// <summary>
        /// PLU number
        /// </summary>
        public int Product_id
        {
            get { return productId; }
            set { productId = value; }
        }

        /// <summary>
        /// PLU name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Price in base unit (10^-2)
        /// </summary>
        public int Price
        {
            get { return price; }
            set { price = value; }
        }

        /// <summary>
        /// Discount in base unit (10^-6)
        /// </summary>
        public int Discount
        {
            get { return discount; }
            set { discount = value; }
        }

        /// <summary>
        /// Total Discount in (10^-6)
        /// </summary>
        public int Total_discount
        {
            get { return totalDiscount; }
            set { totalDiscount = value; }
        }

        /// <summary>
        /// Tax % 
        /// </summary>
        public int PluTax
        {
            get { return pluTax; }
            set { pluTax = value; }
        }

        /// <summary>
        /// Total TAX as  Product Tax
        /// </summary>
        public int Total_detail_tax
        {
            get { return totalDetailTax; }
            set { totalDetailTax = value; }
        }

        /// <summary>
        /// Weight quantity in base unit (10^-3)
        /// </summary>
        public int Weight_quantity
        {
            get { return weightQuantity; }
            set { weightQuantity = value; }
        }

        /// <summary>
        /// [Q | W]. Q=Not Weight, W=Weight
        /// </summary>
        public byte Unit
        {
            get { return unit; }
            set { unit = value; }
        }

        /// <summary>
        /// Total Price in base unit (10^-2)
        /// </summary>
        public int Total_price
        {
            get { return totalPrice; }
            set { totalPrice = value; }

        }

        /// <summary>
        /// Add Comma "," to all fields.
        /// </summary>
        public string GetWithComma()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Serial_no.ToString());
            sb.Append(",");
            sb.Append(Receipt_no.ToString());
            sb.Append(",");
            sb.Append(Name);
            sb.Append(",");
            sb.Append(Product_id.ToString());
            sb.Append(",");
            // Weighed quantities are grams (10^-3), counted ones whole items; prices are 10^-2.
            sb.Append((Unit == 'W' ? Weight_quantity / 1000m : Weight_quantity).ToString("0.000"));
            sb.Append(",");
            // Dividing by 100m keeps the cents exact, so 12345 prints as 123.45.
            sb.Append((Price / 100m).ToString("0.00"));
            sb.Append(",");
            sb.Append((Total_price / 100m).ToString("0.00"));
            sb.Append(",");
            // One discount column, like the header.
            if (Discount == 0)
                sb.Append('0');
            else
                sb.Append(Discount.ToString("0.00000000") + "%");
            sb.Append(",");
            // Unit is written back as its character, such as W or Q, not as the byte number.
            sb.Append((char)Unit);
            sb.Append(",");
            // Two tax columns, tax and tax amount, like the header.
            if (PluTax == 0)
                sb.Append("0,0");
            else
            {
                // Both tax values print as the stored integers with two zero decimals and a
                // percent sign, so a PluTax of 9 becomes 9.00%. Total_detail_tax appears only on
                // this branch, when PluTax is non-zero.
                sb.Append(PluTax.ToString("0.00") + "%");
                sb.Append(",");
                sb.Append(Total_detail_tax.ToString("0.00") + "%");
            }
            return sb.ToString();
        }
        /// <summary>
        /// Serial_no is converted before the try block, so a non-numeric serial number throws out
        /// of the constructor instead of producing the error row.
        /// </summary>
        public netReceiptDetail(int receipt_no, string serial_no, string product_id, string name, string price, string weight_quantity, string unit, string discount, string tax, string total_detail_tax)
        {

            Serial_no = Convert.ToInt32(serial_no);
            Receipt_no = receipt_no;
            long disc = 0;
            long qnt = 0;
            long cost = 0;
            try
            {
                Product_id = Convert.ToInt32(product_id);
                Discount = Convert.ToInt32(discount);
                Name = name;
                Price = Convert.ToInt32(price);
                qnt = Weight_quantity = Convert.ToInt32(weight_quantity);
                // Price is widened to long to match qnt, so the product of two ints fits before
                // the scaling below.
                cost = Price * qnt;
                disc = qnt * Discount;
                // Weighed quantities are thousandths, so both totals are divided by 1000 with
                // truncation: price 25000 and weight 1500 give 37,500,000 / 1000 = 37500, that is
                // 375.00. An empty unit string throws here and lands in the catch.
                if (unit[0] == 'W')
                {
                    cost /= 1000;
                    disc /= 1000;
                }
                Total_discount = (int)disc;
                Total_price = (int)cost;
                Unit = Convert.ToByte(unit[0]);
                PluTax = Convert.ToInt32(tax);
                Total_detail_tax = Convert.ToInt32(total_detail_tax);
            }
            catch (Exception)
            {
                // Any parse failure marks the row with product id -2 and a fixed error name, and
                // zeroes quantity, price and unit. Fields assigned before the failing step, such
                // as Discount or the totals, keep their values.
                Product_id = -2;
                Name = "خطا در شماره محصول";
                Weight_quantity = 0;
                Price = 0;
                Unit = 0;
            }
        }

        /// <summary>
        /// Returns null unless the content splits into exactly nine newline-separated parts, so a
        /// trailing newline, which adds an empty tenth part, also yields null. The parts are taken
        /// in order as serial, product id, name, price, quantity, unit, discount, tax and tax
        /// amount.
        /// </summary>
        public static netReceiptDetail Create(int receipt_no, string content)
        {
            string[] detail = content.Split('\n');
            if (detail.Length == 9)
            {
                return new netReceiptDetail(receipt_no,detail[0],detail[1],detail[2],detail[3],detail[4],detail[5],detail[6],detail[7],detail[8]);
            }
            return null;
        }

        public static string GetHeaderComma()
        {
            return "num,r_num,name,id,weight,price,total price,discount,unit,tax,taxamount";

        }
    }
}
