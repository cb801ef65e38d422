/*
 * Gives WorkstationNode entities the inherited generic add and query operations.
 */
using BrivoRia.DB.EF;

namespace BrivoRia.DB.Repositories
{
    public class WorkstationNodeRepository : RepositoryBase<WorkstationNode>
    {
    }
}
