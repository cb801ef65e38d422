/*
 * Gives Plu entities the inherited generic add and query operations, nothing more.
 */
using BrivoRia.DB.EF;

namespace BrivoRia.DB.Repositories
{
    public class PluRepository : RepositoryBase<Plu>
    {
    }
}
