/*
 * Runs the data layer against a live SQL Server, with every test first creating its own empty,
 * uniquely named database through NewDatabase. NewDatabase points both Global.ConnectionString and
 * DataAccess.ConnectionString at that database and opens one context so the migrations and seed
 * run. The tests then cover the seeded lookup rows, the generic repositories' add, query and
 * update paths, and how those repositories report failures. They also cover DataAccess's
 * workstation and invoice writes, including the rollback of a failing invoice, and the
 * DatabaseTools helpers that apply, drop and reseed. Because both connection strings are statics,
 * NewDatabase has to run before any repository or DataAccess call in a test.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;
using BrivoRia.DB.Classes;
using BrivoRia.DB.Data;
using BrivoRia.DB.EF;
using BrivoRia.DB.Repositories;
using Selvaren.Model;
using Selvaren.Service.Common;
using Xunit;

namespace BrivoRia.Tests
{
    /// <summary>
    /// Against the SQL Server stand-in that .ci/run starts (127.0.0.1,1433, login brivo/brivo).
    /// </summary>
    public class DatabaseTests
    {
        /// <summary>
        /// A new database, migrated and seeded by the program's first context.
        /// </summary>
        internal static string NewDatabase()
        {
            // Ten hex characters of a new Guid in "N" format give each test its own catalog, so
            // one test's rows do not show up in another's counts.
            string cs = "Data Source=127.0.0.1,1433;Initial Catalog=T" + Guid.NewGuid().ToString("N").Substring(0, 10) + ";User ID=brivo;Password=brivo";
            // Both statics are pointed at the new catalog, because these tests reach the database
            // both through EF contexts and through DataAccess.
            BrivoRia.DB.Classes.Global.ConnectionString = cs;
            DataAccess.ConnectionString = cs;
            // The first seed passes over the procedures that a new database lacks (DbConfiguration.Seed).
            using (var context = new BrivoRiaEntities()) context.RequestTypes.ToList();
            return cs;
        }

        [Fact]
        public void FirstContext_MigratesAndSeedsOnceAndASecondStartAddsNothing()
        {
            NewDatabase();
            using (var context = new BrivoRiaEntities())
            {
                // Ordering by Id checks that the seed assigns ids in this order, not only that
                // these titles exist.
                Assert.Equal(new[] { "Plu", "PluAll", "Time", "SystemSetting" }, context.RequestTypes.OrderBy(x => x.Id).Select(x => x.Title).ToArray());
                Assert.Equal(new[] { "New", "Ready", "Completed", "Error" }, context.RequestStatus.OrderBy(x => x.Id).Select(x => x.Title).ToArray());
            }
            using (var context = new BrivoRiaEntities())
            {
                // Initialize(true) forces the initializer to run again on a database that is
                // already seeded. The counts staying at 4 show that a second start adds no
                // duplicate rows.
                context.Database.Initialize(true);
                Assert.Equal(4, context.RequestTypes.Count());
                Assert.Equal(4, context.RequestStatus.Count());
            }
        }

        [Fact]
        public async Task Repositories_AddQueryUpdateAndReportFailures()
        {
            NewDatabase();
            var nodes = new WorkstationNodeRepository();
            // Each of the four add paths (single, range, async single, async range) must report
            // success. The fourth node's port 9000 sets up the filtered query below.
            Assert.True(nodes.Add(new WorkstationNode { Id = 1, IPAddress = "127.0.0.1", Port = 8899 }));
            Assert.True(nodes.AddRange(new[] { new WorkstationNode { Id = 2, IPAddress = "127.0.0.2", Port = 8899 } }));
            Assert.True(await nodes.AddAsync(new WorkstationNode { Id = 3, IPAddress = "127.0.0.3", Port = 8899 }));
            Assert.True(await nodes.AddRangeAsync(new[] { new WorkstationNode { Id = 4, IPAddress = "127.0.0.4", Port = 9000 } }));
            Assert.Equal(4, nodes.GetAll().Count());
            Assert.Equal(new[] { 4 }, nodes.GetAll(x => x.Port == 9000).Select(x => x.Id));

            // Reusing Id 1 breaks the key. The repository reports this by returning false and
            // keeping the failure text in LastError, not by throwing.
            Assert.False(nodes.Add(new WorkstationNode { Id = 1, IPAddress = "127.0.0.9", Port = 1 }));
            Assert.NotEmpty(nodes.LastError);

            var requests = new RequestRepository();
            var request = new Request { RegisterDate = new DateTime(2026, 12, 13, 10, 30, 0), RequestTypeId = (int)BrivoRia.DB.Data.RequestType.Time };
            Assert.True(requests.Add(request));
            // Add writes the database-generated Id back onto the passed entity, and the rows below
            // use that Id as their foreign key.
            Assert.True(request.Id > 0);
            Assert.Equal(request.RegisterDate, requests.GetAll(x => x.Id == request.Id).Single().RegisterDate);

            var pending = new WorkstationRequestRepository();
            Assert.True(pending.Add(new WorkstationRequest { WorkstationId = 1, RequestId = request.Id, RequestStatusId = (int)StatusType.Ready }));
            Assert.True(pending.Add(new WorkstationRequest { WorkstationId = 2, RequestId = request.Id, RequestStatusId = (int)StatusType.Ready }));
            pending.Update(new WorkstationRequest { WorkstationId = 1, RequestId = request.Id, RequestStatusId = (int)StatusType.New });
            // UpdateAsync and UpdateStatus return the number of rows changed, which is 1 for a
            // matching workstation and request pair.
            Assert.Equal(1, await pending.UpdateAsync(new WorkstationRequest { WorkstationId = 2, RequestId = request.Id, RequestStatusId = (int)StatusType.Error }));
            Assert.Equal(1, pending.UpdateStatus(1, request.Id, StatusType.Completed));
            // Workstation 1 ends Completed, because UpdateStatus ran after Update. Workstation 2
            // ends Error from UpdateAsync.
            var stored = pending.GetAll().OrderBy(x => x.WorkstationId).Select(x => x.RequestStatusId).ToArray();
            Assert.Equal(new[] { (int)StatusType.Completed, (int)StatusType.Error }, stored);
        }

        [Fact]
        public void DataAccess_WorkstationsAndInvoices()
        {
            NewDatabase();
            Assert.True(DataAccess.AddWorkstation(7, "127.0.0.1", 8899));
            bool duplicate = true;
            // A duplicate workstation id makes AddWorkstation return false. Its error surfaces as
            // message-box text, collected here, which has to mention the PRIMARY KEY violation.
            var boxes = LibraryCallTests.AnswerMessageBoxes(() => duplicate = DataAccess.AddWorkstation(7, "127.0.0.2", 8899));
            Assert.False(duplicate);
            Assert.Contains("PRIMARY KEY", string.Join(" ", boxes));
            // ReadWorkstations yields (id, address, port) tuples, and only the first add was
            // stored.
            Assert.Equal(new[] { Tuple.Create(7, "127.0.0.1", 8899) }, DataAccess.ReadWorkstations());
            Assert.True(DataAccess.DeleteWorkstation(7));
            Assert.Empty(DataAccess.ReadWorkstations());

            var header = new netReceiptHeader();
            // The header is a newline-separated record in the field order Parse reads; the out
            // value is not needed here.
            Assert.True(netReceiptHeader.Parse(ref header, "\nali\n7\n3\n1402/7/5,10:30\nshop\n2\n0\n3750\n1500\n1\n0\n9\n1\n3\n1", out _));
            var details = new List<netReceiptDetail>
            {
                netReceiptDetail.Create(3, "0\n12\n" + new string('x', 35) + "\n2500\n1500\nW\n0\n9\n33"),
                netReceiptDetail.Create(3, "1\n13\nbread\n400\n3\nQ\n0\n0\n0"),
            };
            Assert.True(DataAccess.InsertInvoice("127.0.0.1", header, details));
            // The same header inserted twice gives two header rows, and this second call carries
            // only the first line.
            Assert.True(DataAccess.InsertInvoice("127.0.0.1", header, details.Take(1).ToList()));
            using (var context = new BrivoRiaEntities())
            {
                var headers = context.ReceiptHeaders.OrderBy(x => x.RowID).ToList();
                Assert.Equal(2, headers.Count);
                Assert.Equal(header.Receipt_time, headers[0].Receipt_time);
                // Item numbers are shifted up by one and the 35-character name is cut to 29
                // characters. Each Total_price matches the line's price and amount fields: 400
                // with 3 gives 1200, and 2500 with 1500 gives 3750.
                Assert.Equal(new[] { "1|xxxxxxxxxxxxxxxxxxxxxxxxxxxxx|W|3750", "2|bread|Q|1200" }, ReadLines(headers[0].RowID));
                Assert.Single(ReadLines(headers[1].RowID));
                int first = headers[0].RowID;
                Assert.Equal(2, context.ReceiptDetails.Where(x => x.HeaderRowID == first).ToList().Count);
            }

            // A line that fails takes the header and the lines before it back with it.
            using (var connection = new SqlConnection(DataAccess.ConnectionString))
            using (var command = new SqlCommand("INSERT INTO ReceiptDetail (HeaderRowID, Item_no, Product_id) VALUES (@id, 2, 0)", connection))
            {
                // This relies on the next header getting RowID 3. The pre-inserted item 2 then
                // collides with the invoice's second line.
                command.Parameters.AddWithValue("@id", 3);
                connection.Open();
                command.ExecuteNonQuery();
            }
            // The header count stays at 2 and header 3 keeps only the pre-inserted line, so the
            // header and the first line were rolled back together.
            Assert.False(DataAccess.InsertInvoice("127.0.0.1", header, details));
            using (var context = new BrivoRiaEntities())
            {
                Assert.Equal(2, context.ReceiptHeaders.Count());
                Assert.Equal(1, context.ReceiptDetails.Count(x => x.HeaderRowID == 3));
            }
        }

        /// <summary>
        /// Reads a header's lines by plain SQL as Item_no|Name|Unit|Total_price, ordered by item
        /// number. Item_no is read with GetByte, so the column has to be tinyint or the read
        /// throws.
        /// </summary>
        static List<string> ReadLines(int headerRowId)
        {
            var lines = new List<string>();
            using (var connection = new SqlConnection(DataAccess.ConnectionString))
            using (var command = new SqlCommand("SELECT Item_no, Name, Unit, Total_price FROM ReceiptDetail WHERE HeaderRowID = @id ORDER BY Item_no", connection))
            {
                command.Parameters.AddWithValue("@id", headerRowId);
                connection.Open();
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        lines.Add(reader.GetByte(0) + "|" + reader.GetString(1) + "|" + reader.GetString(2) + "|" + reader.GetInt32(3));
            }
            return lines;
        }

        /// <summary>
        /// A minimal migration that adds a Note table, used to check that DatabaseTools and
        /// RunMigration apply and reverse a migration.
        /// </summary>
        public class NoteMigration : DbMigration
        {
            public override void Up()
            {
                CreateTable("dbo.Note", c => new { Id = c.Int(nullable: false, identity: true), Text = c.String(maxLength: 40) }).PrimaryKey(t => t.Id);
            }

            public override void Down()
            {
                DropTable("dbo.Note");
            }
        }

        [Fact]
        public async Task DatabaseTools_MakeDropSeedAndRunMigration()
        {
            NewDatabase();
            // MakeAsync applies NoteMigration, so the insert and count below work against the new
            // table.
            await DatabaseTools.MakeAsync<BrivoRiaEntities, NoteMigration>();
            using (var context = new BrivoRiaEntities())
            {
                Assert.Equal(1, context.Database.ExecuteSqlCommand("INSERT INTO Note (Text) VALUES (N'a')"));
                Assert.Equal(1, context.Database.SqlQuery<int>("SELECT COUNT(*) FROM Note").Single());
            }
            await DatabaseTools.DropAsync<BrivoRiaEntities, NoteMigration>();
            using (var context = new BrivoRiaEntities())
            {
                // After DropAsync the table is gone, so querying it throws SqlException.
                Assert.Throws<SqlException>(() => context.Database.SqlQuery<int>("SELECT COUNT(*) FROM Note").Single());
                var migration = new NoteMigration();
                // Up has to be called first so the migration holds its operations; RunMigration
                // then applies them, leaving an empty table.
                migration.Up();
                context.RunMigration(migration);
                Assert.Equal(0, context.Database.SqlQuery<int>("SELECT COUNT(*) FROM Note").Single());

                // Emptying both lookup tables forces SeedDataAsync to insert them again.
                context.Database.ExecuteSqlCommand("DELETE FROM RequestStatus");
                context.Database.ExecuteSqlCommand("DELETE FROM RequestType");
            }
            await DatabaseTools.SeedDataAsync();
            using (var context = new BrivoRiaEntities())
            {
                Assert.Equal(4, context.RequestTypes.Count());
                // The reseeded status 1 carries this title, which differs from the "New" that the
                // first-context seed wrote, so the two seed paths write different titles.
                Assert.Equal("در صف", context.RequestStatus.Single(x => x.Id == 1).Title);
            }
        }
    }
}
