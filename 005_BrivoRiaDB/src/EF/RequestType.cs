/*
 * Holds one kind of request in the RequestType table. Each kind has a fixed Id, a short title, and
 * the Request rows of that type.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrivoRia.DB.EF
{
    [Table("RequestType")]
    public class RequestType
    {
        public RequestType()
        {
            Requests = new HashSet<Request>();
        }

        // Id: کلید اصلی 
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }

        /// <summary>
        /// Title is required, with a 20-character limit.
        /// </summary>
        [StringLength(20)]
        [Required]
        public string Title { get; set; }

        // کلید خارجی به جدول Request
        public virtual ICollection<Request> Requests { get; set; }
    }
}
