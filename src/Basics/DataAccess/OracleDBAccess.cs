using System.Data;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Basics.DataAccess
{
    /// <summary>
    /// Oracle数据库访问：Open/Close为无事务连接，Connect/Disconnect为事务连接
    /// </summary>
    internal class OracleDBAccess : IDBConnection, IDBTransaction
    {
        private readonly OracleConnection connection;
        private readonly bool transactional;
        /// <summary>
        /// Null for non-transactional use and after Commit, Rollback or Disconnect. Commands are
        /// given this value as it stands.
        /// </summary>
        private OracleTransaction transaction;

        public OracleDBAccess(string connectionString, bool transactional)
        {
            connection = new OracleConnection(connectionString);
            this.transactional = transactional;
        }

        public ConnectionState ConnState => connection.State;

        public bool IgnoreCase { get; set; }

        public void Open()
        {
            connection.Open();
        }

        public void Close()
        {
            connection.Close();
        }

        public void Connect()
        {
            // 首次执行时已自动连接的，沿用当前事务
            if (connection.State == ConnectionState.Open)
            {
                // After Commit or Rollback the connection is still open, so this returns without
                // beginning a new transaction. Later statements then run without one until
                // Disconnect.
                return;
            }
            connection.Open();
            transaction = connection.BeginTransaction();
        }

        public void Disconnect()
        {
            // 未提交的事务随连接关闭而回滚
            transaction?.Dispose();
            // Cleared so that the next Connect, which reopens the connection, begins a new
            // transaction.
            transaction = null;
            connection.Close();
        }

        public void Commit()
        {
            // Needs a transaction begun by Connect or by a first statement, because the field is
            // null until then.
            transaction.Commit();
            transaction = null;
        }

        public void Rollback()
        {
            transaction?.Rollback();
            transaction = null;
        }

        public int ExecuteNonQuery(string sql, params IDataParameter[] parameters)
        {
            return CreateCommand(sql, parameters).ExecuteNonQuery();
        }

        public DataSet GetSqlResultToDs(string sql, params IDataParameter[] parameters)
        {
            DataSet ds = new DataSet();
            new OracleDataAdapter(CreateCommand(sql, parameters)).Fill(ds);
            return ds;
        }

        public DataTable GetSqlResultToDt(string sql, params IDataParameter[] parameters)
        {
            // 返回不属于任何DataSet的无名表，调用方可把它加入自己的DataSet
            DataSet ds = GetSqlResultToDs(sql, parameters);
            DataTable dt = ds.Tables[0];
            // A DataTable can belong to only one DataSet, and adding it to a second one throws.
            // Removing it here lets the caller add it elsewhere.
            ds.Tables.Remove(dt);
            dt.TableName = string.Empty;
            return dt;
        }

        public string GetSqlResultToStr(string sql, params IDataParameter[] parameters)
        {
            object result = GetSqlResultToObj(sql, parameters);
            // ExecuteScalar gives null when no row comes back and DBNull.Value for a null column.
            // DBNull's ToString is also empty, so both cases end as an empty string.
            return result == null ? string.Empty : result.ToString();
        }

        public object GetSqlResultToObj(string sql, params IDataParameter[] parameters)
        {
            return CreateCommand(sql, parameters).ExecuteScalar();
        }

        public DataSet ExecStoredProcedure(string procedureName, params IDataParameter[] parameters)
        {
            OracleCommand command = CreateCommand(procedureName, parameters);
            // The name passed in is set as CommandText and called as a stored procedure, not run
            // as SQL text.
            command.CommandType = CommandType.StoredProcedure;
            DataSet ds = new DataSet();
            new OracleDataAdapter(command).Fill(ds);
            return ds;
        }

        private OracleCommand CreateCommand(string sql, IDataParameter[] parameters)
        {
            // 未连接时首次执行自动连接：事务连接开始事务，无事务连接只打开
            if (connection.State != ConnectionState.Open)
            {
                if (transactional)
                {
                    Connect();
                }
                else
                {
                    connection.Open();
                }
            }
            // For non-transactional use the transaction is null, so the command runs outside any
            // transaction.
            OracleCommand command = new OracleCommand(sql, connection) { Transaction = transaction };
            // A null array adds no parameters.
            if (parameters != null)
            {
                // Each entry is cast to OracleParameter, so any other IDataParameter type throws
                // InvalidCastException. Null entries are skipped.
                foreach (OracleParameter p in parameters)
                {
                    if (p != null)
                    {
                        command.Parameters.Add(p);
                    }
                }
            }
            return command;
        }
    }
}
