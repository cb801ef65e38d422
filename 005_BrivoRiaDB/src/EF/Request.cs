using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrivoRia.DB.EF
{
    [Table("Request")]
    public class Request
    {
        /// <summary>
        /// Both collections start empty, so PLUs and per-workstation entries can be added to a new
        /// request at once.
        /// </summary>
        public Request()
        {
            this.Plus = new HashSet<Plu>();
            this.WorkstationRequests = new HashSet<WorkstationRequest>();
        }

        // Id: کلید اصلی
        public int Id { get; set; }
        /// <summary>
        /// RegisterDate is not nullable, so every request must be given a date.
        /// </summary>
        public DateTime RegisterDate { get; set; }

        public int RequestTypeId { get; set; }

        // کلید خارجی به جدول Plu
        public virtual ICollection<Plu> Plus { get; set; }

        // RequestType: کلید خارجی به جدول RequestType
        public virtual RequestType RequestType { get; set; }

        // کلید خارجی به جدول WorkstationRequest
        public virtual ICollection<WorkstationRequest> WorkstationRequests { get; set; }
    }
}
