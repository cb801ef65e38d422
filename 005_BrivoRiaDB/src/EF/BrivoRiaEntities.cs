/*
 * Entity Framework 6 context over the receipt, request, PLU, workstation and setting tables.
 * Constructing it swaps in Global.ConnectionString and registers a migrate-to-latest initializer
 * driven by DbConfiguration, so the first use brings the schema up to the current model and runs
 * its seed. OnModelCreating keeps singular table names and wires the one-to-many links, none of
 * them cascading on delete.
 */
using BrivoRia.DB.Classes;

using System.Data.Entity;

namespace BrivoRia.DB.EF {
  public class BrivoRiaEntities : DbContext {
    public BrivoRiaEntities()
      : base("name=BrivoRiaEntities") {
      // Overrides whatever the named config entry supplied, so Global.ConnectionString must be set
      // before the first context is created.
      Database.Connection.ConnectionString = Global.ConnectionString;
      Database.SetInitializer(new MigrateDatabaseToLatestVersion<BrivoRiaEntities, DbConfiguration>());
    }

    public virtual DbSet<Plu> Plus { get; set; }
    public virtual DbSet<ReceiptDetail> ReceiptDetails { get; set; }
    public virtual DbSet<ReceiptHeader> ReceiptHeaders { get; set; }
    public virtual DbSet<Request> Requests { get; set; }
    public virtual DbSet<RequestStatus> RequestStatus { get; set; }
    public virtual DbSet<RequestType> RequestTypes { get; set; }
    public virtual DbSet<WorkstationNode> WorkstationNodes { get; set; }
    public virtual DbSet<WorkstationRequest> WorkstationRequests { get; set; }
    public virtual DbSet<SystemSetting> SystemSettings { get; set; }

    protected override void OnModelCreating(DbModelBuilder modelBuilder) {
      // Tables take the class name as is; the view created in DbConfiguration.Seed reads from
      // WorkstationRequest, a name that exists only with this convention off.
      modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();

      // Fixed length plus non-Unicode maps Unit to char rather than nvarchar.
      modelBuilder.Entity<ReceiptDetail>()
          .Property(e => e.Unit)
          .IsFixedLength()
          .IsUnicode(false);

      modelBuilder.Entity<ReceiptHeader>()
          .Property(e => e.Workstation_ip)
          .IsFixedLength();

      // With cascade off, details must be removed before their header can be deleted; the same
      // holds for each required link below.
      modelBuilder.Entity<ReceiptHeader>()
          .HasMany(e => e.ReceiptDetails)
          .WithRequired(e => e.ReceiptHeader)
          .HasForeignKey(e => e.HeaderRowID)
          .WillCascadeOnDelete(false);

      modelBuilder.Entity<Request>()
          .HasMany(e => e.Plus)
          .WithRequired(e => e.Request)
          .WillCascadeOnDelete(false);

      modelBuilder.Entity<Request>()
          .HasMany(e => e.WorkstationRequests)
          .WithRequired(e => e.Request)
          .WillCascadeOnDelete(false);

      modelBuilder.Entity<RequestStatus>()
          .HasMany(e => e.WorkstationRequests)
          .WithRequired(e => e.RequestStatus)
          .HasForeignKey(e => e.RequestStatusId)
          .WillCascadeOnDelete(false);

      modelBuilder.Entity<RequestType>()
          .HasMany(e => e.Requests)
          .WithRequired(e => e.RequestType)
          .WillCascadeOnDelete(false);

      modelBuilder.Entity<WorkstationNode>()
          .HasMany(e => e.WorkstationRequests)
          .WithRequired(e => e.WorkstationNode)
          .HasForeignKey(e => e.WorkstationId)
          .WillCascadeOnDelete(false);

    }
  }
}
