/*
 * Records barcode scans at a production procedure inside one Oracle transaction and returns a
 * one-row scan result table. AddWorkPiece loads the procedure and may adjust its node type and
 * input columns. It then dispatches on the procedure's model type and collect type to a handler.
 * For normal collection that handler is AddNormalWorkPiece, which validates each barcode, writes a
 * production data record, and then adds, updates or archives the in-production record depending on
 * the node type. Handlers report business failures as an error string rather than throwing; the
 * transaction is committed only when that string is empty, and exceptions roll it back.
 */
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Basics.Library;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        #region 数据交接
        /// <summary>
        /// 生产工序：添加工件
        /// </summary>
        /// <param name="procedureID">当前工序</param>
        /// <param name="barcodeTable">条码表</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <param name="procedureInfo">当前工序信息</param>
        /// <returns>返回条码扫描结果信息表</returns>
        public static DataTable AddWorkPiece(int procedureID, DataTable barcodeTable, SUserInfo sUserInfo, out ProcedureEntity procedureInfo)
        {
            // Handles one scan batch. It resolves the procedure, routes to the handler for its
            // model type, fills a single result row, and commits only when the handler reports no
            // error. procedureInfo stays null until the procedure has been loaded.
            procedureInfo = null;
            // The result table holds exactly one row. That row is built in resultRow and added
            // once near the end, however many barcode rows are passed in.
            DataTable resultTable = PMModuleLogic.CreateBarCodeResultTable();
            DataRow resultRow = resultTable.NewRow();
            string errorMsg = "";
            // Every handler called below receives this transaction, so their writes become durable
            // only through the Commit near the end of the try block.
            IDBTransaction oracleTrConn = ClsDbFactory.CreateDBTransaction(DataBaseType.OracleDataBase, DataManager.ConnectionString);
            oracleTrConn.IgnoreCase = false;
            try
            {
                // Only the single-point check calls fill this data set. The single-point output
                // branch near the end copies its first row into the result row.
                DataSet result = null;
                oracleTrConn.Connect();
                // These are the defaults reported in the result row when a handler leaves them
                // unset. Only the dry-repair and feeding-flag handlers fill the routing number,
                // weight and demould time.
                int goodsID = 0;
                string goodsCode = null;
                string goodsName = null;
                string groutingUserCode = string.Empty;
                string gRoutingNo = string.Empty;
                string Weight = string.Empty;
                string DemouldTime = string.Empty;
                //获取当前工序
                ProcedureEntity procedure = GetProcedurByID(oracleTrConn, procedureID);
                procedureInfo = procedure;
                // For non-dry-piece procedures, input that carries both IsPDA and IsPublicBody
                // loses both columns. AddNormalWorkPiece then looks up the public-body flag from
                // the database instead of reading it from the row. Dry-piece procedures keep the
                // columns because the single-point path below reads IsPublicBody from the first
                // row.
                if (barcodeTable.Columns.Contains("IsPDA"))
                {
                    if (procedure.ModelType != ProductionModelType.DRY_PIECE)
                    {
                        if (barcodeTable.Columns.Contains("IsPublicBody"))
                        {
                            barcodeTable.Columns.Remove("IsPublicBody");
                            // IsPDA is removed only when IsPublicBody is also present. An input
                            // that has IsPDA alone keeps it.
                            barcodeTable.Columns.Remove("IsPDA");
                        }
                    }
                }
                // An exit procedure can act as an entry for this barcode. IsNodeBegin on the first
                // row's barcode decides: YES keeps exit, NO switches to enter, and any other value
                // leaves the node type unchanged. The choice applies to every row and steers every
                // later branch on NodeType, including those inside AddNormalWorkPiece.
                if (procedure.NodeType == ProcedureNodeType.PROCEDURE_EXIT)
                {
                    int isBegin = IsNodeBegin(oracleTrConn, barcodeTable.Rows[0]["Barcode"].ToString());
                    if (isBegin == (int)YesOrNo.YES) //判断工序节点类型
                    {
                        procedure.NodeType = ProcedureNodeType.PROCEDURE_EXIT;
                    }
                    else if (isBegin == (int)YesOrNo.NO)
                    {
                        procedure.NodeType = ProcedureNodeType.PROCEDURE_ENTER;
                    }
                }
                // Covers product and offline-product procedures. Normal collection processes every
                // input row through AddNormalWorkPiece, while the single-point branch handles only
                // the first row.
                if (procedure.ModelType == ProductionModelType.PRODUCT || procedure.ModelType == ProductionModelType.PRODUCT_OFFLINE)
                {
                    //正常 变形工序
                    if (procedure.CollectType == PMCollectType.NORMAL)
                    {
                        errorMsg = AddNormalWorkPiece(oracleTrConn, procedure, barcodeTable, sUserInfo, out goodsID, out goodsCode, out goodsName, out groutingUserCode);
                    }
                    else //单点坯体载体交接
                    {
                        // This id is set by reference only in the exit-side check below.
                        int? groutingDailyDetailId = null;
                        //pda单点交接
                        if (procedure.NodeType == ProcedureNodeType.PROCEDURE_EXIT)
                        {
                            // The exit side uses the deliver-mud single-point check, which can
                            // also return the grouting daily detail id; the enter side uses the
                            // plain single-point check. The lower-case column name still resolves,
                            // because DataTable column lookup falls back to a case-insensitive
                            // match.
                            result = PMModuleLogic.CheckBarcodeDeliverMudSinglePoint(procedureID, barcodeTable.Rows[0]["barcode"].ToString(), sUserInfo, ref groutingDailyDetailId);
                        }
                        else
                        {
                            result = PMModuleLogic.CheckBarcodeSinglePoint(procedureID, barcodeTable.Rows[0]["barcode"].ToString(), sUserInfo);
                        }
                        // When a check returns a data set, its first row is normalised here so it
                        // can be copied into the result row at the end.
                        if (result != null)
                        {
                            // 单点检查的结论写在PromptMessage中，即本次扫描结果；单点检查不经PDA；成型工号写在GroutingUserCode中
                            result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.PromptMessage.ToString()];
                            // IsPDA is forced to "0" just above the test, so the test depends only
                            // on whether the check left a prompt message.
                            result.Tables[0].Rows[0][BarCodeResultTableColumns.IsPDA.ToString()] = "0";
                            result.Tables[0].Rows[0][BarCodeResultTableColumns.userCode.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.GroutingUserCode.ToString()];
                            // An empty scan result means the check passed. Only then are goods and
                            // grouting user taken from the check, and the input row's barcode
                            // replaced by the barcode the check returned, before the write.
                            if (result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()].ToString() == "" && result.Tables[0].Rows[0][BarCodeResultTableColumns.IsPDA.ToString()].ToString() == "0")
                            {
                                // The goods id is parsed from its string form. An empty value
                                // throws, and the catch below rolls the transaction back.
                                goodsID = Convert.ToInt32(result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsID.ToString()].ToString());
                                goodsCode = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsCode.ToString()].ToString();
                                goodsName = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsName.ToString()].ToString();
                                groutingUserCode = result.Tables[0].Rows[0][BarCodeResultTableColumns.userCode.ToString()].ToString();
                                barcodeTable.Rows[0]["barcode"] = result.Tables[0].Rows[0][BarCodeResultTableColumns.barcode.ToString()];
                                // Null is passed as the grouting daily detail id on this product
                                // path. The returned error decides the commit, but the result row
                                // for single-point collection is copied from the check's data set.
                                errorMsg = AddNormalWorkPieceSinglePoint(oracleTrConn, procedure, barcodeTable, sUserInfo, goodsID, goodsCode, goodsName, groutingUserCode, null);
                            }
                        }
                    }
                }
                else if (procedure.ModelType == ProductionModelType.DRY_PIECE)
                {
                    //正常 交坯工序
                    if (procedure.CollectType == PMCollectType.NORMAL)
                    {
                        // Dry-piece normal collection passes isSendBody as true.
                        // AddNormalWorkPiece forwards that flag to both the production data write
                        // and the in-production write.
                        errorMsg = AddNormalWorkPiece(oracleTrConn, procedure, barcodeTable, sUserInfo, out goodsID, out goodsCode, out goodsName, out groutingUserCode, true);
                    }
                    else //单点坯体载体交接
                    {
                        // This id is filled only by the exit-side check. On the dry-piece path it
                        // is forwarded to every write call below.
                        int? groutingDailyDetailId = null;
                        //pda单点交接
                        if (procedure.NodeType == ProcedureNodeType.PROCEDURE_EXIT)
                        {
                            result = PMModuleLogic.CheckBarcodeDeliverMudSinglePoint(procedureID, barcodeTable.Rows[0]["barcode"].ToString(), sUserInfo, ref groutingDailyDetailId);
                        }
                        else
                        {
                            result = PMModuleLogic.CheckBarcodeSinglePoint(procedureID, barcodeTable.Rows[0]["barcode"].ToString(), sUserInfo);
                        }
                        if (result != null)
                        {
                            // 单点检查的结论写在PromptMessage中，即本次扫描结果；单点检查不经PDA；成型工号写在GroutingUserCode中，脱模时间即成型日期
                            result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.PromptMessage.ToString()];
                            result.Tables[0].Rows[0][BarCodeResultTableColumns.IsPDA.ToString()] = "0";
                            result.Tables[0].Rows[0][BarCodeResultTableColumns.userCode.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.GroutingUserCode.ToString()];
                            // The demould time is taken from the grouting date. It is the
                            // reference time handed to the delivery-cycle check further down.
                            result.Tables[0].Rows[0][BarCodeResultTableColumns.demouldTime.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.Groutingdate.ToString()];
                            // The same pass test as the product path. Every branch inside it ends
                            // in a single write call plus the delivery-cycle check, or in a
                            // rejection message.
                            if (result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()].ToString() == "" && result.Tables[0].Rows[0][BarCodeResultTableColumns.IsPDA.ToString()].ToString() == "0")
                            {
                                //判断多人时是否可以生产
                                if (procedure.DeliverType == (int)YesOrNo.NO)
                                {
                                    //交坯工号与成型工号不一致
                                    if (barcodeTable.Rows[0]["UserCode"].ToString() != result.Tables[0].Rows[0][BarCodeResultTableColumns.userCode.ToString()].ToString())
                                    {
                                        // With DeliverType equal to NO, a delivering user code
                                        // that differs from the molding user code is rejected
                                        // unless the first row marks the piece as a public body.
                                        // The comparison just above is an exact, case-sensitive
                                        // string match.
                                        if (barcodeTable.Rows[0]["IsPublicBody"].ToString() != ((int)BarcodeIsPublicBody.YES).ToString())
                                        {
                                            // Only the result message is set on this path. No
                                            // write call has been made, and errorMsg stays empty.
                                            result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()] = "成型工号与交坯工号不一致，不允许交坯";
                                        }
                                        else
                                        {
                                            goodsID = Convert.ToInt32(result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsID.ToString()].ToString());
                                            goodsCode = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsCode.ToString()].ToString();
                                            goodsName = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsName.ToString()].ToString();
                                            groutingUserCode = result.Tables[0].Rows[0][BarCodeResultTableColumns.userCode.ToString()].ToString();
                                            // This writes through the shared transaction, using
                                            // the detail id from the exit-side check and
                                            // isSendBody set to true.
                                            errorMsg = AddNormalWorkPieceSinglePoint(oracleTrConn, procedure, barcodeTable, sUserInfo, goodsID, goodsCode, goodsName, groutingUserCode, groutingDailyDetailId, true);
                                            // A write error replaces the scan result and skips the
                                            // cycle check. errorMsg is already non-empty, so the
                                            // commit is skipped too.
                                            if (!string.IsNullOrEmpty(errorMsg))
                                            {
                                                result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()] = errorMsg;
                                            }
                                            else
                                            {
                                                // The delivery-cycle limit is checked after the
                                                // write but before the commit. A failure sets
                                                // errorMsg, which keeps the write from being
                                                // committed. A goods setting of "0" skips the check
                                                // entirely.
                                                string sql = "select deliverlimitCycle from TP_MST_Goods where goodsid=" + goodsID;
                                                string deliverCycle = oracleTrConn.GetSqlResultToStr(sql);
                                                if (deliverCycle != "0")
                                                {
                                                    // BarcodeAllowCancel is given the demould time, the
                                                    // cycle value and the delivery-limit setting type. A
                                                    // negative Result is treated as a rejection, and its
                                                    // message becomes both the scan result and errorMsg.
                                                    ServiceResultEntity resultTmp = PMModuleLogic.BarcodeAllowCancel(
                                                            Convert.ToDateTime(result.Tables[0].Rows[0][BarCodeResultTableColumns.demouldTime.ToString()]),
                                                           Convert.ToInt32(deliverCycle), ((int)SettingType.DeliverLimitCycle).ToString(),
                                                           sUserInfo);
                                                    if (Convert.ToInt32(resultTmp.Result) < 0)
                                                    {
                                                        result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()] = resultTmp.Message;
                                                        errorMsg = resultTmp.Message;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This runs the same write and cycle check as the
                                        // public-body case above, for a delivering user whose code
                                        // matches the molding user code.
                                        goodsID = Convert.ToInt32(result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsID.ToString()].ToString());
                                        goodsCode = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsCode.ToString()].ToString();
                                        goodsName = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsName.ToString()].ToString();
                                        groutingUserCode = result.Tables[0].Rows[0][BarCodeResultTableColumns.userCode.ToString()].ToString();
                                        errorMsg = AddNormalWorkPieceSinglePoint(oracleTrConn, procedure, barcodeTable, sUserInfo, goodsID, goodsCode, goodsName, groutingUserCode, groutingDailyDetailId, true);
                                        if (!string.IsNullOrEmpty(errorMsg))
                                        {
                                            result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()] = errorMsg;
                                        }
                                        else
                                        {
                                            string sql = "select deliverlimitCycle from TP_MST_Goods where goodsid=" + goodsID;
                                            string deliverCycle = oracleTrConn.GetSqlResultToStr(sql);
                                            if (deliverCycle != "0")
                                            {
                                                ServiceResultEntity resultTmp = PMModuleLogic.BarcodeAllowCancel(
                                                        Convert.ToDateTime(result.Tables[0].Rows[0][BarCodeResultTableColumns.demouldTime.ToString()]),
                                                       Convert.ToInt32(deliverCycle), ((int)SettingType.DeliverLimitCycle).ToString(),
                                                       sUserInfo);
                                                if (Convert.ToInt32(resultTmp.Result) < 0)
                                                {
                                                    result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()] = resultTmp.Message;
                                                    errorMsg = resultTmp.Message;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    //取实际成型工号
                                    string sql = @"select tp_mst_user.userid,tp_mst_user.usercode,tp_mst_user.username from TP_PM_GroutingDailyDetail
                                                    left join tp_mst_user 
                                                    on TP_PM_GroutingDailyDetail.userid=tp_mst_user.userid
                                                    where TP_PM_GroutingDailyDetail.barcode=:barcode";
                                    // When DeliverType is not NO, no user match is required. The
                                    // input row's user id, code and name are instead overwritten
                                    // with the molding worker found by barcode, so the production
                                    // record is attributed to that worker. If no grouting row is
                                    // found, the scanned user stays.
                                    OracleParameter[] groutingUserParas = {
                                                         new OracleParameter(":barcode",barcodeTable.Rows[0]["barcode"].ToString())
                                                  };
                                    DataSet groutingUser = oracleTrConn.GetSqlResultToDs(sql, groutingUserParas);
                                    if (groutingUser != null && groutingUser.Tables[0].Rows.Count > 0)
                                    {
                                        barcodeTable.Rows[0]["UserCode"] = groutingUser.Tables[0].Rows[0]["UserCode"];
                                        barcodeTable.Rows[0]["UserID"] = groutingUser.Tables[0].Rows[0]["UserID"];
                                        barcodeTable.Rows[0]["UserName"] = groutingUser.Tables[0].Rows[0]["UserName"];
                                    }
                                    // From here the path matches the matched-user case: one write,
                                    // then the delivery-cycle check on success.
                                    goodsID = Convert.ToInt32(result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsID.ToString()].ToString());
                                    goodsCode = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsCode.ToString()].ToString();
                                    goodsName = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsName.ToString()].ToString();
                                    groutingUserCode = result.Tables[0].Rows[0][BarCodeResultTableColumns.userCode.ToString()].ToString();
                                    errorMsg = AddNormalWorkPieceSinglePoint(oracleTrConn, procedure, barcodeTable, sUserInfo, goodsID, goodsCode, goodsName, groutingUserCode, groutingDailyDetailId, true);
                                    if (!string.IsNullOrEmpty(errorMsg))
                                    {
                                        result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()] = errorMsg;
                                    }
                                    else
                                    {
                                        string sql1 = "select deliverlimitCycle from TP_MST_Goods where goodsid=" + goodsID;
                                        string deliverCycle = oracleTrConn.GetSqlResultToStr(sql1);
                                        if (deliverCycle != "0")
                                        {
                                            ServiceResultEntity resultTmp = PMModuleLogic.BarcodeAllowCancel(
                                                    Convert.ToDateTime(result.Tables[0].Rows[0][BarCodeResultTableColumns.demouldTime.ToString()]),
                                                   Convert.ToInt32(deliverCycle), ((int)SettingType.DeliverLimitCycle).ToString(),
                                                   sUserInfo);
                                            // A negative Result turns an otherwise successful
                                            // write into an error, so the transaction is not
                                            // committed.
                                            if (Convert.ToInt32(resultTmp.Result) < 0)
                                            {
                                                result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()] = resultTmp.Message;
                                                errorMsg = resultTmp.Message;
                                            }
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
                else if (procedure.ModelType == ProductionModelType.KILN_TROLLEY_LOADING) //装窑车
                {
                    // The kiln loading and kiln supplement handlers take the barcode table as
                    // given. The kiln-in, kiln-out and unloading handlers first pass it through
                    // CarNoInfoConvertToTable.
                    errorMsg = AddLoadKilnCar(oracleTrConn, procedure, barcodeTable, sUserInfo, out goodsID, out goodsCode, out goodsName);
                }
                else if (procedure.ModelType == ProductionModelType.KILN_TROLLEY_SUPPLEMENT) //补窑车
                    errorMsg = AddKilnCarSupplement(oracleTrConn, procedure, barcodeTable, sUserInfo, out goodsID, out goodsCode, out goodsName);
                else if (procedure.ModelType == ProductionModelType.KILN_TROLLEY_IN)
                {
                    // The converted table replaces the caller's table for the rest of this call,
                    // including the handler that follows.
                    barcodeTable = CarNoInfoConvertToTable(oracleTrConn, barcodeTable, sUserInfo);
                    errorMsg = AddIntoKilnCar(oracleTrConn, procedure, barcodeTable, sUserInfo, out goodsID, out goodsCode, out goodsName);
                }
                else if (procedure.ModelType == ProductionModelType.KILN_TROLLEY_OUT)
                {
                    barcodeTable = CarNoInfoConvertToTable(oracleTrConn, barcodeTable, sUserInfo);
                    errorMsg = AddOutKilnCar(oracleTrConn, procedure, barcodeTable, sUserInfo, out goodsID, out goodsCode, out goodsName);
                }
                else if (procedure.ModelType == ProductionModelType.KILN_TROLLEY_UNLOADING)
                {
                    barcodeTable = CarNoInfoConvertToTable(oracleTrConn, barcodeTable, sUserInfo);
                    errorMsg = AddUnloadingKilnCar(oracleTrConn, procedure, barcodeTable, sUserInfo, out goodsID, out goodsCode, out goodsName);
                }
                else if (procedure.ModelType == ProductionModelType.DRY_REPAIR)
                {
                    // The dry-repair and feeding-flag handlers are the only ones that also return
                    // grouting number, weight and demould time for the result row.
                    errorMsg = AddDryRepairWorkPiece(oracleTrConn, procedure, barcodeTable, sUserInfo, out goodsID, out goodsCode, out goodsName, out groutingUserCode, out gRoutingNo, out Weight, out DemouldTime);
                }
                //加料标识后续工序
                else if (procedure.ModelType == ProductionModelType.FEEDING_FLAG)
                {
                    errorMsg = AddRecydingFlagWorkPiece(oracleTrConn, procedure, barcodeTable, sUserInfo, out goodsID, out goodsCode, out goodsName, out groutingUserCode, out gRoutingNo, out Weight, out DemouldTime);
                }
                // Single-point collection at model type values 5 or 0 copies every reported field
                // from the check's first row. For these, the scan result shown is the check's
                // message, or a write or delivery-cycle error set on the dry-piece path. Every
                // other case builds the row from errorMsg and the out values.
                if ((procedure.ModelType == 5 || procedure.ModelType == 0) && procedure.CollectType == (int)PMCollectType.SINGLEPOINT)
                {
                    resultRow[BarCodeResultTableColumns.BarcodeScanResult.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.BarcodeScanResult.ToString()];
                    resultRow[BarCodeResultTableColumns.goodsID.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsID.ToString()];
                    resultRow[BarCodeResultTableColumns.goodsCode.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsCode.ToString()];
                    resultRow[BarCodeResultTableColumns.goodsName.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.goodsName.ToString()];
                    resultRow[BarCodeResultTableColumns.userCode.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.userCode.ToString()];
                    resultRow[BarCodeResultTableColumns.IsPDA.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.IsPDA.ToString()];
                    resultRow[BarCodeResultTableColumns.inProductionID.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.inProductionID.ToString()];
                    resultRow[BarCodeResultTableColumns.ispublicbody.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.ispublicbody.ToString()];
                    resultRow[BarCodeResultTableColumns.userid.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.userid.ToString()];
                    resultRow[BarCodeResultTableColumns.username.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.username.ToString()];
                    resultRow[BarCodeResultTableColumns.demouldTime.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.demouldTime.ToString()];
                    resultRow[BarCodeResultTableColumns.sendbodywetflag.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.sendbodywetflag.ToString()];
                    resultRow[BarCodeResultTableColumns.sendbodyexpiretime.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.sendbodyexpiretime.ToString()];
                    resultRow[BarCodeResultTableColumns.IsMouldRefire.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.IsMouldRefire.ToString()];
                    resultRow[BarCodeResultTableColumns.gRoutingNo.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.gRoutingNo.ToString()];
                    resultRow[BarCodeResultTableColumns.weight.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.weight.ToString()];
                    resultRow[BarCodeResultTableColumns.barcode.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.barcode.ToString()];
                    resultRow[BarCodeResultTableColumns.mouldUseCount.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.mouldUseCount.ToString()];
                    resultRow[BarCodeResultTableColumns.mouldAllowRefireCount.ToString()] = result.Tables[0].Rows[0][BarCodeResultTableColumns.mouldAllowRefireCount.ToString()];
                }
                else
                {
                    // A null errorMsg is reported as an empty scan result. That is the same value
                    // the single-point checks use for a passing barcode.
                    resultRow[BarCodeResultTableColumns.BarcodeScanResult.ToString()] = errorMsg == null ? "" : errorMsg;
                    resultRow[BarCodeResultTableColumns.goodsID.ToString()] = goodsID;
                    resultRow[BarCodeResultTableColumns.goodsCode.ToString()] = goodsCode;
                    resultRow[BarCodeResultTableColumns.goodsName.ToString()] = goodsName;
                    resultRow[BarCodeResultTableColumns.userCode.ToString()] = groutingUserCode;
                    resultRow[BarCodeResultTableColumns.gRoutingNo.ToString()] = gRoutingNo;
                    resultRow[BarCodeResultTableColumns.weight.ToString()] = Weight;
                    resultRow[BarCodeResultTableColumns.demouldTime.ToString()] = DemouldTime;
                }
                resultTable.Rows.Add(resultRow);

                // Commit happens only when errorMsg is empty. With an error, the result row still
                // carries the message and the transaction is left uncommitted when finally closes
                // the connection.
                if (string.IsNullOrEmpty(errorMsg))
                    oracleTrConn.Commit();
            }
            catch (Exception ex)
            {
                // Any exception rolls back all writes of this call before it is rethrown,
                // including the empty-barcode exception raised in AddNormalWorkPiece.
                oracleTrConn.Rollback();
                throw ex;
            }
            finally
            {
                // This runs after success, after a business error and after an exception alike.
                if (oracleTrConn.ConnState == System.Data.ConnectionState.Open)
                    oracleTrConn.Disconnect();
            }
            return resultTable;
        }

        /// <summary>
        /// 判断barcode是否可以接体
        /// </summary>
        /// <param name="oracleTrConn"></param>
        /// <param name="barcode">条码号</param>
        /// <returns></returns>
        public static int IsPubilcByBarCode(IDBTransaction oracleTrConn, string barcode)
        {
            // Returns the public-body flag of a barcode from the in-production table or its trash
            // table, or 0 when neither has the barcode. UNION removes duplicate values, so a
            // barcode present in both with the same flag yields one row. If the flags differ, two
            // rows come back and whichever is first is used.
            int isPubilc = 0;
            try
            {
                string sql = @"
                                    select 
                                    ispublicbody
                                     from tp_pm_inproduction where barcode=:barcode
                                     union
                                     select 
                                    ispublicbody
                                     from TP_PM_InProductionTrash where barcode=:barcode
                                    ";
                OracleParameter[] param = {
                                          new OracleParameter(":barcode",OracleDbType.Varchar2,barcode,ParameterDirection.Input),
                                      };
                DataSet ds = oracleTrConn.GetSqlResultToDs(sql, param);
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    // Convert.ToInt32 throws on a database null. The exception propagates up to
                    // AddWorkPiece's rollback.
                    isPubilc = Convert.ToInt32(ds.Tables[0].Rows[0]["ispublicbody"]);
                }
                return isPubilc;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// 增加生产数据-正常交接(存泥交接和交坯交接)
        /// </summary>
        /// <param name="procedure">工序</param>
        /// <param name="barcodeTable">条码表</param>
        /// <param name="oracleTrConn">oracle连接</param>
        /// <param name="sUserInfo">操作用户信息</param>
        /// <param name="goodsID">产品ID</param>
        /// <param name="goodsCode">产品Code</param>
        /// <param name="goodsName">产品Name</param>
        /// <param name="isSendBody">是否在PCF中交坯</param>
        /// <returns>条码扫描结果字段：返回条码扫描结果信息</returns>
        private static string AddNormalWorkPiece(IDBTransaction oracleTrConn, ProcedureEntity procedure,
             DataTable barcodeTable, SUserInfo sUserInfo, out int goodsID, out string goodsCode,
             out string goodsName, out string groutingUserCode, bool isSendBody = false)
        {

            // Processes input rows in order within the caller's transaction and stops at the first
            // error string, returning it. Writes already made for earlier rows remain in the
            // transaction, and AddWorkPiece then skips the commit. The out goods and grouting
            // values end up holding whatever the last row that assigned them set.
            try
            {
                // The out values start at zero and empty. A row whose lookups find nothing
                // therefore reports no goods unless an earlier row set them.
                goodsID = 0;
                goodsCode = null;
                goodsName = null;
                groutingUserCode = string.Empty;
                //获取业务日期
                DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn,sUserInfo);
                // accountDate, read once above, is shared by every row's class setting and
                // production data in this call.
                string errorMsg = string.Empty;
                // One GUID groups all production records created by this call as a centralized
                // batch. The archive batch number prefixes it with the current time as twelve
                // digits and a dash, so every piece archived in this call shares that number.
                string centBatchNo = Guid.NewGuid().ToString();
                string logCentBatchNo = DateTime.Now.ToString("yyMMddHHmmss-") + centBatchNo;
                //检验数据并添加相应表
                foreach (DataRow barcodeRow in barcodeTable.Rows)
                {
                    // An empty barcode throws instead of returning a message, so AddWorkPiece
                    // rolls back the whole batch.
                    string barcode = barcodeRow["Barcode"].ToString();
                    if (string.IsNullOrEmpty(barcode))
                        throw new Exception("传入的条码号为空");
                    // UserID must be convertible to an integer; a database null throws.
                    int userID = Convert.ToInt32(barcodeRow["UserID"]);
                    string userCode = barcodeRow["UserCode"].ToString();
                    // This stays null unless the exit-side check or the grouting lookup sets it.
                    // It links the production record to its grouting daily detail.
                    int? groutingDailyDetailID = null;
                    // For normal collection, the exit or enter check also yields the goods and
                    // grouting user. Any message returns at once, before this row writes anything.
                    if (procedure.CollectType == PMCollectType.NORMAL)
                    {
                        if (procedure.NodeType == ProcedureNodeType.PROCEDURE_EXIT)
                        {
                            //判断条码非接非交 用于PDA处理
                            errorMsg = CheckBarcodeDeliverMud(oracleTrConn, procedure.ProcedureID, barcode, out goodsID, out goodsCode,
                               out goodsName, out groutingUserCode, sUserInfo, ref groutingDailyDetailID);
                        }
                        else
                        {
                            //判断是否可接体
                            errorMsg = CheckBarcode(oracleTrConn, procedure.ProcedureID, barcode, out goodsID, out goodsCode, out goodsName, out groutingUserCode, sUserInfo);
                        }
                        if(!string.IsNullOrEmpty(errorMsg))
                        {
                            return errorMsg;
                        }

                    }
                    else
                    {
                        // Other collect types skip validation and read goods and grouting user
                        // straight from the grouting detail by barcode. With no match, the values
                        // from the previous row, or the initial zero and nulls, are kept.
                        string sqlGrouting = "";
                        sqlGrouting = @"select tp_pm_groutingdailydetail.goodsid,
                                                      tp_pm_groutingdailydetail.goodscode,
                                                      tp_pm_groutingdailydetail.goodsname,
                                                      tp_pm_groutingdailydetail.usercode as groutingUserCode,
                                                      tp_pm_groutingdailydetail.GroutingDailyDetailID
                                                      from tp_pm_groutingdailydetail where barcode = :barcode";
                        OracleParameter[] oraParasGrouting = {
                                                         new OracleParameter(":barcode",barcode)
                                                  };
                        DataSet groutingInfo = oracleTrConn.GetSqlResultToDs(sqlGrouting, oraParasGrouting);
                        if (groutingInfo != null && groutingInfo.Tables[0].Rows.Count > 0)
                        {
                            groutingDailyDetailID = Convert.ToInt32(groutingInfo.Tables[0].Rows[0]["GroutingDailyDetailID"]);
                            goodsID = Convert.ToInt32(groutingInfo.Tables[0].Rows[0]["goodsid"]);
                            goodsCode = groutingInfo.Tables[0].Rows[0]["goodscode"].ToString();
                            goodsName = groutingInfo.Tables[0].Rows[0]["goodsName"].ToString();
                            groutingUserCode = groutingInfo.Tables[0].Rows[0]["groutingUserCode"].ToString();
                        }
                    }
                    int? classesSettingID = null;
                    // The production data id is drawn from the sequence before the class setting
                    // is created, because AddProducer receives it.
                    int prodDataID = Convert.ToInt32(oracleTrConn.GetSqlResultToStr("select SEQ_PM_ProductionData_ID.nextval from dual"));
                    // On dry-piece procedures, a class setting is created only when the row's
                    // GroutingUserCode differs from its UserCode, compared case-insensitively.
                    // When they match, classesSettingID stays null. This path reads a
                    // GroutingUserCode column, which the input must carry. Every other model type
                    // creates a class setting for each row.
                    if (procedure.ModelType == (int)ProductionModelType.DRY_PIECE)
                    {
                        string gorutingUser = barcodeRow["GroutingUserCode"].ToString();
                        if (gorutingUser.ToLower() != userCode.ToLower())
                        {
                            //生成班次设置
                            errorMsg = AddProducer(oracleTrConn, accountDate, prodDataID, userID, userCode, sUserInfo, ref classesSettingID);
                        }

                        
                    }
                    else
                    {
                        //生成班次设置
                        errorMsg = AddProducer(oracleTrConn, accountDate, prodDataID, userID, userCode, sUserInfo, ref classesSettingID);
                    }
                    
                    // An AddProducer failure stops the loop before any production data is written
                    // for this row.
                    if (!string.IsNullOrEmpty(errorMsg))
                        return errorMsg;
                    // The production record copies the procedure's identity and the row's user.
                    // CentralizedBatchNo ties it to the other rows of this call.
                    ProductionDataEntity prodData = new ProductionDataEntity();
                    //生产批次绑定
                    prodData.GroutingDailyDetailID = groutingDailyDetailID;
                    //生成班次绑定
                    prodData.ClassesSettingID = classesSettingID;
                    prodData.ProductionDataID = prodDataID;
                    prodData.Barcode = barcode;
                    prodData.CentralizedBatchNo = centBatchNo;
                    prodData.ProductionLineID = procedure.ProductionLineID;
                    prodData.ProductionLineCode = procedure.ProductionlineCode;
                    prodData.ProductionLineName = procedure.ProductionlineName;


                    prodData.CompleteProcedureID = procedure.ProcedureID;
                    prodData.ProcedureCode = procedure.ProcedureCode;
                    prodData.ProcedureName = procedure.ProcedureName;
                    prodData.ProcedureModel = procedure.ProcedureModel;
                    prodData.ModelType = procedure.ModelType;
                    prodData.NodeType = procedure.NodeType;
                    prodData.PieceType = procedure.PieceType;
                    //增加标签
                    if (barcodeRow["LogoID"].ToString() != "")
                    {
                        // LogoID is set only when the input cell is non-empty; otherwise the
                        // entity's default is kept. The enter-node and archive branches pass it
                        // on.
                        prodData.LogoID = Convert.ToInt32(barcodeRow["LogoID"]);
                    }

                    // For ordinary procedures the piece is marked usable, and exit nodes also get
                    // no refire. A special-rework procedure instead marks the record as special
                    // rework with DefectFlag YES_NO. By contrast, the in-production update on
                    // enter uses YES_OK in both cases.
                    if (procedure.IsSpecialRework == 0)
                    {
                        //是否返修(0-否，1可用，2-不可用)
                        prodData.DefectFlag = (int)DefectFlag.YES_OK;
                        if (procedure.NodeType == ProcedureNodeType.PROCEDURE_EXIT)
                        {
                            prodData.IsReFire = (int)ReFireType.NO;
                            prodData.DefectFlag = (int)DefectFlag.YES_OK;  // 存泥交接不允许返修
                        }
                    }
                    //是否返修(0-否，1-可用，2-不可用)(特殊工序修复)
                    else
                    {
                        prodData.IsReFire = (int)SpecialReFireType.REWORK;
                        prodData.DefectFlag = (int)DefectFlag.YES_NO;
                    }
                    //返修工序 （没有特殊加料，必须后续工序用）
                    prodData.ReworkProcedureID = null;
                    // The flag comes from the input row when the column survived AddWorkPiece's
                    // column removal. Otherwise it is looked up in the database by barcode.
                    if (barcodeTable.Columns.Contains("IsPublicBody"))
                    {
                        prodData.IsPublicBody = Convert.ToInt32(barcodeRow["IsPublicBody"]);
                    }
                    else
                    {
                        prodData.IsPublicBody = IsPubilcByBarCode(oracleTrConn, barcode);
                    }
                    prodData.OrganizationID = procedure.OrganizationID;
                    prodData.GoodsID = goodsID;
                    prodData.GoodsCode = goodsCode;
                    prodData.GoodsName = goodsName;
                    prodData.UserID = userID;
                    // UserCode and UserName are read straight from the input row, so the row must
                    // carry both columns.
                    prodData.UserCode = barcodeRow["UserCode"].ToString();
                    prodData.UserName = barcodeRow["UserName"].ToString();
                    // isReFire defaults to "0" and only the exit-side write sets it. It becomes
                    // the special repair flag of the new in-production record, and jsonObj is
                    // likewise passed from the exit-side write to AddInProduction.
                    string isReFire = "0";
                    DataSet jsonObj = null;
                    //增加生产数据
                    if (procedure.NodeType == ProcedureNodeType.PROCEDURE_EXIT)
                    {
                        // Exit nodes use the deliver-mud write, which also produces the refire
                        // flag and the data set for AddInProduction. Enter nodes and all other
                        // nodes use the plain write.
                        errorMsg = AddProductionDataDeliverMud(oracleTrConn, accountDate, prodData, sUserInfo, out isReFire, out jsonObj,isSendBody);
                    }
                    else
                    {
                        errorMsg = AddProductionData(oracleTrConn, accountDate, prodData, sUserInfo, out isReFire, isSendBody);
                    }
                    if (!string.IsNullOrEmpty(errorMsg))
                        return errorMsg;
                    //更新坯体载体台帐
                    if (procedure.NodeType == ProcedureNodeType.PROCEDURE_EXIT)
                    {
                        // On an exit node, a new in-production record is added for the barcode,
                        // with both the flow procedure and the current procedure set to this
                        // procedure.
                        InProductionEntity inProduction = new InProductionEntity();
                        inProduction.BarCode = barcode;
                        inProduction.FlowProcedureID = procedure.ProcedureID;
                        inProduction.ProcedureID = procedure.ProcedureID;
                        inProduction.ProcedureModel = procedure.ProcedureModel;
                        inProduction.ModelType = procedure.ModelType;
                        inProduction.SpecialRepairflag = Convert.ToInt32(isReFire);
                        inProduction.ProductionDataID = prodDataID;
                        inProduction.IsPublicBody = prodData.IsPublicBody;
                        inProduction.UserID = userID;
                        errorMsg = AddInProduction(oracleTrConn, inProduction, sUserInfo, jsonObj,isSendBody);
                    }
                    else if (procedure.NodeType == ProcedureNodeType.PROCEDURE_ENTER)
                    {
                        // On an enter node, the existing in-production record is updated to this
                        // procedure. DefectFlag is YES_OK either way, and special-rework
                        // procedures also mark the record for rework.
                        InProductionEntity inProduction = new InProductionEntity();
                        inProduction.BarCode = barcode;
                        inProduction.FlowProcedureID = procedure.ProcedureID;
                        inProduction.ProcedureID = procedure.ProcedureID;
                        inProduction.ProductionDataID = prodDataID;
                        inProduction.ProcedureModel = procedure.ProcedureModel;
                        inProduction.ModelType = procedure.ModelType;
                        inProduction.UserID = userID;
                        inProduction.LogoID = prodData.LogoID;
                        if (procedure.IsSpecialRework == 0)
                        {
                            inProduction.DefectFlag = (int)DefectFlag.YES_OK;
                        }
                        //特殊工序修复
                        else
                        {
                            inProduction.IsReFire = (int)SpecialReFireType.REWORK;
                            inProduction.DefectFlag = (int)DefectFlag.YES_OK;
                        }
                        inProduction.IsPublicBody = prodData.IsPublicBody;
                        errorMsg = UpdateInProduction(oracleTrConn, inProduction, sUserInfo);
                    }
                    else
                    {
                        // 归档
                        FinishedProductEntity fp = new FinishedProductEntity();
                        // Any other node type archives the piece. A finished-product record is
                        // added under the call's timestamped batch number, and only if that
                        // succeeds is the in-production record deleted.
                        fp.BarCode = barcode;
                        fp.LogoID = prodData.LogoID;
                        errorMsg = AddFinishedProduct(oracleTrConn, fp, sUserInfo, logCentBatchNo);
                        if (!string.IsNullOrEmpty(errorMsg))
                            return errorMsg;
                        // 成品需要删除在制表
                        InProductionEntity inProduction = new InProductionEntity();
                        inProduction.BarCode = barcode;
                        errorMsg = DeleteInProduction(oracleTrConn, inProduction,true, sUserInfo);
                    }
                    // Returning on the first failing row leaves the later rows unprocessed.
                    if (!string.IsNullOrEmpty(errorMsg))
                        return errorMsg;
                }
                // After all rows, errorMsg holds the result of the last write, which is empty on
                // success.
                return errorMsg;
            }
            catch (Exception ex)
            {
                // Exceptions propagate to AddWorkPiece, which rolls back every write of the batch.
                throw ex;
            }
        }
        #endregion
    }
}
