/*
 * Applies or reverts an Entity Framework code migration straight against a context's database, and
 * seeds lookup rows. MakeAsync and DropAsync create the context and the migration through their
 * parameterless constructors. They call Up or Down so the migration records its operations, and
 * GetSql turns those operations into SQL Server statements. ExecuteSqlAsync then runs the
 * statements one at a time in order. SeedDataAsync separately inserts fixed request types and
 * statuses.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.SqlServer;
using System.Reflection;
using System.Threading.Tasks;
using BrivoRia.DB.EF;

namespace BrivoRia.DB.Classes
{
    public class DatabaseTools
    {
        #region Class in entity framework migrations 

        public static async Task MakeAsync<K, T>()
            where K : DbContext
            where T : DbMigration
        {
            using DbContext context = Activator.CreateInstance<K>();
            T migration = Activator.CreateInstance<T>();
            // Up only records operations on the migration object; nothing touches the database
            // until the generated SQL is executed below.
            migration.Up();
            List<string> sqls = GetSql(context, migration);
            await ExecuteSqlAsync(context, sqls);
        }
        public static async Task DropAsync<K, T>()
            where K : DbContext
            where T : DbMigration
        {
            using K context = Activator.CreateInstance<K>();
            T migration = Activator.CreateInstance<T>();
            // Down is skipped when the database does not exist, so dropping a missing database
            // does nothing instead of failing; MakeAsync has no such check.
            if (context.Database.Exists())
            {
                migration.Down();
                List<string> sqls = GetSql(context, migration);
                await ExecuteSqlAsync(context, sqls);
            }
        }

        private static async Task ExecuteSqlAsync(DbContext context, List<string> list)
        {
            // Statements are awaited one after another, so a later statement runs only after every
            // earlier one has finished; a failure stops the loop and earlier statements remain
            // applied.
            foreach (var item in list)
            {
                await ExecuteSql(context, item);
            }
        }

        /// <summary>
        /// انجام عملیات روی پایگاه داده
        /// </summary>
        private static async Task ExecuteSql(DbContext context, string sql)
        {
            try
            {
                await context.Database.ExecuteSqlCommandAsync(sql);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private static List<string> GetSql(DbContext context, DbMigration migration)
        {
            List<string> list = new List<string>();
            //reflection to get access to the protected Operations property
            PropertyInfo property = migration.GetType().GetProperty("Operations"
                , BindingFlags.NonPublic | BindingFlags.Instance);
            // If the migration type has no non-public instance Operations property, the list stays
            // empty and callers execute nothing.
            if (property != null)
            {
                //Get the MigrationOperations
                IEnumerable<MigrationOperation> operations = property.GetValue(migration) as IEnumerable<MigrationOperation>;

                SqlServerMigrationSqlGenerator generator = new SqlServerMigrationSqlGenerator();
                // The second argument is the provider manifest token, so the SQL is generated for
                // SQL Server 2008.
                IEnumerable<MigrationStatement> statements = generator.Generate(operations, "2008");

                foreach (MigrationStatement item in statements)
                {
                    list.Add(item.Sql);
                }
            }
            return list;
        }

        public static async Task SeedDataAsync()
        {
            using (BrivoRiaEntities context = new BrivoRiaEntities())
            {
                // Ids are set explicitly and titles come from the enum member names; for example,
                // Id 3 gets the title Time.
                List<RequestType> types = new List<RequestType>()
                {
                    new RequestType()
                    {
                        Id=1,
                        Title= Data.RequestType.Plu.ToString()
                    },
                    new RequestType()
                    {
                        Id=2,
                        Title=Data.RequestType.PluAll.ToString()
                    },
                    new RequestType()
                    {
                        Id=3,
                        Title           = Data.RequestType.Time.ToString()
                    },
                    new RequestType()
                    {
                        Id=4,
                        Title           = Data.RequestType.SystemSetting.ToString()
                    }
                };
                List<RequestStatus> status = new List<RequestStatus>()
                {
                    new RequestStatus()
                    {
                        Id=1,
                        Title="در صف"
                    },
                    new RequestStatus()
                    {
                        Id=2,
                        Title="انجام شده"
                    },
                    new RequestStatus()
                    {
                        Id=3,
                        Title="انجام نشده"
                    },
                    new RequestStatus()
                    {
                        Id=4,
                        Title="ناموفق"
                    }
                };
                // Both lists are queued and saved in a single SaveChangesAsync call, so the
                // statuses and types are written together or not at all.
                context.RequestStatus.AddRange(status);
                context.RequestTypes.AddRange(types);
                await context.SaveChangesAsync();
            }
        }
        #endregion
    }
}
