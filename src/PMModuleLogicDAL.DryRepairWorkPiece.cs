/*
 * Records a dry repair for each barcode row in a table, using one Oracle transaction supplied by
 * the caller. For each barcode it first finds the product. When the procedure's CollectType is 1
 * it uses CheckDryRepairBarcode; otherwise it reads the grouting daily detail. It then looks up
 * the account's valid goods level of type 9 and marks the barcode's in-production data rows. Next
 * it writes producer and production history rows through AddProducer and
 * AddDryRepairProductionData. Finally it updates the latest scrap record, moves the piece from
 * TP_PM_InProductionTrash back into TP_PM_InProduction, flags the grouting detail, and copies
 * production data into tp_pm_productiondatain when none is active there. A failed check ends the
 * whole call with a message string, and an empty string means every row went through. The method
 * neither commits nor rolls back, so statements already run for earlier rows stay in the
 * transaction for the caller to settle.
 */
using System;
using System.Data;

using Oracle.DataAccess.Client;

using Brisalin.LANLEVO.PRD.Basics.BaseResources;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.PMModuleLogic;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {


        /// <summary>
        /// Returns an empty string on success or a message for the first row that fails. goodsID,
        /// goodsCode, goodsName and groutingUserCode hold whatever the last handled row produced.
        /// logoName, logoCode and groutingdate are only filled from the grouting detail lookup, so
        /// they are empty after a CollectType 1 run and after every early return.
        /// </summary>
        private static string AddDryRepairWorkPiece(IDBTransaction oracleTrConn,
            ProcedureEntity procedure, DataTable barcodeTable, SUserInfo sUserInfo,
            out int goodsID, out string goodsCode, out string goodsName, out string groutingUserCode,out string logoCode,out string logoName,out string groutingdate)
        {
            // The catch rethrows every exception. An empty barcode, a failed number conversion or
            // a database error therefore reaches the caller as an exception rather than as a
            // message string.
            try
            {
                int iNum = 0;

                // The outputs start at zero, null or empty. If barcodeTable has no rows, the loop
                // is skipped and the call returns an empty message with empty logo outputs.
                goodsID = 0;
                goodsCode = null;
                goodsName = null;
                groutingUserCode = String.Empty;
                // Read once before the loop, so every producer and history row written in this
                // call uses the same account date.
                DateTime accountDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);

                string message = String.Empty;
                // One GUID per call: every production history entity built for this batch of
                // barcodes carries the same CentralizedBatchNo, which ties the rows of one call
                // together.
                string centralizedBatchNo = Guid.NewGuid().ToString();
                // logoName1, logoCode1 and groutingDate keep the values from the most recent
                // grouting detail lookup, and the outputs are set from them on the success return
                // after the loop.
                string logoName1 = "";
                string logoCode1 = "";
                string groutingDate = "";

                string producerSql = String.Empty;
                OracleParameter[] parameters;
                string goodslevelid = "";
                string newProductionDataId = "";
                OracleParameter[] parameters1;
                string maxProductionDataId;
                int ProductionDataId;

                // Rows are handled strictly one after another. If row N fails, the call returns
                // after rows 1 to N-1 have already issued all their inserts, updates and deletes
                // on the transaction.
                foreach (DataRow dr in barcodeTable.Rows)
                {
                    string barcode = dr["Barcode"].ToString();
                    // An empty barcode is thrown rather than returned as a message, so it aborts
                    // the whole call through the catch below.
                    if (String.IsNullOrEmpty(barcode))
                        throw new Exception("传入的条码号为空");
                    // Each row must carry Barcode, UserID, UserCode, UserName and LogoID columns.
                    // UserID goes through Convert.ToInt32, so a DBNull or non-numeric value
                    // throws.
                    int userId = Convert.ToInt32(dr["UserID"]);
                    string userCode = dr["UserCode"].ToString();
                    //不良干补校验条码是否存在
                    if (procedure.CollectType == 1)
                    {
                        // CheckDryRepairBarcode validates the barcode for this procedure and fills
                        // the product and grouting user outputs. A non-empty message stops the
                        // call with the logo outputs cleared.
                        message = CheckDryRepairBarcode(oracleTrConn, procedure.ProcedureID, barcode, out goodsID,
                                                        out goodsCode, out goodsName, out groutingUserCode,sUserInfo);
                        if (!String.IsNullOrEmpty(message))
                        {
                            logoName = "";
                            logoCode = "";
                            groutingdate = "";
                            return message;
                        }
                    }
                    else
                    {
                        #region 正常干补 查询干补日报明细产品信息
                        // Reads the product, grouting user, grouting date and logo of the barcode
                        // from the grouting daily detail. The left join keeps the detail row when
                        // it has no matching logo, which yields empty logo strings.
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
                        parameters = new[] { new OracleParameter(":barcode", barcode) };
                        DataSet dataSet = oracleTrConn.GetSqlResultToDs(sql, parameters);
                        // Only the first matching detail row is used. When nothing matches,
                        // goodsID, goodsCode, goodsName, groutingUserCode and the logo values stay
                        // as they were: their initial values on the first row, or the previous
                        // barcode's values on later rows.
                        if (dataSet != null && dataSet.Tables[0].Rows.Count > 0)
                        {
                            goodsID = Convert.ToInt32(dataSet.Tables[0].Rows[0]["goodsid"]);
                            goodsCode = dataSet.Tables[0].Rows[0]["goodscode"].ToString();
                            goodsName = dataSet.Tables[0].Rows[0]["goodsName"].ToString();
                            groutingUserCode = dataSet.Tables[0].Rows[0]["groutingUserCode"].ToString();
                            logoName1 = dataSet.Tables[0].Rows[0]["logoName"].ToString();
                            logoCode1 = dataSet.Tables[0].Rows[0]["logoCode"].ToString();
                            groutingDate = dataSet.Tables[0].Rows[0]["groutingdate"].ToString();
                            logoName = logoName1;
                            logoCode = logoCode1;
                            groutingdate = groutingDate;
                        }
                        #endregion
                    }

                    //查询干补等级标记 为默认 干补值为1
                    string queryLevel = @"select GOODSLEVELID from TP_MST_GOODSLEVEL where GOODSLEVELTYPEID=9 and ACCOUNTID=:accountid and VALUEFLAG=1";

                    // The level query does not depend on the barcode, so every row gets the same
                    // GOODSLEVELID. If the account has no valid level of type 9, the call stops
                    // with a message before anything is written for this row.
                    OracleParameter[] queryParameters = new[]
                        { 
                            new OracleParameter(":accountid", OracleDbType.Varchar2, sUserInfo.AccountID, ParameterDirection.Input)
                        };
                    DataSet queryds = oracleTrConn.GetSqlResultToDs(queryLevel, queryParameters);

                    if(queryds == null || queryds.Tables[0].Rows.Count==0)
                    {
                        message = "未设定干补等级";
                        logoName = "";
                        logoCode = "";
                        groutingdate = "";
                        return message;
                    }
                    // Only the first column of the first row is taken. It is later passed to
                    // int.Parse, so a non-numeric value throws.
                    goodslevelid = queryds.Tables[0].Rows[0][0].ToString();
                    //更改废品表部分字段
                    producerSql =
                        @"update TP_PM_ScrapProduct set GOODSLEVELID=:GOODSLEVELID, GoodsLevelTypeID=9,
                                                        SpecialRepairUserID=:SpecialRepairUserID,SpecialRepairUserCode=:SpecialRepairUserCode,SpecialRepairTime=sysdate,
                                                        UpdateUserID=:UpdateUserID
                                                    where BarCode=:barcode 
                                                      and CreateTime=(select max(CreateTime) from TP_PM_ScrapProduct where BarCode=:barcode1 and ValueFlag=1)
                                                      and ValueFlag=1 and GoodsLevelTypeID in (8, 13, 14) ";
                    // The scrap update targets only the newest valid scrap record of the barcode,
                    // the one with the maximum CreateTime among ValueFlag 1 rows. It acts only if
                    // that record's level type is 8, 13 or 14, switching it to type 9 with the
                    // level found above and stamping the repair user and time. The barcode is
                    // supplied twice because the subquery has its own placeholder, :barcode1. The
                    // statement is only prepared here and runs later with three others.
                    parameters = new[]
                        { 
                            new OracleParameter(":GOODSLEVELID", OracleDbType.Int32, int.Parse(goodslevelid), ParameterDirection.Input),
                            new OracleParameter(":barcode", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                            new OracleParameter(":barcode1", OracleDbType.Varchar2, barcode, ParameterDirection.Input),
                            new OracleParameter(":SpecialRepairUserID", OracleDbType.Int32, userId, ParameterDirection.Input),
                            new OracleParameter(":SpecialRepairUserCode", OracleDbType.Varchar2, userCode, ParameterDirection.Input),
                            new OracleParameter(":UpdateUserID", OracleDbType.Int32, sUserInfo.UserID, ParameterDirection.Input)
                        };

                    //更新在产生产数据表的显修标识
                    parameters1 = new[]
                        {
                            new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                        };
                    // Unlike the statements prepared around it, this flag update runs at once,
                    // before the sequence value is fetched. It marks every tp_pm_productiondatain
                    // row of the barcode, and it may match none.
                    string productionDataInSql =
                        @"update TP_PM_ProductionDataIn set SpecialRepairFlag=1 where barcode=:barcode";
                    oracleTrConn.ExecuteNonQuery(productionDataInSql, parameters1);


                    //获取id
                    maxProductionDataId = @"select SEQ_PM_ProductionData_ID.nextval from dual";
                    // Draws the next value of SEQ_PM_ProductionData_ID. That one number is passed
                    // to AddProducer, set as the entity's ProductionDataID and bound as
                    // ProductionDataID in the restored in-production row. For example, a result of
                    // "1052" gives 1052 in all three places.
                    newProductionDataId = oracleTrConn.GetSqlResultToStr(maxProductionDataId, null);
                    ProductionDataId = 0;
                    // An empty result stops the call with Messages.MSG_CMN_W001 formatted with the
                    // two strings shown.
                    if (!String.IsNullOrEmpty(newProductionDataId))
                        ProductionDataId = int.Parse(newProductionDataId);
                    else 
                    {
                        logoName = "";
                        logoCode = "";
                        groutingdate = "";
                        return String.Format(Messages.MSG_CMN_W001, "条码", "保存");
                    }



                    //添加员工信息
                    int? classesSettingId = null;
                    // AddProducer receives the sequence value, the account date and the row's
                    // user, and may set classesSettingId through the ref argument. That value then
                    // goes into the history entity's ClassesSettingID. A non-empty message ends
                    // the call.
                    message = AddProducer(oracleTrConn, accountDate, ProductionDataId, userId, userCode, sUserInfo, ref classesSettingId);
                    if (!String.IsNullOrEmpty(message))
                    {
                        logoName = "";
                        logoCode = "";
                        groutingdate = "";
                        return message;
                    }

                    //添加生产数据
                    var productionData = new ProductionDataEntity
                    {
                        ClassesSettingID = classesSettingId,
                        ProductionDataID = Convert.ToInt32(newProductionDataId),
                        Barcode = barcode,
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
                        IsPublicBody = IsPubilcByBarCode(oracleTrConn,barcode),
                        IsReFire = 0,//是否复烧默认为0
                        GoodsLevelTypeID = 9,
                        GoodsLevelID = int.Parse(goodslevelid),
                        GoodsGrade = 1,
                        OrganizationID = procedure.OrganizationID,
                        GoodsID = goodsID,
                        GoodsCode = goodsCode,
                        GoodsName = goodsName,
                        UserID = userId,
                        UserCode = dr["UserCode"].ToString(),
                        UserName = dr["UserName"].ToString(),
                        PieceType = procedure.PieceType

                    };
                    // DefectFlag 0, GoodsLevelTypeID 9 and GoodsGrade 1 are fixed for every entry
                    // built here, and IsPublicBody comes from IsPubilcByBarCode. A non-empty
                    // LogoID in the input row becomes the entity's logo, but a logo found in the
                    // production tables below replaces it.
                    if (dr["LogoID"].ToString() != "")
                    {
                        productionData.LogoID = Convert.ToInt32(dr["LogoID"]);
                    }

                    

                    //复烧次数写入
                    string isreFireSql =
                        @"select 
                            isrefire,
                            logoid
                             from tp_pm_inproduction where barcode=:barcode
                             union
                             select 
                            isrefire,
                            logoid
                             from TP_PM_InProductionTrash where barcode=:barcode
                             union
                              select 
                            isrefire,
                            logoid
                             from TP_PM_FinishedProduct where barcode=:barcode ";
                    // The three selects are joined with union, which drops duplicate (isrefire,
                    // logoid) pairs. Only the first row of the combined result is read, so when
                    // the in-production, trash and finished tables hold different values,
                    // whichever row comes first decides.
                    OracleParameter[] paramenter = 
                    { 
                        new OracleParameter(":barcode",barcode)
                    };
                    //复烧次数的查询语句

                    DataSet dss = oracleTrConn.GetSqlResultToDs(isreFireSql, paramenter);
                    if (dss != null && dss.Tables[0].Rows.Count > 0)
                    {
                        // IsReFire only replaces the default 0 when the stored count is positive.
                        // For example, a stored 2 gives IsReFire 2, while a stored 0 leaves it at
                        // 0. A DBNull isrefire makes Convert.ToInt32 throw.
                        if (Convert.ToInt32(dss.Tables[0].Rows[0]["IsReFire"]) > 0)
                        {
                            productionData.IsReFire = Convert.ToInt32(dss.Tables[0].Rows[0]["IsReFire"]);
                        }
                        // The column is read as logoid and then as LogoID. DataRow lookups by
                        // column name are case-insensitive by default, so both refer to the same
                        // value.
                        if (dss.Tables[0].Rows[0]["logoid"].ToString() != "")
                        {
                            productionData.LogoID = Convert.ToInt32(dss.Tables[0].Rows[0]["LogoID"]);
                        }
                    }

                    string productionDataId = "0";
                    // SpecialRepairflag 1 is set on the entity just before it is handed to
                    // AddDryRepairProductionData.
                    productionData.SpecialRepairflag = 1;

                    //添加生产历史数据
                    message = AddDryRepairProductionData(oracleTrConn, accountDate, productionData, sUserInfo, out productionDataId);
                    if (!String.IsNullOrEmpty(message))
                    {
                        logoName = "";
                        logoCode = "";
                        groutingdate = "";
                        return message;
                    }

                    //从垃圾桶恢复在产信息
                    string inproductionSql = @"insert into TP_PM_InProduction(BARCODE, PRODUCTIONLINEID, PRODUCTIONLINECODE, PRODUCTIONLINENAME, 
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
                                                :PROCEDUREMODEL, :MODELTYPE, REWORKPROCEDUREID, 
                                                ISPUBLICBODY, GOODSID, GOODSCODE, GOODSNAME, 
                                                USERID, GROUTINGDAILYID, GROUTINGDAILYDETAILID, GROUTINGDATE, 
                                                GROUTINGLINEID, GROUTINGLINECODE, GROUTINGLINENAME, GMOULDTYPEID, 
                                                CANMANYTIMES, GROUTINGLINEDETAILID, GROUTINGMOULDCODE, MOULDCODE, 
                                                REMARKS, ACCOUNTID, VALUEFLAG, CREATETIME, 
                                                CREATEUSERID, UPDATETIME,  :UpdateUserID,
                                                ISREFIRE, null, null, DEFECTFLAG, 
                                                 GROUTINGUSERID, GROUTINGUSERCODE, GROUTINGNUM, 
                                                KILNID, KILNCODE, KILNNAME, KILNCARID, 
                                                KILNCARCODE, KILNCARNAME, KILNCARBATCHNO, KILNCARPOSITION,1,FlowProcedureID ,
                                                FlowProcedureTime,:ProcedureID,sysdate,:ProductionDataID,logoid, ISREWORKFLAG, SEMICHECKID
                                                from TP_PM_InProductionTrash where barcode=:barcode ";
                    // The insert copies the barcode's rows from TP_PM_InProductionTrash back into
                    // TP_PM_InProduction, keeping most columns as stored. It replaces the
                    // procedure model, model type, current procedure and time, and
                    // ProductionDataID, sets SpecialRepairFlag to 1 and clears GOODSLEVELID and
                    // GOODSLEVELTYPEID to null. The update user is the row's UserID rather than
                    // sUserInfo.UserID. With no trash row for the barcode it inserts nothing.
                    OracleParameter[] inproductionParameters = new[]
                        { 
                            new OracleParameter(":UpdateUserID", OracleDbType.Int32, userId, ParameterDirection.Input), 
                            new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,ParameterDirection.Input),
                            new OracleParameter(":ProcedureID", OracleDbType.Int32, procedure.ProcedureID, ParameterDirection.Input),
                            new OracleParameter(":PROCEDUREMODEL", OracleDbType.Varchar2, procedure.ProcedureModel, ParameterDirection.Input),
                            new OracleParameter(":MODELTYPE", OracleDbType.Int32, procedure.ModelType, ParameterDirection.Input),
                            new OracleParameter(":ProductionDataID", OracleDbType.Int32, ProductionDataId, ParameterDirection.Input)
                        };

                    //删除垃圾桶信息
                    string deletetrashSql = @"delete from TP_PM_InProductionTrash where barcode=:barcode ";
                    // The delete from the trash must run after the insert above, because the
                    // insert selects from exactly the rows this statement removes. Reversing the
                    // two would restore nothing.
                    OracleParameter[] deletetrashpara = new[]
                        { 
                            new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                        };

                    //干补日报更新显修标识
                    string SpecialRepairFlagSql = @"update TP_PM_GroutingDailyDetail set SpecialRepairFlag=1 
	                           where barcode=:barcode";
                    // Marks every grouting daily detail row of the barcode with SpecialRepairFlag
                    // 1.
                    OracleParameter[] pareply = new[]
                        { 
                            new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,ParameterDirection.Input) 
                        };

                    // The four prepared statements run in a fixed order: scrap update, restore
                    // from trash, delete from trash, then flag the grouting detail. For example, a
                    // barcode with a matching scrap record and a trash row and detail row adds 1 +
                    // 1 + 1 + 1 = 4, while one with only a detail row still reaches 1.
                    iNum = oracleTrConn.ExecuteNonQuery(producerSql, parameters);
                    iNum += oracleTrConn.ExecuteNonQuery(inproductionSql, inproductionParameters);
                    iNum += oracleTrConn.ExecuteNonQuery(deletetrashSql, deletetrashpara);
                    iNum += oracleTrConn.ExecuteNonQuery(SpecialRepairFlagSql, pareply);
                    // iNum is restarted for each row, so it adds up the affected-row counts of
                    // all four statements for the current row only. This check only fires when
                    // none of them has touched a row.
                    if (iNum == 0)//更新字段如没执行将会返回未保存成功
                    {
                        logoName = "";
                        logoCode = "";
                        groutingdate = "";
                        // The logo outputs are cleared and Messages.MSG_CMN_W001 is returned,
                        // formatted the same way as for an empty sequence value.
                        return String.Format(Messages.MSG_CMN_W001, "条码", "保存");

                    }


                    //添加tp_pm_productiondatain
                    maxProductionDataId = @"select 1 from tp_pm_productiondatain where barcode=:barcode and valueflag=1";
                    // Looks for an active tp_pm_productiondatain row of the barcode. The same
                    // parameter array serves both this check and the copy below.
                    var selectparameter = new[]
                        { 
                            new OracleParameter(":barcode", OracleDbType.Varchar2,barcode,ParameterDirection.Input)
                        };
                    DataSet dt = oracleTrConn.GetSqlResultToDs(maxProductionDataId, selectparameter);
                    // Only when no active row exists are all active TP_PM_ProductionData rows of
                    // the barcode copied over, with TriggerFlag set to 1 and every other listed
                    // column taken as stored. When one exists, the flag update early in the loop
                    // is the only change made to that table for this barcode.
                    if (dt.Tables[0].Rows.Count == 0)
                    {
                        maxProductionDataId = @"insert into tp_pm_productiondatain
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
                        // The affected-row count of the copy is not checked, so a barcode with no
                        // active production data simply adds nothing here and the loop moves on.
                        oracleTrConn.ExecuteNonQuery(maxProductionDataId, selectparameter);
                    }
                }
                // Reached only when every row got through, so message is empty at this point. The
                // logo and grouting date outputs take the values from the last grouting detail
                // lookup, and they stay empty after a CollectType 1 run.
                logoName = logoName1;
                logoCode = logoCode1;
                groutingdate = groutingDate;
                return message;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
