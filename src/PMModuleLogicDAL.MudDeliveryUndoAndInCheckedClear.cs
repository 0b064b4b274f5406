/*
 * Undoes two production steps for barcodes, each inside one Oracle transaction.
 * AddChancelDeliverMudBarCode checks a single barcode in this order: its grouting daily detail,
 * its in-production row and an optional timeout setting. It then switches off the newest
 * production record and either deletes the in-production row or rewinds it to the record before.
 * Last, it clears the daily detail's hand-over flags and sets the used-barcode status.
 * SaveClearInChecked walks a comma-separated barcode list: it cancels each barcode's
 * inspection-intake detail, copies its in-production row to a backup table, then deletes that row
 * and its production records. Both methods add up affected-row counts as they write, commit only
 * when the sum is positive, and on an exception roll back while the connection is open and
 * rethrow.
 */
using System;
using System.Linq;

using System.Data.Sql;
using System.Data.SqlClient;
using System.Data;

using Oracle.DataAccess.Client;

using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;

using Brisalin.LANLEVO.PRD.Basics.DataAccess;


namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// Undoes a body hand-over for one barcode inside a single transaction. It returns 0 or
        /// less when it rolls back and a positive total of affected rows when it commits. The
        /// negative codes are -1 (no grouting detail), -2 (already a finished product), -7 (no
        /// in-production row), -3 (scrapped), -8 (reworked), -5 (no production records), -6 (a
        /// required write hit no row) and -200 (rejected, with a Message).
        /// </summary>
        public static ServiceResultEntity AddChancelDeliverMudBarCode(string barcode, SUserInfo sUserInfo)
        {
            // Result is filled in just before each return, so callers always get an entity, with a
            // Message only on the -200 paths.
            ServiceResultEntity result = new ServiceResultEntity();
            // Holds one of two things: the running sum of affected rows, or, on an early exit, a
            // negative code that overwrites the sum. Its final value is copied into result.Result.
            int mRefreshCommandResult = 0;

            // The transaction is created before the try so that the catch and finally blocks can
            // reach it. Every read and write below runs on this one transaction, so a rollback
            // undoes all of them together.
            IDBTransaction dbTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                DateTime? deliverTime = null;
                // Only the valid grouting detail (valueflag=1) is read. Its DeliverTime is kept
                // only to feed the timeout check further down.
                string selectSql = "select DeliverTime from TP_PM_GroutingDailyDetail where barcode=:barcode and valueflag=1";
                OracleParameter[] selectParaArr = new OracleParameter[] { 
                    new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                    };
                // Tables[0] is read without a null check here, unlike the production-record query
                // below.
                DataSet ds = dbTransaction.GetSqlResultToDs(selectSql, selectParaArr);
                if (ds.Tables[0].Rows.Count == 0)
                {
                    mRefreshCommandResult = -1;//条码无交坯信息
                    // Every early exit follows the same steps: roll back, disconnect, store the
                    // code and return. Nothing read so far stays open, and no write has happened
                    // yet at this point.
                    dbTransaction.Rollback();
                    dbTransaction.Disconnect();
                    result.Result = mRefreshCommandResult;
                    return result;
                }
                else
                {
                    // An empty DeliverTime leaves deliverTime null, which skips the timeout check
                    // below.
                    if (ds.Tables[0].Rows[0]["DeliverTime"].ToString() != "")
                    {
                        // Convert.ToDateTime converts the column value. A value that is not a date
                        // throws and ends in the catch block, which rolls back.
                        deliverTime = Convert.ToDateTime(ds.Tables[0].Rows[0]["DeliverTime"]);
                    }
                }

                int? flowProcedureID = null;
                // These five columns of the valid in-production row drive the guard checks that
                // follow. The first check that fails decides the returned code.
                selectSql = "select MODELTYPE,InScrapFlag,flowProcedureID,IsReworkFlag,Specialrepairflag from TP_PM_InProduction where barcode=:barcode and valueflag=1";
                selectParaArr = new OracleParameter[] { 
                    new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                    };
                ds = dbTransaction.GetSqlResultToDs(selectSql, selectParaArr);

                // Without an in-production row there is nothing to roll back. The result is -2
                // when the barcode is already a finished product and -7 otherwise.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    //如果查无入库信息,则表明此条码已手动标识为成品. 交坯撤销将条码类型返原.
                    selectSql = "select 1 from TP_PM_FinishedProduct where barcode=:barcode";
                    // The :barcode parameter array from the previous query is reused because this
                    // query binds the same single name.
                    ds = dbTransaction.GetSqlResultToDs(selectSql, selectParaArr);
                    // A finished-product row found while the in-production row is missing gives
                    // -2. The undo stops here, and neither table is touched.
                    if (ds.Tables[0].Rows.Count > 0)
                    {
                        mRefreshCommandResult = -2;
                        dbTransaction.Rollback();
                        dbTransaction.Disconnect();
                        result.Result = mRefreshCommandResult;
                        return result;
                    }

                    // Reached when the barcode has neither an in-production row nor a
                    // finished-product row.
                    mRefreshCommandResult = -7;
                    dbTransaction.Rollback();
                    dbTransaction.Disconnect();
                    result.Result = mRefreshCommandResult;
                    return result;
                }
                else
                {
                    // 交坯的条码不是泥浆了，不能再做撤销交坯了
                    if (ds.Tables[0].Rows[0]["MODELTYPE"].ToString() != "5")
                    {
                        // Only a MODELTYPE whose text equals "5" passes. Any other value,
                        // including the empty text of a null column, returns -200 with a message.
                        mRefreshCommandResult = -200;
                        dbTransaction.Rollback();
                        dbTransaction.Disconnect();
                        result.Result = mRefreshCommandResult;
                        result.Message = "非交坯工序，不能交坯撤销";
                        return result;
                    }

                    // A Specialrepairflag of "1" blocks the undo with -200 and a message. It is
                    // tested before the scrap and rework flags, so a row that is both repaired and
                    // scrapped reports -200, not -3.
                    if (ds.Tables[0].Rows[0]["Specialrepairflag"].ToString() == "1")
                    {
                        mRefreshCommandResult = -200;
                        dbTransaction.Rollback();
                        dbTransaction.Disconnect();
                        result.Result = mRefreshCommandResult;
                        result.Message = "干补后不允许撤销";
                        return result;
                    }

                    if (ds.Tables[0].Rows[0]["InScrapFlag"].ToString() == "1")
                    {
                        // A scrapped row returns -3 before the rework flag is read. A row that is
                        // both scrapped and reworked therefore reports -3, not -8.
                        mRefreshCommandResult = -3;
                        dbTransaction.Rollback();
                        dbTransaction.Disconnect();
                        result.Result = mRefreshCommandResult;
                        return result;
                    }

                    // Anything other than "0", including an empty value from a null column, counts
                    // as reworked and blocks the undo.
                    if (ds.Tables[0].Rows[0]["IsReworkFlag"].ToString() != "0")
                    {
                        mRefreshCommandResult = -8;
                        dbTransaction.Rollback();
                        dbTransaction.Disconnect();
                        result.Result = mRefreshCommandResult;
                        return result;
                    }
                    flowProcedureID = Convert.ToInt32(ds.Tables[0].Rows[0]["flowProcedureID"]);
                }

                //撤销交坯时如果设置了允许撤销交坯及模泥超时次数大于0，进行撤销交坯提示
                if (deliverTime.HasValue)
                {
                    // The setting is looked up per account, with KilnTimeoutAllowRevokeDeliver as
                    // its code. This query runs only when a DeliverTime was found above.
                    selectSql = "select settingvalue from TP_MST_SystemSetting where settingcode=:settingcode and accountid=:accountid";
                    selectParaArr = new OracleParameter[] { 
                    new OracleParameter(":settingcode", OracleDbType.Varchar2,SettingType.KilnTimeoutAllowRevokeDeliver.ToString(), ParameterDirection.Input),
                    new OracleParameter(":accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input)
                    };
                    ds = dbTransaction.GetSqlResultToDs(selectSql, selectParaArr);
                    // When the setting row is missing, or its value is 0 or less, the timeout
                    // check is skipped and the undo goes on.
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // A settingvalue that is not a number makes Convert.ToInt32 throw, which
                        // ends in the catch block and rolls back.
                        if (Convert.ToInt32(ds.Tables[0].Rows[0]["settingvalue"]) > 0)
                        {
                            // The delivery time, the setting value and the setting code are passed
                            // on. Any negative Result from BarcodeAllowCancel rejects the undo
                            // with -200 and carries that call's Message over unchanged.
                            ServiceResultEntity barcodeStatusResult = PMModuleLogic.BarcodeAllowCancel((DateTime)deliverTime, Convert.ToInt32(ds.Tables[0].Rows[0]["settingvalue"]), SettingType.KilnTimeoutAllowRevokeDeliver.ToString(), sUserInfo);
                            if (Convert.ToInt32(barcodeStatusResult.Result) < 0)
                            {
                                mRefreshCommandResult = -200;
                                dbTransaction.Rollback();
                                dbTransaction.Disconnect();
                                result.Result = mRefreshCommandResult;
                                result.Message = barcodeStatusResult.Message;
                                return result;
                            }
                        }
                    }
                }

                //把生产记录设置无效
                selectSql = @"select ProductionDataID,
                                           ProcedureID,
                                           ProcedureModel,
                                           ModelType,
                                           ReworkProcedureID,
                                           UserID,
(select max(ProcedureID) from Tp_Pm_ProductiondataIn inpp where inpp.barcode = :barcode and inpp.ProductionDataID > t.ProductionDataID and ModelType=8 and valueflag='1') p8id --干补
                                      from (select ProductionDataID,
                                                   ProcedureID,
                                                   ProcedureModel,
                                                   ModelType,
                                                   ReworkProcedureID,
                                                   UserID
                                              from Tp_Pm_ProductiondataIn
                                             where barcode = :barcode
                                               and valueflag = 1 and ModelType<>8
                                             order by ProductionDataID desc) t 
                                     where rownum <= 2";
                // One :barcode parameter is supplied, and the query text uses that name both in
                // the inner select and in the p8id subquery.
                selectParaArr = new OracleParameter[1] { 
                        new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                    };
                // rownum <= 2 applies after the inner descending sort. For example, with valid
                // records 10, 12 and 15, none of model type 8, the rows are 15 and then 12, and 10
                // is never read.
                DataSet mDataArray = dbTransaction.GetSqlResultToDs(selectSql, selectParaArr);
                // A missing or empty result table is treated as no records here.
                if (mDataArray == null || mDataArray.Tables.Count == 0 || mDataArray.Tables[0].Rows.Count == 0)
                {
                    // No valid non-type-8 production record means there is nothing to switch off,
                    // so the undo stops with -5.
                    mRefreshCommandResult = -5;// 无记录无法撤销
                    dbTransaction.Rollback();
                    dbTransaction.Disconnect();
                    result.Result = mRefreshCommandResult;
                    return result;
                }

                // Row 0 is the newest production record that is not model type 8. The last row is
                // the record just before it, or row 0 itself when only one row exists. The
                // subquery gives the highest type-8 ProcedureID recorded after that row. When
                // there is none, the row's own ProcedureID is used, so p8id always comes from the
                // step the barcode returns to.
                object p8id = mDataArray.Tables[0].Rows[mDataArray.Tables[0].Rows.Count-1]["p8id"];
                if (p8id == null || p8id == DBNull.Value)
                {
                    p8id = mDataArray.Tables[0].Rows[mDataArray.Tables[0].Rows.Count - 1]["ProcedureID"];
                }

                // mCommandResult holds only the count of the latest write, so each step can be
                // checked on its own while the total keeps growing.
                int mCommandResult = 0;
                // Only the newest record, row 0, is switched off. Earlier records stay valid so
                // they can be restored from.
                selectSql = "update Tp_Pm_ProductiondataIn set valueflag=0 ,updateuserid=" + sUserInfo.UserID;
                // The where clause is appended after the parameters are built. The ID comes from
                // row 0's productionDataID column, and DataRow finds that column without regard to
                // case.
                selectParaArr = new OracleParameter[2] { 
                    new OracleParameter(":productionDataID", OracleDbType.Int32, Convert.ToInt32(mDataArray.Tables[0].Rows[0]["productionDataID"]), ParameterDirection.Input),
                    new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)                    
                };
                selectSql += " where ProductionDataID=:productionDataID and barcode=:barcode";
                mCommandResult = dbTransaction.ExecuteNonQuery(selectSql, selectParaArr);
                // mRefreshCommandResult starts at 0 here and collects the affected-row counts of
                // every write. The final check commits only when the total is above 0. The early
                // exits overwrite it with a negative code instead.
                mRefreshCommandResult += mCommandResult;
                // An update that matched no row stops the whole undo with -6, so the in-production
                // row is never changed without its production record.
                if (mCommandResult == 0)
                {
                    mRefreshCommandResult = -6;
                    dbTransaction.Rollback();
                    dbTransaction.Disconnect();
                    result.Result = mRefreshCommandResult;
                    return result;
                }
                // A single record means the hand-over was the barcode's only production step.
                // There is no earlier state to restore, so the in-production row is removed and
                // the daily detail's BEGINNINGFLAG is reset.
                if (mDataArray.Tables[0].Rows.Count == 1)
                {
                    //从入库表删除
                    selectSql = "delete from  TP_PM_InProduction where barcode=:barcode";
                    // Every in-production row of the barcode is deleted, with no valueflag filter,
                    // since the barcode has no earlier step to return to.
                    selectParaArr = new OracleParameter[1] { 
                    new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                    };
                    mCommandResult = dbTransaction.ExecuteNonQuery(selectSql, selectParaArr);
                    mRefreshCommandResult += mCommandResult;
                    // A delete that removed nothing returns -6 and rolls back the
                    // production-record update made just before.
                    if (mCommandResult == 0)
                    {
                        mRefreshCommandResult = -6;
                        dbTransaction.Rollback();
                        dbTransaction.Disconnect();
                        result.Result = mRefreshCommandResult;
                        return result;
                    }

                    #region 湿坯日报
                    // This write's count is neither added to the total nor checked, so a missing
                    // daily detail row does not stop the undo.
                    dbTransaction.ExecuteNonQuery("update TP_PM_GroutingDailyDetail set BEGINNINGFLAG = '0' where BARCODE = :barcode", new OracleParameter[] {
                        new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                    });
                    #endregion
                }
                else
                {
                    // With two records, the in-production row is rolled back to row 1.
                    // FlowProcedureID takes row 1's ProcedureID, while ProcedureID takes p8id, so
                    // any type-8 step after row 1 remains the current procedure.
                    selectSql = @"update TP_PM_InProduction
                                   set FlowProcedureID = :flowProcedureID,
                                       ProcedureModel      = :procedureModel,
                                       ProcedureID         = :ProcedureID,
                                       ModelType           = :modelType,
                                       ReworkProcedureID   = :reworkProcedureID,
                                       UserID              = :userID,
                                       updateuserid = :updateuserid,
                                       ProductionDataID = :ProductionDataID
                                       --logoid = :logoid
                                 where barcode = :barcode";
                    // ProductionDataID is set to row 1's ID. The in-production row then points at
                    // the record that stays valid. The logoid assignment sits inside an SQL
                    // comment, so that column keeps its value.
                    selectParaArr = new OracleParameter[9] { 
                    new OracleParameter(":flowProcedureID", OracleDbType.Int32, mDataArray.Tables[0].Rows[1]["ProcedureID"], ParameterDirection.Input),
                    new OracleParameter(":ProcedureID", OracleDbType.Int32, p8id, ParameterDirection.Input),
                    new OracleParameter(":procedureModel", OracleDbType.Int32, mDataArray.Tables[0].Rows[1]["procedureModel"], ParameterDirection.Input),
                    new OracleParameter(":modelType", OracleDbType.Int32, mDataArray.Tables[0].Rows[1]["modelType"], ParameterDirection.Input),
                    new OracleParameter(":reworkProcedureID", OracleDbType.Int32, mDataArray.Tables[0].Rows[1]["reworkProcedureID"], ParameterDirection.Input),
                    new OracleParameter(":userID", OracleDbType.Int32, mDataArray.Tables[0].Rows[1]["userID"], ParameterDirection.Input),
                    new OracleParameter(":updateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                    new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                    new OracleParameter(":ProductionDataID", OracleDbType.Int32, mDataArray.Tables[0].Rows[1]["ProductionDataID"], ParameterDirection.Input),
                    };
                    // Row 1 always exists in this branch, because the query returns at most two
                    // rows and the one-row case took the other branch.
                    mCommandResult = dbTransaction.ExecuteNonQuery(selectSql, selectParaArr);
                    mRefreshCommandResult += mCommandResult;
                    // Zero rows updated means the in-production row vanished within the
                    // transaction. The undo returns -6, which also discards the production-record
                    // update.
                    if (mCommandResult == 0)
                    {
                        mRefreshCommandResult = -6;
                        dbTransaction.Rollback();
                        dbTransaction.Disconnect();
                        result.Result = mRefreshCommandResult;
                        return result;
                    }
                }

                // The daily detail's hand-over and repair flags are cleared in both branches, so
                // the barcode looks as if it had never been handed over.
                selectSql = "update  TP_PM_GroutingDailyDetail set"
                                       + " SpecialRepairFlag=0,"
                                       + "ScrapFlag=0,"
                                       + "IsPublicBody=0,"
                                       + "DeliverFlag=0,"
                                       + "DeliverTime=null,"
                                       + "DeliverUserID=null,"
                                       + "DeliverUserCode=null"
                                + " where barcode=:barcode";

                // The update has no valueflag filter, so every grouting detail row of the barcode
                // is cleared, not only the valid one read at the start.
                selectParaArr = new OracleParameter[1] { 
                    new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                    };
                mCommandResult = dbTransaction.ExecuteNonQuery(selectSql, selectParaArr);
                // This count is added but not checked. A missing daily detail row does not stop
                // the undo; it only lowers the total.
                mRefreshCommandResult += mCommandResult;

                // The barcode status follows the same one-or-two-record split as the in-production
                // step above: 1 when the in-production row was deleted, 3 when it was rolled back.
                if (mDataArray.Tables[0].Rows.Count == 1) // 帮补删除只有一条记录
                {
                    // Neither status update checks its count, so a barcode with no used-barcode
                    // row still commits, as long as the earlier writes made the total positive.
                    selectSql = "update TP_PM_USEDBARCODE set barcodestatus=1 where  BarCode=:barcode";
                }
                else
                {
                    selectSql = "update TP_PM_USEDBARCODE set barcodestatus=3 where  BarCode=:barcode";
                }
                selectParaArr = new OracleParameter[1] { 
                new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                };
                mCommandResult = dbTransaction.ExecuteNonQuery(selectSql, selectParaArr);
                // Example for one record, with one matching row in every table: the record update
                // (1), the delete (1), the daily detail update (1) and the status update (1) give
                // a total of 4, which commits.
                mRefreshCommandResult += mCommandResult;

                // Every earlier failure path has already returned, so this mostly catches a run
                // where none of the last writes touched a row.
                if (mRefreshCommandResult <= 0)
                {
                    dbTransaction.Rollback();
                    dbTransaction.Disconnect();
                }
                else
                {
                    // Commit happens only here. Every earlier write stays pending until this
                    // point.
                    dbTransaction.Commit();
                    dbTransaction.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Rollback is attempted only while the connection is still open. The exception is
                // then rethrown to the caller.
                if (dbTransaction.ConnState == ConnectionState.Open)
                {
                    dbTransaction.Rollback();
                    dbTransaction.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // Every branch above already disconnects. This guard only closes a connection that
                // is still open after an exception or an unexpected path.
                if (dbTransaction.ConnState == ConnectionState.Open)
                    dbTransaction.Disconnect();
            }

            // Reached only after the final commit or rollback. Result is the positive total when
            // committed and 0 or less when rolled back.
            result.Result = mRefreshCommandResult;
            return result;
        }

#region 清除已关联
        /// <summary>
        /// Clears a comma-separated list of barcodes from the inspection-intake batch inCheckedID,
        /// all in one transaction. A break code (-1 reworked, -2 scrapped) on any barcode, or
        /// nothing changed at all, rolls back the whole batch, including barcodes already processed.
        /// </summary>
        public static int SaveClearInChecked(int inCheckedID, string barcodes, SUserInfo sUserInfo)
        {
            // Holds one of two things: the running total over all barcodes, or -1 or -2 after a
            // break. Commit or rollback for the whole batch rests on it.
            int mRefreshCommandResult = 0;
            // One transaction covers the whole list. A failure on any barcode therefore undoes the
            // barcodes handled before it.
            IDBTransaction mTransaction = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                #region 变量声明

                string selectSql = "";

                OracleParameter[] selectParaArr = null;

                // Entries are used exactly as split, with no trimming, so spaces or an empty entry
                // are passed on as barcode values.
                string[] barcode = barcodes.Split(',');

                #endregion

                // Each pass issues up to seven statements for one barcode. Their counts all add
                // into the same total.
                for (int i = 0; i < barcode.Length; i++)
                {
                    // 检测条码是否顶级型坯或开片坯
                    selectSql = "select p.modeltype from tp_pm_inproduction p where  p.barcode = :barcode";
                    selectParaArr = new OracleParameter[1]
                    {
                        new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode[i], ParameterDirection.Input)
                    };
                    // An empty or whitespace model type skips the switch, and the barcode goes on
                    // to the flag checks.
                    string mModelType = mTransaction.GetSqlResultToStr(selectSql, selectParaArr);
                    if (!string.IsNullOrWhiteSpace(mModelType))
                    {
                        // Barcodes whose model type is one of these four are skipped without being
                        // changed.
                        switch ((ProcedureModelType)Convert.ToInt32(mModelType))
                        {
                            // continue moves to the next barcode without touching the total. A
                            // list made only of such barcodes ends at 0 and rolls back. A model
                            // type that is not a number throws in Convert.ToInt32 and ends in the
                            // catch block.
                            case ProcedureModelType.DatumBasket:   //基础库
                            case ProcedureModelType.SimpleBasket:    //普通库
                            case ProcedureModelType.EmptyBasket:     //空类
                            case ProcedureModelType.InspectionWarehouse:    //已报废
                                continue;
                        }
                    }

                    //检查湿坯工序
                    selectSql = "select IsReworkFlag,InScrapFlag from tp_pm_inproduction p where  p.barcode = :barcode";
                    selectParaArr = new OracleParameter[] 
                    {
                        new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode[i], ParameterDirection.Input)
                    };
                    // The flags are read again in a second query rather than together with the
                    // model type above.
                    DataSet mDataSet = mTransaction.GetSqlResultToDs(selectSql, selectParaArr);
                    // A barcode with no in-production row passes these checks and goes on to the
                    // updates below.
                    if (mDataSet != null && mDataSet.Tables[0].Rows.Count > 0)
                    {
                        // The rework check comes first, so a barcode that is both reworked and
                        // scrapped ends with -1. Anything but "0" counts as reworked here.
                        if (mDataSet.Tables[0].Rows[0]["IsReworkFlag"].ToString() != "0")
                        {
                            mRefreshCommandResult = -1;// 外销入库取消.条码已返工
                            // The break ends the loop with a negative result, which makes the code
                            // below roll back every barcode in the batch.
                            break;
                        }

                        // The -2 code overwrites any positive total gathered from earlier
                        // barcodes, so the batch still rolls back.
                        if (mDataSet.Tables[0].Rows[0]["InScrapFlag"].ToString() == "1")
                        {
                            mRefreshCommandResult = -2;// 外销入库取消.条码已报废
                            break;
                        }
                    }

                    // 把状态更新为3：取消入库
                    selectSql = "update TP_PM_INCHECKEDDETAIL p"
                              + " set p.INCHECKEDFLAG = '3'"	// 取消入库
                              + " /*, p.valueflag='0'*/"
                              + " where p.INCHECKEDID=:InCheckedID"
                              + " and p.barcode =:barcode"
                              + " and p.InCheckedFlag='0'";     // 可结算

                    // Only detail rows of this batch whose InCheckedFlag is still '0' change to
                    // '3'. Clearing the same barcode again adds 0 for this step. The valueflag
                    // reset sits inside an SQL comment and is not applied.
                    selectParaArr = new OracleParameter[2] { 
					new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode[i], ParameterDirection.Input),
                    new OracleParameter(":InCheckedID", OracleDbType.Int32, inCheckedID, ParameterDirection.Input)
                    };

                    mRefreshCommandResult += mTransaction.ExecuteNonQuery(selectSql, selectParaArr);

                    // 备份记录到历史表中
                    selectSql = @"INSERT INTO tp_pm_inproduction_tmp
                                  (barcode
                                  ,productionlineid
                                  ,productionlinecode
                                  ,productionlinename
                                  ,proceduremodel
                                  ,modeltype
                                  ,reworkprocedureid
                                  ,ispublicbody
                                  ,goodsid
                                  ,goodscode
                                  ,goodsname
                                  ,userid
                                  ,groutingdailyid
                                  ,groutingdailydetailid
                                  ,groutingdate
                                  ,groutinglineid
                                  ,groutinglinecode
                                  ,groutinglinename
                                  ,gmouldtypeid
                                  ,canmanytimes
                                  ,groutinglinedetailid
                                  ,groutingmouldcode
                                  ,mouldcode
                                  ,remarks
                                  ,accountid
                                  ,valueflag
                                  ,createtime
                                  ,createuserid
                                  ,updatetime
                                  ,updateuserid
                                  ,optimestamp
                                  ,isrefire
                                  ,goodslevelid
                                  ,goodsleveltypeid
                                  ,defectflag
                                  ,groutinguserid
                                  ,groutingusercode
                                  ,groutingnum
                                  ,kilnid
                                  ,kilncode
                                  ,kilnname
                                  ,kilncarid
                                  ,kilncarcode
                                  ,kilncarname
                                  ,kilncarbatchno
                                  ,kilncarposition
                                  ,specialrepairflag
                                  ,flowprocedureid
                                  ,flowproceduretime
                                  ,procedureid
                                  ,proceduretime
                                  ,productiondataid
                                  ,deleteduserid
                                  ,deletedusercode
                                   --,trashflag
                                   --,deletedtime
                                  ,logoid)
                                  SELECT barcode
                                        ,productionlineid
                                        ,productionlinecode
                                        ,productionlinename
                                        ,proceduremodel
                                        ,modeltype
                                        ,reworkprocedureid
                                        ,ispublicbody
                                        ,goodsid
                                        ,goodscode
                                        ,goodsname
                                        ,userid
                                        ,groutingdailyid
                                        ,groutingdailydetailid
                                        ,groutingdate
                                        ,groutinglineid
                                        ,groutinglinecode
                                        ,groutinglinename
                                        ,gmouldtypeid
                                        ,canmanytimes
                                        ,groutinglinedetailid
                                        ,groutingmouldcode
                                        ,mouldcode
                                        ,remarks
                                        ,accountid
                                        ,valueflag
                                        ,createtime
                                        ,createuserid
                                        ,updatetime
                                        ,updateuserid
                                        ,optimestamp
                                        ,isrefire
                                        ,goodslevelid
                                        ,goodsleveltypeid
                                        ,defectflag
                                        ,groutinguserid
                                        ,groutingusercode
                                        ,groutingnum
                                        ,kilnid
                                        ,kilncode
                                        ,kilnname
                                        ,kilncarid
                                        ,kilncarcode
                                        ,kilncarname
                                        ,kilncarbatchno
                                        ,kilncarposition
                                        ,specialrepairflag
                                        ,flowprocedureid
                                        ,flowproceduretime
                                        ,procedureid
                                        ,proceduretime
                                        ,productiondataid
                                        ,:deleteduserid
                                        ,:deletedusercode
                                         --,inscrapflag
                                        ,logoid
                                    FROM tp_pm_inproduction p
                                   WHERE p.barcode = :barcode
                                     AND p.modeltype not in (1,2,3,6)
                                     AND p.IsReworkFlag = '0' AND p.InScrapFlag = '0'  
                ";
                    // The backup row takes the acting user's ID and code as its deleted-user
                    // values. It uses the same filter as the delete below, so the copy and the
                    // delete cover the same rows.
                    selectParaArr = new OracleParameter[3] { 
					new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode[i], ParameterDirection.Input)
					,new OracleParameter(":deleteduserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input)
					,new OracleParameter(":deletedusercode", OracleDbType.NVarchar2, sUserInfo.UserCode, ParameterDirection.Input)
					};

                    // A barcode that fails the model type or flag filter inserts nothing here,
                    // adding 0 to the total.
                    mRefreshCommandResult += mTransaction.ExecuteNonQuery(selectSql, selectParaArr);

                    // The filter repeats the backup's conditions, so only a row that was just
                    // copied can be removed.
                    selectSql = " delete from tp_pm_inproduction p where p.barcode =:barcode AND p.modeltype not in (1,2,3,6) AND p.IsReworkFlag = '0' AND p.InScrapFlag = '0'";
                    selectParaArr = new OracleParameter[1] { 
					new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode[i], ParameterDirection.Input)
				};
                    // The check below tests only this barcode's delete; the total keeps every
                    // barcode's count.
                    int mDeleteResult = mTransaction.ExecuteNonQuery(selectSql, selectParaArr);
                    mRefreshCommandResult += mDeleteResult;

                    // Production records are removed only when the in-production row was actually
                    // deleted. Skipped or filtered-out barcodes keep their history.
                    if (mDeleteResult > 0)
                    {
                        // 清除过该条码，必须删除记录。
                        selectSql = " delete from tp_pm_productiondatain p where p.barcode = :barcode";
                        selectParaArr = new OracleParameter[1] { 
						new OracleParameter(":barcode", OracleDbType.NVarchar2, barcode[i], ParameterDirection.Input)
					};
                        // Every production record of the barcode is deleted, valid or not, once
                        // its in-production row is gone.
                        mRefreshCommandResult += mTransaction.ExecuteNonQuery(selectSql, selectParaArr);
                    }
                }

                // The final commit or rollback depends on the total over all barcodes, or on a
                // break code.
                if (mRefreshCommandResult <= 0)
                {
                    // Example: two barcodes, each with one detail row, one copied and deleted
                    // in-production row and three production records, give 1+1+1+3 per barcode.
                    // The total is 12, which commits.
                    mTransaction.Rollback();
                    mTransaction.Disconnect();
                }
                else
                {
                    mTransaction.Commit();
                    mTransaction.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Rollback runs only while the connection is still open. The exception is then
                // rethrown to the caller.
                if (mTransaction.ConnState == ConnectionState.Open)
                {
                    mTransaction.Rollback();
                    mTransaction.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // Both final branches already disconnect, so this only closes a connection left
                // open by another path.
                if (mTransaction.ConnState == ConnectionState.Open)
                    mTransaction.Disconnect();
            }

            // A positive value means the batch was committed. A value of 0 or less means it was
            // rolled back, with -1 and -2 naming the blocking flag.
            return mRefreshCommandResult;
        }
#endregion
    }
}
