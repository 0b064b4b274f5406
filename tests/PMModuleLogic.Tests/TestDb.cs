using System;
using System.Data;
using System.Globalization;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PMModuleLogic.Tests
{
    /// <summary>
    /// The database that stubs/start-db.sh loads (BACKEND_DB names another one), and rows for the tests.
    /// </summary>
    public static class TestDb
    {
        public static readonly SUserInfo User = new SUserInfo { AccountID = 1, UserID = 1, UserCode = "U001" };

        static TestDb()
        {
            DataManager.ConnectionString = "Host=127.0.0.1;Port=5432;Username=backend;Password=backend;Database="
                + (Environment.GetEnvironmentVariable("BACKEND_DB") ?? "backend");
            // As the start: dates the code turns into text are read in the plant's culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("zh-CN");
        }

        /// <summary>Runs the statements, ';'-separated, in one transaction.</summary>
        public static void Exec(string sql)
        {
            IDBTransaction tr = ClsDbFactory.CreateDBTransaction();
            tr.Connect();
            try
            {
                tr.ExecuteNonQuery(sql);
                tr.Commit();
            }
            finally
            {
                tr.Disconnect();
            }
        }

        public static DataTable Query(string sql)
        {
            IDBConnection db = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            db.Open();
            try
            {
                return db.GetSqlResultToDt(sql);
            }
            finally
            {
                db.Close();
            }
        }
    }
}
