using BrivoRia.DB.Data;
using BrivoRia.DB.EF;
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace BrivoRia.DB.Repositories
{
    /// <summary>
    /// Request rows per workstation, with full-row updates and a status-only update.
    /// </summary>
    public class WorkstationRequestRepository : RepositoryBase<WorkstationRequest>
    {
        /// <summary>
        /// Attaching and marking the entity Modified writes every column, so properties left unset
        /// on a detached item overwrite stored values.
        /// </summary>
        public override void Update(WorkstationRequest item)
        {
            using (var context = new BrivoRiaEntities())
            {
                context.WorkstationRequests.Attach(item);
                context.Entry(item).State = System.Data.Entity.EntityState.Modified;
                context.SaveChanges();
            }
        }
        public override async Task<int> UpdateAsync(WorkstationRequest item)
        {
            using (var context = new BrivoRiaEntities())
            {
                context.WorkstationRequests.Attach(item);
                context.Entry(item).State = System.Data.Entity.EntityState.Modified;
                return await context.SaveChangesAsync();
            }
        }
        /// <summary>
        /// Sets the status of the row matching both the request and the workstation and returns the
        /// number of rows updated (0 for a pair with no row), or -1 when the update fails.
        /// </summary>
        public int UpdateStatus(int workstationId, int requestId, StatusType status)
        {

            try
            {
                using (BrivoRiaEntities context = new BrivoRiaEntities())
                {
                    // The {0}..{2} placeholders become SQL parameters, so the values are not
                    // spliced into the command text.
                    string query = "update WorkstationRequests set Status={0} where RequestId={1} and WorkstationId={2} ";
                    return context.Database.ExecuteSqlCommand(query, (int)status, requestId, workstationId);
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }
    }
}
