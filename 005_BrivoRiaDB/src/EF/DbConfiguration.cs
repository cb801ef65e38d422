/*
 * Migration settings for BrivoRiaEntities, used by the initializer the context registers.
 * Automatic migrations may drop columns or tables to match the model. Seed runs after migrating,
 * but its body acts only when RequestTypes is empty, so the lookup rows, the view and the
 * procedure drops happen once per fresh database.
 */
using BrivoRia.DB.Data;

using System;
using System.Data.Entity.Migrations;
using System.Linq;

namespace BrivoRia.DB.EF {
  public class DbConfiguration :DbMigrationsConfiguration<BrivoRiaEntities> {
    public DbConfiguration() {
      AutomaticMigrationsEnabled = true;
      AutomaticMigrationDataLossAllowed = true;
    }

    protected override void Seed(BrivoRiaEntities context) {
      if (!context.RequestTypes.Any()) {
        // Ids 1 to 4 are set explicitly, and each Title is the enum member's name, e.g.
        // Data.RequestType.Plu gives "Plu".
        context.RequestTypes.AddRange(new[] { new RequestType() { Id = 1, Title = Data.RequestType.Plu.ToString() },
                                      new RequestType() { Id = 2, Title = Data.RequestType.PluAll.ToString() },
                                      new RequestType() { Id = 3, Title = Data.RequestType.Time.ToString() },
                                      new RequestType() { Id = 4, Title = Data.RequestType.SystemSetting.ToString() } });

        context.RequestStatus.AddRange(new[] { new RequestStatus() { Id = 1, Title = StatusType.New.ToString() },
                                       new RequestStatus() { Id = 2, Title = StatusType.Ready.ToString() },
                                       new RequestStatus() { Id = 3, Title = StatusType.Completed.ToString() },
                                       new RequestStatus() { Id = 4, Title = StatusType.Error.ToString() } });

        // WorkstationRequestRepository.UpdateStatus writes the status through this view.
        context.Database.ExecuteSqlCommand("CREATE VIEW WorkstationRequests AS SELECT WorkstationId, RequestId, RequestStatusId AS Status FROM WorkstationRequest");

        // Saved before the drops; a procedure that the database never had (error 3701) is passed
        // over, so the remaining drops still run.
        context.SaveChanges();

        String[] sql = new string[] {
            "Drop procedure  [SystemDatabaseManagement]",
            "Drop Procedure [UpdateRequests]",
            "Drop Procedure [TransferData]",
            "Drop procedure [TransferRequests]",
            "Drop procedure [TransferPlu]",
            "Drop procedure [UpdateTime]",
            "Drop procedure [UpdateSetting]",
        };

        // Each drop has its own try, so one missing procedure does not stop the rest; any other
        // SQL error propagates and ends the seed after the rows above are already saved.
        foreach (string item in sql) {
          try {
            context.Database.ExecuteSqlCommand(item);
          } catch (System.Data.SqlClient.SqlException ex) when (ex.Number == 3701) {
          }
        }
      }
    }
  }
}
