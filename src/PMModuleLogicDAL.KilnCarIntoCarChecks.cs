/*
 * Two static methods roll back the recorded progress of the goods on a kiln car, all inside one
 * Oracle transaction per call. Each method turns the kiln car code into an ID, requires active
 * goods on the car and at least one in-production row at the given flow procedure, then handles
 * the car's goods one barcode at a time. For each barcode it restores TP_PM_InProduction from an
 * earlier ProductionDataIn record and invalidates the newer records. It also resets
 * TP_PM_KilnCarStatus from the batch's TP_PM_KilnCarData entries and, after the loop, invalidates
 * those entries. The second method picks different records, carries logoid, leaves
 * TP_PM_KilnCarGoods in place and invalidates a single KilnCarData entry.
 */
using System;
using System.Data;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.Library;
using Brisalin.LANLEVO.PRD.Service.DataModels;


namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// Returns -99 when no active kiln car in the user's account matches kilncarcode. Returns
        /// -98 when the car has no active goods, and -97 when none of its in-production rows is at
        /// procedureid. Returns -1 when any per-barcode write changes no row, and 1 after a
        /// successful commit. Exceptions are rethrown after a rollback.
        /// </summary>
        public static int CheckKilnCarByIntoCar(string kilncarcode, int procedureid, SUserInfo sUserInfo)
        {
            // Holds the row count of each write in the loop; the final status code overwrites it
            // before returning.
            int iReturn = 0;
            // Every query and write below goes through this one object, so the final Rollback also
            // undoes all updates made in earlier loop passes.
            IDBTransaction dbtran = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // The finally block disconnects only while the connection state is still Open, so
                // this must succeed before any query runs.
                dbtran.Connect();
                // valueflag=1 limits every lookup in this method to active rows, and the account
                // filter keeps car codes of other accounts from matching.
                string sql = @"select kilncarid from tp_mst_kilncar where  kilncarcode=:kilncarcode and valueflag=1 and accountid=:accountid";
                OracleParameter[] parameters = new OracleParameter[]{new OracleParameter(":kilncarcode",OracleDbType.Varchar2,kilncarcode,ParameterDirection.Input),
                    new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
                             };
                DataSet dsKilnCarId = dbtran.GetSqlResultToDs(sql, parameters);
                int KilnCarID = 0;
                // Commit here only ends the transaction, because nothing has been written yet. A
                // null DataSet skips this branch, and the next line then throws, which leads to
                // the catch block.
                if (dsKilnCarId != null && dsKilnCarId.Tables[0].Rows.Count == 0)
                {
                    dbtran.Commit();
                    iReturn = -99;
                    return iReturn;
                }
                // If the code matches more than one active car, only the first row returned is
                // used.
                KilnCarID = Convert.ToInt32(dsKilnCarId.Tables[0].Rows[0]["kilncarid"]);

                // Each goods row gives a barcode for the per-barcode steps, plus the batch number
                // used to find the car's KilnCarData entries.
                sql = "select barcode,KilnCarBatchNo from TP_PM_KilnCarGoods where KilnCarID=:KilnCarID and accountid=:accountid and valueflag=1";
                parameters = new OracleParameter[]{new OracleParameter(":KilnCarID",OracleDbType.Int32,KilnCarID,ParameterDirection.Input),
                    new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
                };
                DataSet dsKilnCarData = dbtran.GetSqlResultToDs(sql, parameters);
                // As with the car lookup, an empty result commits without any write and returns
                // before the existence check below.
                if (dsKilnCarData != null && dsKilnCarData.Tables[0].Rows.Count == 0)
                {
                    dbtran.Commit();
                    iReturn = -98;
                    return iReturn;
                }
                // This is only an existence test. At least one in-production row of this car must
                // already be at the requested flow procedure, or nothing is changed and -97 is
                // returned.
                sql = "select 1 from TP_PM_InProduction where KilnCarID=:KilnCarID and accountid=:accountid and valueflag=1 and FlowProcedureID=:FlowProcedureID";
                parameters = new OracleParameter[]{new OracleParameter(":KilnCarID",OracleDbType.Int32,KilnCarID,ParameterDirection.Input),
                    new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                     new OracleParameter(":FlowProcedureID",OracleDbType.Int32,procedureid,ParameterDirection.Input)
                };
                dsKilnCarId = dbtran.GetSqlResultToDs(sql, parameters);
                if (dsKilnCarId != null && dsKilnCarId.Tables[0].Rows.Count == 0)
                {
                    dbtran.Commit();
                    iReturn = -97;
                    return iReturn;
                }
                // KilnCarDataID and KilnCarBatchNo keep the values from the last loop pass that
                // set them, and they drive the update after the loop. flag records whether any
                // step failed.
                int KilnCarDataID = 0;
                string KilnCarBatchNo = "";
                bool flag = false;
                // A failed step sets flag and breaks out, so the remaining barcodes are skipped
                // and the rollback after the loop undoes the earlier passes.
                for (int i = 0; i < dsKilnCarData.Tables[0].Rows.Count; i++)
                {
                    // The inner query sorts by ProductionDataID descending, and rownum <= 1 keeps
                    // the newest active record whose ModelType is neither 1 nor 2; a null
                    // ModelType fails both tests too. Example: ids 100 (type 0), 101 (type 1) and
                    // 102 (type 2) give 100.
                    string sql1 = @"select ProductionDataID,
                                           ProcedureID,
                                           ProcedureModel,
                                           ModelType,
                                           ReworkProcedureID,
                                           UserID
                                      from (select ProductionDataID,
                                                   ProcedureID,
                                                   ProcedureModel,
                                                   ModelType,
                                                   ReworkProcedureID,
                                                   UserID
                                              from Tp_Pm_ProductiondataIn
                                             where barcode = :barcode
                                               and valueflag = 1 and ModelType<>1  and ModelType<>2 
                                             order by ProductionDataID desc)
                                     where rownum <=1";
                    OracleParameter[] parameters1 = new OracleParameter[]{
                       new OracleParameter(":barcode",OracleDbType.Varchar2,dsKilnCarData.Tables[0].Rows[i]["barcode"].ToString(),ParameterDirection.Input)
                    };
                    DataSet dsData = dbtran.GetSqlResultToDs(sql1, parameters1);
                    // A barcode with no such record counts as a failure for the whole call.
                    if (dsData == null || dsData.Tables.Count == 0 || dsData.Tables[0].Rows.Count != 1)
                    {
                        flag = true;
                        break;
                    }
                    // FlowProcedureID and ProcedureID both take the picked record's ProcedureID
                    // through the same placeholder. The update matches on barcode only, so every
                    // in-production row with this barcode changes, not just rows on this car.
                    string strUpdate = @"update TP_PM_InProduction
                                   set FlowProcedureID = :flowProcedureID,
                                       ProcedureModel      = :procedureModel,
                                       ProcedureID         = :flowProcedureID,
                                       ModelType           = :modelType,
                                       ReworkProcedureID   = :reworkProcedureID,
                                       UserID              = :userID,
                                       updateuserid = :updateuserid
                                 where barcode = :barcode";
                    parameters1 = new OracleParameter[] {
                      new OracleParameter(":flowProcedureID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["ProcedureID"],ParameterDirection.Input),
                      new OracleParameter(":procedureModel",OracleDbType.Int32,dsData.Tables[0].Rows[0]["procedureModel"],ParameterDirection.Input),
                      new OracleParameter(":modelType",OracleDbType.Int32,dsData.Tables[0].Rows[0]["modelType"],ParameterDirection.Input),
                      new OracleParameter(":reworkProcedureID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["reworkProcedureID"],ParameterDirection.Input),
                      new OracleParameter(":userID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["userID"],ParameterDirection.Input),
                      new OracleParameter(":updateuserid",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                       new OracleParameter(":barcode",OracleDbType.Varchar2,dsKilnCarData.Tables[0].Rows[i]["barcode"].ToString(),ParameterDirection.Input)
                    };
                    // Zero rows means no in-production row exists for the barcode.
                    iReturn = dbtran.ExecuteNonQuery(strUpdate, parameters1);
                    if (iReturn == 0)
                    {
                        flag = true;
                        break;
                    }
                    //更新追溯总表的进出数据
                    parameters1 = new OracleParameter[]{
                     new OracleParameter(":productionDataID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["productionDataID"],ParameterDirection.Input),
                      new OracleParameter(":barcode",OracleDbType.Varchar2,dsKilnCarData.Tables[0].Rows[i]["barcode"].ToString(),ParameterDirection.Input)
                    };
                    // Takes the first active goods level of type 12 in the account; the result
                    // does not depend on the barcode, so every pass gets the same level.
                    string strSql = "select GoodsLevelID,GoodsLevelName,GoodsLevelTypeID from TP_MST_GoodsLevel where GoodsLevelTypeID=12 and AccountID="+sUserInfo.AccountID+" and ValueFlag=1";
                    DataSet ds = dbtran.GetSqlResultToDs(strSql, null);
                    Int32? goodlevel = null;
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        goodlevel = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelID"]);
                    }

                    // Invalidates every record of the barcode newer than the picked one, whatever
                    // its current valueflag, and stamps the type-12 level when one was found. In
                    // the example, rows 101 and 102 change. If the picked record is already the
                    // newest, zero rows change and the whole call rolls back.
                    strSql = "update TP_PM_ProductionDataIn set valueflag=0 ,updateuserid=" + sUserInfo.UserID;
                    if (goodlevel!=null)
                    {
                        strSql += ",GoodsLevelID=" + goodlevel;
                        strSql += ",GoodsLevelTypeID=12";
                    }
                    strSql += "  where  barcode=:barcode and  ProductionDataID>:productionDataID ";

                    iReturn = dbtran.ExecuteNonQuery(strSql, parameters1);
                    if (iReturn == 0)
                    {
                        flag = true;
                        break;
                    }
                    // Removes the barcode from the car's goods, matched by barcode alone; zero
                    // rows deleted counts as a failure.
                    strSql = "delete TP_PM_KilnCarGoods where BarCode=:barCode";
                    parameters1 = new OracleParameter[] { 
                         new OracleParameter(":barCode",OracleDbType.Varchar2,dsKilnCarData.Tables[0].Rows[i]["barcode"],ParameterDirection.Input)
                    };
                    iReturn = dbtran.ExecuteNonQuery(strSql, parameters1);
                    if (iReturn == 0)
                    {
                        flag = true;
                        break;
                    }
                    //添加核查  最一个是否有与的入窑（转运站）流片(多次入窑)
                    sql = @"select KilnCarDataID, ProductionLineID,ProcedureID,
                            ProcedureCode,ProcedureName,ProcedureModel,ModelType,PieceType
                            from TP_PM_KilnCarData where KilnCarID=:KilnCarID and accountid=:accountid and valueflag=1 and KilnCarBatchNo=:KilnCarBatchNo order by KilnCarDataID ";
                    // Rows come back in ascending KilnCarDataID order, so row 0 is the earliest
                    // active entry of the batch on this car.
                    parameters1 = new OracleParameter[]{
                       new OracleParameter(":KilnCarID",OracleDbType.Int32,KilnCarID,ParameterDirection.Input),
                        new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                        new OracleParameter(":KilnCarBatchNo",OracleDbType.Varchar2,dsKilnCarData.Tables[0].Rows[i]["KilnCarBatchNo"].ToString(),ParameterDirection.Input)
                    };
                    // Set on every pass before the query, so after the loop it holds the batch of
                    // the last barcode reached, even after a break.
                    KilnCarBatchNo = dsKilnCarData.Tables[0].Rows[i]["KilnCarBatchNo"].ToString();
                    dsData = dbtran.GetSqlResultToDs(sql, parameters1);
                    // If the batch has no active entry, the car status is left alone and
                    // KilnCarDataID keeps any value from an earlier pass.
                    if (dsData != null && dsData.Tables[0].Rows.Count > 0)
                    {
                        // The earliest entry's ID becomes the lower bound for the invalidation
                        // after the loop.
                        KilnCarDataID = Convert.ToInt32(dsData.Tables[0].Rows[0]["KilnCarDataID"]);
                        //修改窑车为可装状态
                        strUpdate = @"update TP_PM_KilnCarStatus set 
                                     ProductionLineID=:ProductionLineID
                                     ,ProcedureID=:ProcedureID
                                     ,ProcedureCode=:ProcedureCode
                                     ,ProcedureName=:ProcedureName
                                     ,ProcedureModel=:ProcedureModel
                                     ,ModelType=:ModelType
                                     ,PieceType=:PieceType
                                     ,KilnCarStatus=0,LoadingTime=null,IntoKilnTime=null,OutKilnTime=null,UnloadingTime=null
                                     where KilnCarID=:KilnCarID";
                        // Copies the line, procedure and piece fields from the earliest entry.
                        // Sets KilnCarStatus to 0 and clears the loading, into-kiln, out-kiln and
                        // unloading times.
                        parameters1 = new OracleParameter[]{
                            new OracleParameter(":ProductionLineID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["ProductionLineID"],ParameterDirection.Input),
                            new OracleParameter(":ProcedureID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["ProcedureID"],ParameterDirection.Input),
                            new OracleParameter(":ProcedureCode",OracleDbType.Varchar2,dsData.Tables[0].Rows[0]["ProcedureCode"].ToString(),ParameterDirection.Input),
                            new OracleParameter(":ProcedureModel",OracleDbType.Varchar2,dsData.Tables[0].Rows[0]["ProcedureModel"].ToString(),ParameterDirection.Input),
                            new OracleParameter(":ModelType",OracleDbType.Int32,Convert.ToInt32(dsData.Tables[0].Rows[0]["ModelType"]),ParameterDirection.Input),
                            new OracleParameter(":PieceType",OracleDbType.Varchar2,dsData.Tables[0].Rows[0]["PieceType"].ToString(),ParameterDirection.Input),
                            new OracleParameter(":KilnCarID",OracleDbType.Int32,KilnCarID,ParameterDirection.Input),
                              new OracleParameter(":ProcedureName",OracleDbType.Varchar2,dsData.Tables[0].Rows[0]["ProcedureName"].ToString(),ParameterDirection.Input)

                        };
                        // Zero rows means the car has no status row, which also fails the call.
                        iReturn = dbtran.ExecuteNonQuery(strUpdate, parameters1);
                        if (iReturn == 0)
                        {
                            flag = true;
                            break;
                        }
                    }
                   
                }
                // Runs even when flag is set, inside the same transaction, so the rollback below
                // discards it too. Example: batch B with active entries 7, 9 and 12 gives
                // KilnCarDataID 7, and all three entries become inactive. If no entry was ever
                // found, the bound stays 0 and every KilnCarData row with that batch number
                // matches.
                string strSql2 = "update TP_PM_KilnCarData set valueflag=0,UpdateUserID=" + sUserInfo.UserID + " where KilnCarDataID>=" + KilnCarDataID + " and KilnCarBatchNo=:KilnCarBatchNo";

                // r is not checked, so a zero count here does not fail the call.
                int r = dbtran.ExecuteNonQuery(strSql2, new OracleParameter[] {
                    new OracleParameter(":KilnCarBatchNo",OracleDbType.Varchar2,KilnCarBatchNo,ParameterDirection.Input)
                });

                // flag alone decides the outcome: any failed step rolls back all writes made in
                // the loop and returns -1.
                if (flag)
                {
                    iReturn = -1;
                    dbtran.Rollback();
                }
                else
                {
                    iReturn = 1;
                    dbtran.Commit();
                }
                return iReturn;
            }
            catch (Exception ex)
            {
                // Undoes every write made so far, then passes the exception on to the caller.
                dbtran.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on every exit, including the early returns for -99, -98 and -97.
                if (dbtran.ConnState == ConnectionState.Open)
                {
                    //断开数据库连接
                    dbtran.Disconnect();
                }
            }
        }

        /// <summary>
        /// Same return codes, lookups and loop as CheckKilnCarByIntoCar; the differences are noted
        /// at the steps below.
        /// </summary>
        public static int CheckKilnCarByIntoCar2(string kilncarcode, int procedureid, SUserInfo sUserInfo)
        {
            int iReturn = 0;
            IDBTransaction dbtran = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                dbtran.Connect();
                string sql = @"select kilncarid from tp_mst_kilncar where  kilncarcode=:kilncarcode and valueflag=1 and accountid=:accountid";
                OracleParameter[] parameters = new OracleParameter[]{new OracleParameter(":kilncarcode",OracleDbType.Varchar2,kilncarcode,ParameterDirection.Input),
                    new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
                             };
                DataSet dsKilnCarId = dbtran.GetSqlResultToDs(sql, parameters);
                int KilnCarID = 0;
                // As in the first method, committing here only ends the transaction, since nothing
                // has been written.
                if (dsKilnCarId != null && dsKilnCarId.Tables[0].Rows.Count == 0)
                {
                    dbtran.Commit();
                    iReturn = -99;
                    return iReturn;
                }
                KilnCarID = Convert.ToInt32(dsKilnCarId.Tables[0].Rows[0]["kilncarid"]);

                sql = "select barcode,KilnCarBatchNo from TP_PM_KilnCarGoods where KilnCarID=:KilnCarID and accountid=:accountid and valueflag=1";
                parameters = new OracleParameter[]{new OracleParameter(":KilnCarID",OracleDbType.Int32,KilnCarID,ParameterDirection.Input),
                    new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
                };
                DataSet dsKilnCarData = dbtran.GetSqlResultToDs(sql, parameters);
                if (dsKilnCarData != null && dsKilnCarData.Tables[0].Rows.Count == 0)
                {
                    dbtran.Commit();
                    iReturn = -98;
                    return iReturn;
                }
                // The same existence test: an in-production row of this car must be at procedureid
                // before anything is written.
                sql = "select 1 from TP_PM_InProduction where KilnCarID=:KilnCarID and accountid=:accountid and valueflag=1 and FlowProcedureID=:FlowProcedureID";
                parameters = new OracleParameter[]{new OracleParameter(":KilnCarID",OracleDbType.Int32,KilnCarID,ParameterDirection.Input),
                    new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                     new OracleParameter(":FlowProcedureID",OracleDbType.Int32,procedureid,ParameterDirection.Input)
                };
                dsKilnCarId = dbtran.GetSqlResultToDs(sql, parameters);
                if (dsKilnCarId != null && dsKilnCarId.Tables[0].Rows.Count == 0)
                {
                    dbtran.Commit();
                    iReturn = -97;
                    return iReturn;
                }
                // There is no batch-number variable here; only KilnCarDataID carries over to the
                // single-row update after the loop.
                int KilnCarDataID = 0;
                bool flag = false;
                for (int i = 0; i < dsKilnCarData.Tables[0].Rows.Count; i++)
                {
                    // Excludes only ModelType 2, so a type 1 record can be picked, and logoid is
                    // read as well. With ids 100 (type 0), 101 (type 1) and 102 (type 2), the pick
                    // is 101, and later only 102 is invalidated.
                    string sql1 = @"select ProductionDataID,
                                           ProcedureID,
                                           ProcedureModel,
                                           ModelType,
                                           ReworkProcedureID,
                                           UserID,
                                            logoid
                                      from (select ProductionDataID,
                                                   ProcedureID,
                                                   ProcedureModel,
                                                   ModelType,
                                                   ReworkProcedureID,
                                                   UserID,
                                                    logoid
                                              from Tp_Pm_ProductiondataIn
                                             where barcode = :barcode
                                               and valueflag = 1 and ModelType<>2 
                                             order by ProductionDataID desc)
                                     where rownum <=1";
                    OracleParameter[] parameters1 = new OracleParameter[]{
                       new OracleParameter(":barcode",OracleDbType.Varchar2,dsKilnCarData.Tables[0].Rows[i]["barcode"].ToString(),ParameterDirection.Input)
                    };
                    DataSet dsData = dbtran.GetSqlResultToDs(sql1, parameters1);
                    if (dsData == null || dsData.Tables.Count == 0 || dsData.Tables[0].Rows.Count != 1)
                    {
                        flag = true;
                        break;
                    }
                    // The same restore as in the first method, with logoid also copied from the
                    // picked record.
                    string strUpdate = @"update TP_PM_InProduction
                                   set FlowProcedureID = :flowProcedureID,
                                       ProcedureModel      = :procedureModel,
                                       ProcedureID         = :flowProcedureID,
                                       ModelType           = :modelType,
                                       ReworkProcedureID   = :reworkProcedureID,
                                       UserID              = :userID,
                                       updateuserid = :updateuserid,
                                         logoid = :logoid
                                 where barcode = :barcode";
                    // A database null turns into an empty string through ToString, so a missing
                    // logoid is passed as a plain null instead of the column value.
                    parameters1 = new OracleParameter[] {
                      new OracleParameter(":flowProcedureID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["ProcedureID"],ParameterDirection.Input),
                      new OracleParameter(":procedureModel",OracleDbType.Int32,dsData.Tables[0].Rows[0]["procedureModel"],ParameterDirection.Input),
                      new OracleParameter(":modelType",OracleDbType.Int32,dsData.Tables[0].Rows[0]["modelType"],ParameterDirection.Input),
                      new OracleParameter(":reworkProcedureID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["reworkProcedureID"],ParameterDirection.Input),
                      new OracleParameter(":userID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["userID"],ParameterDirection.Input),
                      new OracleParameter(":updateuserid",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                       new OracleParameter(":barcode",OracleDbType.Varchar2,dsKilnCarData.Tables[0].Rows[i]["barcode"].ToString(),ParameterDirection.Input),
                         new OracleParameter(":logoid",OracleDbType.Int32,dsData.Tables[0].Rows[0]["logoid"].ToString()==""?null:dsData.Tables[0].Rows[0]["logoid"],ParameterDirection.Input)
                    };
                    // Zero rows updated, meaning no in-production row has this barcode, fails the
                    // call.
                    iReturn = dbtran.ExecuteNonQuery(strUpdate, parameters1);
                    if (iReturn == 0)
                    {
                        flag = true;
                        break;
                    }
                    //更新追溯总表的进出数据
                    parameters1 = new OracleParameter[]{
                     new OracleParameter(":productionDataID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["productionDataID"],ParameterDirection.Input),
                      new OracleParameter(":barcode",OracleDbType.Varchar2,dsKilnCarData.Tables[0].Rows[i]["barcode"].ToString(),ParameterDirection.Input)
                    };
                    // The same type-12 level lookup as in the first method, repeated on every pass
                    // with the same result.
                    string strSql = "select GoodsLevelID,GoodsLevelName,GoodsLevelTypeID from TP_MST_GoodsLevel where GoodsLevelTypeID=12 and AccountID=" + sUserInfo.AccountID + " and ValueFlag=1";
                    DataSet ds = dbtran.GetSqlResultToDs(strSql, null);
                    Int32? goodlevel = null;
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        goodlevel = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelID"]);
                    }

                    // The same invalidation of newer records as in the first method; a picked
                    // record that is already the newest makes this change zero rows and fails the
                    // call.
                    strSql = "update TP_PM_ProductionDataIn set valueflag=0,updateuserid= " + sUserInfo.UserID;
                    if (goodlevel != null)
                    {
                        strSql += ",GoodsLevelID=" + goodlevel;
                        strSql += ",GoodsLevelTypeID=12";
                    }
                    strSql += "  where  barcode=:barcode and  ProductionDataID>:productionDataID ";

                    iReturn = dbtran.ExecuteNonQuery(strSql, parameters1);
                    if (iReturn == 0)
                    {
                        flag = true;
                        break;
                    }

                    //添加核查  最一个是否有与的入窑（转运站）流片(多次入窑)
                    sql = @"select KilnCarDataID, ProductionLineID,ProcedureID,
                            ProcedureCode,ProcedureName,ProcedureModel,ModelType,PieceType
                            from TP_PM_KilnCarData where KilnCarID=:KilnCarID and accountid=:accountid and valueflag=1 and KilnCarBatchNo=:KilnCarBatchNo order by KilnCarDataID ";
                    // TP_PM_KilnCarGoods is not deleted in this method, so the barcodes stay on
                    // the car; the batch number still comes from this barcode's goods row.
                    parameters1 = new OracleParameter[]{
                       new OracleParameter(":KilnCarID",OracleDbType.Int32,KilnCarID,ParameterDirection.Input),
                        new OracleParameter(":accountid",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                        new OracleParameter(":KilnCarBatchNo",OracleDbType.Varchar2,dsKilnCarData.Tables[0].Rows[i]["KilnCarBatchNo"].ToString(),ParameterDirection.Input)
                    };
                    dsData = dbtran.GetSqlResultToDs(sql, parameters1);
                    if (dsData != null && dsData.Tables[0].Rows.Count > 0)
                    {
                        // Takes the last, highest KilnCarDataID, while the status fields below
                        // still come from row 0, the earliest entry. Example: entries 7, 9 and 12
                        // give KilnCarDataID 12 and status fields from entry 7.
                        KilnCarDataID = Convert.ToInt32(dsData.Tables[0].Rows[dsData.Tables[0].Rows.Count - 1]["KilnCarDataID"]);
                        //修改窑车为可装状态
                        strUpdate = @"update TP_PM_KilnCarStatus set 
                                     ProductionLineID=:ProductionLineID
                                     ,ProcedureID=:ProcedureID
                                     ,ProcedureCode=:ProcedureCode
                                     ,ProcedureName=:ProcedureName
                                     ,ProcedureModel=:ProcedureModel
                                     ,ModelType=:ModelType
                                     ,PieceType=:PieceType
                                     ,KilnCarStatus=0,IntoKilnTime=null,OutKilnTime=null,UnloadingTime=null
                                     where KilnCarID=:KilnCarID";
                        // The same reset as in the first method, except LoadingTime is kept.
                        parameters1 = new OracleParameter[]{
                            new OracleParameter(":ProductionLineID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["ProductionLineID"],ParameterDirection.Input),
                            new OracleParameter(":ProcedureID",OracleDbType.Int32,dsData.Tables[0].Rows[0]["ProcedureID"],ParameterDirection.Input),
                            new OracleParameter(":ProcedureCode",OracleDbType.Varchar2,dsData.Tables[0].Rows[0]["ProcedureCode"].ToString(),ParameterDirection.Input),
                            new OracleParameter(":ProcedureModel",OracleDbType.Varchar2,dsData.Tables[0].Rows[0]["ProcedureModel"].ToString(),ParameterDirection.Input),
                            new OracleParameter(":ModelType",OracleDbType.Int32,Convert.ToInt32(dsData.Tables[0].Rows[0]["ModelType"]),ParameterDirection.Input),
                            new OracleParameter(":PieceType",OracleDbType.Varchar2,dsData.Tables[0].Rows[0]["PieceType"].ToString(),ParameterDirection.Input),
                            new OracleParameter(":KilnCarID",OracleDbType.Int32,KilnCarID,ParameterDirection.Input),
                              new OracleParameter(":ProcedureName",OracleDbType.Varchar2,dsData.Tables[0].Rows[0]["ProcedureName"].ToString(),ParameterDirection.Input)

                        };
                        // Zero rows means the car has no status row and fails the call.
                        iReturn = dbtran.ExecuteNonQuery(strUpdate, parameters1);
                        if (iReturn == 0)
                        {
                            flag = true;
                            break;
                        }
                    }

                }
                // Invalidates exactly one KilnCarData row by ID, with no batch or car filter; if
                // no entry was ever found, the ID is 0. Runs even when flag is set, and the
                // rollback below discards it in that case.
                string strSql2 = "update TP_PM_KilnCarData set valueflag=0,UpdateUserID=" + sUserInfo.UserID + " where KilnCarDataID=" + KilnCarDataID;

                // The count is not checked, so a zero count here does not fail the call.
                int r = dbtran.ExecuteNonQuery(strSql2, null);

                // Any failed step rolls back everything written in the loop and returns -1;
                // otherwise the commit returns 1.
                if (flag)
                {
                    iReturn = -1;
                    dbtran.Rollback();
                }
                else
                {
                    iReturn = 1;
                    dbtran.Commit();
                }
                return iReturn;
            }
            catch (Exception ex)
            {
                // Undoes all writes, then passes the exception on to the caller.
                dbtran.Rollback();
                throw ex;
            }
            finally
            {
                // Runs on every exit path, including the three early returns.
                if (dbtran.ConnState == ConnectionState.Open)
                {
                    //断开数据库连接
                    dbtran.Disconnect();
                }
            }
        }
    }
}
