using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Oracle.DataAccess.Client;
using System;
using System.Data;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {

        /// <summary>
        /// 产品回收
        /// </summary>
        /// <param name="oracleTrConn">事物连接对象</param>
        /// <param name="barcodeTable">条码</param>
        private static string AddRecydingFlagWorkPiece(IDBTransaction oracleTrConn,
            ProcedureEntity procedure,
            DataTable barcodeTable,
            SUserInfo sUserInfo,
            out int goodsID,
            out string goodsCode,
            out string goodsName,
            out string groutingUserCode,
            out string logoCode,
            out string logoName,
            out string groutingdate)
        {
            // Returns an empty string when every barcode is processed, or else the first refusal
            // or failure message. The goods outputs describe the last barcode handled. The logo
            // and grouting date outputs hold the values of the last barcode whose grouting row was
            // found in the non-check branch, and they are empty in the check branch. With an empty
            // barcode table the loop never runs, and the method returns an empty string with
            // goodsID 0, null goods code and name, and empty logo and date outputs.
            try
            {
                // Sums affected rows over the whole batch rather than per barcode. Once an earlier
                // barcode has affected any row, the zero test further down no longer trips for
                // later barcodes.
                int rowEffect = 0;

                // These out parameters are set up front because C# requires them to be assigned on
                // every return path. The logo and date outputs are instead assigned just before
                // each return.
                goodsID = 0;
                goodsCode = null;
                goodsName = null;
                groutingUserCode = string.Empty;

                //当前财务周期
                DateTime accDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);

                // Holds the latest message from a check or helper call and is also the final
                // return value, so it is empty whenever the loop runs to completion.
                string result = string.Empty;

                //批次号
                string centralizedBatchNo = Guid.NewGuid().ToString();

                // Carry the logo name, logo code and grouting date found for a barcode across
                // iterations. They are copied into the out parameters only after the loop, so a
                // later barcode without a grouting row does not blank values found earlier.
                string logoName1 = "";
                string logoCode1 = "";
                string groutingdate1 = "";

                //验证可回收
                foreach (DataRow barcodeRow in barcodeTable.Rows)
                {
                    // ToString turns a DBNull cell into an empty string, so a missing barcode
                    // trips the check below, which throws an exception instead of returning a
                    // message like the other failures do.
                    string barcode = barcodeRow["Barcode"].ToString();

                    if (string.IsNullOrEmpty(barcode))
                    {
                        throw new Exception("传入的条码号为空");
                    }                                     
                    // The operator ID and code come from each barcode row, not from the logged-in
                    // user, and Convert.ToInt32 throws if UserID is DBNull. userID becomes the
                    // production data user and the UpdateUserID of the InProduction copy. The
                    // scrap and grouting updates use sUserInfo instead.
                    int userID = Convert.ToInt32(barcodeRow["UserID"]);
                    string userCode = barcodeRow["UserCode"].ToString();

                    // Collect type 1 validates recyclability before any write. Every other collect
                    // type skips all checks and only looks up the goods, grouting user, logo and
                    // grouting date.
                    if (procedure.CollectType == 1)
                    {
                        // When the checks pass, this call also fills goodsID, goodsCode, goodsName
                        // and groutingUserCode for the barcode. On refusal the method returns at
                        // once with whatever the checker had set in those outputs.
                        result = CheckRecyclingFlagBarcode(oracleTrConn, procedure.ProcedureID, barcode, out goodsID, out goodsCode, out goodsName, out groutingUserCode, sUserInfo);
                        //报错停止作业
                        if (!string.IsNullOrEmpty(result))
                        {
                            // Each early return blanks the logo and date outputs, which discards
                            // any values gathered for earlier barcodes in the same batch.
                            logoName = "";
                            logoCode = "";
                            groutingdate = "";
                            return result;
                        }
                    }
                    else
                    {
                        // The left join keeps a grouting row even when it has no logo; the logo
                        // fields then read as empty strings. No ValueFlag filter is applied, and
                        // only the first returned row is used.
                        string sql = @"select tp_pm_groutingdailydetail.goodsid,
                                                      tp_pm_groutingdailydetail.goodscode,
                                                      tp_pm_groutingdailydetail.goodsname,
                                                      tp_pm_groutingdailydetail.usercode as groutingUserCode,
                                                      tp_pm_groutingdailydetail.groutingdate,
                                                        tp_mst_logo.logoid,
                                                        tp_mst_logo.logocode,
                                                        tp_mst_logo.logoname
                                                      from tp_pm_groutingdailydetail 
                                                      left join tp_mst_logo
                                                      on tp_pm_groutingdailydetail.logoid=tp_mst_logo.logoid
                                                        where tp_pm_groutingdailydetail.barcode=:barcode
                             ";
                        OracleParameter[] prams = { new OracleParameter(":barcode", barcode) };
                        DataSet ds = oracleTrConn.GetSqlResultToDs(sql, prams);
                        // When no grouting row exists, the goods outputs keep their values from
                        // the previous barcode, or the initial 0 and nulls for the first barcode,
                        // and processing continues with those values.
                        if (ds != null && ds.Tables[0].Rows.Count > 0)
                        {
                            goodsID = Convert.ToInt32(ds.Tables[0].Rows[0]["goodsid"]);
                            goodsCode = ds.Tables[0].Rows[0]["goodscode"].ToString();
                            goodsName = ds.Tables[0].Rows[0]["goodsName"].ToString();
                            groutingUserCode = ds.Tables[0].Rows[0]["groutingUserCode"].ToString();
                            logoName = ds.Tables[0].Rows[0]["logoName"].ToString();//logo打印
                            logoCode = ds.Tables[0].Rows[0]["logoCode"].ToString();//logo打印
                            groutingdate = ds.Tables[0].Rows[0]["groutingdate"].ToString();//成型日期打印

                            // Copied aside so that they survive to the assignment after the loop.
                            logoName1 = logoName;
                            logoCode1 = logoCode;
                            groutingdate1 = groutingdate;
                        }
                    }
                    #region 汇总数据
                    //更新生产资料,条码多个时循环更新
                        string sql_Update_ScrapProduct = @"update TP_PM_ScrapProduct set RecyclingFlag=1,
                                                        UpdateUserID=:UpdateUserID,RecyclingUserID=:RecyclingUserID,RecyclingUserCode=:RecyclingUserCode,
                                                        RecyclingTime=sysdate
                                                    where BarCode=:barcode 
                                                      and CreateTime=(select max(CreateTime) from TP_PM_ScrapProduct where BarCode=:barcode and ValueFlag=1)
                                                      and ValueFlag=1 ";
                        // The update targets only the newest valid scrap record for the barcode,
                        // meaning the highest CreateTime among ValueFlag 1 rows; if two valid rows
                        // share that time, both are flagged. The recycler is the logged-in user
                        // from sUserInfo, and RecyclingTime takes the database clock.
                        OracleParameter[] param_Update_ScrapProduct = { 
                                                                           new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                                                                           new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                                                           new OracleParameter(":RecyclingUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input),
                                                                          new OracleParameter(":RecyclingUserCode", OracleDbType.Varchar2, sUserInfo.UserCode, ParameterDirection.Input)
                                                                       };

                        // The affected-row count is not used here. The same statement and
                        // parameter array run again further down, and that count is added to
                        // rowEffect.
                        oracleTrConn.ExecuteNonQuery(sql_Update_ScrapProduct, param_Update_ScrapProduct);
                    
                    //单件成型数据
                        string sql_update_GroutingDailyDetail = @"update TP_PM_GROUTINGDAILYDETAIL set RecyclingFlag=1,
                                                        UpdateUserID=:UpdateUserID
                                                    where BarCode=:barcode ";

                        // Flags every grouting detail row for the barcode, with no ValueFlag
                        // filter, and stamps the logged-in user as updater.
                        OracleParameter[] param_update_GroutingDailyDetail = { 
                                                                           new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                                                                           new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input)
                                                                       };

                        oracleTrConn.ExecuteNonQuery(sql_update_GroutingDailyDetail, param_update_GroutingDailyDetail);

                        //添加通知到生产数据表

                        string seqStr = @"select SEQ_PM_ProductionData_ID.nextval from dual";
                        // The sequence value becomes the ID of both the production data entity and
                        // the new TP_PM_InProduction row, which ties the two together. An empty
                        // result returns the common save failure message and leaves the updates
                        // already made on the transaction for the caller to resolve.
                        string seqID = oracleTrConn.GetSqlResultToStr(seqStr, null);
                        int productionDataID = 0;
                        if (!string.IsNullOrEmpty(seqID))
                        {
                            // int.Parse throws if the sequence value is beyond the int range,
                            // which surfaces as an exception rather than a returned message.
                            productionDataID = int.Parse(seqID);
                        }
                        else
                        {
                            logoName = "";
                            logoCode = "";
                            groutingdate = "";
                            return string.Format(Messages.MSG_CMN_W001, "条码", "保存");
                        }

                        // Passed by ref so AddProducer can fill it; whatever it holds afterwards
                        // goes into the entity's ClassesSettingID.
                        int? classesSettingID = null;
                        //获取班别设定ID
                        result = AddProducer(oracleTrConn, accDate,
                            productionDataID,
                            userID,
                            userCode,
                            sUserInfo,
                            ref classesSettingID);
                        //报错停止作业
                        if (!string.IsNullOrEmpty(result))
                        {
                            logoName = "";
                            logoCode = "";
                            groutingdate = "";
                            return result;
                        }
                        // The entity is built from the procedure being worked, the goods values
                        // resolved above and the operator columns of the barcode row. DefectFlag
                        // is 0, and IsReFire stays 0 unless the lookup further down finds a
                        // positive value.
                        ProductionDataEntity productionData = new ProductionDataEntity();

                        productionData.ClassesSettingID = classesSettingID;
                        productionData.ProductionDataID = Convert.ToInt32(seqID);
                        productionData.Barcode = barcode;
                        productionData.CentralizedBatchNo = centralizedBatchNo;
                        productionData.ProductionLineID = procedure.ProductionLineID;
                        productionData.ProductionLineCode = procedure.ProductionlineCode;
                        productionData.ProductionLineName = procedure.ProductionlineName;
                        productionData.CompleteProcedureID = procedure.ProcedureID;
                        productionData.ProcedureCode = procedure.ProcedureCode;
                        productionData.ProcedureName = procedure.ProcedureName;
                        productionData.ProcedureModel = procedure.ProcedureModel;
                        productionData.ModelType = procedure.ModelType;
                        productionData.NodeType = procedure.NodeType;
                        productionData.DefectFlag = 0;
                        productionData.ReworkProcedureID = null;
                        productionData.IsPublicBody = IsPubilcByBarCode(oracleTrConn, barcode);
                        productionData.IsReFire = 0;
                        productionData.OrganizationID = procedure.OrganizationID;
                        productionData.GoodsID = goodsID;
                        productionData.GoodsCode = goodsCode;
                        productionData.GoodsName = goodsName;
                        productionData.UserID = userID;
                        // UserName and LogoID are read straight from the barcode row, so the table
                        // must carry those columns or the DataRow indexer throws.
                        productionData.UserCode = barcodeRow["UserCode"].ToString();
                        productionData.UserName = barcodeRow["UserName"].ToString();
                        productionData.PieceType = procedure.PieceType;
                        // The logo from the barcode row is applied only when its cell is
                        // non-empty; a logo found by the lookup below overrides it.
                        if (barcodeRow["LogoID"].ToString() != "")
                        {
                            productionData.LogoID = Convert.ToInt32(barcodeRow["LogoID"]);
                        }
                        //查询是否复烧产品
                        string sql_select_IsReFireFlag = @"select 
                            isrefire,
                            logoid,GoodsLevelID,GoodsLevelTypeID
                             from tp_pm_inproduction where barcode=:barcode
                             union
                             select 
                            isrefire,
                            logoid,GoodsLevelID,GoodsLevelTypeID
                             from TP_PM_InProductionTrash where barcode=:barcode
                             union
                              select 
                            isrefire,
                            logoid,GoodsLevelID,GoodsLevelTypeID
                             from TP_PM_FinishedProduct where barcode=:barcode ";
                        // The union spans the in-production, in-production trash and finished
                        // product tables. Union drops duplicate rows, and with no ORDER BY the
                        // first row taken is whichever Oracle returns first, so a barcode present
                        // in several tables with differing values gets one of them.
                        OracleParameter[] param_select_IsReFireFlag = { new OracleParameter(":barcode", barcode) };
                        DataSet ds_selectIsReFireFlag = oracleTrConn.GetSqlResultToDs(sql_select_IsReFireFlag, param_select_IsReFireFlag);
                        if (ds_selectIsReFireFlag != null && ds_selectIsReFireFlag.Tables[0].Rows.Count > 0)
                        {
                            // IsReFire is copied only when positive, so 0 or a negative value
                            // keeps the default 0. Convert.ToInt32 throws here if the column is
                            // DBNull.
                            if (Convert.ToInt32(ds_selectIsReFireFlag.Tables[0].Rows[0]["IsReFire"]) > 0)
                            {
                                productionData.IsReFire = Convert.ToInt32(ds_selectIsReFireFlag.Tables[0].Rows[0]["IsReFire"]);

                            }                            

                            if (ds_selectIsReFireFlag.Tables[0].Rows[0]["logoid"].ToString() != "")
                            {
                                // A non-empty logoid stored with the product replaces the logo
                                // passed in on the barcode row.
                                productionData.LogoID = Convert.ToInt32(ds_selectIsReFireFlag.Tables[0].Rows[0]["LogoID"]);

                            }
                            if (ds_selectIsReFireFlag.Tables[0].Rows[0]["GoodsLevelTypeID"].ToString() != string.Empty)
                            {
                                // Level type and level are copied together, keyed on the type
                                // column being non-empty; a DBNull GoodsLevelID beside a filled
                                // type still throws.
                                productionData.GoodsLevelTypeID = Convert.ToInt32(ds_selectIsReFireFlag.Tables[0].Rows[0]["GoodsLevelTypeID"]);//等级信息
                                productionData.GoodsLevelID = Convert.ToInt32(ds_selectIsReFireFlag.Tables[0].Rows[0]["GoodsLevelID"]);
                            }
                        }
                        // The special repair flag is reset to 0 for every recycled piece before
                        // the entity is saved.
                        productionData.SpecialRepairflag = 0;
                        string SemiCheck = "0";
                        //添加干燥生产资料数据
                        result = AddDryRepairProductionData(oracleTrConn,
                            accDate,
                            productionData,
                            sUserInfo,
                            out SemiCheck);

                        //报错停止作业
                        if (!string.IsNullOrEmpty(result))
                        {
                            logoName = "";
                            logoCode = "";
                            groutingdate = "";
                            return result;
                        }

                        // Copies the barcode's row from TP_PM_InProductionTrash back into
                        // TP_PM_InProduction, keeping most columns. It overrides procedure model
                        // and type, clears ReworkProcedureID, sets DefectFlag to 1, points both
                        // FlowProcedureID and ProcedureID at the current procedure, stamps
                        // ProcedureTime with sysdate and links the new ProductionDataID. If no
                        // trash row exists, nothing is inserted.
                        string sql_INSERT_InProduction = @"insert into TP_PM_InProduction(BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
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
                                                    ,FlowProcedureTime,ProcedureID,ProcedureTime,ProductionDataID,logoid, ISREWORKFLAG, SEMICHECKID) 
                                           select BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
                                                :PROCEDUREMODEL, :MODELTYPE, null, 
                                                ISPUBLICBODY, GOODSID, GOODSCODE, GOODSNAME, 
                                                USERID, GROUTINGDAILYID, GROUTINGDAILYDETAILID, GROUTINGDATE, 
                                                GROUTINGLINEID, GROUTINGLINECODE, GROUTINGLINENAME, GMOULDTYPEID, 
                                                CANMANYTIMES, GROUTINGLINEDETAILID, GROUTINGMOULDCODE, MOULDCODE, 
                                                REMARKS, ACCOUNTID, VALUEFLAG, CREATETIME, 
                                                CREATEUSERID, UPDATETIME,  :UpdateUserID,
                                                ISREFIRE, GOODSLEVELID, GOODSLEVELTYPEID, 1, 
                                                 GROUTINGUSERID, GROUTINGUSERCODE, GROUTINGNUM, 
                                                KILNID, KILNCODE, KILNNAME, KILNCARID, 
                                                KILNCARCODE, KILNCARNAME, KILNCARBATCHNO, KILNCARPOSITION,SpecialRepairFlag,:ProcedureID ,--FlowProcedureID
                                                FlowProcedureTime,:ProcedureID,sysdate,:ProductionDataID,logoid, ISREWORKFLAG, SEMICHECKID
                                                from TP_PM_InProductionTrash where barcode=:barcode ";
                        // UpdateUserID here is the barcode row's operator, unlike the scrap and
                        // grouting updates, which record the logged-in user.
                        OracleParameter[] param_INSERT_InProduction = {
                                                                       new OracleParameter(":UpdateUserID", OracleDbType.Int32, userID, ParameterDirection.Input),
                                                                       new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                                                                      new OracleParameter(":ProcedureID", OracleDbType.Int32, procedure.ProcedureID, ParameterDirection.Input),
                                                                       new OracleParameter(":PROCEDUREMODEL", OracleDbType.Varchar2, procedure.ProcedureModel, ParameterDirection.Input),
                                                                        new OracleParameter(":MODELTYPE", OracleDbType.Int32, procedure.ModelType, ParameterDirection.Input),
                                                                        new OracleParameter(":ProductionDataID", OracleDbType.Int32, productionDataID, ParameterDirection.Input)
                                                                       };

                        // Deleting the trash row after the copy completes the move of the piece
                        // back into production.
                        string sql_DELETE_InProductionTrash = @"delete from TP_PM_InProductionTrash where barcode=:barcode ";
                        OracleParameter[] param_DELETE_InProductionTrash = {
                                                                                new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                                                                            };

                        // Order matters: the insert must read TP_PM_InProductionTrash before the
                        // delete removes that row, otherwise nothing would be copied.
                        rowEffect += oracleTrConn.ExecuteNonQuery(sql_Update_ScrapProduct, param_Update_ScrapProduct);
                        rowEffect += oracleTrConn.ExecuteNonQuery(sql_INSERT_InProduction, param_INSERT_InProduction);
                        rowEffect += oracleTrConn.ExecuteNonQuery(sql_DELETE_InProductionTrash, param_DELETE_InProductionTrash);

                        
                        // The method gives up with the common save failure message only while the
                        // running total is still zero. For example, a first barcode with no valid
                        // scrap record and no trash row affects 0 + 0 + 0 rows and fails here.
                        if (rowEffect == 0)
                        {
                            logoName = "";
                            logoCode = "";
                            groutingdate = "";
                            return string.Format(Messages.MSG_CMN_W001, "条码", "保存");

                        }
                    


                        // tp_pm_productiondatain is backfilled only when it has no valid row for
                        // this barcode, so an existing valid row blocks another copy.
                        string sql_selectInproduction = @"select 1 from tp_pm_productiondatain where barcode=:barcode and valueflag=1";
                        OracleParameter[] param_selectInproduction = { 
                                                                           new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input)
                                                                       };

                        DataSet ds_selectInproduction = oracleTrConn.GetSqlResultToDs(sql_selectInproduction, param_selectInproduction);
                        
                        if (ds_selectInproduction.Tables[0].Rows.Count==0)
                        {
                            // Copies every valid TP_PM_ProductionData row for the barcode column
                            // for column, except TriggerFlag, which is forced to 1. With no
                            // matching row, the insert affects nothing and no message is raised.
                            sql_selectInproduction = @"insert into tp_pm_productiondatain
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
                            BackOutTime,BackOutUserID,BackOutUserCode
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
                            BackOutTime,BackOutUserID,BackOutUserCode
                         from TP_PM_ProductionData where valueflag=1 and barcode=:barcode
                        ";
                            // Reuses the lookup's parameter array because the insert binds the
                            // same single barcode value.
                            oracleTrConn.ExecuteNonQuery(sql_selectInproduction, param_selectInproduction);
                        }
                    #endregion
                }

                // The outputs take the last values remembered in the non-check branch; in the
                // check branch these stay empty strings.
                logoName = logoName1;
                logoCode = logoCode1;
                groutingdate = groutingdate1;


                // Reaching here means every barcode passed, so result holds the last empty helper
                // result, or the initial empty string for an empty table.
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 检验条码是否可回收
        /// </summary>
        /// <param name="oracleTrConn">事务连接对象</param>
        /// <param name="procedureID">工序ID</param>
        /// <param name="barcode">条码</param>
        /// <param name="goodsID">产品ID</param>
        /// <param name="goodsCode">产品编码</param>
        /// <param name="goodsName">产品名称</param>
        /// <param name="groutingUserCode">成型人员编码</param>
        /// <returns>检验结果</returns>
        private static string CheckRecyclingFlagBarcode(IDBTransaction oracleTrConn,
            int procedureID,
            string barcode,
            out int goodsID,
            out string goodsCode,
            out string goodsName,
            out string groutingUserCode,
            SUserInfo sUserInfo)
        {
            // Runs the checks in a fixed order and returns at the first refusal, so the message
            // names only the first rule broken. An empty return means the barcode may be recycled,
            // and the goods outputs are then filled from its grouting detail.
            try
            {
                string checkResult = string.Empty;
                goodsID = 0;
                goodsCode = string.Empty;
                goodsName = string.Empty;
                groutingUserCode = string.Empty;

                #region 获取系统参数
                // Loads the four recycling switches for the user's account. A switch with no row
                // keeps its default of 0, and the final check treats it as disabled.
                string sql_selectSystemSetting = @"select settingcode,settingvalue,settingdefaultvalues from tp_mst_systemsetting
                                where Accountid=:Accountid and settingcode in ('S_PM_017','S_PM_018','S_PM_019','S_PM_020')";
                OracleParameter[] param_selectSystemSetting = { new OracleParameter("Accountid", OracleDbType.Int32, sUserInfo.AccountID, ParameterDirection.Input) };

                DataSet ds = oracleTrConn.GetSqlResultToDs(sql_selectSystemSetting, param_selectSystemSetting);
                int isScrap = 0;
                int isDefect = 0;
                int isSemiCheckUnQualified = 0;
                int isDoubleUnQualified = 0;

                // Each setting code maps to one switch through the branches below. Unmatched codes
                // are ignored, and Convert.ToInt32 throws if a settingvalue is not numeric.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        if (row["settingcode"].ToString() == "S_PM_017")
                        {
                            isScrap = Convert.ToInt32(row["settingvalue"]);

                        }
                        else if (row["settingcode"].ToString() == "S_PM_018")
                        {
                            isSemiCheckUnQualified = Convert.ToInt32(row["settingvalue"]);
                        }
                        else if (row["settingcode"].ToString() == "S_PM_019")
                        {
                            isDoubleUnQualified = Convert.ToInt32(row["settingvalue"]);
                        }
                        else if(row["settingcode"].ToString()=="S_PM_020")
                        {
                            isDefect = Convert.ToInt32(row["settingvalue"]);
                        }
                    }
                }

                #endregion
                //根据工序ID获取工序类型和工序模块
                sql_selectSystemSetting = @"select NodeType,ModelType from tp_pc_procedure where procedureid=:procedureid and ValueFlag=1";
                // The procedure must exist with ValueFlag 1; otherwise the check stops with a
                // not-found message.
                param_selectSystemSetting = new OracleParameter[] { new OracleParameter(":procedureid", procedureID) };
                ds = oracleTrConn.GetSqlResultToDs(sql_selectSystemSetting, param_selectSystemSetting);
                if (ds==null ||ds.Tables[0].Rows.Count==0)
                {
                    // The message is returned directly, so none of the barcode checks run for an
                    // unknown or inactive procedure.
                    checkResult = "当前工序在系统中不存在";
                    return checkResult;
                }

                //验证1：条码是否存在于成型单件数据表中
                sql_selectSystemSetting = @"select distinct GoodsID, GoodsCode,GoodsName,UserCode,DeliverFlag
                        from TP_PM_GroutingDailyDetail where BarCode=:barCode and ValueFlag=1 ";
                OracleParameter[] param_selectInProduction = { new OracleParameter(":barCode", barcode) };
                ds = oracleTrConn.GetSqlResultToDs(sql_selectSystemSetting, param_selectInProduction);
                // With no valid grouting detail, the barcode record table decides the message. A
                // count of 0 means the barcode is unknown, while any record means it was replaced,
                // and max(newbarcode) supplies the replacement shown to the user.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    string sql_selectUnValid = "select count(barcode),max(newbarcode) from TP_PM_BarCodeRecord where BarCode=:barcode";
                    OracleParameter[] param_selectUnValid = { new OracleParameter(":barCode", barcode) };
                    DataSet ds_selectUnValid = oracleTrConn.GetSqlResultToDs(sql_selectUnValid, param_selectUnValid);
                    if (ds_selectUnValid != null && Convert.ToInt32(ds_selectUnValid.Tables[0].Rows[0][0]) == 0)
                    {
                        checkResult = "无效条码[" + barcode + "]";
                    }
                    else
                    {
                        // With several BarCodeRecord entries, the largest new barcode string is
                        // the one named in the message.
                        checkResult = "条码[" + barcode + "]已经被[" + ds_selectUnValid.Tables[0].Rows[0][1] + "]替换";
                    }
                }
                else
                {

                    // Goods values are filled only for a delivered piece with DeliverFlag 1. If
                    // the distinct rows differ, only the first one is read.
                    if (Convert.ToInt32(ds.Tables[0].Rows[0]["DeliverFlag"]) != 1)
                    {
                        checkResult = "条码[" + barcode + "]未交坯，不能回收";
                    }
                    else
                    {
                        goodsID = Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsID"]);
                        goodsName = ds.Tables[0].Rows[0]["goodsName"].ToString();
                        goodsCode = ds.Tables[0].Rows[0]["GoodsCode"].ToString();
                        groutingUserCode = ds.Tables[0].Rows[0]["UserCode"].ToString();
                    }

                }
                // Returning here keeps check 2 from running with the goodsID of 0 left by a failed
                // check 1.
                if (!string.IsNullOrEmpty(checkResult))
                {
                    return checkResult;
                }
                //验证2：检验产品编码是否在当前工序下 TP_PC_ProcedureGoods
                sql_selectSystemSetting = @"select count(GoodsID) from TP_PC_ProcedureGoods where GoodsID=:GoodsID and ProcedureID=:ProcedureID";
                // The count must be exactly 1. For example, goods configured twice for the
                // procedure give a count of 2 and are refused just like a count of 0.
                param_selectSystemSetting = new OracleParameter[] { new OracleParameter(":GoodsID", goodsID),
                new OracleParameter(":ProcedureID",procedureID)
                };
                ds = oracleTrConn.GetSqlResultToDs(sql_selectSystemSetting, param_selectSystemSetting);

                if (Convert.ToInt32(ds.Tables[0].Rows[0][0]) != 1)
                {
                    checkResult = "条码[" + barcode + "]不可以经过该工序" + "\n\r原因：条码对应的产品编码[" + goodsCode + "]没有在该工序中配置";
                }
                if (!string.IsNullOrEmpty(checkResult))
                {
                    return checkResult;
                }
                //如果是在产表没做过验证，是否可以回收
                //验证3：是否报损待审，在产返工数据，在产数据，检验条码是否存在于报损表中
                string sql_selectInScrap = @"select InScrapFlag,ISREWORKFLAG from tp_pm_inproduction where barcode=:barcode";
                // Any row in tp_pm_inproduction refuses recycling, because every branch below sets
                // a message and the flags only choose which one. InScrapFlag 1 takes priority over
                // rework flags 1 and 2, which share one message.
                OracleParameter[] param_selectInScrap = { new OracleParameter(":barcode", barcode) };
                DataSet ds_selectInScrap = oracleTrConn.GetSqlResultToDs(sql_selectInScrap, param_selectInScrap);
                if (ds_selectInScrap != null && ds_selectInScrap.Tables[0].Rows.Count > 0)
                {
                    if (Convert.ToInt32(ds_selectInScrap.Tables[0].Rows[0]["InScrapFlag"]) == 1)
                    {
                        checkResult = "报损待审产品不能回收";
                    }
                    else if (Convert.ToInt32(ds_selectInScrap.Tables[0].Rows[0]["ISREWORKFLAG"]) == 1)
                    {
                        checkResult = "半检返工中不能回收";
                    }
                    else if (Convert.ToInt32(ds_selectInScrap.Tables[0].Rows[0]["ISREWORKFLAG"]) == 2)
                    {
                        checkResult = "半检返工中不能回收";
                    }
                    else
                    {
                        checkResult = "在产产品不能回收";
                    }
                }

                if (!string.IsNullOrEmpty(checkResult))
                {
                    return checkResult;
                }

                //验证4：条码是否已经回收过
                sql_selectSystemSetting = @"select GoodsLevelID,GoodsLevelTypeID,ScrapType,SpecialRepairFlag,RecyclingFlag,AuditStatus,SpecialRepairUserID from TP_PM_ScrapProduct where barcode=:barcode 
                            and ValueFlag=1 and CreateTime=
                            (select max(CreateTime) from TP_PM_ScrapProduct where barcode=:barcode 
                            and ValueFlag=1 )";
                // The latest valid scrap record decides the outcome. It must have AuditStatus 1, a
                // GoodsLevelTypeID other than 9 and RecyclingFlag 0, which is the flag the
                // recycling update sets to 1, and the barcode must still have a trash row.
                // Anything else reports that no recyclable data exists.
                param_selectSystemSetting = new OracleParameter[] { new OracleParameter(":barcode", barcode) };



                ds = oracleTrConn.GetSqlResultToDs(sql_selectSystemSetting, param_selectSystemSetting);
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    checkResult = "不存在回收数据，不能回收";
                }
                else
                {
                    // Convert.ToInt32 throws on a DBNull AuditStatus, GoodsLevelTypeID or
                    // RecyclingFlag, so those columns must be filled on the latest scrap record.
                    if ((Convert.ToInt32(ds.Tables[0].Rows[0]["AuditStatus"]) == 1) &&
                        (Convert.ToInt32(ds.Tables[0].Rows[0]["GoodsLevelTypeID"]) != 9) &&
                        (Convert.ToInt32(ds.Tables[0].Rows[0]["RecyclingFlag"]) == 0))
                    {
                        //判断是否存在报损数据，不存在的话则是清除了报损单
                        string sql_selectInProductionTrash = @"select 1 from tp_pm_inproductiontrash where barcode=:barcode";
                        OracleParameter[] param_selectInProductionTrash = { new OracleParameter(":barcode", barcode) };
                        DataSet ds_selectInProductionTrash = oracleTrConn.GetSqlResultToDs(sql_selectInProductionTrash, param_selectInProductionTrash);
                        // Without a trash row the piece could not be restored to
                        // TP_PM_InProduction, since AddRecydingFlagWorkPiece copies it from that
                        // table.
                        if (ds_selectInProductionTrash == null || ds_selectInProductionTrash.Tables[0].Rows.Count == 0)
                        {
                            checkResult = "报损数据被清除，不能回收";
                        }
                    }

                    else
                    {
                        checkResult = "不存在回收数据，不能回收";
                    }

                    // This runs only when every check above has passed. A disabled setting
                    // then refuses recovery with a message naming the setting.
                    if (string.IsNullOrEmpty(checkResult))
                    {
                        // Worked case: ScrapType 1 with S_PM_020 set to 0 or absent leaves
                        // isDefect at 0 and refuses. A ScrapType outside 0 to 3 matches no branch
                        // and passes.
                        if (Convert.ToInt32(ds.Tables[0].Rows[0]["ScrapType"]) == 0)
                        {
                            if (isScrap == 0)
                            {
                                checkResult = "系统参数产品回收-报损未启用";
                            }
                        }
                        else if (Convert.ToInt32(ds.Tables[0].Rows[0]["ScrapType"]) == 1)
                        {
                            if (isDefect == 0)
                            {
                                checkResult = "系统参数产品回收-次品未启用";
                            }
                        }
                        else if (Convert.ToInt32(ds.Tables[0].Rows[0]["ScrapType"]) == 2)
                        {
                            if (isSemiCheckUnQualified == 0)
                            {
                                checkResult = "系统参数产品回收-半检不合格未启用";
                            }
                        }
                        else if (Convert.ToInt32(ds.Tables[0].Rows[0]["ScrapType"]) == 3)
                        {
                            if (isDoubleUnQualified == 0)
                            {
                                checkResult = "系统参数产品回收-复检不合格未启用";
                            }
                        }
                    }
                }


                // An empty value here means every check passed and check 1 has already filled the
                // goods outputs.
                return checkResult;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 判断工序是否是起始工序
        /// </summary>
        public static int IsNodeBegin<T>(T oracleTrConn, string barCode)
        {
            // Reflection uses the compile-time type T, which must expose a single public method
            // named GetSqlResultToStr that accepts the SQL text and an OracleParameter array.
            // GetMethod by name alone throws AmbiguousMatchException when that name is overloaded.
            // If the method is missing, GetMethod returns null and the Invoke call throws.
            Type type = typeof(T);

            // The method returns -1 for an empty barcode or a blank flag, 1 when BEGINNINGFLAG is
            // "0", and 0 for any other flag value.
            int result = -1;
            try
            {
                // Only the empty string is excluded here, so whitespace or null barcodes still
                // reach the query.
                if (barCode != "")
                {
                    OracleParameter[] param = {
                                                   new OracleParameter(":barcode", barCode)
                                               };
                    // The invoked helper's return is converted with ToString, which throws if
                    // Invoke returns null. No ValueFlag filter is applied to the grouting detail.
                    string flag = type.GetMethod("GetSqlResultToStr").Invoke(oracleTrConn, new object[] { @"select BEGINNINGFLAG as flag 
                                                                           from TP_PM_GroutingDailyDetail 
                                                                           where BARCODE = :barcode", param }).ToString();

                    if (string.IsNullOrWhiteSpace(flag))
                    {
                        return -1;
                    }

                    // For example, a stored flag "0" yields 1 and a stored flag "1" yields 0.
                    result = flag == "0" ? 1 : 0;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return result;
        }
    }
}
