using BrivoRia.DB.EF;
using System.Collections.Generic;
using System.Data.Entity.Migrations;

namespace BrivoRia.DB.Migrations
{
    internal sealed class SeedConfiguration : DbMigrationsConfiguration<BrivoRiaEntities>
    {
        protected override void Seed(BrivoRiaEntities context)
        {
            List<RequestType> requestTypes = new List<RequestType>();
            requestTypes.Add(new RequestType() { Id = 1, Title = "خدمات فنی" });
            requestTypes.Add(new RequestType() { Id = 2, Title = "فاکتور" });


            List<RequestStatus> requestStatuses = new List<RequestStatus>();
            requestStatuses.Add(new RequestStatus() { Id = 1, Title = "جاری است" });
            requestStatuses.Add(new RequestStatus() { Id = 2, Title = "پایان کار" });
            requestStatuses.Add(new RequestStatus() { Id = 3, Title = "معطل است" });
            requestStatuses.Add(new RequestStatus() { Id = 4, Title = "بسته است" });



            // Entities are only queued on the context here, added or updated by their Ids; the
            // framework saves them after Seed returns.
            context.WorkstationNodes.AddOrUpdate(new WorkstationNode()
            {
                Id = 1,
                IPAddress = "127.0.0.1",
                Port = 8899
            });
            // With no identifier expression, AddOrUpdate matches on the primary key. A row with Id
            // 2 is updated in place, and any Id not yet stored is inserted.
            context.RequestStatus.AddOrUpdate(requestStatuses.ToArray());
            context.RequestTypes.AddOrUpdate(requestTypes.ToArray());

            // Runs after the entities are queued, so the base seed works on the same pending
            // context.
            base.Seed(context);

        }
    }
}
