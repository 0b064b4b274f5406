/*
 * Records an approval decision and a settlement clear on TP_PM_ProgressRAP rows, each in its own
 * Oracle transaction. Each checks the row's current state first, then updates it. The private and
 * public helpers below work inside a transaction the caller owns. AddFinishCheckPDA takes the
 * finished-product check records sent from a handheld device and, item by item, validates the
 * barcode. When an earlier record is being edited, it checks that record's age and timestamp and
 * reverses it, then writes new production, producer, scrap, defect and responsibility data and
 * moves the in-production row on. Helpers signal failure by returning a non-empty message and
 * success by null or empty, and AddFinishCheckPDA returns on the first message without undoing
 * earlier writes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics.Library;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        #region 拉坯者 更新拉坯审核结果
        /// <summary>
        /// 拉坯者 更新拉坯审核结果
        /// </summary>
        /// <param name="pProgressRAPEntity">拉坯明细信息</param>
        /// <param name="pState">审核状态</param>
        /// <param name="sUserInfo">登录用户信息</param>
        /// <returns></returns>
        public static PMResultEntity SaveStaffProgressRAPApprovalInfo(PMProgressRAPEntity pProgressRAPEntity, bool pState, SUserInfo sUserInfo)
        {
            // OperateStatus ends as 0 for a null entity, -2 when the timestamp query finds
            // nothing, -1 when the row's audit status is not 0, and otherwise the update's
            // affected-row count.
            PMResultEntity pmResult = new PMResultEntity();

            // Created outside the try so both catch and finally can inspect its connection state;
            // nothing is opened until Connect below.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(Basics.DataAccess.DataBaseType.OracleDataBase, Basics.DataAccess.DataManager.ConnectionString);

            try
            {
                // Returns before Connect, so no connection exists yet and the finally block finds
                // nothing open to close.
                if (pProgressRAPEntity == null)
                {
                    pmResult.OperateStatus = 0;
                    return pmResult;
                }
                oracleTrConn.Connect();

                // Matches only while both the RAPID and the OPTimeStamp the client last read are
                // unchanged, so a row edited since then yields no value; max() folds any matches
                // into a single result.
                string sql = "Select max(AuditStatus) From TP_PM_ProgressRAP Where RAPID = :pRAPID And OPTimeStamp = :pOPTimeStamp";

                OracleParameter[] parameters = new OracleParameter[]{new OracleParameter(":pRAPID", OracleDbType.Int32,pProgressRAPEntity.RAPID,ParameterDirection.Input),
                                                                    new OracleParameter(":pOPTimeStamp", OracleDbType.TimeStamp,pProgressRAPEntity.OPTimeStamp,ParameterDirection.Input)};

                //更新时时间戳检查
                string result = oracleTrConn.GetSqlResultToStr(sql, parameters);

                if (string.IsNullOrEmpty(result))
                {
                    // No row carries that key and timestamp any more, so the transaction is
                    // abandoned and -2 is returned without touching data.
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                    pmResult.OperateStatus = -2;
                    return pmResult;
                }
                //数据已经被修改，不允许操作
                else if (!"0".Equals(result))
                {
                    // Reached when the row still matches but its AuditStatus is not "0". Because
                    // the check above only lets 0 through, an already decided row is rejected with
                    // -1.
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                    pmResult.OperateStatus = -1;
                    return pmResult;
                }

                // A true pState is stored as 1 and false as 2. Both differ from the 0 required by
                // the check above, so a second call on the same row returns -1.
                int auditStatus = 2;
                if (pState)
                {
                    auditStatus = 1;
                }

                //更新状态
                string sql_update = @"Update TP_PM_ProgressRAP 
                                        Set AUDITSTATUS = :pAUDITSTATUS,
                                            AUDITOR = :pAUDITOR,
                                            AuditlDate = sysdate,
                                            ACCOUNTDATE = FUN_CMN_GetAccountDate(:pAccountID1),
                                            UPDATEUSERID = :pUPDATEUSERID
                                        Where RAPID = :pRAPID
                                        And AccountID = :pAccountID";

                // Parameters follow the order of the placeholders in the statement. The account ID
                // appears twice under two names, once for FUN_CMN_GetAccountDate and once for the
                // WHERE filter.
                OracleParameter[] parameters_update = new OracleParameter[]{new OracleParameter(":pAUDITSTATUS", OracleDbType.Int32,auditStatus,ParameterDirection.Input),
                                                                             new OracleParameter(":pAUDITOR", OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                                                                             new OracleParameter(":pAccountID1", OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input),
                                                                             new OracleParameter(":pUPDATEUSERID", OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                                                                             new OracleParameter(":pRAPID", OracleDbType.Int32,pProgressRAPEntity.RAPID,ParameterDirection.Input),
                                                                             new OracleParameter(":pAccountID", OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)};

                // The WHERE clause also filters on the caller's AccountID, so a RAPID from another
                // account updates 0 rows, and that 0 is returned after a normal commit.
                pmResult.OperateStatus = oracleTrConn.ExecuteNonQuery(sql_update, parameters_update);

                // OperateKey echoes the RAPID that was processed, whatever the row count.
                pmResult.OperateKey = pProgressRAPEntity.RAPID;

                oracleTrConn.Commit();

                oracleTrConn.Disconnect();

                return pmResult;
            }
            catch (Exception ex)
            {
                // Rolls back only when the connection is still open, then rethrows so the caller
                // sees the failure.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // Each early return already disconnects, so this only closes a connection that an
                // unexpected path left open.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Disconnect();
            }
        }
        #endregion

        #region 拉坯者 结算
        /// <summary>
        /// 拉坯者 结算
        /// </summary>
        /// <param name="pRAPID">拉坯主键</param>
        /// <param name="sUserInfo">登录用户信息</param>
        /// <returns></returns>
        public static PMResultEntity SetStaffProgressRAPValueFlag(int pRAPID, SUserInfo sUserInfo)
        {
            // OperateStatus ends as -3 when the row is already settled, -2 when no qualifying row
            // exists, and otherwise the update's affected-row count.
            PMResultEntity pmResult = new PMResultEntity();

            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(Basics.DataAccess.DataBaseType.OracleDataBase, Basics.DataAccess.DataManager.ConnectionString);

            try
            {
                oracleTrConn.Connect();

                //取得已结算状态
                string sql = "Select max(SettlementFlag) From TP_PM_ProgressRAP Where RAPID =" + pRAPID + " And AuditStatus = 0 And ValueFlag = 1";

                // The query only counts rows with AuditStatus 0 and ValueFlag 1. An audited row,
                // an already cleared row or a missing RAPID therefore gives an empty result and
                // falls to the -2 branch.
                string flag = oracleTrConn.GetSqlResultToStr(sql, null);

                if (!string.IsNullOrEmpty(flag))
                {
                    // A SettlementFlag of "1" blocks the clear with -3. Any other value, such as
                    // "0", goes on to the update below.
                    if ("1".Equals(flag))
                    {
                        oracleTrConn.Rollback();
                        oracleTrConn.Disconnect();
                        pmResult.OperateStatus = -3;
                        return pmResult;
                    }

                    // Sets ValueFlag to 0 for the RAPID within the caller's account. The check
                    // query requires ValueFlag = 1, so a second call for the same RAPID finds
                    // nothing and returns -2.
                    string sql_updt = "Update TP_PM_ProgressRAP Set ValueFlag = 0,UpdateUserID = :pUpdateUserID Where RAPID = :pRAPID And AccountID = :pAccountID";

                    OracleParameter[] parameters = new OracleParameter[]{new OracleParameter(":pUpdateUserID", OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input),
                                                                         new OracleParameter(":pRAPID", OracleDbType.Int32,pRAPID,ParameterDirection.Input),
                                                                         new OracleParameter(":pAccountID", OracleDbType.Int32,sUserInfo.AccountID,ParameterDirection.Input)};

                    //更新变更记录。
                    pmResult.OperateStatus = oracleTrConn.ExecuteNonQuery(sql_updt, parameters);

                    oracleTrConn.Commit();

                    oracleTrConn.Disconnect();

                    return pmResult;
                }
                else
                {
                    // No qualifying row: nothing has been written, so the rollback only ends the
                    // transaction before returning -2.
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                    pmResult.OperateStatus = -2;
                    return pmResult;
                }
            }
            catch (Exception ex)
            {
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                throw ex;
            }
            finally
            {
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Disconnect();
            }
        }
        #endregion

        #region 基础数据
        /// <summary>
        /// 窑车信息转换Table
        /// </summary>
        /// <param name="oracleTrConn">数据库连接—Tx</param>
        /// <param name="productionTable">生产先隐藏信息</param>
        /// <param name="sUserInfo">登录者账户信息</param>
        /// <returns></returns>
        private static DataTable CarNoInfoConvertToTable(IDBTransaction oracleTrConn, DataTable productionTable, SUserInfo sUserInfo)
        {
            // Only the first row of the input is read. A null or empty table is returned
            // unchanged.
            if (productionTable != null && productionTable.Rows.Count > 0)
            {
                DataRow row = productionTable.Rows[0];
                // Joins the goods loaded on the named kiln car to the car, kiln and goods masters.
                // User ID, code, name and remarks are selected as bound constants, so every
                // returned row repeats the first input row's values.
                string sql_carinfo = "select carGoods.Barcode, carGoods.KilnCarID, car.KilncarCode, car.KilncarName, kiln.kilnid, kiln.kilnCode, " +
                "kiln.kilnName, carGoods.Kilncarposition, carGoods.KilnCarBatchNo, carGoods.GoodsID, goods.GoodsCode, goods.GoodsName, :userID as UserID, :userCode as UserCode, " +
                ":userName as UserName, :Remarks as Remarks from TP_PM_KilnCarGoods carGoods inner join TP_MST_KilnCar car on car.KilnCarID = carGoods.KilnCarID " +
                "inner join TP_MST_Kiln kiln on kiln.KilnID = car.KilnID inner join TP_MST_Goods goods on goods.goodsid = carGoods.GoodsID where car.kilncarcode = :kilncarcode and carGoods.AccountID = :accountID";
                // Reads the columns UserID, UserCode, UserName, KilnCarCode and Remarks by name.
                // The input table must contain all five, or the DataRow indexer throws.
                OracleParameter[] parameters = new OracleParameter[]{new OracleParameter(":userID", row["UserID"].ToString()),new OracleParameter(":userCode", row["UserCode"].ToString()),new OracleParameter(":userName", row["UserName"].ToString()),
                new OracleParameter(":kilncarcode", row["KilnCarCode"].ToString()),new OracleParameter(":accountID", sUserInfo.AccountID),
                new OracleParameter(":Remarks", row["Remarks"].ToString())};

                DataSet carGoodsds = oracleTrConn.GetSqlResultToDs(sql_carinfo, parameters);
                // When the car holds no goods in this account, the input table comes back as is,
                // so callers may receive either column layout.
                if (carGoodsds != null && carGoodsds.Tables.Count > 0 && carGoodsds.Tables[0].Rows.Count > 0)
                {
                    return carGoodsds.Tables[0];
                }
                else
                    return productionTable;
            }
            return productionTable;
        }
        /// <summary>
        /// 添加完成品检查数据
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="procedure"></param>
        /// <param name="productionDataEntitys"></param>
        /// <param name="sUserInfo"></param>
        /// <returns></returns>
        private static string AddFinishCheckPDA(IDBTransaction oracleTrConn, ProcedureEntity procedure,
                                                ProductionDataEntity[] productionDataEntitys, SUserInfo sUserInfo)
        {
            // Holds the latest helper message. An empty or null value at the end means every item
            // was saved.
            string result = "";
            //系统下单位的时间是一致，取操作时间即可，
            DateTime opTimeDT = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);
            // One GUID serves the whole call. It becomes each item's CentralizedBatchNo and, after
            // a twelve-digit local time and a hyphen, the codeID that every finished-product
            // insert in this call shares.
            string guid = Guid.NewGuid().ToString();
            string codeID = DateTime.Now.ToString("yyMMddHHmmss-") + guid;


            // Items are handled strictly in order. The first failure returns its message and
            // leaves the earlier items' writes inside the open transaction.
            foreach (var item in productionDataEntitys)
            {
                //产品数据已经在转坯过程中标记为废品的无需标记为废品，
                bool scrapFlag = false;
                // An empty barcode throws an exception, while every other check below returns a
                // message string.
                if (string.IsNullOrEmpty(item.Barcode))
                {
                    throw new Exception("传入的条码号为空");
                }
                int goodsID = 0;
                string goodsCode = string.Empty;
                string goodsName = string.Empty;
                string goodsSpecification = string.Empty;
                bool isDefectFlag = false;
                // CheckBarcode fills the goods ID, code, name and specification through out
                // parameters, and any message it returns stops the call.
                result = CheckBarcode(oracleTrConn, procedure.ProcedureID, item.Barcode, out goodsID, out goodsCode, out goodsName, out goodsSpecification, sUserInfo);
                //检查条码存在有误，
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                #region 完成品检查时，在工位修改生产数据
                //数据不一致时PDA没有传入，如果传入需要进行以下检查
                //如果 OPTimeStampPDA不为空，根据工位生产数据修改时间，
                //修改为次品，修改为在修品，修改合格品时，需要做如下检查
                if (item.ProductionDataID > 0)
                {
                    // A positive ProductionDataID marks an edit of a record already saved. Its
                    // creation time in TP_PM_ProductionDataIn drives the age check that follows.
                    string sql = "select pdin.createtime " +
                     "  from tp_pm_productiondatain pdin where pdin.productiondataid = " + item.ProductionDataID;
                    DateTime createTime = Convert.ToDateTime(oracleTrConn.GetSqlResultToObj(sql));
                    DateTime CreateTimeDate = createTime.Date;
                    //取当前系统设置的产品强制时效规则，单位：天  
                    sql = @"SELECT sst.settingvalue
                              FROM tp_mst_systemsetting sst
                             WHERE sst.accountid = " + sUserInfo.AccountID + @"
                               AND sst.settingcode = 'S_PM_009'";

                    // Setting S_PM_009 for the account is read as a number of days. An empty or
                    // non-numeric value leaves singleLimit at 0, which switches the age check off.
                    string limitDate = oracleTrConn.GetSqlResultToStr(sql);

                    int singleLimit = 0;
                    int limit = 0;
                    if (Int32.TryParse(limitDate, out limit)) { singleLimit = limit; }


                    //1 时效到 3
                    if (singleLimit != 0 && CreateTimeDate <= DateTime.Now.Date.AddDays(-singleLimit))
                    {
                        // With a limit of 3 and a record created on day X, the check fails from
                        // day X+3 on, because X <= today - 3. The message then names X, the 3, and
                        // X+2 as the last allowed day.
                        return string.Format(Messages.MSG_S_PM_009, CreateTimeDate.ToString("yyyy-MM-dd"), singleLimit.ToString(), CreateTimeDate.AddDays(singleLimit - 1).ToString("yyyy-MM-dd"));
                    }
                    //3 生产数据检查
                    string bsql = "";
                    OracleParameter[] bparameter = null;
                    // Two forms of the same timestamp check. With no OPTimeStampPDA, the entity's
                    // OPTimeStamp is bound as a TimeStamp. Otherwise the device's text is bound as
                    // Char and converted in SQL with TO_TIMESTAMP and the given format. Both forms
                    // union the in-production and trash tables, so a barcode already moved to
                    // trash can still match.
                    if (item.OPTimeStampPDA == null)
                    {
                        bsql = @"select 
                                    1
                                    from TP_PM_InProduction
                                    where 
                                    TP_PM_InProduction.BarCode=:BarCode and TP_PM_InProduction.OPTimeStamp = :OPTimeStamp
                                    union
                                    select 
                                    1
                                    from Tp_Pm_Inproductiontrash
                                    where 
                                    Tp_Pm_Inproductiontrash.BarCode=:BarCode and Tp_Pm_Inproductiontrash.OPTimeStamp = :OPTimeStamp ";
                        bparameter = new OracleParameter[]{
                                                             new OracleParameter(":OPTimeStamp", OracleDbType.TimeStamp,item.OPTimeStamp,ParameterDirection.Input),
                                                             new OracleParameter(":BarCode", OracleDbType.Char,item.Barcode,ParameterDirection.Input)};
                    }
                    else
                    {
                        bsql = @"select 
                                    1
                                    from TP_PM_InProduction
                                    where 
                                    TP_PM_InProduction.BarCode=:BarCode and TP_PM_InProduction.OPTimeStamp =TO_TIMESTAMP(to_char(:OPTimeStamp),'DD-MM-YYHH12.MI.SS.FFAM')
                                    union
                                    select 
                                    1
                                    from Tp_Pm_Inproductiontrash
                                    where 
                                    Tp_Pm_Inproductiontrash.BarCode=:BarCode and Tp_Pm_Inproductiontrash.OPTimeStamp =TO_TIMESTAMP(to_char(:OPTimeStamp),'DD-MM-YYHH12.MI.SS.FFAM')";
                        bparameter = new OracleParameter[]{
                                                             new OracleParameter(":OPTimeStamp", OracleDbType.Char,item.OPTimeStampPDA,ParameterDirection.Input),
                                                             new OracleParameter(":BarCode", OracleDbType.Char,item.Barcode,ParameterDirection.Input)};
                    }


                    DataSet bds = oracleTrConn.GetSqlResultToDs(bsql, bparameter);

                    // No row in either table means the barcode's timestamp has changed since the
                    // device read it, so the edit is refused.
                    if (bds != null && bds.Tables[0].Rows.Count == 0)
                    {
                        return "数据已经被修改，请重新进行编辑";
                    }
                    else
                    {
                        // The reversal helper is chosen by the original and new levels. SemiFinish
                        // to SemiFinish soft-deletes the old record and its scrap row and sets
                        // scrapFlag. SemiFinish to another level uses
                        // DeleteSubstandardToOtherByID. Every other original level uses
                        // DeleteNormalToOtherByID.
                        if (item.OrgGoodsLevelTypeID == (int)GoodsLevelType.SemiFinish
                             && item.GoodsLevelTypeID == (int)GoodsLevelType.SemiFinish)
                        {

                            result = DeleteSubstandardToSubstandardByID(oracleTrConn, item.ProductionDataID, item.Barcode, sUserInfo);

                            if (!string.IsNullOrEmpty(result))
                            {
                                return result;
                            }
                            // scrapFlag is read only in the scrap branch further down, which runs
                            // only for SemiFinish items, the same items that can set it here.
                            scrapFlag = true;
                        }
                        else if (item.OrgGoodsLevelTypeID == (int)GoodsLevelType.SemiFinish
                            && item.GoodsLevelTypeID != (int)GoodsLevelType.SemiFinish)
                        {
                            result = DeleteSubstandardToOtherByID(oracleTrConn, item.ProductionDataID, item.Barcode, sUserInfo);
                            if (!string.IsNullOrEmpty(result))
                            {
                                return result;
                            }
                        }
                        else
                        {
                            result = DeleteNormalToOtherByID(oracleTrConn, item.ProductionDataID, item.Barcode, sUserInfo);
                            if (!string.IsNullOrEmpty(result))
                            {
                                return result;
                            }
                        }
                    }
                }
                //如果是移位校验，检查当前完成品检查工位是否为流转工位,如果不是提示“此条码生产数据已被修改，请重新扫描此条码”
                else
                {
                    // A fresh scan needs an in-production row whose flow procedure differs from
                    // this check procedure. No row at all, or a row already at this procedure,
                    // returns the rescan message.
                    string sql = "select Flowprocedureid from tp_pm_inproduction where  BarCode=:BarCode";
                    OracleParameter[] parameter = null;
                    parameter = new OracleParameter[]{
                                                             new OracleParameter(":BarCode", OracleDbType.Char,item.Barcode,ParameterDirection.Input)};

                    DataSet bds = oracleTrConn.GetSqlResultToDs(sql, parameter);

                    if (bds == null || bds.Tables.Count == 0 || bds.Tables[0].Rows.Count == 0 || Convert.ToInt32(bds.Tables[0].Rows[0]["Flowprocedureid"]) == procedure.ProcedureID)
                    {
                        return "【此条码生产数据已被修改，请重新扫描此条码】";
                    }
                }
                #endregion
                //生产数据批次ID
                string Seq = "select SEQ_PM_ProductionData_ID.nextval from dual";
                // Each item gets a new ID from the sequence, and an empty result ends the call
                // with the save-failed message before anything is written for this item.
                string ProductionDataID = oracleTrConn.GetSqlResultToStr(Seq);
                int prounctionDataID = 0;
                if (!string.IsNullOrEmpty(ProductionDataID))
                {
                    prounctionDataID = int.Parse(ProductionDataID);
                }
                else
                {
                    return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                }
                //当前工位班次设置ID
                int? classSettingID = null;
                #region 默认工位人员
                //人员
                result = AddProducer(oracleTrConn, opTimeDT, prounctionDataID, item.UserID, item.UserName, sUserInfo, ref classSettingID);
                // AddProducer can set classSettingID through its ref parameter, and the value is
                // copied onto the item just below.
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                #endregion
                // The caller's item is overwritten in place with the new ID, batch number and
                // procedure fields, so after the call the passed array holds the new
                // ProductionDataID values.
                item.ClassesSettingID = classSettingID;
                item.ProductionDataID = Convert.ToInt32(ProductionDataID);
                item.CentralizedBatchNo = guid;
                item.ProductionLineID = procedure.ProductionLineID;
                item.ProductionLineCode = procedure.ProductionlineCode;
                item.ProductionLineName = procedure.ProductionlineName;
                item.CompleteProcedureID = procedure.ProcedureID;
                item.ProcedureCode = procedure.ProcedureCode;
                item.ProcedureName = procedure.ProcedureName;
                item.ProcedureModel = procedure.ProcedureModel;
                item.ModelType = procedure.ModelType;
                item.NodeType = procedure.NodeType;
                item.IsPublicBody = IsPubilcByBarCode(oracleTrConn, item.Barcode);
                // A CompleteProduct item is marked NonSpecifiedGoods, and a SemiFinish item raises
                // isDefectFlag, which sends it through the scrap, responsibility and in-production
                // removal steps. Other levels get neither.
                if (item.GoodsLevelTypeID == (int)GoodsLevelType.CompleteProduct)
                {
                    item.IsReFire = (int)GoodsGrade.NonSpecifiedGoods;
                }
                else if (item.GoodsLevelTypeID == (int)GoodsLevelType.SemiFinish)
                {
                    isDefectFlag = true;
                }
                //工序ID
                item.OrganizationID = procedure.OrganizationID;
                item.GoodsID = goodsID;
                item.GoodsCode = goodsCode;
                item.GoodsName = goodsName;
                item.GoodsLevelID = item.GoodsLevelID;
                item.GoodsLevelTypeID = item.GoodsLevelTypeID;
                //根据条码查询此数据是否二次分显，二次分显之后不在显示
                string isReFire = "0";
                // Writes the production data row from the fully populated item. The defect, scrap
                // and in-production steps below rely on that row's new ID.
                result = AddFinishCheckProductionData(oracleTrConn, opTimeDT, item, sUserInfo, out isReFire);
                if (!string.IsNullOrEmpty(result))
                {
                    return result;
                }
                //产生报废记录
                string Scrapid = "";
                if (isDefectFlag)
                {
                    // For a SemiFinish item, the in-production row is first moved to this
                    // procedure as both its flow and current procedure, before the scrap record is
                    // built.
                    string sql_updt = @"Update tp_pm_inproduction
                                                            set FlowProcedureID=:flowProcedureID,ProcedureID=:flowProcedureID where barcode=:barcode";

                    List<OracleParameter> prList_updt = new List<OracleParameter>();

                    prList_updt.Add(new OracleParameter(":barcode", item.Barcode));
                    prList_updt.Add(new OracleParameter(":flowProcedureID", procedure.ProcedureID));

                    oracleTrConn.ExecuteNonQuery(sql_updt, prList_updt.ToArray());



                    ScrapProductEntity scrap = new ScrapProductEntity();
                    scrap.BarCode = item.Barcode;
                    scrap.ScrapType = (int)ScrapType.Other;
                    scrap.ResponType = (object)(int)ScrapResponType.QC;
                    //报废时间
                    scrap.ScrapDate = opTimeDT;
                    scrap.Rreason = Constant.SCRAPTYPE_SUBSTANDARD;
                    scrap.AuditStatus = (int)AuditStatus.Allow;
                    scrap.Auditor = sUserInfo.UserID;
                    scrap.AuditlDate = opTimeDT;
                    //账务日期
                    scrap.AccountDate = opTimeDT;
                    scrap.GoodsLevelID = item.GoodsLevelID;
                    scrap.GoodsLevelTypeID = item.GoodsLevelTypeID;
                    scrap.IsPublicBody = item.IsPublicBody;
                    string ssql = "select SEQ_PM_ScrapProduct_ID.nextval from dual";
                    // Scrapid is kept outside this block because responsibility rows further down
                    // link to the same scrap record through ScrapProductID.
                    Scrapid = oracleTrConn.GetSqlResultToStr(ssql);
                    scrap.ScrapProductID = Convert.ToInt32(Scrapid);
                    // Replaces the ScrapType set a few lines above, so the entity passed on
                    // carries Reject.
                    scrap.ScrapType = (int)ScrapType.Reject;
                    scrap.IsQualityStatistics = 1;
                    scrap.ProductionDataID = item.ProductionDataID;
                    // An item whose earlier SemiFinish record was just reversed goes through
                    // AddScrapProductRejectToReject, and every other SemiFinish item goes through
                    // AddScrapProduct.
                    if (!scrapFlag)
                    {
                        result = AddScrapProduct(oracleTrConn, scrap, sUserInfo);
                    }
                    else
                    {
                        result = AddScrapProductRejectToReject(oracleTrConn, scrap, sUserInfo);
                    }

                    if (!string.IsNullOrEmpty(result))
                    {
                        return result;
                    }
                }
                //产品数据都存在再进行加入

                if (item.ProductionDefects != null)
                {
                    // Each defect is tied to the new production data ID and stamped with this
                    // procedure's line and procedure fields and the item's user and goods fields.
                    // An empty ScrapResponFlag defaults to "0".
                    foreach (var defect in item.ProductionDefects)
                    {
                        defect.ProductionDataID = prounctionDataID;
                        defect.BarCode = item.Barcode;
                        defect.ProductionLineID = procedure.ProductionLineID;
                        defect.ProductionLineCode = procedure.ProductionlineCode;
                        defect.ProductionLineName = procedure.ProductionlineName;
                        defect.ProcedureID = procedure.ProcedureID;
                        defect.ProcedureCode = procedure.ProcedureCode;
                        defect.ProcedureName = procedure.ProcedureName;
                        defect.UserID = item.UserID;
                        defect.UserCode = item.UserCode;
                        defect.UserName = item.UserName;
                        defect.GoodsID = item.GoodsID;
                        defect.GoodsCode = item.GoodsCode;
                        defect.GoodsName = item.GoodsName;
                        item.Remarks = item.Remarks;
                        //默认复尺待处理
                        defect.ScrapResponFlag = string.IsNullOrEmpty(defect.ScrapResponFlag) ? "0" : defect.ScrapResponFlag;

                        result = AddDefect(oracleTrConn, defect, sUserInfo);
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                        //在修品生成不良责任，标记不良，
                        if (isDefectFlag)
                        {
                            ResponProcedureEntity respon = new ResponProcedureEntity();
                            respon.BarCode = item.Barcode;
                            respon.ProductionDataID = prounctionDataID;
                            respon.ProductionLineID = defect.ProductionLineID;
                            respon.ProductionLineCode = defect.ProductionLineCode;
                            respon.ProductionLineName = defect.ProductionLineName;
                            respon.ProcedureID = defect.DefectProcedureID;
                            respon.ProcedureCode = defect.DefectProcedureCode;
                            respon.ProcedureName = defect.DefectProcedureName;
                            respon.UserID = defect.DefectUserID;
                            respon.UserCode = defect.DefectUserCode;
                            respon.UserName = defect.DefectUserName;
                            respon.Remarks = defect.Remarks;
                            respon.ScrapProductID = Convert.ToInt32(Scrapid);
                            result = AddResponProcedure(oracleTrConn, respon, defect, sUserInfo);
                            if (!string.IsNullOrEmpty(result))
                            {
                                return result;
                            }
                        }
                    }
                }

                #region 在制品
                // A SemiFinish item has its in-production row removed through
                // DeletePDAInProduction with the false flag, after its scrap and defect records
                // exist.
                if (isDefectFlag)
                {
                    //生产数据，在制品压入在修品，需要删除
                    InProductionEntity inroEntity = new InProductionEntity();
                    inroEntity.BarCode = item.Barcode;
                    inroEntity.CompleteProcedureID = procedure.ProcedureID;
                    inroEntity.ProductionDataID = prounctionDataID;
                    inroEntity.GoodsLevelID = item.GoodsLevelID;
                    inroEntity.GoodsLevelTypeID = item.GoodsLevelTypeID;
                    result = DeletePDAInProduction(oracleTrConn, inroEntity, false, sUserInfo);
                    if (!string.IsNullOrEmpty(result))
                    {
                        return result;
                    }
                }
                #endregion
                // Items that are not SemiFinish move on by node type. At a stage-progress node, or
                // for a refire item, the in-production row is updated to this procedure. At a
                // finish node, a finished-product row is added and the in-production row deleted.
                // Any other node type leaves the in-production row as it is.
                if (!isDefectFlag)
                {
                    //进度节点工位,在制品保存没有完成节点工位
                    if (procedure.NodeType == (int)ProductionLineNodeType.StageProgressNode ||
                        item.IsReFire == (int)GoodsGrade.RefireingGoods)
                    {
                        //在制品
                        InProductionEntity inEntity = new InProductionEntity();
                        inEntity.BarCode = item.Barcode;
                        inEntity.FlowProcedureID = procedure.ProcedureID;
                        inEntity.ProcedureID = procedure.ProcedureID;
                        inEntity.ProductionDataID = prounctionDataID;
                        inEntity.ProcedureModel = procedure.ProcedureModel;
                        inEntity.ModelType = procedure.ModelType;
                        inEntity.UserID = item.UserID;
                        inEntity.IsReFire = item.IsReFire;
                        inEntity.DefectFlag = item.DefectFlag;
                        inEntity.GoodsGrade = item.GoodsGrade;
                        inEntity.ReworkProcedureID = item.ReworkProcedureID;
                        inEntity.GoodsLevelID = item.GoodsLevelID;
                        inEntity.GoodsLevelTypeID = item.GoodsLevelTypeID;
                        inEntity.IsPublicBody = item.IsPublicBody;
                        result = UpdateInProduction(oracleTrConn, inEntity, sUserInfo);
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }

                    }
                    else if (procedure.NodeType == (int)ProductionLineNodeType.FinishProduNode)
                    {
                        //完成品入库
                        FinishedProductEntity finish = new FinishedProductEntity();
                        finish.BarCode = item.Barcode;
                        // All finished products saved in one call share the same codeID built
                        // before the loop.
                        result = AddFinishedProduct(oracleTrConn, finish, sUserInfo, codeID);
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }




                        //完工，删除在制品
                        InProductionEntity inEntity = new InProductionEntity();
                        inEntity.BarCode = item.Barcode;
                        result = DeleteInProduction(oracleTrConn, inEntity, true, sUserInfo);
                        if (!string.IsNullOrEmpty(result))
                        {
                            return result;
                        }
                    }
                }
            }
            //成功没有返回
            return result;
        }

        /// <summary>
        /// Soft-deletes, by setting ValueFlag to 0, everything hanging off one production record
        /// and the barcode's newest scrap row. It returns null when at least one row changed and
        /// the save-failed message when none did.
        /// </summary>
        public static string DeleteSubstandardToSubstandardByID(IDBTransaction oracleTrConn, int productionDataID, string barcode, SUserInfo sUserInfo)
        {

            // Sums the affected rows of all six updates.
            int result = 0;
            try
            {
                // The defect subqueries select by ProductionDataID without filtering on ValueFlag,
                // so clearing TP_PM_Defect before or after the dependent tables does not change
                // which rows they reach.
                string sql = @"update TP_PM_DefectMissedResponsible set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_DefectMissedResponsible.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                   )";

                string bareqsql = @"update  TP_PM_ProductionDataIn  set ValueFlag=0, UpdateUserID=:UpdateUserID
                                    where 
                                    TP_PM_ProductionDataIn.Productiondataid=:ProductionDataID
                                    ";
                string sql3 = @"update TP_PM_Defect set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_Defect.Productiondataid =:ProductionDataID";

                string sql_updt = @"update TP_PM_DefectResponsible set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_DefectResponsible.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                   )";

                string sql4 = @"update  TP_PM_DefectImage set ValueFlag=0, UpdateUserID=:UpdateUserID
                                   where TP_PM_DefectImage.Productiondefectid in
                                   (
                                    select ProductionDefectID from TP_PM_Defect where TP_PM_Defect.Productiondataid=:ProductionDataID
                                     )";

                // Only the scrap row with the highest ScrapProductID for the barcode is cleared,
                // whatever its current ValueFlag.
                string soSql = @"update  TP_PM_ScrapProduct set ValueFlag=0, UpdateUserID=:UpdateUserID  where ScrapProductID=(
                                            select max(ScrapProductID) from TP_PM_ScrapProduct where barcode=:barcode)";

                // The five production-data statements share one parameter array keyed by
                // ProductionDataID, and the scrap statement gets its own array keyed by barcode.
                OracleParameter[] parameters = new OracleParameter[]{new OracleParameter(":ProductionDataID", OracleDbType.Int32,productionDataID,ParameterDirection.Input),
                                                                     new OracleParameter(":UpdateUserID", OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)};
                OracleParameter[] param = new OracleParameter[]{new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,ParameterDirection.Input),
                                                                     new OracleParameter(":UpdateUserID", OracleDbType.Int32,sUserInfo.UserID,ParameterDirection.Input)};
                // The order is images, responsibility, defects, production input, missed
                // responsibility, then scrap. All six run inside the caller's transaction.
                result += oracleTrConn.ExecuteNonQuery(sql4, parameters);
                result += oracleTrConn.ExecuteNonQuery(sql_updt, parameters);
                result += oracleTrConn.ExecuteNonQuery(sql3, parameters);
                result += oracleTrConn.ExecuteNonQuery(bareqsql, parameters);
                result += oracleTrConn.ExecuteNonQuery(sql, parameters);
                result += oracleTrConn.ExecuteNonQuery(soSql, param);
                // Success needs only one affected row in total. For example, a production input
                // row with no defects and no scrap gives 1 and returns null.
                if (result == 0)
                {
                    return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                }

                return null;
            }
            catch (Exception ex)
            {
                // Rethrows with no rollback, because the transaction belongs to the caller.
                throw ex;
            }
        }
        #endregion
    }
}
