// Stand-in for the Oracle client (Oracle.DataAccess.Client): connection and transaction over
// Npgsql against PostgreSQL 15 with orafce. The search path puts orafce's Oracle functions
// before PostgreSQL's own.
using System;
using System.Data;
using Npgsql;

namespace Oracle.DataAccess.Client
{
    /// <summary>
    /// Unlike the Oracle client's OracleConnection, which derives from DbConnection and so is
    /// IDisposable, this class has no Dispose and cannot stand in a using statement.
    /// </summary>
    public class OracleConnection
    {
        private const string SearchPath = "public,oracle,pg_catalog";

        public OracleConnection(string connectionString)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(connectionString);
            if (string.IsNullOrEmpty(builder.SearchPath))
            {
                builder.SearchPath = SearchPath;
            }
            Inner = new NpgsqlConnection(builder.ConnectionString);
        }

        internal NpgsqlConnection Inner { get; }

        public ConnectionState State => Inner.State;

        public void Open()
        {
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public OracleTransaction BeginTransaction()
        {
            return new OracleTransaction(Inner.BeginTransaction());
        }
    }

    public class OracleTransaction : IDisposable
    {
        internal OracleTransaction(NpgsqlTransaction inner)
        {
            Inner = inner;
        }

        internal NpgsqlTransaction Inner { get; }

        public void Commit()
        {
            Inner.Commit();
        }

        public void Rollback()
        {
            Inner.Rollback();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }
}
