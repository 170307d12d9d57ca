using Starter.Library.BO.Lib;
using Starter.Library.CO.Lib;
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
            var indexes = DatabaseCO.GetFragmentedIndex(database, "StarterPdv", 30);
            database.Commit();

            Assert.Equal(0, indexes.Rows.Count);
            Assert.True(indexes.Columns.Contains("index_name") && indexes.Columns.Contains("table_name"));
            Assert.Equal(3L, System.Convert.ToInt64(Database.Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'index' AND name LIKE 'IX_%'")));
        }
    }
}
