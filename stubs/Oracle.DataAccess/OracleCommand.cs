// Stand-in for the Oracle client (Oracle.DataAccess.Client): command and adapter. Each statement
// is turned into SQL that PostgreSQL runs (OracleSql.cs) and handed on to Npgsql. Inside a
// transaction a failed statement is undone alone, as Oracle does, and the transaction goes on.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.DataAccess.Client
{
    public class OracleCommand
    {
        public OracleCommand(string cmdText, OracleConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public CommandType CommandType { get; set; } = CommandType.Text;

        public OracleConnection Connection { get; set; }

        public OracleTransaction Transaction { get; set; }

        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();

        public int ExecuteNonQuery()
        {
            List<string> into;
            string sql = OracleSql.Translate(CommandText, out into);
            return Run(sql, cmd =>
            {
                if (into.Count == 0)
                {
                    return cmd.ExecuteNonQuery();
                }
                // RETURNING ... INTO: the returned row fills the named output parameters.
                using (NpgsqlDataReader reader = cmd.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        for (int i = 0; i < into.Count; i++)
                        {
                            OracleParameter p = Parameters.First(x => string.Equals(x.BareName, into[i], StringComparison.OrdinalIgnoreCase));
                            p.Value = new OracleValue(reader.GetValue(i));
                        }
                    }
                    reader.Close();
                    return reader.RecordsAffected;
                }
            });
        }

        public object ExecuteScalar()
        {
            List<string> into;
            string sql = OracleSql.Translate(CommandText, out into);
            return Run(sql, cmd => cmd.ExecuteScalar());
        }

        internal int Fill(DataSet dataSet)
        {
            if (CommandType == CommandType.StoredProcedure)
            {
                return ExecuteProcedure(dataSet);
            }
            List<string> into;
            string sql = OracleSql.Translate(CommandText, out into);
            return Run(sql, cmd =>
            {
                int before = dataSet.Tables.Count;
                int rows = new NpgsqlDataAdapter(cmd).Fill(dataSet);
                for (int i = before; i < dataSet.Tables.Count; i++)
                {
                    UpperCaseColumns(dataSet.Tables[i]);
                }
                return rows;
            });
        }

        private T Run<T>(string sql, Func<NpgsqlCommand, T> work)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, Connection.Inner, Transaction?.Inner);
            foreach (OracleParameter p in Parameters)
            {
                // Parameters are matched here by name. The ODP.NET OracleCommand binds by position
                // unless BindByName is set to true.
                cmd.Parameters.Add(ToServer(p, new NpgsqlParameter { ParameterName = p.BareName }));
            }
            return Statement(() => work(cmd));
        }

        /// <summary>Inside a transaction a failed statement is undone alone, as in Oracle.</summary>
        private T Statement<T>(Func<T> work)
        {
            if (Transaction == null)
            {
                return work();
            }
            Transaction.Inner.Save("oracle_statement");
            try
            {
                T result = work();
                Transaction.Inner.Release("oracle_statement");
                return result;
            }
            catch (PostgresException)
            {
                Transaction.Inner.Rollback("oracle_statement");
                throw;
            }
        }

        /// <summary>
        /// Calls a procedure with its arguments in the order given (Oracle binds by position). Output
        /// parameters are passed as NULL and read back from the row that CALL returns; each RefCursor
        /// output is fetched into a table of the DataSet, in order.
        /// </summary>
        private int ExecuteProcedure(DataSet dataSet)
        {
            List<string> args = new List<string>();
            List<OracleParameter> outputs = new List<OracleParameter>();
            OracleTransaction own = Transaction == null ? Connection.BeginTransaction() : null;
            OracleTransaction tx = Transaction ?? own;
            try
            {
                NpgsqlCommand cmd = new NpgsqlCommand(null, Connection.Inner, tx.Inner);
                foreach (OracleParameter p in Parameters)
                {
                    if (p.Direction == ParameterDirection.Input)
                    {
                        // untyped, so that each takes the type the procedure declares
                        cmd.Parameters.Add(new NpgsqlParameter { NpgsqlDbType = NpgsqlDbType.Unknown, Value = p.ServerValue });
                        args.Add("$" + cmd.Parameters.Count);
                    }
                    else
                    {
                        // An InputOutput parameter also takes this branch and is passed as NULL,
                        // so its input value never reaches the procedure, whereas ODP.NET sends
                        // that value in.
                        outputs.Add(p);
                        args.Add("NULL");
                    }
                }
                cmd.CommandText = "CALL " + CommandText + "(" + string.Join(", ", args) + ")";
                int rows = Statement(() =>
                {
                    object[] values = new object[outputs.Count];
                    using (NpgsqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            for (int i = 0; i < outputs.Count && i < reader.FieldCount; i++)
                            {
                                values[i] = reader.GetValue(i);
                            }
                        }
                    }
                    int fetched = 0;
                    for (int i = 0; i < outputs.Count; i++)
                    {
                        outputs[i].Value = new OracleValue(values[i]);
                        if (outputs[i].OracleDbType == OracleDbType.RefCursor && values[i] is string portal)
                        {
                            DataTable table = new DataTable("Table" + (dataSet.Tables.Count == 0 ? "" : dataSet.Tables.Count.ToString()));
                            NpgsqlCommand fetch = new NpgsqlCommand("FETCH ALL FROM \"" + portal.Replace("\"", "\"\"") + "\"", Connection.Inner, tx.Inner);
                            fetched += new NpgsqlDataAdapter(fetch).Fill(table);
                            UpperCaseColumns(table);
                            dataSet.Tables.Add(table);
                        }
                    }
                    return fetched;
                });
                own?.Commit();
                return rows;
            }
            finally
            {
                own?.Dispose();
            }
        }

        /// <summary>
        /// A number goes as a number; anything else as untyped text that PostgreSQL converts to
        /// the type the statement needs, as Oracle converts implicitly.
        /// </summary>
        private static NpgsqlParameter ToServer(OracleParameter p, NpgsqlParameter target)
        {
            object v = p.Value is OracleValue ov ? ov.Value : p.Value;
            if (v is int || v is long || v is short || v is decimal || v is double || v is float)
            {
                target.NpgsqlDbType = NpgsqlDbType.Numeric;
                target.Value = Convert.ToDecimal(v);
            }
            else
            {
                target.NpgsqlDbType = NpgsqlDbType.Unknown;
                target.Value = p.ServerValue;
            }
            return target;
        }

        /// <summary>Oracle hands back unquoted column names in upper case.</summary>
        private static void UpperCaseColumns(DataTable table)
        {
            foreach (DataColumn column in table.Columns)
            {
                // Every column name is upper-cased here, quoted aliases included, while Oracle
                // returns quoted aliases with their case kept.
                column.ColumnName = column.ColumnName.ToUpperInvariant();
            }
        }
    }

    public class OracleDataAdapter
    {
        private readonly OracleCommand selectCommand;

        public OracleDataAdapter(OracleCommand selectCommand)
        {
            this.selectCommand = selectCommand;
        }

        public int Fill(DataSet dataSet)
        {
            return selectCommand.Fill(dataSet);
        }
    }
}
