/*
 * Queries grouting daily detail rows from Oracle and returns them as a DataSet, in one of two
 * ways: by a comma-separated list of grouting daily IDs, or by an optional set of search fields.
 * Both public overloads start from the shared base SELECT, which already restricts rows to the
 * user's account, valid rows, and lines the user has purview over. Each overload then appends its
 * own AND conditions and ORDER BY to that base text, binds the parameters, and runs it on a
 * connection it opens and closes itself.
 */
using System;
using System.Text;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using System.Collections.Generic;
using Brisalin.LANLEVO.PRD.Service.DataModels;
namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// Stateless holder for the grouting detail queries; no data is shared between calls, as each
    /// call builds its own SQL and connection.
    /// </summary>
    public static class PMModuleLogicNew
    {
        #region FPM0101注浆明细查询
        /// <summary>
        /// 联机查询
        /// </summary>
        /// <param name="ids">注浆日报ID字符串（逗号分隔）</param>
        /// <param name="user">当前用户</param>
        /// <returns>联机详情</returns>
        public static DataSet GetFPM0101SData(string ids, SUserInfo user)
        {
            // A new connection is created per call; the finally block closes it, so callers never
            // manage it.
            IDBConnection db = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                //打开数据库连接
                db.Open();
                List<OracleParameter> listParam = new List<OracleParameter>();

                // The base text ends inside a WHERE clause, so every condition appended below must
                // begin with AND; the two parameters added next bind the placeholders in that base
                // text.
                StringBuilder sbSql = new StringBuilder(GetFPM0101SSQL());
                listParam.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                listParam.Add(new OracleParameter(":UPUserId", OracleDbType.Int32, user.UserID, ParameterDirection.Input));
                // A blank or whitespace-only ids value adds no ID filter, so every row the base
                // query allows is returned.
                if (!string.IsNullOrWhiteSpace(ids))
                {
                    // Wrapping in commas makes INSTR match whole IDs only: "12,3" becomes
                    // ",12,3,", so ID 3 finds ",3," but ID 2 looks for ",2," and is not matched.
                    ids = "," + ids + ",";
                    sbSql.Append(" AND INSTR(:GroutingDailyIDs, ',' || GDD.GroutingDailyID || ',') > 0");
                    listParam.Add(new OracleParameter(":GroutingDailyIDs", OracleDbType.Varchar2, ids, ParameterDirection.Input));
                }
                // Ordered by line first, then date; the search overload orders by date first.
                sbSql.Append(" ORDER BY GDD.GroutingLineCode, GDD.GroutingDate, GDD.GroutingDailyID, GDD.GroutingMouldCode");
                return db.GetSqlResultToDs(sbSql.ToString(), listParam.ToArray());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Checked because Open may have thrown before the connection reached the Open
                // state.
                if (db.ConnState == ConnectionState.Open)
                {
                    db.Close();
                }
            }
        }


        /// <summary>
        /// 联机查询
        /// </summary>
        /// <param name="se">查询条件</param>
        /// <param name="user">当前用户</param>
        /// <returns>联机详情</returns>
        public static DataSet GetFPM0101SData(FPM0101_SE se, SUserInfo user)
        {
            IDBConnection db = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

            try
            {
                //打开数据库连接
                db.Open();
                List<OracleParameter> listParam = new List<OracleParameter>();

                StringBuilder sbSql = new StringBuilder(GetFPM0101SSQL());
                listParam.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                listParam.Add(new OracleParameter(":UPUserId", OracleDbType.Int32, user.UserID, ParameterDirection.Input));
                // A null se skips all optional filters and returns everything allowed by the
                // account and purview conditions.
                if (se != null)
                {
                    if (!string.IsNullOrEmpty(se.GroutingLineCode))
                    {
                        // INSTR greater than zero means the column contains the entered text
                        // anywhere, so "A1" matches "LA12"; the text filters below work the same
                        // way.
                        sbSql.Append(" AND INSTR(GDD.GroutingLineCode, :GroutingLineCode) > 0");
                        listParam.Add(new OracleParameter(":GroutingLineCode", OracleDbType.NVarchar2, se.GroutingLineCode, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GroutingLineName))
                    {
                        sbSql.Append(" AND INSTR(GDD.GroutingLineName, :GroutingLineName) > 0");
                        listParam.Add(new OracleParameter(":GroutingLineName", OracleDbType.NVarchar2, se.GroutingLineName, ParameterDirection.Input));
                    }

                    // Mould type is filtered on the daily header table GD, not on the detail rows.
                    if (se.GMouldTypeID.HasValue)
                    {
                        sbSql.Append(" AND GD.GMouldTypeID = :GMouldTypeID");
                        listParam.Add(new OracleParameter(":GMouldTypeID", OracleDbType.Int32, se.GMouldTypeID.Value, ParameterDirection.Input));
                    }

                    // Both date bounds are optional and inclusive; giving only one leaves the
                    // range open on the other side.
                    if (se.GroutingDateBegin.HasValue)
                    {
                        sbSql.Append(" AND GDD.GroutingDate >= :GroutingDateBegin");
                        listParam.Add(new OracleParameter(":GroutingDateBegin", OracleDbType.Date, se.GroutingDateBegin.Value, ParameterDirection.Input));
                    }

                    if (se.GroutingDateEnd.HasValue)
                    {
                        sbSql.Append(" AND GDD.GroutingDate <= :GroutingDateEnd");
                        listParam.Add(new OracleParameter(":GroutingDateEnd", OracleDbType.Date, se.GroutingDateEnd.Value, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GroutingMouldCode))
                    {
                        sbSql.Append(" AND INSTR(GDD.GroutingMouldCode, :GroutingMouldCode) > 0");
                        listParam.Add(new OracleParameter(":GroutingMouldCode", OracleDbType.NVarchar2, se.GroutingMouldCode, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GoodsCode))
                    {
                        sbSql.Append(" AND INSTR(GDD.GoodsCode, :GoodsCode) > 0");
                        listParam.Add(new OracleParameter(":GoodsCode", OracleDbType.NVarchar2, se.GoodsCode, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.GoodsName))
                    {
                        sbSql.Append(" AND INSTR(GDD.GoodsName, :GoodsName) > 0");
                        listParam.Add(new OracleParameter(":GoodsName", OracleDbType.NVarchar2, se.GoodsName, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.Remarks))
                    {
                        sbSql.Append(" AND INSTR(GDD.Remarks, :Remarks) > 0");
                        listParam.Add(new OracleParameter(":Remarks", OracleDbType.NVarchar2, se.Remarks, ParameterDirection.Input));
                    }

                    // Flags are exact matches rather than substring matches, bound as Char.
                    if (!string.IsNullOrEmpty(se.GroutingFlag))
                    {
                        sbSql.Append(" AND GDD.GroutingFlag = :GroutingFlag");
                        listParam.Add(new OracleParameter(":GroutingFlag", OracleDbType.Char, se.GroutingFlag, ParameterDirection.Input));
                    }

                    if (!string.IsNullOrEmpty(se.ScrapFlag))
                    {
                        sbSql.Append(" AND GDD.ScrapFlag = :ScrapFlag");
                        listParam.Add(new OracleParameter(":ScrapFlag", OracleDbType.Char, se.ScrapFlag, ParameterDirection.Input));
                    }
                }
                // To add a filter, append its condition and its parameter together, so the
                // parameter list keeps the same order as the placeholders in the text.
                sbSql.Append(" ORDER BY GDD.GroutingDate, GDD.GroutingLineCode, GDD.GroutingDailyID, GDD.GroutingMouldCode");
                return db.GetSqlResultToDs(sbSql.ToString(), listParam.ToArray());
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (db.ConnState == ConnectionState.Open)
                {
                    db.Close();
                }
            }
        }

        /// <summary>
        /// 表头SQL
        /// </summary>
        /// <returns>联机表头SQL</returns>
        private static string GetFPM0101SSQL()
        {
            // Inner joins drop detail rows with no matching mould type, mould status, or creating
            // user; left joins keep rows with no product or no no-grouting reason, giving null
            // BarCode or NoGroutingRreason. A detail row with several TP_PM_GroutingProduct rows
            // appears once per product. The EXISTS clause keeps only lines for which the user
            // holds a purview entry of type '6'.
            string strSql = @"SELECT GDD.GroutingDailyDetailID,
       GDD.GroutingDailyID,
       GDD.GroutingLineDetailID,
       GDD.GroutingLineID,
       GDD.GroutingLineCode,
       GDD.GroutingLineName,
       GDD.GroutingDate,
       GDD.UserCode,
       GDD.GoodsCode,
       GDD.GoodsName,
       GDD.GroutingMouldCode,
       GMS.GMouldStatusName,
       GDD.GroutingFlag,
       DD.DictionaryValue AS NoGroutingRreason,
       GDD.GroutingCount,
       GDD.ScrapFlag,
       GDD.Remarks,
       GMT.GMouldTypeName,
       GP.BarCode,
       GDD.CreateTime,
       U.UserName AS Createuser
  FROM TP_PM_GroutingDailyDetail GDD
 INNER JOIN TP_PM_GroutingDaily GD
    ON GD.GroutingDailyID = GDD.GroutingDailyID
 INNER JOIN TP_MST_GMouldType GMT
    ON GD.GMouldTypeID = GMT.GMouldTypeID
  LEFT JOIN TP_PM_GroutingProduct GP
    ON GP.GroutingDailyDetailID = GDD.GroutingDailyDetailID
 INNER JOIN TP_SYS_GMouldStatus GMS
    ON GMS.GMouldStatusID = GDD.GMouldStatus
  LEFT JOIN TP_MST_DataDictionary DD
    ON DD.DictionaryID = GDD.NoGroutingRreason
 INNER JOIN TP_MST_User U
    ON U.UserID = GDD.CreateUserID
 WHERE GDD.AccountID = :AccountID
   AND GDD.ValueFlag = '1'
   AND EXISTS (SELECT UP.PurviewID
          FROM TP_MST_UserPurview UP
         WHERE UP.PurviewType = '6'
           AND UP.PurviewID = GDD.GroutingLineID
           AND UP.UserId = :UPUserId)";
            return strSql;
        }
        #endregion
    }
}
