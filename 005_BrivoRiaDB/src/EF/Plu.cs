/*
 * Maps the Plu table: one row per request and memory slot, keyed by RequestId then Memory, holding
 * the item's name, price, unit, barcode and tax.
 */
namespace BrivoRia.DB.EF {
  using System;
  using System.ComponentModel.DataAnnotations;
  using System.ComponentModel.DataAnnotations.Schema;

  [Table("Plu")]
  public class Plu {
    /// <summary>
    /// Both key parts are supplied by the caller, not generated by the database.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [Column(Order = 0)]
    [Key]
    public int RequestId { get; set; }

    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [Column(Order = 1)]
    public int Memory { get; set; }

    [Required]
    [StringLength(29)]
    public string Name { get; set; }

    public int Price { get; set; }

    public int ProductId { get; set; }

    [Required]
    [StringLength(1)]
    public string Unit { get; set; }

    [StringLength(19)]
    public string Barcode { get; set; }

    public float Tax { get; set; }

    public virtual Request Request { get; set; }
  }
}
