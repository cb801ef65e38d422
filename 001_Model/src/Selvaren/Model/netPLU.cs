using System.Xml.Serialization;

namespace Selvaren.Model
{
    /// <summary>
    /// A product (PLU) kept in one memory slot of the scale. memory is 1-based and goes out on
    /// the wire as memory - 1.
    /// </summary>
    public class netPLU
    {
        public int memory;
        public int prod_id;
        public int price;
        public int discount;
        public string name;
        public string barcode;
        public byte unit;
        public byte attrib;
        public byte tax;
        public bool change_price;
        public int purchase_price;
        public int stock;
        public int point_order;
        public byte reserve;

        /// <summary>
        /// The zero-based view of memory.
        /// </summary>
        [XmlIgnore]
        public int plu_index
        {
            get { return memory - 1; }
            set { memory = value + 1; }
        }

        /// <summary>
        /// An unused slot at the given memory.
        /// </summary>
        public static netPLU BlankPLU(int memory)
        {
            netPLU plu = EmptyPLU();
            plu.memory = memory;
            return plu;
        }

        public static netPLU EmptyPLU()
        {
            return new netPLU { name = string.Empty, barcode = string.Empty };
        }
    }
}
