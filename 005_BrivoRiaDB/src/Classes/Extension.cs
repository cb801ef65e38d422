/*
 * Runs a migration's recorded operations immediately and synchronously against a context's
 * database, as an extension method on DbContext.
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.SqlServer;
using System.Reflection;

namespace BrivoRia.DB.Classes
{
    public static class Extension
    {
        /// <summary>
        /// The caller must call Up or Down on the migration first; otherwise no operations are
        /// recorded and nothing runs.
        /// </summary>
        public static void RunMigration(this DbContext context, DbMigration migration)
        {
            //reflection to get access to the protected Operations property
            PropertyInfo property = migration.GetType().GetProperty("Operations",
                BindingFlags.NonPublic | BindingFlags.Instance);
            if (property != null)
            {
                //Get the MigrationOperations
                IEnumerable<MigrationOperation> operations = property.GetValue(migration) as IEnumerable<MigrationOperation>;

                SqlServerMigrationSqlGenerator generator = new SqlServerMigrationSqlGenerator();
                IEnumerable<MigrationStatement> statements = generator.Generate(operations, "2008");

                foreach (MigrationStatement item in statements)
                {
                    // Each statement runs in order as soon as it is generated; an exception stops
                    // the remaining statements, and earlier ones stay applied.
                    context.Database.ExecuteSqlCommand(item.Sql);
                }
            }
        }
    }
}
