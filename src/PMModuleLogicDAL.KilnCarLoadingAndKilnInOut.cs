/*
 * Records kiln-car piece receipts inside a caller-supplied database transaction. It covers three
 * steps: loading pieces onto a kiln car, moving a loaded car into the kiln, and taking it out.
 * Each of the three receive methods splits the incoming barcode table by kiln car code and checks
 * the car's status. Each then writes the car's status row, and for every piece takes a new
 * production-data ID from a sequence, records the worker, and writes production and in-production
 * rows. Finally it may write one record per car. Errors come back as message strings, with null or
 * empty meaning success; the first error stops the method at once, and the transaction is neither
 * committed nor rolled back here. Smaller helpers rewrite production-data fields by barcode, copy
 * a worker's producer rows, and confirm that a requested procedure is a flow target of the car's
 * current procedure.
 */
using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using static Brisalin.LANLEVO.PRD.Basics.BaseResources.Constant;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;
using System;
using System.Data;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    /// <summary>
    /// 生产管理模块
    /// </summary>
    public partial class PMModuleLogicDAL
    {
        #region 收坯

        #region 转入素坯
        /// <summary>
        /// 转入素坯
        /// </summary>
        /// <param name="oracleTrConn">数据事物</param>
        /// <param name="accountDate">记账日期</param>
        /// <param name="productionDataID">生产信息ID</param>
        /// <param name="workUserID">上手工人ID</param>
        /// <param name="workUserCode">上手工人Code</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <returns>成功返回null，失败返回错误信息</returns>
        private static string AddProducerDeliverAdobe(IDBTransaction oracleTrConn, DateTime accountDate, int productionDataID, int workUserID, string workUserCode
            , SUserInfo sUserInfo)
        {
            int operCount = 0;
            // The select copies each distinct staff row of the worker in TP_PM_GroutingProducer,
            // matched by user ID alone, under the new production-data ID; a worker with two
            // distinct staff rows yields two producer rows. accountDate, workUserCode and
            // sUserInfo do not enter the statement.
            string strAddProducerAdobe = "insert into tp_pm_producer (productiondataid, staffid, userid, usercode, UJobsID, staffstatus, SJobsID ) select distinct :productiondataid, staffid, userid, usercode, UJobsID, staffstatus, SJobsID  from TP_PM_GroutingProducer where  UserID = :userID";

            // Both values are bound as Int32 inputs, so the IDs must fit in a 32-bit integer.
            OracleParameter[] parameters = new OracleParameter[]{
                        new OracleParameter(":productiondataid", OracleDbType.Int32, productionDataID,ParameterDirection.Input),
                        new OracleParameter(":userID", OracleDbType.Int32, workUserID,ParameterDirection.Input)
                        };
            operCount = oracleTrConn.ExecuteNonQuery(strAddProducerAdobe, parameters);
            // Zero inserted rows means the worker has no grouting producer row at all, which is
            // reported as a save failure for the barcode rather than passing silently.
            if (operCount == 0)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            // Null signals success to the caller, matching the other helpers in this class, which
            // test the result with string.IsNullOrEmpty.
            return null;
        }


        #endregion

        #region  定点维修需要回到素坯15
        /// <summary>
        /// 修改坯体数据的扫描分析
        /// </summary>
        /// <param name="productionData">修改坯体数据的部分内容</param>
        /// <param name="oracleTrConn">数据事物</param>
        /// <returns>成功返回null，失败返回错误信息</returns>
        private static string UpdateRefineBybarcode(IDBTransaction oracleTrConn, ProductionDataEntity productionData)
        {
            int operCount = 0;
            // Every production-data row carrying the barcode gets IsReFire 6, the same value
            // AddLoadKilnCar writes for pieces received under a special-rework procedure.
            string strUpdateRepairkiln = "update TP_PM_ProductionData set  IsReFire=:IsReFire where barcode=:barcode";
            OracleParameter[] parameters = new OracleParameter[]{
                   new OracleParameter(":IsReFire", 6),
                    new OracleParameter(":barcode", productionData.Barcode)
              };

            operCount = oracleTrConn.ExecuteNonQuery(strUpdateRepairkiln, parameters);
            // No matching barcode means zero updated rows, which comes back as the standard
            // save-failure message; several rows with the same barcode all change and count as
            // success.
            if (operCount == 0)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            return null;
        }
        #endregion

        #region 上窑车收坯 16

        #region 【AddLoadKilnCar】上窑车收坯增加
        /// <summary>
        /// 【AddLoadKilnCar】上窑车收坯增加
        /// </summary>
        /// <param name="oracleTrConn">数据事物</param>
        /// <param name="procedure">工序信息</param>
        /// <param name="barcodeTable">条码ds</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <param name="goodsID">移除货位</param>
        /// <param name="goodsCode"></param>
        /// <param name="goodsName"></param>
        /// <returns>成功返回字符串empty，失败返回错误信息</returns>
        private static string AddLoadKilnCar(IDBTransaction oracleTrConn,
            ProcedureEntity procedure, DataTable barcodeTable,
            SUserInfo sUserInfo, out int goodsID, out string goodsCode, out string goodsName)
        {
            try
            {
                // The out values are set before any work, so every early return has defined
                // outputs; CheckBarcode overwrites them for each piece, so on success they hold
                // the last piece's goods values.
                goodsID = 0;
                goodsCode = null;
                goodsName = null;
                string barcode = string.Empty;
                // The account date is read once and shared by the producer, production-data and
                // kiln-car records of every piece in this call.
                DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);
                string info = string.Empty;
                int userID = 0;
                string userCode = string.Empty;
                string userName = string.Empty;

                // One centralized batch number spans all pieces of all cars in this call, while
                // kiln car batch numbers differ per car.
                string centralizedBatchNo = System.Guid.NewGuid().ToString();
                // Set for each car below: a fresh batch number for a car with no status row, else
                // the car's stored batch number, so pieces join the batch already on that car.
                string kilnCarBatchNo = string.Empty;
                string checkInfo = string.Empty;


                DataView viewKilnCarCode = barcodeTable.DefaultView;
                // ToTable with distinct set to true keeps one row per kiln car code, so the outer
                // loop runs once per car; the list is taken before the loop, so the RowFilter set
                // later on the same view does not shrink it.
                DataTable tableKilnCarCode = viewKilnCarCode.ToTable(true, "kilnCarCode");
                for (int i = 0; i < tableKilnCarCode.Rows.Count; i++)
                {
                    //获得单个窑车条码的所有相关数据
                    DataRow[] rows = barcodeTable.Select("kilnCarCode='" + tableKilnCarCode.Rows[i]["kilnCarCode"].ToString() + "'");
                    // Kiln and car IDs are taken from the first row of the car's group, so all
                    // rows of one car are expected to carry the same values.
                    int kilnID = Convert.ToInt32(rows[0]["kilnID"].ToString());
                    int kilnCarID = Convert.ToInt32(rows[0]["KilnCarID"].ToString());
                    string kilnCarCode = rows[0]["kilnCarCode"].ToString();


                    // CheckKilnCarrStatus reports a blocking error through its return value and,
                    // through checkInfo, whether the car already has status data; an empty
                    // checkInfo leads to a new status row.
                    info = CheckKilnCarrStatus(oracleTrConn, procedure.ProcedureID, kilnCarCode, procedure.ModelType, sUserInfo, out checkInfo);
                    if (!string.IsNullOrEmpty(info))
                    {
                        return info;
                    }

                    if (string.IsNullOrEmpty(checkInfo))
                    {
                        //添加车辆状态信息
                        kilnCarBatchNo = System.Guid.NewGuid().ToString();
                        // A new status row is written under the fresh batch number just generated,
                        // so the pieces and car record of this call carry that batch.
                        info = AddkilnCarStatus(oracleTrConn, procedure, kilnCarID, kilnID, kilnCarBatchNo, sUserInfo);
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }
                    }
                    else
                    {
                        // The stored batch number is read before the status update and passed into
                        // it, so the status row keeps the batch the car already carries.
                        kilnCarBatchNo = GetKilnCarBatchNoByKilnCarID(oracleTrConn, kilnCarID);
                        //修改车辆状态信息
                        info = UpdatekilnCarStatus(oracleTrConn, kilnCarID, ProcedureModelType.AdobeKilnCarRecive, sUserInfo, procedure, kilnCarBatchNo);
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }
                    }

                    DataView viewNew = barcodeTable.DefaultView;
                    // Setting RowFilter on the shared DefaultView narrows it to this car's rows,
                    // and ToTable copies them so the piece loop works on a fixed snapshot.
                    viewNew.RowFilter = "kilnCarCode='" + tableKilnCarCode.Rows[i]["kilnCarCode"].ToString() + "'";
                    DataTable tableView = viewNew.ToTable();

                    //增加之前的窑车上坯时间
                    string sql = "select max(createtime) as createtime   from TP_PM_KilnCarGoods where KilnCarID=:KilnCarID and AccountID=:AccountID";
                    // The latest goods creation time for this car and account is read before any
                    // piece of this call is added; it decides below whether a car record is
                    // written.
                    OracleParameter[] paraGetTime = new OracleParameter[]{
                        new OracleParameter(":KilnCarID", kilnCarID),
                        new OracleParameter(":AccountID", sUserInfo.AccountID)};
                    DataSet dsGetTime;
                    dsGetTime = oracleTrConn.GetSqlResultToDs(sql, paraGetTime);
                    Object time = null;
                    // A null DataSet, no rows, or a null max value (which ToString renders as an
                    // empty string) leaves time null, meaning the car held no goods yet.
                    if ((dsGetTime != null) && (dsGetTime.Tables[0].Rows.Count > 0) && (dsGetTime.Tables[0].Rows[0]["CreateTime"].ToString() != ""))
                    {
                        time = Convert.ToDateTime(dsGetTime.Tables[0].Rows[0]["CreateTime"]);
                    }


                    // Holds the shift value AddProducer returned for the last piece processed; it
                    // goes into the car record, together with the last row's user ID, code and
                    // name.
                    int? ClassesSettingID = null;
                    foreach (DataRow row in tableView.Rows)
                    {
                        string itemBarcode = row["Barcode"].ToString();
                        userID = Convert.ToInt32(row["UserID"]);
                        userCode = row["UserCode"].ToString();
                        userName = row["UserName"].ToString();
                        // CheckBarcode validates the piece for this procedure and fills the goods
                        // ID, code and name used in both the production-data and the kiln car
                        // goods rows.
                        info = CheckBarcode(oracleTrConn, procedure.ProcedureID, itemBarcode, out goodsID, out goodsCode, out goodsName, out barcode, sUserInfo);
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }
                        //获取制品ID
                        string sqlProdataID = "select SEQ_PM_ProductionData_ID.nextval from dual";
                        // The ID is drawn from the Oracle sequence before any insert, so the
                        // producer, production-data and in-production rows of one piece share it.
                        string prodataID = oracleTrConn.GetSqlResultToStr(sqlProdataID);
                        int productionDataID = 0; ;
                        if (!string.IsNullOrEmpty(prodataID))
                        {
                            productionDataID = Int32.Parse(prodataID);
                        }
                        else
                        {
                            // An empty sequence result stops the whole call with the save-failure
                            // message; rows already written for earlier pieces stay in the open
                            // transaction.
                            return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                        }

                        // Declared fresh per piece, so a shift value never carries over from the
                        // previous piece into this AddProducer call.
                        int? ClassesSettingIDTemp = null;
                        //添加上手
                        info = AddProducer(oracleTrConn, accountDate, productionDataID, userID
                            , userCode, sUserInfo, ref ClassesSettingIDTemp);
                        // AddProducer above fills ClassesSettingIDTemp by reference; that value is
                        // stored on the production-data entity and copied to ClassesSettingID for
                        // the car record.
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }
                        ClassesSettingID = ClassesSettingIDTemp;

                        //添加工序制费数据
                        ProductionDataEntity productionData = new ProductionDataEntity()
                        {
                            ClassesSettingID = ClassesSettingIDTemp,
                            ProductionDataID = Convert.ToInt32(prodataID),
                            Barcode = itemBarcode,
                            CentralizedBatchNo = centralizedBatchNo,
                            ProductionLineID = procedure.ProductionLineID,
                            ProductionLineCode = procedure.ProductionlineCode,
                            ProductionLineName = procedure.ProductionlineName,
                            CompleteProcedureID = procedure.ProcedureID,
                            ProcedureCode = procedure.ProcedureCode,
                            ProcedureName = procedure.ProcedureName,
                            ProcedureModel = procedure.ProcedureModel,
                            ModelType = procedure.ModelType,
                            NodeType = procedure.NodeType,
                            ReworkProcedureID = null,
                            PieceType = procedure.PieceType,
                            DefectFlag = procedure.IsSpecialRework == 0 ? 1 : 2,
                            OrganizationID = procedure.OrganizationID,
                            GoodsID = goodsID,
                            GoodsCode = goodsCode,
                            GoodsName = goodsName,                          

                            UserID = userID,
                            UserCode = row["UserCode"].ToString(),
                            UserName = row["UserName"].ToString(),
                            IsPublicBody = IsPubilcByBarCode(oracleTrConn, itemBarcode),
                            IsReFire = procedure.IsSpecialRework == 0 ? 0 : 6,

                            KilnID = Convert.ToInt32(row["KilnID"].ToString()),
                            KilnCode = row["KilnCode"].ToString(),
                            KilnName = row["KilnName"].ToString(),
                            KilnCarID = Convert.ToInt32(row["KilnCarID"].ToString()),
                            KilnCarCode = row["KilnCarCode"].ToString(),
                            KilnCarName = row["KilnCarName"].ToString(),
                            KilnCarBatchNo = kilnCarBatchNo,
                            KilnCarPosition = Convert.ToInt32(row["KilnCarPosition"].ToString())
                        };

                        // In the entity above, IsSpecialRework selects the flags: 0 gives
                        // DefectFlag 1 and IsReFire 0, any other value gives DefectFlag 2 and
                        // IsReFire 6. Goods values come from CheckBarcode, and car values from the
                        // piece's own row.
                        string resultProductionDataID = "0";
                        info = AddProductionData(oracleTrConn, accountDate, productionData, sUserInfo,out resultProductionDataID, false);

                        // A failure here stops the call before the in-production and goods rows
                        // are written for this piece.
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }

                        //主要供扫描ChekOut方法使用
                        InProductionEntity inProduction = new InProductionEntity()
                        {
                            BarCode = itemBarcode,
                            FlowProcedureID = procedure.ProcedureID,
                            ProcedureID = procedure.ProcedureID,
                            ProductionDataID = productionDataID,
                            ProcedureModel = procedure.ProcedureModel,
                            ModelType = procedure.ModelType,
                            UserID = userID,

                            KilnID = Convert.ToInt32(row["KilnID"].ToString()),
                            KilnCode = row["KilnCode"].ToString(),
                            KilnName = row["KilnName"].ToString(),
                            KilnCarID = Convert.ToInt32(row["KilnCarID"].ToString()),
                            KilnCarCode = row["KilnCarCode"].ToString(),
                            KilnCarName = row["KilnCarName"].ToString(),
                            KilnCarBatchNo = kilnCarBatchNo,
                            KilnCarPosition = Convert.ToInt32(row["KilnCarPosition"].ToString()),
                        };
                        // In-production DefectFlag is 1 in both branches; only IsReFire changes,
                        // set to 6 for special rework and left unset otherwise.
                        if (procedure.IsSpecialRework == 0)
                        {
                            inProduction.DefectFlag = 1;
                        }
                        else
                        {
                            inProduction.IsReFire = 6;
                            inProduction.DefectFlag = 1;
                        }
                        // This runs after AddProductionData with the same sequence ID, so the
                        // in-production row refers to the production row just written.
                        info = UpdateInProduction(oracleTrConn, inProduction, sUserInfo);
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }

                        //之前数据中没有窑车的数据才添加，有的时候环流线已经添加了数据，这里就不再添加了
                        info = AddKilnCarGoods(oracleTrConn, itemBarcode, kilnCarID, goodsID, Convert.ToInt32(productionData.KilnCarPosition),
                            kilnCarBatchNo, userID, userCode, userName, sUserInfo);
                        // AddKilnCarGoods above stores the piece's position on the car under the
                        // car's batch number; these goods rows are what the max(createtime) query
                        // finds on the next call for the same car.
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }
                    }
                    // A car record is added only when the car had no goods before this call; for
                    // example, loading 3 pieces and later 2 more on the same car writes one record
                    // on the first call and none on the second.
                    if (time ==null)
                    {
                        info = AddKilnCarData(oracleTrConn, accountDate, kilnCarID, kilnCarBatchNo
                            , userID, userCode, userName, null, sUserInfo, ClassesSettingID);
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }
                    }
                   
                }
              

                // Success returns the last helper result, which is null or empty; with an empty
                // barcode table the loops never run and string.Empty is returned with goodsID 0
                // and null goods code and name.
                return info;
            }
            catch (Exception ex)
            {
                // Exceptions from the database calls go up to the caller; nothing here recovers
                // from them.
                throw ex;
            }
        }
        #endregion

        #region 【UpdateKilnCarInfoBybarcode】修改坯体表信息
        /// <summary>
        /// 修改坯体的信息
        /// </summary>
        /// <param name="productionData">修改坯体数据的部分内容</param>
        /// <param name="oracleTrConn">数据事物</param>
        /// <returns>成功返回null，失败返回错误信息</returns>
        private static string UpdateKilnCarInfoBybarcode(IDBTransaction oracleTrConn, ProductionDataEntity productionData)
        {
            int operCount = 0;

            // Every kiln field and isrefire are overwritten from the entity on every
            // production-data row with the barcode, so a null or default field in the entity is
            // written as such.
            string strUpdateRepairkiln = "update TP_PM_ProductionData set  KilnID=:KilnID,KilnCode=:KilnCode,KilnName=:KilnName,KilnCarID=:KilnCarID,KilnCarCode=:KilnCarCode,KilnCarName=:KilnCarName,KilnCarBatchNo=:KilnCarBatchNo,KilnCarPosition=:KilnCarPosition,isrefire=:isrefire  where barcode=:barcode";
            OracleParameter[] parameters = new OracleParameter[]{
                   new OracleParameter(":KilnID", productionData.KilnID),
                    new OracleParameter(":KilnCode", productionData.KilnCode),
                    new OracleParameter(":KilnName", productionData.KilnName),
                    new OracleParameter(":KilnCarID", productionData.KilnCarID),
                    new OracleParameter(":KilnCarCode", productionData.KilnCarCode),
                    new OracleParameter(":KilnCarName", productionData.KilnCarName),
                    new OracleParameter(":KilnCarBatchNo", productionData.KilnCarBatchNo),
                    new OracleParameter(":KilnCarPosition", productionData.KilnCarPosition),
                    new OracleParameter(":isrefire", productionData.IsReFire),
                    new OracleParameter(":barcode", productionData.Barcode)
              };

            operCount = oracleTrConn.ExecuteNonQuery(strUpdateRepairkiln, parameters);
            // Zero updated rows, meaning the barcode is not in the table, gives the save-failure
            // message; otherwise null.
            if (operCount == 0)
            {
                return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
            }
            return null;
        }
        #endregion

        #region 【AddIntoKilnCar】窑车内转窑收坯增加            
        /// <summary>
        /// 【AddIntoKilnCar】窑车内转窑收坯增加
        /// </summary>
        /// <param name="oracleTrConn">数据事物</param>
        /// <param name="procedure">工序信息</param>
        /// <param name="barcodeTable">条码ds</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <param name="goodsID">移除货位</param>
        /// <param name="goodsCode"></param>
        /// <param name="goodsName"></param>
        /// <returns>成功返回字符串empty，失败返回错误信息</returns>
        private static string AddIntoKilnCar(IDBTransaction oracleTrConn,
            ProcedureEntity procedure, DataTable barcodeTable,
            SUserInfo sUserInfo, out int goodsID, out string goodsCode, out string goodsName)
        {
            try
            {

                // Goods code and name stay empty and goodsID stays 0 on success, because this path
                // takes goods values from each input row instead of CheckBarcode.
                goodsID = 0;
                goodsCode = string.Empty;
                goodsName = string.Empty;
                string barcode = string.Empty;
                DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);
                string info = string.Empty;
                int userID = 0;
                string userCode = string.Empty;
                string userName = string.Empty;
                string centralizedBatchNo = System.Guid.NewGuid().ToString();
                // The generated value is replaced for each car by the car's stored batch number
                // before use.
                string kilnCarBatchNo = System.Guid.NewGuid().ToString();
                string checkInfo = string.Empty;

                DataView viewKilnCarCode = barcodeTable.DefaultView;
                DataTable tableKilnCarCode = viewKilnCarCode.ToTable(true, "kilnCarCode");
                for (int i = 0; i < tableKilnCarCode.Rows.Count; i++)
                {
                    //获得单个窑车条码的所有相关数据
                    DataRow[] rows = barcodeTable.Select("kilnCarCode='" + tableKilnCarCode.Rows[i]["kilnCarCode"].ToString() + "'");
                    string kilnCarCode = rows[0]["kilnCarCode"].ToString();

                    // Only the returned error is acted on here; unlike loading, this path always
                    // updates an existing status row and never creates one.
                    info = CheckKilnCarrStatus(oracleTrConn, procedure.ProcedureID, kilnCarCode, procedure.ModelType, sUserInfo, out checkInfo);
                    if (!string.IsNullOrEmpty(info))
                    {
                        return info;
                    }

                    int kilnID = Convert.ToInt32(rows[0]["kilnID"].ToString());
                    int kilnCarID = Convert.ToInt32(rows[0]["KilnCarID"].ToString());
                    // Remarks are read from the first row of the car's group and passed only to
                    // the car record; the production rows here get empty remarks.
                    string remarks = rows[0]["Remarks"].ToString();

                    //根据窑车ID获得其所在的工序
                    info = GetKilnCarProcedureIDByKilnCarID(oracleTrConn, kilnCarID, Convert.ToInt32(procedure.ProcedureID));
                    // The car's current procedure must list the requested procedure as a flow
                    // target; otherwise the whole call stops with that message.
                    if (!string.IsNullOrEmpty(info))
                    {
                        return info;
                    }

                    // Pieces entering the kiln keep the car's stored batch number, so their rows
                    // join the batch already recorded for the car.
                    kilnCarBatchNo = GetKilnCarBatchNoByKilnCarID(oracleTrConn, kilnCarID);
                    //修改车辆状态信息
                    info = UpdatekilnCarStatus(oracleTrConn, kilnCarID, ProcedureModelType.AdobeKilnCarEnter, sUserInfo, procedure, kilnCarBatchNo);
                    if (!string.IsNullOrEmpty(info))
                    {
                        return info;
                    }


                    DataView viewNew = barcodeTable.DefaultView;
                    // As in loading, the shared DefaultView is filtered to this car and copied, so
                    // each car's pieces are handled in one inner loop.
                    viewNew.RowFilter = "kilnCarCode='" + tableKilnCarCode.Rows[i]["kilnCarCode"].ToString() + "'";
                    DataTable tableView = viewNew.ToTable();

                    // Keeps the shift value of the last piece, passed with the last row's user to
                    // the car record.
                    int? ClassesSettingID = null;

                    foreach (DataRow row in tableView.Rows)
                    {
                        string itemBarcode = row["Barcode"].ToString();
                        userID = Convert.ToInt32(row["UserID"]);
                        userCode = row["UserCode"].ToString();
                        userName = row["UserName"].ToString();

                        //获取制品ID
                        string sqlProdataID = "select SEQ_PM_ProductionData_ID.nextval from dual";
                        // One sequence value per piece links the producer, production-data and
                        // in-production rows.
                        string prodataID = oracleTrConn.GetSqlResultToStr(sqlProdataID);
                        int productionDataID = 0; ;
                        if (!string.IsNullOrEmpty(prodataID))
                        {
                            productionDataID = Int32.Parse(prodataID);
                        }
                        else
                        {
                            // An empty sequence result ends the call; earlier pieces' rows stay in
                            // the transaction.
                            return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                        }

                        int? ClassesSettingIDTemp = null;
                        //添加上手
                        info = AddProducer(oracleTrConn, accountDate, productionDataID, userID
                            , userCode, sUserInfo, ref ClassesSettingIDTemp);
                        // AddProducer above returns the shift value by reference; a failure stops
                        // the call before any production row is written for this piece.
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }
                        ClassesSettingID = ClassesSettingIDTemp;

                        //添加工序制费数据
                        ProductionDataEntity productionData = new ProductionDataEntity()
                        {
                            ClassesSettingID = ClassesSettingIDTemp,
                            ProductionDataID = Convert.ToInt32(prodataID),
                            Barcode = itemBarcode,
                            CentralizedBatchNo = centralizedBatchNo,
                            ProductionLineID = procedure.ProductionLineID,
                            ProductionLineCode = procedure.ProductionlineCode,
                            ProductionLineName = procedure.ProductionlineName,
                            CompleteProcedureID = procedure.ProcedureID,
                            ProcedureCode = procedure.ProcedureCode,
                            ProcedureName = procedure.ProcedureName,
                            ProcedureModel = procedure.ProcedureModel,
                            ModelType = procedure.ModelType,
                            NodeType = procedure.NodeType,
                            DefectFlag = 0,
                            ReworkProcedureID = null,
                            IsPublicBody = IsPubilcByBarCode(oracleTrConn, itemBarcode),
                            IsReFire = 0,
                            PieceType = procedure.PieceType,
                            OrganizationID = procedure.OrganizationID,
                            GoodsID = Convert.ToInt32(row["GoodsID"]),
                            GoodsCode = row["GoodsCode"].ToString(),
                            GoodsName = row["GoodsName"].ToString(),
                            UserID = userID,
                            UserCode = row["UserCode"].ToString(),
                            UserName = row["UserName"].ToString(),
                            KilnID = Convert.ToInt32(row["KilnID"].ToString()),
                            KilnCode = row["KilnCode"].ToString(),
                            KilnName = row["KilnName"].ToString(),
                            KilnCarID = Convert.ToInt32(row["KilnCarID"].ToString()),
                            KilnCarCode = row["KilnCarCode"].ToString(),
                            KilnCarName = row["KilnCarName"].ToString(),
                            KilnCarBatchNo = kilnCarBatchNo,
                            KilnCarPosition = Convert.ToInt32(row["KilnCarPosition"].ToString()),
                            Remarks = ""
                        };

                        // The entity above fixes DefectFlag and IsReFire at 0 and Remarks at
                        // empty, and takes the goods from the row; no barcode check runs on this
                        // path before the insert.
                        string resultProductionDataID = "0";
                        info = AddProductionData(oracleTrConn, accountDate, productionData, sUserInfo,out resultProductionDataID, false);
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }

                        //主要供扫描ChekOut方法使用
                        InProductionEntity inProduction = new InProductionEntity()
                        {
                            BarCode = itemBarcode,
                            FlowProcedureID = procedure.ProcedureID,
                            ProcedureID = procedure.ProcedureID,
                            ProductionDataID = productionDataID,
                            ProcedureModel = procedure.ProcedureModel,
                            ModelType = procedure.ModelType,
                            UserID = userID,
                            DefectFlag = 0,
                            KilnID = Convert.ToInt32(row["KilnID"].ToString()),
                            KilnCode = row["KilnCode"].ToString(),
                            KilnName = row["KilnName"].ToString(),
                            KilnCarID = Convert.ToInt32(row["KilnCarID"].ToString()),
                            KilnCarCode = row["KilnCarCode"].ToString(),
                            KilnCarName = row["KilnCarName"].ToString(),
                            KilnCarBatchNo = kilnCarBatchNo,
                            KilnCarPosition = Convert.ToInt32(row["KilnCarPosition"].ToString()),
                        };
                        // The in-production row gets DefectFlag 0 and the car's batch number, the
                        // same as the production row written just before.
                        info = UpdateInProduction(oracleTrConn, inProduction, sUserInfo);
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }
                    }

                    // Unlike loading, a car record is written for each car on every call, using
                    // the first row's remarks and the last row's user and shift.
                    info = AddKilnCarData(oracleTrConn, accountDate, kilnCarID
                        , kilnCarBatchNo, userID, userCode, userName, remarks, sUserInfo, ClassesSettingID);
                    if (!string.IsNullOrEmpty(info))
                    {
                        return info;
                    }
                }
                // An empty barcode table returns string.Empty with goodsID 0 and empty goods code
                // and name.
                return info;
            }
            catch (Exception ex)
            {
                // Exceptions go up to the caller unchanged in type.
                throw ex;
            }
        }
        #endregion
        #region 【GetKilnCarProcedureIDByKilnCarID】获取窑车所在的工序
        /// <summary>
        /// 【GetKilnCarProcedureIDByKilnCarID】获取窑车所在的工序
        /// </summary>
        /// <param name="oracleTrConn">数据事物</param>
        /// <param name="KilnCarID">窑车ID</param>
        /// <param name="ProcedureID">工序ID</param>
        /// <returns>返回string</returns>
        private static string GetKilnCarProcedureIDByKilnCarID(IDBTransaction oracleTrConn, int KilnCarID, int ProcedureID)
        {
            // Reads the procedure stored in the car's status row; if several rows exist, only the
            // first returned row is used.
            string sql = "select ProcedureID from TP_PM_KilnCarStatus where KilnCarID=:KilnCarID";

            OracleParameter[] para = new OracleParameter[]{        
                    new OracleParameter(":KilnCarID", KilnCarID)
                    };
            int currentProcedureID = 0;
            DataSet ds;
            ds = oracleTrConn.GetSqlResultToDs(sql, para);
            // Without a status row currentProcedureID stays 0, and the flow query then runs for
            // procedure 0.
            if ((ds != null) && (ds.Tables[0].Rows.Count > 0))
            {
                currentProcedureID = Convert.ToInt32(ds.Tables[0].Rows[0][0]);
            }

            // Lists the procedures reachable from the current one by flows with FlowFlag 2; the
            // inner joins drop targets with no procedure or production line row.
            sql = @"select pro.ProcedureID
                                           from TP_PC_ProcedureFlow flow
                                             inner join TP_PC_Procedure pro
                                                        on flow.arriveprocedureid = pro.procedureid
                                             inner join TP_PC_ProductionLine line
                                                       on pro.ProductionLineID = line.ProductionLineID
                                           where flow.ProcedureID = :currentProcedureID
                                           and flow.FlowFlag = 2";

            para = new OracleParameter[]{       
                       new OracleParameter(":currentProcedureID", currentProcedureID)
                    };
            DataSet dsArriveProcedures = oracleTrConn.GetSqlResultToDs(sql, para);
            int isArrive = 0;
            if ((dsArriveProcedures != null) && (dsArriveProcedures.Tables[0].Rows.Count > 0))
            {
                // The match is done in memory on the result. For example, with flows 10 to 12 and
                // 10 to 13 of flag 2, a car at 10 passes for procedure 12 and fails for 11.
                if (dsArriveProcedures.Tables[0].Select("ProcedureID=" + ProcedureID).Length > 0)
                {
                    isArrive = 1;
                }
            }
            if (isArrive == 0)
            {
                // The message string has no placeholders, so the fixed text is returned whatever
                // the arguments are.
                return string.Format("当前工序不允许进行操作", "条码", "保存");
            }
            // Null tells the caller the requested procedure is an allowed next step for this car.
            return null;
        }

        #endregion

        #region 【AddOutKilnCar】窑车出窑收坯逻辑增加
        /// <summary>
        /// 【AddOutKilnCar】窑车出窑收坯逻辑增加
        /// </summary>
        /// <param name="oracleTrConn">数据事物</param>
        /// <param name="procedure">工序信息</param>
        /// <param name="barcodeTable">条码ds</param>
        /// <param name="sUserInfo">用户信息</param>
        /// <param name="goodsID">移除货位</param>
        /// <param name="goodsCode"></param>
        /// <param name="goodsName"></param>
        /// <returns>成功返回字符串empty，失败返回错误信息</returns>
        private static string AddOutKilnCar(IDBTransaction oracleTrConn,
            ProcedureEntity procedure, DataTable barcodeTable,
           SUserInfo sUserInfo, out int goodsID, out string goodsCode, out string goodsName)
        {
            try
            {
                // Goods code and name stay empty and goodsID 0 on success, since goods values are
                // read from each input row.
                goodsID = 0;
                goodsCode = string.Empty;
                goodsName = string.Empty;
                string barcode = string.Empty;
                DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);
                string info = string.Empty;
                int userID = 0;
                string userCode = string.Empty;
                string userName = string.Empty;
                string centralizedBatchNo = System.Guid.NewGuid().ToString();
                // Replaced for each car by the batch number stored for that car before any row is
                // written.
                string kilnCarBatchNo = System.Guid.NewGuid().ToString();
                string checkInfo = string.Empty;

                DataView viewKilnCarCode = barcodeTable.DefaultView;
                DataTable tableKilnCarCode = viewKilnCarCode.ToTable(true, "kilnCarCode");
                for (int i = 0; i < tableKilnCarCode.Rows.Count; i++)
                {
                    //获得单个窑车条码的所有相关数据
                    DataRow[] rows = barcodeTable.Select("kilnCarCode='" + tableKilnCarCode.Rows[i]["kilnCarCode"].ToString() + "'");
                    string kilnCarCode = rows[0]["kilnCarCode"].ToString();
                    // Remarks are read before the status check; they go to the car record, while
                    // each production row takes its own row's remarks.
                    string remarks = rows[0]["Remarks"].ToString();
                    // Only the returned error stops the call here; the status row is then updated
                    // for the exit step and never created.
                    info = CheckKilnCarrStatus(oracleTrConn, procedure.ProcedureID, kilnCarCode, procedure.ModelType, sUserInfo, out checkInfo);
                    if (!string.IsNullOrEmpty(info))
                    {
                        return info;
                    }
                    int kilnID = Convert.ToInt32(rows[0]["kilnID"].ToString());
                    int kilnCarID = Convert.ToInt32(rows[0]["KilnCarID"].ToString());

                    //根据窑车ID获得其所在的工序
                    info = GetKilnCarProcedureIDByKilnCarID(oracleTrConn, kilnCarID, Convert.ToInt32(procedure.ProcedureID));
                    // The exit procedure must be a FlowFlag 2 target of the car's current
                    // procedure, checked the same way as for entering the kiln.
                    if (!string.IsNullOrEmpty(info))
                    {
                        return info;
                    }

                    // The stored batch number ties the exit rows to the batch the car already
                    // carries.
                    kilnCarBatchNo = GetKilnCarBatchNoByKilnCarID(oracleTrConn, kilnCarID);
                    //修改车辆状态信息
                    info = UpdatekilnCarStatus(oracleTrConn, kilnCarID, ProcedureModelType.AdobeKilnCarExit, sUserInfo, procedure, kilnCarBatchNo);
                    if (!string.IsNullOrEmpty(info))
                    {
                        return info;
                    }


                    DataView viewNew = barcodeTable.DefaultView;
                    // The shared DefaultView is filtered to this car and copied before the piece
                    // loop.
                    viewNew.RowFilter = "kilnCarCode='" + tableKilnCarCode.Rows[i]["kilnCarCode"].ToString() + "'";
                    DataTable tableView = viewNew.ToTable();

                    // Keeps the last piece's shift value, passed with the last row's user to the
                    // car record.
                    int? ClassesSettingID = null;

                    foreach (DataRow row in tableView.Rows)
                    {
                        string itemBarcode = row["Barcode"].ToString();
                        userID = Convert.ToInt32(row["UserID"]);
                        userCode = row["UserCode"].ToString();
                        userName = row["UserName"].ToString();

                        //获取制品ID
                        string sqlProdataID = "select SEQ_PM_ProductionData_ID.nextval from dual";
                        // Each piece gets its own sequence value, shared by its producer,
                        // production-data and in-production rows.
                        string prodataID = oracleTrConn.GetSqlResultToStr(sqlProdataID);
                        int productionDataID = 0; ;
                        if (!string.IsNullOrEmpty(prodataID))
                        {
                            productionDataID = Int32.Parse(prodataID);
                        }
                        else
                        {
                            // An empty sequence result stops the call with the save-failure
                            // message.
                            return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                        }

                        int? ClassesSettingIDTemp = null;
                        //添加上手
                        info = AddProducer(oracleTrConn, accountDate, productionDataID, userID
                            , userCode, sUserInfo, ref ClassesSettingIDTemp);
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }
                        // The shift value AddProducer returned by reference is kept for the car
                        // record written after the loop.
                        ClassesSettingID = ClassesSettingIDTemp;

                        //添加工序制费数据
                        ProductionDataEntity productionData = new ProductionDataEntity()
                        {
                            ClassesSettingID = ClassesSettingIDTemp,
                            ProductionDataID = Convert.ToInt32(prodataID),
                            Barcode = itemBarcode,
                            CentralizedBatchNo = centralizedBatchNo,
                            ProductionLineID = procedure.ProductionLineID,
                            ProductionLineCode = procedure.ProductionlineCode,
                            ProductionLineName = procedure.ProductionlineName,
                            CompleteProcedureID = procedure.ProcedureID,
                            ProcedureCode = procedure.ProcedureCode,
                            ProcedureName = procedure.ProcedureName,
                            ProcedureModel = procedure.ProcedureModel,
                            ModelType = procedure.ModelType,
                            NodeType = procedure.NodeType,
                            DefectFlag = 0,
                            ReworkProcedureID = null,                            
                            IsPublicBody = IsPubilcByBarCode(oracleTrConn, itemBarcode),
                            IsReFire = 0,
                            PieceType = procedure.PieceType,
                            OrganizationID = procedure.OrganizationID,
                            GoodsID = Convert.ToInt32(row["GoodsID"]),
                            GoodsCode = row["GoodsCode"].ToString(),
                            GoodsName = row["GoodsName"].ToString(),
                            UserID = userID,
                            UserCode = row["UserCode"].ToString(),
                            UserName = row["UserName"].ToString(),
                            KilnID = Convert.ToInt32(row["KilnID"].ToString()),
                            KilnCode = row["KilnCode"].ToString(),
                            KilnName = row["KilnName"].ToString(),
                            KilnCarID = Convert.ToInt32(row["KilnCarID"].ToString()),
                            KilnCarCode = row["KilnCarCode"].ToString(),
                            KilnCarName = row["KilnCarName"].ToString(),
                            KilnCarBatchNo = kilnCarBatchNo,
                            KilnCarPosition = Convert.ToInt32(row["KilnCarPosition"].ToString()),
                            Remarks = row["Remarks"].ToString()
                        };

                        // The entity above fixes DefectFlag and IsReFire at 0, and takes goods and
                        // remarks from the piece's own row.
                        string resultProductionDataID = "0";
                        info = AddProductionData(oracleTrConn, accountDate, productionData, sUserInfo, out resultProductionDataID, false);
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }

                        //主要供扫描ChekOut方法使用
                        InProductionEntity inProduction = new InProductionEntity()
                        {
                            BarCode = itemBarcode,
                            FlowProcedureID = procedure.ProcedureID,
                            ProcedureID = procedure.ProcedureID,
                            ProductionDataID = productionDataID,
                            ProcedureModel = procedure.ProcedureModel,
                            ModelType = procedure.ModelType,
                            UserID = userID,
                            DefectFlag = 0,
                            KilnID = Convert.ToInt32(row["KilnID"].ToString()),
                            KilnCode = row["KilnCode"].ToString(),
                            KilnName = row["KilnName"].ToString(),
                            KilnCarID = Convert.ToInt32(row["KilnCarID"].ToString()),
                            KilnCarCode = row["KilnCarCode"].ToString(),
                            KilnCarName = row["KilnCarName"].ToString(),
                            KilnCarBatchNo = kilnCarBatchNo,
                            KilnCarPosition = Convert.ToInt32(row["KilnCarPosition"].ToString()),
                        };
                        // The in-production row reuses the sequence ID and batch number of the
                        // production row just written.
                        info = UpdateInProduction(oracleTrConn, inProduction, sUserInfo);
                        if (!string.IsNullOrEmpty(info))
                        {
                            return info;
                        }
                    }

                    // A car record is written for each car on every exit call, with the first
                    // row's remarks and the last row's user and shift.
                    info = AddKilnCarData(oracleTrConn, accountDate, kilnCarID
                        , kilnCarBatchNo, userID, userCode, userName, remarks, sUserInfo, ClassesSettingID);
                    if (!string.IsNullOrEmpty(info))
                    {
                        return info;
                    }
                }
                // Null or empty means every car and piece was recorded; an empty table gives
                // string.Empty.
                return info;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
