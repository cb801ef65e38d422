/*
 * Holds one workstation's network address and port for the WorkstationNode table, along with the
 * requests sent to that workstation through WorkstationRequest rows.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrivoRia.DB.EF
{
    [Table("WorkstationNode")]
    public class WorkstationNode
    {

        /// <summary>
        /// Starts WorkstationRequests as an empty set, so links can be added to a new node at once.
        /// </summary>
        public WorkstationNode()
        {
            this.WorkstationRequests = new HashSet<WorkstationRequest>();
        }

        // Id: کلید اصلی 
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int Id { get; set; }

        /// <summary>
        /// Required, with up to 20 characters for the address text.
        /// </summary>
        [StringLength(20)]
        [Required]
        public string IPAddress { get; set; }
        public int Port { get; set; }

        // کلید خارجی به جدول WorkstationRequest
        public virtual ICollection<WorkstationRequest> WorkstationRequests { get; set; }
    }
}
