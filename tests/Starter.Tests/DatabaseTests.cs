using Starter.Library.BO.Lib;
using Starter.Library.CO.Lib;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace Starter.Tests
{
    /// <summary>
    /// The local database's optimisation, as FrmSynchronize runs it
    /// </summary>
    [Collection("database")]
    public class DatabaseTests
    {
        [Fact]
        public void OptimisationRunsOnTheLocalDatabase()
        {
            Assert.True(DatabaseCO.TestConnection());
            Assert.Equal("SQL Server 2019", DatabaseCO.GetServerVersion());

            var database = new DbSqlServerBO();
            DatabaseCO.UpdateIndex(database);
            DatabaseCO.ShrinkDatabase(database, "StarterPdv");
            // Indexes fragmented above 30 should be none right after UpdateIndex. The column names
            // are still checked because callers read them.
            var indexes = DatabaseCO.GetFragmentedIndex(database, "StarterPdv", 30);
            database.Commit();

            Assert.Equal(0, indexes.Rows.Count);
            Assert.True(indexes.Columns.Contains("index_name") && indexes.Columns.Contains("table_name"));
        }

        [Fact]
        public void FailedCommandRollsBackItsTransactionAndNullParametersKeepTheirType()
        {
            Database.Reset();
            var database = new DbSqlServerBO();
            // With false the insert stays uncommitted. The failing command below rolls it back
            // together with its own work, so Key 50 is never stored.
            database.AddParam("Key", 50, DbType.Int16);
            database.ExecuteNonQuery("INSERT INTO [Internal] ([Key], [Value]) VALUES (@Key, 'x')", false);
            Assert.ThrowsAny<SqlException>(() => database.ExecuteNonQuery("INSERT INTO [Nothing] VALUES (1)"));
            Assert.Null(Database.Scalar("SELECT [Value] FROM [Internal] WHERE [Key] = 50"));

            // A null typed as Decimal comes back as DBNull. A null with no type comes back as an
            // empty string.
            database.AddParam("Discount", null, DbType.Decimal);
            database.AddParam("Filter", null);
            Assert.Equal(DBNull.Value, database.ExecuteScalar("SELECT @Discount", false));
            Assert.Equal("", database.ExecuteScalar("SELECT @Filter"));
        }

        [Fact]
        public void ConnectionTestFailsWhenTheLocalDatabaseDoesNotAnswer()
        {
            // the same settings, with SaleConnection pointing at a port where nothing answers
            var config = Path.Combine(Path.GetTempPath(), "starter-down.config");
            // Only the SaleConnection data source changes, to port 1499 where nothing listens. An
            // AppDomain caches its configuration, so a new domain is needed to load this file.
            File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace("Data Source=127.0.0.1;", "Data Source=127.0.0.1,1499;"));
            var domain = AppDomain.CreateDomain("down", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                var probe = (ConnectionProbe)domain.CreateInstanceAndUnwrap(typeof(ConnectionProbe).Assembly.FullName, typeof(ConnectionProbe).FullName);
                Assert.False(probe.TestConnection());
            }
            finally { AppDomain.Unload(domain); }
        }
    }

    /// <summary>
    /// MarshalByRefObject makes the call run inside the other domain, with that domain's
    /// configuration.
    /// </summary>
    public sealed class ConnectionProbe : MarshalByRefObject
    {
        public bool TestConnection() => DatabaseCO.TestConnection();
    }
}
