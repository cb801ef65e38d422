/*
 * Gives ReceiptHeader entities the inherited generic add and query operations.
 */
using BrivoRia.DB.EF;

namespace BrivoRia.DB.Repositories
{
    public class InvoiceHeaderRepository : RepositoryBase<ReceiptHeader>
    {

    }
}
