/*
 * Holds one status a workstation request can have. Each status has a fixed Id and a short title,
 * and links to the WorkstationRequest rows that use it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrivoRia.DB.EF
{
    public class RequestStatus
    {
        public RequestStatus()
        {
            this.WorkstationRequests = new HashSet<WorkstationRequest>();
        }

        // Id: کلید اصلی 
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }

        /// <summary>
        /// Title is required and may be at most 20 characters.
        /// </summary>
        [StringLength(20)]
        [Required]
        public string Title { get; set; }

        // کلید خارجی به جدول WorkstationRequest
        public virtual ICollection<WorkstationRequest> WorkstationRequests { get; set; }
    }
}
