/*
 * Builds Oracle queries over scrap and in-production records and runs small lookups for logo IDs,
 * scrap audit status and inspection-document counts. Each public method creates its own connection
 * from DataManager.ConnectionString, passes values as OracleParameter objects, and closes the
 * connection in finally if it is still open, so no connection state is shared between calls.
 * GetPM2112Data adds optional filters to the base text from GetPM2112SQL before running it, while
 * the other lookups run fixed statements. An empty result comes back as NoRecord, null, 0 or -100
 * depending on the method, and exceptions are rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using System.Data;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 生产管理模块业务处理
    /// </summary>
    public partial class PMModuleLogic
    {
       
        #region PM2110 ：废品品问诊

        /// <summary>
        /// Returns a fixed SELECT over Tp_Pm_Inproductiontrash and does not run it. The text ends
        /// inside an open WHERE clause after the account condition, so further AND conditions can
        /// be appended, and a value for :AccountID must be bound before it is run.
        /// </summary>
        private static string GetPM2110SQL()
        {
            // The inner joins drop any trash row whose user, creator, updater, procedure, mould
            // type, grouting daily header or detail, grouting line detail or account has no
            // matching record. The goods level and level type names come through the left join on
            // TP_PM_SCRAPPRODUCT by barcode, so they are NULL when there is no scrap record.
            // decode maps only '1' to the first label; any other value, including NULL, gets the
            // second. PROCEDURETIME is returned under the name UpdateTime, and Sel is a constant 0
            // column.
            string strSQL = @"SELECT 0 as Sel,
                       Tp_Pm_Inproductiontrash.BarCode,
                       Tp_Pm_Inproductiontrash.GoodsID,
                       Tp_Pm_Inproductiontrash.GoodsCode,
                       Tp_Pm_Inproductiontrash.GoodsName,
                       Tp_Pm_Inproductiontrash.Userid,
                       A.USERNAME as UserName,
                       A.USERCode as UserCode,
                       Tp_Pm_Inproductiontrash.ProductionLineID,
                       Tp_Pm_Inproductiontrash.ProductionLineCode,
                       Tp_Pm_Inproductiontrash.ProductionLineName,
                       Tp_Pm_Inproductiontrash.ModelType,
                       --decode(Tp_Pm_Inproductiontrash.IsPublicBody, '1', '是', '否') as IsPublicBody,
                       --decode(Tp_Pm_Inproductiontrash.IsReFire, '1', '是', '否') as IsReFire,
                       Tp_Pm_Inproductiontrash.IsPublicBody,
                       Tp_Pm_Inproductiontrash.IsReFire,
                       decode(Tp_Pm_Inproductiontrash.CanManyTimes, '1', '能', '不能') as CanManyTimes,
                       decode(Tp_Pm_Inproductiontrash.ProcedureModel,
                              '1',
                              '计件模型',
                              '检验模型') as ProcedureModel,
                       Tp_Pm_Inproductiontrash.GroutingDailyID,
                       Tp_Pm_Inproductiontrash.GroutingDailyDetailID,
                       Tp_Pm_Inproductiontrash.GroutingDate,
                       Tp_Pm_Inproductiontrash.GroutingLineID,
                       Tp_Pm_Inproductiontrash.GroutingLineCode,
                       Tp_Pm_Inproductiontrash.GroutingLineName,
                       Tp_Pm_Inproductiontrash.ProcedureID CompleteProcedureID,
                       D.ProcedureName as CompleteProcedureName,
                       Tp_Pm_Inproductiontrash.GMouldTypeID,
                       TP_MST_GMouldType.GMOULDTYPENAME as GMouldTypeName,
                       Tp_Pm_Inproductiontrash.GroutingLineDetailID,
                       Tp_Pm_Inproductiontrash.GroutingMouldCode,
                       Tp_Pm_Inproductiontrash.SPECIALREPAIRFLAG,
                       Tp_Pm_Inproductiontrash.GROUTINGUSERCODE,
                       TP_PM_GroutingDailyDetail.GROUTINGCOUNT,
                       Tp_Pm_Inproductiontrash.Remarks,
                       Tp_Pm_Inproductiontrash.GoodsLevelID,
                       TP_MST_GoodsLevel.GOODSLEVELNAME,
                       Tp_Pm_Inproductiontrash.GoodsLevelTypeID,
                       TP_SYS_GoodsLevelType.GOODSLEVELTYPENAME,
                       Tp_Pm_Inproductiontrash.AccountID,
                       Tp_Pm_Inproductiontrash.ValueFlag,
                       Tp_Pm_Inproductiontrash.CreateTime,
                       Tp_Pm_Inproductiontrash.CreateUserID,
                       B.USERNAME as CreateUserName,
                       Tp_Pm_Inproductiontrash.PROCEDURETIME AS UpdateTime,
                       Tp_Pm_Inproductiontrash.UpdateUserID,
                       C.USERNAME as UpdateUserName
                  FROM Tp_Pm_Inproductiontrash
                 inner join TP_MST_User A on A.UserID = Tp_Pm_Inproductiontrash.Userid
                 inner join TP_MST_User B on B.UserID = Tp_Pm_Inproductiontrash.CreateUserID
                 inner join TP_MST_User C on C.UserID = Tp_Pm_Inproductiontrash.UpdateUserID
                 inner join TP_PC_Procedure D on D.PROCEDUREID =
                                                 Tp_Pm_Inproductiontrash.ProcedureID
                 inner join TP_MST_GMouldType on TP_MST_GMouldType.GMouldTypeID =
                                                 Tp_Pm_Inproductiontrash.GMouldTypeID
                 inner join TP_PM_GroutingDaily on TP_PM_GroutingDaily.GroutingDailyID =
                                                   Tp_Pm_Inproductiontrash.GroutingDailyID
                 inner join TP_PM_GroutingDailyDetail on TP_PM_GroutingDailyDetail.Groutingdailydetailid =
                                                         Tp_Pm_Inproductiontrash.GroutingDailyDetailID
                 inner join TP_PC_GroutingLineDetail on TP_PC_GroutingLineDetail.Groutinglinedetailid =
                                                        Tp_Pm_Inproductiontrash.GroutingLineDetailID
                 inner join TP_MST_Account on TP_MST_Account.Accountid =
                                              Tp_Pm_Inproductiontrash.Accountid
                  left join TP_PM_SCRAPPRODUCT on TP_PM_SCRAPPRODUCT.barcode=Tp_Pm_Inproductiontrash.barcode
                  left join TP_MST_GoodsLevel on TP_MST_GoodsLevel.GoodsLevelID =
                                                 TP_PM_SCRAPPRODUCT.GoodsLevelID
                  left join TP_SYS_GoodsLevelType on TP_SYS_GoodsLevelType.GoodsLevelTypeID =
                                                     TP_PM_SCRAPPRODUCT.GoodsLevelTypeID
                  
                 Where 1 = 1
                   and Tp_Pm_Inproductiontrash.ValueFlag = 1
                   and Tp_Pm_Inproductiontrash.AccountID = :AccountID";

            return strSQL;
        }
        #endregion

        #region PM2112 废品浏览
        /// <summary>
        /// 获取废品浏览信息
        /// </summary>
        /// <param name="user">当前用户</param>
        /// <param name="se">查询条件</param>
        /// <returns>废品浏览信息</returns>
        public static ServiceResultEntity GetPM2112Data(SUserInfo user, FPM2112_SE se)
        {
            // Declared outside the try so that finally can reach it; it stays null if creating the
            // connection throws, and the null check in finally covers that case.
            IDBConnection dbConn = null;
            try
            {
                dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);

                // Parameters are added in the same order as their placeholders appear in the
                // growing SQL text: :AccountID from the base query comes first, and each filter's
                // parameter follows right after its condition.
                List<OracleParameter> oracleParmers = new List<OracleParameter>();
                // The base SQL already ends inside a WHERE clause, so each appended fragment
                // starts with AND and a leading space to keep it apart from the text before it.
                StringBuilder sbuilder = new StringBuilder(GetPM2112SQL());

                // The account value is always bound because the base text from GetPM2112SQL
                // already contains :AccountID.
                oracleParmers.Add(new OracleParameter(":AccountID", OracleDbType.Int32, user.AccountID, ParameterDirection.Input));
                // With a null se only the account condition applies, and the TrashFlag condition
                // further down is not added either.
                if (se != null)
                {
                    if (!string.IsNullOrEmpty(se.ProductionLineIDS))
                    {
                        sbuilder.Append("  AND instr(','||:ProductionLineIDS||',',','||Tp_Pm_Inproduction_Tmp.ProductionLineID||',')>0 ");
                        oracleParmers.Add(new OracleParameter(":ProductionLineIDS", OracleDbType.NVarchar2, se.ProductionLineIDS, ParameterDirection.Input));
                    }
                   
                    if (!string.IsNullOrEmpty(se.ProcedureIDS))
                    {
                        // Uses the same comma-padded whole-ID match as the production-line filter,
                        // here applied to the procedure ID.
                        sbuilder.Append("  AND instr(','||:ProcedureIDS||',',','||Tp_Pm_Inproduction_Tmp.ProcedureID||',')>0 ");
                        oracleParmers.Add(new OracleParameter(":ProcedureIDS", OracleDbType.NVarchar2, se.ProcedureIDS, ParameterDirection.Input));
                    }
                    // Both ends of the procedure-time range are inclusive and independent, so a
                    // start with no end, or an end with no start, leaves the other side open.
                    if (se.UpdateTimeStart != null)
                    {
                        sbuilder.Append("  AND Tp_Pm_Inproduction_Tmp.Proceduretime >= :UpdateTimeStart ");
                        oracleParmers.Add(new OracleParameter(":UpdateTimeStart", OracleDbType.Date, se.UpdateTimeStart.Value, ParameterDirection.Input));
                    }
                    if (se.UpdateTimeEnd != null)
                    {
                        sbuilder.Append("  AND Tp_Pm_Inproduction_Tmp.Proceduretime <= :UpdateTimeEnd ");
                        oracleParmers.Add(new OracleParameter(":UpdateTimeEnd", OracleDbType.Date, se.UpdateTimeEnd.Value, ParameterDirection.Input));
                    }
                    if (!string.IsNullOrEmpty(se.Barcode))
                    {
                        // instr returns the 1-based position of the substring or 0, so this keeps
                        // any barcode that contains the entered text anywhere, not only exact
                        // matches.
                        sbuilder.Append("  AND instr(Tp_Pm_Inproduction_Tmp.barcode,:barcode)>0 ");
                        oracleParmers.Add(new OracleParameter(":barcode", OracleDbType.NVarchar2, se.Barcode, ParameterDirection.Input));
                    }
                    // Scrap-date bounds are applied only when TrashFlag is 1; for any other flag,
                    // supplied scrap dates are ignored.
                    if (se.TrashFlag == 1)
                    {
                        if (se.ScrapDataStart != null)
                        {
                            // trunc strips the time of day from the bound value, so a start given
                            // at 15:30 is compared against midnight of that day.
                            // TP_PM_SCRAPPRODUCT is left-joined, so a condition on it here also
                            // removes rows that have no matching scrap record, because a
                            // comparison with NULL is never true.
                            sbuilder.Append("  AND TP_PM_SCRAPPRODUCT.SCRAPDATE >= trunc(:ScrapDateStart) ");
                            oracleParmers.Add(new OracleParameter(":ScrapDateStart", OracleDbType.Date, se.ScrapDataStart.Value, ParameterDirection.Input));
                        }
                        if (se.ScrapDataEnd != null)
                        {
                            // The end bound is also cut to midnight, so a SCRAPDATE that falls
                            // later than midnight on the end day fails this test unless the stored
                            // value has no time part.
                            sbuilder.Append("  AND TP_PM_SCRAPPRODUCT.SCRAPDATE <= trunc(:ScrapDateEnd)");
                            oracleParmers.Add(new OracleParameter(":ScrapDateEnd", OracleDbType.Date, se.ScrapDataEnd.Value, ParameterDirection.Input));
                        }
                    }

                    // Inclusive range on the temp row's deleted time; the two bounds use different
                    // parameter names so both can be bound together.
                    if (se.DeletedTimeStart != null)
                    {
                        sbuilder.Append("  AND Tp_Pm_Inproduction_Tmp.deletedtime >= :deletedtime ");
                        oracleParmers.Add(new OracleParameter(":deletedtime", OracleDbType.Date, se.DeletedTimeStart.Value, ParameterDirection.Input));
                    }
                    if (se.DeletedTimeEnd != null)
                    {
                        sbuilder.Append("  AND Tp_Pm_Inproduction_Tmp.deletedtime <= :deletedtimeEnd ");
                        oracleParmers.Add(new OracleParameter(":deletedtimeEnd", OracleDbType.Date, se.DeletedTimeEnd.Value, ParameterDirection.Input));
                    }

                    // -100 means no level-type filter. Any other value must equal the level type
                    // on the joined scrap record, and rows with no such record drop out.
                    if (se.GooddLevelTypeID != -100)
                    {
                        sbuilder.Append("  AND TP_PM_SCRAPPRODUCT.GOODSLEVELTYPEID = :GooddLevelTypeID ");
                        oracleParmers.Add(new OracleParameter(":GooddLevelTypeID", OracleDbType.Int32, se.GooddLevelTypeID, ParameterDirection.Input));
                    }

                    // Added whenever se is present, so the result is always limited to a single
                    // TrashFlag value.
                    sbuilder.Append("  AND Tp_Pm_Inproduction_Tmp.TrashFlag = :TrashFlag ");
                    oracleParmers.Add(new OracleParameter(":TrashFlag", OracleDbType.Int32, se.TrashFlag, ParameterDirection.Input));  
                }

                // The qualified name refers to the table's own UpdateTime column, not to the
                // UpdateTime alias that the select gives PROCEDURETIME, so rows are sorted newest
                // first by that column.
                sbuilder.Append("  order by Tp_Pm_Inproduction_Tmp.UpdateTime desc");
                // The connection is not opened explicitly here; the finally block closes it only
                // if it ends up open.
                DataTable dt = dbConn.GetSqlResultToDt(sbuilder.ToString(), oracleParmers.ToArray());

                ServiceResultEntity result = new ServiceResultEntity();
                //判断是否有数据
                if (dt == null || dt.Rows.Count == 0)
                {
                    // A null or empty table is reported as NoRecord with no Data, so callers must
                    // check Status before reading Data.
                    result.Status = ServiceResultStatus.NoRecord;
                    return result;
                }
                // The table is wrapped in a new DataSet because the result entity carries its rows
                // through Data.
                result.Data = new DataSet();
                result.Data.Tables.Add(dt);
                return result;
            }
            catch (Exception ex)
            {
                // Rethrows whatever the query raised; finally still runs and closes an open
                // connection.
                throw ex;
            }
            finally
            {
                // Handles both a connection that was never created and one that was never opened.
                if (dbConn != null && dbConn.ConnState == ConnectionState.Open)
                {
                    dbConn.Close();
                }
            }
        }
        /// <summary>
        /// 获取废品浏览信息SQL
        /// </summary>
        /// <returns>SQL</returns>
        private static string GetPM2112SQL()
        {
            // Base text for GetPM2112Data, which appends filters after the final account condition
            // and then the ORDER BY. The left join to TP_PM_SCRAPPRODUCT matches only scrap
            // records with AUDITSTATUS 1, RECYCLINGFLAG '0' and GOODSLEVELTYPEID 8, so SCRAPDATE
            // is NULL for rows without such a record. Unlike the trash query, the goods level
            // names here come from the temp table's own level IDs. Inner joins drop rows that have
            // no matching user, procedure, mould type, grouting or account record.
            string strSQL = @"SELECT 0 as Sel,
                       TP_PM_SCRAPPRODUCT.SCRAPDATE,
                       Tp_Pm_Inproduction_Tmp.BarCode,
                       Tp_Pm_Inproduction_Tmp.GoodsID,
                       Tp_Pm_Inproduction_Tmp.GoodsCode,
                       Tp_Pm_Inproduction_Tmp.GoodsName,
                       Tp_Pm_Inproduction_Tmp.Userid,
                       A.USERNAME as UserName,
                       A.USERCode as UserCode,
                       Tp_Pm_Inproduction_Tmp.ProductionLineID,
                       Tp_Pm_Inproduction_Tmp.ProductionLineCode,
                       Tp_Pm_Inproduction_Tmp.ProductionLineName,
                       Tp_Pm_Inproduction_Tmp.ModelType,
                       --decode(Tp_Pm_Inproduction_Tmp.IsPublicBody, '1', '是', '否') as IsPublicBody,
                       --decode(Tp_Pm_Inproduction_Tmp.IsReFire, '1', '是', '否') as IsReFire,
                       Tp_Pm_Inproduction_Tmp.IsPublicBody,
                       Tp_Pm_Inproduction_Tmp.IsReFire,
                       decode(Tp_Pm_Inproduction_Tmp.CanManyTimes, '1', '能', '不能') as CanManyTimes,
                       decode(Tp_Pm_Inproduction_Tmp.ProcedureModel,
                              '1',
                              '计件模型',
                              '检验模型') as ProcedureModel,
                       Tp_Pm_Inproduction_Tmp.GroutingDailyID,
                       Tp_Pm_Inproduction_Tmp.GroutingDailyDetailID,
                       Tp_Pm_Inproduction_Tmp.GroutingDate,
                       Tp_Pm_Inproduction_Tmp.GroutingLineID,
                       Tp_Pm_Inproduction_Tmp.GroutingLineCode,
                       Tp_Pm_Inproduction_Tmp.GroutingLineName,
                       Tp_Pm_Inproduction_Tmp.ProcedureID CompleteProcedureID,
                       D.ProcedureName as CompleteProcedureName,
                       Tp_Pm_Inproduction_Tmp.GMouldTypeID,
                       TP_MST_GMouldType.GMOULDTYPENAME as GMouldTypeName,
                       Tp_Pm_Inproduction_Tmp.GroutingLineDetailID,
                       Tp_Pm_Inproduction_Tmp.GroutingMouldCode,
                       Tp_Pm_Inproduction_Tmp.SPECIALREPAIRFLAG,
                       Tp_Pm_Inproduction_Tmp.GROUTINGUSERCODE,
                       TP_PM_GroutingDailyDetail.GROUTINGCOUNT,
                       Tp_Pm_Inproduction_Tmp.Remarks,
                       Tp_Pm_Inproduction_Tmp.GoodsLevelID,
                       TP_MST_GoodsLevel.GOODSLEVELNAME,
                       Tp_Pm_Inproduction_Tmp.GoodsLevelTypeID,
                       TP_SYS_GoodsLevelType.GOODSLEVELTYPENAME,
                       Tp_Pm_Inproduction_Tmp.AccountID,
                       Tp_Pm_Inproduction_Tmp.ValueFlag,
                       Tp_Pm_Inproduction_Tmp.CreateTime,
                       Tp_Pm_Inproduction_Tmp.CreateUserID,
                       B.USERNAME as CreateUserName,
                       Tp_Pm_Inproduction_Tmp.PROCEDURETIME AS UpdateTime,
                       Tp_Pm_Inproduction_Tmp.UpdateUserID,
                       C.USERNAME as UpdateUserName
                  FROM Tp_Pm_Inproduction_Tmp
                 inner join TP_MST_User A on A.UserID = Tp_Pm_Inproduction_Tmp.Userid
                 inner join TP_MST_User B on B.UserID = Tp_Pm_Inproduction_Tmp.CreateUserID
                 inner join TP_MST_User C on C.UserID = Tp_Pm_Inproduction_Tmp.UpdateUserID
                 inner join TP_PC_Procedure D on D.PROCEDUREID =
                                                 Tp_Pm_Inproduction_Tmp.ProcedureID
                 inner join TP_MST_GMouldType on TP_MST_GMouldType.GMouldTypeID =
                                                 Tp_Pm_Inproduction_Tmp.GMouldTypeID
                 inner join TP_PM_GroutingDaily on TP_PM_GroutingDaily.GroutingDailyID =
                                                   Tp_Pm_Inproduction_Tmp.GroutingDailyID
                 inner join TP_PM_GroutingDailyDetail on TP_PM_GroutingDailyDetail.Groutingdailydetailid =
                                                         Tp_Pm_Inproduction_Tmp.GroutingDailyDetailID
                 inner join TP_PC_GroutingLineDetail on TP_PC_GroutingLineDetail.Groutinglinedetailid =
                                                        Tp_Pm_Inproduction_Tmp.GroutingLineDetailID
                 inner join TP_MST_Account on TP_MST_Account.Accountid =
                                              Tp_Pm_Inproduction_Tmp.Accountid
                  left join TP_MST_GoodsLevel on TP_MST_GoodsLevel.GoodsLevelID =
                                                 Tp_Pm_Inproduction_Tmp.GoodsLevelID
                  left join TP_SYS_GoodsLevelType on TP_SYS_GoodsLevelType.GoodsLevelTypeID =
                                                     Tp_Pm_Inproduction_Tmp.GoodsLevelTypeID
                  left join TP_PM_SCRAPPRODUCT on TP_PM_SCRAPPRODUCT.barcode=Tp_Pm_Inproduction_Tmp.barcode and TP_PM_SCRAPPRODUCT.AUDITSTATUS=1 and TP_PM_SCRAPPRODUCT.RECYCLINGFLAG='0' and TP_PM_SCRAPPRODUCT.GOODSLEVELTYPEID=8
                 Where Tp_Pm_Inproduction_Tmp.AccountID = :AccountID";
            return strSQL;
        }
        #endregion

        #region 健压机报检入库：健压机入库
        /// <summary>
        /// 根据工序获取区域ID
        /// </summary>
        /// <param name="ProcedureID">工序ID</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <returns>区域ID</returns>
        public static int GetLogoID(int ProcedureID, SUserInfo sUserInfo)
        {
            // Created before the try, so finally can use it without a null check; an error while
            // creating it goes straight to the caller.
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // Looks up the procedure's LogoID within the user's account, and only the first
                // returned row is read.
                string sql = "select LogoID from tp_pc_procedure where accountid=:accountid and ProcedureID=:ProcedureID";
                OracleParameter[] oraParams = 
                {
                    new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                    new OracleParameter(":ProcedureID",OracleDbType.Int32,ProcedureID,ParameterDirection.Input)
                };
                DataSet ds = dbConn.GetSqlResultToDs(sql, oraParams);
                // No matching procedure and a NULL LogoID both give 0, so callers cannot tell them
                // apart from a stored LogoID of 0.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    if (ds.Tables[0].Rows[0]["LogoID"] == DBNull.Value)
                    {
                        return 0;
                    }
                    else
                    {
                        return Convert.ToInt32(ds.Tables[0].Rows[0]["LogoID"]);
                    }
                }
                else
                {
                    return 0;
                }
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

        /// <summary>
        /// 根据条码获取区域ID
        /// </summary>
        /// <param name="barcode">条码</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <returns>区域信息</returns>
        public static DataSet GetBarCodeLogoID(string barcode, SUserInfo sUserInfo)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // Runs the database function FUN_CMN_GetBarCode on the entered barcode for the
                // user's account, passing NULL as the second argument. Its scalar result then
                // replaces the entered barcode in the detail lookup.
                string sql = "select FUN_CMN_GetBarCode(:barcode,null,:accountid) From DUAL";
                OracleParameter[] oraParams = 
                {
                    new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input),
                    new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
                 
                };
                // Overwrites the parameter, so the barcode as entered is no longer available after
                // this point.
                barcode = dbConn.GetSqlResultToStr(sql, oraParams);
                // The left join keeps the grouting detail row even when its LogoID has no
                // tp_mst_logo record; logocode and logoname are then NULL. This lookup has no
                // account filter, and it returns every detail row that has that barcode.
                sql = @"select tp_pm_groutingdailydetail.LogoID,tp_mst_logo.logocode,tp_mst_logo.logoname from tp_pm_groutingdailydetail
                                     left join tp_mst_logo
                                     on tp_pm_groutingdailydetail.logoid=tp_mst_logo.logoid
                                        where tp_pm_groutingdailydetail.barcode=:barcode";
                oraParams = new OracleParameter[] 
                {
                   new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                 
                };
                DataSet ds = dbConn.GetSqlResultToDs(sql, oraParams);
                // Returns the whole DataSet when at least one row exists and null otherwise, so
                // callers must check for null before reading Tables[0].
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    return ds;
                }
                else
                {
                    return null;
                }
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

        /// <summary>
        /// 检测报废出库状态
        /// </summary>
        /// <param name="barcode">产品条码</param>
        /// <returns>状态</returns>
        public static int CheckWasteScrapProduct(string barcode)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                // Counts only valid (valueflag 1) scrap records with goods level type 3 and audit
                // status 0 or 1; the query has no account filter.
                string sql = "select auditstatus from tp_pm_scrapproduct where auditstatus in(0,1) and valueflag=1 and goodsleveltypeid=3 and barcode=:barcode";
                OracleParameter[] oraParams = 
                {
                    new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                };
                DataSet ds = dbConn.GetSqlResultToDs(sql, oraParams);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // If several records match, the status of the first returned row is used, and
                    // the query sets no order.
                    return Convert.ToInt32(ds.Tables[0].Rows[0]["auditstatus"]);
                }
                else
                {
                    // -100 means no qualifying record was found, which keeps it apart from the
                    // audit states 0 and 1 that the query can return.
                    return -100;
                }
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

        #region 更新报检单明细检查状态
        /// <summary>
        /// 更新报检单检查状态
        /// </summary>
        /// <param name="incheckedno">报检单号</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <returns>DataSet</returns>
        public static DataSet GetUpdateInCheckedInfo(string incheckedno, SUserInfo sUserInfo)
        {
            IDBConnection dbConn = ClsDbFactory.CreateDBConnection(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbConn.Open();
                #region 获取报检单ID
                // Turns the inspection number into its ID; if several rows share the number, only
                // the first is used.
                string sql = "select tp_pm_inchecked.incheckedid from tp_pm_inchecked where tp_pm_inchecked.incheckedno=:incheckedno";
                OracleParameter[] oraParam = new OracleParameter[] 
                { 
                    new OracleParameter(":incheckedno",OracleDbType.Varchar2,incheckedno,ParameterDirection.Input)
                };
                // Stays null when the number is not found, and that null is what the method then
                // returns.
                DataSet ds = null;
                DataSet dsR = dbConn.GetSqlResultToDs(sql, oraParam);
                if (dsR != null && dsR.Tables[0].Rows.Count > 0)
                {
                    int incheckedid = Convert.ToInt32(dsR.Tables[0].Rows[0]["incheckedid"]);
                    // Builds one row of "user/total" strings from this document's detail rows with
                    // valueflag '1', where flag '1' counts as checked and flag '2' as overage. If
                    // the user has 3 checked and 1 overage, the document has 10 checked and 2
                    // overage, and there are 15 valid rows in all, the result is CheckedCount
                    // "3/10", OverageCount "1/2" and TCount "4/12/15". Rows with any other flag
                    // count only in the last TCount figure, and a document with no valid rows
                    // gives no row.
                    sql = @"SELECT to_char(checked.UserCheckedCount) || '/' ||
                                   to_char(checked.CheckedCount) CheckedCount
                                  ,to_char(checked.UserOverageCount) || '/' ||
                                   to_char(checked.OverageCount) OverageCount
                                  ,to_char(checked.UserCheckedCount + checked.UserOverageCount) || '/' ||
                                   to_char(checked.CheckedCount + checked.OverageCount) || '/' ||
                                   to_char(TCount) TCount
                              FROM (SELECT icd.incheckedid
                                          , SUM(CASE
                                                  WHEN icd.checkeduserid = :userid AND icd.InCheckedFlag = '1' THEN
                                                   1
                                                  ELSE
                                                   0
                                                END) UserCheckedCount
                                          , SUM(CASE
                                                  WHEN icd.checkeduserid = :userid AND icd.InCheckedFlag = '2' THEN
                                                   1
                                                  ELSE
                                                   0
                                                END) UserOverageCount
                                          , SUM(CASE
                                                  WHEN icd.InCheckedFlag = '1' THEN
                                                   1
                                                  ELSE
                                                   0
                                                END) CheckedCount
                                          , SUM(CASE
                                                  WHEN icd.InCheckedFlag = '2' THEN
                                                   1
                                                  ELSE
                                                   0
                                                END) OverageCount
                                          ,COUNT(icd.incheckedid) TCount
                                      FROM tp_pm_incheckeddetail icd
                                     WHERE icd.incheckedid = :incheckedid
                                       AND icd.valueflag = '1' GROUP BY icd.incheckedid) checked";

                    // The same :userid value fills both per-user CASE conditions in the text
                    // above.
                    oraParam = new OracleParameter[] 
                    { 
                        new OracleParameter(":incheckedid",OracleDbType.Int32,incheckedid,ParameterDirection.Input),
                        new OracleParameter(":userid",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)
                    };
                    dsR = dbConn.GetSqlResultToDs(sql, oraParam);

                    // Naming the tables Table1 and Table2 gives callers fixed names to read them
                    // by.
                    dsR.Tables[0].TableName = "Table1";
                    ds = new DataSet();
                    // Copy is needed because a DataTable that already belongs to one DataSet
                    // cannot be added to another.
                    ds.Tables.Add(dsR.Tables[0].Copy());

                    //检测货号报检统计
                    sql = @"
                                SELECT icd.goodscode, COUNT(icd.goodscode) goodscount
                                  FROM tp_pm_incheckeddetail icd
                                 WHERE icd.incheckedid = :incheckedid
                                   AND icd.checkeduserid = :userid
                                   AND icd.InCheckedFlag = '1'
                                   AND icd.valueflag = '1'
                                 GROUP BY icd.goodscode";
                    oraParam = new OracleParameter[] 
                    { 
                        new OracleParameter(":incheckedid",OracleDbType.Int32,incheckedid,ParameterDirection.Input),
                        new OracleParameter(":userid",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)
                    };
                    dsR = dbConn.GetSqlResultToDs(sql, oraParam);

                    dsR.Tables[0].TableName = "Table2";
                    ds.Tables.Add(dsR.Tables[0].Copy());

                }
                #endregion
                // Returns null for an unknown inspection number, and otherwise a DataSet holding
                // Table1 and Table2.
                return ds;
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
