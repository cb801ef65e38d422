using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BrivoRia.DB.EF
{
    [Table("WorkstationRequest")]
    public class WorkstationRequest
    {
        // WorkstationId و RequestId: کلید مرکب
        // WorkstationId و RequestId: کلید خارجی 
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key, Column(Order = 0)]
        public int WorkstationId { get; set; }
        
        /// <summary>
        /// Both key values are assigned in code and must refer to an existing workstation and
        /// request.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key, Column(Order = 1)]
        public int RequestId { get; set; }

        // کلید خارجی به جدول Request
        public virtual Request Request { get; set; }

        // RequestStatusId: کلید خارجی به جدول RequestStatus
        public int RequestStatusId { get; set; }
        // کلید خارجی به جدول RequestStatus
        public virtual RequestStatus RequestStatus { get; set; }

        // کلید خارجی به جدول WorkstationNode
        public virtual WorkstationNode WorkstationNode { get; set; }

    }
}
