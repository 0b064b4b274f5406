/*
 * Cancels a barcode's kiln-car loading and saves semi-test records, each inside one Oracle
 * transaction. AddCancelLoadCar asks a stored procedure whether cancelling is allowed. It then
 * resets the barcode's TP_PM_INPRODUCTION row from its latest valid flow record, voids later
 * ModelType 1 flow rows and removes the barcode from TP_PM_KilnCarGoods. When that empties the
 * car, it also voids the car's loading data and rolls its status back or deletes it. AddSemiTest
 * takes sequence IDs and calls the private helpers, which all share the caller's transaction
 * object. A non-empty (or, for success, empty or null) string is the result protocol: any message
 * stops further work and skips Commit, while an exception triggers Rollback and is rethrown.
 */
using System;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// 更新条码
        /// </summary>
        /// <param name="procedureID"></param>
        /// <param name="barcode"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        public static string AddCancelLoadCar(int procedureID, string barcode, SUserInfo sUserInfo)
        {
            // An empty string means success; every failure path below sets a message and returns
            // it, and the caller treats any non-empty text as the reason the cancel was refused.
            string resultMsg = "";
            // Created before the try so that catch and finally can both reach it; every query and
            // statement below runs on this one transaction.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {

                // Opening inside the try means a failed connect also reaches the catch block's
                // Rollback.
                oracleTrConn.Connect();
                //检查该条码是否允许 取消装车
                OracleParameter[] oraclePameters = { new OracleParameter("in_barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                                                   , new OracleParameter("in_procedureid",OracleDbType.Int32,procedureID,ParameterDirection.Input)
                                                   , new OracleParameter("in_accountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
                                                   , new OracleParameter("out_errMsg",OracleDbType.NVarchar2,200,null,ParameterDirection.Output)
                                                   , new OracleParameter("out_goodscode",OracleDbType.NVarchar2,50,null,ParameterDirection.Output)
                                                   , new OracleParameter("out_goodsname",OracleDbType.NVarchar2,50,null,ParameterDirection.Output)
                                                   , new OracleParameter("out_kilncarcode",OracleDbType.NVarchar2,50,null,ParameterDirection.Output)
                                                   };
                // The procedure does the permission check and reports a refusal through
                // out_errMsg; the goods and kiln car outputs are filled but not read here.
                oracleTrConn.ExecStoredProcedure("PRO_PM_CheckCancelLoadCar", oraclePameters);
                // Index 3 is out_errMsg; a null output prints as the text "null" and counts as no
                // error, and literal backslash-n-backslash-r sequences in the message are turned
                // into real line breaks.
                resultMsg = oraclePameters[3].Value.ToString() == "null" ? "" : oraclePameters[3].Value.ToString().Replace("\\n\\r", "\n\r");

                // Only an empty message lets the cancel go ahead; otherwise execution falls
                // through to the final return with the procedure's message and nothing is
                // committed.
                if (string.IsNullOrEmpty(resultMsg))
                {
                    //查询最后一条登窑前的流转数据
                    string inSql = @"select ProductionDataID,
                                           ProcedureID,
                                             ProcedureName,
                                           ProcedureModel,
                                           ModelType,
                                           ReworkProcedureID,
                                           UserID,
                                           logoid,
                                        KILNID ,
                                        KILNCODE,
                                        KILNNAME,
                                        KilnCarID,
                                        KILNCARCODE,
                                        KILNCARNAME,
                                        KILNCARBATCHNO,
                                        KILNCARPOSITION,
(select max(ProcedureID) from Tp_Pm_ProductiondataIn inpp where inpp.barcode = :barcode and inpp.ProductionDataID > t.ProductionDataID and ModelType=8 and valueflag='1') p8id --干补
                                      from (select ProductionDataID,
                                                   ProcedureID,
                                                    ProcedureName,
                                                   ProcedureModel,
                                                   ModelType,
                                                   ReworkProcedureID,
                                                   UserID,
                                                   logoid,
                                                   KILNID ,
                                                   KILNCODE,
                                                   KILNNAME,
                                                   KilnCarID,
                                                   KILNCARCODE,
                                                   KILNCARNAME,
                                                   KILNCARBATCHNO,
                                                   KILNCARPOSITION
                                              from Tp_Pm_ProductiondataIn
                                             where barcode = :barcode
                                               and valueflag = 1 and ModelType<>1 and ModelType<>8
                                             order by ProductionDataID desc) t
                                     where rownum <= 1";
                    // The query takes the newest valid row for the barcode whose ModelType is
                    // neither 1 nor 8 (ordered by ProductionDataID descending, then rownum <= 1
                    // outside the subquery), and p8id is the largest ProcedureID among valid
                    // ModelType 8 rows created after it.
                    oraclePameters = new OracleParameter[] { new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input) };
                    DataSet dsInProduction = oracleTrConn.GetSqlResultToDs(inSql, oraclePameters);
                    // Exactly one row must come back; with none the barcode has nothing to return
                    // to, so the message is returned and Commit is never reached, while finally
                    // still disconnects.
                    if (dsInProduction == null || dsInProduction.Tables.Count == 0 || dsInProduction.Tables[0].Rows.Count != 1)
                    {
                        resultMsg = "条码没有登窑前数据";
                        return resultMsg;
                    }

                    //更细条码信息
                    inSql = "UPDATE TP_PM_INPRODUCTION\n   SET FLOWPROCEDUREID   = :FLOWPROCEDUREID,\n       PROCEDUREMODEL    = :PROCEDUREMODEL,\n       PROCEDUREID       = :PROCEDUREID,\n       MODELTYPE         = :MODELTYPE,\n       REWORKPROCEDUREID = :REWORKPROCEDUREID,\n       USERID            = :USERID,\n       UPDATEUSERID      = :UPDATEUSERID,\n       KILNID           = :KILNID,\n       KILNCODE         = :KILNCODE,\n       KILNNAME         = :KILNNAME,\n       KILNCARID        = :KILNCARID,\n       KILNCARCODE      = :KILNCARCODE,\n       KILNCARNAME      = :KILNCARNAME,\n       KILNCARBATCHNO   = :KILNCARBATCHNO,\n       KILNCARPOSITION  = :KILNCARPOSITION,\n       PRODUCTIONDATAID = :PRODUCTIONDATAID,\n       PROCEDURETIME   =\n       (SELECT CREATETIME\n          FROM TP_PM_PRODUCTIONDATAIN\n         WHERE PRODUCTIONDATAID = :PRODUCTIONDATAID)\n WHERE BARCODE = :BARCODE";
                    // The UPDATE copies the chosen row's fields onto the barcode's
                    // TP_PM_INPRODUCTION row and takes PROCEDURETIME from that row's CREATETIME.
                    // PROCEDUREID prefers p8id while FLOWPROCEDUREID keeps the chosen row's own
                    // procedure; e.g. chosen row ProcedureID 5 with later ModelType 8 rows for
                    // procedures 7 and 9 gives PROCEDUREID 9 and FLOWPROCEDUREID 5.
                    object objP8 = dsInProduction.Tables[0].Rows[0]["p8id"];
                    // max over no matching rows yields SQL NULL, which arrives as DBNull, so the
                    // chosen row's own ProcedureID is used instead.
                    if (objP8 == null || objP8 == DBNull.Value)
                    {
                        objP8 = dsInProduction.Tables[0].Rows[0]["ProcedureID"];
                    }
                    // Every value except the updating user and the barcode comes from the single
                    // row read above, so the in-production state matches that flow record exactly.
                    oraclePameters = new OracleParameter[] {
                        new OracleParameter(":flowProcedureID",OracleDbType.Int32,dsInProduction.Tables[0].Rows[0]["ProcedureID"],ParameterDirection.Input)
                        ,new OracleParameter(":ProcedureID",OracleDbType.Int32,objP8,ParameterDirection.Input)
                        , new OracleParameter(":procedureModel",OracleDbType.Int32,dsInProduction.Tables[0].Rows[0]["procedureModel"],ParameterDirection.Input)
                        , new OracleParameter(":modelType",OracleDbType.Int32,dsInProduction.Tables[0].Rows[0]["modelType"],ParameterDirection.Input)
                        ,new OracleParameter(":reworkProcedureID",OracleDbType.Int32,dsInProduction.Tables[0].Rows[0]["reworkProcedureID"],ParameterDirection.Input)
                        ,new OracleParameter(":userID",OracleDbType.Int32,dsInProduction.Tables[0].Rows[0]["userID"],ParameterDirection.Input)
                        ,new OracleParameter(":KILNID",OracleDbType.Int32,dsInProduction.Tables[0].Rows[0]["KILNID"],ParameterDirection.Input)
                        ,new OracleParameter(":KILNCODE",OracleDbType.NVarchar2,dsInProduction.Tables[0].Rows[0]["KILNCODE"],ParameterDirection.Input)
                        ,new OracleParameter(":KILNNAME",OracleDbType.NVarchar2,dsInProduction.Tables[0].Rows[0]["KILNNAME"],ParameterDirection.Input)
                        ,new OracleParameter(":KilnCarID",OracleDbType.Int32,dsInProduction.Tables[0].Rows[0]["KilnCarID"],ParameterDirection.Input)
                        ,new OracleParameter(":KILNCARCODE",OracleDbType.NVarchar2,dsInProduction.Tables[0].Rows[0]["KILNCARCODE"],ParameterDirection.Input)
                        ,new OracleParameter(":KILNCARNAME",OracleDbType.NVarchar2,dsInProduction.Tables[0].Rows[0]["KILNCARNAME"],ParameterDirection.Input)
                        ,new OracleParameter(":KILNCARBATCHNO",OracleDbType.NVarchar2,dsInProduction.Tables[0].Rows[0]["KILNCARBATCHNO"],ParameterDirection.Input)
                        ,new OracleParameter(":KILNCARPOSITION",OracleDbType.Int32,dsInProduction.Tables[0].Rows[0]["KILNCARPOSITION"],ParameterDirection.Input)
                        ,new OracleParameter(":updateuserid",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)
                        ,new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                        ,new OracleParameter(":ProductionDataID",OracleDbType.Int32,dsInProduction.Tables[0].Rows[0]["ProductionDataID"],ParameterDirection.Input)
                    };
                    int resultInt = oracleTrConn.ExecuteNonQuery(inSql, oraclePameters);

                    // Zero updated rows means the barcode has no TP_PM_INPRODUCTION row; the
                    // cancel stops here uncommitted.
                    if (resultInt == 0)
                    {
                        resultMsg = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                        return resultMsg;
                    }

                    //取消后续的其他数据
                    //是否有拉后的完工状态中间
                    inSql = @"select GoodsLevelID,GoodsLevelName,GoodsLevelTypeID from TP_MST_GoodsLevel where GoodsLevelTypeID=11 and AccountID=" + sUserInfo.AccountID + " and ValueFlag=1";
                    // Looks up the account's valid goods level of GoodsLevelTypeID 11; the account
                    // id is written into the SQL text rather than bound.
                    DataSet dsGoodsLevel = oracleTrConn.GetSqlResultToDs(inSql);
                    int? goodLevelID = null;
                    // With several matching levels the first row returned is used; with none,
                    // goodLevelID stays null and the voiding update leaves the level columns
                    // alone.
                    if (dsGoodsLevel != null && dsGoodsLevel.Tables[0].Rows.Count > 0)
                    {
                        goodLevelID = Convert.ToInt32(dsGoodsLevel.Tables[0].Rows[0]["GoodsLevelID"]);
                    }
                    // Sets valueflag to 0 and stamps the updating user on the flow rows recorded
                    // after the chosen row.
                    inSql = "update Tp_Pm_ProductiondataIn set valueflag=0 ,updateuserid=" + sUserInfo.UserID;
                    if (goodLevelID.HasValue)
                    {
                        // Only added when a level was found, so both level columns change together
                        // or not at all.
                        inSql += ",GoodsLevelID=" + goodLevelID;
                        inSql += ",GoodsLevelTypeID=11";
                    }
                    oraclePameters = new OracleParameter[] {
                        new OracleParameter(":productionDataID",OracleDbType.Int32,Convert.ToInt32(dsInProduction.Tables[0].Rows[0]["productionDataID"]),ParameterDirection.Input)
                        ,new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                    };

                    // Only valid ModelType 1 rows after the chosen row are voided; e.g. with
                    // chosen ProductionDataID 100, ModelType 1 rows 101 and 102 are voided while
                    // row 99 and rows of other types stay valid.
                    inSql += " where ProductionDataID>:productionDataID and barcode=:barcode and ModelType=1 and valueflag='1'";
                    resultInt = oracleTrConn.ExecuteNonQuery(inSql, oraclePameters);
                    // At least one such row must exist, so a barcode with no later ModelType 1
                    // record cannot be cancelled.
                    if (resultInt == 0)
                    {
                        resultMsg = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                        return resultMsg;
                    }

                    //判断是否有装车状态表的数据
                    inSql = "SELECT KILNCARID, kilncarbatchno from TP_PM_KilnCarGoods where BarCode=:barCode";
                    oraclePameters = new OracleParameter[] {
                        new OracleParameter(":barCode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                    };
                    // Reads which car and batch the barcode sits on; the first row's KILNCARID and
                    // kilncarbatchno drive the car clean-up below.
                    DataTable kilnCarGoodsDataTable = oracleTrConn.GetSqlResultToDt(inSql, oraclePameters);
                    // A barcode not present on any car is refused, even though the flow updates
                    // above already ran inside the uncommitted transaction.
                    if (kilnCarGoodsDataTable == null || kilnCarGoodsDataTable.Rows.Count == 0)
                    {
                        resultMsg = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                        return resultMsg;
                    }
                    //删除装车状态表中的数据
                    inSql = "delete TP_PM_KilnCarGoods where BarCode=:barCode";
                    oraclePameters = new OracleParameter[] {
                        new OracleParameter(":barCode",OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                    };
                    // Removes every row for this barcode; zero deleted rows returns a message.
                    resultInt = oracleTrConn.ExecuteNonQuery(inSql, oraclePameters);
                    if (resultInt == 0)
                    {
                        resultMsg = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                        return resultMsg;
                    }

                    //查询是否还有该车的其他条码
                    inSql = "select count(*) from TP_PM_KilnCarGoods where KILNCARID = :KILNCARID";
                    oraclePameters = new OracleParameter[] {
                        new OracleParameter(":KILNCARID",OracleDbType.Int32,kilnCarGoodsDataTable.Rows[0]["KILNCARID"],ParameterDirection.Input)
                    };
                    // Counts barcodes still on the same car after the delete; the value comes back
                    // as text, and a blank or "0" result means the car is now empty.
                    string carGoodsCount = oracleTrConn.GetSqlResultToStr(inSql, oraclePameters);

                    //当该车上的条码都取消后，修改装车记录，修改前一步车状态记录，修改车状态数据，删除车上条码状态表的数据
                    //如果前一步车状态记录是为空的话，就删掉当前车状态数据
                    if (string.IsNullOrWhiteSpace(carGoodsCount) || "0" == carGoodsCount)
                    {

                        //修改装车记录状态为无效
                        inSql = "UPDATE tp_pm_kilncardata kcd SET kcd.valueflag = '0' WHERE kcd.modeltype = 1 and kcd.kilncarbatchno = :kilncarbatchno";
                        // Runs only once the car has no barcodes left: marks the ModelType 1 car
                        // data for that batch invalid, and its affected row count is not checked.
                        oraclePameters = new OracleParameter[] {
                            new OracleParameter(":kilncarbatchno",OracleDbType.NVarchar2,kilnCarGoodsDataTable.Rows[0]["kilncarbatchno"],ParameterDirection.Input)
                        };
                        resultInt = oracleTrConn.ExecuteNonQuery(inSql, oraclePameters);

                        //找到之前入车状态的有效记录
                        inSql = "select max(kilncardataid) kilncardataid from tp_pm_kilncardata where modeltype = 4 and valueflag = '1' and KILNCARID = :KILNCARID";
                        oraclePameters = new OracleParameter[] {
                            new OracleParameter(":KILNCARID",OracleDbType.Int32,kilnCarGoodsDataTable.Rows[0]["KILNCARID"],ParameterDirection.Input)
                        };
                        // max over no valid ModelType 4 rows returns NULL, which arrives here as
                        // blank text and selects the delete branch.
                        string kilncardataid = oracleTrConn.GetSqlResultToStr(inSql, oraclePameters);
                        //删除现有的车状态
                        if (string.IsNullOrWhiteSpace(kilncardataid))
                        {
                            // With no earlier record to go back to, the car's status row is
                            // removed entirely.
                            inSql = "delete from TP_PM_Kilncarstatus where KILNCARID = :KILNCARID";
                            oraclePameters = new OracleParameter[] {
                                new OracleParameter(":KILNCARID",OracleDbType.Int32,kilnCarGoodsDataTable.Rows[0]["KILNCARID"],ParameterDirection.Input)
                            };
                            resultInt = oracleTrConn.ExecuteNonQuery(inSql, oraclePameters);
                        }
                        else
                        {
                            // Copies 13 columns from the chosen TP_PM_KILNCARDATA row over the
                            // car's status, restoring the car to that earlier state including its
                            // batch number.
                            inSql = "UPDATE TP_PM_Kilncarstatus kcs\n   SET (kcs.productionlineid,\n        kcs.procedureid,\n        kcs.procedurecode,\n        kcs.procedurename,\n        kcs.proceduremodel,\n        kcs.modeltype,\n        kcs.piecetype,\n        kcs.kilncarstatus,\n        kcs.loadingtime,\n        kcs.intokilntime,\n        kcs.outkilntime,\n        kcs.unloadingtime,\n        kcs.kilncarbatchno) =\n       (SELECT kcd.productionlineid\n              ,kcd.procedureid\n              ,kcd.procedurecode\n              ,kcd.procedurename\n              ,kcd.proceduremodel\n              ,kcd.modeltype\n              ,kcd.piecetype\n              ,kcd.kilncarstatus\n              ,kcd.loadingtime\n              ,kcd.intokilntime\n              ,kcd.outkilntime\n              ,kcd.unloadingtime\n              ,kcd.kilncarbatchno\n          FROM TP_PM_KILNCARDATA kcd\n         WHERE kcd.kilncardataid = :kilncardataid)\n WHERE kcs.kilncarid = :kilncarid";
                            oraclePameters = new OracleParameter[] {
                                new OracleParameter(":kilncarid",OracleDbType.Int32,kilnCarGoodsDataTable.Rows[0]["kilncarid"],ParameterDirection.Input)
                                ,new OracleParameter(":kilncardataid",OracleDbType.Int32,kilncardataid,ParameterDirection.Input)
                            };
                            // As with the other car clean-up statements, a zero row count here
                            // does not stop the commit.
                            resultInt = oracleTrConn.ExecuteNonQuery(inSql, oraclePameters);
                        }
                    }
                }
                // Early returns never reach this line, so only a run with no message at all is
                // committed.
                if (string.IsNullOrEmpty(resultMsg))
                    oracleTrConn.Commit();
            }
            catch (Exception ex)
            {
                // Any exception undoes every statement issued so far on this transaction before it
                // is rethrown to the caller.
                oracleTrConn.Rollback();
                throw ex;
            }
            finally
            {
                // Runs for normal returns, early message returns and exceptions alike, closing the
                // connection only if it is still open.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Disconnect();
            }
            return resultMsg;

        }
        #region 半检

        /// <summary>
        /// Saves every semi-test entity with its staff, details, detail staff and defects in one
        /// transaction, stopping at the first helper that returns a message; the whole batch is
        /// committed only if all of them succeed.
        /// </summary>
        public static string AddSemiTest(SemiTestEntity[] semiTestEntitys, SUserInfo sUserInfo)
        {
            string resultMsg = "";
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                oracleTrConn.Connect();

                // A null array throws inside the try and is rolled back; an empty array issues no
                // inserts and commits.
                foreach (SemiTestEntity semiTestEntity in semiTestEntitys)
                {
                    string sql = "select SEQ_PM_SemiTest_SemiTestID.nextval from dual";
                    // Each header takes the next value of SEQ_PM_SemiTest_SemiTestID, so IDs are
                    // unique but not necessarily consecutive.
                    string semiTestId = oracleTrConn.GetSqlResultToStr(sql);
                    // The new ID is written back onto the caller's entity before the insert, and
                    // it stays there even if a later step fails.
                    semiTestEntity.SemiTestID = Convert.ToInt32(semiTestId);

                    // Header insert first, because the staff and detail rows that follow reference
                    // this SemiTestID.
                    resultMsg = AddSemiTestInfo(oracleTrConn, semiTestEntity, sUserInfo);
                    if (!string.IsNullOrEmpty(resultMsg))
                    {
                        return resultMsg;
                    }

                    #region 添加半检员工信息
                    // TestUserID is resolved to staff rows inside the helper; a user with no
                    // linked staff stops the whole save.
                    resultMsg = AddSemiTestStaff(oracleTrConn, Convert.ToInt32(semiTestId), semiTestEntity.TestUserID);
                    if (!string.IsNullOrEmpty(resultMsg))
                    {
                        return resultMsg;
                    }
                    #endregion

                    #region 半检单明细信息
                    // A null details collection is skipped, so a header with only staff rows is
                    // valid.
                    if (semiTestEntity.SemiTestDetails != null)
                    {
                        foreach (SemiTestDetailEntity semiTestDetail in semiTestEntity.SemiTestDetails)
                        {
                            // Each detail takes the header's TestDate as its SemiTestDate, keeping
                            // details dated like their header.
                            resultMsg = AddSemiTestDetails(oracleTrConn, semiTestDetail, sUserInfo, Convert.ToInt32(semiTestId), semiTestEntity.TestDate);
                            if (!string.IsNullOrEmpty(resultMsg))
                            {
                                return resultMsg;
                            }
                        }
                    }
                    #endregion

                }


                // Any message makes the loop return earlier, so reaching here with a message
                // cannot occur; the check mirrors AddCancelLoadCar.
                if (string.IsNullOrEmpty(resultMsg))
                    oracleTrConn.Commit();
            }
            catch (Exception ex)
            {
                // Sequence values already drawn are not given back by the rollback, so failed
                // saves leave gaps in the IDs.
                oracleTrConn.Rollback();
                throw ex;
            }
            finally
            {
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Disconnect();
            }
            return resultMsg;

        }

        /// <summary>
        /// Inserts one TP_PM_SemiTest header row from the entity, with AccountID, CreateUserID and
        /// UpdateUserID taken from the caller, and returns a message unless exactly one row was
        /// inserted.
        /// </summary>
        private static string AddSemiTestInfo(IDBTransaction oracleTrConn, SemiTestEntity semiTestEntity, SUserInfo sUserInfo)
        {
            string resultMsg = "";
            #region 半检单信息
            var sql = @"insert into TP_PM_SemiTest (SemiTestID, TestUserID, TestDate, Remarks, AuditStatus, Auditor, AuditlDate, AccountID, ValueFlag, CreateUserID, UpdateUserID, SemiTestType) values (:SemiTestID, :TestUserID, :TestDate, :Remarks, :AuditStatus, :Auditor, :AuditlDate, :AccountID, :ValueFlag, :CreateUserID, :UpdateUserID, :SemiTestType)";
            OracleParameter[] oraclePameters = {
                new OracleParameter(":SemiTestID",OracleDbType.Int32,semiTestEntity.SemiTestID,ParameterDirection.Input),
              new OracleParameter(":TestUserID",OracleDbType.Int32,semiTestEntity.TestUserID,ParameterDirection.Input),
              new OracleParameter(":TestDate",OracleDbType.Date,semiTestEntity.TestDate,ParameterDirection.Input),
              new OracleParameter(":Remarks",OracleDbType.Varchar2,semiTestEntity.Remarks,ParameterDirection.Input),
              new OracleParameter(":AuditStatus",OracleDbType.Int32,semiTestEntity.AuditStatus,ParameterDirection.Input),
              new OracleParameter(":Auditor",OracleDbType.Int32,semiTestEntity.Auditor,ParameterDirection.Input),
              new OracleParameter(":AuditlDate",OracleDbType.Date,semiTestEntity.AuditlDate,ParameterDirection.Input),
              new OracleParameter(":AccountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
              new OracleParameter(":ValueFlag",OracleDbType.Int32,semiTestEntity.ValueFlag,ParameterDirection.Input),
              new OracleParameter(":CreateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
              new OracleParameter(":UpdateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
              new OracleParameter(":SemiTestType",OracleDbType.Int32,semiTestEntity.SemiTestType,ParameterDirection.Input)
                                                };
            int resultInt = oracleTrConn.ExecuteNonQuery(sql, oraclePameters);

            // An insert of a single VALUES row normally affects exactly one row, so anything else
            // is reported as a save failure.
            if (resultInt != 1)
            {
                resultMsg = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "半检", "保存");
                return resultMsg;
            }
            #endregion
            return resultMsg;
        }

        /// <summary>
        /// Links the semi-test to each staff record of the given user by an INSERT ... SELECT from
        /// TP_MST_UserStaff, and returns a message when the user has no staff.
        /// </summary>
        private static string AddSemiTestStaff(IDBTransaction oracleTrConn, int SemiTestID, int UserID)
        {
            string resultMsg = "";
            #region 添加半检员工信息
            var sql = @"insert into TP_PM_SemiTestStaff(SemiTestID,StaffID)
                         select :SemiTestID ,StaffID from TP_MST_UserStaff where UserID=:UserID";
            OracleParameter[] oraclePameters = {
                 new OracleParameter(":SemiTestID",OracleDbType.Int32,SemiTestID,ParameterDirection.Input)
              ,new OracleParameter(":UserID",OracleDbType.Int32,UserID,ParameterDirection.Input)
                                                };
            // One row is inserted per staff linked to the user; e.g. a user with two staff records
            // adds two rows, and zero rows means no staff were found.
            int resultInt = oracleTrConn.ExecuteNonQuery(sql, oraclePameters);
            if (resultInt == 0)
            {
                resultMsg = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "半检员工", "保存");
                return resultMsg;
            }
            #endregion
            return resultMsg;
        }
        /// <summary>
        /// Inserts one detail row under a semi-test, then its grouting staff and each defect,
        /// returning the first helper message or null when all succeed.
        /// </summary>
        private static string AddSemiTestDetails(IDBTransaction oracleTrConn, SemiTestDetailEntity semiTestDetail, SUserInfo sUserInfo, int SemiTestID, DateTime SemiTestDate)
        {
            string resultMsg = "";
            #region 半检单明细信息
            string sql = "select SEQ_PM_SemiTestDetail_ID.nextval from dual";
            // The detail ID comes from its own sequence and is passed on to the staff and defect
            // inserts so they can reference this detail.
            string SemiTestDetailID = oracleTrConn.GetSqlResultToStr(sql);

            // ValueFlag is fixed to 1 in the SQL text, so every new detail row is stored valid
            // regardless of the entity.
            sql = @"insert into TP_PM_SemiTestDetail (SemiTestDetailID, SemiTestID, SemiTestDate, GroutingUserID, GoodsID, GoodsCode, GoodsName, TestNum, ScrapNum, ScrapReason, Feedback, AccountID, ValueFlag, CreateUserID, UpdateUserID) values (:SemiTestDetailID, :SemiTestID, :SemiTestDate, :GroutingUserID, :GoodsID, :GoodsCode, :GoodsName, :TestNum, :ScrapNum, :ScrapReason, :Feedback, :AccountID, 1, :CreateUserID, :UpdateUserID)";
            OracleParameter[] oraclePameters = {
                new OracleParameter(":SemiTestDetailID",OracleDbType.Int32,Convert.ToInt32(SemiTestDetailID),ParameterDirection.Input)
              ,new OracleParameter(":SemiTestID",OracleDbType.Int32,SemiTestID,ParameterDirection.Input)
              ,new OracleParameter(":SemiTestDate",OracleDbType.Date,SemiTestDate,ParameterDirection.Input)
              ,new OracleParameter(":GroutingUserID",OracleDbType.Int32,semiTestDetail.GroutingUserID,ParameterDirection.Input)

              ,new OracleParameter(":GoodsID",OracleDbType.Int32,semiTestDetail.GoodsID,ParameterDirection.Input)
              ,new OracleParameter(":GoodsCode",OracleDbType.Varchar2,semiTestDetail.GoodsCode,ParameterDirection.Input)
              ,new OracleParameter(":GoodsName",OracleDbType.Varchar2,semiTestDetail.GoodsName,ParameterDirection.Input)
              ,new OracleParameter(":TestNum",OracleDbType.Decimal,semiTestDetail.TestNum,ParameterDirection.Input)
              ,new OracleParameter(":ScrapNum",OracleDbType.Decimal,semiTestDetail.ScrapNum,ParameterDirection.Input)
         
 ,new OracleParameter(":AccountID",OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)
              ,new OracleParameter(":ScrapReason",OracleDbType.Varchar2,semiTestDetail.ScrapReason,ParameterDirection.Input)
              ,new OracleParameter(":Feedback",OracleDbType.Varchar2,semiTestDetail.Feedback,ParameterDirection.Input)

              ,new OracleParameter(":CreateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)
              ,new OracleParameter(":UpdateUserID",OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)
                                                };
            int resultInt = oracleTrConn.ExecuteNonQuery(sql, oraclePameters);

            // Exactly one inserted row is required before dependent rows are added.
            if (resultInt != 1)
            {
                resultMsg = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "半检明细", "保存");
                return resultMsg;
            }
            #endregion

            #region 半检成型员工信息
            // Staff are looked up from GroutingUserID, so a grouting user with no linked staff
            // rejects the detail and with it the whole save.
            resultMsg = AddSemiTestGStaff(oracleTrConn, Convert.ToInt32(SemiTestDetailID), Convert.ToInt32(semiTestDetail.GroutingUserID));
            if (!string.IsNullOrEmpty(resultMsg))
            {
                return resultMsg;
            }
            #endregion

            #region 添加产生不合格原因
            // A null defect collection is skipped; otherwise each defect is saved with the header
            // ID, the detail ID and the semi-test date, stopping at the first message.
            if (semiTestDetail.SemiTestDefects != null)
            {
                foreach (SemiTestDefectEntity semiTestDefect in semiTestDetail.SemiTestDefects)
                {
                    resultMsg = AddSemiTestDefect(oracleTrConn, semiTestDefect, sUserInfo, SemiTestID, Convert.ToInt32(SemiTestDetailID), SemiTestDate);
                    if (!string.IsNullOrEmpty(resultMsg))
                    {
                        return resultMsg;
                    }
                }
            }
            // Success returns null rather than an empty string; the callers test with
            // IsNullOrEmpty, so both mean success.
            return null;
            #endregion
        }
        /// <summary>
        /// Same pattern as AddSemiTestStaff but keyed by the detail ID into TP_PM_SemiTestGStaff,
        /// again failing when the user has no linked staff.
        /// </summary>
        private static string AddSemiTestGStaff(IDBTransaction oracleTrConn, int SemiTestDetailID, int UserID)
        {
            string resultMsg = "";
            #region 添加半检员工信息
            var sql = @"insert into TP_PM_SemiTestGStaff(SemiTestDetailID,StaffID)
                         select :SemiTestDetailID ,StaffID from TP_MST_UserStaff where UserID=:UserID";
            OracleParameter[] oraclePameters = {
                 new OracleParameter(":SemiTestDetailID",OracleDbType.Int32,SemiTestDetailID,ParameterDirection.Input)
              ,new OracleParameter(":UserID",OracleDbType.Int32,UserID,ParameterDirection.Input)
                                                };
            // Inserts one row per staff linked to the user, so zero affected rows means no staff
            // exist for that user.
            int resultInt = oracleTrConn.ExecuteNonQuery(sql, oraclePameters);
            if (resultInt == 0)
            {
                resultMsg = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "半检成型员工", "保存");
                return resultMsg;
            }
            #endregion
            return resultMsg;
        }

        #endregion
    }
}
