/*
 * Holds one receipt's header row for the ReceiptHeader table, with the workstation IP, serial and
 * receipt numbers, time, user, totals and tax values. A header owns its ReceiptDetail rows through
 * the ReceiptDetails collection. The second constructor fills a new row from a received
 * netReceiptHeader and the sender's IP address.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrivoRia.DB.EF
{
    [Table("ReceiptHeader")]
    public class ReceiptHeader
    {
        /// <summary>
        /// Starts ReceiptDetails as an empty set, so detail rows can be added to a new header
        /// without a null check.
        /// </summary>
        public ReceiptHeader()
        {
            this.ReceiptDetails = new HashSet<ReceiptDetail>();
        }

        // RowID: کلیدد اصلی
        [Key]
        public int RowID { get; set; }

        /// <summary>
        /// Required, and at most 15 characters, which is just enough for a dotted IPv4 address such
        /// as 255.255.255.255.
        /// </summary>
        [Required]
        [StringLength(15)]
        public string Workstation_ip { get; set; }
        public int Serial_no { get; set; }
        public int Receipt_no { get; set; }
        public DateTime Receipt_time { get; set; }

        /// <summary>
        /// Gorfeh_name and User_name are both capped at 29 characters.
        /// </summary>
        [StringLength(29)]
        public string Gorfeh_name { get; set; }
        public byte? Workstation_number { get; set; }

        [StringLength(29)]
        public string User_name { get; set; }
        public byte? Invoice_type { get; set; }
        public int? Discount_supercharge { get; set; }
        public int? Total_amounts { get; set; }
        public int? Total_weights { get; set; }
        public int? Total_items { get; set; }
        public int? Total_tax { get; set; }
        public byte? Tax { get; set; }
        public int? Total_item_from_plu { get; set; }
        public string RFID { get; set; }

        // کلید خارجی به جدول ReceiptDetail
        public virtual ICollection<ReceiptDetail> ReceiptDetails { get; set; }
        /// <summary>
        /// Chains to this() so ReceiptDetails starts empty, then copies the header fields one by
        /// one. RowID, RFID and the detail rows are not set here and keep their defaults.
        /// </summary>
        public ReceiptHeader(string ipAddress, Selvaren.Model.netReceiptHeader header)
             : this()
        {
            Workstation_ip = ipAddress;
            // The value is cast to byte before it is stored.
            Workstation_number = (byte)header.Workstation_number;
            User_name = header.User_name;
            Total_weights = header.Total_weights;
            Total_tax = header.Total_tax;
            Total_item_from_plu = header.Total_item_from_plu;
            Total_items = header.Total_items;
            Total_amounts = header.Total_amounts;
            Tax = header.Tax;
            Serial_no = header.Serial_no;
            Receipt_time = header.Receipt_time;
            Receipt_no = header.Receipt_no;
            Invoice_type = header.Invoice_type;
            Gorfeh_name = header.Gorfeh_name;
            Discount_supercharge = header.Discount_supercharge;
        }
    }
}
