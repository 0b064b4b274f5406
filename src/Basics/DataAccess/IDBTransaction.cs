using System.Data;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// 数据库连接（事务）：从Connect到Commit或Rollback，所有语句在同一事务中执行
    /// </summary>
    public interface IDBTransaction
    {
        /// <summary>
        /// 连接状态
        /// </summary>
        ConnectionState ConnState { get; }

        /// <summary>
        /// 查询时是否忽略大小写
        /// </summary>
        bool IgnoreCase { get; set; }

        void Connect();

        void Disconnect();

        /// <summary>
        /// Needs a transaction in progress, begun by Connect or by the first statement.
        /// </summary>
        void Commit();

        /// <summary>
        /// Does nothing when no transaction is in progress.
        /// </summary>
        void Rollback();

        /// <summary>
        /// Returns the number of rows affected.
        /// </summary>
        int ExecuteNonQuery(string sql, params IDataParameter[] parameters);

        DataSet GetSqlResultToDs(string sql, params IDataParameter[] parameters);

        DataTable GetSqlResultToDt(string sql, params IDataParameter[] parameters);

        string GetSqlResultToStr(string sql, params IDataParameter[] parameters);

        object GetSqlResultToObj(string sql, params IDataParameter[] parameters);

        DataSet ExecStoredProcedure(string procedureName, params IDataParameter[] parameters);
    }
}
