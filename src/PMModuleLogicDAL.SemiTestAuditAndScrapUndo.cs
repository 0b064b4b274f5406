/*
 * Stores and manages half-inspection records and undoes a product scrap, all on an Oracle database
 * through IDBTransaction objects made by ClsDbFactory. Each public method opens its own
 * transaction, connects, and runs parameterized statements. It commits or rolls back depending on
 * rows touched or on checks, rolls back and rethrows on any exception, and disconnects in a
 * finally block. AddSemiTestDefect instead writes on a transaction handed in by its caller and
 * leaves commit and rollback to that caller. Deletion is soft, clearing ValueFlag to 0, and
 * results come back as integer codes such as row counts, -1 or -200. The scrap undo moves a
 * barcode from the trash table back into production, retires the scrap record and restores a
 * missing production-data-in row.
 */
using System;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        #region 半检管理

        /// <summary>
        /// 半检缺陷入库
        /// </summary>
        /// <param name="oracleTrConn">事务连接</param>
        /// <param name="semiTestDefect">半检缺陷</param>
        /// <param name="sUserInfo">当前登陆者信息</param>
        /// <param name="SemiTestID">半检ID</param>
        /// <param name="SemiTestDetailID">半检明细ID</param>
        /// <param name="SemiTestDate">半检日期</param>
        /// <returns>错误信息，成功时为空</returns>
        private static string AddSemiTestDefect(IDBTransaction oracleTrConn, SemiTestDefectEntity semiTestDefect,
            SUserInfo sUserInfo, int SemiTestID, int SemiTestDetailID, DateTime SemiTestDate)
        {
            // Empty string means success; a non-empty message is the only failure signal, since
            // this method neither throws on a bad row count nor rolls anything back.
            string errMsg = "";
            // ValueFlag is written as the literal 1, so every new defect starts as a live record;
            // the delete method below clears it to 0 instead of removing the row. The header ID,
            // detail ID and date come from the arguments, not from the defect entity.
            string Oracle = "insert into TP_PM_SemiTestDefect ( SemiTestDetailID, SemiTestID, SemiTestDate, DefectID, DefectPositionID, DefectNum, AccountID, ValueFlag, CreateUserID, UpdateUserID) values ( :SemiTestDetailID, :SemiTestID, :SemiTestDate, :DefectID, :DefectPositionID, :DefectNum, :AccountID, 1, :CreateUserID, :UpdateUserID)";

            // Creator and updater are both set to the current user's ID, and AccountID also comes
            // from the login info rather than from the defect.
            OracleParameter[] cmdSynParams = new OracleParameter[] {
                new OracleParameter(":SemiTestDetailID", OracleDbType.Int32,SemiTestDetailID,System.Data.ParameterDirection.Input),
                new OracleParameter(":SemiTestID", OracleDbType.Int32,SemiTestID,System.Data.ParameterDirection.Input),
                new OracleParameter(":SemiTestDate", OracleDbType.Date,SemiTestDate,System.Data.ParameterDirection.Input),
                new OracleParameter(":DefectID", OracleDbType.Int32,semiTestDefect.DefectID,System.Data.ParameterDirection.Input),
                new OracleParameter(":DefectPositionID", OracleDbType.Int32,semiTestDefect.DefectPositionID,System.Data.ParameterDirection.Input),
                new OracleParameter(":DefectNum", OracleDbType.Int32,semiTestDefect.DefectNum,System.Data.ParameterDirection.Input),
                new OracleParameter(":AccountID", OracleDbType.Int32,sUserInfo.AccountID,System.Data.ParameterDirection.Input),
                new OracleParameter(":CreateUserID", OracleDbType.Int32,sUserInfo.UserID,System.Data.ParameterDirection.Input),
                new OracleParameter(":UpdateUserID", OracleDbType.Int32,sUserInfo.UserID,System.Data.ParameterDirection.Input)
            };
            // Runs on the caller's already open transaction; no Commit or Rollback happens here,
            // so a failed insert is only reported and the caller decides whether the transaction
            // is undone.
            int row = oracleTrConn.ExecuteNonQuery(Oracle, cmdSynParams);
            // Any count other than exactly 1, including 0, yields the shared warning formatted
            // with the defect label and the save verb.
            if (row != 1)
            {
                errMsg = string.Format(Messages.MSG_CMN_W001, "半检缺陷", "保存");
            }

            return errMsg;
        }

        /// <summary>
        /// 根据ID删除半检信息
        /// </summary>
        /// <param name="semiTestID">半检ID</param>
        /// <returns>大于0：成功;等于0：失败</returns>
        public static int DeleteSemiTestDataByID(int semiTestID)
        {

            // Accumulates the row counts of all three updates; the caller receives this sum, not
            // just the header count.
            int affectedRows = 0;
            // A fresh transaction per call, so the three updates commit or roll back together.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                oracleTrConn.Connect();
                // Soft delete: rows are kept and only ValueFlag is cleared, working from defects
                // up to details and then the header. None of the statements filter on the current
                // ValueFlag, so calling again for an already deleted ID matches the same rows and
                // returns the same positive total.
                string strSql = " update TP_PM_SemiTestDefect set ValueFlag=0 where SemiTestID=:SemiTestID";
                string strSql1 = " update TP_PM_SemiTestDetail set ValueFlag=0 where SemiTestID=:SemiTestID";
                string strSql2 = " update TP_PM_SemiTest set ValueFlag=0 where SemiTestID=:SemiTestID";
                // One parameter array is shared by all three statements, each of which binds only
                // :SemiTestID.
                OracleParameter[] param = new OracleParameter[] { new OracleParameter(":SemiTestID", OracleDbType.Int32,semiTestID,System.Data.ParameterDirection.Input) };

                // Example: a header with 2 detail rows and 3 defect rows gives 3 + 2 + 1 = 6 as
                // the returned total.
                affectedRows += oracleTrConn.ExecuteNonQuery(strSql, param);
                affectedRows += oracleTrConn.ExecuteNonQuery(strSql1, param);
                affectedRows += oracleTrConn.ExecuteNonQuery(strSql2, param);

                // A total of 0 means no row in any of the three tables carried this SemiTestID;
                // the transaction is rolled back and 0, the failure value, is returned.
                if (affectedRows > 0)
                {
                    oracleTrConn.Commit();
                }
                else
                {
                    oracleTrConn.Rollback();
                }

            }
            catch (Exception ex)
            {
                // Undoes every update made so far before the exception goes back to the caller, so
                // a failure part way through does not leave some tables flagged and others not.
                oracleTrConn.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on every exit, exceptions included; the state check skips disconnecting
                // when the connection never opened or was already closed by a branch above.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Disconnect();
                }
            }

            return affectedRows;
        }

       

        /// <summary>
        /// 验证操作时间戳
        /// </summary>
        /// <param name="semiTestID">半检ID</param>
        /// <param name="opTimeStamp">操作时间戳</param>
        /// <returns>大于0：成功;等于0：失败</returns>
        public static int ValidateOPTimeStamp(int semiTestID, DateTime opTimeStamp)
        {

            // Never changed below, so a matching row yields 0; only the no-match branch returns
            // anything else.
            int affectedRows = 0;
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                oracleTrConn.Connect();
                // Optimistic check: a row is found only when both the ID and the exact timestamp
                // match, so a different stored timestamp and a missing ID give the same empty
                // result.
                string strSql = "SELECT OPTimeStamp FROM TP_PM_SemiTest WHERE SemiTestID =:SemiTestID and OPTimeStamp = :OPTimeStamp";


                // The timestamp is bound as OracleDbType.TimeStamp rather than Date, so the
                // comparison uses the full value passed in.
                OracleParameter[] param = new OracleParameter[] { 
                new OracleParameter(":SemiTestID", OracleDbType.Int32, semiTestID, System.Data.ParameterDirection.Input),
                new OracleParameter(":OPTimeStamp", OracleDbType.TimeStamp, opTimeStamp, System.Data.ParameterDirection.Input) };
                DataSet ds = oracleTrConn.GetSqlResultToDs(strSql, param);

                // No matching row returns -1, while a match falls through and returns 0. Example:
                // ID 15 with a stale timestamp gives -1, and ID 15 with the current one gives 0. A
                // null DataSet also takes the else branch and returns 0.
                if (ds != null && ds.Tables[0].Rows.Count == 0)
                {
                    // Nothing was written, so Commit only ends the transaction; the connection is
                    // closed here because of the early return, and the finally block still runs
                    // and checks the state first.
                    oracleTrConn.Commit();
                    oracleTrConn.Disconnect();
                    return -1;
                }
                else
                {
                    oracleTrConn.Commit();
                }


            }
            catch (Exception ex)
            {
                // Rolling back a read-only transaction only releases it before the exception is
                // rethrown.
                oracleTrConn.Rollback();
                throw ex;
            }
            finally
            {
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Disconnect();
                }
            }

            return affectedRows;

        }
        #endregion
        #region 半检审核

        /// <summary>
        /// 更新审核状态
        /// </summary>
        /// <param name="semiTestID">半检ID</param>
        /// <returns>影响行数</returns>
        public static int UpdateSemiTestByID(int semiTestID, int auditStatus, SUserInfo sUserInfo)
        {

            int affectedRows = 0;
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                oracleTrConn.Connect();
                // AuditlDate takes sysdate, the database server's clock, and Auditor is the
                // logged-in user's ID; auditStatus is written as given, with no check of its value
                // or of the header's current status.
                string strSql = "update TP_PM_SemiTest set AuditStatus=:AuditStatus,Auditor=:Auditor,AuditlDate=sysdate  WHERE SemiTestID =:SemiTestID";
                OracleParameter[] param = new OracleParameter[] {new OracleParameter(":AuditStatus", OracleDbType.Int32, auditStatus, System.Data.ParameterDirection.Input), 
                new OracleParameter(":semiTestID", OracleDbType.Int32,semiTestID,System.Data.ParameterDirection.Input)
                , new OracleParameter(":Auditor", OracleDbType.Int32,sUserInfo.UserID,System.Data.ParameterDirection.Input)};
                // The row count returned is the number of headers changed, 0 when no header has
                // this ID.
                affectedRows = oracleTrConn.ExecuteNonQuery(strSql, param);
                // Commit only when a header was updated; an unknown ID leads to a rollback and a
                // return of 0.
                if (affectedRows > 0)
                {
                    oracleTrConn.Commit();
                }
                else
                {
                    oracleTrConn.Rollback();
                }
            }
            catch (Exception ex)
            {
                oracleTrConn.Rollback();
                throw ex;
            }
            finally
            {
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Disconnect();
                }
            }

            return affectedRows;
        }

        #endregion
        #region 作废品撤销
        /// <summary>
        /// 作废撤销
        /// </summary>
        /// <param name="barcode">条码</param>
        /// <param name="sUserInfo">当前登陆者信息</param>
        /// <returns>处理结果</returns>
        public static ServiceResultEntity AddCancelScrapProduction(string barcode, SUserInfo sUserInfo)
        {
            // Result carries a code: -1 when no qualifying scrap record exists, -200 when the undo
            // is refused (Message then says why), otherwise the total rows changed by the undo.
            ServiceResultEntity serviceResultEntity = new ServiceResultEntity();
            int affectedRows = 0;
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                oracleTrConn.Connect();
                // Stays null when the scrap record has no audit date, which skips the cancel-days
                // limit check below.
                DateTime? auditDate = null;
                int scrapProductId = 0;
                //进销存作废数据验证
                string strSql = @"select ScrapProductID,AuditDate,recyclingflag from TP_PM_ScrapProduct 
                                where barcode=:barcode and valueflag=1 and AuditStatus=1 
                                      and goodsleveltypeid=8 and 
                                createtime=(select max(createtime) from TP_PM_ScrapProduct  where barcode=:barcode and valueflag=1 and AuditStatus=1   and goodsleveltypeid=8)";
                // The query picks the newest live, approved scrap record with goods level type 8
                // for the barcode through the max CreateTime subquery; if two records share that
                // CreateTime, both are returned and only the first row is used.
                OracleParameter[] param = new OracleParameter[] { 
                new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,System.Data.ParameterDirection.Input)};
                DataSet ds = oracleTrConn.GetSqlResultToDs(strSql, param);
                // No qualifying record gives -1 with no message; nothing has been written yet, so
                // the rollback only closes the transaction.
                if (ds != null && ds.Tables[0].Rows.Count == 0)
                {
                    affectedRows = -1;
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                    serviceResultEntity.Result = affectedRows;
                    return serviceResultEntity;
                }
                else
                {
                    // A positive recycling flag means the product was already recycled, so the
                    // undo is refused with -200 before any write.
                    if (Convert.ToInt32(ds.Tables[0].Rows[0]["recyclingflag"]) > 0)
                    {
                        affectedRows = -200;
                        oracleTrConn.Rollback();
                        oracleTrConn.Disconnect();
                        serviceResultEntity.Result = affectedRows;
                        serviceResultEntity.Message = "此产品已经回收，不能撤销";
                        return serviceResultEntity;
                    }
                    // The chosen record's ID is kept so that only this scrap record is retired
                    // later, even if older scrap records exist for the same barcode.
                    scrapProductId = Convert.ToInt32(ds.Tables[0].Rows[0]["ScrapProductID"]);
                    // A DBNull audit date becomes null here, because Convert.ToDateTime would
                    // throw on DBNull.
                    auditDate = Convert.IsDBNull(ds.Tables[0].Rows[0]["auditDate"]) ? (DateTime?)null : Convert.ToDateTime(ds.Tables[0].Rows[0]["auditDate"]);
                    if (auditDate != null)
                    {
                        // Reads the cancel-days limit for the user's account from system settings;
                        // a missing setting or a value of 0 or less applies no limit and the undo
                        // continues.
                        strSql = "select settingvalue from TP_MST_SystemSetting where settingcode=:settingcode and accountid=:accountid";
                        param = new OracleParameter[] { 
                                new OracleParameter(":settingcode", OracleDbType.Varchar2,SettingType.InvoicingSystemCancelDaysLimit.ToString(),System.Data.ParameterDirection.Input),
                                new OracleParameter(":accountid", OracleDbType.Int32,sUserInfo.AccountID,System.Data.ParameterDirection.Input)};
                        ds = oracleTrConn.GetSqlResultToDs(strSql, param);
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            if (Convert.ToInt32(ds.Tables[0].Rows[0]["settingvalue"]) > 0)
                            {
                                // BarcodeAllowCancel gets the audit date, the limit in days, the
                                // setting code and the user; only its Result sign and Message are
                                // used. A negative Result refuses the undo with -200 and passes
                                // its Message through.
                                ServiceResultEntity entity = PMModuleLogic.BarcodeAllowCancel(Convert.ToDateTime(auditDate), Convert.ToInt32(ds.Tables[0].Rows[0]["settingvalue"]), SettingType.InvoicingSystemCancelDaysLimit.ToString(), sUserInfo);
                                if (Convert.ToInt32(entity.Result) < 0)
                                {
                                    affectedRows = -200;
                                    oracleTrConn.Rollback();
                                    oracleTrConn.Disconnect();
                                    serviceResultEntity.Result = affectedRows;
                                    serviceResultEntity.Message = entity.Message;
                                    return serviceResultEntity;
                                }
                            }
                        }


                    }
                    // Restores the product to in-production by copying its row back from
                    // TP_PM_InProductionTrash. Most columns are copied as they are, but
                    // UpdateUserID becomes the current user, GoodsLevelID and GoodsLevelTypeID are
                    // set to null, and ProcedureTime becomes sysdate. Every trash row with this
                    // barcode is copied.
                    strSql = @"insert into TP_PM_InProduction(BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
                                                    PROCEDUREMODEL, MODELTYPE, REWORKPROCEDUREID, 
                                                    ISPUBLICBODY, GOODSID, GOODSCODE, GOODSNAME, 
                                                    USERID, GROUTINGDAILYID, GROUTINGDAILYDETAILID, GROUTINGDATE, 
                                                    GROUTINGLINEID, GROUTINGLINECODE, GROUTINGLINENAME, GMOULDTYPEID, 
                                                    CANMANYTIMES, GROUTINGLINEDETAILID, GROUTINGMOULDCODE, MOULDCODE, 
                                                    REMARKS, ACCOUNTID, VALUEFLAG, CREATETIME, 
                                                    CREATEUSERID, UPDATETIME, UPDATEUSERID,
                                                    ISREFIRE, GOODSLEVELID, GOODSLEVELTYPEID, DEFECTFLAG, 
                                                     GROUTINGUSERID, GROUTINGUSERCODE, GROUTINGNUM, 
                                                    KILNID, KILNCODE, KILNNAME, KILNCARID, 
                                                    KILNCARCODE, KILNCARNAME, KILNCARBATCHNO, KILNCARPOSITION,SpecialRepairFlag,FlowProcedureID
                                                    ,FlowProcedureTime,ProcedureID,ProcedureTime,ProductionDataID,logoid,IsReworkFlag,SemiCheckID
                                            ) 
                                           select BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
                                                PROCEDUREMODEL, MODELTYPE, REWORKPROCEDUREID, 
                                                ISPUBLICBODY, GOODSID, GOODSCODE, GOODSNAME, 
                                                USERID, GROUTINGDAILYID, GROUTINGDAILYDETAILID, GROUTINGDATE, 
                                                GROUTINGLINEID, GROUTINGLINECODE, GROUTINGLINENAME, GMOULDTYPEID, 
                                                CANMANYTIMES, GROUTINGLINEDETAILID, GROUTINGMOULDCODE, MOULDCODE, 
                                                REMARKS, ACCOUNTID, VALUEFLAG, CREATETIME, 
                                                CREATEUSERID, UPDATETIME,  :UpdateUserID,
                                                ISREFIRE, null, null, DEFECTFLAG, 
                                                 GROUTINGUSERID, GROUTINGUSERCODE, GROUTINGNUM, 
                                                KILNID, KILNCODE, KILNNAME, KILNCARID, 
                                                KILNCARCODE, KILNCARNAME, KILNCARBATCHNO, KILNCARPOSITION,SpecialRepairFlag,FlowProcedureID ,
                                                FlowProcedureTime,ProcedureID,sysdate,ProductionDataID,logoid,IsReworkFlag,SemiCheckID
                                                from TP_PM_InProductionTrash where barcode=:barcode ";

                    param = new OracleParameter[] { 
                                new OracleParameter(":UpdateUserID", OracleDbType.Int32,sUserInfo.UserID,System.Data.ParameterDirection.Input),
                                new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,System.Data.ParameterDirection.Input)

                        };
                    // Each statement's row count is added to the running total that later decides
                    // between commit and rollback.
                    affectedRows += oracleTrConn.ExecuteNonQuery(strSql, param);

                    // Deleting the trash rows after copying keeps the barcode out of both tables
                    // at once; the insert must come first, or the row would be gone before it
                    // could be copied.
                    strSql = @"delete from TP_PM_InProductionTrash where barcode=:barcode ";
                    param = new OracleParameter[] { 
                                new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,System.Data.ParameterDirection.Input)

                        };
                    affectedRows += oracleTrConn.ExecuteNonQuery(strSql, param);

                    // Retires only the scrap record chosen above by clearing its ValueFlag, so
                    // that record no longer qualifies for the first query.
                    strSql = @"update  TP_PM_ScrapProduct set valueflag=0 where ScrapProductid=:ScrapProductid ";
                    param = new OracleParameter[] { 
                                new OracleParameter(":ScrapProductid", OracleDbType.Int32,scrapProductId,System.Data.ParameterDirection.Input)

                        };
                    affectedRows += oracleTrConn.ExecuteNonQuery(strSql, param);


                    // Looks for a live production-data-in row for the barcode; the insert below
                    // runs only when none exists, so repeated undos do not add duplicates.
                    strSql = "select 1 from tp_pm_productiondatain where barcode=:barcode and valueflag=1";
                    param = new OracleParameter[] { 
                                new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,System.Data.ParameterDirection.Input)};
                    ds = oracleTrConn.GetSqlResultToDs(strSql, param);
                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        // Copies every live TP_PM_ProductionData row for the barcode into
                        // tp_pm_productiondatain with TriggerFlag forced to 1; all other columns,
                        // ProductionDataID included, are copied unchanged.
                        strSql = @"insert into tp_pm_productiondatain
                       (
                            ProductionDataID,
                            BarCode,
                            CentralizedBatchNo,
                            ProductionLineID,
                            ProductionLineCode,
                            ProductionLineName,
                            ProcedureID,
                            ProcedureCode,
                            ProcedureName,
                            ProcedureModel,
                            ModelType,
                            PieceType,
                            IsReworked,
                            NodeType,
                            IsPublicBody,
                            IsReFire,
                            GoodsLevelID,
                            GoodsLevelTypeID,
                            SpecialRepairFlag,
                            OrganizationID,
                            GoodsID,
                            GoodsCode,
                            GoodsName,
                            UserID,
                            UserCode,
                            UserName,
                            ClassesSettingID,
                            KilnID,
                            KilnCode,
                            KilnName,
                            KilnCarID,
                            KilnCarCode,
                            KilnCarName,
                            KilnCarBatchNo,
                            KilnCarPosition,
                            ReworkProcedureID,
                            ReworkProcedureCode,
                            ReworkProcedureName,
                            GroutingDailyID,
                            GroutingDailyDetailID,
                            GroutingLineID,
                            GroutingLineCode,
                            GroutingLineName,
                            GMouldTypeID,
                            CanManyTimes,
                            GroutingLineDetailID,
                            GroutingDate,
                            GroutingMouldCode,
                            MouldCode,
                            GroutingUserID,
                            GroutingUserCode,
                            GroutingNum,
                            Remarks,
                            AccountDate,
                            SettlementFlag,
                            AccountID,
                            ValueFlag,
                            CreateTime,
                            CreateUserID,
                            UpdateTime,
                            UpdateUserID,
                            OPTimeStamp,
                            TriggerFlag,
                            logoid,
                            BackOutTime,BackOutUserID,BackOutUserCode,CheckTime
                        )
                        select 
                        ProductionDataID,
                            BarCode,
                            CentralizedBatchNo,
                            ProductionLineID,
                            ProductionLineCode,
                            ProductionLineName,
                            ProcedureID,
                            ProcedureCode,
                            ProcedureName,
                            ProcedureModel,
                            ModelType,
                            PieceType,
                            IsReworked,
                            NodeType,
                            IsPublicBody,
                            IsReFire,
                            GoodsLevelID,
                            GoodsLevelTypeID,
                            SpecialRepairFlag,
                            OrganizationID,
                            GoodsID,
                            GoodsCode,
                            GoodsName,
                            UserID,
                            UserCode,
                            UserName,
                            ClassesSettingID,
                            KilnID,
                            KilnCode,
                            KilnName,
                            KilnCarID,
                            KilnCarCode,
                            KilnCarName,
                            KilnCarBatchNo,
                            KilnCarPosition,
                            ReworkProcedureID,
                            ReworkProcedureCode,
                            ReworkProcedureName,
                            GroutingDailyID,
                            GroutingDailyDetailID,
                            GroutingLineID,
                            GroutingLineCode,
                            GroutingLineName,
                            GMouldTypeID,
                            CanManyTimes,
                            GroutingLineDetailID,
                            GroutingDate,
                            GroutingMouldCode,
                            MouldCode,
                            GroutingUserID,
                            GroutingUserCode,
                            GroutingNum,
                            Remarks,
                            AccountDate,
                            SettlementFlag,
                            AccountID,
                            ValueFlag,
                            CreateTime,
                            CreateUserID,
                            UpdateTime,
                            UpdateUserID,
                            OPTimeStamp,
                            1,
                            logoid,
                            BackOutTime,BackOutUserID,BackOutUserCode,CheckTime
                         from TP_PM_ProductionData where valueflag=1 and barcode=:barcode
                        ";
                        // Reuses the parameter array from the existence check, which fits because
                        // this statement binds only :barcode. If the product has no live
                        // production data, this adds 0.
                        affectedRows += oracleTrConn.ExecuteNonQuery(strSql, param);
                    }
                    // Example: one trash row restored (1), one trash row deleted (1), the scrap
                    // record retired (1) and one production-data-in row added (1) give 4, which is
                    // committed and returned as Result. Only a total of 0 rolls back.
                    if (affectedRows > 0)
                    {
                        oracleTrConn.Commit();
                        oracleTrConn.Disconnect();
                    }
                    else
                    {
                        oracleTrConn.Rollback();
                        oracleTrConn.Disconnect();
                    }


                }
            }
            catch (Exception ex)
            {
                // A failure in any check or write rolls back the whole undo, so the product is not
                // left half restored, and the exception is rethrown.
                oracleTrConn.Rollback();
                throw ex;
            }
            finally
            {
                // The branches above already disconnect on their normal paths, so this matters
                // mostly after an exception or a failed Connect.
                if (oracleTrConn.ConnState == ConnectionState.Open) oracleTrConn.Disconnect();
            }
            // Reached only after the full undo path; the early refusals returned above with their
            // own codes.
            serviceResultEntity.Result = affectedRows;
            return serviceResultEntity;
        }
        #endregion
    }
}
