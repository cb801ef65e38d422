/*
 * Seeds the Entity Framework database with fixed lookup rows: two request types, four request
 * statuses and one workstation node, each given an explicit Id. Each title and the node's address
 * come from one helper call, each passed its own integer worked out inline. The rows are staged
 * with AddOrUpdate so that running migrations again updates them in place.
 */
#pragma warning disable 1591

using System.Data.Entity.Migrations;

namespace BrivoRia.DB.Migrations
{
    /// <summary>
    /// Migration settings for BrivoRiaEntities; the empty constructor leaves every base default
    /// unchanged.
    /// </summary>
    internal sealed class Configuration : System.Data.Entity.Migrations.DbMigrationsConfiguration<BrivoRia.DB.EF.BrivoRiaEntities>
    {
        public Configuration()
        {
        }

        /// <summary>
        /// Called by the migrator after migrations are applied, so it can run many times against
        /// the same database.
        /// </summary>
        protected override void Seed(BrivoRia.DB.EF.BrivoRiaEntities context)
        {
            // Request types are gathered into a list here and staged only near the end, after the
            // node and the statuses.
            System.Collections.Generic.List<BrivoRia.DB.EF.RequestType> requestTypes = new System.Collections.Generic.List<BrivoRia.DB.EF.RequestType>();
            requestTypes.Add(new BrivoRia.DB.EF.RequestType()
            {
                Id = 1,
                Title = RdUuBq4tlSZMtYoUP6w.nVLMGv4LBDDntYy8WTj.egAKmsnpLV(-1493020627 + 138836072 ^ -1354184657)
            });
            requestTypes.Add(new BrivoRia.DB.EF.RequestType()
            {
                Id = 2,
                Title = RdUuBq4tlSZMtYoUP6w.nVLMGv4LBDDntYy8WTj.egAKmsnpLV(~1246549739 ^ -1246549552)
            });
            System.Collections.Generic.List<BrivoRia.DB.EF.RequestStatus> requestStatuses = new System.Collections.Generic.List<BrivoRia.DB.EF.RequestStatus>();
            requestStatuses.Add(new BrivoRia.DB.EF.RequestStatus()
            {
                Id = 1,
                Title = RdUuBq4tlSZMtYoUP6w.nVLMGv4LBDDntYy8WTj.egAKmsnpLV(233583879 ^ 233584083)
            });
            requestStatuses.Add(new BrivoRia.DB.EF.RequestStatus()
            {
                Id = 2,
                Title = RdUuBq4tlSZMtYoUP6w.nVLMGv4LBDDntYy8WTj.egAKmsnpLV(unchecked(656730346 - -2066387853) ^ -1571849047)
            });
            requestStatuses.Add(new BrivoRia.DB.EF.RequestStatus()
            {
                Id = 3,
                Title = RdUuBq4tlSZMtYoUP6w.nVLMGv4LBDDntYy8WTj.egAKmsnpLV(1848533830 ^ 1848533930)
            });
            requestStatuses.Add(new BrivoRia.DB.EF.RequestStatus()
            {
                Id = 4,
                Title = RdUuBq4tlSZMtYoUP6w.nVLMGv4LBDDntYy8WTj.egAKmsnpLV(1026744489 ^ 1026744747)
            });
            // The single node gets Id 1 and port 8899; any later run overwrites the row with Id 1.
            context.WorkstationNodes.AddOrUpdate(new BrivoRia.DB.EF.WorkstationNode
            {
                Id = 1,
                IPAddress = RdUuBq4tlSZMtYoUP6w.nVLMGv4LBDDntYy8WTj.egAKmsnpLV(435777876 ^ 135256591 ^ 301378123),
                Port = 8899
            });
            // These lists are only staged on the context, added or updated by their Ids. Their rows
            // are written when the migrator saves after Seed returns.
            context.RequestStatus.AddOrUpdate(requestStatuses.ToArray());
            context.RequestTypes.AddOrUpdate(requestTypes.ToArray());
            // The base Seed is called last, after all rows are staged.
            base.Seed(context);
        }
    }
}
#pragma warning restore 1591
