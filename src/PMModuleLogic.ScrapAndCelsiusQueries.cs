/*
 * Query helpers for production barcodes, scrap (loss) records, temperature check records and
 * per-user grouting counts. Each method opens its own Oracle connection, runs either one stored
 * procedure that returns a ref cursor or one or more SQL statements, and closes the connection in
 * a finally block. The methods share no state and need no call order. Two methods do more than one
 * lookup: GetInProductionAndProductionData assembles a multi-table DataSet with a fallback query,
 * and ScrapProductChack runs a chain of checks that returns a coded string.
 */
using System;
using System.Linq;
using System.Text;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using System.Data;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using System.Data.Common;


namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogic
    {
        #region GetBarCode 获取半成品登记界面条码号
        /// <summary>
        /// 获取半成品登记界面条码号
        /// </summary>
        /// <returns></returns>
        public static DataSet GetBarCode(GetBarCodeEntity gbEntity, SUserInfo user)
        {
            // The connection is created per call and is closed only in the finally block below, so
            // a returned DataSet never depends on this connection staying open.
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // The start and end dates bound the grouting date range. AccountID comes from the
                // calling user rather than the entity, so the caller's account always scopes the
                // result. The procedure's rows come back through the Out_Result ref cursor.
                IDataParameter[] idps = new OracleParameter[7] {
                new OracleParameter("In_GroutingLineCode", OracleDbType.Varchar2, gbEntity.GroutingLineCode, ParameterDirection.Input),
                new OracleParameter("In_GroutingLineDetailCode", OracleDbType.Varchar2, gbEntity.GroutingLineDetailCode, ParameterDirection.Input),
                new OracleParameter("In_GroutingUserCode", OracleDbType.Varchar2, gbEntity.GroutingUserCode, ParameterDirection.Input),
                new OracleParameter("In_GroutingDateS", OracleDbType.Date, gbEntity.GroutingDateS, ParameterDirection.Input),
                new OracleParameter("In_GroutingDateE", OracleDbType.Date, gbEntity.GroutingDateE, ParameterDirection.Input),
                new OracleParameter("In_AccountID",OracleDbType.Int32,user.AccountID,ParameterDirection.Input),
                new OracleParameter("Out_Result", OracleDbType.RefCursor, ParameterDirection.Output)};
                // The procedure's DataSet is returned as is, with no null or empty check, so
                // callers handle an empty or missing result themselves.
                return dbConn.ExecStoredProcedure("PRO_PM_GetBarCode", idps);
            }
            catch (Exception ex)
            {
                // The exception is rethrown unchanged, so callers see the same exception type. The
                // finally block still runs first.
                throw ex;
            }
            finally
            {
                // Close is called only when the state is Open. If Open itself threw, no close is
                // attempted.
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region GetInProductionAndProductionData 获取当前条码进度信息中心
        /// <summary>
        /// 获取当前条码进度信息中心
        /// </summary>
        /// <returns></returns>
        public static DataSet GetInProductionAndProductionData(string BarCode, SUserInfo sUserInfo)
        {
            // Tables are added one by one, so their indexes depend on which branch runs (see the
            // example at the return below).
            DataSet dataSet = new DataSet();
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                StringBuilder sql = new StringBuilder();
                // The constant endmode 1 marks rows that came from the in-production table.
                // ModelType is also exposed as ProcedureModelTypeID, next to the procedure code
                // and name from the join.
                sql.Append("Select inp.*, p.ProcedureCode,p.ProcedureName, inp.ModelType as ProcedureModelTypeID,1 as endmode from TP_PM_InProduction inp ");
                sql.Append(" inner join tp_pc_Procedure p on p.ProcedureID = inp.ProcedureID ");
                sql.Append(" where inp.Barcode=:Barcode and inp.ValueFlag=1");
                // This one parameter array is passed to all three queries, because each statement
                // binds only :Barcode.
                IDataParameter[] iProps = new OracleParameter[1]{new OracleParameter(":Barcode", OracleDbType.Varchar2, BarCode, ParameterDirection.Input)};


                DataTable dataTable = dbConn.GetSqlResultToDt(sql.ToString(), iProps);
                // A null table from the first query ends the method with null. An empty table
                // instead triggers the finished-product fallback.
                if (dataTable != null )
                {
                    if (dataTable.Rows.Count != 0)
                    {
                        // Rows were found in production, so the finished-product table is not
                        // queried at all.
                        dataSet.Tables.Add(dataTable);
                    }
                    else
                    {
                        //如在在制表中查询不到有效数据，则在成品表中查询
                        sql.Clear();
                        // The constant endmode 2 marks finished-product rows. Because the columns
                        // are fp.*, this table's shape differs from the in-production table.
                        sql.Append("Select fp.*,2 as endmode from TP_PM_FinishedProduct fp ");
                        sql.Append(" where fp.Barcode=:Barcode and fp.ValueFlag=1");
                        dataTable = dbConn.GetSqlResultToDt(sql.ToString(), iProps);
                        // An empty finished-product table is still added. Only a null result is
                        // skipped, and it does not abort the method.
                        if (dataTable != null)
                        {
                            dataSet.Tables.Add(dataTable);
                        }
                    }
                }
                else
                {
                    // This is the only early exit before the production-data query, so a failed
                    // first lookup returns null instead of a partial set.
                    return null;
                }

                // 序列号copy数据查询
                DataSet dtModelType = CommonModuleLogic.CommonModuleLogic.GetSysSettingBySettingType("S_PM_015", sUserInfo);
                string isSerialCopy = null;
                if (dtModelType != null && dtModelType.Tables.Count > 0 && dtModelType.Tables[0].Rows.Count > 0)
                {
                    // Concatenating with "" turns the value into a string. A DBNull setting value
                    // becomes an empty string, which is not "0".
                    isSerialCopy = dtModelType.Tables[0].Rows[0]["SettingValue"] + "";
                }

                sql.Clear();
                sql.Append("Select ProductionDataID,ProcedureID,ProcedureName,ProcedureCode from TP_PM_ProductionDataIn where Barcode=:Barcode and ValueFlag=1 ");
                // The MODELTYPE <> 5 filter applies only when the setting is exactly "0". A
                // missing setting leaves isSerialCopy null, so every active row is returned.
                if ("0" == isSerialCopy)
                {
                    sql.Append(" and MODELTYPE <> 5");
                }
                // Rows are returned in ProductionDataID order.
                sql.Append(" order by ProductionDataid");
                
                // The statement is rebuilt in the same StringBuilder (cleared above), and the same
                // :Barcode parameter is bound again.
                DataTable dataTableInLog = dbConn.GetSqlResultToDt(sql.ToString(), iProps);
                if (dataTableInLog != null)
                {
                    dataSet.Tables.Add(dataTableInLog);
                }
                else
                {
                    // A null result here discards the tables already collected, and the whole call
                    // returns null.
                    return null;
                }
                // Example: a barcode still in production gives Tables[0] with in-production rows
                // (endmode 1) and Tables[1] with production data. A barcode that was only finished
                // gives Tables[0] with finished-product rows (endmode 2) and Tables[1] with
                // production data.
                return dataSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region GetScrapProduct 获取报损产品信息
        /// <summary>
        /// 获取报损产品信息
        /// </summary>
        /// <returns></returns>
        public static DataSet GetScrapProduct(ScrapProductEntity selectProEntity, SUserInfo userInfo)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // Seventeen parameters, ending with the ref cursor. ScrapDate is sent as the range
                // start and ScrapDateEnd as the range end. The two user codes are bound as
                // NVarchar2 and the other text fields as Varchar2.
                IDataParameter[] idps = new OracleParameter[17] {
                new OracleParameter("in_ProductionLineCode", OracleDbType.Varchar2, selectProEntity.ProductionLineCode, ParameterDirection.Input),
                new OracleParameter("in_ProductionLineName", OracleDbType.Varchar2, selectProEntity.ProductionLineName, ParameterDirection.Input),
                new OracleParameter("in_ResponProcedureCode", OracleDbType.Varchar2, selectProEntity.ResponProcedureCode, ParameterDirection.Input),
                new OracleParameter("in_ResponProcedureName", OracleDbType.Varchar2, selectProEntity.ResponProcedureName, ParameterDirection.Input),
                new OracleParameter("in_ScrapProductID", OracleDbType.Int32, selectProEntity.ScrapProductID, ParameterDirection.Input),
                new OracleParameter("in_BarCode", OracleDbType.Varchar2, selectProEntity.BarCode, ParameterDirection.Input),
                new OracleParameter("in_ResponUserCode", OracleDbType.NVarchar2, selectProEntity.ResponUserCode, ParameterDirection.Input),
                new OracleParameter("in_GoodsCode", OracleDbType.Varchar2, selectProEntity.GoodsCode, ParameterDirection.Input),
                new OracleParameter("in_GoodsName", OracleDbType.Varchar2, selectProEntity.GoodsName, ParameterDirection.Input),
                new OracleParameter("in_Rreason", OracleDbType.Varchar2, selectProEntity.Rreason, ParameterDirection.Input),
                new OracleParameter("in_Remarks", OracleDbType.Varchar2, selectProEntity.Remarks, ParameterDirection.Input),
                new OracleParameter("in_ScrapDateStart", OracleDbType.Date, selectProEntity.ScrapDate, ParameterDirection.Input),
                new OracleParameter("in_ScrapDateEnd", OracleDbType.Date, selectProEntity.ScrapDateEnd, ParameterDirection.Input),
                new OracleParameter("in_AccountID", OracleDbType.Int32, userInfo.AccountID, ParameterDirection.Input),
                new OracleParameter("in_AuditStatus", OracleDbType.Int32, selectProEntity.AuditStatus, ParameterDirection.Input),
                new OracleParameter("in_GroutingUserCode", OracleDbType.NVarchar2, selectProEntity.GroutingUserCode, ParameterDirection.Input),
                new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output)};
                // The returned DataSet is whatever PRO_PM_GetScrapProduct yields, with the account
                // taken from the user info.
                return dbConn.ExecStoredProcedure("PRO_PM_GetScrapProduct", idps);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion


        #region GetScrapResponsibleByResponProcedureID 根据报损工序ID获取具有拆洗资格用户
        /// <summary>
        /// 根据报损工序ID获取具有拆洗资格用户
        /// </summary>
        /// <param name="ResponProcedureId"></param>
        /// <returns></returns>
        public static DataSet GetScrapResponsibleByResponProcedureID(int ResponProcedureId)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // The int id is appended as decimal text, so the statement has no bind variables,
                // and null is passed as the parameter list. Only rows with ValueFlag=1 are
                // returned.
                string selSql = @"Select * from TP_PM_ScrapResponsible where ValueFlag=1 and ResponProcedureID=" + ResponProcedureId;
                // The whole DataSet is returned, with its first table holding the matching rows.
                DataSet dataSet = dbConn.GetSqlResultToDs(selSql, null);
                return dataSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region GetScrapResponsibleBySPId 根据报损Id获取报损具有拆洗资格用户
        /// <summary>
        /// 根据报损Id获取报损具有拆洗资格用户
        /// </summary>
        /// <param name="SPId"></param>
        /// <returns></returns>
        public static DataSet GetScrapResponsibleBySPId(int SPId)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // The join adds userName. Because it is an inner join, any responsible row without
                // a matching user is left out. Unlike the lookup by procedure id, this query has
                // no ValueFlag filter.
                string selSql = @"Select sr.*,userinfo.userName from TP_PM_ScrapResponsible sr 
                        inner join TP_MST_User userinfo 
                        on sr.UserID = userinfo.UserID 
                        where ScrapProductID=" + SPId;
                DataSet dataSet = dbConn.GetSqlResultToDs(selSql, null);
                return dataSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region GetResponProcedureBySPId  根据报损Id获取报损工序数据
        /// <summary>
        /// 根据报损Id获取报损工序数据
        /// </summary>
        /// <param name="SPId"></param>
        /// <returns></returns>
        public static DataSet GetResponProcedureBySPId(int SPId)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // Only active (ValueFlag=1) responsibility procedures of the given scrap record
                // are returned.
                string selSql = @"Select * from TP_PM_ResponProcedure where ValueFlag=1 and ScrapProductID=" + SPId;
                DataSet dataSet = dbConn.GetSqlResultToDs(selSql, null);
                return dataSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion
        



        /// <summary>
        /// Checks whether a barcode may be reported as scrap, returning a coded string that the
        /// caller interprets. The checks run in order and stop at the first failure: "2" when there
        /// is no in-production row, "3:" plus the procedure name when the user lacks purview type
        /// 10 for that procedure, "4:" plus a message for a blocked procedure model type or a
        /// suspended product, and otherwise "1" or "0" based on the latest scrap record.
        /// </summary>
        public static string ScrapProductChack(string BarCode,SUserInfo sUserInfo)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // The scalar subquery yields 1 when the user has a purview type 10 row for this
                // procedure. A purviewid of -1 matches any procedure. When no such row exists, the
                // result is null. The left join keeps the in-production row even without a
                // procedure row.
                string sss = @"SELECT inp.procedureid
      ,p.procedurename
      ,p.MODELTYPE
      ,(SELECT 1
          FROM tp_mst_userpurview t
         WHERE t.purviewtype = 10
           AND t.userid = :userid
           AND (t.purviewid = -1 OR t.purviewid = inp.procedureid)
           AND rownum = 1) userpurview
  FROM tp_pm_inproduction inp
  LEFT JOIN tp_pc_procedure p
    ON p.procedureid = inp.procedureid
 WHERE inp.barcode = :barcode";

                // The user id and barcode are listed in the order they appear in the SQL. The
                // barcode is bound as NVarchar2 here, but as Varchar2 in the later checks.
                OracleParameter[] param = new OracleParameter[2] { new OracleParameter(":userid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input), 
                                                                   new OracleParameter(":barcode", OracleDbType.NVarchar2, BarCode, ParameterDirection.Input)
                };
                System.Data.DataTable eachResult = dbConn.GetSqlResultToDt(sss, param);

                // An empty or null result means the barcode is not in production, reported as "2".
                if (eachResult == null || eachResult.Rows.Count == 0)
                {
                    return "2";//无产品数据
                }

                // Only the first in-production row is examined, for purview, procedure name and
                // model type alike.
                object dbValue = eachResult.Rows[0]["userpurview"];
                if (dbValue == null || dbValue == DBNull.Value)
                {
                    // The procedure name follows the "3:" prefix so the caller can show which
                    // procedure the user lacks rights for.
                    return "3:" + eachResult.Rows[0]["procedurename"];
                }

                // MODELTYPE comes from the left-joined procedure. If it is DBNull, Convert.ToInt32
                // throws, and the exception reaches the catch and is rethrown.
                int modeltype = Convert.ToInt32(eachResult.Rows[0]["MODELTYPE"]);
                // Model types 1, 2, 3 and 6 return "4:" with the message that the product is in a
                // special procedure where it cannot be scrap-reported. Any other value falls
                // through to the suspension check.
                switch (modeltype)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 6:
                        return "4:该产品处于无法报损的特殊工序中";
                }

                //被挂起状态
                sss = @"SELECT 1 AS RES
  FROM TP_PM_PRODUCTSUSPEND PS
 INNER JOIN TP_PM_GROUTINGDAILYDETAIL GDD
    ON GDD.GROUTINGDAILYDETAILID = PS.GROUTINGDAILYDETAILID
 WHERE GDD.BARCODE = :Barcode";
                param = new OracleParameter[] { new OracleParameter(":Barcode", OracleDbType.Varchar2, BarCode, ParameterDirection.Input)};
                // A non-null scalar means a suspension row is joined to a grouting detail with
                // this barcode, so the product counts as suspended.
                dbValue = dbConn.GetSqlResultToObj(sss, param);
                if (dbValue != null)
                {
                    return "4:该产品被挂起";
                }

                // Selects the most recent scrap record by CreateTime among rows that are active,
                // have AuditStatus 0 or 1, and have recyclingflag 0. The same filters are repeated
                // on the outer query so that an inactive row sharing that timestamp is not picked.
                string sql = "select GoodsLevelTypeID,AuditStatus from TP_PM_ScrapProduct " +
                         " where BarCode=:BarCode1 " +
                         "and CreateTime=" +
                         "(select max(CreateTime) " +
                         " from TP_PM_ScrapProduct " +
                         " where BarCode=:BarCode2 and ValueFlag=1 and (AuditStatus = 0 or AuditStatus = 1) and recyclingflag=0 ) " +
                         " and ValueFlag=1 and (AuditStatus = 0 or AuditStatus = 1)  and recyclingflag=0" ;
                // The barcode is bound twice, once for the outer filter and once for the subquery,
                // in the order they appear.
                param = new OracleParameter[] { new OracleParameter(":BarCode1", OracleDbType.Varchar2, BarCode, ParameterDirection.Input),
                                                new OracleParameter(":BarCode2", OracleDbType.Varchar2, BarCode, ParameterDirection.Input)};
                System.Data.DataSet dts = dbConn.GetSqlResultToDs(sql, param);
                // No qualifying scrap record exists for the barcode, so "1" is returned.
                if (dts.Tables[0].Rows.Count == 0)
                {
                    return "1";
                }

                // Example: if the latest record has GoodsLevelTypeID 9 and AuditStatus 1, the
                // result is "1". The same level with AuditStatus 0, or any other level, falls
                // through to "0". Only the first row is compared when several share the maximum
                // CreateTime.
                if (dts.Tables[0].Rows[0]["GOODSLEVELTYPEID"].ToString().Equals("9")
                    && dts.Tables[0].Rows[0]["AUDITSTATUS"].ToString().Equals("1"))
                {
                    return "1";
                }

                // A qualifying scrap record exists that does not match the level 9 and status 1
                // combination.
                return "0";
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }

        #region 摄氏度检查记录
        /// <summary>
        /// 摄氏度检查记录
        /// </summary>
        /// <param name="celsiusRecordEntity"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static DataSet GetCelsiusRecord(CelsiusRecordEntity celsiusRecordEntity, Brisalin.LANLEVO.PRD.Service.DataModels.SUserInfo user)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // Twelve parameters. RecorderID is the calling user's id, not a value from the
                // entity. RecordDate and RecordDateEnd bound the date range, and RecordID and
                // ThermometerID select single records.
                OracleParameter[] oParas = new OracleParameter[12] {
                new OracleParameter("In_RecordID", OracleDbType.Int32, celsiusRecordEntity.RecordID, ParameterDirection.Input),
                new OracleParameter("In_PurviewType",OracleDbType.Int32,celsiusRecordEntity.PurviewType,ParameterDirection.Input),
                new OracleParameter("In_AccountID",OracleDbType.Int32,user.AccountID,ParameterDirection.Input),
                new OracleParameter("In_ThermometerID", OracleDbType.Int32, celsiusRecordEntity.ThermometerID, ParameterDirection.Input),
                new OracleParameter("In_ThermometerCode", OracleDbType.Varchar2, celsiusRecordEntity.ThermometerCode, ParameterDirection.Input),
                new OracleParameter("In_RecorderID", OracleDbType.Int32, user.UserID, ParameterDirection.Input),
                new OracleParameter("In_RecordDateS", OracleDbType.Date, celsiusRecordEntity.RecordDate, ParameterDirection.Input),
                 new OracleParameter("In_RecordDateE", OracleDbType.Date, celsiusRecordEntity.RecordDateEnd, ParameterDirection.Input),
                new OracleParameter("In_Remarks", OracleDbType.Varchar2, celsiusRecordEntity.Remarks, ParameterDirection.Input),
                new OracleParameter("In_ManagerName", OracleDbType.Varchar2, celsiusRecordEntity.ManagerName, ParameterDirection.Input),
                new OracleParameter("In_InsertTime", OracleDbType.Date, celsiusRecordEntity.InsertTime, ParameterDirection.Input),
                new OracleParameter("Out_Result", OracleDbType.RefCursor, ParameterDirection.Output)};
                // The procedure's DataSet is returned without any check.
                return dbConn.ExecStoredProcedure("PRO_PM_GetCelsiusRecord", oParas);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region 摄氏度检查记录查看
        /// <summary>
        /// 摄氏度检查记录查看
        /// </summary>
        /// <param name="celsiusRecordEntity"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static DataSet GetCelsiusRecordView(CelsiusRecordEntity celsiusRecordEntity, Brisalin.LANLEVO.PRD.Service.DataModels.SUserInfo user)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // LookerID is the calling user's id. Days is bound as a Varchar2 string, not a
                // number.
                OracleParameter[] oParas = new OracleParameter[8] {
                new OracleParameter("In_AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input),
                new OracleParameter("In_LookerID",OracleDbType.Int32, user.UserID,ParameterDirection.Input),
                new OracleParameter("In_ThermometerCode", OracleDbType.Varchar2, celsiusRecordEntity.ThermometerCode, ParameterDirection.Input),
                new OracleParameter("In_RecordDateS", OracleDbType.Date, celsiusRecordEntity.RecordDate, ParameterDirection.Input),
                new OracleParameter("In_RecordDateE", OracleDbType.Date, celsiusRecordEntity.RecordDateEnd, ParameterDirection.Input),
                new OracleParameter("In_Remarks", OracleDbType.Varchar2, celsiusRecordEntity.Remarks, ParameterDirection.Input),
                 new OracleParameter("In_Days", OracleDbType.Varchar2, celsiusRecordEntity.Days, ParameterDirection.Input),
                new OracleParameter("Out_Result", OracleDbType.RefCursor, ParameterDirection.Output)};
                // The procedure's DataSet is returned as is, scoped by the user's account.
                return dbConn.ExecStoredProcedure("PRO_PM_GetCelsiusRecordView", oParas);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region GetGroutingCountByUser 获取用户任务量完成情况
        /// <summary>
        /// 获取用户任务量完成情况
        /// </summary>
        /// <param name="gcEntity"></param>
        /// <returns></returns>
        public static DataSet GetGroutingCountByUser(GroutingCountByUserEntity gcEntity,SUserInfo userInfo)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // Both the single-id fields and the plural-named string fields for users and goods
                // are passed through unchanged. How they combine is left to
                // PRO_RPT_GetGroutingCountByUser.
                OracleParameter[] oParas = new OracleParameter[12] {
                new OracleParameter("In_AccountID",OracleDbType.Int32,userInfo.AccountID,ParameterDirection.Input),
                new OracleParameter("In_GroutingDateS",OracleDbType.Date,gcEntity.GroutingDateS,ParameterDirection.Input),
                new OracleParameter("In_GroutingDateE",OracleDbType.Date,gcEntity.GroutingDateE,ParameterDirection.Input),
                new OracleParameter("In_GroutingLineCode",OracleDbType.Varchar2,gcEntity.GroutingLineCode,ParameterDirection.Input),
                new OracleParameter("In_UserId",OracleDbType.Int32,gcEntity.UserId,ParameterDirection.Input),
                new OracleParameter("In_UserIds",OracleDbType.Varchar2,gcEntity.UserIds,ParameterDirection.Input),
                new OracleParameter("In_UserCode",OracleDbType.Varchar2,gcEntity.UserCode,ParameterDirection.Input),
                new OracleParameter("In_GoodsId",OracleDbType.Int32,gcEntity.GoodsId,ParameterDirection.Input),
                new OracleParameter("In_GoodsIds",OracleDbType.Varchar2,gcEntity.GoodsIds,ParameterDirection.Input),
                new OracleParameter("In_GoodsTypeCode",OracleDbType.Varchar2,gcEntity.GoodsTypeCode,ParameterDirection.Input),
                new OracleParameter("In_GoodsCode",OracleDbType.Varchar2,gcEntity.GoodsCode,ParameterDirection.Input),
                new OracleParameter("Out_Result", OracleDbType.RefCursor, ParameterDirection.Output)};
                // Unlike the other procedures here, this one uses the PRO_RPT prefix. Its DataSet
                // is returned directly.
                return dbConn.ExecStoredProcedure("PRO_RPT_GetGroutingCountByUser",oParas);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region GetInProductionByBarcode 查询在制表中物品信息 
        /// <summary>
        /// 查询在制表中物品信息 
        /// </summary>
        /// <param name="barcode"></param>
        /// <returns></returns>
        public static DataSet GetInProductionByBarcode(string barcode)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                 // No ValueFlag filter is applied, so every in-production row for the barcode is
                 // returned, with only the goods id, goods name and user id columns.
                 string sql = "select t.goodsid,t.goodsname,t.userid  from tp_pm_InProduction t where t.barcode= :barcode";
                IDataParameter[] paras = new OracleParameter[] { new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input) };
                DataSet dataSet = dbConn.GetSqlResultToDs(sql, paras);
                return dataSet;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region SearchProductionData 分页统计
        /// <summary>
        /// 分页统计
        /// </summary>
        /// <param name="searchEntity"></param>
        /// <returns></returns>
        public static DataTable SearchProductionData(SearchProductionDataEntity searchEntity){
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            // The sql variable holds the stored procedure name, not SQL text.
            string sql = "PRO_PM_SearchProductionData";
            try
            {
                // The parameters are built before the connection opens, so a failure here leaves
                // the connection closed and the finally block skips Close. IsRework is bound as
                // Varchar2, and ProcedureModelId fills in_modeltype.
                IDataParameter[] paraArray = new OracleParameter[7] {
                new OracleParameter("in_beginDate", OracleDbType.Date, searchEntity.BeginDate, ParameterDirection.Input),
                new OracleParameter("in_endDate", OracleDbType.Date, searchEntity.EndDate, ParameterDirection.Input),
                new OracleParameter("in_procedureID", OracleDbType.Int32, searchEntity.ProcedureID, ParameterDirection.Input),
                new OracleParameter("in_modeltype", OracleDbType.Int32, searchEntity.ProcedureModelId, ParameterDirection.Input),
                new OracleParameter("in_organizationid", OracleDbType.Int32, searchEntity.OrganizationID, ParameterDirection.Input),
                new OracleParameter("in_isreworked", OracleDbType.Varchar2, searchEntity.IsRework, ParameterDirection.Input),
                new OracleParameter("out_result", OracleDbType.RefCursor, ParameterDirection.Output) };
                dbConn.Open();
                DataSet dataSet = dbConn.ExecStoredProcedure(sql, paraArray);
                // Only the first table is returned. A null DataSet or a DataSet with no tables
                // yields null, so callers must check for null.
                if (dataSet != null && dataSet.Tables.Count > 0)
                {
                    return dataSet.Tables[0];
                }
                return null;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion
    }
}
