namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// 数据库访问对象工厂
    /// </summary>
    public static class ClsDbFactory
    {
        public static IDBConnection CreateDBConnection(DataBaseType dataBaseType, string connectionString)
        {
            // Flag false: statements run outside any transaction, and the first one opens the
            // connection if it is closed.
            return new OracleDBAccess(connectionString, false);
        }

        public static IDBTransaction CreateDBTransaction(DataBaseType dataBaseType, string connectionString)
        {
            // Flag true: the first statement or Connect begins a transaction.
            return new OracleDBAccess(connectionString, true);
        }

        public static IDBTransaction CreateDBTransaction()
        {
            // DataManager.ConnectionString is read on each call, so it must be set before the
            // first call.
            return CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
        }
    }
}
