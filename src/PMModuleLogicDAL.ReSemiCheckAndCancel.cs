/*
 * Records and reverses the second semi-check verdict for a barcode, running every statement on an
 * Oracle transaction the caller passes in. AddReSemiCheck first validates the barcode and writes
 * the verdict onto the TP_PM_SemiCheck row. For a "2" verdict it then creates an audited scrap
 * record and one responsibility row per defect (through AddSemiCheckResponProcedure), moves the
 * TP_PM_InProduction row into TP_PM_InProductionTrash and deletes the original. For a "1" verdict
 * it only clears IsReworkFlag. AddCancelSemiCheck undoes either path: it restores the moved row,
 * invalidates the scrap and responsibility rows, and resets the semi-check columns. None of the
 * methods commits, so the caller decides whether to commit or roll back based on the returned
 * message.
 */
using System;
using System.Data;
using System.Linq;
using Oracle.DataAccess.Client;
using Brisalin.LANLEVO.PRD.Basics;
using Brisalin.LANLEVO.PRD.Basics.DataAccess;
using Brisalin.LANLEVO.PRD.WCF.DataModels;
using Brisalin.LANLEVO.PRD.Service.DataModels;
using Brisalin.LANLEVO.PRD.Service.CommonModuleLogic;
using Brisalin.LANLEVO.PRD.Basics.BaseResources;

namespace Brisalin.LANLEVO.PRD.Service.PMModuleLogic
{
    public partial class PMModuleLogicDAL
    {
        /// <summary>
        /// Writes the responsibility data for one defect of a scrapped barcode. It adds a
        /// TP_PM_ResponProcedure row only when a procedure is named, then adds one
        /// TP_PM_ScrapResponsible row for each responsible person on the defect. It returns null
        /// when every insert affected exactly one row. Otherwise it returns the shared save-failure
        /// message at the first failing step, leaving any earlier inserts in the caller's
        /// transaction for it to roll back.
        /// </summary>
        private static string AddSemiCheckResponProcedure(IDBTransaction oracleTrConn,
                                                           ResponProcedureEntity responProce, SemiCheckDefectEntity productionDefect, SUserInfo sUserInfo)
        {

            // The SQL text, parameter array and row count are reused by both the procedure insert
            // and the per-person inserts.
            OracleParameter[] paras = null;
            string sql = null;
            int iResult = 0;

            //添加工段
            if (responProce.ProcedureID != null)
            {
                // The new id is drawn from the sequence before the insert because the same value
                // is written again on every responsible-person row below, linking them to this
                // procedure row.
                sql = "select SEQ_PM_ResponProcedure_ID.nextval from dual";
                String temp = oracleTrConn.GetSqlResultToStr(sql, null);
                // An empty sequence result stops the method before anything is inserted, so no
                // responsible rows are written for this defect.
                if (!string.IsNullOrEmpty(temp))
                {
                    // This sets the id on the caller's entity, which is the id the person rows
                    // below read back.
                    responProce.ResponProcedureID = int.Parse(temp);
                }
                else
                {
                    return string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                }
                // Account and creator/updater come from the session user, not from the entity, so
                // the caller cannot override them. Line and production-data fields are whatever
                // the caller preloaded, possibly defaults when no in-production row was found.
                sql = @"insert into tp_pm_responprocedure (ResponProcedureID, scrapproductid, barcode, productiondataid, productionlineid, productionlinecode, productionlinename, procedureid, procedurecode, procedurename, userid, usercode, username, remarks, accountid, createuserid, updateuserid) values ( :ResponProcedureID, :scrapproductid, :barcode, :productiondataid, :productionlineid, :productionlinecode, :productionlinename, :procedureid, :procedurecode, :procedurename, :userid, :usercode, :username, :remarks, :accountid, :createuserid, :updateuserid)";
                paras = new OracleParameter[]{
                                                  new OracleParameter(":ResponProcedureID",responProce.ResponProcedureID),
                                                  new OracleParameter(":scrapproductid",responProce.ScrapProductID),
                                                  new OracleParameter(":barcode",responProce.BarCode),
                                                   new OracleParameter(":productiondataid",responProce.ProductionDataID),
                                                  new OracleParameter(":productionlineid",responProce.ProductionLineID),
                                                      new OracleParameter(":productionlinecode",responProce.ProductionLineCode),
                                                              new OracleParameter(":productionlinename",responProce.ProductionLineName),
                                                  new OracleParameter(":procedureid",responProce.ProcedureID),
                                                  new OracleParameter(":procedurecode",responProce.ProcedureCode),
                                                  new OracleParameter(":procedurename",responProce.ProcedureName),
                                                  new OracleParameter(":userid",responProce.UserID),
                                                  new OracleParameter(":usercode",responProce.UserCode),
                                                  new OracleParameter(":username",responProce.UserName),
                                                  new OracleParameter(":remarks",responProce.Remarks),
                                                  new OracleParameter(":accountid",sUserInfo.AccountID),
                                                  new OracleParameter(":createuserid",sUserInfo.UserID),
                                                  new OracleParameter(":updateuserid",sUserInfo.UserID)
         
                                              };

                // The number of affected rows is checked against exactly one before any person row
                // is written.
                iResult = oracleTrConn.ExecuteNonQuery(sql, paras);
                if (iResult != 1)
                {
                    return string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                }
            }

            //添加人
            foreach (SemiCheckResponsibleEntity entit in productionDefect.DefectResponsibles)
            {
                // This loop runs even when no procedure row was added. In that case
                // ResponProcedureID is still unset and is written as null.
                sql = @"insert into tp_pm_scrapresponsible (barcode, scrapproductid, staffid, userid, usercode, ujobsid, sjobsid, staffstatus, accountid, createuserid, updateuserid, responprocedureid, respontype) values (:barcode, :scrapproductid, :staffid, :userid, :usercode, :ujobsid, :sjobsid, :staffstatus, :accountid, :createuserid, :updateuserid, :responprocedureid, :respontype)";
                // respontype is derived from whether a procedure row exists. Example: a defect
                // with no DefectProcedureID skips the sequence, so ResponProcedureID has no value
                // and respontype is 2. A defect with a procedure gets an id such as 57 and
                // respontype 3. The scrap id and barcode come from the procedure entity, not from
                // the person entry.
                paras = new OracleParameter[]{                                    
                                                  new OracleParameter(":scrapproductid",responProce.ScrapProductID),
                                                  new OracleParameter(":barcode",responProce.BarCode),
                                                  new OracleParameter(":staffid",entit.StaffID),
                                                  new OracleParameter(":userid",entit.UserID),
                                                  new OracleParameter(":usercode",entit.UserCode),
                                                  new OracleParameter(":ujobsid",entit.UJobsID),
                                                  new OracleParameter(":sjobsid",entit.SJobsID),
                                                  new OracleParameter(":staffstatus",entit.StaffStatus),
                                                  new OracleParameter(":accountid",sUserInfo.AccountID),
                                                  new OracleParameter(":createuserid",sUserInfo.UserID),
                                                  new OracleParameter(":updateuserid",sUserInfo.UserID),
                                                  new OracleParameter(":responprocedureid",responProce.ResponProcedureID),
                                                  new OracleParameter(":respontype",!responProce.ResponProcedureID.HasValue ?2:3)                                                  
                                              };

                // Each person insert must affect one row. A failure returns immediately, so people
                // later in the list are not attempted.
                iResult = oracleTrConn.ExecuteNonQuery(sql, paras);
                if (iResult != 1)
                {
                    return string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                }
            }

            // Null signals success. Callers test with IsNullOrEmpty, so null and empty are treated
            // alike.
            return null;
        }

        
        /// <summary>
        /// Applies a second semi-check verdict to one barcode inside the caller's transaction. It
        /// first asks CheckBarcodeByEditRework whether the barcode may be processed, then branches
        /// on ReSemiCheckType. Under "2" it scraps the body: verdict, scrap record, responsibility
        /// rows, level update, and the move to the trash table. Under "1" it keeps the body in
        /// production and clears its rework flag. It returns an empty string on success or a
        /// message. Any other ReSemiCheckType writes nothing and returns the check's result.
        /// </summary>
        private static string AddReSemiCheck(IDBTransaction oracleTrConn, SemiCheckEntity entity,
                               SUserInfo sUserInfo)
        {

            try
            {
                // The account date, not the server clock, is used for the scrap, audit and account
                // dates of the scrap record. The verdict time on TP_PM_SemiCheck uses the database
                // sysdate instead.
                DateTime currentDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);

                string message = string.Empty;
                OracleParameter[] paras = null;
                string sql = null;
                int iResult = 0;


                //检查条码号
                message = CheckBarcodeByEditRework(oracleTrConn, entity.BarCode, sUserInfo);
                // A non-empty message from the barcode check ends the method before any write, so
                // nothing needs undoing.
                if (!string.IsNullOrEmpty(message))
                    return message;

                // This branch runs steps in a fixed order. The verdict is written first. The scrap
                // id is generated before the defect loop so that every responsibility row can
                // reference it. The in-production row is copied to the trash table before it is
                // deleted, because the copy reads from the row the delete removes.
                if (entity.ReSemiCheckType == "2")
                {
                    //更新再次半检记录的审核结果
                    sql = @"update TP_PM_SemiCheck set ReSemiCheckType='2' ,ReSemiCheckUserID=:ReSemiCheckUserID,
                                    ReSemiCheckUserCode=:ReSemiCheckUserCode，ReSemiCheckTime=sysdate,updateuserid=:updateuserid where SemiCheckID=:SemiCheckID";
                    // This records who gave the verdict, with the time taken from the database, on
                    // the semi-check row identified by SemiCheckID.
                    paras = new OracleParameter[]{new OracleParameter(":ReSemiCheckUserID",sUserInfo.UserID),
                                                   new OracleParameter(":ReSemiCheckUserCode",sUserInfo.UserCode),
                                                   new OracleParameter(":SemiCheckID",entity.SemiCheckID),
                                                  new OracleParameter(":updateuserid",sUserInfo.UserID)
                                           };
                    // Exactly one semi-check row is expected to change for the verdict to count as
                    // saved.
                    iResult = oracleTrConn.ExecuteNonQuery(sql, paras);
                    if (iResult != 1)
                    {
                        message = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                    }

                    //生成工废记录
                    string iScrapProductID = "";

                    if (entity.ReSemiCheckType == "2")
                    {
                        // This builds the scrap record for the failed body. It is marked as
                        // already audited by the current user on the account date, so no separate
                        // approval step is required for it.
                        ScrapProductEntity scrapEntity = new ScrapProductEntity();
                        scrapEntity.BarCode = entity.BarCode;
                        scrapEntity.ScrapType = (int)Constant.ScrapType.ScrapType_InProduction;
                        scrapEntity.ResponType = (int)Constant.ScrapResponType.EmpolyeeResponType;
                        scrapEntity.ScrapDate = currentDate;
                        scrapEntity.Rreason = Constant.SCRAPTYPE_NOPASSREWORK;
                        scrapEntity.AuditStatus = (int)Constant.AuditStatus.AuditStatus_YES;
                        scrapEntity.Auditor = sUserInfo.UserID;
                        scrapEntity.AuditlDate = currentDate;
                        scrapEntity.AccountDate = currentDate;

                        #region 查询不良最重等级
                        // Finds the goods level of level type 14 for the account. If no such row
                        // exists, GoodsLevelID keeps its default value; only the first row is read
                        // when there are several.
                        sql = "select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=14 and accountid=:accountid";
                        paras = new OracleParameter[]{new OracleParameter(":accountid",sUserInfo.AccountID)};
                        DataSet goodsLevelDS = oracleTrConn.GetSqlResultToDs(sql, paras);
                        if (goodsLevelDS != null && goodsLevelDS.Tables[0].Rows.Count > 0)
                        {
                            scrapEntity.GoodsLevelID = Convert.ToInt32(goodsLevelDS.Tables[0].Rows[0]["GoodsLevelID"]);
                        }
                        #endregion

                        // The level type is set to 14 regardless of whether the lookup above found
                        // a level.
                        scrapEntity.GoodsLevelTypeID = 14;

                        // IsPubilcByBarCode supplies the IsPublicBody value for the scrap record
                        // from the barcode.
                        scrapEntity.IsPublicBody = IsPubilcByBarCode(oracleTrConn, entity.BarCode);
                        // The scrap id comes from the sequence here rather than inside
                        // AddScrapProduct so the same number can be stamped on each responsibility
                        // procedure row built in the defect loop.
                        string sqlTemp = "select SEQ_PM_ScrapProduct_ID.nextval from dual";
                        iScrapProductID = oracleTrConn.GetSqlResultToStr(sqlTemp, null);
                        scrapEntity.ScrapProductID = Convert.ToInt32(iScrapProductID);
                        // The scrap type finally stored is 3. AddCancelSemiCheck later looks up
                        // the scrap to cancel with scraptype = '3', so changing this value breaks
                        // that lookup.
                        scrapEntity.ScrapType = 3;
                        // AddScrapProduct reports failure through a non-empty message, which
                        // returns at once. The verdict update above then stays in the caller's
                        // transaction for it to roll back.
                        string scrapMessage = AddScrapProduct(oracleTrConn, scrapEntity, sUserInfo);
                        if (!string.IsNullOrEmpty(scrapMessage))
                        {
                            return scrapMessage;
                        }
                    }
                    // 判断是需要生成工段
                    if (entity.SemiCheckDefects != null)
                    {
                        // Each defect becomes its own responsibility procedure entry, with its own
                        // responsible people, all tied to the single scrap id created above.
                        foreach (SemiCheckDefectEntity defect in entity.SemiCheckDefects)
                        {
                            if (entity.ReSemiCheckType == "2")
                            {
                                ResponProcedureEntity proceEntity = new ResponProcedureEntity();
                                proceEntity.BarCode = entity.BarCode;
                                #region 初始化 ProductionDataID, ProductionLineID, ProductionLineCode, ProductionLineName
                                // The production line and production-data ids are read from the
                                // body's in-production row. The row still exists at this point
                                // because the delete happens only after the loop. If no row is
                                // found, these fields keep their defaults.
                                sql = "select ProductionLineID,ProductionLineCode,ProductionLineName,ProductionDataID  from TP_PM_InProduction where barcode=:barcode";
                                paras = new OracleParameter[]
                                 {
                                    new OracleParameter(":barcode",entity.BarCode)
                                 };
                                DataSet proceDS = oracleTrConn.GetSqlResultToDs(sql, paras);
                                if (proceDS != null && proceDS.Tables[0].Rows.Count > 0)
                                {
                                    proceEntity.ProductionDataID = Convert.ToInt32(proceDS.Tables[0].Rows[0]["ProductionDataID"]);
                                    proceEntity.ProductionLineID = Convert.ToInt32(proceDS.Tables[0].Rows[0]["ProductionLineID"]);
                                    proceEntity.ProductionLineCode = proceDS.Tables[0].Rows[0]["ProductionLineCode"].ToString();
                                    proceEntity.ProductionLineName = proceDS.Tables[0].Rows[0]["ProductionLineName"].ToString();

                                }
                                #endregion

                                // The procedure and responsible user come from the defect itself.
                                // A defect without DefectProcedureID gets no procedure row, only
                                // person rows.
                                proceEntity.ProcedureID = defect.DefectProcedureID;
                                proceEntity.ProcedureCode = defect.DefectProcedureCode;
                                proceEntity.ProcedureName = defect.DefectProcedureName;
                                proceEntity.UserID = defect.DefectUserID;
                                proceEntity.UserCode = defect.DefectUserCode;
                                proceEntity.UserName = defect.DefectUserName;
                                proceEntity.Remarks = defect.Remarks;
                                // Links every responsibility row to the scrap record, which is how
                                // AddCancelSemiCheck later finds them again by scrapproductid.
                                proceEntity.ScrapProductID = Convert.ToInt32(iScrapProductID);


                                // The first failing defect returns its message, and later defects
                                // are not processed.
                                string responMessage = AddSemiCheckResponProcedure(oracleTrConn, proceEntity, defect, sUserInfo);
                                if (!string.IsNullOrEmpty(responMessage))
                                {
                                    return responMessage;
                                }

                            }
                        }
                    }

                    //更新胚体等级
                    sql = @"update TP_PM_InProduction set GoodsLevelID=
                                (
                                    select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=14 and accountid=:accountid
                                ),GoodsLevelTypeID=14,updateuserid=:updateuserid
                                    where barcode=:barcode";
                    // Sets the body's level to the account's level-type-14 level before the move.
                    // The scalar subquery requires at most one matching level row; Oracle raises
                    // an error if it returns more than one, and sets the level to null if it finds
                    // none.
                    paras = new OracleParameter[]{new OracleParameter(":accountid",sUserInfo.AccountID),
                                                      new OracleParameter(":barcode",entity.BarCode),
                                                       new OracleParameter(":updateuserid",sUserInfo.UserID)
                                             };
                    // The affected-row count of the level update is not tested before the move
                    // continues.
                    iResult = oracleTrConn.ExecuteNonQuery(sql, paras);

                    //迁移胚体
                    sql = @"insert into TP_PM_InProductionTrash
                                    (
                                        BarCode,
                                        ProductionLineID,
                                        ProductionLineCode,
                                        ProductionLineName,
                                        ProcedureModel,
                                        ModelType,
                                        DefectFlag,
                                        ReworkProcedureID,
                                        IsPublicBody,
                                        IsReFire,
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
                                        CreateUserID,
                                        UpdateUserID,
                                        SpecialRepairflag,
                                        FlowProcedureID,
                                        FlowProcedureTime,
                                        ProcedureID,
                                        ProcedureTime,
                                        ProductionDataID,
                                        logoid,
                                        SemiCheckID
                                    )
                                    select
                                        BarCode,
                                        ProductionLineID,
                                        ProductionLineCode,
                                        ProductionLineName,
                                        ProcedureModel,
                                        ModelType,
                                        DefectFlag,
                                        ReworkProcedureID,
                                        IsPublicBody,
                                        IsReFire,
                                        --GoodsLevelID,
                                        --GoodsLevelTypeID,
                                        (
                                        select GoodsLevelID from tp_mst_goodslevel where GoodsLevelTypeID=14 and accountid=:accountid
                                        ),14,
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
                                        :CreateUserID,
                                        :UpdateUserID,
                                        SpecialRepairflag,
                                        FlowProcedureID,
                                        FlowProcedureTime,
                                        FlowProcedureID,
                                        ProcedureTime,
                                        ProductionDataID,
                                        logoid,
                                        SemiCheckID
                                        from TP_PM_InProduction
                                        where barcode=:barcode
                                    ";
                    // Copies the in-production row into the trash table, substituting the type-14
                    // level and stamping the current user as creator and updater. Because the copy
                    // selects by barcode, every in-production row with that barcode is copied.
                    paras = new OracleParameter[]{new OracleParameter(":barcode",entity.BarCode),
                                                  new OracleParameter(":CreateUserID",sUserInfo.UserID),
                                                  new OracleParameter(":UpdateUserID",sUserInfo.UserID),
                                                  new OracleParameter(":accountid",sUserInfo.AccountID)
                                             };
                    // From here on, row counts are only accumulated and never compared, so a
                    // barcode with no in-production row still completes and returns the verdict's
                    // message.
                    iResult += oracleTrConn.ExecuteNonQuery(sql, paras);
                    //删除生产表
                    sql = "delete tp_pm_inproduction where barcode = :barcode";
                    // The delete must follow the copy, since the copy reads from the row being
                    // removed. Reordering them would lose the body's data.
                    paras = new OracleParameter[]{new OracleParameter(":barcode",entity.BarCode)};
                    iResult += oracleTrConn.ExecuteNonQuery(sql, paras);
                }
                else if (entity.ReSemiCheckType == "1")
                { 
                    //将再次半检之后的结果更改流程当前问题选项

                    //更新再次半检记录的审核结果
                    sql = @"update TP_PM_SemiCheck set ReSemiCheckType='1' ,ReSemiCheckUserID=:ReSemiCheckUserID,
                                    ReSemiCheckUserCode=:ReSemiCheckUserCode，ReSemiCheckTime=sysdate,updateuserid=:updateuserid where SemiCheckID=:SemiCheckID";
                    // Same verdict update as the scrap branch, but recording "1". Here the body is
                    // neither scrapped nor moved.
                    paras = new OracleParameter[]{new OracleParameter(":ReSemiCheckUserID",sUserInfo.UserID),
                                                   new OracleParameter(":ReSemiCheckUserCode",sUserInfo.UserCode),
                                                   new OracleParameter(":SemiCheckID",entity.SemiCheckID),
                                                  new OracleParameter(":updateuserid",sUserInfo.UserID)
                                           };
                    // Exactly one semi-check row is expected to change for the verdict to count as
                    // saved.
                    iResult = oracleTrConn.ExecuteNonQuery(sql, paras);
                    if (iResult != 1)
                    {
                        message = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                    }

                    // --更新生产表 tp_pm_inproduction
                    //--更新流程当前问题选项
                    sql = "update tp_pm_inproduction set IsReworkFlag='0',UpdateUserID=:UpdateUserID where barcode = :barcode";
                    // Clears IsReworkFlag to '0' so the body no longer carries the rework mark in
                    // production. AddCancelSemiCheck sets it back to '1'.
                    paras = new OracleParameter[]{new OracleParameter(":barcode",entity.BarCode),
                                                  new OracleParameter(":UpdateUserID",sUserInfo.UserID)
                                           };
                    iResult += oracleTrConn.ExecuteNonQuery(sql, paras);
                
                }
                // Returns the message left by this path. It is empty when the verdict update hit
                // one row and all called helpers succeeded.
                return message;
            }
            catch (Exception ex)
            {
                // Exceptions propagate to the caller, whose transaction handling decides the
                // outcome of the writes already made.
                throw ex;
            }
        }

        /// <summary>
        /// Reverses a previous second semi-check verdict for one barcode. It runs a
        /// verdict-specific barcode check first, then undoes the matching path of AddReSemiCheck. A
        /// "1" verdict only needs its flag and semi-check columns restored. A "2" verdict needs the
        /// body brought back from the trash table, its scrap and responsibility rows invalidated,
        /// and the trash copy removed. Any other ReSemiCheckType runs no check and no write, and
        /// returns an empty string.
        /// </summary>
        private static string AddCancelSemiCheck(IDBTransaction oracleTrConn, SemiCheckEntity entity,
                               SUserInfo sUserInfo)
        {
            try
            {

                // The account date is fetched here even though the statements below use sysdate
                // for their times.
                DateTime currentDate = CommonModuleLogic.CommonModuleLogic.GetAccountDate(oracleTrConn, sUserInfo);

                // Starts empty so that a ReSemiCheckType matching neither check passes the test
                // below and returns empty.
                string message = string.Empty;
                string sql = null;

                //半检审核是否通过
                if (entity.ReSemiCheckType == "1")
                {
                    //检查条码号
                    message = CheckBarcodeByCancelReSemiCheckPass(oracleTrConn, entity.BarCode, sUserInfo);
                }
                else if (entity.ReSemiCheckType == "2")
                {
                    //检查条码号
                    message = CheckBarcodeByCancelReSemiCheckNoPass(oracleTrConn, entity.BarCode, sUserInfo);
                   
                }

                // A non-empty message from either cancel check ends the method before any write.
                if (!string.IsNullOrEmpty(message))
                    return message;

                int iResult = 0;
                OracleParameter[] paras = null;

                if (entity.ReSemiCheckType == "1")
                {
                    // Restores IsReworkFlag to '1', undoing the '0' written by the pass verdict.
                    // The affected-row count is overwritten by the next statement, so this update
                    // is not verified.
                    sql = "update tp_pm_inproduction set IsReworkFlag='1',UpdateUserID=:UpdateUserID where barcode = :barcode";
                    paras = new OracleParameter[]{new OracleParameter(":barcode",entity.BarCode),
                                                  new OracleParameter(":UpdateUserID",sUserInfo.UserID)
                                           };
                    iResult = oracleTrConn.ExecuteNonQuery(sql, paras);

                    // Resets the verdict to '0' and clears the reviewer and time, returning the
                    // semi-check row to its pre-verdict state. The text after -- is an SQL comment
                    // and is not executed.
                    sql = @"update TP_PM_SemiCheck set ReSemiCheckType='0' ,ReSemiCheckUserID=null,
                                        ReSemiCheckUserCode=null，ReSemiCheckTime=null,updateuserid=:updateuserid
                                        --,BackOutFlag=1,BackOutTime=sysdate,BackOutUserID=:BackOutUserID,BackOutUserCode=:BackOutUserCode
                                        where SemiCheckID=:SemiCheckID";
                    paras = new OracleParameter[]{
                                                   new OracleParameter(":SemiCheckID",entity.SemiCheckID),
                                                   new OracleParameter(":updateuserid",sUserInfo.UserID)
                                           };
                    // Only this statement decides the result. A semi-check row not found by
                    // SemiCheckID yields the save-failure message.
                    iResult = oracleTrConn.ExecuteNonQuery(sql, paras);
                    if (iResult != 1)
                    {
                        message = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                    }
                }
                else if (entity.ReSemiCheckType == "2")
                {
                    //生产表插入回退的数据
                    sql = @"insert into TP_PM_InProduction
                                    (
                                        BarCode,
                                        ProductionLineID,
                                        ProductionLineCode,
                                        ProductionLineName,
                                        ProcedureModel,
                                        ModelType,
                                        DefectFlag,
                                        ReworkProcedureID,
                                        IsPublicBody,
                                        IsReFire,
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
                                        CreateUserID,
                                        UpdateUserID,
                                        SpecialRepairflag,
                                        FlowProcedureID,
                                        FlowProcedureTime,
                                        ProcedureID,
                                        ProcedureTime,
                                        ProductionDataID,
                                        logoid,
                                        SemiCheckID
                                    )
                                    select
                                        BarCode,
                                        ProductionLineID,
                                        ProductionLineCode,
                                        ProductionLineName,
                                        ProcedureModel,
                                        ModelType,
                                        DefectFlag,
                                        ReworkProcedureID,
                                        IsPublicBody,
                                        IsReFire,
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
                                        :CreateUserID,
                                        :UpdateUserID,
                                        SpecialRepairflag,
                                        FlowProcedureID,
                                        FlowProcedureTime,
                                        FlowProcedureID,
                                        ProcedureTime,
                                        ProductionDataID,
                                        logoid,
                                        SemiCheckID
                                        from TP_PM_InProductionTrash
                                        where barcode=:barcode
                                    ";
                    // Restores the body from the trash table with the current user as creator and
                    // updater. GoodsLevelID and GoodsLevelTypeID are taken from the trash row as
                    // stored. For a body moved by AddReSemiCheck, that is the type-14 level rather
                    // than its level before scrapping.
                    paras = new OracleParameter[]
                    {
                        new OracleParameter(":barcode",entity.BarCode),
                        new OracleParameter(":CreateUserID",sUserInfo.UserID),
                        new OracleParameter(":UpdateUserID",sUserInfo.UserID)
                    };
                    // The insert count is not compared with anything. An empty trash table for the
                    // barcode restores nothing and processing still continues.
                    iResult = oracleTrConn.ExecuteNonQuery(sql, paras);
                    //根据条码找到工废表中未取消的Scrapproductid

                    OracleParameter[] databaseparas = null;
                    int updateResult = 0;

                    // Picks the scrap record to cancel: the highest id among audited, still-valid,
                    // type-3 scrap rows for the barcode. This matches what AddReSemiCheck creates.
                    // Example: with valid type-3 ids 120 and 135 for one barcode, only 135 is
                    // cancelled, and 120 stays valid for a later cancel.
                    string strSql = @"select max(sp.scrapproductid) scrapproductid
  from TP_PM_ScrapProduct sp
 where sp.barcode = :barcode
   and sp.auditstatus = 1
   and sp.valueflag = '1'
   and sp.scraptype = '3'";
                    databaseparas = new OracleParameter[]
    {
                                                   new OracleParameter(":barcode",entity.BarCode)
                                           };
                    // When nothing matches, max returns NULL, so the id comparison in the two
                    // updates below cannot match any row and nothing is invalidated.
                    string scrapproductid = oracleTrConn.GetSqlResultToStr(strSql, databaseparas);

                    // The scrap row is kept and flagged invalid with valueflag '0' and a back-out
                    // time, rather than being deleted.
                    strSql = "update TP_PM_ScrapProduct set valueflag='0', updateuserid=:updateuserid, backouttime=sysdate where scrapproductid=:scrapproductid";
                    databaseparas = new OracleParameter[]
    {
                                                   new OracleParameter(":updateuserid",sUserInfo.UserID),
                                                   new OracleParameter(":scrapproductid",scrapproductid)
    };
                    updateResult = oracleTrConn.ExecuteNonQuery(strSql, databaseparas);

                    // The same parameter array is reused because this statement binds the same two
                    // names. It invalidates every responsibility procedure row linked to that
                    // scrap id.
                    strSql = "update TP_PM_ResponProcedure set valueflag='0', updateuserid=:updateuserid where scrapproductid=:scrapproductid";

                    // The responsible-person rows in TP_PM_ScrapResponsible are not touched here;
                    // only the procedure rows are invalidated.
                    updateResult += oracleTrConn.ExecuteNonQuery(strSql, databaseparas);

                    //删除迁移表
                    sql = "delete TP_PM_InProductionTrash where barcode = :barcode";
                    // The trash copy is deleted only after the body has been copied back,
                    // mirroring the copy-then-delete order of AddReSemiCheck.
                    paras = new OracleParameter[]{new OracleParameter(":barcode",entity.BarCode)};
                    iResult += oracleTrConn.ExecuteNonQuery(sql, paras);

                    //更新生产表 tp_pm_inproduction
                    sql = "update tp_pm_inproduction set IsReworkFlag='1',UpdateUserID=:UpdateUserID where barcode = :barcode";
                    // Sets IsReworkFlag on the restored row to '1', the same state the pass-cancel
                    // path restores.
                    paras = new OracleParameter[]{new OracleParameter(":barcode",entity.BarCode),
                                                  new OracleParameter(":UpdateUserID",sUserInfo.UserID)
                                           };
                    iResult += oracleTrConn.ExecuteNonQuery(sql, paras);

                    sql = @"update TP_PM_SemiCheck set ReSemiCheckType='0' ,ReSemiCheckUserID=null,
                                    ReSemiCheckUserCode=null，ReSemiCheckTime=null,updateuserid=:updateuserid
                                    --,BackOutFlag=1,BackOutTime=sysdate,BackOutUserID=:BackOutUserID,BackOutUserCode=:BackOutUserCode
                                    where SemiCheckID=:SemiCheckID";
                    // Resets the semi-check row to verdict '0' with the reviewer and time cleared,
                    // as in the pass-cancel path.
                    paras = new OracleParameter[]{new OracleParameter(":SemiCheckID",entity.SemiCheckID),
                                                  new OracleParameter(":updateuserid",sUserInfo.UserID)
                                           };
                    // The assignment replaces the accumulated counts, so only this semi-check
                    // update decides whether the save-failure message is returned.
                    iResult = oracleTrConn.ExecuteNonQuery(sql, paras);
                    if (iResult != 1)
                    {
                        message = string.Format(Brisalin.LANLEVO.PRD.Basics.BaseResources.Messages.MSG_CMN_W001, "条码", "保存");
                    }

                }



                // Returns an empty string on success, or the save-failure message when the
                // semi-check row was not updated.
                return message;
            }
            catch (Exception ex)
            {
                // Exceptions propagate so the caller's transaction handling decides what happens
                // to the statements already executed.
                throw ex;
            }
        }
    }


}
