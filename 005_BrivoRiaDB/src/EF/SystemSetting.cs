/*
 * Holds one stored set of workstation options for the SystemSetting table, such as login, beep,
 * tax and currency settings, tied to a request by its id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrivoRia.DB.EF
{
    [Table("SystemSetting")]
    public class SystemSetting
    {
        /// <summary>
        /// Identity key, so the database assigns Id when a row is inserted.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Key]
        public int Id { get; set; }
        /// <summary>
        /// A plain integer with no navigation property, so no link to Request is declared here.
        /// </summary>
        public int RequestId { get; set; }
        [StringLength(29)]
        public string GorfehName { get; set; }
        public int WorkstationNumber { get; set; }
        public bool AutoLogin { get; set; }
        public bool Beep { get; set; }
        public bool Tax { get; set; }
        /// <summary>
        /// TaxAmount is a byte, so it ranges from 0 to 255.
        /// </summary>
        public byte TaxAmount { get; set; }
        public byte Currency { get; set; }
    }
}
