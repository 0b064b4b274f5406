/*
 * Records kiln entry and kiln-car supplement saves for a table of barcode rows, with every write
 * going through the Oracle transaction the caller passes in. Kiln entry groups the rows by kiln
 * car. For each car it checks the car and moves its status, writes a production-data row per
 * barcode plus an in-process or finished-product update, copies the car's status row into
 * tp_pm_kilncardata, and removes the car's goods links. Supplement walks the rows of a single car,
 * works out the goods for each barcode, writes production data and in-process rows, and links each
 * barcode to the car in tp_pm_kilncargoods. The kiln-car batch number joins the two flows:
 * supplement stores it in tp_pm_kilncargoods, and entry reads it from there before deleting those
 * links. Helpers return null or empty on success and a message on failure; callers stop at the
 * first message and never commit or roll back, which is left to whoever owns oracleTrConn.
 */
using System;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Oracle.DataAccess.Client;
using System.Data;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        #region 入窑相关

        /// <summary>
        /// 入窑添加
        /// </summary>
        private static String AddUnloadingKilnCar(IDBTransaction oracleTrConn, ProcedureEntity procedure, DataTable barcodeTable, SUserInfo sUserInfo, out int goodsID, out string goodsCode, out string goodsName)
        {
            // Works one distinct kiln car at a time, in this order: status check, procedure check,
            // batch-number read, status change to 进窑, per-barcode writes, one kiln-car data row,
            // then deletion of the car's goods links. The batch number must be read before the
            // goods links are deleted, because GetKilnCarBatchNoByKilnCarID reads it from those
            // same link rows.
            try
            {
                // C# requires out parameters to be assigned before the method returns, and nothing
                // later in this method changes them, so callers always get 0 and empty strings
                // from kiln entry.
                goodsID = 0;
                goodsCode = string.Empty;
                goodsName = string.Empty;

                string goodsSupplementUserCode = string.Empty;
                // The account date is fetched once, so every production-data and kiln-car row
                // written by this call shares it.
                DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);
                string errMsg = string.Empty;
                int userID = 0;
                string userCode = string.Empty;
                string userName = string.Empty;
                // One GUID per call: every production-data row written for every car in this save
                // carries the same centralized batch number.
                string centralizedBatchNo = Guid.NewGuid().ToString();
                // The value is the local time as yyMMddHHmmss, then a hyphen, then the GUID above.
                // It is used only when finished-product rows are added, so all finished products
                // from one call share it.
                string gradeProcedureBatchNo = DateTime.Now.ToString("yyMMddHHmmss-") + centralizedBatchNo;
                // Stays null until the first car is reached, and is then replaced once per car.
                string kilnCarBatchNo = null;
                string remarks = string.Empty;

                DataView dv = barcodeTable.DefaultView;
                // ToTable with distinct=true keeps one row per kilnCarCode, so each car is handled
                // once. For example, barcode rows for cars A, A and B give two loop passes.
                DataTable kilnCarCodeTable = dv.ToTable(true, new string[] { "kilnCarCode" });

                for (int i = 0; i < kilnCarCodeTable.Rows.Count; i++)
                {
                    // Car-level values (kiln, car id, creator) come from the first row found for
                    // this car, on the assumption that all rows of one car agree on them.
                    DataRow[] kilnCarRows = barcodeTable.Select("kilnCarCode='" + kilnCarCodeTable.Rows[i]["kilnCarCode"].ToString() + "'");
                    string kilnCarCode = kilnCarRows[0]["kilnCarCode"].ToString();
                    // The first row's Remarks is later passed as the remarks of the
                    // tp_pm_kilncardata row.
                    string creator = kilnCarRows[0]["Remarks"].ToString();


                    // Any message here ends the call before anything is written for this car.
                    // Writes already made for earlier cars stay in the open transaction.
                    errMsg = CheckKilnCarrStatus(oracleTrConn, procedure.ProcedureID, kilnCarCode,procedure.ModelType,sUserInfo, out remarks);

                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return errMsg;
                    }

                    int kilnID = Convert.ToInt32(kilnCarRows[0]["kilnID"].ToString());
                    int kilnCarID = Convert.ToInt32(kilnCarRows[0]["KilnCarID"].ToString());

                    // A non-empty result is treated as an error message and stops the save.
                    errMsg = GetKilnCarProcedureIDByKilnCarID(oracleTrConn, kilnCarID, Convert.ToInt32(procedure.ProcedureID));
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return errMsg;
                    }
                    // 获取窑车批次号
                    kilnCarBatchNo = GetKilnCarBatchNoByKilnCarID(oracleTrConn, kilnCarID);
                    // 修改窑车
                    errMsg = UpdatekilnCarStatus(oracleTrConn, kilnCarID, ProcedureModelType.进窑, sUserInfo, procedure, kilnCarBatchNo);
                    // The car's status is moved to 进窑 before any barcode of that car is recorded,
                    // so a failure here leaves this car's barcodes untouched.
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return errMsg;
                    }
                    // The row filter is applied to the table's shared DefaultView and is replaced
                    // on every pass, so ToTable below copies only the rows of the current car.
                    DataView dvBarCode = barcodeTable.DefaultView;

                    dvBarCode.RowFilter = "kilnCarCode='" + kilnCarCodeTable.Rows[i]["kilnCarCode"].ToString() + "'";

                    DataTable barCodeCarTable = dvBarCode.ToTable();

                    // Holds the class id from the last barcode of this car, and that value is
                    // written with the kiln-car data row.
                    int? classesSettingID = null;

                    foreach (DataRow item in barCodeCarTable.Rows)
                    {
                        string barCode = item["Barcode"].ToString();

                        // The worker fields are overwritten for each barcode, so AddKilnCarData
                        // receives the worker of the car's last barcode row.
                        userID = Convert.ToInt32(item["UserID"]);
                        userCode = item["UserCode"].ToString();
                        userName = item["UserName"].ToString();

                        String getSeqProductionDataSql = "select SEQ_PM_ProductionData_ID.nextval from dual";

                        // The sequence value is taken before any insert, so the producer row, the
                        // production-data row and the in-process row all share one id.
                        string productionDataID = oracleTrConn.GetSqlResultToStr(getSeqProductionDataSql, null);

                        int seqProductionDataID = 0;

                        if (!string.IsNullOrEmpty(productionDataID))
                        {
                            seqProductionDataID = int.Parse(productionDataID);
                        }
                        else
                        {
                            // An empty sequence result aborts the whole save with the generic
                            // save-failed message.
                            return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                        }

                        int? classId = null;
                        //添加生产者数据
                        errMsg = AddProducer(oracleTrConn, accountDate, seqProductionDataID, userID, userCode, sUserInfo, ref classId);
                        if (!string.IsNullOrEmpty(errMsg))
                        {
                            return errMsg;
                        }

                        classesSettingID = classId;

                        // 添加(AddProductionData)
                        ProductionDataEntity productionDataEntity = new ProductionDataEntity();
                        productionDataEntity.ClassesSettingID = classId;
                        productionDataEntity.ProductionDataID = Convert.ToInt32(productionDataID);
                        productionDataEntity.Barcode = barCode;
                        productionDataEntity.CentralizedBatchNo = centralizedBatchNo;
                        productionDataEntity.ProductionLineID = procedure.ProductionLineID;
                        productionDataEntity.ProductionLineCode = procedure.ProductionlineCode;
                        productionDataEntity.ProductionLineName = procedure.ProductionlineName;
                        productionDataEntity.CompleteProcedureID = procedure.ProcedureID;
                        productionDataEntity.ProcedureCode = procedure.ProcedureCode;
                        productionDataEntity.ProcedureName = procedure.ProcedureName;
                        productionDataEntity.ProcedureModel = procedure.ProcedureModel;
                        productionDataEntity.ModelType = procedure.ModelType;
                        productionDataEntity.NodeType = procedure.NodeType;
                        // Kiln entry always records the piece as non-defective, first grade
                        // (GoodsGrade 1) and not refired.
                        productionDataEntity.DefectFlag = 0;
                        productionDataEntity.ReworkProcedureID = null;
                        // The public-body flag is looked up in the database for each barcode, not
                        // taken from the input row.
                        productionDataEntity.IsPublicBody = IsPubilcByBarCode(oracleTrConn, barCode);
                        productionDataEntity.IsReFire = 0;
                        productionDataEntity.GoodsGrade = 1;
                        productionDataEntity.PieceType = procedure.PieceType;
                        productionDataEntity.OrganizationID = procedure.OrganizationID;
                        // Unlike supplement, the goods come straight from the input row, with no
                        // lookup.
                        productionDataEntity.GoodsID = Convert.ToInt32(item["GoodsID"]);
                        productionDataEntity.GoodsCode = item["GoodsCode"].ToString();
                        productionDataEntity.GoodsName = item["GoodsName"].ToString();
                        productionDataEntity.UserID = userID;
                        productionDataEntity.UserCode = item["UserCode"].ToString();
                        productionDataEntity.UserName = item["UserName"].ToString();
                        productionDataEntity.KilnID = Convert.ToInt32(item["KilnID"].ToString());
                        productionDataEntity.KilnCode = item["KilnCode"].ToString();
                        productionDataEntity.KilnName = item["KilnName"].ToString();
                        productionDataEntity.KilnCarID = Convert.ToInt32(item["KilnCarID"].ToString());
                        productionDataEntity.KilnCarCode = item["KilnCarCode"].ToString();
                        productionDataEntity.KilnCarName = item["KilnCarName"].ToString();
                        productionDataEntity.KilnCarBatchNo = kilnCarBatchNo;
                        productionDataEntity.KilnCarPosition = Convert.ToInt32(item["KilnCarPosition"].ToString());
                        productionDataEntity.Remarks = item["Remarks"].ToString();

                        string isRejoin = "0";
                        // The production-data row has to exist before the in-process update below,
                        // which refers to it through seqProductionDataID.
                        errMsg = AddProductionData(oracleTrConn, accountDate, productionDataEntity, sUserInfo, out isRejoin, false);
                        if (!string.IsNullOrEmpty(errMsg))
                        {
                            return errMsg;
                        }

                        // GetHashCode on an enum returns its underlying integer, so NodeType is
                        // compared as a number. In-process nodes update the in-process row,
                        // finished nodes move the barcode to finished products, and any other node
                        // type writes only the production data.
                        if (procedure.NodeType == ProcedureNodeType.在制品.GetHashCode())
                        {
                            //更改在制品
                            InProductionEntity inProductionEntity = new InProductionEntity();
                            inProductionEntity.BarCode = barCode;
                            // FlowProcedureID and ProcedureID are both set to the current
                            // procedure, placing the piece at this step.
                            inProductionEntity.FlowProcedureID = procedure.ProcedureID;
                            inProductionEntity.ProcedureID = procedure.ProcedureID;
                            inProductionEntity.ProductionDataID = seqProductionDataID;
                            inProductionEntity.ProcedureModel = procedure.ProcedureModel;
                            inProductionEntity.ModelType = procedure.ModelType;
                            inProductionEntity.UserID = userID;
                            inProductionEntity.DefectFlag = 0;
                            inProductionEntity.KilnID = Convert.ToInt32(item["KilnID"].ToString());
                            inProductionEntity.KilnCode = item["KilnCode"].ToString();
                            inProductionEntity.KilnName = item["KilnName"].ToString();
                            inProductionEntity.KilnCarID = Convert.ToInt32(item["KilnCarID"].ToString());
                            inProductionEntity.KilnCarCode = item["KilnCarCode"].ToString();
                            inProductionEntity.KilnCarName = item["KilnCarName"].ToString();
                            inProductionEntity.KilnCarBatchNo = kilnCarBatchNo;
                            inProductionEntity.KilnCarPosition = Convert.ToInt32(item["KilnCarPosition"].ToString());
                            errMsg = UpdateInProduction(oracleTrConn, inProductionEntity, sUserInfo);
                            if (!string.IsNullOrEmpty(errMsg))
                            {
                                return errMsg;
                            }
                        }
                        else if (procedure.NodeType == ProcedureNodeType.成品.GetHashCode())
                        {
                            //添加成品
                            FinishedProductEntity finishedProductEntity = new FinishedProductEntity();
                            finishedProductEntity.BarCode = barCode;
                            // The finished-product row is added before the in-process row is
                            // deleted, so a failure to add it stops the save while the in-process
                            // row still exists.
                            errMsg = AddFinishedProduct(oracleTrConn, finishedProductEntity, sUserInfo, gradeProcedureBatchNo);
                            if (!string.IsNullOrEmpty(errMsg))
                            {
                                return errMsg;
                            }
                            //删除在制品
                            InProductionEntity inProductionEntity = new InProductionEntity();
                            inProductionEntity.BarCode = barCode;
                            errMsg = DeleteInProduction(oracleTrConn, inProductionEntity, true, sUserInfo);
                            if (!string.IsNullOrEmpty(errMsg))
                            {
                                return errMsg;
                            }
                        }
                    }

                    // After all of a car's barcodes are written, one kiln-car data row is copied
                    // from the car's current status row, carrying the batch number and the last
                    // worker and class.
                    errMsg = AddKilnCarData(oracleTrConn, accountDate, kilnCarID,
                        kilnCarBatchNo, userID, userCode, userName, creator, sUserInfo, classesSettingID);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return errMsg;
                    }


                    //删除窑车关系表中数据
                    errMsg = DeleteKilnCarGoodsByKilnCarID(oracleTrConn, kilnCarID);
                    // The car's goods links are removed last, after their batch number has been
                    // copied into every row above. A later supplement for this car then finds no
                    // links and starts a new GUID batch.
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return errMsg;
                    }
                }

                // Reaching this point means every helper returned null or empty. With no rows at
                // all the loop never runs and string.Empty is returned.
                return errMsg;
            }
            catch (Exception ex)
            {
                // Any exception is passed on to the caller, which owns the transaction.
                throw ex;
            }
        }
        #endregion

        #region 窑车补录相关


        /// <summary>
        /// 窑车补录
        /// </summary>
        private static String AddKilnCarSupplement(IDBTransaction oracleTrConn, ProcedureEntity procedure, DataTable barcodeTable, SUserInfo sUserInfo, out int goodsID, out string goodsCode, out string goodsName)
        {
            // Handles one kiln car. The car code is taken from the first row only, the car status
            // is checked once, and then each row gets a goods lookup, a production-data row, an
            // in-process update and a link in tp_pm_kilncargoods. Unlike kiln entry, the car
            // status is not changed, and in-process rows are updated whatever the procedure's
            // NodeType.
            try
            {
                goodsID = 0;
                goodsCode = null;
                goodsName = null;
                string goodsSupplementUserCode = string.Empty;
                DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);
                String errMsg = "";
                int userID = 0;
                string userCode = string.Empty;
                string userName = string.Empty;
                string centralizedBatchNo = Guid.NewGuid().ToString();
                // An empty barcode table makes Rows[0] throw here, and the catch passes that
                // exception on.
                string kilnCarCode = barcodeTable.Rows[0]["kilnCarCode"].ToString();
                // This starting GUID is replaced for every row before it is used.
                string kilnCarBatchNo = Guid.NewGuid().ToString();
                string remarks = string.Empty;
                errMsg = CheckKilnCarrStatus(oracleTrConn, procedure.ProcedureID, kilnCarCode, procedure.ModelType, sUserInfo, out remarks);
                if (!string.IsNullOrEmpty(errMsg))
                {
                    return errMsg;
                }

                int kilnID = 0;
                int kilnCarID = 0;
                foreach (DataRow item in barcodeTable.Rows)
                {
                    kilnID = Convert.ToInt32(item["kilnID"]);
                    kilnCarID = Convert.ToInt32(item["KilnCarID"].ToString());
                    // The batch number is read again for each row. If the car has no links yet, a
                    // new GUID G is returned, and that row's AddKilnCarGoods stores G. If G is the
                    // only batch on the car, the next row then reads G back, so rows saved in one
                    // call end up in one batch.
                    kilnCarBatchNo = GetKilnCarBatchNoByKilnCarID(oracleTrConn, kilnCarID);

                    string barCode = item["Barcode"].ToString();

                    userID = Convert.ToInt32(item["UserID"]);
                    userCode = item["UserCode"].ToString();
                    userName = item["UserName"].ToString();

                    // CollectType 1 takes the goods and supplement user from CheckBarcode. Any
                    // other value reads them from the barcode's grouting daily detail row.
                    if (procedure.CollectType == 1)
                    {
                        // goodsID, goodsCode and goodsName are this method's own out parameters,
                        // so the caller receives the values of the last row processed.
                        errMsg = CheckBarcode(oracleTrConn, procedure.ProcedureID, barCode,out  goodsID, out goodsCode, out goodsName, out goodsSupplementUserCode, sUserInfo);

                        if (!string.IsNullOrEmpty(errMsg))
                        {
                            return errMsg;
                        }
                    }
                    else
                    {

                        // If several detail rows match the barcode, only the first one returned is
                        // used.
                        string Sql = @"select tp_pm_groutingdailydetail.goodsid,
                                                      tp_pm_groutingdailydetail.goodscode,
                                                      tp_pm_groutingdailydetail.goodsname,
                                                      tp_pm_groutingdailydetail.usercode as groutingUserCode  
                                                      from tp_pm_groutingdailydetail where barcode=:barcode
                             ";
                        OracleParameter[] orclPw ={
                                                              new OracleParameter(":barcode",barCode)};

                        DataSet ds = oracleTrConn.GetSqlResultToDs(Sql, orclPw);

                        // If the barcode has no grouting detail row, the save stops with a
                        // message.
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            // Field names here must match the aliases in the query:
                            // groutingUserCode is the alias of usercode.
                            goodsID = Convert.ToInt32(ds.Tables[0].Rows[0]["goodsid"]);
                            goodsCode = ds.Tables[0].Rows[0]["goodscode"].ToString();
                            goodsName = ds.Tables[0].Rows[0]["goodsName"].ToString();
                            goodsSupplementUserCode = ds.Tables[0].Rows[0]["groutingUserCode"].ToString();
                        }
                        else
                        {
                            return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                        }
                    }

                    String getSeqProductionDataSql = "select SEQ_PM_ProductionData_ID.nextval from dual";

                    // Same sequence pattern as kiln entry: one id shared by the producer,
                    // production-data and in-process rows of this barcode.
                    string queryProductionDataID = oracleTrConn.GetSqlResultToStr(getSeqProductionDataSql, null);

                    int seqProductionDataID = 0;

                    if (!string.IsNullOrEmpty(queryProductionDataID))
                    {
                        seqProductionDataID = int.Parse(queryProductionDataID);
                    }
                    else
                    {
                        // An empty sequence result aborts the supplement with the generic
                        // save-failed message.
                        return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                    }
                    int? classID = null;
                    //添加生产者数据
                    errMsg = AddProducer(oracleTrConn, accountDate, seqProductionDataID, userID, userCode, sUserInfo, ref classID);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return errMsg;
                    }
                    // 添加(AddProductionData)
                    ProductionDataEntity productionDataEntity = new ProductionDataEntity();
                    productionDataEntity.ClassesSettingID = classID;
                    productionDataEntity.ProductionDataID = Convert.ToInt32(queryProductionDataID);
                    productionDataEntity.Barcode = barCode;
                    productionDataEntity.CentralizedBatchNo = centralizedBatchNo;
                    productionDataEntity.ProductionLineID = procedure.ProductionLineID;
                    productionDataEntity.ProductionLineCode = procedure.ProductionlineCode;
                    productionDataEntity.ProductionLineName = procedure.ProductionlineName;
                    productionDataEntity.CompleteProcedureID = procedure.ProcedureID;
                    productionDataEntity.ProcedureCode = procedure.ProcedureCode;
                    productionDataEntity.ProcedureName = procedure.ProcedureName;
                    productionDataEntity.ProcedureModel = procedure.ProcedureModel;
                    productionDataEntity.ModelType = procedure.ModelType;
                    productionDataEntity.NodeType = procedure.NodeType;
                    productionDataEntity.DefectFlag = 0;
                    productionDataEntity.ReworkProcedureID = null;
                    productionDataEntity.IsPublicBody = IsPubilcByBarCode(oracleTrConn, barCode);
                    productionDataEntity.IsReFire = 0;
                    productionDataEntity.GoodsGrade = 1;
                    productionDataEntity.OrganizationID = procedure.OrganizationID;
                    // The goods values come from the lookup above, not from the input row, so the
                    // recorded goods follow the barcode's own data.
                    productionDataEntity.GoodsID = goodsID;
                    productionDataEntity.GoodsCode = goodsCode;
                    productionDataEntity.GoodsName = goodsName;
                    productionDataEntity.UserID = userID;
                    productionDataEntity.UserCode = item["UserCode"].ToString();
                    productionDataEntity.UserName = item["UserName"].ToString();
                    productionDataEntity.PieceType = procedure.PieceType;
                    productionDataEntity.KilnID = Convert.ToInt32(item["KilnID"].ToString());
                    productionDataEntity.KilnCode = item["KilnCode"].ToString();
                    productionDataEntity.KilnName = item["KilnName"].ToString();
                    productionDataEntity.KilnCarID = Convert.ToInt32(item["KilnCarID"].ToString());
                    productionDataEntity.KilnCarCode = item["KilnCarCode"].ToString();
                    productionDataEntity.KilnCarName = item["KilnCarName"].ToString();
                    productionDataEntity.KilnCarBatchNo = kilnCarBatchNo;
                    productionDataEntity.KilnCarPosition = Convert.ToInt32(item["KilnCarPosition"].ToString());


                    string isRejoin = "0";
                    errMsg = AddProductionData(oracleTrConn, accountDate, productionDataEntity, sUserInfo, out isRejoin, false);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return errMsg;
                    }

                    //更改在制品
                    InProductionEntity inProductionEntity = new InProductionEntity();
                    // Supplement always updates the in-process row, placing the barcode at this
                    // procedure on this kiln car and position.
                    inProductionEntity.BarCode = barCode;
                    inProductionEntity.FlowProcedureID = procedure.ProcedureID;
                    inProductionEntity.ProcedureID = procedure.ProcedureID;
                    inProductionEntity.ProductionDataID = seqProductionDataID;
                    inProductionEntity.ProcedureModel = procedure.ProcedureModel;
                    inProductionEntity.ModelType = procedure.ModelType;
                    inProductionEntity.UserID = userID;
                    inProductionEntity.DefectFlag = 0;
                    inProductionEntity.KilnID = Convert.ToInt32(item["KilnID"].ToString());
                    inProductionEntity.KilnCode = item["KilnCode"].ToString();
                    inProductionEntity.KilnName = item["KilnName"].ToString();
                    inProductionEntity.KilnCarID = Convert.ToInt32(item["KilnCarID"].ToString());
                    inProductionEntity.KilnCarCode = item["KilnCarCode"].ToString();
                    inProductionEntity.KilnCarName = item["KilnCarName"].ToString();
                    inProductionEntity.KilnCarBatchNo = kilnCarBatchNo;
                    inProductionEntity.KilnCarPosition = Convert.ToInt32(item["KilnCarPosition"].ToString());

                    errMsg = UpdateInProduction(oracleTrConn, inProductionEntity, sUserInfo);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return errMsg;
                    }

                    // The position was set from the input row just above, so .Value has a value.
                    // The link is written last, so it exists only when the production and
                    // in-process writes for this barcode have succeeded.
                    errMsg = AddKilnCarGoods(oracleTrConn, barCode, kilnCarID, goodsID, productionDataEntity.KilnCarPosition.Value, kilnCarBatchNo, userID, userCode, userName, sUserInfo);
                    if (!string.IsNullOrEmpty(errMsg))
                    {
                        return errMsg;
                    }
                }

                // Reaching this point means every helper for every row returned null or empty.
                return errMsg;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region 窑车管理数据表添加

        /// <summary>
        /// Copies the car's current row from tp_pm_kilncarstatus into tp_pm_kilncardata, replacing
        /// the batch number, worker, account, creator and remarks, and using the given creation
        /// time. Convert.ToDateTime turns a null createtime into DateTime.MinValue.
        /// </summary>
        private static String AddKilnCarDataCreateTime(IDBTransaction oracleTrConn, DateTime accountDate,
            int kilnCarID, string kilnCarBatchNo, int workUserID, string workUserCode, string workUserName, string remarks, DateTime? createtime, SUserInfo sUserInfo)
        {
            string sqlCmd = "insert into tp_pm_kilncardata " +
           "(kilncarbatchno, kilncarid, kilnid, productionlineid, procedureid, procedurecode, procedurename, proceduremodel, modeltype, piecetype, kilncarstatus, UserID, UserCode, UserName, loadingtime, intokilntime, outkilntime, unloadingtime, accountdate, accountid, createuserid, updateuserid, createtime, remarks)" +
           " select " +
           " :pkilncarbatchno, kilncarid, kilnid, productionlineid, procedureid, procedurecode, procedurename, proceduremodel, modeltype, piecetype, kilncarstatus, " +
           ":puserID, :puserCode, :puserName, loadingtime, intokilntime, outkilntime, unloadingtime, :paccountdate, :paccountid, :pcreateuserid, :pupdateuserid, :createtime, :remarks from tp_pm_kilncarstatus where kilncarid = :pkilncarid";

            OracleParameter[] orclPw ={
                                           new OracleParameter(":pkilncarbatchno", OracleDbType.NVarchar2, kilnCarBatchNo, ParameterDirection.Input),
                                           new OracleParameter(":puserID", OracleDbType.Int32, workUserID, ParameterDirection.Input),
                                           new OracleParameter(":puserCode", OracleDbType.NVarchar2, workUserCode, ParameterDirection.Input),
                                           new OracleParameter(":puserName", OracleDbType.NVarchar2, workUserName, ParameterDirection.Input),
                                           new OracleParameter(":paccountdate", OracleDbType.Date, accountDate, ParameterDirection.Input),
                                           new OracleParameter(":paccountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                                           new OracleParameter(":pcreateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                           new OracleParameter(":pupdateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                           new OracleParameter(":pkilncarid",OracleDbType.Int32, kilnCarID, ParameterDirection.Input),
                                            new OracleParameter(":remarks", OracleDbType.NVarchar2, remarks, ParameterDirection.Input),
                                               new OracleParameter(":createtime", OracleDbType.Date, Convert.ToDateTime(createtime), ParameterDirection.Input)
                                       };


            int result = oracleTrConn.ExecuteNonQuery(sqlCmd, orclPw);

            // The insert is counted a success only when exactly one row is copied. No status row
            // for the car gives 0 and returns the save-failed message.
            if (result != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }

            return null;
        }
        /// <summary>
        /// Does the same copy as AddKilnCarDataCreateTime, but records the class setting id instead
        /// of a creation time. Kiln entry calls it once per car, after that car's barcodes.
        /// </summary>
        private static String AddKilnCarData(IDBTransaction oracleTrConn, DateTime accountDate,
            int kilnCarID, string kilnCarBatchNo, int workUserID, string workUserCode, string workUserName, string remarks, SUserInfo sUserInfo, int? ClassesSettingID)
        {
            string sqlCmd = "insert into tp_pm_kilncardata " +
            "(kilncarbatchno, kilncarid, kilnid, productionlineid, procedureid, procedurecode, procedurename, proceduremodel, modeltype, piecetype, kilncarstatus, UserID, UserCode, UserName, loadingtime, intokilntime, outkilntime, unloadingtime, accountdate, accountid, createuserid, updateuserid, classesSettingID, remarks)" +
            " select " +
            " :pkilncarbatchno, kilncarid, kilnid, productionlineid, procedureid, procedurecode, procedurename, proceduremodel, modeltype, piecetype, kilncarstatus, " +
            ":puserID, :puserCode, :puserName, loadingtime, intokilntime, outkilntime, unloadingtime, :paccountdate, :paccountid, :pcreateuserid, :pupdateuserid, :classesSettingID, :remarks from tp_pm_kilncarstatus where kilncarid = :pkilncarid";

            OracleParameter[] orclPw ={ new OracleParameter(":classesSettingID", OracleDbType.Int32, ClassesSettingID, ParameterDirection.Input),
                                           new OracleParameter(":pkilncarbatchno", OracleDbType.NVarchar2, kilnCarBatchNo, ParameterDirection.Input),
                                           new OracleParameter(":puserID", OracleDbType.Int32, workUserID, ParameterDirection.Input),
                                           new OracleParameter(":puserCode", OracleDbType.NVarchar2, workUserCode, ParameterDirection.Input),
                                           new OracleParameter(":puserName", OracleDbType.NVarchar2, workUserName, ParameterDirection.Input),
                                           new OracleParameter(":paccountdate", OracleDbType.Date, accountDate, ParameterDirection.Input),
                                           new OracleParameter(":paccountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input),
                                           new OracleParameter(":pcreateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                           new OracleParameter(":pupdateuserid", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                           new OracleParameter(":pkilncarid",OracleDbType.Int32, kilnCarID, ParameterDirection.Input),
                                            new OracleParameter(":remarks", OracleDbType.NVarchar2, remarks, ParameterDirection.Input)
                                       };


            int result = oracleTrConn.ExecuteNonQuery(sqlCmd, orclPw);

            // Zero rows means the car has no row in tp_pm_kilncarstatus, and the save-failed
            // message is returned.
            if (result != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }

            return null;
        }
        #endregion

        #region 窑车关系表相关

        /// <summary>
        /// 窑车关系表添加窑车和产品的关系，为产品补录做准备
        /// </summary>
        /// <param name="oracleTrConn">数据库连接器</param>
        /// <param name="barcode">产品条码</param>
        /// <param name="kilnCarID">窑车ID</param>
        /// <param name="goodsID">产品ID</param>
        /// <param name="KilnCarPosition">窑车位置</param>
        /// <param name="kilnCarBatchNo">窑车批次号</param>
        /// <param name="workUserID">员工ID</param>
        /// <param name="workUserCode">员工编码</param>
        /// <param name="workUserName">员工姓名</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <returns>null成功，errmsg错误</returns>
        private static String AddKilnCarGoods(IDBTransaction oracleTrConn, string barcode, int kilnCarID, int goodsID,
            int KilnCarPosition, string kilnCarBatchNo, int workUserID, string workUserCode, string workUserName, SUserInfo sUserInfo)
        {
            // The existence check uses barcode and account only, so a barcode already linked to
            // any car in this account is not inserted again, and that case still returns null as
            // success.
            string queryExistSql = @"select 1 from tp_pm_kilncargoods where barcode=:barcode and accountid=:accountid";
            OracleParameter[] orclPwq ={
                                                              new OracleParameter(":barcode",barcode),
                                                              new OracleParameter(":accountid",sUserInfo.AccountID)};

            oracleTrConn.ExecuteNonQuery(queryExistSql, orclPwq);

            DataSet ds = oracleTrConn.GetSqlResultToDs(queryExistSql, orclPwq);
            // The insert runs only when the query returns a table with no rows. A null DataSet
            // skips the insert and also returns null.
            if (ds != null && ds.Tables[0].Rows.Count == 0)
            {
                String sqlCmd = "insert into tp_pm_kilncargoods (barcode, kilncarid, goodsid, kilncarposition, kilncarbatchno, accountid, userid, usercode, username, createuserid, updateuserid) " +
           "values (:barcode, :kilncarid, :goodsid, :kilncarposition, :kilncarbatchno, :accountid, :userid, :usercode, :username, :createuserid, :updateuserid)";

                OracleParameter[] orclPw ={
                                              new OracleParameter(":barcode",barcode),
                                              new OracleParameter(":kilncarid",kilnCarID),
                                              new OracleParameter(":goodsid",goodsID),
                                              new OracleParameter(":kilncarposition",KilnCarPosition),
                                              new OracleParameter(":kilncarbatchno",kilnCarBatchNo),
                                              new OracleParameter(":accountid",sUserInfo.AccountID),
                                              new OracleParameter(":createuserid",sUserInfo.UserID),
                                              new OracleParameter(":updateuserid",sUserInfo.UserID),
                                              new OracleParameter(":userid",workUserID),
                                              new OracleParameter(":usercode",workUserCode),
                                              new OracleParameter(":username",workUserName)};


                int result = oracleTrConn.ExecuteNonQuery(sqlCmd, orclPw);

                // Any affected-row count other than one is reported as the generic save-failed
                // message.
                if (result != 1)
                {
                    return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                }
            }
            return null;
        }

        #endregion

        #region 窑车相关

        /// <summary>
        /// 获取窑车批次号
        /// </summary>
        private static String GetKilnCarBatchNoByKilnCarID(IDBTransaction oracleTrConn, int kilnCarID)
        {
            // Max on the batch-number text returns the greatest value for the car, or NULL when
            // the car has no goods links. The NULL reaches this method as null or an empty string.
            String selSql = @"SELECT Max(KilnCarBatchNo) FROM TP_PM_KilnCarGoods where KilnCarID = :kilnCarID";

            OracleParameter[] orclPw ={ new OracleParameter(":kilnCarID",kilnCarID)
                                      };

            string selTaskResult = oracleTrConn.GetSqlResultToStr(selSql, orclPw);
            if(!string.IsNullOrEmpty(selTaskResult))
            {
                return selTaskResult;
            }
            else
            {
                // With no links, a new GUID is returned but not stored here; it is saved only when
                // a caller writes it, for example through AddKilnCarGoods.
                return Guid.NewGuid().ToString();
            }
        }
        #endregion

        #region kilnCarStatus接口使用的方法
        /// <summary>
        /// Inserts a new status row for the car with kilncarstatus '0' and loadingtime set to the
        /// database clock, taking procedure and line details from the procedure entity.
        /// tp_pm_kilncarstatus is the table that AddKilnCarData and AddKilnCarDataCreateTime copy
        /// from.
        /// </summary>
        private static String AddkilnCarStatus(IDBTransaction oracleTrConn, ProcedureEntity procedure, int kilnCarID,
            int kilnID, string kilnCarBatchNo, SUserInfo sUserInfo)
        {
            string sqlCmd = @" insert into tp_pm_kilncarstatus 
  (kilncarid, 
  kilnid, 
  productionlineid, 
  procedureid, 
  procedurecode, 
  procedurename, 
  proceduremodel, 
  modeltype, 
  piecetype, 
  kilncarstatus, 
  loadingtime, 
  accountid, 
  createuserid, 
  updateuserid,kilnCarBatchNo) 
  values 
  (:kilncarid, 
  :kilnid, 
  :productionlineid, 
  :procedureid, 
  :procedurecode, 
  :procedurename, 
  :proceduremodel, 
  :modeltype, 
  :piecetype, 
  '0', 
  sysdate, 
  :accountid, 
  :createuserid, 
  :updateuserid,:kilnCarBatchNo)";

            OracleParameter[] orclPw ={
                                          new OracleParameter(":kilncarid",kilnCarID),
                                          new OracleParameter(":kilnid",kilnID),
                                          new OracleParameter(":productionlineid",procedure.ProductionLineID),
                                          new OracleParameter(":procedureid",procedure.ProcedureID),
                                          new OracleParameter(":procedurecode",procedure.ProcedureCode),
                                          new OracleParameter(":procedurename",procedure.ProcedureName),
                                          new OracleParameter(":proceduremodel",procedure.ProcedureModel),
                                          new OracleParameter(":modeltype",procedure.ModelType),
                                          new OracleParameter(":piecetype",procedure.PieceType),
                                          new OracleParameter(":accountID",sUserInfo.AccountID),
                                          new OracleParameter(":createuserid",sUserInfo.UserID),
                                          new OracleParameter(":updateuserid",sUserInfo.UserID),
                                          new OracleParameter(":kilnCarBatchNo",kilnCarBatchNo)
                                      };


            int result = oracleTrConn.ExecuteNonQuery(sqlCmd, orclPw);

            // The insert is counted a success only when exactly one row is written; otherwise the
            // generic save-failed message is returned.
            if (result != 1)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }

            return null;
        }
        #endregion

    }
}
