// ----------------------------------------------------------------
// 文件名	：PMModuleLogicDAL.cs
// 创建时间	：2014/01/09
// ----------------------------------------------------------------

using System;
using System.Linq;
using System.Linq.Expressions;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using System.Data;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 生产管理数据库操作类
    /// </summary>
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// 撤销完成品，恢复为在产产品
        /// </summary>
        public static ServiceResultEntity AddChancelFinishedproduct(string barcode, SUserInfo sUserInfo)
        {
            // Result carries a status code: -1 when the barcode has no valid finished-product row,
            // and -200 with Message set when the product was handed over or is past the cancel
            // time limit. Otherwise it holds the total number of rows changed by the four steps
            // below.
            ServiceResultEntity result = new ServiceResultEntity();
            // execute collects the row counts from the inserts, the update and the delete, and the
            // size of that sum decides between commit and rollback at the end.
            int execute = 0;
            // The transaction is created and owned here, so every exit path below must end it with
            // Commit or Rollback and then Disconnect. Each early return does this itself before
            // returning.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                // The barcode is replaced by the value GetBarcode returns inside the same
                // transaction, and every later query and statement uses that value rather than the
                // caller's input.
                barcode = CommonModuleLogic.CommonModuleLogic.GetBarcode(oracleTrConn, barcode, sUserInfo);
                #region 校验完成品表中是否存在该条码
                int goodsLevelID, goodsLevelTypeId;
                DateTime? createtime = null;
                // Only the valid row (valueflag=1) counts. createTime feeds the time-limit check,
                // FHUserCode feeds the hand-over check, and the two goods level columns are
                // carried into the in-production record in step 3.
                string sql = "select createTime,FHUserCode,GoodsCode,GoodsLevelID,GoodsLevelTypeID from tp_pm_finishedproduct where barcode=:barcode and valueflag=1";
                OracleParameter[] oraparm = new OracleParameter[]
                           {
                                new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),                                                                  
                           };
                // Only the first returned row is read by the checks below.
                DataSet ds = oracleTrConn.GetSqlResultToDs(sql, oraparm);

                // With no valid finished-product row nothing has been written yet, so the
                // transaction is rolled back and -1 is returned with no message.
                if (ds.Tables[0].Rows.Count == 0)
                {
                    execute = -1;
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                    result.Result = execute;
                    return result;
                }
                // A non-empty FHUserCode blocks the cancel. The product counts as handed over, so
                // -200 is returned with a message naming its GoodsCode.
                if (!string.IsNullOrEmpty(ds.Tables[0].Rows[0]["FHUserCode"].ToString()))
                {
                    result.Result = -200;
                    result.Message = "此产品【" + ds.Tables[0].Rows[0]["GoodsCode"].ToString() + "】" + "已交接，不能进行该操作";
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();

                    return result;
                }



                // These values must be read now because step 4 deletes the finished-product row
                // they come from.
                createtime = Convert.ToDateTime(ds.Tables[0].Rows[0]["createTime"]);
                // goodsLevelID and goodsLevelTypeId are written into the step 3 SQL text through
                // string.Format. The restored in-production row therefore takes the grade recorded
                // on the finished product, not the one on the production record.
                goodsLevelID = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelID"]);
                goodsLevelTypeId = Convert.ToInt32(ds.Tables[0].Rows[0]["goodsLevelTypeID"]);
                #endregion

                if (createtime != null)
                {
                    // The cancel time limit is a per-account system setting, looked up by the
                    // FinishCanccelTimes code and the user's AccountID.
                    sql = "select settingvalue from TP_MST_SystemSetting where settingcode=:settingcode and accountid=:accountid";
                    oraparm = new OracleParameter[] { 
                      new OracleParameter(":settingcode", OracleDbType.Varchar2, Constant.SettingType.FinishCanccelTimes.ToString(), ParameterDirection.Input),
                      new OracleParameter(":accountid",OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input)
                   };
                    ds = oracleTrConn.GetSqlResultToDs(sql, oraparm);
                    // When the setting row is missing, no time limit is enforced and the cancel
                    // goes on.
                    if (ds != null && ds.Tables[0].Rows.Count > 0)
                    {
                        // A setting value of zero or less also disables the limit; only a positive
                        // value is passed on for checking.
                        if (Convert.ToInt32(ds.Tables[0].Rows[0]["settingvalue"]) > 0)
                        {
                            // BarcodeAllowCancel receives the finish time, the setting value and
                            // the setting code. A negative Result from it rolls back and stops the
                            // cancel with -200 and the Message it returned.
                            ServiceResultEntity serviceResult = PMModuleLogic.BarcodeAllowCancel(Convert.ToDateTime(createtime), Convert.ToInt32(ds.Tables[0].Rows[0]["settingvalue"]), Constant.SettingType.FinishCanccelTimes.ToString(), sUserInfo);
                            if (Convert.ToInt32(serviceResult.Result) < 0)
                            {
                                execute = -200;
                                oracleTrConn.Rollback();
                                oracleTrConn.Disconnect();
                                result.Result = execute;
                                result.Message = serviceResult.Message;
                                return result;
                            }
                        }
                    }

                }
                #region 1)在[生产中间表]中添加记录（若已存在，则不添加此步骤）
                // Step 1 runs only when the intermediate table has no valid row for this barcode,
                // so a barcode already present there is not copied again.
                sql = "select 1 from tp_pm_productiondatain where barcode=:barcode and valueflag=1";
                OracleParameter[] parameterValue = new OracleParameter[] { 
                      new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input) 
                   };
                ds = oracleTrConn.GetSqlResultToDs(sql, parameterValue);
                if (ds.Tables[0].Rows.Count == 0)
                {
                    // This copies every valid TP_PM_ProductionData row for the barcode column by
                    // column, with TriggerFlag forced to 1. All other values, ProductionDataID
                    // included, keep their source values. For example, three valid production
                    // records give three inserted rows and add 3 to execute.
                    sql = @"insert into tp_pm_productiondatain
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
                            LogoID,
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
                            LogoID,
                            BackOutTime,BackOutUserID,BackOutUserCode,CheckTime
                         from TP_PM_ProductionData where valueflag=1 and barcode=:barcode
                        ";
                    // parameterValue holds only :barcode and is reused by steps 1 to 4, since each
                    // statement binds just that one name.
                    execute += oracleTrConn.ExecuteNonQuery(sql, parameterValue);


                }

                #endregion

                #region 2)将在[生产中间表]中的产品信息的记录设置为无效
                // Step 2 invalidates a single row: the valid intermediate record with the highest
                // ProductionDataID for this barcode, which may be one just copied in step 1. The
                // user id is concatenated into the SQL text, while the barcode stays a bind
                // parameter.
                sql = "update TP_PM_ProductionDataIn set valueflag=0,updateuserID=" + sUserInfo.UserID +
                      " where ProductionDataID=" +
                      "(select max(ProductionDataID) from TP_PM_ProductionDataIn where barcode=:barcode and valueflag=1)";
                // This adds 1 when a valid intermediate row exists and 0 when none does.
                execute += oracleTrConn.ExecuteNonQuery(sql, parameterValue);
                #endregion

                #region 3)将在[生产管理产品表]中添加记录
                // Step 3 rebuilds the in-production record from the valid TP_PM_ProductionData row
                // with the highest ProductionDataID. FlowProcedureID and ProcedureID both take its
                // ProcedureID, and both procedure times take its CreateTime. DefectFlag is set to
                // 0, and the goods level columns come from the finished-product values formatted
                // in as {0} and {1}.
                sql = string.Format(@"insert into TP_PM_InProduction
                        (
                            BarCode,
                            ProductionLineID,
                            ProductionLineCode,
                            ProductionLineName,
                            FlowProcedureID,
                            FlowProcedureTime,
                            ProcedureID,
                            ProcedureTime,
                            ProductionDataID,
                            ProcedureModel,
                            ModelType,
                            DefectFlag,
                            ReworkProcedureID,
                            IsPublicBody,
                            IsReFire,
                            SpecialRepairFlag,
                            GoodsLevelID,
                            GoodsLevelTypeID,
                            GoodsID,
                            GoodsCode,
                            GoodsName,
                            UserID,
                            GroutingDailyID,
                            GroutingDailyDetailID,
                            GroutingDate,
                            GroutingLineID,
                            GroutingLineCode,
                            GroutingLineName,
                            GMouldTypeID,
                            CanManyTimes,
                            GroutingLineDetailID,
                            GroutingMouldCode,
                            MouldCode,
                            GroutingUserID,
                            GroutingUserCode,
                            GroutingNum,
                            Remarks,
                            KilnID,
                            KilnCode,
                            KilnName,
                            KilnCarID,
                            KilnCarCode,
                            KilnCarName,
                            KilnCarBatchNo,
                            KilnCarPosition,
                            AccountID,
                            ValueFlag,
                            CreateTime,
                            CreateUserID,
                            UpdateTime,
                            UpdateUserID,
                            OPTimeStamp,
                            LogoID
                        )
                        select
                            BarCode,
                            ProductionLineID,
                            ProductionLineCode,
                            ProductionLineName,
                            ProcedureID,
                            CreateTime,
                            ProcedureID,
                            CreateTime,
                            ProductionDataID,
                            ProcedureModel,
                            ModelType,
                            0,
                            ReworkProcedureID,
                            IsPublicBody,
                            IsReFire,
                            SpecialRepairFlag,
                            {0} AS GoodsLevelID,
                            {1} AS GoodsLevelTypeID,
                            GoodsID,
                            GoodsCode,
                            GoodsName,
                            UserID,
                            GroutingDailyID,
                            GroutingDailyDetailID,
                            GroutingDate,
                            GroutingLineID,
                            GroutingLineCode,
                            GroutingLineName,
                            GMouldTypeID,
                            CanManyTimes,
                            GroutingLineDetailID,
                            GroutingMouldCode,
                            MouldCode,
                            GroutingUserID,
                            GroutingUserCode,
                            GroutingNum,
                            Remarks,
                            KilnID,
                            KilnCode,
                            KilnName,
                            KilnCarID,
                            KilnCarCode,
                            KilnCarName,
                            KilnCarBatchNo,
                            KilnCarPosition,
                            AccountID,
                            ValueFlag,
                            CreateTime,
                            CreateUserID,
                            UpdateTime,
                            UpdateUserID,
                            OPTimeStamp,
                            LogoID
                        from TP_PM_ProductionData where TP_PM_ProductionData.ProductionDataID=(select max(ProductionDataID) from TP_PM_ProductionData where barcode=:barcode and valueflag=1)", goodsLevelID, goodsLevelTypeId);
                // This adds 1 when a valid production record exists for the barcode and 0 when
                // none does.
                execute += oracleTrConn.ExecuteNonQuery(sql, parameterValue);
                #endregion

                #region 4)在[完成品]表中删除该条码的记录
                // Step 4 removes the valid finished-product row, ending the product's finished
                // state in the same transaction as the steps that restore it.
                sql = "delete from tp_pm_finishedproduct where barcode=:barcode and valueflag=1";
                execute += oracleTrConn.ExecuteNonQuery(sql, parameterValue);

                #endregion

                // The work is committed only when the four steps changed at least one row in
                // total. For example, 0 copied (already present) + 1 invalidated + 1 inserted + 1
                // deleted = 3, so it commits and Result becomes 3.
                if (execute <= 0)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                else
                {
                    oracleTrConn.Commit();
                    oracleTrConn.Disconnect();
                }

            }
            catch (Exception ex)
            {
                // On any exception the transaction is rolled back only if the connection is still
                // open, and then the exception goes on to the caller.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                throw ex;
            }
            finally
            {
                // The normal paths have already disconnected; this handles any path that left the
                // connection open.
                if (oracleTrConn.ConnState == ConnectionState.Open)
                    oracleTrConn.Disconnect();
            }
            // This is reached only after a commit or a zero-count rollback, so Result is the
            // summed row count, with 0 meaning nothing changed.
            result.Result = execute;
            return result;
        }

        /// <summary>
        /// 添加公共体产品
        /// </summary>
        public static int AddPublicBodyProduct(string barcode, SUserInfo sUserInfo)
        {
            // The method returns -1 when the barcode has no valid in-production row and -2 when
            // that row already has ispublicbody 1. Otherwise it returns the total number of rows
            // updated across six tables.
            int execute = 0;
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            try
            {
                #region 执行动作前需要满足的条件
                //1）必须已经存在生产中的产品记录(tp_pm_inproduction),且必须isPublicBody=0;

                string condition = "select ispublicbody from tp_pm_inproduction where barcode=:barcode and valueflag=1";
                // The same single :barcode parameter array serves the check query and all six
                // updates below.
                OracleParameter[] conditionParm = new OracleParameter[] {
                           new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)                                                                    
                        };
                // Only the first valid in-production row is examined, and its ispublicbody is
                // compared as text with "1".
                DataSet ds = oracleTrConn.GetSqlResultToDs(condition, conditionParm);
                if (ds.Tables[0].Rows.Count == 0)
                {
                    execute = -1;
                    // No changes have been made yet, so rolling back here only ends the
                    // transaction.
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                    return execute;

                }
                if (ds.Tables[0].Rows[0]["ispublicbody"].ToString() == "1")
                {
                    execute = -2;
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                    return execute;
                }
                #endregion


                // The flag is set on every row for the barcode in each table, with no valueflag
                // filter, so invalid and older rows are marked too.
                string sql = "update TP_PM_GroutingDailyDetail set ispublicbody=1 where barcode=:barcode";
                execute = oracleTrConn.ExecuteNonQuery(sql, conditionParm);
                sql = "update TP_PM_InCheckedDetail set ispublicbody=1 where barcode=:barcode";
                execute += oracleTrConn.ExecuteNonQuery(sql, conditionParm);
                sql = "update TP_PM_InProduction set ispublicbody=1 where barcode=:barcode";
                // The valid in-production row found by the check is matched here, so the sum is at
                // least 1 on this path and the changes get committed.
                execute += oracleTrConn.ExecuteNonQuery(sql, conditionParm);
                sql = "update TP_PM_InProductionTrash set ispublicbody=1 where barcode=:barcode";
                execute += oracleTrConn.ExecuteNonQuery(sql, conditionParm);
                sql = "update TP_PM_ProductionDataIn set ispublicbody=1 where barcode=:barcode";
                execute += oracleTrConn.ExecuteNonQuery(sql, conditionParm);
                sql = "update TP_PM_ScrapProduct set ispublicbody=1 where barcode=:barcode";
                execute += oracleTrConn.ExecuteNonQuery(sql, conditionParm);

                // A sum of zero rolls back. execute is returned either way, so 0 tells the caller
                // nothing was marked.
                if (execute <= 0)
                {
                    oracleTrConn.Rollback();
                    oracleTrConn.Disconnect();
                }
                else
                {
                    oracleTrConn.Commit();
                    oracleTrConn.Disconnect();
                }

            }
            catch (Exception ex)
            {
                // The transaction is rolled back only when the connection is still open, and then
                // the exception is rethrown to the caller.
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
            return execute;
        }


        /// <summary>
        /// 条码有效性验证接口(调浆生产)
        /// </summary>
        private static string CheckBarcodeDeliverMud(IDBTransaction oracleTrConn, int procedureID, string barcode, out int goodsID, out string goodsCode, out string goodsName, out string groutingUserCode, SUserInfo sUserInfo, ref int? GroutingDailyDetailID)
        {
            // The method returns an empty string when the barcode may pass the procedure, or a
            // message saying why not. The out values are filled from the grouting daily detail
            // record whenever the barcode exists.
            try
            {
                //校验条码的状态            
                string sql = "select barcodestatus,barcode,GroutingDailyDetailid from TP_PM_USEDBARCODE where barcode=:barcode";
                // The barcode is bound as NVarchar2. The status row also supplies the
                // GroutingDailyDetailid used for the detail lookup below.
                OracleParameter[] parameter = new OracleParameter[] { 
                          new OracleParameter("barcode",OracleDbType.NVarchar2,barcode,ParameterDirection.Input)
                       };
                DataSet ds = oracleTrConn.GetSqlResultToDs(sql, parameter);
                string msg = "";
                // For an unknown barcode, the out values are zeroed or emptied,
                // GroutingDailyDetailID keeps the caller's value, and "无效条码" is returned at once.
                if (ds != null && ds.Tables[0].Rows.Count == 0)
                {
                    msg = "无效条码";
                    goodsID = 0;
                    goodsCode = null;
                    goodsName = null;
                    groutingUserCode = string.Empty;
                    return msg;
                }
                else
                {
                    // Status -1 means the barcode was replaced, and the message includes the
                    // largest newbarcode recorded for it. Status 2 and statuses 3 or 4 give fixed
                    // messages, and any other status leaves msg empty. The method does not return
                    // here, so the detail lookup still runs.
                    switch (ds.Tables[0].Rows[0]["barcodestatus"].ToString())
                    {
                        case "-1":
                            sql = "select max(newbarcode) from TP_PM_BarCodeRecord where BarCode=:barcode";
                            OracleParameter[] recordParameter = new OracleParameter[] {
                                      new OracleParameter(":barcode", OracleDbType.Varchar2, ds.Tables[0].Rows[0]["barcode"].ToString(), ParameterDirection.Input)
                                   };
                            // GetSqlResultToStr returns the single max(newbarcode) value as text,
                            // which is appended to the message.
                            string b = oracleTrConn.GetSqlResultToStr(sql, recordParameter);
                            msg = "条码已被替换,新条码为" + b;
                            break;
                        case "2":
                            msg = "产品开模时已损坏";
                            break;
                        case "3":
                        case "4":
                            msg = "产品已在产";
                            break;

                    }
                }

                //获取条码对应的开模资料的状态信息
                sql = @"select 
                                    GroutingDailyDetailid,
                                    GoodsID,
                                    GoodsCode,
                                    GoodsName,
                                    UserCode as GroutingUserCode,
                                    groutingcount as GroutingNum,
                                    GroutingMouldCode as MouldCode,
                                    ispublicbody,
                                    Groutingdate,
                                    SpecialRepairFlag
                                    from 
                                    tp_pm_GroutingDailyDetail
                                    where tp_pm_GroutingDailyDetail.groutingdailydetailid=:groutingdailydetailid";
                // The detail id is bound as a string taken from the used-barcode status row.
                OracleParameter[] para = new OracleParameter[] { 
                              new OracleParameter(":groutingdailydetailid",ds.Tables[0].Rows[0]["GroutingDailyDetailid"].ToString())
                           };     
                ds = oracleTrConn.GetSqlResultToDs(sql, para);

                // The out values and GroutingDailyDetailID are set even when msg already holds a
                // status message. Callers that stop on a non-empty msg simply do not use them.
                goodsID = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsID"]);              
                goodsCode = ds.Tables[0].Rows[0]["GoodsCode"].ToString();
                goodsName = ds.Tables[0].Rows[0]["GoodsName"].ToString();
                groutingUserCode = ds.Tables[0].Rows[0]["GroutingUserCode"].ToString();
                GroutingDailyDetailID = Convert.ToInt32(ds.Tables[0].Rows[0]["GroutingDailyDetailID"]);

                //(2)根据已获取的产品编码信息，判断产品是否已经配置工序，如果没有配置，则提示该工序没有配置该产品 


                sql = @"select count(GoodsID) from TP_PC_ProcedureGoods where GoodsID=:GoodsID and ProcedureID=:ProcedureID";
                // GoodsID is taken from the detail row just read, and ProcedureID from the caller.
                para = new OracleParameter[] { 
                                      new OracleParameter(":GoodsID",ds.Tables[0].Rows[0]["GoodsID"].ToString()),
                                  new OracleParameter(":ProcedureID",procedureID)
                           };
                DataSet ds2 = oracleTrConn.GetSqlResultToDs(sql, para);


                // The goods must be configured exactly once for the procedure. Any count other
                // than "1", including 0, replaces an earlier status message with the
                // not-configured message. For example, status "3" with a count of 0 returns the
                // configuration message, not "产品已在产".
                if (ds2.Tables[0].Rows[0][0].ToString() != "1")
                {
                    msg = "条码[" + barcode + "]不可以经过该工序" + "\n\r原因：条码对应的产品编码[" + ds.Tables[0].Rows[0]["GoodsCode"].ToString() + "]没有在该工序中配置";
                }
                return msg;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 添加在线工件2（供移动终端使用），返回值如果是非空字符串表明执行过程出错
        /// </summary>
        private static string AddNormalWorkPiece2(IDBTransaction oracleTrConn,ProcedureEntity procedure, DataTable barcodeTable,SUserInfo sUserInfo,out int goodsID, out string goodsCode, out string goodsName, out string groutingUserCode)
        {
            // This processes a batch of barcode rows inside the caller's transaction and returns
            // on the first non-empty message. It never commits or rolls back, so undoing partial
            // work after an error message or exception is up to the caller.
            try
            {
                // The out values start with defaults so they are assigned even when barcodeTable
                // has no rows. After the loop they hold the values for the last barcode handled.
                goodsID = 0;
                goodsCode = null;
                goodsName = null;
                groutingUserCode = string.Empty;
                #region 获取当前会计日期
                // One accounting date is fetched for the whole batch and passed to AddProducer and
                // the production-data methods for every barcode.
                DateTime curAccountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);
                #endregion

                #region 进行相关校验及初始化变量
                string msg = string.Empty;
                // centralizedBatchNo is a new GUID shared by every production record written in
                // this call.
                string centralizedBatchNo = Guid.NewGuid().ToString();
                // UnionSpecial is twelve digits of local time (two-digit year, month, day, hour,
                // minute and second), a hyphen and the batch GUID. It is passed to
                // AddFinishedProduct for each barcode that finishes here.
                string UnionSpecial = DateTime.Now.ToString("yyMMddHHmmss-");
                UnionSpecial = UnionSpecial + centralizedBatchNo;
                #endregion

                #region 条码处理
                foreach (DataRow bar in barcodeTable.Rows)
                {
                    #region 初始化
                    // Each row must supply Barcode, UserID, UserCode and UserName.
                    // GroutingUserCode is read only for ModelType 5, and IsPublicBody only when
                    // that column exists.
                    string barcode = bar["Barcode"].ToString();
                    if (string.IsNullOrEmpty(barcode))
                    {
                        // An empty barcode throws instead of returning a message, so it reaches
                        // the caller as an exception.
                        throw new Exception("传入的条码号为空");
                    }
                    int userId= Convert.ToInt32(bar["UserID"]);
                    string userCode = bar["UserCode"].ToString();

                    string sql = "select SEQ_PM_ProductionData_ID.nextval from dual";
                    // Each barcode gets its own ProductionDataID from the sequence before
                    // validation. The same id goes to AddProducer, the production record and the
                    // in-production record.
                    int productionDataId = Convert.ToInt32(oracleTrConn.GetSqlResultToStr(sql, null));
                    int? groutingDailyDetailID = default(int?);

                    #endregion

                    #region 验证条码的有效性
                    // CollectType 1 validates the barcode: start nodes (NodeType 1) use
                    // CheckBarcodeDeliverMud, which also fills groutingDailyDetailID, and other
                    // nodes use CheckBarcode. Any message stops the whole batch.
                    if (procedure.CollectType == 1)
                    {
                        if (procedure.NodeType == 1)
                        {
                            msg = CheckBarcodeDeliverMud(oracleTrConn, procedure.ProcedureID, barcode, out goodsID, out goodsCode, out goodsName, out groutingUserCode,sUserInfo, ref  groutingDailyDetailID);
                            if (!string.IsNullOrEmpty(msg))
                            {
                                return msg;
                            }
                        }
                        else
                        {
                            msg = CheckBarcode(oracleTrConn, procedure.ProcedureID, barcode, out goodsID, out goodsCode, out goodsName, out groutingUserCode, sUserInfo);
                            if (!string.IsNullOrEmpty(msg))
                            {
                                return msg;
                            }
                        }
                    }
                    else
                    {
                        // Other collect types skip validation and only look up the goods and
                        // grouting user through the used-barcode table. When nothing matches, the
                        // out values keep those of the previous barcode, or the defaults for the
                        // first one.
                        string sqlStatement = "";
                        sqlStatement = @"select tp_pm_groutingdailydetail.goodsid,
                                                      tp_pm_groutingdailydetail.goodscode,
                                                      tp_pm_groutingdailydetail.goodsname,
                                                      tp_pm_groutingdailydetail.usercode as groutingUserCode  
                                                      from tp_pm_groutingdailydetail where groutingdailydetailid in
                            (select groutingdailydetailid from TP_PM_USEDBARCODE where barcode=:barcode)
                             ";
                        OracleParameter[] parm = new OracleParameter[] { 
                      new OracleParameter(":barcode",barcode)
                   };
                        DataSet ds2 = oracleTrConn.GetSqlResultToDs(sqlStatement, parm);
                        if (ds2 != null && ds2.Tables[0].Rows.Count > 0)
                        {
                            goodsID = Convert.ToInt32(ds2.Tables[0].Rows[0]["goodsid"]);
                            goodsCode = ds2.Tables[0].Rows[0]["goodscode"].ToString();
                            goodsName = ds2.Tables[0].Rows[0]["goodsName"].ToString();
                            groutingUserCode = ds2.Tables[0].Rows[0]["groutingUserCode"].ToString();
                        }
                    }
                    #endregion

                    #region 班次设置

                    int? classesSettingId = default(int?);
                    // For ModelType 5, no shift record is added when the row's grouting user and
                    // the operating user match ignoring case, which leaves classesSettingId null.
                    // All other cases call AddProducer, which can set it.
                    if (procedure.ModelType == 5)
                    {
                        string groutingUserCode1 = bar["GroutingUserCode"].ToString();//获取注浆员资料
                        if (groutingUserCode1.ToLower() == userCode.ToLower())
                        {
                            //不进行班次记录的增加
                        }
                        else
                        {
                            msg = AddProducer(oracleTrConn, curAccountDate, productionDataId, userId, userCode, sUserInfo, ref classesSettingId);
                        }
                    }
                    else
                    {
                        msg = AddProducer(oracleTrConn, curAccountDate, productionDataId, userId, userCode, sUserInfo, ref classesSettingId);
                    }

                    // msg is empty on reaching here from validation, so this check only reports a
                    // failure from AddProducer.
                    if (!string.IsNullOrEmpty(msg))
                    {
                        return msg;
                    }

                    #endregion

                    #region 向生产记录表（tp_pm_productiondata）添加记录

                    ProductionDataEntity entity = new ProductionDataEntity();
                    entity.GroutingDailyDetailID = groutingDailyDetailID;
                    entity.ClassesSettingID = classesSettingId;
                    entity.ProductionDataID = productionDataId;
                    entity.Barcode = barcode;
                    entity.CentralizedBatchNo = centralizedBatchNo;
                    entity.ProductionLineID = procedure.ProductionLineID;
                    entity.ProductionLineCode = procedure.ProductionlineCode;
                    entity.ProductionLineName = procedure.ProductionlineName;
                    entity.CompleteProcedureID = procedure.ProcedureID;
                    entity.ProcedureCode = procedure.ProcedureCode;
                    entity.ProcedureName = procedure.ProcedureName;
                    entity.ProcedureModel = procedure.ProcedureModel;
                    entity.ModelType = procedure.ModelType;
                    entity.NodeType = procedure.NodeType;
                    entity.PieceType = procedure.PieceType;
                    // Without special rework, DefectFlag is 1 and start nodes also get IsReFire 0.
                    // Special rework sets IsReFire 6 and DefectFlag 2 on the production record.
                    if(procedure.IsSpecialRework==0)
                    {
                      entity.DefectFlag=1;						
                      if (procedure.NodeType == 1)
                      {
                          entity.IsReFire = 0;						  
						  entity.DefectFlag=1;
                      }
                    }
                    else
                    {
                        entity.IsReFire = 6;						
						entity.DefectFlag=2;
                    }
                    entity.ReworkProcedureID = null;
                    // IsPublicBody comes from the input row when the table has that column;
                    // otherwise IsPubilcByBarCode looks it up for this barcode.
                    if (barcodeTable.Columns.Contains("IsPublicBody"))
                    {
                        entity.IsPublicBody = Convert.ToInt32(bar["IsPublicBody"]);
                    }
                    else
                    {
                        entity.IsPublicBody = IsPubilcByBarCode(oracleTrConn, barcode);
                    }
                    entity.OrganizationID = procedure.OrganizationID;
                    entity.GoodsID = goodsID;
                    entity.GoodsCode = goodsCode;
                    entity.GoodsName = goodsName;
                    entity.UserID =userId;
                    // UserCode and UserName come from the current row, so each barcode in a batch
                    // can be recorded for a different user.
                    entity.UserCode = bar["UserCode"].ToString();
                    entity.UserName = bar["UserName"].ToString();

                    #region 向正在[生产管理表]中添加记录
                    // Both production-data methods set specialFlag. Only the start-node path fills
                    // inspectResult, which is then passed to AddInProduction.
                    string specialFlag = "0";
                    DataSet inspectResult = null;
                    // When IsNodeBegin returns 0, a start node is treated as a middle node. This
                    // applies to the current barcode only; later barcodes in the same batch
                    // start again from the procedure's own node type.
                    var nodeType = procedure.NodeType;
                    if (nodeType == 1)
                    {
                        int cnt = IsNodeBegin(oracleTrConn, entity.Barcode);
                        if (cnt == 0)
                        {
                            nodeType = 2;
                        }
                    }

                    if (nodeType == 1)
                    {
                        msg = AddProductionDataDeliverMud(oracleTrConn, curAccountDate, entity, sUserInfo, out specialFlag,out inspectResult,false);
                    }
                    else
                    {
                        msg = AddProductionData(oracleTrConn, curAccountDate, entity, sUserInfo, out specialFlag,false);
                    }

                    if (!string.IsNullOrEmpty(msg))
                    {
                        return msg;
                    }

                    #endregion

                    // After the production record is written, the in-production table changes by
                    // node type. A start node adds a row, a middle node (2) updates it, and any
                    // other node type moves the product to finished output.
                    if (nodeType == 1)
                    {
                        InProductionEntity inEntity = new InProductionEntity();
                        inEntity.BarCode = barcode;
                        inEntity.FlowProcedureID = procedure.ProcedureID;
                        inEntity.ProcedureID = procedure.ProcedureID;
                        inEntity.ProcedureModel = procedure.ProcedureModel;
                        inEntity.ModelType = procedure.ModelType;
                        // specialFlag must hold an integer string, since it is converted here.
                        inEntity.SpecialRepairflag = Convert.ToInt32(specialFlag);
                        inEntity.ProductionDataID = productionDataId;
                        inEntity.IsPublicBody = entity.IsPublicBody;
                        inEntity.UserID = userId;
                        msg = AddInProduction(oracleTrConn,inEntity,sUserInfo, inspectResult, false);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            return msg;
                        }
                    }
                    else if (nodeType == 2)
                    {
                        InProductionEntity inEntity = new InProductionEntity();
                        inEntity.BarCode = barcode;
                        inEntity.FlowProcedureID = procedure.ProcedureID;
                        inEntity.ProcedureID = procedure.ProcedureID;
                        inEntity.ProductionDataID = productionDataId;
                        inEntity.ProcedureModel = procedure.ProcedureModel;
                        inEntity.ModelType = procedure.ModelType;
                        inEntity.UserID = userId;
                        // In both branches the in-production DefectFlag is 1, and special rework
                        // also sets IsReFire 6. The production record above got DefectFlag 2 for
                        // special rework.
                        if(procedure.IsSpecialRework==0)
                        {
                            inEntity.DefectFlag=1;                        
                        }
                        else
                        {
                          inEntity.IsReFire=6;
                          inEntity.DefectFlag=1;                      
                        }

                        inEntity.IsPublicBody = entity.IsPublicBody;
                        msg = UpdateInProduction(oracleTrConn, inEntity,sUserInfo);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            return msg;
                        }
                    }
                    else
                    {
                        #region 完成添加到相应的产出表

                        // The finished record gets only the barcode plus UnionSpecial, so every
                        // barcode finishing in this call shares that value.
                        FinishedProductEntity fEntity = new FinishedProductEntity();//添加产出记录信息
                        fEntity.BarCode = barcode;
                        msg = AddFinishedProduct(oracleTrConn, fEntity, sUserInfo, UnionSpecial);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            return msg;
                        }

                        //在生产管理产品表中，相应条码记录置为无效标识
                        InProductionEntity in1Entity = new InProductionEntity();
                        in1Entity.BarCode = barcode;
                        // This runs only after AddFinishedProduct succeeds, so a failure there
                        // leaves the in-production row untouched.
                        msg = DeleteInProduction(oracleTrConn, in1Entity, true, sUserInfo);
                        if (!string.IsNullOrEmpty(msg))
                        {
                            return msg;
                        }
                        #endregion

                    }
                    #endregion
                }
                #endregion
                // This is reached only when every barcode succeeded, so msg is the empty string,
                // including for an empty batch.
                return msg;
            }
            catch (Exception ex)
            {
                // The exception is rethrown without touching the transaction, which the caller
                // owns.
                throw ex;
            }
        }







    }
}
